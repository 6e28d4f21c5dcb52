/*
 * Holds one account's settings as a data contract object. It groups per-field credential
 * attributes, such as username, domain, password, PIN and token, and each of these derives from
 * CAttributeBase. A new instance already has most attribute objects created, so callers can set
 * their members without null checks, and the object prints as its Name.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CAccountData
    {
        /// <summary>
        /// Creates ten attribute objects up front. SavePassword, SavePin and SaveToken are not
        /// created here and stay null until assigned, so code that reads them must allow for null.
        /// </summary>
        public CAccountData()
        {
            Username = new CUsernameData();
            Domain = new CDomainData();
            Prefix = new CPrefixData();
            Password = new CPasswordData();
            Pin = new CPinData();
            Token = new CTokenData();
            AuthFormat = new CAuthFormatData();
            Passcode = new CPasscodeData();
            TokenPin = new CTokenPinData();
            SaveTokenPin = new CSaveTokenPinData();
        }
        
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public bool AutoAssignedCredentials { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DisplayText { get; set; }

        [DataMember]
        public CUsernameData Username { get; set; }

        [DataMember]
        public CDomainData Domain { get; set; }

        [DataMember]
        public CPrefixData Prefix { get; set; }

        [DataMember]
        public CAuthFormatData AuthFormat { get; set; }

        [DataMember]
        public CPasswordData Password { get; set; }

        [DataMember]
        public CSavePasswordData SavePassword { get; set; }

        [DataMember]
        public CPinData Pin { get; set; }

        [DataMember]
        public CSavePinData SavePin { get; set; }

        [DataMember]
        public CTokenPinData TokenPin { get; set; }

        [DataMember]
        public CSaveTokenPinData SaveTokenPin { get; set; }

        [DataMember]
        public CPasscodeData Passcode { get; set; }

        [DataMember]
        public CTokenData Token { get; set; }

        [DataMember]
        public CSaveTokenData SaveToken { get; set; }

        /// <summary>
        /// Returns Name as is, so an account with no Name prints as null, for example in a list
        /// bound to these objects.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
