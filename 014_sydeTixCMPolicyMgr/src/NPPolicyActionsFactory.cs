using System;
using sydeTix.ConfigMgr;
using sydeTix.Logger;


namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// This factory class is used to create the Action Object from 
    /// the configured methods.
    /// </summary>
    class NPPolicyActionsFactory
    {
        /// <summary>
        /// This method constructs the Action Interface and initializes it with the configured methods. 
        /// </summary>
        /// <param name="m">Configured methods</param>   
        /// <returns>Returns the constructed Action Interface object.</returns>
        public static IActionNPPolicy GetAction(Method[] m)
        {
            // The log is only used on the failure path below.
            IAppLog log = new AppLog("`CMP: ", true);
            // A null method array yields null rather than an empty action.
            if (m != null)
            {
                IActionNPPolicy action;
                action = new ActionNPPolicy();
                if (action.Initialize(m))
                {
                    return action;
                }
            }
            // Reached when m is null or Initialize fails; callers must check for a null action.
            log.Info("Error in getting action information");
            return null;
        }
    }
}
