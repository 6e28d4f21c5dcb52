/*
 * Captcha status event that adds no fields and always gives its base an empty redirection URL.
 */
namespace sydeTix.GISEvents
{
    public class CaptchaAuthStatusNotificationEvent : GisAuthStatusNotificationEvent
    {
        public CaptchaAuthStatusNotificationEvent(Status authenticationStatus, string logoffUrl)
            : base(authenticationStatus, logoffUrl, "")
        {
        }
    }
}
