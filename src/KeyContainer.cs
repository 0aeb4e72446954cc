using System.Windows.Forms;

namespace UndertakerService
{
	/// <summary>
	/// ONLY fields or auto-properties.
	/// Requirements: Allow the XmlSerializer to create exactly the same ConfigurationContainer
	/// he created at the end of a session. We do NOT support a second constructor. YAGNI.
	/// </summary>
	public class KeyContainer
	{
		//
		// ATTENTION! Auto-properties now preserve the order of fields as we don't support
		// a second constructor that would create an object that the XmlSerializer cannot interpret.
		//
		public bool Alt { get; set; }

		public bool Ctrl { get; set; }

		/// <summary>
		/// Matched together with all three modifiers, so a binding without modifiers does not fire
		/// while any modifier is held.
		/// </summary>
		public Keys Key { get; set; }

		/// <summary>
		/// Lookup name. Only "CallUndertaker" is ever looked up.
		/// </summary>
		public string Name { get; set; }

		public bool Shift { get; set; }
	}
}
