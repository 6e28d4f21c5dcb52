/*
 * Describes one country entry for dial-up location lists: its name and code, a TAPI code, a sort
 * value, an in-use flag and a MediaAccType number.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CDialCountry
    {
        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public String Code { get; set; }
        [DataMember]
        public Int32 TapiCode { get; set; }
        [DataMember]
        public Int32 AllCitySort { get; set; }
        [DataMember]
        public Boolean InUse { get; set; }
        [DataMember]
        public Int32 MediaAccType { get; set; }
    }
}
