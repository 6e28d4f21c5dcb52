/*
 * Holds dial-up account details as a data contract: user name, domain, password, authentication
 * format, the UsidReqd flag, account name and customer prefix. All are plain settable values with
 * no defaults beyond null and false.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CDialAccountInfo
    {
        [DataMember]
        public String Username { get; set; }
        [DataMember]
        public String Domain { get; set; }
        [DataMember]
        public String Password { get; set; }
        [DataMember]
        public String AuthFormat { get; set; }
        [DataMember]
        public Boolean UsidReqd { get; set; }
        [DataMember]
        public String AccountName { get; set; }
        [DataMember]
        public String CustomerPrefix { get; set; }
    }
}
