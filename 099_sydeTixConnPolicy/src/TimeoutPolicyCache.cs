/*
 * Holds timeout policies in two lookups, one keyed by TimeoutType and one keyed by network SSID,
 * which UpdatePolicies fills together and the Get methods read. Both dictionaries are static, so
 * every instance reads and replaces the same data, and each UpdatePolicies call discards what an
 * earlier call stored. Util turns retry entries into plain timeout arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.Logger;
using sydeTix.ConfigMgr;
using sydeTix.CMPolicyMgr;


namespace sydeTix.ConnPolicy
{
    internal class TimeoutPolicyCache
    {
        #region Privates
        /// <summary>
        /// Static, so shared by all instances; keeps at most one Timeout per TimeoutType, the first
        /// one UpdatePolicies sees.
        /// </summary>
        static Dictionary<TimeoutType, Timeout> _policiesByEvent = new Dictionary<TimeoutType, Timeout>();
        /// <summary>
        /// Maps each SSID to every TimeoutNetwork entry listed for it across all policies, so one
        /// SSID can collect entries from several timeout types.
        /// </summary>
        static Dictionary<string, List<TimeoutNetwork>> _policiesByNetwork = new Dictionary<string, List<TimeoutNetwork>>();

        internal static class Util
        {
            /// <summary>
            /// Copies each retry's Timeout in array order, so retries of 5 and 10 give [5, 10];
            /// null input gives null, and an empty array gives an empty one.
            /// </summary>
            internal static int[] GetRetryAttempts(TimeoutRetry[] retryArr)
            {
                if (retryArr == null)
                    return null;
                
                List<int> retryAttempts = new List<int>();
                foreach (var retry in retryArr)
                {
                    retryAttempts.Add(retry.Timeout);
                }
                return retryAttempts.ToArray();
            }

            internal static int[] GetRetryAttempts(TimeoutNetworkRetry[] retryArr)
            {
                if (retryArr == null)
                    return null;

                List<int> retryAttempts = new List<int>();
                foreach (var retry in retryArr)
                {
                    retryAttempts.Add(retry.Timeout);
                }
                return retryAttempts.ToArray();
            }

            /// <summary>
            /// Only AmIOnHttp and AuthPostCred get a name; every other type returns string.Empty.
            /// </summary>
            internal static string GetMappedTimeoutTypeString(TimeoutType type)
            {
                string timeoutTypeStr = string.Empty;
                switch (type)
                {
                    case TimeoutType.AmIOnHttp:
                        {
                            timeoutTypeStr = "AmIOnHttpTimeout";
                        }
                        break;

                    case TimeoutType.AuthPostCred:
                        {
                            timeoutTypeStr = "AuthPostCredTimeout";
                        }
                        break;

                    default: timeoutTypeStr = string.Empty;
                        break;
                }
                return timeoutTypeStr;
            }
        }
        #endregion

        internal void Clear()
        {
            _policiesByEvent.Clear();
            _policiesByNetwork.Clear();
        }

        /// <summary>
        /// Parse the received policy data and populate the local timeout policy Dictionaries
        /// </summary>
        /// <param name="timeoutPolicies">timeout policies list</param>
        internal void UpdatePolicies(List<Timeout> timeoutPolicies)
        {
            // Clears first so each call replaces the whole set; a null list therefore leaves both
            // lookups empty.
            Clear();

            if (timeoutPolicies == null)
            {
                return;
            }
            timeoutPolicies.ForEach(policy =>
            {
                // A repeated Type makes Add throw, and the exception is swallowed so the first
                // policy stays. The network entries below are still added for the duplicate: two
                // AmIOnHttp policies that both list SSID "X" leave one event entry but two entries
                // under "X".
                try
                {
                    _policiesByEvent.Add(policy.Type, policy);
                }
                catch (Exception) {/* Ignore duplicates */}
                if (policy.Network != null)
                {
                    foreach (var n in policy.Network)
                    {
                        List<TimeoutNetwork> lstSSIDPolicies = null;
                        if (!_policiesByNetwork.TryGetValue(n.SSID, out lstSSIDPolicies))
                        {
                            lstSSIDPolicies = new List<TimeoutNetwork>();
                            _policiesByNetwork.Add(n.SSID, lstSSIDPolicies);
                        }
                        lstSSIDPolicies.Add(n);
                    }
                }
            });
        }

        internal List<string> GetConfiguredNetworks()
        {
            return _policiesByNetwork.Keys.ToList();
        }

        /// <summary>
        /// Hands back the stored list itself, not a copy; it returns false and null when the SSID
        /// has no entries.
        /// </summary>
        internal bool GetTimeoutForNetwork(string ssid, out List<TimeoutNetwork> networkTimeouts)
        {
            networkTimeouts = null;
            return _policiesByNetwork.TryGetValue(ssid, out networkTimeouts);
        }

        public List<TimeoutType> GetConfiguredTimeoutTypes()
        {
            return _policiesByEvent.Keys.ToList();
        }

        public bool GetTimeoutPolicyForEvent(TimeoutType eventType, out Timeout timeoutPolicy)
        {
            timeoutPolicy = null;
            return _policiesByEvent.TryGetValue(eventType, out timeoutPolicy);
        }

        /// <summary>
        /// Leaves timeout untouched when the type is not configured, so the caller's value acts as
        /// the fallback: passing 30 with no policy returns false and 30 stays.
        /// </summary>
        public bool GetDefaultTimeoutForEvent(TimeoutType type, ref int timeout)
        {
            bool isConfigured = false;
            Timeout policy = null;
            if (_policiesByEvent.TryGetValue(type, out policy))
            {
                timeout = policy.DefaultTimeout;
                isConfigured = true;
            }
            return isConfigured;
        }
    }
}
