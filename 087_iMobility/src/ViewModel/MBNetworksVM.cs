/*
 * Shows and edits the mobile broadband network settings of the active data device, and runs
 * network scans and APN file import and export. Device calls go through SdkCache on the MB
 * dispatcher. Their results are handed back to the UI dispatcher, which sets the bound properties.
 * Device, SIM and parent-window events restart a short timer, and its tick re-reads the device
 * into a "clean" SavableFields copy. That copy then becomes the "dirty" working copy that the
 * bindings edit. DoCommitChanges writes a setting to the device only when the dirty copy differs
 * from the clean copy and from the last value read or written, then marks the working copy clean
 * again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using iMobility.Brokers;
using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using iMobility.View;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.Presentation;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Threading;
using Microsoft.Win32;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel {

    /// <summary>
    /// Mobile Broadband Networks ViewModel UI Logic
    /// </summary>
    public class MBNetworksVM : BaseWindowViewModel {

        #region Constants

        /// <summary>
        /// SearchError is set to this constant or to SEARCH_EMPTY after a scan, and back to null
        /// when a new search starts or the device is re-read.
        /// </summary>
        public const string SEARCH_ERROR = "SEARCH_ERROR";
        public const string SEARCH_EMPTY = "SEARCH_EMPTY";

        #endregion

        /// <summary>
        /// Holds the variable defining the Singleton instance for this class.
        /// </summary>
        /// <value>The instance.</value>
        public static MBNetworksVM Instance { get; private set; }

        #region Local Private Variables

        /// <summary>
        /// Shared by every method here, on both the UI and the MB threads.
        /// </summary>
        private readonly IAppLog _log = new AppLog("`MB:", logWithCallerInfo:true);
        /// <summary>
        /// Not read by any method of this class.
        /// </summary>
        private readonly DeviceBroker _deviceBroker = new DeviceBroker();

        /// <summary>
        /// Owner for the edit dialog; the setter moves the Closed handler from the old window to
        /// the new one.
        /// </summary>
        private Window _parentWindow;
        /// <summary>
        /// Replaced on each device re-read; null when SdkCache reports no active mobile data
        /// adapter.
        /// </summary>
        private CMobileBroadbandDeviceInfo _activeMBDevice = null;
        /// <summary>
        /// The two permission flags are only readable through IsModifyProfileAllowed, which needs
        /// both to be true.
        /// </summary>
        private bool _isDeviceModifyProfileAllowed;
        private bool _isUserModifyProfileAllowed;

        /// <summary>
        /// Search results selection: _selProfile is the row the user highlights, _prefProfile the
        /// network chosen as preferred.
        /// </summary>
        private MBNetworkItem _selProfile;
        private MBNetworkItem _prefProfile;

        /// <summary>
        /// The working copy, edited through the bound properties; it is a struct, so assigning it
        /// copies all four fields.
        /// </summary>
        private SavableFields _dirtyFields;
        /// <summary>
        /// The last state read from the device, or the last state committed; DoCommitChanges
        /// compares it with _dirtyFields to decide whether any write is needed.
        /// </summary>
        private SavableFields _cleanFields;

        /// <summary>
        /// Only picks the kind of scan; it is passed to SearchForNetworks and is never written to
        /// the device.
        /// </summary>
        private EnumMBNetworkScanType _selectedNetworkScanType;

        private bool _isSearching;
        private bool _hasSearchResults;
        private string _searchError;

        // Internal timer used to throttle updates to network state
        private readonly DispatcherTimer _initDeviceTimer;

        /// <summary>
        /// Set only by InitSubscriptions and cleared by CleanUp, so the SdkCache subscriptions are
        /// made once until cleanup.
        /// </summary>
        private bool _hasSubscribed;

        /// <summary>
        /// The last values read from or written to the device. DoCommitChanges compares each
        /// setting against these to choose which SDK setters to call.
        /// </summary>
        private EnumMBNetworkScanMode _cacheSelectedNetworkScanMode;
        private EnumBearerType _cacheSelectedBearerType;
        private EnumBandType _cacheSelectedBandType;
        private string _cachePreferredNetworkNumber;

        /// <summary>
        /// One shared instance. The band list and the clean copy then hold the same AUTO object, so
        /// lookups and Equals match it.
        /// </summary>
        private readonly MBBandFrequency _autoBandType = new MBBandFrequency { BandType = EnumBandType.RADIOBAND_AUTO, BearerType = EnumBearerType.TYPE_AUTOMATIC };

        /// <summary>
        /// All SDK work is queued here; methods that must run on it check with VerifyAccess.
        /// </summary>
        private readonly DispatcherEx _mbDispatcher = App.MbDispatcher;

        #endregion Local Private Variables

        #region Constructor/Initialize Methods
        /// <summary>
        /// Building the singleton when the type is first used is the only way to get an instance,
        /// because the constructor is private.
        /// </summary>
        static MBNetworksVM() {
            Instance = new MBNetworksVM();
        }

        private MBNetworksVM() {
            this.NetworkProfiles = new ObservableCollection<MBNetworkItem>();
            this.FormStatus = EnumFormStatus.INITIALIZING;
            this.InitCommands();

            // Bound to the MB dispatcher, so OnInitDevice runs on that thread. It starts disabled
            // and fires only after a Start call; OnInitDevice stops it, so several Starts before
            // one tick give one re-read.
            this._initDeviceTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.1), DispatcherPriority.Background, this.OnInitDevice, _mbDispatcher) {
                IsEnabled = false
            };
        }

        private void InitCommands() {
            this.SearchCommand = new RelayCommand(this.OnSearchForNetworks);
            this.SelectProfileCommand = new RelayCommand(this.OnSelectNetwork);
            this.ModifyProfileCommand = new RelayCommand(this.OnModifyNetwork);
            this.ModifyCurrentCommand = new RelayCommand(this.OnModifyCurrent);
            this.ImportCommand = new RelayCommand(this.OnImportCommand);
            this.ExportCommand = new RelayCommand(this.OnExportCommand);
        }

        #endregion Constructor/Initialize Methods

        #region Public properties and commands

        /// <summary>
        /// Setting a new non-null window also starts a device re-read; setting null only detaches
        /// the Closed handler.
        /// </summary>
        public Window ParentWindow {
            get { return this._parentWindow; }
            set {
                // Assigning the same window again does nothing, so the handler is never attached
                // twice.
                if(!ReferenceEquals(this._parentWindow, value)) {
                    if(!ReferenceEquals(this._parentWindow, null))
                        this._parentWindow.Closed -= this.OnParentWindowClosed;

                    this._parentWindow = value;

                    if(!ReferenceEquals(this._parentWindow, null)) {
                        this._parentWindow.Closed += this.OnParentWindowClosed;
                        this._log.Info("MBNetworksVM.ParentWindow set, re-initializing MB properties");
                        this._initDeviceTimer.Start();
                    }
                }
            }
        }

        public MainWindowViewModel MainWindowVM { get { return MainWindowViewModel.Instance; } }

        public CMobileBroadbandDeviceInfo ActiveMobileDataDevice {
            get { return _activeMBDevice; }
            set { this.SetValue(ref _activeMBDevice, value, () => ActiveMobileDataDevice); }
        }

        /// <summary>
        /// Only changed on the UI dispatcher: cleared when a search starts or no device is present,
        /// filled by OnFoundSearchResults.
        /// </summary>
        public ObservableCollection<MBNetworkItem> NetworkProfiles { get; private set; }

        public bool IsSearching {
            get { return _isSearching; }
            private set { this.SetValue(ref _isSearching, value, () => IsSearching); }
        }

        public bool HasSearchResults {
            get { return _hasSearchResults; }
            private set { this.SetValue(ref _hasSearchResults, value, () => HasSearchResults); }
        }

        public RelayCommand SearchCommand { get; private set; }

        public RelayCommand SelectProfileCommand { get; private set; }

        public RelayCommand ModifyProfileCommand { get; private set; }

        public RelayCommand ModifyCurrentCommand { get; private set; }

        public RelayCommand ImportCommand { get; private set; }

        public RelayCommand ExportCommand { get; private set; }

        /// <summary>
        /// Both the device check (pin lock support) and the SdkCache user APN check must pass;
        /// ShowEditMBNetworkWindow opens the dialog read-only otherwise.
        /// </summary>
        public bool IsModifyProfileAllowed { get { return _isDeviceModifyProfileAllowed && _isUserModifyProfileAllowed; } }

        /// <summary>
        /// Write-only setters raise the change for IsModifyProfileAllowed, the single property the
        /// view can read.
        /// </summary>
        private bool IsDeviceModifyProfileAllowed { set { this.SetValue(ref _isDeviceModifyProfileAllowed, value, () => IsModifyProfileAllowed); } }

        private bool IsUserModifyProfileAllowed { set { this.SetValue(ref _isUserModifyProfileAllowed, value, () => IsModifyProfileAllowed); } }

        public MBNetworkItem SelectedProfile {
            get { return _selProfile; }
            set { this.SetValue(ref _selProfile, value, () => SelectedProfile); }
        }

        public MBNetworkItem PreferredProfile {
            get { return _prefProfile; }
            set { this.SetValue(ref _prefProfile, value, () => PreferredProfile); }
        }

        /// <summary>
        /// Bound straight to the working copy's field by ref, which works because _dirtyFields is a
        /// field and not a property.
        /// </summary>
        public string PreferredNetworkNumber {
            get { return _dirtyFields.PreferredNetworkNumber; }
            set { this.SetValue(ref _dirtyFields.PreferredNetworkNumber, value, () => PreferredNetworkNumber); }
        }

        public EnumMBReturnCodes NetworkSelectionCode { get; private set; }

        /// <summary>
        /// Also decides whether Manual is offered in NetworkScanModes and whether DoCommitChanges
        /// writes the scan mode at all.
        /// </summary>
        public bool IsNetworkSelectionEnabled { get { return NetworkSelectionCode == EnumMBReturnCodes.ERROR_SUCCESS; } }

        public IList<EnumMBNetworkScanMode> NetworkScanModes { get; private set; }

        /// <summary>
        /// Edits the working copy only; the device sees the value at the next commit.
        /// </summary>
        public EnumMBNetworkScanMode SelectedNetworkScanMode {
            get { return _dirtyFields.SelectedNetworkScanMode; }
            set { this.SetValue(ref _dirtyFields.SelectedNetworkScanMode, value, () => SelectedNetworkScanMode); }
        }

        public IList<EnumMBNetworkScanType> NetworkScanTypes { get; private set; }

        public EnumMBNetworkScanType SelectedNetworkScanType {
            get { return _selectedNetworkScanType; }
            set { this.SetValue(ref _selectedNetworkScanType, value, () => SelectedNetworkScanType); }
        }

        public EnumMBReturnCodes BearerTypeCode { get; private set; }

        public EnumMBReturnCodes BandTypeCode { get; private set; }

        public bool IsBearerTypeEnabled { get { return BearerTypeCode == EnumMBReturnCodes.ERROR_SUCCESS; } }

        public bool IsBandSelectionEnabled { get { return BandTypeCode == EnumMBReturnCodes.ERROR_SUCCESS; } }

        public IList<EnumBearerType> BearerTypes { get; private set; }

        public IList<MBBandFrequency> BandTypes { get; private set; }

        /// <summary>
        /// When the value changes, RefreshBandTypes queues a commit and a re-read of the band list.
        /// </summary>
        public EnumBearerType SelectedBearerType {
            get { return _dirtyFields.SelectedBearerType; }
            set {
                // SetValue returning true gates the refresh, so setting the same bearer type again
                // does no device work.
                if(this.SetValue(ref _dirtyFields.SelectedBearerType, value, () => SelectedBearerType)) {
                    this.RefreshBandTypes();
                }
            }
        }

        public MBBandFrequency SelectedBandType {
            get { return _dirtyFields.SelectedBandType; }
            set { this.SetValue(ref _dirtyFields.SelectedBandType, value, () => SelectedBandType); }
        }

        public string SearchError {
            get { return this._searchError; }
            private set { this.SetValue(ref _searchError, value, () => SearchError); }
        }

        #endregion Public properties and commands

        #region WPF Initialization Methods

        /// <summary>
        /// Safe to call repeatedly: subscriptions are queued only while none are recorded, and each
        /// call schedules a device re-read.
        /// </summary>
        public void Init() {
            if(!_hasSubscribed) {
                // Subscribing happens on the MB dispatcher, so the update callbacks are registered
                // from that thread.
                this._mbDispatcher.BeginInvoke(this.InitSubscriptions);
            }

            this._initDeviceTimer.Start();
        }

        private void InitSubscriptions() {
            // Checked again here because several Init calls may queue this method before the first
            // run sets the flag.
            if(!_hasSubscribed) {
                this._hasSubscribed = true;
                SdkCache.SubscribeDeviceUpdates(this.OnDeviceUpdate);
                SdkCache.SubscribeSIMStateUpdates(this.OnSIMStateUpdate);
            }
        }

        /// <summary>
        /// Clearing the flag lets a later Init subscribe again.
        /// </summary>
        protected override void CleanUp() {
            SdkCache.UnsubscribeDeviceUpdates(this.OnDeviceUpdate);
            SdkCache.UnsubscribeSIMStateUpdates(this.OnSIMStateUpdate);
            this._hasSubscribed = false;
        }

        /// <summary>
        /// Device and SIM events only restart the timer, so a burst of events leads to a single
        /// re-read.
        /// </summary>
        private void OnDeviceUpdate(CDeviceEventArg arg) {
            this._log.Info("{0} received, re-initializing MB properties", arg.AdapterChangeType);
            this._initDeviceTimer.Start();
        }

        private void OnSIMStateUpdate(CSIMEventArg arg) {
            this._log.Info("SIM {0} received, re-initializing MB properties", arg.SIMState);
            this._initDeviceTimer.Start();
        }

        /// <summary>
        /// Runs on the MB dispatcher as the timer's tick and re-reads every device setting.
        /// </summary>
        private void OnInitDevice(object sender, EventArgs e) {
            // Stopped first so the one-shot timer does not tick again until the next Start.
            this._initDeviceTimer.Stop();
            this._mbDispatcher.VerifyAccess();

            CMobileBroadbandDeviceInfo activeDevice;
            CMobileBroadbandDeviceInfo oldDevice = this._activeMBDevice;
            this.ActiveMobileDataDevice = SdkCache.Device.GetActiveMobileDataAdapter(out activeDevice) ? activeDevice : null;

            if(this.IsInitialized) {
                 // True when the device appeared, vanished or changed Id. Examples: old null and
                 // new Id 5 gives true; old Id 5 and new Id 5 gives false; old Id 5 and new null
                 // gives true. Only then does an initialized form go back to INITIALIZING.
                 if(!ReferenceEquals(oldDevice, null) ? ReferenceEquals(this._activeMBDevice, null) || oldDevice.Id != this._activeMBDevice.Id : !ReferenceEquals(this._activeMBDevice, null))
                    this.FormStatus = EnumFormStatus.INITIALIZING;
            }

            this.IsDeviceModifyProfileAllowed = !ReferenceEquals(this._activeMBDevice, null) && this._activeMBDevice.SupportsPinLock;
            this.IsUserModifyProfileAllowed = SdkCache.MobileData.IsUserApnEditAllowed();

            if(!ReferenceEquals(this._activeMBDevice, null)) {
                this._log.Info("ActiveMobileDataDevice: {0} ID={1} IMEI={2} SupportsPinLock={3} SIMStatus={4}", this._activeMBDevice.DeviceName, this._activeMBDevice.Id,
                                this._activeMBDevice.IMEI, this._activeMBDevice.SupportsPinLock, this._activeMBDevice.SIMStatus);
            }

            this._cleanFields = new SavableFields(); // Reset SavableFields struct used to track isDirty
            // The three Init methods fill _cleanFields through out parameters and the band lookup.
            // They must run after the reset and before OnInitDeviceComplete copies the struct.
            this.InitNetworkScan();
            this.InitBearerType();
            this.InitBandType();

            // Invoke blocks the MB thread until the UI side has copied the clean values, so no
            // commit on the MB thread can run in between.
            BaseViewModel.Dispatcher.Invoke(this.OnInitDeviceComplete);
        }

        private void OnInitDeviceComplete() {
            // The clean values become the working copy only here, before OnAllPropertiesChanged
            // runs. Because SavableFields is a struct, the assignment copies it, so later edits
            // through the bound properties change _dirtyFields alone, and DoCommitChanges can spot
            // them with Equals.
            this._dirtyFields = this._cleanFields;
            this.OnAllPropertiesChanged();

            // With no device, any search state is cleared and the scan type returns to
            // PreferredNetworks.
            if(ReferenceEquals(this._activeMBDevice, null)) {
                this.SearchError = null;
                this.IsSearching = false;
                this.HasSearchResults = false;
                this.PreferredProfile = null;
                this.SelectedProfile = null;
                this.NetworkProfiles.Clear();
                this.SelectedNetworkScanType = EnumMBNetworkScanType.PreferredNetworks;
            }

            this.FinishInit();
        }

        /// <summary>
        /// Fills the clean scan mode and preferred network number and rebuilds the scan mode and
        /// scan type lists.
        /// </summary>
        private void InitNetworkScan() {
            // Doesn't need to be called for every update, but it's the easiest place to call it to log and update the UI.
            this._mbDispatcher.VerifyAccess();

            List<EnumMBNetworkScanMode> nsModes = new List<EnumMBNetworkScanMode>();
            List<EnumMBNetworkScanType> nsTypes;

            // The returned code decides IsNetworkSelectionEnabled; the cache copies let
            // DoCommitChanges compare against what the device reported.
            this.NetworkSelectionCode = SdkCache.MobileData.GetNetworkModeSelection(out this._cleanFields.SelectedNetworkScanMode, out this._cleanFields.PreferredNetworkNumber,
                                                                               out nsTypes);
            this._cacheSelectedNetworkScanMode = this._cleanFields.SelectedNetworkScanMode;
            this._cachePreferredNetworkNumber = this._cleanFields.PreferredNetworkNumber;

            // Automatic is always offered; Manual only when network selection succeeded.
            nsModes.Add(EnumMBNetworkScanMode.Automatic);

            if(this.IsNetworkSelectionEnabled) {
                nsModes.Add(EnumMBNetworkScanMode.Manual);
            }

            // A null list from the SDK becomes empty, so PreferredNetworks is always present and
            // always first.
            nsTypes = nsTypes ?? new List<EnumMBNetworkScanType>();
            if(!nsTypes.Contains(EnumMBNetworkScanType.PreferredNetworks)) {
                nsTypes.Insert(0, EnumMBNetworkScanType.PreferredNetworks); // RECENTLY_SEEN is required by App
            }

            this.NetworkScanModes = nsModes.AsReadOnly();
            this.NetworkScanTypes = nsTypes.AsReadOnly();
            this.SearchError = null;
        }
        #endregion WPF Initialization Methods

        #region User Command Methods

        /// <summary>
        /// Called when user presses the
        /// SEARCH button
        /// </summary>
        /// <param name="unused"></param>
        private void OnSearchForNetworks(object unused) {
            // Runs on the UI thread. It resets the previous results before queuing the scan, and
            // IsSearching lets the result callbacks know the search is still wanted.
            this.SearchError = null;
            this.IsSearching = true;
            this.HasSearchResults = false;
            this.PreferredProfile = null;
            this.SelectedProfile = null;
            this.NetworkProfiles.Clear();
            this.FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
            // The scan type is passed by value, so changing the combo box during the scan does not
            // affect it.
            this._mbDispatcher.BeginInvoke(this.SearchForNetworks, this.SelectedNetworkScanType);
        }

        /// <summary>
        /// Search for n/w's,
        /// should run on MB thread
        /// </summary>
        private void SearchForNetworks(EnumMBNetworkScanType networkScanType) {
            // Runs on the MB dispatcher; results and errors go back through synchronous Invoke
            // calls to the UI dispatcher.
            this._mbDispatcher.VerifyAccess();
            // Pending user edits, including the PreferredNetworkNumber, are saved before scanning.
            this.DoCommitChanges();

            List<MBNetworkItem> receivedProfiles = new List<MBNetworkItem>();
            List<MBNetworkScanInfo> nwScannedList;

            // A non-success code gives SEARCH_ERROR; success with a null or empty list gives
            // SEARCH_EMPTY.
            EnumMBReturnCodes rc = SdkCache.MobileData.GetScannedMBNetworks(networkScanType, out nwScannedList);

            if(rc != EnumMBReturnCodes.ERROR_SUCCESS) {
                BaseViewModel.Dispatcher.Invoke(this.OnSearchError, SEARCH_ERROR);
                return;
            }

            if(nwScannedList == null || nwScannedList.Count == 0) {
                BaseViewModel.Dispatcher.Invoke(this.OnSearchError, SEARCH_EMPTY);
                return;
            }

            foreach(MBNetworkScanInfo nwScannedInfo in nwScannedList) {
                // Only name, number and roaming status are copied from each scan entry.
                receivedProfiles.Add(new MBNetworkItem {
                    Name = nwScannedInfo.NetworkName,
                    NetworkNumber = nwScannedInfo.NetworkNumber,
                    RoamingStatus = nwScannedInfo.RoamingStatus
                });
            }

            BaseViewModel.Dispatcher.Invoke(this.OnFoundSearchResults, receivedProfiles);
        }

        /// <summary>
        /// Results are dropped when IsSearching was cleared meanwhile, for example by a device
        /// re-read that found no device.
        /// </summary>
        private void OnFoundSearchResults(List<MBNetworkItem> items) {
            if(this.IsSearching) {
                items.ForEach(this.NetworkProfiles.Add);

                // The preferred network is found by matching its number. For example, number "A"
                // with results numbered "B" and "A" picks the second item; with no match, Find
                // returns null and the first result is selected instead.
                if(!String.IsNullOrEmpty(this.PreferredNetworkNumber))
                    this.PreferredProfile = items.Find(o => PreferredNetworkNumber.Equals(o.NetworkNumber));

                this.SelectedProfile = this.PreferredProfile;
                if(this.SelectedProfile == null && this.NetworkProfiles.Count > 0)
                    this.SelectedProfile = this.NetworkProfiles[0];

                this.IsSearching = false;
                this.HasSearchResults = true;
                this.FinishInit();
            }
        }

        /// <summary>
        /// An error also sets HasSearchResults to true, together with SearchError, and ends the
        /// form operation as a failure.
        /// </summary>
        private void OnSearchError(string searchError) {
            if(this.IsSearching) {
                this.SearchError = searchError;
                this.IsSearching = false;
                this.HasSearchResults = true;
                this.FinishInit(EnumFormStatus.OPERATION_FAILURE);
            }
        }

        #region User Command Methods

        /// <summary>
        /// Only marks the selection as preferred in the working copy.
        /// </summary>
        private void OnSelectNetwork(object unused) {
            if(ReferenceEquals(this.SelectedProfile, null))
                return;
            this.PreferredProfile = this.SelectedProfile;
            // Nothing happens if nothing is selected. The change only reaches the modem at the next
            // commit.
            this.PreferredNetworkNumber = this.SelectedProfile.NetworkNumber;
        }

        /// <summary>
        /// The dialog edits a clone, so the listed item stays as it was. A null SelectedProfile
        /// throws inside the try and is only logged.
        /// </summary>
        private void OnModifyNetwork(object unused) {
            try {
                ShowEditMBNetworkWindow((MBNetworkItem)SelectedProfile.Clone());
            }
            catch(Exception e) {
                _log.Error(e);
            }
        }

        private void OnModifyCurrent(object unused) {
            try {
                // Without a current network the dialog opens on an empty item with Unknown
                // roaming.
                Network curNetwork = iMobility.ViewModel.MainWindowViewModel.Instance.CurrentMBNetwork;
                if(ReferenceEquals(curNetwork, null))
                    this.ShowEditMBNetworkWindow(new MBNetworkItem { Name = String.Empty, NetworkNumber = String.Empty, RoamingStatus = EnumMBNetworkRoamingType.Unknown });
                else
                    this.ShowEditMBNetworkWindow(new MBNetworkItem { Name = curNetwork.NetworkName, NetworkNumber = curNetwork.NetworkNumber, RoamingStatus = curNetwork.RoamingStatus });
            }
            catch(Exception e) {
                this._log.Error(e);
            }
        }

        /// <summary>
        /// Runs on the UI thread; the file path goes to the SDK import through
        /// AsyncPerformOperation, and any non-success code is shown in an error box.
        /// </summary>
        private void OnImportCommand(object unused) {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = StringTable.Get(SRID.APN_Import_Filter, "APN Configuration|*.xml");
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.AddExtension = true;
            ofd.Multiselect = false;
            ofd.Title = StringTable.Get(SRID.APN_Import_Title, "Select the APN configuration file you wish to import");
            ofd.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // ShowDialog returns false when the user cancels, so nothing is imported then.
            if(ofd.ShowDialog().Value) {
                EnumErrorCode ret = AsyncPerformOperation(() => SdkCache.MobileData.ImportUserDefinedApnInfo(ofd.FileName));
                if(ret != EnumErrorCode.ERROR_SUCCESS) {
                    string caption = StringTable.Get(SRID.SIMPIN_Msg_Error, "Error");
                    string errorDetail;
                    // Two import codes get their own message; every other failure gets the general
                    // one.
                    switch(ret) {
                        case EnumErrorCode.ERROR_IMPORT_FILE_CORRUPTED:
                            errorDetail = StringTable.Get(SRID.APN_Import_FileCorrupted, "APN Configuration file is corrupted.");
                            break;
                        case EnumErrorCode.ERROR_IMPORT_EXPORT_INVALID_FILE_EXTENSION:
                            errorDetail = StringTable.Get(SRID.APN_Import_InvalidExtension, "APN Configuration file has invalid extension.  Must be XML.");
                            break;
                        default:
                            errorDetail = StringTable.Get(SRID.APN_Import_Failed, "Import of APN Configuration file has failed.");
                            break;
                    }
                    MessageBoxToast.ShowDialogEX(errorDetail, caption, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, null, false, false);
                }
            }
        }

        /// <summary>
        /// Mirrors the import: the user picks a target file, the SDK export runs through
        /// AsyncPerformOperation and failures are mapped to a message.
        /// </summary>
        private void OnExportCommand(object unused) {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = StringTable.Get(SRID.APN_Export_Filter, "APN Configuration|*.xml");
            sfd.AddExtension = true;
            sfd.Title = StringTable.Get(SRID.APN_Export_Title, "Export APN Configuration");
            sfd.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            sfd.OverwritePrompt = true;
            sfd.CheckPathExists = true;

            if(sfd.ShowDialog().Value) {
                EnumErrorCode ret = AsyncPerformOperation(() => SdkCache.MobileData.ExportUserDefinedApnInfo(sfd.FileName));
                if(ret != EnumErrorCode.ERROR_SUCCESS) {
                    string caption = StringTable.Get(SRID.SIMPIN_Msg_Error, "Error");
                    string errorDetail;
                    switch(ret) {
                        // A missing profile is the only export code with its own message.
                        case EnumErrorCode.ERROR_NO_PROFILE_TO_EXPORT:
                            errorDetail = StringTable.Get(SRID.APN_Export_NoProfile, "APN Configuration not defined. Export aborted.");
                            break;
                        default:
                            errorDetail = StringTable.Get(SRID.APN_Export_Failed, "Export of APN Configuration file has failed.");
                            break;
                    }
                    MessageBoxToast.ShowDialogEX(errorDetail, caption, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, null, false, false);
                }
            }
        }
        #endregion User Command Methods

        /// <summary>
        /// Opens the edit dialog modally and returns the dialog view model's Result once it closes.
        /// </summary>
        private bool ShowEditMBNetworkWindow(MBNetworkItem networkItem) {
            EditMBNetworkWindow dlg = new EditMBNetworkWindow() { Owner = this.ParentWindow };
            Network network = MainWindowViewModel.Instance.CurrentMBNetwork;
            // Read-only when editing is not allowed, or when a current network exists and is not
            // disconnected.
            bool isReadOnly = !IsModifyProfileAllowed || (!ReferenceEquals(network, null) && !network.IsDisconnected);

            var vm = new MBNetworkInfoVM(networkItem, isReadOnly) { Window = dlg };
            vm.AddWindowToClose(dlg, true);
            dlg.DataContext = vm;
            // Validation runs only while the dialog is open and is switched off again afterwards.
            networkItem.ValidationMode = EnumPropertyValidationMode.All;

            dlg.ShowDialog();
            networkItem.ValidationMode = EnumPropertyValidationMode.None;
            return vm.Result;
        }

        #endregion User Command Methods

        #region Internal Routines

        // Query/Refresh Bandtypes (Called when selecting bearer type)
        private void RefreshBandTypes() {
            // Does nothing before initialization, when neither bearer nor band selection is
            // available on the device.
            if(this.IsInitialized) {
                if(IsBearerTypeEnabled || IsBandSelectionEnabled) {
                    this.FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
                    this._mbDispatcher.BeginInvoke(this.DoRefreshBandTypes);
                }
            }
        }

        /// <summary>
        /// Commits first so the new bearer type reaches the device, then re-reads the band list and
        /// settings and finishes the operation on the UI dispatcher.
        /// </summary>
        private void DoRefreshBandTypes() {
            this._mbDispatcher.VerifyAccess();
            this.DoCommitChanges();
            this.InitBandType();
            App.UiDispatcher.BeginInvoke(this.FinishInit);
        }

        /// <summary>
        /// Called only by views (and the destructor) as some other calls also call this routine internally
        /// This method can be called multiple times from UI, but SavableFields struct provides a barrier so it only does work once.
        /// </summary>
        public void CommitChanges() {
            // Only queues the work, so it returns before anything has been written to the device.
            this._mbDispatcher.BeginInvoke(this.DoCommitChanges);
        }

        /// <summary>
        /// Must run on the MB dispatcher; called from the search, the band refresh and
        /// CommitChanges.
        /// </summary>
        private void DoCommitChanges() {
            this._mbDispatcher.VerifyAccess();
            this._log.Info("MBNetworks CommitChanges");

            // All three must hold: a device, an initialized form and a working copy that differs
            // from the clean copy. Otherwise nothing is written.
            if(!ReferenceEquals(this.ActiveMobileDataDevice, null) && this.IsInitialized && !this._cleanFields.Equals(this._dirtyFields)) {
                // Compares the bearer type against the clean copy, so SetBearerType runs only when
                // the user changed it.
                this._cacheSelectedBearerType = this._cleanFields.SelectedBearerType;
                if(this._cacheSelectedBearerType != this.SelectedBearerType) {
                    this.SetBearerType();
                }
                // This compares against the band last read by InitBandType or saved here, not the
                // clean copy. A band the device reported but that is not in the list was replaced
                // by the first list entry, so it counts as a change and is written.
                if(IsBandSelectionEnabled && this._cacheSelectedBandType != SelectedBandType.BandType) {
                    this._log.Info("Saving BandType: {0}", SelectedBandType);
                    SdkCache.MobileData.SetBandTypeSelection(SelectedBandType.BandType);
                    this._cacheSelectedBandType = SelectedBandType.BandType;
                }
                if(IsNetworkSelectionEnabled) {
                    // Either a different mode or a different preferred number triggers a write.
                    // For example, Manual with the number changed from "A" to "B" writes Manual
                    // with "B".
                    if(this._cacheSelectedNetworkScanMode != this.SelectedNetworkScanMode || this.PreferredNetworkNumber != this._cachePreferredNetworkNumber) {
                        switch(SelectedNetworkScanMode) {
                            case EnumMBNetworkScanMode.Automatic:
                                this._log.Info("Saving NetworkScanMode: Automatic");
                                // Automatic is sent with an empty network number.
                                SdkCache.MobileData.SetNetworkModeSelection(EnumMBNetworkScanMode.Automatic, string.Empty);
                                break;
                            case EnumMBNetworkScanMode.Manual:
                                if(!ReferenceEquals(this.PreferredProfile, null)) { // this can happen it you select manual without ever doing a network scan
                                    this._log.Info("Saving NetworkScanMode: Manual, PreferredNetwork={0}, PreferredNetworkNumber={1}", this.PreferredProfile, this.PreferredNetworkNumber);
                                    SdkCache.MobileData.SetNetworkModeSelection(EnumMBNetworkScanMode.Manual, this.PreferredNetworkNumber);
                                } else {
                                    this._log.Info("NetworkScanMode set to manual, but no PreferredNetwork specified");
                                }
                                break;
                            default:
                                sydeTix.Logger.Logic.Fail("Unhandled EnumMBNetworkScanMode {0}", this.SelectedNetworkScanMode);
                                break;
                        }
                        // The caches are updated after the switch in every branch, including
                        // Manual without a preferred profile.
                        this._cacheSelectedNetworkScanMode = this.SelectedNetworkScanMode;
                        this._cachePreferredNetworkNumber = this.PreferredNetworkNumber;
                    }
                }

                // With the copies equal, the guard above stops a repeated commit from writing
                // again.
                this._cleanFields = this._dirtyFields; // Reset the dirty flag so it doesn't try again
            }
        }

        /// <summary>
        /// Detaches through the ParentWindow setter. An error result is cleared, but real search
        /// results stay until the next search.
        /// </summary>
        private void OnParentWindowClosed(object sender, EventArgs e) {
            this.ParentWindow = null;
            if(this.HasSearchResults && !ReferenceEquals(this.SearchError, null)) {
                this.SearchError = null;
                this.HasSearchResults = false;
            }
        }

        #region BearerType
        /// <summary>
        /// Fills the clean bearer type and the list of choices; if the SDK call fails, the list
        /// holds only TYPE_AUTOMATIC.
        /// </summary>
        private void InitBearerType() {
            this._mbDispatcher.VerifyAccess();

            List<EnumBearerType> bearerTypes;
            this.BearerTypeCode = SdkCache.MobileData.GetBearerTypeSelection(out this._cleanFields.SelectedBearerType, out bearerTypes);
            this._cacheSelectedBearerType = this._cleanFields.SelectedBearerType;

            if(this.IsBearerTypeEnabled) {
                this.LogList("Bearer Selection", bearerTypes, this._cleanFields.SelectedBearerType);
                this.BearerTypes = bearerTypes;
            } else {
                this._log.Info("Bearer Selection disabled: {0}", this.BearerTypeCode);
                this.BearerTypes = new EnumBearerType[] { EnumBearerType.TYPE_AUTOMATIC };
            }
        }

        /// <summary>
        /// Retries the write while the SDK returns ERROR_FAIL and the user answers Yes. Any other
        /// return code, a No, a lost device or an uninitialized form ends the loop.
        /// </summary>
        private void SetBearerType() {
            this._mbDispatcher.VerifyAccess();

            if(this.IsBearerTypeEnabled) {
                this._log.Info("Saving BearerType: {0}", SelectedBearerType);
                while(!ReferenceEquals(this.ActiveMobileDataDevice, null) && this.IsInitialized && SdkCache.MobileData.SetBearerTypeSelection(SelectedBearerType) == EnumMBReturnCodes.ERROR_FAIL) {
                    string messageBoxText = StringTable.Get(SRID.MB_BearerSelection_Failed, "Bearer selection failed. Do you want to retry?");
                    string caption = StringTable.Get(SRID.MB_BearerSelection, "Bearer selection");

                    MessageBoxResult ret = MessageBoxToast.ShowDialog(messageBoxText, caption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No, null, false);
                    if(ret == MessageBoxResult.No)
                        break;
                }
            }
        }
        #endregion BearerType

        #region BandType
        /// <summary>
        /// Fills the clean band selection and BandTypes; if band selection is unavailable, both
        /// fall back to the single AUTO entry.
        /// </summary>
        private void InitBandType() {
            bool bandSelectionEnabled = false;

            this._mbDispatcher.VerifyAccess();

            EnumBandType selectedBandType;
            Dictionary<EnumBandType, EnumBearerType> bandSelectionList;
            this.BandTypeCode = SdkCache.MobileData.GetBandTypeSelection(out selectedBandType, out bandSelectionList);
            // Caches the raw value the device reported, even if it is missing from the list below.
            this._cacheSelectedBandType = selectedBandType;

            if(!this.IsBandSelectionEnabled) {
                this._log.Info("Band Selection disabled: {0}", this.BandTypeCode);
            } else {
                bandSelectionEnabled = true;

                List<MBBandFrequency> bandTypes = new List<MBBandFrequency>(); // the combobox items

                // AUTO is taken out of the dictionary and added first as the shared instance; the
                // other bands follow in dictionary enumeration order.
                if(bandSelectionList.Remove(EnumBandType.RADIOBAND_AUTO)) // handle AUTO separate so we can guarantee it's always the first element
                    bandTypes.Add(this._autoBandType);

                foreach(var keyVal in bandSelectionList) {
                    bandTypes.Add(new MBBandFrequency { BandType = keyVal.Key, BearerType = keyVal.Value });
                }

                this.BandTypes = bandTypes;
                // Matching is by band type only, so the entry found carries the bearer type from
                // the list.
                this._cleanFields.SelectedBandType = bandTypes.Find(o => o.BandType == selectedBandType);

                if(this._cleanFields.SelectedBandType == null) {
                    this._log.Info("BandSelection '{0}' not found in BandSelectionList, defaulting to '{1}'.", selectedBandType, bandTypes[0]);
                    this._cleanFields.SelectedBandType = bandTypes[0];
                }

                this.LogList("Band Selection", bandTypes, this._cleanFields.SelectedBandType);
            }

            if(!bandSelectionEnabled) {
                this._cleanFields.SelectedBandType = this._autoBandType;
                this.BandTypes = new[] { this._autoBandType };
            }
        }
        #endregion BandType

        /// <summary>
        /// Writes one log line with the selection, whether the list contains it, and every item.
        /// Each item follows a quoted marker, '*' for the selected one and '' otherwise, so list
        /// [A, B] with B selected gives "''A, '*'B".
        /// </summary>
        private void LogList<T>(string name, IList<T> list, T selectedItem) {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} : Selection='{1}' Found='{2}' Items=( ", name, selectedItem, list != null && list.Contains(selectedItem));
            if(list == null) {
                sb.Append("null");
            } else {
                for(int i = 0, l = list.Count; i < l; i++) {
                    var o = list[i];
                    sb.AppendFormat(i < l - 1 ? "'{1}'{0}, " : "'{1}'{0}", o, o.Equals(selectedItem) ? "*" : null);
                }
            }
            sb.Append(')');
            this._log.Info(sb.ToString());
        }
        #endregion Internal Routines

        /// <summary>
        /// The settings that can be committed. Being a struct, it is copied on assignment, and its
        /// default Equals compares all four fields, which is how DoCommitChanges detects pending
        /// edits.
        /// </summary>
        private struct SavableFields {
            public EnumBearerType SelectedBearerType;
            public MBBandFrequency SelectedBandType;
            public EnumMBNetworkScanMode SelectedNetworkScanMode;
            public string PreferredNetworkNumber;
        }
    }
}
