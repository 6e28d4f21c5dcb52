using System;
using System.Diagnostics;

namespace sydeTix.talnoDor
{
    class dravaZoAppMonitor
    {
        static void Main(string[] args)
        {
            // Only the first argument is checked, in any letter case. Any other argument runs the
            // monitor.
            if(null != args && args.Length >0 
                        && args[0].ToLower().Equals("/exit"))
            {
                TerminateUtil();
                return;
            }
            ApplicationMonitor monitor = new ApplicationMonitor();
            monitor.Start();
        }
        /// <summary>
        /// Kills every process named "talnoDor" except this one. A process that has already exited
        /// or cannot be killed is skipped.
        /// </summary>
        private static void TerminateUtil()
        {
            Process self = Process.GetCurrentProcess();
            Process[] util = Process.GetProcessesByName("talnoDor");
            foreach (Process p in util)
            {
                try
                {
                    if (p.Id != self.Id)
                        p.Kill();
                }
                catch (Exception)
                { }
            }
        }
    }
}
