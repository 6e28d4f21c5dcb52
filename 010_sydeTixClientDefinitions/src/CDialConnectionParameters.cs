/*
 * Gathers the values one dial-up connection attempt needs into a single data contract. These are
 * media and POP type codes, an attempt count, modem and ISDN speeds, a TAPI code, feature
 * switches, credentials, dialing location and number parts, a script file, a DNS address and a
 * session id. All members are independent auto-properties with no constructor, so numbers start at
 * zero, flags at false and strings at null until a caller fills them.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CDialConnectionParameters
    {
        [DataMember]
        public Int32 MediaAccType { get; set; }
        [DataMember]
        public Int32 DialAttempts { get; set; }
        [DataMember]
        public Int32 ModemSpeed { get; set; }
        [DataMember]
        public Int32 ISDNSpeed { get; set; }
        [DataMember]
        public Int32 ISDN { get; set; }
        [DataMember]
        public Int32 TapiCode { get; set; }
        [DataMember]
        public Int32 AllCity { get; set; }
        [DataMember]
        public Int32 FilMediaType { get; set; }
        [DataMember]
        public Int32 PopType { get; set; }
        [DataMember]
        public Boolean sydeTixPop { get; set; }
        [DataMember]
        public Boolean StaticDns { get; set; }
        [DataMember]
        public Boolean iSEELEnabled { get; set; }
        [DataMember]
        public String UserName { get; set; }
        [DataMember]
        public String Password { get; set; }
        [DataMember]
        public String Domain { get; set; }
        [DataMember]
        public String PopID { get; set; }
        [DataMember]
        public String Prefix { get; set; }
        [DataMember]
        public String Suffix { get; set; }
        [DataMember]
        public String CountryCode { get; set; }
        [DataMember]
        public String RegionCode { get; set; }
        [DataMember]
        public String City { get; set; }
        [DataMember]
        public String AreaCode { get; set; }
        [DataMember]
        public String PhoneNumber { get; set; }
        /// <summary>
        /// Kept as its own member beside Prefix, AreaCode, PhoneNumber and Suffix. This class does
        /// not build it from those parts, so whoever fills the object must set it.
        /// </summary>
        [DataMember]
        public String FullPhoneNumber { get; set; }
        [DataMember]
        public String ScriptFile { get; set; }
        [DataMember]
        public String DnsIP { get; set; }
        [DataMember]
        public String SessionID { get; set; }
    }
}
