using System.Linq;

using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.EPcmdHelper;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Forwards a user's answer to the client command interface; it keeps no state.
    /// </summary>
    public class UserAcceptanceRecorder
    {
        /// <summary>
        /// User acceptance from sydeTix.ConnMgr and Utility
        /// 
        /// IMPORTANT NOTE: Modifying this is an error, NEVER modify the result code.
        /// TCM and Utility are just passing the result to appropriate cmd.
        /// </summary>
        /// <param name="source">Event source if sydeTix.ConnMgr or Utility.</param>
        /// <param name="acceptType">Actually what the user do.</param>
        /// <returns>Returns successful or not.</returns>
        public static bool CreateUserAcceptanceRecord(EnumUserAcceptanceSource source, EnumUserAccepted acceptType)
        {
            bool result = false;
            string cmd = string.Empty;
            string outputStr = string.Empty;

            // Only update notifications produce a command; Utility and unknown sources leave cmd
            // empty and return false without executing anything.
            switch (source)
            {
                case EnumUserAcceptanceSource.SoftwareUpdate:
                    // The enum member name is passed verbatim as the argument, so renaming members
                    // changes the command text.
                    cmd = string.Format("{0} {1}", "sydeTix.ConnManager.CreateSoftwareUpdateAcceptanceRecord", 
                        acceptType.ToString());
                    break;

                case EnumUserAcceptanceSource.Utility:
                    break;

                default:
                    break;
            }

            if (!string.IsNullOrEmpty(cmd))
            {
                int resultCode = EPCmdProxy.Instance.ExecuteEPCmd(cmd, out outputStr);

                // Only exit code 0 counts as success; the command output is ignored.
                if (resultCode == 0)
                {
                    result = true;
                }
            }

            return result;
        }
    }
}
