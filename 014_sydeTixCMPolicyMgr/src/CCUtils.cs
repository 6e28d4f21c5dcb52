/*
 * Static helpers for the cost-control policy methods: they turn configured usage limits into byte
 * counts, work out the current billing period from a BillingCycle, read and write per-period usage
 * and warning records through UsageHistory, and build user alerts and SQM usage events.
 * Billing-period work always runs GetBillingStartDate first and feeds its result to
 * GetBillingEndDate, because the end date is measured from the start. Mobile-data records are
 * keyed by the device subscriber ID plus a roaming flag, while Wi-Fi records are keyed by the
 * network name plus an optional MAC address. The only shared state is the static logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.MB;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.ConfigMgr;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.AdapterCommon;
using sydeTix.EventDispatchAndSink;
using sydeTix.MobilityServiceDataAccess;


namespace sydeTix.CMPolicyMgr
{
    public class CCUtils
    {
        /// <summary>
        /// Shared by every static helper here; errors are logged and swallowed rather than passed
        /// to callers.
        /// </summary>
        private static IAppLog _log = new AppLog("`CMP: ", true);

        //policymgr constants
        private const string BILLING_PERIOD_UNIT_DAY = "day";
        private const string BILLING_PERIOD_UNIT_MONTH = "month";

        private const string BLOCK_LIMIT_UNIT_KB = "kb";
        private const string BLOCK_LIMIT_UNIT_MB = "mb";
        private const string BLOCK_LIMIT_UNIT_GB = "gb";
        /// <summary>
        /// The multiplications below promote these int constants to long, so 1024 cubed fits as an
        /// int here and each product is computed in 64 bits.
        /// </summary>
        const int BYTES_IN_KB = 1024;
        const int BYTES_IN_MB = 1024 * 1024;
        const int BYTES_IN_GB = 1024 * 1024 * 1024;



        //usage type resources   
        const string USAGE_LIMIT_REACHED = "Usage Limit Reached";
        const string INITIAL_THRESHOLD_REACHED = "Initial Threshold Reached";
        const string INCREMENTAL_THRESHOLD_REACHED = "Incremental Threshold Reached";
        const string HIGH_USAGE_THRESHOLD_REACHED = "High Usage Threshold Reached";
        const string BLOCKED_FOR_HIGH_USAGE = "Blocked for Usage Limit Reached";
        const string DEFAULT_INSESSION = "In Session";

        const string PersonalHotspot = "PersonalHotspot";
        const string MBBRoaming = "MBBRoaming";
        const string MBBNonRoaming = "MBBNonRoaming";

        /// <summary>
        /// Unit match is case-insensitive, so "MB" and "mb" both work; an unknown or empty unit
        /// leaves the result at 0. Example: unit "MB", limit 5 gives 5 * 1,048,576 = 5,242,880
        /// bytes.
        /// </summary>
        public static long GetUsageLimitInBytes(string unit, long limit)
        {
            long y = 0;
            if (!string.IsNullOrEmpty(unit))
            {
                switch (unit.ToLower())
                {
                    case BLOCK_LIMIT_UNIT_KB:
                        y = limit * BYTES_IN_KB;
                        break;
                    case BLOCK_LIMIT_UNIT_MB:
                        y = limit * BYTES_IN_MB;
                        break;
                    case BLOCK_LIMIT_UNIT_GB:
                        y = limit * BYTES_IN_GB;
                        break;
                }
                // A positive limit whose product wraps to a negative long is reported through
                // Logic.Fail and clamped to long.MaxValue; negative limits are passed through
                // unchanged.
                if (y < 0 && limit > 0)
                {
                    Logic.Fail("Conversion resulted in overflow");
                    y = long.MaxValue;
                }
            }
            return y;
        }

        /// <summary>
        /// Returns the period as two strings formatted by MakeDateFormat; on any exception,
        /// including a null billingCycle, both outputs stay empty and false is returned.
        /// </summary>
        public static bool GetBillingPeriodStartandEndDate(BillingCycle billingCycle, out string startDate, out string endDate)
        {

            startDate = string.Empty;
            endDate = string.Empty;

            try
            {
                string startOfBillingPeriod = billingCycle.Day;
                string lengthOfBillingPeriod = billingCycle.Length;
                string billingPeriodUnit = billingCycle.Unit;

                // A missing start day means the period starts on day 1 of the month.
                if (string.IsNullOrEmpty(startOfBillingPeriod))
                {
                    startOfBillingPeriod = "1";
                }
                DateTime billingPeriodStart = GetBillingStartDate(startOfBillingPeriod);
                DateTime billingPeriodEnd = GetBillingEndDate(billingPeriodStart, billingPeriodUnit, lengthOfBillingPeriod);

                startDate = MakeDateFormat(billingPeriodStart);
                endDate = MakeDateFormat(billingPeriodEnd);
            }
            catch (Exception ex)
            {
                _log.Error("CMP: Exception in GetBillingPeriodStartandEndDate");
                _log.Error(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same calculation as GetBillingPeriodStartandEndDate but with DateTime outputs. The
        /// outputs are preset to now (UTC) and one month later, which is what the caller sees when
        /// reading the cycle throws, for example on a null cycle.
        /// </summary>
        public static bool GetBillingPeriod(BillingCycle cycle, out DateTime billingStart, out DateTime billingEnd)
        {
            billingStart = DateTime.UtcNow;
            billingEnd = billingStart.AddMonths(1);

            try
            {
                string startOfBillingPeriod = cycle.Day;
                string lengthOfBillingPeriod = cycle.Length;
                string billingPeriodUnit = cycle.Unit;

                if (string.IsNullOrEmpty(startOfBillingPeriod))
                {
                    startOfBillingPeriod = "1";
                }

                billingStart = GetBillingStartDate(startOfBillingPeriod);
                billingEnd = GetBillingEndDate(billingStart, billingPeriodUnit, lengthOfBillingPeriod);

            }
            catch (Exception ex)
            {
                _log.Error("CMP: Exception in GetBillingPeriod");
                _log.Error(ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// The "u" pattern writes the value as-is in yyyy-MM-dd HH:mm:ss followed by Z, without
        /// converting the time zone; trimming the Z leaves yyyy-MM-dd HH:mm:ss for the usage
        /// queries.
        /// </summary>
        private static string MakeDateFormat(DateTime date)
        {
            string retrunDate = date.ToString("u");
            int zPosition = retrunDate.IndexOf('Z');
            if (zPosition > 0)
            {
                retrunDate = retrunDate.Remove(zPosition);
            }
            return retrunDate;
        }

        /// <summary>
        /// Builds midnight of the configured day in the current local month, clamping the day to
        /// the month length, so day 31 in a 30-day month becomes day 30. If that moment is still
        /// ahead of now, the period began in the previous month. A parsed day of 0 or below makes
        /// the DateTime constructor throw, and the catch then returns the current UTC time instead.
        /// </summary>
        private static DateTime GetBillingStartDate(string startOfBillingPeriod)
        {
            DateTime billingPeriodStart = new DateTime();
            try
            {
                //figure out the billing cycle start date
                DateTime present = DateTime.Now;
                int year = present.Year;
                int month = present.Month;
                int day = 1;
                // A failed parse sets day to 0, so the else branch uses day 1, which is never
                // later than now.
                if (Int32.TryParse(startOfBillingPeriod, out day))
                {
                    int daysInMonth = DateTime.DaysInMonth(year, month);
                    if (day > daysInMonth)
                    {
                        day = daysInMonth;
                    }

                    billingPeriodStart = new DateTime(year, month, day);
                }
                else
                {
                    billingPeriodStart = new DateTime(year, month, 1);
                }

                //if billing cycle start date is greater than current date, subtract month from that date
                if (billingPeriodStart > present)
                {
                    //handle january
                    if (month == 1)
                    {
                        month = 12;
                    }
                    else
                    {
                        month--;
                    }
                    int daysInMonth = DateTime.DaysInMonth(year, month);
                    // When the configured day does not exist in the previous month, the start is
                    // first moved back to that shorter length and then stepped back by it.
                    // Example: configured day 31, previous month of 30 days, so day 30 of this
                    // month minus 30 days gives day 30 of the previous month.
                    if (day > daysInMonth)
                    {
                        day = daysInMonth;
                        billingPeriodStart = new DateTime(billingPeriodStart.Year, billingPeriodStart.Month, day);
                    }
                    billingPeriodStart = billingPeriodStart.Subtract(new TimeSpan(daysInMonth, 0, 0, 0));
                }
            }
            catch (Exception ex)
            {
                _log.Error("CMP: Exception in getting start date. Assigning today as the billing cycle start date");
                _log.Error(ex);
                billingPeriodStart = DateTime.UtcNow;
            }
            return billingPeriodStart;
        }
        /// <summary>
        /// Returns End date. End Time will be 23:59:59 on End date.
        /// </summary>
        /// <param name="billingPeriodStart"></param>
        /// <param name="billingPeriodUnit"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private static DateTime GetBillingEndDate(DateTime billingPeriodStart, string billingPeriodUnit, string length)
        {
            // The period length is measured against the month in which the start falls. Unit
            // "month" or an empty unit spans that whole month length; unit "day" spans the
            // configured day count, default 1, capped at the month length. Any other unit, or a
            // length that does not parse, keeps the end on the start day.
            int daysInMonth = DateTime.DaysInMonth(billingPeriodStart.Year, billingPeriodStart.Month);
            int noOfDays = 0;

            if (string.IsNullOrEmpty(billingPeriodUnit) || (billingPeriodUnit.ToLower().Equals(BILLING_PERIOD_UNIT_MONTH)))
            {
                noOfDays = daysInMonth - 1;
            }
            else if (billingPeriodUnit.ToLower().Equals(BILLING_PERIOD_UNIT_DAY))
            {
                if (string.IsNullOrEmpty(length))
                {
                    length = "1";
                }
                int lengthOfBillingPeriodInDays = 1;
                if (Int32.TryParse(length, out lengthOfBillingPeriodInDays))
                {
                    if (lengthOfBillingPeriodInDays > daysInMonth)
                    {
                        lengthOfBillingPeriodInDays = daysInMonth;
                    }
                    // Minus one because the start day itself is counted. Example: unit "day",
                    // length 7, starting on day 1, so 6 days are added and the end is day 7.
                    noOfDays = lengthOfBillingPeriodInDays - 1;
                }
            }

            // The start is midnight, so adding 23:59:59 makes the end the last second of the final
            // day. Example: a month unit starting on day 15 of a 30-day month ends on day 14 of
            // the next month at 23:59:59.
            DateTime billingPeriodEnd = billingPeriodStart.AddDays(noOfDays);
            billingPeriodEnd = billingPeriodEnd.AddHours(23);
            billingPeriodEnd = billingPeriodEnd.AddMinutes(59);
            billingPeriodEnd = billingPeriodEnd.AddSeconds(59);
            return billingPeriodEnd;
        }

        /// <summary>
        /// Get the total consumed bytes for the billing period.
        /// </summary>
        /// <returns></returns>
        public static long GetConsumedUsageForBillingPeriod(BillingCycle billingCycle, CCParams networkParams, out long totalUsage, out long bytesRecvd, out long bytesSent, string macAddress = "")
        {
            // All outputs start at zero, so a null cycle, a failed period lookup or a media type
            // other than mobile data or Wi-Fi returns 0. networkParams, its CurrentNetwork and
            // that network's Network are dereferenced without null checks.
            totalUsage = 0;
            bytesRecvd = 0;
            bytesSent = 0;
            if (billingCycle != null)
            {
                string startDate = string.Empty;
                string endDate = string.Empty;
                if (GetBillingPeriodStartandEndDate(billingCycle, out startDate, out endDate))
                {
                    UsageHistory resultView;
                    // The connection state is passed on to the UsageHistory query for both media
                    // types.
                    bool isConnected = (networkParams.CurrentNetwork.Network.ConnectionState == BasicStructs.ConnectionState.Connected ? true : false);
                    if (networkParams.CurrentNetwork.MediaType == EnumMediaType.MobileData)
                    {
                        bool isRoaming = IsRoaming(networkParams);
                        string subscriberId = MBHelper.Instance.GetCurrentDeviceSubscriberID();
                        resultView = new UsageHistory();

                        // Mobile usage is looked up for the device subscriber ID, split by the
                        // roaming status of the current adapter.
                        resultView.GetMBSessionUsage(startDate, endDate, subscriberId, isRoaming, out totalUsage, out bytesRecvd, out bytesSent, isConnected);

                    }
                    else if (networkParams.CurrentNetwork.MediaType == EnumMediaType.WiFi)
                    {
                        resultView = new UsageHistory();
                        // For Wi-Fi the network name is used as the subscriber key, optionally
                        // narrowed by macAddress.
                        string subscriberId = networkParams.CurrentNetwork.NetworkName;
                        resultView.GetWiFiSessionUsage(startDate, endDate, subscriberId, macAddress, out totalUsage, out bytesRecvd, out bytesSent, isConnected);
                    }
                }
            }
            return totalUsage;

        }

        public static bool IsRoaming(CCParams networkParams)
        {
            bool bRoaming = false;
            // Only a mobile-data adapter can report roaming; a null parameter, adapter or device
            // info, or any other media type, counts as not roaming. A mobile-data adapter is
            // expected to be an MBAdapter.
            if (networkParams != null && networkParams.CurrentAdapter != null && networkParams.CurrentAdapter.DeviceInfo != null
                && networkParams.CurrentAdapter.DeviceInfo.Media == EnumMediaType.MobileData)
            {
                MBAdapter mbAdapter = networkParams.CurrentAdapter as MBAdapter;

                EnumMBNetworkRoamingType roamingStatus = mbAdapter.GetCurrentMBNetworkRoamingStatus();
                // Home and Unknown both count as not roaming; every other status is
                // roaming.
                if (roamingStatus != EnumMBNetworkRoamingType.Home && roamingStatus != EnumMBNetworkRoamingType.Unknown)
                {
                    bRoaming = true;
                }
            }
            return bRoaming;
        }

        public static string GetSubscriberId()
        {
            return MBHelper.Instance.GetCurrentDeviceSubscriberID();
        }

        /// <summary>
        /// returns if maximum usage limit is reached
        /// </summary>
        /// <param name="limit"></param>
        /// <param name="unit"></param>
        /// <param name="totalBytesConsumed"></param>
        /// <returns></returns>
        public static bool IsMaxLimitReached(string limit, string unit, long totalBytesConsumed)
        {
            // An empty limit or unit, or a limit that is not an integer, never counts as reached.
            // An unknown unit converts to 0 bytes, so any consumption counts as reached. Example:
            // limit "2", unit "GB" gives 2,147,483,648 bytes, reached once consumption is at least
            // that value.
            bool ret = false;
            long lLimit;
            if (!string.IsNullOrEmpty(limit) && !string.IsNullOrEmpty(unit) &&
                long.TryParse(limit, out lLimit))
            {
                long usageLimitInBytes = GetUsageLimitInBytes(unit, lLimit);
                if (totalBytesConsumed >= usageLimitInBytes)
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// This method will add the alert to the alerts list.
        /// This is used from all the policies.
        /// </summary>
        /// <param name="resourceID"></param>
        /// <param name="type">MethodType</param>
        /// <param name="enforceDisconnect"></param>
        public static void AddAlertMessage(CCParams param, ref List<UserAlerts> alerts, string resourceID, MethodType type,
        bool enforceDisconnect = false)
        {
            string message = string.Empty;

            // When the resource ID is not found, no alert is added. The alerts list must already
            // exist.
            if (ConfigManager.ConfigManagerInstance.GetResourceByID(resourceID, out message))
            {
                message = Replace(param, message);
                UserAlerts ua = new UserAlerts(type, message, enforceDisconnect);
                // Disconnect-enforcing alerts go to the front of the list so they come before
                // plain usage alerts added by earlier policies.
                if (enforceDisconnect)
                {
                    alerts.Insert(0, ua);
                }
                else
                {
                    alerts.Add(ua); // Usage Alert
                }

            }

        }

        /// <summary>
        /// Sends usage alert.
        /// </summary>
        /// <param name="ccParams"></param>
        /// <param name="adapterId"></param>
        /// <param name="resourceID"></param>
        /// <param name="type"></param>
        public static void SendUsageAlert(CCParams ccParams, AdapterId adapterId, string resourceID, MethodType type, bool enforceDisconnect = false)
        {

            // Builds the message the same way as AddAlertMessage, but raises the alert at once as
            // an event instead of queuing it in a list.
            string message = string.Empty;

            if (ConfigManager.ConfigManagerInstance.GetResourceByID(resourceID, out message))
            {
                message = Replace(ccParams, message);
                UserAlerts ua = new UserAlerts(type, message, enforceDisconnect);
                CCUtils.SendUsageAlert(ccParams.CurrentNetwork, adapterId, ua);
            }
        }
        private static string Replace(CCParams param, string message)
        {
            // The message is returned unchanged unless network, adapter and text are all present
            // and the text contains the placeholder. Wi-Fi substitutes the PersonalHotspot
            // resource, mobile data substitutes the roaming or non-roaming resource, and any other
            // media type replaces the placeholder with an empty string.
            if (param != null && param.CurrentNetwork != null && param.CurrentAdapter != null && !string.IsNullOrEmpty(message))
            {
                const string replaceParam = "$NETWORKTYPE$";
                string replaceValue = "";
                if (message.IndexOf(replaceParam) == -1)
                {
                    return message;
                }

                if (param.CurrentNetwork.MediaType == EnumMediaType.WiFi)
                {
                    ConfigManager.ConfigManagerInstance.GetResourceByID(CCUtils.PersonalHotspot, out replaceValue);
                }
                else if (param.CurrentNetwork.MediaType == EnumMediaType.MobileData)
                {
                    bool roaming = CCUtils.IsRoaming(param);
                    if (roaming)
                    {
                        ConfigManager.ConfigManagerInstance.GetResourceByID(CCUtils.MBBRoaming, out replaceValue);
                    }
                    else
                    {
                        ConfigManager.ConfigManagerInstance.GetResourceByID(CCUtils.MBBNonRoaming, out replaceValue);

                    }
                }
                message = message.Replace(replaceParam, replaceValue);

            }
            return message;
        }

        public static void SendUsageAlert(OpenMobileNetwork omn, AdapterId adapterId, UserAlerts ua)
        {
            // Wraps the alert with the adapter and network and hands it to the engine's event
            // dispatcher.
            CostControlUsageAlertEvent evtUA = new CostControlUsageAlertEvent(ua, adapterId, omn);
            MobilityEngineEventDispatcher.DispatchEvent(evtUA);
        }

        public static CostControlEvent GetSQMUsageEvent(AdapterId adapterId, EnumUsageRecordType type, long bytesReceived, long bytesSent)
        {
            // The byte counts go to the event in received-then-sent order; the record type becomes
            // a readable record name through GetRecordName.
            return new CostControlSQMUsageEvent(adapterId, bytesReceived, bytesSent, GetRecordName(type));
        }

        private static string GetRecordName(EnumUsageRecordType type)
        {
            // Any record type without its own case, including InSession, maps to the "In Session"
            // text.
            string recordName = DEFAULT_INSESSION;
            switch (type)
            {
                case EnumUsageRecordType.UsageLimitReached:
                    recordName = USAGE_LIMIT_REACHED;
                    break;
                case EnumUsageRecordType.InitialThresholdReached:
                    recordName = INITIAL_THRESHOLD_REACHED;
                    break;
                case EnumUsageRecordType.IncrementalThresholdReached:
                    recordName = INCREMENTAL_THRESHOLD_REACHED;
                    break;
                case EnumUsageRecordType.HighUsageThresholdReached:
                    recordName = HIGH_USAGE_THRESHOLD_REACHED;
                    break;
                case EnumUsageRecordType.BlockedUsageLimitReached:
                    recordName = BLOCKED_FOR_HIGH_USAGE;
                    break;
                case EnumUsageRecordType.InSession:
                default:
                    recordName = DEFAULT_INSESSION;
                    break;
            }
            return recordName;
        }

        public static bool IsAuditEnabled(Audit audit)
        {
            // Case-insensitive, so "TRUE" and "True" also enable auditing; a null ENABLED compares
            // as not equal and returns false.
            if (String.Compare(audit.ENABLED, "true", true) == 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Both overloads always log; isDebug only picks Verbose instead of Info.
        /// </summary>
        public static void LogDebug(bool isDebug, string log)
        {
            if (isDebug)
            {
                _log.Verbose(log);
            }
            else
            {
                _log.Info(log);
            }
        }
        public static void LogDebug(bool isDebug, string strFormat, params object[] args)
        {
            if (isDebug)
            {
                _log.Verbose(strFormat, args);
            }
            else
            {
                _log.Info(strFormat, args);
            }
        }

        public static AdapterId GetAdapterId(CCParams param)
        {
            try
            {
                // A null parameter object returns null quietly, while a missing adapter, device
                // info or ID falls through to the assertion below.
                if (param == null)
                {
                    return null;
                }
                if (param.CurrentAdapter != null && param.CurrentAdapter.DeviceInfo != null && param.CurrentAdapter.DeviceInfo.Id != null)
                {
                    return param.CurrentAdapter.DeviceInfo.Id;
                }
            }
            catch (Exception ex)
            {
                _log.Error("CMP: Exception in gettting adapter Id. Message: {0}, Stack Trace: {1}", ex.Message, ex.StackTrace);
            }
            Logic.Assert(false, "Adapter id is null");
            return null;
        }

        public static OpenMobileNetwork GetOpenMobileNetwork(CCParams param)
        {
            if (param == null)
            {
                return null;
            }
            return param.CurrentNetwork;
        }

        public static long GetMaxLimit(string limit, string unit)
        {
            // Same parsing rules as IsMaxLimitReached, but returns the limit in bytes, or 0 when
            // limit or unit is empty or unparseable.
            long maxLimit = 0;
            long lLimit;
            if (!string.IsNullOrEmpty(limit) && !string.IsNullOrEmpty(unit) &&
              long.TryParse(limit, out lLimit))
            {
                maxLimit = CCUtils.GetUsageLimitInBytes(unit, lLimit);
            }
            return maxLimit;
        }

        /// <summary>
        /// Gets Last warning from DB
        /// </summary>
        /// <param name="networkParams"></param>
        /// <param name="billingCycle"></param>
        /// <param name="lastWarning"></param>
        /// <returns></returns>
        public static bool GetLastWarningFromDB(CCParams networkParams, BillingCycle billingCycle, out long lastWarning, string macAddress)
        {
            bool bRet = false;

            string startDate = string.Empty;
            string endDate = string.Empty;

            // lastWarning stays 0 unless the period lookup succeeds and UsageHistory sets it;
            // exceptions are logged and swallowed.
            lastWarning = 0;

            try
            {
                if (billingCycle == null)
                {
                    return bRet;
                }
                if (GetBillingPeriodStartandEndDate(billingCycle, out startDate, out endDate))
                {
                    UsageHistory obj = new UsageHistory();
                    string subscriberId = String.Empty;
                    // Mobile data is looked up by device subscriber ID and roaming flag. Every
                    // other media type is queried as Wi-Fi by network name and MAC, with roaming
                    // false.
                    if (networkParams.CurrentNetwork.MediaType == EnumMediaType.MobileData)
                    {
                        subscriberId = MBHelper.Instance.GetCurrentDeviceSubscriberID();
                        bool isRoaming = IsRoaming(networkParams);
                        obj.GetLastUsageWarning(EnumMediaType.MobileData, startDate, endDate, subscriberId, out lastWarning, isRoaming);
                    }
                    else
                    {
                        subscriberId = networkParams.CurrentNetwork.NetworkName;
                        obj.GetLastUsageWarning(EnumMediaType.WiFi, startDate, endDate, subscriberId, out lastWarning, false, macAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return bRet;
        }

        /// <summary>
        /// Updates Usage Alert in DB
        /// </summary>
        /// <param name="networkParams"></param>
        /// <param name="billingCycle"></param>
        /// <param name="totalConsumedBytes"></param>
        /// <returns></returns>
        public static bool UpdateUsageAlertToDB(CCParams networkParams, BillingCycle billingCycle, long totalConsumedBytes, string macAddress = "")
        {
            bool bRet = false;

            string startDate = string.Empty;
            string endDate = string.Empty;
            try
            {
                //check if the parameter are correct

                if (billingCycle == null || totalConsumedBytes == 0 || networkParams == null)
                {
                    return bRet;
                }
                if (GetBillingPeriodStartandEndDate(billingCycle, out startDate, out endDate))
                {
                    if (networkParams.CurrentNetwork.MediaType == EnumMediaType.MobileData)
                    {
                        string subscriberId = MBHelper.Instance.GetCurrentDeviceSubscriberID();
                        bool isRoaming = IsRoaming(networkParams);
                        UsageHistory obj = new UsageHistory();
                        obj.UpdateUsageWarning(EnumMediaType.MobileData, totalConsumedBytes, startDate, endDate, subscriberId, isRoaming);
                    }
                    else if (networkParams.CurrentNetwork.MediaType == EnumMediaType.WiFi)
                    {
                        string subscriberId = networkParams.CurrentNetwork.NetworkName;
                        UsageHistory obj = new UsageHistory();
                        obj.UpdateUsageWarning(EnumMediaType.WiFi, totalConsumedBytes, startDate, endDate, subscriberId, false, macAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return bRet;
        }
    }
}
