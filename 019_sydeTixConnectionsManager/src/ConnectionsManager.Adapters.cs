/*
 * Handles the adapter-level side of the connections manager: it reacts to configuration updates,
 * starts and stops connection sharing through the preferred WiFi adapter, runs diagnostic tests,
 * shuts the manager down, and answers queries about the adapter set. Most queries read
 * `_adapters`, an array snapshot that OnAdapterCollectionModified rebuilds from
 * `_adapterCollection` while the collection's lock is held, and they iterate it without taking
 * that lock. Sharing state lives in `_sharedConnectionDetails`. CreateSharedConnection sets it,
 * and StopSharedConnection clears it; OnClientUpdateEvent and Uninitialize call
 * StopSharedConnection when policy or shutdown require it. Terminate removes the same thirteen
 * dispatcher handlers that RegisterForEvents adds, plus the configuration-update and client-ID
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using sydeTix.AdapterCommon;
using sydeTix.AmIOn;
using sydeTix.MobilityService.Events;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EPcmdHelper;
using sydeTix.Ethernet;
using sydeTix.EventDispatchAndSink;
using OMIEventDefinitions = sydeTix.MobilityService.Events;
using sydeTix.NetworkStructs;
using sydeTix.RTNProtocolAgent;
using sydeTix.SensitiveDataStore;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.SQM.SQMRecorder;
using sydeTix.Logger;
using sydeTix.WiFi;
using LogLevel = sydeTix.Logger.LogLevel;
using sydeTix.NetworkConnectionsProfiler;
using sydeTix.BasicStructs;
using sydeTix.OCRConfigMgr;


namespace sydeTix.ConnectionsManager
{
    /// <summary>
    /// This is the core class of the Connections Manager development. This class 
    /// will be a Singleton as the Engine core has assigned the task of syncronizing 
    /// request like connect and disconnect.  This class is instantiated by the engine 
    /// and started.  After start; it will subscribe to the apporiate events which will
    /// be received.  The event flow will be in asyncronous mode to give the engine 
    /// core the responsiveness expected.
    /// </summary>
    public sealed partial class ConnectionsManager : MobilityEngineTask, IConnectionsManager, IConnectionStateReporting
    {
        /// <summary>
        /// Runs after a completed configuration update. It creates an SQM client record, refreshes
        /// venue information for full updates, and re-applies the sharing policy to an active
        /// share, because the new configuration may have turned sharing off.
        /// </summary>
        private void OnClientUpdateEvent(ClientUpdateEventArg updateEventArg)
        {
            // Only a fully successful Info update whose message matches this exact text goes
            // on; any other wording or progress state is ignored.
            if (updateEventArg != null &&
                updateEventArg.UpdateNotificationCode == EnumUpdateNotificationCode.Info &&
                updateEventArg.NotificationMessage == "Configuration file was successfully updated." &&
                updateEventArg.UpdateProgressState == EnumUpdateProgressState.Done)
            {
                _log.Info("Configuration updated . Creating SQM client record");

                // The SQM client record is created for both partial and full updates; only the
                // venue refresh below depends on PartialUpdate.
                var sqmHelper = new SQMClientHelper();
                sqmHelper.SQMCreateClientRecord();

                if (!updateEventArg.PartialUpdate)
                {
                    // Venue detection runs on its own thread so this event handler returns without
                    // waiting for it. IsBackground is set, so this thread does not keep the
                    // process alive at exit.
                    Thread venueInfoThread = ManagedThread.CreateThread("VenueDetection Thread(OnClientUpdate)", new ThreadStart(UpdateVenueInfo));
                    venueInfoThread.IsBackground = true;
                    venueInfoThread.Start();
                }

                //If shared connection is active, check if sharing policy has been changed
                if (_sharedConnectionDetails.IsConnectionShared)
                {
                    // Both flags start false, and GetConnectionSharingSettings overwrites them
                    // through its out parameters.
                    bool isSharingEnabled = false;
                    bool isSharingEnabledOnCaptivePortal = false;


                    ConfigManager.ConfigManagerInstance.GetConnectionSharingSettings(out isSharingEnabled, out isSharingEnabledOnCaptivePortal);

                    //Check if sharing is disabled by policy or sharing is not allowed on captive portal by policy
                    if (!isSharingEnabled)
                    {
                        StopSharedConnection();
                        _log.Info("Stopped connection sharing as policy disallows ");
                    }
                    else if (!isSharingEnabledOnCaptivePortal)
                    {
                        // A non-empty "venueID" bus variable is treated as a detected venue. If
                        // sharing is disallowed there, the share stops; a null or empty value
                        // leaves sharing running.
                        string venueId = EPCmdProxy.Instance.GetBusVariableValue("venueID", false);
                        if (!String.IsNullOrEmpty(venueId))
                        {
                            StopSharedConnection();
                            _log.Info("Stopped connection sharing as policy disallows on CND. Venue {0} detected", venueId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs venue detection only on the first adapter in the snapshot that reports IsConnected,
        /// stores the result on that adapter's state machine and returns, so later connected
        /// adapters are not examined. When no adapter is connected, nothing changes.
        /// </summary>
        public void UpdateVenueInfo()
        {
            VenueDetection venueDetection;
            VenueInfo enVenueInfo;
            AbstractConnectionStateMachine connSM = null;
            foreach (var value in _adapters)
            {
                if (value.IsConnected())
                {
                    venueDetection = new VenueDetection(_log);
                    // The final false turns off verbose output, unlike TestCND, which passes the
                    // caller's verbose choice.
                    venueDetection.DetectVenue(value.Adapter, value.NetworkName, out enVenueInfo, false);
                    connSM = value.ConnectionSM;
                    connSM.VenueInfo = enVenueInfo;
                    return;
                }
            }
        }

        /// <summary>
        /// Checks the target, then policy, then adapter states, then the stored profile, and only
        /// then asks the preferred WiFi adapter to bridge the chosen source adapter. It returns
        /// Success, DisabledByPolicy, NoProfileCreated or Failed; any exception is logged and also
        /// ends as Failed.
        /// </summary>
        public EnumSCError CreateSharedConnection(UniqueNetworkId targetNetwork)
        {
            try
            {
                if (targetNetwork == null)
                {
                    _log.Info("No target network to share specified");
                    return EnumSCError.Failed;
                }

                // A WiFi target is rejected because the bridge itself is hosted on the WiFi
                // adapter.
                if (targetNetwork.MediaType == EnumMediaType.WiFi)
                {
                    _log.Info("Cannot create shared connection on WiFi Adapter");
                    return EnumSCError.Failed;
                }

                bool isSharingEnabled = false;
                bool isSharingEnabledOnCaptivePortal = false;

                ConfigManager.ConfigManagerInstance.GetConnectionSharingSettings(out isSharingEnabled, out isSharingEnabledOnCaptivePortal);

                _log.Info("Shared connection policy settings: Sharing enabled {0} Sharing on CND {1}", isSharingEnabled, isSharingEnabledOnCaptivePortal);
                if (!isSharingEnabled)
                {
                    _log.Info("Not sharing connection...Sharing disabled by policy. ");
                    return EnumSCError.DisabledByPolicy;
                }

                // This is the same venue rule OnClientUpdateEvent applies to an existing share:
                // sharing is allowed on a venue only if the captive-portal setting permits it.
                if (!isSharingEnabledOnCaptivePortal)
                {
                    string venueId = EPCmdProxy.Instance.GetBusVariableValue("venueID", false);
                    if (!String.IsNullOrEmpty(venueId))
                    {
                        _log.Info("Not sharing connection...Sharing disabled by policy on CND ");
                        return EnumSCError.DisabledByPolicy;
                    }
                }

                // Get Preferred WiFi Adapter
                bool wifiConnectionExists = false;
                bool selectedConnectionExists = false;
                // Despite the variable name, WiFiAdapter receives the connected non-WiFi adapter
                // whose media matches the target. It is passed to SetConnectionBridge as the
                // source and stored as SharedAdapter.
                GenericAdapter WiFiAdapter = null;
                var shareDescription = string.Empty;

                // Every adapter is scanned, and if several connected adapters match the target
                // media, the last one wins. For example, with target MobileData and connected
                // Ethernet and MobileData adapters, shareDescription gets the Ethernet description
                // and WiFiAdapter gets the MobileData adapter.
                foreach (var value in _adapters)
                {
                    if (value.IsConnected())
                    {
                        if (value.Adapter.DeviceInfo.Media != EnumMediaType.WiFi)
                        {
                            //  non connection sharing adapter
                            if ((targetNetwork.MediaType == EnumMediaType.MobileData) &&
                                (value.Adapter.DeviceInfo.Media == EnumMediaType.Ethernet))
                            {
                                // We need the description this maintains compatibility with the tray 
                                // application in this release.  
                                shareDescription = value.Adapter.DeviceInfo.Description;
                            }
                            if (value.Adapter.DeviceInfo.Media == targetNetwork.MediaType)
                            {
                                WiFiAdapter = value.Adapter;
                                selectedConnectionExists = true;
                            }
                        }
                        else
                        {
                            wifiConnectionExists = true;
                        }
                    }
                }

                // This check comes after the loop, so any connected WiFi adapter blocks sharing
                // even when a matching source adapter was found.
                if (wifiConnectionExists)
                {
                    /// If there is any wifi connected adapter, we don't turn on connection sharing
                    //  because at present NativeWifi API doesn't support two wifi connections connected at
                    //the same time.
                    _log.Info("WiFi connection detected. Cannot share this connection");
                    return EnumSCError.Failed;
                }

                if (!selectedConnectionExists)
                {
                    _log.Info("Could not find a connection on selected media {0} to share", targetNetwork.MediaType);
                    return EnumSCError.Failed;
                }

                SharedConnectionNetworkProfile sharedProfile = null;
                // The profile is looked up only after the policy and adapter checks pass, so
                // NoProfileCreated is reported only when a share would otherwise be possible.
                if (!ConfigManager.ConfigManagerInstance.GetSharedConnectionProfile(out sharedProfile))
                {
                    _log.Info("No shared connection profile created");
                    return EnumSCError.NoProfileCreated;
                }


                // Create shared connection on WiFi Adapter
                WifiAdapter wifiAdapter;
                GenericAdapter foundGenericAdapter;
                EnumSCError isProfileAdded;

                // The preferred WiFi adapter hosts the bridge. The direct cast assumes that the
                // adapter returned for WiFi media is a WifiAdapter.
                if (MSMediaManager.GetInstance.GetPreferredAdapterByMedia(EnumMediaType.WiFi, out foundGenericAdapter))
                {
                    wifiAdapter = (WifiAdapter)foundGenericAdapter;
                    // shareDescription is empty unless the target is MobileData and a connected
                    // Ethernet adapter was seen in the loop above.
                    isProfileAdded = wifiAdapter.SetConnectionBridge(sharedProfile, WiFiAdapter, shareDescription);

                    if (isProfileAdded == EnumSCError.Success)
                    {
                        _log.Info("Connection sharing enabled");
                        // Sharing details are recorded only on Success, and before the Shared
                        // event is dispatched, so a later StopSharedConnection finds
                        // IsConnectionShared set.
                        _sharedConnectionDetails.IsConnectionShared = true;
                        _sharedConnectionDetails.SharedNetwork = targetNetwork;
                        _sharedConnectionDetails.SharedAdapter = WiFiAdapter;
                        MobilityEngineEventDispatcher.DispatchEvent(new ConnSharingStatusEvent(targetNetwork, EnumConnectionSharingState.Shared));
                        return EnumSCError.Success;
                    }
                    // Any result from SetConnectionBridge other than Success falls through to the
                    // final Failed; the specific code it returned is not passed to the caller.
                    _log.Info("Failed to create shared connection");
                }
                else
                {
                    _log.Info("Could not find Preffered WiFi Adapter");
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return EnumSCError.Failed;
        }

        /// <summary>
        /// Returns Failed when nothing is shared. It closes the bridge on the preferred WiFi
        /// adapter using the stored profile and the recorded source adapter, then announces
        /// NotShared. When no preferred WiFi adapter is found, it returns Success and leaves the
        /// sharing state as it was.
        /// </summary>
        public EnumSCError StopSharedConnection()
        {
            GenericAdapter foundGenericAdapter;

            if (!_sharedConnectionDetails.IsConnectionShared)
            {
                _log.Info("No shared connection found");
                return EnumSCError.Failed;
            }

            if (MSMediaManager.GetInstance.GetPreferredAdapterByMedia(EnumMediaType.WiFi, out foundGenericAdapter))
            {
                WifiAdapter wifiAdapter = foundGenericAdapter as WifiAdapter;
                SharedConnectionNetworkProfile sharedProfile;

                // A missing profile returns NoProfileCreated and leaves IsConnectionShared set.
                if (!ConfigManager.ConfigManagerInstance.GetSharedConnectionProfile(out sharedProfile))
                {
                    _log.Info("No shared connection profile created");
                    return EnumSCError.NoProfileCreated;
                }
                wifiAdapter.CloseConnectionBridge(sharedProfile, _sharedConnectionDetails.SharedAdapter);
                // The NotShared event is dispatched before SharedNetwork is reset, so the event
                // still carries the network that was shared.
                MobilityEngineEventDispatcher.DispatchEvent(new ConnSharingStatusEvent(_sharedConnectionDetails.SharedNetwork, EnumConnectionSharingState.NotShared));
                _sharedConnectionDetails.IsConnectionShared = false;
                _sharedConnectionDetails.SharedNetwork = null;
            }

            return EnumSCError.Success;
        }

        /// <summary>
        /// Runs the AmIOn test on each adapter whose status is exactly CONNECTED and stops at the
        /// first one that passes. verboseMode counts as on only when it equals "True" ignoring
        /// case: "TRUE" turns it on, while "yes" or null leave it off.
        /// </summary>
        public string TestAmIOn(string verboseMode)
        {
            bool success = false;
            var testLogged = true;
            // An adapter that fails the test does not stop the loop; the next CONNECTED adapter is
            // tried, and success reflects only the last adapter tested.
            var isVerboseMode = string.Equals(verboseMode, bool.TrueString, StringComparison.OrdinalIgnoreCase);

            foreach (var value in _adapters)
            {
                if (value.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.CONNECTED)
                {
                    // Clearing testLogged marks that at least one adapter was tested, so the
                    // verbose note below is written only when no adapter qualified.
                    testLogged = false;
                    LANDeviceInfo lanDeviceInfo = value.Adapter.DeviceInfo as LANDeviceInfo;
                    // Only LAN device info carries a NetworkInterface; other device info types
                    // pass null.
                    NetworkInterface networkInterface = lanDeviceInfo == null ? null : lanDeviceInfo.NetworkInterface;
                    AmIOnInputParams amIOnParams = new AmIOnInputParams(true, value.Adapter.DeviceInfo.Media, networkInterface, value.NetworkName, string.Empty, false, false, false);
                    AmIOn.AmIOnHelper amIOnHelper = new AmIOn.AmIOnHelper(amIOnParams);
                    success = amIOnHelper.TestAmIOn(isVerboseMode);
                    if (success)
                    {
                        break;
                    }
                }
            }

            if (success)
            {
                return "AmION Test Passed";
            }

            if (testLogged)
            {
                galroLor.VerboseLogger.Instance.Start();
                galroLor.VerboseLogger.Instance.Log("AmION test was not executed because no connected adapter was detected");
                galroLor.VerboseLogger.Instance.Stop();
            }
            return "AmION Test Failed";
        }

        public string TestServers(string testParams)
        {
            // Passes testParams unchanged to the server test suite and returns that suite's result
            // string.
            return sydeTix.OMTestUtilHelper.TestUtilHelper.PerformTest(sydeTix.OMTestUtilHelper.TestSuite.SERVERTESTS, testParams);
        }

        /// <summary>
        /// Tests Venue Detection. Needed for troubleshootig
        /// </summary>
        /// <param name="verboseMode">If set to true, then debug messages will be written in the Verbose log file</param>
        /// <returns>Description and ID of the detected venue</returns>
        public string TestCND(string verboseMode)
        {
            // Stays as the result when no adapter is connected or when no connected adapter yields
            // a venue with a non-empty Id. The loop stops at the first adapter whose detection
            // produces an Id.
            string toReturn = "No Venue Found";
            bool testLogged = true;
            foreach (var value in _adapters)
            {
                if (value.IsConnected())
                {
                    testLogged = false;
                    // Uses the same case-insensitive "True" parsing as TestAmIOn, and the result
                    // goes to DetectVenue's verbose argument.
                    bool isVerboseMode = string.Equals(verboseMode, bool.TrueString, StringComparison.OrdinalIgnoreCase);
                    var venuedetection = new VenueDetection(_log);
                    VenueInfo venueInfo;
                    venuedetection.DetectVenue(value.Adapter, value.NetworkName, out venueInfo, isVerboseMode);
                    
                    if (!String.IsNullOrEmpty(venueInfo.Id))
                    {
                        toReturn = string.Format("Venue Details: Description={0} ID={1} Type={2}", venueInfo.Description, venueInfo.Id, venueInfo.Type);
                        break;
                    }
                }
            }

            if (testLogged)
            {
                galroLor.VerboseLogger.Instance.Start();
                galroLor.VerboseLogger.Instance.Log("CND test was not executed because no connected adapter was detected");
                galroLor.VerboseLogger.Instance.Stop();
            }

            return toReturn;

        }

        public void SystemInitializationComplete()
        {
            // Native connections are restored only once the system reports that initialization is
            // complete.
            RestoreNativeConnections();
        }

        /// <summary>
        /// Tears the task down. It unregisters every handler that RegisterForEvents added, drops
        /// the configuration-update and client-ID subscriptions, releases the SQM uploader and
        /// uninitializes the profiler, RTN protocol and connect-action singletons, and only then
        /// lets the base task terminate.
        /// </summary>
        public override void Terminate()
        {
            _log.Info("ConnectionsManager : Terminate");

            //unregister for events
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleNetworkRemovedDelegate(OnNetworkRemovedEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleConnectionStateRequestDelegate(OnConnectionStateRequest));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleConnectionPolicyDelegate(OnConnectionPolicyEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleAutoConnectDelegate(OnAutoConnectRequestEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleMediaManagerEventDelegate(OnMSMediaManagerEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleClientToEngineGenericEvent(ProcessClientToEngineEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleConnStatusReportEventDelegate(ProcessStatusReportEvents));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleEnetDeviceArrivedDelegate(ProcessEnetDeviceArrived));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleUsageEventDelegate(OnUsageStatisticsEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleCostControlUsageEventDelegate(OnCostControlUsageEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleMiscRequestEventDelegate(ProcessMiscRequestEvents));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleConnectionProfilerEventDelegate(OnConnectionProfilerEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleAutoConnectionQualityDelegate(OnAutoConnectionProfilerEvent));
            ConfigManager cfInstance = ConfigManager.ConfigManagerInstance;
            // The configuration manager instance is checked for null before unsubscribing, so
            // Terminate still runs when that instance is absent.
            if (cfInstance != null)
            {
                cfInstance.UnSubcribeClientUpdateProgressEvent(OnClientUpdateEvent);
            }
            
            USID.Instance.UnSubcribeClientIDChangedEvent(OnClientIDChangedEvent);

            if (_sqmUploaderInstance != null)
            {
                _sqmUploaderInstance.Dispose();
            }
            ConnectionsProfilerManager.Instance.UnInitialize();
            RTNProtocol.RTNProtocolInstance.UnInitialize();
            ConnectActions.Instance.UnInitialize();

            // The base termination runs last, after all of this class's subscriptions and helpers
            // are released.
            base.Terminate();
        }

        //This function called when we are uninitializing the service and moving into noise connecntivity
        public void Uninitialize(bool isStoppingService)
        {
            // The order matters here: stop records are written while state machines are still
            // alive, then the worker thread stops, then the status bus and plugins are told, then
            // state machines are cancelled, and sharing and the adapter collection are cleared
            // last.
            _log.Info("ConnectionsManager : _Uninitialize");

            //
            // Create connection stop record for all adapters and send them as individual records instead of bulk.
            //
            
            CreateConnectionStopRecord(isStoppingService);
            // The WiFi diagnostics collector is uninitialized right after the stop records are
            // written and before the worker thread stops.
            SQMWiFiDetailDiagCollector.Instance.UnInitialize();
            
            // Stop the ConnectionsManager thread itself
            Stop();
            _log.Info("ConnectionsManager : worker thread stopped");

            /*---------------------------------------------------------------
             * Send INTERNET_PRE_DISCONNECT event to client.
             *---------------------------------------------------------------*/
            EPCmdProxy.Instance.SetBusVariable(new BusVariable("internetConnStatus", "Disconnecting"), logIntoBus: true);

            // The system-mode connection status entry is removed right after the status bus
            // variable is set to "Disconnecting".
            EPCmdConnStatusHelper.Instance.RemoveConnectionStatus(EnumVarMode.System);

            // When the service itself is stopping, state machines are cancelled at once. Otherwise
            // plugins are first asked whether disconnecting is allowed, and adapters log off
            // before cancellation.
            if (isStoppingService)
            {
                // Stops all adapters even if there are pending connections or if they are connected/linked up
                CancelStateMachines();
            }
            else
            {


                string sPluginResp;
                // The plugin response in sPluginResp is not examined here; the logoff and
                // cancellation that follow run either way.
                SendEPCmd("IsAllowedToDisconnect", "ConnManager.MsgPreDisconnect", out sPluginResp);

                _log.Info("InternetPreDisconnect message sent to Plugins");

                LogoffAndExitStateMachines();

                /*----------------------------------------------------------------
                 * Complete CancelStateMachines() here. It has been putted here
                 * on purpose. CancelStateMachines() will start canceling state machine for every
                 * adapter. At this point, we have already sent INTERNET_PRE_DISCONNECT
                 * message and we are waiting for the response from any EPC plugin
                 * but in the meantime, if we are trying to cancel the state machine
                 * we create a race condition.                  
                 *----------------------------------------------------------------*/
                CancelStateMachines();
            }

            // Sharing is stopped after the state machines are cancelled, and only if a share is
            // still recorded.
            if (_sharedConnectionDetails.IsConnectionShared)
            {
                _log.Info("Stopping connection sharing on uninitialize");
                StopSharedConnection();
            }

            _log.Info("_adapterCollection.Clear");
            // Clearing the collection and rebuilding the snapshot happen under the same lock, so
            // `_adapters` becomes an empty array in the same step as the clear.
            lock (_adapterCollection)
            {
                _adapterCollection.Clear();
                OnAdapterCollectionModified();
            }

            // Clear anything that is left in the data member.
            ConnectingNetwork = null;
            // The pending connect target and per-request flag are reset, so nothing from before
            // uninitialization carries into a later start.
            _connectingPerRequest = false;

            // unregister all events
            UnregisterSENSEvents();
        }

        /// <summary>
        /// Replaces `_adapters` with a fresh array of the collection's current values. Code already
        /// iterating the old array keeps that array, because the reference is swapped rather than
        /// the array changed. Here it is called while the `_adapterCollection` lock is held.
        /// </summary>
        private void OnAdapterCollectionModified()
        {
            _adapters = _adapterCollection.Values.ToArray();
        }

        private void CreateConnectionStopRecord(bool isStoppingService)
        {
            // Only adapters whose state machine IsAlive get a stop record; adapters with
            // terminated machines are skipped.
            foreach (var connHelper in _adapters)
            {
                // We must try to Create a connection stop record before the SMs begin to terminate.
                if (connHelper.ConnectionSM.IsAlive)
                    connHelper.CreateConnectionStopRecord(isStoppingService);
            }
        }

        /// <summary>
        /// Returns null when the helper is null, when its adapter does not implement IScan, or when
        /// no scan entry's name equals networkName exactly. If several entries share the name, the
        /// first one found is wrapped.
        /// </summary>
        private OpenMobileNetwork GetWarmNetwork(string networkName, AdapterConnectionHelper adapterHelper)
        {
            OpenMobileNetwork toReturn = null;
            if (adapterHelper != null && adapterHelper.Adapter is IScan)
            {
                IScan adapterScan = adapterHelper.Adapter as IScan;
                NetworkList networkList = new NetworkList();
                adapterScan.GetScanList(ref networkList);
                if (networkList != null)
                {
                    Network foundNetwork = networkList.Find(net => net.NetworkName == networkName);
                    if (foundNetwork != null)
                    {
                        toReturn = new OpenMobileNetwork(foundNetwork);
                    }
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Builds one entry for each adapter that is disconnected by neither its helper status nor
        /// its ConnectionState. For a media type outside the four cases in the switch,
        /// openMobileNetwork stays null and a null entry is added to the list.
        /// </summary>
        public List<OpenMobileNetwork> GetWarmNetworks()
        {
            var networkList = new List<OpenMobileNetwork>();
            OpenMobileNetwork openMobileNetwork;

            foreach (var adapterHelper in _adapters)
            {
                // A blocked Ethernet adapter is only logged here; it is not skipped and can still
                // appear in the list.
                if (adapterHelper.Adapter.DeviceInfo.Media == EnumMediaType.Ethernet)
                {
                    var b = (adapterHelper.Adapter as ENetAdapter).BlockState == EnumBlockState.Blocked;
                    if (b)
                    {
                        _log.Error("Unexpected Ethernet blocking");
                    }
                }

                if (adapterHelper.CurrentConnStatus != AdapterConnectionHelper.AdapterCurrentStatus.DISCONNECTED
                    && adapterHelper.ConnectionState != ConnectionState.Disconnected)
                {
                    openMobileNetwork = null;
                    switch (adapterHelper.Adapter.DeviceInfo.Media)
                        {
                        // WiFi
                        case EnumMediaType.WiFi:
                            var mobileNetwork = new WiFiNetwork
                                {
                                    DeviceID = adapterHelper.Adapter.DeviceInfo.Id,
                                    ConnectionState = adapterHelper.ConnectionState,
                                    NetworkName = adapterHelper.NetworkName,
                                    MacAddress = (adapterHelper.Adapter as WifiAdapter).GetAccessPointMac(adapterHelper.NetworkName)
                                };
                            openMobileNetwork = new OpenMobileNetwork(mobileNetwork);
                            break;
                        // Ethernet
                        case EnumMediaType.Ethernet:
                            var ethernetNetwork = new EthernetNetwork
                                {   
                                    DeviceID = adapterHelper.Adapter.DeviceInfo.Id, 
                                    ConnectionState = adapterHelper.ConnectionState, 
                                    NetworkName = adapterHelper.NetworkName, 
                                    IsRestrictedNetwork = adapterHelper.IsSecureEthernet,
                                    DNSSuffix = (adapterHelper.Adapter as ENetAdapter).AdapterAddressProperties.Domain
                                };
                            openMobileNetwork = new OpenMobileNetwork(ethernetNetwork);
                            break;

                        // Mobile Broadband
                        case EnumMediaType.MobileData:
                            var mobileBroadbandNetwork = new MBNetwork { DeviceID = adapterHelper.Adapter.DeviceInfo.Id, ConnectionState = adapterHelper.ConnectionState, NetworkName = adapterHelper.NetworkName };
                            openMobileNetwork = new OpenMobileNetwork(mobileBroadbandNetwork);
                            break;

                        // DSL network
                        case EnumMediaType.DSL:
                            var dslNetwork = new DSLNetwork { DeviceID = adapterHelper.Adapter.DeviceInfo.Id, ConnectionState = adapterHelper.ConnectionState, NetworkName = adapterHelper.NetworkName };
                            openMobileNetwork = new OpenMobileNetwork(dslNetwork);
                            break;
                    }
                    networkList.Add(openMobileNetwork);
                }
            }

            return networkList;
        }

        /// <summary>
        /// Returns null when the snapshot is empty, but an empty list when adapters exist and none
        /// has the requested media, so callers need to handle both results.
        /// </summary>
        private List<AdapterConnectionHelper> GetAdapterConnectionHelper(EnumMediaType media)
        {
            if (_adapters.Length != 0)
            {
                return _adapters.Where(o => o.Adapter.DeviceInfo.Media == media).ToList();
            }

            return null;
        }

        /// <summary>
        /// Registers thirteen dispatcher handlers; Terminate unregisters the same thirteen.
        /// </summary>
        private void RegisterForEvents()
        {
            /*------------------------------------------------------------------
             * Events from various Adapters (Wired, Wireless, Cellular)
             *------------------------------------------------------------------*/
            MobilityEngineEventDispatcher.RegisterEvent(new HandleMediaManagerEventDelegate(OnMSMediaManagerEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new HandleClientToEngineGenericEvent(ProcessClientToEngineEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new HandleConnStatusReportEventDelegate(ProcessStatusReportEvents));
            MobilityEngineEventDispatcher.RegisterEvent(new HandleEnetDeviceArrivedDelegate(ProcessEnetDeviceArrived));
            MobilityEngineEventDispatcher.RegisterEvent(new HandleUsageEventDelegate(OnUsageStatisticsEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new HandleCostControlUsageEventDelegate(OnCostControlUsageEvent));
            
            /*------------------------------------------------------------------
             *  Events subscribed from EngineCore
             *-----------------------------------------------------------------*/
            MobilityEngineEventDispatcher.RegisterEvent(new HandleAutoConnectDelegate(OnAutoConnectRequestEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new HandleConnectionPolicyDelegate(OnConnectionPolicyEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new HandleConnectionStateRequestDelegate(OnConnectionStateRequest));
            MobilityEngineEventDispatcher.RegisterEvent(new HandleNetworkRemovedDelegate(OnNetworkRemovedEvent));

            /*------------------------------------------------------------------
             *  Events subscribed from Profiler/Miscs
             *-----------------------------------------------------------------*/
            MobilityEngineEventDispatcher.RegisterEvent(new HandleMiscRequestEventDelegate(ProcessMiscRequestEvents));
            MobilityEngineEventDispatcher.RegisterEvent(new HandleConnectionProfilerEventDelegate(OnConnectionProfilerEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new HandleAutoConnectionQualityDelegate(OnAutoConnectionProfilerEvent));
        }

        /// <summary>
        /// Find the connected media instance which could be from multiple physical adapter.
        /// NOTE: Pointer to internal element is returned, caller thread must take lock
        /// </summary>
        /// <param name="connected_adapterId">ID of connected adapter</param>
        /// <returns> true if found valid adapter otherwise false</returns>
        private bool DoesConnectedAdapterExist(out AdapterId connected_adapterId)
        {
            connected_adapterId = null;
            bool connExist = false;

            // This check relies on the order of AdapterCurrentStatus: any status declared after
            // LINKEDUP counts as connected. The first such adapter in snapshot order supplies the
            // id.
            AdapterConnectionHelper connAdapter = _adapters.FirstOrDefault(o => o.CurrentConnStatus > AdapterConnectionHelper.AdapterCurrentStatus.LINKEDUP);
            if (!(connExist = (connAdapter != null)))
                return false; // NOT FOUND

            connected_adapterId = connAdapter.Adapter.DeviceInfo.Id;
            return true;// means Ok: Connection Found

        }

        //
        // Return true if any adapter in a middle of connection process, 
        // in another words connected or linkedup already 
        //
        private bool DoesLinkedAdapterExist()
        {
            // Any status other than DISCONNECTED counts, including UNKNOWN and the connecting and
            // waiting states.
            return _adapters.Any(o => o.CurrentConnStatus != AdapterConnectionHelper.AdapterCurrentStatus.DISCONNECTED);
        }

        /// <summary>
        /// Find the first (one is enough) adapter which is in a middle of connection process
        /// true: found one, waiting_guid is pointer to the internal adapter
        ///          so, caller should lock it if changes
        ///          to the member of adapter.
        /// false: no waiting adapters
        /// </summary>
        private bool FindWaitingAdapter(out AdapterId waiting_guid)
        {
            waiting_guid = null;

            // The first adapter in snapshot order that is in one of the listed waiting or
            // linked-up states is chosen. CONNECTED is not in the list, so a fully connected
            // adapter never counts as waiting.
            AdapterConnectionHelper waitingAdapter = _adapters.FirstOrDefault(o =>
            {
                bool isInDesiredState = false;
                switch (o.CurrentConnStatus)
                {
                    case AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_PROFILE:
                    case AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_KEY:
                    case AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_USER_CONSENT:
                    case AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_USER_INPUT:
                    case AdapterConnectionHelper.AdapterCurrentStatus.LINKEDUP:
                    case AdapterConnectionHelper.AdapterCurrentStatus.EXTERNAL_LINKEDUP_WAITING_CREDS:
                        isInDesiredState = true;
                        break;
                }

                return isInDesiredState;
            });

            if (waitingAdapter != null)
            {
                waiting_guid = waitingAdapter.Adapter.DeviceInfo.Id;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Caller thread must take lock if multiple thread uses it runtime.
        /// </summary>
        /// <param name="adapter_id">Adapter ID</param>
        /// <returns>Pointer to object or null if error</returns>
        public AdapterConnectionHelper GetAdapterConnectionHelper(AdapterId adapter_id)
        {
            // The lookup runs under the collection lock. A missing id logs an error, and the
            // method returns whatever TryGetValue left in the out value.
            Logic.Assert(adapter_id != null,"Adapter ID is  empty");
            AdapterConnectionHelper _connHelper;
            lock (_adapterCollection)
            {
                if (!_adapterCollection.TryGetValue(adapter_id, out _connHelper))
                {
                    _log.Error("Adapter ID {0} not found in the _adapterCollection", adapter_id);
                }
            }
            return _connHelper;
        }

        public bool AllAdaptersAreReady()
        {
            // All returns true for an empty snapshot, so with no adapters this reports ready. A
            // single adapter still in UNKNOWN makes it false.
            return _adapters.All(o => o.CurrentConnStatus != AdapterConnectionHelper.AdapterCurrentStatus.UNKNOWN);
        }

        private AdapterConnectionHelper GetPendingAdapterConnHelper()
        {
            // Returns the first adapter in snapshot order that has a pending connection, or null
            // when none does.
            return _adapters.FirstOrDefault(o => o.PendingConnectionExist);
        }

        private AdapterConnectionHelper GetBlockedAdapterConnHelper()
        {
            // Only Ethernet adapters are checked, and the first blocked one is returned; that
            // adapter is cast to ENetAdapter to read its BlockState.
            return _adapters.FirstOrDefault(o => o.Adapter.DeviceInfo.Media == EnumMediaType.Ethernet && (o.Adapter as ENetAdapter).BlockState == EnumBlockState.Blocked);
        }

        /// <summary>
        /// Runs an unforced AmIOn check on the given LAN device with empty venue id and name. It
        /// returns only the pass/fail result and discards the reason, next-test and venue-type
        /// outputs.
        /// </summary>
        private bool IsConnectionEstablished(LANDeviceInfo deviceInfo)
        {
            string venueID = string.Empty;
            string venueName = string.Empty;
            bool forceAmIOnCheck = false;

            var inputParam = new AmIOnInputParams(forceAmIOnCheck, deviceInfo.Media, deviceInfo.NetworkInterface, venueID, venueName, false, false, false);
            var amIOnHelper = new AmIOn.AmIOnHelper(inputParam);
            string amIOnReason, nextTest, venueType;
            var isConnectionEstablished = amIOnHelper.TestAmIOn(out amIOnReason, out nextTest, out venueType, false);
            return isConnectionEstablished;
        }

        public bool IsInternetAvailable(bool useAmIOn)
        {
            // The short-circuit means the AmIOn helper is consulted only when no adapter has
            // CONNECTED status.
            return _adapters.Any(o => o.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.CONNECTED)
                || new AmIOn.AmIOnHelper().IsInternetAvailable(useAmIOn);
        }

        private int GetConnectedAdapterCount()
        {
            // Counts only adapters whose status is exactly CONNECTED. Unlike
            // DoesConnectedAdapterExist, it does not count other statuses declared after LINKEDUP.
            return _adapters.Where(o => o.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.CONNECTED).Count();
        }
    }
}
