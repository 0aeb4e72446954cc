using System.Collections.Generic;
using System.Windows.Forms;

namespace UndertakerService
{
	/// <summary>
	/// ONLY fields or auto-properties.
	/// Requirements: Allow the XmlSerializer to create exactly the same ConfigurationContainer
	/// he created at the end of a session. We do NOT support a second constructor. YAGNI.
	/// </summary>
	public class ConfigurationContainer
	{
		public ConfigurationContainer()
		{
			// In the constructor, initialize all the editable types that don't point at a class or interface.
			// Every class or interface MUST be initialized, otherwise we get null pointer exceptions.
			Keys = new List<KeyContainer>();
		}

		//
		// ATTENTION! Auto-properties now preserve the order of fields as we don't support
		// a second constructor that would create an object that the XmlSerializer cannot interpret.
		//
		public float ChaseSpeed { get; set; }

		/// <summary>
		/// Radius of the body search around the player, and the distance past which the dismissed
		/// vehicle gets deleted.
		/// </summary>
		public float CollectionRadius { get; set; }

		/// <summary>
		/// When true, the driver chases the player instead of a fixed point, but only if no bodies
		/// were registered.
		/// </summary>
		public bool FollowPlayer { get; set; }

		public List<KeyContainer> Keys { get; set; }

		/// <summary>
		/// When true, the stuck check always reports movement, so the vehicle is never teleported
		/// or deleted for standing still.
		/// </summary>
		public bool ObeyTrafficLaws { get; set; }

		public string VehicleName { get; set; }

		/// <summary>
		/// Milliseconds per body: 3 bodies at 3000 take 9000 ms of collection.
		/// </summary>
		public int WorkTimePerDeadPed { get; set; }
	}
}
