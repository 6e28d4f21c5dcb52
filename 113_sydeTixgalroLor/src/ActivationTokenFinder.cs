/*
 * Looks up an activation token by asking a fixed list of sources in turn and stopping at the first
 * one that yields a non-empty string. Two private finders share one small interface. One reads a
 * string value from the logged-on user's hive under HKEY_USERS, and the other asks a cookie reader
 * for a named cookie. The outer class creates one log and hands it to every finder. Finders are
 * built fresh on each GetActivationToken call and hold no state besides that log.
 */
using sydeTix.Logger;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace sydeTix.galroLor
{
    /// <summary>
    /// This class is responsible for then finding the activation token
    /// </summary>
    public class ActivationTokenFinder
    {
        private readonly IAppLog _log;

        #region IFindActivationToken

        /// <summary>
        /// Implementers of this interface are responsible for locating an activation
        /// token from different source/sinks.
        /// </summary>
        private interface IFindActivationToken
        {
            /// <summary>
            /// Returns true only when a non-empty token was found, and the out value is assigned on
            /// every path, failure included.
            /// </summary>
            bool GetToken(out string token);
        }

        #endregion

        #region RegistryTokenFinder

        /// <summary>
        /// This class is responsible for locating the activation token from the
        /// registry
        /// </summary>
        private class RegistryTokenFinder : IFindActivationToken
        {
            private readonly IAppLog _log;

            internal RegistryTokenFinder(IAppLog log)
            {
                _log = log;
            }

            #region IFindActivationToken

            bool IFindActivationToken.GetToken(out string activationToken)
            {
                _log.Info("Searching registry...");

                bool result = false;
                activationToken = string.Empty;

                // The per-user hive is reached by SID under HKEY_USERS rather than through the
                // current-user root, so with no SID there is no key name to build and the search
                // ends at once.
                string sid = CurrentUserUtils.GetLoggedOnUserSID();
                if (string.IsNullOrEmpty(sid))
                {
                    _log.Info("Could not get current user sid");
                    return false;
                }

                string keyName = string.Format("{0}\\Software\\OMActivationData\\Token", sid);

                RegistryKey registryKey = null;
                try
                {
                    // The key is opened read-only, so a missing key gives null and the token stays
                    // empty. A value that is not a string also comes back null through the as
                    // cast, and the IsNullOrEmpty test below covers that case too.
                    registryKey = Registry.Users.OpenSubKey(keyName, false);

                    if (registryKey != null)
                    {
                        activationToken = registryKey.GetValue("Token", string.Empty) as string;
                    }
                }
                catch (Exception ex)
                {
                    // Any registry error, such as denied access, is logged and treated as not
                    // found rather than passed to the caller.
                    _log.Info(ex);
                }
                finally
                {
                    // Closing in finally releases the key handle even when reading the value
                    // throws.
                    if (registryKey != null)
                        registryKey.Close();
                }

                result = !string.IsNullOrEmpty(activationToken);

                if (result)
                {
                    _log.Info("Token found in OMActivation registry...");
                }
                else
                {
                    _log.Info("Token not found in OMActivation registry...");
                }

                return result;
            }

            #endregion
        }

        #endregion

        #region CookieTokenFinder

        /// <summary>
        /// This class is responsible for locating the activation token using the
        /// internet explorer cookies
        /// </summary>
        private class CookieTokenFinder : IFindActivationToken
        {
            private readonly IAppLog _log;

            internal CookieTokenFinder(IAppLog log)
            {
                _log = log;
            }

            #region IFindActivationToken

            bool IFindActivationToken.GetToken(out string activationToken)
            {
                _log.Info("Searching cookies...");

                // Success is judged only by the returned cookie string being non-empty.
                activationToken = new CookieReaderProxy(_log).GetCookie("http://sydetix.example", "ACAToken");
                return !string.IsNullOrEmpty(activationToken);
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// constructor.
        /// </summary>
        public ActivationTokenFinder()
        {
            // The prefix marks messages from both finders as well, since they all log through this
            // one instance.
            _log = new AppLog("ActivationTokenFinder: ", true);
        }

        /// <summary>
        /// Gets the activation token.
        /// </summary>
        /// <returns></returns>
        public string GetActivationToken()
        {
            // Order is important
            var finders = new List<IFindActivationToken>
                              {
                                  // #1 use the user's registry
                                  new RegistryTokenFinder(_log),
                                  // #2 use the cookies
                                  new CookieTokenFinder(_log),
                              };

            // Any stops at the first finder that returns true, so a registry token wins and the
            // cookie source is never read. Each finder overwrites activationToken through its out
            // argument, so when both fail the result is whatever the cookie finder left there, not
            // a freshly reset empty string.
            string activationToken = string.Empty;
            finders.Any(o => o.GetToken(out activationToken));

            return activationToken;
        }
    }
}
