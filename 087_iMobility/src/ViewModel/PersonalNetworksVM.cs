/*
 * Keeps the list of personal Wi-Fi network profiles for a settings window and turns its add,
 * modify and delete commands into network SDK calls. The constructor wires the commands and queues
 * Init on the SDK dispatcher, which reads permissions, WEP key indexes, security modes and the
 * profile list before queuing FinishInit back on the view-model dispatcher. Add and modify open a
 * modal edit window backed by PersonalNetworkVM and act only when its Result is true. Every add,
 * update or delete also sets or removes the network's profile rule, inside the same
 * AsyncPerformOperation call as the profile change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using iMobility.Brokers;
using iMobility.Model;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.ClientDefinitions;
using iMobility.View;
using sydeTix.ConnectivitySDK;
using sydeTix.NetworkSDK;
using System.Windows;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    class PersonalNetworksVM : BaseWindowViewModel
    {
        //Member variables
        readonly INetworkProvider _networkSDK = new NetworkProvider();
        readonly IConnectivityManager _connSDK = new ConnectivityManager();
        readonly NetworkBroker _netBroker = new NetworkBroker();
        readonly IAppLog _log = new AppLog("", true);

        ObservableCollection<NetworkProfile> _networkProfiles;
        ReadOnlyCollection<int> _keyIndex;
        ReadOnlyCollection<string> _securityModes;
        /// <summary>
        /// Filled in Init; OnAddCommand and OnModifyCommand copy it into a HashSet, so they rely on
        /// Init having run, since constructing a HashSet from null throws.
        /// </summary>
        public ReadOnlyCollection<string> _adhocNetworkSecurityModes;
        NetworkProfile _selProfile;
        bool _allowPersonalNetworks;
        bool _allowAdhocNetworks;
        bool _isNetworkProfilesEnabled;

        public System.Windows.Window ParentWindow { get; set; }

        /// <summary>
        /// Initializes a new instance of the PersonalNetworksVM class.
        /// </summary>
        public PersonalNetworksVM()
        {
            FormStatus = EnumFormStatus.INITIALIZING;
            InitCommands();
            // Init runs later on the SDK dispatcher, so the collections and permission flags stay
            // unset until it finishes.
            App.SdkDispatcher.BeginInvoke(new Action(Init));
        }

        #region Member functions

        void Init ()
        {
            //Initialize key index list
            _keyIndex = _networkSDK.GetWEPKeyIndexList();

            //Initialize security modes
            _securityModes = _networkSDK.GetNetworkSecurityModes();

            //Check whether user is allowed to add/modify/delete profiles
            _allowPersonalNetworks = _connSDK.AllowPersonalWiFiNetworks();

            // Check whether user is allowed to create adhoc network for sharing mobile broadband connection
            _allowAdhocNetworks = _connSDK.AllowAdhocWiFiNetworks();

            //Init profile list
            _networkProfiles = GetProfiles();

            //Initialize Adhoc Security Modes
            _adhocNetworkSecurityModes = _networkSDK.GetAdhocNetworkSecurityModes();

            // Selection is set only in FinishInit, after every field above has been loaded.
            BaseViewModel.Dispatcher.BeginInvoke(new Action(FinishInit));            
        }

        protected override void FinishInit()
        {
            base.FinishInit();
            // Picks the first listed profile, or null when the list is empty so that no profile is
            // selected.
            SelectedProfile = _networkProfiles.Count > 0 ? _networkProfiles[0] : null;
        }

        //Network properties
        public ObservableCollection<NetworkProfile> NetworkProfiles
        {
            get { return _networkProfiles; }
            set { SetValue(ref _networkProfiles, value, () => NetworkProfiles); }
        }
        public NetworkProfile SelectedProfile
        {
            get { return _selProfile; }
            set { SetValue(ref _selProfile, value, () => SelectedProfile); }
        }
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

        public bool IsNetworkProfilesEnabled
        {
            get { return _isNetworkProfilesEnabled; }
            set { SetValue(ref _isNetworkProfilesEnabled, value, () => IsNetworkProfilesEnabled); }
        }
        /// <summary>
        /// Queues the SDK add and the rule update together, so the rule is written only after the
        /// profile add call in the same operation.
        /// </summary>
        void AddProfile (NetworkProfile profile)
        {
            //Add profile    
            _log.Info("Adding network profile: {0}", profile);

            AsyncPerformOperation(() => 
            {
                _networkSDK.AddProfile(_netBroker.Convert(profile));
                SetNetworkProfileRule(profile);
            });
        }
        /// <summary>
        /// When a profile is applied, a WiFi rule maps the SSID to that profile name; when none is
        /// applied and user profiles are enabled, any existing rule for the SSID is removed.
        /// Failures are only logged, not raised.
        /// </summary>
        void SetNetworkProfileRule(NetworkProfile profile)
        {
            if (profile.HasNetworkProfileApplied)
            {
                var ntwkRule = new CNtwkProfRule(profile.SSID, EnumMediaType.WiFi, profile.AppliedNetworkProfileName);
                var errorCode = _networkSDK.SetNtwkProfRule(ntwkRule);
                if (errorCode == EnumErrorCode.ERROR_SUCCESS)
                {
                    _log.Info("NetworkProfRule:{0} set successfully to network:{1}", profile.AppliedNetworkProfileName, profile.Name);
                }
                else
                {
                    _log.Info("Failed to set NetworkProfRule:{0} to network:{1},with error:{2}", profile.AppliedNetworkProfileName, profile.Name, errorCode);
                }
            }
            else if(IsNetworkProfilesEnabled)
            {
                DeleteNetworkProfRule(profile.SSID);
            }
        }

        /// <summary>
        /// Same order as AddProfile: modify the profile, then set or clear its rule.
        /// </summary>
        void UpdateProfile (NetworkProfile profile)
        {
            //Update profile            
            _log.Info("Updating network profile: {0}", profile);
            AsyncPerformOperation(() => 
            {
                _networkSDK.ModifyProfile(_netBroker.Convert(profile));
                SetNetworkProfileRule(profile);
            });
        }

        /// <summary>
        /// The rule is removed by profile name, which equals the SSID for profiles created by
        /// OnAddCommand because it copies SSID into Name.
        /// </summary>
        void DeleteProfile (string profileName)
        {        
            //Delete profile
            _log.Info("Deleting network profile: {0}", profileName);
            AsyncPerformOperation(() => 
            {
                _networkSDK.DeleteProfile(profileName);
                DeleteNetworkProfRule(profileName);
            });
        }

        void DeleteNetworkProfRule(string networkName)
        {
            // A rule for deletion is identified by network name and media type, so the profile
            // name is left empty.
            var ntwkRule = new CNtwkProfRule(networkName, EnumMediaType.WiFi, string.Empty);
            var errorCode = _networkSDK.DeleteNtwkProfRule(ntwkRule);
            if (errorCode == EnumErrorCode.ERROR_SUCCESS)
            {
                _log.Info("NetProfRule for network:{0} deleted successfully", networkName);
            }
            else
            {
                _log.Info("Failed to delete NetProfRule for network:{0},with error:{1}", networkName, errorCode);
            }
        }

        /// <summary>
        /// Must run after the permission flags are read, since it copies AllowPersonalNetworks into
        /// every profile's AllowEdit and filters on AllowAdhocNetworks.
        /// </summary>
        ObservableCollection<NetworkProfile> GetProfiles ()
        {
            //Get profile list
            var allowEdit = AllowPersonalNetworks;
            // Set through the field before the loop because IsNetworkProfilesEnabled decides below
            // whether rules are looked up.
            _isNetworkProfilesEnabled = _networkSDK.IsUserNtwkProfsEnabled();
            List<string> profiles;
            if (_networkSDK.GetProfiles(out profiles) && profiles != null)
            {
                _log.Info("Network Profiles found - Count {0}", profiles.Count);
            }
            else
            {
                _log.Info("No network profiles found");
                // A failed call or null list falls back to an empty list, so the window opens with
                // no profiles instead of failing.
                profiles = new List<string>();
            }

            //Create observable collection for network profiles
            var profileList = new ObservableCollection<NetworkProfile>();
            if (profileList != null)
            {
                CNetworkProfile profileInfo = null;
                NetworkProfile networkProfile = null;
                foreach (var name in profiles)
                {
                    profileInfo = null;
                    profileInfo = _networkSDK.GetProfile(name);
                    // Names for which the SDK returns no details are skipped.
                    if (profileInfo != null)
                    {
                        networkProfile = _netBroker.Convert(profileInfo);
                        if (IsNetworkProfilesEnabled)
                        {
                            AttachNetworkProfileRule(networkProfile);
                        }

                        // Allow Adhoc Networks to be added in list if Create Adhoc Networks is allowed from server
                        // Allow Personal Networks to be added in list if Personal Networks are not deleted
                        if (networkProfile == null || AllowAdhocNetworks == true || networkProfile.AdhocNetwork == false)
                        {
                            if (networkProfile != null)
                            {
                                networkProfile.AllowEdit = allowEdit;
                                profileList.Add(networkProfile);
                            }
                        }
                    }
                }
            }
            return profileList;
        }

        /// <summary>
        /// Marks the profile only when the lookup succeeds and returns a non-empty name; otherwise
        /// HasNetworkProfileApplied and AppliedNetworkProfileName keep their converted values.
        /// </summary>
        private void AttachNetworkProfileRule(NetworkProfile profile)
        {
            string appliedNetworkProfile;
            if ((EnumErrorCode.ERROR_SUCCESS == _networkSDK.GetNtwkProfForNetwork(profile.SSID, EnumMediaType.WiFi, out appliedNetworkProfile) && !string.IsNullOrEmpty(appliedNetworkProfile)))
            {
                profile.HasNetworkProfileApplied = true;
                profile.AppliedNetworkProfileName = appliedNetworkProfile;
            }
        }

        protected override void CleanUp()
        {
        }

        #region Commands

        void InitCommands ()
        {
            AddCommand = new RelayCommand((param) => OnAddCommand());
            DeleteCommand = new RelayCommand((param) => OnDeleteCommand());
            ModifyCommand = new RelayCommand((param) => OnModifyCommand());
        }

        public RelayCommand AddCommand { get; private set; }
        public RelayCommand DeleteCommand { get; private set; }
        public RelayCommand ModifyCommand { get; private set; }

        void OnAddCommand ()
        {
            // A new profile starts with no security and carries the SSIDs already listed and the
            // allowed adhoc security modes for the edit window to use.
            var profile = new NetworkProfile
            {
                SecurityMode = "None",
                AllowEdit = AllowPersonalNetworks,
                NamesInUse = new HashSet<string>(NetworkProfiles.Select(o => o.SSID)),
                AdhocNetworkSecModes = new HashSet<string>(_adhocNetworkSecurityModes)
            };
                          

            //Init scenario
            if (ShowEditPersonalNetworkWindow(profile, true))
            {
                profile.Name = profile.SSID;
                AddProfile(profile);
                // The new profile is shown at the top and selected at once, while the SDK add runs
                // asynchronously.
                NetworkProfiles.Insert(0, profile);
                SelectedProfile = profile;
            }
        }

        /// <summary>
        /// Blocks in ShowDialog until the edit window closes; the returned Result is true only if
        /// its save command ran with a valid form, and stays false on cancel or close.
        /// </summary>
        internal bool ShowEditPersonalNetworkWindow(NetworkProfile profile, bool ssidEnabled, NetworkProfileMode windowMode = NetworkProfileMode.EditNetworkProfileMode)
        {
            var editWindow = new EditPersonalNetworkWindow();
            var personalNetworkVM = new PersonalNetworkVM(ssidEnabled);
            var userKeyValue = profile.NetworkKey;
            // Validation covers all properties while the dialog is open and is set back to
            // property-changed validation afterwards.
            profile.ValidationMode = sydeTix.Presentation.ComponentModel.EnumPropertyValidationMode.All;

            editWindow.DataContext = personalNetworkVM;
            editWindow.Owner = ParentWindow;

            personalNetworkVM.SelectedProfile = profile;
            personalNetworkVM.WindowMode = windowMode;
            personalNetworkVM.AddWindowToClose(editWindow, true);

            // Only an existing profile that already holds a key, opened in edit mode, is flagged
            // as having a placeholder key.
            editWindow.HasDummyNetworkKey = !string.IsNullOrEmpty(userKeyValue) && windowMode == NetworkProfileMode.EditNetworkProfileMode;
            editWindow.ShowDialog();

            profile.ValidationMode = sydeTix.Presentation.ComponentModel.EnumPropertyValidationMode.PropertyChanged;
            return personalNetworkVM.Result;
        }

        void OnDeleteCommand ()
        {
            var profile = SelectedProfile;
            if (profile != null)
            {
                // The profile leaves the list before the SDK delete is queued, and is deleted by
                // its Name.
                NetworkProfiles.Remove(profile);
                DeleteProfile(profile.Name);
            }
        }

        void OnModifyCommand ()
        {
            if (SelectedProfile == null)
                return;

            //Clone selected profile
            var info = (NetworkProfile)SelectedProfile.Clone();

            //Initialize adhoc security modes in clone
            info.AdhocNetworkSecModes = new HashSet<string>(_adhocNetworkSecurityModes);

            //Show window for modify network

            if (ShowEditPersonalNetworkWindow(info, false))
            {
                SelectedProfile.CopyFrom(info);
                UpdateProfile(info);
            }
        }

        #endregion

        #endregion
    }
}
