/*
 * Event carrying the next URL produced by a lookup, set once in the constructor.
 */
namespace sydeTix.GISEvents
{
    public class GisLookupNotificationEvent : GisAbstractNotificationEvent
    {
        public string NextUrl { get; private set; }
        public GisLookupNotificationEvent(string nextUrl)
        {
            NextUrl = nextUrl;
        }
    }
}
