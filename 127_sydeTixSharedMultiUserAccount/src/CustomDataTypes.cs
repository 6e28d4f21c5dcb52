/*
 * Defines the XML form of stored accounts and the helpers that keep them in the "CBLAccountData"
 * bus variable and load them back into an AccountInfo before logon.
 * PopulateAccountDataForPrelogonConnection reads that variable. When it is empty,
 * PopulateEmptyAccount prepares blank, editable fields and saves the account if every present
 * value was preconfigured. Otherwise PopulateStoredAccount deserializes the UserAccountList and
 * copies the matching account's values. SaveAccountForPrelogonConnection reads the list, drops any
 * entry with the same name, appends the converted account and writes the whole XML back without a
 * declaration. Enums and key constants used by other code close out the namespace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.Logger;

namespace sydeTix.Shared.MultiUserAccount
{
    /// <summary>
    /// One stored account: Name and Owner become XML attributes and the attribute list becomes a
    /// Properties element. Because they are public fields, XmlSerializer also writes m_AccountOwner
    /// and the Save flags as child elements, but the AttributeList getter recomputes the flags from
    /// the list.
    /// </summary>
    [Serializable()]
    public class UserAccount
    {
        private string m_AccountName;
        private string m_Owner;
        /// <summary>
        /// Kept in step by the AccountOwner setter; stays UNKNOWN until a non-empty owner string is
        /// assigned.
        /// </summary>
        public ENUMACCOUNTOWNER m_AccountOwner = ENUMACCOUNTOWNER.UNKNOWN;

        [XmlAttribute("Name")]
        public string AccountName
        {
            get { return this.m_AccountName; }
            set { this.m_AccountName = value; }
        }
        [XmlAttribute("Owner")]
        public string AccountOwner
        {
            get { return this.m_Owner; }
            set
            {
                this.m_Owner = value;
                // Null or empty still stores the raw string but leaves m_AccountOwner at its
                // previous value.
                if (!String.IsNullOrEmpty(this.m_Owner))
                {
                    // ToLower makes the match case-insensitive, so "Admin" gives ADMIN, while a
                    // non-empty string such as "owner" gives UNKNOWN.
                    if (this.m_Owner.ToLower().Equals("user"))
                    {
                        this.m_AccountOwner = ENUMACCOUNTOWNER.USER;
                    }
                    else if (this.m_Owner.ToLower().Equals("admin"))
                    {
                        this.m_AccountOwner = ENUMACCOUNTOWNER.ADMIN;
                    }
                    else this.m_AccountOwner = ENUMACCOUNTOWNER.UNKNOWN;
                }
            }
        }

        /// <summary>
        /// Holds Attribute objects; stays null until the setter runs.
        /// </summary>
        private ArrayList _attributesList;
        [XmlArray("Properties"), XmlArrayItem("Attribute", typeof(Attribute))]
        public ArrayList AttributeList
        {
            set { _attributesList = value; }
            // Every read recomputes the Save flags. All five are reset to false, then a flag is
            // set for each entry whose name matches exactly, with case, and whose Value is "yes"
            // in any case. For example, Name "SavePIN" with value "Yes" sets SavePIN, but Name
            // "savepin" sets nothing. A null list returns null and leaves the flags untouched.
            get
            { 
                if (_attributesList != null)
                {
                    SavePassword = false;
                    SavePIN = false;
                    SaveToken = false;
                    SaveTokenPin = false;
                    SavePasscode = false;
                    for (int i = 0; i < _attributesList.Count; i++)
                    {
                        Attribute attr = (Attribute)_attributesList[i];

                        // These names are the *_ENABLE_SAVE strings in SecureDataStorageDefs; a
                        // matching entry must have a non-null Value, since ToLower is called on
                        // it.
                        if (attr.AttrName.Equals("SavePassword"))
                        {
                            if (attr.Value.ToLower().Equals("yes")) 
                                SavePassword = true;
                        }
                        else if (attr.AttrName.Equals("SavePIN"))
                        {
                            if (attr.Value.ToLower().Equals("yes"))
                                SavePIN = true;
                        }
                        else if (attr.AttrName.Equals("SaveToken"))
                        {
                            if (attr.Value.ToLower().Equals("yes"))
                                SaveToken = true;
                        }
                        else if (attr.AttrName.Equals("SaveTokenPin"))
                        {
                            if (attr.Value.ToLower().Equals("yes"))
                                SaveTokenPin = true;
                        }
                    }
                }
                return _attributesList; 
            }
        }
        
        /// <summary>
        /// Only refreshed when AttributeList is read, so reading them before that returns their
        /// last stored values.
        /// </summary>
        public bool SavePassword = false;
        public bool SavePIN = false;
        public bool SaveToken = false;
        public bool SaveTokenPin = false;
        public bool SavePasscode = false;

    }

    /// <summary>
    /// One name/value pair: Name is an XML attribute and Value is the element text, so an entry
    /// reads like &lt;Attribute Name="domain"&gt;CORP&lt;/Attribute&gt;.
    /// </summary>
    [Serializable()]
    public class Attribute
    {

        private string m_AttrName;
        private string m_Value;

        [XmlAttribute("Name")]
        public string AttrName
        {
            get { return this.m_AttrName; }
            set { this.m_AttrName = value; }
        }
        [XmlText(typeof(string))]
        public string Value
        {
            get { return this.m_Value; }
            set { this.m_Value = value; }
        }

        /// <summary>
        /// converts an attribute's name string to its respective enum
        /// </summary>
        /// <returns></returns>
        public ENUMACCOUNTATTRIBUTE GetAttributeType()
        {
            // Lower-casing makes the match case-insensitive, so "UserName" gives ATTR_USERNAME.
            // Any other name gives ATTR_UNKNOWN, including an empty one. AttrName must be
            // non-null, since ToLower is called on it.
            switch (m_AttrName.ToLower())
            {
                // AttributeStringFromEnum writes these same nine strings, so the two methods
                // round-trip for each of them.
                case "naiformat": return ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT;
                case "domain": return ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN;
                case "prefix": return ENUMACCOUNTATTRIBUTE.ATTR_PREFIX;

                case "username": return ENUMACCOUNTATTRIBUTE.ATTR_USERNAME;
                case "password": return ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD;
                case "pin": return ENUMACCOUNTATTRIBUTE.ATTR_PIN;
                case "token": return ENUMACCOUNTATTRIBUTE.ATTR_TOKEN;
                case "tokenpin": return ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN;
                case "passcode": return ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE;
                default: return ENUMACCOUNTATTRIBUTE.ATTR_UNKNOWN;

            }
        }

        /// <summary>
        /// Inverse of GetAttributeType for its nine named attributes. ATTR_CREDTYPE,
        /// ATTR_ACTIVATIONEMAIL, ATTR_UNKNOWN and any other value match no case and return an empty
        /// string. It reads no instance state, so any Attribute instance can be used to call it.
        /// </summary>
        public string AttributeStringFromEnum(ENUMACCOUNTATTRIBUTE val)
        {
            string type = string.Empty;

            switch (val)
            
            {
                case ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT:
                    type = "naiformat";
                    break;
                case ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN:
                    type = "domain";
                    break;
                case ENUMACCOUNTATTRIBUTE.ATTR_PREFIX:
                    type = "prefix";
                    break;
                case ENUMACCOUNTATTRIBUTE.ATTR_USERNAME:
                    type = "username";
                    break;
                case ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD:
                    type = "password";
                    break;
                case ENUMACCOUNTATTRIBUTE.ATTR_PIN:
                    type = "pin";
                    break;
                case ENUMACCOUNTATTRIBUTE.ATTR_TOKEN:
                    type = "token";
                    break;
                case ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE:
                    type = "passcode";
                    break;
                case ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN:
                    type = "tokenpin";
                    break;
                     
            }

            return type;
        }
    }

    /// <summary>
    /// Property bag with no logic or validation of its own.
    /// </summary>
    public class ClearCacheParams
    {
        public string AccountName { get; set; }
        public string AttributeName { get; set; }
        public string CacheKey { get; set; }
        public string CacheValue { get; set; }
        public int WakeUpInterval { get; set; }
        public string BaseRegistryPath { get; set; }
    }

    /// <summary>
    /// Root of the stored XML: its accounts sit inside a UserAccounts element, one UserAccount
    /// element each. _accounts starts as an empty list, so a new instance can be appended to at
    /// once.
    /// </summary>
    public class UserAccountList
    {
        [XmlArray("UserAccounts")]
        [XmlArrayItem("UserAccount", typeof(UserAccount))]
        public ArrayList AccountsList
        {
            get { return this._accounts; }
            set { this._accounts = value; }
        }

        private ArrayList _accounts = new ArrayList();
    }

    public class PrelogonAccountHelper
    {
        /// <summary>
        /// Fills obj for a pre-logon connection from the CBLAccountData bus variable. If nothing is
        /// stored, it prepares blank, editable fields and returns true. Otherwise it returns
        /// whether accountName was found and its values copied. In both cases the values of obj's
        /// existing attribute objects are changed in place rather than replaced.
        /// </summary>
        public static bool PopulateAccountDataForPrelogonConnection(string accountName, IAppLog _log, ref AccountInfo obj)
        {
            bool bResult = true;

            _log.Info("Populating account data during pre-logon");

            // The whole list of stored accounts lives in this one bus variable as XML.
            string strAccounts = sydeTix.EPcmdHelper.EPCmdProxy.Instance.GetBusVariableValue("CBLAccountData", false);

            if (String.IsNullOrEmpty(strAccounts))
            {
                _log.Info("Account data is NOT found in BUS during pre-logon yet");
                strAccounts = string.Empty;

                // bResult stays true on this path, because PopulateEmptyAccount returns nothing.
                PopulateEmptyAccount(ref obj, _log);
            }
            else
            {
                _log.Info("Account data is found in BUS during pre-logon");
                bResult = PopulateStoredAccount(strAccounts, accountName, ref obj, _log);

            }


            return bResult;

        }

        /// <summary>
        /// Returns false without touching the bus when accountInfo or its name is null or empty, or
        /// when any later step throws. Returns true after the variable has been written.
        /// </summary>
        public static bool SaveAccountForPrelogonConnection(AccountInfo accountInfo, IAppLog _log)
        {
            if (accountInfo == null || String.IsNullOrEmpty(accountInfo.m_AccountName))
            {
                _log.Info("accountInfo or account name is null, returning false");
                return false;
            }

            bool retVal = true;

            try
            {
                UserAccountList lstUserAccounts;

                string serializedAccount = sydeTix.EPcmdHelper.EPCmdProxy.Instance.GetBusVariableValue("CBLAccountData", false);

                if (String.IsNullOrEmpty(serializedAccount))
                {
                    lstUserAccounts = new UserAccountList();
                }
                else
                {
                    // Malformed stored XML throws here and ends in the catch, so the bus value is
                    // left as it was.
                    lstUserAccounts = Utils.DeserializeFromXml<UserAccountList>(serializedAccount);

                    // The name match is exact and case-sensitive, and only the first entry with
                    // that name is removed. The break is required because continuing an ArrayList
                    // foreach after Remove would throw.
                    foreach (UserAccount user in lstUserAccounts.AccountsList)
                    {
                        if (user.AccountName == accountInfo.m_AccountName)
                        {
                            lstUserAccounts.AccountsList.Remove(user);
                            break;
                        }
                    }
                }

                // The replacement is always appended, so re-saving an existing account moves it to
                // the end of the list.
                UserAccount userAcct = new UserAccount();

                ConvertToSerializableAccount(accountInfo, _log, ref userAcct);


                lstUserAccounts.AccountsList.Add(userAcct);

                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(UserAccountList));
                System.IO.StringWriter writer = new System.IO.StringWriter();
                // A single empty prefix/namespace pair stops XmlSerializer from adding xsi and xsd
                // declarations to the root element.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");

                // Disposing the writer flushes everything into the StringWriter, whose text can
                // still be read afterwards.
                using (XmlTextWriter xmlWriter = new XmlTextWriterFormattedNoDeclaration(writer))
                {
                    serializer.Serialize(xmlWriter, lstUserAccounts, ns);
                }

                string accounts = writer.ToString();

                _log.Info("Serialized accountInfo into xml string");

                // Overwrites the previous value with the full list; an exception here also leads
                // to a false result.
                sydeTix.EPcmdHelper.EPCmdProxy.Instance.SetBusVariable(
                    new sydeTix.EPcmdHelper.BusVariable("CBLAccountData",
                    accounts, sydeTix.EPcmdHelper.EnumVarMode.System), true); 
                
            }

            catch (Exception e)
            {
                // Only the message is logged and the exception is not rethrown.
                _log.Info("Exception - {0}", e.Message);
                retVal = false;
            }

            return retVal;
            
        }

        /// <summary>
        /// Owner becomes ADMIN only for the exact lower-case string "admin"; anything else,
        /// including null or "Admin", gives USER. Each stored attribute only overwrites the Value
        /// of an entry already in toAcct.m_AccountAttributes. Missing keys and unknown names are
        /// skipped, so stored XML never adds attributes.
        /// </summary>
        private static void ConvertFromSerializableAccount(UserAccount fromAcct, IAppLog _log, ref AccountInfo toAcct)
        {
            if (fromAcct == null || toAcct == null) return;

            if (fromAcct.AccountOwner == "admin")
                toAcct.m_accountOwner = ENUMACCOUNTOWNER.ADMIN;
            else
                toAcct.m_accountOwner = ENUMACCOUNTOWNER.USER;

            // Reading AttributeList also recomputes fromAcct's Save flags. A null list makes the
            // foreach throw, and PopulateStoredAccount's catch turns that into false.
            foreach (sydeTix.Shared.MultiUserAccount.Attribute attribute in fromAcct.AttributeList)
            {
                _log.Info("Attribute {0}", attribute.AttrName);

                // Each case does the same guarded copy of Value; ATTR_UNKNOWN matches no case and
                // is ignored.
                switch (attribute.GetAttributeType())
                {
                    case ENUMACCOUNTATTRIBUTE.ATTR_USERNAME:
                        {
                            if (toAcct.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME))
                            {
                                toAcct.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_USERNAME].Value = attribute.Value;
                            }
                            break;
                        }
                        case ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN:
                        {
                            if (toAcct.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN))
                            {
                                toAcct.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN].Value = attribute.Value;
                            }
                            break;
                        }
                    case ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD:
                        {
                            if (toAcct.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD))
                            {
                                toAcct.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD].Value = attribute.Value;
                            }
                            break;
                        }
                    case ENUMACCOUNTATTRIBUTE.ATTR_PIN:
                        {
                            if (toAcct.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_PIN))
                            {
                                toAcct.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PIN].Value = attribute.Value;
                            }
                            break;
                        }
                    case ENUMACCOUNTATTRIBUTE.ATTR_TOKEN:
                        {
                            if (toAcct.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_TOKEN))
                            {
                                toAcct.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_TOKEN].Value = attribute.Value;
                            }
                            break;
                        }
                    case ENUMACCOUNTATTRIBUTE.ATTR_PREFIX:
                        {
                            if (toAcct.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_PREFIX))
                            {
                                toAcct.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PREFIX].Value = attribute.Value;
                            }
                            break;
                        }
                        
                    case ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT:
                        {
                            if (toAcct.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT))
                            {
                                toAcct.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT].Value = attribute.Value;
                            }
                            break;
                        }
                    case ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN:
                        {
                            if (toAcct.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN))
                            {
                                toAcct.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN].Value = attribute.Value;
                            }
                            break;
                        }

                    case ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE:
                        {
                            if (toAcct.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE))
                            {
                                toAcct.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE].Value = attribute.Value;
                            }
                            break;
                        }

                }

            }
        }

        /// <summary>
        /// Runs when nothing is stored yet. For each known attribute present with the expected
        /// concrete type, a non-empty preconfigured value is kept. A null or empty value is set to
        /// an empty string and clears bFoundNoNeEmptyValue. A key whose object is of another type
        /// fails the as cast, is skipped and leaves the flag alone.
        /// </summary>
        private static void PopulateEmptyAccount(ref AccountInfo obj, IAppLog _log)
        {
            // Starts true and goes false on any empty value. For example, preset username "u1",
            // domain "d1" and password keep it true, so the account is saved. An empty password
            // makes it false, and nothing is saved.
            bool bFoundNoNeEmptyValue = true;

            //username

            if (obj.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME))
            {
                AttributeUsername usernameAttr = obj.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_USERNAME] as AttributeUsername;

                if(usernameAttr != null)
                {
                    if (!String.IsNullOrEmpty(usernameAttr.Value))
                    {
                        _log.Info("Username attribute has default value {0}", usernameAttr.Value);
                    }
                    else
                    {
                        usernameAttr.Value = String.Empty;
                        bFoundNoNeEmptyValue = false;
                        _log.Info("set empty username");
                    }

                    // Set whether or not a value was preconfigured.
                    usernameAttr.AllowEdit = true;
                }
            }

            //domain
            if (obj.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN))
            {
                AttributeDomain domainAttr = obj.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN] as AttributeDomain;

                if (domainAttr != null)
                {
                    if (!String.IsNullOrEmpty(domainAttr.Value))
                    {
                        _log.Info("Domain attribute has default value {0}", domainAttr.Value);
                    }
                    else
                    {
                        domainAttr.Value = String.Empty;
                        bFoundNoNeEmptyValue = false;
                        _log.Info("set empty domain");
                    }

                    domainAttr.AllowEdit = true;

                }
            }

            //prefix

            if (obj.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_PREFIX))
            {
                // The prefix is only examined when it is already editable. A non-editable prefix
                // keeps its value, leaves the flag alone and is not made editable here.
                AttributePrefix passwordPrefixAttr = obj.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PREFIX] as AttributePrefix;

                if (passwordPrefixAttr != null && passwordPrefixAttr.AllowEdit)
                {
                    if (!String.IsNullOrEmpty(passwordPrefixAttr.Value))
                    {
                        _log.Info("Password prefix has default value {0}", passwordPrefixAttr.Value);
                    }
                    else
                    {
                        passwordPrefixAttr.Value = String.Empty;
                        bFoundNoNeEmptyValue = false;
                        _log.Info("set empty prefix");
                    }
                }
            }

            //password

            if (obj.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD))
            {
                AttributePassword passwordAttr = obj.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD] as AttributePassword;

                if (passwordAttr != null)
                {
                    if (!String.IsNullOrEmpty(passwordAttr.Value))
                    {
                        _log.Info("Password attribute has default value");
                    }
                    else
                    {
                        passwordAttr.Value = String.Empty;
                        bFoundNoNeEmptyValue = false;
                        _log.Info("set empty password");
                    }

                    // Both save switches are turned off whether or not a value was preconfigured.
                    // PIN, token and token PIN below get the same treatment.
                    passwordAttr.ShowSavePassword = false;
                    passwordAttr.EnableSave = false;

                    passwordAttr.AllowEdit = true;

                }
            }

            //pin
            if (obj.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_PIN))
            {
                AttributePIN pinAttr = obj.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PIN] as AttributePIN;

                if (pinAttr != null)
                {
                    if (!String.IsNullOrEmpty(pinAttr.Value))
                    {
                        _log.Info("Pin attribute has default value");
                    }
                    else
                    {
                        pinAttr.Value = String.Empty;
                        bFoundNoNeEmptyValue = false;
                        _log.Info("set empty pin");
                    }

                    pinAttr.ShowSavePin = false;
                    pinAttr.EnableSave = false;

                    pinAttr.AllowEdit = true;
                }
            }


            //token
            if (obj.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_TOKEN))
            {
                AttributeToken tokenAttr = obj.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_TOKEN] as AttributeToken;


                if (tokenAttr != null)
                {
                    if (!String.IsNullOrEmpty(tokenAttr.Value))
                    {
                        _log.Info("Token attribute has default value");
                    }
                    else
                    {
                        tokenAttr.Value = String.Empty;
                        bFoundNoNeEmptyValue = false;
                        _log.Info("set empty token");
                    }

                    tokenAttr.ShowSaveToken = false;
                    tokenAttr.EnableSave = false;
                    tokenAttr.AllowEdit = true;
                }
            }

            if (obj.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN))
            {
                AttributeTokenPin tokenPinAttr = obj.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN] as AttributeTokenPin;


                if (tokenPinAttr != null)
                {
                    if (!String.IsNullOrEmpty(tokenPinAttr.Value))
                    {
                        _log.Info("TokenPin attribute has default value");
                    }
                    else
                    {
                        tokenPinAttr.Value = String.Empty;
                        bFoundNoNeEmptyValue = false;
                        _log.Info("set empty tokenpin");
                    }

                    // The token PIN uses ShowSavePin, like the PIN attribute.
                    tokenPinAttr.ShowSavePin = false;
                    tokenPinAttr.EnableSave = false;
                    tokenPinAttr.AllowEdit = true;
                }
            }

            //AdvAcc Passcode
            if (obj.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE))
            {
                AttributePasscode passcodeAttr = obj.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE] as AttributePasscode;

                if (passcodeAttr != null)
                {
                    // The passcode is cleared even when preconfigured.
                    passcodeAttr.Value = String.Empty;
                    passcodeAttr.EnableSave = false;

                    // The passcode's presence alone clears the flag, so an account carrying a
                    // passcode attribute is never saved from this method.
                    bFoundNoNeEmptyValue = false;

                    _log.Info("set empty passcode");
                }

            }

            // Saving makes a later call find the account through PopulateStoredAccount instead of
            // coming back here; the save's result is not checked.
            if (bFoundNoNeEmptyValue)
            {
                _log.Info("All account values are preconfigured, storing account for prelogon connection");
                SaveAccountForPrelogonConnection(obj, _log);
            }

        }

        /// <summary>
        /// Copies the first stored account whose name equals accountName, ignoring case under the
        /// current culture, into obj. Returns true only when a match was found and copied. Returns
        /// false when none matches or when anything throws, such as malformed XML or an entry with
        /// no Name attribute, whose null AccountName makes Equals throw.
        /// </summary>
        private static bool PopulateStoredAccount(string cblAccountInfo, string accountName, ref AccountInfo obj, IAppLog _log)
        {
            bool bFound = true;

            try
            {
                UserAccountList lstUsers = Utils.DeserializeFromXml<UserAccountList>(cblAccountInfo);

                bool bAccountFound = false;

                foreach (UserAccount account in lstUsers.AccountsList)
                {
                    if (account.AccountName.Equals(accountName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        _log.Info("Found account data for account {0} ", accountName);

                        ConvertFromSerializableAccount(account, _log, ref obj);
                        bAccountFound = true;
                        break;
                    }
                }

                if (!bAccountFound)
                {
                    _log.Info("The requested account data is not found in the BUS");
                }

                bFound = bAccountFound;

            }
            catch (Exception e)
            {
                _log.Info("Exception while account deserialization: {0}", e.Message);
                bFound = false;
            }

            return bFound;


        }

        /// <summary>
        /// Builds the stored form. The owner text is "admin" for ADMIN and "user" for every other
        /// owner value, and the setter then sets m_AccountOwner to match. Each dictionary entry
        /// becomes one Attribute, in the dictionary's enumeration order.
        /// </summary>
        private static void ConvertToSerializableAccount(AccountInfo fromAcct, IAppLog _log, ref UserAccount toAcct)
        {
            if (fromAcct == null || toAcct == null) return;

            toAcct.AccountName = fromAcct.m_AccountName;

            if (fromAcct.m_accountOwner == ENUMACCOUNTOWNER.ADMIN)
                toAcct.AccountOwner = "admin";
            else
                toAcct.AccountOwner = "user";

            // A fresh list replaces any earlier one. Each Add below goes through the AttributeList
            // getter, which recomputes the Save flags. The enum-derived names never equal the Save
            // flag names, so the flags end false.
            toAcct.AttributeList = new ArrayList();

            Dictionary<ENUMACCOUNTATTRIBUTE, IAccountAttribute> attributes = fromAcct.m_AccountAttributes;

            foreach (KeyValuePair<ENUMACCOUNTATTRIBUTE, IAccountAttribute> pair in attributes)
            {
                Attribute attr = new Attribute();
                // Attributes with no string form, such as credtype or activationemail, get an
                // empty Name. They read back as ATTR_UNKNOWN, which ConvertFromSerializableAccount
                // skips.
                attr.AttrName = attr.AttributeStringFromEnum(pair.Key);
                // Each dictionary value must be non-null here.
                attr.Value = pair.Value.Value;
                toAcct.AttributeList.Add(attr);
            }
        }
        
    }

    /// <summary>
    /// XmlSerializer calls WriteStartDocument on a writer that has not started yet. The empty
    /// override drops that call, so the output has no &lt;?xml ...?&gt; declaration and begins at
    /// the root element.
    /// </summary>
    public class XmlTextWriterFormattedNoDeclaration : System.Xml.XmlTextWriter
    {
        public XmlTextWriterFormattedNoDeclaration(System.IO.TextWriter w) : base(w)
        {
        }

        public override void WriteStartDocument()
        {
            //suppressing the generation of the prolog here
        }
    }

    static class Utils
    {
        /// <summary>
        /// Builds a new XmlSerializer on every call. Malformed XML, or a root element that does not
        /// match T, throws InvalidOperationException. Both callers catch it and pass only non-empty
        /// strings.
        /// </summary>
        public static T DeserializeFromXml<T>(string xml)
        {
            using (System.IO.TextReader reader = new System.IO.StringReader(xml))
            {
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }

    /// <summary>
    /// Each secret kind has a *_STORE_KEY, *_ENABLE_SAVE and *_EXPIRY_KEY sharing one digit. The
    /// *_ENABLE_SAVE values are the exact names the UserAccount.AttributeList getter looks for.
    /// </summary>
    public static class SecureDataStorageDefs
    {
        //secure data storage key declarations
        public const string PASSWORD_STORE_KEY = "Data1";
        public const string PASSWORD_ENABLE_SAVE = "SavePassword";
        public const string PASSWORD_EXPIRY_KEY = "Clear1";

        public const string PIN_STORE_KEY = "Data2";
        public const string PIN_ENABLE_SAVE = "SavePIN";
        public const string PIN_EXPIRY_KEY = "Clear2";

        public const string TOKEN_STORE_KEY = "Data3";
        public const string TOKEN_ENABLE_SAVE = "SaveToken";
        public const string TOKEN_EXPIRY_KEY = "Clear3";

        public const string PASSCODE_STORE_KEY = "Data4";
        public const string PASSCODE_ENABLE_SAVE = "SavePasscode";
        public const string PASSCODE_EXPIRY_KEY = "Clear4";

        public const string TOKENPIN_STORE_KEY = "Data5";
        public const string TOKENPIN_ENABLE_SAVE = "SaveTokenPin";
        public const string TOKENPIN_EXPIRY_KEY = "Clear5";

        public const string SYSTEM_SHUTDOWN_KEY = "systemevent";

        public const string SHUTDOWN_OR_RESTART_TRUE = "true";
        public const string SHUTDOWN_OR_RESTART_FALSE = "false";
        public const int NOCACHE_LIMIT = 5;
    }

    public enum ENUMACCOUNTTYPE
    {
        /// <summary>
        /// EnumMember values name members for data-contract serialization; XmlSerializer writes the
        /// member names such as ACCOUNTTYPE_CONFIG instead.
        /// </summary>
        [EnumMember(Value = "unknown")]
        ACCOUNTTYPE_UNKNOWN = 0,
        [EnumMember(Value = "winlogon")]
        ACCOUNTTYPE_WINLOGON,
        [EnumMember(Value = "config")]
        ACCOUNTTYPE_CONFIG
    }
    /// <summary>
    /// Only USER, ADMIN and UNKNOWN are assigned by the code above.
    /// </summary>
    public enum ENUMACCOUNTOWNER
    {
        [EnumMember(Value = "unknown")]
        UNKNOWN = 0,
        [EnumMember(Value = "user")]
        USER,
        [EnumMember(Value = "admin")]
        ADMIN,
        [EnumMember(Value = "aca")]
        ACA,
        [EnumMember(Value = "all")]
        ALL
    }
    /// <summary>
    /// Explicit numbers fix each member's integer value. ATTR_CREDTYPE and ATTR_ACTIVATIONEMAIL
    /// have no string in Attribute's two mapping methods.
    /// </summary>
    public enum ENUMACCOUNTATTRIBUTE
    {
        /// <summary>
        /// The stored XML uses "naiformat" for this member, from Attribute's mapping, not this
        /// EnumMember value.
        /// </summary>
        [EnumMember(Value = "authformat")]
        ATTR_AUTH_FORMAT = 0,
        [EnumMember(Value = "domain")]
        ATTR_DOMAIN = 1,
        [EnumMember(Value = "prefix")]
        ATTR_PREFIX = 2,
        [EnumMember(Value = "username")]
        ATTR_USERNAME = 3,
        [EnumMember(Value = "password")]
        ATTR_PASSWORD = 4,
        [EnumMember(Value = "pin")]
        ATTR_PIN = 5,
        [EnumMember(Value = "token")]
        ATTR_TOKEN = 6,
        [EnumMember(Value = "passcode")]
        ATTR_PASSCODE = 7,
        [EnumMember(Value = "tokenpin")]
        ATTR_TOKENPIN = 8,
        [EnumMember(Value = "credtype")]
        ATTR_CREDTYPE = 9,
        [EnumMember(Value = "activationemail")]
        ATTR_ACTIVATIONEMAIL = 10,

        [EnumMember(Value = "unknown")]
        ATTR_UNKNOWN = 11,
    }
    public enum ENUMACACREDTYPE
    {
        [EnumMember(Value = "unknown")]
        UNKNOWN = 0,
        [EnumMember(Value = "autoassigned")]
        AUTOASSIGNED = 1,
        [EnumMember(Value = "acamigrated")]
        ACAMIGRATED = 2,

    }

    public enum ENUMCACHETYPE
    {
        [EnumMember(Value = "none")]
        NONE = 0,
        [EnumMember(Value = "forever")]
        FOREVER,
        [EnumMember(Value = "servicerestart")]
        SERVICERESTART,
        [EnumMember(Value = "sleephibernate")]
        SLEEPHIBERNATE,
        [EnumMember(Value = "byinterval")]
        INTERVAL

    }

}
