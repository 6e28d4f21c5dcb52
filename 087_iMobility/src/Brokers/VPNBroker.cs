/*
 * Converts VPN configurations and their five option groups (launch, connectivity, gateway,
 * authentication and corporate-network) between the sydeTix client-definition types and the
 * iMobility model types. The top-level Convert for each direction builds the whole object tree by
 * calling the matching option-group overload, and each of those returns null for null input.
 * Inbound conversion reads two caller-set properties: SupportedVPNs supplies the display name, and
 * DefaultAccount fills an empty master account, so both should be set before converting. Both
 * directions also overwrite some copied values with fixed defaults: gateway choices inbound, and
 * auto-connect, on-demand, credential requirements and corporate-network use outbound.
 */
using System.Collections.Generic;
using iMobility.Model;
using sydeTix.Constants;

namespace iMobility.Brokers
{
    internal class VPNBroker
    {
        #region Properties

        /// <summary>
        /// Maps a VPN type to the name shown for it. Inbound conversion looks up ConfiguredType
        /// here and leaves Name unset when the type is missing or the dictionary is null.
        /// </summary>
        public Dictionary<EnumVPNType, string> SupportedVPNs { get; set; }

        /// <summary>
        /// Account name used for inbound auth options that allow a master account but carry no
        /// account name.
        /// </summary>
        public string DefaultAccount { get; set; }

        #endregion Properties

        #region Convert

        /// <summary>
        /// Returns null for null input. After copying, Name is filled from SupportedVPNs, and for
        /// the listed VPN types the gateway defaults overwrite whatever GatewaySelection,
        /// GatewayViaEntry or Name the source held.
        /// </summary>
        public VPNConfig Convert(sydeTix.ClientDefinitions.CVPNConfig src)
        {
            VPNConfig dest = null;

            if (src != null)
            {
                // Each option group goes through its own overload first, so a null group in the
                // source stays null here and the gateway defaults below are skipped.
                dest = new VPNConfig
                {
                    ProfileID = src.ProfileID,
                    ConfiguredType = src.ConfiguredType,
                    VPNConfigLaunchOptions = Convert(src.VPNConfigLaunchOptions),
                    VPNConfigConnectivityOptions = Convert(src.VPNConfigConnectivityOptions),
                    VPNConfigGatewayOptions = Convert(src.VPNConfigGatewayOptions),
                    VPNConfigAuthOptions = Convert(src.VPNConfigAuthOptions),
                    VPNConfigCorpNwOptions = Convert(src.VPNConfigCorpNwOptions)
                };

                string backendName;
                // TryGetValue keeps a missing type from throwing, and the null check lets the
                // broker run without a dictionary; in both cases Name keeps the model's default.
                if (SupportedVPNs != null && SupportedVPNs.TryGetValue(dest.ConfiguredType, out backendName))
                {
                    dest.Name = backendName;
                }

                // what follows is default to allow VPN launch and connection, override required
                if (dest.VPNConfigGatewayOptions != null)
                {
                    // CiscoIPSec, Juniper and Custom get gateway selection switched on. SoftRemote
                    // instead gets gateway-by-entry with a fixed entry name. Any other type keeps
                    // the gateway options exactly as copied.
                    switch (dest.ConfiguredType)
                    {
                        case EnumVPNType.CiscoIPSec:
                        case EnumVPNType.Juniper:
                        case EnumVPNType.Custom:
                            dest.VPNConfigGatewayOptions.GatewaySelection = true;
                            break;
                        case EnumVPNType.SoftRemote:
                            dest.VPNConfigGatewayOptions.GatewayViaEntry = true;
                            dest.VPNConfigGatewayOptions.Name = "VPNGateway";
                            break;
                    }
                }
            }

            return dest;
        }

        /// <summary>
        /// Mirrors the inbound method, but it does not send Name back and applies no gateway
        /// defaults; the nested overloads it calls still add their own outbound defaults.
        /// </summary>
        public sydeTix.ClientDefinitions.CVPNConfig Convert(VPNConfig src)
        {
            sydeTix.ClientDefinitions.CVPNConfig dest = null;

            if (src != null)
            {
                dest = new sydeTix.ClientDefinitions.CVPNConfig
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

            return dest;
        }

        public VPNConfigLaunchOptions Convert(sydeTix.ClientDefinitions.CVPNConfigLaunchOptions src)
        {
            VPNConfigLaunchOptions dest = null;

            if (src != null)
            {
                // Turning the media list into a HashSet drops duplicates, so [A, A, B] arrives as
                // a set of two. A null AllowedAutoMediaTypes list makes the HashSet constructor
                // throw ArgumentNullException.
                dest = new VPNConfigLaunchOptions
                {
                    AllowAutoConnect = src.AllowAutoConnect,
                    AutoConnect = src.AutoConnect,
                    AllowedAutoMediaTypes = new HashSet<EnumMediaType>(src.AllowedAutoMediaTypes),
                    AllowAutoConnectInheritedConnection = src.AllowAutoConnectInheritedConnection,
                    AutoConnectInheritedConnection = src.AutoConnectInheritedConnection,
                    AllowVPNOnDemand = src.AllowVPNOnDemand,
                    VPNOnDemand = src.VPNOnDemand
                };
            }

            return dest;
        }

        /// <summary>
        /// Returns null for null input. The auto-connect and on-demand values set after the copy
        /// replace what the model held, so changing those model fields alone does not change what
        /// is sent.
        /// </summary>
        public sydeTix.ClientDefinitions.CVPNConfigLaunchOptions Convert(VPNConfigLaunchOptions src)
        {
            sydeTix.ClientDefinitions.CVPNConfigLaunchOptions dest = null;

            if (src != null)
            {
                dest = new sydeTix.ClientDefinitions.CVPNConfigLaunchOptions
                {
                    AllowAutoConnect = src.AllowAutoConnect,
                    AutoConnect = src.AutoConnect,
                    AllowedAutoMediaTypes = new List<EnumMediaType>(src.AllowedAutoMediaTypes),
                    AllowAutoConnectInheritedConnection = src.AllowAutoConnectInheritedConnection,
                    AutoConnectInheritedConnection = src.AutoConnectInheritedConnection,
                    AllowVPNOnDemand = src.AllowVPNOnDemand,
                    VPNOnDemand = src.VPNOnDemand
                };

                // The copied AutoConnect value is replaced: auto-connect is on exactly when at
                // least one media type is allowed, so two types give true and an empty set gives
                // false. The inherited-connection flag follows the same value, and VPN on demand
                // is always switched on whatever the model says.
                dest.AutoConnect = (dest.AllowedAutoMediaTypes.Count > 0);
                dest.AutoConnectInheritedConnection = dest.AutoConnect;
                dest.VPNOnDemand = true;
            }

            return dest;
        }

        public VPNConfigConnectivityOptions Convert(sydeTix.ClientDefinitions.CVPNConfigConnectivityOptions src)
        {
            VPNConfigConnectivityOptions dest = null;

            if (src != null)
            {
                // Connectivity options are copied field by field with no defaults in either
                // direction, so a new field must be added to both overloads.
                dest = new VPNConfigConnectivityOptions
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

            return dest;
        }

        public sydeTix.ClientDefinitions.CVPNConfigConnectivityOptions Convert(VPNConfigConnectivityOptions src)
        {
            sydeTix.ClientDefinitions.CVPNConfigConnectivityOptions dest = null;

            if (src != null)
            {
                dest = new sydeTix.ClientDefinitions.CVPNConfigConnectivityOptions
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

            return dest;
        }

        public VPNConfigGatewayOptions Convert(sydeTix.ClientDefinitions.CVPNConfigGatewayOptions src)
        {
            VPNConfigGatewayOptions dest = null;

            if (src != null)
            {
                // Gateway options are copied one to one, including the group password; the only
                // gateway defaults come from the top-level inbound Convert after this returns.
                dest = new VPNConfigGatewayOptions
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
                    GroupPassword = src.GroupPassword,
                };
            }

            return dest;
        }

        public sydeTix.ClientDefinitions.CVPNConfigGatewayOptions Convert(VPNConfigGatewayOptions src)
        {
            sydeTix.ClientDefinitions.CVPNConfigGatewayOptions dest = null;

            if (src != null)
            {
                dest = new sydeTix.ClientDefinitions.CVPNConfigGatewayOptions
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
                    GroupPassword = src.GroupPassword,
                };
            }

            return dest;
        }

        public VPNConfigAuthOptions Convert(sydeTix.ClientDefinitions.CVPNConfigAuthOptions src)
        {
            VPNConfigAuthOptions dest = null;

            if (src != null)
            {
                dest = new VPNConfigAuthOptions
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
                    Realm = src.Realm,
                };

                // A null or empty account name on a master-account configuration falls back to
                // DefaultAccount, which is itself null if the caller never set it.
                if (dest.AllowMasterAccount && string.IsNullOrEmpty(dest.AccountName))
                    dest.AccountName = DefaultAccount;
            }

            return dest;
        }

        public sydeTix.ClientDefinitions.CVPNConfigAuthOptions Convert(VPNConfigAuthOptions src)
        {
            sydeTix.ClientDefinitions.CVPNConfigAuthOptions dest = null;

            if (src != null)
            {
                dest = new sydeTix.ClientDefinitions.CVPNConfigAuthOptions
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
                    Realm = src.Realm,
                };

                // For the UserOptions method the requirements are fixed whatever the model says:
                // user name and password are required, while domain, passcode and PIN are not.
                // Every other method sends the flags exactly as copied.
                if (src.AuthMethod == EnumVPNAuthType.UserOptions)
                {
                    dest.RequireUserName = true;
                    dest.RequirePassword = true;
                    dest.RequireDomain = false;
					dest.RequirePasscode = false;
                    dest.RequirePin = false;
                }
            }

            return dest;
        }

        public VPNConfigCorpNwOptions Convert(sydeTix.ClientDefinitions.CVPNConfigCorpNwOptions src)
        {
            VPNConfigCorpNwOptions dest = null;

            if (src != null)
            {
                // Corporate-network options are copied one to one inbound; only the outbound
                // overload forces VpnOnCorpNetwork.
                dest = new VPNConfigCorpNwOptions
                {
                    AllowVpnOnCorpNetwork = src.AllowVpnOnCorpNetwork,
                    VpnOnCorpNetwork = src.VpnOnCorpNetwork,
                    AllowVpnOnCorpNetworkWithMessage = src.AllowVpnOnCorpNetworkWithMessage,
                    VpnOnCorpNetworkWithMessage = src.VpnOnCorpNetworkWithMessage,
                    WarningMessage = src.WarningMessage,
                    WarningMessageType = src.WarningMessageType,
                };
            }

            return dest;
        }

        public sydeTix.ClientDefinitions.CVPNConfigCorpNwOptions Convert(VPNConfigCorpNwOptions src)
        {
            sydeTix.ClientDefinitions.CVPNConfigCorpNwOptions dest = null;

            if (src != null)
            {
                // The forced VpnOnCorpNetwork after this copy means a false value in the model
                // never reaches the client definition; the message fields pass through unchanged.
                dest = new sydeTix.ClientDefinitions.CVPNConfigCorpNwOptions
                {
                    AllowVpnOnCorpNetwork = src.AllowVpnOnCorpNetwork,
                    VpnOnCorpNetwork = src.VpnOnCorpNetwork,
                    AllowVpnOnCorpNetworkWithMessage = src.AllowVpnOnCorpNetworkWithMessage,
                    VpnOnCorpNetworkWithMessage = src.VpnOnCorpNetworkWithMessage,
                    WarningMessage = src.WarningMessage,
                    WarningMessageType = src.WarningMessageType,
                };

                // What follows is default to allowed to use VPN on Corp Network, override may be required - system dependent
                dest.VpnOnCorpNetwork = true;
            }

            return dest;
        }

        #endregion Convert
    }
}
