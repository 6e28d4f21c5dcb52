/*
 * Describes one dial-in POP: its id and phone number, the area code, city, country and region
 * codes that place it in location lists, and a MediaAccType number.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CDialPop
    {
        [DataMember]
        public String AreaCode { get; set; }
        [DataMember]
        public String City { get; set; }
        [DataMember]
        public String CountryCode { get; set; }
        [DataMember]
        public Int32 MediaAccType { get; set; }
        [DataMember]
        public String PhoneNumber { get; set; }
        [DataMember]
        public String PopID { get; set; }
        [DataMember]
        public String RegionCode { get; set; }
    }
}
