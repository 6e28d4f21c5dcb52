/*
 * Event with no data, told apart from other events only by its type.
 */
namespace sydeTix.GISEvents
{
    public class GisBadCredentialsNotificationEvent : GisAbstractNotificationEvent
    {
    }
}
