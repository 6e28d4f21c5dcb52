/*
 * Describes one region within a country for dial-up location lists: the owning country code, the
 * region code, its name and abbreviation, and a MediaAccType number.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CDialRegion
    {
        [DataMember]
        public String CountryCode { get; set; }
        [DataMember]
        public String Code { get; set; }
        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public String Abbr { get; set; }
        [DataMember]
        public Int32 MediaAccType { get; set; }
    }
}
