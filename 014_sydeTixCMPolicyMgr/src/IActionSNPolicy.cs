/*
 * Action with one hook; ref lets Execute replace the caller's networkParams.
 */
namespace sydeTix.CMPolicyMgr
{
    public interface IActionSNPolicy : IAction
    {
        bool Execute(ref CCParams networkParams);

    }
}
