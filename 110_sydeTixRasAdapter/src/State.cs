/*
 * Defines the internal events that drive the DSL adapter state machine, each carrying the
 * AdapterId of the adapter it targets. The state machine registers transitions keyed on the
 * concrete event type. Each handler first compares AdapterID with its own, so an event meant for
 * another adapter is declined. The handlers and timeouts also dispatch follow-on events, such as
 * resume-idle and scan requests.
 */
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;

namespace sydeTix.RasAdapter
{
	#region Class _DSLAdapterStateEvent
	/// <summary>
	/// The common base lets SettleOnStartupRequest hold any of the link or scan events in one
	/// variable before dispatching it.
	/// </summary>
	public abstract class _DSLAdapterStateEvent : AbstractAdapterStateEvent
	{
		/// <summary>
		/// Set once by the constructor; IsMyEvent compares it with the machine's own AdapterID.
		/// </summary>
		public readonly AdapterId AdapterID;

		public _DSLAdapterStateEvent (AdapterId deviceId)
		{
			AdapterID = deviceId;
		}
	}
	#endregion

	#region Class _DSLAdapterStartupRequestEvent : _DSLAdapterStateEvent
	/// <summary>
	/// Used only for the startup.
	/// </summary>
	public class _DSLAdapterStartupRequestEvent : _DSLAdapterStateEvent
	{
		/// <summary>
		/// Attach dispatches this event each time it starts the machine. It is handled only in
		/// Initialized, where the state stays unchanged and the machine dispatches the event that
		/// picks its real starting state.
		/// </summary>
		public _DSLAdapterStartupRequestEvent(AdapterId deviceId) : base(deviceId) {}
	}
	#endregion

	#region Class _DSLAdapterShutdownRequestEvent : _DSLAdapterStateEvent
	public class _DSLAdapterShutdownRequestEvent : _DSLAdapterStateEvent
	{
		/// <summary>
		/// Registered with FiniteStateMachine.AnyState, so it reaches Shutdown from every state.
		/// </summary>
		public _DSLAdapterShutdownRequestEvent(AdapterId deviceId) : base(deviceId) {}
	}
	#endregion

	#region Class _DSLAdapterScanRequestEvent : _DSLAdapterStateEvent
	/// <summary>
	/// Also dispatched by the scan-interval timeouts in Idle and LinkConnected.
	/// </summary>
	public class _DSLAdapterScanRequestEvent : _DSLAdapterStateEvent
	{
		public _DSLAdapterScanRequestEvent(AdapterId deviceId) : base(deviceId) {}
	}
	#endregion

	#region Class _DSLAdapterResumeIdleEvent : _DSLAdapterStateEvent
	/// <summary>
	/// To resume from blocked states, such as LinkDisconnected.
	/// </summary>
	public class _DSLAdapterResumeIdleEvent : _DSLAdapterStateEvent
	{
		/// <summary>
		/// Dispatched on entering LinkDisconnected, which moves the machine back to Idle.
		/// </summary>
		public _DSLAdapterResumeIdleEvent(AdapterId deviceId) : base(deviceId) {}
	}
	#endregion

	#region Class _DSLAdapterScanOnHoldRequestEvent : _DSLAdapterStateEvent
	public class _DSLAdapterScanOnHoldRequestEvent : _DSLAdapterStateEvent
	{
		public _DSLAdapterScanOnHoldRequestEvent(AdapterId deviceId) : base(deviceId) {}
	}
	
	#endregion
	
	#region Class _DSLAdapterScanCompletedEvent :_DSLAdapterStateEvent
	public class _DSLAdapterScanCompletedEvent : _DSLAdapterStateEvent
	{
		public _DSLAdapterScanCompletedEvent(AdapterId deviceId) : base(deviceId) {}
	}
	#endregion

	#region Class _DSLAdapterScanResumeEvent : _DSLAdapterStateEvent
	public class _DSLAdapterScanResumeEvent : _DSLAdapterStateEvent
	{
		public _DSLAdapterScanResumeEvent(AdapterId deviceId) : base(deviceId) {}
	}
	#endregion
	
	#region Class _DSLAdapterLinkConnectingEvent : _DSLAdapterStateEvent
	public class _DSLAdapterLinkConnectingEvent : _DSLAdapterStateEvent
	{
		public _DSLAdapterLinkConnectingEvent(AdapterId deviceId) : base(deviceId) {}
	}
	#endregion

	#region Class _DSLAdapterLinkConnectedEvent : _DSLAdapterStateEvent
	public class _DSLAdapterLinkConnectedEvent : _DSLAdapterStateEvent
	{
		public _DSLAdapterLinkConnectedEvent(AdapterId deviceId) : base(deviceId) {}
	}
	#endregion

	#region Class _DSLAdapterConnectionFailureEvent : _DSLAdapterStateEvent
	public class _DSLAdapterConnectionFailureEvent : _DSLAdapterStateEvent
	{
		public _DSLAdapterConnectionFailureEvent(AdapterId deviceId) : base(deviceId) {}
	}
	#endregion
	
}	
