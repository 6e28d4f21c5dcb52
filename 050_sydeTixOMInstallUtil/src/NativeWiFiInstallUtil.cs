/*
 * Removes wireless network profiles whose 802.1X EAP configuration carries a particular author ID.
 * Uninstall wraps DeleteProfiles so that no exception escapes it, and any failure is returned as
 * false. DeleteProfiles opens a WLAN client, walks every interface and its profiles, and passes
 * each profile name to IsOMProtocolProfile. That method fetches the profile XML from the same
 * interface and checks it with XPath queries. A profile is deleted only when the check returns
 * true, and a failed delete is logged without stopping the loop.
 */
using System;
using System.Security.Cryptography;
using NativeWifi;
using System.Xml;
using System.Xml.XPath;
using sydeTix.Logger;

namespace sydeTix.OMInstallUtil
{
    class NativeWiFiInstallUtil
    {
        private const string LOG_TAG = "`NativeWiFiInstallUtil:";
        private IAppLog _log;
        private WlanClient _wlanClient;

        public NativeWiFiInstallUtil()
        {
            _log = new AppLog(LOG_TAG);
        }

        /// <summary>
        /// Returns true only when DeleteProfiles walked every interface; an unsupported WLAN
        /// service, having no interfaces, or any exception all give false.
        /// </summary>
        public bool Uninstall()
        {
            bool ret = false;
            try
            {
                ret = DeleteProfiles();
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return ret;
        }

        /** 
         * Deletes the WLAN profiles on all interfaces that use OM protocols
         */
        private bool DeleteProfiles()
        {
            // Stays false when the client is unsupported or there are no interfaces, so with zero
            // adapters the result is false even though nothing was removed.
            bool isSuccess = false;
            _wlanClient = new WlanClient(false);
            if (_wlanClient.IsSupported == false)
            {
                return false;
            }

            // Locking on this instance stops two DeleteProfiles calls on the same object from
            // walking and deleting profiles at the same time.
            lock (this)
            {
                if (_wlanClient.Interfaces.GetLength(0) > 0)
                {
                    try
                    {
                        foreach (WlanClient.WlanInterface wlanClientInterface in _wlanClient.Interfaces)
                        {
                            _log.Info("Interface Guid={0}", wlanClientInterface.InterfaceGuid);
                            var wlanClientProfiles = wlanClientInterface.GetProfiles();
                            if (wlanClientProfiles != null)
                            {
                                foreach (Wlan.WlanProfileInfo wlanProfileInfo in wlanClientProfiles)
                                {
                                    _log.Info("ProfileName={0}", wlanProfileInfo.profileName);
                                    if (IsOMProtocolProfile(wlanClientInterface, wlanProfileInfo.profileName))
                                    {
                                        _log.Info("Delete Profile");
                                        // This try covers a single profile, so one failed delete
                                        // is logged and the loop moves on; isSuccess can still end
                                        // up true.
                                        try
                                        {
                                            wlanClientInterface.DeleteProfile(wlanProfileInfo.profileName);
                                        }
                                        catch (Exception e)
                                        {
                                            _log.Error("Failed to delete profile with name = {0}. Exception:{1}", wlanProfileInfo.profileName,
                                                e.Message);
                                        }
                                    }
                                    else
                                    {
                                        _log.Info("Not a profile that has OM protocols");
                                    }

                                }
                            }
                        }
                        isSuccess = true;
                    }
                    catch(Exception e)
                    {
                        _log.Info("Failed to Delete Profiles: {0} {1}", e.Message, e.StackTrace);
                        isSuccess = false;
                    }
                }
            }

            return isSuccess;
        }

        private bool IsOMProtocolProfile(WlanClient.WlanInterface Interface, string profileName)
        {
            bool isOMProtocol = false;

            try
            {
                string networkProfileXml = string.Empty;
                _wlanClient = new WlanClient(false);
                Wlan.WlanProfileFlags wlanProfilesFlags;
                networkProfileXml = Interface.GetProfileXml(profileName, out wlanProfilesFlags);

                //load xml here
                XmlDocument doc = new XmlDocument();
                // With a null XmlResolver, LoadXml does not resolve external entities or DTD
                // references in the profile text.
                doc.XmlResolver = null;
                doc.LoadXml(networkProfileXml);
                // These prefixes are local aliases used only by the XPath queries below. The URIs
                // must match the profile's namespaces exactly, or no node is found.
                XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("wlan_ns", "http://www.microsoft.com/networking/WLAN/profile/v1");
                ns.AddNamespace("onex", "http://www.microsoft.com/networking/OneX/v1");
                ns.AddNamespace("eapHost", "http://www.microsoft.com/provisioning/EapHostConfig");
                ns.AddNamespace("common", "http://www.microsoft.com/provisioning/EapCommon");

                //check for use1X node
                XmlNode node = doc.SelectSingleNode("//wlan_ns:authEncryption/wlan_ns:useOneX", ns);
                // The lowercase comparison accepts "true" in any letter case. A missing node or
                // any other text means the profile is treated as not 802.1X.
                if (node != null && node.InnerText.ToLower().CompareTo("true") == 0) 
                {
                    XmlNode authorIdNode = doc.SelectSingleNode("//onex:OneX/onex:EAPConfig/eapHost:EapHostConfig/eapHost:EapMethod/common:AuthorId", ns);
                    if (authorIdNode != null)
                    {
                        // InnerXml is trimmed so whitespace inside the element does not defeat the
                        // exact string match below.
                        string pAuthorId = authorIdNode.InnerXml.Trim();
                        _log.Verbose("Network profile AutherId={0}", pAuthorId);

                        // Only this exact literal counts as a match; a value padded with leading
                        // zeros would not.
                        if (pAuthorId == "2526")
                        {
                            isOMProtocol = true;
                            _log.Info("Profile Matches with AutherId={0}", pAuthorId);
                        }
                        else
                        {
                            _log.Info("Profile does not Match with AutherId={0}", pAuthorId);
                        }
                    }                    
                    else
                    {
                        _log.Info("AutherID node is null,not a valid 8021x profile xml");
                    }
                }
                else
                {
                    _log.Info("Not a 8021x profile xml");
                }

            }
            catch (Exception e)
            {
                // Any load or lookup error is logged and the method returns false, so the profile
                // is left in place rather than deleted.
                _log.Error(e);
            }
          
            return isOMProtocol;
        }
    }
}
