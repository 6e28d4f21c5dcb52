/*
 * Event for a captcha launch status that adds a poll URL and a captcha URL, and always passes an
 * empty redirection URL to its base.
 */
namespace sydeTix.GISEvents
{
    public class CaptchaAuthStatusLaunchNotificationEvent : GisAuthStatusNotificationEvent
    {
        public string PollUrl { get; private set; }
        public string CaptchaUrl { get; private set; }

        public CaptchaAuthStatusLaunchNotificationEvent(Status authenticationStatus, string logoffUrl, string pollUrl, string captchaUrl)
            : base(authenticationStatus, logoffUrl, "")
        {
            PollUrl = pollUrl;
            CaptchaUrl = captchaUrl;
        }
    }
}
