/*
 * Event holding four strings about a login: a login URL, an abort URL, an access location and a
 * location name. The constructor sets each one, and outside code can only read them.
 */
namespace sydeTix.GISEvents
{
    public class GisAuthNotificationEvent : GisAbstractNotificationEvent
    {
        public string LoginURL { get; private set; }
        public string AbortLoginURL { get; private set; }
        public string AccessLocation { get; private set; }
        public string LocationName { get; private set; }

        public GisAuthNotificationEvent(string loginURL, string abortLoginURL, string accessLocation, string locationName)
        {
            LoginURL = loginURL;
            AbortLoginURL = abortLoginURL;
            AccessLocation = accessLocation;
            LocationName = locationName;
        }
    }
}
