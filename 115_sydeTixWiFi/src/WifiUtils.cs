/*
 * Translates among several ways of describing WLAN security: native auth and cipher algorithm
 * values, profile strings such as "WPAPSK" and "AES", a long built by OR-ing the SEC_BIT flags,
 * and SecurityModeEnum. It also reads 802.1X details out of WLAN profile XML. getSecurityType
 * turns native algorithms into flag values, which getSecurityMode, getEncryptionType and is8021x
 * read back as names or yes/no tests. The campus-network methods end in calls to the
 * CampusNetworkConfigMgr singleton. The profile-XML helpers drive a CampusConnectionHelper in a
 * fixed order. The remaining methods keep a per-user non-broadcast flag and a hotfix check in the
 * registry, and decide which campus connection methods need external communication.
 */
using System;
using System.Security.Principal;
using System.Xml;
using Microsoft.Win32;
using NativeWifi;
using sydeTix.galroLor;
using sydeTix.BasicStructs;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.OCRConfigMgr;
using sydeTix.EngineDefinitions;
using sydeTix.NetworkStructs;

namespace sydeTix.WiFi
{
    public class WifiUtils
    {
        /// <summary>
        /// Read under HKEY_LOCAL_MACHINE by IsKB958071Installed, which checks only whether the key
        /// exists and reads no values.
        /// </summary>
        static private string KB958071RegPath = @"Software\Microsoft\Windows NT\CurrentVersion\HotFix\KB958071";
        private const string wifiConnectionMethodsXmlFile = "wifi_ConnectionMethods.xml";
        private const string wifiConnectionMethodsXsltFile = "wifi_ConnectionMethods.xslt"; 

        /// <summary>
        /// The array index doubles as the SecurityModeEnum value. getSecurityModeString indexes
        /// this array with the cast enum, and GetSecurityModeFromString(string) casts the found
        /// index back, so reordering the array changes both mappings. "WEP" appears twice, so a
        /// lookup of "WEP" always returns index 1.
        /// </summary>
        static private string[] SecModeString = new string[] {"None", "WEP", "WEP", "WPA_PSK/TKIP", "WPA_PSK/AES", 
                                                         "WPA2_PSK/TKIP", "WPA2_PSK/AES", "WPA2", "WPA" };
        /// <summary>
        /// Indexed by the EncryptionTypeEnum value in getEncryptionTypeString, so the order must
        /// follow that enum.
        /// </summary>
        static private string[] EncryptionTypeString = new string[] { "None", "AES", "TKIP"}; 
        static private IAppLog _log = new AppLog("`telleNix: ", true);
        /// <summary>
        /// Registry value name written by SaveNonBroadcastNetwork and read by IsNonBroadcastNetwork
        /// under each SSID's key.
        /// </summary>
        static string NonBroadcast = "NonBroadcast";

        /// <summary>
        /// Each flag is a distinct power of two, so flags can be OR-ed together. getSecurityType
        /// does this for WPA-PSK: SEC_BIT_PSK_TKIP | SEC_BIT_WPA = 0x1010.
        /// </summary>
        public const int SEC_BIT_OPEN = 0x01;
        public const int SEC_BIT_OPEN_WEP = 0x02;
        public const int SEC_BIT_8021X_NONE = 0x04;
        public const int SEC_BIT_8021X_WEP = 0x08;
        public const int SEC_BIT_PSK_TKIP = 0x10;
        public const int SEC_BIT_PSK_AES = 0x20;
        public const int SEC_BIT_8021X_TKIP = 0x40;
        public const int SEC_BIT_8021X_AES = 0x80;
        public const int SEC_BIT_PSK_TKIP_11i = 0x100;
        public const int SEC_BIT_PSK_AES_11i = 0x200;
        public const int SEC_BIT_8021X_TKIP_11i = 0x400;
        public const int SEC_BIT_8021X_AES_11i = 0x800;
        public const int SEC_BIT_WPA = 0x1000;
        public const int SEC_BIT_SHARED_WEP = 0x2000;
        /// <summary>
        /// Only securityType is upper-cased; encryptionType is compared case-sensitively, so WPAPSK
        /// with "tkip" selects SEC_PSK_AES. A null, empty or unknown security type gives SEC_NONE.
        /// Under OPEN, anything other than exactly "WEP" gives SEC_NONE. Under WPAPSK and WPA2PSK,
        /// anything other than "TKIP", including null, gives the AES mode.
        /// </summary>
        static public SecurityModeEnum GetSecurityModeFromString(string securityType, string encryptionType)
        {
            SecurityModeEnum secMode = SecurityModeEnum.SEC_NONE;
            if (!string.IsNullOrEmpty(securityType))
            {
                securityType = securityType.ToUpper();
                switch (securityType)
                {
                    case "OPEN":
                        {
                            if (encryptionType == "WEP")
                            {
                                secMode = SecurityModeEnum.SEC_WEP_OPEN;
                            }
                            else
                                secMode = SecurityModeEnum.SEC_NONE;                                    
                        }break;
                    case "SHARED":
                        {
                            secMode = SecurityModeEnum.SEC_WEP_SHARED;
                        }break;
                    case "WPA":
                        {
                            secMode = SecurityModeEnum.SEC_WPA;
                        }break;
                    case "WPA2":
                        {
                            secMode = SecurityModeEnum.SEC_WPA2;
                        }break;
                    case "WPAPSK":
                        {
                            if(encryptionType == "TKIP" )
                            {
                                secMode = SecurityModeEnum.SEC_PSK_TKIP;
                            }
                            else
                                secMode = SecurityModeEnum.SEC_PSK_AES;
                        }break;
                    case "WPA2PSK":
                        {
                            if(encryptionType == "TKIP")
                            {
                                secMode = SecurityModeEnum.SEC_PSK_TKIP_11i;
                            }
                            else
                                secMode = SecurityModeEnum.SEC_PSK_AES_11i;                            
                        }break;
                }
            }
            return secMode;
        }

        static public SecurityModeEnum GetSecurityModeFromString(string securityMode)
        {            
           // The match is exact and case-sensitive, and the first matching index is returned. A
           // null or unknown string falls through to SEC_NONE.
           for(int i = 0; i< SecModeString.Length; i++)
           {
               if(SecModeString[i] == securityMode)
               {
                   return (SecurityModeEnum)i;
               }
           }

           return SecurityModeEnum.SEC_NONE;
        }
        /// <summary>
        /// The first set bit wins, in this order: PSK 11i, PSK, WEP, then 802.1X AES 11i and WPA.
        /// Example: 0x1010 (PSK_TKIP | WPA) gives SEC_PSK_TKIP, and the WPA bit is never reached.
        /// Bits this chain never tests (OPEN, 8021X_NONE, 8021X_WEP, 8021X_TKIP, 8021X_AES,
        /// 8021X_TKIP_11i) give SEC_NONE when set alone; for example 0x400 maps to SEC_NONE, as
        /// does 0.
        /// </summary>
        static public string getSecurityMode(long nSecurity)
        {
            SecurityModeEnum eSecMode = SecurityModeEnum.SEC_NONE;

            if (0 != (nSecurity & SEC_BIT_PSK_AES_11i))
                eSecMode = SecurityModeEnum.SEC_PSK_AES_11i;
            else if (0 != (nSecurity & SEC_BIT_PSK_TKIP_11i))
                eSecMode = SecurityModeEnum.SEC_PSK_TKIP_11i;
            else if (0 != (nSecurity & SEC_BIT_PSK_AES))
                eSecMode = SecurityModeEnum.SEC_PSK_AES;
			else if (0 != (nSecurity & SEC_BIT_PSK_TKIP))
                eSecMode = SecurityModeEnum.SEC_PSK_TKIP;
            else if (0 != (nSecurity & SEC_BIT_OPEN_WEP))
                eSecMode = SecurityModeEnum.SEC_WEP_OPEN;
            else if (0 != (nSecurity & SEC_BIT_SHARED_WEP))
                eSecMode = SecurityModeEnum.SEC_WEP_SHARED;
            else if (0 != (nSecurity & SEC_BIT_8021X_AES_11i))
                eSecMode = SecurityModeEnum.SEC_WPA2;
            else if (0 != (nSecurity & SEC_BIT_WPA))
                eSecMode = SecurityModeEnum.SEC_WPA;
            else
                eSecMode = SecurityModeEnum.SEC_NONE;

            return getSecurityModeString(eSecMode);
        }

        static string getSecurityModeString(SecurityModeEnum SecMode)
        {
            int SecMode_int = (int)SecMode;
            // Enum values at or beyond the array length give an empty string instead of an
            // out-of-range index.
            if (SecModeString.Length <= SecMode_int)
                return "";
            return SecModeString[SecMode_int];
        }

        static string getEncryptionTypeString(EncryptionTypeEnum encType)
        {
            int enctype_int = (int)encType;
            // Same bound rule as getSecurityModeString: a value past the table gives an empty
            // string.
            if (EncryptionTypeString.Length <= enctype_int)
                return "";
            return EncryptionTypeString[enctype_int];
        }

        /// <summary>
        /// Only the 802.1X cipher bits are examined, so PSK flags such as SEC_BIT_PSK_AES (0x20)
        /// leave ENC_NONE. The TKIP test runs second, so when both AES and TKIP 802.1X bits are
        /// set, TKIP wins: 0x80 | 0x40 gives ENC_TKIP.
        /// </summary>
        static public string getEncryptionType(long nSecurity)
        {
            EncryptionTypeEnum eEnctype = EncryptionTypeEnum.ENC_NONE;
            if (0 != (nSecurity & (SEC_BIT_8021X_AES | SEC_BIT_8021X_AES_11i)))
                eEnctype = EncryptionTypeEnum.ENC_AES;
            if (0 != (nSecurity & (SEC_BIT_8021X_TKIP | SEC_BIT_8021X_TKIP_11i)))
                eEnctype = EncryptionTypeEnum.ENC_TKIP;

            return getEncryptionTypeString(eEnctype);
        }

        /// <summary>
        /// IEEE8021X and RSNA count as 802.1X; every other algorithm, including RSNAPSK and WPAPSK,
        /// returns false.
        /// </summary>
        static public bool is8021x(NativeWifi.Wlan.Dot11AuthAlgorithm dot11AuthAlgorithm)
        {
            bool f8021x = false;
            switch (dot11AuthAlgorithm)
            {
                case NativeWifi.Wlan.Dot11AuthAlgorithm.IEEE8021X:
                    {
                        f8021x = true;
                    } break;
                case NativeWifi.Wlan.Dot11AuthAlgorithm.RSNA:
                    {
                        f8021x = true;
                    } break;

                default:
                    f8021x = false;
                    break;
            }
            return f8021x;
        }

        static public bool is8021x(long security)
        {
            bool f8021x = false;

            // Compares the whole value, not single bits. A lone 802.1X flag returns true, but any
            // combination, such as 0x80 | 0x1000, returns false.
            switch (security)
            {
                case SEC_BIT_8021X_NONE:
                case SEC_BIT_8021X_WEP:
                case SEC_BIT_8021X_TKIP:
                case SEC_BIT_8021X_AES:
                case SEC_BIT_8021X_TKIP_11i:
                case SEC_BIT_8021X_AES_11i:
                    {
                        f8021x = true;
                    } break;
            }
            return f8021x;
        }

        /// <summary>
        /// Both inputs are upper-cased, so matching ignores case, and a null in either one matches
        /// nothing. The result is exactly one flag or 0. WPA and WPA2 enterprise types, and OPEN
        /// with a cipher other than NONE or WEP, give 0, which is not the same as SEC_BIT_OPEN.
        /// </summary>
        static public long GetSecurityValue(string securityType, string encryptionType)
        {
            long nSecurity = 0;
            string strSecType = (null != securityType) ? securityType.ToUpper() : null;
            string strEncType = (null != encryptionType) ? encryptionType.ToUpper() : null;
            
            if (strSecType == "OPEN" && strEncType == "NONE")
                nSecurity = SEC_BIT_OPEN;
            else if (strSecType == "SHARED" && strEncType == "WEP")
                nSecurity = SEC_BIT_SHARED_WEP;
            else if (strSecType == "OPEN" && strEncType == "WEP")
                nSecurity = SEC_BIT_OPEN_WEP;
            else if (strSecType == "WPAPSK" && strEncType == "TKIP")
                nSecurity = SEC_BIT_PSK_TKIP;
            else if (strSecType == "WPAPSK" && strEncType == "AES")
                nSecurity = SEC_BIT_PSK_AES;
            else if (strSecType == "WPA2PSK" && strEncType == "TKIP")
                nSecurity = SEC_BIT_PSK_TKIP_11i;
            else if (strSecType == "WPA2PSK" && strEncType == "AES")
                nSecurity = SEC_BIT_PSK_AES_11i;

            return nSecurity;
        }

        /// <summary>
        /// The cipher selects the branch and the auth algorithm picks the flag. Combinations not
        /// listed, such as Shared with no cipher or RSN_USE_GROUP, return 0. WPAPSK also sets
        /// SEC_BIT_WPA while RSNAPSK does not: CCMP with WPAPSK gives 0x1020, CCMP with RSNAPSK
        /// gives 0x200. IEEE8021X and RSNA share one flag under no cipher and WEP, but get separate
        /// flags under TKIP and CCMP.
        /// </summary>
        static public long getSecurityType(NativeWifi.Wlan.Dot11AuthAlgorithm dot11AuthAlgorithm, 
                                           NativeWifi.Wlan.Dot11CipherAlgorithm dot11CipherAlgorithm, bool bSecurityEnabled)
        {
            long nSecurity = 0;
            switch (dot11CipherAlgorithm)
            {
                case NativeWifi.Wlan.Dot11CipherAlgorithm.None:
                    {
                        switch (dot11AuthAlgorithm)
                        {
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.Open:
                                nSecurity = SEC_BIT_OPEN;
                                break;
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.Shared:
                                break;
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.IEEE8021X:
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.RSNA:
                                nSecurity = SEC_BIT_8021X_NONE;
                                break;
                        }
                    } break;
                case NativeWifi.Wlan.Dot11CipherAlgorithm.WEP:
                case NativeWifi.Wlan.Dot11CipherAlgorithm.WEP40:
                case NativeWifi.Wlan.Dot11CipherAlgorithm.WEP104:
                    {
                        switch (dot11AuthAlgorithm)
                        {
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.Open:
                                nSecurity = SEC_BIT_OPEN_WEP;
                                break;
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.Shared:
                                nSecurity = SEC_BIT_SHARED_WEP;
                                break;
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.IEEE8021X:
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.RSNA:
                                nSecurity = SEC_BIT_8021X_WEP;
                                break;
                        }
                    } break;
                case NativeWifi.Wlan.Dot11CipherAlgorithm.TKIP:
                    {
                        switch (dot11AuthAlgorithm)
                        {
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.RSNA:
                                nSecurity = SEC_BIT_8021X_TKIP_11i;
                                break;
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.IEEE8021X:
                                nSecurity = SEC_BIT_8021X_TKIP;
                                break;
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.RSNAPSK:
                                nSecurity = SEC_BIT_PSK_TKIP_11i;
                                break;
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.WPAPSK:
                                nSecurity = SEC_BIT_PSK_TKIP | SEC_BIT_WPA;
                                break;
                        }
                    } break;
                case NativeWifi.Wlan.Dot11CipherAlgorithm.CCMP:
                    {
                        switch (dot11AuthAlgorithm)
                        {
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.RSNA:
                                nSecurity = SEC_BIT_8021X_AES_11i;
                                break;
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.IEEE8021X:
                                nSecurity = SEC_BIT_8021X_AES;
                                break;
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.RSNAPSK:
                                nSecurity = SEC_BIT_PSK_AES_11i;
                                break;
                            case NativeWifi.Wlan.Dot11AuthAlgorithm.WPAPSK:
                                nSecurity = SEC_BIT_PSK_AES | SEC_BIT_WPA;
                                break;
                        }
                    } break;
                case NativeWifi.Wlan.Dot11CipherAlgorithm.RSN_USE_GROUP:
                    break;
            }
            return nSecurity;
        }

        /// <summary>
        /// Returns true if the network has to be authenticated by 802.1x profile
        /// false otherwise
        /// </summary>
        public static bool IsDot11xProfile(string profileXml)
        {
            // Parsing happens outside the try, so malformed XML throws to the caller instead of
            // returning false.
            bool retCode = false;

            XmlDocument profileXmldoc = new XmlDocument();
            // A null resolver stops the parser from fetching external DTDs or entities named in
            // the profile.
            profileXmldoc.XmlResolver = null;
            profileXmldoc.LoadXml(profileXml);

            //Create an XmlNamespaceManager for resolving namespaces.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(profileXmldoc.NameTable);
            nsmgr.AddNamespace("wlan_ns", "http://www.microsoft.com/networking/WLAN/profile/v1");

            try
            {
                // The element must sit in the v1 WLAN profile namespace. Its text is lower-cased
                // before the compare, so "True" also counts; a missing node leaves false.
                XmlNode node = profileXmldoc.SelectSingleNode("//wlan_ns:authEncryption/wlan_ns:useOneX", nsmgr);
                if (null != node && node.InnerText.ToLower().CompareTo("true")== 0)
                    retCode = true;

            }
            catch (Exception exp)
            {
                _log.Error(exp);
            }

            return retCode;
        }

        /// <summary>
        /// The outputs are set to defaults first and change only as the matching nodes are found.
        /// Parse errors from LoadXml propagate to the caller, while errors during node selection
        /// are logged and leave the outputs as far as they got.
        /// </summary>
        public static void GetOnexProfileAtrributes(string profileXml, out string ssid, out bool isConvertibleProfile)
        {
            isConvertibleProfile = false;
            ssid = string.Empty;

            XmlDocument profileXmldoc = new XmlDocument();
            profileXmldoc.XmlResolver = null;
            profileXmldoc.LoadXml(profileXml);

            //Create an XmlNamespaceManager for resolving namespaces.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(profileXmldoc.NameTable);
            nsmgr.AddNamespace("wlan_ns", "http://www.microsoft.com/networking/WLAN/profile/v1");
            nsmgr.AddNamespace("onex", "http://www.microsoft.com/networking/OneX/v1");
            nsmgr.AddNamespace("eapHost", "http://www.microsoft.com/provisioning/EapHostConfig");
            nsmgr.AddNamespace("common", "http://www.microsoft.com/provisioning/EapCommon");

            try
            {
                // Get the ssid
                XmlNode node_SSID = profileXmldoc.SelectSingleNode("//wlan_ns:SSIDConfig/wlan_ns:SSID/wlan_ns:name", nsmgr);
                if (null != node_SSID)
                    ssid = node_SSID.InnerXml.Trim();

                XmlNode node_eap = profileXmldoc.SelectSingleNode("//onex:OneX/onex:EAPConfig/eapHost:EapHostConfig/eapHost:EapMethod/common:Type", nsmgr);
                XmlNode node_autherid = profileXmldoc.SelectSingleNode("//onex:OneX/onex:EAPConfig/eapHost:EapHostConfig/eapHost:EapMethod/common:AuthorId", nsmgr);
                // Both the EAP Type and AuthorId nodes must exist under OneX/EAPConfig; if either
                // is missing, the profile stays non-convertible and an info line is logged.
                if(null != node_autherid && null != node_eap)
                {
                    string strEAPtype = node_eap.InnerXml.Trim();
                    string strAutherId = node_autherid.InnerXml.Trim();

                    // Convertible only when AuthorId is "0" and the EAP type is "25" or "13"; any
                    // other pair, such as "0" with "21", is logged and rejected.
                    if(((strAutherId == "0") && ((strEAPtype == "25") || (strEAPtype == "13")) ))
                         isConvertibleProfile = true;
                    else 
                        _log.Info(@"Campus network profile conversion is not supported AutherId={0}, eapType{1}",
                                                                  strAutherId, strEAPtype);
                }
                else
                    _log.Info(@"AutherID/eapType node is null,not valid profile xml");

            }
            catch (Exception exp)
            {
                _log.Error(exp);
            }

            return;
        }
        #region Campus Network Integration

        /// <summary>
        /// The Campus Network Integration region forwards each call to the CampusNetworkConfigMgr
        /// singleton and returns its result unchanged.
        /// </summary>
        public  static  bool  AddCampusConnectionMethod(CampusConMethod campusConMethod)
        {
            return CampusNetworkConfigMgr.Instance.AddCampusConMethod(campusConMethod);
        }        
        
        public static bool AddCampusWiFiNetwork(CampusNetworkProfile campusWiFiNetwork)
        {
            SecurityModeEnum securityMode;

            securityMode = GetSecurityModeFromString(campusWiFiNetwork.SecurityType, campusWiFiNetwork.EncryptionType);
            // Only the profile object is passed on; storing it is left entirely to the manager.
            return CampusNetworkConfigMgr.Instance.AddWiFiNetwork(campusWiFiNetwork);
       }

        public  static bool GetCampusConMethods(ref System.Collections.Generic.List<string> campusConnectionMethodList)
        {
            return CampusNetworkConfigMgr.Instance.GetCampusConMethods(ref campusConnectionMethodList);
        }

        public  static  bool  GetCampusConMethod(string methodName, ref CampusConMethod campusConData)
        {
            return CampusNetworkConfigMgr.Instance.GetCampusConnMethod(methodName, ref campusConData);
        }        

        public  static  bool  DeleteCampusConMethod(string campusConMethod)
        {
            return CampusNetworkConfigMgr.Instance.DeleteCampusConMethod(campusConMethod);
        }

        public static sydeTix.Constants.EnumErrorCode ConvertToOmCampusNetwork(string profileXml, ref CampusNetworkProfile campusProfile, out CampusConMethod connectionMethod)
        {
            return CampusNetworkConfigMgr.Instance.ConvertToOmCampusNetwork(profileXml, ref campusProfile, out connectionMethod);
        }

        public  static  bool  GetCampusWiFiSSIDList(ref System.Collections.Generic.List<string> ssidList)
        {
            return CampusNetworkConfigMgr.Instance.GetWiFiNetworkSSIDList(ref ssidList);
        }        

       public static bool GetCampusWiFiData(string ssid, ref CampusNetworkProfile campusWiFiData)
        {
            return CampusNetworkConfigMgr.Instance.GetWiFiNetworkData(ssid, ref campusWiFiData);
        }

        /// <summary>
        /// Fills a throwaway profile only to learn whether the lookup for this ssid succeeds.
        /// </summary>
        public static bool IsCampusProfileExists(string ssid)
        {
            CampusNetworkProfile campusProfile = new CampusNetworkProfile();
            return GetCampusWiFiData(ssid, ref campusProfile);
        }

        public  static  bool  ModifyCampusWiFiNetwork(CampusNetworkProfile campusWiFiNetwork)
        {
            return CampusNetworkConfigMgr.Instance.ModifyCampusWiFiNetwork(campusWiFiNetwork);
        }
        public  static bool  ModifyCampusConnectionMethod(string oldConMethodName, CampusConMethod conMethod)
        {
            return CampusNetworkConfigMgr.Instance.ModifyCampusConMethod(oldConMethodName, conMethod);
        }

       public static bool DeleteCampusWiFiNetwork(CampusNetworkProfile campusWiFiNetwork)
        {
            return CampusNetworkConfigMgr.Instance.DeleteCampusWiFiNetwork(campusWiFiNetwork);
        }

        public static System.Collections.Generic.List<CampusAuthProtocol> GetAuthProtocolElementsList()
        {
            return CampusNetworkConfigMgr.Instance.GetAuthProtocolElementsList();           
        }

        public static bool GetCampusWiFiFromDirectory(string ssid, string directoryPath, ref CampusNetworkProfile wiFiNetwork)
        {
            return CampusNetworkConfigMgr.Instance.GetCampusConnWiFiFromDirectory(ssid, directoryPath, ref wiFiNetwork);
        }

        public static bool GetCampusConnMethodFromDirectory(string connectionMethodName, string directoryPath, ref CampusConMethod campusConMethod)
        {
            return  CampusNetworkConfigMgr.Instance.GetCampusConnMethodFromDirectory(connectionMethodName, directoryPath, ref campusConMethod); 
        }

        public  static  bool  ExportCampusConfigData(string exportLocation)
        {
             return CampusNetworkConfigMgr.Instance.ExportCampusConfigData(exportLocation);
        }
        #endregion  //Campus Network Integration

        /// <summary>
        /// A null method or helper returns ERROR_FAIL, not ERROR_SUCCESS, so callers can tell
        /// "nothing done" apart from success. The user XML is requested only after the network XML
        /// succeeds.
        /// </summary>
        public static EnumErrorCode GetNativeProfileXmls(sydeTix.CampusConnHelper.CampusConnectionHelper connHelper, CampusConMethod campusConMethod, 
                                                        UserInfo userInfo, ref string networkProfileXml, ref string userProfileXml)
        {
            if ((null == campusConMethod) || (null == connHelper))
                return EnumErrorCode.ERROR_FAIL;

            EnumErrorCode retCode = EnumErrorCode.ERROR_FAIL;
            
            // The user info must reach the helper before either XML is requested, since both
            // requests go through the same helper instance.
            connHelper.SetUserInfo(userInfo);
           
            retCode = connHelper.GetCampusNetworkProfileXml(ref networkProfileXml);
            if (EnumErrorCode.ERROR_SUCCESS == retCode)
            {
                retCode = connHelper.GetCampusUserProfileXml(ref userProfileXml);
                // NOT_REQUIRED is reported as success, so callers cannot tell a generated user XML
                // from one that was never needed; userProfileXml then holds whatever the helper
                // left in it.
                if (retCode == EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED)
                {
                    _log.Info("User profile xml not required");
                    retCode = EnumErrorCode.ERROR_SUCCESS;
                }
                else if(EnumErrorCode.ERROR_SUCCESS == retCode)
                    _log.Info("Generate User profile xml succeeded");
                else
                    _log.Info("Generate User profile xml failed");
            }
            return retCode;
        }

        public static EnumErrorCode SetProtocolUserInformation(sydeTix.CampusConnHelper.CampusConnectionHelper connHelper, string strGUID)
        {
            //No user infomation setting is required
            if ( string.IsNullOrEmpty(strGUID) || (null == connHelper))
                return EnumErrorCode.ERROR_FAIL;

            EnumErrorCode retCode = EnumErrorCode.ERROR_FAIL;
            retCode = connHelper.SetProtocolUserInformation(strGUID);
            // As in GetNativeProfileXmls, a protocol that needs no user information is treated as
            // success.
            if (retCode == EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED)
            {              
                _log.Info("UserInformation not required to set for this protocol");
                retCode = EnumErrorCode.ERROR_SUCCESS;
            }
             else if (EnumErrorCode.ERROR_SUCCESS == retCode)
                _log.Info("Success:Protocol UserInformationSetting succeeded");
            else
                _log.Info("Fail:Protoocl UserInformationSetting failed");

            return retCode;
        }
        /// <summary>
        /// Any exception is logged and ERROR_FAIL is returned, so a thrown failure cannot be told
        /// apart from a failed call.
        /// </summary>
        public static EnumErrorCode Set64BitUserProfile(string strGuid, string profileName, string xml)
        {
            EnumErrorCode retCode = EnumErrorCode.ERROR_FAIL;
            try
            {
                // A new handler is made on every call; no handler state is kept between calls.
                Wifi64BitHandler wifiHandler = new Wifi64BitHandler();
                retCode = wifiHandler.Set64BitUserProfile(strGuid, profileName, xml);
            }
            catch (System.Exception exp)
            {
                _log.Error(exp);
            }
            return retCode;
        }

        public static void SaveNonBroadcastNetwork(string ssid)
        {
            RegistryKey rk = null;
            try
            {
                // On Vista or later, the method returns before touching the registry, so the flag
                // is only written on older Windows.
                if (WinVersion.VistaOrAbove)
                    return;
                string SID = CurrentUserUtils.GetLoggedOnUserSID();
                // The key path is the configured format filled with the logged-on user's SID,
                // under HKEY_USERS, with the SSID as its last subkey.
                string wifiHiddenprofileregpath = string.Format(Consts.CurrentUser_WiFiNBProfilesRegistryPath, SID);
                wifiHiddenprofileregpath = wifiHiddenprofileregpath + @"\" + ssid;
                // Opened writable, and created if it does not exist, so saving twice just rewrites
                // the same value.
                rk = Registry.Users.OpenSubKey(wifiHiddenprofileregpath, true);

                if (null == rk)
                {
                    rk = Registry.Users.CreateSubKey(wifiHiddenprofileregpath);
                }
                if (null != rk)
                {
                    // Stored as the string "true"; IsNonBroadcastNetwork compares it ignoring
                    // case.
                    rk.SetValue(NonBroadcast, "true");
                }
            }
            catch (Exception exp)
            {
                _log.Error("{0}", exp.Message);
            }
            finally
            {
                // The key is closed on every path, including the early return and exceptions.
                if (null != rk)
                    rk.Close();
            }
        }

        public static bool IsNonBroadcastNetwork(string ssid)
        {
            RegistryKey rk = null;
            try
            {
                // Unlike Save and Delete, this read runs on every Windows version. Because Save
                // writes only before Vista, on later systems this returns true only when such a
                // key is already present.
                string SID = CurrentUserUtils.GetLoggedOnUserSID();
                string wifiHiddenprofileregpath = string.Format(Consts.CurrentUser_WiFiNBProfilesRegistryPath, SID);
                wifiHiddenprofileregpath = wifiHiddenprofileregpath + @"\" + ssid;
                string value = string.Empty;
                rk = Registry.Users.OpenSubKey(wifiHiddenprofileregpath);
                if (null != rk)
                {
                    object obj = rk.GetValue(NonBroadcast);
                    if (null != obj)
                    {
                        value = obj.ToString();
                    }
                }

                // Compares ignoring case with true.ToString(), which is "True", so the stored
                // "true" matches. A missing key or value leaves the empty string and gives false.
                if (0 == string.Compare(value, true.ToString(), true))
                {
                    return true;
                }
            }
            catch (Exception exp)
            {
                _log.Error("{0}", exp.Message);
            }
            finally
            {
                // The finally block still runs after the return inside the try, so the key is
                // closed.
                if (null != rk)
                    rk.Close();
            }

            return false;
        }

        public static void DeleteNonBroadcastNetwork(string ssid)
        {
            try
            {
                if (WinVersion.VistaOrAbove)
                    return;
                string SID = CurrentUserUtils.GetLoggedOnUserSID();
                string wifiHiddenprofileregpath = string.Format(Consts.CurrentUser_WiFiNBProfilesRegistryPath, SID);
                wifiHiddenprofileregpath = wifiHiddenprofileregpath + @"\" + ssid;

                // DeleteSubKey(string) throws when the key is missing or still has subkeys. That
                // exception is caught and only its message is logged, so deleting an unknown SSID
                // simply logs an error.
                Registry.Users.DeleteSubKey(wifiHiddenprofileregpath);
            }
            catch (Exception exp)
            {
                _log.Error("{0}", exp.Message);
            }
        }

        public static EnumKBInstalled IsKB958071Installed()
        {
            // Stays Undefined only when opening the key throws; otherwise the key's presence alone
            // gives Yes or No.
            EnumKBInstalled bRes = EnumKBInstalled.Undefined;
            try
            {
                RegistryKey rkHotFix = Registry.LocalMachine.OpenSubKey(KB958071RegPath);
                if (null != rkHotFix)
                    bRes = EnumKBInstalled.Yes;
                else
                    bRes = EnumKBInstalled.No;
            }
            catch (System.Exception exp)
            {
                _log.Error(exp);
            }

            return bRes;
        }

        /// <summary>
        /// returns true if its CampusConMethod require External Comm
        /// false otherwise
        /// </summary>
        public static bool IsCampusConMethodRequireExtComm(sydeTix.EngineDefinitions.CampusConMethod campusConMethod)
        {
            // campusConMethod and its AuthProtocol must not be null. GTC protocols always need
            // external communication. FAST-TLS needs it only with a certificate in the Local
            // location, and TLS needs it with Local only on Windows 8 or later. Example: TLS with
            // a Local certificate on Windows 7 gives false.
            bool requireExtCommRes = false;

            string protocol = campusConMethod.AuthProtocol.Name;
            if (IsGTCProtocol(protocol))
            {
                requireExtCommRes = true;
            }
            //check for certificate physical location is LocalComputer for FAST-TLS
            else if (protocol == "FAST-TLS" &&
                EnumCertPhysicalLocation.Local.ToString() == campusConMethod.CertPhysicalLocation)
            {
                requireExtCommRes = true;
            }
            else if (protocol == "TLS" && EnumCertPhysicalLocation.Local.ToString() == campusConMethod.CertPhysicalLocation &&
                WinVersion.Win8OrAbove)
            {
                //From windows 8 onwards we require extcomm even if certificate based instead of any user login.
                requireExtCommRes = true;
            }
            return requireExtCommRes;
        }

        public static bool IsGTCProtocol(string protocol)
        {
            bool retCode = false;
            if (!string.IsNullOrEmpty(protocol))
            {
                // An exact, case-sensitive match against three names, so "peap-gtc" or a null or
                // empty protocol gives false.
                if (protocol == "PEAP-GTC" || protocol == "FAST-GTC" || protocol == "TTLS-GTC")
                {
                    retCode = true;
                }
            }
            return retCode;
        }

    }
}
