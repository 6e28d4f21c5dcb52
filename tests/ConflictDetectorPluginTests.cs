using System;
using System.IO;
using System.Text;
using System.Threading;
using ConflictDetection.Harness;
using Microsoft.Win32;
using sydeTix.Bus;
using sydeTix.Logger;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The plug-in as the bus host loads it, on a temporary active profile. Its pipe servers can be
    /// held once a process, so only this test starts them.
    /// </summary>
    [Collection("ActiveProfile")]
    public class ConflictDetectorPluginTests : IDisposable
    {
        const string TestKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\sydeTixConflictPluginTests";
        readonly IAppLog _log = new AppLog("`ConflTest: ");
        readonly TempActiveProfile _profile = new TempActiveProfile("ConflictDetectorPluginTests");

        public void Dispose()
        {
            _profile.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\sydeTixConflictPluginTests", false);
        }

        static bool WaitForMode(string mode)
        {
            for (int i = 0; i < 300; i++)
            {
                if (mode.Equals(Registry.GetValue(TestKey, "Mode", null)))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void PluginResolvesOnTheHarnessRequestAndRestoresOnTheBusCommand()
        {
            Registry.SetValue(TestKey, "Mode", "on");
            File.WriteAllText(Path.Combine(_profile.Folder, "ConflictDetectionConfig.xml"),
                "<ConflictDetectionConfig><PollInterval TimeInterval=\"00:10:00\" /><Resources><Variables /><Actions /></Resources>" +
                "<Conflicts><Conflict id=\"mode\" Title=\"Mode is on\"><IsApplicable><bool.const value=\"true\" /></IsApplicable>" +
                "<ResolveConflict><Triggers><OnUserRequest Message=\"Turn it off\" /></Triggers>" +
                "<Condition><IsRegistryEq Key=\"" + TestKey + "\" ValueName=\"Mode\" To=\"on\" /></Condition>" +
                "<Actions><SetRegistry Key=\"" + TestKey + "\" ValueName=\"Mode\" Value=\"off\" /></Actions></ResolveConflict>" +
                "<RestoreState><Triggers><OnUserRequest Message=\"Turn it on\" /></Triggers>" +
                "<Actions><SetRegistry Key=\"" + TestKey + "\" ValueName=\"Mode\" Value=\"on\" /></Actions></RestoreState>" +
                "</Conflict></Conflicts></ConflictDetectionConfig>");

            string appPath = TempActiveProfile.NewAppFolderWith("sydeTix.ConflictDetector");
            BusEngine engine = BusFixture.NewSystemBus(appPath);
            var sender = new ConflictTableTriggers.Sender(_log, () => { });
            try
            {
                var output = new StringBuilder();
                // blocks until the detector has run the pre-connect trigger
                Assert.Equal(0, engine.PluginManager.ExecuteCommand("sydeTix.ConflictDetector.OnMsgInetPreConnect", ref output));

                sender.Connect();
                sender.OnUIResolveRequest("mode");
                Assert.True(WaitForMode("off"));

                Assert.Equal(0, engine.PluginManager.ExecuteCommand("sydeTix.ConflictDetector.TriggerUIRestoreRequest mode", ref output));
                Assert.True(WaitForMode("on"));
            }
            finally
            {
                sender.Disconnect();
                engine.Dispose();
                Directory.Delete(appPath, true);
            }
        }
    }
}
