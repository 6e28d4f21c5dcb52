/*
 * Writes one log entry listing the thread behind each task the task manager returns, showing its
 * ID, name, liveness, state, background flag and thread-pool flag in fixed-width columns.
 */
using System;
using System.Text;
using System.Linq;
using System.Threading;
using sydeTix.Logger;

namespace sydeTix.EventDispatchAndSink
{
    public class MobilityEngineTaskLogger : IMobilityEngineTaskLogger
    {
        private IAppLog _log;
        private MobilityEngineTaskManager _taskMgr;

        public MobilityEngineTaskLogger(IAppLog log)
        {
            _log = log;
            _taskMgr = MobilityEngineTaskManager.Instance;
        }

        public void PrintThreads()
        {
            var tasks = _taskMgr.Get<MobilityEngineTask>(true);
            var sb = new StringBuilder();
            sb.Append("\n");
            sb.Append("MobilityEnginetasks\n");
            sb.Append("===================\n");
            foreach (var t in tasks)
            {
                try
                {
                    // If a task's thread details cannot be read, the error is logged and that task
                    // is skipped, so the rest of the table is still written.
                    var th = t.Thread;
                    var tid = th.ManagedThreadId;
                    var tname = th.Name;
                    var tisAlive = th.IsAlive;
                    var tstate = th.ThreadState;
                    var tisbgnd = th.IsBackground;
                    var tisthrd = th.IsThreadPoolThread;
                    // Negative widths left-align each value: {1, -32} pads the name with spaces to
                    // 32 characters.
                    sb.AppendFormat("ID={0, -2} Name={1, -32} IsAlive={2, -5} State={3, -16} IsBackground={4, -5} IsThreadPool={5, -5}\n",
                        tid, tname, tisAlive, tstate, tisbgnd, tisthrd);
                }
                catch (Exception e)
                {
                    _log.Info(e);
                }
            }
            sb.Append("===================\n");
            _log.Info(sb.ToString());
        }
    }
}
