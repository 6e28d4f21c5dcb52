/*
 * Manages client software updates and run-once packages through control files kept in a shared
 * application-data folder, processed by one background worker thread. Callers such as
 * ApplySoftwareImage, ApplyRopImage and GetUpdates only write or refresh control files and set
 * WorkAlert. The worker thread wakes on that alert and runs DoWork and then
 * DoWorkForRunOncePackage. DoWork handles a patcher report, or else verifies the signed desired
 * spec, diffs it against installed files, downloads what is missing or changed with user prompts
 * and retry holds, then copies the patcher to a temp folder and runs it with the control-file
 * paths. DoWorkForRunOncePackage verifies a signed package image, downloads its targets and
 * executes each package not yet run. ToStopAllThreads, set by Dispose, ends the worker's waits and
 * its loop.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;

using sydeTix.Logger;
using sydeTix.galroLor;
using sydeTix.Constants;
using System.Windows.Forms;
using System.Text;
using Microsoft.Win32;
using sydeTix.SoftwareManager.Resource;
using System.ServiceProcess;
using System.Linq;
using System.Timers;
using sydeTix.SoftwareManager.Config;

namespace sydeTix.SoftwareManager
{
    /// <summary>
    /// Owns the worker thread and the state it reads between passes: the config, prompt flags,
    /// postpone and failure timers, and the download state reported by GetUpdates. Public methods
    /// run on the callers' threads and hand work to the worker by writing control files and setting
    /// WorkAlert.
    /// </summary>
    internal class SoftwareManager : IDisposable
    {
        const int MAX_WORKERTHREAD_TERMINATION_TIMEOUT = 30000;
        const int InitialSoftwareUpdateCheckDelay = 20000;
        const int FollowingSoftwareUpdateCheckDelay = 10000;
        /// <summary>
        /// Number of declined download prompts after which DoWork stops asking and downloads
        /// without a prompt; each No answer adds one and nothing in this class resets it, so after
        /// 45 refusals the next pass goes straight to the download.
        /// </summary>
        const int MaxDownloadPostponeCounter = 45;

        /// <summary>
        /// Timeout passed to both message boxes below: 60 * 59 * 1000 = 3,540,000 ms, that is 59
        /// minutes.
        /// </summary>
        const uint DefaultSoftwareUpdatePromptTimeout = 60 * 59 * 1000;
		
		/// <summary>
		/// Name given to the patcher executable when it is copied into ClientPatcherTempDirectory;
		/// DoWork launches it from there.
		/// </summary>
		private const string PatcherExeTempFileName = "sydeTixPatcher.exe";
        // the patcher is the software manager's program, beside the library that holds this class
        private static readonly string PatcherAppFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "sydeTix.SoftwareManager.exe");
        /// <summary>
        /// Process.GetProcessesByName takes names without an extension, hence
        /// GetFileNameWithoutExtension; DoWork uses this name to detect a patcher that is still
        /// running.
        /// </summary>
        private static readonly string PatcherAppName = Path.GetFileNameWithoutExtension(PatcherAppFile);
	protected object syncRoot = new object();
	
        /// <summary>
        /// Troubleshooting log shared by all instances; each milestone of an update or run-once
        /// pass is recorded here under the SOFTWARE category.
        /// </summary>
        static sydeTix.galroLor.TSLogger _tsLog = new sydeTix.galroLor.TSLogger();

        /// <summary>
        /// When true, IsSpecMatched also skips a spec whose only difference is removed files.
        /// </summary>
        public static readonly bool PreserveProgramFileBinaries = false;
        bool Disposing;
        /// <summary>
        /// Last successfully parsed configuration, null until ApplyConfig succeeds. A loaded config
        /// whose ClientSoftwareUpdate is null turns update off, while a null config leaves update
        /// on.
        /// </summary>
        SoftwareManagerConfig SmConfig;
        /// <summary>
        /// Set to Downloading only around the DoWork download, and back to Idle in that finally
        /// block and after each worker pass; GetUpdates reads it to tell the user a download is
        /// already under way.
        /// </summary>
        SoftwareUpdateState SuState;
        /// <summary>
        /// UTC time of the last failed patch report; DoWork refuses to start another update until
        /// IntervalBetweenPrompt (8 hours) has passed, and GetUpdates clears it.
        /// </summary>
        DateTime _lastSoftwareUpdateFailedTime = DateTime.MinValue;
        
        /// <summary>
        /// Manual-reset stop signal: once set it stays set, so every later wait on it returns at
        /// once and the worker loop exits at its next check.
        /// </summary>
        ManualResetEvent ToStopAllThreads;
        Thread SoftwareWorkerThread;
        /// <summary>
        /// Auto-reset work signal: each Set lets one wait through and the event then resets itself.
        /// It is created signaled so the worker's first wait succeeds and a pass runs at startup.
        /// </summary>
        AutoResetEvent WorkAlert;

        /// <summary>
        /// Root of all control, download, archive and temporary files, under the machine-wide
        /// application data folder, so it is shared by every user on the machine.
        /// </summary>
        private static readonly string SwUpdateHomeDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                            "NGC\\SoftwareUpdate");

        /// <summary>
        /// Download target shared by DoWork and DoWorkForRunOncePackage; both pass it to
        /// EstimateDownloadSize and DoDownloadTask, and the patcher receives it on its command
        /// line.
        /// </summary>
        private static readonly string SwUpdateDownloadedFileDirectory = Path.Combine(SwUpdateHomeDirectory, "DownloadedFiles");
        //design change: spec and control files are to be placed in NGC directory (common appdata/ngc/softwareupdate/
        private static readonly string SwDesiredSpecFile = Path.Combine(SwUpdateHomeDirectory, "DesiredSpec.xml");
        /// <summary>
        /// Control file that, when present, gives DoWorkForRunOncePackage packages to process;
        /// written by ApplyRopImage, then deleted, archived or kept depending on the outcome of the
        /// pass.
        /// </summary>
        private string SwDesiredRunOncePackageImageFile
        {
            get { return Path.Combine(SwUpdateHomeDirectory, "DesiredRopImage.xml"); }
        }
        /// <summary>
        /// Holds the serialized DesiredUpdate; ApplySoftwareImage writes it before copying the
        /// spec, so a spec on disk from that method implies this file already exists.
        /// </summary>
        private static readonly string SwDesiredUpdateFile = Path.Combine(SwUpdateHomeDirectory, "DesiredUpdate.xml");
        private static readonly string SwControlFileArchiveDirectory = SwUpdateHomeDirectory;

        /// <summary>
        /// Serialized FileTreeDiffs written by DoWork and passed to the patcher;
        /// CleanDesiredControlFile deletes it on abort.
        /// </summary>
        private static readonly string SwDiffFile = Path.Combine(SwUpdateHomeDirectory, "Diff.xml");
        /// <summary>
        /// Its path is handed to the patcher as the last argument; when the file exists, the next
        /// DoWork pass only handles the result and does nothing else.
        /// </summary>
        private static readonly string SwReportFile = Path.Combine(SwUpdateHomeDirectory, "Report.xml");
        /// <summary>
        /// Marker file: its existence alone, not its content, lets a spec with the same version as
        /// the installed client or the active profile be processed.
        /// </summary>
        private static readonly string SwAllowUpdateFromSameVersionFile = Path.Combine(SwUpdateHomeDirectory, "AllowUpdateFromSameVersion.xml");
		/// <summary>
		/// Folder the patcher and its dependencies are copied to before launch; the constructor
		/// deletes it together with everything inside.
		/// </summary>
		private static readonly string ClientPatcherTempDirectory = Path.Combine(SwUpdateHomeDirectory, "PatcherTemp");
        private readonly string SmConfigFile;

        /// <summary>
        /// Count of No answers to the download prompt, compared with MaxDownloadPostponeCounter.
        /// </summary>
        int _downloadPostponeCounter;
        /// <summary>
        /// Both flags are recomputed by SetShouldAsk whenever a config is applied; they stay true
        /// until a config says otherwise.
        /// </summary>
        bool ShouldAskDownload = true;
        bool ShouldAskInstall = true;
        /// <summary>
        /// Local time of the user's last No; a further prompt waits until IntervalBetweenPrompt has
        /// passed. GetUpdates resets it to MinValue so the next pass can prompt at once.
        /// </summary>
        DateTime LastPostponeAnswerTime = DateTime.MinValue;
        readonly TimeSpan IntervalBetweenPrompt = TimeSpan.FromHours(8);
        /// <summary>
        /// Local time of the last failed download; within IntervalBetweenDownload (24 hours) both
        /// DoWork and DoWorkForRunOncePackage skip downloading. MinValue means no recent failure,
        /// since the span from MinValue to now is always far over 24 hours.
        /// </summary>
        DateTime LastDownloadAttemptFailureTime = DateTime.MinValue;
        readonly TimeSpan IntervalBetweenDownload = TimeSpan.FromHours(24);
        /// <summary>
        /// Paired with _lastSoftwareUpdateFailedTime; cleared once the 8-hour hold has elapsed, on
        /// a successful report, or by GetUpdates.
        /// </summary>
        bool _lastSoftwareUpdateFailed;

        /// <summary>
        /// 1 &lt;&lt; 3 is 8 and ROPDisabledMask 1 &lt;&lt; 2 is 4; each is handed to
        /// Updates.ReadUpdateFlag to test its own bit, so updates and run-once packages can be
        /// turned off separately.
        /// </summary>
        static int SoftwareUpdateDisabledMask = 1 << 3; //these masks corresponds with settings in RegKey: LocalMachine\Software\sydeTix\Mobility client\policies\Updates entry "UpdateDisabledFlag"
        static int ROPDisabledMask = 1 << 2;

        /// <summary>
        /// Installed client folder that specs are compared against and that is passed to the
        /// patcher; set only in the constructor.
        /// </summary>
        readonly string ClientProgramFolder;



        /// <summary>
        /// Localized UI strings for toasts, prompts and the details section; loaded and verified in
        /// the constructor.
        /// </summary>
        private ResourceLocalizer ResourceManager = null;
       

        /// <summary>
        /// Runs one pass over the run-once package image: drops it when packages are disabled or
        /// its signature fails, downloads the targets of packages not yet run, executes them, and
        /// archives or deletes the image when none failed. It runs on the worker thread right after
        /// DoWork.
        /// </summary>
        private void DoWorkForRunOncePackage()
        {
            // The disable check comes first, so a disabled policy also discards a queued image
            // instead of leaving it for later.
            if (ROPDisabled)
            {
                Utils.DebugLog("ROP is disabled by admin... ");
                if (File.Exists(SwDesiredRunOncePackageImageFile))
                {
                    File.Delete(SwDesiredRunOncePackageImageFile); // do not execute ROP if disabled
                }
                return;
            }

            // No image queued means nothing to do; within this class ApplyRopImage is what places
            // the file here.
            if (!File.Exists(SwDesiredRunOncePackageImageFile))
            {
                return;
            }
            string file = SwDesiredRunOncePackageImageFile;

            Config.RunOncePackageImage image;
            string statusInfo = "";

            //design change: ROP mgr doesn't need to re-open image file to poll, it only needs old field DoWorkForRunOncePackage()
            //and note, it's worker thread, not main thread, so my responsibility to open/close file 
            bool isSignatureGood;
            // Both an invalid signature and a parse exception delete the image, so a bad file is
            // not retried on every alert.
            try
            {
                isSignatureGood = false;
                // statusInfo and isSignatureGood are filled by reference; the image is used only
                // when the signature is good and the read returned an object.
                image = Utils.VerifyAndReadRopImage(file, ref statusInfo, ref isSignatureGood);
                if (!isSignatureGood || image == null)
                {
                    var errorText = "ERROR: ROP file signature is invalid, file: " + SwDesiredRunOncePackageImageFile + " statusInfo=" + statusInfo;
                    Utils.DebugLog(errorText);

                    _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_ERROR", errorText);
                    File.Delete(file);
                    return;
                }
            }
            catch (Exception x)
            {
                Utils.DebugLog("ERROR: Failed to parse ROP image file, skip it. File: " + file + ",statusInfo=" + statusInfo);
                Utils.DebugLog(x.ToString());
                File.Delete(file);
                _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_ERROR", x.ToString());
                return;
            }

            Utils.DebugLog("Desired ROP image detected,file signature ok. file= " + SwDesiredRunOncePackageImageFile + " ,statusInfo=" + statusInfo);
            _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_RUNONCE_STARTED");

            Utils.DebugLog("ROP Image file syntax ok, number of ROP: {0}", image.RunOncePackage.Length);

            // Packages whose UID is already recorded as executed are dropped here; the list may
            // end up empty, which later decides between deleting and archiving the image.
            List<Config.RunOncePackage> ROPList = new List<Config.RunOncePackage>();
            foreach (Config.RunOncePackage rop in image.RunOncePackage)
            {
                if (RunOncePackage.IsExecuted(rop.UID))
                {
                    Utils.DebugLog("Skip ROP because it was executed, name: {0}, uid: {1}", rop.Name, rop.UID);
                    continue;
                }
                else
                {
                    ROPList.Add(rop);
                }
            }


            Utils.DebugLog("ROP to proceed: {0}, total: {1}", ROPList.Count(), image.RunOncePackage.Length);
            //check rops to see if there's something to be downloaded
            //apply default depot
            List<TargetFile> fileList = new List<TargetFile>();
            Dictionary<string, BinarySource[]> sourceForFileEntry = new Dictionary<string, BinarySource[]>();
            foreach (Config.RunOncePackage rop in ROPList)
            {
                // A package's own BinarySource list wins when it has entries; otherwise the
                // image-wide list is used. E.g. an image listing depot A and a package listing
                // depot B maps that package's targets to B only.
                BinarySource[] depotListForThisEntry = image.BinarySource;
                if (rop.BinarySource != null && rop.BinarySource.Length > 0)
                {
                    depotListForThisEntry = rop.BinarySource;
                }

                foreach (TargetFile tf in rop.Target)
                {
                    fileList.Add(tf);
                    // The map is keyed by Utils.TargetFile2BinDepotFile, so when two packages
                    // produce the same key for a target, the package processed later sets its
                    // depots.
                    sourceForFileEntry[Utils.TargetFile2BinDepotFile(tf)] = depotListForThisEntry;
                }
            }

            Utils.DebugLog("Source for file entries: {0}", sourceForFileEntry.Count);

            // A size of 0 skips both the Internet wait and the failure backoff below, but the
            // download call still runs.
            long downloadSize = BatchDownloader.EstimateDownloadSize(SwUpdateDownloadedFileDirectory, fileList);
            Utils.DebugLog("Files Needed: {0}, Download Size (bytes): {1}", fileList.Count, downloadSize);

            if (downloadSize != 0)
            {
                if (!EPCmdProxy.Instance.HasSoftwareUpdateQualifiedInternetConnection()) //if download is needed, check internet
                {
                    Utils.DebugLog("ROP: Internet is not detected, wait for Internet connection.");
                    // Polls every FollowingSoftwareUpdateCheckDelay (10 seconds) until a
                    // connection qualifies; a stop signal during the wait ends the pass without
                    // downloading.
                    do //wait for Internet connection.
                    {
                        if (ToStopAllThreads.WaitOne(FollowingSoftwareUpdateCheckDelay))
                        {
                            Utils.DebugLog("ROP: Stop waiting for Internet because of stop signal, exit");
                            return;
                        }
                    } while (!EPCmdProxy.Instance.HasSoftwareUpdateQualifiedInternetConnection());
                }
                Utils.DebugLog("ROP: Internet detected.");

                // With LastDownloadAttemptFailureTime at MinValue the span is huge and the check
                // passes; after a failure, any pass within 24 hours waits here instead of
                // downloading.
                TimeSpan span = DateTime.Now - LastDownloadAttemptFailureTime;
                if (span <= IntervalBetweenDownload)
                {
                    Utils.DebugLog(
                        "ROP: Skip download because last download failed on {0}. To re-download, you can either restart IPS service, or wait for {1}",
                        LastDownloadAttemptFailureTime.ToShortTimeString(), IntervalBetweenDownload - span);
                    // Waits up to 2 hours (2 * 60 * 60 * 1000 = 7,200,000 ms) on the stop signal
                    // only, then returns; unlike DoWork this wait does not wake on WorkAlert, so
                    // alerts set meanwhile stay pending for the worker's next loop.
                    ToStopAllThreads.WaitOne((2 * 60 * 60 * 1000)); //hang for 2 hour while the flag is off
                    return;
                }
            }

            {
                DateTime timeStartFileDownload = DateTime.Now;
                BatchDownloader downloader = new BatchDownloader();
                {
                    try
                    {
                        _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_DOWNLOADING_FILES_STARTED");
                        // Run-once files are stored without the checksum in their names and use
                        // the per-target depot map built above; the downloader also receives the
                        // stop event.
                        downloader.DoDownloadTask(ToStopAllThreads, image.BinarySource, BatchDownloader.DownloadFileNameSchema.FileNameWithoutChecksum, SwUpdateDownloadedFileDirectory, fileList, sourceForFileEntry);
                    }
                    catch (Exception ex)
                    {
                        // Recording the time arms the 24-hour backoff that both this method and
                        // DoWork check; the image stays on disk for a later pass.
                        LastDownloadAttemptFailureTime = DateTime.Now;
                        var s = "ERROR: Download ROP package failed, time: " +
                                LastDownloadAttemptFailureTime.ToString("R") + "\r\n" + ex.ToString();
                        Utils.DebugLog(s);
			
                        _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_ERROR", s);

                        return;
                    }
					
                    // A success clears the backoff for DoWork's downloads as well.
                    LastDownloadAttemptFailureTime = DateTime.MinValue;
                    Utils.DebugLog("Download completed, file download time: " + (DateTime.Now - timeStartFileDownload));
                    _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_DOWNLOADING_FILES_COMPLETED");
                    Utils.DebugLog("ROP manager is about to execute ROPs, count: " + ROPList.Count);
					
                    // Working folder handed to each RunOncePackage for its prepared files.
                    string path = Path.Combine(SwUpdateHomeDirectory, "RopTemp");
                    int exec_success = 0, exec_failure = 0, skipped = 0;
                    foreach (Config.RunOncePackage rop in ROPList)
                    {
                        EPCmdProxy.Instance.SendRunOncePackagePreExecutionMsg(rop);
                        RunOncePackage package = new RunOncePackage(rop, path);

                        // A second executed check per package, made after the pre-execution
                        // message has been sent; if it reports true the package is counted as
                        // skipped and is neither prepared nor run.
                        if (package.IsExecuted())
                        {
                            skipped++;
                            Utils.DebugLog("Skip this ROP execution, it has been executed before, rop: " + rop.Name + ", uid: " + rop.UID);
                            continue;
                        }

                        package.PrepareFilesForExec(SwUpdateDownloadedFileDirectory);
                        // Files are prepared from the download cache before Execute and deleted
                        // right after it, whatever the result.
                        bool result = package.Execute();
                        package.DeleteFilesForExec();

                        if (result)
                        {
                            exec_success++;
                            EPCmdProxy.Instance.SendRunOncePackageExecutionSuccessMsg(rop);
                            _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_RUNONCE_EXECUTED", rop.Name);
                        }
                        else
                        {
                            exec_failure++;
                            EPCmdProxy.Instance.SendRunOncePackageExecutionFailureMsg(rop);
                            _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_RUNONCE_FAILED", "Package Name: " + rop.Name);
                        }
                    }
                    Utils.DebugLog("All ROPs have been processed. Executed(success): {0}, Executed(failure): {1}, Skipped: {2}", exec_success, exec_failure, skipped);

                    // Any failure leaves the image in place, so the next work alert processes the
                    // packages it lists again.
                    if (exec_failure != 0)
                    {
                        Utils.DebugLog("Because some ROP failed, keep control file and ROP manager will run these ROPs again");
                        return;
                    }
                    // An empty list means every package had already run, so the image is deleted
                    // rather than archived.
                    if (ROPList.Count == 0)
                    {
                        File.Delete(SwDesiredRunOncePackageImageFile);
                        Utils.DebugLog("No ROP needs execution, delete ROP control file. ");
                    }
                    else {
                        // Archived through ClientPatcher.ArchiveSingleFile with the current time,
                        // the same call used for patcher reports.
                        ClientPatcher.ArchiveSingleFile(SwDesiredRunOncePackageImageFile, DateTime.Now);
                        Utils.DebugLog("ROP control file is archived. ");
                    }
                    _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_RUNONCE_COMPLETED");
                    Utils.DebugLog("ROP operation is completed.");
                }
            }
        }

        /// <summary>
        /// Queues a run-once package image for the worker: copies it over any image already waiting
        /// and sets WorkAlert. Its contents are not checked here; signature and parse checks happen
        /// on the worker. A folder or copy failure is rethrown as InvalidDataException, and true is
        /// the only value returned.
        /// </summary>
        public bool ApplyRopImage(string imgfile)
        {
            Utils.DebugLog("Applying ROPImage file: " + imgfile);
            try
            {
                string dir = Path.GetDirectoryName(SwDesiredRunOncePackageImageFile);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                File.Copy(imgfile, SwDesiredRunOncePackageImageFile, true);

                // Set only after the copy completes, so the worker reads the whole file.
                WorkAlert.Set();
                Utils.DebugLog("ROP Image file has been passed to working queue.");
            }
            catch (Exception ex)
            {
                Utils.DebugLog("ERROR: ApplyRopImage failed to parse spec file, File: " + imgfile);
                Utils.DebugLog(ex.ToString());
                throw new InvalidDataException("ERROR: ApplyRopImage failed to parse spec file, File: " + imgfile + ", exception: " + ex.ToString());
            }

            return true;//right now SM returns nothing
        }

        #region IDisposable

        /// <summary>
        /// Signals the worker to stop without joining it; the worker sees the signal at its next
        /// stop check, which can be up to ten minutes away while it waits on WorkAlert, or longer
        /// while a pass is running.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs the same stop logic when the object is finalized without Dispose.
        /// </summary>
        ~SoftwareManager()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Both paths do the same thing: set ToStopAllThreads if it exists, which it may not when
        /// the constructor threw before creating it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.Disposing)
                return;

            if (this.ToStopAllThreads != null)
                this.ToStopAllThreads.Set();
        }

        #endregion

        /// <summary>
        /// Loads a configuration file through SecuredXML and XmlSerializer and makes it current. A
        /// parse failure throws InvalidDataException and leaves the previous SmConfig and prompt
        /// flags untouched; on success SetShouldAsk recomputes the prompt flags from the new
        /// options.
        /// </summary>
        public void ApplyConfig(string configFile)
        {
            SoftwareManagerConfig smConfig = null;
            try
            {
                // UnSecureOption.None is passed to SecuredXML.ReadXMLWithReader; the using block
                // disposes the reader even when deserialization throws.
                using (TextReader textReader = SecuredXML.ReadXMLWithReader(configFile, SecuredXML.UnSecureOption.None))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(SoftwareManagerConfig));
                    smConfig = (SoftwareManagerConfig)(deserializer.Deserialize(textReader));
                }
            }
            catch (Exception x)
            {
                Utils.DebugLog("ERROR: Failed to parse SoftwareManagerConfig file: " + configFile);
                Utils.DebugLog(x.ToString());
                throw new InvalidDataException("ERROR: Failed to parse SoftwareManagerConfig file: " + configFile + ", exception: " + x.ToString());
            }

            this.SmConfig = smConfig;
            SetShouldAsk();
            Utils.DebugLog("New Software Manager Configuration applied.");
            if (SmConfig.ClientSoftwareUpdate == null)
            {
                Utils.DebugLog("Software Update is disabled. ");
            }
            else {
                Utils.DebugLog("Software Update is enabled. ");
            }

        }

        /// <summary>
        /// Outcomes of GetUpdates.
        /// </summary>
        public enum GetUpdatesResult
        {
            UpdateInitiated,
            NoUpdate,
            NoInternet
        }

        public enum SoftwareUpdateState
        {
            Idle,
            Downloading
        }

        /// <summary>
        /// Forces software checking when user asks for updates
        /// </summary>
        /// <param name="quiet">If true there won't be any prompts at this state</param>
        /// <returns>whether the update was initiated, or why it was not</returns>
        public GetUpdatesResult GetUpdates(bool quiet)
        {
            // Manual check: it compares no versions and downloads nothing itself; it only requires
            // a queued desired spec and a reachable Internet, clears the failure and postpone
            // holds, and wakes the worker.
            Utils.DebugLog("GetUpdates: Software Update state: " + SuState.ToString());
            if (!File.Exists(SwDesiredSpecFile))
            {
                Utils.DebugLog("GetUpdates: No update. spec doesn't exist.");
                return GetUpdatesResult.NoUpdate;

            }

            // Uses the plain connection check, without the /UseAmIOn option used by DoWork's first
            // check.
            if (!IsInternetAvailable(false))
            {
                Utils.DebugLog("GetUpdates: No internet connection.");
                return GetUpdatesResult.NoInternet;
            }

            // A running download is not an error: the toast is shown unless quiet is true, and the
            // method still clears the holds and signals WorkAlert below.
            if (SuState == SoftwareUpdateState.Downloading)
            {
                Utils.DebugLog("GetUpdates: Software update is downloading updates or waiting for Internet to download. ");

                if (quiet == false)
                {
                    EPCmdProxy.Instance.UiMessageToast(ResourceManager.GetTextByID(TextIds.UpdateIsInitiated),
                                                   ResourceManager.GetTextByID(TextIds.SuMsgTitle),
                                                   MessageBoxIcon.Information.ToString());
                }
            }

            // Clearing these lets the next pass skip the 8-hour failure hold, the 8-hour postpone
            // hold and the 24-hour download backoff; _downloadPostponeCounter is left as it is.
            _lastSoftwareUpdateFailed = false;
            _lastSoftwareUpdateFailedTime = DateTime.MinValue;
            LastPostponeAnswerTime = LastDownloadAttemptFailureTime = DateTime.MinValue;
            // The alert is consumed by the worker's next wait; if the worker is busy the signal
            // stays set until then, and repeated sets before that collapse into one pass.
            WorkAlert.Set();
            Utils.DebugLog("GetUpdates: Software Update is initiated.");
            return GetUpdatesResult.UpdateInitiated;
        }

        private bool AllowUpdateFromSameVersionFile
        {
            get
            {

                return File.Exists(SwAllowUpdateFromSameVersionFile);
            }
        }

        //return true: spec file matches current client OMC, can be skipped
        //return false: spec is to be processed
        public bool IsSpecMatched(string specfile, out FileTreeDiffs diff)
        {
			
        // The out diff is filled only once a real comparison runs; it stays null on the
        // archived-spec and same-version exits and is an empty FileTreeDiffs when the feature is
        // off.
        Utils.DebugLog("Check if spec matches currently installed omc, dir: " + ClientProgramFolder);
			
            // Only a loaded config without a ClientSoftwareUpdate section turns the feature off; a
            // null SmConfig falls through and the spec is checked.
            if (SmConfig != null && SmConfig.ClientSoftwareUpdate == null)
            {
                Utils.DebugLog("Client Software Update feature is turned off, skip this spec, spec: " + specfile);
                diff = new FileTreeDiffs();
                return true;
            }
		
            diff = null;

            //2. compare current spec file with last archived spec file
            string latestSpec = ClientPatcher.GetLatestArchivedSpecFile(SwControlFileArchiveDirectory);
            // A spec whose content equals the newest archived spec was already handled, so it is
            // skipped.
            if (latestSpec != null && Utils.IsFileContentSame(specfile, latestSpec))
            {
                Utils.DebugLog("This spec is same as previous archived file, ignore and delete it, last_spec: " + latestSpec);
                return true;
            }

            //3. compare spec file with client version
            Utils.DebugLog("Checking spec version vs. local client version...");
            // A spec that cannot be parsed surfaces as InvalidDataException from ParseSpecFile and
            // leaves this method.
            SoftwareImageSpec spec = ParseSpecFile(specfile);
            string specVersion = spec.Version;
            string localVersion = Utils.GetClientVersion();
            Utils.DebugLog(string.Format("spec version: \"{0}\", client version: \"{1}\"", specVersion,
                                         localVersion));
			
            // Version strings are compared as text ignoring case, so "2.0" and "2.0.0" count as
            // different here and go on to the file diff.
            if (String.Compare(specVersion, localVersion, StringComparison.OrdinalIgnoreCase) == 0)
            {
                Utils.DebugLog("Spec version is same as local client version.");
                if (!AllowUpdateFromSameVersionFile)
                {
                    Utils.DebugLog("Treat the spec and local client same.");
                    return true;
                }
                else
                {
                    Utils.DebugLog(
                        "NOTICE: AllowUpdateFromSameVersion is enabled, do not treat the spec and local client as same");
                }
            }

            DateTime timeStart = DateTime.Now;
            // Diffs by spec file path against ClientProgramFolder; DoWork uses the overload that
            // takes the parsed spec.
            diff = FileTreeDiffs.DiffSpecAndLocalFile(specfile, ClientProgramFolder);

            Utils.DebugLog(
                "Following changes detected, files added: {0}, files changed: {1}, files removed: {2}",
                diff.AddedFiles.Count, diff.ChangedFiles.Count, diff.RemovedFiles.Count);

            //if result of IsSpecMatched() is true, means no update to follow. 
            if (diff.AddedFiles.Count == 0 && diff.ChangedFiles.Count == 0 && diff.RemovedFiles.Count == 0)
            {
                // No added, changed or removed file means the installed tree already matches the
                // spec, whatever the version strings said.
                return true;
            }
            else if (PreserveProgramFileBinaries)
            {
                //preserveprogramfilebinaries: if not file added or file changed, skip the update
                if (diff.AddedFiles.Count == 0 && diff.ChangedFiles.Count == 0)
                {
                    // With PreserveProgramFileBinaries on, removals alone are not worth an update:
                    // e.g. 0 added, 0 changed and 3 removed returns true.
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Wraps Utils.ReadSpec so any failure carries the file name in an InvalidDataException.
        /// </summary>
        private static SoftwareImageSpec ParseSpecFile(string specfile)
        {
            try
            {
                return Utils.ReadSpec(specfile);
            }
            catch (Exception x)
            {
                throw new InvalidDataException("ERROR: failed to parse spec file, File: " + specfile +
                                               ", exception: " + x.ToString());
            }
        }

        /// <summary>
        /// DoWork calls this twice after downloading; both the spec and the update file must still
        /// exist, and a missing one aborts the update and clears the rest.
        /// </summary>
        private bool IsDesiredControlFileComplete()
        {
            if (!File.Exists(SwDesiredSpecFile))
            {
                Utils.DebugLog("DesiredSpec file does not exist.");
                return false;
            }

            if (!File.Exists(SwDesiredUpdateFile))
            {
                Utils.DebugLog("DesiredUpdate file does not exist.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes the spec, update and diff control files, each only if present, so it can run at
        /// any stage; the run-once image and the report file are not touched.
        /// </summary>
        private void CleanDesiredControlFile()
        {
            if (File.Exists(SwDesiredSpecFile))
            {
                Utils.DebugLog("DesiredSpec file exists and is no longer needed, delete it. file: " + SwDesiredSpecFile);
                File.Delete(SwDesiredSpecFile);
            }

            if (File.Exists(SwDesiredUpdateFile))
            {
                Utils.DebugLog("DesiredUpdate file exists and is no longer needed, delete it. file: " + SwDesiredUpdateFile);
                File.Delete(SwDesiredUpdateFile);
            }

            if (File.Exists(SwDiffFile))
            {
                Utils.DebugLog("Diff file exists and is no longer needed, delete it. file: " + SwDiffFile);
                File.Delete(SwDiffFile);
            }
        }

        public EnumSoftwareSpecMatchResult ApplySoftwareImage(string specfile, string src_profile,
			                                                  string dst_profile)
        {
            // Entry point for a newly received spec: decides whether it warrants an update and, if
            // so, queues it for the worker. Redundant specs return RedundantSpecFile, but only the
            // IsSpecMatched exit also deletes queued control files; the activation and
            // active-profile exits leave them. A disabled policy returns SoftwareUpdateDisabled
            // before anything is written.
            Utils.DebugLog(string.Format("Applying spec file: {0}, srcprofile: {1}, dstprofile: {2}", specfile,
                                         src_profile, dst_profile));

            SoftwareImageSpec spec;
            try
            {
                // Parsed first so a malformed file fails before any comparison; IsSpecMatched
                // parses it again.
                spec = Utils.ReadSpec(specfile);
            }
            catch (Exception x)
            {
                Utils.DebugLog("ERROR: AppSoftwareImage failed to parse spec file, File: " + specfile);
                Utils.DebugLog(x.ToString());
                throw new InvalidDataException("ERROR: AppSoftwareImage failed to parse spec file, File: " + specfile + ", exception: " + x.ToString());
            }

            FileTreeDiffs diff;
            //1. compare current spec file with client version
            // generate spec file of current client omc, compare files, file size and md5
            if (IsSpecMatched(specfile, out diff))
            {
                Utils.DebugLog(
                    "Spec file doesn't bring significant change, skip this spec, name: {0}, version: {1}, timestamp: {2}",
                    spec.Name, spec.Version, spec.Timestamp);
                //A common scenario: upon system boot, gp download a new copy of spec file, but versions are identical. Such spec file should be ignored
                CleanDesiredControlFile();
                return EnumSoftwareSpecMatchResult.RedundantSpecFile;
            }

            // Checked after IsSpecMatched, so a redundant spec reports RedundantSpecFile even
            // while updates are disabled.
            if (SoftwareUpdateDisabled)
            {
                Utils.DebugLog("Software update is disabled...");
                return EnumSoftwareSpecMatchResult.SoftwareUpdateDisabled;
            }

            Utils.DebugLog("Spec file is new, syntax ok, name: {0}, version: {1}, timestamp: {2}",
                           spec.Name, spec.Version, spec.Timestamp);

            //If this spec file has a lower version than the current client, then ready this spec file only during the activation
            if (IsActivation())
            {
                // System.Version needs two to four numeric parts, and a version string it cannot
                // parse throws out of this method. E.g. spec 3.1 with 3.2 installed: the installed
                // version compares greater, so the spec is redundant; an equal or newer spec
                // continues.
                Version version_spec = new Version(spec.Version);
                Version version_installed = new Version(Utils.GetClientVersion());

                if (version_installed.CompareTo(version_spec) > 0)
                {
                    Utils.DebugLog("Received lower version of spec during activation, applying profile update...");
                    return EnumSoftwareSpecMatchResult.RedundantSpecFile; 
                }
            }
            else
            {
                SoftwareImageSpec currentSpec = null;
                //0. check the profile activated
                //Get the README.XML in the profile location
                //if archive file is newer then proceed else just apply profile.
                string specFilename = ActiveProfileHelper.GetSoftwareSpecFileName();
                // ActiveProfileHelper supplies the spec path of the active profile; without that
                // file the profile check is skipped and the spec is queued.
                if (File.Exists(specFilename))
                {
                    Utils.DebugLog("Active profile spec found. Comparing with the downloaded spec.");

                    currentSpec = Utils.ReadSpec(specFilename);

                    if (currentSpec != null)
                    {
                        Version version_spec = new Version(spec.Version);
                        Version current_version_spec = new Version(currentSpec.Version);

                        // Only an exact version match counts: an active profile spec older or
                        // newer than the downloaded one lets the update be queued, and the
                        // allow-same-version marker overrides a match.
                        if (version_spec.CompareTo(current_version_spec) == 0 && !AllowUpdateFromSameVersionFile)
                        {
                            Utils.DebugLog(
                                "New spec is of the same version as the current active profile spec, hence only applying profile...");
                            return EnumSoftwareSpecMatchResult.RedundantSpecFile;
                        }
                    } //if( currentSpec != null)
                }
                else
                {
                    Utils.DebugLog("Active profile spec  not found.");
                }
            }
            //2. create any necessary folder

            string dir = Path.GetDirectoryName(SwDesiredSpecFile);
            // The home folder is also created in the constructor; this covers the case where it no
            // longer exists.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            //3. create desired update control file

            Utils.DebugLog("Creating update file.");

            // Null profile directories are stored as empty strings.
            DesiredUpdate desiredUpdate = new DesiredUpdate
            {
                SrcProfileDirectory = src_profile ?? "",
                DstProfileDirectory = dst_profile ?? ""
            };

            // Overwrites any earlier update file; the writer is disposed in finally, so the file
            // is closed before the spec copy below.
            TextWriter writer = new StreamWriter(SwDesiredUpdateFile);
            try
            {
                XmlSerializer deserializer = new XmlSerializer(desiredUpdate.GetType());   
                deserializer.Serialize(writer, desiredUpdate);
            }
            finally
            {
                if (writer != null)
                    writer.Dispose();
            }

            //4. create desired spec control file as the final action to indicate a new candidate has arrived
            File.Copy(specfile, SwDesiredSpecFile, true);

            //5. notify worker thread to work on the new specfile
            WorkAlert.Set();
            Utils.DebugLog("Spec file has been passed to working queue.");

            return EnumSoftwareSpecMatchResult.Matched;
        }

        /// <summary>
        /// Calls Updates.ReadUpdateFlag on every access rather than caching, so a policy change is
        /// seen at the next check without reloading the config.
        /// </summary>
        private bool SoftwareUpdateDisabled
        {
            get { return Updates.ReadUpdateFlag(SoftwareUpdateDisabledMask); }
        }

        private bool ROPDisabled
        {
            get { return Updates.ReadUpdateFlag(ROPDisabledMask); }
        }

        /// <summary>
        /// Resolves the client program folder, loads localized resources, cleans the patcher temp
        /// folder, applies any config file, then starts the background worker. A config parse error
        /// propagates out of the constructor before the events and the thread exist.
        /// </summary>
        public SoftwareManager(string config_file)
        {
            //client program folder is three levels above the plugin binaries
            ClientProgramFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Three more parent steps: an assembly at X\a\b\c\m.dll gives X\a\b\c, then X\a\b, X\a
            // and finally X.
            ClientProgramFolder = Path.GetDirectoryName(ClientProgramFolder);
            ClientProgramFolder = Path.GetDirectoryName(ClientProgramFolder);
            ClientProgramFolder = Path.GetDirectoryName(ClientProgramFolder);
            SmConfigFile = config_file;
            Utils.DebugLog("Initialize Software Manager: " + ClientProgramFolder + ", config: " + SmConfigFile);

            ResourceManager = new ResourceLocalizer(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            ResourceManager.VerifyAllResource();
            Utils.DebugLog("Message title: " + ResourceManager.GetTextByID(TextIds.SuMsgTitle));
            Utils.DebugLog("Software manager's resource initialized.");

            string installPath = string.Empty;
            // A non-empty InstallPath value under the client's registry key replaces the folder
            // derived above.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, false);
            if (regKey != null)
            {
                installPath = (String)regKey.GetValue("InstallPath", string.Empty);
                regKey.Close();
            }

            if (!String.IsNullOrEmpty(installPath))
            {
                ClientProgramFolder = installPath;
            }
            Utils.DebugLog("Client Program Directory: " + ClientProgramFolder);

            // Creates the shared home folder before any control file is written; CreateDirectory
            // does nothing if it already exists.
            Directory.CreateDirectory(SwUpdateHomeDirectory);

            try
            {
                // Leftovers from an earlier patcher launch are removed; a failure is only logged,
                // so startup continues.
                DeleteClientPatcherInTempDirectory();
            }
            catch (Exception x)
            {
                Utils.DebugLog("Warning: failed to clean up client patcher temporary files, exception: " + x.ToString());
            }

            SmConfig = null;
            if (File.Exists(SmConfigFile))
            {
                ApplyConfig(SmConfigFile);
            }
            else
            {
                Utils.DebugLog("No software manager configuration file found.");
            }

            // Created signaled, so the first worker iteration runs a full pass over any control
            // files already on disk.
            WorkAlert = new AutoResetEvent(true);
            ToStopAllThreads = new ManualResetEvent(false);
            SoftwareWorkerThread = ManagedThread.CreateThread("SMWorkerThread", new ThreadStart(SMWorkerThreadEntry));
            // A background thread does not keep the process alive at exit.
            SoftwareWorkerThread.IsBackground = true;
            SoftwareWorkerThread.Start();
        }

        #region SMWorkerThreadEntry
        void SMWorkerThreadEntry()
        {
            Utils.DebugLog("SoftwareManager: thread [{0}] entrance", Thread.CurrentThread.Name);

            SMWorkerThreadFunction();

            Utils.DebugLog("SoftwareManager: thread [{0}] exit", Thread.CurrentThread.Name);
        }



        /// <summary>
        /// Loop: wait 5 seconds on the stop event, then up to 600,000 ms (10 minutes) on WorkAlert;
        /// only an alert runs a pass, and a timeout just goes round again. Each pass runs DoWork,
        /// then DoWorkForRunOncePackage, then sets SuState to Idle.
        /// </summary>
        private void SMWorkerThreadFunction()
        {
            var timeout = 5000;

            while (true)
            {
                if (ToStopAllThreads.WaitOne(timeout, false)) break;
                if (WorkAlert.WaitOne(600000))
                {
                    Utils.DebugLog("Software Manager: Work Alert received.");
                    try
                    {
                        // If DoWork throws, the run-once step and the Idle reset are skipped for
                        // this pass; the exception is logged and the loop keeps going.
                        DoWork();
                        DoWorkForRunOncePackage();
                        SuState = SoftwareUpdateState.Idle;
                    }
                    catch (Exception x)
                    {
                        Utils.DebugLog(x.ToString());
                    }
                }
            }
        }
        #endregion


        #region ClientPatcher

        /// <summary>
        /// Deletes the whole patcher temp folder recursively, not just the executable named in the
        /// log line; Directory.Delete throws if a file there is in use, which the constructor
        /// catches.
        /// </summary>
        public static void DeleteClientPatcherInTempDirectory()
        {
            string tempDir = ClientPatcherTempDirectory;
            if (Directory.Exists(tempDir))
            {
                Utils.DebugLog("Delete files: " + Path.Combine(tempDir, PatcherExeTempFileName));
                Directory.Delete(tempDir, true);
            }
        }

        /// <summary>
        /// Depth-first walk of the reference graph: every referenced assembly outside the global
        /// assembly cache is recorded by path once, with its sibling .XmlSerializers.dll when that
        /// file exists. The ContainsKey check keeps cycles and shared references from being visited
        /// twice; GAC assemblies are neither recorded nor walked.
        /// </summary>
        private static void CollectLocalReferencePaths(Assembly assembly,
                                                       Dictionary<string, object> assemblyPaths)
        {
            foreach (AssemblyName refAssemblyName in assembly.GetReferencedAssemblies())
            {
                // Loads each reference into the current domain to learn its path; a reference that
                // cannot be resolved throws out of the whole walk.
                Assembly refAssembly = Assembly.Load(refAssemblyName);
                string refAssemblyPath = refAssembly.Location;
                if (!refAssembly.GlobalAssemblyCache && !assemblyPaths.ContainsKey(refAssemblyPath))
                {
                    assemblyPaths.Add(refAssemblyPath, null);
                    // prefer to add custom-generated XML serializer, if it exists
                    string serializerAssemblyPath = Path.ChangeExtension(refAssemblyPath, ".XmlSerializers.dll");
                    if (File.Exists(serializerAssemblyPath))
                    {
                        assemblyPaths.Add(serializerAssemblyPath, null);
                    }
                    CollectLocalReferencePaths(refAssembly, assemblyPaths);
                }
            }
        }

        /// <summary>
        /// Starts the walk from the patcher executable, not from this library; the dictionary
        /// ignores case, so paths differing only in case count once.
        /// </summary>
        private static IEnumerable<string> GetLocalReferencePaths()
        {
            Dictionary<string, object> locations = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            CollectLocalReferencePaths(Assembly.LoadFrom(PatcherAppFile), locations);
            return locations.Keys;
        }

        /// <summary>
        /// Builds a runnable copy of the patcher: its local dependencies and serializer assemblies,
        /// localized resource files, the executable under PatcherExeTempFileName with its .config,
        /// and EPCmd.exe. Every copy overwrites, so a leftover folder is refreshed in place;
        /// returns the path of the temp executable.
        /// </summary>
        public static string CreateClientPatcherInTempDirectory()
        {
            if (!Directory.Exists(ClientPatcherTempDirectory))
            {
                Directory.CreateDirectory(ClientPatcherTempDirectory);
            }

            IEnumerable<string> assemblyPaths = GetLocalReferencePaths();
            foreach (string assemblyPath in assemblyPaths)
            {
                string assemblyFileName = Path.GetFileName(assemblyPath);
                string destinationPath = Path.Combine(ClientPatcherTempDirectory, assemblyFileName);
                File.Copy(assemblyPath, destinationPath, true);
            }

            // In the pattern each ? stands for one character, so names such as Resources-en-us.xml
            // in this library's folder match.
            foreach (string resourcePath in Directory.GetFiles(Path.GetDirectoryName(typeof (SoftwareManager).Assembly.Location), 
                                                               "Resources-??-??.xml"))
            {
                string resourceFileName = Path.GetFileName(resourcePath);
                string destinationPath = Path.Combine(ClientPatcherTempDirectory, resourceFileName);
                File.Copy(resourcePath, destinationPath, true);
            }

			string tempExePath = Path.Combine(ClientPatcherTempDirectory, PatcherExeTempFileName);
			
            // copy patcher (exe & config file)
            File.Copy(PatcherAppFile, tempExePath, true);
            // The config file is copied under the new exe name plus .config, which is where .NET
            // Framework looks for an application's configuration.
            File.Copy(PatcherAppFile + ".config", tempExePath + ".config", true);
			
            //we're going to use EPCmd.exe (in the plugin\bin folder) to send on the error codes
            string pluginFolder = GetPluginWorkingDirectory();
            // EPCmd.exe is taken from the process's current working directory via
            // GetPluginWorkingDirectory, not from this library's folder.
            File.Copy(Path.Combine(pluginFolder, "EPCmd.exe"), Path.Combine(ClientPatcherTempDirectory, "EPCmd.exe"), true);
			
			return tempExePath;
        }

		#endregion //ClientPatcher
		#region common path functions

        //the plug-in working directory / bin folder directory
        //returns c:\program files\sydeTix Mobility Software\plugins
        private static string GetSoftwarePluginFolder()
        {
            // Returns this library's own folder and logs it.
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Utils.DebugLog("Software plugin path: " + folder);
            return folder;
        }

        //returns[CLIENTPLATFORM]\Data\... Eg: c:\ProgramData\sydeTix\Mobility Client\Data\file-downloads\...
        private static string GetInstallPath()
        {
            // Returns the AppDataPath value from the client's registry key, or an empty string
            // when the key or the value is missing.
            string regKeyValue = string.Empty;
			string strInstallPath = string.Empty;

			RegistryKey regKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, false);
			if (regKey != null)
			{     
				regKeyValue = (String)regKey.GetValue("AppDataPath", string.Empty);
				regKey.Close();
			}

			if (!String.IsNullOrEmpty(regKeyValue))
			{
				strInstallPath = regKeyValue;
			}
			Utils.DebugLog("App data path : " + strInstallPath);

            return strInstallPath;
        }
        
        private static string GetPluginWorkingDirectory()
        {
            // Depends on the process's current directory at call time, not on where this library
            // lives.
            string curDir = Directory.GetCurrentDirectory();
            Utils.DebugLog("Plugin path: " + curDir);
            return curDir;
        }

        #endregion

        //return user answer: Yes/No
        UserAnswer AskUserYesNoMsgBox(string msg)
        {
            // Shows a Yes/No box through EPCmdProxy with the product title; only a result equal to
            // YES, ignoring case, counts as Yes, so a timeout after 59 minutes or any other text
            // is No.
            string caption = WinProgram.GetProductTitle();

            string result = EPCmdProxy.Instance.UiMessageBoxEx(msg,
                                                               caption,
                                                               MessageBoxButtons.YesNo.ToString(),
                                                               MessageBoxIcon.Asterisk.ToString(),
                                                               DefaultSoftwareUpdatePromptTimeout);

            string resultUpper = result.ToUpper();
            if (String.Compare(resultUpper, "YES", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return UserAnswer.Yes;
            }
            else {
                return UserAnswer.No; //If DialogBox is timed out, we should take no explicit action
            }
        }

        void InformUserWithOKMsgBox(string msg)
        {
            // Same box with only an OK button; the returned text is ignored.
            string caption = WinProgram.GetProductTitle();

            EPCmdProxy.Instance.UiMessageBoxEx(msg,
                                               caption,
                                               MessageBoxButtons.OK.ToString(),
                                               MessageBoxIcon.Asterisk.ToString(),
                                               DefaultSoftwareUpdatePromptTimeout);

        }

        internal enum UserAnswer
        {
            Yes,
            No
        }

        //分析当前SM配置，设置ShouldAskDownload, ShouldAskInstall
        private void SetShouldAsk()
        {
            // Falls back to NotifyBeforeDownload, which asks before download and before install,
            // when there is no config, no update section, or SUOptionsSpecified is false.
            var SUOption = SoftwareManagerConfigClientSoftwareUpdateSUOptions.NotifyBeforeDownload;

            if (SmConfig != null)
            {
                var sup = SmConfig.ClientSoftwareUpdate;
                if (sup != null && sup.SUOptionsSpecified)
                {
                    SUOption = sup.SUOptions;
                }
            }

            // AutoDownloadNotifyInstallation drops only the download prompt;
            // AutoDownloadAndInstall drops both prompts.
            switch (SUOption)
            {
                case SoftwareManagerConfigClientSoftwareUpdateSUOptions.NotifyBeforeDownload:
                    ShouldAskDownload = true;
                    ShouldAskInstall = true;
                    break;
                case SoftwareManagerConfigClientSoftwareUpdateSUOptions.AutoDownloadNotifyInstallation:
                    ShouldAskDownload = false;
                    ShouldAskInstall = true;
                    break;
                case SoftwareManagerConfigClientSoftwareUpdateSUOptions.AutoDownloadAndInstall:
                    ShouldAskDownload = false;
                    ShouldAskInstall = false;
                    break;
                // Any other enum value is treated like NotifyBeforeDownload.
                default:
                    ShouldAskDownload = true;
                    ShouldAskInstall = true;
                    break;          
            }
        }

		#region DoPatch
        //if there's a report file, process result, return true if update (or rollback) has succeeded
        private bool ProcessReportFile(string report)
        {
            // Reads the patcher's report and archives it; only a report whose Result is Failure
            // yields false, so a report that deserializes to null counts as success. A report that
            // cannot be read throws before it is archived.
            bool result = true;

            EPCmdProxy.Instance.LogDebug("Software update report file detected: " + report);

            UpdateReport uReport;
            using (TextReader textReader = new StreamReader(report))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(UpdateReport));
                uReport = (UpdateReport)(deserializer.Deserialize(textReader));
            }

            if (uReport != null)
            {
                if (uReport.Result == UpdateReport.UpdateResult.Failure)
                    result = false;
            }

            //archive the report file
            ClientPatcher.ArchiveSingleFile(report, DateTime.Now);
            EPCmdProxy.Instance.LogDebug("Software update report file being archived.");
            return result;
        }

        private bool VerifySpecFileSignature(string specfile)
        {
            // Any exception from XmlSignUtil.Verify is logged and treated as an invalid signature,
            // so a bad file here only ends the pass; statusInfo carries the verifier's detail into
            // the log lines.
            bool isOk = false;
            string statusInfo = "";

            try
            {
                var xmlSignUtil = new XmlSignUtil();
                isOk = xmlSignUtil.Verify(specfile, ref statusInfo);
            }
            catch (Exception x)
            {
                Utils.DebugLog("ERROR: failed to verify spec file siganture, file: " + specfile + ", exception: \r\n" + x.ToString());
            }

            if (isOk == false)
            {
                Utils.DebugLog("ERROR: spec file signature is invalid, file: " + specfile + " statusInfo=" + statusInfo);
                return false;
            }
            else
            {
                Utils.DebugLog("spec file signature ok. file=" + specfile + " ,statusInfo=" + statusInfo);
                return true;
            }
        }

        public void ShowInDetailsSection(string message)
        {
            // Sends the message to the details section through an EPCmd command string, with the
            // message after the command name.
            EPCmdProxy.Instance.ExecuteEPCmd(
                String.Format("{0} \"{1}",
                              "sydeTix.UI.ShowInDetailsSection",
                              message));
        }

        private void UpdateProfileUpdateRegistry()
        {
            // Stamps LastUpdated on the active profile's config key in UTC with the "u" format,
            // which ends in Z; any registry error is logged and ignored, because this runs after
            // the update has already succeeded.
            try
            {
                //update the lastupdated field for the profile
                //get the profile and update it.
                string profileId = ActivePath.GetActiveProfileId();
                RegistryKey regKey =
                    Registry.LocalMachine.OpenSubKey(
                        Consts.LocalMachine_MobilityClientConfigRegistryPath + "\\" + profileId, true);
                if (regKey != null)
                {
                    string isoTime = DateTime.UtcNow.ToString("u");
                    regKey.SetValue("LastUpdated", isoTime, RegistryValueKind.String);
                    regKey.Close();
                }
            }
            catch (Exception x)
            {
                Utils.DebugLog(x.ToString());
            }
        }

        /// <summary>
        /// One update pass. A patcher report, if present, is handled alone and ends the pass.
        /// Otherwise the pass exits early when update is off, no spec is queued, its signature
        /// fails, a failure hold applies or a patcher is running; then it diffs the spec against
        /// installed files, waits for Internet, prompts as the settings require, downloads,
        /// rechecks the control files, and runs the patcher and waits for it.
        /// </summary>
        private void DoWork()
        {
            // The report check comes before the disable checks, so the result of a patch run is
            // shown even if updates were turned off meanwhile.
            if (File.Exists(SwReportFile))
            {
                //post update process
                var updateSucceeded = ProcessReportFile(SwReportFile);

                if (updateSucceeded)
                {
                    EPCmdProxy.Instance.UiMessageToast(ResourceManager.GetTextByID(TextIds.ClientHasBeenUpdated),
                                                   ResourceManager.GetTextByID(TextIds.SuMsgTitle),
                                                   "Information");
                    EPCmdProxy.Instance.SendSoftwareUpdateCompletedSuccessfullyMsg();
                    _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_COMPLETED");
                    ShowInDetailsSection(ResourceManager.GetTextByID(TextIds.SoftwareUpdateCompleted));
                    UpdateProfileUpdateRegistry();
                    _lastSoftwareUpdateFailed = false;
                }
                else
                {
                    EPCmdProxy.Instance.UiMessageToast(ResourceManager.GetTextByID(TextIds.SoftwareUpdateFailed),
                                                   ResourceManager.GetTextByID(TextIds.SuMsgTitle),
                                                   "Error");
                    _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_ERROR");
                    ShowInDetailsSection(ResourceManager.GetTextByID(TextIds.SoftwareUpdateFailed));
                    // Arms the 8-hour hold checked further down in later passes.
                    _lastSoftwareUpdateFailedTime = DateTime.UtcNow;
                    _lastSoftwareUpdateFailed = true;
                }

                return;
            }

            // Same rule as IsSpecMatched: only a loaded config without the update section stops
            // the pass.
            if ((null != SmConfig) && (SmConfig.ClientSoftwareUpdate == null))
            {
                return;
            }
            //check software update disable
            if (SoftwareUpdateDisabled)
            {
                Utils.DebugLog("Software update is disabled...");
                return;
            }

            if (!File.Exists(SwDesiredSpecFile))
            {
                return;
            }

            //check spec signature: if spec file doesn't have a valid signature, do not start a software update
            if (VerifySpecFileSignature(SwDesiredSpecFile) == false)
            {
                return;
            }

            // E.g. a failure at 10:00 UTC blocks passes until 18:00 UTC; the first pass after that
            // clears the flag and proceeds.
            if (_lastSoftwareUpdateFailed)
            {
                TimeSpan span = DateTime.UtcNow - _lastSoftwareUpdateFailedTime;
                if (span <= IntervalBetweenPrompt)
                {
                    Utils.DebugLog("Last software update failure time is " +
                                   _lastSoftwareUpdateFailedTime.ToLongTimeString() +
                                   "; you can either restart IPS service, or wait another " +
                                   (IntervalBetweenPrompt - span) + ".");

                    return;
                }
                _lastSoftwareUpdateFailed = false;
            }

            Utils.DebugLog("DesiredSpec detected: " + SwDesiredSpecFile);
            _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_STARTED");
            ShowInDetailsSection(ResourceManager.GetTextByID(TextIds.UpdateIsInitiated));

            //if last patching process is pending, return	
            Process[] processes = Process.GetProcessesByName(PatcherAppName);
            // Only the first process with that name is examined, and only a non-empty Arguments
            // string on its StartInfo ends the pass.
            if (processes.Length > 0)
            {
                Process process = processes[0];
                if (!string.IsNullOrEmpty(process.StartInfo.Arguments))
                {
                    Utils.DebugLog("Pending Patcher process detected, skip DoWork, proc: " + process.MainModule.FileName);
                    return;
                }
            }

            // A missing or malformed update file throws out of DoWork, which the worker loop logs.
            TextReader reader = new StreamReader(SwDesiredUpdateFile);
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(DesiredUpdate));

                //design change: to simplify the patcher, no longer pass profile pathes to patcher program.

                var o = (DesiredUpdate)(deserializer.Deserialize(reader));
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
            }
            Utils.DebugLog("DesiredUpdate detected: " + SwDesiredUpdateFile);
            //3. read spec
            string file = SwDesiredSpecFile;
            SoftwareImageSpec spec;        //design change: no need to open the file, but reading while file is updating may fail, keep close to limit the period

            try
            {
                // A spec that cannot be parsed ends the pass and leaves the file in place.
                spec = Utils.ReadSpec(file);
            }
            catch (Exception x)
            {
                Utils.DebugLog("Failed to parse spec file, skip it. File: " + file);
                Utils.DebugLog(x.ToString());
                return;
            }

            //3.5 check current client against spec file
            Utils.DebugLog("Verifying local files at: " + ClientProgramFolder);
            DateTime timeStart = DateTime.Now;

            // This overload takes the parsed spec; the result is written to SwDiffFile for the
            // patcher even when it is empty.
            FileTreeDiffs diff = FileTreeDiffs.DiffSpecAndLocalFile(spec, ClientProgramFolder);

            Utils.DebugLog("Added Files:   " + diff.AddedFiles.Count);
            Utils.DebugLog("Changed Files: " + diff.ChangedFiles.Count);
            Utils.DebugLog("Deleted Files: " + diff.RemovedFiles.Count);
            //design change: diff file can be generated by M4 directly

            Utils.DebugLog("Spec diff time: " + (DateTime.Now - timeStart));

            TextWriter writer = new StreamWriter(SwDiffFile);
            try
            {
                XmlSerializer serializer = new XmlSerializer(diff.GetType());
                serializer.Serialize(writer, diff);
            }
            finally
            {
                if (writer != null)
                    writer.Dispose();
            }

            // With no difference the spec, diff and update files are archived together and nothing
            // is downloaded.
            if (!diff.HasDifference)
            {
                Utils.DebugLog(
                    "There is no difference between DesiredSpec and local files, archive all control files and exit.");
                ClientPatcher.ArchiveAllControlFile(file, SwDiffFile, SwDesiredUpdateFile);
                _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_STOPPED_WITH_NO_CHANGE");
                ShowInDetailsSection(ResourceManager.GetTextByID(TextIds.SoftwareUpdateStoppedWithNoChange));
                return;
            }

            //4. start download process
            List<TargetFile> fileList = new List<TargetFile>();
            // Removed files need no download, so only added and changed entries go into the size
            // estimate and the transfer.
            fileList.AddRange(diff.AddedFiles);
            fileList.AddRange(diff.ChangedFiles);

            long downloadSize = BatchDownloader.EstimateDownloadSize(SwUpdateDownloadedFileDirectory, fileList);

            Utils.DebugLog("Files Needed: {0}, Download Size (bytes): {1}",
                           fileList.Count, downloadSize);


            // A zero estimate skips the Internet wait and the failure backoff; the prompt below
            // also requires a non-zero size, so this case goes straight to the download call.
            if (downloadSize != 0)
            {
                // While IsActivation reports true, connectivity is not checked at all.
                if (IsActivation())
                {
                    Utils.DebugLog("SoftwareManager: Skipping internet detection as we are in activation.");
                }
                else if (!IsInternetAvailable(true))
                {
                    //if download is needed, check internet
                    Utils.DebugLog("SoftwareManager: Internet is not detected, wait for Internet connection.");
                    // Polls every 120,000 ms (2 minutes) and leaves only when both the plain check
                    // and the /UseAmIOn check pass, or on stop.
                    do
                    {
                        //wait for Internet connection.
                        if (ToStopAllThreads.WaitOne(120000, false))
                        {
                            Utils.DebugLog("SoftwareManager: Stop waiting for Internet because of stop signal, exit");
                            return;
                        }
                    } while (!IsInternetAvailable(false) || !IsInternetAvailable(true));
                    Utils.DebugLog("SoftwareManager: Internet detected.");
                }

                //If download failed last time, skip next download unless user intervention occurs
                TimeSpan span = DateTime.Now - LastDownloadAttemptFailureTime;
                if (span <= IntervalBetweenDownload)
                {
                    Utils.DebugLog(
                        "Skip download because last download failed on {0}. To re-download, you can either restart IPS service, or wait for {1}",
                        LastDownloadAttemptFailureTime.ToShortTimeString(), IntervalBetweenDownload - span);

                    // Waits up to 2 hours for stop or WorkAlert; waking on WorkAlert consumes the
                    // auto-reset signal, so it is set again and the worker loop's next wait starts
                    // a fresh pass right away.
                    var woke = WaitHandle.WaitAny(new WaitHandle[] { ToStopAllThreads, WorkAlert }, (2 * 60 * 60 * 1000), false); //hang for 2 hour while the flag is off
                    if (woke == 1) { WorkAlert.Set(); }
                    Utils.DebugLog("SoftwareManager: SU worker wake up from download failure, evt: " + woke);//0: stop, 1: workevent, 259: timeout
                    return;
                }
            }


            //ask for user's confirmation
            if (!IsActivation() &&
                ShouldAskDownload &&
                downloadSize != 0 &&
                //core software shouldn't wait for user confirmation if it's activation,
                _downloadPostponeCounter < SoftwareManager.MaxDownloadPostponeCounter)
            {
                // A prompt is shown only outside activation, with ask-before-download on, a
                // non-zero size and fewer than 45 earlier refusals; the else branch logs why it
                // was skipped.
                Utils.DebugLog("Ask user if we should download");

                TimeSpan timeSinceLastPostpone = DateTime.Now - LastPostponeAnswerTime;
                // Within 8 hours of a No the pass waits like the download backoff above, re-arming
                // WorkAlert if that woke it, and returns without prompting.
                if (timeSinceLastPostpone <= IntervalBetweenPrompt)
                {
                    Utils.DebugLog(
                        "Do not prompt user because user has denied it on " +
                        LastPostponeAnswerTime.ToLongTimeString() +
                        "; you can either restart IPS service, or wait another " +
                        (IntervalBetweenPrompt - timeSinceLastPostpone) + ".");

                    
                    var woke = WaitHandle.WaitAny(new WaitHandle[] { ToStopAllThreads, WorkAlert }, (2 * 60 * 60 * 1000), false); //hang for 2 hour while the flag is off
                    if (woke == 1) { WorkAlert.Set(); }
                    Utils.DebugLog("SoftwareManager: SU worker wake up from update postpone, evt: " + woke);//0: stop, 1: workevent, 259: timeout
                           
                    return;
                }

                Int64 fileDownloadSize = downloadSize;
                // Fallback text used when the estimate is not positive; a positive size replaces
                // it with the localized prompt filled with the product title and the size.
                string fileDownloadSizeToDisplay = "sydeTix Open Mobile client has an update available. Would you like to install it now?";
				if (fileDownloadSize > 0)
                {
					string strFileDownloadSize;
					// Sizes of 1 MB or more show in MB with up to two decimals, e.g. 1,572,864
					// bytes gives 1.5 MB; smaller sizes round up to whole KB, e.g. 1,500 bytes
					// gives (1500 + 1023) / 1024 = 2 KB.
					if (fileDownloadSize >= 1024 * 1024)
					{
						float fileDownloadSizeMB = fileDownloadSize / 1024f / 1024f;
						strFileDownloadSize = fileDownloadSizeMB.ToString("###########.##") + " MB";
					}
					else
					{
						strFileDownloadSize = ((fileDownloadSize + 1023) / 1024).ToString() + " KB";
					}

                    string downloadFileSize = strFileDownloadSize;
                    string applicationName = WinProgram.GetProductTitle();

                    // The localized format takes the product title as {0} and the size text as
                    // {1}.
                    fileDownloadSizeToDisplay =
                        String.Format(
                             ResourceManager.GetTextByID(TextIds.
                                                             DoYouLikeToDownloadAndInstallUpdate),
                             applicationName, downloadFileSize);
                } 

                // Yes shows an OK box saying the work continues in the background, then falls
                // through to the download; No counts a postponement, stamps its time and ends the
                // pass.
                if (AskUserYesNoMsgBox(fileDownloadSizeToDisplay) ==
                    UserAnswer.Yes)
                {
                    ShowInDetailsSection(ResourceManager.GetTextByID(TextIds.SoftwareUpdateAccepted));
                    string runningInBackgroundMessage = ResourceManager.GetTextByID(TextIds.RunningInBackground);
                    InformUserWithOKMsgBox(runningInBackgroundMessage);
                    Utils.DebugLog("user chose to download it now.");
                    EPCmdProxy.Instance.SendUserAnsweredDownloadPromptMsg(UserAnswer.Yes);
                    _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_USER_CONSENT_YES");
                }
                else
                {
                    _downloadPostponeCounter++;
                    Utils.DebugLog("User chose not to download it for now. Total Postpone counter: {0} ", _downloadPostponeCounter);
                    LastPostponeAnswerTime = DateTime.Now;
                    EPCmdProxy.Instance.SendUserAnsweredDownloadPromptMsg(UserAnswer.No);
                    _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_STOPPED_WITH_USER_CONSENT_NO");
                    ShowInDetailsSection(ResourceManager.GetTextByID(TextIds.SoftwareUpdateStopped));
                    return;
                }
            }
            else
            {
                Utils.DebugLog(string.Format("Do not ask user if we should download. ShouldAskDownload={0},  downloadSize={1},  DownloadpostponeCounter={2}",
                                             ShouldAskDownload, downloadSize, _downloadPostponeCounter));
            }

            // timeStart is reused to time the download.
            timeStart = DateTime.Now;

            if (!Directory.Exists(SwUpdateDownloadedFileDirectory))
            {
                Directory.CreateDirectory(SwUpdateDownloadedFileDirectory);
            }

            BatchDownloader downloader = new BatchDownloader();
            try
            {
                _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_DOWNLOADING_FILES_STARTED");
                // Downloading is visible to GetUpdates only for the duration of this call; the
                // finally resets it even on failure or stop.
                SuState = SoftwareUpdateState.Downloading;
                // Unlike run-once packages, update files are stored with the checksum in their
                // names and come from the spec's own BinarySource list, with no per-file depot
                // map.
                downloader.DoDownloadTask(ToStopAllThreads, spec.BinarySource,
                                          BatchDownloader.DownloadFileNameSchema.FileNameWithChecksum,
                                          SwUpdateDownloadedFileDirectory, fileList, null);
            }
            catch (Exception ex)
            {
                // Arms the 24-hour download backoff; the control files stay queued and the user
                // gets a toast.
                LastDownloadAttemptFailureTime = DateTime.Now;
                var errorText = "ERROR: Download failed, time: " + LastDownloadAttemptFailureTime.ToString("R") + "\r\n" + ex.ToString();
                Utils.DebugLog(errorText);
                EPCmdProxy.Instance.UiMessageToast(ResourceManager.GetTextByID(TextIds.UpdateDownloadFailed),
                                               ResourceManager.GetTextByID(TextIds.SuMsgTitle),
                                               "Stop");

                _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_ERROR", errorText);

                //stop software update if there's an error to download new files
                return;
            }
            finally
            {
                SuState = SoftwareUpdateState.Idle;
            }
            // A success clears the backoff for both update and run-once downloads.
            LastDownloadAttemptFailureTime = DateTime.MinValue;

            Utils.DebugLog("Download completed, file download time: " + (DateTime.Now - timeStart));
            _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_DOWNLOADING_FILES_COMPLETED");
            ShowInDetailsSection(ResourceManager.GetTextByID(TextIds.DownloadFinished));

            //5. start patcher process
            //deletion of happy flow of control file is done after patching action
            if (!IsDesiredControlFileComplete())
            {
                //deletion does happens when error
                Utils.DebugLog("Desired control is incomplete, abort the update.");
                CleanDesiredControlFile();
                Utils.DebugLog("Software update is aborted before final prompt. ");
                _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_ERROR", "Software update is aborted before final prompt.");
                return;
            }



            // The install notice gives no choice: an OK box shown outside activation when
            // ask-before-install is on, and the patcher launches either way.
            if (!IsActivation() && ShouldAskInstall)
            {
				
                string downloadedUpdateMessage = ResourceManager.GetTextByID(TextIds.ReadyToInstallDoYouLikeToInstallNow);

                InformUserWithOKMsgBox(downloadedUpdateMessage);
                Utils.DebugLog("User informed about the installation.");
            }
            else
            {
                Utils.DebugLog("do not inform user if we should install");
            }


            // Rechecked after the notice; a missing control file at this point also aborts the
            // update and clears the rest.
            if (!IsDesiredControlFileComplete())
            {
                Utils.DebugLog("Desired control is incomplete on final check, abort the update.");
                CleanDesiredControlFile();
                Utils.DebugLog("Software update is aborted before launching patcher. ");
                _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_ERROR", "Software update is aborted before launching patcher.");
                return;
            }
            //post to extract partial core, prompt upon success

            _tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SOFTWARE", "SOFTWAREUPDATE_RESTART_SERVICES");

            // Reports a Yes to the install prompt even when no prompt was shown.
            EPCmdProxy.Instance.SendUserAnsweredUpdatePromptMsg(UserAnswer.Yes);
            // Prepares the patcher copy before the final notice and the launch.
            string tempExePath = CreateClientPatcherInTempDirectory();

            EPCmdProxy.Instance.SendSoftwareUpdateFinalNoticeMsg();

            try
            {
                RegistryKey aKey;
                aKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, true);
                if (null != aKey)
                {
                    DateTime dt = DateTime.Now;
                    // Local time in month/day/year 24-hour form; a "/" in a custom format is
                    // replaced by the current culture's date separator. A registry failure is only
                    // logged, so it does not stop the launch.
                    string srtDateTime = dt.ToString("MM/dd/yyyy HH:mm:ss");
                    aKey.SetValue("LastSoftwareUpdate", srtDateTime);
                    aKey.Close();
                }
            }
            catch (Exception x)
            {
                Utils.DebugLog(string.Format("Exception while writing last update time to reg {0}", x.Message));
            }

            // Six quoted arguments in a fixed order: spec, diff file, download folder, client
            // program folder, update file and report file path.
            string command = string.Format("/PatchClient \"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\"",
                                           file, SwDiffFile, SwUpdateDownloadedFileDirectory, ClientProgramFolder, 
                                           SwDesiredUpdateFile, SwReportFile);
            Utils.DebugLog("Create process: app: " + tempExePath + ", cli: " + command);
            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = tempExePath,
                Arguments = command,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false
            };

            Process proc = Process.Start(info);

            // Blocks the worker thread until the patcher exits; a nonzero exit code throws, which
            // the worker loop logs, and the report file is read on a later pass.
            proc.WaitForExit();
            if (proc.ExitCode != 0)
            {
                throw new NotImplementedException("Error handling code for patch failure has not been implemented yet.");
            }
        }

        public static bool IsActivation()
        {
            // Returns exactly what ActivePath.IsDeactivated returns and logs the state it reports;
            // DoWork and ApplySoftwareImage use it to skip prompts, Internet checks and
            // lower-version specs.
            EnumActivationState state;
            bool retval = ActivePath.IsDeactivated(out state);
            Utils.DebugLog("ActivationState = {0}", state);
            return retval;
        }

        private bool IsInternetAvailable(bool useAmIOn)
        {
            //Ask Community Manager
            string command = "sydeTix.ConnManager.IsInternetAvailable";
            if (useAmIOn)
            {
                command += " /UseAmIOn";
            }
            StringBuilder outputString = new StringBuilder();
            int retVal = EPCmdProxy.Instance.ExecuteEPCmd(command, ref outputString);

            if (retVal != 0)
            {
                Utils.DebugLog("Failed to execute command {0}, status {1}, message {2}",
                                command, retVal, outputString);
                return false;
            }

            var result = outputString.ToString();
            if (String.Compare(result, "true", true) == 0)
            {
                return true;
            }

            return false;
        }
        #endregion

    }
}
