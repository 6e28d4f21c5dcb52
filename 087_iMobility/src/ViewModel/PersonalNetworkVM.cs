using System.Collections.Generic;
using iMobility.Model;
using sydeTix.ConnectivitySDK;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using iMobility.Brokers;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
	/// <summary>
	/// View model for the add/edit dialog. Policy, combo lists and user profile names load on the
	/// SDK dispatcher, then FinishInit runs on the UI dispatcher.
	/// </summary>
	class PersonalNetworkVM : BaseWindowViewModel
	{
		private readonly IAppLog _log = new AppLog("", true);		
		private readonly INetworkProvider _networkSDK = new NetworkProvider();
        readonly IConnectivityManager _connSDK = new ConnectivityManager();
        bool _allowPersonalNetworks, _allowAdhocNetworks, _allowNonBroadcast;
		NetworkProfile _selProfile = new NetworkProfile();
		NetworkProfileMode _windowMode;

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the PersonalNetworkVM class.
		/// </summary>
        public PersonalNetworkVM(bool ssidEnabled)
		{
			FormStatus = EnumFormStatus.INITIALIZING;	
			InitCommands();
			// ssidEnabled is false when modifying, so the SSID, which keys the profile and its
			// rule, cannot change.
			App.SdkDispatcher.BeginInvoke(new System.Action<bool>(Init), ssidEnabled);
		}

		void Init (bool ssidEnabled)
		{
			//Allow non broadcast enabled by default
			_allowNonBroadcast = true;

            //Check whether user is allowed to add/modify/delete profiles
            _allowPersonalNetworks = _connSDK.AllowPersonalWiFiNetworks();

            // Check whether user is allowed to create adhoc network for sharing mobile broadband connection
            _allowAdhocNetworks = _connSDK.AllowAdhocWiFiNetworks();
			
            //Check whether SSID can be modified
			SSIDEnabled = ssidEnabled;
			
            //Initialize combo boxes. Ideally, API should not return null for these modes.
			KeyIndexList = _networkSDK.GetWEPKeyIndexList();
			SecurityModes = _networkSDK.GetNetworkSecurityModes();

            //Check whether user is allowed to select network profile
            List<string> userProfiles;
            // The assignment records whether user profiles are enabled even when fetching the
            // names fails; in that case UserNtwkProfList stays null.
            if ((IsUserNtwkProfEnabled = _networkSDK.IsUserNtwkProfsEnabled()) &&  _networkSDK.GetUserNtwkProfNames(out userProfiles))
            {
                UserNtwkProfList = userProfiles;
            }

			//Finish init
			App.UiDispatcher.BeginInvoke(new System.Action(FinishInit));
		}

		#endregion

		#region Member properties

		public bool Result { get; set; }
		public IList<int> KeyIndexList { get; private set; }
		public IList<string> SecurityModes { get; private set; }
		public IList<string> UserNtwkProfList { get; private set; }

		public NetworkProfile SelectedProfile
		{
			get { return _selProfile; }
			set { SetValue(ref _selProfile, value, () => SelectedProfile); }
		}
		public bool AllowNonBroadcast
		{
			get { return _allowNonBroadcast; }
			set { SetValue(ref _allowNonBroadcast, value, () => AllowNonBroadcast); }
		}
        public bool IsUserNtwkProfEnabled { get; private set; }
        public bool SSIDEnabled { get; private set; }
        public bool AllowPersonalNetworks
        {
            get { return _allowPersonalNetworks; }
            set { SetValue(ref _allowPersonalNetworks, value, () => AllowPersonalNetworks); }
        }

        public bool AllowAdhocNetworks
        {
            get { return _allowAdhocNetworks; }
            set { SetValue(ref _allowAdhocNetworks, value, () => AllowAdhocNetworks); }
        }
        public NetworkProfileMode WindowMode
		{
			get { return _windowMode; }
			set { SetValue(ref _windowMode, value, () => WindowMode); }
		}
		#endregion 
		
		#region Inherited members

		/// <summary>
		/// The form is valid only when both the base checks and the selected profile's own
		/// validation pass.
		/// </summary>
		public override bool IsValidForm
		{
			//Validate selected profile
			get { return base.IsValidForm && _selProfile.IsValidForm; }
		}
		protected override void CleanUp ()
		{
		}

		#endregion

		#region Commands

		void InitCommands ()
		{
			SaveCommand = new RelayCommand(o => OnSaveCommand());
			CancelCommand = new RelayCommand(o => OnCancelCommand());
		}

		public RelayCommand SaveCommand { get; private set; }
		public RelayCommand CancelCommand { get; private set; }
		/// <summary>
		/// Result is set only on a valid save; an invalid form keeps the dialog open with an error
		/// status.
		/// </summary>
		void OnSaveCommand ()
		{
			//Set result as ok if the form is valid
			if (IsValidForm)
			{
				FormStatus = EnumFormStatus.CLEAR_MESSAGE;
				Result = true;
				CloseCommand.Execute(null);
			}
			else
			{
				FormStatus = EnumFormStatus.INVALID_INPUT;
			}			
		}

		/// <summary>
		/// Closes without setting Result, so the caller sees false and discards the edits.
		/// </summary>
		void OnCancelCommand()
		{
			FormStatus = EnumFormStatus.CLEAR_MESSAGE;
			CloseCommand.Execute(null);
		}

		#endregion
	}
}
