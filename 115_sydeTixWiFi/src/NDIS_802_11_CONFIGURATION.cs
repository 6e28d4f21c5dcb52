/*
 * Interop struct with sequential layout packed to 4 bytes, which embeds the frequency-hopping
 * configuration inline as its last field.
 */
using System.Runtime.InteropServices;


namespace sydeTix.WiFi
{
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Auto)]
    public struct NDIS_802_11_CONFIGURATION
    {
        public uint Length;
        public uint BeaconPeriod;
        public uint ATIMWindow;
        public uint DSConfig;
        public NDIS_802_11_CONFIGURATION_FH FHConfig;
    }
}
