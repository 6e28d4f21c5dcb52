/*
 * Applies downloaded update jobs to the application's config folder and can undo them. For each
 * job, CreateJOBFile records the files to update in <jobID>.xml under the config path. ReadValue
 * reads that list back to drive CreateBackup, UpdateFiles and RollbackUpdatedFiles, and
 * DeleteBackupFiles removes the list together with the job's backup folder. Backups go to
 * Complete-<jobID> for the Profile service and to Incremental-<jobID> for the services
 * IsSupportedService accepts, both inside the config folder, and the delete and copy helpers leave
 * Complete-* folders alone. Other methods unzip job archives, prune the download cache, write
 * JobStatus.xml and clean up after a software update. Most methods log and swallow exceptions and
 * report only a bool.
 */
using System;
using sydeTix.galroLor;
using sydeTix.Logger;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;

namespace sydeTix.UpdateAgent.Plugin
{
    /// <summary>
    /// Holds no per-job state: every path is rebuilt from the job id and
    /// ActivePathHelper.GetConfigPath() on each call. UpdateFiles creates folders through Instance
    /// rather than this, so those calls go to the shared object.
    /// </summary>
    class UpdateActionUtil
    {
        /// <summary>
        /// Operational log; most methods send caught exceptions here and return normally instead of
        /// rethrowing.
        /// </summary>
        AppLog appLog = new AppLog("`UA: ", true);
        /// <summary>
        /// Troubleshooting log, always written with category "PROFILE UPDATE" and a message key; it
        /// records only config availability and update, backup and unzip errors.
        /// </summary>
        TSLogger tsLog = new TSLogger();
        /// <summary>
        /// Names of the job-file schema: CreateJOBFile writes &lt;Job&gt;&lt;Path&gt;&lt;File
        /// value="..."/&gt;&lt;/Path&gt;&lt;/Job&gt;, and ReadValue selects "Path/File"
        /// (PATH_NODE_SLASH + FILE_NODE) relative to the Job root and reads each value attribute.
        /// </summary>
        private const string VALUE_ATTRIBUTE = "value";
        private const string JOB = "Job";
        private const string PATH_NODE = "Path";
        private const string FILE_NODE = "File";
        private const string PATH_NODE_SLASH = "Path/";
        /// <summary>
        /// Job service names, always compared with case-sensitive CompareTo. Profile, Brownlist and
        /// the literal "DialPhonebook" are handled by their own branches; the other four are the
        /// ones IsSupportedService accepts.
        /// </summary>
        private const string profileJobService = "Profile";
        private const string directoryJobService = "Directory";
        private const string softwareJobService = "Software";
        private const string policyJobService = "Policy";
        private const string fhdbJobService = "FHISV2";
        private const string brownlistJobService = "Brownlist";
        /// <summary>
        /// Backup folder prefixes, joined with the job id under the config path: job 42 gives
        /// Complete-42 for Profile and Incremental-42 for the other accepted services.
        /// IsSkipFolderProcessing matches the Complete- prefix, which keeps DeleteFiles and
        /// CopyFiles away from profile backups.
        /// </summary>
        private const string profileFolder = "Complete-";
        private const string directoryFolder = "Incremental-";
        /// <summary>
        /// Status file written by CreateStatusXml and removed by ProcessSoftwareUpdateCompletion;
        /// CopyFiles leaves any file of this exact name out of the folder it is copying.
        /// </summary>
        private const string JobStatusXML = "JobStatus.xml";
        private const string ProfileFile = "Profile.xml";
        private const string UpdateAgentConfigFile = "UpdateAgentConfig.xml";
        /// <summary>
        /// Backing field for Instance, filled on the first access of the property.
        /// </summary>
        private static UpdateActionUtil _singleInstance;

        /// <summary>
        /// Outcome of CopyFile, which returns CopySuccess, CopyIOException or CopyException;
        /// CopyFiles retries a copy once, and only after CopyIOException.
        /// </summary>
        private enum FileStatus
        {
            CopySuccess,
            CopyException,
            CopyIOException,
            TestSuccess,
            TestFailed
        }

        /// <summary>
        /// Set only by LoadConfig from UpdateAgentConfig.xml; it stays null until a load succeeds,
        /// and it is left unchanged when the file is absent or unreadable.
        /// </summary>
        public UpdateAgentConfig _UAConfig;

        public static UpdateActionUtil Instance
        {
            get
            {
                if (_singleInstance == null)
                {
                    _singleInstance = new UpdateActionUtil();
                }
                return _singleInstance;
            }
        }

        /// <summary>
        /// Is the current job service supported by update agent
        /// </summary>
        /// <param name="jobServiceName">Job service name</param>
        /// <returns>true/false</returns>
        public static bool IsSupportedService(string jobServiceName)
        {
            // Null or empty names are rejected here, before CompareTo, which would throw on a null
            // receiver.
            if (string.IsNullOrEmpty(jobServiceName))
                return false;

            // Case-sensitive, culture-aware exact match against four names: "Software" passes,
            // while "software" and "Profile" do not. Callers test Profile separately before
            // calling this.
            return ((jobServiceName.CompareTo(UpdateActionUtil.directoryJobService) == 0) || (jobServiceName.CompareTo(UpdateActionUtil.softwareJobService) == 0) || (jobServiceName.CompareTo(UpdateActionUtil.policyJobService) == 0) || (jobServiceName.CompareTo(UpdateActionUtil.fhdbJobService) == 0));
        }

        public void LoadConfig()
        {
            try
            {
                // The optional config lives in the same config folder as the job files and
                // backups.
                string UAConfigFile = Path.Combine(ActivePathHelper.GetConfigPath(), UpdateAgentConfigFile);
                //If UpdateAgentConfig.xml is present then include them else rely on the default hard coded extensions.
                //This also help us to go back to old method or quickly include what ever needed.
                if (File.Exists(UAConfigFile))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(UpdateAgentConfig));
                    // Read through SecuredXML with the ReSecure option, the same way
                    // GetProfileVersion reads Profile.xml, and the reader is handed straight to
                    // XmlSerializer.
                    TextReader tr = SecuredXML.ReadXMLWithReader(UAConfigFile, SecuredXML.UnSecureOption.ReSecure);
                    _UAConfig = (UpdateAgentConfig)xs.Deserialize(tr);
                    tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATEAGENT_CONFIG_AVAILABLE");
                }
                else
                {
                    appLog.Info("UpdateAgentConfig.xml is missing");
                    tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATEAGENT_CONFIG_NOT_AVAILABLE");
                }
            }

            catch (Exception exp)
            {
                // Any read or deserialization error is logged only; _UAConfig keeps whatever it
                // held before.
                appLog.Error(exp);
            }
        }

        #region Creating and deleting Backup

        /// <summary>
        /// Create backup of files to be updated
        /// </summary>
        /// <param name="jobID"></param>
        /// <param name="jobServiceName"></param>
        /// <returns>True/False</returns>
        public bool CreateBackup(string jobID, string jobServiceName)
        {
            // Starts as true, so services that need no backup, and a job whose list is empty,
            // report success; only an unknown service name or a thrown exception yields false. A
            // null name throws at the first CompareTo and lands in the catch.
            bool result = true;

            try
            {
                // Profile jobs back up the whole config folder into config\Complete-<jobID>. The
                // target sits inside the source, and CopyFiles skips names starting with
                // Complete-, so the backup is never copied into itself.
                if (jobServiceName.CompareTo(UpdateActionUtil.profileJobService) == 0)
                {
                    DirectoryInfo sourceinfo = new DirectoryInfo(ActivePathHelper.GetConfigPath());
                    appLog.Info("Source : {0}", sourceinfo.FullName);
                    string folderPath = UpdateActionUtil.profileFolder + jobID;
                    DirectoryInfo destinationinfo = new DirectoryInfo(Path.Combine(ActivePathHelper.GetConfigPath(), folderPath));
                    appLog.Info("Destination : {0}", destinationinfo.FullName);
                    CreateFileBackup(sourceinfo, destinationinfo);
                }
                else if (IsSupportedService(jobServiceName))
                {
                    List<string> fileList = new List<string>();
                    // The list comes from <jobID>.xml, so CreateJOBFile must have run first; a
                    // missing or empty job file gives an empty list and no backup, still returning
                    // true.
                    fileList = ReadValue(UpdateActionUtil.PATH_NODE_SLASH + UpdateActionUtil.FILE_NODE, jobID);
                    if (fileList.Count > 0)
                    {
                        foreach (string file in fileList)
                        {
                            // Each entry is wrapped in DirectoryInfo even when it names a file,
                            // and CreateFileBackup tells folders and files apart. Files land flat
                            // by name, so "Sub\a.xml" for job 42 is backed up as
                            // Incremental-42\a.xml, the layout RollbackUpdatedFiles looks for.
                            DirectoryInfo sourceinfo = new DirectoryInfo(Path.Combine(ActivePathHelper.GetConfigPath(), file));
                            appLog.Info("Source : {0}", sourceinfo.FullName);
                            string folderPath = UpdateActionUtil.directoryFolder + jobID;
                            DirectoryInfo destinationinfo = new DirectoryInfo(Path.Combine(ActivePathHelper.GetConfigPath(), folderPath));
                            appLog.Info("Destination : {0}", destinationinfo.FullName);
                            CreateFileBackup(sourceinfo, destinationinfo);
                        }
                    }

                }
                else if (jobServiceName.CompareTo("DialPhonebook") == 0)
                {
                    // DialPhonebook and Brownlist files are written outside the config folder by
                    // UpdateFiles and get no backup here, so RollbackUpdatedFiles has nothing to
                    // restore for them.
                    appLog.Info("Job Service backup not required: {0}", jobServiceName);
                    result = true;
                }
                else if (jobServiceName.CompareTo(UpdateActionUtil.brownlistJobService) == 0)
                {
                    appLog.Info("Job Service backup not required: {0}", jobServiceName);
                    result = true;
                }
                else
                {
                    appLog.Info("Job Service not supported: {0}", jobServiceName);
                    result = false;
                }
            }

            catch (Exception exp)
            {
                // CreateFileBackup and ReadValue catch their own errors, so this catch sees
                // failures such as a null service name or an unusable path.
                result = false;
                appLog.Error("Failed to create backup.Exception : ", exp);
                tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", "Creating backup folder failed");
            }

            return result;
        }

        /// <summary>
        /// Copy files to backup folder
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private void CreateFileBackup(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                // The target folder is created before anything is copied, even when the source
                // later turns out to be missing.
                if (!Directory.Exists(target.FullName))
                {
                    Directory.CreateDirectory(target.FullName);
                    appLog.Info("Destination directory is created");
                }


                // DirectoryInfo.Exists is true only for a directory, so a listed file falls to the
                // File.Exists branch. A folder is copied with errorReturn false, so one bad file
                // doesn't stop the rest.
                if (source.Exists)
                {
                    CopyFiles(source.ToString(), target.FullName, false);
                }
                else if (File.Exists(source.FullName))
                {

                    try
                    {
                        string destinationFile = Path.Combine(target.FullName, source.Name);
                        // No overwrite: if the backup already holds a file of that name, for
                        // example from an earlier backup of the same job or from two listed files
                        // sharing a name, the copy throws and is logged below, and the existing
                        // backup copy is kept.
                        File.Copy(source.FullName, destinationFile);
                        appLog.Info("Copying {0}\\{1}", target.FullName, source.Name);
                    }
                    catch (Exception e)
                    {
                        appLog.Info("Exception in copying file: {0}", source.FullName);
                        appLog.Error(e);
                    }

                }
                else
                {
                    // A missing source is not an error; there is simply nothing to back up for
                    // that entry.
                    appLog.Info("{0} File/directory doesnot exist", source.FullName);
                }
            }

            catch (Exception exp)
            {
                // Errors are logged and not rethrown, so CreateBackup still returns true after a
                // failed copy.
                string errorMsg = String.Format("Failed to create file backup : Error Message: {0}, Exception Details: {1}", exp.Message, exp.ToString());
                appLog.Error(errorMsg);
                tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", errorMsg);
            }
        }

        /// <summary>
        /// Read the required node values from <job id>.xml
        /// </summary>
        /// <param name="nodeToBeRead">Node to be read</param>
        /// <param name="jobID"> Job id</param>
        /// <returns>File list</returns>
        public List<string> ReadValue(string nodeToBeRead, string jobID)
        {
            List<string> fileList = new List<string>();
            string value = string.Empty;
            string xmlFilePath = string.Empty;

            try
            {
                // The job file is always <config>\<jobID>.xml, whatever folder the update itself
                // targets.
                xmlFilePath = GetJOBFilePath(jobID);
                if (File.Exists(xmlFilePath))
                {
                    appLog.Info("XML file : {0}", xmlFilePath);
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, Load doesn't fetch external DTDs or entities referenced by
                    // the job file.
                    doc.XmlResolver = null;
                    doc.Load(xmlFilePath);
                    XmlElement root = doc.DocumentElement;
                    // nodeToBeRead is an XPath relative to the root element; "Path/File" matches
                    // every File under Path in CreateJOBFile's layout.
                    XmlNodeList pathNodes = root.SelectNodes(nodeToBeRead);

                    if (pathNodes.Count > 0)
                    {
                        // Each match is cast to XmlElement; a query that selects attributes or
                        // text would throw here and end in the catch, returning the values
                        // gathered so far.
                        foreach (XmlElement fileElement in pathNodes)
                        {
                            // A File element without a value attribute adds an empty string to the
                            // list.
                            value = fileElement.GetAttribute(VALUE_ATTRIBUTE);
                            fileList.Add(value);
                        }
                    }
                }
                else
                {
                    appLog.Info("{0} file doesn't exist", xmlFilePath);
                }
            }

            catch (Exception exp)
            {
                appLog.Error("Exception {0} in reading the value of {1} from {2}", exp, nodeToBeRead, xmlFilePath);
            }

            // Returns an empty list when the job file is missing and a partial list on error;
            // callers cannot tell either from a job with no files.
            return fileList;
        }

        /// <summary>
        /// Roll back files updated
        /// </summary>
        /// <param name="jobID"></param>
        /// <param name="jobServiceName"></param>
        public void RollbackUpdatedFiles(string jobID, string jobServiceName)
        {
            try
            {
                string jobFile = string.Concat(jobID, ".xml");
                string activeProfilePath = ActivePathHelper.GetConfigPath();
                DirectoryInfo profilePath = new DirectoryInfo(ActivePathHelper.GetConfigPath());

                // Profile rollback empties the config folder with DeleteFiles and copies
                // Complete-<jobID> back. DeleteFiles spares <jobID>.xml, MobilityDB.db and
                // Complete-* folders, so the backup source and the job file survive until
                // DeleteBackupFiles below. If the config folder is missing, nothing is restored.
                if (jobServiceName.CompareTo(UpdateActionUtil.profileJobService) == 0)
                {
                    DirectoryInfo backupDirInfo = new DirectoryInfo(GetProfileBackupFolderPath(jobID));
                    if (profilePath.Exists)
                    {
                        DeleteFiles(jobID, ActivePathHelper.GetConfigPath());
                        string profileBackupFolderPath = GetProfileBackupFolderPath(jobID);
                        CopyFiles(profileBackupFolderPath, activeProfilePath, false);
                    }
                }
                else if (IsSupportedService(jobServiceName))
                {
                    DirectoryInfo backupDirInfo = new DirectoryInfo(GetDirectoryBackupFolderPath(jobID));
                    // A backup path that is itself a file is copied back. A backup folder is
                    // restored file by file to the paths listed in <jobID>.xml.
                    if (File.Exists(backupDirInfo.FullName))
                    {
                        string destinationFile = Path.Combine(profilePath.FullName, backupDirInfo.Name);
                        File.Copy(backupDirInfo.FullName, destinationFile);
                        appLog.Info("Copying {0}\\{1}", profilePath.FullName, backupDirInfo.Name);
                    }
                    else if (backupDirInfo.Exists)
                    {
                        foreach (string file in ReadValue(UpdateActionUtil.PATH_NODE_SLASH + UpdateActionUtil.FILE_NODE, jobID))
                        {
                            // Backups were stored flat by file name, so each one is found by name
                            // alone and written back to its listed relative path: "Sub\a.xml" for
                            // job 42 goes from Incremental-42\a.xml to <config>\Sub\a.xml. An
                            // entry naming a folder has no matching file and is passed over.
                            string backupFile = Path.Combine(backupDirInfo.FullName, Path.GetFileName(file));
                            if (File.Exists(backupFile))
                            {
                                string destinationFile = Path.Combine(profilePath.FullName, file);
                                // Overwrite is required here because UpdateFiles has already put
                                // new versions at these paths.
                                File.Copy(backupFile, destinationFile, true);
                                appLog.Info("Copying {0}", backupFile);
                            }
                        }
                    }
                }
                // Runs for every service name, including those with no backup, removing
                // <jobID>.xml and any backup folder. When a step above throws, this is skipped,
                // and the backup and job file remain.
                DeleteBackupFiles(jobID, jobServiceName);
            }
            catch (Exception exp)
            {
                appLog.Error("Failed to rollback the files.Exception : ", exp);
            }
        }

        /// <summary>
        /// Delete backup files
        /// </summary>
        /// <param name="jobID"></param>
        /// <param name="jobServiceName"></param>
        public void DeleteBackupFiles(string jobID, string jobServiceName)
        {
            try
            {
                string folderPath = string.Empty;
                string xmlFilePath = string.Empty;

                //Delete xml file
                xmlFilePath = GetJOBFilePath(jobID);
                // File.Delete ignores a missing file, so a job file that is already gone doesn't
                // stop the folder cleanup.
                File.Delete(xmlFilePath);

                //Delete backup folder
                if (jobServiceName.CompareTo(UpdateActionUtil.profileJobService) == 0)
                {
                    folderPath = GetProfileBackupFolderPath(jobID);
                }
                else if (IsSupportedService(jobServiceName))
                {
                    folderPath = GetDirectoryBackupFolderPath(jobID);
                }


                // Services other than Profile and the four IsSupportedService accepts have no
                // backup folder, so only the job file is removed for them.
                if (!string.IsNullOrEmpty(folderPath))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
                    // Recursive delete; if the backup folder was never created this throws, which
                    // is logged and ends the method.
                    dirInfo.Delete(true);
                }
            }
            catch (Exception exp)
            {
                appLog.Error("Failed to delete the backup files.Exception : {0} ", exp);
            }
        }
        #endregion

        #region Files update/copy handling

        /// <summary>
        /// Moves a prepared folder's contents into destPath: destPath is first cleared by
        /// DeleteFiles, then srcPath is copied with errorReturn true and deleted on success. If a
        /// top-level file copy fails, it returns false at once; destPath has already been cleared
        /// by then and srcPath is left in place.
        /// </summary>
        public bool ProcessFiles(string jobId, String srcPath, string destPath)
        {

            try
            {
                DeleteFiles(jobId, destPath);
                DirectoryInfo dirInfo = new DirectoryInfo(srcPath);

                if (CopyFiles(srcPath, destPath, true) == false)
                    return false;

                Directory.Delete(dirInfo.FullName, true);
            }
            catch (Exception exp)
            {
                appLog.Error("Failed to delete the backup files.Exception : " + exp);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Update files
        /// </summary>
        /// <param name="jobID"></param>
        /// <param name="jobDownloadCachePath"></param>
        /// <param name="jobServiceName"></param>
        /// <returns>True, False</returns>
        public bool UpdateFiles(string jobID, string jobDownloadCachePath, string jobServiceName, string activeProfilePath)
        {
            // Stays true when the job lists no files, since nothing is touched in that case.
            bool isUpdateSuccess = true;

            try
            {
                string FHDBFileName = "MobilityDB.db";
                // Bare file name of the job file, compared against names in activeProfilePath so
                // that a job file there is not deleted.
                string xmlFilePath = jobID + ".xml";

                // Resolved for every job, though only the DialPhonebook branch uses it.
                string validDialDirectory = ActivePathHelper.GetActiveDialPath();

                List<string> fileList = new List<string>();
                // The list is read from <jobID>.xml in the config folder; its entries are paths
                // relative to jobDownloadCachePath.
                fileList = ReadValue(UpdateActionUtil.PATH_NODE_SLASH + UpdateActionUtil.FILE_NODE, jobID);

                if (fileList.Count > 0)
                {
                    if (jobServiceName.CompareTo(UpdateActionUtil.profileJobService) == 0)
                    {
                        // Profile jobs replace the folder wholesale: before the copy below,
                        // DeleteFiles clears everything except the job file, MobilityDB.db and the
                        // skipped folders.
                        DeleteFiles(jobID, activeProfilePath);
                    }
                    else if (IsSupportedService(jobServiceName))
                    {
                        // Other accepted services delete only top-level files whose name matches a
                        // listed entry's file name, ignoring case. With entry "Sub\A.xml", a
                        // top-level a.xml is deleted, while Sub\A.xml is left for the copy below
                        // to overwrite.
                        DirectoryInfo updateDirInfo = new DirectoryInfo(activeProfilePath);
                        foreach (FileInfo fileInfo in updateDirInfo.GetFiles())
                        {
                            if ((fileInfo.Name.CompareTo(xmlFilePath) != 0) && (fileInfo.Name.CompareTo(FHDBFileName) != 0) && (IsFileAvailableInDownloadedList(fileList, fileInfo.Name)))
                            {
                                try
                                {
                                    fileInfo.Delete();
                                    appLog.Info("Delete successful {0}", fileInfo.FullName);
                                }
                                catch (Exception exp)
                                {
                                    // A failed delete is logged and the loop continues; the copy
                                    // below overwrites the file anyway.
                                    appLog.Error("Failed to delete file: {0}, Error Message: {1}", fileInfo.FullName, exp.Message);
                                }
                            }
                        }
                    }

                    else if (jobServiceName.CompareTo("DialPhonebook") == 0)
                    {
                        // DialPhonebook files are copied flat, by file name, into a Dial-New
                        // folder under the active dial path; creating the folder does nothing
                        // after the first pass.
                        foreach (string file in fileList)
                        {
                            string FileName = Path.GetFileName(file);
                            string dialnewfolder = Path.Combine(validDialDirectory, "Dial-New");
                            string outputPath = Path.Combine(dialnewfolder, FileName);
                            Instance.CreateDirectory(dialnewfolder);
                            string copyfrom = Path.Combine(jobDownloadCachePath, file);
                            File.Copy(copyfrom, outputPath, true);
                            appLog.Info("Copying {0}", file);
                        }
                    }

                    else if (jobServiceName.CompareTo(UpdateActionUtil.brownlistJobService) == 0)
                    {
                        // Brownlist files go flat into the global profile config path taken from
                        // ActivePath, not into activeProfilePath.
                        string BrownListPath = ActivePath.GetGlobalProfileConfigPath();
                        Instance.CreateDirectory(BrownListPath);
                        foreach (string file in fileList)
                        {
                            string FileName = Path.GetFileName(file);
                            string outputPath = Path.Combine(BrownListPath, FileName);
                            string copyfrom = Path.Combine(jobDownloadCachePath, file);
                            appLog.Info("Copying {0}", file);
                            File.Copy(copyfrom, outputPath, true);
                        }
                    }

                    appLog.Info("Copying files to {0} : START", activeProfilePath);
                    // Every service except DialPhonebook and Brownlist gets this generic copy,
                    // including names matched by no branch above, which skip the delete step.
                    if (jobServiceName.CompareTo("DialPhonebook") != 0 && jobServiceName.CompareTo(UpdateActionUtil.brownlistJobService) != 0)
                    {
                        foreach (string file in fileList)
                        {
                            //Copy files from download cache folder.
                            string copyfrom = Path.Combine(jobDownloadCachePath, file);
                            // Relative paths are kept: "Sub\a.xml" goes to
                            // activeProfilePath\Sub\a.xml, and Sub is created first.
                            string outputPath = Path.Combine(activeProfilePath, file);
                            Instance.CreateDirectory(Path.GetDirectoryName(outputPath));

                            // Overwrites existing files. A missing cache file or any other copy
                            // error throws to the outer catch, which leaves the files copied so
                            // far in place and returns false.
                            File.Copy(copyfrom, outputPath, true);
                            appLog.Info("Copying from {0}", copyfrom); //Avoid logging the outputPath which may contain customer profile path
                        }
                    }
                    appLog.Info("Copying files  {0} :  END", activeProfilePath);

                }
            }

            catch (Exception exp)
            {
                isUpdateSuccess = false;
                string errorMsg = string.Format("Failed to update files. Error Message: {0}, Exception Details:{1} ", exp.Message, exp.ToString());
                appLog.Error(errorMsg);
                tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", errorMsg);
            }

            return isUpdateSuccess;
        }

        /// <summary>
        /// Method to get a file from file list
        /// </summary>
        /// <param name="fileList">List of files that needs to be downloaded</param>
        /// <param name="fileName">Name of the interested file</param>
        /// <returns></returns>
        private bool IsFileAvailableInDownloadedList(List<string> fileList, string fileName)
        {
            // Compares file names only, ignoring directory parts and case: "Sub\A.XML" matches
            // "a.xml". An empty list never matches.
            if (fileList.Count > 0)
            {
                foreach (var file in fileList)
                {
                    string downloadedFileName = Path.GetFileName(file);
                    if (string.Compare(downloadedFileName, fileName, true) == 0)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Delete Job.xml file
        /// </summary>
        /// <param name="jobID">Job id</param>
        /// <returns>true/false</returns>
        public bool DeleteJobFile(string jobID)
        {
            // The job file is removed whether or not any backup exists; failures are logged and
            // the method returns true either way.
            string jobxml = string.Empty;
            try
            {
                jobxml = GetJOBFilePath(jobID);
                File.Delete(jobxml);
            }
            catch (Exception exp)
            {
                appLog.Error("Exception in deleting :{0}", jobxml);
                appLog.Error(exp);
            }
            return true;
        }

        /// <summary>
        /// Create Job.xml file for the job
        /// </summary>
        /// <param name="fileList">List of file</param>
        /// <param name="jobID">Job id</param>
        /// <returns>true/false</returns>
        public bool CreateJOBFile(List<string> fileList, string jobID)
        {
            bool result = true;

            // An empty list writes nothing and still returns true.
            if (fileList.Count > 0)
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;

                try
                {
                    string xmlFilePath = GetJOBFilePath(jobID);
                    appLog.Info("XML file : {0}", xmlFilePath);

                    //Create JOB.xml file
                    if (!File.Exists(xmlFilePath))
                    {
                        // A new job file starts with an empty Path element; Close also ends the
                        // still-open Job element and the file.
                        XmlTextWriter doc = new XmlTextWriter(xmlFilePath, Encoding.UTF8);
                        doc.Formatting = Formatting.Indented;
                        doc.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                        doc.WriteStartElement(JOB);
                        doc.WriteStartElement(PATH_NODE);
                        doc.WriteEndElement();
                        doc.Close();
                    }
                    else
                    {
                        // An existing job file is reused, and new File entries are appended to its
                        // Path element; nothing removes duplicates, so a second call with the same
                        // list lists each file twice.
                        appLog.Info("{0} File already exists", jobID);
                    }

                    //Create Path element and considered the list of files to be updated
                    xmldoc.Load(xmlFilePath);
                    XmlNode root = xmldoc.DocumentElement;
                    // If an existing file has no Path element, this is null and AppendChild
                    // throws, which returns false.
                    XmlNode pathElement = root.SelectSingleNode(PATH_NODE);

                    appLog.Info("*** List of files to be Updated : START ***");
                    foreach (string file in fileList)
                    {
                        XmlElement childElement = xmldoc.CreateElement(FILE_NODE);
                        childElement.SetAttribute(VALUE_ATTRIBUTE, file);
                        pathElement.AppendChild(childElement);
                        appLog.Info("Files : {0}", file);
                    }

                    // pathElement is already a child of the root, so this only moves it to the end
                    // of the root.
                    root.AppendChild(pathElement);
                    appLog.Info("*** List of files to be Updated : END ***");
                    // Saved to the same path it was loaded from, replacing the earlier content.
                    xmldoc.Save(xmlFilePath);
                }
                catch (Exception exp)
                {
                    result = false;
                    appLog.Error("Exception in creating the <job_id>.xml file : {0}", exp);
                }
            }

            return result;
        }

        #endregion

        #region Get file paths

        /// <summary>
        /// Get Job file path
        /// </summary>
        /// <param name="jobID">Job id</param>
        /// <returns>File path</returns>
        private string GetJOBFilePath(string jobID)
        {
            // Job 42 resolves to <config>\42.xml, the name DeleteFiles spares when clearing the
            // config folder.
            string jobXml_Path = Path.Combine(ActivePathHelper.GetConfigPath(), jobID);
            jobXml_Path += ".xml";
            return jobXml_Path;
        }

        /// <summary>
        /// Get directory job service Backup folder path
        /// </summary>
        /// <param name="jobID">Job id</param>
        /// <returns>Folder path</returns>
        private string GetDirectoryBackupFolderPath(string jobID)
        {
            // Full path of <config>\Incremental-<jobID>, logged on each call; the folder need not
            // exist.
            string directoryBackupFolder = UpdateActionUtil.directoryFolder + jobID;
            DirectoryInfo managedIdentityBackupFolder = new DirectoryInfo(Path.Combine(ActivePathHelper.GetConfigPath(), directoryBackupFolder));
            appLog.Info("Directory Backup Folder : {0}", managedIdentityBackupFolder.FullName);
            return managedIdentityBackupFolder.FullName;
        }

        /// <summary>
        /// Get profile backup folder path
        /// </summary>
        /// <returns></returns>
        private string GetProfileBackupFolderPath(string jobID)
        {
            // Full path of <config>\Complete-<jobID>, the profile backup that RollbackUpdatedFiles
            // restores from.
            string profileBackupFolder = UpdateActionUtil.profileFolder + jobID;
            DirectoryInfo profileFolder = new DirectoryInfo(Path.Combine(ActivePathHelper.GetConfigPath(), profileBackupFolder));
            appLog.Info("Profile Backup Folder : {0}", profileFolder.FullName);
            return profileFolder.FullName;
        }

        #endregion

        #region Unzip

        /// <summary>
        /// Unzip
        /// </summary>
        /// <param name="zipPath"></param>
        /// <returns>True/False</returns>
        public bool UnzipFiles(string zipPath, out List<string> unzippedFiles)
        {
            // Reports false on any exception; unzippedFiles then holds only the entries written
            // before the failure, and those files stay on disk.
            bool bStatus = true;
            unzippedFiles = new List<string>();
            try
            {
                // Entries are extracted beside the archive, into the zip file's own folder.
                string zipfolder = Path.GetDirectoryName(zipPath);
                using (ZipInputStream Stream = new ZipInputStream(System.IO.File.OpenRead(zipPath)))
                {
                    ZipEntry entry;
                    // ZipInputStream is read forward only: each GetNextEntry moves to the next
                    // entry, and Read below returns that entry's data until it ends.
                    while ((entry = Stream.GetNextEntry()) != null)
                    {
                        string unzippingpath = zipfolder;
                        // Directory entries are skipped; folders are created when a file entry
                        // needs them.
                        if (!entry.IsDirectory)
                        {
                            string fname = Path.GetDirectoryName(entry.Name);
                            // The entry's folder part is kept unless it starts with a backslash.
                            // Example: "cfg\a.xml" goes to <zipfolder>\cfg\a.xml, while
                            // "\cfg\a.xml" goes to <zipfolder>\a.xml.
                            if (!string.IsNullOrEmpty(fname) && !fname.StartsWith("\\"))
                            {
                                unzippingpath = Path.Combine(zipfolder, fname);
                            }

                            string onlyFileName = Path.GetFileName(entry.Name);
                            string fullDestinationPath = Path.Combine(unzippingpath, onlyFileName);
                            // Entries whose resolved path leaves the zip's folder, such as names
                            // climbing out with "..", are skipped and not listed.
                            if (!IsPathInsideFolder(zipfolder, fullDestinationPath))
                            {
                                appLog.Info("Skipping zip entry outside of extraction folder: {0}", entry.Name);
                                continue;
                            }

                            if (unzippingpath != zipfolder)
                            {
                                // Creates the entry's subfolder, including any missing parents.
                                DirectoryInfo fd = new DirectoryInfo(unzippingpath);
                                if (!fd.Exists)
                                    fd.Create();
                            }

                            if (fullDestinationPath != string.Empty)
                            {
                                //Create file
                                using (FileStream FileDestStream = File.Create(fullDestinationPath))
                                {
                                    // Copies the entry in 8 KB chunks until Read returns 0 at the
                                    // end of the entry.
                                    byte[] data = new byte[8192];

                                    int dataInFile;

                                    while ((dataInFile = Stream.Read(data, 0, data.Length)) > 0)
                                    {
                                        FileDestStream.Write(data, 0, dataInFile);
                                    }
                                    // Records the name as stored in the archive, not the
                                    // destination path.
                                    unzippedFiles.Add(entry.Name);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                string errorMsg = string.Format("Exception while unzipping file {0}: {1}, {2}, {3}",
                      zipPath, exp.GetType().ToString(), exp.Message, exp.StackTrace);
                appLog.Info(errorMsg);
                tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", errorMsg);
                bStatus = false;
            }
            return bStatus;
        }

        /// <summary>
        /// Checks whether the given path resolves to a location inside the base folder.
        /// </summary>
        private static bool IsPathInsideFolder(string baseFolder, string path)
        {
            // Both paths are made absolute, and the base gets a trailing separator, so
            // C:\data\bc\x.txt is not taken as inside C:\data\b. An empty base means the current
            // directory, and the path is then resolved against it.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? Path.Combine(".", path) : path);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Delete and Copy

        /// <summary>
        /// Delete function when update failure
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public bool DeleteFiles(string jobID, string folderPath)
        {
            // Files spared when clearing a folder: the database and the job file named
            // <jobID>.xml, both matched by exact, case-sensitive name.
            string FHDBFileName = "MobilityDB.db";
            string xmlFilePath = jobID + ".xml";

            appLog.Info("Deleteing files from folder : {0}", folderPath);
            DirectoryInfo profileFolder = new DirectoryInfo(folderPath);

            // Only top-level files are checked against the two names. GetFiles throws if
            // folderPath doesn't exist, and that exception reaches the caller.
            foreach (FileInfo fileInfo in profileFolder.GetFiles())
            {
                if((fileInfo.Name.CompareTo(xmlFilePath) != 0 ) && (fileInfo.Name.CompareTo(FHDBFileName) != 0))
                {
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (Exception exp)
                    {
                        appLog.Error("Failed to delete file: {0}, Error Message: {1}", fileInfo.FullName, exp.Message);
                    }
                }
            }

            // Subfolders are deleted recursively unless IsSkipFolderProcessing protects them; each
            // failure is logged, the rest continue, and the method returns true regardless.
            foreach (DirectoryInfo info in profileFolder.GetDirectories())
            {
                if (!IsSkipFolderProcessing(info.Name))
                {
                    try
                    {
                        info.Delete(true);
                    }
                    catch (Exception exp)
                    {
                        appLog.Error("Failed to delete folder: {0}, Error Message: {1}", info.Name, exp.Message);
                    }
                }
            }
            appLog.Info("Deletion Completed");
            return true;
        }

        /// <summary>
        /// Case-sensitive test used by both DeleteFiles and CopyFiles, so a protected folder is
        /// neither deleted nor copied; "updater" or "complete-42" would not be protected.
        /// </summary>
        private bool IsSkipFolderProcessing(string folderName)
        {
            //Updater is part of profile folder and should not be deleted from UI version download
            //similarly backup_su and Complete-* are special folders
            if (String.Compare(folderName, "Updater") == 0 ||
                folderName.StartsWith(UpdateActionUtil.profileFolder) ||
                String.Compare(folderName, "backup_su") == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Copy function
        /// </summary>
        /// <param name="srcFolder"></param>
        /// <param name="destFolder"></param>
        /// <returns></returns>
        private bool CopyFiles(string srcFolder, string destFolder, bool errorReturn)
        {
            // Copies a folder into destFolder. Top-level files go flat, with overwrite; with
            // errorReturn true, the first failed copy returns false, and otherwise failures are
            // only logged. Errors in subfolders never change the result.
            DirectoryInfo info = new DirectoryInfo(srcFolder);
            foreach (FileInfo fileInfo in info.GetFiles())
            {
                string destinationPath = string.Empty;
                try
                {
                    string fileName = Path.GetFileName(fileInfo.Name);
                    // A file named exactly JobStatus.xml is left out of the copy.
                    if (string.Compare(fileName, UpdateActionUtil.JobStatusXML) == 0)
                        continue;

                    destinationPath = Path.Combine(destFolder, fileName);
                    File.Copy(fileInfo.FullName, destinationPath, true);
                }
                catch (Exception exp)
                {
                    appLog.Error("Exception: Failed to copy file: " + exp.ToString());
                    if (errorReturn)
                        return false;
                }
            }

            //copy subdirectories
            foreach (DirectoryInfo subDirInfo in info.GetDirectories())
            {
                // Skipped folders, such as Complete-* backups inside the config folder, are
                // neither copied nor searched.
                if (!IsSkipFolderProcessing(subDirInfo.Name))
                {
                    string destSubFolder = Path.Combine(destFolder, subDirInfo.Name);
                    foreach (FileInfo fi in subDirInfo.GetFiles())
                    {
                        string destinationPath = string.Empty;
                        try
                        {
                            destinationPath = Path.Combine(destSubFolder, fi.Name);
                            // The destination subfolder is created on its first file; a source
                            // subfolder holding nothing at all is not created.
                            if (!Directory.Exists(Path.GetDirectoryName(destinationPath)))
                            {
                                Directory.CreateDirectory(destSubFolder);
                            }

                            //Copy files
                            FileStatus status = CopyFile(fi, destinationPath);

                            //If successful
                            if (status == FileStatus.CopySuccess)
                            {
                                appLog.Info("Copying {0} ", destinationPath);
                                continue;
                            }
                            else if (status == FileStatus.CopyIOException && !string.IsNullOrEmpty(destinationPath))
                            {
                                // An IOException, such as a file held open, shows a warning naming
                                // the destination and then retries once; a failed retry is logged
                                // only by CopyFile, and the loop moves on.
                                WarningDialog warnDlg = new WarningDialog();
                                warnDlg.Show(destinationPath);

                                //Retry copy after showing warning message to user
                                status = CopyFile(fi, destinationPath);

                                if (status == FileStatus.CopySuccess)
                                {
                                    appLog.Info("Copying {0} ", destinationPath);
                                }
                                continue;
                            }
                        }
                        catch (Exception exp)
                        {
                            appLog.Error(exp);
                        }
                    }

                    // Second-level folders are created and copied by recursion with errorReturn
                    // false, which applies the skip list and the JobStatus.xml rule to their own
                    // contents.
                    foreach (DirectoryInfo nestedDirInfo in subDirInfo.GetDirectories())
                    {
                        try
                        {
                            string destNestedFolder = Path.Combine(destSubFolder, nestedDirInfo.Name);
                            Directory.CreateDirectory(destNestedFolder);
                            CopyFiles(nestedDirInfo.FullName, destNestedFolder, false);
                        }
                        catch (Exception exp)
                        {
                            appLog.Error(exp);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Copy single file
        /// </summary>
        /// <param name="fi"></param>
        /// <param name="destPath"></param>
        /// <returns></returns>
        private FileStatus CopyFile(FileInfo fi, string destPath)
        {
            // Copies one file with overwrite and sorts failures: IOException and its subclasses,
            // such as a locked file or a missing folder, give CopyIOException; anything else, such
            // as an access denial, gives CopyException.
            try
            {
                //Overwrite file
                fi.CopyTo(destPath, true);
            }
            catch (System.Exception exp)
            {
                appLog.Info("Exception in copying file Source: {0}, Dest: {1},  Exception details: {2}", fi.FullName, destPath, exp.ToString());
                if (exp is IOException)
                {
                    return FileStatus.CopyIOException;
                }
                else
                {
                    return FileStatus.CopyException;
                }
            }
            return FileStatus.CopySuccess;
        }

        #endregion

        #region Clean up

        /// <summary>
        /// Deletes download-cache subfolders that have no top-level files or were last written more
        /// than a day ago: a folder written 30 hours ago goes, while one written 2 hours ago and
        /// holding files stays. Errors for a single folder are logged and skipped; only a failure
        /// outside the loop returns false.
        /// </summary>
        public bool CleanDownloadCache()
        {
            bool status = true;
            appLog.Info("Cleanup DownloadCache.");

            try
            {
                string downloadCachePath = ActivePathHelper.GetDownloadCachePath();
                if (Directory.Exists(downloadCachePath))
                {
                    foreach (string dir in Directory.GetDirectories(downloadCachePath))
                    {
                        DirectoryInfo dirInfo = null;
                        try
                        {
                            // GetDirectories returns full paths, so Path.Combine yields the
                            // folder's own path unchanged.
                            dirInfo = new DirectoryInfo(Path.Combine(downloadCachePath, dir));
                            // Uses the folder's own LastWriteTime in local time, compared against
                            // now minus one day.
                            if (dirInfo.GetFiles().Length == 0 || dirInfo.LastWriteTime.AddDays(1) < DateTime.Now)
                                Directory.Delete(dirInfo.FullName, true);
                        }
                        catch (Exception Exp)
                        {
                            appLog.Info("Exception in deleting path : {0}", dirInfo.FullName);
                            appLog.Info(Exp);
                        }
                    }
                }
            }
            catch
            {
                appLog.Info("Failed to cleanup download cache");
                status = false;
            }
            return status;
        }

        #endregion


        /// <summary>
        /// Creates the status XML file under the config folder.
        /// </summary>
        public void CreateStatusXml(string jobId, string storePath)
        {
            try
            {
                // Writes JobStatus.xml in storePath with a single entry holding the job id;
                // GetJobId reads back the first entry. Failures are only logged.
                ClientTransactions.JobStatus jobStatus = new ClientTransactions.JobStatus();
                jobStatus.JobID = jobId;

                ClientTransactions.UpdateStatus updateStatus = new ClientTransactions.UpdateStatus();
                updateStatus.JobStatusList.Add(jobStatus);

                string jobStatusPath = Path.Combine(storePath, UpdateActionUtil.JobStatusXML);
                updateStatus.Store(jobStatusPath);
            }
            catch (Exception exp)
            {
                appLog.Error(exp);
            }
        }

        #region SU

        /// <summary>
        /// Performs the post-SU cleanup operations:
        /// 1. Removal of the update status xml.
        /// 2. Removal of the backup folder.
        /// </summary>
        public void ProcessSoftwareUpdateCompletion()
        {
            try
            {
                try
                {
                    //Waiting for 1 sec before the cleanup.
                    Thread.Sleep(1000);

                    // Profile.xml is read from the config folder through GetProfileVersion, which
                    // uses SecuredXML with ReSecure; the returned string is not assigned.
                    string configPath = ActivePathHelper.GetConfigPath();
                    string profilePath = Path.Combine(configPath, UpdateActionUtil.ProfileFile);

                    GetProfileVersion(profilePath);

                    //Now remove the update status xml
                    string jobStatusPath = Path.Combine(configPath, UpdateActionUtil.JobStatusXML);
                    // Removes the status file that CreateStatusXml wrote, if there is one.
                    if (File.Exists(jobStatusPath))
                        File.Delete(jobStatusPath);
                }
                catch (Exception exp)
                {
                    appLog.Error(exp);
                }
            }
            finally
            {
                //Cleanup of the backup folder should happen at the last and must not depend on other operations.
                //If we don't remove the backup, the UI will restart in a revert scenario.
                DeleteFolder();
            }
        }

        /// <summary>
        /// Remove the backup folder as required
        /// </summary>
        private void DeleteFolder()
        {
            try
            {
                string strSpecialMobilityPath = ActivePathHelper.GetConfigPath();
                // backup_su under the config folder. DeleteDirectory catches its own errors and
                // returns false, so this catch is left with failures from resolving the config
                // path.
                string bckFolder = strSpecialMobilityPath + "\\backup_su";
                DeleteDirectory(bckFolder, true);
            }
            catch (Exception e)
            {
                appLog.Error("Failed to delete backup_su folder from profile directory: Message: {0}, StackTrace: {1}  ", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Retrieves the profile version from loaded Profile.xml.
        /// </summary>
        /// <param name="profilePath">The profile location.</param>
        /// <returns>Version tag with release buid appended. If not found, an empty string is returned.</returns>
        private string GetProfileVersion(string profilePath)
        {
            // Builds "<id>.V<version>" from the root's id attribute and the first Version element:
            // id P1 with <Version>3</Version> gives "P1.V3". Any missing piece or any error gives
            // an empty string.
            string profileVersion = string.Empty;

            try
            {
                XmlDocument xmlProfileDoc = new XmlDocument();
                //Call UnSecured to view the content(In case the xml is not encrypted, we'll encrypt it)
                xmlProfileDoc = SecuredXML.ReadXML(profilePath, SecuredXML.UnSecureOption.ReSecure);
                XmlElement profileXmlRoot = xmlProfileDoc.DocumentElement;
                if (profileXmlRoot != null)
                {
                    if (!profileXmlRoot.HasAttribute("id"))
                        return string.Empty;

                    string id = profileXmlRoot.GetAttribute("id");
                    if (!string.IsNullOrEmpty(id))
                    {
                        // //Version searches the whole document, not only the direct children of
                        // the root.
                        XmlNode versionNode = profileXmlRoot.SelectSingleNode("//Version");
                        if (versionNode != null)
                            profileVersion = id + ".V" + versionNode.InnerText;
                    }
                }
            }
            catch (Exception exp)
            {
                appLog.Error("Exception in loading xml file. Message:{0}, StackTrace: {1}", exp.Message, exp.StackTrace);
                profileVersion = string.Empty;
            }

            return profileVersion;
        }
        #endregion

        /// <summary>
        /// Loads a status file and returns its first entry's JobID; a missing, empty or unreadable
        /// file gives an empty string.
        /// </summary>
        private string GetJobId(string path)
        {
            string id = string.Empty;
            try
            {
                ClientTransactions.UpdateStatus us = ClientTransactions.UpdateStatus.Load(path);

                if (us != null && us.JobStatusList.Count > 0)
                {
                    id = us.JobStatusList[0].JobID;
                }
            }
            catch (Exception exp)
            {
                appLog.Error(exp);
            }

            return id;
        }

        public void UploadString(string url, string buffer)
        {
            // Passes straight to the HttpTransferImpl singleton; exceptions are not caught here.
            HttpTransferImpl.Instance.UploadString(url, buffer);
        }


        /// <summary>
        /// Deletes the specified file. No exception is thrown if the file doesn't exist.
        /// </summary>
        /// <param name="file">File to delete.</param>
        public void DeleteFile(string file)
        {
            // Only the missing-file case is absorbed; other errors, such as a locked file,
            // propagate.
            if (File.Exists(file))
                File.Delete(file);
        }

        /// <summary>
        /// Deletes the specified directory. No exception is thrown if the directory doesn't exist.
        /// </summary>
        /// <param name="dir">Dir to delete.</param>
        /// <param name="recursive">Flag to delete dir recursively.</param>
        /// <returns>If failure/Exception false, otherwise true.</returns>
        public bool DeleteDirectory(string dir, bool recursive)
        {
            // False means either that the directory was absent or that deletion failed; the
            // exception is logged, not rethrown.
            bool isSuccess = false;
            try
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, recursive);
                    isSuccess = true;
                }
            }
            catch (Exception e)
            {
                appLog.Error(e);
            }

            return isSuccess;
        }

        /// <summary>
        /// Create directory
        /// </summary>
        /// <param name="dir">Dir to create.</param>
        public bool CreateDirectory(string dir)
        {
            // Creates any missing parent folders too; an existing folder is left alone, and errors
            // are logged, not rethrown.
            bool isSuccess = false;
            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch (Exception e)
            {
                appLog.Error(e);
            }

            return isSuccess;
        }
    }
}
