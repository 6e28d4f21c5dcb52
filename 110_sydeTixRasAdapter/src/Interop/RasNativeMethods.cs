using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using sydeTix.RasAdapter.RasDef;

namespace sydeTix.RasAdapter.Interop
{
    /// <summary>
    /// The rasapi32.dll calls of the RAS adapter. Each returns 0 on success, else a RAS or Win32
    /// error code.
    /// </summary>
    internal static class RasNativeMethods
    {
        private const string RasApi32 = "rasapi32.dll";

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasDial(ref RasStruct.RASDIALEXTENSIONS extensions, string phoneBook,
            ref RasStruct.RASDIALPARAMS dialParams, int notifierType, RasStructCommon.RasDialFunc2 notifier, out IntPtr handle);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasDial(ref RasStructW7.RASDIALEXTENSIONS extensions, string phoneBook,
            ref RasStructW7.RASDIALPARAMS dialParams, int notifierType, RasStructCommon.RasDialFunc2 notifier, out IntPtr handle);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasHangUp(IntPtr handle);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasGetErrorString(int errorCode, StringBuilder buffer, int bufferSize);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasGetConnectStatus(IntPtr handle, ref RasStruct.RASCONNSTATUS status);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasEnumConnections([In, Out] RasStruct.RASCONN[] connections, ref int bufferSize, ref int count);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasGetConnectionStatistics(IntPtr handle, ref RasStructCommon.RAS_STATS statistics);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasGetProjectionInfo(IntPtr handle, RasStruct.RASPROJECTION projection,
            ref RasStructCommon.RASPPPIP projectionInfo, ref int bufferSize);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasEnumEntries(string reserved, string phoneBook,
            [In, Out] RasStructCommon.RASENTRYNAME[] entryNames, ref int bufferSize, ref int count);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasGetEntryProperties(string phoneBook, string entryName, ref RasStruct.RASENTRY entry,
            ref int entrySize, IntPtr deviceInfo, IntPtr deviceInfoSize);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasGetEntryProperties(string phoneBook, string entryName, ref RasStructW7.RASENTRY entry,
            ref int entrySize, IntPtr deviceInfo, IntPtr deviceInfoSize);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasSetEntryProperties(string phoneBook, string entryName, ref RasStruct.RASENTRY entry,
            int entrySize, IntPtr deviceInfo, int deviceInfoSize);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasSetEntryProperties(string phoneBook, string entryName, ref RasStructW7.RASENTRY entry,
            int entrySize, IntPtr deviceInfo, int deviceInfoSize);

        [DllImport(RasApi32, CharSet = CharSet.Unicode)]
        public static extern int RasConnectionNotification(IntPtr handle, SafeWaitHandle notifyEvent, int flags);
    }
}
