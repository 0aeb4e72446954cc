/*
 * A key matching the configured "CallUndertaker" entry toggles the service: it calls the
 * undertaker when he is off duty and dismisses him when he is on duty.
 */
using GTA;

namespace UndertakerService
{
	internal class KeyHandling : Script
	{
		private readonly Core _core;
		private readonly CommonObjects _commonObjects;

		public KeyHandling()
		{
		}

		public KeyHandling(Core core)
		{
			_core = core;
			_commonObjects = CommonObjects.CreateOrGetThis();
		}

		internal void HandleKey(KeyEventArgs e)
		{
			AtCallUndertaker(e);
		}

		/// <summary>
		/// Alt, Control and Shift must all match exactly, so Ctrl+K does not trigger a binding for
		/// plain K.
		/// </summary>
		private static bool CompareKeyWith(KeyContainer keyContainer, KeyEventArgs keyEventArgs)
		{
			if (keyContainer == null)
				return false;

			return keyContainer.Alt == keyEventArgs.Alt &&
			       keyContainer.Ctrl == keyEventArgs.Control &&
			       keyContainer.Shift == keyEventArgs.Shift &&
			       keyContainer.Key == keyEventArgs.Key;
		}

		private void AtCallUndertaker(KeyEventArgs e)
		{
			if (!CompareKeyWith(GetKeyContainer("CallUndertaker"), e))
				return;

			if (!_core.UndertakerIsOnDuty)
				_core.CallUndertaker();
			else
			{
				_commonObjects.Dismissed = true;
				_core.ReleaseUndertaker("Dude, could you please make up your mind?!");
			}
		}

		/// <summary>
		/// The lookup runs on every key press, so a missing entry shows the error each time.
		/// </summary>
		private KeyContainer GetKeyContainer(string keyName)
		{
			KeyContainer result = _commonObjects.Configuration.Keys.Find(keyContainer => keyContainer.Name == keyName);

			if (result == null)
				CommonFunctions.DisplayText("Error: Key configuration not found! Check KeyContainer.Name", 5000);

			return result;
		}
	}
}
