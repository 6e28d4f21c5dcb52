using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.DSL.Events;
using sydeTix.DSLMediaHandler;
using sydeTix.EngineDefinitions;
using sydeTix.Ethernet;
using sydeTix.EthernetMediaHandler;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.GenericMediaHandler;
using sydeTix.MobilityService.Events;
using sydeTix.RasAdapter;
using sydeTix.RasAdapter.Interop;
using sydeTix.RasAdapter.RasDef;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// An active profile with the given Engine.xml, its data stores and configuration loaded as the
    /// engine starts them, and the engine events dispatched meanwhile.
    /// </summary>
    internal sealed class EngineProfile : IDisposable
    {
        private const string ProfileId = "MediaHandlerTest";
        private readonly string _profile = Path.Combine(Path.GetTempPath(), "media-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldActive = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active");
        private readonly string _oldAppDataPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
        private readonly int _oldState = ActivePath.GetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName);
        private readonly DataStoreManager _stores = new DataStoreManager();
        private readonly EngineEventLog _events;

        public EngineProfile(string engineXml)
        {
            string app = Directory.CreateDirectory(Path.Combine(_profile, "app")).FullName;
            string bin = Path.GetDirectoryName(typeof(EngineProfile).Assembly.Location);
            foreach (string file in new[] { "TemplateMobilityDB.db", "EngineMap.xml", "TemplateEngineUserPref.xml" })
            {
                File.Copy(Path.Combine(bin, file), Path.Combine(app, file));
            }
            File.Copy(Path.Combine(bin, "Profile", "Profile.xml"), Path.Combine(_profile, "Profile.xml"));
            File.WriteAllText(Path.Combine(_profile, "Engine.xml"), engineXml);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId)))
            {
                key.SetValue("Path", _profile);
            }
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath", bin);
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName, (int)EnumActivationState.Activated);

            _stores.RemoveAllStores();
            Assert.True(new InitDataStores(new sydeTix.Logger.AppLog("MHT: "), _stores).InitializeAllStores(app, _profile, string.Empty));
            ConfigManager.ConfigManagerInstance.Initialize();
            Assert.True(ConfigManager.ConfigManagerInstance.IsInitialized);

            _events = new EngineEventLog();
        }

        public void Dispose()
        {
            _events.Dispose();
            _stores.RemoveAllStores();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", _oldActive ?? string.Empty);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath", _oldAppDataPath ?? string.Empty);
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName, _oldState);
            Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId), false);
            Directory.Delete(_profile, true);
        }

        public List<T> Events<T>()
        {
            return _events.Events<T>();
        }

        public void Clear()
        {
            _events.Clear();
        }
    }

    /// <summary>
    /// Every engine event, recorded in the order it is dispatched.
    /// </summary>
    internal sealed class EngineEventLog : IDisposable
    {
        private readonly List<IMobilityEngineEvent> _events = new List<IMobilityEngineEvent>();

        public EngineEventLog()
        {
            MobilityEngineEventDispatcher.RegisterEvent(typeof(IMobilityEngineEvent), new AdapterTests.InlineContext(), new Action<IMobilityEngineEvent>(OnEvent));
        }

        public void Dispose()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(new Action<IMobilityEngineEvent>(OnEvent));
        }

        private void OnEvent(IMobilityEngineEvent evt)
        {
            lock (_events)
            {
                _events.Add(evt);
            }
        }

        public List<T> Events<T>()
        {
            lock (_events)
            {
                return _events.FindAll(e => e is T).ConvertAll(e => (T)(object)e);
            }
        }

        public void Clear()
        {
            lock (_events)
            {
                _events.Clear();
            }
        }
    }

    /// <summary>
    /// The DSL media handler over the RAS adapter, on a profile whose administrator names the DSL
    /// service. Listing RAS devices, phonebook entries and dialing are rasapi32's: here the test
    /// hands the PPPoE device over as the device watcher does, and plays RAS's dial callback and
    /// connection notifications.
    /// </summary>
    [Collection("ActiveProfile")]
    public class DSLTests : IDisposable
    {
        private const string ServiceName = "ExampleISP";

        private const string EngineXml =
            "<Engine><NetworkDirectory /><PolicyList /><Platforms><Windows /></Platforms>" +
            "<Connectivity><SupportedMedia><DSL><ServiceName>" + ServiceName + "</ServiceName></DSL></SupportedMedia><AutoConnect />" +
            "<NetworkDetection /></Connectivity>" +
            "<Authentication /><TokenAuthentication Enabled=\"no\" /><sydeTixServerInterface /><Filters /></Engine>";

        private readonly EngineProfile _profile = new EngineProfile(EngineXml);

        public void Dispose()
        {
            _profile.Dispose();
        }

        private static RASDeviceInfo PPPoEDevice()
        {
            RasDevice rasDevice = new RasDevice();
            rasDevice.DeviceType = "PPPoE";
            rasDevice.DeviceName = "WAN Miniport (PPPOE) " + Guid.NewGuid().ToString("N");
            RASDeviceInfo device = new RASDeviceInfo();
            device.Id = new AdapterId(rasDevice.DeviceName);
            device.FriendlyName = rasDevice.DeviceName;
            device.Description = rasDevice.DeviceName;
            device.Media = EnumMediaType.DSL;
            device.DeviceType = rasDevice.DeviceType;
            device.RASDevice = rasDevice;
            return device;
        }

        private List<string> LinkEvents(AdapterId adapter)
        {
            return _profile.Events<AbstractLinkEvent>().FindAll(e => e.AdapterGUID == adapter).ConvertAll(e => e.GetType().Name);
        }

        [Fact]
        public void DSLMediaHandlerReportsTheConfiguredServiceOfThePPPoEDeviceAndItsDialStopsAtRas()
        {
            DSLMediaHandler.DSLMediaHandler handler = new DSLMediaHandler.DSLMediaHandler();
            Assert.True(handler.Initialize());
            RASDeviceInfo device = PPPoEDevice();
            DSLAdapterManager manager = (DSLAdapterManager)handler.AdapterManager;
            manager.ProcessDeviceArrived(device);
            Assert.True(handler.StartUp());
            var handlers = AdapterTests.MediaHandlers(sydeTix.MobilityServiceMediaManager.MSMediaManager.GetInstance);
            try
            {
                GenericAdapter preferred;
                Assert.True(handler.GetPreferredAdapter(out preferred));
                DSLAdapter adapter = Assert.IsType<DSLAdapter>(preferred);

                // The device API reports the active adapter with its id, so it can be set active again
                handlers.Add(EnumMediaType.DSL, handler);
                DeviceInfo active;
                sydeTix.DeviceAPI.DeviceUtility devices = new sydeTix.DeviceAPI.DeviceUtility();
                Assert.True(devices.GetActiveDSLAdapter(out active));
                Assert.Equal(device.Id, active.Id);
                Assert.True(devices.SetActiveDSLAdapter(active));

                // The adapter's scans report its one network, named after the administrator's service
                Assert.True(AdapterTests.WaitFor(() => _profile.Events<DSLNetworksEvent>().Exists(e => null != e.OpenMobileNetworks), 40000));
                OpenMobileNetwork network = _profile.Events<DSLNetworksEvent>().Find(e => null != e.OpenMobileNetworks).OpenMobileNetworks[0];
                Assert.Equal(ServiceName, network.NetworkName);
                Assert.Equal(device.Id, network.DeviceID);
                Assert.True(_profile.Events<MediaHandlerNetworksAvailableEvent>().Exists(e => EnumMediaType.DSL == e.Media && 1 == e.NetworkCount));

                // Connecting: the link goes connecting, then writing the phonebook entry stops at rasapi32
                RasConnectParam connect = new RasConnectParam();
                connect.ServiceName = network.NetworkName;
                connect.UserId = "user@example.net";
                connect.Password = "secret";
                Assert.True(adapter.Connect(connect));
                Assert.True(AdapterTests.WaitFor(() => LinkEvents(device.Id).Contains("DSLConnectionErrorEvent")));
                Assert.Equal(new[] { "DSLConnectingEvent", "DSLConnectionErrorEvent" }, LinkEvents(device.Id).ToArray());
                DSLConnectionErrorEvent error = _profile.Events<DSLConnectionErrorEvent>().Find(e => e.AdapterGUID == device.Id);
                Assert.Equal(ServiceName, error.NetworkName);
                Assert.Equal("Ras entry could not created", error.ErrorMessage);
                Assert.False(adapter.IsConnected);
                Assert.True(AdapterTests.WaitFor(() => AdapterState.Idle == adapter.CurrentState));
            }
            finally
            {
                handlers.Remove(EnumMediaType.DSL);
                handler.UnInitialize(false);
                handler.Shutdown();
            }
            Assert.True(AdapterTests.WaitFor(() => _profile.Events<MediaHandlerShutdownEvent>().Exists(e => EnumMediaType.DSL == e.Media)));
        }

        /// <summary>
        /// RAS reports a dial's states to the adapter's callback: a connected state is a connected
        /// link; an error ends the dial, 691 (name and password refused) as a credential error and
        /// any other code as a connection error, kept as the failure reason. Outside a dial the
        /// callback asks RAS to stop. The watcher's notifications report links that change outside a
        /// dial; a connection seen while dialing is left to the callback.
        /// </summary>
        [Fact]
        public void DialCallbackStatesAndWatcherNotificationsBecomeDSLLinkEvents()
        {
            RASDeviceInfo device = PPPoEDevice();
            DSLAdapter dsl = new DSLAdapter(device);
            AbsRasAdapter ras = (AbsRasAdapter)typeof(DSLAdapter).GetField("_rasAdapter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dsl);
            FieldInfo dialing = typeof(AbsRasAdapter).GetField("_dialing", BindingFlags.NonPublic | BindingFlags.Instance);
            RasStructCommon.RasDialFunc2 callback = (RasStructCommon.RasDialFunc2)typeof(AbsRasAdapter)
                .GetField("_rasDialCallback", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ras);
            RasConnectionWatcher watcher = (RasConnectionWatcher)typeof(AbsRasAdapter)
                .GetField("_connectionWatcher", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ras);
            MethodInfo notify = typeof(RasConnectionWatcher).GetMethod("OnNotification", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.False(callback(0, 0, IntPtr.Zero, 0, RasConnectionState.Connected, 0, 0));

            dialing.SetValue(ras, true);
            Assert.True(callback(0, 0, IntPtr.Zero, 0, RasConnectionState.Authenticate, 0, 0));
            Assert.True(callback(0, 0, IntPtr.Zero, 0, RasConnectionState.Connected, 0, 0));
            Assert.False(callback(0, 0, IntPtr.Zero, 0, RasConnectionState.Authenticate, 691, 0));
            Assert.Equal(691, dsl.ConnectionFailureReasonCode);
            Assert.False((bool)dialing.GetValue(ras));

            dialing.SetValue(ras, true);
            Assert.False(callback(0, 0, IntPtr.Zero, 0, RasConnectionState.ConnectDevice, 651, 0));
            Assert.Equal(651, dsl.ConnectionFailureReasonCode);
            Assert.True(AdapterTests.WaitFor(() => 3 == LinkEvents(device.Id).Count));
            Assert.Equal(new[] { "DSLConnectedEvent", "CredentialErrorEvent", "DSLConnectionErrorEvent" }, LinkEvents(device.Id).ToArray());

            _profile.Clear();
            dialing.SetValue(ras, true);
            notify.Invoke(watcher, new object[] { RasConnectionState.Connected });
            dialing.SetValue(ras, false);
            notify.Invoke(watcher, new object[] { RasConnectionState.Connected });
            notify.Invoke(watcher, new object[] { RasConnectionState.Disconnected });
            Assert.True(AdapterTests.WaitFor(() => 4 == LinkEvents(device.Id).Count));
            Assert.Equal(new[] { "DSLLinkConnectedEvent", "DSLConnectedEvent", "DSLDisconnectingEvent", "DSLDisconnectedEvent" }, LinkEvents(device.Id).ToArray());
            Assert.Equal(0, dsl.ConnectionFailureReasonCode);

            // After a disconnect, callbacks of the ended dial are refused
            dialing.SetValue(ras, true);
            Assert.False(callback(0, 0, IntPtr.Zero, 0, RasConnectionState.Connected, 0, 0));
        }

        /// <summary>
        /// Each media's manager keeps its own adapters, and its selector stores its preferred
        /// adapter under its media: choosing a PPPoE device leaves the Ethernet choice alone, and a
        /// selector refuses an adapter that is not in its media's collection.
        /// </summary>
        [Fact]
        public void EachMediaKeepsItsOwnPreferredAdapter()
        {
            LANDeviceInfo wiredInfo = new LANDeviceInfo();
            wiredInfo.Id = new AdapterId(Guid.NewGuid());
            wiredInfo.FriendlyName = "Wired";
            wiredInfo.Description = "Wired";
            wiredInfo.Media = EnumMediaType.Ethernet;
            ENetAdapter wired = new ENetAdapter(wiredInfo);
            AdapterCollection wiredAdapters = new AdapterCollection();
            wiredAdapters.AddAdapter(wired);
            EthernetDeviceSelector ethernetSelector = new EthernetDeviceSelector(wiredAdapters);

            RASDeviceInfo pppoeInfo = PPPoEDevice();
            DSLAdapter pppoe = new DSLAdapter(pppoeInfo);
            AdapterCollection dslAdapters = new AdapterCollection();
            dslAdapters.AddAdapter(pppoe);
            DSLDeviceSelector dslSelector = new DSLDeviceSelector(dslAdapters);

            Assert.Same(wired, ethernetSelector.AutoSelectDevice(wiredAdapters.AdapterList));
            Assert.Same(pppoe, dslSelector.AutoSelectDevice(dslAdapters.AdapterList));
            Assert.True(wired.IsPreferred && pppoe.IsPreferred);
            Assert.Equal(wiredInfo.Id, ethernetSelector.GetPreferredDevice());
            Assert.Equal(pppoeInfo.Id, dslSelector.GetPreferredDevice());

            Assert.False(dslSelector.SetPreferredDevice(wiredInfo.Id));
            Assert.True(pppoe.IsPreferred);
            Assert.Equal(pppoeInfo.Id, dslSelector.GetPreferredDevice());
        }
    }
}
