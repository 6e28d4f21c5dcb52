/*
 * Entry point: initializes the assembly loader before any form code runs, then runs the conflict
 * monitor form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace ConflictMonitoring
{
    static class ConflictMonitor
    {
        [STAThread]
        static void Main()
        {
            sydeTix.AssemblyLoader.Init();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ConflictMonitorForm());
        }
    }
}
