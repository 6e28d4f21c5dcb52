using System;
using System.Collections.Generic;
using System.IO;
using sydeTix.SoftwareManager.Config;

namespace sydeTix.SoftwareManager
{
    /// <summary>
    /// Keeps what a patch overwrites or deletes, and the files it adds, so a failed patch can be
    /// reverted. The copies go in the software update folder (NGC\SoftwareUpdate\Backup).
    /// </summary>
    internal class SoftwareBackup
    {
        private static readonly string BackupDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                                      "NGC\\SoftwareUpdate\\Backup");
        private readonly string ClientDirectory;
        // relative names of the files copied into the backup, and of the files the patch adds
        private readonly List<string> SavedFiles = new List<string>();
        private readonly List<string> NewFiles = new List<string>();

        public SoftwareBackup(string clientDirectory)
        {
            ClientDirectory = clientDirectory;
            Utils.DeleteDirectory(BackupDirectory, false);
        }

        public void BackupChangedFiles(List<TargetFile> files)
        {
            foreach (TargetFile file in files)
                Save(file.FileName);
        }

        public void BackupNewFiles(List<TargetFile> files)
        {
            foreach (TargetFile file in files)
                NewFiles.Add(file.FileName);
        }

        /// <summary>
        /// Removed files are full paths under the client folder.
        /// </summary>
        public void BackupRemoveFiles(List<string> files)
        {
            foreach (string file in files)
                Save(file.Substring(ClientDirectory.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        private void Save(string relativeName)
        {
            string source = Path.Combine(ClientDirectory, relativeName);
            if (!File.Exists(source))
                return;
            string copy = Path.Combine(BackupDirectory, relativeName);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(source, copy, true);
            SavedFiles.Add(relativeName);
        }

        /// <summary>
        /// Deletes the added files and puts the saved ones back.
        /// </summary>
        public void RevertBackup()
        {
            Utils.DebugLog("Reverting software update from backup: " + BackupDirectory);
            foreach (string file in NewFiles)
            {
                string added = Path.Combine(ClientDirectory, file);
                if (File.Exists(added))
                    File.Delete(added);
            }
            foreach (string file in SavedFiles)
            {
                string target = Path.Combine(ClientDirectory, file);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(Path.Combine(BackupDirectory, file), target, true);
            }
        }

        public void DeleteBackupFolder()
        {
            Utils.DeleteDirectory(BackupDirectory, true);
        }
    }
}
