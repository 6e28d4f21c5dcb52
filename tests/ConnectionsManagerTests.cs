using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.NetworkMonitor;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.galroLor;
using sydeTix.ConnPolicy;
using sydeTix.BasicStructs;
using sydeTix.AutoConnect;
using sydeTix.AdapterCommon;
using System.Reflection;
using System.Net.NetworkInformation;
using System.IO;
using System.Threading;
using sydeTix.Stubs.HotspotGateway;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.MobilityService.Events;
using sydeTix.NetworkServices;
using sydeTix.NetworkStructs;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The connections manager's engine tasks, as the engine starts them: network
    /// services (107), the network monitor (131), the connections manager (019) with auto-connect
    /// (097) and its hotspot logins, on an active profile.
    /// </summary>
    [Collection("ActiveProfile")]
    public class ConnectionsManagerTests
    {
        private static string EngineXml(string amIOnUrl, string amIOnResponse)
        {
            return "<Engine><NetworkDirectory /><PolicyList /><Platforms><Windows /></Platforms>" +
                "<Connectivity><SupportedMedia><WiFi /><Ethernet MNAATEnabled=\"no\" /></SupportedMedia><AutoConnect />" +
                "<NetworkDetection><NetworkRanking Enabled=\"yes\"><ContributorList>" +
                "<MediaType Weight=\"0.4\"><MediaList><Media Type=\"Ethernet\" Score=\"90\" /></MediaList></MediaType>" +
                "<SignalStrength Weight=\"0.2\"><SignalStrengthBars><Bar Min=\"0\" Max=\"100\" Score=\"80\">5</Bar></SignalStrengthBars></SignalStrength>" +
                "<ConnectionHistory Weight=\"0.3\"><InitialScore>10</InitialScore><Success>5</Success><Failure>20</Failure></ConnectionHistory>" +
                "<ProvisionerType Weight=\"0.1\"><ProvisionerList><Provisioner Name=\"Unknown\" Score=\"30\" /></ProvisionerList></ProvisionerType>" +
                "</ContributorList></NetworkRanking></NetworkDetection>" +
                "<AmIOn><UrlList><UrlEntry Url=\"" + amIOnUrl + "\" UserAgent=\"test\" ResponseSubstring=\"" + amIOnResponse + "\" /></UrlList></AmIOn>" +
                "</Connectivity><Authentication /><TokenAuthentication Enabled=\"no\" />" +
                "<sydeTixServerInterface><DialerIdServer><URL>" + amIOnUrl + "dialerid</URL></DialerIdServer></sydeTixServerInterface><Filters /></Engine>";
        }

        private static OpenMobileNetwork WiFi(string name)
        {
            return new OpenMobileNetwork(new WiFiNetwork { NetworkName = name, DeviceID = new BasicStructs.AdapterId(Guid.Empty) });
        }

        [Fact]
        public void NetworkServiceKeepsTheNetworksTheMediaReportAndAnnouncesTheOnesGone()
        {
            using (var profile = new EngineProfile(EngineXml("http://127.0.0.1:9/", "on")))
            {
                NetworkService.Instance.Start();
                try
                {
                    MobilityEngineEventDispatcher.DispatchEvent(new WiFiNetworksEvent(new List<OpenMobileNetwork> { WiFi("Cafe"), WiFi("Hotel") }));
                    Assert.True(AdapterTests.WaitFor(() => NetworkService.NetworkReporter.GetAllNetworks().Count == 2));
                    Assert.NotNull(NetworkService.NetworkReporter.GetNetwork("Hotel", EnumMediaType.WiFi));

                    MobilityEngineEventDispatcher.DispatchEvent(new WiFiNetworksEvent(new List<OpenMobileNetwork> { WiFi("Cafe") }));
                    Assert.True(AdapterTests.WaitFor(() => profile.Events<NetworkRemovedEvent>().Count == 1));
                    Assert.Equal("Hotel", profile.Events<NetworkRemovedEvent>()[0].NetworkId.NetworkName);
                    Assert.Equal(new[] { "Cafe" }, NetworkService.NetworkReporter.GetAllNetworks().Select(n => n.NetworkName));
                }
                finally
                {
                    NetworkService.Instance.Stop(true);
                }
            }
        }

        /// <summary>
        /// The engine tasks started in the engine's order, and the system's wired interface handed
        /// to the Ethernet media handler as its device watcher would (Windows' device
        /// notifications are not here).
        /// </summary>
        private sealed class Engine : IDisposable
        {
            private readonly sydeTix.MobilityServiceMediaManager.IMSMediaManager _media = sydeTix.MobilityServiceMediaManager.MSMediaManager.GetInstance;
            public readonly LANDeviceInfo Wired;

            public Engine()
            {
                ConnectionPolicy.GetInitializer.Start();
                NetworkService.Instance.Start();
                Assert.True(_media.Initialize());
                sydeTix.ConnectionsManager.ConnectionsManager.Instance.Start();
                AutoConnectTask.GetInitializer.Start();
                NetworkMonitorTask.Start();

                var handlers = AdapterTests.MediaHandlers(_media);
                Assert.True(AdapterTests.WaitFor(() => handlers.IsMediaHandlerInitialized(EnumMediaType.Ethernet), 20000));
                var ethernet = handlers.GetAllMediaHandlers().OfType<sydeTix.EthernetMediaHandler.EthernetMediaHandler>().First();
                NetworkInterface wired = NetworkInterface.GetAllNetworkInterfaces().First(ni => ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet && ni.OperationalStatus == OperationalStatus.Up);
                Wired = new LANDeviceInfo { Id = new AdapterId(wired.Id), FriendlyName = wired.Name, Description = wired.Description, Media = EnumMediaType.Ethernet, NetworkInterface = wired };
                ethernet.AdapterManager.GetType().GetMethod("ProcessDeviceArrived", new[] { typeof(GenericDeviceInfo[]) })
                    .Invoke(ethernet.AdapterManager, new object[] { new GenericDeviceInfo[] { Wired } });
            }

            public void Dispose()
            {
                NetworkMonitorTask.Stop();
                AutoConnectTask.GetInitializer.Stop(true);
                sydeTix.ConnectionsManager.ConnectionsManager.Instance.Uninitialize(true);
                _media.UnInitialize(true);
                NetworkService.Instance.Stop(true);
                ConnectionPolicy.GetInitializer.Stop(true);
            }
        }

        private static List<ConnectionState> Progress(EngineProfile profile)
        {
            var states = new List<ConnectionState>();
            foreach (var e in profile.Events<ConnProgressEvent>())
            {
                if (states.Count == 0 || states[states.Count - 1] != e.ConnectionState.Value) states.Add(e.ConnectionState.Value);
            }
            return states;
        }

        [Fact]
        public void EngineConnectsTheWiredNetworkOnceItsInternetCheckPassesAndReportsIt()
        {
            using (var trusted = new TrustedGateway("alice", "secret"))
            using (var profile = new EngineProfile(EngineXml(trusted.Gateway.ProbeUrl, HotspotGateway.ProbeResponse)))
            {
                SharedRtnServer.WriteConfig(ActivePath.GetActiveProfilePath());
                trusted.Gateway.LoggedIn = true;
                using (var engine = new Engine())
                {
                    Assert.True(AdapterTests.WaitFor(() => profile.Events<ConnectedEvent>().Count > 0, 30000));
                    Assert.Equal(new[] { ConnectionState.LinkSensed, ConnectionState.AcquiringIP, ConnectionState.CheckingAmIOn, ConnectionState.DetectingVenue, ConnectionState.Connected },
                        Progress(profile).ToArray());
                    Assert.Contains("GET " + HotspotGateway.ProbePath, trusted.Gateway.Requests);
                    Assert.True(AdapterTests.WaitFor(() => NetworkService.NetworkReporter.GetAllNetworks().Exists(n => n.Network.ConnectionState == ConnectionState.Connected)));

                    // the step reported to the RTN server, and the adapter's traffic monitored
                    Assert.True(SharedRtnServer.WaitForReport("S|Connected|Ethernet|"));
                    Assert.True(AdapterTests.WaitFor(() => profile.Events<AdapterMonitoringEvent>().Exists(e => e.AdapterGUID.Equals(engine.Wired.Id)), 15000));

                    // an open wired network is not disconnected on request
                    sydeTix.ConnectionsManager.ConnectionsManager.Instance.Disconnect(profile.Events<ConnectedEvent>()[0].NetworkId);
                    Assert.True(AdapterTests.WaitFor(() => profile.Events<PreDisconnectEvent>().Count > 0));
                    Thread.Sleep(1000);
                    Assert.Equal(ConnectionState.Connected, Progress(profile).Last());
                }
            }
        }

        [Fact]
        public void EngineHoldsAWiredNetworkWhoseInternetCheckFindsALogonPage()
        {
            using (var trusted = new TrustedGateway("alice", "secret"))
            using (var profile = new EngineProfile(EngineXml(trusted.Gateway.ProbeUrl, HotspotGateway.ProbeResponse)))
            using (new Engine())
            {
                // the check lands on the gateway's logon page: the link is up without internet, and
                // a wired link behind a logon page is secure Ethernet
                Assert.True(AdapterTests.WaitFor(() => profile.Events<SecureEthernetEvent>().Count > 0, 30000));
                Assert.Equal(new[] { ConnectionState.LinkSensed, ConnectionState.AcquiringIP, ConnectionState.CheckingAmIOn, ConnectionState.LinkConnected },
                    Progress(profile).ToArray());
                Assert.Single(profile.Events<LinkConnectedEvent>());
                Assert.Contains("GET " + HotspotGateway.ProbePath, trusted.Gateway.Requests);
                Assert.Empty(profile.Events<ConnectedEvent>());
                Assert.False(trusted.Gateway.LoggedIn);
            }
        }

        [Fact]
        public void ServerTestsOfTheConnectionsManagerReachTheConfiguredServers()
        {
            int gets = 0;
            var relayed = new List<string>();
            using (var server = new LocalWebServer(ctx => { Interlocked.Increment(ref gets); LocalWebServer.Reply(ctx, 200, "ok"); }))
            using (new EngineProfile(EngineXml(server.Url, "ok")))
            using (var pipe = new System.IO.Pipes.NamedPipeServerStream("omVerbosePipe", System.IO.Pipes.PipeDirection.In))
            {
                // the verbose lines go to the pipe the troubleshooting tool listens on
                var reader = new Thread(() =>
                {
                    pipe.WaitForConnection();
                    string line;
                    using (var lines = new StreamReader(pipe)) while ((line = lines.ReadLine()) != null) lock (relayed) relayed.Add(line);
                }) { IsBackground = true };
                reader.Start();
                string result = sydeTix.ConnectionsManager.ConnectionsManager.Instance.TestServers("false");
                reader.Join(5000);
                Assert.True("All Tests Completed" == result, string.Join("\n", relayed));
                Assert.Equal(2, gets);
                Assert.Contains("Testing  Server: " + server.Url + "dialerid. Requesting a GET", relayed);
                Assert.Equal("Please provide type information", sydeTix.ConnectionsManager.ConnectionsManager.Instance.TestServers("true proxy"));
            }
        }

        /// <summary>
        /// A disconnect reported for an adapter the manager holds no connection helper for (one
        /// already removed) is still reported as progress, and its handling stops at the missing
        /// helper.
        /// </summary>
        [Fact]
        public void ADisconnectOnAnAdapterWithoutAConnectionHelperIsReported()
        {
            var gone = new UniqueNetworkId(new AdapterId(Guid.NewGuid()), "Office", EnumMediaType.Ethernet);
            using (var events = new EngineEventLog())
            {
                typeof(sydeTix.ConnectionsManager.ConnectionsManager)
                    .GetMethod("ProcessStatusReportEvents", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(sydeTix.ConnectionsManager.AbstractConnectionStateProgressEvent) }, null)
                    .Invoke(sydeTix.ConnectionsManager.ConnectionsManager.Instance, new object[] { new sydeTix.ConnectionsManager.ConnectionStateEvent(gone, ConnectionState.Disconnected, null, true) });
                Assert.True(AdapterTests.WaitFor(() => events.Events<ConnProgressEvent>().Exists(e => e.NetworkId == gone && e.ConnectionState == ConnectionState.Disconnected)));
            }
        }

        [Fact]
        public void VenueDetectionWithoutAnAdapterFindsNoVenue()
        {
            sydeTix.ConnectionsManager.VenueInfo info;
            new sydeTix.ConnectionsManager.VenueDetection(new sydeTix.Logger.AppLog("Venue: ")).DetectVenue(null, "Office", out info);
            Assert.Null(info.Id);
        }

        /// <summary>
        /// Auto-connect's choice among the networks found, best first: the first WiFi network of a
        /// provider kind the settings allow, open to connect and auto-connect, not the one tried
        /// last, and not a smart-client hotspot while the registry says to leave those alone.
        /// </summary>
        [Fact]
        public void AutoConnectPicksTheBestAllowedWiFiNetwork()
        {
            var task = new AutoConnectTask("AutoConnectChoice");
            typeof(AutoConnectTask).GetProperty("AutoConnectToWiFiEnabled").GetSetMethod(true).Invoke(task, new object[] { true });
            var kinds = (List<EnumProviderType>)typeof(AutoConnectTask).GetField("_networkTypesToConnect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(task);
            kinds.AddRange(new[] { EnumProviderType.SYDETIX, EnumProviderType.PERSONAL });
            typeof(AutoConnectTask).GetField("_currentNetworkToAutoconnect", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, "Cafe");
            Func<string, EnumProviderType, OpenMobileNetwork> wifi = (name, kind) =>
            {
                var n = WiFi(name);
                n.NetworkProvider = kind;
                return n;
            };
            var noAuto = wifi("NoAuto", EnumProviderType.PERSONAL);
            noAuto.AllowAutoConnect = false;
            var hotspot = wifi("Hotspot", EnumProviderType.SYDETIX);
            hotspot.DirAuthMethod = "GIS";
            var networks = new List<OpenMobileNetwork>
            {
                new OpenMobileNetwork(new MBNetwork { NetworkName = "Carrier" }), wifi("Stranger", EnumProviderType.UNKNOWN),
                wifi("Cafe", EnumProviderType.SYDETIX), noAuto, hotspot, wifi("Home", EnumProviderType.PERSONAL)
            };
            MethodInfo choose = typeof(AutoConnectTask).GetMethod("GetNetworkForAutoConnect", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.Equal("Hotspot", ((OpenMobileNetwork)choose.Invoke(task, new object[] { networks, null })).NetworkName);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AutoConnect_IgnoreGIS", "True");
            try
            {
                Assert.Equal("Home", ((OpenMobileNetwork)choose.Invoke(task, new object[] { networks, null })).NetworkName);
            }
            finally
            {
                ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AutoConnect_IgnoreGIS", string.Empty);
            }
        }

        /// <summary>
        /// A connection found up without a request, on a network the network service does not
        /// list, is handled to its end, where the dialer id is asked for.
        /// </summary>
        [Fact]
        public void AnInheritedConnectionOnAnUnlistedNetworkIsHandledToItsEnd()
        {
            var asked = new List<string>();
            using (var server = new LocalWebServer(ctx => { lock (asked) asked.Add(ctx.Request.Url.AbsolutePath); LocalWebServer.Reply(ctx, 200, string.Empty); }))
            using (new EngineProfile(EngineXml(server.Url, "ok")))
            {
                var manager = sydeTix.ConnectionsManager.ConnectionsManager.Instance;
                var lan = new sydeTix.Ethernet.ENetAdapter(new LANDeviceInfo { Id = new AdapterId(Guid.NewGuid()), FriendlyName = "Test LAN", Media = EnumMediaType.Ethernet });
                var helpers = (Dictionary<AdapterId, sydeTix.ConnectionsManager.AdapterConnectionHelper>)typeof(sydeTix.ConnectionsManager.ConnectionsManager)
                    .GetField("_adapterCollection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
                MethodInfo modified = typeof(sydeTix.ConnectionsManager.ConnectionsManager).GetMethod("OnAdapterCollectionModified", BindingFlags.NonPublic | BindingFlags.Instance);
                lock (helpers) helpers.Add(lan.DeviceInfo.Id, new sydeTix.ConnectionsManager.AdapterConnectionHelper(lan, sydeTix.ConnectionsManager.AdapterConnectionHelper.AdapterCurrentStatus.DISCONNECTED, new sydeTix.Logger.AppLog("CM: ")));
                modified.Invoke(manager, null);
                try
                {
                    MethodInfo process = typeof(sydeTix.ConnectionsManager.ConnectionsManager)
                        .GetMethod("ProcessStatusReportEvents", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(sydeTix.ConnectionsManager.AbstractConnectionStateProgressEvent) }, null);
                    process.Invoke(manager, new object[] { new sydeTix.ConnectionsManager.ConnectionStateEvent(new UniqueNetworkId(lan.DeviceInfo.Id, "Unlisted", EnumMediaType.Ethernet), ConnectionState.Connected, null, true) });
                    lock (asked) Assert.Contains("/dialerid", asked);
                    // the disconnect drops the connected event the profiler keeps, which has no network id
                    process.Invoke(manager, new object[] { new sydeTix.ConnectionsManager.ConnectionStateEvent(new UniqueNetworkId(lan.DeviceInfo.Id, "Unlisted", EnumMediaType.Ethernet), ConnectionState.Disconnected, null, true) });
                    Assert.DoesNotContain(NetworkConnectionsProfiler.ConnectionsProfilerManager.Instance.GetConnectedEventList(), e => e.ConnectedAdapter == lan);
                }
                finally
                {
                    lock (helpers) helpers.Remove(lan.DeviceInfo.Id);
                    modified.Invoke(manager, null);
                }
            }
        }

        [Fact]
        public void TheReportingIdentityTakesTheRealmOnceTheMasterAccountHasOne()
        {
            using (new EngineProfile(EngineXml("http://127.0.0.1:9/", "on")))
            {
                string accounts = Path.Combine(ActivePath.GetActiveProfilePath(), "Accounts.xml");
                Func<string, string> master = attributes => "<Accounts><ProfileID>1</ProfileID><MasterAccount>Corp</MasterAccount><Account Name=\"Corp\">" +
                    "<DisplayText>Corp</DisplayText><Attributes><Username Type=\"static\"><DefaultValue>joe</DefaultValue></Username>" + attributes + "</Attributes></Account></Accounts>";
                try
                {
                    File.WriteAllText(accounts, master(string.Empty));
                    sydeTix.Shared.MultiUserAccount.MultiAccountMgr.Instance.ReloadAdminAccounts();
                    Assert.Equal("joe", sydeTix.ConnectionsManager.SqmIdentity.Instance.Value);

                    File.WriteAllText(accounts, master("<Domain><DefaultValue>CORP</DefaultValue></Domain>"));
                    sydeTix.Shared.MultiUserAccount.MultiAccountMgr.Instance.ReloadAdminAccounts();
                    Assert.Equal("joe@CORP", sydeTix.ConnectionsManager.SqmIdentity.Instance.Value);
                }
                finally
                {
                    File.Delete(accounts);
                    sydeTix.Shared.MultiUserAccount.MultiAccountMgr.Instance.ReloadAdminAccounts();
                }
            }
        }
    }
}
