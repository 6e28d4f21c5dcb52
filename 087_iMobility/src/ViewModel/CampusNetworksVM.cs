/*
 * View model for the campus networks window, which lists campus network profiles and connection
 * methods from the network SDK and adds, edits, converts, deletes and exports them. The
 * constructor builds the commands and then queues Init on the SDK dispatcher. Init loads the
 * permission level, the supported auth protocols, the connection methods and the profiles, in that
 * order, and then queues FinishInit on the UI dispatcher to select the first item of each list.
 * Each command edits a copy in a modal dialog. If the user accepts, it sends the change to the SDK
 * through AsyncPerformOperation and updates the local collections. Profiles share connection
 * method objects, and the code keeps a reference count on each of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using iMobility.Brokers;
using iMobility.Model;
using iMobility.View;
using sydeTix.ClientDefinitions;
using sydeTix.ConnectivitySDK;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using sydeTix.Presentation.ComponentModel;
using iMobility.Resources;
using Microsoft.Win32;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    internal class CampusNetworksVM : BaseWindowViewModel
    {
        /// <summary>
        /// SDK front ends and the broker that converts between SDK types (C-prefixed) and the model
        /// types bound to the UI.
        /// </summary>
        private readonly INetworkProvider _networkSDK = new NetworkProvider();
        private readonly IConnectivityManager _connSDK = new ConnectivityManager();
        private readonly NetworkBroker _netBroker = new NetworkBroker();
        private readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Backing lists bound to the window. Init fills them directly, so the property setters'
        /// change notifications are not raised then.
        /// </summary>
        private ObservableCollection<CampusNetworkProfile> _networkProfiles;
        private ObservableCollection<CampusConMethod> _connectionMethods;
        private CampusNetworkProfile _selProfile;
        private CampusConMethod _selConnectionMethod;
        /// <summary>
        /// Bit flags read by HasPermissions. Init assigns the field directly, so the setter's
        /// notifications for CanView, CanEdit and CanExport are not raised there.
        /// </summary>
        private EnumCampusNetworksPermissionLevel _campusNetworksPermissionLevel;
        /// <summary>
        /// Set by each accepted edit command and cleared by CommitChanges.
        /// </summary>
        private bool _isDirty;

        public CampusNetworksVM()
        {
            // Commands are created before the SDK work is queued, so bindings find them as soon as
            // the window binds to this instance.
            FormStatus = EnumFormStatus.INITIALIZING;
            InitCommands();
            App.SdkDispatcher.BeginInvoke(new Action(Init));
        }

        private void Init()
        {
            // The order matters. CanEdit, read by both loaders, needs the permission level.
            // GetConnectionMethods matches against AuthProtocols. GetProfiles matches against the
            // already loaded connection methods.
            _campusNetworksPermissionLevel = _connSDK.GetCampusNetworksPermissionLevel();
            AuthProtocols = GetSupportedCampusAuthProtocols();
            _connectionMethods = GetConnectionMethods();
            _networkProfiles = GetProfiles();

            // Set up event handlers after the lists are initialized
            if (_networkProfiles != null)
                _networkProfiles.CollectionChanged += (sender, e) => OnPropertyChanged("CanExport");

            if (_connectionMethods != null)
                _connectionMethods.CollectionChanged += (sennder, e) => OnPropertyChanged("CanExport");

            // Selection is set on the UI dispatcher after the lists exist. Both loaders return an
            // empty collection rather than null.
            BaseViewModel.Dispatcher.BeginInvoke(new Action(FinishInit));
        }

        protected override void FinishInit()
        {
            base.FinishInit();
            // Picks the first entry, or clears the selection when the list is empty.
            SelectedConnectionMethod = _connectionMethods.Count > 0 ? _connectionMethods[0] : null;
            SelectedProfile = _networkProfiles.Count > 0 ? _networkProfiles[0] : null;
        }

        public Window ParentWindow { get; set; }

        public ObservableCollection<CampusNetworkProfile> NetworkProfiles
        {
            get { return _networkProfiles; }
            set { SetValue(ref _networkProfiles, value, "NetworkProfiles"); }
        }

        public ObservableCollection<CampusConMethod> ConnectionMethods
        {
            get { return _connectionMethods; }
            set { SetValue(ref _connectionMethods, value, "ConnectionMethods"); }
        }

        public CampusNetworkProfile SelectedProfile
        {
            get { return _selProfile; }
            set { SetValue(ref _selProfile, value, "SelectedProfile"); }
        }

        public CampusConMethod SelectedConnectionMethod
        {
            get { return _selConnectionMethod; }
            set { SetValue(ref _selConnectionMethod, value, "SelectedConnectionMethod"); }
        }

        public List<CampusAuthProtocol> AuthProtocols { get; private set; }

        public EnumCampusNetworksPermissionLevel CampusNetworksPermissionLevel
        {
            get { return _campusNetworksPermissionLevel; }
            // Changing the level re-raises all three permission-derived properties.
            set { SetValue(ref _campusNetworksPermissionLevel, value, "CampusNetworksPermissionLevel", "CanView", "CanEdit", "CanExport"); }
        }

        public bool CanView
        {
            get { return HasPermissions(EnumCampusNetworksPermissionCode.View); }
        }

        public bool CanEdit
        {
            get { return HasPermissions(EnumCampusNetworksPermissionCode.Edit); }
        }

        public bool CanExport
        {
            // Export requires both the permission bit and at least one non-external profile.
            get { return HasPermissions(EnumCampusNetworksPermissionCode.Export) && HasExportables; }
        }

        private bool HasExportables
        {
            // True when at least one profile is not external. External profiles alone do not
            // enable export.
            get { return NetworkProfiles != null && NetworkProfiles.FirstOrDefault(o => !o.IsExternalProfile) != null; }
        }

        public void CommitChanges()
        {
            if (IsInitialized && _isDirty)
            {
                _isDirty = false;
            }
        }

        private bool HasPermissions(EnumCampusNetworksPermissionCode codes)
        {
            // All requested bits must be present. For example, a level of 0b0101 with codes 0b0100
            // gives 0b0100, which equals the codes, so it returns true. Codes 0b0110 gives 0b0100,
            // which does not equal the codes, so it returns false.
            return ((int)CampusNetworksPermissionLevel & (int)codes) == (int)codes;
        }

        private void AddProfile(CampusNetworkProfile profile)
        {
            _log.Info("Adding campus network profile: {0}", profile);
            // The SDK receives the broker-converted copy, not the bound model object.
            AsyncPerformOperation(() => _networkSDK.AddCampusProfile(_netBroker.Convert(profile)));
        }

        internal void AddConnectionMethod(CampusConMethod conMethod)
        {
            _log.Info("Adding connection method: {0}", conMethod);
            AsyncPerformOperation(() => _networkSDK.AddCampusConnectionMethod(_netBroker.Convert(conMethod)));
        }

        private void UpdateProfile(CampusNetworkProfile profile)
        {
            _log.Info("Updating campus network profile: {0}", profile);
            AsyncPerformOperation(() => _networkSDK.ModifyCampusProfile(_netBroker.Convert(profile)));
        }

        private void ConvertToCampusProfile(ref CampusNetworkProfile profile, out CampusConMethod conMethod)
        {
            // Works on SDK-side copies. cProfile is passed by ref and cConMethod is assigned by
            // the SDK call inside the lambda. Both are converted back to model types once
            // AsyncPerformOperation returns. A null cConMethod is what the caller treats as a
            // failed conversion.
            var cProfile = _netBroker.Convert(profile);
            CCampusConMethod cConMethod = null;
            AsyncPerformOperation(() => _networkSDK.ConvertToOmCampusNetwork(ref cProfile, out cConMethod));
            conMethod = _netBroker.Convert(cConMethod);
            profile = _netBroker.Convert(cProfile);
        }

        private void UpdateConnectionMethod(string oldConMethodName, CampusConMethod conMethod)
        {
            _log.Info("Updating connection method: {0}", conMethod);
            // The old name is passed separately because the edited method may carry a new name.
            AsyncPerformOperation(() => _networkSDK.ModifyCampusConnectionMethod(oldConMethodName, _netBroker.Convert(conMethod)));
        }

        private void DeleteProfile(CampusNetworkProfile profile)
        {
            _log.Info("Deleting OM campus network profile: {0}", profile.Name);
            AsyncPerformOperation(() => _networkSDK.DeleteCampusProfile(_netBroker.Convert(profile)));
        }

        private void DeleteConnectionMethod(string connectionMethodName)
        {
            _log.Info("Deleting connection method: {0}", connectionMethodName);
            AsyncPerformOperation(() => _networkSDK.DeleteCampusConnectionMethod(connectionMethodName));
        }

        private bool ExportCampusConfigData(string exportLocation)
        {
            _log.Info("Exporing campus config data to location: {0}", exportLocation);
            // Returns the result of AsyncPerformOperation, which the export command uses to pick
            // its success or failure message.
            return AsyncPerformOperation(() => _networkSDK.ExportCampusConfigData(exportLocation));
        }

        /// <summary>
        /// Reads the SDK profile list, converts each entry, and links it to the shared
        /// CampusConMethod instance from ConnectionMethods, so reference counts live on one object
        /// per method. Any exception is logged, and the profiles collected so far are returned.
        /// </summary>
        private ObservableCollection<CampusNetworkProfile> GetProfiles()
        {
            // Captured once so every profile in this load gets the same AllowEdit value.
            var canEdit = CanEdit;
            var networkProfileList = new List<CCampusNetworkProfile>();
            var networks = new ObservableCollection<CampusNetworkProfile>();
            try
            {
                // The list is passed by ref. If the call fails, the empty list created above is
                // iterated, unless the SDK leaves it null, in which case the catch below logs the
                // exception.
                if (_networkSDK.GetCampusProfileList(ref networkProfileList) && networkProfileList != null)                     
                    _log.Info("Network Profiles found - Count {0}", networkProfileList.Count);
                else
                    _log.Info("No network profiles found");

                foreach (var networkProfile in networkProfileList)
                {
                    var network = _netBroker.Convert(networkProfile);
                    if (network != null)
                    {
                        var foundConMethod = false;
                        if (network.ConnectionMethod != null)
                        {
                            foreach (var conMethod in ConnectionMethods)
                            {
                                // Names match ordinally and case-sensitively. On a match, the
                                // broker's own copy is replaced by the shared instance.
                                if (conMethod.Name.Equals(network.ConnectionMethod.Name, StringComparison.Ordinal))
                                {
                                    network.ConnectionMethod = conMethod;
                                    foundConMethod = true;
                                    break;
                                }
                            }
                        }

                        // If the profile is external -- don't log it if the con method is not found
                        if (foundConMethod || network.IsExternalProfile)
                        {
                            // Only a non-null method is counted. For example, two profiles
                            // pointing at method A leave A.RefCount at 2 after loading.
                            if (network.ConnectionMethod != null)
                            {
                                // Do not report back to client SDK...just increment the reference count.
                                network.ConnectionMethod.RefCount += 1;
                            }

                            network.AllowEdit = canEdit;
                            networks.Add(network);
                        }
                        else
                        {
                            _log.Error("CampusConMethod {0} was not found in the list of ConnectionMethods",
                                       network.ConnectionMethod == null ? "null" : network.ConnectionMethod.Name);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            return networks;
        }

        /// <summary>
        /// Builds the connection method list from the SDK's names, fetching and converting each
        /// method. It gives each one a private copy of the matching supported auth protocol.
        /// </summary>
        private ObservableCollection<CampusConMethod> GetConnectionMethods()
        {
            // Captured once, like in GetProfiles, so every method in this load gets the same
            // AllowEdit value.
            var canEdit = CanEdit;
            
            List<string> conMethods;
            // Failure or a null list both fall back to an empty list, so the loop below always has
            // something to iterate.
            if (_networkSDK.GetCampusConnectionMethods(out conMethods) && conMethods != null)            
                _log.Info("Campus Connection Methods found - Count {0}", conMethods.Count);            
            else
            {
                _log.Info("No Campus Connection Methods found");
                conMethods = new List<string>();
            }

            var connectionMethods = new ObservableCollection<CampusConMethod>();

            foreach (var conMethodName in conMethods)
            {
                var cConMethod = _networkSDK.GetCampusConnectionMethod(conMethodName);
                var conMethod = _netBroker.Convert(cConMethod);

                if (conMethod != null)
                {
                    // The protocol is matched by name, ignoring case. A method whose protocol is
                    // not supported is asserted on and left out of the list.
                    var savedProtocol = AuthProtocols.Find(o => o.Name.Equals(conMethod.AuthProtocol.Name, StringComparison.OrdinalIgnoreCase));

                    if (savedProtocol == null)
                    {
                        Logic.Assert(savedProtocol != null, "AuthProtocol {0} was not found in the list of supported AuthProtocols", conMethod.AuthProtocol.Name);
                        continue;
                    }

                    // A clone, so identity replacements made later in the edit dialog do not touch
                    // the shared AuthProtocols entries.
                    conMethod.AuthProtocol = (CampusAuthProtocol)savedProtocol.Clone();

                    if (conMethod.OuterTunnelIdentity != null)
                    {
                        // The tunnel identity lookups only assert. They use case-sensitive name
                        // equality and do not replace the method's identity objects.
                        var identity = conMethod.AuthProtocol.OuterTunnelIdentities.Find(o => o.Name.Equals(conMethod.OuterTunnelIdentity.Name));
                        Logic.Assert(identity != null, "OuterTunnelIdentity {0} was not found in the list of supported AuthProtocol {1}'s OuterTunnelIdentities",
                            conMethod.OuterTunnelIdentity.Name, conMethod.AuthProtocol.Name);
                    }

                    if (conMethod.InnerTunnelIdentity != null)
                    {
                        var identity = conMethod.AuthProtocol.InnerTunnelIdentities.Find(o => o.Name.Equals(conMethod.InnerTunnelIdentity.Name));
                        Logic.Assert(identity != null, "InnerTunnelIdentity {0} was not found in the list of supported AuthProtocol {1}'s InnerTunnelIdentities",
                            conMethod.InnerTunnelIdentity.Name, conMethod.AuthProtocol.Name);
                    }

                    conMethod.AllowEdit = canEdit;
                    connectionMethods.Add(conMethod);
                }
            }

            return connectionMethods;
        }

        private List<CampusAuthProtocol> GetSupportedCampusAuthProtocols()
        {
            // Each SDK protocol is converted and logged. An empty or null result gives an empty
            // list.
            var cAuthProtocols = _networkSDK.GetSupportedCampusAuthProtocolList();
            var authProtocols = new List<CampusAuthProtocol>();

            if (cAuthProtocols != null && cAuthProtocols.Count > 0)
            {
                foreach (var cAuthProtocol in cAuthProtocols)
                {
                    authProtocols.Add(_netBroker.Convert(cAuthProtocol));
                    _log.Info("Supported Authentication protocol: {0}", cAuthProtocol.Name);
                }
            }
            else
                _log.Info("No Supported Authentication protocols found");

            return authProtocols;
        }

        protected override void CleanUp()
        {
        }

        private void InitCommands()
        {
            AddProfileCommand = new RelayCommand(param => OnAddProfileCommand());
            DeleteProfileCommand = new RelayCommand(param => OnDeleteProfileCommand());
            ModifyProfileCommand = new RelayCommand(param => OnModifyProfileCommand());
            ConvertProfileCommand = new RelayCommand(param => OnConvertProfileCommand());

            AddConnectionMethodCommand = new RelayCommand(param => OnAddConnectionMethodCommand());
            DeleteConnectionMethodCommand = new RelayCommand(param => OnDeleteConnectionMethodCommand());
            ModifyConnectionMethodCommand = new RelayCommand(param => OnModifyConnectionMethodCommand());

            ExportCampusConfigDataCommand = new RelayCommand(param => OnExportCampusConfigDataCommand());
        }

        public RelayCommand AddProfileCommand { get; private set; }

        public RelayCommand DeleteProfileCommand { get; private set; }

        public RelayCommand ModifyProfileCommand { get; private set; }

        public RelayCommand ConvertProfileCommand { get; private set; }

        public RelayCommand AddConnectionMethodCommand { get; private set; }

        public RelayCommand DeleteConnectionMethodCommand { get; private set; }

        public RelayCommand ModifyConnectionMethodCommand { get; private set; }

        public RelayCommand ExportCampusConfigDataCommand { get; private set; }


        /// <summary>
        /// Runs the modal profile editor on the given profile and returns the dialog's Result. The
        /// dialog receives this instance's ConnectionMethods collection itself, so the profile can
        /// be assigned one of the shared method objects. ParentWindow must be set before the call
        /// for the dialog to have an owner.
        /// </summary>
        internal bool ShowEditCampusNetworkWindow(CampusNetworkProfile profile, bool ssidEnabled)
        {
            var window = new EditCampusNetworkWindow();
            var vm = new CampusNetworkVM(ssidEnabled);
            profile.ValidationMode = EnumPropertyValidationMode.PropertyChanged;
            vm.Parent = this;
            vm.SelectedProfile = profile;
            vm.ConnectionMethods = ConnectionMethods;
            vm.AddWindowToClose(window);
            window.DataContext = vm;
            window.Owner = ParentWindow;
            window.ShowDialog();
            profile.ValidationMode = EnumPropertyValidationMode.PropertyChanged;

            return vm.Result;
        }

        private void OnAddProfileCommand()
        {
            // NamesInUse holds the SSIDs of existing profiles, because a new profile's Name is
            // taken from its SSID.
            var profile = new CampusNetworkProfile
                {
                    AllowEdit = CanEdit,
                    NamesInUse = new HashSet<string>(NetworkProfiles.Select(o => o.SSID))
                };

            if (ShowEditCampusNetworkWindow(profile, true))
            {
                _isDirty = true;
                // The profile name is copied from the SSID before it is sent to the SDK.
                profile.Name = profile.SSID;
                AddProfile(profile);
                // Inserting at the top makes the new profile the first row. The CollectionChanged
                // handler then refreshes CanExport.
                NetworkProfiles.Insert(0, profile);
                SelectedProfile = profile;
                // Counts the new profile's reference on the method chosen in the dialog.
                SelectedProfile.ConnectionMethod.RefCount += 1;
            }
        }

        private void OnDeleteProfileCommand()
        {
            if (SelectedProfile != null)
            {
                _isDirty = true;
                // Do not report back to client SDK...just decrement the reference count.
                // b/c reporting back to the client SDK would erase the 802.1X OM profile
                // effectively resulting in deleting the network connection method
                if (SelectedProfile.ConnectionMethod != null) 
                    SelectedProfile.ConnectionMethod.RefCount -= 1;
                // The SDK delete and the list removal both use SelectedProfile, so the removal
                // must come after the delete call.
                DeleteProfile(SelectedProfile);
                NetworkProfiles.Remove(SelectedProfile);
            }
        }

        /// <summary>
        /// Converts a copy of the selected profile. SelectedProfile is changed only after the
        /// conversion returns a connection method and the user accepts it in the method editor.
        /// </summary>
        private void OnConvertProfileCommand()
        {
            ValidationMode = EnumPropertyValidationMode.PropertyChanged;

            var profile = SelectedProfile.Clone() as CampusNetworkProfile;
            CampusConMethod conMethod;
            ConvertToCampusProfile(ref profile, out conMethod);
            if (conMethod != null)
            {
                // A converted method is new, so its name must differ from every existing method
                // name.
                conMethod.NamesInUse = new HashSet<string>(ConnectionMethods.Select(o => o.Name));
                if (ShowEditConnectionMethodWindow(conMethod, true))
                {
                    _isDirty = true;
                    // The new method is submitted before the profile that refers to it. The
                    // profile is then re-added with the converted data.
                    AddConnectionMethod(conMethod);
                    SelectedProfile.CopyFrom(profile);
                    // The profile takes the accepted method object, which is also inserted into
                    // ConnectionMethods, so the reference count stays on the shared instance.
                    SelectedProfile.ConnectionMethod = conMethod;
                    // Do not report back to client SDK...just increment the reference count.
                    // b/c reporting back to the client SDK would erase the 802.1X OM profile
                    // effectively resulting in deleting the network connection method
                    SelectedProfile.ConnectionMethod.RefCount += 1;

                    SelectedProfile.ConnectionMethod.AllowEdit = CanEdit;
                    AddProfile(SelectedProfile);
                    ConnectionMethods.Insert(0, conMethod);
                    SelectedConnectionMethod = SelectedProfile.ConnectionMethod;
                }
            }
            else
            {
                MessageBoxToast.Show(StringTable.Get(SRID.OCR_WinProfileConversionFailed, "Campus network profile conversion failed."), StringTable.Get(SRID.OCR_CampusNetworks, "Campus Networks"));
            }
        }

        private void OnModifyProfileCommand()
        {
            // The dialog edits a clone. SelectedProfile is updated only if the user accepts. The
            // SSID field is disabled (ssidEnabled false).
            var profile = (CampusNetworkProfile)SelectedProfile.Clone();

            if (ShowEditCampusNetworkWindow(profile, false))
            {
                _isDirty = true;
                // Do not report back to client SDK...just adjust the reference counts.
                // b/c reporting back to the client SDK would erase the 802.1X OM profile
                // effectively resulting in deleting the network connection method
                if (SelectedProfile.ConnectionMethod != null)
                    SelectedProfile.ConnectionMethod.RefCount -= 1; 
                SelectedProfile.CopyFrom(profile);
                if (SelectedProfile.ConnectionMethod != null)
                    SelectedProfile.ConnectionMethod.RefCount += 1;
                UpdateProfile(profile);

                // When credentials come from an account, the main window's 802.1X network with the
                // same SSID gets the new account name.
                if (profile.ConnectionMethod != null && profile.ConnectionMethod.CredentialSource.Equals("Account", StringComparison.Ordinal))
                {
                    var network = MainWindowViewModel.Instance.FindNetwork(o => o.Is8021x && o.NetworkName.Equals(profile.SSID));
                    if (network != null)
                    {
                        network.Account = profile.ConnectionMethod.AccountName;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the modal connection method editor and returns the dialog's Result. The dialog gets
        /// two cloned lists of all supported protocols. In the first list, the entry with the
        /// method's protocol name is swapped for the method's own protocol object, so the editor
        /// shows the saved values.
        /// </summary>
        internal bool ShowEditConnectionMethodWindow(CampusConMethod conMethod, bool nameEnabled)
        {
            var window = new EditConnectionMethodWindow();
            var vm = new ConnectionMethodVM(nameEnabled);

            conMethod.ValidationMode = EnumPropertyValidationMode.PropertyChanged;
            // Passes the dialog's trusted CA list and its certificate counts to the method before
            // the editor is shown.
            conMethod.SetCerts(vm.TrustedCAList, vm.LocalUserCertificates.Count, vm.SmartCardUserCertificates.Count, vm.MachineCertificates.Count);
            vm.SelectedConnectionMethod = conMethod;
            vm.AuthProtocols = new List<CampusAuthProtocol>();
            AuthProtocols.ForEach(o => vm.AuthProtocols.Add((CampusAuthProtocol)o.Clone()));
            vm.DefinedAuthProtocols = new List<CampusAuthProtocol>();
            AuthProtocols.ForEach(o => vm.DefinedAuthProtocols.Add((CampusAuthProtocol)o.Clone()));

            var protocol = vm.SelectedConnectionMethod.AuthProtocol;

            if (protocol != null)
            {
                //copy over the authprotocol fields with the values from the CC
                // set the index into the combo to -> 1) indicate which profile is selected 2) to force the combo boxes to update with the same values
                var index = vm.AuthProtocols.FindIndex(o => o.Name.Equals(protocol.Name, StringComparison.OrdinalIgnoreCase));
                Logic.Assert(index >= 0, "CampusAuthProtocol '{0}' not found in list of protocols", protocol.Name);
                if (index >= 0)
                    vm.AuthProtocols[index] = protocol;

                var outerIdentity = vm.SelectedConnectionMethod.OuterTunnelIdentity;
                if (outerIdentity != null)
                {
                    // Within the method's protocol, the identity with the same name (ignoring
                    // case) is replaced by the method's current identity object.
                    index = protocol.OuterTunnelIdentities.FindIndex(o => o.Name.Equals(outerIdentity.Name, StringComparison.OrdinalIgnoreCase));
                    Logic.Assert(index >= 0, "OuterTunnelIdentity '{0}' not found in list of outer tunnel identities", outerIdentity.Name);
                    if (index >= 0)
                        protocol.OuterTunnelIdentities[index] = outerIdentity;
                }

                var innerIdentity = vm.SelectedConnectionMethod.InnerTunnelIdentity;
                if (innerIdentity != null)
                {
                    // Same replacement for the inner tunnel identity.
                    index = protocol.InnerTunnelIdentities.FindIndex(o => o.Name.Equals(innerIdentity.Name, StringComparison.OrdinalIgnoreCase));
                    Logic.Assert(index >= 0, "InnerTunnelIdentity '{0}' not found in list of inner tunnel identities", innerIdentity.Name);
                    if (index >= 0)
                        protocol.InnerTunnelIdentities[index] = innerIdentity;
                }
            }

            vm.AddWindowToClose(window);
            window.DataContext = vm;
            window.Owner = ParentWindow;
            window.ShowDialog();
            conMethod.ValidationMode = EnumPropertyValidationMode.PropertyChanged;

            return vm.Result;
        }

        private void OnAddConnectionMethodCommand()
        {
            var conMethod = new CampusConMethod
                {
                    AllowEdit = CanEdit,
                    NamesInUse = new HashSet<string>(ConnectionMethods.Select(o => o.Name))
                };

            if (ShowEditConnectionMethodWindow(conMethod, true))
            {
                _isDirty = true;
                AddConnectionMethod(conMethod);
                // Inserted at the top and selected, so it is shown right after creation.
                ConnectionMethods.Insert(0, conMethod);
                SelectedConnectionMethod = conMethod;
            }
        }

        private void OnDeleteConnectionMethodCommand()
        {
            if (SelectedConnectionMethod != null)
            {
                // The SDK is told by name before the object is removed from the bound list.
                DeleteConnectionMethod(SelectedConnectionMethod.Name);
                ConnectionMethods.Remove(SelectedConnectionMethod);
                _isDirty = true;
            }
        }

        private void OnModifyConnectionMethodCommand()
        {
            // Edits a clone. NamesInUse leaves out the selected method, so keeping its current
            // name passes validation.
            var conMethod = (CampusConMethod)SelectedConnectionMethod.Clone();
            conMethod.NamesInUse = new HashSet<string>(ConnectionMethods.Where(o => o != SelectedConnectionMethod).Select(o => o.Name));
            // The original name is kept, because the SDK identifies the method being modified by
            // it even after a rename.
            var oldConMethodName = conMethod.Name;
            // Renaming is allowed only when no profile references the method.
            if (ShowEditConnectionMethodWindow(conMethod, !SelectedConnectionMethod.IsReferenced))
            {
                _isDirty = true;
                // Copying into the existing object keeps every profile that holds it up to date
                // without reassigning anything.
                SelectedConnectionMethod.CopyFrom(conMethod);
                UpdateConnectionMethod(oldConMethodName, conMethod);
                // For a referenced, account-based method, each profile using this exact instance
                // has its matching 802.1X network (by SSID) updated to the new account name.
                if (SelectedConnectionMethod.IsReferenced && conMethod.CredentialSource.Equals("Account", StringComparison.Ordinal))
                {
                    var mainModel = MainWindowViewModel.Instance;
                    foreach (var profile in NetworkProfiles)
                    {
                        if (profile.ConnectionMethod == SelectedConnectionMethod)
                        {
                            var network = mainModel.FindNetwork(o => o.Is8021x && o.NetworkName.Equals(profile.SSID));
                            if (network != null)
                            {
                                network.Account = conMethod.AccountName;
                            }
                        }
                    }
                }
            }
        }

        private void OnExportCampusConfigDataCommand()
        {
            try
            {
                // The dialog is limited to XML files. ShowDialog returns a nullable bool, so only
                // an explicit true continues.
                var dlg = new SaveFileDialog {Filter = "XML|*.xml"};
                if (dlg.ShowDialog() == true)
                {
                    var fileName = dlg.FileName;
                    if (ExportCampusConfigData(fileName))
                        MessageBoxToast.Show(StringTable.Get(SRID.OCR_ExportSucceeded, "Export operation succeeded"), StringTable.Get(SRID.OCR_CampusNetworks, "Campus Networks"));
                    else
                        MessageBoxToast.Show(StringTable.Get(SRID.OCR_ExportFailed, "Export operation failed"), StringTable.Get(SRID.OCR_CampusNetworks, "Campus Networks"));
                }
            }
            catch (Exception e)
            {
                // Exceptions from the dialog or the export are logged, and no message is shown to
                // the user.
                _log.Error(e);
            }
        }
    }
}
