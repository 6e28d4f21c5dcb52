/*
 * Raises a post-block alert at pre-connect when usage in the current billing cycle has already
 * reached the configured block limit. Execute reads the usage-limit name from its parameters,
 * loads that limit through the config manager, and asks CCUtils for the bytes consumed in the
 * billing cycle. If the block limit is reached, it queues the post-block user message and, when
 * audit is enabled, dispatches a usage event carrying the sent and received byte counts. Every
 * path through Execute returns true, so the return value cannot tell a skip apart from an alert.
 */
using System.Collections.Generic;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.BasicStructs;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// This method gives alert after block operation
    /// </summary>
    internal class MethodPostBlock : AbstractMethodCostControl
    {
        /// <summary>
        /// Only logs; the constructor sets up no state.
        /// </summary>
        public MethodPostBlock()
        {
            CCUtils.LogDebug(false, " MethodPostBlock Initialized");
        }

        /// <summary>
        /// Add alert messages for the avalilable CM method
        /// </summary>
        /// <param name="networkParams"></param>
        /// <param name="alerts">list of user alerts</param>
        /// <returns>true on success else false</returns>
        public override bool Execute(CCParams networkParams, ref List<UserAlerts> alerts)
        {
            // Never changes, so Execute reports true on every path, the early returns included.
            bool retVal = true;

            // Filled by GetConsumedUsageForBillingPeriod with the total, received and sent bytes
            // for the billing cycle; the sent and received counts go into the audit event.
            long nowMonitoredBytes = 0;
            long rcvdBytes = 0;
            long sentBytes = 0;

            //This method is configured only for preconnect
            if (networkParams.CurrentEvent != EventType.PreConnect)
            {
                CCUtils.LogDebug(false, "MethodPostBlock is not configured for Preconnect: {0}", networkParams.CurrentEvent.ToString());
                _tsLog.TroubleshootInfo("USAGEALERTS_ERROR", ("Not valid event type for MethodPostBlock method: " + networkParams.CurrentEvent.ToString()));
                // Any other event is treated as success, not failure, and nothing is checked.
                return true;
            }

            //Get the usage limits object for alert messages
            string usageLimitStr = GetParamValue(PARAMNAME_USAGE_LIMIT);
            // Replaced by the out argument of GetUsageLimits below when a usage-limit name is
            // configured.
            UsageLimit usageLimit = new UsageLimit();
                        
            // With no usage-limit name configured, nothing is measured and no alert is added.
            if (!string.IsNullOrEmpty(usageLimitStr))
            {
                ConfigMgr.ConfigManager.ConfigManagerInstance.GetUsageLimits(usageLimitStr, out usageLimit);

                // GetUsageLimits can hand back null through its out parameter; in that case there
                // is no alert and no audit.
                if (usageLimit == null)
                {
                    CCUtils.LogDebug(false, "Usage Limit object is null");
                    return true;
                }

                // Only Wi-Fi networks pass a MAC address to the usage query; every other media
                // type passes an empty string.
                string macAddress = string.Empty;
                if (networkParams.CurrentNetwork.MediaType == EnumMediaType.WiFi)
                {
                    macAddress = GetParamValue(PARAMNAME_MACADDRESS);
                }

                //Calculate the bytes consumed in billing period
                CCUtils.GetConsumedUsageForBillingPeriod(usageLimit.BillingCycleConfig, networkParams, out nowMonitoredBytes, out rcvdBytes, out sentBytes, macAddress);
                               
                //if bytes consumed till now are more than block config then generate post block message
                if (usageLimit.BlockConfig != null &&
                    CCUtils.IsMaxLimitReached(usageLimit.BlockConfig.Limit, usageLimit.BlockConfig.Unit, nowMonitoredBytes))
                {
                    CCUtils.LogDebug(false, "Maximum usage limit reached. Total bytes: {0}", nowMonitoredBytes);

                    //If post block configuration is not configured
                    if (usageLimit.PostBlockWarningConfig == null)
                    {
                        // The block limit was reached but there are no post-block settings, so
                        // there is nothing to announce or audit.
                        CCUtils.LogDebug(false, "Post block is not configured in Usage Limits");
                        return true;
                    }

                    // The alert is added only when a message ID exists; the audit check below
                    // still runs without one.
                    if (usageLimit.PostBlockWarningConfig.UserMsg != null &&
                        !string.IsNullOrEmpty(usageLimit.PostBlockWarningConfig.UserMsg.ID))
                    {
                        CCUtils.AddAlertMessage(networkParams, ref alerts, usageLimit.PostBlockWarningConfig.UserMsg.ID, GetMethodType(), true);
                        CCUtils.LogDebug(false, "Post block warning message  is informed to user with warning message id: {0} and total bytes used = {1} ",
                            usageLimit.PostBlockWarningConfig.UserMsg.ID, nowMonitoredBytes);
                    }

                    //Send audit if required
                    if (CCUtils.IsAuditEnabled(usageLimit.PostBlockWarningConfig.SendAudit))
                    {
                        AdapterId networkDeviceId = CCUtils.GetAdapterId(networkParams);
                        // Without an adapter ID the audit event is not built, and the troubleshoot
                        // trace below is skipped, although the alert above has already been
                        // queued.
                        if (networkDeviceId == null)
                        {
                            CCUtils.LogDebug(false, "Adapter ID is null");
                            return true;
                        }
                        CCUtils.LogDebug(false, "Audit is enabled and sent SQM");
                        // Sent bytes come before received bytes in this argument order.
                        CostControlEvent costEvent = CCUtils.GetSQMUsageEvent(networkDeviceId, EnumUsageRecordType.BlockedUsageLimitReached, sentBytes, rcvdBytes);
                        sydeTix.EventDispatchAndSink.MobilityEngineEventDispatcher.DispatchEvent(costEvent);
                    }

                    // Reached whenever the limit was hit and post-block settings exist, with or
                    // without a message or an audit.
                    _tsLog.TroubleshootInfo("USAGEALERT_WARNING", "Post block Warning:  Maximum configured limit reached in previous connection");
                }
            }
            return retVal;
        }
        
        /// <summary>
        /// Clean-up the resources
        /// </summary>
        /// <param name="reason">stop reason</param>
        /// <returns></returns>
        public override bool Stop(EnumPolicyStopReason reason)
        {
            // Holds no resources, so stopping only logs.
            CCUtils.LogDebug(true, "MethodPostBlock Stop.");
            return true;
        }
    }
}
