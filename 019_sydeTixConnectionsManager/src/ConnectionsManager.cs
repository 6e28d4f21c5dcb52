/*
 * Keeps one AdapterConnectionHelper per network adapter, and each helper holds the connection
 * state machine chosen by the adapter's media type. Client requests such as connect, disconnect
 * and auto-connect are not acted on here. Each one is wrapped in a client-to-engine event and
 * handed to MobilityEngineEventDispatcher. Media manager and device events add or remove helpers,
 * and most of that work is posted onto the task's own callback queue with PostCallback. Initialize
 * must run first: it stops leftover state machines, registers for events, discovers the current
 * adapters, seeds bus variables and hooks the session logoff handler. On logoff, warm connections
 * are disconnected unless an exemption applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.ConfigMgr;
using sydeTix.EngineDefinitions;
using sydeTix.NetworkConnectionsProfiler;
using sydeTix.NetworkServices;
using sydeTix.NetworkStructs;
using sydeTix.EventDispatchAndSink;
using sydeTix.GISTasks;
using sydeTix.Logger;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.RasAdapter;
using sydeTix.RTNProtocolAgent;
using sydeTix.SENSWrapper;
using sydeTix.StateMachine;
using sydeTix.TroubleshootLogger;
using sydeTix.Utils;
using sydeTix.WiFi;
using sydeTix.WiFi.Events;
using sydeTix.MB;
using sydeTix.SensitiveDataStore;
using sydeTix.Authentication;
using sydeTix.EPcmdHelper;
using appevents = sydeTix.MobilityService.Events;
using Ethernet = sydeTix.Ethernet;

using sydeTix.MobilityService.Events;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.SQM.SQMRecorder;
using System.IO;


namespace sydeTix.ConnectionsManager
{
    /// <summary>
    /// Delegate shape for a callback that receives an adapter and the name of a network on it.
    /// </summary>
    public delegate void LoggingCallback(GenericAdapter adapter, string network);

    public sealed partial class ConnectionsManager : MobilityEngineTask,
                                                     IConnectionsManager,
                                                     IConnectionStateReporting
    {
        /// <summary>
        /// Assigned to the inherited SleepInterval in the constructor; the product is in
        /// milliseconds, 1*60*1000 = 60000.
        /// </summary>
        private const int SLEEP_INTERVAL = 1*60*1000; // 60 seconds
        /// <summary>
        /// Readonly, so the MatchingNetworks instance made in the constructor is the only one this
        /// task ever holds.
        /// </summary>
        private readonly MatchingNetworks _matchNetworks = null;

        /// <summary>
        /// One helper per AdapterId. LaunchConnectionStateMachine refuses a second helper for an id
        /// already present. Every shown read or write locks on this dictionary itself.
        /// </summary>
        private readonly Dictionary<AdapterId, AdapterConnectionHelper> _adapterCollection =
            new Dictionary<AdapterId, AdapterConnectionHelper>();

        /// <summary>
        /// Starts as an empty array, so CancelStateMachines and LogoffAndExitStateMachines loop
        /// over nothing while it stays empty.
        /// </summary>
        private AdapterConnectionHelper[] _adapters = new AdapterConnectionHelper[0];
        /// <summary>
        /// Reset to false at the end of Initialize.
        /// </summary>
        private bool _connectingPerRequest;
        /// <summary>
        /// NONE is the starting value, used until a real disconnect reason
        /// is recorded.
        /// </summary>
        private EnumDisconnectReason _disconnectReason = EnumDisconnectReason.NONE;

        /// <summary>
        /// Keyed by AdapterId like _adapterCollection, but holding InheritedNetwork entries.
        /// </summary>
        private readonly Dictionary<AdapterId, InheritedNetwork> _inheritedNetworkCollection =
            new Dictionary<AdapterId, InheritedNetwork>();

        private readonly SharedConnectionInfo _sharedConnectionDetails = new SharedConnectionInfo();
        /// <summary>
        /// Created during Initialize, so it stays null until Initialize has run.
        /// </summary>
        private SQMUploader _sqmUploaderInstance;
        // This is the unique network id of the last network chosen for connect


        private UniqueNetworkId _connectingNetwork;

        /// <summary>
        /// Private constructor: callers reach the single instance through the static Instance
        /// property. The string passed to the base is the task's name.
        /// </summary>
        private ConnectionsManager()
            : base("ConnectionsManager")
        {
            _matchNetworks = new MatchingNetworks();
            SleepInterval = SLEEP_INTERVAL;
        }

        /// <summary>
        /// Exposes the instance only through IConnectionsManager, so outside callers see the
        /// request methods and not the task's lifecycle members.
        /// </summary>
        public static IConnectionsManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// This is the unique network id of the last network chosen for connect
        /// </summary>
        private UniqueNetworkId ConnectingNetwork
        {
            get { return _connectingNetwork; }
            // Each assignment is logged at verbose level before the field changes, so the log
            // shows every network chosen for connect.
            set {
                _log.Verbose("ConnectingNetwork set to : {0} ", value);
                _connectingNetwork = value;
            }
        }

        #region Operations to be implemented in child class of MobilityEngineTask

        /// <summary>
        /// Runs once at task start. The order matters: old state machines are stopped before new
        /// ones are discovered and launched. Event registration also comes before discovery, so a
        /// media start arriving in between is still heard.
        /// </summary>
        public override void Initialize()
        {
            // The SQM Wi-Fi diagnostic collector is initialized before anything else in this
            // method.
            SQMWiFiDetailDiagCollector.Instance.Initialize();

            //make sure all old SMs are stopped (shutdown/stop)
            List<AbstractConnectionStateMachine> SMList =
                StateMachineManager.Get<AbstractConnectionStateMachine>(true);

            // Stops every AbstractConnectionStateMachine the StateMachineManager returns, so
            // leftover machines do not run beside the ones launched below.
            foreach (AbstractConnectionStateMachine sm in SMList) {
                sm.Stop();
            }
            // register to media manager events
            RegisterForEvents();
            // Initially launch state machines for already started medias.
            DiscoverAdaptersAndLaunchStateMachines();
            _sqmUploaderInstance = new SQMUploader();
            // Client-update progress and client-ID changes are routed to OnClientUpdateEvent and
            // OnClientIDChangedEvent.
            ConfigManager.ConfigManagerInstance.SubcribeClientUpdateProgressEvent(
                new ClientUpdateCallback(OnClientUpdateEvent));
            USID.Instance.SubcribeClientIDChangedEvent(new ClientIDChangedCallback(OnClientIDChangedEvent));


            // Starts with AutoconnectDisabled set to bool.FalseString ("False").
            EPCmdProxy.Instance.SetBusVariable(new BusVariable("AutoconnectDisabled", bool.FalseString), true);
            // Venue variables are reset to their no-venue defaults with EnumVarMode.System: a
            // fixed text for venueType and empty strings for the other three.
            EPCmdProxy.Instance.SetBusVariables(
                new BusVariable("venueType", "no venue detected", EnumVarMode.System),
                new BusVariable("venueID", String.Empty, EnumVarMode.System),
                new BusVariable("venueDescription", String.Empty, EnumVarMode.System),
                new BusVariable("venueAdapterID", String.Empty, EnumVarMode.System)
            );

            // Hooks OnSessionChanged, so a Windows logoff can disconnect warm connections.
            RegisterSENSEvents();

            ConnectionsProfilerManager.Instance.Initialize();

            RTNProtocol.RTNProtocolInstance.Initialize();

            ConnectActions.Instance.Initialize();

            // The per-request connecting flag always begins false after initialization.
            _connectingPerRequest = false;
            
        }

        /// <summary>
        /// After the base resumes the task, a refresh is sent so the client learns the state of
        /// networks that are already up. The bool from RefreshNetworkStatus is ignored here.
        /// </summary>
        public override void Continue()
        {
            base.Continue();
            
            RefreshNetworkStatus();
        }

        private void RegisterSENSEvents()
        {
            SENS.Register(OnSessionChanged);
            _log.Info("Registered handler for Logon/Logoff event");
        }

        private void UnregisterSENSEvents()
        {
            SENS.Unregister(OnSessionChanged);
            _log.Info("Unregistered handler for Logon/Logoff event");
        }

        /// <summary>
        /// Only SessionLogoff is acted on; every other session change reason is ignored.
        /// </summary>
        private void OnSessionChanged(object sender, SENSEventArgs e)
        {
            if (e.Reason == EnumSessionChangeReason.SessionLogoff) {
                ProcessUserLogoff();
            }
        }

        /// <summary>
        /// Walks the warm networks and disconnects the ones that must not outlive the user session.
        /// In effect the media test reads as "not Ethernet, or secure Ethernet". For example, plain
        /// wired Ethernet stays up, while a Wi-Fi or secure Ethernet connection is disconnected
        /// unless SkipDisconnectOnLogOff exempts it.
        /// </summary>
        private void ProcessUserLogoff()
        {
            _log.Info("Got Logoff event");

            List<OpenMobileNetwork> networks = GetWarmNetworks();

            foreach (OpenMobileNetwork om in networks) {
                AdapterId adapterId = om.DeviceID;
                AdapterConnectionHelper connectionHelper = GetAdapterConnectionHelper(adapterId);
                // ethernet case, secure ethernet should be cleared at the end, normal ethernet should not cleared at user logoff
                if (!IsEthernet(connectionHelper.Adapter.DeviceInfo.Media) ||
                    (IsEthernet(connectionHelper.Adapter.DeviceInfo.Media) && connectionHelper.IsSecureEthernet)) {
                    // Exempted connections are only logged and left as they are.
                    if (SkipDisconnectOnLogOff(adapterId, om)) {
                        _log.Info("Not Disconnecting on user logoff for connection - {0}[{1}]", connectionHelper.Adapter.DeviceInfo.Media.ToString(), connectionHelper.NetworkName);
                    }
                    else {
                        string sResult;
                        // A pre-disconnect message goes out through the EP command channel before
                        // the disconnect; its result string is not examined.
                        SendEPCmd("ProcessUserLogoff", "ConnManager.MsgPreDisconnect", out sResult);
                        // The reason is recorded on the manager as well as passed to the helper,
                        // so code reading _disconnectReason later sees WINDOWS_LOGOFF.
                        _disconnectReason = EnumDisconnectReason.WINDOWS_LOGOFF;
                        connectionHelper.Disconnect(EnumDisconnectReason.WINDOWS_LOGOFF);

                        _log.Info("Disconnecting on user logoff - {0}[{1}]", connectionHelper.Adapter.DeviceInfo.Media.ToString(), connectionHelper.NetworkName);
                    }
                }
            }
        }

        /// <summary>
        /// Any exception while creating the SQM client record is logged at Info and swallowed, so
        /// the caller of this callback never sees the failure.
        /// </summary>
        private void OnClientIDChangedEvent()
        {
            try {
                _log.Info("DialerID changed . Creating SQM client record");
                new SQMClientHelper().SQMCreateClientRecord();
            }
            catch (Exception ex) {
                _log.Info("Exception at OnClientIDChangedEvent: {0}", ex);
            }
        }

        /// <summary>
        /// Passes straight through to the media manager; no adapter or helper state changes here.
        /// </summary>
        public void EnableMedia(EnumMediaType media)
        {
            // let ConnectionsManager ask MediaManager to enable media
            MSMediaManager.GetInstance.EnableMedia(media);
        }


        /// <summary>
        /// Passes straight through to the media manager. Adapter teardown comes later, through the
        /// uninitialized event handled in OnMSMediaManagerEvent.
        /// </summary>
        public void ShutdownMedia(EnumMediaType media)
        {
            // let ConnectionsManager ask MediaManager to Shutdown media
            MSMediaManager.GetInstance.ShutdownMedia(media);
        }

        /// <summary>
        /// Sends one connection-state event for each network whose state is not Disconnected, so that
        /// networks connected before this task started still get an initial status. Returns true if
        /// at least one event was sent. A null or empty network list returns false.
        /// </summary>
        private bool RefreshNetworkStatus()
        {
            // Networks come from GetAllNetworks; a null list skips the loop and the method returns
            // false.
            List<OpenMobileNetwork> networks = GetAllNetworks();
            bool refresh = false;

            if (networks != null) {
                // Make sure that networks that are already connected get refreshed. We might have missed a 'connecting'
                // event if they were started before the CM was running. So as a safeguard, refresh the list of networks so
                // that they will get some kind of initial status.
                foreach (OpenMobileNetwork om in networks.Where(o => o.Network.ConnectionState != ConnectionState.Disconnected)) {
                    UniqueNetworkId uNwId = om.GetUniqueNetworkId();
                    // This gives Disconnected when the helper's current network name differs from
                    // this network's name.
                    ConnectionState currentConnectionState = GetAdapterConnectionState(uNwId.AdapterId, uNwId.NetworkName);

                    // we could have got no connection state change, but we may have got a user consent event that is not being reported to EM
                    AdapterConnectionHelper acHelper = GetAdapterConnectionHelper(uNwId.AdapterId);
                    // Clears a stale "waiting for user consent" status. Example: the helper is on
                    // "A" with state Disconnected and status CONNECTING_WAITING_USER_CONSENT. The
                    // status becomes DISCONNECTED, and a Disconnected event for "A" is still
                    // dispatched below.
                    if (currentConnectionState == ConnectionState.Disconnected && acHelper.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_USER_CONSENT) {
                        acHelper.CurrentConnStatus = AdapterConnectionHelper.AdapterCurrentStatus.DISCONNECTED;
                    }

                    _log.Info("Refreshing adapter ConnectionState for {0} = {1} and AdapterCurrentStatus = {2}", uNwId.NetworkName, currentConnectionState, acHelper.CurrentConnStatus);
                    // An event is dispatched for each network in the filtered list, even when the
                    // helper's state maps to Disconnected.
                    MobilityEngineEventDispatcher.DispatchEvent(new appevents.NetworkConnectionStateEvent(uNwId, currentConnectionState));
                    refresh = true;
                }
            }
            return refresh;
        }

        /// <summary>
        /// Get available networks
        /// </summary>
        public List<OpenMobileNetwork> GetAvailableNetworks()
        {
            // Unlike the request methods below, this call is synchronous: it reads the reporter's
            // list directly instead of dispatching an event.
            return NetworkService.NetworkReporter.GetAllNetworks();
        }

        /// <summary>
        /// Start auto connect
        /// </summary>
        public void AutoConnect()
        {
            // This and the request methods that follow do no work themselves. Each builds an event
            // and dispatches it, so the method returns before the request is handled.
            DispatchClientToEngineEvent(new _AutoConnectEvent());
        }

        /// <summary>
        /// Force start auto connect
        /// </summary>
        public void ForceAutoConnect()
        {
            DispatchClientToEngineEvent(new _ForceAutoConnectEvent());
        }

        /// <summary>
        /// Stop auto connect
        /// </summary>
        public void AutoDisconnect()
        {
            DispatchClientToEngineEvent(new _AutoDisconnectEvent());
        }


        /// <summary>
        /// EmptyCredentialsAutoconnect
        /// </summary>
        public void EmptyCredentialsAutoconnect(OpenMobileNetwork network, string accountName,
                                                AuthenticationMethod authMethod, ConnectionFailure emptyCredentialsFailure)
        {
            // The failure describing the empty credentials travels inside the event with the
            // network, account name and auth method.
            DispatchClientToEngineEvent(
                new _EmptyCredentialsAutoconnectEvent(network, accountName, authMethod, emptyCredentialsFailure));
        }

        /// <summary>
        /// Connect
        /// </summary>
        public void Connect(OpenMobileNetwork network, AuthenticationMethod authMethod)
        {
            // The OpenMobileNetwork overload dispatches _ConnectToSpecificNetworkEvent, while the
            // UniqueNetworkId overload below dispatches _ConnectToMatchingNetworksEvent.
            DispatchClientToEngineEvent(new _ConnectToSpecificNetworkEvent(network, authMethod));
        }

        public void PauseAutoConnect(OpenMobileNetwork network)
        {
            DispatchClientToEngineEvent(new _PauseAutoConnectEvent(network));
        }

        public void ResumeAutoConnect()
        {
            DispatchClientToEngineEvent(new _ResumeAutoConnectEvent());
        }

        /// <summary>
        /// Connect
        /// </summary>
        public void Connect(UniqueNetworkId uniqueNetworkId, AuthenticationMethod authMethod)
        {
            // Carries only the network id and auth method; matching it to actual networks happens
            // wherever the event is handled.
            DispatchClientToEngineEvent(new _ConnectToMatchingNetworksEvent(uniqueNetworkId, authMethod));
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        public void Disconnect(UniqueNetworkId uniqueNetworkId)
        {
            DispatchClientToEngineEvent(new _DisconnectEvent(uniqueNetworkId));
        }

        /// <summary>
        /// Cancel connect
        /// </summary>
        public void CancelConnect(UniqueNetworkId uniqueNetworkId)
        {
            DispatchClientToEngineEvent(new _CancelConnectEvent(uniqueNetworkId));
        }

        /// <summary>
        /// CancelNewAuthenticationMethodRequest
        /// </summary>
        public void CancelNewAuthenticationMethodRequest(UniqueNetworkId uniqueNetworkId)
        {
            DispatchClientToEngineEvent(new _CancelNewAuthenticationMethodRequestEvent(uniqueNetworkId));
        }

        /// <summary>
        /// Remove hot network
        /// </summary>
        public void RemoveHotNetwork(UniqueNetworkId uniqueNetworkId)
        {
            DispatchClientToEngineEvent(new _RemoveHotNetworkEvent(uniqueNetworkId));
        }

        /// <summary>
        /// NewCredentialsProvided
        /// </summary>	
        public void NewCredentialsProvided(UniqueNetworkId uniqueNetworkId)
        {
            DispatchClientToEngineEvent(new _NewCredentialsProvidedEvent(uniqueNetworkId));
        }

        #region Events which are for user input available event when engine has an event to notify client


        /// <summary>
        /// WiFiNetworkKeyProvided
        /// </summary>		
        public void WiFiNetworkKeyProvided(string key, Int32 keyIndex)
        {
            // The key and its index are forwarded together in one event.
            DispatchClientToEngineEvent(new _WiFiNetworkKeyProvidedEvent(key, keyIndex));
        }

        /// <summary>
        /// UserConsentProvided
        /// </summary>	 	
        public void UserConsentProvided(bool userConsent)
        {
            DispatchClientToEngineEvent(new _UserConsentProvidedEvent(userConsent));
        }

        /// <summary>
        /// NetworkProfileProvided
        /// </summary>		
        public void NetworkProfileProvided()
        {
            DispatchClientToEngineEvent(new _NetworkProfileProvidedEvent());
        }

        /// <summary>
        /// UserInputProvided
        /// </summary>		
        public void UserInputProvided(string response, string serverMessage, bool IsUserResponse,
                                      EnumWlanInputRequestType InputRequestType)
        {
            // All four inputs, including the request type, are forwarded unchanged.
            DispatchClientToEngineEvent(new _UserInputProvidedEvent(response, serverMessage, IsUserResponse,
                                                                    InputRequestType));
        }

        #endregion

        public void RequestEngineState()
        {
            DispatchClientToEngineEvent(new _RequestEngineStateEvent());
        }

        /// <summary>
        /// TestConnectionQuality
        /// </summary>	
        public void TestConnectionQuality()
        {
            DispatchClientToEngineEvent(new _TestConnectionQuality());
        }

        public void CancelConnectionQualityTest()
        {
            DispatchClientToEngineEvent(new _CancelConnectionQualityTest());
        }

        /// <summary>
        /// Special method to hande CBL to
        /// 1. Revert to non-ACA after CBL UI is launched by Account Manager in Pre-Logon
        /// 2. Restart media after ACA state is reset.
        /// </summary>
        public void CBLConnectionInit()
        {
            // Runs synchronously on the caller's thread, unlike the event-based requests. Nothing
            // changes when no ACA credentials are present.
            _log.Info("CBLConnectionInit received");

            // if ACA cred present, revert to non-ACA and restart media
            bool bHasACACred = MultiAccountMgr.Instance.HasACACredentials();
            if (bHasACACred) {
                _log.Info("Start. Revert to non ACA for PreLogon");
                MultiAccountMgr.Instance.ResetACAStateForCBL();
                // Media reinitialization comes after the ACA state reset, so the media restart
                // happens with that state already cleared.
                MSMediaManager.GetInstance.ReInitializeMediaOnAccountUpdate();

                _log.Info("Done. Revert to non ACA for PreLogon");
            }

            _log.Info("CBLConnectionInit Done");
        }

        #endregion

        #region Event to state machine or EM

        /// <summary>
        /// Single funnel through which every client request reaches the engine dispatcher.
        /// </summary>
        private void DispatchClientToEngineEvent(_AbstractClientToEngineEvent evt)
        {
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        #endregion

        #region Handle MediaManager events

        /// <summary>
        /// Sorts media manager events by type. Null, initialized and shutdown events return with no
        /// action. Uninitialized events tear down that media's state machines, started events
        /// launch them, and device events go to OnDeviceEvent. Any other event type falls through
        /// with no action.
        /// </summary>
        private void OnMSMediaManagerEvent(MSMediaManagerEvent evt)
        {
            if (null == evt)
                return;
            if (evt is MSMediaHandlerInitializedEvent) {
                return;
            }

            if (evt is MSMediaHandlerUnInitializedEvent) {
                _log.Info("MediaHandler uninitialized event received for media {0}", evt.Media);
                // search all adapters, use AdapterId of this event to set state machine to be null and freed
                // this must be done here because after MediaHandler is UnInitialized, Adapters will be invalid
                UninitializeStateMachines(evt.Media);
                return;
            }

            if (evt is MSMediaHandlerStartedEvent) {
                _log.Info("MediaHandler started event received for media {0}", evt.Media);
                // discover adapters and launch state machine for them
                DiscoverAdaptersAndLaunchStateMachine(evt.Media);
                return;
            }

            if (evt is MSMediaHandlerShutdownEvent) {
                // do nothing here because Uninitialized event will be received right after this event
                return;
            }

            if (evt is MSMediaHandlerDeviceEvent) {
                MSMediaHandlerDeviceEvent e = evt as MSMediaHandlerDeviceEvent;
                OnDeviceEvent(e.DeviceEvent);
            }
        }

        /// <summary>
        /// Posts the device event onto the task's callback queue, so arrival and removal are
        /// handled on the task's thread and not on the thread that raised the event. Device events
        /// other than arrival and removal are ignored there.
        /// </summary>
        private void OnDeviceEvent(DeviceEventArg eventArg)
        {
            SendOrPostCallback callback = delegate(object obj)
                                              {
                                                  DeviceEventArg deviceEventArg = (DeviceEventArg) obj;

                                                  switch (deviceEventArg.DeviceEvent) {
                                                      case EnumDeviceEvent.DeviceArrived:
                                                          HandleDeviceArrival(deviceEventArg.DeviceGUID);
                                                          break;
                                                      case EnumDeviceEvent.DeviceRemoved:
                                                          HandleDeviceRemoval(deviceEventArg.DeviceGUID);
                                                          break;

                                                      default:
                                                          break;
                                                  }
                                              };

            PostCallback(callback, eventArg);
        }

        /// <summary>
        /// Ethernet discovery events are told apart by their Name string, and unknown names are
        /// ignored. Unlike OnDeviceEvent, this handles the event directly instead of posting it.
        /// </summary>
        private void ProcessEnetDeviceArrived(Ethernet.Events.EthernetNetworkDiscoveryEvent evt)
        {
            switch (evt.Name) {
                case "NetworkDeviceArrived":
                    HandleDeviceArrival(evt.AdapterGUID);
                    break;
                case "NetworkDeviceRemoved":
                    HandleDeviceRemoval(evt.AdapterGUID);
                    break;
                default:
                    break;
            }
        }

        #endregion


        #region State Machine management to be run on this engine task

        /// <summary>
        /// 1. Create connection helper, intialize with this adapter
        /// 2. Create connection state machine based on the adapter media type
        /// 3. Launch the connection state machine
        /// </summary>
        /// <param name="adapter"></param>
        private void LaunchConnectionStateMachine(GenericAdapter adapter)
        {
            // Registers the helper in the collection as DISCONNECTED first, then creates and
            // starts the media-specific state machine and attaches it to the helper. Media types
            // with no case get a helper but no state machine from this method.
            AdapterConnectionHelper connHelper = null;

            _log.Info("Launching connection state machine for {0}-{1}", adapter.DeviceInfo.Media, adapter.DeviceInfo.Id);

            // add the adapter into adapter list
            AdapterId adapterID = adapter.DeviceInfo.Id;
            // The duplicate check and the insert share one lock, so two launches for the same
            // AdapterId cannot both add a helper.
            lock (_adapterCollection) {
                if (_adapterCollection.ContainsKey(adapterID)) {
                    _log.Error("Duplicated adapter {0}-{1}, will not create connection state machine for this adapter",adapter.DeviceInfo.Media, adapter.DeviceInfo.Id);
                    return;
                }

                connHelper = new AdapterConnectionHelper(adapter,
                                                         AdapterConnectionHelper.AdapterCurrentStatus.DISCONNECTED, _log);
                _adapterCollection.Add(adapterID, connHelper);
                // Called while the lock is still held, right after the collection changes.
                OnAdapterCollectionModified();
            }

            // create connection state machine based on media type
            switch (adapter.DeviceInfo.Media) {
                case EnumMediaType.WiFi: {
                    WifiAdapter wifiAdapter = adapter as WifiAdapter;
                    WifiConnectionStateMachine sm = new WifiConnectionStateMachine(wifiAdapter, this);
                    sm.Start();

                    connHelper.ConnectionSM = sm;
                    if (wifiAdapter != null) {
                        // The SSID is read only when the link is up, and an empty or null SSID
                        // leaves NetworkName unchanged.
                        if (wifiAdapter.LinkState == EnumAdapterLinkState.LinkUp) {
                            String ssid;
                            wifiAdapter.GetConnectionSSID(out ssid);
                            if (!String.IsNullOrEmpty(ssid)) {
                                connHelper.NetworkName = ssid;
                            }
                        }
                    }
                    _log.Info("Launched WifiConnectionStateMachine");
                }
                    break;

                case EnumMediaType.Ethernet: {
                    Ethernet.ENetAdapter enetAdapter = adapter as Ethernet.ENetAdapter;
                    EnetConnectionStateMachine sm = new EnetConnectionStateMachine(enetAdapter, this);
                    sm.Start();

                    connHelper.ConnectionSM = sm;
                    if (enetAdapter.DeviceInfo != null) {
                        // The name falls back to the media name when FriendlyName is empty, e.g.
                        // EnumMediaType.Ethernet.ToString() gives "Ethernet".
                        connHelper.NetworkName = !string.IsNullOrEmpty(enetAdapter.DeviceInfo.FriendlyName)
                                                     ? enetAdapter.DeviceInfo.FriendlyName
                                                     : enetAdapter.DeviceInfo.Media.ToString();
                    }
                    _log.Info("Launched EnetConnectionStateMachine");
                }
                    break;

                case EnumMediaType.MobileData: {
                    MBAdapter mbAdapter = adapter as MBAdapter;
                    MobileDataConnectionStateMachine sm = new MobileDataConnectionStateMachine(mbAdapter, this);
                    sm.Start();

                    connHelper.ConnectionSM = sm;
                    _log.Info("Launched MobileDataConnectionStateMachine");
                }
                    break;

              
                case EnumMediaType.Dial:
                    {
                        DSLAdapter dslAdapter = adapter as DSLAdapter;
                        DSLConnectionStateMachine sm = new DSLConnectionStateMachine(dslAdapter, this);
                       sm.Start();

                        connHelper.ConnectionSM = sm;

                        // A dial adapter that is already connected is marked CONNECTED and
                        // Connected at once, so the helper reflects a connection made before this
                        // state machine existed.
                        if (dslAdapter.IsConnected)
                        {
                            connHelper.NetworkName = !string.IsNullOrEmpty(dslAdapter.DeviceInfo.FriendlyName)
                                                ? dslAdapter.DeviceInfo.FriendlyName
                                                : dslAdapter.DeviceInfo.Media.ToString();
                            connHelper.CurrentConnStatus = AdapterConnectionHelper.AdapterCurrentStatus.CONNECTED;
                            connHelper.ConnectionState = ConnectionState.Connected;
                        }
                       
                        _log.Info("Launched DSLConnectionStateMachine");
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// DiscoverAdaptersAndLaunchStateMachines
        /// </summary>
        private void DiscoverAdaptersAndLaunchStateMachines()
        {
            // Runs synchronously, from Initialize, over every adapter the media manager reports. A
            // null list launches nothing.
            _log.Info("DiscoverAdaptersAndLaunchStateMachines: Start");
            List<GenericAdapter> adapters = GetAllAdapters();
            if (adapters != null) {
                foreach (GenericAdapter adapter in adapters) {
                    LaunchConnectionStateMachine(adapter);
                }
            }
            _log.Info("DiscoverAdaptersAndLaunchStateMachines: Finish");
        }

        private void DiscoverAdaptersAndLaunchStateMachine(EnumMediaType media)
        {
            // The media value is passed through PostCallback as an object and cast back inside the
            // callback.
            SendOrPostCallback callback = delegate(object obj)
                                              {
                                                  EnumMediaType m = (EnumMediaType) obj;
                                                  OnDiscoverAdapterAndLaunchStateMachine(m);
                                              };

            PostCallback(callback, media);
        }

        /// <summary>
        /// Runs on the task's thread via the posted callback. A null adapter list launches nothing,
        /// and duplicate adapters are rejected inside LaunchConnectionStateMachine.
        /// </summary>
        private void OnDiscoverAdapterAndLaunchStateMachine(EnumMediaType media)
        {
            List<GenericAdapter> adapters = GetAdaptersByMedia(media);
            if (adapters != null) {
                foreach (GenericAdapter adapter in adapters) {
                    LaunchConnectionStateMachine(adapter);
                }
            }
        }


        /// <summary>
        /// UninitializeStateMachines
        /// </summary>
        /// <param name="media"></param>
        private void UninitializeStateMachines(EnumMediaType media)
        {
            _log.Info("Uninitializing statemachine(s) for mediatype {0}", media);

            // Teardown is posted, like the start path, so it is serialized with the other posted
            // callbacks of this task.
            SendOrPostCallback callback = delegate(object obj)
                                              {
                                                  EnumMediaType m = (EnumMediaType) obj;
                                                  OnUninitializeStateMachines(m);
                                              };

            PostCallback(callback, media);
        }

        /// <summary>
        /// For each helper of the media, its state machine is cancelled if present, and then the
        /// helper is removed. Each removal takes the lock and notifies separately, e.g. two Wi-Fi
        /// adapters give two removals and two OnAdapterCollectionModified calls.
        /// </summary>
        private void OnUninitializeStateMachines(EnumMediaType media)
        {
            List<AdapterConnectionHelper> helpers = GetAdapterConnectionHelper(media);
            // A null or empty helper list means nothing was launched for this media, so there is
            // nothing to tear down.
            if (helpers == null || helpers.Count == 0) {
                return;
            }

            foreach (AdapterConnectionHelper connHelper in helpers) {
                //cancel state machines
                if (connHelper.ConnectionSM != null) {
                    connHelper.ConnectionSM.Cancel();
                }

                // remove the adapter
                lock (_adapterCollection) {
                    _adapterCollection.Remove(connHelper.Adapter.DeviceInfo.Id);
                    OnAdapterCollectionModified();
                }
            }
        }

        /// <summary>
        /// GetAllAdapters
        /// </summary>
        /// <returns></returns>
        private List<GenericAdapter> GetAllAdapters()
        {
            // The list comes back through an out parameter and may be null; both discovery paths
            // check for null before looping.
            List<GenericAdapter> adapters;
            MSMediaManager.GetInstance.GetAllAdapters(out adapters);
            return adapters;
        }

        /// <summary>
        /// GetAdaptersByMedia
        /// </summary>
        /// <returns></returns>
        private List<GenericAdapter> GetAdaptersByMedia(EnumMediaType media)
        {
            List<GenericAdapter> adapters;
            MSMediaManager.GetInstance.GetAdaptersByMedia(media, out adapters);
            return adapters;
        }

        #endregion

        #region Helper methods

        private void CancelStateMachines()
        {
            // Only machines that report IsAlive are cancelled; finished ones are skipped.
            foreach (AdapterConnectionHelper connHelper in _adapters) {
                if (connHelper.ConnectionSM.IsAlive) {
                    connHelper.ConnectionSM.Cancel();
                }
            }
        }

        /// <summary>
        /// Two passes. The first signals every live machine, so they can all wind down at once. The
        /// second waits on each in turn, up to 2000 ms per wait. With three machines that never
        /// exit, the total wait is up to 6000 ms.
        /// </summary>
        private void LogoffAndExitStateMachines()
        {
            // tell all threads to exit, then wait up to 2 sec to end them
            foreach (AdapterConnectionHelper connHelper in _adapters) {
                if (connHelper.ConnectionSM.IsAlive) {
                    connHelper.ConnectionSM.LogoffAndExit();
                }
            }
            foreach (AdapterConnectionHelper connHelper in _adapters) {
                connHelper.ConnectionSM.WaitForExit(2000);
            }
        }

        /// <summary>
        /// The check is made under the collection lock, and a missing adapter is logged with the
        /// network name before false is returned.
        /// </summary>
        private bool IsMatchingAdapterExist(OpenMobileNetwork om)
        {
            AdapterId id = om.DeviceID;
            bool existed;

            lock (_adapterCollection) {
                existed = _adapterCollection.ContainsKey(id);
            }

            if (!existed) {
                _log.Info("No matching adapter for {0}", om.NetworkName);
            }

            return existed;
        }

        private void SendAvailableNetworksEvent()
        {
            // The event is created with no arguments, so no network list is attached here.
            AvailableNetworksEvent evt = new AvailableNetworksEvent();
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        /// <summary>
        /// Example: the helper for this adapter is Connected on "A" while ConnectingNetwork names
        /// "B". The result is Disconnected, because the names differ.
        /// </summary>
        private ConnectionState GetAdapterConnectionState(AdapterId adapterId)
        {
            ConnectionState connectionState = ConnectionState.Disconnected;

            AdapterConnectionHelper connectionHelper = GetAdapterConnectionHelper(adapterId);

            // This overload compares against ConnectingNetwork and gives Disconnected when the helper
            // is on a different network.
            if (connectionHelper != null && connectionHelper.NetworkName == ConnectingNetwork.NetworkName) {
                connectionState = connectionHelper.ConnectionState;
            }
            return connectionState;
        }

        /// <summary>
        /// Same rule as the other overload, but compared against the given name. A missing helper
        /// also gives Disconnected.
        /// </summary>
        private ConnectionState GetAdapterConnectionState(AdapterId adapterId, string networkName)
        {
            ConnectionState connectionState = ConnectionState.Disconnected;

            AdapterConnectionHelper connectionHelper = GetAdapterConnectionHelper(adapterId);

            if (connectionHelper != null && connectionHelper.NetworkName == networkName) {
                connectionState = connectionHelper.ConnectionState;
            }
            return connectionState;
        }

        /// <summary>
        /// Builds a single log line for an auto-connect attempt. The password itself is never
        /// written; only "empty" or "non-empty" appears.
        /// </summary>
        private void LogNetworkInfo(OpenMobileNetwork om, AuthenticationInfo authInfo)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(
                "AutoConnect: NetworkName={0} MediaType={1} NetworkProvider={2} DirAuthMethod={3} ",
                om.NetworkName, om.MediaType, om.NetworkProvider, om.DirAuthMethod);
            // A null authInfo still produces a line, ending in "authInfo = null" instead of the
            // account fields.
            if (authInfo == null)
                sb.AppendFormat("authInfo = null");
            else
                sb.AppendFormat("AccountName={0}, Username={1}, Domain={2}. Password={3}",
                                authInfo.AuthAccountName, authInfo.Username, authInfo.Domain,
                                (String.IsNullOrEmpty(authInfo.Password) ? "empty" : "non-empty"));

            _log.Info(sb.ToString());
        }

        /// <summary>
        /// Writes a troubleshooting start record. Wi-Fi is detected by the network object being a
        /// WiFiNetwork, and mobile data by MediaType. Any other media writes only the client name
        /// and no category.
        /// </summary>
        private static void TroubleshootNetworkInfo(OpenMobileNetwork om)
        {
            String NetworkName = om.NetworkName;
            EnumMediaType MediaType = om.MediaType;

            ITroubleShootLog _DebugLog = new TroubleshootLog();
            _DebugLog.ClientName = "Auto-connect request";

            if (om.Network is WiFiNetwork) {
                WiFiNetwork wn = om.Network as WiFiNetwork;
                _DebugLog.startCategory("WIFI CONNECTION", om.NetworkName);
                _DebugLog.TroubleshootInfo("CONNECTION_START", om.NetworkName, om.NetworkProvider, om.MacAdress, wn.SecurityType,
                                           om.SignalStrengthBars, om.SignalStrength, om.OCN);
            }
            else if (MediaType == EnumMediaType.MobileData) {
                _DebugLog.startCategory("MobileData CONNECTION", om.NetworkName);
                _DebugLog.TroubleshootInfo("MB_CONNECTION_START", NetworkName, om.NetworkProvider);
            }
        }

        #endregion

    }
}
