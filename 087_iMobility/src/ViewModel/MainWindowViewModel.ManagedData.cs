/*
 * Holds the main window's bindable state and turns connectivity events into UI updates. The state
 * covers culture, connect and disconnect buttons, side panels, toolbar styling, branding logos,
 * help entries and menu flags, and every setter goes through SetValue. ProcessConnectivityEvent is
 * the entry point and must run on the UI dispatcher. It records the hot network, shows progress
 * when the hot action changes, syncs the available networks and corporate venue state, then
 * handles the hot network's state, hot and warm notifications, and finally shows the messages
 * gathered in one ConnectionMessageHelper. InitControls reads UIConfig once to set the toolbar,
 * RSS and search panels and to subscribe to VPN updates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using HotNetwork = sydeTix.BasicStructs.HotNetwork;
using AbstractActiveNetwork = sydeTix.BasicStructs.AbstractActiveNetwork;
using iMobility.Brokers;
using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using sydeTix;
using sydeTix.BasicStructs;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.Presentation;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Constants;
using sydeTix.Localizer;

using SR = iMobility.Resources.StringTable;

using SRID = iMobility.Resources.SRID;
using sydeTix.ClientDefinitions;

namespace iMobility.ViewModel
{
    public partial class MainWindowViewModel : BaseWindowViewModel
    {
        /// <summary>
        /// Culture the window is shown in; the setter is private, so only this class can change it,
        /// and SetValue handles the change notification.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get
            {
                return _currentCulture;
            }

            private set
            {
                SetValue(ref _currentCulture, value);
            }
        }

        /// <summary>
        /// Connect and disconnect button visibility and enablement are plain bindable values; this
        /// file only stores them and never derives them.
        /// </summary>
        public Visibility ButtonDisconnectVisibility
        {
            get { return _buttonDisconnectVisibility; }
            set { this.SetValue(ref _buttonDisconnectVisibility, value); }
        }

        public Visibility ButtonConnectVisibility
        {
            get { return _buttonConnectVisibility; }
            set { this.SetValue(ref _buttonConnectVisibility, value); }
        }
        public bool EnableConnectButton
        {
            get { return _enableConnectButton; }
            set { this.SetValue(ref _enableConnectButton, value); }
        }
        public bool EnableDisconnectButton
        {
            get { return _enableDisconnectButton; }
            set { this.SetValue(ref _enableDisconnectButton, value); }
        }

        /// <summary>
        /// Selected view name as a string for binding; it is also written to UISettings when it
        /// maps to a known view.
        /// </summary>
        public string SelectedView
        {
            get
            {
                return _selectedView;
            }
            set
            {
                // The preference is stored only when SetValue returns true, the value is non-null
                // and EnumUtil.TryParse accepts it as an EnumClientView; an unknown name still
                // updates the bound string but leaves the stored preference as it was.
                if(this.SetValue(ref _selectedView, value))
                {
                    if(value != null)
                    {
                        if (EnumUtil.TryParse<EnumClientView>(value, true, out EnumClientView val))
                        {
                            UISettings.Instance.SelectedView = val;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Panel visibilities are set from UIConfig in InitControls: Visible when the matching URI
        /// is configured, Collapsed otherwise.
        /// </summary>
        public Visibility PanelSMSVisibility
        {
            get { return _panelSMSVisibility; }
            set { this.SetValue(ref _panelSMSVisibility, value); }
        }
        public Visibility PanelRSSVisibility
        {
            get { return _panelRSSVisibility; }
            set { this.SetValue(ref _panelRSSVisibility, value); }
        }
        public Visibility PanelSearchVisibility
        {
            get { return _panelSearchVisibility; }
            set { this.SetValue(ref _panelSearchVisibility, value); }
        }
        public bool EnableSMSControl
        {
            get { return _enableSMSControl; }
            set { this.SetValue(ref _enableSMSControl, value); }
        }
        /// <summary>
        /// The getter ANDs the stored flag with ConnectedToInternet, so setting true while offline
        /// still reads back false; InitControls sets the stored flag only from whether an RSS URI
        /// is configured.
        /// </summary>
        public bool EnableRSSControl
        {
            get { return _enableRSSControl && ConnectedToInternet; }
            set { this.SetValue(ref _enableRSSControl, value); }
        }

        /// <summary>
        /// Same gating as EnableRSSControl: the stored search flag applies only while
        /// ConnectedToInternet is true.
        /// </summary>
        public bool EnableSearchControl
        {
            get { return _enableSearchControl && ConnectedToInternet; }
            set { this.SetValue(ref _enableSearchControl, value); }
        }
        /// <summary>
        /// True when rebrand content fills the middle of the toolbar; InitControls derives it and
        /// uses it to pick the toolbar text color.
        /// </summary>
        public bool IsToolbarBackgroundMiddleContent
        {
            get { return _isToolbarBackgroundMiddleContent; }
            set {  this.SetValue(ref _isToolbarBackgroundMiddleContent, value); }
        }
        public bool IsToolbarBackgroundColorSet
        {
            get { return _isToolbarBackgroundColorSet; }
            set {  this.SetValue(ref _isToolbarBackgroundColorSet, value); }
        }
        public Brush ToolbarButtonTextColor
        {
            get { return _toolbarButtonTextColor; }
            set { this.SetValue(ref _toolbarButtonTextColor, value); }
        }
        public string RSSFeedUri
        {
            get { return _rssfeedUri; }
            set { this.SetValue(ref _rssfeedUri, value); }
        }
        public TimeSpan RSSUpdateInterval
        {
            get { return _rssUpdateInterval; }
            set { this.SetValue(ref _rssUpdateInterval, value); }
        }
        /// <summary>
        /// Private setter: only this class decides whether background transparency is allowed.
        /// </summary>
        public bool AllowBackgroundTransparency
        {
            get { return _allowBackgroundTransparency; }
            private set { this.SetValue(ref _allowBackgroundTransparency, value); }
        }
        public ImageSource RebrandLogoImage
        {
            get { return _rebrandLogoImage; }
            set { this.SetValue(ref _rebrandLogoImage, value); }
        }
        public ImageSource EnterpriseLogoImage
        {
            get { return _enterpriseLogoImage; }
            set { this.SetValue(ref _enterpriseLogoImage, value); }
        }

        #region Managed Data

        /// <summary>
        /// Managed-data flags for which toolbar, logos, title and help entries are shown; all are
        /// plain bindable values except ShowDial.
        /// </summary>
        public bool ShowAppToolBar
        {
            get { return _showAppToolBar; }
            set { this.SetValue(ref _showAppToolBar, value); }
        }
        public bool ShowDial
        {
            get { return _showDial; }
            set
            {
                // Besides the bound flag, a real change stores the view preference: true stores
                // Dial, false stores Networks. UISettings is written directly, so the SelectedView
                // property and its backing string are not updated here.
                if(this.SetValue(ref _showDial, value))
                {
                    //store preference
                    UISettings.Instance.SelectedView = value ? EnumClientView.Dial : EnumClientView.Networks;
                }
            }
        }
        public bool ShowiPassLogo
        {
            get { return _showiPassLogo; }
            set { this.SetValue(ref _showiPassLogo, value); }
        }
        public bool ShowEnterpriseLogo
        {
            get { return _showEnterpriseLogo; }
            set { this.SetValue(ref _showEnterpriseLogo, value); }
        }
        public bool ShowPoweredByLogo
        {
            get { return _showPoweredByLogo; }
            set { this.SetValue(ref _showPoweredByLogo, value); }
        }
        public bool ShowRebrandLogo
        {
            get { return _showRebrandLogo; }
            set { this.SetValue(ref _showRebrandLogo, value); }
        }
        public bool ShowTitle
        {
            get { return _showTitle; }
            set { this.SetValue(ref _showTitle, value); }
        }
        public bool ShowHelp
        {
            get { return _showHelp; }
            set
            {
                this.SetValue(ref _showHelp, value);
            }
        }
        /// <summary>
        /// Extra help entry: its visibility, description and file name are separate properties so
        /// each can be bound on its own.
        /// </summary>
        public bool ShowHelpEx
        {
            get { return _showHelpEx; }
            set { this.SetValue(ref _showHelpEx, value); }
        }
        public string HelpExDescription
        {
            get { return _helpExDescription; }
            set { this.SetValue(ref _helpExDescription, value); }
        }
        public string HelpExFilename
        {
            get { return _helpExFilename; }
            set { this.SetValue(ref _helpExFilename, value); }
        }
        #endregion Managed Data

        /// <summary>
        /// These menu flags have no fields of their own; they read and write the members of
        /// _menuEnabledState through ref, so SetValue updates that state in place.
        /// </summary>
        public bool EnableTechSupport
        {
            get { return _menuEnabledState.EnableTechSupport; }
            set { this.SetValue(ref _menuEnabledState.EnableTechSupport, value); }
        }
        public bool EnableConnectionHistory
        {
            get { return _menuEnabledState.EnableConnectionHistory; }
            set { this.SetValue(ref _menuEnabledState.EnableConnectionHistory, value); }
        }
        public bool EnableSydeTixOnWeb
        {
            get { return _menuEnabledState.EnableSydeTixOnWeb; }
            set { this.SetValue(ref _menuEnabledState.EnableSydeTixOnWeb, value); }
        }
        /// <summary>
        /// Always true; RefreshANControlState raises change notifications for it so bindings read
        /// it again.
        /// </summary>
        public bool EnableUpdateiPass
        {
            get { return true; }
        }

        /// <summary>
        /// Always true, like EnableUpdateiPass, and refreshed by the same RefreshANControlState
        /// call.
        /// </summary>
        public bool EnableANControl
        {
            get { return true; }
        }

        /// <summary>
        /// Accepts either a TimeSpan string (any text containing a colon) or a whole number of
        /// milliseconds, and falls back to defaultValue when the result is below minValue. With a
        /// 30 s minimum and a 2 min default: "00:05:00" gives 5 min, "45000" gives 45 s, "10000"
        /// gives 10 s and falls back to 2 min. The input must be non-null, because Contains is
        /// called on it first. defaultValue is not itself checked against minValue.
        /// </summary>
        private TimeSpan ParseUpdateInterval(string updateInterval, TimeSpan minValue, TimeSpan defaultValue)
        {
            TimeSpan parsedValue = defaultValue;

            if(updateInterval.Contains(":"))
            {
                // If TryParse fails, the out parameter is set to TimeSpan.Zero, overwriting the
                // default, so an unparseable string reaches the minimum check as zero and falls
                // back to the default unless minValue is zero or less.
                TimeSpan.TryParse(updateInterval, out parsedValue);
            }
            else
            {
                int result;
                // Invariant culture keeps digit parsing independent of the user's locale; on
                // failure result stays 0, so the value becomes zero milliseconds and the minimum
                // check replaces it.
                int.TryParse(updateInterval, System.Globalization.NumberStyles.Integer,
                    System.Globalization.NumberFormatInfo.InvariantInfo, out result);

                parsedValue = TimeSpan.FromMilliseconds(result);
            }

            // This check also catches negative values from either branch.
            if (parsedValue < minValue)
            {
                parsedValue = defaultValue;
            }

            return parsedValue;
        }

        /// <summary>
        /// Applies UIConfig to the toolbar, RSS and search controls. It can run more than once,
        /// because the VPN handler is removed before it is added.
        /// </summary>
        private void InitControls()
        {
            // These set only the stored flags; the getters still add the ConnectedToInternet
            // condition.
            EnableRSSControl = UIConfig.Instance.HasRSSUri;
            EnableSearchControl = UIConfig.Instance.HasSearchUri;

            // Middle toolbar content applies only with a rebrand that is not "sydeTix logo without
            // enterprise logo", and only when an app toolbar is configured.
            if (!UIConfig.Instance.HasRebrand || (UIConfig.Instance.ReBrand.IsShowiPassLogo && !UIConfig.Instance.ReBrand.IsShowEnterpriseLogo))
            {
                IsToolbarBackgroundMiddleContent = false;
            }
            else
            {
                if (UIConfig.Instance.HasAppToolbar)
                {
                    IsToolbarBackgroundMiddleContent = true;
                    // The color flag is computed only in this branch; in the other branches
                    // IsToolbarBackgroundColorSet keeps whatever value it already had.
                    IsToolbarBackgroundColorSet = !(UIConfig.Instance.ReBrand.AppToolbarBackgroundColor == null);
                }
                else
                {
                    IsToolbarBackgroundMiddleContent = false;
                }
            }

            // Middle rebrand content gets black button text and every other case gets white, so
            // this must follow the IsToolbarBackgroundMiddleContent decision above.
            ToolbarButtonTextColor = new SolidColorBrush(IsToolbarBackgroundMiddleContent ? Colors.Black : Colors.White);
            PanelRSSVisibility = UIConfig.Instance.HasRSSUri ? Visibility.Visible : Visibility.Collapsed;
            PanelSearchVisibility = UIConfig.Instance.HasSearchUri ? Visibility.Visible : Visibility.Collapsed;

            if (UIConfig.Instance.HasRSSUri)
            {
                RSSFeedUri = UIConfig.Instance.RSSUri.Value;
                // A 30-second minimum and a 2-minute default: a configured interval of "5000" (5
                // s) becomes 2 minutes, while "60000" stays 1 minute.
                RSSUpdateInterval = ParseUpdateInterval(
                    UIConfig.Instance.RSSUri.UpdateInterval,
                    TimeSpan.FromSeconds(30),
                    TimeSpan.FromMinutes(2));
            }

            // Removing before adding keeps a single subscription, so repeated InitControls calls
            // do not run OnVpnHelper_Updated several times per update.
            VPNHelper.Instance.Updated -= OnVpnHelper_Updated;
            VPNHelper.Instance.Updated += OnVpnHelper_Updated;
        }

        /// <summary>
        /// Forces bindings to read both always-true AN properties again, since nothing else raises
        /// change notifications for them.
        /// </summary>
        internal void RefreshANControlState()
        {
            OnPropertiesChanged("EnableUpdateiPass", "EnableANControl");
        }

        /// <summary>
        /// Copies the helper's current VPN state into ConnectedToVPN each time the helper raises
        /// Updated.
        /// </summary>
        private void OnVpnHelper_Updated(object sender, EventArgs e)
        {
            this.ConnectedToVPN = VPNHelper.Instance.IsVpnConnected;
        }

        /// <summary>
        /// Must run on the UI dispatcher; VerifyAccess throws otherwise. The order matters: the hot
        /// network is swapped first, then the available list and corporate state are refreshed,
        /// then the hot network's own state and notifications are handled, warm notifications
        /// follow, and the collected messages are shown once at the end.
        /// </summary>
        protected void ProcessConnectivityEvent(CConnectivityEventArg arg)
        {
            BaseViewModel.Dispatcher.VerifyAccess();

            // One helper gathers the messages from ProcessAvailableNetworks, ProcessFailure and
            // related calls, so they are shown together at cmh.Show below.
            var cmh = new ConnectionMessageHelper(this);

            ActiveNetworks actNetworks = arg.ActiveNetworks;
            var currentHotNetwork = actNetworks.HotNetwork;
            // The previous hot network is captured before the property is replaced, so the two can
            // be compared below.
            var previousHotNetwork = HotNetwork;
            Model.Network network = null;

            HotNetwork = currentHotNetwork;

            if (currentHotNetwork != null)
            {
                network = this.GetNetwork(currentHotNetwork.UniqueNetworkId);
                // Progress is shown only when a hot network appears or its HotAction changes.
                // Repeated events with the same action, for example two Connecting updates in a
                // row, do not show the status again.
                if (previousHotNetwork == null ||
                    previousHotNetwork.HotAction != currentHotNetwork.HotAction)
                {
                    this.ProcessNetworkAction(network, currentHotNetwork.HotAction, currentHotNetwork.AllowCancel);
                }
            }

            // The available networks are synced before the hot-network steps, so the GetNetwork
            // result used below has already been updated from this event's data.
            this.ProcessAvailableNetworks(arg.AvailableNetworks, actNetworks.NetworkState, cmh);
            // Corporate state follows the first connected network that GetFirstConnectedNetwork
            // returns; when there is none, ConnectedToCorp is cleared.
            this.ProcessVenueDiscovered(GetFirstConnectedNetwork());

            if (currentHotNetwork != null)
            {
                // network was set from GetNetwork under the same non-null check above.
                // ValidateNetwork then makes it both the selected and the recommended network,
                // overriding the choice made in ProcessAvailableNetworks.
                network.IsHot = true;
                
                this.ValidateNetwork(network);
                this.ProcessHotNetworkConnectionState(network, currentHotNetwork);
                this.ProcessHotNotifications(network, currentHotNetwork.HotNotifications, cmh);
            }
            else if (previousHotNetwork != null)
            {
                // The hot network has just gone away, so its progress popup is hidden.
                _connectionStatus.Hide();
                if (previousHotNetwork != null &&
                    this.GetNetwork(previousHotNetwork.UniqueNetworkId).IsConnected)
                {
                    // Only a finished connect or auto-connect leads to minimizing. Ending a
                    // disconnect or cancel, or a connect that did not reach IsConnected, leaves
                    // the window as it is.
                    switch (previousHotNetwork.HotAction)
                    {
                        case HotAction.Connecting:
                        case HotAction.Autoconnecting:
                            this.MinimizeOnConnect();
                            break;
                    }
                }
            }

            // Each warm network is looked up by its id and its notifications are handled on their
            // own.
            if (arg.ActiveNetworks.WarmNetworksNotifications != null)
            {
                foreach (WarmNetworkNotifications warmNetwork in arg.ActiveNetworks.WarmNetworksNotifications)
                {
                    this.ProcessWarmNotifications(GetNetwork(warmNetwork.UniqueNetworkId), warmNetwork.WarmNotifications, cmh);
                }
            }

            // The messages gathered in this pass are shown only after every step has added its
            // own.
            cmh.Show();

            this.ConnectionDetailsVM.UpdateProgress();

            // UpdateProcessed is raised last, after messages are shown and progress is updated, so
            // listeners see the finished state.
            if (UpdateProcessed != null)
            {
                UpdateProcessed(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clears corporate-network state. It can be called from any thread because the work is
        /// posted to the UI dispatcher with BeginInvoke.
        /// </summary>
        internal void ResetCorpNetworkDiscovery()
        {
            _log.Info("Resetting Corp Network Discovery");

            // The cast makes null one typed argument in the params array rather than a null array,
            // so ProcessVenueDiscovered receives null and takes its clearing branch.
            App.UiDispatcher.BeginInvoke(new Action<Model.Network>(this.ProcessVenueDiscovered), (Model.Network)null);
        }

        /// <summary>
        /// The network counts as corporate only when it exists and has a non-empty VenueId;
        /// otherwise the flag is cleared and the name set to an empty string.
        /// </summary>
        private void ProcessVenueDiscovered(Model.Network network)
        {
            if (network != null && !string.IsNullOrEmpty(network.VenueId))
            {
                this.ConnectedToCorp = true;
                this.CorpNetworkName = network.VenueId;
            }
            else
            {
                this.ConnectedToCorp = false;
                this.CorpNetworkName = string.Empty;
            }
        }

        #region HotNetwork Processing
        /// <summary>
        /// Turns a hot network's connection state into a prompt. The network-key and credential
        /// prompts open only when HasConnectionStateUpdated is set. The consent and WLAN-input
        /// prompts are called on every event in those states. Progress states need no action, and
        /// an unknown state triggers Logic.Fail.
        /// </summary>
        private void ProcessHotNetworkConnectionState(Model.Network network, sydeTix.BasicStructs.HotNetwork hot)
        {   
            string networkName = GetNetworkDisplayName(network);
            var stateID = network.ConnectionState;

            // Prompts and messages use this name, so an empty name is flagged here; the method
            // continues either way.
            Logic.Assert(!string.IsNullOrEmpty(networkName), "NetworkName is null or empty");

            switch (stateID)
            {
                case ConnectionState.WaitingForNetworkKey:
                    if (network.HasConnectionStateUpdated)
                    {
                        this.ShowWiFiKeyRequired(network);
                    }
                    break;

                case ConnectionState.WaitingForCredentials:
                    if (network.HasConnectionStateUpdated)
                    {
                        this.CredentialsVM.ShowRepeatAuthentication(network);
                    }
                    break;

                case ConnectionState.WaitingForUserConsent:
                    this.AskUserConsent(network, hot.Message);
                    break;

                case ConnectionState.WaitingForUserInput:
                    this.ShowWlanUserInputRequired(network, hot.WlanInputRequestType, hot.Message);
                    break;

                // These are in-progress or final states that other UI covers, so nothing is
                // prompted.
                case ConnectionState.DetectingVenue:
                case ConnectionState.LinkConnected:
                case ConnectionState.Authenticating:
                case ConnectionState.CheckingAmIOn:
                case ConnectionState.Connected:
                    break;

                default:
                    Logic.Fail("ProcessHotNetworkConnectionState: Unhandled ConnectionState '{0}'", stateID);
                    break;
            }
        }

        /// <summary>
        /// Shows the in-progress status for a new hot action and logs it to the session details.
        /// HotAction.Ignore leaves message null, so nothing is shown.
        /// </summary>
        private void ProcessNetworkAction(Model.Network network, HotAction hotAction, bool allowCancel)
        {
            String message = null;
            String detailMessage = null;
            String networkName = GetNetworkDisplayName(network);

            switch (hotAction)
            {
                case HotAction.Connecting:
                    message = SR.Get(SRID.String_ConnectInProgress, "Connection in progress");
                    detailMessage = GetNetworkStringResource(SRID.Conn_Msg_Connecting, networkName, "Connecting to {0}...");
                    break;
                case HotAction.Autoconnecting:
                    message = SR.Get(SRID.String_AutoconnectInProgress, "Auto-Connection in progress");
                    detailMessage = GetNetworkStringResource(SRID.Conn_Msg_AutoConnecting, networkName, "Auto-connecting to network {0}...");
                    break;
                case HotAction.Disconnecting:
                    message = SR.Get(SRID.String_DisconnectInProgress, "Disconnection in progress");
                    detailMessage = GetNetworkStringResource(SRID.Conn_Msg_Disconnecting, networkName, "Disconnecting from {0}.");
                    break;
                case HotAction.Canceling:
                    message = SR.Get(SRID.String_CancelConnectInProgress, "Cancelling Connection in progress");
                    detailMessage = GetNetworkStringResource(SRID.Conn_Msg_Disconnecting, networkName, "Disconnecting from {0}.");
                    break;
                case HotAction.Ignore:
                    break;
                default:
                    Logic.Fail("ConnectionEventHandler: Unhandled Action '{0}'", hotAction);
                    break;
            }

            // Only actions that set a message are logged to the session details, and the popup
            // appears only when there is no status bar.
            if (message != null)
            {
                this.ConnectionDetailsVM.LogSessionDetails(detailMessage);
                if (!this.HasStatusBar)
                {
                    EventHandler<ConnectionStatusEventArgs> cancelHandler = null;

                    // Without allowCancel no handler is attached, so a click on the popup has no
                    // cancel behavior.
                    if (allowCancel)
                    {
                        cancelHandler = new EventHandler<ConnectionStatusEventArgs>((sender, e) =>
                            {
                                // Only a real user click cancels. The popup switches to a
                                // Close-only button with a progress bar, and OnClick is cleared so
                                // a second click cannot cancel again before CancelConnection is
                                // called.
                                if (e.IsUserClick)
                                {
                                    e.Handled = true;
                                    this._connectionStatus.ConnectionStatusIcon = MessageBoxImage.None;
                                    this._connectionStatus.ButtonsEnabled = ConnectionStatusButton.Close;
                                    this._connectionStatus.IsProgressBarEnabled = true;
                                    this._connectionStatus.OnClick = null;
                                    SetStatusConnectionCancelled();
                                    CancelConnection(_networkBroker.Convert(network), true);
                                }
                            });
                    }

                    _connectionStatus.Show( message, detailMessage, MessageBoxImage.None, ConnectionStatusButton.Cancel, true, cancelHandler, TimeSpan.Zero, false);
                }
            }
        }
        #endregion

        #region WarmNetwork Processing
        /// <summary>
        /// Handles only the Ethernet-enforcement disconnect; a null notifications object is
        /// ignored.
        /// </summary>
        private void ProcessWarmNotifications(Model.Network network, WarmNetworkNotifications.Notifications notifications, ConnectionMessageHelper cmh)
        {
            if (notifications != null)
            {
                if (notifications.IsDisconnectedDueToEthernetEnforcement)
                {
                    this.ShowDisconnectDueToEthernetEnforcementDialog(network);
                }
            }
        }
        #endregion


        #region HotNetwork Notification Processing

        /// <summary>
        /// Nothing is done unless notifications exist and IsAvailable is set. Each kind is checked
        /// on its own, so one event can report a failure, a browser-login change, a captcha and a
        /// failover request together.
        /// </summary>
        private void ProcessHotNotifications(Model.Network network, HotNetwork.Notifications notifications, ConnectionMessageHelper cmh)
        {
            if (notifications != null && notifications.IsAvailable)
            {
                if (notifications.ConnectionFailure != null)
                {
                    ProcessFailure(network, notifications.ConnectionFailure.Value, notifications.SqmErrorCode, cmh);
                }

                if (notifications.ExternalAuthenticationStatus != null)
                {
                    // Browser-login status closes the login window when the network reports
                    // Connected.
                    ProcessExternalAuthenticationStatus(network, notifications.ExternalAuthenticationStatus, true);
                }
                if (notifications.CaptchaInfo != null)
                {
                    var captchaInfo = notifications.CaptchaInfo;
                    // Captcha status passes false for shouldCloseOnConnected, so Connected leaves
                    // the window open; the captcha URL is passed for Open.
                    ProcessExternalAuthenticationStatus(network, captchaInfo.Status, false, captchaInfo.CaptchaUrl);
                }
                if (notifications.NewAuthenticationMethodRequest)
                {
                    ShowAuthenticationFailover(network);
                }
            }
        }

        /// <summary>
        /// Runs on the UI dispatcher. It converts the raw networks into models, syncs the list,
        /// applies connection states, then sets the recommended and selected networks, button
        /// states and internet status. Any exception is logged and passed to Logic.Fail and is not
        /// rethrown, so ProcessConnectivityEvent continues with the next steps.
        /// </summary>
        private void ProcessAvailableNetworks(List<CNetwork> availableCNetworks, EnumNetworkState networkState, ConnectionMessageHelper cmh)
        {
            BaseViewModel.Dispatcher.VerifyAccess();

            try
            {
                var networks = availableCNetworks.ConvertAll(ConvertAvailableNetwork);

                // Synchronize the networks with PCM availbale ones
                this.SyncNetworks(networks);

                // process connection states.
                this.ProcessConnectionStates(networks, cmh);

                // The recommended network is the first entry of _networks after syncing, or null
                // when the list is empty.
                var rcmdNetwork = (this._networks.Count > 0 ? this._networks[0] : null);
                this.RecommendedNetwork = rcmdNetwork;

                // A selection the user already has is kept; only a null selection falls back to
                // the recommended network.
                this.SelectedNetwork = this.SelectedNetwork ?? rcmdNetwork;

                this.SetButtonStates();
                this.SetInternetStatus(networkState);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                Logic.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Looks up the model by UniqueNetworkId and updates that same object from the broker's
        /// conversion, instead of building a new model.
        /// </summary>
        private Model.Network ConvertAvailableNetwork(CNetwork src)
        {
            var network = GetNetwork(src.UniqueNetworkId);

            network.UpdateFrom(_networkBroker.Convert(src));

            return network;
        }
        
        /// <summary>
        /// A failure ends in one of two ways. Most cases queue a message on cmh, Sticky by default
        /// and Toast for AuthenticationFailover. Credential cases instead post a prompt handler. A
        /// value not listed here triggers Logic.Fail and neither happens.
        /// </summary>
        private void ProcessFailure(Model.Network network, ConnectionFailure failure, int sqmErrorCode, ConnectionMessageHelper cmh)
        {
            String message = null;
            Action<Model.Network> handler = null;
            String networkName = GetNetworkDisplayName(network);
            ConnectionMessageType messageType = ConnectionMessageType.Sticky;

            switch (failure)
            {
                case ConnectionFailure.LinkFailure:
                    message = GetNetworkStringResource(SRID.Conn_Msg_AssociationFailure, networkName, "Association to the network {0} failed.");
                    break;

                case ConnectionFailure.AmIOnFailure:
                    message = GetNetworkStringResource(SRID.Conn_Msg_AmIOnFailure, networkName, "Internet detection failed on network {0}.");
                    break;

                case ConnectionFailure.AuthenticationFailure:
                    message = GetNetworkStringResource(SRID.Conn_Msg_AuthFailure, networkName, "Authentication to the network {0} failed.");
                    break;

                case ConnectionFailure.ExternalAuthenticationTimeout:
                    message = GetNetworkStringResource(SRID.Conn_Msg_ExtAuthTimeout, networkName, "Browser login to the network {0} has timed out. Please try again.");
                    break;

                // Empty credentials or an empty Sqm identity ask for credentials, while
                // WrongCredentials asks for the Sqm identity.
                case ConnectionFailure.EmptyCredentialsFailure:
                case ConnectionFailure.EmptySqmIdentityFailure:
                    handler = this.RequestCredentials;
                    break;

                case ConnectionFailure.WrongCredentials:
                    handler = this.RequestSqmIdentity;
                    break;

                case ConnectionFailure.CertificateFailure:
                    message = GetNetworkStringResource(SRID.Conn_Msg_CertificateFailure, networkName, "Login certificate is unavailable or invalid");
                    break;

                case ConnectionFailure.CampusNetworkNotDefined:
                    message = GetNetworkStringResource(SRID.Conn_Msg_CampusNetworkNotDefined, networkName, "You are trying to connect to a 802.1x-enabled network, but no campus connection method has been defined. Please contact your administrator for assistance.");
                    break;

                case ConnectionFailure.UnsupportedCampusNetworkCfg:
                    message = GetNetworkStringResource(SRID.Conn_Msg_UnsupportedCampusNetworkCfg, networkName, "Your campus network configurations are incorrect. Please contact administrator for assistance.");
                    break;

                case ConnectionFailure.CampusNetworkRootCAExpired:
                    message = SR.Get(SRID.OCR_RootCAExpired, networkName, "The root CA certificate required for authentication has expired.");
                    break;

                case ConnectionFailure.CampusNetworkRootCAInvalid:
                    message = SR.Get(SRID.OCR_RootCAInvalid, networkName, "Authentication failed because the root CA certificate is not valid.");
                    break;

                case ConnectionFailure.CampusNetworkRootCANotFound:
                    message = SR.Get(SRID.OCR_RootCANotFound, networkName, "Could not find a root CA certificate in the trusted root certificate store.");
                    break;

                case ConnectionFailure.CampusNetworkRootCAOtherError:
                    message = SR.Get(SRID.OCR_RootCAOtherError, networkName, "There is a problem with the root CA certificate required for authentication.");
                    break;

                case ConnectionFailure.CampusNetworkAuthenticationTimeout:
                    message = SR.Get(SRID.OCR_AuthTimeoutError, networkName, "The campus network authentication timed out.");
                    break;

                case ConnectionFailure.CampusHotFixKB958071NotFound:
                    message = SR.Get(SRID.OCR_HotFix_KB958071_NotFound, networkName, "The 802.1x authentication requires hotfix KB958071. Please contact your system administrator.");
                    break;

                case ConnectionFailure.CampusConnectionNotSupportedInCBL:
                    message = SR.Get(SRID.OCR_Connection_NotSupported_InCBL, networkName, "The configured 802.1x protocol is not supported in pre-logon mode.");
                    break;

                case ConnectionFailure.AuthenticationFailover:
                    // The message here comes only from INRUtil and may be null, in which case the
                    // check below queues nothing.
                    message = INRUtil.GetINRErrorMessage(network.OCN, sqmErrorCode);
                    messageType = ConnectionMessageType.Toast;
                    break;

                default:
                    Logic.Fail("Invalid ConnectionFailure value: {0}", failure);
                    break;
            }

            if (handler != null)
            {
                // BeginInvoke queues the prompt on the dispatcher instead of running it inside the
                // current event.
                BaseViewModel.Dispatcher.BeginInvoke(handler, network);
            }

            if (message != null)
            {
                // Whenever INRUtil returns text for this network and error code, it replaces the
                // message chosen above; for example, a LinkFailure with a known code shows the INR
                // text instead of the association message.
                cmh.ConnectionMessage(INRUtil.GetINRErrorMessage(network.OCN, sqmErrorCode) ?? message, messageType);
            }
        }
        /// <summary>
        /// A null status does nothing. Open shows the browser login (with url for captcha), Close
        /// always closes it, and Connected closes it only when shouldCloseOnConnected is true.
        /// </summary>
        private void ProcessExternalAuthenticationStatus(Model.Network network, ExternalAuthenticationStatus? status, bool shouldCloseOnConnected, String url = null)
        {
            if (status != null)
            {
                switch (status.Value)
                {
                    case ExternalAuthenticationStatus.Open:
                        ShowBrowserLogin(network, url);
                        break;

                    case ExternalAuthenticationStatus.Connected:
                        if (shouldCloseOnConnected) CloseBrowserLoginOnConnected();
                        break;
                        
                    case ExternalAuthenticationStatus.Close:
                        CloseBrowserLogin();
                        break;

                    default:
                        Logic.Fail("Invalid ExternalAuthenticationStatus value: {0}", status);
                        break;
                }
            }
        }

        #endregion


        /// <summary>
        /// Makes the hot network both the selected and the recommended network, replacing the
        /// values set from the available list.
        /// </summary>
        private void ValidateNetwork(Model.Network network)
        {
            SelectedNetwork = network;
            RecommendedNetwork = network;
        }

        /// <summary>
        /// Acts only when the user enabled minimize-on-connect and a window exists. In OMLiteMode
        /// it closes the application instead of hiding the window. Both calls use the synchronous
        /// Dispatcher.Invoke.
        /// </summary>
        internal void MinimizeOnConnect()
        {
            if (UISettings.Instance.MinimizeOnConnect && _window != null)
            {
                if (App.OMLiteMode)
                {
                    _log.Info("Exiting on connect...");
                    BaseViewModel.Dispatcher.Invoke(new Action(_window.CloseApplication));
                }
                else
                {
                    _log.Info("Minimizing on connect...");
                    BaseViewModel.Dispatcher.Invoke(new Action(_window.Hide));
                }
            }
        }

        /// <summary>
        /// Looks up the resource through SR.Get, passing defaultString and then networkName. An
        /// empty name is flagged by the assert but still passed on.
        /// </summary>
        private static string GetNetworkStringResource(SRID resourceID, String networkName, String defaultString)
        {
            sydeTix.Logger.Logic.Assert(!String.IsNullOrEmpty(networkName), "networkName is null or empty");

            return SR.Get(resourceID, defaultString, networkName);
        }

        /// <summary>
        /// Uses DisplayName when it is set and falls back to NetworkName when it is null or empty.
        /// </summary>
        private static string GetNetworkDisplayName(Model.Network network)
        {
            return !String.IsNullOrEmpty(network.DisplayName) ? network.DisplayName : network.NetworkName;
        }
    }
}
