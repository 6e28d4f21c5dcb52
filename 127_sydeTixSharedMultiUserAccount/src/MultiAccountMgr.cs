using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.DataStoreHelpers;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.Shared.MultiUserAccount
{
    /// <summary>
    /// The accounts of the client, shared by the engine, the plug-ins and the UI:
    /// - admin accounts are defined by the active profile's Accounts.xml (and AccountsEx.XML, the
    ///   VPN account); its MasterAccount element names the master account;
    /// - the ACA account (credentials assigned by or migrated to ACA) is ACAAccount.xml in the
    ///   active profile, secured;
    /// - what the user enters (and accounts the user creates) is kept per user in
    ///   Accounts\UserAccounts.xml under the user's data folder; secrets are stored encrypted
    ///   under the SecureDataStorageDefs keys, with their cache expiry; before logon it is kept in
    ///   the bus variable of PrelogonAccountHelper instead.
    /// GetAccount hands out fresh copies; changes are kept only through UpdateAccount.
    /// </summary>
    public class MultiAccountMgr
    {
        private const string ACCOUNTS_EX_FILE = "AccountsEx.XML";
        private const string ACA_ACCOUNT_FILE = "ACAAccount.xml";
        private const string ACA_ACCOUNT_NAME = "$sydeTixACAAccount$";
        private const string ACA_OWNER = "aca";
        private const string USER_ACCOUNTS_FOLDER = "Accounts";
        private const string USER_ACCOUNTS_FILE = "UserAccounts.xml";
        private const string USER_ACCOUNTS_STORE = "UserAccounts";

        private static readonly IAppLog _log = new AppLog("MulAcct: ", true);
        private static readonly object _instanceLock = new object();
        private static MultiAccountMgr _instance;

        private readonly object _sync = new object();
        // account name -> its Account element in Accounts.xml, kept as text so every read builds
        // new attribute objects
        private readonly Dictionary<string, string> _adminAccounts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string _masterAccountName = string.Empty;
        private ACAAccount _acaAccount;
        private bool _acaResetForCBL;
        private string _currentUserName;
        private string _userAccountsFilePath;
        private event Action _acaCredentialsLost;

        /// <summary>
        /// Lets the caller store values of attributes the profile does not allow to be modified.
        /// </summary>
        public bool OverrideCredEditPolicy { get; set; }

        public static MultiAccountMgr Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new MultiAccountMgr();
                    }
                    return _instance;
                }
            }
        }

        private MultiAccountMgr()
        {
            UpdateCurrentUserUtilCache(string.Empty);
            ReloadAdminAccounts();
        }

        #region Accounts

        /// <summary>
        /// Reloads the accounts of the active profile (Accounts.xml, AccountsEx.XML and the ACA
        /// account). False when Accounts.xml cannot be read.
        /// </summary>
        public bool ReloadAdminAccounts()
        {
            string profilePath = ActivePath.GetActiveProfilePath();
            var accounts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string masterAccount = string.Empty;
            bool result = false;
            try
            {
                if (string.IsNullOrEmpty(profilePath))
                {
                    throw new DirectoryNotFoundException("there is no active profile");
                }
                XmlDocument doc = SecuredXML.ReadXML(Path.Combine(profilePath, StoreDefinition.AdminAccountFileName));
                XmlNode master = doc.SelectSingleNode("/Accounts/MasterAccount");
                masterAccount = master == null ? string.Empty : master.InnerText.Trim();
                AddAccountNodes(doc, accounts);

                string exPath = Path.Combine(profilePath, ACCOUNTS_EX_FILE);
                if (File.Exists(exPath))
                {
                    AddAccountNodes(SecuredXML.ReadXML(exPath), accounts);
                }
                result = true;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to load the accounts of profile {0}: {1}", profilePath, ex.Message);
            }

            lock (_sync)
            {
                _adminAccounts.Clear();
                foreach (KeyValuePair<string, string> pair in accounts)
                {
                    _adminAccounts[pair.Key] = pair.Value;
                }
                _masterAccountName = masterAccount;
                _acaAccount = LoadACAAccount(profilePath);
            }
            _log.Info("Loaded {0} admin accounts, master account '{1}', ACA account {2}", accounts.Count, masterAccount, _acaAccount != null);
            return result;
        }

        private static void AddAccountNodes(XmlDocument doc, Dictionary<string, string> accounts)
        {
            foreach (XmlNode node in doc.SelectNodes("/Accounts/Account"))
            {
                XmlAttribute name = node.Attributes["Name"];
                if (name != null && !string.IsNullOrEmpty(name.Value))
                {
                    accounts[name.Value] = node.OuterXml;
                }
            }
        }

        /// <summary>
        /// Fills acctInfo with a copy of the named account: its profile definition with the values
        /// the user stored. False when no account has that name.
        /// </summary>
        public bool GetAccount(string accountName, ref AccountInfo acctInfo)
        {
            if (string.IsNullOrEmpty(accountName))
            {
                return false;
            }

            AccountInfo info;
            bool preLogon;
            lock (_sync)
            {
                preLogon = string.IsNullOrEmpty(_currentUserName);
                info = BuildAccount(accountName, preLogon);
            }
            if (info == null)
            {
                _log.Info("Account {0} not found", accountName);
                return false;
            }

            if (preLogon && info.m_accountOwner != ENUMACCOUNTOWNER.ACA)
            {
                PrelogonAccountHelper.PopulateAccountDataForPrelogonConnection(accountName, _log, ref info);
            }
            acctInfo = info;
            return true;
        }

        /// <summary>
        /// Accounts of one owner (ALL: every account).
        /// </summary>
        public List<AccountInfo> GetAccounts(ENUMACCOUNTOWNER owner)
        {
            var names = new List<string>();
            lock (_sync)
            {
                if (owner == ENUMACCOUNTOWNER.ADMIN || owner == ENUMACCOUNTOWNER.ALL)
                {
                    names.AddRange(_adminAccounts.Keys);
                }
                if ((owner == ENUMACCOUNTOWNER.ACA || owner == ENUMACCOUNTOWNER.ALL) && _acaAccount != null)
                {
                    names.Add(_acaAccount.AccountName);
                }
                if ((owner == ENUMACCOUNTOWNER.USER || owner == ENUMACCOUNTOWNER.ALL) && !string.IsNullOrEmpty(_currentUserName))
                {
                    foreach (UserAccount account in ReadUserAccounts().AccountsList)
                    {
                        if (account.m_AccountOwner == ENUMACCOUNTOWNER.USER && !_adminAccounts.ContainsKey(account.AccountName))
                        {
                            names.Add(account.AccountName);
                        }
                    }
                }
            }

            var list = new List<AccountInfo>();
            foreach (string name in names)
            {
                AccountInfo info = new AccountInfo();
                if (GetAccount(name, ref info))
                {
                    list.Add(info);
                }
            }
            return list;
        }

        public bool IsAccountValid(string accountName)
        {
            if (string.IsNullOrEmpty(accountName))
            {
                return false;
            }
            lock (_sync)
            {
                return _adminAccounts.ContainsKey(accountName) || IsACAAccountName(accountName) ||
                       (!string.IsNullOrEmpty(_currentUserName) && FindUserAccount(ReadUserAccounts(), accountName) != null);
            }
        }

        /// <summary>
        /// Stores the values of an existing account. Attributes the profile does not let the user
        /// modify keep their profile value unless OverrideCredEditPolicy is set.
        /// </summary>
        public bool UpdateAccount(AccountInfo acctInfo)
        {
            if (acctInfo == null || string.IsNullOrEmpty(acctInfo.m_AccountName))
            {
                _log.Info("UpdateAccount: no account given");
                return false;
            }

            lock (_sync)
            {
                if (IsACAAccountName(acctInfo.m_AccountName))
                {
                    var values = new Dictionary<ENUMACCOUNTATTRIBUTE, string>();
                    foreach (KeyValuePair<ENUMACCOUNTATTRIBUTE, IAccountAttribute> pair in acctInfo.m_AccountAttributes)
                    {
                        values[pair.Key] = pair.Value.Value;
                    }
                    return SaveACAAccount(values);
                }

                bool isAdmin = _adminAccounts.ContainsKey(acctInfo.m_AccountName);
                if (string.IsNullOrEmpty(_currentUserName))
                {
                    // before logon only the profile's accounts are known
                    return isAdmin && PrelogonAccountHelper.SaveAccountForPrelogonConnection(acctInfo, _log);
                }

                UserAccountList store = ReadUserAccounts();
                UserAccount existing = FindUserAccount(store, acctInfo.m_AccountName);
                if (!isAdmin && existing == null)
                {
                    _log.Info("UpdateAccount: account {0} does not exist", acctInfo.m_AccountName);
                    return false;
                }
                AccountInfo definition = isAdmin ? BuildAdminAccount(acctInfo.m_AccountName) : null;
                return SaveUserAccount(store, existing, acctInfo, definition);
            }
        }

        /// <summary>
        /// Creates a user-owned account with the given attribute values. False when the name is
        /// empty or already taken, or when no user is logged on.
        /// </summary>
        public bool CreateAccount(string accountName, Dictionary<ENUMACCOUNTATTRIBUTE, string> attributes)
        {
            if (string.IsNullOrEmpty(accountName) || attributes == null || IsAccountValid(accountName))
            {
                _log.Info("CreateAccount: account name {0} is empty or already used", accountName);
                return false;
            }

            var info = new AccountInfo();
            info.m_AccountName = accountName;
            info.m_DisplayText = accountName;
            info.m_accountOwner = ENUMACCOUNTOWNER.USER;
            foreach (KeyValuePair<ENUMACCOUNTATTRIBUTE, string> pair in attributes)
            {
                IAccountAttribute attribute = NewAttribute(pair.Key);
                if (attribute != null)
                {
                    attribute.Value = pair.Value ?? string.Empty;
                    info.m_AccountAttributes[pair.Key] = attribute;
                }
            }

            lock (_sync)
            {
                if (string.IsNullOrEmpty(_currentUserName))
                {
                    _log.Info("CreateAccount: no user is logged on");
                    return false;
                }
                return SaveUserAccount(ReadUserAccounts(), null, info, null);
            }
        }

        #endregion

        #region Master and ACA account

        /// <summary>
        /// The master account's name; with checkForACA the ACA account's name while ACA
        /// credentials are in use. Empty when the profile names none.
        /// </summary>
        public string GetMasterAccountName(bool checkForACA)
        {
            lock (_sync)
            {
                return (checkForACA && HasACACredentials()) ? _acaAccount.AccountName : _masterAccountName;
            }
        }

        public bool GetMasterAccount(ref AccountInfo acctInfo, bool checkForACA)
        {
            return GetAccount(GetMasterAccountName(checkForACA), ref acctInfo);
        }

        /// <summary>
        /// True while an ACA account exists and has not been set aside for a pre-logon (CBL)
        /// connection.
        /// </summary>
        public bool HasACACredentials()
        {
            lock (_sync)
            {
                return _acaAccount != null && !_acaResetForCBL;
            }
        }

        public string GetACAAccountName()
        {
            lock (_sync)
            {
                return HasACACredentials() ? _acaAccount.AccountName : string.Empty;
            }
        }

        /// <summary>
        /// True when the ACA account lacks one of its mandatory values (domain, username,
        /// password), so the credentials must be issued again.
        /// </summary>
        public bool IsACACredentialsMissing()
        {
            lock (_sync)
            {
                if (_acaAccount == null)
                {
                    return false;
                }
                int mandatory = 0;
                foreach (ACAAcctAttribute attribute in _acaAccount.AttributeList ?? new List<ACAAcctAttribute>())
                {
                    if (attribute.IsMandatory())
                    {
                        if (string.IsNullOrEmpty(attribute.Value))
                        {
                            return true;
                        }
                        mandatory++;
                    }
                }
                return mandatory < 3;
            }
        }

        /// <summary>
        /// The user's credentials are to be migrated to ACA when there is no ACA account yet and
        /// the master account holds a username and a password.
        /// </summary>
        public bool IsCredentialsMigrationRequired()
        {
            lock (_sync)
            {
                if (_acaAccount != null)
                {
                    return false;
                }
            }
            var master = new AccountInfo();
            if (!GetMasterAccount(ref master, false))
            {
                return false;
            }
            IAccountAttribute username, password;
            return master.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, out username) && !string.IsNullOrEmpty(username.Value) &&
                   master.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, out password) && !string.IsNullOrEmpty(password.Value);
        }

        /// <summary>
        /// Replaces the ACA account with the given values.
        /// </summary>
        public bool SaveToACAAccount(Dictionary<ENUMACCOUNTATTRIBUTE, string> attributes)
        {
            if (attributes == null)
            {
                return false;
            }
            lock (_sync)
            {
                return SaveACAAccount(attributes);
            }
        }

        /// <summary>
        /// Removes the ACA account; subscribers hear that the ACA credentials are lost.
        /// </summary>
        public void DeleteACACredentials()
        {
            bool deleted;
            lock (_sync)
            {
                deleted = _acaAccount != null;
                _acaAccount = null;
                _acaResetForCBL = false;
                string profilePath = ActivePath.GetActiveProfilePath();
                try
                {
                    if (!string.IsNullOrEmpty(profilePath))
                    {
                        File.Delete(Path.Combine(profilePath, ACA_ACCOUNT_FILE));
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to delete the ACA account: {0}", ex.Message);
                }
            }
            Action lost = _acaCredentialsLost;
            if (deleted && lost != null)
            {
                lost();
            }
        }

        /// <summary>
        /// Takes the credentials assigned with the active profile (its ACA account). True when
        /// they are present and complete.
        /// </summary>
        public bool ImportAssignedCredentials()
        {
            lock (_sync)
            {
                _acaAccount = LoadACAAccount(ActivePath.GetActiveProfilePath());
                _acaResetForCBL = false;
            }
            bool imported = HasACACredentials() && !IsACACredentialsMissing();
            _log.Info("Assigned credentials imported: {0}", imported);
            return imported;
        }

        /// <summary>
        /// Sets the ACA credentials aside, so that a pre-logon (CBL) connection uses the user's
        /// own account; the next logon or logoff takes them back.
        /// </summary>
        public void ResetACAStateForCBL()
        {
            lock (_sync)
            {
                _acaResetForCBL = true;
            }
        }

        public void SubscribeACACredentialsLostEvent(Action handler)
        {
            _acaCredentialsLost += handler;
        }

        private bool IsACAAccountName(string accountName)
        {
            return _acaAccount != null && string.Equals(_acaAccount.AccountName, accountName, StringComparison.OrdinalIgnoreCase);
        }

        private static ACAAccount LoadACAAccount(string profilePath)
        {
            string path = Path.Combine(profilePath ?? string.Empty, ACA_ACCOUNT_FILE);
            if (string.IsNullOrEmpty(profilePath) || !File.Exists(path))
            {
                return null;
            }
            try
            {
                using (TextReader reader = SecuredXML.ReadXMLWithReader(path))
                {
                    var account = (ACAAccount)new XmlSerializer(typeof(ACAAccount)).Deserialize(reader);
                    if (account.AccountOwner == ENUMACCOUNTOWNER.ACA && !string.IsNullOrEmpty(account.AccountName))
                    {
                        return account;
                    }
                    _log.Error("{0} holds no ACA account", path);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to read the ACA account: {0}", ex.Message);
            }
            return null;
        }

        private bool SaveACAAccount(Dictionary<ENUMACCOUNTATTRIBUTE, string> attributes)
        {
            var account = new ACAAccount { AccountName = ACA_ACCOUNT_NAME, Owner = ACA_OWNER, AttributeList = new List<ACAAcctAttribute>() };
            foreach (KeyValuePair<ENUMACCOUNTATTRIBUTE, string> pair in attributes)
            {
                var attribute = new ACAAcctAttribute { Value = pair.Value ?? string.Empty };
                attribute.AttrName = attribute.AttributeStringFromEnum(pair.Key);
                if (!string.IsNullOrEmpty(attribute.AttrName))
                {
                    account.AttributeList.Add(attribute);
                }
            }

            string profilePath = ActivePath.GetActiveProfilePath();
            if (string.IsNullOrEmpty(profilePath))
            {
                _log.Error("No active profile to keep the ACA account in");
                return false;
            }
            string path = Path.Combine(profilePath, ACA_ACCOUNT_FILE);
            try
            {
                using (var writer = new StreamWriter(path, false))
                {
                    new XmlSerializer(typeof(ACAAccount)).Serialize(writer, account);
                }
                SecuredXML.Secure(path, path, SecuredXML.SecureOption.DecryptionAllowed);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to save the ACA account: {0}", ex.Message);
                return false;
            }
            _acaAccount = account;
            _acaResetForCBL = false;
            return true;
        }

        #endregion

        #region Sessions and cached secrets

        /// <summary>
        /// Takes the logged-on user (and so the user's account store) anew, on logon and logoff.
        /// </summary>
        public void UpdateCurrentUserUtilCache(string command)
        {
            string userName = CurrentUserUtils.GetCurrentLoggedInUsername();
            string filePath = string.Empty;
            if (!string.IsNullOrEmpty(userName))
            {
                string appData = CurrentUserUtils.GetCurrentUserAppDataPath();
                if (!string.IsNullOrEmpty(appData))
                {
                    filePath = Path.Combine(Path.Combine(appData, USER_ACCOUNTS_FOLDER), USER_ACCOUNTS_FILE);
                }
            }
            lock (_sync)
            {
                _currentUserName = userName;
                _userAccountsFilePath = filePath;
                _acaResetForCBL = false;
            }
            _log.Info("{0}: current user '{1}', accounts store '{2}'", command, userName, filePath);
        }

        /// <summary>
        /// Service stopping: secrets cached until the service restarts are wiped.
        /// </summary>
        public static bool HandleServiceShutdownEvent()
        {
            return Instance.ClearCachedSecrets(ENUMCACHETYPE.SERVICERESTART);
        }

        /// <summary>
        /// Sleep or hibernate: secrets cached until then are wiped.
        /// </summary>
        public static bool HandlePowerModeEvent()
        {
            return Instance.ClearCachedSecrets(ENUMCACHETYPE.SLEEPHIBERNATE);
        }

        /// <summary>
        /// Shutdown or restart of the system ends both the service and the session.
        /// </summary>
        public static bool HandleSystemGoingDownEvent()
        {
            return Instance.ClearCachedSecrets(ENUMCACHETYPE.SERVICERESTART, ENUMCACHETYPE.SLEEPHIBERNATE);
        }

        private bool ClearCachedSecrets(params ENUMCACHETYPE[] cacheTypes)
        {
            lock (_sync)
            {
                if (string.IsNullOrEmpty(_userAccountsFilePath) || !File.Exists(_userAccountsFilePath))
                {
                    return true;
                }
                UserAccountList store = ReadUserAccounts();
                foreach (UserAccount account in store.AccountsList)
                {
                    AccountInfo definition = BuildAdminAccount(account.AccountName);
                    if (definition == null)
                    {
                        continue;
                    }
                    foreach (KeyValuePair<ENUMACCOUNTATTRIBUTE, IAccountAttribute> pair in definition.m_AccountAttributes)
                    {
                        string[] keys = SecretKeys(pair.Key);
                        if (keys != null && Array.IndexOf(cacheTypes, pair.Value.CacheType) >= 0)
                        {
                            RemoveValue(account, keys[0]);
                            RemoveValue(account, keys[2]);
                        }
                    }
                }
                return WriteUserAccounts(store);
            }
        }

        #endregion

        #region Building accounts

        private AccountInfo BuildAccount(string accountName, bool preLogon)
        {
            if (IsACAAccountName(accountName))
            {
                return BuildACAAccount();
            }
            AccountInfo info = BuildAdminAccount(accountName);
            if (preLogon)
            {
                return info;
            }
            UserAccount stored = FindUserAccount(ReadUserAccounts(), accountName);
            if (info == null && stored != null && stored.m_AccountOwner == ENUMACCOUNTOWNER.USER)
            {
                info = new AccountInfo();
                info.m_AccountName = stored.AccountName;
                info.m_DisplayText = stored.AccountName;
                info.m_accountOwner = ENUMACCOUNTOWNER.USER;
            }
            if (info != null && stored != null)
            {
                ApplyStoredValues(info, stored);
            }
            return info;
        }

        private AccountInfo BuildAdminAccount(string accountName)
        {
            string xml;
            if (!_adminAccounts.TryGetValue(accountName, out xml))
            {
                return null;
            }
            Account account;
            using (var reader = new StringReader(xml))
            {
                account = (Account)new XmlSerializer(typeof(Account), new XmlRootAttribute("Account")).Deserialize(reader);
            }
            var info = new AccountInfo();
            info.m_AccountName = account.AccountName;
            info.m_Description = account.AccountDescription;
            info.m_DisplayText = account.AccountDisplayText;
            info.m_accountOwner = ENUMACCOUNTOWNER.ADMIN;
            if (account.AccountAttributes != null)
            {
                foreach (KeyValuePair<ENUMACCOUNTATTRIBUTE, IAccountAttribute> pair in account.AccountAttributes.GetAllAttributes())
                {
                    info.m_AccountAttributes[pair.Key] = pair.Value;
                }
            }
            return info;
        }

        private AccountInfo BuildACAAccount()
        {
            var info = new AccountInfo();
            info.m_AccountName = _acaAccount.AccountName;
            info.m_DisplayText = _acaAccount.AccountName;
            info.m_accountOwner = ENUMACCOUNTOWNER.ACA;
            foreach (ACAAcctAttribute stored in _acaAccount.AttributeList ?? new List<ACAAcctAttribute>())
            {
                ENUMACCOUNTATTRIBUTE type = stored.GetAttributeType();
                IAccountAttribute attribute = NewAttribute(type);
                if (attribute != null)
                {
                    attribute.Value = stored.Value ?? string.Empty;
                    info.m_AccountAttributes[type] = attribute;
                }
            }
            return info;
        }

        private static IAccountAttribute NewAttribute(ENUMACCOUNTATTRIBUTE type)
        {
            switch (type)
            {
                case ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT: return new AttributeAuthFormat();
                case ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN: return new AttributeDomain();
                case ENUMACCOUNTATTRIBUTE.ATTR_PREFIX: return new AttributePrefix();
                case ENUMACCOUNTATTRIBUTE.ATTR_USERNAME: return new AttributeUsername();
                case ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD: return new AttributePassword();
                case ENUMACCOUNTATTRIBUTE.ATTR_PIN: return new AttributePIN();
                case ENUMACCOUNTATTRIBUTE.ATTR_TOKEN: return new AttributeToken();
                case ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE: return new AttributePasscode();
                case ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN: return new AttributeTokenPin();
                case ENUMACCOUNTATTRIBUTE.ATTR_CREDTYPE: return new AttributeCredType();
                case ENUMACCOUNTATTRIBUTE.ATTR_ACTIVATIONEMAIL: return new AttributeActivationEmail();
                default: return null;
            }
        }

        /// <summary>
        /// The store keys of a secret attribute: value, save choice, expiry; null for attributes
        /// that are not secret.
        /// </summary>
        private static string[] SecretKeys(ENUMACCOUNTATTRIBUTE type)
        {
            switch (type)
            {
                case ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD:
                    return new[] { SecureDataStorageDefs.PASSWORD_STORE_KEY, SecureDataStorageDefs.PASSWORD_ENABLE_SAVE, SecureDataStorageDefs.PASSWORD_EXPIRY_KEY };
                case ENUMACCOUNTATTRIBUTE.ATTR_PIN:
                    return new[] { SecureDataStorageDefs.PIN_STORE_KEY, SecureDataStorageDefs.PIN_ENABLE_SAVE, SecureDataStorageDefs.PIN_EXPIRY_KEY };
                case ENUMACCOUNTATTRIBUTE.ATTR_TOKEN:
                    return new[] { SecureDataStorageDefs.TOKEN_STORE_KEY, SecureDataStorageDefs.TOKEN_ENABLE_SAVE, SecureDataStorageDefs.TOKEN_EXPIRY_KEY };
                case ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE:
                    return new[] { SecureDataStorageDefs.PASSCODE_STORE_KEY, SecureDataStorageDefs.PASSCODE_ENABLE_SAVE, SecureDataStorageDefs.PASSCODE_EXPIRY_KEY };
                case ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN:
                    return new[] { SecureDataStorageDefs.TOKENPIN_STORE_KEY, SecureDataStorageDefs.TOKENPIN_ENABLE_SAVE, SecureDataStorageDefs.TOKENPIN_EXPIRY_KEY };
                default:
                    return null;
            }
        }

        private static readonly ENUMACCOUNTATTRIBUTE[] StoredTypes =
        {
            ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT, ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, ENUMACCOUNTATTRIBUTE.ATTR_PREFIX,
            ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, ENUMACCOUNTATTRIBUTE.ATTR_PIN,
            ENUMACCOUNTATTRIBUTE.ATTR_TOKEN, ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE, ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN
        };

        /// <summary>
        /// Puts the user's stored values into the account; a user-owned account gets an attribute
        /// for each stored value, a profile account only for those its profile defines. Expired
        /// secrets are left out.
        /// </summary>
        private static void ApplyStoredValues(AccountInfo info, UserAccount stored)
        {
            Attribute nameHelper = new Attribute();
            foreach (ENUMACCOUNTATTRIBUTE type in StoredTypes)
            {
                string[] keys = SecretKeys(type);
                string value = GetValue(stored, keys == null ? nameHelper.AttributeStringFromEnum(type) : keys[0]);
                string save = keys == null ? null : GetValue(stored, keys[1]);
                if (value == null && save == null)
                {
                    continue;
                }

                IAccountAttribute attribute;
                if (!info.m_AccountAttributes.TryGetValue(type, out attribute))
                {
                    if (info.m_accountOwner != ENUMACCOUNTOWNER.USER)
                    {
                        continue;
                    }
                    attribute = NewAttribute(type);
                    info.m_AccountAttributes[type] = attribute;
                }
                if (keys != null)
                {
                    var enableSave = attribute as IEnableSave;
                    if (enableSave != null)
                    {
                        enableSave.EnableSave = string.Equals(save, "yes", StringComparison.OrdinalIgnoreCase);
                    }
                    long expiry;
                    string clear = GetValue(stored, keys[2]);
                    if (value != null && !string.IsNullOrEmpty(clear) && long.TryParse(clear, out expiry) && DateTime.UtcNow.Ticks >= expiry)
                    {
                        value = null;
                    }
                    value = value == null ? null : KeyCrypto.Decrypt(value);
                }
                if (value != null)
                {
                    attribute.Value = value;
                }
            }
        }

        #endregion

        #region The user's account store

        /// <summary>
        /// Keeps the account's values in the user's store. Secrets are kept encrypted: forever
        /// when the profile caches them forever and the user chose to save them; until the service
        /// restarts or the system sleeps for those cache types; for the profile's interval; else
        /// for NOCACHE_LIMIT minutes, long enough for the connection they were entered for.
        /// </summary>
        private bool SaveUserAccount(UserAccountList store, UserAccount account, AccountInfo acctInfo, AccountInfo definition)
        {
            if (account == null)
            {
                account = new UserAccount();
                account.AccountName = acctInfo.m_AccountName;
                account.AccountOwner = definition != null ? "admin" : "user";
                account.AttributeList = new ArrayList();
                store.AccountsList.Add(account);
            }
            if (account.AttributeList == null)
            {
                account.AttributeList = new ArrayList();
            }

            Attribute nameHelper = new Attribute();
            foreach (KeyValuePair<ENUMACCOUNTATTRIBUTE, IAccountAttribute> pair in acctInfo.m_AccountAttributes)
            {
                if (Array.IndexOf(StoredTypes, pair.Key) < 0 || pair.Value == null)
                {
                    continue;
                }
                IAccountAttribute rule = pair.Value;
                if (definition != null)
                {
                    if (!definition.m_AccountAttributes.TryGetValue(pair.Key, out rule))
                    {
                        continue;
                    }
                    if (!rule.AllowEdit && !OverrideCredEditPolicy)
                    {
                        continue;
                    }
                }

                string[] keys = SecretKeys(pair.Key);
                if (keys == null)
                {
                    SetValue(account, nameHelper.AttributeStringFromEnum(pair.Key), pair.Value.Value ?? string.Empty);
                    continue;
                }

                var enableSave = pair.Value as IEnableSave;
                bool save = enableSave != null && enableSave.EnableSave;
                SetValue(account, keys[1], save ? "yes" : "no");
                if (string.IsNullOrEmpty(pair.Value.Value))
                {
                    RemoveValue(account, keys[0]);
                    RemoveValue(account, keys[2]);
                    continue;
                }
                SetValue(account, keys[0], KeyCrypto.Encrypt(pair.Value.Value));

                DateTime? expiry;
                switch (rule.CacheType)
                {
                    case ENUMCACHETYPE.FOREVER:
                        expiry = save ? (DateTime?)null : DateTime.UtcNow.AddMinutes(SecureDataStorageDefs.NOCACHE_LIMIT);
                        break;
                    case ENUMCACHETYPE.SERVICERESTART:
                    case ENUMCACHETYPE.SLEEPHIBERNATE:
                        expiry = null;
                        break;
                    case ENUMCACHETYPE.INTERVAL:
                        expiry = DateTime.UtcNow.AddMinutes(rule.CacheInterval);
                        break;
                    default:
                        expiry = DateTime.UtcNow.AddMinutes(SecureDataStorageDefs.NOCACHE_LIMIT);
                        break;
                }
                if (expiry.HasValue)
                {
                    SetValue(account, keys[2], expiry.Value.Ticks.ToString());
                }
                else
                {
                    RemoveValue(account, keys[2]);
                }
            }
            return WriteUserAccounts(store);
        }

        private static UserAccount FindUserAccount(UserAccountList store, string accountName)
        {
            foreach (UserAccount account in store.AccountsList)
            {
                if (string.Equals(account.AccountName, accountName, StringComparison.OrdinalIgnoreCase))
                {
                    return account;
                }
            }
            return null;
        }

        private static string GetValue(UserAccount account, string name)
        {
            if (account.AttributeList != null)
            {
                foreach (Attribute attribute in account.AttributeList)
                {
                    if (attribute.AttrName == name)
                    {
                        return attribute.Value ?? string.Empty;
                    }
                }
            }
            return null;
        }

        private static void SetValue(UserAccount account, string name, string value)
        {
            foreach (Attribute attribute in account.AttributeList)
            {
                if (attribute.AttrName == name)
                {
                    attribute.Value = value;
                    return;
                }
            }
            account.AttributeList.Add(new Attribute { AttrName = name, Value = value });
        }

        private static void RemoveValue(UserAccount account, string name)
        {
            if (account.AttributeList == null)
            {
                return;
            }
            for (int i = account.AttributeList.Count - 1; i >= 0; i--)
            {
                if (((Attribute)account.AttributeList[i]).AttrName == name)
                {
                    account.AttributeList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// The user's store; empty when there is no user or no file yet.
        /// </summary>
        private UserAccountList ReadUserAccounts()
        {
            if (string.IsNullOrEmpty(_userAccountsFilePath) || !File.Exists(_userAccountsFilePath))
            {
                return new UserAccountList();
            }
            IXML store = GetAccountsStore(accessType.ReadOnly);
            object data = null;
            try
            {
                if (store == null || !store.DeserializeAllItems(typeof(UserAccountList), out data) || !(data is UserAccountList))
                {
                    _log.Error("Failed to read the accounts store {0}", _userAccountsFilePath);
                    data = null;
                }
            }
            finally
            {
                if (store != null)
                {
                    ((IDataStore)store).Close();
                }
            }
            return (data as UserAccountList) ?? new UserAccountList();
        }

        private bool WriteUserAccounts(UserAccountList accounts)
        {
            if (string.IsNullOrEmpty(_userAccountsFilePath))
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_userAccountsFilePath));
                if (!File.Exists(_userAccountsFilePath))
                {
                    File.WriteAllText(_userAccountsFilePath, "<UserAccountList />");
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to create the accounts store {0}: {1}", _userAccountsFilePath, ex.Message);
                return false;
            }
            IXML store = GetAccountsStore(accessType.ReadWrite);
            if (store == null)
            {
                return false;
            }
            try
            {
                return store.SerializeAllItems(accounts, typeof(UserAccountList));
            }
            finally
            {
                ((IDataStore)store).Close();
            }
        }

        /// <summary>
        /// Registers the user's store under its name (again when the user, and so its file, has
        /// changed) and opens it; null on failure.
        /// </summary>
        private IXML GetAccountsStore(accessType access)
        {
            try
            {
                var manager = new DataStoreManager();
                IDatastoreDescriptor descriptor = manager.FindStore(USER_ACCOUNTS_STORE);
                if (descriptor != null && descriptor.PhysicalResource != _userAccountsFilePath)
                {
                    manager.RemoveStore(USER_ACCOUNTS_STORE);
                    descriptor = null;
                }
                if (descriptor == null)
                {
                    descriptor = new DatastoreDescriptor();
                    descriptor.AllowedAccess = accessType.ReadWrite;
                    descriptor.StorageMedia = storageType.XML;
                    descriptor.StoreName = USER_ACCOUNTS_STORE;
                    descriptor.PhysicalResource = _userAccountsFilePath;
                    manager.AddStore(USER_ACCOUNTS_STORE, descriptor);
                }
                var factory = new DataStoreFactory();
                factory.CreateStore(USER_ACCOUNTS_STORE);
                factory.DataStore.Open(access);
                return factory.DataStore as IXML;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to open the accounts store {0}: {1}", _userAccountsFilePath, ex.Message);
                return null;
            }
        }

        #endregion
    }
}
