/*
 * Runs one update job as a finite state machine through downloading, processing, optional
 * uploading, completion and termination. The constructor attaches entry handlers and event-guarded
 * transitions. Transfer callbacks and handlers change each FileManifest Status in
 * Job.ResourceList, then completion checks read those statuses and post the next local event.
 * After download, files are unzipped, backed up, applied through UpdateActionUtil, optionally
 * checked against a software spec, and rolled back on failure, before a service-specific reload
 * message is sent. Subscribers hear JobStatusChanged on each state entry and failure, and
 * JobTerminated when Terminate runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.EngineDefinitions;
using sydeTix.EPcmdHelper;
using sydeTix.UpdateAgent.Plugin.ClientTransactions;
using sydeTix.UpdateAgent.Plugin.Tasks.FileTransfers;
using sydeTix.StateMachine;
using sydeTix.galroLor;
using sydeTix.Constants;
using sydeTix.AcaUtils;

namespace sydeTix.UpdateAgent.Plugin.Tasks
{

    /// <summary>
    /// Job.ResourceList holds the state that the predicates and handlers below share, so it must be
    /// non-null before any state is entered. Most handlers call ForEach or Exists on it without
    /// checking.
    /// </summary>
    public class JobStateMachine : FiniteStateMachine
    {
        #region private constants

        /// <summary>
        /// OnJobProcessing matches these service names against Job.ServiceName with case-sensitive
        /// String.Compare. HasSoftwareSpec and InformSoftwareManager match "Profile" ignoring case,
        /// and they match "Software" against each resource's Name.
        /// </summary>
        private const string profileJobService = "Profile";
        private const string directoryJobService = "Directory";
        private const string softwareService = "Software";
        private const string policyJobService = "Policy";
        private const string fhdbJobService = "FHISV2";
        private const string brownlistJobService = "Brownlist";

        private const string MessageNameDownloaded = "Downloaded";
        /// <summary>
        /// Message name that OnJobUploaded sends once for each transferred upload, with the file's
        /// own Service as the target.
        /// </summary>
        private const string MessageNameUploaded = "Uploaded";
        private const string MessageNameProcessed = "Processed";

        /// <summary>
        /// Profile jobs get CompleteReload. Directory, Policy, DialPhonebook, Brownlist and FHISV2
        /// jobs get SpecificReload with a comma-separated file list.
        /// </summary>
        private const string MessageNameCompleteReload = "CompleteReload";
        private const string MessageNameSpecificReload = "SpecificReload";
        private const string MessageNameSoftwareReload = "SoftwareReload";

        /// <summary>
        /// Used as message name and target in the activation-mode notices sent through EPCmdProxy:
        /// Activation/Event when a software update blocks activation, and Activation/Failed on a
        /// general failure.
        /// </summary>
        internal const string Activation = "Activation";
        internal const string Failed = "Failed";
        internal const string Event = "Event";

        /// <summary>
        /// CreateSUStoreFolder appends this to the config path by plain string concatenation, not
        /// Path.Combine.
        /// </summary>
        private const string SoftwareUpdateProfileStore = @"\\backup_su";

        /// <summary>
        /// OnJobReExecute raises jobReExecuteCount to 1 on the first Processing timeout, and 1
        /// &gt;= 0, so the job gives up after the first 30-minute timeout.
        /// </summary>
        private const int MaxJobReExecuteCount = 0;
        #endregion

        #region Private Member Declarations

        /// <summary>
        /// Backing fields for the two events below. The handlers invoke them directly, and
        /// Terminate sets both to null.
        /// </summary>
        private JobStatusChangedDelegate _jobStatusChanged;
        private JobStateMachineTerminated _jobStateMachineTerminated;

        private AppLog appLog = new AppLog("`UA: ", true);
        private TSLogger tsLog = new TSLogger();
        /// <summary>
        /// OnJobReExecute increments this on each Processing timeout. OnJobRestart resets it to
        /// zero.
        /// </summary>
        private int jobReExecuteCount;
        /// <summary>
        /// Activation mode adds the profile-downloaded effect and saves the activation data
        /// principal. It also sets the activation state and sends Activation messages when a
        /// software update is needed or the job fails.
        /// </summary>
        private StateMachineMode _mode;
        /// <summary>
        /// May be null. Then SaveActivationDataPrincipal writes nothing and HandleActivationFailure
        /// skips the registry reset.
        /// </summary>
        private ActivationDataPrincipal _activationDataPrincipal;

        #endregion

        /// <summary>
        /// Lock-free subscription. The loop reads the current delegate, builds the combined one and
        /// swaps it in only if the field still holds what was read. If another thread changed the
        /// field in between, it retries with the newer value, so two concurrent subscribers cannot
        /// overwrite each other.
        /// </summary>
        public event JobStatusChangedDelegate JobStatusChanged
        {
            add
            {
                JobStatusChangedDelegate prevHandler;
                JobStatusChangedDelegate newHandler = _jobStatusChanged;
                do
                {
                    prevHandler = newHandler;
                    // Delegate.Combine with a null first argument returns value itself, so the
                    // first subscriber needs no special case.
                    JobStatusChangedDelegate combinedHandler = (JobStatusChangedDelegate)Delegate.Combine(prevHandler, value);
                    newHandler = System.Threading.Interlocked.CompareExchange(ref _jobStatusChanged, combinedHandler, prevHandler);
                }
                while (newHandler != prevHandler);
            }
            remove
            {
                JobStatusChangedDelegate prevHandler;
                JobStatusChangedDelegate newHandler = _jobStatusChanged;
                do
                {
                    prevHandler = newHandler;
                    // Delegate.Remove returns null when the last handler is removed, and the field
                    // then reads as having no subscribers.
                    JobStatusChangedDelegate combinedHandler = (JobStatusChangedDelegate)Delegate.Remove(prevHandler, value);
                    newHandler = System.Threading.Interlocked.CompareExchange(ref _jobStatusChanged, combinedHandler, prevHandler);
                }
                while (newHandler != prevHandler);
            }
        }

        /// <summary>
        /// Same compare-exchange retry pattern as JobStatusChanged, applied to the termination
        /// delegate.
        /// </summary>
        public event JobStateMachineTerminated JobTerminated
        {
            add
            {
                JobStateMachineTerminated prevHandler;
                JobStateMachineTerminated newHandler = _jobStateMachineTerminated;
                do
                {
                    prevHandler = newHandler;
                    JobStateMachineTerminated combinedHandler = (JobStateMachineTerminated)Delegate.Combine(prevHandler, value);
                    newHandler = System.Threading.Interlocked.CompareExchange(ref _jobStateMachineTerminated, combinedHandler, prevHandler);
                }
                while (newHandler != prevHandler);
            }
            remove
            {
                JobStateMachineTerminated prevHandler;
                JobStateMachineTerminated newHandler = _jobStateMachineTerminated;
                do
                {
                    prevHandler = newHandler;
                    JobStateMachineTerminated combinedHandler = (JobStateMachineTerminated)Delegate.Remove(prevHandler, value);
                    newHandler = System.Threading.Interlocked.CompareExchange(ref _jobStateMachineTerminated, combinedHandler, prevHandler);
                }
                while (newHandler != prevHandler);
            }
        }

        public Job Job { get; set; }
        /// <summary>
        /// Bare file names collected in OnJobDownloaded, from unzipped archives or from plain
        /// downloads. CreateJOBFile and PrepareFileList read the list afterwards.
        /// </summary>
        private List<string> _filesToUpdate = new List<string>();
        /// <summary>
        /// The base class receives typeof(JobState), so States and CurrentState are keyed and cast
        /// by that enum.
        /// </summary>
        public JobStateMachine(Job job, StateMachineMode mode = StateMachineMode.Default, ActivationDataPrincipal activationDataPrincipal = null)
            : base("JobStateMachine", typeof(JobState))
        {
            Job = job;
            _mode = mode;
            _activationDataPrincipal = activationDataPrincipal;
            // Each entry handler reports the new state and then runs a completion check. A state
            // whose work is already done therefore posts its next event at once.
            States[JobState.Downloading].OnEnter += new StateDelegate(OnJobDownloading);
            States[JobState.Processing].OnEnter += new StateDelegate(OnJobProcessing);
            States[JobState.Uploading].OnEnter += new StateDelegate(OnJobUploading);
            States[JobState.Completed].OnEnter += new StateDelegate(OnJobCompleted);

            // Each transition pairs an event type with a handler returning bool. OnJobFailure,
            // OnJobDownloaded, OnJobUploaded, OnJobRestart and OnJobSoftwareUpdateRequired always
            // return true.
            AddTransition<LocalJobDownloadedEvent>(JobState.Downloading, JobState.Processing, OnJobDownloaded);
            AddTransition<LocalJobDownloadFailedEvent>(JobState.Downloading, JobState.Terminated, OnJobFailure);

            // Both transitions out of Processing use LocalJobExecutedEvent.
            // OnJobProcessedUploading returns true only if the job is processed and has an upload
            // resource. OnJobProcessed returns true whenever it is processed.
            AddTransition<LocalJobExecutedEvent>(JobState.Processing, JobState.Uploading, OnJobProcessedUploading);
            AddTransition<LocalJobExecutedEvent>(JobState.Processing, JobState.Completed, OnJobProcessed);
            AddTransition<LocalJobProcessingFailedEvent>(JobState.Processing, JobState.Terminated, OnJobFailure);
            AddTransition<LocalJobSoftwareUpdateRequiredEvent>(JobState.Processing, JobState.Terminated, OnJobSoftwareUpdateRequired);

            AddTransition<LocalJobUploadedEvent>(JobState.Uploading, JobState.Completed, OnJobUploaded);

            AddTransition<LocalJobCompletedEvent>(JobState.Completed, JobState.Terminated, OnJobTerminating);

            // Restart from any state re-enters Downloading. OnJobRestart resets the re-execute
            // counter, and OnJobDownloading re-queues unfinished transfers.
            AddTransition<LocalJobRestartEvent>(AnyState, JobState.Downloading, OnJobRestart);

            // Failures posted here still pass through Completed, whose entry handler posts
            // LocalJobCompletedEvent, so a failed job follows the same OnJobTerminating path as a
            // successful one.
            AddTransition<LocalJobFailedEvent>(AnyState, JobState.Completed, EmptyTransitionRule);

            // If the job is still in Processing after 30 minutes, OnJobReExecute runs and counts
            // the attempt.
            SetTimeout(new TimeSpan(0, 30, 0), JobState.Processing, JobState.Processing, OnJobReExecute);
        }

        /// <summary>
        /// These nested event types carry no data. Only the type matters, since it selects which
        /// AddTransition entry applies.
        /// </summary>
        protected class LocalJobDownloadedEvent : AbstractMobilityEngineEvent
        {
        }

        protected class LocalJobExecutedEvent : AbstractMobilityEngineEvent
        {
        }

        protected class LocalJobUploadedEvent : AbstractMobilityEngineEvent
        {
        }

        protected class LocalJobCompletedEvent : AbstractMobilityEngineEvent
        {
        }

        protected class LocalJobRestartEvent : AbstractMobilityEngineEvent
        {
        }

        protected class LocalJobFailedEvent : AbstractMobilityEngineEvent
        {
        }

        protected class LocalJobProcessingFailedEvent : AbstractMobilityEngineEvent
        {
        }

        protected class LocalJobDownloadFailedEvent : AbstractMobilityEngineEvent
        {
        }

        protected class LocalJobSoftwareUpdateRequiredEvent : AbstractMobilityEngineEvent
        {
        }

        /// <summary>
        /// Entry handler for Downloading. It fails early when no transfer task exists, clears this
        /// job's cache and queues unfinished downloads on the first pull task. It then checks for
        /// completion, because a job whose downloads are all Transferred must move on without any
        /// callback.
        /// </summary>
        void OnJobDownloading()
        {
            if (_jobStatusChanged != null)
                _jobStatusChanged(Job, (JobState)CurrentState);

            List<PushFilesTask> pushTasks = MobilityEngineTaskManager.Instance.Get<PushFilesTask>();
            List<PullFilesTask> pullTasks = MobilityEngineTaskManager.Instance.Get<PullFilesTask>();

            // With neither push nor pull tasks registered, nothing could transfer, so the
            // download-failed event goes to Terminated through OnJobFailure.
            if ((pushTasks.Count == 0) && (pullTasks.Count == 0))
            {
                appLog.Info("Client may not connected.");
                PostEvent(new LocalJobDownloadFailedEvent());
                return;
            }

            // Delete the cache folder if it exists
            DeleteCurrentJobCache();

            string downloadCachePath = GetJobDownloadCachePath();

            foreach (FileManifest res in Job.ResourceList)
            {
                // Stamping JobID on every resource lets the transfer tasks and
                // FileDownloadCompleted tie results back to this job.
                res.JobId = Job.JobID;
                switch (res.Direction)
                {
                    case Direction.Download:
                        // Only Pending, Unknown or already Transfering downloads are re-queued, so
                        // on a restart files already Transferred are not fetched again.
                        if (res.Status == ResourceStatus.Transfering || res.Status == ResourceStatus.Pending || res.Status == ResourceStatus.Unknown)
                        {
                            res.Status = ResourceStatus.Transfering;
                            if (pullTasks.Count > 0)
                            {
                                // Downloads are redirected into the per-job cache folder just
                                // cleared, and only the first pull task receives them.
                                res.Location = downloadCachePath;
                                pullTasks[0].AddFile(res);
                            }
                        }
                        break;
                    case Direction.Upload:
                        // Upload resources are re-queued only if already marked Transfering. Other
                        // upload statuses are left as they are.
                        if (res.Status == ResourceStatus.Transfering)
                        {
                            res.Status = ResourceStatus.Transfering;
                            if (pushTasks.Count > 0)
                            {
                                pushTasks[0].AddFile(res);
                            }
                        }
                        break;
                }
            }

            // Example: if every download resource is already Transferred, IsJobDownloading is
            // false, so LocalJobDownloadedEvent is posted straight away.
            CheckJobDownloadCompleted();
        }
        /// <summary>
        /// Builds the per-job cache folder as the download cache root joined with JobID plus a
        /// trailing separator, e.g. root/42/ for JobID "42". An empty or null JobID logs an error
        /// and returns the root itself, so DeleteCurrentJobCache would then target the whole root.
        /// </summary>
        private string GetJobDownloadCachePath()
        {
            string downloadCachePath = ActivePathHelper.GetDownloadCachePath();
            string downloadJobCachePath = String.Empty;
            if (!String.IsNullOrEmpty(Job.JobID))
            {
                downloadJobCachePath = Path.Combine(downloadCachePath, Job.JobID) + Path.DirectorySeparatorChar;
            }
            else
            {
                appLog.Error("JobID cannot be null or empty... ");
                downloadJobCachePath = downloadCachePath;
            }
            return downloadJobCachePath;
        }
        /// <summary>
        /// If no upload resource is Transfering or Failed, CheckJobUploadCompleted posts
        /// LocalJobUploadedEvent immediately. That happens, for example, when every upload already
        /// reported Transferred.
        /// </summary>
        void OnJobUploading()
        {
            if (_jobStatusChanged != null)
                _jobStatusChanged(Job, (JobState)CurrentState);


            CheckJobUploadCompleted();
        }
        /// <summary>
        /// Entry handler for Processing. Only when every download resource is Processed does it
        /// clear the cache and send the reload message for the job's service. Otherwise it waits
        /// for later events or the 30-minute timeout.
        /// </summary>
        void OnJobProcessing()
        {
            if (_jobStatusChanged != null)
                _jobStatusChanged(Job, (JobState)CurrentState);

            if (IsJobProcessed())
            {
                DeleteCurrentJobCache();
                String result = String.Empty;
                if (String.Compare(Job.ServiceName, profileJobService, false) == 0)
                {
                    string effect = String.Empty;
                    // Outside activation mode the effect stays empty, but it is still passed as a
                    // one-element argument array.
                    if (_mode == StateMachineMode.Activation)
                    {
                        effect = "WebActivation_ProfileDownloaded";
                    }
                    EPCmdProxy.Instance.SendMessage(MessageNameCompleteReload, Job.ServiceName, new[] { effect }, out result);
                    appLog.Info("Sent message to bus for reloading all the files profiles");
                    // The update configuration is reloaded after the profile reload message is
                    // sent.
                    UpdateActionUtil.Instance.LoadConfig();
                }
                else if (String.Compare(Job.ServiceName, directoryJobService, false) == 0)
                {
                    string[] messageArrayArguments = new string[1];
                    messageArrayArguments[0] = PrepareFileList();
                    EPCmdProxy.Instance.SendMessage(MessageNameSpecificReload, Job.ServiceName, messageArrayArguments, out result);
                    appLog.Info("Sent message to bus for reloading files: {0}", messageArrayArguments[0]);
                }
                else if (String.Compare(Job.ServiceName, policyJobService, false) == 0)
                {
                    string[] messageArrayArguments = new string[1];
                    messageArrayArguments[0] = PrepareFileList();
                    EPCmdProxy.Instance.SendMessage(MessageNameSpecificReload, Job.ServiceName, messageArrayArguments, out result);
                    appLog.Info("Sent message to bus for reloading files: {0}", messageArrayArguments[0]);
                }
                else if (String.Compare(Job.ServiceName, softwareService, false) == 0)
                {
                    // Software jobs send one reload command per resource, pointing at the file's
                    // name under the config path. No source or destination profile is passed, and
                    // the result is ignored.
                    foreach (FileManifest file in Job.ResourceList)
                    {
                        string fileName = Path.GetFileName(file.FileName);
                        if (!String.IsNullOrEmpty(fileName))
                            SendSoftwareMessage(Path.Combine(ActivePathHelper.GetConfigPath(), fileName));
                    }
                }
                else if (String.Compare(Job.ServiceName, "DialPhonebook", false) == 0)
                {
                    string[] messageArrayArguments = new string[1];
                    messageArrayArguments[0] = PrepareFileList();
                    EPCmdProxy.Instance.SendMessage(MessageNameSpecificReload, Job.ServiceName, messageArrayArguments, out result);
                    appLog.Info("Sent message to bus for reloading phonebook files: {0}", messageArrayArguments[0]);
                }
                else if (String.Compare(Job.ServiceName, brownlistJobService, false) == 0)
                {
                    // Brownlist reloads carry three arguments: the updated file names, the
                    // region_type pairs and the content formats, each comma-joined.
                    string[] messageArrayArguments = new string[3];
                    messageArrayArguments[0] = PrepareFileList();
                    messageArrayArguments[1] = GetDownloadedRegionTypes();
                    messageArrayArguments[2] = GetBrowlistContentTypes();
                    EPCmdProxy.Instance.SendMessage(MessageNameSpecificReload, Job.ServiceName, messageArrayArguments, out result);
                    appLog.Info("Sent message to bus for reloading files: {0}", messageArrayArguments[0]);
                }
                else if (String.Compare(Job.ServiceName, fhdbJobService, false) == 0)
                {
                    string[] messageArrayArguments = new string[1];
                    messageArrayArguments[0] = PrepareFileList();
                    EPCmdProxy.Instance.SendMessage(MessageNameSpecificReload, Job.ServiceName, messageArrayArguments, out result);
                    appLog.Info("Sent message to bus for reloading files: {0}", messageArrayArguments[0]);
                }
            }

            // Posts LocalJobExecutedEvent only if every download is Processed, which is what lets
            // Processing leave for Uploading or Completed.
            CheckJobFileProcessingCompleted();
        }

        /// <summary>
        /// Joins the bare file names from _filesToUpdate with commas and drops directory parts. For
        /// example, entries dir/a.xml and b.xml give "a.xml,b.xml".
        /// </summary>
        private string PrepareFileList()
        {
            String muliFilesData = String.Empty;
            foreach (String file in _filesToUpdate)
            {
                if (!String.IsNullOrEmpty(muliFilesData))
                {
                    muliFilesData += ',';
                }
                String fileName = Path.GetFileName(file);
                if (!String.IsNullOrEmpty(fileName))
                {
                    muliFilesData += fileName;
                }
            }
            return muliFilesData;
        }

        /// <summary>
        /// Joins the Format of every resource, in either direction, with commas. Two resources give
        /// "f1,f2". A null or empty list returns an empty string.
        /// </summary>
        private string GetBrowlistContentTypes()
        {
            string contentTypes = String.Empty;
            List<FileManifest> resources = Job.ResourceList;
            if (resources == null || resources.Count == 0)
            {
                return contentTypes;
            }
            resources.ForEach((o) =>
            {
                if (!String.IsNullOrEmpty(contentTypes))
                {
                    contentTypes += ',';
                }
                contentTypes += o.Format.ToString();
            });
            return contentTypes;
        }

        /// <summary>
        /// Builds one "RegionId_Type" token per resource, treating each as a BrownListFileManifest.
        /// For example, RegionId 5 with Type 2 gives "5_2", joined by commas.
        /// </summary>
        private string GetDownloadedRegionTypes()
        {
            string regionIds = String.Empty;
            List<FileManifest> resources = Job.ResourceList;
            if (resources == null || resources.Count == 0)
            {
                return regionIds;
            }
            resources.ForEach((o) =>
            {
                BrownListFileManifest bs = o as BrownListFileManifest;
                if (!string.IsNullOrEmpty(regionIds))
                {
                    regionIds += ',';
                }
                regionIds += string.Format("{0}_{1}", bs.RegionId, bs.Type);
            });
            return regionIds;
        }

        /// <summary>
        /// Reports Completed, then posts LocalJobCompletedEvent so the machine asks
        /// OnJobTerminating whether to go on to Terminated.
        /// </summary>
        void OnJobCompleted()
        {
            if (_jobStatusChanged != null)
                _jobStatusChanged(Job, (JobState)CurrentState);

            PostEvent(new LocalJobCompletedEvent());
        }

        /// <summary>
        /// Transition handler for Downloading to Processing. It deletes the previous job file,
        /// moves each Transferred download to Processing, unzips compressed ones and collects file
        /// names. It then applies the update through CompleteUpdateActions. It always returns true,
        /// and failures are reported by posting further events.
        /// </summary>
        bool OnJobDownloaded(AbstractMobilityEngineEvent evt)
        {
            appLog.Info("All the files for Job id {0} are downloaded", Job.JobID);
            if (!IsJobFailed())
            {
                UpdateActionUtil.Instance.DeleteJobFile(Job.JobID);
                Job.ResourceList.ForEach((file) =>
                {
                    // Only downloads that actually arrived are moved to Processing. This is the
                    // status that HasSoftwareSpec, CompleteUpdateActions and SetUpdateFailed look
                    // for later.
                    if (file.Direction == Direction.Download && file.Status == ResourceStatus.Transferred)
                    {
                        file.Status = ResourceStatus.Processing;
                        if (file.Compressed)
                        {
                            List<string> filenames = null;
                            // On success UnzipFiles fills filenames with the extracted entries,
                            // which are added to the update list.
                            bool res = UpdateActionUtil.Instance.UnzipFiles(file.Location, out filenames);
                            if (res)
                            {
                                _filesToUpdate.AddRange(filenames);
                            }
                            string destPath = Path.GetDirectoryName(file.Location);
                            // The archive is deleted only when entries were extracted. Any error
                            // from File.Delete is ignored, so leftover archives do not fail the
                            // job.
                            if (filenames != null && filenames.Count > 0)
                            {
                                try
                                {
                                    appLog.Info("Files are unzipped and deleting .zip file from location");
                                    File.Delete(file.Location);
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                appLog.Error("Failed to uncompress file {0}", file.Location);
                                file.Status = ResourceStatus.Failed;
                                // This return leaves only the current resource's lambda; the
                                // remaining resources still run, and the job then fails without
                                // updating any file.
                                return;
                            }
                        } // unzip if compressed
                        else
                        {
                            // An uncompressed download contributes its bare file name only.
                            _filesToUpdate.Add(Path.GetFileName(file.Location));
                        }
                    }
                });
                // This re-check catches archives that failed to extract in the loop above and
                // sends the job to Terminated.
                if (IsJobFailed())
                {
                    PostEvent(new LocalJobProcessingFailedEvent());
                }
                else if (CompleteUpdateActions())
                {
                    // job is done, and files updated.
                    CheckJobFileProcessingCompleted();
                }
                else
                {
                    // The failure events have already been posted inside CompleteUpdateActions or
                    // Rollback, so only a log line is needed here.
                    appLog.Info("CompleteUpdateActions failed");
                }
            }
            else
            {
                // A resource already Failed before processing sends the job through Completed
                // without touching any file.
                PostEvent(new LocalJobFailedEvent());
            }
            return true;
        }

        /// <summary>
        /// Applies the downloaded files. It writes a job file and a backup, then updates files into
        /// either the config path or a software-update store folder. In activation mode it saves
        /// the activation data. It lets the software manager accept or reject a spec, then marks
        /// downloads Processed and deletes the backup. Update or copy failures roll back and post a
        /// failure event. It returns false if the backup, update or processing step fails, or if a
        /// software update is needed.
        /// </summary>
        private bool CompleteUpdateActions()
        {
            bool res = false;
            string jobid = Job.JobID.ToString();
            string jobname = Job.ServiceName.ToString();
            
            res = UpdateActionUtil.Instance.CreateJOBFile(_filesToUpdate, jobid);
            res = UpdateActionUtil.Instance.CreateBackup(jobid, jobname);

            if (res)
            {
                // The path to download new JOB files
                string profilePath = ActivePathHelper.GetConfigPath();

                // The path to store Profile during software update
                string realProfileStorePath = profilePath;
                // Whether the job is to transfer a software client spec
                bool hasSoftwareSpec = HasSoftwareSpec();
                // With a software spec in the job, files go to a separate backup_su store under
                // the config path, so the live profile is not touched until the software manager
                // answers.
                if (hasSoftwareSpec)
                {
                    realProfileStorePath = CreateSUStoreFolder(profilePath);
                }

                res = UpdateActionUtil.Instance.UpdateFiles(jobid, GetJobDownloadCachePath(), jobname, realProfileStorePath);

                if (res)
                {
                    // In activation mode the activation data principal is saved only after the
                    // files have been updated.
                    if (_mode == StateMachineMode.Activation)
                    {
                        SaveActivationDataPrincipal(realProfileStorePath);
                    }
                    if (hasSoftwareSpec)
                    {
                        EnumSoftwareSpecMatchResult result = InformSoftwareManager(realProfileStorePath, profilePath);
                        switch (result)
                        {
                            // operation failed
                            case EnumSoftwareSpecMatchResult.Failed:
                                if (_mode == StateMachineMode.Activation)
                                {
                                    string output;
                                    SetActivationStatus(EnumActivationState.ActivationAwaitingSWUpdate);
                                    EPCmdProxy.Instance.SendMessage(Activation, Event, new[] { "SWUpdate_DuringActivation" }, out output);
                                }
                                SoftwareUpdateRequired(jobid, jobname, realProfileStorePath);
                                return false;
                            // have no software spec content in the job
                            case EnumSoftwareSpecMatchResult.Equal:
                                if (!UpdateActionUtil.Instance.ProcessFiles(jobid, realProfileStorePath, profilePath))
                                {
                                    Rollback(jobid, jobname);
                                    tsLog.Log(TROUBLESHOOT_LOGLEVEL.ERROR, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ROLLBACK", "Processing/Copying files failed");
                                    return false;
                                }
                                break;
                            // software update job is disabled, delete temporary data
                            case EnumSoftwareSpecMatchResult.SWSpecUpdateDisabled:
                                if (Directory.Exists(realProfileStorePath))
                                {
                                    Directory.Delete(realProfileStorePath, true);
                                }
                                DeleteCurrentJobCache();
                                PostEvent(new LocalJobFailedEvent());
                                break;
                        }
                    }
                    // Marking the Processing downloads as Processed is what makes IsJobProcessed
                    // true for the checks that follow.
                    Job.ResourceList.ForEach((file) =>
                    {
                        if (file.Direction == Direction.Download && file.Status == ResourceStatus.Processing)
                        {
                            file.Status = ResourceStatus.Processed;
                        }
                    });
                    UpdateActionUtil.Instance.DeleteBackupFiles(jobid, jobname);
                }
                else
                {
                    // Rollback restores the backed-up files and posts
                    // LocalJobProcessingFailedEvent.
                    Rollback(jobid, jobname);
                    tsLog.Log(TROUBLESHOOT_LOGLEVEL.ERROR, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ROLLBACK", "Updating files failed");
                }
            }
            else
            {
                // Without a backup, no file is changed and the job is failed at once.
                PostEvent(new LocalJobProcessingFailedEvent());
            }
            return res;
        }

        /// <summary>
        /// Serializes the activation data principal to XML and encrypts it with KeyCrypto.Encrypt.
        /// It then stores it through AcaRegistryUtil.SaveADP. When the principal is null, nothing
        /// is written.
        /// </summary>
        private void SaveActivationDataPrincipal(string storePath)
        {
            if (_activationDataPrincipal != null)
            {
                XmlSerializer seri = new XmlSerializer(typeof(ActivationDataPrincipal));
                System.IO.StringWriter sw = new System.IO.StringWriter();
                string xml = String.Empty;
                using (XmlWriter xw = XmlWriter.Create(sw))
                {
                    seri.Serialize(xw, _activationDataPrincipal);
                    xml = sw.ToString();
                }
                string encodedAdp = sydeTix.galroLor.KeyCrypto.Encrypt(xml, false);

                AcaRegistryUtil acaReg = new AcaRegistryUtil(this.appLog);
                acaReg.SaveADP(encodedAdp);
            }
        }

        private void SetActivationStatus(EnumActivationState state)
        {
            ActivePathHelper.SetActivationState((int)state);
        }

        /// <summary>
        /// Restores the backed-up files and posts LocalJobProcessingFailedEvent, which the
        /// constructor maps from Processing to Terminated through OnJobFailure.
        /// </summary>
        private void Rollback(string currentJobID, string serviceName)
        {
            appLog.Info("Rolling back files");
            UpdateActionUtil.Instance.RollbackUpdatedFiles(currentJobID, serviceName);
            PostEvent(new LocalJobProcessingFailedEvent());
        }

        /// <summary>
        /// Returns the config path with backup_su appended. It creates that folder if it is missing
        /// and empties it if it exists. Exceptions are only logged, and the path is still returned
        /// for the caller to use.
        /// </summary>
        private string CreateSUStoreFolder(string storePath)
        {
            try
            {
                storePath += SoftwareUpdateProfileStore;
                if (!Directory.Exists(storePath))
                {
                    Directory.CreateDirectory(storePath);
                }
                else
                {
                    UpdateActionUtil.Instance.DeleteFiles("", storePath);
                }
            }
            catch (Exception e)
            {
                appLog.Info(e);
            }
            appLog.Info("Software Spec is detected in job, save profile path to special directory, dir: {0}", storePath);
            return storePath;
        }

        /// <summary>
        /// Marks every download in Processing or Failed as Failed. It returns true if at least one
        /// matched. OnJobReExecute uses that result to decide whether to post LocalJobFailedEvent,
        /// while OnJobFailure ignores it.
        /// </summary>
        private bool SetUpdateFailed()
        {
            bool res = false;
            appLog.Info("Update failed");
            Job.ResourceList.ForEach(
                (file) =>
                {
                    if (file.Direction == Direction.Download)
                    {
                        if (file.Status == ResourceStatus.Processing || file.Status == ResourceStatus.Failed)
                        {
                            file.Status = ResourceStatus.Failed;
                            res = true;
                        }
                    }
                });
            return res;
        }

        /// <summary>
        /// Removes the backups and writes a status XML for the store path. It then posts the event
        /// that ends the job through OnJobSoftwareUpdateRequired, leaving the updated files in the
        /// store path.
        /// </summary>
        private void SoftwareUpdateRequired(string jobId, string jobName, string profilePath)
        {
            UpdateActionUtil.Instance.DeleteBackupFiles(jobId, jobName);
            UpdateActionUtil.Instance.CreateStatusXml(jobId, profilePath);
            PostEvent(new LocalJobSoftwareUpdateRequiredEvent());
        }

        /// <summary>
        /// Recursively deletes this job's cache folder. The result is only logged, so a failed
        /// delete does not change the job's path.
        /// </summary>
        private void DeleteCurrentJobCache()
        {
            string downloadCachePath = GetJobDownloadCachePath();
            bool res = UpdateActionUtil.Instance.DeleteDirectory(downloadCachePath, true);
            appLog.Info("Deleted download cache for job {0}, res = {1}", Job.JobID, res);
        }

        /// <summary>
        /// Sends a software-reload command through EPCmdProxy and casts its integer result to
        /// EnumSoftwareSpecMatchResult. With both profile paths given, the command becomes message
        /// /send Updater.SoftwareReload.Profile "file" /SrcProfile:"src" /DstProfile:"dst"
        /// /Activation:True or False. Failed is returned only in that two-path form, and
        /// SWSpecUpdateDisabled is returned as is. Every other result, including Failed without
        /// paths, comes back as Equal.
        /// </summary>
        private EnumSoftwareSpecMatchResult SendSoftwareMessage(string filePath, string srcProfilePath = null, string dstProfilePath = null)
        {
            string profilePath = ActivePathHelper.GetConfigPath();
            String output;

            string cmd = @"message /send Updater.SoftwareReload.Profile ""{0}""";
            cmd = string.Format(cmd, filePath);
            if (srcProfilePath != null && dstProfilePath != null)
            {
                cmd = string.Format(@"{0} /SrcProfile:""{1}"" /DstProfile:""{2}"" /Activation:{3}", cmd, srcProfilePath, dstProfilePath, _mode == StateMachineMode.Activation);
            }
            EnumSoftwareSpecMatchResult result = (EnumSoftwareSpecMatchResult)EPCmdProxy.Instance.ExecuteEPCmd(cmd, out output);

            switch (result)
            {
                // Except: the software spec has not been updated to expected version, 
                // if we are updating profile and software version has change, fail the profile update
                case EnumSoftwareSpecMatchResult.Failed:
                    if (srcProfilePath != null && dstProfilePath != null)
                    {
                        appLog.Info("FAILED to Update:User has to complete software update for successful profile update");
                        return result;
                    }
                    break;
                // the software update job is disabled, ignore the job and return
                case EnumSoftwareSpecMatchResult.SWSpecUpdateDisabled:
                    appLog.Info("Software update job is disabled, ignoring the update...");
                    return result;
            }
            appLog.Info("Message sent to Bus plugin for reloading software manager profile for file : {0}", filePath);
            return EnumSoftwareSpecMatchResult.Equal;
        }

        /// <summary>
        /// True only for Profile jobs, ignoring case, that hold a Processing download whose Name is
        /// "Software". It must run after OnJobDownloaded has moved downloads to Processing.
        /// </summary>
        private bool HasSoftwareSpec()
        {
            if (String.Compare(Job.ServiceName, profileJobService, true) == 0)
            {
                foreach (FileManifest file in Job.ResourceList)
                {
                    if (file.Direction == Direction.Download && file.Status == ResourceStatus.Processing && String.Compare(file.Name, softwareService, true) == 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends one software-reload command per matching Software resource, taking the file from
        /// the store path. The last command's result wins: if the first returns Failed and the
        /// second Equal, the result is Equal. Non-Profile jobs return Equal.
        /// </summary>
        private EnumSoftwareSpecMatchResult InformSoftwareManager(string srcProfilePath, string dstProfilePath)
        {
            EnumSoftwareSpecMatchResult ret = EnumSoftwareSpecMatchResult.Equal;
            if (String.Compare(Job.ServiceName, profileJobService, true) == 0)
            {
                Job.ResourceList.ForEach((file) =>
                {
                    if (file.Direction == Direction.Download && file.Status == ResourceStatus.Processing && String.Compare(file.Name, softwareService, true) == 0)
                    {
                        ret = SendSoftwareMessage(Path.Combine(srcProfilePath, file.FileName), srcProfilePath, dstProfilePath);
                    }
                });
            }
            return ret;
        }

        /// <summary>
        /// Returns true only when every download is Processed and at least one upload resource
        /// exists, so jobs without uploads do not enter Uploading.
        /// </summary>
        bool OnJobProcessedUploading(AbstractMobilityEngineEvent evt)
        {
            if (IsJobProcessed())
            {
                return Job.ResourceList.Exists((file) => file.Direction == Direction.Upload);
            }
            return false;
        }

        bool OnJobProcessed(AbstractMobilityEngineEvent evt)
        {
            return IsJobProcessed();
        }

        /// <summary>
        /// Shared handler for download and processing failures. It logs a troubleshooting entry for
        /// the event type, marks downloads Failed and clears the cache. It notifies subscribers
        /// and, in activation mode, undoes activation. It always returns true.
        /// </summary>
        bool OnJobFailure(AbstractMobilityEngineEvent evt)
        {
            if (evt is LocalJobDownloadFailedEvent)
            {
                tsLog.Log(TROUBLESHOOT_LOGLEVEL.ERROR, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", "Downloading of job failed");
            }
            else if (evt is LocalJobProcessingFailedEvent)
            {
                tsLog.Log(TROUBLESHOOT_LOGLEVEL.ERROR, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", "Processing of job failed");
            }
            SetUpdateFailed();
            DeleteCurrentJobCache();
            if (_jobStatusChanged != null)
                _jobStatusChanged(Job, (JobState)CurrentState);

            if (_mode == StateMachineMode.Activation)
            {
                HandleActivationFailure();
            }

            return true;
        }


        /// <summary>
        /// Clears the active profile id and resets the stored activation data only if a principal
        /// was supplied. It then sends the general activation-failure message.
        /// </summary>
        private void HandleActivationFailure()
        {
            ActivePathHelper.SetRegistryActiveProfileId(String.Empty);
            if (_activationDataPrincipal != null)
            {
                AcaRegistryUtil acaReg = new AcaRegistryUtil(this.appLog);
                acaReg.ResetADP();
            }
            string result;
            EPCmdProxy.Instance.SendMessage(Activation, Failed, new[] { "ActivationFailure_General" }, out result);
        }

        /// <summary>
        /// Downloads still in Processing become NeedSoftwareUpdate, so IsJobProcessed and
        /// IsJobFailed both stay false for them. The cache is deleted before subscribers are
        /// notified.
        /// </summary>
        bool OnJobSoftwareUpdateRequired(AbstractMobilityEngineEvent evt)
        {
            appLog.Info("Profile update requires software update");
            Job.ResourceList.ForEach((file) =>
                {
                    if (file.Direction == Direction.Download && file.Status == ResourceStatus.Processing)
                    {
                        file.Status = ResourceStatus.NeedSoftwareUpdate;
                    }
                });
            DeleteCurrentJobCache();
            if (_jobStatusChanged != null)
                _jobStatusChanged(Job, (JobState)CurrentState);
            return true;
        }

        bool OnJobRestart(AbstractMobilityEngineEvent evt)
        {
            jobReExecuteCount = 0;
            return true;
        }

        /// <summary>
        /// Handler for Uploading to Completed. The message results are ignored, and it always
        /// returns true.
        /// </summary>
        bool OnJobUploaded(AbstractMobilityEngineEvent evt)
        {
            Job.ResourceList.ForEach(
                (file) =>
                {
                    // Each transferred upload is announced to its service
                    // ("Updater.Uploaded.<service> <file>").
                    if (file.Direction == Direction.Upload && file.Status == ResourceStatus.Transferred)
                    {
                        string result;
                        EPCmdProxy.Instance.SendMessage(MessageNameUploaded, file.Service, new[] { file.Location }, out result);
                    }
                });
            return true;
        }

        /// <summary>
        /// Returns false for persistent jobs and true otherwise.
        /// </summary>
        bool OnJobTerminating(AbstractMobilityEngineEvent evt)
        {
            return !Job.IsPersistent;
        }

        /// <summary>
        /// Timeout handler for Processing. With the limit at 0, the first call counts 1 and gives
        /// up. It fails the downloads that are Processing or Failed, and posts LocalJobFailedEvent
        /// only if any matched. That branch returns false.
        /// </summary>
        bool OnJobReExecute()
        {
            jobReExecuteCount++;
            bool res = false;
            if (jobReExecuteCount >= MaxJobReExecuteCount)
            {
                appLog.Info("Giving up re-processing downloaded files");
                res = SetUpdateFailed();
                if (res)
                {
                    PostEvent(new LocalJobFailedEvent());
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Callback for the pull task. The manifest and flag are packed into an object array and
        /// handed to PostCallback, and the status change and completion check run inside that
        /// callback. The first download entry that Equals the manifest gets Transferred or Failed
        /// and takes the reported Location. An unmatched manifest is ignored.
        /// </summary>
        public void FileDownloadCompleted(FileManifest fm, bool st)
        {
            SendOrPostCallback callback = delegate(object obj)
            {
                FileManifest file = (obj as Array).GetValue(0) as FileManifest;
                bool st_result = (bool)(obj as Array).GetValue(1);

                int fileIndex = Job.ResourceList.FindIndex(delegate(FileManifest tempFm)
                {
                    return tempFm.Equals(file) && tempFm.Direction == Direction.Download;
                });

                if (fileIndex >= 0)
                {
                    Job.ResourceList[fileIndex].Status = st_result ? ResourceStatus.Transferred : ResourceStatus.Failed;
                    Job.ResourceList[fileIndex].Location = file.Location;
                    CheckJobDownloadCompleted();
                }
            };
            PostCallback(callback, new object[] { fm, st });
        }

        /// <summary>
        /// Upload counterpart of FileDownloadCompleted. It matches the first upload entry, sets
        /// Transferred or Failed and re-checks upload completion. Location is not copied.
        /// </summary>
        public void FileUploadCompleted(FileManifest fm, bool st)
        {
            SendOrPostCallback callback = delegate(object obj)
            {
                FileManifest file = (obj as Array).GetValue(0) as FileManifest;
                bool st_result = (bool)(obj as Array).GetValue(1);
                int fileIndex = Job.ResourceList.FindIndex(delegate(FileManifest tempFm)
                {
                    return tempFm.Equals(file) && tempFm.Direction == Direction.Upload;
                });

                if (fileIndex >= 0)
                {
                    Job.ResourceList[fileIndex].Status = st_result ? ResourceStatus.Transferred : ResourceStatus.Failed;
                    CheckJobUploadCompleted();
                }
            };
            PostCallback(callback, new object[] { fm, st });
        }

        /// <summary>
        /// A restart is posted only from Completed or Terminated. In any other state it is just
        /// logged, so a running job is not re-queued.
        /// </summary>
        public void Restart()
        {
            if (((JobState)CurrentState) == JobState.Completed || ((JobState)CurrentState) == JobState.Terminated)
            {
                PostEvent(new LocalJobRestartEvent());
            }
            else
            {
                appLog.Info("Job is already in process with job id: {0}", Job.JobID);
            }
        }

        /// <summary>
        /// Failed downloads count as still downloading here. CheckJobDownloadCompleted relies on
        /// that to report a failure instead of success.
        /// </summary>
        private bool IsJobDownloading()
        {
            return Job.ResourceList.Exists((tempFm) => (tempFm.Status == ResourceStatus.Transfering || tempFm.Status == ResourceStatus.Failed) && tempFm.Direction == Direction.Download);
        }

        /// <summary>
        /// True when no download resource is outside Transferred. That includes a job with no
        /// download resources.
        /// </summary>
        private bool IsJobDownloaded()
        {
            return !Job.ResourceList.Exists((tempFm) => tempFm.Status != ResourceStatus.Transferred && tempFm.Direction == Direction.Download);
        }

        private bool IsJobDownloadingFailed()
        {
            return Job.ResourceList.Exists((tempFm) => tempFm.Status == ResourceStatus.Failed && tempFm.Direction == Direction.Download);
        }
        /// <summary>
        /// Looks at resources in both directions, so a failed upload also makes OnJobDownloaded
        /// post LocalJobFailedEvent.
        /// </summary>
        private bool IsJobFailed()
        {
            return Job.ResourceList.Exists((tempFm) => tempFm.Status == ResourceStatus.Failed);
        }
        private bool IsJobProcessing()
        {
            return Job.ResourceList.Exists((tempFm) => tempFm.Status == ResourceStatus.Processing && tempFm.Direction == Direction.Download);
        }

        /// <summary>
        /// True when no download resource is outside Processed. An upload-only job, or an empty
        /// list, therefore counts as processed straight away.
        /// </summary>
        private bool IsJobProcessed()
        {
            return !Job.ResourceList.Exists((tempFm) => tempFm.Status != ResourceStatus.Processed && tempFm.Direction == Direction.Download);
        }

        private bool IsJobUploading()
        {
            return Job.ResourceList.Exists((tempFm) => (tempFm.Status == ResourceStatus.Transfering || tempFm.Status == ResourceStatus.Failed) && tempFm.Direction == Direction.Upload); ;
        }

        private bool IsJobUploaded()
        {
            return !Job.ResourceList.Exists((tempFm) => tempFm.Status != ResourceStatus.Transferred && tempFm.Direction == Direction.Upload);            
        }

        /// <summary>
        /// Example: with A Transferred and B Transfering, it does nothing and waits. With A Failed
        /// and B Transferred, IsJobDownloading is true and a download has failed, so
        /// LocalJobDownloadFailedEvent is posted. With both Transferred, LocalJobDownloadedEvent is
        /// posted.
        /// </summary>
        private void CheckJobDownloadCompleted()
        {
            if (!IsJobDownloading())
            {
                PostEvent(new LocalJobDownloadedEvent());
            }
            else
            {
                if (IsJobDownloadingFailed())
                {
                    PostEvent(new LocalJobDownloadFailedEvent());
                }
            }
        }

        private void CheckJobFileProcessingCompleted()
        {
            if (IsJobProcessed())
            {
                PostEvent(new LocalJobExecutedEvent());
            }
        }

        /// <summary>
        /// Posts LocalJobUploadedEvent once no upload is Transfering or Failed. A Failed upload
        /// therefore keeps the job in Uploading.
        /// </summary>
        private void CheckJobUploadCompleted()
        {
            if (!IsJobUploading())
            {
                PostEvent(new LocalJobUploadedEvent());
            }
        }

        /// <summary>
        /// Notifies JobTerminated subscribers, then drops both handler lists before the base
        /// terminates, so later status changes reach no one.
        /// </summary>
        public override void Terminate()
        {
            if (_jobStateMachineTerminated != null)
            {
                _jobStateMachineTerminated(this);
            }
            _jobStateMachineTerminated = null;
            _jobStatusChanged = null;
            base.Terminate();
        }
    }
}
