/*
 * Usage metering types. UsageMeterEventArg carries a list of UsageMeterData with a timestamp, and
 * UsageMeterRegEventArg carries one registration flag. UsageDataDB pairs an id with a total, and
 * UsageMeterData holds one network's bytes used, admin and user limits and billing period. The two
 * event args take their values in the constructor and expose them as readonly fields, so the
 * fields cannot be reassigned later. The list reference is still shared with the caller and stays
 * mutable. UsageMeterData has a full constructor and a parameterless one used with its settable
 * properties.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public class UsageMeterEventArg : AbstractTransactionEvent, IBaseEventArg
    {
        public readonly List<UsageMeterData> UsageMeterList;
        public readonly DateTime TimeStamp;

        public UsageMeterEventArg(List<UsageMeterData> usageMeter, DateTime time)
        {
            this.UsageMeterList = usageMeter;
            this.TimeStamp = time;
        }

        /// <summary>
        /// Taken from the runtime type, so a subclass reports its own name.
        /// </summary>
        public override string Name
        {
            get
            {
                return this.GetType().Name;
            }
        }
    }

    [Serializable]
    public class UsageMeterRegEventArg : AbstractTransactionEvent, IBaseEventArg
    {
        public readonly bool IsReg;

        public UsageMeterRegEventArg(bool isReg)
        {
            this.IsReg = isReg;
        }
    }

    public class UsageDataDB
    {
        private string _id;
        private long _totalUsage;

        public string ID
        {
            get {return _id;}
            set { _id = value;}
        }

        public long TotalUsage
        {
            get { return _totalUsage; }
            set { _totalUsage = value; }
        }
    }

    public class UsageMeterData
    {
        public UsageMeterData()
        {
            //Default constructor needed for LINQ.
        }

        /// <summary>
        /// Stores the values as given. It does not check that start precedes end, or that
        /// totalBytes stays within either limit.
        /// </summary>
        public UsageMeterData(EnumUsageDataSource source, string networkName, long totalBytes, long adminLimit, long userLimit, DateTime start, DateTime end)
        {
            _usageDataSource = source;
            _networkName = networkName;
            _bytesUsed = totalBytes;
            _bytesAdminLimit = adminLimit;
            _bytesUserLimit = userLimit;
            _billingStart = start;
            _billingEnd = end;
        }

        private EnumUsageDataSource _usageDataSource;
        public EnumUsageDataSource UsageDataSource 
        {
            get { return _usageDataSource; }
            set { _usageDataSource = value; }
        }
        
        private string _networkName;
        public string NetworkName
        {
            get { return _networkName; }
            set { _networkName = value; }
        }

        private long _bytesUsed;
        public long BytesUsed 
        {
            get { return _bytesUsed; }
            set { _bytesUsed = value; }
        }

        private long _bytesAdminLimit;
        public long BytesAdminLimit 
        {
            get { return _bytesAdminLimit; }
            set { _bytesAdminLimit = value; }
        }

        private long _bytesUserLimit;
        public long BytesUserLimit 
        {
            get { return _bytesUserLimit; }
            set { _bytesUserLimit = value; }
        }

        private DateTime _billingStart;
        public DateTime BillingStart 
        {
            get { return _billingStart; }
            set { _billingStart = value; }
        }

        private DateTime _billingEnd;
        public DateTime BillingEnd 
        {
            get { return _billingEnd; }
            set { _billingEnd = value; }
        }
    }
}
