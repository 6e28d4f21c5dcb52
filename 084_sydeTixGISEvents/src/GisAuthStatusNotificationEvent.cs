/*
 * Base authentication status event holding a Status value, a logoff URL and a redirection URL. The
 * other status events here derive from it and reuse its Status enum and constructor.
 */
namespace sydeTix.GISEvents
{
    public class GisAuthStatusNotificationEvent : GisAbstractNotificationEvent
    {
        public enum Status
        {
            Unknown,
            Success,
            Failure,
            Wait,
            CaptchaLaunch,
            CaptchaWait,
            CaptchaMaxRetry,
            CheckAmIOn,
            CaptchaTimeout
        }
        public Status AuthenticationStatus { get; private set; }
        public string LogoffUrl { get; private set; }
        public string RedirectionUrl { get; private set; }

        /// <summary>
        /// If redirectionUrl is omitted it becomes an empty string. The pre-login and post-login
        /// events here pass null for logoffUrl.
        /// </summary>
        public GisAuthStatusNotificationEvent(Status authenticationStatus, string logoffUrl, string redirectionUrl = "")
        {
            AuthenticationStatus = authenticationStatus;
            LogoffUrl = logoffUrl;
            RedirectionUrl = redirectionUrl;
        }
    }
}
