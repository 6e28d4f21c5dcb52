/*
 * Main window view model: a single shared instance tracks the network list, internet, VPN, office,
 * DSL, mobile broadband and flight-mode state, and turns them into status text, window mode, tray
 * icon and button states for binding. The static constructor creates the instance in the
 * INITIALIZING form status. Init then attaches a window, sets up handlers and controls, and queues
 * SDK, device and mobile broadband subscriptions on their own dispatchers. SetInternetStatus runs
 * on the UI dispatcher. It derives the status code, window mode and connection flags from the
 * network collections, logs state changes, and then refreshes the tray icon and DSL text. Setters
 * raise change notifications through SetValue and often re-query command availability.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using iMobility.Brokers;
using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using iMobility.View;
using sydeTix;
using sydeTix.BasicStructs;
using sydeTix.CDRLib;
using sydeTix.ClientDefinitions;
using sydeTix.ClientUtilitySDK;
using sydeTix.ConnectivitySDK;
using sydeTix.Logger;
using sydeTix.Presentation.Threading;
using sydeTix.PluginConstants;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Constants;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    public partial class MainWindowViewModel : BaseWindowViewModel
    {
        static readonly IAppLog _log = new AppLog(string.Empty, logWithCallerInfo: true);
        /// <summary>
        /// Property names raised together whenever either internet flag changes, because
        /// ConnectionSummary and the SMS, RSS and search enable flags are read from those flags.
        /// </summary>
        static readonly string[] _connectedToInternetProps = new[] { "ConnectedToInternet", "ConnectionSummary", "EnableSMSControl", "EnableRSSControl", "EnableSearchControl" };
        /// <summary>
        /// Managers and brokers are static, so every use in this class goes through the same
        /// objects.
        /// </summary>
        static readonly IConnectivityManager _connectivityMgr = new ConnectivityManager();
        static readonly IClientUtilityMgr _utilityMgr = new ClientUtilityMgr();
        static readonly ConnectivityBroker _connBroker = new ConnectivityBroker();
        static readonly NetworkBroker _networkBroker = new NetworkBroker();
        static readonly TimeSpan _vpnStatusTimeout = TimeSpan.FromSeconds(5);             // seconds for just "VPN connected" to show
        static readonly TimeSpan _vpnErrorTimeout = TimeSpan.FromSeconds(10);             // seconds to show "Error establishing VPN connection"
        /// <summary>
        /// Builds the single Instance before any static member is used. FormStatus stays
        /// INITIALIZING until Init sets CLEAR_MESSAGE.
        /// </summary>
        static MainWindowViewModel()
        {
            Instance = new MainWindowViewModel
            {
                FormStatus = EnumFormStatus.INITIALIZING
            };
        }

        /// <summary>
        /// Lookup of network objects by their unique network id.
        /// </summary>
        readonly Dictionary<UniqueNetworkId, Network> _networksByUid = new Dictionary<UniqueNetworkId, Network>();

        readonly ObservableCollectionEx<Network> _networks = new ObservableCollectionEx<Network>();
        readonly ObservableCollectionEx<Network> _topNetworks = new ObservableCollectionEx<Network>(3);
        readonly ObservableCollectionEx<Network> _dslNetworks = new ObservableCollectionEx<Network>();
        readonly ObservableCollectionEx<Network> _hiddenNetworks = new ObservableCollectionEx<Network>();

        Network _recommendedNetwork;
        Network _selectedNetwork;
        Network _systemTraySelectedNetwork;
        Network _currentMBNetwork;
        HotNetwork _hotNetwork;

        readonly Dictionary<Network, Action> _networkUpdateCallbacks = new Dictionary<Network, Action>();

        /// <summary>
        /// Refresh timer ticking every 0.3 seconds at Background priority on the SDK dispatcher,
        /// created disabled. While it is enabled and no networks are listed, SetInternetStatus
        /// reports searching instead of no networks available.
        /// </summary>
        readonly DispatcherTimer _requestRefreshTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.3), DispatcherPriority.Background, OnPostRefreshRequest, App.SdkDispatcher) { IsEnabled = false };

        EnumSysTrayIcon _sysTrayIcon = EnumSysTrayIcon.NoNetworks;
        /// <summary>
        /// Last network state written to the session log, kept as an int. A message is logged only
        /// when the state differs, and it starts at 0.
        /// </summary>
        int _networkState;

        string _statusMessageText = string.Empty;

        EnumStatusCode _statusCode;
        EnumWindowMode _userSelWindowMode;
        EnumWindowMode _windowMode = EnumWindowMode.Search;

        bool _showMoreNetworks;

        bool _connectedToInternetViaNetwork;
        bool _connectedToInternetViaDial;

        bool _isMBConnectionActive;

        bool _connectedToVPN;
        bool _connectedToCorp;
        string _corpNetworkDisplayName = "Office";
        bool _connectedToDSL;
        string _dslStatus;
        bool _isFlightModeOn;

        bool _isProfileReloading;
        bool _isProfileConfigEnabled;
        bool _isSMSConfigured;
        bool _isSMSSupported;
        bool _isSMSDeviceReady;

        About _about;

        MainWindow _window;
        ActivationWindow _activationWindow;
        EnumMobilityServiceMode _systemMode = EnumMobilityServiceMode.NotRunning;
        readonly BindableObject _obyPopup = new BindableObject();

        readonly ConnectionStatusVMItem _mbssStatus = new ConnectionStatusVMItem();
        readonly ConnectionStatusVMItem _connectionStatus = new ConnectionStatusVMItem { ConnectionStatusTitle = ConnMgrTitle };

        BrowserLoginVMHelper _browserLoginHelper;

        OptionsPanelWindow _optionsPanelWindow;
        UserConsentVM _userConsentVM;
        WiFiSecurityKeyViewModel _secKeyVM;
        TokenPromptVM _tokenPromptVM;
        GeneratePasscode _generatePasscodeWindow = null;

        Window _helpWindow = null;

        Window _dialWindow = null;
        DialControl _dialControl = null;

        DispatcherEx _helpDispatcher = null;
        SmartCardPinPromptVM _scPinPromptVM;

        EventHandler _primaryHandler;
        /// <summary>
        /// The queue is wrapped by Queue.Synchronized so several threads can enqueue and dequeue.
        /// The semaphore starts at zero with an Int32.MaxValue limit, so its count can track one
        /// release per queued item.
        /// </summary>
        readonly Queue _eventQueue = Queue.Synchronized(new Queue());
        readonly Semaphore _eventQueueSignal = new Semaphore(0, Int32.MaxValue);
        Thread _eventProcessor;

        int _lastEventId = -1;
        string _lastConnectionMessageLogged;
        EventHandler _secondaryHandler;

        CultureInfo _currentCulture = Thread.CurrentThread.CurrentUICulture;

        bool _enableConnectButton;
        bool _enableDisconnectButton;

        string _rssfeedUri = String.Empty;
        TimeSpan _rssUpdateInterval = TimeSpan.FromMinutes(2);

        /// <summary>
        /// View choice is read once from UISettings when the instance is built.
        /// </summary>
        bool _showDial = (UISettings.Instance.SelectedView == sydeTix.Constants.EnumClientView.Dial);
        string _selectedView = UISettings.Instance.SelectedView.ToString();

        bool _isToolbarBackgroundMiddleContent;
        bool _isToolbarBackgroundColorSet;
        Brush _toolbarButtonTextColor = Brushes.White;
        bool _allowBackgroundTransparency;

        ImageSource _rebrandLogoImage;
        ImageSource _enterpriseLogoImage;

        Visibility _buttonConnectVisibility;
        Visibility _buttonDisconnectVisibility = Visibility.Hidden;
        bool _showAppToolBar;
        bool _showRebrandLogo;
        bool _showiPassLogo;
        bool _showEnterpriseLogo;
        bool _showPoweredByLogo;
        bool _showTitle;
        bool _showHelp;
        bool _showHelpEx;
        string _helpExDescription;
        string _helpExFilename;

        bool _enableSMSControl;
        bool _enableRSSControl;
        bool _enableSearchControl;

        Visibility _panelSMSVisibility = Visibility.Collapsed;
        Visibility _panelRSSVisibility = Visibility.Collapsed;
        Visibility _panelSearchVisibility = Visibility.Collapsed;

        CMenuEnabledState _menuEnabledState = new CMenuEnabledState();

        VpnConnectionState _vpnConnectionState;
        ConnectionStatusVMItem _vpnStatus = new ConnectionStatusVMItem();
        string _lastVpnMessageLogged;

        /// <summary>
        /// Pending dispatcher operations, each mapped to an associated object.
        /// </summary>
        Dictionary<DispatcherOperation, object> _dispatcherOps = new Dictionary<DispatcherOperation, object>();
        readonly DispatcherTimer _punkTimer = new DispatcherTimer();
        ManagedTimer _setTitleTimer;
        Func<string> _getTitleCallback;

        EnumTest _testMode = EnumTest.None;
        Dictionary<EnumTest, Action> _testOptions;
        RelayCommand _testStartCommand;
        bool? _armed = null;
        bool _underway = false;

        /// <summary>
        /// Protected, so outside code reaches the object through Instance. Commands are created
        /// here, before Init binds a window.
        /// </summary>
        protected MainWindowViewModel()
        {
            InitCommands();
        }

        #region === Methods ===

        /// <summary>
        /// Every call rebinds the window and refreshes transparency and culture. The block below
        /// runs only while IsInitialized is false, so handlers and subscriptions are not set up
        /// again.
        /// </summary>
        public void Init(MainWindow window)
        {
            _window = window;

            ConnectionStatusViewModel.Instance.InitParent(_window, this);

            AllowBackgroundTransparency = App.AllowBackgroundTransparency;
            CurrentCulture = Thread.CurrentThread.CurrentUICulture;

            if (!IsInitialized)
            {
                // The connection handler is prepared before InitSubscriptions registers
                // ConnectionEventHandler with the connectivity manager.
                InitConnectionEventHandler();
                InitControls();
                InitSubscriptions();
                FormStatus = EnumFormStatus.CLEAR_MESSAGE;
                // After leaving the initializing status, the internet-related properties are
                // raised so bindings re-read ConnectionSummary and the enable flags.
                // InvalidateRequerySuggested then makes WPF re-evaluate CanExecute on commands.
                OnPropertiesChanged(_connectedToInternetProps);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        void InitSubscriptions()
        {
            // Each group is queued with BeginInvoke, so this returns before any subscription
            // exists, and each group registers on its own dispatcher thread.
            App.SdkDispatcher.BeginInvoke(InitSdkSubscriptions);
            App.DeviceDispatcher.BeginInvoke(InitDeviceSubscriptions);
            App.MbDispatcher.BeginInvoke(InitMbSubscriptions);
        }

        void InitSdkSubscriptions()
        {
            _connectivityMgr.SubscribeConnectionUpdates(ConnectionEventHandler);
            _utilityMgr.SubscribeClientUpdateEvent(OnConfigFileUpdateProgressEvent);
            _utilityMgr.SubscribeConfigFileUpdate(OnConfigFileUpdatedEvent);
            _utilityMgr.SubscribeACAProgressEvent(OnAcaProgressEvent);
            _utilityMgr.SubscribeProvisionProgressEvent(OnProvisionProgressEvent);
       }

        void InitDeviceSubscriptions()
        {
            SdkCache.SubscribeDeviceUpdates(OnDeviceUpdate);
        }

        void InitMbSubscriptions()
        {
            SdkCache.SubscribeSIMStateUpdates(OnSIMStateUpdate);
            SdkCache.SubscribeToMBSSCallbackUpdates(OnMBSSCallbackEvent);
            SdkCache.SubscribeRadioStatusUpdates(OnMBRadioEvent);
            SdkCache.SubscribeToMBSSProfileCallbackUpdates(OnMBSSProfileCallBackEvent);
        }

        /// <summary>
        /// Marshals itself onto the SDK dispatcher when called from another thread and returns at
        /// once, so the body below always runs on that dispatcher.
        /// </summary>
        public void InitializeSDK()
        {
            if (!App.SdkDispatcher.CheckAccess())
            {
                App.SdkDispatcher.BeginInvoke(InitializeSDK);
                return;
            }

            // The cookie is written into App.Cookie by ref. It must be obtained first, because
            // UpdateClientPreference below sends it.
            _utilityMgr.GetCookie(App.ProcessId, ref App.Cookie);
            List<CClientPreference> prefs = new List<CClientPreference>();

            // get client public key from CDR
            CDRManager cdr = CDRManager.CDRManagerInstance;
            byte[] cdrPublicKey = cdr.Remote;

            prefs.Add(new CClientPreference("ClientName", "sydeTix Client"));
            prefs.Add(new CClientPreference("ClientPublicKey", cdrPublicKey));
            // Reports the same view setting that _showDial and _selectedView read.
            prefs.Add(new CClientPreference("ClientView", UISettings.Instance.SelectedView));

            _utilityMgr.UpdateClientPreference(App.Cookie, prefs);
        }

        /// <summary>
        /// Nothing to release here.
        /// </summary>
        protected override void CleanUp()
        {
        }

        #endregion === Methods ===

        #region === Properties ===

        public static MainWindowViewModel Instance { get; protected set; }

        public bool ConnectedToInternet
        {
            // Derived only, with no setter. Its change notification comes from the two setters
            // below through _connectedToInternetProps.
            get { return _connectedToInternetViaNetwork || _connectedToInternetViaDial; }
        }

        public bool ConnectedToInternetViaNetwork
        {
            get { return _connectedToInternetViaNetwork; }
            // When SetValue returns true, command availability is re-queried, since commands can
            // depend on internet access.
            private set { if (SetValue(ref _connectedToInternetViaNetwork, value, _connectedToInternetProps)) CommandManager.InvalidateRequerySuggested(); }
        }

        public bool ConnectedToInternetViaDial
        {
            get { return _connectedToInternetViaDial; }
            internal set { if (SetValue(ref _connectedToInternetViaDial, value, _connectedToInternetProps)) CommandManager.InvalidateRequerySuggested(); }
        }

        public bool IsMBConnectionActive
        {
            get { return _isMBConnectionActive; }
            private set { SetValue(ref _isMBConnectionActive, value, "IsMBConnectionActive"); }
        }

        public bool ConnectedToVPN
        {
            get { return _connectedToVPN; }
            private set { SetValue(ref _connectedToVPN, value, "ConnectedToVPN", "ConnectionSummary"); }
        }

        public bool ConnectedToCorp
        {
            get { return _connectedToCorp; }
            private set { SetValue(ref _connectedToCorp, value, "ConnectedToCorp", "ConnectionSummary"); }
        }

        public String CorpNetworkName
        {
            get { return _corpNetworkDisplayName; }
            private set { SetValue(ref _corpNetworkDisplayName, value, "CorpNetworkName", "ConnectionSummary"); }
        }

        /// <summary>
        /// Checked in priority order. For example, with both office and VPN connected and the
        /// default name, this reads "Connected to Office". Radio off shows only when no connection
        /// state applies.
        /// </summary>
        public String ConnectionSummary
        {
            get
            {
                if (IsInitializing) return StringTable.Get(SRID.Conn_Sum_Initializing, "Initializing...");
                if (ConnectedToCorp) return StringTable.Get(SRID.Conn_Sum_ConnectedToCND, "Connected to {0}", CorpNetworkName);
                if (ConnectedToVPN) return StringTable.Get(SRID.Conn_Sum_ConnectedToVPN, "Connected to VPN");
                if (ConnectedToInternet) return StringTable.Get(SRID.Conn_Sum_ConnectedToInternet, "Connected to Internet");
                if (IsFlightModeOn)
                   return StringTable.Get(SRID.Device_MB_RadioOff, "Mobile Broadband radio off");
                    
                return StringTable.Get(SRID.Conn_Sum_NotConnected, "Not Connected");
            }
        }

        public bool ConnectedToDSL
        {
            get { return _connectedToDSL; }
            private set { SetValue(ref _connectedToDSL, value, "ConnectedToDSL"); }
        }

        public String DSLStatus
        {
            get { return _dslStatus; }
            private set { SetValue(ref _dslStatus, value, "DSLStatus"); }
        }

        public OptionsPanelVM OptionsVM { get { return OptionsPanelVM.Instance; } }
        public ConnectionStatusViewModel ConnectionStatusVM { get { return ConnectionStatusViewModel.Instance; } }
        public ConnectionDetailsVM ConnectionDetailsVM { get { return ConnectionDetailsVM.Instance; } }
        internal CredentialsVM CredentialsVM { get { return CredentialsVM.Instance; } }
        public DialMainPageVM DialVM { get { return DialMainPageVM.Instance; } }
        public RSSFeedVM RSSFeedVM { get { return RSSFeedVM.Instance; } }
        public SMSMessageVM SMSMessageVM { get { return SMSMessageVM.Instance; } }
        public SpeedTestVM SpeedTestVM { get { return SpeedTestVM.Instance; } }
        public UsageMeterVM UsageMeterVM { get { return UsageMeterVM.Instance; } }
        public MBNetworksVM MBNetworksVM { get { return MBNetworksVM.Instance; } }
        public VPNHelper VPNHelper { get { return VPNHelper.Instance; } }

        /// <summary>
        /// False when no window is attached, the window has no status bar part, or the window is
        /// completely hidden.
        /// </summary>
        internal bool HasStatusBar { get { return _window != null && _window.PART_StatusBar != null && !_window.HideWindowCompletely; } }
        internal bool HasConnectionPrompt { get { return _window != null && _window.PART_ConnectionPrompt != null && !_window.HideWindowCompletely; } }

        public bool IsFlightModeOn
        {
            get { return _isFlightModeOn; }
            // On a change, progress and command refresh are queued on the dispatcher, while the
            // SMS reload is called directly on the setter's thread.
            private set
            {
                if (SetValue(ref _isFlightModeOn, value, "IsFlightModeOn", "ConnectionSummary"))
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        ConnectionDetailsVM.UpdateProgress();
                        CommandManager.InvalidateRequerySuggested();
                    });

                    SMSMessageVM.CallLoadSMSMessages();
                }
            }
        }

        void SetInternetStatus(EnumNetworkState networkState)
        {
            // Throws when called off the owning dispatcher thread, because the collections and
            // timer state read here belong to it.
            Dispatcher.VerifyAccess();

            // Captured before any flag is updated, so a drop from connected to not connected can
            // be detected below.
            bool wasConnectedToInternet = ConnectedToInternet;
            EnumStatusCode statusCode;
            EnumWindowMode windowMode;

            if (_networks.Count > 0)
            {
                // Connected means at least one network is returned by GetFirstConnectedNetwork.
                bool connectedToInternet = GetFirstConnectedNetwork() != null;
                statusCode = connectedToInternet ? EnumStatusCode.Connected : EnumStatusCode.NetworksAvailable;
                // Before the user has chosen a window mode, Mini is shown whenever networks
                // exist. The user's choice (Mini or Full) is used as is.
                windowMode = _userSelWindowMode == EnumWindowMode.Undefined ? EnumWindowMode.Mini : _userSelWindowMode;
                // With any network listed, the passed state is replaced. For example,
                // ScanInProgress with two networks is logged as networks available.
                networkState = EnumNetworkState.NetworksFound;

                CurrentMBNetwork = FindNetwork(o => o.MediaType == EnumMediaType.MobileData);
                ConnectedToInternetViaNetwork = connectedToInternet;
                // DSL counts as connected only when internet is connected and some DSL network
                // reports IsConnected.
                ConnectedToDSL = connectedToInternet && _dslNetworks.FirstOrDefault(o => o.IsConnected) != null;
            }
            else
            {
                // No networks: a running scan or a pending refresh still counts as searching, so a
                // refresh request does not flash "not available".
                if (networkState == EnumNetworkState.ScanInProgress || _requestRefreshTimer.IsEnabled)
                {
                    statusCode = EnumStatusCode.SearchingForNetworks;
                    windowMode = EnumWindowMode.Search;
                }
                else
                {
                    statusCode = EnumStatusCode.NetworksNotAvailable;
                    windowMode = EnumWindowMode.NetworksNotAvailable;
                }

                CurrentMBNetwork = null;
                ConnectedToInternetViaNetwork = false;
                ConnectedToDSL = false;
            }

            // Any mobile data network that is not fully disconnected counts as active, so a
            // network that is still connecting also counts.
            IsMBConnectionActive = (CurrentMBNetwork != null) && !CurrentMBNetwork.IsDisconnected;

            // Applied last, so a profile reload overrides whatever status and window mode were
            // chosen above.
            if (IsProfileReloading)
            {
                statusCode = EnumStatusCode.ProfileUpdateInProgress;
                windowMode = EnumWindowMode.Search;
            }

            StatusCode = statusCode;
            WindowMode = windowMode;

            // Connection loss is logged instead of the state message. _networkState is then left
            // unchanged, so the state message can still be logged on a later call.
            if (wasConnectedToInternet && !ConnectedToInternet)
            {
                ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_ConnectionLost);
            }
            else if (_networkState != (int)networkState)
            {
                _networkState = (int)networkState;
                switch (networkState)
                {
                    case EnumNetworkState.ScanInProgress:
                        ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_SearchingForNetworks);
                        break;
                    case EnumNetworkState.NetworksFound:
                        ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_NetworksAvailable);
                        break;
                    case EnumNetworkState.NetworksNotFound:
                        ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_NetworksNotAvailable);
                        break;
                }
            }

            // Tray icon and DSL text are refreshed after the flags above are set, because both
            // read them.
            SetSysTrayIcon();
            SetDSLStatus();
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Checked in priority order. A profile reload and a pending hot network both show
        /// Connecting, and Connected wins over a pending hot network.
        /// </summary>
        void SetSysTrayIcon()
        {
            if (IsProfileReloading)
            {
                SysTrayIcon = EnumSysTrayIcon.Connecting;
             }
            else if (ConnectedToInternet)
            {
                SysTrayIcon = EnumSysTrayIcon.Connected;
            }
            else if (HotNetwork != null)
            {
                SysTrayIcon = EnumSysTrayIcon.Connecting;
            }
            else if (_networks.Count > 0)
            {
                SysTrayIcon = EnumSysTrayIcon.Disconnected;
            }
            else
            {
                SysTrayIcon = EnumSysTrayIcon.NoNetworks;
            }
        }

        /// <summary>
        /// Only the first DSL network is reported, and an empty list reads as not connected.
        /// </summary>
        void SetDSLStatus()
        {
            if (_dslNetworks.Count == 0)
            {
                DSLStatus = StringTable.Get(SRID.DSL_Status_Disconnected, "Not connected to DSL.");
            }
            else
            {
                var network = _dslNetworks[0];
                if (network.IsConnected)
                {
                    DSLStatus = StringTable.Get(SRID.DSL_Status_Connected, "Connected to DSL.");
                }
                else if (network.IsDisconnected)
                {
                    DSLStatus = StringTable.Get(SRID.DSL_Status_Disconnected, "Not connected to DSL.");
                }
                else if (network.ConnectionState < ConnectionState.Disconnecting)
                {
                    DSLStatus = StringTable.Get(SRID.DSL_Status_Connecting, "Connecting to DSL...");
                }
                else
                {
                    DSLStatus = StringTable.Get(SRID.DSL_Status_Disconnecting, "Disconnecting from DSL...");
                }
            }
        }

        /// <summary>
        /// The extended collections are exposed through the base ObservableCollection type for
        /// binding.
        /// </summary>
        public ObservableCollection<Network> Networks { get { return _networks; } }
        public ObservableCollection<Network> TopNetworks { get { return _topNetworks; } }
        public ObservableCollection<Network> DSLNetworks { get { return _dslNetworks; } }

        public Network RecommendedNetwork
        {
            get { return _recommendedNetwork; }
            set { SetValue(ref _recommendedNetwork, value, "RecommendedNetwork"); }
        }

        public Network SelectedNetwork
        {
            get { return _selectedNetwork; }
            set
            {
                if (SetValue(ref _selectedNetwork, value, "SelectedNetwork"))
                {
                    // A null selection is logged as the text "null".
                    _log.Info("SelectedNetwork={0}", value ?? (object)"null");
                    // Button states are recomputed only when the selection actually changes.
                    SetButtonStates();
                }
            }
        }

        public Network SystemTraySelectedNetwork
        {
            get { return _systemTraySelectedNetwork; }
            set { SetValue(ref _systemTraySelectedNetwork, value, "SystemTraySelectedNetwork"); }
        }

        #endregion === Properties ===
    }
}
