/*
 * Keeps a per-network list of data usage against monthly limits, built from in-session policies
 * and pushed to listeners as UsageMeterEventArg. Initialize subscribes three handlers to the
 * engine dispatcher. A meter registration, a user policy change or an update for an uncached
 * network calls Refresh, which starts a timer whose OnRefresh handler rebuilds the whole list from
 * admin policies and then user policies. Updates for cached networks change the byte count in
 * place. Both handlers change the list under one static lock and dispatch a copy of it after
 * releasing the lock.
 */
namespace sydeTix.CMPolicyMgr
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using sydeTix.Constants;
    using sydeTix.BasicStructs;
    using sydeTix.Logger;
    using sydeTix.ConfigMgr;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.EngineDefinitions;
    using sydeTix.MobilityServiceDataAccess;

    public class NetworkUsageCache
    {
         public const long KB = 1024;
         /// <summary>
         /// MB is 1024 * 1024 bytes.
         /// </summary>
         public const long MB = 1048576;
         /// <summary>
         /// Name given to a mobile broadband entry when the usage history returns no line for the
         /// configured source.
         /// </summary>
         public const string MBDefault = "MBDefault";

        /// <summary>
        /// Static, but with a single instance it serializes OnUsageDataUpdate and OnRefresh, the
        /// two handlers that change _networkUsageCache.
        /// </summary>
        private static object _lockObj = new object();

        private IAppLog _log;
        private readonly ManagedTimer _refreshTimer;
        private List<sydeTix.EngineDefinitions.UsageMeterData> _networkUsageCache;

        #region Delegate Definition

        public delegate void UsageDataCallback(UsageDataInternalEvent evt);
        public delegate void UsageMeterRegEventDelegate(sydeTix.EngineDefinitions.UsageMeterRegEventArg arg);
        public delegate void UserPolicyUpdateEventDelegate(sydeTix.EngineDefinitions.UserPolicyUpdateEvent evt);
        #endregion

        private NetworkUsageCache()
        {
            _log = new AppLog("CMP: ", true);
            // Refresh only starts this timer; the list is rebuilt in OnRefresh when the timer
            // fires, after the two-second interval given here.
            _refreshTimer = new ManagedTimer( "Refresh Usage data cache", TimeSpan.FromSeconds( 2 ), new EventHandler( OnRefresh ) );
            _networkUsageCache = new List<sydeTix.EngineDefinitions.UsageMeterData>();
        }

        /// <summary>
        /// Created once when the class is first used; because the constructor is private, Instance
        /// is the only way to reach the cache.
        /// </summary>
        private static readonly NetworkUsageCache _instance = new NetworkUsageCache();
        public static NetworkUsageCache Instance
        {
            get
            {
                return _instance;
            }
        }

        public void Initialize()
        {
            _log.Info("Initialing events");
            MobilityEngineEventDispatcher.RegisterEvent(new NetworkUsageCache.UsageDataCallback(OnUsageDataUpdate));
            MobilityEngineEventDispatcher.RegisterEvent(new NetworkUsageCache.UsageMeterRegEventDelegate(HandleUsageMeterReg));
            MobilityEngineEventDispatcher.RegisterEvent(new NetworkUsageCache.UserPolicyUpdateEventDelegate(HandleUserPolicyUpdate));
        }

        public void UnInitialize()
        {
            _log.Info("UnInitialing events");
            // New delegate instances over the same instance methods compare equal to the ones
            // registered in Initialize.
            MobilityEngineEventDispatcher.UnregisterEvent(new NetworkUsageCache.UsageDataCallback(OnUsageDataUpdate));
            MobilityEngineEventDispatcher.UnregisterEvent(new NetworkUsageCache.UsageMeterRegEventDelegate(HandleUsageMeterReg));
            MobilityEngineEventDispatcher.UnregisterEvent(new NetworkUsageCache.UserPolicyUpdateEventDelegate(HandleUserPolicyUpdate));

            _networkUsageCache.Clear();
        }


        /// <summary>
        /// Update the usage data if found in the cache
        /// </summary>
        /// <param name="evt"></param>
        private void OnUsageDataUpdate(UsageDataInternalEvent evt)
        {
            // Stays null when the network isn't cached, which sends control to the Refresh branch
            // below.
            UsageMeterEventArg usageArg = null;
            if (evt != null)
            {
                lock (_lockObj)
                {
                    UsageMeterData usageDat = null;
                    // Wi-Fi entries are matched by name ignoring case. Other sources are first
                    // narrowed to the same source and then matched on the exact name, so two
                    // sources can each hold the same name.
                    if (evt.usageData.UsageDataSource == EnumUsageDataSource.WiFi)
                    {
                        usageDat = _networkUsageCache.Find(o => string.Compare(o.NetworkName, evt.usageData.NetworkName, true) == 0);
                    }
                    else
                    {
                        List<UsageMeterData> mbUsageList = _networkUsageCache.FindAll(o => o.UsageDataSource == evt.usageData.UsageDataSource);
                         if (mbUsageList != null)
                         {
                            usageDat = mbUsageList.Find(o => o.NetworkName == evt.usageData.NetworkName);
                         }
                    }

                    if (usageDat != null)
                    {
                        // Only the byte count changes; limits and billing dates from the last
                        // rebuild stay as they were.
                        usageDat.BytesUsed = evt.usageData.BytesUsed;
                        if (usageDat.NetworkName == MBDefault)
                        {
                            usageDat.NetworkName = evt.usageData.NetworkName;
                        }
                        // The list, not its entries, is copied inside the lock, so the event can
                        // be dispatched after the lock is released without racing the next
                        // rebuild.
                        usageArg = new UsageMeterEventArg(new List<UsageMeterData>(_networkUsageCache), DateTime.UtcNow);
                    }
                }
            }

            
            if (usageArg != null)
            {
                MobilityEngineEventDispatcher.DispatchEvent(usageArg);
            }
            else
            {
                // An update for an uncached network triggers a full rebuild instead of adding an
                // entry, so the network appears only if the rebuild finds it through the policies
                // and the usage history.
                _log.Info("New network found and update cache list");
                // New network will come during news scan, hence adding the list with news network scan
                Refresh();
            }
        }

        private void HandleUsageMeterReg(UsageMeterRegEventArg arg)
        {
            // Only a registration triggers a rebuild; an unregistration is just logged.
            if (arg.IsReg)
            {
                _log.Info("User has registerd for getting data");
                 Refresh();
            }
            else
            {
                _log.Info("User has unregisterd for getting data");
            }
        }

        private void HandleUserPolicyUpdate(UserPolicyUpdateEvent evt)
        {
            _log.Info("User policy is changed and data is refreshed");
            Refresh();
        }

        #region Refresh Cache
        public void Refresh()
        {
            // Returns at once; the rebuild and its event happen later, in the timer's callback.
            _refreshTimer.Start();
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            // Stopped before the rebuild so that it runs again only after another Refresh call
            // starts the timer.
            _refreshTimer.Stop();
            UsageMeterEventArg usageArg = null;
            lock (_lockObj)
            {
                // Rebuilt from scratch, so byte counts written by earlier updates are replaced by
                // what the usage history returns now.
                _networkUsageCache.Clear();
                _log.Info("Cache is cleared");
                Collection<sydeTix.ConfigMgr.Policy> adminPolicies = null;
                Collection<sydeTix.ConfigMgr.Policy> userPolicies = null;
                // Admin policies are processed before user policies. A user policy that names a
                // network or source already added by an admin policy only sets the user limit and
                // billing dates on that entry.
                ConfigManager.ConfigManagerInstance.GetAllPolicies(out adminPolicies, out userPolicies);

                // Process Admin Defined Policy 
                foreach (sydeTix.ConfigMgr.Policy adminPolicy in adminPolicies)
                {
                    AddtoUsageList(adminPolicy,true, ref _networkUsageCache);
                }

                foreach (sydeTix.ConfigMgr.Policy userPolicy in userPolicies)
                {
                    AddtoUsageList(userPolicy, false, ref _networkUsageCache);
                }

                usageArg = new UsageMeterEventArg(new List<UsageMeterData>(_networkUsageCache), DateTime.UtcNow);
            }

            // Send List of Data to UI
            _log.Info("List of usage meter data sent to UI. Count: {0}", _networkUsageCache.Count);
            MobilityEngineEventDispatcher.DispatchEvent(usageArg);

        }

        /// <summary>
        /// Adds the network props to networkslist
        /// </summary>
        /// <param name="policy">Policy set either by the user or by the admin</param>
        /// <param name="isAdmin">True if the policy is set by the admin</param>
        /// <param name="usageDataList">List of usage meter data as per policy list</param>
        private bool AddtoUsageList(sydeTix.ConfigMgr.Policy policy, bool isAdmin, ref List<UsageMeterData> usageDataList)
        {
            // Only InSession policies contribute entries; any other event adds nothing and returns
            // false.
            if (policy.Event != EventType.InSession)
            {
                return false;
            }

            IUsagePolicy pol= null;
            if (isAdmin)
            {
                pol = new AdminDefinedUsagePolicy();
            }
            else
            {
                pol = new UserDefinedUsagePolicy();
            }

            // Admin and user policies are parsed by different IUsagePolicy types. A null result
            // adds nothing, but the method still returns true.
            UserUsageAlert configAlert = pol.GetUsageLimitFromPolicy(policy);

            if (configAlert != null)
            {
                UsageHistory usageHistoryObj = new UsageHistory();

                long adminLmit, userLimit;
                // Each entry holds the limit in the slot of the side that set it. An admin
                // LimitPerMonth of 1000 gives adminLmit 1000 and userLimit 0, and a user policy
                // gives the reverse.
                if (isAdmin)
                {
                    adminLmit = configAlert.LimitPerMonth;
                    userLimit = 0;
                }
                else
                {
                    adminLmit = 0;
                    userLimit = configAlert.LimitPerMonth;
                }

                if (configAlert.UsageDataSource == EnumUsageDataSource.WiFi)
                {
                    // A Wi-Fi alert without network names adds nothing and returns false.
                    if (configAlert.NetworkNames == null)
                        return false;

                    foreach (string name in configAlert.NetworkNames)
                    {
                        long usedBytes = 0;
                        if(!isAdmin) // If user policy, check in the list already populated by admin
                        {
                            // Matched ignoring case, as in OnUsageDataUpdate: a user policy for
                            // "Cafe" updates an admin entry named "CAFE" and adds no second entry.
                            UsageMeterData usageDatainUsageVector = usageDataList.Find(o => string.Compare(o.NetworkName, name, true) == 0);
                            if (usageDatainUsageVector != null)
                            {
                                DateTime start, end;
                                // The merged entry takes the user's billing period in place of the
                                // admin dates but keeps its byte count and admin limit.
                                usageHistoryObj.GetBillingDate(configAlert.StartBillingPeriod.ToString(), out start, out end);
                                usageDatainUsageVector.BytesUserLimit = configAlert.LimitPerMonth;
                                usageDatainUsageVector.BillingStart = start;
                                usageDatainUsageVector.BillingEnd = end;
                                _log.Info("User also configured Network: {0}", name);
                                continue;
                                   
                            }
                        }

                        // Check for override network for testing purpose only
                        if (!name.Contains("_Override"))
                        {
                            DateTime start = default(DateTime), end = default(DateTime);
                            // The usage bytes and the billing period for this one network name
                            // come back together from the usage history.
                            usageHistoryObj.GetWiFiUsageData(configAlert.StartBillingPeriod.ToString(), name, out usedBytes, out start, out end);
                            UsageMeterData usageData = GetUsageMeterData(configAlert.UsageDataSource, name, usedBytes, adminLmit, userLimit, start, end);
                            usageDataList.Add(usageData);
                        }
                    }
                }
                else
                {
                    if (!isAdmin)
                    {
                        // Already Admin Policy is find hence updating
                        UsageMeterData usageDatainUsageVector = usageDataList.Find(o => o.UsageDataSource == configAlert.UsageDataSource); 
                        // The first admin entry with the same source takes the user limit and
                        // billing dates, and the method returns without reading the usage history.
                        if (usageDatainUsageVector != null)
                        {
                            DateTime start, end;
                            usageHistoryObj.GetBillingDate(configAlert.StartBillingPeriod.ToString(), out start, out end);
                            usageDatainUsageVector.BytesUserLimit = configAlert.LimitPerMonth;
                            usageDatainUsageVector.BillingStart = start;
                            usageDatainUsageVector.BillingEnd = end;
                            _log.Info("User also configured Network type: {0}", configAlert.UsageDataSource.ToString());
                            return true;
                        }
                    }
                    
                    /// Added to support multiple Mobile Broadband sims
                    List<UsageDataDB> networkUsage = null;
                    // Both dates are shared by every line entry added below.
                    DateTime startDate = default(DateTime), endDate = default(DateTime);
                    // The flag asks for roaming usage only when the source is
                    // MBBRoaming; there is one entry per line that was
                    // found.
                    usageHistoryObj.GetMBMultipleNetworkSessionUsage(configAlert.StartBillingPeriod.ToString(), configAlert.UsageDataSource == EnumUsageDataSource.MBBRoaming, out networkUsage, out startDate, out endDate);

                    // Each line from the history becomes its own entry, named by its ID. With
                    // three lines, one policy yields three entries carrying the same limits and
                    // billing dates.
                    if ((networkUsage != null) && (networkUsage.Count > 0))
                    {
                        foreach(var network in networkUsage)
                        {
                            UsageMeterData usageData = GetUsageMeterData(configAlert.UsageDataSource, network.ID, network.TotalUsage, adminLmit, userLimit, startDate, endDate);
                            usageDataList.Add(usageData);
                        }
                    }
                    else 
                    {
                        // If not sessions are found for WWAN
                        _log.Info("Mobile broadband({0}) is configured and it is not connected", configAlert.UsageDataSource.ToString());
                        UsageMeterData data = GetUsageMeterData(configAlert.UsageDataSource, MBDefault, 0, adminLmit, userLimit, startDate, endDate);
                        usageDataList.Add(data);
                    }
                }
            }

            // Also true when the policy gave no alert; OnRefresh ignores the result.
            return true;
        }

        /// <summary>
        /// Creates the usage meter data and logs the total usage
        /// </summary>
        private UsageMeterData GetUsageMeterData(EnumUsageDataSource source, string networkName, long totalBytes, long adminLimit, long userLimit, DateTime start, DateTime end)
        {
            UsageMeterData usageData = new UsageMeterData(source, networkName, totalBytes, adminLimit, userLimit, start, end);

            // Only the log label differs by source; the entry is built the same way for every
            // source.
            if (source == EnumUsageDataSource.WiFi)
            {
                _log.Info("Total Usage for WiFi({0}) : {1}", networkName, totalBytes);
            }
            else if (source == EnumUsageDataSource.MBBRoaming)
            {
                _log.Info("Total Usage for Mobile Broadband Roaming({0}) : {1}", networkName, totalBytes);
            }
            else
            {
                _log.Info("Total Usage for MBB Mobile Broadband({0}) : {1}", networkName, totalBytes);
            }

            return usageData;
        }
        #endregion

    }
}
