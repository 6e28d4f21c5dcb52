/*
 * Turns the user's own usage alerts for WiFi, roaming and non-roaming mobile data into two XML
 * files under the common application data folder: a CMPolicy file of event-driven policies and a
 * UsageLimits file of thresholds. Each policy's action names a usage limit by one of three fixed
 * IDs, and the matching UsageLimit carries the same ID, which links the two files.
 * SaveUserUsageLimits builds both files from the alert list and then dispatches a
 * UserPolicyUpdateEvent. GetUsageLimitsData reads alerts back through the base class and fills in
 * one entry per data source. The private helpers build criteria trees, XML condition nodes, action
 * methods and limit objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Collections.ObjectModel;

using sydeTix.Constants;
using sydeTix.EngineDefinitions;

using sydeTix.galroLor;
using sydeTix.EventDispatchAndSink;
using sydeTix.EngineConfigData;
using static sydeTix.Localizer.Localize;


namespace sydeTix.ConfigMgr
{
    /// <summary>
    /// Implements IUsagePolicy by overriding the save and read methods of AbstractUsagePolicy with
    /// the user-defined file format.
    /// </summary>
    public class UserDefinedUsagePolicy : AbstractUsagePolicy, IUsagePolicy
    {
        #region Constants
        // This file will reside in the Admin profile folder.
        private const string UserUsageConfigFileName = "UserCMPolicy.xml";
        // This file will reside in the Admin profile folder.
        private const string UserUsageLimitConfigFileName = "UserUsageLimit.xml";
        /// <summary>
        /// These three IDs are written both as UsageLimit.ID in the limits file and as the
        /// UsageLimit method parameter in the policy file. Changing one without the other breaks
        /// the link between a policy and its limit.
        /// </summary>
        private const string WifiUsageLimit = "UserWiFiUsageLimit";
        private const string MBRoamingUsageLimit = "UserRoamingUsageLimit";
        private const string MBNonRoamingUsageLimit = "UserNonRoamingUsageLimit";

        // There is no need to resource for these IDs.
        // These types of events are internally used to understand the user action to avoid and store
        //the data into NotificationStore.
        private const string UserLimitReached = "UserLimitReached";
        /// <summary>
        /// Used as UserMessage IDs on the block, first-warning, incremental-warning and post-block
        /// elements built in CreateUsageLimitObject.
        /// </summary>
        private const string FirstWarningReached = "FirstWarningReached";
        private const string IncrementalWarningReached = "IncrementalWarningReached";
        private const string PostBlockWarningReached = "PostBlockWarningReached";

        /// <summary>
        /// Element names for the condition nodes built by GetNode, for example a Network.Media
        /// element whose text is WiFi.
        /// </summary>
        private const string Network_Name = "Network.Name";
        private const string Network_Media = "Network.Media";
        private const string Network_IsRoaming = "Network.IsRoaming";
        #endregion

        #region Constructor
        /// <summary>
        /// Computes both file paths once at construction, although SaveUserUsageLimits recomputes
        /// them itself.
        /// </summary>
        public UserDefinedUsagePolicy()
        {
            _cmPolicyPath = GetUserCMPolicyFilePath();
            _usageLimitPath = GetUserUsageLimitFilePath();
        }
        #endregion

        #region Data Methods

        /// <summary>
        /// Always returns true. The policy file is deleted first in every case, so a null or empty
        /// list leaves no policy file while the usage limit file is left untouched. Otherwise both
        /// files are rewritten, policies first and then limits, and only after that is the update
        /// event dispatched.
        /// </summary>
        public override bool SaveUserUsageLimits(List<UserUsageAlert> userUsageAlerts)
        {
            // Clear out the User CM Policy file.
            string userCMPolicyFile = GetUserCMPolicyFilePath();
            if (!string.IsNullOrEmpty(userCMPolicyFile) && File.Exists(userCMPolicyFile))
            {
                File.Delete(userCMPolicyFile);
            }
            // Write the User Usage Limits into XML files.
            if (userUsageAlerts != null && userUsageAlerts.Count > 0)
            {
                // Convert user usage limit to a generic Policy object.
                CMPolicy userCMPolicy = new CMPolicy();
                // This fixed ProfileID is written into every user policy file.
                userCMPolicy.ProfileID = "12345";

                Collection<Policy> policyList;
                ConvertToPolicyCollection(userUsageAlerts, out policyList);
                // The input list is non-empty here, so GetUserPolicies always returns a
                // collection. When no alert qualifies, Policy stays null and the file is written
                // with no Policy entries.
                if (policyList != null && policyList.Count > 0)
                {
                    userCMPolicy.Policy = new Policy[policyList.Count];
                }
                int index = 0;
                // Copies the collection into the array in the order GetUserPolicies produced it.
                foreach (Policy policy in policyList)
                {
                    userCMPolicy.Policy[index++] = policy;
                }

                // Save the User Policy into an XML file.
                XmlSerializer xSerialize = new XmlSerializer(typeof(CMPolicy));
                // StreamWriter replaces any existing content at this path.
                TextWriter writer = new StreamWriter(userCMPolicyFile);
                xSerialize.Serialize(writer, userCMPolicy);
                writer.Close();

                //Clear out the User Usage Limit file.
                userCMPolicyFile = GetUserUsageLimitFilePath();
                if (!string.IsNullOrEmpty(userCMPolicyFile) && File.Exists(userCMPolicyFile))
                {
                    File.Delete(userCMPolicyFile);
                }

                List<UsageLimit> usageLimitList;
                // Limits are built from the same alerts with the same qualifying test as the
                // policies. A WiFi alert without network names still gets a limit even though it
                // gets no policy.
                GetUsageLimitForConfig(userUsageAlerts, out usageLimitList);

                // Convert user usage limits to a generic UsageLimit object.
                UsageLimits usageLimits = new UsageLimits();
                // With no qualifying alerts, UsageLimitConfig stays null and an empty UsageLimits
                // root is still written.
                if (usageLimitList != null && usageLimitList.Count > 0)
                {
                    usageLimits.UsageLimitConfig = new UsageLimit[usageLimitList.Count];
                    index = 0;
                    foreach (UsageLimit usageLimt in usageLimitList)
                    {
                        usageLimits.UsageLimitConfig[index++] = usageLimt;
                    }
                }

                // Save into a XML file.
                xSerialize = new XmlSerializer(typeof(UsageLimits));
                writer = new StreamWriter(userCMPolicyFile);
                xSerialize.Serialize(writer, usageLimits);
                writer.Close();

                // Notify Mobility engines to request ATS to fetch the user CM policy
                UserPolicyUpdateEvent userPolicyUpdateEvent = new UserPolicyUpdateEvent();
                // Dispatched only after both writers are closed, so anything that reads the files
                // in response sees the new content.
                MobilityEngineEventDispatcher.DispatchEvent(userPolicyUpdateEvent);
                _tsLog.TroubleshootInfo("USAGEALERTS_USER_UPDATE");
            }

            return true;
        }

        /// <summary>
        /// Fills the list through the base class. When it holds fewer than three alerts, a default
        /// UserUsageAlert is appended for each of WiFi, MBBRoaming and MBBNonRoaming that is
        /// missing. For example, a base result with only a roaming alert gains a WiFi entry and a
        /// non-roaming entry, giving three. Lists of three or more are returned unchanged, and the
        /// method always returns true.
        /// </summary>
        public override bool GetUsageLimitsData(out List<UserUsageAlert> userUsageAlerts)
        {
            base.GetUsageLimitsData(out userUsageAlerts);

            if (userUsageAlerts.Count < 3)
            {
                // Find returns the first alert with the given source, so a second alert for the
                // same source does not affect whether a default is added.
                UserUsageAlert userAlert = userUsageAlerts.Find(delegate(UserUsageAlert o) { return o.UsageDataSource == EnumUsageDataSource.WiFi; });
                if (userAlert == null)
                {
                    // Note: We want to display the Limit for WiFi/MB regardless the user.
                    // has given the limits. This is basically we do modify the file, since the Dialog is blocking.
                    // If the user is not given any limits so we will put the default values.
                    userAlert = new UserUsageAlert();
                    userAlert.UsageDataSource = EnumUsageDataSource.WiFi;

                    // New alerts are appended at the end, so existing entries keep their
                    // positions.
                    userUsageAlerts.Add(userAlert);
                }

                userAlert = userUsageAlerts.Find(delegate(UserUsageAlert b) { return b.UsageDataSource == EnumUsageDataSource.MBBRoaming; });
                if (userAlert == null)
                {
                    userAlert = new UserUsageAlert();
                    userAlert.UsageDataSource = EnumUsageDataSource.MBBRoaming;

                    userUsageAlerts.Add(userAlert);
                }

                userAlert = userUsageAlerts.Find(delegate(UserUsageAlert a) { return a.UsageDataSource == EnumUsageDataSource.MBBNonRoaming; });
                if (userAlert == null)
                {
                    userAlert = new UserUsageAlert();
                    userAlert.UsageDataSource = EnumUsageDataSource.MBBNonRoaming;

                    userUsageAlerts.Add(userAlert);
                }
            }

            return true;
        }
        #endregion
        #region Helpers
        /// <summary>
        /// This will convert the UsageAlerts to a genric policy object.
        /// <param name="userAlertLists">UsageAlerts</param>
        /// <param name="policyList">Equalent Generic Policy object.</param>
        /// <returns>True: On Success</returns>
        /// </summary>
        private bool ConvertToPolicyCollection(List<UserUsageAlert> userAlertLists, 
                                                out Collection<Policy> policyList)
        {
            // policyList stays null only when the input is null; otherwise GetUserPolicies
            // supplies a collection, which may be empty. Always returns true.
            policyList = null;
            if (userAlertLists != null)
            {
                // Convert user usage limit to a generic Policy object.
                GetUserPolicies(userAlertLists, out policyList);
            }

            return true;
        }
        /// <summary>
        /// This will convert the UsageAlerts to a UsageLimits.
        /// <param name="userAlertLists">UsageAlerts</param>
        /// <param name="usageLimitConfigList">Generic UsageLimits.</param>
        /// <returns>True: On Success</returns>
        /// </summary>
        private bool GetUsageLimitForConfig(List<UserUsageAlert> userAlertList, 
                                            out List<UsageLimit> usageLimitConfigList)
        {
            usageLimitConfigList = null;
            // Returns a null list for null or empty input; otherwise the list holds one UsageLimit
            // for each qualifying alert.
            if (userAlertList != null && userAlertList.Count > 0)
            {
                usageLimitConfigList = new List<UsageLimit>();

                foreach (UserUsageAlert userUsageAlert in userAlertList)
                {
                    // Only create Usage objects if user has entered limits or warnings
                    if (userUsageAlert.LimitPerMonth > 0 || userUsageAlert.InitialWarning > 0 || userUsageAlert.IncrementalWarning > 0
                        || (userUsageAlert.UsageDataSource == EnumUsageDataSource.WiFi && userUsageAlert.NetworkNames != null && userUsageAlert.NetworkNames.Count > 0))
                    {
                        // The test above treats an amount above zero as set. A WiFi alert with
                        // network names but no amounts still qualifies.
                        UsageLimit usageLimit = null;
                        if (userUsageAlert.UsageDataSource == EnumUsageDataSource.WiFi)
                        {
                            usageLimit = CreateUsageLimitObject(userUsageAlert);
                            usageLimit.ID = WifiUsageLimit;
                        }
                        else if (userUsageAlert.UsageDataSource == EnumUsageDataSource.MBBRoaming)
                        {
                            usageLimit = CreateUsageLimitObject(userUsageAlert);
                            usageLimit.ID = MBRoamingUsageLimit;
                        }
                        else if (userUsageAlert.UsageDataSource == EnumUsageDataSource.MBBNonRoaming)
                        {
                            usageLimit = CreateUsageLimitObject(userUsageAlert);
                            usageLimit.ID = MBNonRoamingUsageLimit;
                        }
                        else
                        {
                            // Alerts from any other data source are skipped and produce no entry.
                            continue;
                        }
                        usageLimitConfigList.Add(usageLimit);
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// This will get the UsageLimit for the given ResourceId.
        /// <param name="resourceID">Predefined ResourceId</param>
        /// <param name="usageLimitConfig">Media UsageLimit Configuration</param>
        /// <returns>True: UsageLimitConfiguration exists, False: No Configuration available.</returns>
        /// </summary>
        private bool GetUsageLimitObject(string resourceID,
                                            out UsageLimit usageLimitConfig)
        {
            // Rebuilds the limit from current alert data, including the defaults
            // GetUsageLimitsData adds, instead of reading the saved file. The resource ID is
            // compared case-insensitively with the three fixed IDs, and the first alert whose
            // source matches that ID wins. Returns false with a null result when nothing matches.
            usageLimitConfig = null;

            List<UserUsageAlert> userUsageAlerts;
            GetUsageLimitsData(out userUsageAlerts);
            if (userUsageAlerts != null && userUsageAlerts.Count > 0)
            {
                foreach (UserUsageAlert userUsageAlert in userUsageAlerts)
                {
                    if (userUsageAlert.UsageDataSource == EnumUsageDataSource.WiFi
                        && String.Compare(resourceID, WifiUsageLimit, true) == 0)
                    {
                        usageLimitConfig = CreateUsageLimitObject(userUsageAlert);
                        usageLimitConfig.ID = WifiUsageLimit;
                        return true;
                    }
                    else if (userUsageAlert.UsageDataSource == EnumUsageDataSource.MBBRoaming
                        && String.Compare(resourceID, MBRoamingUsageLimit, true) == 0)
                    {
                        usageLimitConfig = CreateUsageLimitObject(userUsageAlert);
                        usageLimitConfig.ID = MBRoamingUsageLimit;
                        return true;
                    }
                    else if (userUsageAlert.UsageDataSource == EnumUsageDataSource.MBBNonRoaming
                        && String.Compare(resourceID, MBNonRoamingUsageLimit, true) == 0)
                    {
                        usageLimitConfig = CreateUsageLimitObject(userUsageAlert);
                        usageLimitConfig.ID = MBNonRoamingUsageLimit;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A value of -1 marks an unset amount; any other value, including 0, creates the block or
        /// warning element. Amounts pass through ConvertMB and are tagged with unit MB.
        /// </summary>
        private UsageLimit CreateUsageLimitObject(UserUsageAlert alert)
        {
            UsageLimit usageLimit = new UsageLimit();

            // The billing cycle is written for every alert, even when no amount is set: one month
            // starting on the day given by StartBillingPeriod.
            usageLimit.BillingCycleConfig = new BillingCycle();
            usageLimit.BillingCycleConfig.Day = alert.StartBillingPeriod.ToString();
            usageLimit.BillingCycleConfig.Unit = "Month";
            usageLimit.BillingCycleConfig.Length = "1";

            if (alert.LimitPerMonth != -1)
            {
                usageLimit.BlockConfig = new Block();
                usageLimit.BlockConfig.Limit = ConvertMB(alert.LimitPerMonth);
                usageLimit.BlockConfig.Unit = "MB";
                // DisconnectAfter comes from GracePeriod. The Block getter would substitute its
                // default only if this string were empty.
                usageLimit.BlockConfig.DisconnectAfter = alert.GracePeriod.ToString();
                usageLimit.BlockConfig.UserMsg = GetUserMessage(UserLimitReached);
                usageLimit.BlockConfig.SendAudit = GetAudit();

                if (alert.WarnAfterMonthlyLimit)
                {
                    usageLimit.BlockConfig.DisconnectAfter = alert.GracePeriod.ToString();
                }
            }

            // Warnings follow the same -1 rule as the block: InitialWarning becomes FirstWarning,
            // and IncrementalWarning becomes IncrementalWarning.
            if (alert.InitialWarning != -1)
            {
                usageLimit.FirstWarning = new Warning();
                usageLimit.FirstWarning.Limit = ConvertMB(alert.InitialWarning);
                usageLimit.FirstWarning.Unit = "MB";
                usageLimit.FirstWarning.UserMsg = GetUserMessage(FirstWarningReached);
                usageLimit.FirstWarning.SendAudit = GetAudit();
            }

            if (alert.IncrementalWarning != -1)
            {
                usageLimit.IncrementalWarning = new Warning();
                usageLimit.IncrementalWarning.Limit = ConvertMB(alert.IncrementalWarning);
                usageLimit.IncrementalWarning.Unit = "MB";
                usageLimit.IncrementalWarning.UserMsg = GetUserMessage(IncrementalWarningReached);
                usageLimit.IncrementalWarning.SendAudit = GetAudit();
            }

            // Added whenever WarnAfterMonthlyLimit is set, whether or not a block element was
            // created above.
            if (alert.WarnAfterMonthlyLimit)
            {
                usageLimit.PostBlockWarningConfig = new PostBlockWarning();
                usageLimit.PostBlockWarningConfig.UserMsg = GetUserMessage(PostBlockWarningReached);
                usageLimit.PostBlockWarningConfig.SendAudit = GetAudit();
            }

            return usageLimit;
        }

        /// <summary>
        /// Integer division by MB, so any remainder is dropped. Zero and negative values are
        /// returned unchanged as text.
        /// </summary>
        private string ConvertMB(long bytes)
        {
            if (bytes <= 0)
            {
                return bytes.ToString();
            }
            return (bytes / MB).ToString();
        }


        private UserMessage GetUserMessage(string msgId)
        {
            // Every message has type Info and is told apart only by msgId.
            return new UserMessage { ID = msgId, Type = "Info" };
        }

        private Audit GetAudit()
        {
            // Audit is always written as disabled.
            return new Audit { ENABLED = "false" };
        }

        /// <summary>
        /// Looks up a localized string by ID. When the lookup fails, an error naming the user
        /// locale and the ID is logged, and the out value from the lookup is still returned.
        /// </summary>
        public override string GetResourceId(string id)
        {
            string display;
            if (!sydeTix.Localizer.Localize.DefaultLocalizer.GetResourceByID(id, out display))
            {
                _log.Error("Locale {0} id {1} is empty", CurrentUserUtils.GetUserLocale(), id);
            }
            return display;
        }

        // Generate the User Policies
        private bool GetUserPolicies(List<UserUsageAlert> userUsageAlerts, out Collection<Policy> policyList)
        {
            // A new collection is always returned, and it is empty when no alert qualifies.
            policyList = new Collection<Policy>();
            if (userUsageAlerts != null && userUsageAlerts.Count > 0)
            {

                foreach (UserUsageAlert userAlert in userUsageAlerts)
                {
                    if (userAlert.LimitPerMonth > 0 || userAlert.InitialWarning > 0 || userAlert.IncrementalWarning > 0
                        || (userAlert.UsageDataSource == EnumUsageDataSource.WiFi && userAlert.NetworkNames != null && userAlert.NetworkNames.Count > 0))
                    {
                        // When WarnAfterMonthlyLimit is set, a PreConnect policy is added before
                        // the in-session one, so that alert yields two policies in this order.
                        if (userAlert.WarnAfterMonthlyLimit)
                        {
                            Policy postBlockPolicy = null;
                            if (userAlert.UsageDataSource == EnumUsageDataSource.WiFi)
                            {
                                postBlockPolicy = ConvertWiFiPolicy(userAlert, EventType.PreConnect);
                            }
                            else
                            {
                                postBlockPolicy = ConvertMBPolicy(userAlert, EventType.PreConnect);
                            }
                            if (postBlockPolicy != null)
                            {
                                policyList.Add(postBlockPolicy);
                            }
                        }

                        Policy policy = null;
                        if (userAlert.UsageDataSource == EnumUsageDataSource.WiFi)
                        {
                            policy = ConvertWiFiPolicy(userAlert, EventType.InSession);
                        }
                        else
                        {
                            // Mobile data policies use the default InSession event.
                            policy = ConvertMBPolicy(userAlert);
                        }
                        // A WiFi policy is null, and skipped here, when NetworkNames is empty.
                        if (policy != null)
                        {
                            policyList.Add(policy);
                        }

                    }
                }
            }

            return true;
        }

        private string GetUserCMPolicyFilePath()
        {
            string userCMPolicyPath = string.Empty;
            // Both files share the NGC subfolder of the machine-wide common application data
            // folder.
            userCMPolicyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NGC");
            userCMPolicyPath = Path.Combine(userCMPolicyPath, UserUsageConfigFileName);
            return userCMPolicyPath;
        }

        private string GetUserUsageLimitFilePath()
        {
            string userLimitPath = string.Empty;

            userLimitPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NGC");
            userLimitPath = Path.Combine(userLimitPath, UserUsageLimitConfigFileName);
            return userLimitPath;
        }

        /// <summary>
        /// Builds an AND node of two EQUALS conditions: Network.Media equals MobileData, and
        /// Network.IsRoaming equals "Yes" for MBBRoaming or "No" for any other source. Unlike the
        /// WiFi case, this always returns a policy.
        /// </summary>
        private Policy ConvertMBPolicy(UserUsageAlert userAlert, EventType eventType = EventType.InSession)
        {
            Policy policy = new Policy();

            policy.Event = eventType;

            LogicalNodeType pNode = new LogicalNodeType();
            pNode.Type = LogicalOperatorType.AND;

            CriteriaType leftCriteria = new CriteriaType();
            leftCriteria.Item = GetCondition(Network_Media, EnumMediaType.MobileData.ToString());
            pNode.Left = leftCriteria;

            CriteriaType rightCriteria = new CriteriaType();
            rightCriteria.Item = GetCondition(Network_IsRoaming, 
                                               userAlert.UsageDataSource == EnumUsageDataSource.MBBRoaming ? "Yes" : "No");
            pNode.Right = rightCriteria;

            CriteriaType criteria = new CriteriaType();
            criteria.Item = pNode;

            policy.Criteria = criteria;
            policy.ActionList = new Method[1];
            policy.ActionList[0] = GetMethod(userAlert, eventType);

            return policy;
        }

        /// <summary>
        /// Requires that Media equals WiFi and that Name is in the user's NetworkNames list. With
        /// NetworkNames null or empty, the right condition is null and the method returns null, so
        /// no policy is produced.
        /// </summary>
        private Policy ConvertWiFiPolicy(UserUsageAlert userAlert, EventType eventType = EventType.InSession)
        {
            CriteriaType leftCriteria = new CriteriaType();
            leftCriteria.Item = GetCondition(Network_Media, EnumMediaType.WiFi.ToString());

            CriteriaType rightCriteria = new CriteriaType();
            rightCriteria.Item = GetCondition(Network_Name, userAlert.NetworkNames);

            Policy policy = null;
            // The left condition is always a new Condition; the check matters for the right side,
            // which is null when the name list is empty.
            if (leftCriteria.Item != null && rightCriteria.Item != null)
            {
                policy = new Policy();
                policy.Event = eventType;

                LogicalNodeType pNode = new LogicalNodeType();
                pNode.Type = LogicalOperatorType.AND;
                pNode.Left = leftCriteria;
                pNode.Right = rightCriteria;

                CriteriaType criteria = new CriteriaType();
                criteria.Item = pNode;

                policy.Criteria = criteria;
                policy.ActionList = new Method[1];
                policy.ActionList[0] = GetMethod(userAlert, eventType);
            }

            return policy;
        }

        /// <summary>
        /// An EQUALS condition holding a single node; that node is null if GetNode failed.
        /// </summary>
        private Condition GetCondition(string name, string value)
        {
            Condition condition = new Condition();

            condition.Operator = OperatorType.EQUALS;
            condition.Items = new XmlNode[1];
            condition.Items[0] = GetNode(name, value);

            return condition;
        }

        /// <summary>
        /// An INLIST condition with one node per value, all using the same element name. For
        /// example, the names Home and Office give two Network.Name nodes. Returns null for a null
        /// or empty list.
        /// </summary>
        private Condition GetCondition(string nodeName, List<string> values)
        {
            if (values == null || values.Count == 0)
            {
                return null;
            }

            Condition condition = new Condition();

            condition.Operator = OperatorType.INLIST;
            condition.Items = new XmlNode[values.Count];

            int index = 0;
            foreach (string value in values)
            {
                condition.Items[index] = GetNode(nodeName, value);
                index++;
            }

            return condition;
        }

        /// <summary>
        /// The action always has MethodType.IgnoreResult. A PreConnect event selects POST_BLOCK for
        /// any source; otherwise WiFi gets WIFI_USAGE_LIMIT and mobile data gets
        /// ENFORCE_USAGE_LIMIT.
        /// </summary>
        private Method GetMethod(UserUsageAlert userAlert, EventType eventType = EventType.InSession)
        {
            Method method = new Method();
            method.Type = MethodType.IgnoreResult;

            // The parameter order is fixed: index 0 is AuditEnabled and index 1 is UsageLimit,
            // which carries the fixed ID for the alert's source.
            MethodParameter[] parameters = new MethodParameter[2];

            // Hardcode to false.
            MethodParameter auditParm = new MethodParameter();
            auditParm.Name = "AuditEnabled";
            auditParm.Value = "false";
            parameters[0] = auditParm;

            MethodParameter usageLimitParm = new MethodParameter();
            usageLimitParm.Name = "UsageLimit";

            if (userAlert.UsageDataSource == EnumUsageDataSource.WiFi)
            {
                if (eventType == EventType.PreConnect)
                {
                    method.Name = EnumMethodNameType.POST_BLOCK;
                }
                else
                {
                    method.Name = EnumMethodNameType.WIFI_USAGE_LIMIT;
                }
                usageLimitParm.Value = WifiUsageLimit;
            }
            else
            {
                // Any non-WiFi source other than MBBRoaming gets the non-roaming ID.
                if (userAlert.UsageDataSource == EnumUsageDataSource.MBBRoaming)
                {
                    usageLimitParm.Value = MBRoamingUsageLimit;
                }
                else
                {
                    usageLimitParm.Value = MBNonRoamingUsageLimit;
                }

                if (eventType == EventType.PreConnect)
                {
                    method.Name = EnumMethodNameType.POST_BLOCK;
                }
                else
                {
                    method.Name = EnumMethodNameType.ENFORCE_USAGE_LIMIT;
                }
            }
            parameters[1] = usageLimitParm;

            method.Parameter = parameters;
            return method;
        }

        /// <summary>
        /// Each node is created in its own new XmlDocument and only its text is set. An invalid
        /// element name throws, which is logged and becomes a null return.
        /// </summary>
        private XmlNode GetNode(string name, string value)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // The element name becomes the criterion key, for example Network.Name, with no
                // namespace.
                XmlNode node = doc.CreateNode(XmlNodeType.Element, name, "");
                node.InnerText = value;
                return node;
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return null;
        }

        #endregion Helpers
    }
}
