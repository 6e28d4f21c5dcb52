/*
 * Runs one adapter's connection-quality loop. StartMonitor waits on the adapter's Exit, ToggleRole
 * and ReTest events, using the poll interval as the timeout, and on each timeout compares byte
 * counters to decide whether traffic is low enough to test. A test goes through ComputeQuality,
 * which builds a ConnectionQualityTester and, unless the latency check declines an automatic run,
 * starts it along with a ManagedTimer. On each tick, OnPollConnectionQuality_Tick reads progress,
 * scores it against the quality config and dispatches an event. _lock serializes automatic and
 * manual tests, and the fields set up by ComputeQuality are shared with the tick handler. With
 * backoff enabled, each busy poll lengthens the interval by Fibonacci-grown minutes until traffic
 * drops again.
 */
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EPcmdHelper;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using System;
using System.Linq;
using System.Threading;

namespace sydeTix.NetworkConnectionsProfiler
{
    /// <summary>
    /// This class is executed as a thread. It monitors connection quality.
    /// There is 1 instance of this per configured adapter.
    /// </summary>
    class ConnectionQualityMonitor
    {
        #region Member Variables

        private const string LOGTAG = "ConnectionQualityMonitor:";

        readonly AppLog _log = new AppLog(LOGTAG, true);

        /// <summary>
        /// Supplies the adapter properties (CAP), thread name, providers, poll frequency settings
        /// and quality scoring config; set once in the constructor.
        /// </summary>
        private readonly CQMParam _monitorParams;

        readonly object _lock = new object();

        /// <summary>
        /// Replaced by a new timer on every test that starts; its ticks drive
        /// OnPollConnectionQuality_Tick.
        /// </summary>
        private ManagedTimer _pollTimer;

        /// <summary>
        /// Holds the tester of the latest test. It stays null until ComputeQuality first runs with
        /// a provider list, so CancelTest does nothing before then.
        /// </summary>
        private ConnectionQualityTester _tester;

        /// <summary>
        /// Remembered from ComputeQuality so the tick handler knows which event type to publish.
        /// </summary>
        private bool _isManualTest;

        /// <summary>
        /// The last published status and readings; the tick compares new readings with these to
        /// decide whether anything changed.
        /// </summary>
        private EnumConnectionQualityTestStatus _testStatus;

        private long? _latency;

        private long? _downloadSpeed;

        private long? _uploadSpeed;

        private double? _packetLossPercent;

        /// <summary>
        /// Tick period used from the second tick on; the first tick fires at zero interval so
        /// progress is read at once.
        /// </summary>
        private static readonly TimeSpan _pollInterval = TimeSpan.FromSeconds(0.25);

        /// <summary>
        /// _current and _prev are the Fibonacci state that ComputeBackoffInterval advances and the
        /// traffic-drop branch resets to 1 and 0.
        /// </summary>
        private int _current = 1;

        private int _prev = 0;

        /// <summary>
        /// Starts at MaxValue and persists across tests; ProceedToTest may update it through its
        /// ref argument.
        /// </summary>
        TimeSpan lastTestServerResponseTime = TimeSpan.MaxValue;
        
        #endregion

        #region Constructors

        public ConnectionQualityMonitor(CQMParam x)
        {
            this._monitorParams = x;
        }

        #endregion

        #region Event Declarations

        /// <summary>
        /// Raised from the tick handler once a test reaches Complete or a later status.
        /// </summary>
        public event EventHandler TestCompleted;

        #endregion

        #region Methods

        /// <summary>
        /// Advances the Fibonacci pair and returns the new term in minutes. From 1 and 0,
        /// successive calls give 1, 2, 3, 5, 8. Added to a 10-minute interval, that makes polls of
        /// 11, 13, 16, 21 and 29 minutes.
        /// </summary>
        TimeSpan ComputeBackoffInterval()
        {
            int prevInMin = _prev;
            _prev = _current;
            _current = _current + prevInMin;
            return TimeSpan.FromMinutes(_current);
        }

        /// <summary>
        /// Manual tests skip the ProceedToTest check inside ComputeQuality. Because C# locks are
        /// reentrant, ComputeQuality can take _lock again on the same thread. The call returns once
        /// the tester and timer are started.
        /// </summary>
        public void TestConnectionQuality()
        {
            lock(_lock)
            {
                PerformMasterRole(isManualTest: true, testLatencyFirst: false);                
            }
        }
        
        /// <summary>
        /// Forwards to the latest tester, if any, without taking _lock.
        /// </summary>
        public void CancelTest()
        {
            if (_tester != null)
            {
                _tester.CancelTest();
            }
        }
        
        /// <summary>
        /// Monitoring is based on a polling mechanism. There are two roles of actions here. The master or salve. 
        /// Only 1 of the threads per adapter will have the master role. All others will perform the slave role.
        /// The master will set the data for other adapters to use. The slave will wait on an event instead of performing
        /// the actions itself to prevent multiple actions for the same.
        /// </summary>
        public void StartMonitor()
        {
            // Counters are local to this loop; both being zero means no baseline has been taken
            // yet.
            long lastBytesRcvd = 0;
            long lastBytesSent = 0;
            // Passed on as testLatencyFirst. It is true only after a timeout poll found traffic
            // below the thresholds, and false after a ReTest wake-up.
            bool triggerBackoffAlgo = false;
            
            _log.Info("{0} Started Monitoring...", 
                        _monitorParams.ThreadName);

            // With neither monitoring kind enabled, the thread ends without waiting on any event.
            if(!_monitorParams.CAP.MonitorQuality &&
                !_monitorParams.CAP.MonitorRoute )
            {
                _log.Info("Exiting thread {0}. Nothing to monitor",
                            _monitorParams.ThreadName);
                
                //exit thread.
                return;
            }
            
            // WaitAny reports the lowest signalled index, so Exit (0) wins over ToggleRole (1) and
            // ReTest (2) when several are set together.
            var waitEvents = new[] { _monitorParams.CAP.Exit, 
                                     _monitorParams.CAP.ToggleRole,
                                     _monitorParams.CAP.ReTest};

            // Starts from the configured interval; backoff grows it and a traffic drop restores
            // it.
            var pollIntervalTimeSpan = _monitorParams.SpeedTestParams.Frequency.Interval;

            while (true)
            {
                // Returns the index of the signalled event, or WaitHandle.WaitTimeout when the
                // interval passes with none set.
                int index = WaitHandle.WaitAny(waitEvents, pollIntervalTimeSpan, false);

                if (index == 0)
                {
                    _log.Info("Exiting Thread {0}...",
                                _monitorParams.ThreadName);
                    return;
                }

                //this is executed when this is canceled by the toggle flag. this sets which
                //thread will assume the master or slave role.
                //basically performs a role switch between 2 adapters. 
                if (index == 1)
                {
                    // Only the role flips; no test runs on a toggle wake-up.
                    if (_monitorParams.CAP.CurrentRole == MONITORROLE.MASTER)
                    {
                        _monitorParams.CAP.CurrentRole = MONITORROLE.SLAVE;
                    }
                    else
                    {
                        _monitorParams.CAP.CurrentRole = MONITORROLE.MASTER;
                    }

                    continue;
                }
                
                //only check for statistics when there is a timeout for polling.
                if (index == WaitHandle.WaitTimeout)
                {
                    IAdapterStatistics adapterStatistics =
                                            _monitorParams.CAP.Adapter.GetStatistics();

                    // First sample: only the baseline is stored and the interval may grow. There
                    // is no continue here, so control still falls through to the skip checks and a
                    // test, with triggerBackoffAlgo unchanged.
                    if (lastBytesRcvd == 0 && lastBytesSent == 0)
                    {
                        lastBytesRcvd = adapterStatistics.BytesReceived; 
                        lastBytesSent = adapterStatistics.BytesSent;

                        //get the previous interval
                        var prevInterval = pollIntervalTimeSpan;

                        if (_monitorParams.SpeedTestParams.Frequency.EnablePollBackoff)
                        {
                            pollIntervalTimeSpan += ComputeBackoffInterval();
                        }                        
                        _log.Info("BackOff Computation: Last Poll Interval: {0} minutes New Poll Interval: {1} minutes",
                                            prevInterval.TotalMinutes,
                                            pollIntervalTimeSpan.TotalMinutes);
                    }
                    else
                    {
                        // Deltas are the bytes moved since the previous timeout poll.
                        var deltaBytesRcvd = adapterStatistics.BytesReceived - lastBytesRcvd;

                        var deltaBytesSent = adapterStatistics.BytesSent - lastBytesSent;

                        _log.Info("Last Bytes Rcvd {0} Current Bytes Rcvd: {1} Delta: {2}",
                                            lastBytesRcvd,
                                            adapterStatistics.BytesReceived,
                                            deltaBytesRcvd);

                        _log.Info("Last Bytes Sent {0} Current Bytes Sent: {1} Delta: {2}",
                                        lastBytesSent,
                                        adapterStatistics.BytesSent,
                                        deltaBytesSent);

                        lastBytesRcvd = adapterStatistics.BytesReceived;
                        lastBytesSent = adapterStatistics.BytesSent;
                        
                        // The adapter counts as busy only when received bytes reach
                        // DeltaBytesRecvd and sent bytes exceed DeltaBytesSent. For example, with
                        // both thresholds at 1000, deltas of 5000 received and 1000 sent are not
                        // busy, so a test is triggered.
                        if (((deltaBytesRcvd) >=
                                _monitorParams.SpeedTestParams.Frequency.DeltaBytesRecvd)
                        &&
                            (deltaBytesSent >
                                _monitorParams.SpeedTestParams.Frequency.DeltaBytesSent))
                        {
                            _log.Info("Not triggering Auto poll test as Delta of Bytes Recvd {0} is greater than configured delta {1}",
                                                deltaBytesRcvd,
                                                _monitorParams.SpeedTestParams.Frequency.DeltaBytesRecvd);

                            _log.Info("Not triggering Auto poll test as Delta of Bytes Sent {0} is greater than configured delta {1}",
                                                deltaBytesSent,
                                                _monitorParams.SpeedTestParams.Frequency.DeltaBytesSent);


                            //get the previous interval.
                            var prevInterval = pollIntervalTimeSpan;
                       
                            if (_monitorParams.SpeedTestParams.Frequency.EnablePollBackoff)
                            {
                                pollIntervalTimeSpan += ComputeBackoffInterval();
                            }

                            _log.Info("BackOff Computation: Last Poll Interval: {0} minutes New Poll Interval: {1} minutes",
                                                prevInterval.TotalMinutes,
                                                pollIntervalTimeSpan.TotalMinutes);

                            continue;
                        }                        

                        //trigger automatic test if we are sending and receiving based on the criteria set.
                        //reset backon variables.
                        _current = 1;
                        _prev = 0;

                        pollIntervalTimeSpan = _monitorParams.SpeedTestParams.Frequency.Interval;

                        _log.Info("Triggering Auto poll test as either Delta of Bytes Recvd {0} or Sent {1} is < configured delta threshold",
                                        deltaBytesRcvd,
                                        deltaBytesSent);
                        _log.Info("Resetting Backoff Algorithm..");

                        triggerBackoffAlgo = true;
                    }
                }   
                else
                {
                    // Reached for ReTest (index 2): the counters are not checked and a test
                    // follows.
                    triggerBackoffAlgo = false;
                }
                
                //before 6.0 we only check if the connection is sacrificial.
                //in >= 6.0 we need to check whether the connection is sacrificial or connected to a vpn
                bool skipConnectionQualityTest = false;
                // Any test is skipped when the bus variable venueID is non-empty or tunnelStatus
                // is "Connected". These checks come after the counter handling, so baselines and
                // backoff still update.
                string isSacrificialVariableValue = EPCmdProxy.Instance.GetBusVariableValue("venueID", false);
                if (!string.IsNullOrEmpty(isSacrificialVariableValue))
                {
                    _log.Info("CND test passed. Detected Venue {0}. Not performing connection quality test",
                                    isSacrificialVariableValue);
                    skipConnectionQualityTest = true;                    
                }
                else
                {
                    string tunnelStatus = EPCmdProxy.Instance.GetBusVariableValue("tunnelStatus", false);
                    if (tunnelStatus == "Connected")
                    {
                        _log.Info("Connected to VPN. Not performing connection quality test");
                        skipConnectionQualityTest = true;
                    }
                }

                if (skipConnectionQualityTest)
                {
                    continue;
                }

                // Both roles end in an automatic ComputeQuality; a role other than these two ends
                // the thread.
                switch (_monitorParams.CAP.CurrentRole)
                {
                    case MONITORROLE.MASTER:
                        PerformMasterRole(isManualTest: false, testLatencyFirst: triggerBackoffAlgo);
                        break;
                    case MONITORROLE.SLAVE:
                        PerformSlaveRole(testLatencyFirst: triggerBackoffAlgo);
                        break;
                    default:                        
                        return;
                }
            }            
        }

        /// <summary>
        /// Only the first provider is used; a null or empty list does nothing. Exceptions are
        /// logged and not rethrown, so the monitor loop keeps running.
        /// </summary>
        void ComputeQuality(bool isManualTest, bool testLatencyFirst)
        {
            lock (_lock)
            {
                try
                {
                    if ((_monitorParams.SpeedTestParams.Providers != null) && _monitorParams.SpeedTestParams.Providers.Count > 0)
                    {
                        //pick the first server
                        //servers should be sorted by nearby first.
                        //for now only use 1 server, so we will forget about the other servers
                        //for now.
                        IProvider selectedTestServer = (IProvider)_monitorParams.SpeedTestParams.Providers[0];

                        // A new tester is stored even when the latency check then declines the
                        // test.
                        _tester = new ConnectionQualityTester(_monitorParams.CAP.ConnectedIP, selectedTestServer);

                        // An automatic test is skipped when the latency check says no.
                        // ProceedToTest may update lastTestServerResponseTime through the ref
                        // argument.
                        if (!isManualTest &&
                            !_tester.ProceedToTest(testLatencyFirst, ref lastTestServerResponseTime))
                        {
                            _log.Info("Not performing periodic connection quality tests,  as latency difference between now and last test is less than 100 ms");                            
                            return;
                        }

                        // A zero interval makes the first tick fire right after Start; the tick
                        // then switches to _pollInterval.
                        _pollTimer = new ManagedTimer("ConnectionQuality Poll", TimeSpan.Zero, OnPollConnectionQuality_Tick);

                        // Cache if this is a manual test
                        _isManualTest = isManualTest;
                        // Setting latency and speeds to -1 makes the first real reading differ
                        // from them, so it gets published.
                        _testStatus = EnumConnectionQualityTestStatus.Undefined;
                        _latency = -1;
                        _downloadSpeed = -1;
                        _uploadSpeed = -1;

                        // The tester is started before the timer, so the first tick reads a test
                        // that is already running.
                        _tester.StartTest(isManualTest);

                        _pollTimer.Start();
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
            }//end of lock
        }

        /// <summary>
        /// A mehtod to monitor progress of a quality test. Can give us a more
        /// fine grained view of test progress. For now, lets only fire events when speeds
        /// change.
        /// </summary>
        void OnPollConnectionQuality_Tick(object sender, EventArgs e)
        {
            // Only the first tick sees a zero interval.
            if (_pollTimer.Interval == TimeSpan.Zero)
            {
                _pollTimer.Interval = _pollInterval;
            }

            long? latency, uploadDataRate, downloadDataRate;
            double? packetLoss;

            var status = _tester.GetConnectionQuality(out latency, out downloadDataRate, out uploadDataRate, out packetLoss);
            
            // Statuses up to Undefined mean no result yet, so nothing is published. Statuses from
            // Complete upward count as finished.
            if (status > EnumConnectionQualityTestStatus.Undefined)
            {
                // The timer stops on the finishing tick, but that tick still publishes and raises
                // TestCompleted.
                bool isFinished = status >= EnumConnectionQualityTestStatus.Complete;
                
                if (isFinished)
                {
                    _pollTimer.Stop();
                }

                // Don't fire an event if nothing has changed and we aren't finished
                long? latencyVal = latency;
                long? downloadSpeedVal = downloadDataRate;
                long? uploadSpeedVal = uploadDataRate;
                double? packetLossPercentVal = packetLoss;

                // Comparisons use lifted nullable equality, so a null reading differs from the
                // stored -1 and counts as a change.
                if ((status != _testStatus) ||
                    (latencyVal != _latency) ||
                    (downloadSpeedVal != _downloadSpeed) ||
                    (uploadSpeedVal != _uploadSpeed) ||
                    (packetLossPercentVal != _packetLossPercent))
                {
                    // Create one timestamp for all of them
                    DateTime timestampVal = DateTime.UtcNow;

                    _testStatus = status;
                    _latency = latency;
                    _downloadSpeed = downloadDataRate;
                    _uploadSpeed = uploadDataRate;
                    _packetLossPercent = packetLoss;
                    
                    // Each measure is rated separately; download and upload are converted to
                    // double?, and null stays null.
                    var measurement = new QualityPair[]
                    {
                        _monitorParams.QualityConfig.GetQuality(SpeedTestParamType.Latency, latency),
                        _monitorParams.QualityConfig.GetQuality(SpeedTestParamType.PacketLoss, packetLoss),
                        _monitorParams.QualityConfig.GetQuality(SpeedTestParamType.Download, downloadDataRate == null? (double?)null:(double)downloadDataRate),
                        _monitorParams.QualityConfig.GetQuality(SpeedTestParamType.Upload, uploadDataRate == null? (double?)null:(double)uploadDataRate)
                    };

                    // Netscore is the weighted average, total WeightedScore divided by total
                    // Weight. Weighted scores 30, 20, 40 and 10 with weights 1, 1, 2 and 1 give
                    // 100 / 5 = 20. A zero total weight gives 0.
                    double score = measurement.Sum(o => o.WeightedScore);

                    double weight = measurement.Sum(o => o.Weight);

                    double netscore = weight == 0 ? 0 : score / weight;

                    // Picks the range with the highest MinimumScore not above netscore. With
                    // minimums 0, 50 and 80, a netscore of 65 selects 50. If nothing matches, the
                    // default quality is used.
                    var netQuality = 
                        _monitorParams.QualityConfig.Range.OrderByDescending(o => o.MinimumScore)
                                                          .FirstOrDefault(o => netscore >= o.MinimumScore);

                    EnumConnectionQuality netQualityType = netQuality == null ? default(EnumConnectionQuality) : netQuality.Quality;

                    // Identify distribution server used
                    string downloadServerURL;
                    string uploadServerURL;
                    _tester.GetTestServerDetails(out downloadServerURL, out uploadServerURL);

                    // Automatic tests publish a ConnectionQualityEvent carrying adapter, role and
                    // network. Manual tests publish a TestConnectionQualityEvent.
                    if (!_isManualTest)
                    {
                        var speedTestEvent = new ConnectionQualityEvent();
                        speedTestEvent.AdapterID = this._monitorParams.CAP.Adapter.DeviceInfo.Id;
                        speedTestEvent.CurrentRole = _monitorParams.CAP.CurrentRole;
                        speedTestEvent.TimeStamp = timestampVal;
                        speedTestEvent.TestStatus = status;
                        speedTestEvent.DownloadDataRate = downloadDataRate;
                        speedTestEvent.UploadDataRate = uploadDataRate;
                        speedTestEvent.Latency = latency;
                        speedTestEvent.PacketLoss = packetLoss;
                        speedTestEvent.NetScore = netscore;
                        speedTestEvent.NetworkID = _monitorParams.CAP.Network.GetUniqueNetworkId();
                        speedTestEvent.DownloadServerURL = downloadServerURL;
                        speedTestEvent.UploadServerURL = uploadServerURL;
                        speedTestEvent.Quality = default(EnumConnectionQuality);
                       
                        // Quality and the per-application flags are filled in only for a Complete
                        // status with positive download and upload rates. Otherwise Quality stays
                        // at its default.
                        if (status == EnumConnectionQualityTestStatus.Complete &&
                            speedTestEvent.DownloadDataRate != null && speedTestEvent.DownloadDataRate > 0 &&
                            speedTestEvent.UploadDataRate != null && speedTestEvent.UploadDataRate > 0)
                        {
                            speedTestEvent.Quality = netQualityType;
                            
                            if (_monitorParams.QualityConfig != null &&
                                _monitorParams.QualityConfig.AppQos != null)
                            {
                                speedTestEvent.Email       = HasQualityThreshold(downloadDataRate, uploadDataRate, latency, packetLoss, ApplicationType.Email);
                                speedTestEvent.Video       = HasQualityThreshold(downloadDataRate, uploadDataRate, latency, packetLoss, ApplicationType.Video);
                                speedTestEvent.Voice       = HasQualityThreshold(downloadDataRate, uploadDataRate, latency, packetLoss, ApplicationType.Voice);
                                speedTestEvent.WebBrowsing = HasQualityThreshold(downloadDataRate, uploadDataRate, latency, packetLoss, ApplicationType.WebBrowsing);
                            }
                        }
                        
                        // Quality alone gives QUALITY. Any other case, including route alone,
                        // gives ROUTE and also copies the cost order. StartMonitor has already
                        // exited when neither flag is set.
                        if (_monitorParams.CAP.MonitorQuality && _monitorParams.CAP.MonitorRoute)
                        {
                            speedTestEvent.CostPreferenceOrder = _monitorParams.CAP.RouteMonProperties.CostPreferenceOrder;
                            speedTestEvent.MonitorType = EnumMonitorType.BOTH;
                        }
                        else if (_monitorParams.CAP.MonitorQuality && !_monitorParams.CAP.MonitorRoute)
                        {
                            speedTestEvent.MonitorType = EnumMonitorType.QUALITY;
                        }
                        else
                        {
                            speedTestEvent.CostPreferenceOrder = _monitorParams.CAP.RouteMonProperties.CostPreferenceOrder;
                            speedTestEvent.MonitorType = EnumMonitorType.ROUTE;
                        }

                        MobilityEngineEventDispatcher.DispatchEvent(speedTestEvent);
                    }
                    else
                    {
                        var testEvent = new TestConnectionQualityEvent();
                        testEvent.TimeStamp = timestampVal;
                        testEvent.TestStatus = status;
                        testEvent.DownloadDataRate = downloadDataRate;
                        testEvent.UploadDataRate = uploadDataRate;
                        testEvent.Latency = latency;                        
                        testEvent.PacketLoss = packetLoss;
                        testEvent.Quality = default(EnumConnectionQuality);
                        testEvent.DownloadServerURL = downloadServerURL;
                        testEvent.UploadServerURL = uploadServerURL;
                       
                        if (status == EnumConnectionQualityTestStatus.Complete && 
                            testEvent.DownloadDataRate != null && testEvent.DownloadDataRate > 0 &&
                            testEvent.UploadDataRate != null && testEvent.UploadDataRate > 0)
                        {
                            testEvent.Quality = netQualityType;

                            if (_monitorParams.QualityConfig != null &&
                                _monitorParams.QualityConfig.AppQos != null)
                            {
                                testEvent.Email       = HasQualityThreshold(downloadDataRate, uploadDataRate, latency, packetLoss, ApplicationType.Email);
                                testEvent.Video       = HasQualityThreshold(downloadDataRate, uploadDataRate, latency, packetLoss, ApplicationType.Video);
                                testEvent.Voice       = HasQualityThreshold(downloadDataRate, uploadDataRate, latency, packetLoss, ApplicationType.Voice);
                                testEvent.WebBrowsing = HasQualityThreshold(downloadDataRate, uploadDataRate, latency, packetLoss, ApplicationType.WebBrowsing);
                            }
                        }

                        MobilityEngineEventDispatcher.DispatchEvent(testEvent);
                    }
                }

                // Raised on every finishing tick, even when no reading changed.
                if (isFinished)
                {
                    var handler = TestCompleted;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }
        
        /// <summary>
        /// Checks latency, packet loss, download and upload in that order. Each check runs only if
        /// no earlier one failed, and a check is skipped when the reading or the limit is null. The
        /// result is true only if at least one check ran and every one that ran passed. A missing
        /// AppQos entry for the type gives false. For example, latency 40 against a limit of 100
        /// passes, then download 5 against a minimum of 10 fails, so upload is never checked and
        /// the result is false.
        /// </summary>
        bool HasQualityThreshold(long? downloadSpeed, long? uploadSpeed, long? latency, double? packetLossPercent, ApplicationType type)
        {
            bool? result = null;

            var item = _monitorParams.QualityConfig.AppQos == null ? null : _monitorParams.QualityConfig.AppQos.Find(o => o.AppType == type);
            
            if (item != null &&
                (!result.HasValue || result.Value) && latency != null && item.MaxLatencyMS != null)
            {
                result = latency <= item.MaxLatencyMS;                                
            }
            
            if (item != null &&
                (!result.HasValue || result.Value) && packetLossPercent != null && item.MaxPktLossPercent != null)
            {
                result = packetLossPercent <= item.MaxPktLossPercent;
            }
            
            if (item != null &&
                (!result.HasValue || result.Value) && downloadSpeed != null && item.MinDownload != null )
            {
                result = downloadSpeed >= item.MinDownload;
            }
            
            if (item != null &&
               (!result.HasValue || result.Value) && uploadSpeed != null && item.MinUpload != null)
            {
                result = uploadSpeed >= item.MinUpload;
            }
            
            return result != null && result.Value;
        }
       
        /// <summary>
        /// Master tests can be manual or automatic, while PerformSlaveRole always runs automatic
        /// ones; both paths reach the same ComputeQuality.
        /// </summary>
        private void PerformMasterRole(bool isManualTest, bool testLatencyFirst)
        {           
            // in case of cancellation and polling
            ComputeQuality(isManualTest, testLatencyFirst);
        }

        private void PerformSlaveRole(bool testLatencyFirst)
        {
            ComputeQuality(false, testLatencyFirst);
        }
        
        #endregion
    }
}
