using System;
using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.NetworkStructs;
using sydeTix.MobilityServiceDataAccess;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// This method will measure mobile data usage
    /// </summary>
    internal class MethodEnforceUsageLimit : AbstractMethodCostControl
    {
        public MethodEnforceUsageLimit()
        {
        }

        /// <summary>
        /// This will initiate mobile data usage measurment
        /// </summary>
        /// <param name="networkParams"></param>
        /// <param name="alerts"></param>
        /// <returns></returns>
        public override bool Execute(CCParams networkParams, ref List<UserAlerts> alerts)
        {
            bool retVal= false;

            try
            {
                //this method is configured only for onconnect, onlogin event
                if (networkParams.CurrentEvent != EventType.InSession &&
                    networkParams.CurrentEvent != EventType.PostConnect)
                {
                    CCUtils.LogDebug(false, "Not valid event type for this method: {0}",
                        networkParams.CurrentEvent.ToString());
                    _tsLog.TroubleshootInfo("USAGEALERTS_ERROR", ("Not valid event type for MethodEnforceUsageLimit method: " + networkParams.CurrentEvent.ToString()));
                    return true;
                }

                //method is configured for mobile broadband only
                if (networkParams.CurrentNetwork.MediaType != EnumMediaType.MobileData)
                {
                    CCUtils.LogDebug(false, "MethodEnforceUsageLimit method is not valid for event: {0}",
                        networkParams.CurrentEvent.ToString());
                    _tsLog.TroubleshootInfo("USAGEALERTS_ERROR", ("MethodEnforceUsageLimit Method configured is not mobile data: " + networkParams.CurrentNetwork.MediaType.ToString()));
                    return false;
                }

                // Setup is ordered: the billing cycle must be initialized before
                // InitializeTotalBytes logs _billingStart and _billingEnd. _networkParam is stored
                // before monitoring registration so that Stop can find the network.
                _isConnected= true;

                //Initialize billing cycle
                InitializeBillingCycle();
                InitializeTotalBytes(networkParams);
                
                //Traces logs
                InitialLogs();

                //Create entry in cost control usage history
                UsageHistory usageHistory= new UsageHistory();
                usageHistory.StartNewUsageHistory(networkParams.CurrentNetwork);

                _networkParam = networkParams;

                InitializeLastWarning();

                //Register for network monitor notification
                RegisterForNetworkMonitorNotifications();

                //All code from below is to traces only
                string formattedUsage = "0";
                // This figure is in bytes; dividing by 1048576 turns it into MiB for the trace.
                // formattedUsage is only formatted and is not what gets logged.
                double sentAndReceived = _previousSessionRcvdBytes + _previousSessionSentBytes;
                if (sentAndReceived > 0)
                {
                    sentAndReceived = sentAndReceived / 1048576.0;
                    formattedUsage = string.Format("{0:0.##}", sentAndReceived);
                }

                _tsLog.TroubleshootInfo("USAGEALERTS_STARTED", networkParams.CurrentNetwork.MediaType.ToString(),sentAndReceived);
            }
            catch (Exception e)
            {
                _log.Error("Exception in Execute method:");
                _log.Error(e);
                _tsLog.TroubleshootInfo("USAGEALERTS_ERROR", "Exception in Execute method for mobile data");
            }
            // Execute returns true even when setup threw, so a failed start does not fail the
            // policy.
            retVal = true;

            return retVal;
        }

        #region private members

        /// <summary>
        /// Calculates the total bytes based on previous billing cycle
        /// </summary>
        /// <param name="param">network parameters</param>
        private void InitializeTotalBytes(CCParams param)
        {
            long txBytes = 0, rxBytes= 0, totalBytes= 0;
            _currentSessionRcvdBytes = 0;
            _currentSessionSentBytes = 0;
            _previousSessionRcvdBytes= 0;
            _previousSessionSentBytes= 0;

            UsageLimit usageLimit = GetUsageLimitConfig();
            // This loop runs at most once; the break makes it a null-guarded block. If no usage
            // limit is configured, both previous-session counters stay 0.
            while (usageLimit != null)
            {
                //Calculate the bytes consumed in billing period
                CCUtils.GetConsumedUsageForBillingPeriod(usageLimit.BillingCycleConfig, param, out totalBytes, out rxBytes, out txBytes, String.Empty);
                _previousSessionRcvdBytes = rxBytes;
                _previousSessionSentBytes = txBytes;
                CCUtils.LogDebug(false, "Billing Cycle : " + _billingStart.ToString() + "to " + _billingEnd.ToString());
                CCUtils.LogDebug(false, "Total bytes used till now: " + totalBytes.ToString());
                break;
            }
        }

        /// <summary>
        /// Stops mobile data usage monitoring
        /// </summary>
        /// <param name="reason"></param>
        /// <returns></returns>
        public override bool Stop(EnumPolicyStopReason reason)
        {
            if (_networkParam != null)
            {
                UsageHistory usageHistory = new UsageHistory();
                
                //Update usage history
                if (reason != EnumPolicyStopReason.Exit)
                {
                    usageHistory.StopUsageHistory(_networkParam.CurrentNetwork);
                }

                //stop enforcing disconnect
                EnforceDisconnection.Instance.Stop(reason);

                if (_highUsage != null)
                {
                    _highUsage.Uninitialize();
                    _highUsage = null;
                }

                _networkParam = null;
            }
            _isConnected= false;   
            _lastWarning = 0;

            UnRegisterForNetworkMonitorNotifications();
            //Tracing
            _log.Info("MethodEnforceUsageLimit Stop.");
            _tsLog.TroubleshootInfo("USAGEALERTS_STOPPED");

            return true;
        }
        #endregion
    }
}
