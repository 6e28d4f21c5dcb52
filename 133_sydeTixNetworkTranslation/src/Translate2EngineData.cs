/*
 * Builds new engine-definition objects from client definition objects (the C-prefixed types), with
 * one static Convert overload for each type. Every overload returns null when given null.
 * Otherwise it builds the engine object and sets its fields, calling other overloads for nested
 * objects and copying list entries item by item. Network profiles pass through a generic helper
 * that fills the fields shared by all profiles; the campus overload then adds its own fields. A
 * CNetwork is turned into a media-specific network object wrapped in OpenMobileNetwork, and common
 * fields are set on the wrapper afterwards. The class holds no state, so calls need no order.
 */
using System;
using System.Collections.Generic;
using sydeTix.ClientDefinitions;

namespace sydeTix.NetworkTranslation
{
    /// <summary>
    /// Overload resolution picks a conversion from the compile-time type of the argument. A campus
    /// profile passed as a CNetworkProfile reaches the campus path only through the runtime type
    /// check in Convert(CNetworkProfile).
    /// </summary>
    public static class Translate2EngineData
    {
        /// <summary>
        /// Public entry point for networks. The result is also null when the media type is not one
        /// of the four cases handled in Convert2OpenMobile.
        /// </summary>
        public static sydeTix.EngineDefinitions.OpenMobileNetwork Convert(CNetwork src)
        {
            sydeTix.EngineDefinitions.OpenMobileNetwork dst = null;
            if (src != null)
            {
                dst = Convert2OpenMobile(src);
            }
            return dst;
        }


        public static sydeTix.EngineDefinitions.AnnotationItem Convert(CAnnotationItem src)
        {
            sydeTix.EngineDefinitions.AnnotationItem dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.AnnotationItem();
                dst.AnnotationId = src.AnnotationId;
                dst.LocaleID = src.LocaleID;
                dst.Type = src.Type;
                dst.Value = src.Value;
            }
            return dst;
        }

        /// <summary>
        /// Copies the client process ID, cookie and app-data path unchanged.
        /// </summary>
        public static sydeTix.EngineDefinitions.CookieInfo Convert(CCookieInfo src)
        {
            sydeTix.EngineDefinitions.CookieInfo dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.CookieInfo();
                dst.ClientProcessID = src.ClientProcessID;
                dst.Cookie = src.Cookie;
                dst.CurrentUserAppDataPath = src.CurrentUserAppDataPath;
            }
            return dst;
        }


        /// <summary>
        /// Dispatches on the runtime type. A CCampusNetworkProfile held in a CNetworkProfile
        /// variable still yields an engine CampusNetworkProfile, returned as its base type. Any
        /// other profile gets only the shared fields. A null source fails the type test, goes to
        /// the else branch, and gets null from Convert&lt;T&gt;.
        /// </summary>
        public static sydeTix.EngineDefinitions.NetworkProfile Convert(CNetworkProfile src)
        {
            EngineDefinitions.NetworkProfile dst = null;
            if (src is CCampusNetworkProfile)
            {
                dst = Convert((CCampusNetworkProfile)src);
            }
            else
            {
                dst = Convert<EngineDefinitions.NetworkProfile>(src);
            }
            return dst;
        }

        /// <summary>
        /// Convert&lt;T&gt; fills the shared fields first and returns null for a null source. The
        /// dst check therefore stops the campus-only fields from being read off a null src.
        /// </summary>
        public static sydeTix.EngineDefinitions.CampusNetworkProfile Convert(CCampusNetworkProfile src)
        {
            EngineDefinitions.CampusNetworkProfile dst = Convert<EngineDefinitions.CampusNetworkProfile>(src);
            if (dst != null)
            {
                dst.ConnectionMethod = src.ConnectionMethod;
                dst.IsExternalProfile = src.IsExternalProfile;
                dst.IsConvertibleProfile = src.IsConvertibleProfile;
                dst.IsDeletableProfile = src.IsDeletableProfile;
            }
            return dst;
        }

        /// <summary>
        /// Nested identities, the auth protocol, the certificates and the PAC usage each go through
        /// their own overload, so a null nested value becomes a null field here.
        /// </summary>
        public static sydeTix.EngineDefinitions.CampusConMethod Convert(CCampusConMethod src)
        {
            EngineDefinitions.CampusConMethod dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.CampusConMethod();
                dst.Name = src.Name;
                dst.AuthProtocol = Convert(src.AuthProtocol);
                dst.CredentialSource = src.CredentialSource;
                dst.AccountName = src.AccountName;
                dst.InnerTunnelIdentity = Convert(src.InnerTunnelIdentity);
                dst.OuterTunnelIdentity = Convert(src.OuterTunnelIdentity);
                // AddRange appends to dst.TrustedCAList instead of replacing it, so that list must
                // already exist on a new CampusConMethod, and src.TrustedCAList must be non-null.
                dst.TrustedCAList.AddRange(src.TrustedCAList);
                dst.ValidateServerCertificate = src.ValidateServerCertificate;
                dst.FastReconnect = src.FastReconnect;
                dst.ServerNames = src.ServerNames;
                dst.ValidateServerNames = src.ValidateServerNames;
                dst.MachineCertificate = Convert(src.MachineCertificate);
                dst.AuthenticationMode = src.AuthenticationMode;
                dst.PACUsage = Convert(src.PACUsage);
                dst.TrustAnyCA = src.TrustAnyCA;
                dst.CertPhysicalLocation = src.CertPhysicalLocation;
                // The smart-card certificate is used only when CertPhysicalLocation is non-null
                // and Equals the literal "SmartCard". Null or any other value selects the local
                // user certificate.
                if (src.CertPhysicalLocation != null && src.CertPhysicalLocation.Equals("SmartCard"))
                {
                    dst.UserCertificate = Convert(src.SmartCardUserCertificate);
                }
                else
                {
                    dst.UserCertificate = Convert(src.LocalUserCertificate);
                }
            }
            return dst;
        }

        /// <summary>
        /// Copies the identity format, type, unsupported characters, credential source and auth
        /// mode unchanged.
        /// </summary>
        public static sydeTix.EngineDefinitions.CampusTunnelIdentity Convert(CCampusTunnelIdentity src)
        {
            EngineDefinitions.CampusTunnelIdentity dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.CampusTunnelIdentity();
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
        /// Both tunnel-identity lists are converted element by element with
        /// Convert(CCampusTunnelIdentity), so count and order are kept and a null entry stays null.
        /// The destination lists, including CredentialSourceList, are appended to, so they must
        /// exist on a new CampusAuthProtocol.
        /// </summary>
        public static sydeTix.EngineDefinitions.CampusAuthProtocol Convert(CCampusAuthProtocol src)
        {
            EngineDefinitions.CampusAuthProtocol dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.CampusAuthProtocol();
                dst.Name = src.Name;
                dst.AuthFields = src.AuthFields;
                dst.AuthenticationModes = src.AuthenticationModes;
                dst.TrustCAinUserStore = src.TrustCAinUserStore;
                dst.CredentialSourceList.AddRange(src.CredentialSourceList);
                src.InnerTunnelIdentities.ForEach((o) =>
                {
                    dst.InnerTunnelIdentities.Add(Convert(o));
                });
                src.OuterTunnelIdentities.ForEach((o) =>
                {
                    dst.OuterTunnelIdentities.Add(Convert(o));
                });
                // When src.PACConfig is null, dst.PACConfig keeps whatever value a new
                // CampusAuthProtocol starts with.
                if (src.PACConfig != null)
                {
                    dst.PACConfig = Convert(src.PACConfig);
                }
                dst.CertPhysicalLocations = src.CertPhysicalLocations;
            }
            return dst;
        }
        /// <summary>
        /// Only the auto-mode type entries are copied one by one. For manual mode only its presence
        /// is carried over, by creating an empty engine PACManualMode.
        /// src.ProvisionModes.AutoMode.Types is read without a check, and
        /// dst.ProvisionModes.AutoMode.Types is added to. Both chains must therefore be non-null.
        /// </summary>
        private static sydeTix.EngineDefinitions.PACConfig Convert(CPACConfig src)
        {
            EngineDefinitions.PACConfig dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.PACConfig();
                src.ProvisionModes.AutoMode.Types.ForEach((o) =>
                {
                    dst.ProvisionModes.AutoMode.Types.Add(o);
                });
                if (src.ProvisionModes.ManualMode != null)
                {
                    dst.ProvisionModes.ManualMode = new EngineDefinitions.PACManualMode();
                }
            }
            return dst;
        }


        /// <summary>
        /// Copies the five auto-connect flags one to one: Wi-Fi and mobile-broadband enablement,
        /// Wi-Fi preference, and the two edit permissions.
        /// </summary>
        public static sydeTix.EngineDefinitions.AutoConnectSettings Convert(CAutoConnectSettings src)
        {
            EngineDefinitions.AutoConnectSettings dst = null;

            if (src != null)
            {
                dst = new EngineDefinitions.AutoConnectSettings();
                dst.AutoConnectToWiFiNetworksEnabled = src.AutoConnectToWiFiNetworksEnabled;
                dst.AutoConnectToMBNetworksEnabled = src.AutoConnectToMBNetworksEnabled;
                dst.IsWiFiPreferredOverMB = src.IsWiFiPreferredOverMB;
                dst.AllowEditWiFiSetting = src.AllowEditWiFiSetting;
                dst.AllowEditMBSetting = src.AllowEditMBSetting;
            }
            return dst;
        }

        /// <summary>
        /// The engine type takes the name and value through its constructor rather than through
        /// setters.
        /// </summary>
        public static sydeTix.EngineDefinitions.ClientPreference Convert(CClientPreference src)
        {
            EngineDefinitions.ClientPreference dst = null;

            if (src != null)
            {
                dst = new EngineDefinitions.ClientPreference(src.PreferenceName, src.PreferenceValue);
            }
            return dst;
        }

        /// <summary>
        /// The nested provisioning goes through Convert(CPACProvisioning), so a null Provisioning
        /// stays null.
        /// </summary>
        public static sydeTix.EngineDefinitions.PACUsage Convert(CPACUsage src)
        {
            EngineDefinitions.PACUsage dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.PACUsage();
                dst.Enabled = src.Enabled;
                dst.Provisioning = Convert(src.Provisioning);
            }
            return dst;
        }
        public static sydeTix.EngineDefinitions.PACProvisioning Convert(CPACProvisioning src)
        {
            EngineDefinitions.PACProvisioning dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.PACProvisioning();
                dst.Mode = src.Mode;
                dst.ServerAuthentication = src.ServerAuthentication;
            }
            return dst;
        }
        /// <summary>
        /// Copies issuer, subject and subject alternative name unchanged.
        /// </summary>
        public static sydeTix.EngineDefinitions.CertInfo Convert(CCertInfo src)
        {
            EngineDefinitions.CertInfo dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.CertInfo();
                dst.IssuedBy = src.IssuedBy;
                dst.IssuedTo = src.IssuedTo;
                dst.SubjectAlternativeName = src.SubjectAlternativeName;
            }
            return dst;
        }

        /// <summary>
        /// Copies bytes used, both limits and the billing window as they are; no value is checked
        /// or recalculated.
        /// </summary>
        public static sydeTix.EngineDefinitions.UsageMeterData Convert(CUsageMeterData src)
        {
            EngineDefinitions.UsageMeterData dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.UsageMeterData();
                dst.UsageDataSource = src.UsageDataSource;
                dst.NetworkName = src.NetworkName;
                dst.BytesUsed = src.BytesUsed;
                dst.BytesAdminLimit = src.BytesAdminLimit;
                dst.BytesUserLimit = src.BytesUserLimit;
                dst.BillingStart = src.BillingStart;
                dst.BillingEnd = src.BillingEnd;
            }
            return dst;
        }

        /// <summary>
        /// Returns null for a null list, not an empty one. Each element goes through
        /// Convert(CUserUsageAlert), so count and order are kept. For example, three alerts with
        /// the second one null give a three-item list whose second item is null.
        /// </summary>
        public static List<EngineDefinitions.UserUsageAlert> Convert(List<CUserUsageAlert> src)
        {
            List<EngineDefinitions.UserUsageAlert> dst = null;
            if (src != null)
            {
                dst = new List<EngineDefinitions.UserUsageAlert>();
                src.ForEach((o)=>{
                    dst.Add(Convert(o));
                });
            }
            return dst;
        }

        /// <summary>
        /// User thresholds and admin thresholds are separate sets of fields, and each is copied
        /// unchanged.
        /// </summary>
        public static sydeTix.EngineDefinitions.UserUsageAlert Convert(CUserUsageAlert src)
        {
            EngineDefinitions.UserUsageAlert dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.UserUsageAlert();
                dst.UsageDataSource = src.UsageDataSource;
                dst.NetworkNames = src.NetworkNames;
                dst.GracePeriod = src.GracePeriod;
                dst.HighBandwidth = src.HighBandwidth;
                dst.IncrementalWarning = src.IncrementalWarning;
                dst.InitialWarning = src.InitialWarning;
                dst.LimitPerMonth = src.LimitPerMonth;
                dst.PerMinute = src.PerMinute;
                dst.StartBillingPeriod = src.StartBillingPeriod;
                dst.WarnAfterMonthlyLimit = src.WarnAfterMonthlyLimit;
                dst.AdminLimitPerMonth = src.AdminLimitPerMonth;
                dst.AdminInitialWarning = src.AdminInitialWarning;
                dst.AdminIncrementalWarning = src.AdminIncrementalWarning;
                dst.AdminStartBillingPeriod = src.AdminStartBillingPeriod;
            }
            return dst;

        }


        /// <summary>
        /// The new() constraint lets this helper build either a NetworkProfile or a
        /// CampusNetworkProfile. It fills only the fields common to both. The base-class constraint
        /// makes T a reference type, so default(T) is null for a null source.
        /// </summary>
        private static T Convert<T>(CNetworkProfile src) where T:EngineDefinitions.NetworkProfile, new()
        {
            T dst = default(T);

            if (src != null)
            {
                dst = new T();
                dst.AutoConnect = src.AutoConnect;
                dst.EncryptionType = src.EncryptionType;
                dst.KeyIndex = src.KeyIndex;
                dst.NetworkKey = src.NetworkKey;
                dst.NonBroadcast = src.NonBroadcast;
                dst.AdhocNetwork = src.AdhocNetwork;
                dst.ProfileName = src.ProfileName;
                dst.SecurityType = src.SecurityType;
                dst.SSID = src.SSID;
            }

            return dst;
        }
                

        #region CNetwork To OpenMobileNetwork

        /// <summary>
        /// Each handled media type builds its own network object from UniqueNetworkId's adapter ID
        /// and network name, so UniqueNetworkId must be non-null. The common fields are set on the
        /// wrapper afterwards.
        /// </summary>
        private static EngineDefinitions.OpenMobileNetwork Convert2OpenMobile(CNetwork src)
        {
            EngineDefinitions.OpenMobileNetwork dst = null;

            if(src != null)
            {
                // Wi-Fi adds 802.1X, security type and signal strength. MobileData adds network
                // number, friendly type, roaming status, and the RSCP, RSSI, EcIO, RSRP and RSRQ
                // values. Ethernet and DSL carry only the two identifiers.
                switch(src.MediaType){

                    case Constants.EnumMediaType.WiFi:
                        NetworkStructs.WiFiNetwork wifi = new NetworkStructs.WiFiNetwork();
                        wifi.DeviceID = src.UniqueNetworkId.AdapterId;
                        wifi.NetworkName = src.UniqueNetworkId.NetworkName;
                        wifi.Is8021x = src.Is8021x;
                        wifi.SecurityType = src.SecurityType;
                        wifi.SignalStrength = src.SignalStrength;
                        dst = new EngineDefinitions.OpenMobileNetwork(wifi);
                        break;
                    case Constants.EnumMediaType.Ethernet:
                        NetworkStructs.EthernetNetwork eth = new NetworkStructs.EthernetNetwork();
                        eth.DeviceID = src.UniqueNetworkId.AdapterId;
                        eth.NetworkName = src.UniqueNetworkId.NetworkName;
                        dst = new EngineDefinitions.OpenMobileNetwork(eth);
                        break;
                    case Constants.EnumMediaType.MobileData:
                        NetworkStructs.MBNetwork mb = new NetworkStructs.MBNetwork();
                        mb.DeviceID = src.UniqueNetworkId.AdapterId;
                        mb.NetworkName = src.UniqueNetworkId.NetworkName;
                        mb.NetworkNumber = src.NetworkNumber;
                        mb.FriendlyNetworkType = src.FriendlyNetworkType;
                        mb.RoamingStatus = src.RoamingStatus;
                        mb.RSCP = src.RSCP;
                        mb.RSSI = src.RSSI;
                        mb.EcIO = src.EcIO;
                        mb.RSRP = src.RSRP;
                        mb.RSRQ = src.RSRQ;
                        dst = new EngineDefinitions.OpenMobileNetwork(mb);
                        break;
                    case Constants.EnumMediaType.DSL:
                        NetworkStructs.DSLNetwork dsl = new NetworkStructs.DSLNetwork();
                        dsl.DeviceID = src.UniqueNetworkId.AdapterId;
                        dsl.NetworkName = src.UniqueNetworkId.NetworkName;
                        dst = new EngineDefinitions.OpenMobileNetwork(dsl);
                        break;
                    // Any other media type returns at once. It skips the common fields and
                    // annotations, so the caller gets null.
                    default:
                        dst = null;
                        return dst;
                }
                
                // The common fields below go on the wrapper rather than the media-specific struct.
                // dst is non-null here: an unhandled media type has returned above.
                dst.DirAccount = src.Account;
                dst.Allowed2Connect = src.Allowed2Connect;
                dst.Allowed2Disconnect = src.Allowed2Disconnect;
                dst.EnableNetwork = src.EnableNetwork;
                // Unlike the other common fields, ConnectionState is set on dst.Network rather
                // than on the wrapper itself.
                dst.Network.ConnectionState = src.ConnectionState;
                dst.OCN = src.OCN;
                dst.SignalStrengthBars = src.SignalStrengthBars;
                dst.NetworkProvider = src.NetworkProvider;
                dst.VenueDescription = src.VenueDescription;
                dst.VenueId = src.VenueId;
                dst.VenueType = src.VenueType;
                dst.AllowAutoConnect = src.AllowAutoConnect;
                dst.DisplayName = src.DisplayName;
                // The source's ConnectionQuality becomes Grade. ConnectionQualityParams must
                // already exist on the new wrapper for these four assignments.
                dst.ConnectionQualityParams.Grade = src.ConnectionQuality;
                dst.ConnectionQualityParams.UploadDataRate = src.UploadDataRate;
                dst.ConnectionQualityParams.DownloadDataRate = src.DownloadDataRate;
                dst.ConnectionQualityParams.Latency = src.Latency;
                dst.HomeNetwork = src.HomeNetwork;
                dst.AllowVPNAutoConnect = src.AllowVPNAutoConnect;
                dst.PhoneOrMifiNetwork = src.PhoneOrMifiNetwork;

                // src.AnnotationItemList must be non-null. Each item is converted in order, and a
                // null item adds a null entry.
                foreach (CAnnotationItem item in src.AnnotationItemList)
                {
                    dst.AnnotationItemList.Add(Convert(item));
                }

            }
            return dst;
        }

        #endregion



        #region - CUserNtwkProf To UserNtwkProf -


        /// <summary>
        /// Printer and proxy settings go through their private overloads, so either one is null
        /// when its source is null.
        /// </summary>
        public static sydeTix.EngineDefinitions.UserNtwkProf Convert(CUserNtwkProf src)
        {
            EngineDefinitions.UserNtwkProf dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.UserNtwkProf();
                dst.Name = src.Name;
                dst.HomeNetwork = src.HomeNetwork;
                dst.DisableVPNAutoConnect = src.DisableVPNAutoConnect;
                dst.DisableAutoConnect = src.DisableAutoConnect;
                dst.PhoneOrMifiNetwork = src.PhoneOrMifiNetwork;
                dst.PrinterSetting = Convert(src.PrinterSetting);
                dst.ProxySetting = Convert(src.ProxySetting);
            }
            return dst;
        }

        private static EngineDefinitions.ServerAddress Convert(CServerAddress src)
        {
            EngineDefinitions.ServerAddress dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.ServerAddress();
                dst.Hostname = src.Hostname;
                dst.Port = src.Port;
            }
            return dst;
        }

        /// <summary>
        /// Each of the four protocol servers is converted on its own, so any of them can be null
        /// while the others are set.
        /// </summary>
        private static EngineDefinitions.ProtocolSpecificServers Convert(CProtocolSpecificServers src)
        {
            EngineDefinitions.ProtocolSpecificServers dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.ProtocolSpecificServers();
                dst.HttpServer = Convert(src.HttpServer);
                dst.HttpsServer = Convert(src.HttpsServer);
                dst.FtpServer = Convert(src.FtpServer);
                dst.SocksServer = Convert(src.SocksServer);
            }
            return dst;
        }

        /// <summary>
        /// When UseProtocolSpecificServers is true, the flag and the per-protocol servers are set.
        /// Otherwise only Server is converted, and dst.UseProtocolSpecificServers and
        /// ProtocolSpecificServers are left as a new ProxySetting starts them. The remaining fields
        /// are copied in both cases.
        /// </summary>
        private static EngineDefinitions.ProxySetting Convert(CProxySetting src)
        {
            EngineDefinitions.ProxySetting dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.ProxySetting();
                dst.State = src.State;
                if (src.UseProtocolSpecificServers)
                {
                    dst.UseProtocolSpecificServers = src.UseProtocolSpecificServers;
                    dst.ProtocolSpecificServers = Convert(src.ProtocolSpecificServers);
                }
                else
                {
                    dst.Server = Convert(src.Server);
                }
                dst.AutoDetect = src.AutoDetect;
                dst.AutoConfigUrl = src.AutoConfigUrl;
                dst.Exceptions = src.Exceptions;
                dst.BypassLocalAddresses = src.BypassLocalAddresses;
            }
            return dst;
        }

        /// <summary>
        /// Only the default printer is carried over, through Convert(CPrinterInfo).
        /// </summary>
        private static EngineDefinitions.PrinterSetting Convert(CPrinterSetting src)
        {
            EngineDefinitions.PrinterSetting dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.PrinterSetting();
                dst.DefaultPrinter = Convert(src.DefaultPrinter);
            }
            return dst;
        }

        /// <summary>
        /// The engine printer takes its path through the constructor.
        /// </summary>
        private static EngineDefinitions.PrinterInfo Convert(CPrinterInfo src)
        {
            EngineDefinitions.PrinterInfo dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.PrinterInfo(src.Path);
            }
            return dst;
        }


        #endregion

        /// <summary>
        /// Unlike the other overloads, this one returns directly instead of through a dst variable.
        /// The result is the same: null for null, else a criteria object built from the network
        /// name and media.
        /// </summary>
        private static EngineDefinitions.NtwkProfCriteria Convert(CNtwkProfCriteria src)
        {
            if (src != null)
            {
                return new EngineDefinitions.NtwkProfCriteria(src.NetworkName, src.Media);
            }
            return null;
        }

        /// <summary>
        /// A null Criteria gives a null dst.Criteria. TargetProfile is copied unchanged.
        /// </summary>
        public static sydeTix.EngineDefinitions.NtwkProfRule Convert(CNtwkProfRule src)
        {
            EngineDefinitions.NtwkProfRule dst = null;
            if (src != null)
            {
                dst = new EngineDefinitions.NtwkProfRule();
                dst.Criteria = Convert(src.Criteria);
                dst.TargetProfile = src.TargetProfile;
            }
            return dst;
        }
    }
}
