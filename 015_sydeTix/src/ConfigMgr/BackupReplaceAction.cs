/*
 * Backs up a configuration file to a ".backup" copy beside it, then replaces it with a same-named
 * file moved in from another folder. ExecuteAction checks its three arguments and stores them in
 * fields that the two private steps read. It runs the backup before the replace and returns true
 * only when both succeed. Each step logs its own exceptions and reports them as false. A failed
 * replace restores the backup through ConfigRollbackAction when the old file existed.
 */
using System;
using sydeTix.Logger;
using System.IO;
using System.Threading;

namespace sydeTix.ConfigMgr
{
    public class BackupReplaceAction : AbstractAction
    {
        private string _currentConfigFilePath;
        private string _newConfigtargetFilePath;
        private string _fileName;
        private IAppLog _logger;

        /// <summary>
        /// Shared with ConfigRollbackAction, which must build the same backup name to find the copy
        /// written here.
        /// </summary>
        public const string backExtension = ".backup";

        public BackupReplaceAction()
        {
            _logger = new AppLog();
        }

        /// <summary>
        /// Throws ArgumentException when any argument is null or empty. Every call overwrites the
        /// fields, so one instance holds only the latest call's paths.
        /// </summary>
        public override bool ExecuteAction(string currentConfigFilePath, string newConfigtargetFilePath, string fileName)
        {
            _logger.TraceEnter();

            bool retValue = false;
            if (string.IsNullOrEmpty(currentConfigFilePath))
                throw new ArgumentException("currentConfigFilePath can't be null or empty");

            if (string.IsNullOrEmpty(newConfigtargetFilePath))
                throw new ArgumentException("newConfigtargetFilePath can't be null or empty");

            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName can't be null or empty");

            _currentConfigFilePath = currentConfigFilePath;
            _newConfigtargetFilePath = newConfigtargetFilePath;
            _fileName = fileName;

            bool backupSuccessful = false;

            backupSuccessful = BackupCurrentConfigFile();

            if (backupSuccessful)
            {
                _logger.Info("Backing up {0} was successful", _fileName);
                // The replace runs only after a successful backup, so a rollback copy exists
                // whenever the old file did.
                backupSuccessful = ReplaceCurrentConfigFileWithNewConfigFile();

                if (backupSuccessful)
                {
                    retValue = true;
                    _logger.Info("Replacing {0} was successful", _fileName);
            }
            else
            {
                    retValue = false;
                    _logger.Info("Replacing {0} was not successful", _fileName);
                }
            }
            else
            {
                _logger.Info("Backing up {0} was not successful", _fileName);
                retValue =  false;
            }

            _logger.TraceExit();
            return retValue;
        }

        private bool BackupCurrentConfigFile()
        {
            _logger.TraceEnter();

            bool retVal = false;
            try
            {
                if (!string.IsNullOrEmpty(_currentConfigFilePath))
                {
                    // Paths are joined with a backslash: folder "P" and file "a.xml" give
                    // "P\a.xml" and the backup "P\a.xml.backup".
                    string currentConfigFile = _currentConfigFilePath + "\\" + _fileName;
                    string currentConfigBackUpFile = _currentConfigFilePath + "\\" + _fileName + backExtension;

                    bool exists = File.Exists(currentConfigFile);
                    if (exists)
                    {
                        File.Copy(currentConfigFile, currentConfigBackUpFile, true);
                        retVal = true;
                    }
                    else
                    {
                        // A missing current file is not a failure: there is nothing to back up, so
                        // the replacement still goes ahead.
                        _logger.Info("Config file doesn't exists at {0}", currentConfigFile);
                        retVal = true;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            _logger.TraceExit();
            return retVal;
        }

        private bool ReplaceCurrentConfigFileWithNewConfigFile()
        {
            _logger.TraceEnter();

            bool retVal = false;
            bool currentConfigDeleted = false;
            try
            {
                string currentConfigFile = _currentConfigFilePath + "\\" + _fileName;
                string newConfigtargetFile = _newConfigtargetFilePath + "\\" + _fileName;


                // Records whether the old file existed before deleting it; a rollback is attempted
                // only in that case if the move then fails.
                currentConfigDeleted = File.Exists(currentConfigFile);
                File.Delete(currentConfigFile);
                Thread.Sleep(100);
                File.Move(newConfigtargetFile, currentConfigFile);

                retVal = true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                if (currentConfigDeleted)
                {
                    // Both path arguments are the current folder, so the backup beside the file is
                    // copied back over the file name.
                    new ConfigRollbackAction().ExecuteAction(_currentConfigFilePath, _currentConfigFilePath, _fileName);
                }
            }

            _logger.TraceExit();
            return retVal;
        }
    }
}
