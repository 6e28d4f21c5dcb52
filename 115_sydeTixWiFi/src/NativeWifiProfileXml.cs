/*
 * Builds Windows Native Wifi profile XML for one wireless network, either by assembling it in
 * ToXml from the properties or by reading and reserializing an XML file stored beside the
 * assembly. Each constructor copies SSID, key, key index, broadcast flag, network mode and
 * security mode from a WiFiNetwork, a WiFiNetwork plus UserInfo, or a NetworkProfile. ToXml then
 * reads those properties to emit the SSID section, the connection type and mode, and a security
 * block chosen by SecurityMode. The SecurityKey and KeyIndex setters normalize their input, so
 * ToXml never sees a null key or an index below 1.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Security;
using System.Reflection;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.NetworkStructs;

using sydeTix.EngineDefinitions;

namespace sydeTix.WiFi
{
    /// <summary>
    /// Holds one network's settings and renders them as a WLAN profile string; the properties can
    /// also be set directly after the parameterless constructor.
    /// </summary>
    public class NativeWifiProfileXml
    {
        public NativeWifiProfileXml()
        {

        }

        /// <summary>
        /// AutoConnect and NonBroadcast keep their default false here; the security mode goes from
        /// SecurityType to a mode string and then to the enum.
        /// </summary>
        public NativeWifiProfileXml(WiFiNetwork network)
        {
            SSID = network.NetworkName;
            string mode = WifiUtils.getSecurityMode(network.SecurityType);
            SecurityMode = WifiUtils.GetSecurityModeFromString(mode);
            SecurityKey = network.PresharedKey;
            NetworkMode = network.NetworkMode;
        }

        /// <summary>
        /// When userInfo is null, the key stays empty and KeyIndex stays 1, so a keyed mode renders
        /// an empty keyMaterial element.
        /// </summary>
        public NativeWifiProfileXml(WiFiNetwork network, UserInfo userInfo)
        {
            SSID = network.NetworkName;
            string mode = WifiUtils.getSecurityMode(network.SecurityType);
            SecurityMode = WifiUtils.GetSecurityModeFromString(mode);
            if (userInfo != null)
            {
                SecurityKey = userInfo.KeyInfo.Key;
                KeyIndex = userInfo.KeyInfo.KeyIndex;
            }

            // For an Independent network NonBroadcast is left at its default false rather than
            // taken from BroadCast.
            if (network.NetworkMode != EnumNetworkMode.Independent) //adhoc can't be non broadcast
                NonBroadcast =! network.BroadCast;
            NetworkMode = network.NetworkMode;
        }

        /// <summary>
        /// An ad hoc profile forces Independent mode and resets NonBroadcast to false, overriding
        /// the value copied two steps earlier.
        /// </summary>
        public NativeWifiProfileXml(NetworkProfile profile)
        {
            SSID = profile.SSID;
            SecurityKey = profile.NetworkKey;
            KeyIndex = profile.KeyIndex;
            AutoConnect = profile.AutoConnect;
            NonBroadcast = profile.NonBroadcast;
            SecurityMode = WifiUtils.GetSecurityModeFromString(profile.SecurityType, profile.EncryptionType);
            if (profile.AdhocNetwork)
            {
                NetworkMode = EnumNetworkMode.Independent;
                NonBroadcast = false;
            }
            else
            {
                NetworkMode = EnumNetworkMode.Infrastructure;
            }
        }

        /// <summary>
        /// Builds the path by appending a backslash and the file name to the directory taken from
        /// the assembly's CodeBase, then reserializes that file.
        /// </summary>
        public string GetConnectionProfile()
        {
            var thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            var asmLocation = System.IO.Path.GetDirectoryName(thisExe.GetName().CodeBase);
            var peapFilePath = asmLocation + @"\peapmschap.xml";
            return GetProfileXMLfromFile(peapFilePath);
        }

        /// <summary>
        /// Loads the file with no XmlResolver, so external resources it references are not fetched.
        /// An XmlException is logged and the possibly empty document is still written out; other
        /// load exceptions are not caught and reach the caller.
        /// </summary>
        public string GetProfileXMLfromFile(string xmlprofileFilePath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(xmlprofileFilePath);
            }
            catch (XmlException ex)
            {
                _log.Error(ex);
            }

            string xmlString = null;
            using (var stringWriter = new StringWriter())
            {
                using (var xmlTextWriter = new XmlTextWriter(stringWriter))
                {
                    // The document is written to a StringWriter and flushed before ToString, so
                    // the returned string holds the full serialized XML.
                    xmlDoc.WriteTo(xmlTextWriter);
                    xmlTextWriter.Flush();
                    xmlString = stringWriter.ToString();
                }
            }
            return xmlString;

        }


        /// <summary>
        /// Same as GetConnectionProfile but joins the directory and file name with Path.Combine.
        /// </summary>
        public string GetUserDataXml()
        {
            var thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            var asmLocation = System.IO.Path.GetDirectoryName(thisExe.GetName().CodeBase);
            var userdataFilePath = System.IO.Path.Combine(asmLocation, @"UserDataMschapv2.xml");
            return GetProfileXMLfromFile(userdataFilePath);
        }

        /// <summary>
        /// Assembles the profile by string concatenation in schema order: name, SSIDConfig,
        /// connectionType, connectionMode, then the MSM security block.
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder(@"<?xml version=""1.0"" encoding=""US-ASCII""?><WLANProfile xmlns=""http://www.microsoft.com/networking/WLAN/profile/v1"">");
            // The SSID goes into the name element inside CDATA unescaped, while the SSID element
            // carries both the hex form and an XML-escaped copy.
            sb.AppendFormat("<name><![CDATA[{0}]]></name>", SSID);
            sb.AppendFormat(@"<SSIDConfig> <SSID> <hex>{0}</hex><name>{1}</name> </SSID> <nonBroadcast>{2}</nonBroadcast> </SSIDConfig>", this.Hex, SecurityElement.Escape(SSID), this.NonBroadcast ? "true" : "false");
            if (NetworkMode == EnumNetworkMode.Independent)
            {
                sb.Append("<connectionType>IBSS</connectionType>");
            }
            else
            {
                sb.Append("<connectionType>ESS</connectionType>");
            }
            if (AutoConnect)
            {
                sb.Append(" <connectionMode>auto</connectionMode>");
            }
            else
            {
                sb.Append(" <connectionMode>manual</connectionMode>");
            }

            // This three-placeholder template is used only by the WPA, WPA2 and default cases; the
            // keyed cases replace it with templates that add a sharedKey element.
            string authinfo = "<MSM> <security> <authEncryption> <authentication>{0}</authentication> <encryption>{1}</encryption> <useOneX>{2}</useOneX> </authEncryption> </security> </MSM>";
            string protectedkey = "false";

            // A key longer than 64 characters is marked protected only when the version check
            // passes; shorter keys are always written with protected set to false.
            if (galroLor.WinVersion.VistaOrAbove && SecurityKey!=null && SecurityKey.Length > 64)
            {
                protectedkey = "true";
            }
            switch (SecurityMode)
            {
                
                // WEP cases write keyType networkKey plus keyIndex; the stored index is 1-based
                // but written 0-based, so KeyIndex 1 becomes 0 and KeyIndex 4 becomes 3.
                case SecurityModeEnum.SEC_WEP_OPEN:
                    authinfo = "<MSM> <security> <authEncryption> <authentication>{0}</authentication> <encryption>{1}</encryption> <useOneX>{2}</useOneX> </authEncryption><sharedKey><keyType>networkKey</keyType><protected>{3}</protected><keyMaterial>{4}</keyMaterial></sharedKey><keyIndex>{5}</keyIndex></security> </MSM>";
                    sb.AppendFormat(authinfo, "open", "WEP", "false", protectedkey, SecurityElement.Escape(SecurityKey), KeyIndex - 1);
                    break;
                    
                case SecurityModeEnum.SEC_WEP_SHARED:
                    authinfo = "<MSM> <security> <authEncryption> <authentication>{0}</authentication> <encryption>{1}</encryption> <useOneX>{2}</useOneX> </authEncryption><sharedKey><keyType>networkKey</keyType><protected>{3}</protected><keyMaterial>{4}</keyMaterial></sharedKey><keyIndex>{5}</keyIndex></security> </MSM>";
                    sb.AppendFormat(authinfo, "shared", "WEP", "false", protectedkey, SecurityElement.Escape(SecurityKey), KeyIndex - 1);
                    break;


                // PSK cases write keyType passPhrase with no keyIndex; the plain variants emit
                // WPAPSK, and the 11i variants emit WPA2PSK.
                case SecurityModeEnum.SEC_PSK_TKIP:
                    authinfo = "<MSM> <security> <authEncryption> <authentication>{0}</authentication> <encryption>{1}</encryption> <useOneX>{2}</useOneX> </authEncryption><sharedKey><keyType>passPhrase</keyType><protected>{3}</protected><keyMaterial>{4}</keyMaterial></sharedKey> </security> </MSM>";
                    sb.AppendFormat(authinfo, "WPAPSK", "TKIP", "false", protectedkey, SecurityElement.Escape(SecurityKey));
                    break;
                case SecurityModeEnum.SEC_PSK_AES:
                    authinfo = "<MSM> <security> <authEncryption> <authentication>{0}</authentication> <encryption>{1}</encryption> <useOneX>{2}</useOneX> </authEncryption><sharedKey><keyType>passPhrase</keyType><protected>{3}</protected><keyMaterial>{4}</keyMaterial></sharedKey> </security> </MSM>";
                    sb.AppendFormat(authinfo, "WPAPSK", "AES", "false", protectedkey, SecurityElement.Escape(SecurityKey));
                    break;



                case SecurityModeEnum.SEC_PSK_TKIP_11i:
                    authinfo = "<MSM> <security> <authEncryption> <authentication>{0}</authentication> <encryption>{1}</encryption> <useOneX>{2}</useOneX> </authEncryption><sharedKey><keyType>passPhrase</keyType><protected>{3}</protected><keyMaterial>{4}</keyMaterial></sharedKey> </security> </MSM>";
                    sb.AppendFormat(authinfo, "WPA2PSK", "TKIP", "false", protectedkey, SecurityElement.Escape(SecurityKey));
                    break;

                case SecurityModeEnum.SEC_PSK_AES_11i:
                    authinfo = "<MSM> <security> <authEncryption> <authentication>{0}</authentication> <encryption>{1}</encryption> <useOneX>{2}</useOneX> </authEncryption><sharedKey><keyType>passPhrase</keyType><protected>{3}</protected><keyMaterial>{4}</keyMaterial></sharedKey> </security> </MSM>";
                    sb.AppendFormat(authinfo, "WPA2PSK", "AES", "false", protectedkey, SecurityElement.Escape(SecurityKey));
                    break;

                // WPA and WPA2 without PSK write encryption none, useOneX false and no sharedKey
                // element.
                case SecurityModeEnum.SEC_WPA2:
                    sb.AppendFormat(authinfo, "WPA2", "none", "false");
                    break;

                case SecurityModeEnum.SEC_WPA:
                    sb.AppendFormat(authinfo, "WPA", "none", "false");
                    break;

                // Any unlisted mode falls back to open authentication with no encryption.
                default:
                    sb.AppendFormat(authinfo, "open", "none", "false");
                    break;
            }

            sb.Append("</WLANProfile>");
            return sb.ToString();
        }

        /// <summary>
        /// Used only by GetProfileXMLfromFile to record load failures.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("`telleNix: ", true);

        // PUBLIC MEMBERS
        public string SSID { get; set; }

        /// <summary>
        /// Recomputed from SSID on every read, so it always matches the current SSID.
        /// </summary>
        public string Hex
        {
            get
            {
                return ConvertToHex(SSID);
            }
        }

        public bool NonBroadcast { get; set; }

        public bool AutoConnect { get; set; }

        public EnumNetworkMode NetworkMode { get; set; }

        public SecurityModeEnum SecurityMode { get; set; }

        /// <summary>
        /// A null assignment is stored as an empty string, so readers never get null.
        /// </summary>
        public string SecurityKey
        {
            get { return _securityKey; }
            set { _securityKey = value ?? string.Empty; }
        }

        /// <summary>
        /// Assignments below 1, such as 0 or -2, are stored as 1; the getter also clamps, so the
        /// value read is always at least 1.
        /// </summary>
        public int KeyIndex
        {
            get { return (_keyIndex < 1) ? 1 : _keyIndex; }
            set {
                if (value < 1)
                    _keyIndex = 1;
                else
                    _keyIndex = value;
            }
        }

        // PRIVATE MEMBERS

        private string _securityKey = string.Empty;
        /// <summary>
        /// Starts at 1 so WEP output defaults to keyIndex 0 when no index is given.
        /// </summary>
        private int _keyIndex = 1;

        // PRIVATE HELPER FUNCTIONS

        private string ConvertToHex(string input)
        {
            // Bytes come from the system default encoding, so the hex of a non-ASCII SSID depends
            // on that encoding.
            byte[] encodingBytes = Encoding.Default.GetBytes(input);
            var returnHex = string.Empty;
            foreach (var b in encodingBytes)
            {
                // Each byte becomes two uppercase hex digits; for example "AB" gives bytes 0x41
                // and 0x42, producing "4142".
                returnHex += String.Format("{0:X2}", b);
            }

            return returnHex.ToUpper();
        }
    }
}
