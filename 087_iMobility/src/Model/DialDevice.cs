namespace iMobility.Model
{
    /// <summary>Dial Global device</summary>
    public class DialDevice : Device
    {
        /// <summary>Gets or sets the driver-specific type of this device, such as "Qualcomm NE Device" or "Qualcomm Novatel HSPA Device, V2"</summary>
        /// <remarks>Can be used to determine what device-specific information and capabilities are provided by the driver.</remarks>
        public string DeviceType { get; set; }
    }
}
