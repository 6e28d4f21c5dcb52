/*
 * Groups connection-manager policy objects by the policy kind they implement, so callers can fetch
 * one kind through the indexer or every stored policy through Policies. Add sorts each object into
 * a list per EnumPolicyType. Unload and UnloadPoliciesByType call Uninitialize on the stored
 * policies and then empty their lists, but the keys stay in the dictionary.
 */
using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.ConfigMgr;
using sydeTix.CMPolicyMgr;


namespace sydeTix.ConnPolicy
{
    internal class PolicyCache
    {
        #region Privates
        private readonly IAppLog _log;
        private Dictionary<EnumPolicyType, List<ICMPolicyImpl>> _cache = new Dictionary<EnumPolicyType, List<ICMPolicyImpl>>();
        #endregion

        internal PolicyCache(IAppLog log)
        {
            _cache = new Dictionary<EnumPolicyType, List<ICMPolicyImpl>>();
            _log = log;
        }

        private void InternalAddPolicy(EnumPolicyType policyType, ICMPolicyImpl cmp)
        {
            if (!_cache.ContainsKey(policyType))
            {
                _cache[policyType] = new List<ICMPolicyImpl>();
            }
            _cache[policyType].Add(cmp);
        }

        /// <summary>
        /// Checks the interfaces in a fixed order: SN, then CostControl, then NP. An object
        /// implementing several of them is stored only under the first match, and an object
        /// matching none is logged and not stored.
        /// </summary>
        internal void Add(ICMPolicyImpl cmp)
        {
            if (cmp is ISNPolicy)
            {
                InternalAddPolicy(EnumPolicyType.SN, cmp);
                return;
            }
            if (cmp is ICostControlPolicy)
            {
                InternalAddPolicy(EnumPolicyType.CostControl, cmp);
                return;
            }
            if (cmp is INPPolicy)
            {
                InternalAddPolicy(EnumPolicyType.NP, cmp);
                return;
            }
            _log.Error("Unknown policy type, not adding to cache.");
        }

        /// <summary>
        /// Returns the cached list itself when the type is present, so changes the caller makes to
        /// it show up in the cache; an absent type yields a new empty list that is not stored.
        /// </summary>
        internal List<ICMPolicyImpl> this[EnumPolicyType type]
        {
            get
            {
                List<ICMPolicyImpl> policies = new List<ICMPolicyImpl>();
                if (_cache.ContainsKey(type))
                {
                    policies = _cache[type];
                }
                return policies;
            }
        }

        /// <summary>
        /// Builds a new combined list on each read, following the dictionary's key order.
        /// </summary>
        internal List<ICMPolicyImpl> Policies
        {
            get
            {
                List<ICMPolicyImpl> policies = new List<ICMPolicyImpl>();
                foreach (var type in _cache.Keys)
                {
                    if (_cache[type] != null)
                    {
                        policies.AddRange(_cache[type]);
                    }
                }
                return policies;
            }
        }

        internal void Unload()
        {
            foreach (var type in _cache.Keys)
            {
                UnloadPoliciesByType(type);
            }
        }

        internal void UnloadPoliciesByType(EnumPolicyType policyType)
        {
            if (_cache.ContainsKey(policyType))
            {
                foreach (var policy in _cache[policyType])
                {
                    policy.Uninitialize();
                }
                _cache[policyType].Clear();
            }
        }
    }
}
