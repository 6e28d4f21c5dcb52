/*
 * Drives the phonebook update in two download rounds. GetUpdates builds a one-file job for
 * global.ver and sends it to the updater. When that file arrives, ProcessFileDownload compares it
 * with the global.ver.bak copy kept in the active dial folder, backs up that folder and sends a
 * second job for the changed files. When the second download arrives, compressed files are
 * unpacked in Dial-New and copied over the active files, and the backup is then deleted or
 * restored. The difference list from the first round is kept in a field that the second round
 * reads, so the rounds must come in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.EventDispatchAndSink;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;

namespace sydeTix.PBUpdateAgent.Plugin
{
	public class PBUpdateAgentWorkflow
	{
		#region Private and Static Variables		
		/// <summary>
		/// Shared instance, created on first use. It is volatile so that the unlocked null check in
		/// Instance sees a fully built object.
		/// </summary>
		static volatile PBUpdateAgentWorkflow instance = null;
		static object instanceLock = new object();
		const string _pbFilesJobXml = "pbfilesjob.xml";
		const string _globalVerJobXml = "globalverjob.xml";
		const string _directorySubFolderName = "directory";

		AppLog _log;
		/// <summary>
		/// Counts user-requested jobs, so each such job ID gets a new numeric suffix for the life
		/// of the process.
		/// </summary>
		int _userRequestCount = 0;
		string _newDialPath;
		string _activeDialPath;
		string _backupDialPath;
		string _directorySubFolder;
		/// <summary>
		/// Day stamp of the last job ID made for a request the user did not start. CreateJobID uses
		/// it to allow at most one unforced job per day.
		/// </summary>
		string _lastJobRequestTimestamp;

		PBUpdateAgentHelper _helper;
		/// <summary>
		/// Files found to differ by DiffGlobalFiles. The field is set in the global.ver round and
		/// read in the following round to decide which downloads to unpack.
		/// </summary>
		List<PhonebookFileInfo> _differenceFiles;
		#endregion

		#region Properties
		public bool IsUserRequestedUpdate
		{ get; set; }
		public static PBUpdateAgentWorkflow Instance
		{
			get
			{
				if (PBUpdateAgentWorkflow.instance == null)
				{
					lock (PBUpdateAgentWorkflow.instanceLock)
					{
						// The second check inside the lock stops two threads that both passed the
						// first check from each building an instance.
						if (PBUpdateAgentWorkflow.instance == null)
						{
							PBUpdateAgentWorkflow.instance = new PBUpdateAgentWorkflow();
						}
					}
				}
				return PBUpdateAgentWorkflow.instance;
			}
		}
		#endregion

		#region Public functions
		public PBUpdateAgentWorkflow()
		{
			Initialize();
		}
		/// <summary>
		/// Derives every folder path from the active dial path. Downloads land in its Dial-New
		/// subfolder, and files that are not already present go to its directory subfolder.
		/// </summary>
		public void Initialize()
		{
			_log = new AppLog(PBUpdateDefs.LOG_TAG, true);			
			_helper = new PBUpdateAgentHelper();

			_activeDialPath = _helper.GetActiveDialPath();
			_backupDialPath = _helper.GetDialBackupFolderPath();
			_newDialPath = Path.Combine(_activeDialPath, "Dial-New");
			_directorySubFolder = Path.Combine (_activeDialPath, _directorySubFolderName);
		}
		/// <summary>
		/// Downloads are only processed after this registration, so it must run before the first
		/// job is sent.
		/// </summary>
		public void Start()
		{
			RegisterForEvents();
		}

		public void Terminate()
		{
		}

		public void GetUpdates()
		{
			string errorText;
			string _activeDialPath = _helper.GetActiveDialPath();
			string _globalVerJobPath = Path.Combine(_activeDialPath, _globalVerJobXml);
			_log.Info("Creating job for Global.ver");

			string jobID;
			List<PhonebookFileInfo> pbFilesInfo = new List<PhonebookFileInfo>();
			PhonebookFileInfo globalVerFileInfo = new PhonebookFileInfo();
			globalVerFileInfo.Name = PBUpdateDefs.GLOBAL_FILENAME;
			globalVerFileInfo.RelativeFolder = PBUpdateDefs.GLOBAL_FILE_RELATIVE_PATH;
			globalVerFileInfo.Type = "version file";
			// The URL is the server base URL followed by ver.win/global.ver. No separator is
			// inserted between the base URL and the folder.
			globalVerFileInfo.Url = _helper.GetPBServerBaseUrl() + PBUpdateDefs.GLOBAL_FILE_RELATIVE_PATH + "/" + PBUpdateDefs.GLOBAL_FILENAME;
			globalVerFileInfo.Version = "NA";
			pbFilesInfo.Add(globalVerFileInfo);
			
			// The job ID is not forced, so for a request the user did not start, a second call on
			// the same day creates no job and sends nothing.
			bool result = (CreateJobID(PBUpdateDefs.GLOBAL_VER_JOB, false, out jobID)) ? _helper.CreateJobXml(_globalVerJobPath, jobID, pbFilesInfo) : false;

			if (result == true)
			{
				_log.Info("Global ver job is created. Sending command to download job");
				EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.Updater.DownloadJob " + _globalVerJobPath, out errorText);
			}
		}

		#endregion
		#region Private functions
		void RegisterForEvents()
		{
			MobilityEngineEventDispatcher.RegisterEvent(new FileDownloadedEventDelegate(this.ProcessFileDownload));
		}
		/// <summary>
		/// 1. Create the phonebook download job xml and send to EP, only if the difference is present.
		/// 2. The downloads works in two steps, first backup the dial folder.
		///    Then the downloaded files in the new dial directory are copied to the active dial directory.
		/// </summary>
		void ProcessFileDownload(FileDownloadedEvent evt)
		{
			// Any event name containing global.ver is treated as the first round. Every other name
			// is taken as the second round's file list.
			if (evt.Name.Contains(PBUpdateDefs.GLOBAL_FILENAME))
			{
				try
				{
					string errorText;
					string _pbFilesJobPath = Path.Combine(_activeDialPath, _pbFilesJobXml);

					// When global.ver is unchanged or cannot be read, the job files and Dial-New
					// files are cleared so the next check starts fresh.
					if (DiffGlobalFiles(out _differenceFiles))
					{
						if (_differenceFiles != null && _differenceFiles.Count > 0)
						{
							// The active folder is copied to the backup folder before the
							// download, so a failed apply in the next round can restore it.
							bool backupResult = BackupOldFiles();
							if (backupResult)
							{
								_log.Info("Creating job for phonebook files.");
								string jobID;
								// The job ID is forced, so the phonebook job is created even if
								// the global.ver job already used today's stamp.
								bool result = (CreateJobID(PBUpdateDefs.PHONEBOOK_JOB, true, out jobID)) ? _helper.CreateJobXml(_pbFilesJobPath, jobID, _differenceFiles) : false;
								if (result == true)
								{
									_log.Info("Phonebook files job is created. Sending command to download job");
									EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.Updater.DownloadJob " + _pbFilesJobPath, out errorText);
								}
							}
							else
							{
								_log.Info("Backup of existing dial directory failed. Suspending phonebook updates.");
								//In case of backup failure, we dont to anything. Just delete the backup directories.
								DeleteBackupFiles();
							}
						}
					}
					else
					{
						CleanupJobFiles();
						CleanupCacheFiles();
					}
				}
				catch (Exception e)
				{
					// Any failure here drops the partial backup, and no phonebook job is sent.
					_log.Info(e);
					DeleteBackupFiles();
				}
			}
			else
			{
				//Process the file from Dial-New path to the Dial path.
				bool result;
				string fileName = evt.Name;

				try
				{
					if (fileName != null && !string.IsNullOrEmpty(fileName))
					{
						// The event name holds the downloaded file names separated by commas; for
						// example, pbook.gz,global.ver gives two entries.
						string[] arrDownLoadedFiles = fileName.Split(new char[] { ',' });

						//Unzip the of type "c".
						foreach (PhonebookFileInfo fileInfo in _differenceFiles)
						{
							// Entries whose Type contains the letter c are taken as gzip files.
							// Each download that matches one by name, ignoring case, is renamed to
							// name.gz and unpacked back to its own name, so later steps see the
							// plain file.
							if (fileInfo.Type.Contains("c"))
							{
								foreach (string str in arrDownLoadedFiles)
								{
									if (string.Compare(str, fileInfo.Name, true) == 0)
									{
										string source = CombineInFolder(_newDialPath, fileInfo.Name);
										// Renaming first lets the unpacked output take the
										// original name without overwriting its own input.
										string tempFolderPathName = CombineInFolder(_newDialPath, fileInfo.Name + ".gz");
										//renaming the file so we dont overwrite.
										if (_helper.RenameFile(source, tempFolderPathName))
										{
											//uncompress the file.
											if (_helper.UncompressGZFile(tempFolderPathName, source))
											{
												//deleting the compressed file.
												File.Delete(tempFolderPathName);
											}
										}
									}
								}
							}
						}
						// Copies every listed file, including global.ver, from Dial-New into the
						// active folder. One failed copy makes the whole apply report false.
						result = ApplyUpdates(arrDownLoadedFiles);

						if (result)
						{
							_log.Info("Dial Phonebook updates were successfully applied. Deleting backup files ...");
							DeleteBackupFiles();

							//On success, backup the global.ver file;
							string globalFilePath = Path.Combine(_newDialPath, PBUpdateDefs.GLOBAL_FILENAME);
							// global.ver.bak is the baseline that DiffGlobalFiles compares against
							// next time. It is written only after a successful apply, so a failed
							// update is offered again on the next check.
							string backupGlobalFilePath = Path.Combine(_activeDialPath, PBUpdateDefs.GLOBAL_FILENAME + ".bak");

							if (File.Exists(globalFilePath))
							{
								_log.Info("Backing up the global.ver file to Dial/global.ver.bak");
								File.Copy(globalFilePath, backupGlobalFilePath, true);
								FileSecurity fileSecurity = new FileSecurity(backupGlobalFilePath, AccessControlSections.Access);
								// Grants the well-known Everyone group full control of the
								// baseline copy.
								fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow));
								File.SetAccessControl(backupGlobalFilePath, fileSecurity);
							}
						}
						else
						{
							_log.Info("Dial Phonebook updates could not be applied. Restoring backup files ...");
							// Restore must run before the delete, because the backup folder holds
							// the old files.
							RestoreBackupFiles();
							DeleteBackupFiles();
						}
						// Cleanup and the completion event follow both a successful and a failed
						// apply.
						CleanupCacheFiles();
						CleanupJobFiles();
						MobilityEngineEventDispatcher.DispatchEvent(new PBUpdatesCompletedEvent());
					}
				}
				catch (Exception e)
				{
					// An exception from unpacking or applying restores the backup just as a failed
					// apply does, and still signals completion.
					_log.Info("Exception while applying phonebook updates: {0}. Restoring backup files ...", e.Message);
					RestoreBackupFiles();
					DeleteBackupFiles();
					MobilityEngineEventDispatcher.DispatchEvent(new PBUpdatesCompletedEvent());
				}
			}
		}
		#region DiffGlobalVersionFiles
		/// <summary>
		/// Returns true only when differences exist. With no global.ver.bak yet, every file listed
		/// in the new global.ver counts as changed. When both files compare equal, the old file is
		/// not parsed or diffed.
		/// </summary>
		bool DiffGlobalFiles(out List<PhonebookFileInfo> differenceFiles)
		{
			try
			{
                string newGlobalFilePath = Path.Combine(_newDialPath, PBUpdateDefs.GLOBAL_FILENAME);
				string oldGlobalFilePath = Path.Combine(_activeDialPath, PBUpdateDefs.GLOBAL_FILENAME + ".bak");

				differenceFiles = null;

				List<PhonebookFileInfo> newFilesFromVersionFile = _helper.ParseGlobalVersionFile(newGlobalFilePath);

				if (!File.Exists(oldGlobalFilePath))
				{
					differenceFiles = newFilesFromVersionFile;
				}
				else
				{
					if (_helper.CompareFiles(oldGlobalFilePath, newGlobalFilePath))
					{
						_log.Info("Both versions of global files are same. Update not required");
						return false;
					}
					List<PhonebookFileInfo> oldFilesFromVersionFile = _helper.ParseGlobalVersionFile(oldGlobalFilePath);
					differenceFiles = _helper.DiffGlobalVersionFiles(oldFilesFromVersionFile, newFilesFromVersionFile);
				}
				
				if (differenceFiles != null && differenceFiles.Count > 0)
				{
					_log.Info("Updates available for {0} phonebook files", differenceFiles.Count);
					return true;
				}
				else
				{
					_log.Info("Both versions of global files are same. Update not required");
					return false;
				}

			}
			catch(Exception e)
			{
				_log.Info(e);
				// On any error the list is null and false is returned, so the caller clears the
				// job and cache files as if nothing had changed.
				differenceFiles = null;
				return false;
			}
		}
		#endregion

		#region BackUp and restore functions
		bool DeleteBackupFiles()
		{
			try
			{
				DirectoryInfo backup = new DirectoryInfo(_backupDialPath);

				//delete this backup folder.
				backup.Delete(true);

				return true;
			}
			catch (Exception e)
			{
				_log.Info("Could not clear backup files. {0}", e.Message);
				return false;
			}
		}

		bool RestoreBackupFiles()
		{
			try
			{
				DirectoryInfo backup = new DirectoryInfo(_backupDialPath);
				DirectoryInfo activeDialPath = new DirectoryInfo(_activeDialPath);

				// Copies the backup into the active folder, the reverse direction of
				// BackupOldFiles.
				return _helper.CopyAll(backup, activeDialPath);
			}
			catch (Exception e)
			{
				_log.Info("Restoration of backup files failed. {0}", e.Message);
				return false;
			}
		}
		bool BackupOldFiles()
		{
			try
			{
				DirectoryInfo activeDialPath = new DirectoryInfo(_activeDialPath);
				DirectoryInfo backup = new DirectoryInfo(_backupDialPath);
				return _helper.CopyAll(activeDialPath, backup);
			}
			catch (Exception e)
			{
				_log.Info("Could not backup the existing dial directory. {0}",e.Message);
				return false;
			}
		}
		#endregion
		/// <summary>
		/// For each name, the Dial-New copy overwrites the file of that name in the active dial
		/// folder. Names with no file there are written into the directory subfolder instead. An
		/// exception stops the loop and returns false, and copies already made stay in place.
		/// </summary>
		bool ApplyUpdates(string[] downloadedFiles)
		{
			try
			{
				string sourceFile;
				string destinationFile;
				foreach (string downloadedFile in downloadedFiles)
				{
					// sourceFile holds the target in the active folder and destinationFile holds
					// the downloaded copy. File.Copy copies from the second to the first.
					sourceFile = CombineInFolder(_activeDialPath, downloadedFile);
					destinationFile = CombineInFolder(_newDialPath, downloadedFile);

					if (File.Exists(sourceFile))
					{
						File.Copy(destinationFile, sourceFile, true);
					}
					else 
					{
						sourceFile = CombineInFolder(_directorySubFolder, downloadedFile);
						File.Copy(destinationFile, sourceFile, true);
					}
				}
				_log.Info("Dial phonebook update files successfully applied");
				return true;
			}
			catch (Exception e)
			{
				_log.Info(e);
				return false;
			}
		}
		/// <summary>
		/// Joins name under baseFolder and throws IOException if the result resolves outside it.
		/// The trailing separator on fullBase keeps a sibling such as Dial2 from passing for Dial.
		/// For example, base C:\Dial with name ..\x resolves to C:\x, which fails the prefix check.
		/// </summary>
		string CombineInFolder(string baseFolder, string name)
		{
			string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string combined = Path.Combine(baseFolder, name);
			if (!Path.GetFullPath(combined).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
			{
				throw new IOException(string.Format("File name {0} resolves outside {1}", name, baseFolder));
			}
			return combined;
		}
		/// <summary>
		/// Deletes both job XML files from the active dial folder. Errors are logged, not thrown.
		/// </summary>
		void CleanupJobFiles()
		{
			try
			{
				string jobFile = Path.Combine(_activeDialPath, _pbFilesJobXml);
				if (File.Exists(jobFile))
				{
					File.Delete(jobFile);
				}
				jobFile = Path.Combine(_activeDialPath, _globalVerJobXml);
				if (File.Exists(jobFile))
				{
					File.Delete(jobFile);
				}
			}
			catch (Exception e)
			{
				_log.Error(e);
			}
		}

		/// <summary>
		/// Deletes the files in Dial-New and then the folder itself with any subfolders. Errors are
		/// only logged.
		/// </summary>
		void CleanupCacheFiles()
		{
			try
			{
				if (Directory.Exists(_newDialPath))
				{
					// Files exist; Delete Them.
					string[] arrFiles = Directory.GetFiles(_newDialPath);
					foreach (string strFile in arrFiles)
						File.Delete(strFile);

					_log.Info("Cleaned up files from {0}", _newDialPath);
					Directory.Delete(_newDialPath, true);
				}
			}
			catch (Exception e)
			{
				_log.Info("Cannot delete files from {0}. Exception: {1}", _newDialPath, e.Message);
			}
		}
		#region CreateJobID function
		/// <summary>
		/// User requests always succeed with a counter suffix; for example, the first gives
		/// Phonebook_1. Other requests use jobName plus the MMddyyyy stamp. They succeed when no
		/// stamp is stored, when the stored stamp is from another day, or when forceCreatingJob is
		/// set, and each success stores today's stamp.
		/// </summary>
		bool CreateJobID(string jobName, bool forceCreatingJob, out string jobID)
		{
			//If the request is user requested then no time stamp checks are required.
			if (IsUserRequestedUpdate)
			{
				_userRequestCount++;
				jobID = jobName + _userRequestCount;
				_log.Info("JobID created: {0}", jobID);

				return true;
			}

			//If the request is coming from Plugin which started due to MessageConnected event...
			string currentdate = DateTime.Now.ToString("MMddyyyy");
			if (string.IsNullOrEmpty(_lastJobRequestTimestamp) || !_lastJobRequestTimestamp.Equals(currentdate) || forceCreatingJob)
			{
				_lastJobRequestTimestamp = currentdate;
				jobID = jobName + currentdate;
				_log.Info("JobID created: {0}", jobID);
				return true;
			}
			else
			{
				_log.Info("JobID not created, as received MessageConnected within a day.");
				jobID = string.Empty;
				return false;
			}
		}
		#endregion
		#endregion
	}
}
