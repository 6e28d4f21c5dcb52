/*
 * Network preference policy whose criteria may be absent. Initialize accepts a missing or
 * unbuildable criteria only for the DefaultProfile event, and it requires an action from
 * NPPolicyActionsFactory. ExecuteOnScan and ExecuteOnConnect both test the criteria against the
 * passed parameters. When the criteria pass or are absent, they let the action work on the
 * parameters by reference and return the action's result.
 */
namespace sydeTix.CMPolicyMgr
{
    using System;
    using sydeTix.Constants;
    using sydeTix.BasicStructs;
    using sydeTix.Logger;
    using sydeTix.ConfigMgr;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.EngineDefinitions;
    using sydeTix.MobilityServiceDataAccess;
    /// <summary>
    /// NPPolicy - Network Preference policy
    /// </summary>
    public class NPPolicy : AbsPolicy, INPPolicy
    {
        public NPPolicy() :
            base()
        {
        }

        public override bool Initialize(Policy p)
        {
            _policy = p;
            _policyCriteria = CriteriaFactory.GetCriteria(p.Criteria);
            
            // GetCriteria returns null both for a policy with no criteria and for one whose
            // criteria failed to build, so both cases reach this check.
            if (_policyCriteria == null)
            {
                if (EventType.DefaultProfile != p.Event)
                {
                    _log.Info("Ignoring default profile for event {0}, it is not supported for this type of event. ",p.Event.ToString());
                    return false;
                }
            }

            _action = NPPolicyActionsFactory.GetAction(p.ActionList);
            
            if (_action == null)
            {
                _log.Info("Action is not available for Policy event : {0}", p.Event.ToString());
                return false;
            }

            _log.Info("Initialization completed for Policy event : {0}", p.Event.ToString());

            return true;
        }

        public bool ExecuteOnScan(ref CCParams networkParams)
        {
            // False is also returned when the criteria reject the parameters, so callers can't
            // tell that case apart from the action returning false.
            bool ret = false;
            // Criteria can be null for a DefaultProfile policy, and then the action always applies.
            if (_policyCriteria == null || _policyCriteria.IsSatisfied(networkParams))
            {
                IActionNPPolicy a = _action as IActionNPPolicy;
                if (_action != null)
                {
                    ret = a.ExecuteOnScan(ref networkParams);

                }
            }
            return ret;
        }

        public bool ExecuteOnConnect(ref CCParams networkParams)
        {
            bool ret = false;
            if (_policyCriteria == null || _policyCriteria.IsSatisfied(networkParams))
            {
                IActionNPPolicy a = _action as IActionNPPolicy;
                if (_action != null)
                {
                    ret = a.ExecuteOnConnect(ref networkParams);

                }
            }
            return ret;
        }
    }

}
