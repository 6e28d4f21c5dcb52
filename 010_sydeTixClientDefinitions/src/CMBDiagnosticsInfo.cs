/*
 * Collects mobile broadband device diagnostics as a data contract: model, manufacturer, serial
 * number, signal and service details, roaming status, network and cell identifiers and a preferred
 * network list, all as strings. Each string has a companion EnumMBField property with the same
 * name plus an Enum prefix, such as Model with EnumModel and PSC with EnumPsc.
 */
using sydeTix.Constants;
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [DataContract(Namespace= ClientDefinitionsConst.ClientDefinitionsNamespace)]
    [Serializable]
    public class CMBDiagnosticsInfo
    {
        /// <summary>
        /// Every value is a string, including the codes that look numeric, and no parsing happens
        /// here.
        /// </summary>
        [DataMember]
        public String Model { get; set; }
        [DataMember]
        public String Manufacturer { get; set; }
        [DataMember]
        public String HardwareSerialNumber { get; set; }
        [DataMember]
        public String SignalQuality { get; set; }
        [DataMember]
        public String ServiceType { get; set; }
        [DataMember]
        public String NetworkSelectionMode { get; set; }
        [DataMember]
        public String RoamingStatus { get; set; }
        [DataMember]
        public String CountryCode { get; set; }
        [DataMember]
        public String NetworkCode { get; set; }
        [DataMember]
        public String CellID { get; set; }
        [DataMember]
        public String PSC { get; set; }
        [DataMember]
        public String LocationAreaCode { get; set; }
        [DataMember]
        public String PreferredPLMNList { get; set; }
        /// <summary>
        /// The pairing with the string members is by name only. The class does not link them, so
        /// setting a value leaves its EnumMBField at its default until a caller assigns it.
        /// </summary>
        [DataMember]
        public EnumMBField EnumModel { get; set; }
        [DataMember]
        public EnumMBField EnumManufacturer { get; set; }
        [DataMember]
        public EnumMBField EnumHardwareSerialNumber { get; set; }
        [DataMember]
        public EnumMBField EnumSignalQuality { get; set; }
        [DataMember]
        public EnumMBField EnumServiceType { get; set; }
        [DataMember]
        public EnumMBField EnumNetworkSelectionMode { get; set; }
        [DataMember]
        public EnumMBField EnumRoamingStatus { get; set; }
        [DataMember]
        public EnumMBField EnumCountryCode { get; set; }
        [DataMember]
        public EnumMBField EnumNetworkCode { get; set; }
        [DataMember]
        public EnumMBField EnumCellID { get; set; }
        [DataMember]
        public EnumMBField EnumPsc { get; set; }
        [DataMember]
        public EnumMBField EnumLocationAreaCode { get; set; }
        [DataMember]
        public EnumMBField EnumPreferredPLMNList { get; set; }
    }
}
