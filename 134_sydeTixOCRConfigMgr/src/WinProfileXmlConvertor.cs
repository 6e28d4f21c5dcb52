using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;

namespace sydeTix.OCRConfigMgr
{
    /// <summary>
    /// Reads a Windows WLAN profile that authenticates with 802.1X (PEAP or TLS from the Microsoft
    /// EAP methods) into a campus network and its connection method, named after the profile.
    /// </summary>
    internal class WinProfileXmlConvertor
    {
        private static readonly WinProfileXmlConvertor _instance = new WinProfileXmlConvertor();
        private readonly IAppLog _log = new AppLog("`OCRConfigMgr: ", true);

        private WinProfileXmlConvertor()
        {
        }

        public static WinProfileXmlConvertor Instance
        {
            get { return _instance; }
        }

        public EnumErrorCode GetCampusNetworkFromXml(string profileXml, ref CampusNetworkProfile campusNetwork)
        {
            XmlDocument doc = Load(profileXml);
            if (null == doc || null == Text(doc, "OneX"))
            {
                return EnumErrorCode.ERROR_BAD_CAMPUS_PROFILE;
            }
            if (null == campusNetwork)
            {
                campusNetwork = new CampusNetworkProfile();
            }
            campusNetwork.ProfileName = Text(doc, "WLANProfile/*[local-name()='name']");
            campusNetwork.SSID = Text(doc, "SSIDConfig/*[local-name()='SSID']/*[local-name()='name']");
            campusNetwork.SecurityType = Text(doc, "authEncryption/*[local-name()='authentication']");
            campusNetwork.EncryptionType = Text(doc, "authEncryption/*[local-name()='encryption']");
            campusNetwork.NonBroadcast = Consts.True == Text(doc, "SSIDConfig/*[local-name()='nonBroadcast']");
            campusNetwork.AutoConnect = "manual" != Text(doc, "connectionMode");
            campusNetwork.ConnectionMethod = campusNetwork.ProfileName;
            campusNetwork.IsConvertibleProfile = true;
            return EnumErrorCode.ERROR_SUCCESS;
        }

        public EnumErrorCode GetConnectionMethodFromXml(string profileXml, out CampusConMethod connectionMethod)
        {
            connectionMethod = null;
            XmlDocument doc = Load(profileXml);
            if (null == doc)
            {
                return EnumErrorCode.ERROR_BAD_CAMPUS_PROFILE;
            }
            string eapType = Text(doc, "EapMethod/*[local-name()='Type']");
            string innerType = Text(doc, "EapType/*[local-name()='Eap']/*[local-name()='Type']");
            string protocol;
            if (((int)EnumCampusEapType.PEAP).ToString() == eapType)
            {
                protocol = (((int)EnumCampusEapType.TLS).ToString() == innerType) ? "PEAP-TLS" : "PEAP-MSCHAPV2";
            }
            else if (((int)EnumCampusEapType.TLS).ToString() == eapType)
            {
                protocol = "TLS";
            }
            else
            {
                _log.Info("EAP type {0} cannot be converted", eapType);
                return EnumErrorCode.ERROR_BAD_CAMPUS_PROFILE;
            }

            CampusConMethod method = new CampusConMethod();
            method.Name = Text(doc, "WLANProfile/*[local-name()='name']");
            method.AuthProtocol.Name = protocol;
            method.AuthenticationMode = (Consts.wlan_Machine_AuthMode == Text(doc, "OneX/*[local-name()='authMode']"))
                ? Consts.engine_Machine_AuthMode : Consts.engine_User_AuthMode;
            if ("PEAP-MSCHAPV2" == protocol)
            {
                method.CredentialSource = (Consts.True == Text(doc, "UseWinLogonCredentials")) ? Consts.IdentityTypeWindowsLogon : Consts.IdentityTypeAccount;
            }
            else
            {
                method.CredentialSource = Consts.IdentityTypeCertificate;
            }
            method.ValidateServerCertificate = Consts.False != Text(doc, "PerformServerValidation");
            method.FastReconnect = Consts.True == Text(doc, "FastReconnect");
            string serverNames = Text(doc, "ServerNames");
            method.ValidateServerNames = !string.IsNullOrEmpty(serverNames);
            if (method.ValidateServerNames)
            {
                method.ServerNames = serverNames + ";";
            }
            foreach (XmlNode thumbprint in doc.SelectNodes("//*[local-name()='TrustedRootCA']"))
            {
                method.TrustedCAList.Add(CAName(thumbprint.InnerText.Replace(" ", string.Empty)));
            }
            method.TrustAnyCA = method.ValidateServerCertificate && 0 == method.TrustedCAList.Count;
            connectionMethod = method;
            return EnumErrorCode.ERROR_SUCCESS;
        }

        /// <summary>
        /// The name of the trusted root certificate with the thumbprint; the thumbprint when it is
        /// not in the store.
        /// </summary>
        private static string CAName(string thumbprint)
        {
            foreach (StoreLocation location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                X509Store store = new X509Store(StoreName.Root, location);
                try
                {
                    store.Open(OpenFlags.ReadOnly);
                    X509Certificate2 cert = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Cast<X509Certificate2>().FirstOrDefault();
                    if (null != cert)
                    {
                        return cert.GetNameInfo(X509NameType.SimpleName, false);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    store.Close();
                }
            }
            return thumbprint;
        }

        private XmlDocument Load(string profileXml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(profileXml);
                return doc;
            }
            catch (XmlException ex)
            {
                _log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// The trimmed text of the first element at the path (local names, searched anywhere),
        /// null when there is none.
        /// </summary>
        private static string Text(XmlDocument doc, string path)
        {
            XmlNode node = doc.SelectSingleNode("//*[local-name()='" + path.Split('/')[0] + "']" + path.Substring(path.Split('/')[0].Length));
            return (null == node) ? null : node.InnerText.Trim();
        }
    }
}
