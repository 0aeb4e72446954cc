/*
 * OnTick invokes the single Tock delegate on each Core tick, and each stage swaps itself for the
 * next. Arrival leads to release. Release selects either cruise-if-dismissed or the job timeout,
 * and both lead to off-screen deletion, which detaches itself. A stopwatch and a position anchor
 * detect a vehicle stuck for 20 seconds.
 */
using System;
using System.Diagnostics;
using GTA;

namespace UndertakerService
{
	internal class TickEventHandlers : Script
	{
		private static readonly object SyncLock = new object();
		private readonly CommonObjects _commonObjects;
		private readonly Core _core;
		private readonly Stopwatch _stopwatch;
		private Vector3 _lastVehiclePosition;

		/// <summary>
		/// Starts as an empty delegate that is never removed, so _tock() is never null, even after
		/// every stage has been detached.
		/// </summary>
		private Action _tock = () => { };

		public TickEventHandlers()
		{
		}

		internal TickEventHandlers(Core core)
		{
			_commonObjects = CommonObjects.CreateOrGetThis();
			_core = core;
			_stopwatch = new Stopwatch();

			_core.Tick += OnTick;
		}

		/// <summary>
		/// Add and remove build the combined delegate and publish it with CompareExchange, retrying
		/// if _tock changed in between. Removing a handler that is not attached leaves _tock
		/// unchanged.
		/// </summary>
		internal event Action Tock
		{
			add
			{
				Action initialEvent;
				Action updatedEvent = _tock;

				do
				{
					initialEvent = updatedEvent;
					Action aggregatedEvent = initialEvent + value;
					updatedEvent = System.Threading.Interlocked.CompareExchange<Action>(ref _tock, aggregatedEvent, initialEvent);
				} while (updatedEvent != initialEvent);
			}

			remove
			{
				Action initialEvent;
				Action updatedEvent = _tock;

				do
				{
					initialEvent = updatedEvent;
					Action aggregatedEvent = initialEvent - value;
					updatedEvent = System.Threading.Interlocked.CompareExchange<Action>(ref _tock, aggregatedEvent, initialEvent);
				} while (updatedEvent != initialEvent);
			}
		}

		internal void AttachTickEventToArrivalHandler()
		{
			_lastVehiclePosition = _commonObjects.Vehicle.Position;
			Tock += AtArrival;
		}

		internal void DetachTickEventFromArrivalHandler()
		{
			Tock -= AtArrival;
		}

		internal void PointTickEventToCruiseIfDismissedHandler()
		{
			Tock -= AtArrival;
			Tock += CruiseIfDismissed;
		}

		internal void PointTickEventToTimeout4Undertaker()
		{
			Tock -= AtArrival;
			Tock += Timeout4UndertakerAfterHeDidHisJob;
		}

		/// <summary>
		/// If the vehicle is missing, the call ends as failed. If the vehicle is more than 10 units
		/// (2D) from Target and still moving, this tick waits. If it is that far but has been stuck
		/// for 20 s, it is teleported to Target. Once arrived, the player becomes invincible, the
		/// vehicle stops and the bodies are collected.
		/// </summary>
		private void AtArrival()
		{
			lock (SyncLock)
			{
				if (!CommonFunctions.VehicleExists(_commonObjects.Vehicle))
				{
					_core.ObjectCreationFailed();
					_core.RemoveDeadBodies();
					return;
				}

				var currentVehiclePosition = _commonObjects.Vehicle.Position;

				if (currentVehiclePosition.DistanceTo2D(_commonObjects.Target) > 10f && VehicleHasMovedWithinTimeout())
					return;

				if (_commonObjects.Vehicle.Position.DistanceTo2D(_commonObjects.Target) > 10f && !VehicleHasMovedWithinTimeout())
					TeleportVehicleToDestination();

				Player.Character.Invincible = true;
				_core.Slowdown();
				_core.RemoveDeadBodies();
				ResetMoveQuery();
			}
		}

		/// <summary>
		/// Runs once: it orders a cruise at 12.5 and then moves to the deletion stage.
		/// </summary>
		private void CruiseIfDismissed()
		{
			lock (SyncLock)
			{
				if (CommonFunctions.PedExists(_commonObjects.Undertaker))
					_commonObjects.Undertaker.Task.CruiseWithVehicle(_commonObjects.Vehicle, CommonFunctions.CorrectedSpeed(25.0f), true);

				PointTickEventToDeleteWhenOffScreenHandler();
			}
		}

		/// <summary>
		/// Deletes both the driver and the vehicle, then detaches this stage, in either of two
		/// cases. One is when the vehicle is off screen and farther than CollectionRadius from the
		/// player. The other is when it has stood still for 20 seconds.
		/// </summary>
		private void DeleteWhenOffScreen()
		{
			lock (SyncLock)
			{
				if (CommonFunctions.VehicleExists(_commonObjects.Vehicle) && !_commonObjects.Vehicle.isOnScreen && _commonObjects.Vehicle.Position.DistanceTo(Player.Character.Position) > _commonObjects.Configuration.CollectionRadius)
				{
					if (CommonFunctions.PedExists(_commonObjects.Undertaker))
						_commonObjects.Undertaker.Delete();

					_commonObjects.Vehicle.isRequiredForMission = false;
					_commonObjects.Vehicle.Delete();
					DetachTickEventFromDeleteWhenOffScreenHandler();
				}

				if (!CommonFunctions.PedExists(_commonObjects.Undertaker) && !CommonFunctions.VehicleExists(_commonObjects.Vehicle))
					DetachTickEventFromDeleteWhenOffScreenHandler();

				// The stuck check returns true once the vehicle is gone, so after a deletion above
				// the tick ends here.
				if (VehicleHasMovedWithinTimeout())
					return;

				if (CommonFunctions.PedExists(_commonObjects.Undertaker))
					_commonObjects.Undertaker.Delete();

				if (CommonFunctions.VehicleExists(_commonObjects.Vehicle))
					_commonObjects.Vehicle.Delete();

				DetachTickEventFromDeleteWhenOffScreenHandler();
			}
		}

		private void DetachTickEventFromDeleteWhenOffScreenHandler()
		{
			Tock -= DeleteWhenOffScreen;
		}

		private void OnTick(object sender, EventArgs e)
		{
			_tock();
		}

		/// <summary>
		/// Removes both possible predecessor stages, because this stage is reached from either one.
		/// </summary>
		private void PointTickEventToDeleteWhenOffScreenHandler()
		{
			Tock -= Timeout4UndertakerAfterHeDidHisJob;
			Tock -= CruiseIfDismissed;
			Tock += DeleteWhenOffScreen;
		}

		private void ResetMoveQuery()
		{
			_stopwatch.Reset();

			if (CommonFunctions.VehicleExists(_commonObjects.Vehicle))
				_lastVehiclePosition = _commonObjects.Vehicle.Position;
		}

		private void TeleportVehicleToDestination()
		{
			ResetMoveQuery();
			_commonObjects.Vehicle.Position = _commonObjects.Target;
			_commonObjects.Vehicle.PlaceOnGroundProperly();
		}

		/// <summary>
		/// When not dismissed, this waits 5 s inside the tick. If the driver is still outside the
		/// vehicle after that, both are deleted. Otherwise the driver cruises off at 12.5 and the
		/// deletion stage takes over.
		/// </summary>
		private void Timeout4UndertakerAfterHeDidHisJob()
		{
			lock (SyncLock)
			{
				if
				(
					CommonFunctions.PedExists(_commonObjects.Undertaker) &&
					CommonFunctions.VehicleExists(_commonObjects.Vehicle) &&
					!_commonObjects.Dismissed
				)
				{
					Wait(5000);

					if
					(
						CommonFunctions.PedExists(_commonObjects.Undertaker) &&
						CommonFunctions.VehicleExists(_commonObjects.Vehicle) &&
						!_commonObjects.Undertaker.isInVehicle(_commonObjects.Vehicle)
					)
					{
						_commonObjects.Vehicle.Delete();
						_commonObjects.Undertaker.Delete();
						PointTickEventToDeleteWhenOffScreenHandler();
						return;
					}
				}

				if (CommonFunctions.PedExists(_commonObjects.Undertaker) && CommonFunctions.VehicleExists(_commonObjects.Vehicle))
					_commonObjects.Undertaker.Task.CruiseWithVehicle(_commonObjects.Vehicle, CommonFunctions.CorrectedSpeed(25.0f), true);

				PointTickEventToDeleteWhenOffScreenHandler();
			}
		}

		/// <summary>
		/// Always returns true when ObeyTrafficLaws is set or the vehicle is missing. Otherwise
		/// distance is measured from the anchor, not per tick. A vehicle creeping 1 unit per tick
		/// starts the stopwatch and resets it only at 2 units from the anchor. After 20 seconds
		/// without a reset, it returns false.
		/// </summary>
		private bool VehicleHasMovedWithinTimeout()
		{
			if (_commonObjects.Configuration.ObeyTrafficLaws)
				return true;

			if (!CommonFunctions.VehicleExists(_commonObjects.Vehicle))
				return true;

			var currentVehiclePosition = _commonObjects.Vehicle.Position;

			if (currentVehiclePosition.DistanceTo2D(_lastVehiclePosition) < 2.0f && !_stopwatch.IsRunning)
				_stopwatch.Start();
			else if (_commonObjects.Vehicle.Position.DistanceTo2D(_lastVehiclePosition) >= 2.0f)
				ResetMoveQuery();

			return _stopwatch.Elapsed.TotalSeconds < 20;
		}
	}
}
