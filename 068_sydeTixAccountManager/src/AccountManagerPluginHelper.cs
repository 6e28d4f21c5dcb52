namespace sydeTix.AccountManager
{
    using System;
    using System.Collections.Generic;
    using sydeTix.galroLor;

    public partial class AccountManagerPluginHelper
    {
        /// <summary>
        /// Reads the /t: (account), /u: (user name), /d: (domain) and /p: (password) options; an
        /// option that is not given leaves its field null. False when the text cannot be parsed or
        /// names no account.
        /// </summary>
        public static bool ParseParameters(string parameter, ref UserCredentials userCred)
        {
            var args = new List<string>();
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                CommandLineParser.ParseToDictionary(parameter ?? string.Empty, ref args, ref options, false);
            }
            catch (ArgumentException)
            {
                return false;
            }

            string value;
            userCred.AccountType = options.TryGetValue("t", out value) ? value : null;
            userCred.UserName = options.TryGetValue("u", out value) ? value : null;
            userCred.DomainName = options.TryGetValue("d", out value) ? value : null;
            userCred.Password = options.TryGetValue("p", out value) ? value : null;
            return !string.IsNullOrEmpty(userCred.AccountType);
        }
    }
}
