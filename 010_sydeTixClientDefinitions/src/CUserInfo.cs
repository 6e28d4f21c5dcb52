/*
 * Carries a user's name, domain, password, account name and a key with its index; construction
 * attaches a CKeyInfo whose KeyIndex starts at 1.
 */
using System;
using System.Runtime.Serialization;
using sydeTix.Constants;
using sydeTix.BasicStructs;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CUserInfo
    {
        public CUserInfo()
        {
            // Gives each new user a non-null KeyInfo, so callers can set Key without a null check;
            // DataContractSerializer skips this constructor and takes the value from the stream.
            this.KeyInfo = new CKeyInfo();
        }

        [DataMember]
        public string UserName
        {
            get;
            set;
        }

        [DataMember]
        public string DomainName
        {
            get;
            set;
        }

        [DataMember]
        public string Password
        {
            get;
            set;
        }

        [DataMember]
        public string AccountName
        {
            get;
            set;
        }

        [DataMember]
        public CKeyInfo KeyInfo
        {
            get;
            set;
        }
    }

    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CKeyInfo
    {
        public CKeyInfo()
        {
            // KeyIndex starts at 1, not 0, while Key stays null until set.
            this.KeyIndex = 1;
        }

        [DataMember]
        public string Key
        {
            get;
            set;
        }

        [DataMember]
        public int KeyIndex
        {
            get;
            set;
        }
    }
}
