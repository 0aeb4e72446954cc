// Stand-in for the game's script host API: one world that holds the peds and vehicles that the
// host and the game create. There are no streets, no ground and no driving simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GTA
{
	public enum DoorLock
	{
		None
	}

	public enum VehicleSeat
	{
		Driver
	}

	public class NonExistingObjectException : Exception
	{
	}

	public struct Model
	{
		public Model(string name)
			: this()
		{
			Name = name;
		}

		public string Name { get; private set; }

		public static implicit operator Model(string name)
		{
			return new Model(name);
		}
	}

	public struct Vector3
	{
		private static readonly Random random = new Random();

		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// A point that far away in a random direction on the same height.
		/// </summary>
		public Vector3 Around(float distance)
		{
			var angle = random.NextDouble() * 2 * Math.PI;
			return new Vector3(X + (float)(Math.Cos(angle) * distance), Y + (float)(Math.Sin(angle) * distance), Z);
		}

		public float DistanceTo(Vector3 other)
		{
			return (float)Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));
		}

		public float DistanceTo2D(Vector3 other)
		{
			return new Vector3(X, Y, 0).DistanceTo(new Vector3(other.X, other.Y, 0));
		}

		/// <summary>
		/// No ground here: the point stays where it is.
		/// </summary>
		public Vector3 ToGround()
		{
			return this;
		}
	}

	public abstract class HandleObject
	{
		private bool _deleted;

		public bool isRequiredForMission { get; set; }

		public bool Exists()
		{
			return !_deleted;
		}

		public void Delete()
		{
			_deleted = true;
		}

		/// <summary>
		/// Hands the object back to the game.
		/// </summary>
		public void NoLongerNeeded()
		{
			isRequiredForMission = false;
		}
	}

	public class Blip
	{
		internal bool Deleted;

		public string Name { get; set; }

		public bool Friendly { get; set; }

		public void Delete()
		{
			Deleted = true;
		}
	}

	public static class Game
	{
		public static readonly Player LocalPlayer = new Player();

		public static bool Exists(Blip blip)
		{
			return !blip.Deleted;
		}

		public static bool Exists(HandleObject handleObject)
		{
			return handleObject.Exists();
		}
	}

	public static class World
	{
		private static readonly List<Ped> peds = new List<Ped>();
		private static readonly List<Vehicle> vehicles = new List<Vehicle>();

		/// <summary>
		/// The vehicle model names that the game knows; the host tells them.
		/// </summary>
		public static readonly List<string> VehicleModelNames = new List<string>();

		/// <summary>
		/// How many peds the game holds at most; CreatePed gives null once they all exist.
		/// </summary>
		internal static int PedPoolSize = int.MaxValue;

		/// <summary>
		/// The host's side: deletes everything, for a new game.
		/// </summary>
		public static void Clear()
		{
			peds.ForEach(ped => ped.Delete());
			vehicles.ForEach(vehicle => vehicle.Delete());
			peds.Clear();
			vehicles.Clear();
			VehicleModelNames.Clear();
			PedPoolSize = int.MaxValue;
			Game.LocalPlayer.Character = null;
		}

		public static Ped CreatePed(Vector3 position)
		{
			if (peds.Count(existing => existing.Exists()) >= PedPoolSize)
				return null;

			var ped = new Ped(position);
			peds.Add(ped);
			return ped;
		}

		/// <summary>
		/// Null for a model name that the game doesn't know.
		/// </summary>
		public static Vehicle CreateVehicle(Model model, Vector3 position)
		{
			if (!VehicleModelNames.Contains(model.Name))
				return null;

			var vehicle = new Vehicle(model, position);
			vehicles.Add(vehicle);
			return vehicle;
		}

		/// <summary>
		/// No streets here: the position stays where it is.
		/// </summary>
		public static Vector3 GetNextPositionOnStreet(Vector3 position)
		{
			return position;
		}

		public static Ped[] GetPeds(Vector3 position, float radius)
		{
			return peds.Where(ped => ped.Exists() && ped.Position.DistanceTo(position) <= radius).ToArray();
		}

		public static Vehicle[] GetVehicles(Vector3 position, float radius)
		{
			return vehicles.Where(vehicle => vehicle.Exists() && vehicle.Position.DistanceTo(position) <= radius).ToArray();
		}

		public static Vehicle[] GetVehicles(Vector3 position, float radius, Model model)
		{
			return GetVehicles(position, radius).Where(vehicle => vehicle.Model.Name == model.Name).ToArray();
		}
	}
}
