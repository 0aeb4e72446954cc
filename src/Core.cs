/*
 * A key press calls CallUndertaker. It reloads the configuration, registers dead peds near the
 * player, spawns a protected vehicle with a driver and sends it to the target. TickEventHandlers
 * watches for arrival and then calls Slowdown and RemoveDeadBodies, which deletes the bodies and
 * ends in ReleaseUndertaker. ReleaseUndertaker undoes the protections and moves the tick to the
 * cruise or timeout stage. The _fail flag carries a missing player or a failed spawn through
 * CallUndertaker so that no drive starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Native;

namespace UndertakerService
{
	public class Core : Script
	{
		private const int SPAWNING_RADIUS = 50;
		private static readonly object SyncLock = new object();
		private readonly ConfigurationHandling _configHandling;
		private readonly CommonObjects _commonObjects;
		private readonly KeyHandling _keyHandling;
		private readonly TickEventHandlers _tickEventHandlers;

		/// <summary>
		/// RegisterDeadBodies sets this when the player is missing, and ObjectCreationFailed sets
		/// it when a spawn fails. It is reset at the start of each call.
		/// </summary>
		private bool _fail;

		/// <summary>
		/// Constructor
		/// </summary>
		public Core()
		{
			// The shared instance and its dead-ped list must exist before the configuration is
			// read and before KeyHandling and TickEventHandlers fetch that same instance.
			_commonObjects = CommonObjects.CreateOrGetThis();
			_commonObjects.DeadPedsAround = new List<Ped>();

			_configHandling = new ConfigurationHandling();
			EstablishConfigFromFile();

			// Tick fires at this interval, 250 ms by default, and TickEventHandlers runs its
			// stages from it.
			Interval = _commonObjects.GlobalTickInterval;
			_keyHandling = new KeyHandling(this);
			_tickEventHandlers = new TickEventHandlers(this);

			KeyDown += OnKeyDown;
		}

		internal bool UndertakerIsOnDuty { get; private set; }

		internal void CallUndertaker()
		{
			// The file is read again on every call, so edits to the XML apply to the next call.
			EstablishConfigFromFile();

			_fail = false;
			_commonObjects.Dismissed = false;
			UndertakerIsOnDuty = true;

			// default is to pick up dead pedestrians and return to the player's current position
			if (!_commonObjects.Configuration.FollowPlayer && CommonFunctions.PedExists(Player.Character))
				_commonObjects.Target = Player.Character.Position;

			// This sets _fail only for a missing player. Finding no dead peds is handled later, at
			// arrival, with the prank-call release.
			RegisterDeadBodies();

			if (!_fail)
				CreateVehicle();

			// On failure the collection still runs without a drive, so registered bodies are
			// deleted and ReleaseUndertaker resets the duty state.
			if (_fail)
			{
				RemoveDeadBodies();
			}
			else
			{
				MakeVehicleDrive();
				CommonFunctions.DisplayText("The undertaker is on his way to you.", 5000);
			}
		}

		/// <summary>
		/// Stops the arrival checks and marks the current call as failed.
		/// </summary>
		internal void ObjectCreationFailed()
		{
			_tickEventHandlers.DetachTickEventFromArrivalHandler();

			_fail = true;
		}

		/// <summary>
		/// Releases registered peds without deleting them and undoes the call's protections. It
		/// then picks the next tick stage from Dismissed: the cruise stage when dismissed, and the
		/// five-second timeout otherwise.
		/// </summary>
		internal void ReleaseUndertaker(string reason)
		{
			ReleaseDeadPedsIfStillAround();

			if (CommonFunctions.PedExists(Player.Character))
				Player.Character.Invincible = false;

			CommonFunctions.DisplayText(reason, 5000);

			if (CommonFunctions.VehicleExists(_commonObjects.Vehicle))
			{
				if (CommonFunctions.PedExists(_commonObjects.Undertaker))
				{
					_commonObjects.Undertaker.FreezePosition = false;
					_commonObjects.Undertaker.Task.AlwaysKeepTask = false;

					// The dismissal text from KeyHandling is matched here. For every other reason
					// the driver's tasks are cleared before he re-enters and cruises at 15.
					if (reason != "Dude, could you please make up your mind?!")
					{
						_commonObjects.Undertaker.Task.AlwaysKeepTask = true;
						_commonObjects.Undertaker.Task.ClearAllImmediately();
					}
				}

				_commonObjects.Vehicle.HazardLightsOn = false;
				_commonObjects.Vehicle.FreezePosition = false;
				_commonObjects.Vehicle.MakeProofTo(false, false, false, false, false);
				_commonObjects.Vehicle.CanBeDamaged = true;
				_commonObjects.Vehicle.CanBeVisiblyDamaged = true;

				if (CommonFunctions.PedExists(_commonObjects.Undertaker))
				{
					_commonObjects.Undertaker.Task.EnterVehicle(_commonObjects.Vehicle, VehicleSeat.Driver);
					_commonObjects.Undertaker.Task.CruiseWithVehicle(_commonObjects.Vehicle, CommonFunctions.CorrectedSpeed(30), true);
				}

				_commonObjects.Vehicle.NoLongerNeeded();
			}

			if (CommonFunctions.PedExists(_commonObjects.Undertaker))
			{
				_commonObjects.Undertaker.CanBeDraggedOutOfVehicle = true;
				_commonObjects.Undertaker.Invincible = false;
				_commonObjects.Undertaker.NoLongerNeeded();
			}

			BlipHandling.RemoveAllBlips();

			UndertakerIsOnDuty = false;

			if (_commonObjects.Dismissed)
				_tickEventHandlers.PointTickEventToCruiseIfDismissedHandler();
			else
				_tickEventHandlers.PointTickEventToTimeout4Undertaker();
		}

		/// <summary>
		/// Blocks the script under the shared lock. The driver gets 2 s to leave the vehicle and
		/// then WorkTimePerDeadPed for each body, so 3 bodies at 2000 ms each hold him for 6000 ms.
		/// Bodies that died after the call are registered first; the nested lock re-enters on the
		/// same thread.
		/// </summary>
		internal void RemoveDeadBodies()
		{
			lock (SyncLock)
			{
				RegisterDeadBodies();

				if (CommonFunctions.VehicleExists(_commonObjects.Vehicle))
				{
					_commonObjects.Vehicle.EngineRunning = false;
					_commonObjects.Vehicle.HazardLightsOn = true;
				}

				if (CommonFunctions.PedExists(_commonObjects.Undertaker))
				{
					_commonObjects.Undertaker.Task.LeaveVehicle();
					Wait(2000);
					_commonObjects.Undertaker.Task.Wait(_commonObjects.DeadPedsAround.Count * _commonObjects.Configuration.WorkTimePerDeadPed);
				}

				var pedCounter = 0;

				if (_commonObjects.DeadPedsAround.Count == 0)
				{
					ReleaseUndertaker("Undertaker: Another prank call? Very funny! Ha ha!");
				}
				else
				{
					foreach (var deadPed in _commonObjects.DeadPedsAround)
					{
						pedCounter++;
						CommonFunctions.DisplayText(string.Format("Undertaker: Collecting dead person number {0}...", pedCounter), _commonObjects.Configuration.WorkTimePerDeadPed);
						Wait(_commonObjects.Configuration.WorkTimePerDeadPed);

						// A body the game has already removed is skipped but still counted.
						if (CommonFunctions.PedExists(deadPed))
						{
							deadPed.isRequiredForMission = false;
							deadPed.NoLongerNeeded();
							deadPed.Delete();
						}
					}

					_commonObjects.DeadPedsAround.Clear();
					ReleaseUndertaker("Undertaker: My work is done here.");
				}
			}
		}

		/// <summary>
		/// If the vehicle or driver is gone, sets Dismissed so the release goes to the cruise
		/// stage. Otherwise it orders a zero-speed cruise and polls every tick interval until the
		/// speed reaches 0.
		/// </summary>
		internal void Slowdown()
		{
			if (!CommonFunctions.VehicleExists(_commonObjects.Vehicle) || !CommonFunctions.PedExists(_commonObjects.Undertaker))
			{
				_commonObjects.Dismissed = true;
				ReleaseUndertaker("Oops, the undertaker had an accident! Call him again.");
				return;
			}

			_commonObjects.Undertaker.Task.CruiseWithVehicle(_commonObjects.Vehicle, 0f, false);

			while (_commonObjects.Vehicle.Speed > 0.0f)
				Wait(_commonObjects.GlobalTickInterval);
		}

		/// <summary>
		/// On failure _fail is set and the blip is skipped. On success the driver is invincible and
		/// cannot be pulled out.
		/// </summary>
		private void CreateUndertaker()
		{
			_commonObjects.Undertaker = null;
			_commonObjects.Undertaker = _commonObjects.Vehicle.CreatePedOnSeat(VehicleSeat.Driver);

			if (_commonObjects.Undertaker == null || !_commonObjects.Undertaker.Exists())
			{
				ObjectCreationFailed();
			}
			else
			{
				_commonObjects.Undertaker.CanBeDraggedOutOfVehicle = false;
				_commonObjects.Undertaker.Invincible = true;
				_commonObjects.Undertaker.Task.AlwaysKeepTask = false;
			}
		}

		private void CreateVehicle()
		{
			// Picks a random point within 50 units of the player, drops it to the ground and moves
			// it to the nearest street.
			var newVehiclePosition = Player.Character.Position.Around(SPAWNING_RADIUS).ToGround();
			newVehiclePosition = World.GetNextPositionOnStreet(newVehiclePosition);

			_commonObjects.Vehicle = World.CreateVehicle(_commonObjects.Configuration.VehicleName, newVehiclePosition);

			if (!CommonFunctions.VehicleExists(_commonObjects.Vehicle))
			{
				ObjectCreationFailed();
			}
			else
			{
				_commonObjects.Vehicle.isRequiredForMission = true;
				_commonObjects.Vehicle.MakeProofTo(true, true, true, true, true);
				_commonObjects.Vehicle.PlaceOnNextStreetProperly();
				_commonObjects.Vehicle.Dirtyness = 0;
				_commonObjects.Vehicle.CanBeDamaged = false;
				_commonObjects.Vehicle.CanBeVisiblyDamaged = false;
				_commonObjects.Vehicle.FreezePosition = false;
				CreateUndertaker();

				if (!_fail)
					BlipHandling.SetVehicleBlip(_commonObjects.Vehicle);
			}
		}

		/// <summary>
		/// Returns null for a ped that is already listed, so the ped is not promoted or added a
		/// second time.
		/// </summary>
		private Ped EnsureDeadPedIsNotAlreadyRegistered(Ped ped)
		{
			return _commonObjects.DeadPedsAround.Exists(p => p.Equals(ped)) ? null : ped;
		}

		private void EstablishConfigFromFile()
		{
			_commonObjects.Configuration = _configHandling.ReadConfig();
		}

		/// <summary>
		/// If no peds at all are within CollectionRadius, this releases at once but still returns
		/// the empty list.
		/// </summary>
		private IEnumerable<Ped> GetPedsAround()
		{
			var pedList = CommonFunctions.GetPedsSafe(Player.Character.Position, _commonObjects.Configuration.CollectionRadius).ToList();

			if (pedList.Count == 0)
				ReleaseUndertaker("Whoops, the undertaker had an accident! Call him again.");

			return pedList;
		}

		private void MakeVehicleDrive()
		{
			_commonObjects.Vehicle.EngineRunning = true;

			// The driver chases the player only when no bodies are registered. With bodies, Target
			// resolves to the first body's street position.
			if (_commonObjects.Configuration.FollowPlayer && _commonObjects.DeadPedsAround.Count == 0)
				_commonObjects.Undertaker.Task.DriveTo
					(
						Player.Character,
						CommonFunctions.CorrectedSpeed(_commonObjects.Configuration.ChaseSpeed),
						_commonObjects.Configuration.ObeyTrafficLaws,
						true
					);
			else
				_commonObjects.Undertaker.Task.DriveTo
					(
						_commonObjects.Target,
						CommonFunctions.CorrectedSpeed(_commonObjects.Configuration.ChaseSpeed),
						_commonObjects.Configuration.ObeyTrafficLaws,
						false
					);

			// Records the start position for the stuck check before the arrival checks begin.
			_tickEventHandlers.AttachTickEventToArrivalHandler();
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			_keyHandling.HandleKey(e);
		}

		private void RegisterDeadBodies()
		{
			lock (SyncLock)
			{
				if (!CommonFunctions.PedExists(Player.Character))
				{
					_fail = true;
					CommonFunctions.DisplayText("ERROR: Game claims player character doesn't exist anymore. Please try again.", 5000);
					return;
				}

				var listOfDeadPeds = from ped in GetPedsAround()
				                     where ped.isDead
				                     select ped;

				foreach (var ped in listOfDeadPeds)
				{
					if (!CommonFunctions.PedExists(ped))
						continue;

					var pedToAdd = EnsureDeadPedIsNotAlreadyRegistered(ped);

					if (pedToAdd == null)
						continue;

					pedToAdd.BecomeMissionCharacter(); // setAmbient_ToMission, so we won't get overflow
					_commonObjects.DeadPedsAround.Add(pedToAdd);
				}
			}
		}

		/// <summary>
		/// Hands the registered peds back to the game without deleting them. After RemoveDeadBodies
		/// the list is already empty.
		/// </summary>
		private void ReleaseDeadPedsIfStillAround()
		{
			if (_commonObjects.DeadPedsAround.Count <= 0)
				return;

			foreach (var deadPed in _commonObjects.DeadPedsAround)
				deadPed.NoLongerNeeded();

			_commonObjects.DeadPedsAround.Clear();
		}
	}
}
