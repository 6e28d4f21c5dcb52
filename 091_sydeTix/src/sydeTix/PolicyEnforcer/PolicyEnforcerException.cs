using System;

namespace sydeTix.PolicyEnforcer
{
    /// <summary>
    /// Exceptions raised by the policy enforcer
    /// </summary>
    internal class PolicyEnforcerException : Exception
    {
        /// <summary>
        /// Carries no message or inner exception.
        /// </summary>
        public PolicyEnforcerException()
        { }
    }
}
