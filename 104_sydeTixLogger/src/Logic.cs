using System;
using System.Diagnostics;
using System.Threading;

namespace sydeTix.Logger
{
    /// <summary>
    /// Checks of the program's own logic. A failed check is written to the log with the stack
    /// that led to it; the caller goes on (nothing is thrown).
    /// </summary>
    public static class Logic
    {
        private static readonly AppLog _log = new AppLog("`Logic: ", true, 1);

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                _log.Error("ASSERT failed\r\n{0}", new StackTrace(1, true));
            }
        }

        public static void Assert(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                _log.Error("ASSERT failed: {0}\r\n{1}", AppLog.Format(format, args), new StackTrace(1, true));
            }
        }

        public static void Fail(string format, params object[] args)
        {
            _log.Error("FAIL: {0}\r\n{1}", AppLog.Format(format, args), new StackTrace(1, true));
        }

        public static void Warning(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                _log.Warning("{0}", AppLog.Format(format, args));
            }
        }

        /// <summary>
        /// Notes a point the program passed, when the condition does not hold.
        /// </summary>
        public static void Track(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                _log.Info("TRACK: {0}", AppLog.Format(format, args));
            }
        }

        /// <summary>
        /// Fails when called on a UI thread, which is one that runs a WinForms or WPF message
        /// loop and so has that loop's synchronization context (known by its name, so the logger
        /// needs neither library); other contexts, such as the engine's own, are no UI thread.
        /// </summary>
        public static void AssertNonUiThread()
        {
            var context = SynchronizationContext.Current;
            string contextType = context != null ? context.GetType().FullName : null;
            if (contextType == "System.Windows.Forms.WindowsFormsSynchronizationContext"
                || contextType == "System.Windows.Threading.DispatcherSynchronizationContext")
            {
                _log.Error("ASSERT failed: must not be called on the UI thread '{0}'\r\n{1}", Thread.CurrentThread.Name, new StackTrace(1, true));
            }
        }
    }
}
