/*
 * Starts a process for the detector by sending the StartUserProcess bus command with the name and
 * arguments joined by spaces; the command's result is ignored and true is always returned.
 */
using System.Text;
using ConflictDetection;
using sydeTix.Logger;

namespace sydeTix.ConflictDetection
{
    public class UserContext : IUserContext
    {
        readonly IAppLog _log;

        public UserContext(IAppLog log)
        {
            _log = log;
        }

        bool IUserContext.StartProcess(string processName, string args)
        {
            var output = new StringBuilder();
            ConflictDetectorEPCmdProxy.Instance.ExecuteEPCmd(
                string.Format("sydeTix.ConflictDetector.StartUserProcess {0} {1}", processName, args));
            return true;
        }
    }
}
