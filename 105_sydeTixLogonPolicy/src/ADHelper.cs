using System;
using System.Collections;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Text;

using sydeTix.Logger;

namespace sydeTix.LogonPolicy
{
    /// <summary>
    /// ADHelper class
    /// </summary>
    class ADHelper : IADHelper
    {        
        /// <summary>
        /// All members resolve the domain afresh through CurrentDomainName; the user entry is
        /// cached only after IsUserExists succeeds.
        /// </summary>
        private IAppLog _log;
        /// <summary>
        /// Set only by IsUserExists; UserScriptName, IsPasswordExpires, UserLastPasswordChange and
        /// GetUserOU return their fallback values until then.
        /// </summary>
        private DirectoryEntry _userDirectryEntry;

        /// <summary>
        /// Initializes a new instance of the <see cref="ADHelper"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        public ADHelper(IAppLog log)
        {
            _log = log;
            _log.Verbose("ADHelper Created");
        }

        /// <summary>
        /// Gets a value indicating whether the domain controller is reachable.
        /// </summary>
        /// <value><c>true</c> if the current domain can be resolved; otherwise, <c>false</c>.</value>
        public bool IsDomainAvailable
        {
            get
            {
                try
                {
                    // Only the success of the lookup matters here; the returned Domain is
                    // discarded.
                    Domain.GetCurrentDomain();
                }
                catch (ActiveDirectoryObjectNotFoundException dex)
                {
                    _log.Error("Domain controller not available for logged in user: {0}", dex.Message);
                    // Any failure to resolve the current domain is reported as unavailable rather
                    // than thrown.
                    return false;
                }
                catch (Exception ex)
                {
                    _log.Error("Domain controller may not be available for logged in user: {0}", ex.Message);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets the name of the current domain.
        /// </summary>
        /// <value>The name of the current domain.</value>
        public string CurrentDomainName
        {
            get
            {                
                try
                {
                    Domain dom = Domain.GetCurrentDomain();
                    return dom.ToString();
                }
                catch (ActiveDirectoryObjectNotFoundException dex)
                {
                    _log.Error("Domain controller not available for logged in user: {0}", dex.Message);
                    // Empty string, not null, is the failure value; callers test it with
                    // string.IsNullOrEmpty.
                    return string.Empty;                    
                }
                catch(Exception ex)
                {
                    _log.Error("Domain controller may not be available for logged in user: {0}", ex.Message);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// IsUserExists: is user exits. 
        /// </summary>
        /// <value><c>true</c> if this instance is user exists; otherwise, <c>false</c>.</value>
        public bool IsUserExists
        {
            get
            {
                bool flag = false;
                string username = string.Empty;
                try
                {
                    // The account name of the process owner is used, so the lookup always concerns
                    // whoever runs this process.
                    username = System.Environment.UserName;
                    _log.Verbose("username={0}", username);
                    DirectoryEntry entry = GetDirectoryEntryObject(username);
                    if (entry != null)
                    {                        
                        string value = Convert.ToString(entry.Properties["sAMAccountName"].Value);
                        _log.Verbose("sAMAccountName=" + value);                        
                        // The comparison ignores case because sAMAccountName matching in the
                        // directory is case-insensitive, while the two strings may differ in case.
                        if (!string.IsNullOrEmpty(value) && (username.ToUpper().Equals(value.ToUpper())))
                        {  
                            // Caching happens only on a confirmed match, so a failed check leaves
                            // any earlier entry in place.
                            _userDirectryEntry = entry;
                            flag = true;
                        }
                    }
                    else
                    {
                        _log.Info("DirectoryEntry is null");
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Exception in IsUserExists: {0}", ex.Message);
                }
                // Always logs and returns false on any exception, so callers cannot tell a missing
                // user from a directory error.
                _log.Info("IsUserExists={0} for user={1}", flag.ToString(), username);
                return flag;
            }
        }

        /// <summary>
        /// gets script path which is configured in AD
        /// </summary>
        /// <value>The user script path.</value>
        public string UserScriptName
        {
            get
            {
                string value = string.Empty;
                // Empty string is returned both when no user is cached and when the account has no
                // scriptPath.
                if ((_userDirectryEntry != null) && (_userDirectryEntry.Properties["scriptPath"].Value != null))
                {
                    value = _userDirectryEntry.Properties["scriptPath"].Value.ToString();
                }
                return value;
            }
        }

        /// <summary>
        /// Enumerates the policy links.
        /// </summary>
        /// <returns></returns>
        public ArrayList EnumeratePolicyLinks()
        {
            ArrayList gpLinkList = new ArrayList();
            string filter = string.Empty;

            // The OU list comes from the cached user's path; without IsUserExists having succeeded
            // it is empty and only the domain-level search runs.
            ArrayList ouList = GetUserOU();
            if ((ouList != null) && (ouList.Count == 0))
            {
                _log.Info("No OU for the logged in user.");
            }
            // OUs are searched in the order they appear in the user's distinguished name, nearest
            // OU first, so results run from the innermost OU outwards.
            foreach (string ou in ouList)
            {
                //prepare a filter as the user may be in OU1, OU2, OU3
                //will have a chance to have policies linked to all OUs
                filter = "(distinguishedName=" + EscapeFilterValue(ou) + ")";
                _log.Info("Enumerating policy for OU: {0}", ou);
                EnumeratePolicies(filter, ref gpLinkList, false);
                _log.Info("Completed enumerating policy for OU : {0}", ou);
            }
            _log.Info("Enumerating Domain level policy");
            //Domain level policy: domain level policy will get applied after OU policies 
            //Give another set so that one does not get replaced by other
            filter = "(!(OU=*))";
            // The domain entry is appended last so it follows every OU entry in the returned list.
            EnumeratePolicies(filter, ref gpLinkList, true);
            return gpLinkList;
        }

        /// <summary>
        /// Gets if the userAccountControl flag is set or not.
        /// return true(1) if the flag is set
        /// </summary>
        /// <value>
        /// 1 - Password Never Expire option set, 0 - Set User must change password at next logon
        /// </value> 
        public long IsPasswordExpires
        {
            get
            {
                // -1 means the value could not be read (no cached user or an exception); 1 and 0
                // are the only other results.
                long flag = -1;                
                try
                {
                    if (_userDirectryEntry != null)
                    {
                        int val = Convert.ToInt32(_userDirectryEntry.Properties["userAccountControl"].Value);
                        // Masking keeps only the DONT_EXPIRE_PASSWD bit, so any other
                        // userAccountControl bits do not affect the result.
                        int iFlagExists = val & Consts.UF_DONT_EXPIRE_PASSWD;
                        
                        _log.Verbose("iFlagExists = {0}", iFlagExists);
                        if (iFlagExists > 0)
                        {
                            //Flag set. Will never expire.
                            flag = 1;
                        }
                        else
                        {
                            //Flag not set. Will expire
                            flag = 0;
                        }
                    }
                    else
                    {
                        _log.Info("DirectoryEntry for the user is null");
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Exception in IsPasswordExpires: {0}", ex.Message);
                }
                return flag;
            }
        }

        /// <summary>
        /// Gets last password change time
        /// </summary>
        /// <value>The user last password change.</value>
        public long UserLastPasswordChange
        {
            get
            {
                // -1 marks "no cached user"; a real pwdLastSet is a FILETIME count of
                // 100-nanosecond ticks.
                long value = -1;                
                if (_userDirectryEntry != null)
                {
                    // pwdLastSet arrives through ADSI as a COM LargeInteger, not a .NET long, so
                    // its two 32-bit halves must be recombined.
                    ActiveDs.LargeInteger pwdLastSet = _userDirectryEntry.Properties["pwdLastSet"].Value as ActiveDs.LargeInteger;
                    // High part shifted into the upper 32 bits plus the low part; e.g. HighPart 1,
                    // LowPart 5 gives 4294967301.
                    value = (((((Int64)pwdLastSet.HighPart) << 32)) + pwdLastSet.LowPart);
                }
                else
                {
                    _log.Error("Directory Entry for the user is null");
                }
                return value;
            }
        }

        /// <summary>
        /// Gets the domain password age.
        /// </summary>
        /// <value>The domain password age.</value>
        public long DomainPasswordAge
        {
            get
            {
                // -1 is returned when the domain object has no maxPwdAge; the raw value is a
                // negative tick interval, left as read.
                long passwordAge = -1;                                
                String strDomainName = CurrentDomainName;
                using (DirectoryEntry domainEntry = new DirectoryEntry("LDAP://" + strDomainName))
                {
                    DirectorySearcher searcher = new DirectorySearcher(domainEntry,
                    "(objectClass=*)", null, SearchScope.Base);
                    SearchResult result = searcher.FindOne();
                    if (result.Properties.Contains("maxPwdAge"))
                    {
                        // The raw value is returned unconverted; GetMaxPasswordAge shows its
                        // conversion to days.
                        passwordAge = ((long)result.Properties["maxPwdAge"][0]);
                    }
                }
                return passwordAge;
            }
        }

        /// <summary>
        /// Gets the display name and flags of a group policy object.
        /// </summary>
        /// <param name="gpoPath">The GPO path.</param>
        /// <param name="name">The display name.</param>
        /// <param name="flag">The flags.</param>
        public void GetGPOAttrib(string gpoPath, ref string name, ref string flag)
        {
            try
            {
                string gpFullPath = GetGPOFullPath(gpoPath);

                DirectoryEntry gpEntry = new DirectoryEntry(gpFullPath);
                if (gpEntry != null)
                {
                    // A missing displayName makes Value null and throws, which ends up in the
                    // catch with an empty name and flag "0".
                    name = gpEntry.Properties["displayName"].Value.ToString();
                    flag = gpEntry.Properties["flags"].Value.ToString();
                    if (string.IsNullOrEmpty(flag))
                    {
                        flag = "0";
                    }                    
                }
            }
            catch (Exception ex)
            {
                name = string.Empty;
                // The fallback "0" equals GpoEnabled, so a GPO whose attributes could not be read
                // still passes the flag filter in GetEnabledGPO.
                flag = "0";
                _log.Info(ex);
            }
        }

        /// <summary>
        /// Converts the relative path to full GPO path.
        /// </summary>
        /// <param name="policyPath">The policy path.</param>
        /// <returns></returns>
        private string GetGPOFullPath(string policyPath)
        {
            string fullPath = string.Empty;
            int index = policyPath.IndexOf("LDAP://");
            if (index >= 0)
            {
                string domainName = CurrentDomainName;
                fullPath = policyPath.Insert("LDAP://".Length, domainName + "/");
            }
            return fullPath;
        }

        /// <summary>
        /// Gets the maximum password age.
        /// </summary>
        /// <returns></returns>
        private int GetMaxPasswordAge()
        {
            int days = 0;
            try
            {
                string strDomainName = CurrentDomainName;
                TimeSpan passwordAge = TimeSpan.MinValue;
                using (DirectoryEntry domainEntry = new DirectoryEntry("LDAP://" + strDomainName))
                {
                    DirectorySearcher searcher = new DirectorySearcher(domainEntry,
                    "(objectClass=*)", null, SearchScope.Base);
                    SearchResult result = searcher.FindOne();
                    if (result.Properties.Contains("maxPwdAge"))
                    {
                        // maxPwdAge is stored as a negative interval in 100-nanosecond ticks,
                        // which TimeSpan.FromTicks reads directly.
                        passwordAge = TimeSpan.FromTicks(((long)result.Properties["maxPwdAge"][0]));
                        days = passwordAge.Days;
                    }
                    // The stored age is negative, so the sign is flipped to give a positive day
                    // count; e.g. -42 days becomes 42.
                    if (days < 0)
                        days = days * -1;                    
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception in GetMaxPasswordAge: {0}", ex.Message);
                return 0;
            }
            return days;
        }        

        /// <summary>
        /// Gets the directory entry object.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns></returns>
        private DirectoryEntry GetDirectoryEntryObject(string username)
        {
            DirectoryEntry entry = null;
            //Constract filter
            string filter = "(&(objectCategory=person)(Objectclass=User)(samaccountname=" + EscapeFilterValue(username) + "))";
            string domainName = CurrentDomainName;
            _log.Info("UserName={0},DomainName={1},filter={2}", username, domainName, filter);            
            try
            {
                DirectoryEntry domainEntry = new DirectoryEntry("LDAP://" + domainName);                
                DirectorySearcher searcher = new DirectorySearcher(domainEntry);
                searcher.Filter = filter;
                
                SearchResult result = searcher.FindOne();
                // FindOne returns null when nothing matches; the resulting exception is caught and
                // leaves entry null.
                entry = result.GetDirectoryEntry();                
            }
            catch (Exception ex)
            {
                _log.Error(ex.Message);
            }
            bool val = (entry == null ? false : true);
            _log.Info("DirectoryEntry for user={0}, found={1}", username, val);
            return entry;
        }

        /// <summary>
        /// Gets the last password change.
        /// </summary>
        /// <param name="entry">The entry object</param>
        /// <returns></returns>
        private DateTime GetLastPasswordChange(DirectoryEntry entry)
        {
            DateTime time = new DateTime();

            try
            {
                ActiveDs.LargeInteger lrgInt = entry.Properties["pwdLastSet"].Value as ActiveDs.LargeInteger;
                Int64 retVal = (((((Int64)lrgInt.HighPart) << 32)) + lrgInt.LowPart);
                time = DateTime.FromFileTime(retVal);
            }
            catch (Exception ex)
            {
                _log.Error("Exception in GetLastPasswordChange: {0}", ex.Message);
            }
            return time;
        }

        /// <summary>
        /// Get user OU.
        /// </summary>
        /// <returns></returns>
        private ArrayList GetUserOU()
        {
            ArrayList ous = new ArrayList();
            if (_userDirectryEntry != null)
            {
                // The search is rooted at the user's own entry, so it only re-reads that object to
                // obtain its AdsPath.
                DirectorySearcher searcher = new DirectorySearcher(_userDirectryEntry);
                string userName = Environment.UserName;
                string filter = "(&(Objectclass=User)(samaccountname=" + EscapeFilterValue(userName) + "))";
                searcher.Filter = filter;
                SearchResult result = searcher.FindOne();
                if (result != null)
                {
                    string adsPath = GetProperty(result, "AdsPath");
                    _log.Info("User Path: {0}", adsPath);
                    string[] parts = adsPath.Split(',');
                    for (int i = 0; i < parts.Length; i++)
                    {
                        // Only OU components are kept, each as the full distinguished name of
                        // that OU; the user's own CN component is dropped.
                        if (parts[i].StartsWith("OU", StringComparison.OrdinalIgnoreCase))
                        {
                            ous.Add(string.Join(",", parts, i, parts.Length - i));
                        }
                    }
                }
            }
            else
            {
                _log.Error("Directory Entry for the user is null");
            }
            return ous;
        }

        /// <summary>
        /// Escapes the special characters of a value used in an LDAP search filter.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static string EscapeFilterValue(string value)
        {
            // Null and empty values are returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder builder = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        // The backslash must be escaped as well, because it is the escape
                        // character of the filter syntax itself.
                        builder.Append(@"\5c");
                        break;
                    case '*':
                        builder.Append(@"\2a");
                        break;
                    case '(':
                        builder.Append(@"\28");
                        break;
                    case ')':
                        builder.Append(@"\29");
                        break;
                    case '\0':
                        builder.Append(@"\00");
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <param name="searchResult">The search result.</param>
        /// <param name="PropertyName">Name of the property.</param>
        /// <returns></returns>
        static string GetProperty(SearchResult searchResult, string PropertyName)
        {
            // Returns the first value only; multi-valued attributes are truncated to their first
            // entry.
            if (searchResult.Properties.Contains(PropertyName))
            {
                return searchResult.Properties[PropertyName][0].ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Prepares the filter.
        /// </summary>
        /// <param name="ouList">The ou list.</param>
        /// <returns></returns>
        private string PrepareFilter(ArrayList ouList)
        {
            string filter = string.Empty;
            if (ouList.Count > 0)
            {
                // Builds an OR of all OUs; e.g. ["OU=A","OU=B"] gives "(|(OU=A)(OU=B))". An empty
                // list gives an empty string.
                filter = "(|";
                foreach(string element in ouList)
                {
                    filter = filter + "(" + element + ")";                    
                }

                filter = filter + ")";
            }
            return filter;
        }

        /// <summary>
        /// Enumerates the policies.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="gpList">The gp list.</param>
        /// <param name="isDomain"></param>
        private void EnumeratePolicies(string filter, ref ArrayList gpList, bool isDomain)
        {
            string domainName = CurrentDomainName;
            DirectoryEntry domainEntry = new DirectoryEntry("LDAP://" + domainName);            
            DirectorySearcher searcher = new DirectorySearcher(domainEntry);
            // An empty filter skips the search entirely, so nothing is added to the list.
            if (!string.IsNullOrEmpty(filter))
            {
                searcher.Filter = filter;
                string gpLink = string.Empty;
                if (isDomain)
                {
                    // Subtree search (the default) applies for OUs; the distinguished-name filter
                    // returns only the user's own OU.
                    searcher.SearchScope = SearchScope.Base;
                }
                foreach (SearchResult searchResult in searcher.FindAll())
                {
                    gpLink = GetProperty(searchResult, "gpLink");
                    // Objects without a gpLink give an empty string and are skipped.
                    gpLink = gpLink.Trim();
                    if (!string.IsNullOrEmpty(gpLink))
                    {
                        //Got content within square brackets. 
                        //May be more than one if block inheritance is not set
                        //prepare array list of gplinks
                        string gpOptions = GetProperty(searchResult, "gpOptions");
                        gpOptions = gpOptions.Trim();
                        if (string.IsNullOrEmpty(gpOptions))
                        {
                            // A missing gpOptions is treated as 0, meaning inheritance is not
                            // blocked.
                            gpOptions = "0";
                        }
                        OUInfo info = new OUInfo();
                        info.GPLink = gpLink;
                        //1 - block inheritance
                        //0 - block inheritance is not configured
                        info.GPOption = Convert.ToInt32(gpOptions);
                        if (info.GPOption == 1)
                        {
                            _log.Info("Blocked inheritance : {0}", filter);
                        }
                        // One entry is added per object that carries a link, in search order; list
                        // order decides where blocked inheritance takes effect in
                        // DefaultPolicyScript.
                        gpList.Add(info);
                    }
                }//end of foreach
            }
        }
    }
}
