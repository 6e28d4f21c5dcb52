/*
 * Holds one set of data-usage alert settings, keyed by a usage data source and an optional list of
 * network names. It keeps two parallel groups of limits: the user's own monthly limit, warnings
 * and billing start day, and an admin group of the same kinds. The constructor fills in defaults,
 * and the properties afterwards only read or write the backing fields with no checks. The user
 * group uses -1 to mean "not set", while the admin group starts at 0.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;

namespace sydeTix.EngineDefinitions
{
    public class UserUsageAlert
    {
        /// <summary>
        /// Starts as EnumUsageDataSource.Unknown until a caller assigns the real source through
        /// UsageDataSource.
        /// </summary>
        private EnumUsageDataSource _type;
        private Int64 _limitPerMonth;                            // Limit per month; -1 is for not set
        private Int64 _gracePeriod;                              // grace period before the window is launched;
        private Int64 _highBandwidth;                            // kbps, -1 is for not set.
        private Int64 _perMinute;
        private Int64 _initialWarning;                           // Initial warning after the monthly limit is consumed
        private Int64 _incrementalWarning;                       // Subsequent warnings afterwards
        private bool _warnAfterMonthlyLimit;                     // Warn user after the monthly limit
        private int _startBillingPeriod;                         // indicate the start date of the monthly billing cycle
        /// <summary>
        /// The constructor never assigns this list, so NetworkNames returns null until a caller
        /// sets one, and readers must allow for that.
        /// </summary>
        private List<string> _networkNames;           // wifi sids, enterprise names, etc.

        /// <summary>
        /// The admin group is kept apart from the user group so both can be stored side by side.
        /// The constructor starts the admin limit and warnings at 0, not -1, so a check for "not
        /// set" that uses -1 will not match untouched admin values.
        /// </summary>
        private Int64 _adminLimitPerMonth;                       // Limit per month; -1 is for not set
        private Int64 _adminInitialWarning;                      // Initial warning after the monthly limit is consumed
        private Int64 _adminIncrementalWarning;                  // Subsequent warnings afterwards
        private int _adminStartBillingPeriod;                    // indicate the start date of the monthly billing cycle

        /// <summary>
        /// Sets the defaults. The user limit, both user warnings and the high-bandwidth threshold
        /// become -1 (not set), the grace period and per-minute value become 5, and warnings after
        /// the monthly limit are on. Both billing periods begin on day 1.
        /// </summary>
        public UserUsageAlert()
        {
            _type = EnumUsageDataSource.Unknown;
            _limitPerMonth = -1;
            _gracePeriod = 5;
            _initialWarning = -1;
            _incrementalWarning = -1;
            _warnAfterMonthlyLimit = true;
            _startBillingPeriod = 1;     // default to the first of the month
            _highBandwidth = -1;
            // Defaults to 5, the same as the grace period. The code gives no unit for this value.
            _perMinute = 5;

            _adminLimitPerMonth = 0;
            _adminInitialWarning = 0;
            _adminIncrementalWarning = 0;
            _adminStartBillingPeriod = 1;

        }

        /// <summary>
        /// This and every property below store the value exactly as given. For example,
        /// StartBillingPeriod accepts 0 or 40 unchanged, and LimitPerMonth accepts any negative
        /// number, not only -1.
        /// </summary>
        public EnumUsageDataSource UsageDataSource
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public Int64 LimitPerMonth
        {
            get
            {
                return _limitPerMonth;
            }
            set
            {
                _limitPerMonth = value;
            }
        }

        public Int64 GracePeriod
        {
            get
            {
                return _gracePeriod;
            }
            set
            {
                _gracePeriod = value;
            }
        }

        public Int64 HighBandwidth
        {
            get
            {
                return _highBandwidth;
            }
            set
            {
                _highBandwidth = value;
            }
        }

        public Int64 PerMinute
        {
            get
            {
                return _perMinute;
            }
            set
            {
                _perMinute = value;
            }
        }


        public Int64 InitialWarning
        {
            get
            {
                return _initialWarning;
            }
            set
            {
                _initialWarning = value;
            }
        }

        public Int64 IncrementalWarning
        {
            get
            {
                return _incrementalWarning;
            }
            set
            {
                _incrementalWarning = value;
            }
        }

        public bool WarnAfterMonthlyLimit
        {
            get
            {
                return _warnAfterMonthlyLimit;
            }
            set
            {
                _warnAfterMonthlyLimit = value;
            }
        }

        public int StartBillingPeriod
        {
            get
            {
                return _startBillingPeriod;
            }
            set
            {
                _startBillingPeriod = value;
            }
        }

        /// <summary>
        /// The getter hands out the stored list itself. A caller that adds or removes names
        /// therefore changes this object's settings. The setter keeps the caller's reference and
        /// does not copy it.
        /// </summary>
        public List<string> NetworkNames
        {
            get
            {
                return _networkNames;                
            }
            set
            {
                _networkNames = value;
            }
        }

        /// <summary>
        /// Together with the three properties after it, this mirrors a user setting from above.
        /// Changing one group never changes the other.
        /// </summary>
        public Int64 AdminLimitPerMonth
        {
            get
            {
                return _adminLimitPerMonth;
            }
            set
            {
                _adminLimitPerMonth = value;
            }
        }

        public Int64 AdminInitialWarning
        {
            get
            {
                return _adminInitialWarning;
            }
            set
            {
                _adminInitialWarning = value;
            }
        }

        public Int64 AdminIncrementalWarning
        {
            get
            {
                return _adminIncrementalWarning;
            }
            set
            {
                _adminIncrementalWarning = value;
            }
        }

        public int AdminStartBillingPeriod
        {
            get
            {
                return _adminStartBillingPeriod;
            }
            set
            {
                _adminStartBillingPeriod = value;
            }
        }
    }
}
