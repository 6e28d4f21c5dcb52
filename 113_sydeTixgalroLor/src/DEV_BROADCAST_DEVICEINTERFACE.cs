using System;
using System.Runtime.InteropServices;

namespace sydeTix.galroLor
{
    /// <summary>
    /// The Windows DEV_BROADCAST_DEVICEINTERFACE structure that a WM_DEVICECHANGE message
    /// carries for a device interface (dbt.h).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DEV_BROADCAST_DEVICEINTERFACE
    {
        public int dbcc_size;
        public int dbcc_devicetype;
        public int dbcc_reserved;
        public Guid dbcc_classguid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string dbcc_name;
    }
}
