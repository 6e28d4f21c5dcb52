using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using ConflictDetection;
using ConflictDetection.Harness;
using ConflictDetection.Shared;
using ConflictDetection.XmlExpressions;
using ConflictDetectionDemo;
using ConflictMonitoring;
using Microsoft.Win32;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Logger;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The engine as the rules see it: a fixed network list, and a record of the media calls.
    /// </summary>
    class ConflictEngine : IEngineAccess, IUserContext, IUserInteraction, IConflictStateReporting
    {
        public readonly List<CNetwork> Networks = new List<CNetwork>();
        public readonly List<string> Calls = new List<string>();
        public readonly List<ConflictState> States = new List<ConflictState>();

        public CNetwork Add(string name, EnumMediaType media, ConnectionState state)
        {
            var net = new CNetwork(new UniqueNetworkId(new AdapterId(Guid.NewGuid()), name, media)) { ConnectionState = state };
            Networks.Add(net);
            return net;
        }

        void IEngineAccess.ReprobeNetwork(EnumMediaType media, string networkName) { Calls.Add("Reprobe " + media + " " + networkName); }
        void IEngineAccess.ManageMedia(EnumMediaType media, bool enable) { Calls.Add("Manage " + media + " " + enable); }
        bool IEngineAccess.IsMediaManaged(EnumMediaType media) { return media == EnumMediaType.Ethernet; }
        List<CNetwork> IEngineAccess.GetNetworks() { return Networks; }
        bool IUserContext.StartProcess(string processName, string args) { Calls.Add("Start " + processName); return true; }
        void IUserInteraction.Inform(string msg) { Calls.Add(msg); }
        void IConflictStateReporting.UpdateState(ConflictState state) { lock (States) States.Add(state); }
    }

    public class ConflictDetectionTests : IDisposable
    {
        const string TestKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\sydeTixConflictTests";
        readonly IAppLog _log = new AppLog("`ConflTest: ");
        readonly ConflictEngine _engine = new ConflictEngine();
        readonly string _dir = Path.Combine(Path.GetTempPath(), "ConflictTests_" + Guid.NewGuid().ToString("N"));

        public ConflictDetectionTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\sydeTixConflictTests", false);
            Directory.Delete(_dir, true);
        }

        static ModuleConfig.Conflict ParseConflict(string xml)
        {
            using (var r = new StringReader(xml))
                return (ModuleConfig.Conflict)new XmlSerializer(typeof(ModuleConfig.Conflict)).Deserialize(r);
        }

        XmlExpression NewExpression()
        {
            return new XmlExpression(_log, new XmlVocabulary(_log, _engine, () => _engine.Networks));
        }

        bool Eval(string condition, XmlExpression expr = null)
        {
            var conflict = ParseConflict("<Conflict id=\"c\"><IsApplicable>" + condition + "</IsApplicable></Conflict>");
            return (expr ?? NewExpression()).Process(conflict.IsApplicable.Item);
        }

        [Fact]
        public void DetectorResolvesOnServiceStartReportsItAndRestoresOnUserRequest()
        {
            Registry.SetValue(TestKey, "Mode", "on");
            string config = Path.Combine(_dir, "ConflictDetectionConfig.xml");
            File.WriteAllText(config,
                "<ConflictDetectionConfig><ProfileID>1</ProfileID><PollInterval TimeInterval=\"00:10:00\" />" +
                "<Resources><Variables><bool.def id=\"on\"><IsRegistryEq Key=\"" + TestKey + "\" ValueName=\"Mode\" To=\"on\" /></bool.def></Variables>" +
                "<Actions><action.def id=\"off\"><SetRegistry Key=\"" + TestKey + "\" ValueName=\"Mode\" Value=\"off\" /></action.def></Actions></Resources>" +
                "<Conflicts><Conflict id=\"mode\" Title=\"Mode is on\"><IsApplicable><bool.const value=\"true\" /></IsApplicable>" +
                "<ResolveConflict><Triggers><OnServiceStart /></Triggers><Condition><bool.ref idref=\"on\" /></Condition>" +
                "<Actions><action.ref idref=\"off\" /></Actions></ResolveConflict>" +
                "<RestoreState><Triggers><OnUserRequest Message=\"Turn it back on\" /></Triggers>" +
                "<Actions><SetRegistry Key=\"" + TestKey + "\" ValueName=\"Mode\" Value=\"on\" /></Actions></RestoreState>" +
                "</Conflict></Conflicts></ConflictDetectionConfig>");

            var detector = new ConflictDetector(_log, config, new List<IConflictStateReporting> { _engine }, _engine, _engine);
            IConflictTriggers triggers = detector;
            try
            {
                triggers.OnServiceStart();
                ConflictItem item = WaitForItem(0, i => i.IsEnforced);
                Assert.Equal("off", Registry.GetValue(TestKey, "Mode", null));
                Assert.Equal("mode", item.Id);
                Assert.Equal("Turn it back on", item.UserMessage);
                Assert.False(item.IsConflictPresent);

                int seen = _engine.States.Count;
                triggers.OnUIRestoreRequest("mode");
                item = WaitForItem(seen, i => !i.IsEnforced);
                Assert.Equal("on", Registry.GetValue(TestKey, "Mode", null));
                Assert.True(item.IsConflictPresent);
            }
            finally
            {
                detector.Exit();
            }
        }

        /// <summary>
        /// The demo's engine as ConflictDetectionDemo.exe builds it, on the simulated network layer
        /// (054) and the shipped rules; the UI request is what ConflictMonitoring.exe sends.
        /// </summary>
        [Fact]
        public void DemoEngineResolvesTheShippedConflictOnTheSimulatedNetworks()
        {
            const string owner = "ConflictDemoTests";
            string oldDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = _dir;
            Directory.CreateDirectory(ConflictDetectionConsts.MediaDir);
            File.WriteAllText(ConflictDetectionConsts.NetworksFilename, "CorpLAN:Ethernet:cnd=Corp\nHome:WiFi\n");
            foreach (var media in new[] { "Ethernet", "WiFi", "MobileData" })
                Registry.SetValue(ConflictDetectionConsts.CommonRegistry + owner + @"\Media\", media, "1");
            string config = Path.Combine(Path.GetDirectoryName(typeof(ConflictDetector).Assembly.Location), "Profile", "ConflictDetectionConfig.xml");
            ConflictDetector detector = null;
            try
            {
                var opsys = new OpSys(_log, owner);
                var app = new AppFramework(_log, owner, opsys);
                Assert.Null(app.Connect(app.GetNetworks().First(n => n.Name == "CorpLAN")));
                detector = new ConflictDetector(_log, config, new List<IConflictStateReporting> { _engine },
                                                new EngineAccess(app, owner), new ConflictDetectionDemo.UserContext(_log));
                ((IConflictTriggers)detector).OnUIResolveRequest("WiFiOnCorporateLan");

                ConflictItem item = WaitForItem(0, i => i.IsEnforced);
                Assert.Equal("WiFi while on the corporate LAN", item.Title);
                Assert.False(app.IsMediaEnabled(EnumMediaType.WiFi));
                Assert.False(opsys.IsMediaInUse(EnumMediaType.WiFi));
                Assert.DoesNotContain(app.GetNetworks(), n => n.Name == "Home");

                // an exclusive network of this owner is refused while another manager uses its media
                File.AppendAllText(ConflictDetectionConsts.NetworksFilename, "Carrier:MobileData:owner=" + owner + ":Exclusive\n");
                NetworkInfo carrier = app.GetNetworks().First(n => n.Name == "Carrier");
                Assert.Null(app.Connect(carrier));
                new OpSys(_log, "OtherManager").UseMedia(EnumMediaType.MobileData, true);
                Assert.Equal("Other connection managers are running!", app.Connect(carrier));
            }
            finally
            {
                if (detector != null) detector.Exit();
                Environment.CurrentDirectory = oldDir;
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\ConflictDetection\" + owner, false);
            }
        }

        /// <summary>
        /// ConflictMonitoring.exe's state listener when the detector re-creates its state pipe on
        /// finding its last client gone, which resets a client that connected meanwhile: the
        /// listener reports a lost connection, and a new one reads the next state. In a domain of
        /// its own, as a domain holds each pipe's server once and the plug-in test's may be there.
        /// </summary>
        [Fact]
        public void MonitorReconnectsWhenTheDetectorResetsItsStatePipe()
        {
            AppDomain domain = AppDomain.CreateDomain("ConflictStatePipe", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(ListenerReconnectsAfterAReset);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        static void ListenerReconnectsAfterAReset()
        {
            var log = new AppLog("`ConflTest: ");
            var lost = new AutoResetEvent(false);
            ConflictState read = null;
            var received = new ManualResetEvent(false);
            UpdateConflictStateDelegate update = state => { read = state; received.Set(); };

            var server = new NamedPipeServerStream(HarnessDefs.ConflictStatePipe, PipeDirection.Out, 1);
            var first = new NamedPipeClientStream(".", HarnessDefs.ConflictStatePipe, PipeDirection.In);
            first.Connect();
            server.WaitForConnection();
            var listener = new ConflictStateListener(log, update, () => lost.Set());
            listener.Connect();
            listener.Start();
            // the detector closes its pipe on a failed write and makes a new one
            server.Dispose();
            first.Dispose();
            Assert.True(lost.WaitOne(5000));
            listener.Disconnect();

            server = new NamedPipeServerStream(HarnessDefs.ConflictStatePipe, PipeDirection.Out, 1);
            listener = new ConflictStateListener(log, update, () => lost.Set());
            listener.Connect();
            server.WaitForConnection();
            listener.Start();
            new StreamSerializing.StreamSerializer<ConflictState>(log).WriteObject(new StreamWriter(server),
                new ConflictState { Items = new[] { new ConflictItem(0, "c", "Conflict", null, true, false, false, false) } });
            Assert.True(received.WaitOne(5000));
            Assert.Equal("Conflict", read.Items[0].Title);
            server.Dispose();
            Assert.True(lost.WaitOne(5000));
            listener.Disconnect();
        }

        ConflictItem WaitForItem(int from, Func<ConflictItem, bool> match)
        {
            for (int i = 0; i < 300; i++)
            {
                lock (_engine.States)
                {
                    var found = _engine.States.Skip(from).Where(s => s.Items != null && s.Items.Length == 1 && match(s.Items[0])).ToList();
                    if (found.Count > 0)
                        return found.Last().Items[0];
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("no such conflict state was reported");
        }

        [Fact]
        public void BoolOperatorsShortCircuitAndReferencesResolveAfterTheirDefinition()
        {
            Assert.True(Eval("<and><bool.const value=\"true\" /><not><bool.const value=\"false\" /></not></and>"));
            Assert.False(Eval("<or><bool.const value=\"false\" /><and><bool.const value=\"true\" /><bool.const value=\"false\" /></and></or>"));

            var expr = NewExpression();
            // a definition itself is false; an "or" that stops at a true item leaves a later one undefined
            Assert.False(Eval("<bool.def id=\"t\"><bool.const value=\"true\" /></bool.def>", expr));
            Assert.True(Eval("<or><bool.ref idref=\"t\" /><bool.def id=\"late\"><bool.const value=\"true\" /></bool.def></or>", expr));
            Assert.False(Eval("<bool.ref idref=\"late\" />", expr));
            Assert.False(Eval("<not.ref idref=\"t\" />", expr));
            Assert.False(Eval("<not.ref idref=\"missing\" />", expr));
        }

        [Fact]
        public void IntegerArithmeticAndComparisons()
        {
            Assert.True(Eval("<int.eq><int.add><int.const value=\"2\" /><int.mul><int.const value=\"3\" /><int.const value=\"4\" /></int.mul></int.add><int.const value=\"14\" /></int.eq>"));
            Assert.True(Eval("<int.eq><int.neg><int.const value=\"5\" /></int.neg><int.sub><int.const value=\"1\" /><int.const value=\"6\" /></int.sub></int.eq>"));
            Assert.True(Eval("<int.eq><int.div><int.const value=\"-7\" /><int.const value=\"2\" /></int.div><int.const value=\"-3\" /></int.eq>"));
            Assert.True(Eval("<int.eq><int.mod><int.const value=\"-7\" /><int.const value=\"2\" /></int.mod><int.const value=\"-1\" /></int.eq>"));
            // a division by zero makes its node 0, and the comparison goes on
            Assert.True(Eval("<int.eq><int.div><int.const value=\"1\" /><int.const value=\"0\" /></int.div><int.const value=\"0\" /></int.eq>"));
            Assert.True(Eval("<and><int.lt><int.const value=\"1\" /><int.const value=\"2\" /></int.lt><int.geq><int.const value=\"2\" /><int.const value=\"2\" /></int.geq>" +
                             "<int.neq><int.const value=\"1\" /><int.const value=\"2\" /></int.neq></and>"));
            var expr = NewExpression();
            Eval("<int.eq><int.def id=\"n\"><int.const value=\"9\" /></int.def><int.const value=\"0\" /></int.eq>", expr);
            Assert.True(Eval("<int.gt><int.ref idref=\"n\" /><int.const value=\"8\" /></int.gt>", expr));
        }

        [Fact]
        public void VersionsCompareByNumberAndUnparsableOnesMatchNothing()
        {
            Assert.True(Eval("<version.gt><string.const value=\"1.2.10\" /><string.const value=\"1.2.9\" /></version.gt>"));
            Assert.True(Eval("<version.lt><string.const value=\"1.2\" /><string.const value=\"1.2.0\" /></version.lt>"));
            Assert.False(Eval("<version.eq><string.const value=\"1.a\" /><string.const value=\"1.b\" /></version.eq>"));
            Assert.False(Eval("<version.neq><string.const value=\"1.a\" /><string.const value=\"1.b\" /></version.neq>"));
        }

        [Fact]
        public void NetworkChecksReadTheEngineNetworks()
        {
            _engine.Add("Office", EnumMediaType.Ethernet, ConnectionState.Connected).VenueType = "Office";
            _engine.Add("Cafe", EnumMediaType.WiFi, ConnectionState.Authenticating);

            Assert.True(Eval("<IsNetworkPresent MediaType=\"WiFi\" ConnectionState=\"Warm\" />"));
            Assert.False(Eval("<IsNetworkPresent NetworkName=\"Cafe\" ConnectionState=\"Connected\" />"));
            Assert.False(Eval("<IsConnectionStateEq MediaType=\"WiFi\" ConnectionState=\"Disconnected\" />"));
            Assert.True(Eval("<IsConnectionStateEq MediaType=\"MB\" ConnectionState=\"Disconnected\" />"));
            Assert.True(Eval("<IsConnectedToCorporateNetwork />"));
            Assert.True(Eval("<IsMediaManaged MediaType=\"Ethernet\" />"));
            Assert.False(Eval("<IsMediaManaged MediaType=\"WiFi\" />"));
        }

        [Fact]
        public void ActionsRunInOrderThroughDefinitionsAndLoops()
        {
            var conflict = ParseConflict(
                "<Conflict id=\"c\"><Initialize><Actions><InformUser Message=\"a\" /><action.ref idref=\"missing\" /><action.ref idref=\"group\" />" +
                "<While MaxCount=\"2\"><Actions><InformUser Message=\"w\" /></Actions></While>" +
                "<Sleep Time=\"00:00:00.1\" /><ReprobeNetworks MediaType=\"WiFi\"><Network NetworkName=\"n1\" /><Network NetworkName=\"n2\" /></ReprobeNetworks>" +
                "<UnmanageMedia MediaType=\"MB\" /><StartProcess ProcessName=\"x\" Context=\"User\" /></Actions></Initialize></Conflict>");
            var group = ParseConflict("<Conflict id=\"g\"><Initialize><Actions><InformUser Message=\"b\" /><ManageMedia MediaType=\"Ethernet\" /></Actions></Initialize></Conflict>");
            var actions = new XmlActions(_log, _engine, _engine, _engine);
            actions.ProcessDefs(new[] { new ModuleConfig.actiondef { id = "group", Items = group.Initialize.Actions } });

            var started = DateTime.UtcNow;
            actions.ProcessActions(conflict.Initialize.Actions, NewExpression());

            Assert.Equal(new[] { "a", "b", "Manage Ethernet True", "w", "w", "Reprobe WiFi n1", "Reprobe WiFi n2", "Manage MobileData False", "Start x" }, _engine.Calls);
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromMilliseconds(90));
        }

        [Fact]
        public void WhileStopsWhenItsConditionTurnsFalse()
        {
            Registry.SetValue(TestKey, "Count", 3, RegistryValueKind.DWord);
            var conflict = ParseConflict(
                "<Conflict id=\"c\"><Initialize><Actions><While MaxCount=\"10\"><Condition><not><IsRegistryEq Key=\"" + TestKey + "\" ValueName=\"Count\" To=\"0\" /></not></Condition>" +
                "<Actions><InformUser Message=\"w\" /><SetRegistry Key=\"" + TestKey + "\" ValueName=\"Count\" Value=\"0\" ValueKind=\"DWord\" /></Actions></While></Actions></Initialize></Conflict>");
            new XmlActions(_log, _engine, _engine, _engine).ProcessActions(conflict.Initialize.Actions, NewExpression());

            Assert.Equal(new[] { "w" }, _engine.Calls);
            Assert.Equal(0, Registry.GetValue(TestKey, "Count", null));
        }
    }
}
