using System;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.Ethernet;
using sydeTix.galroLor;
using sydeTix.SQM.DataCollector;
using sydeTix.SQM.SQMRecord;
using sydeTix.SQM.SQMRecorder;
using sydeTix.SensitiveDataStore;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The SQM data collector with the shipped class map, the data filter of the active profile
    /// (SQMFilters.xml) and the records, as the engine's SQM initializer starts them.
    /// </summary>
    [Collection("ActiveProfile")]
    public class SQMTests : IDisposable
    {
        private const string FiltersXml =
            "<SQMFilters><Records>" +
            "<Record type=\"usage\" collect=\"no\" />" +
            "<Record type=\"connection\">" +
            "<Rules><Rule type=\"discard\"><Conditions><MediaType value=\"dsl\" /></Conditions></Rule></Rules>" +
            "<NativeElements>" +
            "<Element xpath=\"connection\\wifi\\ssid\"><Rules><Rule type=\"discard\"><Conditions><ConnectionType value=\"inherited\" /></Conditions></Rule></Rules></Element>" +
            "<Element xpath=\"connection\\wifi\\userId\"><Rules><Rule type=\"replace\" visibility=\"hashed\" /></Rules></Element>" +
            "<Element xpath=\"connection\\wifi\\loginString\"><Rules><Rule type=\"replace\" dataSource=\"static\"><Value>anonymous</Value></Rule></Rules></Element>" +
            "</NativeElements>" +
            "<CustomElements>" +
            "<Element xpath=\"connection\\wifi\\site\"><Rules><Rule dataSource=\"sqmelement\"><Value>connection\\wifi\\ssid</Value></Rule></Rules></Element>" +
            "</CustomElements>" +
            "</Record>" +
            "</Records></SQMFilters>";

        private const string ProfileId = "9912";
        private readonly string _profile = Path.Combine(Path.GetTempPath(), "sqm-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldActive = ActivePath.GetActiveProfileId();

        public SQMTests()
        {
            Directory.CreateDirectory(_profile);
            File.WriteAllText(Path.Combine(_profile, FilterConsts.SQM_FILTERFILE_NAME), FiltersXml);
            using (var key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId)))
            {
                key.SetValue("Path", _profile);
            }
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);
            // As on a profile reload: the data stores are reset, then SQM starts again.
            SQMDataCollector.Instance.UnInitialize();
            new DataStoreManager().RemoveStore("sqmClassMap");
            Assert.Equal(SQM_ERR_CODE.ERR_SUCCESS, SQMDataCollector.Instance.Initialize());
        }

        public void Dispose()
        {
            SQMDataCollector.Instance.UnInitialize();
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", _oldActive ?? string.Empty);
            Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId), false);
            Directory.Delete(_profile, true);
        }

        private static string QueueOf(string sqmClass)
        {
            string folder = Path.Combine(SQMDataCollector.Instance.SQMRecordsFolderPath, sqmClass);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            return folder;
        }

        /// <summary>The queued files of the class, oldest first, read back.</summary>
        private static XmlElement[] Queued(string folder)
        {
            return Directory.GetFiles(folder).OrderBy(f => f).Select(f =>
            {
                var doc = new XmlDocument();
                doc.Load(f);
                return doc.DocumentElement;
            }).ToArray();
        }

        private static ISQMRecord WifiConnection(string connectionStatusCode)
        {
            ISQMRecord record = SQMDataCollector.Instance.GetSQMRecord("SQMConnection", "wifi");
            record.SetAttribute("clientid", "client-1");
            record.SetAttribute("sessionid", "s-1");
            record.SetAttribute("ssid", "CafeNet");
            record.SetAttribute("userId", "alice");
            record.SetAttribute("loginString", "alice@corp");
            record.SetAttribute("connectionstatuscode", connectionStatusCode);
            return record;
        }

        [Fact]
        public void AUserAcceptanceIsRecordedAndQueued()
        {
            string folder = QueueOf("SQMUserAcceptance");
            var acceptance = new SQMUserAcceptanceParams
            {
                SessionId = "s-7",
                Accepted = EnumUserAccepted.Postponed,
                Matter = EnumUserAcceptanceSource.Roaming,
                AcceptDate = "2024-03-05 14:07:09Z"
            };

            Assert.True(new SQMUserAcceptanceHelper().SQMCreateUserAcceptanceRecord(acceptance));

            XmlElement list = Queued(folder).Single();
            Assert.Equal("userAcceptanceList", list.Name);
            var entry = (XmlElement)list.SelectSingleNode("userAcceptance");
            var clientId = (XmlElement)entry.SelectSingleNode("clientId");
            Assert.Equal(USID.Instance.GetDialerId(), clientId.InnerText);
            Assert.False(string.IsNullOrEmpty(clientId.GetAttribute("timestamp")));
            Assert.Equal("s-7", entry.SelectSingleNode("sessionId").InnerText);
            Assert.Equal("postponed", entry.SelectSingleNode("accepted").InnerText);
            Assert.Equal("roaming", entry.SelectSingleNode("matter").InnerText);
            Assert.NotNull(entry.SelectSingleNode("date"));
        }

        [Fact]
        public void AConnectionSessionIsRecordedAsIndexedStartAndStopRecords()
        {
            string folder = QueueOf("SQMConnection");
            var device = new LANDeviceInfo();
            device.Id = new AdapterId(Guid.NewGuid());
            device.FriendlyName = "eth0";
            device.Media = EnumMediaType.Ethernet;
            var helper = new SQMConnectionHelper(new ENetAdapter(device));
            var session = new SQMSessionParams { SessionID = "s-3", UserName = "bob", ConnectionStatus = 1, ConnectionStatusCode = 14407, BytesSent = 10, BytesRecvd = 20 };

            Assert.True(helper.SQMCreateConnectionStartRecord(session));
            Assert.True(helper.SQMCreateConnectionStopRecord(session));
            Assert.Equal(string.Empty, session.SessionID);
            Assert.False(helper.SQMCreateConnectionStopRecord(session));

            var records = Queued(folder).SelectMany(list => list.ChildNodes.OfType<XmlElement>()).ToList();
            Assert.Equal(2, records.Count);
            Assert.Equal(new[] { "start", "stop" }, records.Select(r => r.SelectSingleNode("stage").InnerText));
            Assert.Equal(new[] { "0", "1" }, records.Select(r => r.SelectSingleNode("index").InnerText));
            Assert.Equal("bob", records[0].SelectSingleNode("ethernet/userId").InnerText);
            Assert.Null(records[0].SelectSingleNode("ethernet/uploadedBytes"));
            Assert.Equal("10", records[1].SelectSingleNode("ethernet/uploadedBytes").InnerText);
        }

        [Fact]
        public void ASpeedTestIsRecordedWithItsOutcome()
        {
            string folder = QueueOf("SQMConnectionQuality");
            var helper = new SQMConnectionQualityHelper();
            Assert.True(helper.SQMCreateConnectionQualityRecord(new SQMConnQualityParams
            {
                SessionId = "s-9", TestStatus = EnumConnectionQualityTestStatus.Complete, TestType = TestType.Auto, TimeStamp = DateTime.UtcNow,
                DownloadDataRate = 2048, PacketLoss = 0.037, DownloadServerURL = "http://speed.local/d?a=1&b=2"
            }));
            Assert.True(helper.SQMCreateConnectionQualityRecord(new SQMConnQualityParams
            {
                SessionId = "s-9", TestStatus = EnumConnectionQualityTestStatus.Canceled, TestType = TestType.Manual, TimeStamp = DateTime.UtcNow
            }));
            Assert.True(helper.SQMCreateConnectionQualityRecord(new SQMConnQualityParams
            {
                SessionId = "s-9", TestStatus = EnumConnectionQualityTestStatus.ErrorServerNotAvailable, TestType = TestType.Manual, TimeStamp = DateTime.UtcNow
            }));

            var tests = Queued(folder).SelectMany(list => list.ChildNodes.OfType<XmlElement>()).ToList();
            Assert.Equal(new[] { "Success", "Cancelled", "Failed" }, tests.Select(t => t.SelectSingleNode("testStatus").InnerText));
            Assert.Equal("2048", tests[0].SelectSingleNode("downloadRate").InnerText);
            Assert.Null(tests[0].SelectSingleNode("uploadRate"));
            Assert.Equal("3", tests[0].SelectSingleNode("packetLoss").InnerText);
            Assert.Equal("http://speed.local/d?a=1&b=2", tests[0].SelectSingleNode("downloadServer").InnerText);
            Assert.Equal("Auto", tests[0].SelectSingleNode("testMode").InnerText);
            Assert.Equal("Internet", tests[0].SelectSingleNode("connectionMode").InnerText);
        }

        /// <summary>The Wi-Fi detail record's frequency: the channel's kHz as the driver reports them, in MHz.</summary>
        [Fact]
        public void AWiFiChannelsFrequencyIsRecordedInMHz()
        {
            Type collector = typeof(sydeTix.ConnectionsManager.ConnectionsManager).Assembly.GetType("sydeTix.ConnectionsManager.SQMWiFiDetailDiagCollector");
            object instance = collector.GetProperty("Instance").GetValue(null);
            Assert.Equal("2412MHz", collector.GetMethod("ConvertFrequenyToMhz", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(instance, new object[] { 2412000u }));
        }

        [Fact]
        public void UnknownClassesAndRecordsWithoutAClientIdAreNotQueued()
        {
            Assert.Null(SQMDataCollector.Instance.GetSQMRecord("SQMNoSuchClass", "wifi"));
            Assert.Null(SQMDataCollector.Instance.GetSQMRecord("SQMConnection", "satellite"));

            string folder = QueueOf("SQMEventAudit");
            ISQMRecord record = SQMDataCollector.Instance.GetSQMRecord("SQMEventAudit", "eventAudit");
            record.SetAttribute("status", "Fail");
            Assert.Equal(SQM_ERR_CODE.ERR_FAIL, SQMDataCollector.Instance.WriteSQMRecord(record));
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void TheFilterStopsRecordTypesAndSubtypesItDoesNotCollect()
        {
            Assert.Null(SQMDataCollector.Instance.GetSQMRecord("SQMUsage", "usage"));
            Assert.Null(SQMDataCollector.Instance.GetSQMRecord("SQMConnection", "dsl"));
            Assert.NotNull(SQMDataCollector.Instance.GetSQMRecord("SQMConnection", "ethernet"));
            Assert.NotNull(SQMDataCollector.Instance.GetSQMRecord("SQMUserAcceptance", "useracceptance"));
        }

        [Fact]
        public void TheFilterDiscardsReplacesHashesAndAddsElements()
        {
            string folder = QueueOf("SQMConnection");
            Assert.Equal(SQM_ERR_CODE.ERR_SUCCESS, SQMDataCollector.Instance.WriteSQMRecord(WifiConnection("0")));

            var wifi = (XmlElement)Queued(folder).Single().SelectSingleNode("connection/wifi");
            Assert.Equal("CafeNet", wifi.SelectSingleNode("ssid").InnerText);
            Assert.Equal("anonymous", wifi.SelectSingleNode("loginString").InnerText);
            Assert.Equal("[H]" + Convert.ToBase64String(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.Default.GetBytes("alice"))),
                wifi.SelectSingleNode("userId").InnerText);
            var site = (XmlElement)wifi.SelectSingleNode("customElements/element[@name='site']");
            Assert.Equal("CafeNet", site.GetAttribute("value"));
        }

        [Fact]
        public void AConnectionConditionDiscardsOnlyForInheritedConnections()
        {
            string folder = QueueOf("SQMConnection");
            Assert.Equal(SQM_ERR_CODE.ERR_SUCCESS, SQMDataCollector.Instance.WriteSQMRecord(WifiConnection(((int)SqmCode.InheritedConnection).ToString())));

            var wifi = (XmlElement)Queued(folder).Single().SelectSingleNode("connection/wifi");
            Assert.Null(wifi.SelectSingleNode("ssid"));
            Assert.Null(wifi.SelectSingleNode("customElements"));
            Assert.Equal("anonymous", wifi.SelectSingleNode("loginString").InnerText);
        }

        [Fact]
        public void AnUnchangedClientRecordIsNotQueuedTwiceAndOnlyTheLatestStays()
        {
            string folder = QueueOf("SQMClient");
            Func<string, ISQMRecord> client = environment =>
            {
                ISQMRecord record = SQMDataCollector.Instance.GetSQMRecord("SQMClient", "client");
                record.SetAttribute("clientid", "client-1");
                record.SetAttribute("environment", environment);
                return record;
            };
            string first = "<os>one-" + Guid.NewGuid().ToString("N") + "</os>";

            Assert.Equal(SQM_ERR_CODE.ERR_SUCCESS, SQMDataCollector.Instance.WriteSQMRecord(client(first)));
            Assert.Equal(SQM_ERR_CODE.ERR_DUPLICATE_RECORD, SQMDataCollector.Instance.WriteSQMRecord(client(first)));
            Assert.Equal(SQM_ERR_CODE.ERR_SUCCESS, SQMDataCollector.Instance.WriteSQMRecord(client("<os>two</os>")));

            Assert.Equal("two", Queued(folder).Single().SelectSingleNode("client/environment/os").InnerText);
        }
    }
}
