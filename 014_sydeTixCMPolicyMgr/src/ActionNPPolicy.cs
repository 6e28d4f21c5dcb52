using sydeTix.Constants;
using sydeTix.ConfigMgr;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// Runs the configured methods at two points, on scan and on connect, each time in configured
    /// order.
    /// </summary>
    internal class ActionNPPolicy : AbsAction, IActionNPPolicy
    {
        public ActionNPPolicy()
        {

        }
        /// <summary>
        /// This methods execute on each of the method which is configured as the part of the policyMgr.
        /// 
        /// This will run the Execute on each of the action of the method in the method list,
        /// 
        /// </summary>
        /// <returns></returns>
        public bool ExecuteOnScan(ref CCParams networkParams)
        {
            // Only the last method's result survives; earlier return values are discarded, and an
            // empty list gives false.
            bool ret = false;
            if (this._methodsList == null)
            {
                return ret;
            }
            // Execute all methods
            foreach (IMethodNPPolicy method in this._methodsList)
            {
                // Each method receives networkParams by ref and may swap it for the following
                // methods.
                ret = method.ExecuteOnScan(ref networkParams);
            }
            return ret;
        }
        public bool ExecuteOnConnect(ref CCParams networkParams)
        {
            // Same rule as the scan pass: the last method's result wins, and no methods means
            // false.
            bool ret = false;
            if (this._methodsList == null)
            {
                return ret;
            }
            // Execute all methods
            foreach (IMethodNPPolicy method in this._methodsList)
            {
                ret = method.ExecuteOnConnect(ref networkParams);
            }
            return ret;
        }
    }
}
