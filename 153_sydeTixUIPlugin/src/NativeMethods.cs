using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace sydeTix.UIPlugin
{
    /// <summary>
    /// The kernel32 named-event calls the plug-in signals the user interface with.
    /// </summary>
    internal static class NativeMethods
    {
        [Flags]
        public enum EnumEventAccess : uint
        {
            EVENT_MODIFY_STATE = 0x00000002,
            EVENT_ALL_ACCESS = 0x001F0003,
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "OpenEventW")]
        private static extern IntPtr OpenEventNative(EnumEventAccess desiredAccess, bool inheritHandle, string name);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetEvent(IntPtr hEvent);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// The event's handle, or IntPtr.Zero when no process created it (then throws instead when
        /// throwOnError).
        /// </summary>
        public static IntPtr OpenEvent(string eventName, EnumEventAccess desiredAccess, bool inheritHandle, bool throwOnError)
        {
            IntPtr handle = OpenEventNative(desiredAccess, inheritHandle, eventName);
            if (handle == IntPtr.Zero && throwOnError)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return handle;
        }
    }
}
