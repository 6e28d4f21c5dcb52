using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using sydeTix.Aca;
using sydeTix.Aca.Events;
using sydeTix.AcaUtils;
using sydeTix.BasicStructs;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Ethernet;
using sydeTix.galroLor;
using sydeTix.MobilityService.Events;
using sydeTix.NetworkStructs;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.Stubs.AcaServer;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// ACA activation as the engine's AcaMgr runs it, against the activation and profile servers'
    /// stand-in on this machine (the client's ServerConfig.xml points at it), which refuses every
    /// activation.
    /// </summary>
    [Collection("ActiveProfile")]
    public class AcaTests : IDisposable
    {
        private const string ProfileId = "AcaTest";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "aca-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldActive = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active");
        private readonly string _oldAppDataPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
        private readonly DataStoreManager _stores = new DataStoreManager();
        /// The device registration check takes its address once per process, so one server serves all
        private static readonly AcaServer _server = new AcaServer();
        private readonly AcaRegistryUtil _registry = new AcaRegistryUtil(new sydeTix.Logger.AppLog("ACAT: "));
        private readonly List<object> _events = new List<object>();

        public AcaTests()
        {
            lock (_server.Requests)
            {
                _server.Requests.Clear();
            }
            string app = Directory.CreateDirectory(Path.Combine(_root, "app")).FullName;
            string profile = Directory.CreateDirectory(Path.Combine(_root, "profile")).FullName;
            string bin = Path.GetDirectoryName(typeof(AcaTests).Assembly.Location);
            foreach (string file in new[] { "TemplateMobilityDB.db", "EngineMap.xml", "TemplateEngineUserPref.xml" })
            {
                File.Copy(Path.Combine(bin, file), Path.Combine(app, file));
            }
            File.Copy(Path.Combine(bin, "Profile", "Profile.xml"), Path.Combine(profile, "Profile.xml"));
            File.WriteAllText(Path.Combine(profile, "Engine.xml"), "<Engine><NetworkDirectory /><PolicyList /><Platforms><Windows /></Platforms>" +
                "<Connectivity><SupportedMedia><Ethernet /></SupportedMedia><AutoConnect /></Connectivity>" +
                "<Authentication /><TokenAuthentication Enabled=\"no\" /><sydeTixServerInterface /><Filters /></Engine>");
            // The client's server settings: every ACA address is on the stand-in
            File.WriteAllText(Path.Combine(app, "ServerConfig.xml"), "<ServerConfig><ProfileServer>" + _server.Root +
                "</ProfileServer><ActivationServer>" + _server.Root + "</ActivationServer></ServerConfig>");
            File.WriteAllText(Path.Combine(app, "ProfileConfig.xml"), "<ProfileConfig>" +
                "<ActivationConfirmationURL>@PROFILE_SERVER/confirm</ActivationConfirmationURL>" +
                "<ACARegistrationCheckURL>@ACTIVATION_SERVER/aca/device</ACARegistrationCheckURL>" +
                "<ACAMigrationURL>@ACTIVATION_SERVER/aca/migrate</ACAMigrationURL>" +
                "<ACACredReissueURL>@ACTIVATION_SERVER/aca/reissue</ACACredReissueURL>" +
                "<TokenActivationURL>@ACTIVATION_SERVER/aca/token</TokenActivationURL></ProfileConfig>");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId)))
            {
                key.SetValue("Path", profile);
            }
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Consts.LocalMachine_MobilityClientRegistryPath))
            {
                key.SetValue("AppDataPath", app);
            }

            _stores.RemoveAllStores();
            Assert.True(new InitDataStores(new sydeTix.Logger.AppLog("ACAT: "), _stores).InitializeAllStores(app, profile, string.Empty));
            foreach (var store in new[] { new[] { "ServerConfig", "ServerConfig.xml" }, new[] { "ProfileUrlConfig", "ProfileConfig.xml" } })
            {
                _stores.AddStore(store[0], new DatastoreDescriptor
                {
                    AllowedAccess = accessType.ReadOnly, StorageMedia = storageType.XML, StoreName = store[0], PhysicalResource = Path.Combine(app, store[1])
                });
            }
            ConfigManager.ConfigManagerInstance.Initialize();
            Assert.True(ConfigManager.ConfigManagerInstance.IsInitialized);
            MultiAccountMgr.Instance.ReloadAdminAccounts();
            _registry.ResetACAState();
            _registry.SetLastMigrationAttemptTime(0);
            _registry.SetLastDeviceCheckTime(0);

            AcaMgr.Instance.Initialize();
            AcaMgr.Instance.SubcribeACAProgressEvent(OnEvent);
            MobilityEngineEventDispatcher.RegisterEvent(typeof(AccountsUpdateEvent), new AdapterTests.InlineContext(), new Action<IMobilityEngineEvent>(OnEvent));
            MobilityEngineEventDispatcher.RegisterEvent(typeof(ProvisionProgressEventArg), new AdapterTests.InlineContext(), new Action<IMobilityEngineEvent>(OnEvent));
        }

        public void Dispose()
        {
            AcaMgr.Instance.UnSubcribeACAProgressEvent(OnEvent);
            AcaMgr.Instance.UnInitialize();
            MobilityEngineEventDispatcher.UnregisterEvent(new Action<IMobilityEngineEvent>(OnEvent));
            _stores.RemoveAllStores();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName, (int)EnumActivationState.Activated);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", _oldActive ?? string.Empty);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath", _oldAppDataPath ?? string.Empty);
            Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId), false);
            Directory.Delete(_root, true);
        }

        private void OnEvent(object evt)
        {
            lock (_events)
            {
                _events.Add(evt);
            }
        }

        private void OnEvent(IMobilityEngineEvent evt)
        {
            OnEvent((object)evt);
        }

        private bool Has<T>(Func<T, bool> match)
        {
            lock (_events)
            {
                return _events.Exists(e => e is T && match((T)e));
            }
        }

        private string Request(string start)
        {
            lock (_server.Requests)
            {
                return _server.Requests.Find(r => r.StartsWith(start));
            }
        }

        private static string Json(string request, string member)
        {
            return Regex.Match(request, "\"" + member + "\":\"([^\"]*)\"").Groups[1].Value.Replace("\\/", "/");
        }

        [Fact]
        public void AnEmailedActivationIsRequestedAndItsRefusalStartsTheDaysWait()
        {
            _registry.SaveProfileId("4711");
            AcaMgr.Instance.ProcessEmailProvided("joe@corp.example");

            Assert.True(AdapterTests.WaitFor(() => Has<AcaProgressEventArg>(a => a.ACAProgress == EnumACAProgress.ServiceNotEnabled)));
            string request = Request("POST /aca/migrate ");
            Assert.Equal("joe@corp.example", Json(request, "emailaddress"));
            Assert.Equal("4711", Json(request, "profile"));
            Assert.Equal("Windows", Json(request, "targetplatform"));
            Assert.Equal(AcaMgr.Instance.GetMachineId(), Json(request, "guid"));
            Assert.NotEmpty(AcaMgr.Instance.GetMachineId());
            long attempt;
            _registry.GetLastACAMigrationAttemptTime(out attempt);
            Assert.True(DateTime.UtcNow - DateTime.FromBinary(attempt) < TimeSpan.FromMinutes(1));

            // The failed activation is reported to the profile server before the UI hears of it
            AcaMgr.Instance.HandleActivationFailed(EnumACAProgress.ServerError);
            Assert.Contains("<status>NotActivated</status>", Request("POST /confirm "));
            Assert.True(Has<AcaProgressEventArg>(a => a.ACAProgress == EnumACAProgress.ServerError));
        }

        [Fact]
        public void ATokenActivationSendsTheClientsKeyAndReportsTheRefusal()
        {
            // A deactivated client shows the activation's progress
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName, (int)EnumActivationState.AcaDeactivated);
            AcaMgr.Instance.ProcessActivationToken("T0KEN");

            Assert.True(AdapterTests.WaitFor(() => Has<ProvisionProgressEventArg>(p => p.ProvisionProgress == EnumProvisionProgress.TokenActivationFailed)));
            string request = Request("POST /aca/token ");
            Assert.Equal("T0KEN", Json(request, "token"));
            Assert.NotEmpty(Json(request, "key"));
            Assert.Equal("T0KEN", ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "OAT"));
        }

        [Fact]
        public void AnUnregisteredDeviceLosesItsAssignedCredentialsOnConnect()
        {
            Assert.True(MultiAccountMgr.Instance.SaveToACAAccount(new Dictionary<ENUMACCOUNTATTRIBUTE, string>
            {
                { ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, "u123" }, { ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, "p" }, { ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, "aca.example" },
                { ENUMACCOUNTATTRIBUTE.ATTR_CREDTYPE, ENUMACACREDTYPE.AUTOASSIGNED.ToString() }, { ENUMACCOUNTATTRIBUTE.ATTR_ACTIVATIONEMAIL, "joe@corp.example" }
            }));
            Assert.True(MultiAccountMgr.Instance.HasACACredentials());

            var lan = new OpenMobileNetwork(new EthernetNetwork { NetworkName = "Office", DeviceID = new AdapterId(Guid.NewGuid()) });
            MobilityEngineEventDispatcher.DispatchEvent(new ConnectedEvent(lan, null, true, ConnectionState.Connected, true, null, null, null));

            Assert.True(AdapterTests.WaitFor(() => Has<AccountsUpdateEvent>(e => true)));
            Assert.True(Has<AcaProgressEventArg>(a => a.ACAProgress == EnumACAProgress.Deactivate_DeviceUnregistered));
            Assert.False(MultiAccountMgr.Instance.HasACACredentials());
            string check = Request("GET /aca/device?");
            Assert.Contains("&email=joe%40corp.example", check);
            Assert.Contains("guid=" + Uri.EscapeDataString(AcaMgr.Instance.GetMachineId()), check);
            // Without a logged-on user (none here) no credentials migration is asked for
            Assert.Null(Request("POST /aca/migrate "));
        }
    }
}
