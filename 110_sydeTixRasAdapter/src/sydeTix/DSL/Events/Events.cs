/*
 * Defines the events the DSL adapter reports to the mobility engine, apart from the internal state
 * machine events. Most are thin subclasses that pass an event name, adapter id, adapter name and
 * network name to an abstract base. Two of them add an error message string.
 * DSLNetworksAvailableEvent carries a network list together with the device id. In the shown code,
 * Scan dispatches a DSLNetworkDiscoveryEvent named "ScanCompleted", and ReportNetworks and the
 * shutdown paths dispatch DSLNetworksAvailableEvent.
 */
using sydeTix.BasicStructs;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.NetworkStructs;
using sydeTix.EventDispatchAndSink;


namespace sydeTix.DSL.Events
{
	#region DSLNetworkDiscoveryEvent : AbstractNetworkDiscoveryEvent
	/// <summary>
	/// This events tries to do only one thing - notify list of networks visible by this adapter.
	/// </summary>
	public class DSLNetworkDiscoveryEvent : AbstractNetworkDiscoveryEvent
	{
		/// <summary>
		/// Scan builds this event from the label "ScanCompleted" plus the adapter's Id and
		/// FriendlyName.
		/// </summary>
		public DSLNetworkDiscoveryEvent (string name, AdapterId adapterId, string adapterName) : base (name, adapterId, adapterName) {}
	}
	#endregion
	
	#region DSLConnectingEvent : AbstractLinkSensedEvent
	public class DSLConnectingEvent : AbstractLinkSensedEvent
	{
		public DSLConnectingEvent (string name, AdapterId adapterId, string adapterName, string networkName) : base (name, adapterId, adapterName, networkName) {}
	}
	#endregion
	
	#region DSLConnectedEvent : AbstractLinkConnectedEvent
	public class DSLConnectedEvent : AbstractLinkConnectedEvent
	{
		public DSLConnectedEvent (string name, AdapterId adapterId, string adapterName, string networkName) : base (name, adapterId, adapterName, networkName) {}
	}
	#endregion
	
	#region DSLLinkConnectedEvent : AbstractLinkConnectedEvent
	public class DSLLinkConnectedEvent : AbstractLinkConnectedEvent
	{
		public DSLLinkConnectedEvent (string name, AdapterId adapterId, string adapterName, string networkName) : base (name, adapterId, adapterName, networkName) {}
	}
	#endregion
	
	#region DSLDisconnectingEvent : AbstractLinkDisconnectedEvent
	public class DSLDisconnectingEvent : AbstractLinkDisconnectedEvent
	{
		public DSLDisconnectingEvent (string name, AdapterId adapterId, string adapterName, string networkName) : base (name, adapterId, adapterName, networkName) {}
	}
	#endregion
	
	#region DSLDisconnectedEvent : AbstractLinkDisconnectedEvent
	public class DSLDisconnectedEvent : AbstractLinkDisconnectedEvent
	{
		public DSLDisconnectedEvent (string name, AdapterId adapterId, string adapterName, string networkName) : base (name, adapterId, adapterName, networkName) {}
	}
	#endregion


	#region Class DSLConnectionErrorEvent
	/// <summary>
	/// Event carrying a connection error message.
	/// </summary>
	public class DSLConnectionErrorEvent : AbstractLinkDisconnectedEvent
	{
		/// <summary>
		/// Set only by the constructor and exposed read-only through ErrorMessage; it is stored as
		/// passed, so null is possible.
		/// </summary>
		private string _errorMessage;
		public DSLConnectionErrorEvent(string name, AdapterId adapterId, string adapterName, string networkName, string errorMessage) : base(name, adapterId, adapterName, networkName) 
		{
			_errorMessage = errorMessage;
		}

		public string ErrorMessage
		{
			get { return _errorMessage; }
		}
	}
	#endregion

	#region Class CredentialErrorEvent : AbstractLinkSensedEvent
	/// <summary>
	/// Event carrying a credential error message.
	/// </summary>
	public class CredentialErrorEvent : AbstractLinkSensedEvent
	{
		/// <summary>
		/// Unlike DSLConnectionErrorEvent, this event derives from AbstractLinkSensedEvent, the
		/// same base as DSLConnectingEvent.
		/// </summary>
		private string _errorMessage;
		public CredentialErrorEvent (string name, AdapterId adapterId, string adapterName, string networkName, string errorMessage ) : base(name, adapterId, adapterName, networkName)
		{
			_errorMessage = errorMessage;
		}

		public string ErrorMessage
		{
			get {return _errorMessage;}
		}
	}
	#endregion

	#region Class DSLNetworksAvailableEvent
	/// <summary>
	/// Reports the list of networks visible to the DSL adapter.
	/// A null list reports that no network is available.
	/// </summary>
	public class DSLNetworksAvailableEvent : AbstractMobilityEngineEvent
	{
		/// <summary>
		/// ReportNetworks passes the list that GetScanList filled, holding the adapter's single
		/// DSLNetwork with a freshly set ConnectStatus. OnEnterShutdown and OnShutdownRequest pass
		/// null.
		/// </summary>
		public readonly NetworkList DSLNetworkList;
		/// <summary>
		/// Taken from _dslAdapter.DeviceInfo.Id, the same id that Initialize stores as the state
		/// machine's AdapterID.
		/// </summary>
		public readonly AdapterId   DeviceId;
		public DSLNetworksAvailableEvent (NetworkList networks, AdapterId device)
		{
			DSLNetworkList = networks;
			DeviceId       = device;
		}
	}
	#endregion
	
	
} //namespace sydeTix.DSL.Events
