/*
 * Converts engine-side data objects (preferences, cookie info, certificates, printers and VPN
 * profiles) into their client-side data-contract types. Every method is a static Convert overload,
 * and the compiler picks one by argument type, so the list and nested-object overloads reuse the
 * single-item ones. Most overloads map null to null and otherwise copy each property onto a new
 * object. The VPN profile overload calls the five option-group overloads to build the whole nested
 * tree. Translate2EngineData holds the matching conversions in the other direction.
 */
using System.Collections.Generic;
using sydeTix.ClientDefinitions;
using sydeTix.EngineDefinitions;

namespace sydeTix.ClientTranslation
{
    public static class Translate2DataContract
    {
        public static CClientPreference Convert(ClientPreference src)
        {
            CClientPreference dst = null;
            if (src != null)
            {
                // The preference is built through its two-argument constructor, passing the name
                // first and then the value, rather than through property setters.
                dst = new CClientPreference(src.PreferenceName, src.PreferenceValue);
            }
            return dst;
        }

        public static CCookieInfo Convert(CookieInfo src)
        {
            CCookieInfo dst = null;
            if (src != null)
            {
                // Only the process ID, cookie and app-data path are set on the new object.
                dst = new CCookieInfo();
                dst.ClientProcessID = src.ClientProcessID;
                dst.Cookie = src.Cookie;
                dst.CurrentUserAppDataPath = src.CurrentUserAppDataPath;
            }
            return dst;
        }

        public static CCertInfo Convert(CertInfo src)
        {
            CCertInfo dst = null;
            if (src != null)
            {
                dst = new CCertInfo();
                dst.IssuedBy = src.IssuedBy;
                dst.IssuedTo = src.IssuedTo;
                dst.SubjectAlternativeName = src.SubjectAlternativeName;
            }
            return dst;
        }

        /// <summary>
        /// Returns null for a null list and a new empty list for an empty one. Each element goes
        /// through the single-certificate overload, so a null element becomes a null entry and the
        /// output keeps the input's length and order. For example, [a, null, b] gives [Ca, null,
        /// Cb].
        /// </summary>
        public static List<CCertInfo> Convert(List<CertInfo> src)
        {
            List<CCertInfo> dst = null;
            if (src != null)
            {
                dst = new List<CCertInfo>();
                src.ForEach(o => dst.Add(Convert(o)));
            }
            return dst;
        }

        /// <summary>
        /// Builds one client entry per printer in input order and always hands back a list object,
        /// even when the input is empty.
        /// </summary>
        public static List<CPrinterInfo> Convert(List<PrinterInfo> src)
        {
            var dst = new List<CPrinterInfo>();
            foreach (var item in src)
            {
                dst.Add(Convert(item));
            }
            return dst;
        }
 
        public static CPrinterInfo Convert(PrinterInfo src)
        {
            // Passes the server first and then the name to the constructor.
            return new CPrinterInfo(src.Server, src.Name);
        }

        /// <summary>
        /// The profile ID and configured type are copied directly. Each of the five option groups
        /// goes to its own overload, so a group that is null stays null in the result while the
        /// others are still converted.
        /// </summary>
        public static CVPNConfig Convert(VPNConfig src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                return new CVPNConfig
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

        public static CVPNConfigLaunchOptions Convert(VPNConfigLaunchOptions src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                // AllowedAutoMediaTypes is copied into a new list, so later changes to the source
                // list do not reach the result. The List constructor throws ArgumentNullException
                // when that source list is null.
                return new CVPNConfigLaunchOptions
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
        /// Each setting travels with its Allow flag as a separate property. The attempt count and
        /// poll interval are copied as plain values.
        /// </summary>
        public static CVPNConfigConnectivityOptions Convert(VPNConfigConnectivityOptions src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                return new CVPNConfigConnectivityOptions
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
        /// Copies gateway selection settings, including INI file content, web URL, auth type and
        /// group credentials, one property at a time.
        /// </summary>
        public static CVPNConfigGatewayOptions Convert(VPNConfigGatewayOptions src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                return new CVPNConfigGatewayOptions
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
        /// Copies the auth method, the Require flags and the credential values such as user name,
        /// password, PIN and realm exactly as given.
        /// </summary>
        public static CVPNConfigAuthOptions Convert(VPNConfigAuthOptions src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                return new CVPNConfigAuthOptions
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
        /// Copies the corporate-network flags together with the warning message and its type.
        /// </summary>
        public static CVPNConfigCorpNwOptions Convert(VPNConfigCorpNwOptions src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                return new CVPNConfigCorpNwOptions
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
