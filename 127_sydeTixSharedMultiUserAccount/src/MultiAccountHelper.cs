/*
 * Finds and expands account placeholders of the form $$ACCT:name.field$$. GetAccountNameFromString
 * returns the name part of the first complete placeholder. ParseAccountInfo replaces placeholders
 * with attribute values that GetAccountAttribute looks up through the shared MultiAccountMgr
 * instance. Any placeholder that cannot be resolved empties the whole command line, and errors go
 * to one static log.
 */
using System;
using sydeTix.Logger;

namespace sydeTix.Shared.MultiUserAccount
{
    public class MultiAccountHelper
    {
        protected static readonly IAppLog _log = new AppLog("", true);
        private const string ACCT_TOKEN = "$$ACCT:";
        private const string END_TOKEN = "$$";

        public static string GetAccountNameFromString(string configString)
        {
            string rc = string.Empty;
            int pos = 0;
            while ((pos = configString.IndexOf(ACCT_TOKEN, pos, StringComparison.CurrentCultureIgnoreCase)) != -1)
            {
                int endPos = configString.IndexOf(END_TOKEN, pos + ACCT_TOKEN.Length);
                // With no closing $$ after the opening token, pos moves on one character and the
                // search continues. If no placeholder is complete, the empty string is returned.
                if (endPos != -1)
                {
                    // For "run $$ACCT:Main.Password$$", rc becomes "Main.Password", and the split
                    // at its last dot returns "Main".
                    rc = configString.Substring(pos + ACCT_TOKEN.Length, endPos - (pos + ACCT_TOKEN.Length));
                    int dotPos = rc.LastIndexOf('.');
                    // A name with no dot, or one starting with a dot, returns null rather than the
                    // empty string.
                    if (dotPos <= 0)
                    {
                        _log.Error("Invalid account name: {0}", rc);
                        return null;
                    }

                    string acctName = rc.Substring(0, dotPos);
                    rc = acctName;
                    break;
                }

                pos++;
            }

            return rc;
        }

        public static void ParseAccountInfo(ref string commandLine)
        {
            string token = string.Empty;
            int pos = 0;
            while ((pos = commandLine.IndexOf(ACCT_TOKEN, pos, StringComparison.CurrentCultureIgnoreCase)) != -1)
            {
                int endPos = commandLine.IndexOf(END_TOKEN, pos + ACCT_TOKEN.Length);
                if (endPos != -1)
                {
                    // The token keeps both delimiters, e.g. "$$ACCT:Main.Password$$", so
                    // GetAccountAttribute can strip them by their lengths.
                    token = commandLine.Substring(pos, endPos + END_TOKEN.Length - pos);

                    string attr = GetAccountAttribute(token);
                    if (attr != null)
                    {
                        // Replace swaps every copy of this placeholder. The scan then resumes one
                        // character past the old start in the changed string.
                        commandLine = commandLine.Replace(token, attr);
                    }
                    else
                    {
                        // Invalid token, we do not want to launch
                        // so blank our command line
                        commandLine = string.Empty;
                        _log.Error("Unknown account variables: {0}", token);
                    }
                }

                pos++;
                // Without this break, the next IndexOf would start past the end of the emptied
                // string.
                if (string.IsNullOrEmpty(commandLine))
                {
                    //break commandline is empty, cannot continue
                    break;
                }
            }
        }

        static string GetAccountAttribute(string attr)
        {
            string rc = null;
            MultiAccountMgr mamgr = MultiAccountMgr.Instance;
            // With no manager instance, null is returned and the caller blanks the command line.
            if (mamgr != null)
            {
                int dotPos = attr.LastIndexOf('.');
                if (dotPos <= 0)
                {
                    _log.Error("Invalid account name: {0}", attr);
                    return null;
                }

                // For "$$ACCT:Main.Password$$" (length 22), dotPos is 11, giving acctName
                // Substring(7, 4) = "Main" and field Substring(12, 8) = "Password".
                string acctName = attr.Substring(ACCT_TOKEN.Length, dotPos - ACCT_TOKEN.Length);
                string attribName = attr.Substring(dotPos + 1, attr.Length - (dotPos + END_TOKEN.Length + 1)).ToLower();
                if (attribName.Length == 0)
                {
                    _log.Error("Invalid field name: {0}", attr);
                    return null;
                }

                // The field becomes e.g. "ATTR_PASSWORD", which must name an ENUMACCOUNTATTRIBUTE
                // member.
                attribName = "ATTR_" + attribName.ToUpper();
                try
                {
                    ENUMACCOUNTATTRIBUTE accountAttrib = (ENUMACCOUNTATTRIBUTE)Enum.Parse(typeof(ENUMACCOUNTATTRIBUTE), attribName);
                    AccountInfo ai = new AccountInfo();
                    // An unknown account or a missing attribute leaves rc null. A name Enum.Parse
                    // rejects is caught below and also leaves it null.
                    if (mamgr.GetAccount(acctName, ref ai))
                    {
                        if (ai.m_AccountAttributes.ContainsKey(accountAttrib))
                        {
                            rc = ai.m_AccountAttributes[accountAttrib].Value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Invalid account field: {0} {1}", attribName, ex.Message);
                }
            }

            return rc;
        }

    }
}
