/*
 * Shared helpers: existence checks, on-screen text, guarded world queries and small value
 * conversions. Each world query catches NonExistingObjectException, shows a red message for 4
 * seconds and returns an empty array, so callers can always iterate the result.
 */
using System;
using GTA;
using GTA.Native;

namespace UndertakerService
{
	internal static class CommonFunctions
	{
		internal const int LONG_INTERVAL = 1500;
		internal const short MIN_ALT_FIX = 100;
		internal const int SHORT_INTERVAL = 250;

		internal static string FileRepositoryPath
		{
			get
			{
				return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\GTA IV\\ModSettings";
			}
		}

		/// <summary>
		/// Moves the day forward by four and wraps past Saturday. For example, Sunday (0) becomes 4
		/// (Thursday), and Friday (5) gives 9, minus 7, which is 2 (Tuesday).
		/// </summary>
		internal static DayOfWeek CorrectedCurrentDay(DayOfWeek dayOfWeek)
		{
			var day = (int)dayOfWeek;
			day = day + 4;

			if (day > 6)
			{
				day = day - 7;
			}

			return (DayOfWeek)day;
		}

		/// <summary>
		/// Halves the value before it reaches a driving task, so a configured 30 becomes 15.
		/// </summary>
		internal static float CorrectedSpeed(float speed)
		{
			return speed / 2;
		}

		/// <summary>
		/// Deletes the vehicle, and the ped if one is given and exists, only when the vehicle is
		/// off screen and farther than perimeter from the player. Returns true only in that case,
		/// and false when the vehicle is missing.
		/// </summary>
		internal static bool DeleteWhenOffScreen(Vehicle vehicle, Vector3 playerPosition, Ped ped, float perimeter)
		{
			if (!VehicleExists(vehicle))
				return false;

			if (!vehicle.isOnScreen && vehicle.Position.DistanceTo(playerPosition) > perimeter)
			{
				if (PedExists(ped))
					ped.Delete();

				vehicle.isRequiredForMission = false;
				vehicle.Delete();
				return true;
			}

			return false;
		}

		internal static bool DeleteWhenOffScreen(Vehicle vehicle, Vector3 playerPosition, float perimeter)
		{
			return DeleteWhenOffScreen(vehicle, playerPosition, null, perimeter);
		}

		internal static void DisplayText(string text, int duration)
		{
			Function.Call("PRINT_STRING_WITH_LITERAL_STRING_NOW", "STRING", text, duration, 1);
		}

		internal static Ped[] GetPedsSafe(Vector3 position, float radius)
		{
			Ped[] result;

			try
			{
				result = World.GetPeds(position, radius);
			}
			catch (NonExistingObjectException)
			{
				DisplayText("~r~Script engine failure! Please use reloadscripts on the console window or reload the game.~w~", 4000);
				return new Ped[0];
			}

			return result;
		}

		internal static Vehicle[] GetVehiclesSafe(Vector3 position, float radius)
		{
			Vehicle[] result;

			try
			{
				result = World.GetVehicles(position, radius);
			}
			catch (NonExistingObjectException)
			{
				DisplayText("~r~Script engine failure! Please use reloadscripts on the console window or reload the game.~w~", 4000);
				return new Vehicle[0];
			}

			return result;
		}

		internal static Vehicle[] GetVehiclesSafe(Vector3 position, float radius, Model model)
		{
			Vehicle[] result;

			try
			{
				result = World.GetVehicles(position, radius, model);
			}
			catch (NonExistingObjectException)
			{
				DisplayText("~r~Script engine failure! Please use reloadscripts on the console window or reload the game.~w~", 4000);
				return new Vehicle[0];
			}

			return result;
		}

		internal static bool PedExists(Ped ped)
		{
			return ped != null && Game.Exists(ped);
		}

		/// <summary>
		/// Compares by reference, not Equals, and gives false when the vehicle is null or gone.
		/// </summary>
		internal static bool PlayerIsStittingOnDriversSeat(Ped player, Vehicle currentVehicle)
		{
			if (!VehicleExists(currentVehicle))
				return false;

			var pedOnSeat = currentVehicle.GetPedOnSeat(VehicleSeat.Driver);

			return ReferenceEquals(player, pedOnSeat);
		}

		internal static bool VehicleExists(Vehicle vehicle)
		{
			return vehicle != null && Game.Exists(vehicle);
		}
	}
}
