/*
 * Singleton view model that caches VPN tunnel state and settings read from bus variables, and lets
 * callers start or stop the tunnel. The static constructor starts a background-priority
 * DispatcherTimer on App.EpDispatcher, and InvalidateCache starts it again. Each tick stops the
 * timer and reloads every flag from the bus, or resets them all when integration is off. It then
 * posts FinishInit to the view model dispatcher, which raises Updated. All state lives in static
 * fields, so the instance properties only expose that shared snapshot. Connect and disconnect
 * commands are queued to the EP dispatcher without waiting, and are ignored while VPN controls are
 * disabled.
 */
namespace iMobility.Util
{
    using System;
    using System.Threading;
    using System.Windows.Threading;
    using iMobility.ViewModel;
    using sydeTix.EPcmdHelper;
    using sydeTix.galroLor;
    using sydeTix.Logger;
    using sydeTix.PluginConstants;

    /// <summary>
    /// Monitor and provide helper commands for interacting with VPN Tunnel
    /// </summary>
    public class VPNHelper:BaseViewModel
    {
        #region Private Members

        /// <summary>
        /// Text of the default ReturnCodes value, written back to the bus to reset the display
        /// message code once it has been read.
        /// </summary>
        private static readonly String Vpn_Unknown = default(PluginDefs.ReturnCodes).ToString();

        private static readonly IAppLog _log = new AppLog("`VPN:", true);
        private static readonly VPNHelper _instance = new VPNHelper();

        // pacing timer to startup at even intervals
        private static readonly DispatcherTimer _initTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.1), DispatcherPriority.Background, OnInitTimer_Tick, App.EpDispatcher);
        /// <summary>
        /// Parsed from the tunnelStatus bus variable while integration is on, and forced to
        /// Disconnected when it is off.
        /// </summary>
        private static VpnConnectionState _connectionState;
        private static PluginDefs.ReturnCodes _vpnMessageCode = 0;
        private static bool _isVpnControlEnabled = false;
        private static bool _isVpnIntegrated = false;
        private static bool _isVpnIntegrationEnabled = false;
        private static bool _isVpnAutoConnectAdminEnabled = false;
        private static bool _isVpnAutoConnectUserEnabled = false;
        private static bool _isVpnAutoTearDownEnabled = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs once, on first use of the type, so the first refresh is queued as soon as any
        /// member, including Instance, is touched.
        /// </summary>
        static VPNHelper()
        {
            // Invoke OnInitTimer_Tick after 0.1 seconds at Background Priority
            // This results in deffered initialization of UI so that core UI (base form) is displayed efficiently
            _initTimer.Start();
        }

        private VPNHelper()
        {
        }

        #endregion

        #region Public Properties

        public event EventHandler Updated;

        public static VPNHelper Instance
        {
            get 
            {
                return VPNHelper._instance;
            }
        }

        public VpnConnectionState ConnectionState
        {
            get 
            {
                return _connectionState;
            }
        }

        public PluginDefs.ReturnCodes VpnMessageCode
        {
            get
            {
                return _vpnMessageCode;
            }
        }

        public bool IsVpnConnected
        {
            get 
            {
                return _connectionState == VpnConnectionState.Connected;
            }
        }

        public bool IsVpnDisconnected
        {
            get 
            {
                return _connectionState == VpnConnectionState.Disconnected;
            }
        }

        public bool IsVpnControlEnabled
        {
            get 
            {
                return VPNHelper._isVpnControlEnabled;
            }
        }

        public bool IsVpnIntegrated
        {
            get 
            {
                // Reports integrated only when both the on-demand flag and integration are on.
                return VPNHelper._isVpnIntegrated && VPNHelper._isVpnIntegrationEnabled;
            }
        }

        public bool IsVpnIntegrationEnabled
        {
            get 
            {
                return VPNHelper._isVpnIntegrationEnabled;
            }
        }

        public bool IsVpnAutoConnectEnabled
        {
	        get 
	        { return (VPNHelper._isVpnAutoConnectAdminEnabled || VPNHelper._isVpnAutoConnectUserEnabled);}
        }

        public bool IsVpnAutoTearDownEnabled
        {
            get 
            {
                return VPNHelper._isVpnAutoTearDownEnabled;
            }
        }
        #endregion

        #region Public Methods

        public static void InvalidateCache()
        {
            // Restarting the timer schedules another full refresh from the bus on the EP
            // dispatcher.
            VPNHelper._initTimer.Start();
        }

        public static bool GetBusBool(string varName, bool ignoreNotFound = false)
        {
            // The comparison against "True" ignores case, so any other non-null value, including
            // an empty one, reads as false.
            return Utils.GetBusVariableValue(varName, ignoreNotFound).Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region InitTimer

        // When the timer callback hits, process the status and set our longer poll timer
        // We use the ui dispatcher timer so this is called back on this thread.
        private static void OnInitTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each start produce a single refresh.
            _initTimer.Stop();

            // Remembers whether integration was enabled before this refresh, so the gateway is
            // applied only when integration turns on: on the first tick, or after it had been
            // disabled.
            bool vpnIntegratedAlwaysEnabled = VPNHelper._isVpnIntegrationEnabled;
            VPNHelper._isVpnIntegrationEnabled = GetBusBool("vpnIntegrationEnabled", true);

            if (VPNHelper._isVpnIntegrationEnabled)
            {
                // tunnelStatus is read without ignoreNotFound, while displayMessageCode and the
                // user auto-connect flag pass ignoreNotFound as true.
                EnumUtil.TryParse(Utils.GetBusVariableValue("tunnelStatus", false), true, out _connectionState);
                EnumUtil.TryParse(Utils.GetBusVariableValue("displayMessageCode", true), true, out _vpnMessageCode);
                VPNHelper._isVpnControlEnabled = GetBusBool("enableVpnControls");
                VPNHelper._isVpnIntegrated = GetBusBool("vpnOnDemandEnabled");
                VPNHelper._isVpnAutoConnectAdminEnabled = GetBusBool("autoconnectAdminEnabled");
                VPNHelper._isVpnAutoConnectUserEnabled = GetBusBool("autoconnectUserEnabled", true);
                VPNHelper._isVpnAutoTearDownEnabled = GetBusBool("autoteardownenabled", false);

                // Do these once on startup after we know updated status.
                if (!vpnIntegratedAlwaysEnabled)
                {
                    ApplySelGateway();
                }
            }
            else
            {
                // not integrated, sanitize state.
                _connectionState = VpnConnectionState.Disconnected;
                _vpnMessageCode = 0;
                VPNHelper._isVpnControlEnabled = false;
                VPNHelper._isVpnIntegrated = false;
                VPNHelper._isVpnAutoConnectAdminEnabled = false;
                VPNHelper._isVpnAutoConnectUserEnabled = false;
                VPNHelper._isVpnAutoTearDownEnabled = false;
            }

            _log.Info("Status: TunnelStatus={0}, MessageCode={1}, Integrated={2}, IntegrationEnabled={3}, ControlEnabled={4}", _connectionState, _vpnMessageCode, _isVpnIntegrated, _isVpnIntegrationEnabled, _isVpnControlEnabled);
            _log.Info("Status: AutoConnectAdminEnabled={0}, AutoConnectUserEnabled={1}, AutoTearDownEnabled={2},", _isVpnAutoConnectAdminEnabled, _isVpnAutoConnectUserEnabled, _isVpnAutoTearDownEnabled);

            // FinishInit runs on the view model dispatcher, so Updated subscribers are notified
            // there rather than on the EP thread.
            BaseViewModel.Dispatcher.BeginInvoke((Action)Instance.FinishInit);

            // A non-zero message code is consumed: after it has been read and published through
            // Updated, the bus value is reset to the default code text.
            if (_vpnMessageCode != 0)
            {
                Utils.SetBusVariable(new BusVariable("displayMessageCode", Vpn_Unknown), true);
            }
        }

        private static void ApplySelGateway()
        {
            // Sends the saved gateway to the bus only if it still appears in the current gateway
            // list, matched ignoring case; the list's own spelling is what gets sent.
            var selGateway = UISettings.Instance.Gateway;
            if(!string.IsNullOrEmpty(selGateway))
            {
                var vpnGateways = VPNGatewayViewModel.GetVpnGateways();
                selGateway = vpnGateways.Find(o=>o.Equals(selGateway, StringComparison.OrdinalIgnoreCase));
                if(selGateway != null)
                {
                    _log.Info("ApplySelGateway: setting selected gateway to '{0}' in the bus.");
                    VPNGatewayViewModel.SetSelectedGatewayToBus(selGateway);
                }
                else
                {
                    _log.Error("ApplySelGateway: selected gateway '{0}' was not found in VPN gateway list.");
                }
            }
            else
            {
                _log.Info("ApplySelGateway: selected gateway was null or empty");
            }
        }

        /// <summary>
        /// Called after each refresh tick; the base work runs before Updated is raised to any
        /// subscribers.
        /// </summary>
        protected override void FinishInit()
        {
            base.FinishInit();

            // raise update event if subscribed
            if (this.Updated != null)
            {
                this.Updated(this, EventArgs.Empty);
            }
        }

        #endregion

        #region vpn tunnel controls

        public static void VpnConnect()
        {
            // Does nothing when controls are disabled, as of the last refresh.
            if (_isVpnControlEnabled)
            {
                _log.Info("VPNHelper.VpnConnect...");
                AsyncExecuteEPCmd("sydeTix.VPNAssistant.Connect");
            }
        }

        public static void VpnDisconnect()
        {
            if (_isVpnControlEnabled)
            {
                _log.Info("VPNHelper.VpnDisconnect...");
                AsyncExecuteEPCmd("sydeTix.VPNAssistant.Disconnect");
            }
        }

        private static void AsyncExecuteEPCmd(string command)
        {
            // Queued at background priority and not awaited, so the caller returns at once and the
            // EPCmd return code is discarded. Because this runs on the EP dispatcher thread, where
            // UiDispatcher.CheckAccess is false, Utils.ExecuteEPCmd runs the command directly on
            // that thread.
            App.EpDispatcher.BeginInvoke(DispatcherPriority.Background, (Func<int>)(()=>
                {
                    return Utils.ExecuteEPCmd(command);
                }));
        }

        #endregion

    }
}
