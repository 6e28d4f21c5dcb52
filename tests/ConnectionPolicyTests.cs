using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.CMPolicyMgr;
using sydeTix.ConfigMgr;
using sydeTix.ConnPolicy;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Ethernet;
using sydeTix.galroLor;
using sydeTix.MobilityService.Events;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.NetworkStructs;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The connection policy task as the engine starts it, on a profile whose CMPolicy.xml holds
    /// cost control, session timeout, service network, network profile and timeout policies; the
    /// engine's events are sent in as the connections manager and the network monitor send them.
    /// </summary>
    [Collection("ActiveProfile")]
    public class ConnectionPolicyTests : IDisposable
    {
        private const long MB = 1024 * 1024;
        private const string ProfileId = "ConnectionPolicyTest";

        private const string EngineXml =
            "<Engine><NetworkDirectory /><PolicyList /><Platforms><Windows /></Platforms>" +
            "<Connectivity><SupportedMedia><WiFi /><Ethernet /></SupportedMedia><AutoConnect /></Connectivity>" +
            "<Authentication /><TokenAuthentication Enabled=\"no\" /><sydeTixServerInterface /><Filters />" +
            "<NetworkProfilesEnabled /></Engine>";

        private static string Condition(string op, string variable, params string[] values)
        {
            string items = string.Empty;
            foreach (string value in values)
            {
                items += string.Format("<{0}>{1}</{0}>", variable, value);
            }
            return string.Format("<Condition Operator=\"{0}\">{1}</Condition>", op, items);
        }

        private static string Policy(string evt, string type, string criteria, string method, params string[] parameters)
        {
            string items = string.Empty;
            for (int i = 0; i < parameters.Length; i += 2)
            {
                items += string.Format("<Parameter Name=\"{0}\" Value=\"{1}\" />", parameters[i], parameters[i + 1]);
            }
            return string.Format("<Policy Event=\"{0}\" Type=\"{1}\"><Criteria>{2}</Criteria><ActionList><Method Name=\"{3}\" Type=\"Popup\">{4}</Method></ActionList></Policy>",
                evt, type, criteria, method, items);
        }

        private static readonly string CMPolicyXml = "<CMPolicy ProfileID=\"7\">" +
            Policy("InSession", "Policy", Condition("EQUALS", "Network.Media", "WiFi"), "WIFI_USAGE_LIMIT", "UsageLimit", "CafeLimit") +
            Policy("PreConnect", "CostControl", Condition("EQUALS", "Network.Media", "WiFi"), "POST_BLOCK", "UsageLimit", "CafeLimit") +
            Policy("InSession", "CostControl", Condition("EQUALS", "Network.Media", "Ethernet"), "WARN_DISCONNECT_SESSION_TIMEOUT",
                "SessionTimeout", "00:00:03", "WarnBefore", "00:00:01", "UserMessage", "SessionEnds") +
            Policy("NetworkScan", "SN", Condition("EQUALS", "Network.Name", "Cafe"), "RENAME", "NetworkName", "Cafe (free)") +
            Policy("NetworkScan", "SN", Condition("BEGINSWITH", "Network.Name", "Hidden"), "DO_NOT_SHOW") +
            Policy("NetworkScan", "NP", Condition("EQUALS", "Network.Name", "Home"), "APPLY_NETWORK_PROFILE", "Name", "AtHome", "Store", "Admin") +
            // Its alert is neither a popup nor a log
            Policy("PreConnect", "CostControl", Condition("EQUALS", "Network.Name", "Lounge"), "ASK_USER", "UserMessage", "LoungeNote").Replace("Popup", "IgnoreResult") +
            "<TimeoutPolicy Type=\"AmIOnHttp\" DefaultTimeout=\"20\"><Network SSID=\"Cafe\" OverrideTimeout=\"45\" /></TimeoutPolicy>" +
            "</CMPolicy>";

        private const string UsageLimitsXml =
            "<UsageLimits><UsageLimit ID=\"CafeLimit\"><BillingCycle Unit=\"Month\" Day=\"1\" />" +
            "<FirstWarning Limit=\"1\" Unit=\"MB\"><UserMessage ID=\"FirstWarn\" /><Audit Enabled=\"false\" /></FirstWarning>" +
            "<Block Limit=\"3\" Unit=\"MB\" DisconnectAfter=\"0\"><UserMessage ID=\"Blocked\" /><Audit Enabled=\"false\" /></Block>" +
            "<PostBlockWarning><UserMessage ID=\"StillBlocked\" /><Audit Enabled=\"false\" /></PostBlockWarning>" +
            "</UsageLimit></UsageLimits>";

        private const string ResourcesXml =
            "<Resources><Resource ID=\"FirstWarn\"><Value>1 MB used on $NETWORKTYPE$</Value></Resource>" +
            "<Resource ID=\"Blocked\"><Value>Usage limit reached</Value></Resource>" +
            "<Resource ID=\"StillBlocked\"><Value>Still over the limit</Value></Resource>" +
            "<Resource ID=\"SessionEnds\"><Value>Your session ends soon</Value></Resource>" +
            "<Resource ID=\"LoungeNote\"><Value>Lounge network</Value></Resource></Resources>";

        private const string NetworkProfilesXml =
            "<NetworkProfilesStore><DefaultProfile>AtHome</DefaultProfile><Profiles><Profile Name=\"AtHome\"><Flags><HomeNetwork /><DisableAutoConnect /></Flags>" +
            "<SystemSettings /></Profile></Profiles></NetworkProfilesStore>";

        private readonly string _profile = Path.Combine(Path.GetTempPath(), "connpolicy-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldActive = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active");
        private readonly DataStoreManager _stores = new DataStoreManager();
        private readonly List<IMobilityEngineEvent> _events = new List<IMobilityEngineEvent>();

        public ConnectionPolicyTests()
        {
            string app = Directory.CreateDirectory(Path.Combine(_profile, "app")).FullName;
            string bin = Path.GetDirectoryName(typeof(ConnectionPolicyTests).Assembly.Location);
            foreach (string file in new[] { "TemplateMobilityDB.db", "EngineMap.xml", "TemplateEngineUserPref.xml" })
            {
                File.Copy(Path.Combine(bin, file), Path.Combine(app, file));
            }
            File.Copy(Path.Combine(bin, "Profile", "Profile.xml"), Path.Combine(_profile, "Profile.xml"));
            File.WriteAllText(Path.Combine(_profile, "Engine.xml"), EngineXml);
            File.WriteAllText(Path.Combine(_profile, ConfigManager.ProfileCMPolicyFileName), CMPolicyXml);
            File.WriteAllText(Path.Combine(_profile, "UsageLimits.xml"), UsageLimitsXml);
            File.WriteAllText(Path.Combine(_profile, "Resources-en-US.xml"), ResourcesXml);
            // The admin network profiles are read from the profile folder that was active when the
            // config manager was created (the first test to use it)
            object helper = typeof(ConfigManager).GetField("_npCfgHelper", Flags).GetValue(ConfigManager.ConfigManagerInstance);
            object adminStore = helper.GetType().GetField("_adminStoreHandler", Flags).GetValue(helper);
            _networkProfiles = (string)adminStore.GetType().GetField("_storeFilePath", Flags).GetValue(adminStore);
            if (Path.GetDirectoryName(_networkProfiles).Length > 0)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_networkProfiles));
            }
            File.WriteAllText(_networkProfiles, NetworkProfilesXml);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId)))
            {
                key.SetValue("Path", _profile);
            }
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);

            _stores.RemoveAllStores();
            Assert.True(new InitDataStores(new sydeTix.Logger.AppLog("CPT: "), _stores).InitializeAllStores(app, _profile, string.Empty));
            ConfigManager.ConfigManagerInstance.Initialize();
            Assert.True(ConfigManager.ConfigManagerInstance.IsInitialized);

            MobilityEngineEventDispatcher.RegisterEvent(typeof(CostControlEvent), new AdapterTests.InlineContext(), new Action<IMobilityEngineEvent>(OnEvent));
            MobilityEngineEventDispatcher.RegisterEvent(typeof(UsageDataInternalEvent), new AdapterTests.InlineContext(), new Action<IMobilityEngineEvent>(OnEvent));
            MobilityEngineEventDispatcher.RegisterEvent(typeof(ConnectionPolicyEvent), new AdapterTests.InlineContext(), new Action<IMobilityEngineEvent>(OnEvent));
            MobilityEngineEventDispatcher.RegisterEvent(typeof(TransformedNetworksEvent), new AdapterTests.InlineContext(), new Action<IMobilityEngineEvent>(OnEvent));

            // As the service's ConnectionPolicyInitializer starts it
            ConnectionPolicy.GetInitializer.Start();
        }

        private const System.Reflection.BindingFlags Flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        private readonly string _networkProfiles;

        public void Dispose()
        {
            ConnectionPolicy.GetInitializer.Stop(true);
            File.Delete(_networkProfiles);
            MobilityEngineEventDispatcher.UnregisterEvent(new Action<IMobilityEngineEvent>(OnEvent));
            _stores.RemoveAllStores();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", _oldActive ?? string.Empty);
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

        private static OpenMobileNetwork Network(Network network, string name, AdapterId device)
        {
            network.NetworkName = name;
            network.DeviceID = device;
            network.ConnectionState = ConnectionState.Connected;
            return new OpenMobileNetwork(network);
        }

        private static ENetAdapter Adapter(AdapterId id, EnumMediaType media)
        {
            return new ENetAdapter(new LANDeviceInfo { Id = id, FriendlyName = "Test adapter", Description = "Test adapter", Media = media });
        }

        /// The scan pipeline once the task has loaded the policies (it loads them on its first cycle)
        private List<OpenMobileNetwork> Scan(params OpenMobileNetwork[] networks)
        {
            List<OpenMobileNetwork> result = null;
            Assert.True(AdapterTests.WaitFor(() =>
            {
                int before = Events<TransformedNetworksEvent>().Count;
                MobilityEngineEventDispatcher.DispatchEvent(new NetworksAvailableEvent(new List<OpenMobileNetwork>(networks)));
                AdapterTests.WaitFor(() => Events<TransformedNetworksEvent>().Count > before, 2000);
                result = Events<TransformedNetworksEvent>()[Events<TransformedNetworksEvent>().Count - 1].TransformedNetworks;
                return networks[0].IsTransformed;
            }));
            return result;
        }

        [Fact]
        public void WiFiUsageWarnsThenBlocksAndDisconnectsAndTheNextConnectIsRefused()
        {
            Scan(Network(new WiFiNetwork(), "Cafe", new AdapterId(Guid.NewGuid())));
            AdapterId device = new AdapterId(Guid.NewGuid());
            OpenMobileNetwork cafe = Network(new WiFiNetwork { MacAddress = "00:11:22:33:44:55" }, "Cafe", device);
            ENetAdapter adapter = Adapter(device, EnumMediaType.WiFi);
            using (var venues = new VenueHistoryStore())
            {
                // The connections manager records the attempt before it reports the connection
                Assert.True(venues.AddConnectionHistory(cafe, 1, 0, 0, 0));
            }
            MobilityEngineEventDispatcher.DispatchEvent(new ConnectedEvent(cafe, adapter, true, ConnectionState.Connected, true, null, null, null));

            // Below the first warning: the usage is counted, nobody is alerted
            Func<long, long, SessionUsageDataEvent> usage = (received, sent) =>
                new SessionUsageDataEvent { AdapterGUID = device, BytesReceived = received, BytesSent = sent };
            // (the network monitor reports the session's totals periodically; the method listens once it has started)
            Assert.True(AdapterTests.WaitFor(() =>
            {
                MobilityEngineEventDispatcher.DispatchEvent(usage(MB / 2, 1000));
                return AdapterTests.WaitFor(() => Events<UsageDataInternalEvent>().Count > 0, 200);
            }));
            Assert.Equal(MB / 2 + 1000, Events<UsageDataInternalEvent>()[0].usageData.BytesUsed);
            Assert.Empty(Events<CostControlUsageAlertEvent>());

            // Past the first warning
            MobilityEngineEventDispatcher.DispatchEvent(usage(MB, 1000));
            Assert.True(AdapterTests.WaitFor(() => Events<CostControlUsageAlertEvent>().Count == 1));
            CostControlUsageAlertEvent first = Events<CostControlUsageAlertEvent>()[0];
            Assert.Equal("1 MB used on ", first.AlertInfo.AlertMessage);
            Assert.Equal(MethodType.Popup, first.AlertInfo.AlertType);
            Assert.Equal(device, first.AdapterID);

            // Past the block limit: the user is told and the session is disconnected at once
            MobilityEngineEventDispatcher.DispatchEvent(usage(3 * MB, 5000));
            Assert.True(AdapterTests.WaitFor(() => Events<CostControlDisconnectEvent>().Count == 1));
            Assert.Equal("Usage limit reached", Events<CostControlUsageAlertEvent>()[1].AlertInfo.AlertMessage);
            CostControlDisconnectEvent disconnect = Events<CostControlDisconnectEvent>()[0];
            Assert.Equal(EnumDisconnectReason.DISCONNECT_ON_USAGE_ENFORCEMENT, disconnect.ReasonCode);
            Assert.Equal(device, disconnect.AdapterID);

            MobilityEngineEventDispatcher.DispatchEvent(new DisconnectedEvent(cafe.GetUniqueNetworkId(), ConnectionState.Disconnected,
                EnumDisconnectReason.DISCONNECT_ON_USAGE_ENFORCEMENT, true));

            // The session's usage is in the history, so connecting again is refused before it starts
            cafe.Network.ConnectionState = ConnectionState.Disconnected;
            MobilityEngineEventDispatcher.DispatchEvent(new PreConnectEvent(cafe, adapter, AuthenticationMethod.Any, ConnectionState.Disconnected));
            Assert.True(AdapterTests.WaitFor(() => Events<ConnectionPolicyEvent>().Count == 1));
            var refused = Assert.IsType<PolicyEnforcedConnectionNotAllowed>(Events<ConnectionPolicyEvent>()[0]);
            Assert.Same(cafe, refused.OpenMobileNetwork);
            Assert.Equal("Still over the limit", refused.UserMessage);

            // A network no cost control policy covers proceeds
            OpenMobileNetwork lan = Network(new EthernetNetwork(), "Office", new AdapterId(Guid.NewGuid()));
            MobilityEngineEventDispatcher.DispatchEvent(new PreConnectEvent(lan, null, AuthenticationMethod.Any, ConnectionState.Disconnected));
            Assert.True(AdapterTests.WaitFor(() => Events<ConnectionPolicyEvent>().Count == 2));
            Assert.IsType<ProceedToConnectEvent>(Events<ConnectionPolicyEvent>()[1]);
        }

        [Fact]
        public void AnAlertThatIsNeitherPopupNorLogLetsTheConnectionProceed()
        {
            Scan(Network(new WiFiNetwork(), "Cafe", new AdapterId(Guid.NewGuid())));
            OpenMobileNetwork lounge = Network(new WiFiNetwork(), "Lounge", new AdapterId(Guid.NewGuid()));
            MobilityEngineEventDispatcher.DispatchEvent(new PreConnectEvent(lounge, null, AuthenticationMethod.Any, ConnectionState.Disconnected));
            Assert.True(AdapterTests.WaitFor(() => Events<ConnectionPolicyEvent>().Count == 1));
            Assert.Same(lounge, Assert.IsType<ProceedToConnectEvent>(Events<ConnectionPolicyEvent>()[0]).OpenMobileNetwork);
        }

        [Fact]
        public void TheSessionIsDisconnectedAtItsTimeoutNotAtTheWarning()
        {
            Scan(Network(new WiFiNetwork(), "Cafe", new AdapterId(Guid.NewGuid())));
            AdapterId device = new AdapterId(Guid.NewGuid());
            OpenMobileNetwork lan = Network(new EthernetNetwork(), "Office", device);
            DateTime connected = DateTime.UtcNow;
            MobilityEngineEventDispatcher.DispatchEvent(new ConnectedEvent(lan, Adapter(device, EnumMediaType.Ethernet), true, ConnectionState.Connected, true, null, null, null));

            // The warning is due after 2 s (timeout less warn-before); the disconnect 1 s after it
            Assert.True(AdapterTests.WaitFor(() => Events<CostControlDisconnectEvent>().Count == 1));
            Assert.True(DateTime.UtcNow - connected >= TimeSpan.FromMilliseconds(2900));
            CostControlDisconnectEvent disconnect = Events<CostControlDisconnectEvent>()[0];
            Assert.Equal(EnumDisconnectReason.CONNECTION_LIMIT, disconnect.ReasonCode);
            Assert.Equal(device, disconnect.AdapterID);
        }

        [Fact]
        public void AScanIsRenamedFilteredProfiledAndGivenItsTimeouts()
        {
            OpenMobileNetwork cafe = Network(new WiFiNetwork(), "Cafe", new AdapterId(Guid.NewGuid()));
            OpenMobileNetwork hidden = Network(new WiFiNetwork(), "HiddenLab", new AdapterId(Guid.NewGuid()));
            OpenMobileNetwork home = Network(new WiFiNetwork(), "Home", new AdapterId(Guid.NewGuid()));
            List<OpenMobileNetwork> networks = Scan(cafe, hidden, home);

            Assert.Equal(3, networks.Count);
            Assert.Equal("Cafe (free)", cafe.DisplayName);
            Assert.False(cafe.IsHidden);
            Assert.True(hidden.IsHidden);
            Assert.True(home.HomeNetwork);
            Assert.False(home.AllowAutoConnect);
            Assert.Equal(100.0, home.SortPriorityScore);

            int timeout;
            Assert.True(cafe.GetTimeout("AmIOnHttpTimeout", out timeout));
            Assert.Equal(45, timeout);
            Assert.True(home.GetTimeout("AmIOnHttpTimeout", out timeout));
            Assert.Equal(20, timeout);
        }

        private static CCParams Params(string name)
        {
            return new CCParams { CurrentNetwork = Network(new WiFiNetwork { SecurityType = 6 }, name, new AdapterId(Guid.NewGuid())) };
        }

        private static CriteriaType Criteria(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Criteria>" + xml + "</Criteria>");
            return (CriteriaType)new System.Xml.Serialization.XmlSerializer(typeof(CriteriaType), new System.Xml.Serialization.XmlRootAttribute("Criteria"))
                .Deserialize(new XmlNodeReader(doc));
        }

        private static bool Holds(string criteriaXml, string networkName)
        {
            LogicalNodeType node = (LogicalNodeType)Criteria(criteriaXml).Item;
            var criteria = new LogicalCriteria();
            Assert.True(criteria.Initialize(node));
            return criteria.IsSatisfied(Params(networkName));
        }

        [Fact]
        public void ConditionsAndTheirLogicalOperatorsDecideWhichNetworksAPolicyCovers()
        {
            string inList = Condition("INLIST", "Network.Name", "cafe", "Hotel");
            string wifi = Condition("EQUALS", "Network.Media", "wifi");
            string secure = Condition("GREATERTHANEQUALS", "Network.Security", "6");
            string and = "<LogicalNode Type=\"AND\"><Left>{0}</Left><Right>{1}</Right></LogicalNode>";
            string or = "<LogicalNode Type=\"OR\"><Left>{0}</Left><Right>{1}</Right></LogicalNode>";

            Assert.True(Holds(string.Format(and, inList, wifi), "Cafe"));
            Assert.False(Holds(string.Format(and, inList, wifi), "Airport"));
            Assert.True(Holds(string.Format(or, inList, Condition("ENDSWITH", "Network.Name", "port")), "Airport"));
            Assert.True(Holds(string.Format(and, secure, Condition("NOTINLIST", "Network.Name", "Hotel")), "Cafe"));
            Assert.False(Holds(string.Format(and, Condition("LESSTHAN", "Network.Security", "6"), wifi), "Cafe"));
            Assert.False(Holds("<LogicalNode Type=\"NOT\"><Left>" + inList + "</Left></LogicalNode>", "Hotel"));
            Assert.True(Holds("<LogicalNode Type=\"NOT\"><Left>" + inList + "</Left></LogicalNode>", "Airport"));
            // A variable the policy language does not know makes the condition fail, not match all
            Assert.False(Holds(string.Format(or, Condition("EQUALS", "Network.Colour", "Red"), Condition("BINARYAND", "Network.Security", "8")), "Cafe"));
        }

        [Fact]
        public void AUsageLimitIsReachedAtItsSizeInItsUnit()
        {
            Assert.False(CCUtils.IsMaxLimitReached("2", "MB", 2 * MB - 1));
            Assert.True(CCUtils.IsMaxLimitReached("2", "MB", 2 * MB));
            Assert.True(CCUtils.IsMaxLimitReached("1", "gb", 1024 * MB));
            Assert.Equal(long.MaxValue, CCUtils.GetUsageLimitInBytes("GB", long.MaxValue / 2));
        }
    }
}
