/*
 * Keeps one store of detected networks across WiFi, Ethernet, mobile data and DSL, fed by adapter
 * events from the engine dispatcher, and publishes copies of it. Each scan event goes through
 * UpdateNetworkStore. That method removes stored networks of that media that are no longer
 * reported, updates matched networks in place, adds new ones, and then dispatches
 * NetworksAvailableEvent. Connection events update the matching network's state, its allowed
 * actions and its connection-sharing state, and each one ends in a UIAdapter report. The sharing
 * flags and the pending reprobe network are state shared across handlers. Initialize must run
 * before any events arrive because it calls RegisterEvents, and Stop unregisters them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.NetworkStructs;
using sydeTix.ConfigMgr;
using sydeTix.EPcmdHelper;
using sydeTix.galroLor;

namespace sydeTix.NetworkServices
{
    /// <summary>
    /// Implementation Class
    /// </summary>
    public class NetworkService : MobilityEngineTask, INetworkReporter, INetworkService
    {
        //Delegates
        private delegate void WiFiNetworksDelegate(WiFiNetworksEvent evt);
        /// <summary>
        /// Each delegate wraps one private handler. RegisterEvents and UnRegisterEvents build
        /// matching instances, and each delegate's parameter type is the event type its handler
        /// receives.
        /// </summary>
        private delegate void ENetNetworksDelegate(EthernetNetworksEvent evt);
        private delegate void MBNetworksDelegate(MBNetworksEvent evt);
        private delegate void DSLNetworksDelegate(DSLNetworksEvent evt);
        private delegate void MediaHandlerDeviceEventDelegate(MSMediaManagerEvent evt);
        private delegate void PreferredAdapterDelegate(PreferredAdapterSelectedEvent evt);
        private delegate void SpecialNetworksHandlingDelegate(TransformedNetworksEvent evt);
        private delegate void NetworkAssessedDelegate(NetworkAssessedEvent evt);
        private delegate void NetworksForAutoConnectDelegate(RequestForNetworksToAutoConnect evt);
        private delegate void AvailableNetworksDelegate(AvailableNetworksEvent evt);
        private delegate void ConnectionEventDelegate(ConnectionEvent evt);

        /// <summary>
        /// The single shared instance, created when the type is first used. Both Instance and
        /// NetworkReporter return this object.
        /// </summary>
        private static readonly NetworkService _instance = new NetworkService("NetworkService");

        private readonly IAppLog _log = new AppLog("NtwkSrv: ", true);
        
        /// <summary>
        /// The authoritative list of networks. Every handler changes entries in it directly, while
        /// outside readers receive the result of GetCopy or a clone.
        /// </summary>
        private readonly NetworkCollection _networkStore = new NetworkCollection();
        /// <summary>
        /// Tracks which media have been scanned or selected and whether the supported media have
        /// started. It is passed with every UIAdapter.ReportNetworks call.
        /// </summary>
        private readonly NetworkScanList _scanList = new NetworkScanList();

        //Media list that our implementation has to get a message from
        private readonly List<EnumMediaType> _mediaListSupported = new List<EnumMediaType>();

        //stores the network detected by an NSInvoker request
        private object _reprobeLock = new object();
        /// <summary>
        /// Set by ReprobeNetwork and cleared by RemoveNetworkToReprobe. Both access it under
        /// _reprobeLock because requests and reads can come from different callers.
        /// </summary>
        private OpenMobileNetwork _networkToReprobe = null;

        /// <summary>
        /// The last value written to the detectedDirectoryNetwork bus variable.
        /// SetDirectoryNetworkDetectedVariable writes only when this changes, and because it starts
        /// false the bus stays unwritten until a directory network first appears.
        /// </summary>
        private bool _prevDirNetworkDetected = false;
        /// <summary>
        /// Set by ConnSharingStatusEvent handling in UpdateConnectionStatus and read by
        /// SetConnectionSharingState to decide the Ethernet and mobile-data sharing state. Stop
        /// resets both flags to false.
        /// </summary>
        private bool _connectionSharedOnEnet = false;
        private bool _connectionSharedOnMB = false;

        private const int SLEEP_INTERVAL = 50000;

        #region Constructors

        public NetworkService(string taskName)
            : base(taskName)
        {
            // Hands the fixed SLEEP_INTERVAL to the inherited task timing.
            SleepInterval = SLEEP_INTERVAL;
        }

        #endregion Constructors

        #region ITask API
        /// <summary>
        /// Instance of this service
        /// </summary>
        public static INetworkService Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Network Reporter Instance
        /// </summary>
        public static INetworkReporter NetworkReporter
        { get { return _instance; } }
        
        /// <summary>
        /// Return the list of Networks
        /// </summary>
        /// <returns></returns>
        public List<OpenMobileNetwork> GetAllNetworks()
        {
            // A pending reprobe request is applied first, so the returned copy already lacks that
            // network.
            RemoveNetworkToReprobe();
            return _networkStore.GetCopy();
        }

        /// <summary>
        /// Get a network item
        /// </summary>
        /// <param name="networkName"></param>
        /// <param name="mediaType"></param>
        /// <returns></returns>
        public OpenMobileNetwork GetNetwork(String networkName, EnumMediaType mediaType)
        {
            OpenMobileNetwork omn = null;
            // Matches on both name and media type, and the first match wins. The result is a clone
            // of the stored entry, or null when nothing matches.
            OpenMobileNetwork storedNetwork = _networkStore.Find(o => o.NetworkName == networkName && o.MediaType == mediaType);
            if (storedNetwork != null)
            {
                omn = (OpenMobileNetwork)storedNetwork.Clone();
            }
            return omn;
        } 
     
        /// <summary>
        /// Inform NS to reprobe the specified network
        /// </summary>
        /// <param name="omn">The network to reprobe</param>
        public void ReprobeNetwork(OpenMobileNetwork omn)
        {
            lock (_reprobeLock)
            {
                // Only records the request; a second call before it is consumed replaces the
                // first. The network leaves the store the next time GetAllNetworks,
                // SendAvailableNetworks or DispatchAvailableNetworksEvent calls
                // RemoveNetworkToReprobe. A later scan then adds it back as a new network.
                _networkToReprobe = omn;
            }
        }       

        /// <summary>
        /// Start
        /// </summary>
        public override void Start()
        {
            base.Start();
            _log.Info("Started");
        }

        /// <summary>
        /// Initialize
        /// </summary>
        public override void Initialize()
        {
            // All three collections are reset, so a re-initialised service starts with an empty
            // store and scan list.
            _networkStore.Clear();
            _scanList.Clear();
            _mediaListSupported.Clear();

            //Fetch the list of supported media types from MSMediaManager, which is
            //dynamically prepared as per the supported adapters based on config and platform
            List<EnumMediaType> mediaTypesSupported =
                MSMediaManager.GetInstance.GetMediaTypesToBeInitialized();
            // With no list from the media manager, the scan list is marked as
            // supported-media-started at once. Otherwise HandleMSMediaManagerEvent marks it after
            // every listed media has reported started.
            if (mediaTypesSupported != null)
            {
                _mediaListSupported.AddRange(mediaTypesSupported);
                // Virtual is dropped from the countdown, so reaching zero does not wait for a
                // Virtual started event.
                _mediaListSupported.Remove(EnumMediaType.Virtual);

                //Log enabled media types supported on this machine
                foreach (EnumMediaType mt in _mediaListSupported)
                {
                    _log.Verbose("Supported Media : {0}", mt);
                }
            }
            else
            {
                _scanList.SetSupportedMediaStarted();
            }

            //Register Network Events
            RegisterEvents();
            _log.Info("Initialized");
        }

        /// <summary>
        /// Terminate.
        /// </summary>
        public override void Terminate()
        {
            // Clears state but leaves event registrations in place; Stop is what unregisters them.
            _networkStore.Clear();
            _scanList.Clear();
            _mediaListSupported.Clear();
            base.Terminate();
            _log.Info("Terminated.");
        }

        /// <summary>
        /// Continue
        /// </summary>
        public override void Continue()
        {
            // Each Continue first publishes the current store as a NetworksAvailableEvent, then
            // runs the base task step.
            DispatchNetworksByInterval();
            base.Continue();
        }
        #endregion ITask API

        #region PUBLIC

        /// <summary>
        /// Stop and uninitialize.
        /// </summary>
        public void Stop(bool isStoppingService)
        {
            // Reset variables to ensure correct state when re-starting Engine
            _connectionSharedOnEnet = false;
            _connectionSharedOnMB = false;
            // Unregisters before stopping the task, so no handler runs against the state that Stop
            // just reset.
            UnRegisterEvents();
            //Stop this task.
            Stop();
            _log.Info("Un-initialized.");
        }

        #endregion PUBLIC

        #region PRIVATE

        /// <summary>
        /// Register interested events.
        /// </summary>
        private void RegisterEvents()
        {
            _log.Info("Registering Network events .... ");
            // Eleven dispatcher handlers and one ConfigManager callback are registered here.
            // UnRegisterEvents removes the same set.
            MobilityEngineEventDispatcher.RegisterEvent(new WiFiNetworksDelegate(HandleWiFiNetworks));
            MobilityEngineEventDispatcher.RegisterEvent(new ENetNetworksDelegate(HandleEthernetNetwork));
            MobilityEngineEventDispatcher.RegisterEvent(new MBNetworksDelegate(HandleMBNetwork));
            MobilityEngineEventDispatcher.RegisterEvent(new DSLNetworksDelegate(HandleDSLNetwork));
            MobilityEngineEventDispatcher.RegisterEvent(new ConnectionEventDelegate(HandleConnectionEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new AvailableNetworksDelegate(SendAvailableNetworks));
            MobilityEngineEventDispatcher.RegisterEvent(new SpecialNetworksHandlingDelegate(HandleTransformedNetworks));
            MobilityEngineEventDispatcher.RegisterEvent(new NetworksForAutoConnectDelegate(HandleNetworksForAutoConnectRequest));
            MobilityEngineEventDispatcher.RegisterEvent(new MediaHandlerDeviceEventDelegate(HandleMSMediaManagerEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new PreferredAdapterDelegate(HandlePreferredAdapterEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new NetworkAssessedDelegate(HandleNetworkAssessedEvent));
            ConfigManager.ConfigManagerInstance.SubcribeClientUpdateProgressEvent(OnClientUpdateEvent);
        }

        /// <summary>
        /// Unregister all events .
        /// </summary>
        private void UnRegisterEvents()
        {
            _log.Info("Un-registering Network events ... ");
            // New delegate instances are built for removal. .NET delegates over the same method
            // and target compare equal, so they match the instances registered earlier.
            MobilityEngineEventDispatcher.UnregisterEvent(new PreferredAdapterDelegate(HandlePreferredAdapterEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new MediaHandlerDeviceEventDelegate(HandleMSMediaManagerEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new SpecialNetworksHandlingDelegate(HandleTransformedNetworks));
            MobilityEngineEventDispatcher.UnregisterEvent(new AvailableNetworksDelegate(SendAvailableNetworks));
            MobilityEngineEventDispatcher.UnregisterEvent(new ConnectionEventDelegate(HandleConnectionEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new DSLNetworksDelegate(HandleDSLNetwork));
            MobilityEngineEventDispatcher.UnregisterEvent(new MBNetworksDelegate(HandleMBNetwork));
            MobilityEngineEventDispatcher.UnregisterEvent(new ENetNetworksDelegate(HandleEthernetNetwork));
            MobilityEngineEventDispatcher.UnregisterEvent(new WiFiNetworksDelegate(HandleWiFiNetworks));
            MobilityEngineEventDispatcher.UnregisterEvent(new NetworkAssessedDelegate(HandleNetworkAssessedEvent));
            ConfigManager.ConfigManagerInstance.UnSubcribeClientUpdateProgressEvent(OnClientUpdateEvent);
        }

        #endregion PRIVATE
        
        #region Event Handlers
        /// <summary>
        /// Handle WiFiNetworks.
        /// </summary>
        /// <param name="evt">Networks.</param>
        private void HandleWiFiNetworks(WiFiNetworksEvent evt)
        {
            // The logged count is 0 when the event carries no list.
            _log.Verbose("WiFi Networks : {0} ", (evt.OpenMobileNetworks != null) ? evt.OpenMobileNetworks.Count : 0);
            // WiFi updates the store on every event with no difference check, unlike the Ethernet
            // and DSL handlers.
            _scanList.SetScanned(EnumMediaType.WiFi, true);
            UpdateNetworkStore(EnumMediaType.WiFi, evt.OpenMobileNetworks);
        }

        /// <summary>
        /// HandleEthernetNetwork
        /// </summary>
        /// <param name="evt">eth net</param>
        private void HandleEthernetNetwork(EthernetNetworksEvent evt)
        {
            _log.Verbose("ENet Networks : {0} ", (evt.OpenMobileNetworks != null) ? evt.OpenMobileNetworks.Count : 0);

            _scanList.SetScanned(EnumMediaType.Ethernet, true);

            // Compares names only. When the Ethernet names are unchanged, the store is left as it
            // is and no NetworksAvailableEvent is dispatched from this path.
            bool isDifferent = _networkStore.IsDifferent(NetworkComparer.NetworkName, evt.OpenMobileNetworks, EnumMediaType.Ethernet);

            if (isDifferent)
            {
                // If Ethernet Networks differ, update Network store and dispatch UI Adapter event
                // and generate NetworksAvailable event
                _log.Info("Ethernet Networks differ so updating ...");
                UpdateNetworkStore(EnumMediaType.Ethernet, evt.OpenMobileNetworks);
            }
        }

        /// <summary>
        /// HandleMB
        /// </summary>
        /// <param name="evt">MB Net</param>
        private void HandleMBNetwork(MBNetworksEvent evt)
        {
            _log.Verbose("MB Networks : {0} ", (evt.OpenMobileNetworks != null) ? evt.OpenMobileNetworks.Count : 0);

            _scanList.SetScanned(EnumMediaType.MobileData, true);

            UpdateNetworkStore(EnumMediaType.MobileData, evt.OpenMobileNetworks);
        }

        /// <summary>
        /// Handle DSL Network
        /// </summary>
        /// <param name="evt">DSLNetwork</param>
        private void HandleDSLNetwork(DSLNetworksEvent evt)
        {
            _log.Verbose("DSL Networks : {0} ", (evt.OpenMobileNetworks != null) ? evt.OpenMobileNetworks.Count : 0);

            // DSL networks are stored for DSL events; the store is updated when either the
            // names or the DirAuthFormat values differ, and the second comparison runs only when
            // names match.
            bool isDifferent = _networkStore.IsDifferent(NetworkComparer.NetworkName, evt.OpenMobileNetworks, EnumMediaType.DSL);
            
            // DSL events never mark DSL as scanned in _scanList, unlike the WiFi, Ethernet and
            // mobile-data handlers.
            if (isDifferent || _networkStore.IsDifferent(NetworkComparer.DirAuthFormat, evt.OpenMobileNetworks, EnumMediaType.DSL))
            {
                _log.Info("DSL Networks differ so updating ...");
                UpdateNetworkStore(EnumMediaType.DSL, evt.OpenMobileNetworks);
            }
        }

        private void HandleConnectionEvent(ConnectionEvent evt)
        {
            // Every ConnectionEvent subtype arrives through this single registration, and
            // UpdateConnectionStatus tells them apart.
            UpdateConnectionStatus(evt);
        }

        /// <summary>
        /// Handle MSMediaManager Event
        /// </summary>
        /// <param name="evt">MSMediaManagerEvent</param>
        private void HandleMSMediaManagerEvent(MSMediaManagerEvent evt)
        {
            if (evt is MSMediaHandlerDeviceEvent)
            {
                MSMediaHandlerDeviceEvent medEvt = evt as MSMediaHandlerDeviceEvent;
                DeviceEventArg devEvt = medEvt.DeviceEvent;

                _log.Verbose("Device Event: Media -> {0} EventType -> {1}", medEvt.Media, devEvt.DeviceEvent);

                // Only DeviceDisabled changes anything: that media is removed from the scan list.
                // Other device events are just logged.
                if (devEvt.DeviceEvent == EnumDeviceEvent.DeviceDisabled)
                {
                    _scanList.Remove(medEvt.Media);
                }
            }
            else if (evt is MSMediaHandlerStartedEvent)
            {
                if (_mediaListSupported != null)
                {
                    MSMediaHandlerStartedEvent medStartedEvent = evt as MSMediaHandlerStartedEvent;
                    // This counts down the media still expected to start. With {WiFi, Ethernet},
                    // the WiFi started event leaves a count of 1 and the Ethernet one leaves 0,
                    // which marks the scan list as started. A repeated or unlisted media gives
                    // removed = false, and any started event that finds the list empty calls
                    // SetSupportedMediaStarted again.
                    bool removed = _mediaListSupported.Remove(medStartedEvent.Media);

                    _log.Verbose("Media Started : {0} is removed = {1}", medStartedEvent.Media, removed);

                    if (_mediaListSupported.Count == 0)
                    {
                        _log.Verbose("Setting SupportedMediastarted = true");
                        _scanList.SetSupportedMediaStarted();
                    }
                }
            }
        }

        /// <summary>
        /// Handle PreferredAdapterSelected
        /// </summary>
        /// <param name="evt">PreferredAdapterSelectedEvent</param>
        private void HandlePreferredAdapterEvent(PreferredAdapterSelectedEvent evt)
        {
            // Ignore MB and MagicSim adapters  as we donot support these medias
            switch(evt.MediaType)
            {
                // DSL and MobileData selections change nothing; any other media is added
                // to the scan list and triggers a NetworksAvailableEvent.
                case EnumMediaType.DSL:
                case EnumMediaType.MobileData:
                    break;
                default:
                    _log.Verbose("Device Event: Adapter selected event : {0}", evt.MediaType);

                    // The selected media is added to the scan list before the dispatch, so the
                    // published state includes it.
                    _scanList.Add(evt.MediaType);

                    //As per storyboard we must dispatch networksAvailableEvent to start connection with the best found
                    //network
                    DispatchAvailableNetworksEvent();

                    break;
            }
        }
        #endregion EventHandlers
        
        /// <summary>
        /// Removes all networks which were not found when we did scan in network service
        /// </summary>
        /// <param name="mediaType"></param>
        /// <param name="newNetworks">Detected networks</param>
        private void RemoveNotFoundNetworks(EnumMediaType mediaType, List<OpenMobileNetwork> newNetworks)
        {
            if (newNetworks == null ||
                newNetworks.Count == 0)
            {
                // An empty or missing list clears every stored network of this media, and this
                // branch sends no NetworkRemovedEvent.
                _networkStore.RemoveAll(o => o.MediaType == mediaType);
            }
            else
            {
                //Except will only remove those items that belong to the supplied mediatype in stored networks
                OpenMobileNetwork[] notFoundNetworks =
                 _networkStore.Where(o => o.MediaType == mediaType)
                    .Except(newNetworks,
                            new DynamicEqualityComparer<OpenMobileNetwork>(o => o.NetworkName))
                  .ToArray();

                // Except compares by NetworkName only and returns distinct names. If WiFi {A, B}
                // is stored and {B, C} arrives, only A ends up here, and A is removed and
                // announced.
                foreach (OpenMobileNetwork network in notFoundNetworks)
                {
                    // Each removed network is announced by its unique id so other components can
                    // drop it too.
                    _networkStore.Remove(network);

                    //Handle Network Removed Event , Content Manager handles this.
                    SendNetworkRemovedEvent(network.GetUniqueNetworkId());
                }
            }
        }

        /// <summary>
        /// Reconciles one media's scan with the store in three steps: drop missing networks, update
        /// or add reported ones, then dispatch. Callers set the scan list before calling.
        /// </summary>
        private void UpdateNetworkStore(EnumMediaType mediaType, List<OpenMobileNetwork> networks)
        {
            //First remove all networks which are not found this time
            RemoveNotFoundNetworks(mediaType, networks);

            if (networks != null)
            {
                for (int index = 0; index < networks.Count; index++)
                {
                    OpenMobileNetwork newNetwork = networks[index];

                    // Matches by Key across all media, whereas removal above matched by name
                    // within one media.
                    OpenMobileNetwork existingNetwork = _networkStore.Find(om => om.Key == newNetwork.Key);

                    if (existingNetwork != null)
                    {
                        //Since existing network update the requisite values.                        
                        //If transformed property (or other personality settings) changes for existing networks
                        //we update these accordingly
                        switch(existingNetwork.MediaType)
                        {
                            case EnumMediaType.WiFi:
                                // Both Network objects are cast to WiFiNetwork because the stored
                                // entry's media type is WiFi.
                                WiFiNetwork net = (WiFiNetwork)newNetwork.Network;
                                WiFiNetwork exNet = (WiFiNetwork)existingNetwork.Network;
                                exNet.SignalStrength = net.SignalStrength;
                                // A MAC address is only filled in when the stored one is empty,
                                // and a zero frequency in the new scan keeps the stored frequency.
                                if (String.IsNullOrEmpty(exNet.MacAddress) && !String.IsNullOrEmpty(net.MacAddress))
                                {
                                    exNet.MacAddress = net.MacAddress;
                                }
                                if (net.Frequency != Convert.ToUInt32(0))
                                {
                                    exNet.Frequency = net.Frequency;
                                }

                                // The remaining WiFi fields, including the directory fields, are
                                // always overwritten by the new scan's values.
                                existingNetwork.NetworkProvider = newNetwork.NetworkProvider;
                                existingNetwork.OCN = newNetwork.OCN;
                                existingNetwork.SignalStrengthBars = newNetwork.SignalStrengthBars;
                                existingNetwork.SignalStrengthScore = newNetwork.SignalStrengthScore;
                                existingNetwork.SortPriorityScore = newNetwork.SortPriorityScore;
                                existingNetwork.DirAccount = newNetwork.DirAccount;
                                existingNetwork.DirAuthFormat = newNetwork.DirAuthFormat;
                                existingNetwork.DirAuthMethod = newNetwork.DirAuthMethod;
                                existingNetwork.DirBroadcast = newNetwork.DirBroadcast;
                                existingNetwork.DirIcon = newNetwork.DirIcon;
                                existingNetwork.DiriSEELEnabled = newNetwork.DiriSEELEnabled;
                                existingNetwork.DirKeyIndex = newNetwork.DirKeyIndex;
                                existingNetwork.DirKeyValue = newNetwork.DirKeyValue;
                                existingNetwork.DirNetworkID = newNetwork.DirNetworkID;
                                existingNetwork.DirPrefix = newNetwork.DirPrefix;
                                existingNetwork.DirPriority = newNetwork.DirPriority;
                                existingNetwork.DirSecurity = newNetwork.DirSecurity;
                                existingNetwork.DirStatus = newNetwork.DirStatus;
                                existingNetwork.DirSuffix = newNetwork.DirSuffix;
                                existingNetwork.DirUseUsidInAuthString = newNetwork.DirUseUsidInAuthString;
                                existingNetwork.DirID = newNetwork.DirID;
                                existingNetwork.DirINPR = newNetwork.DirINPR;
                                break;

                            case EnumMediaType.MobileData:
                                {
                                    // Mobile data takes every radio measurement, roaming status
                                    // and network number from the new scan.
                                    MBNetwork mbNet = (MBNetwork)newNetwork.Network;
                                    MBNetwork existingMbNet = (MBNetwork)existingNetwork.Network;
                                    existingMbNet.BearerType = mbNet.BearerType;
                                    existingMbNet.SignalStrength = mbNet.SignalStrength;
                                    existingNetwork.SignalStrengthBars = newNetwork.SignalStrengthBars;
                                    existingMbNet.RSSI = mbNet.RSSI;
                                    existingMbNet.RSCP = mbNet.RSCP;
                                    existingMbNet.FriendlyNetworkType = mbNet.FriendlyNetworkType;
                                    existingMbNet.EcIO = mbNet.EcIO;
                                    existingMbNet.RSRP = mbNet.RSRP;
                                    existingMbNet.RSRQ = mbNet.RSRQ;
                                    existingNetwork.SortPriorityScore = newNetwork.SortPriorityScore;
                                    existingMbNet.NetworkNumber = mbNet.NetworkNumber;
                                    existingMbNet.RoamingStatus = mbNet.RoamingStatus;
                                }
                                break;

                            case EnumMediaType.DSL:
                                // For DSL only the auth format is refreshed, which matches the
                                // DirAuthFormat comparison in HandleDSLNetwork.
                                existingNetwork.DirAuthFormat = newNetwork.DirAuthFormat;
                                break;

                            case EnumMediaType.Ethernet:
                                // Ethernet has no media-specific fields to copy, so only the
                                // common properties below apply.
                                break;
                        }//end inner switch

                        //Update Common Personality Properties since they could have changed anytime from AM
                        existingNetwork.ShowAsDisabled = newNetwork.ShowAsDisabled;
                        // These common properties are copied for every media type, after the
                        // media-specific branch.
                        existingNetwork.EnableNetwork = newNetwork.EnableNetwork;
                        existingNetwork.AllowConnect = newNetwork.AllowConnect;
                        existingNetwork.AllowAutoConnect = newNetwork.AllowAutoConnect;
                        existingNetwork.DisplayName = newNetwork.DisplayName;
                        existingNetwork.IsHidden = newNetwork.IsHidden;
                        existingNetwork.IsTransformed = newNetwork.IsTransformed;
                        existingNetwork.SortPriorityScore = newNetwork.SortPriorityScore;
                        existingNetwork.DirLocalContentURL = newNetwork.DirLocalContentURL;
                        existingNetwork.IgnoreAmIOn = newNetwork.IgnoreAmIOn;
                        existingNetwork.HomeNetwork = newNetwork.HomeNetwork;
                        existingNetwork.AllowVPNAutoConnect = newNetwork.AllowVPNAutoConnect;
                        existingNetwork.PhoneOrMifiNetwork = newNetwork.PhoneOrMifiNetwork;
                        existingNetwork._matchingNetworks = newNetwork._matchingNetworks;
                    }
                    else
                    {
                        //else add to store as new network
                        SetNetworkOverrideProperties(newNetwork);
                        // The event's own object is stored. Override properties are applied first,
                        // so the added network already carries AllowConnectWithoutLogin.
                        _networkStore.Add(newNetwork);

                        // Request Connection State
                        RequestConnectionState(newNetwork.GetUniqueNetworkId());
                    }
                }//end for
            }

            // Dispatched on every call, even when nothing changed or the list was null.
            DispatchAvailableNetworksEvent();
        }

        /// <summary>
        /// Configures network properties based on override settings
        /// </summary>
        /// <param name="omNetwork"></param>
        private void SetNetworkOverrideProperties(OpenMobileNetwork omNetwork)
        {
            if(omNetwork != null && (!String.IsNullOrEmpty(omNetwork.DirAuthMethod)))
            {
                // The assignment inside the condition sets AllowConnectWithoutLogin to the
                // provisioned check's result; the log line runs only when that result is true.
                if (omNetwork.AllowConnectWithoutLogin = IsProvisionedNetwork(omNetwork))
                {
                    _log.Info("AllowConnectionWithoutLogin = {0} for Network = {1}", omNetwork.AllowConnectWithoutLogin, omNetwork.NetworkName);
                }
            }
        }

        /// <summary>
        /// Request the connection state.
        /// </summary>
        /// <param name="networkId">UniqueNetworkId.</param>
        private void RequestConnectionState(UniqueNetworkId networkId)
        {
            // A state request goes out only for newly added networks, so their connection state is
            // filled in by later ConnectionEvents.
            MobilityEngineEventDispatcher.DispatchEvent(new ConnectionStateRequestEvent(networkId));
        }

        /// <summary>
        /// Dispatch NetworkRemovedEvent.
        /// </summary>
        /// <param name="networkId">UniqueNetworkId.</param>
        private void SendNetworkRemovedEvent(UniqueNetworkId networkId)
        {
            // Consumers identify the removed network by unique id, since the object itself is
            // already gone from the store.
            MobilityEngineEventDispatcher.DispatchEvent(new NetworkRemovedEvent(networkId));
        }

        /// <summary>
        /// Resets ShareProperty based on other active connections
        /// </summary>
        private void RefreshConnectionSharingProperty()
        {
            //First find all other connected networks
            //For all connected non-WiFi networks we reset their sharing state to NotSharingButEnabled
            foreach(OpenMobileNetwork network in _networkStore.Where(o => o.MediaType != EnumMediaType.WiFi && o.Network.ConnectionState == ConnectionState.Connected))
            {
                // Every connected non-WiFi network, including the one that just reported, goes
                // back to NotShared. SetConnectionSharingState later recomputes sharing from the
                // flags.
                network.ShareConnectionState = EnumConnectionSharingState.NotShared;
            }
        }

        private void DisableSharingOnOtherConnectedNetworks(EnumMediaType sharedMedia)
        {
            // The media that is now shared is excluded, and every other connected non-WiFi network
            // is set to Disabled.
            foreach(OpenMobileNetwork network in _networkStore.Where(o => o.MediaType != EnumMediaType.WiFi && o.Network.ConnectionState == ConnectionState.Connected
             && o.MediaType != sharedMedia))
            {
                network.ShareConnectionState = EnumConnectionSharingState.Disabled;
            }

        }
        
        /// <summary>
        /// Set Connection Trigger Properties
        /// </summary>
        private void SetConnectionTriggerProperties(bool ethernetFound,
            bool wifiActive, bool wifiMNAATEnabled, ConnectionState activeWiFiConnState, bool mbActive, bool mbMNAATEnabled)
        {
            // Recomputes the enable, connect, disconnect and switch flags for every stored network
            // from the overall picture passed in.
            foreach (OpenMobileNetwork omn in _networkStore)
            {
                // Set EnableNetwork to false if
                // 1. isEthernetFound
                // 2. Not isEthernetFound and network.ShowAsDisabled == true
                omn.EnableNetwork = (!ethernetFound) ? !omn.ShowAsDisabled :
                    omn.MediaType == EnumMediaType.Ethernet ||
                    omn.MediaType == EnumMediaType.DSL ||
                    (omn.MNAATEnabled && !omn.ShowAsDisabled);

                // Set Allowed2Connect
                omn.Allowed2Connect = omn.EnableNetwork && IsAllowed2Connect(omn);

                // Set Allowed2Disconnect
                omn.Allowed2Disconnect = omn.EnableNetwork && IsAllowed2Disconnect(omn);

                // Set 
                // Case 0: if network is ConnectionState == Connected, Allowed2SwitchConnection = false 
                // Case 1: if wifi is connected as well as MNAATEnabled, visibility of all network should disappear
                // Case 2: if wifi is connected as well as MNAATDisabled, visibility of all the others except wifi network should disappear
                // Case 3: if mb is connected as well as MNAATEnabled, visibility of all network should disappear
                // Case 4: if mb is connected as well as MNAATDisabled, visibility of all the others except mb network should disappear

                if (omn.Network.ConnectionState == ConnectionState.Connected)
                {
                    // A connected network is never offered as a switch target, whatever the other
                    // media are doing.
                    omn.Allowed2SwitchConnection = false;
                }
                else if (wifiActive && (omn.MediaType == EnumMediaType.WiFi) && (activeWiFiConnState != ConnectionState.LinkConnecting) && (activeWiFiConnState != ConnectionState.LinkSensed) && (activeWiFiConnState != ConnectionState.AcquiringIP))
                {
                    // Any WiFi network not caught above is switchable while the active WiFi is
                    // past linking and IP acquisition, for example when it is Connected.
                    omn.Allowed2SwitchConnection = true;
                }
                else if (!wifiMNAATEnabled && (wifiActive) && (omn.MediaType != EnumMediaType.WiFi))
                {
                    // With the active WiFi not MNAAT-enabled, every non-connected non-WiFi network
                    // is switchable.
                    omn.Allowed2SwitchConnection = true;
                }
                else if (mbActive && !wifiActive && !omn.MNAATEnabled && (omn.MediaType == EnumMediaType.WiFi))
                {
                    // With mobile data active and no WiFi active, a WiFi network is switchable if
                    // the network itself is not MNAAT-enabled, or, in the next branch, if the
                    // active mobile network is not.
                    omn.Allowed2SwitchConnection = true;
                }
                else if (mbActive && !wifiActive && (omn.MediaType == EnumMediaType.WiFi) && (!mbMNAATEnabled))
                {
                    omn.Allowed2SwitchConnection = true;
                }
                else
                {
                    if(wifiActive && (omn.MediaType == EnumMediaType.WiFi) &&
                       ((activeWiFiConnState == ConnectionState.LinkConnecting) ||
                       (activeWiFiConnState == ConnectionState.LinkSensed)))
                    {
                        // A WiFi network cannot be switched to while the active WiFi is still
                        // linking or sensing the link.
                        omn.Allowed2SwitchConnection = false;
                    }
                    else
                    {
                        // Remaining cases depend on WiFi activity. If the active WiFi is
                        // AcquiringIP, a non-MNAAT network that is neither WiFi nor caught earlier
                        // gets true, and any network with no WiFi active gets false.
                        omn.Allowed2SwitchConnection = (wifiActive && !omn.MNAATEnabled);
                    }
                }
            }
        }

        /// <summary>
        /// Handle Network Assessed event.
        /// </summary>
        /// <param name="evt">NetworkAssessedEvent.</param>
        private void HandleNetworkAssessedEvent(NetworkAssessedEvent evt)
        {
            // Only the OCN value is taken from the event. An unknown network triggers no report.
            OpenMobileNetwork omn = _networkStore.Find(om => om.Key == evt.Network.Key);

            if (omn != null)
            {
                omn.OCN = evt.Network.OCN;
                UIAdapter.ReportNetworks(_networkStore.GetCopy(), _scanList);
            }
        }

        /// <summary>
        /// Handle netowrks that are discovered to be a hotspot 
        /// </summary>
        /// <param name="evt">Transformed network Event</param>
        private void HandleTransformedNetworks(TransformedNetworksEvent evt)
        {
            List<OpenMobileNetwork> transformedNetworks = null;

            if (evt != null && evt.TransformedNetworks != null)
            {
                // Only networks flagged IsTransformed are applied, and entries not already in the
                // store are ignored.
                transformedNetworks = evt.TransformedNetworks.FindAll(omn => omn.IsTransformed);
            }

            if (transformedNetworks != null)
            {
                //First change properties of all networks which have changed status to 
                //Transformed
                foreach (OpenMobileNetwork omn in transformedNetworks)
                {
                    UniqueNetworkId id = omn.GetUniqueNetworkId();

                    OpenMobileNetwork existingOmn = _networkStore.Find(omNtwk => omNtwk.GetUniqueNetworkId() == id);

                    if (existingOmn != null)
                    {
                        //Update Common Personality Properties since they could have changed
                        existingOmn.AllowAutoConnect = omn.AllowAutoConnect;
                        existingOmn.AllowConnect = omn.AllowConnect;
                        existingOmn.AnnotationItemList = omn.AnnotationItemList;
                        existingOmn.DisplayName = omn.DisplayName;
                        existingOmn.IsHidden = omn.IsHidden;
                        existingOmn.ShowAsDisabled = omn.ShowAsDisabled;
                        existingOmn.SortPriorityScore = omn.SortPriorityScore;
                        existingOmn.IgnoreAmIOn = omn.IgnoreAmIOn;
                        existingOmn.HomeNetwork = omn.HomeNetwork;
                        existingOmn.AllowVPNAutoConnect = omn.AllowVPNAutoConnect;
                        existingOmn.PhoneOrMifiNetwork = omn.PhoneOrMifiNetwork;
                        existingOmn.IsTransformed = omn.IsTransformed;
                    }
                }
            }

            // Re-show Network in SSIDList
            OpenMobileNetwork hiddenOmn = _networkStore.Find(o => o.IsHidden && 
                                                            (o.Network.ConnectionState != ConnectionState.Disconnected));
            if (hiddenOmn != null)
            {
                hiddenOmn.IsHidden = false;
                hiddenOmn.ShowAsDisabled = true;
            }

            // Trigger flags are recomputed before copying, so the UI report and NetworksReadyEvent
            // both carry the same updated snapshot.
            SetConnectionTriggerProperties();
            NetworkCollection networkCopyCollection = _networkStore.GetCopy();
            UIAdapter.ReportNetworks(networkCopyCollection, _scanList);

            MobilityEngineEventDispatcher.DispatchEvent(new NetworksReadyEvent(networkCopyCollection));
        }

        /// <summary>
        /// Sets connection trigger properties directly based on store.
        /// </summary>
        /// <returns></returns>
        private void SetConnectionTriggerProperties()
        {
            // The first non-disconnected WiFi and mobile-data networks count as the active ones.
            // When there is none, the related MNAAT flag is false and the WiFi state is
            // Disconnected.
            bool ethernetFound = _networkStore.Any(omn => omn.MediaType == EnumMediaType.Ethernet);
            OpenMobileNetwork wifi = _networkStore.Find(omn => (omn.MediaType == EnumMediaType.WiFi) &&
                                                           (omn.Network.ConnectionState != ConnectionState.Disconnected));
            OpenMobileNetwork mb = _networkStore.Find(omn => (omn.MediaType == EnumMediaType.MobileData) &&
                                                         (omn.Network.ConnectionState != ConnectionState.Disconnected));
            bool wifiActive = (wifi != null);
            bool wifiMNAATEnabled = wifi != null ? wifi.MNAATEnabled : false;
            ConnectionState activeWiFiConnState = wifi != null ? wifi.Network.ConnectionState : ConnectionState.Disconnected;
            bool mbActive = (mb != null);
            bool mbMNAATEnabled = mb != null ? mb.MNAATEnabled : false;
            SetConnectionTriggerProperties(ethernetFound, wifiActive, wifiMNAATEnabled, activeWiFiConnState, mbActive, mbMNAATEnabled);
        }
       
        /// <summary>
        /// Update Connection Status.
        /// </summary>
        /// <param name="evt">Connection Event.</param>
        private void UpdateConnectionStatus(ConnectionEvent evt)
        {
            if (_networkStore != null)
            {
                // Connection events are matched by unique network id, not by Key.
                OpenMobileNetwork omn = _networkStore.Find(om => om.GetUniqueNetworkId() == evt.NetworkId);

                if (omn != null)
                {
                    bool skipUpdate = false;

                    // Handle ConnQuality event separately as there is no change to Network State.
                    if((evt is ConnQualityEvent) && (omn.Network.ConnectionState == ConnectionState.Connected))
                    {
                        // Quality figures are applied only while the network is Connected. A
                        // ConnQualityEvent also reaches the else branch below, because it is not a
                        // sharing event.
                        ConnQualityEvent connQualityEvent = evt as ConnQualityEvent;
                        omn.UpdateConnectionQuality(connQualityEvent.DownloadDataRate,
                            connQualityEvent.UploadDataRate, connQualityEvent.Latency,
                            connQualityEvent.ConnectionQuality, connQualityEvent.Email,
                            connQualityEvent.WebBrowsing, connQualityEvent.Voice, connQualityEvent.Video);
                        skipUpdate = true;
                    }

                    // Handle ConnSharingStatusEvent event
                    if (evt is ConnSharingStatusEvent)
                    {
                        ConnSharingStatusEvent connSharingStatusEvent = evt as ConnSharingStatusEvent;
                        // The reported sharing state is stored first; the branches below then
                        // adjust the flags and the other networks.
                        omn.ShareConnectionState = connSharingStatusEvent.State;

                        if (omn.ShareConnectionState == EnumConnectionSharingState.Shared)
                        {
                            // Sharing on Ethernet or mobile data sets that media's flag. Other
                            // media only cause the other connected networks to be disabled.
                            EnumMediaType sharedMedia = omn.MediaType;

                            switch (sharedMedia)
                            {
                                case EnumMediaType.Ethernet:
                                    _connectionSharedOnEnet = true;
                                    break;

                                case EnumMediaType.MobileData:
                                    _connectionSharedOnMB = true;
                                    break;

                                default:
                                    // Do Nothing!
                                    break;
                            }
                            // Revert ShareProperty to "NotSharingNotEnabled" for all other connected networks
                            DisableSharingOnOtherConnectedNetworks(omn.MediaType);
                        }
                        else if (omn.ShareConnectionState == EnumConnectionSharingState.NotShared)
                        {
                            // Clears only the flag of this network's media before resetting every
                            // connected non-WiFi network to NotShared.
                            switch (omn.MediaType)
                            {
                                case EnumMediaType.Ethernet:
                                    _connectionSharedOnEnet = false;
                                    break;

                                case EnumMediaType.MobileData:
                                    _connectionSharedOnMB = false;
                                    break;
                            }
                            RefreshConnectionSharingProperty();
                        }
                        // Every path for a found network sets this to true, so each such event
                        // ends in a UIAdapter report with the event attached.
                        skipUpdate = true;
                    }
                    else
                    {
                        // The new connection state is applied first, because every later step
                        // reads omn.Network.ConnectionState.
                        SetConnectionState(evt, omn);

                        // Set Allowed2Connect
                        omn.Allowed2Connect = IsAllowed2Connect(omn);

                        // Set Allowed2Disconnect
                        omn.Allowed2Disconnect = IsAllowed2Disconnect(omn);

                        // This uses the Allowed2Connect value just computed. The store-wide
                        // recompute on the next line then overwrites Allowed2Connect and
                        // Allowed2Disconnect with the enable-gated values.
                        omn.AllowConnectWithoutLogin = IsProvisionedNetwork(omn) && omn.Allowed2Connect;
                        SetConnectionTriggerProperties();

                        // Sharing is set after the trigger flags, and it reads the WiFi connection
                        // state that was just updated.
                        SetConnectionSharingState(omn);
                        if (omn.Network.ConnectionState != ConnectionState.Connected)
                        {
                            // Quality data is cleared on any state other than Connected, so a
                            // stale reading does not outlive the connection.
                            omn.UpdateConnectionQuality(null, null, null, default(EnumConnectionQuality), false, false, false, false);
                        }
                        skipUpdate = true;
                    }

                    // Dispatch only if ConnectionState has changed
                    if (skipUpdate)
                    {
                        UIAdapter.ReportNetworks(_networkStore.GetCopy(), _scanList, evt);
                    }
                }
                else if (evt is ConnSharingStatusEvent)
                {
                    // A sharing event for a network that is not in the store clears both sharing
                    // flags.
                    _connectionSharedOnEnet = false;
                    _connectionSharedOnMB = false;
                }
                else
                {
                    // Other events for unknown networks are logged and dropped.
                    _log.Info("Network {0} not found in store. Connection Event {1} is ignored.", evt.NetworkId, evt.Name);
                }
            }
        }

        /// <summary>
        /// Sets connection properties based on received connection event
        /// </summary>
        /// <param name="evt">Connection Event.</param>
        /// <param name="omn">existing Open Mobile Network object.</param>
        private void SetConnectionState(ConnectionEvent evt, OpenMobileNetwork omn)
        {
            // An event with no state is treated as Disconnected.
            ConnectionState connectionState = evt.ConnectionState != null ? (ConnectionState)evt.ConnectionState : ConnectionState.Disconnected;            

            if ((evt is ConnProgressEvent) ||
                (evt is PreConnectEvent) || 
                (evt is PreAutoConnectEvent) ||
                (evt is NetworkKeyRequiredEvent) ||
                (evt is LinkSensedEvent) || 
                (evt is LinkLocalEvent) ||
                (evt is AcquireIPEvent) || 
                (evt is CheckingAmIOnEvent) || 
                (evt is LinkConnectedEvent) ||
                (evt is UserConsentProgressEvent) || 
                (evt is UserConsentProvidedEvent) || 
                (evt is PreDisconnectEvent) ||
                (evt is AutoConnectEmptyCredsEvent) || 
                (evt is UserInputRequiredEvent) || 
                (evt is NetworkConnectionStateEvent) ||
                (evt is NewAuthMethodRequestEvent) || 
                (evt is IgnoreConnectionEvent))
            {
                // These progress and state events only copy the state. That includes the
                // Disconnected fallback when the event carries no state.
                omn.Network.ConnectionState = connectionState;
            }
            else if (evt is ConnectedEvent)
            {
                ConnectedEvent connEvt = (ConnectedEvent)evt;
                omn.Network.ConnectionState = connectionState;
                // A connected event also records venue details alongside the new state.
                omn.VenueDescription = connEvt.VenueDescription;
                omn.VenueId = connEvt.VenueId;
                omn.VenueType = connEvt.VenueType;
            }
            else if (evt is CNDInfoUpdatedEvent)
            {
                // Venue details change while the connection state stays as it is.
                CNDInfoUpdatedEvent cndEvt = (CNDInfoUpdatedEvent)evt;
                omn.VenueDescription = cndEvt.VenueDescription;
                omn.VenueId = cndEvt.VenueId;
                omn.VenueType = cndEvt.VenueType;
            }
            else if (evt is SecureEthernetEvent)
            {
                EthernetNetwork eNet = omn.Network as EthernetNetwork;

                if (eNet != null)
                {
                    // Only an Ethernet-backed network is marked restricted; for other media this
                    // event changes nothing. An event type not listed in any branch leaves the
                    // network untouched.
                    eNet.IsRestrictedNetwork = true;
                    _log.Info("Setting SecureEthernet = True for : {0}", eNet.NetworkName);
                }
            }
            else if (evt is CredentialsRequiredEvent)
            {
                CredentialsRequiredEvent credEvt = (CredentialsRequiredEvent)evt;
                // State and account change together, and only when an account name is supplied.
                if (credEvt.AccountName != null)
                {
                    omn.Network.ConnectionState = connectionState;
                    omn.DirAccount = credEvt.AccountName;
                }
            }
        }

        /// <summary>
        /// Get Allowed2Connect status.
        /// </summary>
        /// <param name="omn">OpenMobileNetwork.</param>
        /// <returns>bool.</returns>
        private bool IsAllowed2Connect(OpenMobileNetwork omn)
        {
            bool result = false;

            // Connecting is allowed from Disconnected or LinkSensed, but plain Ethernet only if
            // restricted. LinkConnecting allows it only for WiFi. Every other state, including
            // Connected, gives false. An unrestricted Ethernet that is Disconnected therefore
            // yields false.
            switch (omn.Network.ConnectionState)
            {
                case ConnectionState.Disconnected:
                case ConnectionState.LinkSensed:
                    result = omn.AllowConnect && ((omn.MediaType != EnumMediaType.Ethernet) || omn.IsRestrictedNetwork);
                    break;

                case ConnectionState.LinkConnecting:
                    result = omn.AllowConnect && (omn.MediaType == EnumMediaType.WiFi);
                    break;

                case ConnectionState.Disconnecting:
                    // Not allowed while disconnecting
                    break;
            }

            return result;
        }

        /// <summary>
        /// Get Allowed2Disconnect status.
        /// </summary>
        /// <param name="omn">OpenMobileNetwork.</param>
        /// <returns>bool.</returns>
        private bool IsAllowed2Disconnect(OpenMobileNetwork omn)
        {
            bool result = false;

            // Disconnect is offered only in the four listed in-progress or connected states, with
            // the same Ethernet rule as connecting. Disconnected and Disconnecting give false.
            switch (omn.Network.ConnectionState)
            {
                case ConnectionState.LinkConnecting:
                case ConnectionState.LinkSensed:
                case ConnectionState.Connected:
                case ConnectionState.AcquiringIP:
                    result = omn.AllowConnect && ((omn.MediaType != EnumMediaType.Ethernet) || omn.IsRestrictedNetwork);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Identify is the connection can be shared so that other applications can make use of it
        /// </summary>
        /// <param name="omn"></param>
        /// <returns></returns>
        private void SetConnectionSharingState(OpenMobileNetwork omn)
        {
            // Disabled is the default, so every early return below leaves the network not
            // shareable.
            omn.ShareConnectionState = EnumConnectionSharingState.Disabled;

            if (omn.Network.MediaType == EnumMediaType.WiFi)
            {
                if ((omn.Network.ConnectionState == ConnectionState.Connected || omn.Network.ConnectionState == ConnectionState.LinkSensed))
                {
                    //SSID Check : If the SSID is same as shared connection then ignore it.
                    SharedConnectionNetworkProfile sharedConnectionNetProf;
                    // A WiFi connection to the configured shared ad-hoc SSID, compared without
                    // case, is left Disabled and does not touch the other media.
                    if (ConfigManager.ConfigManagerInstance.GetSharedConnectionProfile(out sharedConnectionNetProf))
                    {
                        if (String.Equals(omn.Network.NetworkName, sharedConnectionNetProf.SSID, StringComparison.OrdinalIgnoreCase))
                        {
                            _log.Info("Received connect on shared ad-hoc network {0}. Ignoring..", sharedConnectionNetProf.SSID);
                            return;
                        }
                    }

                    // For each of these media, the first stored network, whatever its state, is
                    // set to Disabled once a WiFi is connected or link-sensed.
                    EnumMediaType[] listOtherMediaTypes = { EnumMediaType.MobileData, EnumMediaType.Ethernet };

                    foreach (var media in listOtherMediaTypes)
                    {
                        OpenMobileNetwork foundOmn = _networkStore.Find(om => om.MediaType == media);
                        if (foundOmn != null)
                        {
                            _log.Info("Disabling connection sharing on {0} as a Connected WiFi network has been detected", media);
                            foundOmn.ShareConnectionState = EnumConnectionSharingState.Disabled;
                        }
                    }
                }
            }
            else if (omn.EnableConnectionSharing && (omn.Network.ConnectionState == ConnectionState.Connected) )
            {
                if (!omn.EnableConnectionSharingOnCND)
                {
                    string venueid;
                    // When policy forbids sharing on a CND network, any non-empty venueID bus
                    // value keeps sharing Disabled.
                    if (!String.IsNullOrEmpty(venueid = EPCmdProxy.Instance.GetBusVariableValue("venueID", false)))
                    {
                        _log.Info("Disabling connection sharing as policy disallows on CND. Venue {0} detected", venueid);
                        return;
                    }
                }
                // Any connected or link-sensed WiFi keeps Ethernet and mobile-data sharing
                // Disabled.
                if(_networkStore.Any(o => o.MediaType == EnumMediaType.WiFi && 
                        (o.Network.ConnectionState == ConnectionState.Connected || o.Network.ConnectionState == ConnectionState.LinkSensed )))
                {
                    _log.Info("Disabling connection sharing as a Connected WiFi network has been detected");
                    return;
                }
                
                switch (omn.MediaType)
                {
                    case EnumMediaType.Ethernet:
                        // Shared when Ethernet holds the share, Disabled when mobile data holds
                        // it, otherwise NotShared. The mobile-data case mirrors this.
                        omn.ShareConnectionState = _connectionSharedOnEnet ? EnumConnectionSharingState.Shared : _connectionSharedOnMB ? EnumConnectionSharingState.Disabled : EnumConnectionSharingState.NotShared;
                        break;

                    case EnumMediaType.MobileData:
                        omn.ShareConnectionState = _connectionSharedOnMB ? EnumConnectionSharingState.Shared : _connectionSharedOnEnet ? EnumConnectionSharingState.Disabled : EnumConnectionSharingState.NotShared;
                        break;

                    default:
                        // Do Nothing!
                        break;
                }
            }
            // Do Nothing. Sharing for all other networks is disabled by default
        }

        /// <summary>
        /// Send Available Networks.
        /// </summary>
        /// <param name="evt">AvailableNetworksEvent.</param>
        private void SendAvailableNetworks(AvailableNetworksEvent evt)
        {            
            // A pending reprobe removal is applied before reporting, so the UI never sees that
            // network.
            RemoveNetworkToReprobe();
            UIAdapter.ReportNetworks(_networkStore.GetCopy(), _scanList);
        }

        /// <summary>
        /// HandleNetworksForAutoConnectRequest.
        /// </summary>
        /// <param name="evt">RequestForNetworksToAutoConnect.</param>
        private void HandleNetworksForAutoConnectRequest(RequestForNetworksToAutoConnect evt)
        {
           // Answers an auto-connect request by publishing the whole current store.
           DispatchAvailableNetworksEvent();
        }

        /// <summary>
        /// Dispatch the AvailableNetworksEvent.
        /// </summary>
        private void DispatchAvailableNetworksEvent()
        {
            RemoveNetworkToReprobe();
            // One copy feeds both the event and the directory check, so they see the same
            // networks.
            NetworkCollection copy = _networkStore.GetCopy();

            MobilityEngineEventDispatcher.DispatchEvent(new NetworksAvailableEvent(copy));
            SetDirectoryNetworkDetectedVariable(copy);
        }

        /// <summary>
        /// Sets the value of the variable detectedDirectory based on whether
        /// we see any networks containing directory id in the updated networks
        /// </summary>
        /// <param name="copyOfNetworks"></param>
        private void SetDirectoryNetworkDetectedVariable(NetworkCollection copyOfNetworks)
        {
            // A network counts as a directory network when its DirID is non-empty.
            bool isDirNetworkDetected = copyOfNetworks.Any(o => !(String.IsNullOrEmpty(o.DirID)));

            if (_prevDirNetworkDetected != isDirNetworkDetected)
            {
                // The bus variable is written as the bool's text, and only on a change. True then
                // false gives two writes; true twice gives one.
                EPCmdProxy.Instance.SetBusVariable(new BusVariable("detectedDirectoryNetwork", isDirNetworkDetected.ToString(), EnumVarMode.System), true);
                _prevDirNetworkDetected = isDirNetworkDetected;
            }
        }
             
        /// <summary>
        /// DispatchNetworksByInterval.
        /// </summary>
        private void DispatchNetworksByInterval()
        {
            // Runs on each task Continue, so the store is republished periodically even without
            // new scans.
            DispatchAvailableNetworksEvent();
        }

        /// <summary>
        /// Remove Network requested by NSInvoker from Network store.
        /// </summary>
        private void RemoveNetworkToReprobe()
        {
            lock (_reprobeLock)
            {
                if (_networkToReprobe != null)
                {
                    // Every entry with the same name and media is removed. The request clears only
                    // when something was removed, so it stays pending until that network appears
                    // in the store.
                    if (_networkStore.RemoveAll(o => ((o.NetworkName == _networkToReprobe.NetworkName) && (o.MediaType == _networkToReprobe.MediaType))) > 0)
                    {
                        _log.Info("Network to Reprobe removed: {0}", _networkToReprobe.NetworkName);
                        _networkToReprobe = null;
                    }
                }
            }
        }

        private void OnClientUpdateEvent(ClientUpdateEventArg updateEventArg)
        {
            //Since the offerings have changed, we need to clear all the networks we have otherwise based
            //on external state change we may show the wrong networks
            if (updateEventArg != null &&
                updateEventArg.UpdateNotificationCode == EnumUpdateNotificationCode.Info &&
                updateEventArg.NotificationMessage == "Reloading the new configuration file...")
            {
                // Only an Info notification with exactly this message clears the store. The scan
                // list is kept and no event is dispatched here.
                _networkStore.Clear();
                _log.Info("Cleared network service cache...");
            }
        }

        //Does the passed network use a provisioned policy method
        private bool IsProvisionedNetwork(OpenMobileNetwork omNetwork)
        {
            if(omNetwork != null && (!String.IsNullOrEmpty(omNetwork.DirAuthMethod)))
            {
                // Uses the culture-sensitive StartsWith, so any auth method beginning with one of
                // these prefixes counts as provisioned.
                String[] policyArr = { "GI", "GC", "CG", "FH"};
                return policyArr.Any(o => omNetwork.DirAuthMethod.StartsWith(o));
            }

            return false;
        }

        /// <summary>
        /// Get the Reportable Networks.
        /// </summary>
        /// <param name="evt">ConnectivityEvent.</param>
        public void GetReportableNetworks(out ConnectivityEventArg evt)
        {
            // Delegates directly to the UI adapter; nothing from the store is added here.
            UIAdapter.GetReportableNetworks(out evt);
        }
    }
}
