// Stand-in for the game's script host API: a vehicle. Nothing damages it and it moves only where
// it is put, by the host or by its driver's tasks.
namespace GTA
{
	public class Vehicle : HandleObject
	{
		internal Vehicle(Model model, Vector3 position)
		{
			Model = model;
			Position = position;
		}

		internal Ped Driver { get; set; }

		internal Blip Blip { get; private set; }

		public Model Model { get; private set; }

		public Vector3 Position { get; set; }

		public float Speed { get; internal set; }

		public bool EngineRunning { get; set; }

		public bool HazardLightsOn { get; set; }

		public bool FreezePosition { get; set; }

		public bool CanBeDamaged { get; set; }

		public bool CanBeVisiblyDamaged { get; set; }

		public float Dirtyness { get; set; }

		public DoorLock DoorLock { get; set; }

		/// <summary>
		/// The host's to set.
		/// </summary>
		public bool isOnScreen { get; set; }

		public void MakeProofTo(bool bullets, bool fire, bool explosions, bool collisions, bool meleeAttacks)
		{
		}

		public Blip AttachBlip()
		{
			Blip = new Blip();
			return Blip;
		}

		public Ped CreatePedOnSeat(VehicleSeat seat)
		{
			var ped = World.CreatePed(Position);

			if (ped != null)
				ped.Task.EnterVehicle(this, seat);

			return ped;
		}

		public Ped GetPedOnSeat(VehicleSeat seat)
		{
			return Driver;
		}

		/// <summary>
		/// No ground here: the vehicle stays where it is.
		/// </summary>
		public void PlaceOnGroundProperly()
		{
		}

		/// <summary>
		/// No streets here: the vehicle stays where it is.
		/// </summary>
		public void PlaceOnNextStreetProperly()
		{
		}
	}
}
