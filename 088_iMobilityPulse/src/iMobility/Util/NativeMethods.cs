/*
 * Declares Win32 functions as static P/Invoke externs, plus a few message and window constants.
 * Callers use them to find, enumerate and close windows of other threads or processes, post a
 * message to a thread, and add a folder to the DLL search path. Declarations marked SetLastError
 * let callers read the Win32 error through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace iMobility.Util
{
    public class NativeMethods
    {
        public const uint WM_QUIT = 0x0012;
        public const int WM_CLOSE = 0x0010;
        public const int GW_OWNER = 4;
        /// <summary>
        /// Signature shared by EnumThreadWindows and EnumChildWindows; returning true continues the
        /// enumeration and false stops it.
        /// </summary>
        public delegate Boolean Win32Callback(IntPtr hWnd, IntPtr lParam);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetDllDirectory(string lpPathName);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostThreadMessage(int idThread, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool EnumThreadWindows(int dwThreadId, Win32Callback lpfn, IntPtr lParam);

        [DllImport("user32.Dll")]
        public static extern bool EnumChildWindows(IntPtr parentHandle, Win32Callback callback, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hWnd, int msg, int hParam, int lParam);

        [DllImport("user32.Dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, int wCmd);
        
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hwndChild, string lpClassName, string lpWindowName);        
    }
}
