using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.MobilityServiceBootstrap;
using sydeTix.qualeRex;
using sydeTix.SENSWrapper;
using sydeTix.ServiceStatusReporter;
using sydeTix.StateMachine;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The engine service as the service control manager drives it (WindowsServiceImpl, which
    /// iMobilityService.exe hands the callbacks to), on a profile made the active one, in an
    /// application domain that reads the service's configuration file as iMobilityService.exe
    /// does; and the rules of the initializer lists the start-up state machine runs.
    /// </summary>
    /// <summary>
    /// A profile made the active one and an application domain that reads the service's
    /// configuration file as iMobilityService.exe does, with the service in it.
    /// </summary>
    public class ServiceDomain : IDisposable
    {
        private const string ProfileId = "ServiceTest";

        private readonly string _profile = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldActive = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active");
        private readonly string _oldAppData = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
        private readonly int _oldState = ActivePath.GetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName);
        private readonly AppDomain _domain;

        public ServiceDomain()
        {
            string bin = Path.GetDirectoryName(typeof(ServiceTests).Assembly.Location);
            Directory.CreateDirectory(_profile);
            foreach (string file in new[] { "Profile.xml", "Engine.xml" })
            {
                File.Copy(Path.Combine(bin, "Profile", file), Path.Combine(_profile, file));
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId)))
            {
                key.SetValue("Path", _profile);
            }
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName, (int)EnumActivationState.Activated);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Consts.LocalMachine_MobilityClientRegistryPath))
            {
                key.SetValue("AppDataPath", bin);
            }

            var setup = new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = Path.Combine(bin, "iMobilityService.exe.config") };
            _domain = AppDomain.CreateDomain("iMobilityService", null, setup);
            Engine = (ServiceTests.Engine)_domain.CreateInstanceAndUnwrap(typeof(ServiceTests.Engine).Assembly.FullName, typeof(ServiceTests.Engine).FullName);
        }

        public ServiceTests.Engine Engine { get; private set; }

        public void Dispose()
        {
            // not unloaded: Mono's unload of a domain that ran the engine, aborting its threads, can
            // hang or end the runtime; the domain ends with the test process
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", _oldActive ?? string.Empty);
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName, _oldState);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath", _oldAppData ?? string.Empty);
            Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId), false);
            Directory.Delete(_profile, true);
        }
    }

    /// <summary>
    /// The engine service as the service control manager drives it (WindowsServiceImpl, which
    /// iMobilityService.exe hands the callbacks to), started and stopped by each test in the
    /// service's application domain; and the rules of the initializer lists the start-up state
    /// machine runs.
    /// </summary>
    [Collection("ActiveProfile")]
    public class ServiceTests : IClassFixture<ServiceDomain>
    {
        private static readonly string[] StartOrder =
        {
            "WCFServiceHandler", "DataStoreInitializer", "ConfigMgrInitializer", "ConnectionPolicyInitializer",
            "NetworkServiceInitializer", "AccountsInitializer", "MSMediaManagerInitializer", "VenueDiscoveryInitializer",
            "SQMDataCollectorInitializer", "ConnectionManagerInitializer", "AutoConnectInitializer",
            "NetworkMonitorInitializer", "SmartPhoneHelperInitializer", "AcaMgrInitializer"
        };

        /// The threads of the engine tasks: connection policy, network service, the Ethernet media
        /// handler's adapter manager, connections manager, auto-connect and network monitor
        private static readonly string[] EngineThreads =
        {
            "CPTask", "NetworkService", "EthernetAdapterManagerTask", "ConnectionsManager", "AutoConnect", "NetworkMonitor"
        };

        private readonly Engine _engine;

        public ServiceTests(ServiceDomain domain)
        {
            _engine = domain.Engine;
            _engine.ClearReport();
        }

        /// <summary>
        /// The service in its own application domain: ServiceMain, then the callbacks as the
        /// service control manager makes them, and what the engine shows of its subsystems.
        /// </summary>
        public class Engine : MarshalByRefObject
        {
            private readonly WindowsServiceImpl _service = new WindowsServiceImpl();
            private readonly StringWriter _report = new StringWriter();
            private readonly List<EnumSessionChangeReason> _sessions = new List<EnumSessionChangeReason>();

            public Engine()
            {
                // The initializers report their times on the console
                Console.SetOut(TextWriter.Synchronized(_report));
                // ServiceMain names the service host's thread, which comes unnamed
                var serviceMain = new Thread(() => _service.ServiceMain(new string[0]));
                serviceMain.Start();
                serviceMain.Join();
                // The service ends its process on an unhandled exception; this one is the test runner
                AppDomain.CurrentDomain.UnhandledException -= ProcessExceptionHandler.UnhandledExceptionHandler;
            }

            public void ClearReport()
            {
                _report.GetStringBuilder().Clear();
            }

            public EnumServiceInternalState State
            {
                get { return BootStrapStateMachine.SubState; }
            }

            public bool Start()
            {
                _service.OnStart(new string[0]);
                return AdapterTests.WaitFor(() => State == EnumServiceInternalState.Started, 60000);
            }

            /// Stops the service while its start is still running
            public bool StopDuringStart()
            {
                _service.OnStart(new string[0]);
                if (!AdapterTests.WaitFor(() => StateMachineManager.Get<BootStrapStateMachine>().Count > 0 && State == EnumServiceInternalState.Starting))
                {
                    return false;
                }
                var stop = new Thread(Stop);
                stop.Start();
                stop.Join();
                return true;
            }

            public void Stop()
            {
                // Mono's ServiceHost.BeginClose, which 114's closing command calls, throws: the
                // hosts the start opened are closed here.
                var hosts = WcfHosts();
                AdapterTests.WaitFor(() => hosts.Count == 7 && hosts.All(h => h.State == CommunicationState.Opened));
                hosts.ForEach(h => { h.Close(); EndPipeAccept(h.Description.Endpoints.Single().Address.Uri); });
                hosts.Clear();
                _service.OnStop();
            }

            public string[] OpenedHosts()
            {
                var hosts = WcfHosts();
                AdapterTests.WaitFor(() => hosts.Count == 7 && hosts.All(h => h.State == CommunicationState.Opened));
                return hosts.Where(h => h.State == CommunicationState.Opened).Select(h => Assert.Single(h.Description.Endpoints).Address.Uri.ToString()).ToArray();
            }

            private static List<ServiceHost> WcfHosts()
            {
                object machine = StateMachineManager.Get<BootStrapStateMachine>().Single();
                object actions = Field(machine, "startUpActions");
                object handler = ((Dictionary<string, object>)Field(actions, "_actionList"))["WCFServiceHandler"];
                object context = Field(Field(handler, "_wcfHostMgr"), "_serviceInstallerContext");
                return ((IWCFHostingContext)context).HostedServiceList;
            }

            private static object Field(object owner, string name)
            {
                return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
            }

            public bool PowerEvent(PowerBroadcastStatus status)
            {
                return _service.OnPowerEvent(status);
            }

            public void ListenToSessions()
            {
                SENS.Register((sender, e) => { lock (_sessions) _sessions.Add(e.Reason); });
            }

            public void SessionChange(SessionChangeReason reason)
            {
                _service.OnSessionChange(reason);
            }

            public EnumSessionChangeReason[] Sessions()
            {
                lock (_sessions) return _sessions.ToArray();
            }

            /// The initializers named in the report lines of one kind ("Initialization",
            /// "Uninitialization"), in the order they were reported; "Total" ends a run
            public string[] Reported(string kind)
            {
                string prefix = "`O0: " + kind + ": ";
                return _report.ToString().Split('\n').Where(l => l.StartsWith(prefix))
                    .Select(l => l.Substring(prefix.Length).Split(' ')[0]).ToArray();
            }

            public string[] ReportLines()
            {
                return _report.ToString().Split('\n').Where(l => l.StartsWith("`O0: ")).ToArray();
            }

            public string[] Threads()
            {
                return ManagedThread.GetThreadNames().ToArray();
            }

            public bool StoresUp
            {
                get { return new DataStoreManager().InitSuccessful; }
            }

            public bool ConfigurationUp
            {
                get { return ConfigMgr.ConfigManager.ConfigManagerInstance.IsInitialized; }
            }

            public override object InitializeLifetimeService()
            {
                return null;
            }
        }

        /// <summary>
        /// Mono's net.pipe listener does not end its pending accept when its host closes: two
        /// async delegate calls (the accept and the pipe's WaitForConnection) hold thread-pool
        /// threads until a client connects, so one connection to the closed host's pipe ends them.
        /// </summary>
        internal static void EndPipeAccept(Uri address)
        {
            using (var pipe = new NamedPipeClientStream(".", address.LocalPath.Substring(1).Replace('/', '\\')))
            {
                pipe.Connect(5000);
            }
        }

        private static IEnumerable<string> Initializers(IEnumerable<string> reported)
        {
            return reported.Where(n => n != "Total");
        }

        private void AssertEngineThreadsRun()
        {
            foreach (string thread in EngineThreads)
            {
                Assert.True(AdapterTests.WaitFor(() => _engine.Threads().Contains(thread)), thread + " is not running");
            }
        }

        [Fact]
        public void TheServiceStartsEachSubsystemInOrder_AndItsStopStopsThemInReverseOrder()
        {
            Assert.True(_engine.Start());

            Assert.Equal(StartOrder, Initializers(_engine.Reported("Initialization")));
            // the seven services at their addresses from the service's configuration file
            Assert.Equal(new[]
            {
                Consts.EventServiceEndpointAddress, Consts.ClientUtilityServiceEndpointAddress,
                Consts.NetworkProviderEndpointAddress, Consts.DeviceServiceEndpointAddress,
                Consts.ConnectivityServiceEndpointAddress, Consts.DialServiceEndpointAddress,
                Consts.ServiceStatusServiceEndpointAddress,
            }, _engine.OpenedHosts());
            Assert.True(_engine.StoresUp);
            Assert.True(_engine.ConfigurationUp);
            AssertEngineThreadsRun();

            _engine.Stop();

            Assert.Equal(EnumServiceInternalState.Stopped, _engine.State);
            Assert.Equal(Enumerable.Reverse(StartOrder), Initializers(_engine.Reported("Uninitialization")));
            Assert.False(_engine.StoresUp);
            Assert.Empty(EngineThreads.Intersect(_engine.Threads()));
        }

        [Fact]
        public void PowerEventsSuspendAndWakeTheEngine_AndSessionChangesReachTheSubsystems()
        {
            Assert.True(_engine.Start());
            _engine.ListenToSessions();

            Assert.True(_engine.PowerEvent(PowerBroadcastStatus.Suspend));

            Assert.Equal(EnumServiceInternalState.Suspended, _engine.State);
            Assert.Empty(EngineThreads.Intersect(_engine.Threads()));
            // The data store, configuration and WCF hosts stay up through a suspend
            Assert.True(_engine.StoresUp);
            Assert.Equal(7, _engine.OpenedHosts().Length);

            Assert.True(_engine.PowerEvent(PowerBroadcastStatus.ResumeSuspend));

            Assert.Equal(EnumServiceInternalState.Started, _engine.State);
            AssertEngineThreadsRun();

            _engine.SessionChange(SessionChangeReason.SessionLock);

            Assert.True(AdapterTests.WaitFor(() => _engine.Sessions().Contains(EnumSessionChangeReason.SessionLock)));
            _engine.Stop();
            Assert.Equal(EnumServiceInternalState.Stopped, _engine.State);
        }

        [Fact]
        public void AStopDuringTheStartWaitsForIt_ThenStopsEverything()
        {
            Assert.True(_engine.StopDuringStart());

            Assert.Equal(EnumServiceInternalState.Stopped, _engine.State);
            string[] lines = _engine.ReportLines();
            int started = Array.FindIndex(lines, l => l.StartsWith("`O0: Initialization: Total"));
            int firstStop = Array.FindIndex(lines, l => l.StartsWith("`O0: Uninitialization: "));
            Assert.True(started >= 0 && started < firstStop, string.Join("\n", lines));
            Assert.Equal(StartOrder, Initializers(_engine.Reported("Initialization")));
            Assert.Equal(Enumerable.Reverse(StartOrder), Initializers(_engine.Reported("Uninitialization")));
            Assert.Empty(EngineThreads.Intersect(_engine.Threads()));
        }

        /// An initializer that notes its steps and may fail its start
        private class Step : IMobilityServiceInitializer
        {
            private readonly string _name;
            private readonly List<string> _done;
            private readonly bool _fails;

            public Step(string name, List<string> done, bool fails = false)
            {
                _name = name;
                _done = done;
                _fails = fails;
            }

            public void DoInitialise()
            {
                _done.Add("start " + _name);
                if (_fails)
                {
                    throw new InvalidOperationException(_name + " failed");
                }
            }

            public void DoUnInitialise(bool isStoppingService)
            {
                _done.Add("stop " + _name);
            }

            public void DoReinitializeOnResume()
            {
            }

            public void SystemInitializationComplete()
            {
            }

            public override string ToString()
            {
                return _name;
            }
        }

        [Fact]
        public void AFailingInitializerEndsTheStart_TheOnesAfterItNeverStart()
        {
            var done = new List<string>();
            var actions = new MobilityServiceInitializerAction();
            actions.AddAction(new Step("DataStore", done));
            actions.AddAction(new Step("Config", done, true));
            actions.AddAction(new Step("Media", done));
            InitializationReporting.SetLog(new AppLog("ServiceTests: "));
            TextWriter console = Console.Out;
            var report = new StringWriter();
            Console.SetOut(report);
            InvalidOperationException error;
            try
            {
                error = Assert.Throws<InvalidOperationException>(() => actions.DoInitialise());
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal("Config failed", error.Message);
            Assert.Equal(new[] { "start DataStore", "start Config" }, done);
            // Only the initializers that finished are reported
            Assert.StartsWith("`O0: Initialization: DataStore ", report.ToString());
            Assert.DoesNotContain("Config", report.ToString());
            Assert.Equal(EnumServiceStatus.UnInitialized, ServiceReporter.Instance.ServiceStatus);

            done.Clear();
            Console.SetOut(TextWriter.Null);
            try
            {
                actions.DoUnInitialise(true, "test");
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(new[] { "stop Media", "stop Config", "stop DataStore" }, done);
        }
    }
}
