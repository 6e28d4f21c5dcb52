/*
 * Converts client data-contract objects back into engine-side types, as the counterpart of
 * Translate2DataContract. Every method is a static Convert overload chosen by argument type. The
 * list and VPN profile overloads delegate to the single-item and option-group overloads. Most
 * overloads return null for a null source and otherwise build a new object with each property
 * copied across. Certificates are not handled in this direction, while client preferences gain a
 * list overload.
 */
using System.Collections.Generic;
using sydeTix.ClientDefinitions;
using sydeTix.EngineDefinitions;

namespace sydeTix.ClientTranslation
{
    public static class Translate2EngineData
    {
        public static ClientPreference Convert(CClientPreference src)
        {
            ClientPreference dst = null;
            if (src != null)
            {
                // Uses the two-argument constructor in name, value order, as the opposite
                // direction does.
                dst = new ClientPreference(src.PreferenceName, src.PreferenceValue);
            }
            return dst;
        }

        public static CookieInfo Convert(CCookieInfo src)
        {
            CookieInfo dst = null;
            if (src != null)
            {
                // Sets the process ID, cookie and app-data path on a new engine-side cookie
                // object.
                dst = new CookieInfo();
                dst.ClientProcessID = src.ClientProcessID;
                dst.Cookie = src.Cookie;
                dst.CurrentUserAppDataPath = src.CurrentUserAppDataPath;
            }
            return dst;
        }

        /// <summary>
        /// Null in gives null out, and an empty list gives an empty list. Each element is converted
        /// through the single-preference overload, so a null entry stays null at the same position.
        /// For example, [p, null] gives [Pp, null].
        /// </summary>
        public static List<ClientPreference> Convert(List<CClientPreference> src)
        {
            List<ClientPreference> dst = null;
            if (src != null)
            {
                dst = new  List<ClientPreference>();
                src.ForEach(o => dst.Add(Convert(o)));
            }
            return dst;
        }

        /// <summary>
        /// Creates one engine printer per client printer in the same order and always returns a
        /// list object.
        /// </summary>
        public static List<PrinterInfo> Convert(List<CPrinterInfo> src)
        {
            var dst = new List<PrinterInfo>();
            foreach (var item in src)
            {
                dst.Add(Convert(item));
            }
            return dst;
        }
 
        public static PrinterInfo Convert(CPrinterInfo src)
        {
            // The server is passed before the name, matching the constructor used in the opposite
            // direction.
            return new PrinterInfo(src.Server, src.Name);
        }

        /// <summary>
        /// Copies the profile ID and configured type, then converts each option group through its
        /// own overload. A null group therefore stays null without stopping the others.
        /// </summary>
        public static VPNConfig Convert(CVPNConfig src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                return new VPNConfig
                {
                    ProfileID = src.ProfileID,
                    ConfiguredType = src.ConfiguredType,
                    VPNConfigLaunchOptions = Convert(src.VPNConfigLaunchOptions),
                    VPNConfigConnectivityOptions = Convert(src.VPNConfigConnectivityOptions),
                    VPNConfigGatewayOptions = Convert(src.VPNConfigGatewayOptions),
                    VPNConfigAuthOptions = Convert(src.VPNConfigAuthOptions),
                    VPNConfigCorpNwOptions = Convert(src.VPNConfigCorpNwOptions)
                };
            }
        }

        public static VPNConfigLaunchOptions Convert(CVPNConfigLaunchOptions src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                // AllowedAutoMediaTypes gets a fresh list holding the same media types, so the two
                // objects do not share a list instance. A null source list makes the List
                // constructor throw ArgumentNullException.
                return new VPNConfigLaunchOptions
                {
                    AllowAutoConnect = src.AllowAutoConnect,
                    AutoConnect = src.AutoConnect,
                    AllowAutoConnectInheritedConnection = src.AllowAutoConnectInheritedConnection,
                    AutoConnectInheritedConnection = src.AutoConnectInheritedConnection,
                    AllowVPNOnDemand = src.AllowVPNOnDemand,
                    VPNOnDemand = src.VPNOnDemand,
                    AllowedAutoMediaTypes = new List<sydeTix.Constants.EnumMediaType>(src.AllowedAutoMediaTypes)
                };
            }
        }

        /// <summary>
        /// Copies every Allow flag next to its setting, plus the attempt count and monitoring poll
        /// interval.
        /// </summary>
        public static VPNConfigConnectivityOptions Convert(CVPNConfigConnectivityOptions src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                return new VPNConfigConnectivityOptions
                {
                    AllowWaitConnectionTimeout = src.AllowWaitConnectionTimeout,
                    WaitConnectionTimeout = src.WaitConnectionTimeout,
                    AllowAutoReconnect = src.AllowAutoReconnect,
                    AutoReconnect = src.AutoReconnect,
                    NumberOfAttempts = src.NumberOfAttempts,
                    AllowAutoTeardown = src.AllowAutoTeardown,
                    AutoTeardown = src.AutoTeardown,
                    AllowTunnelMonitoring = src.AllowTunnelMonitoring,
                    TunnelMonitoring = src.TunnelMonitoring,
                    MonitoringPollInterval = src.MonitoringPollInterval,
                    AllowDisconnectOnNetworkSwitch = src.AllowDisconnectOnNetworkSwitch,
                    DisconnectOnNetworkSwitch = src.DisconnectOnNetworkSwitch,
                    AllowRunHidden = src.AllowRunHidden,
                    RunHidden = src.RunHidden,
                };
            }
        }

        /// <summary>
        /// Gateway selection, INI file, entry, name, URL, auth type and group credentials are
        /// copied as they are.
        /// </summary>
        public static VPNConfigGatewayOptions Convert(CVPNConfigGatewayOptions src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                return new VPNConfigGatewayOptions
                {
                    AllowGatewaySelection = src.AllowGatewaySelection,
                    GatewaySelection = src.GatewaySelection,
                    DefaultDestination = src.DefaultDestination,
                    AllowGatewayViaIniFile = src.AllowGatewayViaIniFile,
                    GatewayViaIniFile = src.GatewayViaIniFile,
                    IniFileContent = src.IniFileContent,
                    AllowGatewayViaEntry = src.AllowGatewayViaEntry,
                    GatewayViaEntry = src.GatewayViaEntry,
                    Name = src.Name,
                    WebUrl = src.WebUrl,
                    AllowVPNAuthType = src.AllowVPNAuthType,
                    VPNAuthType = src.VPNAuthType,
                    GroupId = src.GroupId,
                    GroupPassword = src.GroupPassword
                };
            }
        }

        /// <summary>
        /// Copies the auth method, the Require flags and the user name, password, domain, PIN,
        /// token PIN and realm values unchanged.
        /// </summary>
        public static VPNConfigAuthOptions Convert(CVPNConfigAuthOptions src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                return new VPNConfigAuthOptions
                {
                    AllowAuthByCertificate = src.AllowAuthByCertificate,
                    AllowMasterAccount = src.AllowMasterAccount,
                    AllowAuthByUserOptions = src.AllowAuthByUserOptions,
                    AuthMethod = src.AuthMethod,
                    AccountName = src.AccountName,
                    RequireUserName = src.RequireUserName,
                    RequireDomain = src.RequireDomain,
                    RequirePassword = src.RequirePassword,
                    RequirePin = src.RequirePin,
                    RequirePasscode = src.RequirePasscode,
                    UserStringFormat = src.UserStringFormat,
                    UserName = src.UserName,
                    Password = src.Password,
                    Domain = src.Domain,
                    Pin = src.Pin,
                    TokenPin = src.TokenPin,
                    AllowRealm = src.AllowRealm,
                    Realm = src.Realm
                };
            }
        }

        /// <summary>
        /// Carries the corporate-network flags and the warning message with its type across to the
        /// engine-side object.
        /// </summary>
        public static VPNConfigCorpNwOptions Convert(CVPNConfigCorpNwOptions src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                return new VPNConfigCorpNwOptions
                {
                    AllowVpnOnCorpNetwork = src.AllowVpnOnCorpNetwork,
                    VpnOnCorpNetwork = src.VpnOnCorpNetwork,
                    AllowVpnOnCorpNetworkWithMessage = src.AllowVpnOnCorpNetworkWithMessage,
                    VpnOnCorpNetworkWithMessage = src.VpnOnCorpNetworkWithMessage,
                    WarningMessage = src.WarningMessage,
                    WarningMessageType = src.WarningMessageType
                };
            }
        }
    }
}
