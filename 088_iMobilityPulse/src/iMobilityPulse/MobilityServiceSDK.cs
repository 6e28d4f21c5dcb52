/*
 * Bridges a Pulse-facing network list with a connectivity SDK: it turns the SDK's networks and
 * connection events into JunoNetwork entries and status updates for Pulse, and passes connect,
 * disconnect, cancel and auto-connect requests back to the SDK. A 5-second timer polls a
 * keep-alive probe and, with a debounce, starts up or cleans up the event subscription when the
 * service appears or goes away. Connection events arrive in ConnectionEventHandler, which logs the
 * engine state, refreshes the network list through ConvertAvailableNetworks, and updates the hot
 * network's internet state and failure status. The ConInProgress flag and _connectingNetwork track
 * a single in-flight connect, so a new request to another network cancels the earlier one first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

using sydeTix;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.ClientUtilitySDK;
using sydeTix.Constants;
using sydeTix.ConnectivitySDK;
using sydeTix.EventDispatchAndSink;
using sydeTix.EventSDK;
using sydeTix.Logger;

using IPC = sydeTix.Constants;
using IMU = iMobility.Util;

#pragma warning disable 601, 1591

namespace iMobilityPulse
{
    class MobilityServiceSDK : iMobilityService
    {
        /// <summary>
        /// Static, so every instance shares one cookie. It is passed to each SDK call here that
        /// takes one: master account lookup, Connect, Cancel and Disconnect.
        /// </summary>
        private static  CCookieInfo Cookie = new CCookieInfo();
        private static readonly TimeSpan SERVICE_CHECK_INTERVAL = TimeSpan.FromSeconds(5);
        /// <summary>
        /// CheckService swallows a failed probe while _failedAttempts is 0 through 6. Seven
        /// failures in a row are ignored, and the eighth is acted on, roughly 40 seconds after the
        /// first at the 5-second interval.
        /// </summary>
        private static readonly int SERVICE_FAILURE_TOLERANCE = 6;
        #region fields
        private readonly AppLog _log = new AppLog();

        /// <summary>
        /// The connectivity manager carries the connect, cancel and disconnect calls, network
        /// queries and event subscription. The utility manager is used here only for the keep-alive
        /// probe.
        /// </summary>
        private IConnectivityManager _connectivitySDK = new ConnectivityManager();
        private ClientUtilityMgr _clientUtilSDK = new ClientUtilityMgr();

        /// <summary>
        /// Holds the single handler given to the SDK. The lock-free event accessors,
        /// SubscribeConnectionEvent and UnsubscribeConnectionEvent all write this field.
        /// </summary>
        private ConnectionDelegate _connectionHandler = null;
        /// <summary>
        /// Read and written only through ConInProgress. Connect sets it; cancelling, a failed
        /// connect request, a disconnect or an event with no hot network clears it.
        /// </summary>
        private bool _bConInProgress = false;
        /// <summary>
        /// Stays true while the Wi-Fi key dialog is open, so a second key request arriving
        /// meanwhile returns Ignore instead of opening another dialog.
        /// </summary>
        private bool _bWiFiDialogUp = false;

        // MobilityService status handling
        private bool _isMobilityServiceRunning;
        /// <summary>
        /// Created lazily by StartServiceCheck, and its Tick runs CheckService every
        /// SERVICE_CHECK_INTERVAL.
        /// </summary>
        private ManagedTimer _serviceChecker;
        /// <summary>
        /// Guards timer creation and the whole of CheckService, so a start check and a tick cannot
        /// interleave their status transitions.
        /// </summary>
        private readonly object _lockServiceCheck = new object();
        /// <summary>
        /// The network of the connect in flight. It is meaningful only while ConInProgress is true,
        /// because the ConInProgress setter nulls it when the flag is cleared.
        /// </summary>
        private JunoNetwork _connectingNetwork = null;
        /// <summary>
        /// Static, so the count of consecutive failed probes is shared across instances.
        /// CheckService resets it to 0 once it accepts a result.
        /// </summary>
        private static uint _failedAttempts = 0;
        #endregion

        /// <summary>
        /// Add and remove are lock-free. Each loop builds a new combined delegate from the current
        /// value and retries until CompareExchange finds _connectionHandler unchanged, so concurrent callers never
        /// lose a handler.
        /// </summary>
        private event ConnectionDelegate _eventConnectivity
        {
            add
            {
                ConnectionDelegate comparand;
                ConnectionDelegate handler = _connectionHandler;

                do
                {
                    comparand = handler;
                    ConnectionDelegate newHandler = (ConnectionDelegate)Delegate.Combine(comparand, value);
                    // CompareExchange returns the value it found. If that is not the snapshot comparand,
                    // another thread changed _connectionHandler, and the loop runs again with the newer value.
                    handler = Interlocked.CompareExchange(ref _connectionHandler, newHandler, comparand);
                } while (handler != comparand);
            }

            remove
            {
                ConnectionDelegate comparand;
                ConnectionDelegate handler = _connectionHandler;

                do
                {
                    comparand = handler;
                    // Delegate.Remove yields null when the last handler is removed, so
                    // _connectionHandler can become null. SubscribeConnectionEvent then builds a
                    // fresh handler.
                    ConnectionDelegate newHandler = (ConnectionDelegate)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref _connectionHandler, newHandler, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// If the service already answers the keep-alive, startup runs at once instead of waiting
        /// up to 5 seconds for the first tick. The timer is started either way, so later crashes
        /// and restarts are still detected.
        /// </summary>
        public MobilityServiceSDK()
        {
            if (GetServiceStatus())
            {
                MobilityServiceStartHandler();
            }

            StartServiceCheck();
        }

        /// <summary>
        /// Clearing the flag also drops _connectingNetwork, so any path that ends a connect attempt
        /// forgets which network it was for.
        /// </summary>
        private bool ConInProgress
        {
            get { return _bConInProgress; }
            set
            {
                _bConInProgress = value;
                if (!_bConInProgress)
                {
                    _connectingNetwork = null;
                } 
            }
        }

        #region Mobility Service Handling

        /// <summary>
        /// Returns false if starting the event manager or subscribing throws. The start handler
        /// stores that result in _isMobilityServiceRunning, so the next successful probe tries
        /// startup again.
        /// </summary>
        public bool Initialize()
        {
            bool bRet = false;
            try
            {
                sydeTix.EventSDK.EventManager.Instance.Start();
                SubscribeConnectionEvent();
                bRet = true;
            }
            catch (Exception e)
            {
                _log.Info("Initialize: Exception {0}", e.Message);
            }

            return bRet;
        }

        /// <summary>
        /// Get the connectivity Sdk's Keep-Alive status to find the status of the Mobility service process
        /// </summary>
        private bool GetServiceStatus()
        {
            bool mobilityServiceStatus = false;
            if (_connectivitySDK != null)
            {
                // The keep-alive result is the only signal of service health. False means either
                // that the probe failed or that the SDK object is absent.
                mobilityServiceStatus = _clientUtilSDK.KeepAlive();
            }
            return mobilityServiceStatus;
        }

        /// <summary>
        /// The timer is only created here and subscribed to CheckService; StartServiceCheck starts
        /// it.
        /// </summary>
        private void InitServerCheckTimer()
        {
            _serviceChecker = new ManagedTimer("ServiceChecker Timer", SERVICE_CHECK_INTERVAL, null);
            _serviceChecker.Tick += new EventHandler(CheckService);
        }

        /// <summary>
        /// Runs under the service-check lock, so a concurrent tick cannot see a half-built timer.
        /// The null check lets repeated calls reuse the existing timer.
        /// </summary>
        private void StartServiceCheck()
        {
            lock (_lockServiceCheck)
            {
                _log.Info("---> Service check STARTED"); 
                if (_serviceChecker == null)
                {
                    InitServerCheckTimer();
                }
                if (_serviceChecker != null)
                {
                    _serviceChecker.Start();
                }
            }
        }

        /// <summary>
        /// Acts on edges between the last known state and the probe. Running then down leads to
        /// cleanup. Not running then up leads to startup. Running and up, or down and down once the
        /// debounce has passed, change nothing except resetting the failure count.
        /// </summary>
        private void CheckService(object sender, EventArgs e)
        {
            bool status;
            lock (_lockServiceCheck)
            {
                status = GetServiceStatus();
                // debounce mobilityservice to ignore 1st failure and check again later
                if (!status && _failedAttempts <= SERVICE_FAILURE_TOLERANCE)
                {
                    ++_failedAttempts;
                    _log.Info("Ignore failure to get the service status");
                    return;
                }

                // Reached on a successful probe or on a failure past the tolerance. Either way the
                // next failure starts a fresh run of seven ignored probes.
                _failedAttempts = 0;
                // detect Mobility crash and perform cleanup steps
                if (_isMobilityServiceRunning && !status)
                {
                    _log.Info("ServiceCheck ->  Running : {0}. Performing Cleanup steps", status);
                    MobilityServiceStopHandler();
                }
                // Handle startup conditions and use cases
                else if (!_isMobilityServiceRunning)
                {
                    // Also covers a service that was up but whose earlier Initialize returned
                    // false, because that left _isMobilityServiceRunning false.
                    if (status)
                    {
                        _log.Info("ServiceCheck ->  Running : {0}. Performing Startup steps", status);
                        MobilityServiceStartHandler();
                    }
                }
            }
        }

        /// <summary>
        /// The running flag reflects whether event setup succeeded, not only whether the probe
        /// answered.
        /// </summary>
        private void MobilityServiceStartHandler()
        {
            iJunoContext.Instance.LogInfo("sydeTix Mobility service Started");
            _isMobilityServiceRunning = Initialize();
        }

        /// <summary>
        /// The flag is cleared before unsubscribing, so a tick that runs after this call takes the
        /// startup path once the probe succeeds again. The iPass networks are then deleted from
        /// Pulse.
        /// </summary>
        private void MobilityServiceStopHandler()
        {
            iJunoContext.Instance.LogInfo("sydeTix Mobility service Stopped");
            _isMobilityServiceRunning = false;
            UnInitialize();
            iJunoContext.Instance.PulseDeleteiPassNetworks();
        }
        #endregion

        #region Alt Subscribe Methods
        // The C# delegate approach
        //
        private void SubscribeConnectionEvent()
        {
            // The handler is created once and reused, so repeated subscriptions after restarts
            // hand the SDK the same target method.
            if (_connectionHandler == null)
            {
                _connectionHandler = new ConnectionDelegate(this.ConnectionEventHandler);
            }

            // The SDK takes an Action, so the delegate is wrapped. Connection events then invoke
            // ConnectionEventHandler.
            _connectivitySDK.SubscribeConnectionUpdates(new Action<CConnectivityEventArg>(_connectionHandler));
            _log.Info("Successfully subscribed for the connection events");
        }

        private void UnsubscribeConnectionEvent()
        {
            // Setting the field to null afterwards makes the next SubscribeConnectionEvent build a
            // new handler.
            if (_connectionHandler != null)
            {
                MobilityEngineEventDispatcher.UnregisterEvent(_connectionHandler);

                _connectionHandler = null;
            }
        }
        #endregion

        /// <summary>
        /// Unsubscribing is the only teardown done here. The timer and the event manager keep
        /// running.
        /// </summary>
        public void UnInitialize()
        {
            UnsubscribeConnectionEvent();
        }

        /// <summary>
        /// Linear scan that returns the first available network whose UniqueNetworkId equals the
        /// hot network's, or null when none matches.
        /// </summary>
        private CNetwork FindHotNetwork(ReadOnlyCollection<CNetwork> availableNetworks, HotNetwork hot)
        {
            CNetwork network = null;
            foreach (CNetwork n in availableNetworks)
            {
                if (hot.UniqueNetworkId.Equals(n.UniqueNetworkId))
                {
                    network = n;
                    break;
                }
            }
            return network;
        }

        /// <summary>
        /// Returns Ignore without showing anything when no network is given or a key dialog is
        /// already open. Otherwise it returns the dialog's choice.
        /// </summary>
        private IMU.EnumAuthAction ProcessWiFiKeyRequired(CNetwork network)
        {
            if (network == null || _bWiFiDialogUp)
            {
                return IMU.EnumAuthAction.Ignore;
            }

            // Set before the blocking dialog call and cleared after it, so the guard covers the
            // whole time the dialog is shown.
            _bWiFiDialogUp = true;
            IMU.EnumAuthAction retVal = IMU.UIClientHelper.ShowWiFiKeyRequired(network.NetworkName, network.MediaType, network.UniqueNetworkId.AdapterId);
            // if cancel, cancelconnection
            if (retVal == IMU.EnumAuthAction.Cancel)
            {
                // A Cancel choice from the user also stops the SDK's connect attempt and clears
                // ConInProgress.
                CancelConnection(network);
            }
            // ignore and continue;

            _bWiFiDialogUp = false;
            return retVal;
        }

        // BrowserBasedAuthentication
        private void ShowBrowserLogin(string url = null)
        {
            IMU.UIClientHelper.ShowBrowserLogin(url);
        }

        private void CloseBrowserLogin()
        {
            IMU.UIClientHelper.CloseBrowserLogin();
        }

        /// <summary>
        /// Open shows the browser login without a URL, Connected closes it, Close does nothing, and
        /// any other value is only logged.
        /// </summary>
        private void ProcessExternalAuthenticationStatus(ExternalAuthenticationStatus status)
        {
            switch (status)
            {
                case ExternalAuthenticationStatus.Open:
                    ShowBrowserLogin();
                    break;
                case ExternalAuthenticationStatus.Connected:
                    CloseBrowserLogin();
                    break;
                case ExternalAuthenticationStatus.Close:
                    break;
                default:
                    _log.Info("Invalid ExternalAuthenticationStatus value: {0}", status);
                    break;
            }
        }

        /// <summary>
        /// Same mapping as the external authentication status, except that Open passes the captcha
        /// URL to the browser login. Status must hold a value, because .Value is read directly.
        /// </summary>
        private void ProcessCaptchaStatus(HotNetwork.CaptchaInfo captcha)
        {
            switch (captcha.Status.Value)
            {
                case ExternalAuthenticationStatus.Open:
                    ShowBrowserLogin(captcha.CaptchaUrl);
                    break;
                case ExternalAuthenticationStatus.Connected:
                    CloseBrowserLogin();
                    break;
                case ExternalAuthenticationStatus.Close:
                    break;
                default:
                    _log.Info("Invalid Captcha status value: {0}", captcha.Status.Value.ToString());
                    break;
            }
        }

        /// <summary>
        /// Translates an SDK failure into a Pulse network status. For example,
        /// AuthenticationFailure becomes PulseNetworkStatusAuthFailure, and
        /// ExternalAuthenticationTimeout becomes the captive-portal failure.
        /// </summary>
        private void ProcessFailure(CNetwork network, ConnectionFailure failure, JunoNetwork junoNetwork)
        {
            iPulseWrapper.PulseNetworkStatus pulseErrorStatus = iPulseWrapper.PulseNetworkStatus.PulseNetworkStatusNone;
            switch (failure)
            {
                case ConnectionFailure.LinkFailure:
                    pulseErrorStatus = iPulseWrapper.PulseNetworkStatus.PulseNetworkStatusLinkFailure;
                    break;
                case ConnectionFailure.AmIOnFailure:
                    pulseErrorStatus = iPulseWrapper.PulseNetworkStatus.PulseNetworkStatusInternetFailure;
                    break;
                case ConnectionFailure.AuthenticationFailure:
                    pulseErrorStatus = iPulseWrapper.PulseNetworkStatus.PulseNetworkStatusAuthFailure;
                    break;
                case ConnectionFailure.ExternalAuthenticationTimeout:
                    pulseErrorStatus = iPulseWrapper.PulseNetworkStatus.PulseNetworkStatusCaptivePortalFailure;
                    break;
                case ConnectionFailure.CertificateFailure:
                    pulseErrorStatus = iPulseWrapper.PulseNetworkStatus.PulseNetworkStatusCertificateError;
                    break;
                default:
                    Logic.Assert(false, "Invalid ConnectionFailure value: {0}", failure);
                    break;
            }

            // An unmapped failure leaves the status at None, so nothing is written to Pulse for
            // it.
            if (pulseErrorStatus != iPulseWrapper.PulseNetworkStatus.PulseNetworkStatusNone)
            {
                iJunoContext.SetPulseNetworkStatus(junoNetwork, pulseErrorStatus);
            }
        }

        /// <summary>
        /// Of the notification contents, only a connection failure is acted on here. A failure is
        /// processed only when the notifications object exists and is marked available.
        /// </summary>
        private void ProcessHotNotifications(CNetwork network, HotNetwork.Notifications notifications, JunoNetwork junoNetwork)
        {
            if (notifications != null && notifications.IsAvailable)
            {
                if (notifications.ConnectionFailure != null)
                {
                    ProcessFailure(network, notifications.ConnectionFailure.Value, junoNetwork);
                }
            }
        }

        /// <summary>
        /// Consent is reported to the SDK only on OK. Any other answer sends nothing.
        /// </summary>
        private void AskUserConsent(CNetwork network, string userMessage)
        {
            IMU.UIClientHelper.UserConsent result = IMU.UIClientHelper.AskUserConsent(userMessage);
            if (result == IMU.UIClientHelper.UserConsent.OK)
            {
                _connectivitySDK.SetUserConsent(true);
            }
        }

        private void ProcessHotNetwork(CNetwork network, HotNetwork hotNetwork)
        {
        }

        /// <summary>
        /// Builds one log line with hot, warm and cold sections. For example: caption, then
        /// Hot={Net1(Connected,stamp) Action=X `Notifications=[AuthenticationFailure]}, then
        /// `Warm=[Net2(Disconnected)], then `Cold=[Net3].
        /// </summary>
        private void LogEngineState(CConnectivityEventArg arg)
        {
            StringBuilder log = new StringBuilder(arg.ShortCaption);
            HotNetwork hotNetwork = arg.ActiveNetworks.HotNetwork;
            if (hotNetwork != null)
            {
                log.Append(" `Hot={");
                log.AppendFormat("{0}({1},{2}) Action={3}",
                    hotNetwork.NetworkName,
                    hotNetwork.ConnectionState, hotNetwork.StateTimeStamp,
                    hotNetwork.HotAction);

                HotNetwork.Notifications notifications = hotNetwork.HotNotifications;
                if (notifications != null && notifications.IsAvailable)
                {
                    // Each list starts with a format that carries its opening label; after the
                    // first item, the format switches to ", {0}". This way only the entries that
                    // are present are separated by commas.
                    string format = "`Notifications=[{0}";
                    if (notifications.ConnectionFailure != null)
                    {
                        log.AppendFormat(format, notifications.ConnectionFailure.Value);
                        format = ", {0}";
                    }
                    if (notifications.ExternalAuthenticationStatus != null)
                    {
                        log.AppendFormat(format, notifications.ExternalAuthenticationStatus.Value);
                        format = ", {0}";
                    }
                    if (notifications.NewAuthenticationMethodRequest)
                    {
                        log.AppendFormat(format, "NewAuthenticationMethodRequest");
                        format = ", {0}";
                    }
                    log.Append("]");
                }
                log.Append("}");
            }

            // The Warm section, including its opening and closing brackets, appears only if at
            // least one network is neither hot nor blocked. The Cold brackets are always written,
            // even when empty.
            string netFormat = " `Warm=[{0}";
            string close = string.Empty;
            foreach (CNetwork n in arg.AvailableNetworks)
            {
                bool isHot = (hotNetwork != null) && hotNetwork.UniqueNetworkId.Equals(n.UniqueNetworkId);
                // Warm means any network other than the hot one that is not Blocked, whatever its
                // other connection state.
                if (!isHot && n.ConnectionState != ConnectionState.Blocked)
                {
                    log.AppendFormat(netFormat, n.NetworkName);
                    log.AppendFormat("({0})", n.ConnectionState, n);
                    netFormat = ", {0}";
                    close = "]";
                }
            }
            log.Append(close);

            log.Append(" `Cold=[");
            {
                string netf = "{0}";
                foreach (CNetwork n in arg.AvailableNetworks)
                {
                    // Cold lists only networks in the Blocked state.
                    if (n.ConnectionState == ConnectionState.Blocked)
                    {
                        log.AppendFormat(netf, n.NetworkName);
                        netf = ", {0}";
                    }
                }
                log.Append("]");
                _log.Info(log.ToString());
            }
        }

        // event handler when connection state changed
        private void ConnectionEventHandler(CConnectivityEventArg arg)
        {
            // Logging comes first, so the raw event is recorded even if a later step throws.
            LogEngineState(arg);

            // Update the list of available networks
            ReadOnlyCollection<CNetwork> availableNetworks = arg.AvailableNetworks.AsReadOnly();
            // The Pulse list is rebuilt on every event, whether or not a hot network is present.
            RefreshiPassNetworks(availableNetworks);

            ActiveNetworks activeNetworks = arg.ActiveNetworks;
            HotNetwork hotNetwork = activeNetworks.HotNetwork;
            if (hotNetwork != null)
            {
                _log.Info("Hot network from activenetworks: {0}", hotNetwork.UniqueNetworkId);
                // The hot network's details come from the matching entry in the available list. If
                // the hot network is not in that list, nothing further is done for this event.
                CNetwork network = FindHotNetwork(availableNetworks, hotNetwork);
                if (network != null)
                {
                    JunoNetwork junoNetwork = iJunoContext.FindNetworkByUNID(network.UniqueNetworkId);
                    // The Pulse state is touched only when the matching Pulse network reports a
                    // connection state change, which avoids committing the same update on every
                    // event.
                    if (junoNetwork != null && junoNetwork.HasConnectionStateUpdated)
                    {
                        ProcessHotNetwork(network, hotNetwork);
                        // While the hot network is mid-connection, Pulse shows internet as
                        // detecting. A Connected state already got its internet value from
                        // AddiPassNetwork, and Blocked networks are skipped.
                        if ((junoNetwork.ConnectionState != ConnectionState.Connected) && (junoNetwork.ConnectionState != ConnectionState.Blocked))
                        {
                            junoNetwork.InternetConnectivity = iPulseWrapper.PulseNetworkInternetConnectivity.PulseNetworkInternetDetecting;
                            iJunoContext.Instance.SetPulseAttributeNetworkInternet(junoNetwork);
                            iJunoContext.Instance.PulseCommitContext(junoNetwork.PulseNetwork);
                        }
                    }
                    ProcessHotNotifications(network, hotNetwork.HotNotifications, junoNetwork);
                }
            }
            else
            {
                // An event with no hot network ends any tracked connect attempt and clears
                // _connectingNetwork.
                ConInProgress = false;
            }
        }

        // Refresh the available list of sydeTix Networks stored in Pulse 
        private void RefreshiPassNetworks(ReadOnlyCollection<CNetwork> cNetworks)
        {
            // Parse the list of connectivityManager networks into a list of sydeTix networks
            List<JunoNetwork> networkList = new List<JunoNetwork>();
            // The list starts empty, so Pulse receives exactly the networks in this event, with
            // priorities and lock flags set.
            ConvertAvailableNetworks(ref networkList, cNetworks);

            // Refresh the sydeTix networks
            iJunoContext.RefreshiPassNetworks(ref networkList);
        }

        /// <summary>
        /// Returns true for null data. Otherwise it returns false at the first field that is
        /// present, shown and empty. For example, a shown Password with an empty value fails, while
        /// a hidden empty Pin is ignored.
        /// </summary>
        private bool ValidateCredentials(CAccountData acctData)
        {
            bool bAllRequiredFilled = true;
            if (acctData != null)
            {
                CAttributeBase[] credfields = { acctData.Prefix, acctData.Username, acctData.Domain, acctData.Password, acctData.Pin, acctData.Token };
               
                foreach (CAttributeBase attr in credfields)
                {
                    if (attr != null && attr.Show && string.IsNullOrEmpty(attr.Value))
                    {
                        bAllRequiredFilled = false;
                        break;
                    }
                }
            }
            return bAllRequiredFilled;
        }

        private string GetConnectUser(CAccountData acctData)
        {
            string user = string.Empty;

            if (acctData != null)
            {
                user += acctData.Username != null ? acctData.Username.Value : string.Empty;
                user += acctData.Domain != null ? "@" + acctData.Domain.Value : string.Empty;
            }

            return user;
        }

        /// <summary>
        /// Returns the dialog's action unchanged. The flags are passed straight through to the UI
        /// helper.
        /// </summary>
        private IMU.EnumAuthAction ShowCredentialsDialog(string acctName, bool isVPN, bool onlyUsernameDomain)
        {
            return iMobility.Util.UIClientHelper.ShowCredentialsDialog(acctName, isVPN, onlyUsernameDomain);
        }

        private void ShowOptions()
        {
            IMU.UIClientHelper.ShowOptionsDialog();
        }

        private void ShowHelp()
        {
            IMU.UIClientHelper.ShowHelpDialog();
        }

        private void ShowDialup()
        {
            IMU.UIClientHelper.ShowDialupDialog();
        }

        #region iMobilityService members

        /// <summary>
        /// Each of the three menu handlers shows its dialog between trace entry and exit logs and
        /// always returns true.
        /// </summary>
        bool iMobilityService.OnDialup()
        {
            _log.TraceEnter();
            ShowDialup();
            _log.TraceExit();
            return true;
        }

        bool iMobilityService.OnHelp()
        {
            _log.TraceEnter();
            ShowHelp();
            _log.TraceExit();
            return true;
        }

        bool iMobilityService.OnOptions()
        {
            _log.TraceEnter();
            ShowOptions();
            _log.TraceExit();
            return true;
        }

        /// <summary>
        /// Only one connect is tracked at a time. A request for the network already connecting
        /// returns false, while a request for another network cancels the earlier one first.
        /// </summary>
        bool iMobilityService.Connect(JunoNetwork network)
        {
            if (network == null)
            {
                return false;
            }

            // if another connection is in progress
            if (ConInProgress)
            {
                _log.Info( "## Another connection in progress, cancelling current connection.");
                // The identity check uses the UniqueNetworkId values of the tracked network and
                // the requested one.
                if (_connectingNetwork.UniqueNetworkId == network.UniqueNetworkId)
                {
                    _log.Info("Connection already in progress to the same network, ignoring the new connect request.");
                    return false;
                }
                else
                {
                    // Cancel the existing connection
                    Cancel(_connectingNetwork);
                    _connectingNetwork = null;
                }
            }

            // The flag is set before the network is recorded, because the setter only clears
            // _connectingNetwork when the flag is false.
            ConInProgress = true;
            _connectingNetwork = network;

            String networkName = network.NetworkName;
            string acctName;
            // A restricted Virtual network, such as a campus VPN, takes the master account name
            // rather than the network's own account.
            bool isVpnCampus = ((network.MediaType == IPC.EnumMediaType.Virtual) && network.IsRestrictedNetwork);
            if (isVpnCampus)
            {
                acctName = _connectivitySDK.GetMasterAccountName(false, Cookie);
            }
            else
            {
                acctName = network.Account;
            }

            bool is8021x;
            // For 802.1x networks, the campus account from the SDK replaces whichever name was
            // chosen above. The returned 802.1x flag is not used afterwards.
            if (network.Is8021x)
            {
                acctName = _connectivitySDK.GetCampusNetworkAccount(network.UniqueNetworkId, out is8021x);
            }
            // use masterAccount name if no account specified.
            if (string.IsNullOrEmpty(acctName))
            {
                // The master account is the last fallback whenever the name resolved so far is
                // null or empty.
                acctName = _connectivitySDK.GetMasterAccountName(false, Cookie);
            }

            _log.Info("Account Name: {0}", acctName);

            CAccountData accountData = null;

            // The Pulse network is converted back into the SDK's type, so the connect request and
            // a possible cancel use the same object.
            CNetwork connect = NetworkTranslator.Convert(network);

            CUserInfo userinfo = new CUserInfo()
            {
                AccountName = acctName,
            };

            string logMsg;
            // AuthenticationMethod.Any leaves the choice of method to the SDK. A true result means
            // the request was sent, not that the connection succeeded; later progress arrives as
            // connection events.
            if (_connectivitySDK.Connect(connect, userinfo, Cookie, AuthenticationMethod.Any))
            {
                logMsg = string.Format("** Connect request sent to network : {0} by user : {1}", networkName, GetConnectUser(accountData));
            }
            else
            {
                logMsg = string.Format("## Failed to Connect to : {0} by user : {1}", networkName, GetConnectUser(accountData));
                // On a rejected request, the SDK attempt is cancelled and tracking is cleared, so
                // a retry is not mistaken for a duplicate.
                _connectivitySDK.Cancel(connect, Cookie);
                ConInProgress = false;
            }
            _log.Info(logMsg);
            iJunoContext.Instance.LogInfo(logMsg);

            // Returns true for any non-null network, whether or not the SDK accepted the request.
            // The result of the attempt is reported through connection events and the log.
            return true;
        }

        /// <summary>
        /// While a connect is in progress, this cancels the given network's attempt instead of
        /// disconnecting. Otherwise it asks the SDK to disconnect and clears tracking.
        /// </summary>
        bool iMobilityService.Disconnect(JunoNetwork network)
        {
            if (network == null)
            {
                return false;
            }

            CNetwork n = NetworkTranslator.Convert(network);
            if (ConInProgress)
            {
                CancelConnection(n);
            }
            else
            {
                _connectivitySDK.Disconnect(n, Cookie);
                iJunoContext.Instance.LogInfo(string.Format("Disconnect from network <{0}> requested.", network.NetworkName));
                ConInProgress = false;
            }
            return true;
        }

        /// <summary>
        /// Every cancel path here ends by clearing ConInProgress, which also drops
        /// _connectingNetwork.
        /// </summary>
        private void CancelConnection(CNetwork cNetwork)
        {
            _connectivitySDK.Cancel(cNetwork, Cookie);
            ConInProgress = false;
        }

        /// <summary>
        /// Cancels the existing connection and/or active connect progress
        /// </summary>
        /// <param name="network">
        ///   <para>- The network in connection progress</para>
        /// </param>
        public bool Cancel(JunoNetwork network)
        {
            _log.TraceEnter();
            // A null network is accepted and only traced. The method returns true in both cases.
            if (network != null)
            {
                CNetwork n = NetworkTranslator.Convert(network);
                CancelConnection(n);
            }

            _log.TraceExit();
            return true;
        }

        /// <summary>
        /// Lock rules, in order: a Virtual network that is not restricted is locked. A non-Virtual
        /// network is locked when disableOtherNetworks is true. Any other network is locked exactly
        /// when EnableNetwork is false.
        /// </summary>
        private bool AddiPassNetwork(ref List<JunoNetwork> networkList, CNetwork netInfo, int priority, bool disableOtherNetworks)
        {
            JunoNetwork junoNetwork = NetworkTranslator.Convert(netInfo);
            junoNetwork.NetworkPriority = (uint)priority;

            // lock out non campus vpn networks when not inside.
            //
            if (netInfo.MediaType == IPC.EnumMediaType.Virtual && !netInfo.IsRestrictedNetwork)
            {
                junoNetwork.NetworkLocked = 1;
            }
            else if (netInfo.MediaType != IPC.EnumMediaType.Virtual && disableOtherNetworks)
            {
                // block all other networks when autodetect vpn is true and in-campus
                junoNetwork.NetworkLocked = 1;
            }
            else
            {
                // The lock value is 0 for unlocked and 1 for locked. The 0u literal keeps both
                // branches of the conditional as uint.
                junoNetwork.NetworkLocked = netInfo.EnableNetwork ? 0u : 1;
            }

            // LinkConnected maps to a Pulse Connected state with internet set to no. Connected
            // only sets internet to yes, leaving NetworkState as the converter produced it.
            if (netInfo.ConnectionState == ConnectionState.LinkConnected)
            {
                // Sync up Pulse SDK network state to 'Connected'
                junoNetwork.NetworkState = iPulseWrapper.PulseNetworkState.PulseNetworkStateConnected;

                // Sync up Pulse SDK internet connectivity state to 'no'.
                //
                junoNetwork.InternetConnectivity = iPulseWrapper.PulseNetworkInternetConnectivity.PulseNetworkInternetNo;
            }
            else if (netInfo.ConnectionState == ConnectionState.Connected)
            {
                // Sync up Pulse SDK internet connectivity state to 'yes'
                //
                junoNetwork.InternetConnectivity = iPulseWrapper.PulseNetworkInternetConnectivity.PulseNetworkInternetYes;
            }
            networkList.Add(junoNetwork);

            return true;
        }
        
        // Convert from ClassicStubEngine to JunoNetworkList
        private void ConvertAvailableNetworks(ref List<JunoNetwork> networkList, ReadOnlyCollection<CNetwork> cAvailableNetworks)
        {
            // Disable other networks when VPN auto detect end point is set
            // User can't decide on priority for VPN network so we need to disable all other netowrks when autodetect endpoint
            // is set
            bool disableOtherNetworks = DisableNetworksForConnect(cAvailableNetworks);

            // merge our list of networks into JunoNetwork type.
            //
            int priority = 1;
            // Priority follows list order. Every Connected network gets 1, and each other network
            // takes the next number from 2 up. For example, [A idle, B Connected, C idle] gives
            // A=2, B=1, C=3.
            foreach (CNetwork netInfo in cAvailableNetworks)
            {
                // editorial: hot network should be priority 1 always.
                if (netInfo.ConnectionState == ConnectionState.Connected)
                {
                    AddiPassNetwork(ref networkList, netInfo, 1, disableOtherNetworks);
                }
                else
                {
                    AddiPassNetwork(ref networkList, netInfo, ++priority, disableOtherNetworks);
                }
            }

        }

        /// <summary>
        /// Looks only at networks that are not Blocked. It returns true when at least one of them
        /// is Virtual and none is Ethernet. For example, a VPN plus a Wi-Fi network gives true, and
        /// a VPN plus Ethernet gives false.
        /// </summary>
        private bool DisableNetworksForConnect(ReadOnlyCollection<CNetwork> cAvailableNetworks)
        {
            bool disableOtherNetwork = false;
            bool isLannNetwork = false;
            bool isVpnNetwork = false;

            // Find out active network type
            foreach (CNetwork net in cAvailableNetworks)
            {
                // ignore if its invalid or network is not activated for this account.

                if (net.ConnectionState != ConnectionState.Blocked)
                {
                    if (net.MediaType == IPC.EnumMediaType.Virtual)
                    {
                        isVpnNetwork = true;
                    }
                    else if (net.MediaType == IPC.EnumMediaType.Ethernet)
                    {
                        isLannNetwork = true;
                    }
                }
            }

            // Conditions are as follows :

            // if active network is LAN and VPN and autodetect is ON then disable other networks
            // for connecting any network. But we should allow user to connect to LAN and disconnect VPN.
            if (isVpnNetwork && !isLannNetwork)
            {
                // if active network is only VPN and autodetect is ON then disable other networks
                // for connecting any network
                disableOtherNetwork = true;
            }

            // With a single result, this value locks every non-Virtual network in AddiPassNetwork
            // for the whole list.
            return disableOtherNetwork;
        }

        /// <summary>
        /// The caller's list is appended to, not cleared. It returns false, and adds nothing, when
        /// the SDK is absent or its query fails.
        /// </summary>
        bool iMobilityService.GetAvailableNetworks(ref List<JunoNetwork> networkList)
        {
            bool bRet = false;
            if (_connectivitySDK != null)
            {
                List<CNetwork> cConnectivityNetworks = new List<CNetwork>();
                if (_connectivitySDK.GetAvailableNetworks(out cConnectivityNetworks))
                {
                    // The SDK's list is wrapped read-only, so the conversion step cannot change
                    // it.
                    System.Collections.Generic.IList<CNetwork> cAvailableNetworks = cConnectivityNetworks;
                    ConvertAvailableNetworks(ref networkList, new ReadOnlyCollection<CNetwork>(cAvailableNetworks));
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// The three auto-connect methods return the SDK's result, or false without any call when
        /// the SDK object is null.
        /// </summary>
        bool iMobilityService.AutoConnect()
        {
            bool status = false;
            if (_connectivitySDK != null)
            {
                status = _connectivitySDK.AutoConnect();
            }

            return status;
        }

        bool iMobilityService.ForceAutoConnect()
        {
            bool status = false;
            if (_connectivitySDK != null)
            {
                status = _connectivitySDK.ForceAutoConnect();
            }

            return status;
        }

        bool iMobilityService.AutoDisconnect()
        {
            bool status = false;
            if (_connectivitySDK != null)
            {
                status = _connectivitySDK.AutoDisconnect();
            }

            return status;
        }
        #endregion
    }
}
