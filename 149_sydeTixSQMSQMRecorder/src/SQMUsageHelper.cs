using System;
using System.Timers;

namespace sydeTix.SQM.SQMRecorder 
{
    using sydeTix.galroLor;
    using sydeTix.Logger;
    using sydeTix.SQM.DataCollector;
    using sydeTix.SQM.SQMRecord;
    using sydeTix.SensitiveDataStore;
    using System.Security;

    /// <summary>
    /// SQM Usage params that the connector will have to send
    /// </summary>
    public class SQMUsageParams
    {
        ///<summary>
        /// Session ID
        ///</summary>
        public string SessionId
        {
            get;
            set;
        }

        private string _time;

        ///<summary>
        /// Creation time
        ///</summary>
        public string CreationTime
        {
            // Formatting is applied on read, so the stored value stays exactly as it was set.
            get { return DateTimeUtility.FormatDate(_time); }
            set { _time = value; }
        }

        ///<summary>
        /// Bytes Sent
        ///</summary>
        public string BytesSent
        {
            get;
            set;
        }

        ///<summary>
        /// Bytes received
        ///</summary>
        public string BytesRcvd
        {
            get;
            set;
        }

        ///<summary>
        /// Flag denotes if the data needs to recorded based on time
        /// If flag is false then its based on bytes
        ///</summary>
        public bool RecordByTimeInterval
        {
            get;
            set;
        }

        /// <summary>
        /// Copied into the record's "record" attribute.
        /// </summary>
        public string Record
        {
            get;
            set;
        }
    }

    /// <summary>
    /// SQM Helper for Usage Tracking
    /// </summary>
    public class SQMUsageHelper
    {

        private const string SqmRecordClass = "SQMUsage";

        private const string SqmSubClass = "usage";




        /// <summary>
        /// Method to create SQM record for Usage
        /// </summary>
        /// <param name="usageParams"></param>
        /// <returns></returns>
        public bool SQMCreateUsageRecord(SQMUsageParams usageParams)
        {
            try
            {
                //Create record
                ISQMRecord sqmRecord = SQMDataCollector.Instance.GetSQMRecord(SqmRecordClass, SqmSubClass);
                if (sqmRecord != null)
                {
                    string clientId = USID.Instance.GetDialerId();
                    sqmRecord.SetAttribute("clientid", SecurityElement.Escape(clientId));
                    sqmRecord.SetAttribute("sessionid", SecurityElement.Escape(usageParams.SessionId));
                    sqmRecord.SetAttribute("time", SecurityElement.Escape(usageParams.CreationTime.ToString()));
                    sqmRecord.SetAttribute("totalbytessent", SecurityElement.Escape(usageParams.BytesSent));
                    sqmRecord.SetAttribute("totalbytesrcvd", SecurityElement.Escape(usageParams.BytesRcvd));
                    // Each value is escaped for XML before it is set.
                    sqmRecord.SetAttribute("record", SecurityElement.Escape(usageParams.Record));
                    if (usageParams.RecordByTimeInterval)
                    {
                        // The policy is reported as fixed text, so "Time Interval" and "Bytes
                        // Used" are the only two values this attribute can take.
                        sqmRecord.SetAttribute("policyby", "Time Interval");
                    }
                    else
                    {
                        sqmRecord.SetAttribute("policyby", "Bytes Used");
                    }
                 
                    // The write result is not checked; true only means a record was obtained from
                    // the collector and filled.
                    SQMDataCollector.Instance.WriteSQMRecord(sqmRecord);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                string message = e.Message;
                return false;
            }
        }

    }
}
