using sydeTix.Constants;
using sydeTix.ConfigMgr;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// Runs the configured network-selection methods in order on a shared, by-ref parameter object.
    /// </summary>
    internal class ActionSNPolicy : AbsAction, IActionSNPolicy
    {
        public ActionSNPolicy()
        {

        }
        /// <summary>
        /// This methods execute on each of the method which is configured as the part of the policyMgr.
        /// 
        /// This will run the Execute on each of the action of the method in the method list,
        /// 
        /// </summary>
        /// <returns></returns>
        public bool Execute(ref CCParams networkParams)
        {
            // The result is that of the last method only; no methods means false.
            bool ret = false;
            if (this._methodsList == null)
            {
                return ret;
            }
            // Execute all methods
            foreach (IMethodSNPolicy method in this._methodsList)
            {
                // Passing by ref lets a method replace the parameter object seen by every later
                // method.
                ret = method.Execute(ref networkParams);
            }
            return ret;
        }
    }
}
