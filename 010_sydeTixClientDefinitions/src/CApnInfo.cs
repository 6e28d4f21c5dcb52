/*
 * Carries mobile broadband access point settings as a data contract: addressing, dial and login
 * details, device and network identifiers, and the authentication and PDP types chosen from
 * sydeTix.Constants enums. It holds data only, and nothing here checks or derives any value.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CApnInfo
    {
        [DataMember]
        public Boolean IsCDMA { get; set; }

        /// <summary>
        /// Addresses are kept as System.Net.IPAddress objects, not strings. DNSAddress is an array,
        /// so several DNS servers can be listed.
        /// </summary>
        [DataMember]
        public IPAddress IpAddress { get; set; }

        [DataMember]
        public IPAddress[] DNSAddress { get; set; }

        [DataMember]
        public String NetworkType { get; set; }

        /// <summary>
        /// Stored as a byte, so the QoS level lies between 0 and 255.
        /// </summary>
        [DataMember]
        public Byte QOSLevel { get; set; }

        [DataMember]
        public String AccessPointName { get; set; }

        [DataMember]
        public String DialNumber { get; set; }

        [DataMember]
        public String Domain { get; set; }

        [DataMember]
        public String Fallback { get; set; }

        [DataMember]
        public String Password { get; set; }

        [DataMember]
        public String UserName { get; set; }

        [DataMember]
        public String DeviceName { get; set; }

        [DataMember]
        public string NetworkNumber { get; set; }

        [DataMember]
        public string IMEI { get; set; }

        [DataMember]
        public string NetworkName { get; set; }

        [DataMember]
        public string IMSI { get; set; }

        [DataMember]
        public string HNI { get; set; }

        [DataMember]
        public Boolean AllowEditAPN { get; set; }

        [DataMember]
        public EnumMBAuthType AuthenticationType { get; set; }

        [DataMember]
        public EnumMBPDPType PDPTypeSetting { get; set; }
        [DataMember]
        public Boolean UseSydeTixCredentials { get; set; }
        [DataMember]
        public string DirectoryAccountName { get; set; }
    }
}
