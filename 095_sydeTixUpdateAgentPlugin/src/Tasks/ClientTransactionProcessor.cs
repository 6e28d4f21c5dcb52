/*
 * Polls an update server for jobs, turns each job into a JobStateMachine, and moves that job's
 * files through a shared push task (uploads) and pull task (downloads). Continue is the periodic
 * entry point: it reloads the service definition when needed, then builds a job-request URL from
 * client variables, downloads the job list plus whitelist and blacklist data, and starts a state
 * machine for each job not already running. Several flags are shared between caller threads,
 * posted callbacks and a background retry thread. _jobPollingPaused gates polling,
 * _updateRequested marks a manual request and decides whether toasts appear, and _retryUpdatePoll
 * lets a resume or manual request cancel a pending ten-minute retry. Activation, provisioning and
 * server-sent job files take a separate path that wires only the pull task and the OnDial
 * handlers.
 */
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.Localizer;
using sydeTix.Logger;
using sydeTix.EngineDefinitions;
using sydeTix.EPcmdHelper;
using sydeTix.StateMachine;
using sydeTix.UpdateAgent.Plugin.ClientTransactions;
using sydeTix.UpdateAgent.Plugin.Tasks.FileTransfers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Net;
using System.Xml;
using sydeTix.UpdateAgent.Plugin.BrownList;

namespace sydeTix.UpdateAgent.Plugin.Tasks
{
    /// <summary>
    /// One shared instance per process, reached through Instance. Work that touches shared state is
    /// handed to the base task through PostCallback or SendCallback, and ContinueNow asks the base
    /// loop to run Continue again without waiting out SleepInterval.
    /// </summary>
    public class ClientTransactionProcessor : MobilityEngineTask
    {
        /// <summary>
        /// Root folder under the common application data folder. GetProfileDirectory places each
        /// profile's folder directly beneath it.
        /// </summary>
        private static readonly string ProfilesHomeDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NGC\\Open Mobile\\Profiles\\");

        public const string ServiceFileName = "ServiceInterface.xml";
        public const string ServiceXSDFileName = "ServiceInterface.xsd";

        public const string SignaturesFileName = "Signatures.xml";
        public const string ProfileFile = "Profile.xml";
        /// <summary>
        /// XPath expressions for the bundle name and version inside a profile document.
        /// </summary>
        public const string ProfileName = "//TargetBundle/Name";
        public const string ProfileVersion = "//TargetBundle/Version";
        /// <summary>
        /// Element name that SetProfileMode looks up in Profile.xml. Only the first match is
        /// rewritten.
        /// </summary>
        public const string ProfileStatus = "Status";

        /// <summary>
        /// Category strings passed to every troubleshooting log entry. Only the update category is
        /// used in this class.
        /// </summary>
        public const string TSCategoryForUpdate = "PROFILE UPDATE";
        public const string TSCategoryForSQM = "SQM";

        /// <summary>
        /// Lock object for the double-checked creation in Instance. _instance is volatile so a
        /// thread that skips the lock still sees a fully assigned reference.
        /// </summary>
        private static object _instanceLock = new object();
        private static volatile ClientTransactionProcessor _instance;

        /// <summary>
        /// Version strings keyed by caller-chosen names. RegisterVersion writes them under a lock
        /// on the dictionary itself.
        /// </summary>
        private Dictionary<string, string> _versionDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Starts as an empty service so the first LoadServiceConfig can read a ClientId from it.
        /// After that it is replaced by each successful load.
        /// </summary>
        private UpdateService _updateService = new UpdateService();

        // Updates will be checked after 10 minutes when update is failed
        private const int RetryUpdateDelay = (10 * 60 * 1000);
        /// <summary>
        /// True only while a user-requested update is in progress. It labels the run as manual in
        /// the log and is the sole switch that lets DisplayToastMessage show a toast. Every
        /// terminal outcome resets it to false.
        /// </summary>
        private volatile bool _updateRequested;
        /// <summary>
        /// When set, the next Continue reloads the service definition and restarts the transfer
        /// tasks. It is cleared only after a reload finishes without throwing.
        /// </summary>
        private volatile bool _reloadConfig = false;
        /// <summary>
        /// Both transfer tasks are shared by all jobs. Each job subscribes its completion handlers
        /// to them, and the termination handlers unsubscribe those same handlers.
        /// </summary>
        private PushFilesTask _pushTask = new PushFilesTask();
        private PullFilesTask _pullTask = new PullFilesTask();
        private AppLog _log = new AppLog("`UA: ", true);
        /// <summary>
        /// Writes the PROFILEUPDATE_* entries under TSCategoryForUpdate.
        /// </summary>
        private TSLogger _troubleShootLog = new TSLogger();

        /// <summary>
        /// Starts true, so Continue fetches no jobs until Resume, GetUpdates or a timed-out retry
        /// clears it.
        /// </summary>
        private volatile bool _jobPollingPaused = true;

        /// <summary>
        /// Wait handle for the pending retry thread. Setting it wakes that thread early without
        /// running an update. It is nulled whenever a retry is cancelled or finished, so a null
        /// value means no retry is pending.
        /// </summary>
        private AutoResetEvent _retryUpdatePoll;
        private Thread _hRetryUpdateThread;
        /// <summary>
        /// Marks that InitiateRetryUpdate has started a retry thread. OnResume and GetUpdates clear
        /// it when they cancel the wait.
        /// </summary>
        private bool _retryInitiated = false;

        /// <summary>
        /// Bit masks passed to Updates.ReadUpdateFlag. 0x2 controls profile updates and 0x1
        /// controls directory updates.
        /// </summary>
        private static int ProfileUpdateDisabledMask = 0x2;
        private static int DirectoryUpdateDisabledMask = 0x1;

        /// <summary>
        /// Read on each access rather than cached, so a flag change applies to the next job list.
        /// IsJobTypePermitted consults it for "Profile" jobs.
        /// </summary>
        private bool ProfileUpdateDisabled
        {
            get
            {
                return Updates.ReadUpdateFlag(ProfileUpdateDisabledMask);
            }
        }

        /// <summary>
        /// Reads bit 0x1 through the same flag reader used for profile updates.
        /// </summary>
        private bool DirectoryUpdateDisabled
        {
            get
            {
                return Updates.ReadUpdateFlag(DirectoryUpdateDisabledMask);
            }
        }
        #region Constructor and Public methods
        /// <summary>
        /// Protected so that instances come from Instance. It passes the task name to the base
        /// task.
        /// </summary>
        protected ClientTransactionProcessor()
            : base("ClientTransactionProcessor")
        {
        }

        /// <summary>
        /// Double-checked lazy creation. The unlocked test avoids taking the lock once the instance
        /// exists, and the second test inside the lock stops two racing callers from each creating
        /// one.
        /// </summary>
        public static ClientTransactionProcessor Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ClientTransactionProcessor();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Nothing is set up here. Configuration is loaded lazily by Continue when _updateService
        /// has no job-request URLs.
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// Does not change state directly. It queues OnPause through the base task's callback
        /// mechanism, so the flag changes in order with the other posted work.
        /// </summary>
        public void Pause()
        {
            _log.Info("Pause Job Processor");
            SendOrPostCallback cb = delegate(Object obj) 
            {
                OnPause();
            };
            PostCallback(cb, null);
        }

        /// <summary>
        /// Queued the same way as Pause, so a Pause followed by a Resume takes effect in that
        /// order.
        /// </summary>
        public void Resume()
        {
            _log.Info("Resuming Job Processor");
            SendOrPostCallback cb = delegate(Object obj) 
            {
                OnResume();
            };
            PostCallback(cb, null);
        }
        #endregion
        #region Private/Internal/Continue methods
        /// <summary>
        /// Stops Continue from fetching jobs. Jobs already started and the transfer tasks keep
        /// running.
        /// </summary>
        private void OnPause()
        {
            try
            {
                _jobPollingPaused = true;
            }
            catch (Exception ex)
            {
                _log.Error("Exception in job pause processing: {0}, {1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears the pause and any retry mark, refreshes the push task, cancels a pending retry
        /// wait, and then asks for an immediate Continue so polling restarts right away.
        /// </summary>
        private void OnResume()
        {
            try
            {
                _jobPollingPaused = false;
                _retryInitiated = false;
                // Restart the push/pull tasks after a client activation/migration.
                if (_pushTask != null)
                {
                    // Re-reads the push task's upload setup after activation or migration has
                    // changed the active profile.
                    _pushTask.Refresh();
                }

                if (_retryUpdatePoll != null)
                {
                    // Setting the event makes the waiting retry thread return with index 0, not
                    // the timeout value, so it ends without polling. Nulling the field marks that
                    // no retry is pending.
                    _retryUpdatePoll.Set();
                    _retryUpdatePoll = null;
                    _log.Info("Retry update timer is stopped");
                }

                ContinueNow();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to resume job processing: {0}, {1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces _updateService with the definition read from the active config path and derives
        /// SleepInterval from it. The client id is kept across reloads: if the new file has no id,
        /// the previous id is reused, and a new GUID is generated only when neither has one.
        /// </summary>
        private void LoadServiceConfig()
        {
            string oldClientId = string.Empty;

            if (_updateService != null)
            {
                oldClientId = _updateService.ClientId;
            }

            // UpdateService.Load returns null when the file cannot be read, and the next block
            // handles that case.
            _updateService = UpdateService.Load(Path.Combine(ActivePathHelper.GetConfigPath(), ServiceFileName));

            if (_updateService == null)
            {
                // Shortens the poll interval to 10 seconds so a missing config is retried soon.
                // The exception goes back to Continue, which logs it and posts another Continue.
                SleepInterval = 10000;
                // Unable to retrieve the config file. Set sleep timer to 10 seconds and throw exception.
                throw new Exception(String.Format("Config file {0} is missing", Path.Combine(ActivePathHelper.GetConfigPath(), ServiceFileName)));
            }

            // _updateService.ScanPeriod is defined in seconds
            SleepInterval = _updateService.ScanPeriod * 1000;

            // Example: the first load after start-up sees the empty initial service, so
            // oldClientId is empty and a GUID is created. A later reload of a file without an id
            // inherits that GUID, so the server keeps seeing the same id.
            if (string.IsNullOrEmpty(_updateService.ClientId))
            {
                if (string.IsNullOrEmpty(oldClientId))
                {
                    _updateService.ClientId = Guid.NewGuid().ToString();
                }
                else
                {
                    _updateService.ClientId = oldClientId;
                }
            }
        }

        /// <summary>
        /// Re-queues files left in the upload cache, then clears the download cache. Continue calls
        /// it after each successful config reload.
        /// </summary>
        private void CleanupCache()
        {
            _log.Info("Cleanup UploadCache.");
            // Load cache paths from both old and new installations of mobilty client.
            UploadUpdateCache();

            _log.Info("Cleanup downloadcache.");
            // Cleanup download path from both the installations
            UpdateActionUtil.Instance.CleanDownloadCache();
        }

        /// <summary>
        /// Re-pushes every file found in the per-service subfolders of all known upload-cache
        /// roots. The folder name carries the service name after "._.", the same layout that
        /// UploadFile creates. It returns false if anything throws, and files already queued before
        /// the failure stay queued.
        /// </summary>
        private bool UploadUpdateCache()
        {
            bool retValue = true;

            try
            {
                if (!Directory.Exists(ActivePathHelper.GetUploadCachePath()))
                {
                    Directory.CreateDirectory(ActivePathHelper.GetUploadCachePath());
                }

                List<string> dirs = new List<string>();

                // Load cache paths from both old and new installations of mobilty client.
                foreach (string path in ActivePathHelper.GetAllUploadCachePath())
                {
                    _log.Info("Detecting upload cache directory: " + path);
                    // GetDirectories returns full paths. Path.Combine returns its second argument
                    // unchanged when that argument is rooted, so pathDir below is simply the found
                    // folder.
                    dirs.AddRange(Directory.GetDirectories(path));
                }

                // Sorting the full paths gives a fixed processing order, grouped by cache root.
                dirs.Sort();

                foreach (string dir in dirs)
                {
                    string pathDir = Path.Combine(ActivePathHelper.GetUploadCachePath(), dir);
                    string serviceName = string.Empty;

                    // Example: a folder ending in "2024-03-07-9015500._.Profile" splits into two
                    // parts, and "Profile" is the service. A folder without the separator gives
                    // one part and is skipped.
                    string[] vals = dir.Split(new string[] { "._." }, StringSplitOptions.None);

                    if (vals.Length > 1)
                    {
                        serviceName = vals[1];
                    }

                    if (!string.IsNullOrEmpty(serviceName))
                    {
                        // <Profile._.Profile>
                        string[] files = Directory.GetFiles(pathDir);

                        foreach (string file in files)
                        {
                            // copyFile is false because the file already sits in the cache, so it
                            // is queued in place rather than copied again.
                            UploadFile(serviceName, Path.Combine(pathDir, file), false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to load upload cache {0} {1}", ex.Message, ex.StackTrace);
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Builds the query string appended to the first job-request URL. id and profileID are
        /// required, and the other parameters are added only when their client variables are set.
        /// Example with only the required values and no spec file:
        /// "?id=abc&amp;profileid=p1&amp;softwarespec=om.1&amp;acceptszip=true".
        /// </summary>
        private string GetJobsRequestUrlParams()
        {
            string jobRequestUrlParams = "?id=" + Uri.EscapeDataString(_updateService.ClientId);

            string value = EPCmdProxy.Instance.ReadVariable("profileID");

            if (string.IsNullOrEmpty(value))
            {
                // InitializeAndRunJobs catches this, reports the update as failed and schedules a
                // retry.
                throw new InvalidDataException("Profile ID is null or empty");
            }

            // Lower-casing the literal key at the invariant culture turns the variable name into
            // the query key "profileid".
            jobRequestUrlParams += "&" + "profileID".ToLower(CultureInfo.InvariantCulture) + "=" + Uri.EscapeDataString(value);

            value = EPCmdProxy.Instance.ReadVariable("directoryID");

            // directoryID and policyID are appended as they are, with no key and no escaping, so
            // the stored value must already be a complete "key=value" fragment. The literal
            // "false" means the parameter is left out.
            if (!string.IsNullOrEmpty(value) && (value != "false"))
            {
                jobRequestUrlParams += "&" + value;
            }

            value = EPCmdProxy.Instance.ReadVariable("test");

            // The test flag is sent only as "test=true". Any other value, including "false" set by
            // SetProfileMode, adds nothing.
            if (!string.IsNullOrEmpty(value) && (value == "true"))
            {
                jobRequestUrlParams += "&" + "test".ToLower(CultureInfo.InvariantCulture) + "=" + value;
            }

            // The CRC of the software spec file tells the server which software the client has. An
            // empty result, meaning no file or an error, falls back to the fixed "om.1" value.
            value = GetChecksum();

            if (!string.IsNullOrEmpty(value))
            {
                jobRequestUrlParams += "&softwarespec=" + value;
            }
            else
            {
                // Sending 'om.1' as checksum when no checksum is been set
                jobRequestUrlParams += "&softwarespec=om.1";
            }

            // Treated like directoryID: a verbatim fragment, skipped when empty or "false".
            value = EPCmdProxy.Instance.ReadVariable("policyID");

            if (!string.IsNullOrEmpty(value) && (value != "false"))
            {
                jobRequestUrlParams += "&" + value;
            }

            // Appended with its key but without escaping.
            value = EPCmdProxy.Instance.ReadVariable("fhisv2");

            if (!string.IsNullOrEmpty(value))
            {
                jobRequestUrlParams += "&fhisv2=" + value;
            }

            // Server is expected to give us a zip back by default.
            jobRequestUrlParams += "&acceptszip=true";

            return jobRequestUrlParams;
        }

        /// <summary>
        /// Runs on each scheduler tick or ContinueNow. A deactivated client returns at once and
        /// skips base.Continue. Otherwise the call either reloads configuration and posts another
        /// Continue, or, when the config is usable, polls for jobs.
        /// </summary>
        public override void Continue()
        {
            EnumActivationState asv;

            // The activation state from the out parameter is not used further here.
            if (ActivePath.IsDeactivated(out asv))
            {
                return;
            }

            // A reload is needed when one was requested or when there is no job-request URL to
            // poll. Any one of these conditions is enough.
            if (_reloadConfig || (_updateService == null) || (_updateService.JobsRequest == null) || (_updateService.JobsRequest.URLs == null) || (_updateService.JobsRequest.URLs.Count <= 0))
            {
                // We want to give time to configuration service to restore config files if any.
                // We had an issue where we did not get the complete configuration if UA was
                // not late "enough" in Continue
                Thread.Sleep(1000);

                try
                {
                    // Everything after this call is skipped if loading throws, so the transfer
                    // tasks are not restarted against a missing config and _reloadConfig stays
                    // set.
                    LoadServiceConfig();

                    // Reload the download/upload directories since we have loaded a new service definition
                    _pushTask.Start();
                    _pullTask.Start();

                    // Clean the update/download cache
                    CleanupCache();

                    // Cleared only after the tasks and cache were refreshed, so a failure part-way
                    // through causes another full reload on the next Continue.
                    _reloadConfig = false;

                    // Reload the update action config
                    UpdateActionUtil.Instance.LoadConfig();
                }
                catch (Exception ex)
                {
                    _log.Info("Failed to reload configuration: {0}, {1}", ex.Message, ex.StackTrace);
                }

                // Call ourselves in few secs when we can get the config file properly loaded (from ConfigurationManager)
                // If we reload the config file right here, ConfigurationManager might have changed add the properties...
                SendOrPostCallback cb = delegate(object o)
                {
                    ContinueNow();
                };

                // Posted whether the reload worked or not. If it worked, the next Continue finds
                // URLs and polls; if not, it tries the reload again.
                PostCallback(cb, null);
            }
            else
            {
                // A manual request comes from GetUpdates. Scheduled ticks and timed-out retries
                // leave the flag false.
                if (_updateRequested == true)
                {
                    _log.Info("Update Type: Manual");
                }
                else
                {
                    _log.Info("Update Type: Auto");
                }

                // This and the next toast appear only for manual requests, because
                // DisplayToastMessage checks _updateRequested. Both are always logged.
                this.DisplayToastMessage("UpdatesRequested", "Updates requested", EPCmdProxy.ToastUIIcon.Information);

                // While paused, polling is skipped and base.Continue simply waits for the next
                // tick.
                if (_jobPollingPaused == false)
                {
                    this.DisplayToastMessage("RetrievingUpdates", "Retrieving available updates", EPCmdProxy.ToastUIIcon.Information);

                    InitializeAndRunJobs();
                }
                else
                {
                    _log.Info("Internet connection may not be available");
                }
            }

            base.Continue();
        }

        /// <summary>
        /// Checks connectivity, requests the job list and both brown-list documents, appends a
        /// brown-list job if any of its files need downloading, and starts the jobs. Each failure
        /// shows a failed toast before clearing _updateRequested, because the toast is shown only
        /// while that flag is still true, and then schedules a ten-minute retry.
        /// </summary>
        private void InitializeAndRunJobs()
        {
            // Reference it to work around linker issues when constructing a web client
            // from other namespaces.
            using (WebClient hWebClient = new WebClient())
            {
                try
                {
                    // Asks the connection manager through an EPCmd command. A failed command
                    // counts as offline.
                    if (IsInternetAvailable() == false)
                    {
                        _log.Info("Client may not be connected or Internet connection may not be available.");
                        this.DisplayToastMessage("UpdateFailed", "Update failed", EPCmdProxy.ToastUIIcon.Error);
                        _updateRequested = false;
                        _troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, TSCategoryForUpdate, "PROFILEUPDATE_UPDATE_ERROR", "Client may not be connected or Internet connection may not be available.");
                        // Connection is down at this moment. We will try to check for updates after 10 minutes
                        InitiateRetryUpdate();
                        return;
                    }

                    string url = string.Empty;
                    // Both brown-list URLs are looked up before the job URL so their downloads can
                    // follow the job-list download.
                    string whiteListUrl = BrownListHelper.Instance.GetDownloadURL(BrownListHelper.EnumListType.WhiteList);
                    string blackListUrl = BrownListHelper.Instance.GetDownloadURL(BrownListHelper.EnumListType.BlackList);

                    try
                    {
                        // Index 0 is always used. Continue only reaches here when the URL list has
                        // at least one entry. Parameter-building errors such as a missing profile
                        // ID land in this catch.
                        url = _updateService.JobsRequest.URLs[0] + GetJobsRequestUrlParams();
                    }
                    catch (Exception ex)
                    {
                        _log.Info("Failed to retrieve job request URL: {0}",ex.Message);
                        this.DisplayToastMessage("UpdateFailed", "Update failed", EPCmdProxy.ToastUIIcon.Error);
                        _troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, TSCategoryForUpdate, "PROFILEUPDATE_UPDATE_ERROR", "Failed to retrieve job request URL : "+ ex.Message);
                        _updateRequested = false;
                        // Since URL failure indicates issue with internet connection, we will try to check for updates after 10 minutes
                        InitiateRetryUpdate();

                        return;
                    }

                    _log.Info("Loading jobs from url: " + url);

                    string response = string.Empty;
                    string whiteListResponse = string.Empty;
                    string blackListResponse = string.Empty;
                    try
                    {
                        // The three downloads run in order, so a WebException on the job list also
                        // skips both brown-list downloads, leaving them empty.
                        response = HttpTransferImpl.Instance.DownloadString(url);                                                
                        whiteListResponse = HttpTransferImpl.Instance.DownloadString(whiteListUrl);
                        blackListResponse = HttpTransferImpl.Instance.DownloadString(blackListUrl);
                    }
                    catch (WebException we)
                    {
                        // Only a WebException is absorbed here, and the empty-response check below
                        // turns it into a failure. Other exceptions go to the outer catch.
                        _log.Info(we);
                    }                    

                    // An empty job list is treated as a failed request, and none of the brown-list
                    // data is used.
                    if (string.IsNullOrEmpty(response))
                    {
                        this.DisplayToastMessage("UpdateFailed", "Update failed", EPCmdProxy.ToastUIIcon.Error);
                        _log.Info("Not able to reach server or proxy credentials may be required.");
                        _updateRequested = false;
                        _troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, TSCategoryForUpdate, "PROFILEUPDATE_UPDATE_ERROR", "Not able to reach server or proxy credentials may be required.");
                        // Since URL failure indicates issue with internet connection, we will try to check for updates after 10 minutes
                        InitiateRetryUpdate();

                        return;
                    }

                    // Parsing errors go to the outer catch, which reports the server as
                    // unavailable and schedules a retry.
                    JobsResponse jobResponse = JobsResponse.Load(response);
                    string[] brownListStringValues = { whiteListResponse, blackListResponse };
                    // The server's jobs and the brown-list job are started together, so the
                    // brown-list job is counted and deduplicated like any other.
                    AppendBrownlistJob(ref jobResponse, brownListStringValues);
                    RunJobs(jobResponse);
                }
                catch (Exception ex)
                {
                    this.DisplayToastMessage("UpdateServerUnavailable", "Update server unavailable", EPCmdProxy.ToastUIIcon.Information);
                    _updateRequested = false;
                    _log.Error("Exception caught when requesting jobs {0} {1}", ex.Message, ex.StackTrace);
                    _log.Error(ex);
                    _troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, TSCategoryForUpdate, "PROFILEUPDATE_UPDATE_ERROR", "Update server unavailable");
                    // We will try to check for updates after 10 minutes
                    InitiateRetryUpdate();
                }
            }
        }

        /// <summary>
        /// jsonArray[0] holds the whitelist response and jsonArray[1] the blacklist response. Both
        /// helper calls add their manifests to one shared list, and a single job carries all of
        /// them.
        /// </summary>
        private void AppendBrownlistJob(ref JobsResponse response, string[] jsonArray)
        {
            List<FileManifest> fileManifestArray = new List<FileManifest>();
            
            // Each call reports whether its list needs downloading. Manifests are added to the
            // shared list by reference.
            bool isWhitelistDownload = BrownListHelper.Instance.GetDownloadFileManifests("whitelist", jsonArray[0], ref fileManifestArray);
            bool isBlackListDownload = BrownListHelper.Instance.GetDownloadFileManifests("blacklist", jsonArray[1], ref fileManifestArray);
            
            // No manifests means no job, whatever the two flags report.
            if (fileManifestArray.Count == 0)
            {
                _log.Info("no brownlist update available as of now");
            }
            else if (isWhitelistDownload || isBlackListDownload)
            {
                Job jobInfo = new Job();
                jobInfo.ServiceName = "Brownlist";
                // The job id is fixed, so RunJobs sees a brown-list job that is still running as
                // already running and does not start a second one.
                jobInfo.JobID = "{48AA1422-7741-4CD3-8649-309F94AA1EDA}";    
                /// .. populate list of resource to download
                jobInfo.ResourceList.AddRange(fileManifestArray);
                /// ... add to the job list
                response.Jobs.Add(jobInfo);
                _log.Info("added brownlist Job (ID:{0}) for update", jobInfo.JobID);
            }
        }

        /// <summary>
        /// Starts a state machine for each permitted job that is not already running, then reports
        /// the outcome. New jobs take priority in the message, queued duplicates come next, and "no
        /// updates" is last. Example: three permitted jobs, one already running, give jobsRunning 2
        /// and the message "Downloading 2 update(s)".
        /// </summary>
        private void RunJobs(JobsResponse response)
        {
            uint jobsRunning = 0;
            uint jobsAlreadyRunning = 0;

            foreach (Job job in response.Jobs)
            {
                _log.Info("Downloaded job {0} from the update server", job.JobID);

                if (IsJobTypePermitted(job))
                {
                    // The manager's shared list of job machines. Jobs are matched by JobID, so the
                    // same job sent again while its machine exists is only counted.
                    List<JobStateMachine> jobTasks = StateMachineManager.Get<JobStateMachine>();
                    int jobIndex = jobTasks.FindIndex(delegate(JobStateMachine toJob)
                    {
                        return job.JobID == toJob.Job.JobID;
                    });

                    // A duplicate does not change the running machine; it only counts toward the
                    // "queued" message.
                    if (jobIndex >= 0)
                    {
                        ++jobsAlreadyRunning;
                        continue;
                    }

                    // The machine is added to the shared list before it starts, so a job list that
                    // arrives while it is starting finds it.
                    JobStateMachine jobTask = new JobStateMachine(job, StateMachineMode.Default, null);

                    jobTasks.Add(jobTask);

                    // The job receives completion events for every transfer on the shared tasks.
                    // OnJobTerminated removes these two subscriptions.
                    _pushTask.TransferCompleted += new FileTransferCompleted(jobTask.FileUploadCompleted);
                    _pullTask.TransferCompleted += new FileTransferCompleted(jobTask.FileDownloadCompleted);

                    // OnJobStatusChanged drives the user-facing progress messages for
                    // server-polled jobs.
                    jobTask.JobStatusChanged += this.OnJobStatusChanged;
                    jobTask.JobTerminated += this.OnJobTerminated;

                    // Start job task
                    jobTask.Start();

                    ++jobsRunning;
                }
            }

            // The details section is updated for every run, but the toast appears only for a
            // manual request.
            if (jobsRunning > 0)
            {
                string resourceValue = EPCmdProxy.Instance.GetResource("DownloadingUpdates", "Downloading {0} update(s)");
                String DownloadingUpdate = String.Format(resourceValue, jobsRunning);
                ShowInDetailsSection(DownloadingUpdate);

                this.DisplayToastMessage(String.Format(resourceValue, jobsRunning), EPCmdProxy.ToastUIIcon.Information);
                _troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, TSCategoryForUpdate, "PROFILEUPDATE_UPDATE_AVAILABLE");
            
            }
            else if (jobsAlreadyRunning > 0)
            {
                // Every permitted job was already running.
                string UpdateQueued = EPCmdProxy.Instance.GetResource("UpdateQueued", "The update has been queued.");    
                this.DisplayToastMessage(UpdateQueued, EPCmdProxy.ToastUIIcon.Information);
                _troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, TSCategoryForUpdate, "PROFILEUPDATE_UPDATE_QUEUED");
            }
            else
            {
                // Also reached when every job was refused by IsJobTypePermitted. _updateRequested
                // is cleared only in this branch, because the other branches wait for job status
                // changes to finish the request.
                _troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, TSCategoryForUpdate, "PROFILEUPDATE_NO_UPDATE_AVAILABLE");
              
                ShowInDetailsSection(EPCmdProxy.Instance.GetResource("NoUpdatesAvailable", "No updates available"));
                this.DisplayToastMessage("NoUpdatesAvailable", "No updates available", EPCmdProxy.ToastUIIcon.Information);
                _updateRequested = false;
            }
        }   

        /// <summary>
        /// Only "Profile" jobs can be refused, when the profile-update-disabled flag is set. All
        /// other service names, "Directory" included, are accepted.
        /// </summary>
        private bool IsJobTypePermitted(Job j)
        {
            bool jobRequestSupported = false;

            switch (j.ServiceName)
            {
                case "Profile":
                    jobRequestSupported = !ProfileUpdateDisabled;
                    break;
                case "Directory":
                    jobRequestSupported = true;
                    break;
                default:
                    jobRequestSupported = true;
                    break;
            }

            return jobRequestSupported;
        }

        /// <summary>
        /// Public entry point. It always copies the file into the upload cache before queuing it.
        /// </summary>
        public bool UploadFile(string service, string filePath)
        {
            return UploadFile(service, filePath, true);
        }

        /// <summary>
        /// Finds an upload manifest for the service, points a copy of it at the file, and queues it
        /// on the push task. Running jobs are searched first. The service definition is the
        /// fallback, matched by service name only and then marked as an upload. Returns false for
        /// empty arguments, no config, an unknown service, a missing source file or a failed copy.
        /// </summary>
        private bool UploadFile(string serviceName, string filePath, bool copyFile)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                _log.Info("Service name is null or empty");
                return false;
            }

            if (string.IsNullOrEmpty(filePath))
            {
                _log.Info("Filepath is null or empty");
                return false;
            }

            if (_updateService == null)
            {
                return false;
            }

            // Trimmed so that a service name with padding from a caller still matches a manifest's
            // Service.
            string service = serviceName.Trim();

            _log.Info("Pushing file {0} to service {1}", filePath, service);

                        
            // Upload manifests inside running jobs come before the static service definition, so a
            // job can override where a service's files go.
            List<JobStateMachine> jobTasks = StateMachineManager.Get<JobStateMachine>();
           
            
            FileManifest foundManifest = null;
            if (jobTasks != null)
            {
                _log.Info("Push service jobTasks count {0}", jobTasks.Count);
                foreach (var jobTask in jobTasks)
                {
                    if (jobTask.Job != null)
                    {
                        _log.Info("Push service : jobTask Resource list count {0}", jobTask.Job.ResourceList.Count);
                    }
                    else
                    {
                        _log.Info("Push service : jobTask.Job is null");
                    }

                    foreach (FileManifest item in jobTask.Job.ResourceList)
                    {
                        _log.Info("Push service : fileManifest configured service name:[{0}] expected service name :[{1}] direction:[{2}]", item.Service, service, item.Direction);
                        // Matched by exact, case-sensitive service name, and only for upload
                        // manifests.
                        if ((item.Service == service) && (item.Direction == Direction.Upload))
                        {
                            _log.Info("Push service definition found in job {0}", jobTask.Job.JobID);
                            // Cloned so that setting Location affects only this upload and not the
                            // manifest shared by the job.
                            foundManifest = (item.Clone() as FileManifest);
                            foundManifest.Location = filePath;
                            break;
                        }
                    }
                }
            }

            // Fallback lookup in the loaded service definition.
            if (foundManifest == null)
            {
                foreach (FileManifest item in _updateService.ResourceList)
                {
                    if (item.Service == service)
                    {
                        _log.Info("Push service definition found");
                        foundManifest = (item.Clone() as FileManifest);
                        // Direction is forced to Upload because the definition entry is matched by
                        // service alone.
                        foundManifest.Direction = Direction.Upload;
                        foundManifest.Location = filePath;
                        break;
                    }
                }
            }
            else
            {
                _log.Info("Push service manifestCopy is null");
            }

            if (foundManifest == null)
            {
                _log.Error("Push service {0} not found", service);
                return false;
            }

            // With copying, the queued manifest points at the cached copy rather than the caller's
            // file.
            if (copyFile == true)
            {
                string dir = Path.GetDirectoryName(filePath);
                string fileName = Path.GetFileName(filePath);

                if (!File.Exists(filePath))
                {
                    _log.Error("Push service File not found {0}", filePath);
                    return false;
                }

                DateTime ts = File.GetLastWriteTime(filePath);

                // The folder name is the file's last-write date, its time of day in milliseconds,
                // "._." and the service. Example: a file last written at 02:30:15.500 for service
                // Profile goes to "yyyy-MM-dd-9015500._.Profile". UploadUpdateCache splits on the
                // same separator to recover the service.
                string destDir = Path.Combine(ActivePathHelper.GetUploadCachePath(), string.Format("{0}-{1:00}-{2:00}-{3}._.{4}", ts.Year, ts.Month, ts.Day, ts.TimeOfDay.TotalMilliseconds, service));
                try
                {
                    // Copy the file to upload cache first, the reason is when main
                    // app copies the files it may be in the middle of writing the files
                    // Making a copy allows them to write, we process the files atomically
                    if (!Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }

                    // Overwrites a file of the same name in that folder, so writing the same file
                    // again with the same timestamp replaces the earlier copy.
                    File.Copy(filePath, Path.Combine(destDir, fileName), true);
                    Logic.Assert(foundManifest != null, "Manifest must not be null");
                    foundManifest.Location = Path.Combine(destDir, fileName);
                    _pushTask.AddFile(foundManifest);
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to copy file {0} from {1} to {2}: {3}, {4}", fileName, dir, destDir, ex.Message, ex.StackTrace);
                    return false;
                }
            }
            else
            {
                // Cache files re-queued by UploadUpdateCache are pushed from where they are.
                _pushTask.AddFile(foundManifest);
            }

            return true;
        }

        /// <summary>
        /// Loads a server-sent job file. If a machine with the same JobID exists, its job is
        /// updated and restarted. Otherwise a new machine is created that listens only to the pull
        /// task and reports through the OnDial handlers. Returns false on any exception, including
        /// a file that fails to load.
        /// </summary>
        public bool DownloadJob(string filePath)
        {
            try
            {
                // This is a job requested by the server
                Job job = Job.Load(filePath);

                /// have we processed this job before?
                List<JobStateMachine> jobTasks = StateMachineManager.Get<JobStateMachine>();
                // Same JobID match as RunJobs.
                int jobIndex = jobTasks.FindIndex(delegate(JobStateMachine toJob)
                {
                    return job.JobID == toJob.Job.JobID;
                });

                if (jobIndex >= 0)
                {
                    Console.WriteLine("JobIndex >= 0");
                    // ... yes, so update and restart
                    jobTasks[jobIndex].Job.CopyFrom(job);
                    jobTasks[jobIndex].Restart();
                }
                else
                {
                    Console.WriteLine("JobIndex !>= 0");
                    
                    // ... no, so add the new job
                    JobStateMachine jobTask = new JobStateMachine(job, StateMachineMode.Default, null);

                    jobTasks.Add(jobTask);

                    // Only downloads are wired. OnDialJobTerminated removes this single
                    // subscription.
                    _pullTask.TransferCompleted += new FileTransferCompleted(jobTask.FileDownloadCompleted);

                    jobTask.JobStatusChanged += this.OnDialJobStatusChanged;
                    jobTask.JobTerminated += this.OnDialJobTerminated;

                    // The pull task is started before the job so it is ready when the job queues
                    // downloads.
                    _pullTask.Start();

                    // Start job task...
                    jobTask.Start();
                }

                _log.Info("Job added to the download queue.");

                return true;
            }
            catch (Exception ex)
            {
                _log.Info("Could not process download job request. Exception: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Decrypts activation data, reads its Profile and Principal sections, binds the client to
        /// the profile and starts the first job from the embedded job data in activation mode. Any
        /// failure, including a missing Profile section that leaves adp null, ends in
        /// HandleInvalidActivationData, which clears the profile binding and reports corrupt data.
        /// </summary>
        public bool ProcessActivationData(string activationXml)
        {
            try
            {
                // The decrypted text must be XML. LoadXml throws otherwise, which counts as
                // invalid activation data.
                string unEncryptedXml = KeyCrypto.Decrypt(activationXml, false);
                XmlDocument activationDataXml = new XmlDocument();
                // A null resolver stops the document from loading external resources such as DTDs
                // during parsing.
                activationDataXml.XmlResolver = null;
                activationDataXml.LoadXml(unEncryptedXml);

                ActivationDataProfile adp = null;
                ActivationDataPrincipal pr = null;

                // "//Profile" takes the first matching element anywhere in the document. Each
                // section is deserialized on its own from its OuterXml.
                XmlNode sn = activationDataXml.SelectSingleNode("//Profile");

                if (sn != null)
                {
                    System.Xml.Serialization.XmlSerializer xs1 = new System.Xml.Serialization.XmlSerializer(typeof(ActivationDataProfile));

                    System.IO.TextReader sr = new System.IO.StringReader(sn.OuterXml);

                    adp = (ActivationDataProfile)xs1.Deserialize(sr);
                }                

                XmlNode sn2 = activationDataXml.SelectSingleNode("//Principal");

                if (sn2 != null)
                {
                    System.Xml.Serialization.XmlSerializer xs2 = new System.Xml.Serialization.XmlSerializer(typeof(ActivationDataPrincipal));

                    System.IO.TextReader sr = new System.IO.StringReader(sn2.OuterXml);

                    pr = (ActivationDataPrincipal)xs2.Deserialize(sr);
                }

                // The profile ID becomes a folder name here. GetProfileDirectory throws for an ID
                // that is not a plain directory name.
                string profileId = adp.ProfileID;
                string profileDirPath = GetProfileDirectory(profileId);

                // Create the profile registry entry early on. This will allow Jobs and apps to
                // start watching the profile directory as soon as provisioning starts.
                _log.Info("Create registry entry for id: " + profileId);
                // Registered before any job starts, so jobs and apps can watch the profile folder
                // from the start of provisioning.
                CreateProfileRegistryEntry(profileId, profileDirPath);

                // From here on, config paths resolve to the new profile, so later
                // LoadServiceConfig calls read its files.
                ActivePathHelper.SetRegistryActiveProfileId(profileId);
                ActivePathHelper.setConfigPath(new FromActiveConfigPath(ActivePathHelper.registryPath, ActivePathHelper.activeProfileKeyName));
                // Only the first job in the embedded data is run. An empty job list throws and is
                // handled as invalid activation data.
                JobsResponse response = JobsResponse.Load(adp.JobData);
                Job job = response.Jobs[0];

                List<JobStateMachine> jobTasks = StateMachineManager.Get<JobStateMachine>();


                Console.WriteLine("Starting Job state machine, jobid: {0}, profile id: {1}, company: {2}",
                    job.JobID, profileId, adp.CustomerID);

                // Activation mode with the principal data, which stays null when the Principal
                // section is absent.
                JobStateMachine jobTask = new JobStateMachine(job, StateMachineMode.Activation, pr);

                jobTasks.Add(jobTask);

                _pullTask.TransferCompleted += new FileTransferCompleted(jobTask.FileDownloadCompleted);

                jobTask.JobStatusChanged += this.OnDialJobStatusChanged;
                jobTask.JobTerminated += this.OnDialJobTerminated;

                _pullTask.Start();

                // Start job task...
                jobTask.Start();

                _log.Info("Job added to the download queue.");

                return true;
            }
            catch (Exception ex)
            {
                _log.Info("Could not process download job request. Exception: {0}", ex.Message);

                // Reached only after decrypting, parsing or job start-up failed. Any profile
                // binding made above is rolled back.
                HandleInvalidActivationData();
                return false;
            }
        }

        /// <summary>
        /// Same flow as ProcessActivationData, but the profile ID, job data and principal are given
        /// directly instead of decrypted from XML. On success it reports that provisioning is in
        /// progress.
        /// </summary>
        public bool ProcessProvisionData(string profileId, string provisionData, ActivationDataPrincipal adp)
        {
            try
            {
                string profileDirPath = GetProfileDirectory(profileId);

                _log.Info("Create registry entry for id: " + profileId);
                CreateProfileRegistryEntry(profileId, profileDirPath);

                ActivePathHelper.SetRegistryActiveProfileId(profileId);
                ActivePathHelper.setConfigPath(new FromActiveConfigPath(ActivePathHelper.registryPath, ActivePathHelper.activeProfileKeyName));

                JobsResponse response = JobsResponse.Load(provisionData);
                // As in activation, only the first job is run, and an empty list throws into the
                // failure path.
                Job job = response.Jobs[0];

                List<JobStateMachine> jobTasks = StateMachineManager.Get<JobStateMachine>();


                Console.WriteLine("Starting Job state machine, jobid: {0}, profile id: {1}",
                                    job.JobID, profileId);

                // The caller's principal goes to the state machine unchanged.
                JobStateMachine jobTask = new JobStateMachine(job, StateMachineMode.Activation, adp);

                jobTasks.Add(jobTask);

                _pullTask.TransferCompleted += new FileTransferCompleted(jobTask.FileDownloadCompleted);

                jobTask.JobStatusChanged += this.OnDialJobStatusChanged;
                jobTask.JobTerminated += this.OnDialJobTerminated;

                _pullTask.Start();

                // Start job task...
                jobTask.Start();

                string sendMessageResult;
                // Sent only after the job has started. The result text is not checked.
                EPCmdProxy.Instance.SendMessage("Activation", "Event", new String[] { "Provision_InProgress" }, out sendMessageResult);
                return true;
            }
            catch (Exception ex)
            {
                _log.Info("Could not process download job request. Exception: {0}", ex.Message);

                HandleInvalidActivationData();
                return false;
            }
        }

        /// <summary>
        /// Turns a profile ID into its folder path. The ID must be a single path segment: empty
        /// IDs, invalid file-name characters, "." and ".." are rejected. The resolved full path
        /// must also fall under the profiles root and be longer than it.
        /// </summary>
        private static string GetProfileDirectory(string profileId)
        {
            // GetInvalidFileNameChars includes the directory separators, so an ID such as "a\\b"
            // is rejected here.
            if (string.IsNullOrEmpty(profileId) || profileId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || profileId == "." || profileId == "..")
            {
                throw new InvalidDataException("Profile ID is not a valid directory name");
            }

            string baseDir = Path.GetFullPath(ProfilesHomeDirectory);
            string fullDir = Path.GetFullPath(Path.Combine(baseDir, profileId));

            // Second check on the normalized path. Example: with base "C:\\X\\Profiles\\" and ID
            // "p1", fullDir is "C:\\X\\Profiles\\p1", which starts with base and is longer, so it
            // passes.
            if (!fullDir.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) || fullDir.Length <= baseDir.Length)
            {
                throw new InvalidDataException("Profile ID is not a valid directory name");
            }

            // Returns the combination with the unnormalized root.
            return Path.Combine(ProfilesHomeDirectory, profileId);
        }

        /// <summary>
        /// Undoes the profile binding made early in activation or provisioning and tells the
        /// activation component that the data was corrupt.
        /// </summary>
        private void HandleInvalidActivationData()
        {
            // Clear our initial profile binding
            ActivePathHelper.SetRegistryActiveProfileId(string.Empty);

            string sendMessageResult;
            EPCmdProxy.Instance.SendMessage("Activation", "Failed", new String[] { "ActivationFailure_ActivationDataCorrupt" }, out sendMessageResult);
        }

        /// <summary>
        /// Asks an EPCmd command to create the profile's registry entry pointing at its folder. The
        /// command's result text is not checked.
        /// </summary>
        private void CreateProfileRegistryEntry(string id, string filepath)
        {
            string value = "";
            string profileRegistryPath = Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, id);

            // Write the path
            string command = string.Format("{0} /i:\"{1}\" /p:\"{2}\"", "sydeTix.Updater.CreateProfileRegistry",
                id, filepath);

            EPCmdProxy.Instance.ExecuteEPCmd(command, out value);
        }

        /// <summary>
        /// Thin wrapper over the HTTP transfer helper. The error text is dropped, so callers only
        /// see the boolean.
        /// </summary>
        public bool DownloadFile(string url, string fileLoc, bool allowRedirect)
        {
            string errorString;
            return HttpTransferImpl.Instance.DownloadFile(url, fileLoc, out errorString, allowRedirect);
        }

        /// <summary>
        /// Sets or adds the upload URL for a service in the loaded definition. The change is posted
        /// so it runs together with the task's other queued work. The arguments travel in an object
        /// array because the callback takes a single state object.
        /// </summary>
        public void SetUploadUrl(string svc, string url)
        {
            if (_updateService == null)
            {
                return;
            }

            // Captures only the service and URL from the array; _updateService is read when the
            // callback runs.
            SendOrPostCallback cb = delegate(object obj)
            {
                object[] args = (object[])obj;
                string service = (string)(args[0]);
                string url2 = (string)(args[1]);

                FileManifest fileManifest = _updateService.ResourceList.Find(delegate(FileManifest o)
                {
                    return (o.Direction == Direction.Upload) && (o.Service == service);
                });

                // An existing upload manifest has its first URL replaced or a URL added. Otherwise
                // a new upload manifest is created with the service as its name.
                if (fileManifest == null)
                {
                    fileManifest = new FileManifest();
                    fileManifest.Direction = Direction.Upload;
                    fileManifest.Name = service;
                    fileManifest.URLs.Add(url2);
                    _updateService.ResourceList.Add(fileManifest);
                }
                else if (fileManifest.URLs.Count == 0)
                {
                    fileManifest.URLs.Add(url2);
                }
                else
                {
                    fileManifest.URLs[0] = url2;
                }
            };

            PostCallback(cb, new object[] { svc, url });
        }

        /// <summary>
        /// Switches the client between test and production. It sets the "test" client variable that
        /// GetJobsRequestUrlParams reads, then writes the mode text into the first Status element
        /// of the active Profile.xml. Returns false for an empty or unknown mode, a missing
        /// Profile.xml, a missing Status element or any exception.
        /// </summary>
        public bool SetProfileMode(string profileModeParam)
        {
            try
            {
                string failureInfo;
                string modeValue = string.Empty;
                if (!string.IsNullOrEmpty(profileModeParam))
                {
                    // Case-insensitive match. Example: "Test" gives "true", so job requests add
                    // "test=true", while "Production" gives "false", and no test parameter is
                    // sent.
                    if (profileModeParam.ToLower().Equals("test"))
                    {
                        modeValue = "true";

                    }
                    else if (profileModeParam.ToLower().Equals("production"))
                    {
                        modeValue = "false";
                    }
                    else
                    {
                        _log.Error("The profile mode parameter is incorrectly configured, hence returning without taking any action.");
                        return false;
                    }

                    // Set test variable 
                    string command = "var /set test " + modeValue;
                    // The variable is set before Profile.xml is checked, so it changes even when
                    // the method then returns false for a missing file.
                    int returnValue = EPCmdProxy.Instance.ExecuteEPCmd(command, out failureInfo);

                    _log.Info("Set Profile Mode - {0}", profileModeParam);

                    string dirpath = ActivePathHelper.GetConfigPath();
                    string xmlFilePath = Path.Combine(dirpath, ProfileFile);

                    if (!File.Exists(xmlFilePath))
                    {
                        _log.Info("Profile.xml not avilable in {0}", xmlFilePath);
                        return false;
                    }

                    // Converts the file in place so XmlDocument can read it.
                    SecuredXML.UnSecure(xmlFilePath, xmlFilePath, SecuredXML.UnSecureOption.None);

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;

                    xmlDoc.Load(xmlFilePath);

                    if (xmlDoc == null)
                    {
                        _log.Error("Failed to load the Profile.xml document, hence returning");
                        return false;
                    }

                    XmlNodeList statusNodes = xmlDoc.GetElementsByTagName(ProfileStatus);

                    if (statusNodes != null && statusNodes.Count > 0)
                    {
                        // Stores the parameter exactly as passed, keeping its original casing.
                        statusNodes[0].InnerText = profileModeParam;
                        xmlDoc.Save(xmlFilePath);
                    }
                    else
                    {
                        _log.Error("XML Node Status is not found");
                        return false;
                    }

                }
                else
                {
                    _log.Error("The Profile Mode parameter is not passed, hence returning without taking any action.");
                    return false;
                }
            }
            catch (Exception exception)
            {
                _log.Error(exception.Message);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Adds or replaces a version entry under a lock on the dictionary, so concurrent callers
        /// do not corrupt it, and then asks for an immediate Continue.
        /// </summary>
        public void RegisterVersion(string versionKey, string fileVersion)
        {
            lock (_versionDictionary)
            {
                if (_versionDictionary.ContainsKey(versionKey))
                {
                    _versionDictionary[versionKey] = fileVersion;
                }
                else
                {
                    _versionDictionary.Add(versionKey, fileVersion);
                }
            }

            // Called outside the lock, so the dictionary is not held while Continue is scheduled.
            ContinueNow();
        }

        /// <summary>
        /// Manual update request. It marks the request as manual so toasts are shown, lifts the
        /// pause, cancels any pending retry and asks for an immediate Continue. Unlike Resume, it
        /// changes the flags directly on the calling thread.
        /// </summary>
        public void GetUpdates()
        {
            _updateRequested = true;
            _jobPollingPaused = false;
            _retryInitiated = false;

            if (_retryUpdatePoll != null)
            {
                // Wakes the retry thread early. Because the wait does not end by timeout, that
                // thread starts no second poll.
                _retryUpdatePoll.Set();
                _retryUpdatePoll = null;
                _log.Info("Retry update timer is stopped");
            }

            ContinueNow();
        }

        /// <summary>
        /// Removes the two subscriptions RunJobs added. A new delegate for the same instance and
        /// method compares equal, so it removes the earlier one.
        /// </summary>
        public void OnJobTerminated(JobStateMachine jobTask)
        {
            _pushTask.TransferCompleted -= new FileTransferCompleted(jobTask.FileUploadCompleted);
            _pullTask.TransferCompleted -= new FileTransferCompleted(jobTask.FileDownloadCompleted);
        }

        /// <summary>
        /// Turns a job's state change into details, toasts and log entries. It uses SendCallback
        /// rather than PostCallback, and the job and state travel in an object array. Failed or
        /// software-update-needed files override the job state for the message. Completed and
        /// terminated jobs end the manual request, and a failed file also schedules a retry.
        /// </summary>
        public void OnJobStatusChanged(Job j, JobState jst)
        {
            SendOrPostCallback cb = delegate(Object obj)
            {
                object[] args = (object[]) obj;

                Job job = (Job)args[0];
                JobState jobState = (JobState)args[1];

                // Jobs without an id, or with id "0", produce no messages.
                if (!string.IsNullOrEmpty(job.JobID) && (job.JobID != "0"))
                {
                    string jobStatus = jobState.ToString();

                    // One failed file marks the whole job as failed for the message.
                    if (job.ResourceList.Exists(delegate(FileManifest file)
                    {
                        return file.Status == ResourceStatus.Failed;
                    }))
                    {
                        jobStatus = ResourceStatus.Failed.ToString();
                    }

                    // Checked after the failure test, so a job that has both kinds of file is
                    // reported as needing a software update.
                    if (job.ResourceList.Exists(delegate(FileManifest file)
                    {
                        return file.Status == ResourceStatus.NeedSoftwareUpdate;
                    }))
                    {
                        jobStatus = ResourceStatus.NeedSoftwareUpdate.ToString();
                    }

                    // The switch uses the raw job state. The file-derived status matters only in
                    // the default branch.
                    switch(jobState)
                    {
                        case JobState.Completed:
                        case JobState.Terminated:
                         if(jobState == JobState.Completed)
                         {
                            _troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, TSCategoryForUpdate, "PROFILEUPDATE_UPDATE_SUCESSFUL");
                            ShowInDetailsSection(EPCmdProxy.Instance.GetResource("ProfileUpdateSuccessful", "Profile update completed"));

                            }
                            else
                            {
                                _troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, TSCategoryForUpdate, "PROFILEUPDATE_UPDATE_TERMINATED");
                                ShowInDetailsSection(EPCmdProxy.Instance.GetResource("ProfileUpdateTerminated", "Profile update terminated"));
                            }
                        
                            string updaterResourceValue = EPCmdProxy.Instance.GetResource("UpdaterStatus", "Update(s): {0}");
                            // The state name is the resource key, with the name itself as the
                            // fallback text.
                            string updaterJobStatus = EPCmdProxy.Instance.GetResource(jobState.ToString(), jobState.ToString()); 
                            string UpdaterStatus = String.Format(updaterResourceValue, updaterJobStatus);

                            this.DisplayToastMessage(UpdaterStatus, EPCmdProxy.ToastUIIcon.Information);
                            _updateRequested = false;
                        break;

                        default:   
                            // Example: a job still downloading with one failed file reports
                            // "Update failed" and starts the ten-minute retry. The same job with
                            // no failed files only shows "Updating...".
                            if (String.Compare(jobStatus, ResourceStatus.Failed.ToString()) == 0)
                            {
                                this.DisplayToastMessage("UpdateFailed", "Update failed", EPCmdProxy.ToastUIIcon.Error);
                                _updateRequested = false;
                                InitiateRetryUpdate();
                            }
                            else if (String.Compare(jobStatus, ResourceStatus.NeedSoftwareUpdate.ToString()) == 0)
                            {
                                _troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, TSCategoryForUpdate, "PROFILEUPDATE_UPDATE_QUEUED");
                                ShowInDetailsSection(EPCmdProxy.Instance.GetResource("ProfileUpdateQueued", "Update queued"));
                                this.DisplayToastMessage("UpdateQueued", "Update queued", EPCmdProxy.ToastUIIcon.Information);
                                jobStatus = ResourceStatus.Failed.ToString();
                                _updateRequested = false;
                            }
                            else
                            {
                                this.DisplayToastMessage("UpdaterJobStatus", "Updating...", EPCmdProxy.ToastUIIcon.Information);
                            }       
                        break;
                    } // end of switch
                }
            };

            // The two arguments travel in an object array because the callback takes a single
            // state object.
            SendCallback(cb, new object[] { j, jst });
        }

        /// <summary>
        /// Dial-style jobs subscribed only to the pull task, so only that subscription is removed.
        /// </summary>
        public void OnDialJobTerminated(JobStateMachine jobTask)
        {
            _pullTask.TransferCompleted -= new FileTransferCompleted(jobTask.FileDownloadCompleted);
        }

        /// <summary>
        /// Left empty, so activation, provisioning and server-sent jobs produce no progress
        /// messages here.
        /// </summary>
        public void OnDialJobStatusChanged(Job j, JobState jst)
        {
        }

        /// <summary>
        /// Looks up the message text by resource id, with defaultMsg as the fallback. It shows a
        /// toast only during a manual request and always logs the text.
        /// </summary>
        private void DisplayToastMessage(string msgId, string defaultMsg, EPCmdProxy.ToastUIIcon icon)
        {
            string msg = EPCmdProxy.Instance.GetResource(msgId, defaultMsg);

            if (_updateRequested == true)
            {
                EPCmdProxy.Instance.DisplayToastMessage(msg, icon, null);
            }

            _log.Info("Update Status: {0}", msg);
        }

        /// <summary>
        /// Same as the overload above, for text that has already been localized or formatted.
        /// </summary>
        private void DisplayToastMessage(string message, EPCmdProxy.ToastUIIcon icon)
        {
            if (_updateRequested == true)
            {
                EPCmdProxy.Instance.DisplayToastMessage(message, icon, null);
            }

            _log.Info("Update Status: {0}", message);
        }

        /// <summary>
        /// CRC32 of the software spec file, written as a decimal string. It returns empty when the
        /// name is empty, the file is missing or reading fails, and the caller then sends "om.1".
        /// </summary>
        private string GetChecksum()
        {
            string checksum = string.Empty;
            try
            {
                string fileName = ActiveProfileHelper.GetSoftwareSpecFileName();
                if (string.IsNullOrEmpty(fileName))
                {
                    _log.Info("Software image spec filename is empty");
                    return checksum;
                }
                else if (!File.Exists(fileName))
                {
                    _log.Info("Software spec file  {0} NOT available ", fileName);
                    return string.Empty;
                }
                
                _log.Info("Software image spec filename: {0}", fileName);

                CRC32 crc = new CRC32();

                using (FileStream fs = File.Open(fileName, FileMode.Open))
                {
                    byte[] hash = crc.ComputeHash(fs);
                    fs.Close();
                    // Reads the first four bytes of the hash in the machine's byte order and
                    // prints the number in decimal.
                    UInt32 chksum = BitConverter.ToUInt32(hash, 0);

                    checksum = chksum.ToString();
                    _log.Info("Checksum: {0}", checksum);
                }
            }
            catch (Exception exception)
            {
                _log.Info("Exception in getchecksum");
                _log.Info(exception);
                checksum = string.Empty;
            }

            return checksum;
        }

        /// <summary>
        /// Posted so that the software-update completion runs in order with the task's other queued
        /// work.
        /// </summary>
        public void ProcessSoftwareUpdateCompletion()
        {
            SendOrPostCallback cb = delegate(object obj)
            {
                UpdateActionUtil.Instance.ProcessSoftwareUpdateCompletion();
            };

            PostCallback(cb, new object[0]);
        }
        #endregion
        #region Retry update methods
        /// <summary>
        /// Initiate RetryUpdate actions when the update is failed, so that update service will try to connect after 10 mins
        /// </summary>
        private void InitiateRetryUpdate()
        {
            // When a retry is already marked, this call only clears the mark and starts no thread.
            if (_retryInitiated)
            {
                _retryInitiated = false;
                return;
            }

            _retryInitiated = true;
            // A fresh, unsignalled event for each retry. Setting it from OnResume or GetUpdates
            // cancels the wait.
            _retryUpdatePoll = new AutoResetEvent(false);
            // It uses a dedicated thread to monitor the retryUpdatePoll event
            _hRetryUpdateThread = ManagedThread.CreateThread("RetryUpdate", new ParameterizedThreadStart(RetryUpdateCallback));
            // A background thread does not keep the process alive while it waits.
            _hRetryUpdateThread.IsBackground = true;
            _hRetryUpdateThread.Start(null);
        }

        /// <summary>
        /// Initiates the update 10 mins after the update is failed. This is the call back method from a thread. So this method shouldn't throw any
        /// unhandled exception. Otherwise this will take down CMA since it is out of scope of the method calls in CMA
        /// </summary>
        /// <param name="obj"></param>
        private void RetryUpdateCallback(Object obj)
        {
            try
            {
                WaitHandle[] handles = new WaitHandle[1];
                handles[0] = _retryUpdatePoll;
                _log.Info("Update will be checked again after: {0} minutes", RetryUpdateDelay / 60 / 1000);
                // Waits up to RetryUpdateDelay, 600000 ms. A signal returns index 0 and nothing
                // more happens. A timeout returns WaitHandle.WaitTimeout, which is 258.
                int eventId = WaitHandle.WaitAny(handles, RetryUpdateDelay, false);

                // Control eventId == 258 when WaitHandle.WaitAny times out.
                if (eventId == 258)
                {
                    // The retry polls only if the connection is back. Otherwise no new retry is
                    // scheduled from here.
                    if (IsInternetAvailable())
                    {
                        _log.Info("Update initiated for retry");
                        // Treated as an automatic update, so no toasts appear for it. Lifting the
                        // pause lets Continue poll.
                        _updateRequested = false;
                        _jobPollingPaused = false;
                        ContinueNow();
                    }
                    else
                    {
                        _log.Info("Internet not connected and retry update not initiated");
                    }

                    if (_retryUpdatePoll != null) // dispose the AutoResetEvent to avoid duplicate retry.
                    {
                        // Setting an event that no thread waits on changes nothing. Nulling the
                        // field is what marks that no retry is pending.
                        _retryUpdatePoll.Set();
                        _retryUpdatePoll = null;
                    }
                }
            }
            catch (Exception exception)
            {
                _log.Error("Exception in RetryUpdate thread: Message: {0}, StackTrace: {1}", exception.Message, exception.StackTrace);
            }
        }

        /// <summary>
        /// Asks the connection manager through an EPCmd command. Only a zero exit code together
        /// with the text "true", in any case, counts as available.
        /// </summary>
        public bool IsInternetAvailable()
        {
            // Code to get internetConnStatus using EpCmdProxy

            string command = string.Format("{0} ", "sydeTix.ConnManager.IsInternetAvailable");
            string message;
            int ret = EPCmdProxy.Instance.ExecuteEPCmd(command, out message);

            if (ret != 0)
            {
                _log.Info("Failed to execute command {0}, status {1}, message {2}", command, ret, message);
                return false;
            }

            // Case-insensitive match, so "TRUE" or "True" also count.
            if (string.Compare(message, "true", true) == 0) return true;
            return false;
        }

        /// <summary>
        /// Reads the internetConnStatus client variable instead of running the connection check. It
        /// returns true only when the read succeeds and the value is "Connected", in any case.
        /// </summary>
        public bool IsInternetConnected()
        {
            string value;
            string command = "var /get internetConnStatus";
            int ret = EPCmdProxy.Instance.ExecuteEPCmd(command, out value);
            if (ret == 0 && string.Compare(value, "Connected", true) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes the message to the UI through an EPCmd command. The command's result text is not
        /// checked.
        /// </summary>
        public void ShowInDetailsSection(string message)
        {
            string value;
            EPCmdProxy.Instance.ExecuteEPCmd(string.Format("{0} \"{1}", "sydeTix.UI.ShowInDetailsSection", message), out value);
        }
        #endregion
    }
}
