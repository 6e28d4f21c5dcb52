/*
 * Applies usage limits to WiFi connections. Execute starts monitoring by loading the billing
 * period and prior usage, opening a new usage history, setting the current network, restoring the
 * last warning and subscribing to usage events. Stop undoes that setup, and alerts between the two
 * come from the base class's event handler.
 */
using System.Collections.Generic;
using sydeTix.EventDispatchAndSink;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.ConfigMgr;
using sydeTix.MobilityService.Events;
using sydeTix.MobilityServiceDataAccess;

namespace sydeTix.CMPolicyMgr
{
	internal class MethodWiFiUsageLimit : AbstractMethodCostControl
	{
		/*-----------------------------------------------------------------------------
			Constructor
		-----------------------------------------------------------------------------*/
        public MethodWiFiUsageLimit()
		{
		}

		~MethodWiFiUsageLimit()
		{
		}
		/*-----------------------------------------------------------------------------
			Execute	execute the method and fills the user alert
					messages
		-----------------------------------------------------------------------------*/
        public override bool Execute(CCParams networkParams, ref List<UserAlerts> alerts)
		{
            // Non-WiFi networks return false, while WiFi on an event other than InSession or
            // PostConnect returns true without starting monitoring.
            if (networkParams.CurrentNetwork.MediaType != EnumMediaType.WiFi)
            {
                CCUtils.LogDebug(false, "MethodWiFiUsageLimit method is not valid for event: {0}", networkParams.CurrentEvent.ToString());
				_tsLog.TroubleshootInfo("USAGEALERTS_ERROR", "Not valid event type for MethodWiFiUsageLimit method: " + networkParams.CurrentEvent.ToString());  								
                return false;
            }

			if (networkParams.CurrentEvent != EventType.InSession && networkParams.CurrentEvent != EventType.PostConnect)
			{
				CCUtils.LogDebug(false, "Not valid event type for MethodWiFiUsageLimit method: {0}", networkParams.CurrentEvent.ToString());
				_tsLog.TroubleshootInfo("USAGEALERTS_ERROR", "MethodWiFiUsageLimit Method configured is not Wifi: " + networkParams.CurrentNetwork.MediaType.ToString());
				return true;
			}
			
			// InitializeBillingCycle runs before InitializeTotalBytes, which logs the billing
			// bounds. _networkParam is set before InitializeLastWarning, which returns early when
			// it is null.
			_isConnected = true;
			InitializeBillingCycle();

			InitializeTotalBytes(networkParams);

			InitialLogs();

			UsageHistory db = new UsageHistory();
			db.StartNewUsageHistory(networkParams.CurrentNetwork);

           _networkParam = networkParams;
			
			InitializeLastWarning();

			RegisterForNetworkMonitorNotifications();
			string total = "0";
			// Example: 3,145,728 earlier bytes are 3 MB and are logged as "3"; with no earlier
			// usage "0" is logged.
			double d = _previousSessionRcvdBytes + _previousSessionSentBytes;
			
			if (d > 0)
			{
				d = d / (1024*1024);
				total = string.Format("{0:0.##}", d);
			}
			_tsLog.TroubleshootInfo("USAGEALERTS_STARTED", networkParams.CurrentNetwork.MediaType.ToString(), total);

            return true;
		}

		/*-----------------------------------------------------------------------------
			Stop		finish working of this method
		-----------------------------------------------------------------------------*/
        public override bool Stop(EnumPolicyStopReason reason)
		{
			if (_networkParam != null)
			{
				UsageHistory db = new UsageHistory();
				// When stopping for Exit, the usage history is left open.
				if (reason != EnumPolicyStopReason.Exit)
				{
					db.StopUsageHistory(_networkParam.CurrentNetwork);
				}

				EnforceDisconnection.Instance.Stop(reason);
				
				if (_highUsage != null)
				{
					_highUsage.Uninitialize();
					_highUsage = null;
				}

				_networkParam = null;
			}

			// These are reset and events unregistered even when monitoring never started.
			_isConnected = false;
			_lastWarning = 0;
			UnRegisterForNetworkMonitorNotifications();
	
			CCUtils.LogDebug(true, "MethodWiFiUsageLimit Stop.");
			_tsLog.TroubleshootInfo("USAGEALERTS_STOPPED");
			return true;
		}

		
		/// <summary>
		/// Clears all session counters, then loads the billing-period totals for this MAC address.
		/// Without a usage limit configuration the previous-session totals stay 0.
		/// </summary>
		private void InitializeTotalBytes(CCParams param)
		{
			long previousDownloaded = 0;
			long previousUploaded = 0;
			long totalBytesConsumed = 0;
			_currentSessionRcvdBytes = 0;
			_currentSessionSentBytes = 0;
			_previousSessionRcvdBytes = 0;
			_previousSessionSentBytes = 0;
			
			string macAddress = GetParamValue(PARAMNAME_MACADDRESS);
			
			UsageLimit usageLimitConfig = GetUsageLimitConfig();
            if (usageLimitConfig != null)
            {
                CCUtils.GetConsumedUsageForBillingPeriod(usageLimitConfig.BillingCycleConfig, param,
                                                                         out totalBytesConsumed, out previousDownloaded,
                                                                         out previousUploaded, macAddress);
                _previousSessionRcvdBytes = previousDownloaded;
                _previousSessionSentBytes = previousUploaded; 
                CCUtils.LogDebug(false, "Billing Cycle : " + _billingStart.ToString() + "to " + _billingEnd.ToString());
                CCUtils.LogDebug(false, "Total bytes used till now for billing cycle : " + totalBytesConsumed.ToString());
            }
		}
	}
}
