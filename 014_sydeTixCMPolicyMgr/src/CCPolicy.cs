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
    /// Invokes the callback to SNPMCore
    /// CostControl usage alert event 
    /// SNPMCore invokes CostControl Disconnect.
    /// </summary>
    public class CostControlEvent : AbstractMobilityEngineEvent
    {
    }


    /// <summary>
    /// Internal event carrying updated usage data of a network.
    /// </summary>
    public class UsageDataInternalEvent : AbstractMobilityEngineEvent
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data"></param>
        /// <param name="time"></param>
        public UsageDataInternalEvent(UsageMeterData data, DateTime time)
        {
            usageData = data;
            TimeStamp = time;
        }

        public override string Name
        {
            get
            {
                return this.GetType().Name;
            }
        }
        /// <summary>
        /// Usage data
        /// </summary>
        public readonly UsageMeterData usageData;
        public readonly DateTime TimeStamp;
    }

    /// <summary>
    /// Invokes the callback to SNPMCore
    /// CostControl usage alert event. 
    /// SNPMCore invokes CostControl Disconnect.
    /// </summary>
    public class CostControlUsageAlertEvent : CostControlEvent
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="alert"></param>
        /// <param name="adapterId"></param>
        /// <param name="omn"></param>
        public CostControlUsageAlertEvent(UserAlerts alert, AdapterId adapterId, OpenMobileNetwork omn)
        {
            AlertInfo = alert;
            AdapterID = adapterId;
            OpenMobileNetwork = omn;
        }


        /// <summary>
        /// Alert Information
        /// </summary>
        public readonly UserAlerts AlertInfo;
        public readonly AdapterId AdapterID;
        public readonly OpenMobileNetwork OpenMobileNetwork;
    }


    public class CostControlDisconnectEvent : CostControlEvent
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reasonCode"></param>
        /// <param name="adapterId"></param>       
        public CostControlDisconnectEvent(EnumDisconnectReason reasonCode, AdapterId adapterId)
        {
            ReasonCode = reasonCode;
            AdapterID = adapterId;
        }

        public readonly EnumDisconnectReason ReasonCode;
        public readonly AdapterId AdapterID;
    }

    public class CostControlSQMUsageEvent : CostControlEvent
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="adapterId"></param>
        /// <param name="bytesRecvd"></param>
        /// <param name="bytesSent"></param>
        /// <param name="record"></param>
        public CostControlSQMUsageEvent(AdapterId adapterId, long bytesRecvd, long bytesSent, string record)
        {           
            AdapterID =  adapterId;
            BytesReceived = bytesRecvd;
            BytesSent = bytesSent;
            TotalUsage = bytesSent + bytesRecvd;
            Record = record;
        }

        public readonly AdapterId AdapterID;
        public readonly long BytesReceived;
        public readonly long BytesSent;
        public readonly long TotalUsage;
        public readonly string Record;
    }

    public class CostControlSessionTimeoutEvent : CostControlEvent
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="adapterId"></param>
        /// <param name="sessionTimeout"></param>
        public CostControlSessionTimeoutEvent( AdapterId adapterId, long sessionTimeout)
        {
            AdapterID = adapterId;
            SessionTimeout = sessionTimeout;
        }

        public readonly AdapterId AdapterID;
        public readonly long SessionTimeout;
    }


    /// <summary>
    /// ConstControl Policy for Cost Control Preference
    /// </summary>
    public class CostControlPolicy : AbsPolicy, ICostControlPolicy
    {

        private CCParams _networkParamsExecuted;

        public CostControlPolicy() :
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
            // Criteria may be null here; Execute then treats a policy with no criteria as matching
            // every network.
            _policy = p;
            _policyCriteria = CriteriaFactory.GetCriteria(p.Criteria);
            _action = CostControlActionsFactory.GetAction(p.ActionList);
            if (_action == null)
            {
                _log.Info("Action is not available for Policy event : {0}", p.Event.ToString());
                return false;
            }
            _log.Info("Initialization completed for Policy event : {0}", p.Event.ToString());

            return true;
        }

        public bool Execute(CCParams networkParams, ref List<UserAlerts> alerts)
        {
            bool ret = true;
            
            if (_policyCriteria != null)
            {
                if (_policyCriteria.IsSatisfied(networkParams) != true)
                {
                    _log.Info("Criteria not satisfied: CurrentNetworkParams: CurretnAdapter:{0}, CurrentEvent:{1}, CurrentNetwork:{2}", networkParams.CurrentAdapter, networkParams.CurrentEvent, networkParams.CurrentNetwork);
                    LogFailedCriteriaList(_policy.Criteria);
                    return false;
                }
            }
            // If the policy holds a condition or logical node that could not be built, return false
            else if (_policy.Criteria != null && _policy.Criteria.Item != null)
            {
                if ((_policy.Criteria.Item is Condition)
                    || (_policy.Criteria.Item is LogicalNodeType))
                {
                    _log.Info("Criteria is available and not deserialized");
                    return false;
                }
            }

            // The executed parameters are kept so that Stop can tell whether a media-specific stop
            // applies to this policy.
            _networkParamsExecuted = networkParams;
            if (_action != null)
            {
                IActionConstControl a = _action as IActionConstControl;
                if (a != null)
                {
                    a.Execute(networkParams,ref alerts);
                }
            }
            // Returns true whenever the criteria pass, whatever the action did.
            return ret;
        }

        public override bool Stop(EnumMediaType mediaType, EnumPolicyStopReason reason)
        {
            // Undefined media stops the policy whatever it last ran on; any other media type must
            // match the last network executed.
            if (mediaType == EnumMediaType.Undefined)
            {
                base.Stop(mediaType, reason);
            }
            else if ((_networkParamsExecuted != null) && (_networkParamsExecuted.CurrentNetwork != null) && (mediaType == _networkParamsExecuted.CurrentNetwork.MediaType))
            {
                base.Stop(mediaType, reason);
                _log.Info("Network matches. Policy stopped.");
            }

            return true;
        }

        /// <summary>
        /// Log Failed Criteria list
        /// </summary>
        /// <param name="ct"></param>
        private void LogFailedCriteriaList(CriteriaType ct)
        {
            // Walks the criteria tree and logs each condition's variables, so the log shows the
            // conditions of a policy that was skipped.
            if ((ct != null) && (ct.Item != null))
            {
                if (ct.Item is Condition)
                {
                    LogPolicyConditions(ct.Item as Condition);
                }
                else if (ct.Item is LogicalNodeType)
                {
                    GetLogicalNode(ct.Item as LogicalNodeType);
                }
                else
                    _log.Info("Unknown condition");
            }

            return;
        }

        private void GetLogicalNode(LogicalNodeType lg)
        {
            LogFailedCriteriaList(lg.Left);
            LogFailedCriteriaList(lg.Right);
        }

        /// <summary>
        /// Log the conditions that caused the policy to be dropped
        /// </summary>
        /// <param name="c"></param>
        private void LogPolicyConditions(Condition c)
        {
            if (c != null)
            {
                foreach (Variable v in c.Variables)
                {
                    _log.Info("Configured Policies: PolicyCondition:{0}, ConfiguredValue:{1} ", v.Name, v.Value);
                }
            }
        }
    }
}
