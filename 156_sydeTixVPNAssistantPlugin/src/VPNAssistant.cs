using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.Bus;
using sydeTix.CommonWrapperInterface;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.PluginConstants;
using sydeTix.VPNConfigManagerAPI;
using sydeTix.VpnUtilities;
using ReturnCodes = sydeTix.PluginConstants.PluginDefs.ReturnCodes;
using Vars = sydeTix.PluginConstants.PluginDefs.VariableNames;
using Keys = sydeTix.PluginConstants.PluginDefs.ConnParameterNames;

namespace sydeTix.VPNAssistantPlugin
{
    /// <summary>
    /// The VPN assistant plug-in (Plug-ins\sydeTix.VPNAssistant\plugin.xml). The bus creates one
    /// instance, its service, when the plug-in loads: it reads the user's VPN configuration (015's
    /// VPNConfigManager, and the VPNClient element of that file for the client's own settings),
    /// loads the wrapper that VPNDiscoveryConfiguration.xml names for the configured client and
    /// listens for the connection manager's network messages. The public static
    /// (string, ref StringBuilder) methods are the plug-in's bus commands and act on that instance.
    /// Results are PluginDefs.ReturnCodes; a command answers 0 when it succeeded.
    /// </summary>
    public class VPNAssistant : IDisposable
    {
        public const string PluginId = "sydeTix.VPNAssistant";
        private const string DiscoveryFileName = "VPNDiscoveryConfiguration.xml";
        private const string MsgHandlerCommand = PluginId + ".OnMsgHandler";
        private const string CorporateVenueType = "office";
        private const int DefaultWaitSeconds = 60;
        private const int DefaultPollSeconds = 30;
        private const int ConnectPollMilliseconds = 1000;
        private const uint GatewayBufferSize = 4096;
        private static readonly string[] NetworkMessages = { PluginDefs.PluginMessages.MsgInternetConnected, PluginDefs.PluginMessages.MsgInternetDisconnected };

        private static VPNAssistant _instance;

        /// <summary>
        /// One connect, disconnect or monitoring pass at a time.
        /// </summary>
        private readonly object _sync = new object();
        private readonly IAppLog _log = new AppLog("`VPN:", true);
        private readonly string _discoveryFile;
        private VPNUserInfo _userInfo;
        private VpnConfiguration _config;
        private IManagedVPNWrapperInterface _wrapper;
        private Timer _monitorTimer;
        private bool _tunnelUp;
        /// <summary>
        /// Set by a connect and cleared by a disconnect: a tunnel lost in between is reconnected
        /// when the network comes back.
        /// </summary>
        private bool _tunnelWanted;
        private uint _reconnectAttempts;
        private DateTime? _onCorporateNetworkSince;

        #region Service

        public VPNAssistant()
            : this(Path.Combine(AppDirectory, "Plug-ins", PluginId, DiscoveryFileName))
        {
        }

        internal VPNAssistant(string discoveryFile)
        {
            _discoveryFile = discoveryFile;
            Load();
            foreach (string message in NetworkMessages)
            {
                RunBusCommand(string.Format("message /register /m {0} {1}", message, MsgHandlerCommand));
            }
            _instance = this;
        }

        /// <summary>
        /// Reads the configuration, loads the client's wrapper and publishes what the client's
        /// screens read: whether a VPN is there to control, auto-teardown, the tunnel's status.
        /// </summary>
        private void Load()
        {
            _userInfo = new VPNUserInfo();
            _config = null;
            _wrapper = null;
            try
            {
                _config = ReadConfiguration(VPNConfigManager.Instance, _userInfo);
                if (_config == null)
                {
                    _log.Info("No VPN is configured");
                }
                else
                {
                    _wrapper = LoadWrapper(_discoveryFile);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to load the VPN configuration or its wrapper: {0}", ex);
            }

            bool integrated = _wrapper != null;
            SetBusVariable(Vars.VarVpnIntegrationEnabled, integrated.ToString().ToLower());
            SetBusVariable(Vars.VarEnableVpnControls, integrated.ToString().ToLower());
            SetBusVariable(Vars.VarVpnTearDownEnabled, (integrated && _config.pluginConfiguration.AutoTeardown.AutoTeardownEnabled).ToString().ToLower());

            // A tunnel the client opened before the plug-in loaded is watched like one it opened.
            _tunnelUp = integrated && IsTunnelUp();
            SetTunnelStatus(_tunnelUp ? PluginDefs.ConnectionStatus.Connected : PluginDefs.ConnectionStatus.Disconnected);
            if (_tunnelUp)
            {
                StartMonitoring();
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                StopMonitoring();
                foreach (string message in NetworkMessages)
                {
                    RunBusCommand(string.Format("message /unregister {0} {1}", message, MsgHandlerCommand));
                }
                if (_wrapper != null)
                {
                    _wrapper.OnDLLExit();
                }
                if (_instance == this)
                {
                    _instance = null;
                }
            }
        }

        private static string AppDirectory
        {
            get { return Path.GetDirectoryName(typeof(VPNAssistant).Assembly.Location); }
        }

        /// <summary>
        /// The configured client (null when none is) and the assistant's settings for it; the
        /// account's stored credentials go into userInfo.
        /// </summary>
        internal static VpnConfiguration ReadConfiguration(IVPNConfigManager manager, VPNUserInfo userInfo)
        {
            EnumVPNType vpnType = manager.ConfiguredType;
            if (vpnType == EnumVPNType.None)
            {
                return null;
            }

            VpnConfiguration config = new VpnConfiguration();
            config.VpnClientName = vpnType.ToString();
            string path = Path.Combine(CurrentUserUtils.GetUserConfiguredVPNConfigPath(), Consts.UserDefVPNConnConfigFileName);
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(path);
            XmlElement client = document.DocumentElement[Keys.VPNClient];
            if (client != null)
            {
                config.VpnClientConfigurationXML = client.OuterXml;
            }

            // The clients 015 builds no options for (Custom...) keep the defaults: all off.
            IVPNConfig vpnConfig = manager.GetConfigured();
            if (vpnConfig == null)
            {
                return config;
            }
            PluginConfiguration plugin = config.pluginConfiguration;
            VPNConfigConnectivityOptions connectivity = vpnConfig.VPNConfigConnectivityOptions;
            plugin.AutoReconnect.AutoReconnectEnabled = connectivity.AutoReconnect;
            plugin.AutoReconnect.NumberOfAttempts = (uint)Math.Max(0, connectivity.NumberOfAttempts);
            plugin.AutoTeardown.AutoTeardownEnabled = connectivity.AutoTeardown;
            plugin.TunnelMonitoring.MonitoringEnabled = connectivity.TunnelMonitoring;
            plugin.TunnelMonitoring.MonitoringPollInterval = connectivity.MonitoringPollInterval;
            plugin.WaitConnectionTimeout = connectivity.WaitConnectionTimeout;

            VPNConfigCorpNwOptions corporate = vpnConfig.VPNConfigCorpNwOptions;
            plugin.VpnOnCorpNetwork.Enabled = corporate.VpnOnCorpNetwork;
            plugin.VpnOnCorpNetwork.WarnMessageString = corporate.VpnOnCorpNetworkWithMessage ? corporate.WarningMessage : null;

            VPNConfigAuthOptions auth = vpnConfig.VPNConfigAuthOptions;
            config.vpnAccount.AccountName = auth.AccountName;
            config.vpnAccount.UserNameProvided = auth.RequireUserName;
            config.vpnAccount.PasswordProvided = auth.RequirePassword;
            config.vpnAccount.DomainProvided = auth.RequireDomain;
            config.vpnAccount.PinProvided = auth.RequirePin;
            config.vpnAccount.PasscodeProvided = auth.RequirePasscode;
            userInfo.UserName = auth.UserName ?? string.Empty;
            userInfo.Password = auth.Password ?? string.Empty;
            userInfo.Domain = auth.Domain ?? string.Empty;
            userInfo.Pin = auth.Pin ?? string.Empty;
            userInfo.CurrentPasscode = auth.TokenPin ?? string.Empty;
            return config;
        }

        /// <summary>
        /// The wrapper the discovery file names for the configured client, given the client's
        /// settings; null when none is named, it refuses the settings or finds its client not
        /// installed.
        /// </summary>
        private IManagedVPNWrapperInterface LoadWrapper(string discoveryFile)
        {
            VPNDiscoveryConfiguration discovery;
            using (FileStream stream = File.OpenRead(discoveryFile))
            {
                discovery = (VPNDiscoveryConfiguration)new XmlSerializer(typeof(VPNDiscoveryConfiguration)).Deserialize(stream);
            }
            WrapperDLL entry = discovery.SupportedVpnList.Cast<WrapperDLL>()
                .FirstOrDefault(w => string.Equals(w.VPNClientName, _config.VpnClientName, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                _log.Info("No wrapper is configured for the VPN client {0}", _config.VpnClientName);
                return null;
            }

            Assembly assembly = AssemblyLoader.LoadFile(Path.Combine(AppDirectory, entry.WrapperFileName));
            Type type = assembly.GetType(entry.WrapperClassType, true);
            // The wrappers are singletons behind a static property of their own type.
            PropertyInfo singleton = type.GetProperties(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(p => p.PropertyType == type);
            IManagedVPNWrapperInterface wrapper = (IManagedVPNWrapperInterface)(singleton != null ? singleton.GetValue(null, null) : Activator.CreateInstance(type));

            string clientName = _config.VpnClientName;
            if (!string.IsNullOrEmpty(_config.VpnClientConfigurationXML))
            {
                XmlDocument client = new XmlDocument();
                client.XmlResolver = null;
                client.LoadXml(_config.VpnClientConfigurationXML);
                if (client.DocumentElement.HasAttribute("name"))
                {
                    clientName = client.DocumentElement.GetAttribute("name");
                }
            }
            Dictionary<string, string> initParams = new Dictionary<string, string>();
            initParams[PluginDefs.DLLInitialParams.VpnClientConfiguration] = _config.VpnClientConfigurationXML;
            initParams[Vars.VarVPNClientName] = clientName;
            initParams[Vars.VarVpnMonitoringEnabled] = _config.pluginConfiguration.TunnelMonitoring.MonitoringEnabled.ToString().ToLower();
            if (!wrapper.ParseInitialParameters(initParams))
            {
                _log.Error("The wrapper {0} refused the configuration of {1}", entry.WrapperClassType, clientName);
                return null;
            }
            uint initialized = wrapper.OnDLLInitialize();
            if (initialized != 0)
            {
                _log.Info("The wrapper {0} finds no {1} client installed ({2})", entry.WrapperClassType, clientName, initialized);
                return null;
            }
            _log.Info("Wrapper {0} for {1} loaded", entry.WrapperClassType, clientName);
            return wrapper;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Connects the configured VPN (to the gateway in the selectedGatewayName variable, else
        /// the client's default). Output: VpnConnectionStatus=&lt;return code&gt;.
        /// </summary>
        public static int Connect(string parameter, ref StringBuilder outputstr)
        {
            VPNAssistant assistant = _instance;
            ReturnCodes code = assistant == null ? ReturnCodes.Vpn_LoadShimError : assistant.ConnectTunnel();
            outputstr.Append("VpnConnectionStatus=" + code);
            return code == ReturnCodes.Vpn_Connect_Success ? 0 : (int)code;
        }

        public static int Disconnect(string parameter, ref StringBuilder outputstr)
        {
            VPNAssistant assistant = _instance;
            ReturnCodes code = assistant == null ? ReturnCodes.Vpn_LoadShimError : assistant.DisconnectTunnel();
            outputstr.Append("VpnConnectionStatus=" + code);
            return code == ReturnCodes.Vpn_Disconnect_Success ? 0 : (int)code;
        }

        /// <summary>
        /// After the user's VPN configuration changed: a connection is broken, then the
        /// configuration and the client's wrapper are loaded again.
        /// </summary>
        public static int Reload(string parameter, ref StringBuilder outputstr)
        {
            VPNAssistant assistant = _instance;
            if (assistant == null)
            {
                return (int)ReturnCodes.Vpn_LoadShimError;
            }
            lock (assistant._sync)
            {
                if (assistant._wrapper != null)
                {
                    if (assistant.IsTunnelUp())
                    {
                        assistant.DisconnectTunnel();
                    }
                    assistant.StopMonitoring();
                    assistant._wrapper.OnDLLExit();
                }
                assistant.Load();
                return assistant._wrapper == null ? (int)ReturnCodes.Vpn_LoadShimError : 0;
            }
        }

        /// <summary>
        /// The gateway the next connect goes to (the selectedGatewayName variable).
        /// </summary>
        public static int SetVPNGateway(string parameter, ref StringBuilder outputstr)
        {
            VPNAssistant assistant = _instance;
            if (assistant == null)
            {
                return (int)ReturnCodes.Vpn_LoadShimError;
            }
            assistant.SetBusVariable(Vars.VarSelectedGatewayName, (parameter ?? string.Empty).Trim());
            return 0;
        }

        /// <summary>
        /// The configured client's gateways, one a line.
        /// </summary>
        public static int GetVPNGateways(string parameter, ref StringBuilder outputstr)
        {
            VPNAssistant assistant = _instance;
            if (assistant == null || assistant._wrapper == null)
            {
                return (int)ReturnCodes.Vpn_LoadShimError;
            }
            StringBuilder gateways = new StringBuilder();
            uint written = 0;
            uint result = assistant._wrapper.GetVPNGatewayList(gateways, GatewayBufferSize, ref written);
            outputstr.Append(gateways.ToString());
            return (int)result;
        }

        /// <summary>
        /// The connection manager's network messages (registered with /m, so the parameter begins
        /// with the message's name).
        /// </summary>
        public static int OnMsgHandler(string parameter, ref StringBuilder outputstr)
        {
            VPNAssistant assistant = _instance;
            string message = (parameter ?? string.Empty).Trim().Split(' ')[0];
            if (assistant != null)
            {
                if (message.Equals(PluginDefs.PluginMessages.MsgInternetConnected, StringComparison.OrdinalIgnoreCase))
                {
                    assistant.OnNetworkConnected();
                }
                else if (message.Equals(PluginDefs.PluginMessages.MsgInternetDisconnected, StringComparison.OrdinalIgnoreCase))
                {
                    assistant.OnNetworkDisconnected();
                }
            }
            return 0;
        }

        /// <summary>
        /// The tasks the wrappers need done in the system context, as "&lt;task&gt;,&lt;arg&gt;,...":
        /// VPNAssistant.CopyFiles,source,destination; VPNAssistant.SetSystemEnvVarPath,path;
        /// VPNAssistant.RestartService,name,timeout in ms. Answers 0 when done.
        /// </summary>
        public static int HandleSysContextOperations(string parameter, ref StringBuilder outputstr)
        {
            string[] args = (parameter ?? string.Empty).Trim().Split(',');
            try
            {
                switch (args[0].Trim())
                {
                    case PluginDefs.SystemContextTasks.CopyFiles:
                        File.Copy(args[1], args[2], true);
                        return 0;
                    case PluginDefs.SystemContextTasks.SetSystemEnvVarPath:
                        Environment.SetEnvironmentVariable("PATH", string.Join(",", args, 1, args.Length - 1), EnvironmentVariableTarget.Machine);
                        return 0;
                    case PluginDefs.SystemContextTasks.RestartService:
                        RestartService(args[1], TimeSpan.FromMilliseconds(int.Parse(args[2])));
                        return 0;
                }
                outputstr.Append("Unknown task: " + args[0]);
            }
            catch (Exception ex)
            {
                outputstr.Append(ex.Message);
            }
            return 1;
        }

        private static void RestartService(string serviceName, TimeSpan timeout)
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
        }

        #endregion

        #region Connect and disconnect

        internal ReturnCodes ConnectTunnel()
        {
            lock (_sync)
            {
                VpnConnectRequestEvent request = new VpnConnectRequestEvent();
                request.AccountConfig = _config == null ? request.AccountConfig : _config.vpnAccount;
                string gateway = GetBusVariable(Vars.VarSelectedGatewayName);
                if (!string.IsNullOrEmpty(gateway))
                {
                    request.ConnectionParams[Keys.SelectedDestination] = gateway;
                }
                ReturnCodes code = RunConnect(request);
                _log.Info("Connect: {0}", code);
                return code;
            }
        }

        private ReturnCodes RunConnect(VpnConnectRequestEvent request)
        {
            if (_wrapper == null)
            {
                return Respond(new VpnPreConnectFailedEvent(), ReturnCodes.Vpn_LoadShimError);
            }
            if (IsTunnelUp())
            {
                OnConnected();
                return Respond(new VpnConnectSuccessEvent(), ReturnCodes.Vpn_Connect_Success);
            }
            if (IsOnCorporateNetwork())
            {
                VpnOnCorpNetwork corporate = _config.pluginConfiguration.VpnOnCorpNetwork;
                ShowMessage(corporate.WarnMessageString);
                if (!corporate.Enabled)
                {
                    return Respond(new VpnPreConnectFailedEvent(), ReturnCodes.Vpn_ConnectActionRejected);
                }
            }
            // A handler of the pre-connect message (the policy enforcer) may refuse the connection.
            if (RunBusCommand("message /send " + PluginDefs.PluginMessages.MsgVPNPreConnect) != 0)
            {
                return Respond(new VpnPreConnectFailedEvent(), ReturnCodes.Vpn_ConnectActionRejected);
            }

            SetTunnelStatus(PluginDefs.ConnectionStatus.Connecting);
            _wrapper.PreVPNFunction();
            ReturnCodes code = _wrapper.ConnectVPN(BuildConnectionParams(request)) == 0 ? WaitForConnection() : ReturnCodes.Vpn_ConnectFailed;
            if (code == ReturnCodes.Vpn_Connect_Success)
            {
                OnConnected();
                return Respond(new VpnConnectSuccessEvent(), code);
            }
            SetTunnelStatus(PluginDefs.ConnectionStatus.Disconnected);
            SetBusVariable(Vars.VarDisplayMessageCode, code.ToString());
            return Respond(new VpnConnectFailedEvent(), code);
        }

        /// <summary>
        /// The credentials the account provides, the selected gateway and the connect timeout, under
        /// the keys the wrappers read.
        /// </summary>
        private Dictionary<string, string> BuildConnectionParams(VpnConnectRequestEvent request)
        {
            Dictionary<string, string> connParams = new Dictionary<string, string>(request.ConnectionParams);
            VPNAccount account = request.AccountConfig;
            if (account.UserNameProvided)
            {
                connParams[Keys.UserName] = _userInfo.UserName;
            }
            if (account.PasswordProvided)
            {
                connParams[Keys.UserPassword] = _userInfo.Password;
            }
            if (account.DomainProvided)
            {
                connParams[Keys.Domain] = _userInfo.Domain;
            }
            if (account.PinProvided)
            {
                connParams[Keys.Pin] = _userInfo.Pin;
            }
            if (account.PasscodeProvided)
            {
                connParams[Keys.CurrentPasscode] = _userInfo.CurrentPasscode;
            }
            connParams[Keys.ConnWaitTimeout] = (WaitSeconds * 1000).ToString();
            return connParams;
        }

        private int WaitSeconds
        {
            get { return _config.pluginConfiguration.WaitConnectionTimeout > 0 ? _config.pluginConfiguration.WaitConnectionTimeout : DefaultWaitSeconds; }
        }

        /// <summary>
        /// Polls the wrapper until it reports the connection made (or the tunnel is up), reports a
        /// failure, or the connect timeout passes.
        /// </summary>
        private ReturnCodes WaitForConnection()
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(WaitSeconds);
            while (true)
            {
                ReturnCodes status = (ReturnCodes)_wrapper.GetConnectionStatus();
                if (status == ReturnCodes.Vpn_Connect_Success || IsTunnelUp())
                {
                    return ReturnCodes.Vpn_Connect_Success;
                }
                if (status != ReturnCodes.Vpn_Unknown && status != ReturnCodes.Vpn_Start_Connecting)
                {
                    return status;
                }
                if (DateTime.UtcNow >= deadline)
                {
                    return ReturnCodes.Vpn_ConnectionTimeout;
                }
                Thread.Sleep(ConnectPollMilliseconds);
            }
        }

        private void OnConnected()
        {
            _tunnelUp = true;
            _tunnelWanted = true;
            _reconnectAttempts = 0;
            SetTunnelStatus(PluginDefs.ConnectionStatus.Connected);
            RunBusCommand("message /post " + PluginDefs.PluginMessages.MsgVPNConnected);
            StartMonitoring();
        }

        internal ReturnCodes DisconnectTunnel()
        {
            lock (_sync)
            {
                _tunnelWanted = false;
                StopMonitoring();
                if (_wrapper == null)
                {
                    return Respond(new VpnDisconnectFailedEvent(), ReturnCodes.Vpn_LoadShimError);
                }
                RunBusCommand("message /send " + PluginDefs.PluginMessages.MsgVPNPreDisconnect);
                SetTunnelStatus(PluginDefs.ConnectionStatus.Disconnecting);
                if (_wrapper.DisconnectVPN() != 0)
                {
                    _tunnelUp = IsTunnelUp();
                    SetTunnelStatus(_tunnelUp ? PluginDefs.ConnectionStatus.Connected : PluginDefs.ConnectionStatus.Disconnected);
                    return Respond(new VpnDisconnectFailedEvent(), ReturnCodes.Vpn_DisconnectFailed);
                }
                MobilityEngineEventDispatcher.DispatchEvent(new VpnDisconnectSuccessEvent());
                _tunnelUp = false;
                SetTunnelStatus(PluginDefs.ConnectionStatus.Disconnected);
                RunBusCommand("message /post " + PluginDefs.PluginMessages.MsgVPNDisconnected);
                bool postProcessed = _wrapper.PostVPNFunction() == 0;
                _log.Info("Disconnect: done, post-processing {0}", postProcessed ? "done" : "failed");
                return Respond(postProcessed ? (VpnResponseEvent)new VpnPostDisconnectSuccessEvent() : new VpnPostDisconnectFailedEvent(), ReturnCodes.Vpn_Disconnect_Success);
            }
        }

        private ReturnCodes Respond(AbstractMobilityEngineEvent response, ReturnCodes code)
        {
            MobilityEngineEventDispatcher.DispatchEvent(response);
            return code;
        }

        #endregion

        #region Network changes, tunnel monitoring and teardown

        private void OnNetworkConnected()
        {
            lock (_sync)
            {
                if (ShouldReconnect())
                {
                    _reconnectAttempts++;
                    _log.Info("Network changed, reconnecting the VPN (attempt {0})", _reconnectAttempts);
                    ConnectTunnel();
                }
            }
        }

        private void OnNetworkDisconnected()
        {
            lock (_sync)
            {
                if (_tunnelUp && !IsTunnelUp())
                {
                    OnTunnelLost();
                }
            }
        }

        /// <summary>
        /// A tunnel the user wanted and lost is reconnected, when auto-reconnect is on, up to its
        /// number of attempts (reset by a connection made).
        /// </summary>
        internal bool ShouldReconnect()
        {
            if (_wrapper == null || !_tunnelWanted)
            {
                return false;
            }
            AutoReconnect reconnect = _config.pluginConfiguration.AutoReconnect;
            return reconnect.AutoReconnectEnabled && _reconnectAttempts < reconnect.NumberOfAttempts && !IsTunnelUp();
        }

        /// <summary>
        /// On the corporate network, where the VPN is not allowed, a tunnel is torn down once the
        /// grace period has passed there.
        /// </summary>
        internal bool ShouldTearDown(DateTime now)
        {
            AutoTeardown teardown = _config.pluginConfiguration.AutoTeardown;
            if (!teardown.AutoTeardownEnabled || _config.pluginConfiguration.VpnOnCorpNetwork.Enabled || !IsOnCorporateNetwork())
            {
                _onCorporateNetworkSince = null;
                return false;
            }
            if (_onCorporateNetworkSince == null)
            {
                _onCorporateNetworkSince = now;
            }
            return (now - _onCorporateNetworkSince.Value).TotalSeconds >= teardown.GracePeriod;
        }

        /// <summary>
        /// The venue the connection manager detected is the office.
        /// </summary>
        internal bool IsOnCorporateNetwork()
        {
            return string.Equals(GetBusVariable(Vars.VarVenueType), CorporateVenueType, StringComparison.OrdinalIgnoreCase);
        }

        private void StartMonitoring()
        {
            PluginConfiguration plugin = _config.pluginConfiguration;
            if (_monitorTimer != null || !(plugin.TunnelMonitoring.MonitoringEnabled || plugin.AutoTeardown.AutoTeardownEnabled))
            {
                return;
            }
            int seconds = plugin.TunnelMonitoring.MonitoringPollInterval > 0 ? plugin.TunnelMonitoring.MonitoringPollInterval
                : plugin.AutoTeardown.PollInterval > 0 ? (int)plugin.AutoTeardown.PollInterval : DefaultPollSeconds;
            _monitorTimer = new Timer(state => MonitorTunnel(), null, seconds * 1000, seconds * 1000);
        }

        private void StopMonitoring()
        {
            if (_monitorTimer != null)
            {
                _monitorTimer.Dispose();
                _monitorTimer = null;
            }
            _onCorporateNetworkSince = null;
        }

        /// <summary>
        /// One pass of the monitoring timer: a tunnel that went down is reported (tunnel
        /// monitoring), one up on the corporate network is torn down (auto-teardown).
        /// </summary>
        internal void MonitorTunnel()
        {
            lock (_sync)
            {
                PluginConfiguration plugin = _config.pluginConfiguration;
                if (!IsTunnelUp())
                {
                    if (_tunnelUp && plugin.TunnelMonitoring.MonitoringEnabled)
                    {
                        OnTunnelLost();
                    }
                    return;
                }
                _tunnelUp = true;
                if (ShouldTearDown(DateTime.UtcNow))
                {
                    _log.Info("On the corporate network: tearing the VPN down");
                    DisconnectTunnel();
                }
            }
        }

        private void OnTunnelLost()
        {
            _log.Info("The VPN tunnel went down");
            _tunnelUp = false;
            SetTunnelStatus(PluginDefs.ConnectionStatus.Disconnected);
            RunBusCommand("message /post " + PluginDefs.PluginMessages.MsgVPNDisconnected);
            MobilityEngineEventDispatcher.DispatchEvent(new VpnConnectFailureDetectedEvent());
        }

        private bool IsTunnelUp()
        {
            return _wrapper.GetVPNTunnelStatus() == 0;
        }

        #endregion

        #region Bus

        /// <summary>
        /// Runs a command line on the bus this plug-in is loaded in; -1 when the bus cannot.
        /// </summary>
        private int RunBusCommand(string commandLine, out string output)
        {
            StringBuilder outputBuilder = new StringBuilder();
            try
            {
                int result = PluginHelper.PluginManager.ExecuteCommand(commandLine, ref outputBuilder);
                output = outputBuilder.ToString();
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Bus command failed: {0}: {1}", commandLine, ex.Message);
                output = string.Empty;
                return -1;
            }
        }

        private int RunBusCommand(string commandLine)
        {
            string output;
            return RunBusCommand(commandLine, out output);
        }

        private string GetBusVariable(string name)
        {
            string value;
            return RunBusCommand("var /get " + name, out value) == 0 ? value.Trim() : string.Empty;
        }

        private void SetBusVariable(string name, string value)
        {
            RunBusCommand(string.Format("var /set {0} \"{1}\"", name, value));
        }

        private void SetTunnelStatus(string status)
        {
            SetBusVariable(Vars.VarTunnelStatus, status);
        }

        /// <summary>
        /// Shows the text of a resource id (or the text itself) in the client's details section.
        /// </summary>
        private void ShowMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                RunBusCommand("sydeTix.UI.ShowInDetailsSection \"" + VpnUtils.GetResource(message, message));
            }
        }

        #endregion
    }
}
