using System;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    /// <summary>
    /// One usage reading for a single network and data source.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CUsageMeterData
    {
        [DataMember]
        public EnumUsageDataSource UsageDataSource
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets Name of the network on which data is being transferred
        /// eg: Policy Network, Dial-Up Networking, etc. 
        /// </summary>
        [DataMember]
        public string NetworkName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets Amount of data transferred in bytes
        /// </summary>
        [DataMember]
        public long BytesUsed
        {
            get;
            set;
        }

        /// <summary>
        /// The admin and user limits are independent. Neither is checked against BytesUsed here.
        /// </summary>
        [DataMember]
        public long BytesAdminLimit
        {
            get;
            set;
        }

        [DataMember]
        public long BytesUserLimit
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets Start Time of the billing period
        /// </summary>
        [DataMember]
        public DateTime BillingStart
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets End Time of the billing period
        /// </summary>
        [DataMember]
        public DateTime BillingEnd
        {
            get;
            set;
        }
    }
}
