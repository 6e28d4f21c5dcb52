using ConflictDetection;
using ConflictDetectionOsSupport;
using sydeTix.Logger;

namespace ConflictDetectionDemo
{
    /// <summary>
    /// The demo runs in the user's session, so a user process is started here directly.
    /// </summary>
    public class UserContext : IUserContext
    {
        private readonly IAppLog _log;

        public UserContext(IAppLog log)
        {
            _log = log;
        }

        bool IUserContext.StartProcess(string processName, string args)
        {
            new OsSupport(_log).StartProcess("  + Action: ", processName, args);
            return true;
        }
    }
}
