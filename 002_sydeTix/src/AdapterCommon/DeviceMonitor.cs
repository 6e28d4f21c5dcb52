namespace sydeTix.AdapterCommon
{
    using System;
    using System.Collections.Generic;
    using sydeTix.BasicStructs;
    using System.Net.NetworkInformation;

    /// Event argument that specifies a device state change and identity
    public class DeviceEventArg
    {
        /// <summary>
        /// Event argument for a single device, carrying both its id and its device info.
        /// </summary>
        public EnumDeviceEvent DeviceEvent { get; set; }
        public AdapterId DeviceGUID { get; set; }
        public GenericDeviceInfo DeviceInfo { get; set; }
       
    }

    /// Alternate EventArgs used for testing with multiple devices
    public class DeviceEventArgEx
    {
        /// <summary>
        /// The list is created up front so callers can add devices without a null check.
        /// </summary>
        public DeviceEventArgEx()
        {
            DeviceInfo = new List<GenericDeviceInfo>();
        }

        public EnumDeviceEvent DeviceEvent { get; set; }
        public List<GenericDeviceInfo> DeviceInfo { get; set; }
    }
    
    
} 
