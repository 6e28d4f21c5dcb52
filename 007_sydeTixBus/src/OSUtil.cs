using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace sydeTix.Bus
{
    public static class OSUtil
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetProcessWorkingSetSize(IntPtr hProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);

        /// <summary>
        /// Collects garbage and, on Windows, lets the OS page out the process's working set.
        /// </summary>
        public static void TrimWorkingSet()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using (Process me = Process.GetCurrentProcess())
                {
                    SetProcessWorkingSetSize(me.Handle, new IntPtr(-1), new IntPtr(-1));
                }
            }
        }

        /// <summary>
        /// Splits a command line into the program and the rest. A quoted program name loses its
        /// quotes: "\"C:\a b\x.exe\" /q" gives "C:\a b\x.exe" and "/q".
        /// </summary>
        public static void SplitCommandLine(string cli, out string exec_name, out string parameter)
        {
            string line = cli.Trim();
            int end;
            if (line.StartsWith("\""))
            {
                end = line.IndexOf('"', 1);
                if (end < 0)
                    end = line.Length;
                exec_name = line.Substring(1, Math.Max(0, end - 1));
                end = Math.Min(end + 1, line.Length);
            }
            else
            {
                end = line.IndexOfAny(new char[] { ' ', '\t' });
                if (end < 0)
                    end = line.Length;
                exec_name = line.Substring(0, end);
            }
            parameter = line.Substring(end).Trim();
        }
    }
}
