namespace iMobility.Util
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// Win32 p-invoke helpers
    /// </summary>
    internal static class Win32
    {
        /// <summary>
        /// Structure defining an x-y point.
        /// </summary>
        public struct POINT
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="POINT"/> struct.
            /// </summary>
            /// <param name="x">
            /// X coordinate.
            /// </param>
            /// <param name="y">
            /// Y coordinate.
            /// </param>
            public POINT(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="POINT"/> struct.
            /// </summary>
            /// <param name="pt">
            /// <see cref="Point"/> value to initialize from.
            /// </param>
            public POINT(Point pt)
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // number, rather than truncating.
                this.X = Convert.ToInt32(pt.X);
                this.Y = Convert.ToInt32(pt.Y);
            }

            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        internal static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

        [DllImport("user32.dll")]
        internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool InternetSetCookie(string lpszUrlName, string lpszCookieName, string lpszCookieData);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool DeleteUrlCacheEntry(string lpszUrlName);

        /// <summary>
        /// The browser window's message hook: every message goes on to the window unhandled.
        /// </summary>
        internal static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }
    }
}
