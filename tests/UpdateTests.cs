using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using sydeTix.Bus;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// A system bus in a temporary app folder with the shipped manifests of the update and
    /// migration plug-ins (their RunDLL files pointed at the loaded library), loaded by the default
    /// policy as iPlatformHost loads them.
    /// </summary>
    public class UpdatePluginsFixture : IDisposable
    {
        internal static readonly string[] PluginIds = { "sydeTix.SWUpdateAssist", "sydeTix.Migrator" };

        internal readonly BusEngine Engine;
        readonly string AppPath;

        public UpdatePluginsFixture()
        {
            AppPath = BusFixture.NewAppFolder();
            string core = typeof(Command).Assembly.Location;
            foreach (string id in PluginIds)
            {
                XDocument manifest = XDocument.Load(Path.Combine(Path.GetDirectoryName(core), "Plug-ins", id, "plugin.xml"));
                foreach (XElement runDll in manifest.Descendants("RunDLL"))
                    runDll.SetAttributeValue("File", core);
                Directory.CreateDirectory(Path.Combine(AppPath, "Plug-ins", id));
                manifest.Save(Path.Combine(AppPath, "Plug-ins", id, "plugin.xml"));
            }
            Engine = BusFixture.NewSystemBus(AppPath);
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
            Directory.Delete(AppPath, true);
        }
    }

    public class UpdatePluginsTests : IClassFixture<UpdatePluginsFixture>
    {
        const string OesisClass = @"Software\Classes\CLSID\{D6E7D82D-3230-4374-BC81-8B580DB5CEDD}";
        readonly UpdatePluginsFixture Host;

        public UpdatePluginsTests(UpdatePluginsFixture host)
        {
            Host = host;
        }

        [Fact]
        public void SWUpdateAssistAnswersWhetherTheOpswatLibraryIsRegistered()
        {
            string output;
            // no COM class, no registration and no install path here: not registered
            Assert.Equal(1, Host.Run("sydeTix.SWUpdateAssist.IsOPSWATLibraryRegistered", out output));

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(OesisClass + @"\InprocServer32"))
                key.SetValue("", @"C:\Program Files\sydeTix\opswat\OesisCom.dll");
            try
            {
                Assert.Equal(0, Host.Run("sydeTix.SWUpdateAssist.IsOPSWATLibraryRegistered", out output));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(OesisClass, false);
            }
        }

        [Fact]
        public void MigratorMessageHandlerAnswersItsCommandLine()
        {
            string output;
            Assert.Equal(0, Host.Run("sydeTix.Migrator.OnMsgHandler", out output));
            Assert.Contains("No message provided", output);
            Assert.Equal(0, Host.Run("sydeTix.Migrator.OnMsgHandler OS.MsgSessionChange.SessionLogon", out output));
        }
    }
}
