using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using NativeWifi;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.GenericMediaHandler;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;
using sydeTix.NetworkStructs;
using sydeTix.OCRConfigMgr;
using sydeTix.WiFi;
using sydeTix.WiFi.Events;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The Wi-Fi adapter (115) and media handler (161) over a wireless interface that plays
    /// wlanapi.dll's part, on an active profile whose engine configuration ranks Wi-Fi networks:
    /// media Wi-Fi scores 70 (weight 0.4), signal bands 0-49 and 50-100 score 20 and 80 with 2 and
    /// 5 bars (weight 0.2), no history 10 (weight 0.3), personal provider 40 and unknown 30 (weight
    /// 0.1).
    /// </summary>
    [Collection("ActiveProfile")]
    public class WiFiTests : IDisposable
    {
        private const string ProfileId = "WiFiTest";

        private const string EngineXml =
            "<Engine><NetworkDirectory /><PolicyList /><Platforms><Windows /></Platforms>" +
            "<Connectivity><SupportedMedia><WiFi MNAATEnabled=\"no\" /></SupportedMedia><AutoConnect />" +
            "<NetworkDetection><NetworkRanking Enabled=\"yes\"><ContributorList>" +
            "<MediaType Weight=\"0.4\"><MediaList><Media Type=\"WiFi\" Score=\"70\" /></MediaList></MediaType>" +
            "<SignalStrength Weight=\"0.2\"><SignalStrengthBars><Bar Min=\"0\" Max=\"49\" Score=\"20\">2</Bar>" +
            "<Bar Min=\"50\" Max=\"100\" Score=\"80\">5</Bar></SignalStrengthBars></SignalStrength>" +
            "<ConnectionHistory Weight=\"0.3\"><InitialScore>10</InitialScore><Success>5</Success><Failure>20</Failure></ConnectionHistory>" +
            "<ProvisionerType Weight=\"0.1\"><ProvisionerList><Provisioner Name=\"Personal\" Score=\"40\" />" +
            "<Provisioner Name=\"Unknown\" Score=\"30\" /></ProvisionerList></ProvisionerType>" +
            "</ContributorList></NetworkRanking></NetworkDetection></Connectivity>" +
            "<Authentication /><TokenAuthentication Enabled=\"no\" /><sydeTixServerInterface /><Filters /></Engine>";

        private readonly string _profile = Path.Combine(Path.GetTempPath(), "wifi-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldActive = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active");
        private readonly string _oldAppDataPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
        private readonly int _oldState = ActivePath.GetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName);
        private readonly DataStoreManager _stores = new DataStoreManager();
        private readonly List<IMobilityEngineEvent> _events = new List<IMobilityEngineEvent>();

        public WiFiTests()
        {
            string app = Directory.CreateDirectory(Path.Combine(_profile, "app")).FullName;
            string bin = Path.GetDirectoryName(typeof(WiFiTests).Assembly.Location);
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
            Assert.True(new InitDataStores(new AppLog("WiFiT: "), _stores).InitializeAllStores(app, _profile, string.Empty));
            ConfigManager.ConfigManagerInstance.Initialize();

            MobilityEngineEventDispatcher.RegisterEvent(typeof(IMobilityEngineEvent), new AdapterTests.InlineContext(), new Action<IMobilityEngineEvent>(OnEvent));
        }

        public void Dispose()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(new Action<IMobilityEngineEvent>(OnEvent));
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
                return _events.OfType<T>().ToList();
            }
        }

        /// <summary>
        /// A wireless interface as wlanapi.dll shows it: its state, the networks it sees and the
        /// notifications it raises, with their data in native memory.
        /// </summary>
        private class WirelessInterface : IWlanInterface
        {
            public event WlanClient.WlanInterface.WlanNotificationEventHandler WlanNotification;
            public event WlanClient.WlanInterface.WlanConnectionNotificationEventHandler WlanConnectionNotification;

            public readonly List<Wlan.WlanAvailableNetwork> Networks = new List<Wlan.WlanAvailableNetwork>();
            public int Scans;

            public Guid InterfaceGuid { get; set; }
            public string InterfaceDescription { get { return "Test Wireless"; } }
            public NetworkInterface NetworkInterface { get { return null; } }
            public Wlan.WlanInterfaceState InterfaceState { get; set; }
            public Wlan.WlanConnectionAttributes CurrentConnection { get; set; }
            public Wlan.WlanPhyRadioState[] RadioState { get { return new Wlan.WlanPhyRadioState[0]; } }

            public void SetClient(WlanClient client) { }
            public void Scan() { Scans++; }
            public void Scan(string ssid) { Scans++; }
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags) { return Networks.ToArray(); }
            public Wlan.WlanProfileInfo[] GetProfiles() { return new Wlan.WlanProfileInfo[0]; }
            public string GetProfileXml(string profileName, out Wlan.WlanProfileFlags flags) { throw new System.ComponentModel.Win32Exception(1168); }
            /// The Win32 error with which the profile store refuses a profile; 0 takes it
            public int ProfileError;
            public Wlan.WlanReasonCode SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                if (0 != ProfileError) throw new System.ComponentModel.Win32Exception(ProfileError);
                return Wlan.WlanReasonCode.Success;
            }
            public Wlan.WlanReasonCode SetProfileEapXmlUserData(Wlan.WlanProfileFlags flags, string profileName, string eapXmlUserData) { return Wlan.WlanReasonCode.Success; }
            public void DeleteProfile(string profileName) { }
            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile, Wlan.WlanConnectionFlags flags) { }
            public void Disconnect() { }
            public void SetRadioState(Wlan.Dot11RadioState state) { }

            public static Wlan.Dot11Ssid Ssid(string name)
            {
                Wlan.Dot11Ssid ssid = new Wlan.Dot11Ssid { SSIDLength = (uint)name.Length, SSID = new byte[32] };
                Encoding.ASCII.GetBytes(name).CopyTo(ssid.SSID, 0);
                return ssid;
            }

            public void See(string name, uint signal, Wlan.Dot11AuthAlgorithm auth, Wlan.Dot11CipherAlgorithm cipher)
            {
                Networks.Add(new Wlan.WlanAvailableNetwork
                {
                    dot11Ssid = Ssid(name), dot11BssType = Wlan.Dot11BssType.Infrastructure, networkConnectable = true,
                    wlanSignalQuality = signal, securityEnabled = Wlan.Dot11CipherAlgorithm.None != cipher,
                    dot11DefaultAuthAlgorithm = auth, dot11DefaultCipherAlgorithm = cipher, dot11PhyTypes = new int[8]
                });
            }

            /// Raises an ACM notification, with connection data for the network when one is named
            public void Raise(Wlan.WlanNotificationCodeAcm code, string network = null)
            {
                Wlan.WlanNotificationData data = new Wlan.WlanNotificationData
                {
                    notificationSource = Wlan.WlanNotificationSource.ACM, notificationCode = (int)code, interfaceGuid = InterfaceGuid
                };
                if (null == network)
                {
                    WlanNotification(data);
                    return;
                }
                Wlan.WlanConnectionNotificationData connection = new Wlan.WlanConnectionNotificationData
                {
                    profileName = network, dot11Ssid = Ssid(network), dot11BssType = Wlan.Dot11BssType.Infrastructure,
                    wlanReasonCode = Wlan.WlanReasonCode.Success
                };
                data.dataSize = Marshal.SizeOf(connection);
                data.dataPtr = Marshal.AllocHGlobal(data.dataSize);
                try
                {
                    Marshal.StructureToPtr(connection, data.dataPtr, false);
                    WlanNotification(data);
                    WlanConnectionNotification(data, connection);
                }
                finally
                {
                    Marshal.FreeHGlobal(data.dataPtr);
                }
            }
        }

        /// <summary>
        /// A Wi-Fi adapter on the wireless interface, attached as the media handler attaches it;
        /// its interface is the machine's loopback one, so an address is there to acquire.
        /// </summary>
        private WifiAdapter StartAdapter(WirelessInterface wireless)
        {
            LANDeviceInfo device = new LANDeviceInfo();
            device.Id = new AdapterId(Guid.NewGuid());
            device.FriendlyName = "Test Wi-Fi";
            device.Description = wireless.InterfaceDescription;
            device.Media = EnumMediaType.WiFi;
            device.NetworkInterface = Array.Find(NetworkInterface.GetAllNetworkInterfaces(), ni => NetworkInterfaceType.Loopback == ni.NetworkInterfaceType &&
                ni.GetIPProperties().UnicastAddresses.Any(a => AddressFamily.InterNetwork == a.Address.AddressFamily));
            Assert.NotNull(device.NetworkInterface);
            wireless.InterfaceGuid = device.Id.Guid;
            wireless.InterfaceState = Wlan.WlanInterfaceState.Disconnected;

            NativeWifiContext context = new NativeWifiContext(device);
            // The notifier is chosen by the OS major version, which Mono takes from the kernel:
            // the context gets the one of Windows Vista and later, whatever the machine
            object translator = typeof(NativeWifiContext).GetField("_translator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context);
            typeof(WLANEventTranslator).GetField("wlanNotfier", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(translator, new VistaWLANNotifier());
            Assert.Equal(EnumErrorCode.ERROR_SUCCESS, context.Attach(wireless));
            return (WifiAdapter)typeof(WifiAdapter).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(INativeWifiContext), typeof(GenericDeviceInfo), typeof(IAppLog) }, null)
                .Invoke(new object[] { context, device, new AppLog("WiFiT: ") });
        }

        /// <summary>
        /// The engine's media manager, and with connections its connection policy, network service
        /// and connections manager, started in the engine's order; the Wi-Fi adapter on the
        /// wireless interface is handed to the Wi-Fi media handler and announced as its adapter
        /// manager announces a device that arrives (wlanapi.dll lists no interface here).
        /// </summary>
        private sealed class WiFiEngine : IDisposable
        {
            private readonly sydeTix.MobilityServiceMediaManager.IMSMediaManager _media = sydeTix.MobilityServiceMediaManager.MSMediaManager.GetInstance;
            private readonly bool _connections;
            private readonly WiFiTests _test;
            public readonly WiFiMediaHandler.WiFiAdapterManager Manager;
            public readonly WifiAdapter Adapter;

            public WiFiEngine(WiFiTests test, WirelessInterface wireless, bool connections)
            {
                _test = test;
                _connections = connections;
                if (connections)
                {
                    // the profile's master account, which holds no user name or password
                    File.WriteAllText(Path.Combine(test._profile, "Accounts.xml"), "<Accounts><ProfileID>1</ProfileID><MasterAccount>Master</MasterAccount>" +
                        "<Account Name=\"Master\"><DisplayText>Master</DisplayText><Attributes /></Account></Accounts>");
                    sydeTix.Shared.MultiUserAccount.MultiAccountMgr.Instance.ReloadAdminAccounts();
                    sydeTix.ConnPolicy.ConnectionPolicy.GetInitializer.Start();
                    sydeTix.NetworkServices.NetworkService.Instance.Start();
                }
                Assert.True(_media.Initialize());
                if (connections)
                {
                    sydeTix.ConnectionsManager.ConnectionsManager.Instance.Start();
                }
                var handlers = AdapterTests.MediaHandlers(_media);
                Assert.True(AdapterTests.WaitFor(() => handlers.IsMediaHandlerInitialized(EnumMediaType.WiFi), 20000));
                Manager = (WiFiMediaHandler.WiFiAdapterManager)handlers.GetAllMediaHandlers().OfType<WiFiMediaHandler.WiFiMediaHandler>().First().AdapterManager;
                Adapter = test.StartAdapter(wireless);
                Manager.AvailableAdapters.AddAdapter(Adapter);
                Assert.True(Manager.SetPreferredAdapter(Adapter.DeviceInfo.Id));
                Adapter.Attach();
                var arrived = new DeviceEventArg { DeviceEvent = EnumDeviceEvent.DeviceArrived, DeviceGUID = Adapter.DeviceInfo.Id, DeviceInfo = Adapter.DeviceInfo };
                MobilityEngineEventDispatcher.DispatchEvent(new MediaHandlerDeviceEvent(EnumMediaType.WiFi, arrived));
                Assert.True(AdapterTests.WaitFor(() => 1 == wireless.Scans, 20000), "scans " + wireless.Scans);
                wireless.Raise(Wlan.WlanNotificationCodeAcm.ScanComplete);
            }

            /// The user's connect to a network the adapter sees, up to the link being requested
            public UniqueNetworkId Connect(string name)
            {
                Assert.True(AdapterTests.WaitFor(() => null != sydeTix.NetworkServices.NetworkService.NetworkReporter.GetNetwork(name, EnumMediaType.WiFi), 20000));
                UniqueNetworkId network = sydeTix.NetworkServices.NetworkService.NetworkReporter.GetNetwork(name, EnumMediaType.WiFi).GetUniqueNetworkId();
                sydeTix.ConnectionsManager.ConnectionsManager.Instance.Connect(network, AuthenticationMethod.Any);
                Assert.True(AdapterTests.WaitFor(() => _test.Events<ConnProgressEvent>().Any(e => ConnectionState.LinkConnecting == e.ConnectionState), 20000));
                return network;
            }

            public void Dispose()
            {
                Adapter.StopScanning();
                if (_connections)
                {
                    sydeTix.ConnectionsManager.ConnectionsManager.Instance.Uninitialize(true);
                }
                _media.UnInitialize(true);
                if (_connections)
                {
                    sydeTix.NetworkServices.NetworkService.Instance.Stop(true);
                    sydeTix.ConnPolicy.ConnectionPolicy.GetInitializer.Stop(true);
                    File.Delete(Path.Combine(_test._profile, "Accounts.xml"));
                    sydeTix.Shared.MultiUserAccount.MultiAccountMgr.Instance.ReloadAdminAccounts();
                }
            }
        }

        private List<string> LinkEvents(AdapterId adapter)
        {
            return Events<AbstractLinkEvent>().Where(e => e.AdapterGUID == adapter).Select(e => e.Name).ToList();
        }

        [Fact]
        public void WiFiAdapterStateMachineFollowsWlanNotifications()
        {
            WirelessInterface wireless = new WirelessInterface();
            wireless.See("Cafe", 80, Wlan.Dot11AuthAlgorithm.RSNAPSK, Wlan.Dot11CipherAlgorithm.CCMP);
            WifiAdapter adapter = StartAdapter(wireless);
            Assert.Equal(EnumErrorCode.ERROR_SUCCESS, adapter.Attach());
            try
            {
                // Startup finds no link and scans
                Assert.True(AdapterTests.WaitFor(() => adapter.CurrentState == AdapterState.Scanning), "state " + adapter.CurrentState);
                Assert.True(AdapterTests.WaitFor(() => 1 == wireless.Scans), "scans " + wireless.Scans);

                wireless.Raise(Wlan.WlanNotificationCodeAcm.ScanComplete);
                Assert.True(AdapterTests.WaitFor(() => adapter.CurrentState == AdapterState.Idle), "state " + adapter.CurrentState);
                Assert.True(AdapterTests.WaitFor(() => Events<WifiNetworksAvailableEvent>().Any(e => null != e.WifiNetworkList && 1 == e.WifiNetworkList.Count)));

                wireless.Raise(Wlan.WlanNotificationCodeAcm.ConnectionStart, "Cafe");
                Assert.True(AdapterTests.WaitFor(() => adapter.CurrentState == AdapterState.LinkConnecting), "state " + adapter.CurrentState);

                wireless.InterfaceState = Wlan.WlanInterfaceState.Connected;
                wireless.Raise(Wlan.WlanNotificationCodeAcm.ConnectionComplete, "Cafe");
                Assert.True(AdapterTests.WaitFor(() => adapter.CurrentState == AdapterState.LinkConnected), "state " + adapter.CurrentState);

                wireless.InterfaceState = Wlan.WlanInterfaceState.Disconnected;
                wireless.Raise(Wlan.WlanNotificationCodeAcm.Disconnected, "Cafe");
                Assert.True(AdapterTests.WaitFor(() => adapter.CurrentState == AdapterState.Idle), "state " + adapter.CurrentState);

                Assert.True(AdapterTests.WaitFor(() => LinkEvents(adapter.DeviceInfo.Id).Contains("LinkDisconnected")));
                Assert.Equal(new[] { "LinkConnecting", "AcquiringIP", "LinkConnected", "LinkDisconnected" }, LinkEvents(adapter.DeviceInfo.Id).ToArray());
            }
            finally
            {
                adapter.StopScanning();
                adapter.Detach();
            }
        }

        [Fact]
        public void WiFiAdapterStateMachineRefusesEventsItsTableDoesNotAllow()
        {
            WirelessInterface wireless = new WirelessInterface();
            WifiAdapter adapter = StartAdapter(wireless);
            adapter.Attach();
            try
            {
                Assert.True(AdapterTests.WaitFor(() => adapter.CurrentState == AdapterState.Scanning), "state " + adapter.CurrentState);
                wireless.Raise(Wlan.WlanNotificationCodeAcm.ScanComplete);
                Assert.True(AdapterTests.WaitFor(() => adapter.CurrentState == AdapterState.Idle), "state " + adapter.CurrentState);

                // Idle has no transition for a connected link or a failed connection, and another
                // adapter's connecting link is not this machine's event
                MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterLinkConnectedEvent(adapter.DeviceInfo.Id));
                MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterConnectionFailureEvent(adapter.DeviceInfo.Id));
                MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterLinkConnectingEvent(new AdapterId(Guid.NewGuid())));
                System.Threading.Thread.Sleep(500);

                Assert.Equal(AdapterState.Idle, adapter.CurrentState);
                Assert.Empty(LinkEvents(adapter.DeviceInfo.Id));
            }
            finally
            {
                adapter.StopScanning();
                adapter.Detach();
            }
        }

        [Fact]
        public void WiFiMediaHandlerScoresTheNetworksItsPreferredAdapterReports()
        {
            WiFiMediaHandler.WiFiMediaHandler handler = new WiFiMediaHandler.WiFiMediaHandler();
            Assert.True(handler.Initialize());
            Assert.True(handler.StartUp());
            try
            {
                // The system's adapters are listed through wlanapi.dll, which is not here
                GenericAdapter preferred;
                Assert.False(handler.GetPreferredAdapter(out preferred));

                WirelessInterface wireless = new WirelessInterface();
                wireless.See("Strong", 90, Wlan.Dot11AuthAlgorithm.RSNAPSK, Wlan.Dot11CipherAlgorithm.CCMP);
                wireless.See("Weak", 30, Wlan.Dot11AuthAlgorithm.Open, Wlan.Dot11CipherAlgorithm.None);
                wireless.See("Strong", 60, Wlan.Dot11AuthAlgorithm.RSNAPSK, Wlan.Dot11CipherAlgorithm.CCMP);
                WifiAdapter adapter = StartAdapter(wireless);
                ((AbstractAdapterManager)handler.AdapterManager).AvailableAdapters.AddAdapter(adapter);
                Assert.True(handler.AdapterManager.SetPreferredAdapter(adapter.DeviceInfo.Id));
                adapter.Attach();

                Assert.True(AdapterTests.WaitFor(() => Events<WiFiNetworksEvent>().Any(e => null != e.OpenMobileNetworks && 2 == e.OpenMobileNetworks.Count)));
                List<OpenMobileNetwork> scored = Events<WiFiNetworksEvent>().Last(e => null != e.OpenMobileNetworks).OpenMobileNetworks;
                OpenMobileNetwork strong = scored.Single(n => "Strong" == n.NetworkName);
                OpenMobileNetwork weak = scored.Single(n => "Weak" == n.NetworkName);
                // One entry per name, with the strongest signal seen
                Assert.Equal(90, strong.Network.SignalStrength);
                Assert.Equal(WifiUtils.SEC_BIT_PSK_AES_11i, ((WiFiNetwork)strong.Network).SecurityType);
                Assert.Equal(0.4 * 70, strong.MediaTypeScore, 3);
                Assert.Equal(5, strong.SignalStrengthBars);
                Assert.Equal(0.2 * 80, strong.SignalStrengthScore, 3);
                Assert.Equal(2, weak.SignalStrengthBars);
                Assert.Equal(0.2 * 20, weak.SignalStrengthScore, 3);
                Assert.Equal(0.3 * 10, weak.HistoryScore, 3);
                Assert.Equal(EnumProviderType.UNKNOWN, weak.NetworkProvider);
                Assert.Equal(0.1 * 30, weak.ProvTypeScore, 3);
                Assert.True(AdapterTests.WaitFor(() => Events<MediaHandlerNetworksAvailableEvent>().Any(e => EnumMediaType.WiFi == e.Media && 2 == e.NetworkCount)));

                adapter.StopScanning();
                adapter.Detach();
            }
            finally
            {
                handler.UnInitialize(false);
                handler.Shutdown();
            }
        }

        [Fact]
        public void AWiFiNetworkWaitingForItsKeyAsksTheUserForIt()
        {
            WirelessInterface wireless = new WirelessInterface();
            wireless.See("Cafe", 80, Wlan.Dot11AuthAlgorithm.RSNAPSK, Wlan.Dot11CipherAlgorithm.CCMP);
            using (WiFiEngine engine = new WiFiEngine(this, wireless, true))
            {
                UniqueNetworkId cafe = engine.Connect("Cafe");
                // the machine's own event for a link that needs a key, as its link step posts it
                // when the adapter has no profile for the network
                var helper = ((sydeTix.ConnectionsManager.ConnectionsManager)sydeTix.ConnectionsManager.ConnectionsManager.Instance).GetAdapterConnectionHelper(cafe.AdapterId);
                helper.ConnectionSM.PostEvent((IMobilityEngineEvent)Activator.CreateInstance(
                    typeof(sydeTix.ConnectionsManager.WifiConnectionStateMachine).GetNestedType("_WiFiNetworkKeyRequiredEvent", BindingFlags.NonPublic)));

                Assert.True(AdapterTests.WaitFor(() => Events<NetworkKeyRequiredEvent>().Count > 0, 20000));
                Assert.Equal("Cafe", Events<NetworkKeyRequiredEvent>()[0].NetworkId.NetworkName);
                Assert.Equal(sydeTix.ConnectionsManager.AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_KEY, helper.CurrentConnStatus);
            }
        }

        [Fact]
        public void ACampusNetworkThatRefusesTheCredentialsAsksTheUserForThem()
        {
            CampusConMethod method;
            CampusNetworkProfile campus = AddCampusNetwork(out method);
            WirelessInterface wireless = new WirelessInterface();
            wireless.See("CampusNet", 80, Wlan.Dot11AuthAlgorithm.RSNA, Wlan.Dot11CipherAlgorithm.CCMP);
            try
            {
                using (WiFiEngine engine = new WiFiEngine(this, wireless, true))
                {
                    engine.Connect("CampusNet");
                    wireless.Raise(Wlan.WlanNotificationCodeAcm.ConnectionStart, "CampusNet");
                    Assert.True(AdapterTests.WaitFor(() => Events<ConnProgressEvent>().Any(e => ConnectionState.LinkSensed == e.ConnectionState), 20000));

                    // the 802.1X result that Windows reports for a wrong or missing user name and
                    // password, as the adapter's notifier hands it on
                    engine.Adapter.NotifyMe(new WiFiNotifyData { NotifyCode = (int)EnumNetworkEventType.sydeTix_Media_CampusNetwork_WrongCredential_Event, SSID = "CampusNet" });
                    Assert.True(AdapterTests.WaitFor(() => Events<CredentialsRequiredEvent>().Count > 0, 20000));
                    Assert.Equal("Master", Events<CredentialsRequiredEvent>()[0].AccountName);
                }
            }
            finally
            {
                CampusNetworkConfigMgr.Instance.DeleteCampusWiFiNetwork(campus);
                CampusNetworkConfigMgr.Instance.DeleteCampusConMethod(method.Name);
            }
        }

        [Fact]
        public void ACampusProfileThatWindowsRefusesFailsTheLink()
        {
            CampusConMethod method;
            CampusNetworkProfile campus = AddCampusNetwork(out method);
            // the profile store refuses the XML as a bad profile (ERROR_BAD_PROFILE)
            WirelessInterface wireless = new WirelessInterface { ProfileError = 1206 };
            WifiAdapter adapter = StartAdapter(wireless);
            try
            {
                WiFiNetwork network = new WiFiNetwork { NetworkName = "CampusNet", Is8021x = true, SecurityType = WifiUtils.getSecurityType(Wlan.Dot11AuthAlgorithm.RSNA, Wlan.Dot11CipherAlgorithm.CCMP, true) };
                Assert.NotEqual(EnumErrorCode.ERROR_SUCCESS, adapter.Link(network, new UserInfo { UserName = "student", Password = "secret" }));
            }
            finally
            {
                CampusNetworkConfigMgr.Instance.DeleteCampusWiFiNetwork(campus);
                CampusNetworkConfigMgr.Instance.DeleteCampusConMethod(method.Name);
            }
        }

        [Fact]
        public void AnSsidWithAZeroByteIsReadWithoutIt()
        {
            Assert.Equal("Cafe", new WLANConnectEventData { SSID = "Ca\0fe" }.SSID);

            WirelessInterface wireless = new WirelessInterface();
            wireless.See("Ca\0fe", 80, Wlan.Dot11AuthAlgorithm.Open, Wlan.Dot11CipherAlgorithm.None);
            WifiAdapter adapter = StartAdapter(wireless);
            NetworkList networks = null;
            Assert.Equal(EnumErrorCode.ERROR_SUCCESS, adapter.GetScanList(ref networks));
            Assert.Equal("Cafe", networks.Single().NetworkName);
        }

        [Fact]
        public void AProfileFileIsReadBackAsItsXml()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>Campus</name></WLANProfile>");
                Assert.Contains("<name>Campus</name>", new NativeWifiProfileXml().GetProfileXMLfromFile(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AWiFiAdapterRemovedWhileLinkedLeavesTheLinkedSet()
        {
            WirelessInterface wireless = new WirelessInterface();
            wireless.See("Cafe", 80, Wlan.Dot11AuthAlgorithm.Open, Wlan.Dot11CipherAlgorithm.None);
            using (WiFiEngine engine = new WiFiEngine(this, wireless, false))
            {
                var media = sydeTix.MobilityServiceMediaManager.MSMediaManager.GetInstance;
                wireless.Raise(Wlan.WlanNotificationCodeAcm.ConnectionStart, "Cafe");
                wireless.InterfaceState = Wlan.WlanInterfaceState.Connected;
                wireless.Raise(Wlan.WlanNotificationCodeAcm.ConnectionComplete, "Cafe");
                Assert.True(AdapterTests.WaitFor(() => LinkEvents(engine.Adapter.DeviceInfo.Id).Contains("LinkConnected"), 20000));
                // the media manager takes link events on pool threads
                System.Threading.Thread.Sleep(500);
                Assert.True(media.AnyAdapterLinked());

                // the device goes as the adapter manager's device watch reports it gone
                engine.Manager.ProcessDeviceRemoved(engine.Adapter.DeviceInfo.Id);
                Assert.True(AdapterTests.WaitFor(() => !media.AnyAdapterLinked(), 20000));
                Assert.Empty(Events<WiFiLinkDisconnectedEvent>());
            }
        }

        [Fact]
        public void SecurityModesMapFromTheNativeAlgorithmsToTheProfileXml()
        {
            long wpa2Psk = WifiUtils.getSecurityType(Wlan.Dot11AuthAlgorithm.RSNAPSK, Wlan.Dot11CipherAlgorithm.CCMP, true);
            long wpaPskTkip = WifiUtils.getSecurityType(Wlan.Dot11AuthAlgorithm.WPAPSK, Wlan.Dot11CipherAlgorithm.TKIP, true);
            long sharedWep = WifiUtils.getSecurityType(Wlan.Dot11AuthAlgorithm.Shared, Wlan.Dot11CipherAlgorithm.WEP104, true);
            long enterprise = WifiUtils.getSecurityType(Wlan.Dot11AuthAlgorithm.RSNA, Wlan.Dot11CipherAlgorithm.CCMP, true);
            Assert.Equal("WPA2_PSK/AES", WifiUtils.getSecurityMode(wpa2Psk));
            Assert.Equal("WPA_PSK/TKIP", WifiUtils.getSecurityMode(wpaPskTkip));
            Assert.Equal("WEP", WifiUtils.getSecurityMode(sharedWep));
            Assert.Equal("WPA2", WifiUtils.getSecurityMode(enterprise));
            Assert.Equal("None", WifiUtils.getSecurityMode(WifiUtils.getSecurityType(Wlan.Dot11AuthAlgorithm.Open, Wlan.Dot11CipherAlgorithm.None, false)));
            Assert.True(WifiUtils.is8021x(enterprise));
            Assert.False(WifiUtils.is8021x(wpa2Psk));

            // The profile written for a WPA2-PSK network names its authentication and cipher
            WiFiNetwork network = new WiFiNetwork { NetworkName = "Home", SecurityType = wpa2Psk, PresharedKey = "secret-key", NetworkMode = EnumNetworkMode.Infrastructure };
            string xml = new NativeWifiProfileXml(network).ToXml();
            Assert.Contains("<authentication>WPA2PSK</authentication>", xml);
            Assert.Contains("<encryption>AES</encryption>", xml);
            Assert.Contains("secret-key", xml);
        }

        [Fact]
        public void CampusConnectionMethodsAndNetworksAreStoredAndReadBack()
        {
            CampusConMethod method = new CampusConMethod();
            method.Name = "Staff-" + Guid.NewGuid().ToString("N");
            method.AuthProtocol.Name = "PEAP-MSCHAPV2";
            method.AuthenticationMode = "User";
            method.CredentialSource = Consts.IdentityTypeAccount;
            method.AccountName = "Staff account";
            method.OuterTunnelIdentity.IdentityType = Consts.IdentityTypeUserSpecified;
            method.OuterTunnelIdentity.IdentityFormatValue = "anonymous@campus.example";
            method.InnerTunnelIdentity.IdentityType = Consts.IdentityTypeDefinedCredSource;
            method.InnerTunnelIdentity.IdentityFormat = "Username";
            method.ValidateServerCertificate = true;
            method.ServerNames = "radius.campus.example;";
            method.TrustedCAList.Add("Campus Root CA");
            method.FastReconnect = true;

            CampusNetworkConfigMgr config = CampusNetworkConfigMgr.Instance;
            Assert.True(config.AddCampusConMethod(method));
            try
            {
                // A name that is in use is refused
                Assert.False(config.AddCampusConMethod(method));

                CampusConMethod read = new CampusConMethod();
                Assert.True(config.GetCampusConnMethod(method.Name, ref read));
                Assert.Equal("PEAP-MSCHAPV2", read.AuthProtocol.Name);
                Assert.Equal("User", read.AuthenticationMode);
                Assert.Equal(Consts.IdentityTypeAccount, read.CredentialSource);
                Assert.Equal("Staff account", read.AccountName);
                Assert.Equal("anonymous@campus.example", read.OuterTunnelIdentity.IdentityFormatValue);
                Assert.Equal("Username", read.InnerTunnelIdentity.IdentityFormat);
                Assert.True(read.ValidateServerCertificate && read.ValidateServerNames && read.FastReconnect);
                Assert.Equal("radius.campus.example;", read.ServerNames);
                Assert.Equal(new[] { "Campus Root CA" }, read.TrustedCAList.ToArray());

                List<string> names = new List<string>();
                Assert.True(config.GetCampusConMethods(ref names));
                Assert.Contains(method.Name, names);
            }
            finally
            {
                Assert.True(config.DeleteCampusConMethod(method.Name));
            }
            Assert.False(config.IsConnectionMethodExists(method.Name));
        }

        [Fact]
        public void RenamingACampusMethodToANameInUseKeepsTheOldMethod()
        {
            CampusConMethod used = CampusMethod("PEAP-MSCHAPV2", Consts.IdentityTypeAccount);
            CampusConMethod old = CampusMethod("PEAP-MSCHAPV2", Consts.IdentityTypeAccount);
            old.Name = "Campus Old";
            CampusNetworkConfigMgr config = CampusNetworkConfigMgr.Instance;
            Assert.True(config.AddCampusConMethod(used));
            Assert.True(config.AddCampusConMethod(old));
            try
            {
                Assert.False(config.ModifyCampusConMethod(old.Name, used));
                Assert.True(config.IsConnectionMethodExists(old.Name));
            }
            finally
            {
                config.DeleteCampusConMethod(used.Name);
                config.DeleteCampusConMethod(old.Name);
            }
        }

        [Fact]
        public void ACampusNetworkKeepsItsPrefixAndSuffixWhenAModifyLeavesThemOut()
        {
            CampusNetworkProfile campus = new CampusNetworkProfile { SSID = "PrefixNet", SecurityType = "WPA2", EncryptionType = "AES", Prefix = "host/", Suffix = "@campus.example" };
            CampusNetworkConfigMgr config = CampusNetworkConfigMgr.Instance;
            Assert.True(config.AddWiFiNetwork(campus));
            try
            {
                // as the client's profile comes, without them
                Assert.True(config.ModifyCampusWiFiNetwork(new CampusNetworkProfile { SSID = "PrefixNet", SecurityType = "WPA2", EncryptionType = "AES", AutoConnect = true }));
                CampusNetworkProfile read = new CampusNetworkProfile();
                Assert.True(config.GetWiFiNetworkData("PrefixNet", ref read));
                Assert.True(read.AutoConnect);
                Assert.Equal("host/", read.Prefix);
                Assert.Equal("@campus.example", read.Suffix);
            }
            finally
            {
                config.DeleteCampusWiFiNetwork(campus);
            }
        }

        [Fact]
        public void AWindowsPeapProfileConvertsToACampusNetworkAndItsMethod()
        {
            const string profile =
                "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>Campus</name>" +
                "<SSIDConfig><SSID><name>CampusNet</name></SSID><nonBroadcast>true</nonBroadcast></SSIDConfig><connectionType>ESS</connectionType>" +
                "<connectionMode>manual</connectionMode><MSM><security><authEncryption><authentication>WPA2</authentication><encryption>AES</encryption>" +
                "<useOneX>true</useOneX></authEncryption><OneX xmlns=\"http://www.microsoft.com/networking/OneX/v1\"><authMode>machineOrUser</authMode><EAPConfig>" +
                "<EapHostConfig xmlns=\"http://www.microsoft.com/provisioning/EapHostConfig\"><EapMethod><Type xmlns=\"http://www.microsoft.com/provisioning/EapCommon\">25</Type>" +
                "<AuthorId xmlns=\"http://www.microsoft.com/provisioning/EapCommon\">0</AuthorId></EapMethod><Config>" +
                "<Eap xmlns=\"http://www.microsoft.com/provisioning/BaseEapConnectionPropertiesV1\"><Type>25</Type>" +
                "<EapType xmlns=\"http://www.microsoft.com/provisioning/MsPeapConnectionPropertiesV1\"><ServerValidation>" +
                "<DisableUserPromptForServerValidation>false</DisableUserPromptForServerValidation><ServerNames>radius.campus.example</ServerNames></ServerValidation>" +
                "<FastReconnect>true</FastReconnect><Eap xmlns=\"http://www.microsoft.com/provisioning/BaseEapConnectionPropertiesV1\"><Type>26</Type>" +
                "<EapType xmlns=\"http://www.microsoft.com/provisioning/MsChapV2ConnectionPropertiesV1\"><UseWinLogonCredentials>true</UseWinLogonCredentials></EapType>" +
                "</Eap></EapType></Eap></Config></EapHostConfig></EAPConfig></OneX></security></MSM></WLANProfile>";

            string ssid;
            bool convertible;
            WifiUtils.GetOnexProfileAtrributes(profile, out ssid, out convertible);
            Assert.Equal("CampusNet", ssid);
            Assert.True(convertible);

            CampusNetworkProfile campus = new CampusNetworkProfile();
            CampusConMethod method;
            Assert.Equal(EnumErrorCode.ERROR_SUCCESS, CampusNetworkConfigMgr.Instance.ConvertToOmCampusNetwork(profile, ref campus, out method));
            Assert.Equal("Campus", campus.ProfileName);
            Assert.Equal("CampusNet", campus.SSID);
            Assert.Equal("WPA2", campus.SecurityType);
            Assert.True(campus.NonBroadcast);
            Assert.False(campus.AutoConnect);
            Assert.Equal("PEAP-MSCHAPV2", method.AuthProtocol.Name);
            Assert.Equal(Consts.IdentityTypeWindowsLogon, method.CredentialSource);
            Assert.Equal("User", method.AuthenticationMode);
            Assert.Equal("radius.campus.example;", method.ServerNames);
            Assert.True(method.FastReconnect && method.ValidateServerCertificate);

            // A profile without 802.1X is no campus network
            Assert.NotEqual(EnumErrorCode.ERROR_SUCCESS, CampusNetworkConfigMgr.Instance.ConvertToOmCampusNetwork(
                new NativeWifiProfileXml(new WiFiNetwork { NetworkName = "Home", SecurityType = WifiUtils.SEC_BIT_OPEN }).ToXml(), ref campus, out method));
        }

        /// <summary>a campus network whose method takes the master account's credentials, in the store</summary>
        private static CampusNetworkProfile AddCampusNetwork(out CampusConMethod method)
        {
            method = CampusMethod("PEAP-MSCHAPV2", Consts.IdentityTypeAccount);
            CampusNetworkProfile campus = new CampusNetworkProfile { ProfileName = "Campus", SSID = "CampusNet", SecurityType = "WPA2", EncryptionType = "AES", ConnectionMethod = method.Name };
            Assert.True(CampusNetworkConfigMgr.Instance.AddCampusConMethod(method));
            Assert.True(CampusNetworkConfigMgr.Instance.AddWiFiNetwork(campus));
            return campus;
        }
        private static CampusConMethod CampusMethod(string protocol, string credentialSource)
        {
            CampusConMethod method = new CampusConMethod();
            method.Name = "Campus " + protocol;
            method.AuthProtocol.Name = protocol;
            method.AuthenticationMode = "User";
            method.CredentialSource = credentialSource;
            method.OuterTunnelIdentity.IdentityType = Consts.IdentityTypeUserSpecified;
            method.OuterTunnelIdentity.IdentityFormatValue = "anonymous";
            method.InnerTunnelIdentity.IdentityType = Consts.IdentityTypeDefinedCredSource;
            method.InnerTunnelIdentity.IdentityFormat = "Username";
            method.ServerNames = "radius.campus.example";
            method.FastReconnect = true;
            return method;
        }

        [Fact]
        public void CampusProfileXmlIsBuiltFromTheConnectionMethod()
        {
            CampusNetworkProfile network = new CampusNetworkProfile { ProfileName = "Campus", SSID = "CampusNet", SecurityType = "WPA2", EncryptionType = "AES" };
            UserInfo user = new UserInfo { UserName = "student", Password = "secret" };

            // PEAP with MS-CHAPv2 inside, the Windows logon's credentials and no server validation
            CampusConMethod peap = CampusMethod("PEAP-MSCHAPV2", Consts.IdentityTypeWindowsLogon);
            CampusConnHelper.CampusConnectionHelper helper;
            Assert.Equal(EnumErrorCode.ERROR_SUCCESS, CampusConnHelper.CampusConnectionHelperFactory.CreateInstance(network, peap, out helper));
            string networkXml = string.Empty;
            string userXml = string.Empty;
            Assert.Equal(EnumErrorCode.ERROR_SUCCESS, WifiUtils.GetNativeProfileXmls(helper, peap, user, ref networkXml, ref userXml));
            Assert.Equal(string.Empty, userXml);

            System.Xml.XmlDocument profile = new System.Xml.XmlDocument();
            profile.LoadXml(networkXml);
            Func<string, string> text = name => profile.SelectSingleNode("//*[local-name()='" + name + "']").InnerText;
            Assert.Equal("Campus", text("name"));
            Assert.Equal("CampusNet", profile.SelectSingleNode("//*[local-name()='SSID']/*[local-name()='name']").InnerText);
            Assert.Equal("WPA2", text("authentication"));
            Assert.Equal("true", text("useOneX"));
            Assert.Equal("25", text("Type"));
            Assert.Equal("0", text("AuthorId"));
            Assert.Equal("26", profile.SelectSingleNode("//*[local-name()='EapType']/*[local-name()='Eap']/*[local-name()='Type']").InnerText);
            Assert.Equal("true", text("UseWinLogonCredentials"));
            Assert.Equal("true", text("FastReconnect"));
            Assert.True(WifiUtils.IsDot11xProfile(networkXml));

            // With no user logged on, the Windows profile is a pre-logon one for machine or user
            Assert.Equal("machineOrUser", text("authMode"));
            Assert.Equal("preLogon", text("type"));

            // TLS takes the certificate from the store
            CampusConMethod tls = CampusMethod("TLS", Consts.IdentityTypeCertificate);
            Assert.Equal(EnumErrorCode.ERROR_SUCCESS, CampusConnHelper.CampusConnectionHelperFactory.CreateInstance(network, tls, out helper));
            networkXml = string.Empty;
            Assert.Equal(EnumErrorCode.ERROR_SUCCESS, WifiUtils.GetNativeProfileXmls(helper, tls, user, ref networkXml, ref userXml));
            profile.LoadXml(networkXml);
            Assert.Equal("13", text("Type"));
            Assert.Equal("true", text("SimpleCertSelection"));
            Assert.Null(profile.SelectSingleNode("//*[local-name()='UseWinLogonCredentials']"));

            // Server validation needs the trusted root the method names
            peap.ValidateServerCertificate = true;
            peap.TrustedCAList.Add("No Such Root CA");
            Assert.Equal(EnumErrorCode.ERROR_SUCCESS, CampusConnHelper.CampusConnectionHelperFactory.CreateInstance(network, peap, out helper));
            Assert.Equal(EnumErrorCode.ERROR_CAMPUS_NO_TRUSTED_CA_FOUND, WifiUtils.GetNativeProfileXmls(helper, peap, user, ref networkXml, ref userXml));

            // A protocol no helper knows
            Assert.Equal(EnumErrorCode.ERROR_FAIL, CampusConnHelper.CampusConnectionHelperFactory.CreateInstance(network, CampusMethod("LEAP", Consts.IdentityTypeAccount), out helper));
        }
        [Fact]
        public void ElteRixSetsTheUserProfileUpToTheWlanService()
        {
            string elteRix = Path.Combine(Path.GetDirectoryName(typeof(WiFiTests).Assembly.Location), "elteRix.exe");
            string profileFile = Path.GetTempFileName();
            Func<string[], int> run = args =>
            {
                AppDomain domain = AppDomain.CreateDomain("elteRix");
                try
                {
                    return domain.ExecuteAssembly(elteRix, args);
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
            };
            try
            {
                // The user data file as the Wi-Fi adapter writes it for the helper: encrypted
                File.WriteAllBytes(profileFile, Convert.FromBase64String(KeyCrypto.Encrypt("<EapHostUserCredentials />", true)));
                string guid = "/Guid:" + Guid.NewGuid();

                Assert.Equal((int)Enum64BitUtilErrorCode.ERROR_COMMAND_PARSE_FAILED, run(new string[0]));
                Assert.Equal((int)Enum64BitUtilErrorCode.ERROR_COMMAND_NOTSUPPORTED, run(new[] { "SetProfile", guid }));
                Assert.Equal((int)Enum64BitUtilErrorCode.ERROR_FILENOTFOUND, run(new[] { "SetUserProfile", guid, "/ProfileName:Campus", "/FilePath:" + profileFile + ".missing" }));
                // Decrypting the profile is Windows' data protection (crypt32.dll), which is not
                // here, so the profile reads as no XML; setting it would go on to wlanapi.dll
                Assert.Equal((int)Enum64BitUtilErrorCode.ERROR_XML_INVALID, run(new[] { "SetUserProfile", guid, "/ProfileName:Campus", "/FilePath:" + profileFile }));
            }
            finally
            {
                File.Delete(profileFile);
            }
        }
        [Fact]
        public void NetworkAssessmentIsConfiguredFromTheProfileUpToTheNativeLibrary()
        {
            File.WriteAllText(Path.Combine(_profile, "NetworkAssessConfig.xml"),
                "<NetworkAssessConfig><ConfidenceLevels><Level MinScore=\"0\" MaxScore=\"40\" Value=\"1\" /><Level MinScore=\"41\" MaxScore=\"100\" Value=\"5\" />" +
                "</ConfidenceLevels><ConfigParams><WhiteList><Yes Score=\"30\" /><No Score=\"0\" /><None Score=\"10\" /></WhiteList>" +
                "<ClientHistory><ConnectionHistory><Positive Score=\"25\" /><Negative Score=\"-25\" /></ConnectionHistory></ClientHistory>" +
                "</ConfigParams><Enabled Value=\"yes\" /></NetworkAssessConfig>");
            NetworkAssess.NetworkAssessHandler handler = new NetworkAssess.NetworkAssessHandler();

            NetworkAssess.NetworkAssessConfig config;
            Assert.True(handler.LoadAssessConfig(out config));
            Assert.Equal(new[] { 1, 5 }, config.ConfidenceLevels.Select(l => l.Value).ToArray());
            Assert.Equal(30, config.ConfigParams.WhiteList.Yes.Score);
            Assert.Equal(-25, config.ConfigParams.ClientHistory.ConnectionHistory.Negative.Score);

            // Handing the configuration over stops at NetworkAssessLib.dll, which is not here, and
            // an unconfigured assessment leaves the confidence as it was
            Assert.False(handler.SetAssessConfig(Path.GetTempPath()));
            int confidence = 3;
            Assert.Equal(-1, handler.AssessNetwork(new NetworkAssessParams { NetworkName = "Cafe" }, ref confidence));
            Assert.Equal(3, confidence);
        }
        [Fact]
        public void EachAuthProtocolOffersTheFieldsItsElementsName()
        {
            List<CampusAuthProtocol> protocols = CampusNetworkConfigMgr.Instance.GetAuthProtocolElementsList();
            Assert.Equal(10, protocols.Count);
            Func<string, CampusAuthProtocol> protocol = name => protocols.Single(p => name == p.Name);

            EnumCampusAuthProtocolFields tunnelled = EnumCampusAuthProtocolFields.OuterTunnelIdentity | EnumCampusAuthProtocolFields.InnerTunnelIdentity |
                EnumCampusAuthProtocolFields.ValidateServerCertificate | EnumCampusAuthProtocolFields.FastReconnect;
            Assert.Equal(tunnelled, protocol("PEAP-MSCHAPV2").AuthFields);
            Assert.Equal(new[] { "Account", "WindowsLogon" }, protocol("PEAP-MSCHAPV2").CredentialSourceList.ToArray());
            Assert.Equal(tunnelled | EnumCampusAuthProtocolFields.UsePAC, protocol("FAST-GTC").AuthFields);
            // TLS has no inner tunnel; its user certificate may be kept on a smart card
            CampusAuthProtocol tls = protocol("TLS");
            Assert.Equal(EnumCampusAuthProtocolFields.OuterTunnelIdentity | EnumCampusAuthProtocolFields.ValidateServerCertificate |
                EnumCampusAuthProtocolFields.FastReconnect | EnumCampusAuthProtocolFields.UserCertificate, tls.AuthFields);
            Assert.Empty(tls.InnerTunnelIdentities);
            Assert.Equal(new[] { "User", "Machine" }, tls.AuthenticationModes.ToArray());
        }
        [Fact]
        public void EapUserDataXmlCarriesTheCredentialsOfItsMethod()
        {
            string bin = Path.GetDirectoryName(typeof(WiFiTests).Assembly.Location);
            Func<SchemaContexts.WlanSchemaContext, System.Xml.XmlDocument> transform = context =>
            {
                string xml;
                Assert.True(new SchemaGenerator.XslTransformationManager().Transform(Path.Combine(bin, "wifi_eap_userData.xslt"),
                    Path.Combine(bin, "wifi_eap_userData.xml"), context, "http://sydeTixNativeWiFi", out xml));
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(xml);
                return doc;
            };

            // PEAP with MS-CHAPv2 inside: the password credentials inside the PEAP properties
            SchemaContexts.WlanSchemaContext peap = new SchemaContexts.WlanSchemaContext("CampusNet", "CAMPUS\\student", "secret", "0", "25", "26", string.Empty);
            peap.SetOuterTunnelIdentity("anonymous");
            System.Xml.XmlDocument doc = transform(peap);
            Assert.Equal("anonymous", doc.SelectSingleNode("//*[local-name()='RoutingIdentity']").InnerText);
            System.Xml.XmlNode inner = doc.SelectSingleNode("//*[local-name()='RoutingIdentity']/../*[local-name()='Eap']");
            Assert.Equal("26", inner.SelectSingleNode("*[local-name()='Type']").InnerText);
            Assert.Equal("CAMPUS\\student", inner.SelectSingleNode(".//*[local-name()='Username']").InnerText);
            Assert.Equal("secret", inner.SelectSingleNode(".//*[local-name()='Password']").InnerText);

            // TLS: the thumbprint of the user's certificate, no password
            SchemaContexts.WlanSchemaContext tls = new SchemaContexts.WlanSchemaContext("CampusNet", "student@campus.example", string.Empty, "0", "13", "0", string.Empty);
            tls.AddValueToCategory(CampusConnHelper.CampusConnectionHelper.UserCertificate, "0A1B2C");
            doc = transform(tls);
            Assert.Equal("13", doc.SelectSingleNode("//*[local-name()='EapMethod']/*[local-name()='Type']").InnerText);
            Assert.Equal("0A1B2C", doc.SelectSingleNode("//*[local-name()='UserCert']").InnerText);
            Assert.Null(doc.SelectSingleNode("//*[local-name()='Password']"));
        }
    }
}
