using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using sydeTix.Logger;
using sydeTix;

namespace sydeTix.MobilityServiceBootstrap
{
    /// <summary>
    /// This class is just to implement the Migration logic to remove the old IPC from the user hard drive.
    /// </summary>
    public class IPCMigrationInitializer : IMobilityServiceInitializer
    {
        private const string migratorUtil = "Migrator.exe";
        private const string migratorUtilParam = "/removeipc";
        private readonly IAppLog _log;


        public IPCMigrationInitializer(IAppLog log)
        {
            _log = log;
        }
        #region IMobilityServiceInitializer Members

        /// <summary>
        /// Responsible for performing necessary steps for initializing the given service.
        /// </summary>
        public void DoInitialise()
        {
            // The migration runs on its own thread so service startup does not wait for the helper
            // to launch.
            Thread iPCMThread = ManagedThread.CreateThread("IPCMigrationThread", MigrateFromIPC);
            iPCMThread.Start();
        }

        /// <summary>
        /// Responsible for performing necessary steps for uninitializing the given service.
        /// </summary>
        /// <param name="isStoppingService">If true service is shutting down.</param>
        public void DoUnInitialise(bool isStoppingService)
        { }

        /// <summary>
        /// Responsible for doing necessary steps required after resuming from Standby/Hiber mode.
        /// </summary>
        public void DoReinitializeOnResume()
        { }
        /// <summary>
        /// called when all the intializers initialization is completed.
        /// </summary>
        public void SystemInitializationComplete()
        { }

        #endregion

        /// <summary>
        /// Fire and forgettoo Utility in process to remove old IPC from user machine
        /// </summary>
        private void MigrateFromIPC()
        {
            // Every exception is caught, because an unhandled exception on this background thread
            // would end the service process.
            try
            {
                string assemblyPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // The helper must sit in the same folder as this assembly; if it is missing, Start
                // throws and the error is only logged.
                string migratorPath = string.Format(@"{0}\{1}", assemblyPath, migratorUtil);
                Process iPCMigrationProccess = new Process();

                //Construct IPC Migration Command Line
                iPCMigrationProccess.StartInfo.FileName = migratorPath;
                // The migrator is started with only this switch.
                iPCMigrationProccess.StartInfo.Arguments = migratorUtilParam;

                //Intiate IPC Migration

                iPCMigrationProccess.Start();
                // Close only releases this component's handle to the launched process; the
                // migrator keeps running and its exit code is never read, so a failed removal goes
                // unreported here.
                iPCMigrationProccess.Close();

            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

    }
}
