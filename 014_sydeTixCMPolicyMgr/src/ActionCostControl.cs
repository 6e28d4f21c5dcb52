using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.ConfigMgr;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// Runs every configured cost-control method against the same alerts list, so each method sees
    /// alerts added by earlier ones.
    /// </summary>
    internal class ActionCostControl : AbsAction, IActionConstControl
    {
        public ActionCostControl()
        {

        }
        /// <summary>
        /// This methods execute on each of the method which is configured as the part of the policyMgr.
        /// 
        /// This will run the Execute on each of the action of the method in the method list,
        /// 
        /// </summary>
        /// <returns></returns>
        public bool Execute(CCParams networkParams, ref List<UserAlerts> alerts)
        {
            // Only the last method's result is returned; earlier results are overwritten, and an
            // empty list yields false.
            bool ret = false;
            if (this._methodsList == null)
            {
                return ret;
            }
            // Execute all methods
            foreach (IMethodCostControl method in this._methodsList)
            {
                ret = method.Execute(networkParams, ref alerts);
            }
            return ret;
        }
    }
}
