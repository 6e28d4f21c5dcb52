using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.ConfigMgr;
using sydeTix.EngineDefinitions;
using sydeTix.Ethernet;
using sydeTix.Logger;
using sydeTix.MB;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.NetworkMonitor;
using sydeTix.WiFi;

namespace sydeTix.DeviceAPI
{
    /// <summary>
    /// Device Utility class, handles the Device related operations
    /// </summary>
    public class DeviceUtility : IDeviceUtility, ISIMDeviceUtility, ISMSUtility, IMBDeviceUtility
    {
        private readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// Constructor of Device Utility
        /// </summary>
        public DeviceUtility()
        {
            //Initializing all the singleton instance in the constructor to make sure everything
            // is properly initialized as part of the DLL load

            SubNetworkStatistics.GetInstance();
            SubDeviceEvents.GetInstance();
            SubSIMEvents.GetInstance();
            SubSMSEvents.GetInstance();
            SubMobileDataManager.GetInstance();
            SubMBSSCallbackEvents.GetInstance();
            SubMBRadioEvents.GetInstance();
        }

        #region ISMSUtility Members

        /// <summary>
        /// Enable the SMS Feature
        /// </summary>
        /// <returns>success/failure status</returns>
        public bool EnableSMSFeature()
        {
            return SubSMSEvents.GetInstance().EnableSMSFeature();
        }

        /// <summary>
        /// Enable the MEP unlock Feature
        /// </summary>
        /// <returns></returns>
        public bool EnableMEPUnlockFeature()
        {
            return SubSIMEvents.GetInstance().EnableMEPUnlockFeature();
        }

        /// <summary>
        /// Checks wether the device is SMS capable or not
        /// </summary>
        /// <returns>True if device is SMS capable else false</returns>
        public bool IsDeviceSMSCapable()
        {
            return SubSMSEvents.GetInstance().IsDeviceSMSCapable();
        }

        /// <summary>
        /// Gets the SMS capabilities of the device
        /// </summary>
        public void GetSMSCapabilities(out bool mtCapable, out bool moCapable)
        {
            SubSMSEvents.GetInstance().GetSMSCapabilities(out mtCapable, out moCapable);
        }
        /// <summary>
        /// This function is used to send a SMS message to specified mobile number
        /// </summary>
        /// <param name="targetMobileNumber">Mobile number of recipient</param>
        /// <param name="smsMessage">SMS message body</param>
        /// <returns>status of the operation</returns>
        public bool SendSMS(string targetMobileNumber, string smsMessage)
        {
            return SubSMSEvents.GetInstance().SendSMS(targetMobileNumber, smsMessage);
        }

        /// <summary>
        /// This function is used to cancel the SMS message which is already in progress
        /// </summary>
        public void CancelSMSSend()
        {
            SubSMSEvents.GetInstance().CancelSMSSend();
        }

        /// <summary>
        /// This function is used to delete the SMS messages
        /// </summary>
        /// <param name="sms"></param>
        /// <returns>success/failure status</returns>
        public bool DeleteSMS(SMSContent sms)
        {
            return SubSMSEvents.GetInstance().DeleteSMS(sms);
        }

        /// <summary>
        /// This function is used to read the SMS messages from the database
        /// </summary>
        /// <param name="retrieveType">Sms retrieve type like unread messages, read messages etc.</param>
        /// <returns>A list of SMS messages</returns>
        public List<SMSContent> ReadSMS(EnumSMSRetrieveType retrieveType)
        {
            return SubSMSEvents.GetInstance().ReadSMS(retrieveType);
        }
      
        #endregion

        #region ISIMDeviceUtility Members
        /// <summary>
        /// Check the SIM status
        /// </summary>
        public void CheckSIMStatus()
        {
            SubSIMEvents.GetInstance().FireUpdateSIMStateEvent();
        }

        /// <summary>
        /// Check the MB Radio State
        /// </summary>
        public void CheckMBRadioStatus()
        {
            SubMBRadioEvents.GetInstance().FireUpdateMBRadioStateEvent();
        }
        #endregion

        #region ICommandsUtility Members

        /// <summary>
        /// Gets the list of adapters for the specified media
        /// </summary>
        /// <param name="mediaType">Media Type</param>
        /// <param name="adapterList">List of specified Media adapters</param>
        /// <returns></returns>
        public bool GetAdaptersByMedia(EnumMediaType mediaType, out List<DeviceInfo> adapterList)
        {
            bool status = false;
            adapterList = null;

            switch (mediaType)
            {
                case EnumMediaType.WiFi:
                    status = GetWifiAdapterList(out adapterList);
                    break;

                case EnumMediaType.Ethernet:
                    status = GetEthernetAdapterList(out adapterList);
                    break;

                case EnumMediaType.Dial:
                    status = GetModemList(out adapterList);
                    break;

                case EnumMediaType.MobileData:
                    status = GetMobileBroadbandAdapters(out adapterList);
                    break;

                case EnumMediaType.DSL:
                    status = GetDSLModemList(out adapterList);
                    break;
            }

            // Callers always get a non-null list, even for an unhandled media type or a failed
            // lookup.
            if (false == status || null == adapterList)
            {
                adapterList = new List<DeviceInfo>();
            }

            _log.Info("Number of {0} adapters Found = {1}", mediaType, adapterList.Count);

            // An empty list counts as failure, even when the lookup itself succeeded.
            return (status && (adapterList.Count > 0));
        }

        /// <summary>
        /// Gets the list Of Adapters from the list of media types
        /// </summary>
        /// <param name="mediaTypes">List of media types</param>
        /// <param name="adapterList"> Returned adapter list</param>
        /// <returns></returns>
        private bool GetAdaptersByMediaTypes(IEnumerable<EnumMediaType> mediaTypes, out List<DeviceInfo> adapterList)
        {
            adapterList = new List<DeviceInfo>();
            if (mediaTypes != null)
            {
                List<DeviceInfo> retAdapterList;

                foreach (EnumMediaType mediaType in mediaTypes)
                {
                    // Media types that fail or return no adapters are skipped; the combined result
                    // is true when at least one adapter was found across all types.
                    if (GetAdaptersByMedia(mediaType, out retAdapterList))
                    {
                        adapterList.AddRange(retAdapterList);
                    }
                }
            }

            return (0 < adapterList.Count);
        }

        /// <summary>
        /// Get the list of all the Adapters like wifi , ethernet , modem, Mobile Broadband etc.
        /// </summary>
        /// <param name="adapterList"></param>
        /// <returns></returns>
        public bool GetAdapterList(out List<DeviceInfo> adapterList)
        {
            // This array fixes the order of the combined list: Wi-Fi, Ethernet, dial-up, mobile
            // broadband, then DSL.
            EnumMediaType[] mediaTypes = new[] { EnumMediaType.WiFi, EnumMediaType.Ethernet, EnumMediaType.Dial, EnumMediaType.MobileData, EnumMediaType.DSL };

            return GetAdaptersByMediaTypes(mediaTypes, out adapterList);
        }

        /// <summary>
        /// Returns all the wifi adapters and its attributes
        /// </summary>
        /// <param name="wifiAdapterList"> List of available wifi adapters</param>
        /// <returns> True if retrieved the value successfully</returns>
        public bool GetWifiAdapterList(out List<DeviceInfo> wifiAdapterList)
        {
            return GetWifiAdapterList(out wifiAdapterList, false);
        }

        /// <summary>
        /// Returns all the wifi adapters and its attributes
        /// </summary>
        /// <param name="wifiAdapterList"> List of available wifi adapters</param>
        /// <param name="reentrant">pass ture, if the fun is re-called, client should call this func with the default value</param>
        /// <returns> True if retrieved the value successfully</returns>
        private bool GetWifiAdapterList(out List<DeviceInfo> wifiAdapterList, bool reentrant)
        {
            bool ret = false;
            wifiAdapterList = null;
            List<GenericAdapter> list;
            if (MSMediaManager.GetInstance.GetAdaptersByMedia(EnumMediaType.WiFi, out list))
            {
                WifiDeviceInfo wifiDeviceInfo;
                wifiAdapterList = new List<DeviceInfo>();
                EnumRadioState radioState;
                _log.Info("WiFi Adapter List :");
                foreach (GenericAdapter item in list)
                {
                    if (null != item)
                    {
                        wifiDeviceInfo = new WifiDeviceInfo();
                        wifiDeviceInfo.AdapterType = item.DeviceInfo.Media;
                        wifiDeviceInfo.DeviceName = item.DeviceInfo.Description;
                        wifiDeviceInfo.FriendlyName = item.DeviceInfo.FriendlyName;
                        wifiDeviceInfo.IsActive = item.IsPreferred;
                        wifiDeviceInfo.IsAllowed = item.IsSupported;
                        wifiDeviceInfo.MacAddress = (item.DeviceInfo as LANDeviceInfo).MacAddress;
                        wifiDeviceInfo.Id = item.DeviceInfo.Id;
                        radioState = EnumRadioState.Off;
                        // The cast to WifiAdapter assumes every adapter listed for MEDIA_WIFI is a
                        // WifiAdapter. When the radio state cannot be read, the property keeps its
                        // default value.
                        if ((item as WifiAdapter).GetRadioState(ref radioState))
                            wifiDeviceInfo.RadioState = radioState;
                        wifiAdapterList.Add(wifiDeviceInfo);
                        _log.Info("Type = {0},Name = {1},Friendly Name = {2},ID = {3},Active = {4},Mac Address = {5},Radiostate = {6}",
                            item.DeviceInfo.Media,
                            item.DeviceInfo.Description,
                            item.DeviceInfo.FriendlyName,
                            item.DeviceInfo.Id,
                            item.IsPreferred,
                            wifiDeviceInfo.MacAddress,
                            wifiDeviceInfo.RadioState);
                    }

                }
                ret = true;
            }
            else
            {
                _log.Info("Wifi list is empty");
            }

            /*No wifi adapters are reported when the wifi feature is disabled.
             * If the profile allows wifi, enable the wifi feature and retry once.
            */
            if (false == ret && false == reentrant)
            {
                if (null == wifiAdapterList || wifiAdapterList.Count <= 0)
                {
                    var supportMedias = ConfigManager.ConfigManagerInstance.GetSupportedMedia();
                    if (null != supportMedias && 0 != supportMedias.Count)
                    {
                        if (supportMedias.Contains(EnumMediaType.WiFi))
                        {
                            //the profile has wifi, but wifi radio feature is disabled, so get no wifi devices
                            List<ClientPreference> wirelessPreferences = ConfigManager.ConfigManagerInstance.GetAllWirelessPreferences();
                            // A retry happens only when the profile supports Wi-Fi and the
                            // wireless preference named after MEDIA_WIFI has the value "Yes". The
                            // comparison is exact and case-sensitive.
                            ClientPreference clientPreference = wirelessPreferences.Find(o => EnumMediaType.WiFi.ToString() == o.PreferenceName && "Yes" == o.PreferenceValue.ToString());
                            if (null != clientPreference)
                            {
                                //enbale wifi and retry
                                MSMediaManager.GetInstance.EnableMedia(EnumMediaType.WiFi);
                                ret = GetWifiAdapterList(out wifiAdapterList, true);
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns all the ethernet adapters and its attributes
        /// </summary>
        /// <param name="ethernetAdapterList">Returns list of available Ethernet adapterts</param>
        /// <returns>True if retrieved the value successfully</returns>
        public bool GetEthernetAdapterList(out List<DeviceInfo> ethernetAdapterList)
        {
            ethernetAdapterList = null;
            bool ret = false;
            ethernetAdapterList = new List<DeviceInfo>();

            List<GenericAdapter> list;
            if (MSMediaManager.GetInstance.GetAdaptersByMedia(EnumMediaType.Ethernet, out list))
            {
                ethernetAdapterList = new List<DeviceInfo>();
                EtherNetDeviceInfo etherNetDeviceInfo;
                _log.Info("Ethernet Adapter List :");
                foreach (GenericAdapter item in list)
                {
                    etherNetDeviceInfo = new EtherNetDeviceInfo();
                    etherNetDeviceInfo.AdapterType = item.DeviceInfo.Media;
                    etherNetDeviceInfo.DeviceName = item.DeviceInfo.Description;
                    etherNetDeviceInfo.FriendlyName = item.DeviceInfo.FriendlyName;
                    etherNetDeviceInfo.IsActive = item.IsPreferred;
                    etherNetDeviceInfo.IsAllowed = item.IsSupported;
                    etherNetDeviceInfo.MacAddress = (item.DeviceInfo as LANDeviceInfo).MacAddress;
                    etherNetDeviceInfo.Id = item.DeviceInfo.Id;
                    ethernetAdapterList.Add(etherNetDeviceInfo);
                    _log.Info("Type = {0},Name = {1},Friendly Name = {2},GUID = {3},Active = {4},Mac Address = {5}",
                        etherNetDeviceInfo.AdapterType.ToString(), etherNetDeviceInfo.DeviceName, etherNetDeviceInfo.FriendlyName,
                        etherNetDeviceInfo.Id, etherNetDeviceInfo.IsActive.ToString(), etherNetDeviceInfo.MacAddress);
                }
                ret = true;
            }
            else
            {
                _log.Info("Ethernet list is empty");
            }
            return ret;
        }

        /// <summary>
        /// Returns the current active wifi adapter
        /// </summary>
        /// <param name="activeAdapter">Returns the active wifi adapter</param>
        /// <returns>True if retrieved the value successfully</returns>
        public bool GetActiveWiFiAdapter(out DeviceInfo activeAdapter)
        {
            activeAdapter = null;
            bool retState = false;

            GenericAdapter wifiAdapter;
            //Get Preferred wifi adapter
            if (MSMediaManager.GetInstance.GetPreferredAdapterByMedia(EnumMediaType.WiFi, out wifiAdapter))
            {
                if (null != wifiAdapter)
                {
                    WifiDeviceInfo deviceInfo = new WifiDeviceInfo();
                    deviceInfo.AdapterType = wifiAdapter.DeviceInfo.Media;
                    deviceInfo.DeviceName = wifiAdapter.DeviceInfo.Description;
                    deviceInfo.FriendlyName = wifiAdapter.DeviceInfo.FriendlyName;
                    deviceInfo.IsActive = wifiAdapter.IsPreferred;
                    deviceInfo.IsAllowed = wifiAdapter.IsSupported;
                    deviceInfo.MacAddress = (wifiAdapter.DeviceInfo as LANDeviceInfo).MacAddress;
                    deviceInfo.Id = wifiAdapter.DeviceInfo.Id;
                    EnumRadioState radioState = EnumRadioState.Off;
                    if ((wifiAdapter as WifiAdapter).GetRadioState(ref radioState))
                        deviceInfo.RadioState = radioState;
                    activeAdapter = deviceInfo;
                    _log.Info("Active {0} Adapter : Name = {1},Friendly Name = {2},ID = {3},Active = {4},Mac Address = {5},Radiostate = {6}",
                        deviceInfo.AdapterType,
                        deviceInfo.DeviceName,
                        deviceInfo.FriendlyName,
                        deviceInfo.Id,
                        wifiAdapter.IsPreferred.ToString(), deviceInfo.MacAddress, deviceInfo.RadioState.ToString());
                    retState = true;
                }
            }
            else
            {
                _log.Info("None of the wifi adapters are set as active");
            }
            return retState;

        }

        /// <summary>
        /// Set the preffered wifi adapter
        /// </summary>
        /// <param name="wifiAdapter"> Preffered wifi adapter</param>
        /// <returns>True if retrieved the value successfully</returns>
        public bool SetActiveWiFiAdapter(DeviceInfo wifiAdapter)
        {
            bool retStatus = false;
            WifiDeviceInfo activeAdapter = null;
            //Casting Generic Device Info 
            activeAdapter = wifiAdapter as WifiDeviceInfo;
            if (null != activeAdapter)
            {
                _log.Info("Setting Preferred Wifi Adapter as GUID = {0}", activeAdapter.Id);
                retStatus = MSMediaManager.GetInstance.SetPreferredAdapterByMedia(EnumMediaType.WiFi, activeAdapter.Id);
            }
            else
            {
                _log.Info("Wifi Adapter information is empty");
            }
            return retStatus;
        }

        /// <summary>
        /// Returns the list of supported media
        /// </summary>
        /// <param name="supportedMediaList">Returns the list of supported media</param>
        /// <returns>True if retrieved the value successfully</returns>
        public bool GetSupportedMediaList(out List<EnumMediaType> supportedMediaList)
        {
            bool retState = false;
            supportedMediaList = null;
            if (ConfigManager.ConfigManagerInstance.IsInitialized)
            {
                IEnumerable<EnumMediaType> mediaList = ConfigManager.ConfigManagerInstance.GetSupportedMedia();
                if (null == mediaList)
                    mediaList = Enumerable.Empty<EnumMediaType>();
                supportedMediaList = new List<EnumMediaType>(mediaList);
                retState = true;
            }
            return retState;

        }

        /// <summary>
        /// Returns the list of supported devices
        /// </summary>
        /// <param name="adapterList"> Returns the list of supported device</param>
        /// <returns>True if retrieved the value successfully</returns>
        public bool GetSupportedDeviceList(out List<DeviceInfo> adapterList)
        {
            return GetAdaptersByMediaTypes(ConfigManager.ConfigManagerInstance.GetSupportedMedia(), out adapterList);
        }

        /// <summary>
        /// Returns the list of RAS modems and its attributes
        /// </summary>
        /// <param name="radevList">Returns  the list of available RAS modems </param>
        /// <returns>True if retrieved the value successfully</returns>
        public bool GetModemList(out List<DeviceInfo> radevList)
        {
            bool retValue = false;
            radevList = new List<DeviceInfo>();

            List<GenericAdapter> list;
            if (MSMediaManager.GetInstance.GetAdaptersByMedia(EnumMediaType.Dial, out list))
            {
                _log.Info("Modem List :");
                DialupDeviceInfo diaDeviceInfo;
                RASDeviceInfo rasDeviceInfo;
                foreach (GenericAdapter item in list)
                {
                    diaDeviceInfo = new DialupDeviceInfo();

                    rasDeviceInfo = item.DeviceInfo as RASDeviceInfo;

                    diaDeviceInfo.DeviceType = rasDeviceInfo.DeviceType;
                    diaDeviceInfo.DeviceName = rasDeviceInfo.Description;
                    radevList.Add(diaDeviceInfo);
                    _log.Info("Type = {0},Name = {1}", diaDeviceInfo.DeviceType, diaDeviceInfo.DeviceName);
                }
                retValue = true;
            }
            else
            {
                _log.Info("Modem list is empty");
            }
            return retValue;
        }

        /// <summary>
        /// Returns the list of DSL modems
        /// </summary>
        /// <param name="dslList">Returns the list of available DSL modem </param>
        /// <returns></returns>
        public bool GetDSLModemList(out List<DeviceInfo> dslList)
        {
            bool retValue = false;
            dslList = new List<DeviceInfo>();

            List<GenericAdapter> list;
            if (MSMediaManager.GetInstance.GetAdaptersByMedia(EnumMediaType.DSL, out list))
            {
                _log.Info("DSL Modem List :");
                DSLDeviceInfo dslDeviceInfo;
                RASDeviceInfo rasDeviceInfo;
                foreach (GenericAdapter item in list)
                {
                    dslDeviceInfo = new DSLDeviceInfo();

                    rasDeviceInfo = item.DeviceInfo as RASDeviceInfo;

                    dslDeviceInfo.DeviceType = rasDeviceInfo.RASDevice.DeviceType;
                    dslDeviceInfo.DeviceName = rasDeviceInfo.RASDevice.DeviceName;
                    dslDeviceInfo.AdapterType = EnumMediaType.DSL;
                    dslDeviceInfo.FriendlyName = rasDeviceInfo.RASDevice.DeviceName;
                    dslDeviceInfo.Id = rasDeviceInfo.Id;
                    dslDeviceInfo.IsActive = item.IsPreferred;
                    dslDeviceInfo.IsAllowed = item.IsSupported;

                    dslList.Add(dslDeviceInfo);
                    _log.Info("Type = {0},Name = {1}", dslDeviceInfo.DeviceType, dslDeviceInfo.DeviceName);
                }
                retValue = true;
            }
            else
            {
                _log.Info("DSL Modem list is empty");
            }
            return retValue;
        }

        /// <summary>
        /// Set the preffered mobile adapter
        /// </summary>
        /// <param name="mbDeviceInfo">Preffered mobile adapter</param>
        /// <returns></returns>
        public bool SetActiveMobileDataAdapter(DeviceInfo mbDeviceInfo)
        {
            bool retStatus = false;
            GenericAdapter genObject = null;
            // The return value of GetAdapterByID is ignored; only a non-null adapter is checked.
            MSMediaManager.GetInstance.GetAdapterByID(mbDeviceInfo.Id, out genObject);

            if (null != genObject)
            {
                MBDeviceInfo currentDevice = MBAdapter.GetCurrentDeviceInUse();

                // When the requested device is already the one in use, the method returns true
                // without resending notifications. Otherwise it returns true once the
                // notifications are sent, and false when no mobile data adapter list is found.
                if (null != currentDevice && mbDeviceInfo.Id == currentDevice.Id)
                {
                    _log.Info("Preferred device is already a current device in use");
                    return true;
                }

                List<MBDeviceInfo> deviceList = new List<MBDeviceInfo>();

                List<GenericAdapter> list;
                if (MSMediaManager.GetInstance.GetAdaptersByMedia(EnumMediaType.MobileData, out list))
                {
                    foreach (GenericAdapter item in list)
                    {
                        MBDeviceInfo mbDeviceDetail = item.DeviceInfo as MBDeviceInfo;

                        // This checks the argument, not mbDeviceDetail. An adapter whose
                        // DeviceInfo is not an MBDeviceInfo makes the Id comparison below throw.
                        if (null != mbDeviceInfo)
                        {
                            if (mbDeviceInfo.Id == mbDeviceDetail.Id)
                            {
                                // Exactly one device in the list is marked preferred: the one
                                // whose Id matches the request.
                                mbDeviceDetail.IsPreferred = true;
                            }
                            else
                            {
                                mbDeviceDetail.IsPreferred = false;
                            }

                            deviceList.Add(mbDeviceDetail);
                        }
                    }

                    // The preferred choice is passed on as device-arrival notifications for the
                    // whole list, not through SetPreferredAdapterByMedia.
                    MBHelper.Instance.SendMultipleDeviceArrivalNotifications(deviceList);
                    retStatus = true;
                }
            }
            else
            {
                _log.Info("MobileData Adapter information is empty");
            }
            return retStatus;
        }

        /// <summary>
        /// Returns the list of mobile adapters and its attributes
        /// </summary>
        /// <param name="mbDeviceList">Returns  the list of available mobile adapters </param>
        /// <returns>True if retrieved the value successfully</returns>
        public bool GetMobileBroadbandAdapters(out List<DeviceInfo> mbDeviceList)
        {
            bool retValue = false;
            mbDeviceList = new List<DeviceInfo>();

            List<GenericAdapter> list;
            if (MSMediaManager.GetInstance.GetAdaptersByMedia(EnumMediaType.MobileData, out list))
            {
                _log.Info("Mobile Broadband List:");
                MobileBroadbandDeviceInfo mobileDeviceDetail;
                MBDeviceInfo mbDevice;
                MBAdapter mbAdapter;
                EnumRadioState radioState;

                foreach (GenericAdapter item in list)
                {
                    mobileDeviceDetail = new MobileBroadbandDeviceInfo();

                    mbDevice = item.DeviceInfo as MBDeviceInfo;
                    if (null != mbDevice)
                    {
                        mbAdapter = item as MBAdapter;
                        mobileDeviceDetail.AdapterType = mbDevice.Media;
                        // Entries whose DeviceInfo is not an MBDeviceInfo are skipped, so the list
                        // can be shorter than the adapter count.
                        mobileDeviceDetail.DeviceID = mbDevice.DeviceID;

                        // nFlags[0] tells us whether device is External (1), WWAN (2) or ODF (4)
                        if (mbDevice.nFlags[0] == 1)
                        {
                            mobileDeviceDetail.DeviceName = mbDevice.Manufacturer + " " + mbDevice.Model;
                        }
                        else if (mbDevice.nFlags[0] == 2)
                        {
                            mobileDeviceDetail.DeviceName = mbDevice.Manufacturer + " " + mbDevice.Model + "( WWAN )";
                        }
                        else if (mbDevice.nFlags[0] == 4)
                        {
                            mobileDeviceDetail.DeviceName = mbDevice.Manufacturer + " " + mbDevice.Model + "( ODF )";
                        }
                        mobileDeviceDetail.DevicePort = mbDevice.DevicePort;
                        mobileDeviceDetail.Id = mbDevice.Id;
                        mobileDeviceDetail.FriendlyName = mbDevice.FriendlyName;
                        mobileDeviceDetail.Manufacturer = mbDevice.Manufacturer;
                        mobileDeviceDetail.Model = mbDevice.Model;
                        mobileDeviceDetail.IsAllowed = item.IsSupported;
                        mobileDeviceDetail.IsActive = mbDevice.IsPreferred;

                        radioState = EnumRadioState.Off;
                        // The radio state is read here, but the value is not stored in the
                        // returned entry.
                        mbAdapter.GetRadioState(ref radioState);
                        mbDeviceList.Add(mobileDeviceDetail);
                        _log.Info("Type = {0}, Id = {1} Preferred:{2}", mobileDeviceDetail.AdapterType, mobileDeviceDetail.Id, mobileDeviceDetail.IsActive);
                    }
                }
                retValue = true;
            }
            else
            {
                _log.Info("Mobile Broadband list is empty");
            }
            return retValue;
        }

        /// <summary>
        /// Gets the adapter count by mediatype
        /// </summary>
        /// <param name="mediaType">Media type</param>
        /// <param name="nAdapterCount">Number of adapters</param>
        /// <returns></returns>
        public bool GetAdapterCount(EnumMediaType mediaType, out int nAdapterCount)
        {
            // This always returns true; a failed lookup is reported as a count of zero.
            bool retValue = true;

            List<GenericAdapter> adapterList;
            if (MSMediaManager.GetInstance.GetAdaptersByMedia(mediaType, out adapterList))
            {
                nAdapterCount = adapterList.Count;
            }
            else
            {
                nAdapterCount = 0;
            }

            _log.Info("MediaType = {0},Adapter Count = {1}", mediaType, nAdapterCount);

            return retValue;
        }

        /// <summary>
        /// Returns the current active ethernet adapter
        /// </summary>
        /// <param name="activeAdapter"> Returns the Ethernet adapter</param>
        /// <returns>True if retrieved the value successfully</returns>
        public bool GetActiveEthernetAdapter(out DeviceInfo activeAdapter)
        {
            activeAdapter = null;
            bool retState = false;

            GenericAdapter activeDeice;
            //Get Preferred ethernet adapter
            if (MSMediaManager.GetInstance.GetPreferredAdapterByMedia(EnumMediaType.Ethernet, out activeDeice))
            {
                ENetAdapter ethernetAdapter = activeDeice as ENetAdapter;
                // The cast to GenericAdapter makes the comparison a reference null check, whatever
                // equality operators MBAdapter or ENetAdapter may define. The same pattern is used
                // elsewhere in this class.
                if (null != (GenericAdapter)ethernetAdapter)
                {
                    _log.Info("Active {0} Adapter : Name = {1},Friendly Name = {2},ID = {3},Active = {4},Mac Address = {5}",
                        ethernetAdapter.DeviceInfo.Media.ToString(),
                        ethernetAdapter.DeviceInfo.Description,
                        ethernetAdapter.DeviceInfo.FriendlyName,
                        ethernetAdapter.DeviceInfo.Id,
                        ethernetAdapter.IsPreferred.ToString(),
                        (ethernetAdapter.DeviceInfo as LANDeviceInfo).MacAddress);

                    EtherNetDeviceInfo deviceInfo = new EtherNetDeviceInfo();
                    deviceInfo.AdapterType = ethernetAdapter.DeviceInfo.Media;
                    deviceInfo.DeviceName = ethernetAdapter.DeviceInfo.Description;
                    deviceInfo.FriendlyName = ethernetAdapter.DeviceInfo.FriendlyName;
                    deviceInfo.IsActive = ethernetAdapter.IsPreferred;
                    deviceInfo.IsAllowed = ethernetAdapter.IsSupported;
                    deviceInfo.MacAddress = (ethernetAdapter.DeviceInfo as LANDeviceInfo).MacAddress;
                    deviceInfo.Id = ethernetAdapter.DeviceInfo.Id;
                    activeAdapter = deviceInfo;
                    retState = true;
                }
            }
            else
            {
                _log.Info("None of the ethernet adapters are set as active");
            }
            return retState;
        }

        /// <summary>
        /// Set the Active ethernet adapter
        /// </summary>
        /// <param name="ethernetAdapter"> current ethernet adpter</param>
        /// <returns></returns>
        public bool SetActiveEthernetAdapter(DeviceInfo ethernetAdapter)
        {
            bool retStatus = false;
            EtherNetDeviceInfo activeAdapter = null;
            //Casting Generic Device Info 
            activeAdapter = ethernetAdapter as EtherNetDeviceInfo;
            if (null != activeAdapter)
            {
                _log.Info("Setting Preferred Ethernet Adapter as GUID = {0}", activeAdapter.Id);
                retStatus = MSMediaManager.GetInstance.SetPreferredAdapterByMedia(EnumMediaType.Ethernet, activeAdapter.Id);
            }
            else
            {
                _log.Info("Ethernet Adapter information is empty");
            }
            return retStatus;
        }

        /// <summary>
        ///  set wifi radio status enable & disable
        /// </summary>
        /// <param name="deviceInf"></param>
        /// <param name="radioState"></param>
        /// <returns></returns>
        public bool SetRadioStatus(DeviceInfo deviceInf, EnumRadioState radioState)
        {
            bool retValue = false;
            if (null == deviceInf)
            {
                _log.Info("deviceInf is null");
            }
            else
            {
                GenericAdapter deviceAdapter;
                if (MSMediaManager.GetInstance.GetAdapterByID(deviceInf.Id, out deviceAdapter) && deviceAdapter != null)
                {
                    if (deviceAdapter is IRadioControl && (deviceAdapter as IRadioControl).SetRadioState(radioState))
                    {
                        retValue = true;
                        _log.Info("Successfully set the Radio status of {0}({1}) as {2}", deviceAdapter.DeviceInfo.Description, deviceAdapter.DeviceInfo.Id, radioState.ToString());
                        // After a successful mobile-broadband radio change, a radio-state event is
                        // fired so listeners see the new state.
                        if (deviceInf.AdapterType == EnumMediaType.MobileData)
                        {
                            CheckMBRadioStatus();
                        }
                    }
                }
            }

            return retValue;
        }
        /// <summary>
        /// get wifi radio status enable & disable
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="radioState"></param>
        /// <returns></returns>
        public bool GetRadioStatus(DeviceInfo deviceInfo, out EnumRadioState radioState)
        {
            bool retValue = false;
            radioState = EnumRadioState.Off;
            if (null == deviceInfo)
            {
                _log.Info("deviceInf is null");
            }
            else
            {
                GenericAdapter deviceAdapter = null;
                if (MSMediaManager.GetInstance.GetAdapterByID(deviceInfo.Id, out deviceAdapter) && deviceAdapter != null)
                {
                    if (deviceAdapter is IRadioControl)
                    {
                        // radioState stays radioOff when the adapter has no radio control or the
                        // lookup fails.
                        retValue = (deviceAdapter as IRadioControl).GetRadioState(ref radioState);
                        _log.Info("Successfully get the Wifi radio status of {0}({1}) as {2}", deviceAdapter.DeviceInfo.Description, deviceAdapter.DeviceInfo.Id, radioState);
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Returns the mobile adapter's status information, such as ip address, link status etc.
        /// </summary>
        /// <param name="mbDeviceInfo">Returns the mobile adapters attributes</param>
        /// <returns></returns>
        public bool GetActiveMobileDataDeviceInfo(out MobileBroadbandDeviceInfo mbDeviceInfo)
        {
            bool retValue = false;
            GenericAdapter activeDeice;
            MSMediaManager.GetInstance.GetPreferredAdapterByMedia(EnumMediaType.MobileData, out activeDeice);

            MBAdapter mbAdapter = null;
            mbDeviceInfo = null;
            if (null != activeDeice)
            {
                mbAdapter = activeDeice as MBAdapter;
                if (null != (GenericAdapter)mbAdapter)
                {
                    MBDeviceInfo deviceInfo = mbAdapter.GetDeviceInfo();
                    mbDeviceInfo = new MobileBroadbandDeviceInfo();
                    mbDeviceInfo.Id = deviceInfo.Id;
                    mbDeviceInfo.AdapterType = EnumMediaType.MobileData;
                    mbDeviceInfo.DeviceID = deviceInfo.DeviceID;
                    mbDeviceInfo.DeviceName = deviceInfo.Description;
                    mbDeviceInfo.DevicePort = deviceInfo.DevicePort;
                    mbDeviceInfo.FriendlyName = deviceInfo.FriendlyName;
                    mbDeviceInfo.IsExternal = deviceInfo.IsExternal;
                    mbDeviceInfo.Manufacturer = deviceInfo.Manufacturer;
                    mbDeviceInfo.Model = deviceInfo.Model;
                    mbDeviceInfo.PortType = deviceInfo.PortType.ToString();

                    string softwareVersion, hardwareVersion;
                    Dictionary<string, string> driverVersion;
                    mbAdapter.GetDeviceHwSwDriverVersions(out softwareVersion, out hardwareVersion, out driverVersion);
                    mbDeviceInfo.SoftwareVersion = softwareVersion;
                    mbDeviceInfo.HardwareVersion = hardwareVersion;
                    mbDeviceInfo.DriverVersion = driverVersion;

                    string ipAddress = string.Empty;
                    mbAdapter.GetIPAddress(ref ipAddress);
                    if (!string.IsNullOrEmpty(ipAddress))
                    {
                        mbDeviceInfo.ip = ipAddress;
                    }

                    EnumRadioState radioState = EnumRadioState.Off;
                    mbAdapter.GetRadioState(ref radioState);
                    mbDeviceInfo.RadioState = radioState;

                    mbDeviceInfo.HWSerialNumber = mbAdapter.QueryHwSerialNumber();
                    mbDeviceInfo.SupportsPinLock = mbAdapter.SupportsPinLock;

                    // For SIM devices, statuses that mean not verified, locked, absent, failed or
                    // busy are shown as UNKNOWN. SIMStatus still holds the converted
                    // real state.
                    if (mbDeviceInfo.SupportsPinLock)
                    {
                        SIMStatusEnum simStatus = mbAdapter.GetCachedSimStatus();
                        mbDeviceInfo.SIMStatus = ConvertPINState(simStatus);
                        switch (simStatus)
                        {
                            case SIMStatusEnum.LOCK_DISABLED:
                            case SIMStatusEnum.LOCK_ENABLED:
                            case SIMStatusEnum.LOCKED:
                            case SIMStatusEnum.NO_SIM:
                            case SIMStatusEnum.REMOVED:
                            case SIMStatusEnum.NETWORK_REJECT:
                            case SIMStatusEnum.SIM_ERROR:
                            case SIMStatusEnum.SIMSTAT_BUSY:
                                mbDeviceInfo.SIMStatusDescription = SIMStatusEnum.UNKNOWN.ToString();
                                break;
                            default:
                                mbDeviceInfo.SIMStatusDescription = simStatus.ToString();
                                break;
                        }

                        // With a SIM present, the IMEI is queried only when the SIM is
                        // uninitialized or its state is unhandled. Devices without a PIN lock
                        // always query it.
                        if (simStatus == SIMStatusEnum.UNKNOWN || mbAdapter.IsSIMStateUnHandled())
                        {
                            mbDeviceInfo.IMEI = mbAdapter.QueryIMEI();
                        }
                    }
                    else
                    {
                        mbDeviceInfo.IMEI = mbAdapter.QueryIMEI();
                    }
                    retValue = true;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns the device diagnostic information of mobile adapter
        /// </summary>
        /// <param name="mbDiagnosticsInfo">Returns the diagnostics information for mobile adpter</param>
        /// <returns></returns>
        public bool GetMBDiagnosticsInfo(out MBDiagnosticsInfo mbDiagnosticsInfo)
        {
            bool retValue = false;
            GenericAdapter activeDeice;
            MSMediaManager.GetInstance.GetPreferredAdapterByMedia(EnumMediaType.MobileData, out activeDeice);

            MBAdapter mbAdapter = null;
            mbDiagnosticsInfo = new MBDiagnosticsInfo();
            try
            {
                if (null != activeDeice)
                {
                    mbAdapter = activeDeice as MBAdapter;
                    if (null != (GenericAdapter)mbAdapter)
                    {
                        int locationAreaCode = 0;
                        string cellId, serviceType;
                        short signalQuality = 0;
                        string psc, preferredPlmnList, attachedNW;
                        EnumMBNetworkRoamingType roamType = EnumMBNetworkRoamingType.Unknown;

                        // mbDiagnosticsInfo is created fresh on every call, so each NOT_QUERIED
                        // check below only passes when the constructor leaves that field as
                        // NOT_QUERIED. The SUCCESS flags are set only for the new object and do
                        // not carry over to the next call.
                        if (mbDiagnosticsInfo.EnumModel == EnumMBField.Required ||
                            mbDiagnosticsInfo.EnumManufacturer == EnumMBField.Required ||
                            mbDiagnosticsInfo.EnumHardwareSerialNumber == EnumMBField.Required)
                        {
                            MBDeviceInfo deviceInfo = mbAdapter.GetDeviceInfo();
                            mbDiagnosticsInfo.Model = deviceInfo.Model;
                            mbDiagnosticsInfo.Manufacturer = deviceInfo.Manufacturer;
                            mbDiagnosticsInfo.HardwareSerialNumber = mbAdapter.QueryHwSerialNumber();

                            // The three identity fields are marked SUCCESS together, and only when
                            // all three are non-empty; one empty value leaves all three flags as
                            // they were.
                            if (!string.IsNullOrEmpty(deviceInfo.Model) &&
                                !string.IsNullOrEmpty(deviceInfo.Manufacturer) &&
                                !string.IsNullOrEmpty(mbDiagnosticsInfo.HardwareSerialNumber))
                            {
                                mbDiagnosticsInfo.EnumModel = EnumMBField.Notrequired;
                                mbDiagnosticsInfo.EnumManufacturer = EnumMBField.Notrequired;
                                mbDiagnosticsInfo.EnumHardwareSerialNumber = EnumMBField.Notrequired;
                            }
                        }

                        if (mbDiagnosticsInfo.EnumPreferredPLMNList == EnumMBField.Required)
                        {
                            if (mbAdapter.GetPreferredPLMNList(out preferredPlmnList))
                            {
                                mbDiagnosticsInfo.PreferredPLMNList = preferredPlmnList;
                                mbDiagnosticsInfo.EnumPreferredPLMNList = EnumMBField.Notrequired;
                            }
                        }

                        if (mbDiagnosticsInfo.EnumNetworkSelectionMode == EnumMBField.Required)
                        {
                            mbDiagnosticsInfo.NetworkSelectionMode = mbAdapter.GetCurrentNetworkMode();
                        }

                        if (mbAdapter.GetSignalQuality(out signalQuality))
                        {
                            mbDiagnosticsInfo.SignalQuality = signalQuality.ToString();
                        }

                        // While connected, the cached network statistics are preferred and the
                        // adapter is queried only for the values missing from them. A ServiceType
                        // of NO_SERVICE counts as missing and falls back to the adapter query.
                        if (mbAdapter.IsConnected())
                        {
                            MBNetworkStats networkStats = mbAdapter.NetworkStats;
                            if (networkStats.HasCellID)
                            {
                                mbDiagnosticsInfo.CellID = networkStats.CellID;
                            }
                            else if (mbAdapter.GetCellId(out cellId))
                            {
                                mbDiagnosticsInfo.CellID = cellId;
                            }

                            if (networkStats.HasServiceType)
                            {
                                mbDiagnosticsInfo.ServiceType = networkStats.ServiceType.ToString();
                            }
                            else if (mbAdapter.GetServiceType(out serviceType))
                            {
                                mbDiagnosticsInfo.ServiceType = serviceType;
                            }
                        }
                        else
                        {
                            if (mbAdapter.GetServiceType(out serviceType))
                            {
                                mbDiagnosticsInfo.ServiceType = serviceType;
                            }

                            if (mbAdapter.GetCellId(out cellId))
                            {
                                mbDiagnosticsInfo.CellID = cellId;
                            }
                        }

                        if (mbDiagnosticsInfo.EnumLocationAreaCode == EnumMBField.Required)
                        {
                            if (mbAdapter.IsConnected())
                            {
                                MBNetworkStats networkStats = mbAdapter.NetworkStats;
                                if (networkStats.HasLocationAreaCode)
                                {
                                    mbDiagnosticsInfo.LocationAreaCode = networkStats.LocationAreaCode.ToString();
                                }
                                else if (mbAdapter.GetLocationAreaCode(out locationAreaCode))
                                {
                                    mbDiagnosticsInfo.LocationAreaCode = locationAreaCode.ToString();
                                }
                            }
                            else
                            {
                                if (mbAdapter.GetLocationAreaCode(out locationAreaCode))
                                {
                                    mbDiagnosticsInfo.LocationAreaCode = locationAreaCode.ToString();
                                }
                            }

                            if (!string.IsNullOrEmpty(mbDiagnosticsInfo.LocationAreaCode))
                            {
                                mbDiagnosticsInfo.EnumLocationAreaCode = EnumMBField.Notrequired;
                            }
                        }

                        if (mbDiagnosticsInfo.EnumPsc == EnumMBField.Required)
                        {
                            if (mbAdapter.GetPrimaryScaramblingCode(out psc))
                            {
                                mbDiagnosticsInfo.PSC = psc;
                            }
                        }

                        // Roaming status and network codes are read only while connected or
                        // network attached. When neither holds, they are set to empty strings so
                        // stale values are not shown.
                        if (!mbAdapter.IsConnected())
                        {
                            if (mbAdapter.IsNetworkAttached())
                            {
                                roamType = mbAdapter.GetCurrentMBNetworkRoamingStatus();
                                mbDiagnosticsInfo.RoamingStatus = roamType.ToString();

                                attachedNW = mbAdapter.AttachedNetworkNumber();
                                if (!string.IsNullOrEmpty(attachedNW))
                                {
                                    // Splits the attached network number into a three-character
                                    // country code and the remainder as network code; "310260"
                                    // gives "310" and "260". A non-empty value shorter than three
                                    // characters makes Substring throw, which the catch below
                                    // turns into a false return and a null result.
                                    mbDiagnosticsInfo.CountryCode = attachedNW.Substring(0, 3);
                                    mbDiagnosticsInfo.NetworkCode = attachedNW.Substring(3, (attachedNW.Length - 3));
                                }
                            }
                            else
                            {
                                mbDiagnosticsInfo.RoamingStatus = "";
                                mbDiagnosticsInfo.CountryCode = "";
                                mbDiagnosticsInfo.NetworkCode = "";
                            }
                        }
                        else
                        {
                            roamType = mbAdapter.GetCurrentMBNetworkRoamingStatus();
                            mbDiagnosticsInfo.RoamingStatus = roamType.ToString();
                            attachedNW = mbAdapter.AttachedNetworkNumber();
                            if (!string.IsNullOrEmpty(attachedNW))
                            {
                                // Same split as in the not-connected branch: the first three
                                // characters become the country code and all characters after them
                                // the network code.
                                mbDiagnosticsInfo.CountryCode = attachedNW.Substring(0, 3);
                                mbDiagnosticsInfo.NetworkCode = attachedNW.Substring(3, (attachedNW.Length - 3));
                            }
                        }

                        retValue = true;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("DeviceUtility : Exception while Getting MBDiagnosticsInfo {0}", e);
            }
            // Any failure, including an exception or no preferred mobile adapter, returns null
            // rather than a partly filled object.
            if (false == retValue)
            {
                mbDiagnosticsInfo = null;
            }
            return retValue;
        }

        /// <summary>
        /// Sets the user defined apn information
        /// </summary>
        /// <param name="networkNumber">Network number</param>
        /// <param name="apnInfo">APN information to be set</param>
        /// <returns></returns>
        public bool SaveApnInfo(string networkNumber, ApnInfo apnInfo)
        {
            if (null == apnInfo)
            {
                _log.Info("DeviceUtilty : SaveApnInfo : apnInfo is null");
                return false;
            }
            bool retValue = false;
            try
            {
                GenericAdapter activeDevice = null;
                MSMediaManager.GetInstance.GetPreferredAdapterByMedia(EnumMediaType.MobileData, out activeDevice);
                MBAdapter mbAdapter = null;

                if (activeDevice != null)
                {
                    mbAdapter = activeDevice as MBAdapter;
                    if (null != (GenericAdapter)mbAdapter)
                    {
                        // A CDMA device has no HNI, so its APN settings are stored under its
                        // hardware serial number instead.
                        if (!mbAdapter.IsCDMAFamily)
                        {
                            string hni = mbAdapter.GetHomeNetworkNumber();

                            if (!string.IsNullOrEmpty(hni))
                            {
                                retValue = ConfigManager.ConfigManagerInstance.SetUserDefinedAPNInfo(hni, apnInfo);
                            }
                            else
                            {
                                _log.Info("HNI is null or empty");
                            }
                        }
                        else
                        {
                            string uniqueCdmaHNI = mbAdapter.QueryHwSerialNumber();
                            if (!string.IsNullOrEmpty(uniqueCdmaHNI))
                            {
                                retValue = ConfigManager.ConfigManagerInstance.SetUserDefinedAPNInfo(uniqueCdmaHNI, apnInfo);
                            }
                        }
                        // Configuration is reloaded and the helper updated even when the save
                        // above failed or was skipped.
                        ConfigManager.ConfigManagerInstance.ReloadMBConfigurations(false);
                        MBHelper.Instance.SetUserDefinedApnInfo(apnInfo);
                    }
                }
            }
            catch (Exception excp)
            {
                _log.Info("DeviceUtility : Exception while saving APNInfo {0}", excp.Message);
                return false;
            }
            return retValue;
        }

        /// <summary>
        /// Function to get the APN Information from Mobile adapter
        /// </summary>
        /// <param name="mbAdapter">Mobile adapter from which apn information needs to be retrieved</param>
        /// <param name="networkNumber">Network number</param>
        /// <param name="apnInfo">Out parameter to contain APN information </param>
        /// <returns></returns>
        bool GetAPNInfoFromMBAdapter(MBAdapter mbAdapter, string networkNumber, ref ApnInfo apnInfo)
        {
            bool retValue = false;

            _log.Info("sydeTixMB: DeviceUtility : GetAPNInfoFromMBAdapter , Network  number {0}", networkNumber);

            if (mbAdapter.GetAPNInfo(networkNumber, ref apnInfo))
            {
                retValue = true;
            }

            return retValue;
        }

        /// <summary>
        /// Function to get the default APN Information from Mobile adapter
        /// </summary>
        /// <param name="mbAdapter">Mobile adapter from which apn information needs to be retrieved</param>
        /// <param name="sHNI">Currently registered HNI on device</param>
        /// <param name="sAttachednetworkNumber">Attached network number</param>
        /// <param name="apnInfo">Out parameter to contain APN information </param>
        /// <returns></returns>
        bool GetDefaultAPNInfoFromMBAdapter(MBAdapter mbAdapter, string sHNI, string sAttachednetworkNumber, ref ApnInfo apnInfo)
        {
            bool retValue = false;

            _log.Info("sydeTixMB: DeviceUtility : GetAPNInfoFromMBAdapter , hni {0}, Attached Network number {1}", sHNI, sAttachednetworkNumber);

            if (mbAdapter.GetDefaultAPNInfo(sHNI, sAttachednetworkNumber, ref apnInfo))
            {
                retValue = true;
            }

            return retValue;
        }

        /// <summary>
        /// Import the user defined apn information from file
        /// </summary>
        /// <param name="importFilePath">import file path</param>
        public EnumErrorCode ImportUserDefinedApnInfo(string importFilePath)
        {
            return ConfigManager.ConfigManagerInstance.ImportUserDefinedApnInfo(importFilePath);
        }

        /// <summary>
        /// Export the user defined apn information to file
        /// </summary>
        /// <param name="exportFilePath">export file path</param>
        public EnumErrorCode ExportUserDefinedApnInfo(string exportFilePath)
        {
            return ConfigManager.ConfigManagerInstance.ExportUserDefinedApnInfo(exportFilePath);
        }

        /// <summary>
        /// Is User APN edit allowed.
        /// </summary>
        public bool IsUserAPNEditAllowed()
        {
            return ConfigManager.ConfigManagerInstance.IsUserAPNEditAllowed();
        }

        /// <summary>
        /// Returns the apn information from the mobile adapter
        /// </summary>
        /// <param name="networkNumber">Network number</param>
        /// <param name="apnInfo">apn information</param>
        /// <returns></returns>
        public bool GetApnInfo(string networkNumber, out ApnInfo apnInfo)
        {
            bool retValue = false;
            GenericAdapter activeDeice;
            MSMediaManager.GetInstance.GetPreferredAdapterByMedia(EnumMediaType.MobileData, out activeDeice);

            MBAdapter mbAdapter = null;
            apnInfo = null;
            _log.Info("sydeTixMB: DeviceUtility : Getting APN Info");
            if (null != activeDeice)
            {
                mbAdapter = activeDeice as MBAdapter;
                if (null != (GenericAdapter)mbAdapter)
                {
                    // The value from QueryIMEI is treated as the IMSI here. The method continues
                    // only when it is non-empty or the device is CDMA.
                    string imsi = mbAdapter.QueryIMEI();

                    if (!string.IsNullOrEmpty(imsi) || mbAdapter.IsCDMAFamily)
                    {
                        _log.Info("sydeTixMB: DeviceUtility : Device IMSI {0}", imsi);
                        apnInfo = new ApnInfo();
                        apnInfo.IMEI = mbAdapter.QueryHwSerialNumber();
                        apnInfo.IMSI = imsi;
                        apnInfo.DeviceName = mbAdapter.DeviceInfo.FriendlyName;
                        apnInfo.NetworkNumber = networkNumber;

                        retValue = true;
                        if (!mbAdapter.IsCDMAFamily)
                        {
                            apnInfo.IsCDMA = false;
                            string hni = string.Empty;
                            hni = mbAdapter.GetHomeNetworkNumber();
                            apnInfo.HNI = hni;
                            apnInfo.AllowEditAPN = true;

                            // User-defined settings for the HNI take priority; the adapter's APN
                            // data for the network number is read only when none are stored. The
                            // return value is true in either case.
                            if (!ConfigManager.ConfigManagerInstance.GetUserDefinedAPNInfo(hni, ref apnInfo))
                            {
                                if (GetAPNInfoFromMBAdapter(mbAdapter, networkNumber, ref apnInfo))
                                {
                                    retValue = true;
                                }
                            }
                            // Whatever was found, even when neither lookup succeeded, is pushed to
                            // the helper as the current user APN.
                            MBHelper.Instance.SetUserDefinedApnInfo(apnInfo);
                        }
                        else
                        {
                            string uniqueCdmaHNI = mbAdapter.QueryHwSerialNumber();
                            if (!string.IsNullOrEmpty(uniqueCdmaHNI))
                            {
                                ConfigManager.ConfigManagerInstance.GetUserDefinedAPNInfo(uniqueCdmaHNI, ref apnInfo);
                            }
                            apnInfo.IsCDMA = true;
                            MBHelper.Instance.SetUserDefinedApnInfo(apnInfo);
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns the default apn information from the mobile adapter
        /// </summary>
        /// <param name="networkNumber">Network number</param>
        /// <param name="apnInfo">default apn information</param>
        /// <returns></returns>
        public bool GetDefaultApnInfo(string networkNumber, out ApnInfo apnInfo)
        {
            bool retValue = false;
            GenericAdapter activeDeice;
            MSMediaManager.GetInstance.GetPreferredAdapterByMedia(EnumMediaType.MobileData, out activeDeice);

            MBAdapter mbAdapter = null;
            apnInfo = null;
            _log.Info("sydeTixMB: DeviceUtility : Getting APN Info");
            if (null != activeDeice)
            {
                mbAdapter = activeDeice as MBAdapter;
                if (null != (GenericAdapter)mbAdapter)
                {
                    string imsi = mbAdapter.QueryIMEI();

                    if (!string.IsNullOrEmpty(imsi) || mbAdapter.IsCDMAFamily)
                    {
                        _log.Info("sydeTixMB: DeviceUtility : Device IMSI {0}", imsi);
                        apnInfo = new ApnInfo();
                        apnInfo.IMEI = mbAdapter.QueryHwSerialNumber();
                        apnInfo.IMSI = imsi;
                        apnInfo.DeviceName = mbAdapter.DeviceInfo.FriendlyName;
                        apnInfo.NetworkNumber = networkNumber;

                        retValue = true;
                        if (!mbAdapter.IsCDMAFamily)
                        {
                            apnInfo.IsCDMA = false;
                            string hni = string.Empty;
                            // The HNI is first taken as the first six characters of the IMSI;
                            // "310260123456789" gives "310260". An IMSI shorter than six
                            // characters makes Substring throw, since this method has no catch.
                            hni = imsi.Substring(0, 6);
                            apnInfo.HNI = hni;
                            apnInfo.AllowEditAPN = true;
                            if (GetDefaultAPNInfoFromMBAdapter(mbAdapter, hni, networkNumber, ref apnInfo))
                            {
                                retValue = true;
                            }
                            else
                            {
                                // When no default APN matches the six-character HNI, the lookup is
                                // retried with five characters ("31026" for the example above).
                                // The return value stays true whichever lookup succeeds, because
                                // it was set before either attempt.
                                hni = imsi.Substring(0, 5);
                                apnInfo.HNI = hni;
                                apnInfo.AllowEditAPN = true;
                                GetDefaultAPNInfoFromMBAdapter(mbAdapter, hni, networkNumber, ref apnInfo);
                            }
                        }
                        else
                        {
                            apnInfo.IsCDMA = true;
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns the apn information from the mobile adapter
        /// </summary>
        /// <param name="apnInfo">apn information</param>
        /// <returns></returns>
        public bool GetApnInfo(out ApnInfo apnInfo)
        {
            bool retValue = false;
            GenericAdapter activeDeice;
            MSMediaManager.GetInstance.GetPreferredAdapterByMedia(EnumMediaType.MobileData, out activeDeice);

            MBAdapter mbAdapter = null;
            apnInfo = null;
            _log.Info("sydeTixMB: DeviceUtility : Getting APN Info");
            if (null != activeDeice)
            {
                mbAdapter = activeDeice as MBAdapter;
                if (null != (GenericAdapter)mbAdapter)
                {
                    string imsi = mbAdapter.QueryIMEI();

                    if (!string.IsNullOrEmpty(imsi) || mbAdapter.IsCDMAFamily)
                    {
                        _log.Info("sydeTixMB: DeviceUtility : Device IMSI {0}", imsi);
                        apnInfo = new ApnInfo();
                        apnInfo.IMEI = mbAdapter.QueryHwSerialNumber();
                        apnInfo.IMSI = imsi;
                        apnInfo.DeviceName = mbAdapter.DeviceInfo.FriendlyName;
                        retValue = true;
                        if (!mbAdapter.IsCDMAFamily)
                        {
                            // The HNI is the first six characters of the IMSI and is also used as
                            // the network number. An IMSI shorter than six characters makes
                            // Substring throw, since this method has no catch.
                            string hni = imsi.Substring(0, 6);
                            apnInfo.IsCDMA = false;
                            apnInfo.HNI = hni;
                            apnInfo.AllowEditAPN = true;
                            apnInfo.NetworkNumber = hni;

                            if (!ConfigManager.ConfigManagerInstance.GetUserDefinedAPNInfo(hni, ref apnInfo))
                            {
                                if (GetAPNInfoFromMBAdapter(mbAdapter, hni, ref apnInfo))
                                {
                                    retValue = true;
                                }
                            }
                        }
                        else
                        {
                            string uniqueCdmaHNI = mbAdapter.QueryHwSerialNumber();
                            if (!string.IsNullOrEmpty(uniqueCdmaHNI))
                            {
                                ConfigManager.ConfigManagerInstance.GetUserDefinedAPNInfo(uniqueCdmaHNI, ref apnInfo);
                            }
                            apnInfo.IsCDMA = true;
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Reset data usage information of an adapter
        /// </summary>
        /// <param name="deviceInf"></param>
        public void ResetAdapterNetworkStatistics(DeviceInfo deviceInf)
        {
            GenericAdapter deviceAdapter = null;
            // Only Wi-Fi, Ethernet and mobile-broadband infos are resolved. Any other type, or an
            // unknown Id, leaves statistics unchanged.
            if (deviceInf is WifiDeviceInfo)
            {
                MSMediaManager.GetInstance.GetAdapterByID(deviceInf.Id, out deviceAdapter);
            }
            else if (deviceInf is EtherNetDeviceInfo)
            {
                MSMediaManager.GetInstance.GetAdapterByID(deviceInf.Id, out deviceAdapter);
            }
            else if(deviceInf is MobileBroadbandDeviceInfo)
            {
                MSMediaManager.GetInstance.GetAdapterByID(deviceInf.Id, out deviceAdapter);
            }
            if (null != deviceAdapter)
            {
                (NetworkMonitorTask.Current as NetworkMonitorTask).ResetAdapterStatistics(deviceAdapter.DeviceInfo.Id);
            }
        }

        /// <summary>
        /// Checks whether the keep alive operation is success
        /// </summary>
        /// <returns>True if the keep alive operation is success else false</returns>
        public bool KeepAlive()
        {
            return true;
        }
        /// <summary>
        /// Check whether media is initialized or not
        /// </summary>
        /// <param name="mediaType">Media type</param>
        /// <returns></returns>
        public bool IsMediaInitialized(EnumMediaType mediaType)
        {
            bool retValue = false;

            IMSMediaManager manager = MSMediaManager.GetInstance;
            EnumMediaHandlerState state = manager.GetMediaHandlerState(mediaType);
            // States not listed here are reported as not initialized.
            switch (state)
            {
                case EnumMediaHandlerState.Failed:
                    {
                        retValue = false;
                        break;
                    }
                case EnumMediaHandlerState.Initialized:
                    {
                        retValue = true;
                        break;
                    }
            }
            return retValue;
        }

        /// <summary>
        /// Sets the media to given handler when available
        /// </summary>
        /// <param name="mediaType">media type</param>
        /// <returns> True if retrieved the value successfully</returns>
        public bool SetNextAdapter(EnumMediaType mediaType)
        {
            return MSMediaManager.GetInstance.SetNextAdapter(mediaType);
        }

        /// <summary>
        /// Get the Network traffic information or network statistics Information
        /// This information is generic and not specif to media type.
        /// </summary>
        /// <returns> Network statistics</returns>
        public AdapterNetworkStatisticsArg GetAdapterNetworkStatistics()
        {
            return SubNetworkStatistics.GetInstance().GetAdapterNetworkStatistics();
        }

        #endregion

        /// <summary>
        /// Convert MBModem.SIMStatusEnum to EnumSIMState
        /// </summary>
        /// <param name="pinLockState">MBModem.SIMStatusEnum enum to be converted</param>
        /// <returns>EnumSIMState equivalent</returns>
        EnumSIMState ConvertPINState(SIMStatusEnum pinLockState)
        {
            return SubSIMEvents.GetInstance().ConvertPINState(pinLockState);
        }
        /// <summary>
        /// Will renfresh the available adapters to proper value
        /// </summary>
        public void RefreshAvailableAdapters()
        {
            //Refresh the MB parameter
            MBHelper.Instance.RefreshMBDevices();
        }

        /// <summary>
        /// Will eject the device if that' possible
        /// </summary>
        /// <param name="deviceDetail">Device detail</param>
        /// <returns></returns>
        public bool EjectDevice(DeviceInfo deviceDetail)
        {
            bool retValue = false;
            _log.Info("DeviceUtility : Enter EjectDevice ");
            if (null == deviceDetail)
            {
                _log.Info("DeviceUtilite.EjectDevice : DeviceInf is null");
                return false;
            }

            // Only mobile-broadband devices are ejected; other media return false.
            switch (deviceDetail.AdapterType)
            {
                case EnumMediaType.MobileData:
                    retValue = EjectMBDevice(deviceDetail);
                    break;

                case EnumMediaType.WiFi:
                    break;

                case EnumMediaType.Ethernet:
                    break;
            }

            return retValue;
        }

        /// <summary>
        /// Eject MB device - Perform Soft Eject
        /// </summary>
        /// <param name="device">Mobile device</param>
        /// <returns></returns>
        private bool EjectMBDevice(DeviceInfo device)
        {
            bool retValue = false;

            //Check whether the DeviceId passed is valid or not
            MBHelper helper = MBHelper.Instance;
            List<MBDeviceInfo> deviceList = helper.GetMBDeviceList();
            // The Id must match a device the helper knows; otherwise nothing is ejected.
            foreach (MBDeviceInfo mbDevice in deviceList)
            {
                if (device.Id == mbDevice.Id)
                {
                    MBHelper.Instance.SoftEjectDevice(mbDevice);
                    retValue = true;
                    break;
                }
            }
            if (false == retValue)
                _log.Info("DeviceUtility.EjectMBDevice status= {0}", retValue);
            return retValue;
        }

        #region MB extended functions supported
        /// <summary>
        /// Gets the register status of network considering roaming
        /// </summary>
        /// <param name="roamingStatus">home/partner/other etc</param>
        /// <returns> true/false</returns>
        public EnumMBReturnCodes GetCurrentMBNetworkRoamingStatus(out EnumMBNetworkRoamingType roamingStatus)
        {
            return SubMobileDataManager.GetInstance().GetCurrentMBNetworkRoamingStatus(out roamingStatus);
        }

        /// <summary>
        /// Gets the registered network roaming status. This function call is supported only if preferred device is Generic Mobile adapter.
        /// </summary>
        /// <param name="networkNumber">Network number</param>
        /// <param name="roamingStatus">roaming status</param>
        /// <returns></returns>
        public EnumMBReturnCodes GetMBNetworkRoamingStatus(string networkNumber, out EnumMBNetworkRoamingType roamingStatus)
        {
            return SubMobileDataManager.GetInstance().GetMBNetworkRoamingStatus(networkNumber, out roamingStatus);
        }

        /// <summary>
        /// it will return information of roaming allowed or not from device/sim when registered to home network
        /// </summary>
        /// <returns></returns>
        public bool IsRoamingAllowed()
        {
            return SubMobileDataManager.GetInstance().IsRoamingAllowed();
        }

        /// <summary>
        /// Enable Network mode selection. This method returns the network type allowed from the mobile adapter based on data class supported on sim.
        /// </summary>
        /// <param name="allowedNetworks"></param>
        /// <returns>When success, an IEnumerable list is returned which conatins the allowed list of networks, when failed, it will return empty list</returns>
        public EnumMBReturnCodes EnableMBNetworkModeSelection(out List<EnumMBNetworkScanType> allowedNetworks)
        {
            return SubMobileDataManager.GetInstance().EnableMBNetworkModeSelection(out allowedNetworks);
        }

        /// <summary>
        /// Get user preferred network selection mode.
        /// </summary>
        /// <param name="scanModePref"></param>
        /// <param name="prefNetworkNumber"></param>
        /// <returns></returns>
        public EnumMBReturnCodes GetUserPrefMBNetworkScanMode(out EnumMBNetworkScanMode scanModePref, out string prefNetworkNumber)
        {
            return SubMobileDataManager.GetInstance().GetUserPrefMBNetworkScanMode(out scanModePref, out prefNetworkNumber);
        }

        /// <summary>
        /// Save user preferred network selection mode.
        /// </summary>
        /// <param name="scanModePref"></param>
        /// <param name="prefNetworkNumber"></param>
        /// <returns></returns>
        public EnumMBReturnCodes SaveUserPrefMBNetworkScanMode(EnumMBNetworkScanMode scanModePref, string prefNetworkNumber)
        {
            return SubMobileDataManager.GetInstance().SaveUserPrefMBNetworkScanMode(scanModePref, prefNetworkNumber);
        }

        /// <summary>
        /// Sets the network to Automatic mode.This method is called when the selected mode is not supportedby the newly connected mobile adapter.
        /// </summary>
        /// <returns></returns>
        public EnumMBReturnCodes SetAutomaticNetworkMode()
        {
            return SubMobileDataManager.GetInstance().SetAutomaticNetworkMode();
        }

        /// <summary>
        /// Sets the manual network mode. This function must be supported only after the perference value is saved.
        /// </summary>
        /// <param name="networkNumber"></param>
        /// <returns></returns>
        public EnumMBReturnCodes SetManualNetworkMode(string networkNumber)
        {
            return SubMobileDataManager.GetInstance().SetManualNetworkMode(networkNumber);
        }

        /// <summary>
        /// Get the Scanned Networks. This is supported in SPS 6 and above. This function call should be called on background thread 
        /// since the scanning takes time and will freeze the current UI thread.
        /// </summary>
        /// <param name="networkType"></param>
        /// <param name="mbNetworkList"></param>
        public EnumMBReturnCodes GetScannedMBNetworks(EnumMBNetworkScanType networkType, out List<MBNetworkScanInfo> mbNetworkList)
        {
            return SubMobileDataManager.GetInstance().GetScannedMBNetworks(networkType, out mbNetworkList);
        }

        /// <summary>
        /// Get both Software and hardware status. The check for hardware status is supported only for SPS 5 and above.
        /// On older versions, it will return the hardware status unknown. This behaviour is maintained for backward compatibility.
        /// </summary>
        /// <param name="currSWRadioState">SW state</param>
        /// <param name="currHWRadioState">HW State</param>
        /// <returns>bool success/failure</returns>
        public bool GetMBRadioStateEx(out EnumRadioState currSWRadioState, out EnumRadioState currHWRadioState)
        {
            return SubMobileDataManager.GetInstance().GetMBRadioStateEx(out currSWRadioState, out currHWRadioState);
        }
        #endregion

        #region MB band selection
        /// <summary>
        /// Get the list of bands/bearers.
        /// </summary>
        /// <param name="bandList"></param>
        /// <returns></returns>
        public EnumMBReturnCodes GetBandList(out Dictionary<EnumBandType, EnumBearerType> bandList)
        {
            return SubMobileDataManager.GetInstance().GetBandList(out bandList);
        }

        /// <summary>
        /// Sets the band type.This method is call when the selected mode is not supported by the newly connected mobile adapter.
        /// </summary>
        /// <param name="bandType"></param>
        /// <returns></returns>
        public EnumMBReturnCodes SetBandType(EnumBandType bandType)
        {
            return SubMobileDataManager.GetInstance().SetBandType(bandType);
        }

        /// <summary>
        /// Enable Band Selection
        /// </summary>
        /// <returns></returns>
        public EnumMBReturnCodes EnableBandSelection()
        {
            return SubMobileDataManager.GetInstance().EnableBandSelection();
        }

        /// <summary>
        /// Get user preferred band selection.
        /// </summary>
        /// <param name="bandType"></param>
        /// <returns></returns>
        public EnumMBReturnCodes GetUserPrefBandSelection(out EnumBandType bandType)
        {
            return SubMobileDataManager.GetInstance().GetUserPrefBandSelection(out bandType);
        }

        /// <summary>
        /// To get the current band on the mobile adapter
        /// </summary>
        /// <param name="bandType"></param>
        /// <returns></returns>
        public EnumMBReturnCodes GetCurrentBand(out EnumBandType bandType)
        {
            return SubMobileDataManager.GetInstance().GetCurrentBand(out bandType);
        }

        /// <summary>
        /// Save user preferred Band Selection.
        /// </summary>
        /// <param name="bandType"></param>
        /// <returns></returns>
        public EnumMBReturnCodes SaveUserPrefBandSelection(EnumBandType bandType)
        {
            return SubMobileDataManager.GetInstance().SaveUserPrefBandSelection(bandType);
        }
        #endregion

        #region MB bearer selection
        /// <summary>
        /// Get list of bearers only. So that the next band will be handled/set
        /// </summary>
        /// <param name="bearerList"></param>
        /// <returns></returns>
        public EnumMBReturnCodes GetBearerList(out List<EnumBearerType> bearerList)
        {
            return SubMobileDataManager.GetInstance().GetBearerList(out bearerList);
        }
        #endregion

        #region IMBRadioControl Members

        public bool GetRadioStateEx(out EnumRadioState currSWRadioState, out EnumRadioState currHWRadioState)
        {
            return SubMobileDataManager.GetInstance().GetMBRadioStateEx(out currSWRadioState, out currHWRadioState);
        }

        /// <summary>
        /// Check whether the MB device supports enableRadio/DisableRadio(true) or connect/disconnect(false).
        /// Work with the device sends the interface functions like GetRadioState, SetRadioState functions are working as expected. Not supported so far for NDIS driver.
        /// </summary>
        /// <returns>EnumMBReturnCodes</returns>
        public EnumMBReturnCodes IsExRadioEnableCapable()
        {
            return SubMobileDataManager.GetInstance().IsExMBRadioEnableCapable();
        }
        #endregion

        /// <summary>
        /// check if the pofile is config enabled yet.
        /// </summary>
        /// <returns></returns>
        public bool IsProfileConfigEnabled()
        {
            return SubMobileDataManager.GetInstance().IsProfileConfigEnabled();
        }

        #region MB Bearer selection
        /// <summary>
        /// Set the bearer type and check with device for supported ones if necessary
        /// </summary>
        /// <param name="bearerType"></param>
        /// <returns></returns>
        public EnumMBReturnCodes SetBearerType(EnumBearerType bearerType)
        {
            return SubMobileDataManager.GetInstance().SetBearerType(bearerType);
        }

        /// <summary>
        /// Enable Bearer Selection
        /// </summary>
        /// <returns></returns>
        public EnumMBReturnCodes EnableBearerSelection()
        {
            return SubMobileDataManager.GetInstance().EnableBearerSelection();
        }

        /// <summary>
        /// Get user prefered bearer selection
        /// </summary>
        /// <param name="bearerType"></param>
        /// <returns></returns>
        public EnumMBReturnCodes GetUserPrefBearerSelection(out EnumBearerType bearerType)
        {
            return SubMobileDataManager.GetInstance().GetUserPrefBearerSelection(out bearerType);
        }

        /// <summary>
        /// Save user preferred Bearer Selection.
        /// </summary>
        /// <param name="bearerType"></param>
        /// <returns></returns>
        public EnumMBReturnCodes SaveUserPrefBearerSelection(EnumBearerType bearerType)
        {
            return SubMobileDataManager.GetInstance().SaveUserPrefBearerSelection(bearerType);
        }
        #endregion

        /// <summary>
        /// Get user preferred MB Radio Selection information.
        /// </summary>
        /// <param name="mbRadioType"></param>
        /// <returns></returns>
        public EnumMBReturnCodes GetUserPrefMBRadioSelection(out EnumRadioState mbRadioType)
        {
            return SubMobileDataManager.GetInstance().GetUserPrefMBRadioSelection(out mbRadioType);
        }

        /// <summary>
        /// Save user preferred MB Radio Selection information.
        /// </summary>
        /// <param name="mbRadioType"></param>
        /// <returns></returns>
        public EnumMBReturnCodes SaveUserPrefMBRadioSelection(EnumRadioState mbRadioType)
        {
            // Listeners are notified of the radio state only after the preference is saved
            // successfully.
            EnumMBReturnCodes returnCode = SubMobileDataManager.GetInstance().SaveUserPrefMBRadioSelection(mbRadioType);
            if (returnCode == EnumMBReturnCodes.ERROR_SUCCESS)
            {
                CheckMBRadioStatus();
            }
            return returnCode;
        }

        #region SIM Locking Functions
        /// <summary>
        /// Get the MBAdapter instance for given device info.
        /// </summary>
        /// <param name="deviceInf"></param>
        /// <returns></returns>
        private MBAdapter GetMBAdapterFromDeviceInfo(DeviceInfo deviceInf)
        {
            MBAdapter mbAdapter = null;
            // Returns null for a null argument, a non-mobile-broadband info, or an Id with no
            // matching adapter.
            if (null == deviceInf)
            {
                _log.Info("deviceInf is null");
            }
            else if (deviceInf is MobileBroadbandDeviceInfo)
            {
                MobileBroadbandDeviceInfo mbDeviceInfo = deviceInf as MobileBroadbandDeviceInfo;
                GenericAdapter deviceAdapter = null;
                if (MSMediaManager.GetInstance.GetAdapterByID(mbDeviceInfo.Id, out deviceAdapter) && deviceAdapter != null)
                {
                    mbAdapter = deviceAdapter as MBAdapter;
                }
            }
            return mbAdapter;
        }

        /// <summary>
        /// IDeviceUtility method : To unlock the Sim
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="deviceInf"></param>
        /// <param name="pin"></param>
        /// <param name="PINState"></param>
        /// <returns></returns>
        public bool UnLockSIM(CookieInfo cookie, DeviceInfo deviceInf, string pin, ref EnumSIMState PINState)
        {
            bool retValue = false;
            MBAdapter mbAdapter = GetMBAdapterFromDeviceInfo(deviceInf);
            if (null != (GenericAdapter)mbAdapter)
            {
                try
                {
                    // An MBException is logged and turns into a false return. The PIN state is
                    // refreshed after the attempt, whether or not it succeeded.
                    mbAdapter.UnlockSIM(pin);
                    retValue = true;
                }
                catch (MBException mbException)
                {
                    _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbException.ReasonCode, mbException);
                }
                // PINState is left unchanged when no adapter is found.
                PINState = ConvertPINState(mbAdapter.PinLockState);
            }
            return retValue;
        }

        /// <summary>
        /// IDeviceUtility method : To unlock MEP
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="deviceInf"></param>
        /// <param name="pin"></param>
        /// <param name="PINState"></param>
        /// <returns></returns>
        public bool UnLockMEP(CookieInfo cookie, DeviceInfo deviceInf, string pin, ref EnumSIMState PINState)
        {
            bool retValue = false;
            MBAdapter mbAdapter = GetMBAdapterFromDeviceInfo(deviceInf);
            if (null != (GenericAdapter)mbAdapter)
            {
                try
                {
                    mbAdapter.UnlockMEP(pin);
                    retValue = true;
                }
                catch (MBException mbException)
                {
                    _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbException.ReasonCode, mbException);
                }
                PINState = ConvertPINState(mbAdapter.PinLockState);
            }
            return retValue;
        }

        /// <summary>
        /// IDeviceUtility method : To unlock MEP with PUK code
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="deviceInf"></param>
        /// <param name="pin"></param>
        /// <param name="PINState"></param>
        /// <returns></returns>
        public bool UnLockMEPPUK(CookieInfo cookie, DeviceInfo deviceInf, string pin, ref EnumSIMState PINState)
        {
            bool retValue = false;
            MBAdapter mbAdapter = GetMBAdapterFromDeviceInfo(deviceInf);
            if (null != (GenericAdapter)mbAdapter)
            {
                try
                {
                    mbAdapter.UnlockMEPPUK(pin);
                    retValue = true;
                }
                catch (MBException mbException)
                {
                    _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbException.ReasonCode, mbException);
                }
                PINState = ConvertPINState(mbAdapter.PinLockState);
            }
            return retValue;
        }

        /// <summary>
        /// IDeviceUtility method : To unlock Sim with puk and new pin code
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="deviceInf"></param>
        /// <param name="puk"></param>
        /// <param name="newpin"></param>
        /// <param name="PINState"></param>
        /// <returns></returns>
        public bool UnPUKSIM(CookieInfo cookie, DeviceInfo deviceInf, string puk, string newpin, ref EnumSIMState PINState)
        {
            bool retValue = false;
            MBAdapter mbAdapter = GetMBAdapterFromDeviceInfo(deviceInf);
            if (null != (GenericAdapter)mbAdapter)
            {
                try
                {
                    mbAdapter.UnPUKSim(puk, newpin);
                    retValue = true;
                }
                catch (MBException mbException)
                {
                    _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbException.ReasonCode, mbException);
                }
                PINState = ConvertPINState(mbAdapter.PinLockState);
            }
            return retValue;
        }

        /// <summary>
        /// IDeviceUtility method : To enable Sim Lock
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="deviceInf"></param>
        /// <param name="pin"></param>
        /// <param name="PINState"></param>
        /// <returns></returns>
        public bool EnableSIMLock(CookieInfo cookie, DeviceInfo deviceInf, string pin, ref EnumSIMState PINState)
        {
            bool retValue = false;
            MBAdapter mbAdapter = GetMBAdapterFromDeviceInfo(deviceInf);
            if (null != (GenericAdapter)mbAdapter)
            {
                try
                {
                    // Here the adapter's own return value is the result; an MBException leaves it
                    // false.
                    retValue = mbAdapter.EnablePinLock(pin);
                }
                catch (MBException mbException)
                {
                    _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbException.ReasonCode, mbException);
                }
                PINState = ConvertPINState(mbAdapter.PinLockState);
            }
            return retValue;
        }

        /// <summary>
        /// IDeviceUtility method : To disable Sim Lock
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="deviceInf"></param>
        /// <param name="pin"></param>
        /// <param name="PINState"></param>
        /// <returns></returns>
        public bool DisableSIMLock(CookieInfo cookie, DeviceInfo deviceInf, string pin, ref EnumSIMState PINState)
        {
            bool retValue = false;
            MBAdapter mbAdapter = GetMBAdapterFromDeviceInfo(deviceInf);
            if (null != (GenericAdapter)mbAdapter)
            {
                try
                {
                    retValue = mbAdapter.DisablePinLock(pin);
                }
                catch (MBException mbException)
                {
                    _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbException.ReasonCode, mbException);
                }
                PINState = ConvertPINState(mbAdapter.PinLockState);
            }
            return retValue;
        }

        /// <summary>
        /// IDeviceUtility method : To change the sim pin
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="deviceInf"></param>
        /// <param name="pin"></param>
        /// <param name="newpin"></param>
        /// <param name="PINState"></param>
        /// <returns></returns>
        public bool ChangeSIMPin(CookieInfo cookie, DeviceInfo deviceInf, string pin, string newpin, ref EnumSIMState PINState)
        {
            bool retValue = false;
            MBAdapter mbAdapter = GetMBAdapterFromDeviceInfo(deviceInf);
            if (null != (GenericAdapter)mbAdapter)
            {
                try
                {
                    retValue = mbAdapter.ChangeLockCode(pin, newpin);
                }
                catch (MBException mbException)
                {
                    _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbException.ReasonCode, mbException);
                }
                PINState = ConvertPINState(mbAdapter.PinLockState);
            }
            return retValue;
        }

        /// <summary>
        /// IDeviceUtility method : To check whether device uses sim or not
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="deviceInf"></param>
        /// <param name="deviceUsesSIM"></param>
        /// <returns></returns>
        public bool GetDeviceUsesSIM(CookieInfo cookie, DeviceInfo deviceInf, ref bool deviceUsesSIM)
        {
            bool retValue = false;
            MBAdapter mbAdapter = GetMBAdapterFromDeviceInfo(deviceInf);
            if (null != (GenericAdapter)mbAdapter)
            {
                deviceUsesSIM = mbAdapter.SupportsPinLock;
                retValue = true;
            }

            return retValue;
        }

        /// <summary>
        /// IDeviceUtility method : To get the SIM status
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="deviceInf"></param>
        /// <param name="LockEnabled"></param>
        /// <param name="PINState"></param>
        /// <returns></returns>
        public bool GetSIMStatus(CookieInfo cookie, DeviceInfo deviceInf, ref bool LockEnabled, ref EnumSIMState PINState)
        {
            bool retValue = false;
            MBAdapter mbAdapter = GetMBAdapterFromDeviceInfo(deviceInf);
            if (null != (GenericAdapter)mbAdapter)
            {
                // The lock counts as enabled only in the lock-enabled state.
                LockEnabled = mbAdapter.PinEnableState == SIMStatusEnum.LOCK_ENABLED ? true : false;
                PINState = ConvertPINState(mbAdapter.PinLockState);
                retValue = true;
            }

            return retValue;
        }

        /// <summary>
        /// IDeviceUtility method : To check whether save SIM PIN allowed or not
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="deviceInf"></param>
        /// <param name="saveSIMPINAllowed"></param>
        /// <returns></returns>
        public bool GetSaveSIMPINAllowed(CookieInfo cookie, DeviceInfo deviceInf, ref bool saveSIMPINAllowed)
        {
            // Saving the SIM PIN is always reported as allowed, whatever the device.
            saveSIMPINAllowed = true;
            return true;
        }

        /// <summary>
        /// IDeviceUtility method : To check sim pin is saved or not
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="deviceInf"></param>
        /// <param name="isSIMPINSaved"></param>
        /// <returns></returns>
        public bool GetIsSIMPINSaved(CookieInfo cookie, DeviceInfo deviceInf, ref bool isSIMPINSaved)
        {
            bool retValue = false;
            MBAdapter mbAdapter = GetMBAdapterFromDeviceInfo(deviceInf);
            isSIMPINSaved = false;
            string pin = null;
            // Saved PINs are keyed by the hardware serial number. Devices without a PIN lock or
            // without a serial report false.
            if (null != (GenericAdapter)mbAdapter && mbAdapter.SupportsPinLock)
            {
                try
                {
                    string deviceId = mbAdapter.QueryHwSerialNumber();
                    if (!string.IsNullOrEmpty(deviceId))
                    {
                        retValue = ConfigManager.ConfigManagerInstance.GetSIMPinRecord(deviceId, out isSIMPINSaved, out pin);
                    }
                }
                catch (Exception ex)
                {
                    _log.Info(ex);
                }
            }
            
            return retValue;
        }

        /// <summary>
        /// IDeviceUtility method : To save sim pin
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="deviceInf"></param>
        /// <param name="isSIMPINSaved"></param>
        /// <param name="pin"></param>
        /// <returns></returns>
        public bool SaveSIMPIN(CookieInfo cookie, DeviceInfo deviceInf, bool isSIMPINSaved, string pin)
        {
            bool retValue = false;
            MBAdapter mbAdapter = GetMBAdapterFromDeviceInfo(deviceInf);
            if (null != (GenericAdapter)mbAdapter && mbAdapter.SupportsPinLock)
            {
                try
                {
                    string deviceId = mbAdapter.QueryHwSerialNumber();
                    if (!string.IsNullOrEmpty(deviceId))
                    {
                        // A false flag clears any stored PIN for the device instead of saving one;
                        // pin is ignored in that case.
                        if(isSIMPINSaved)
                        {
                            retValue = ConfigManager.ConfigManagerInstance.SaveSIMPIN(deviceId, pin);
                        }
                        else
                        {
                            retValue = ConfigManager.ConfigManagerInstance.ClearSIMPIN(deviceId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Info(ex);
                }
            }
            return retValue;
        }
        #endregion SIM Locking Functions

        /// <summary>
        /// IDeviceUtilit2 method : To set the prefered data service name for DSL adapters.
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public bool SetDSLServiceName(string serviceName)
        {
            return ConfigManager.ConfigManagerInstance.SetUserPrefDSLServiceName(serviceName);
        }

        /// <summary>
        /// IDeviceUtilit2 method : To get the prefered dataservice name for DSL adapters.
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public bool GetDSLServiceName(out string serviceName)
        {
            return ConfigManager.ConfigManagerInstance.GetUserPrefDSLServiceName(out serviceName);
        }

        /// <summary>
        /// Returns the current active DSL adapter
        /// </summary>
        /// <param name="activeAdapter"> Returns the active DSL adapter</param>
        /// <returns>True if retrieved the value successfully</returns>
        public bool GetActiveDSLAdapter(out DeviceInfo activeAdapter)
        {
            bool retState = false;
            activeAdapter = null;
            GenericAdapter dslAdapter;
            //Get Preferred DSL adapter
            if (MSMediaManager.GetInstance.GetPreferredAdapterByMedia(EnumMediaType.DSL, out dslAdapter))
            {
                if (null != dslAdapter)
                {
                    DSLDeviceInfo deviceInfo = new DSLDeviceInfo();
                    deviceInfo.AdapterType = dslAdapter.DeviceInfo.Media;
                    deviceInfo.DeviceName = dslAdapter.DeviceInfo.Description;
                    deviceInfo.FriendlyName = dslAdapter.DeviceInfo.FriendlyName;
                    deviceInfo.IsActive = dslAdapter.IsPreferred;
                    deviceInfo.IsAllowed = dslAdapter.IsSupported;
                    deviceInfo.Id = dslAdapter.DeviceInfo.Id;
                    activeAdapter = deviceInfo;
                    _log.Info("Active {0} Adapter : Name = {1},Friendly Name = {2},ID = {3},Active = {4}",
                        deviceInfo.AdapterType,
                        deviceInfo.DeviceName,
                        deviceInfo.FriendlyName,
                        deviceInfo.Id,
                        dslAdapter.IsPreferred.ToString());
                    retState = true;
                }
            }
            else
            {
                // This message reaches only the DSL branch, although it says Wi-Fi.
                _log.Info("None of the wifi adapters are set as active");
            }
            return retState;
        }

        /// <summary>
        /// Set the preffered DSL adapter
        /// </summary>
        /// <param name="dslAdapter"> Preffered DSL adapter</param>
        /// <returns>True if retrieved the value successfully</returns>
        public bool SetActiveDSLAdapter(DeviceInfo dslAdapter)
        {
            bool retStatus = false;
            DSLDeviceInfo activeAdapter = null;
            //Casting Generic Device Info 
            activeAdapter = dslAdapter as DSLDeviceInfo;
            if (null != activeAdapter)
            {
                _log.Info("Setting Preferred DSL Adapter as GUID = {0}", activeAdapter.Id);
                retStatus = MSMediaManager.GetInstance.SetPreferredAdapterByMedia(EnumMediaType.DSL, activeAdapter.Id);
            }
            else
            {
                _log.Info("DSL Adapter information is empty");
            }
            return retStatus;
        }
    }
}
