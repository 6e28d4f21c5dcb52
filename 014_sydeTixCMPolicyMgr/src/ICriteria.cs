using System.Collections.Generic;
using sydeTix.ConfigMgr;

namespace sydeTix.CMPolicyMgr
{
    public interface ICriteria
    {
        // returns true if the criteria is satisfied, false otherwise
        bool IsSatisfied(CCParams networkParams);

        /// <summary>
        /// Lets a criteria release what it holds when its policy is torn down.
        /// </summary>
        bool Uninitialize();
    }

    internal interface IMethod
    {
        // For all methods
        bool Initialize(MethodParameter[] parameters, MethodType mt);

        /// <summary>
        /// Stop takes only a reason; unlike a policy's Stop, a method gets no media type.
        /// </summary>
        bool Stop(sydeTix.Constants.EnumPolicyStopReason reason);

        /// <summary>
        /// Reports the MethodType given to Initialize, so callers can tell which kind of method
        /// this is.
        /// </summary>
        MethodType GetMethodType();

    };

    /// <summary>
    /// Method implementation for cost control policies
    /// </summary>
    internal interface IMethodCostControl : IMethod
    {
        bool Execute(CCParams networkParams, ref List<UserAlerts> alerts);
    };

    /// <summary>
    /// Method implementation for Session Aware policies
    /// </summary>
    internal interface IMethodSessionTimeout
    {
        // Session aware policy implementations implement this method
        void PerformSessionTimeout();
    };

    /// <summary>
    /// Method implementation for Network Preference policies
    /// </summary>
    internal interface IMethodNPPolicy : IMethod
    {
        /// <summary>
        /// Both NP hooks take the parameters by ref, so changes made on scan or connect reach the
        /// caller.
        /// </summary>
        bool ExecuteOnScan(ref CCParams networkParams);

        bool ExecuteOnConnect(ref CCParams networkParams);

    };

    /// <summary>
    /// Method implementation for Service Navigation policies
    /// </summary>
    internal interface IMethodSNPolicy : IMethod
    {
        bool Execute(ref CCParams networkParams);

    };


    public interface INPPolicy : ICMPolicyImpl
    {
        bool ExecuteOnScan(ref CCParams networkParams);

        bool ExecuteOnConnect(ref CCParams networkParams);
    };

    public interface ISNPolicy : ICMPolicyImpl
    {
        bool Execute(ref CCParams networkParams);

    };


    internal interface IOperator
    {
        /// <summary>
        /// Operands are untyped objects; each operator decides how to compare them.
        /// </summary>
        bool Execute(object loperand, object roperand);
    };

    internal interface IVariable
    {
        /// <summary>
        /// A variable reads its value out of the network parameters and always yields it as a
        /// string.
        /// </summary>
        string GetValue(CCParams networkParams);
    };
}
