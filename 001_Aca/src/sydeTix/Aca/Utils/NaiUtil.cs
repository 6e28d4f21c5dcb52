/*
 * Builds a network access identifier string from an account's prefix, username and domain
 * attributes by filling placeholders in a fixed format.
 */
using System;
using System.Text;
using sydeTix.Shared.MultiUserAccount;

namespace sydeTix.Aca.Utils
{
    class NaiUtil
    {
        private const string DEFAULT_NAI_FORMAT = @"%a%u@%d";
        private const string DEFAULT_NAI_FORMAT_NO_DOMAIN = @"%a%u";
        
        /// <summary>
        /// For example, prefix "p", username "u1" and domain "d" give "pu1@d"; with no domain the
        /// "@" is dropped too, giving "pu1".
        /// </summary>
        internal static string buildNAI(AccountInfo acctInfo)
        {
            StringBuilder sbNai;

            //Get the values
            string aidValue = getAccountAttributeValue(ENUMACCOUNTATTRIBUTE.ATTR_PREFIX, acctInfo);
            string usernameValue = getAccountAttributeValue(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, acctInfo);
            string domainValue = getAccountAttributeValue(ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, acctInfo);

            //Construct the common-specified NAI
            if (String.IsNullOrEmpty(domainValue))
                sbNai = new StringBuilder(DEFAULT_NAI_FORMAT_NO_DOMAIN);
            else
                sbNai = new StringBuilder(DEFAULT_NAI_FORMAT);

            sbNai.Replace("%a", aidValue);
            sbNai.Replace("%u", usernameValue);
            // The no-domain format has no %d, so this replacement changes nothing there.
            sbNai.Replace("%d", domainValue);

            return sbNai.ToString();
        }

        #region Private helpers
        /// <summary>
        /// Returns an empty string when the attribute is absent or its Value is null, so buildNAI
        /// never substitutes null.
        /// </summary>
        private static string getAccountAttributeValue(ENUMACCOUNTATTRIBUTE attr, AccountInfo acctInfo)
        {
            String retVal = "";
            if (acctInfo.m_AccountAttributes.ContainsKey(attr))
            {
                if (acctInfo.m_AccountAttributes[attr].Value != null)
                {
                    retVal = acctInfo.m_AccountAttributes[attr].Value;
                }
            }

            return retVal;
        }
    }
}
#endregion
