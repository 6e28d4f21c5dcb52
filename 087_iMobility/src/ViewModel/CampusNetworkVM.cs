/*
 * Backs a dialog for editing one campus network profile. The constructor fixes the SSID and
 * non-broadcast options and loads the security modes once. Save closes the window with Result set
 * to true only when both the base form and SelectedProfile validate; otherwise it shows an
 * invalid-input status and the window stays open. Cancel clears the message and closes without
 * touching Result. Adding a connection method goes through Parent's edit window, so Parent and
 * ConnectionMethods must be assigned before that command runs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using sydeTix.ClientDefinitions;
using sydeTix.ClientUtilitySDK;
using sydeTix.ConnectivitySDK;
using sydeTix.NetworkSDK;
using iMobility.Model;
using iMobility.Util;
using iMobility.Brokers;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    class CampusNetworkVM : BaseWindowViewModel
    {
        private readonly INetworkProvider _networkSDK = new NetworkProvider();
        private readonly IConnectivityManager _connSDK = new ConnectivityManager();
        private readonly IClientUtilityMgr _clientUtil = new ClientUtilityMgr();

        private bool _allowNonBroadcast;
        private CampusNetworkProfile _selProfile = new CampusNetworkProfile();

        public CampusNetworkVM(bool ssidEnabled)
        {
            Init(ssidEnabled);
            InitCommands();
        }

        private void Init(bool ssidEnabled)
        {
            // Goes through the property setter, so a change notification is raised; the value is
            // the negation of Utils.IsOSXPOrLower().
            AllowNonBroadcast = !Utils.IsOSXPOrLower();
            SSIDEnabled = ssidEnabled;
            SecurityModes = _networkSDK.GetCampusSecurityModes();
        }

        #region Properties

        /// <summary>
        /// Only a successful Save sets this to true, and nothing in this class resets it.
        /// </summary>
        public bool Result { get; set; }

        public CampusNetworksVM Parent { get; set; }

        public ReadOnlyCollection<string> SecurityModes { get; private set; }

        public CampusNetworkProfile SelectedProfile
        {
            get { return _selProfile; }
            set { SetValue(ref _selProfile, value, "SelectedProfile"); }
        }

        public ObservableCollection<CampusConMethod> ConnectionMethods { get; set; }

        public bool AllowNonBroadcast
        {
            get { return _allowNonBroadcast; }
            set { SetValue(ref _allowNonBroadcast, value, "AllowNonBroadcast"); }
        }

        public bool SSIDEnabled { get; private set; }

        #endregion

        /// <summary>
        /// Both checks must pass, so an invalid profile blocks Save even when the base checks
        /// succeed.
        /// </summary>
        public override bool IsValidForm
        {
            get
            {
                return base.IsValidForm &&
                    _selProfile.IsValidForm;
            }
        }

        protected override void CleanUp()
        {
        }

        #region Commands
        private void InitCommands()
        {
            SaveCommand = new RelayCommand(param => OnSaveCommand());
            CancelCommand = new RelayCommand(param => OnCancelCommand());
            AddConnectionMethodCommand = new RelayCommand(param => OnAddConnectionMethodCommand());
        }

        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        public RelayCommand AddConnectionMethodCommand { get; private set; }
        public RelayCommand ExportCampusConfigDataCommand { get; private set; }

        private void OnSaveCommand()
        {
            if (IsValidForm)
            {
                FormStatus = EnumFormStatus.CLEAR_MESSAGE;

                // Result is set before CloseCommand runs, so it already reads true by the time the
                // window closes.
                Result = true;
                CloseCommand.Execute(null);
            }
            else
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;
            }
        }

        private void OnCancelCommand()
        {
            FormStatus = EnumFormStatus.CLEAR_MESSAGE;

            CloseCommand.Execute(null);
        }

        private void OnAddConnectionMethodCommand()
        {
            CampusConMethod m = new CampusConMethod();
            m.AllowEdit = SelectedProfile.AllowEdit;
            // Copies the names of the listed methods into a new set. Later changes to
            // ConnectionMethods do not reach this set. Duplicate names collapse into one entry.
            m.NamesInUse = new HashSet<string>(ConnectionMethods.Select(o => o.Name));

            // The new method is kept only when the edit window returns true. It is then registered
            // with Parent, placed at the head of the list and made the profile's method. Any other
            // result discards it.
            if (Parent.ShowEditConnectionMethodWindow(m, true))
            {
                Parent.AddConnectionMethod(m);
                // Index 0 puts the newest method first in the list.
                ConnectionMethods.Insert(0, m);
                SelectedProfile.ConnectionMethod = m;
            }
        }
        #endregion
    }
}
