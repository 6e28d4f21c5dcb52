/*
 * Edits the APN profile of one mobile network. The constructor queues the device subscription on
 * the device dispatcher and the load on the MB dispatcher. InitMBNetworkInfo fetches the APN
 * record through a delegate, which returns either the current or the default record. It turns the
 * record into the bindable SelectedProfile and posts FinishInit back with a status. Save and
 * Default are enabled only while FormStatus is CLEAR_MESSAGE, and both set OPERATION_INPROGRESS
 * before queuing work on the MB dispatcher. A successful save or device removal closes the window
 * with Result true; Cancel closes it with false.
 */
namespace iMobility.ViewModel
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using iMobility.Brokers;
    using iMobility.Model;
    using iMobility.Util;

    using sydeTix.ClientDefinitions;
    using sydeTix.Constants;
    using sydeTix.ConnectivitySDK;
    using sydeTix.Logger;
    using sydeTix.Presentation.Threading;
    using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

    class MBNetworkInfoVM : BaseWindowViewModel
    {
        private readonly IAppLog _log = new AppLog("", true);
        private readonly DeviceBroker _deviceBroker = new DeviceBroker();
        private readonly DispatcherEx _mbDispatcher = App.MbDispatcher;

        private bool _allowModify;
        private CApnInfo _apnInfo;
        private MBNetworkInfo _selProfile = new MBNetworkInfo();
        private MBNetworkItem _networkItem;
        /// <summary>
        /// Null means not yet queried. The first load fills it, and later loads such as the Default
        /// command reuse it.
        /// </summary>
        private bool? _isProfileConfigEnabled;

        public MBNetworkInfoVM(MBNetworkItem networkItem, bool isViewOnly)
        {
            _networkItem = networkItem;
            FormStatus = EnumFormStatus.INITIALIZING;
            IsViewOnly = isViewOnly;
            InitCommands();
            App.DeviceDispatcher.BeginInvoke(() => InitSubscriptions());
            _mbDispatcher.BeginInvoke(() => InitMBNetworkInfo(SdkCache.MobileData.GetApnInfo));
        }

        /// <summary>
        /// The delegate parameter lets one loader serve both the current profile at construction
        /// and the default profile from DefaultCommand.
        /// </summary>
        private void InitMBNetworkInfo(GetApnInfoCallback getApnInfo)
        {
            if (_isProfileConfigEnabled == null)
            {
                _isProfileConfigEnabled = SdkCache.MobileData.IsProfileConfigEnabled();
                // Unless profile configuration is enabled, the network item is expected to carry a
                // non-empty name.
                Logic.Assert(_isProfileConfigEnabled == true || !string.IsNullOrEmpty(_networkItem.Name), "NetworkName is null or empty");
            }
            // Load based on NetworkNumber
            var result = getApnInfo(_networkItem.NetworkNumber, out _apnInfo);

            // CDMA - Always network number, GSM - may or may not be network number

            if (!result || _apnInfo == null)
            {
                _log.Error("getApnInfo(networkNumber = '{0}') failed", _networkItem.NetworkNumber);
                // Clearing AllowModify also makes IsViewOnly true. The NO_APNINFO status keeps
                // Save and Default disabled, since both require CLEAR_MESSAGE.
                AllowModify = false;
                Dispatcher.BeginInvoke<EnumFormStatus>(FinishInit, EnumFormStatus.NO_APNINFO);
                return;
            }

            SelectedProfile = _deviceBroker.Convert(_apnInfo);
            // A CDMA record, or a record without its own number, takes the network item's number
            // instead.
            SelectedProfile.NetworkNumber = (_apnInfo.IsCDMA || _apnInfo.NetworkNumber == null) ? _networkItem.NetworkNumber : _apnInfo.NetworkNumber;

            Dispatcher.BeginInvoke<EnumFormStatus>(FinishInit, EnumFormStatus.CLEAR_MESSAGE);
        }

        #region Subscriptions

        void InitSubscriptions()
        {
            SdkCache.SubscribeDeviceUpdates(OnDeviceUpdate);
        }
        public bool IsProfileConfigEnabled
        {
            // Reports false until the first load has queried the SDK.
            get { return _isProfileConfigEnabled ?? false; }
        }
        public bool Result { get; private set; }
        public MBNetworkInfo SelectedProfile
        {
            get { return _selProfile; }
            private set { SetValue(ref _selProfile, value, "SelectedProfile"); }
        }
        public bool AllowModify
        {
            get { return _allowModify; }
            // IsViewOnly is derived from AllowModify, so its change notification is raised here as
            // well.
            private set { SetValue(ref _allowModify, value, "AllowModify", "IsViewOnly"); }
        }
        public bool IsViewOnly
        {
            get { return !AllowModify; }
            // Stored only as the inverse of AllowModify. The constructor's isViewOnly flag
            // therefore sets AllowModify.
            private set { AllowModify = !value; }
        }
        public override bool IsValidForm
        {
            // The form counts as valid only if both the base checks and the edited profile's own
            // validation pass.
            get { return base.IsValidForm && _selProfile.IsValidForm; }
        }
        #endregion

        /// <summary>
        /// Set by the caller and passed to the credentials dialog in DoSave.
        /// </summary>
        public Window Window { get; set; }

        #region Private/Protected Methods

        void OnDeviceUpdate(CDeviceEventArg deviceArgs)
        {
            if (deviceArgs.AdapterInfo.AdapterType == EnumMediaType.MobileData && deviceArgs.AdapterChangeType == EnumAdapterChangeType.DEVICE_REMOVED)
            {
                Dispatcher.BeginInvoke<bool>(DoClose, true);
            }
        }
        void InitCommands()
        {
            DefaultCommand = new RelayCommand(o => OnDefaultCommand(), o => FormStatus == EnumFormStatus.CLEAR_MESSAGE);
            SaveCommand = new RelayCommand(o => OnSaveCommand(), o => FormStatus == EnumFormStatus.CLEAR_MESSAGE);
            CancelCommand = new RelayCommand(o => OnCancelCommand());
        }
        public RelayCommand DefaultCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        private void OnDefaultCommand()
        {
            FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
            // Forces WPF to re-query CanExecute, so Save and Default grey out at once while the
            // load runs.
            CommandManager.InvalidateRequerySuggested();
            _mbDispatcher.BeginInvoke(()=>InitMBNetworkInfo(SdkCache.MobileData.GetDefaultApnInfo));
        }

        private void OnSaveCommand()
        {
            if (IsValidForm && _apnInfo != null && _selProfile != null)
            {
                FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
                CommandManager.InvalidateRequerySuggested();

                // The edited profile replaces the stored APN record before the save is queued, so
                // DoSave sends the user's values.
                _apnInfo = _deviceBroker.Convert(_selProfile);

                _mbDispatcher.BeginInvoke(DoSave);
            }
            else
            {
                // No work is queued; the form stays open and shows the invalid-input status.
                FormStatus = EnumFormStatus.INVALID_INPUT;
            }
        }

        private void DoSave()
        {
            _mbDispatcher.VerifyAccess();
            try
            {
                bool isSaveSelected = true;
                // The credential prompt can only occur when profile configuration is enabled;
                // otherwise the save goes straight through.
                if (IsProfileConfigEnabled)
                {
                    var ctrlManager = new ConnectivityManager();
                    var ret = ctrlManager.SetMBConnectionProfile(_apnInfo);
                    if (ret == EnumMBReturnCodes.ERROR_AUTH_DETAILS_REQUIRED)
                    {
                        _log.Info("SetMBConnectionProfile Failed with : ERROR_AUTH_DETAILS_REQUIRED");
                        string accName;
                        // The account name comes from the network's HNI, with the master account
                        // name used when that lookup gives nothing.
                        ctrlManager.GetAccountNameForMBNetwork(_apnInfo.HNI, out accName);
                        if (string.IsNullOrEmpty(accName))
                        {
                            accName = ctrlManager.GetMasterAccountName(false, App.Cookie);
                        }

                        // Any answer other than ProceedToSave cancels the save and leaves the form
                        // open.
                        isSaveSelected = CredentialsVM.Instance.ShowConfigAccount(accName, false, Window) == EnumAuthAction.ProceedToSave;
                    }
                }
                if (isSaveSelected)
                {
                    // The record is saved under the item's network number, not under
                    // SelectedProfile.NetworkNumber.
                    SdkCache.MobileData.SaveApnInfo(_networkItem.NetworkNumber, _apnInfo);
                    Dispatcher.BeginInvoke<bool>(DoClose, true);
                }
                else
                {
                    Dispatcher.BeginInvoke(FinishInit);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
                // A failure anywhere in the save keeps the window open and reports
                // SAVE_APNINFO_ERROR through FinishInit.
                Dispatcher.BeginInvoke<EnumFormStatus>(FinishInit, EnumFormStatus.SAVE_APNINFO_ERROR);
            }
        }
        private void OnCancelCommand()
        {
            DoClose(false);
        }
        /// <summary>
        /// Must run on the view model's Dispatcher. FinishInit runs first, and Result is set before
        /// CloseCommand, so the caller sees the outcome once the window closes.
        /// </summary>
        private void DoClose(bool result)
        {
            Dispatcher.VerifyAccess();
            FinishInit();
            Result = result;
            CloseCommand.Execute(null);
        }

        protected override void CleanUp()
        {
            SdkCache.UnsubscribeDeviceUpdates(OnDeviceUpdate);
        }
        #endregion

        /// <summary>
        /// Matches the signatures of both GetApnInfo and GetDefaultApnInfo, which are passed to
        /// InitMBNetworkInfo as method groups.
        /// </summary>
        private delegate bool GetApnInfoCallback(string networkNumber, out CApnInfo apnInfo);

    }
}
