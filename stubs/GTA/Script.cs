// Stand-in for the game's script host API: the base of every script, and the host's calls that
// raise its events. No game runs behind it; the world is the one in World.cs.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace GTA
{
	public delegate void KeyEventHandler(object sender, KeyEventArgs e);

	public class KeyEventArgs : EventArgs
	{
		public KeyEventArgs(Keys keyData)
		{
			Key = keyData & Keys.KeyCode;
			Alt = (keyData & Keys.Alt) == Keys.Alt;
			Control = (keyData & Keys.Control) == Keys.Control;
			Shift = (keyData & Keys.Shift) == Keys.Shift;
		}

		public Keys Key { get; private set; }

		public bool Alt { get; private set; }

		public bool Control { get; private set; }

		public bool Shift { get; private set; }
	}

	public class Player
	{
		/// <summary>
		/// The host gives the player a character.
		/// </summary>
		public Ped Character { get; set; }
	}

	public class Script
	{
		public event EventHandler Tick;

		public event KeyEventHandler KeyDown;

		public int Interval { get; set; }

		protected Player Player
		{
			get { return Game.LocalPlayer; }
		}

		/// <summary>
		/// Blocks the script that long, as the host does.
		/// </summary>
		protected void Wait(int duration)
		{
			Thread.Sleep(duration);
		}

		/// <summary>
		/// The host's side: one key press, modifiers included in keyData.
		/// </summary>
		public void RaiseKeyDown(Keys keyData)
		{
			if (KeyDown != null)
				KeyDown(this, new KeyEventArgs(keyData));
		}

		/// <summary>
		/// The host's side: lets the game run that long, raising Tick every Interval ms. A tick
		/// that blocks holds the next one back, as the host does.
		/// </summary>
		public void RaiseTicks(int duration)
		{
			var clock = Stopwatch.StartNew();

			do
			{
				Thread.Sleep(Interval);

				if (Tick != null)
					Tick(this, EventArgs.Empty);
			} while (clock.ElapsedMilliseconds < duration);
		}
	}
}
