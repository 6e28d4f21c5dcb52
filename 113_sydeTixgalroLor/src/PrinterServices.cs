using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace sydeTix.SystemSettingsHelper
{
    /// <summary>
    /// winspool.drv: the printers of the calling user.
    /// </summary>
    public static class WinspoolInterop
    {
        public const uint PRINTER_ENUM_LOCAL = 0x00000002;
        public const uint PRINTER_ENUM_CONNECTIONS = 0x00000004;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PRINTER_INFO_1W
        {
            public uint Flags;
            public string pDescription;
            public string pName;
            public string pComment;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool EnumPrintersW(uint flags, string name, uint level, IntPtr pPrinterEnum, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetDefaultPrinterW(StringBuilder pszBuffer, ref int pcchBuffer);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SetDefaultPrinterW(string pszPrinter);
    }

    /// <summary>
    /// The installed printers and the default printer of the calling user.
    /// </summary>
    public static class PrinterServices
    {
        /// <summary>
        /// Local and connected printers (level 1 information).
        /// </summary>
        public static bool GetInstalledPrinters(out List<WinspoolInterop.PRINTER_INFO_1W> printers)
        {
            printers = new List<WinspoolInterop.PRINTER_INFO_1W>();
            uint flags = WinspoolInterop.PRINTER_ENUM_LOCAL | WinspoolInterop.PRINTER_ENUM_CONNECTIONS;
            uint needed, returned;
            WinspoolInterop.EnumPrintersW(flags, null, 1, IntPtr.Zero, 0, out needed, out returned);
            if (needed == 0)
            {
                return true;
            }
            IntPtr buffer = Marshal.AllocHGlobal((int)needed);
            try
            {
                if (!WinspoolInterop.EnumPrintersW(flags, null, 1, buffer, needed, out needed, out returned))
                {
                    return false;
                }
                int size = Marshal.SizeOf(typeof(WinspoolInterop.PRINTER_INFO_1W));
                for (int i = 0; i < returned; i++)
                {
                    printers.Add((WinspoolInterop.PRINTER_INFO_1W)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(WinspoolInterop.PRINTER_INFO_1W)));
                }
                return true;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The name (path) of the default printer; false when there is none.
        /// </summary>
        public static bool GetDefaultPrinter(out string printerPath)
        {
            printerPath = null;
            int size = 0;
            WinspoolInterop.GetDefaultPrinterW(null, ref size);
            if (size == 0)
            {
                return false;
            }
            var name = new StringBuilder(size);
            if (!WinspoolInterop.GetDefaultPrinterW(name, ref size))
            {
                return false;
            }
            printerPath = name.ToString();
            return true;
        }

        public static bool AssignDefaultPrinter(string printerPath)
        {
            return WinspoolInterop.SetDefaultPrinterW(printerPath);
        }
    }
}
