using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.Shared.MultiUserAccount;

namespace sydeTix.CampusConnHelper
{
    /// <summary>
    /// This class provides helper methods to retrieve account details from database
    /// </summary>
    class AccountsHelper
    {
        static IAppLog _log = new AppLog("`" + typeof(AccountsHelper).Name + ": ", true);
        #region public methods 

        /// <summary>
        /// Returns the prefix of the account
        /// </summary>
        /// <param name="AccountName">Account name for which the prefix needs to be extracted</param>
        /// <returns></returns>
        public static string GetPrefix(string AccountName)
        {
            // GetAccount fills accInfo by reference, so it starts as an empty instance rather than
            // null.
            AccountInfo accInfo = new AccountInfo();
            string prefix = string.Empty;
            //Retrieve account details
            if (MultiAccountMgr.Instance.GetAccount(AccountName, ref accInfo) == true)
            {
                IAccountAttribute accAttribute = null;

                // get the prefix value
                if (accInfo.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PREFIX, out accAttribute))
                {
                    // A missing prefix attribute and a null attribute value both give an empty
                    // string, so callers never get null.
                    prefix = accAttribute.Value == null ? "" : accAttribute.Value;
                }
            }
            return prefix;
        }
        #endregion
    }
}
