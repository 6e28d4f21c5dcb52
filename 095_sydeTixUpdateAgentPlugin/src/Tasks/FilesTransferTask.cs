/*
 * Holds the shared priority queue of file manifests for an upload or download task and works
 * through it on each Continue. Each file is tried against its URLs in turn by the subclass's
 * TransferFile. It is then removed on success or failure, with TransferCompleted raised, or kept
 * for a retry. A Wait result stops the pass so later files stay queued, and the list is locked for
 * the whole pass as well as for each insert.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.UpdateAgent.Plugin.ClientTransactions;
using sydeTix.galroLor;
using sydeTix.Constants;

namespace sydeTix.UpdateAgent.Plugin.Tasks
{
    public abstract class FilesTransferTask : MobilityEngineTask
    {
        public List<FileManifest> FileList { get; protected set; }
        public event FileTransferCompleted TransferCompleted;

        protected AppLog log = new AppLog("`UA: ", true);
        // TROUBLESHOOT-LOG additions
        protected TSLogger tsLog = new TSLogger();

        /// <summary>
        /// When the task's thread is running the insert is posted to it; otherwise it runs at once
        /// on the caller's thread.
        /// </summary>
        public virtual void AddFile(FileManifest fm, bool continueNow)
        {
            SendOrPostCallback addfile = new SendOrPostCallback(obj =>
            {
                FileManifest file = obj as FileManifest;
                lock (FileList)
                {
                    // A manifest equal to one already queued is not added again, though
                    // continueNow still triggers a pass.
                    if (!FileList.Exists(queuedFile => queuedFile.Equals(file)))
                    {
                        // Keeps higher priorities first and arrival order within a priority. With
                        // priorities 5, 5, 3 a new 5 goes after the second 5, and a new 7 goes to
                        // the front.
                        int add_after_idx = FileList.FindLastIndex(queuedFile => queuedFile.Priority >= file.Priority);
                        if (add_after_idx < 0)
                        {
                            FileList.Insert(0, file);//add to front
                        }
                        else
                        {
                            FileList.Insert(add_after_idx + 1, file);//insert ahead of lower priority items
                        }
                    }
                }
                if (continueNow)
                {
                    ContinueNow();
                }
            });

            if (IsAlive)
            {
                PostCallback(addfile, fm);
            }
            else
            {
                addfile(fm);
            }
        }

        public override void Initialize()
        {
            
        }

        public override void Continue()
        {

            List<FileManifest> filesToRemove = new List<FileManifest>();
            lock (FileList)
            {
                // When offline with files queued, the pass is skipped and so is base.Continue;
                // with an empty list it proceeds.
                if (FileList.Count > 0 && !ClientTransactionProcessor.Instance.IsInternetAvailable())
                {
                    return;
                }

                for (int idx = 0; idx < FileList.Count; idx++)
                {
                    FileManifest fileToDownload = FileList[idx];
                    TransferStatus status = TransferStatus.Wait;
                    // URLs are tried until one succeeds. Otherwise status is the result of the
                    // last URL, or Wait when there are none.
                    foreach (string url in fileToDownload.URLs)
                    {
                        status = this.TransferFile(fileToDownload, url);
                        if (status == TransferStatus.Succeeded)
                        {
                            break;
                        }
                    }

                    switch (status)
                    {
                        case TransferStatus.Failed:
                        {
                            filesToRemove.Add(fileToDownload);
                            // Later files of the same job are dropped at once, without a
                            // TransferCompleted event; files before this one stay.
                            RemoveSubsequentFilesFromDownloadList(fileToDownload.JobId, idx);
                            if (TransferCompleted != null)
                            {
                                TransferCompleted(fileToDownload, false);
                            }
                            break;
                        }
                        case TransferStatus.Succeeded:
                        {
                            filesToRemove.Add(fileToDownload);
                            if (TransferCompleted != null)
                            {
                                TransferCompleted(fileToDownload, true);
                            }
                            break;
                        }
                        default:
                        {
                            // Covers Wait or any other status. With MaxRetry 3 the file is dropped
                            // and reported as failed on its fourth such result.
                            fileToDownload.Retry++;
                            if (fileToDownload.Retry > fileToDownload.MaxRetry)
                            {
                                filesToRemove.Add(fileToDownload);
                                if (TransferCompleted != null)
                                {
                                    TransferCompleted(fileToDownload, false);
                                }
                            }
                            break;
                        }
                    }

                    if (status == TransferStatus.Wait)
                    {
                        break;
                    }
                }
                // Removal waits until after the loop so the indices used above stay valid.
                filesToRemove.ForEach(mf => FileList.Remove(mf));
            }

            base.Continue();
        }

        private void RemoveSubsequentFilesFromDownloadList(string jobId, int startIndex)
        {
            if (string.IsNullOrEmpty(jobId))
            {
                return;
            }

            for (int i = FileList.Count - 1; i > startIndex; i--)
            {
                if (jobId.Equals(FileList[i].JobId))
                {
                    FileList.RemoveAt(i);
                }
            }
        }

        public FilesTransferTask() : base ("FilesTransferTask") 
        {
            FileList = new List<FileManifest>();
            this.SleepInterval = 120000;
        }

        protected abstract TransferStatus TransferFile(FileManifest file, string url);
    }
}
