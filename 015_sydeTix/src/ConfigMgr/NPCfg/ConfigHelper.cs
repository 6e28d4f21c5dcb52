/*
 * Handles network profiles as two stores, an admin store and a user store, and converts between
 * the stored configuration form and the user-facing profile form. Initialize must run first: it
 * reads the enabled switches, initializes the admin store, and initializes the user store only
 * when user profiles are allowed. The profile and rule methods for users check the user store's
 * Initialized flag and pass each request to that store. When they do, they first convert profiles
 * with the two nested converters. The default profile is looked up in the admin store first and
 * then in the user store, and that lookup also feeds the default-profile policy built for WiFi on
 * PostConnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;

namespace sydeTix.ConfigMgr.NPCfg
{
    /// <summary>
    /// ConfigHelper is manages configuration for user defined Network Profiles.
    /// </summary>
    class ConfigHelper
    {
        #region Logger

        /// <summary>
        /// Shared logger with a "NtwkProf: " prefix, passed into both store handlers and every
        /// converter and policy builder created here, so all their messages carry the same prefix.
        /// </summary>
        readonly AppLog _log = new AppLog("NtwkProf: ", true);

        #endregion Logger

        #region Fields

        /// <summary>
        /// Holds profiles configured by the administrator; its DefaultProfile takes precedence over
        /// the user store's default in GetDefaultProfile.
        /// </summary>
        readonly AdminNPStoreHandler _adminStoreHandler;
        /// <summary>
        /// Holds user-created profiles and rules; every user-facing operation below gates on its
        /// Initialized flag.
        /// </summary>
        readonly UserNPStoreHandler _userStoreHandler;
        bool _enabled;
        bool _allowUserProfiles;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The setter is private so only Initialize can change it, and each change is logged at
        /// verbose level.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _enabled;
            }
            private set
            {
                _enabled = value;
                _log.Verbose("Network Profiles enabled = {0}", _enabled);
            }                                
        }

        /// <summary>
        /// Set only inside Initialize and only when IsEnabled is true, so it keeps its default
        /// false when network profiles are disabled.
        /// </summary>
        public bool AllowUserProfiles
        {
            get
            {
                return _allowUserProfiles;
            }
            private set
            {
                _allowUserProfiles = value;
                _log.Verbose("User Network Profiles enabled = {0}", _allowUserProfiles);
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Both handlers are created here but not initialized; nothing reads or writes a store
        /// until Initialize has run.
        /// </summary>
        public ConfigHelper()
        {
            _adminStoreHandler = new AdminNPStoreHandler(_log);
            _userStoreHandler = new UserNPStoreHandler(_log);
        }

        #endregion Constructor

        #region Public API

        /// <summary>
        /// When profiles are disabled neither store's Initialize is called, so the user-facing
        /// methods that check _userStoreHandler.Initialized return
        /// ERROR_NTWKPROF_STORE_NOT_INITIALIZED or false.
        /// </summary>
        public void Initialize()
        {
            IsEnabled = ConfigManager.ConfigManagerInstance.GetNtwkProfsEnabledStatus();   
     
            if (IsEnabled)
            {
                // The admin store is initialized before the user store so that its DefaultProfile
                // is known when deciding whether the user store needs its own default.
                _adminStoreHandler.Initialize();
                AllowUserProfiles = ConfigManager.ConfigManagerInstance.GetUserNtwkProfsEnabledStatus();
            
                if (AllowUserProfiles)
                {
                    _userStoreHandler.Initialize();

                    // Initialize the Default Profile only if there is no profile 
                    // configured by admin
                    if (_adminStoreHandler.DefaultProfile == null)
                    {
                        // Example: if the admin store has no default profile, the user store
                        // creates one here; if the admin store has one, the user store gets none,
                        // and GetDefaultProfile returns the admin profile.
                        _userStoreHandler.InitDefaultProfile();
                    }
                }
            }
            else
            {
                _log.Info("Network profiles is disabled.");
            }
        }

        /// <summary>
        /// Returns the Policies for all User configured Network Profiles.
        /// </summary>
        /// <param name="policies"></param>
        /// <returns></returns>
        public bool GetPoliciesForUserProfiles(out List<Policy> policies)
        {
            bool exists = false;
            policies = new List<Policy>();

            // User Profiles
            //
            if(_userStoreHandler != null)
            {
                // One builder is reused for every rule; each rule is expanded into policies for
                // both events in the array below.
                PolicyBuilder policyBuilder = new PolicyBuilder(_log);
                EventType[] events = new EventType[] { EventType.NetworkScan, EventType.PostConnect };
                List<Policy> userPolicies;

                // The result is true if at least one rule produced policies; rules whose
                // CreatePolicies returns false add nothing and are skipped silently.
                foreach (RuleCfg rule in _userStoreHandler.GetRulesIterator())
                {
                    userPolicies = null;

                    if (policyBuilder.CreatePolicies(rule, events, out userPolicies))
                    {
                        policies.AddRange(userPolicies);
                        exists = true;
                    }                    
                }
            }
            _log.Info("Policies for user network profile loaded successfully.");
            return exists;
        }

        /// <summary>
        /// Returns false with an empty list when the user store is not initialized; otherwise the
        /// store's own list and result replace them.
        /// </summary>
        internal bool GetProfileNames(out List<string> namesList)
        {
            namesList = new List<string>();

            if (!_userStoreHandler.Initialized)
            {
                return false;
            }

            return _userStoreHandler.GetProfileNames(out namesList);
        }

        /// <summary>
        /// Returns the profile with the flags that tell the caller whether it may edit or delete
        /// it. The default profile is found by name through IsDefaultProfile, but its content may
        /// come from either store.
        /// </summary>
        internal EnumErrorCode GetProfile(string name, out UserNtwkProf userNp)
        {
            userNp = null;

            if (!_userStoreHandler.Initialized)
            {
                return EnumErrorCode.ERROR_NTWKPROF_STORE_NOT_INITIALIZED;
            }

            EnumErrorCode error = default(EnumErrorCode);
            NtwkProfConfig profileCfg = null;
            CfgToUserProfConverter converter = new CfgToUserProfConverter(_log);

            EnumNtwkProfStore? defaultProfileStore = null;

            if (_userStoreHandler.IsDefaultProfile(name))
            {
                // Return the default profile in which ever store it is configured.
                // Either Admin or User can configure the default profile.

                if (GetDefaultProfile(out profileCfg, out defaultProfileStore))
                {
                    userNp = converter.Convert(profileCfg);
                    // Whatever name the stored default profile has, the caller always sees it as
                    // "Default".
                    userNp.Name = "Default";
                    userNp.IsDefault = true;
                    // The user can edit the default profile only when it lives in the user store;
                    // a default profile that comes from the admin store is read-only, and the
                    // default profile can never be deleted.
                    userNp.CanModify = (EnumNtwkProfStore.User == defaultProfileStore) ? true : false;
                    userNp.CanDelete = false;
                    error = EnumErrorCode.ERROR_SUCCESS;
                }
            }
            else
            {
                // Names that are not the default profile are looked up only in the user store, so
                // admin profiles other than the default are not reachable through this method.
                error = _userStoreHandler.GetProfileByName(name, out profileCfg);

                if (EnumErrorCode.ERROR_SUCCESS == error)
                {
                    userNp = converter.Convert(profileCfg);
                    // Whether a user profile can be deleted is decided by the store; every user
                    // profile can be modified.
                    userNp.CanDelete = _userStoreHandler.IsDeletable(profileCfg);
                    userNp.CanModify = true;
                }
            }

            return error;
        }

        /// <summary>
        /// Converts the caller's profile into the stored configuration form and lets the user store
        /// accept or reject it, returning the store's error code as-is.
        /// </summary>
        internal EnumErrorCode AddProfile(UserNtwkProf np)
        {
            if (!_userStoreHandler.Initialized)
            {
                return EnumErrorCode.ERROR_NTWKPROF_STORE_NOT_INITIALIZED;
            }

            UserProfToCfgConverter converter = new UserProfToCfgConverter(_log);
            NtwkProfConfig profile = converter.Convert(np);
            

            return _userStoreHandler.AddProfile(profile);
        }

        /// <summary>
        /// The name identifies the existing profile to replace; np supplies the new content after
        /// conversion.
        /// </summary>
        internal EnumErrorCode ModifyProfile(string name, UserNtwkProf np)
        {
            if (!_userStoreHandler.Initialized)
            {
                return EnumErrorCode.ERROR_NTWKPROF_STORE_NOT_INITIALIZED;
            }

            UserProfToCfgConverter converter = new UserProfToCfgConverter(_log);
            NtwkProfConfig profile = converter.Convert(np);

            return _userStoreHandler.ModifyProfile(name, profile);
        }

        internal EnumErrorCode DeleteProfile(string name)
        {
            if (!_userStoreHandler.Initialized)
            {
                return EnumErrorCode.ERROR_NTWKPROF_STORE_NOT_INITIALIZED;
            }

            return _userStoreHandler.DeleteProfile(name);
        }

        /// <summary>
        /// Validation runs before the rule is stored: a null rule, null criteria, an empty
        /// NetworkName or an empty TargetProfile yields ERROR_NTWKPROF_BAD_RULE.
        /// </summary>
        internal EnumErrorCode SetRule(NtwkProfRule rule)
        {
            if (!_userStoreHandler.Initialized)
            {
                return EnumErrorCode.ERROR_NTWKPROF_STORE_NOT_INITIALIZED;
            }
            
            if (!IsRuleValid(rule))
            {
                return EnumErrorCode.ERROR_NTWKPROF_BAD_RULE;
            }

            // The rule's key is the pair of media type and network name. Example: WiFi plus a
            // network named "Cafe" becomes a NetworkType that the store maps to
            // rule.TargetProfile.
            NetworkType networkType = new NetworkType(rule.Criteria.Media, rule.Criteria.NetworkName);

            return _userStoreHandler.SetRule(networkType, rule.TargetProfile);
        }

        internal EnumErrorCode DeleteRule(NtwkProfRule rule)
        {
            if (!_userStoreHandler.Initialized)
            {
                return EnumErrorCode.ERROR_NTWKPROF_STORE_NOT_INITIALIZED;
            }

            // Deleting needs only the criteria that form the key, so the target profile is not
            // checked here, unlike in SetRule.
            if (null == rule || !IsCriteriaValid(rule.Criteria))
            {
                return EnumErrorCode.ERROR_NTWKPROF_BAD_RULE;
            }

            NetworkType networkType = new NetworkType(rule.Criteria.Media, rule.Criteria.NetworkName);

            return _userStoreHandler.DeleteRule(networkType);
        }

        /// <summary>
        /// Unlike the other user methods, this one does not check Initialized and relies on the
        /// store's GetRules result; userRules is null on any failure.
        /// </summary>
        internal EnumErrorCode GetUserNtwkProfRules(out List<NtwkProfRule> userRules)
        {
            List<RuleCfg> rules = null;

            EnumErrorCode error = _userStoreHandler.GetRules(out rules);
            userRules = null;

            if (EnumErrorCode.ERROR_SUCCESS != error)
            {
                return error;
            }

            List<NtwkProfRule> temp = new List<NtwkProfRule>();

            rules.ForEach((RuleCfg rule) =>
            {
                NtwkProfRule userRule = new NtwkProfRule();

                // Only NetworkType criteria are translated; a rule with any other criteria type is
                // still returned with its target profile, but its Criteria is not set here.
                if (rule.Criteria is NetworkType)
                {
                    NetworkType netType = rule.Criteria as NetworkType;
                    // NtwkProfCriteria takes the name first and the media second, the reverse of
                    // the NetworkType constructor.
                    userRule.Criteria = new NtwkProfCriteria(netType.Name, netType.Media);
                }

                userRule.TargetProfile = rule.TargetProfile;

                temp.Add(userRule);
            });

            // The list is published only after every rule has been converted, so the caller sees
            // either the full list or null.
            userRules = temp;

            return EnumErrorCode.ERROR_SUCCESS;
        }


        /// <summary>
        /// Only the network name is required; the media value is not checked.
        /// </summary>
        bool IsCriteriaValid(NtwkProfCriteria criteria)
        {
            return null != criteria && !string.IsNullOrEmpty(criteria.NetworkName);
        }

        bool IsRuleValid(NtwkProfRule rule)
        {
            if (null == rule || !IsCriteriaValid(rule.Criteria) || string.IsNullOrEmpty(rule.TargetProfile))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds which user profile a rule maps to for the given network; targetProfile stays empty
        /// when the store is not initialized and otherwise comes from the store.
        /// </summary>
        internal EnumErrorCode GetProfileForNetwork(string networkName, EnumMediaType media, out string targetProfile)
        {
            targetProfile = string.Empty;

            if (!_userStoreHandler.Initialized)
            {
                return EnumErrorCode.ERROR_NTWKPROF_STORE_NOT_INITIALIZED;
            }

            NetworkType network = new NetworkType(media, networkName);

            return _userStoreHandler.GetProfileForCriteria(network, out targetProfile);
        }

        /// <summary>
        /// Looks a profile up by name in one named store and reports only found or not found,
        /// logging the store's error code when the lookup fails.
        /// </summary>
        internal bool GetProfile(string name, EnumNtwkProfStore store, out NtwkProfConfig profile)
        {
            profile = null;
            EnumErrorCode error = default(EnumErrorCode);

            switch (store)
            {
                case EnumNtwkProfStore.User:
                    error = _userStoreHandler.GetProfileByName(name, out profile);
                    break;
                case EnumNtwkProfStore.Admin:
                    error = _adminStoreHandler.GetProfileByName(name, out profile);
                    break;
                default:
                    _log.Error("Network Profile store not known = {0}", store.ToString());
                    break;
            }

            bool found = (EnumErrorCode.ERROR_SUCCESS == error);

            if (!found)
            {
                _log.Error("Network Profile '{0}' not found in store '{1}', error = {2}", name, store.ToString(), error);
            }

            return found;
        }

        internal bool GetPoliciesForDefaultProfile(out List<Policy> policies)
        {
            policies = new List<Policy>();
            bool exists = false;

            // The default-profile policy is built only for the PostConnect event and only for WiFi
            // media.
            EventType[] events = new EventType[] { EventType.PostConnect };
            EnumMediaType[] mediaTypes = new EnumMediaType[] { EnumMediaType.WiFi };

            NtwkProfConfig profile;
            EnumNtwkProfStore? profileStore;

            foreach (EnumMediaType mediaType in mediaTypes)
            {
                profile = null;
                // The default profile is looked up again for each media type; if neither store has
                // one, this media type is skipped and exists stays false.
                GetDefaultProfile(out profile, out profileStore);
                if (null != profile)
                {
                    Policy policy = null;
                    PolicyBuilder policyBuilder = new PolicyBuilder(_log);
                    // The policy condition matches on "Network.Media" with the enum name of the
                    // media, so WiFi produces the value "WiFi".
                    KeyValuePair<string, string> keyValuePair = new KeyValuePair<string, string>("Network.Media", mediaType.ToString());

                    foreach (EventType eventType in events)
                    {


                        // The cast is reached only when profile is non-null, and GetDefaultProfile
                        // sets the store whenever it sets the profile. Each call overwrites
                        // exists, so the method returns the outcome of the last event and media
                        // pair built.
                        exists = policyBuilder.CreatePolicy(eventType, keyValuePair, profile.Name, (EnumNtwkProfStore)profileStore, out policy);
                        if (exists)
                        {
                            policies.Add(policy);
                        }
                    }
                }
            }
            return exists;
        }

        #region Default Profile Helpers

        /// <summary>
        /// The admin default wins over the user default. When neither exists, both outputs stay
        /// null, an error is logged and the method returns false.
        /// </summary>
        internal bool GetDefaultProfile(out NtwkProfConfig profile, out EnumNtwkProfStore? store)
        {
            profile = null;
            store = null;
            bool result = true;

            // Check admin level profiles
            if (null != _adminStoreHandler.DefaultProfile)
            {
                profile = _adminStoreHandler.DefaultProfile;
                store = EnumNtwkProfStore.Admin;
            }
            // Check user level profiles
            else if (null != _userStoreHandler.DefaultProfile)
            {
                profile = _userStoreHandler.DefaultProfile;
                store = EnumNtwkProfStore.User;
            }
            else
            {
                _log.Error("Default network profile not found...");
                result = false;
            }
            return result;
        }

        #endregion Default Profile Helpers

        #endregion Public API

        #region CfgToUserProfileConverter

        /// <summary>
        /// Builds a UserNtwkProf from a stored profile by visiting each flag and system setting.
        /// Each Visit method fills in one part of the object under construction.
        /// </summary>
        class CfgToUserProfConverter : INPCfgVisitor
        {
            #region Logger

            readonly IAppLog _log;           

            #endregion  Logger

            /// <summary>
            /// The profile being filled in by the current Convert call; the Visit methods write
            /// into it, so they are only meaningful while Convert is running.
            /// </summary>
            UserNtwkProf _dst;

            public CfgToUserProfConverter(IAppLog log)
            {
                _log = log;
            }
            /// <summary>
            /// Any state other than NoProxy or UseProxy leaves a new ProxySetting with its default
            /// values.
            /// </summary>
            void INPCfgVisitor.VisitProxySetting(ProxySettingCfg src)
            {
                _dst.ProxySetting = new ProxySetting();

                switch (src.State)
                {
                    case EnumProxyState.NoProxy:
                        _dst.ProxySetting.State = EnumProxyState.NoProxy;
                        break;

                    case EnumProxyState.UseProxy:

                        _dst.ProxySetting.State = EnumProxyState.UseProxy;
                        _dst.ProxySetting.AutoDetect = src.AutoDetect;
                        _dst.ProxySetting.AutoConfigUrl = src.AutoConfigURL;
                        
                        if (null != src.Exceptions)
                        {
                            // The stored exception list is one semicolon-separated string; for
                            // example, "a.com;b.com" becomes the two entries "a.com" and "b.com".
                            _dst.ProxySetting.Exceptions = new List<string>(src.Exceptions.Split(';'));
                        }

                        _dst.ProxySetting.BypassLocalAddresses = src.BypassLocalAddresses;

                        // A single ServerAddressCfg means one server for all protocols; anything
                        // else, including a null Item, is treated as protocol-specific servers.
                        if (src.Item is ServerAddressCfg)
                        {
                            _dst.ProxySetting.UseProtocolSpecificServers = false;
                            ServerAddressCfg srvAddrCfg = src.Item as ServerAddressCfg;

                            if (null != srvAddrCfg)
                            {
                                _dst.ProxySetting.Server = ConvertServerAddress(srvAddrCfg);
                            }
                        }
                        else
                        {
                            // If Item is neither type, the flag is still true but no
                            // ProtocolSpecificServers object is attached.
                            _dst.ProxySetting.UseProtocolSpecificServers = true;
                            ProtocolSpecificServersCfg protocolSrvCfg = src.Item as ProtocolSpecificServersCfg;

                            if (null != protocolSrvCfg)
                            {
                                ProtocolSpecificServers protocolServer = new ProtocolSpecificServers();

                                if (null != protocolSrvCfg.HttpServer)
                                {
                                    protocolServer.HttpServer = ConvertServerAddress(protocolSrvCfg.HttpServer);
                                }

                                if (null != protocolSrvCfg.HttpsServer)
                                {
                                    protocolServer.HttpsServer = ConvertServerAddress(protocolSrvCfg.HttpsServer);
                                }

                                if (null != protocolSrvCfg.FtpServer)
                                {
                                    protocolServer.FtpServer = ConvertServerAddress(protocolSrvCfg.FtpServer);
                                }

                                if (null != protocolSrvCfg.SocksServer)
                                {
                                    protocolServer.SocksServer = ConvertServerAddress(protocolSrvCfg.SocksServer);
                                }

                                _dst.ProxySetting.ProtocolSpecificServers = protocolServer;
                            }
                        }

                        break;
                }
            }

            /// <summary>
            /// The port is stored as text and parsed here, for example "8080" becomes 8080. Text
            /// that is not a number makes int.Parse throw, and Convert does not catch the
            /// exception.
            /// </summary>
            static ServerAddress ConvertServerAddress(ServerAddressCfg addr)
            {
                return new ServerAddress() { Hostname = addr.Hostname, Port = int.Parse(addr.Port) };
            }

            void INPCfgVisitor.VisitPrinterSetting(PrinterSettingCfg src)
            {
                _dst.PrinterSetting = new PrinterSetting();

                // Only the default printer path is carried over into the user-facing printer
                // setting.
                _dst.PrinterSetting.DefaultPrinter = new PrinterInfo(src.DefaultPrinterPath);
            }

            /// <summary>
            /// The presence of a flag in the stored profile is what makes the matching boolean
            /// true; flags that are absent leave it false.
            /// </summary>
            void INPCfgVisitor.VisitHomeNetwork(HomeNetworkFlag flag)
            {
                _dst.HomeNetwork = true;
            }

            void INPCfgVisitor.VisitPhoneOrMiFiNetwork(PhoneOrMiFiNetworkFlag flag)
            {
                _dst.PhoneOrMifiNetwork = true;
            }

            void INPCfgVisitor.VisitDisableVPNAutoConnect(DisableVPNAutoConnectFlag flag)
            {
                _dst.DisableVPNAutoConnect = true;
            }

            void INPCfgVisitor.VisitAutoConnect(DisableAutoConnectFlag flag)
            {
                _dst.DisableAutoConnect = true;
            }

            /// <summary>
            /// Convert network profile configuration to Network profile
            /// </summary>
            /// <param name="src"></param>
            /// <returns></returns>
            internal UserNtwkProf Convert(NtwkProfConfig src)
            {
                // A null input is logged and returns null rather than throwing.
                if (null == src)
                {
                    _log.Error("Cannot convert null network profile config");
                    return null;
                }

                // A fresh target is created on every call, so one converter can be reused for
                // several conversions in sequence.
                _dst = new UserNtwkProf();

                // name
                _dst.Name = src.Name;

                // flags
                //
                foreach (Flag flag in src.Flags)
                {
                    // Each flag's Accept calls back into the matching Visit method, which sets the
                    // corresponding property on _dst.
                    flag.Accept(this);
                }

                // system settings
                //
                foreach (SystemSettingCfg sysSettingCfg in src.SystemSettings)
                {
                    // System settings are visited after the flags and fill in ProxySetting or
                    // PrinterSetting through their Visit methods.
                    sysSettingCfg.Accept(this);
                }

                return _dst;       
                                
            }
        }
            
        #endregion CfgToUserProfileConverter

        #region UserProfileToCfgConverter

        /// <summary>
        /// The reverse converter: builds the stored NtwkProfConfig from a user-facing profile,
        /// turning each true boolean into a flag object and each setting into its configuration
        /// object.
        /// </summary>
        class UserProfToCfgConverter
        {
            #region Logger

            readonly IAppLog _log;            

            #endregion Logger

            public UserProfToCfgConverter(IAppLog log)
            {
                _log = log;
            }        

            /// <summary>
            /// Converts ProxySetting object to ProxySettingCfg object
            /// </summary>
            /// <param name="src">The Source ProxySetting object.</param>
            /// <returns>The Converted ProxySettingCfg object.</returns>
            private ProxySettingCfg CreateProxySettingObject(ProxySetting src)
            {
                // Returns null only when src is null; any state other than UseProxy or NoProxy
                // returns a new ProxySettingCfg whose state is not set here.
                ProxySettingCfg dst = null;
                // ProxySetting object has a value.
                //
                if (null != src)
                {
                    dst = new ProxySettingCfg();

                    switch (src.State)
                    {
                        // State - ON
                        //
                        case EnumProxyState.UseProxy:
                            dst.State = EnumProxyState.UseProxy;
                            dst.AutoConfigURL = src.AutoConfigUrl;
                            dst.AutoDetect = src.AutoDetect;
                            dst.Item = ConvertProxyServers(src);
                            if (src.Exceptions != null)
                            {
                                // The exceptions are joined with a trailing separator and then
                                // trimmed; for example, ["a.com","b.com"] becomes "a.com;b.com;"
                                // and then "a.com;b.com". An empty list adds nothing, so
                                // Exceptions keeps its initial value.
                                src.Exceptions.ForEach(e => dst.Exceptions += e + ';');
                                if (dst.Exceptions != null)
                                {
                                    dst.Exceptions = dst.Exceptions.TrimEnd(';');
                                }
                            }

                            dst.BypassLocalAddresses = src.BypassLocalAddresses;
                            break;

                        // State - OFF
                        //
                        case EnumProxyState.NoProxy:
                            dst.State = EnumProxyState.NoProxy;
                            break;

                    }
                }

                return dst;
            }

            /// <summary>
            /// Converts ProxySetting Server Lists to ProxySettingCfg Server Lists.
            /// </summary>
            /// <param name="src">The Source ProxySetting object.</param>
            /// <returns>The Converted ProxySettingCfg Server object(s).</returns>
            private object ConvertProxyServers(ProxySetting src)
            {
                // Returns a ProtocolSpecificServersCfg, a single ServerAddressCfg, or null; the
                // result is stored in ProxySettingCfg.Item, and VisitProxySetting tells the two
                // kinds apart by type.
                object rValue = null;

                // ProxySetting using Protocol Specific Servers
                //
                if (src.UseProtocolSpecificServers == true)
                {
                    // Create the retval
                    ProtocolSpecificServers protocolServer = src.ProtocolSpecificServers;

                    // Protocol-specific mode with no server set gives a null Item.
                    if (null == protocolServer)
                    {
                        return rValue;
                    }

                    ProtocolSpecificServersCfg pSCfg = new ProtocolSpecificServersCfg();

                    // HTTP Server
                    //
                    if (protocolServer.HttpServer != null)
                    {
                        // Ports are written back as text, for example 8080 becomes "8080", which
                        // ConvertServerAddress parses again when the profile is read.
                        pSCfg.HttpServer = new ServerAddressCfg(protocolServer.HttpServer.Hostname, protocolServer.HttpServer.Port.ToString());
                    }

                    // HTTPS Server
                    //
                    if (protocolServer.HttpsServer != null)
                    {
                        pSCfg.HttpsServer = new ServerAddressCfg(protocolServer.HttpsServer.Hostname, protocolServer.HttpsServer.Port.ToString());
                    }

                    // FTP Server
                    //
                    if (protocolServer.FtpServer != null)
                    {
                        pSCfg.FtpServer = new ServerAddressCfg(protocolServer.FtpServer.Hostname, protocolServer.FtpServer.Port.ToString());
                    }

                    // SOCKS Server
                    //
                    if (protocolServer.SocksServer != null)
                    {
                        pSCfg.SocksServer = new ServerAddressCfg(protocolServer.SocksServer.Hostname, protocolServer.SocksServer.Port.ToString());
                    }

                    // Add it to the return object
                    rValue = pSCfg;
                }
                // ProxySetting not using Protocol Specific Servers
                //
                else
                {
                    // In single-server mode a missing Server leaves Item null.
                    ServerAddress server = src.Server;

                    // Add it to the return object
                    if (null != server)
                    {
                        rValue = new ServerAddressCfg(server.Hostname, server.Port.ToString());
                    }
                }

                return rValue;
            }

            /// <summary>
            /// Builds flags in a fixed order (home, disable auto-connect, disable VPN auto-connect,
            /// phone or MiFi) and then the printer setting before the proxy setting; a null src
            /// returns null.
            /// </summary>
            internal NtwkProfConfig Convert(UserNtwkProf src)
            {                             
                if(null == src)
                {
                    return null;
                }

                // Create flags
                //
                List<Flag> flagList = new List<Flag>();

                // Create HomeNetwork Flag
                //
                if (src.HomeNetwork)
                {
                    flagList.Add(new HomeNetworkFlag());
                }

                // Create Disable Auto Connect Flag
                //
                if (src.DisableAutoConnect)
                {
                    flagList.Add(new DisableAutoConnectFlag());
                }

                // Create Disable VPN Auto Connect Flag
                //
                if (src.DisableVPNAutoConnect)
                {
                    flagList.Add(new DisableVPNAutoConnectFlag());
                }

                // Create Phone or MiFi Network flag
                //
                if (src.PhoneOrMifiNetwork)
                {
                    flagList.Add(new PhoneOrMiFiNetworkFlag());
                }

                // Create SystemSettings
                //
                List<SystemSettingCfg> systemSettingsCfg = new List<SystemSettingCfg>();

                // Create Printer Setting
                //
                if (null != src.PrinterSetting)
                {
                    // Expects DefaultPrinter to be set whenever PrinterSetting is present, because
                    // its Path is read without a null check.
                    systemSettingsCfg.Add(new PrinterSettingCfg(src.PrinterSetting.DefaultPrinter.Path));
                }

                // Create Proxy Setting
                //
                if (null != src.ProxySetting)
                {
                    // src.ProxySetting is non-null here, so CreateProxySettingObject always
                    // returns an object and no null entry is added.
                    ProxySettingCfg proxySetting = CreateProxySettingObject(src.ProxySetting);
                    systemSettingsCfg.Add(proxySetting);
                }

                // The name is copied directly from the user profile.
                return new NtwkProfConfig(src.Name, flagList.ToArray(), systemSettingsCfg.ToArray());                
            }
        }

        #endregion UserProfileToCfgConverter

    }
}
