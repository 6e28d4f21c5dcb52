/*
 * Describes network adapters as serializable objects. A base class holds what every adapter
 * shares: the name, media type, active and allowed flags, friendly name and AdapterId. One
 * subclass per adapter kind adds the fields for that kind. Because every class is marked
 * Serializable, adding or renaming a field changes the serialized form that stored or sent copies
 * must match.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using System.Net.NetworkInformation;
using sydeTix.BasicStructs;

namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public class DeviceInfo
    {
        /// <summary>
        /// Returns DeviceName alone, so list displays show that name, and null when it was never
        /// set.
        /// </summary>
        public override string ToString()
        {
            return DeviceName;
        }

        public string DeviceName { get; set; }

        public EnumMediaType AdapterType { get; set; }

        /// <summary>
        /// IsActive and IsAllowed are independent flags; nothing here keeps them consistent with
        /// each other.
        /// </summary>
        public Boolean IsActive { get; set; }

        public Boolean IsAllowed { get; set; }

        public String FriendlyName { get; set; }

        public AdapterId Id { get; set; }
    }

    /// <summary>
    /// Device Info for a wired NIC
    /// </summary>
    [Serializable]
    public class EtherNetDeviceInfo : DeviceInfo
    {
        #region Public Members
        public String MacAddress { get; set; }
        #endregion
    }

    /// <summary>
    /// Device Info for a Wifi Adapter
    /// </summary>
    [Serializable]
    public class WifiDeviceInfo : DeviceInfo
    {
        #region Public Members
        public String MacAddress { get; set; }

        public EnumRadioState RadioState { get; set; }

        #endregion
    }

    /// <summary>
    /// Device Info for a Dialup Adapter (Modems and Modem emulators)
    /// </summary>
    [Serializable]
    public class DialupDeviceInfo : DeviceInfo
    {
        public string DeviceType { get; set; }
    }

    /// <summary>
    /// Device Info for a DSL Adapters
    /// </summary>
    [Serializable]
    public class DSLDeviceInfo : DeviceInfo
    {
        public string DeviceType { get; set; }
    }

    /// <summary>
    /// Device Info for a Mobile Broadband adapter
    /// </summary>
    [Serializable]
    public class MobileBroadbandDeviceInfo : DeviceInfo
    {
        #region Public Members
        /// <summary>
        /// DeviceID is 16-bit unsigned, so its values range from 0 to 65535.
        /// </summary>
        public UInt16 DeviceID { get; set; }
        public String DevicePort { get; set; }
        public String PortType { get; set; }
        public String Manufacturer { get; set; }

        public String Model { get; set; }

        public EnumRadioState RadioState { get; set; }

        public Boolean IsExternal { get; set; }

        public String HWSerialNumber { get; set; }

        public String IMEI { get; set; }
        
        public EnumSIMState SIMStatus { get; set; }

        public String SIMStatusDescription { get; set; }

        public String SubscriberNumber { get; set; }

        public Boolean SupportsPinLock { get; set; }

        public string SoftwareVersion { get; set; }

        public string HardwareVersion { get; set; }

        public Dictionary<string, string> DriverVersion { get; set; }

        public string ip { get; set; }

        /// <summary>
        /// Creates an empty DriverVersion dictionary up front, so callers can add entries at once
        /// without a null check unless they later assign null to the property.
        /// </summary>
        public MobileBroadbandDeviceInfo()
        {
            this.DriverVersion = new Dictionary<string, string>();
        }
        #endregion
    }
}
