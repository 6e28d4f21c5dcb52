/*
 * Tracks one network adapter's data use within a billing period and raises user alerts and audit
 * events as configured thresholds are crossed. A subclass starts monitoring by loading the billing
 * period and earlier usage, setting _networkParam, restoring _lastWarning and registering for
 * usage events. After that, each SessionUsageDataEvent for the matching adapter updates the usage
 * history, dispatches a usage meter event and runs ValidateLimits. ValidateLimits checks the block
 * limit first, which can start a disconnection and end the pass, then high usage, then the first
 * and incremental warnings. Alerts gathered along the way are shown by ManageAlerts, and
 * _lastWarning is written to the database so InitializeLastWarning can read it back.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.ConfigMgr;
using sydeTix.BasicStructs;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;
using sydeTix.TroubleshootLogger;

namespace sydeTix.CMPolicyMgr
{
	internal abstract class AbstractMethodCostControl : AbstractMethod, IMethodCostControl
	{
		protected  ITroubleShootLog _tsLog = new TroubleshootLog();
		/// <summary>
		/// Parameter names looked up through GetParamValue; UsageLimit names the configuration
		/// entry that holds every threshold used here.
		/// </summary>
		protected const string PARAMNAME_USER_MESSAGE = "UserMessage";
		protected const string PARAMNAME_AUDIT_ENABLED = "AuditEnabled";
		protected const string PARAMNAME_USAGE_LIMIT = "UsageLimit";
		protected const string PARAMNAME_MACADDRESS = "MacAddress";
		/// <summary>
		/// Sample interval used when the configured one parses to zero or less.
		/// </summary>
		protected const int DefaultSampleInterval = 5;
		/// <summary>
		/// Passed to HighUsageImpl.Initialize as its third argument on every initialization.
		/// </summary>
		protected const int UsageCheckingInterval = 10;

		/// <summary>
		/// Totals from earlier sessions in the billing period, loaded by the subclass at start and
		/// added to the current session on every usage event.
		/// </summary>
		protected long _previousSessionRcvdBytes;
		protected long _previousSessionSentBytes;
		/// <summary>
		/// Current-session counts are replaced, not added to, by each usage event, so the event
		/// values are treated as running session totals.
		/// </summary>
		protected long _currentSessionRcvdBytes;
		protected long _currentSessionSentBytes;
		/// <summary>
		/// Billing period bounds set by InitializeBillingCycle and sent with every usage meter
		/// event; without a usage limit configuration they keep their earlier values.
		/// </summary>
		protected DateTime _billingStart;
		protected DateTime _billingEnd;
		/// <summary>
		/// Byte total at which the last warning or block alert was shown, or 0 when none has been.
		/// Zero lets the first warning fire, and incremental warnings are measured from this value.
		/// </summary>
		protected long _lastWarning;
		/// <summary>
		/// Created on the first high-usage check that has a configuration, and kept until the
		/// subclass uninitializes it.
		/// </summary>
		protected HighUsageImpl _highUsage;
		/// <summary>
		/// Network being monitored; while it is null, usage events are ignored.
		/// </summary>
		protected CCParams _networkParam;
		/// <summary>
		/// When false, the block alert and single alerts are not shown, and a queued run of alerts
		/// stops before its next message.
		/// </summary>
		protected bool _isConnected;

		/*-----------------------------------------------------------------------------
			Constructor
		-----------------------------------------------------------------------------*/
		public AbstractMethodCostControl()
		{
		}
		/*-----------------------------------------------------------------------------
			Execute	execute the method and fills the user alert
					messages
		-----------------------------------------------------------------------------*/
		public abstract bool Execute(CCParams networkParams, ref List<UserAlerts> alerts);

		/*-----------------------------------------------------------------------------
			Logs the user defined limits
		-----------------------------------------------------------------------------*/
		protected void InitialLogs()
		{
			// Only the limits present in the configuration are logged; with no configuration
			// nothing is written.
			UsageLimit usageLimitConfig = GetUsageLimitConfig();
			if (usageLimitConfig != null)
			{
				if (usageLimitConfig.BlockConfig != null)
				{
					_log.Info("Maximum limit: " + usageLimitConfig.BlockConfig.Limit);
				}
				if (usageLimitConfig.FirstWarning != null)
				{
					_log.Info("Initial warning limit: " + usageLimitConfig.FirstWarning.Limit);
				}
				if (usageLimitConfig.IncrementalWarning != null)
				{
					_log.Info("Incremental warning limit: " + usageLimitConfig.IncrementalWarning.Limit);
				}
			}
		}

		/*-----------------------------------------------------------------------------
			Gets the usage limits from configuration
		-----------------------------------------------------------------------------*/
		protected UsageLimit GetUsageLimitConfig()
		{
			// An empty or missing entry name returns null, which every caller here reads as no
			// limits configured.
			string usageLimit = GetParamValue(PARAMNAME_USAGE_LIMIT);
			UsageLimit usageLimitConfig = null;
			if (!String.IsNullOrEmpty(usageLimit))
			{
				ConfigManager.ConfigManagerInstance.GetUsageLimits(usageLimit, out usageLimitConfig);	
			}

			return usageLimitConfig;
		}

		protected bool InitializeBillingCycle()
		{
			UsageLimit usageLimitConfig = GetUsageLimitConfig();
			if (usageLimitConfig != null)
			{
				// Fills both billing bounds through out parameters; the method returns true
				// whether or not a configuration exists.
				CCUtils.GetBillingPeriod(usageLimitConfig.BillingCycleConfig, out _billingStart, out _billingEnd);
			}
			return true;
		}

		/// <summary>
		/// Returns false only when no usage limit is configured and true otherwise, including after
		/// a caught exception. Checks run in a fixed order: block limit, high usage, then first or
		/// incremental warning, with the collected alerts shown at the end.
		/// </summary>
		protected bool ValidateLimits(long totalBytesConsumed, long totalBytesRecvd, long totalBytesSent)
		{
			try
			{
				// Alerts from the high-usage and warning steps collect here and are shown only
				// when at least one was added.
				List<UserAlerts> alerts = new List<UserAlerts>();
				UsageLimit usageLimitConfig = GetUsageLimitConfig();
				if (usageLimitConfig == null)
				{
					CCUtils.LogDebug(false, "Usage limit object is null. exiting");
					return false;
				}

				if (_networkParam.CurrentNetwork.MediaType == EnumMediaType.WiFi)
				{
					CCUtils.LogDebug(true, "Total consumed bytes: {0}  Network name: {1}   ",
							totalBytesConsumed, _networkParam.CurrentNetwork.NetworkName);
				}
				else
				{
					CCUtils.LogDebug(true, "Total consumed bytes: {0}  Network name({1}): {2}   ",
						totalBytesConsumed, CCUtils.GetSubscriberId(), _networkParam.CurrentNetwork.NetworkName);
				}

				// A reached block limit returns at once, so no high-usage or warning alert is
				// raised on that event.
				if (ProcessUsageLimit(_networkParam, usageLimitConfig.BlockConfig, totalBytesRecvd, totalBytesSent, totalBytesConsumed, ref alerts))
				{
					return true;
				} 
				
				ProcessHighUsageBandwidth(_networkParam, usageLimitConfig.HighUsageConfig, totalBytesRecvd, totalBytesSent, totalBytesConsumed, ref alerts);

				// The first and incremental warnings are considered only once the first warning
				// limit has been reached.
				if (IsFirstWarningLimitReached(usageLimitConfig.FirstWarning, totalBytesConsumed))
				{
					long ilimit = 0;

					// Without an incremental warning, ilimit stays 0 and only the first warning
					// can fire.
					if (usageLimitConfig.IncrementalWarning != null)
					{
						ilimit = CCUtils.GetMaxLimit(usageLimitConfig.IncrementalWarning.Limit, usageLimitConfig.IncrementalWarning.Unit);
					}
						
					long flimit = CCUtils.GetMaxLimit(usageLimitConfig.FirstWarning.Limit, usageLimitConfig.FirstWarning.Unit);
					
					// Example: a first limit of 100 MB and an increment of 50 MB send totals of
					// 150 MB or more to the incremental check. Between 100 and 150 MB the first
					// warning fires only while _lastWarning is still 0, and otherwise nothing
					// happens.
					if ((ilimit != 0) && (totalBytesConsumed >= (flimit + ilimit)))
					{
						ProcessIncrementalWarning(_networkParam, usageLimitConfig.IncrementalWarning, totalBytesRecvd, totalBytesSent, totalBytesConsumed, ref alerts);
					}
					else if (_lastWarning == 0)
					{
						ProcessFirstWarning(_networkParam, usageLimitConfig.FirstWarning, totalBytesRecvd, totalBytesSent, totalBytesConsumed, ref alerts);
						// The first warning is stored in the database even when no message ID is
						// configured, although _lastWarning changes only when one is.
						UpdateAlertToDB(totalBytesConsumed);
						_tsLog.TroubleshootInfo("USAGEALERT_WARNING", "Initial Limit Warning:  Initial configured limit reached in current session");
					}
				}

				if (alerts.Count > 0)
				{
					ManageAlerts(alerts);
				}
			}
			catch (Exception exc)
			{
				_log.Error("Exception in InitiateAlertValidation.");
				_log.Error(exc);
			}

			return true;
		}

		/// <summary>
		/// Returns true when high usage is detected and handled. Returns false when there is no
		/// configuration, when it is not detected, when the adapter ID is missing for an audit, or
		/// when an exception is caught.
		/// </summary>
		private bool ProcessHighUsageBandwidth(CCParams networkParams, HighUsage highUsageConfig, long totalBytesRecvd, long totalBytesSent, 
											long totalConsumed, ref List<UserAlerts> alerts)
		{
			try
			{
				if (highUsageConfig == null)
				{
					return false;
				}

				// Built once from the configuration seen on the first check; a later configuration
				// change takes effect only after the subclass clears _highUsage.
				if (_highUsage == null)
				{
					InitializeHighUsage(highUsageConfig);
				}

				CCUtils.LogDebug(true, "checking High usage");

				// HighUsageImpl judges high usage from the running total it is given on each call.
				if(_highUsage.IsHighUsageDetected(totalConsumed))
				{
					CCUtils.LogDebug(false, "High usage detected");
					if (highUsageConfig.UserMsg != null && !string.IsNullOrEmpty(highUsageConfig.UserMsg.ID))
					{
						CCUtils.AddAlertMessage(networkParams, ref alerts, highUsageConfig.UserMsg.ID, GetMethodType(), false);
					}
					_log.Info("High usage warning message  is informed to user with warning message id: {0} and total bytes used = {1} ", highUsageConfig.UserMsg.ID, totalConsumed);

					// The audit event is dispatched after the alert has been queued, and it needs
					// an adapter ID.
					if (CCUtils.IsAuditEnabled(highUsageConfig.SendAudit))
					{
						AdapterId adapterId = CCUtils.GetAdapterId(networkParams);
                        if (adapterId == null)
                        {
                            CCUtils.LogDebug(false, "adapter id is null");
                            return false;
                        }

						CCUtils.LogDebug(false, "Audit is enabled and sending SQM");
						CostControlEvent evt = CCUtils.GetSQMUsageEvent(adapterId, EnumUsageRecordType.HighUsageThresholdReached, totalBytesRecvd, totalBytesSent);
						MobilityEngineEventDispatcher.DispatchEvent(evt);
					}

					return true;
				}
			}
			catch (Exception exc)
			{
				_log.Error("Exeception in ProcessHighUsageBandwidth: ");
				_log.Error(exc);
			}			
			
			return false; 
		}
		
		private bool IsFirstWarningLimitReached(Warning firstWarning, long totalBytesConsumed)
		{
			// A missing first warning counts as never reached.
			return ((firstWarning != null) && CCUtils.IsMaxLimitReached(firstWarning.Limit, firstWarning.Unit, totalBytesConsumed));
		}

		private void InitializeHighUsage(HighUsage highUsageConfig)
		{
			// A new instance is always assigned, even when the configuration is incomplete, so the
			// lazy creation in ProcessHighUsageBandwidth happens only once. Initialize runs only
			// when the limit, the unit and a parseable sample interval are all present.
			_highUsage = new HighUsageImpl();
			if(highUsageConfig == null)
			{
				CCUtils.LogDebug(false, "High usage config object is null");
				return;
			}
			if (!string.IsNullOrEmpty(highUsageConfig.Limit) && !string.IsNullOrEmpty(highUsageConfig.Unit))
			{
				long limit = CCUtils.GetMaxLimit(highUsageConfig.Limit, highUsageConfig.Unit);

				string sampleIntervalVal = highUsageConfig.SampleInterval;

				if(!string.IsNullOrEmpty(sampleIntervalVal))
				{
					int sampleInterval = 0;
					if(Int32.TryParse(highUsageConfig.SampleInterval, out sampleInterval))
					{
						// Example: a configured interval of "0" or "-3" becomes 5, while "abc"
						// fails to parse and leaves the instance uninitialized.
						if (sampleInterval <= 0)
						{
							sampleInterval = DefaultSampleInterval;
						}

						_highUsage.Initialize(sampleInterval, limit,UsageCheckingInterval);
                        CCUtils.LogDebug(true, "Initialized High usage ");
					}	
				}
			}
		}

		/// <summary>
		/// Returns true when the block limit is reached, including when a disconnection is already
		/// under way, and this tells ValidateLimits to stop. Returns false when the adapter ID is
		/// missing, the limit is not reached, or a message is configured but the network is not
		/// connected.
		/// </summary>
		private bool ProcessUsageLimit(CCParams networkParams, Block block, long totalBytesRecvd, long totalBytesSent, long totalBytesConsumed, ref List<UserAlerts> alerts)
		{
			CCUtils.GetOpenMobileNetwork(networkParams);

			AdapterId adapterId = CCUtils.GetAdapterId(networkParams);
            if (adapterId == null)
            {
                CCUtils.LogDebug(false, "adapter id is null");
                return false;
            }

			CCUtils.LogDebug(true, "Checking usage limit threshold");
			
			if (IsUsageLimitReached(block, totalBytesConsumed))
			{
				// Once a disconnection has started, later events report the limit as reached
				// without alerting again.
				if (EnforceDisconnection.Instance._isDisconnectInitiated)
				{
					return true;
				}

				CCUtils.LogDebug(false, "Usage Limit threshold Reached.");
				if (block.UserMsg != null && !string.IsNullOrEmpty(block.UserMsg.ID))
				{
					//show warning message
					if (!_isConnected)
					{
						return false;
					}

					UpdateAlertToDB(totalBytesConsumed);

					// The block alert is sent straight away instead of through the alert list,
					// because ValidateLimits returns before ManageAlerts.
					CCUtils.SendUsageAlert(_networkParam, adapterId, block.UserMsg.ID, GetMethodType(), false);
					// Recording the block total also moves the base that incremental warnings are
					// measured from.
					_lastWarning = totalBytesConsumed;
					_log.Info("Usage Limit reached and informed user with warning message id: {0} and total bytes used = {1} ", block.UserMsg.ID, totalBytesConsumed);
					
					if (CCUtils.IsAuditEnabled(block.SendAudit))
					{
						CCUtils.LogDebug(false, "Audit enabled and sending SQM");
						CostControlEvent evt = CCUtils.GetSQMUsageEvent(adapterId, EnumUsageRecordType.UsageLimitReached, totalBytesRecvd, totalBytesSent);
						MobilityEngineEventDispatcher.DispatchEvent(evt);
					}
				}
				_tsLog.TroubleshootInfo("USAGEALERT_WARNING", "Maximum Limit Warning:  Maximum configured limit reached in current session");
				// Disconnection starts whether or not a user message was configured, using the
				// configured DisconnectAfter value.
				EnforceDisconnection.Instance.InitiateDisconnect(block.DisconnectAfter, adapterId);
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Static, so it can be checked without an instance; a null block configuration counts as
		/// never reached.
		/// </summary>
		public static bool IsUsageLimitReached(Block blockConfig, long totalBytesConsumed)
		{
			return ((blockConfig != null) && CCUtils.IsMaxLimitReached(blockConfig.Limit, blockConfig.Unit, totalBytesConsumed));
		}

		private bool ProcessFirstWarning(CCParams networkParams, Warning firstWarning, long totalBytesRecvd, long totalBytesSent, long totalBytesConsumed, ref List<UserAlerts> alerts)
		{
			CCUtils.LogDebug(true, "First Warning limit reached");
			// Without a message ID, nothing is queued and _lastWarning stays 0, so the first
			// warning can fire again on later events.
			if (firstWarning.UserMsg != null && !string.IsNullOrEmpty(firstWarning.UserMsg.ID))
			{
				CCUtils.AddAlertMessage(networkParams, ref alerts, firstWarning.UserMsg.ID, GetMethodType(), false);
				_lastWarning = totalBytesConsumed;
				_log.Info("First warning message  is informed to user with warning message id: {0} and total bytes used = {1} ", firstWarning.UserMsg.ID, totalBytesConsumed);
				if (CCUtils.IsAuditEnabled(firstWarning.SendAudit))
				{
					AdapterId adapterId = CCUtils.GetAdapterId(networkParams);
                    if (adapterId == null)
                    {
                        CCUtils.LogDebug(false, "adapter id is null");
                        return false;
                    }

					CCUtils.LogDebug(false, "Audit enabled and sending SQM");
					CostControlEvent evt = CCUtils.GetSQMUsageEvent(adapterId, EnumUsageRecordType.InitialThresholdReached, totalBytesRecvd, totalBytesSent);
					MobilityEngineEventDispatcher.DispatchEvent(evt);
				}
			}

			return true;
		}		
		
		private bool ProcessIncrementalWarning(CCParams networkParams, Warning incremental, long totalBytesRecvd, long totalBytesSent, long totalBytesConsumed, ref List<UserAlerts> alerts)
		{
			CCUtils.LogDebug(true, "Checking incremental warning");
			// The threshold check also moves _lastWarning forward, so each increment can fire only
			// once.
			if (IsIncrementalWarningReached(incremental, totalBytesConsumed))
			{
				CCUtils.LogDebug(false, "Incremental warning reached ");
				if (incremental.UserMsg != null && !string.IsNullOrEmpty(incremental.UserMsg.ID))
				{
					//Show warning
					CCUtils.AddAlertMessage(networkParams, ref alerts, incremental.UserMsg.ID, GetMethodType(), false);
					_log.Info("Incremental warning message displayed to user with warning message id: {0} and total bytes used = {1} ", incremental.UserMsg.ID, totalBytesConsumed);
					if (CCUtils.IsAuditEnabled(incremental.SendAudit))
					{
						AdapterId adapterId = CCUtils.GetAdapterId(networkParams);
                        if (adapterId == null)
                        {
                            CCUtils.LogDebug(false, "adapter id is null");
                            return false;
                        }

						CCUtils.LogDebug(false, "Audit enabled and sending SQM");
						CostControlEvent evt = CCUtils.GetSQMUsageEvent(adapterId, EnumUsageRecordType.IncrementalThresholdReached, totalBytesRecvd, totalBytesSent);
						MobilityEngineEventDispatcher.DispatchEvent(evt);
					}
				}
				// The database is updated whenever an increment is reached, even when no message
				// ID is configured.
				UpdateAlertToDB(totalBytesConsumed);
				_tsLog.TroubleshootInfo("USAGEALERT_WARNING", "Incremental Limit Warning:  Incremental configured limit reached in current session");
			}
			return true;
		}


		private void ManageAlerts(List<UserAlerts> alerts)
		{
			OpenMobileNetwork omn = CCUtils.GetOpenMobileNetwork(_networkParam);
			AdapterId adapterId = CCUtils.GetAdapterId(_networkParam);
            if (adapterId == null)
            {
                CCUtils.LogDebug(false, "adapter id is null");
                return;
            }

			// One alert is sent on the calling thread. Two or more go out one after another on a
			// background thread with a 5-second pause between them.
			if (alerts.Count == 1)
			{
				//one single message
				if (!_isConnected)
				{
					return;
				}
								
				UserAlerts lastAlert = alerts[0];
				CCUtils.SendUsageAlert(omn, adapterId, lastAlert);
				
			}

			else
			{
				//more messages
				Thread userAlertsThread = ManagedThread.CreateThread("3G User alerts",
									delegate(object p)
									{
                                        try
                                        {
                                            // The alert list arrives as the first element of the
                                            // object array passed to Start.
                                            List<UserAlerts> alts = (((object[])p)[0] as List<UserAlerts>);
                                            foreach (UserAlerts alert in alts)
                                            {
                                                // Checked before each alert, so ending the
                                                // connection cancels the alerts not yet sent.
                                                if (!_isConnected)
                                                {
                                                    return;
                                                }
                                                CCUtils.SendUsageAlert(omn, adapterId, alert);
                                                Thread.Sleep(5000);//user should be able to read the message										
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            _log.Error("Exeception in ManageAlerts: ");
                                            _log.Error(exc);
                                        }
                                        
									});
								
				// As a background thread it does not keep the process alive while alerts are still
				// pending.
				userAlertsThread.IsBackground = true;
				userAlertsThread.Start(new object[] { alerts });
			}
		}

		/// <summary>
		/// Fires when usage has grown by one increment since _lastWarning, or at once when
		/// _lastWarning is 0, and records the new total. Example: _lastWarning of 120 MB and an
		/// increment of 50 MB fire at 170 MB, which becomes the new base. A limit that is not
		/// numeric never fires.
		/// </summary>
		private bool IsIncrementalWarningReached(Warning incremental, long totalBytesConsumed)
		{
			bool reached = false;
			long incrementalUsage = 0;
			if (incremental != null && !string.IsNullOrEmpty(incremental.Limit) && !string.IsNullOrEmpty(incremental.Unit))
			{
			
				if (Int64.TryParse(incremental.Limit, out incrementalUsage))
				{
					// Unlike the other thresholds, the limit is parsed here as an integer and then
					// converted to bytes by unit.
					long incrementalBytes = CCUtils.GetUsageLimitInBytes(incremental.Unit, incrementalUsage);
					if (_lastWarning != 0)
					{
						if (totalBytesConsumed >= (_lastWarning + incrementalBytes))
						{
							CCUtils.LogDebug(false, "Incremental usage from last warning: {0}", (totalBytesConsumed - _lastWarning));
							_lastWarning = totalBytesConsumed;
							reached = true;
						}
					}
					else
					{
						//initial wait is over
						_lastWarning = totalBytesConsumed;
						reached = true;
					}
				}
			}
			return reached;
		}

		protected void RegisterForNetworkMonitorNotifications()
		{
			MobilityEngineEventDispatcher.RegisterEvent(
						new CMPHandleUsageEventDelegate(
							OnUsageStatisticsEvent));
		}

		protected void UnRegisterForNetworkMonitorNotifications()
		{
			MobilityEngineEventDispatcher.UnregisterEvent(
						new CMPHandleUsageEventDelegate(
							OnUsageStatisticsEvent));
		}

		protected delegate void CMPHandleUsageEventDelegate(SessionUsageDataEvent evt);

		/// <summary>
		/// Handles only events whose adapter GUID matches the monitored network and only WiFi or
		/// mobile data media.
		/// </summary>
		public void OnUsageStatisticsEvent(SessionUsageDataEvent evt)
		{
			if ((_networkParam != null) && (_networkParam.CurrentNetwork.DeviceID == evt.AdapterGUID))
			{
				if ((_networkParam.CurrentNetwork.MediaType == EnumMediaType.WiFi) ||
					(_networkParam.CurrentNetwork.MediaType == EnumMediaType.MobileData))
				{
					UsageHistory db = new UsageHistory();
					// The usage history is updated before any threshold is checked.
					db.UpdateUsageHistory(_networkParam.CurrentNetwork, evt.BytesReceived, evt.BytesSent);

					_currentSessionRcvdBytes = evt.BytesReceived;
					_currentSessionSentBytes = evt.BytesSent;
					// Example: earlier sessions of 100 received and 50 sent, plus an event of 30
					// received and 20 sent, give a total of 200 bytes.
					long totalBytesConsumed = _previousSessionRcvdBytes + _previousSessionSentBytes + _currentSessionRcvdBytes + _currentSessionSentBytes;

					long totalBytesRecieved = _previousSessionRcvdBytes + _currentSessionRcvdBytes;
					long totalBytesSent = _previousSessionSentBytes + _currentSessionSentBytes;
					
					//send SQM event for showing usage
					SendCurrentUsageStatitics(totalBytesConsumed);
					ValidateLimits(totalBytesConsumed, totalBytesRecieved, totalBytesSent);
				}
			}
		}
		
		/// <summary>
		/// WiFi reports the network name, while mobile data reports the subscriber ID and whether
		/// the device is roaming. Other media leave the source and name at their defaults.
		/// </summary>
		protected void SendCurrentUsageStatitics(long totalBytes)
		{
			UsageMeterData data = new UsageMeterData();

			if (_networkParam.CurrentNetwork.MediaType == EnumMediaType.WiFi)
			{
				data.UsageDataSource = EnumUsageDataSource.WiFi;
				data.NetworkName = _networkParam.CurrentNetwork.NetworkName;
			}
			else if (_networkParam.CurrentNetwork.MediaType == EnumMediaType.MobileData)
			{
				data.NetworkName = CCUtils.GetSubscriberId();
				if (CCUtils.IsRoaming(_networkParam))
				{
					data.UsageDataSource = EnumUsageDataSource.MBBRoaming;
				}
				else
				{
					data.UsageDataSource = EnumUsageDataSource.MBBNonRoaming;
				}
			}

			data.BytesUsed = totalBytes;
			data.BillingStart = _billingStart;
			data.BillingEnd = _billingEnd;
			
			UsageDataInternalEvent evt = new UsageDataInternalEvent(data, DateTime.UtcNow);

			MobilityEngineEventDispatcher.DispatchEvent(evt);
		}

		/// <summary>
		/// Resets _lastWarning to 0 and then loads it from the database for the current billing
		/// cycle. It needs _networkParam to be set first and otherwise keeps 0.
		/// </summary>
		protected void InitializeLastWarning()
		{
			_lastWarning = 0;
			UsageLimit usageLimitConfig = GetUsageLimitConfig();
			if (usageLimitConfig == null)
			{
				return;
			}

			if (_networkParam == null)
			{
				return;
			}
			string macAddress = GetParamValue(PARAMNAME_MACADDRESS);
			CCUtils.GetLastWarningFromDB(_networkParam, usageLimitConfig.BillingCycleConfig, out _lastWarning, macAddress);
		}

		/// <summary>
		/// WiFi alerts are stored under the MacAddress parameter value, while other media pass an
		/// empty string. Returns false only when no usage limit is configured.
		/// </summary>
		private bool UpdateAlertToDB(long totalBytesConsumed)
		{
			UsageLimit usageLimitConfig = GetUsageLimitConfig();
			if (usageLimitConfig == null)
			{
				CCUtils.LogDebug(false, "Usage limit object is null. exiting");
				return false;
			}

			if (_networkParam.CurrentNetwork.MediaType == EnumMediaType.WiFi)
			{
				string macAddress = GetParamValue(PARAMNAME_MACADDRESS);
				CCUtils.UpdateUsageAlertToDB(_networkParam, usageLimitConfig.BillingCycleConfig, totalBytesConsumed, macAddress);
			}
			else
			{
				CCUtils.UpdateUsageAlertToDB(_networkParam, usageLimitConfig.BillingCycleConfig, totalBytesConsumed, "");
			}

			return true;
		}
	}
}
