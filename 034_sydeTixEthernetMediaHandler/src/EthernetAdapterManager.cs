/*
 * Manages the Ethernet adapters of the media layer and their lifecycle. Initialize sets up a
 * network collector, registers for Ethernet network events, and creates one ENetAdapter per
 * enumerated device, skipping devices excluded by adapter filter rules or recognized as 3G. It
 * then starts the background task, whose passes call ProcessDeviceArrived and
 * ProcessDeviceRemoved. Those methods update the adapter collection and re-pick the active device,
 * and whenever the active device changes they clear networks and call RefreshAvailableNetworks.
 * That call dispatches an EthernetNetworksAvailableEvent, which comes back through
 * OnEthernetNetworksUpdated and reaches the collector via _networkNotifier. UnInitialize undoes
 * these steps, starting with the task.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.NetworkStructs;

using sydeTix.Logger;

using sydeTix.AdapterCommon;

using sydeTix.galroLor;
using sydeTix.EventDispatchAndSink;

using sydeTix.GenericMediaHandler;
using sydeTix.MobilityService.Events;
using sydeTix.EngineDefinitions;
using sydeTix.Ethernet;
using sydeTix.Ethernet.Events;

namespace sydeTix.EthernetMediaHandler
{  
    internal partial class EthernetAdapterManager : AbstractAdapterManager
    {        
        /// <summary>
        /// This is null whenever the task is not running. The start and stop helpers test it, so
        /// calling either twice does nothing the second time.
        /// </summary>
        protected ENETAdapterManagerTask _deviceManagerTask;

        public EthernetAdapterManager()
            : base(EnumMediaType.Ethernet)
        {
            _log.Tag = "EAM: ";
        }

        /// <summary>
        /// The collector is wired up before notifications are registered, because
        /// OnEthernetNetworksUpdated invokes _networkNotifier without a null check. Adapters are
        /// created before the task starts, so the task's first comparison already sees a populated
        /// collection. The method always returns true.
        /// </summary>
        public override bool Initialize()
        {
            InitNetworkCollector();
            RegisterNotifications();
            CreateAdapters();
            StartDeviceManagerTask();

            // Apply device policy
            ApplyDevicePolicy();
            return true;
        }

        /// <summary>
        /// The task is stopped first so that no arrival or removal is processed during teardown.
        /// When the service itself is stopping, disconnectNetworks is false: with isStoppingService
        /// true, adapters are removed without their networks being disconnected.
        /// </summary>
        public override void UnInitialize(bool isStoppingService)
        {
            StopDeviceManagerTask();
            UnregisterNotifications();
            UnInitNetworkCollector();
            ClearNetworks();

            bool disconnectNetworks = !isStoppingService;
            _log.Info("Uninitializing {0}AdapterManager. DisconnectNetworks = {1}", _mediaType, disconnectNetworks);

            _availableAdapterCollection.RemoveAllGenericAdapter(disconnectNetworks);
        }

        /// <summary>
        /// Dispatches an EthernetNetworksEvent carrying a null list.
        /// </summary>
        private void ClearNetworks()
        {
            EthernetNetworksEvent evt = new EthernetNetworksEvent(null);
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        public override bool StartUp()
        {
            // This returns true whether or not a network list was dispatched.
            RefreshAvailableNetworks();
            return true;
        }

        public override void Shutdown()
        {
        }

        /// <summary>
        /// Holds the collector's CollectNetworks between InitNetworkCollector and
        /// UnInitNetworkCollector.
        /// </summary>
        private event NetworksDelegate _networkNotifier;
        private EthernetNetworkCollector _networkCollector;
        /// <summary>
        /// The store is created and initialized lazily by CreateAdapters and then kept.
        /// ProcessDeviceArrived applies filter rules only while it and its Config are non-null.
        /// </summary>
        private AdapterFilterConfigStore _store;

        private void InitNetworkCollector()
        {
            _networkCollector = new EthernetNetworkCollector();
            _networkNotifier += new NetworksDelegate(_networkCollector.CollectNetworks);
        }

        private void UnInitNetworkCollector()
        {
            // Removing a newly built delegate works because delegate removal matches on target and
            // method. This must happen before _networkCollector is set to null, since building the
            // delegate reads that field.
            _networkNotifier -= new NetworksDelegate(_networkCollector.CollectNetworks);
            _networkCollector = null;
        }

        private void StartDeviceManagerTask()
        {
            if (null == _deviceManagerTask)
            {
                _deviceManagerTask = new ENETAdapterManagerTask(this);
                _deviceManagerTask.Start();
            }
        }

        private void StopDeviceManagerTask()
        {
            if (null != _deviceManagerTask)
            {
                // Dispose unsubscribes the task from device events and stops it, and the field is
                // cleared so StartDeviceManagerTask can create a new task later.
                _deviceManagerTask.Dispose();
                _deviceManagerTask = null;
            }
        }

        protected virtual void RegisterNotifications()
        {
            MobilityEngineEventDispatcher.RegisterEvent(new EthernetNetworksUpdatedDelegate(OnEthernetNetworksUpdated));
        }

        protected virtual void UnregisterNotifications()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(new EthernetNetworksUpdatedDelegate(OnEthernetNetworksUpdated));
        }

        /// <summary>
        /// This method needs to be called whenever a new adapter arrives/preferred adapter selection changes.
        /// This method will retrieve the current available networks and dispatch an EthernetNetworksAvailableEvent
        /// which will inform the NetworkCollector to make a network update.
        /// </summary>
        internal void RefreshAvailableNetworks()
        {
            // The method returns quietly when there is no active device, when the active id has no
            // adapter in the collection, or when GetScanList fails. The adapter is used as an
            // ENetAdapter, the type InitAdapterForDevice creates.
            Debug.Assert(null != _activeDeviceId);

            if (null == _activeDeviceId)
            {
                return;
            }
            
            GenericAdapter adapter = null;
                  
            if (GetAdapterByID(_activeDeviceId, out adapter))
            {
                ENetAdapter enetAdapter = adapter as ENetAdapter;
                NetworkList networkList = null;
                
                if (EnumErrorCode.ERROR_SUCCESS == enetAdapter.GetScanList(ref networkList))
                {
                    // dispatch an event that says we got the network list...
                    EthernetNetworksAvailableEvent evt = new EthernetNetworksAvailableEvent(networkList, adapter.DeviceInfo.Id);
                    MobilityEngineEventDispatcher.DispatchEvent(evt);
                }
            }
        }

        /// <summary>
        /// Categorization failures do not stop creation: the adapter falls back to IsExternal true
        /// and the current time as its arrival time. Only a failed Attach discards the adapter,
        /// which is returned as null together with Attach's error code.
        /// </summary>
        private EnumErrorCode InitAdapterForDevice(GenericDeviceInfo device, out GenericAdapter adapter)
        {
            EnumErrorCode retval = EnumErrorCode.ERROR_SUCCESS;
            adapter = new ENetAdapter(device);
            try
            {
                adapter.DeviceInfo.IsExternal = DeviceCategorizer.isExternal(device.Description);
                adapter.DeviceInfo.ArrivalDateTime = DeviceCategorizer.ArrivalDateTime(device.Id);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                _log.Info("Exception thrown, setting adapter '{0}' IsExternal to true", adapter.DeviceInfo.Id);
                adapter.DeviceInfo.IsExternal = true;
                adapter.DeviceInfo.ArrivalDateTime = System.DateTime.Now;
            }
            retval = adapter.Attach();
            if (EnumErrorCode.ERROR_SUCCESS != retval)
            {
                _log.Error("Failed to create Ethernet adapter for device {0}", device.Description);
                adapter = null;
            }
            return retval;
        }

        /// <summary>
        /// For each device, the filters whose Media is "ethernet" (case-insensitive) are searched
        /// for a MatchString whose Content is a case-insensitive substring of the device
        /// description. The first such match decides, and the search stops there. An Operation of
        /// "create" forces creation even past the 3G check, while any other or empty Operation
        /// skips the device. For example, with Content "usb" and Operation empty, "USB Ethernet
        /// Adapter" is skipped. ProcessDeviceArrived repeats these rules for hot-plugged devices,
        /// so both copies must change together. An exception ends the loop for all remaining
        /// devices.
        /// </summary>
        protected override void CreateAdapters()
        {
            _log.Info("Creating adapters for media type <{0}>", _mediaType);
            try
            {
                if (null == _store)
                {
                    _store = new AdapterFilterConfigStore();
                    _store.Initialize();
                }
                IAbstractDeviceEnumerator enumerator = GetDeviceEnumerator();
                List<GenericDeviceInfo> devices = enumerator.GetDevices();
                // A null list (enumeration failed) and an empty list are treated alike: no
                // adapters are created.
                if (null == devices || devices.Count == 0)
                {
                    _log.Info("No devices available for media type <{0}>", _mediaType);
                    return;
                }

                foreach (GenericDeviceInfo device in devices)
                {
                    bool skip = false;
                    bool force = false;
                    if (_store != null && _store.Config != null)
                    {
                        foreach (AdapterFilter adapterFilter in _store.Config.AdapterFilters)
                        {
                            if (adapterFilter.Media.ToLower() == "ethernet"
                                && adapterFilter.MatchStrings != null)
                            {
                                foreach (MatchString matchString in adapterFilter.MatchStrings)
                                {
                                    if (device.Description.ToLower().Contains(matchString.Content.ToLower()))
                                    {
                                        if (!String.IsNullOrEmpty(matchString.Operation) && matchString.Operation.ToLower() == "create")
                                        {
                                            force = true;
                                            break;
                                        }
                                        else
                                        {
                                            skip = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (force || skip) break;
                        }
                    }
                    if (skip)
                    {
                        _log.Info("Skipping the adapter {0} since it is in adapterfilter.xml", device.Description);
                        continue;
                    }
                    if (!force && Is3GDualAdapter(device))
                    {
                        _log.Info("Filtering Device: <{0}> - pointing to 3G device", device.Description);
                        continue;
                    }

                    EnumErrorCode status = AddAdapterForDevice(device);
                    if (EnumErrorCode.ERROR_SUCCESS != status)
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
        /// The adapter joins AvailableAdapters only when creation succeeded. Radio-change
        /// notification is registered only for adapters that implement IDetectRadioChange.
        /// </summary>
        private EnumErrorCode AddAdapterForDevice(GenericDeviceInfo device)
        {
            EnumErrorCode status = EnumErrorCode.ERROR_SUCCESS;

            GenericAdapter adapter = null;
            status = CreateAdapterForDevice(device, out adapter);
            if (EnumErrorCode.ERROR_SUCCESS == status && adapter != null)
            {
                base.AvailableAdapters.AddAdapter(adapter);
                if (adapter is IDetectRadioChange)
                {
                    IDetectRadioChange detectRadioChange = adapter as IDetectRadioChange;
                    detectRadioChange.RegisterRadioChangeNotification(OnRadioChangeNotification);
                }
            }

            return status;
        }

        /// <summary>
        /// Link-change notification is registered here, before AddAdapterForDevice puts the adapter
        /// into the collection.
        /// </summary>
        private EnumErrorCode CreateAdapterForDevice(GenericDeviceInfo device, out GenericAdapter adapter)
        {
            adapter = null;
            EnumErrorCode status = InitAdapterForDevice(device, out adapter);
            if (EnumErrorCode.ERROR_SUCCESS == status && adapter != null)
            {
                ENetAdapter enetAdapter = adapter as ENetAdapter;
                enetAdapter.RegisterENetNotification(OnLinkChangeNotification);
            }

            return status;
        }

        /// <summary>
        /// A null device is never treated as 3G. Otherwise the answer comes from MBDeviceValidator
        /// for the device description, and each outcome is logged.
        /// </summary>
        private bool Is3GDualAdapter(GenericDeviceInfo device)
        {
            if (null == device)
            {
                return false;
            }

            _log.Info("Checking if device <{0}> points to a 3G device", device.Description);
            bool retval = MBDeviceValidator.Instance.IsValidMBDevice(device.Description, true);
            if (retval)
            {
                _log.Info("device <{0}> pointed to a 3G device", device.Description);
            }
            else
            {
                _log.Info("device <{0}> is not a 3G device", device.Description);
            }
            return retval;
        }

        /// <summary>
        /// Every call returns a new enumerator, so each scan lists devices afresh.
        /// </summary>
        public override IAbstractDeviceEnumerator GetDeviceEnumerator()
        {
            return new EthernetDeviceEnumerator();
        }

        public override IAbstractDeviceSelector GetDeviceSelector()
        {
            IAbstractDeviceSelector selector = new EthernetDeviceSelector(_availableAdapterCollection);
            return selector;
        }


        // process arrival events...
        public virtual void ProcessDeviceArrived(params GenericDeviceInfo[] devices)
        {
            List<DeviceEventArg> args;
            ProcessDeviceArrived(devices, out args);

            if (false == IsActiveDeviceInUse())
            {
                List<GenericAdapter> adapterList = new List<GenericAdapter>();
                foreach (GenericDeviceInfo info in devices)
                {
                    GenericAdapter adapter;
                    if (base.AvailableAdapters.GetAdapterByID(info.Id, out adapter))
                    {
                        adapterList.Add(adapter);
                    }
                }
                IAbstractDeviceSelector selector = GetDeviceSelector();
                if (null != selector)
                {
                    AdapterId currentPreferred = this.ActiveDeviceId;
                    GenericAdapter autoSelected = selector.AutoSelectDevice(adapterList);
                    if (string.IsNullOrEmpty(CurrentUserUtils.GetCurrentLoggedInUsername()) && autoSelected != null)
                        _activeDeviceId = autoSelected.DeviceInfo.Id;
                    else
                        _activeDeviceId = selector.GetPreferredDevice();
                    AdapterId newPreferred = this.ActiveDeviceId;

                    // Networks are cleared and rescanned only when the active id actually changed.
                    if (currentPreferred != newPreferred)
                    {
                        _log.Info("New device arrived, setting device {0} as preferred", newPreferred.ToString());
                        ClearNetworks();
                        RefreshAvailableNetworks();
                    }
                }
            }

            FireDeviceChangeNotification(args);
        }

        protected void ProcessDeviceArrived(GenericDeviceInfo[] devices, out List<DeviceEventArg> args)
        {
            args = new List<DeviceEventArg>();
            foreach (GenericDeviceInfo device in devices)
            {
                bool skip = false;
                bool force = false;

                GenericAdapter adapter;
                // An arrival for an id that already has an adapter is ignored, so a repeated event
                // never creates a second adapter.
                if (base.AvailableAdapters.GetAdapterByID(device.Id, out adapter) &&
                    null != adapter)
                {
                    _log.Info("Got event DeviceArrived for the adapter that already exists in the collection, ignoring the event...");
                    continue;
                }
                else
                {
                    if (_store != null && _store.Config != null)
                    {
                        foreach (AdapterFilter adapterFilter in _store.Config.AdapterFilters)
                        {
                            if (adapterFilter.Media.ToLower() == "ethernet"
                                && adapterFilter.MatchStrings != null)
                            {
                                foreach (MatchString matchString in adapterFilter.MatchStrings)
                                {
                                    if (device.Description.ToLower().Contains(matchString.Content.ToLower()))
                                    {
                                        if (!String.IsNullOrEmpty(matchString.Operation) && matchString.Operation.ToLower() == "create")
                                        {
                                            force = true;
                                            break;
                                        }
                                        else
                                        {
                                            skip = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (force || skip) break;
                        }
                    }
                    if (skip)
                    {
                        _log.Info("Skipping the adapter {0} since it is in adapterfilter.xml", device.Description);
                        continue;
                    }
                    if (!force && Is3GDualAdapter(device))
                    {
                        _log.Info("Filtering Device: <{0}> - pointing to 3G device", device.Description);
                        continue;
                    }
                    AddAdapterForDevice(device);
                    // An event argument is built and the adapter notified only if the adapter is
                    // now in the collection. A device whose creation failed therefore produces no
                    // DeviceArrived argument.
                    if (base.AvailableAdapters.GetAdapterByID(device.Id, out adapter))
                    {
                        DeviceEventArg arg = new DeviceEventArg();
                        arg.DeviceEvent = EnumDeviceEvent.DeviceArrived;
                        arg.DeviceGUID = device.Id;
                        arg.DeviceInfo = device;
                        adapter.Notify(arg);
                        args.Add(arg);
                    }
                }
            }
        }

        public void ProcessDeviceRemoved(params AdapterId[] guids)
        {
            List<DeviceEventArg> args;
            // After removal, the active device is always re-chosen from the remaining adapters.
            // The active id is taken from GetPreferredDevice, and the return value of
            // AutoSelectDevice is not used.
            ProcessDeviceRemoved(guids, out args);

            IAbstractDeviceSelector selector = GetDeviceSelector();
            if (null != selector)
            {
                AdapterId currentPreferred = this.ActiveDeviceId;
                selector.AutoSelectDevice(base.AvailableAdapters.AdapterList);
                _activeDeviceId = selector.GetPreferredDevice();
                AdapterId newPreferred = this.ActiveDeviceId;

                if (currentPreferred != newPreferred)
                {
                    ClearNetworks();
                    RefreshAvailableNetworks();
                }
            }

            FireDeviceChangeNotification(args);
        }

        /// <summary>
        /// Null ids and ids with no adapter are skipped. Each removal runs in its own try block, so
        /// an exception for one id is logged and the rest are still processed.
        /// </summary>
        protected void ProcessDeviceRemoved(AdapterId[] guids, out List<DeviceEventArg> args)
        {
            args = new List<DeviceEventArg>();
            foreach (AdapterId guid in guids)
            {
                try
                {
                    GenericAdapter adapter;
                    if (null != guid &&
                        base.AvailableAdapters.GetAdapterByID(guid, out adapter))
                    {
                        // The adapter leaves the collection before it is notified and detached, so
                        // lookups made during notification no longer find it.
                        _availableAdapterCollection.RemoveAdapter(adapter);
                        GenericAdapter removedAdapter = adapter;

                        DeviceEventArg arg = new DeviceEventArg();
                        arg.DeviceEvent = EnumDeviceEvent.DeviceRemoved;
                        arg.DeviceGUID = guid;
                        arg.DeviceInfo = removedAdapter.DeviceInfo;
                        adapter.Notify(arg);
                        args.Add(arg);
                        adapter.Detach();
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }
        }


        // Event retrieval support code...
        // -------------------------------
        protected delegate void EthernetNetworksUpdatedDelegate(EthernetNetworksAvailableEvent evt);
        
        /// <summary>
        /// Handler for the EthernetNetworksAvailable event. When this is received we notify the network
        /// collector object that it needs to collect a new list of available networks from the
        /// list of available adapters.
        /// </summary>
        protected void OnEthernetNetworksUpdated(EthernetNetworksAvailableEvent evt)
        {
            if (null == evt)
            {
                return;
            }
            
            // if the device id of this update is for the active adapter then
            // we will inform our list of event handlers that the network update
            // has occurred.
            if (true == IsActiveDevice(evt.DeviceId))
            {                
                _log.Verbose("Received networks : {0}", (null != evt.EthernetNetworkList) ? evt.EthernetNetworkList.Count : 0);
                _networkNotifier(evt.EthernetNetworkList);
            }
        }

        /// <summary>
        /// Returns true if the preferred ENET adapter is connected to a network 
        /// </summary>
        private bool IsActiveDeviceInUse()
        {
            if (null == _activeDeviceId)
            {
                return false;
            }

            GenericAdapter adapter = null;
            if (base.AvailableAdapters.GetAdapterByID(_activeDeviceId, out adapter))
            {
                ENetAdapter enetAdapter = adapter as ENetAdapter;
                if (enetAdapter.LinkState != EnumAdapterLinkState.Undefined &&
                    enetAdapter.LinkState != EnumAdapterLinkState.LinkDown)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The base class accepts or rejects the change. Networks are cleared and rescanned only
        /// when the active device actually changed, and a rejected id returns false with nothing
        /// refreshed.
        /// </summary>
        public override bool SetPreferredAdapter(AdapterId adapterId)
        {
            AdapterId previousDevice = base.ActiveDeviceId;
            if (!base.SetPreferredAdapter(adapterId))
            {
                return false;
            }
            
            AdapterId newDevice = base.ActiveDeviceId;
            if (previousDevice != newDevice)
            {
                ClearNetworks();
                RefreshAvailableNetworks();
            }
            return true;
        }
    }
}
