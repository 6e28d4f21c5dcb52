using System.Linq;

namespace sydeTix.Logger
{
    /// <summary>
    /// Writes a caption to a log together with the managed threads alive at that moment.
    /// </summary>
    public class ThreadsLogger
    {
        private readonly IAppLog _log;

        public ThreadsLogger(IAppLog log)
        {
            _log = log;
        }

        public void Print(string caption)
        {
            var threads = ManagedThread.GetThreadNames().ToArray();
            _log.Info("{0} ({1} threads: {2})", caption, threads.Length, string.Join(", ", threads));
        }
    }
}
