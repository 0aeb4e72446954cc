/*
 * Attaches a friendly map blip named "Undertaker" to a vehicle, unlocks its doors, and deletes
 * that stored blip later if it still exists.
 */
namespace UndertakerService
{
	internal static class BlipHandling
	{
		private static GTA.Blip vehicleBlip;

		internal static void SetVehicleBlip(GTA.Vehicle vehicle)
		{
			vehicleBlip = vehicle.AttachBlip();
			vehicleBlip.Name = "Undertaker";
			vehicleBlip.Friendly = true;
			vehicle.DoorLock = GTA.DoorLock.None;
		}

		internal static void RemoveAllBlips()
		{
			if (vehicleBlip != null && GTA.Game.Exists(vehicleBlip))
			{
				vehicleBlip.Delete();
			}
		}
	}
}
