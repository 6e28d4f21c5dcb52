using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using sydeTix.Bus;
using sydeTix.Bus.Config;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// One system bus in a temporary app folder, with the shipped System plug-in manifest; its
    /// commands reach the bus through PluginHelper, so it also becomes Bus.Instance's engine.
    /// </summary>
    public class BusFixture : IDisposable
    {
        internal readonly BusEngine Engine;
        readonly string AppPath;

        public BusFixture()
        {
            AppPath = NewAppFolder();
            Engine = NewSystemBus(AppPath);
            BusEngine own = Bus.Bus.Instance.Engine;
            Bus.Bus.Instance.Engine = Engine;
            // null when another fixture has already disposed the bus
            if (own != null)
                own.Dispose();
        }

        internal static string NewAppFolder()
        {
            string appPath = Path.Combine(Path.GetTempPath(), "BusTests_" + Guid.NewGuid().ToString("N"));
            AddPlugins(appPath, "System");
            return appPath;
        }

        /// <summary>
        /// Copies the shipped manifests of these plug-ins into the app folder, their
        /// "../../sydeTix.Core.dll" pointed at the loaded library.
        /// </summary>
        internal static void AddPlugins(string appPath, params string[] pluginIds)
        {
            string core = typeof(Command).Assembly.Location;
            foreach (string id in pluginIds)
            {
                XDocument manifest = XDocument.Load(Path.Combine(Path.GetDirectoryName(core), "Plug-ins", id, "plugin.xml"));
                foreach (XElement runDll in manifest.Descendants("RunDLL"))
                    runDll.SetAttributeValue("File", core);
                Directory.CreateDirectory(Path.Combine(appPath, "Plug-ins", id));
                manifest.Save(Path.Combine(appPath, "Plug-ins", id, "plugin.xml"));
            }
        }

        internal static BusEngine NewSystemBus(string appPath)
        {
            var engine = new BusEngine(appPath, PluginCommandContext.System, "BusTestsSys" + Guid.NewGuid().ToString("N"), CommandPipeAccessPrivillage.SameUser, "BusTestsUser", PluginCommandContext.User);
            engine.ApplyPolicy(Path.Combine(appPath, "BusConfig.xml"), false);
            return engine;
        }

        public int Run(string command, out string output)
        {
            var sb = new StringBuilder();
            int ret = Engine.PluginManager.ExecuteCommand(command, ref sb);
            output = sb.ToString();
            return ret;
        }

        public void Dispose()
        {
            Engine.Dispose();
            Bus.Bus.Instance.Dispose();
            Directory.Delete(AppPath, true);
        }
    }

    public class BusTests : IClassFixture<BusFixture>
    {
        readonly BusFixture Host;

        public BusTests(BusFixture bus)
        {
            Host = bus;
        }

        [Fact]
        public void MissingBusConfigLoadsTheDefaultPolicyAndTheSystemPlugin()
        {
            string[] names = Host.Engine.PluginManager.GetCommands().Select(c => c.FullName).ToArray();
            Assert.Contains("System.Var", names);
            Assert.Contains("System.Message", names);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UnsignedBusConfigFallsBackToTheDefaultPolicy(bool unsignedManifest)
        {
            string appPath = BusFixture.NewAppFolder();
            Directory.CreateDirectory(Path.Combine(appPath, "Plug-ins", "Other"));
            File.WriteAllText(Path.Combine(appPath, "Plug-ins", "Other", "plugin.xml"),
                "<Plugin Id=\"Other\"><Command Name=\"Echo\" Context=\"System\"><RunDLL File=\"x.dll\" Class=\"X\" /></Command></Plugin>");
            File.WriteAllText(Path.Combine(appPath, "BusConfig.xml"), "<BusConfig><Load Plugin=\"Other\" /></BusConfig>");
            if (unsignedManifest)
                File.WriteAllText(Path.Combine(appPath, "FilePack.xml"), "<FilePack><File Name=\"BusConfig.xml\" SHA256=\"\" /></FilePack>");

            BusEngine engine = BusFixture.NewSystemBus(appPath);
            try
            {
                string[] names = engine.PluginManager.GetCommands().Select(c => c.FullName).ToArray();
                Assert.Contains("System.Echo", names);
                Assert.DoesNotContain("Other.Echo", names);
            }
            finally
            {
                engine.Dispose();
                Directory.Delete(appPath, true);
            }
        }

        [Fact]
        public void VarSetsGetsParsesAndDeletes()
        {
            string output;
            Assert.Equal(0, Host.Run("var /set BusTestsVar \"hello world\"", out output));
            Assert.Equal(0, Host.Run("var /get BusTestsVar", out output));
            Assert.Equal("hello world", output);
            Assert.Equal(0, Host.Run("var /parse <$$VAR:BusTestsVar$$>", out output));
            Assert.Equal("<hello world>", output);
            Assert.Equal(0, Host.Run("var /delete BusTestsVar", out output));
            Assert.Equal(-3802, Host.Run("var /get BusTestsVar", out output));
        }

        [Fact]
        public void MessageSendReachesTheRegisteredHandler()
        {
            string output;
            Assert.Equal(0, Host.Run("message /register BusTestsMsg var", out output));
            Assert.Equal(0, Host.Run("message /send BusTestsMsg /set BusTestsGot yes", out output));
            Assert.Equal("0 var", output.Trim());
            Host.Run("var /get BusTestsGot", out output);
            Assert.Equal("yes", output);
        }

        [Fact]
        public void EchoAndListAllCommands()
        {
            string output;
            Assert.Equal(0, Host.Run("echo hello  bus", out output));
            Assert.Equal("hello  bus", output);
            Assert.Equal(0, Host.Run("System.ListAllCommands", out output));
            Assert.Contains("System.ListAllCommands", output.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void LogWritesToTheBusLog()
        {
            string marker = "BusTests " + Guid.NewGuid();
            string output;
            Assert.Equal(0, Host.Run("log /debug " + marker, out output));
            string logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"NGC", "Logs");
            Assert.Contains(Directory.GetFiles(logs), f => ReadShared(f).Contains("DEBUG: " + marker));
        }

        static string ReadShared(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.Unicode))
                return reader.ReadToEnd();
        }

        [Fact]
        public void UnknownCommandThrowsCommandNotFound()
        {
            string output;
            var ex = Assert.Throws<CommandNotFoundException>(() => Host.Run("NoSuchCommand /x", out output));
            Assert.Equal("NoSuchCommand", ex.CommandName);
        }

        [Fact]
        public void ACommandLineStepWhoseProgramCannotStartFails()
        {
            var config = new PluginCommand { Name = "Run", Context = PluginCommandContext.System, RunCLI = new[] { "no-such-program.exe /x" } };
            var output = new StringBuilder();
            Assert.NotEqual(0, new Command(config, "Test", Path.GetTempPath()).Execute("", ref output, PluginCommandContext.System));
        }

        [Fact]
        public void RunAsCurrentUserWaitsWithoutATimeAndFailsWhenTheProgramCannotStart()
        {
            string output;
            Assert.Equal(1, Host.Run("RunAsCurrentUser /wait false", out output));
            Assert.True(Host.Run("RunAsCurrentUser no-such-program.exe", out output) < 0);
        }

        [Fact]
        public void UserContextCommandIsSentToThePeerBusPipe()
        {
            string output;
            // no user bus (and on Mono no CallNamedPipe): the send itself fails
            Exception ex = Assert.ThrowsAny<Exception>(() => Host.Run("UserEnvVar PATH", out output));
            Assert.Contains("EPHelperCommandPipeClient", ex.StackTrace);
        }

        [Fact]
        public void PowerStringEvaluatorTestRuns()
        {
            sydeTix.PowerString.Evaluator.Test();
            Assert.Equal("False", new sydeTix.PowerString.Evaluator().Eval("('DSASF2'= 'DSASF2') AND NOT TRUE"));
        }
    }
}
