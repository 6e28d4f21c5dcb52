using System;
using System.Net;
using sydeTix.Logger;
using sydeTix.AdapterCommon;
using sydeTix.Constants;
using sydeTix.NetworkStructs;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.AdapterCommon.Events;
using sydeTix.RasAdapter;
using sydeTix.BasicStructs;
using sydeTix.StateMachine;
using sydeTix.DSL.Events;


namespace sydeTix.RasAdapter
{
	/// <summary>
	/// Adapter for a DSL link that delegates connect, disconnect, statistics and quality data to a
	/// dial-up (RAS) adapter built by RasFactory, and reports one DSL network through its own state
	/// machine.
	/// </summary>
	public class DSLAdapter : GenericAdapter, IScan, IRasAdapter, IRasSQMData
	{
		#region ServiceName property
		
		/// <summary>
		/// The lock object and the service name are static, so every DSLAdapter instance in the
		/// process shares one service name; a Connect on one adapter changes the name the others
		/// report.
		/// </summary>
		private static readonly object _syncObject = new object();
		private static string _serviceName;
		
		#endregion
		
		#region RAS adapter
		
		private readonly IRasAdapter _rasAdapter;
		private readonly RASDeviceInfo _rasDeviceInfo;
		/// <summary>
		/// This logger is separate from the one the nested state machine creates for itself.
		/// </summary>
		private readonly IAppLog _log = new AppLog("", true);
		
		#endregion
		
		#region Class implementation
		

		/// <summary>
		/// Construct a DLSAdapter object
		/// </summary>
		public DSLAdapter(GenericDeviceInfo deviceInfo) : base(deviceInfo)
		{
			RasFactory.IRasAdapterFactory factory = new RasFactory.AdapterFactory();
			// Stays null when deviceInfo is not a RASDeviceInfo, and CreateDSLNetwork then throws
			// on its first dereference.
			_rasDeviceInfo = deviceInfo as AdapterCommon.RASDeviceInfo;
			
			// Initialize the network structure for the adapter
			_network = CreateDSLNetwork();
			
			// The RAS adapter holds the same DSLNetwork instance that GetDSLNetwork later updates
			// in place.
			_rasAdapter = factory.CreateRasAdapter(deviceInfo, _network);
		}
		
		#region IRasAdapter implementation
		/// <summary>
		/// Connect to the device (modem).
		/// </summary>
		public bool Connect(IRasConnectParam connParam)
		{
			// Set before connecting so the setter pushes the name down to the RAS adapter before
			// it dials. A null connParam throws here.
			ServiceName = connParam.ServiceName;

			// The RAS adapter's result is not inspected. True only means the request was handed
			// on.
			_rasAdapter.Connect(connParam);
			return true;
		}

		/// <summary>
		/// Disconnect from the device (modem).
		/// </summary>
		public bool Disconnect()
		{
			// As with Connect, true is returned whatever the RAS adapter does.
			_rasAdapter.Disconnect();
			return true;
		}
		
		/// <summary>
		/// Status of the adapter.
		/// </summary>
		public bool IsConnected
		{
			get {return _rasAdapter.IsConnected;}
		}
		
		/// <summary>
		/// Name of the network service.
		/// </summary>
		public string ServiceName
		{
			get
			{
				// Reads and writes share the lock so the static name and the name forwarded to the
				// RAS adapter change together.
				lock (_syncObject)
				{
					return _serviceName;
				}
			}
			set
			{
				lock (_syncObject)
				{
					_serviceName = value;
					// The null check covers the time during construction before _rasAdapter is
					// assigned.
					if (_rasAdapter != null) _rasAdapter.ServiceName = _serviceName;
				}
			}
		}
		#endregion
		
		#region IAdapter implementation

		/// <summary>
		/// Attach to the device (modem).
		/// Start the adapter state machine.
		/// </summary>
		public override EnumErrorCode Attach()
		{
			EnumErrorCode resultCode = EnumErrorCode.ERROR_SUCCESS;
			// Returns ERROR_SUCCESS at once; discovery carries on asynchronously inside the state
			// machine.
			StartAdapterStatemachine();
			return resultCode;
		}

		/// <summary>
		/// Pause the scanning on the device (modem).
		/// </summary>
		public override bool StopScanning()
		{
			_log.Info("Stopping scan on DSL adapter ({0})", DeviceInfo.FriendlyName);
			// Tears down the state machine; a later Attach builds a new one.
			StopAdapterStatemachine();
			return true;
		}

		/// <summary>
		/// Detach from the device (not the network).
		/// </summary>
		public override EnumErrorCode Detach()
		{
			return EnumErrorCode.ERROR_SUCCESS;
		}

		/// <summary>
		/// The current link state of the device (modem).
		/// </summary>
		public override EnumAdapterLinkState LinkState
		{
			get
			{
				// SettleOnStartupRequest switches on this value, so with Undefined it takes its default
				// branch and dispatches a scan request.
				return EnumAdapterLinkState.Undefined; // Not used for new framework.
			}
		}

		/// <summary>
		/// Not yet implemented.
		/// </summary>
		public override bool GetCurrentIPAddress(ref IPAddress address)
		{
			return false;
		}

		/// <summary>
		/// Name of the connected network
		/// </summary>
		public override string NetworkName
		{
			get
			{
				// With LinkState as defined in this class this test never matches LinkUp, so
				// the result is an empty string.
				if (LinkState != EnumAdapterLinkState.LinkUp)
					return string.Empty;
				return DeviceInfo.FriendlyName;
			}
		}

		/// <summary>
		/// Not used now.
		/// </summary>
		public override void Notify(DeviceEventArg notify)
		{
		}

		/// <summary>
		/// Returns the connection statistics.
		/// </summary>
		public override IAdapterStatistics GetStatistics()
		{
			return GetConnectionStatistics ();
		}

		/// <summary>
		/// Connection statistics of the underlying RAS adapter.
		/// </summary>
		public IAdapterStatistics GetConnectionStatistics()
		{
			return _rasAdapter.GetConnectionStatistics();
		}

		/// <summary>
		/// Initiate scan on the rasdevice (modem).
		/// The state machine will call this method to scan for networks on the device.
		/// </summary>
		/// <remarks>
		/// The scan completion is dispatched in the calling thread.
		/// </remarks>
		/// <returns> Returns success once the scan is requested. </returns>
		public EnumErrorCode Scan()
		{
			// Both completion events have already been dispatched by the time the method
			// returns.
			EnumErrorCode result = EnumErrorCode.ERROR_SUCCESS;

			//
			// Scan is a no-op currently
			// Making an explicit call here to simulate that no-opertaion
			// has completed so that states can be entered and exited cleanly.
			AdapterId id = DeviceInfo.Id;
			string name = DeviceInfo.FriendlyName;
			// The completion is dispatched synchronously so the state machine can leave Scanning
			// for Idle, or report from LinkConnected, without waiting on a device.
			MobilityEngineEventDispatcher.DispatchEvent (new _DSLAdapterScanCompletedEvent (id));
			// This separate discovery event is sent for listeners outside the adapter state
			// machine.
			SendEvent (new DSLNetworkDiscoveryEvent ("ScanCompleted", id, name));

			return result;
		}

		/// <summary>
		/// Returns a list of NetworkList (of type NetworkList) for the rasdevice (modem).
		/// </summary>
		/// <param name="list">
		/// The network list is returned in this object.
		/// A new list is allocated if null is passed.
		/// </param>
		/// <remarks>
		/// You should call one of the Scan () methods prior to calling this method.
		/// </remarks>
		/// <example>
		/// <code>
		/// // Return the scanned list as seen by this adapter.
		/// NetworkList list = new NetworkList ();
		/// adapter.GetScanList (ref list);
		/// </code>
		/// </example>
		/// <returns> Returns ERROR_SUCCESS if successfull. Error coded otherwise. </returns>
		public EnumErrorCode GetScanList(ref NetworkList list)
		{
			// Stays a failure code only if GetDSLNetwork returns null. The network is created in
			// the constructor, so that does not happen here.
			EnumErrorCode result = EnumErrorCode.ERROR_FAIL;
			
			_log.Debug("RasAdapter::GetScanList() called");
			// Lets callers pass null and receive a new list, as ReportNetworks does.
			if (list == null)
			{
				list = new NetworkList ();
			}
			
			DSLNetwork network = GetDSLNetwork();
			if (network != null)
			{
				// Adds to whatever the caller's list already holds. Passing the same list twice
				// adds the network twice.
				list.Add(network);
				result = EnumErrorCode.ERROR_SUCCESS;
			}
			
			return result;
		}

		#endregion
		
		
		#region Helper private methods
		
		/// <summary>
		/// The single network object this adapter reports; it is reused on every scan instead of
		/// being recreated.
		/// </summary>
		private DSLNetwork _network;
		
		/// <summary>
		/// Builds the network at construction time. Falls back to a fixed display name while no
		/// service name is set.
		/// </summary>
		private DSLNetwork CreateDSLNetwork()
		{
			DSLNetwork dslNetwork = new sydeTix.NetworkStructs.DSLNetwork();
			dslNetwork.DeviceID = _rasDeviceInfo.Id;
			dslNetwork.DeviceName = _rasDeviceInfo.RASDevice.DeviceName;
			dslNetwork.MacAddress = "0T:0B:0D";
			// Reads the shared static ServiceName, so a name set by any instance is picked up
			// here.
			dslNetwork.NetworkName = string.IsNullOrEmpty(ServiceName) ? "DSL Connection" : ServiceName;

			// Get rassstate for our line
			dslNetwork.ConnectStatus = _rasAdapter != null && _rasAdapter.IsConnected ? 1 : 0;
			

			return dslNetwork;
		}

		private DSLNetwork GetDSLNetwork()
		{
			// get rassstate for our line
			_network.ConnectStatus = _rasAdapter != null && _rasAdapter.IsConnected ? 1 : 0;
			// Only ConnectStatus is refreshed; the name set at construction is not updated when
			// ServiceName changes later.
			return _network;
		}
		
		private void SendEvent (AbstractAdapterEvent evt)
		{
			MobilityEngineEventDispatcher.DispatchEvent (evt);
		}
		
		#region Interface IRasSQMData
		#region Interface Implementation

		#region IRasSQMData

		public string RasVersion
		{
			get
			{
				// Each quality property casts on every read and returns "" (or 0) when the RAS
				// adapter does not implement IRasSQMData.
				IRasSQMData rasSqmData = _rasAdapter as IRasSQMData;
				if (rasSqmData == null)
					return "";
				return rasSqmData.RasVersion;
			}
		}

		public string PPPExtensions
		{
			get
			{
				IRasSQMData rasSqmData = _rasAdapter as IRasSQMData;
				if (rasSqmData == null)
					return "";
				return rasSqmData.PPPExtensions;
			}
		}

		public string SWCompression
		{
			get
			{
				IRasSQMData rasSqmData = _rasAdapter as IRasSQMData;
				if (rasSqmData == null)
					return "";
				return rasSqmData.SWCompression;
			}
		}

		public string BaudRate
		{
			get
			{
				IRasSQMData rasSqmData = _rasAdapter as IRasSQMData;
				if (rasSqmData == null)
					return "";
				return rasSqmData.BaudRate;
			}
		}

		public string POPType
		{
			get
			{
				IRasSQMData rasSqmData = _rasAdapter as IRasSQMData;
				if (rasSqmData == null)
					return "";
				return rasSqmData.POPType;
			}
		}

		public string AccessType
		{
			get
			{
				IRasSQMData rasSqmData = _rasAdapter as IRasSQMData;
				if (rasSqmData == null)
					return "";
				return rasSqmData.AccessType;
			}
		}

		public string ServerIPAddress
		{
			get
			{
				IRasSQMData rasSqmData = _rasAdapter as IRasSQMData;
				if (rasSqmData == null)
					return "";
				return rasSqmData.ServerIPAddress;
			}
		}

		public string ClientIPAddress
		{
			get
			{
				IRasSQMData rasSqmData = _rasAdapter as IRasSQMData;
				if (rasSqmData == null)
					return "";
				return rasSqmData.ClientIPAddress;
			}
		}

		public int ConnectionFailureReasonCode
		{
			get
			{
				IRasSQMData rasSqmData = _rasAdapter as IRasSQMData;
				// Zero stands for "no code available" when the RAS adapter has no quality data.
				if (rasSqmData == null)
					return 0;
				return rasSqmData.ConnectionFailureReasonCode;
			}
		}

		#endregion
		#endregion
		#endregion

		#endregion

		#endregion
		
		#region state machine
		private DSLAdapterStateMachine _adapterSM;
		
		/// <summary>
		/// Create the DSLAdapter statemachine. Only a single instance of the state machine is allowed.
		/// Subsequent calls to this method have no effect.
		/// Also, this method requests a startup event to be dispatched after the state machine is started.
		/// The adapter state machine takes care of startig up the device to discover whatever network is available.
		/// This method (or its caller) does not wait for statemachine to finish the discovery process.
		/// </summary>
		private void StartAdapterStatemachine()
		{
			// Creates the machine at most once per start. The startup request below is still
			// dispatched on every Attach, so a repeated Attach triggers another startup report.
			if (_adapterSM == null)
			{
				_adapterSM = new DSLAdapterStateMachine ("DSLAdapterSM", typeof(AdapterState));
				_adapterSM.Initialize (this);
				// Started synchronously so the machine is ready to receive the startup request
				// dispatched next.
				_adapterSM.SyncStart ();
			}

			// Upon starting the state machine, start discovering the network...
			MobilityEngineEventDispatcher.DispatchEvent (new _DSLAdapterStartupRequestEvent (_adapterSM.AdapterID));
		}

		private void StopAdapterStatemachine()
		{
			if (_adapterSM != null)
			{
				// Stops the machine before cancelling it. Clearing the field makes CurrentState
				// report Idle and lets Attach build a fresh machine.
				_adapterSM.UnInitialize ();
				_adapterSM.Cancel ();
				_adapterSM = null;
			}
		}

		/// <summary>
		/// State Getter for DSLAdapter
		/// </summary>
		public override AdapterState CurrentState
		{
			get
			{
				if (_adapterSM == null)
				{
					// With no machine running, the adapter reports Idle.
					return AdapterState.Idle;
				}
				else
				{
					return (AdapterState) _adapterSM.CurrentState;
				}
			}
		}

		/// <summary>
		/// State machine driving the DSL adapter.
		/// </summary>
		protected class DSLAdapterStateMachine : AdapterCommon.AbstractAdapterStateMachine
		{
			private DSLAdapter _dslAdapter;
			
			/// <summary>
			/// Background scan interval
			/// </summary>
			public int ScanInterval
			{
				get {return _scanInterval;}
				set {_scanInterval = value;}
			}
			/// <summary>
			/// Read only in the constructor to build the timeouts, so setting ScanInterval
			/// afterwards does not change the timers.
			/// </summary>
			private int _scanInterval = 15;  // sec

			/// <summary>
			/// Sets up the states, transitions and background scan timeouts.
			/// </summary>
			public DSLAdapterStateMachine (string threadName, Type enumStates) : base (threadName, enumStates)
			{
				_log = new sydeTix.Logger.AppLog ("", true);

				States[AdapterState.Initialized    ].OnEnter += OnEnterInitialized;
				States[AdapterState.Idle           ].OnEnter += OnEnterIdle;
				States[AdapterState.Scanning       ].OnEnter += OnEnterScanning;
				States[AdapterState.LinkConnecting ].OnEnter += OnEnterLinkConnecting;
				States[AdapterState.LinkDisconnecting].OnEnter += OnEnterLinkDisconnecting;
				States[AdapterState.LinkDisconnected ].OnEnter += OnEnterLinkDisconnected;
				States[AdapterState.ScanOnHold].OnEnter += OnEnterScanOnHold;
				States[AdapterState.Shutdown].OnEnter += OnEnterShutdown;


				// The startup request leaves the state at Initialized; the handler then dispatches
				// the event that drives the real transition.
				AddTransition<_DSLAdapterStartupRequestEvent>(AdapterState.Initialized, NoStateTransition, OnStartupRequest);
				AddTransition<_DSLAdapterLinkConnectingEvent>(AdapterState.Initialized, AdapterState.LinkConnecting, OnLinkConnectingEvent);
				AddTransition<_DSLAdapterLinkConnectedEvent>(AdapterState.Initialized, AdapterState.LinkConnected, OnLinkConnectedEvent);
				AddTransition<_DSLAdapterLinkDisconnectingEvent>(AdapterState.Initialized, AdapterState.LinkDisconnecting, OnLinkDisconnectingEvent);
				AddTransition<_DSLAdapterLinkDisconnectedEvent>(AdapterState.Initialized, AdapterState.LinkDisconnected, OnLinkDisconnectedEvent);
				AddTransition<_DSLAdapterScanRequestEvent>(AdapterState.Initialized, AdapterState.Scanning, OnScanRequest);

				AddTransition<_DSLAdapterScanRequestEvent>(AdapterState.Idle, AdapterState.Scanning, OnScanRequest);
				AddTransition<_DSLAdapterLinkConnectingEvent>(AdapterState.Idle, AdapterState.LinkConnecting, OnLinkConnectingEvent);

				AddTransition<_DSLAdapterScanCompletedEvent>(AdapterState.Scanning, AdapterState.Idle, OnScanCompleted);
				AddTransition<_DSLAdapterLinkConnectingEvent>(AdapterState.Scanning, AdapterState.LinkConnecting, OnLinkConnectingEvent);

				AddTransition<_DSLAdapterLinkDisconnectingEvent>(AdapterState.LinkConnecting, AdapterState.LinkDisconnecting, OnLinkDisconnectingEvent);
				AddTransition<_DSLAdapterLinkConnectedEvent>(AdapterState.LinkConnecting, AdapterState.LinkConnected, OnLinkConnectedEvent);

				// Background scans in LinkConnected keep the state and only refresh the network
				// report.
				AddTransition<_DSLAdapterScanRequestEvent>(AdapterState.LinkConnected, NoStateTransition, OnBackgroundScanRequest);
				AddTransition<_DSLAdapterScanCompletedEvent>(AdapterState.LinkConnected, NoStateTransition, OnBackgroundScanCompleted);
				AddTransition<_DSLAdapterConnectionFailureEvent>(AdapterState.LinkConnecting, AdapterState.LinkDisconnected, OnConnectionFailure);
				AddTransition<_DSLAdapterLinkDisconnectingEvent>(AdapterState.LinkConnected, AdapterState.LinkDisconnecting, OnLinkDisconnectingEvent);
				AddTransition<_DSLAdapterLinkDisconnectedEvent>(AdapterState.LinkConnecting, AdapterState.LinkDisconnected, OnLinkDisconnectedEvent);
				AddTransition<_DSLAdapterLinkDisconnectedEvent>(AdapterState.LinkDisconnecting, AdapterState.LinkDisconnected, OnLinkDisconnectedEvent);
				AddTransition<_DSLAdapterResumeIdleEvent>(AdapterState.LinkDisconnected, AdapterState.Idle, OnResumeToIdle);

				// Shutdown is accepted from every state.
				AddTransition<_DSLAdapterShutdownRequestEvent>(FiniteStateMachine.AnyState, AdapterState.Shutdown, OnShutdownRequest);

				// Schedule a background scan when idle or connected.
				SetTimeout (
					new TimeSpan(0,0,_scanInterval), 
					AdapterState.Idle, 
					AdapterState.Scanning, 
					OnSendScanRequest);
				// In LinkConnected the timeout stays in the same state and dispatches a scan
				// request that OnBackgroundScanRequest handles.
				SetTimeout (
					new TimeSpan(0,0,_scanInterval), 
					AdapterState.LinkConnected, 
					NoStateTransition, 
					OnSendScanRequest);

			}
			
			public override void Initialize(GenericAdapter adapter)
			{
				// Stays null if a different adapter type is passed; DoScan checks for that, but
				// ReportNetworks and NotifyNetworkAvailability do not.
				_dslAdapter = adapter as DSLAdapter;
				AdapterID = adapter.DeviceInfo.Id;	
			}
			
			public void UnInitialize()
			{
				Stop();
			}
			
			private void OnEnterUninitialized()
			{
				Write2Console ("OnEnterUninitialized");
			}

			private void OnEnterInitialized()
			{
				Write2Console("OnEnterInitialized");
			}

			private void OnEnterIdle()
			{
				Write2Console("OnEnterIdle");
			}
			
			private void OnEnterScanning()
			{
				Write2Console ("OnEnterScanning");
				// Scan dispatches ScanCompleted synchronously, which moves the machine from
				// Scanning back to Idle.
				DoScan();
			}
			
			private void OnEnterScanOnHold()
			{
				Write2Console("OnEnterScanOnHold");
			}
			
			private void OnEnterLinkConnecting()
			{
				Write2Console ("OnEnterLinkConnecting");
			}
			
			private void OnEnterLinkDisconnecting()
			{
				Write2Console("OnEnterLinkDisconnecting");
			}

			private void OnEnterLinkDisconnected()
			{
				Write2Console("OnEnterLinkDisconnected");
				// LinkDisconnected is left at once: entering it queues a resume to Idle.
				MobilityEngineEventDispatcher.DispatchEvent(new _DSLAdapterResumeIdleEvent (AdapterID));
			}
			
			private void OnEnterShutdown()
			{
				// Shutdown reports an empty (null) network list. OnShutdownRequest does the same,
				// so the null report is sent twice.
				NotifyNetworkAvailability(null);
			}
			
			protected virtual bool OnStartupRequest(_DSLAdapterStartupRequestEvent evt)
			{
				if ( ! IsMyEvent(evt.AdapterID))
					return false;

				Write2Console("Startup request received");
				// The event for the current link state is queued before the networks are reported.
				SettleOnStartupRequest();
				
				ReportNetworks();
				return true;
			}

			/// <summary>
			/// Initiate a user requested scan (when in idle state).
			/// We move to scanning state on receiving this event before sending any messages.
			/// </summary>
			protected virtual bool OnScanRequest(_DSLAdapterScanRequestEvent evt)
			{
				if ( ! IsMyEvent(evt.AdapterID))
					return false;

				Write2Console("Scan request received");
				return true;
			}
			
			protected virtual bool OnBackgroundScanRequest(_DSLAdapterScanRequestEvent evt)
			{
				if ( ! IsMyEvent(evt.AdapterID)) 
					return false;

				DoScan ();
				// Returns false even after scanning, so the event is not consumed and other
				// handlers can still act on it.
				return false; // allow other workflows to be triggered
			}
			
			protected virtual bool OnScanOnHoldRequest(_DSLAdapterScanOnHoldRequestEvent evt)
			{
				if(!IsMyEvent (evt.AdapterID))
					return false;
				
				Write2Console("Scan On Hold request received");
				return true;
			}
			
			/// <summary>
			/// Since we already initiated the scan and complete in the event handler,
			/// this event handler only reports the networks.
			/// </summary>
			/// <param name="evt"></param>
			/// <returns></returns>
			protected virtual bool OnScanCompleted(_DSLAdapterScanCompletedEvent evt)
			{
				if(!IsMyEvent (evt.AdapterID))
					return false;
				
				Write2Console("Scan Completed");
				
				//report network always states... the mobility engine cannot accept and event that a network has been removed
				// called after a state machine transition. But when networks stop being visible we have to report it.
				ReportNetworks();
				
				return true;
			}

			protected virtual bool OnBackgroundScanCompleted(_DSLAdapterScanCompletedEvent evt)
			{
				if(!IsMyEvent (evt.AdapterID))
					return false;
				
				Write2Console("Background Scan Completed");
				
				//report network always states... the mobility engine cannot accept and event that a network has been removed
				// called after a state machine transition. But when networks stop being visible we have to report it.
				ReportNetworks();
				
				return true;
			}


			/// <summary>
			/// Typically this starts the scan process.
			/// </summary>
			protected virtual bool OnScanResumeRequest(_DSLAdapterScanResumeEvent evt)
			{
				if (!IsMyEvent (evt.AdapterID))
					return false;
				
				Write2Console("OnScanResumeRequest");
				return true;
			}

			protected virtual bool OnLinkConnectingEvent(_DSLAdapterLinkConnectingEvent evt)
			{
				if (!IsMyEvent (evt.AdapterID))
					return false;
				
				Write2Console("OnLinkConnectingEvent");
				return true;
			}
			
			protected virtual bool OnLinkConnectedEvent(_DSLAdapterLinkConnectedEvent evt)
			{
				if(!IsMyEvent (evt.AdapterID))
					return false;

				return true;
			}
			protected virtual bool OnConnectionFailure (_DSLAdapterConnectionFailureEvent evt)
			{
				if(!IsMyEvent (evt.AdapterID))
					return false;
				
				// The failure moves the machine to LinkDisconnected; this extra event is not
				// registered for LinkDisconnected, and the entry hook there then resumes to Idle.
				MobilityEngineEventDispatcher.DispatchEvent(new _DSLAdapterLinkDisconnectedEvent (AdapterID));
				
				return true;
			}

			protected virtual bool OnLinkDisconnectingEvent(_DSLAdapterLinkDisconnectingEvent evt)
			{
				if(!IsMyEvent (evt.AdapterID))
					return false;
				
				return true;
			}
			
			protected virtual bool OnLinkDisconnectedEvent(_DSLAdapterLinkDisconnectedEvent evt)
			{
				if(!IsMyEvent (evt.AdapterID))
					return false;
				
				return true;
			}

			protected virtual bool OnResumeToIdle(_DSLAdapterResumeIdleEvent evt)
			{
				if (!IsMyEvent (evt.AdapterID))
					return false;
				
				Write2Console("OnResumeToIdle");
				return true;
			}
			
			/// <summary>
			/// Move to shutdown state from any state.
			/// </summary>
			public bool OnShutdownRequest(_DSLAdapterShutdownRequestEvent evt)
			{
				if (!IsMyEvent (evt.AdapterID))
					return false;
				Write2Console("OnShutdownRequest");
				// Report an empty list to the mobility engine.
				NotifyNetworkAvailability(null);
				
				return true;
			}
			
			protected virtual bool OnTimeoutScanningState()
			{
				return true;
			}
			
			protected virtual bool OnSendScanRequest()
			{
				MobilityEngineEventDispatcher.DispatchEvent(new _DSLAdapterScanRequestEvent (AdapterID));
				return false;
			}

			#region HelperMethods

			private void SettleOnStartupRequest()
			{
				_DSLAdapterStateEvent DSLEvent = null;
				// Maps the adapter's link state to the event that puts the machine into the
				// matching state; Undefined and unknown values fall back to a scan request.
				switch (_dslAdapter.LinkState)
				{
					case EnumAdapterLinkState.LinkDown:
						DSLEvent = new _DSLAdapterLinkDisconnectedEvent (AdapterID);
						break;
					case EnumAdapterLinkState.LinkingDown:
						DSLEvent = new _DSLAdapterLinkDisconnectingEvent (AdapterID);
						break;
					case EnumAdapterLinkState.LinkUp:
						DSLEvent = new _DSLAdapterLinkConnectedEvent (AdapterID);
						break;
					case EnumAdapterLinkState.LinkingUp:
						DSLEvent = new _DSLAdapterLinkConnectingEvent (AdapterID);
						break;
					default:
					case EnumAdapterLinkState.Undefined:
						DSLEvent = new _DSLAdapterScanRequestEvent (AdapterID);
						break;
				}
				Write2Console ("Current state of DSLadapter {0}", _dslAdapter.LinkState);
				// reset state of DSL adapter based on what the adapter says
				// it is currently doing
				MobilityEngineEventDispatcher.DispatchEvent(DSLEvent);
			}

			private void DoScan()
			{
				Write2Console("Core DoScan called");
				if (null != _dslAdapter)
				{
					_dslAdapter.Scan();
				}
			}
			
			private void ReportNetworks()
			{
				// Null so GetScanList allocates a new list for each report.
				sydeTix.NetworkStructs.NetworkList list = null;
				_dslAdapter.GetScanList(ref list);
				NotifyNetworkAvailability (list);
			}
			

			private void NotifyNetworkAvailability (NetworkList dslNetworks)
			{
				DSLNetworksAvailableEvent evt = new DSLNetworksAvailableEvent (dslNetworks, _dslAdapter.DeviceInfo.Id);
				MobilityEngineEventDispatcher.DispatchEvent (evt);
			}

			private void Write2Console (string format, params object [] args)
			{
			}
			#endregion


		}

		#endregion
	}
}	
