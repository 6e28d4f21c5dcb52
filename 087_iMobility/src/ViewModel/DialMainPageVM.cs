/*
 * Drives a dial-up connection screen through a single shared view model. The user narrows a
 * country, region and city choice, searches for modem and ISDN access points, then connects,
 * cancels or disconnects through relay commands. Dialer calls, searches and dial state events run
 * on the separate dial dispatcher, while command handlers and the final refresh run on the view
 * model's own Dispatcher, so most methods first verify which dispatcher they are on. Init must be
 * called to load the dialer, subscribe to dial and VPN events and restore saved selections.
 * Connection progress arrives as SDK state events, which update ConnectionState, status popups,
 * bus variables and connection-manager notices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.DialSDK;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Threading;
using sydeTix.Utils;

using iPC = sydeTix.Constants;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Collections;
using sydeTix.ConnectivitySDK;
using sydeTix.BasicStructs;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    /// <summary>
    /// Only one instance exists: the static constructor creates it and the constructor is private,
    /// so every view shares Instance and its connection state.
    /// </summary>
    public class DialMainPageVM : BaseViewModel
    {
        #region Private Members
        private static readonly IAppLog _log = new AppLog("Dial:", true);
        /// <summary>
        /// The dial SDK and connectivity manager are static, created once with the type. The dial
        /// SDK supplies country lists, searches, connection parameters and state events.
        /// </summary>
        private static readonly DialMgr _dialSDK = new DialMgr();
        private static readonly IConnectivityManager _connectivitySDK = new ConnectivityManager();
        /// <summary>
        /// Popup used by DisplayConnectionStatus; it is shown only when forced or when the main
        /// window has no status bar.
        /// </summary>
        private readonly ConnectionStatusVMItem _connectionStatus = new ConnectionStatusVMItem();

        /// <summary>
        /// Shared zero-length list used whenever a country or region offers no choices, so the
        /// Count checks never see null; being an array, it cannot be added to.
        /// </summary>
        private static readonly IList<string> _emptyList = new string[0];

        /// <summary>
        /// Written directly in SetConnectActionButtons without notification, and through the
        /// ConnectionState setter elsewhere; CancelConnectCommand compares it by enum order.
        /// </summary>
        private ConnectionState _connectionState;

        private IList<string> _countryList;
        private string _selectedCountry;
        private bool _isCountryComboEnabled;

        private IList<string> _regionList;
		private string _selectedRegion;
        private bool _isRegionComboEnabled;
		/// <summary>
		/// Starts with the generic region/state label and is replaced per country in
		/// UpdateSearchOptions.
		/// </summary>
		private string _regionLabel = StringTable.TryGet(SRID.Label_Region_State);

        private IList<string> _cityList;
        private string _selectedCity;
        private bool _isCityComboEnabled;
        /// <summary>
        /// City of the last dial attempt, taken from the connection parameters in Connect.
        /// </summary>
        private string _connectedCity = string.Empty;

        private bool _isConnectButtonEnabled;
        private bool _isDisconnectButtonEnabled;
        /// <summary>
        /// Search results. A search start replaces them with fresh empty lists, and a completed
        /// search replaces them with the SDK's lists.
        /// </summary>
        private IList<sydeTix.ClientDefinitions.CDialPop> _modemPopList = new List<sydeTix.ClientDefinitions.CDialPop>();
        private IList<sydeTix.ClientDefinitions.CDialPop> _isdnPopList = new List<sydeTix.ClientDefinitions.CDialPop>();
        private IList<TreeModel> _treeModelList;

        /// <summary>
        /// Guards Init so the dial load is queued once; HasInitialized can reset it.
        /// </summary>
        private bool _hasInitialized;
        private String _status;
        /// <summary>
        /// Last VPN state seen, so OnVpnPropertyChanged reacts only to changes.
        /// </summary>
        private VpnConnectionState _vpnConnectionState;
        /// <summary>
        /// Popup title, loaded in InitializeDial and null until then.
        /// </summary>
        private string _msgCaption;
        /// <summary>
        /// Credentials from the last PopulateCredentials call. Connect and GetFormattedCredentials
        /// read them, and an authentication retry replaces them.
        /// </summary>
        private CDialAccountInfo _accountInfo;
        #endregion

        #region Constructor

        /// <summary>
        /// Runs once before the type is first used, so Instance is set before any caller can read
        /// it.
        /// </summary>
        static DialMainPageVM()
        {
            Instance = new DialMainPageVM();
        }

        private DialMainPageVM()
        {
            // The form starts in INITIALIZING. InitializeDial, the search methods and
            // disconnection later queue FinishInit on the Dispatcher.
            FormStatus = EnumFormStatus.INITIALIZING;
            InitCommands();
        }
       
        /// <summary>
        /// The first call sets the flag before queuing InitializeDial on the dial dispatcher, so a
        /// second call made while loading does not queue another load.
        /// </summary>
        public void Init()
        {
            if (!_hasInitialized)
            {
                _hasInitialized = true;
                DialDispatcher.BeginInvoke(new Action(InitializeDial));
            }
        }
        #endregion

        #region Public Properties

        public static DialMainPageVM Instance { get; private set; }

        /// <summary>
        /// The public setter lets callers clear the flag, so a later Init queues InitializeDial
        /// again; it raises no change notification.
        /// </summary>
        public bool HasInitialized
        {
            get { return _hasInitialized; }
            set { _hasInitialized = value; }
        }

        public ConnectionState ConnectionState
        {
            get { return _connectionState; }
            private set { SetValue(ref _connectionState, value, "ConnectionState"); }
        }

        /// <summary>
        /// Set to Canceling while a connection is being set up or torn down, and to Ignore once it
        /// is connected or disconnected. InheritDialConnection adopts an existing connection only
        /// when it is Ignore.
        /// </summary>
        public HotAction HotAction { get; private set; }

        public IList<CDialPop> ModemPopList
        {
            get { return _modemPopList; }
            private set { SetValue(ref _modemPopList, value, "ModemPopList"); }
        }

        public IList<CDialPop> IsdnPopList
        {
            get { return _isdnPopList; }
            private set { SetValue(ref _isdnPopList, value, "IsdnPopList"); }
        }

        public IList<string> CountryList
        {
            get { return _countryList; }
        }

        public string SelectedCountry
        {
            get { return _selectedCountry; }
            set
            {
                // Only a real change starts the cascade. UpdateSearchOptions gets the new country
                // with region and city omitted, so both reset to empty and their lists are rebuilt
                // for that country.
                if (SetValue(ref _selectedCountry, value, "SelectedCountry"))
                {
                    UpdateSearchOptions(_selectedCountry);
                }
            }
        }

        public bool IsCountryComboEnabled
        {
            get { return _isCountryComboEnabled; }
            private set { SetValue(ref _isCountryComboEnabled, value, "IsCountryComboEnabled"); }
        }

        public IList<string> RegionList
        {
            get { return _regionList; }
            private set { SetValue(ref _regionList, value, "RegionList"); }
        }

        public string SelectedRegion
        {
            get { return _selectedRegion; }
            set
            {
                // Passes the current country with the new region and omits the city, so the city
                // is cleared and the city list comes from the region.
                if (SetValue(ref _selectedRegion, value, "SelectedRegion"))
                {
                    UpdateSearchOptions(_selectedCountry, _selectedRegion);
                }
            }
        }

        public bool IsRegionComboEnabled
        {
            get { return _isRegionComboEnabled; }
            private set { SetValue(ref _isRegionComboEnabled, value, "IsRegionComboEnabled"); }
        }

        public string RegionLabel
        {
            get { return _regionLabel; }
            private set { SetValue(ref _regionLabel, value, "RegionLabel"); }
        }

        public IList<string> CityList
        {
            get { return _cityList; }
            private set { SetValue(ref _cityList, value, "CityList"); }
        }

        public string SelectedCity
        {
            get { return _selectedCity; }
            set
            {
                // Re-validates all three levels with the new city; a city not in CityList becomes
                // empty.
                if (SetValue(ref _selectedCity, value, "SelectedCity"))
                {
                    UpdateSearchOptions(_selectedCountry, _selectedRegion, _selectedCity);
                }
            }
        }

        public bool IsCityComboEnabled
        {
            get { return _isCityComboEnabled; }
            private set { SetValue(ref _isCityComboEnabled, value, "IsCityComboEnabled"); }
        }

        /// <summary>
        /// Reported enabled only when the backing flag is set and IsInitialized is true. The setter
        /// re-queries commands on a change, so ConnectCommand's CanExecute is evaluated again.
        /// </summary>
        public bool IsConnectButtonEnabled
        {
            get { return _isConnectButtonEnabled && IsInitialized; }
            private set { if (SetValue(ref _isConnectButtonEnabled, value, "IsConnectButtonEnabled")) CommandManager.InvalidateRequerySuggested(); }
        }

        /// <summary>
        /// Same pattern as IsConnectButtonEnabled, for DisconnectCommand.
        /// </summary>
        public bool IsDisconnectButtonEnabled
        {
            get { return _isDisconnectButtonEnabled && IsInitialized; }
            private set { if (SetValue(ref _isDisconnectButtonEnabled, value, "IsDisconnectButtonEnabled")) CommandManager.InvalidateRequerySuggested(); }
        }

        public bool IsClearButtonEnabled {
            get { return IsInitialized; }
        }

        public IList<TreeModel> TreeModelList
        {
            get { return _treeModelList; }
            private set { SetValue(ref _treeModelList, value, "TreeModelList"); }
        }

        public String Status
        {
            get { return _status; }
            private set
            {
                // Raises notifications for both Status and the derived IsStatusEnabled; each new
                // non-empty value is also written to the session log.
                if (SetValue(ref _status, value, "Status", "IsStatusEnabled") && !string.IsNullOrEmpty(_status))
                    ConnectionDetailsVM.Instance.LogSessionDetails(_status);
            }
        }

        public bool IsStatusEnabled
        {
            get { return !String.IsNullOrEmpty(Status); }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// All SDK work and searches run on this dispatcher taken from App, and methods that verify
        /// access to it must be queued there.
        /// </summary>
        private static DispatcherEx DialDispatcher { get { return App.DialDispatcher; } }

        #endregion

        #region Commands

        private void InitCommands()
        {
            // Search needs a country and no running operation. CancelConnect is offered only while
            // ConnectionState lies strictly between Disconnected and Connected in enum order, so
            // it relies on the in-progress states being declared between those two.
            SearchCommand = new RelayCommand(OnSearchCommand, o => !IsOperationInProgress && string.IsNullOrEmpty(SelectedCountry) == false);
            ClearCommand = new RelayCommand(OnClearCommand, o => IsClearButtonEnabled);
            ConnectCommand = new RelayCommand(OnConnectCommand, o => IsConnectButtonEnabled);
            DisconnectCommand = new RelayCommand(OnDisconnectCommand, o => IsDisconnectButtonEnabled);
            CancelConnectCommand = new RelayCommand(o => OnCanceled(), o => ConnectionState > ConnectionState.Disconnected && ConnectionState < ConnectionState.Connected);
        }

        public RelayCommand SearchCommand { get; private set; }
        public RelayCommand ClearCommand { get; private set; }
        public RelayCommand ConnectCommand { get; private set; }
        public RelayCommand DisconnectCommand { get; private set; }
        public RelayCommand CancelConnectCommand { get; private set; }

        private void OnSearchCommand(object parameter)
        {
            // Marks the form busy and re-queries commands, so SearchCommand's CanExecute, which
            // checks IsOperationInProgress, is evaluated again.
            FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
            CommandManager.InvalidateRequerySuggested();
            // Old results are dropped through the notifying setters before the search runs.
            TreeModelList = null;
            ModemPopList = new List<sydeTix.ClientDefinitions.CDialPop>();
            IsdnPopList = new List<sydeTix.ClientDefinitions.CDialPop>();

            // One-shot timer: the callback stops its own timer before searching, so
            // UpdateSearchResults runs once, about 0.3 seconds later, on the dial dispatcher
            // passed to the timer.
            EventHandler callback = delegate(object sender, EventArgs e)
            {
                DispatcherTimer dt = (DispatcherTimer)sender;
                dt.Stop();
                UpdateSearchResults();
            };
            new DispatcherTimer(TimeSpan.FromSeconds(0.3), DispatcherPriority.Normal, callback, DialDispatcher).Start();
        }

        private void OnClearCommand(object parameter)
        {
            ClearSearchOptions();
        }

        private void OnConnectCommand(object parameter)
        {
            // Queued to the dial dispatcher because InitiateConnection verifies access to it and
            // calls the SDK.
            DialDispatcher.BeginInvoke(InitiateConnection);
        }

        private void OnDisconnectCommand(object parameter)
        {
            if (ConnectionState.Equals(ConnectionState.Disconnected))
            { // if disconnected then rest the buttons in case if Dialer is closed, and reload dialer again
                IsDisconnectButtonEnabled = false;
                IsConnectButtonEnabled = true;
            }
            else
            {
                // Shows an unforced progress popup whose Cancel button runs OnCanceled, then
                // queues the SDK disconnect on the dial dispatcher. The later DISCONNECTING and
                // DISCONNECTED events update the state.
                string displayMessage = StringTable.Get(SRID.String_MSG_Disconnecting, "Disconnecting...");
                DisplayConnectionStatus(false, _msgCaption, displayMessage, MessageBoxImage.Information, ConnectionStatusButton.Cancel, true, OnCanceled, TimeSpan.Zero);
				DialDispatcher.BeginInvoke<bool>(() => _dialSDK.Disconnect());
            }
        }
        #endregion

        #region UI Update
        /// <summary>
        /// Runs on the dial dispatcher. If LoadDial reports failure, nothing is registered and the
        /// search options stay unset; exceptions are logged, not rethrown. FinishInit is queued on
        /// the view model's Dispatcher in every case, so the UI-side finishing step runs even after
        /// a failure.
        /// </summary>
        private void InitializeDial()
        {
            DialDispatcher.VerifyAccess();
            try
            {
                _msgCaption = StringTable.Get(SRID.Conn_Mgr_Label, "Connection Manager");
                if (DialUtil.Instance.LoadDial())
                {
                    // Seeds ConnectionState and the button flags from the dialer's current state,
                    // then subscribes to dial and VPN events.
                    SetConnectActionButtons();
                    RegisterForEvents();
                    RegisterMessages();

                    // With no modem device only an error is logged, and setup continues so
                    // searching still works. With devices, any earlier POP choice and the
                    // dial-connected flag are cleared.
                    if (_dialSDK.GetDeviceCount() <= 0)
                    {
                        _log.Error("Modem devices are not available for connection");
                    }
                    else
                    {
                        DialUtil.Instance.SelectedPop = null;
                        MainWindowViewModel.Instance.ConnectedToInternetViaDial = false;
                    }
                    // Adopting an existing connection happens before saved selections are restored
                    // from UISettings; saved values no longer in the lists become empty in
                    // UpdateSearchOptions.
                    InheritDialConnection();
                    UpdateSearchOptions(UISettings.Instance.SelectedCountry, UISettings.Instance.SelectedRegion, UISettings.Instance.SelectedCity);
                }
            }
            catch (Exception exc)
            {
                _log.Error(exc);
            }
            Dispatcher.BeginInvoke(FinishInit);
        }

        /// <summary>
        /// Maps the SDK's state onto ConnectionState and the two button flags by writing fields
        /// directly, without change notifications; a state outside the four cases leaves them
        /// unchanged. In CONNECTING, Connect stays enabled and a cancellable progress popup is
        /// shown.
        /// </summary>
        private void SetConnectActionButtons()
        {
            EnumDialConnectionState dialerConnState = _dialSDK.GetDialConnectionStatus();
            switch (dialerConnState)
            {
                case EnumDialConnectionState.CONN_STATE_CONNECTED:
                    _connectionState = ConnectionState.Connected;
                    _isDisconnectButtonEnabled = true;
                    _isConnectButtonEnabled = false;
                    break;

                case EnumDialConnectionState.CONN_STATE_CONNECTING:
                    _connectionState = ConnectionState.LinkConnecting;
                    string message = StringTable.Get(SRID.Conn_Msg_Connecting, "Connecting to {0}...", "Dial");
                    DisplayConnectionStatus(false, _msgCaption, message, MessageBoxImage.Information, ConnectionStatusButton.Cancel, true, OnCanceled, TimeSpan.Zero);
                    _isDisconnectButtonEnabled = false;
                    _isConnectButtonEnabled = true;
                    break;

                case EnumDialConnectionState.CONN_STATE_DISCONNECTED:
                    _connectionState = ConnectionState.Disconnected;
                    _isDisconnectButtonEnabled = false;
                    _isConnectButtonEnabled = true;
                    break;

                case EnumDialConnectionState.CONN_STATE_DISCONNECTING:
                    _connectionState = ConnectionState.Disconnecting;
                    _isDisconnectButtonEnabled = false;
                    _isConnectButtonEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// If the dialer is already connected when loaded, this feeds OnConnectedState a synthetic
        /// PRE_TUNNEL connected event. The same steps as a fresh connection then run: bus
        /// variables, dialer id, the Connected notice and the optional VPN connect. A HotAction
        /// other than Ignore skips this.
        /// </summary>
        private void InheritDialConnection()
        {
            DialDispatcher.VerifyAccess();
            var dialerConnState = _dialSDK.GetDialConnectionStatus();
            if (dialerConnState == EnumDialConnectionState.CONN_STATE_CONNECTED && HotAction == HotAction.Ignore)
            {
                var eventArg = new CDialConnectionData();
                eventArg.ActType = EnumDialActType.PRE_TUNNEL;
                eventArg.State = EnumDialConnectionState.CONN_STATE_CONNECTED;
                OnConnectedState(eventArg);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Three gates each show a forced popup that closes after 10 seconds and then return: at
        /// least one device, a selected POP, and credentials. PopulateCredentials(false) returning
        /// null covers both empty input and a cancelled prompt. Passing all gates queues
        /// StartPreConnection as a separate work item on the same dial dispatcher.
        /// </summary>
        private void InitiateConnection()
        {
            DialDispatcher.VerifyAccess();
            if (_dialSDK.GetDeviceCount() <= 0)
            {
                string message = StringTable.Get(SRID.String_ERR_DevicesNotAvailable, "Devices are not available for connection");
                DisplayConnectionStatus(true, _msgCaption, message, MessageBoxImage.Error, ConnectionStatusButton.OK, false, null, TimeSpan.FromSeconds(10));
                return;
            }
            string strDisplayMessage = string.Empty;
            // Clears the previous status text before a new attempt.
            Status = string.Empty;
            if (DialUtil.Instance.SelectedPop == null)
            {
                strDisplayMessage = StringTable.Get(SRID.String_VAL_SelectPop, "Select a pop to connect");
                DisplayConnectionStatus(true, _msgCaption, strDisplayMessage, MessageBoxImage.Warning, ConnectionStatusButton.OK, false, null, TimeSpan.FromSeconds(10));
                return;
            }
            _accountInfo = DialUtil.Instance.PopulateCredentials(false);
            if (_accountInfo == null)
            {
                _log.Error("Login credentials are empty or user cancelled connection. Connection will not proceed");
                strDisplayMessage = StringTable.Get(SRID.String_ERR_LoginCredentialsEmpty, "Login credentials are empty");
                DisplayConnectionStatus(true, _msgCaption, strDisplayMessage, MessageBoxImage.Error, ConnectionStatusButton.OK, false, null, TimeSpan.FromSeconds(10));
                return;
            }
            DialDispatcher.BeginInvoke(StartPreConnection);
        }

        /// <summary>
        /// Marks the bus media type as Dial, then dials only when the pre-connect step returns OK.
        /// SendMsgPreConnect also returns OK without sending anything when another adapter is up,
        /// so the dial goes ahead in that case. Connect's boolean result is discarded here.
        /// </summary>
        private void StartPreConnection() // Dial Thread
        {
            DialDispatcher.VerifyAccess();
            Utils.SetBusVariable(new BusVariable("mediaType", EnumMediaType.Dial.ToString()));
            EPCmdProxy.MsgReturnAction retMsg = SendMsgPreConnect(); // stores the status sent by ConnectionManager
            if (retMsg == EPCmdProxy.MsgReturnAction.OK)
            {
                Connect();
            }
            else
            {
                _log.Error("Pre-connect condition failure. Connection will not proceed.");
            }
        }

        /// <summary>
        /// Builds the SDK parameters for the selected POP, fills in credentials, dial properties
        /// and session id, then starts the dial. Returns false without dialing when no POP is
        /// selected, otherwise the SDK's result. Both buttons are disabled here; later state events
        /// or a cancel enable them again.
        /// </summary>
        private bool Connect()
        {
            DialDispatcher.VerifyAccess();
            bool result = false;

            if (DialUtil.Instance.SelectedPop != null)
            {
                _log.Info("Starting Dial-up connection...");
                CDialConnectionParameters connParams = _dialSDK.GetDialConnectionParameters(DialUtil.Instance.SelectedPop.PopID);
                Logic.Assert(connParams != null, "connparams is null");

                IsConnectButtonEnabled = false;
                IsDisconnectButtonEnabled = false;

                // Credentials come from InitiateConnection or the 691 retry and are copied into
                // the parameters; when they are absent, only an error is logged.
                if (_accountInfo != null)
                {
                    // setup credentials
                    connParams.UserName = _accountInfo.Username;
                    connParams.Password = _accountInfo.Password;
                    connParams.Domain = _accountInfo.Domain;
                }
                else
                {
                    _log.Error("Account Information is null/empty. Connection might fail");
                }
                _connectedCity = connParams.City;

                // setup connecting...
                string displayMessage = string.Format(StringTable.Get(SRID.String_MSG_ConnectingToCity, "Connecting to {0} ({1})..."), connParams.City, connParams.FullPhoneNumber);
                // The popup text shows the POP's city and full phone number, is not forced, and
                // offers Cancel routed to OnCanceled.
                DisplayConnectionStatus(false, _msgCaption, displayMessage, MessageBoxImage.Information, ConnectionStatusButton.Cancel, true, OnCanceled, TimeSpan.Zero);
                _log.Info("Selected Pop details: City {0}, Phone number {1} ", DialUtil.Instance.SelectedPop.City, DialUtil.Instance.SelectedPop.PhoneNumber);

                // Runs before the SDK connect call, so the dial uses the POP's country, area and
                // TAPI codes when the location flag is set.
                UpdateDialProperties(connParams);

                // setting up default cred
                CUserInfo cred = GetFormattedCredentials(connParams);

                // The session id is fetched with the POP's iSEEL flag and set just before dialing.
                connParams.SessionID = _connectivitySDK.GetUSID(connParams.iSEELEnabled);
                result = _dialSDK.Connect(connParams, cred);
            }
            else
            {
                _log.Info("Selected POP is null. No attempt is made to Dial-up Connection");
            }
            return result;
        }

        /// <summary>
        /// Combines POP settings (prefix, suffix, iSEEL) with account settings (USID requirement,
        /// auth format, customer prefix) and asks the connectivity SDK to format the network
        /// username and password. On success the formatted pair is returned; on failure the
        /// returned CUserInfo keeps its defaults. Each call increments the dialer counter, even
        /// when formatting fails, and reads _accountInfo fields directly.
        /// </summary>
        private CUserInfo GetFormattedCredentials(CDialConnectionParameters connParams)
        {
            DialDispatcher.VerifyAccess();
            string strFormattedPassword;
            CUserInfo cred = new CUserInfo();

            _connectivitySDK.IncrementDialerCounter();

            //initialize popinfo
            CPopInfo popInfo = new CPopInfo();

            popInfo.PopSuffix = connParams.Suffix;
            popInfo.PopPrefix = connParams.Prefix;
            popInfo.ISEELEnabled = connParams.iSEELEnabled;
            popInfo.UsidReqd = _accountInfo.UsidReqd;
            popInfo.AuthFormat = _accountInfo.AuthFormat;

            CCookieInfo cookieInfo = new CCookieInfo();

            //Initialize auth info
            CAuthenticationInfo authInfo = new CAuthenticationInfo();
            authInfo.Username = _accountInfo.Username;
            authInfo.Password = _accountInfo.Password;
            authInfo.Domain = _accountInfo.Domain;
            authInfo.Prefix = _accountInfo.CustomerPrefix;
            // The Contains flags tell the formatter which parts were supplied; a null or empty
            // value counts as missing.
            authInfo.ContainsUsername = string.IsNullOrEmpty(_accountInfo.Username) ? false : true;
            authInfo.ContainsDomain = string.IsNullOrEmpty(_accountInfo.Domain) ? false : true;
            authInfo.ContainsPassword = string.IsNullOrEmpty(_accountInfo.Password) ? false : true;

            // authInfo is passed by ref, so the formatted username and password are read back from
            // it.
            bool bResult = _connectivitySDK.GetFormattedCredentials(ref authInfo, popInfo);

            _log.Info("IdM: NtwkAuthFormat = {0},  iSEEL = {1}, Usid = {2}, NtwkPrefix = {3}, CustPrefix = {4}, Username = {5}, Cust Suffix = {6}, NtwkSuffix = {7}, AcctAuthFormat = {8}",
                popInfo.AuthFormat, popInfo.ISEELEnabled, popInfo.UsidReqd, popInfo.PopPrefix, authInfo.Prefix, authInfo.Username, authInfo.Domain, popInfo.PopSuffix, authInfo.AuthFormat);

            if (bResult)
            {
                if (authInfo != null)
                {
                    // Only a placeholder is logged in place of the password.
                    strFormattedPassword = (authInfo.Password != null) ? "***************" : " password does not exist";
                    _log.Info("GetEncryptedUserNamePassword -> Username : {0} Password : {1}", authInfo.FormattedUsername, strFormattedPassword);

                    cred.Password = authInfo.FormattedPassword;
                    cred.UserName = authInfo.FormattedUsername;
                }
            }
            else
            {
                _log.Info("Dial-up:Error while calling GetFormattedCredentials");
            }
            return cred;
        }

        /// <summary>
        /// Every message is recorded in the session details. The popup appears only when
        /// forceDisplay is set or the main window has no status bar; callers pass true for errors
        /// and validation prompts and false for routine progress.
        /// </summary>
        private void DisplayConnectionStatus(bool forceDisplay, string title, string message, MessageBoxImage image, ConnectionStatusButton button,
            bool isProgressBarEnabled, EventHandler<ConnectionStatusEventArgs> onClick, TimeSpan timeSpan, bool noAutoReset = false)
        {
            ConnectionDetailsVM.Instance.LogSessionDetails(message);

            if (forceDisplay || !MainWindowViewModel.Instance.HasStatusBar)
                _connectionStatus.Show(title, message, image, button, isProgressBarEnabled, onClick, timeSpan, noAutoReset);
        }

        /// <summary>
        /// Updates the properties for the connection if user has selected different country
        /// </summary>
        private void UpdateDialProperties(CDialConnectionParameters connParams)
        {
            _log.Info("Pop ID: {0}, City: {1}", connParams.PopID, connParams.City);

            // The location values are written back only when SameLocation is set; otherwise the
            // SDK's dial properties are left as they are.
            CDialProperties dialProperties = _dialSDK.GetDialProperties();

            if (dialProperties.SameLocation)
            {
                dialProperties.Country = connParams.CountryCode;
                dialProperties.strAreaCode = connParams.AreaCode;
                dialProperties.TapiCode = connParams.TapiCode;
                _dialSDK.SetDialProperties(dialProperties);
            }
        }

        /// <summary>
        /// Sends the Preconnect Messages if no adapter is already connected
        /// </summary>
        /// <returns></returns>
        private EPCmdProxy.MsgReturnAction SendMsgPreConnect()
        {
            // Defaults to OK, which is returned unchanged when another adapter is connected, so
            // the dial still goes ahead without the message.
            EPCmdProxy.MsgReturnAction retMsg = EPCmdProxy.MsgReturnAction.OK;

            if (!AnyAdapterAlreadyConnected())
            {
                string cmd = "message /send ConnManager.MsgPreConnect";
                _log.Info("Command : {0}", cmd);
                retMsg = SendEPCmdMsg(cmd);
                return retMsg;
            }

            _log.Info("Adapter already connected hence not sending PreConnect message.");
            return retMsg;
        }

        /// <summary>
        /// The Connected, PreDisconnect and Disconnected notices follow the same rule as
        /// PreConnect: each is sent only when no other adapter is connected, and its result is only
        /// logged.
        /// </summary>
        private void SendMsgConnected()
        {
            if (!AnyAdapterAlreadyConnected())
            {
                string cmd = "message /send ConnManager.MsgConnected";
                _log.Info("Command : {0}", cmd);
                SendEPCmdMsg(cmd);
            }
            else
            {
                _log.Info("Adapter already connected hence not sending Connected message.");
            }
        }

        private void SendMsgPreDisconnect()
        {
            // Any active VPN is disconnected first, whether or not the PreDisconnect message is
            // then sent.
            if (VPNHelper.Instance.IsVpnConnected)
            {
                VPNHelper.VpnDisconnect();
            }
            if (!AnyAdapterAlreadyConnected())
            {
                string cmd = "message /send ConnManager.MsgPreDisconnect";
                _log.Info("Command: {0}", cmd);
                SendEPCmdMsg(cmd);
            }
            else
            {
                _log.Info("Adapter already connected hence not sending PreDisconnected message.");
            }
        }

        private void SendMsgDisconnected()
        {
            if (!AnyAdapterAlreadyConnected())
            {
                string cmd = "message /send ConnManager.MsgDisconnected";
                _log.Info("Command : {0}", cmd);
                SendEPCmdMsg(cmd);
            }
            else
            {
                _log.Info("Adapter already connected hence not sending Disconnected message.");
            }
        }

        /// <summary>
        /// Reads the bus variable connectionStatus as XML and returns true only if the DSL,
        /// Ethernet, mobile broadband or WiFi group reports a connected adapter. An empty variable
        /// or XML that fails to deserialize gives false, and dial-up is not among the groups
        /// checked.
        /// </summary>
        private bool AnyAdapterAlreadyConnected()
        {
            ConnectionStatus cs = null;
            bool bAnyAdapterConnected = false;
            string strBUSConnectionStatus;
            strBUSConnectionStatus = Utils.GetBusVariableValue("connectionStatus");

            if (!String.IsNullOrEmpty(strBUSConnectionStatus))
            {
                try
                {
                    StringReader reader = new StringReader(strBUSConnectionStatus);
                    // DTDs are prohibited and external resolution is disabled for this parse.
                    XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                    XmlSerializer serializer = new XmlSerializer(typeof(ConnectionStatus));
                    cs = (ConnectionStatus)serializer.Deserialize(xmlReader);
                    reader.Close();
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }

            if (cs != null)
            {
                if (cs.DSL.IsAnyConnected() || cs.Ethernet.IsAnyConnected() || cs.MobileBroadband.IsAnyConnected() || cs.WiFi.IsAnyConnected())
                    bAnyAdapterConnected = true;
            }

            return bAnyAdapterConnected;
        }

        /// <summary>
        /// ExecuteEPCmd's numeric result is cast to MsgReturnAction. Anything other than OK is
        /// logged as an error with the returned text, and the value is passed back to the caller.
        /// </summary>
        private EPCmdProxy.MsgReturnAction SendEPCmdMsg(string command)
        {
            string returnMsg;
            EPCmdProxy.MsgReturnAction retMsg = (EPCmdProxy.MsgReturnAction)Utils.ExecuteEPCmd(command, out returnMsg);

            if (retMsg != EPCmdProxy.MsgReturnAction.OK)
            {
                _log.Error("Failed to execute command {0}, message {1}", command, returnMsg);
            }
            else
            {
                _log.Info("Executed command {0}, status {1}, message {2}", command, retMsg, returnMsg);
            }
            return retMsg;
        }

        /// <summary>
        /// Subscribes to VPN property changes and calls the handler once with null arguments, which
        /// it ignores. The initial call acts only if the current VPN state differs from the field's
        /// default value.
        /// </summary>
        private void RegisterMessages()
        {
            VPNHelper.Instance.PropertyChanged += OnVpnPropertyChanged;
            OnVpnPropertyChanged(null, null);
        }

        #endregion

        #region Events

        /// <summary>
        /// Dial state events are delivered to DialConnStatusChanged, which verifies that it runs on
        /// the dial dispatcher.
        /// </summary>
        private void RegisterForEvents()
        {
            DialDispatcher.VerifyAccess();
            _dialSDK.SubscribeDialEvents(DialConnStatusChanged);
        }
        
        /// <summary>
        /// Any property change re-reads the VPN state, but work happens only when it differs from
        /// the cached value. A change to Disconnected queues a dial disconnect when VPN auto
        /// tear-down is on; Connected is only logged, and Connecting does nothing.
        /// </summary>
        private void OnVpnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vcs = VPNHelper.Instance.ConnectionState;
            if (vcs != _vpnConnectionState)
            {
                _vpnConnectionState = vcs;
                switch (_vpnConnectionState)
                {
                    case VpnConnectionState.Connecting:
                        break;
                    case VpnConnectionState.Connected:
                        _log.Info("Got MsgVPNConnected");
                        break;
                    case VpnConnectionState.Disconnected:
                        if (VPNHelper.Instance.IsVpnAutoTearDownEnabled)
                            DialDispatcher.BeginInvoke<bool>(() => _dialSDK.Disconnect());
                        break;
                }
            }
        }

        /// <summary>
        /// Popup click handler: only a click flagged as a user click on the Cancel button cancels;
        /// every other click is ignored.
        /// </summary>
        private void OnCanceled(object sender, ConnectionStatusEventArgs e)
        {
            if (e.IsUserClick && e.Button == ConnectionStatusButton.Cancel)
                OnCanceled();
        }

        /// <summary>
        /// Must run on the view model's Dispatcher. Sets HotAction to Canceling, queues the SDK
        /// cancel on the dial dispatcher, and re-enables Connect at once without waiting for the
        /// disconnected event.
        /// </summary>
        private void OnCanceled()
        {
            Dispatcher.VerifyAccess();
            HotAction = HotAction.Canceling;
            DialDispatcher.BeginInvoke(_dialSDK.CancelConnection);
            IsConnectButtonEnabled = true;
            IsDisconnectButtonEnabled = false;
        }

        #endregion

        #region Dial Message handling

        /// <summary>
        /// SDK callback on the dial dispatcher. Extra info in the event is translated first and, if
        /// there is any, shown as a forced popup for 10 seconds, with the error icon when flagged.
        /// The state then selects a handler, and finally the connection-details progress is
        /// refreshed on the view model's Dispatcher at Background priority.
        /// </summary>
        private void DialConnStatusChanged(CDialConnectionStatusEventArg eventArg)
        {
            DialDispatcher.VerifyAccess();
            bool isError;
            string sDisplayText = DialUtil.ProcessExtraInformation(eventArg.DialConnectionData.InfoMessageId, eventArg.DialConnectionData.Parameters, out isError);

            if (!string.IsNullOrEmpty(sDisplayText))
            {
                MessageBoxImage image = (isError) ? MessageBoxImage.Error : MessageBoxImage.Information;
                _log.Info("DialConnStatusChanged ({0}): {1}", image, sDisplayText);
                DisplayConnectionStatus(true, _msgCaption, sDisplayText, image, ConnectionStatusButton.OK, false, null, TimeSpan.FromSeconds(10));
            }

            switch (eventArg.DialConnectionData.State)
            {
                case EnumDialConnectionState.CONN_STATE_CONNECTING:
                    // The translated text is passed on, so the connecting popup shows the same
                    // message again, unforced and with Cancel.
                    OnConnectingState(eventArg.DialConnectionData, sDisplayText);
                    break;

                case EnumDialConnectionState.CONN_STATE_CONNECTED:
                    OnConnectedState(eventArg.DialConnectionData);
                    break;

                case EnumDialConnectionState.CONN_STATE_DISCONNECTED:
                    OnDisconnectedState(eventArg.DialConnectionData);
                    break;

                case EnumDialConnectionState.CONN_STATE_DISCONNECTING:
                    OnDisconnectingState(eventArg.DialConnectionData);
                    break;
            }

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(ConnectionDetailsVM.Instance.UpdateProgress));
        }

        /// <summary>
        /// PRE_CONNECT and PRE_DIAL map to LinkConnecting and MODEM_CONNECTED to AcquiringIP, and
        /// all three allow cancel. Other act types are only logged and leave the state unchanged.
        /// </summary>
        private void OnConnectingState(CDialConnectionData connectionData, string displayMessage = null)
        {
            string debugText = "State: CONNECTING, ";
            switch (connectionData.ActType)
            {
                case EnumDialActType.PRE_CONNECT:
                    ConnectionState = ConnectionState.LinkConnecting;
                    HotAction = HotAction.Canceling;
                    DisplayConnectionStatus(false, _msgCaption, displayMessage, MessageBoxImage.Information, ConnectionStatusButton.Cancel, true, OnCanceled, TimeSpan.Zero);
                    debugText += "ActType: PRE_CONNECT";
                    break;

                case EnumDialActType.PRE_DIAL:
                    ConnectionState = ConnectionState.LinkConnecting;
                    HotAction = HotAction.Canceling;
                    DisplayConnectionStatus(false, _msgCaption, displayMessage, MessageBoxImage.Information, ConnectionStatusButton.Cancel, true, OnCanceled, TimeSpan.Zero);
                    debugText += "ActType: PRE_DIAL";
                    break;

                case EnumDialActType.MODEM_CONNECTED:
                    ConnectionState = ConnectionState.AcquiringIP;
                    HotAction = HotAction.Canceling;
                    DisplayConnectionStatus(false, _msgCaption, displayMessage, MessageBoxImage.Information, ConnectionStatusButton.Cancel, true, OnCanceled, TimeSpan.Zero);
                    debugText += "ActType: MODEM_CONNECTED";
                    break;

                default:
                    debugText += "ActType: UNKNOWN";
                    break;
            }
            _log.Info("OnConnectingState {0}", debugText);
        }

        /// <summary>
        /// For any act type the window is minimized and the state set to Connected with HotAction
        /// Ignore. Only PRE_TUNNEL does the rest: it flags the dial connection and publishes the
        /// connected status and Dial media type on the bus. It also obtains the dialer id, sends
        /// the Connected notice, shows a 5-second popup, enables Disconnect, and starts the VPN
        /// when integration is enabled, integrated and currently disconnected.
        /// </summary>
        private void OnConnectedState(CDialConnectionData connectionData)
        {
            DialDispatcher.VerifyAccess();
            StringBuilder sb = new StringBuilder("State: CONNECTED, ");
            MainWindowViewModel.Instance.MinimizeOnConnect();
            ConnectionState = ConnectionState.Connected;
            HotAction = HotAction.Ignore;

            string sDisplayMessage;
            switch (connectionData.ActType)
            {
                case EnumDialActType.PRE_TUNNEL:
                    sb.Append("ActType: PRE_TUNNEL");
                    MainWindowViewModel.Instance.ConnectedToInternetViaDial = true;
                    Utils.SetBusVariable(new BusVariable("internetConnStatus", ConnectionState.Connected.ToString(), EnumVarMode.User));
                    Utils.SetBusVariable(new BusVariable("mediaType", EnumMediaType.Dial.ToString()));
                    IsConnectButtonEnabled = false;
                    _connectivitySDK.ObtainDialerId();
                    SendMsgConnected();
                    sDisplayMessage = StringTable.Get(SRID.Conn_Msg_Connected, "You are now connected to the Internet.");
                    DisplayConnectionStatus(false, _msgCaption, sDisplayMessage, MessageBoxImage.Information, ConnectionStatusButton.OK, false, null, TimeSpan.FromSeconds(5));
                    IsDisconnectButtonEnabled = true;
                    if (VPNHelper.Instance.IsVpnIntegrationEnabled && VPNHelper.Instance.IsVpnIntegrated && VPNHelper.Instance.IsVpnDisconnected)
                    {
                        VPNHelper.VpnConnect();
                    }
                    break;
            }
            _log.Info("OnConnectedState {0}", sb);
        }

        /// <summary>
        /// Shows a 5-second popup, marks the state Disconnecting with HotAction Canceling, and
        /// sends PreDisconnect, which first drops any VPN.
        /// </summary>
        private void OnDisconnectingState(CDialConnectionData connectionData)
        {
            DialDispatcher.VerifyAccess();
            string displayMessage = StringTable.Get(SRID.String_MSG_Disconnecting, "Disconnecting...");
            DisplayConnectionStatus(false, _msgCaption, displayMessage, MessageBoxImage.Information, ConnectionStatusButton.OK, false, null, TimeSpan.FromSeconds(5));
            ConnectionState = ConnectionState.Disconnecting;
            HotAction = HotAction.Canceling;

            SendMsgPreDisconnect();
            _log.Info("OnDisconnectingState {0}", connectionData.ActType);
        }

        /// <summary>
        /// Every act type ends the same way after the switch: state Disconnected, HotAction Ignore,
        /// Connect enabled, Disconnect disabled, the dial flag cleared, bus status Disconnected and
        /// the Disconnected notice sent. The button flags are set on the fields, and FinishInit is
        /// queued after them.
        /// </summary>
        private void OnDisconnectedState(CDialConnectionData connectionData)
        {
            DialDispatcher.VerifyAccess();
            string sDisplayMessage;
            string debugText = "State: DISCONNECTED, ";
            ConnectionState = ConnectionState.Disconnected;
            HotAction = HotAction.Ignore;
            switch (connectionData.ActType)
            {
                case EnumDialActType.ON_ERROR:
                    debugText += "ActType: ON_ERROR";
                    bool isError;
                    sDisplayMessage = DialUtil.ProcessExtraInformation(connectionData.InfoMessageId, connectionData.Parameters, out isError);

                    // Auth failed, prompt for re-entering credentials and redial
                    if (!string.IsNullOrEmpty(sDisplayMessage) && connectionData.Error == 691)
                    {
                        // Error 691 with a translated message re-prompts for credentials. A new
                        // set queues StartPreConnection, which runs only after this handler
                        // finishes, including the Disconnected notice below.
                        _accountInfo = DialUtil.Instance.PopulateCredentials(true);

                        if (_accountInfo == null)
                        {
                            _log.Error("Login credentials are incorrect or user cancelled connection. Connection will not proceed");
                        }
                        else
                        {
                            DialDispatcher.BeginInvoke(StartPreConnection);
                        }
                    }
                    break;

                case EnumDialActType.ON_CANCEL:
                    sDisplayMessage = StringTable.Get(SRID.Conn_Msg_ConnectionCancelled, "Your connection to the Internet was cancelled.");
                    DisplayConnectionStatus(false, _msgCaption, sDisplayMessage, MessageBoxImage.Information, ConnectionStatusButton.OK, false, null, TimeSpan.FromSeconds(5));
                    debugText += "ActType: ON_CANCEL";
                    break;

                // PRE_DISCONNECT only adds to the log text; the shared steps after the switch
                // still run.
                case EnumDialActType.PRE_DISCONNECT:
                    debugText += "ActType: PRE_DISCONNECT";
                    break;

                case EnumDialActType.POST_DISCONNECT:
                    debugText += "ActType: POST_DISCONNECT";
                    sDisplayMessage = StringTable.Get(SRID.String_MSG_Disconnected, "Disconnected Successfully");
                    DisplayConnectionStatus(false, _msgCaption, sDisplayMessage, MessageBoxImage.Information, ConnectionStatusButton.OK, false, null, TimeSpan.FromSeconds(5));
                    break;
            }

            _isConnectButtonEnabled = true;
            _isDisconnectButtonEnabled = false;
            Dispatcher.BeginInvoke(FinishInit);
            MainWindowViewModel.Instance.ConnectedToInternetViaDial = false;
            Utils.SetBusVariable(new BusVariable("internetConnStatus", ConnectionState.Disconnected.ToString()));
            SendMsgDisconnected();
            _log.Info("OnDisconnectedState {0}", debugText);
        }

        #endregion

        #region Search for POPS

        /// <summary>
        /// Rebuilds the country, region and city cascade from the given selections, and when called
        /// from the UI setters it re-queues itself on the dial dispatcher. Each level keeps a value
        /// only if it appears in that level's list, otherwise it becomes empty, and omitted
        /// arguments behave the same way. Fields are written directly, previous results are
        /// dropped, the choices are saved to UISettings, and FinishInit is queued on the view
        /// model's Dispatcher.
        /// </summary>
        private void UpdateSearchOptions(string selectedCountry = null, string selectedRegion = null, string selectedCity = null)
        {
            if (!DialDispatcher.CheckAccess())
            {
                DialDispatcher.BeginInvoke(UpdateSearchOptions, selectedCountry, selectedRegion, selectedCity);
                return;
            }

            DialDispatcher.VerifyAccess();
            // The country list is fetched from the SDK once and cached. A null result is replaced
            // by an empty array, which is then kept as well, so the SDK is not asked again.
            _countryList = _countryList ?? (IList<string>)_dialSDK.GetCountryList() ?? new string[0];
            _isCountryComboEnabled = _countryList.Count > 0;
            _selectedCountry = GetOptionIfFound(selectedCountry, _countryList);

            var country = !string.IsNullOrEmpty(_selectedCountry) ? DialUtil.GetCountryByName(_selectedCountry) : null;

            // With no country, the region label is looked up with an empty code and both lists
            // fall back to the shared empty list.
            _regionLabel = DialUtil.GetRegionLabelFromCountry(country != null ? country.Code : string.Empty);
            _regionList = country != null ? country.Regions : _emptyList;
            _isRegionComboEnabled = _regionList.Count > 0;
            _selectedRegion = GetOptionIfFound(selectedRegion, _regionList);

            // A region is looked up only when one survived validation, which needs a non-empty
            // region list and therefore a country.
            var region = !string.IsNullOrEmpty(_selectedRegion) ? DialUtil.GetRegionByName(_selectedRegion, country.Code) : null;

            // if the country has regions, pull the city list from the region object instead.
            if (_isRegionComboEnabled)
            {
                // Example: a country with regions but no region chosen yields an empty city list,
                // while a country without regions supplies its cities directly.
                _cityList = region != null ? region.Cities : _emptyList;
            }
            else
            {
                _cityList = country != null ? country.Cities : _emptyList;
            }

            _isCityComboEnabled = _cityList.Count > 0;
            _selectedCity = GetOptionIfFound(selectedCity, _cityList);
            _log.Info("Selected Country='{0}', Region='{1}', City='{2}'", _selectedCountry, _selectedRegion, _selectedCity);
            // Logs when a name passed validation but its lookup failed.
            if (!string.IsNullOrEmpty(_selectedCountry) && country == null)
            {
                _log.Error("Unable to find country '{0}' from country store.", _selectedCountry);
            }

            if (!string.IsNullOrEmpty(_selectedRegion) && region == null)
            {
                _log.Error("Unable to lookup state '{0}' in the region dictionary", _selectedRegion);
            }
            _treeModelList = null;
            UISettings.Instance.SelectedCountry = _selectedCountry;
            UISettings.Instance.SelectedRegion = _selectedRegion;
            UISettings.Instance.SelectedCity = _selectedCity;
            Dispatcher.BeginInvoke(FinishInit);
        }

        /// <summary>
        /// Returns the value only if it is non-empty and present in the list, otherwise an empty
        /// string. Example: "B" with list {"A","B"} gives "B", and with list {"A"} gives "".
        /// </summary>
        private static string GetOptionIfFound(string value, IList<string> validValues)
        {
            if (string.IsNullOrEmpty(value) || !validValues.Contains(value))
                return string.Empty;
            return value;
        }

        /// <summary>
        /// Chooses the SDK search level from the current selections. With no region and no city it
        /// searches the whole country, a city without a region searches that city, and a region
        /// searches the whole region or, with a city, that city in the region. Each search reports
        /// back through OnSearchCompleted.
        /// </summary>
        private void UpdateSearchResults()
        {
            DialDispatcher.VerifyAccess();
            bool searchQuery = false;

            if (string.IsNullOrEmpty(_selectedCountry))
            {
                string displayMessage = StringTable.Get(SRID.String_VAL_SelectCountry, "Select a country to display the search results...");
                DisplayConnectionStatus(true, _msgCaption, displayMessage, MessageBoxImage.Warning, ConnectionStatusButton.OK, false, null, TimeSpan.FromSeconds(10));
            }
            else
            {
                DialCountry country = DialUtil.GetCountryByName(_selectedCountry);
                if (country == null)
                {
                    // With no matching country, no search is started here.
                    Logic.Fail("Country not found: {0}", _selectedCountry);
                }
                else
                {
                    if (string.IsNullOrEmpty(_selectedCity) && string.IsNullOrEmpty(_selectedRegion))
                    {
                        searchQuery = _dialSDK.SearchCountryLevel(country.Code, OnSearchCompleted);
                    }
                    else if (string.IsNullOrEmpty(_selectedRegion))
                    {
                        if (string.IsNullOrEmpty(_selectedCity))
                        {
                            searchQuery = _dialSDK.SearchCountryLevel(country.Code, OnSearchCompleted);
                        }
                        else
                        {
                            searchQuery = _dialSDK.SearchCityLevel(country.Code, _selectedCity, OnSearchCompleted);
                        }
                    }
                    else
                    {
                        CDialRegion region = _dialSDK.GetRegionByName(_selectedRegion, country.Code);
                        if (string.IsNullOrEmpty(_selectedCity))
                        {
                            searchQuery = _dialSDK.SearchRegionLevel(country.Code, region.Code, OnSearchCompleted);
                        }
                        else
                        {
                            searchQuery = _dialSDK.SearchRegionCityLevel(country.Code, region.Code, _selectedCity, OnSearchCompleted);
                        }
                    }
                }
            }

            // When no search was started, FinishInit is queued straight away because no completion
            // callback is expected.
            if (searchQuery == false)
            {
                Dispatcher.BeginInvoke(FinishInit);
            }
        }

        /// <summary>
        /// Stores both POP lists on the fields and builds two tree models for the view, modem first
        /// and then ISDN; the logged counts come from the lists just assigned. FinishInit is queued
        /// on the Dispatcher once the results are in place.
        /// </summary>
        private void OnSearchCompleted(List<CDialPop> modemPops, List<CDialPop> isdnPops)
        {
            DialDispatcher.VerifyAccess();
            _modemPopList = modemPops;
            _isdnPopList = isdnPops;

            List<TreeModel> treeModelList = new List<TreeModel>();
            TreeModel treeModel = new TreeModel(modemPops, EnumPopType.Modem);
            treeModelList.Add(treeModel);
            _log.Info(String.Format("Modem pops found {0}, Cities found {1}", ModemPopList.Count, treeModel.Cities.Count));

            treeModel = new TreeModel(isdnPops, EnumPopType.Isdn);
            treeModelList.Add(treeModel);
            _log.Info(String.Format("ISDN pops found {0}, Cities found {1}", IsdnPopList.Count, treeModel.Cities.Count));

            _treeModelList = treeModelList;
            Dispatcher.BeginInvoke(FinishInit);
        }

        /// <summary>
        /// Clears the chosen POP and switches back to global dial properties. It then calls
        /// UpdateSearchOptions with no arguments, which empties all three selections while keeping
        /// the cached country list.
        /// </summary>
        private void ClearSearchOptions()
        {
            DialUtil.Instance.SelectedPop = null;
            DialUtil.Instance.GlobalDialProperties = true;
            UpdateSearchOptions();
        }
        #endregion
    }
}
