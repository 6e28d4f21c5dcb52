/*
 * Captcha wait status event that adds a poll URL and always passes an empty redirection URL to its
 * base.
 */
namespace sydeTix.GISEvents
{
    public class CaptchaAuthStatusWaitNotificationEvent : GisAuthStatusNotificationEvent
    {
        public string PollUrl { get; private set; }

        public CaptchaAuthStatusWaitNotificationEvent(Status authenticationStatus, string logoffUrl, string pollUrl)
            : base(authenticationStatus, logoffUrl, "")
        {
            PollUrl = pollUrl;
        }
    }
}
