/*
 * Chooses a group policy refresh handler by the Windows major version and runs it synchronously.
 */
using sydeTix.Logger;
using sydeTix.Constants;

namespace sydeTix.LogonPolicy
{
    internal class GroupPolicy : IGroupPolicy
    {
        #region Create/Destory

        private GroupPolicy() { }

        public GroupPolicy(IAppLog log)
        {
            _log = log;
        }

        #endregion


        public void Execute()
        {
            var os = System.Environment.OSVersion;

            IGroupPolicy groupPolicyHandler;
            // XP and Server 2003 report major version 5, so they take the XP handler. Vista and
            // later report 6 or higher; for example, 6.1 selects GroupPolicyVistaPlus.
            if (os.Version.Major <= 5)
            {
                //XP
                groupPolicyHandler = new GroupPolicyXP(_log);
            }
            else
            {
                groupPolicyHandler = new GroupPolicyVistaPlus(_log);
            }

            groupPolicyHandler.Execute();
        }

        #region members
        private readonly IAppLog _log;
        #endregion
    }
}
