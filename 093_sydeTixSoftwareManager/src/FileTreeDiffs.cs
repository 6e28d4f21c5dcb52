using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using sydeTix.SoftwareManager.Config;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace sydeTix.SoftwareManager
{
    /// <summary>
    /// File tree diffs from target spec
    /// </summary>
    public class FileTreeDiffs
    {
        const string OMRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\OM\MobilityClient";
        const string CurrentVersion = "CurrentVersion";
        const string InstallPath = "InstallPath";

        /// <summary>
        /// Targeted added files
        /// </summary>
        public List<TargetFile> AddedFiles = new List<TargetFile>();

        /// <summary>
        /// Targeted changed files
        /// </summary>
        public List<TargetFile> ChangedFiles = new List<TargetFile>();

        /// <summary>
        /// Removed files
        /// </summary>
        public List<string> RemovedFiles = new List<string>();

        /// <summary>
        /// Local files count
        /// </summary>
        public int LocalFileCount = 0;

        /// <summary>
        /// If there are any difference in this instance
        /// </summary>
        public bool HasDifference
        {
            get
            {
                return (AddedFiles.Count != 0) || (ChangedFiles.Count != 0) || (RemovedFiles.Count != 0);
            }
        }

        /// <summary>
        /// Remove target base directory, transform a absolute path to relative path
        /// </summary>
        /// <param name="target_dir"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string RemoveTargetBase(string target_dir, string file)
        {
            // Assumes file begins with target_dir. It cuts by length only, so for "C:\OM" and
            // "C:\OM\a.dll" the result is "\a.dll", including the separator.
            return file.Substring(target_dir.Length);
        }

        /// <summary>
        /// Diff specified in the file against target directory tree
        /// </summary>
        /// <param name="spec_file"></param>
        /// <param name="target_dir"></param>
        /// <returns></returns>
        public static FileTreeDiffs DiffSpecAndLocalFile(string spec_file, string target_dir)
        {
            SoftwareImageSpec spec = Utils.ReadSpec(spec_file);
            return DiffSpecAndLocalFile(spec, target_dir);
        }

        /// <summary>
        /// Diff specified in the memory against target directory tree
        /// </summary>
        /// <param name="targetSpec"></param>
        /// <param name="target_dir"></param>
        /// <returns></returns>
        public static FileTreeDiffs DiffSpecAndLocalFile(SoftwareImageSpec targetSpec, string target_dir)
        {
            // A spec without ClientProgramFile or Target cannot be compared, so it fails rather
            // than reporting no differences.
            if (targetSpec.ClientProgramFile == null)
                throw new InvalidDataException("spec does not contain ClientProgramFile");

            TargetFile[] target_files = targetSpec.ClientProgramFile.Target;
            if (target_files == null)
                throw new InvalidDataException("spec does not contain Target");

            FileTreeDiffs ret = new FileTreeDiffs();
            
            // Every local file starts out as a candidate for removal. Files matched against the
            // spec are taken out of this list below.
            List<string> local_files = Utils.WalkDirectoryTree(target_dir);
            // Counted before any matched files are taken out, so this is the total number of files
            // on disk.
            ret.LocalFileCount = local_files.Count;

            string file;
            byte[] localDigestValue;
            foreach (TargetFile target_file in target_files)
            {
                string full_target = Path.Combine(target_dir, target_file.FileName);
                if (File.Exists(full_target))
                {
                    // Windows paths are case-insensitive, so the match ignores case. If nothing
                    // matches, Find returns null and Remove does nothing.
                    file = local_files.Find(item => string.Compare(item, full_target, StringComparison.OrdinalIgnoreCase) == 0);

                    local_files.Remove(file);

                    try
                    {
                        // A file that cannot be read, for example because it is locked, falls
                        // through and is treated as changed rather than skipped.
                        localDigestValue = Utils.ComputeFileHashSha1(full_target);
                        if (Utils.IsBinarySame(localDigestValue, target_file.DigestValue))
                        {
                            continue; //skip same file
                        }
                    }
                    catch (IOException ex)
                    {
                        //if the file is locked, treat it as a changed file.
                        Utils.DebugLog("Failed to read file: " + full_target + "\r\nException: " + ex.ToString() + "\r\nThe file will be treated as CHANGED.\r\n");
                    }

                    // Exclusions are checked only after the hash differs. An excluded file with
                    // the same hash is skipped as unchanged before this point.
                    if (IsExcludedChangedFiles(targetSpec.ClientProgramFile.Exclusion, target_file))
                    {
                        Utils.DebugLog("skip changed file because it is in excluded file list, file: " + target_file.FileName);
                        continue;
                    }

                    ret.ChangedFiles.Add(target_file);
                    continue;
                }

                if (IsExcludedAddedFiles(targetSpec.ClientProgramFile.Exclusion, target_file))
                {
                    Utils.DebugLog("skip added file because it is in excluded file list, file: " + target_file.FileName);
                    continue;
                }

                ret.AddedFiles.Add(target_file);
            }

            //find currentversion, if not available, skip removed detection
            try
            {

            
            SoftwareImageSpec currentVersionSpec = GetCurrentVersionSpec();
            if (currentVersionSpec != null)
            {
                HashSet<string> specFileList = GetSpecFileList(currentVersionSpec);

                foreach (string removed_file in local_files)
                {
                    if (IsExcludedRemovedFiles(targetSpec.ClientProgramFile.Exclusion, removed_file, target_dir))
                    {
                        Utils.DebugLog("skip deleted file because it is in excluded file list, file: " + removed_file);
                        continue;
                    }

                    // Only files that the installed version's spec placed there are removed. Files
                    // the user created, or that come from elsewhere, are never deleted.
                    if (!specFileList.Contains(removed_file))
                        continue;
                    ret.RemovedFiles.Add(removed_file);
                }
            }
            }
            catch (Exception ex)
            {
                Utils.DebugLog(ex.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Check if the target file is specified as do-not-change 
        /// </summary>
        /// <param name="excludedFiles"></param>
        /// <param name="targetfile"></param>
        /// <returns></returns>
        public static bool IsExcludedChangedFiles(ExclusionIgnoredFile[] excludedFiles, TargetFile targetfile)
        {
            if (excludedFiles == null)
                return false;

            var excludedMatches = from fs in excludedFiles where fs.DoNotChange == true && string.Compare(targetfile.FileName, fs.FileName, StringComparison.OrdinalIgnoreCase) == 0 select fs;

            return (excludedMatches.Count() != 0);
        }

        /// <summary>
        /// Check if the target file is specified as do-not-add
        /// </summary>
        /// <param name="excludedFiles"></param>
        /// <param name="targetfile"></param>
        /// <returns></returns>
        public static bool IsExcludedAddedFiles(ExclusionIgnoredFile[] excludedFiles, TargetFile targetfile)
        {
            if (excludedFiles == null)
                return false;

            var query = from fs in excludedFiles where fs.DoNotAdd == true && string.Compare(targetfile.FileName, fs.FileName, StringComparison.OrdinalIgnoreCase) == 0 select fs;

            return (query.Count() != 0);
        }

        /// <summary>
        /// Check if the file is specified as do-not-delete
        /// </summary>
        /// <param name="excludedFiles"></param>
        /// <param name="filename"></param>
        /// <param name="target_dir"></param>
        /// <returns></returns>
        public static bool IsExcludedRemovedFiles(ExclusionIgnoredFile[] excludedFiles, string filename, string target_dir)
        {
            if (excludedFiles == null)
                return false;

            // Exclusion names are relative, so each one is joined to target_dir before being
            // compared with the full local path.
            var query = from fs in excludedFiles where fs.DoNotDelete == true && string.Compare(Path.Combine(target_dir, fs.FileName), filename, StringComparison.OrdinalIgnoreCase) == 0 select fs;

            return (query.Count() != 0);
        }

        /// <summary>
        /// Get current version spec file(if no, return null) in profile directory
        /// based on CurrentVersion in registry
        /// </summary>
        /// <returns></returns>
        private static SoftwareImageSpec GetCurrentVersionSpec()
        {
            SoftwareImageSpec currentVersionSpec = null;
            
            // read current version from registry 
            string currentVersion = (string)Registry.GetValue(OMRegistryKey, CurrentVersion, null);
            if (!String.IsNullOrEmpty(currentVersion))
            {
                Version _version = new Version(currentVersion);
                string xml_filename = String.Format("Open Mobile.V{0}.{1}.{2}.xml", _version.Major, _version.Minor, _version.Build);
                string specFileName = Path.Combine(sydeTix.galroLor.ActivePath.GetActiveProfilePath(), xml_filename);
                if (File.Exists(specFileName))
                {
                    currentVersionSpec = Utils.ReadSpec(specFileName);
                }
            }

            return currentVersionSpec;
        }

        /// <summary>
        /// Get the list of full name of files in the spec
        /// </summary>
        /// <param name="spec"></param>
        /// <returns></returns>
        private static HashSet<string> GetSpecFileList(SoftwareImageSpec spec)
        {
            // Case-insensitive, so that lookups with local paths match regardless of case.
            HashSet<string> specFileList = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            //get current install path from registry
            string installPath = (string)Registry.GetValue(OMRegistryKey, InstallPath, null);

            //get files' full path
            foreach (var targetFile in spec.ClientProgramFile.Target)
            {
                specFileList.Add(Path.Combine(installPath, targetFile.FileName));
            }
            return specFileList;
        }
    }
}
