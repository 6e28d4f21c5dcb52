using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// When the VPN starts: automatically (on which media), over an inherited connection, or on
    /// demand. Each Allow flag is paired with the setting it governs.
    /// </summary>
    internal class VPNConfigLaunchOptions : BaseModel, IEquatable<VPNConfigLaunchOptions>
    {
        private SimpleFields _fields;
        private HashSet<EnumMediaType> _allowedAutoMediaTypes = new HashSet<EnumMediaType>();

        public bool AllowAutoConnect
        {
            get { return _fields.AllowAutoConnect; }
            set { SetValue(ref _fields.AllowAutoConnect, value, PN.AllowAutoConnect); }
        }

        public bool AutoConnect
        {
            get { return _fields.AutoConnect; }
            set { SetValue(ref _fields.AutoConnect, value, PN.AutoConnect); }
        }

        public bool AllowAutoConnectInheritedConnection
        {
            get { return _fields.AllowAutoConnectInheritedConnection; }
            set { SetValue(ref _fields.AllowAutoConnectInheritedConnection, value, PN.AllowAutoConnectInheritedConnection); }
        }

        public bool AutoConnectInheritedConnection
        {
            get { return _fields.AutoConnectInheritedConnection; }
            set { SetValue(ref _fields.AutoConnectInheritedConnection, value, PN.AutoConnectInheritedConnection); }
        }

        public bool AllowVPNOnDemand
        {
            get { return _fields.AllowVPNOnDemand; }
            set { SetValue(ref _fields.AllowVPNOnDemand, value, PN.AllowVPNOnDemand); }
        }

        public bool VPNOnDemand
        {
            get { return _fields.VPNOnDemand; }
            set { SetValue(ref _fields.VPNOnDemand, value, PN.VPNOnDemand); }
        }

        /// <summary>
        /// The media on which the VPN starts by itself.
        /// </summary>
        public HashSet<EnumMediaType> AllowedAutoMediaTypes
        {
            get { return _allowedAutoMediaTypes; }
            set { SetValue(ref _allowedAutoMediaTypes, value, PN.AllowedAutoMediaTypes); }
        }

        public void CopyFrom(VPNConfigLaunchOptions other)
        {
            _fields = other._fields;
            _allowedAutoMediaTypes = other._allowedAutoMediaTypes == null ? null : new HashSet<EnumMediaType>(other._allowedAutoMediaTypes);
            base.CopyFrom(other);
        }

        public override object Clone()
        {
            var clone = new VPNConfigLaunchOptions();
            clone.CopyFrom(this);
            return clone;
        }

        private struct SimpleFields
        {
            public bool AllowAutoConnect;
            public bool AutoConnect;
            public bool AllowAutoConnectInheritedConnection;
            public bool AutoConnectInheritedConnection;
            public bool AllowVPNOnDemand;
            public bool VPNOnDemand;
        }

        #region Equals, GetHashCode
        public bool Equals(VPNConfigLaunchOptions other)
        {
            return other != null && _fields.Equals(other._fields)
                && (_allowedAutoMediaTypes == null ? other._allowedAutoMediaTypes == null
                    : other._allowedAutoMediaTypes != null && _allowedAutoMediaTypes.SetEquals(other._allowedAutoMediaTypes));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VPNConfigLaunchOptions);
        }

        public override int GetHashCode()
        {
            return 1;
        }
        #endregion
    }

    /// <summary>
    /// The property names the VPN configuration models raise PropertyChanged and register
    /// validators with.
    /// </summary>
    internal static class PN
    {
        public const string AccountName = "AccountName";
        public const string AllowAuthByCertificate = "AllowAuthByCertificate";
        public const string AllowAuthByUserOptions = "AllowAuthByUserOptions";
        public const string AllowAutoConnect = "AllowAutoConnect";
        public const string AllowAutoConnectInheritedConnection = "AllowAutoConnectInheritedConnection";
        public const string AllowAutoReconnect = "AllowAutoReconnect";
        public const string AllowAutoTeardown = "AllowAutoTeardown";
        public const string AllowDisconnectOnNetworkSwitch = "AllowDisconnectOnNetworkSwitch";
        public const string AllowGatewaySelection = "AllowGatewaySelection";
        public const string AllowGatewayViaEntry = "AllowGatewayViaEntry";
        public const string AllowGatewayViaIniFile = "AllowGatewayViaIniFile";
        public const string AllowMasterAccount = "AllowMasterAccount";
        public const string AllowRealm = "AllowRealm";
        public const string AllowRunHidden = "AllowRunHidden";
        public const string AllowTunnelMonitoring = "AllowTunnelMonitoring";
        public const string AllowVPNAuthType = "AllowVPNAuthType";
        public const string AllowVPNOnDemand = "AllowVPNOnDemand";
        public const string AllowVpnOnCorpNetwork = "AllowVpnOnCorpNetwork";
        public const string AllowVpnOnCorpNetworkWithMessage = "AllowVpnOnCorpNetworkWithMessage";
        public const string AllowWaitConnectionTimeout = "AllowWaitConnectionTimeout";
        public const string AllowedAutoMediaTypes = "AllowedAutoMediaTypes";
        public const string AuthFields = "AuthFields";
        public const string AuthMethod = "AuthMethod";
        public const string AutoConnect = "AutoConnect";
        public const string AutoConnectInheritedConnection = "AutoConnectInheritedConnection";
        public const string AutoReconnect = "AutoReconnect";
        public const string AutoTeardown = "AutoTeardown";
        public const string ConfiguredType = "ConfiguredType";
        public const string DefaultDestination = "DefaultDestination";
        public const string DisconnectOnNetworkSwitch = "DisconnectOnNetworkSwitch";
        public const string Domain = "Domain";
        public const string GatewaySelection = "GatewaySelection";
        public const string GatewayViaEntry = "GatewayViaEntry";
        public const string GatewayViaIniFile = "GatewayViaIniFile";
        public const string GroupId = "GroupId";
        public const string GroupPassword = "GroupPassword";
        public const string IniFileContent = "IniFileContent";
        public const string MonitoringPollInterval = "MonitoringPollInterval";
        public const string NumberOfAttempts = "NumberOfAttempts";
        public const string Password = "Password";
        public const string Pin = "Pin";
        public const string ProfileID = "ProfileID";
        public const string Realm = "Realm";
        public const string RequireDomain = "RequireDomain";
        public const string RequirePasscode = "RequirePasscode";
        public const string RequirePassword = "RequirePassword";
        public const string RequirePin = "RequirePin";
        public const string RequireUserName = "RequireUserName";
        public const string RunHidden = "RunHidden";
        public const string TokenPin = "TokenPin";
        public const string TunnelMonitoring = "TunnelMonitoring";
        public const string UserName = "UserName";
        public const string UserStringFormat = "UserStringFormat";
        public const string VPNAuthType = "VPNAuthType";
        public const string VPNOnDemand = "VPNOnDemand";
        public const string VpnOnCorpNetwork = "VpnOnCorpNetwork";
        public const string VpnOnCorpNetworkWithMessage = "VpnOnCorpNetworkWithMessage";
        public const string WaitConnectionTimeout = "WaitConnectionTimeout";
        public const string WarningMessage = "WarningMessage";
        public const string WarningMessageType = "WarningMessageType";
        public const string WebUrl = "WebUrl";
    }
}
