/*
 * Holds one access point's settings as read by XmlSerializer and converts them into an ApnInfo for
 * the engine. Every property is a raw string. NetworkNumber comes from an XML attribute and the
 * rest come from child elements. GetApnInfo copies only non-empty values and parses the addresses
 * and the QOS number. It maps the text settings for authentication, PDP type and credential use
 * onto their enum or boolean forms, falling back to fixed defaults when a value is absent or not
 * recognized.
 */
using System;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;

namespace sydeTix.ConfigMgr
{
    public class APN
    {
        #region Properties

        [XmlAttribute("NetworkNumber")]
        public string APNNetworkNumber { get; set; }

        [XmlElement("AccessPointName")]
        public string APNAccessPointName { get; set; }

        [XmlElement("DialNumber")]
        public string APNDialNumber { get; set; }

        [XmlElement("Domain")]
        public string APNDomain { get; set; }

        [XmlElement("UserName")]
        public string APNUserName { get; set; }

        [XmlElement("Password")]
        public string APNPassword { get; set; }

        [XmlElement("NetworkName")]
        public string APNNetworkName { get; set; }

        [XmlElement("QOSLevel")]
        public string APNQOSLevel { get; set; }

        [XmlElement("DNS1")]
        public string APNDNS1 { get; set; }

        [XmlElement("DNS2")]
        public string APNDNS2 { get; set; }

        [XmlElement("IpAddress")]
        public string APNIpAddress { get; set; }

        [XmlElement("PDPType")]
        public string APNPDPType { get; set; }

        [XmlElement("AuthType")]
        public string APNAuthType { get; set; }

        /// <summary>
        /// Read as a yes/no flag by GetApnInfo: only "yes", in any letter case, turns it on.
        /// </summary>
        [XmlElement("UseSydeTixCredentials")]
        public string APNUseSydeTixCredentials { get; set; }

        #endregion Properties

        /// <summary>
        /// Builds a fresh ApnInfo on each call. A field whose source string is null or empty is
        /// left unassigned, except the authentication and PDP type settings, which always get a
        /// default first.
        /// </summary>
        public ApnInfo GetApnInfo()
        {
            ApnInfo info = new ApnInfo();
            if (!String.IsNullOrEmpty(APNNetworkNumber))
            {
                info.NetworkNumber = APNNetworkNumber;
            }
            if (!String.IsNullOrEmpty(APNAccessPointName))
            {
                info.AccessPointName = APNAccessPointName;
            }

            //default setting - EnumMBAuthType.None;
            info.AuthenticationType = EnumMBAuthType.None;
            
            // Matching ignores letter case, so "PAP" or "Chap" work; any other text keeps None.
            if (!String.IsNullOrEmpty(APNAuthType))
            {
                switch (APNAuthType.ToString().ToLower())
                {
                    case "pap":
                        info.AuthenticationType = EnumMBAuthType.PAP;
                        break;
                    case "chap":
                        info.AuthenticationType = EnumMBAuthType.CHAP;
                        break;
                }
            }

            if (!String.IsNullOrEmpty(APNDialNumber))
            {
                info.DialNumber = APNDialNumber;
            }

            // A two-slot array is created when either server is set, and an unset slot stays null,
            // so DNS2 alone yields [null, address]. IPAddress.Parse throws FormatException on
            // malformed text, and that exception propagates out of GetApnInfo.
            if (!String.IsNullOrEmpty(APNDNS1) || !String.IsNullOrEmpty(APNDNS2))
            {
                info.DNSAddress = new IPAddress[2];
                if (!String.IsNullOrEmpty(APNDNS1))
                {
                    info.DNSAddress[0] = IPAddress.Parse(APNDNS1);
                }
                if (!String.IsNullOrEmpty(APNDNS2))
                {
                    info.DNSAddress[1] = IPAddress.Parse(APNDNS2);
                }
            }

            if (!string.IsNullOrEmpty(APNIpAddress))
            {
                info.IpAddress = IPAddress.Parse(APNIpAddress);
            }

            if (!string.IsNullOrEmpty(APNDomain))
            {
                info.Domain = APNDomain;
            }

            if (!string.IsNullOrEmpty(APNNetworkName))
            {
                info.NetworkName = APNNetworkName;
            }

            if (!string.IsNullOrEmpty(APNPassword))
            {
                info.Password = APNPassword;
            }

            //default setting - None
            info.PDPTypeSetting = EnumMBPDPType.UNKNOWN;

            if (!string.IsNullOrEmpty(APNPDPType))
            {
                // Compared against the enum member names in lower case, so the config must spell
                // IP, IPV6 or Ipv4_Ipv6_Both in any letter case; anything else leaves UNKNOWN.
                if (APNPDPType.ToLower().Equals(EnumMBPDPType.IP.ToString().ToLower()))
                {
                    info.PDPTypeSetting = EnumMBPDPType.IP;
                }
                else if (APNPDPType.ToLower().Equals(EnumMBPDPType.IPV6.ToString().ToLower()))
                {
                    info.PDPTypeSetting = EnumMBPDPType.IPV6;
                }
                else if (APNPDPType.ToLower().Equals(EnumMBPDPType.Ipv4_Ipv6_Both.ToString().ToLower()))
                {
                    info.PDPTypeSetting = EnumMBPDPType.Ipv4_Ipv6_Both;
                }
            }

            if (!string.IsNullOrEmpty(APNQOSLevel))
            {
                byte qoslevel;
                // Text that is not a whole number from 0 to 255 becomes 0, e.g. "7" gives 7 but
                // "300" or "high" give 0.
                info.QOSLevel = byte.TryParse(APNQOSLevel, out qoslevel) ? qoslevel : (byte)0;
            }

            if (!string.IsNullOrEmpty(APNUseSydeTixCredentials))
            {
                // Any non-empty value other than yes, such as "no" or "true", sets false.
                info.UseSydeTixCredentials = false;
                if (APNUseSydeTixCredentials.ToLower().Equals("yes"))
                {
                    info.UseSydeTixCredentials = true;
                }
            }

            if (!string.IsNullOrEmpty(APNUserName))
            {
                info.UserName = APNUserName;
            }

            return info;
        }
    }
}
