/*
 * Pre-login status event with a null logoff URL and an empty redirection URL. RetryCount stays 0
 * when the one-argument constructor is used, and the two-argument constructor sets it.
 */
namespace sydeTix.GISEvents
{
    public class PreLoginStatusNotificationEvent : GisAuthStatusNotificationEvent
    {
        public int RetryCount { get; private set; }

        public PreLoginStatusNotificationEvent(Status authenticationStatus) : 
            base(authenticationStatus, null, "")
        {
        }

        public PreLoginStatusNotificationEvent(Status authenticationStatus, int retryCount) : 
            base(authenticationStatus, null, "")
        {
            RetryCount = retryCount;
        }
    }
}
