/*
 * Action with two hooks returning bool; ref lets each replace the caller's networkParams.
 */
namespace sydeTix.CMPolicyMgr
{
    public interface IActionNPPolicy : IAction
    {
        bool ExecuteOnScan(ref CCParams networkParams);

        bool ExecuteOnConnect(ref CCParams networkParams);

    }
}
