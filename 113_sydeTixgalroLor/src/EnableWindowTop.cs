using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Brings a started program's main window to the front (user32).
    /// </summary>
    public class EnableWindowTop
    {
        private const int SW_RESTORE = 9;
        private const int WAIT_STEP_MS = 250;
        private const int WAIT_STEPS = 20;

        /// <summary>
        /// The process's main window, waited for up to five seconds; IntPtr.Zero when it shows
        /// none in that time or exits.
        /// </summary>
        public IntPtr FindWindowHandle(Process process)
        {
            for (int i = 0; i < WAIT_STEPS; i++)
            {
                process.Refresh();
                if (process.HasExited)
                {
                    break;
                }
                if (process.MainWindowHandle != IntPtr.Zero)
                {
                    return process.MainWindowHandle;
                }
                Thread.Sleep(WAIT_STEP_MS);
            }
            return IntPtr.Zero;
        }

        public bool BringWindowTop(IntPtr windowHandle)
        {
            ShowWindow(windowHandle, SW_RESTORE);
            return SetForegroundWindow(windowHandle);
        }

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
