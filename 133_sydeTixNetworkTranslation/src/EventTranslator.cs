#region Imports
using System;
using System.Collections.Generic;
using System.Text;
using sydeTix.EventDispatchAndSink;
using Client = sydeTix.ClientDefinitions;
using Mobility = sydeTix.EngineDefinitions;
using TranslationBase = sydeTix.TranslationBase;
using TranslationNetworkStructs = sydeTix.NetworkStructs;
#endregion
    
// Wrapper namespace
namespace sydeTix.NetworkTranslation
{
	#region Event Translator class
    /// <summary>
    /// Represents event translator
    /// </summary>
    public class EventTranslator : IEventTranslator, TranslationBase.ITranslator
    {
        #region Translator

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the EventTranslator class.
        /// </summary>
        public EventTranslator()
        {
        }

        #endregion
		

		#region Event conversions Mobility to Client
        /// <summary>
        /// Converts the specified mobility event args to client event args.
        /// </summary>
        /// <param name="eArgs">The mobility event args.</param>
        /// <returns>The converted event args to client event args</returns>
        public Client.CScannedNetworkArg Convert(Mobility.ScannedNetworkArg eArgs)
        {
            Client.CScannedNetworkArg clientEvent = new Client.CScannedNetworkArg();

            clientEvent.Name = eArgs.Name;
            clientEvent.NewNetworkCount = eArgs.NewNetworkCount;

            Client.CNetwork clientNet;
            foreach (Mobility.OpenMobileNetwork omn in eArgs.AvailableNetwork)
            {
                // Each scanned network is converted on its own. A null entry becomes a null
                // element in AvailableNetwork, and a null AvailableNetwork on the event throws.
                // This adds to the list CScannedNetworkArg already holds.
                clientNet = Translate2ClientContract.Convert(omn);
                clientEvent.AvailableNetwork.Add(clientNet);
            }

            return clientEvent;
        }

        /// <summary>
        /// Converts the specified UsageMeterEventArg to the corresponding CUsageMeterEventArg.
        /// </summary>
        /// <param name="args">The UsageMeterEventArg to convert.</param>
        /// <returns>
        /// The CUsageMeterEventArg.
        /// </returns>
        public Client.CUsageMeterEventArg Convert(Mobility.UsageMeterEventArg args)
        {
            List<Client.CUsageMeterData> cAccData = new List<Client.CUsageMeterData>();
            // The meters are converted one by one into a new list, so the client event never
            // shares the engine's list. Null entries come through as nulls, and a null
            // UsageMeterList throws.
            foreach (Mobility.UsageMeterData ad in args.UsageMeterList)
            {
                Client.CUsageMeterData clientConMethod = Translate2ClientContract.Convert(ad);
                cAccData.Add(clientConMethod);
            }

            return new Client.CUsageMeterEventArg(cAccData, args.TimeStamp);
        }
        #endregion

        #region Event conversions Client to Mobility

        /// <summary>
        /// Converts the specified client event arg to mobility event arg.
        /// </summary>
        /// <param name="cArgs">The client event args.</param>
        /// <returns>The converted mobility Event Args</returns>
        public Mobility.UsageMeterRegEventArg Convert(Client.CUsageMeterRegEventArg cArgs)
        {
            // Only the registration flag goes across. This and the opposite Convert below are each
            // other's inverse, so registration events can travel both ways.
            Mobility.UsageMeterRegEventArg newArgs = new Mobility.UsageMeterRegEventArg(cArgs.IsReg);

            return newArgs;
        }

        /// <summary>
        /// Converts the specified UsageMeterRegEventArg to the corresponding CUsageMeterRegEventArg.
        /// </summary>
        /// <param name="args">The UsageMeterRegEventArg to convert.</param>
        /// <returns>
        /// The CUsageMeterRegEventArg.
        /// </returns>
        public Client.CUsageMeterRegEventArg Convert(Mobility.UsageMeterRegEventArg args)
        {
            return new Client.CUsageMeterRegEventArg(args.IsReg);
        }




        #endregion


        #endregion
    }
	#endregion


    #region Common Translator class

    /// <summary>
    /// Represents common translator
    /// </summary>
    public static class Translate2ClientContract
    {
        #region Convert Network

        /// <summary>
        /// Converts the specified mobility network to the corresponding client network.
        /// </summary>
        /// <param name="src">The src (mobility network).</param>
        /// <returns>The client network.</returns>
        public static Client.CNetwork Convert(Mobility.OpenMobileNetwork src)
        {
            // Returns null for null input, as every Convert here does. The client network is built
            // with the unique id from the source, and ConvertNetwork then fills everything else,
            // so it always gets a non-null source.
            Client.CNetwork dst = null;

            if (src != null)
            {
                dst = new Client.CNetwork(src.GetUniqueNetworkId());
                ConvertNetwork(src, dst);
            }

            return dst;
        }

        #endregion

        #region Convert AnnotationItem

        /// <summary>
        /// Converts the specified mobility AnnotationItem instance to the corresponding client AnnotationItem instance.
        /// </summary>
        /// <param name="src">The src (mobility AnnotationItem).</param>
        /// <returns>The converted client CAnnotationItem.</returns>
        public static Client.CAnnotationItem Convert(Mobility.AnnotationItem src)
        {
            Client.CAnnotationItem dst = null;
            if (src != null)
            {
                dst = new Client.CAnnotationItem();
                dst.AnnotationId = src.AnnotationId;
                dst.LocaleID = src.LocaleID;
                dst.Type = src.Type;
                dst.Value = src.Value;
            }
            return dst;
        }

        #endregion

        #region Convert List<OpenMobileNetwork>

        /// <summary>
        /// Converts the specified mobility network list to the corresponding client network list.
        /// </summary>
        /// <param name="src">The src (mobility network list).</param>
        /// <returns>The client network list.</returns>
        public static List<Client.CNetwork> Convert(List<Mobility.OpenMobileNetwork> src)
        {
            List<Client.CNetwork> dst = null;

            if (src != null)
            {
                dst = new List<Client.CNetwork>();
                // The client list keeps the same order and count as the source. Null entries stay
                // as null elements, and an empty source gives an empty list, not null.
                src.ForEach((o) => { dst.Add(Convert(o)); });
            }

            return dst;
        }

        #endregion

        #region Convert Dictionary<string, AnnotationItem>

        /// <summary>
        /// Converts the specified mobility annotation item dictionary to the corresponding client annotation item dictionary.
        /// </summary>
        /// <param name="src">The src (mobility annotation item dictionary).</param>
        /// <returns>The converted client annotation item dictionary.</returns>
        public static Dictionary<string, Client.CAnnotationItem> Convert(Dictionary<string, Mobility.AnnotationItem> src)
        {
            Dictionary<string, Client.CAnnotationItem> dic = null;
            if (src != null)
            {
                dic = new Dictionary<string, Client.CAnnotationItem>();
                // Keys are kept as they are, and each value is converted on its own. A null value
                // maps to a null client item. Since dic is new, the indexer only adds and never
                // overwrites.
                foreach (string key in src.Keys)
                {
                    dic[key] = Convert(src[key]);
                }
            }
            return dic;
        }
        #endregion

        #region Convert NetworkProfile
        /// <summary>
        /// Converts the specified mobility network profile to the corresponding client network profile.
        /// </summary>
        /// <param name="src">The src (mobility network profile).</param>
        /// <returns>The client network profile.</returns>
        public static Client.CNetworkProfile Convert(Mobility.NetworkProfile src)
        {
            Client.CNetworkProfile dst = null;

            // The runtime type decides the branch, so a campus profile passed in as a plain
            // NetworkProfile still gets its campus fields. A null src is not a
            // CampusNetworkProfile and falls to the generic path, which returns null.
            if (src is Mobility.CampusNetworkProfile)
            {
                dst = Convert((Mobility.CampusNetworkProfile)src);
            }
            else
            {
                dst = Convert<Client.CNetworkProfile>(src);
            }

            return dst;
        }

        #endregion

        #region Convert CampusNetworkProfile
        /// <summary>
        /// Converts the specified mobility campus network profile to the corresponding client campus network profile.
        /// </summary>
        /// <param name="src">The src (mobility campus network profile).</param>
        /// <returns>The client campus network profile.</returns>
        public static Client.CCampusNetworkProfile Convert(Mobility.CampusNetworkProfile src)
        {
            // The shared profile fields are filled by the generic helper first. dst is null only
            // when src is null, so the check below also guards the reads from src.
            Client.CCampusNetworkProfile dst = Convert<Client.CCampusNetworkProfile>(src);

            if (dst != null)
            {
                dst.ConnectionMethod = src.ConnectionMethod;

                dst.IsExternalProfile = src.IsExternalProfile;

                dst.IsConvertibleProfile = src.IsConvertibleProfile;

                dst.IsDeletableProfile = src.IsDeletableProfile;
            }

            return dst;
        }

        #endregion

        #region Convert CampusConMethod

        /// <summary>
        /// Converts the specified mobility campus connection method to the corresponding client campus connection method.
        /// </summary>
        /// <param name="src">The src (mobility campus connection method).</param>
        /// <returns>The client campus connection method.</returns>
        public static Client.CCampusConMethod Convert(Mobility.CampusConMethod src)
        {
            Client.CCampusConMethod dst = null;

            if (src != null)
            {
                dst = new Client.CCampusConMethod();

                dst.Name = src.Name;
                // Tunnel identities, the machine certificate and PAC usage go through their own
                // null-tolerant Converts, so unset parts stay null rather than throwing.
                dst.AuthProtocol = Convert(src.AuthProtocol);
                dst.CredentialSource = src.CredentialSource;
                dst.AccountName = src.AccountName;
                dst.InnerTunnelIdentity = Convert(src.InnerTunnelIdentity);
                dst.OuterTunnelIdentity = Convert(src.OuterTunnelIdentity);

                // AddRange appends to the list the new CCampusConMethod already holds, so
                // TrustedCAList must not be null on either side. A null src.TrustedCAList makes
                // AddRange throw ArgumentNullException.
                dst.TrustedCAList.AddRange(src.TrustedCAList);
                dst.ValidateServerCertificate = src.ValidateServerCertificate;
                dst.FastReconnect = src.FastReconnect;
                // ServerNames is assigned, not copied item by item as TrustedCAList is, so
                // whatever object this property holds is now shared by the source and the client
                // method.
                dst.ServerNames = src.ServerNames;
                dst.ValidateServerNames = src.ValidateServerNames;

                dst.MachineCertificate = Convert(src.MachineCertificate);

                dst.AuthenticationMode = src.AuthenticationMode;

                dst.PACUsage = Convert(src.PACUsage);

                dst.TrustAnyCA = src.TrustAnyCA;

                dst.CertPhysicalLocation = src.CertPhysicalLocation;
                // The user certificate goes to exactly one of the two client slots. Only the
                // exact, case-sensitive string "SmartCard" picks SmartCardUserCertificate. A null
                // or any other location, "smartcard" included, picks LocalUserCertificate, and the
                // slot not chosen is left unset.
                if (src.CertPhysicalLocation != null && src.CertPhysicalLocation.Equals("SmartCard"))
                {
                    dst.SmartCardUserCertificate = Convert(src.UserCertificate);
                }
                else
                {
                    dst.LocalUserCertificate = Convert(src.UserCertificate);
                }
            }

            return dst;
        }

        #endregion

        #region Convert CampusTunnelIdentity

        /// <summary>
        /// Converts the specified mobility campus tunnel identity to the corresponding client campus tunnel identity.
        /// </summary>
        /// <param name="src">The src (mobility campus tunnel identity).</param>
        /// <returns>The client campus tunnel identity.</returns>
        public static Client.CCampusTunnelIdentity Convert(Mobility.CampusTunnelIdentity src)
        {
            Client.CCampusTunnelIdentity dst = null;

            if (src != null)
            {
                dst = new Client.CCampusTunnelIdentity();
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

        #endregion

        #region Convert CampusAuthProtocol
        /// <summary>
        /// Converts the specified mobility campus authentication protocol to the corresponding client campus authentication protocol.
        /// </summary>
        /// <param name="src">The src (mobility campus authentication protocol).</param>
        /// <returns>The client campus authentication protocol.</returns>
        public static Client.CCampusAuthProtocol Convert(Mobility.CampusAuthProtocol src)
        {
            Client.CCampusAuthProtocol dst = null;

            if (src != null)
            {
                dst = new Client.CCampusAuthProtocol();

                dst.Name = src.Name;
                dst.AuthFields = src.AuthFields;
                dst.AuthenticationModes = src.AuthenticationModes;
                dst.TrustCAinUserStore = src.TrustCAinUserStore;

                // The credential sources are appended to the existing client list. The tunnel
                // identity lists are walked with ForEach, so a null list on the source throws
                // here. A null entry becomes a null client identity through the null-tolerant
                // tunnel identity Convert.
                dst.CredentialSourceList.AddRange(src.CredentialSourceList);
                src.InnerTunnelIdentities.ForEach((o) => { dst.InnerTunnelIdentities.Add(Convert(o)); });
                src.OuterTunnelIdentities.ForEach((o) => { dst.OuterTunnelIdentities.Add(Convert(o)); });

                // The PAC Convert already returns null for null input, so this check only keeps
                // dst.PACConfig at whatever CCampusAuthProtocol starts with instead of writing
                // null over it.
                if (src.PACConfig != null)
                {
                    dst.PACConfig = Convert(src.PACConfig);
                }

                dst.CertPhysicalLocations = src.CertPhysicalLocations;
            }

            return dst;
        }
        #endregion

        #region Convert PACConfig
        /// <summary>
        /// Convert the specified mobility PAC configuration to the corresponding client PAC configuration.
        /// </summary>
        /// <param name="src">The source mobility PAC configuration.</param>
        /// <returns>The client PAC configuration.</returns>
        private static Client.CPACConfig Convert(Mobility.PACConfig src)
        {
            Client.CPACConfig dst = null;

            if (src != null)
            {
                dst = new Client.CPACConfig();

                //Convert auto mode

                src.ProvisionModes.AutoMode.Types.ForEach((o) => { dst.ProvisionModes.AutoMode.Types.Add(o); });

                //Convert manual mode

                if (src.ProvisionModes.ManualMode != null)
                {
                    dst.ProvisionModes.ManualMode = new Client.CPACManualMode();
                }
            }

            return dst;
        }
        #endregion

        #region Convert UserInfo
        /// <summary>
        /// Converts the specified mobility user info to the corresponding client user info.
        /// </summary>
        /// <param name="src">The src (mobility user info).</param>
        /// <returns>The client user info.</returns>
        public static Client.CUserInfo Convert(Mobility.UserInfo src)
        {
            Client.CUserInfo dst = null;

            if (src != null)
            {
                dst = new Client.CUserInfo();

                dst.DomainName = src.DomainName;
                // KeyInfo is read on both sides without a check, so a UserInfo with null KeyInfo
                // throws here. The key and its index are copied field by field onto the client's
                // own KeyInfo object.
                dst.KeyInfo.Key = src.KeyInfo.Key;
                dst.KeyInfo.KeyIndex = src.KeyInfo.KeyIndex;
                dst.Password = src.Password;
                dst.UserName = src.UserName;
                dst.AccountName = src.AccountName;
            }

            return dst;
        }
        #endregion

        #region Convert AutoConnectSettings
        /// <summary>
        /// Converts the specified mobility auto connect settings to the corresponding client auto connect settings.
        /// </summary>
        /// <param name="src">The src (mobility auto connect settings).</param>
        /// <returns>The client auto connect settings</returns>
        public static Client.CAutoConnectSettings Convert(Mobility.AutoConnectSettings src)
        {
            Client.CAutoConnectSettings dst = null;

            if (src != null)
            {
                dst = new Client.CAutoConnectSettings();
                dst.AutoConnectToWiFiNetworksEnabled = src.AutoConnectToWiFiNetworksEnabled;
                dst.AutoConnectToMBNetworksEnabled = src.AutoConnectToMBNetworksEnabled;
                dst.IsWiFiPreferredOverMB = src.IsWiFiPreferredOverMB;
                dst.AllowEditWiFiSetting = src.AllowEditWiFiSetting;
                dst.AllowEditMBSetting = src.AllowEditMBSetting;
            }

            return dst;
        }
        #endregion

        #region Convert CampusAuthProtocol List

        /// <summary>
        /// Converts each campus authentication protocol in order. Null input gives null, and an
        /// empty list gives an empty list.
        /// </summary>
        public static List<Client.CCampusAuthProtocol> Convert(List<Mobility.CampusAuthProtocol> src)
        {
            List<Client.CCampusAuthProtocol> dst = null;

            if (src != null)
            {
                dst = new List<Client.CCampusAuthProtocol>();
                src.ForEach((o) => { dst.Add(Convert(o)); });
            }

            return dst;
        }

        #endregion        

        #region Convert ClientPreference

        /// <summary>
        /// Converts the specified mobility client preference to the corresponding client client preference.
        /// </summary>
        /// <param name="src">The src (mobility client preference).</param>
        /// <returns>The client client preference.</returns>
        public static Client.CClientPreference Convert(Mobility.ClientPreference src)
        {
            Client.CClientPreference dst = null;

            if (src != null)
            {
                // The client preference takes its name and value only through its constructor.
                dst = new Client.CClientPreference(src.PreferenceName, src.PreferenceValue);
            }

            return dst;
        }

        #endregion

        #region Convert CPACUsage

        /// <summary>
        /// Converts the specified mobility PAC usage to the corresponding client PAC usage.
        /// </summary>
        /// <param name="src">The src (mobility PAC usage).</param>
        /// <returns>The client PAC usage.</returns>
        public static Client.CPACUsage Convert(Mobility.PACUsage src)
        {
            Client.CPACUsage dst = null;
            if (src != null)
            {
                dst = new Client.CPACUsage();
                dst.Enabled = src.Enabled;
                // A null provisioning gives a null client provisioning, and Enabled is still
                // copied.
                dst.Provisioning = Convert(src.Provisioning);
            }

            return dst;
        }

        #endregion

        #region Convert CPACProvisioning

        /// <summary>
        /// Converts the specified mobility PAC provisioning to the corresponding client PAC provisioning.
        /// </summary>
        /// <param name="src">The src (mobility PAC provisioning).</param>
        /// <returns>The client PAC provisioning.</returns>
        public static Client.CPACProvisioning Convert(Mobility.PACProvisioning src)
        {
            Client.CPACProvisioning dst = null;
            if (src != null)
            {
                dst = new Client.CPACProvisioning();
                dst.Mode = src.Mode;
                dst.ServerAuthentication = src.ServerAuthentication;
            }
            return dst;
        }

        #endregion

        #region Convert CertInfo

        /// <summary>
        /// Converts the specified mobility cert info to the corresponding client cert info.
        /// </summary>
        /// <param name="src">The src (mobility cert info).</param>
        /// <returns>The client cert info.</returns>
        public static Client.CCertInfo Convert(Mobility.CertInfo src)
        {
            Client.CCertInfo dst = null;
            if (src != null)
            {
                dst = new Client.CCertInfo();

                dst.IssuedBy = src.IssuedBy;
                dst.IssuedTo = src.IssuedTo;
                dst.SubjectAlternativeName = src.SubjectAlternativeName;
            }

            return dst;
        }

        #endregion

        #region Convert List<UsageMeterData>
        /// <summary>
        /// Converts the specified mobility UsageMeterData list to the corresponding client UsageMeterData list.
        /// </summary>
        /// <param name="src">The src (mobility UsageMeterData list).</param>
        /// <returns>The client UsageMeterData list.</returns>
        public static List<Client.CUsageMeterData> Convert(List<Mobility.UsageMeterData> src)
       {
            List<Client.CUsageMeterData> dst = null;

            if (src != null)
            {
                dst = new List<Client.CUsageMeterData>();
                src.ForEach((o) => { dst.Add(Convert(o)); });
            }

           return dst;
       }
        #endregion

        #region Convert UsageMeterData

        /// <summary>
        /// Converts the specified mobility UsageMeterData to the corresponding client UsageMeterData.
        /// </summary>
        /// <param name="src">The src (mobility UsageMeterData).</param>
        /// <returns>The client UsageMeterData.</returns>
        public static Client.CUsageMeterData Convert(Mobility.UsageMeterData src)
        {
            Client.CUsageMeterData dst = null;
            if (src != null)
            {
                dst = new Client.CUsageMeterData();
                // Byte counts and billing dates are copied as they are. No limit is checked
                // against BytesUsed here.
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
        #endregion

        #region Convert List<UserUsageAlert>
        /// <summary>
        /// Converts the specified list mobility user usage alert collection to the corresponding list client user usage alert collection.
        /// </summary>
        /// <param name="src">The src (mobility user usage alert list).</param>
        /// <returns>The list client user usage alert.</returns>
        public static List<Client.CUserUsageAlert> Convert(List<Mobility.UserUsageAlert> src)
        {
            List<Client.CUserUsageAlert> dst = null;

            if (src != null)
            {
                dst = new List<Client.CUserUsageAlert>();
                src.ForEach((o) => { dst.Add(Convert(o)); });
            }

            return dst;
        }
        #endregion

        #region Convert UserUsageAlert
        /// <summary>
        /// Converts the specified mobility usage alert to the corresponding client usage alert.
        /// </summary>
        /// <param name="src">The src (mobility user usage alert).</param>
        /// <returns>The client user usage alert.</returns>
        public static Client.CUserUsageAlert Convert(Mobility.UserUsageAlert src)
        {
            Client.CUserUsageAlert dst = null;

            if (src != null)
            {
                // The user and admin limits and warnings are copied field for field with no check,
                // so any order between limit and warnings is whatever the engine supplies.
                // NetworkNames is assigned, so both sides hold the same object.
                dst = new Client.CUserUsageAlert()
                {
                    UsageDataSource = src.UsageDataSource,
                    NetworkNames = src.NetworkNames,
                    GracePeriod = src.GracePeriod,
                    HighBandwidth = src.HighBandwidth,
                    IncrementalWarning = src.IncrementalWarning,
                    InitialWarning = src.InitialWarning,
                    LimitPerMonth = src.LimitPerMonth,
                    PerMinute = src.PerMinute,
                    StartBillingPeriod = src.StartBillingPeriod,
                    WarnAfterMonthlyLimit = src.WarnAfterMonthlyLimit,

                    AdminLimitPerMonth = src.AdminLimitPerMonth,
                    AdminInitialWarning = src.AdminInitialWarning,
                    AdminIncrementalWarning = src.AdminIncrementalWarning,
                    AdminStartBillingPeriod = src.AdminStartBillingPeriod,
                };
            }

            return dst;
        }
        #endregion

        #region Convert UserNtwkProf

        /// <summary>
        /// Converts the specified mobility User Ntwk Prof to the corresponding client User Ntwk Prof.
        /// </summary>
        /// <param name="src">The src (mobility User Ntwk Prof).</param>
        /// <returns>The client User Ntwk Prof.</returns>
        public static Client.CUserNtwkProf Convert(Mobility.UserNtwkProf src)
        {
            Client.CUserNtwkProf dst = null;
            if (src != null)
            {
                dst = new Client.CUserNtwkProf();
                dst.Name = src.Name;
                dst.HomeNetwork = src.HomeNetwork;
                dst.DisableVPNAutoConnect = src.DisableVPNAutoConnect;
                dst.DisableAutoConnect = src.DisableAutoConnect;
                dst.PhoneOrMifiNetwork = src.PhoneOrMifiNetwork;
                dst.PrinterSetting = Convert(src.PrinterSetting);
                dst.ProxySetting = Convert(src.ProxySetting);
                dst.CanDelete = src.CanDelete;
                dst.CanModify = src.CanModify;
                dst.IsDefault = src.IsDefault;
            }

            return dst;
        }
        #endregion

        #region Convert List<NtwkProfRule>
        /// <summary>
        /// Converts the specified mobility network profiles rules to the corresponding client network profile rules.
        /// </summary>
        /// <param name="src">The src (mobility network profiles rules).</param>
        /// <returns>The client network profile rules.</returns>
        public static List<Client.CNtwkProfRule> Convert(List<Mobility.NtwkProfRule> src)
        {
            List<Client.CNtwkProfRule> dst = null;

            if (src != null)
            {
                dst = new List<Client.CNtwkProfRule>();
                src.ForEach((o) => { dst.Add(Convert(o)); });
            }

            return dst;
        }
        #endregion

        #region sydeTix Internal members

        /// <summary>
        /// Converts the specified mobility network to the corresponding client network.
        /// </summary>
        /// <param name="src">The src (mobility network).</param>
        /// <param name="dst">The dst (client network).</param>
        private static void ConvertNetwork(Mobility.OpenMobileNetwork src, Client.CNetwork dst)
        {
            dst.Account = src.DirAccount;
            dst.Allowed2Connect = src.Allowed2Connect;
            dst.Allowed2Disconnect = src.Allowed2Disconnect;
            dst.EnableNetwork = src.EnableNetwork;

            // src.Network and src.ConnectionQualityParams are read without a null check, so a
            // network without them throws here and not in the media switch below.
            dst.ConnectionState = src.Network.ConnectionState;
            dst.ConnectionQuality = src.ConnectionQualityParams.Grade;
            dst.UploadDataRate = src.ConnectionQualityParams.UploadDataRate;
            dst.DownloadDataRate = src.ConnectionQualityParams.DownloadDataRate;
            dst.Latency = src.ConnectionQualityParams.Latency;

            switch (src.MediaType)
            {
                case Constants.EnumMediaType.WiFi:
                    {
                        // Only this case reads the Is8021x, IsNonBroadcast and SecurityType
                        // members, so these fields keep whatever CNetwork starts with on Ethernet
                        // and mobile broadband networks. The "as" cast yields null when
                        // src.Network is not a WiFiNetwork, so the next line throws
                        // NullReferenceException, and the direct cast on the line after would
                        // throw InvalidCastException.
                        TranslationNetworkStructs.WiFiNetwork wn = src.Network as TranslationNetworkStructs.WiFiNetwork;
                        dst.Is8021x = wn.Is8021x;
                        dst.IsNonBroadcast = ((TranslationNetworkStructs.WiFiNetwork)(src.Network)).IsNonBroadcast();
                        dst.SecurityType = wn.SecurityType;
                        break;
                    }
                case Constants.EnumMediaType.Ethernet:
                    {
                        // Ethernet networks fill only Is8021x and IsRestrictedNetwork here. If
                        // src.Network is not an EthernetNetwork, "as" gives null and the next line
                        // throws NullReferenceException.
                        TranslationNetworkStructs.EthernetNetwork en = src.Network as TranslationNetworkStructs.EthernetNetwork;
                        dst.Is8021x = en.Is8021x;
                        dst.IsRestrictedNetwork = en.IsRestrictedNetwork;
                        break;
                    }
                case Constants.EnumMediaType.MobileData:
                    {
                        // Only mobile broadband networks carry the network number, roaming status
                        // and the radio readings (RSCP, RSSI, EcIO, RSRP, RSRQ). A network that is
                        // not an MBNetwork gives null here and throws on the next line.
                        TranslationNetworkStructs.MBNetwork mb = src.Network as TranslationNetworkStructs.MBNetwork;

                        dst.NetworkNumber = mb.NetworkNumber;
                        dst.FriendlyNetworkType = mb.FriendlyNetworkType;
                        dst.RoamingStatus = mb.RoamingStatus;
                        dst.RSCP = mb.RSCP;
                        dst.RSSI = mb.RSSI;
                        dst.EcIO = mb.EcIO;
                        dst.RSRP = mb.RSRP;
                        dst.RSRQ = mb.RSRQ;
                        break;
                    }
                // Any other media type copies no media-specific field, and the common fields below
                // are still filled.
                default:
                    break;
            }

            dst.NetworkIcon = src.DirIcon;
            dst.NetworkProvider = src.NetworkProvider;
            dst.VenueDescription = src.VenueDescription;
            dst.VenueId = src.VenueId;
            dst.VenueType = src.VenueType;
            dst.SignalStrength = src.SignalStrength;
            dst.SignalStrengthBars = src.SignalStrengthBars;
            dst.OCN = src.OCN;
            dst.AllowAutoConnect = src.AllowAutoConnect;

            dst.DisplayName = src.DisplayName;
            dst.HomeNetwork = src.HomeNetwork;
            dst.AllowVPNAutoConnect = src.AllowVPNAutoConnect;
            dst.PhoneOrMifiNetwork = src.PhoneOrMifiNetwork;

            // A null annotation list on the source is skipped, so the client network keeps
            // whatever AnnotationItemList CNetwork starts with. Each element goes through the
            // null-tolerant AnnotationItem Convert, so a null entry is added as null.
            if (src.AnnotationItemList != null)
            {
                foreach (Mobility.AnnotationItem item in src.AnnotationItemList)
                {
                    dst.AnnotationItemList.Add(Convert(item));
                }
            }
        }

        /// <summary>
        /// Converts the specified mobility network profile to the corresponding client network profile.
        /// </summary>
        /// <typeparam name="T">specific client network profile type.</typeparam>
        /// <param name="src">The src (mobility network profile).</param>
        /// <returns>The client network profile.</returns>
        private static T Convert<T>(Mobility.NetworkProfile src)
            where T : Client.CNetworkProfile, new()
        {
            // Fills the fields common to every profile type for whatever client profile type T is
            // asked for. The new() constraint lets campus and plain profiles share this code, and
            // null input gives null output.
            T dst = null;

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

        #region ServerAddress

        /// <summary>
        /// Converts the specified mobility server address to the corresponding client server address.
        /// </summary>
        /// <param name="src">The src (mobility server address).</param>
        /// <returns>The client server address.</returns>
        private static Client.CServerAddress Convert(Mobility.ServerAddress src)
        {
            Client.CServerAddress dst = null;

            if (src != null)
            {
                dst = new Client.CServerAddress();
                dst.Hostname = src.Hostname;
                dst.Port = src.Port;
            }

            return dst;
        }

        #endregion

        #region ProtocolSpecificServers

        /// <summary>
        /// Converts the specified mobility protocol specific servers to the corresponding client protocol specific servers.
        /// </summary>
        /// <param name="src">The src (mobility protocol specific servers).</param>
        /// <returns>The client protocol specific servers.</returns>
        private static Client.CProtocolSpecificServers Convert(Mobility.ProtocolSpecificServers src)
        {
            Client.CProtocolSpecificServers dst = null;

            if (src != null)
            {
                dst = new Client.CProtocolSpecificServers();

                // Each protocol server converts on its own, so an unset server stays null and does
                // not block the others.
                dst.HttpServer = Convert(src.HttpServer);
                dst.HttpsServer = Convert(src.HttpsServer);
                dst.FtpServer = Convert(src.FtpServer);
                dst.SocksServer = Convert(src.SocksServer);
            }

            return dst;
        }

        #endregion

        #region ProxySetting

        /// <summary>
        /// Converts the specified mobility proxy setting to the corresponding client proxy setting.
        /// </summary>
        /// <param name="src">The src (mobility proxy setting).</param>
        /// <returns>The client proxy setting.</returns>
        private static Client.CProxySetting Convert(Mobility.ProxySetting src)
        {
            Client.CProxySetting dst = null;

            if (src != null)
            {
                dst = new Client.CProxySetting();

                dst.State = src.State;

                // Only one of the two server forms is copied. With protocol-specific servers on,
                // ProtocolSpecificServers is filled and Server is left unset. With it off, only
                // Server is filled, and UseProtocolSpecificServers is not written, so it keeps the
                // CProxySetting default.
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

        #endregion

        #region PrinterSetting

        /// <summary>
        /// Converts the specified mobility printer setting to the corresponding client printer setting.
        /// </summary>
        /// <param name="src">The src (mobility printer setting).</param>
        /// <returns>The client printer setting.</returns>
        private static Client.CPrinterSetting Convert(Mobility.PrinterSetting src)
        {
            Client.CPrinterSetting dst = null;
            if (src != null)
            {
                dst = new Client.CPrinterSetting();

                dst.DefaultPrinter = Convert(src.DefaultPrinter);
            }
            return dst;
        }

        #endregion

        #region PrinterInfo

        /// <summary>
        /// Converts the specified mobility printer info to the corresponding client printer info.
        /// </summary>
        /// <param name="src">The src (mobility printer info).</param>
        /// <returns>The client printer info.</returns>
        private static Client.CPrinterInfo Convert(Mobility.PrinterInfo src)
        {
            Client.CPrinterInfo dst = null;

            if (src != null)
            {
                // The printer's Path is the only data carried, given to the CPrinterInfo
                // constructor.
                dst = new Client.CPrinterInfo(src.Path);
            }

            return dst;
        }

        #endregion

        #region NtwkProfCriteria
        /// <summary>
        /// Converts the specified mobility network profile criteria to the corresponding client network profile criteria.
        /// </summary>
        /// <param name="src">The src (mobility network profile criteria).</param>
        /// <returns>The client network profile criteria.</returns>
        private static Client.CNtwkProfCriteria Convert(Mobility.NtwkProfCriteria src)
        {
            Client.CNtwkProfCriteria dst = null;
            if (src != null)
            {
                dst = new Client.CNtwkProfCriteria();
                dst.NetworkName = src.NetworkName;
                dst.Media = src.Media;
            }

            return dst;
        }
        #endregion

        #region NtwkProfRule

        /// <summary>
        /// Converts the specified mobility network profile rule to the corresponding client network profile rule.
        /// </summary>
        /// <param name="src">The src (mobility network profile rule).</param>
        /// <returns>The client network profile rule.</returns>
        private static Client.CNtwkProfRule Convert(Mobility.NtwkProfRule src)
        {
            Client.CNtwkProfRule dst = null;

            if (src != null)
            {
                dst = new Client.CNtwkProfRule();
                // A null criteria comes through as a null client criteria, and TargetProfile is
                // copied as it is.
                dst.Criteria = Convert(src.Criteria);
                dst.TargetProfile = src.TargetProfile;
            }

            return dst;
        }

        #endregion

        #endregion
    }
    #endregion
}
