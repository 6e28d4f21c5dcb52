using System;
using sydeTix.ConfigMgr;
using sydeTix.Logger;


namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// This factory class is used to create the Action Object from 
    /// the configured methods.
    /// </summary>
    class CostControlActionsFactory
    {
        /// <summary>
        /// This method constructs the Action Interface and initializes it with the configured methods. 
        /// </summary>
        /// <param name="m">Configured methods</param>   
        /// <returns>Returns the constructed Action Interface object.</returns>
        public static IActionConstControl GetAction(Method[] m)
        {
            // The log is only used on the failure path below.
            IAppLog log = new AppLog("`CMP: ", true);
            // A null method array returns null here, although Initialize itself would accept null
            // and give an empty action.
            if (m != null)
            {
                IActionConstControl action;
                action = new ActionCostControl();
                if (action.Initialize(m))
                {
                    return action;
                }
            }
            // Reached when m is null or Initialize returns false; callers must handle a null
            // action.
            log.Info("Error in getting action information");
            return null;
        }
    }
}
