using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using sydeTix.Bus;
using sydeTix.Bus.Config;
using sydeTix.BrowserPluginCommon;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Shared.MultiUserAccount;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The bus plug-ins loaded by the default policy from their shipped manifests (RunDLL
    /// files pointed at the loaded library), over a temporary active profile: a system bus, which
    /// is also Bus.Instance's engine, and a user bus for the plug-ins that run as the user.
    /// </summary>
    public class PluginsFixture : IDisposable
    {
        internal static readonly string[] PluginIds =
        {
            "sydeTix.EventsAction", "sydeTix.AppLauncher", "sydeTix.AccountManager", "sydeTix.SystemSettings",
            "sydeTix.RemoteBus", "sydeTix.BrowserAssistantPlugin", "sydeTix.ConnManager", "sydeTix.TroubleShootLog",
        };
        const string ProfileId = "PluginsTests";

        internal readonly BusEngine SystemBus;
        internal readonly BusEngine UserBus;
        internal readonly string Profile = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
        readonly string AppPath;
        readonly string OldActive = ActivePath.GetActiveProfileId();
        readonly string OldDelayedStart = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "DelayedStart");

        public PluginsFixture()
        {
            Directory.CreateDirectory(Profile);
            File.WriteAllText(Path.Combine(Profile, "Accounts.xml"),
                "<Accounts><ProfileID>1</ProfileID><MasterAccount>Corp</MasterAccount><Account Name=\"Corp\"><DisplayText>Corp</DisplayText><Attributes>" +
                "<Username Type=\"static\"><Display><Show>yes</Show><AllowModify>yes</AllowModify><DisplayText>User</DisplayText></Display><DefaultValue>joe</DefaultValue></Username>" +
                "</Attributes></Account></Accounts>");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId)))
                key.SetValue("Path", Profile);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);
            MultiAccountMgr.Instance.ReloadAdminAccounts();

            // the user's own files start empty: the web login store and the quick launch set
            string userData = CurrentUserUtils.GetCurrentUserAppDataPath();
            File.Delete(Path.Combine(userData, "BrowserLogin", "BrowserLoginStore.xml"));
            File.Delete(Path.Combine(userData, "QuickLaunch", "QuickLaunchApps.xml"));

            // the engine service starts with the UI, not when ConnManager loads: this machine has no
            // service manager, so the start thread's ServiceController would end the process
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "DelayedStart", "True");
            Registry.ClassesRoot.DeleteSubKeyTree("clientx", false);

            AppPath = BusFixture.NewAppFolder();
            BusFixture.AddPlugins(AppPath, PluginIds);
            SystemBus = BusFixture.NewSystemBus(AppPath);
            BusEngine own = Bus.Bus.Instance.Engine;
            Bus.Bus.Instance.Engine = SystemBus;
            if (own != null)
                own.Dispose();
            UserBus = new BusEngine(AppPath, PluginCommandContext.User, "PluginsTestsUser" + Guid.NewGuid().ToString("N"), CommandPipeAccessPrivillage.SameUser, "PluginsTestsSys", PluginCommandContext.System);
            UserBus.ApplyPolicy(Path.Combine(AppPath, "BusConfig.xml"), false);
        }

        internal static int Run(BusEngine bus, string command, out string output)
        {
            var sb = new StringBuilder();
            int ret = bus.PluginManager.ExecuteCommand(command, ref sb);
            output = sb.ToString();
            return ret;
        }

        public int Run(string command, out string output)
        {
            return Run(SystemBus, command, out output);
        }

        public int RunAsUser(string command, out string output)
        {
            return Run(UserBus, command, out output);
        }

        /// <summary>
        /// A profile update: the file is replaced and the plug-in's reload handler told so, as the
        /// updater's Updater.SpecificReload.Directory message does.
        /// </summary>
        internal void UpdateProfile(BusEngine bus, string pluginId, string file, string content)
        {
            File.WriteAllText(Path.Combine(Profile, file), content);
            // other test runs on this machine share the registry and its active profile
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);
            string output;
            Assert.Equal(0, Run(bus, pluginId + ".OnUpdateReload Updater.SpecificReload.Directory Other.xml," + file, out output));
        }

        internal static string WaitForFile(string file)
        {
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                Thread.Sleep(100);
            Thread.Sleep(200);
            return File.ReadAllText(file).Trim();
        }

        public void Dispose()
        {
            UserBus.Dispose();
            // the address RemoteBusPlugin hosts its service at
            ServiceTests.EndPipeAccept(new Uri("net.pipe://localhost/sydeTix.RemoteBusService"));
            SystemBus.Dispose();
            Bus.Bus.Instance.Dispose();
            Directory.Delete(AppPath, true);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", OldActive ?? string.Empty);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "DelayedStart", OldDelayedStart ?? string.Empty);
            Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId), false);
            Directory.Delete(Profile, true);
            MultiAccountMgr.Instance.ReloadAdminAccounts();
        }
    }

    [Collection("ActiveProfile")]
    public class PluginsTests : IClassFixture<PluginsFixture>
    {
        readonly PluginsFixture Host;

        public PluginsTests(PluginsFixture host)
        {
            Host = host;
        }

        [Fact]
        public void EveryPluginLoadsWithItsCommandsAndServicesOnItsBus()
        {
            string[] systemCommands = Host.SystemBus.PluginManager.GetCommands().Select(c => c.FullName).ToArray();
            foreach (string id in PluginsFixture.PluginIds)
                Assert.Contains(systemCommands, c => c.StartsWith(id + ".", StringComparison.Ordinal));

            string[] systemServices = Host.SystemBus.PluginManager.GetServices().Select(s => s.Name).ToArray();
            Assert.Contains("sydeTix.EventsAction.EventsActionBusPlugin", systemServices);
            Assert.Contains("sydeTix.AppLauncher.AppLauncherPlugin", systemServices);
            Assert.Contains("sydeTix.AccountManager.AccountManagerPlugin", systemServices);
            Assert.Contains("sydeTix.ConnManager.ConnManagerPlugin", systemServices);
            Assert.Contains("sydeTix.TroubleShootLog.TroubleShootLogPlugin", systemServices);
            Assert.DoesNotContain("sydeTix.BrowserAssistantPlugin.BrowserAssistant", systemServices);
            string[] userServices = Host.UserBus.PluginManager.GetServices().Select(s => s.Name).ToArray();
            Assert.Contains("sydeTix.BrowserAssistantPlugin.BrowserAssistant", userServices);
            Assert.Contains("sydeTix.RemoteBus.RemoteBusPlugin", userServices);
        }

        [Fact]
        public void EventsActionRunsTheActionsConfiguredForABusEvent()
        {
            string marker = Path.Combine(Host.Profile, "sysmode.txt");
            Host.UpdateProfile(Host.SystemBus, "sydeTix.EventsAction", "EventActions.xml",
                "<EventActions><Event Name=\"ConnManager.MsgConnected\">" +
                "<Action ID=\"note\" Type=\"Command\"><Command>var /set PluginsTestsEvent connected</Command></Action></Event>" +
                "<Event Name=\"UI.MsgUIOnStartup\"><Action ID=\"mark\" Type=\"Process\" SystemMode=\"true\"><Program>/bin/sh</Program>" +
                "<Arguments>-c \"echo started &gt; " + marker + "\"</Arguments></Action></Event></EventActions>");
            string output;
            // the plug-in registers its handler through epcmd, which has no pipe here: register as it does
            Assert.Equal(0, Host.Run("message /register /m ConnManager.MsgConnected sydeTix.EventsAction.PerformEventAction", out output));
            Assert.Equal(0, Host.Run("message /send ConnManager.MsgConnected", out output));
            Assert.Equal(0, Host.Run("var /get PluginsTestsEvent", out output));
            Assert.Equal("connected", output);

            Assert.Equal(0, Host.Run("sydeTix.EventsAction.LaunchAppSysMode mark", out output));
            Assert.True(int.Parse(output) > 0);
            Assert.Equal("started", PluginsFixture.WaitForFile(marker));

            // errors: no message, an action id that names no program
            Assert.Equal(1, Host.Run("sydeTix.EventsAction.PerformEventAction", out output));
            Assert.Equal(1, Host.Run("sydeTix.EventsAction.LaunchAppSysMode note", out output));
        }

        [Fact]
        public void AppLauncherListsAndLaunchesTheDefinedApps()
        {
            string launched = Path.Combine(Host.Profile, "launched.txt");
            Host.UpdateProfile(Host.SystemBus, "sydeTix.AppLauncher", "AppLauncher.xml",
                "<AppLauncher><AdminDefined><Applications><Application Type=\"Process\" ID=\"Note\" Name=\"Note\"><Program>/bin/sh</Program>" +
                "<Arguments>-c \"echo $$ACCT:Corp.username$$ &gt; " + launched + "\"</Arguments></Application></Applications>" +
                "<AutoEvents><Event Name=\"ConnManager.MsgConnected\"><Launch><AppID>note</AppID></Launch></Event></AutoEvents></AdminDefined></AppLauncher>");
            string output;
            Assert.Equal(0, Host.Run("sydeTix.AppLauncher.GetInfo", out output));
            Assert.Contains("ID=\"Note\"", output);

            // the account placeholder is filled from the Corp account
            Assert.Equal(0, Host.Run("sydeTix.AppLauncher.LaunchApp note", out output));
            Assert.Equal("joe", PluginsFixture.WaitForFile(launched));
            File.Delete(launched);
            Assert.Equal(0, Host.Run("sydeTix.AppLauncher.OnMsgHandler ConnManager.MsgConnected", out output));
            Assert.Equal("joe", PluginsFixture.WaitForFile(launched));

            // the user's own apps, written by the UI, are read back once the file watcher has seen them
            Assert.Equal(0, Host.Run("sydeTix.AppLauncher.UpdateDefinedApps <AppLauncher><UserDefined><Applications>" +
                "<Application Type=\"URL\" ID=\"Mail\" Name=\"Mail\"><Program>http://mail.example</Program></Application></Applications></UserDefined></AppLauncher>", out output));
            for (int i = 0; i < 100 && !output.Contains("ID=\"Mail\""); i++)
            {
                Thread.Sleep(100);
                Host.Run("sydeTix.AppLauncher.GetUserDefinedInfo", out output);
            }
            Assert.Contains("<UserDefined>", output);
            Assert.Contains("ID=\"Mail\"", output);
            Host.Run("sydeTix.AppLauncher.UpdateDefinedApps", out output);
        }

        [Fact]
        public void AccountManagerSetsTheCredentialsOfAnAccount()
        {
            string output;
            Assert.Equal(0, Host.Run("sydeTix.AccountManager.SetUserCredential /t:Corp /u:\"ann lee\" /p:pw", out output));
            // no user is logged on here, so the account goes to the pre-logon store, a bus variable set through epcmd
            Assert.Equal("Credentials for ann lee are set.", output);

            // no account named, or text that does not parse: the usage comes back
            Assert.Equal(1, Host.Run("sydeTix.AccountManager.SetUserCredential /u:ann", out output));
            Assert.Contains("SetUserCredential /t:<account>", output);
            Assert.Equal(1, Host.Run("sydeTix.AccountManager.SetUserCredential /t:Corp /u:\"~q\"", out output));
        }

        [Fact]
        public void SystemSettingsSetsTheUsersProxyAndTheIpcInstallPath()
        {
            const string internet = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            string output;
            Assert.Equal(0, Host.RunAsUser("sydeTix.SystemSettings.SetProperty /proxy:proxy.example:8080 /exceptions:*.local", out output));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(internet))
            {
                Assert.Equal("proxy.example:8080", key.GetValue("ProxyServer"));
                Assert.Equal(1, key.GetValue("ProxyEnable"));
            }
            Assert.Equal(0, Host.RunAsUser("sydeTix.SystemSettings.SetProperty /proxy:", out output));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(internet))
                Assert.Equal(0, key.GetValue("ProxyEnable"));
            Assert.Equal(1, Host.RunAsUser("sydeTix.SystemSettings.SetProperty /colour:blue", out output));

            Assert.Equal(0, Host.Run(@"sydeTix.SystemSettings.WriteIPCRegistrySetting C:\Program Files\IPC", out output));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(sydeTix.SystemSettings.Consts.LocalMachine_sydeTixConnectEngine))
                Assert.Equal(@"C:\Program Files\IPC", key.GetValue("InstallPath"));
            Assert.Equal(0, Host.Run("sydeTix.SystemSettings.DeleteIPCPathFromRegistry", out output));
            Assert.Null(Registry.LocalMachine.OpenSubKey(sydeTix.SystemSettings.Consts.LocalMachine_sydeTixConnectEngine));
        }

        [Fact]
        public void BrowserAssistantAnswersTheBrowserHelpersRequests()
        {
            Host.UpdateProfile(Host.UserBus, "sydeTix.BrowserAssistantPlugin", "AutoLogon.xml",
                "<AutoLogonConfigDB><AutoLogonConfigurations><AutoLogonConfig url=\"portal.example\" displayName=\"Portal\"><HTMLControls>" +
                "<HTMLControl type=\"text\" id=\"user\"><Account name=\"Corp\"><AccountField>username</AccountField></Account></HTMLControl>" +
                "</HTMLControls></AutoLogonConfig></AutoLogonConfigurations>" +
                "<AutoDetectConfigurations><InputControl type=\"password\"><DetectStrings><Value>pwd</Value></DetectStrings></InputControl></AutoDetectConfigurations></AutoLogonConfigDB>");
            string output;
            // as the browser helper asks: the logon form of a configured site, its account filled in, encrypted
            Assert.Equal(0, Host.RunAsUser("sydeTix.BrowserAssistantPlugin.GetWebAutoLogonConfig  http://portal.example/login", out output));
            AutoLogonConfig logon = AutoLogonConfigDB.Deserialize(BHOCrypto.Decrypt(output));
            Assert.Equal("Portal", logon.DisplayName);
            Assert.Equal("joe", ((HTMLControl)logon.HTMLControlList[0]).ControlValue);
            Assert.Equal(1, Host.RunAsUser("sydeTix.BrowserAssistantPlugin.GetWebAutoLogonConfig http://other.example", out output));
            // another site naming the configured one only in its path or query gets no logon
            Assert.Equal(1, Host.RunAsUser("sydeTix.BrowserAssistantPlugin.GetWebAutoLogonConfig http://other.example/?next=portal.example", out output));
            Assert.Equal(0, Host.RunAsUser("sydeTix.BrowserAssistantPlugin.GetAutoDetectConfig password", out output));
            Assert.Equal("pwd", AutoLogonConfigDB.DeserializeAutoDetectConfig(output).ValueList[0]);

            // a recorded login is saved once the user asked and the connection came up, then forgotten
            Assert.Equal(0, Host.RunAsUser("sydeTix.BrowserAssistantPlugin.CreateConfig <Configuration><URL>http://portal.example/login</URL></Configuration>", out output));
            Assert.Equal(0, Host.RunAsUser("sydeTix.BrowserAssistantPlugin.RememberLogin", out output));
            Assert.Equal(1, Host.RunAsUser("sydeTix.BrowserAssistantPlugin.IsLoginDetailsAvailable", out output));
            Assert.Equal(0, Host.RunAsUser("sydeTix.BrowserAssistantPlugin.OnInternetConnected", out output));
            Assert.Equal(0, Host.RunAsUser("sydeTix.BrowserAssistantPlugin.IsLoginDetailsAvailable", out output));
            Assert.Equal("True", output);
            Assert.Equal(0, Host.RunAsUser("sydeTix.BrowserAssistantPlugin.GetBrowserLoginConfig http://portal.example/login", out output));
            Assert.Equal("http://portal.example/login", BrowserLoginStore.DeserializeWebConfig(output).URL);
            Assert.Equal(0, Host.RunAsUser("sydeTix.BrowserAssistantPlugin.ForgetLogin", out output));
            Assert.Equal(1, Host.RunAsUser("sydeTix.BrowserAssistantPlugin.IsLoginDetailsAvailable", out output));
            Host.RunAsUser("sydeTix.BrowserAssistantPlugin.OnInternetDisconnected", out output);
        }

        [Fact]
        public void ConnManagerRegistersItsLinksAndAnswersWithoutTheEngineService()
        {
            // at load: clientx: links open epcmd.exe with its Activate command
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"clientx\shell\open\command"))
                Assert.EndsWith("epcmd.exe\" sydeTix.ConnManager.Activate \"%1\"", (string)key.GetValue(""));
            string output;
            // no service manager here, and no engine service to ask
            Assert.Equal(1, Host.Run("sydeTix.ConnManager.StartMS", out output));
            Assert.Equal(0, Host.Run("sydeTix.ConnManager.IsInternetAvailable /UseAmIOn", out output));
            Assert.Equal("False", output);
            Assert.Equal(0, Host.Run("sydeTix.TroubleShootLog.WriteLog <Log>test</Log>", out output));

            // argument errors
            Assert.Equal(1, Host.Run("sydeTix.ConnManager.TestServer", out output));
            Assert.Equal("No parameters specified", output);
            Assert.Equal(1, Host.Run("sydeTix.ConnManager.CreateSoftwareUpdateAcceptanceRecord maybe", out output));
            Assert.Equal(1, Host.Run("sydeTix.ConnManager.SetNextAdapter Carrier", out output));
        }

        [Fact]
        public void ConnManagerReportsAnApnExportTheEngineServiceCannotDoAsFailed()
        {
            string output;
            Assert.Equal(1, Host.Run("sydeTix.ConnManager.ExportApnConfiguration " + Path.Combine(Host.Profile, "apn.xml"), out output));
        }

        [Fact]
        public void RemoteBusPublishesABusMessageToItsSessions()
        {
            // Mono's WCF has no duplex session channel, so no RemoteBusClient connects here
            string output;
            Assert.Equal(0, Host.RunAsUser("sydeTix.RemoteBus.PublishMessage ConnManager.MsgConnected", out output));
            Assert.Equal(0, Host.RunAsUser("sydeTix.RemoteBus.GetSessionList", out output));
            Assert.Equal(string.Empty, output);
        }
    }
}
