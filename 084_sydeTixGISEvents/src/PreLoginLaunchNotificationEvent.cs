/*
 * Pre-login launch event carrying a method string, two URLs and a retry limit, with a null logoff
 * URL and an empty redirection URL. Both URLs pass through PrependProtocol before they are stored,
 * so the setters only ever receive normalised URLs.
 */
using System;

namespace sydeTix.GISEvents
{
    public class PreLoginLaunchNotificationEvent : GisAuthStatusNotificationEvent
    {
        public string PreLoginMethod { get; protected set; }
        public string PreLoginUrl { get; protected set; }
        public string PreLoginResultsUrl { get; protected set; }
        public int PreLoginRetryLimit { get; protected set; }

        public PreLoginLaunchNotificationEvent(Status authenticationStatus, string preLoginMethod, string preLoginUrl, string preLoginResultsUrl, int preLoginRetryLimit)
            : base(authenticationStatus, null, "")
        {
       	    PreLoginMethod = preLoginMethod;
            PreLoginUrl = PrependProtocol(preLoginUrl);
			PreLoginResultsUrl = PrependProtocol(preLoginResultsUrl);
            PreLoginRetryLimit = preLoginRetryLimit;
        }

        private static string PrependProtocol(string url)
        {
            // Null and empty input is returned as given. Whitespace-only input trims to an empty
            // string and is returned empty rather than prefixed.
            if(!string.IsNullOrEmpty(url))
            {
                url = url.Trim();
                if(!string.IsNullOrEmpty(url))
                {
                    url = (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) ? url : "http://" + url;
                }
            }
            return url;
        }
    }
}
