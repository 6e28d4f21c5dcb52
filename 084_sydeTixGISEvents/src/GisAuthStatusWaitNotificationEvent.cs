/*
 * Authentication wait status event that adds a poll URL. Unlike the captcha wait event, it
 * forwards a redirection URL supplied by the caller to its base.
 */
namespace sydeTix.GISEvents
{
    public class GisAuthStatusWaitNotificationEvent : GisAuthStatusNotificationEvent
    {
        public string PollUrl { get; private set; }

        public GisAuthStatusWaitNotificationEvent(Status authenticationStatus, string logoffUrl, string pollUrl, string redirectionUrl)
            : base(authenticationStatus, logoffUrl, redirectionUrl)
        {
            PollUrl = pollUrl;
        }
    }
}
