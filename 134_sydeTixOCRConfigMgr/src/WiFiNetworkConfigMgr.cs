/*
 * Keeps campus Wi-Fi entries, each a WifiEntryPoint element keyed by its ssid attribute, directly
 * under NetworkDirectory in the same per-user CampusNetworks.xml store used for connection
 * methods. Writes map a CampusNetworkProfile onto WifiEntryPoint, serialize it with
 * XmlStoreHelper, and append or replace the element. Reads take the element's outer XML,
 * deserialize it and map it back. Security and encryption strings travel through authTypeConvertor
 * as one integer code, and the profile's NonBroadcast flag is stored inverted as Broadcast. Every
 * public call reopens the store, and most failures log and return false.
 */
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;


namespace sydeTix.OCRConfigMgr
{
	/// <summary>
	/// XML shape of one Wi-Fi entry: a WifiEntryPoint element with ssid as an attribute and the
	/// other settings as child elements. XmlStoreHelper.SerializeToXml writes it without namespace
	/// declarations.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "WifiEntryPoint")]
	public class WifiEntryPoint
	{
		/// <summary>
		/// Integer code from IAuthTypeConvertor.ConvertToDirectorySecurityCode that combines
		/// security and encryption; ConvertToDisplaySecurityString turns it back into the two
		/// strings.
		/// </summary>
		[XmlElement(ElementName = "Security", Type = typeof(int))]
		public int Security { get; set; }

		/// <summary>
		/// Stored as the inverse of CampusNetworkProfile.NonBroadcast, and every reader and writer
		/// here negates it.
		/// </summary>
		[XmlElement(ElementName = "Broadcast", Type = typeof(bool))]
		public bool Broadcast { get; set; }

		[XmlElement(ElementName = "AuthenticationMethod", Type = typeof(string))]
		public string AuthenticationMethod { get; set; }

		[XmlElement(ElementName = "AutoConnect", Type = typeof(bool))]
		public bool AutoConnect { get; set; }

		/// <summary>
		/// The key in the XPath lookups of WiFiNetworkCofigMgr. ModifyWiFiNetwork does not rewrite
		/// it.
		/// </summary>
		[XmlAttribute(AttributeName = "ssid")]
		public string ssid { get; set; }

		[XmlElement(ElementName = "Prefix", Type = typeof(string))]
		public string Prefix { get; set; }

		[XmlElement(ElementName = "Suffix", Type = typeof(string))]
		public string Suffix { get; set; }
        

	}

    internal class WiFiNetworkCofigMgr : IWiFiNetworkCofigMgr
    {
        #region class WiFiEntryPointXPaths
        class WiFiEntryPointXPaths
        {
            internal const string specificWiFiEntryPointSsidXPath = @"NetworkDirectory/WifiEntryPoint[@ssid={0}]/@ssid";
            internal const string specificWiFiEntryPoint = @"NetworkDirectory/WifiEntryPoint[@ssid={0}]";

            /// <summary>
            /// Selects every entry's ssid attribute; GetWiFiNetworkSSIDList passes it to GetItems.
            /// </summary>
            internal const string ssidsXPath = @"NetworkDirectory/WifiEntryPoint/@ssid";
        }
        #endregion 
        private IAppLog _log = new AppLog("", true);

        private IAuthTypeConvertor authTypeConvertor = new AuthTypeConvertor();

        #region Public methods
        // Public functions 

        public WiFiNetworkCofigMgr()
        {
        }

        /// <summary>
        /// Opens the shared CampusNetworksXMLStore read-write at the per-user path, creating an
        /// empty file first if it is missing.
        /// </summary>
        private IXML GetXMLStore()
        {
            string campusNetworkStorePath = XMLFilesPathHelper.GetCampusNetworkStoreFilePath();
            return XmlStoreHelper.GetCampusNetworkStore("CampusNetworksXMLStore", campusNetworkStorePath, accessType.ReadWrite);
        }
        /// <summary>
        /// Adds a new entry. An SSID that already exists returns false without a log, and a null
        /// networkData fails inside the try and also returns false. The element is appended
        /// directly under the root, beside AuthProcedureList.
        /// </summary>
        public bool AddWiFiNetwork(CampusNetworkProfile networkData)
        {
            try
            {
                if (IsWiFiNetworkExists(networkData.SSID))
                {
                    return false;
                }

                // Add the Wifi entry point 
                IXML xmlStore = GetXMLStore();
                if (xmlStore == null)
                {
                    _log.Error("Failed to get xml Store.");
                    return false;
                }

                // Populate WiFiEntryPoint object with the properties and serlialize it so can be added to xml doc
                string xmlData = XmlStoreHelper.SerializeToXml<WifiEntryPoint>(new WifiEntryPoint()
                {
                    Security = authTypeConvertor.ConvertToDirectorySecurityCode(networkData.SecurityType, networkData.EncryptionType),
                    Broadcast = !networkData.NonBroadcast,
                    AuthenticationMethod = networkData.ConnectionMethod,
                    AutoConnect = networkData.AutoConnect,
                    ssid = networkData.SSID,
                    Prefix = networkData.Prefix,
                    Suffix = networkData.Suffix
                });
                
                // SerializeToXml returns an empty string when serialization throws, so empty
                // output counts as failure and nothing is written.
                if (!string.IsNullOrEmpty(xmlData))
                {
                    // Add the node 
                    xmlStore.AppendNodeAsInnerXml("/NetworkDirectory", xmlData);
                    _log.Info("Successfully added {0}", networkData.SSID);
                }
                else
                {
                    _log.Error("Failed to add wifi entry point for {0}", networkData.SSID);
                    return false;
                }                                              
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the entry keyed by wiFiNetwork.SSID. Only the SSID is used, so the other profile
        /// fields need not match the stored values. A null profile, an empty SSID or a store that
        /// cannot be opened returns false; otherwise RemoveStoreItem's result is returned.
        /// </summary>
        public bool DeleteWiFiNetwork(CampusNetworkProfile wiFiNetwork)
        {
            bool result = false;

            if (wiFiNetwork == null)
            {
                _log.Error("wiFiNetwork is null, returning");
                return result;
            }
            if (String.IsNullOrEmpty(wiFiNetwork.SSID))
            {
                _log.Error("WiFi SSID can't be null or empty, returning!!");
                return result;
            }

            IXML xmlStore = GetXMLStore();
            if (xmlStore != null)
            {
                string xpath = XPathUtil.GetFormattedXPathLiteral(@"NetworkDirectory/WifiEntryPoint[@ssid={0}]", wiFiNetwork.SSID);
                result = xmlStore.RemoveStoreItem(xpath);
            }
            else
            {
                _log.Error("xmlStore is null!");
                return result;
            }

            return result;
        }

        /// <summary>
        /// Rewrites the child elements of the existing entry for campusWiFiNetwork.SSID. The SSID
        /// cannot be changed here, since it selects the element and is left out of the written XML.
        /// </summary>
        public bool ModifyWiFiNetwork(CampusNetworkProfile campusWiFiNetwork)
        {
            // Starts true; an exception caught below reports failure.
            bool bRetVal = true;

            try
            {
                string xmlResult = string.Empty;

                // A Prefix or Suffix left unset by the caller keeps the stored value.
                CampusNetworkProfile stored = new CampusNetworkProfile();
                // The stored entry is read first so that a null Prefix or Suffix from the caller
                // falls back to the stored value. Only null falls back, so an empty string
                // overwrites. Example: with a stored Prefix of abc, a caller Prefix of null gives
                // abc and an empty caller Prefix gives empty. If the read fails, stored keeps the
                // values of a freshly constructed profile.
                GetWiFiNetworkData(campusWiFiNetwork.SSID, ref stored);

                IXML xmlStore = GetXMLStore();
                if (xmlStore == null)
                {
                    _log.Error("Failed to get xml store");
                    return false;
                }

                // Populate WiFiEntryPoint object with the properties and serlialize it so can be added to xml doc
                xmlResult = XmlStoreHelper.SerializeToXml<WifiEntryPoint>(new WifiEntryPoint()
                {
                    Security = authTypeConvertor.ConvertToDirectorySecurityCode(campusWiFiNetwork.SecurityType, campusWiFiNetwork.EncryptionType),
                    Broadcast = !campusWiFiNetwork.NonBroadcast,
                    AuthenticationMethod = campusWiFiNetwork.ConnectionMethod,
                    AutoConnect = campusWiFiNetwork.AutoConnect,
                    ssid = campusWiFiNetwork.SSID,
                    Prefix = campusWiFiNetwork.Prefix ?? stored.Prefix,
                    Suffix = campusWiFiNetwork.Suffix ?? stored.Suffix
                });
                // The whole WifiEntryPoint is serialized and parsed back so that only its inner
                // XML is passed to SetStoreItem for the existing element. That inner XML holds the
                // child elements, without the root or its ssid attribute. An empty serialization
                // makes LoadXml throw, which is caught below and returns false.
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlResult);
                string xmlData = doc.DocumentElement.InnerXml;
                string wifiEntryPointSelecor = XPathUtil.GetFormattedXPathLiteral(@"NetworkDirectory/WifiEntryPoint[@ssid={0}]", campusWiFiNetwork.SSID);
                bRetVal = xmlStore.SetStoreItem(wifiEntryPointSelecor, xmlData);
            }
            catch (Exception ex)
            {
                bRetVal = false;
                _log.Error(ex);
            }
            return bRetVal;
        }

        /// <summary>
        /// Tests for an entry by selecting its ssid attribute and returning GetItem's result; a
        /// store that cannot be opened reads as not existing. ssidName must not be null, since
        /// XPathUtil calls Contains on it.
        /// </summary>
        public bool IsWiFiNetworkExists(string ssidName)
        {
            bool bRetVal = false;
            // (1) Open Xml store
            string xpath = @"NetworkDirectory/WifiEntryPoint[@ssid={0}]/@ssid";
            string wiFiXPath = XPathUtil.GetFormattedXPathLiteral(xpath, ssidName);
            object literalResult = null;
            
            IXML xmlStore = GetXMLStore();
            
            if (xmlStore != null)
            {
                //try getting the entry point with specified SSID 
                // if successful, return true, otherwise return false.
                bRetVal = xmlStore.GetItem(wiFiXPath, out literalResult);
            }

            return bRetVal;
        }

        /// <summary>
        /// Fills wiFiNetwork from the local entry for ssid, setting both ProfileName and SSID to
        /// the requested ssid. A missing entry, a deserialization error or any other exception
        /// returns false.
        /// </summary>
        public bool GetWiFiNetworkData(string ssid, ref CampusNetworkProfile wiFiNetwork)
        {
            bool bRetVal = false;

            try
            {
                IXML xmlstore = GetXMLStore();
                if (xmlstore == null)
                {
                    _log.Error("Failed to get xml store");
                    return false;
                }

                //Open xml file and supply xpath, get that node into outhXml string 
                object literalSsidResult = new object();
                // Outer XML is requested so the text includes the WifiEntryPoint element itself,
                // which DeserializeFromXml<WifiEntryPoint> expects as its root.
                string xPath = XPathUtil.GetFormattedXPathLiteral(@"NetworkDirectory/WifiEntryPoint[@ssid={0}]", ssid);
                xmlstore.GetItemAsOuterXml(xPath, out literalSsidResult);

                // A missing entry is recognized by an empty or non-string result, not by
                // GetItemAsOuterXml's return value, and leaves wiFiNetwork unchanged.
                if (String.IsNullOrEmpty(literalSsidResult as string))
                {
                    _log.Info("No WiFiEntry point defined in local store.");
                    return false;
                }

                //result i.e passed to  GetItemAsOutherXml is stored in literalSsidResult
                WifiEntryPoint wifiEntryPoint = XmlStoreHelper.DeserializeFromXml<WifiEntryPoint>(literalSsidResult as string);

                string security, encryption;
                security = encryption = string.Empty;
                
                // Populate the network object with the outher xml 
                wiFiNetwork.ProfileName = ssid;
                wiFiNetwork.SSID = ssid;                
                wiFiNetwork.ConnectionMethod = wifiEntryPoint.AuthenticationMethod;
                wiFiNetwork.NonBroadcast = !wifiEntryPoint.Broadcast;
                wiFiNetwork.AutoConnect = wifiEntryPoint.AutoConnect;
                // Both strings start empty and are filled by reference from the stored integer
                // code.
                authTypeConvertor.ConvertToDisplaySecurityString(wifiEntryPoint.Security, ref security, ref encryption);
                wiFiNetwork.SecurityType = security;
                wiFiNetwork.EncryptionType = encryption;
                wiFiNetwork.Prefix = wifiEntryPoint.Prefix;
                wiFiNetwork.Suffix = wifiEntryPoint.Suffix;

                bRetVal = true;
            }
            catch (Exception ex)
            {
                bRetVal = false;
                _log.Error(ex);
            }
            return bRetVal;
        }


        /// <summary>
        /// Reads an entry from a CampusNetworks-style file at directoryPath opened read-only and
        /// maps it the same way as GetWiFiNetworkData. The store is registered under the ssid
        /// itself as its name. An empty ssid or directoryPath makes GetCampusNetworkStore throw,
        /// which is caught here and returns false.
        /// </summary>
        public bool GetCampusWiFiFromDirectory(string ssid, string directoryPath, ref CampusNetworkProfile wiFiNetwork)
        {
            bool bRetVal = false;
            try
            {
                IXML directoryStore = XmlStoreHelper.GetCampusNetworkStore(ssid, directoryPath, accessType.ReadOnly);
                if (directoryStore == null)
                {
                    _log.Error("Failed to get xml store");
                    return false;
                }

                object literalSsidResult = new object();                
                string xPath = XPathUtil.GetFormattedXPathLiteral(@"NetworkDirectory/WifiEntryPoint[@ssid={0}]", ssid);
                directoryStore.GetItemAsOuterXml(xPath, out literalSsidResult);

                if (String.IsNullOrEmpty(literalSsidResult as string))
                {
                    _log.Error("No WiFiEntry point defined in directory.");
                    return false;
                }

                WifiEntryPoint wifiEntryPoint = XmlStoreHelper.DeserializeFromXml<WifiEntryPoint>(literalSsidResult as string);

                string security, encryption;
                security = encryption = string.Empty;

                // Populate the network object with the outher xml 
                wiFiNetwork.ProfileName = ssid;
                wiFiNetwork.SSID = ssid;
                wiFiNetwork.ConnectionMethod = wifiEntryPoint.AuthenticationMethod;
                wiFiNetwork.NonBroadcast = !wifiEntryPoint.Broadcast;
                authTypeConvertor.ConvertToDisplaySecurityString(wifiEntryPoint.Security, ref security, ref encryption);
                wiFiNetwork.SecurityType = security;
                wiFiNetwork.EncryptionType = encryption;
                wiFiNetwork.AutoConnect = wifiEntryPoint.AutoConnect;
                wiFiNetwork.Prefix = wifiEntryPoint.Prefix;
                wiFiNetwork.Suffix = wifiEntryPoint.Suffix;
                
                bRetVal = true;
            }
            catch (Exception ex)
            {
                bRetVal = false;
                _log.Error(ex);
            }
            return bRetVal;
        }


        /// <summary>
        /// Sends back the ssid list
        /// </summary>
        /// <param name="ssidList"></param>
        /// <returns></returns>
        public bool GetWiFiNetworkSSIDList(ref List<string> ssidList)
        {
            // ssidList is replaced only when the store returns a List<string>; otherwise the
            // caller's list is kept. Returns GetItems' result, or false when the store cannot be
            // opened.
            bool bRetVal = false;
            IXML xmlStore = GetXMLStore();

            if (xmlStore != null)
            {
                // retrive the existing list 
                object outLoookUpTable = new object();
                bRetVal = xmlStore.GetItems(WiFiEntryPointXPaths.ssidsXPath, out outLoookUpTable);
                if (outLoookUpTable != null && outLoookUpTable is List<string>)
                {
                    ssidList = outLoookUpTable as List<string>;
                }
                else
                {
                    _log.Info("ssidList is empty");
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Hands the profile XML to the shared WinProfileXmlConvertor instance, which fills
        /// campusNetwork by reference, and returns its error code unchanged.
        /// </summary>
        public EnumErrorCode GetCampusNetworkFromWinProfileXml(string profileXml, ref CampusNetworkProfile campusNetwork)
        {
            EnumErrorCode errorCode = EnumErrorCode.ERROR_FAIL;
            errorCode = WinProfileXmlConvertor.Instance.GetCampusNetworkFromXml(profileXml, ref campusNetwork);
            return errorCode;
        }
        #endregion (Public methods)

    }

}
