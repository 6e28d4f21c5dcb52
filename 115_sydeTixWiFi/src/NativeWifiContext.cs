using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using NativeWifi;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.NetworkStructs;

namespace sydeTix.WiFi
{
    /// <summary>
    /// One Wi-Fi adapter over the Native Wifi API. The notifications of its wireless interface come
    /// through WLANEventTranslator; each one moves the adapter's state machine (the _WifiAdapterXxx
    /// events) and is handed to the registered WiFiNotificationDelegates as an EnumNetworkEventType
    /// code. The connected, link-local and IP-acquiring notifications come from the state machine
    /// through SendAdapterConnectionStateEvent.
    /// </summary>
    public class NativeWifiContext : INativeWifiContext
    {
        /// How long AcquireIP waits for a usable address, and after how long it asks DHCP again
        private static readonly TimeSpan AcquireIPTimeout = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan RenewIPAfter = TimeSpan.FromSeconds(15);
        /// How long a directed scan for a non-broadcast network may take
        private static readonly TimeSpan NBScanTimeout = TimeSpan.FromSeconds(10);

        private const string ProfileNamespace = "http://www.microsoft.com/networking/WLAN/profile/v1";

        private readonly IAppLog _log = new AppLog("`telleNix: ", true);
        private readonly LANDeviceInfo _lanDeviceInfo;
        private readonly WLANEventTranslator _translator = new WLANEventTranslator();
        private readonly List<WiFiNotificationDelegate> _notifications = new List<WiFiNotificationDelegate>();
        private readonly AutoResetEvent _scanCompleted = new AutoResetEvent(false);
        private IWlanInterface _adapter;
        private volatile bool _linkLock;
        private bool _nonBroadcastNetworkDetected;
        private IPAddress _lastIPAddress;

        public NativeWifiContext(LANDeviceInfo lanDeviceInfo)
        {
            Logic.Assert(lanDeviceInfo != null, "Device info cannot be null");
            _lanDeviceInfo = lanDeviceInfo;
        }

        public AdapterId DeviceGuid
        {
            get { return _lanDeviceInfo.Id; }
        }

        public string DeviceDescription
        {
            get { return _lanDeviceInfo.Description; }
        }

        public INETAdapterAddressProperties AdapterAddressProperties
        {
            get
            {
                NetworkInterface ni = _lanDeviceInfo.NetworkInterface;
                return (ni == null) ? new NETAdapterAddressProperties(DeviceGuid) : new NETAdapterAddressProperties(ni);
            }
        }

        #region notifications

        public void RegisterWifiNotification(WiFiNotificationDelegate wifiEvents)
        {
            lock (_notifications)
            {
                _notifications.Add(wifiEvents);
            }
        }

        public void UnRegisterWifiNotification(WiFiNotificationDelegate wifiEvents)
        {
            lock (_notifications)
            {
                _notifications.Remove(wifiEvents);
            }
        }

        /// <summary>
        /// Finds the adapter's wireless interface and starts listening to it. An attached context
        /// stays attached.
        /// </summary>
        public EnumErrorCode Attach()
        {
            if (null != _adapter)
            {
                return EnumErrorCode.ERROR_SUCCESS;
            }

            WlanClient client = new WlanClient(WinVersion.XPOrAbove);
            if (!client.IsSupported || !DeviceGuid.IsGuid)
            {
                _log.Info("Native Wifi is not available for {0}", DeviceGuid);
                return EnumErrorCode.ERROR_WIFI_DEVICE_NOT_EXIST;
            }
            IWlanInterface adapter = client.Interfaces.FirstOrDefault(i => i.InterfaceGuid == DeviceGuid.Guid);
            if (null == adapter)
            {
                _log.Info("Device {0} doesn't exist", DeviceGuid);
                return EnumErrorCode.ERROR_WIFI_DEVICE_NOT_EXIST;
            }
            return Attach(adapter);
        }

        internal EnumErrorCode Attach(IWlanInterface adapter)
        {
            _adapter = adapter;
            return _translator.Attach(OnWlanEvent, adapter);
        }

        public void Detach()
        {
            _translator.Detach(_adapter);
            _adapter = null;
        }

        public void SuppressEvents(string ssid)
        {
            _translator.SuppressEvents(ssid);
        }

        public void UnsuppressEvents()
        {
            _translator.UnsuppressEvents();
        }

        public void Allow8021xNotifications(bool allow8021xNotifications)
        {
            _translator.Allow8021xNotifications(allow8021xNotifications);
        }

        public void RaiseConnectingEvent(string networkName)
        {
            _translator.RaiseWifiEvent(ENUM_WLAN_EVENT.WLAN_EVENT_CONNECTING, networkName, networkName, DeviceGuid, null);
        }

        public void RaiseCampusRequestEvent(string networkName, WLANUserInputReqEventData eventData)
        {
            eventData.DeviceGuid = DeviceGuid;
            _translator.RaiseWifiEvent(ENUM_WLAN_EVENT.WLAN_EVENT_ONEX_INPUT_REQUIRED, networkName, networkName, DeviceGuid, eventData);
        }

        /// <summary>
        /// Tells the registered receivers of a connection state the state machine has reached.
        /// Without event data, the network is the one now connected.
        /// </summary>
        public void SendAdapterConnectionStateEvent(int eventCode, WLANBaseEventData eventData)
        {
            WiFiNotifyData notify = ToNotifyData(eventCode, eventData);
            if (string.IsNullOrEmpty(notify.SSID))
            {
                string ssid;
                GetConnectionSSID(out ssid);
                notify.SSID = ssid;
                notify.ProfileName = ssid;
            }
            Notify(notify);
        }

        /// <summary>
        /// A translated notification of the wireless interface: the state machine's event first,
        /// then the receivers.
        /// </summary>
        private void OnWlanEvent(long eventCode, WLANBaseEventData eventData)
        {
            AdapterId id = DeviceGuid;
            bool notify = true;
            switch ((EnumNetworkEventType)eventCode)
            {
                case EnumNetworkEventType.sydeTix_Media_Connecting:
                    MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterLinkConnectingEvent(id));
                    break;
                case EnumNetworkEventType.sydeTix_Media_Connected:
                case EnumNetworkEventType.sydeTix_Media_WiFi_RoamingEnd_Event:
                    // The link is up; the state machine acquires the address and reports the rest
                    MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterAcquireIPEvent(id, eventData));
                    notify = false;
                    break;
                case EnumNetworkEventType.sydeTix_Media_Disconnecting:
                    MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterLinkDisconnectingEvent(id));
                    break;
                case EnumNetworkEventType.sydeTix_Media_Disconnected:
                    MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterLinkDisconnectedEvent(id));
                    break;
                case EnumNetworkEventType.sydeTix_Media_ConnectionFail:
                    MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterConnectionFailureEvent(id));
                    break;
                case EnumNetworkEventType.sydeTix_Media_ScanComplete:
                    _scanCompleted.Set();
                    MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterScanCompletedEvent(id));
                    break;
                case EnumNetworkEventType.sydeTix_Device_RadioStateChange:
                    WLANRadioStateChangeData radio = eventData as WLANRadioStateChangeData;
                    if (null != radio)
                    {
                        MobilityEngineEventDispatcher.DispatchEvent((EnumRadioState.On == radio.RadioState)
                            ? (IMobilityEngineEvent)new _WifiAdapterRadioSwitchOnEvent(id) : new _WifiAdapterRadioSwitchOffEvent(id));
                    }
                    break;
                case EnumNetworkEventType.sydeTix_Media_WiFi_AdhocNetworkFormed_Event:
                    MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterAdhocNetworkFormed(id, eventData));
                    notify = false;
                    break;
            }

            if (notify)
            {
                Notify(ToNotifyData((int)eventCode, eventData));
            }
        }

        private WiFiNotifyData ToNotifyData(int eventCode, WLANBaseEventData eventData)
        {
            WiFiNotifyData notify = new WiFiNotifyData();
            notify.NotifyCode = eventCode;
            notify.DeviceID = (null != eventData && null != eventData.DeviceGuid) ? eventData.DeviceGuid : DeviceGuid;
            WLANConnectEventData connectData = eventData as WLANConnectEventData;
            if (null != connectData)
            {
                notify.SSID = connectData.SSID;
                notify.ProfileName = connectData.ProfileName;
            }
            WLAN8021xEventData onexData = eventData as WLAN8021xEventData;
            if (null != onexData)
            {
                notify.ConnectionFailure = onexData.ConnectionFailureReason;
            }
            notify.CustomData = eventData;
            return notify;
        }

        private void Notify(WiFiNotifyData notify)
        {
            WiFiNotificationDelegate[] receivers;
            lock (_notifications)
            {
                receivers = _notifications.ToArray();
            }
            foreach (WiFiNotificationDelegate receiver in receivers)
            {
                try
                {
                    receiver(notify);
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
            }
        }

        #endregion

        #region scanning

        public EnumErrorCode Scan()
        {
            try
            {
                Adapter.Scan();
                return EnumErrorCode.ERROR_SUCCESS;
            }
            catch (Exception e)
            {
                _log.Info("Scan failed: {0}", e.Message);
                return EnumErrorCode.ERROR_FAIL;
            }
        }

        /// <summary>
        /// Scans for the named network and waits for the scan to complete; succeeds only when the
        /// network was then found.
        /// </summary>
        public EnumErrorCode ScanNonBroadcastNetwork(string ssid)
        {
            _nonBroadcastNetworkDetected = false;
            try
            {
                _scanCompleted.Reset();
                Adapter.Scan(ssid);
                _scanCompleted.WaitOne(NBScanTimeout);
                _nonBroadcastNetworkDetected = Adapter.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllManualHiddenProfiles)
                    .Any(n => TranslationUtility.GetSSIDString(n.dot11Ssid) == ssid);
            }
            catch (Exception e)
            {
                _log.Info("Scan for {0} failed: {1}", ssid, e.Message);
                return EnumErrorCode.ERROR_FAIL;
            }
            return _nonBroadcastNetworkDetected ? EnumErrorCode.ERROR_SUCCESS : EnumErrorCode.ERROR_WIFI_NETWORK_NOTAVAILABLE;
        }

        public bool NonBroadcastNetworkDetected()
        {
            return _nonBroadcastNetworkDetected;
        }

        /// <summary>
        /// The visible networks, one per name with its strongest signal; the access point's MAC
        /// address and frequency come from the driver's BSSID list where it gives them.
        /// </summary>
        public EnumErrorCode GetWiFiNetworkList(ref NetworkList netList)
        {
            if (null == netList)
            {
                netList = new NetworkList();
            }
            Wlan.WlanAvailableNetwork[] available;
            try
            {
                available = Adapter.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles);
            }
            catch (Exception e)
            {
                _log.Info("Failed to get the available networks: {0}", e.Message);
                return EnumErrorCode.ERROR_FAIL;
            }

            List<WifiData> bssList = new List<WifiData>();
            new NdisManager().GetSSIDMacList(DeviceGuid, ref bssList);

            foreach (Wlan.WlanAvailableNetwork network in available)
            {
                string ssid = TranslationUtility.GetSSIDString(network.dot11Ssid);
                if (string.IsNullOrEmpty(ssid))
                {
                    continue;
                }
                WiFiNetwork known = netList.Find(n => n.NetworkName == ssid) as WiFiNetwork;
                if (null != known && known.SignalStrength >= (int)network.wlanSignalQuality)
                {
                    continue;
                }
                netList.Remove(known);

                WiFiNetwork wifiNetwork = new WiFiNetwork();
                wifiNetwork.NetworkName = ssid;
                wifiNetwork.ProfileName = network.profileName;
                wifiNetwork.SignalStrength = (int)network.wlanSignalQuality;
                wifiNetwork.SecurityEnabled = network.securityEnabled;
                wifiNetwork.SecurityType = WifiUtils.getSecurityType(network.dot11DefaultAuthAlgorithm, network.dot11DefaultCipherAlgorithm, network.securityEnabled);
                wifiNetwork.Is8021x = WifiUtils.is8021x(network.dot11DefaultAuthAlgorithm);
                wifiNetwork.NetworkMode = (Wlan.Dot11BssType.Independent == network.dot11BssType) ? EnumNetworkMode.Independent : EnumNetworkMode.Infrastructure;
                wifiNetwork.BroadCast = true;
                wifiNetwork.AllowConnect = network.networkConnectable;
                wifiNetwork.DeviceID = DeviceGuid;
                wifiNetwork.DeviceName = DeviceDescription;
                WifiData bss = bssList.Find(b => b.SSID == ssid);
                if (null != bss)
                {
                    wifiNetwork.MacAddress = bss.Mac;
                    wifiNetwork.Frequency = bss.Frequency;
                }
                netList.Add(wifiNetwork);
            }
            return EnumErrorCode.ERROR_SUCCESS;
        }

        public EnumErrorCode AddNBNetworkToList(WiFiNetwork network, UserInfo userInfo, ref NetworkList netList)
        {
            if (null == netList)
            {
                netList = new NetworkList();
            }
            if (null == network || netList.Exists(n => n.NetworkName == network.NetworkName))
            {
                return EnumErrorCode.ERROR_FAIL;
            }
            WiFiNetwork found = (WiFiNetwork)network.Clone();
            found.BroadCast = false;
            found.DeviceID = DeviceGuid;
            netList.Add(found);
            return EnumErrorCode.ERROR_SUCCESS;
        }

        /// <summary>
        /// Adds the network the adapter is connected to when the list lacks it.
        /// </summary>
        public EnumErrorCode AddConnectedNetworkToList(ref NetworkList netList)
        {
            if (null == netList)
            {
                netList = new NetworkList();
            }
            try
            {
                if (Wlan.WlanInterfaceState.Connected != Adapter.InterfaceState)
                {
                    return EnumErrorCode.ERROR_ADAPTER_NOT_LINKEDUP;
                }
                Wlan.WlanConnectionAttributes connection = Adapter.CurrentConnection;
                string ssid = TranslationUtility.GetSSIDString(connection.wlanAssociationAttributes.dot11Ssid);
                if (!netList.Exists(n => n.NetworkName == ssid))
                {
                    WiFiNetwork wifiNetwork = new WiFiNetwork();
                    wifiNetwork.NetworkName = ssid;
                    wifiNetwork.ProfileName = connection.profileName;
                    wifiNetwork.SignalStrength = (int)connection.wlanAssociationAttributes.wlanSignalQuality;
                    wifiNetwork.SecurityEnabled = connection.wlanSecurityAttributes.securityEnabled;
                    wifiNetwork.SecurityType = WifiUtils.getSecurityType(connection.wlanSecurityAttributes.dot11AuthAlgorithm,
                        connection.wlanSecurityAttributes.dot11CipherAlgorithm, connection.wlanSecurityAttributes.securityEnabled);
                    wifiNetwork.Is8021x = connection.wlanSecurityAttributes.oneXEnabled;
                    wifiNetwork.NetworkMode = (Wlan.Dot11BssType.Independent == connection.wlanAssociationAttributes.dot11BssType) ? EnumNetworkMode.Independent : EnumNetworkMode.Infrastructure;
                    wifiNetwork.MacAddress = WifiData.ConvertByteArrayToMacString(connection.wlanAssociationAttributes.dot11Bssid);
                    wifiNetwork.AllowConnect = true;
                    wifiNetwork.DeviceID = DeviceGuid;
                    wifiNetwork.DeviceName = DeviceDescription;
                    netList.Add(wifiNetwork);
                }
                return EnumErrorCode.ERROR_SUCCESS;
            }
            catch (Exception e)
            {
                _log.Info("Failed to read the current connection: {0}", e.Message);
                return EnumErrorCode.ERROR_FAIL;
            }
        }

        #endregion

        #region profiles

        public bool IsProfileExists(string profileName)
        {
            Wlan.WlanProfileFlags flags;
            return IsProfileExists(profileName, out flags);
        }

        public bool IsProfileExists(string profileName, out Wlan.WlanProfileFlags flags)
        {
            flags = Wlan.WlanProfileFlags.AllUser;
            try
            {
                Adapter.GetProfileXml(profileName, out flags);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public EnumErrorCode GetProfiles(ref List<string> list)
        {
            try
            {
                list = Adapter.GetProfiles().Select(p => p.profileName).ToList();
                return EnumErrorCode.ERROR_SUCCESS;
            }
            catch (Exception e)
            {
                _log.Info("Failed to get the profiles: {0}", e.Message);
                return EnumErrorCode.ERROR_FAIL;
            }
        }

        /// <summary>
        /// The stored 802.1X profiles, as campus network profiles kept outside this client.
        /// </summary>
        public EnumErrorCode GetWindowsCampusProfiles(ref List<CampusNetworkProfile> list)
        {
            List<string> profiles = new List<string>();
            EnumErrorCode ret = GetProfiles(ref profiles);
            if (EnumErrorCode.ERROR_SUCCESS != ret)
            {
                return ret;
            }
            if (null == list)
            {
                list = new List<CampusNetworkProfile>();
            }
            foreach (string profileName in profiles)
            {
                string profileXml;
                if (EnumErrorCode.ERROR_SUCCESS != GetProfile(profileName, out profileXml) || !WifiUtils.IsDot11xProfile(profileXml))
                {
                    continue;
                }
                string ssid;
                bool isConvertible;
                WifiUtils.GetOnexProfileAtrributes(profileXml, out ssid, out isConvertible);
                CampusNetworkProfile campusProfile = new CampusNetworkProfile();
                campusProfile.ProfileName = profileName;
                campusProfile.SSID = ssid;
                campusProfile.IsExternalProfile = true;
                campusProfile.IsConvertibleProfile = isConvertible;
                list.Add(campusProfile);
            }
            return EnumErrorCode.ERROR_SUCCESS;
        }

        public EnumErrorCode GetProfile(string profileName, out string profileXML)
        {
            profileXML = null;
            try
            {
                Wlan.WlanProfileFlags flags;
                profileXML = Adapter.GetProfileXml(profileName, out flags);
                return EnumErrorCode.ERROR_SUCCESS;
            }
            catch (Exception e)
            {
                _log.Info("Failed to get profile {0}: {1}", profileName, e.Message);
                return EnumErrorCode.ERROR_WIFI_PROFILE_NOT_AVAILABLE;
            }
        }

        /// <summary>
        /// Stores the profile for all users, replacing one of the same name. XML the service
        /// rejects gives ERROR_WIFI_BAD_PROFILE.
        /// </summary>
        public EnumErrorCode SetProfile(string xml)
        {
            try
            {
                Wlan.WlanReasonCode reason = Adapter.SetProfile(Wlan.WlanProfileFlags.AllUser, xml, true);
                if (Wlan.WlanReasonCode.Success != reason)
                {
                    _log.Info("Could not set profile, reason code {0}", reason);
                    return EnumErrorCode.ERROR_WIFI_SETTING_PROFILE;
                }
                return EnumErrorCode.ERROR_SUCCESS;
            }
            catch (Win32Exception e)
            {
                _log.Info("SetProfile failed: {0}", e.NativeErrorCode);
                // ERROR_BAD_PROFILE
                return (1206 == e.NativeErrorCode) ? EnumErrorCode.ERROR_WIFI_BAD_PROFILE : EnumErrorCode.ERROR_WIFI_SETTING_PROFILE;
            }
            catch (Exception e)
            {
                _log.Info("SetProfile failed: {0}", e.Message);
                return EnumErrorCode.ERROR_WIFI_SETTING_PROFILE;
            }
        }

        public EnumErrorCode SetProfile(NativeWifiProfileXml xml)
        {
            return SetProfile(xml.ToXml());
        }

        /// <summary>
        /// Stores the user's EAP credentials for the profile, for all users.
        /// </summary>
        public EnumErrorCode SetUserProfile(string profileName, string xml)
        {
            try
            {
                Wlan.WlanReasonCode code = Adapter.SetProfileEapXmlUserData(Wlan.WlanProfileFlags.AllUser, profileName, xml);
                _log.Info("SetProfileEapXmlUserData returned {0}", code);
                return (Wlan.WlanReasonCode.Success == code) ? EnumErrorCode.ERROR_SUCCESS : EnumErrorCode.ERROR_WIFI_SETTING_PROFILE;
            }
            catch (Exception e)
            {
                _log.Info("SetUserProfile failed: {0}", e.Message);
                return EnumErrorCode.ERROR_WIFI_SETTING_PROFILE;
            }
        }

        public EnumErrorCode DeleteProfile(string profileName)
        {
            try
            {
                Adapter.DeleteProfile(profileName);
                return EnumErrorCode.ERROR_SUCCESS;
            }
            catch (Exception e)
            {
                _log.Info("Failed to delete profile {0}: {1}", profileName, e.Message);
                return EnumErrorCode.ERROR_WIFI_PROFILE_NOT_AVAILABLE;
            }
        }

        public EnumErrorCode SetProfileAutoConnect(string profileName, bool auto)
        {
            return UpdateProfile(profileName, "connectionMode", auto ? "auto" : "manual");
        }

        public EnumErrorCode SetProfileNonBroadcast(string profileName, bool nonBroadcast)
        {
            return UpdateProfile(profileName, "SSIDConfig/wp:nonBroadcast", nonBroadcast ? "true" : "false");
        }

        /// <summary>
        /// Sets one element of the stored profile, under WLANProfile, and stores it again.
        /// </summary>
        private EnumErrorCode UpdateProfile(string profileName, string elementPath, string value)
        {
            string profileXml;
            EnumErrorCode ret = GetProfile(profileName, out profileXml);
            if (EnumErrorCode.ERROR_SUCCESS != ret)
            {
                return ret;
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(profileXml);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("wp", ProfileNamespace);
            XmlNode node = doc.SelectSingleNode("/wp:WLANProfile/wp:" + elementPath, ns);
            if (null == node)
            {
                return EnumErrorCode.ERROR_WIFI_BAD_PROFILE;
            }
            node.InnerText = value;
            return SetProfile(doc.OuterXml);
        }

        #endregion

        #region association

        public bool IsAssociated()
        {
            try
            {
                return null != _adapter && Wlan.WlanInterfaceState.Connected == _adapter.InterfaceState;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public EnumErrorCode Associate(string profileName)
        {
            return Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, profileName, Wlan.WlanConnectionFlags.None);
        }

        public EnumErrorCode AssociateTempProfile(string SSID, string profileXML)
        {
            return Connect(Wlan.WlanConnectionMode.TemporaryProfile, Wlan.Dot11BssType.Any, profileXML, Wlan.WlanConnectionFlags.None);
        }

        public EnumErrorCode AssociateToAdhocAsJoinOnly(string SSID, string profileXML)
        {
            return Connect(Wlan.WlanConnectionMode.TemporaryProfile, Wlan.Dot11BssType.Independent, profileXML, Wlan.WlanConnectionFlags.AdhocJoinOnly);
        }

        public EnumErrorCode CreateAdhocNetwork(string profileName)
        {
            return Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Independent, profileName, Wlan.WlanConnectionFlags.None);
        }

        private EnumErrorCode Connect(Wlan.WlanConnectionMode mode, Wlan.Dot11BssType bssType, string profile, Wlan.WlanConnectionFlags flags)
        {
            try
            {
                Adapter.Connect(mode, bssType, profile, flags);
                return EnumErrorCode.ERROR_SUCCESS;
            }
            catch (Exception e)
            {
                _log.Info("Connect failed: {0}", e.Message);
                return EnumErrorCode.ERROR_FAIL;
            }
        }

        public EnumErrorCode Disassociate()
        {
            try
            {
                Adapter.Disconnect();
                return EnumErrorCode.ERROR_SUCCESS;
            }
            catch (Exception e)
            {
                _log.Info("Disconnect failed: {0}", e.Message);
                return EnumErrorCode.ERROR_FAIL;
            }
        }

        public bool SetRadioState(EnumRadioState newState)
        {
            try
            {
                Adapter.SetRadioState((EnumRadioState.On == newState) ? Wlan.Dot11RadioState.On : Wlan.Dot11RadioState.Off);
                return true;
            }
            catch (Exception e)
            {
                _log.Info("Failed to set the radio state: {0}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// On when a PHY has both its software and its hardware switch on.
        /// </summary>
        public bool GetRadioState(ref EnumRadioState wlanRadioState)
        {
            try
            {
                wlanRadioState = Adapter.RadioState.Any(p => Wlan.Dot11RadioState.On == p.softwareRadioState && Wlan.Dot11RadioState.On == p.hardwareRadioState)
                    ? EnumRadioState.On : EnumRadioState.Off;
                return true;
            }
            catch (Exception e)
            {
                _log.Info("Failed to get the radio state: {0}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Up once connected with a usable address; going up while associating or connected
        /// without one.
        /// </summary>
        public EnumAdapterLinkState LinkState
        {
            get
            {
                try
                {
                    if (null == _adapter)
                    {
                        return EnumAdapterLinkState.Undefined;
                    }
                    switch (_adapter.InterfaceState)
                    {
                        case Wlan.WlanInterfaceState.Connected:
                            return (EnumIPAcquireState.IPunavailable == ReadIP(_lanDeviceInfo.NetworkInterface, false))
                                ? EnumAdapterLinkState.LinkingUp : EnumAdapterLinkState.LinkUp;
                        case Wlan.WlanInterfaceState.Associating:
                        case Wlan.WlanInterfaceState.Authenticating:
                        case Wlan.WlanInterfaceState.Discovering:
                            return EnumAdapterLinkState.LinkingUp;
                        case Wlan.WlanInterfaceState.Disconnecting:
                            return EnumAdapterLinkState.LinkingDown;
                        default:
                            return EnumAdapterLinkState.LinkDown;
                    }
                }
                catch (Exception)
                {
                    return EnumAdapterLinkState.Undefined;
                }
            }
        }

        public EnumErrorCode GetConnectionSSID(out string ssid)
        {
            ssid = string.Empty;
            try
            {
                if (null == _adapter || Wlan.WlanInterfaceState.Connected != _adapter.InterfaceState)
                {
                    return EnumErrorCode.ERROR_ADAPTER_NOT_LINKEDUP;
                }
                ssid = TranslationUtility.GetSSIDString(_adapter.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
                return EnumErrorCode.ERROR_SUCCESS;
            }
            catch (Exception)
            {
                return EnumErrorCode.ERROR_ADAPTER_NOT_LINKEDUP;
            }
        }

        public bool IsAdhocNetworkFormed()
        {
            try
            {
                return null != _adapter && Wlan.WlanInterfaceState.AdHocNetworkFormed == _adapter.InterfaceState;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void GetHostedAdhocNetworkSSID(out string ssid)
        {
            ssid = string.Empty;
            if (IsAdhocNetworkFormed())
            {
                ssid = TranslationUtility.GetSSIDString(_adapter.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
            }
        }

        public bool IsAdapterFree()
        {
            return !_linkLock;
        }

        public void SetAdapterLinkLock(bool state)
        {
            _linkLock = state;
        }

        #endregion

        #region address

        /// <summary>
        /// Waits for the interface to get a usable address, asking DHCP again once on the way.
        /// </summary>
        public bool AcquireIP(WLANBaseEventData wlanData)
        {
            DateTime start = DateTime.UtcNow;
            bool renewed = false;
            while (DateTime.UtcNow - start < AcquireIPTimeout)
            {
                ResetNetworkInterface();
                if (EnumIPAcquireState.IPunavailable != IsValidIP(_lanDeviceInfo.NetworkInterface))
                {
                    return true;
                }
                if (!renewed && DateTime.UtcNow - start > RenewIPAfter)
                {
                    renewed = true;
                    new NetUtilities().ReleaseOrRenewDHCP(DeviceGuid, true, false);
                }
                Thread.Sleep(1000);
            }
            _log.Info("No valid IP address on {0}", DeviceDescription);
            return false;
        }

        /// <summary>
        /// A usable address is an IPv4 one other than a self-assigned 169.254.x.x.
        /// </summary>
        public EnumIPAcquireState IsValidIP(NetworkInterface ni)
        {
            return ReadIP(ni, true);
        }

        private EnumIPAcquireState ReadIP(NetworkInterface ni, bool remember)
        {
            if (null == ni)
            {
                return EnumIPAcquireState.IPunavailable;
            }
            IPAddress address = ni.GetIPProperties().UnicastAddresses
                .Select(u => u.Address)
                .FirstOrDefault(a => AddressFamily.InterNetwork == a.AddressFamily && !(169 == a.GetAddressBytes()[0] && 254 == a.GetAddressBytes()[1]));
            if (null == address)
            {
                return EnumIPAcquireState.IPunavailable;
            }
            EnumIPAcquireState state = address.Equals(_lastIPAddress) ? EnumIPAcquireState.SameIPAcquired : EnumIPAcquireState.ValidIPAcquired;
            if (remember)
            {
                _lastIPAddress = address;
            }
            return state;
        }

        public void ResetNetworkInterface()
        {
            _lanDeviceInfo.ResetNetworkInterface("NativeWifiContext");
        }

        #endregion

        /// <summary>
        /// The attached wireless interface; using the context before Attach fails
        /// </summary>
        private IWlanInterface Adapter
        {
            get
            {
                IWlanInterface adapter = _adapter;
                if (null == adapter)
                {
                    throw new InvalidOperationException("The Wi-Fi adapter is not attached");
                }
                return adapter;
            }
        }
    }
}
