/*
 * Keeps the main window's networking state in step with the mobility service: a cache of Network
 * objects keyed by UniqueNetworkId, the visible network lists, the status code and its localized
 * message, and the window mode. Setting SystemMode drives most of it, since each mode picks a
 * status code and window mode and may clear networks, reset caches or queue SDK requests.
 * Refreshes are two-step: RefreshNetworkStatus queues ClearNetworks on the view model's Dispatcher
 * and starts a timer, and the timer's tick requests engine state on the SDK dispatcher. Device,
 * radio, SIM, logon and config callbacks update flight mode, SIM and SMS state and post messages
 * to the session details log or toasts. GetNetwork, FindNetwork and ClearNetworks call
 * Dispatcher.VerifyAccess, so they must run on that dispatcher's thread.
 */
using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Threading;
using iMobility.Model;
using iMobility.Resources;
using static iMobility.Resources.CauseCodeMapping3GPP;
using iMobility.Util;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.Presentation.Threading;
using sydeTix.SystemSettingsHelper;


namespace iMobility.ViewModel
{
    public partial class MainWindowViewModel : BaseWindowViewModel
    {

        #region Networking Properties and Methods

        public Network CurrentMBNetwork
        {
            get { return _currentMBNetwork; }
            private set { SetValue(ref _currentMBNetwork, value, "CurrentMBNetwork"); }
        }

        /// <summary>
        /// OnSIMStateUpdate writes the backing field directly, bypassing this setter, so that
        /// update raises no property change for IsProfileConfigEnabled.
        /// </summary>
        public bool IsProfileConfigEnabled
        {
            get { return _isProfileConfigEnabled; }
            private set { SetValue(ref _isProfileConfigEnabled, value, "IsProfileConfigEnabled"); }
        }

        /// <summary>
        /// Keeps the IsHot flag on the cached Network objects matching this value: the old hot
        /// network's flag is cleared and the new one's is set. It goes through GetNetwork, so it
        /// must run on the Dispatcher thread, and a UniqueNetworkId not yet cached gets a new
        /// Network added to _networksByUid. The setter does not call SetValue, so no property
        /// change is raised for HotNetwork.
        /// </summary>
        public HotNetwork HotNetwork
        {
            get { return _hotNetwork; }
            set
            {
                if (_hotNetwork != null)
                {
                    GetNetwork(_hotNetwork.UniqueNetworkId).IsHot = false;
                }

                _hotNetwork = value;

                if (_hotNetwork != null)
                {
                    GetNetwork(_hotNetwork.UniqueNetworkId).IsHot = true;
                }
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Toggles between the mini and full views. From Mini it goes to Full and selects the
        /// recommended network; any other mode, including Search, goes to Mini. The chosen mode is
        /// recorded in _userSelWindowMode.
        /// </summary>
        private void ShowNetworks()
        {
            var oldWindowMode = WindowMode;
            if (oldWindowMode == EnumWindowMode.Mini)
            {
                WindowMode = EnumWindowMode.Full;
                SelectedNetwork = RecommendedNetwork;
            }
            else
            {
                WindowMode = EnumWindowMode.Mini;
            }

            _userSelWindowMode = WindowMode;

            //Trigger the change event for the "Recommended" button 
            if (WindowMode == EnumWindowMode.Mini)
            {
                // RecommendedNetwork has not changed here, so the explicit notification forces
                // bindings to read it again before it is selected and scrolled into view.
                OnPropertyChanged("RecommendedNetwork");
                SelectedNetwork = RecommendedNetwork;
                ScrollNetworkIntoView(RecommendedNetwork);
            }
        }

        /// <summary>
        /// With clearCache false, only the visible lists, CurrentMBNetwork and the recommended and
        /// selected networks are reset, and _networksByUid keeps its Network objects and their
        /// state. With clearCache true, the cache and the connection state built on it are dropped
        /// as well. RefreshNetworkStatus passes its own flag through, and SystemMode changes use
        /// the default of true.
        /// </summary>
        private void ClearNetworks(bool clearCache = true)
        {
            Dispatcher.VerifyAccess();
            _networks.Clear();
            _topNetworks.Clear();
            _dslNetworks.Clear();
            _hiddenNetworks.Clear();
            CurrentMBNetwork = null;
            if (clearCache)
            {
                // Each cached network is marked Disconnected and sent through
                // ProcessUpdateCallback before the cache is emptied, so that callback's handling
                // of a state change runs for every network that was known.
                foreach (var network in _networksByUid.Values)
                {
                    network.ConnectionState = ConnectionState.Disconnected;
                    ProcessUpdateCallback(network);
                }
                // This must come before _networksByUid.Clear(), because the HotNetwork setter
                // looks up the old hot network through GetNetwork. After the clear, that lookup
                // would create and cache a fresh Network for it.
                HotNetwork = null;
                _networksByUid.Clear();
                ConnectedToInternetViaNetwork = false;
                IsMBConnectionActive = false;
                SysTrayIcon = EnumSysTrayIcon.NoNetworks;
                _connectionStatus.Hide();
                _lastConnectionMessageLogged = null;
                ConnectionDetailsVM.UpdateProgress();
            }
            RecommendedNetwork = null;
            SelectedNetwork = null;            
            SetButtonStates();
            // WPF only re-evaluates command CanExecute when asked, so the requery makes buttons
            // bound to commands reflect the emptied lists.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Get-or-create lookup that never returns null. The first call for an id creates a Network
        /// and stores it; later calls return that same instance until ClearNetworks empties the
        /// cache. For example, two calls with the same id in a row give one object, and the second
        /// call adds nothing.
        /// </summary>
        public Network GetNetwork(UniqueNetworkId uniqueNetworkId)
        {
            Dispatcher.VerifyAccess();

            Network network;
            if (!_networksByUid.TryGetValue(uniqueNetworkId, out network))
            {
                network = new Network(uniqueNetworkId);
                _networksByUid[uniqueNetworkId] = network;
            }

            return network;
        }

        /// <summary>
        /// Searches only the visible _networks list, not the _networksByUid cache, and returns the
        /// first match in list order, or null when nothing matches or the list is empty.
        /// </summary>
        public Network FindNetwork(Func<Network, bool> predicate)
        {
            Dispatcher.VerifyAccess();
            return _networks.FirstOrDefault(predicate);
        }

        private Network GetFirstConnectedNetwork()
        {
            // Null when no listed network is connected, which includes the empty list right after
            // ClearNetworks.
            return FindNetwork(o => o.IsConnected);
        }

        public EnumStatusCode StatusCode
        {
            get { return _statusCode; }
            // UpdateStatusMessage runs on every assignment, whatever SetValue returns, so setting
            // the same code again still rewrites the message text.
            set
            {
                SetValue(ref _statusCode, value, "StatusCode");
                UpdateStatusMessage();
            }
        }

        public string StatusMessageText
        {
            get { return _statusMessageText; }
            // The code is switched to Manual first, and the Manual case of UpdateStatusMessage
            // leaves the text alone, so text set here stays until another status code is assigned.
            set
            {
                StatusCode = EnumStatusCode.Manual;
                SetValue(ref _statusMessageText, value, "StatusMessageText");
            }
        }

        /// <summary>
        /// Turns the current status code into StatusMessageText. Most codes load a localized
        /// string, NoMessage and NetworksAvailable empty the text, and the group of codes near the
        /// end leaves whatever text was already there. For example, StatusCode = Connected leads to
        /// SetMessageText(Conn_Msg_Connected). An enum value not listed here reaches Logic.Fail.
        /// </summary>
        private void UpdateStatusMessage()
        {
            EnumStatusCode statusCode = _statusCode;
            switch (statusCode)
            {
                case EnumStatusCode.NoMessage:
                    ClearMessageText();
                    break;

                case EnumStatusCode.SearchingForService:
                    SetMessageText(SRID.Conn_Msg_SearchingForService);
                    break;

                case EnumStatusCode.ServiceNotRunning:
                    SetMessageText(SRID.Conn_Msg_ServiceNotRunning);
                    break;

                case EnumStatusCode.ConnectionStarted:
                    SetMessageText(SRID.Conn_Msg_ConnectionStarted);
                    break;

                case EnumStatusCode.CredentialsRequired:
                    SetMessageText(SRID.Conn_Msg_CredentialsRequired);
                    break;

                case EnumStatusCode.Authenticating:
                    SetMessageText(SRID.Conn_Msg_Authenticating);
                    break;

                case EnumStatusCode.AuthenticationSucceeded:
                    SetMessageText(SRID.Conn_Msg_AuthenticationSucceeded);
                    break;

                case EnumStatusCode.AuthenticationFailure:
                    SetMessageText(SRID.Conn_Msg_AuthenticationFailed);
                    break;

                case EnumStatusCode.Connected:
                    SetMessageText(SRID.Conn_Msg_Connected);
                    break;

                case EnumStatusCode.ConnectionCancelled:
                    SetMessageText(SRID.Conn_Msg_ConnectionCancelled);
                    break;

                case EnumStatusCode.NetworksNotAvailable:
                    SetMessageText(SRID.Conn_Msg_NetworksNotAvailable);
                    break;

                case EnumStatusCode.NetworksAvailable:
                    ClearMessageText();
                    break;

                case EnumStatusCode.ResumeMode:
                    SetMessageText(SRID.Conn_Msg_ResumeMode);
                    break;

                case EnumStatusCode.SearchingForNetworks:
                    SetMessageText(SRID.Conn_Msg_SearchingForNetworks);
                    break;

                case EnumStatusCode.RestartingService:
                    SetMessageText(SRID.Conn_Msg_Restarting);
                    break;

                case EnumStatusCode.ProfileNotFound:
                    SetMessageText(SRID.Conn_Msg_ProfileNotFound);
                    break;

                case EnumStatusCode.ProfileCorrupt:
                    SetMessageText(SRID.Conn_Msg_ProfileCorrupt);
                    break;

                case EnumStatusCode.ProfileUpdateInProgress:
                    SetMessageText(SRID.Conn_Msg_ProfileUpdateInProgress);
                    break;

                case EnumStatusCode.RepeatAuthentication:
                    SetMessageText(SRID.Conn_Msg_RepeatAuthentication);
                    // Besides the status text, this empties the message of the _connectionStatus
                    // popup.
                    _connectionStatus.ConnectionStatusMessage = String.Empty;
                    break;

                // These codes keep the previous text. After StatusMessageText is set, StatusCode
                // becomes Manual and the text just assigned stays in place.
                case EnumStatusCode.Manual:
                case EnumStatusCode.SuspendMode:
                case EnumStatusCode.WebWizard:
                case EnumStatusCode.ClientDeactivated:
                case EnumStatusCode.WebWizardActivationInProgress:
                case EnumStatusCode.AccountsUpdateInProgress:
                    break;

                default:
                    Logic.Fail("Bad status code: {0}", statusCode);
                    break;
            }
        }

        private void SetMessageText(SRID strKey)
        {
            // Writes the backing field through SetValue instead of the StatusMessageText setter,
            // so the status code is not forced to Manual. A key missing from the string table
            // yields an empty string.
            SetValue(ref _statusMessageText, StringTable.Get(strKey, string.Empty), "StatusMessageText");
        }

        private void ClearMessageText()
        {
            SetValue(ref _statusMessageText, string.Empty, "StatusMessageText");
        }

        internal void SetStatusConnectionCancelled()
        {
            // The status bar and the session details log both get the same
            // Conn_Msg_ConnectionCancelled string key.
            StatusCode = EnumStatusCode.ConnectionCancelled;
            ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_ConnectionCancelled);
        }

        private bool IsSystemMode(params EnumMobilityServiceMode[] modes)
        {
            // True when the current SystemMode is one of the arguments. A call with no arguments
            // is always false.
            return modes.Contains(SystemMode);
        }

        public bool IsDeactivated
        {
            get
            {
                // Covers two deactivated modes only. DeviceUnregisteredDeactivated counts for
                // IsActivationMode but not here.
                return IsSystemMode(
                    EnumMobilityServiceMode.AcaClientDeactivated,
                    EnumMobilityServiceMode.UserSuspendedDeactivated);
            }
        }

        public bool IsActivationMode
        {
            get
            {
                // True for any of these eight modes.
                return
                    IsSystemMode(
                        EnumMobilityServiceMode.AcaClientDeactivated,
                        EnumMobilityServiceMode.UserSuspendedDeactivated,
                        EnumMobilityServiceMode.DeviceUnregisteredDeactivated,
                        EnumMobilityServiceMode.WebWizardRequired,
                        EnumMobilityServiceMode.AccountsUpdateInProgress,
                        EnumMobilityServiceMode.ProfileCorruptOrNotFound,
                        EnumMobilityServiceMode.ActivationInProgress,
                        EnumMobilityServiceMode.SWUpdateDuringActivation);
            }
        }

        public EnumMobilityServiceMode SystemMode
        {
            get { return _systemMode; }
            set
            {
                // The transition is logged on every assignment, even when the value is unchanged.
                _log.Info("System Mode : {0} -> {1}", _systemMode, value);
                // Captured before SetValue overwrites _systemMode, so the Running case can tell
                // whether the service came back from Resume.
                var priorSystemMode = _systemMode;
                // The switch and the command requery run only when SetValue returns true, so
                // repeating the current mode does nothing beyond the log line.
                if (SetValue(ref _systemMode, value, "SystemMode"))
                {
                    switch (_systemMode)
                    {
                        case EnumMobilityServiceMode.SearchingForService:
                            StatusCode = EnumStatusCode.SearchingForService;
                            WindowMode = EnumWindowMode.Search;
                            ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_SearchingForService);
                            break;

                        case EnumMobilityServiceMode.NotRunning:
                            _log.Info("Mobility Service is not running.");
                            StatusCode = EnumStatusCode.ServiceNotRunning;
                            WindowMode = EnumWindowMode.NetworksNotAvailable;
                            // Full cache clear: every known network is reported disconnected and
                            // dropped. The VPN status, SIM and SMS caches and the SMS message list
                            // are reset as well, and the details view is opened to show why.
                            ClearNetworks();
                            ClearVPNConnectStatus();
                            SIMStateHelper.InvalidateCache();
                            SMSManagerHelper.InvalidateCache();
                            SMSMessageVM.CallLoadSMSMessages();
                            if (OptionsVM.IsDialSupported)
                            {
                                DialMainPageVM.Instance.HasInitialized = false;
                            }
                            ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_ServiceNotRunning);
                            ConnectionDetailsVM.IsViewingDetails = true;
                            break;

                        case EnumMobilityServiceMode.Running:
                            // Certain session details like "Mobility Service Initialized" are needed only for ServiceResume instances, to indicate that no login failures 
                            // are expected
                            if (priorSystemMode == EnumMobilityServiceMode.Resume)
                            {
                                ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_ServiceInitialized);
                            }

                            // The SDK work is queued at Send priority on the SDK dispatcher. It
                            // runs after _systemMode already holds Running, which RequestSIMStatus
                            // requires, because it returns early in any other mode.
                            SetInternetStatus(EnumNetworkState.NetworksNotFound);
                            App.SdkDispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
                            {
                                PostRefreshRequest();
                                InitializeSDK();
                                RequestSIMStatus();
                                RequestRadioStatus();
                            }));

                            if (OptionsVM.IsDialSupported)
                                DialMainPageVM.Instance.Init();

                            break;

                        case EnumMobilityServiceMode.SearchingForNetworks:
                            // Only the internet status changes here. StatusCode and WindowMode
                            // keep their previous values.
                            SetInternetStatus(EnumNetworkState.NetworksNotFound);
                            break;

                        case EnumMobilityServiceMode.Resume:
                            // Resume, Suspend and Restarting all follow the same pattern: a status
                            // code, the Search window, a full network clear, a VPN reset and a
                            // session log entry. SuspendMode is one of the status codes that leave
                            // the message text unchanged.
                            StatusCode = EnumStatusCode.ResumeMode;
                            WindowMode = EnumWindowMode.Search;
                            ClearNetworks();
                            ClearVPNConnectStatus();
                            ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_ResumeMode);
                            break;

                        case EnumMobilityServiceMode.Suspend:
                            StatusCode = EnumStatusCode.SuspendMode;
                            WindowMode = EnumWindowMode.Search;
                            ClearNetworks();
                            ClearVPNConnectStatus();
                            ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_SuspendMode);
                            break;

                        case EnumMobilityServiceMode.Restarting:
                            StatusCode = EnumStatusCode.RestartingService;
                            WindowMode = EnumWindowMode.Search;
                            ClearNetworks();
                            ClearVPNConnectStatus();
                            ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_Restarting);
                            break;

                        // Profile XML is missing
                        case EnumMobilityServiceMode.ProfileCorruptOrNotFound:
                            // This mode always maps to the ProfileCorrupt status here.
                            // ProfileNotFound is never chosen in this method.
                            StatusCode = EnumStatusCode.ProfileCorrupt;
                            WindowMode = EnumWindowMode.WebWizard;
                            ShowWelcomeScreen();
                            break;

                        case EnumMobilityServiceMode.WebWizardRequired:
                            WindowMode = EnumWindowMode.WebWizard;
                            // WebWizard is one of the status codes that leave the message text
                            // unchanged, so any earlier text stays visible behind the welcome
                            // screen.
                            StatusCode = EnumStatusCode.WebWizard;
                            //Show Welcome Screen anyway, case where ACA profile-download was cancelled
                            ShowWelcomeScreen();
                            break;

                        case EnumMobilityServiceMode.AcaClientDeactivated:
                            // Unlike the other two deactivated modes, this case does not call
                            // ClearNetworks, so the network lists and cache are kept while the
                            // window is minimized.
                            StatusCode = EnumStatusCode.ClientDeactivated;
                            WindowMode = EnumWindowMode.NetworksNotAvailable;
                            ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_ClientDeactivated);
                            ConnectionDetailsVM.IsViewingDetails = true;
                            _window.WindowState = WindowState.Minimized;
                            ShowAcaEmailVerified();
                            break;

                        case EnumMobilityServiceMode.UserSuspendedDeactivated:
                            StatusCode = EnumStatusCode.ClientDeactivated;
                            WindowMode = EnumWindowMode.NetworksNotAvailable;
                            ClearNetworks();
                            ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_ClientDeactivated);
                            ConnectionDetailsVM.IsViewingDetails = true;
                            _window.WindowState = WindowState.Minimized;
                            ShowUserSuspended();
                            break;

                        case EnumMobilityServiceMode.DeviceUnregisteredDeactivated:
                            StatusCode = EnumStatusCode.ClientDeactivated;
                            ClearNetworks();
                            WindowMode = EnumWindowMode.NetworksNotAvailable;
                            ConnectionDetailsVM.LogSessionDetails(SRID.Conn_Msg_ClientDeactivated);
                            ConnectionDetailsVM.IsViewingDetails = true;
                            // A string key missing from the table is handled by
                            // StringTable.TryGet. The welcome screen is shown after the dialog
                            // call.
                            MessageBoxToast.ShowDialog(StringTable.TryGet(SRID.DeviceDeactivtedMsg), Utils.EntityName, null, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                            ShowWelcomeScreen();
                            break;

                        case EnumMobilityServiceMode.ActivationInProgress:
                            // These three modes change neither the status code nor the window
                            // mode. Only the command requery after the switch runs.
                            break;

                        case EnumMobilityServiceMode.AccountsUpdateInProgress:
                            break;

                        case EnumMobilityServiceMode.SWUpdateDuringActivation:
                            break;

                        case EnumMobilityServiceMode.Unknown:
                        default:
                            // Unknown and any mode not listed end in Logic.Fail, but the requery
                            // below still runs.
                            Logic.Fail("Bad system mode: {0}", _systemMode);
                            break;
                    }
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// clearCache false marks a user-initiated refresh, which keeps the network cache, while
        /// the default clears everything. The search status is shown only while the service is
        /// Running. Any exception is logged and not rethrown.
        /// </summary>
        public void RefreshNetworkStatus(bool clearCache = true)
        {

            if(!clearCache)
                _log.Info("Executing User-initiated RefreshNetworkStatus");

            try
            {
                if (SystemMode == EnumMobilityServiceMode.Running)
                {
                    StatusCode = EnumStatusCode.SearchingForNetworks;
                    ConnectionDetailsVM.UpdateConnectivityPrompt(false);
                }

                // ClearNetworks calls VerifyAccess, so it is queued on the Dispatcher instead of
                // being called directly, which lets callers on other threads use this method. The
                // clear therefore runs later, not before PostRefreshRequest returns.
                Dispatcher.BeginInvoke(new Action<bool>(ClearNetworks), clearCache);
                PostRefreshRequest();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }   //RefreshNetworkStatus

        public void PostRefreshRequest()
        {
            //Allow time for the stop command to finish cleanly (this seems to 
            //prevent a random crash, and/or only provide half the results (e.g. managed networks),
            //and/or possibly prevent a timeout on the call if it returned before it was done refreshing)
            //RequestNetworksRefresh seems to have lots of delayed paths.
            _requestRefreshTimer.Start();
        }

        /// <summary>
        /// The timer is stopped first, so each Start gives exactly one tick. VerifyAccess throws
        /// unless this runs on the SDK dispatcher's thread, and it sits outside the try block, so
        /// that failure is not just logged.
        /// </summary>
        private static void OnPostRefreshRequest (object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();

            App.SdkDispatcher.VerifyAccess();

            try
            {
                _connectivityMgr.RequestEngineState();
                
                // Request an update to the adapter status
                // of the current network
                SdkCache.Device.RefreshAvailableAdapters();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

        }   //OnPostRefreshRequest

        #endregion Private Methods

        #region SMS Management

        /// <summary>
        /// Flags for SMS capability and readiness. They can be set internally and raise property
        /// change notifications through SetValue.
        /// </summary>
        public bool IsSMSConfigured
        {
            get { return _isSMSConfigured; }
            internal set { SetValue(ref _isSMSConfigured, value, "IsSMSConfigured"); }
        }

        public bool IsSMSSupported
        {
            get { return _isSMSSupported; }
            internal set { SetValue(ref _isSMSSupported, value, "IsSMSSupported"); }
        }

        public bool IsSMSDeviceReady
        {
            get { return _isSMSDeviceReady; }
            internal set { SetValue(ref _isSMSDeviceReady, value, "IsSMSDeviceReady"); }
        }

        #endregion

        #region MBEventListener

        #region Adapters and Flight Mode
        /// <summary>
        /// Only mobile data adapters are acted on, and any other adapter produces only the log
        /// line. On arrival, the SIM and SMS caches are reset and SIM and radio status are
        /// requested, which do nothing unless SystemMode is Running. On removal, flight mode is
        /// cleared and SMS messages are reloaded. Any change type for a mobile data adapter ends
        /// with an SMS control state update.
        /// </summary>
        private void OnDeviceUpdate(CDeviceEventArg deviceArgs)
        {
            _log.Info("Processing DeviceUpdate: Type={0}, Adapter={1}", deviceArgs.AdapterChangeType, deviceArgs.AdapterInfo.DeviceName);
            if (deviceArgs.AdapterInfo.AdapterType == EnumMediaType.MobileData)
            {
                switch (deviceArgs.AdapterChangeType)
                {
                    case EnumAdapterChangeType.DEVICE_ARRIVED:
                        // Popup Window to enter PIN
                        // Need a way to unlock SIM with PIN lock enabled
                        var mbDeviceInfo = deviceArgs.AdapterInfo as CMobileBroadbandDeviceInfo;
                        // The 'as' cast gives null for adapter info that is not a
                        // CMobileBroadbandDeviceInfo, and the external-device check below then
                        // skips showing the window.
                        SIMStateHelper.InvalidateCache();
                        SMSManagerHelper.InvalidateCache();
                        RequestSIMStatus();
                        RequestRadioStatus();
                        
                        // The window is brought forward only for an external device, and not when
                        // it is set to stay hidden completely.
                        if(_window != null && !_window.HideWindowCompletely)
                        {
                            if (mbDeviceInfo != null && mbDeviceInfo.IsExternal)
                            {
                                // WPF windows can only be shown or changed on the thread that owns
                                // them, so these calls are queued on the Dispatcher.
                                Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    _window.Show();
                                    _window.WindowState = WindowState.Normal;
                                    UIHelpers.SetForegroundWindow(_window);
                                }));
                            }
                            
                        }
                        
                        break;

                    case EnumAdapterChangeType.DEVICE_REMOVED:
                        IsFlightModeOn = false;
                        SIMStateHelper.InvalidateCache();
                        SMSManagerHelper.InvalidateCache();
                        SMSMessageVM.CallLoadSMSMessages();
                        break;
                }
                SMSMessageVM.UpdateSMSControlState();
            }
        }

        private void OnMBRadioEvent(CMBRadioEventArg eventArg)
        {
            // Flight mode is on when either the hardware or the software radio is Off. For
            // example, hardware On and software Off gives true. An event without device info turns
            // flight mode off.
            if (eventArg.DeviceInfo != null)
            {
                Logic.Assert(eventArg.DeviceInfo.AdapterType == EnumMediaType.MobileData,
                    "MBRadioEvent should only be sent for an MB device");
                IsFlightModeOn = eventArg.HWRadioState == EnumRadioState.Off
                    || eventArg.SWRadioState == EnumRadioState.Off;
            }
            else
            {
                IsFlightModeOn = false;
            }
        }
        #endregion

        #region Logon

        /// <summary>
        /// Handles a login failure callback. The message may be null or empty when no mapping
        /// exists, and it is still logged as "title: " followed by that message. The toast, with a
        /// ten-second lifetime, appears only when there is no status bar. Exceptions are logged and
        /// swallowed.
        /// </summary>
        private void OnMBSSProfileCallBackEvent(CMBSSProfileCallBackArg args)
        {
            try
            {
                string category = args.Category;
                string causeCode = args.CauseCode;

                string causeCodeMessage = GetCauseCodeMessage(category, causeCode);
                
                string title = StringTable.Get(SRID.MB_Login_Failed, "Login failed");
                ConnectionDetailsVM.LogSessionDetails(string.Format("{0}: {1}", title, causeCodeMessage));
                ConnectionDetailsVM.IsViewingDetails = true;
                if (!HasStatusBar)
                {
                    MessageBoxToast.Show(causeCodeMessage, title, MessageBoxButton.OK, MessageBoxImage.Hand,  lifetime: TimeSpan.FromSeconds(10));
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Unlike the profile callback, nothing is logged to session details or shown unless a
        /// cause code mapping exists. The category then serves as the popup title, and the popup
        /// reuses _mbssStatus with OK only and a five-second lifetime.
        /// </summary>
        private void OnMBSSCallbackEvent(CMBSSCallbackEventArg args)
        {
            try
            {
                string category = args.Category;
                string causeCode = args.CauseCode;

                String toastMsg = GetCauseCodeMessage(category, causeCode);
                if (!string.IsNullOrEmpty(toastMsg))
                {
                    ConnectionDetailsVM.LogSessionDetails(string.Format("{0}: {1}", category, toastMsg));
                    if (!HasStatusBar)
                    {
                        _mbssStatus.ConnectionStatusTitle = category;
                        _mbssStatus.ConnectionStatusMessage = toastMsg;
                        _mbssStatus.ButtonsEnabled = ConnectionStatusButton.OK;
                        _mbssStatus.Lifetime = TimeSpan.FromSeconds(5);
                        _mbssStatus.Show();
                    }
                }
                else
                {
                    _log.Info("No mapping found for Category-{0} and CauseCode-{1}", category, causeCode);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Get the cause code message for a category and cause code.
        /// </summary>
        private string GetCauseCodeMessage(string category, string causeCode)
        {
            // The local mapping is tried first. Only when it gives null or empty is the shared
            // table consulted, keyed by category and cause code joined with '+'. For example,
            // category "A" and cause code "7" give the key "A+7". On a table hit, the localized
            // string for the entry's SRID is used, with the entry's CauseCode as the fallback
            // text. With no match in either place, the null or empty result is returned as is.
            string causeCodeMessage = LocalCauseCodeMapping3GPP.CauseCodeToMessage(category, causeCode);

            if (string.IsNullOrEmpty(causeCodeMessage))
            {
                // String concatenation treats a null part as empty, so a null category or cause
                // code just drops out of the key.
                string combinedCauseCode = category + "+" + causeCode;
                CauseCodeMapping3GPP.SRIDCauseCodeMap SRIDCauseCodeMapInstc = null;
                if (CauseCodeMapping3GPP.CauseCodeToMessageTable.TryGetValue(combinedCauseCode, out SRIDCauseCodeMapInstc))
                {
                    causeCodeMessage = StringTable.Get(SRIDCauseCodeMapInstc.SRID, SRIDCauseCodeMapInstc.CauseCode);
                }
            }

            return causeCodeMessage;

        }

        /// <summary>
        /// The text always goes to session details, and the toast appears only when there is no
        /// status bar.
        /// </summary>
        private void PopMsgMBNetworkDetectionPending()
        {
            string msg = StringTable.Get(SRID.MB_NetworkDetectionPending, "Detecting Mobile Broadband network.");
            ConnectionDetailsVM.LogSessionDetails(msg);

            if (!HasStatusBar)
            {
                MessageBoxToast.Show(msg, ConnMgrTitle, null, MessageBoxImage.Information);
            }
        }

        #endregion

        #region SIM Events
        private void RequestSIMStatus()
        {
            // A no-op unless the service is Running. The request is queued on the mobile broadband
            // dispatcher, so the SIM state arrives later through OnSIMStateUpdate.
            if (SystemMode != EnumMobilityServiceMode.Running)
                return;
            App.MbDispatcher.BeginInvoke(new Action(SdkCache.SIM.RequestSIMStatus));
        }

        /// <summary>
        /// The checks are ordered. A device without a SIM just reloads SMS. NetworkReject or
        /// PHNETPuked shows the foreign SIM message whatever the lock setting. A disabled lock
        /// reloads SMS. Only an enabled lock reaches the per-state switch. For example, a SIM
        /// device with the lock enabled in state Locked updates the SMS controls and opens the PIN
        /// prompt without loading SMS.
        /// </summary>
        private void OnSIMStateUpdate(CSIMEventArg eventArg)
        {
            try
            {
                _log.Info("SIM Event: IsSIMDevice={0}, IsSIMLockEnabled={1}, SIMState={2}", 
                    eventArg.IsSIMDevice, eventArg.IsSIMLockEnabled, eventArg.SIMState);

                SIMStateHelper.InvalidateCache();
                SIMStateHelper.SetSIMStatusCache(eventArg.SIMState, eventArg.IsSIMLockEnabled);
                SMSManagerHelper.InvalidateCache();

                // This assigns the backing field, not the property, so no change notification is
                // raised for IsProfileConfigEnabled here.
                _isProfileConfigEnabled = SdkCache.MobileData.IsProfileConfigEnabled();
                bool needLoadSMS = false;

                if (!eventArg.IsSIMDevice)
                {
                    needLoadSMS = true;
                }
                else if (eventArg.SIMState == EnumSIMState.NetworkReject || eventArg.SIMState == EnumSIMState.PHNETPuked)
                {
                    SMSMessageVM.UpdateSMSControlState();
                    PopForeignSIMDetected(); // sim slot security is not triggered here as a valid SIM with slot security fails to connect
                }
                else if (!eventArg.IsSIMLockEnabled)
                {
                    needLoadSMS = true;
                }
                else
                {
                    switch (eventArg.SIMState)
                    {
                        // With the lock enabled, these states neither load SMS nor prompt.
                        case EnumSIMState.Unknown:
                        case EnumSIMState.NoSIM:
                        case EnumSIMState.Unlocked:
                            break;

                        case EnumSIMState.PHNETLocked:
                            needLoadSMS = true;
                            break;

                        case EnumSIMState.Locked:
                            SMSMessageVM.UpdateSMSControlState();
                            // Popup Window to enter PIN
                            InternalShowUnlockSIM(eventArg.DeviceInfo);
                            break;

                        case EnumSIMState.PukRequired:
                            SMSMessageVM.UpdateSMSControlState();
                            // Need popup window to change PIN after PUK
                            InternalShowUnPUKSIM(eventArg.DeviceInfo);
                            break;

                        case EnumSIMState.KnownUnHandledSIMState:
                        case EnumSIMState.UnHandledSIMState:
                            needLoadSMS = true;
                            break;

                        default:
                            // An unlisted state reaches Logic.Fail and leaves needLoadSMS false.
                            Logic.Fail("Unhandled EnumSIMState: {0}", eventArg.SIMState);
                            break;
                    }
                }

                if (needLoadSMS)
                {
                    SMSMessageVM.CallLoadSMSMessages();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

        }

        private void PopForeignSIMDetected()
        {
            // Unlike the other toasts in this file, this one is shown whether or not there is a
            // status bar.
            string msg = StringTable.Get(SRID.MB_ForeignSIM_Unlock, "To unlock your data device please contact your Service Provider.");
            string title = StringTable.Get(SRID.SIMPIN_Msg_ForeignSimDetected, "Foreign SIM detected");
            ConnectionDetailsVM.LogSessionDetails(msg);

            MessageBoxToast.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion SIM Events

        #endregion Device Event Listeners

        #region Config
        public bool IsProfileReloading
        {
            get { return _isProfileReloading; }
            private set { SetValue(ref _isProfileReloading, value, "IsProfileReloading"); }
        }

        private void OnConfigFileUpdateProgressEvent(CClientUpdateEventArg arg)
        {
            // The event is forwarded to the UI dispatcher at Background priority, so its
            // processing waits behind higher-priority UI work.
            App.UiDispatcher.BeginInvoke(DispatcherPriority.Background, (Action<CClientUpdateEventArg>)ProcessConfigFileUpdateProgress, arg);
        }

        private void ProcessConfigFileUpdateProgress(CClientUpdateEventArg arg)
        {
            // Handling is only a log line with the event's caption, message, notification code and
            // progress state.
            _log.Info("{0} Event '{1}' received (NotificationMessage='{2}' UpdateNotificationCode='{3}' UpdateProgressState='{4}'",
                typeof(CClientUpdateEventArg).Name, arg.ShortCaption, arg.NotificationMessage, arg.UpdateNotificationCode, arg.UpdateProgressState);
        }
        #endregion

    }
}
