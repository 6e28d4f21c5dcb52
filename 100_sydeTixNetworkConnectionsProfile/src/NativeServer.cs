/*
 * Runs a connection-quality test in lockstep rounds across several worker threads. InitTest builds
 * one test module per worker, starts each worker on TestProc and returns an opaque TestParams
 * handle. The caller then passes that handle to PerformTest, which blocks while the shared
 * TestStatus is stepped through its phases, and afterwards to GetConnectionQuality for the totals,
 * or to CancelTest to stop early. In each round every worker runs the step for the current status
 * and releases FinishSignal; PerformTest waits for all of them, advances the status and releases
 * StartSignal. FTPServer and HTTPServer supply the worker count and the module type.
 */
using System.Xml.Serialization;
using System.Net;
using sydeTix.Constants;
using System.Threading;
using ManagedThread = sydeTix.Logger.ManagedThread;
using sydeTix.galroLor;
namespace sydeTix.NetworkConnectionsProfiler
{
    public abstract class NativeServer : AbstractServer, IServer
    {
        /// <summary>
        /// State for one run. Every worker and every public method gets the same instance, which
        /// also serves as the lock for status changes in PerformTest, CancelTest and a failing
        /// worker.
        /// </summary>
        private class TestParams
        {
            public EnumConnectionQualityTestStatus TestStatus { get; set; }
            public Semaphore StartSignal { get; set; }
            public Semaphore FinishSignal { get; set; }
            public AbstractTestModule[] TestModules { get; set; }
        }

        [XmlElement("Files")]
        public FileList Files { get; set; }

        [XmlElement("Credentials")]
        public ServerCreds Credentials { get; set; }

        /// <summary>
        /// Static, so every NativeServer instance of every subclass shares it.
        /// </summary>
        private static readonly object _lock = new object();
        
        public object InitTest(IPAddress connectedIP, bool isManualTest)
        {
            TestParams testData = null;
            // If the Files element or the section for this mode is absent, InitTest returns null.
            // The other public methods then find no TestParams and do nothing, and
            // GetConnectionQuality reports TEST_FAILED with zero values.
            TestFiles files = GetTestFileName(isManualTest);
            if (files != null)
            {
                string downloadURL, uploadURL;
                GetURLs(out downloadURL, out uploadURL);
                int testCount = GetTestCount(isManualTest);
                // Both semaphores start at zero. Their capacity of twice the worker count leaves
                // room for a normal round's releases plus the extra ones CancelTest adds.
                testData = new TestParams()
                {
                    StartSignal = new Semaphore(0, testCount * 2),
                    FinishSignal = new Semaphore(0, testCount * 2),
                    TestModules = new AbstractTestModule[testCount],
                    TestStatus = EnumConnectionQualityTestStatus.TEST_INITIALIZED
                };
                for (int x = 0; x < testCount; x++)
                {
                    // Each worker gets its own module, built from the same host, URLs, files and
                    // credentials.
                    var module = CreateModule(Hostname, downloadURL, uploadURL, files, Credentials, connectedIP);

                    object[] parms = new object[] { testData, module };
                    // Only the first module measures latency, and GetConnectionQuality reads
                    // latency from that module alone.
                    module.ShouldTestLatency = (x == 0);
                    Thread t = ManagedThread.CreateThread(string.Format("CQ Test {0}", x + 1), TestProc);
                    // Background threads don't keep the process alive if a worker is left waiting
                    // on StartSignal.
                    t.IsBackground = true;
                    // The worker reads its module from parms, so it can start before the module is
                    // stored in TestModules.
                    t.Start(parms);
                    testData.TestModules[x] = module;
                }
            }
            return testData;
        }
        
        public void PerformTest(object testData)
        {
            TestParams tData = testData as TestParams;
            if (tData != null)
            {
                lock (_lock) //note: not instance lock, prevent multiple alive profile instances!!
                {
                    int test_count = tData.TestModules.Length;
                    // Each pass is one round. It waits until every worker has reported, moves the
                    // status to the next enum value (never past TEST_STATUS_FINISHED), then wakes
                    // every worker. The first round is the workers' pass at TEST_INITIALIZED,
                    // which matches no case in TestProc. Once the status reaches
                    // TEST_STATUS_FINISHED, the last release lets the workers see it and leave
                    // their loops.
                    do
                    {
                        for (int x = 0; x < test_count; x++)
                        {
                            tData.FinishSignal.WaitOne();
                        }
                        lock (tData)
                        {
                            if (tData.TestStatus < EnumConnectionQualityTestStatus.TEST_STATUS_FINISHED)
                            {
                                tData.TestStatus++;
                            }
                        }
                        tData.StartSignal.Release(test_count);
                    } while (tData.TestStatus < EnumConnectionQualityTestStatus.TEST_STATUS_FINISHED);
                }
            }
        }

        public EnumConnectionQualityTestStatus GetConnectionQuality(object testData, out long latency, out long downloadSpeed, out long uploadSpeed)
        {
            TestParams tData = testData as TestParams;
            var status = EnumConnectionQualityTestStatus.TEST_FAILED;
            latency = 0;
            downloadSpeed = 0;
            uploadSpeed = 0;

            if (tData != null)
            {
                // Speeds are summed across modules, so two HTTP modules reporting 3000 and 2500
                // give 5500; a module with no value adds 0.
                foreach (AbstractTestModule module in tData.TestModules)
                {
                    if (module.ShouldTestLatency)
                    {
                        latency = module.Latency ?? 0;
                    }
                    downloadSpeed += module.DownloadSpeed ?? 0;
                    uploadSpeed += module.UploadSpeed ?? 0;
                }
                // The status is returned as it stands, so reading before PerformTest returns gives
                // partial totals with an intermediate status.
                status = tData.TestStatus;
            }
            return status;
        }

        public void CancelTest(object testData)
        {
            TestParams tData = testData as TestParams;
            if (tData != null)
            {
                lock (tData)
                {
                    tData.TestStatus = EnumConnectionQualityTestStatus.TEST_FAILED_CANCELED;
                }
                foreach (AbstractTestModule module in tData.TestModules)
                {
                    module.CancelTest();
                }
                // One FinishSignal release per worker lets a PerformTest blocked in its wait loop
                // finish the round. The StartSignal releases wake workers that are parked between
                // rounds.
                tData.StartSignal.Release(tData.TestModules.Length);
                tData.FinishSignal.Release(tData.TestModules.Length);
            }
        }

        private static void TestProc(object param)
        {
            object[] parms = (object[])param;
            TestParams tData = (TestParams)parms[0];
            AbstractTestModule module = (AbstractTestModule)parms[1];
            var user_utils = new CurrentUserUtils();
            try
            {
                user_utils.ImpersonateCurrentLoggedOnUser();
                // Each iteration is one round: run the step for the current status, report on
                // FinishSignal, then park on StartSignal until PerformTest advances the status.
                // Any status other than the three phases just reports back.
                while (tData.TestStatus < EnumConnectionQualityTestStatus.TEST_STATUS_FINISHED)
                {
                    switch (tData.TestStatus)
                    {
                        case EnumConnectionQualityTestStatus.TEST_LATENCY:
                            module.TestLatency();
                            break;
                        case EnumConnectionQualityTestStatus.TEST_DOWNLOAD_SPEED:
                            module.TestDownloadSpeed();
                            break;
                        case EnumConnectionQualityTestStatus.TEST_UPLOAD_SPEED:
                            module.TestUploadSpeed();
                            break;
                    }
                    // An error code ranking above TEST_FAILED_CANCELED in enum order replaces the
                    // shared status, which PerformTest then compares against TEST_STATUS_FINISHED.
                    if (module.ErrorCode > EnumConnectionQualityTestStatus.TEST_FAILED_CANCELED)
                    {
                        tData.TestStatus = module.ErrorCode;
                    }
                    tData.FinishSignal.Release();
                    tData.StartSignal.WaitOne();
                }
            }
            catch
            {
                // A failed worker still reports, so that PerformTest ends the run instead of waiting.
                lock (tData)
                {
                    // Only a status below TEST_STATUS_FINISHED is overwritten, so a value already
                    // at or beyond it is kept.
                    if (tData.TestStatus < EnumConnectionQualityTestStatus.TEST_STATUS_FINISHED)
                    {
                        tData.TestStatus = EnumConnectionQualityTestStatus.TEST_FAILED;
                    }
                }
                tData.FinishSignal.Release();
            }
            finally
            {
                // Runs whether the loop ended normally or through an exception: it reverts the
                // impersonation and calls the module's Cleanup.
                user_utils.UndoImpersonateCurrentLoggedOnUser();
                module.Cleanup();
            }
        }

        private TestFiles GetTestFileName(bool isManualTest)
        {
            TestFiles retVal = null;
            if (Files != null)
            {
                if (isManualTest)
                {
                    if (Files.ManualTestFiles != null)
                    {
                        retVal = Files.ManualTestFiles;
                    }
                }
                else
                {
                    if (Files.AutoTestFiles != null)
                    {
                        retVal = Files.AutoTestFiles;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sets the number of workers and modules in a run, which also sizes the semaphores.
        /// </summary>
        protected abstract int GetTestCount(bool isManualTest);

        /// <summary>
        /// pingPath receives Hostname, which AbstractServer infers from the download URL when no
        /// hostname was set.
        /// </summary>
        protected abstract AbstractTestModule CreateModule(string pingPath, string downloadURL, string uploadURL, TestFiles files, ServerCreds creds, IPAddress connectedIP);
        

    }

    public class FTPServer : NativeServer
    {
        protected override int GetTestCount(bool isManualTest)
        {
            // FTP runs always use a single worker.
            return 1;
        }

        protected override AbstractTestModule CreateModule(string pingPath, string downloadURL, string uploadURL, TestFiles files, ServerCreds creds, IPAddress connectedIP)
        {
            return new FTPModule(pingPath, downloadURL, uploadURL, files, Credentials, connectedIP);
        }
    }

    public class HTTPServer : NativeServer
    {
        protected override int GetTestCount(bool isManualTest)
        {
            // Manual HTTP runs use two workers, and their download and upload speeds are summed;
            // automatic runs use one.
            return isManualTest ? 2 : 1;
        }

        protected override AbstractTestModule CreateModule(string pingPath, string downloadURL, string uploadURL, TestFiles files, ServerCreds creds, IPAddress connectedIP)
        {
            return new HTTPModule(pingPath, downloadURL, uploadURL, files, creds, connectedIP);
        }
    }
}
