/*
 * Holds one account's name, type, owner, description, display text and a map of typed attributes,
 * and reads particular attributes out of that map. A new instance has an empty map, a USER owner
 * and the config account type. The getters return UNKNOWN or an empty string when their attribute
 * is absent, and the assigned-credentials check builds on the credential getter.
 */
using System;
using System.Collections.Generic;

namespace sydeTix.Shared.MultiUserAccount
{
    public class AccountInfo
    {
        public string m_AccountName;
        public ENUMACCOUNTTYPE m_accountType;
        public ENUMACCOUNTOWNER m_accountOwner;
        public string m_Description;
        public string m_DisplayText;
        public Dictionary<ENUMACCOUNTATTRIBUTE, IAccountAttribute> m_AccountAttributes;

        public AccountInfo()
        {
            m_AccountAttributes = new Dictionary<ENUMACCOUNTATTRIBUTE, IAccountAttribute>();
            m_accountOwner = ENUMACCOUNTOWNER.USER;
            m_accountType = ENUMACCOUNTTYPE.ACCOUNTTYPE_CONFIG;
        }

        public ENUMACACREDTYPE GetCredentialsType()
        {
            ENUMACACREDTYPE rc = ENUMACACREDTYPE.UNKNOWN;
            IAccountAttribute attrCredType;
            if (m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_CREDTYPE, out attrCredType))
            {
                // The stored text must name an ENUMACACREDTYPE member. Text that names none makes
                // Enum.Parse throw rather than yield UNKNOWN.
                rc = (ENUMACACREDTYPE)Enum.Parse(typeof(ENUMACACREDTYPE), attrCredType.Value);
            }

            return rc;
        }

        public string GetActivationEmail()
        {
            string rc = string.Empty;
            IAccountAttribute attrEmail;
            if (m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_ACTIVATIONEMAIL, out attrEmail))
            {
                rc = attrEmail.Value;
            }

            return rc;
        }

        public bool IsAssignedCredentials()
        {
            ENUMACACREDTYPE credType = GetCredentialsType();
            // True only for the AUTOASSIGNED and ACAMIGRATED types. A missing attribute gives
            // UNKNOWN, so it gives false.
            return ((credType == ENUMACACREDTYPE.AUTOASSIGNED) ||
                     (credType == ENUMACACREDTYPE.ACAMIGRATED));
        }
    }
}
