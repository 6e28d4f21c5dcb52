/*
 * Keeps the set of mobile-data adapters in step with the devices the MBHelper singleton reports.
 * Initialize starts the helper, subscribes to its device-change notifications, connects a network
 * collector to a private event, registers for network-update events and creates an adapter for
 * each device found. Arrival and removal notifications are posted to a background task, which
 * rebuilds the adapter collection, reconciles the preferred flag, picks the active device through
 * a selector and dispatches change and SIM-state events. Network lists reported for the active
 * device go through the private event to the collector. UnInitialize undoes Initialize and removes
 * all adapters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.GenericMediaHandler;
using sydeTix.MB;
using sydeTix.AdapterCommon;
using sydeTix.Constants;
using sydeTix.MB.Events;
using sydeTix.EventDispatchAndSink;
using sydeTix.BasicStructs;
using sydeTix.NetworkStructs;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;
using sydeTix.EngineDefinitions;
using sydeTix.AdapterCommon.Events;
using sydeTix.galroLor;
using Microsoft.Win32;
using sydeTix.ConfigMgr;

namespace sydeTix.MBMediaHandler
{
    /// <summary>
    /// Adapter manager for EnumMediaType.MobileData; _availableAdapterCollection,
    /// AvailableAdapters, _activeDeviceId, _mediaType and FireDeviceChangeNotification are
    /// inherited from AbstractAdapterManager.
    /// </summary>
    class MBAdapterManager : AbstractAdapterManager
    {
        #region Internal MBAdapterManagerTask Class

        /// <summary>
        /// Worker task that runs the device arrival and removal callbacks posted by
        /// OnDeviceNotifierEvent, so that adapter rebuilding happens on this task and not inside
        /// the notifier's callback.
        /// </summary>
        protected class MBAdapterManagerTask : MobilityEngineTask
        {
            private MBAdapterManager _adapterManager;
            private IAppLog _log = new AppLog("", true);

            internal MBAdapterManagerTask(AbstractAdapterManager adapterManager)
                : base("MBAdapterManagerTask")
            {
                // The cast throws InvalidCastException if the task is given any
                // AbstractAdapterManager other than an MBAdapterManager.
                _adapterManager = (MBAdapterManager)(adapterManager);
                SleepInterval = 200;
            }

            public override void Initialize()
            {
            }

            public override void Continue()
            {
                base.Continue();
            }
            public override void Dispose()
            {
                // Stops the task before the base disposal, so StopDeviceManagerTask only has to
                // call Dispose to end it.
                Stop();
                base.Dispose();
            }
        }
        #endregion

        #region Protected and Private Data Members

        /// <summary>
        /// Created by StartDeviceManagerTask or StartUp, whichever runs first, and reset to null by
        /// StopDeviceManagerTask; while it is null, OnDeviceNotifierEvent drops every device event.
        /// </summary>
        protected MBAdapterManagerTask _deviceManagerTask;
        /// <summary>
        /// Set only after the helper has initialized; UnInitialize reads it to decide whether to
        /// restore the sleep/hibernate state.
        /// </summary>
        private bool _mbInitialized = false;
        /// <summary>
        /// Guards StartUp and Shutdown so that a repeated call of either does nothing.
        /// </summary>
        private bool _mbStarted = false;
        
        #endregion

        #region Network Collector

        protected delegate void MBNetworksUpdatedDelegate(MBNetworksAvailableEvent evt);
        /// <summary>
        /// Private event used by OnMBNetworksUpdated; the collector subscribed in
        /// InitNetworkCollector is its only handler in this class.
        /// </summary>
        private event NetworkStructs.MBNetworksDelegate _networkNotifier;
        private MBNetworkCollector _networkCollector;
        private void InitNetworkCollector()
        {
            _networkCollector = new MBNetworkCollector();
            _networkNotifier += new NetworkStructs.MBNetworksDelegate(_networkCollector.CollectMBNetworks);
        }
        private void UnInitNetworkCollector()
        {
            // A new delegate to the same method on the same target compares equal to the one
            // added, so this removes the subscription; it has to run before the collector
            // reference is cleared.
            _networkNotifier -= new NetworkStructs.MBNetworksDelegate(_networkCollector.CollectMBNetworks);
            _networkCollector = null;
        }
        #endregion

        #region Constructor

        public MBAdapterManager()
            : base(EnumMediaType.MobileData)
        {
            _log.Tag = "MBAM: ";
        }

        #endregion

        #region Public and Protected Methods

        /// <summary>
        /// Order matters here. The device notifier is registered before the task exists, but
        /// OnDeviceNotifierEvent needs _deviceManagerTask, which StartDeviceManagerTask creates
        /// last. A notification arriving in between finds the task null and is dropped.
        /// </summary>
        public override bool Initialize()
        {
            // If the helper fails to start, the method returns false before the collector, event
            // registration, task or adapters are set up, and _mbInitialized stays false.
            if (MBHelper.Instance.Initialize())
            {
                MBHelper.Instance.RegisterDeviceChangeNotification(OnDeviceNotifierEvent);
                _mbInitialized = true;
                
            }
            else
            {
                _log.Error("Failed to startup MobileData system");
                return false;
            }
            InitNetworkCollector();            
            RegisterNotifications();
            // Creates the task and then an adapter for each device present at this moment.
            StartDeviceManagerTask();
            return true;
        }

        public override void UnInitialize(bool isStoppingService)
        {
            UnregisterNotifications();
            UnInitNetworkCollector();
            // Clears the network list held by listeners before the helper and the adapters go
            // away.
            ClearNetworks();
            // The sleep/hibernate state is restored only when the helper had been initialized and
            // the service itself is not stopping.
            if (_mbInitialized && !isStoppingService)
            {
                MBHelper.SetSleepHibernateState(true);
            }
            MBHelper.Instance.Dispose();
            MBHelper.Instance.UnregisterDeviceChangeNotification(OnDeviceNotifierEvent);
            // The flag handed to RemoveAllGenericAdapter is the inverse of isStoppingService: true
            // for a plain uninitialize, false when the service stops.
            bool DisconnectNetworks = !isStoppingService;
            _log.Info("Uninitializing {0}AdapterManager. DisconnectNetworks = {1}", _mediaType, DisconnectNetworks);
            _availableAdapterCollection.RemoveAllGenericAdapter(DisconnectNetworks);            
            _mbInitialized = false;            
        }

        private void ClearNetworks()
        {
            // Sends the same event type that the characterizer dispatches with its results, here
            // with a null list, matching what the characterizer sends when it has no networks.
            MBNetworksEvent evt = new MBNetworksEvent(null);
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }


        /// <summary>
        /// Creates the task only if Initialize did not already; ApplyDevicePolicy runs on the first
        /// call after construction or Shutdown, and the method returns true in every case.
        /// </summary>
        public override bool StartUp()
        {
            if (!_mbStarted)
            {
                _mbStarted = true;
                if (_deviceManagerTask == null)
                {
                    _deviceManagerTask = new MBAdapterManagerTask(this);
                    _deviceManagerTask.Start();
                }
                ApplyDevicePolicy();
            }
            return true;
        }

        /// <summary>
        /// Stops the helper's functionality and then disposes the task; a later StartUp creates a
        /// fresh task.
        /// </summary>
        public override void Shutdown()
        {
            if (_mbStarted)
            {
                _mbStarted = false;
                MBHelper.Instance.ShutDownMBFunctionality();
                StopDeviceManagerTask();
            }
        }

        /// <summary>
        /// Starts the task only if none exists, but always goes on to enumerate devices and create
        /// adapters.
        /// </summary>
        protected virtual void StartDeviceManagerTask()
        {
            if (_deviceManagerTask == null)
            {
                _deviceManagerTask = new MBAdapterManagerTask(this);
                _deviceManagerTask.Start();
            }

            CreateAdapters();
        }

        protected virtual void StopDeviceManagerTask()
        {
            if (_deviceManagerTask != null)
            {
                _deviceManagerTask.Dispose();
                _deviceManagerTask = null;
            }
        }

        /// <summary>
        /// A device whose adapter cannot be created is logged and the loop moves on; an exception
        /// ends the loop and is logged without being rethrown.
        /// </summary>
        protected override void CreateAdapters()
        {
            _log.Info(@"Creating adapters for media type <{0}>", _mediaType);

            try
            {
                IAbstractDeviceEnumerator enumerator = GetDeviceEnumerator();
                List<GenericDeviceInfo> devices = enumerator.GetDevices();
                // The enumerator returns null when the helper throws, which is handled here the
                // same as finding no devices.
                if (devices == null || devices.Count == 0)
                {
                    _log.Info("No devices available for media type <{0}>", _mediaType);
                    return;
                }

                foreach (GenericDeviceInfo device in devices)
                {
                    EnumErrorCode createResult = AddAdapterForDevice(device);
                    
                    if (createResult != EnumErrorCode.ERROR_SUCCESS)
                    {
                        _log.Error("Failed to create adapter for device {0}", device.Description);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Only an ERROR_SUCCESS result with a non-null adapter adds the adapter to the collection,
        /// and only adapters implementing IDetectRadioChange get the base radio-change handler; the
        /// error code is returned either way.
        /// </summary>
        private EnumErrorCode AddAdapterForDevice(GenericDeviceInfo device, bool bForceAdd = false)
        {
            EnumErrorCode err = EnumErrorCode.ERROR_FAIL;
            GenericAdapter newAdapter;
            err = CreateAdapterForDevice(device, out newAdapter, bForceAdd);
            if (err == EnumErrorCode.ERROR_SUCCESS && newAdapter != null)
            {
                base.AvailableAdapters.AddAdapter(newAdapter);
                if ((newAdapter) is IDetectRadioChange)
                {
                    IDetectRadioChange detector = newAdapter as IDetectRadioChange;
                    detector.RegisterRadioChangeNotification(base.OnRadioChangeNotification);
                }
            }
            return err;
        }

        /// <summary>
        /// Pass-through to InitAdapterForDevice with the force flag unchanged.
        /// </summary>
        private EnumErrorCode CreateAdapterForDevice(GenericDeviceInfo device, out GenericAdapter adapter, bool bForceCreate = false)
        {
            return InitAdapterForDevice(device, out adapter, bForceCreate);
        }

        /// <summary>
        /// Opens and attaches the adapter; the result is Attach's error code, except ERROR_FAIL
        /// when OpenDevice returns null.
        /// </summary>
        private EnumErrorCode InitAdapterForDevice(GenericDeviceInfo device, out GenericAdapter adapter, bool bForceInitialize = false)
        {
            EnumErrorCode err = EnumErrorCode.ERROR_FAIL;

            if (device.IsPreferred)
            {
                // User preferences for a preferred device are reloaded before the device is
                // opened.
                ConfigManager.ConfigManagerInstance.ReloadUserPrefByDevice(device.Id.ToString());
            }
            adapter = MBHelper.Instance.OpenDevice(device, bForceInitialize);

            if (adapter == null)
            {
                _log.Error("InitAdapterForDevice: Fail to create adapter : {0}",device.Id.ToString());
                return EnumErrorCode.ERROR_FAIL;
            }

            try
            {
                // If the arrival time cannot be read, the error is logged and the current time is
                // used, so attaching still goes ahead.
                adapter.DeviceInfo.ArrivalDateTime = DeviceCategorizer.ArrivalDateTime(device.Id);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                adapter.DeviceInfo.ArrivalDateTime = DateTime.Now;
            }
            
            err = adapter.Attach();
            return err;
        }

        /// <summary>
        /// A new enumerator is returned on each call; it holds no cached device list.
        /// </summary>
        public override IAbstractDeviceEnumerator GetDeviceEnumerator()
        {
            return new MBDeviceEnumerator();
        }

        public override IAbstractDeviceSelector GetDeviceSelector()
        {
            // Each selector is built over the live adapter collection, so it sees the additions
            // and removals made before it is requested.
            return new MBDeviceSelector(_availableAdapterCollection);
        }

        private void FireUpdateSIMStateEvent(AdapterId adapterID, string adapterName)
        {
            string msg = EnumMobilityEngineEvent.UpdateSIMState.ToString();
            MobilityEngineEventDispatcher.DispatchEvent(new UpdateSIMStateEvent(msg, adapterID, adapterName));
        }
        /// <summary>
        /// Dispatches only for MobileData; any other media type does nothing.
        /// </summary>
        private void FireUpdateMBRadioStateEvent(EnumMediaType mediaType, AdapterId adapterID, string adapterName)
        {
            if (mediaType == EnumMediaType.MobileData)
            {
                string msg = EnumMobilityEngineEvent.UpdateMBRadioState.ToString();
                MobilityEngineEventDispatcher.DispatchEvent(new UpdateMBRadioStateEvent(msg, adapterID, adapterName));
            }
        }

        /// <summary>
        /// Treats DeviceInfoList as the full set of current devices: with adapters for A and B and
        /// a list of B and C, A is removed, B is rebuilt and C is added.
        /// </summary>
        public void ProcessDeviceArrived(List<GenericDeviceInfo> DeviceInfoList)
        {
            _log.Info(@"ProcessDeviceArrived : {0}", DeviceInfoList.Count);
            List<DeviceEventArg> args;
            ProcessDeviceArrived(DeviceInfoList, out args);
            List<GenericAdapter> adapterList = new List<GenericAdapter>();
            GenericAdapter adapter;
            foreach (GenericDeviceInfo info in DeviceInfoList)
            {
                // Only devices that ended up with an adapter and are marked preferred are offered
                // to the selector.
                if (base.AvailableAdapters.GetAdapterByID(info.Id, out adapter) && info.IsPreferred)
                {
                    adapterList.Add(adapter);
                }
            }
            IAbstractDeviceSelector selector = GetDeviceSelector();
            if (selector != null)
            {
                GenericAdapter autoSelectedAdapter = selector.AutoSelectDevice(adapterList);
                // With nobody logged in and a device auto-selected, that device becomes active;
                // otherwise the selector's preferred device does, although AutoSelectDevice has
                // still run.
                if (string.IsNullOrEmpty(CurrentUserUtils.GetCurrentLoggedInUsername()) && autoSelectedAdapter != null)
                {
                    _activeDeviceId = autoSelectedAdapter.DeviceInfo.Id;
                }
                else
                {
                _activeDeviceId = selector.GetPreferredDevice();
            }
            }
            // The change notification goes out first, then one SIM-state event for each reported
            // device, including any device whose adapter could not be created.
            FireDeviceChangeNotification(args);
            foreach (GenericDeviceInfo info in DeviceInfoList)
            {
                FireUpdateSIMStateEvent(info.Id, info.FriendlyName);
            }                        
        }

        protected void ProcessDeviceArrived(List<GenericDeviceInfo> deviceInfoList, out List<DeviceEventArg> args)
        {
            args = new List<DeviceEventArg>();

            List<GenericDeviceInfo> removedDevices = new List<GenericDeviceInfo>();
            // Any adapter whose device id is absent from the new list is handed to the removal
            // path first.
            foreach (GenericAdapter adapter in base.AvailableAdapters.AdapterList)
            {
                if (null == deviceInfoList.Find(o => (o.Id == adapter.DeviceInfo.Id)))
                {
                    removedDevices.Add(adapter.DeviceInfo);
                }
            }

            if (removedDevices.Count > 0)
            {
                ProcessDeviceRemoved(removedDevices);
            }

            // Keeps a single preferred adapter: if the list marks Y preferred, an adapter X that
            // is also marked preferred loses the flag, and the adapter whose id matches a
            // preferred entry gains it.
            foreach (GenericAdapter adapter in base.AvailableAdapters.AdapterList)
            {
                foreach(GenericDeviceInfo dinfo in deviceInfoList)
                {
                    if (adapter.DeviceInfo.IsPreferred && dinfo.IsPreferred && adapter.DeviceInfo.Id != dinfo.Id)
                    {
                        adapter.DeviceInfo.IsPreferred = false;
                    }
                    else if (adapter.DeviceInfo.Id == dinfo.Id && dinfo.IsPreferred)
                    {
                        adapter.DeviceInfo.IsPreferred = true;
                    }
                }
            }
            
            // Every listed device's existing adapter is dropped and created again; DeviceArrived
            // is sent, and an argument recorded, only when the new adapter made it into the
            // collection.
            foreach (GenericDeviceInfo info in deviceInfoList)
            {
                GenericAdapter adapter;
                if (base.AvailableAdapters.GetAdapterByID(info.Id, out adapter))
                {
                    if (adapter != null)
                    {
                        // Removed without a DeviceRemoved notification, because the device is
                        // still present.
                        base.AvailableAdapters.RemoveAdapter(adapter);
                    }
                }

                AddAdapterForDevice(info);

                if (base.AvailableAdapters.GetAdapterByID(info.Id, out adapter))
                {
                    DeviceEventArg deviceEventArg = new DeviceEventArg();
                    deviceEventArg.DeviceEvent = EnumDeviceEvent.DeviceArrived;
                    deviceEventArg.DeviceGUID = info.Id;
                    deviceEventArg.DeviceInfo = info;
                    adapter.Notify(deviceEventArg);
                    args.Add(deviceEventArg);
                }
            }
        }

        /// <summary>
        /// After removal the selector re-runs auto-selection over the remaining adapters, and the
        /// adapter of its preferred device is flagged preferred.
        /// </summary>
        public void ProcessDeviceRemoved(List<GenericDeviceInfo> DeviceInfoList)
        {
            List<DeviceEventArg> args = null;
            _log.Info(@"ProcessDeviceRemoved : {0}", DeviceInfoList.Count);

            ProcessDeviceRemoved(DeviceInfoList, out args);
            IAbstractDeviceSelector selector = GetDeviceSelector();
            if (selector != null)
            {
                selector.AutoSelectDevice(base.AvailableAdapters.AdapterList);
                _activeDeviceId = selector.GetPreferredDevice();
                // Skipped when there is no preferred device or no adapters remain.
                if (_activeDeviceId != null && base.AvailableAdapters.AdapterList.Count > 0)
                {
                    base.AvailableAdapters.AdapterList.Find(o => o.DeviceInfo.Id == _activeDeviceId).DeviceInfo.IsPreferred = true;
                }
            }
            FireDeviceChangeNotification(args);         
        }

        protected virtual void RegisterNotifications()
        {
            MobilityEngineEventDispatcher.RegisterEvent(new MBNetworksUpdatedDelegate(OnMBNetworksUpdated));
        }

        protected virtual void UnregisterNotifications()
        {
            // A fresh delegate for the same method and target compares equal to the registered
            // one.
            MobilityEngineEventDispatcher.UnregisterEvent(new MBNetworksUpdatedDelegate(OnMBNetworksUpdated));
        }

        /// <summary>
        /// Null events and lists from any device other than the active one are ignored; the list
        /// reaches the collector synchronously through the event.
        /// </summary>
        protected void OnMBNetworksUpdated(MBNetworksAvailableEvent evt)
        {
            if (evt == null)
            {
                return;
            }
            
            if (IsActiveDevice(evt.DeviceId))
            {
                _networkNotifier(evt.MBNetworkList);
            }
        }

        /// <summary>
        /// Each device with a non-null id and an existing adapter has that adapter removed and
        /// notified with DeviceRemoved; devices without an adapter are skipped, and an exception
        /// for one device is logged while the loop continues.
        /// </summary>
        protected void ProcessDeviceRemoved(List<GenericDeviceInfo> DeviceInfoList, out List<DeviceEventArg> args)
        {
            args = new List<DeviceEventArg>();

            foreach (GenericDeviceInfo info in DeviceInfoList)
            {
                try
                {
                    if (info.Id != null)
                    {
                        GenericAdapter tmpAdapter = null;

                        if (base.AvailableAdapters.GetAdapterByID(info.Id, out tmpAdapter))
                        {
                            _availableAdapterCollection.RemoveAdapter(tmpAdapter);
                            GenericAdapter removedAdapter = tmpAdapter;
                            DeviceEventArg deviceEventArg = new DeviceEventArg();
                            deviceEventArg.DeviceEvent = EnumDeviceEvent.DeviceRemoved;
                            deviceEventArg.DeviceGUID = info.Id;
                            // Takes the adapter's own DeviceInfo rather than the incoming one, so
                            // listeners get the details the adapter was holding.
                            deviceEventArg.DeviceInfo = removedAdapter.DeviceInfo;
                            tmpAdapter.Notify(deviceEventArg);
                            args.Add(deviceEventArg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    continue;
                }
            }
        }

        protected void OnDeviceNotifierEvent(DeviceEventArgEx eventArg)
        {
            // Copies the field once so that the null check and PostCallback use the same reference
            // even if StopDeviceManagerTask clears the field meanwhile.
            MBAdapterManagerTask task = _deviceManagerTask;
            if (eventArg != null && task != null)
            {
                switch (eventArg.DeviceEvent)
                {
                    case EnumDeviceEvent.DeviceArrived:
                        // DeviceInfo is passed as the callback state and cast back to a device
                        // list when the task runs it.
                        task.PostCallback((o) => ProcessDeviceArrived((List<GenericDeviceInfo>)o), eventArg.DeviceInfo);
                        break;
                    case EnumDeviceEvent.DeviceRemoved:
                        task.PostCallback((o) => ProcessDeviceRemoved((List<GenericDeviceInfo>)o), eventArg.DeviceInfo);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Runs the base post-logon update, then reloads the configurations with a false argument.
        /// </summary>
        public override void DoPostLogonUpdate()
        {
            base.DoPostLogonUpdate();
            _log.Info("Reloading MBconfiguration - start");
            ConfigManager.ConfigManagerInstance.ReloadMBConfigurations(false);
            _log.Info("Reloading MBconfiguration - finish");
        }
        #endregion
    }
}
