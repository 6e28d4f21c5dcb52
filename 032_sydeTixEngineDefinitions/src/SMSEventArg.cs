/*
 * SMSEventArg is an event carrying only a name string. SMSContent holds one message's phone
 * number, text, timestamp string, index and new-message flag, all without checks.
 */
using System;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public class SMSEventArg: AbstractTransactionEvent, IBaseEventArg
    {
        public string SMSEventName
        {
            get;
            set;
        }
    }

    public class SMSContent
    {
        public bool IsNewMessage { get; set; }
        public string PhoneNumber { get; set; }
        public string Message { get; set; }
        public string TimeStamp { get; set; }
        public ushort MessageIndex { get; set; }
    }
}
