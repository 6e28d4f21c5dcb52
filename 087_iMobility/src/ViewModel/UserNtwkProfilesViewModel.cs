/*
 * Manages user network profiles and the rules that link Wi-Fi network names to them. It serves
 * both as the view model of the main list window and, through its private constructors, as the
 * view model of the modal edit and advanced proxy dialogs. The public constructor loads profiles,
 * rules, personal networks and auto-connect settings from the network SDK on the SDK dispatcher,
 * then passes the lists to FinishInit on the view model's own dispatcher. Add, Modify and View
 * open the edit dialog with a new or cloned profile, which a child instance of this class shares
 * by reference. That child's Save sends the profile to the SDK and sets Result, which the parent
 * reads to update its list. UserNtwkProfileBroker converts between the SDK's C-prefixed types and
 * the model types throughout.
 */
using iMobility.Brokers;
using iMobility.Model;
using iMobility.View;
using sydeTix;
using sydeTix.ClientDefinitions;
using sydeTix.ClientUtilitySDK;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    internal class UserNtwkProfilesViewModel : BaseWindowViewModel
    {
        //NP - Network Profile
        public const string NP_NETWORK_NAME_ALREADY_DEFINED    = "NP_NETWORK_NAME_ALREADY_DEFINED";
        /// <summary>
        /// Error keys that ValidateSelectedNetworkName assigns to Error when the network name
        /// entered for a new rule is blank or matches an existing rule.
        /// </summary>
        public const string NP_NETWORK_NAME_EMPTY              = "NP_NETWORK_NAME_EMPTY";
        private readonly IAppLog _log = new AppLog(String.Empty, true);
        private UserNtwkProfile _selectedNetSettingProfile;
        private string _selectedNetworkName;
        private ObservableCollection<UserNtwkProfile> _networkSettingProfiles = new ObservableCollection<Model.UserNtwkProfile>();
        private ObservableCollection<NtwkProfRule> _networkProfileRules      = new ObservableCollection<Model.NtwkProfRule>();
        private NtwkProfRule                        _selectedNetworkProfileRule = new NtwkProfRule();

        /// <summary>
        /// Fixed set of two choices exposed through ProxyStates for the proxy selector.
        /// </summary>
        private readonly List<EnumProxyState> _proxyState = new List<EnumProxyState>() { EnumProxyState.UseProxy, EnumProxyState.NoProxy };
        private UserNtwkProfileBroker _broker             = new UserNtwkProfileBroker();
        private INetworkProvider      _netSDK             = new NetworkProvider();
        private IClientUtilityMgr     _clientUtils        = new ClientUtilityMgr(); //To fetch list of printers.
        /// <summary>
        /// Filled only by Init, so it stays null in dialog instances; ShowEditUserNtwkProfileWindow
        /// copies its AllowEditWiFiSetting into each dialog.
        /// </summary>
        private CAutoConnectSettings  _autoConnectSettings;

        public UserNtwkProfilesViewModel()
        {
            // The status stays INITIALIZING until FinishInit runs, and most commands check
            // IsInitialized before they are enabled.
            FormStatus = EnumFormStatus.INITIALIZING;
            InitCommands();
            // The SDK calls in Init run on the SDK dispatcher rather than the UI thread;
            // collection updates happen later in FinishInit.
            App.SdkDispatcher.BeginInvoke(Init);            
        }

        /// <summary>
        /// Dialog instance for editing one profile: the profile is shared by reference, so edits
        /// made in the dialog land directly on the object the caller passed in.
        /// </summary>
        private UserNtwkProfilesViewModel(UserNtwkProfile selectedProfile)
        {
            SelectedNetworkSettingProfile = selectedProfile;
            InitCommands();
            LoadPrinterList();
            // Only the rules whose ProfileName equals the edited profile's name are shown in the
            // dialog.
            _networkProfileRules = new ObservableCollection<NtwkProfRule>(LoadNetworkProfRules().FindAll(o => o.ProfileName == selectedProfile.Name));
        }

        private UserNtwkProfilesViewModel(NtwkProfRule selectedNtwkProfileRule)
        {
            SelectedNetworkProfileRule = selectedNtwkProfileRule;
            InitCommands();
        }

        #region Instance Properties

        public UserNtwkProfile SelectedNetworkSettingProfile
        {
            get { return _selectedNetSettingProfile; }
            set { SetValue(ref _selectedNetSettingProfile, value, "SelectedNetworkSettingProfile"); }
        }

        public NtwkProfRule SelectedNetworkProfileRule
        {
            get { return _selectedNetworkProfileRule; }
            set { SetValue(ref _selectedNetworkProfileRule, value, "SelectedNetworkProfileRule"); }
        }

        public string SelectedNetworkName
        {
            get { return _selectedNetworkName; }
            set { SetValue(ref _selectedNetworkName, value, "SelectedNetworkName"); }
        }

        public EnumFormMode FormMode
        {
            get;
            private set;
        }

        public bool Result { get; set; }

        public Window ParentWindow { get; set; }
        private static Window EditNtwkProfilesWindows { get; set; }
        #endregion

        #region Instance Collections

        public IList<UserNtwkProfile> NetworkSettingProfiles
        {
            get { return _networkSettingProfiles; }
        }

        public IList<NtwkProfRule> NetworkProfileRules
        {
            get { return _networkProfileRules; }
        }

        public List<string> PersonalNetworkList
        {
            get; 
            set;
        }

        public List<PrinterInfo> PrinterList
        {
            get;
            private set;
        }

        public List<EnumProxyState> ProxyStates
        {
            get
            {
                return _proxyState;
            }
        }

        public bool DisableAutoConnectEnabled
        {
            get;
            private set;
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Runs on the SDK dispatcher. PersonalNetworkList keeps its previous value if the SDK
        /// returns a null list.
        /// </summary>
        private void Init()
        {            
            var netSettingProfiles        = LoadNetworkSettingProfiles();
            var ntwkProfileRules          = LoadNetworkProfRules();            

            List<string> personalNetworks = new List<string>();
            _netSDK.GetProfiles(out personalNetworks);
            if (personalNetworks != null)
            {
                PersonalNetworkList = personalNetworks;                
            }
            _autoConnectSettings = _netSDK.GetAutoConnectSettings();
            // Hands the loaded lists back to the view model's dispatcher, because the observable
            // collections are bound to the UI and must be changed there.
            Dispatcher.BeginInvoke(FinishInit, netSettingProfiles, ntwkProfileRules);
        }

        private void InitValidation()
        {
            SetPropertyValidator(ValidateSelectedNetworkName, "SelectedNetworkName");
        }

        private void LoadPrinterList()
        {
            // Replaces PrinterList with a fresh conversion of the installed printers, then rebinds
            // the profile's printer to the matching instance from that list.
            List<CPrinterInfo> printerList;
            _clientUtils.GetInstalledPrinters(out printerList);

            if (printerList != null)
            {
                PrinterList = new List<PrinterInfo>();
                foreach (var printer in printerList)
                {
                    PrinterList.Add(_broker.Convert(printer));
                }
                if (_selectedNetSettingProfile != null && _selectedNetSettingProfile.PrinterSetting.PrinterInfo != null)
                {
                    // Matches by Path string. If no installed printer has that path, Find returns
                    // null and the profile's PrinterInfo is cleared.
                    var printerInfo = PrinterList.Find(o => String.Compare(o.Path, _selectedNetSettingProfile.PrinterSetting.PrinterInfo.Path) == 0);
                    _selectedNetSettingProfile.PrinterSetting.PrinterInfo = printerInfo;
                }
            }
        }

        private void FinishInit(List<UserNtwkProfile> netSettingProfiles, List<NtwkProfRule> ntwkProfileRules)
        {
            // Calls the base FinishInit first, then refills the collections in place so existing
            // bindings keep the same collection objects.
            FinishInit();

            NetworkSettingProfiles.Clear();
            netSettingProfiles.ForEach(o => NetworkSettingProfiles.Add(o));
            // With no profiles the selection is null; Modify and View are then disabled, as they
            // clone the selected profile.
            SelectedNetworkSettingProfile = netSettingProfiles.Count > 0 ? netSettingProfiles[0] : null;

            NetworkProfileRules.Clear();
            ntwkProfileRules.ForEach(o => NetworkProfileRules.Add(o));
        }

        private List<NtwkProfRule> LoadNetworkProfRules()
        {
            var userNtwkProfRules = new List<NtwkProfRule>();
            List<CNtwkProfRule> ntwkProfRules;

            _netSDK.GetUserNtwkProfRules(out ntwkProfRules);
            // A null or empty result from the SDK yields an empty list rather than null.
            if (ntwkProfRules != null && ntwkProfRules.Count > 0)
            {
                ntwkProfRules.ForEach(o => userNtwkProfRules.Add(_broker.Convert(o)));
            }
            return userNtwkProfRules;
        }

        private List<UserNtwkProfile> LoadNetworkSettingProfiles()
        {
            var netSettingProfiles       = new List<UserNtwkProfile>();
            List<string> ntwkSettingNames;            
            // The SDK returns only names, so each profile is fetched one at a time by name.
            _netSDK.GetUserNtwkProfNames(out ntwkSettingNames);

            if (ntwkSettingNames != null)
            {
                var networkSettingProfile = new CUserNtwkProf();
                foreach (var profileName in ntwkSettingNames)
                {
                    EnumErrorCode errorCode = _netSDK.GetUserNtwkProf(profileName, out networkSettingProfile);
                    // Profiles whose fetch fails are skipped silently, so the result can hold
                    // fewer entries than there are names.
                    if (EnumErrorCode.ERROR_SUCCESS == errorCode)
                    {
                        netSettingProfiles.Add(_broker.Convert(networkSettingProfile));
                    }
                }
            }
            
            return netSettingProfiles;
        }
        /// <summary>
        /// Registered only for the duration of OnAddNtwkProfileRuleCommand. It reports an empty
        /// name first; otherwise it reports a name already used as the Criteria.Name of a loaded
        /// rule.
        /// </summary>
        private string ValidateSelectedNetworkName(string propertyName)
        {
            if (string.IsNullOrEmpty(SelectedNetworkName))
            {
                Error = NP_NETWORK_NAME_EMPTY;
            }
            else if (_networkProfileRules.FirstOrDefault(o => o.Criteria.Name == SelectedNetworkName) != null)
            {
                Error = NP_NETWORK_NAME_ALREADY_DEFINED;
            }


            return Error;
        }
        #endregion  

        #region Commands

        private void InitCommands()
        {
            // Every command except Cancel and CloseAdvancedProxySetting waits for IsInitialized,
            // so those two can always close a dialog.
            AddCommand                     = new RelayCommand(o => OnAddCommand(), o => IsInitialized);
            // Modify and View also need a selection, because both clone
            // SelectedNetworkSettingProfile.
            ModifyCommand                  = new RelayCommand(o => OnModifyCommand(), o => IsInitialized && SelectedNetworkSettingProfile != null);
            DeleteCommand                  = new RelayCommand(o => OnDeleteCommand(), o => IsInitialized);
            SaveCommand                    = new RelayCommand(o => OnSaveCommand(), o => IsInitialized);
            CancelCommand                  = new RelayCommand(o => OnCancelCommand());
            ViewCommand                    = new RelayCommand(o => OnViewCommand(), o => IsInitialized && SelectedNetworkSettingProfile != null);
            AddNtwkProfileRuleCommand      = new RelayCommand(o => OnAddNtwkProfileRuleCommand(), o => IsInitialized);
            DeleteNtwkProfileRuleCommand   = new RelayCommand(o => OnDeleteNtwkProfileRuleCommand(), o => IsInitialized);
            ShowMoreProxyOptionsCommand    = new RelayCommand(o => OnShowMoreProxyOptionsCommand(), o => IsInitialized);
            CloseAdvancedProxySettingCommand = new RelayCommand(o => OnCloseAdvancedProxySettingCommand()); 
        }

        public RelayCommand AddCommand                      { get; private set; }
        public RelayCommand ModifyCommand                   { get; private set; }
        public RelayCommand DeleteCommand                   { get; private set; }
        public RelayCommand SaveCommand                     { get; private set; }
        public RelayCommand CancelCommand                   { get; private set; }
        public RelayCommand ViewCommand                     { get; private set; }
        public RelayCommand ShowMoreProxyOptionsCommand     { get; private set; }
        public RelayCommand AddNtwkProfileRuleCommand       { get; private set; }
        public RelayCommand DeleteNtwkProfileRuleCommand    { get; private set; }
        public RelayCommand CloseAdvancedProxySettingCommand{ get; private set; }

        private void OnAddCommand()
        {
            var profile = new UserNtwkProfile();
            // The profile is added to the list only when the dialog reports Result true, which its
            // Save command sets.
            if (ShowEditUserNtwkProfileWindow(profile, EnumFormMode.Add))
            {
                NetworkSettingProfiles.Add(profile);
                SelectedNetworkSettingProfile = profile; 
                _log.Info("New profile added: Name: {0}", profile.Name);
            }
        }

        private void OnModifyCommand()
        {
            // create a "clone" and show it instead
            var profile = (UserNtwkProfile)SelectedNetworkSettingProfile.Clone();
            // The index is taken before the dialog opens, while the original object is still in
            // the list. The clone lets Cancel leave the original untouched.
            var  index = NetworkSettingProfiles.IndexOf(SelectedNetworkSettingProfile);
            if (ShowEditUserNtwkProfileWindow(profile, EnumFormMode.Modify))
            {
                // The list slot gets the edited clone, and the selection moves to it, since the
                // replaced object is no longer in the list.
                NetworkSettingProfiles[index] = profile;    
                _log.Info("Profile modified: Name: {0}", profile.Name);
                SelectedNetworkSettingProfile = profile;
            }
        }

        private void OnViewCommand()
        {
            var profile = (UserNtwkProfile)SelectedNetworkSettingProfile.Clone();
            var index = NetworkSettingProfiles.IndexOf(SelectedNetworkSettingProfile);
            // The dialog opens in View mode and its result is ignored. Save has no View case, so
            // nothing is sent to the SDK.
            ShowEditUserNtwkProfileWindow(profile, EnumFormMode.View);
        }

        private void OnDeleteCommand()
        {
            // The SDK delete runs through AsyncPerformOperation, and the list removal is then
            // marshalled back to the UI dispatcher.
            AsyncPerformOperation(DeleteUserNetworkProfile);
        }

        private void DeleteUserNetworkProfile()
        {
            // Uses the profile name as the SDK key. The list entry is removed only when the SDK
            // reports ERROR_SUCCESS.
            var ec = _netSDK.DeleteUserNtwkProf(SelectedNetworkSettingProfile.Name);
            if (EnumErrorCode.ERROR_SUCCESS == ec)
            {
                _log.Info("Removed profile: {0}", SelectedNetworkSettingProfile.Name);
                App.UiDispatcher.Invoke(() => NetworkSettingProfiles.Remove(SelectedNetworkSettingProfile));
            }            
        }

        private void OnSaveCommand()
        {
            // Runs in the dialog instance. Validation covers the profile, printer and proxy
            // settings, as combined in IsValidForm.
            if (IsValidForm)
            {
                FormStatus = EnumFormStatus.CLEAR_MESSAGE;
                // Result is set and the dialog closes before the asynchronous SDK add or modify
                // has finished, so the caller updates its list without waiting for the SDK
                // outcome.
                Result = true;
                switch (FormMode)
                {
                    case EnumFormMode.Add:
                        AsyncPerformOperation(() => _netSDK.AddUserNtwkProf(_broker.Convert(_selectedNetSettingProfile)));
                        break;
                    case EnumFormMode.Modify:
                        AsyncPerformOperation(() => _netSDK.ModifyUserNtwkProf(_selectedNetSettingProfile.Name, _broker.Convert(_selectedNetSettingProfile)));
                        break;
                }

                CloseCommand.Execute(null);
            }
            else
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;
            }
        }

        private void OnCancelCommand()
        {
            Result = false;
            CloseCommand.Execute(null);
        }

        private void OnShowMoreProxyOptionsCommand()
        {
            // With one server for all protocols, the shared server is copied into HttpServer so
            // the advanced window opens showing the current value.
            if (SelectedNetworkSettingProfile.ProxySetting.UseSameServerForAllProtocols)
            {
                SelectedNetworkSettingProfile.ProxySetting.ProtocolSpecificServers.HttpServer = SelectedNetworkSettingProfile.ProxySetting.Server;
            }
            ShowEditAdvancedProxySettingsWindow(SelectedNetworkSettingProfile, FormMode);
            
        }

        private void OnCloseAdvancedProxySettingCommand()
        {
            // The advanced window stays open until the protocol-specific servers validate. On
            // close, HttpServer is copied back into Server to keep the two in step.
            if (SelectedNetworkSettingProfile.ProxySetting.ProtocolSpecificServers.IsValidForm)
            {
                if (SelectedNetworkSettingProfile.ProxySetting.UseSameServerForAllProtocols)
                {
                    SelectedNetworkSettingProfile.ProxySetting.Server = SelectedNetworkSettingProfile.ProxySetting.ProtocolSpecificServers.HttpServer;
                }
                CloseCommand.Execute(null);
            }
        }

        private void OnAddNtwkProfileRuleCommand()
        {
            // The name validator is attached only for this action and removed at the end, so
            // SelectedNetworkName does not block other validations such as Save.
            InitValidation();

            if (IsValidForm)
            {
                var rule = new NtwkProfRule();
                rule.ProfileName            = SelectedNetworkSettingProfile.Name;
                rule.Criteria.Media         = EnumMediaType.WiFi;
                // Example: with the profile "Office" selected and the name "CorpWiFi" entered, the
                // rule is ProfileName "Office", Media WiFi, NetworkName "CorpWiFi".
                rule.Criteria.NetworkName   = SelectedNetworkName;    //User Input	

                // The list gets a clone while the original is converted and sent to the SDK, so
                // the displayed object and the object sent are separate instances.
                NetworkProfileRules.Add((NtwkProfRule)rule.Clone());
                AsyncPerformOperation(() => _netSDK.SetNtwkProfRule(_broker.Convert(rule)));
                _log.Info("New rule {0} added for network:{1}", rule.ProfileName, rule.Criteria.NetworkName);
            }


            RemovePropertyValidator(new string[] { "SelectedNetworkName" });
        }

        private void OnDeleteNtwkProfileRuleCommand()
        {
            // The rule is captured in a local so the asynchronous SDK call uses it even if the
            // selection changes. The list entry is removed immediately, without waiting for the
            // SDK result.
            var rule = SelectedNetworkProfileRule;
            _log.Info("Deleting rule {0} added for network:{1}", rule.ProfileName, rule.Criteria.NetworkName);
            AsyncPerformOperation(() => _netSDK.DeleteNtwkProfRule(_broker.Convert(rule)));
            _networkProfileRules.Remove(rule);
        }

        protected override void CleanUp()
        {
        }

        /// <summary>
        /// Returns false without showing anything for a null profile; otherwise it blocks in
        /// ShowDialog and returns the Result that the dialog's Save or Cancel set.
        /// </summary>
        private bool ShowEditUserNtwkProfileWindow(UserNtwkProfile profile, EnumFormMode mode)
        {
            if (profile == null ) 
            { 
                return false; 
            }
            profile.ValidationMode = EnumPropertyValidationMode.PropertyChanged;
            // DisableAutoConnectEnabled defaults to true and is overridden below only when
            // auto-connect settings were loaded.
            var viewModel = new UserNtwkProfilesViewModel(profile)
                {
                    ValidationMode = EnumPropertyValidationMode.PropertyChanged,
                    FormMode = mode,
                    DisableAutoConnectEnabled = true,
                    PersonalNetworkList = PersonalNetworkList
                };
            if (_autoConnectSettings != null)
            {
                viewModel.DisableAutoConnectEnabled = _autoConnectSettings.AllowEditWiFiSetting;
            }
            if(mode == EnumFormMode.Add)
            {
                // Only in Add mode does the new profile receive the names already in the list, so
                // it can check that its own name is unique.
                profile.NamesInUse = new HashSet<string>(NetworkSettingProfiles.Select(o => o.Name));
            }
            var window    = new EditUserNtwkProfilesWindow(viewModel);
            viewModel.AddWindowToClose(window, true);
            window.DataContext = viewModel;
            window.Owner = ParentWindow;

            // Stored statically so ShowEditAdvancedProxySettingsWindow, which runs in the dialog's
            // own instance, can make this window its owner.
            EditNtwkProfilesWindows = window;
            window.ShowDialog();

            // Validation on the child instance is switched off once the dialog closes.
            viewModel.ValidationMode = EnumPropertyValidationMode.None;
            return viewModel.Result;
        }

        private bool ShowEditAdvancedProxySettingsWindow(UserNtwkProfile profile, EnumFormMode mode)
        {
            if (profile == null)
            {
                return false;
            }
            profile.ValidationMode = EnumPropertyValidationMode.PropertyChanged;
            // The advanced window edits the same profile object as the edit dialog, so its changes
            // apply without any copy-back.
            var viewModel = new UserNtwkProfilesViewModel(profile)
            {
                ValidationMode = EnumPropertyValidationMode.PropertyChanged
            };
            var window = new EditAdvancedProxySettings(viewModel);
            viewModel.AddWindowToClose(window, true);
            window.DataContext = viewModel;

            window.Owner = EditNtwkProfilesWindows;
            window.ShowDialog();
            viewModel.ValidationMode = EnumPropertyValidationMode.None;
            return viewModel.Result;
        }
        #endregion

        /// <summary>
        /// Assumes a selected profile exists, since its form, printer and proxy validity are read
        /// without a null check.
        /// </summary>
        public override bool IsValidForm
        {
            get
            {
                return base.IsValidForm &&                        //Network Name
                       _selectedNetSettingProfile.IsValidForm &&   //Profile Name
                       _selectedNetSettingProfile.PrinterSetting.IsValidForm &&   //printer
                       _selectedNetSettingProfile.ProxySetting.IsValidForm;       //proxy
            }
        }

        /// <summary>
        /// Chosen by the caller of ShowEditUserNtwkProfileWindow; only Add and Modify lead to an
        /// SDK write in OnSaveCommand.
        /// </summary>
        public enum EnumFormMode
        {
            Add = 0,
            Modify = 1,
            View = 2
        }
    }
}
