using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using Microsoft.Win32;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineDefinitions;
using sydeTix.Ethernet;
using sydeTix.EthernetMediaHandler;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.GenericMediaHandler;
using sydeTix.MobilityService.Events;
using sydeTix.NetworkStructs;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The Ethernet media handler on an active profile whose engine configuration ranks networks:
    /// media Ethernet scores 90 (weight 0.4), signal bands 0-49 and 50-100 score 20 and 80 with 2
    /// and 5 bars (weight 0.2), a network without history scores 10 (weight 0.3) and an unknown
    /// provider 30 (weight 0.1).
    /// </summary>
    [Collection("ActiveProfile")]
    public class EthernetMediaHandlerTests : IDisposable
    {
        private const string ProfileId = "EthernetMediaHandlerTest";

        private const string EngineXml =
            "<Engine><NetworkDirectory /><PolicyList /><Platforms><Windows /></Platforms>" +
            "<Connectivity><SupportedMedia><Ethernet MNAATEnabled=\"no\" /></SupportedMedia><AutoConnect />" +
            "<NetworkDetection><NetworkRanking Enabled=\"yes\"><ContributorList>" +
            "<MediaType Weight=\"0.4\"><MediaList><Media Type=\"Ethernet\" Score=\"90\" /></MediaList></MediaType>" +
            "<SignalStrength Weight=\"0.2\"><SignalStrengthBars><Bar Min=\"0\" Max=\"49\" Score=\"20\">2</Bar>" +
            "<Bar Min=\"50\" Max=\"100\" Score=\"80\">5</Bar></SignalStrengthBars></SignalStrength>" +
            "<ConnectionHistory Weight=\"0.3\"><InitialScore>10</InitialScore><Success>5</Success><Failure>20</Failure></ConnectionHistory>" +
            "<ProvisionerType Weight=\"0.1\"><ProvisionerList><Provisioner Name=\"Personal\" Score=\"40\" />" +
            "<Provisioner Name=\"Unknown\" Score=\"30\" /></ProvisionerList></ProvisionerType>" +
            "</ContributorList></NetworkRanking></NetworkDetection></Connectivity>" +
            "<Authentication /><TokenAuthentication Enabled=\"no\" /><sydeTixServerInterface /><Filters /></Engine>";

        private readonly string _profile = Path.Combine(Path.GetTempPath(), "enet-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldActive = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active");
        private readonly string _oldAppDataPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
        private readonly int _oldState = ActivePath.GetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName);
        private readonly DataStoreManager _stores = new DataStoreManager();

        private readonly List<IMobilityEngineEvent> _events = new List<IMobilityEngineEvent>();

        public EthernetMediaHandlerTests()
        {
            string app = Directory.CreateDirectory(Path.Combine(_profile, "app")).FullName;
            string bin = Path.GetDirectoryName(typeof(EthernetMediaHandlerTests).Assembly.Location);
            foreach (string file in new[] { "TemplateMobilityDB.db", "EngineMap.xml", "TemplateEngineUserPref.xml" })
            {
                File.Copy(Path.Combine(bin, file), Path.Combine(app, file));
            }
            File.Copy(Path.Combine(bin, "Profile", "Profile.xml"), Path.Combine(_profile, "Profile.xml"));
            File.WriteAllText(Path.Combine(_profile, "Engine.xml"), EngineXml);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId)))
            {
                key.SetValue("Path", _profile);
            }
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath", bin);
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName, (int)EnumActivationState.Activated);

            _stores.RemoveAllStores();
            Assert.True(new InitDataStores(new sydeTix.Logger.AppLog("EMHT: "), _stores).InitializeAllStores(app, _profile, string.Empty));
            ConfigManager.ConfigManagerInstance.Initialize();
            Assert.True(ConfigManager.ConfigManagerInstance.IsInitialized);

            MobilityEngineEventDispatcher.RegisterEvent(typeof(MediaHandlerEvent), new AdapterTests.InlineContext(), new Action<MediaHandlerEvent>(OnEvent));
            MobilityEngineEventDispatcher.RegisterEvent(typeof(EthernetNetworksEvent), new AdapterTests.InlineContext(), new Action<EthernetNetworksEvent>(OnEvent));
        }

        public void Dispose()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(new Action<MediaHandlerEvent>(OnEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new Action<EthernetNetworksEvent>(OnEvent));
            _stores.RemoveAllStores();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", _oldActive ?? string.Empty);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath", _oldAppDataPath ?? string.Empty);
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName, _oldState);
            Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId), false);
            Directory.Delete(_profile, true);
        }

        private void OnEvent(IMobilityEngineEvent evt)
        {
            lock (_events)
            {
                _events.Add(evt);
            }
        }

        private List<T> Events<T>()
        {
            lock (_events)
            {
                return _events.FindAll(e => e is T).ConvertAll(e => (T)(object)e);
            }
        }

        private static OpenMobileNetwork FirstNetwork(List<EthernetNetworksEvent> events)
        {
            EthernetNetworksEvent withNetworks = events.FindLast(e => null != e.OpenMobileNetworks && e.OpenMobileNetworks.Count > 0);
            return null == withNetworks ? null : withNetworks.OpenMobileNetworks[0];
        }

        private readonly List<PreferredAdapterSelectedEvent> _preferredEvents = new List<PreferredAdapterSelectedEvent>();

        private void OnPreferredAdapterSelected(PreferredAdapterSelectedEvent evt)
        {
            lock (_preferredEvents)
            {
                _preferredEvents.Add(evt);
            }
        }

        private static ENetAdapter WiredAdapter(string name, bool external, DateTime arrival)
        {
            LANDeviceInfo device = new LANDeviceInfo();
            device.Id = new AdapterId(Guid.NewGuid());
            device.FriendlyName = name;
            device.Description = name;
            device.Media = EnumMediaType.Ethernet;
            device.IsExternal = external;
            device.ArrivalDateTime = arrival;
            return new ENetAdapter(device);
        }

        [Fact]
        public void PreferredAdapterIsAnExternalOrLaterOneAndStaysOnceChosen()
        {
            MobilityEngineEventDispatcher.RegisterEvent(typeof(PreferredAdapterSelectedEvent), new AdapterTests.InlineContext(),
                new Action<PreferredAdapterSelectedEvent>(OnPreferredAdapterSelected));
            try
            {
                DateTime t0 = DateTime.Now;
                ENetAdapter builtIn = WiredAdapter("Built-in", false, t0);
                ENetAdapter usb = WiredAdapter("USB", true, t0.AddSeconds(10));
                ENetAdapter laterBuiltIn = WiredAdapter("Docking", false, t0.AddSeconds(20));
                AdapterCollection adapters = new AdapterCollection();
                adapters.AddAdapter(builtIn);
                adapters.AddAdapter(usb);
                adapters.AddAdapter(laterBuiltIn);
                AbstractDeviceSelector selector = new AbstractDeviceSelector(EnumMediaType.Ethernet, adapters);

                // A later built-in adapter does not take over from an external one
                Assert.Same(usb, selector.AutoSelectDevice(adapters.AdapterList));
                Assert.True(usb.IsPreferred);
                Assert.False(builtIn.IsPreferred || laterBuiltIn.IsPreferred);
                Assert.True(AdapterTests.WaitFor(() => { lock (_preferredEvents) { return _preferredEvents.Count > 0; } }));
                lock (_preferredEvents)
                {
                    Assert.Single(_preferredEvents);
                    Assert.Equal(usb.DeviceInfo.Id, _preferredEvents[0].AdapterGUID);
                    Assert.Equal(EnumMediaType.Ethernet, _preferredEvents[0].MediaType);
                }

                // A newer external adapter arriving later leaves the chosen one preferred
                ENetAdapter newerUsb = WiredAdapter("USB 2", true, t0.AddSeconds(30));
                adapters.AddAdapter(newerUsb);
                Assert.Same(usb, selector.AutoSelectDevice(adapters.AdapterList));
                Assert.False(newerUsb.IsPreferred);
            }
            finally
            {
                MobilityEngineEventDispatcher.UnregisterEvent(new Action<PreferredAdapterSelectedEvent>(OnPreferredAdapterSelected));
            }
        }

        [Fact]
        public void EthernetMediaHandlerSelectsTheArrivedWiredAdapterAndRaisesItsScoredNetwork()
        {
            // The system's wired interface, as the device watcher hands an arrival to the adapter
            // manager (enumerating the system's adapters stops at Windows' network configuration)
            NetworkInterface wired = Array.Find(NetworkInterface.GetAllNetworkInterfaces(),
                ni => NetworkInterfaceType.Ethernet == ni.NetworkInterfaceType && OperationalStatus.Up == ni.OperationalStatus);
            Assert.NotNull(wired);
            LANDeviceInfo device = new LANDeviceInfo();
            device.Id = new AdapterId(wired.Id);
            device.FriendlyName = wired.Name;
            device.Description = wired.Description;
            device.Media = EnumMediaType.Ethernet;
            device.NetworkInterface = wired;

            EthernetMediaHandler.EthernetMediaHandler handler = new EthernetMediaHandler.EthernetMediaHandler();
            Assert.True(handler.Initialize());
            Assert.Equal(EnumMediaHandlerState.Initialized, handler.GetMediaHandlerState());
            Assert.True(handler.StartUp());
            try
            {
                handler.AdapterManager.GetType().GetMethod("ProcessDeviceArrived", new[] { typeof(GenericDeviceInfo[]) })
                    .Invoke(handler.AdapterManager, new object[] { new GenericDeviceInfo[] { device } });

                GenericAdapter preferred;
                Assert.True(handler.GetPreferredAdapter(out preferred));
                Assert.Equal(device.Id, preferred.DeviceInfo.Id);

                Assert.True(AdapterTests.WaitFor(() => null != FirstNetwork(Events<EthernetNetworksEvent>())));
                OpenMobileNetwork network = FirstNetwork(Events<EthernetNetworksEvent>());
                Assert.Equal(wired.Name, network.NetworkName);
                Assert.Equal(0.4 * 90, network.MediaTypeScore, 3);
                Assert.Equal(5, network.SignalStrengthBars);
                Assert.Equal(0.2 * 80, network.SignalStrengthScore, 3);
                Assert.Equal(0.3 * 10, network.HistoryScore, 3);
                Assert.Equal(0.1 * 30, network.ProvTypeScore, 3);

                Assert.True(AdapterTests.WaitFor(() => Events<MediaHandlerNetworksAvailableEvent>().Exists(e => e.NetworkCount == 1)));
                List<MediaHandlerDeviceEvent> arrivals = Events<MediaHandlerDeviceEvent>();
                Assert.Single(arrivals);
                Assert.Equal(EnumDeviceEvent.DeviceArrived, arrivals[0].DeviceEvent.DeviceEvent);
            }
            finally
            {
                handler.UnInitialize(false);
                handler.Shutdown();
            }
            Assert.True(AdapterTests.WaitFor(() => Events<MediaHandlerShutdownEvent>().Count > 0));
            List<string> handlerEvents = Events<MediaHandlerEvent>().FindAll(e => !(e is MediaHandlerNetworksAvailableEvent) && !(e is MediaHandlerDeviceEvent))
                .ConvertAll(e => e.Name);
            Assert.Equal(new[] { "MediaHandlerInitializedEvent", "MediaHandlerStartedEvent", "MediaHandlerUnInitializedEvent", "MediaHandlerShutdownEvent" }, handlerEvents.ToArray());
        }

        /// <summary>
        /// A network takes the score of the first configured signal band holding its strength,
        /// limits included; outside every band it scores nothing.
        /// </summary>
        [Fact]
        public void NetworksAreScoredByTheSignalBandTheirStrengthFallsIn()
        {
            NetworkList networks = new NetworkList();
            foreach (int strength in new[] { 49, 50, 150 })
            {
                EthernetNetwork network = new EthernetNetwork();
                network.NetworkName = "LAN " + strength;
                network.DeviceID = new AdapterId(Guid.NewGuid());
                network.SignalStrength = strength;
                networks.Add(network);
            }

            new EthernetNetworkCollector().CollectNetworks(networks);

            Assert.True(AdapterTests.WaitFor(() => null != FirstNetwork(Events<EthernetNetworksEvent>())));
            List<OpenMobileNetwork> scored = Events<EthernetNetworksEvent>().FindLast(e => null != e.OpenMobileNetworks).OpenMobileNetworks;
            Assert.Equal(new[] { 2, 5, 0 }, scored.ConvertAll(n => n.SignalStrengthBars).ToArray());
            Assert.Equal(0.2 * 20, scored[0].SignalStrengthScore, 3);
            Assert.Equal(0.2 * 80, scored[1].SignalStrengthScore, 3);
            Assert.Equal(0, scored[2].SignalStrengthScore, 3);
            Assert.True(AdapterTests.WaitFor(() => Events<MediaHandlerNetworksAvailableEvent>().Exists(e => e.NetworkCount == 3)));
        }
    }
}
