/*
 * Holds the state the script parts share as a single lazily created instance: configuration,
 * vehicle, driver, registered dead peds, the dismissal flag and the tick interval.
 */
using System;
using System.Collections.Generic;
using GTA;

namespace UndertakerService
{
	internal class CommonObjects : Script
	{
		private static CommonObjects myself;
		private static readonly object SyncLock = new object();
		private Vector3 _target;

		internal List<Ped> DeadPedsAround;
		internal bool Dismissed;
		internal int GlobalTickInterval = CommonFunctions.SHORT_INTERVAL;
		internal Ped Undertaker;
		internal Vehicle Vehicle;

		[Obsolete("Do NOT use this constructor!")]
		public CommonObjects()
		{
		}

		internal ConfigurationContainer Configuration { get; set; }

		/// <summary>
		/// Returns the street position nearest the first registered dead ped if it still exists.
		/// Otherwise it returns the player's position when FollowPlayer is set, and the stored
		/// target when it is not. DeadPedsAround and Configuration must be set before this is read.
		/// </summary>
		internal Vector3 Target
		{
			get
			{
				if (DeadPedsAround.Count > 0 && CommonFunctions.PedExists(DeadPedsAround[0]))
					return World.GetNextPositionOnStreet(DeadPedsAround[0].Position);

				return Configuration.FollowPlayer ? Player.Character.Position : _target;
			}
			set
			{
				_target = World.GetNextPositionOnStreet(value);
			}
		}

		/// <summary>
		/// The lock ensures a single instance is created, and every later call returns that same
		/// instance.
		/// </summary>
		internal static CommonObjects CreateOrGetThis()
		{
			lock (SyncLock)
			{
				return myself ?? (myself = new CommonObjects());
			}
		}
	}
}
