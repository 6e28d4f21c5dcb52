/*
 * Serializable event argument carrying a callback event name, together with its cause code and
 * category as plain, unchecked strings.
 */
using System;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public class MBSSCallbackEventArg : AbstractTransactionEvent, IBaseEventArg
    {

        public String MBSSCallbackEventName { get; set; }

        public String CauseCode { get; set; }

        public String Category { get; set; }

    }
}
