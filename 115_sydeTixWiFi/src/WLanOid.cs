namespace sydeTix.WiFi
{
    /// <summary>
    /// NDIS 802.11 object identifiers queried from the adapter driver (ntddndis.h).
    /// </summary>
    public enum WLanOid
    {
        OID_802_11_BSSID_LIST = 0x0D010217,
    }
}
