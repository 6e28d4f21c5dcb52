/*
 * Converts network data in both directions between the connectivity-layer types and the model
 * types: networks, wireless and campus profiles, campus connection methods, authentication
 * protocols, tunnel identities, PAC settings, certificate info, and usage alerts and meters. Most
 * overloads return null for a null input and otherwise copy fields one to one, delegating nested
 * objects to the matching overload. Exceptions to that rule are the list converters and the
 * shared-connection converters, which may return an empty list or a default object instead.
 * Profile conversion dispatches on the runtime subtype, so campus profiles add their own fields
 * and then reuse the private base-profile copy. The security-mode string is composed from an
 * encryption type and a security type joined by DELIMITER, and split back apart on the reverse
 * path. The only shared state is the static logger, used when that split fails.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;

using ClientDefinitions = sydeTix.ClientDefinitions;
using Connectivity = sydeTix.ClientDefinitions;
using Model = iMobility.Model;

using sydeTix.Constants;

namespace iMobility.Brokers
{
    /// <summary>
    /// Provides means to abstract the network related interface definitions between the different interface layers.
    /// </summary>
    public class NetworkBroker
    {
        /// <summary>
        /// Display labels returned by GetNetworkType, one for each handled EnumMediaType value.
        /// </summary>
        public const string MODEM = "Modem";
        public const string ETHERNET = "Ethernet";
        public const string MOBILE = "3G";
        public const string WIFI = "Wi-Fi";
        public const string WIMAX = "WiMax";
        public const string DSL = "PPPoE";

        /// <summary>
        /// Connectivity network to model network. A null source gives null; otherwise every listed
        /// field is copied unchanged, except that NetworkIcon becomes CustomLogoPath and the
        /// annotation list is flattened into one string.
        /// </summary>
        public Model.Network Convert(Connectivity.CNetwork src)
        {
            Model.Network dst = null;

            if (src != null)
            {
                dst = new Model.Network(src.UniqueNetworkId);
                dst.Account = src.Account;
                dst.AllowAutoConnect = src.AllowAutoConnect;
                dst.Allowed2Connect = src.Allowed2Connect;
                dst.Allowed2ConnectWithoutLogin = src.Allowed2ConnectWithoutLogin;
                dst.Allowed2Disconnect = src.Allowed2Disconnect;
                dst.Allowed2SwitchConnection = src.Allowed2SwitchConnection;
                dst.AuthMethod = src.AuthMethod;
                dst.BearerType = src.BearerType;
                dst.ConnectionQuality = src.ConnectionQuality;
                dst.ConnectionState = src.ConnectionState;
                dst.DisplayName = src.DisplayName;
                dst.IsHidden = src.IsHidden;
                dst.DownloadDataRate = src.DownloadDataRate;
                dst.EcIO = src.EcIO;
                dst.EnableNetwork = src.EnableNetwork;
                dst.FriendlyNetworkType = src.FriendlyNetworkType;
                dst.Is8021x = src.Is8021x;
                dst.IsRestrictedNetwork = src.IsRestrictedNetwork;
                dst.NetworkMode = src.NetworkMode;
                dst.NetworkNumber = src.NetworkNumber;
                dst.NetworkProvider = src.NetworkProvider;
                dst.OCN = src.OCN;
                dst.RoamingStatus = src.RoamingStatus;
                dst.RSCP = src.RSCP;
                dst.RSSI = src.RSSI;
                dst.RSRP = src.RSRP;
                dst.RSRQ = src.RSRQ;
                dst.SecurityType = src.SecurityType;
                dst.ShareConnectionState = src.ShareConnectionState;
                dst.SignalStrength = src.SignalStrength;
                dst.SignalStrengthBars = src.SignalStrengthBars;
                dst.UploadDataRate = src.UploadDataRate;
                dst.UserMessage = src.UserMessage;
                dst.VenueDescription = src.VenueDescription;
                dst.VenueId = src.VenueId;
                dst.VenueType = src.VenueType;
                dst.CustomLogoPath = src.NetworkIcon;
                // Only TEXT annotations are kept, joined in list order with no separator. For
                // example, TEXT "A", a non-text item, then TEXT "B" give "AB". A null list gives
                // null, while an empty list or one with no TEXT items gives an empty string.
                dst.CustomAnnotation = (null == src.AnnotationItemList) ? null :
                    string.Concat((from o in src.AnnotationItemList where o.Type == EnumAnnotationType.TEXT select o.Value).ToArray());
            }

            return dst;
        }

        /// <summary>
        /// Model network back to connectivity network, with the same field mapping as the opposite
        /// overload. CustomAnnotation is not copied in this direction, so no annotation data
        /// reaches the connectivity object.
        /// </summary>
        public Connectivity.CNetwork Convert(Model.Network src)
        {
            Connectivity.CNetwork dst = null;

            if (null != src)
            {
                dst = new Connectivity.CNetwork(src.UniqueNetworkId);
                dst.Account = src.Account;
                dst.AllowAutoConnect = src.AllowAutoConnect;
                dst.Allowed2Connect = src.Allowed2Connect;
                dst.Allowed2ConnectWithoutLogin = src.Allowed2ConnectWithoutLogin;
                dst.Allowed2Disconnect = src.Allowed2Disconnect;
                dst.Allowed2SwitchConnection = src.Allowed2SwitchConnection;
                dst.AuthMethod = src.AuthMethod;
                dst.BearerType = src.BearerType;
                dst.ConnectionQuality = src.ConnectionQuality;
                dst.ConnectionState = src.ConnectionState;
                dst.DisplayName = src.DisplayName;
                dst.IsHidden = src.IsHidden;
                dst.DownloadDataRate = src.DownloadDataRate;
                dst.EcIO = src.EcIO;
                dst.EnableNetwork = src.EnableNetwork;
                dst.FriendlyNetworkType = src.FriendlyNetworkType;
                dst.Is8021x = src.Is8021x;
                dst.IsRestrictedNetwork = src.IsRestrictedNetwork;
                dst.NetworkMode = src.NetworkMode;
                dst.NetworkNumber = src.NetworkNumber;
                dst.NetworkProvider = src.NetworkProvider;
                dst.OCN = src.OCN;
                dst.RoamingStatus = src.RoamingStatus;
                dst.RSCP = src.RSCP;
                dst.RSSI = src.RSSI;
                dst.RSRP = src.RSRP;
                dst.RSRQ = src.RSRQ;
                dst.SecurityType = src.SecurityType;
                dst.ShareConnectionState = src.ShareConnectionState;
                dst.SignalStrength = src.SignalStrength;
                dst.SignalStrengthBars = src.SignalStrengthBars;
                dst.UploadDataRate = src.UploadDataRate;
                dst.UserMessage = src.UserMessage;
                dst.VenueDescription = src.VenueDescription;
                dst.VenueId = src.VenueId;
                dst.VenueType = src.VenueType;
                dst.NetworkIcon = src.CustomLogoPath;
            }

            return dst;
        }

        /// <summary>
        /// The campus subtype is tested first because a CCampusNetworkProfile is also a
        /// CNetworkProfile. Without that order the base branch would take it and drop the campus
        /// fields. A null source fails the `is` test and the null check, so null is returned.
        /// </summary>
        public Model.NetworkProfile Convert(Connectivity.CNetworkProfile src)
        {
            Model.NetworkProfile dst = null;

            if (src is Connectivity.CCampusNetworkProfile)
                dst = Convert((Connectivity.CCampusNetworkProfile)src);
            else if (null != src)
            {
                dst = new Model.NetworkProfile();
                Convert(src, dst);
            }

            return dst;
        }

        /// <summary>
        /// Mirror of the overload above: model campus profiles go to the campus converter, other
        /// non-null profiles get only the base fields, and null stays null.
        /// </summary>
        public Connectivity.CNetworkProfile Convert(Model.NetworkProfile src)
        {
            Connectivity.CNetworkProfile dst = null;

            if (src is Model.CampusNetworkProfile)
                dst = Convert((Model.CampusNetworkProfile)src);
            else if (null != src)
            {
                dst = new Connectivity.CNetworkProfile();
                Convert(src, dst);
            }

            return dst;
        }

        /// <summary>
        /// A new profile is returned even for a null source; it then carries only the defaults of a
        /// fresh NetworkProfile. For a real source it is marked ad hoc and given the fixed mode
        /// "WPA2PSK-AES". GetEncryptionType and GetSecurityType would split that mode into "AES"
        /// and "WPA2PSK".
        /// </summary>
        public Model.NetworkProfile Convert(Connectivity.CSharedConnectionNetworkProfile src)
        {
            Model.NetworkProfile dst = new Model.NetworkProfile();
            if (null != src)
            {
                dst.AdhocNetwork = true;
                dst.SSID = src.SSID;
                dst.NetworkKey = src.NetworkKey;
                dst.SecurityMode = "WPA2PSK-AES";//Hard code
            }
            return dst;
        }

        /// <summary>
        /// The out parameter is always assigned, even when src is null, so callers receive an
        /// object in every case. SecurityType is set to a fixed numeric value rather than being
        /// derived from SecurityMode.
        /// </summary>
        public void Convert(Model.NetworkProfile src, out Connectivity.CSharedConnectionNetworkProfile dst)
        {
            dst = new sydeTix.ClientDefinitions.CSharedConnectionNetworkProfile();
            if (null != src)
            {
                dst.NetworkKey = src.NetworkKey;
                dst.SecurityType = 512L;
                dst.SSID = src.SSID;
            }
        }

        /// <summary>
        /// Shared base-field copy used by both profile paths. Neither argument is null-checked, so
        /// callers must pass non-null objects. The model Name comes from the SSID when
        /// Util.Utils.IsOSXPOrLower() is true, and from ProfileName otherwise.
        /// </summary>
        private void Convert(Connectivity.CNetworkProfile src, Model.NetworkProfile dst)
        {
            dst.SSID = src.SSID;
            dst.Name = Util.Utils.IsOSXPOrLower() ? src.SSID : src.ProfileName;
            dst.NonBroadcast = src.NonBroadcast;
            dst.AdhocNetwork = src.AdhocNetwork;
            dst.NetworkKey = src.NetworkKey;
            dst.KeyIndex = src.KeyIndex;
            // The model keeps a single combined mode string built from the two connectivity
            // fields. For example, encryption "aes" with security "wpa2psk" becomes "WPA2PSK-AES".
            dst.SecurityMode = GetSecurityMode(src.EncryptionType, src.SecurityType);
            dst.AutoConnect = src.AutoConnect;
        }

        /// <summary>
        /// Reverse of the copy above. On the same OS check, ProfileName is filled from the SSID
        /// instead of Name, and the combined SecurityMode is split back into its encryption part
        /// and its security part.
        /// </summary>
        private void Convert(Model.NetworkProfile src, Connectivity.CNetworkProfile dst)
        {
            dst.SSID = src.SSID;
            dst.ProfileName = Util.Utils.IsOSXPOrLower() ? src.SSID : src.Name;
            dst.NonBroadcast = src.NonBroadcast;
            dst.AdhocNetwork = src.AdhocNetwork;
            dst.NetworkKey = src.NetworkKey;
            dst.KeyIndex = src.KeyIndex;
            dst.EncryptionType = GetEncryptionType(src.SecurityMode);
            dst.SecurityType = GetSecurityType(src.SecurityMode);
            dst.AutoConnect = src.AutoConnect;
        }

        /// <summary>
        /// Only the connection method's name is carried into the model. A null or empty name leaves
        /// ConnectionMethod null, and the rest of the CampusConMethod stays at its defaults. Base
        /// profile fields are then filled by the shared private copy.
        /// </summary>
        public Model.CampusNetworkProfile Convert(Connectivity.CCampusNetworkProfile src)
        {
            Model.CampusNetworkProfile dst = null;

            if (null != src)
            {
                dst = new Model.CampusNetworkProfile()
                          {
                              ConnectionMethod = string.IsNullOrEmpty(src.ConnectionMethod) ? null : new Model.CampusConMethod() { Name = src.ConnectionMethod },
                              IsExternalProfile = src.IsExternalProfile,
                              IsConvertibleProfile = src.IsConvertibleProfile,
                              IsDeletableProfile = src.IsDeletableProfile
                          };

                Convert((Connectivity.CNetworkProfile)src, (Model.NetworkProfile)dst);
            }

            return dst;
        }

        /// <summary>
        /// Reverse campus conversion. A null ConnectionMethod becomes a null name; otherwise only
        /// its Name is sent back, followed by the shared base-field copy.
        /// </summary>
        public Connectivity.CCampusNetworkProfile Convert(Model.CampusNetworkProfile src)
        {
            Connectivity.CCampusNetworkProfile dst = null;

            if (null != src)
            {
                dst = new Connectivity.CCampusNetworkProfile()
                          {
                              ConnectionMethod = src.ConnectionMethod == null ? null : src.ConnectionMethod.Name,
                              IsExternalProfile = src.IsExternalProfile,
                              IsConvertibleProfile = src.IsConvertibleProfile,
                              IsDeletableProfile = src.IsDeletableProfile
                          };

                Convert((Model.NetworkProfile)src, (Connectivity.CNetworkProfile)dst);
            }

            return dst;
        }

        /// <summary>
        /// Full campus connection-method conversion. Scalars are copied directly, and nested
        /// objects (protocol, tunnel identities, certificates, PAC usage) go through their own
        /// overloads, each of which returns null for null.
        /// </summary>
        public Model.CampusConMethod Convert(Connectivity.CCampusConMethod src)
        {
            Model.CampusConMethod dst = null;

            if (null != src)
            {
                dst = new Model.CampusConMethod();

                dst.Name = src.Name;
                dst.AuthProtocol = Convert(src.AuthProtocol);
                dst.ValidateServerCertificate = src.ValidateServerCertificate;
                dst.FastReconnect = src.FastReconnect;
                dst.CredentialSource = src.CredentialSource;
                dst.InnerTunnelIdentity = Convert(src.InnerTunnelIdentity);
                dst.OuterTunnelIdentity = Convert(src.OuterTunnelIdentity);
                dst.AccountName = src.AccountName;
                dst.ValidateServerNames = src.ValidateServerNames;
                dst.ServerNames = src.ServerNames;
                dst.MachineCertificate = Convert(src.MachineCertificate);
                dst.AuthenticationMode = src.AuthenticationMode;
                // The string list passes through Convert(List<string>), which sorts the names and
                // numbers duplicates. The result is wrapped in an ObservableCollection; a null
                // source list yields an empty collection.
                dst.TrustedCAList = new System.Collections.ObjectModel.ObservableCollection<Model.CertificationAuthority>(Convert(src.TrustedCAList));
                dst.PACUsage = Convert(src.PACUsage);
                dst.CertPhysicalLocation = src.CertPhysicalLocation;
                dst.SmartCardUserCertificate = Convert(src.SmartCardUserCertificate);
                dst.LocalUserCertificate = Convert(src.LocalUserCertificate);
                dst.TrustAnyCA = src.TrustAnyCA;
            }

            return dst;
        }

        public Connectivity.CCampusConMethod Convert(Model.CampusConMethod src)
        {
            Connectivity.CCampusConMethod dst = null;

            if (null != src)
            {
                dst = new Connectivity.CCampusConMethod();

                dst.Name = src.Name;
                dst.AuthProtocol = Convert(src.AuthProtocol);
                dst.ValidateServerCertificate = src.ValidateServerCertificate;
                dst.FastReconnect = src.FastReconnect;
                dst.CredentialSource = src.CredentialSource;
                dst.InnerTunnelIdentity = Convert(src.InnerTunnelIdentity);
                dst.OuterTunnelIdentity = Convert(src.OuterTunnelIdentity);
                dst.AccountName = src.AccountName;
                dst.ValidateServerNames = src.ValidateServerNames;
                dst.ServerNames = src.ServerNames;
                dst.MachineCertificate = Convert(src.MachineCertificate);
                dst.AuthenticationMode = src.AuthenticationMode;
                // The collection is copied into a List to reach the List overload. The List
                // constructor throws ArgumentNullException if src.TrustedCAList is null, so a
                // model method must always hold a collection here. Order and duplicates are
                // preserved.
                dst.TrustedCAList = Convert(new List<Model.CertificationAuthority>(src.TrustedCAList));
                dst.PACUsage = Convert(src.PACUsage);
                dst.CertPhysicalLocation = src.CertPhysicalLocation;
                dst.SmartCardUserCertificate = Convert(src.SmartCardUserCertificate);
                dst.LocalUserCertificate = Convert(src.LocalUserCertificate);
                dst.TrustAnyCA = src.TrustAnyCA;
            }

            return dst;
        }

        /// <summary>
        /// Copies protocol capabilities and converts the nested identity lists and PAC config.
        /// IsTunnelProtocol is derived, not copied.
        /// </summary>
        public Model.CampusAuthProtocol Convert(Connectivity.CCampusAuthProtocol src)
        {
            Model.CampusAuthProtocol dst = null;

            if (null != src)
            {
                dst = new Model.CampusAuthProtocol();

                dst.Name = src.Name;
                dst.AuthFields = src.AuthFields;
                dst.TrustCAinUserStore = src.TrustCAinUserStore;
                dst.AuthenticationModes = src.AuthenticationModes;
                dst.CredentialSources = src.CredentialSourceList;
                dst.InnerTunnelIdentities = Convert(src.InnerTunnelIdentities);
                dst.OuterTunnelIdentities = Convert(src.OuterTunnelIdentities);
                dst.PACConfig = Convert(src.PACConfig);
                dst.CertPhysicalLocations = src.CertPhysicalLocations;
                // Any non-empty name other than "TLS" counts as a tunnel protocol, compared
                // case-insensitively: "PEAP" gives true and "tls" gives false. A null or empty
                // name leaves IsTunnelProtocol at its default.
                if (!String.IsNullOrEmpty(dst.Name))
                    dst.IsTunnelProtocol = !dst.Name.Equals("TLS", StringComparison.OrdinalIgnoreCase);
            }

            return dst;
        }

        /// <summary>
        /// Reverse protocol conversion. IsTunnelProtocol is not sent back because the model
        /// computes it from Name.
        /// </summary>
        public Connectivity.CCampusAuthProtocol Convert(Model.CampusAuthProtocol src)
        {
            Connectivity.CCampusAuthProtocol dst = null;

            if (null != src)
            {
                dst = new Connectivity.CCampusAuthProtocol();

                dst.Name = src.Name;
                dst.AuthFields = src.AuthFields;
                dst.TrustCAinUserStore = src.TrustCAinUserStore;
                dst.AuthenticationModes = src.AuthenticationModes;
                dst.CredentialSourceList = src.CredentialSources;
                dst.InnerTunnelIdentities = Convert(src.InnerTunnelIdentities);
                dst.OuterTunnelIdentities = Convert(src.OuterTunnelIdentities);
                dst.PACConfig = Convert(src.PACConfig);
                dst.CertPhysicalLocations = src.CertPhysicalLocations;
            }

            return dst;
        }

        /// <summary>
        /// Wraps each name in a CertificationAuthority, sorts the list, then numbers repeated names
        /// so equal entries can be told apart. A null source gives an empty list.
        /// </summary>
        public System.Collections.Generic.List<Model.CertificationAuthority> Convert(System.Collections.Generic.List<string> src)
        {
            var dst = new List<Model.CertificationAuthority>();

            if (src != null)
            {
                src.ForEach(o => dst.Add(new Model.CertificationAuthority() { Name = o }));
                // Numbering below only compares neighbours, so it relies on this sort placing
                // equal names next to each other.
                dst.Sort();

                var last = string.Empty;
                var duplicateCount = 0;
                // A name equal to the previous one gets the next count; a new name resets the
                // count and keeps its default DuplicateCount. For example, sorted A, A, A, B gives
                // A with the default, then A=1, A=2, and B with the default. Names must be
                // non-null, since Equals is called on them.
                dst.ForEach(o => { if (o.Name.Equals(last, StringComparison.Ordinal)) o.DuplicateCount = ++duplicateCount; else { last = o.Name; duplicateCount = 0; } });
            }

            return dst;
        }

        /// <summary>
        /// Extracts the names in list order, keeping duplicates and dropping DuplicateCount. A null
        /// source gives an empty list rather than null.
        /// </summary>
        public System.Collections.Generic.List<string> Convert(System.Collections.Generic.List<Model.CertificationAuthority> src)
        {
            var dst = new List<string>();

            if (src != null)
                src.ForEach(o => dst.Add(o.Name));

            return dst;
        }

        /// <summary>
        /// Maps a media type to its display label. Any value without a case triggers a logic
        /// assertion and returns an empty string.
        /// </summary>
        public static string GetNetworkType(sydeTix.Constants.EnumMediaType mediaType)
        {
            string networkType = string.Empty;
            switch (mediaType)
            {
                case EnumMediaType.Dial:
                    networkType = NetworkBroker.MODEM;
                    break;
                case EnumMediaType.Ethernet:
                    networkType = NetworkBroker.ETHERNET;
                    break;
                case EnumMediaType.MobileData:
                    networkType = NetworkBroker.MOBILE;
                    break;
                case EnumMediaType.WiFi:
                    networkType = NetworkBroker.WIFI;
                    break;
                case EnumMediaType.WiMax:
                    networkType = NetworkBroker.WIMAX;
                    break;
                case EnumMediaType.DSL:
                    networkType = NetworkBroker.DSL;
                    break;
                default:
                    sydeTix.Logger.Logic.Assert(false, "Unhandled EnumMediaType: {0}", mediaType);
                    break;
            }
            return networkType;
        }

        /// <summary>
        /// Separator between the two halves of a combined security-mode string, used both when
        /// composing and when splitting.
        /// </summary>
        const string DELIMITER = "-";

        /// <summary>
        /// Builds the combined mode in upper case. WEP puts the encryption first ("wep" with "open"
        /// gives "WEP-OPEN"), while other types put the security type first ("AES" with "WPA2PSK"
        /// gives "WPA2PSK-AES"). An encryption of "none", in any case, or a null argument gives
        /// "None".
        /// </summary>
        public static string GetSecurityMode(string encType, string secType)
        {
            string securityMode = "None";
            if (encType != null && secType != null)
            {
                if (encType.ToUpper() == "WEP")
                {
                    securityMode = encType.ToUpper() + DELIMITER + secType.ToUpper();
                }
                else if (encType.ToUpper() == "NONE")
                {
                    securityMode = "None";
                }
                else
                {
                    securityMode = secType.ToUpper() + DELIMITER + encType.ToUpper();
                }
            }

            return securityMode;
        }

        /// <summary>
        /// Recovers the encryption part of a combined mode. "WEP-OPEN" gives "WEP", "WPA2PSK-AES"
        /// gives "AES", "None" gives "none", and null gives null. The comparisons are
        /// case-sensitive, unlike GetSecurityMode. Parts after the second delimiter are ignored.
        /// </summary>
        public static string GetEncryptionType(string securityMode)
        {
            string encType = null;
            try
            {
                if (securityMode != null)
                {
                    if (securityMode != "None")
                    {
                        string[] split = securityMode.Split(DELIMITER.ToCharArray());

                        //make as WEP, only if it has encryption is WEP and not based on security mode.
                        if (split[0] == "WEP")
                        {
                            encType = split[0];
                        }
                        else
                        {
                            // A non-WEP mode with no delimiter, such as "OPEN", leaves split with
                            // one element. Indexing split[1] then throws, and the catch logs the
                            // error and returns null.
                            encType = split[1];
                        }
                    }
                    else
                        encType = "none";
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            return encType;
        }

        /// <summary>
        /// Recovers the security part of a combined mode. "WEP-OPEN" gives "OPEN", "WPA2PSK-AES"
        /// gives "WPA2PSK", "None" gives "open", and null gives null.
        /// </summary>
        public static string GetSecurityType(string securityMode)
        {
            string secType = null;
            try
            {
                if (securityMode != null)
                {
                    if (securityMode != "None")
                    {
                        string[] split = securityMode.Split(DELIMITER.ToCharArray());
                        //make as WEP, only if it has encryption is WEP and not based on security mode.
                        if (split[0] == "WEP")
                        {
                            // Only a WEP mode reads split[1], so a bare "WEP" throws here; the
                            // catch logs it and returns null. A bare non-WEP value such as "OPEN"
                            // returns itself via split[0].
                            secType = split[1];
                        }
                        else
                        {
                            secType = split[0];
                        }
                    }
                    else
                        secType = "open";
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            return secType;
        }

        /// <summary>
        /// Yields null when IdentityFormat is null or empty, even if other fields are set. The
        /// reverse overload tests IdentityType instead, so an identity with a type but no format
        /// converts outward but not back.
        /// </summary>
        public static Model.CampusTunnelIdentity Convert(Connectivity.CCampusTunnelIdentity src)
        {
            Model.CampusTunnelIdentity dst = null;

            if (null != src && !string.IsNullOrEmpty(src.IdentityFormat))
            {
                dst = new Model.CampusTunnelIdentity();
                dst.IdentityType = src.IdentityType;
                dst.IdentityFormat = src.IdentityFormat;
                dst.IdentityFormatValue = src.IdentityFormatValue;
                dst.UnsupportedChars = src.UnsupportedChars;
                dst.UnsupportedIndependentChars = src.UnsupportedIndependentChars;
                dst.CredentialSource = src.CredentialSource;
                dst.AuthMode = src.AuthMode;
            }

            return dst;
        }

        /// <summary>
        /// Yields null when IdentityType is null or empty; otherwise every identity field is
        /// copied.
        /// </summary>
        public static Connectivity.CCampusTunnelIdentity Convert(Model.CampusTunnelIdentity src)
        {
            Connectivity.CCampusTunnelIdentity dst = null;

            if (null != src && !string.IsNullOrEmpty(src.IdentityType))
            {
                dst = new Connectivity.CCampusTunnelIdentity();
                dst.IdentityFormat = src.IdentityFormat;
                dst.IdentityFormatValue = src.IdentityFormatValue;
                dst.IdentityType = src.IdentityType;
                dst.UnsupportedChars = src.UnsupportedChars;
                dst.UnsupportedIndependentChars = src.UnsupportedIndependentChars;
                dst.CredentialSource = src.CredentialSource;
                dst.AuthMode = src.AuthMode;
            }

            return dst;
        }

        /// <summary>
        /// A null list gives an empty list. Elements that convert to null stay in the result as
        /// null entries, so positions line up with the source.
        /// </summary>
        public static List<Model.CampusTunnelIdentity> Convert(List<Connectivity.CCampusTunnelIdentity> src)
        {
            var dst = new List<Model.CampusTunnelIdentity>();

            if (null != src)
                src.ForEach(o => dst.Add(Convert(o)));

            return dst;
        }

        public static List<Connectivity.CCampusTunnelIdentity> Convert(List<Model.CampusTunnelIdentity> src)
        {
            var dst = new List<Connectivity.CCampusTunnelIdentity>();

            if (null != src)
                src.ForEach(o => dst.Add(Convert(o)));

            return dst;
        }

        /// <summary>
        /// Copies only the auto-mode type list. A manual mode is represented just by creating an
        /// empty PACManualMode when the source has one. src.ProvisionModes and its AutoMode are
        /// dereferenced without checks and must be non-null.
        /// </summary>
        Model.PACConfig Convert(Connectivity.CPACConfig src)
        {
            Model.PACConfig dst = null;

            if (null != src)
            {
                dst = new Model.PACConfig();

                dst.ProvisionModes.AutoMode.Types.AddRange(src.ProvisionModes.AutoMode.Types);

                if (null != src.ProvisionModes.ManualMode)
                    dst.ProvisionModes.ManualMode = new Model.PACManualMode();
            }

            return dst;
        }

        /// <summary>
        /// Reverse PAC config conversion, with the same shape: auto-mode types appended, manual
        /// mode reduced to its presence.
        /// </summary>
        Connectivity.CPACConfig Convert(Model.PACConfig src)
        {
            Connectivity.CPACConfig dst = null;

            if (null != src)
            {
                dst = new Connectivity.CPACConfig();

                dst.ProvisionModes.AutoMode.Types.AddRange(src.ProvisionModes.AutoMode.Types);

                if (null != src.ProvisionModes.ManualMode)
                    dst.ProvisionModes.ManualMode = new Connectivity.CPACManualMode();
            }

            return dst;
        }

        /// <summary>
        /// Copies the enabled flag and converts the nested provisioning settings; null stays null
        /// at both levels.
        /// </summary>
        public static Model.PACUsage Convert(Connectivity.CPACUsage src)
        {
            Model.PACUsage dst = null;

            if (null != src)
            {
                dst = new Model.PACUsage();
                dst.Enabled = src.Enabled;
                dst.Provisioning = Convert(src.Provisioning);
            }

            return dst;
        }

        public static Connectivity.CPACUsage Convert(Model.PACUsage src)
        {
            Connectivity.CPACUsage dst = null;

            if (null != src)
            {
                dst = new Connectivity.CPACUsage();
                dst.Enabled = src.Enabled;
                dst.Provisioning = Convert(src.Provisioning);
            }

            return dst;
        }

        public static Model.PACProvisioning Convert(Connectivity.CPACProvisioning src)
        {
            Model.PACProvisioning dst = null;

            if (null != src)
            {
                dst = new Model.PACProvisioning();
                dst.Mode = src.Mode;
                dst.ServerAuthentication = src.ServerAuthentication;
            }

            return dst;
        }

        public static Connectivity.CPACProvisioning Convert(Model.PACProvisioning src)
        {
            Connectivity.CPACProvisioning dst = null;

            if (null != src)
            {
                dst = new Connectivity.CPACProvisioning();
                dst.Mode = src.Mode;
                dst.ServerAuthentication = src.ServerAuthentication;
            }

            return dst;
        }

        /// <summary>
        /// Copies the three certificate fields; null stays null.
        /// </summary>
        public Connectivity.CCertInfo Convert(Model.CertInfo src)
        {
            Connectivity.CCertInfo dst = null;

            if (null != src)
            {
                dst = new sydeTix.ClientDefinitions.CCertInfo();
                dst.IssuedBy = src.IssuedBy;
                dst.IssuedTo = src.IssuedTo;
                dst.SubjectAlternativeName = src.SubjectAlternativeName;
            }

            return dst;
        }

        public Model.CertInfo Convert(Connectivity.CCertInfo src)
        {
            Model.CertInfo dst = null;

            if (null != src)
            {
                dst = new Model.CertInfo();
                dst.IssuedBy = src.IssuedBy;
                dst.IssuedTo = src.IssuedTo;
                dst.SubjectAlternativeName = src.SubjectAlternativeName;
            }

            return dst;
        }

        /// <summary>
        /// Unlike the string and tunnel-identity list converters, a null list gives null here, not
        /// an empty list.
        /// </summary>
        public List<Connectivity.CCertInfo> Convert(List<Model.CertInfo> src)
        {
            List<Connectivity.CCertInfo> dst = null;

            if (null != src)
            {
                dst = new List<sydeTix.ClientDefinitions.CCertInfo>();
                src.ForEach(o => dst.Add(Convert(o)));
            }

            return dst;
        }

        public List<Model.CertInfo> Convert(List<Connectivity.CCertInfo> src)
        {
            List<Model.CertInfo> dst = null;

            if (null != src)
            {
                dst = new List<Model.CertInfo>();
                src.ForEach(o => dst.Add(Convert(o)));
            }

            return dst;
        }

        /// <summary>
        /// Byte values are clamped into the model's double range by ConvertBytes(long), and Name is
        /// derived from the data source with no network name. IsDirty is cleared after all
        /// assignments so the new item starts unmodified.
        /// </summary>
        public Model.UsageLimitItem Convert(Connectivity.CUserUsageAlert src)
        {
            Model.UsageLimitItem dst = null;

            if (null != src)
            {
                dst = new Model.UsageLimitItem();
                dst.UsageDataSource = src.UsageDataSource;
                dst.LimitPerMonth = ConvertBytes(src.LimitPerMonth);
                dst.InitialWarning = ConvertBytes(src.InitialWarning);
                dst.IncrementalWarning = ConvertBytes(src.IncrementalWarning);
                dst.AdminLimitPerMonth = ConvertBytes(src.AdminLimitPerMonth);
                dst.AdminInitialWarning = ConvertBytes(src.AdminInitialWarning);
                dst.AdminIncrementalWarning = ConvertBytes(src.AdminIncrementalWarning);
                dst.StartBillingPeriod = src.StartBillingPeriod;
                dst.AdminStartBillingPeriod = src.AdminStartBillingPeriod;
                // The connectivity list becomes one ';'-joined string, so "a" and "b" become
                // "a;b".
                dst.NetworkNames = ConvertNetworkNames(src.NetworkNames);
                dst.Name = ConvertUsageSource(src.UsageDataSource);
                dst.IsDirty = false;
            }

            return dst;
        }

        /// <summary>
        /// Model doubles are turned back into longs, so zero, negative and non-finite values become
        /// -1. AdminStartBillingPeriod and Name are not written back.
        /// </summary>
        public Connectivity.CUserUsageAlert Convert(Model.UsageLimitItem src)
        {
            Connectivity.CUserUsageAlert dst = null;

            if (null != src)
            {
                dst = new Connectivity.CUserUsageAlert();
                dst.UsageDataSource = src.UsageDataSource;
                dst.LimitPerMonth = ConvertBytes(src.LimitPerMonth);
                dst.InitialWarning = ConvertBytes(src.InitialWarning);
                dst.IncrementalWarning = ConvertBytes(src.IncrementalWarning);
                dst.AdminLimitPerMonth = ConvertBytes(src.AdminLimitPerMonth);
                dst.AdminInitialWarning = ConvertBytes(src.AdminInitialWarning);
                dst.AdminIncrementalWarning = ConvertBytes(src.AdminIncrementalWarning);
                dst.StartBillingPeriod = src.StartBillingPeriod;
                // The ';'-joined model string is split back into a list, dropping empty entries.
                dst.NetworkNames = ConvertNetworkNames(src.NetworkNames);
            }

            return dst;
        }

        /// <summary>
        /// Converts each meter, then numbers repeated names in order of appearance. For example,
        /// names X, Y, X, X give X with the default count, Y with the default, then X=1 and X=2. No
        /// sort is needed because a dictionary keeps the count per name. Names must be non-null for
        /// the dictionary lookup.
        /// </summary>
        public List<Model.UsageMeterItem> Convert(List<Connectivity.CUsageMeterData> src)
        {
            List<Model.UsageMeterItem> dst = null;

            if (null != src)
            {
                dst = src.ConvertAll(Convert);
                Dictionary<string, int> distinctNames = new Dictionary<string, int>();
                foreach (Model.UsageMeterItem item in dst)
                {
                    String key = item.Name;
                    int dupCount;
                    if (distinctNames.TryGetValue(item.Name, out dupCount))
                        item.DuplicateCount = ++dupCount;
                    // This stores the latest count for the name. A first occurrence stores 0,
                    // because a failed TryGetValue sets dupCount to 0.
                    distinctNames[key] = dupCount;
                }
            }

            return dst;
        }

        /// <summary>
        /// Limits are clamped, but BytesUsed is copied as is. The network name is passed on so a
        /// personal hotspot can be labelled with its network.
        /// </summary>
        public Model.UsageMeterItem Convert(Connectivity.CUsageMeterData src)
        {
            Model.UsageMeterItem dst = null;

            if (null != src)
            {
                dst = new Model.UsageMeterItem();
                dst.AdminLimit = ConvertBytes(src.BytesAdminLimit);
                dst.UserLimit = ConvertBytes(src.BytesUserLimit);
                dst.BytesUsed = src.BytesUsed;
                dst.BillingStart = src.BillingStart;
                dst.BillingEnd = src.BillingEnd;
                dst.Name = ConvertUsageSource(src.UsageDataSource, src.NetworkName);
            }

            return dst;
        }

        /// <summary>
        /// Clamps into 0..1099511627776: -5 gives 0, and any larger value gives 1099511627776.
        /// </summary>
        static double ConvertBytes(long src)
        {
            return Math.Max(0, Math.Min(src, 1099511627776));
        }

        static long ConvertBytes(double src)
        {
            // Zero, negative, NaN and infinite values map to -1; others are rounded half to even,
            // so 2.5 gives 2 and 3.5 gives 4. A limit of 0 therefore becomes -1 on this path.
            return double.IsInfinity(src) || double.IsNaN(src) || src <= 0 ? -1 : (long)Math.Round(src);
        }
                
        /// <summary>
        /// Joins the names with ';'. A null or empty list gives an empty string.
        /// </summary>
        static string ConvertNetworkNames(List<string> src)
        {
            string dst = string.Empty;
            if (src != null && src.Count > 0)
            {
                dst = String.Join(";", src.ToArray());                
            }
            return dst;
        }

        /// <summary>
        /// Splits on ';' and drops empty pieces, so "a;;b;" gives "a" and "b". A null or empty
        /// string gives an empty list.
        /// </summary>
        static List<string> ConvertNetworkNames(string src)
        {
            var dst = new List<string>();
            if (!string.IsNullOrEmpty(src))
            {
                dst.AddRange(src.Split(';'));
                dst.RemoveAll(String.IsNullOrEmpty);
            }
            return dst;
        }

        /// <summary>
        /// Chooses a display name for a usage source. A personal hotspot uses networkName when one
        /// is given, otherwise the localized default. Roaming and non-roaming mobile use localized
        /// labels. Any other source logs a failure and returns null.
        /// </summary>
        string ConvertUsageSource(EnumUsageDataSource src, string networkName = null)
        {
            string dst = null;

            switch (src)
            {
                case (EnumUsageDataSource.PersonalHotspot):
                    dst = networkName ?? Resources.StringTable.Get(Resources.SRID.Media_PersonalHotspot, "Personal Hotspot");
                    break;

                case (EnumUsageDataSource.MBBRoaming):
                    dst = Resources.StringTable.Get(Resources.SRID.Media_Roaming, "Roaming");
                    break;

                case (EnumUsageDataSource.MBBNonRoaming):
                    dst = Resources.StringTable.Get(Resources.SRID.Media_MobileBroadband, "Mobile Broadband");
                    break;

                default:
                    sydeTix.Logger.Logic.Fail("Unhandled UsageDataSource: {0}", src);
                    break;
            }

            return dst;
        }

        /// <summary>
        /// Shared by the static security-mode parsers to log the exception they swallow.
        /// </summary>
        static readonly sydeTix.Logger.IAppLog _log = new sydeTix.Logger.AppLog();
    }
}

#pragma warning restore 1591
