using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

using sydeTix.SoftwareManager.Config;


namespace sydeTix.SoftwareManager
{
   /// <summary>
   /// Raised only when a stop is signalled while waiting for a connection. It is not caught in
   /// GoGetFile, so it ends the whole batch.
   /// </summary>
   internal class NoInternetConnectionException : Exception
   {
      public NoInternetConnectionException(string msg) : base(msg) {}
   }

   internal class BadFileException : Exception
   {
      public BadFileException(string msg) : base(msg) {}
   }
   internal class FileDownloadFailureException : Exception
   {
      public FileDownloadFailureException(string msg) : base(msg) {}
   }

   /// <summary>
   /// The Downloader in multiple threads
   /// <threadsafe>
   /// This class is per instance thread safe.
   /// Two instances of this type don't share any memory state so they can be accessed and run safely 
   /// from different threads.
   /// </threadsafe>
   /// </summary>
   internal class BatchDownloader
   {
      /// <summary>
      /// Each depot gets 4 attempts. After every failed attempt, including the last, the wait is 5s
      /// + 2s*(attempt-1): 5, 7, 9 and 11s, so 32s per depot.
      /// </summary>
      private const int DOWNLOAD_RETRY_NUMBER = 4;
      private const int DOWNLOAD_RETRY_BASE_DELAY = 5000; // 5s
      private const int DOWNLOAD_RETRY_ADDED_DELAY = 2000;
      /// <summary>
      /// Set to the number of files that actually need downloading and reduced after each one.
      /// After an exception, it still counts the unfinished files.
      /// </summary>
      public int RemainingFilesCount = 0;

      // Root for all instances of this class
      protected object syncRoot = new object();
      private Random rand = new Random();

      /// <summary>
      /// 12*60*60*1000 = 43,200,000 ms. Because it is volatile, a change from another thread is
      /// seen on the next download.
      /// </summary>
      public volatile int DownloadFileTimeout = 12 * 60 * 60 * 1000;   // 12 hours in milliseconds

      public enum DownloadFileNameSchema
      {
         FileNameWithoutChecksum,
         FileNameWithChecksum,
      }

      /// <summary>
      /// Keyed by local path, so two entries with the same depot file name collapse into one and
      /// the last wins. A file is skipped only when both its length and its SHA1 match. Length is
      /// checked first to avoid hashing.
      /// </summary>
      private static Dictionary<string, TargetFile> CreateFilesToDownload(string dstDirectory, List<TargetFile> files_needed)
      {
         // Prepare final list of file that need to be downloaded.
         var files2_download = new Dictionary<string, TargetFile>();

         foreach (TargetFile file in files_needed)
         {
            // Check if the file already exists and if so, if content is the same.
            // if SHA1 digest value is the same, don't download it.
            var fileName = Utils.TargetFile2BinDepotFile(file);
            string filePath = Path.Combine(dstDirectory, fileName);
            if (File.Exists(filePath))
            {
               FileInfo fileInfo = new FileInfo(filePath);
               if (fileInfo.Length == file.Length)
               {
                  byte[] computedHash = Utils.ComputeFileHashSha1(filePath);
                  if (Utils.IsBinarySame(computedHash, file.DigestValue))
                  {
                     continue;
                  }
               }
            }
            files2_download[filePath] = file; // write only to local variable here, so this part is thread safe
         }
         return files2_download;
      }

      public static long EstimateDownloadSize(string dstDirectory, List<TargetFile> files_needed)
      {
         var files2Download = CreateFilesToDownload(dstDirectory, files_needed);

         long estimatedSize = 0;
         foreach (KeyValuePair<string, TargetFile> entry in files2Download)
         {
            // Only files that are absent or differ are counted. Files that already match add
            // nothing.
            estimatedSize += entry.Value.Length;
         }
         return estimatedSize;
      }
      /// <summary>
      ///     The main task to be executed in parallel threads.
      ///     Here's the actual work done.
      /// </summary>
      /// <param name="to_stop">sync object to stop this download algorithm</param>
      /// <param name="binarySource">binary depot base URI</param>
      /// <param name="filenameSchema">slelects the file naming schema. can be name only or name together with SHA1 HASH</param>
      /// <param name="dstDirectory"> local folder for output</param>
      /// <param name="files_needed"> List of target files</param>
      /// <param name="source_for_each_file"> this is the binary depot-based URI for each file. We want different URIs for different files to do the load balance</param>
      public void DoDownloadTask(ManualResetEvent to_stop,
                                 BinarySource[] binarySource, DownloadFileNameSchema filenameSchema, string dstDirectory,
                                 List<TargetFile> files_needed, Dictionary<string, BinarySource[]> source_for_each_file = null)
      {
         // Create local destination directory. 
         // CAN throw UnauthorizedAccessException, DirectoryNotFoundException, IOException

         if (!Directory.Exists(dstDirectory)) 
         {
            Directory.CreateDirectory(dstDirectory);
         }

         Dictionary<string, TargetFile> files2Download = CreateFilesToDownload(dstDirectory, files_needed);

         RemainingFilesCount = files2Download.Count;

         // Passed by ref through every file, so each file starts on the depot that served the
         // previous one.
         int currentDepot = 0;
                             
         Utils.DebugLog("Current depot [{0}]: {1}", currentDepot, binarySource != null ? binarySource[currentDepot].URL : "null"); 

         foreach (var item in files2Download)
         {
            var file = item.Value;
            string phyfilename = Utils.TargetFile2BinDepotFile(file); // stripped with bin depot info
            string localfile = Path.Combine(dstDirectory, phyfilename);
            
            // With a per-file map, every depot file name must be a key, or the indexer throws
            // KeyNotFoundException.
            if (source_for_each_file == null)
               GoGetFile(to_stop, binarySource, ref currentDepot, file, localfile, phyfilename, filenameSchema);
            else
               GoGetFile(to_stop, source_for_each_file[phyfilename], ref currentDepot, file, localfile, phyfilename, filenameSchema);

            RemainingFilesCount--;
         }
         Utils.DebugLog("Downloader: processed, files needed: {0}, files to download: {1}, files remaining to download: {2}",
            files_needed.Count, files2Download.Count, RemainingFilesCount);
      }


      /// <summary>
      /// Tries each depot once, in rotation from currentDepot; with 3 depots and currentDepot 2,
      /// the order is 2, 0, 1. Only InvalidOperationException is retried on the same depot.
      /// BadFileException moves on to the next depot, and any other exception propagates.
      /// </summary>
      private void GoGetFile(ManualResetEvent to_stop, BinarySource[] binarySource, ref int currentDepot,
         TargetFile file, string localFile, string phyfilename, DownloadFileNameSchema filenameSchema)
      {
         // Check if they are out of sources to use
         for (int triedBinarySources = 0; triedBinarySources < binarySource.Count(); triedBinarySources++)
         {
            // Convert the URL into escaped URL, to encode Chinese charactors
            string url = binarySource[currentDepot].URL;
            string escapedURL = Uri.EscapeUriString(url);

            // construct the filaname
            string remoteFileURI = filenameSchema == DownloadFileNameSchema.FileNameWithChecksum
                                   ? escapedURL + phyfilename
                                   : escapedURL + file.FileName;

            try
            {
               // fake out a loop of attempts here
               for (int attempt = 1; attempt <= DOWNLOAD_RETRY_NUMBER; attempt++)
               {
                  try
                  {
                     DownloadAndProcessSingleFile(remoteFileURI, file, localFile, phyfilename);

                     // if no exception in the previous function, return successfully
                     return;
                  }
                  catch (InvalidOperationException ex)
                  {
                     Utils.DebugLog("download file attempt failed, No. " + attempt + ", uri: " + remoteFileURI +
                                    ", message: " + ex.Message);

                     // If the connection is unusable, poll every 10s until it returns or to_stop
                     // is set. After it returns, wait an extra 2s before the normal backoff.
                     if (!EPCmdProxy.Instance.HasSoftwareUpdateQualifiedInternetConnection())
                     {
                        Utils.DebugLog(
                           "It is caused by Internet connection issue. Internet connection is not available, wait for it.");

                        while (!EPCmdProxy.Instance.HasSoftwareUpdateQualifiedInternetConnection())
                        {
                           if (to_stop.WaitOne(10000))
                              throw new NoInternetConnectionException("BatchDownloader is interrupted becase Internet connection is not available.");
                        }

                        Utils.DebugLog("Internet connection is available now, prepare another try.");
                        Thread.Sleep(DOWNLOAD_RETRY_ADDED_DELAY);
                     }
                     // backoff for a while
                     // 5+2*(attempt-1) seconds
                     Thread.Sleep(DOWNLOAD_RETRY_BASE_DELAY + (attempt - 1) * DOWNLOAD_RETRY_ADDED_DELAY);
                  }


               }
            }
            catch (BadFileException ex)
            {
               Utils.DebugLog(ex.ToString());
            }

            // if out of attempts, try next source

            currentDepot = (currentDepot + 1) % binarySource.Count();

            // After the last depot fails, currentDepot has wrapped back to where it started, and
            // that depot is the one logged.
            Utils.DebugLog("Switch to another depot[{0}]: {1}", currentDepot, binarySource[currentDepot].URL);
         }

         throw new FileDownloadFailureException("File Download failed after all attempts, file: " + phyfilename);
      }

      private void DownloadAndProcessSingleFile(string remoteFileURI, TargetFile file, string localFile, string phyfilename)
      {
         // Downloads straight to the final path. The hash check below decides whether the file is
         // kept.
         EPCmdProxy.Instance.DownloadAsCurrentUserAndWait(remoteFileURI, localFile, DownloadFileTimeout);

         byte[] computedHashBin = Utils.ComputeFileHashSha1(localFile);

         if (!Utils.IsBinarySame(computedHashBin, file.DigestValue))
         {
            string s = "Bad file: " + phyfilename + ", remote: " + remoteFileURI + ", local: " + localFile;

            // The file is deleted before throwing, so no unverified content stays under the final
            // name.
            File.Delete(localFile); // cleanup
            throw new BadFileException(s); // hopefully the next attempt will get it right
         }

         // Runs only after the hash matches. A failure here throws FileDownloadFailureException,
         // which GoGetFile does not catch, so no other depot is tried.
         SetLastModifiedTime(file, localFile);
      }

      /// <summary>
      /// An IOException is retried 4 times with waits of 250, 500 and 1000 ms, and the fourth
      /// failure throws. Any other exception fails at once.
      /// </summary>
      private static void SetLastModifiedTime(TargetFile file, string localFile)
      {
         const int ATTEMPTS = DOWNLOAD_RETRY_NUMBER; // same as num of download retries
         int sleepTime = 250;
         for (int ATTEMPT = 0; ATTEMPT < ATTEMPTS; ATTEMPT++)
         {
            try
            {
               File.SetLastWriteTimeUtc(localFile, file.Timestamp);
            }
            catch (IOException ex)
            {
               if (ATTEMPT < ATTEMPTS - 1)
               {
                  Utils.DebugLog("Attempt#{0} to set file last modified failed, trying again..., exception => {1}",
                     ATTEMPT, ex.Message);
                  Thread.Sleep(sleepTime);
                  sleepTime *= 2;
               }
               else
               {
                  Utils.DebugLog("Failed to modify last modified time after all attempts..., exception => {0}",
                     ex.Message);
                  throw new FileDownloadFailureException("Failed to modify last modified time after all attempts...");
               }
               continue;
            }
            catch (Exception ex)
            {
               Utils.DebugLog("Exception occurred while trying to set last modified time, exception => {0}",
                  ex.Message);
               throw new FileDownloadFailureException(ex.Message);
            }

            // Reached only after a successful set.
            break;
         }
      }
   }
}
