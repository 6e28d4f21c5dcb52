/*
 * Holds Program's profile-apply entry and a set of developer harnesses. ApplyProfile wraps
 * ProfileUpdater and turns its outcome into an exit code plus a troubleshooting log record. The
 * other methods drive the spec builder, ROP image builder, binary depot builder, spec diff, batch
 * downloader, patcher and SoftwareManager against fixed local paths, writing elapsed times to the
 * debug log. CreateSpecWithBinaries and CreateRopImageWithBinaries are reached from Main. Each
 * creates the output folder, writes its XML there and fills a BinaryDepot subfolder beside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.IO;
using System.Threading;
using sydeTix.SoftwareManager;
using sydeTix.SoftwareManager.Config;
using sydeTix.galroLor;

namespace sydeTix.SoftwareManager
{
    partial class Program
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ApplyProfile(bool overwrite, string profile)
        {
            // Creates the logger on first use and keeps it in the shared static field, so later
            // calls reuse it.
            s_tsLog = s_tsLog ?? new TSLogger();
            try
            {
                ProfileUpdater pu = new ProfileUpdater();
                pu.ApplyProfile(profile, overwrite);

                // Success and failure are both logged at INFO level and are told apart only by the
                // message key.
                s_tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_APPLYNEWPROFILE_COMPLETED");
                return 0;
            }
            catch (System.Exception e)
            {
                // Any exception becomes -1, which Main returns as the process exit code.
                s_tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_APPLYNEWPROFILE_FAILED", e.ToString());
                Utils.DebugLog("failed to patch.");
                Utils.DebugLog(e.ToString());
                return -1;
            }
        }

        private static void ClientPatcherTest()
        {
            // Patches a fixed client folder using a spec, a diff and the downloaded files folder,
            // and writes the report into TempDirectory. Null is passed for the update control file
            // argument.
            ClientPatcher.PatchIt(@"m:\depot\spec.xml", Path.Combine(TempDirectory, "diff.xml"), Path.Combine(TempDirectory, DownloadedFileDirectoryName), @"m:\Open Mobile", null, Path.Combine(TempDirectory, "report.xml"));
        }

        private static void BatchDownloaderTest()
        {
            DateTime startTime = DateTime.Now;

            //get desired spec
            string specFile = @"c:\inetpub\wwwroot\om10\spec.xml";
            SoftwareImageSpec spec = Utils.ReadSpec(specFile);

            //perform diff
            string rootDir = @"v:\open mobile";
            FileTreeDiffs diffs = FileTreeDiffs.DiffSpecAndLocalFile(spec, rootDir);
            // Only added and changed entries make up the download list.
            List<TargetFile> allDiff = new List<TargetFile>();
            allDiff.AddRange(diffs.AddedFiles);
            allDiff.AddRange(diffs.ChangedFiles);

            Utils.DebugLog("Spec diff time: " + (DateTime.Now - startTime));

            //save spec to file for case study
            using (TextWriter textWriter = new StreamWriter(Path.Combine(TempDirectory, "diff.xml")))
            {
                // Serializes the diff by its runtime type into diff.xml so it can be inspected.
                XmlSerializer serializer = new XmlSerializer(diffs.GetType());
                serializer.Serialize(textWriter, diffs);
            }

            startTime = DateTime.Now;
            //perform file download
            string tempDir = Path.Combine(TempDirectory, DownloadedFileDirectoryName);
            if (false == Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            BatchDownloader bd = new BatchDownloader();
            // The event starts unsignalled and is handed to the download task. This harness does
            // not wait on it after DoDownloadTask returns.
            ManualResetEvent evt = new ManualResetEvent(false);
            bd.DoDownloadTask(evt, spec.BinarySource, BatchDownloader.DownloadFileNameSchema.FileNameWithChecksum, tempDir, allDiff);
            Utils.DebugLog("File download time: " + (DateTime.Now - startTime));
        }

        private static void BinaryDepotTest()
        {
            DateTime startTime = DateTime.Now;
            // Depot files here are named with their checksum, the same schema the spec path uses.
            BinaryDepotBuilder.CreateBinaryDepot(@"m:\open mobile", @"m:\bindepot", BatchDownloader.DownloadFileNameSchema.FileNameWithChecksum);

            Utils.DebugLog("Binary Depot creation time: " + (DateTime.Now - startTime));
        }

        private static void SpecTest()
        {
            DateTime startTime = DateTime.Now;
            string rootdir = @"M:\Open Mobile";
            string[] binarySiteURLRoot = { @"http://build-host.example/om10" };

            startTime = DateTime.Now;
            SoftwareImageSpecBuilder.CreateSpec(rootdir, binarySiteURLRoot, @"m:\spec.xml");
            Utils.DebugLog("spec creation time: " + (DateTime.Now - startTime));

            startTime = DateTime.Now;
            // Here DiffSpecAndLocalFile takes a spec file path; the other harnesses pass a loaded
            // SoftwareImageSpec.
            var report = FileTreeDiffs.DiffSpecAndLocalFile(@"m:\spec.xml", rootdir);
            Utils.DebugLog("spec diff from local time: " + (DateTime.Now - startTime));

            Utils.DebugLog("Press ENTER to exit.");
            // Waits for ENTER before and after a forced garbage collection.
            Console.ReadLine();
            GC.Collect();

            Utils.DebugLog("Press ENTER to exit.");
            Console.ReadLine();
        }


        private static void CreateSpecWithBinaries(string srcClientDirectory, string[] binarySiteURLBase, string dst_site_dir)
        {            
            DateTime startTime = DateTime.Now;
            // Creates the output folder if needed, because spec.xml and the BinaryDepot subfolder
            // are written inside it.
            if (false == Directory.Exists(dst_site_dir))
            {
                Directory.CreateDirectory(dst_site_dir);
            }

            SoftwareImageSpecBuilder.CreateSpec(srcClientDirectory, binarySiteURLBase, Path.Combine(dst_site_dir, "spec.xml"));
            string binaryDir = Path.Combine(dst_site_dir, "BinaryDepot");
            if (false == Directory.Exists(binaryDir))
            {
                Directory.CreateDirectory(binaryDir);
            }

            // Depot file names include the checksum, unlike the ROP image path below.
            BinaryDepotBuilder.CreateBinaryDepot(srcClientDirectory, binaryDir, BatchDownloader.DownloadFileNameSchema.FileNameWithChecksum);

            Utils.DebugLog("Spec and binary files have been created, time: " + (DateTime.Now - startTime));
        }

        private static void CreateRopImageWithBinaries(string srcClientDirectory, string[] binarySiteURLBase, string dst_site_dir)
        {
            DateTime startTime = DateTime.Now;
            if (false == Directory.Exists(dst_site_dir))
            {
                Directory.CreateDirectory(dst_site_dir);
            }

            // The image gets the fixed test identity and single command set in RopImageBuilder,
            // plus the given binary site URLs.
            RopImageBuilder.CreateRopImage(srcClientDirectory, binarySiteURLBase, Path.Combine(dst_site_dir, "RopImage.xml"));
            string binaryDir = Path.Combine(dst_site_dir, "BinaryDepot");
            if (false == Directory.Exists(binaryDir))
            {
                Directory.CreateDirectory(binaryDir);
            }

            // Depot file names here omit the checksum.
            BinaryDepotBuilder.CreateBinaryDepot(srcClientDirectory, binaryDir, BatchDownloader.DownloadFileNameSchema.FileNameWithoutChecksum);

            Utils.DebugLog("ROP image and binary files have been created, time: " + (DateTime.Now - startTime));
        }

        private static void SoftwareManagerTest()
        {
            Console.WriteLine("============ Software Manager Test ==================");
            // Runs the manager until ENTER is pressed, then disposes it.
            SoftwareManager sm = new SoftwareManager(SoftwareManagerPlugin.SmConfigFile);
            Console.WriteLine("Software Manager started. press ENTER to exit");
            Console.ReadLine();
            sm.Dispose();
        }
        private static void ROPTest()
        {
            // Overwrites the desired ROP image with a prepared one before the manager starts.
            File.Copy(@"c:\inetpub\wwwroot\om10\ropimage.xml", @"C:\ProgramData\NGC\SoftwareUpdate\DesiredRopImage.xml", true);
            SoftwareManager sm = new SoftwareManager(SoftwareManagerPlugin.SmConfigFile);

            Console.ReadLine();
        }

        private static void ExclusionTest()
        {
            string sourceSpec = @"v:\DesiredSpec.xml";
            SoftwareImageSpec spec = Utils.ReadSpec(sourceSpec);

            string installRoot = @"C:\Program Files (x86)\sydeTix\Open Mobile";

            // Diffs a loaded spec against an installed client folder; the result is only computed.
            FileTreeDiffs diffs = FileTreeDiffs.DiffSpecAndLocalFile(spec, installRoot);

        }

        private static void ProfileUpdaterTest()
        {
            ProfileUpdater pu = new ProfileUpdater();
            // Uses the default overwrite of true, so a matching active profile is replaced and the
            // zip is deleted afterwards.
            pu.ApplyProfile(@"v:\2380.zip");
        }
    }
}
