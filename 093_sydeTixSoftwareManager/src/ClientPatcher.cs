/*
 * Updates an installed client in place and reports the outcome. PatchIt stops the client's
 * services and processes, runs plugin uninstallation, patches the files, reinstalls plugins and
 * restarts the two services. It then writes an XML UpdateReport whose result is Failure if any of
 * those steps threw. PatchFiles reads the spec, the diff and an optional DesiredUpdate control
 * file, and repeats a file-writability check behind a warning dialog. It then copies changed and
 * added files and deletes removed ones through a SoftwareBackup, which is reverted when a copy or
 * delete fails. Afterwards it copies the profile directory, writes registry values, runs
 * post-update command lines and renames the control files with an Archived timestamp prefix.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using sydeTix.SoftwareManager.Config;
using System.Diagnostics;
using Microsoft.Win32;

namespace sydeTix.SoftwareManager
{
    class ClientPatcher
    {
        /// <summary>
        /// Turned into a TimeSpan for ServiceController.WaitForStatus. When that wait runs out, the
        /// exception it throws is caught in StopService, which then falls through to killing the
        /// process.
        /// </summary>
        private const int MaxServiceStopTimeout = 30000; // ms
        /// <summary>
        /// Per-process wait after Kill in both StopProcess and StopService. A process still alive
        /// after five seconds raises InvalidOperationException, which ends the stop sequence.
        /// </summary>
        private const int MaxProcessKillTimeout = 5000; // ms
        private const int MaxProcessExitTimeout = 10000; // ms
        /// <summary>
        /// Ten minutes for each post-update command line. A timeout surfaces as
        /// CLITimeoutException, which PatchFiles logs before moving on to the next command.
        /// </summary>
        private const int MaxPostUpdateRunCLITimeout = 600000; // ms
        /// <summary>
        /// Registry value names under the client key: the product version is written by
        /// UpdateProductVersionInRegistry and the default language by EnsureLegacyLocaleRegistry.
        /// </summary>
        private const string Product_Version_Key = "CurrentVersion";
        private const string Default_Language_Key = "DefaultLanguage";
        private const string Version_Info_File = "VersionInfo.xml";
        /// <summary>
        /// Process name without the .exe extension, the form Process.GetProcessesByName matches. A
        /// running instance is passed to the warning dialog as a process the user must close.
        /// </summary>
        private const string IEProcess = "iexplore"; 
        
        private const string ArchiveProfileDirectoryAppendix = "-archived-by-su";

        #region stop & start client program

        /// <summary>
        /// Synchronously kill target process if it is running.
        /// </summary>
        /// <param name="procname"></param>
        static void StopProcess(string procname)
        {
            Utils.DebugLog("Stopping process, procname: {0}", procname);
            // GetProcessesByName matches the executable name without its extension, so every
            // running instance of the program is killed, not only one.
            var procs = Process.GetProcessesByName(procname);
            if (procs.Length == 0)
            {
                Utils.DebugLog("Process was stopped already, skip. procname: {0}", procname);
                return;
            }

            Utils.DebugLog("try to terminate process ({0}), num:{1}", procname, procs.Length);
            foreach (Process p in procs)
            {
                // Skips instances that have already exited between enumeration and this point, so
                // Kill is only called on live ones.
                if (p.HasExited)
                {
                    continue;
                }
                p.Kill();
                // Kill only requests termination. The wait makes the stop synchronous, so files
                // are replaced only after the process is gone.
                var result = p.WaitForExit(MaxProcessKillTimeout);

                if (!result)
                {
                    // Throwing here skips any remaining instances and the remaining stops in
                    // StopClientProgram. Inside PatchIt this marks the update as failed before any
                    // file is touched.
                    throw new InvalidOperationException("failed to stop process, procname: " + procname + ", pid: " + p.Id + ", main: " + p.MainModule.FileName);
                }
            }
            Utils.DebugLog("Process stopped, procname: {0}", procname);
        }

        /// <summary>
        /// Synchronously stop target service.
        /// </summary>
        /// <param name="servicename"></param>
        /// <param name="procname"></param>
        static void StopService(string servicename, string procname)
        {
            Utils.DebugLog("Stopping service, svc: {0}, procname: {1}", servicename, procname);
            // first stop the service via service controller
            ServiceController ipsc;
            // Any failure on the service-controller path is only logged, such as a missing
            // service, refused access or the 30-second wait running out. The process-kill fallback
            // below therefore still runs.
            try
            {
                ipsc = new ServiceController(servicename);
                // A stop is requested for every status other than Stopped. WaitForStatus then
                // blocks for up to MaxServiceStopTimeout and throws if the service has not stopped
                // by then.
                if (ipsc.Status != ServiceControllerStatus.Stopped)
                {
                    ipsc.Stop();
                    ipsc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 0, 0, MaxServiceStopTimeout));
                }
                else if (ipsc.Status == ServiceControllerStatus.StopPending)
                {
                    ipsc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 0, 0, MaxServiceStopTimeout));
                }
                // A service can report Stopped while its host process is still shutting down, so
                // this waits up to about ten seconds for that process to go away.
                WaitForProcessExit(procname);
            }
            catch (Exception ex)
            {
                Utils.DebugLog("Service stopping failed, svc: {0}, procname: {1}\r\n.Exception: {2}", servicename, procname, ex);
            }

            // kill process if it is still running
            var procs = Process.GetProcessesByName(procname);
            if (procs.Length != 0)
            {
                foreach (Process p in procs)
                {
                    // Re-reads the process state after the controller stop attempt before deciding
                    // whether a kill is still needed.
                    p.Refresh();
                    if (p.HasExited)
                    {
                        continue;
                    }
                    Utils.DebugLog("Service controller failed to stop service, try to terminate process ({0})", procname);
                    // Reached only for an instance still alive after the controller path. It is
                    // killed and given five seconds to exit, and the method throws if it survives.
                    p.Kill();
                    var result = p.WaitForExit(MaxProcessKillTimeout);

                    if (!result)
                    {
                        throw new InvalidOperationException("failed to stop service, svc: " + servicename + ", procname: " + procname + ", pid: " + p.Id + ", main: " + p.MainModule.FileName);
                    }
                }
            }

            Utils.DebugLog("Service stopped, svc: {0}, procname: {1}", servicename, procname);
        }

        /// <summary>
        /// Polls each process with the given name up to 20 times at 500 ms intervals, so at most
        /// about 10 seconds per process. It never kills and never throws, and it returns even if a
        /// process is still running, leaving that case to the caller's kill fallback.
        /// </summary>
        private static void WaitForProcessExit(string procname)
        {
            int sleep = 500;
            var procs = Process.GetProcessesByName(procname);
            if (procs.Length != 0)
            {
                foreach (Process p in procs)
                {
                    Utils.DebugLog("Waiting for process {0} to exit...", procname);
                    bool has_exited = false;
                    for (int i = 0; i < 20; i++)
                    {
                        p.Refresh();

                        if (p.HasExited)
                        {
                            has_exited = true;
                            break;
                        }
                        System.Threading.Thread.Sleep(sleep);
                    }

                    if (has_exited)
                    {
                        Utils.DebugLog("Process {0}, has exited.", procname);
                    }
                }
            }
            else
            {
                Utils.DebugLog("Process {0}, has exited.", procname);
            }
        }

        /// <summary>
        /// Start only sends the start request and does not wait for the Running state. An exception
        /// from the controller propagates to the caller.
        /// </summary>
        static void StartService(string servicename, string procname)
        {
            Utils.DebugLog("Service starting, svc: {0}, procname: {1}", servicename, procname);
            ServiceController svc = new ServiceController(servicename);
            svc.Start();
            Utils.DebugLog("Service started, svc: {0}, procname: {1}", servicename, procname);
        }

        /// <summary>
        /// Stop all aria program, including iPlatformService and iMobilityService.
        /// </summary>
        public static void StopClientProgram()
        {
            // The service is stopped before the related host processes are killed. Because
            // StopProcess throws on a process that will not exit, one stubborn process aborts all
            // the stops after it.
            StopService("iPlatformService", "iPlatformService");
            string iPlatformHost = "iPlatformHost";
            int iPlatformHostProcCounts = Process.GetProcessesByName(iPlatformHost).Length;
            if (iPlatformHostProcCounts != 0) 
            {
                 StopProcess(iPlatformHost);
            }
            StopProcess("sydeTixJuniperWebHost");
            StopService("iMobilityService", "iMobilityService");
            StopProcess("OMLite");
            StopProcess("iMobility");
            StopProcess("UIPluginApp");
            StopProcess("TroubleshootLogViewer");
            StopProcess("EPCmd");
        }

        /// <summary>
        /// Start aria program.
        /// </summary>
        public static void StartClientProgram()
        {
            // Only the two services are started. The standalone processes killed in
            // StopClientProgram are not relaunched here.
            StartService("iPlatformService", "iPlatformService");
            StartService("iMobilityService", "iMobilityService");
        }
        #endregion

        /// <summary>
        /// Deletes dir when it has no files and no subdirectories, then repeats on its parent,
        /// stopping at the first non-empty directory or at the root; it returns how many
        /// directories were removed. Example: after a\b\c\x.dll is deleted, if c and b are now
        /// empty but a holds files, c and b are removed and 2 is returned.
        /// </summary>
        private static int DeleteEmptyDirectoryIncludingParents(string dir, int count)
        {
            var subdirs = Directory.GetDirectories(dir);
            if (subdirs.Length != 0)
            {
                return count;
            }
            var files = Directory.GetFiles(dir);
            if (files.Length != 0)
            {
                return count;
            }

            Utils.DebugLog("Delete directory: " + dir);
            Directory.Delete(dir);
            count++;
            DirectoryInfo parent = Directory.GetParent(dir);
            if (parent == null)
            {
                return count;
            }
            return DeleteEmptyDirectoryIncludingParents(parent.FullName, count);
        }

        private static int DeleteEmptyDirectoryIncludingParents(string dir)
        {
            return DeleteEmptyDirectoryIncludingParents(dir, 0);
        }

        /// <summary>
        /// Exceptions from stopping, plugin uninstallation, patching and plugin installation are
        /// caught and recorded as Failure. The services are restarted whether or not such an
        /// exception occurred, and the report file is written afterwards.
        /// </summary>
        public static void PatchIt(string spec_file, string diff_file, string downloaded_files_directory, string dst_directory,
            string update_ctrl_file, string out_report_file)
        {
            Utils.DebugLog("ClientPatcher:PatchIt prepare to patch.\r\nspec: {0}, diff: {1}\r\ndownloadedFilesDirectory: {2}\r\ntargetClientDirectory: {3}" +
                "updateControlFile: {4}" +
                "reportFile: {5}", spec_file, diff_file, downloaded_files_directory, dst_directory, update_ctrl_file, out_report_file);

            UpdateReport report = new UpdateReport();
            // The result starts as Success and is downgraded only by the catch below. The
            // timestamp is set again once the services have been restarted.
            report.Result = UpdateReport.UpdateResult.Success;
            report.CompletionTimestamp = DateTime.Now;

            int ret = 0;
            try
            {
                Utils.DebugLog("Stopping  client program...");
                ClientPatcher.StopClientProgram();
                Utils.DebugLog("Client program stopped.");

                Utils.DebugLog("Execute plugin uninstallation actions...");
                // Plugin return codes are only logged and never change the report result.
                ret = PluginInstaller.UninstallAllPlugins(dst_directory);
                Utils.DebugLog("Plugin uninstallation actions completed, ret: " + ret);

                Utils.DebugLog("Start to patch files...");
                // If PatchFiles throws, plugin installation is skipped, but the services are still
                // restarted below.
                ClientPatcher.PatchFiles(spec_file, diff_file, downloaded_files_directory, dst_directory, update_ctrl_file, out_report_file);
                Utils.DebugLog("File patching Completed, control files archived.");

                Utils.DebugLog("Execute plugin installation actions...");
                ret = PluginInstaller.InstallAllPlugins(dst_directory);
                Utils.DebugLog("Plugin installation action completed, ret: " + ret);
            }
            catch (Exception e)
            {
                report.Result = UpdateReport.UpdateResult.Failure;
                Utils.DebugLog("Failed to patch file, exception: " + e.ToString());
            }

            Utils.DebugLog("Starting client program...");
            ClientPatcher.StartClientProgram();
            Utils.DebugLog("Client program started. ");

            report.CompletionTimestamp = DateTime.Now;
            // StreamWriter replaces any existing report file with the new one.
            using (TextWriter ws = new StreamWriter(out_report_file))
            {
                XmlSerializer s = new XmlSerializer(report.GetType());
                s.Serialize(ws, report);
            }
            Utils.DebugLog("Report file created: " + out_report_file);
            if (report.Result == UpdateReport.UpdateResult.Failure)
            {
                Utils.DebugLog("Software update FAILED. \r\n\r\n");
            }
            else
            {
                Utils.DebugLog("Software update completed. \r\n\r\n");
            }
        }

        /// <summary>
        /// Applies one diff to dst_directory in a fixed order. Writability is checked and the
        /// profile rename is tested before any file changes. Each file group is registered with the
        /// backup just before it is changed, so RevertBackup covers the groups applied so far. The
        /// backup folder is deleted only after all file work, the profile copy and the registry
        /// updates.
        /// </summary>
        public static void PatchFiles(string spec_file, string diff_file, string downloaded_files_directory, string dst_directory,
            string update_ctrl_file, string out_report_file)
        {
            //As updated language need to be added in registry for supporting backwards compatibility
            string currentUserLocale = sydeTix.galroLor.CurrentUserUtils.GetUserLocale();

            // read spec
            SoftwareImageSpec spec = Utils.ReadSpec(spec_file);

            // read diff file
            FileTreeDiffs diff;
            using (TextReader tr = new StreamReader(diff_file))
            {
                XmlSerializer s = new XmlSerializer(typeof(FileTreeDiffs));
                diff = (FileTreeDiffs)s.Deserialize(tr);
            }

            // A default instance stands in when the control file is absent, so the profile paths
            // below are read without a null check on the object.
            DesiredUpdate DesiredUpdate = new DesiredUpdate();
            if (File.Exists(update_ctrl_file))
            {
                using (TextReader tr = new StreamReader(update_ctrl_file))
                {
                    XmlSerializer s = new XmlSerializer(typeof(DesiredUpdate));
                    DesiredUpdate = (DesiredUpdate)s.Deserialize(tr);
                }
                Utils.DebugLog("desiredUpdate file detected.");
            }

            Utils.DebugLog(
                            "File Patching is about to start, added: {0}, changed: {1}, deleted: {2}",
                            diff.AddedFiles.Count, diff.ChangedFiles.Count, diff.RemovedFiles.Count);

            // The loop ends when ValidateFilePermission returns true, because result then stays
            // None. It exits by throwing when the dialog returns anything but Retry. Each pass
            // reruns the full check, including its retries and process kills.
            DialogResult result = DialogResult.None;
            bool fileret;
            do
            {
                result = DialogResult.None;
                //For checking if IE needs to be stopped or not
                List<string> processList = new List<string>();
                // When this returns false, running executables found under dst_directory have
                // already been killed. The dialog then lets the user close other holders, such as
                // iexplore.
                fileret = ValidateFilePermission(diff, dst_directory);
                if (!fileret)
                {
                    if (IsInternetExplorerRunning())
                    {
                        Utils.DebugLog("IExplore is running and needs to be closed");
                        processList.Add(IEProcess);
                    }
                    
                    WarningDialog wdlg = new WarningDialog();
                    // Retry repeats the whole check. Any other answer aborts the update before any
                    // file is changed.
                    result = wdlg.Show(processList);
                    if (result != DialogResult.Retry)
                    {
                        throw new InvalidOperationException("Other process dependency is stopping software update");
                    }
                }
            }
            while (result == DialogResult.Retry);

            #region source/target profile directory
            string srcProfileDirectory = DesiredUpdate.SrcProfileDirectory;
            string dstProfileDirectory = DesiredUpdate.DstProfileDirectory;

            try
            {
                // Both paths must be non-empty. If either is missing, neither the test nor the
                // later copy happens.
                if (!string.IsNullOrEmpty(srcProfileDirectory) && !string.IsNullOrEmpty(dstProfileDirectory))
                {
                    TestMoveProfileDirectory(srcProfileDirectory, dstProfileDirectory);
                }
            }
            catch (Exception ex)
            {
                Utils.DebugLog(ex.ToString());
                // The original exception is only logged; the thrown one carries just the two
                // paths.
                throw new InvalidOperationException(string.Format("Test failed, profile directory cannot be modified, " +
                            "src: {0}, dst: {1}", srcProfileDirectory, dstProfileDirectory));
            }
            #endregion

            // Works in dst_directory. Each Backup call below runs before the matching changes, so
            // a revert after a failure can cover every group applied up to that point.
            SoftwareBackup softwareBackup = new SoftwareBackup(dst_directory);

            //Backup files before applying updates
            softwareBackup.BackupChangedFiles(diff.ChangedFiles);

            #region updating changed files
            Utils.DebugLog("COPYING All changed files");

            foreach (TargetFile ff in diff.ChangedFiles)
            {
                // Downloaded files are stored under a name derived from the file name and its
                // digest, so two versions of one path do not collide in the download directory.
                string src = Path.Combine(downloaded_files_directory, Utils.FileName2BinDepotFileName(ff.FileName, ff.DigestValue));
                // Rejects any diff entry that resolves outside dst_directory, such as one
                // containing "..".
                string dst = CombineInsideDirectory(dst_directory, ff.FileName);

                try
                {
                    CopyFile(src, dst);
                }
                catch (Exception e)
                {
                    Utils.DebugLog(e.ToString());
                    // Restores what the backup holds, then rethrows so that PatchIt records the
                    // update as failed.
                    softwareBackup.RevertBackup();
                    throw e;
                }
            }
            #endregion

            #region copying all new files
            // Called before any added file is copied, so a failure in the loop below can revert
            // through the same backup.
            softwareBackup.BackupNewFiles(diff.AddedFiles);
            Utils.DebugLog("COPYING All new files");
            foreach (TargetFile tf in diff.AddedFiles)
            {
                string src = Path.Combine(downloaded_files_directory, Utils.FileName2BinDepotFileName(tf.FileName, tf.DigestValue));
                string dst = CombineInsideDirectory(dst_directory, tf.FileName);

                try
                {
                    CopyFile(src, dst);
                }
                catch (Exception e)
                {
                    Utils.DebugLog(e.ToString());
                    softwareBackup.RevertBackup();
                    throw e;
                }
            }
            #endregion

            #region removing old files
            // With this switch set, removed files stay on disk and the diff's removals are only
            // counted in the log.
            if (SoftwareManager.PreserveProgramFileBinaries)
            {
                if (diff.RemovedFiles.Count > 0)
                {
                    Utils.DebugLog(string.Format("As PreseveCustomerProgramFile is enabled, do not delete any file ({0}) here.",
                        diff.RemovedFiles.Count));
                }
            }
            else
            {
                softwareBackup.BackupRemoveFiles(diff.RemovedFiles);
                Utils.DebugLog("Removing old files");
                // A set, so a directory that lost several files is checked for emptiness only
                // once.
                HashSet<string> targetDirs = new HashSet<string>();
                foreach (string rmf in diff.RemovedFiles)
                {
                    string dst = CombineInsideDirectory(dst_directory, rmf);

                    // Removed entries that are already missing on disk are skipped silently.
                    if (File.Exists(dst))
                    {
                        try
                        {
                            Utils.DebugLog("DELETING FILE: " + dst);
                            File.Delete(dst);
                            Utils.DebugLog("FILE DELETED: " + dst);
                            // Only directories in which a delete succeeded become candidates for
                            // the empty-directory cleanup.
                            targetDirs.Add(Path.GetDirectoryName(dst));
                        }
                        catch (Exception e)
                        {
                            Utils.DebugLog(e.ToString());
                            softwareBackup.RevertBackup();
                            throw e;
                        }
                    }
                }

                Utils.DebugLog("Directories with deleted files: " + targetDirs.Count);
                // Runs after all deletes, so a directory emptied by several removals is found
                // empty in a single check.
                foreach (var dir in targetDirs)
                {
                    // for empty dir, try to delete them including parent direcories
                    if (Directory.Exists(dir))
                    {
                        DeleteEmptyDirectoryIncludingParents(dir);
                    }
                }
            }
            #endregion

            #region Move profile directory
            if (!string.IsNullOrEmpty(srcProfileDirectory) && !string.IsNullOrEmpty(dstProfileDirectory))
            {
                try
                {
                    // A failed profile copy is only logged, and the update still counts as
                    // successful.
                    MoveProfileDirectory(srcProfileDirectory, dstProfileDirectory);
                }
                catch (Exception ex)
                {
                    Utils.DebugLog("failed to move profile directory, src: " + srcProfileDirectory +
                        ", dst: " + dstProfileDirectory + ", exception: " + ex.ToString());
                }
            }
            else
            {
                Utils.DebugLog("No profile directory needs to be moved, skip it.");
            }
            #endregion

            // Both registry steps catch and log their own exceptions, so a registry failure does
            // not fail the update.
            EnsureLegacyLocaleRegistry(currentUserLocale);
            SetProductVersion();
            // Deleted before the post-update commands run. Failures in those commands are logged
            // and leave the file changes in place.
            softwareBackup.DeleteBackupFolder();

            //execute post-update CLI
            if (spec.ClientProgramFile != null && spec.ClientProgramFile.PostUpdateAction != null)
            {
                foreach (RunCLI cli in spec.ClientProgramFile.PostUpdateAction)
                {
                    int timeout = MaxPostUpdateRunCLITimeout;
                    try
                    {
                        var value = cli.Value;
                        // Makes the command line relative to dst_directory. Path.Combine returns
                        // value unchanged when it is already rooted.
                        value = Path.Combine(dst_directory, value);
                        var context = cli.Context;
                        Utils.DebugLog("Run CLI, context: " + context + ", cli: " + value);
                        // Any exception, including CLITimeoutException after ten minutes, is
                        // logged, and the next command still runs.
                        var ret = CLIUtil.ExecuteCLI(value, context, timeout);
                        Utils.DebugLog("CLI completed, cli: " + value + ", return: " + ret);
                    }
                    catch (Exception ex)
                    {
                        Utils.DebugLog(ex.ToString());
                    }
                }
            }

            // Skipped when anything above threw, so the control files stay under their original
            // names.
            ClientPatcher.ArchiveAllControlFile(spec_file, diff_file, update_ctrl_file);
            Utils.DebugLog("Control files archived.");
        }

        private static void UpdateProcessList(string fileName, Dictionary<string, Process> dictFiles, ref List<string> dependProcList)
        {
            ArrayList ownerProcesses = GetOwnerProcesses(fileName, dictFiles);
            if (ownerProcesses.Count > 0)
            {
                foreach (Process p in ownerProcesses)
                {
                    //Exclude currently running process itself in owner processes
                    if (Process.GetCurrentProcess().Id != p.Id)
                    {
                        Utils.DebugLog(fileName + "dependent on process " + p.ProcessName);
                        AddToDependencyList(p.ProcessName, ref dependProcList);
                    }
                }
            }
            else
            {
                Utils.DebugLog(fileName + " running in process and need to be closed");
                AddToDependencyList(Path.GetFileNameWithoutExtension(fileName), ref dependProcList);
            }
        }

        private static void AddToDependencyList(string procName, ref List<string> dependProcList)
        {
            if (dependProcList.Find
                (delegate(string item) { return String.Compare(item, procName, StringComparison.OrdinalIgnoreCase) == 0; })
                == null)
            {
                dependProcList.Add(procName);
            }
        }

        /// <summary>
        /// RemoveiPassProcess - To remove sydeTix process 
        /// </summary>
        /// <param name="installPath">installPath - sydeTix installation path</param>
        private static void RemoveiPassProcess(string installPath)
        {
            // Every .exe under the install directory, at any depth, is matched by its name without
            // the extension. Any running process with that name is killed, whatever folder it was
            // started from.
            string[] files = Directory.GetFiles(installPath, "*.exe", SearchOption.AllDirectories);
            foreach (string fileName in files)
            {
                string procName = Path.GetFileNameWithoutExtension(fileName);
                Process[] procs = Process.GetProcessesByName(procName);
                if (procs != null && procs.Length > 0)
                {
                    StopProcess(procName);
                }
            }
        }

        /// <summary>
        /// Returns true when every existing target file of the added, changed and removed lists can
        /// be opened for writing, and false otherwise; files that do not exist count as passing.
        /// Added and changed files get up to five attempts one second apart, while removed files
        /// get a single attempt. On false, running executables from dst_directory are killed before
        /// returning.
        /// </summary>
        private static bool ValidateFilePermission(FileTreeDiffs diff, string dst_directory)
        {
            List<TargetFile> FilesToCheck = new List<TargetFile>();
            FilesToCheck.AddRange(diff.AddedFiles);
            FilesToCheck.AddRange(diff.ChangedFiles);
            List<string> processList = new List<string>();
            // True means every file checked so far was writable; any failure below clears it.
            bool bFileInUse = true;

            foreach (TargetFile file in FilesToCheck)
            {
                int counter = 0;   
                string dstFileName = CombineInsideDirectory(dst_directory, file.FileName);

                if (File.Exists(dstFileName))
                {
                    do
                    {
                         //Open the file for writing and checking for file permissions
                        try
                        {
                            // The File.Exists check above keeps this to files that are present.
                            // Opening for write fails when another process holds the file without
                            // write sharing, or when permissions deny it.
                            FileStream openFile = File.OpenWrite(dstFileName);
                            openFile.Close();
                             break;
                        }
                        catch (Exception e)
                        {
                            counter++;
                            //Wait for one second to serialize file access requests from different control threads.
                            Utils.DebugLog("File error: {0} . Waiting for one second to retry again. Counter: {1}",
                                dstFileName, counter);

                            // Example: failures 1 to 4 each sleep one second, so about four
                            // seconds in all. The fifth failure clears the result, and the loop
                            // condition ends the retries.
                            if (counter < 5)
                                System.Threading.Thread.Sleep(1000);
                            else
                            {
                                bFileInUse = false;
                                Utils.DebugLog(e.ToString());
                            }
                        }
                    }
                    while (counter < 5);
                }
            }

            foreach (string fileName in diff.RemovedFiles)
            {
                string dstFileName = CombineInsideDirectory(dst_directory, fileName);
                if (File.Exists(dstFileName))
                {
                    try
                    {
                        FileStream openFile = File.OpenWrite(dstFileName);
                        openFile.Close();
                    }
                    catch (Exception e)
                    {
                        bFileInUse = false;
                        Utils.DebugLog(e.ToString());
                    }
                }
            }

            //If any file cannot be updated. Try to stop the process from accessing that particular file
            if (!bFileInUse)
            {
                //Stop sydeTix processes running from the installation directory
                RemoveiPassProcess(dst_directory);
            }
          return  bFileInUse;
        }

        private static bool IsInternetExplorerRunning()
        {
            Process[] procs = Process.GetProcessesByName(IEProcess);
            if (procs == null)
            {
                return false;
            }
            else    if (procs.Length > 0)
            {
                return true;
            }
            return false;

        }
        #region misc
        /// <summary>
        /// Returns Path.Combine(baseDir, relative) unchanged, but first resolves it to a full path
        /// and throws if it is not under baseDir. An empty baseDir stands for the current
        /// directory. The trailing separator keeps a sibling such as C:\AppX from matching the root
        /// C:\App. Example: baseDir C:\App with relative ..\x.dll resolves to C:\x.dll and throws.
        /// The check ignores case.
        /// </summary>
        private static string CombineInsideDirectory(string baseDir, string relative)
        {
            string combined = Path.Combine(baseDir, relative);
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(combined);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("File path is outside of the target directory: " + relative);
            }
            return combined;
        }

        /// <summary>
        /// Creates any missing parent directories, then overwrites an existing destination.
        /// </summary>
        private static void CopyFile(string src, string dst)
        {
            Utils.DebugLog("COPYING FILE: " + src + " TO " + dst);

            string dstDir = Path.GetDirectoryName(dst);
            if (!Directory.Exists(dstDir))
            {
                Utils.DebugLog("Directory does not exist, create new: " + dstDir);
                Directory.CreateDirectory(dstDir);
            }
            File.Copy(src, dst, true);

            Utils.DebugLog("FILE COPIED, from " + src + " TO " + dst);
        }

        private static ArrayList GetOwnerProcesses(string strFile, Dictionary<string, Process> dictFiles)
        {
            ArrayList arList = new ArrayList();
            foreach (KeyValuePair<string, Process> kvp in dictFiles)
            {
                if (string.Compare(kvp.Key, strFile, true) == 0)
                {
                    arList.Add(kvp.Value);
                }
            }
            return arList;
        }

        private static Dictionary<string, Process> EnumerateAllProcessFiles()
        {
            Dictionary<string, Process> dictResult = new Dictionary<string, Process>();
            ArrayList arList = new ArrayList();
            Process[] pList = Process.GetProcesses();
            if (pList == null)
            {
                return dictResult;
            }
            foreach (Process p in pList)
            {
                if (p.Threads.Count > 0)
                {
                    try
                    {
                        IEnumerator<FileSystemInfo> openFiles = DetectOpenFiles.GetOpenFilesEnumerator(Convert.ToInt32(p.Id));
                        while (openFiles.MoveNext())
                        {
                            FileSystemInfo currentManagedFSInfo = openFiles.Current;
                            try
                            {
                                dictResult.Add(currentManagedFSInfo.FullName, p);
                            }
                            catch (Exception)
                            { 
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                       Utils.DebugLog("An exception occurred: {0}", ex.ToString());
                    }
                }
            }
            return dictResult;
        }

        #endregion

        #region profile directory
        /// <summary>
        /// Checks that src_dir exists and can be renamed by moving it to a "-sutest" sibling and
        /// back. An open handle inside it or missing rights makes Directory.Move throw, which
        /// PatchFiles turns into a failure before any file is changed.
        /// </summary>
        private static void TestMoveProfileDirectory(string src_dir, string dst_dir)
        {
            Utils.DebugLog("Testing profile directory permissions...");

            // 1. test src directory
            Utils.DebugLog("Testing src directory, dir: " + src_dir);
            if (!Directory.Exists(src_dir))
            {
                throw new InvalidOperationException("source profile directory does not exist, dir: " + src_dir);
            }
            // TrimEnd makes C:\Profile\ and C:\Profile both give C:\Profile-sutest.
            var src_tmp = src_dir.TrimEnd(Path.DirectorySeparatorChar) + "-sutest";
            Directory.Move(src_dir, src_tmp);
            Directory.Move(src_tmp, src_dir);

            Utils.DebugLog("All profile directory tests passed. ");
        }

        /// <summary>
        /// Copies rather than moves, so src_dir is left in place. The destination is first cleared
        /// through DeleteFiles, then the top-level files and each subdirectory's tree are copied
        /// with overwrite. Each failed file copy is logged and skipped.
        /// </summary>
        private static void MoveProfileDirectory(string src_dir, string dst_dir)
        {
            Utils.DebugLog(string.Format("Move profile directory, src: {0}, dst:{1}", src_dir, dst_dir));

            if (!Directory.Exists(src_dir))
            {
                throw new InvalidOperationException("source profile directory does not exist, dir: " + src_dir);
            }

            // A missing destination is created first, so the contents are always copied.
            if (!Directory.Exists(dst_dir))
            {
                Utils.DebugLog("Dst Profile directory does not exist, create new: " + dst_dir);
                Directory.CreateDirectory(dst_dir);
            }
            if (Directory.Exists(dst_dir))
            {
                Utils.DebugLog("Dst Profile directory already exists, dir: " + dst_dir);
                DeleteFiles(dst_dir);
                DirectoryInfo diSrc = new DirectoryInfo(src_dir);

                foreach (FileInfo fi in diSrc.GetFiles())
                {
                    try
                    {
                        string fileName = Path.GetFileName(fi.Name);
                        string destFile = Path.Combine(dst_dir, fileName);
                        File.Copy(fi.FullName, destFile, true);
                    }
                    catch (Exception e)
                    {
                        Utils.DebugLog("Exception in copy file. " + e.ToString());
                    }
                }
                // Copy child directories of the source directory
                foreach (DirectoryInfo di in diSrc.GetDirectories())
                {
                    // Only files are enumerated, so empty subdirectories of the source are not
                    // recreated.
                    string dstSubDir = Path.Combine(dst_dir, di.Name);
                    foreach (FileInfo fi in di.GetFiles("*", SearchOption.AllDirectories))
                    {
                        try
                        {
                            // The relative part is the file's full path minus the subdirectory
                            // prefix and its separator. Example: with di C:\src\logs, the file
                            // C:\src\logs\a\b.txt gives a\b.txt, copied to dst_dir\logs\a\b.txt.
                            string fname = Path.Combine(dstSubDir, fi.FullName.Substring(di.FullName.Length + 1));
                            if (!Directory.Exists(Path.GetDirectoryName(fname)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(fname));
                            }
                            fi.CopyTo(fname, true);
                        }
                        catch (Exception e)
                        {
                            Utils.DebugLog(e.ToString());
                        }
                    }
                }
            }

            Utils.DebugLog("Profile directory has been moved successfully.");
        }
        #endregion profile directory


        #region Setup

        /// <summary>
        /// Empties folderPath but keeps the file MobilityDB.db (name compared ignoring case) and
        /// the subfolders named Updater or backup_su or starting with Complete- (compared with
        /// case). Each failed delete is logged and skipped, and the method returns true in every
        /// such case. A missing folderPath makes GetFiles throw.
        /// </summary>
        public static bool DeleteFiles(string folderPath)
        {
            string IgnoreFile = "MobilityDB.db";
            Utils.DebugLog("Deleteing files from folder : {0}", folderPath);
            DirectoryInfo dir = new DirectoryInfo(folderPath);
            foreach (FileInfo file in dir.GetFiles())
            {
                if (String.Compare(file.Name, IgnoreFile, true) != 0)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception e)
                    {
                        Utils.DebugLog("Failed to delete file: {0}, Error Message: {1}", file.FullName, e.Message);
                    }
                }
            }
            foreach (DirectoryInfo directory in dir.GetDirectories())
            {
                if (String.Compare(directory.Name, "Updater") != 0 &&
                     !directory.Name.StartsWith("Complete-") &&
                     String.Compare(directory.Name, "backup_su") != 0)
                {
                    try
                    {
                        directory.Delete(true);
                    }
                    catch (Exception e)
                    {
                        Utils.DebugLog("Failed to delete folder: {0}, Error Message: {1}", directory.Name, e.Message);
                    }
                }
            }

            Utils.DebugLog("Deletion Completed");

            return true;
        }

        /// <summary>
        /// Returns the Archived-*spec.xml file with the newest last-write time, or null when the
        /// directory or any match is missing. Names of this form are what ArchiveSingleFile
        /// produces for a file whose name ends in spec.xml. On equal times the first file
        /// enumerated wins, because only a strictly later time replaces it.
        /// </summary>
        public static string GetLatestArchivedSpecFile(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return null;
            }

            string pattern = "Archived-*spec.xml";
            string[] files = Directory.GetFiles(dir, pattern);
            if (files.Length == 0)
            {
                return null; 
            }

            string latest = null;
            DateTime latestTime = DateTime.MinValue;
            foreach (string f in files)
            {
                var t = File.GetLastWriteTimeUtc(f);
                if (t > latestTime)
                {
                    latestTime = t;
                    latest = f;
                }
            }

            return latest;
        }

        public static void ArchiveAllControlFile(string spec_file, string diff_file, string update_file)
        {
            // One timestamp is shared by all three files, so an archived set carries the same
            // prefix. Missing files are skipped.
            DateTime now = DateTime.Now;
            if (File.Exists(spec_file))
            {
                ArchiveSingleFile(spec_file, now);
            }
            if (File.Exists(diff_file))
            {
                ArchiveSingleFile(diff_file, now);
            }
            if (File.Exists(update_file))
            {
                ArchiveSingleFile(update_file, now);
            }
        }

        /// <summary>
        /// Renames filename within its own directory to prefix-yyyyMMdd-HHmmss-fff.originalname, so
        /// spec.xml with prefix Archived becomes Archived-stamp.spec.xml. A file already at the
        /// target name is deleted first, since File.Move fails when the destination exists.
        /// File.Delete does nothing when no such file is present.
        /// </summary>
        public static void AddResultPrefixOnSingleFile(string prefix, string filename, DateTime t)
        {
            string stampedPrefix = prefix + "-" + t.ToString("yyyyMMdd-HHmmss-fff") + ".";
            string archiveSpec = Path.Combine(Path.GetDirectoryName(filename), stampedPrefix + Path.GetFileName(filename));
            File.Delete(archiveSpec);
            File.Move(filename, archiveSpec);
        }

        public static void ArchiveSingleFile(string filename, DateTime t)
        {
            AddResultPrefixOnSingleFile("Archived", filename, t);
        }

        public static void IgnoreSingleFile(string filename, DateTime t)
        {
            AddResultPrefixOnSingleFile("Ignored", filename, t);
        }

        /// <summary>
        /// Errors while reading the version are logged and never thrown. The registry write handles
        /// its own errors.
        /// </summary>
        private static void SetProductVersion()
        {
            try
            {
                string prodVersion = sydeTix.galroLor.WinProgram.ProductVersion;
                Utils.DebugLog("Software updated to Product Version: {0}", prodVersion);

                UpdateProductVersionInRegistry(prodVersion);

            }
            catch (Exception e)
            {
                Utils.DebugLog("Failed to SetProductVersion {0}", e.Message);
            }
        }

        /// <summary>
        /// Writes the locale as DefaultLanguage only when the product version is below 2.2.
        /// Example: 2.1.5 is written, while 2.2.0 and 3.0 are skipped. A null or empty locale does
        /// nothing. A version string that cannot be parsed makes the Version constructor throw,
        /// which is logged, and a missing key is skipped silently.
        /// </summary>
        private static void EnsureLegacyLocaleRegistry(string locale)
        {
            if (!string.IsNullOrEmpty(locale))
            {
                try
                {
                    Version prodVersion = new Version(sydeTix.galroLor.WinProgram.ProductVersion);
                    if (prodVersion.Major < 2 || (prodVersion.Major == 2 && prodVersion.Minor < 2))
                    {
                        //Update registry entry
                        RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, true);
                        if (key != null)
                        {
                            key.SetValue(Default_Language_Key, locale);
                            key.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    Utils.DebugLog("Failed to update locale registry {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// A null or empty version is ignored and a missing key is skipped. Failures such as
        /// refused registry access are logged rather than thrown.
        /// </summary>
        private static void UpdateProductVersionInRegistry(string prodVersion)
        {
            try
            {
                if (string.IsNullOrEmpty(prodVersion)) return;
                //Update registry entry
                RegistryKey key = Registry.LocalMachine.OpenSubKey(
                    Consts.LocalMachine_MobilityClientRegistryPath, true);
                if (key != null)
                {
                    key.SetValue(Product_Version_Key, prodVersion);
                    key.Close();
                }
            }
            catch (Exception e)
            {
                Utils.DebugLog("Failed to update product version {0}", e.Message);
            }
        }

        #endregion
    }
}
