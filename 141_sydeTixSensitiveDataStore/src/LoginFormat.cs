/*
 * Builds the network login name for an AuthenticationInfo by expanding a template of percent
 * tokens for routing prefix, customer prefix, username, domain and suffix. GetLoginFormat picks
 * the template: the network's format first, then the profile's own format, then "%a%u@%d". It
 * makes the template start with the routing token and end with the suffix token, fills the token
 * dictionary, and replaces each token present. With iSEEL on, it also has iSEELManager
 * SPAP-encrypt the credentials and splices the encrypted username in after the routing prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;

namespace sydeTix.SensitiveDataStore
{
    public class LoginFormat
    {
        #region Constants

        private const string UserNameIdentifier = "%u";
        private const string DomainIdentifier = "%d";
        private const string NetworkRoutingIdentifier = "%p";
        private const string CustomerPrefixIdentifier = "%a";
        private const string NetworkSuffixIdentifier = "%s";

        private const string SLASH = "/";
        #endregion
        private const string DEFAULT_NAI_FORMAT = "%a%u@%d";
        IAppLog _log = new AppLog("", true);
        /// <summary>
        /// The constructor seeds all five keys, so the indexer writes below only overwrite them,
        /// and each successful call sets every value again before replacing.
        /// </summary>
        private Dictionary<string, string> IdentifierValues = 
                                            new Dictionary<string, string>();

        public LoginFormat()
        {
            IdentifierValues.Add(UserNameIdentifier, string.Empty);
            IdentifierValues.Add(DomainIdentifier, string.Empty);
            IdentifierValues.Add(NetworkRoutingIdentifier, string.Empty);
            IdentifierValues.Add(CustomerPrefixIdentifier, string.Empty);
            IdentifierValues.Add(NetworkSuffixIdentifier, string.Empty);
        } 

        // Get the formatted username and password from the latest selected workspace name
        // networkPrefix is optional. User input dialog will not have network prefix given
        public bool GetLoginFormat(string networkPrefix, string networkSuffix, 
                                    bool iSEELEnabled, bool UseUsidInAuthString, string networkAuthFormat, ref AuthenticationInfo authInfo)
        {               
            // A null authInfo is not rejected here; it passes through template selection and is
            // rejected further down.
            if (authInfo != null && String.IsNullOrEmpty(authInfo.Password))
            {
                _log.Error("Empty/null password value encountered");
                return false;
            }
            bool rc = true;
            string usid = String.Empty;            
              
            string AlwaysUseSydeTixISEEL = "Yes";                        
            
            string dfltNAIFormat = DEFAULT_NAI_FORMAT;    
            // Network can have its own authFormat. use if given
            if (!string.IsNullOrEmpty(networkAuthFormat))
            {
                dfltNAIFormat = networkAuthFormat;
            }
            // Network doesn't have an auth format. Use authInfo's authFormat
            else if (authInfo != null &&  (!string.IsNullOrEmpty(authInfo.AuthFormat)))
            {
                dfltNAIFormat = authInfo.AuthFormat;
            }

            if (authInfo != null && !authInfo.ContainsDomain) // if domain is not present in the profile, remove the identifier
            {
                // Only the "@%d" pair is removed, so a domain token placed elsewhere stays and
                // expands to the domain value, which may be empty.
                dfltNAIFormat = dfltNAIFormat.Replace("@" + DomainIdentifier, "");
            }

            if (!dfltNAIFormat.Contains(NetworkRoutingIdentifier)) // add default routing identifier if no identifier available
            {
                dfltNAIFormat = NetworkRoutingIdentifier + dfltNAIFormat;
            }
            if (!dfltNAIFormat.Contains(NetworkSuffixIdentifier))
            {
                dfltNAIFormat = dfltNAIFormat + NetworkSuffixIdentifier;
            }
            networkPrefix = networkPrefix ?? string.Empty;
            IdentifierValues[NetworkRoutingIdentifier] = networkPrefix;

            if (authInfo == null)
            {
                _log.Error("Null authentication info encountered");
                return false;
            }
            string customerPrefix = authInfo.Prefix ?? string.Empty;
            IdentifierValues[CustomerPrefixIdentifier] = customerPrefix;            
           

            // An empty username is accepted when the template has no username token, and is then
            // filled as an empty string.
            if (dfltNAIFormat.Contains(UserNameIdentifier) && authInfo != null && String.IsNullOrEmpty(authInfo.Username))
            {
                _log.Error("Empty/null username value encountered");
                return false;
            }
            IdentifierValues[UserNameIdentifier] = ((authInfo != null) && !string.IsNullOrEmpty(authInfo.Username)) ? authInfo.Username : string.Empty;
            IdentifierValues[DomainIdentifier] = ((authInfo != null) && !string.IsNullOrEmpty(authInfo.Domain)) ? authInfo.Domain : string.Empty;

            networkSuffix = networkSuffix ?? string.Empty;
            IdentifierValues[NetworkSuffixIdentifier] = networkSuffix;

            // The local is "Yes", so enabling iSEEL always runs SPAP encryption with new points.
            // The returned username, which iSEELManager ends with a slash, is the USID appended to
            // the routing prefix.
            if (iSEELEnabled)
            {
                if (AlwaysUseSydeTixISEEL != null
                    && string.Equals(AlwaysUseSydeTixISEEL, "Yes", StringComparison.CurrentCultureIgnoreCase))
                {
                    string finalUsername = string.Empty;
                    string finalPassword = string.Empty;
                    rc = iSEELManager.Instance.SPAPEncrypt(authInfo.Username, authInfo.Password,
                            
                            ref finalUsername, ref finalPassword, true);

                    if (rc)
                    {
                        authInfo.FormattedPassword = finalPassword;
                        usid = finalUsername;
                    }
                    else
                    {
                        _log.Error("SPAP encryption failure");
                        return false;
                    }
                }
            }
            else
            {                
                // Without iSEEL the password passes through unchanged; the session id plus a slash
                // goes after the routing prefix only when UseUsidInAuthString is set.
                if (UseUsidInAuthString)
                {
                    // send ISEEL USID bit as false
                    usid = USID.Instance.GetUniqueSessionId(iSEELEnabled) + SLASH;
                    authInfo.FormattedPassword = authInfo.Password;
                }
                else
                {
                    authInfo.FormattedPassword = authInfo.Password;
                }
            }

            // set routing prefix with usid
            string networkPrefixWithUSID = IdentifierValues[NetworkRoutingIdentifier] + usid;            
            IdentifierValues[NetworkRoutingIdentifier] = networkPrefixWithUSID;

            // Now replace all identifiers
            foreach (string identifier in IdentifierValues.Keys)
            {
                // Replacement follows dictionary key enumeration, so a value that itself contains
                // a token string, such as a username with "%d" in it, may be expanded again by a
                // later token.
                if (dfltNAIFormat.Contains(identifier))
                {
                    string value = IdentifierValues[identifier];
                    dfltNAIFormat = dfltNAIFormat.Replace(identifier, value);
                }
            }
            // Every false return happens before either formatted field is written, so both are set
            // only when the call returns true.
            authInfo.FormattedUsername = dfltNAIFormat;

            return rc;

        }
    }
}
