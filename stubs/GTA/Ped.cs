// Stand-in for the game's script host API: a pedestrian, and its tasks, which take effect at once.
namespace GTA
{
	public class Ped : HandleObject
	{
		private Vector3 _position;

		internal Ped(Vector3 position)
		{
			_position = position;
			Task = new PedTasks(this);
		}

		internal Vehicle CurrentVehicle { get; set; }

		public Vector3 Position
		{
			get { return CurrentVehicle != null ? CurrentVehicle.Position : _position; }
			internal set { _position = value; }
		}

		/// <summary>
		/// The game decides who dies; here the host does.
		/// </summary>
		public bool isDead { get; set; }

		public bool Invincible { get; set; }

		public bool FreezePosition { get; set; }

		public bool CanBeDraggedOutOfVehicle { get; set; }

		public PedTasks Task { get; private set; }

		public void BecomeMissionCharacter()
		{
			isRequiredForMission = true;
		}

		public bool isInVehicle(Vehicle vehicle)
		{
			return CurrentVehicle == vehicle;
		}
	}

	public class PedTasks
	{
		private readonly Ped _ped;

		internal PedTasks(Ped ped)
		{
			_ped = ped;
		}

		public bool AlwaysKeepTask { get; set; }

		public void ClearAllImmediately()
		{
			LeaveVehicle();
		}

		/// <summary>
		/// Sets the speed of the vehicle that the ped drives.
		/// </summary>
		public void CruiseWithVehicle(Vehicle vehicle, float speed, bool obeyTrafficLaws)
		{
			if (_ped.isInVehicle(vehicle))
				vehicle.Speed = speed;
		}

		public void DriveTo(Ped target, float speed, bool obeyTrafficLaws, bool option)
		{
			DriveTo(target.Position, speed, obeyTrafficLaws, option);
		}

		/// <summary>
		/// Puts the ped's vehicle at the destination.
		/// </summary>
		public void DriveTo(Vector3 destination, float speed, bool obeyTrafficLaws, bool option)
		{
			if (_ped.CurrentVehicle != null)
				_ped.CurrentVehicle.Position = destination;
		}

		public void EnterVehicle(Vehicle vehicle, VehicleSeat seat)
		{
			LeaveVehicle();
			_ped.CurrentVehicle = vehicle;
			vehicle.Driver = _ped;
		}

		/// <summary>
		/// The ped gets out where the vehicle stands, and the vehicle stops.
		/// </summary>
		public void LeaveVehicle()
		{
			var vehicle = _ped.CurrentVehicle;

			if (vehicle == null)
				return;

			_ped.Position = vehicle.Position;
			_ped.CurrentVehicle = null;
			vehicle.Driver = null;
			vehicle.Speed = 0;
		}

		/// <summary>
		/// The ped stands still that long; nothing else happens to it here.
		/// </summary>
		public void Wait(int duration)
		{
		}
	}
}
