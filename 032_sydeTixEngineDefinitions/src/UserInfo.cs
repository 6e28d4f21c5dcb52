/*
 * Serializable user credentials: user name, domain, password and account name as plain strings,
 * plus a KeyInfo holding a key string and its index.
 */
using System;

namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public class UserInfo
    {
        protected String userName;
        protected String domainName;
        protected String password;
        protected String acctName;
        /// <summary>
        /// A KeyInfo is created with each UserInfo, and the property returns this same instance, so
        /// edits through it stay on the UserInfo. The setter can replace it, including with null.
        /// </summary>
        protected KeyInfo keyInfo = new KeyInfo();

        public String UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public String DomainName
        {
            get { return domainName; }
            set { domainName = value; }
        }

        public String Password
        {
            get { return password; }
            set { password = value; }
        }

        public String AccountName
        {
            get { return acctName; }
            set { acctName = value; }
        }

        public KeyInfo KeyInfo
        {
            get
            {
                return this.keyInfo;
            }
            set
            {
                this.keyInfo = value;
            }
        }
    }

    [Serializable]
    public class KeyInfo
    {
        protected string key;
        /// <summary>
        /// KeyIndex starts at 1, not 0; nothing here limits its range. Key starts null.
        /// </summary>
        protected int keyIndex = 1;
        
#region Properties
        public string Key
        {
            get
            {
                return this.key;
            }
            set
            {
                this.key = value;
            }
        }

        public int KeyIndex
        {
            get
            {
                return this.keyIndex;

            }
            set
            {
                this.keyIndex = value;
            }
        }
#endregion
    }

    
}
