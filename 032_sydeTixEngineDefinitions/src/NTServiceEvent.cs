/*
 * An event carrying one EnumServiceEvent value in Message. Name returns the runtime type name, so
 * a subclass reports its own class name.
 */
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.EngineDefinitions
{
    public class NTServiceEvent : AbstractTransactionEvent
    {
        protected EnumServiceEvent message;

        public override string Name
        {
            get
            {
                return this.GetType().Name;
            }
        }

        public EnumServiceEvent Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }
    }
}
