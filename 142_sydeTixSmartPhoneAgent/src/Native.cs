using System;
using System.Runtime.InteropServices;
using System.Text;

namespace sydeTix.SmartPhoneAgent
{
    /// <summary>
    /// The setupapi.dll calls that list the devices of a class and read their registry properties.
    /// </summary>
    internal static class Native
    {
        /// <summary>
        /// One device of a device information set (SP_DEVINFO_DATA); cbSize must hold its size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid classGuid;
            public int devInst;
            public int reserved;
        }

        /// <summary>
        /// Returns INVALID_HANDLE_VALUE (-1) when the set cannot be made.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, int enumerator, IntPtr hwndParent, uint flags);

        /// <summary>
        /// False once index is past the last device of the set.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, [In, Out] SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, uint property,
            int propertyRegDataType, StringBuilder propertyBuffer, int propertyBufferSize, IntPtr requiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
    }
}
