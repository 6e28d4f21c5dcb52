/*
 * Decides when and to which network the engine should connect on its own, and shows a notification
 * when it will not. It does this by reacting to dispatcher events, session changes and
 * configuration updates. Network-ready and explicit auto-connect events pass through
 * AutoConnectPreConditions, then through GetNetworkForAutoConnect, whose Wi-Fi and MB selectors
 * apply provider, retry, disallowed-network and roaming rules. A chosen network is handed off as
 * an ExecuteAutoConnectRequestEvent rather than connected here. Connection, UI, media and session
 * events adjust the shared gate flag Allowed2AutoConnect, the per-media retry counters and
 * DisallowedNetworks, which the next selection then reads. SystemInitializationComplete must run
 * before any path can select a network.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.DialAPI;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.MobilityService.Events;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.NetworkStructs;
using sydeTix.SENSWrapper;
using sydeTix.TroubleshootLogger;

using log = sydeTix.Logger.Logic;


namespace sydeTix.AutoConnect
{
    public class AutoConnectTask : MobilityEngineTask, IAutoConnectInitializer, IAutoConnect
    {
        #region Singleton
        /// <summary>
        /// The single instance is created when the type is first used. GetInitializer and Instance
        /// return the same object through two interfaces: one for the service lifecycle, one for
        /// runtime queries.
        /// </summary>
        private static readonly AutoConnectTask _instance = new AutoConnectTask("AutoConnect");
        public static IAutoConnectInitializer GetInitializer
        {
            get { return (IAutoConnectInitializer)_instance; }
        }

        public static IAutoConnect Instance
        {
            get { return (IAutoConnect)_instance; }
        }
        #endregion


        #region Private Fields

        /// <summary>
        /// Retry caps are compared with &gt;= in the selectors. With MAX_WIFI_RETRIES = 3, the
        /// fourth Wi-Fi selection after three handed-off requests returns null until a
        /// ConnectedEvent or a newly ready UI process resets the counter to 0.
        /// </summary>
        private const int MAX_WIFI_RETRIES = 3;
        private const int MAX_MB_RETRIES = 2;
        /// <summary>
        /// 60 * 1000 = 60000 ms. The constructor copies it into the base task's SleepInterval.
        /// </summary>
        private const int SLEEP_INTERVAL = 60 * 1000; //1 minute default sleeptime
        /// <summary>
        /// 10 * 60 * 1000 = 600000 ms. ShowNotification compares the time since a directory network
        /// was last seen against this value before showing the notification again.
        /// </summary>
        private const int REPEAT_NOTIFICATION_INTERVAL = 10* 60 * 1000; //10 minutes

        private sydeTix.Logger.IAppLog _log;
        /// <summary>
        /// Stays false until SystemInitializationComplete runs. Until then both
        /// AutoConnectPreConditions and PerformForceAutoConnect return early, so nothing is
        /// selected.
        /// </summary>
        private bool _serviceInitialized = false;
        /// <summary>
        /// Only the NetworksReady handler AutoConnect sets this flag. Explicit and
        /// inherited-network requests do not check it.
        /// </summary>
        private bool _autoConnectSessionInProgress = false;
        /// <summary>
        /// Set when the MB media handler reports available networks and cleared on an MB device
        /// update. While it is false and an MB device is present, an MB-preferred selection waits
        /// instead of falling back to Wi-Fi.
        /// </summary>
        private bool _mbNetworkScanDone = false;
        private bool _allowed2AutoConnect = true;
        /// <summary>
        /// Main gate read by AutoConnect and AutoConnectPreConditions. Disconnect reasons,
        /// pause/resume, failures, UI readiness and session logon all write it, and every write is
        /// logged so the sequence of changes can be traced.
        /// </summary>
        private bool Allowed2AutoConnect 
        {
            get { return _allowed2AutoConnect;}
            set
            {
                _log.Verbose("Allowed2AutoConnect set to : {0} ", value);
                _allowed2AutoConnect = value;
            }
        }
        /// <summary>
        /// Counted per media type by HandleAutoConnectRequest each time a request is dispatched,
        /// not each time a connection fails. ConnectedEvent and a UI process becoming ready reset
        /// both; an MB device update resets only the MB count.
        /// </summary>
        private int _currentNumOfRetriesWiFi = 0;
        private int _currentNumOfRetriesMB = 0;
        /// <summary>
        /// A Wi-Fi candidate whose name equals this value is skipped by
        /// GetWiFiNetworkForAutoconnect.
        /// </summary>
        private string _currentNetworkToAutoconnect = "";
        /// <summary>
        /// Provider types that Wi-Fi selection may pick. LoadAutoConnectSettings rebuilds the list,
        /// and it stays empty when Wi-Fi auto-connect is off, so no Wi-Fi network can match then.
        /// </summary>
        private readonly List<EnumProviderType> _networkTypesToConnect = new List<EnumProviderType>();
        /// <summary>
        /// Maps the process id of each registered UI to its Process object. All access goes through
        /// lock on this dictionary because process Exited callbacks remove entries from another
        /// thread.
        /// </summary>
        private readonly Dictionary<int, Process> _uiProcessesReady = new Dictionary<int, Process>();

        /// <summary>
        /// Starts at DateTime's default value, so the first 10-minute repeat check after the first
        /// notification always passes.
        /// </summary>
        private DateTime _dirNetworkLastSeen = new DateTime();
        /// <summary>
        /// Together with _firstNotification, makes ShowNotification wait 60 seconds after
        /// SystemInitializationComplete before the first notification. Both are reset there.
        /// </summary>
        private DateTime _firstNotificationStartDelayTime = DateTime.UtcNow;
        private bool _firstNotification = false;
        /// <summary>
        /// AutoConnectPreConditions sets this when a rejection should still tell the user about
        /// directory networks. PerformAutoConnect reads it right after the precondition check.
        /// </summary>
        private bool _showDirNetworkNotification = false;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoConnectTask"/> class.
        /// </summary>
        /// <param name="taskName">Name of the task.</param>
        public AutoConnectTask(string taskName)
            : base(taskName)
        {
            // The constructor sets the log prefix, the base sleep interval and an empty disallowed
            // list, so DisallowedNetworks is never null after construction.
            _log = new sydeTix.Logger.AppLog("AutoConnect: ", true);
            SleepInterval = SLEEP_INTERVAL;
            DisallowedNetworks = new List<UniqueNetworkId>();
        }

        #endregion

        #region Properties

        public bool AutoConnectToMBEnabled { get; private set; } 
        public bool AutoConnectToWiFiEnabled { get; private set; } 
        public bool AutoConnectToRoamingMBNetworks { get; private set; }
        public bool IsWiFiPreferredOverMB { get; private set; } 

        /// <summary>
        /// True while an explicit user request is being served. GetNetworkForAutoConnect then takes
        /// the first offered network and ignores the Wi-Fi/MB settings. ExecuteAutoConnectEvent
        /// sets it; PreAutoConnectEvent, AutoConnectFailedEvent and an empty-credentials request
        /// clear it.
        /// </summary>
        public bool IgnoreSettingsIfDisabled { get; private set; }
        /// <summary>
        /// Networks excluded from MB selection after empty-credential, undefined-campus,
        /// permanent-link or limited-connectivity events. A network is removed again only when a
        /// ConnectedEvent names it, and Terminate clears the whole list.
        /// </summary>
        public List<UniqueNetworkId> DisallowedNetworks { get; private set; }


        #endregion

        
        #region Public Members

        public override void Start()
        {
            base.Start();
            _log.Info("Started");
        }
        
        /// <summary>
        /// Unregistering comes before the base Stop, so no dispatcher handler can start a new
        /// selection while the task is stopping.
        /// </summary>
        public void Stop(bool isStoppingService)
        {
            UnRegisterEvents();

            Stop();

            _log.Info("Un-intialized.");
        }


        /// <summary>
        /// Opens the initialization gate and restarts the first-notification delay from now.
        /// </summary>
        public void SystemInitializationComplete()
        {
            _serviceInitialized = true;
            _firstNotification = true;
            _firstNotificationStartDelayTime = DateTime.UtcNow;
        }


        /// <summary>
        /// Order matters here. Handlers are registered first, then settings are loaded so the flags
        /// below reflect configuration. The combined enabled flag is then written to the touch
        /// detector's shared data, and any failure there is only logged so initialization still
        /// finishes.
        /// </summary>
        public override void Initialize()
        {
            RegisterEvents();
            LoadAutoConnectSettings();

            //Trigger Autoconnect on a local event
            try
            {
                var _winTouchDetector = WinTouchDetector.GetInstance();
                var _tempData = WinTouchInteropData.GetExistingData();
                _tempData.Autoconnect = AutoConnectToWiFiEnabled || AutoConnectToMBEnabled || AutoConnectToRoamingMBNetworks;
                _winTouchDetector.SetData(_tempData);
            }
            catch (Exception ex)
            {
                _log.Error("Exception in writing autoconnect settings in winTouchDetector,details:{0}", ex.Message);
            }

            // Clears the MB scan flag and re-allows auto-connect, whatever earlier events set.
            ResetVariables();
            _log.Info("initialized");
        }

        /// <summary>
        /// Clearing DisallowedNetworks means a later restart considers every network again.
        /// </summary>
        public override void Terminate()
        {
            DisallowedNetworks.Clear();
            base.Terminate();
            _log.Info("Terminated.");
        }

        public override void Continue()
        {        
            base.Continue();            
        }
        
        /// <summary>
        /// A device that is still initializing counts as available. This makes an MB-preferred
        /// selection wait for a later cycle instead of falling back to Wi-Fi. NotSupported, and any
        /// state other than Initializing or Initialized, gives false.
        /// </summary>
        public bool IsMBDeviceAvailable
        {
            get
            {
                var result = false;

                var mediaManager = MSMediaManager.GetInstance;
                var state = mediaManager.GetMediaHandlerState(EnumMediaType.MobileData);
                if (state != EnumMediaHandlerState.NotSupported)
                {
                    if (state == EnumMediaHandlerState.Initializing)
                    {
                        _log.Info("MB Media is still initalizing ....");
                        result = true;
                    }
                    else if (state == EnumMediaHandlerState.Initialized)
                    {
                        List<GenericAdapter> mbAdapters = null;
                        // An initialized handler counts only when it reports at least one adapter,
                        // so an empty or null adapter list yields false.
                        mediaManager.GetAdaptersByMedia(EnumMediaType.MobileData, out mbAdapters);
                        if (mbAdapters != null && mbAdapters.Count > 0)
                        {
                            _log.Info("MB Media initialized and adapter(s) found.");
                            result = true;
                        }
                        else
                        {
                            _log.Info("MB Media initialized and no adapter found.");
                            result = false;
                        }
                    }
                }
                else
                {
                    _log.Info("MB Media is not supported.");
                }

                _log.Info("IsMBDeviceAvailable = {0}", result);
                return result;
            }
        }

        #endregion

        #region Private Members

        #region Events
        /// <summary>
        /// Wires every entry point of this task. The network-ready event drives routine
        /// auto-connect; the UI, connection, auto-connect and media events update the state it
        /// reads; profile updates reload settings; and session changes re-enable auto-connect at
        /// logon.
        /// </summary>
        private void RegisterEvents()
        {
            _log.Info("Registering events. ");

            MobilityEngineEventDispatcher.RegisterEvent(new NetworkReadyDelegate(AutoConnect));
            MobilityEngineEventDispatcher.RegisterEvent(new UIAvailableDelegate(HandleUIAvailableEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new ConnectionEventDelegate(HandleConnectionEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new AutoConnectDelegate(HandleAutoConnectEvents));
            MobilityEngineEventDispatcher.RegisterEvent(new MediaHandlerDeviceEventDelegate(HandleMediaManagerEvents));

            sydeTix.ConfigMgr.ConfigManager.ConfigManagerInstance.SubcribeClientUpdateProgressEvent(HandleProfileUpdateEvents);
            sydeTix.SENSWrapper.SENS.Register(new SessionChangeDelegate(OnSessionChanged));
        }

        private void UnRegisterEvents()
        {
            _log.Info("Un-registering events.");

            // Unregisters in the reverse direction of RegisterEvents, each time wrapping the same
            // handler methods in new delegate instances of the same types.
            sydeTix.SENSWrapper.SENS.Unregister(new SessionChangeDelegate(OnSessionChanged));

            MobilityEngineEventDispatcher.UnregisterEvent(new NetworkReadyDelegate(AutoConnect));
            MobilityEngineEventDispatcher.UnregisterEvent(new UIAvailableDelegate(HandleUIAvailableEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new ConnectionEventDelegate(HandleConnectionEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new AutoConnectDelegate(HandleAutoConnectEvents));
            MobilityEngineEventDispatcher.UnregisterEvent(new MediaHandlerDeviceEventDelegate(HandleMediaManagerEvents));

            sydeTix.ConfigMgr.ConfigManager.ConfigManagerInstance.UnSubcribeClientUpdateProgressEvent(HandleProfileUpdateEvents);
        }

        /// <summary>
        /// A logon re-enables auto-connect. A logoff is only logged and leaves the flag unchanged.
        /// </summary>
        private void OnSessionChanged(object sender, SENSEventArgs e)
        {
            if (e.Reason == EnumSessionChangeReason.SessionLogon)
            {
                Allowed2AutoConnect = true;
            } 
            else if(e.Reason == EnumSessionChangeReason.SessionLogoff) // WTS_SESSION_LOGOFF
            {
                _log.Info("Logoff event: User logged off");
                return;
            }
        }
        #endregion

        /// <summary>
        /// Called from Initialize only.
        /// </summary>
        private void ResetVariables()
        {
            _log.Info("Reset variables.");

            _mbNetworkScanDone = false;
            Allowed2AutoConnect = true;
        }

        /// <summary>
        /// Routine auto-connect, run for each NetworksReadyEvent. It rejects the event early when
        /// auto-connect is paused or when a previous session is still running, before any
        /// precondition or selection work.
        /// </summary>
        private void AutoConnect(NetworksReadyEvent evt)
        {
            if (!Allowed2AutoConnect)
            {
                _log.Verbose("Not allowed to auto connect");
                return;
            }
            if (_autoConnectSessionInProgress)
            {
                _log.Info("AutoConnect session is already in progress. Ignoring this request");
                return;
            }
            var networks = evt.OpenMobileNetworks;
            // Guards against re-entry. The flag is cleared once PerformAutoConnect returns
            // or throws.
            _autoConnectSessionInProgress = true;
            try
            {
                PerformAutoConnect(networks,"auto");
            }
            finally
            {
                _autoConnectSessionInProgress = false;
            }
        }

        /// <summary>
        /// Records the chosen network in the troubleshoot log, counts the attempt against its media
        /// type and dispatches a connect request. The connection itself is made by whoever handles
        /// ExecuteAutoConnectRequestEvent. The asserts expect a non-null network with a non-null
        /// inner Network.
        /// </summary>
        private void HandleAutoConnectRequest(OpenMobileNetwork om, ITroubleShootLog troubleshootLog, string connectReason)
        {
            log.Assert(om != null, "HandleAutoConnectRequest: Empty network");
            
            log.Assert(om.Network != null, "OpenMobileNetwork Network is empty");

            var networkName = om.NetworkName;
            var mediaType = om.MediaType;
            troubleshootLog.TroubleshootInfo("AUTOCONNECT_NETWORK", mediaType.ToString(), networkName);
            // Closes the AUTO-CONNECT category opened by the caller before a media-specific
            // category is started.
            troubleshootLog.endCategory();
            if (mediaType == EnumMediaType.WiFi)
            {
                var network = (WiFiNetwork)om.Network;


                troubleshootLog.startCategory("WIFI CONNECTION", networkName);
                troubleshootLog.TroubleshootInfo("CONNECTION_START",
                                                    om.NetworkName,
                                                    ((EnumProviderType)om.NetworkProvider).ToString(),
                                                    om.MacAdress,
                                                    network.SecurityType,
                                                    om.SignalStrengthBars,
                                                    om.SignalStrength,
                                                    om.OCN);
                // The Wi-Fi counter increases only after the troubleshoot entry is written and
                // before the request is dispatched. Other media types increase neither counter.
                _currentNumOfRetriesWiFi += 1;
            }
            else if (om.MediaType == EnumMediaType.MobileData)
            {
                troubleshootLog.startCategory("MobileData CONNECTION", networkName);
                
                troubleshootLog.TroubleshootInfo("MB_CONNECTION_START",
                                                    om.NetworkName,                                                   
                                                    ((EnumProviderType)om.NetworkProvider).ToString());
                
                _currentNumOfRetriesMB += 1;
            }

            _log.Info("Network for auto-connect - {0}, media - {1}.", networkName, mediaType);

            // connectReason is passed through unchanged: "auto" from routine and inherited paths,
            // "app_action" from explicit requests.
            var evt = new ExecuteAutoConnectRequestEvent(om.GetUniqueNetworkId(), connectReason);
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        /// <summary>
        /// Returns true only when every gate passes and a UI process is registered. With no UI, the
        /// outcome depends on the always-on client policy, after an optional bus variable is set.
        /// Gates are checked in order: initialization, dial idle, logged-in user, media ready,
        /// allowed flag, non-empty list, bus-variable veto and, unless skipped, no active
        /// connection or linked adapter.
        /// </summary>
        private bool AutoConnectPreConditions(List<OpenMobileNetwork> networks, bool ignoreConnectingNetworks = false)
        {
            var result = false;

            // Cleared on every call, so only the rejection paths that set it again trigger a
            // notification.
            _showDirNetworkNotification = false;

            if (!_serviceInitialized)
            {
                _log.Verbose("Service is not fully initialized yet.");
                return result;
            }

            // Any dial state other than disconnected blocks auto-connect.
            if ((EnumDialConnectionState.CONN_STATE_DISCONNECTED != DialUtility.Instance.GetDialConnectionStatus()))
            {
                _log.Verbose("Dial adapter is active, will not auto-connect");
                return result;
            }

            if (String.IsNullOrEmpty(sydeTix.galroLor.CurrentUserUtils.GetCurrentLoggedInUsername()))
            {
                _log.Verbose("Pre-logon environment, do nothing");
                return result;
            }

            if (!SupportedMediaHandlersInitialized())
            {
                _log.Verbose("Not all supported media are initialized.");
                return result;
            }

            if (!Allowed2AutoConnect)
            {
                _log.Verbose("Not allowed to auto connect");
                _showDirNetworkNotification = true;
                return result;
            }
            // A null list passes this check; only an empty list is rejected here.
            if (networks != null && networks.Count == 0)
            {
                _log.Verbose("No networks to AutoConnect...");
                return result;
            }
            // Compared case-insensitively, so "TRUE" and "True" also disable auto-connect.
            string variableValue = EPcmdHelper.EPCmdProxy.Instance.GetBusVariableValue("AutoconnectDisabled", true);
            if (string.Equals(variableValue, "true", StringComparison.InvariantCultureIgnoreCase))
            {
                _log.Verbose("Conflict detector disabled autoconnect. NAM service initiated.");
                _showDirNetworkNotification = true;
                return result;
            }

            // The inherited-network path passes true, because the network it will use may already
            // be linked or connecting.
            if (!ignoreConnectingNetworks)
            {
                if (AnyNetworkConnecting(networks))
                {
                    _log.Verbose("Some network is already connecting/connected ...");
                    return result;
                }

                if (MSMediaManager.GetInstance.AnyAdapterLinked())
                {
                    _log.Verbose("Some adapter is in linked state. So no autoconnect");
                    return result;
                }
            }

            // Without a UI, the first network selection is only used to decide on the bus
            // variable. Passing a null troubleshoot log keeps that selection out of the
            // troubleshoot output, and the counters are not changed.
            if (!IsUIRunning())
            {
                var network = GetNetworkForAutoConnect(networks, null);
                if (network != null && network.NetworkProvider != EnumProviderType.UNKNOWN)
                {
                    // Example: a network of a non-PERSONAL provider always sets the variable; a
                    // PERSONAL network sets it only when IsCredentialsRequired returns true. An
                    // UNKNOWN provider or no selected network leaves it unset.
                    if (network.NetworkProvider != EnumProviderType.PERSONAL || IsCredentialsRequired(network))
                    {
                        _log.Verbose("Setting {0} bus variable to true", "OMLiteAutoconnect");
                        EPcmdHelper.EPCmdProxy.Instance.SetBusVariable(new EPcmdHelper.BusVariable("OMLiteAutoconnect", "true"), true);
                    }
                }
                
                // The notification flag is set whatever the policy says, so a user without a UI
                // can still be told about directory networks.
                result = AutoConnectAlwaysOnPolicy();
                _showDirNetworkNotification = true;
                return result;
            }
            return true;
        }


        /// <summary>
        /// Reads the master account and decides whether username or domain is missing. Example:
        /// username "a", no domain attribute, no format gives template "%u", which does not contain
        /// "%d", so the result is false. With username "a", an empty domain attribute and no
        /// format, the template becomes "%u@%d" and the result is true.
        /// </summary>
        private bool IsCredentialsRequired(OpenMobileNetwork networkToConnect)
        {
            var userNameExists = true;
            
            string userName = string.Empty;
            string userRealm = string.Empty;
            string userPassword = string.Empty;
            string userTemplate = string.Empty;

            var multiUserMgr = sydeTix.Shared.MultiUserAccount.MultiAccountMgr.Instance;
            sydeTix.Shared.MultiUserAccount.AccountInfo mastAccInfo = new sydeTix.Shared.MultiUserAccount.AccountInfo();
            multiUserMgr.GetMasterAccount(ref mastAccInfo, true);
            
            sydeTix.Shared.MultiUserAccount.IAccountAttribute attr;
            if (mastAccInfo.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, out attr))
            {
                userName = attr.Value != null ? attr.Value : string.Empty;
            }

            if (mastAccInfo.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, out attr))
            {
                userRealm = attr.Value != null ? attr.Value : string.Empty;
            }
            else
            {
                // Only a missing domain attribute clears this flag; a domain attribute with a null
                // value leaves it true.
                userNameExists = false;
            }

            if (mastAccInfo.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, out attr))
            {
                if (attr.Value == null)
                    userPassword = string.Empty;
            }

            if (mastAccInfo.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT, out attr))
            {
                userTemplate = attr.Value != null ? attr.Value : string.Empty;
            }

            if (string.IsNullOrEmpty(userTemplate))
            {
                // The default template depends on whether the domain attribute was present.
                userTemplate = userNameExists ? "%u@%d" : "%u";
            }

            bool isNetworkTypeD = userNameExists && userTemplate.Contains("%d");

            // An empty username always requires credentials. An empty realm matters only when the
            // template uses "%d".
            bool credentialsRequired = string.IsNullOrEmpty(userName) || (isNetworkTypeD && string.IsNullOrEmpty(userRealm));

            _log.Info("SQM Credentials required : {0} Network : {1}", credentialsRequired, networkToConnect.NetworkName);

            return credentialsRequired;
        }

        /// <summary>
        /// Decides whether auto-connect may go ahead without a UI. The result is true for client
        /// mode "no_show", for "user_option" when the user has not enabled run-on-startup, and for
        /// one further mode value. Any other value, or an empty mode, gives false.
        /// </summary>
        private bool AutoConnectAlwaysOnPolicy()
        {
            bool alwaysOn = false;
            sydeTix.ConfigMgr.ConfigManager configManager = sydeTix.ConfigMgr.ConfigManager.ConfigManagerInstance;

            string clientMode = configManager.GetClientMode();
            if (!string.IsNullOrEmpty(clientMode))
            {
                var userOption = configManager.HasUserEnabledClientRunOnStartup();
             
                _log.Verbose("Client Mode = {0}, HasUserEnabledClientRunOnStartup = {1}", clientMode, userOption);

                if(clientMode == "no_show" || (clientMode == "user_option" && !userOption))
                {
                    alwaysOn = true;
                }
                else if (clientMode == "open_mobile_lite")
                {
                    alwaysOn = true;
                }
                
            }
            _log.Verbose("AutoConnectAlwaysOnPolicy = {0}", alwaysOn);
            return alwaysOn;
        }

        /// <summary>
        /// Copies the generic flags from the configuration manager and rebuilds the Wi-Fi provider
        /// list. When the manager or the generic settings are null, every property and the provider
        /// list keep their previous values.
        /// </summary>
        private void LoadAutoConnectSettings()
        {
            var configManager = sydeTix.ConfigMgr.ConfigManager.ConfigManagerInstance;
            if (configManager != null)
            {
                // All settings get read from offline store and does not need a particular account context
                AutoConnectSettings genericSettings = configManager.GetAutoConnectToNetworks();
                if (genericSettings != null)
                {
                    AutoConnectToWiFiEnabled = genericSettings.AutoConnectToWiFiNetworksEnabled;
                    AutoConnectToMBEnabled = genericSettings.AutoConnectToMBNetworksEnabled;
                    AutoConnectToRoamingMBNetworks = genericSettings.ConnectToRoamingMBNetworks;
                    IsWiFiPreferredOverMB = genericSettings.IsWiFiPreferredOverMB;

                    // Clearing before rebuilding means a provider turned off in configuration is
                    // dropped on the next reload.
                    _networkTypesToConnect.Clear();
                    if (AutoConnectToWiFiEnabled)
                    {

                        // The per-provider switches come from a second settings call and are read
                        // only when Wi-Fi auto-connect is enabled.
                        AutoConnectSettings customWiFiConfig = configManager.GetEngineAutoConnectSettings();
                        if (customWiFiConfig.ConnectToProvisionedNetworks)
                        {
                            AddToNetworkConnectTypes(EnumProviderType.SYDETIX);
                            AddToNetworkConnectTypes(EnumProviderType.PARTNER);
                        }
                        if (customWiFiConfig.ConnectToPersonalNetworks)
                        {
                            AddToNetworkConnectTypes(EnumProviderType.PERSONAL);
                        }
                        if (customWiFiConfig.ConnectToCampusNetworks)
                        {
                            AddToNetworkConnectTypes(EnumProviderType.CUSTOMER);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add to list of preferred providers for auto-connect
        /// </summary>
        /// <param name="ntwkProvType"></param>
        private void AddToNetworkConnectTypes(EnumProviderType ntwkProvType)
        {
            // Skips duplicates, so each provider type appears at most once.
            if (_networkTypesToConnect != null && !_networkTypesToConnect.Contains(ntwkProvType))
            {
                _networkTypesToConnect.Add(ntwkProvType);
            }
        }

        /// <summary>
        /// Shared by routine and explicit requests. The preconditions are checked first, then
        /// settings are reloaded and a network is selected. A selected network is handed to
        /// HandleAutoConnectRequest; otherwise the directory-network notification is considered.
        /// </summary>
        private void PerformAutoConnect(List<OpenMobileNetwork> networks, string connectReason)
        {
            if (!AutoConnectPreConditions(networks))
            {
                // A notification is shown only for the rejection reasons that request it, such as
                // no UI or a paused or vetoed auto-connect. It is not shown for not-initialized,
                // dial-active or connecting states.
                if(_showDirNetworkNotification)
                {
                    ShowDirNetworkNotification(networks);
                }
                return;
            }
            // Settings are re-read on each attempt, so policy updates apply without a restart.
            // Provider types are rebuilt on each reload, so a provider turned off later is
            // dropped from the list.
            LoadAutoConnectSettings();

            // IgnoreSettingsIfDisabled lets an explicit request proceed even when both media are
            // disabled.
            if(AutoConnectToWiFiEnabled || AutoConnectToMBEnabled || IgnoreSettingsIfDisabled)
            {
                if (IgnoreSettingsIfDisabled)
                {
                    _log.Info("IgnoreSettingsIfDisabled Set to TRUE");
                }

                // Each attempt gets its own troubleshoot log. The categories opened here are
                // closed in HandleAutoConnectRequest or in the not-found branch.
                ITroubleShootLog troubleshootLog = new TroubleshootLog();
                troubleshootLog.ClientName = "Auto-connect request";
                troubleshootLog.startCategory("AUTO-CONNECT");
                troubleshootLog.TroubleshootInfo("AUTOCONNECT_START");

                // This is the selection that counts: the troubleshoot log is passed, and a result
                // leads to a dispatched request and an incremented retry counter.
                var network = GetNetworkForAutoConnect(networks, troubleshootLog);
                if (network != null)
                {
                    _log.Info("Network for autoconnect found '{0}' ", network.NetworkName);
                    HandleAutoConnectRequest(network, troubleshootLog, connectReason);
                }
                else
                {
                    troubleshootLog.TroubleshootInfo("AUTOCONNECT_FAILED");
                    troubleshootLog.endCategory();

                    _log.Info("Network for autoconnect was not found, no autoconnect.");

                    // When no network passed the filters, the user may still be notified about
                    // directory networks.
                    ShowDirNetworkNotification(networks);
                }

            }

            else
            {
                _log.Verbose("Not enabled. WiFi={0},MB={1},IgnoreSettingsIfDisabled={2}", AutoConnectToWiFiEnabled, AutoConnectToMBEnabled, IgnoreSettingsIfDisabled);
                
                //even if autoconnect is enabled or not, we should show a notification if a hotspot is detected so that 
                //user can connect using the client
                ShowDirNetworkNotification(networks);
            }
        }

        /// <summary>
        /// This function shows the toastpopup UI to the user
        /// when the application is enabled for auto-connect.
        /// </summary>
        /// <param name="networks">The networks.</param>
        private void ShowDirNetworkNotification(List<OpenMobileNetwork> networks)
        {

            // ShowNotification decides by timing and running processes. The message is built from
            // a localized string whose product placeholder becomes a link to an executable under
            // the registered AppDataPath.
            if (ShowNotification(networks))
            {
                var noticiationmessage = GetResourceId("DirNetworkNotification");
                var productTitle = sydeTix.galroLor.WinProgram.GetProductTitle();
                // The registry value is combined with a fixed file name to build the link target.
                var appDataPath = sydeTix.galroLor.ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
                var appPath = Path.Combine(appDataPath, "iMobility.exe");
                // The message text is markup. The link quotes use the entity &quot; so the path
                // stays inside the url attribute.
                var productLink = string.Format("<hl url=&quot;{0}&quot;>{1}</hl>", appPath, productTitle);
                if (!string.IsNullOrEmpty(noticiationmessage))
                {
                    // Only the %PRODUCTNAME% placeholder is replaced. A message without it is
                    // shown as is.
                    noticiationmessage = noticiationmessage.Replace("%PRODUCTNAME%", productLink);
                }

                // A missing caption resource is logged inside GetResourceId and does not stop the
                // toast.
                var title = GetResourceId("Caption_Information");

                if (!string.IsNullOrEmpty(noticiationmessage))
                {
                    _log.Info("Displaying directory network notification : {0}", noticiationmessage);
                    // Displayed only when the localized message is non-empty, so a missing
                    // resource shows nothing.
                    EPcmdHelper.EPCmdProxy.Instance.DisplayToastMessage(noticiationmessage, title);
                }
            }
        }

        /// <summary>
        /// Returns whatever the localizer put in the out value, even when the lookup failed.
        /// Callers check for an empty string.
        /// </summary>
        private string GetResourceId(string id)
        {
            string resource;
            if(!sydeTix.Localizer.Localize.DefaultLocalizer.GetResourceByID(id, out resource))
            {
                _log.Error("Locale {0} id {1} is empty", sydeTix.galroLor.CurrentUserUtils.GetUserLocale(), id);
            }

            return resource;
        }

        /// <summary>
        /// Shows the notification of directory network detected.
        /// </summary>
        /// <param name="networks">The networks.</param>
        /// <returns></returns>
        private bool ShowNotification(List<OpenMobileNetwork> networks)
        {
            // Returns true when a directory network of the provider type tested below is in the
            // list and no UI or other client process is running. Beyond that, the first
            // notification waits 60 seconds after initialization, and later ones need 10 minutes
            // without such a network being seen.
            var show = false;
            bool hotspotAvailable = networks.Exists(omn => omn.NetworkProvider == EnumProviderType.SYDETIX);
            if (hotspotAvailable)
            {
                // Checked in order: registered UI, then two separate processes looked up by name.
                if (!IsUIRunning()
                    && !IsOMLiteRunning()
                    && !IsiMobilityRunning())
                {
                    // Example: seen at 12:00 and at 12:05 gives no repeat. If nothing is seen
                    // until 12:16, the gap is 11 min > 10 min, so the notification shows again.
                    if (!_firstNotification)
                    {
                        var currentTime = DateTime.UtcNow;
                        var networkDetectionTime = currentTime - _dirNetworkLastSeen;
                        if (networkDetectionTime.TotalMilliseconds > REPEAT_NOTIFICATION_INTERVAL)
                        {
                            _log.Info("Directory networks last seen was at {0} and it been more than 10 minutes. Showing notification again.", _dirNetworkLastSeen);
                            show = true;
                        }
                    }
                    else
                    {
                        // Example: initialization at T and a call at T+30s logs 30 s remaining and
                        // shows nothing. A call at T+61s shows the notification and clears
                        // _firstNotification, so the 10-minute rule applies from then on.
                        var time = DateTime.UtcNow - _firstNotificationStartDelayTime;
                        var delayTime = TimeSpan.FromSeconds(60);
                        if (time < delayTime)
                        {
                            _log.Info("Delaying first notification = {0} to go", (delayTime - time).ToString());
                        }
                        else
                        {
                            _firstNotification = false;
                            show = true;
                            _log.Info("First notification.");
                        }
                    }
                }
                // Updated whenever a directory network is present, even when a UI is running. The
                // repeat interval therefore counts from the last sighting, not from the last
                // notification.
                _dirNetworkLastSeen = DateTime.UtcNow;
            }
            else
            {
                _log.Info("No directory networks found");
            }
            return show;
        }

        /// <summary>
        /// Auto-connect onto a network the caller has already chosen. Connecting and linked-adapter
        /// checks are skipped, and selection and notification are not done here. Returns true when
        /// the settings or an explicit request allow auto-connect, even if the given network was
        /// null. The caller treats false as a failed inherited connect.
        /// </summary>
        private bool PerformAutoConnect(List<OpenMobileNetwork> networks, OpenMobileNetwork network2Connect, string connectReason)
        {
            _log.Info("AutoConnect on Inherited network started.");

            if (!AutoConnectPreConditions(networks, true))
            {
                return false;
            }
            var result = false;

            LoadAutoConnectSettings();

            ITroubleShootLog troubleshootLog = new TroubleshootLog();
            troubleshootLog.ClientName = "Auto-connect request";
            troubleshootLog.startCategory("AUTO-CONNECT");
            troubleshootLog.TroubleshootInfo("AUTOCONNECT_INHERITEDNETWORK_START");
            troubleshootLog.TroubleshootInfo("AUTOCONNECT_SETTINGS", AutoConnectToWiFiEnabled, AutoConnectToMBEnabled, IsWiFiPreferredOverMB, AutoConnectToRoamingMBNetworks);
            // The retry counters are logged but not applied: a given network is requested
            // regardless of the caps.
            troubleshootLog.TroubleshootInfo("AUTOCONNECT_RETIRES", _currentNumOfRetriesWiFi, MAX_WIFI_RETRIES, _currentNumOfRetriesMB, MAX_MB_RETRIES);

            if (AutoConnectToWiFiEnabled || AutoConnectToMBEnabled || IgnoreSettingsIfDisabled)
            {
                if (IgnoreSettingsIfDisabled)
                {
                    _log.Info("IgnoreSettingsIfDisabled Set to TRUE");
                }

                if (network2Connect != null)
                {
                    _log.Info("Network for autoconnect found '{0}'", network2Connect.NetworkName);
                    HandleAutoConnectRequest(network2Connect, troubleshootLog, connectReason);
                }
                else
                {
                    troubleshootLog.TroubleshootInfo("AUTOCONNECT_FAILED");
                    troubleshootLog.endCategory();
                    _log.Info("Network for autoconnect was not found, no autoconnect.");
                }
                // Reaching this line means auto-connect was enabled, whether or not a request was
                // dispatched.
                result = true;
            }
            else
            {
                troubleshootLog.endCategory();
                _log.Info("Not enabled. WiFi={0},MB={1},IgnoreSettingsIfDisabled={2}",AutoConnectToWiFiEnabled, AutoConnectToMBEnabled, IgnoreSettingsIfDisabled);
            }

            return result;
        }

        /// <summary>
        /// Forced connect for an app action. Only initialization, a logged-in user, a registered UI
        /// and a non-null network are required. The allowed flag, dial state, media state, retry
        /// caps and disallowed list are not consulted.
        /// </summary>
        private void PerformForceAutoConnect(OpenMobileNetwork ntw2ForceAutoConnect)
        {
            if (!_serviceInitialized)
            {
                _log.Verbose("Service is not fully initialized yet.");
                return;
            }
            if (String.IsNullOrEmpty(sydeTix.galroLor.CurrentUserUtils.GetCurrentLoggedInUsername()))
            {
                _log.Info("Pre-logon environment, do not proceed with force-autoconnect");
                return;
            }
            if (IsUIRunning() == false)
            {
                _log.Info("UI process not running or not registered. will not auto-connect");
                return;
            }
            if(ntw2ForceAutoConnect == null)
            {
                _log.Info("Network for force autoconnect is null, no force-autoconnect.");
                return;
            }

            _log.Info("Network for force-autoconnect '{0}' ", ntw2ForceAutoConnect.NetworkName);
            // Sent straight to the dispatcher; retry counters and troubleshoot logging are not
            // updated on this path.
            var forceAutoConnectEvt = new ExecuteAutoConnectRequestEvent(ntw2ForceAutoConnect.GetUniqueNetworkId(), "app_action");
            MobilityEngineEventDispatcher.DispatchEvent(forceAutoConnectEvt);
        }


        /// <summary>
        /// Returns the first network whose name matches exactly, or null for a null list or no
        /// match.
        /// </summary>
        private OpenMobileNetwork GetNetwork(string networkName, List<OpenMobileNetwork> networks)
        {
            OpenMobileNetwork network = null;
            if (networks != null)
                network = networks.Find(omNtwk => omNtwk.NetworkName == networkName);
            return network;
        }

        /// <summary>
        /// Picks a network from the order the caller supplies. Explicit requests, and the case
        /// where both media are disabled, take the first entry. Otherwise the Wi-Fi/MB preference
        /// and the per-media selectors decide, with fallback to the other media as traced below. A
        /// null or empty list gives null.
        /// </summary>
        private OpenMobileNetwork GetNetworkForAutoConnect(List<OpenMobileNetwork> networks, ITroubleShootLog troubleshootLog)
        {
            OpenMobileNetwork network = null;

            if (networks != null && networks.Count > 0)
            {
                _log.Info("Available networks found.");

                if (troubleshootLog != null)
                {
                    troubleshootLog.TroubleshootInfo("AUTOCONNECT_SETTINGS", AutoConnectToWiFiEnabled, AutoConnectToMBEnabled, IsWiFiPreferredOverMB, AutoConnectToRoamingMBNetworks);
                    troubleshootLog.TroubleshootInfo("AUTOCONNECT_RETIRES", _currentNumOfRetriesWiFi, MAX_WIFI_RETRIES, _currentNumOfRetriesMB, MAX_MB_RETRIES);
                }

                if ((!AutoConnectToWiFiEnabled && !AutoConnectToMBEnabled) || IgnoreSettingsIfDisabled)
                {
                    _log.Info("WiFi and MobileData are disabled for autoconnect, ignoring this for explicit autoconnect user request.");
                    _log.Info("Returning recommended network.");
                    // networks[0] is taken as is; retry caps, provider types, disallowed list and
                    // roaming are not checked.
                    network = networks[0];
                }
                else
                {
                    // Example with both media on and MB preferred, an MB device present, no MB
                    // network and no MB scan yet: the result is null and Wi-Fi is not tried. After
                    // MSMediaHandlerNetworksAvailableEvent for MB, the same input falls back to
                    // Wi-Fi.
                    if (AutoConnectToWiFiEnabled && AutoConnectToMBEnabled)
                    {
                        _log.Info("Both - WiFi and MobileData - are configured for autoconnect.");
                        if (IsWiFiPreferredOverMB)
                        {
                            _log.Info("WiFi is preferable, looking for WiFi network.");
                            network = GetWiFiNetworkForAutoconnect(networks, troubleshootLog);
                            if (network == null)
                            {
                                if (troubleshootLog != null)
                                {
                                    troubleshootLog.TroubleshootInfo("AUTOCONNECT_NO_WIFINETWORK");
                                }

                                _log.Info("WiFi network not found, looking for MB network.");
                                network = GetMBNetworkForAutoconnect(networks, troubleshootLog);
                                if (network == null)
                                {
                                    if (troubleshootLog != null)
                                    {
                                        troubleshootLog.TroubleshootInfo("AUTOCONNECT_NO_MBNETWORK");
                                    }
                                    _log.Info("MB network is not found.");
                                }
                            }
                            else _log.Info("WiFi network is found.");
                        }
                        else
                        {
                            _log.Info("MB is preferable, looking for MB network.");
                            network = GetMBNetworkForAutoconnect(networks, troubleshootLog);
                            // MB is preferred but not found. If the device is present and no MB
                            // scan has finished yet, the code does not fall back to Wi-Fi; it
                            // waits for a later cycle. Once the scan is done, or the device is
                            // unavailable, an MB miss falls back to Wi-Fi.
                            if (network == null && IsMBDeviceAvailable && !_mbNetworkScanDone)
                            {
                                if (troubleshootLog != null)
                                {
                                    troubleshootLog.TroubleshootInfo("AUTOCONNECT_NO_MBDEVICE");
                                }
                                _log.Info("MB device available. Waiting for MB network detection. Will autoconnect in next scan cycle if MB network available");
                            }
                            else if (network == null)
                            {
                                if (troubleshootLog != null)
                                {
                                    troubleshootLog.TroubleshootInfo("AUTOCONNECT_NO_MBNETWORK");
                                }
                                // Fallback also happens when the MB cap was reached, because the
                                // MB selector then returns null.
                                _log.Info("MB network not found, looking for WiFi network.");
                                network = GetWiFiNetworkForAutoconnect(networks, troubleshootLog);
                                if (network == null)
                                {
                                    if (troubleshootLog != null)
                                    {
                                        troubleshootLog.TroubleshootInfo("AUTOCONNECT_NO_WIFINETWORK");
                                    }
                                    _log.Info("WiFi network is not found.");
                                }
                            }
                            else _log.Info("MB network is found.");
                        }
                    }
                    else if (AutoConnectToWiFiEnabled && !AutoConnectToMBEnabled)
                    {
                        // When only one media is enabled there is no fallback; a miss returns
                        // null.
                        _log.Info("Only WiFi is configured for autoconnect.");
                        network = GetWiFiNetworkForAutoconnect(networks, troubleshootLog);
                        if (network == null)
                        {
                            if (troubleshootLog != null)
                            {
                                troubleshootLog.TroubleshootInfo("AUTOCONNECT_NO_WIFINETWORK");
                            }
                            _log.Info("WiFi network is not found.");
                        }
                    }
                    else if (!AutoConnectToWiFiEnabled && AutoConnectToMBEnabled)
                    {
                        _log.Info("Only MB is configured for autoconnect.");
                        network = GetMBNetworkForAutoconnect(networks, troubleshootLog);
                        if (network == null)
                        {
                            if (troubleshootLog != null)
                            {
                                troubleshootLog.TroubleshootInfo("AUTOCONNECT_NO_MBNETWORK");
                            }
                            _log.Info("MB network is not found.");
                        }
                    }
                }
            }
            return network;
        }

        /// <summary>
        /// Returns the first Wi-Fi network, in list order, whose provider type is enabled and whose
        /// name differs from _currentNetworkToAutoconnect. It must also allow connect and
        /// auto-connect and pass the GIS filter. Disallowed networks are not checked for Wi-Fi.
        /// Returns null once the retry cap is reached.
        /// </summary>
        private OpenMobileNetwork GetWiFiNetworkForAutoconnect(List<OpenMobileNetwork> networks, ITroubleShootLog troubleshootLog)
        {
            OpenMobileNetwork network = null;
            // Example: after three dispatched Wi-Fi requests the counter is 3, and 3 >= 3 returns
            // null without scanning.
            if (_currentNumOfRetriesWiFi >= MAX_WIFI_RETRIES)
            {
                _log.Info("max number of attempts for WiFi - {0} - is reached.", MAX_WIFI_RETRIES);
                return network;
            }

            // Calls FindAll on the list it is given, so callers pass a non-null list.
            var wifiNetworks = networks.FindAll(omn => omn.MediaType == EnumMediaType.WiFi);
            if (wifiNetworks != null && wifiNetworks.Count > 0)
            {
                string availNetworkList = string.Empty;
                // Builds a comma-joined "name Score=n" list for the troubleshoot log only;
                // selection does not use scores and relies on list order.
                foreach (var omNtwk in wifiNetworks)
                {
                    if (string.IsNullOrEmpty(availNetworkList))
                    {
                        availNetworkList = string.Format("{0} Score={1}", omNtwk.NetworkName, omNtwk.GrandTotalScore);
                    }
                    else
                    {
                        availNetworkList = string.Format("{0},{1} Score={2}", availNetworkList, omNtwk.NetworkName, omNtwk.GrandTotalScore);
                    }
                }
                if (troubleshootLog != null)
                {
                    troubleshootLog.TroubleshootInfo("AUTOCONNECT_AVAILABLE_WIFI_NETWORKS", availNetworkList);
                }
                foreach (var omNtwk in wifiNetworks)
                {
                    var ntwkProvider = omNtwk.NetworkProvider;

                    if (_networkTypesToConnect.Contains(ntwkProvider))
                    {
                        if(!omNtwk.NetworkName.Equals(_currentNetworkToAutoconnect)
                                && omNtwk.AllowConnect && omNtwk.AllowAutoConnect)
                        {
                            // A GIS network is excluded only when the registry flag is set.
                            // Otherwise GIS networks are treated like any other network.
                            if (!IgnoreGISNetworks() || !IsGISNetwork(omNtwk))
                            {
                                network = omNtwk;
                                _log.Info("returning WiFi network {0}.", omNtwk.NetworkName);
                                break;
                            }
                        }
                    }
                }
            }
            return network;
        }

        /// <summary>
        /// Returns the first MB network not in DisallowedNetworks that allows connect and
        /// auto-connect, then drops it if it is roaming and roaming auto-connect is off. Later
        /// entries are not tried after that drop. Returns null once the MB retry cap (2) is
        /// reached.
        /// </summary>
        private OpenMobileNetwork GetMBNetworkForAutoconnect(List<OpenMobileNetwork> networks, ITroubleShootLog troubleshootLog)
        {
            OpenMobileNetwork network = null;
            if (_currentNumOfRetriesMB >= MAX_MB_RETRIES)
            {
                _log.Info("max number of attempts for MobileBroadband - {0} - is reached.", MAX_MB_RETRIES);
                return network;
            }

            var MBNetworks = networks.FindAll(omn => omn.MediaType == EnumMediaType.MobileData);
            if (MBNetworks != null && MBNetworks.Count > 0)
            {
                string availNetworkList = string.Empty;
                foreach (var omNtwk in MBNetworks)
                {
                    if (string.IsNullOrEmpty(availNetworkList))
                    {
                        availNetworkList = string.Format("{0} Score={1}", omNtwk.NetworkName, omNtwk.GrandTotalScore);
                    }
                    else
                    {
                        availNetworkList = string.Format("{0},{1} Score={2}", availNetworkList, omNtwk.NetworkName, omNtwk.GrandTotalScore);
                    }
                }
                if (troubleshootLog != null)
                {
                    troubleshootLog.TroubleshootInfo("AUTOCONNECT_AVAILABLE_MB_NETWORKS", availNetworkList);
                }
                foreach (var omNtwk in MBNetworks)
                {
                    var UnqiueNtwkId = omNtwk.GetUniqueNetworkId();
                    if (omNtwk.MediaType == EnumMediaType.MobileData
                            && !DisallowedNetworks.Contains(UnqiueNtwkId)
                                && omNtwk.AllowConnect && omNtwk.AllowAutoConnect)
                    {
                        network = omNtwk;
                        break;
                    }
                }
                if (network != null)
                {
                    // The chosen network's inner Network is read as an MBNetwork to get the
                    // roaming status.
                    var mbNetwork = network.Network as MBNetwork;
                    if (troubleshootLog != null)
                    {
                        troubleshootLog.TroubleshootInfo("AUTOCONNECT_MB_NETWORK_ROAMING_STATUS", ((EnumMBNetworkRoamingType)mbNetwork.RoamingStatus).ToString());
                    }
                    // Both preferred roaming and plain roaming count as roaming.
                    if (mbNetwork.RoamingStatus == EnumMBNetworkRoamingType.PreferredRoaming ||
                        mbNetwork.RoamingStatus == EnumMBNetworkRoamingType.Roaming)
                    {
                        if (!AutoConnectToRoamingMBNetworks)
                        {
                            _log.Info("AutoConnect to Roaming MB Network is not allowed");
                            network = null;
                        }
                    }
                }
            }
            return network;
        }

        /// <summary>
        /// Flag determines whether GIS networks are candidates for autoconnect or not.
        /// </summary>
        /// <returns></returns>
        private bool IgnoreGISNetworks()
        {
            // Only the value "True" (any case) under the client registry path enables the filter.
            // A missing, empty or other value leaves GIS networks eligible.
            var result = false;
            var gisFlagInRegistry = sydeTix.galroLor.ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AutoConnect_IgnoreGIS");
            if (!string.IsNullOrEmpty(gisFlagInRegistry))
            {
                if (gisFlagInRegistry.Equals("True", StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// A network counts as GIS when its DirAuthMethod starts with "GI". The check is
        /// case-sensitive, and a null method gives false.
        /// </summary>
        private bool IsGISNetwork(OpenMobileNetwork ntwk)
        {
            return ntwk != null
                && ntwk.DirAuthMethod != null
                && ntwk.DirAuthMethod.StartsWith("GI");
        }

        /// <summary>
        /// True when at least one UI process is registered. It reads the same lock that SetUIReady
        /// writes under.
        /// </summary>
        private bool IsUIRunning()
        {
            bool uiReady;
            lock (_uiProcessesReady)
            {
                uiReady = _uiProcessesReady.Count > 0;
            }

            return uiReady;
        }

        private bool IsOMLiteRunning()
        {
            return IsProcessRunning("OMLite");
        }

        private bool IsiMobilityRunning()
        {
            return IsProcessRunning("iMobility");
        }

        /// <summary>
        /// Process names are matched without extension. Any process of that name in the session's
        /// view counts.
        /// </summary>
        private bool IsProcessRunning(string processName)
        {
            var processList = Process.GetProcessesByName(processName);
            return processList != null && processList.Length > 0;
        }

        /// <summary>
        /// Returns true when any network's connection state is other than Disconnected or
        /// LinkLocal, or when any Ethernet network is present. Example: one Wi-Fi network at
        /// LinkLocal plus one Ethernet entry gives true because of the Ethernet entry. A null list
        /// gives false.
        /// </summary>
        private bool AnyNetworkConnecting(List<OpenMobileNetwork> networks)
        {
            var isNetworkConnecting = false;
            bool isNetworkFound = false;
            if (networks != null)
            {
                // Reads om.Network.ConnectionState for every entry, so each entry needs a non-null
                // Network.
                var connNetworks = networks.FindAll(om => ((om.Network.ConnectionState != ConnectionState.Disconnected) && (om.Network.ConnectionState != ConnectionState.LinkLocal)));
                isNetworkConnecting = (connNetworks != null && connNetworks.Count > 0);


                var mediaNetworks = networks.FindAll(om => ((om.MediaType == EnumMediaType.Ethernet)));
                isNetworkFound = (mediaNetworks != null && mediaNetworks.Count > 0);

            }

            _log.Verbose("NetworkConnecting : {0} <-> ENetFound : {1}", isNetworkConnecting, isNetworkFound);

            if (isNetworkConnecting)
                return true;
            else
                return isNetworkFound;
        }
       
        /// <summary>
        /// A null supported-media list counts as all initialized. Undefined entries are skipped,
        /// and NotSupported counts as ready. The first handler in any other non-Initialized state
        /// makes the result false.
        /// </summary>
        private bool SupportedMediaHandlersInitialized()
        {
            var allMediaInitalized = true;

            var supportedMedia = sydeTix.ConfigMgr.ConfigManager.ConfigManagerInstance.GetSupportedMedia();
            if (supportedMedia != null)
            {
                var mediaManager = MSMediaManager.GetInstance;
                foreach (var mediaType in supportedMedia)
                {
                    if (mediaType != EnumMediaType.Undefined)
                    {
                        var state = mediaManager.GetMediaHandlerState(mediaType);
                        if (state != EnumMediaHandlerState.NotSupported && state != EnumMediaHandlerState.Initialized)
                        {
                            _log.Verbose("MediaHandler: {0} not initialized yet. So NO Auto-Connect.", mediaType);
                            allMediaInitalized = false;
                            break;
                        }
                    }
                }
            }
            return allMediaInitalized;
        }

        #region Event Handlers
        /// <summary>
        /// Forwards UI readiness reports to SetUIReady by process id.
        /// </summary>
        private void HandleUIAvailableEvent(sydeTix.MobilityService.Events.UIAvailableEvent evt)
        {
            var processId = evt.ProcessId;
            var uiReady = evt.Initialized;

            SetUIReady(processId, uiReady);
        }

        /// <summary>
        /// Registers or removes a UI process under the dictionary lock, and acts only when the
        /// reported state differs from the registered one. A repeated ready report for the same id
        /// therefore does nothing. Exceptions are logged and swallowed, so a process that already
        /// exited leaves the dictionary unchanged.
        /// </summary>
        private void SetUIReady(int processId, bool isReady)
        {
            lock(_uiProcessesReady)
            {
                try
                {
                    Process process;
                    var isRegistered = _uiProcessesReady.TryGetValue(processId, out process);
                    _log.Info("SetUIReady [{0}] {1}->{2}", processId, isRegistered, isReady);
                    if (isRegistered != isReady)
                    {
                        if(isReady)
                        {
                            process = Process.GetProcessById(processId);
                            if (process != null)
                            {
                                _log.Info("UI Process [{0}] '{1}' is ready", processId, process.ProcessName);
                                // EnableRaisingEvents is required for Exited to fire. The handler
                                // unregisters the process when it ends, even without a not-ready
                                // report.
                                process.EnableRaisingEvents = true;
                                process.Exited += (sender, e) => SetUIReady(processId, false);
                                _uiProcessesReady[processId] = process;
                                // A newly ready UI gives auto-connect a fresh start: the allowed
                                // flag is set and both retry counters are reset.
                                Allowed2AutoConnect = true;
                                _currentNumOfRetriesMB = 0;
                                _currentNumOfRetriesWiFi = 0;
                            }
                            else
                            {
                                _log.Info("UI Process [{0}] could not be found",processId);
                            }
                        }
                        else
                        {
                            // Removing an entry also disposes the stored Process, so that object
                            // must not be used elsewhere after this.
                            _log.Info("UI Process [{0}] '{1}' is no longer ready", processId, process.ProcessName);
                            _uiProcessesReady.Remove(processId);
                            process.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }
        }

        #endregion Event Handlers

        /// <summary>
        /// Updates the gate, the retry counters and DisallowedNetworks from connection results. The
        /// event types are tested in turn. Disconnected, connected and connect-failure events
        /// return right after their block, while link-failure and link-local events fall through to
        /// the later checks.
        /// </summary>
        private void HandleConnectionEvent(ConnectionEvent evt)
        {
            _log.Verbose("Receiving Connection Event: {0}", evt.Name);

            if (evt is DisconnectedEvent)
            {
                var disconnEvt = (DisconnectedEvent)evt;
                // User, suspend, logoff, unknown and default reasons block auto-connect until
                // something re-allows it.
                switch (disconnEvt.DisconnectReason)
                {
                    case EnumDisconnectReason.USER_DISCONNECTED:
                    case EnumDisconnectReason.DISCONNECT_ON_SUSPEND:
                    case EnumDisconnectReason.WINDOWS_LOGOFF:
                    case EnumDisconnectReason.UNKNOWN:
                    case EnumDisconnectReason.DEFAULT_DISCONNECT_REASON:
                        _log.Info("Disconnected Reason={0}. So Noooooo Autoconnect.", disconnEvt.DisconnectReason);
                        Allowed2AutoConnect = false;
                        break;
                    // Any other reason is treated as a dropped connection: auto-connect is allowed
                    // and a fresh network list is requested at once.
                    default:
                        _log.Info("User did not disconnect. Connection might have dropped, so autoconnecting ...");
                        Allowed2AutoConnect = true;
                        var reqForAutoConnectEvt = new RequestForNetworksToAutoConnect();
                        MobilityEngineEventDispatcher.DispatchEvent(reqForAutoConnectEvt);
                        break;
                }
                return;
            }
            if (evt is ConnectedEvent)
            {
                var connEvt = (ConnectedEvent)evt;
                var ntwkId = ((ConnectionEvent)connEvt).NetworkId;

                _log.Info("Connected to a Network {0}. Resetting WiFi and MB retries", ntwkId);

                // A successful connection clears the network's own disallowed entry, so it can be
                // auto-connected again after a later drop.
                if (DisallowedNetworks.Contains(ntwkId))
                {
                    DisallowedNetworks.Remove(ntwkId);
                    _log.Info("Removing network={0} from disallowed networks.", ntwkId.NetworkName);
                }
                
                _currentNumOfRetriesMB = 0;
                _currentNumOfRetriesWiFi = 0;

                // A user-initiated connect re-allows auto-connect. An automatic connect leaves the
                // flag as it was.
                if (connEvt.UserConnect)
                {
                    Allowed2AutoConnect = true;
                }
                return;
            }

            if (evt is ConnFailureEvent)
            {
               var false2AcEvt = (ConnFailureEvent)evt;
               // Only empty credentials or an undefined campus network put the network on the
               // disallowed list. Other failure reasons change nothing.
               if (false2AcEvt.FailureReason == ConnectionFailure.EmptyCredentialsFailure || false2AcEvt.FailureReason == ConnectionFailure.CampusNetworkNotDefined)
               {
                    if (!DisallowedNetworks.Contains(((ConnectionEvent)false2AcEvt).NetworkId))
                    {
                       _log.Info("Connection failure reason={0}. Adding {1} to disallowed networks", false2AcEvt.FailureReason, ((ConnectionEvent)false2AcEvt).NetworkId.NetworkName); 
                       DisallowedNetworks.Add(((ConnectionEvent)false2AcEvt).NetworkId);
                    }
                    Allowed2AutoConnect = true;                    
                }
               return;
            }
            if (evt is LinkFailureEvent)
            {
                var linkFailureEvt = (LinkFailureEvent)evt;
                // Only permanent link failures disallow the network; transient ones are ignored.
                if (linkFailureEvt.IsPermanentFailure)
                {
                    if (!DisallowedNetworks.Contains(((ConnectionEvent)linkFailureEvt).NetworkId))
                    {
                        _log.Info("Link failure. Adding {0} to disallowed networks", ((ConnectionEvent)linkFailureEvt).NetworkId);
                        DisallowedNetworks.Add(((ConnectionEvent)linkFailureEvt).NetworkId);
                    }
                    Allowed2AutoConnect = true;
                }
            }
            // A limited-connectivity network is disallowed while still connected, so MB selection
            // will not pick it if this connection drops.
            if (evt is LinkLocalEvent)
            {
                if (!DisallowedNetworks.Contains(evt.NetworkId))
                {
                    _log.Info("Network has Limited Connectivity. Adding {0} to disallowed networks so that it won't be picked up if this connection drops.", evt.NetworkId);
                    DisallowedNetworks.Add(evt.NetworkId);
                }
            }


            // Without a UI, and only when the always-on policy holds, a credentials dialog is
            // shown through the command proxy and its result is read from a bus variable.
            if (evt is AutoConnectEmptyCredsEvent)
            {
                var autoconnectemptycreds = (AutoConnectEmptyCredsEvent)evt;
                if (!IsUIRunning() && AutoConnectAlwaysOnPolicy())
                {
                    var resultCount = "";
                    // The result variable is deleted first so that a value from an earlier prompt
                    // cannot be read as this prompt's answer.
                    var setResultCount = "var /delete credACPromptResult";
                    var badResponse = sydeTix.EPcmdHelper.EPCmdProxy.Instance.ExecuteEPCmd(setResultCount, out resultCount);

                    var showdialog = "sydeTix.UI.CredentialsDialog " + autoconnectemptycreds.AccountName + " credACPromptResult";
                    var response = sydeTix.EPcmdHelper.EPCmdProxy.Instance.ExecuteEPCmd(showdialog, out resultCount);
                    if (response == 0)
                    {
                        // Polls every 2000 ms, up to 60 times, which is 120 s. The handler thread
                        // blocks for that time. "OK" allows auto-connect and "Cancel" blocks it;
                        // on timeout or any other value the flag is left unchanged.
                        for (int i = 0; i < 60; i++)
                        {
                            System.Threading.Thread.Sleep(2000);
                            var getResultCount = "var /get credACPromptResult";
                            var getResponse = sydeTix.EPcmdHelper.EPCmdProxy.Instance.ExecuteEPCmd(getResultCount, out resultCount);
                            if (getResponse == 0)
                            {
                                if (resultCount.Equals("OK"))
                                {
                                    Allowed2AutoConnect = true;
                                    break;
                                }
                                if (resultCount.Equals("Cancel"))
                                {
                                    Allowed2AutoConnect = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else if (evt is PreAutoConnectEvent)
            {
                // Before an auto-connect begins, further auto-connects are blocked and
                // explicit-request mode ends.
                Allowed2AutoConnect = false;
                IgnoreSettingsIfDisabled = false;
            }
        }

        /// <summary>
        /// Dispatches auto-connect control events. Explicit, inherited and forced requests,
        /// pause/resume, failures and empty-credentials requests are handled in turn, and each
        /// adjusts Allowed2AutoConnect or IgnoreSettingsIfDisabled before or instead of a connect.
        /// </summary>
        private void HandleAutoConnectEvents(AutoConnectEvent evt)
        {
            if (evt is ExecuteAutoConnectEvent)
            {
                var AutoConnectEvt = evt as ExecuteAutoConnectEvent;
                // Setting both flags before PerformAutoConnect means an explicit request skips the
                // allowed gate and picks the first offered network. It remains subject to the
                // other preconditions.
                IgnoreSettingsIfDisabled = true;
                Allowed2AutoConnect = true;
                
                PerformAutoConnect(AutoConnectEvt.Networks, "app_action");
            }
            else
            {
                if (evt is AutoConnectOnInheritedNetworkEvent)
                {
                    var acEvt = evt as AutoConnectOnInheritedNetworkEvent;
                    Allowed2AutoConnect = true;
                    // The allowed flag is forced on first, so only the other preconditions or
                    // disabled settings can make this return false.
                    if (!PerformAutoConnect(acEvt.Networks, acEvt.Network2AutoConnect, "auto"))
                    {
                        // When the inherited auto-connect did not proceed, a system bus variable
                        // is set to true.
                        EPcmdHelper.BusVariable variable = new EPcmdHelper.BusVariable("linkedOnlyToiPassNetwork", true.ToString(),EPcmdHelper.EnumVarMode.System);
                        EPcmdHelper.EPCmdProxy.Instance.SetBusVariable(variable, true);
                    }
                }
                else
                {
                    if (evt is ExecuteForceAutoConnectEvent)
                    {
                        var acEvt = evt as ExecuteForceAutoConnectEvent;
                        PerformForceAutoConnect(acEvt.Network2ForceAutoConnect);
                
                    }
                    else if (evt is PauseAutoConnectEvent)
                    {
                        Allowed2AutoConnect = false;
                    }
                    else if (evt is ResumeAutoConnectEvent)
                    {
                        Allowed2AutoConnect = true;
                    }
                    else if (evt is AutoConnectFailedEvent)
                    {
                        Allowed2AutoConnect = true;
                        IgnoreSettingsIfDisabled = false;
                    }
                    else if (evt is EmptyCredentialsAutoconnectRequestEvent)
                    {
                        // Forwards the notification only once: the flag is cleared before
                        // dispatch, so later requests are dropped until something re-allows
                        // auto-connect.
                        if (Allowed2AutoConnect)
                        {
                            Allowed2AutoConnect = false;
                            var rqstEvent = evt as EmptyCredentialsAutoconnectRequestEvent;
                            var emptyCredsEvt = new NotifyEmptyCredsAutoConnectRequestEvent(rqstEvent.Network.GetUniqueNetworkId(),
                                                                                            rqstEvent.AccountName,
                                                                                            rqstEvent.AuthMethod,
                                                                                            rqstEvent.EmptyCredentialsFailure);
                            MobilityEngineEventDispatcher.DispatchEvent(emptyCredsEvt);
                        }
                        else
                        {
                            _log.Info("Allowed2AutoConnect = false, NotifyEmptyCredsAutoConnectRequestEvent will not be sent");
                        }
                        // Explicit-request mode ends here whether or not the notification was
                        // sent.
                        IgnoreSettingsIfDisabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads settings after a client profile update and rewrites the combined enabled flag to
        /// the touch detector's data. The roaming flag also counts as enabled here. Failures are
        /// logged, not thrown.
        /// </summary>
        private void HandleProfileUpdateEvents(sydeTix.EngineDefinitions.ClientUpdateEventArg updateArg)
        {
            try
            {
                //Reload autoconnect settings
                LoadAutoConnectSettings();

                //Trigger Autoconnect on a local event
                var _winTouchDetector = WinTouchDetector.GetInstance();
                var _tempData = WinTouchInteropData.GetExistingData();
                _tempData.Autoconnect = AutoConnectToWiFiEnabled || AutoConnectToMBEnabled || AutoConnectToRoamingMBNetworks ;
                _winTouchDetector.SetData(_tempData);
            }
            catch (Exception ex)
            {
                _log.Error("Exception in writing autoconnect settings in winTouchDetector,details:{0}", ex.Message);
            }
        }



        /// <summary>
        /// Tracks the MB media state. A device update with MB auto-connect enabled re-allows
        /// auto-connect and resets the MB scan flag and MB retries. An MB networks-available event
        /// marks the scan done. Events for other media are ignored.
        /// </summary>
        private void HandleMediaManagerEvents(MSMediaManagerEvent evt)
        {
            if (evt is MSMediaHandlerDeviceEvent)
            {
                var MediaManagerevt = evt as MSMediaHandlerDeviceEvent;
                _log.Info("Device Event : {0}, {1}", evt.Media, MediaManagerevt.DeviceEvent.DeviceEvent);
                if (MediaManagerevt.Media == EnumMediaType.MobileData)
                {
                    // Settings are reloaded first so that the AutoConnectToMBEnabled test below
                    // uses current configuration.
                    LoadAutoConnectSettings();
                    if (MediaManagerevt.DeviceEvent.DeviceEvent == EnumDeviceEvent.EnumDeviceUpdated && AutoConnectToMBEnabled)
                    {
                        Allowed2AutoConnect = true;
                        _log.Info("Resetting MB retries.");
                        _mbNetworkScanDone = false;
                        _currentNumOfRetriesMB = 0;
                    }
                }
            }
            else
            {
                if (evt is MSMediaHandlerNetworksAvailableEvent)
                {
                    var process = evt as MSMediaHandlerNetworksAvailableEvent;
                    if (process.Media == EnumMediaType.MobileData)
                    {
                        // Once set, an MB-preferred selection that finds no MB network falls back
                        // to Wi-Fi.
                        _mbNetworkScanDone = true;
                    }
                }
            }
        }

        #endregion Events

        #region Delegates
        /// <summary>
        /// These delegate types wrap the handler methods passed to the dispatcher in RegisterEvents
        /// and UnRegisterEvents. Each one's parameter type names the event family its handler
        /// receives.
        /// </summary>
        private delegate void AutoConnectDelegate(AutoConnectEvent evt);

        private delegate void ConnectionEventDelegate(ConnectionEvent evt);

        private delegate void MediaHandlerDeviceEventDelegate(MSMediaManagerEvent evt);

        private delegate void NetworkReadyDelegate(NetworksReadyEvent evt);

        private delegate void UIAvailableDelegate(UIAvailableEvent evt);
        #endregion

        
    }
}
