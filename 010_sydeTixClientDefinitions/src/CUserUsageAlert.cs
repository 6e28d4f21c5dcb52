/*
 * Holds a user's data usage alert settings for one data source and a list of network names,
 * alongside separate administrator limits, warnings and billing start.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CUserUsageAlert
    {
        /// <summary>
        /// New objects start with LimitPerMonth, InitialWarning, IncrementalWarning and
        /// HighBandwidth at -1, StartBillingPeriod at 1, PerMinute and GracePeriod at 5 and
        /// WarnAfterMonthlyLimit true, while Admin values stay 0 and NetworkNames null.
        /// DataContractSerializer does not run this constructor, so a member missing from the
        /// stream ends up 0 or false instead.
        /// </summary>
        public CUserUsageAlert()
        {
            LimitPerMonth = -1;
            InitialWarning = -1;
            IncrementalWarning = -1;
            StartBillingPeriod = 1;
            HighBandwidth = -1;
            PerMinute = 5;
            GracePeriod = 5;
            WarnAfterMonthlyLimit = true;
        }

        [DataMember]
        public EnumUsageDataSource UsageDataSource
        {
            get;
            set;
        }

        [DataMember]
        public long LimitPerMonth
        {
            get;
            set;
        }

        [DataMember]
        public long GracePeriod
        {
            get;
            set;
        }

        [DataMember]
        public long HighBandwidth
        {
            get;
            set;
        }

        [DataMember]
        public long PerMinute
        {
            get;
            set;
        }

        [DataMember]
        public long InitialWarning
        {
            get;
            set;
        }

        [DataMember]
        public long IncrementalWarning
        {
            get;
            set;
        }

        [DataMember]
        public bool WarnAfterMonthlyLimit
        {
            get;
            set;
        }

        [DataMember]
        public int StartBillingPeriod
        {
            get;
            set;
        }

        /// <summary>
        /// Null unless assigned; nothing in this class creates the list.
        /// </summary>
        [DataMember]
        public List<String> NetworkNames
        {
            get;
            set;
        }

        [DataMember]
        public long AdminLimitPerMonth
        {
            get;
            set;
        }

        [DataMember]
        public long AdminInitialWarning
        {
            get;
            set;
        }

        [DataMember]
        public long AdminIncrementalWarning
        {
            get;
            set;
        }

        /// <summary>
        /// Starts at 0, unlike StartBillingPeriod, which the constructor sets to 1.
        /// </summary>
        [DataMember]
        public int AdminStartBillingPeriod
        {
            get;
            set;
        }
    }
}
