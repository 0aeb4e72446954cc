// Plays the host's part, as the game's script host would: builds a small world around the
// player, constructs Core, presses the keys and lets the game run as standard input says.
using System;
using System.Linq;
using System.Windows.Forms;
using GTA;
using UndertakerService;

namespace Example
{
	public static class Program
	{
		/// <summary>
		/// args[0]: how many dead pedestrians lie around the player. Each line of standard input
		/// is a key chord such as F7, Shift+F7 or Ctrl+Alt+F7, pressed once, or a number of
		/// seconds that the game runs.
		/// </summary>
		public static void Main(string[] args)
		{
			var deadPeds = args.Length > 0 ? int.Parse(args[0]) : 3;
			var player = World.CreatePed(new Vector3(0, 0, 0));
			Game.LocalPlayer.Character = player;
			// The model name that the shipped settings give.
			World.VehicleModelNames.Add("ROMERO");

			for (var i = 0; i < deadPeds; i++)
				World.CreatePed(new Vector3(5 + i, 3, 0)).isDead = true;

			var bystander = World.CreatePed(new Vector3(-4, 2, 0));

			var core = new Core();
			var keysConverter = new KeysConverter();
			string line;

			while ((line = Console.ReadLine()) != null)
			{
				int seconds;

				if (int.TryParse(line, out seconds))
					core.RaiseTicks(seconds * 1000);
				else
					core.RaiseKeyDown((Keys)keysConverter.ConvertFromInvariantString(line));
			}

			var peds = World.GetPeds(player.Position, 1000);
			Console.WriteLine("Dead bodies left: " + peds.Count(ped => ped.isDead));
			Console.WriteLine("Hearse exists: " + World.GetVehicles(player.Position, 1000).Any());
			Console.WriteLine("Driver exists: " + peds.Any(ped => ped != player && ped != bystander && !ped.isDead));
		}
	}
}
