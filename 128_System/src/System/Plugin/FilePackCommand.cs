/*
 * Exposes directory verification through a lazily created shared instance; each call builds a new
 * FilePack and returns its verdict for the given directory.
 */
using sydeTix.Util;
using sydeTix.Bus;

namespace System.Plugin
{
    internal class FilePackCommand
    {

        private readonly object SyncRoot = new object();

        #region Singleton
        public FilePackCommand() { }

        private static readonly object syncRoot = new object();
        private static volatile FilePackCommand instance;
        public static FilePackCommand Instance
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once the instance
                // exists, and the repeat test inside the lock stops two racing threads from each
                // creating one.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new FilePackCommand();
                    }
                }
                return instance;
            }
        }
        #endregion



        /// <summary>
        /// Verifies the files in the given directory.
        /// </summary>
        /// <param name="dir_to_verify">content to verify</param>
        /// <returns>true if the directory is verified</returns>
        public bool VerifyDirectory(string dir_to_verify)
        {

            FilePack fp = new FilePack();

            return fp.VerifyDirectory(dir_to_verify);

        }

    }
}
