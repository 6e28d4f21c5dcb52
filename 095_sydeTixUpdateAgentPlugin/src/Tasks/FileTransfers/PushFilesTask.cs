/*
 * Uploads queued files with exponential backoff. A failed or throwing upload doubles the task's
 * sleep interval up to the cap and leaves the file queued. A success deletes the local file, and
 * its folder once emptied, records the upload time in the registry through an EP command, and
 * resets the interval to two minutes. Files are queued without starting a pass; Refresh resets the
 * backoff and runs one.
 */
using System;
using System.IO;
using System.Threading;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;
using sydeTix.galroLor;
using sydeTix.UpdateAgent.Plugin.ClientTransactions;
using sydeTix.Constants;

namespace sydeTix.UpdateAgent.Plugin.Tasks.FileTransfers
{
    public class PushFilesTask : FilesTransferTask
    {
        private const int INITIAL_BACKOFF_TIME = 120000;  // 2 minutes

        // Ensure the backoff time does not exceed 24 hours
        private const int MAX_BACKOFF_TIME = 86400000;

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Returns only Succeeded or Wait, never Failed, so a failing upload is retried on later
        /// passes until the base task's retry limit drops it.
        /// </summary>
        protected override TransferStatus TransferFile(FileManifest fileToUpload, String url)
        {
            try
            {
                // Perform the upload
                bool success = false;
                try
                {
                    success = UploadFile(fileToUpload.Location, url);
                }
                catch (Exception ex)
                {
                    log.Error("Exception when uploading file {0} to URL {1}: {2}, {3}", fileToUpload.Location, url, ex.Message, ex.StackTrace);
                }

                if (success)
                {
                    // Makes one more attempt after a second when the first delete hit an
                    // IOException; the second result is ignored.
                    if (!DeleteFile(fileToUpload.Location))
                    {
                        Thread.Sleep(1000);
                        DeleteFile(fileToUpload.Location);
                    }

                    // Delete folder
                    DeleteFolder(fileToUpload.Location);

                    // TROUBLESHOOT-LOG entry for SQM upload successful
                    tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "SQM", "SQM_UPLOAD_SUCCESSFUL", fileToUpload.Location);
                    ResetBackOffInterval();
                    return TransferStatus.Succeeded;
                }

            }
            catch (Exception ex)
            {
                log.Error("Exception when uploading file {0} to URL {1}: {2}, {3}", fileToUpload.Location, url, ex.Message, ex.StackTrace);
            }

            UpdateBackOffInterval();
            return TransferStatus.Wait;
        }

        /// <summary>
        /// The registry timestamp is written only after the upload reports success.
        /// </summary>
        private bool UploadFile(string locPath, string url)
        {
            bool success = false;
            success = HttpTransferImpl.Instance.UploadFile(url, locPath);

            if (success)
            {
                UpdateRegistry();
            }
            return success;
        }

        public void Refresh()
        {
            ResetBackOffInterval();
            ContinueNow();
        }

        private void UpdateRegistry()
        {
            // The "u" format gives a sortable universal time string ending in Z.
            string updateTime = DateTime.UtcNow.ToString("u");
            string output = "";

            string cmd = "sydeTix.Updater.SetRegValue ";
            cmd += "/p:\"" + Consts.LocalMachine_MobilityClientRegistryPath + "\" ";
            cmd += "/n:\"LastSQMUpload\" ";
            cmd += "/v:\"" + updateTime + "\" ";
            cmd += "/t:\"String\"";

            EPCmdProxy.Instance.ExecuteEPCmd(cmd, out output);
        }

        public virtual void AddFile(FileManifest fm)
        {
            base.AddFile(fm, false);
        }

        private void ResetBackOffInterval()
        {
            base.UpdateSleepInterval(PushFilesTask.INITIAL_BACKOFF_TIME);
        }

        /// <summary>
        /// Doubles from the current interval, so after the constructor's 2 minutes the waits run 4,
        /// 8, 16 minutes and so on.
        /// </summary>
        private void UpdateBackOffInterval()
        {
            int newInterval = this.SleepInterval * 2;
            if (newInterval > PushFilesTask.MAX_BACKOFF_TIME)
            {
                base.UpdateSleepInterval(PushFilesTask.MAX_BACKOFF_TIME);
            }
            else
            {
                base.UpdateSleepInterval(newInterval);
            }
            log.Info("SQM upload will be checked after {0} minutes for existing connection", TimeSpan.FromMilliseconds(this.SleepInterval).TotalMinutes);
        }

        /// <summary>
        /// Only an IOException returns false and causes the one retry; other errors, such as denied
        /// access, are logged and still count as done.
        /// </summary>
        private bool DeleteFile(string filePath)
        {
            bool success = true;
            try
            {
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                // Do not want to mark upload as failed, just log the incident
                log.Error("Failed to clean up files on successful upload of file: {0}, error message: {1}, {2}", filePath, ex.Message, ex.StackTrace);
                if (ex is System.IO.IOException)
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Removes the folder, with any subfolders, only when it holds no files directly. Any error
        /// is logged, and the upload still counts as successful.
        /// </summary>
        private bool DeleteFolder(string filePath)
        {
            bool success = true;
            try
            {
                string folder = System.IO.Path.GetDirectoryName(filePath);
                if (System.IO.Directory.GetFiles(folder).Length == 0)
                {
                    System.IO.Directory.Delete(folder, true);
                }
            }
            catch (Exception ex)
            {
                // Do not want to mark upload as failed, just log the incident
                log.Error("Failed to clean up files on successful upload of file: {0}, error message: {1}, {2}", filePath, ex.Message, ex.StackTrace);
                success = false;
            }
            return success;
        }

        public PushFilesTask()
        {
        }
    }
}
