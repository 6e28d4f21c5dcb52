/*
 * Downloads a queued file into the download cache. TransferFile resumes from an existing partial
 * file or starts one under a random temporary name, then tries a throttled range-by-range
 * download. If that fails it falls back to a single whole-file download, and on success it renames
 * the temporary file to the server-reported name in the same folder. The manifest's Location is
 * updated at each step, so a later attempt resumes from the partial file it points to.
 */
using System;
using System.IO;
using sydeTix.Logger;
using sydeTix.UpdateAgent.Plugin.ClientTransactions;
using sydeTix.Constants;
using System.Threading;

namespace sydeTix.UpdateAgent.Plugin.Tasks.FileTransfers
{
    public class PullFilesTask : FilesTransferTask
    {
        /// <summary>
        /// Any exception, including a name rejected by GetTargetFilePath, becomes Failed, which
        /// lets the base task move on to the next URL.
        /// </summary>
        protected override TransferStatus TransferFile(FileManifest fileToDownload, String url)
        {
            TransferStatus status = TransferStatus.Succeeded;
            try
            {
                log.Info("Start downloading file from url {0}", url);

                // If no location, start downloading fresh, else continue download.
                int htDataSize = 0;

                if (!String.IsNullOrEmpty(fileToDownload.Location) && File.Exists(fileToDownload.Location))
                {
                    var fileInfo = new FileInfo(fileToDownload.Location);
                    // The partial file's length is the offset the next chunk request starts from;
                    // a 4096-byte file resumes at byte 4096.
                    htDataSize = (int)fileInfo.Length;
                }
                else
                {
                    string folder = this.GetFileDownloadFolder(fileToDownload);
                    UpdateActionUtil.Instance.CreateDirectory(folder);

                    // Create a file name to save the data.
                    var tempPath = System.IO.Path.Combine(folder, System.IO.Path.GetRandomFileName());
                    // GetRandomFileName can repeat an existing name, so it draws again until
                    // nothing by that name is in the folder.
                    while (File.Exists(tempPath) || Directory.Exists(tempPath))
                    {
                        log.Info("File or directory by name <{0}> already exists, getting next random file name", tempPath);
                        tempPath = System.IO.Path.Combine(folder, System.IO.Path.GetRandomFileName());
                    }

                    fileToDownload.Location = tempPath;
                }

                // Try downloading the file in chunks; if fails - use normal web client
                status = this.DownloadDataChuncked(url, htDataSize, fileToDownload);
                if (status == TransferStatus.Failed)
                {
                    status = DownloadData(url, fileToDownload);
                }
                // Move the file to correct place if completely downloaded
                if (status == TransferStatus.Succeeded && !String.IsNullOrEmpty(fileToDownload.FileName))
                {
                    // Location still holds the temporary path here, so the target folder is the
                    // temporary file's own folder.
                    string targetFileFolder = this.GetFileDownloadFolder(fileToDownload);
                    UpdateActionUtil.Instance.CreateDirectory(targetFileFolder);

                    string targetFilePath = GetTargetFilePath(targetFileFolder, fileToDownload.FileName);
                    File.Move(fileToDownload.Location, targetFilePath);
                    log.Info("Moved downloaded file from {0} to {1}", fileToDownload.Location, targetFilePath);
                    fileToDownload.Location = targetFilePath;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception when downloading file from url {0} : {1}, {2}", url, ex.Message, ex.StackTrace);
                return TransferStatus.Failed;
            }
            return status;
        }

        /// <summary>
        /// Keeps only the last component of the server-supplied name. It throws unless the combined
        /// path's parent is exactly the folder, compared without case after normalising. With
        /// folder C:\cache\d, a name of ..\x.bin becomes C:\cache\d\x.bin and passes, while a name
        /// of .. resolves to C:\cache and throws.
        /// </summary>
        private static string GetTargetFilePath(string folder, string fileName)
        {
            string targetFilePath = Path.Combine(folder, Path.GetFileName(fileName));
            string fullFolder = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullTargetFolder = Path.GetDirectoryName(Path.GetFullPath(targetFilePath));
            if (fullTargetFolder == null ||
                !String.Equals(fullFolder, fullTargetFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(String.Format("Invalid file name <{0}> for folder <{1}>", fileName, folder));
            }
            return targetFilePath;
        }

        /// <summary>
        /// The cache path is used only when no Location is set; otherwise the file stays beside its
        /// current Location.
        /// </summary>
        private string GetFileDownloadFolder(FileManifest fileToDownload)
        {
            string folder = String.Empty;
            if (String.IsNullOrEmpty(fileToDownload.Location))
            {
                folder = ActivePathHelper.GetDownloadCachePath();
            }
            else
            {
                folder = Path.GetDirectoryName(fileToDownload.Location);
            }
            return folder;
        }

        /// <summary>
        /// On success the name comes from the server when it reports one, else from the last
        /// segment of the URL.
        /// </summary>
        private TransferStatus DownloadData(string url, FileManifest fileToDownload)
        {
            string actualName;
            bool downloaded = HttpTransferImpl.Instance.DownloadFile(url, fileToDownload.Location, out actualName, false);
            if (downloaded)
            {
                if (String.IsNullOrEmpty(actualName))
                {
                    fileToDownload.FileName = Path.GetFileName(url);
                }
                else
                {
                    fileToDownload.FileName = actualName;
                }
                return TransferStatus.Succeeded;
            }
            return TransferStatus.Failed;
        }

        /// <summary>
        /// Writes each chunk in order to the temporary file. The Throttle picks the chunk size
        /// before each request and the pause after each write. The method succeeds only when the
        /// bytes written reach a known, non-zero Size.
        /// </summary>
        private TransferStatus DownloadDataChuncked(string url, int startByte, FileManifest fileToDownload)
        {
            Throttle thro = new Throttle();
            BinaryWriter dataFile = null;
            byte[] data;
            bool moreData;
            try
            {
                thro.Set();
                // Append mode keeps the bytes from an earlier attempt, which matches the startByte
                // taken from the file length.
                dataFile = new System.IO.BinaryWriter(new FileStream(fileToDownload.Location, FileMode.Append));
                moreData = HttpTransferImpl.Instance.DownloadFileChunck(url, fileToDownload, startByte, thro.ChunkSize, out data);
                while (moreData)
                {
                    thro.Measure();
                    if (data != null)
                    {
                        dataFile.Write(data, 0, data.Length);
                        startByte += data.Length;
                    }
                    else
                    {
                        // A fetch that reports more data but gives none fails the whole chunked
                        // attempt; bytes already written stay in the file.
                        return TransferStatus.Failed;
                    }

                    Thread.Sleep(thro.BackoffSleep);
                    // A Size of 0 counts as unknown, so the loop then runs until the fetch returns
                    // false.
                    if (fileToDownload.Size != 0 && startByte >= fileToDownload.Size)
                    {
                        // All done, stop downloading chunks.
                        break;
                    }
                    thro.Set();
                    moreData = HttpTransferImpl.Instance.DownloadFileChunck(url, fileToDownload, startByte, thro.ChunkSize, out data);
                }
            }
            finally
            {
                if (dataFile != null)
                {
                    ((IDisposable)dataFile).Dispose();
                }
            }

            // For Size 5000, chunks ending at byte 5000 succeed. Stopping at 4500, or an unknown
            // size of 0, fails and triggers the whole-file fallback.
            if (fileToDownload.Size > 0 && fileToDownload.Size == startByte)
            {
                log.Info("Done chuncked downloading file from url {0} to temporary path {1}, downloaded {2}, size {3}", url, fileToDownload.Location, startByte, fileToDownload.Size);
                return TransferStatus.Succeeded;
            }
            else
            {
                log.Info("Failed to download Chunk of file from url {0} to temporary path {1}, downloaded {2}, size {3}", url, fileToDownload.Location, startByte, fileToDownload.Size);
                return TransferStatus.Failed;
            }
        }

        /// <summary>
        /// Pulls are queued with continueNow true, so a transfer pass runs right after the file is
        /// added.
        /// </summary>
        public virtual void AddFile(FileManifest fm)
        {
            base.AddFile(fm, true);
        }

        public PullFilesTask()
        {
        }
    }
}
