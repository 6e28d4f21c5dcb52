namespace sydeTix.MB
{
    /// <summary>
    /// Indexes into a device's TWWA flags (MBDeviceInfo.nFlags), whose first entry is the device
    /// state: the real-device flag says what kind of device it is (1 hardware, 2 virtual WWAN,
    /// 4 ODF hardware).
    /// </summary>
    public enum EnumMBFlags
    {
        MB_DEVICE_FLAG_REAL_DEVICE = 1
    }
}
