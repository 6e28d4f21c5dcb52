/*
 * Builds an engine-side VPNConfig from a deserialized VPNConnectionConfig, filling one option
 * group per virtual method from the plugin configuration, the VPN account and the client-specific
 * VPNClient.Item. Each base method creates a fresh options object with its Allow* capability
 * flags, then copies or defaults the configured values. The subclasses cast VPNClient.Item to
 * their own client type in the constructor and override some methods. Each override calls the base
 * first and only then adds client fields, because the base call replaces the whole option group.
 * The methods write separate groups, and callers read the result through the VPNConfig property.
 */
#region Using directives

using sydeTix.Constants;

#endregion Using directives

namespace sydeTix.VPNConfigFactoryImpl
{
    #region VPNConfigBuilder

    /// <summary>
    /// builder class for VPNConfig
    /// </summary>
    internal abstract class VPNConfigBuilder
    {
        #region Protected/Propotected Internal Members

        /// <summary>
        /// protected class/module level private data member
        /// </summary>
        protected sydeTix.EngineDefinitions.VPNConfig _vpnConfig;

        /// <summary>
        /// protected class/module level private data member
        /// </summary>
        protected sydeTix.VPNConfigUtil.VPNConnectionConfig _vpnConnectionConfig;

        #endregion Protected/Propotected Internal Members

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="vpnConnectionConfig"></param>
        public VPNConfigBuilder(sydeTix.VPNConfigUtil.VPNConnectionConfig vpnConnectionConfig)
        {
            // initialise construction variables 
            _vpnConfig = new sydeTix.EngineDefinitions.VPNConfig();
            // The source config is kept by reference and read lazily by each method, while
            // _vpnConfig starts empty and is only filled as the option methods are called.
            _vpnConnectionConfig = vpnConnectionConfig;
        }

        #endregion Constructor

        #region Public Members

        /// <summary>
        /// public property to retrieve VPNInfo
        /// </summary>
        public sydeTix.EngineDefinitions.VPNConfig VPNConfig
        {
            // Returns the one VPNConfig instance owned by this builder, so every option method
            // call is visible through it, whenever the property was read.
            get { return _vpnConfig; }
        }

        /// <summary>
        /// initialise VPNConfigLaunchOptions of VPNConfig object
        /// </summary>
        public virtual void VPNConfigLaunchOptions()
        {
            // initialise member data
            VPNConfig.VPNConfigLaunchOptions = new sydeTix.EngineDefinitions.VPNConfigLaunchOptions()
            {
                AllowAutoConnect = true,
                AllowAutoConnectInheritedConnection = true,
                AllowVPNOnDemand = true
            };
            // VpnPlugin and its PluginConfiguration must be non-null here or this line throws;
            // ConstructFromConfig always creates both, while a config loaded from XML depends on
            // the file.
            sydeTix.VPNConfigUtil.PluginConfiguration pluginConfig = _vpnConnectionConfig.VpnPlugin.PluginConfiguration;

            // Copied as is with no default branch, unlike the auto connect values below.
            VPNConfig.VPNConfigLaunchOptions.VPNOnDemand = pluginConfig.VPNOnDemandEnabled;

            // auto connect options
            if (pluginConfig.AutoConnectEnabled != null)
            {
                // When the AutoConnectEnabled element is present, its Value drives AutoConnect and
                // its allowForInheritedConnection flag drives the inherited-connection setting.
                VPNConfig.VPNConfigLaunchOptions.AutoConnect = pluginConfig.AutoConnectEnabled.Value;
                // Copied from the same element, so auto connect on inherited connections can be
                // off even when AutoConnect itself is on.
                VPNConfig.VPNConfigLaunchOptions.AutoConnectInheritedConnection = pluginConfig.AutoConnectEnabled.allowForInheritedConnection;
            }
            else
            {
                // A missing element turns both auto connect settings off explicitly instead of
                // relying on the options object's defaults.
                VPNConfig.VPNConfigLaunchOptions.AutoConnect = false;
                VPNConfig.VPNConfigLaunchOptions.AutoConnectInheritedConnection = false;
            }
                  
            // allow auto media types
            VPNConfig.VPNConfigLaunchOptions.AllowedAutoMediaTypes = new System.Collections.Generic.List<sydeTix.Constants.EnumMediaType>();
            // The list is created before this check, so a config without media types yields an
            // empty list rather than null.
            if (pluginConfig.AllowedMediaTypes != null)
            {
                // Each configured media type is converted with ConvertType.ToLC and appended in
                // source order; duplicates are kept.
                foreach (sydeTix.VPNConfigUtil.MediaType mediaType in pluginConfig.AllowedMediaTypes)
                    VPNConfig.VPNConfigLaunchOptions.AllowedAutoMediaTypes.Add(sydeTix.VPNConfigUtil.ConvertType.ToLC(mediaType));
            }
        }

        /// <summary>
        /// initialise VPNConfigConnectivityOptions of VPNConfig object
        /// </summary>
        public virtual void VPNConfigConnectivityOptions()
        {
            // initialise member data
            VPNConfig.VPNConfigConnectivityOptions = new sydeTix.EngineDefinitions.VPNConfigConnectivityOptions()
            {
                AllowAutoReconnect = true,
                AllowAutoTeardown = true,
                AllowDisconnectOnNetworkSwitch = true,
                AllowRunHidden = false,
                AllowTunnelMonitoring = false,
                AllowWaitConnectionTimeout = true,
            };
            // Same precondition as in VPNConfigLaunchOptions: VpnPlugin and PluginConfiguration
            // must be non-null.
            sydeTix.VPNConfigUtil.PluginConfiguration pluginConfig = _vpnConnectionConfig.VpnPlugin.PluginConfiguration;
            // setup Auto Leconnect parameters
            if (pluginConfig.AutoReconnect != null)
            {
                // The enabled flag and the attempt count both come from the AutoReconnect element
                // when it exists.
                VPNConfig.VPNConfigConnectivityOptions.AutoReconnect = pluginConfig.AutoReconnect.AutoReconnectEnabled;
                // The attempt count is copied as given, with no range check.
                VPNConfig.VPNConfigConnectivityOptions.NumberOfAttempts = pluginConfig.AutoReconnect.NumberOfAttempts;
            }
            else
            {
                // Without an AutoReconnect element, reconnect is off and the attempt count is
                // forced to 0 so no stale count is reported.
                VPNConfig.VPNConfigConnectivityOptions.AutoReconnect = false;
                // Zero here pairs with AutoReconnect false; a consumer sees "off, no attempts".
                VPNConfig.VPNConfigConnectivityOptions.NumberOfAttempts = 0;
            }
            // setup Auto Teardown parameters
            if (pluginConfig.AutoTeardown != null)
                VPNConfig.VPNConfigConnectivityOptions.AutoTeardown = pluginConfig.AutoTeardown.AutoTeardownEnabled;
            else
                VPNConfig.VPNConfigConnectivityOptions.AutoTeardown = false;

            // setup Disconnect On Network Switch parameters
            VPNConfig.VPNConfigConnectivityOptions.DisconnectOnNetworkSwitch = pluginConfig.DisconnectOnNetworkSwitch;

            // setup tunnel Monitoring parameters
            if (pluginConfig.TunnelMonitoring != null)
            {
                // There is no else branch: with no TunnelMonitoring element, TunnelMonitoring and
                // MonitoringPollInterval keep the defaults of the new options object, and
                // AllowTunnelMonitoring stays false from the initializer above.
                VPNConfig.VPNConfigConnectivityOptions.TunnelMonitoring = pluginConfig.TunnelMonitoring.MonitoringEnabled;
                // The poll interval is copied unchanged; its unit is whatever the plugin
                // configuration uses.
                VPNConfig.VPNConfigConnectivityOptions.MonitoringPollInterval = pluginConfig.TunnelMonitoring.MonitoringPollInterval;
            }

            // wait connection timeout
            VPNConfig.VPNConfigConnectivityOptions.WaitConnectionTimeout = pluginConfig.WaitConnectionTimeout;
        }

        /// <summary>
        /// initialise VPNConfigGatewayOptions of VPNConfig object
        /// </summary>
        public virtual void VPNConfigGatewayOptions()
        {
            // initialise member data
            VPNConfig.VPNConfigGatewayOptions = new sydeTix.EngineDefinitions.VPNConfigGatewayOptions()
            {
                AllowGatewayViaEntry = true,
                AllowGatewaySelection = true,
                AllowGatewayViaIniFile = false,
                AllowVPNAuthType = false
            };

            //setup Gateway Selection parameters
            VPNConfig.VPNConfigGatewayOptions.GatewaySelection = _vpnConnectionConfig.VpnPlugin.PluginConfiguration.GatewaySelectionEnabled;
        }

        /// <summary>
        /// initialise VPNConfigAuthOptions of VPNConfig object
        /// </summary>
        public virtual void VPNConfigAuthOptions()
        {
            // AllowAuthByCertificate starts false here; the CiscoAnyConnect, Nortel and JunosPulse
            // builders set it true after calling this base method.
            VPNConfig.VPNConfigAuthOptions = new sydeTix.EngineDefinitions.VPNConfigAuthOptions()
            {
                AllowAuthByCertificate = false,
                AllowMasterAccount = true,
                AllowAuthByUserOptions = true
            };

            // populate account attributes
            if (_vpnConnectionConfig.VpnPlugin.VPNAccount != null)
            {
                // Empty AccountInfo passed by ref to GetAccount, which fills it when the account
                // exists.
                sydeTix.Shared.MultiUserAccount.AccountInfo account = new sydeTix.Shared.MultiUserAccount.AccountInfo();
                // If VPNAccount exists, the name drives both the stored AccountName and the lookup
                // in MultiAccountMgr.
                string accountName = _vpnConnectionConfig.VpnPlugin.VPNAccount.AccountName;
                // A null or empty name skips the account lookup entirely and stores an empty
                // string instead.
                if (!(string.IsNullOrEmpty(accountName)))
                {
                    // The name is stored before the lookup, so it is kept even when GetAccount
                    // returns false.
                    VPNConfig.VPNConfigAuthOptions.AccountName = accountName;
                    // Credentials are copied only when MultiAccountMgr finds the named account;
                    // otherwise UserName, Domain, Password, TokenPin and Pin stay unset.
                    if (sydeTix.Shared.MultiUserAccount.MultiAccountMgr.Instance.GetAccount(accountName, ref account))
                    {
                        // Each attribute below is looked up separately, so a missing attribute
                        // leaves only its own field unset.
                        sydeTix.Shared.MultiUserAccount.IAccountAttribute accAttr = null;
                        // ATTR_USERNAME maps to UserName when present in the account's attribute
                        // dictionary.
                        if (account.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, out accAttr))
                            VPNConfig.VPNConfigAuthOptions.UserName = accAttr.Value;

                        accAttr = null;
                        // ATTR_DOMAIN maps to Domain.
                        if (account.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, out accAttr))
                            VPNConfig.VPNConfigAuthOptions.Domain = accAttr.Value;

                        accAttr = null;
                        // ATTR_PASSWORD maps to Password.
                        if (account.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, out accAttr))
                            VPNConfig.VPNConfigAuthOptions.Password = accAttr.Value;

                        accAttr = null;
                        // ATTR_PASSCODE maps to TokenPin, not to a field named after passcode.
                        if (account.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE, out accAttr ))
                            VPNConfig.VPNConfigAuthOptions.TokenPin = accAttr.Value;

                        accAttr = null;
                        // ATTR_PIN maps to Pin, separate from TokenPin above.
                        if (account.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_PIN, out accAttr))
                            VPNConfig.VPNConfigAuthOptions.Pin = accAttr.Value;
                    }
                }
                else
                {
                    // An empty string, not null, marks "no account name" for consumers of
                    // AccountName.
                    VPNConfig.VPNConfigAuthOptions.AccountName = "";
                }
                // The Require* flags and UserStringFormat come straight from the *Provided flags
                // of VPNAccount, whether or not the account lookup succeeded.
                VPNConfig.VPNConfigAuthOptions.RequireDomain = _vpnConnectionConfig.VpnPlugin.VPNAccount.DomainProvided;
                VPNConfig.VPNConfigAuthOptions.RequirePasscode = _vpnConnectionConfig.VpnPlugin.VPNAccount.PasscodeProvided;
                VPNConfig.VPNConfigAuthOptions.RequirePassword = _vpnConnectionConfig.VpnPlugin.VPNAccount.PasswordProvided;
                VPNConfig.VPNConfigAuthOptions.RequirePin = _vpnConnectionConfig.VpnPlugin.VPNAccount.PinProvided;
                VPNConfig.VPNConfigAuthOptions.RequireUserName = _vpnConnectionConfig.VpnPlugin.VPNAccount.UserNameProvided;
                VPNConfig.VPNConfigAuthOptions.UserStringFormat = _vpnConnectionConfig.VpnPlugin.VPNAccount.UserStringFormat;

                // setup auth type
                if (_vpnConnectionConfig.VpnPlugin.VPNAccount.UseMasterAccount)
                    VPNConfig.VPNConfigAuthOptions.AuthMethod = sydeTix.Constants.EnumVPNAuthType.Account;
            }
        }

        /// <summary>
        /// initialise VPNConfigCorpNwOptions of VPNConfig object
        /// </summary>
        public virtual void VPNConfigCorpNwOptions()
        {
            // Both corp-network capability flags are always true; the actual settings below depend
            // on the VpnOnCorpNetwork element.
            VPNConfig.VPNConfigCorpNwOptions = new sydeTix.EngineDefinitions.VPNConfigCorpNwOptions()
            {
                AllowVpnOnCorpNetwork = true,
                AllowVpnOnCorpNetworkWithMessage = true
            };

            //setup VpnOnCorpNetwork parameters
            sydeTix.VPNConfigUtil.PluginConfiguration pluginConfig = _vpnConnectionConfig.VpnPlugin.PluginConfiguration;
            // Without a VpnOnCorpNetwork element, VpnOnCorpNetwork, WarningMessage and
            // VpnOnCorpNetworkWithMessage keep the defaults of the new options object.
            if (pluginConfig.VpnOnCorpNetwork != null)
            {
                // Enabled is copied whether or not a warning message is configured.
                VPNConfig.VPNConfigCorpNwOptions.VpnOnCorpNetwork = pluginConfig.VpnOnCorpNetwork.Enabled;

                // Only a non-null WarnMessageString array is read; a non-null but empty array
                // makes the [0] access below throw IndexOutOfRangeException.
                if (pluginConfig.VpnOnCorpNetwork.WarnMessageString != null) 
                {
                    // Only the first entry is used, and what is stored is its ResourceId, not
                    // message text.
                    string warningMsg = pluginConfig.VpnOnCorpNetwork.WarnMessageString[0].ResourceId;
                    // Any further entries in WarnMessageString are ignored.
                    VPNConfig.VPNConfigCorpNwOptions.WarningMessage = warningMsg;
                    // A Confirmation message type maps to Confirmation; every other MsgType value
                    // becomes Notification.
                    if (pluginConfig.VpnOnCorpNetwork.WarnMessageString[0].MsgType == sydeTix.VPNConfigUtil.MessageType.Confirmation)
                        VPNConfig.VPNConfigCorpNwOptions.WarningMessageType = sydeTix.Constants.EnumMessageType.Confirmation;
                    else
                        VPNConfig.VPNConfigCorpNwOptions.WarningMessageType = sydeTix.Constants.EnumMessageType.Notification;
                    // The with-message flag is raised only on this path, so it is true exactly
                    // when a first warning entry was read.
                    VPNConfig.VPNConfigCorpNwOptions.VpnOnCorpNetworkWithMessage = true;
                }

            }
        }
        #endregion Public Members
    }

    #endregion VPNConfigBuilder

    #region CheckPointConfigBuilder

    /// <summary>
    /// Checkpoing VPNConfigBuilder
    /// </summary>
    internal class CheckPointConfigBuilder : VPNConfigBuilder
    {
        #region Protected/Propotected Internal Members

        /// <summary>
        /// protected member 
        /// </summary>
        protected sydeTix.VPNConfigUtil.CheckPoint _checkPoint;

        #endregion Protected/Propotected Internal Members

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="vpnConnectionConfig"></param>
        public CheckPointConfigBuilder(sydeTix.VPNConfigUtil.VPNConnectionConfig vpnConnectionConfig)
            : base(vpnConnectionConfig)
        {
            // The 'as' cast yields null when the client item is not a CheckPoint object;
            // VPNConfigGatewayOptions checks for that before reading DefaultDestination.
            _checkPoint = _vpnConnectionConfig.VPNClient.Item as sydeTix.VPNConfigUtil.CheckPoint;
        }

        #endregion Constructor

        #region Public Members

        /// <summary>
        /// override of method VPNConfigGatewayOptions
        /// </summary>
        public override void VPNConfigGatewayOptions()
        {
            // call base implementation
            base.VPNConfigGatewayOptions();

            // setup default destination parameter
            if (_checkPoint != null)
                VPNConfig.VPNConfigGatewayOptions.DefaultDestination = _checkPoint.DefaultDestination;
        }

        #endregion Public Members
    }

    #endregion CheckPointConfigBuilder

    #region CiscoAnyConnectConfigBuilder
    
    /// <summary>
    /// Builder for Cisco AnyConnect clients. It adds run-hidden, default destination and
    /// certificate authentication on top of the base options.
    /// </summary>
    internal class CiscoAnyConnectConfigBuilder : VPNConfigBuilder
    {
        #region Protected/Protected Internal Members

        /// <summary>
        /// protected member 
        /// </summary>
        protected sydeTix.VPNConfigUtil.CiscoAnyConnect _ciscoAnyconnect;

        #endregion Protected/Protected Internal Members

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="vpnConnectionConfig"></param>
        public CiscoAnyConnectConfigBuilder(sydeTix.VPNConfigUtil.VPNConnectionConfig vpnConnectionConfig) 
            : base(vpnConnectionConfig)
        {
            // The cast yields null for any other item type. The gateway override tolerates that,
            // but the connectivity and auth overrides read the field unchecked.
            _ciscoAnyconnect = _vpnConnectionConfig.VPNClient.Item as sydeTix.VPNConfigUtil.CiscoAnyConnect;
        }

        #endregion Constructor

        #region Public Members

        /// <summary>
        /// override of method VPNConfigConnectivityOptions
        /// </summary>
        public override void VPNConfigConnectivityOptions()
        {
            // call base implementaion
            base.VPNConfigConnectivityOptions();

            // setup other parameter
            VPNConfig.VPNConfigConnectivityOptions.AllowRunHidden = true;
            // Reads RunHiddenEnabled directly, so the client item must be a CiscoAnyConnect object
            // or this throws NullReferenceException.
            VPNConfig.VPNConfigConnectivityOptions.RunHidden = _ciscoAnyconnect.RunHiddenEnabled;
        }

        /// <summary>
        /// override of method VPNConfigGatewayOptions
        /// </summary>
        public override void VPNConfigGatewayOptions()
        {
            // call base implementation
            base.VPNConfigGatewayOptions();

            // setup default destination parameter
            if (_ciscoAnyconnect != null)
                VPNConfig.VPNConfigGatewayOptions.DefaultDestination = _ciscoAnyconnect.DefaultDestination;
        }

        /// <summary>
        /// override of method VPNConfigAuthOptions
        /// </summary>
        public override void VPNConfigAuthOptions()
        {
            // call base implementation
            base.VPNConfigAuthOptions();

            // setup other parameter
            VPNConfig.VPNConfigAuthOptions.AllowAuthByCertificate = true;
            // Certificate authentication overrides the AuthMethod set by the base; when
            // AuthByCertificate is false, the base value (Account for a master account, otherwise
            // the default) remains.
            if (_ciscoAnyconnect.AuthByCertificate)
                VPNConfig.VPNConfigAuthOptions.AuthMethod = sydeTix.Constants.EnumVPNAuthType.Certificate;
        }

        #endregion Public Members
    }

    #endregion CiscoAnyConnectConfigBuilder
    
    #region CiscoIPSecConfigBuilder
    
    /// <summary>
    /// Builder for Cisco IPsec clients. It adds run-hidden and default destination; both overrides
    /// read the client item without a null check.
    /// </summary>
    internal class CiscoIPSecConfigBuilder : VPNConfigBuilder
    {
        #region Protected/Protected Internal Members

        /// <summary>
        ///  ollder memeber for CiscoIPSec
        /// </summary>
        protected sydeTix.VPNConfigUtil.CiscoIPSec _ciscoIPSec;

        #endregion Protected/Protected Internal Members

        /// <summary>
        /// Casts the client item to CiscoIPSec; a different item type leaves _ciscoIPSec null and
        /// makes both overrides throw.
        /// </summary>
        public CiscoIPSecConfigBuilder(sydeTix.VPNConfigUtil.VPNConnectionConfig vpnConnectionConfig)
            : base(vpnConnectionConfig)
        {
            // Reads the constructor parameter, which is the same object the base constructor
            // stored in _vpnConnectionConfig.
            _ciscoIPSec = vpnConnectionConfig.VPNClient.Item as sydeTix.VPNConfigUtil.CiscoIPSec;
        }

        #region Public Members

        /// <summary>
        /// override of method VPNConfigConnectivityOptions
        /// </summary>
        public override void VPNConfigConnectivityOptions()
        {
            // call base implementaion
            base.VPNConfigConnectivityOptions();

            // setup other parameter
            VPNConfig.VPNConfigConnectivityOptions.AllowRunHidden = true;
            // RunHidden is only honoured because AllowRunHidden, false in the base, was switched
            // on just above.
            VPNConfig.VPNConfigConnectivityOptions.RunHidden = _ciscoIPSec.RunHiddenEnabled;
        }

        /// <summary>
        /// override of method VPNConfigGatewayOptions
        /// </summary>
        public override void VPNConfigGatewayOptions()
        {
            // call base implementation
            base.VPNConfigGatewayOptions();

            // setup default destination parameter
            VPNConfig.VPNConfigGatewayOptions.DefaultDestination = _ciscoIPSec.DefaultDestination;
        }

        #endregion Public Members
    }

    #endregion CiscoIPSecConfigBuilder

    #region JuniperConfigBuilder
    
    /// <summary>
    /// Builder for Juniper clients, whose client item is a VPNDetailType. Its own Item holds either
    /// a gateways object or an ini-file string.
    /// </summary>
    internal class JuniperConfigBuilder : VPNConfigBuilder
    {
        #region Protected/Protected Internal Members

        /// <summary>
        /// JuniperConfigBuilder protected member
        /// </summary>
        protected sydeTix.VPNConfigUtil.VPNDetailType _juniper;

        #endregion Protected/Protected Internal Members

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="vpnConnectionConfig"></param>
        public JuniperConfigBuilder(sydeTix.VPNConfigUtil.VPNConnectionConfig vpnConnectionConfig)
            : base(vpnConnectionConfig)
        {
            // Null if the client item is not a VPNDetailType, in which case both overrides throw
            // on their first _juniper access.
            _juniper = vpnConnectionConfig.VPNClient.Item as sydeTix.VPNConfigUtil.VPNDetailType;
        }

        #endregion Constructor

        #region Public Members

        /// <summary>
        /// override of method VPNConfigConnectivityOptions
        /// </summary>
        public override void VPNConfigConnectivityOptions()
        {
            // call base implementaion
            base.VPNConfigConnectivityOptions();

            // setup other parameter
            VPNConfig.VPNConfigConnectivityOptions.AllowRunHidden = true;
            // Same pattern as the other run-hidden builders: the capability flag is enabled, then
            // the configured value is copied.
            VPNConfig.VPNConfigConnectivityOptions.RunHidden = _juniper.RunHiddenEnabled;
        }

        /// <summary>
        /// override of method VPNConfigGatewayOptions
        /// </summary>
        public override void VPNConfigGatewayOptions()
        {
            // call base implementation
            base.VPNConfigGatewayOptions();

            // special care for 'item' of VPNClient, setup flags appropriately
            VPNConfig.VPNConfigGatewayOptions.AllowGatewayViaEntry = true;
            // The base sets AllowGatewayViaIniFile false; Juniper is the only builder here that
            // enables it.
            VPNConfig.VPNConfigGatewayOptions.AllowGatewayViaIniFile = true;
            // The nested Item decides the gateway source: a VPNDetailTypeGateways object means a
            // named gateway entry, and anything else is tried as an ini-file string below.
            sydeTix.VPNConfigUtil.VPNDetailTypeGateways vpnDetailgateway = _juniper.Item as sydeTix.VPNConfigUtil.VPNDetailTypeGateways;
            // A gateways object with a null Gateway sets nothing, and the ini-file branch is not
            // tried either.
            if (vpnDetailgateway != null)
            {
                // setup member date
                if (vpnDetailgateway.Gateway != null)
                {
                   
                    // GatewayViaEntry is raised only together with a name and web URL from the
                    // Gateway element.
                    VPNConfig.VPNConfigGatewayOptions.GatewayViaEntry = true;
                    // Name and weburl are copied as given, possibly null.
                    VPNConfig.VPNConfigGatewayOptions.Name = vpnDetailgateway.Gateway.name;
                    // The web URL becomes the gateway's WebUrl.
                    VPNConfig.VPNConfigGatewayOptions.WebUrl = vpnDetailgateway.Gateway.weburl;
                 }
            }
            else
            {
                // special case for juniper : it works with ini file
                string iniString = _juniper.Item as string;
                // A null or empty string, including a non-string item, leaves GatewayViaIniFile
                // and IniFileContent unset.
                if (!string.IsNullOrEmpty(iniString))
                {
                    // The ini-file route is flagged only when there is content to use.
                    VPNConfig.VPNConfigGatewayOptions.GatewayViaIniFile = true;
                    // The whole string is stored as the file content, not as a path.
                    VPNConfig.VPNConfigGatewayOptions.IniFileContent = iniString;
                }
            }
            // advanced options
            VPNConfig.VPNConfigGatewayOptions.DefaultDestination = _juniper.DefaultDestination;
        }

        #endregion Public Members
    }

    #endregion JuniperConfigBuilder

    #region NCPConfigBuilder
    
    /// <summary>
    /// Builder for NCP clients; only the gateway default destination is added to the base options.
    /// </summary>
    internal class NCPConfigBuilder : VPNConfigBuilder
    {
        #region Protected/Propotected Internal Members

        /// <summary>
        /// NCPConfigBuilder protected member
        /// </summary>
        protected sydeTix.VPNConfigUtil.NCP _ncp;

        #endregion Protected/Propotected Internal Members

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="vpnConnectionConfig"></param>
        public NCPConfigBuilder(sydeTix.VPNConfigUtil.VPNConnectionConfig vpnConnectionConfig)
            : base(vpnConnectionConfig)
        {
            // A non-NCP client item leaves _ncp null, and VPNConfigGatewayOptions then throws when
            // reading DefaultDestination.
            _ncp = vpnConnectionConfig.VPNClient.Item as sydeTix.VPNConfigUtil.NCP;
        }

        #endregion Constructor

        #region Public Memebrs

        /// <summary>
        /// override of method VPNConfigGatewayOptions
        /// </summary>
        public override void VPNConfigGatewayOptions()
        {
            // call base implementation
            base.VPNConfigGatewayOptions();

            // setup default destination parameter
            VPNConfig.VPNConfigGatewayOptions.DefaultDestination = _ncp.DefaultDestination;
        }

        #endregion Public Members
    }
    #endregion NCPConfigBuilder

    #region NortelConfigBuilder
    
    /// <summary>
    /// Builder for Nortel clients. It adds certificate authentication plus VPN auth type, group ID
    /// and group password to the gateway options.
    /// </summary>
    internal class NortelConfigBuilder : VPNConfigBuilder
    {
        #region Protected/Protected Internal Members

        /// <summary>
        /// NortelConfigBuilder protected member
        /// </summary>
        protected sydeTix.VPNConfigUtil.Nortel _nortel;

        #endregion Protected/Protected Internal Members

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="vpnConnectionConfig"></param>
        public NortelConfigBuilder(sydeTix.VPNConfigUtil.VPNConnectionConfig vpnConnectionConfig)
            : base(vpnConnectionConfig)
        {
            // Both overrides read _nortel unchecked, so the client item must be a Nortel object.
            _nortel = vpnConnectionConfig.VPNClient.Item as sydeTix.VPNConfigUtil.Nortel;
        }

        #endregion Constructor

        #region Public Members

        /// <summary>
        /// override of method VPNConfigAuthOptions
        /// </summary>
        public override void VPNConfigAuthOptions()
        {
            // call base implemenetaion
            base.VPNConfigAuthOptions();

            // setup other parameters
            VPNConfig.VPNConfigAuthOptions.AllowAuthByCertificate = true;
            // With AuthByCertificate true, Certificate replaces whatever AuthMethod the base
            // chose.
            if (_nortel.AuthByCertificate)
                VPNConfig.VPNConfigAuthOptions.AuthMethod = sydeTix.Constants.EnumVPNAuthType.Certificate;
        }

        /// <summary>
        /// override of method VPNConfigGatewayOptions
        /// </summary>
        public override void VPNConfigGatewayOptions()
        {
            // call base implementation
            base.VPNConfigGatewayOptions();

            // setup extra parameters 
            VPNConfig.VPNConfigGatewayOptions.AllowVPNAuthType = true;
            // Nortel is the only builder here that switches AllowVPNAuthType on, enabling the
            // VPNAuthType value set just below.
            VPNConfig.VPNConfigGatewayOptions.DefaultDestination = _nortel.DefaultDestination;
            // The client's auth type is converted with ConvertType.ToLC before being stored.
            VPNConfig.VPNConfigGatewayOptions.VPNAuthType = sydeTix.VPNConfigUtil.ConvertType.ToLC(_nortel.VPNAuthType);
            // Group ID and password are copied unchanged from the Nortel item.
            VPNConfig.VPNConfigGatewayOptions.GroupId = _nortel.GroupId;
            // Stored in the same gateway options object as the other gateway fields.
            VPNConfig.VPNConfigGatewayOptions.GroupPassword = _nortel.GroupPassword;
        }

        #endregion Public Members
    }
    #endregion NortelConfigBuilder

    #region JunosPulseConfigBuilder
    
    /// <summary>
    /// Builder for Junos Pulse clients. It adds certificate authentication and a realm to the auth
    /// options, and a default destination to the gateway options.
    /// </summary>
    internal class JunosPulseConfigBuilder : VPNConfigBuilder
    {
        #region Protected/Propotected Internal Members

        /// <summary>
        /// JunosPulseConfigBuilder protected member
        /// </summary>
        protected sydeTix.VPNConfigUtil.JunosPulse _junos;

        #endregion Protected/Propotected Internal Members

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="vpnConnectionConfig"></param>
        public JunosPulseConfigBuilder(sydeTix.VPNConfigUtil.VPNConnectionConfig vpnConnectionConfig)
            : base(vpnConnectionConfig)
        {
            // A non-JunosPulse item leaves _junos null, and both overrides then throw.
            _junos = vpnConnectionConfig.VPNClient.Item as sydeTix.VPNConfigUtil.JunosPulse;
        }

        #endregion Constructor

        #region Public Members

        /// <summary>
        /// override of method VPNConfigAuthOptions
        /// </summary>
        public override void VPNConfigAuthOptions()
        {
            // call base implemenetaion
            base.VPNConfigAuthOptions();

            // setup other parameters
            VPNConfig.VPNConfigAuthOptions.AllowAuthByCertificate = true;
            // AllowRealm is enabled only by this builder among those here, which is what makes the
            // Realm below meaningful.
            VPNConfig.VPNConfigAuthOptions.AllowRealm = true;
            // Certificate replaces the base AuthMethod only when AuthByCertificate is true.
            if (_junos.AuthByCertificate)
                VPNConfig.VPNConfigAuthOptions.AuthMethod = sydeTix.Constants.EnumVPNAuthType.Certificate;
            // The realm is copied whether or not certificate authentication is chosen.
            VPNConfig.VPNConfigAuthOptions.Realm = _junos.Realm;
        }

        /// <summary>
        /// override of method VPNConfigGatewayOptions
        /// </summary>
        public override void VPNConfigGatewayOptions()
        {
            // call base implementation
            base.VPNConfigGatewayOptions();

            // setup default destination parameter
            VPNConfig.VPNConfigGatewayOptions.DefaultDestination = _junos.DefaultDestination;
        }
        #endregion Public Members
    }

    #endregion JunosPulseConfigBuilder
}
