/*
 * Shows and manages the network adapters of one media type. Adapters are loaded from SdkCache on a
 * background dispatcher, converted by DeviceBroker and handed to the UI Dispatcher, which owns
 * _deviceList and SelectedDevice. Handlers for device arrival and removal, radio, SIM and
 * main-window property events are attached in InitSubscriptions and removed in Unsubscribe, which
 * CleanUp queues. For mobile data, UpdateMDDeviceInfo runs on App.MbDispatcher, collects the
 * active broadband device's properties, radio state and SIM command status, then posts back to the
 * UI. Commands bound by the view queue their SDK work on a dispatcher and report the outcome
 * through FormStatus.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.ConnectivitySDK;
using sydeTix.DeviceSDK;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Threading;
using iMobility.Brokers;
using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    internal class DevicesViewModel : BaseWindowViewModel
    {
        /// <summary>
        /// Background queue for the SDK work of this view model: App.MbDispatcher for mobile data,
        /// App.DeviceDispatcher for every other media type. Calls that must run here check
        /// CheckAccess and re-queue themselves when they are called from elsewhere.
        /// </summary>
        protected readonly DispatcherEx _asyncDispatcher;
        protected readonly IConnectivityManager _connectivitySDK = new ConnectivityManager();
        protected readonly DeviceBroker _deviceBroker = new DeviceBroker();
        protected readonly INetworkProvider _networkProvider = new NetworkProvider();
        protected readonly IAppLog _log = new AppLog("", true);

        #region Private vars

        private Device _selectedDevice;
        private readonly ObservableCollection<Device> _deviceList = new ObservableCollection<Device>();
        /// <summary>
        /// Written directly from App.MbDispatcher by UpdateMDDeviceInfo, which bypasses the
        /// setter's change notification. The public setter is the only path that notifies.
        /// </summary>
        private List<MDNameValuePair> _mdDeviceInfo;
        private EnumSIMCommandStatus _simCommandStatus;

        /// <summary>
        /// UpdateMDDeviceInfo writes this field directly, without notification. ProcessRadioUpdate
        /// goes through the property, so its changes do notify.
        /// </summary>
        private bool _isHardwareSwitchOff;
        /// <summary>
        /// InitDevices seeds this from the network provider straight into the field. Going through
        /// the setter would queue SetListMBNetworkFirst and write the same value back.
        /// </summary>
        private bool _showMBNetworksFirst;
        private EnumMBReturnCodes _mbRadioEnableCapable;

        #endregion

        public DevicesViewModel(EnumMediaType mediaType)
        {
            // The dispatcher must be chosen before Init runs, because Init queues InitDevices on
            // it.
            _asyncDispatcher = (EnumMediaType.MobileData == mediaType) ? App.MbDispatcher : App.DeviceDispatcher;

            MediaType = mediaType;

            // Creates the command objects before Init queues any background work, so the command
            // properties are set by the time the constructor returns.
            InitCommands();
            Init();
        }

        protected virtual void Init()
        {
            // Marks the form as loading before the subscription and device-loading work is queued.
            FormStatus = EnumFormStatus.INITIALIZING;
            // Subscriptions are always registered on App.DeviceDispatcher, whatever the media
            // type, while device loading uses _asyncDispatcher.
            App.DeviceDispatcher.BeginInvoke(InitSubscriptions);
            _asyncDispatcher.BeginInvoke(InitDevices);
        }

        protected override void CleanUp()
        {
            // Unsubscribe is queued rather than run here, so the handlers stay attached until the
            // queued call executes.
            _asyncDispatcher.BeginInvoke(Unsubscribe);
        }

        private void InitSubscriptions()
        {
            // Device events are taken for every media type. OnDeviceUpdate filters them against
            // MediaType itself.
            SdkCache.SubscribeDeviceUpdates(OnDeviceUpdate);

            if (MediaType == EnumMediaType.MobileData)
            {
                // Watching the main view model lets a change in IsMBConnectionActive recompute
                // which SIM commands are enabled.
                MainWindowViewModel.Instance.PropertyChanged += MB_MainVM_PropertyChanged;
                App.MbDispatcher.BeginInvoke(
                    ()=>
                        {
                            SdkCache.SubscribeSIMStateUpdates(OnSIMStateUpdate);
                            SdkCache.SubscribeRadioStatusUpdates(OnRadioUpdate);
                        });
            }
        }

        private void Unsubscribe()
        {
            // Each removal mirrors a subscription in InitSubscriptions. For the PropertyChanged
            // event, a handler that stays attached keeps the main view model holding a reference
            // to this instance.
            SdkCache.UnsubscribeDeviceUpdates(OnDeviceUpdate);

            if (MediaType == EnumMediaType.MobileData)
            {
                MainWindowViewModel.Instance.PropertyChanged -= MB_MainVM_PropertyChanged;
                App.MbDispatcher.BeginInvoke(
                    () =>
                        {
                            SdkCache.UnsubscribeSIMStateUpdates(OnSIMStateUpdate);
                            SdkCache.UnsubscribeRadioStatusUpdates(OnRadioUpdate);
                        });
            }
        }

        /// <summary>
        /// Passed as the window argument to the SIM PIN dialogs in CallAndUpdateMDInfo.
        /// </summary>
        public Window ParentWindow { get; set; }

        public EnumMediaType MediaType { get; private set; }

        public Device SelectedDevice
        {
            get { return _selectedDevice; }
            set { SetValue(ref _selectedDevice, value, "SelectedDevice"); }
        }

        public bool IsHardwareSwitchOff
        {
            get { return _isHardwareSwitchOff; }
            set { SetValue(ref _isHardwareSwitchOff, value, "IsHardwareSwitchOff"); }
        }

        public bool ShowMBNetworksFirst
        {
            get { return _showMBNetworksFirst; }
            set
            {
                // Persists the preference only when SetValue reports a change. The work is queued
                // at Send priority, so it goes ahead of normal-priority work on that dispatcher.
                if (SetValue(ref _showMBNetworksFirst, value, "ShowMBNetworksFirst"))
                {
                    _asyncDispatcher.BeginInvoke(DispatcherPriority.Send, SetListMBNetworkFirst);
                }
            }
        }

        public EnumMBReturnCodes MbRadioEnableCapable
        {
            get { return _mbRadioEnableCapable; }
            set { SetValue(ref _mbRadioEnableCapable, value, "MbRadioEnableCapable"); }
        }

        #region List Accessors

        public ObservableCollection<Device> DeviceList { get { return _deviceList; } }

        public List<MDNameValuePair> MDDeviceInfo
        {
            get { return _mdDeviceInfo; }
            set { SetValue(ref _mdDeviceInfo, value, "MDDeviceInfo"); }
        }

        #endregion

        public EnumSIMCommandStatus SIMCommandStatus
        {
            get { return _simCommandStatus; }
            set
            {
                // On a change, asks WPF's CommandManager to raise RequerySuggested so bound
                // commands re-query CanExecute. The SIM command predicates in InitCommands all
                // read this value.
                if (SetValue(ref _simCommandStatus, value, "SIMCommandStatus"))
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Runs on _asyncDispatcher, either queued by Init or called from DoEjectDevice. It reads
        /// the adapters for MediaType, converts them on this thread and posts the result to the UI
        /// Dispatcher.
        /// </summary>
        private void InitDevices()
        {
            _log.Info("Initializing DevicesViewModel ({0})", MediaType);

            List<CDeviceInfo> adapters;
            SdkCache.Device.GetAdaptersByMedia(MediaType, out adapters);
            // A null out-list becomes an empty one, so ConvertAll succeeds and FinishInit still
            // clears the old entries.
            adapters = adapters ?? new List<CDeviceInfo>();

            if (MediaType == EnumMediaType.MobileData)
            {
                _showMBNetworksFirst = _networkProvider.IsMBNetworkPreferred();
            }

            Dispatcher.BeginInvoke(FinishInit, adapters.ConvertAll(_deviceBroker.Convert));
        }

        /// <summary>
        /// Runs on the UI Dispatcher and replaces the whole list, then selects the first device.
        /// With an empty list SelectedDevice is left as it was.
        /// </summary>
        private void FinishInit(List<Device> deviceList)
        {
            _deviceList.Clear();

            if (deviceList != null && deviceList.Count > 0)
            {
                deviceList.ForEach(_deviceList.Add);

                if (_deviceList.Count > 0)
                {
                    SelectedDevice = _deviceList[0];
                }
            }

            // For mobile data, UpdateMDDeviceInfo hops to App.MbDispatcher and queues the
            // parameterless FinishInit when it is done. Other media types call it here directly.
            if (MediaType == EnumMediaType.MobileData)
            {
                UpdateMDDeviceInfo();
            }
            else
            {
                FinishInit();
            }
        }

        /// <summary>
        /// Does nothing when no device is selected. Otherwise it converts the view-model Device
        /// back to a CDeviceInfo, and SetPreferredDevice moves that onto _asyncDispatcher.
        /// </summary>
        public virtual void SetPreferred()
        {
            if (null != SelectedDevice)
            {
                _log.Info("Setting preferred device: {0}", SelectedDevice.DeviceName);
                SetPreferredDevice(_deviceBroker.Convert(SelectedDevice), EnumFormStatus.PREFERRED_DEVICE_SET);
            }
        }

        /// <summary>
        /// Sets OPERATION_INPROGRESS on the calling thread, then queues the eject at Send priority.
        /// </summary>
        private void EjectDevice(Device device)
        {
            _log.Info("Ejecting device: {0}", device.DeviceName);
            FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
            _asyncDispatcher.BeginInvoke(DispatcherPriority.Send, DoEjectDevice, device);
        }

        private void DoEjectDevice(Device device)
        {
            // After the eject, the full adapter list is reloaded. That replaces DeviceList and
            // selects its first entry.
            SdkCache.Device.EjectDevice(_deviceBroker.Convert(device));
            InitDevices();
        }

        /// <summary>
        /// Only mobile data devices are acted on; WiFi and other types go to Logic.Fail. FormStatus
        /// is set before the work is queued.
        /// </summary>
        private void SetFlightMode(Device device)
        {
            switch (device.MediaType)
            {
                case EnumMediaType.MobileData:
                    FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
                    _asyncDispatcher.BeginInvoke(DispatcherPriority.Send, SetMBFlightMode, device);
                    break;

                case EnumMediaType.WiFi:
                    Logic.Fail("Wifi FlightMode not implemented");
                    break;

                default:
                    Logic.Fail("Unhandled MediaType: {0}", SelectedDevice.MediaType);
                    break;
            }
        }

        /// <summary>
        /// Toggles flight mode in three checked steps: the device radio through SdkCache.Device,
        /// the software radio through SdkCache.MobileData, and a re-read of the state. Example:
        /// IsFlightModeOn false gives flightModeOn true and swRadioState Off. Success requires
        /// SetRadioStatus to return true, SetSoftwareRadioStatus to return ERROR_SUCCESS, and the
        /// refreshed IsFlightModeOn to equal true.
        /// </summary>
        private void SetMBFlightMode(Device device)
        {
            bool flightModeOn = !(device.IsFlightModeOn);
            EnumRadioState swRadioState = flightModeOn ? EnumRadioState.Off : EnumRadioState.On;
            _log.Info("DeviceVM-> Turning {0} radio and DeviceName = {1}", swRadioState, device.DeviceName);
            bool success = SdkCache.Device.SetRadioStatus(_deviceBroker.Convert(device), swRadioState);
            _log.Info("DeviceVM-> SetRadioStatus returned {0}", success);
            if (success)
            {
                EnumMBReturnCodes result = SdkCache.MobileData.SetSoftwareRadioStatus(swRadioState);
                _log.Info("DeviceVM-> SetSoftwareRadioStatus returned {0}", result);
                // success is reassigned at each step, so the single !success check at the end
                // covers whichever step stopped the sequence.
                if (success = (result == EnumMBReturnCodes.ERROR_SUCCESS))
                {
                    // On App.MbDispatcher this runs inline rather than re-queueing. Its
                    // Dispatcher.Invoke waits for the UI update, so the next check reads the
                    // refreshed IsFlightModeOn.
                    UpdateMDDeviceInfo();

                    if (success = (device.IsFlightModeOn == flightModeOn))
                    {
                        // IsRadioOn is updated only after the new state has been confirmed.
                        device.IsRadioOn = swRadioState == EnumRadioState.On;
                        FormStatus = EnumFormStatus.OPERATION_SUCCESS;
                    }
                }
            }

            if (!success)
            {
                FormStatus = EnumFormStatus.OPERATION_FAILURE;
            }

        }

        #region MB specific logic

        /// <summary>
        /// Writes the current ShowMBNetworksFirst value to the network provider. It runs on
        /// _asyncDispatcher, queued by the property setter.
        /// </summary>
        private void SetListMBNetworkFirst()
        {
            _log.Info("SetListMBNetworkFirst: {0}", ShowMBNetworksFirst);
            _networkProvider.SetMBNetworkPreferred(ShowMBNetworksFirst);
        }

        /// <summary>
        /// Skips the refresh when nothing is selected. The radio and SIM event handlers and the
        /// main-window property handler all arrive here.
        /// </summary>
        public void UpdateMDInfo()
        {
            // Update Mobile Data specific stuff
            if (SelectedDevice != null)
            {
                UpdateMDDeviceInfo();
            }
        }

        /// <summary>
        /// Rebuilds the mobile data name/value list from scratch. Each property row is added only
        /// when its value is present. Labels come from StringTable by SRID, with English text
        /// passed as the second argument.
        /// </summary>
        private void UpdateMDDeviceInfo()
        {
            Logic.Assert(EnumMediaType.MobileData ==  MediaType, "Bad MediaType: {0}", MediaType);

            // Any thread may call this: off App.MbDispatcher it re-queues itself there and returns
            // immediately.
            if (!App.MbDispatcher.CheckAccess())
            {
                App.MbDispatcher.BeginInvoke(UpdateMDDeviceInfo);
                return;
            }

            App.MbDispatcher.VerifyAccess();

            // Stays false unless the radio status read succeeds. It is false when there is no
            // active device or GetRadioStatusEx fails, and in that case the hardware-switch flag
            // is reset at the end.
            bool isInitialized = false;

            //Get MD specific info
            CMobileBroadbandDeviceInfo mdDevice = SIMStateHelper.GetActiveMDDevice();
            List<MDNameValuePair> mdDeviceInfo = new List<MDNameValuePair>();

            // The SIM command status is computed even when no active broadband device is found. It
            // reaches the UI asynchronously.
            SetSIMCommandStatus();

            // With no active device the list stays empty, and that empty list is still published.
            if (mdDevice != null)
            {
                if (!String.IsNullOrEmpty(mdDevice.Manufacturer))
                {
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertyManufacturer,
                                "Manufacturer"), 
                            mdDevice.Manufacturer));
                }

                if (!string.IsNullOrEmpty(mdDevice.Model))
                {
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertyModel, 
                                "Model"), 
                            mdDevice.Model));
                }

                if (!String.IsNullOrEmpty(mdDevice.HWSerialNumber))
                {
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertySerialNo, 
                                "Serial Number"), 
                            mdDevice.HWSerialNumber));
                }

                // This row is added only when the device supports PIN lock and the value is
                // non-empty.
                if ((mdDevice.SupportsPinLock) && !(String.IsNullOrEmpty(mdDevice.IMEI)))
                {
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertyIMSI, 
                                "IMSI"), 
                            mdDevice.IMEI));
                }

                if (!string.IsNullOrEmpty(mdDevice.SubscriberNumber))
                {
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertySubscriberNo, 
                                "Subscriber Number"), 
                            mdDevice.SubscriberNumber));
                }

                if (!string.IsNullOrEmpty(mdDevice.DevicePort))
                {
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertyDevicePort, 
                                "Device Port"), 
                            mdDevice.DevicePort));
                }

                if (!String.IsNullOrEmpty(mdDevice.PortType))
                {
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertyPortType, 
                                "Port Type"), 
                            mdDevice.PortType));
                }

                if (!String.IsNullOrEmpty(mdDevice.SoftwareVersion))
                {
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertySwVersion, 
                                "Software Version"), 
                            mdDevice.SoftwareVersion));
                }

                if (!String.IsNullOrEmpty(mdDevice.HardwareVersion))
                {
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertyHwVersion, 
                                "Hardware Version"), 
                            mdDevice.HardwareVersion));
                }

                // Adds a header row with an empty value, then one row per driver entry. Two
                // entries therefore add three rows.
                if (mdDevice.DriverVersion.Count > 0)
                {
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertyDrvrVersion, 
                                "Driver Versions:"), 
                            string.Empty));

                    foreach (KeyValuePair<string, string> version in mdDevice.DriverVersion)
                    {
                        mdDeviceInfo.Add(new MDNameValuePair(version.Key, version.Value));
                    }
                }

                if (!String.IsNullOrEmpty(mdDevice.ip))
                {
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertyIPAddress, 
                                "IP Address"), 
                            mdDevice.ip));
                }
                EnumRadioState swRadioState, hwRadioState;
                // The Radio State row shows "On" only when both radios are On. Example: software
                // On and hardware Off gives "Off", with _isHardwareSwitchOff true.
                if (SdkCache.MobileData.GetRadioStatusEx(out swRadioState, out hwRadioState) ==
                    EnumMBReturnCodes.ERROR_SUCCESS)
                {
                    _log.Info("MBRadioStatus: Software={0}, Hardware={1}", swRadioState, hwRadioState);
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertyRadioState, 
                                "Radio State"), 
                            (swRadioState == EnumRadioState.On && hwRadioState == EnumRadioState.On) ? "On" : "Off"));
                    _isHardwareSwitchOff = hwRadioState == EnumRadioState.Off;

                    // The device list belongs to the UI dispatcher. The call waits, so that
                    // SetMBFlightMode's check after this refresh reads the new state.
                    Dispatcher.Invoke(() =>
                    {
                        Device device = GetDevice(mdDevice.Id);
                        if (null != device)
                        {
                            device.IsFlightModeOn = swRadioState == EnumRadioState.Off;
                            // Only a device found in DeviceList is updated. A successful radio
                            // read marks it as supporting radio control.
                            device.SupportsRadioControl = true;
                        }
                    });

                    isInitialized = true;
                }

                // The SIM state row is added last, only for devices that support PIN lock.
                if (mdDevice.SupportsPinLock)
                {
                    mdDeviceInfo.Add(
                        new MDNameValuePair(
                            StringTable.Get(
                                SRID.String_MBDevicePropertySIMState, 
                                "SIM State"), 
                            mdDevice.SIMStatusDescription));
                }
            }

            if (!isInitialized)
            {
                _isHardwareSwitchOff = false;
            }

            // Assigned without notification. The queued FinishInit call follows on the UI
            // Dispatcher.
            _mdDeviceInfo = mdDeviceInfo;

            Dispatcher.BeginInvoke(FinishInit);
        }

        /// <summary>
        /// Must run on App.MbDispatcher. The checks are ordered: no SIM support gives ErrorNoSIM,
        /// an active connection gives ErrorConnectionActive before the SIM is queried, and
        /// otherwise the SIM state is mapped. Example: Locked maps to Unlock, which enables
        /// MBUnlockSIMCommand.
        /// </summary>
        private void SetSIMCommandStatus()
        {
            App.MbDispatcher.VerifyAccess();
            EnumSIMCommandStatus cmdState;
            bool deviceSupportsSIM = SIMStateHelper.IsSIMSupported();
            if (!deviceSupportsSIM)
            {
                cmdState = EnumSIMCommandStatus.ErrorNoSIM;
            }
            else if (MainWindowViewModel.Instance.IsMBConnectionActive)
            {
                cmdState = EnumSIMCommandStatus.ErrorConnectionActive;
            }
            else
            {
                EnumSIMState currState;
                bool isCurrentLockEnabled;

                currState = SIMStateHelper.GetSIMStatus(out isCurrentLockEnabled);

                switch (currState)
                {
                    // These states leave no usable SIM, so they share ErrorNoSIM.
                    case EnumSIMState.NoSIM:
                    case EnumSIMState.Unknown:
                    case EnumSIMState.KnownUnHandledSIMState:
                    case EnumSIMState.SimRemoved:
                        cmdState = EnumSIMCommandStatus.ErrorNoSIM;
                        break;

                    case EnumSIMState.Unlocked:
                        // An unlocked SIM with its lock already enabled offers Change (and Disable).
                        // Otherwise it offers Enable.
                        cmdState = isCurrentLockEnabled ? EnumSIMCommandStatus.Change : EnumSIMCommandStatus.Enable;
                        break;

                    case EnumSIMState.Locked:
                        cmdState = EnumSIMCommandStatus.Unlock;
                        break;

                    case EnumSIMState.PukRequired:
                        cmdState = EnumSIMCommandStatus.UnPUK;
                        break;

                    case EnumSIMState.Undefined:
                        cmdState = EnumSIMCommandStatus.ErrorNoSIM;
                        break;


                    // The result depends on MEP support: ErrorMEPPUKed when it is supported,
                    // ErrorMEPLocked when it is not.
                    case EnumSIMState.PHNETPuked:
                        cmdState = SIMStateHelper.IsMEPSupported()
                                       ? EnumSIMCommandStatus.ErrorMEPPUKed
                                       : EnumSIMCommandStatus.ErrorMEPLocked;
                        break;

                    case EnumSIMState.PHNETLocked:
                        cmdState = SIMStateHelper.IsMEPSupported()
                                       ? EnumSIMCommandStatus.ErrorMEPLocked
                                       : EnumSIMCommandStatus.ErrorMEPLocked;
                        break;

                    case EnumSIMState.CustomPinRequired:
                        cmdState = EnumSIMCommandStatus.CustomPinRequired;
                        break;

                    case EnumSIMState.Pin2Required:
                        cmdState = EnumSIMCommandStatus.Pin2Required;
                        break;

                    case EnumSIMState.DeviceSIMPinRequired:
                        cmdState = EnumSIMCommandStatus.DeviceSIMPinRequired;
                        break;

                    case EnumSIMState.DeviceFirstSIMPinRequired:
                        cmdState = EnumSIMCommandStatus.DeviceFirstSIMPinRequired;
                        break;

                    case EnumSIMState.NetworkPinRequired:
                        cmdState = EnumSIMCommandStatus.NetworkPinRequired;
                        break;

                    case EnumSIMState.NetworkSubsetPinRequired:
                        cmdState = EnumSIMCommandStatus.NetworkSubsetPinRequired;
                        break;

                    case EnumSIMState.SvcProviderPinRequired:
                        cmdState = EnumSIMCommandStatus.SvcProviderPinRequired;
                        break;

                    case EnumSIMState.CorporatePinRequired:
                        cmdState = EnumSIMCommandStatus.CorporatePinRequired;
                        break;

                    case EnumSIMState.SubsidyPinRequired:
                        cmdState = EnumSIMCommandStatus.SubsidyPinRequired;
                        break;

                    case EnumSIMState.UnHandledSIMState:
                        cmdState = EnumSIMCommandStatus.UnHandledSIMState;
                        break;

                    // Puk2Required has no command of its own and maps to KnownUnHandledSIMState.
                    case EnumSIMState.Puk2Required:
                        cmdState = EnumSIMCommandStatus.KnownUnHandledSIMState;
                        break;

                    // Any state not listed falls back to ErrorNoSIM after Logic.Fail.
                    default:
                        Logic.Fail("Unhandled EnumSIMState: {0}", currState);
                        cmdState = EnumSIMCommandStatus.ErrorNoSIM;
                        break;
                }
            }

            // Computed on App.MbDispatcher but applied on App.UiDispatcher, where the setter also
            // invalidates command state.
            App.UiDispatcher.BeginInvoke((EnumSIMCommandStatus o) => SIMCommandStatus = o, cmdState);
        }

        /// <summary>
        /// Ignores null input. Off _asyncDispatcher it sets OPERATION_INPROGRESS on the caller's
        /// thread and re-queues itself. On _asyncDispatcher it calls the SDK setter for the adapter
        /// type; a type not listed in the switch calls no setter but still updates the list.
        /// </summary>
        private void SetPreferredDevice(CDeviceInfo cDeviceInfo, EnumFormStatus statusToSet)
        {
            if (null != cDeviceInfo)
            {
                if (!_asyncDispatcher.CheckAccess())
                {
                    FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
                    _asyncDispatcher.BeginInvoke(SetPreferredDevice, cDeviceInfo, statusToSet);
                    return;
                }

                switch (cDeviceInfo.AdapterType)
                {
                    case EnumMediaType.WiFi:
                        SdkCache.Device.SetActiveWiFiAdapter(cDeviceInfo);
                        break;

                    case EnumMediaType.Ethernet:
                        SdkCache.Device.SetActiveEthernetAdapter(cDeviceInfo);
                        break;

                    case EnumMediaType.MobileData:
                        SdkCache.Device.SetActiveMobileDataAdapter(cDeviceInfo);
                        break;

                    case EnumMediaType.DSL:
                        SdkCache.Device.SetActiveDSLAdapter(cDeviceInfo);
                        break;
                }

                _log.Info("Preferred Device {0} set to {1}", cDeviceInfo.FriendlyName, cDeviceInfo.IsActive);

                // The list and FormStatus are changed on the UI Dispatcher after the SDK call has
                // returned.
                Dispatcher.BeginInvoke(UpdateActiveStateInList, cDeviceInfo, statusToSet);
            }
        }

        /// <summary>
        /// For each device of the same adapter type, only the one whose ID matches becomes active.
        /// The &amp;= clears SupportsRadioControl on every inactive device and leaves the active
        /// device's flag as it was. Example: A active, B chosen gives A.IsActive false and
        /// A.SupportsRadioControl false, while B keeps its current flag.
        /// </summary>
        private void UpdateActiveStateInList(CDeviceInfo cDeviceInfo, EnumFormStatus statusToSet)
        {
            foreach (Device device in DeviceList)
            {
                if (cDeviceInfo.AdapterType == device.MediaType)
                {
                    device.IsActive = (device.DeviceID == cDeviceInfo.Id);
                    device.SupportsRadioControl &= device.IsActive;
                }
            }

            FormStatus = statusToSet;
        }

        /// <summary>
        /// Listener for Radio Updates for Mobile Device
        /// </summary>
        private void OnRadioUpdate(CMBRadioEventArg eventArg)
        {
            // The SDK callback is moved onto the UI Dispatcher before any view-model state is
            // touched.
            Dispatcher.BeginInvoke(ProcessRadioUpdate, eventArg);
        }

        private void ProcessRadioUpdate(CMBRadioEventArg eventArg)
        {
            // Null events and events for other adapter types are ignored. IsHardwareSwitchOff
            // updates even when the device is not in the list; flight mode and the refresh apply
            // only to a listed device.
            if (null != eventArg && null != eventArg.DeviceInfo && EnumMediaType.MobileData == eventArg.DeviceInfo.AdapterType)
            {
                IsHardwareSwitchOff = (EnumRadioState.Off == eventArg.HWRadioState);
                Device device = GetDevice(eventArg.DeviceInfo.Id);
                if (null != device)
                {
                    device.IsFlightModeOn = (EnumRadioState.Off == eventArg.SWRadioState);
                    UpdateMDInfo();
                }
            }
        }

        #endregion
        #region Event Listeners

        /// <summary>
        /// First moves onto _asyncDispatcher, then forwards arrivals and removals for this
        /// MediaType to the UI Dispatcher. A mobile data view model refreshes its info on every
        /// device event, including events for other adapter types.
        /// </summary>
        private void OnDeviceUpdate(CDeviceEventArg eventArg)
        {
            if (!_asyncDispatcher.CheckAccess())
            {
                _asyncDispatcher.BeginInvoke(OnDeviceUpdate, eventArg);
                return;
            }

            if (eventArg.AdapterInfo.AdapterType == MediaType)
            {
                switch (eventArg.AdapterChangeType)
                {
                    case EnumAdapterChangeType.DEVICE_ARRIVED:
                        Dispatcher.BeginInvoke(OnDeviceArrived, eventArg.AdapterInfo);
                        break;

                    case EnumAdapterChangeType.DEVICE_REMOVED:
                        Dispatcher.BeginInvoke(OnDeviceRemoved, eventArg.AdapterInfo);
                        break;
                }
            }

            if (MediaType == EnumMediaType.MobileData)
            {
                UpdateMDDeviceInfo();
            }
        }

        /// <summary>
        /// Runs on the UI Dispatcher. A device whose ID is already listed is ignored. A new
        /// non-mobile device becomes both preferred and selected; a new mobile data device is
        /// selected only if it is already active.
        /// </summary>
        private void OnDeviceArrived(CDeviceInfo cDevice)
        {
            Dispatcher.VerifyAccess();

            Device device = _deviceBroker.Convert(cDevice);

            if (null == GetDevice(device.DeviceID))
            {
                _deviceList.Add(device);

                if (cDevice.AdapterType != EnumMediaType.MobileData)
                {
                    // Called from the UI thread, this sets OPERATION_INPROGRESS and hops to
                    // _asyncDispatcher. DEVICE_ARRIVED is set later by UpdateActiveStateInList.
                    SetPreferredDevice(cDevice, EnumFormStatus.DEVICE_ARRIVED);
                    SelectedDevice = device;
                }
                else
                {
                    FormStatus = EnumFormStatus.DEVICE_ARRIVED;

                    if (device.IsActive)
                    {
                        SelectedDevice = device;
                    }
                }
            }
        }

        /// <summary>
        /// An unknown ID is ignored. When the removed device was the active non-mobile one and
        /// others remain, the first remaining device becomes preferred and selected.
        /// </summary>
        private void OnDeviceRemoved(CDeviceInfo cDevice)
        {
            Dispatcher.VerifyAccess();

            Device device = GetDevice(cDevice.Id);

            if (null != device)
            {
                DeviceList.Remove(device);

                if (device.IsActive && DeviceList.Count > 0 && device.MediaType != EnumMediaType.MobileData)
                {
                    Device newDevice = DeviceList[0];
                    SetPreferredDevice(_deviceBroker.Convert(newDevice), EnumFormStatus.DEVICE_REMOVED);
                    SelectedDevice = newDevice;
                }

                // On the preferred-device path, FormStatus goes to OPERATION_INPROGRESS, then
                // DEVICE_REMOVED here, then DEVICE_REMOVED again once UpdateActiveStateInList
                // runs.
                FormStatus = EnumFormStatus.DEVICE_REMOVED;
            }
        }

        /// <summary>
        /// Event Listener for Mobile Broadband SIM events
        /// </summary>
        private void OnSIMStateUpdate(CSIMEventArg arg)
        {
            // The event argument is not read. Any SIM event triggers a full refresh.
            UpdateMDInfo();
        }

        private void MB_MainVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsMBConnectionActive":
                    // SetSIMCommandStatus verifies App.MbDispatcher access, so it is queued there
                    // rather than called on the event's thread.
                    App.MbDispatcher.BeginInvoke(SetSIMCommandStatus); // force a refresh of the SIMCommandStatus
                    break;
            }
        }
        #endregion

        /// <summary>
        /// A linear search using ==; it returns the first match, or null when none matches. It
        /// reads DeviceList, so callers use it on the UI Dispatcher.
        /// </summary>
        private Device GetDevice(AdapterId deviceId)
        {
            Device retVal = null;

            foreach (Device tempDevice in DeviceList)
            {
                if (deviceId == tempDevice.DeviceID)
                {
                    retVal = tempDevice;
                    break;
                }
            }
            return retVal;
        }

        public virtual void CommitChanges()
        {
        }

        #region Commands
        /// <summary>
        /// Each SIM handler passes one SIMPinHelper dialog to CallAndUpdateMDInfo.
        /// </summary>
        private void OnMBUnlockSIMCommand()
        {
            CallAndUpdateMDInfo(SIMPinHelper.Instance.UnlockSIMDialog);
        }
        private void OnMBEnableSIMCommand()
        {
            CallAndUpdateMDInfo(SIMPinHelper.Instance.EnablePINDialog);
        }
        private void OnMBDisableSIMCommand()
        {
            CallAndUpdateMDInfo(SIMPinHelper.Instance.DisablePINDialog);
        }
        private void OnMBChangePINCommand()
        {
            CallAndUpdateMDInfo(SIMPinHelper.Instance.ChangePINDialog);
        }
        private void OnMBUnPUKSIMCommand()
        {
            CallAndUpdateMDInfo(SIMPinHelper.Instance.UnPUKSIMDialog);
        }

        private void OnMBMEPUnlockCommand()
        {
            CallAndUpdateMDInfo(SIMPinHelper.Instance.UnlockMEPDialog);
        }

        private void OnMBMEPPUKCommand()
        {
            CallAndUpdateMDInfo(SIMPinHelper.Instance.UnPUKMEPDialog);
        }

        /// <summary>
        /// Runs the dialog on App.MbDispatcher with ParentWindow and a null device info. The bool
        /// result is discarded, and the info is refreshed inline afterwards whatever the dialog
        /// returned.
        /// </summary>
        private void CallAndUpdateMDInfo(Func<Window, CDeviceInfo, bool> callback)
        {
            App.MbDispatcher.BeginInvoke(
                (Func<Window, CDeviceInfo, bool> o) =>
                    {
                        o.Invoke(ParentWindow, null);
                        UpdateMDDeviceInfo();
                    }, callback);
        }
        #endregion
        #region Commands Setup

        /// <summary>
        /// CanExecute rules: flight mode needs a Device with SupportsRadioControl and eject needs
        /// one with SupportsEject. SetPreferred has no predicate. The SIM commands follow
        /// SIMCommandStatus: Unlock, Enable and UnPUK each enable one command, and Change enables
        /// both Disable and Change PIN.
        /// </summary>
        private void InitCommands()
        {
            SetFlightModeCommand = new RelayCommand(
                o =>
                    {
                        SetFlightMode((Device) o);
                    },
                o =>
                o is Device && ((Device) o).SupportsRadioControl);

            SetPreferredCommand = new RelayCommand(
                o => SetPreferred()
                );

            MBUnlockSIMCommand = new RelayCommand(
                o =>
                    {
                        OnMBUnlockSIMCommand();
                    },
                o => SIMCommandStatus == EnumSIMCommandStatus.Unlock
                );

            MBEnableSIMCommand = new RelayCommand(
                o =>
                    {
                        OnMBEnableSIMCommand();
                    },
                o => SIMCommandStatus == EnumSIMCommandStatus.Enable
                );

            MBDisableSIMCommand = new RelayCommand(
                o =>
                    {
                        OnMBDisableSIMCommand();
                    },
                o => SIMCommandStatus == EnumSIMCommandStatus.Change
                );

            MBChangePINCommand = new RelayCommand(
                o =>
                    {
                        OnMBChangePINCommand();
                    },
                o => SIMCommandStatus == EnumSIMCommandStatus.Change
                );

            MBUnPUKSIMCommand = new RelayCommand(
                o =>
                    {
                        OnMBUnPUKSIMCommand();
                    },
                o => SIMCommandStatus == EnumSIMCommandStatus.UnPUK
                );

            EjectCommand = new RelayCommand(
                o => EjectDevice((Device) o),
                o => o is Device && ((Device) o).SupportsEject
                );
        }

        /// <summary>
        /// Each command property is assigned once, by InitCommands in the constructor.
        /// </summary>
        public RelayCommand SetFlightModeCommand { get; private set; }

        public RelayCommand SetPreferredCommand { get; private set; }

        public RelayCommand MBUnlockSIMCommand { get; private set; }

        public RelayCommand MBEnableSIMCommand { get; private set; }

        public RelayCommand MBDisableSIMCommand { get; private set; }

        public RelayCommand MBChangePINCommand { get; private set; }

        public RelayCommand MBUnPUKSIMCommand { get; private set; }

        public RelayCommand EjectCommand { get; private set; }

        #endregion


    }
}
