/*
 * Event argument carrying a Command string and a TargetProcessId; its CommandTransactionId is
 * fixed once, at construction, from a counter shared across all instances.
 */
using System.Threading;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.EngineDefinitions
{
    public class PluginPipeArg : AbstractTransactionEvent, IBaseEventArg
    {
        static int _lastCommandTransactionId;

        public PluginPipeArg()
        {
            // Interlocked.Increment keeps ids unique across threads, and the first instance gets
            // 1.
            CommandTransactionId = Interlocked.Increment(ref _lastCommandTransactionId);
        }

        public override string Name => GetType().Name;

        public string Command { get; set; }
        public int CommandTransactionId { get; private set; }
        public int TargetProcessId { get; set; }
    }
}
