/*
 * Managed form of a RAS device record for interop: sequential layout with the Auto charset, an int
 * size, then two fixed-length inline character buffers. The properties only expose those fields.
 */
using System;
using System.Runtime.InteropServices;

namespace sydeTix.EngineDefinitions
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
    public class RasDevInfo
    {
        const int RAS_MAXDEVICETYPE = 16;
        const int RAS_MAXDEVICENAME = 128;

        int dwSize;
        /// <summary>
        /// Each SizeConst adds one to the maximum to leave room for the terminating null; ByValTStr
        /// truncates longer strings when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MAXDEVICETYPE + 1)]
        string szDeviceType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MAXDEVICENAME + 1)]
        string szDeviceName;

        public int Size
        {
            get { return this.dwSize; }
            set { this.dwSize = value; }
        }
        public string DeviceType
        {
            get { return this.szDeviceType; }
            set { this.szDeviceType = value; }
        }
        public string DeviceName
        {
            get { return this.szDeviceName; }
            set { this.szDeviceName = value; }
        }
        public override string ToString()
        {
            return this.DeviceName;
        }
    }
}
