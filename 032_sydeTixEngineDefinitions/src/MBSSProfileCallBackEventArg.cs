/*
 * Serializable event argument for a profile callback: its name, an integer Error, and the cause
 * code and category as strings, all freely settable.
 */
using System;
using sydeTix.EventDispatchAndSink;
namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public class MBSSProfileCallBackEventArg:AbstractTransactionEvent, IBaseEventArg
    {
        public String MBSSProfileCallbackEventName { get; set; }

        public int Error { get; set; }

        public String CauseCode { get; set; }

        public String Category { get; set; }
    }
}
