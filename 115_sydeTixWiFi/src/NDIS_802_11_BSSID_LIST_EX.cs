using System.Runtime.InteropServices;


namespace sydeTix.WiFi
{
    /// <summary>
    /// Pack 4 must match the driver layout; changing it shifts every field after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Auto)]
    public struct NDIS_802_11_BSSID_LIST_EX
    {
        public uint NumberOfItems;      // in list below, at least 1

        /// <summary>
        /// Only the first entry is marshalled; the other NumberOfItems entries must be read from
        /// the raw buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public NDIS_WLAN_BSSID[] Bssid; // at least 1 entry
    }
}
