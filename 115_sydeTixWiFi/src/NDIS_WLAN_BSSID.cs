using System.Runtime.InteropServices;


namespace sydeTix.WiFi
{
    /// <summary>
    /// One entry of the driver's BSSID list (NDIS_WLAN_BSSID_EX); Length is the size of the whole
    /// entry, information elements included, so it is the offset to the next entry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Auto)]
    public struct NDIS_WLAN_BSSID
    {
        public uint Length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] MacAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Reserved;
        public uint SsidLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Ssid;
        public uint Privacy;
        public int Rssi;
        public Enum_NDIS_802_11_NETWORK_TYPE NetworkTypeInUse;
        public NDIS_802_11_CONFIGURATION Configuration;
        public Enum_NDIS_802_11_NETWORK_INFRASTRUCTURE InfrastructureMode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] SupportedRates;
        public uint IELength;
        /// <summary>
        /// The first byte of the IELength bytes of information elements that follow in the list.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] IEs;
    }
}
