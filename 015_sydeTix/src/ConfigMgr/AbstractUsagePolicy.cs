using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.TroubleshootLogger;

namespace sydeTix.ConfigMgr
{
    /// <summary>
    /// Usage limits of one side (admin or user): a CM policy file whose policies name a usage
    /// limit, and the usage-limit file holding those limits.
    /// </summary>
    public interface IUsagePolicy
    {
        bool SaveUserUsageLimits(List<UserUsageAlert> userUsageAlerts);

        bool GetUsageLimitsData(out List<UserUsageAlert> userUsageAlerts);

        bool GetConfiguredPolicies(out Collection<Policy> policyList);

        UserUsageAlert GetUsageLimitFromPolicy(Policy policy);

        UsageLimit GetUsageLimitFromConfig(string resourceID);

        string GetResourceId(string id);
    }

    /// <summary>
    /// Reads the policy and usage-limit files named by _cmPolicyPath and _usageLimitPath and turns
    /// each in-session usage policy back into a UserUsageAlert.
    /// </summary>
    public abstract class AbstractUsagePolicy : IUsagePolicy
    {
        protected const long MB = 1024 * 1024;
        private const string UsageLimitParameter = "UsageLimit";

        protected string _cmPolicyPath;
        protected string _usageLimitPath;
        protected static readonly IAppLog _log = new AppLog("UsagePolicy:", true);
        protected static readonly ITroubleShootLog _tsLog = new TroubleshootLog();

        public abstract bool SaveUserUsageLimits(List<UserUsageAlert> userUsageAlerts);

        public abstract string GetResourceId(string id);

        /// <summary>
        /// One alert per in-session policy that names a usage limit.
        /// </summary>
        public virtual bool GetUsageLimitsData(out List<UserUsageAlert> userUsageAlerts)
        {
            userUsageAlerts = new List<UserUsageAlert>();
            Collection<Policy> policyList;
            GetConfiguredPolicies(out policyList);
            foreach (Policy policy in policyList)
            {
                if (policy.Event != EventType.InSession)
                {
                    continue;
                }
                UserUsageAlert alert = GetUsageLimitFromPolicy(policy);
                if (alert != null)
                {
                    userUsageAlerts.Add(alert);
                }
            }
            return true;
        }

        public bool GetConfiguredPolicies(out Collection<Policy> policyList)
        {
            policyList = new Collection<Policy>();
            CMPolicy cmPolicy = Load<CMPolicy>(_cmPolicyPath);
            if (cmPolicy == null || cmPolicy.Policy == null)
            {
                return false;
            }
            foreach (Policy policy in cmPolicy.Policy)
            {
                if (policy != null)
                {
                    policyList.Add(policy);
                }
            }
            return true;
        }

        /// <summary>
        /// The usage limit with this ID (case-insensitive), or null.
        /// </summary>
        public UsageLimit GetUsageLimitFromConfig(string resourceID)
        {
            if (string.IsNullOrEmpty(resourceID))
            {
                return null;
            }
            UsageLimits usageLimits = Load<UsageLimits>(_usageLimitPath);
            if (usageLimits == null || usageLimits.UsageLimitConfig == null)
            {
                return null;
            }
            foreach (UsageLimit usageLimit in usageLimits.UsageLimitConfig)
            {
                if (usageLimit != null && string.Compare(usageLimit.ID, resourceID, true) == 0)
                {
                    return usageLimit;
                }
            }
            return null;
        }

        /// <summary>
        /// The alert a policy stands for: its data source and network names from the criteria,
        /// its limits from the usage limit its method names. Null when no usage limit is found.
        /// </summary>
        public UserUsageAlert GetUsageLimitFromPolicy(Policy policy)
        {
            if (policy == null || policy.ActionList == null)
            {
                return null;
            }
            UsageLimit usageLimit = null;
            foreach (Method method in policy.ActionList)
            {
                if (method != null && method.Parameter != null)
                {
                    foreach (MethodParameter parameter in method.Parameter)
                    {
                        if (parameter != null && parameter.Name == UsageLimitParameter)
                        {
                            usageLimit = GetUsageLimitFromConfig(parameter.Value);
                        }
                    }
                }
            }
            if (usageLimit == null)
            {
                return null;
            }

            Dictionary<string, List<string>> variables = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            CollectVariables(policy.Criteria, variables);

            UserUsageAlert alert = new UserUsageAlert();
            alert.UsageDataSource = GetDataSource(variables);
            List<string> names;
            if (variables.TryGetValue("Network.Name", out names))
            {
                alert.NetworkNames = names;
            }
            if (usageLimit.BillingCycleConfig != null)
            {
                int day;
                if (int.TryParse(usageLimit.BillingCycleConfig.Day, out day))
                {
                    alert.StartBillingPeriod = day;
                }
            }
            if (usageLimit.BlockConfig != null)
            {
                alert.LimitPerMonth = ToBytes(usageLimit.BlockConfig.Limit, usageLimit.BlockConfig.Unit);
                long grace;
                if (long.TryParse(usageLimit.BlockConfig.DisconnectAfter, out grace))
                {
                    alert.GracePeriod = grace;
                }
            }
            if (usageLimit.FirstWarning != null)
            {
                alert.InitialWarning = ToBytes(usageLimit.FirstWarning.Limit, usageLimit.FirstWarning.Unit);
            }
            if (usageLimit.IncrementalWarning != null)
            {
                alert.IncrementalWarning = ToBytes(usageLimit.IncrementalWarning.Limit, usageLimit.IncrementalWarning.Unit);
            }
            alert.WarnAfterMonthlyLimit = usageLimit.PostBlockWarningConfig != null;
            return alert;
        }

        /// <summary>
        /// Wi-Fi media gives WiFi; mobile data gives MBBRoaming or MBBNonRoaming by its roaming
        /// condition, Cellular without one; network names without a media give Wifi_And_MB.
        /// </summary>
        private static EnumUsageDataSource GetDataSource(Dictionary<string, List<string>> variables)
        {
            List<string> media;
            if (variables.TryGetValue("Network.Media", out media) && media.Count > 0)
            {
                if (string.Compare(media[0], EnumMediaType.WiFi.ToString(), true) == 0)
                {
                    return EnumUsageDataSource.WiFi;
                }
                if (string.Compare(media[0], EnumMediaType.MobileData.ToString(), true) == 0)
                {
                    List<string> roaming;
                    if (variables.TryGetValue("Network.IsRoaming", out roaming) && roaming.Count > 0)
                    {
                        return string.Compare(roaming[0], "Yes", true) == 0 ? EnumUsageDataSource.MBBRoaming : EnumUsageDataSource.MBBNonRoaming;
                    }
                    return EnumUsageDataSource.Cellular;
                }
                return EnumUsageDataSource.Unknown;
            }
            return variables.ContainsKey("Network.Name") ? EnumUsageDataSource.Wifi_And_MB : EnumUsageDataSource.Unknown;
        }

        private static void CollectVariables(CriteriaType criteria, Dictionary<string, List<string>> variables)
        {
            if (criteria == null)
            {
                return;
            }
            LogicalNodeType node = criteria.Item as LogicalNodeType;
            if (node != null)
            {
                CollectVariables(node.Left, variables);
                CollectVariables(node.Right, variables);
                return;
            }
            Condition condition = criteria.Item as Condition;
            if (condition != null && condition.Variables != null)
            {
                foreach (Variable variable in condition.Variables)
                {
                    List<string> values;
                    if (!variables.TryGetValue(variable.Name, out values))
                    {
                        values = new List<string>();
                        variables.Add(variable.Name, values);
                    }
                    values.Add(variable.Value);
                }
            }
        }

        /// <summary>
        /// A limit in its unit as bytes; values of zero and below stand as they are.
        /// </summary>
        private static long ToBytes(string limit, string unit)
        {
            long value;
            if (!long.TryParse(limit, out value))
            {
                return -1;
            }
            if (value <= 0)
            {
                return value;
            }
            switch ((unit ?? string.Empty).ToUpperInvariant())
            {
                case "KB":
                    return value * 1024;
                case "MB":
                    return value * MB;
                case "GB":
                    return value * MB * 1024;
                default:
                    return value;
            }
        }

        private static T Load<T>(string path) where T : class
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            try
            {
                using (TextReader reader = SecuredXML.ReadXMLWithReader(path, SecuredXML.UnSecureOption.None))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to load {0}: {1}", path, e.Message);
            }
            return null;
        }
    }
}
