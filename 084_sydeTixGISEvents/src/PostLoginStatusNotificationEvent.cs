/*
 * Post-login status event with only a Status, a null logoff URL and an empty redirection URL.
 */
namespace sydeTix.GISEvents
{
    public class PostLoginStatusNotificationEvent : GisAuthStatusNotificationEvent
    {
        public PostLoginStatusNotificationEvent(Status authenticationStatus) : 
            base(authenticationStatus, null, "")
        {
        }
    }
}
