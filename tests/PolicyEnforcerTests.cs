using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Win32;
using sydeTix.Bus;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.PolicyEnforcer;
using sydeTix.PolicyEnforcer.Config;
using Xunit;
using Enforcement = sydeTix.PolicyEnforcer.Enforcement;
using EnforcementRule = sydeTix.PolicyEnforcer.Config.Enforcement;
using UserInteraction = sydeTix.PolicyEnforcer.UserInteraction;

namespace sydeTix.Tests
{
    /// <summary>
    /// The policy enforcer on a temporary active profile. Here its bus calls (the UI prompt, the
    /// OPSWAT registration check) fail, so no prompt is answered Yes and OPSWAT is not in use.
    /// </summary>
    [Collection("ActiveProfile")]
    public class PolicyEnforcerTests : IDisposable
    {
        static readonly string Running = Process.GetCurrentProcess().ProcessName;
        const string Missing = "no-such-process-4711";

        readonly IAppLog _log = new AppLog("`EnfTest: ");
        readonly TempActiveProfile _profile = new TempActiveProfile("PolicyEnforcerTests");

        public void Dispose()
        {
            _profile.Dispose();
        }

        static string Require(string conditions, string action = "")
        {
            return "<SecureConnect><PreConnect><Enforcement><Require>" + conditions + "</Require>" + action + "</Enforcement></PreConnect></SecureConnect>";
        }

        static string Ask(string message)
        {
            return "<ActionOnFailure><UserInteraction Type=\"Ask\" Message=\"" + message + "\" /></ActionOnFailure>";
        }

        static PolicyEnforcerConfig Parse(string xml)
        {
            using (var r = new StringReader(xml))
                return (PolicyEnforcerConfig)new XmlSerializer(typeof(PolicyEnforcerConfig)).Deserialize(r);
        }

        [Fact]
        public void PluginEnforcesThePreConnectPoliciesOfTheActiveProfile()
        {
            File.WriteAllText(Path.Combine(_profile.Folder, "PolicyEnforcerConfig.xml"),
                "<PolicyEnforcerConfig><InternetPolicy>" + Require("<ConditionRequiredProcess FileName=\"" + Missing + ".exe\">" + Ask("Start it") + "</ConditionRequiredProcess>") + "</InternetPolicy>" +
                "<VPNPolicy>" + Require("<ConditionRequiredProcess FileName=\"" + Running + ".exe\">" + Ask("Start it") + "</ConditionRequiredProcess>") + "</VPNPolicy></PolicyEnforcerConfig>");

            string appPath = TempActiveProfile.NewAppFolderWith("sydeTix.PolicyEnforcer");
            BusEngine engine = BusFixture.NewSystemBus(appPath);
            try
            {
                var output = new StringBuilder();
                // the required process is missing and the prompt is not answered Yes
                Assert.Equal(2, engine.PluginManager.ExecuteCommand("sydeTix.PolicyEnforcer.OnMsgInetPreConnect", ref output));
                Assert.Equal(0, engine.PluginManager.ExecuteCommand("sydeTix.PolicyEnforcer.OnMsgVpnPreConnect", ref output));
                Assert.Equal(0, engine.PluginManager.ExecuteCommand("sydeTix.PolicyEnforcer.OnMsgInetDisconnected", ref output));
            }
            finally
            {
                engine.Dispose();
                Directory.Delete(appPath, true);
            }
        }

        [Fact]
        public void FailuresWithoutAnActionOrAlreadyAcknowledgedLetTheConnectionGoOn()
        {
            var cfg = Parse("<PolicyEnforcerConfig><Default><Conditions><ConditionRequiredProcess FileName=\"" + Missing + ".exe\">" + Ask("default") + "</ConditionRequiredProcess></Conditions></Default></PolicyEnforcerConfig>");
            var userInteraction = new UserInteraction(_log);
            using (var enforcement = new Enforcement(_log, cfg, 0, userInteraction))
            {
                var noAction = Parse("<PolicyEnforcerConfig><InternetPolicy>" + Require("<ConditionRequiredProcess FileName=\"other-" + Missing + "\" />") + "</InternetPolicy></PolicyEnforcerConfig>");
                Assert.True(enforcement.EnforceSecurePreconnect("test", noAction.InternetPolicy.SecureConnect.PreConnect.Enforcement, EnforcementType.Internet));

                // the condition has no action of its own, so the profile's default (Ask) applies
                var byDefault = Parse("<PolicyEnforcerConfig><InternetPolicy>" + Require("<ConditionRequiredProcess FileName=\"" + Missing + ".exe\" />") + "</InternetPolicy></PolicyEnforcerConfig>");
                EnforcementRule rule = byDefault.InternetPolicy.SecureConnect.PreConnect.Enforcement;
                Assert.False(enforcement.EnforceSecurePreconnect("test", rule, EnforcementType.Internet));

                userInteraction.GetCachedAnswers().Add("RequiredProcess:" + Missing + ".exe");
                Assert.True(enforcement.EnforceSecurePreconnect("test", rule, EnforcementType.Internet));
                userInteraction.ClearCachedAnswers();
                Assert.False(enforcement.EnforceSecurePreconnect("test", rule, EnforcementType.Internet));
            }
        }

        [Fact]
        public void SecurityProductsAreNotEnforcedWhileOpswatIsUnlicensedOrMissing()
        {
            var cfg = Parse("<PolicyEnforcerConfig><InternetPolicy>" + Require("<ConditionSecurityCategory SecurityType=\"Antivirus\">" + Ask("Turn on your antivirus") + "</ConditionSecurityCategory>") +
                            "</InternetPolicy><SecurityProductsTable><Section SecurityType=\"Antivirus\"><Vendor Name=\"V\"><Product Name=\"P\" Version=\"1.x\" Match=\"geq\" /></Vendor></Section></SecurityProductsTable></PolicyEnforcerConfig>");
            Assert.Null(GenOpswatAdapter.OesisManager.Instance);
            Assert.False(new Opswat(_log, new OpswatConfig(cfg)).IsProtecting(SecurityType.Antivirus));
            using (var enforcement = new Enforcement(_log, cfg, 0, new UserInteraction(_log)))
                Assert.True(enforcement.EnforceSecurePreconnect("test", cfg.InternetPolicy.SecureConnect.PreConnect.Enforcement, EnforcementType.Internet));
        }

        [Fact]
        public void ProductVersionsMatchExactPrefixesOrAtLeastAVersion()
        {
            Assert.True(VersionMatch.IsMatching("5.2.7", "5.2.x", VersionMatch.CompareType.eq));
            Assert.False(VersionMatch.IsMatching("5.20", "5.2.x", VersionMatch.CompareType.eq));
            Assert.True(VersionMatch.IsMatching("6.1", "5.x", VersionMatch.CompareType.geq));
            Assert.False(VersionMatch.IsMatching("4.9", "5.x", VersionMatch.CompareType.geq));
            Assert.False(VersionMatch.IsMatching("5", "5.1", VersionMatch.CompareType.geq));
        }
    }

    /// <summary>
    /// A temporary folder made the active profile (as the installed client's registry names it)
    /// for one test.
    /// </summary>
    sealed class TempActiveProfile : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid().ToString("N"));
        readonly string _id;
        readonly string _oldActive = ActivePath.GetActiveProfileId();

        public TempActiveProfile(string id)
        {
            _id = id;
            Directory.CreateDirectory(Folder);
            using (var key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, id)))
                key.SetValue("Path", Folder);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", id);
        }

        /// <summary>
        /// A bus app folder with the System plug-in and the shipped manifest of pluginId.
        /// </summary>
        public static string NewAppFolderWith(string pluginId)
        {
            string appPath = BusFixture.NewAppFolder();
            BusFixture.AddPlugins(appPath, pluginId);
            return appPath;
        }

        public void Dispose()
        {
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", _oldActive ?? string.Empty);
            Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, _id), false);
            Directory.Delete(Folder, true);
        }
    }
}
