using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.VPNConfigManagerAPI;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// ConfigManager on a profile folder made the active one: the usage-limit policies of the
    /// profile, and the getters the engine's data access reads.
    /// </summary>
    [Collection("ActiveProfile")]
    public class ConfigManagerTests : IDisposable
    {
        private const long MB = 1024 * 1024;

        private const string CMPolicyXml =
            "<CMPolicy ProfileID=\"7\">" +
            "<Policy Event=\"InSession\" Type=\"Policy\"><Criteria><LogicalNode Type=\"AND\">" +
            "<Left><Condition Operator=\"EQUALS\"><Network.Media>MobileData</Network.Media></Condition></Left>" +
            "<Right><Condition Operator=\"EQUALS\"><Network.IsRoaming>Yes</Network.IsRoaming></Condition></Right>" +
            "</LogicalNode></Criteria>" +
            "<ActionList><Method Name=\"ENFORCE_USAGE_LIMIT\" Type=\"IgnoreResult\"><Parameter Name=\"UsageLimit\" Value=\"RoamLimit\" /></Method></ActionList></Policy>" +
            "<Policy Event=\"InSession\" Type=\"Policy\"><Criteria><LogicalNode Type=\"AND\">" +
            "<Left><Condition Operator=\"EQUALS\"><Network.Media>WiFi</Network.Media></Condition></Left>" +
            "<Right><Condition Operator=\"INLIST\"><Network.Name>Cafe</Network.Name><Network.Name>Hotel</Network.Name></Condition></Right>" +
            "</LogicalNode></Criteria>" +
            "<ActionList><Method Name=\"WIFI_USAGE_LIMIT\" Type=\"IgnoreResult\"><Parameter Name=\"UsageLimit\" Value=\"NoSuchLimit\" /></Method></ActionList></Policy>" +
            "</CMPolicy>";

        private const string UsageLimitsXml =
            "<UsageLimits><UsageLimit ID=\"RoamLimit\"><BillingCycle Length=\"1\" Unit=\"Month\" Day=\"5\" />" +
            "<FirstWarning Limit=\"400\" Unit=\"MB\" /><Block Limit=\"2\" Unit=\"GB\" DisconnectAfter=\"10\" /></UsageLimit></UsageLimits>";

        private readonly string _profile = Path.Combine(Path.GetTempPath(), "config-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldActive = ActivePath.GetActiveProfileId();
        private const string ProfileId = "9901";

        public ConfigManagerTests()
        {
            Directory.CreateDirectory(_profile);
            File.WriteAllText(Path.Combine(_profile, ConfigManager.ProfileCMPolicyFileName), CMPolicyXml);
            File.WriteAllText(Path.Combine(_profile, "UsageLimits.xml"), UsageLimitsXml);
            using (var key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId)))
            {
                key.SetValue("Path", _profile);
            }
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);
        }

        public void Dispose()
        {
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", _oldActive ?? string.Empty);
            Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId), false);
            Directory.Delete(_profile, true);
        }

        [Fact]
        public void TheProfilesUsageLimitIsFoundByIdIgnoringCase()
        {
            UsageLimit limit;
            Assert.True(ConfigManager.ConfigManagerInstance.GetUsageLimits("roamlimit", out limit));
            Assert.Equal("RoamLimit", limit.ID);
            Assert.Equal("400", limit.FirstWarning.Limit);

            Assert.True(ConfigManager.ConfigManagerInstance.GetUsageLimits("NoSuchLimit", out limit));
            Assert.Null(limit);
        }

        [Fact]
        public void TheUsersLimitsCarryTheAdminLimitsOfTheSameSource()
        {
            List<UserUsageAlert> alerts;
            Assert.True(ConfigManager.ConfigManagerInstance.GetUserUsageLimits(out alerts));

            // No user limits are saved: the three sources come with their defaults, and the admin
            // values of the roaming policy are added to the roaming one.
            UserUsageAlert roaming = alerts.Find(a => a.UsageDataSource == EnumUsageDataSource.MBBRoaming);
            Assert.Equal(-1, roaming.LimitPerMonth);
            Assert.Equal(2048 * MB, roaming.AdminLimitPerMonth);
            Assert.Equal(400 * MB, roaming.AdminInitialWarning);
            Assert.Equal(-1, roaming.AdminIncrementalWarning);
            Assert.Equal(5, roaming.AdminStartBillingPeriod);

            // The Wi-Fi policy names a limit the profile does not have, so no admin values.
            UserUsageAlert wifi = alerts.Find(a => a.UsageDataSource == EnumUsageDataSource.WiFi);
            Assert.Equal(0, wifi.AdminLimitPerMonth);
            UserUsageAlert home = alerts.Find(a => a.UsageDataSource == EnumUsageDataSource.MBBNonRoaming);
            Assert.Equal(0, home.AdminLimitPerMonth);
        }

        private const string EngineXml =
            "<Engine>" +
            "<NetworkDirectory><Directory><DirectoryID>12</DirectoryID><DirectoryFileName>Corp.xml</DirectoryFileName><Media>WiFi</Media>" +
            "<Account AuthFormat=\"corp\\{user}\">CorpAccount</Account></Directory></NetworkDirectory>" +
            "<PolicyList /><Platforms><Windows /></Platforms>" +
            "<Connectivity><SupportedMedia><WiFi><Account AuthFormat=\"{user}@wifi\">WiFiAccount</Account></WiFi><Ethernet /></SupportedMedia><AutoConnect /></Connectivity>" +
            "<Authentication /><TokenAuthentication Enabled=\"no\" /><sydeTixServerInterface />" +
            "<Filters><Filter Name=\"Hotspots\" /><Filter Name=\"Corp\" /></Filters>" +
            "</Engine>";

        [Fact]
        public void TheUsersLimitsAreSavedAsPoliciesAndReadBack()
        {
            string ngc = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NGC")).FullName;
            var wifi = new UserUsageAlert
            {
                UsageDataSource = EnumUsageDataSource.WiFi,
                LimitPerMonth = 5120 * MB,
                InitialWarning = 4096 * MB,
                StartBillingPeriod = 12,
                NetworkNames = new List<string> { "Cafe" }
            };
            try
            {
                Assert.True(ConfigManager.ConfigManagerInstance.UpdateUserUsageLimits(new List<UserUsageAlert> { wifi }));

                List<UserUsageAlert> alerts;
                Assert.True(ConfigManager.ConfigManagerInstance.GetUserUsageLimits(out alerts));
                UserUsageAlert read = alerts.Find(a => a.UsageDataSource == EnumUsageDataSource.WiFi);
                Assert.Equal(new List<string> { "Cafe" }, read.NetworkNames);
                Assert.Equal(5120 * MB, read.LimitPerMonth);
                Assert.Equal(4096 * MB, read.InitialWarning);
                Assert.Equal(-1, read.IncrementalWarning);
                Assert.Equal(12, read.StartBillingPeriod);
                Assert.True(read.WarnAfterMonthlyLimit);
                Assert.Equal(3, alerts.Count);
            }
            finally
            {
                File.Delete(Path.Combine(ngc, "UserCMPolicy.xml"));
                File.Delete(Path.Combine(ngc, "UserUsageLimit.xml"));
            }
        }

        /// <summary>
        /// The engine's data access reads these once the configuration of the profile is loaded.
        /// </summary>
        [Fact]
        public void TheEngineConfigurationOfTheProfileIsReadForTheDataAccess()
        {
            string app = Directory.CreateDirectory(Path.Combine(_profile, "app")).FullName;
            string bin = Path.GetDirectoryName(typeof(ConfigManagerTests).Assembly.Location);
            foreach (string file in new[] { "TemplateMobilityDB.db", "EngineMap.xml", "TemplateEngineUserPref.xml" })
            {
                File.Copy(Path.Combine(bin, file), Path.Combine(app, file));
            }
            File.Copy(Path.Combine(bin, "Profile", "Profile.xml"), Path.Combine(_profile, "Profile.xml"));
            File.WriteAllText(Path.Combine(_profile, "Engine.xml"), EngineXml);
            var manager = new DataStoreManager();
            manager.RemoveAllStores();
            // As the installer leaves it: the service folder (with the user preference template) is known.
            string oldAppDataPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
            using (var key = Registry.LocalMachine.CreateSubKey(Consts.LocalMachine_MobilityClientRegistryPath))
            {
                key.SetValue("AppDataPath", bin);
            }
            int oldState = ActivePath.GetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName);
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName, (int)EnumActivationState.Activated);
            try
            {
                Assert.True(new InitDataStores(new sydeTix.Logger.AppLog("CMT: "), manager).InitializeAllStores(app, _profile, string.Empty));
                ConfigManager config = ConfigManager.ConfigManagerInstance;
                config.Initialize();
                Assert.True(config.IsInitialized);

                Assert.Equal(new List<string> { "<Filter Name=\"Hotspots\" />", "<Filter Name=\"Corp\" />" }, config.GetAvailableNetworkFilters());

                string account, format;
                Assert.True(config.GetAuthInfoByDirectory("12", out account, out format));
                Assert.Equal("CorpAccount", account);
                Assert.Equal("corp\\{user}", format);
                Assert.False(config.GetAuthInfoByDirectory("13", out account, out format));

                Assert.True(config.GetAuthInfoByMedia(EnumMediaType.WiFi, out account, out format));
                Assert.Equal("WiFiAccount", account);
                Assert.Equal("{user}@wifi", format);
                Assert.False(config.GetAuthInfoByMedia(EnumMediaType.Ethernet, out account, out format));

                Assert.Equal("en-US", config.GetGlobalDefaultLocale());

                // The connection policy gets the profile's CMPolicy.xml; no user policies, no network profiles.
                List<Policy> policies;
                Assert.True(config.GetAllUniquePolicies(out policies));
                Assert.Equal(2, policies.Count);
                Assert.All(policies, p => Assert.Equal(EventType.InSession, p.Event));
            }
            finally
            {
                ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath", oldAppDataPath ?? string.Empty);
                ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName, oldState);
                manager.RemoveAllStores();
                System.Data.SQLite.SQLiteConnection.ClearAllPools();
            }
        }

        /// <summary>
        /// A reload with no file-updated subscriber completes; the profile lacks the optional Accounts.xml.
        /// </summary>
        [Fact]
        public void AReloadOfAnOptionalFileTheProfileLacksSucceedsWithNoSubscriber()
        {
            Assert.True(ConfigManager.ConfigManagerInstance.ProcessDownloadedUpdate("Updater.SpecificReload.Directory Accounts.xml"));
        }

        [Fact]
        public void TheUsersVPNConfigurationIsSavedAndReadBack()
        {
            IVPNConfigManager vpn = VPNConfigManager.Instance;
            IVPNConfig config = vpn.GetConfiguration(EnumVPNType.JunosPulse);
            config.VPNConfigAuthOptions.AuthMethod = EnumVPNAuthType.Certificate;
            config.VPNConfigAuthOptions.Realm = "Staff";
            config.VPNConfigConnectivityOptions.AutoReconnect = true;
            config.VPNConfigConnectivityOptions.NumberOfAttempts = 3;
            config.VPNConfigCorpNwOptions.VpnOnCorpNetworkWithMessage = true;
            config.VPNConfigCorpNwOptions.WarningMessage = "VPN_ON_CORP";
            config.VPNConfigCorpNwOptions.WarningMessageType = EnumMessageType.Confirmation;

            Assert.True(vpn.SaveConfiguration(config));
            Assert.True(File.Exists(Path.Combine(_profile, Consts.UserDefVPNConnConfigFileName)));
            Assert.Equal(EnumVPNType.JunosPulse, vpn.ConfiguredType);

            IVPNConfig read = vpn.GetConfigured();
            Assert.Equal(9901, read.ProfileID);
            Assert.True(read.VPNConfigAuthOptions.AuthByCertificate);
            Assert.Equal("Staff", read.VPNConfigAuthOptions.Realm);
            Assert.True(read.VPNConfigConnectivityOptions.AutoReconnect);
            Assert.Equal(3, read.VPNConfigConnectivityOptions.NumberOfAttempts);
            Assert.True(read.VPNConfigCorpNwOptions.VpnOnCorpNetworkWithMessage);
            Assert.Equal("VPN_ON_CORP", read.VPNConfigCorpNwOptions.WarningMessage);
            Assert.Equal(EnumMessageType.Confirmation, read.VPNConfigCorpNwOptions.WarningMessageType);

            // Saving no configuration removes it.
            Assert.True(vpn.SaveConfiguration(null));
            Assert.Null(vpn.GetConfigured());
        }

        [Fact]
        public void AVPNConfigurationOnTheMasterAccountTakesTheDomainTheAccountHolds()
        {
            File.WriteAllText(Path.Combine(_profile, "Accounts.xml"), "<Accounts><ProfileID>1</ProfileID><MasterAccount>Corp</MasterAccount>" +
                "<Account Name=\"Corp\"><Attributes><Domain><DefaultValue>CORP</DefaultValue></Domain>" +
                "<Username Type=\"static\"><DefaultValue>joe</DefaultValue></Username></Attributes></Account></Accounts>");
            MultiAccountMgr.Instance.ReloadAdminAccounts();
            try
            {
                IVPNConfig config = VPNConfigManager.Instance.GetConfiguration(EnumVPNType.JunosPulse);
                config.VPNConfigAuthOptions.AuthMethod = EnumVPNAuthType.Account;
                Assert.True(VPNConfigManager.Instance.SaveConfiguration(config));

                VPNConfigAuthOptions read = VPNConfigManager.Instance.GetConfigured().VPNConfigAuthOptions;
                Assert.Equal("CORP", read.Domain);
                Assert.True(read.RequireUserName);
                Assert.True(read.RequireDomain);
            }
            finally
            {
                File.Delete(Path.Combine(_profile, "Accounts.xml"));
                MultiAccountMgr.Instance.ReloadAdminAccounts();
            }
        }
    }
}
