using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using sydeTix.Bus;
using sydeTix.galroLor;
using sydeTix.SoftwareManager;
using sydeTix.SoftwareManager.Config;
using sydeTix.StateMachine;
using sydeTix.UpdateAgent.Plugin.ClientTransactions;
using sydeTix.UpdateAgent.Plugin.Tasks;
using Xunit;
using EnumSoftwareSpecMatchResult = sydeTix.Constants.EnumSoftwareSpecMatchResult;
using SmUtils = sydeTix.SoftwareManager.Utils;

namespace sydeTix.Tests
{
    /// <summary>
    /// A system bus in a temporary app folder with the shipped manifests of the update and
    /// migration plug-ins (their RunDLL files pointed at the loaded library), loaded by the default
    /// policy as iPlatformHost loads them. The installed client (the registry's InstallPath) is a
    /// temporary folder.
    /// </summary>
    public class UpdatePluginsFixture : IDisposable
    {
        internal static readonly string[] PluginIds = { "sydeTix.SWUpdateAssist", "sydeTix.Migrator", "sydeTix.SoftwareManager", "sydeTix.Updater", "sydeTix.PBUpdater" };
        const string ProfileId = "UpdateTests";
        internal static readonly string SoftwareUpdateHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NGC", "SoftwareUpdate");

        internal readonly BusEngine Engine;
        internal readonly string ClientDir, ProfileDir, DialDir;
        readonly string AppPath;
        readonly string OldInstallPath, OldActiveProfile, OldActiveDialPath;

        public UpdatePluginsFixture()
        {
            ClientDir = NewFolder("client");
            File.WriteAllText(Path.Combine(ClientDir, "b.txt"), "old b");
            Directory.CreateDirectory(Path.Combine(ClientDir, "omsi", "Plug-ins"));
            OldInstallPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "InstallPath");
            SetClientRegistry("InstallPath", ClientDir);

            // the active profile, where the update agent keeps its caches, and the dial folder
            ProfileDir = NewFolder("profile");
            // Dial-Backup goes beside the dial folder
            DialDir = Path.Combine(NewFolder("dial"), "Dial");
            Directory.CreateDirectory(Path.Combine(DialDir, "directory"));
            OldActiveProfile = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active");
            OldActiveDialPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "ActiveDialPath");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId)))
                key.SetValue("Path", ProfileDir);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "ActiveDialPath", DialDir);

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

        internal static string NewFolder(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "UpdateTests_" + name + "_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static void SetClientRegistry(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Consts.LocalMachine_MobilityClientRegistryPath))
            {
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }

        /// <summary>
        /// The software manager's control files, left by a staged update, go.
        /// </summary>
        internal static void ClearSoftwareUpdateHome()
        {
            foreach (string file in Directory.GetFiles(SoftwareUpdateHome, "*.xml"))
                File.Delete(file);
        }

        public void Dispose()
        {
            Engine.Dispose();
            Directory.Delete(AppPath, true);
            ClearSoftwareUpdateHome();
            SetClientRegistry("InstallPath", OldInstallPath);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", OldActiveProfile ?? string.Empty);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "ActiveDialPath", OldActiveDialPath ?? string.Empty);
            Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId), false);
            foreach (string dir in new[] { ClientDir, ProfileDir, Path.GetDirectoryName(DialDir) })
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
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
    
        static TargetFile Target(string fileName, string content)
        {
            byte[] data = Encoding.UTF8.GetBytes(content);
            return new TargetFile { FileName = fileName, Length = data.Length, DigestValue = System.Security.Cryptography.SHA1.Create().ComputeHash(data) };
        }

        static string WriteXml<T>(string file, T value)
        {
            using (var writer = new StreamWriter(file))
                new XmlSerializer(typeof(T)).Serialize(writer, value);
            return file;
        }

        string WriteSpec(string version, params TargetFile[] targets)
        {
            var spec = new SoftwareImageSpec
            {
                Name = "Open Mobile",
                Version = version,
                BinarySource = new[] { new BinarySource { URL = "http://127.0.0.1:1/" } },
                ClientProgramFile = new SoftwareImageSpecClientProgramFile { Target = targets },
            };
            return WriteXml(Path.Combine(Path.GetTempPath(), "UpdateTests_spec_" + Guid.NewGuid().ToString("N") + ".xml"), spec);
        }

        EnumSoftwareSpecMatchResult Reload(string file)
        {
            string output;
            int ret = Host.Run("sydeTix.SoftwareManager.OnUpdateReload \"" + file + "\" /SrcProfile:\"" + Host.ClientDir + "\" /DstProfile:\"" + Host.ClientDir + "\"", out output);
            File.Delete(file);
            return (EnumSoftwareSpecMatchResult)ret;
        }

        [Fact]
        public void SoftwareManagerQueuesASpecThatChangesTheInstalledClient()
        {
            try
            {
                Assert.Equal(EnumSoftwareSpecMatchResult.Matched, Reload(WriteSpec("2.5.0", Target("b.txt", "new b"))));
                string staged = Path.Combine(UpdatePluginsFixture.SoftwareUpdateHome, "DesiredSpec.xml");
                Assert.Equal("2.5.0", SmUtils.ReadSpec(staged).Version);
                var update = (DesiredUpdate)new XmlSerializer(typeof(DesiredUpdate)).Deserialize(new StringReader(File.ReadAllText(Path.Combine(UpdatePluginsFixture.SoftwareUpdateHome, "DesiredUpdate.xml"))));
                Assert.Equal(Host.ClientDir, update.DstProfileDirectory);
            }
            finally
            {
                UpdatePluginsFixture.ClearSoftwareUpdateHome();
            }
        }

        [Fact]
        public void SpecMatchingComparesDigestsAndTheInstalledVersion()
        {
            UpdatePluginsFixture.ClearSoftwareUpdateHome();
            // every file as installed: nothing to do
            Assert.Equal(EnumSoftwareSpecMatchResult.RedundantSpecFile, Reload(WriteSpec("2.5.0", Target("b.txt", "old b"))));
            // a file the client lacks is to be added
            try
            {
                Assert.Equal(EnumSoftwareSpecMatchResult.Matched, Reload(WriteSpec("2.5.0", Target("b.txt", "old b"), Target("bin/a.txt", "a"))));
            }
            finally
            {
                UpdatePluginsFixture.ClearSoftwareUpdateHome();
            }
            // the installed version, whatever its files: no update
            UpdatePluginsFixture.SetClientRegistry("CurrentVersion", "2.5.0");
            try
            {
                Assert.Equal(EnumSoftwareSpecMatchResult.RedundantSpecFile, Reload(WriteSpec("2.5.0", Target("b.txt", "new b"))));
            }
            finally
            {
                UpdatePluginsFixture.SetClientRegistry("CurrentVersion", null);
            }

            var diff = FileTreeDiffs.DiffSpecAndLocalFile(new SoftwareImageSpec { ClientProgramFile = new SoftwareImageSpecClientProgramFile {
                Target = new[] { Target("b.txt", "new b"), Target("c.txt", "c") },
                Exclusion = new[] { new ExclusionIgnoredFile { FileName = "c.txt", DoNotAdd = true } } } }, Host.ClientDir);
            Assert.Equal(new[] { "b.txt" }, diff.ChangedFiles.Select(f => f.FileName));
            Assert.Empty(diff.AddedFiles);
        }

        [Fact]
        public void DownloadedFilesAreKeptOnlyWhenTheirDigestMatches()
        {
            string dir = UpdatePluginsFixture.NewFolder("downloads");
            try
            {
                TargetFile file = Target("bin/a.txt", "good");
                string cached = Path.Combine(dir, SmUtils.TargetFile2BinDepotFile(file));
                File.WriteAllText(cached, "good");
                Assert.Equal(0, BatchDownloader.EstimateDownloadSize(dir, new List<TargetFile> { file }));
                File.WriteAllText(cached, "bad!");
                Assert.Equal(4, BatchDownloader.EstimateDownloadSize(dir, new List<TargetFile> { file }));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UnsignedSpecsAndRunOncePackagesAreRefused()
        {
            // an unsigned spec is staged but never diffed, whatever version it declares
            Assert.Equal(EnumSoftwareSpecMatchResult.Matched, Reload(WriteSpec("2.4.1", Target("b.txt", "new b"))));

            // an unsigned run-once image is dropped by the worker, not run
            string image = WriteXml(Path.Combine(Path.GetTempPath(), "UpdateTests_rop.xml"), new RunOncePackageImage
            {
                RunOncePackage = new[] { new sydeTix.SoftwareManager.Config.RunOncePackage { UID = "1", Name = "rop", RunCLI = new[] { new RunCLI { Value = "touch /tmp/UpdateTests_rop_ran" } } } },
            });
            Assert.Equal(EnumSoftwareSpecMatchResult.RedundantSpecFile, Reload(image));
            string desired = Path.Combine(UpdatePluginsFixture.SoftwareUpdateHome, "DesiredRopImage.xml");
            for (int i = 0; i < 100 && File.Exists(desired); i++)
                Thread.Sleep(200);
            Assert.False(File.Exists(desired));
            Assert.False(File.Exists("/tmp/UpdateTests_rop_ran"));
            Assert.False(File.Exists(Path.Combine(UpdatePluginsFixture.SoftwareUpdateHome, "Diff.xml")));
            UpdatePluginsFixture.ClearSoftwareUpdateHome();
        }

        [Fact]
        public void SoftwareManagerProgramBuildsASpecAndPatchesTheClientUpToTheServiceRestart()
        {
            string newClient = UpdatePluginsFixture.NewFolder("newclient"), site = UpdatePluginsFixture.NewFolder("site"), dst = UpdatePluginsFixture.NewFolder("dst");
            MethodInfo main = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(typeof(Command).Assembly.Location), "sydeTix.SoftwareManager.exe"))
                .GetType("sydeTix.SoftwareManager.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            try
            {
                File.WriteAllText(Path.Combine(newClient, "b.txt"), "new b");
                Directory.CreateDirectory(Path.Combine(newClient, "bin"));
                File.WriteAllText(Path.Combine(newClient, "bin", "a.txt"), "a");
                File.WriteAllText(Path.Combine(dst, "b.txt"), "old b");
                Directory.CreateDirectory(Path.Combine(dst, "omsi", "Plug-ins"));
                Directory.CreateDirectory(Path.Combine(dst, "x", "y"));
                File.WriteAllText(Path.Combine(dst, "x", "y", "c.txt"), "c");
                File.WriteAllText(Path.Combine(dst, "x", "d.txt"), "d");
                Directory.CreateDirectory(Path.Combine(site, "profile", "p", "q"));
                File.WriteAllText(Path.Combine(site, "profile", "p", "q", "e.txt"), "e");

                Assert.Equal(0, main.Invoke(null, new object[] { new[] { "/CreateSpec", newClient, "http://127.0.0.1:1/", site } }));
                string spec = Path.Combine(site, "spec.xml"), diff = Path.Combine(site, "diff.xml");
                FileTreeDiffs changes = FileTreeDiffs.DiffSpecAndLocalFile(spec, dst);
                // removed files of a subfolder before those of its parent, both folders left empty
                changes.RemovedFiles.AddRange(new[] { Path.Combine(dst, "x", "y", "c.txt"), Path.Combine(dst, "x", "d.txt") });
                WriteXml(diff, changes);
                // the profile moves to a folder that does not exist yet
                string update = WriteXml(Path.Combine(site, "update.xml"), new DesiredUpdate { SrcProfileDirectory = Path.Combine(site, "profile"), DstProfileDirectory = Path.Combine(site, "moved") });

                // the files are patched; restarting the client's Windows services fails here
                Assert.Equal(-1, main.Invoke(null, new object[] { new[] { "/PatchClient", spec, diff, Path.Combine(site, "BinaryDepot"), dst, update, Path.Combine(site, "report.xml") } }));
                Assert.Equal("new b", File.ReadAllText(Path.Combine(dst, "b.txt")));
                Assert.Equal("a", File.ReadAllText(Path.Combine(dst, "bin", "a.txt")));
                Assert.False(File.Exists(spec));
                Assert.Equal("e", File.ReadAllText(Path.Combine(site, "moved", "p", "q", "e.txt")));
            }
            finally
            {
                UpdatePluginsFixture.SetClientRegistry("CurrentVersion", null);
                foreach (string dir in new[] { newClient, site, dst })
                    Directory.Delete(dir, true);
            }
        }
    
        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        static string VersionList(string url, string version)
        {
            return "<GlobalVersion><PhonebookFileInfo><N>pbook.txt</N><U>" + url + "pbook.txt</U><T>t</T><V>" + version + "</V><P>directory</P></PhonebookFileInfo></GlobalVersion>";
        }

        /// <summary>
        /// The update agent runs a download job; its transfer task asks the bus whether the Internet
        /// is reachable (epcmd, no pipe here), so the test fetches each file through the agent's web
        /// client into the job's cache and reports it done, as the transfer task does.
        /// </summary>
        void RunUpdaterJob(string jobFile)
        {
            string output;
            Assert.Equal(0, Host.Run("sydeTix.Updater.DownloadJob " + jobFile, out output));
            string jobId = Job.Load(jobFile).JobID;
            JobStateMachine task = null;
            Assert.True(WaitFor(() => (task = StateMachineManager.Get<JobStateMachine>().LastOrDefault(t => t.Job.JobID == jobId)) != null
                && task.Job.ResourceList.All(r => r.Status == ResourceStatus.Transfering)));
            foreach (FileManifest resource in task.Job.ResourceList.ToList())
            {
                string name, file = Path.Combine(resource.Location, Path.GetFileName(new Uri(resource.URLs[0]).AbsolutePath));
                Directory.CreateDirectory(resource.Location);
                Assert.True(sydeTix.UpdateAgent.Plugin.HttpTransferImpl.Instance.DownloadFile(resource.URLs[0], file, out name, false));
                resource.Location = file;
                task.FileDownloadCompleted(resource, true);
            }
        }

        [Fact]
        public void PhonebookUpdateIsDownloadedByTheUpdateAgentAndMergedIntoTheDialFolder()
        {
            string dial = Host.DialDir, dialNew = Path.Combine(dial, "Dial-New"), output;
            File.WriteAllText(Path.Combine(dial, "directory", "pbook.txt"), "old phonebook");
            using (var server = new LocalWebServer(ctx => LocalWebServer.Reply(ctx, 200,
                ctx.Request.Url.AbsolutePath == "/ver.win/global.ver" ? VersionList("http://" + ctx.Request.Url.Authority + "/", "2") : "new phonebook")))
            {
                ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "PBServerURL", server.Url);
                try
                {
                    // a connection starts the check: a job for the version list, for the update agent
                    Assert.Equal(0, Host.Run("sydeTix.PBUpdater.OnMsgConnected", out output));
                    string versionJob = Path.Combine(dial, "globalverjob.xml");
                    Assert.Equal(server.Url + "ver.win/global.ver", Job.Load(versionJob).ResourceList.Single().URLs.Single());
                    RunUpdaterJob(versionJob);
                    Assert.True(WaitFor(() => File.Exists(Path.Combine(dialNew, "global.ver"))));
                    // the agent's reload message reaches the phonebook agent
                    Assert.Equal(0, Host.Run("sydeTix.PBUpdater.OnUpdateReload global.ver", out output));
                    string phonebookJob = Path.Combine(dial, "pbfilesjob.xml");
                    Assert.True(WaitFor(() => File.Exists(phonebookJob)));

                    RunUpdaterJob(phonebookJob);
                    Assert.True(WaitFor(() => File.Exists(Path.Combine(dialNew, "pbook.txt"))));
                    Assert.Equal(0, Host.Run("sydeTix.PBUpdater.OnUpdateReload pbook.txt", out output));
                    // merged, and the version list kept for the next check (Mono then fails to open its
                    // access to everyone: no Windows ACLs here)
                    Assert.True(WaitFor(() => File.Exists(Path.Combine(dial, "global.ver.bak"))));
                    Assert.Equal("new phonebook", File.ReadAllText(Path.Combine(dial, "directory", "pbook.txt")));
                }
                finally
                {
                    ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "PBServerURL", string.Empty);
                }
            }
        }

        [Fact]
        public void AnUnchangedVersionListStartsNoPhonebookDownload()
        {
            string dial = Host.DialDir, dialNew = Path.Combine(dial, "Dial-New"), output;
            string list = VersionList("http://127.0.0.1:1/", "7");
            File.WriteAllText(Path.Combine(dial, "global.ver.bak"), list);
            Directory.CreateDirectory(dialNew);
            File.WriteAllText(Path.Combine(dialNew, "global.ver"), list);
            File.Delete(Path.Combine(dial, "pbfilesjob.xml"));

            Assert.Equal(0, Host.Run("sydeTix.PBUpdater.OnUpdateReload global.ver", out output));
            Assert.True(WaitFor(() => !Directory.Exists(dialNew)));
            Assert.False(File.Exists(Path.Combine(dial, "pbfilesjob.xml")));
        }

        [Fact]
        public void UpdateAgentDownloadsAFileOnlyFromAWorkingUrl()
        {
            // relative: the command line takes a leading "/" for a switch
            string local = "UpdateTests_downloaded.bin", output;
            using (var server = new LocalWebServer(ctx => LocalWebServer.Reply(ctx, ctx.Request.Url.AbsolutePath == "/file.bin" ? 200 : 404, "payload")))
            {
                Assert.Equal(0, Host.Run("sydeTix.Updater.DownloadFile \"" + server.Url + "file.bin\" \"" + local + "\"", out output));
                Assert.Equal("payload", File.ReadAllText(local));
                File.Delete(local);
                Assert.Equal(-1, Host.Run("sydeTix.Updater.DownloadFile \"" + server.Url + "missing.bin\" \"" + local + "\"", out output));
                Assert.Contains("Failed to download", output);
                Assert.False(File.Exists(local));
            }
        }

        /// <summary>
        /// The SQM uploader hands a queued record to the update agent by service name; the agent
        /// keeps a copy in its upload cache for the service the definition names, and its transfer
        /// task (whose Internet check goes through epcmd, no pipe here) posts it to that URL.
        /// </summary>
        [Fact]
        public void SqmRecordsAreCachedForTheirServiceAndPostedToItsUrl()
        {
            string record = Path.Combine(Host.ProfileDir, "Usage_processing_1.xml"), definition = Path.Combine(Host.ProfileDir, "ServiceInterface.xml"), output;
            File.WriteAllText(record, "<SQM><Usage/></SQM>");
            using (var server = new LocalWebServer(ctx => LocalWebServer.Reply(ctx, 200, "")))
            {
                var service = new UpdateService();
                service.ResourceList.Add(new FileManifest { Name = "SQM", URLs = { server.Url } });
                service.Store(definition);
                try
                {
                    // the agent reads the definition on its next pass
                    Assert.True(WaitFor(() => 0 == Host.Run("sydeTix.Updater.UploadFile SQM;" + record, out output)));
                    Assert.Equal(1, Host.Run("sydeTix.Updater.UploadFile Usage;" + record, out output));

                    string cached = Directory.GetFiles(Directory.GetDirectories(sydeTix.UpdateAgent.Plugin.ActivePathHelper.GetUploadCachePath(), "*._.SQM").Single()).Single();
                    Assert.Equal("Usage_processing_1.xml", Path.GetFileName(cached));
                    Assert.True(sydeTix.UpdateAgent.Plugin.HttpTransferImpl.Instance.UploadFile(server.Url, cached));
                    Assert.Equal("<SQM><Usage/></SQM>", server.LastBody);
                }
                finally
                {
                    File.Delete(definition);
                }
            }
        }

        [Fact]
        public void AnUploadSendsTheRecordWithoutItsByteOrderMarkAndCountsOnlyAnOk()
        {
            string record = Path.Combine(Host.ProfileDir, "Usage_bom.xml");
            File.WriteAllBytes(record, new byte[] { 0xEF, 0xBB, 0xBF }.Concat(Encoding.ASCII.GetBytes("<SQM/>")).ToArray());
            int status = 200;
            using (var server = new LocalWebServer(ctx => LocalWebServer.Reply(ctx, status, "")))
            {
                Assert.True(sydeTix.UpdateAgent.Plugin.HttpTransferImpl.Instance.UploadFile(server.Url, record));
                Assert.Equal("<SQM/>", server.LastBody);
                // a redirect has not taken the record, which stays queued
                status = 302;
                Assert.False(sydeTix.UpdateAgent.Plugin.HttpTransferImpl.Instance.UploadFile(server.Url, record));
            }
            File.Delete(record);
        }

        [Fact]
        public void AChunkIsTheRangeAskedForUnderTheNameTheServerGives()
        {
            using (var server = new LocalWebServer(ctx =>
            {
                ctx.Response.AddHeader("Content-Disposition", "attachment; filename=\"pbook.txt\"");
                if (ctx.Request.Headers["Range"] != "bytes=3-6")
                {
                    LocalWebServer.Reply(ctx, 200, "0123456789");
                    return;
                }
                ctx.Response.AddHeader("Content-Range", "bytes 3-6/10");
                LocalWebServer.Reply(ctx, 206, "3456");
            }))
            {
                var file = new FileManifest { URLs = { server.Url + "pbook" } };
                byte[] data;
                Assert.True(sydeTix.UpdateAgent.Plugin.HttpTransferImpl.Instance.DownloadFileChunck(server.Url + "pbook", file, 3, 4, out data));
                Assert.Equal("3456", Encoding.ASCII.GetString(data));
                Assert.Equal("pbook.txt", file.FileName);
            }
        }

        [Fact]
        public void AnUpdateWhoseArchiveDoesNotUnzipFails()
        {
            string dir = UpdatePluginsFixture.NewFolder("zipjob");
            using (var server = new LocalWebServer(ctx => LocalWebServer.Reply(ctx, 200, "not a zip")))
            {
                var job = new Job { JobID = "UpdateTestsZipJob", ServiceName = "DialPhonebook" };
                job.ResourceList.Add(new FileManifest { Name = "DialPhonebook", Direction = Direction.Download, Compressed = true, URLs = { server.Url + "pbook.zip" } });
                job.Store(dir);
                RunUpdaterJob(Path.Combine(dir, job.JobID + ".xml"));
                JobStateMachine task = StateMachineManager.Get<JobStateMachine>().Last(t => t.Job.JobID == job.JobID);
                Assert.True(WaitFor(() => JobState.Terminated.Equals(task.CurrentState)));
                Assert.Equal(ResourceStatus.Failed, task.Job.ResourceList.Single().Status);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AChunkThatCameFasterThanTheReferenceLinkMakesTheNextChunkLarger()
        {
            var throttle = new sydeTix.UpdateAgent.Plugin.Throttle();
            int before = throttle.ChunkSize;
            // 20 ms is far less than even the smallest chunk (32 KB) takes at 125000 bytes a second
            Thread.Sleep(20);
            throttle.Measure();
            Assert.True(throttle.ChunkSize > before || throttle.ChunkSize == 2 * 1024 * 1024, before + " -> " + throttle.ChunkSize);
        }
    }
}
