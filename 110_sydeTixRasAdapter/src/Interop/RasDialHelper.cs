using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using sydeTix.RasAdapter.RasDef;

namespace sydeTix.RasAdapter.Interop
{
    /// <summary>
    /// Dials, hangs up and reads the entries and projections of RAS connections in the classic
    /// layouts. A failing RAS call throws a Win32Exception carrying RAS's own message.
    /// </summary>
    internal class RasDialHelper
    {
        private static readonly RasDialHelper _instance = new RasDialHelper();

        protected RasDialHelper()
        {
        }

        public static RasDialHelper Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Starts the dial of an entry of the phonebook. With a callback the dial runs on and its
        /// states come to the callback; without one it returns once connected.
        /// </summary>
        public RasHandle Dial(string phoneBookPath, RasStruct.RASDIALPARAMS dialParams, RasStruct.RASDIALEXTENSIONS extensions,
            RasStructCommon.RasDialFunc2 callback, RasStructCommon.RASEAPF eapOptions)
        {
            dialParams.size = Marshal.SizeOf(typeof(RasStruct.RASDIALPARAMS));
            extensions.size = Marshal.SizeOf(typeof(RasStruct.RASDIALEXTENSIONS));
            IntPtr handle;
            int result = RasNativeMethods.RasDial(ref extensions, phoneBookPath, ref dialParams,
                RasStructCommon.RasDialFunc2Type, callback, out handle);
            return DialResult(result, handle);
        }

        protected RasHandle DialResult(int result, IntPtr handle)
        {
            if (0 != result)
            {
                // RAS hands back a handle even for a failed dial; it must be hung up
                if (IntPtr.Zero != handle)
                {
                    HangUp(new RasHandle(handle), 50);
                }
                throw Error(result);
            }
            return new RasHandle(handle);
        }

        /// <summary>
        /// Hangs up and waits, polling every pollingInterval milliseconds, until RAS has released the
        /// connection, so the port is free for the next dial.
        /// </summary>
        public void HangUp(RasHandle handle, int pollingInterval)
        {
            IntPtr connection = handle.DangerousGetHandle();
            int result = RasNativeMethods.RasHangUp(connection);
            if (0 != result)
            {
                throw Error(result);
            }

            RasStruct.RASCONNSTATUS status = new RasStruct.RASCONNSTATUS();
            status.size = Marshal.SizeOf(typeof(RasStruct.RASCONNSTATUS));
            while (RasStructCommon.ERROR_INVALID_HANDLE != RasNativeMethods.RasGetConnectStatus(connection, ref status))
            {
                Thread.Sleep(pollingInterval);
            }
        }

        /// <summary>
        /// RAS's text for an error code; empty when RAS has none, or where there is no RAS.
        /// </summary>
        public string GetRasErrorString(int errorCode)
        {
            StringBuilder buffer = new StringBuilder(512);
            try
            {
                if (0 != RasNativeMethods.RasGetErrorString(errorCode, buffer, buffer.Capacity))
                {
                    return string.Empty;
                }
            }
            catch (DllNotFoundException)
            {
                return string.Empty;
            }
            return buffer.ToString();
        }

        /// <summary>
        /// The client's and the server's address of the connection's IP projection.
        /// </summary>
        public void GetProjectionInfo(RasHandle handle, RasStruct.RASPROJECTION projection, out string clientIP, out string serverIP)
        {
            RasStructCommon.RASPPPIP info = new RasStructCommon.RASPPPIP();
            int size = Marshal.SizeOf(typeof(RasStructCommon.RASPPPIP));
            info.size = size;
            int result = RasNativeMethods.RasGetProjectionInfo(handle.DangerousGetHandle(), projection, ref info, ref size);
            if (0 != result)
            {
                throw Error(result);
            }
            clientIP = info.ipAddress;
            serverIP = info.serverIpAddress;
        }

        /// <summary>
        /// The entry of that name in the phonebook, or null when it has none.
        /// </summary>
        public RasEntry GetEntryProperties(RasPhoneBook phoneBook, string entryName)
        {
            RasStruct.RASENTRY entry = new RasStruct.RASENTRY();
            int size = Marshal.SizeOf(typeof(RasStruct.RASENTRY));
            entry.size = size;
            int result = RasNativeMethods.RasGetEntryProperties(phoneBook.Path, entryName, ref entry, ref size, IntPtr.Zero, IntPtr.Zero);
            if (RasStructCommon.ERROR_CANNOT_FIND_PHONEBOOK_ENTRY == result)
            {
                return null;
            }
            if (0 != result)
            {
                throw Error(result);
            }
            RasEntry rasEntry = new RasEntry(entryName);
            rasEntry.PhoneNumber = entry.phoneNumber;
            rasEntry.Options.Flags = entry.options;
            return rasEntry;
        }

        protected Win32Exception Error(int errorCode)
        {
            return new Win32Exception(errorCode, GetRasErrorString(errorCode));
        }
    }

    /// <summary>
    /// The same calls in the Windows 7 layouts.
    /// </summary>
    internal class RasDialHelperW7 : RasDialHelper
    {
        private static readonly RasDialHelperW7 _instance = new RasDialHelperW7();

        public static new RasDialHelperW7 Instance
        {
            get { return _instance; }
        }

        public RasHandle Dial(string phoneBookPath, RasStructW7.RASDIALPARAMS dialParams, RasStructW7.RASDIALEXTENSIONS extensions,
            RasStructCommon.RasDialFunc2 callback, RasStructCommon.RASEAPF eapOptions)
        {
            dialParams.size = Marshal.SizeOf(typeof(RasStructW7.RASDIALPARAMS));
            extensions.size = Marshal.SizeOf(typeof(RasStructW7.RASDIALEXTENSIONS));
            IntPtr handle;
            int result = RasNativeMethods.RasDial(ref extensions, phoneBookPath, ref dialParams,
                RasStructCommon.RasDialFunc2Type, callback, out handle);
            return DialResult(result, handle);
        }

        public RasEntryW7 GetEntryProperties(RasPhoneBookW7 phoneBook, string entryName)
        {
            RasStructW7.RASENTRY entry = new RasStructW7.RASENTRY();
            int size = Marshal.SizeOf(typeof(RasStructW7.RASENTRY));
            entry.size = size;
            int result = RasNativeMethods.RasGetEntryProperties(phoneBook.Path, entryName, ref entry, ref size, IntPtr.Zero, IntPtr.Zero);
            if (RasStructCommon.ERROR_CANNOT_FIND_PHONEBOOK_ENTRY == result)
            {
                return null;
            }
            if (0 != result)
            {
                throw Error(result);
            }
            RasEntryW7 rasEntry = new RasEntryW7(entryName);
            rasEntry.PhoneNumber = entry.phoneNumber;
            rasEntry.Options.Flags = entry.options;
            return rasEntry;
        }
    }
}
