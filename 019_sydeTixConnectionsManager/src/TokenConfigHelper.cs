using System;
using System.Collections.Generic;

using sydeTix.BasicStructs;
using sydeTix.Logger;
using sydeTix.NetworkServices;
using sydeTix.Shared.MultiUserAccount;


namespace sydeTix.ConnectionsManager
{
    public class TokenConfigHelper
    {
        private static IAppLog _log = new AppLog("", true);

        public TokenConfigHelper()
        {
        }

        /// <summary>
        /// Find the original account name in the case of campus plans in an UniqueNetworkId
        /// </summary>
        /// <param name="uniqueNetworkId">UniqueNetworkId with campus plans</param>
        /// <param name="accountName">original account name targeted by campus plans</param>
        /// <returns>token attribute for the original account</returns>
        public static AttributeToken FindCampusAccountAttribute(UniqueNetworkId uniqueNetworkId, out string accountName)
        {
            bool resultIsDefault = true;
            AttributeToken tokenAttribute = null;

            // resultIsDefault is filled in by the helper but not used here.
            accountName = CampusConfigHelper.GetCampusNetworkAccount(uniqueNetworkId, ref resultIsDefault);

            tokenAttribute = GetAccountTokenAttribute(accountName);

            return tokenAttribute;
        }

        /// <summary>
        /// Get token attribute from account name
        /// </summary>
        /// <param name="accountName">account name </param>
        /// <returns>token attribute bonded to the given account name</returns>
        public static AttributeToken GetAccountTokenAttribute(string accountName)
        {
            AttributeToken tokenAttribute = null;
            IAccountAttribute attribute = null;

            // Null or empty names return null without asking the account manager.
            if (string.IsNullOrEmpty(accountName))
            {
                _log.Info("Empty or Null account name");
                return tokenAttribute;
            }

            var account = new AccountInfo();
            var accountManager = MultiAccountMgr.Instance;

            var result = accountManager.GetAccount(accountName, ref account);

            // Returns null when the account cannot be read.
            if (!result)
            {
                return tokenAttribute;
            }

            if (account.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE, out attribute))
            {
                // Null when the SECURID attribute is stored as some other type.
                tokenAttribute = attribute as AttributeToken;
            }

            return tokenAttribute;
        }

        /// <summary>
        /// Find the original account in the case of campus plans in an UniqueNetworkId
        /// </summary>
        /// <param name="uniqueNetworkId">UniqueNetworkId with campus plans</param>
        /// <returns>account info of the given UniqueNetworkId</returns>
        public static AccountInfo GetAccountInfo(UniqueNetworkId uniqueNetworkId)
        {
            var accountName = string.Empty;
            var isDefaultAccount = true;

            accountName = CampusConfigHelper.GetCampusNetworkAccount(uniqueNetworkId, ref isDefaultAccount);

            var account = new AccountInfo();
            var accountManager = MultiAccountMgr.Instance;

            // The result of GetAccount is ignored, so an account that was not found comes back as
            // the empty AccountInfo created above, not null.
            accountManager.GetAccount(accountName, ref account);

            return account;
        }

        /// <summary>
        /// Save the new token Pin for the given  Unique Network Id
        /// </summary>
        /// <param name="uniqueNetworkId">Unique Network Id</param>
        /// <param name="softTokenPin">new Token Pin to be saved</param>
        public static void SaveTokenPin(UniqueNetworkId uniqueNetworkId, string softTokenPin)
        {
            try
            {
                var account = GetAccountInfo(uniqueNetworkId);

                // GetAccountInfo always returns an object, so this branch never runs for a missing
                // account.
                if (null == account)
                {
                    _log.Info("account name not found!!!");
                    return;
                }

                //save the new pin value to the account object
                foreach (KeyValuePair<ENUMACCOUNTATTRIBUTE, IAccountAttribute> item in account.m_AccountAttributes)
                {
                    switch (item.Key)
                    {
                        case ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE:
                            // Both the SECURID attribute and the TOKENPIN attribute receive the
                            // same PIN.
                            var tokenAttribute = item.Value as AttributeToken;
                            // A value of another type gives null here and throws; the catch below
                            // logs it and the account is not updated.
                            tokenAttribute.Value = softTokenPin;
                            break;

                        case ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN:
                            var tokenPinAttribute = item.Value as AttributeTokenPin;
                            tokenPinAttribute.Value = softTokenPin;
                            break;

                        default:
                            // For resolving FxCop warnings, no operation defined
                            break;
                    }
                }

                //save the account infomation to MultiAccount Manager

                var accountManager = MultiAccountMgr.Instance;
                // Changes to the attributes are only persisted by this call.
                var updated = accountManager.UpdateAccount(account);

                _log.Info("Account updated ? : {0}", updated);
            }
            catch (Exception e)
            {
                // Errors, including a failed cast, are logged at info level and not rethrown.
                _log.Info(e);
            }

        }

    }
}
