/*
 * Builds one resource record from an XML fragment that describes a network or system resource,
 * such as a gateway, DNS server, printer, registry entry or IP range. Initialize is the only
 * public entry point. It checks the input, creates an empty data list, stores the type, and passes
 * the string to the one private parser that matches the RESOURCE_TYPE. Each parser loads the XML,
 * finds the first element with its tag, takes the resource ID from the name attribute, and copies
 * child text into a single RESOURCE_DATA that it adds to the list. A successful parse sets the
 * initialization flag, and the four getters return the stored values only when that flag is set.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using sydeTix.Logger;

namespace sydeTix.Shared.VenueDiscovery
{
    /// <summary>
    /// This class is exported to outside world.
    /// This class is used to create/hold details of resource required for Venuedetection/Connect operation.
    /// </summary>
    public class Resource
    {
        /// <summary>
        /// XPath expressions for the root tag of each resource kind. The leading "//" matches the
        /// element at any depth, and SelectSingleNode returns only the first match in document
        /// order, so any later elements with the same tag are ignored.
        /// </summary>
        private const string _GATEWAY_ROOT = "//Gateway";
        private const string _PRINTER_ROOT = "//Printer";
        private const string _DOMAIN_ROOT = "//Domain";
        private const string _URL_ROOT = "//URL";
        private const string _VIRTUALADAPTER_ROOT = "//VirtualAdapter";
        private const string _REGISTRYENTRY_ROOT = "//RegistryEntry";
        private const string _DHCP_ROOT = "//DHCPServer";
        private const string _DNS_ROOT = "//DNS";
        private const string _ASSIGNEDIP_ROOT = "//IPRange";
        private const string _NETWORKDEVICE_ROOT = "//NetworkDevice";
        private const string _NETWORKDRIVE_ROOT = "//NetworkDrive";
        private const string _CONNECTEDNETWORK_ROOT = "//SSID";

        /// <summary>
        /// Attribute on the root element whose value becomes the resource ID. Every parser fails
        /// when this attribute is absent.
        /// </summary>
        private const string _RESOURCE_ID = "name";
        /// <summary>
        /// Child element names that the parsers compare against XmlNode.Name. The match is exact
        /// and case-sensitive, so a child with any other name is skipped.
        /// </summary>
        private const string _DATA_ADDRESS = "IPAddress";
        private const string _DATA_MAC = "MACAddress";
        private const string _DATA_URI = "URI";
        private const string _DATA_STATUS = "Status";
        private const string _DATA_REGISTRY_KEY = "RegistryKey";
        private const string _DATA_REGISTRY_VALUE = "RegistryValue";
        private const string _DATA_FROMIP = "FromIP";
        private const string _DATA_TOIP = "ToIP";

        /// <summary>
        /// Root tag and identifier child used only by the DNSHOST parser.
        /// </summary>
        private const string _HOST_ROOT = "//Host";
        private const string _DATA_NAME = "Identifier";

        /// <summary>
        /// Set from the name attribute by whichever parser runs. A parser that fails after this
        /// point leaves the value here, but GetResourceID hides it until a parse succeeds.
        /// </summary>
        private string m_resourceID;                    //eg. GATEWAY.10.10.10.2:mac Address
        private RESOURCE_TYPE m_resourceType;         // Id's deined in RESOURCE_TYPES
        private string m_resourceDescription;         // eg. ftp
        /// <summary>
        /// Stays null until Initialize gets past its empty-input check. After a successful parse it
        /// holds exactly one entry.
        /// </summary>
        private List<RESOURCE_DATA> m_resourceData;

        /// <summary>
        /// Becomes true only after a successful parse. It gates every getter and makes later
        /// Initialize calls return SUCCEEDED without parsing again.
        /// </summary>
        private bool m_initializationDone;

        private IAppLog m_log;

        /// <summary>
        /// Constructor for resource.
        /// </summary>
        public Resource()
        {
            // Defaults hold until a successful Initialize. Before that, the getters return null or
            // UNKNOWN rather than these values.
            m_resourceID = string.Empty;
            m_resourceType = RESOURCE_TYPE.UNKNOWN;
            m_resourceDescription = string.Empty;
            m_initializationDone = false;
            m_log = new AppLog(string.Empty, true);
        }

        /// <summary>
        /// Reads a RegistryEntry element. The registry key goes into URI and the registry value
        /// goes into Value, so callers find them in those RESOURCE_DATA fields.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParseRegistryResourceDetails(string resourceDetails)
        {
            try
            {
                // <RegistryEntry name="RegistryKey_MASTERPOINTD">
                //     <RegistryKey>SOFTWARE\MasterPoint\InstallDir</RegistryKey>
                //     <RegistryValue>mastpointact.exe</RegistryValue>
                // </RegistryEntry>

                XmlDocument xDoc = new XmlDocument();
                // A null XmlResolver stops LoadXml from fetching external DTDs or entities that
                // the fragment refers to. Every parser sets it before loading.
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                // If no RegistryEntry element exists anywhere in the fragment, the method returns
                // FAILED without logging, and the data list is left empty.
                XmlNode xNode = xDoc.SelectSingleNode(_REGISTRYENTRY_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                // Attributes is checked before indexing so that a node without an attribute
                // collection cannot throw. A missing name attribute is logged as Info and returns
                // FAILED before anything is added to the list.
                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                // Exactly one data instance is built, however many children there are. Fields with
                // no matching child keep the RESOURCE_DATA defaults.
                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                // Children are matched by name, and unrecognized names are skipped. If a name
                // appears twice, the later child overwrites the earlier one.
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {
                    string elementName = xNode.ChildNodes[i].Name;
                    string elementValue = xNode.ChildNodes[i].InnerText;

                    if (elementName == _DATA_REGISTRY_KEY) rDataInstance.URI = elementValue;
                    else if (elementName == _DATA_REGISTRY_VALUE) rDataInstance.Value = elementValue;
                }
                // The instance is added even when neither RegistryKey nor RegistryValue was found,
                // so success means only that the root element and its name attribute were present.
                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                // Malformed XML makes LoadXml throw an XmlException. It is logged here with only
                // its message, and the method falls through to return FAILED.
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// Reads a VirtualAdapter element into URI and Value.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParseVirtualAdaptersResourceDetails(string resourceDetails)
        {
            // <VirtualAdapter name="Cisco1">
            //      <URI>cisco*aironet*802.11g</URI>
            //      <Status>1</Status>//optional(boolean = true/false)
            // </VirtualAdapter>

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                XmlNode xNode = xDoc.SelectSingleNode(_VIRTUALADAPTER_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {
                    string elementName = xNode.ChildNodes[i].Name;
                    string elementValue = xNode.ChildNodes[i].InnerText;

                    // Status is stored as its raw text, for example "1", and is never converted to
                    // a boolean here, so callers must interpret it themselves.
                    if (elementName == _DATA_URI) rDataInstance.URI = elementValue;
                    else if (elementName == _DATA_STATUS) rDataInstance.Value = elementValue;
                }
                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// Reads a Gateway element, putting its IP and MAC addresses into HostAddress and
        /// HostMacAddress.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParseGatewayResourceDetails(string resourceDetails)
        {
            //    <Gateway name="GATEWAY.ADDRESS.10.10.72.116:MACADDRESS.00:15:E9:E3:70:7B">
            //      <IPAddress>10.10.72.116</IPAddress>
            //      <MACAddress>00:15:E9:E3:70:7B</MACAddress>
            //    </Gateway>
            //Parse the resource details

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                XmlNode xNode = xDoc.SelectSingleNode(_GATEWAY_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {
                    string elementName = xNode.ChildNodes[i].Name;
                    string elementValue = xNode.ChildNodes[i].InnerText;

                    // An IPAddress child fills HostAddress and a MACAddress child fills
                    // HostMacAddress. A gateway with only one of them still succeeds, with the
                    // other field left at its default.
                    if (elementName == _DATA_ADDRESS)
                        rDataInstance.HostAddress = elementValue;
                    else if (elementName == _DATA_MAC)
                        rDataInstance.HostMacAddress = elementValue;
                }
                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// Reads an IPRange element and joins its FromIP and ToIP child text into one HostAddress
        /// string.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParseAssignedIPResourceDetails(string resourceDetails)
        {
            //     < IPRange name = "IPRANGE.ADDRESS.203.0.113.160 - 203.0.113.166" >
            //        < FromIP number = 203.0.113.160 < /FromIP>
            //        < ToIP number = 203.0.113.166 < /ToIP>
            //</ IPRange >

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                XmlNode xNode = xDoc.SelectSingleNode(_ASSIGNEDIP_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                // Both ends start empty so that the checks below can tell which of the two
                // children were present.
                string strFromIP = string.Empty;
                string strToIP = string.Empty;
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {
                    string elementName = xNode.ChildNodes[i].Name;
                    string elementValue = xNode.ChildNodes[i].InnerText;

                    // These are two separate ifs rather than else-if, but a node has only one
                    // name, so at most one of them matches per child.
                    if (elementName == _DATA_FROMIP)
                        strFromIP = elementValue;
                    if (elementName == _DATA_TOIP)
                        strToIP = elementValue;
                }

                if( (!string .IsNullOrEmpty(strFromIP)) && (!string.IsNullOrEmpty(strToIP)))
                    rDataInstance.HostAddress = strFromIP + " - " + strToIP;
                else if (!string.IsNullOrEmpty(strFromIP))
                    rDataInstance.HostAddress = strFromIP;

                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// Reads a DNS element and keeps only its IPAddress text, in HostAddress.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParseDNSResourceDetails(string resourceDetails)
        {
            //<DNS name="DNS.ADDRESS.10.10.72.116">
            //  <IPAddress>10.10.72.116</IPAddress>
            //</DNS>

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                XmlNode xNode = xDoc.SelectSingleNode(_DNS_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {
                    string elementName = xNode.ChildNodes[i].Name;
                    string elementValue = xNode.ChildNodes[i].InnerText;

                    // Any other child of DNS is ignored. If IPAddress is absent, an entry is still
                    // added with HostAddress unset.
                    if (elementName == _DATA_ADDRESS)
                        rDataInstance.HostAddress = elementValue;
                }
                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// Reads a NetworkDevice element into HostAddress without checking child names.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParseNetworkDeviceResourceDetails(string resourceDetails)
        {
            //<NetworkDevice name="NetworkDevice.ADDRESS.203.0.113.174">
            //      <IPAddress>203.0.113.174</IPAddress>
            //</NetworkDevice>

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                XmlNode xNode = xDoc.SelectSingleNode(_NETWORKDEVICE_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {
                    if (xNode.ChildNodes[i].NodeType != XmlNodeType.Comment)
                        rDataInstance.HostAddress = xNode.ChildNodes[i].InnerText;                    
                }

                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// Reads a Printer element into URI.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParsePrinterResourceDetails(string resourceDetails)
        {
            // <Printer name="PRINTER.printer01.corp.example">
            //   <URI>\\203.0.113.192\5FM205</URI>
            // </Printer>
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                XmlNode xNode = xDoc.SelectSingleNode(_PRINTER_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {
                    // No name or node-type filter applies here, so each child node of any kind
                    // overwrites URI, and the last child's InnerText is what remains. With no
                    // children, URI is left unset.
                    rDataInstance.URI = xNode.ChildNodes[i].InnerText;
                }
                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// Reads a Domain element into URI, using the same last-child-wins loop as the printer
        /// parser.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParseDomainResourceDetails(string resourceDetails)
        {
            //<Domain name="DOMAIN.NAME.ASIA">
            //      <URI>asia</URI>
            //</Domain>            
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                XmlNode xNode = xDoc.SelectSingleNode(_DOMAIN_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {
                    // The child's name is not checked, so a domain written under any child tag is
                    // accepted.
                    rDataInstance.URI = xNode.ChildNodes[i].InnerText;
                }
                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// Reads an SSID element. Unlike the URI-style parsers, it stores the network name in
        /// Value.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParseConnectedNetworkResourceDetails(string resourceDetails)
        {
            //<SSID name="SSID.Cisco">
            //  <URI>Cisco</URI>
            //</SSID>
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                XmlNode xNode = xDoc.SelectSingleNode(_CONNECTEDNETWORK_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {
                    // Callers must read Value, not URI, for this resource kind. As elsewhere, the
                    // last child overwrites the earlier ones.
                    rDataInstance.Value = xNode.ChildNodes[i].InnerText ;
                }
                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// Reads a URL element into URI. The full address is also usually repeated in the name
        /// attribute, but only the child text is stored as data.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParseURLResourceDetails(string resourceDetails)
        {
                //<URL name="URL.http://intranet.example/" >
                //    <URI>http://intranet.example/</URI>
                //</URL>

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                XmlNode xNode = xDoc.SelectSingleNode(_URL_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {
                    // Every child node overwrites URI, so a URL fragment with extra children keeps
                    // only the text of the last one.
                    rDataInstance.URI = xNode.ChildNodes[i].InnerText;
                }
                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// Reads a NetworkDrive element into URI, using the same unfiltered last-child-wins loop.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParseNetworkDriveResourceDetails(string resourceDetails)
        {
            //<NetworkDrive name="NETWORKDRIVE.\\203.0.113.182\share\folder$">
            //      <URI>\\203.0.113.182\share\folder$</URI>
            //</NetworkDrive> 
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                XmlNode xNode = xDoc.SelectSingleNode(_NETWORKDRIVE_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {                    
                    // The share path is stored exactly as written, with backslashes and any
                    // trailing characters kept; it is not parsed as a path.
                    rDataInstance.URI = xNode.ChildNodes[i].InnerText;
                }

                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// Reads a Host element, used for DNSHOST, putting IPAddress into HostAddress and
        /// Identifier into HostName.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParseHostResourceDetails(string resourceDetails)
        {
            // <Host name="HOST.203.0.113.2;26c31">\r\n
            //   <Identifier>26c31</Identifier>\r\n
            //   <IPAddress >203.0.113.2</IPAddress>\r\n
            // </Host>\r\n

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                XmlNode xNode = xDoc.SelectSingleNode(_HOST_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {
                    string elementName = xNode.ChildNodes[i].Name;
                    string elementValue = xNode.ChildNodes[i].InnerText;

                    // The two checks are independent ifs. Each child matches at most one name, so
                    // both fields can be filled from separate children in either order.
                    if (elementName == _DATA_ADDRESS) rDataInstance.HostAddress = elementValue;
                    if (elementName == _DATA_NAME) rDataInstance.HostName = elementValue;
                }
                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// Reads a DHCPServer element and keeps only its IPAddress text, in HostAddress.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES ParseDHCPResourceDetails(string resourceDetails)
        {
            //<DHCPServer name="DHCPSERVER.203.0.113.175">
            //       <IPAddress>203.0.113.175</IPAddress>
            //</DHCPServer>

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.LoadXml(resourceDetails);
                XmlNode xNode = xDoc.SelectSingleNode(_DHCP_ROOT);
                if (null == xNode) return VENUE_DISCOVERY_RETURN_CODES.FAILED;

                if (null != xNode.Attributes && null != xNode.Attributes[_RESOURCE_ID])
                    m_resourceID = xNode.Attributes[_RESOURCE_ID].Value;
                else
                {
                    m_log.Info("Resource: Resource ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                RESOURCE_DATA rDataInstance = new RESOURCE_DATA();
                for (int i = 0; i < xNode.ChildNodes.Count; i++)
                {
                    string elementName = xNode.ChildNodes[i].Name;
                    string elementValue = xNode.ChildNodes[i].InnerText;

                    // Children with other names are ignored. A DHCPServer without IPAddress still
                    // succeeds with HostAddress unset.
                    if (elementName == _DATA_ADDRESS) rDataInstance.HostAddress = elementValue;
                }
                m_resourceData.Add(rDataInstance);
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception exception)
            {
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }

        /// <summary>
        /// This method is used to get resource ID from Resource class.
        /// </summary>
        /// <returns>Returns resource ID</returns>
        public string GetResourceID()
        {
            // Returns null, not an empty string, until a parse has succeeded. Callers can use null
            // to detect an uninitialized resource.
            if (m_initializationDone)
                return m_resourceID;
            return null;
        }

        /// <summary>
        /// This method is used to get resource type from Resource class.
        /// </summary>
        /// <returns>Returns resource type</returns>
        public RESOURCE_TYPE GetResourceType()
        {
            // Although Initialize stores the type before parsing, UNKNOWN is returned until a
            // parse succeeds, so a failed attempt never exposes its type.
            if (m_initializationDone)
                return m_resourceType;
            return RESOURCE_TYPE.UNKNOWN;
        }

        /// <summary>
        /// This method is used to get resource description from Resource class.
        /// </summary>
        /// <returns>Returns resource description</returns>
        public string GetResourceDescription()
        {
            // Returns the stored description once initialized, and null before that.
            if (m_initializationDone)
                return m_resourceDescription;
            return null;
        }

        /// <summary>
        /// This method is used to get resource data from Resource class.
        /// </summary>
        /// <returns>Returns list of resource data</returns>
        public List<RESOURCE_DATA> GetResourceData()
        {
            // Returns the internal list itself, so changes a caller makes to it are seen by later
            // GetResourceData calls.
            if (m_initializationDone)
                return m_resourceData;
            return null;
        }

        /// <summary>
        /// This method is used to create resource objects and back them in Resource class.
        /// </summary>
        /// <param name="resourceDetails">Details of resource</param>
        /// <returns>Returns ERROR_CODE</returns>
        public VENUE_DISCOVERY_RETURN_CODES Initialize(RESOURCE_TYPE resType, string resourceDetails)
        { 
            try
            {
                // Once a parse has succeeded, later calls return SUCCEEDED immediately and ignore
                // both the new type and the new details. A resource cannot be re-initialized to
                // describe something else.
                if (m_initializationDone) return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                // A null or empty string is rejected with ERROR_NULL_OR_INVALID_INPUT_DATA before
                // any field changes, so m_resourceData stays null if no earlier call created it.
                if (string.IsNullOrEmpty(resourceDetails))
                {
                    m_log.Info("Resource: string is Empty or NULL");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }

                // A fresh list is created on every attempt after a failure, so a retry starts from
                // an empty list.
                m_resourceData = new List<RESOURCE_DATA>();
                m_resourceType = resType;
                string strResourceDetails = resourceDetails;
                VENUE_DISCOVERY_RETURN_CODES ret = VENUE_DISCOVERY_RETURN_CODES.FAILED;
                // Each RESOURCE_TYPE value has exactly one parser. Note that DNSHOST goes to the
                // Host parser, not the DNS parser. Any type with no case, such as UNKNOWN, falls
                // to default and returns FAILED.
                switch (resType)
                {
                    case (RESOURCE_TYPE.GATEWAY): ret = ParseGatewayResourceDetails(strResourceDetails); break;
                    case (RESOURCE_TYPE.DNS): ret = ParseDNSResourceDetails(strResourceDetails); break;
                    case (RESOURCE_TYPE.DNSHOST): ret = ParseHostResourceDetails(strResourceDetails); break;
                    case (RESOURCE_TYPE.DHCP): ret = ParseDHCPResourceDetails(strResourceDetails); break;
                    case (RESOURCE_TYPE.PRINTER): ret = ParsePrinterResourceDetails(strResourceDetails); break;
                    case (RESOURCE_TYPE.NETWORKDEVICE): ret = ParseNetworkDeviceResourceDetails(strResourceDetails); break;
                    case (RESOURCE_TYPE.NETWORKDRIVE): ret = ParseNetworkDriveResourceDetails(strResourceDetails); break;
                    case (RESOURCE_TYPE.DOMAIN): ret = ParseDomainResourceDetails(strResourceDetails); break;
                    case (RESOURCE_TYPE.URL): ret = ParseURLResourceDetails(strResourceDetails); break;
                    case (RESOURCE_TYPE.VIRTUALADAPTERS): ret = ParseVirtualAdaptersResourceDetails(strResourceDetails); break;
                    case (RESOURCE_TYPE.REGISTRY): ret = ParseRegistryResourceDetails(strResourceDetails); break;
                    case (RESOURCE_TYPE.ASSIGNEDIP): ret = ParseAssignedIPResourceDetails(strResourceDetails); break;
                    case (RESOURCE_TYPE.CONNECTEDNETWORK): ret = ParseConnectedNetworkResourceDetails(strResourceDetails); break;
                    default: ret = VENUE_DISCOVERY_RETURN_CODES.FAILED; break;
                }

                // Only SUCCEEDED sets the flag. On any other result the flag stays false, so the
                // caller may call Initialize again with corrected input.
                if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED) m_initializationDone = true;
                else m_log.Info("Resource: Error in parsing Resource string" + strResourceDetails);
                return ret; 
            }
            catch (Exception exception)
            {
                // The parsers catch their own exceptions, so this outer handler covers only errors
                // thrown outside them, such as errors while creating the list or writing to the
                // log.
                m_log.Error("Resource: Exception {0}", exception.Message);
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
    }
}
