/*
 * Event argument carrying a single EnumProvisionProgress value, settable without checks.
 */
using sydeTix.EventDispatchAndSink;
using sydeTix.Constants;

namespace sydeTix.EngineDefinitions
{
    public class ProvisionProgressEventArg:AbstractTransactionEvent, IBaseEventArg
    {
        public EnumProvisionProgress ProvisionProgress { set; get; }
    }
}
