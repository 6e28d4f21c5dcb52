/*
 * Describes network adapters for exchange over a data contract: a common base holds name, media
 * type, active and allowed flags, friendly name and id, and subclasses add details per adapter
 * kind, such as MAC address, radio state, modem identity and versions. The KnownType attributes on
 * the base let the serializer carry any of the five subclasses where a CDeviceInfo is declared, so
 * a new subclass must join that list to round-trip.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    [KnownType(typeof(CDialupDeviceInfo))]
    [KnownType(typeof(CDSLDeviceInfo))]
    [KnownType(typeof(CEtherNetDeviceInfo))]
    [KnownType(typeof(CWifiDeviceInfo))]
    [KnownType(typeof(CMobileBroadbandDeviceInfo))]
    public class CDeviceInfo
    {
        /// <summary>
        /// Returns DeviceName alone, so list displays show the device name, and null when it is
        /// unset.
        /// </summary>
        public override string ToString()
        {
            return DeviceName;
        }

        [DataMember]
        public string DeviceName
        {
            get;
            set;
        }

        [DataMember]
        public EnumMediaType AdapterType
        {
            get;
            set;
        }

        [DataMember]
        public bool IsActive
        {
            get;
            set;
        }

        [DataMember]
        public bool IsAllowed
        {
            get;
            set;
        }

        [DataMember]
        public string FriendlyName
        {
            get;
            set;
        }

        [DataMember]
        public AdapterId Id
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Wired adapter: adds only the MAC address, kept as a string in whatever format the producer
    /// writes.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CEtherNetDeviceInfo : CDeviceInfo
    {
        [DataMember]
        public string MacAddress { get; set; }
    }

    /// <summary>
    /// Wireless adapter: adds MAC address and radio state on top of the base fields.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CWifiDeviceInfo : CDeviceInfo
    {
        [DataMember]
        public string MacAddress { get; set; }

        [DataMember]
        public EnumRadioState RadioState { get; set; }
    }

    /// <summary>
    /// Dial-up and DSL adapters each add a free-text DeviceType string; being separate types, the
    /// serializer keeps them distinct.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CDialupDeviceInfo : CDeviceInfo
    {
        [DataMember]
        public string DeviceType { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CDSLDeviceInfo : CDeviceInfo
    {
        [DataMember]
        public string DeviceType { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CMobileBroadbandDeviceInfo : CDeviceInfo
    {
        /// <summary>
        /// Starts DriverVersion as an empty dictionary so raw version entries can be added at once;
        /// DataContractSerializer does not run this constructor and takes the value from the stream
        /// instead.
        /// </summary>
        public CMobileBroadbandDeviceInfo()
        {
            this.DriverVersion = new Dictionary<string, string>();
        }

        /// <summary>
        /// A UInt16, so it holds only 0 to 65535.
        /// </summary>
        [DataMember]
        public UInt16 DeviceID { get; set; }

        [DataMember]
        public string DevicePort { get; set; }

        [DataMember]
        public string PortType { get; set; }

        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public EnumRadioState RadioState { get; set; }

        [DataMember]
        public bool IsExternal { get; set; }

        [DataMember]
        public string HWSerialNumber { get; set; }

        [DataMember]
        public string IMEI { get; set; }

        /// <summary>
        /// SIMStatus holds the enum state and SIMStatusDescription the accompanying text; nothing
        /// here keeps the two in step.
        /// </summary>
        [DataMember]
        public EnumSIMState SIMStatus { get; set; }

        [DataMember]
        public string SIMStatusDescription { get; set; }

        [DataMember]
        public string SubscriberNumber { get; set; }

        [DataMember]
        public bool SupportsPinLock { get; set; }

        /// <summary>
        /// Consolidated version
        /// </summary>
        [DataMember]
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Consolidated version
        /// </summary>
        [DataMember]
        public string HardwareVersion { get; set; }

        /// <summary>
        /// Raw versions
        /// </summary>
        [DataMember]
        public Dictionary<string, string> DriverVersion { get; set; }

        [DataMember]
        public string ip { get; set; }
    }
}
