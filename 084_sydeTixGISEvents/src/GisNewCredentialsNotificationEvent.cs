/*
 * Event carrying a user name, password and domain as plain strings. The constructor assigns each
 * once, and any code holding the event can read them.
 */
namespace sydeTix.GISEvents
{
    public class GisNewCredentialsNotificationEvent : GisAbstractNotificationEvent
    {
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public string Domain { get; private set; }

        public GisNewCredentialsNotificationEvent(string userName, string password, string domain)
        {
            UserName = userName;
            Password = password;
            Domain = domain;
        }
    }
}
