/*
 * Decides, per media type, whether traffic counters have crossed a configured threshold, either by
 * bytes used since the last trigger or by time elapsed since the last trigger. Policies are added
 * to per-media lists, then ThresholdReached is polled with cumulative sent and received counts; it
 * dispatches to the matching per-media check, which walks its policies in insertion order and
 * returns on the first one that fires. Each media keeps its own byte baseline and timestamp, which
 * only the firing trigger advances, and ResetUsageCounters restarts one media's pair.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;

namespace sydeTix.ConfigMgr
{
    public class ThresholdPolicies
    {
        private List<MBThresholdPolicy> mbPolicies;
        private List<WiFiThresholdPolicy> wifiPolicies;
        private List<EthernetThresholdPolicy> enetPolicies;
        // Last time when the usage thresholds were updated. 
        private DateTime mbUsageLastUpdateTime;
        // Total bytes used when the threshold was last reached by data usage.
        private long mbTotalLastBytesUsed;
        // Last time when the usage thresholds were updated. 
        private DateTime wifiUsageLastUpdateTime;
        // Total bytes used when the threshold was last reached by data usage.
        private long wifiTotalLastBytesUsed;
        // Last time when the usage thresholds were updated. 
        private DateTime enetUsageLastUpdateTime;
        // Total bytes used when the threshold was last reached by data usage.
        private long enetTotalLastBytesUsed;
        /// <summary>
        /// Timestamps start at construction, so the first time-based trigger waits a full interval
        /// from here; byte baselines start at zero, so the first data check compares the whole
        /// cumulative total.
        /// </summary>
        public ThresholdPolicies()
        {
            mbPolicies = new List<MBThresholdPolicy>();
            wifiPolicies = new List<WiFiThresholdPolicy>();
            enetPolicies = new List<EthernetThresholdPolicy>();
            mbUsageLastUpdateTime = DateTime.Now;
            wifiUsageLastUpdateTime = DateTime.Now;
            enetUsageLastUpdateTime = DateTime.Now;
        }

        public void AddMBPolicy(MBThresholdPolicy mbPolicy)
        {
            mbPolicies.Add(mbPolicy);
        }

        public void AddWiFiPolicy(WiFiThresholdPolicy wifiPolicy)
        {
            wifiPolicies.Add(wifiPolicy);
        }

        public void AddEnetPolicy(EthernetThresholdPolicy enetPolicy)
        {
            enetPolicies.Add(enetPolicy);
        }

        /// <summary>
        /// byTimeInterval is written only when a policy fires, telling the caller which kind fired;
        /// on a false result it keeps whatever value the caller passed in. Media types without a
        /// list here always return false.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "2#")]
        public bool ThresholdReached(EnumMediaType media, long bytesSent, long bytesRcvd, ref bool byTimeInterval)
        {
            // The counts are treated as cumulative, because the checks subtract a stored total
            // rather than add up deltas.
            long currentBytesUsed = bytesRcvd + bytesSent;
            switch (media) {
                case EnumMediaType.MobileData: return MBThresholdReached(currentBytesUsed, ref byTimeInterval);
                case EnumMediaType.Ethernet: return EnetThresholdReached(currentBytesUsed, ref byTimeInterval);
                case EnumMediaType.WiFi: return WiFiThresholdReached(currentBytesUsed, ref byTimeInterval);
                default: return false;
            }
        }

        /// <summary>
        /// Because of the else-if, a policy with both flags set is judged by data usage only, and a
        /// policy with neither flag never fires. An empty list returns false.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "1#")]
        private bool WiFiThresholdReached(long totalCurrentBytes, ref bool byTimeInterval)
        {
            foreach (WiFiThresholdPolicy policy in wifiPolicies) {
                if (policy.PolicyByDataUsage) {
                    // Example: baseline 1,000,000 and BytesUsed 500,000. A current total of
                    // 1,600,000 gives 600,000, which exceeds the limit, fires and moves the
                    // baseline to 1,600,000; a total of exactly 1,500,000 does not fire, as the
                    // comparison is strict.
                    long usedFromLastUpdate = totalCurrentBytes - wifiTotalLastBytesUsed;
                    if (usedFromLastUpdate > policy.BytesUsed) {
                        byTimeInterval = false;
                        wifiTotalLastBytesUsed = totalCurrentBytes;
                        return true;
                    }
                } else if (policy.PolicyByTimeInterval) {
                    DateTime currentPoll = DateTime.Now;
                    // TimeInterval is compared in milliseconds: with 60000, a poll 61 seconds
                    // after the last firing fires and moves the timestamp to this poll.
                    TimeSpan pollInterval = currentPoll.Subtract(wifiUsageLastUpdateTime);
                    if (pollInterval.TotalMilliseconds > policy.TimeInterval) {
                        byTimeInterval = true;
                        wifiUsageLastUpdateTime = currentPoll;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same rules as the WiFi check, applied to the Ethernet list and its own baseline and
        /// timestamp.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "1#")]
        private bool EnetThresholdReached(long totalCurrentBytes, ref bool byTimeInterval)
        {
            foreach (EthernetThresholdPolicy policy in enetPolicies) {
                if (policy.PolicyByDataUsage) {
                    long usedFromLastUpdate = totalCurrentBytes - enetTotalLastBytesUsed;
                    if (usedFromLastUpdate > policy.BytesUsed) {
                        byTimeInterval = false;
                        enetTotalLastBytesUsed = totalCurrentBytes;
                        return true;
                    }
                } else if (policy.PolicyByTimeInterval) {
                    DateTime currentPoll = DateTime.Now;
                    TimeSpan pollInterval = currentPoll.Subtract(enetUsageLastUpdateTime);
                    if (pollInterval.TotalMilliseconds > policy.TimeInterval) {
                        byTimeInterval = true;
                        enetUsageLastUpdateTime = currentPoll;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same rules as the WiFi check, applied to the mobile data list and its own baseline and
        /// timestamp.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "1#")]
        private bool MBThresholdReached(long totalCurrentBytes, ref bool byTimeInterval)
        {
            foreach (MBThresholdPolicy policy in mbPolicies) {
                if (policy.PolicyByDataUsage) {
                    long usedFromLastUpdate = totalCurrentBytes - mbTotalLastBytesUsed;
                    if (usedFromLastUpdate > policy.BytesUsed) {
                        byTimeInterval = false;
                        mbTotalLastBytesUsed = totalCurrentBytes;
                        return true;
                    }
                } else if (policy.PolicyByTimeInterval) {
                    DateTime currentPoll = DateTime.Now;
                    TimeSpan pollInterval = currentPoll.Subtract(mbUsageLastUpdateTime);
                    if (pollInterval.TotalMilliseconds > policy.TimeInterval) {
                        byTimeInterval = true;
                        mbUsageLastUpdateTime = currentPoll;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// After this, the next data check measures the entire current total against BytesUsed, and
        /// elapsed time is counted from this call. A media type not listed changes nothing.
        /// </summary>
        public void ResetUsageCounters(EnumMediaType media)
        {
            switch (media) {
                case EnumMediaType.Ethernet:
                    enetTotalLastBytesUsed = 0;
                    enetUsageLastUpdateTime = DateTime.Now;
                        break;
                case EnumMediaType.MobileData:
                    mbTotalLastBytesUsed = 0;
                    mbUsageLastUpdateTime = DateTime.Now;
                    break;
                case EnumMediaType.WiFi:
                    wifiTotalLastBytesUsed = 0;
                    wifiUsageLastUpdateTime = DateTime.Now;
                    break;
            }
        }

    }

    /// <summary>
    /// Settings shared by all threshold policies; the check methods read PolicyByDataUsage before
    /// PolicyByTimeInterval, BytesUsed as a byte count and TimeInterval as milliseconds.
    /// </summary>
    public abstract class AbstractThresholdPolicy
    {
        public bool PolicyByDataUsage { get; set; }

        public bool PolicyByTimeInterval { get; set; }

        public long BytesUsed { get; set; }

        public long TimeInterval { get; set; }
    }

    public class MBThresholdPolicy : AbstractThresholdPolicy
    {
        public bool ForRoaming { get; set; }
    }

    public class WiFiThresholdPolicy : AbstractThresholdPolicy
    {
        public sydeTix.SQM.SQMRecord.ConditionProvisionerType ProvisionerType { get; set; }
    }

    public class EthernetThresholdPolicy : AbstractThresholdPolicy
    {
       
    }
}
