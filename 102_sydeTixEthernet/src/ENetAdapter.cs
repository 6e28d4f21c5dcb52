/*
 * Wraps one wired adapter's context object and offers scan, address release and renew, block and
 * unblock, connectivity checks and statistics. It also runs a nested state machine that turns link
 * and address changes into public Ethernet events. Attach hooks Notify into the context's
 * notifications and starts the machine. Link notifications become private state-machine events,
 * sent through MobilityEngineEventDispatcher, the same dispatcher that carries the public events.
 * The machine moves between scanning, link sensed, acquiring an address, link local, connected and
 * disconnect states, using background threads to poll the interface and renew the address.
 * IsConnected is the shared test for a usable configuration, and StopScanning tears the machine
 * down.
 */
using System;
using System.Linq;
using System.Threading;

using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.StateMachine;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.NetworkStructs;
using sydeTix.Ethernet.Events;
using System.Net.NetworkInformation;
using System.Net;

namespace sydeTix.Ethernet
{
    public class ENetAdapter : GenericAdapter, IENetAdapter
    {
        /// <summary>
        /// Per-device context built in the constructor. Most members check it for null and then
        /// fall back to ERROR_FAIL, Undefined, false or null.
        /// </summary>
        private IENetContext _enetAdapter;
        /// <summary>
        /// Created by StartAdapterStatemachine and cleared by StopAdapterStatemachine; CurrentState
        /// reports Idle while it is null.
        /// </summary>
        private EthernetAdapterStateMachine _adapterSM;
        private readonly IAppLog _log = new AppLog("", true);

        private const int Association_Assert_Timeout = 120000;
        /// <summary>
        /// Sleep per pass in WaitForAssociationAssertion; five passes put the wait near 5 × 6000 ms
        /// = 30 s, plus the time each check and renew takes.
        /// </summary>
        private const int RENEW_SLEEP_TIME = 6000;

        #region Constructors

        public ENetAdapter(GenericDeviceInfo device)
            : base(device)
        {
            // The context is built from the same device info the base class keeps, which is why
            // Scan can assert that both report the same id.
            _enetAdapter = new ENetContext( device );
        }

        #endregion

        /// <summary>
        /// Returns ERROR_FAIL only when there is no context. Otherwise the context's own result is
        /// returned, and Notify is registered and the state machine started whatever that result
        /// was. A repeated call registers Notify again and, since the machine already exists, only
        /// re-sends the startup request.
        /// </summary>
        public override EnumErrorCode Attach() {
            EnumErrorCode ret = EnumErrorCode.ERROR_FAIL;

            if ( null != _enetAdapter ) {
                ret = _enetAdapter.Attach();
                RegisterENetNotification( Notify );
                StartAdapterStatemachine();
            }

            return ret;
        }

        /// <summary>
        /// Stops the whole state machine, not just scanning: the address-change hook is removed, a
        /// shutdown request is dispatched, and the machine is cancelled and dropped. It returns
        /// true even when no machine was running.
        /// </summary>
        public override bool StopScanning() {
            _log.Info("Stopping scan on Ethernet adapter ({0})", DeviceInfo.FriendlyName);
            StopAdapterStatemachine();
            return true;
        }

        /// <summary>
        /// Always reports ERROR_SUCCESS, because the context's own Detach result is not passed on.
        /// The state machine is left running; StopScanning is what stops it.
        /// </summary>
        public override EnumErrorCode Detach() {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            if (null != _enetAdapter)
                _enetAdapter.Detach();

            return ret;
        }

        public override EnumAdapterLinkState LinkState {
            get {
                if (null != _enetAdapter)
                    return _enetAdapter.LinkState;
                else
                    return EnumAdapterLinkState.Undefined;
            }
        }

        /// <summary>
        /// address is written only when the link is up, and then it comes from the context's
        /// address properties. On any other link state the caller's value is left as passed and
        /// false is returned.
        /// </summary>
        public override bool GetCurrentIPAddress( ref IPAddress address )
        {
            bool bRet = false;

            if ( EnumAdapterLinkState.LinkUp == LinkState ) {
                address = AdapterAddressProperties.IPAddress;
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Only a linked-up adapter has a network name, and it is the device's friendly name; in
        /// every other state this is an empty string.
        /// </summary>
        public override string NetworkName {
            get {
                if ( EnumAdapterLinkState.LinkUp == LinkState )
                    return DeviceInfo.FriendlyName;
                else
                    return string.Empty;
            }
        }

        public INETAdapterAddressProperties AdapterAddressProperties {
            get {
                if ( null == _enetAdapter )
                    return null;
                return _enetAdapter.AdapterAddressProperties;
            }
        }

        /// <summary>
        /// Passes the callback straight to the context, and drops it silently when there is no
        /// context. Attach uses this to route device events into Notify.
        /// </summary>
        public void RegisterENetNotification( ENetNotificationDelegate notify ) {
            _log.TraceEnter();
            if ( null != _enetAdapter ) {
                _enetAdapter.RegisterENetNotification( notify );
            }
            _log.TraceExit();
        }

        /// <summary>
        /// Runs the context's scan and then, whatever its result, announces completion twice. The
        /// first is a public discovery event; the second is a private scan-completed event for the
        /// state machine, which reports the network list either way. The asserts require the base
        /// device id to equal the context's GUID and a non-empty friendly name.
        /// </summary>
        public EnumErrorCode Scan() {
            _log.TraceEnter();
            EnumErrorCode ret = EnumErrorCode.ERROR_FAIL;

            if ( null != _enetAdapter ) {
                AdapterId adapterId = DeviceInfo.Id;
                string friendlyName = DeviceInfo.FriendlyName;
                Logic.Assert(( adapterId == _enetAdapter.DeviceGuid ), "ENetAdapter.Scan: Inconsistent GUID");
                Logic.Assert(( false == String.IsNullOrEmpty( friendlyName ) ), "Ethernet Adapter: no FriendlyName");

                ret = _enetAdapter.Scan();
                // This method of notify is dubious
                SendEvent( new EthernetNetworkDiscoveryEvent( "ScanCompleted", adapterId, friendlyName ) );
                // In Scanning this moves the machine back to Idle. In LinkConnected it is handled
                // without a state change.
                NotifyEnetStateMachine( new _EnetAdapterScanCompletedEvent( DeviceInfo.Id ) );
            }

            _log.TraceExit( "eReturn == {0}", ret );
            return ret;
        }

        /// <summary>
        /// The context fills list. With no context, list is left unchanged and ERROR_FAIL is
        /// returned.
        /// </summary>
        public EnumErrorCode GetScanList( ref NetworkList list ) {
            _log.TraceEnter();
            EnumErrorCode ret = EnumErrorCode.ERROR_FAIL;

            if ( null != _enetAdapter ) {
                ret = _enetAdapter.GetNetworkList( ref list );
            }

            _log.TraceExit( "eReturn == {0}", ret );
            return ret;
        }

        /// <summary>
        /// Block calls this, and its success is the only thing that changes BlockState to Blocked.
        /// </summary>
        public EnumErrorCode ReleaseIP() {
            EnumErrorCode eRet = EnumErrorCode.ERROR_FAIL;
            if ( null != _enetAdapter ) {
                eRet = _enetAdapter.ReleaseIP();
            }
            return eRet;
        }

        /// <summary>
        /// Used by Unblock, by WaitForAssociationAssertion and by the state machine's renew
        /// threads; with no context it returns ERROR_FAIL.
        /// </summary>
        public EnumErrorCode RenewIP() {
            EnumErrorCode eRet = EnumErrorCode.ERROR_FAIL;
            if ( null != _enetAdapter ) {
                eRet = _enetAdapter.RenewIP();
            }

            return eRet;
        }

        /// <summary>
        /// Returns true as soon as one DNS server address neither starts with 169.254 (IPv4
        /// link-local) nor equals 0.0.0.0. A null or empty list, or one holding only such
        /// addresses, gives false. Example: a link-local entry followed by an ordinary one logs the
        /// first and returns true on the second.
        /// </summary>
        private bool IsValidDNS ( IPInterfaceProperties props ) {
            bool bRet = false;
            // Check DNS addresses
            if (props.DnsAddresses != null && props.DnsAddresses.Count > 0) {
                foreach (IPAddress dnsAddr in props.DnsAddresses) {
                    // The tests compare address text, so only IPv4 text can match them; an IPv6
                    // entry counts as a usable server.
                    if (dnsAddr.ToString().StartsWith("169.254") || dnsAddr.ToString() == "0.0.0.0") {
                        _log.Info("Invalid address detected with details:{0},{1}",dnsAddr.ToString(),dnsAddr);
                    }
                    else {
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }

        public bool IsConnected() {
            bool bRet = false;
            if ( (null != _enetAdapter) && ( true == _enetAdapter.LinkedUp )) {
                try {
                    IPInterfaceProperties deviceInfo = ((LANDeviceInfo)DeviceInfo).NetworkInterface.GetIPProperties();
                    // GetIPProperties throws an exception this can happen sometimes while switching networks
                    // so null check is not enough we need to have a try catch here.
                    if (null != deviceInfo) {
                        // No unicast address at all means nothing has been configured yet, so the
                        // adapter is not connected.
                        if (null == deviceInfo.UnicastAddresses || deviceInfo.UnicastAddresses.Count <= 0) {
                            return false;
                        }

                        // A single link-local or unspecified address fails the whole check, even
                        // when another address on the interface is usable.
                        foreach (UnicastIPAddressInformation ipAddr in deviceInfo.UnicastAddresses) {
                            if (null != ipAddr.Address) {
                                if (ipAddr.Address.ToString().StartsWith("169.254") || ipAddr.Address.ToString() == "0.0.0.0") {
                                    return false;
                                }
                            }
                        }

                        // Check to ensure that atleast one DNS works
                        if (!IsValidDNS(deviceInfo)) {
                            return false;
                        }

                        // Check gateway
                        if (null == deviceInfo.GatewayAddresses || deviceInfo.GatewayAddresses.Count <= 0) {
                            return false;
                        }

                        // As with unicast addresses, one bad gateway entry fails the check even if
                        // another gateway is fine.
                        foreach (GatewayIPAddressInformation gateway in deviceInfo.GatewayAddresses) {
                            if (null != gateway.Address) {
                                if (gateway.Address.ToString().StartsWith("169.254") || gateway.Address.ToString() == "0.0.0.0") {
                                    return false;
                                }
                            }
                        }
                    }
                    _log.Info("Interface-{0}  is associated",_enetAdapter.DeviceGuid);
                    bRet = true;
                }
                catch (Exception ex) {
                    bRet = false;
                    _log.Error(ex);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Changed only by Block and Unblock after a successful release or renew. Until then it
        /// holds the enum's default value.
        /// </summary>
        public EnumBlockState BlockState { get; private set; }

        /// <summary>
        /// Blocking is only allowed while associated, and it works by releasing the address.
        /// BlockState changes only when the release succeeds, and any other link state returns
        /// ERROR_ADAPTER_NOT_LINKEDUP.
        /// </summary>
        public EnumErrorCode Block() {
            EnumErrorCode errorCode = EnumErrorCode.ERROR_ADAPTER_NOT_LINKEDUP;
            if ( EnumAdapterLinkState.LinkUp == LinkState ) {
                _log.Info( "Ethernet: Block" );
                errorCode = ReleaseIP();
                if ( errorCode == EnumErrorCode.ERROR_SUCCESS ) {
                    BlockState = EnumBlockState.Blocked;
                }
            }

            return errorCode;
        }

        /// <summary>
        /// Mirror of Block. It acts only while linked up, renews the address, and records Unblocked
        /// only if the renew succeeded. Otherwise it returns ERROR_ADAPTER_NOT_LINKEDUP or the
        /// renew's own error.
        /// </summary>
        public EnumErrorCode Unblock() {
            EnumErrorCode errorCode = EnumErrorCode.ERROR_ADAPTER_NOT_LINKEDUP;
            if ( EnumAdapterLinkState.LinkUp == LinkState ) {
                _log.Info( "Ethernet: Unblock" );
                errorCode = RenewIP();
                if ( errorCode == EnumErrorCode.ERROR_SUCCESS ) {
                    BlockState = EnumBlockState.Unblocked;
                }
            }

            return errorCode;
        }

        /// <summary>
        /// Translates context device events. Removal becomes a public link-disconnected event, but
        /// only if the link was up. Link disconnect and link connect become private state-machine
        /// events. Every other device event is ignored.
        /// </summary>
        public override void Notify( DeviceEventArg notify ) {
            AdapterId deviceGuid = this.DeviceInfo.Id;
            string description = this.DeviceInfo.Description;
            string friendlyName = this.DeviceInfo.FriendlyName;

            switch ( notify.DeviceEvent ) {
                case EnumDeviceEvent.DeviceRemoved:
                    if ( true == _enetAdapter.LinkedUp ) {
                        SendEvent(new EthernetLinkDisconnectedEvent("LinkDisconnected",
                            DeviceInfo.Id,
                            DeviceInfo.Description,
                            DeviceInfo.FriendlyName));
                        _log.Info( "Ethernet device removed {0}", DeviceInfo.Id );
                    }
                    break;

                case EnumDeviceEvent.LinkDisconnected:
                    // From Initialized, LinkSensed, AcquiringIP, LinkLocal or LinkConnected this
                    // leads to LinkDisconnecting; the other states have no transition for it.
                    NotifyEnetStateMachine( new _EnetAdapterLinkDisconnectingEvent( DeviceInfo.Id ) );
                    break;

                case EnumDeviceEvent.LinkConnected:
                    // Accepted from Initialized, Idle or Scanning. From LinkSensed the machine
                    // moves on by itself to acquiring an address.
                    NotifyEnetStateMachine( new _EnetAdapterLinkSensedEvent( DeviceInfo.Id ) );
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// State-machine events are not handed to _adapterSM directly but go through the shared
        /// dispatcher. A null event is ignored.
        /// </summary>
        private void NotifyEnetStateMachine( _EnetAdapterStateEvent evt ) {
            if ( null == evt )
                return;

            MobilityEngineEventDispatcher.DispatchEvent( evt );
        }

        /// <summary>
        /// Only a LANDeviceInfo has an interface to reset; other device info types are left as they
        /// are. It is called before the connectivity checks in this class.
        /// </summary>
        private void RefreshNetworkInterface() {
            LANDeviceInfo deviceInfo = DeviceInfo as LANDeviceInfo;
            if ( deviceInfo != null ) {
                deviceInfo.ResetNetworkInterface( "ENetAdapter.RefreshNetworkInterface" );
            }
        }

        #region Supplicant-dependent IEEE authentication

        /// <summary>
        /// Returns false, so WaitForAssociationAssertion never calls PerformLayer2Authentication.
        /// </summary>
        private bool IsLayer2AuthenticationRequired() {
            // Only on hotspots
            return false;
        }

        private bool PerformLayer2Authentication() {
            return false;
        }
        #endregion

        // Will have to check DHCP status subsequently
        private bool WaitForAssociationAssertion() {
            // Makes up to five passes: sleep RENEW_SLEEP_TIME, refresh the interface, then return
            // true once IsConnected passes, or request a renew and count the pass as failed.
            // Example: connecting on the third pass returns true after about 18 s. Never
            // connecting returns false after five renews and about 30 s. An exception is logged
            // and returns false.
            bool bRet = true;
            _log.TraceEnter();
            try {
                if ( IsLayer2AuthenticationRequired() ) {
                    PerformLayer2Authentication();
                }

                for ( int iCnt = 1; iCnt <= 5; iCnt++ ) {
                    Thread.Sleep( RENEW_SLEEP_TIME );
                    RefreshNetworkInterface();
                    if ( !IsConnected() ) {
                        RenewIP();
                    }
                    else {
                        bRet = true;
                        break;
                    }
                    // Reset after each failed pass so that running out of passes returns false;
                    // the initial true survives only when the loop breaks.
                    bRet = false;
                }
            }
            catch ( Exception ex ) {
                _log.Info( "ENetAdapter : Exception in WaitForAssociationAssertion {0}", ex.Message );
                bRet = false;
            }
            _log.TraceExit();
            return bRet;
        }

        #region Layer 2 Network Events - Statistics

        /// <summary>
        /// Starts from default statistics for this id. Speed and the IPv4 byte counters are filled
        /// only for a LAN device that has an interface. If the interface throws, the values set
        /// before the throw are kept and the exception is logged.
        /// </summary>
        public override IAdapterStatistics GetStatistics()
        {
            var stats = new DefaultAdapterStatistics( DeviceInfo.Id );
            if ( DeviceInfo is LANDeviceInfo ) {
                var lanDevice = DeviceInfo as LANDeviceInfo;
                var netIface = lanDevice.NetworkInterface;
                if ( null != netIface )
                {
                    try
                    {
                        stats.Speed = netIface.Speed;
                        stats.BytesSent = netIface.GetIPv4Statistics().BytesSent;
                        stats.BytesReceived = netIface.GetIPv4Statistics().BytesReceived;
                    }
                    catch ( Exception ex )
                    {
                        _log.Info(ex);
                    }
                }
            }

            return stats;
        }

        #endregion

        #region Layer 2 Network Events - Event Dispatcher

        /// <summary>
        /// Public adapter events travel through the same dispatcher as the private state-machine
        /// events.
        /// </summary>
        private void SendEvent( AbstractAdapterEvent evt ) {
            MobilityEngineEventDispatcher.DispatchEvent( evt );
        }
        #endregion

        #region Ethernet Adapter State-Machine Controls

        /// <summary>
        /// The machine is created, initialized with this adapter and started only once, but the
        /// startup request is dispatched on every call. It is handled only in Initialized, where it
        /// picks the first real state from the current link state.
        /// </summary>
        private void StartAdapterStatemachine()
        {
            if (_adapterSM == null)
            {
                _adapterSM =
                    new EthernetAdapterStateMachine("EnetAdapterSM", typeof(AdapterState));
                _adapterSM.Initialize(this);
                _adapterSM.SyncStart();
            }
            MobilityEngineEventDispatcher.DispatchEvent(new _EnetAdapterStartupRequestEvent(_adapterSM.AdapterID));
        }

        /// <summary>
        /// UnInitialize runs before Cancel, so the address-change callback is unhooked and the
        /// shutdown request queued first. The field is then cleared so that a later Attach builds a
        /// fresh machine.
        /// </summary>
        private void StopAdapterStatemachine()
        {
            if (_adapterSM != null) 
            {
                _adapterSM.UnInitialize();
                _adapterSM.Cancel();
                _adapterSM = null;
            }
        }
        #endregion

        /// <summary>
        /// Reports Idle whenever no machine exists, which includes before Attach and after
        /// StopScanning.
        /// </summary>
        public override AdapterState CurrentState {
            get {
                if (null != _adapterSM)
                    return (AdapterState)_adapterSM.CurrentState;
                else
                    return AdapterState.Idle;
            }
        }

        #region Ethernet Adapter State-Machine

        /// <summary>
        /// Maps the adapter's life cycle onto AdapterState. OnEnter handlers do the work of each
        /// state and often dispatch the next private event themselves, so chains such as LinkSensed
        /// → AcquiringIP run through the dispatcher. Transition handlers filter by adapter id with
        /// IsMyEvent, and most of them report networks. Timeouts drive periodic scans and renews,
        /// and background threads poll the interface while an address is awaited.
        /// </summary>
        protected class EthernetAdapterStateMachine : AbstractAdapterStateMachine
        {
            private ENetAdapter _enetAdapter;

            /// <summary>
            /// Read only in the constructor, where it builds the scan timeouts. A TimeSpan is a
            /// value, so setting ScanInterval later leaves those timeouts as they were.
            /// </summary>
            private int _scanInterval = 15; // 15 second default

            public int ScanInterval { get { return _scanInterval; } set { _scanInterval = value; } }

            private const int RENEW_IP_INTERVAL = 60; // Once every mintue
            /// <summary>
            /// After 15 s in AcquiringIP without an address, AsyncWaitForIPAddress starts a single
            /// renew.
            /// </summary>
            private const int RENEW_IP_TIMEOUT = 15; // 15 seconds
            /// <summary>
            /// Sets both how long AcquiringIP may wait before falling back to LinkLocal and the
            /// period of renew attempts while in LinkLocal.
            /// </summary>
            private const int ACQUIRE_IP_MAX_TIME = 60; // 60 seconds

            public EthernetAdapterStateMachine( string threadName, Type enumStates ) : base( threadName, enumStates ) {
                _log = new AppLog("", true);

                // Helper configuration state machine functions
                States[ AdapterState.Initialized ].OnEnter += OnEnterInitialized;
                States[ AdapterState.Idle ].OnEnter += OnEnterIdle;
                States[ AdapterState.Scanning ].OnEnter += OnEnterScanning;
                States[ AdapterState.LinkSensed ].OnEnter += OnEnterLinkSensed;
                States[ AdapterState.AcquiringIP ].OnEnter += OnEnterAcquiringIP;
                States[ AdapterState.LinkLocal ].OnEnter += OnEnterLinkLocal;
                States[ AdapterState.LinkConnected ].OnEnter += OnEnterLinkConnected;
                States[ AdapterState.LinkDisconnecting ].OnEnter += OnEnterLinkDisconnecting;
                States[ AdapterState.LinkDisconnected ].OnEnter += OnEnterLinkDisconnected;
                States[ AdapterState.ScanOnHold ].OnEnter += OnEnterScanOnHold;
                States[ AdapterState.Shutdown ].OnEnter += OnEnterShutdown;

                // Transitions taken when adapter is being initializing
                AddTransition<_EnetAdapterStartupRequestEvent>( AdapterState.Initialized, FiniteStateMachine.NoStateTransition,
                    OnStartupRequest );

                // A link already up at startup goes from Initialized straight to LinkSensed;
                // SettleOnStartupRequest queues this event.
                AddTransition<_EnetAdapterLinkSensedEvent>( AdapterState.Initialized, AdapterState.LinkSensed,
                    OnLinkSensedEvent );
                AddTransition<_EnetAdapterLinkDisconnectingEvent>( AdapterState.Initialized, AdapterState.LinkDisconnecting,
                    OnLinkDisconnectingEvent );
                AddTransition<_EnetAdapterScanRequestEvent>( AdapterState.Initialized, AdapterState.Scanning, OnScanRequest );

                // Transitions taken when adapter is being started 
                AddTransition<_EnetAdapterScanRequestEvent>( AdapterState.Idle, AdapterState.Scanning, OnScanRequest );
                AddTransition<_EnetAdapterLinkSensedEvent>( AdapterState.Idle, AdapterState.LinkSensed,
                    OnLinkSensedEvent );

                // LinkSensed leaves only through this event, which its own OnEnter dispatches, or
                // through a disconnect or a connection failure.
                AddTransition<_EnetAdapterAcquiringIPEvent>( AdapterState.LinkSensed, AdapterState.AcquiringIP,
                    OnAcquiringIPEvent );

                // A completed scan returns Scanning to Idle, where the scan timeout starts the
                // next one. While no link is sensed, the machine cycles Idle → Scanning → Idle
                // every _scanInterval seconds, 15 by default.
                AddTransition<_EnetAdapterScanCompletedEvent>( AdapterState.Scanning, AdapterState.Idle, OnScanCompleted );
                AddTransition<_EnetAdapterLinkSensedEvent>( AdapterState.Scanning, AdapterState.LinkSensed, OnLinkSensedEvent );

                AddTransition<_EnetAdapterLinkDisconnectingEvent>( AdapterState.LinkSensed, AdapterState.LinkDisconnecting, OnLinkDisconnectingEvent );

                // LinkLocal reaches LinkConnected only through this event, posted by
                // AsyncLinkLocalCheck once IsTrueLinkUp passes.
                AddTransition<_EnetAdapterLinkConnectedEvent>( AdapterState.LinkLocal, AdapterState.LinkConnected,
                    OnLinkConnectedEvent );
                AddTransition<_EnetAdapterLinkConnectedEvent>( AdapterState.AcquiringIP, AdapterState.LinkConnected,
                    OnLinkConnectedEvent );
                AddTransition<_EnetAdapterLinkLocalEvent>( AdapterState.AcquiringIP, AdapterState.LinkLocal,
                    OnLinkLocalEvent );

                // While connected, scan requests and completions keep the state and only refresh
                // the reported networks.
                AddTransition<_EnetAdapterScanRequestEvent>( AdapterState.LinkConnected, FiniteStateMachine.NoStateTransition,
                    OnBackgroundScanRequest );
                AddTransition<_EnetAdapterScanCompletedEvent>( AdapterState.LinkConnected, FiniteStateMachine.NoStateTransition,
                    OnBackgroundScanCompleted );

                // Which state these failure events can originate from
                AddTransition<_EnetAdapterLinkConnectionFailureEvent>( AdapterState.LinkSensed, AdapterState.LinkDisconnected, OnLinkConnectionFailure );
                AddTransition<_EnetAdapterLinkDisconnectingEvent>( AdapterState.AcquiringIP, AdapterState.LinkDisconnecting, OnLinkDisconnectingEvent );
                AddTransition<_EnetAdapterLinkDisconnectingEvent>( AdapterState.LinkLocal, AdapterState.LinkDisconnecting, OnLinkDisconnectingEvent );
                AddTransition<_EnetAdapterLinkDisconnectingEvent>( AdapterState.LinkConnected, AdapterState.LinkDisconnecting, OnLinkDisconnectingEvent );
                AddTransition<_EnetAdapterLinkDisconnectedEvent>( AdapterState.LinkDisconnecting, AdapterState.LinkDisconnected, OnLinkDisconnectedEvent );

                // LinkDisconnected is transient: its OnEnter dispatches the resume event that
                // brings the machine back to Idle.
                AddTransition<_EnetAdapterResumeIdleEvent>( AdapterState.LinkDisconnected, AdapterState.Idle, OnResumeToIdle );

                // Shutdown is reachable from every state; UnInitialize dispatches this request.
                AddTransition<_EnetAdapterShutdownRequestEvent>( FiniteStateMachine.AnyState, AdapterState.Shutdown, OnShutdownRequest );

                // Timeout interval thats established after timing between scans
                SetTimeout( new TimeSpan( 0, 0, _scanInterval ), AdapterState.Idle, AdapterState.Scanning, OnSendScanRequest );

                // Periodic background scan while connected
                SetTimeout( new TimeSpan( 0, 0, _scanInterval ), AdapterState.LinkConnected, FiniteStateMachine.NoStateTransition, OnSendScanRequest );

                // Periodically check to see if we can renew IP
                SetTimeout(new TimeSpan(0, 0, ACQUIRE_IP_MAX_TIME), AdapterState.LinkLocal, FiniteStateMachine.NoStateTransition, OnPeriodicTryRenewIP);
            }

            /// <summary>
            /// Keeps the adapter and its device info and subscribes to system-wide address changes,
            /// which UnInitialize removes. StartAdapterStatemachine calls it before SyncStart, so
            /// the fields are set before any handler runs.
            /// </summary>
            public override void Initialize( GenericAdapter adapter ) {
                _enetAdapter = adapter as ENetAdapter;
                AdapterID = adapter.DeviceInfo.Id;
                DeviceInfo = adapter.DeviceInfo;

                NetworkChange.NetworkAddressChanged += OnNetworkAddressAddressChangedCallback;
            }

            /// <summary>
            /// The shutdown request moves any state to Shutdown, whose OnEnter announces an empty
            /// network list.
            /// </summary>
            public void UnInitialize() {
                NetworkChange.NetworkAddressChanged -= OnNetworkAddressAddressChangedCallback;

                MobilityEngineEventDispatcher.DispatchEvent( new _EnetAdapterShutdownRequestEvent( AdapterID ) );
            }

            #region State Events

            private void OnEnterUninitialized() {
                Write2Console( "OnEnterUninitialized" );
            }

            private void OnEnterInitialized() {
                Write2Console( "OnEnterInitialized" );
            }

            private void OnEnterIdle() {
                Write2Console( "OnEnterIdle" );
            }

            /// <summary>
            /// Entering Scanning scans at once; Scan then dispatches the completion that returns
            /// the machine to Idle.
            /// </summary>
            private void OnEnterScanning() {
                Write2Console( "OnEnterScanning" );

                DoScan();
            }

            private void OnEnterScanOnHold() {
                Write2Console( "OnEnterScanOnHold" );
            }

            /// <summary>
            /// Announces the sensed link publicly and immediately queues the event that moves on to
            /// AcquiringIP.
            /// </summary>
            private void OnEnterLinkSensed() {
                Write2Console( "OnEnterLinkSensed" );

                MobilityEngineEventDispatcher.DispatchEvent( new EthernetLinkSensedEvent( "LinkSensed",
                    AdapterID,
                    DeviceInfo.Description,
                    DeviceInfo.FriendlyName ) );

                MobilityEngineEventDispatcher.DispatchEvent( new _EnetAdapterAcquiringIPEvent( AdapterID ) );
            }

            /// <summary>
            /// Announces the wait publicly and starts the polling thread. That thread stops itself
            /// once the machine leaves AcquiringIP.
            /// </summary>
            private void OnEnterAcquiringIP() {
                Write2Console("OnEnterAcquiringIP");

                MobilityEngineEventDispatcher.DispatchEvent(new EthernetAcquiringIPEvent("AcquiringIP",
                    AdapterID,
                    DeviceInfo.Description,
                    DeviceInfo.FriendlyName));

                AsyncWaitForIPAddress();
            }

            /// <summary>
            /// Announces the state, then runs a one-off check 100 ms later without re-posting
            /// LinkLocal. If the configuration is already valid, the check posts LinkConnected.
            /// </summary>
            private void OnEnterLinkLocal() {
                Write2Console("OnEnterLinkLocal");

                MobilityEngineEventDispatcher.DispatchEvent(new EthernetLinkLocalEvent("LinkLocal",
                    AdapterID,
                    DeviceInfo.Description,
                    DeviceInfo.FriendlyName));

                AsyncLinkLocalCheck(false);
            }

            private void OnEnterLinkConnected() {
                Write2Console("OnEnterLinkConnected");

                MobilityEngineEventDispatcher.DispatchEvent(new EthernetLinkConnectedEvent("LinkConnected",
                    AdapterID,
                    DeviceInfo.Description,
                    DeviceInfo.FriendlyName));
            }

            /// <summary>
            /// Refreshes the interface, then queues the event that completes the move to
            /// LinkDisconnected.
            /// </summary>
            private void OnEnterLinkDisconnecting() {
                Write2Console("OnEnterLinkDisconnecting");

                _enetAdapter.RefreshNetworkInterface();

                MobilityEngineEventDispatcher.DispatchEvent(new _EnetAdapterLinkDisconnectedEvent(DeviceInfo.Id));
            }

            private void OnEnterLinkDisconnected() {
                Write2Console( "OnEnterLinkDisconnected" );

                MobilityEngineEventDispatcher.DispatchEvent( new EthernetLinkDisconnectedEvent( "LinkDisconnected",
                    AdapterID,
                    DeviceInfo.Description,
                    DeviceInfo.FriendlyName ) );

                // This should resume back at idle
                MobilityEngineEventDispatcher.DispatchEvent( new _EnetAdapterResumeIdleEvent( AdapterID ) );

                // Notify that there are no networks available to connect to
                NotifyNetworkAvailability(null);
            }

            /// <summary>
            /// Shutdown announces that no networks are available, the same as a disconnect.
            /// </summary>
            private void OnEnterShutdown() {
                NotifyNetworkAvailability( null );
            }

            #endregion

            #region State-machine Event Transitions

            /// <summary>
            /// Runs only in Initialized and does not change the state itself; the event that
            /// SettleOnStartupRequest queues makes the first real transition. ReportNetworks runs
            /// right after that event is queued.
            /// </summary>
            protected virtual bool OnStartupRequest( _EnetAdapterStartupRequestEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                Write2Console("Startup request received");

                // Check if the network is up and connected to something, then fake a link up
                SettleOnStartupRequest();

                ReportNetworks();

                return true;
            }

            protected virtual bool OnScanRequest( _EnetAdapterScanRequestEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                Write2Console( "Scan request received" );

                return true;
            }

            /// <summary>
            /// Runs when the scan timeout fires in LinkConnected. Scan then dispatches a completion
            /// that OnBackgroundScanCompleted handles in the same state.
            /// </summary>
            protected virtual bool OnBackgroundScanRequest( _EnetAdapterScanRequestEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                DoScan();

                // Dont change the state
                return false;
            }

            protected virtual bool OnScanOnHoldRequest( _EnetAdapterScanOnHoldRequestEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                Write2Console( "Scan On Hold request received" );

                return true;
            }

            /// <summary>
            /// Handles the move from Scanning back to Idle and publishes whatever the context's
            /// network list now holds.
            /// </summary>
            protected virtual bool OnScanCompleted( _EnetAdapterScanCompletedEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                Write2Console( "Scan Completed" );

                ReportNetworks();

                return true;
            }

            protected virtual bool OnBackgroundScanCompleted( _EnetAdapterScanCompletedEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                Write2Console( "Background Scan Completed" );

                ReportNetworks();

                return true;
            }

            protected virtual bool OnScanResumeRequest(_EnetAdapterScanResumeEvent evt) {
                if (!IsMyEvent(evt.AdapterID))
                    return false;

                Write2Console("OnScanResumeRequest");

                return true;
            }

            protected virtual bool OnLinkSensedEvent( _EnetAdapterLinkSensedEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                ReportNetworks();

                return true;
            }

            protected virtual bool OnAcquiringIPEvent( _EnetAdapterAcquiringIPEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;
                
                ReportNetworks();

                return true;
            }

            protected virtual bool OnLinkLocalEvent( _EnetAdapterLinkLocalEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                return true;
            }

            protected virtual bool OnLinkConnectedEvent( _EnetAdapterLinkConnectedEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                return true;
            }

            /// <summary>
            /// After the move from LinkSensed to LinkDisconnected, this queues a private
            /// disconnected event as well.
            /// </summary>
            protected virtual bool OnLinkConnectionFailure( _EnetAdapterLinkConnectionFailureEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                MobilityEngineEventDispatcher.DispatchEvent( new _EnetAdapterLinkDisconnectedEvent( AdapterID ) );

                return true;
            }

            protected virtual bool OnLinkDisconnectingEvent( _EnetAdapterLinkDisconnectingEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                return true;
            }

            protected virtual bool OnLinkDisconnectedEvent( _EnetAdapterLinkDisconnectedEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                return true;
            }

            protected virtual bool OnResumeToIdle( _EnetAdapterResumeIdleEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                Write2Console( "OnResumeToIdle" );

                return true;
            }

            public bool OnShutdownRequest( _EnetAdapterShutdownRequestEvent evt ) {
                if ( !IsMyEvent( evt.AdapterID ) )
                    return false;

                Write2Console( "OnShutdownRequest" );
                return true;
            }

            #endregion

            #region StateMachine Timeout events

            protected virtual bool OnTimeoutScanningState() {
                return true;
            }

            /// <summary>
            /// Fires from the Idle and LinkConnected timeouts. In Idle the request moves the
            /// machine to Scanning; in LinkConnected OnBackgroundScanRequest handles it in place.
            /// </summary>
            protected virtual bool OnSendScanRequest() {
                MobilityEngineEventDispatcher.DispatchEvent( new _EnetAdapterScanRequestEvent( AdapterID ) );

                // Do not transition to scanning here - that will be handled by OnScanRequest
                return false;
            }

            /// <summary>
            /// Fires every ACQUIRE_IP_MAX_TIME seconds while in LinkLocal. The renew runs on its
            /// own thread, so this handler returns at once.
            /// </summary>
            protected virtual bool OnPeriodicTryRenewIP() {
                AsyncRenewIP();

                // Dont change the state
                return false;
            }
            #endregion

            /// <summary>
            /// This maps the adapter's current link state to a first event at startup. A link that
            /// is up acts as if it had just been sensed, so an already-plugged cable goes straight
            /// to address checking. Every other state starts a scan.
            /// </summary>
            private void SettleOnStartupRequest()
            {
                _EnetAdapterStateEvent evt = null;

                // LinkState is read after the interface is refreshed; link up queues a sensed
                // event, and any other state queues a scan request.
                _enetAdapter.RefreshNetworkInterface();
                switch ( _enetAdapter.LinkState ) {
                    case EnumAdapterLinkState.LinkUp:
                        evt = new _EnetAdapterLinkSensedEvent( AdapterID );
                        break;
                    case EnumAdapterLinkState.LinkDown:
                    default:
                        evt = new _EnetAdapterScanRequestEvent( AdapterID );
                        break;
                }
                Write2Console( "Current state of Enetadapter {0}",_enetAdapter.LinkState);
                MobilityEngineEventDispatcher.DispatchEvent( evt );
            }

            /// <summary>
            /// Shared by Scanning entry and background scans. A null adapter, which happens when
            /// Initialize was given something other than an ENetAdapter, skips the scan.
            /// </summary>
            void DoScan() {
                Write2Console( "Core DoScan called" );
                if ( null != _enetAdapter ) {
                    _enetAdapter.Scan();
                }
            }

            /// <summary>
            /// GetScanList's error code is not checked. If the adapter has no context, networks
            /// stays null, and listeners get the same empty notification as on a disconnect.
            /// </summary>
            void ReportNetworks() {
                NetworkList networks = null;
                _enetAdapter.GetScanList(ref networks);
                NotifyNetworkAvailability( networks );
            }

            /// <summary>
            /// A null list is how this machine signals that no networks are available;
            /// LinkDisconnected and Shutdown send it on purpose.
            /// </summary>
            void NotifyNetworkAvailability( NetworkList enetNetworks ) {
                EthernetNetworksAvailableEvent networkList = new EthernetNetworksAvailableEvent( enetNetworks,
                    _enetAdapter.DeviceInfo.Id );
                MobilityEngineEventDispatcher.DispatchEvent( networkList );
            }

            /// <summary>
            /// Waits 100 ms on a background thread, then posts LinkConnected if IsTrueLinkUp
            /// passes; otherwise it posts LinkLocal only when poststate is true. OnEnterLinkLocal
            /// passes false, because the machine is already in LinkLocal, and the address-change
            /// callback passes true.
            /// </summary>
            private void AsyncLinkLocalCheck(bool poststate = true) {
                ParameterizedThreadStart bwDoWork = (obj) => {
                    // Sleep for 0.1 sec
                    Thread.Sleep(100);

                    if (IsTrueLinkUp()) {
                        // This can happen when reassociating to a network where the static IP has been assigned
                        // If that is the case via asyncwaitforip, then we update the state to link connected
                        MobilityEngineEventDispatcher.DispatchEvent(new _EnetAdapterLinkConnectedEvent(DeviceInfo.Id));
                        return;
                    }
                    if (poststate) {
                        MobilityEngineEventDispatcher.DispatchEvent(new _EnetAdapterLinkLocalEvent(DeviceInfo.Id));
                    }
                };

                // start background thread
                Thread bgThread = ManagedThread.CreateThread("EnetLinkLocalCheck", bwDoWork);
                bgThread.IsBackground = true;
                bgThread.Start(new object());
            }

            /// <summary>
            /// Polls once a second on a background thread while the machine stays in AcquiringIP. A
            /// pass exits if the port is down, or posts LinkConnected once IsTrueLinkUp passes.
            /// Past RENEW_IP_TIMEOUT one renew is started; past ACQUIRE_IP_MAX_TIME LinkLocal is
            /// posted and the loop ends. Example: with no address at all, the renew starts on the
            /// pass near 16 s and LinkLocal follows on the pass near 61 s.
            /// </summary>
            private void AsyncWaitForIPAddress()
            {
                ParameterizedThreadStart bwDoWork = (obj) => {
                    _log.Info("Waiting for IP address on Ethernet interface {0}", DeviceInfo.Id.ToString());

                    DateTime startTime = DateTime.UtcNow;
                    bool bRenewAttempted = false;

                    bool bLinkLocal = true;
                    // This will loop until either a connected event is posted or the
                    // state transitions away from acquire ip, which can happen if
                    // the time expires or the network is lost
                    while (bLinkLocal && ((AdapterState)CurrentState == AdapterState.AcquiringIP))
                    {
                        Thread.Sleep(1 * 1000);
                        
                        // If ethernet port is off, no need to check anymore
                        // Also notify the IP properties
                        if (!IsEthernetPortUp())
                        {
                            _log.Info("Ethernet port is not up :  {0}", DeviceInfo.Id.ToString());
                            // Marks the context's address properties as not linked up and raises a
                            // link-changed device event. The wait then ends without posting any
                            // state event of its own.
                            _enetAdapter._enetAdapter.AdapterAddressProperties.RefreshLinkedUpState(false);
                            _enetAdapter._enetAdapter.SendDeviceEvent(EnumNETAdapterLinkChangeType.NETAdapterLinkChanged);
                            return;
                        }

                        // Check for a link connected event
                        if (IsTrueLinkUp())
                        {
                            _log.Info("IP address acquired on Ethernet interface {0}", DeviceInfo.Id.ToString());

                            MobilityEngineEventDispatcher.DispatchEvent(new _EnetAdapterLinkConnectedEvent(AdapterID));
                            return;
                        }
                        
                        // Check for time interval
                        DateTime curTime = DateTime.UtcNow;
                        TimeSpan diffTime = curTime.Subtract(startTime);
                        // An elapsed time that is zero or negative also lands in the else branch
                        // and ends the wait with LinkLocal.
                        if( (diffTime.TotalMilliseconds > 0) && (diffTime.TotalMilliseconds < (ACQUIRE_IP_MAX_TIME * 1000)))
                        {
                            // Keep the calls to RenewIP to a minimum. Excessive Release / Renew process chews away at the DHCP server
                            if (diffTime.TotalMilliseconds > (RENEW_IP_TIMEOUT * 1000))
                            {
                                // bRenewAttempted limits each wait to one renew, however many
                                // passes follow.
                                if (!bRenewAttempted)
                                {
                                    _log.Info("Calling RenewIP on Ethernet interface {0}", DeviceInfo.Id.ToString());
                                    bRenewAttempted = true;

                                    AsyncRenewIP();
                                }                                  
                            }
                        }
                        else
                        {
                            bLinkLocal = false;
                            MobilityEngineEventDispatcher.DispatchEvent(new _EnetAdapterLinkLocalEvent(AdapterID));

                            _log.Info("Failed to get valid IP address on Ethernet interface {0}", DeviceInfo.Id.ToString());
                        }
                    }
                };


                // start background thread
                Thread bgThread = ManagedThread.CreateThread("EnetWaitForIPAddress", bwDoWork);
                bgThread.IsBackground = true;
                bgThread.Start(new object());
            }

            /// <summary>
            /// Each call starts a new background thread for a single renew and returns at once; the
            /// renew's result is discarded.
            /// </summary>
            private void AsyncRenewIP()
            {
                ParameterizedThreadStart bwDoWork = (obj) => {
                    _enetAdapter.RenewIP();
                };

                // start background thread
                Thread bgThread = ManagedThread.CreateThread("EnetAsyncRenewIP", bwDoWork);
                bgThread.IsBackground = true;
                bgThread.Start(new object());
            }

            /// <summary>
            /// Refreshes the interface, then applies IsConnected. A failure is only logged at
            /// verbose level.
            /// </summary>
            private bool IsTrueLinkUp()
            {
                bool bRet = false;
                _enetAdapter.RefreshNetworkInterface();
                if (!_enetAdapter.IsConnected()) 
                {
                    _log.Verbose("IP configuration check failed. Not a true linkup.");
                }
                else
                {
                    bRet = true;
                }
                return bRet;
            }

            /// <summary>
            /// Looks the interface up by adapter id and returns true only when it is found and its
            /// status is Up.
            /// </summary>
            private bool IsEthernetPortUp()
            {
                FindNetworkInterface ni = new FindNetworkInterface(AdapterID);

                if ((null != ni.NI) &&
                    (OperationalStatus.Up == ni.NI.OperationalStatus))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Subscribed in Initialize to system-wide address changes, so it runs for changes on
            /// any interface. It does nothing unless this adapter's interface is Up. In LinkLocal
            /// it starts a check that may post LinkConnected once a usable address appears; in
            /// other states it only logs.
            /// </summary>
            private void OnNetworkAddressAddressChangedCallback(object sender, EventArgs arg)
            {
                FindNetworkInterface ni = new FindNetworkInterface(AdapterID);

                if((null == ni.NI ) || 
                    (OperationalStatus.Up != ni.NI.OperationalStatus))
                {
                    return;
                }

                _log.Verbose("Network Address changed.. Checking for a LinkLocal state for Ethernet interface {0}", DeviceInfo.Description);
                if(AdapterState.LinkLocal == (AdapterState)CurrentState)
                {
                    AsyncLinkLocalCheck(true);
                    return;
                }
                _log.Verbose("Current state {0} no link local check", CurrentState.ToString());

            }

            /// <summary>
            /// The body is empty, so the state trace messages passed here produce no output.
            /// </summary>
            private void Write2Console( string format, params object[] args ) {
            }

        }
        #endregion
    }
}
