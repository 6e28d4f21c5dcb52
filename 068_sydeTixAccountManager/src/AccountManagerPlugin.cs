/*
 * Registers this plugin's logon and logoff handlers with the EP command proxy and handles the
 * commands those handlers and the credential setter receive. Each command handler is static, takes
 * a parameter string and a StringBuilder for output, and returns an int code. The session handlers
 * only forward the message name to the shared MultiAccountMgr cache update. SetUserCredential
 * parses the parameter into a UserCredentials object, then either edits the matching account's
 * attributes and saves it, or creates the account when GetAccount finds none. UserCredentials
 * carries the parsed fields between the parse and the account manager.
 */
namespace sydeTix.AccountManager
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using sydeTix.Shared.MultiUserAccount;
    using sydeTix.EPcmdHelper;

    public class AccountManagerPlugin : IDisposable
    {
        /// <summary>
        /// Construction runs Init and then InitMessages, so every new instance sends both register
        /// commands to the proxy again.
        /// </summary>
        public AccountManagerPlugin()
        {
            Init();
            InitMessages();
        }
 
        /// <summary>
        /// Returns true without doing any work, and the constructor ignores the result.
        /// </summary>
        private bool Init()
        {
            return true;
        }

        private void InitMessages()
        {
            string retStr = string.Empty;
            
            EPCmdProxy epCmd = EPCmdProxy.Instance;
            // Each register command pairs a session message name with a target that spells this
            // namespace and the name of a static handler declared below, so renaming a handler
            // means changing these strings too.
            string logonRegisterCmd = "message /register /m OS.MsgSessionChange.SessionLogon sydeTix.AccountManager.OnUserLoggedOn";
            epCmd.ExecuteEPCmd(logonRegisterCmd, out retStr);
            string logoffRegisterCmd = "message /register /m OS.MsgSessionChange.SessionLogoff sydeTix.AccountManager.OnUserLoggedOff";
            epCmd.ExecuteEPCmd(logoffRegisterCmd, out retStr);            
        }

        /// <summary>
        /// Splits on single spaces and compares only the first token, with case-sensitive ordinal
        /// equality, so lparam and wparam tokens never affect the outcome. An empty parameter
        /// splits to one empty token, matches nothing and still returns 0, and outputstr is never
        /// written.
        /// </summary>
        public static int OnUserLoggedOff(string parameter, ref StringBuilder outputstr)
        {
            // msg=OS.MsgSessionChange.SessionLogoff lparam=0 wparam=0
            string[] oSplit = parameter.Split(new char[] { ' ' });
            string command = oSplit[0];
            if (command.Equals("OS.MsgSessionChange.SessionLogoff"))
            {
                // The message name itself is passed to the cache update, not any user taken from
                // the parameter.
                MultiAccountMgr.Instance.UpdateCurrentUserUtilCache(command);
            }
            return 0;
        }

        /// <summary>
        /// Works like OnUserLoggedOff with the logon message name; the domain, user and SID tokens
        /// are not parsed here.
        /// </summary>
        public static int OnUserLoggedOn(string parameter, ref StringBuilder outputstr)
        {
             // msg=OS.MsgSessionChange.SessionLogon lparam=<NT-DOMAIN>\<username> wparam=<SID>
            string[] oSplit = parameter.Split(new char[] { ' ' });
            string command = oSplit[0];
            if (command.Equals("OS.MsgSessionChange.SessionLogon"))
            {
                MultiAccountMgr.Instance.UpdateCurrentUserUtilCache(command);
            }
            return 0;
        }

        /// <summary>
        /// Ignores its parameter and always returns 0; SetUserCredential reuses it to append the
        /// usage text after a failed parse.
        /// </summary>
        public static int GetInfo(string parameter, ref StringBuilder outputstr)
        {
            outputstr.Append(AccountManagerResources.GetInfo);
            return 0;
        }

        /// <summary>
        /// This sets username, domain and password for objUserCred.AccountType. It returns 0 on
        /// success and on creation, and 1 on a failed parse, a failed update, a caught exception
        /// or a null manager.
        /// </summary>
        public static int SetUserCredential(string parameter, ref StringBuilder outputstr)
        {
            // Starts empty and is filled through the ref argument by ParseParameters; the same
            // instance then drives both the edit and the create path.
            UserCredentials objUserCred = new UserCredentials();
            bool retVal = AccountManagerPluginHelper.ParseParameters(parameter, ref objUserCred);

            // After the invalid-parameter message and the usage text, control skips the try block
            // and reaches the final return of 1.
            if (!retVal)
            {
                outputstr.Append("Parameters are not valid. Please try again: \n");
                AccountManagerPlugin.GetInfo(string.Empty, ref outputstr);
            }
            else
            {
                try
                {
                    MultiAccountMgr _multiAccountMgr = MultiAccountMgr.Instance;
                    if (_multiAccountMgr != null)
                    {
                        // Set on the shared singleton before the account is read or saved; nothing
                        // in this method sets it back, so it stays true for later callers.
                        _multiAccountMgr.OverrideCredEditPolicy = true;
                        AccountInfo accInfo = new AccountInfo();
                        // A true result means an existing account to edit; false leads to the
                        // create path further down.
                        if (_multiAccountMgr.GetAccount(objUserCred.AccountType, ref accInfo))
                        {
                            // Just in case if 'currentuser' bulk load fails - lets create a new account
                            // with expected values

                            if (string.IsNullOrEmpty(accInfo.m_AccountName))
                            {
                                // Gives an account that came back without a name the account type
                                // as both its name and display text, so UpdateAccount saves it
                                // under the same key that GetAccount used.
                                accInfo.m_AccountName = objUserCred.AccountType;
                                accInfo.m_DisplayText = objUserCred.AccountType;
                            }

                            // Each of the three fields is applied only when non-empty, so an
                            // omitted field keeps its stored value. For example, a parameter that
                            // carries only a password leaves the stored username and domain as
                            // they were.
                            if (!string.IsNullOrEmpty(objUserCred.UserName))
                            {
                                // An existing attribute is changed in place, and otherwise a new
                                // one is added, so the dictionary keeps at most one entry per key
                                // and Add never meets a duplicate.
                                if (accInfo.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME))
                                {
                                    AttributeUsername attrUsername = accInfo.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_USERNAME] as AttributeUsername;
                                    // Overwrites the previous Username value if any
                                    attrUsername.Value = objUserCred.UserName.ToString();
                                }
                                else
                                {
                                    AttributeUsername objAttrUserName = new AttributeUsername();
                                    objAttrUserName.Value = objUserCred.UserName.ToString();
                                    accInfo.m_AccountAttributes.Add(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, objAttrUserName);
                                }
                            }

                            if (!string.IsNullOrEmpty(objUserCred.DomainName))
                            {
                                if (accInfo.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN))
                                {
                                    AttributeDomain attrDomain = accInfo.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN] as AttributeDomain;
                                    // Overwrites the previous domain value if any
                                    attrDomain.Value = objUserCred.DomainName.ToString();
                                }
                                else
                                {
                                    AttributeDomain objAttrDomain = new AttributeDomain();
                                    objAttrDomain.Value = objUserCred.DomainName.ToString();
                                    accInfo.m_AccountAttributes.Add(ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, objAttrDomain);
                                }
                            }

                            if (!string.IsNullOrEmpty(objUserCred.Password))
                            {
                                if (accInfo.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD))
                                {
                                    AttributePassword attrPwdValue = accInfo.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD] as AttributePassword;
                                    // Overwrites the previous password if any
                                    attrPwdValue.Value = objUserCred.Password;
                                    // EnableSave is set on both the overwrite and the add branch,
                                    // so a newly supplied password is always flagged this way
                                    // before UpdateAccount runs.
                                    attrPwdValue.EnableSave = true;
                                }
                                else
                                {
                                    AttributePassword objAttrPassword = new AttributePassword();
                                    objAttrPassword.Value = objUserCred.Password.ToString();
                                    objAttrPassword.EnableSave = true;
                                    accInfo.m_AccountAttributes.Add(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, objAttrPassword);
                                }
                            }

                            //Initiate Save
                            if (_multiAccountMgr.UpdateAccount(accInfo))
                            {
                                // The reply names the parsed user name, which is empty in the text
                                // when only a domain or password was supplied.
                                outputstr.Append("Credentials for " + objUserCred.UserName + " are set.");
                                return 0;
                            }
                            else
                            {
                                // A false result from UpdateAccount gives code 1, the same code as
                                // a parse failure, so callers can tell the two apart only by the
                                // text in outputstr.
                                outputstr.Append("Credentials are not set.");
                                return 1;
                            }
                        }
                        else
                        {
                            // On the create path every field goes through ToString, so each must
                            // be non-null. A null one throws, and the catch below reports the
                            // message and returns 1.
                            Dictionary<ENUMACCOUNTATTRIBUTE, string> ht = new Dictionary<ENUMACCOUNTATTRIBUTE, string>();

                            // The account setting doesnt exist yet, just create the account.
                            ht.Add(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, objUserCred.UserName.ToString());
                            ht.Add(ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, objUserCred.DomainName.ToString());
                            ht.Add(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, objUserCred.Password.ToString());

                            // Code 0 follows as soon as CreateAccount returns without throwing,
                            // since its result is not inspected.
                            _multiAccountMgr.CreateAccount(objUserCred.AccountType, ht);
                            return 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are reported through outputstr. The return code is 1, the
                    // same as a failed update.
                    outputstr.Append(ex.Message);
                    return 1;
                }
            }
            return 1;
        }

        public void Dispose()
        {
            // Only writes a line to the console; the message registrations made by the constructor
            // stay in place.
            Console.WriteLine("Disposed .... ");
        }
    }

    #region "AccountManagerPluginHelper Class"

    /// <summary>
    /// This class is used to parse string and other utility functions.
    /// </summary>
    public partial class AccountManagerPluginHelper
    {
        /// <summary>
        /// Define Quote constant.
        /// </summary>
        public const string QUOTE = "\"";

        /// <summary>
        /// Define Space constant.
        /// </summary>
        public const string SPACE = " ";
    }

    #endregion "AccountManagerPluginHelper Class"

    /// <summary>
    /// Holds the four fields that ParseParameters fills. AccountType selects the account for
    /// GetAccount and also names an account that has to be created.
    /// </summary>
    public class UserCredentials
    {
        public string UserName
        {
            get; set;
        }

        public string DomainName
        {
            get; set;
        }

        public string Password
        {
            get; set;
        }

        public string AccountType
        {
            get; set;
        }

    }
}
