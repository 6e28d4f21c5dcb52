/*
 * Keeps the wizard tool to a single running instance. The static constructor opens a named
 * semaphore keyed by the assembly name. If it already existed, the constructor brings the other
 * process's main window forward, restores it and exits this process with code -2. The class also
 * shows unhandled dispatcher exceptions in a message box.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;

namespace ODFWizardTool
{
    public partial class App : Application
    {
        /// <summary>
        /// Held in a static field so the semaphore handle stays open for the life of the process,
        /// keeping the name taken.
        /// </summary>
        private static readonly Semaphore singleInstanceWatcher;
        private static readonly bool createdNew;

        static App()
        {
            // createdNew is false when a semaphore of this name already exists, which is taken to
            // mean another instance is running.
            singleInstanceWatcher = new Semaphore(0, 1, Assembly.GetExecutingAssembly().GetName().Name, out createdNew);
            if (!createdNew)
            {
                var currentProcess = Process.GetCurrentProcess();
                foreach (var process in Process.GetProcessesByName(currentProcess.ProcessName))
                {
                    // Processes are matched by name, and only the first other process found is
                    // brought forward.
                    if (process.Id != currentProcess.Id)
                    {
                        NativeMethods.SetForegroundWindow(process.MainWindowHandle);
                        NativeMethods.ShowWindow(process.MainWindowHandle, WindowShowStyle.Restore);

                        break;
                    }
                }
                // This runs in the static constructor, before any window is created, so the second
                // instance exits without showing anything.
                Environment.Exit(-2);
            }

        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            internal static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            internal static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);
        }

        /// <summary>
        /// Values follow the Win32 SW_ show commands passed as nCmdShow. Restore (9) activates and
        /// restores a minimized window.
        /// </summary>
        internal enum WindowShowStyle : uint
        {
            Hide = 0,
            ShowNormal = 1,
            ShowMinimized = 2,
            ShowMaximized = 3,
            Maximize = 3,
            ShowNormalNoActivate = 4,
            Show = 5,
            Minimize = 6,
            ShowMinNoActivate = 7,
            ShowNoActivate = 8,
            Restore = 9,
            ShowDefault = 10,
            //Minimizes a window, even if the thread that owns the window is hung. This flag should only be used when minimizing windows from a different thread. 
            ForceMinimized = 11
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled is not set, so the exception still counts as unhandled once the box is
            // closed.
            MessageBox.Show(e.Exception.ToString());
        }
    }
}
