/*
 * Manages the WiFi adapters for the media handler and publishes the active adapter's scan results.
 * Initialize subscribes a WiFiNetworkCollector to a private event, registers for scan-result and
 * brown-list events on the engine dispatcher, creates one adapter per enumerated device, and then
 * starts a background task that turns OS device changes into ProcessDeviceArrived and
 * ProcessDeviceRemoved calls. Scan data travels from RefreshAvailableNetworks to the dispatcher as
 * a WifiNetworksAvailableEvent, then to OnWifiNetworksUpdated, then to the collector, and only
 * events from the active device get through. Whenever the active device changes, the network list
 * is cleared and rescanned. Each new adapter is seeded with NB network names and gets
 * GetWiFiNetwork as its callback for building network and credential objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using sydeTix.Constants;
using sydeTix.AdapterCommon;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.WiFi;
using sydeTix.BasicStructs;
using sydeTix.WiFi.NonBroadcast;
using sydeTix.Logger;
using sydeTix.NetworkAssess;
using sydeTix.OCRConfigMgr;
using sydeTix.ConfigMgr.BrownList;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.EngineDefinitions;
using sydeTix.NetworkStructs;
using sydeTix.GenericMediaHandler;
using sydeTix.MobilityService.Events;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.EngineConfigData;
using sydeTix.WiFi.Events;

namespace sydeTix.WiFiMediaHandler
{
	internal partial class WiFiAdapterManager : AbstractAdapterManager
	{
        /// <summary>
        /// Background task that watches OS device changes. StartDeviceManagerTask creates it and
        /// StopDeviceManagerTask disposes it, and it is null whenever no task is running.
        /// </summary>
        protected WiFiAdapterManagerTask _deviceManagerTask = null;

        protected delegate void WifiNetworksUpdatedDelegate(WifiNetworksAvailableEvent evt);
        /// <summary>
        /// Carries scan lists to the collector. InitNetworkCollector subscribes it, and
        /// OnWifiNetworksUpdated raises it only for the active device.
        /// </summary>
        private event NetworksDelegate _networkNotifier;

        private WiFiNetworkCollector _networkCollector;

        /// <summary>
        /// Runs first in Initialize, so the event already has a subscriber before the dispatcher
        /// can deliver any scan results.
        /// </summary>
        private void InitNetworkCollector()
        {
            _networkCollector = new WiFiNetworkCollector();
            _networkNotifier += new NetworksDelegate(_networkCollector.CollectNetworks);
        }

        private void UnInitNetworkCollector()
        {
            // A new delegate instance still removes the earlier subscription, because delegate
            // equality compares target and method. This line must run before the field is nulled,
            // since it reads _networkCollector.
            _networkNotifier -= new NetworksDelegate(_networkCollector.CollectNetworks);
            _networkCollector = null;
        }

		public WiFiAdapterManager() :
			base(EnumMediaType.WiFi)
		{
            _log.Tag = "WAM: ";
            
        }

		/// <summary>
		/// The device task starts only after CreateAdapters, so its arrival check against
		/// AvailableAdapters already sees the initial adapters. Always returns true.
		/// </summary>
		public override bool Initialize()
		{
			InitNetworkCollector();
			RegisterNotifications();
            CreateAdapters();
            StartDeviceManagerTask();
            ApplyDevicePolicy();
			return true;
		}

		public override void UnInitialize(bool isStoppingService)
		{
            // The task is stopped first, so no device-change processing runs while notifications,
            // networks and adapters are being torn down.
            StopDeviceManagerTask();

			UnregisterNotifications();
			UnInitNetworkCollector();
            ClearNetworks();

            // When the service itself is stopping, false is passed and adapters are removed
            // without being told to disconnect. Any other uninitialize passes true.
            bool disconnectAdaptersOnExit = !isStoppingService;
			_log.Info("Uninitializing {0}AdapterManager. DisconnectNetworks = {1}", _mediaType, disconnectAdaptersOnExit);
            _availableAdapterCollection.RemoveAllGenericAdapter(disconnectAdaptersOnExit);
		}

        /// <summary>
        /// Publishes a WiFiNetworksEvent with a null list. It is used on UnInitialize and just
        /// before each rescan that follows a change of active device.
        /// </summary>
        private void ClearNetworks()
        {
            WiFiNetworksEvent networksEvent = new WiFiNetworksEvent(null);
            MobilityEngineEventDispatcher.DispatchEvent(networksEvent);
        }

		/// <summary>
		/// Only triggers publication of the current scan list. Returns true even when there is no
		/// active device and nothing is published.
		/// </summary>
		public override bool StartUp()
		{
			RefreshAvailableNetworks();
			return true;
		}

		public override void Shutdown()
		{
		}

		#region registration methods

        /// <summary>
        /// Idempotent: a call made while a task already exists does nothing, so at most one task
        /// runs.
        /// </summary>
        protected virtual void StartDeviceManagerTask()
		{
			if (null == _deviceManagerTask)
			{
				_deviceManagerTask = new WiFiAdapterManagerTask(this);
				_deviceManagerTask.Start();
			}		
		}

        protected virtual void StopDeviceManagerTask()
        {
            if (null != _deviceManagerTask)
            {
                _deviceManagerTask.Dispose();
                _deviceManagerTask = null;
            }
        }

        protected virtual void RegisterNotifications()
        {
            // UnregisterNotifications removes these two handlers in reverse order.
            MobilityEngineEventDispatcher.RegisterEvent(new WifiNetworksUpdatedDelegate(OnWifiNetworksUpdated));
            MobilityEngineEventDispatcher.RegisterEvent(new ConfigMgr.BrownList.BrownListEventDelegate(BrownListEventHandler));
        }

		protected virtual void UnregisterNotifications()
		{
            MobilityEngineEventDispatcher.UnregisterEvent(new ConfigMgr.BrownList.BrownListEventDelegate(BrownListEventHandler));
            MobilityEngineEventDispatcher.UnregisterEvent(new WifiNetworksUpdatedDelegate(OnWifiNetworksUpdated));
		}
		
		#endregion

		#region methods to access networks

		/// <summary>
		/// Gets the active adapter's scan list and publishes it as a WifiNetworksAvailableEvent
		/// tagged with that adapter's id; OnWifiNetworksUpdated is registered to receive this event
		/// type. Nothing is published when there is no active device, when the id is not in the
		/// collection, or when GetScanList returns anything other than ERROR_SUCCESS.
		/// </summary>
		internal void RefreshAvailableNetworks()
		{
			if (null == _activeDeviceId)
			{
				return;
			}

			GenericAdapter adapter = null;
			if (GetAdapterByID(_activeDeviceId, out adapter))
			{
				WifiAdapter wifiadapter = adapter as WifiAdapter;

                sydeTix.NetworkStructs.NetworkList networkList = null;
				if (EnumErrorCode.ERROR_SUCCESS == wifiadapter.GetScanList(ref networkList))
				{
                    WifiNetworksAvailableEvent networksEvent = new WifiNetworksAvailableEvent(networkList, adapter.DeviceInfo.Id);
                    MobilityEngineEventDispatcher.DispatchEvent(networksEvent);
				}					
			}
		}

		#endregion

		/// <summary>
		/// A null or empty device list is logged and ends the method. A device that fails is logged
		/// and the loop moves on, but an exception from enumeration or creation abandons the
		/// remaining devices and is logged, not rethrown.
		/// </summary>
		protected override void CreateAdapters()
        {
            _log.Info("Creating {0} adapters", _mediaType);

			try
			{
                IAbstractDeviceEnumerator deviceEnumerator = GetDeviceEnumerator();
                List<GenericDeviceInfo> listOfDevices = deviceEnumerator.GetDevices();

				if (null == listOfDevices || 0 == listOfDevices.Count)
				{
					_log.Info("No devices available for media type <{0}>", _mediaType);
					return;
				}

				foreach (GenericDeviceInfo genericDevice in listOfDevices)
				{
                    EnumErrorCode nRetVal = AddAdapterForDevice(genericDevice);

					if (EnumErrorCode.ERROR_SUCCESS != nRetVal)
					{
						_log.Error("Failed to create adapter for device {0}", genericDevice.Description);
					}
				}
			}
			catch (Exception e)
			{
				_log.Error(e);
			}
		}

        /// <summary>
        /// The adapter is added to AvailableAdapters only on ERROR_SUCCESS with a non-null adapter.
        /// Adapters that implement IDetectRadioChange are then subscribed to
        /// OnRadioChangeNotification. The creation code is returned, so callers can see a failure
        /// even though nothing was added.
        /// </summary>
        public EnumErrorCode AddAdapterForDevice(GenericDeviceInfo device)
		{
            GenericAdapter adapter = null;
            EnumErrorCode nRetVal = CreateAdapterForDevice(device, out adapter);
            if (EnumErrorCode.ERROR_SUCCESS == nRetVal && null != adapter)
            {
                AvailableAdapters.AddAdapter(adapter);
                if (adapter is IDetectRadioChange)
                {
                    IDetectRadioChange radioDetector = (adapter as IDetectRadioChange);
                    radioDetector.RegisterRadioChangeNotification(new RadioChangeDelegate(OnRadioChangeNotification));
                }
            }
            return nRetVal;

        }

        /// <summary>
        /// Virtual hook that lets a derived manager replace how an adapter is built for a device.
        /// </summary>
        protected virtual EnumErrorCode CreateAdapterForDevice(GenericDeviceInfo device, out GenericAdapter adapter)
		{
            return InitAdapterForDevice(device, out adapter);
        }

        /// <summary>
        /// Builds a WifiAdapter, classifies it as external or built-in, attaches it and seeds its
        /// NB data. The out adapter is left null when Attach fails, so AddAdapterForDevice skips
        /// it.
        /// </summary>
        private EnumErrorCode InitAdapterForDevice(GenericDeviceInfo device, out GenericAdapter adapter)
        {
            EnumErrorCode nRetVal = EnumErrorCode.ERROR_FAIL;

            adapter = new WifiAdapter(device);
            try
            {
                // If categorization or the IWiFiAdapter cast throws, the catch block marks the
                // adapter as external with an arrival time of now, and Attach still runs.
                adapter.DeviceInfo.IsExternal = DeviceCategorizer.isExternal(device.Description);
                adapter.DeviceInfo.ArrivalDateTime = DeviceCategorizer.ArrivalDateTime(device.Id);
                
                // set the val. of IsAnyMediaLinked.
                IWiFiAdapter wifioperate = adapter as IWiFiAdapter;
                wifioperate.IsAnyMediaLinked = _isAnyMediaLinked;
            }
            catch (Exception exp)
            {
                _log.Error(exp);
                _log.Info("Exception thrown, setting adapter '{0}' IsExternal to true", adapter.DeviceInfo.Id);

                // in case of exception, we mark the adapter as USB dongle.
                adapter.DeviceInfo.IsExternal = true;
                adapter.DeviceInfo.ArrivalDateTime = DateTime.Now;
            }

            // The result of Attach becomes the return value of the method.
            nRetVal = adapter.Attach();
            // NB setup runs at this point whatever Attach returned; the check below only decides
            // whether the adapter is handed back.
            UpdateNBInfoForAdapter(adapter as WifiAdapter);

            if (EnumErrorCode.ERROR_SUCCESS != nRetVal)
            {
                _log.Error("Failed to create Wifi adapter for device {0}", device.Description);
                adapter = null;
            }

            return nRetVal;
        }

        public override IAbstractDeviceEnumerator GetDeviceEnumerator()
        {
            // A new enumerator is made on every call. The device task also uses it to list the
            // current devices for its comparison.
            return new WiFiDeviceEnumerator();
        }

		public override IAbstractDeviceSelector GetDeviceSelector()
		{
			// The selector is built over the live adapter collection, so it sees every add and
			// remove made before the call.
			return new WiFiDeviceSelector(_availableAdapterCollection);
		}

        #region device change handlers

        /// <summary>
        /// Public entry used by the device task. New adapters are added first. A new active device
        /// is picked only when the current active adapter has no link (missing, Undefined or
        /// LinkDown). If no user is logged in, the selector's auto pick among the just-arrived
        /// adapters wins; otherwise the selector's preferred device is used. The device-change
        /// notification fires in every case.
        /// </summary>
        public virtual void ProcessDeviceArrived(params GenericDeviceInfo[] devices)
        {
            List<DeviceEventArg> deviceArgs = null;
            ProcessDeviceArrived(devices, out deviceArgs);

            // An adapter that currently has a link stays active; a newly plugged adapter does not
            // take over from it.
            if (IsActiveDeviceInUse() == false)
            {
                // Only devices whose adapters were actually added appear in this list, because a
                // failed creation leaves no entry to look up.
                List<GenericAdapter> addedAdapterList = new List<GenericAdapter>();
                foreach (GenericDeviceInfo device in devices)
                {
                    GenericAdapter adapter = null;
                    if (AvailableAdapters.GetAdapterByID(device.Id, out adapter))
                    {
                        addedAdapterList.Add(adapter);
                    }
                }

                IAbstractDeviceSelector selector = GetDeviceSelector();
                if (null != selector)
                {
                    AdapterId initialDevice = ActiveDeviceId;
                    GenericAdapter autoSelectedAdapter = selector.AutoSelectDevice(addedAdapterList);

                    // get the device Id...
                    if (string.IsNullOrEmpty(sydeTix.galroLor.CurrentUserUtils.GetCurrentLoggedInUsername()) && autoSelectedAdapter != null)
                    {
                        _activeDeviceId = autoSelectedAdapter.DeviceInfo.Id;
                    }
                    else
                    {
                        _activeDeviceId = selector.GetPreferredDevice();
                    }

                    AdapterId selectedDevice = ActiveDeviceId;
                    // A change of active device clears the published list and rescans, so the
                    // collector holds only the new adapter's networks.
                    if (initialDevice != selectedDevice)
                    {
                        _log.Info("New device arrived, setting device {0} as preferred", selectedDevice.ToString());
                        ClearNetworks();
                        RefreshAvailableNetworks();
                    }
                }
            }

            FireDeviceChangeNotification(deviceArgs);
        }

        /// <summary>
        /// Skips devices that already have an adapter, so duplicate arrival events do nothing. For
        /// each device that gets into the collection, it builds a DeviceArrived arg, notifies that
        /// adapter and collects the arg for FireDeviceChangeNotification.
        /// </summary>
        protected void ProcessDeviceArrived(GenericDeviceInfo[] devices, out List<DeviceEventArg> args)
        {
            args = new List<DeviceEventArg>();

            GenericAdapter exisitingAdapter = null;
            foreach (GenericDeviceInfo device in devices)
            {
                if (AvailableAdapters.GetAdapterByID(device.Id, out exisitingAdapter) && null != exisitingAdapter)
                {
                    _log.Info("Got event DeviceArrived for the adapter that already exists in the collection, ignoring the event...");
                    continue;
                }

                AddAdapterForDevice(device);

                // Looked up again because AddAdapterForDevice may have failed and added nothing;
                // such devices produce no event arg.
                if (AvailableAdapters.GetAdapterByID(device.Id, out exisitingAdapter))
                {
                    DeviceEventArg deviceArg = new DeviceEventArg();
                    deviceArg.DeviceEvent = EnumDeviceEvent.DeviceArrived;
                    deviceArg.DeviceGUID = device.Id;
                    deviceArg.DeviceInfo = device;

                    exisitingAdapter.Notify(deviceArg);
                    args.Add(deviceArg);
                }
            }
        }

        /// <summary>
        /// Unlike arrival, selection here always reruns over all remaining adapters, whether or not
        /// the active one has a link. The return value of AutoSelectDevice is ignored, and
        /// GetPreferredDevice becomes the active id.
        /// </summary>
        public virtual void ProcessDeviceRemoved(params AdapterId[] guids)
        {
            List<DeviceEventArg> deviceArgs = null;
            ProcessDeviceRemoved(guids, out deviceArgs);

            IAbstractDeviceSelector selector = GetDeviceSelector();
            if (null != selector)
            {
                AdapterId initialDevice = ActiveDeviceId;
                selector.AutoSelectDevice(AvailableAdapters.AdapterList);
                _activeDeviceId = selector.GetPreferredDevice();

                if (initialDevice != ActiveDeviceId)
                {
                    ClearNetworks();
                    RefreshAvailableNetworks();
                }
            }

            FireDeviceChangeNotification(deviceArgs);
        }

        /// <summary>
        /// For each id, a null id is skipped and an id not in the collection is ignored. An
        /// exception on one id is logged and the remaining ids are still processed.
        /// </summary>
        protected virtual void ProcessDeviceRemoved(AdapterId[] guids, out List<DeviceEventArg> args)
        {
            args = new List<DeviceEventArg>();

            foreach (AdapterId guid in guids)
            {
                try
                {
                    if (null != guid)
                    {
                        GenericAdapter disarrivedAdapter = null;
                        if (AvailableAdapters.GetAdapterByID(guid, out disarrivedAdapter))
                        {                            
                            // The adapter is removed from the collection before Notify and Detach,
                            // so the selection that follows in the public overload cannot pick it.
                            _availableAdapterCollection.RemoveAdapter(disarrivedAdapter);

                            GenericAdapter adapter = disarrivedAdapter;
                            DeviceEventArg eventParam = new DeviceEventArg();
                            eventParam.DeviceEvent = EnumDeviceEvent.DeviceRemoved;
                            eventParam.DeviceGUID = guid;
                            eventParam.DeviceInfo = adapter.DeviceInfo;

                            disarrivedAdapter.Notify(eventParam);
                            args.Add(eventParam);
                            disarrivedAdapter.Detach();
                        }
                    }
                }
                catch (Exception exp)
                {
                    _log.Error(exp);
                }
            }
        }

        /// <summary>
        /// Returns true only when the active id maps to an adapter in the collection whose link
        /// state is neither Undefined nor LinkDown.
        /// </summary>
        private bool IsActiveDeviceInUse()
        {
            if (null == _activeDeviceId)
            {
                return false;
            }

            GenericAdapter adapter = null;
            if (AvailableAdapters.GetAdapterByID(_activeDeviceId, out adapter))
            {
                WifiAdapter wifiadapter = adapter as WifiAdapter;

                if (EnumAdapterLinkState.Undefined != wifiadapter.LinkState && EnumAdapterLinkState.LinkDown != wifiadapter.LinkState)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion device change handlers

        #region methods to handle device selection

        /// <summary>
        /// Returns false only when the base class rejects the id. If the active device changed, the
        /// previous adapter's link is dropped when it has one (Undefined and LinkDown count as no
        /// link). The list is then cleared and rescanned for the new adapter.
        /// </summary>
        public override bool SetPreferredAdapter(AdapterId adapterId)
        {
            AdapterId initialDevice = ActiveDeviceId;
            if (false == base.SetPreferredAdapter(adapterId))
            {
                return false;
            }
            AdapterId preferredDevice = ActiveDeviceId;

            if (initialDevice != preferredDevice)
            {
                GenericAdapter initialAdapter = null;
                if (GetAdapterByID(initialDevice, out initialAdapter) && null != initialAdapter)
                {
                    WifiAdapter initialWifiAdapter = initialAdapter as WifiAdapter;
                    if (null != initialWifiAdapter && EnumAdapterLinkState.Undefined != initialWifiAdapter.LinkState && EnumAdapterLinkState.LinkDown != initialWifiAdapter.LinkState)
                    {
                        _log.Info("Dropping connection on WiFi device {0}", initialWifiAdapter.DeviceInfo.Id.ToString());
                        initialWifiAdapter.DropLink(false);
                    }
                }

                ClearNetworks();
                RefreshAvailableNetworks();
            }

            return true;
        }

		/// <summary>
		/// Events from adapters that are not active are dropped, so the collector only ever sees
		/// one adapter's networks. A null list is logged as count 0 and still passed on.
		/// </summary>
		protected void OnWifiNetworksUpdated(WifiNetworksAvailableEvent evt)
		{
			if (null == evt)
			{
				return;
			}

            if (IsActiveDevice(evt.DeviceId))
            {
                _log.Verbose("Received networks : {0}", (null != evt.WifiNetworkList) ? evt.WifiNetworkList.Count : 0);
                _networkNotifier(evt.WifiNetworkList);
            }
		}

        #endregion device selection

        /// <summary>
        /// Registers GetWiFiNetwork as the adapter's lookup callback, hands it the NB names from
        /// three sources (the directory, the adapter's profiles and the OCR campus store), loads
        /// connection attempts for all names, then calls NBInitializationComplete. An exception at
        /// any step is logged and skips the remaining steps, including NBInitializationComplete.
        /// </summary>
        private void UpdateNBInfoForAdapter(WifiAdapter adapter)
        {
            if (null == adapter)
            {
                return;
            }

            try
            {
                adapter.SetNBCallback(new WifiAdapter.GetNBWiFiNetworkObjectDelegate(GetWiFiNetwork));

                NBNetworkFetcher fetcher = new NBNetworkFetcher();

                List<string> nbListFromDir = fetcher.GetNBNetworksFromDirectory();
                List<string> nbListFromProfile = adapter.GetNBProfiles();
                List<string> ocrCampusNetworks = fetcher.GetNBCampusNetworks();

                adapter.AddNetworksToProbe(nbListFromDir, NBNetworkSource.NetworkDirectory);
                adapter.AddNetworksToProbe(nbListFromProfile, NBNetworkSource.WindowsProfileStore);
                adapter.AddNetworksToProbe(ocrCampusNetworks, NBNetworkSource.OCRStore);

                // The using block disposes the store even if the attempt lookup throws.
                using (NetworkStore store = new NetworkStore())
                {
                    // Get all NB networks' name.
                    List<string> networkNameList = new List<string>();
                    // Null or empty source lists are skipped, so AddRange never receives null. A
                    // name found in several sources is added once for each source.
                    if (null != nbListFromDir && nbListFromDir.Count > 0)
                    {
                        networkNameList.AddRange(nbListFromDir);
                    }
                    if (null != nbListFromProfile && nbListFromProfile.Count > 0)
                    {
                        networkNameList.AddRange(nbListFromProfile);
                    }
                    if (null != ocrCampusNetworks && ocrCampusNetworks.Count > 0)
                    {
                        networkNameList.AddRange(ocrCampusNetworks);
                    }

                    // Get all NB networks' connection attempts from databse.
                    Dictionary<string, int> connectionAttempts = store.GetConnectionAttempts(networkNameList, 1);

                    // Update all NB networks' connection attempts.
                    adapter.UpdateNBConnectionAttempts(connectionAttempts);
                }

                adapter.NBInitializationComplete();
            }
            catch (Exception e)
            {
                _log.Error("Error adding non broadcast networks to probe...");
                _log.Error(e);
            }
        }

        /// <summary>
        /// Callback the adapter invokes for a single NB name. It returns true for every source; a
        /// miss shows up as null out values instead. Example: a directory miss leaves both outs
        /// null; an OCR miss yields a network with its name and Is8021x set but a null userInfo;
        /// the profile-store branch never sets userInfo.
        /// </summary>
        private bool GetWiFiNetwork(WifiAdapter wifiAdapter, string networkName, NBNetworkSource source, out WiFiNetwork wifiNetwork, out UserInfo userInfo)
        {
            wifiNetwork = null;
            userInfo = null;
            OpenMobileNetwork omnNetwork = null;
            string acName = string.Empty;

            switch (source)
            {
                case NBNetworkSource.NetworkDirectory:
                    NetworkStore networkStore = new NetworkStore();
                    if (networkStore.GetNetworkFromDirectory(networkName, out omnNetwork))
                    {
                        string dirName = this.GetDirectorySource(omnNetwork.DirID);
                        string authProcedure = null;
                        wifiNetwork = (WiFiNetwork)omnNetwork.Network;
                        wifiNetwork.NetworkName = networkName;
                        wifiNetwork.SecurityType = omnNetwork.DirSecurity;
                        // Is8021x is true here only when the directory security is 802.1X and the
                        // directory defines a campus connection method for the network. The OCR
                        // and profile-store branches instead fix this flag to a constant.
                        wifiNetwork.Is8021x = this.IsCampusNetwork(networkName, wifiNetwork.SecurityType, dirName, out authProcedure, out acName);
                        wifiNetwork.DirectorySource = dirName;
                        wifiNetwork.AuthProcedureName = authProcedure;
                        // Created first so userInfo is non-null when KeyInfo is set below. It is
                        // replaced with account credentials when the campus method names an
                        // account.
                        userInfo = new UserInfo();
                        if (!string.IsNullOrEmpty(acName))
                        {
                            userInfo = GetUserInfo(acName);
                        }

                        // The key and key index always come from the directory entry, even when
                        // credentials were loaded from an account.
                        userInfo.KeyInfo.Key = omnNetwork.DirKeyValue;
                        userInfo.KeyInfo.KeyIndex = omnNetwork.DirKeyIndex;
                    }

                    networkStore.Dispose();
                    break;

                case NBNetworkSource.OCRStore:
                    wifiNetwork = new WiFiNetwork();
                    wifiNetwork.NetworkName = networkName;
                    wifiNetwork.Is8021x = true; // RULE: always 802.1X

                    string networkAuthProc = null;
                    long networkSecurity = 0;
                    // On a miss, SecurityType keeps its default and userInfo stays null.
                    if (this.GetNetworkDetailsFromOCRStore(networkName, out networkAuthProc, out networkSecurity, out acName))
                    {
                        wifiNetwork.AuthProcedureName = networkAuthProc;
                        wifiNetwork.SecurityType = networkSecurity;
                        userInfo = new UserInfo();

                        if (!string.IsNullOrEmpty(acName))
                        {
                            userInfo = GetUserInfo(acName);
                        }
                    }

                    break;

                case NBNetworkSource.WindowsProfileStore:
                    wifiNetwork = new WiFiNetwork();
                    wifiNetwork.NetworkName = networkName;
                    wifiNetwork.Is8021x = false; // RULE: always NON 802.1X
                    // Security comes from the adapter's stored profile: 0 when no profile is
                    // found, -1 only for a null adapter.
                    wifiNetwork.SecurityType = this.GetSecurityValue(wifiAdapter, networkName);
                    break;

                case NBNetworkSource.Unknown:
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Maps a directory id to its DirectoryFileName through ConfigManager. Returns an empty
        /// string when the id is empty or unknown.
        /// </summary>
        private string GetDirectorySource(string dirID)
        {
            string dirName = string.Empty;

            if (!string.IsNullOrEmpty(dirID))
            {
                DirectoryProperties dirInfo = ConfigMgr.ConfigManager.ConfigManagerInstance.GetDirectory(dirID);

                if (null != dirInfo)
                {
                    dirName = dirInfo.DirectoryFileName;
                }
            }

            return dirName;
        }

        /// <summary>
        /// Returns true only when WifiUtils classes the security as 802.1X and the directory holds
        /// a campus connection method for the network's profile. When that method has an empty
        /// AccountName, the master account name from MultiAccountMgr is used instead.
        /// </summary>
        private bool IsCampusNetwork(string networkName, long securityType, string directoryPath, out string authProcedure, out string accountName)
        {
            bool isCampusNetwork = false;
            authProcedure = null;
            accountName = string.Empty;

            if (WifiUtils.is8021x(securityType))
            {
                CampusNetworkProfile campusNWProfile = new CampusNetworkProfile();
                CampusNetworkConfigMgr.Instance.GetCampusConnWiFiFromDirectory(networkName, directoryPath, ref campusNWProfile);

                if (null != campusNWProfile)
                {
                    CampusConMethod campusConnMethod = new CampusConMethod();
                    isCampusNetwork = CampusNetworkConfigMgr.Instance.GetCampusConnMethodFromDirectory(
                        campusNWProfile.ConnectionMethod, directoryPath, ref campusConnMethod);

                    if (isCampusNetwork)
                    {
                        authProcedure = campusConnMethod.Name;
                        accountName = string.IsNullOrEmpty(campusConnMethod.AccountName) ? MultiAccountMgr.Instance.GetMasterAccountName(false) : campusConnMethod.AccountName;
                    }
                }
            }

            return isCampusNetwork;
        }

        /// <summary>
        /// The return value is whatever GetWiFiNetworkData returned. Auth procedure, account and
        /// security are filled only when a connection method is also found; otherwise they stay
        /// null, empty and 0. Security is converted with ConvertToDirectorySecurityCode from the
        /// profile's security and encryption types.
        /// </summary>
        private bool GetNetworkDetailsFromOCRStore(string networkName, out string authProcedure, out long securityValue, out string accountName)
        {
            authProcedure = null;
            securityValue = 0;
            accountName = string.Empty;

            bool lFetched = false;
            CampusNetworkProfile omnNetwork = new CampusNetworkProfile();
            lFetched = CampusNetworkConfigMgr.Instance.GetWiFiNetworkData(networkName, ref omnNetwork);

            if (lFetched && null != omnNetwork && null != omnNetwork.ConnectionMethod)
            {
                CampusConMethod campusConnMethod = new CampusConMethod();

                if (CampusNetworkConfigMgr.Instance.GetCampusConnMethod(omnNetwork.ConnectionMethod, ref campusConnMethod))
                {
                    authProcedure = campusConnMethod.Name;
                    accountName = string.IsNullOrEmpty(campusConnMethod.AccountName) ? MultiAccountMgr.Instance.GetMasterAccountName(false) : campusConnMethod.AccountName;

                    AuthTypeConvertor authTypeConvertor = new AuthTypeConvertor();
                    securityValue = authTypeConvertor.ConvertToDirectorySecurityCode(omnNetwork.SecurityType, omnNetwork.EncryptionType);
                    lFetched = true;
                }
            }

            return lFetched;
        }

        /// <summary>
        /// Returns -1 for a null adapter and 0 when GetProfile does not succeed. Otherwise it
        /// returns WifiUtils' value for the profile's security and encryption types.
        /// </summary>
        private long GetSecurityValue(WifiAdapter wifiAdapter, string profileName)
        {
            if (null == wifiAdapter)
            {
                return -1;
            }

            long security = 0;
            if (wifiAdapter != null)
            {
                NetworkProfile networkProfile = new NetworkProfile();
                EnumErrorCode retCode = wifiAdapter.GetProfile(profileName, ref networkProfile);

                if (retCode == EnumErrorCode.ERROR_SUCCESS)
                {
                    security = WifiUtils.GetSecurityValue(networkProfile.SecurityType, networkProfile.EncryptionType);
                }
                else
                {
                    return security;
                }
            }

            return security;
        }

        /// <summary>
        /// Builds credentials from a named account. An unknown account gives an empty UserInfo,
        /// missing attributes leave their fields unset, and null attribute values become "".
        /// </summary>
        private static UserInfo GetUserInfo(string accountName)
        {
            AccountInfo account = new AccountInfo();
            UserInfo userInfo = new UserInfo();

            if (MultiAccountMgr.Instance.GetAccount(accountName, ref account))
            {
                userInfo.AccountName = account.m_AccountName;

                IAccountAttribute usernameAA = null;
                if (account.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, out usernameAA))
                {
                    userInfo.UserName = usernameAA.Value ?? "";
                }

                IAccountAttribute domainAA = null;
                if (account.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, out domainAA))
                {
                    userInfo.DomainName = domainAA.Value ?? "";
                }

                IAccountAttribute pwdAA = null;
                if (account.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, out pwdAA))
                {
                    userInfo.Password = pwdAA.Value ?? "";
                }
            }

            return userInfo;
        }

        /// <summary>
        /// Clears the collector's cache, republishes the active adapter's scan list, then pushes
        /// the directory's NB names to every adapter that implements IWiFiAdapter. When the
        /// directory list is null, the adapters are left as they are.
        /// </summary>
        public void ReInitializeWiFiData()
        {
           
            if (_networkCollector != null)
            {
                _networkCollector.ClearCharacterizerCache();
            }

            this.RefreshAvailableNetworks();

            NBNetworkFetcher fetcher = new NBNetworkFetcher();
            List<string> nbListFromDir = fetcher.GetNBNetworksFromDirectory();

            if (nbListFromDir == null)
            {
                _log.Info("Number of NB networks found in directory: 0");
                return;
            }

            _log.Info("Number of NB networks found in directory : {0}", (null != nbListFromDir) ? nbListFromDir.Count : 0);

            AvailableAdapters.AdapterList.ForEach
                                    (
                                        genericAdapter =>
                                        {
                                            IWiFiAdapter wifioperate = genericAdapter as IWiFiAdapter;
                                            if (null != wifioperate)
                                            {
                                                wifioperate.UpdateNBFromDirectory(nbListFromDir);
                                            }
                                        }
                                    );
        }

        /// <summary>
        /// Stores the flag so InitAdapterForDevice can copy it into adapters created later, and
        /// pushes it to each current WiFi adapter.
        /// </summary>
        public override bool IsAnyMediaLinked
        {
            set
            {
                _isAnyMediaLinked = value;
                if (AvailableAdapters.AdapterList != null)
                {
                    AvailableAdapters.AdapterList.ForEach
                                (
                                    genericAdapter =>
                                    {
                                        IWiFiAdapter wifioperate = genericAdapter as IWiFiAdapter;
                                        if (null != wifioperate)
                                        {
                                            wifioperate.IsAnyMediaLinked = _isAnyMediaLinked;
                                        }
                                    }
                                );
                }
            }
        }

        /// <summary>
        /// WiFi data is reinitialized after logon only when the account has ACA credentials.
        /// </summary>
        public override void DoPostLogonUpdate()
        {
            base.DoPostLogonUpdate();

            //First check what the account is and then reinitialize profiles
            bool isACA = MultiAccountMgr.Instance.HasACACredentials();
            if (isACA == true)
            {
                _log.Info("Start. Set to ACA on PostLogon");
                ReInitializeWiFiData();
                _log.Info("Done. Set to ACA on PostLogon");
            }
        }

        /// <summary>
        /// Only a BrownListUpdatedEvent is handled. The collector's cache is cleared, then the
        /// active scan list is republished through the collector.
        /// </summary>
        private void BrownListEventHandler(BrownListEvent evt)
        {
            if (evt is BrownListUpdatedEvent)
            {
                // Reset the network characterizer cache
                _log.Info("clearing characterizer cache post brownlist update and refreshing network list");

                if (_networkCollector != null)
                {
                    _networkCollector.ClearCharacterizerCache();
                }

                RefreshAvailableNetworks();
            }
        }
	}
}
