/*
 * Declares the per-adapter operations of a native Wi-Fi context: notification registration, attach
 * and detach, scanning (including a targeted scan for one SSID), building a network list, profile
 * storage, association and ad hoc networks, radio state, event suppression and IP acquisition
 * checks. Most operations report through EnumErrorCode, and list results are written into
 * caller-supplied ref parameters.
 */
using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using NativeWifi;
using sydeTix.galroLor;
using System.Net.NetworkInformation;
using sydeTix.NetworkStructs;


namespace sydeTix.WiFi
{
    public interface INativeWifiContext
    {
        AdapterId DeviceGuid { get; }
        string DeviceDescription { get; }
        INETAdapterAddressProperties AdapterAddressProperties { get; }

        void RegisterWifiNotification(WiFiNotificationDelegate wifiEvents);
        void UnRegisterWifiNotification(WiFiNotificationDelegate wifiEvents);
        EnumErrorCode Attach();
        void Detach();
        bool NonBroadcastNetworkDetected();
        EnumErrorCode Scan();
        EnumErrorCode ScanNonBroadcastNetwork(string ssid);
        EnumErrorCode GetWiFiNetworkList(ref NetworkList netList);
        EnumErrorCode AddNBNetworkToList(WiFiNetwork network, UserInfo userInfo, ref NetworkList netList);
        EnumErrorCode AddConnectedNetworkToList(ref NetworkList netList);

        //Profile methods
        bool IsProfileExists(string profileName);
        /// <summary>
        /// Overload that also hands back the profile's Wlan.WlanProfileFlags through the out
        /// parameter.
        /// </summary>
        bool IsProfileExists(string profileName, out Wlan.WlanProfileFlags flags);
        EnumErrorCode GetProfiles(ref List<string> list);
        EnumErrorCode GetWindowsCampusProfiles(ref List<CampusNetworkProfile> list);
        /// <summary>
        /// The profile text comes back through the out parameter, while success or failure is the
        /// return code.
        /// </summary>
        EnumErrorCode GetProfile(string profileName, out string profileXML);
        /// <summary>
        /// Two overloads: one takes raw profile XML as a string, the other takes a
        /// NativeWifiProfileXml object.
        /// </summary>
        EnumErrorCode SetProfile(string xml);
        EnumErrorCode SetProfile(NativeWifiProfileXml xml);
        EnumErrorCode SetUserProfile(string profileName, string xml);
        EnumErrorCode DeleteProfile(string profileName);

        //adapter methods
        bool IsAssociated();
        EnumErrorCode Associate(string profileName);
        /// <summary>
        /// Takes the SSID and profile XML directly instead of the name of a stored profile.
        /// </summary>
        EnumErrorCode AssociateTempProfile(string SSID, string profileXML);
        EnumErrorCode AssociateToAdhocAsJoinOnly(string SSID, string profileXML);
        EnumErrorCode CreateAdhocNetwork(string profileName);
        EnumErrorCode Disassociate();
        bool SetRadioState(EnumRadioState newState);
        /// <summary>
        /// Success is the bool result, and the state itself is written through the ref parameter.
        /// </summary>
        bool GetRadioState(ref EnumRadioState wlanRadioState);
        EnumAdapterLinkState LinkState { get; }
        EnumErrorCode GetConnectionSSID(out string ssid);
        bool IsAdhocNetworkFormed();
        void GetHostedAdhocNetworkSSID(out string ssid);

        void RaiseConnectingEvent(string networkName);
        void RaiseCampusRequestEvent(string networkName, WLANUserInputReqEventData eventData);
        /// <summary>
        /// Pairs with UnsuppressEvents and matches the suppression calls of IWLANNotifier, which
        /// WLANEventTranslator forwards.
        /// </summary>
        void SuppressEvents(string ssid);
        void UnsuppressEvents();
        void Allow8021xNotifications(bool allow8021xNotifications);

        bool IsAdapterFree();
        void SetAdapterLinkLock(bool state);
        EnumErrorCode SetProfileAutoConnect(string profileName, bool auto);
        EnumErrorCode SetProfileNonBroadcast(string profileName, bool nonBroadcast);
        bool AcquireIP(WLANBaseEventData wlanData);
        void SendAdapterConnectionStateEvent(int eventCode, WLANBaseEventData eventData);
        /// <summary>
        /// Classifies the given interface as one of the three EnumIPAcquireState values.
        /// </summary>
        EnumIPAcquireState IsValidIP(NetworkInterface ni);
        void ResetNetworkInterface();
    }
}
