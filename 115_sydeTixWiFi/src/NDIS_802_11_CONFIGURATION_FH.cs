/*
 * Four unsigned 32-bit fields in sequential layout, packed to 4 bytes.
 */
using System.Runtime.InteropServices;


namespace sydeTix.WiFi
{
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Auto)]
    public struct NDIS_802_11_CONFIGURATION_FH
    {
        public uint Length;
        public uint HopPattern;
        public uint HopSet;
        public uint DwellTime;
    }
}
