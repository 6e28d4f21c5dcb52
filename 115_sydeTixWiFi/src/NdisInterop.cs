using sydeTix.Logger;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace sydeTix.WiFi
{
    /// <summary>
    /// Internal interface for NDIS communication
    /// </summary>
    internal class NdisInterop : INdisInterop
    {
        #region Constants
        //MACROS based on C SDK
        public const int INVALID_HANDLE_VALUE = -1;
        public const int NULL = 0;
        public const int ERROR_SUCCESS = 0;
        public const int FILE_READ_DATA = 1;
        public const int FILE_SHARE_READ = 1;
        public const int OPEN_EXISTING = 3;
        /// <summary>
        /// Unchecked because 0x80000000 is above int.MaxValue; the bit pattern is kept and the int
        /// value is negative.
        /// </summary>
        public const int GENERIC_READ = unchecked((int)0x80000000);
        public const int GENERIC_WRITE = 0x40000000;

        public const int METHOD_BUFFERED = 0;
        public const int METHOD_OUT_DIRECT = 2;
        public const int METHOD_NEITHER = 3;

        public const int FILE_ANY_ACCESS = 0;
        public const long FILE_DEVICE_PHYSICAL_NETCARD = 0x17;

        public const int ERROR_BUFFER_OVERFLOW = 111;
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        public const int ERROR_MORE_DATA = 234;

        /// <summary>
        /// GetBSSIDList also takes this size as the end of the list buffer it walks.
        /// </summary>
        private const int QUERY_BUFFER_SIZE = 65535;

        #endregion
        #region "Fields"
        private IAppLog log;
        #endregion

        #region "External Methods"

        [DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory", CharSet = CharSet.Auto)]
        private static extern void ZeroMemory(IntPtr dest, int size);

        /// <summary>
        /// Opens a hanlde to driver. Similar to file open.
        /// </summary>
        /// <param name="lpFileName">File / device name</param>
        /// <param name="dwDesiredAccess">File access flag</param>
        /// <param name="dwSharedMode">File share flag.</param>
        /// <param name="lpSecurityAttributes">Security flag.</param>
        /// <param name="dwCreationDisposition">create / open flag.</param>
        /// <param name="dwFlagsandAttributes">file attributes / flags. </param>
        /// <param name="hTemplatFile">Handle to file template.</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CreateFile(string lpFileName, int dwDesiredAccess,
                                      int dwSharedMode, IntPtr lpSecurityAttributes, int dwCreationDisposition,
                                      int dwFlagsandAttributes, int hTemplatFile);

        /// <summary>
        /// Closes an open object handle.
        /// </summary>
        /// <param name="hHandle">Handle of device</param>
        /// <returns>true/false</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hHandle);

        /// <summary>
        /// Sends a control code direcly to device driver.
        /// It sends an I/O control code (IOCTL) and receives a result to device specified by handle.
        /// </summary>
        /// <param name="deviceHandle">Specifying handle of device.</param>
        /// <param name="controlCode">IOCTL codes. See Winioctl.h.</param>
        /// <param name="inBuffer">I/P buffer carrying data to device driver.</param>
        /// <param name="oidSize">Oid structure size.</param>
        /// <param name="outBuffer">Returned data buffer.</param>
        /// <param name="outBufferSize">o/p buffer size.</param>
        /// <param name="bytesReturned"> size of buffer returned.</param>
        /// <param name="overlapped">Zero for non-overlapped i/o operation</param>
        /// <returns></returns>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DeviceIoControl([In] IntPtr deviceHandle, [In] int controlCode, [In] IntPtr inBuffer,
                      [In] int oidSize, [In] IntPtr outBuffer, [In] int outBufferSize, [In][Out] ref int bytesReturned, [In] IntPtr overlapped);

        #endregion

        #region Constructors
        public NdisInterop()
        {
            log = new AppLog("", true);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appLog">appLog instance for logging</param>
        public NdisInterop(IAppLog appLog)
        {
            log = appLog;
        }
        #endregion
        #region "Public Methods"

        /// <summary>
        /// Packs an IOCTL code: device type from bit 16, access in bits 14-15, function in bits
        /// 2-13, method in bits 0-1.
        /// </summary>
        public static int CTL_CODE(int DeviceType, int Function, int Method, int Access)
        {
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method);
        }

        public static int NDIS_CONTROL_CODE(int request, int method)
        {
            return CTL_CODE((int)FILE_DEVICE_PHYSICAL_NETCARD, request, method, FILE_ANY_ACCESS);
        }
        /// <summary>
        /// Gets the value of OID_GEN_STATISTICS
        /// </summary>
        /// <returns></returns>
        public static int IOCTL_NDIS_QUERY_GLOBAL_STATS()
        {
            // With device type 0x17, function 0 and METHOD_OUT_DIRECT (2), this gives (0x17 << 16)
            // | 2 = 0x00170002.
            return NDIS_CONTROL_CODE(0, METHOD_OUT_DIRECT);

        }

        /// <summary>
        /// Gets a driver handle in order to communicate with the driver. 
        /// </summary>
        /// <param name="wlanInterfaceGuid">WLAN interface to communicate.</param>
        /// <param name="handle">Handle that needs to be passed to the driver for future communication.</param>
        /// <returns></returns>
        public bool OpenDeviceDriver(string wlanInterfaceGuid , ref int handle)
        {
            log.TraceEnter();
            IntPtr nativeHandle = IntPtr.Zero;
            bool success = false;
            try
            {
                // The \\.\ prefix opens the adapter by name in the device namespace rather than as
                // a file on disk.
                string driverName = string.Format(@"\\.\{0}", wlanInterfaceGuid);
                // A share mode of 0 asks for exclusive access, and OPEN_EXISTING makes the call
                // fail rather than create anything when no such device exists.
                nativeHandle = CreateFile(
                    driverName, 
                    GENERIC_READ | GENERIC_WRITE, 
                    NULL, 
                    (System.IntPtr)NULL, 
                    OPEN_EXISTING, 
                    NULL, 
                    NULL);

                // CreateFile reports failure as INVALID_HANDLE_VALUE (-1), not zero, so the check
                // compares against -1.
                if (nativeHandle.ToInt64() == INVALID_HANDLE_VALUE)
                {
                    log.Info("{0} is not valid device GUID", wlanInterfaceGuid);
                }
                else
                {
                    success = true;
                    // The caller's handle is written only on success; on failure it keeps whatever
                    // value it had.
                    handle = nativeHandle.ToInt32();
                }
            }
            catch (Exception ex) { log.Error(ex.Message); }
            log.TraceExit();
            return success;
        }

         /// <summary>
        /// Closes the driver handle created while opening it.
        /// </summary>
        /// <param name="handle">Reference of handle to driver.</param>
        /// <returns></returns>
        public bool CloseDeviceDriver(int handle)
        {
            log.TraceEnter();
            IntPtr nativeHandle = (IntPtr)handle;
            bool success = false;
            try
            {
                success = CloseHandle(nativeHandle);
            }
            catch (Exception ex) { log.Error(ex.Message); }
            log.TraceExit();
            return success;
        }

       
        /// <summary>
        /// Queries the driver specified by driver handle.
        /// </summary>
        /// <param name="handle">Driver handle</param>
        /// <param name="WlanCode">Niado OID_GEN_STATISTICS with its data.</param>
        /// <param name="Buffer">Data returned from driver via I/o operation.</param>
        /// <param name="BufferSize">Allocated buffer size.</param>
        /// <param name="bytesRead">Size of data buffer returned.</param>
        /// <returns>true/false</returns>
        public bool QueryDeviceDriver(int handle, WLanOid WlanCode, ref int buffer, int bufferSize, ref int bytesRead)
        {
            log.TraceEnter();
            IntPtr nativeHandle = (IntPtr)handle;

            // Zeroed so any bytes the driver does not write read as zero when the list is parsed.
            IntPtr outBuffer = Marshal.AllocHGlobal(QUERY_BUFFER_SIZE);
            ZeroMemory(outBuffer, QUERY_BUFFER_SIZE);
            // Holds the OID code, which is the whole input of the IOCTL; that is why the input
            // size passed below is 4.
            IntPtr oid = Marshal.AllocHGlobal(4);
            bool success = false;
            try
            {
                Marshal.WriteInt32(oid, (int)WlanCode);
                int controlCode = 0;
                controlCode = IOCTL_NDIS_QUERY_GLOBAL_STATS();
                success = DeviceIoControl(
                    nativeHandle,
                    controlCode,
                    oid,
                    4,
                    outBuffer,
                    Math.Min(bufferSize, QUERY_BUFFER_SIZE),
                    ref bytesRead,
                    IntPtr.Zero);
                // ERROR_INSUFFICIENT_BUFFER is only logged and returns false. ERROR_MORE_DATA gets
                // one retry after the buffer is resized to bytesRead (never below QUERY_BUFFER_SIZE)
                // and zeroed.
                if (success == false)
                {
                    int err = Marshal.GetLastWin32Error();
                    if (ERROR_INSUFFICIENT_BUFFER == err)
                    {
                        log.Info("DeviceIoControl failed as buffer is insufficient; errorcode={0}", err);                       
                    }
                    else if (ERROR_MORE_DATA == err)
                    {
                        int retrySize = Math.Max(bytesRead, QUERY_BUFFER_SIZE);
                        outBuffer = Marshal.ReAllocHGlobal(outBuffer, new IntPtr(retrySize));
                        ZeroMemory(outBuffer, retrySize);
                        success = DeviceIoControl(
                                 nativeHandle,
                                 controlCode,
                                 oid,
                                 4,
                                 outBuffer,
                                 retrySize,
                                 ref bytesRead,
                                 IntPtr.Zero);
                        if (success == false)
                        {
                            err = Marshal.GetLastWin32Error();
                            log.Info("DeviceIoControl failed with ErrorCode = {0}", err);
                        }
                        else
                        {
                            buffer = outBuffer.ToInt32();
                        }
                    }
                    else
                        log.Info("DeviceIoControl failed. ErrorCode = {0}", err);
                    
                }
                else
                {
                    // The address of the unmanaged result goes out as an int. The caller owns it
                    // from here and must release it with FreeHGlobal.
                    buffer = outBuffer.ToInt32();
                }
            }
            catch (Exception ex) { log.Info(ex); }
            finally
            {
                // Only the OID buffer is freed here; the output buffer stays alive for the caller
                // to parse.
                Marshal.FreeHGlobal(oid);                
            }
            log.TraceExit();
            return success;
        }

        /// <summary>
        /// Gets a list of WLAN_BSSID of the AP visible.
        /// </summary>
        public NDIS_WLAN_BSSID[] GetBSSIDList(int list)
        {
            log.TraceEnter();
            IntPtr bssidlist = (IntPtr)list;
            // The list header carries the item count and the first entry inline, so one read gives
            // both.
            NDIS_802_11_BSSID_LIST_EX bssidtList = (NDIS_802_11_BSSID_LIST_EX)Marshal.PtrToStructure(bssidlist, typeof(NDIS_802_11_BSSID_LIST_EX));
            // Stays null when the count is zero; callers treat null as no result.
            NDIS_WLAN_BSSID[] bssid = null;
            if (bssidtList.NumberOfItems > 0)
            {
                long start = bssidlist.ToInt64();
                // Reads are bounded by the fixed size of the buffer allocated in
                // QueryDeviceDriver.
                long end = start + QUERY_BUFFER_SIZE;
                int itemSize = Marshal.SizeOf(typeof(NDIS_WLAN_BSSID));
                List<NDIS_WLAN_BSSID> items = new List<NDIS_WLAN_BSSID>();
                // Entries have variable length, and each entry's Length is the offset to the next
                // one. If the count field takes 4 bytes and the first entry reports Length 120,
                // the second entry is read at start + 124.
                long ptr = start +
                    Marshal.SizeOf(bssidtList.NumberOfItems) + bssidtList.Bssid[0].Length;
                items.Add(bssidtList.Bssid[0]);
                for (int iIndex = 1; iIndex < bssidtList.NumberOfItems; iIndex++)
                {
                    // Stops before an entry that would extend past the buffer, so a bad Length
                    // cannot make PtrToStructure read outside it. Entries collected so far are
                    // still returned.
                    if (ptr < start || ptr + itemSize > end)
                        break;
                    NDIS_WLAN_BSSID item = 
                        (NDIS_WLAN_BSSID)Marshal.PtrToStructure(new IntPtr(ptr), typeof(NDIS_WLAN_BSSID));
                    items.Add(item);
                    long next = ptr + item.Length;
                    // A Length of zero, or one that wraps, would leave ptr stuck or moving
                    // backwards; breaking here ends the walk.
                    if (next <= ptr)
                        break;
                    ptr = next;
                }
                bssid = items.ToArray();
            }
            log.TraceExit();
            return bssid;
        }
        #endregion
    }
}
