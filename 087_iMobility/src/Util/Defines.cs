using System.Diagnostics;

namespace iMobility.Util
{
    /// <summary>
    /// Values of this process that the client logs and passes on: its id and name.
    /// </summary>
    public static class Defines
    {
        static Defines()
        {
            using (var process = Process.GetCurrentProcess())
            {
                ProcessId = process.Id;
                ProcessName = process.ProcessName;
            }
        }

        public static int ProcessId { get; private set; }

        public static string ProcessName { get; private set; }
    }
}
