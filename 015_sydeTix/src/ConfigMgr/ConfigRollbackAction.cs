/*
 * Restores a configuration file from the ".backup" copy that BackupReplaceAction writes.
 * ExecuteAction rejects null or empty arguments with ArgumentException and keeps them in fields.
 * PerformRollBack then copies the backup from the backed-up folder over the same file name in the
 * rollback folder. A missing backup or a failed copy is logged and returned as false, never
 * thrown.
 */
using System;
using System.IO;
using sydeTix.Logger;

namespace sydeTix.ConfigMgr
{
    class ConfigRollbackAction : AbstractAction
    {
        private IAppLog _log;
        private string _fileName;
        private string _backedupFilePath;
        private string _rollbackFilePath;

        /// <summary>
        /// Internal constructor, so only code in this assembly creates it, as BackupReplaceAction
        /// does after a failed replace.
        /// </summary>
        internal ConfigRollbackAction()
        {
            _log = new AppLog();
        }

        public override bool ExecuteAction(string backedupFilePath, string rollbackFilePath, string fileName)
        {
            _log.TraceEnter();

            bool retVal = false;
            if (string.IsNullOrEmpty(backedupFilePath))
                throw new ArgumentException("backedupFilePath can't be null or empty");

            if (string.IsNullOrEmpty(rollbackFilePath))
                throw new ArgumentException("rollbackFilePath can't be null or empty");

            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName can't be null or empty");

            _fileName = fileName;
            _backedupFilePath = backedupFilePath;
            _rollbackFilePath = rollbackFilePath;

            retVal = PerformRollBack();

            _log.TraceExit();
            return retVal;
        }

        private bool PerformRollBack()
        {
            bool retVal = false;
            _log.TraceEnter();
            try
            {
                string rollbackFileWithPath = Path.Combine(_rollbackFilePath, _fileName);
                string backedupFileWithPath = Path.Combine(_backedupFilePath, _fileName);
                // The backup name appends the extension, so "Engine.xml" looks for "Engine.xml.backup",
                // matching what BackupReplaceAction writes.
                string backedupFileNameWithBackupExt = backedupFileWithPath + BackupReplaceAction.backExtension;

                bool backedupFile = File.Exists(backedupFileNameWithBackupExt);
                if (backedupFile)
                {
                    // Overwrite is allowed because the target may still exist, or may have been
                    // deleted by a replace that failed at the move.
                    File.Copy(backedupFileNameWithBackupExt, rollbackFileWithPath, true);
                    retVal = true;
                }
                else
                {
                    // With no backup there is nothing to restore; the target is left as it is and
                    // false is returned.
                    _log.Info("Backedup config file doesn't exists at {0}", backedupFileNameWithBackupExt);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            _log.TraceExit();
            return retVal;
        }
    }
}
