using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Ethernet;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.MobilityService.Events;
using sydeTix.NetworkConnectionsProfiler;
using sydeTix.NetworkStructs;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// Connection quality tests of the connections profiler against a speed-test server that the
    /// test serves on this machine (the profile's ConnectionsProfiler.xml points at it), graded by
    /// the profile's quality table.
    /// </summary>
    [Collection("ActiveProfile")]
    public class ConnectionQualityTests : IDisposable
    {
        private const string ProfileId = "ConnectionQualityTest";
        private const int FileSize = 256 * 1024;
        private readonly string _profile = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cq-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string _oldActive = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active");
        private readonly HttpListener _server = new HttpListener();
        private readonly List<string> _requests = new List<string>();
        private readonly List<IMobilityEngineEvent> _events = new List<IMobilityEngineEvent>();

        private const string QualityXml =
            "<Quality><Range><Value Type=\"EXCELLENT\" MinScore=\"80\" /><Value Type=\"FAIR\" MinScore=\"40\" /><Value Type=\"POOR\" MinScore=\"0\" /></Range>" +
            "<Applications><Application Type=\"Email\" MinDownloadKilobitsPerSecond=\"64\" /><Application Type=\"Video\" MinDownloadKilobitsPerSecond=\"9999999999\" /></Applications>" +
            "<Params><Param Type=\"Download\" Weight=\"2\"><Grades><Grade MinThreshold=\"0\" Unit=\"Bytes\" Score=\"10\" /><Grade MinThreshold=\"8\" Unit=\"Kilobits\" Score=\"100\" /></Grades></Param>" +
            "<Param Type=\"Upload\" Weight=\"1\"><Grades><Grade MinThreshold=\"1\" Unit=\"Bytes\" Score=\"70\" /></Grades></Param></Params></Quality>";

        public ConnectionQualityTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _server.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            string server = string.Format("127.0.0.1:{0}/speedtest", port);
            File.WriteAllText(Path.Combine(_profile, "ConnectionsProfiler.xml"),
                "<ConnectionsProfiler><MonitorQuality Enabled=\"yes\" EnableManualTest=\"yes\" /><ProfilerProperties>" + QualityXml +
                "<SpeedTestConfig><Frequency Interval=\"01:00:00\" /><Providers><HTTP>" +
                "<DownloadServers><Server URL=\"" + server + "\" /></DownloadServers>" +
                "<UploadServers><Server URL=\"" + server + "/upload\" /></UploadServers>" +
                "<AutoTest>auto.bin</AutoTest><ManualTest>manual.bin</ManualTest></HTTP></Providers></SpeedTestConfig>" +
                "</ProfilerProperties></ConnectionsProfiler>");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId)))
            {
                key.SetValue("Path", _profile);
            }
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);
            MobilityEngineEventDispatcher.RegisterEvent(typeof(ConnQualityEvent), new AdapterTests.InlineContext(), new Action<IMobilityEngineEvent>(OnEvent));
            MobilityEngineEventDispatcher.RegisterEvent(typeof(ConnQualityTestResult), new AdapterTests.InlineContext(), new Action<IMobilityEngineEvent>(OnEvent));
        }

        public void Dispose()
        {
            ConnectionsProfilerManager.Instance.UnInitialize();
            MobilityEngineEventDispatcher.UnregisterEvent(new Action<IMobilityEngineEvent>(OnEvent));
            _server.Close();
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", _oldActive ?? string.Empty);
            Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId), false);
            Directory.Delete(_profile, true);
        }

        /// The speed-test server: the test files for download, anything posted for upload
        private void Serve()
        {
            try
            {
                while (_server.IsListening)
                {
                    HttpListenerContext context = _server.GetContext();
                    lock (_requests)
                    {
                        _requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                    }
                    if (context.Request.HttpMethod == "POST")
                    {
                        context.Request.InputStream.CopyTo(Stream.Null);
                    }
                    else if (context.Request.Url.AbsolutePath.EndsWith(".bin"))
                    {
                        context.Response.OutputStream.Write(new byte[FileSize], 0, FileSize);
                    }
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // the listener was closed
            }
        }

        private void OnEvent(IMobilityEngineEvent evt)
        {
            lock (_events)
            {
                _events.Add(evt);
            }
        }

        private T Last<T>() where T : class
        {
            lock (_events)
            {
                return _events.FindLast(e => e is T) as T;
            }
        }

        [Fact]
        public void AManualTestMeasuresDownloadAndUploadAndGradesTheConnection()
        {
            Assert.True(ConnectionsProfilerManager.Instance.Initialize());
            Assert.True(ConnectionsProfilerManager.Instance.IsManualConnectionQualityTestEnabled());
            ConnectionsProfilerManager.Instance.AsyncTestConnectionQuality();

            Assert.True(AdapterTests.WaitFor(() => Last<ConnQualityTestResult>() != null && Last<ConnQualityTestResult>().TestStatus >= EnumConnectionQualityTestStatus.Complete, 30000));
            ConnQualityTestResult result = Last<ConnQualityTestResult>();
            Assert.Equal(EnumConnectionQualityTestStatus.Complete, result.TestStatus);
            // Two downloads of the manual file run side by side, and both upload what they got
            Assert.Equal(2, _requests.FindAll(r => r == "GET /speedtest/manual.bin").Count);
            Assert.Equal(2, _requests.FindAll(r => r == "POST /speedtest/upload").Count);
            Assert.True(result.DownloadDataRate > 0 && result.UploadDataRate > 0);
            // The port keeps ping from reaching the server, so latency is not measured
            Assert.Null(result.Latency);
            // (2 x 100 + 1 x 70) / 3 = 90
            Assert.Equal(EnumConnectionQuality.EXCELLENT, result.ConnectionQuality);
            Assert.True(result.Email);
            Assert.False(result.Video);
            Assert.EndsWith("/speedtest/upload", result.UploadServerURL);
        }

        [Fact]
        public void AConnectedWiFiAdapterIsMonitoredAndRetestedUntilItDisconnects()
        {
            Assert.True(ConnectionsProfilerManager.Instance.Initialize());
            var device = new LANDeviceInfo { Id = new AdapterId(Guid.NewGuid()), FriendlyName = "Test WiFi", Description = "Test WiFi", Media = EnumMediaType.WiFi };
            var network = new OpenMobileNetwork(new WiFiNetwork { NetworkName = "Cafe", DeviceID = device.Id });
            MobilityEngineEventDispatcher.DispatchEvent(new ConnectedEvent(network, new ENetAdapter(device), true, ConnectionState.Connected, true, null, null, null));
            Assert.True(AdapterTests.WaitFor(() => ConnectedAdaptersCache.Instance.GetValue(device.Id) != null));
            ConnectedAdapterProperties monitored = ConnectedAdaptersCache.Instance.GetValue(device.Id);
            Assert.Equal(MONITORROLE.MASTER, monitored.CurrentRole);
            Assert.True(monitored.MonitorQuality);

            // The poll interval is an hour; a retest request runs the automatic test at once
            monitored.ReTest.Set();
            Assert.True(AdapterTests.WaitFor(() => Last<ConnQualityEvent>() != null && Last<ConnQualityEvent>().TestStatus >= EnumConnectionQualityTestStatus.Complete, 30000));
            ConnQualityEvent result = Last<ConnQualityEvent>();
            Assert.Equal(EnumConnectionQualityTestStatus.Complete, result.TestStatus);
            Assert.Equal(network.GetUniqueNetworkId().Key, result.NetworkId.Key);
            Assert.Equal(EnumConnectionQuality.EXCELLENT, result.ConnectionQuality);
            Assert.Single(_requests.FindAll(r => r == "GET /speedtest/auto.bin"));

            MobilityEngineEventDispatcher.DispatchEvent(new DisconnectedEvent(network.GetUniqueNetworkId(), ConnectionState.Disconnected, EnumDisconnectReason.USER_DISCONNECTED, true));
            Assert.True(AdapterTests.WaitFor(() => ConnectedAdaptersCache.Instance.Count() == 0));
        }

        private static QualityParamValue Grade(double threshold, SpeedUnit unit, int score)
        {
            return new QualityParamValue { MinThresholdInternal = threshold, Unit = unit, Score = score };
        }

        [Fact]
        public void AMeasurementTakesTheHighestGradeItReachesInTheGradesUnit()
        {
            var download = new QualityParam
            {
                ParamType = SpeedTestParamType.Download, Weight = 0.5,
                Grades = new List<QualityParamValue> { Grade(1, SpeedUnit.MegabitsPerSecond, 40), Grade(2, SpeedUnit.MegabitsPerSecond, 90) }
            };
            var latency = new QualityParam
            {
                ParamType = SpeedTestParamType.Latency, Weight = 1,
                Grades = new List<QualityParamValue> { Grade(0.1, SpeedUnit.Seconds, 30) }
            };
            var quality = new Quality { Params = new List<QualityParam> { download, latency } };

            Assert.Equal(90, quality.GetQuality(SpeedTestParamType.Download, 2 * 131072).Score);
            Assert.Equal(40, quality.GetQuality(SpeedTestParamType.Download, 2 * 131072 - 1).Score);
            Assert.Equal(20, quality.GetQuality(SpeedTestParamType.Download, 131072).WeightedScore);
            Assert.Equal(0, quality.GetQuality(SpeedTestParamType.Download, 131071).Score);
            Assert.Equal(30, quality.GetQuality(SpeedTestParamType.Latency, 100).Score);
            Assert.Equal(0, quality.GetQuality(SpeedTestParamType.Upload, 1e9).Weight);
            Assert.Equal(0, quality.GetQuality(SpeedTestParamType.Download, null).Weight);
        }
    }
}
