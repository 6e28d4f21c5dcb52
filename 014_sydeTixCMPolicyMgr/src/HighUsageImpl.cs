using System;
using System.Collections.Generic;
using sydeTix.ConfigMgr;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// Implements High Usage
    /// </summary>
    public class HighUsageImpl
    {
        /// <summary>
        /// Creates the instance of high usage
        /// </summary>
        public HighUsageImpl()
        {
            _interval = 0;
            _maxUsage = 0;
            _dataPerMinute = null;
        }

        /// <summary>
        /// Intializes high usage class
        /// </summary>
        /// <param name="interval">interval for calculating high usage</param>
        /// <param name="maxUsage">maximum high usage threshold</param>
        /// <param name="usageCheckingTime">breaking the interval in time unit</param>
        public void Initialize(int interval, long maxUsage, int usageCheckingTime)
        {
            // The lock is static, so every instance shares it.
            lock(_highUsageLock)
            {
                _dataPerMinute = new List<long>();
                _interval = interval;
                _maxUsage = maxUsage;
                // This is the number of readings kept in the window. For example, interval 60 and
                // usageCheckingTime 30 give 60*60/30 = 120 slots. A usageCheckingTime of 0 throws
                // DivideByZeroException.
                _totalUsageslots = (_interval * 60) / usageCheckingTime;
            }
            CCUtils.LogDebug(false, "High Usage initialized");
        }

        /// <summary>
        /// Uninitializes the high usage class
        /// </summary>
        public void Uninitialize()
        {
            lock(_highUsageLock)
            {
                if (_dataPerMinute != null)
                {
                    _dataPerMinute.Clear();
                    _dataPerMinute = null;
                }
                _interval = 0;
                _maxUsage = 0;
            }
            CCUtils.LogDebug(false, "High Usage uninitialized");
        }

        /// <summary>
        /// Detects high usage 
        /// </summary>
        /// <param name="totalConsumed">Total consumed bytes in given period</param>
        /// <returns>true if high usage detected</returns>
        public bool IsHighUsageDetected(long totalConsumed)
        {
            return ProcessHighUsageData(totalConsumed);
        }

        #region private members

        /// <summary>
        /// This function stores the total consumed bytes in ()Interval seconds to the dataPerMinute list.
        /// Calculates high usage with preceding values in list
        /// </summary>
        /// <returns>True if high usage bytes are consumed in Interval seconds</returns>
        private bool ProcessHighUsageData(long totalConsumed)
        {
            bool isHighUsageDetected= false;

            lock (_highUsageLock)
            {
                if (_dataPerMinute != null)
                {
                    // The list grows until it holds _totalUsageslots readings. After that, the
                    // oldest reading is dropped for each new one, which keeps a sliding window.
                    if (_dataPerMinute.Count < _totalUsageslots)
                    {
                        _dataPerMinute.Add(totalConsumed);
                    }
                    else if (_dataPerMinute.Count == _totalUsageslots)
                    {
                        _dataPerMinute.RemoveAt(0);
                        _dataPerMinute.Add(totalConsumed);
                    }

                    //Check if max usage is exceeded
                    long totalHighUsage = GetTotalHighUsage(_dataPerMinute);
                    CCUtils.LogDebug(true, "Max high usage= {0}  Total high usage: {1}", _maxUsage, totalHighUsage);

                    // Because the list is cleared on detection, the window has to fill again
                    // before the next detection. With _maxUsage still 0 after Uninitialize, any
                    // non-negative delta would match, but _dataPerMinute is null at that point, so
                    // the check above skips it.
                    if (totalHighUsage >= _maxUsage)
                    {
                        CCUtils.LogDebug(false, "High usage reached. Max high usage= {0}  Total high usage: {1}", _maxUsage, totalHighUsage);
                        _dataPerMinute.Clear();

                        isHighUsageDetected= true;
                    }
                }
            }

            return isHighUsageDetected;
        }

        /// <summary>
        /// Returns total consumed bytes in given time interval
        /// </summary>
        /// <param name="dataPerMinute">usage per minute data</param>
        /// <returns>total number of bytes used per minute</returns>
        private long GetTotalHighUsage(List<long> dataPerMinute)
        {
            //Data for the minute is <last value stored in the list> - <Fist value stored in the list>
            long highUsageForMinute = 0;
            long totalHighUsage = 0;
            try
            {
                for (int i = 0; i < dataPerMinute.Count; i++)
                {
                    long start = dataPerMinute[i];
                    long end = 0;

                    // The last element has no successor, so the loop stops here rather than
                    // reading past the end.
                    if ((i + 1) == dataPerMinute.Count)
                        break;
                    end = dataPerMinute[i + 1];

                    highUsageForMinute = end - start;
                    totalHighUsage += highUsageForMinute;
                }
            }
            catch (Exception)
            {
                totalHighUsage = 0;
            }
            return totalHighUsage;
        }

        private List<long> _dataPerMinute;
        private int _interval;
        private long _maxUsage;
        private int _totalUsageslots;
        private static readonly object _highUsageLock = new object();
        #endregion
    }
}
