/*
 * Maps an XML SupportedVPNs array onto a list of WrapperDLL entries. Each entry names a VPN
 * client, a wrapper file and a class type, and carries a CBLSupported flag.
 */
using System.Collections;
using System.Xml;
using System.Xml.Serialization;

namespace sydeTix.VPNAssistantPlugin
{
    public class VPNDiscoveryConfiguration
    {
        /// <summary>
        /// ArrayList is untyped, so XmlArrayItem tells XmlSerializer to read each WrapperDLL
        /// element as a WrapperDLL; readers must cast items back to that type.
        /// </summary>
        [XmlArray("SupportedVPNs")]
        [XmlArrayItem("WrapperDLL", typeof(WrapperDLL))]
        public ArrayList SupportedVpnList
        {
            get
            {
                return _supportedVpnList;
            }
            set
            {
                _supportedVpnList = value;
            }
        }
        /// <summary>
        /// Starts empty, so deserializing XML without a SupportedVPNs element leaves an empty list
        /// rather than null.
        /// </summary>
        private ArrayList _supportedVpnList = new ArrayList();
    }

    public class WrapperDLL
    {
        [XmlElement("VPNClientName")]
        public string VPNClientName
        {
            get;
            set;
        }

        [XmlElement("WrapperFileName")]
        public string WrapperFileName
        {
            get;
            set;
        }

        [XmlElement("WrapperClassType")]
        public string WrapperClassType
        {
            get;
            set;
        }

        [XmlElement("CBLSupported")]
        public bool CBLSupported
        {
            get;
            set;
        }
    }

}
