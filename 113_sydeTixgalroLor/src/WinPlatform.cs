using System;
using System.IO;
using System.Runtime.InteropServices;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Facts about the Windows installation the program runs on.
    /// </summary>
    public static class WinPlatform
    {
        public enum OSPlatform
        {
            x86,
            x64
        }

        /// <summary>
        /// Whether Windows itself is 64-bit, whatever the bitness of this process.
        /// </summary>
        public static OSPlatform GetOSPlatform()
        {
            return Environment.Is64BitOperatingSystem ? OSPlatform.x64 : OSPlatform.x86;
        }

        /// <summary>
        /// The serial number of the system drive's volume, as eight hex digits (kernel32
        /// GetVolumeInformation); empty when Windows does not give it.
        /// </summary>
        public static string GetVolumeSerial()
        {
            try
            {
                string root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                uint serial, maxComponentLength, flags;
                if (!GetVolumeInformation(root, null, 0, out serial, out maxComponentLength, out flags, null, 0))
                {
                    return string.Empty;
                }
                return serial.ToString("X8");
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(string rootPathName, System.Text.StringBuilder volumeNameBuffer, int volumeNameSize,
            out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags, System.Text.StringBuilder fileSystemNameBuffer, int fileSystemNameSize);
    }
}
