/*
 * Policy action contract: built from a Method array, stopped with a reason, then uninitialized,
 * each reporting success as a bool.
 */
using sydeTix.ConfigMgr;
using sydeTix.Constants;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// Interface - IAction
    /// </summary>
    public interface IAction
    {
        bool Initialize(Method[] m);
        bool Stop(EnumPolicyStopReason reason);
        bool Uninitialize();
    }
}
