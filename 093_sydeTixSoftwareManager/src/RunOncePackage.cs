/*
 * Runs one run-once package and remembers that it succeeded. Target files are copied from the
 * download folder into a per-package temp folder named by the hex hash of the UID. Each command
 * line has %ROPTEMP% expanded and runs either as a hidden system process or as the current user,
 * with a one-hour limit. A success writes a result file under common app data, which IsExecuted
 * checks so a successful package is skipped later. A failed run deletes that file so the package
 * can run again.
 */
using System;
using System.Linq;
using sydeTix.SoftwareManager.Config;
using System.IO;
using System.Diagnostics;
using sydeTix.Bus;


namespace sydeTix.SoftwareManager
{
    class RunOncePackage
    {
        private static readonly string RopResultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"NGCROP");
        private readonly Config.RunOncePackage PkgConfig;
        private readonly string RopTempDirectory;

        private const string RopResultPathName = @"NGCROP";
        private const string RopResultFilePattern = @"ROPRESULT_{0}";
        /// <summary>
        /// This code marks a failed command. A timeout in the system context also returns it.
        /// </summary>
        private const int RopFailureReturnCode = -4200;
        private const int MaximumCLIExecTime = 3600000;   // one hour
        private const string ROP_TEMP_PATH_MACRO  = @"%ROPTEMP%";


        static string GetResultFileName(string uid)
        {
            // For example, a UID whose hash is 1A2B maps to ROPRESULT_1A2B in RopResultPath. Two
            // UIDs with equal hashes share one flag file.
            return Path.Combine(RopResultPath, string.Format(RopResultFilePattern, uid.GetHashCode().ToString("X")));
        }

        private void ClearExecutedFlag()
        {
            string uid = this.PkgConfig.UID;
            string resultFile = GetResultFileName(uid);

            File.Delete(resultFile);
        }

        private void SetExecutedFlag()
        {
            string uid = this.PkgConfig.UID;
            string resultFile = GetResultFileName(uid);

            // Creates the result folder if it is absent. CreateText overwrites any older flag.
            Directory.CreateDirectory(Path.GetDirectoryName(resultFile));
            using (StreamWriter sw = File.CreateText(resultFile))
            {
                sw.WriteLine("ROP succeeded" + ", name: {0}, uid: {1}, time: {2}", this.PkgConfig.Name, uid, DateTime.Now.ToString("O"));
            };
        }

        public bool IsExecuted()
        {
            return IsExecuted(this.PkgConfig.UID);
        }

        public static bool IsExecuted(string uid)
        {
            string resultFile = GetResultFileName(uid);
            return File.Exists(resultFile);
        }

        public RunOncePackage(Config.RunOncePackage pkgconfig, string tmp_dir)
        {
            this.PkgConfig = pkgconfig;

            // Per-package folder under tmp_dir, named from the same hash as the result file. It is
            // also the working directory for every command.
            this.RopTempDirectory = Path.Combine(tmp_dir, this.PkgConfig.UID.GetHashCode().ToString("X"));
        }

        public bool Execute()
        {
            var pkgconf = this.PkgConfig;
            Utils.DebugLog("Execute ROP, name: {0}, uid: {1}", pkgconf.Name, pkgconf.UID);

            //if the package has been executed before,
            //skip executing
            if (this.IsExecuted())
            {
                Utils.DebugLog("Skip this ROP execution, it has been executed before, rop: " + pkgconf.Name
                        + ", uid: " + pkgconf.UID);
                return false;
            }

            //execute CLI
            bool retError = false;
            // Every command runs even after an earlier one failed. Only the exact value
            // RopFailureReturnCode counts as failure, so other nonzero exit codes count as
            // success.
            for (int i = 0; i < pkgconf.RunCLI.Length; ++i)
            {
                RunCLI cliconf = pkgconf.RunCLI[i];

                string cli = ParseMarcos(cliconf.Value);
                // After %ROPTEMP% is replaced, the text passes through ParsePowerString before it
                // is split or run.
                cli = EPCmdProxy.Instance.ParsePowerString(cli);
                Utils.DebugLog("Execute CLI #{0}, cli: {1}, context: {2}", i, cli, cliconf.Context);
                int ret = 0;
                switch (cliconf.Context)
                {
                    case RunCLIContext.System:
                        ret = this.ExecuteCLIinSYS(cli, this.RopTempDirectory);
                        break;
                    case RunCLIContext.User:
                        ret = this.ExecuteCLIinUser(cli, this.RopTempDirectory);
                        break;
                    default:
                        // An unknown context throws mid-loop. Earlier commands have already run
                        // and the executed flag is left as it was.
                        throw new InvalidDataException("Unknown ROP context: " + cliconf.Context +
                                                       " in ROP package: " + pkgconf.Name + ", uid: " + pkgconf.UID);
                }

                Utils.DebugLog("CLI #{0} executed, ret: {1}", i, ret);
                if (ret == RunOncePackage.RopFailureReturnCode)
                {
                    retError = true;
                }
            }

            if (retError)
            {
                Utils.DebugLog("This ROP execution failed, name: " + pkgconf.Name + ", uid: " + pkgconf.UID);
                this.ClearExecutedFlag();
                return false;
            }

            Utils.DebugLog("This ROP execution succeeded, name: " + pkgconf.Name + ", uid: " + pkgconf.UID);
            //set executed
            this.SetExecutedFlag();
            return true;
        }

        private int ExecuteCLIinUser(string cli, string workingDirectory)
        {
            return EPCmdProxy.Instance.RunAsCurrentUserAndWait(cli, workingDirectory, MaximumCLIExecTime);
        }

        private int ExecuteCLIinSYS(string cli, string workingDirectory)
        {
            Utils.DebugLog("Execute CLI: " + cli);

            string filename;
            string arguments;
            // Splits the command into program and arguments; the arguments are passed on
            // unchanged.
            OSUtil.SplitCommandLine(cli, out filename, out arguments);

            // The working directory is the package temp folder, which PrepareFilesForExec creates.
            ProcessStartInfo si = new ProcessStartInfo()
            {
                FileName = filename,
                //keep the arguments raw
                Arguments = arguments,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false,
                WorkingDirectory = workingDirectory
            };

            Process proc = Process.Start(si);
            // On timeout the failure code is returned without reading an exit code.
            if (false == proc.WaitForExit(MaximumCLIExecTime))
            {
                Utils.DebugLog("ROP execution timeout, cli: " + cli);
                return RopFailureReturnCode;
            }

            return proc.ExitCode;
        }

        private string ParseMarcos(string input)
        {
            // Example: "  %ROPTEMP%\setup.exe /q " becomes "<tmp_dir>\<hash>\setup.exe /q". The
            // macro match is case-sensitive.
            return input.Trim().Replace(ROP_TEMP_PATH_MACRO, this.RopTempDirectory);
        }

        public void PrepareFilesForExec(string downloaded_files_directory)
        {
            string tmpDir = this.RopTempDirectory;
            if (false == Directory.Exists(tmpDir))
            {
                Utils.DebugLog("ROP root directory does not exist, create new: " + tmpDir);
                Directory.CreateDirectory(tmpDir);
            }

            foreach (var file in this.PkgConfig.Target)
            {
                // Downloaded files sit under a depot name built from their name and digest. Each
                // is copied back under its original relative name inside the temp folder.
                string srcFile = Path.Combine(downloaded_files_directory, Utils.FileName2BinDepotFileName(file.FileName, file.DigestValue));
                string targetFile = Path.Combine(tmpDir, file.FileName);

                Utils.DebugLog("ROP: COPYING FILE " + srcFile + " TO " + targetFile);
                //ensure target directory existed
                string targetDir = Path.GetDirectoryName(targetFile);
                if (false == Directory.Exists(targetDir))
                {
                    Utils.DebugLog("Directory does not exist, create new: " + targetDir);
                    Directory.CreateDirectory(targetDir);
                }

                // Overwrites any copy left from an earlier run.
                File.Copy(srcFile, targetFile, true);
                Utils.DebugLog("ROP: FILE COPIED, from " + srcFile + " TO " + targetFile);
            }
        }

        public void DeleteFilesForExec()
        {
            string tmpDir = this.RopTempDirectory;

            Utils.DebugLog("Delete ROP temp files, name: {0}, uid: {1}, dir: {2}", this.PkgConfig.Name, this.PkgConfig.UID, tmpDir);

            //the return value is ignored.
            try
            {
                // Deletion failures are logged and swallowed, and the closing log line is written
                // either way.
                Utils.DeleteDirectory(tmpDir, true);
            }
            catch (Exception e)
            {
                Utils.DebugLog("Failed to delete ROP directory : " + tmpDir + ", e: " + e.ToString());
            }
            Utils.DebugLog("ROP temp files have been deleted, name: {0}, uid: {1}, dir: {2}", this.PkgConfig.Name, this.PkgConfig.UID, tmpDir);
        }
    }
}
