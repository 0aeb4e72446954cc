// Stand-in for the game's script host API: the game's native functions, of which only the one
// that shows a text is here.
using System;

namespace GTA.Native
{
	public static class Function
	{
		/// <summary>
		/// PRINT_STRING_WITH_LITERAL_STRING_NOW ("STRING", text, duration, 1) writes the text to
		/// standard output, where the game would show it on screen.
		/// </summary>
		public static void Call(string name, params object[] arguments)
		{
			if (name != "PRINT_STRING_WITH_LITERAL_STRING_NOW")
				throw new NotSupportedException(name);

			Console.WriteLine(arguments[1]);
		}
	}
}
