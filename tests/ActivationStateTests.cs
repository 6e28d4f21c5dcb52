using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.galroLor;
using sydeTix.Shared.MultiUserAccount;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The configuration manager's start on the registry's activation state.
    /// </summary>
    [Collection("ActiveProfile")]
    public class ActivationStateTests
    {
        private static void SetState(EnumActivationState state)
        {
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName, (int)state);
        }

        [Fact]
        public void AwaitingItsCredentialsTheClientImportsThemAndADeactivatedOneIsNotLoaded()
        {
            string bin = Path.GetDirectoryName(typeof(ActivationStateTests).Assembly.Location);
            string oldAppDataPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
            int oldState = ActivePath.GetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName);
            var stores = new DataStoreManager();
            using (var profile = new TempActiveProfile("ActivationStateTest"))
            {
                try
                {
                    string app = Directory.CreateDirectory(Path.Combine(profile.Folder, "app")).FullName;
                    foreach (string file in new[] { "TemplateMobilityDB.db", "EngineMap.xml", "TemplateEngineUserPref.xml" })
                    {
                        File.Copy(Path.Combine(bin, file), Path.Combine(app, file));
                    }
                    File.Copy(Path.Combine(bin, "Profile", "Profile.xml"), Path.Combine(profile.Folder, "Profile.xml"));
                    File.WriteAllText(Path.Combine(profile.Folder, "Engine.xml"), "<Engine><NetworkDirectory /><PolicyList /><Platforms><Windows /></Platforms>" +
                        "<Connectivity><SupportedMedia><Ethernet /></SupportedMedia><AutoConnect /></Connectivity>" +
                        "<Authentication /><TokenAuthentication Enabled=\"no\" /><sydeTixServerInterface /><Filters /></Engine>");
                    using (var key = Registry.LocalMachine.CreateSubKey(Consts.LocalMachine_MobilityClientRegistryPath))
                    {
                        key.SetValue("AppDataPath", bin);
                    }
                    stores.RemoveAllStores();
                    Assert.True(new InitDataStores(new sydeTix.Logger.AppLog("AST: "), stores).InitializeAllStores(app, profile.Folder, string.Empty));
                    ConfigManager config = ConfigManager.ConfigManagerInstance;

                    // No credentials assigned with the profile: the import fails and nothing loads
                    SetState(EnumActivationState.CredentialsImportRequired);
                    Assert.False(config.Initialize());
                    Assert.Equal("DeviceUnregisteredDeactivated", config.ProfileStatus);

                    // With them, the client is activated and its profile loads
                    Assert.True(MultiAccountMgr.Instance.SaveToACAAccount(new Dictionary<ENUMACCOUNTATTRIBUTE, string>
                    {
                        { ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, "aca-user" }, { ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, "aca.example" },
                        { ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, "pw" }, { ENUMACCOUNTATTRIBUTE.ATTR_CREDTYPE, ENUMACACREDTYPE.AUTOASSIGNED.ToString() },
                        { ENUMACCOUNTATTRIBUTE.ATTR_ACTIVATIONEMAIL, "user@example.com" }
                    }));
                    config.Initialize();
                    Assert.True(config.IsInitialized);
                    Assert.Equal((int)EnumActivationState.Activated, ActivePath.GetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName));

                    SetState(EnumActivationState.AcaDeactivated);
                    Assert.False(config.Initialize());
                    Assert.False(config.IsInitialized);
                    Assert.Equal("AcaDeactivated", config.ProfileStatus);
                }
                finally
                {
                    ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath", oldAppDataPath ?? string.Empty);
                    ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.ActivationStateKeyName, oldState);
                    stores.RemoveAllStores();
                    System.Data.SQLite.SQLiteConnection.ClearAllPools();
                }
            }
            MultiAccountMgr.Instance.ReloadAdminAccounts();
        }
    }
}
