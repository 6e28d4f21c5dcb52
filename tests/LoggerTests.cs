using System;
using System.IO;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.TroubleshootLogger;
using Xunit;

namespace sydeTix.Tests
{
    // AppLog's file and level are process-wide, so these run one after the other.
    [Collection("AppLog")]
    public class LoggerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "LoggerTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private static string Read(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream, true))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void LineReachesFileAtLevelSetAndNotBelow()
        {
            string file = Path.Combine(_dir, "test.log");
            AppLog.Initialize(file, new LogWriterParamOverrides { ShowProcessInfo = false, EnableThreadsWatcher = false });
            AppLog.Config.LogLevel = LogLevel.INFO;
            IAppLog log = new AppLog("T: ", true);

            log.Info("info {0}", 1);
            log.Error(new InvalidOperationException("boom"));
            log.Verbose("verbose {0}", 2);
            log.Debug("debug {0}", 3);
            AppLog.Config.LogLevel = LogLevel.VERBOSE;
            log.Verbose("verbose {0}", 4);
            AppLog.Config.LogLevel = LogLevel.OFF;
            log.Error("off {0}", 5);
            AppLog.Config.LogLevel = LogLevel.INFO;

            string text = Read(file);
            Assert.Contains("INFO: T: LoggerTests.LineReachesFileAtLevelSetAndNotBelow: info 1", text);
            Assert.Contains("**ERROR**: T: LoggerTests.LineReachesFileAtLevelSetAndNotBelow: System.InvalidOperationException: boom", text);
            Assert.Contains("VERBOSE: T: LoggerTests.LineReachesFileAtLevelSetAndNotBelow: verbose 4", text);
            Assert.DoesNotContain("verbose 2", text);
            Assert.DoesNotContain("debug 3", text);
            Assert.DoesNotContain("off 5", text);
        }

        [Fact]
        public void TroubleshootEntriesGoToTheirOwnFileBesideTheLog()
        {
            AppLog.Initialize(Path.Combine(_dir, "test.log"), new LogWriterParamOverrides { ShowProcessInfo = false, EnableThreadsWatcher = false });
            AppLog.Config.LogLevel = LogLevel.INFO;

            ITroubleShootLog log = new TroubleshootLog();
            log.ClientName = "Auto-connect request";
            log.startCategory("AUTO-CONNECT");
            log.TroubleshootInfo("AUTOCONNECT_SETTINGS", true, "a<b");
            log.Finish();
            new TSLogger().Log(TROUBLESHOOT_LOGLEVEL.OFF, "CND", "CND_EVALUATION_PASSED", "AssignedIP");
            new TSLogger().Log(TROUBLESHOOT_LOGLEVEL.VERBOSE, "CND", "CND_VENUE_DISCOVERED");
            new TSLogger().Log(TROUBLESHOOT_LOGLEVEL.ERROR, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", "Updating files failed");

            string text = Read(Path.Combine(_dir, "Troubleshoot.log"));
            Assert.Contains("Client=\"Auto-connect request\" Category=\"AUTO-CONNECT\" Id=\"AUTOCONNECT_SETTINGS\"><Arg>True</Arg><Arg>a&lt;b</Arg></Entry>", text);
            Assert.Contains("Id=\"CATEGORY_END\"", text);
            Assert.Contains("Level=\"ERROR\" Category=\"PROFILE UPDATE\" Id=\"PROFILEUPDATE_UPDATE_ERROR\"><Arg>Updating files failed</Arg>", text);
            Assert.DoesNotContain("CND_", text);
        }
    }
}
