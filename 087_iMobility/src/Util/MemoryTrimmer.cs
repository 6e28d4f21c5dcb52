using System;
using System.Threading;
using sydeTix.Bus;

namespace iMobility.Util
{
    /// <summary>
    /// Gives the client's unused memory back to Windows: every five minutes the process's working
    /// set is trimmed (the bus's OSUtil.TrimWorkingSet).
    /// </summary>
    public static class MemoryTrimmer
    {
        static readonly TimeSpan Interval = TimeSpan.FromMinutes(5);
        static Timer _timer;

        public static void Start()
        {
            if (_timer == null)
            {
                _timer = new Timer(o => OSUtil.TrimWorkingSet(), null, Interval, Interval);
            }
        }
    }
}
