namespace sydeTix.galroLor
{
    /// <summary>
    /// Kind of an OS device change carried by DeviceEvent; the values are the WM_DEVICECHANGE
    /// codes (DBT_DEVICEARRIVAL, DBT_DEVICEREMOVECOMPLETE).
    /// </summary>
    public enum DeviceEventType
    {
        DeviceArrival = 0x8000,
        DeviceRemoval = 0x8004
    }
}
