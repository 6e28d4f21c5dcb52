/*
 * Event reporting whether logoff succeeded or failed, using its own two-value Status enum rather
 * than the authentication Status.
 */
namespace sydeTix.GISEvents
{
    public class GisLogoffNotificationEvent : GisAbstractNotificationEvent
    {
        public enum Status { Success, Failure }
        public Status LogoffStatus { get; private set; }

        public GisLogoffNotificationEvent(Status logoffStatus)
        {
            LogoffStatus = logoffStatus;
        }
    }
}
