/*
 * Declares the campus Wi-Fi store operations that WiFiNetworkCofigMgr implements: adding,
 * deleting, modifying, checking and reading entries keyed by SSID; listing SSIDs; reading an entry
 * from a file in another directory; and converting a Windows profile XML into a
 * CampusNetworkProfile.
 */
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using System.Collections.Generic;

namespace sydeTix.OCRConfigMgr
{
    internal interface IWiFiNetworkCofigMgr
    {
        bool AddWiFiNetwork(CampusNetworkProfile networkData);

        bool DeleteWiFiNetwork(CampusNetworkProfile wiFiNetwork);

        bool ModifyWiFiNetwork(CampusNetworkProfile wiFiNetwork);

        bool IsWiFiNetworkExists(string ssidName);

        bool GetWiFiNetworkData(string ssid, ref CampusNetworkProfile wiFiNetwork);

        bool GetWiFiNetworkSSIDList(ref List<string> ssidList);

        bool GetCampusWiFiFromDirectory(string ssid, string dirPath, ref CampusNetworkProfile wiFiNetwork);
        EnumErrorCode GetCampusNetworkFromWinProfileXml(string profileXml, ref CampusNetworkProfile campusNetwork);
    }
}
