/*
 * Loads the campus authentication protocol definitions from a read-only XML store and turns them
 * into CampusAuthProtocol objects. GetAuthProtocolElementsList drives the work. It takes each
 * AuthProtocol element as outer XML from GetAuthProtocolList and deserializes it into a
 * CampusAuthProtocolElements through GetEapAuthProtocolElementList. From that it derives a flag
 * set and copies credential sources, auth modes, tunnel identities, PAC settings and certificate
 * locations. The document-wide TrustCAinUserStore value is read separately and stamped onto each
 * result. Each method gets its store afresh through GetXmlStore, so the logger is the only shared
 * state.
 */
using System.Collections.Generic;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using System;
using sydeTix.Constants;

namespace sydeTix.OCRConfigMgr
{
    public class AuthProtocolElementsConfigMgr : IAuthProtocolElements
    {
        /// <summary>
        /// Logger used by all methods for the protocol counts and the per-protocol trace.
        /// </summary>
        private IAppLog _logger = new AppLog("", true);

        /// <summary>
        /// Each call resolves the file path again and asks the helper for a read-only store named
        /// "AuthProtocolsElements". Callers handle a null result by falling back to an empty list
        /// or a false value.
        /// </summary>
        private IXML GetXmlStore()
        {
            string Path = XMLFilesPathHelper.GetAuthProtocolElementsFilePath();
            return XmlStoreHelper.GetCampusNetworkStore("AuthProtocolsElements", Path, sydeTix.DataStoreHelpers.accessType.ReadOnly);
        }

        /// <summary>
        /// Returns the raw outer XML of every /AuthProtocols/AuthProtocol element, one string each.
        /// An empty list comes back when the store is missing or when the helper's out value is not
        /// a List&lt;string&gt;, so callers never get null.
        /// </summary>
        public List<string> GetAuthProtocolList()
        {
            // get auth protocol from XML

            List<string> campusauthlist = new List<string>();

            string xPath = "/AuthProtocols/AuthProtocol";
            IXML fileops = GetXmlStore();
            if (fileops != null)
            {
                object campusauthprotocollist = null;
                fileops.GetItemsAsOuterXml(xPath, out campusauthprotocollist);
                // The out value is typed object; only a List<string> is accepted, and anything
                // else leaves the empty list in place.
                if (campusauthprotocollist != null && campusauthprotocollist is List<string>)
                {
                    campusauthlist = campusauthprotocollist as List<string>;
                }
                // Logged only when the store was obtained, so a missing store produces no count
                // line.
                _logger.Info("{0} no. of campus auth protocol found in XML",campusauthlist.Count);
            }


            return campusauthlist;
        }

        /// <summary>
        /// Deserializes each outer XML string into CampusAuthProtocolElements, keeping document
        /// order. Type is upper-cased, so a type attribute of "peap-tls" is reported as "PEAP-TLS".
        /// </summary>
        private List<CampusAuthProtocolElements> GetEapAuthProtocolElementList()
        {
            List<string> campusauthlist = GetAuthProtocolList();
            List<CampusAuthProtocolElements> campusauthprotocollist = new List<CampusAuthProtocolElements>();
            
            foreach (string campusauthprotocol in campusauthlist)
            {
                CampusAuthProtocolElements element = XmlStoreHelper.DeserializeFromXml<CampusAuthProtocolElements>(campusauthprotocol);
                element.Type = element.Type.ToUpper();
                campusauthprotocollist.Add(element);

            }
            return campusauthprotocollist;
        }

        /// <summary>
        /// Copies one Format onto a CampusTunnelIdentity. The element text becomes IdentityFormat,
        /// the type attribute becomes IdentityType, and the remaining attributes carry over by
        /// name.
        /// </summary>
        private CampusTunnelIdentity ConvertTunnel(Format tunnel)
        {
            return new CampusTunnelIdentity() { IdentityFormat = tunnel.Value, IdentityType = tunnel.type, UnsupportedChars = tunnel.UnsupportedChars, UnsupportedIndependentChars = tunnel.UnsupportedIndependentChars, CredentialSource = tunnel.CredentialSource, AuthMode = tunnel.AuthMode };
        }
        /// <summary>
        /// Builds the public protocol list. For each element it first accumulates an
        /// EnumCampusAuthProtocolFields flag set, then copies the detailed settings behind those
        /// flags. Example: an element with two inner formats, FastReconnect "YES" and no User block
        /// yields InnerTunnelIdentity | FastReconnect, two InnerTunnelIdentities and no
        /// CertPhysicalLocations assignment.
        /// </summary>
        public List<CampusAuthProtocol> GetAuthProtocolElementsList()
        {
            List<CampusAuthProtocol> campusauthprotocollist = new List<CampusAuthProtocol>();

            //now go on each authprotocol and find what all elements it uses
            List<CampusAuthProtocolElements> authprotocolelements = GetEapAuthProtocolElementList();
            // Collects protocol names for the summary log, for example "TLS ; PEAP-TLS ; ".
            string protocolsFound = string.Empty;
            if (authprotocolelements != null)
            {
                foreach (CampusAuthProtocolElements campusprotocolelement in authprotocolelements)
                {
                    EnumCampusAuthProtocolFields field = EnumCampusAuthProtocolFields.None;
                    // Flags are combined by bitwise OR starting from None; a format array that is
                    // absent or empty adds nothing.
                    if (campusprotocolelement.InnerTunnelFormats != null)
                    {
                        if (campusprotocolelement.InnerTunnelFormats.Length > 0)
                        {
                            field = field | EnumCampusAuthProtocolFields.InnerTunnelIdentity;
                        }
                    }
                    if (campusprotocolelement.OuterTunnelFormats != null)
                    {
                        if (campusprotocolelement.OuterTunnelFormats.Length > 0)
                        {
                            field = field | EnumCampusAuthProtocolFields.OuterTunnelIdentity;
                        }
                    }

                    // Server settings are compared after lower-casing, so "Yes", "YES" and "yes"
                    // all set the flag, and any other text leaves it clear.
                    if (!string.IsNullOrEmpty(campusprotocolelement.Certificates.Server.FastReconnect))
                    {
                        if (campusprotocolelement.Certificates.Server.FastReconnect.ToLower() == "yes")
                        {
                            field = field | EnumCampusAuthProtocolFields.FastReconnect;
                        }
                    }
                    if (!string.IsNullOrEmpty(campusprotocolelement.Certificates.Server.ValidateServerCert))
                    {
                        if (campusprotocolelement.Certificates.Server.ValidateServerCert.ToLower() == "yes")
                        {
                            field = field | EnumCampusAuthProtocolFields.ValidateServerCertificate;
                        }
                    }
                    // The User block is optional; its Show value is only examined when the block
                    // exists.
                    if (campusprotocolelement.Certificates.User != null)
                    {
                        if (!string.IsNullOrEmpty(campusprotocolelement.Certificates.User.Show))
                        {
                            if (campusprotocolelement.Certificates.User.Show.ToLower() == "yes")
                            {
                                field = field | EnumCampusAuthProtocolFields.UserCertificate;
                            }
                        }
                    }

                    // UsePAC depends only on the PACConfig element being present, not on its
                    // contents.
                    if (campusprotocolelement.PACConfig != null)
                    {
                        field = field | EnumCampusAuthProtocolFields.UsePAC;
                    }

                    CampusAuthProtocol campusauthprotocol = new CampusAuthProtocol();
                    campusauthprotocol.AuthFields = field;
                    campusauthprotocol.Name = campusprotocolelement.Type;
                    // Starts with an empty list, so InnerTunnelIdentities is non-null even when
                    // the element has no inner formats; the block below replaces it when formats
                    // exist.
                    campusauthprotocol.InnerTunnelIdentities = new List<CampusTunnelIdentity>();
                    if (campusprotocolelement.CredentialSourceList != null)
                    {
                        // Entries that are not CredentialSource objects are skipped, and only the
                        // type attribute of each is kept.
                        foreach (object credentialsource in campusprotocolelement.CredentialSourceList)
                        {
                            if (credentialsource is CredentialSource)
                            {
                                CredentialSource cs = credentialsource as CredentialSource;
                                campusauthprotocol.CredentialSourceList.Add(cs.CredentialType);
                            }
                        }
                    }

                    if (campusprotocolelement.AuthModes != null)
                    {
                        foreach (object authmode in campusprotocolelement.AuthModes)
                        {
                            // Null entries are skipped; each remaining mode is stored in its
                            // string form.
                            if (authmode != null)
                            {
                                campusauthprotocol.AuthenticationModes.Add(authmode.ToString());
                            }
                        }
                    }

                    if (campusprotocolelement.InnerTunnelFormats != null && campusprotocolelement.InnerTunnelFormats.Length > 0)
                    {
                        campusauthprotocol.InnerTunnelIdentities = new List<CampusTunnelIdentity>();
                         foreach (Format format in campusprotocolelement.InnerTunnelFormats)
                        {
                            campusauthprotocol.InnerTunnelIdentities.Add(ConvertTunnel(format)); ;
                        }
                    }

                    // Unlike the inner list, OuterTunnelIdentities is assigned only when outer
                    // formats exist.
                    if (campusprotocolelement.OuterTunnelFormats != null && campusprotocolelement.OuterTunnelFormats.Length > 0)
                    {
                        campusauthprotocol.OuterTunnelIdentities = new List<CampusTunnelIdentity>();
                        foreach (Format format in campusprotocolelement.OuterTunnelFormats)
                        {
                            campusauthprotocol.OuterTunnelIdentities.Add(ConvertTunnel(format));
                        }
                    }

                    if (campusprotocolelement.PACConfig != null)
                    {
                        campusauthprotocol.PACConfig = new sydeTix.EngineDefinitions.PACConfig();
                        // Auto provisioning types are copied as strings; an entry that is not a
                        // string is added as null by the as cast.
                        foreach (object pacmode in campusprotocolelement.PACConfig.ProvisionModes.AutoMode.Types)
                        {
                            campusauthprotocol.PACConfig.ProvisionModes.AutoMode.Types.Add(pacmode as string);
                        }
                        // Only the presence of a Manual element is carried over, as an empty
                        // PACManualMode.
                        if (campusprotocolelement.PACConfig.ProvisionModes.ManualMode != null)
                        {
                            campusauthprotocol.PACConfig.ProvisionModes.ManualMode = new PACManualMode();
                        }
                    }

                    // CertPhysicalLocations is assigned only when a User block exists; otherwise
                    // this method leaves it untouched.
                    if (campusprotocolelement.Certificates.User != null)
                    {
                        campusauthprotocol.CertPhysicalLocations = new List<string>();
                        foreach (object location in campusprotocolelement.Certificates.User.PhysicalLocations)
                        {
                            campusauthprotocol.CertPhysicalLocations.Add(location as string);
                        }
                    }

                    // The same document-level value is read for every protocol, fetching the store
                    // again on each iteration.
                    campusauthprotocol.TrustCAinUserStore = GetTrustCAinUserStore();

                    campusauthprotocollist.Add(campusauthprotocol);
                    protocolsFound += campusauthprotocol.Name + " ; ";
                    _logger.Verbose("Adding protocol {0}", campusauthprotocol.Name);
                }
            }

            // Also logged when nothing was found, giving count=0 and an empty protocol string.
            _logger.Info("campus auth protocols count={0} Protocols={1}.", campusauthprotocollist.Count , protocolsFound);
            return campusauthprotocollist;
        }

        /// <summary>
        /// Reads the single /AuthProtocols/TrustCAinUserStore value. Only "yes" in any letter case
        /// yields true. "no", any other text, a missing element, a non-string value or a missing
        /// store all yield false.
        /// </summary>
        private bool GetTrustCAinUserStore()
        {
            bool bTrustCAinUserStore = false;

            string xpath = "/AuthProtocols/TrustCAinUserStore";
            IXML fileops = GetXmlStore();
            if (fileops != null)
            {
                object trustCAinUserStore = null;
                fileops.GetItem(xpath, out trustCAinUserStore);
                string trustCAinUserStoreStr = trustCAinUserStore as string;
                if( !string.IsNullOrEmpty( trustCAinUserStoreStr))
                {
                    if (trustCAinUserStoreStr.ToLower().Equals("yes", StringComparison.OrdinalIgnoreCase))
                    {
                        bTrustCAinUserStore = true;
                    }
                    else if (trustCAinUserStoreStr.ToLower().Equals("no", StringComparison.OrdinalIgnoreCase))
                    {
                        bTrustCAinUserStore = false;
                    }
                 }
            }

            return bTrustCAinUserStore;
        }
    }
}
