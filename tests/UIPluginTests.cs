using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using sydeTix.Bus;
using sydeTix.Bus.Config;
using sydeTix.Constants;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The UI plug-in (sydeTix.UI) loaded by the default policy from its shipped manifest on a user
    /// and a system bus. Its commands that reach the user interface stop at the GUI pipe
    /// (kernel32's CallNamedPipe), so these run the ones it answers itself.
    /// </summary>
    public class UIPluginFixture : IDisposable
    {
        internal readonly BusEngine UserBus;
        internal readonly BusEngine SystemBus;
        readonly string AppPath;

        public UIPluginFixture()
        {
            AppPath = BusFixture.NewAppFolder();
            BusFixture.AddPlugins(AppPath, "sydeTix.UI");
            UserBus = new BusEngine(AppPath, PluginCommandContext.User, "UIPluginTestsUser" + Guid.NewGuid().ToString("N"), CommandPipeAccessPrivillage.SameUser, "UIPluginTestsSys", PluginCommandContext.System);
            UserBus.ApplyPolicy(Path.Combine(AppPath, "BusConfig.xml"), false);
            SystemBus = new BusEngine(AppPath, PluginCommandContext.System, "UIPluginTestsSys" + Guid.NewGuid().ToString("N"), CommandPipeAccessPrivillage.SameUser, "UIPluginTestsUser", PluginCommandContext.User);
            SystemBus.ApplyPolicy(Path.Combine(AppPath, "BusConfig.xml"), false);
        }

        public int Run(string command, out string output)
        {
            var sb = new StringBuilder();
            int ret = UserBus.PluginManager.ExecuteCommand(command, ref sb);
            output = sb.ToString();
            return ret;
        }

        public void Dispose()
        {
            UserBus.Dispose();
            SystemBus.Dispose();
            Directory.Delete(AppPath, true);
        }
    }

    [Collection("ActiveProfile")]
    public class UIPluginTests : IClassFixture<UIPluginFixture>
    {
        readonly UIPluginFixture Host;

        public UIPluginTests(UIPluginFixture host)
        {
            Host = host;
        }

        [Fact]
        public void UIPluginRunsItsServiceOnBothBusesAndWarmsUpOnTheUserBus()
        {
            string[] user = Host.UserBus.PluginManager.GetServices().Select(s => s.Name).ToArray();
            Assert.Contains("sydeTix.UI.UIPlugin", user);
            Assert.Contains("sydeTix.UI.WPFPrefetch", user);
            string[] system = Host.SystemBus.PluginManager.GetServices().Select(s => s.Name).ToArray();
            Assert.Contains("sydeTix.UI.UIPlugin", system);
            Assert.DoesNotContain("sydeTix.UI.WPFPrefetch", system);
        }

        [Fact]
        public void HelpSwitchAnswersThatCommandsBlockOnly()
        {
            string output;
            Assert.Equal(0, Host.Run("sydeTix.UI.MessageBoxEX /?", out output));
            Assert.Contains("with /resultVar it goes to that bus variable", output);
            Assert.DoesNotContain("sydeTix.UI.", output);
            Assert.DoesNotContain("toast", output);

            Assert.Equal(0, Host.Run("sydeTix.UI.Minimize -?", out output));
            Assert.Equal("Hides the main window.", output.Trim());
        }

        [Fact]
        public void CredentialsDialogWantsExactlyAnAccountAndAVariable()
        {
            string output;
            Assert.Equal(-1, Host.Run("sydeTix.UI.CredentialsDialog Corp", out output));
            Assert.Equal(-1, Host.Run("sydeTix.UI.CredentialsDialog \"Corp VPN\" userVar extra", out output));
        }

        [Fact]
        public void RegisterDefaultGUIAcceptsOnlyTheProcessOfUIPluginApp()
        {
            string output;
            Assert.Equal(-3800, Host.Run("sydeTix.UI.RegisterDefaultGUI " + Process.GetCurrentProcess().Id, out output));
            Assert.Equal(-3800, Host.Run("sydeTix.UI.RegisterDefaultGUI none", out output));
        }

        [Fact]
        public void NetworkBridgeSupportIsSetOnlyByTrueOrFalse()
        {
            string output;
            Assert.Equal(0, Host.Run("sydeTix.UI.SetIsNetworkBridgeSupported True", out output));
            Host.Run("sydeTix.UI.GetIsNetworkBridgeSupported", out output);
            Assert.Equal("True", output);

            Assert.Equal(0, Host.Run("sydeTix.UI.SetIsNetworkBridgeSupported yes", out output));
            Assert.Contains("Invalid parameter 'yes'", output);
            Host.Run("sydeTix.UI.GetIsNetworkBridgeSupported", out output);
            Assert.Equal("True", output);
            Host.Run("sydeTix.UI.SetIsNetworkBridgeSupported False", out output);
        }

        [Fact]
        public void SetUserLocaleIsRefusedWhenTheMachineForbidsIt()
        {
            // Mono's registry keys do not see what another open key writes: each read opens anew
            object old = Registry.GetValue(UserPreferences, "Language", null);
            string output;
            try
            {
                Host.Run("sydeTix.UI.SetUserLocale fr-FR", out output);
                Assert.Equal("fr-FR", Registry.GetValue(UserPreferences, "Language", null));

                Registry.SetValue(MachineClient, "AllowUserModifyLocale", 0);
                Assert.Equal(0, Host.Run("sydeTix.UI.SetUserLocale de-DE", out output));
                Assert.Equal("fr-FR", Registry.GetValue(UserPreferences, "Language", null));
            }
            finally
            {
                using (RegistryKey machine = Registry.LocalMachine.CreateSubKey(Consts.LocalMachine_MobilityClientRegistryPath))
                    machine.DeleteValue("AllowUserModifyLocale", false);
                using (RegistryKey user = Registry.CurrentUser.CreateSubKey(Consts.CurrentUser_MobilityPreferencesRegistryPath))
                {
                    if (old == null)
                        user.DeleteValue("Language", false);
                    else
                        user.SetValue("Language", old);
                }
            }
        }

        static readonly string UserPreferences = @"HKEY_CURRENT_USER\" + Consts.CurrentUser_MobilityPreferencesRegistryPath;
        static readonly string MachineClient = @"HKEY_LOCAL_MACHINE\" + Consts.LocalMachine_MobilityClientRegistryPath;
    }
}
