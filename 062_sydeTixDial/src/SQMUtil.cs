/*
 * Creates SQM dial records through the connectivity manager; CallbackHandler makes a new instance
 * for each start or stop record. The private upload routine works on the XML files in
 * CommonApplicationData\NGC\SQM\Queued\SQMConnection. It first renames any file left in the
 * processing state to a fresh Pending_ name. It then renames each file to a _processing_ name and
 * sends it with an epcmd UploadFile command. A file that uploads is deleted, and a file that fails
 * gets a new Pending_ name, so a later pass retries it.
 */
using System;
using System.Linq;
using System.IO;
using sydeTix.ClientDefinitions;
using EPcmdHelper = sydeTix.EPcmdHelper;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.ConnectivitySDK;

namespace sydeTix.Dial
{
    class SQMUtil
    {
        private IAppLog _log;
        private IConnectivityManager _connectivitySDK = new ConnectivityManager();

        public SQMUtil()
        {
            _log = new AppLog("", true);
        }

        /// <summary>
        /// A failed record creation is only logged. The caller gets no result and no exception.
        /// </summary>
        public void CreateAndUploadSQMConnectionRecord(CSQMDialSessionParams sqmDialParams)
        {
            bool result = false;

            // Call ConnectivityManager to create the SQMDialConnectionRecord
            result = _connectivitySDK.CreateSQMDialConnectionRecord(sqmDialParams);
            if (!result)
            {
                _log.Error("Couldn't create SQM record");
                return;
            }
            _log.Info("SQM record created successfully");
        }

        /// <summary>
        /// This calls the same CreateSQMDialConnectionRecord as the connection case. Whether the
        /// record is a start or a stop record is carried by IsStartRecord, which the caller sets.
        /// </summary>
        public void CreateAndUploadSQMDisconnectionRecord(CSQMDialSessionParams sqmDialParams)
        {
            bool result = false;

            // Call ConnectivityManager to create the SQMDialConnectionRecord
            result = _connectivitySDK.CreateSQMDialConnectionRecord(sqmDialParams);
            if (!result)
            {
                _log.Error("Couldn't create SQM record");
                return;
            }
            _log.Info("SQM record created successfully");
        }

        private void PerformSQMUpload()
        {
            //Get the path of the "Queued" folder
            String queuedFolderPath = Path.Combine(SQMQueuedRecordsFolderPath, "SQMConnection");

            //Get all the file names that are present in the Queued folder
            String[] queuedFileNames = Directory.GetFiles(queuedFolderPath, "*.xml");

            if(queuedFileNames.Length <= 0)
            {
                _log.Info("SQMUploader : No Files to upload");
                return;
            }

            // Rename all processing_ files to pending
            foreach (String queuedFileName in queuedFileNames)
            {
                String fileName = Path.GetFileNameWithoutExtension(queuedFileName);

                // A name containing "processing" is left over from an earlier pass that did not
                // finish. It is given a fresh Pending_ name so the second loop handles it again.
                if (fileName.Contains("processing"))
                {
                    // The name is built from DateTime.Now.Ticks. While a file with that name
                    // exists, the loop sleeps 1 ms and builds a new name, so no existing file is
                    // overwritten.
                    String renamefileName = queuedFolderPath + "\\" + "Pending_" + DateTime.Now.Ticks.ToString() + ".xml";
                    while (File.Exists(renamefileName))
                    {
                        System.Threading.Thread.Sleep(1);
                        renamefileName = queuedFolderPath + "\\" + "Pending_" + DateTime.Now.Ticks.ToString() + ".xml";
                    }
                    File.Copy(queuedFileName, renamefileName);
                    File.Delete(queuedFileName);
                }
            }

            // The folder is listed again, so the second loop sees the new Pending_ names rather
            // than the old processing ones.
            queuedFileNames = Directory.GetFiles(queuedFolderPath, "*.xml");
            foreach (String queuedFileName in queuedFileNames)
            {
                String filename = Path.GetFileNameWithoutExtension(queuedFileName);

                // Rename the queued file to be uploaded
                String renamedFilePath = queuedFolderPath + "\\" + filename + "_processing_" + DateTime.Now.Ticks.ToString() + ".xml";
                if (File.Exists(renamedFilePath))
                {
                    File.Delete(renamedFilePath);
                }

                try
                {
                    // If the move fails, for instance because the file is locked, that file is
                    // skipped and keeps its current name for a later pass.
                    File.Move(queuedFileName, renamedFilePath);
                }
                catch (Exception ex)
                {
                    String s = ex.Message;
                    continue;
                }

                _log.Info("SQMUploader : Uploading file {0}", renamedFilePath);
                // Upload the queued to the server
                bool bRet = UploadRecords(renamedFilePath);

                if (bRet)
                {
                    // Upload was successful. Delete the file as it is no longer needed
                    File.Delete(renamedFilePath);
                }
                else
                {
                    _log.Info("SQMUploader : Failed to upload file. MArking it as a pending file");
                    // Rename the file to a new pending name
                    String renameFileName = queuedFolderPath + "\\" + "Pending_" + DateTime.Now.Ticks.ToString() + ".xml";
                    while (File.Exists(renameFileName))
                    {
                        System.Threading.Thread.Sleep(1);
                        renameFileName = queuedFolderPath + "\\" + "Pending_" + DateTime.Now.Ticks.ToString() + ".xml";
                    }
                    File.Move(renamedFilePath, renameFileName);
                }
            }            
        }

        /// <summary>
        /// Every read builds the path and creates the NGC\SQM and Queued folders when they are
        /// missing, so each access touches the file system.
        /// </summary>
        private String SQMQueuedRecordsFolderPath
        {
            get
            {
                // Get the SQM records queue path first
                String uploadFolderTemp = "Queued";
                String uploadFolderSQMTemp = "SQM";
                String uploadFolderSYDETIXTemp = "NGC";
                String uploadFolderCommonTemp = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                String uploadFolder = Path.Combine(uploadFolderCommonTemp, uploadFolderSYDETIXTemp);
                uploadFolder = Path.Combine(uploadFolder, uploadFolderSQMTemp);

                // Create the directory if it doesn't exist
                if (!Directory.Exists(uploadFolder))
                {
                    Directory.CreateDirectory(uploadFolder);
                }

                uploadFolder = Path.Combine(uploadFolder, uploadFolderTemp);
                if (!Directory.Exists(uploadFolder))
                {
                    Directory.CreateDirectory(uploadFolder);
                }
                return uploadFolder;
            }
        }

        private bool UploadRecords(String filename)
        {
            // Produces "sydeTix.Updater.UploadFile SQMConnection;<path>"; the upload counts as
            // successful only when the command returns 0.
            String cmd = String.Format("{0} {1};{2}", "sydeTix.Updater.UploadFile", "SQMConnection", filename);
            string cmdOutString;
            // Both the status and the command output are logged, whether the command succeeds or
            // fails.
            int ret = EPCmdProxy.Instance.ExecuteEPCmd(cmd, out cmdOutString);
            if (ret != 0)
            {
                _log.Error("Failed to execute command {0}, status {1}, message {2}", cmd, ret, cmdOutString);
                return false;
            }
            _log.Info("Successfully executed command {0}, status {1}, message {2}", cmd, ret, cmdOutString);
            return true;
        }
        private String RetrieveProfileId()
        {
            string cmdOutput;
            //get the value of profileID from the bus
            string cmd = "var /get profileID";
            // A nonzero status yields an empty string, the same behaviour as
            // DialUtil.RetrieveValueFromBus("profileID").
            if (EPCmdProxy.Instance.ExecuteEPCmd(cmd, out cmdOutput) != 0)
            {
                cmdOutput = String.Empty;
            }
            return cmdOutput;
        }
    }
}
