/*
 * Abstract notification event categories, each a transaction event so it carries a TransactionId.
 * MBScanDeviceEvent is the only concrete type, and its public constructor takes its ID from the
 * shared sequence.
 */
using System;
using sydeTix.EventDispatchAndSink;
namespace sydeTix.EventDispatchAndSink
{
    [global::System.Serializable]
    public abstract class AbstractNotificationEvents : AbstractTransactionEvent
    {
        protected AbstractNotificationEvents()
        {
        }
		
    }
    
    public abstract class SMSNotificationEvent : AbstractNotificationEvents
    {
        protected SMSNotificationEvent()
        {
        }
    }

    public abstract class MBSSCallbackEvent : AbstractNotificationEvents
    {
        protected MBSSCallbackEvent()
        {

        }
    }

    public abstract class ScanDeviceEvent : AbstractNotificationEvents
    {
        protected ScanDeviceEvent()
        {
        }
    }

    public class MBScanDeviceEvent : ScanDeviceEvent
    {
        public MBScanDeviceEvent() { }
    }
}
