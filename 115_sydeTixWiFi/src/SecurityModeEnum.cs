namespace sydeTix.WiFi
{
    /// <summary>
    /// Security mode of a network. The values index WifiUtils' security mode strings, so they stay
    /// in this order.
    /// </summary>
    public enum SecurityModeEnum
    {
        SEC_NONE = 0,
        SEC_WEP_OPEN = 1,
        SEC_WEP_SHARED = 2,
        SEC_PSK_TKIP = 3,
        SEC_PSK_AES = 4,
        SEC_PSK_TKIP_11i = 5,
        SEC_PSK_AES_11i = 6,
        SEC_WPA2 = 7,
        SEC_WPA = 8,
    }
}
