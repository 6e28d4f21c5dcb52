/*
 * Turns network profile rules into engine policies and keeps the per-user and administrator
 * network profile stores. PolicyBuilder turns a rule's criteria (one name/value test, or two
 * joined by a logical operator) into a CriteriaType and wraps it in an NP policy whose single
 * action applies the target profile. UserNPStoreHandler loads UserNetworkProfiles.xml into two
 * dictionaries, profiles by name and rules by criteria string, edits them and writes both back on
 * every change, dispatching a policy update event when rules are affected. AdminNPStoreHandler
 * only reads the administrator's NetworkProfiles.xml and its optional default profile. On both
 * handlers Initialize must run before the other members, because it creates the dictionaries they
 * use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Collections;


using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.EngineConfigData;
using sydeTix.galroLor;
using System.Data;


using System.Security.Principal;
using Microsoft.Win32;
using sydeTix.DataStoreHelpers;

using sydeTix.SystemSettingsHelper;


namespace sydeTix.ConfigMgr.NPCfg
{
    /// <summary>
    /// Inner class to construct policy data structures from the network profile information
    /// </summary>
    class PolicyBuilder
    {
        readonly IAppLog _log;   //!< Logger instance
        public PolicyBuilder(IAppLog log)
        {
            _log = log;
        }
        internal delegate CriteriaType CriteriaCreatorDelegate(KeyValuePair<string, string> leftCond, KeyValuePair<string, string>? rightCond, LogicalOperatorType? oper);

        /// <summary>
        /// Builds one policy per event from a single rule. The rule's criteria is turned into a
        /// CriteriaType once, through ConvertToPolicyCriteria passed as the delegate, and every
        /// policy shares that same criteria object. Returns true if at least one policy was added,
        /// so an empty evts array gives false with an empty list. All policies target the User
        /// store.
        /// </summary>
        public bool CreatePolicies(RuleCfg rule, EventType[] evts, out List<Policy> policies)
        {
            bool returnStatus = false;
            policies = new List<Policy>();
            CriteriaType criteria = rule.Criteria.CreatePolicyCriteria(new PolicyBuilder.
                CriteriaCreatorDelegate(ConvertToPolicyCriteria));
            if (criteria == null)
            {
                return false;
            }
            Policy p;
            foreach (EventType evt in evts)
            {
                p = InternalCreatePolicy(evt, criteria, rule.TargetProfile, EnumNtwkProfStore.User);
                if (p != null)
                {
                    policies.Add(p);
                    returnStatus = true;
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Single-condition variant: the criteria is one EQUALS test built from cond, with no right
        /// side or operator. The caller chooses the store, and the result is true only when a
        /// policy came back.
        /// </summary>
        public bool CreatePolicy(EventType evt, KeyValuePair<string, string> cond, string profileName, EnumNtwkProfStore store, out Policy p)
        {
            bool retStatus = false;
            p = null;
            CriteriaType criteria = ConvertToPolicyCriteria(cond, null, null);
            if (criteria != null)
            {
                p = InternalCreatePolicy(evt, criteria, profileName, store);
                retStatus = (null != p);
            }
            return retStatus;
        }

        /// <summary>
        /// Every policy built here has exactly one action, APPLY_NETWORK_PROFILE, with Name set to
        /// the profile name and Store set to the enum's name, so EnumNtwkProfStore.User is passed
        /// as "User". The result type is ignored.
        /// </summary>
        private Policy InternalCreatePolicy(EventType evt, CriteriaType ct, string profileName, EnumNtwkProfStore store)
        {
            Policy p = new Policy();
            p.Criteria = ct;
            p.Type = EnumPolicyType.NP;
            p.Event = evt;
            // construct method
            p.ActionList = new Method[1];
            p.ActionList[0] = new Method(EnumMethodNameType.APPLY_NETWORK_PROFILE, MethodType.IgnoreResult,
                new MethodParameter("Name", profileName), new MethodParameter("Store", store.ToString()));
            return p;
        }

        /// <summary>
        /// An equality condition whose only item is an XML element named after the key, with the
        /// value as its text. For example ("SSID", "Office") gives an element SSID whose inner text
        /// is Office.
        /// </summary>
        private Condition GetCondition(string name, string value)
        {
            Condition condition = new Condition();
            condition.Operator = OperatorType.EQUALS;
            condition.Items = new System.Xml.XmlNode[1];
            condition.Items[0] = GetNode(name, value);
            return condition;
        }

        /// <summary>
        /// Each node comes from a new, throwaway XmlDocument and has an empty namespace. An invalid
        /// element name makes CreateNode throw; the error is logged and null is returned, so the
        /// condition's item is then null.
        /// </summary>
        private System.Xml.XmlNode GetNode(string name, string value)
        {
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                System.Xml.XmlNode node = doc.CreateNode("element", name, "");
                node.InnerText = value;
                return node;
            }
            catch (System.Exception e)
            {
                _log.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Both sides are single EQUALS conditions, each wrapped in its own CriteriaType, so this
        /// builds exactly one level of nesting: left oper right.
        /// </summary>
        private LogicalNodeType GetLogicalNode(KeyValuePair<string, string> leftCond,
             KeyValuePair<string, string> rightCond, LogicalOperatorType oper)
        {
            CriteriaType lCondition = new CriteriaType();
            lCondition.Item = GetCondition(leftCond.Key, leftCond.Value);
            CriteriaType rCondition = new CriteriaType();
            rCondition.Item = GetCondition(rightCond.Key, rightCond.Value);
            LogicalNodeType logicalType = new LogicalNodeType();
            logicalType.Type = oper;
            logicalType.Left = lCondition;
            logicalType.Right = rCondition;
            return logicalType;
        }

        /// <summary>
        /// Matches CriteriaCreatorDelegate so a rule's criteria can call back into it. A right
        /// condition without an operator is rejected with null, which makes CreatePolicies return
        /// false. An operator without a right condition is ignored and only the left condition is
        /// used.
        /// </summary>
        internal CriteriaType ConvertToPolicyCriteria(KeyValuePair<string, string> leftCond,
            KeyValuePair<string, string>? rightCond, LogicalOperatorType? oper)
        {
            object item = null;
            if (rightCond != null && oper == null)
            {
                return null;
            }
            if (rightCond != null)
            {
                item = GetLogicalNode(leftCond, rightCond.Value, oper.Value);
            }
            else
            {
                item = GetCondition(leftCond.Key, leftCond.Value);
            }
            CriteriaType ct = new CriteriaType();
            ct.Item = item;
            return ct;
        }
    }   // PolicyBuilder
    #region Inner Classes
    /// <summary>
    /// The per-user store. Profiles are keyed by name and rules by the string form of their
    /// criteria, so two criteria that print the same count as one rule. Every successful change is
    /// written straight to the file.
    /// </summary>
    internal class UserNPStoreHandler
    {
        const string StoreFileName = "UserNetworkProfiles.xml";
        readonly string _storeFilePath;
        readonly IAppLog _log;
        private const string NETWORKPROFILES_FOLDER = "Network Profiles";
        //! Map of (Unique network profile name, network profile)
        private Dictionary<string, NtwkProfConfig> _profiles;
        //! Map of Policy String as key to Rule info
        private Dictionary<string, RuleCfg> _rules;
        public const string DEFAULT_PROFILE_NAME = "Default";
        public bool Initialized { get; private set; }
        public NtwkProfConfig DefaultProfile
        {
            // Uses _profiles, so calling this before Initialize throws because the dictionary is
            // still null. The name match is exact and case-sensitive.
            get { return _profiles.ContainsKey(DEFAULT_PROFILE_NAME) ? _profiles[DEFAULT_PROFILE_NAME] : null; }
            private set { _profiles[DEFAULT_PROFILE_NAME] = value; }  // set from code area
        }

        /// <summary>
        /// Constructor takes the network profiles file name
        /// </summary>
        public UserNPStoreHandler(IAppLog log)
        {
            _log = log;
            // The Network Profiles folder under the current user's application data path is
            // created here if missing, so Save can write there even before any file exists.
            string path = Path.Combine(CurrentUserUtils.GetCurrentUserAppDataPath(), NETWORKPROFILES_FOLDER);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            _storeFilePath = Path.Combine(path, StoreFileName);
            Initialized = false;
        }

        /// <summary>
        /// Initializes the network profiles database. Read the file and add rules and profiles
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            try
            {
                // Both dictionaries are rebuilt on every call, so calling it again drops any edits
                // that were never saved and reloads the file.
                _profiles = new Dictionary<string, NtwkProfConfig>();
                _rules = new Dictionary<string, RuleCfg>();

                // A missing file is not an error: the store starts empty and still counts as
                // initialized.
                if (System.IO.File.Exists(_storeFilePath))
                {
                    using (System.IO.TextReader reader = new System.IO.StreamReader(_storeFilePath))
                    {
                        System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(NtwkProfsStore));
                        NtwkProfsStore store = (NtwkProfsStore)s.Deserialize(reader);
                        // populate all the rules and profiles
                        foreach (RuleCfg rule in store.Rules)
                        {
                            // Entries that repeat a key overwrite earlier ones, so the last rule
                            // per criteria string and the last profile per name are kept.
                            _rules[rule.Criteria.ToString()] = rule;
                        }

                        foreach (NtwkProfConfig prof in store.Profiles)
                        {
                            _profiles[prof.Name] = prof;
                        }
                    }
                }
                Initialized = true;
            }
            catch (Exception e)
            {
                // A read or deserialize error leaves Initialized unchanged, so a first call that
                // fails returns false.
                _log.Error("Failed to load user network profiles file: <{0}>, with Exception: <{1}>", _storeFilePath, e);
            }
            return Initialized;
        }

        public void InitDefaultProfile()
        {
            // Only runs when no profile named Default was loaded, so an existing Default is never
            // rebuilt from current system settings.
            if (DefaultProfile == null)    // means there is no default profile read from DB
            {
                CurrentUserUtils currentUserUtils = new CurrentUserUtils();
                bool IsImpersonationSuccess = false;
                try
                {
                    // Reading the printer and proxy settings while impersonating the logged-on
                    // user gives that user's values rather than the service account's. The finally
                    // block undoes impersonation only when it actually succeeded.
                    IsImpersonationSuccess = currentUserUtils.ImpersonateCurrentLoggedOnUser();

                    // Printer and proxy settings - initialize from the current settings
                    List<Flag> flags = new List<Flag>();
                    List<SystemSettingCfg> systemSettings = new List<SystemSettingCfg>();

                    PrinterSettingCfg printSett = GetCurrentPrinterSettings();
                    if (printSett != null)
                    {
                        systemSettings.Add(printSett);
                    }

                    ProxySettingCfg proxSett = GetCurrentProxySettings();
                    if (proxSett != null)
                    {
                        systemSettings.Add(proxSett);
                    }


                    // The Default profile gets no flags and only the system settings that could be
                    // read, which may be none. It is stored through the DefaultProfile setter,
                    // which writes into _profiles.
                    DefaultProfile = new NtwkProfConfig(DEFAULT_PROFILE_NAME, flags.ToArray(), systemSettings.ToArray());  // add the default profile name
                    // Saved without a policy reload, because adding a profile changes no rule.
                    Save(false);
                }
                catch (System.Exception e)
                {
                    _log.Error(e);
                }

                finally
                {
                    if (IsImpersonationSuccess)
                    {
                        currentUserUtils.UndoImpersonateCurrentLoggedOnUser();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the proxy query fails, and InitDefaultProfile then leaves proxy
        /// settings out of the default profile.
        /// </summary>
        private ProxySettingCfg GetCurrentProxySettings()
        {
            ProxySettingCfg proxCfg = new ProxySettingCfg();

            string proxyServer = string.Empty;
            string exceptionServer = string.Empty;
            string autoConfigUrl = string.Empty;
            bool autoDetect = false;
            if (ProxySettingsServices.GetGlobalProxySettings(out proxyServer, out exceptionServer, out autoConfigUrl, out autoDetect))
            {
                _log.Info("Current proxy settings: Server = {0}, Xceptions = {1}, AutoConfigUrl = {2}, AutoDetect = {3}",
                    proxyServer, exceptionServer, autoConfigUrl, autoDetect);

                // NoProxy is chosen only when auto-detect is off and both the server list and the
                // auto-config URL are empty. Any one of them being set gives UseProxy, for example
                // auto-detect on with no server.
                if (!autoDetect && string.IsNullOrEmpty(proxyServer) && string.IsNullOrEmpty(autoConfigUrl))
                {
                    // No server is there at all
                    proxCfg.State = EnumProxyState.NoProxy;
                }
                else
                {
                    proxCfg.State = EnumProxyState.UseProxy;
                    proxCfg.AutoDetect = autoDetect;
                    proxCfg.AutoConfigURL = autoConfigUrl;
                    proxCfg.Exceptions = exceptionServer;

                    // Proxy server list can have different protocol specific entries or a single server which is applicable for all
                    proxCfg.Item = ConvertToServerAddresses(proxyServer);
                }
                return proxCfg;
            }
            return null;
        }

        /// <summary>
        /// The list is treated as a single server when it has no '=' or starts with one. For
        /// example "proxy:8080" gives one ServerAddressCfg, while "http=a:80;https=b:443" is split
        /// into protocol-specific entries.
        /// </summary>
        private object ConvertToServerAddresses(string proxyServersList)
        {
            bool IsSingleEntry = proxyServersList.IndexOf('=') <= 0;
            if (IsSingleEntry)
            {
                return ServerAddressCfg.Create(proxyServersList);
            }
            ProtocolSpecificServersCfg protoServers = new ProtocolSpecificServersCfg();
            string[] serverList = proxyServersList.Split(';');
            Dictionary<string, ServerAddressCfg> protoAddrMap = new Dictionary<string, ServerAddressCfg>();
            string[] atom;
            foreach (string serv in serverList)
            {
                // the proxy server list is already in the semicolon seperated form
                atom = serv.Split('=');
                // Each entry splits at '=' into a protocol and an address. A protocol that appears
                // twice keeps its last address.
                protoAddrMap[atom[0]] = ServerAddressCfg.Create(atom[1]);
            }
            foreach (string prot in protoAddrMap.Keys)
            {
                // Matching is case-insensitive, so "HTTP" fills HttpServer. Protocols other than
                // http, https, ftp and socks are dropped.
                switch (prot.ToLower())
                {
                    case "http":
                        protoServers.HttpServer = protoAddrMap[prot];
                        break;
                    case "https":
                        protoServers.HttpsServer = protoAddrMap[prot];
                        break;
                    case "ftp":
                        protoServers.FtpServer = protoAddrMap[prot];
                        break;
                    case "socks":
                        protoServers.SocksServer = protoAddrMap[prot];
                        break;
                    default:
                        break;
                }
            }

            return protoServers;
        }

        private PrinterSettingCfg GetCurrentPrinterSettings()
        {
            PrinterSettingCfg print = new PrinterSettingCfg();
            // The default printer path is written straight into the new object's field. If no
            // default printer is found, null is returned and printer settings are left out.
            if (PrinterServices.GetDefaultPrinter(out print.DefaultPrinterPath))
            {
                return print;
            }
            return null;
        }
        /// <summary>
        /// Save and store the network profiles list to the file.
        /// </summary>
        /// <returns></returns>
        private bool Save(bool reloadPolicies)
        {
            bool ret = false;
            try
            {
                NtwkProfsStore store = new NtwkProfsStore();
                int idx = 0;
                store.Rules = new RuleCfg[_rules.Count];
                foreach (RuleCfg rule in _rules.Values)
                {
                    store.Rules[idx++] = rule;
                }
                idx = 0;
                store.Profiles = new NtwkProfConfig[_profiles.Count];
                foreach (NtwkProfConfig prof in _profiles.Values)
                {
                    store.Profiles[idx++] = prof;
                }
                XmlSerializer s = new XmlSerializer(typeof(NtwkProfsStore));
                StreamWriter writer = new StreamWriter(_storeFilePath);
                s.Serialize(writer, store);
                writer.Close();
                // Callers pass true when rules changed, or when a changed profile is used by a
                // rule. The update event is sent only after the file was written, and a failure
                // before that point returns false with nothing dispatched.
                if (reloadPolicies)
                {
                    UserNPPolicyUpdateEvent eve = new UserNPPolicyUpdateEvent();
                    MobilityEngineEventDispatcher.DispatchEvent(eve);
                }
                ret = true;
            }
            catch (Exception e)
            {
                _log.Error("Exception occured while saving user network profiles = {0}", e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Gets the list of names in the network profiles list
        /// </summary>
        /// <param name="names"> List of names</param>
        /// <returns>true if succeeded else false</returns>
        public bool GetProfileNames(out List<string> namesList)
        {
            namesList = new List<string>();
            foreach (NtwkProfConfig np in _profiles.Values)
            {
                namesList.Add(np.Name);
            }
            return true;
        }

        /// <summary>
        /// Gets the NetworkProfileConfiguration by name
        /// </summary>
        /// <param name="name">Name of the profile</param>
        /// <param name="prof">Output: NetworkProfileConfiguration if found else null</param>
        /// <returns>Success if profile was found else ERROR_NTWKPROF_NOT_FOUND</returns>
        public EnumErrorCode GetProfileByName(string name, out NtwkProfConfig prof)
        {
            prof = null;
            EnumErrorCode status = EnumErrorCode.ERROR_FAIL;
            if (_profiles.ContainsKey(name))
            {
                prof = _profiles[name];
                status = EnumErrorCode.ERROR_SUCCESS;
            }
            else
            {
                _log.Error("Cannot find User Network Profile by name = {0}", name);
                return EnumErrorCode.ERROR_NTWKPROF_NOT_FOUND;
            }
            return status;
        }

        /// <summary>
        /// Adds the network profile to the file
        /// </summary>
        /// <param name="newProf"></param>
        /// <returns></returns>
        public EnumErrorCode AddProfile(NtwkProfConfig newProf)
        {
            EnumErrorCode status = EnumErrorCode.ERROR_FAIL;
            // Names must be unique; a duplicate name is refused and the stored profile is left
            // alone. If Save fails, the profile stays in memory but the result is ERROR_FAIL.
            if (!_profiles.ContainsKey(newProf.Name))
            {
                _profiles[newProf.Name] = newProf;
                if (Save(false))
                {
                    _log.Info("Added network profile named {0} to user store", newProf.Name);
                    status = EnumErrorCode.ERROR_SUCCESS;
                }
            }
            else
            {
                _log.Error("Network Profile with name {0} already exists", newProf.Name);
                status = EnumErrorCode.ERROR_NTWKPROF_ALREADY_EXISTS;
            }
            return status;
        }

        /// <summary>
        /// Modifies a profile in the profiles list
        /// </summary>
        /// <param name="name">Name of the profile to modify</param>
        /// <param name="prof">Modified profile</param>
        /// <returns>Success if the record was updated</returns>
        public EnumErrorCode ModifyProfile(string name, NtwkProfConfig prof)
        {
            EnumErrorCode errorCode = EnumErrorCode.ERROR_FAIL;
            if (string.IsNullOrEmpty(name) || prof == null)
            {
                return errorCode;
            }
            if (_profiles.ContainsKey(name))
            {
                // The old key is removed before adding under prof.Name, which lets a modify also
                // rename the profile; a rename onto an existing name replaces that profile.
                // check for rules that use this profile
                bool hasRule = HasRule(_profiles[name]);
                _profiles.Remove(name);
                _profiles[prof.Name] = prof;
                // Rules that pointed at the old name are moved to the new name, so a rename does
                // not leave them pointing at a profile that no longer exists. The name match is
                // case-sensitive.
                foreach (RuleCfg rule in _rules.Values)
                {
                    if (rule.TargetProfile == name)
                    {
                        rule.TargetProfile = prof.Name;
                    }
                }
                if (Save(hasRule))
                {
                    _log.Info("Modified network profile named {0} in user store", name);
                    errorCode = EnumErrorCode.ERROR_SUCCESS;
                }
            }
            else
            {
                _log.Error("Could not find the network profile with name = {0}", name);
                errorCode = EnumErrorCode.ERROR_NTWKPROF_NOT_FOUND;
            }
            return errorCode;
        }

        /// <summary>
        /// Deletes the network profile from the profiles list
        /// </summary>
        /// <param name="name">Name of the profile to delete</param>
        /// <returns>Success if the record was deleted</returns>
        public EnumErrorCode DeleteProfile(string name)
        {
            EnumErrorCode errorCode = EnumErrorCode.ERROR_NTWKPROF_NOT_FOUND;
            if (_profiles.ContainsKey(name))
            {
                // A profile that any rule targets cannot be deleted; ERROR_NTWKPROF_IN_USE is
                // returned and nothing changes.
                if (!HasRule(_profiles[name]))
                {
                    _profiles.Remove(name);
                    if (Save(false))
                    {
                        _log.Info("Deleted network profile named {0} in user store", name);
                        errorCode = EnumErrorCode.ERROR_SUCCESS;
                    }
                }
                else
                {
                    _log.Info("Cannot delete network profile named {0} as it is assigned to a network", name);
                    errorCode = EnumErrorCode.ERROR_NTWKPROF_IN_USE;
                }
            }
            else
            {
                _log.Error("Could not find the network profile with name = {0}", name);
            }
            return errorCode;
        }

        /// <summary>
        /// The target profile must exist. If a rule with the same criteria string already targets
        /// the same profile (compared without case), the call is refused. A rule with that criteria
        /// but a different target is replaced.
        /// </summary>
        public EnumErrorCode SetRule(BaseCriteriaType criteria, string targetProfile)
        {
            if (!_profiles.ContainsKey(targetProfile))
            {
                _log.Error("The network profile does not exists..Profile name = {0}", targetProfile);
                return EnumErrorCode.ERROR_NTWKPROF_NOT_FOUND;
            }
            string key = criteria.ToString();
            if (_rules.ContainsKey(key))
            {
                if (0 == string.Compare(_rules[key].TargetProfile, targetProfile, true))
                {
                    _log.Error("Cannot set rule as the criteria is already exists: {0}", key);
                    return EnumErrorCode.ERROR_NTWKPROF_RULE_ALREADY_EXISTS;
                }
            }

            RuleCfg rule = new RuleCfg();
            rule.Criteria = criteria;
            rule.TargetProfile = targetProfile;
            _rules[key] = rule;

            // Saved with a policy reload, because the rule set changed.
            if (Save(true))
            {
                return EnumErrorCode.ERROR_SUCCESS;
            }

            return EnumErrorCode.ERROR_FAIL;
        }

        /// <summary>
        /// Rules are found by their criteria string, so any criteria that prints the same removes
        /// the stored rule.
        /// </summary>
        public EnumErrorCode DeleteRule(BaseCriteriaType criteria)
        {
            string key = criteria.ToString();
            if (!_rules.ContainsKey(key))
            {
                _log.Error("Cannot delete rule {0} as it does not exist", key);
                return EnumErrorCode.ERROR_NTWKPROF_RULE_NOT_FOUND;
            }

            _rules.Remove(key);
            if (Save(true))
            {
                return EnumErrorCode.ERROR_SUCCESS;
            }

            return EnumErrorCode.ERROR_FAIL;
        }
        /// <summary>
        /// Returns ERROR_FAIL with an empty list until Initialize has succeeded. The list holds the
        /// same RuleCfg objects the store uses, so changing them changes the store.
        /// </summary>
        public EnumErrorCode GetRules(out List<RuleCfg> rules)
        {
            rules = new List<RuleCfg>();
            if (Initialized)
            {
                foreach (RuleCfg rule in _rules.Values)
                {
                    rules.Add(rule);
                }
                return EnumErrorCode.ERROR_SUCCESS;
            }
            return EnumErrorCode.ERROR_FAIL;
        }

        /// <summary>
        /// On a miss, targetProfile is an empty string and the result is
        /// ERROR_NTWKPROF_RULE_NOT_FOUND.
        /// </summary>
        public EnumErrorCode GetProfileForCriteria(BaseCriteriaType criteria, out string targetProfile)
        {
            EnumErrorCode res = EnumErrorCode.ERROR_NTWKPROF_RULE_NOT_FOUND;
            targetProfile = string.Empty;
            string key = criteria.ToString();
            if (_rules.ContainsKey(key))
            {
                targetProfile = _rules[key].TargetProfile;
                res = EnumErrorCode.ERROR_SUCCESS;
            }
            return res;
        }

        /// <summary>
        /// Compares rule targets with the profile's name, case-sensitively, and stops at the first
        /// match.
        /// </summary>
        private bool HasRule(NtwkProfConfig prof)
        {
            bool retStatus = false;
            foreach (RuleCfg rule in _rules.Values)
            {
                if (rule.TargetProfile == prof.Name)
                {
                    retStatus = true;
                    break;
                }
            }
            return retStatus;
        }

        /// <summary>
        /// Yields lazily from the live dictionary, so changing the rules while a caller is still
        /// enumerating makes the enumeration throw.
        /// </summary>
        internal IEnumerable GetRulesIterator()
        {
            foreach (RuleCfg rule in _rules.Values)
            {
                yield return rule;
            }
        }
        public bool IsDeletable(NtwkProfConfig prof)
        {
            return !HasRule(prof);
        }
        public bool IsDefaultProfile(string name)
        {
            // Culture-sensitive and case-sensitive compare, so "default" is not treated as the
            // default profile.
            return (0 == String.Compare(UserNPStoreHandler.DEFAULT_PROFILE_NAME, name));
        }
    }
    /// <summary>
    /// Read-only view of the administrator's profile file under the active profile path. It has no
    /// rules, and its default profile comes from the file instead of being built.
    /// </summary>
    internal class AdminNPStoreHandler
    {
        const string StoreFileName = "NetworkProfiles.xml";
        readonly IAppLog _log;
        //! Map of (Unique network profile name, network profile)
        private Dictionary<string, NtwkProfConfig> _profiles;
        readonly string _storeFilePath;
        public bool Initialized { get; private set; }
        public NtwkProfConfig DefaultProfile { get; private set; }
        #region Public Methods


        public AdminNPStoreHandler(IAppLog log)
        {
            _log = log;
            _storeFilePath = Path.Combine(ActivePath.GetActiveProfilePath(), StoreFileName);
            Initialized = false;
        }

        public bool Initialize()
        {
            _profiles = new Dictionary<string, NtwkProfConfig>();
            // When the file is missing, the dictionary stays empty, Initialized stays false and
            // false is returned.
            if (System.IO.File.Exists(_storeFilePath))
            {
                NtwkProfsStore nPStore = null;

                try
                {
                    // The file is opened through SecuredXML with UnSecureOption.None, not with a
                    // plain StreamReader as in the user store.
                    using (System.IO.TextReader reader = sydeTix.galroLor.SecuredXML.ReadXMLWithReader(_storeFilePath, SecuredXML.UnSecureOption.None))
                    {
                        System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(NtwkProfsStore));
                        nPStore = (NtwkProfsStore)s.Deserialize(reader);
                        foreach (NtwkProfConfig prof in nPStore.Profiles)
                        {
                            _profiles[prof.Name] = prof;
                        }
                        // If DefaultProfileName names a profile that is not in the file, the
                        // dictionary lookup throws, and the catch below logs it and returns false.
                        if (!string.IsNullOrEmpty(nPStore.DefaultProfileName))
                        {
                            DefaultProfile = _profiles[nPStore.DefaultProfileName];
                            _log.Info("Default network profile defined by Admin is {0}", DefaultProfile.Name);
                        }

                        Initialized = true;
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e);
                                  return false;
                }

            }
            return Initialized;
        }

        #endregion

        /// <summary>
        /// Case-sensitive lookup. The log text says User even though this is the admin store.
        /// </summary>
        public EnumErrorCode GetProfileByName(string name, out NtwkProfConfig prof)
        {
            prof = null;
            // Unlike the user store, a missing name here returns ERROR_NTWKPROF_NOT_FOUND directly.
            EnumErrorCode status = EnumErrorCode.ERROR_NTWKPROF_NOT_FOUND;
            if (_profiles.ContainsKey(name))
            {
                prof = _profiles[name];
                status = EnumErrorCode.ERROR_SUCCESS;
            }
            else
            {
                _log.Error("Cannot find User Network Profile by name = {0}", name);
                return EnumErrorCode.ERROR_NTWKPROF_NOT_FOUND;
            }
            return status;
        }
    }   // AdminNPStoreHandler
    #endregion // Inner Classes
}
