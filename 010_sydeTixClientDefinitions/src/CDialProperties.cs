/*
 * Holds dialing-location settings as a data contract, ranging from area code and TAPI code to
 * access and call waiting strings and two switches.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CDialProperties
    {
        /// <summary>
        /// The area code exists twice, as this Int32 and as the string strAreaCode. The two are set
        /// separately, and nothing here converts one into the other.
        /// </summary>
        [DataMember]
        public Int32 AreaCode { get; set; }
        [DataMember]
        public Int32 DialTonePulse { get; set; }
        [DataMember]
        public Int32 AreaCodeRule { get; set; }
        [DataMember]
        public Int32 TapiCode { get; set; }
        [DataMember]
        public String Country { get; set; }
        [DataMember]
        public String Access { get; set; }
        [DataMember]
        public String strAreaCode { get; set; }
        [DataMember]
        public String CallWaiting { get; set; }
        [DataMember]
        public Boolean SameLocation { get; set; }
        [DataMember]
        public Boolean DisableCallWaiting { get; set; }
    }
}
