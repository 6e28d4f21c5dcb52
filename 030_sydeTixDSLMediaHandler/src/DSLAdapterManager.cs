using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.DSL.Events;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.GenericMediaHandler;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;
using sydeTix.RasAdapter;
using System;
using System.Collections.Generic;

// tabSize=4 indentSize=4
namespace sydeTix.DSLMediaHandler
{
    internal partial class DSLAdapterManager : AbstractAdapterManager
    {
        /// <summary>
        /// Signature of the handler registered with the engine event dispatcher for DSL network
        /// updates; registration and unregistration each build a new instance of this delegate
        /// around the same method.
        /// </summary>
        protected delegate void DSLNetworksUpdatedDelegate(DSLNetworksAvailableEvent evt);
        private event NetworkStructs.NetworksDelegate _networkNotifier;
          
        private DSLNetworkCollector _networkCollector;

        private void InitNetworkCollector() {
            _networkCollector = new DSLNetworkCollector();
            _networkNotifier += new NetworkStructs.NetworksDelegate(_networkCollector.CollectNetworks);
        }

        private void UnInitNetworkCollector() {
            _networkNotifier -= new NetworkStructs.NetworksDelegate(_networkCollector.CollectNetworks);
            _networkCollector = null;
        }

        /// <summary>
        /// DSL keeps no list of ignored devices: every PPPoE device the enumerator finds may be
        /// selected, so a DSL adapter needs no work of its own before selection.
        /// </summary>
        private void DoAdapterSpecificWork(GenericAdapter adapter) {
        }
        /// <summary>
        /// Adapter manager for DSL devices. It builds one DSLAdapter per enumerated DSL device,
        /// applies the configured service name to the first adapter, and forwards network updates
        /// from the active device.
        /// </summary>
        public DSLAdapterManager()
            : base(EnumMediaType.DSL)
        {
            _log.Tag = "DAM: ";
        }
        #region Init/Uninit
        /// <summary>
        /// Order matters here: adapters are created and the service name applied before the network
        /// collector and the dispatcher registration exist, so no network update can arrive for an
        /// adapter that is not yet in the collection. This method always reports success, even when
        /// no device was found.
        /// </summary>
        public override bool Initialize() {
            StartDeviceManagerTask();
            InitNetworkCollector();
            RegisterNotifications();
            return true;
        }

        /// <summary>
        /// Teardown runs in the reverse order of Initialize. Networks are cleared before adapters
        /// are removed, so listeners see an empty list while the adapters still exist.
        /// </summary>
        public override void UnInitialize(bool isStoppingService) {
            StopDeviceManagerTask();

            UnregisterNotifications();
            UnInitNetworkCollector();
            ClearNetworks();
            
            // When the service itself is stopping, the adapters are removed without disconnecting
            // their networks. A plain uninitialize also disconnects them.
            bool disconnectNetworks = !isStoppingService;
            _log.Info("Uninitializing {0}AdapterManager. DisconnectNetworks = {1}", _mediaType, disconnectNetworks);
            _availableAdapterCollection.RemoveAllGenericAdapter(disconnectNetworks);
        }
        
        private void ClearNetworks(){
            // A null list is sent as the "no DSL networks" signal, the same value the
            // characterizer sends when it receives an empty or null list.
            DSLNetworksEvent evt = new DSLNetworksEvent(null);
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }
        
        #endregion Init/Uninit
        
        #region Event notification

        protected virtual void RegisterNotifications() {
            MobilityEngineEventDispatcher.RegisterEvent(new DSLNetworksUpdatedDelegate(OnDSLNetworksUpdated));
        }

        protected virtual void UnregisterNotifications() {
            MobilityEngineEventDispatcher.UnregisterEvent(new DSLNetworksUpdatedDelegate(OnDSLNetworksUpdated));
        }

        #endregion Event notification

        #region Startup / Shutdown

        public override bool StartUp() {
            ApplyDevicePolicy();

            return true;
        }

        public override void Shutdown() {
        }



        #endregion Startup / Shutdown
        #region Adapter creation

        /// <summary>
        /// Runs synchronously inside Initialize. The service name needs the adapters in the
        /// collection, so CreateAdapters must run before InitDSLServiceName.
        /// </summary>
        private void StartDeviceManagerTask() {
            CreateAdapters();
            InitDSLServiceName();
        }

        private void StopDeviceManagerTask() {
        }

        /// <summary>
        /// Enumerates DSL devices and adds an adapter for each one. A failure for one device is
        /// logged and the loop moves on to the next. An exception, or a null or empty device list,
        /// leaves the collection as it was built so far without throwing to the caller.
        /// </summary>
        protected override void CreateAdapters() {
            _log.Info("Creating {0} adapters", _mediaType);

            try {
                IAbstractDeviceEnumerator enumerator = GetDeviceEnumerator();
                List<GenericDeviceInfo> devices = enumerator.GetDevices();

                if (devices == null || devices.Count == 0) {
                    _log.Info("No devices available for media type <{0}>", _mediaType);
                    return;
                }

                foreach (GenericDeviceInfo device in devices) {
                    EnumErrorCode err = AddAdapterForDevice(device);
                    if (err != EnumErrorCode.ERROR_SUCCESS) {
                        _log.Error("Failed to create adapter for device {0}", device.Description);
                        continue;
                    }
                }
            }
            catch (Exception ex) {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Adds the adapter to the collection only when creation returns ERROR_SUCCESS and an adapter
        /// exists. A failed Attach therefore leaves nothing in the collection, and the error code
        /// goes back to the caller.
        /// </summary>
        private EnumErrorCode AddAdapterForDevice(GenericDeviceInfo device) {
            EnumErrorCode ret = EnumErrorCode.ERROR_FAIL;

            GenericAdapter adapter = null;
            ret = CreateAdapterForDevice(device, out adapter);

            if (ret == EnumErrorCode.ERROR_SUCCESS && adapter != null) {
                AvailableAdapters.AddAdapter(adapter);

                //call this before the Radio Notifications are registered to avoid auto selection of
                //insignificatnt adapters listed in the IgnoredList..
                DoAdapterSpecificWork(adapter);

                // Only adapters that implement IDetectRadioChange get a radio callback, and it is
                // registered last, after the adapter-specific work.
                if (adapter is IDetectRadioChange) {
                    IDetectRadioChange radioDetect = adapter as IDetectRadioChange;
                    radioDetect.RegisterRadioChangeNotification(OnRadioChangeNotification);
                }
            }

            return ret;
        }

        private EnumErrorCode CreateAdapterForDevice(GenericDeviceInfo device, out GenericAdapter adapter) {
            EnumErrorCode err = InitAdapterForDevice(device, out adapter);

            return err;
        }

        // initialize adapter
        private EnumErrorCode InitAdapterForDevice(GenericDeviceInfo device, out GenericAdapter adapter) {
            EnumErrorCode status = EnumErrorCode.ERROR_SUCCESS;

            adapter = new sydeTix.RasAdapter.DSLAdapter(device);

            try {
                adapter.DeviceInfo.IsExternal = false;
                adapter.DeviceInfo.ArrivalDateTime = DateTime.Now;
            }
            catch (Exception e) {
                _log.Error(e);
                _log.Info("Exception thrown, setting adapter '{0}' IsExternal to true", adapter.DeviceInfo.Id);
                adapter.DeviceInfo.IsExternal = true;
                adapter.DeviceInfo.ArrivalDateTime = DateTime.Now;

            }
            status = adapter.Attach();
            return status;
        }


        #endregion Adapter creation

        #region Adapter collection

        /// <summary>
        /// A new enumerator and a new selector are built on every call; neither one is cached.
        /// </summary>
        public override IAbstractDeviceEnumerator GetDeviceEnumerator() {
            IAbstractDeviceEnumerator deviceEnumerator = new DSLDeviceEnumerator();

            return deviceEnumerator;
        }

        public override IAbstractDeviceSelector GetDeviceSelector() {
            IAbstractDeviceSelector deviceSelector = new DSLDeviceSelector(_availableAdapterCollection);

            return deviceSelector;
        }

        /// <summary>
        /// The service name goes only to the first adapter in the collection, and only when that
        /// adapter is a DSLAdapter. A user preference that is missing or empty falls back to the
        /// admin setting. A non-empty admin value is then saved as the user preference, so later
        /// reads find it there.
        /// </summary>
        private void InitDSLServiceName() {
            ConfigManager configManager = ConfigManager.ConfigManagerInstance;
            string preferredServiceName = string.Empty;
            DSLAdapter adapter = null;
            if (0 == AvailableAdapters.AdapterList.Count) {
                _log.Error("Unable to initialize DSL service name, since there are no supporting devices for DSL");
                return;
            }

            //As of again we can take whatever device we have in the list. This needs to be fixed when we ever decide name DSL 
            //for multiple adapters.
            GenericAdapter baseAdapter = AvailableAdapters.AdapterList[0];
            adapter = baseAdapter as DSLAdapter;
            string adapterName = baseAdapter.DeviceInfo.FriendlyName;

            if (null == adapter) {
                return;
            }
            
            // Returns false when no user preference exists, and returns true with an empty value
            // when the preference exists but is blank. Both cases take the admin fallback below.
            if (configManager.GetUserPrefDSLServiceName(out preferredServiceName))
            {
                if (string.IsNullOrEmpty(preferredServiceName)) {
                    preferredServiceName = configManager.GetAdminConfigDSLServiceName();
                    if (!string.IsNullOrEmpty(preferredServiceName)) {
                        configManager.SetUserPrefDSLServiceName(preferredServiceName);
                    }
                }
            }
            else
            {
                preferredServiceName = configManager.GetAdminConfigDSLServiceName();
                if (!string.IsNullOrEmpty(preferredServiceName)) {
                    configManager.SetUserPrefDSLServiceName(preferredServiceName);
                }
            }
            if (null != adapter)
            {
                // An empty resolved name leaves the adapter's existing ServiceName unchanged.
                if (!String.IsNullOrEmpty(preferredServiceName))
                {
                    adapter.ServiceName = preferredServiceName;
                }
             }
        }



        /*-------------------------------
        * ProcessDeviceArrived
		* DESCRIPTION: On arrival of multiple devices, loop through the list, 
		* and add the device to mediahandler's list of device
		* by calling AddAdapterForDevice. After the  devices are processed pass it on to device selector
		* to take proper action. For, instance in DSL manager, since new settings have to be 
		* applied on arrival of device pass it on to device selector to take the proper action
		* NOTE: NAM needs the validdevices list to be arranged according to list of device in devicewatcher
		* 
		* 
		* PARAMETERS: 
		*     devices	- IN	List of generic device to pass tot he device selector(if an available device). 
		*     
		* RETURN VALUE: None
		*---------------------------------*/
        public void ProcessDeviceArrived(params GenericDeviceInfo[] devices) {
            List<DeviceEventArg> args = null;
            ProcessDeviceArrived(devices, out args);

            // Only devices that actually ended up in the collection are passed to the selector,
            // and they keep the order of the devices argument. A device whose adapter could not be
            // created is left out.
            List<GenericAdapter> validAvailadapters = new List<GenericAdapter>();
            GenericAdapter adapter;
            foreach (GenericDeviceInfo device in devices) {
                adapter = null;
                if (AvailableAdapters.GetAdapterByID(device.Id, out adapter)) {
                    validAvailadapters.Add(adapter);
                }
            }

            {
                IAbstractDeviceSelector deviceSelector = GetDeviceSelector();
                if (deviceSelector != null) {
                    deviceSelector.AutoSelectDevice(validAvailadapters);
                }

                // send device change notification in the same order the OS notified us
                FireDeviceChangeNotification(args);
            }
        }

        /// <summary>
        /// Devices already in the collection are skipped, so a duplicate arrival produces no event.
        /// An event is built only if the adapter was really added, so args may be shorter than
        /// devices.
        /// </summary>
        protected void ProcessDeviceArrived(GenericDeviceInfo[] devices, out List<DeviceEventArg> args) {
            args = new List<DeviceEventArg>();

            GenericAdapter adapter = null;
            foreach (GenericDeviceInfo device in devices)
            {
                if (AvailableAdapters.GetAdapterByID(device.Id, out adapter) && adapter != null)
                {
                    _log.Info("Got event DeviceArrived for the adapter that already exists in the collection, ignoring the event...");
                }
                else
                {
                    AddAdapterForDevice(device);
                    if (AvailableAdapters.GetAdapterByID(device.Id, out adapter))
                    {
                        DeviceEventArg e = new DeviceEventArg();
                        e.DeviceEvent = EnumDeviceEvent.DeviceArrived;
                        e.DeviceGUID = device.Id;
                        e.DeviceInfo = device;

                        // Notify the DSLAdapter about the arrival, so the
                        // DSL Adapter can perform the correct actions necessary.
                        adapter.Notify(e);

                        args.Add(e);
                    }
                }
            }
        }

        /*-------------------------------
		* ProcessDeviceRemoved
		* DESCRIPTION: On removal of multiple device obtain the proper media handler, 
		* and delete the device from mediahandler's list of adapter
		* by calling DeleteAdapterForDevice. After the  devices are processed pass it on to device selector
		* to take proper action. For, instance in DSL manager, since new settings have to be 
		* applied on removal of device pass it on to device selector to take the proper action
		* 
		* 
		* PARAMETERS: 
		*     guids	- IN	List of guids to pass tot he device selector(if an available device). 
		*     
		* RETURN VALUE: None
		*---------------------------------*/
        public void ProcessDeviceRemoved(params AdapterId[] guids) {
            List<DeviceEventArg> args = null;
            ProcessDeviceRemoved(guids, out args);

            // After a removal the selector gets every remaining adapter, not just a subset.
            // Notifications go out only after the selection has been made.
            IAbstractDeviceSelector deviceSelector = GetDeviceSelector();
            if (deviceSelector != null) {
                deviceSelector.AutoSelectDevice(AvailableAdapters.AdapterList);
            }

            // send device change notification in the same order the OS notified us
            FireDeviceChangeNotification(args);
        }

        protected void ProcessDeviceRemoved(AdapterId[] guids, out List<DeviceEventArg> args) {
            args = new List<DeviceEventArg>();

            foreach (AdapterId guid in guids) {
                try {
                    if (guid != null) {
                        GenericAdapter removedAdapter = null;
                        // Unknown or null ids are skipped without any event. Each id has its own
                        // try block, so one failure does not stop the rest.
                        if (AvailableAdapters.GetAdapterByID(guid, out removedAdapter)) {
                            // The adapter is taken out of the collection before it is notified and
                            // detached, so anything reacting to the notification no longer finds
                            // it there.
                            _availableAdapterCollection.RemoveAdapter(removedAdapter);

                            GenericAdapter adapter = removedAdapter;
                            DeviceEventArg e = new DeviceEventArg();
                            e.DeviceEvent = EnumDeviceEvent.DeviceRemoved;
                            e.DeviceGUID = guid;
                            e.DeviceInfo = adapter.DeviceInfo;

                            // Notify the DSLAdapter about the removal, so the
                            // DSL Adapter can perform the correct actions necessary.
                            removedAdapter.Notify(e);

                            args.Add(e);

                            removedAdapter.Detach();
                        }
                    }
                }
                catch (Exception exp) {
                    _log.Error(exp);
                }
            }
        }

        /// <summary>
        /// Networks from a device that is not the active one are dropped. The list handed on may be
        /// null.
        /// </summary>
        protected void OnDSLNetworksUpdated(DSLNetworksAvailableEvent evt) {
            if(evt == null) {
                return;
            }

            if (IsActiveDevice(evt.DeviceId)) {
                _log.Verbose("Received networks : {0}", (evt.DSLNetworkList != null)? evt.DSLNetworkList.Count : 0);
                _networkNotifier(evt.DSLNetworkList);
            }        

        }


        #endregion Adapter collection

        /// <summary>
        /// Background task that reacts to OS device events by re-enumerating devices and comparing
        /// the result with the adapter collection. Flags set on the watcher thread are read on the
        /// task thread, which is why they are volatile.
        /// </summary>
        protected class DSLAdapterManagerTask : MobilityEngineTask
        {
            private DSLAdapterManager _adapterManager;
            private int _arrivedScanRetry;
            private volatile bool _adaptersArrived;
            private int _removedScanRetry;
            private volatile bool _adaptersRemoved;

            private AppLog _log = new AppLog(String.Empty, true);

            internal DSLAdapterManagerTask(AbstractAdapterManager adapterManager)
                : base("DSLAdapterManagerTask") {
                _adapterManager = (DSLAdapterManager)adapterManager;
                DeviceWatcher.Instance.DeviceChangeEvent += OnOSDeviceChange;

                // adapter may take a while to arrive/disappear, poll faster (200ms) just to see
                // if there's a device
                SleepInterval = 200;
            }

            public override void Initialize() {
                // do nothing here
            }

            public override void Continue() {
                List<GenericDeviceInfo> removedDevices = new List<GenericDeviceInfo>();
                List<AdapterId> arrivedDevices = new List<AdapterId>();
                // Nothing is enumerated unless an OS event has set a flag since the last pass.
                if(_adaptersArrived || _adaptersRemoved) {
                    _log.Info("Task processing device events: arrived {0}, removed {1}", _adaptersArrived, _adaptersRemoved);
                    List<GenericDeviceInfo> devices = null;
                    
                    IAbstractDeviceEnumerator deviceEnum = _adapterManager.GetDeviceEnumerator();
                    bool arrivedPending = _adaptersArrived;
                    _adaptersArrived = false;
                    devices = deviceEnum.GetDevices();
                    Logic.Assert(devices != null);
                    if (devices != null) {
                        if (arrivedPending) {
                            foreach (GenericDeviceInfo device in devices) {
                                // WWAN devices are excluded from the arrival comparison.
                                if (device.Media != EnumMediaType.MobileData) {
                                    GenericAdapter adapter = null;
                                    // see if the adapter already exists
                                    if (!_adapterManager.AvailableAdapters.GetAdapterByID(device.Id, out adapter)) {
                                        // if the adapter does not exist, but it actually arrived, add it to the list and use it later
                                        removedDevices.Add(device);
                                        arrivedPending = false;
                                    }
                                }
                            }
                            if (arrivedPending) {
                                _log.Info("Task did not find arrived adapter");
                                // The check is a post-increment compared with >= 3, so the flag
                                // is raised again after passes that find nothing (counter values
                                // 0 to 2) and stays down on the next, which also resets the counter.
                                if (_arrivedScanRetry++ >= 3) {
                                    _arrivedScanRetry = 0;
                                } else {
                                    _adaptersArrived = true;
                                }
                            }
                        }
                        if (_adaptersRemoved) {
                            // scan currently available adapters, see if they are also in the list of actual devices
                            foreach (GenericAdapter adapter in _adapterManager.AvailableAdapters.AdapterList) {
                                // This relies on GenericDeviceInfo equality to match an adapter's
                                // device against the freshly enumerated list.
                                if (!devices.Contains(adapter.DeviceInfo)) {
                                    // add to removed list to be used later
                                    arrivedDevices.Add(adapter.DeviceInfo.Id);
                                    // don't try again
                                    _adaptersRemoved = false;
                                }
                            }
                            if (_adaptersRemoved) {
                                _log.Info("Task did not find removed adapter");
                                if (_removedScanRetry++ >= 3) {
                                    _adaptersRemoved = false;
                                    _removedScanRetry = 0;
                                }
                            }
                        }
                    }
                }
                if (removedDevices.Count > 0) {
                    _adapterManager.ProcessDeviceArrived(removedDevices.ToArray());
                }
                if (arrivedDevices.Count > 0) {
                    _adapterManager.ProcessDeviceRemoved(arrivedDevices.ToArray());
                }
                // The base call runs on every pass, whether or not any device was processed.
                base.Continue();
            }

            /// <summary>
            /// Arrival and removal only set a flag and wake the task. The actual work happens in
            /// Continue on the task's thread; all other event types are ignored.
            /// </summary>
            private void OnOSDeviceChange(object sender, sydeTix.galroLor.DeviceEvent evt) {
                _log.Info("Task received device event - {0}, {1}", evt.Type, evt.Name);
                switch (evt.Type) {
                    case DeviceEventType.DeviceArrival:
                        _adaptersArrived = true;
                        ContinueNow();
                        break;
                    case DeviceEventType.DeviceRemoval:
                        _adaptersRemoved = true;
                        ContinueNow();
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// The handler is unsubscribed before the task stops, so the watcher does not call into
            /// a stopped task.
            /// </summary>
            public override void Dispose() {
                DeviceWatcher.Instance.DeviceChangeEvent -= OnOSDeviceChange;
                Stop();
                base.Dispose();
            }
        }

     
      }
}
