using iMobility.Resources;
using iMobility.Util;
using iMobility.View;
using sydeTix.ClientDefinitions;
using sydeTix.ClientUtilitySDK;
using sydeTix.Constants;
using sydeTix.ConnectivitySDK;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
	public class OptionsPanelVM : BaseViewModel
	{
		#region Private Members

		private static readonly AppLog _log = new AppLog("`Options:", true);
		private static readonly OptionsPanelVM _instance = new OptionsPanelVM();
		private static readonly TimeSpan _initTimerInterval = TimeSpan.FromMilliseconds(100);

		#region these members need init in 'Init()'

		private readonly IConnectivityManager _connectivityMgr = new ConnectivityManager();
		private readonly IClientUtilityMgr _utilityMgr = new ClientUtilityMgr();
		private readonly INetworkProvider _networkProvider = new NetworkProvider();
		private readonly DispatcherTimer _initTimer;

		#endregion

		#region these members shadow the 'IsInitialized' property values

		private bool _isWiFiSupported;
		private bool _isEthernetSupported;
		private bool _isMobileDataSupported;

		private bool _isDialSupported;
		private bool _isDSLSupported;

		private bool _allowModifyMobileDataManagement;
		private bool _isMobileDataManagementEnabled;
		private bool _wasMobileDataManagementEnabled;

		private bool _allowModifyWiFiManagement;
		private bool _isWiFiManagementEnabled;
		private bool _wasWiFiManagementEnabled;

		private bool _isCampusNetworksEnabled;
		private bool _isTokenAuthenticationEnabled;
		private bool _isVPNGatewaySelectionEnabled;
		private bool _isVPNConfigurationEnabled;
		private bool _isNetworkProfilesEnabled;

		private string _uniqueDisplayNamesDelimited;
		private List<CAccountData> _accounts;

		#endregion

		#region Settings

		private readonly Dictionary<string, CAccountData> _uniqueAccountDisplayNameMap = new Dictionary<string, CAccountData>();

		#endregion

		private readonly MBNetworksVM _mbNetworksVM = MBNetworksVM.Instance;

		#endregion

		#region Construction and Intitalization

		/// <summary>
		/// Private access to prevent external class instantiation
		/// </summary>
		private OptionsPanelVM()
		{
			FormStatus = EnumFormStatus.INITIALIZING;
			InitCommands();

			// The first tick is scheduled two seconds after construction on the SDK dispatcher.
			// Init() can bring it forward.
			_initTimer = new DispatcherTimer(
				TimeSpan.FromSeconds(2),
				DispatcherPriority.Background,
				OnInitTimerTick,
				App.SdkDispatcher);


			_initTimer.Start();
		}

		private void InitCommands()
		{
			MBUnlockMEPCommand = new RelayCommand(o => MBUnlockMEP());
			EnableSkinSelectionCommand = new RelayCommand(o => EnableSkinSelection());
		}

		/// <summary>
		/// Initializes this object for further use.  This method *MUST* be
		/// for invoked on the SDK dispatcher thread after the MainWindowVM
		/// has been entirely initialized and after we've completed the 
		/// Connectivity RunSetup and before we connect.  This method is
		/// responsible for kicking off events that other viewmodels are 
		/// listening to so we want to fire all those events from one thread.
		/// </summary>
		public void Init()
		{
			// A zero interval asks for the next tick as soon as the SDK dispatcher processes
			// background work.
			_initTimer.Interval = TimeSpan.Zero;
			_initTimer.Start();
		}

		internal void Init(Window parentWindow)
		{
			ParentWindow = parentWindow;
			Init();
		}

		void OnInitTimerTick(object sender, EventArgs e)
		{
			// The interval goes back to two seconds on every tick. Init() sets it to zero for an
			// immediate tick, and later ticks poll at two seconds until the service and device
			// library are ready.
			_initTimer.Interval = TimeSpan.FromSeconds(2);

			// to ensure everything on the SDK (device/connectivity/client utility)
			// side is ready
			if (_utilityMgr.GetServiceStatus() == EnumServiceStatus.Initialized)
			{
				List<EnumMediaType> supportedMediaTypes;
				// query the list of media types to ensure the device library is ready
				if (SdkCache.Device.GetSupportedMediaList(out supportedMediaTypes))
				{
					StringBuilder supportedMediaText = new StringBuilder("Supported Media Types:");
					supportedMediaTypes.ForEach(o => supportedMediaText.AppendFormat(" {0}", o));
					_log.Info(supportedMediaText.ToString());

					// The timer stops only once the media list has been read. Until then each tick
					// retries, so a service that never reaches RUNNING keeps the polling going
					// indefinitely.
					_initTimer.Stop();
					// This reset only takes effect if the timer is started again, for example by a
					// later call to Init().
					_initTimer.Interval = _initTimerInterval;

					// Media Support
					_isDialSupported = supportedMediaTypes.Contains(EnumMediaType.Dial);
					_isDSLSupported = supportedMediaTypes.Contains(EnumMediaType.DSL);
					_isEthernetSupported = supportedMediaTypes.Contains(EnumMediaType.Ethernet);
					_isWiFiSupported = supportedMediaTypes.Contains(EnumMediaType.WiFi);
					_isMobileDataSupported = supportedMediaTypes.Contains(EnumMediaType.MobileData);

					// keep in sync with MB SIM changes
					if (_isMobileDataSupported)
					{
						_mbNetworksVM.Init();
					}

					// Media State
					_connectivityMgr.GetMediaManagementEnabled(EnumMediaType.WiFi, out _isWiFiManagementEnabled, out _allowModifyWiFiManagement);
					_connectivityMgr.GetMediaManagementEnabled(EnumMediaType.MobileData, out _isMobileDataManagementEnabled, out _allowModifyMobileDataManagement);

					_log.Info("Media Management Enabled - WiFi=({0},AllowModify={1}), MB=({2},AllowModify={3})"
						, _isWiFiManagementEnabled, _allowModifyWiFiManagement
						, _isMobileDataManagementEnabled, _allowModifyMobileDataManagement);

					// The "was" copies record the last state known to the service. The setters
					// below compare against them so that only real changes are written back.
					_wasWiFiManagementEnabled = _isWiFiManagementEnabled;
					_wasMobileDataManagementEnabled = _isMobileDataManagementEnabled;

					// Connection Quality

					bool isAutomatic = _connectivityMgr.IsAutoConnectionQualityTestEnabled();
					bool isManual = _connectivityMgr.IsManualConnectionQualityTestEnabled();

					// Connection quality settings are read here on the SDK thread, but SpeedTestVM
					// is initialized on the UI thread.
					App.UiDispatcher.BeginInvoke((Action<bool, bool>)SpeedTestVM.Instance.Init, isAutomatic, isManual);

					_log.Info("ConnectionQualityTestEnabled - Auto={0}, Manual={1}", isAutomatic, isManual);

					// Misc Options

					_isCampusNetworksEnabled = (_connectivityMgr.GetCampusNetworksPermissionLevel() != EnumCampusNetworksPermissionLevel.None);
					_isTokenAuthenticationEnabled = _connectivityMgr.IsTokenAuthenticationEnabled();
					// This value comes from the bus with true as its default.
					_isVPNGatewaySelectionEnabled = VPNHelper.GetBusBool("gatewaySelectEnabled", true);
					_isVPNConfigurationEnabled = _utilityMgr.IsVPNConfigurationAllowed();
					_isNetworkProfilesEnabled = _networkProvider.IsUserNtwkProfsEnabled();

					_log.Info("Options Enabled - Campus={0}, Token={1}, VPNGateway={2}, VPNConfiguration={3} NetworkProfiles={4}", _isCampusNetworksEnabled, _isTokenAuthenticationEnabled, _isVPNGatewaySelectionEnabled, _isVPNConfigurationEnabled, _isNetworkProfilesEnabled);

					// Accounts
					InitAccounts();

					// the rest must happen on the UI thread
					Dispatcher.BeginInvoke((Action)FinishInit);
				}
			}
		}

		private void InitAccounts()
		{
			// if we're not on the SDK dispatcher thread, the behavior is undefined
			App.SdkDispatcher.VerifyAccess();

			// A null result is treated as no accounts. The map is cleared and the joined name
			// string becomes empty.
			List<CAccountData> accounts = _connectivityMgr.GetAdminAccounts(App.Cookie); // may return null
			// The map is rebuilt under its own lock because the getters below may read it from
			// other threads. They get copies, never the live dictionary.
			lock (_uniqueAccountDisplayNameMap)
			{
				_uniqueAccountDisplayNameMap.Clear();
				_accounts = accounts;
				StringBuilder sb = new StringBuilder();

				if (_accounts != null)
				{
					foreach (CAccountData account in _accounts)
					{
						string name = account.DisplayText;
						int count = 1;
						while (_uniqueAccountDisplayNameMap.ContainsKey(name))
						{
							name = StringTable.Get(SRID.Display_NameDuplicateCount, "{0} ({1})", account.DisplayText, count);
							++count;
						}

						_uniqueAccountDisplayNameMap.Add(name, account);
						sb.AppendLine(name);
					}
				}
				// The changed event fires only when the newline-joined name list actually differs.
				// So a refresh that returns the same names in the same order raises nothing. The
				// event is posted through Dispatcher rather than raised on the SDK thread.
				if (SetValue(ref _uniqueDisplayNamesDelimited, sb.ToString()))
				{
					Dispatcher.BeginInvoke((Action)FireAccountsChanged);
				}
			}
		}

		#endregion

		#region Events

		EventHandler AccountsChangedHandler;
		internal event EventHandler AccountsChanged
		{
			// The handler delegate is updated with a compare-and-swap loop, so add and remove can
			// race safely from several threads without a lock.
			add { EventHandler handler = AccountsChangedHandler; EventHandler priorHandler; do { priorHandler = handler; handler = System.Threading.Interlocked.CompareExchange(ref AccountsChangedHandler, (EventHandler)Delegate.Combine(priorHandler, value), priorHandler); } while (handler != priorHandler); }
			remove { EventHandler handler = AccountsChangedHandler; EventHandler priorHandler; do { priorHandler = handler; handler = System.Threading.Interlocked.CompareExchange(ref AccountsChangedHandler, (EventHandler)Delegate.Remove(priorHandler, value), priorHandler); } while (handler != priorHandler); }
		}

		#endregion

		#region Singleton Instance

		/// <summary>
		/// Singleton instance
		/// </summary>
		public static OptionsPanelVM Instance
		{
			get
			{
				return _instance;
			}
		}

		#endregion

		#region Properties

		internal Window ParentWindow { get; private set; }

		/// <summary>
		/// Returns true if Ethernet is supported, false otherwise
		/// </summary>
		public bool IsEthernetSupported
		{
			get { return _isEthernetSupported; }
			private set { SetValue(ref _isEthernetSupported, value, "IsEthernetSupported"); }
		}
		
		/// <summary>
		/// Returns true if Wi-Fi is supported, false otherwise
		/// </summary>
		public bool IsWiFiSupported
		{
			get { return _isWiFiSupported; }
			private set { SetValue(ref _isWiFiSupported, value, "IsWiFiSupported"); }
		}

		/// <summary>
		/// Returns true if Mobile Broadband is supported, false otherwise
		/// </summary>
		public bool IsMobileDataSupported
		{
			get { return _isMobileDataSupported; }
			private set { SetValue(ref _isMobileDataSupported, value, "IsMobileDataSupported"); }
		}

		/// <summary>
		/// Returns true if DSL is supported, false otherwise
		/// </summary>
		public bool IsDSLSupported
		{
			get { return _isDSLSupported; }
			private set { SetValue(ref _isDSLSupported, value, "IsDSLSupported"); }
		}

		/// <summary>
		/// Returns true if Dial is supported, false otherwise
		/// </summary>
		public bool IsDialSupported
		{
			get { return _isDialSupported; }
			private set { SetValue(ref _isDialSupported, value, "IsDialSupported"); }
		}

		/// <summary>
		/// Returns true if client has ability to modify MobileData management state (ie. allowed), false otherwise
		/// </summary>
		public bool AllowModifyMobileDataManagement
		{
			get { return _allowModifyMobileDataManagement; }
			private set { SetValue(ref _allowModifyMobileDataManagement, value, "AllowModifyMobileDataManagement"); }
		}

		/// <summary>
		/// Returns the current state of MobileData Management on the client, true is it's enabled, false otherwise.
		/// </summary>
		public bool IsMobileDataManagementEnabled
		{
			get { return _isMobileDataManagementEnabled; }
			set
			{
				if (SetValue(ref _isMobileDataManagementEnabled, value, "IsMobileDataManagementEnabled"))
				{
					// The service call is queued to the SDK dispatcher so the UI thread never
					// calls the connectivity manager directly. Command CanExecute states are
					// re-queried because page visibility depends on this flag.
					App.SdkDispatcher.BeginInvoke((Action)SetMobileDataMediaManagement);
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		/// <summary>
		/// Returns true if client has ability to modify WiFi management state (ie. allowed), false otherwise
		/// </summary>
		public bool AllowModifyWiFiManagement
		{
			get { return _allowModifyWiFiManagement; }
			private set { SetValue(ref _allowModifyWiFiManagement, value, "AllowModifyWiFiManagement"); }
		}

		/// <summary>
		/// Returns the current state of WiFi Management on the client, true is it's enabled, false otherwise.
		/// </summary>
		public bool IsWiFiManagementEnabled
		{
			get { return _isWiFiManagementEnabled; }
			set
			{
				if (SetValue(ref _isWiFiManagementEnabled, value, "IsWiFiManagementEnabled"))
				{
					App.SdkDispatcher.BeginInvoke((Action)SetWiFiMediaManagement);
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		/// <summary>
		/// Returns true if the client is permitted to create Campus Networks, file otherwise
		/// </summary>
		public bool IsCampusNetworksEnabled
		{
			get { return _isCampusNetworksEnabled; }
			private set { SetValue(ref _isCampusNetworksEnabled, value, "IsCampusNetworksEnabled"); }
		}

		/// <summary>
		/// Returns true if Token Authentication is supported, false otherwise
		/// </summary>
		public bool IsTokenAuthenticationEnabled
		{
			get { return _isTokenAuthenticationEnabled; }
			private set { SetValue(ref _isTokenAuthenticationEnabled, value, "IsTokenAuthenticationEnabled"); }
		}

		/// <summary>
		/// Returns true if VPN Gateway selection is enabled, false otherwise
		/// </summary>
		public bool IsVPNGatewaySelectionEnabled
		{
			get { return _isVPNGatewaySelectionEnabled; }
			// Both VPN setters also raise ShowVPNOptions, because that property is derived from
			// them.
			private set { SetValue(ref _isVPNGatewaySelectionEnabled, value, "IsVPNGatewaySelectionEnabled", "ShowVPNOptions"); }
		}

		/// <summary>
		/// Returns true if VPN Configuration is enabled, false otherwise
		/// </summary>
		public bool IsVPNConfigurationEnabled
		{
			get { return _isVPNConfigurationEnabled; }
			private set { SetValue(ref _isVPNConfigurationEnabled, value, "IsVPNConfigurationEnabled", "ShowVPNOptions"); }
		}

		/// <summary>
		/// Gets the value used to determine if the VPN options UI should be shown at all.
		/// </summary>
		public bool ShowVPNOptions
		{
			get { return _isVPNGatewaySelectionEnabled || _isVPNConfigurationEnabled; }
		}

		/// <summary>
		/// Returns true if allowed to edit quicklaunch entries, false otherwise
		/// </summary>
		public bool IsQuickLaunchEditEnabled
		{ 
			get
            {
				// Quick launch editing is never offered in prelogon mode.
				return (!App.PrelogonMode && AppLaunchUtil.Instance.IsUserEditEnabled);
			}
		}

        /// <summary>
        /// Returns true if Network profiles are supported, false otherwise
        /// </summary>
		public bool IsNetworkProfilesEnabled
		{
			get { return this._isNetworkProfilesEnabled; }
			private set { SetValue(ref _isNetworkProfilesEnabled, value, "IsNetworkProfilesEnabled"); }
		}

        #endregion

		public RelayCommand MBUnlockMEPCommand { get; private set; }
		internal RelayCommand EnableSkinSelectionCommand { get; private set; }


		#region "Can Show" methods

		/// <summary>
		/// Determines if the specified expander can be shown.  This takes into account
		/// system media support and other system/security wide settings that affect the state
		/// of the pages.  User specific settings are not taken into account
		/// </summary>
		/// <param name="expanderId"></param>
		/// <returns></returns>
		internal bool CanShow(EnumOptionsExpander expanderId)
		{
			bool canShow = true;
			// Expanders not listed here, such as Preferences, Accounts and Usage, are always
			// shown.
			switch (expanderId)
			{
				case EnumOptionsExpander.MB: canShow = IsMobileDataSupported; break;
				case EnumOptionsExpander.Wifi: canShow = IsWiFiSupported; break;
				case EnumOptionsExpander.Ethernet: canShow = IsEthernetSupported; break;
				case EnumOptionsExpander.Dial: canShow = IsDialSupported; break;
				case EnumOptionsExpander.DSL: canShow = IsDSLSupported; break;
			}
			return canShow;
		}

		/// <summary>
		/// Determines if the specified pageId can be shown.  This takes into account
		/// system media support and other system/security wide settings that affect the state
		/// of the pages.  User specific settings are not taken into account
		/// </summary>
		/// <param name="pageId"></param>
		/// <returns></returns>
		internal bool CanShow(EnumOptionsPage pageId)
		{
			bool canShow = true;
			switch (pageId)
			{
				case EnumOptionsPage.Preferences_Token: canShow = IsTokenAuthenticationEnabled; break;
				case EnumOptionsPage.Preferences_VPN: canShow = IsVPNGatewaySelectionEnabled; break;
				case EnumOptionsPage.Preferences_QuickLaunch: canShow = IsQuickLaunchEditEnabled; break;
				case EnumOptionsPage.Preferences_NetworkProfiles: canShow = IsNetworkProfilesEnabled; break;

				case EnumOptionsPage.MB_SIM:
				case EnumOptionsPage.MB_Networks: canShow = IsMobileDataManagementEnabled; break;

				case EnumOptionsPage.Wifi_PersonalNetworks: canShow = IsWiFiManagementEnabled; break;

				// Campus networks require both WiFi management and the campus permission.
				case EnumOptionsPage.Wifi_CampusNetworks: canShow = IsWiFiManagementEnabled && IsCampusNetworksEnabled; break;
			}

			// note: we also pass the pageId through the Expander check
			return canShow && CanShow(PageToExpander(pageId));
		}

		#region "Expander Helpers"

		internal EnumOptionsExpander PageToExpander(EnumOptionsPage pageId)
		{
			EnumOptionsExpander expanderId;
			switch (pageId)
			{
				case EnumOptionsPage.Blank:
				{
					expanderId = EnumOptionsExpander.Default;
					break;
				}

				case EnumOptionsPage.Preferences_Display:
				case EnumOptionsPage.Preferences_AutoConnect:
				case EnumOptionsPage.Preferences_Token:
				case EnumOptionsPage.Preferences_VPN:
				case EnumOptionsPage.Preferences_QuickLaunch:
                case EnumOptionsPage.Preferences_NetworkProfiles:
                {
					expanderId = EnumOptionsExpander.Preferences;
					break;
				}

				case EnumOptionsPage.Accounts_Account:
				{
					expanderId = EnumOptionsExpander.Accounts;
					break;
				}

				case EnumOptionsPage.Usage_Stats:
				case EnumOptionsPage.Usage_ConnectionHistory:
				case EnumOptionsPage.Usage_Limits:
				case EnumOptionsPage.Usage_Meter:
				{
					expanderId = EnumOptionsExpander.Usage;
					break;
				}

				case EnumOptionsPage.MB_Devices:
				case EnumOptionsPage.MB_SIM:
				case EnumOptionsPage.MB_Networks:
				{
					expanderId = EnumOptionsExpander.MB;
					break;
				}

				case EnumOptionsPage.Wifi_Devices:
				case EnumOptionsPage.Wifi_PersonalNetworks:
				case EnumOptionsPage.Wifi_CampusNetworks:
				{
					expanderId = EnumOptionsExpander.Wifi;
					break;
				}

				case EnumOptionsPage.Ethernet_Devices:
				{
					expanderId = EnumOptionsExpander.Ethernet;
					break;
				}

				case EnumOptionsPage.Dial_Devices:
				case EnumOptionsPage.Dial_Settings:
				{
					expanderId = EnumOptionsExpander.Dial;
					break;
				}

				case EnumOptionsPage.DSL_Devices:
				case EnumOptionsPage.DSL_Settings:
				{
					expanderId = EnumOptionsExpander.DSL;
					break;
				}

				default:
                {
                    // An unmapped page reports a failure and then maps to Default, which CanShow
                    // treats as shown.
                    Logic.Fail("Unhandled EnumOptionsPage={0}", pageId);
					expanderId = EnumOptionsExpander.Default;
					break;
				}
			}
			return expanderId;
		}

		#endregion

		#endregion

		#region VM Acess/Creation


		internal MBNetworksVM GetMBNetworksVM(Window parentWindow)
		{
			// The shared MBNetworksVM is reparented to whichever window asks for it last.
			_mbNetworksVM.ParentWindow = parentWindow;
			return _mbNetworksVM;
		}

		internal Dictionary<string, CAccountData> GetUniqueAccountDisplayNameMap()
		{
			Dictionary<string, CAccountData> clone;
			lock (_uniqueAccountDisplayNameMap)
			{
				// Callers receive a snapshot, so later rebuilds do not change what they hold.
				clone = new Dictionary<string, CAccountData>(_uniqueAccountDisplayNameMap);
			}
			return clone;
		}

		internal List<string> GetUniqueAccountDisplayNames()
		{
			List<string> names;
			lock (_uniqueAccountDisplayNameMap)
			{
				names = new List<string>(_uniqueAccountDisplayNameMap.Keys);
			}
			return names;
		}

		internal CAccountData GetAccountFromUniqueDisplayName(string uniqueDisplayName)
		{
			CAccountData account;
			lock (_uniqueAccountDisplayNameMap)
			{
				// An unknown name returns null instead of throwing.
				account = _uniqueAccountDisplayNameMap.TryGetValue(uniqueDisplayName, out account) ? account : null;
			}
			return account;
		}

		private void FireAccountsChanged()
		{
			// The delegate is copied first so that a concurrent remove cannot null it between the
			// check and the call.
			EventHandler handler = this.AccountsChangedHandler;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Media Management Support


		private void SetMobileDataMediaManagement()
		{
			// Changes made before initialization, or without modify permission, are not sent to
			// the service. The field still holds the new value, though.
			if (IsInitialized && AllowModifyMobileDataManagement)
			{
				// The value is written only when it differs from the last state sent. This avoids
				// redundant service calls when a toggle flips and then flips back before this
				// runs.
				if (_isMobileDataManagementEnabled != _wasMobileDataManagementEnabled)
				{
					_connectivityMgr.SetMediaManagementEnabled(EnumMediaType.MobileData, _isMobileDataManagementEnabled);
					_wasMobileDataManagementEnabled = _isMobileDataManagementEnabled;
				}
			}
		}

		private void SetWiFiMediaManagement()
		{
			if (IsInitialized && AllowModifyWiFiManagement)
			{
				if (_isWiFiManagementEnabled != _wasWiFiManagementEnabled)
				{
					_connectivityMgr.SetMediaManagementEnabled(EnumMediaType.WiFi, _isWiFiManagementEnabled);
					_wasWiFiManagementEnabled = _isWiFiManagementEnabled;

				}
			}
		}

		#endregion

		#region Command Methods


		private void MBUnlockMEP()
		{
			// SIM work must run on the mobile broadband dispatcher. A call from any other thread
			// re-posts itself there and returns at once.
			if (!App.MbDispatcher.CheckAccess())
			{
				App.MbDispatcher.BeginInvoke((Action)MBUnlockMEP);
				return;
			}

			if (SIMStateHelper.IsMEPSupported() == false)
				return;

			
			EnumSIMState simState = SIMStateHelper.GetSIMStatus();
			// Only the device-locked and PUK-required states open a dialog. Every other SIM state
			// does nothing.
			switch (simState)
			{
				//handle the mep unlock processing
				case EnumSIMState.PHNETLocked:
					SIMPinHelper.Instance.UnlockMEPDialog(ParentWindow, null);
					break;
				case EnumSIMState.PHNETPuked:
					SIMPinHelper.Instance.UnPUKMEPDialog(ParentWindow, null);
					break;
				default:
					break;
			}

		}

		private void EnableSkinSelection()
		{
			UISettings.Instance.IsSkinSelectionEnabled = true;
		}

		#endregion
	}
}
