using System.Runtime.InteropServices;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Calls into the Windows user32 and wininet APIs.
    /// </summary>
    public static class Win32Interops
    {
        private const int SM_TABLETPC = 86;

        /// <summary>
        /// True on a Tablet PC (user32 GetSystemMetrics SM_TABLETPC).
        /// </summary>
        public static bool IsTabletPC()
        {
            return GetSystemMetrics(SM_TABLETPC) != 0;
        }

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        private const int INTERNET_OPTION_PROXY = 38;
        private const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        private const int INTERNET_OPEN_TYPE_DIRECT = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct INTERNET_PROXY_INFO
        {
            public int dwAccessType;
            public System.IntPtr lpszProxy;
            public System.IntPtr lpszProxyBypass;
        }

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(System.IntPtr hInternet, int dwOption, System.IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// Makes this process's WinInet connections (the embedded browser's) go straight to url's
        /// server, without a proxy, as a hotspot login page must be reached. Throws the Win32
        /// error when WinInet refuses.
        /// </summary>
        public static void ChangeProxy(string url)
        {
            var info = new INTERNET_PROXY_INFO { dwAccessType = INTERNET_OPEN_TYPE_DIRECT };
            int size = Marshal.SizeOf(info);
            System.IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(info, buffer, false);
                if (!InternetSetOption(System.IntPtr.Zero, INTERNET_OPTION_PROXY, buffer, size))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "No direct connection for " + url);
                }
                InternetSetOption(System.IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, System.IntPtr.Zero, 0);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
