/*
 * Declares the adapter-level Wi-Fi API: notification registration, handling of non-broadcast
 * networks, profile reads and writes, campus connection methods and campus networks, configuration
 * export, and per-network queries such as the access point MAC and reprobing. Most results come
 * back as EnumErrorCode, with data written into ref or out parameters.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.NetworkStructs;


namespace sydeTix.WiFi
{
    public interface IWiFiAdapter
    {
        INETAdapterAddressProperties AdapterAddressProperties { get; }

        void RegisterWifiNotification();
        void RegisterWifiNotification(WiFiNotificationDelegate notify);
        void UnRegisterWifiNotification(WiFiNotificationDelegate notify);

        void NotifyMe(WiFiNotifyData notify);
        /// <summary>
        /// Write-only property, so callers can set it but cannot read it back through this
        /// interface.
        /// </summary>
        bool IsAnyMediaLinked { set; }
        void UpdateNBFromDirectory(List<string> nbNetworks);

        EnumErrorCode ScanNonBroadcastNetwork(WiFiNetwork network, UserInfo userInfo);

        // Profile Methods
        bool IsProfileExist(string profileName);
        EnumErrorCode SetProfile(NetworkProfile profile);
        EnumErrorCode GetProfiles(ref List<string> list);
        /// <summary>
        /// The caller passes a NetworkProfile by ref, and it is filled for the named profile.
        /// </summary>
        EnumErrorCode GetProfile(string profileName, ref NetworkProfile profile);

        EnumErrorCode GetCampusProfiles(ref List<string> list);
        EnumErrorCode GetWindowsCampusProfiles(ref List<CampusNetworkProfile> list);
        EnumErrorCode GetCampusProfile(string profileName, ref CampusNetworkProfile profile);
        EnumErrorCode DeleteProfile(string profileName);

        EnumErrorCode GetConnectionSSID(out string ssid);

        // Campus Profile Methods
        EnumErrorCode GetCampusConMethods(ref List<string> campusConMethodsList);
        EnumErrorCode GetCampusConMethod(string campusConMethodName, ref CampusConMethod campusConMethod);
        EnumErrorCode AddCampusConMethod(CampusConMethod campusConMethod);
        /// <summary>
        /// Takes the previous name separately from the new CampusConMethod, so both names are
        /// available when the entry is replaced.
        /// </summary>
        EnumErrorCode ModifyCampusConMethod(string oldConMethodName, CampusConMethod campusConMethod);
        EnumErrorCode DeleteCampusConMethod(string campusConMethod);

        EnumErrorCode AddCampusWiFiNetwork(CampusNetworkProfile campusNetwork);
        EnumErrorCode GetCampusWiFiNetworks(ref System.Collections.Generic.List<string> WiFiNetworks);
        EnumErrorCode GetCampusWiFiNetwork(string networkName, ref CampusNetworkProfile campusWiFiNetwork);
        EnumErrorCode ModifyCampusWiFiNetwork(CampusNetworkProfile campusWiFiNetwork);
        /// <summary>
        /// Takes the whole CampusNetworkProfile, whereas DeleteProfile takes only a name.
        /// </summary>
        EnumErrorCode DeleteCampusWiFiNetwork(CampusNetworkProfile campusWiFiNetwork);
        // For elementlist of different auth protocols
        System.Collections.Generic.List<CampusAuthProtocol> GetAuthProtocolElementsList();
        EnumErrorCode ExportCampusConfigData(string exportLocation);

        /// <summary>
        /// Returns the MAC as a string directly, with no separate error code.
        /// </summary>
        string GetAccessPointMac(string networkName);

        void ReprobeNetwork(string networkName);

        EnumErrorCode SetProfileAutoConnect(string profileName, bool auto);

        void GetHostedAdhocNetworkSSID(out string ssid);
    }
}
