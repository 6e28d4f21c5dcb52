/*
 * Describes one city entry for dial-up location lists: its name, the country and region codes it
 * belongs to, a region abbreviation and a MediaAccType number, all as settable data members.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CDialCity
    {
        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public String CountryCode { get; set; }
        [DataMember]
        public String RegionCode { get; set; }
        [DataMember]
        public String RegionAbbr { get; set; }
        [DataMember]
        public Int32 MediaAccType { get; set; }
    }
}
