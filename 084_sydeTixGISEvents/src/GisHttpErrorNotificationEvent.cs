/*
 * Event carrying a text reason for an HTTP failure, set once through the constructor.
 */
namespace sydeTix.GISEvents
{
    public class GisHttpErrorNotificationEvent : GisAbstractNotificationEvent
    {
        public string FailureReason { get; private set; }

        public GisHttpErrorNotificationEvent(string reason)
        {
            FailureReason = reason;
        }
    }
}
