using System.Collections.Generic;
using sydeTix.ConfigMgr;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// This method will inform used about the current situation
    /// </summary>
    internal class MethodAskUser : AbstractMethodCostControl
    {
        public MethodAskUser()
        {
        }

        /// <summary>
        /// Execute the method
        /// </summary>
        /// <param name="networkParams"></param>
        /// <param name="alerts">List to user alerts</param>
        /// <returns></returns>
        public override bool Execute(CCParams networkParams, ref List<UserAlerts> alerts)
        {
            bool retVal= true;

            //get the user alerts message
            string message = GetParamValue(PARAMNAME_USER_MESSAGE);
            // An empty or missing message adds no alert, but the method still returns true.
            if (!string.IsNullOrEmpty(message))
            {
                CCUtils.AddAlertMessage(networkParams, ref alerts, message, GetMethodType(), false);
            }

            return retVal;
        }
    }
}
