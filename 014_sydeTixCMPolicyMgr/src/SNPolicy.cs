/*
 * Selection policy that applies its action to each candidate network meeting its criteria.
 * Initialize requires both a built criteria and an action from SNPolicyActionsFactory. Execute
 * walks the network list and sets CurrentNetwork on the shared parameters to one network at a
 * time. It checks each network with IsCriteriaMet and, on success, runs the action through
 * ExecuteActions with the same parameters.
 */
namespace sydeTix.CMPolicyMgr
{
    using System;
    using System.Collections.Generic;
    using sydeTix.Constants;
    using sydeTix.BasicStructs;
    using sydeTix.Logger;
    using sydeTix.ConfigMgr;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.EngineDefinitions;
    using sydeTix.MobilityServiceDataAccess;

    /// <summary>
    /// Policy Class represents a Selection Policy derived from the Configuration manager
    /// and handles CriteriaType and ActionType
    /// </summary>
    public class SNPolicy : AbsPolicy, ISNPolicy
    {
        public SNPolicy() :
            base()
        {
        }

        /// <summary>
        /// Initialize the Policy class object
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public override bool Initialize(Policy p)
        {
            _policy = p;
            _policyCriteria = CriteriaFactory.GetCriteria(p.Criteria);
            if (_policyCriteria == null)
            {
                _log.Info("Creteria is not available for Policy event: {0}", p.Event.ToString());
                return false;
            }

            _action = SNPolicyActionsFactory.GetAction(p.ActionList);
            if (_action == null)
            {
                _log.Info("Action is not available for Policy event : {0}", p.Event.ToString());
                return false;
            }
            _log.Info("Initialization completed for Policy event : {0}", p.Event.ToString());
            return true;
        }

        public bool Execute(ref CCParams networkParams)
        {
            bool ret = false;
            // Cleared first, so a null list leaves no network from an earlier call selected.
            networkParams.CurrentNetwork = null;

            if (networkParams.NetworkList == null)
                return ret;

            List<sydeTix.EngineDefinitions.OpenMobileNetwork> unSelectedList = new List<sydeTix.EngineDefinitions.OpenMobileNetwork>();
            // Iterating over a copy keeps the loop valid if an action changes
            // networkParams.NetworkList during it.
            unSelectedList.AddRange(networkParams.NetworkList);

            foreach (sydeTix.EngineDefinitions.OpenMobileNetwork n in unSelectedList)
            {
                networkParams.CurrentNetwork = n;
                if (IsCriteriaMet(ref networkParams))
                {
                    // Each network that meets the criteria overwrites ret, so the result is the
                    // action's result for the last such network. With A, B and C where A and C
                    // pass, A's true is replaced by C's false.
                    ret = ExecuteActions(ref networkParams);
                }
            }

            return ret;
        }

        internal bool ExecuteActions(ref CCParams networkParams)
        {
            bool ret = false;
            if (_action != null)
            {
                IActionSNPolicy a = _action as IActionSNPolicy;
                // An action that isn't an IActionSNPolicy is skipped and counts as false.
                if (a != null)
                {
                    ret = a.Execute(ref networkParams);
                }
            }

            return ret;
        }

        internal bool IsCriteriaMet(ref CCParams networkParams)
        {
            bool ret = true;
            if (_policyCriteria != null)
            {
                if (!_policyCriteria.IsSatisfied(networkParams))
                {
                    ret = false;
                    return ret;
                }
            }
            // If the policy holds a condition or logical node that could not be built, return false
            else if (_policy.Criteria != null && _policy.Criteria.Item != null)
            {
                // Reached only when no criteria were built. A Condition or LogicalNodeType in the
                // raw policy means its criteria couldn't be built, so the network is rejected; any
                // other item, or none, lets it pass.
                if ((_policy.Criteria.Item is Condition)
                    || (_policy.Criteria.Item is LogicalNodeType))
                {
                    _log.Info("Creteria is not available for policy");
                    ret = false;
                    return ret;
                }
            }

            return ret;
        }
    }
}
