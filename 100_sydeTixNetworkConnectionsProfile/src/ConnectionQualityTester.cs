/*
 * Measures connection quality by running test modules on worker threads that move in lockstep
 * through latency, packet-loss, download and upload phases. StartTest calls InitTest, which times
 * every configured server host in parallel by ping, or by HTTP when no host answers ping. InitTest
 * then picks the fastest host per category and starts one worker per module, and a coordinator
 * thread then steps the shared status forward using two semaphores. The status and module results
 * live in a TestParams object that GetConnectionQuality reads and that CancelTest or a failing
 * module can overwrite.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Diagnostics;
using sydeTix.Logger;
using sydeTix.SystemSettingsHelper;
using sydeTix.Constants;
using sydeTix.galroLor;
using System.Net.NetworkInformation;
using System.IO.Compression;
using System.IO;

namespace sydeTix.NetworkConnectionsProfiler
{
    internal class ConnectionQualityTester
    {
        /// <summary>
        /// Number of test modules, and so of worker threads, per run: one for automatic tests and
        /// two for manual ones; InitTest also uses it to size the semaphores.
        /// </summary>
        private const int AutoTestCount = 1;
        private const int ManualTestCount = 2;

        private readonly IAppLog _log = new AppLog("`CQ:", true);
        /// <summary>
        /// Held by StartTest during setup and by PerformTest for a whole run, so a new StartTest
        /// waits until the previous coordinator has left its loop.
        /// </summary>
        private readonly object _lock = new object();
        private readonly IPAddress _connectedIP;
        private readonly IProvider _testProvider;
        private Thread _testThread;
        /// <summary>
        /// Replaced by each InitTest; readers copy it to a local first so they work on a single
        /// run's object even if a new test starts meanwhile.
        /// </summary>
        private TestParams _testParams;
        /// <summary>
        /// Set by CancelTest and reset by InitTest; it is checked while servers are chosen and
        /// workers are started, so a cancel during setup stops early.
        /// </summary>
        private bool _cancelTest;

        public ConnectionQualityTester(IPAddress ip, IProvider provider)
        {
            _connectedIP = ip;
            _testProvider = provider;
        }

        /// <summary>
        /// Returns the URLs of the latest run's chosen download and upload servers, or null for
        /// either when no test has started or no server in that category responded.
        /// </summary>
        public void GetTestServerDetails(out string downloadURL, out string uploadURL)
        {
            var tp = _testParams;
            downloadURL = tp == null || tp.DownloadServer == null ? null : tp.DownloadServer.URL;
            uploadURL = tp == null || tp.UploadServer == null ? null : tp.UploadServer.URL;
        }

        /// <summary>
        /// The coordinator thread is started only when InitTest left the status at
        /// Initializing; on config or reachability errors the status alone reports the
        /// failure.
        /// </summary>
        public void StartTest(bool isManualTest)
        {
            lock (_lock)
            {
                InitTest(isManualTest);

                // Worker threads are already started inside InitTest, so only the coordinator is
                // left to start here; it gets the TestParams object as its argument instead of
                // reading the field.
                if (_testParams.TestStatus == EnumConnectionQualityTestStatus.Initializing)
                {
                    _testThread = ManagedThread.CreateThread("Test Connection Quality", PerformTest);
                    _testThread.Start(_testParams);
                }
            }
        }

        /// <summary>
        /// Decides whether a periodic test is worth running by comparing a fresh ping round with
        /// the time held in lastTestServerResponseTime, where TimeSpan.MaxValue means no earlier
        /// value; it returns true when testLatencyFirst is false or no host replies.
        /// </summary>
        public bool ProceedToTest(bool testLatencyFirst, ref TimeSpan lastTestServerResponseTime)
        {
            if (testLatencyFirst)
            {
                // Despite its name, this keeps the largest reply time among the hosts that
                // answered.
                var minrt = TimeSpan.MinValue;
                foreach (var item in GetResponseTimes())
                {
                    if (item.Value > minrt)
                        minrt = item.Value;
                }
                if (minrt != TimeSpan.MinValue)
                {
                    // No earlier value: store this one and proceed.
                    if (lastTestServerResponseTime == TimeSpan.MaxValue)
                        lastTestServerResponseTime = minrt;

                    else
                    {
                        _log.Info("PeriodicTest latency details: Current best response time {0}ms lastbesttime {1}ms", minrt.TotalMilliseconds, lastTestServerResponseTime.TotalMilliseconds);
                        // Proceeds only if the stored time is at least 100 ms above the new one.
                        // Example: stored 250 ms and new 120 ms gives 130, so it proceeds and
                        // stores 120; stored 150 ms and new 120 ms gives 30, so it stops and keeps
                        // 150. A slower new time gives a negative difference and also stops.
                        if ((lastTestServerResponseTime - minrt).TotalMilliseconds < 100)
                        {
                            _log.Info("PeriodicTest : Do not proceed");
                            return false;
                        }
                        else
                        {
                            _log.Info("PeriodicTest : Proceed");
                            lastTestServerResponseTime = minrt;
                            return true;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Times the hosts, chooses servers, builds a fresh TestParams and starts one worker thread
        /// per module; the status it leaves tells StartTest whether to run the coordinator.
        /// </summary>
        private void InitTest(bool isManualTest)
        {
            _cancelTest = false;
            bool skipLatencyTest = false, skipPacketLossTest = false;

            var responseTimes = GetResponseTimes();
            // When no host answers ping, hosts are timed over HTTP instead, and the latency and
            // packet-loss phases are turned off for every module.
            if (responseTimes.Count == 0)
            {
                _log.Info("Ping test failed No server has responded. Getting response time through HTTP");
                skipLatencyTest = true; skipPacketLossTest = true;
                responseTimes = GetHTTPResponseTimes();
            }

            var testFile = isManualTest ? _testProvider.ManualTestFiles : _testProvider.AutoTestFiles;
            var testCount = isManualTest ? ManualTestCount : AutoTestCount;

            _testParams = new TestParams
                              {
                                  IsManualTest = isManualTest,
                                  TestModules = new AbstractTestModule[testCount],
                                  TestStatus = EnumConnectionQualityTestStatus.Initializing,
                                  ResponseTimes = responseTimes,
                                  StartSignal = new Semaphore(0, testCount * 2),
                                  FinishSignal = new Semaphore(0, testCount * 2),
                                  LatencyServer = GetBestServer(responseTimes, "Latency", _testProvider.DownloadServers.Union(_testProvider.UploadServers)),
                                  DownloadServer = GetBestServer(responseTimes, "Download", _testProvider.DownloadServers),
                                  UploadServer = GetBestServer(responseTimes, "Upload", _testProvider.UploadServers),
                              };

            // A missing test file is checked first, so it takes precedence over the no-server
            // error.
            if (testFile == null) //This will happen if config file is old.
            {
                _testParams.TestStatus = EnumConnectionQualityTestStatus.ErrorUnknown;
                Logic.Fail("TestFile was null (isManualTest={0})", isManualTest);
            }
            else if (responseTimes.Count == 0)
            {
                _testParams.TestStatus = EnumConnectionQualityTestStatus.ErrorServerNotAvailable;
                _log.Error("Error: No server has responded.");
            }
            else 
            {
                // Every module of this run shares one synchronization object.
                var synchronizationData = AbstractTestModule.CreateSynchronizationData();

                for (int testModuleNum = 0; testModuleNum < testCount; testModuleNum++)
                {
                    var testModule = _testProvider.CreateTestModule(testFile, synchronizationData, _connectedIP);

                    var args = new object[] { _testParams, testModule };

                    // Only the first module measures latency and packet loss; every module
                    // measures download and upload speed, and GetConnectionQuality adds those up.
                    testModule.ShouldTestLatency = (testModuleNum == 0 && !skipLatencyTest);
                    testModule.ShouldTestPacketLoss = (testModuleNum == 0 && !skipPacketLossTest);
                    var testModeDesc = isManualTest ? "Manual" : "Auto";
                    // A cancel during setup returns before more workers start; TestModules keeps
                    // null slots for any module not yet stored.
                    if (_cancelTest)
                        return;

                    // Each worker starts while the status is still Initializing, so its first pass
                    // only reports to FinishSignal and then waits for the coordinator.
                    var thread = ManagedThread.CreateThread(string.Format("CQ {0} Test {1}", testModeDesc, testModuleNum + 1), TestProc);
                    thread.IsBackground = true;
                    thread.Start(args);
                    _testParams.TestModules[testModuleNum] = testModule;
                }
            }
        }

        /// <summary>
        /// Coordinator: waits until every module reports a finished phase, advances the status by
        /// one phase, then releases all modules for the next phase, until Complete or a
        /// later status is reached.
        /// </summary>
        private void PerformTest(object testData)
        {
            if (testData is TestParams)
            {
                TestParams testParams = testData as TestParams;

                lock (_lock)
                {
                    // Read once; each round waits for this many FinishSignal releases and then
                    // gives back as many StartSignal releases.
                    int ModuleCount = testParams.TestModules.Length;
                    do
                    {
                        for (int i = 0; i < ModuleCount; i++)
                        {
                            testParams.FinishSignal.WaitOne();
                        }
                        // Locked against CancelTest so a Canceled status is not overwritten by
                        // the increment.
                        lock (testParams)
                        {
                            // Relies on the Testing* values being consecutive and ordered
                            // before Complete, so ++ moves to the next phase.
                            if (testParams.TestStatus < EnumConnectionQualityTestStatus.Complete)
                                testParams.TestStatus++;
                        }
                        // This release happens after the last phase too, so workers blocked on
                        // StartSignal wake, see Complete or a later status, and leave their loop.
                        testParams.StartSignal.Release(ModuleCount);

                    } while (testParams.TestStatus < EnumConnectionQualityTestStatus.Complete);
                }
            }
        }

        /// <summary>
        /// Stops a running test from any thread: it flags setup code to stop, marks the shared
        /// status Canceled, and cancels each started module. It then releases both semaphores by
        /// the module count so blocked workers and the coordinator wake and recheck the status.
        /// </summary>
        public void CancelTest()
        {
            _cancelTest = true;
            var tp = _testParams;
            if (tp != null)
            {
                // Uses the same lock as the coordinator's increment, so a Canceled write and the
                // increment cannot interleave.
                lock (tp)
                {
                    tp.TestStatus = EnumConnectionQualityTestStatus.Canceled;
                }

                foreach (var tm in tp.TestModules)
                {
                    if (tm != null)
                        tm.CancelTest();
                }

                tp.StartSignal.Release(tp.TestModules.Length);
                tp.FinishSignal.Release(tp.TestModules.Length);
            }
        }

        /// <summary>
        /// Reports the latest run's results and status; every out value stays null and the status
        /// stays Undefined if no test has been started.
        /// </summary>
        public EnumConnectionQualityTestStatus GetConnectionQuality(out long? latency, out long? downloadSpeed, out long? uploadSpeed, out double? packetLossPercent)
        {
            var status = EnumConnectionQualityTestStatus.Undefined;

            var tp = _testParams;
            latency = null;
            downloadSpeed = null;
            uploadSpeed = null;
            packetLossPercent = null;

            if (tp != null)
            {
                foreach (var tm in tp.TestModules)
                {
                    if (tm != null)
                    {
                        // Latency and packet loss come from the module flagged for them, which
                        // InitTest makes the first module only.
                        if (tm.ShouldTestLatency)
                            latency = tm.Latency;
                        if (tm.ShouldTestPacketLoss)
                            packetLossPercent = tm.PacketLoss;
                        //  Sum DL Speed
                        downloadSpeed = downloadSpeed.HasValue ? downloadSpeed.Value + tm.DownloadSpeed ?? 0 : tm.DownloadSpeed;
                        // sum UL Speed
                        uploadSpeed = uploadSpeed.HasValue ? uploadSpeed.Value + tm.UploadSpeed ?? 0 : tm.UploadSpeed;
                    }
                }

                status = tp.TestStatus;
            }

            return status;
        }

        /// <summary>
        /// Picks the server whose host has the smallest recorded response time, ignoring hosts
        /// missing from responseTimes; ties keep the earlier server. Example: hosts a at 40 ms and
        /// b at 25 ms give b. The result is null when nothing matches or a cancel is flagged.
        /// </summary>
        private SpeedTestServer GetBestServer(Dictionary<string, TimeSpan> responseTimes, string category, IEnumerable<SpeedTestServer> servers)
        {
            _log.Info("Finding best {0} server", category);
            SpeedTestServer bestServer = null;
            var bestTime = TimeSpan.MaxValue;

            foreach (var server in servers)
            {
                if (_cancelTest)
                    return null;

                TimeSpan time;
                // Keys are host names, not full URLs, matching how the timing methods fill the
                // dictionary, which compares them ignoring case.
                var hostName = Utils.GetHostName(server.URL);
                if (responseTimes.TryGetValue(hostName, out time))
                {
                    if (time < bestTime)
                    {
                        bestTime = time;
                        bestServer = server;
                    }
                }
            }

            if (bestServer != null)
            {
                _log.Info("Choosing server {0} for {1} tests", bestServer.URL, category);
            }
            else
            {
                _log.Info("Could not determine test server for {0} tests. No server responded", category);
            }
            return bestServer;
        }

        /// <summary>
        /// Times an HTTP request to each distinct server host, one thread-pool item per host with a
        /// 500 ms stagger, and returns the hosts that gave a usable answer with their times.
        /// </summary>
        private Dictionary<string, TimeSpan> GetHTTPResponseTimes()
        {
            _log.Info("Getting HTTP response times...");
            var responseTimes = new Dictionary<string, TimeSpan>(StringComparer.OrdinalIgnoreCase);

            var allServers = _testProvider.DownloadServers.Union(_testProvider.UploadServers).Select(o => Utils.GetHostName(o.URL)).Distinct(StringComparer.OrdinalIgnoreCase);
            var waitEvents = new List<WaitHandle>(); //to wait for the results

            foreach (var hostName in allServers)
            {
                var waitHandle = new AutoResetEvent(false);
                waitEvents.Add(waitHandle);

                // The work item writes into the shared dictionary under its lock and then signals
                // its own event.
                ThreadPool.QueueUserWorkItem(o => GetHTTPResponseTime(responseTimes, hostName, waitHandle));

                //A bit of delay so that not all requests are fired at the same time
                Thread.Sleep(500);
            }
            //Wait till everyone has completed
            WaitHandle.WaitAll(waitEvents.ToArray());

            // Count() runs the host query again to get the total for the log.
            _log.Info("{0}/{1} servers responded", responseTimes.Count, allServers.Count());

            return responseTimes;
        }

        /// <summary>
        /// Same pattern as GetHTTPResponseTimes, but with a ping per host and a 100 ms stagger; a
        /// host is recorded only on a successful reply.
        /// </summary>
        private Dictionary<string, TimeSpan> GetResponseTimes()
        {
            _log.Info("Getting response times...");
            var responseTimes = new Dictionary<string, TimeSpan>(StringComparer.OrdinalIgnoreCase);

            var allServers = _testProvider.DownloadServers.Union(_testProvider.UploadServers).Select(o => Utils.GetHostName(o.URL)).Distinct(StringComparer.OrdinalIgnoreCase);
            var waitEvents = new List<WaitHandle>(); //to wait for the results

            foreach (var hostName in allServers)
            {
                var waitHandle = new AutoResetEvent(false);
                waitEvents.Add(waitHandle);

                ThreadPool.QueueUserWorkItem(o => GetResponseTime(responseTimes, hostName, waitHandle));

                //A bit of delay so that not all requests are fired at the same time
                Thread.Sleep(100);
            }
            //Wait till everyone has completed
            WaitHandle.WaitAll(waitEvents.ToArray());

            _log.Info("{0}/{1} servers responded", responseTimes.Count, allServers.Count());

            return responseTimes;
        }

        /// <summary>
        /// Times one HTTP request to the URL built from the host, from the GetResponse call until
        /// the response arrives. It records the time for non-3xx responses and for failures whose
        /// message names 400, 403, 404 or 500. It records nothing for 3xx, other errors or an empty
        /// host name.
        /// </summary>
        private void GetHTTPResponseTime(Dictionary<string, TimeSpan> responseTimes, string hostName, AutoResetEvent waitHandle)
        {
            TimeSpan? rt = null;
            var url = string.Empty;
            try
            {
                if (String.IsNullOrEmpty(hostName))
                {
                    _log.Info("Error: No hostname configured for server. Ignoring");
                }
                else
                {
                    var stopWatch = new Stopwatch();

                    url = Utils.FormatRequest("http://", hostName, null);
                    try
                    {
                        var webRequest = WebRequest.Create(url) as HttpWebRequest;

                        if (webRequest != null)
                        {
                            //Connecting to webserver as per IE settings
                            webRequest.Proxy = ProxySettingsServices.GetWebProxy(url);

                            //Get response
                            stopWatch.Start();
                            //Blocking Call Timout is not supported
                            using (HttpWebResponse resp = (HttpWebResponse)webRequest.GetResponse())
                            {
                                stopWatch.Stop();
                                //No exception Means webserver reachable
                                var httpStatus = resp.StatusCode;
                                _log.Info($"Response recieved from Server {url}: HTTP Status Code : {(int)httpStatus} Description : {resp.StatusCode}");
                                //If server is reachable but won't return any "html content" return back without recording the servers response time(PR802)
                                if ((int)httpStatus >= 300 && (int)httpStatus < 400)
                                {
                                    // This early return signals the event itself, because the Set
                                    // at the end is skipped.
                                    waitHandle.Set();
                                    return;
                                }
                                rt = stopWatch.Elapsed;
                            }
                        }
                    }
                    catch (WebException wex)
                    {
                        _log.Info($"WebException Server={url} Status={wex.Status} Message={wex.Message} ");
                        // These status codes still show the server answered, so the elapsed time
                        // up to the exception counts as its response time.
                        if (wex.Message.Contains("404") || wex.Message.Contains("403") || wex.Message.Contains("400") || wex.Message.Contains("500"))
                        {
                            //stop the clock since it has already waited for too long
                            stopWatch.Stop();
                            rt = stopWatch.Elapsed;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Info($"Server={url}  : Exception {ex.Message}");
                    }
                    finally
                    {
                        // Stops the clock on paths where neither the response nor the status check
                        // did.
                        if (stopWatch.IsRunning)
                            stopWatch.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            if (rt.HasValue)
            {
                // Several pool threads write into the same dictionary at once, so writes are
                // serialized on it.
                lock (responseTimes)
                {
                    responseTimes[hostName] = rt.Value;
                }
            }

            // Signalled after every path through the try blocks except the 3xx return, which
            // signals earlier, so the caller's WaitAll can return.
            waitHandle.Set();
        }
        private void GetResponseTime(Dictionary<string, TimeSpan> responseTimes, string hostName, AutoResetEvent waitHandle)
        {
            TimeSpan? rt = null;
            try
            {
                if (String.IsNullOrEmpty(hostName))
                {
                    _log.Info("Error: No hostname configured for server. Ignoring");
                }
                else
                {
                    var timeout = 5000; //Keep timout to 5s to support big servers spread across geographies

                    var ping = new Ping();
                    // Blocks this pool thread for up to 5 seconds when the host does not reply.
                    var pingReply = ping.Send(hostName, timeout);

                    if (pingReply.Status == IPStatus.Success)
                    {
                        // RoundtripTime is in milliseconds, so a reply of 37 becomes a 37 ms
                        // TimeSpan.
                        rt = TimeSpan.FromMilliseconds(pingReply.RoundtripTime);
                        _log.Info("Response time for server {0} is {1}", hostName, rt);
                    }
                    else
                    {
                        _log.Info("Error: Response from server {0} was: {1}", hostName, pingReply.Status);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            if (rt.HasValue)
            {
                lock (responseTimes)
                {
                    responseTimes[hostName] = rt.Value;
                }
            }

            waitHandle.Set();
        }

        /// <summary>
        /// Worker body: runs the current phase, reports via FinishSignal and waits for StartSignal;
        /// any module error beyond Canceled replaces the shared status and ends the loop.
        /// </summary>
        private static void TestProc(object param)
        {
            // Arguments arrive as the object array built by InitTest: the shared TestParams first,
            // then this thread's module.
            var p = (object[])param;
            var testParams = (TestParams)p[0];
            var testModule = (AbstractTestModule)p[1];
            IAppLog log = new AppLog("'TestProc:", true);
            var currentUser = new CurrentUserUtils();
            try
            {
                // Module work runs as the logged-on user; the finally block undoes this and cleans
                // up the module whether the loop ends normally or by exception.
                currentUser.ImpersonateCurrentLoggedOnUser();
                while (testParams.TestStatus < EnumConnectionQualityTestStatus.Complete)
                {
                    // Statuses without a case, such as Initializing, do no work, so that pass is
                    // only a handshake with the coordinator.
                    switch (testParams.TestStatus)
                    {
                        case EnumConnectionQualityTestStatus.TestingLatency:
                            testModule.TestLatency(testParams.LatencyServer);
                            break;
                        case EnumConnectionQualityTestStatus.TestingPacketLoss:
                            testModule.TestPacketLoss(testParams.LatencyServer);
                            break;
                        case EnumConnectionQualityTestStatus.TestingDownloadSpeed:
                            testModule.TestDownloadSpeed(testParams.DownloadServer);
                            break;
                        case EnumConnectionQualityTestStatus.TestingUploadSpeed:
                            testModule.TestUploadSpeed(testParams.UploadServer);
                            break;
                    }
                    if (testModule.ErrorCode > EnumConnectionQualityTestStatus.Canceled)
                        testParams.TestStatus = testModule.ErrorCode;
                    // Reports this phase as done, then blocks until the coordinator has advanced
                    // the status for all modules.
                    testParams.FinishSignal.Release(1);
                    testParams.StartSignal.WaitOne();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            finally
            {
                currentUser.UndoImpersonateCurrentLoggedOnUser();
                testModule.Cleanup();
            }
        }

        #region Nested Class
        /// <summary>
        /// State of one run, shared by the coordinator, the workers and the public readers;
        /// StartSignal lets workers begin the next phase and FinishSignal counts finished phases.
        /// </summary>
        private class TestParams
        {
            public bool IsManualTest { get; set; }
            public SpeedTestServer LatencyServer { get; set; }
            public SpeedTestServer DownloadServer { get; set; }
            public SpeedTestServer UploadServer { get; set; }
            public EnumConnectionQualityTestStatus TestStatus { get; set; }
            public Semaphore StartSignal { get; set; }
            public Semaphore FinishSignal { get; set; }
            public AbstractTestModule[] TestModules { get; set; }
            public Dictionary<string, TimeSpan> ResponseTimes { get; set; }
        }
        #endregion
    }
}
