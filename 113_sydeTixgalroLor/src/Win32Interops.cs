using System.Runtime.InteropServices;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Calls into the Windows user32 API.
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
    }
}
