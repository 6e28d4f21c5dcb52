/*
 * Carries a UI process id and an initialized flag, both readonly fields set once in the
 * constructor.
 */
using sydeTix.EventDispatchAndSink;

namespace sydeTix.MobilityService.Events
{
    public class UIAvailableEvent : AbstractMobilityEngineEvent
    {
        public readonly int ProcessId;
        public readonly bool Initialized;

        public UIAvailableEvent(int processId, bool initialized)
        {
            this.ProcessId = processId;
            this.Initialized = initialized;
        }
    }
}
