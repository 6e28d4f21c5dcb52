/*
 * Measures a connection against a server: ping-based latency and packet loss, a timed download
 * into a temporary file, and a timed upload of a byte buffer, with each transfer's WebRequest
 * built by a subclass. A transfer test blocks its thread while a chain of asynchronous read or
 * write callbacks moves data in 4096-byte steps, then signals an AutoResetEvent at the end or on
 * error. The test thread and the callbacks share the byte counters, stopwatches, current request
 * and cancel flag. CancelTest sets that flag and aborts the request, and a transfer that exceeds
 * its time limit cancels itself the same way.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using sydeTix.Constants;
using sydeTix.Logger;

namespace sydeTix.NetworkConnectionsProfiler
{
    public abstract class AbstractTestModule
    {
        protected const string TEMPFILENAME = "speed.test";
        private const int BufferSize = 4096;
        /// <summary>
        /// Shared by all instances, so the constructor locks on it, because Random is not
        /// thread-safe.
        /// </summary>
        private static readonly Random _random = new Random();
        protected readonly AppLog _log;
        protected readonly TestFile _testFile;
        protected readonly string _filename;
        protected readonly TimeSpan _maxDownloadTime;
        protected readonly TimeSpan _maxUploadTime;
        protected readonly IPAddress _bindIP;
        protected readonly string _localFile;
        private readonly Stopwatch _downloadStopwatch = new Stopwatch();
        private readonly Stopwatch _uploadStopwatch = new Stopwatch();
        /// <summary>
        /// Null until a callback of the current test adds to it; a null count makes the matching
        /// speed null instead of zero.
        /// </summary>
        private long? _downloadedBytes;
        private long? _uploadedBytes;
        /// <summary>
        /// At most one transfer per instance: each transfer test asserts this is null before
        /// creating a request and clears it in its finally block.
        /// </summary>
        private WebRequest _request;
        /// <summary>
        /// Set by CancelTest from any thread and polled between steps and by the callbacks; the
        /// timeout paths reset it once the callback chain has finished.
        /// </summary>
        private bool _cancel;

        protected AbstractTestModule(AppLog log, TestFile testFile, IPAddress bindIP)
        {
            this._log = log;
            _testFile = testFile;
            _filename = testFile.FileName;
            _maxDownloadTime = testFile.MaxDownloadTime;
            _maxUploadTime = testFile.MaxUploadTime;
            _bindIP = bindIP;

            // All instances share one folder under the machine-wide application data directory,
            // created on first use.
            var temp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NGC\\TempSpeedTest\\");
            if (!Directory.Exists(temp))
            {
                Directory.CreateDirectory(temp);
            }
            string tempFileName;
            lock (_random)
            {
                //several connections may run a speed test at the same time,
                //so every attempt uses its own random and unique file name
                tempFileName = string.Format("{0}_{1}_{2}_{3}", TEMPFILENAME, Thread.CurrentThread.ManagedThreadId, DateTime.Now.Ticks, _random.NextDouble());
                _localFile = Path.Combine(temp, tempFileName);
            }
        }

        /// <summary>
        /// Both default to false, so the ping tests are skipped unless the caller enables them.
        /// </summary>
        public bool ShouldTestLatency { get; set; }
        public bool ShouldTestPacketLoss { get; set; }
        public long? Latency { get; private set; }
        public double? PacketLoss { get; private set; }
        public long? DownloadSpeed { get { return ComputeSpeed(_downloadedBytes, _downloadStopwatch); } }
        public long? UploadSpeed { get { return ComputeSpeed(_uploadedBytes, _uploadStopwatch); } }
        /// <summary>
        /// Set to ErrorUnknown by any test that fails or records no result; no method in this class
        /// sets it to another value.
        /// </summary>
        public EnumConnectionQualityTestStatus ErrorCode { get; private set; }

        /// <summary>
        /// Returning null from either factory makes the test throw a WebException, which it logs
        /// and records as ErrorUnknown.
        /// </summary>
        protected abstract WebRequest CreateDownloadRequest(SpeedTestServer server);
        protected abstract WebRequest CreateUploadRequest(SpeedTestServer server, out byte[] fulldata);


        public static object CreateSynchronizationData()
        {
            return new object();
        }
        /// <summary>
        /// Sends ten pings with a 5000 ms timeout each and stores the fraction that failed, updated
        /// after every ping: 2 failures in 10 gives 0.2. An exception, for example from a host that
        /// cannot be resolved, is logged and recorded as ErrorUnknown.
        /// </summary>
        public void TestPacketLoss(SpeedTestServer server)
        {
            _log.Info("Entrered Testing PacketLoss.");
            if (!ShouldTestPacketLoss)
            {
                _log.Info("Skipping packet loss test, only one thread should run it...");
            }
            else if (server == null)
            {
                _log.Info("No packet loss URL");
            }
            else if (!_cancel)
            {
                try
                {
                    double totalLoss = 0.0;
                    double totalLossPackets = 0.0;

                    _log.Info("trying to get HostName");
                    string host = Utils.GetHostName(server.URL);

                    _log.Info("Starting packetloss test... {0}", host);

                    for (int j = 0; j < 10; j++)
                    {
                        if (_cancel)
                        {
                            break;
                        }

                        using (var ping = new Ping())
                        {
                            var pingReply = ping.Send(host, 5000);
                            totalLossPackets++;

                            if (pingReply.Status != IPStatus.Success)
                            {
                                totalLoss++;
                                _log.Error("Packetloss test failed with error code '{0}'", pingReply.Status);
                            }

                            PacketLoss = totalLoss / totalLossPackets;
                        }
                    }
                    // The count can only be zero if a cancel came before the first ping.
                    if (totalLossPackets == 0)
                    {
                        ErrorCode = EnumConnectionQualityTestStatus.ErrorUnknown;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    ErrorCode = EnumConnectionQualityTestStatus.ErrorUnknown;
                }

                _log.Info("Packet Loss: {0} percent", PacketLoss ?? 0);
            }
            _log.Info("Exiting Test PacketLoss, cancel value:{0}", _cancel);
        }
        /// <summary>
        /// Sends up to four pings one second apart and keeps the mean round trip of the successful
        /// ones, rounded up: replies of 20 and 31 ms give 51 / 2 = 25.5, stored as 26. Failed pings
        /// are logged and left out.
        /// </summary>
        public void TestLatency(SpeedTestServer server)
        {
            _log.Info("Entrered Testing Latency.");
            if (!ShouldTestLatency)
            {
                _log.Info("Skipping latency test, only one thread should run it...");
            }
            else if (server == null)
            {
                _log.Info("No ping URL");
            }
            else if (!_cancel)
            {
                try
                {
                    double totalLatency = 0.0;
                    double totalPings = 0.0;

                    _log.Info("trying to get HostName");
                    string host = Utils.GetHostName(server.URL);

                    _log.Info("Starting latency test... {0}", host);

                    for (int j = 0; j < 4; j++)
                    {
                        if (_cancel)
                        {
                            break;
                        }

                        if (j > 0)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(1));
                        }

                        using (var ping = new Ping())
                        {
                            var pingReply = ping.Send(host, 5000);
                            if (pingReply.Status != IPStatus.Success)
                            {
                                _log.Error("Latency test failed with error code '{0}'", pingReply.Status);
                                continue;
                            }

                            totalLatency += pingReply.RoundtripTime;
                            totalPings++;

                            // Recomputed after each success, so a cancel part way through keeps
                            // the average of the pings done so far.
                            Latency = (long)Math.Ceiling(totalLatency / totalPings);
                        }
                    }
                    // No successful ping, including a cancel before the first, counts as a
                    // failure.
                    if (totalPings == 0)
                    {
                        ErrorCode = EnumConnectionQualityTestStatus.ErrorUnknown;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    ErrorCode = EnumConnectionQualityTestStatus.ErrorUnknown;
                }

                _log.Info("Latency: {0} ms", Latency ?? 0);
            }
            _log.Info("Exiting Test Latency, cancel value:{0}", _cancel);
        }
        /// <summary>
        /// Blocks until the read chain reaches the end of the stream, fails, or runs past
        /// _maxDownloadTime. The count is cleared first, so a skipped test reports a null speed
        /// instead of an earlier test's result.
        /// </summary>
        public void TestDownloadSpeed(SpeedTestServer server)
        {
            _downloadedBytes = null;

            if (server == null)
            {
                _log.Info("No download URL");
                return;
            }

            if (_cancel)
            {
                return;
            }

            try
            {
                _log.Info("Starting download test... {0}", _localFile);

                Stream remoteStream = null;
                Stream localStream = null;
                WebResponse response = null;
                try
                {
                    // Removes an earlier run's file so its data cannot remain if this run fails
                    // before creating a new one.
                    if (File.Exists(_localFile))
                    {
                        File.Delete(_localFile);
                    }

                    Logic.Assert(_request == null, "_request is not null");

                    _request = CreateDownloadRequest(server);
                    if(_request == null)
                    {
                        throw new WebException("Bad request " + server.URL);
                    }

                    if (!_cancel)
                    {
                        response = _request.GetResponse();
                        if (response != null && !_cancel)
                        {
                            // Timing starts after the response arrives, so the wait for the
                            // server's reply is not counted in the speed.
                            _downloadStopwatch.Reset();
                            _downloadStopwatch.Start();
                            remoteStream = response.GetResponseStream();

                            if (!_cancel)
                            {
                                localStream = File.Create(_localFile);
                                var downloadDataParam = new DownloadDataParam
                                    {
                                        Buffer = new byte[BufferSize],
                                        CompletedEvent = new AutoResetEvent(false),
                                        RemoteStream = remoteStream,
                                        LocalStream = localStream,
                                    };

                                remoteStream.BeginRead(downloadDataParam.Buffer, 0, downloadDataParam.Buffer.Length, ProcessDownloadData, downloadDataParam);

                                // On timeout, CancelTest makes the chain stop at its next
                                // callback, and the second, unbounded wait returns once that
                                // callback sets the event. The flag is then cleared for later
                                // tests, and remoteStream is dropped so the finally block does not
                                // close it.
                                if (!downloadDataParam.CompletedEvent.WaitOne(_maxDownloadTime))
                                {
                                    CancelTest();
                                    downloadDataParam.CompletedEvent.WaitOne();
                                    _cancel = false;
                                    remoteStream = null;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorCode = EnumConnectionQualityTestStatus.ErrorUnknown;
                    _log.Error(ex);
                }
                finally
                {
                    // Runs on every path: stops timing if no callback did, clears _request so the
                    // next transfer's assert holds, and closes whatever was opened.
                    _downloadStopwatch.Stop();
                    _request = null;
                    
                    if (response != null)
                    {
                        response.Close();
                    }

                    if (remoteStream != null)
                    {
                        remoteStream.Close();
                    }

                    if (localStream != null)
                    {
                        localStream.Close();
                    }
                }

                _log.Info("Download Stats: Duration [{0}] seconds ; File Size [{1}] Bytes ; Speed [{2}]", _downloadStopwatch.Elapsed.TotalSeconds, _downloadedBytes ?? 0, DownloadSpeed);
            }
            catch (Exception ex)
            {
                ErrorCode = EnumConnectionQualityTestStatus.ErrorUnknown;
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Runs as each read completes and adds its bytes to the count. While data keeps coming and
        /// no cancel is set, it starts the next read into a fresh buffer before writing the filled
        /// one to the file, so the pending read cannot overwrite data still being written. A
        /// zero-byte read, a cancel or an exception stops the stopwatch and releases the waiting
        /// test thread.
        /// </summary>
        private void ProcessDownloadData(IAsyncResult ar)
        {
            var param = (DownloadDataParam)ar.AsyncState;

            try
            {
                int n = param.RemoteStream.EndRead(ar);
                _downloadedBytes = (_downloadedBytes ?? 0) + n;
                if (n > 0 && !_cancel)
                {
                    var buffer = param.Buffer;
                    _log.Verbose("ProcessDownloadData bytesRead={0}  buffer.Length={1}", n, buffer.Length);

                    param.Buffer = new byte[BufferSize];
                    param.RemoteStream.BeginRead(param.Buffer, 0, param.Buffer.Length, ProcessDownloadData, param);
                    if (n > buffer.Length)
                    {
                        n = buffer.Length;
                    }
                    param.LocalStream.Write(buffer, 0, n);
                }
                else if (ar.IsCompleted || _cancel)
                {
                    _downloadStopwatch.Stop();
                    param.CompletedEvent.Set();
                }
            }
            catch (Exception ex)
            {
                _downloadStopwatch.Stop();
                param.CompletedEvent.Set();
                _log.Error(ex);
            }
        }
        /// <summary>
        /// Writes the subclass's payload through the request stream until the chain finishes, fails
        /// or exceeds _maxUploadTime. The response is then read and discarded, with its errors
        /// ignored, so only the write phase can set ErrorCode.
        /// </summary>
        public void TestUploadSpeed(SpeedTestServer server)
        {
            _uploadedBytes = null;

            if (server == null)
            {
                _log.Info("No upload URL");
                return;
            }

            if (_cancel)
            {
                return;
            }
            Stream remoteStream = null;

            try
            {
                _log.Info("Starting upload test...");

                Logic.Assert(_request == null, "_request is not null");

                byte[] fulldata;
                _request = CreateUploadRequest(server, out fulldata);
                if(_request == null)
                {
                    throw new WebException("Bad request " + server.URL);
                }
                if (_cancel)
                {
                    return;
                }
                // Timing starts before GetRequestStream, so the time that call takes is part of
                // the upload time.
                _uploadStopwatch.Reset();
                _uploadStopwatch.Start();
                remoteStream = _request.GetRequestStream();
                var uploadDataParam = new UploadDataParam
                    {
                        Buffer = fulldata,
                        CompletedEvent = new AutoResetEvent(false),
                        RemoteStream = remoteStream,
                    };

                remoteStream.BeginWrite(uploadDataParam.Buffer, uploadDataParam.Offset, Math.Min(BufferSize, fulldata.Length - uploadDataParam.Offset), ProcessUploadData, uploadDataParam);

                // Same timeout handling as the download: cancel, wait for the chain to signal,
                // clear the flag and drop the stream reference.
                if (!uploadDataParam.CompletedEvent.WaitOne(_maxUploadTime))
                {
                    CancelTest();
                    uploadDataParam.CompletedEvent.WaitOne();
                    _cancel = false;
                    remoteStream = null;
                }

                try
                {
                    var response = _request.GetResponse();
                    response.Close();
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                ErrorCode = EnumConnectionQualityTestStatus.ErrorUnknown;
                _log.Error(ex);
            }
            finally
            {
                _uploadStopwatch.Stop();
                _request = null;
                _log.Info("Upload Stats: Duration [{0}] seconds ; File Size [{1}] Bytes ; Speed [{2}]", _uploadStopwatch.Elapsed.TotalSeconds, _uploadedBytes ?? 0, UploadSpeed);
                // The stream stays open when the flag is still set, which is the case after an
                // outside CancelTest call rather than a timeout.
                if (remoteStream != null && !_cancel)
                {
                    remoteStream.Close();
                }
            }
        }

        /// <summary>
        /// Runs as each write completes. The slice length is recomputed from the offset before the
        /// offset advances, so it matches the count passed to BeginWrite. With a 10,000-byte
        /// payload the writes are 4096, 4096 and 1808 bytes; the offset then reaches 10,000, which
        /// ends the chain and signals the test. A cancel or an exception also ends it.
        /// </summary>
        private void ProcessUploadData(IAsyncResult ar)
        {
            var param = (UploadDataParam)ar.AsyncState;
            try
            {
                int n = Math.Min(BufferSize, param.Buffer.Length - param.Offset);
                
                param.RemoteStream.EndWrite(ar);
                param.RemoteStream.Flush();
                param.Offset += n;
                _uploadedBytes = (_uploadedBytes ?? 0) + n;

                if (param.Offset < param.Buffer.Length && !_cancel)
                {
                    param.RemoteStream.BeginWrite(param.Buffer, param.Offset, Math.Min(BufferSize, param.Buffer.Length - param.Offset), ProcessUploadData, param);
                }
                else
                {
                    _uploadStopwatch.Stop();
                    param.CompletedEvent.Set();
                }
            }
            catch (Exception ex)
            {
                _uploadStopwatch.Stop();
                param.CompletedEvent.Set();
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Deletes the temporary download file and ignores any failure.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                if (File.Exists(_localFile))
                {
                    File.Delete(_localFile);
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// The request is copied to a local first because the test thread may clear _request at any
        /// moment. The flag is set before Abort, so callbacks woken by the abort see it. Errors
        /// from Abort are swallowed.
        /// </summary>
        public void CancelTest()
        {
            try
            {
                var req = _request;
                _cancel = true;
                if (req != null)
                {
                    req.Abort();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fits ServicePoint.BindIPEndPointDelegate; when a request uses it, connections leave from
        /// _bindIP, and port 0 lets the operating system choose the local port on every retry.
        /// </summary>
        protected IPEndPoint BindIPEndPointCallback(ServicePoint servicePoint, IPEndPoint remoteEndPoint, int retryCount)
        {
            return new IPEndPoint(_bindIP, 0);
        }

        /// <summary>
        /// Returns whole bytes per second, or null when nothing was counted: 3,000 bytes over 1.5 s
        /// gives 2,000.
        /// </summary>
        private long? ComputeSpeed(long? bytes, Stopwatch stopwatch)
        {
            long? speed = null;

            if (bytes.HasValue)
            {
                speed = (long)(bytes.Value / stopwatch.Elapsed.TotalSeconds);
            }

            return speed;
        }

        private class DownloadDataParam
        {
            public byte[] Buffer { get; set; }
            public AutoResetEvent CompletedEvent { get; set; }
            public Stream RemoteStream { get; set; }
            public Stream LocalStream { get; set; }
        }

        /// <summary>
        /// Offset is the next unsent byte of Buffer and advances by each completed slice.
        /// </summary>
        private class UploadDataParam
        {
            public byte[] Buffer { get; set; }
            public AutoResetEvent CompletedEvent { get; set; }
            public Stream RemoteStream { get; set; }
            public int Offset { get; set; }
        }
    }
}
