using System;
using System.IO;

namespace sydeTix.galroLor
{
    public static partial class FileUtilities
    {
        /// <summary>
        /// The current user's Startup folder.
        /// </summary>
        public static string WindowsStartupFolderPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Startup);
        }

        /// <summary>
        /// Puts a copy of sourceFile in place of destinationFile, leaving sourceFile as it is. The
        /// copy is written beside the destination first, so the destination is either the old file
        /// or the whole new one. An existing destination is kept as backupFile when one is named.
        /// Returns false when the file system refuses the copy or the replace.
        /// </summary>
        public static bool SafeFileReplace(string sourceFile, string destinationFile, string backupFile)
        {
            string tempFile = destinationFile + ".new";
            try
            {
                File.Copy(sourceFile, tempFile, true);
                if (File.Exists(destinationFile))
                {
                    File.Replace(tempFile, destinationFile, backupFile);
                }
                else
                {
                    File.Move(tempFile, destinationFile);
                }
                return true;
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is UnauthorizedAccessException))
                {
                    throw;
                }
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
                return false;
            }
        }
    }
}
