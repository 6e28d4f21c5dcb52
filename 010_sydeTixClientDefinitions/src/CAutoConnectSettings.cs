/*
 * Holds switches for automatic connection to Wi-Fi and mobile broadband networks, whether the user
 * may edit each switch, and a flag for preferring Wi-Fi over mobile broadband.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CAutoConnectSettings
    {
        [DataMember]
        public bool AutoConnectToWiFiNetworksEnabled { get; set; }

        [DataMember]
        public bool AllowEditWiFiSetting { get; set; }

        [DataMember]
        public bool AllowEditMBSetting { get; set; }

        [DataMember]
        public bool AutoConnectToMBNetworksEnabled { get; set; }

        [DataMember]
        public bool IsWiFiPreferredOverMB { get; set; }
    }
}
