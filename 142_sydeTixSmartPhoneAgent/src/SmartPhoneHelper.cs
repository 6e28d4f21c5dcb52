/*
 * Watches for smartphones that are plugged in, USB-tethered or serving as the Wi-Fi hotspot, and
 * tells the user once about each newly seen platform. Initialize loads a portable-device XML
 * database from the active profile, hooks OS device-change events, and runs a first plugged-in
 * check, with a USB-tethering check only if that misses. Later device changes start the same two
 * checks on a background thread, while hotspot checks run only through
 * DetectHotspotTetheredDevice. Every check funnels into DetectSmartPhone, which keeps a list of
 * lowercase platform names so each platform is announced once until the list is trimmed or
 * cleared. A completed full configuration update, or a user turning notices off, tears the agent
 * down through UnInitialize and may rebuild it.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Collections.Generic;

using sydeTix.Logger;
using sydeTix.ConfigMgr;
using sydeTix.galroLor;
using sydeTix.EPcmdHelper;
using sydeTix.EventDispatchAndSink;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;


namespace sydeTix.SmartPhoneAgent
{
    /// <summary>
    /// Platform reported by the device database. DetectSmartPhone lowercases the enum name (for
    /// example ANDROID becomes "android") both for its detected list and for the configuration key
    /// of the notification text.
    /// </summary>
    public enum SMARTPHONEPLATFORM
    {
        UNKNOWN = 0,
        IOS = 1,
        ANDROID = 2,
        BLACKBERRY = 3
    };

    /// <summary>
    /// Selects which check DetectSmartPhone runs. ALL tries hotspot, then plugged-in, then USB
    /// tethering, and stops at the first hit.
    /// </summary>
    public enum SMARTPHONEDETECTIONTYPE
    {
        UNKNOWN=0,
        PLUGGED_IN=1,
        USB_TETHERING=2,
        HOTSPOT_TETHERING=3,
        ALL=4
    };

    public class SmartPhoneHelper
    {
        #region Member variables

        /// <summary>
        /// Single shared instance; the private constructor keeps all callers on this object.
        /// </summary>
        static readonly SmartPhoneHelper _instance = new SmartPhoneHelper();
        private const string PORTABLE_DEVICE_DB = "PortableDeviceDB.xml";
        private readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Null until Initialize loads it and again after UnInitialize. Each DetectPlatformFrom
        /// helper returns false while it is null, so no device is matched.
        /// </summary>
        private PortableDeviceDB _portableDeviceDB;
        /// <summary>
        /// Set only after the database loads; gates hotspot checks, DetectHotspotTetheredDevice and
        /// UnInitialize.
        /// </summary>
        private bool _isInitialized = false;
        private System.Threading.Thread _deviceDetectThread;
        /// <summary>
        /// Taken with TryEnter in OnOSDeviceChange, so a device event that arrives while another is
        /// being handled is dropped, not queued.
        /// </summary>
        private object _deviceArrivalLock = new object();
        /// <summary>
        /// Lowercase platform names already announced. A platform is announced only when it is not
        /// yet in the list, and the list holds each name at most once.
        /// </summary>
        private List<string> _detectedDevicePlatformList = new List<string>();
        /// <summary>
        /// Keeps ScanSmartphoneDevices to one detection thread at a time; ThreadProc resets it when
        /// both its checks finish.
        /// </summary>
        private bool _detectionInProgress = false;

        #endregion Member variables

        #region Constructors

        private SmartPhoneHelper()
        {
            
        }

        public static SmartPhoneHelper SmartPhoneHelperInstance
        {
            get
            {
                return _instance;
            }
        }

        #endregion Constructors

        #region Detection Methods

        /// <summary>
        /// Builds an XmlSerializer for T and reads the file through SecuredXML. Exceptions are not
        /// caught here and reach the caller, which for Initialize means they are logged.
        /// </summary>
        private T DeserializeFromXml<T>(string path)
        {
            T obj;

            System.Xml.Serialization.XmlSerializer xSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));


            using (TextReader textReader = SecuredXML.ReadXMLWithReader(path, SecuredXML.UnSecureOption.None))
            {
                obj = (T)xSerializer.Deserialize(textReader);
            }

            return obj;
        }

        /// <summary>
        /// Picks the setup device class to enumerate. Windows NT with major version 6 or higher
        /// gets the first GUID and older NT gets the second. Any other platform, or an exception,
        /// returns false with an empty GUID, and IsSmartPhonePluggedIn then reports no phone.
        /// </summary>
        private bool GetDeviceClass(out Guid deviceGuid)
        {
            deviceGuid = new Guid();
            try
            {
                OperatingSystem osInfo = System.Environment.OSVersion;
                if (osInfo.Platform == PlatformID.Win32NT)
                {
                    if (osInfo.Version.Major >= 6)
                    {
                        deviceGuid = new Guid("eec5ad98-8080-425f-922a-dabf3de3f69a");
                    }
                    else
                    {
                        deviceGuid = new Guid("36fc9e60-c465-11cf-8056-444553540000");
                    }

                    return true;
                }
                    
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Lowercases the property text before handing it to the device database, so matching does
        /// not depend on the case the driver reports. A null or empty builder returns false.
        /// </summary>
        private bool DetectPlatformFromDevicePropertyString(StringBuilder str, out SMARTPHONEPLATFORM platformType)
        {
            platformType = SMARTPHONEPLATFORM.UNKNOWN;
            bool isSmartPhone = false;

            try
            {
                if (_portableDeviceDB == null)
                    return false;

                if (str != null && str.Length > 0)
                {
                    string deviceDescription = str.ToString().ToLower();
                    return _portableDeviceDB.DetectPlatformFromDevicePropertyString(deviceDescription, out platformType);
                }
            }
            catch (Exception e)
            {
                _log.Info("Exception in DetectPlatformFromDevicePropertyString {0}", e.Message);
                isSmartPhone = false;
            }

            return isSmartPhone;
        }

        /// <summary>
        /// Passes the adapter description and name to the database unchanged; any exception is
        /// logged and reported as no match.
        /// </summary>
        private bool DetectPlatformFromNetworkInterfaceString(string deviceDescription, string deviceName, out SMARTPHONEPLATFORM platformType)
        {
            platformType = SMARTPHONEPLATFORM.UNKNOWN;
            bool isSmartPhone = false;

            try
            {
                if (_portableDeviceDB == null)
                    return false;

                return _portableDeviceDB.DetectPlatformFromNetworkInterfaceString(deviceDescription, deviceName, out platformType);
            }
            catch (Exception e)
            {
                _log.Info("Exception in DetectPlatformFromNetworkInterfaceString {0}", e.Message);
                isSmartPhone = false;
            }

            return isSmartPhone;
        }

        /// <summary>
        /// Matches the network SSID and access point MAC address against the database. A database
        /// exception is logged and counts as no match.
        /// </summary>
        private bool DetectPlatformFromWifiHotspotString(string ssid, string apMACAddress, out SMARTPHONEPLATFORM platformType)
        {
            platformType = SMARTPHONEPLATFORM.UNKNOWN;
            bool isSmartPhone = false;

            try
            {
                if (_portableDeviceDB == null)
                    return false;

                return _portableDeviceDB.DetectPlatformFromWiFiHotspot(ssid, apMACAddress, out platformType);
                
            }
            catch (Exception e)
            {
                _log.Info("Exception in DetectPlatformFromWifiHotspotString {0}", e.Message);
                isSmartPhone = false;
            }

            return isSmartPhone;
        }

        /// <summary>
        /// Enumerates the device class chosen by GetDeviceClass and, for each device, tests four
        /// registry properties in turn: description, manufacturer, friendly name, location. The
        /// first match frees the device list and returns true with the matched platform.
        /// </summary>
        private bool IsSmartPhonePluggedIn(out SMARTPHONEPLATFORM platformType)
        {
            platformType = SMARTPHONEPLATFORM.UNKNOWN;
            try
            {
                Guid deviceGuid = new Guid();
                if (!GetDeviceClass(out deviceGuid))
                    return false;

                IntPtr hdevInfo = Native.SetupDiGetClassDevs(ref deviceGuid, 0, IntPtr.Zero, 2u);
                // An all-ones handle value (-1) is the failed-call result from
                // SetupDiGetClassDevs, so nothing is enumerated.
                if (hdevInfo.ToInt32() == -1)
                    return false;

                Native.SP_DEVINFO_DATA deviceInfoData = new Native.SP_DEVINFO_DATA();
                deviceInfoData.cbSize = 28;
                deviceInfoData.devInst = 0;
                deviceInfoData.classGuid = System.Guid.Empty;
                deviceInfoData.reserved = 0;

                // Indexes climb from 0 until SetupDiEnumDeviceInfo returns false, which ends the
                // walk over the list.
                for (uint index = 0; Native.SetupDiEnumDeviceInfo(hdevInfo, index, deviceInfoData); index++)
                {
                    // Each property sits in its own try block so one failed read or match still
                    // lets the other properties of the same device be tested.
                    try
                    {
                        //device description
                        StringBuilder szDeviceDesc = new StringBuilder("");
                        szDeviceDesc.Capacity = 1000;
                        // The length passed matches the builder capacity of 1000 set just above.
                        Native.SetupDiGetDeviceRegistryProperty(hdevInfo, deviceInfoData, 0u,
                                                                0, szDeviceDesc, 1000, IntPtr.Zero);
                        if (DetectPlatformFromDevicePropertyString(szDeviceDesc, out platformType))
                        {
                            // The list is freed on each early return as well as after the loop.
                            Native.SetupDiDestroyDeviceInfoList(hdevInfo);
                            _log.Info("DetectSmartPhone: Detected a Plugged-in SmartPhone");
                            return true;
                        }
                    }
                    catch (Exception) { }

                    try
                    {
                        //manufacturer
                        StringBuilder szManufacturer = new StringBuilder("");
                        szManufacturer.Capacity = 1000;
                        Native.SetupDiGetDeviceRegistryProperty(hdevInfo, deviceInfoData, 11u,
                                                                0, szManufacturer, 1000, IntPtr.Zero);
                        if (DetectPlatformFromDevicePropertyString(szManufacturer, out platformType))
                        {
                            Native.SetupDiDestroyDeviceInfoList(hdevInfo);
                            _log.Info("DetectSmartPhone: Detected a Plugged-in SmartPhone");
                            return true;
                        }
                    }
                    catch (Exception) { }

                    try
                    {
                        //friendly name
                        StringBuilder szFriendlyName = new StringBuilder("");
                        szFriendlyName.Capacity = 1000;
                        Native.SetupDiGetDeviceRegistryProperty(hdevInfo, deviceInfoData, 12u,
                                                                0, szFriendlyName, 1000, IntPtr.Zero);
                        if (DetectPlatformFromDevicePropertyString(szFriendlyName, out platformType))
                        {
                            Native.SetupDiDestroyDeviceInfoList(hdevInfo);
                            _log.Info("DetectSmartPhone: Detected a Plugged-in SmartPhone");
                            return true;
                        }
                    }
                    catch (Exception) { }


                    try
                    {
                        //location information
                        StringBuilder szLocation = new StringBuilder("");
                        szLocation.Capacity = 1000;
                        Native.SetupDiGetDeviceRegistryProperty(hdevInfo, deviceInfoData, 13u,
                                                                0, szLocation, 1000, IntPtr.Zero);
                        // Logs the location text of every enumerated device, matched or not.
                        _log.Info("DetectSmartPhone: Location property info: {0}", szLocation);
                        if (DetectPlatformFromDevicePropertyString(szLocation, out platformType))
                        {
                            Native.SetupDiDestroyDeviceInfoList(hdevInfo);
                            _log.Info("DetectSmartPhone: Detected a Plugged-in SmartPhone");
                            return true;
                        }
                    }
                    catch (Exception) { }
                }

                Native.SetupDiDestroyDeviceInfoList(hdevInfo);
            }
            catch (Exception e)
            {

                _log.Info("Exception in IsSmartPhonePluggedIn {0}", e.Message);
            }

            return false;
        }

        /// <summary>
        /// Walks all network adapters and returns true at the first one whose description or name
        /// the database recognizes, with that platform. No adapters, no match, or an exception all
        /// return false.
        /// </summary>
        public bool IsUSBTethered(out SMARTPHONEPLATFORM platform)
        {
            bool isUSBTethered = false;
            platform = SMARTPHONEPLATFORM.UNKNOWN;

            try
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                if (interfaces == null || interfaces.Length < 1)
                    return false;

                foreach (NetworkInterface adapter in interfaces)
                {
                    IPInterfaceProperties properties = adapter.GetIPProperties();

                    if (DetectPlatformFromNetworkInterfaceString(adapter.Description, adapter.Name, out platform))
                    {
                        _log.Info("DetectSmartPhone: USB Tethered Device Detected");
                        return true;
                    }          
                }
            }
            catch (Exception e)
            {
                _log.Info("Exception in IsUSBTethered {0}", e.Message);
                isUSBTethered = false;
            }

            return isUSBTethered;
        }

        /// <summary>
        /// Asks the endpoint command proxy for the current media type and, only when the command
        /// returns 0 and the value is "wifi" in any case, fetches the network name and access point
        /// MAC for the database lookup. Returns false before initialization.
        /// </summary>
        public bool IsTetheredAsWifiHotspot(out SMARTPHONEPLATFORM platform)
        {
            bool isHotspotTethered = false;
            platform = SMARTPHONEPLATFORM.UNKNOWN;

            if (_isInitialized == false)
            {
                return false;
            }

            try
            {
                string cmdResultMediaType = string.Empty;
                string cmdResultSSID = string.Empty;
                string cmdResultMACAddress = string.Empty;

                // Formats to "var /get  mediaType", with two spaces, because the first argument
                // already ends in a space.
                string varGetCmd = String.Format("{0} {1}", "var /get ", "mediaType");

                int result = EPCmdProxy.Instance.ExecuteEPCmd(varGetCmd, out cmdResultMediaType);

                if (result == 0 &&
                    String.IsNullOrEmpty(cmdResultMediaType) == false &&
                    cmdResultMediaType.ToLower().Equals("wifi"))
                {

                    varGetCmd = String.Format("{0} {1}", "var /get ", "networkName");

                    // Return codes of the SSID and MAC queries are not checked; whatever the out
                    // strings hold is passed to the database.
                    EPCmdProxy.Instance.ExecuteEPCmd(varGetCmd, out cmdResultSSID);

                    varGetCmd = String.Format("{0} {1}", "var /get ", "apMACAddress");

                    EPCmdProxy.Instance.ExecuteEPCmd(varGetCmd, out cmdResultMACAddress);

                    isHotspotTethered = DetectPlatformFromWifiHotspotString(cmdResultSSID, cmdResultMACAddress, out platform);

                    if(isHotspotTethered)
                        _log.Info("DetectSmartPhone: Hotspot Tethered Device Detected");
                }
            }
            catch (Exception e)
            {
                _log.Info("Exception in IsTetheredAsWifiHotspot {0}", e.Message);
                isHotspotTethered = false;
            }

            return isHotspotTethered;
        }

        /// <summary>
        /// Runs the chosen check and maintains the announced-platform list. A hit adds the platform
        /// if new and shows a notice when ShowNotifications allows it, then returns true even when
        /// the platform was already known. A miss trims or clears the list as below and returns
        /// false, as does any exception.
        /// </summary>
        private bool DetectSmartPhone(SMARTPHONEDETECTIONTYPE detectionType)
        {
            SMARTPHONEPLATFORM platform = SMARTPHONEPLATFORM.UNKNOWN;
            bool deviceDetected = false;

            try
            {

                switch (detectionType)
                {
                    case SMARTPHONEDETECTIONTYPE.HOTSPOT_TETHERING:
                        if (IsTetheredAsWifiHotspot(out platform))
                        {
                            deviceDetected = true;
                        }
                        break;

                    case SMARTPHONEDETECTIONTYPE.PLUGGED_IN:
                        // TriggerDeviceScanNotifications runs before the list is updated below,
                        // because it decides on a BlackBerry event by whether "blackberry" is
                        // already in the list.
                        if (IsSmartPhonePluggedIn(out platform))
                        {
                            deviceDetected = true;
                        }
                        TriggerDeviceScanNotifications(deviceDetected, platform);
                        break;

                    case SMARTPHONEDETECTIONTYPE.USB_TETHERING:
                        if (IsUSBTethered(out platform))
                        {
                            deviceDetected = true;
                        }
                        break;

                    case SMARTPHONEDETECTIONTYPE.ALL:
                        // Short-circuit order means later checks run only if earlier ones miss,
                        // and platform ends up holding the result of the last check that ran.
                        if (IsTetheredAsWifiHotspot(out platform) || 
                            IsSmartPhonePluggedIn(out platform) ||
                            IsUSBTethered(out platform))
                        {
                            deviceDetected = true;
                        }
                        break;
                }

                if (deviceDetected)
                {
                    if (!_detectedDevicePlatformList.Contains(platform.ToString().ToLower()))
                    {
                        _detectedDevicePlatformList.Add(platform.ToString().ToLower());

                        if (ShowNotifications)
                        {
                            SendDeviceDetectedNotification(platform);
                        }
                    }

                    return true;
                }
                else if (detectionType == SMARTPHONEDETECTIONTYPE.PLUGGED_IN)
                {
                    // A plugged-in miss is followed by the USB tethering check, so only the
                    // BlackBerry entry used by TriggerDeviceScanNotifications is dropped here.
                    _detectedDevicePlatformList.Remove(SMARTPHONEPLATFORM.BLACKBERRY.ToString().ToLower());
                }
                else
                {
                    // A miss from any other single detection type clears the list, including
                    // platforms found by other types. For example, a hotspot check that misses
                    // forgets a plugged-in platform seen earlier.
                    _log.Info("DetectSmartPhone clearing the platform cache list");
                    _detectedDevicePlatformList.Clear();
                }

            }
            catch (Exception e)
            {
                _log.Info("Exception in DetectSmartPhone {0}", e.Message);
            }

            return false;
        }

        /// <summary>
        /// Dispatches a device-scan event when a BlackBerry appears or disappears across plugged-in
        /// checks. For example, a first BlackBerry hit finds no "blackberry" entry and fires; the
        /// next hit finds the entry and does nothing; a later miss finds the entry and fires again
        /// before DetectSmartPhone removes it.
        /// </summary>
        private void TriggerDeviceScanNotifications(bool deviceDetected, SMARTPHONEPLATFORM platform)
        {
            if ((!deviceDetected) && 
                 _detectedDevicePlatformList.Contains(SMARTPHONEPLATFORM.BLACKBERRY.ToString().ToLower()))
            {
                MBScanDeviceEvent sde = new MBScanDeviceEvent();
                MobilityEngineEventDispatcher.DispatchEvent(sde);
                return;
            }

            if ((deviceDetected) && 
                (platform == SMARTPHONEPLATFORM.BLACKBERRY) && 
                 !(_detectedDevicePlatformList.Contains(SMARTPHONEPLATFORM.BLACKBERRY.ToString().ToLower())))
            {
                MBScanDeviceEvent sde = new MBScanDeviceEvent();
                MobilityEngineEventDispatcher.DispatchEvent(sde);
            }
        }

        /// <summary>
        /// Reads the message and checkbox text for the platform from configuration and shows
        /// nothing when the message is empty. When the message box returns false, notices are
        /// turned off, which also tears down the agent through SetSmartPhoneNotifications.
        /// </summary>
        private void SendDeviceDetectedNotification(SMARTPHONEPLATFORM platform)
        {
            try
            {
                string message = string.Empty;
                string checkboxMessage = string.Empty;
                ConfigManager.ConfigManagerInstance.GetSmartPhoneNotificationMessage(platform.ToString().ToLower(), out message, out checkboxMessage);

                if (String.IsNullOrEmpty(message) == false)
                {
                    _log.Info("SmartPhone Details {0}", platform.ToString());

                    bool checkboxNotChecked = EPCmdProxy.Instance.UIMessageBoxWithCheckbox(message, checkboxMessage,
                                                                    EPCmdProxy.MsgBoxButton.OK,
                                                                    EPCmdProxy.ToastUIIcon.Information,
                                                                    0u);
                    if (checkboxNotChecked == false)
                    {
                        SetSmartPhoneNotifications(false);
                        
                    }
                }
            }
            catch (Exception e)
            {

                _log.Info("Exception in TriggerSmartPhoneNotification {0}", e.Message);
            }
        }

        /// <summary>
        /// Read only when a platform is newly detected, so both configuration values are fetched
        /// fresh each time.
        /// </summary>
        private bool ShowNotifications
        {
            get
            {
                bool userPref = false;

                bool notificationEnabled = ConfigManager.ConfigManagerInstance.AreSmartPhoneNotificationsEnabled();
                ConfigManager.ConfigManagerInstance.GetUserPrefSmartPhoneNotification(out userPref);

                // Notices appear only when both the global setting and the user preference are on.
                // With no stored preference the configuration reports it off.
                if (userPref == false)
                    return false;

                if (notificationEnabled == false)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Starts ThreadProc on a named managed thread so event handling returns at once. While a
        /// scan is running, further calls return without doing anything.
        /// </summary>
        private void ScanSmartphoneDevices()
        {
            if(_detectionInProgress)
                return;
          
            _detectionInProgress = true;
            _deviceDetectThread = ManagedThread.CreateThread("SmartphoneDetect", new System.Threading.ThreadStart(ThreadProc));
            _deviceDetectThread.Start();
        }

        /// <summary>
        /// Same sequence as the first check in Initialize: USB tethering is tried only when no
        /// plugged-in phone is found. Hotspot detection is not part of this scan.
        /// </summary>
        private void ThreadProc()
        {
            if (DetectSmartPhone(SMARTPHONEDETECTIONTYPE.PLUGGED_IN) == false)
            {
                DetectSmartPhone(SMARTPHONEDETECTIONTYPE.USB_TETHERING);
            }

            _detectionInProgress = false;
        }

        /// <summary>
        /// Device arrival and removal both start a rescan, since the list also has to react to
        /// phones being unplugged.
        /// </summary>
        private void OnOSDeviceChange(object sender, DeviceEvent evt)
        {
            switch (evt.Type)
            {
                case DeviceEventType.DeviceArrival:
                case DeviceEventType.DeviceRemoval:

                    if(evt == null)
                        return;

                    if (System.Threading.Monitor.TryEnter(_deviceArrivalLock))
                    {
                        try
                        {
                            ScanSmartphoneDevices();
                        }
                        finally
                        {
                            System.Threading.Monitor.Exit(_deviceArrivalLock);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reacts only to a completed, non-partial update whose info message matches the text
        /// exactly, and reloads so a changed device database file takes effect.
        /// </summary>
        private void OnClientUpdateEvent(ClientUpdateEventArg updateEventArg)
        {
            if ((updateEventArg != null  && 
                updateEventArg.UpdateNotificationCode == EnumUpdateNotificationCode.Info &&
                updateEventArg.NotificationMessage == "Configuration file was successfully updated." &&
                updateEventArg.UpdateProgressState == EnumUpdateProgressState.Done &&
                (updateEventArg.PartialUpdate == false) ))
            {
                // UnInitialize runs first so that, when the agent was initialized, the
                // device-change handler and the update subscription are removed before Initialize
                // adds them again.
                UnInitialize();
                Initialize();
            }
        }

        /// <summary>
        /// Public entry for hotspot checks; ignored until the database is loaded. Runs on the
        /// caller's thread.
        /// </summary>
        public void DetectHotspotTetheredDevice()
        {
            if (_isInitialized == false)
                return;

            DetectSmartPhone(SMARTPHONEDETECTIONTYPE.HOTSPOT_TETHERING);
        }

        #endregion Detection Methods

        /// <summary>
        /// Stores the user preference, then stops or restarts the agent to match it.
        /// </summary>
        private void SetSmartPhoneNotifications(bool enable)
        {
            ConfigManager.ConfigManagerInstance.SetUserPrefSmartPhoneNotification(enable);

            if (enable == false)
            {
                UnInitialize();
            }
            else
            {
                Initialize();
            }
        }
        #region General Public Methods

        /// <summary>
        /// Initialize the SmartPhone agent
        /// </summary>
        public void Initialize()
        {
            try
            {
                // The database file is looked up in the active profile folder; when it is missing,
                // the agent stays uninitialized and no device handler is attached.
                string deviceDBPath = Path.Combine(ActivePath.GetActiveProfilePath(), PORTABLE_DEVICE_DB);

                if (File.Exists(deviceDBPath))
                {
                    _portableDeviceDB = DeserializeFromXml<PortableDeviceDB>(deviceDBPath);

                    if (_portableDeviceDB != null)
                    {
                        _isInitialized = true;

                        DeviceWatcher watcher = DeviceWatcher.Instance;
                        // Subscribed only after the database is in place, so device events never
                        // reach the lookups while it is still null.
                        watcher.DeviceChangeEvent +=
                                 new DeviceEventHandler(OnOSDeviceChange);

                        // The first scan runs synchronously on the calling thread, unlike scans
                        // started by device events.
                        if (DetectSmartPhone(SMARTPHONEDETECTIONTYPE.PLUGGED_IN) == false)
                        {
                            DetectSmartPhone(SMARTPHONEDETECTIONTYPE.USB_TETHERING);
                        }
                    }
                }

                // Subscribed even when the database file is missing, so a later configuration
                // update can call Initialize again and load it.
                ConfigManager.ConfigManagerInstance.SubcribeClientUpdateProgressEvent(new ClientUpdateCallback(OnClientUpdateEvent));

            }
            catch (Exception e)
            {

                _log.Info("Exception during initialization {0}", e.ToString());
            }

        }

        /// <summary>
        /// UnInitialize the SmartPhone agent
        /// </summary>
        public void UnInitialize()
        {
            if(_isInitialized == false)
                return;

            ConfigManager configMgr = ConfigManager.ConfigManagerInstance;

            if (configMgr != null)
            {
                // A new delegate built from the same instance and method compares equal to the
                // subscribed one, so this removes the earlier subscription.
                configMgr.UnSubcribeClientUpdateProgressEvent(new ClientUpdateCallback(OnClientUpdateEvent));
            }

            DeviceWatcher watcher = DeviceWatcher.Instance;

            watcher.DeviceChangeEvent -= new DeviceEventHandler(OnOSDeviceChange);

            // Clearing the database makes any detection still in progress on the background thread
            // report no device.
            _portableDeviceDB = null;

            _isInitialized = false;
        }

    #endregion General Public Methods

    }
}
