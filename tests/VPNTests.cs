using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using sydeTix.AnyConnectAPIWrapper;
using sydeTix.Bus;
using sydeTix.CommonWrapperInterface;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.JunosPulseVPN;
using sydeTix.ManagedCiscoVPN;
using sydeTix.ManagedCustomVPN;
using sydeTix.ManagedNortelVPN;
using sydeTix.OpswatVpnWrapper;
using sydeTix.VPNAssistantPlugin;
using sydeTix.VPNConfigManagerAPI;
using Xunit;
using ReturnCodes = sydeTix.PluginConstants.PluginDefs.ReturnCodes;

namespace sydeTix.Tests
{
    /// <summary>
    /// A VPN client wrapper the assistant loads by its discovery file, in place of a vendor's
    /// client: its tunnel comes up on a connect when ConnectSucceeds.
    /// </summary>
    public class FakeVpnWrapper : IManagedVPNWrapperInterface
    {
        internal static FakeVpnWrapper Last;
        internal bool TunnelUp;
        internal bool ConnectSucceeds = true;
        internal readonly List<Dictionary<string, string>> Connects = new List<Dictionary<string, string>>();
        internal int Disconnects;

        public FakeVpnWrapper()
        {
            Last = this;
        }

        public bool ParseInitialParameters(Dictionary<string, string> InitParams) { return true; }
        public uint OnDLLInitialize() { return 0; }
        public uint OnDLLExit() { return 0; }
        public uint PreVPNFunction() { return 0; }
        public uint PostVPNFunction() { return 0; }
        public uint GetVPNGatewayList(StringBuilder szBuffer, uint nBuffer, ref uint nBytesWritten) { return 0; }

        public uint ConnectVPN(Dictionary<string, string> connParams)
        {
            Connects.Add(connParams);
            TunnelUp = ConnectSucceeds;
            return 0;
        }

        public uint DisconnectVPN()
        {
            Disconnects++;
            TunnelUp = false;
            return 0;
        }

        public uint GetVPNTunnelStatus() { return TunnelUp ? 0u : 1u; }

        public uint GetConnectionStatus() { return (uint)(TunnelUp ? ReturnCodes.Vpn_Connect_Success : ReturnCodes.Vpn_ConnectFailed); }
    }

    /// <summary>
    /// The VPN assistant over a temporary active profile holding the user's VPN configuration,
    /// with a system bus (the System plug-in's var and message commands) as the bus it is loaded in.
    /// </summary>
    [Collection("ActiveProfile")]
    public class VPNAssistantTests : IDisposable
    {
        internal const string CiscoIPsecKey = @"SOFTWARE\Cisco Systems\VPN Client";
        private readonly TempActiveProfile _profile = new TempActiveProfile("9917");
        private readonly string _appPath = BusFixture.NewAppFolder();
        private readonly BusEngine _oldEngine = Bus.Bus.Instance.Engine;
        private readonly BusEngine _engine;

        public VPNAssistantTests()
        {
            _engine = BusFixture.NewSystemBus(_appPath);
            Bus.Bus.Instance.Engine = _engine;
        }

        public void Dispose()
        {
            Run("var /delete venueType");
            _engine.Dispose();
            Bus.Bus.Instance.Engine = _oldEngine;
            Directory.Delete(_appPath, true);
            _profile.Dispose();
        }

        private static void Configure(EnumVPNType vpnType, Action<IVPNConfig> options)
        {
            IVPNConfig config = VPNConfigManager.Instance.GetConfiguration(vpnType);
            options(config);
            Assert.True(VPNConfigManager.Instance.SaveConfiguration(config));
        }

        /// <summary>
        /// The assistant with a discovery file naming FakeVpnWrapper for Junos Pulse.
        /// </summary>
        private VPNAssistant NewAssistant()
        {
            string discovery = Path.Combine(_profile.Folder, "VPNDiscoveryConfiguration.xml");
            new XElement("VPNDiscoveryConfiguration", new XElement("SupportedVPNs", new XElement("WrapperDLL",
                new XElement("VPNClientName", "JunosPulse"),
                new XElement("WrapperFileName", typeof(FakeVpnWrapper).Assembly.Location),
                new XElement("WrapperClassType", typeof(FakeVpnWrapper).FullName)))).Save(discovery);
            return new VPNAssistant(discovery);
        }

        private int Execute(string command)
        {
            var output = new StringBuilder();
            return _engine.PluginManager.ExecuteCommand(command, ref output);
        }

        private string Run(string command)
        {
            var output = new StringBuilder();
            _engine.PluginManager.ExecuteCommand(command, ref output);
            return output.ToString().Trim();
        }

        private static int Command(Func<StringBuilder, int> command)
        {
            var output = new StringBuilder();
            return command(output);
        }

        [Fact]
        public void ThePluginLoadsUnderTheBusTakesTheSavedConfigurationAndConnectsThroughTheWrapperToTheVpnClient()
        {
            // The shipped manifest, loaded by the default policy.
            BusFixture.AddPlugins(_appPath, VPNAssistant.PluginId);
            _engine.PluginManager.LoadPlugins();
            Assert.Contains(_engine.PluginManager.GetServices(), s => s.Name == "sydeTix.VPNAssistant.VPNAssistant");
            Assert.Contains("sydeTix.VPNAssistant.HandleSysContextOperations", _engine.PluginManager.GetCommands().Select(c => c.FullName));
            Assert.Equal("false", Run("var /get vpnIntegrationEnabled"));

            // Saving the user's configuration has the plug-in reload it (015 runs Reload). The
            // Cisco IPsec client is installed (its registry key) but its program is not there.
            Configure(EnumVPNType.CiscoIPSec, c => c.VPNConfigGatewayOptions.DefaultDestination = "Office");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CiscoIPsecKey))
                key.SetValue("InstallPath", _profile.Folder);
            try
            {
                Assert.Equal(0, Execute("sydeTix.VPNAssistant.Reload"));
                Assert.Equal("true", Run("var /get vpnIntegrationEnabled"));

                var output = new StringBuilder();
                Assert.Equal((int)ReturnCodes.Vpn_ConnectFailed, _engine.PluginManager.ExecuteCommand("sydeTix.VPNAssistant.Connect", ref output));
                Assert.Equal("VpnConnectionStatus=Vpn_ConnectFailed", output.ToString());
                Assert.Equal("Disconnected", Run("var /get tunnelStatus"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(CiscoIPsecKey, false);
            }

            // The copy the Nortel wrapper has done in the system context.
            string source = Path.Combine(_profile.Folder, "NvcApi32.dll");
            File.WriteAllText(source, "api");
            Assert.Equal(0, Execute("sydeTix.VPNAssistant.HandleSysContextOperations VPNAssistant.CopyFiles," + source + "," + source + ".copy"));
            Assert.Equal("api", File.ReadAllText(source + ".copy"));
        }

        [Fact]
        public void ItConnectsOffTheOfficeRefusesToOnItAndTearsTheTunnelDownThere()
        {
            Configure(EnumVPNType.JunosPulse, c =>
            {
                c.VPNConfigConnectivityOptions.AutoTeardown = true;
                c.VPNConfigCorpNwOptions.VpnOnCorpNetwork = false;
            });
            using (VPNAssistant assistant = NewAssistant())
            {
                FakeVpnWrapper wrapper = FakeVpnWrapper.Last;
                Run("var /set venueType Home");
                Run("var /set selectedGatewayName gw2");
                Assert.Equal(0, Command(o => VPNAssistant.Connect("", ref o)));
                Assert.Equal("gw2", wrapper.Connects.Single()["SelectedDestination"]);
                Assert.Equal("Connected", Run("var /get tunnelStatus"));

                Run("var /set venueType Office");
                assistant.MonitorTunnel();
                Assert.Equal(1, wrapper.Disconnects);
                Assert.Equal("Disconnected", Run("var /get tunnelStatus"));

                Assert.Equal((int)ReturnCodes.Vpn_ConnectActionRejected, Command(o => VPNAssistant.Connect("", ref o)));
                Assert.Single(wrapper.Connects);
            }
        }

        [Fact]
        public void ALostTunnelIsReconnectedOnANetworkChangeUpToTheAttemptsButNotAfterADisconnect()
        {
            Configure(EnumVPNType.JunosPulse, c =>
            {
                c.VPNConfigConnectivityOptions.AutoReconnect = true;
                c.VPNConfigConnectivityOptions.NumberOfAttempts = 1;
                c.VPNConfigConnectivityOptions.TunnelMonitoring = true;
            });
            using (VPNAssistant assistant = NewAssistant())
            {
                FakeVpnWrapper wrapper = FakeVpnWrapper.Last;
                Assert.Equal(0, Command(o => VPNAssistant.Connect("", ref o)));

                wrapper.TunnelUp = false;
                wrapper.ConnectSucceeds = false;
                assistant.MonitorTunnel();
                Assert.Equal("Disconnected", Run("var /get tunnelStatus"));
                Command(o => VPNAssistant.OnMsgHandler("ConnManager.MsgConnected", ref o));
                Command(o => VPNAssistant.OnMsgHandler("ConnManager.MsgConnected", ref o));
                Assert.Equal(2, wrapper.Connects.Count);

                wrapper.ConnectSucceeds = true;
                Assert.Equal(0, Command(o => VPNAssistant.Connect("", ref o)));
                Assert.Equal(0, Command(o => VPNAssistant.Disconnect("", ref o)));
                Command(o => VPNAssistant.OnMsgHandler("ConnManager.MsgConnected", ref o));
                Assert.Equal(3, wrapper.Connects.Count);
            }
        }
    }

    /// <summary>
    /// Each VPN client wrapper's mapping of its client's states to the assistant's return codes,
    /// where the vendor's client is not installed. Not run beside the assistant's tests: both use
    /// the Cisco IPsec client's registry key and the wrappers' single instances.
    /// </summary>
    [Collection("ActiveProfile")]
    public class VPNWrapperTests
    {
        private static readonly uint Connected = (uint)ReturnCodes.Vpn_Connect_Success;
        private static readonly uint Failed = (uint)ReturnCodes.Vpn_ConnectFailed;
        private static readonly uint Unknown = (uint)ReturnCodes.Vpn_Unknown;

        [Fact]
        public void AnyConnectMapsTheClientsNoticesAndStatesOfAnAttempt()
        {
            AnyConnectAPIWrapper.AnyConnectAPIWrapper wrapper = AnyConnectAPIWrapper.AnyConnectAPIWrapper.AnyConnectWrapperInstance;
            Assert.True(wrapper.ParseInitialParameters(new Dictionary<string, string> { { "VpnClientConfiguration", "<VPNClient><CiscoAnyConnect><DefaultDestination>gw</DefaultDestination></CiscoAnyConnect></VPNClient>" } }));
            var credentials = new Dictionary<string, string> { { "UserName", "joe" }, { "UserPassword", "secret" } };

            // Without the client's COM library the call fails, and the attempt waits for the client.
            Assert.Equal(1u, wrapper.ConnectVPN(credentials));
            wrapper.NoticeNotificationHandler("Login failed", VpnApiLib.MessageType.MsgType_Error, true);
            Assert.Equal((uint)ReturnCodes.Vpn_AuthenticationFailed, wrapper.GetConnectionStatus());
            Assert.Equal(Unknown, wrapper.GetConnectionStatus());

            wrapper.ConnectVPN(credentials);
            wrapper.StateNotificationHandler(VpnApiLib.VPNState.CONNECTED, "Connected");
            Assert.Equal(Connected, wrapper.GetConnectionStatus());
            Assert.Equal(0u, wrapper.GetVPNTunnelStatus());
            wrapper.StateNotificationHandler(VpnApiLib.VPNState.DISCONNECTED, "Disconnected");
            Assert.Equal(1u, wrapper.GetVPNTunnelStatus());
        }

        [Fact]
        public void CiscoIPsecReadsTheTunnelFromTheClientsRegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(VPNAssistantTests.CiscoIPsecKey))
            {
                key.SetValue("InstallPath", Path.GetTempPath());
                key.SetValue("TunnelEstablished", 1, RegistryValueKind.DWord);
            }
            try
            {
                ManagedCiscoVPNWrapper wrapper = ManagedCiscoVPNWrapper.ManagedCiscoWrapperInstance;
                Assert.Equal(0u, wrapper.OnDLLInitialize());
                Assert.Equal(0u, wrapper.GetVPNTunnelStatus());
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(VPNAssistantTests.CiscoIPsecKey))
                    key.SetValue("TunnelEstablished", 0, RegistryValueKind.DWord);
                Assert.Equal(1u, wrapper.GetVPNTunnelStatus());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(VPNAssistantTests.CiscoIPsecKey, false);
            }
        }

        [Fact]
        public void JunosPulseWithoutItsClientFailsTheConnectAndReportsItOnce()
        {
            JunosPulseVPNWrapper wrapper = JunosPulseVPNWrapper.JunosPulseVPNWrapperInstance;
            Assert.True(wrapper.ParseInitialParameters(new Dictionary<string, string>()));
            Assert.NotEqual(0u, wrapper.OnDLLInitialize());

            Assert.Equal(1u, wrapper.ConnectVPN(new Dictionary<string, string>()));
            Assert.Equal(Failed, wrapper.GetConnectionStatus());
            Assert.Equal(Unknown, wrapper.GetConnectionStatus());
        }

        [Fact]
        public void NortelReportsTheStatesItsClientHandlersSetOnceAndWaitsWithoutAClient()
        {
            ManagedNortelVPNWrapper wrapper = ManagedNortelVPNWrapper.ManagedNortelWrapperInstance;
            Assert.True(wrapper.ParseInitialParameters(new Dictionary<string, string>()));
            Assert.Equal((uint)ERR_VPN.VPNAPI_NOT_INSTALLED, wrapper.OnDLLInitialize());

            ManagedNortelVPNWrapper.m_VPNConnectionStatus = (uint)CommonWrapper.VPNConnectionStatus.VPN_CONNECTED;
            Assert.Equal(Connected, wrapper.GetConnectionStatus());
            ManagedNortelVPNWrapper.m_VPNConnectionStatus = (uint)CommonWrapper.VPNConnectionStatus.VPN_ERROR_CONNECTION_FAILED;
            Assert.Equal(Failed, wrapper.GetConnectionStatus());
            Assert.Equal(Unknown, wrapper.GetConnectionStatus());

            Assert.Equal(0u, wrapper.ConnectVPN(new Dictionary<string, string>()));
            Assert.Equal((uint)ReturnCodes.Vpn_Start_Connecting, wrapper.GetConnectionStatus());
            wrapper.DisconnectVPN();
        }

        [Fact]
        public void OpswatFindsNoClientWithoutItsFrameworkAndReportsAnAuthenticationFailureOnce()
        {
            OpswatWrapper wrapper = OpswatWrapper.OpswatWrapperInstance;
            Assert.False(wrapper.ParseInitialParameters(new Dictionary<string, string>()));
            Assert.True(wrapper.ParseInitialParameters(new Dictionary<string, string> { { "VPNClientName", "NCP" } }));
            // The OESIS framework is not licensed here (OesisManager.Instance is null).
            Assert.Equal(1u, wrapper.OnDLLInitialize());

            OpswatWrapper.m_VPNConnectionStatus = (uint)EPEnums.RTRVPNStatus.ReasonAuthenticationFailed;
            Assert.Equal((uint)ReturnCodes.Vpn_AuthenticationFailed, wrapper.GetConnectionStatus());
            Assert.Equal(Unknown, wrapper.GetConnectionStatus());
        }

        [Fact]
        public void TheCustomClientNeedsBothCommandLinesAndReportsAFailureOnce()
        {
            ManagedCustomVPNWrapper wrapper = ManagedCustomVPNWrapper.ManagedCustomWrapperInstance;
            Assert.False(wrapper.ParseInitialParameters(new Dictionary<string, string> { { "VpnClientConfiguration", "<VPNClient><Custom><ConnectCLI>c:\\vpn\\go.exe</ConnectCLI><DisconnectCLI /></Custom></VPNClient>" } }));

            ManagedCustomVPNWrapper.m_VPNConnectionStatus = (uint)_VPN_CONNECTION_STATUS.VPN_CONNECT_FAILURE;
            Assert.Equal(Failed, wrapper.GetConnectionStatus());
            Assert.Equal(Unknown, wrapper.GetConnectionStatus());
        }

        [Fact]
        public void AnyConnectShutsEveryRunningCopyOfItsWindowDownBeforeItGoesOn()
        {
            string dir = Path.Combine(Path.GetTempPath(), "vpnui" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string program = Path.Combine(dir, "vpnui");
            File.Copy("/bin/sleep", program);
            var copies = new[] { Process.Start(program, "30"), Process.Start(program, "30") };
            try
            {
                var impl = new CiscoApiWrapperImpl(new sydeTix.Logger.AppLog("VPNT: "));
                MethodInfo shutdown = typeof(CiscoApiWrapperImpl).GetMethod("ShutdownCiscoApp", BindingFlags.NonPublic | BindingFlags.Instance);
                var call = System.Threading.Tasks.Task.Run(() => (bool)shutdown.Invoke(impl, null));
                Assert.True(call.Wait(5000), "still waiting for the second copy");
                Assert.True(call.Result);
                Assert.All(copies, p => Assert.True(p.WaitForExit(1000)));
            }
            finally
            {
                foreach (Process p in copies.Where(c => !c.HasExited))
                    p.Kill();
                Directory.Delete(dir, true);
            }
        }
    }
}
