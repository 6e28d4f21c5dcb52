using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace iMobility.Util
{
    /// <summary>
    /// Gives the client's unused memory back to Windows: every five minutes the process's working
    /// set is trimmed (SetProcessWorkingSetSize with -1, -1).
    /// </summary>
    public static class MemoryTrimmer
    {
        static readonly TimeSpan Interval = TimeSpan.FromMinutes(5);
        static Timer _timer;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr minimumWorkingSetSize, IntPtr maximumWorkingSetSize);

        public static void Start()
        {
            if (_timer == null)
            {
                _timer = new Timer(o => Trim(), null, Interval, Interval);
            }
        }

        static void Trim()
        {
            try
            {
                using (var process = Process.GetCurrentProcess())
                {
                    SetProcessWorkingSetSize(process.Handle, new IntPtr(-1), new IntPtr(-1));
                }
            }
            catch (Exception)
            {
                // Not on Windows: nothing to trim.
            }
        }
    }
}
