/*
 * Launches the external Migrator.exe tool on background threads, either to migrate and remove or
 * to uninstall, and the uninstall path runs the tool only when a chosen condition holds. Migrate
 * and Uninstall each start a named background thread through ManagedThread.CreateThread. That
 * thread runs _invokeMigrator or _uninstallIPC, with the command-line switch or the condition
 * passed as its object argument. The conditions read the migrator plugin key under
 * HKEY_LOCAL_MACHINE. The RemoveiPC flag must parse as true, and then either the days since
 * InstallDate must reach MaxDays or the connection counter must exceed MaxConnections. After an
 * uninstall launch the thread raises UninstallCompletedEvent through MigratorEventPublisher.
 */
using System;
using System.Threading;
using System.IO;
using System.Diagnostics;
using sydeTix;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.galroLor;
using Microsoft.Win32;

namespace sydeTix.Migrator
{
    /// <summary>
    /// IPCMigrator implements both members by starting a background thread, so the caller gets no
    /// result or error back.
    /// </summary>
    interface IAppMigrator
    {
        void Migrate();
        void Uninstall(UninstallCondition condition);
    }

    /// <summary>
    /// Selects which test _uninstallIPC applies before running the tool; Uninstall skips every test
    /// and always proceeds.
    /// </summary>
    enum UninstallCondition
    {
        Uninstall = 0,
        InstalledDays = 1,
        InitiatedConnections = 2
    }

    class IPCMigrator : IAppMigrator
    {
        private const string MIGRATIONTOOL = "Migrator.exe";        
        private const string CMDmigratAndRemoveIPC = "/removeipc";
        private const string CMDUninstallIPC = "/uninstallipc";
        /// <summary>
        /// Twenty seconds (1000 ms × 20), slept only before an uninstall triggered by
        /// InstalledDays.
        /// </summary>
        private const int GRACE_SLEEP_TIME = 1000 * 20;

        readonly AppLog _log;
	
        public IPCMigrator(AppLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Takes object so it can serve as a ParameterizedThreadStart. A non-string argument
        /// becomes null Arguments through the as cast. The tool's folder comes from the AppDataPath
        /// value under the mobility client key. The process handle is released right after Start
        /// without waiting, so the tool's exit is never observed. Failures in the lookup or the
        /// launch are logged and swallowed.
        /// </summary>
        void _invokeMigrator(Object cmdLine)
        {            
            try
            {
                String sPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, MigratorPluginRegistry.RegKeyInstallPath);
                String migratorPath = Path.Combine(sPath, MIGRATIONTOOL);

                Process p = new Process();
                p.StartInfo.FileName = migratorPath;
                p.StartInfo.Arguments = cmdLine as string;
                p.Start();
                p.Close();
            }
            catch (Exception e)
            {
                _log.Error("Error while invoking migrator.exe");
                _log.Error(e);
            }
        }

        /// <summary>
        /// Runs on the uninstall thread; the argument is the boxed UninstallCondition that
        /// Uninstall passes to Thread.Start.
        /// </summary>
        void _uninstallIPC(object type)
        {
            var condition = (UninstallCondition)type;
            bool invokeMigrator = false;
            _log.Info("Uninstall condition {0}", condition);

            // A value outside the three named members matches no case and leaves invokeMigrator
            // false.
            switch (condition)
            {
                case UninstallCondition.InitiatedConnections:
                    {
                        invokeMigrator = _checkInitiatedConnectionsExceeds();
                        break;
                    }

                case UninstallCondition.InstalledDays:
                    {
                        invokeMigrator = _checkInstalledDaysExceeds();
                        break;
                    }

                case UninstallCondition.Uninstall:
                    {
                        invokeMigrator = true;
                        break;
                    }
            }

            _log.Info("{0}", invokeMigrator ? "Invoking Migrator" : "Condition not met. Will not invoke migrator");
            if (invokeMigrator)
            {
                if (UninstallCondition.InstalledDays == condition)
                {
                    Thread.Sleep(GRACE_SLEEP_TIME);
                }

                _invokeMigrator(CMDUninstallIPC);
                // Raised once the process has been started, not when it exits, and also after a
                // launch failure, because _invokeMigrator swallows its exceptions.
                MigratorEventPublisher.RaiseEvent(new UninstallCompletedEvent());
            }
        }

        /// <summary>
        /// Returns true when either check passes; the connections check runs only when the days
        /// check fails, and each check opens the key on its own.
        /// </summary>
        bool _checkUninstallConditions()
        {
            if (_checkInstalledDaysExceeds())
                return true;

            if (_checkInitiatedConnectionsExceeds())
                return true;

            return false;
        }

        /// <summary>
        /// Returns true only when RemoveiPC parses as true, InstallDate parses as a date, and the
        /// whole days elapsed are at least MaxDays. Example: installed ten days and five hours ago
        /// gives diff.Days 10, which meets MaxDays 10 but not 11.
        /// </summary>
        bool _checkInstalledDaysExceeds()
        {
            bool condition = false;
            RegistryKey key = null;

            try
            {
                key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MigratorPluginPath);
                if (key != null)
                {
                    string value = (string)key.GetValue(MigratorPluginRegistry.RemoveIPC, "false");
                    bool flRemove = false;
                    // An unparseable or false RemoveiPC flag disables the check.
                    if (!Boolean.TryParse(value, out flRemove) || !flRemove)
                        return false;

                    // Get the install date 
                    string installDateStr = key.GetValue(MigratorPluginRegistry.InstallDate) as string;
                    DateTime installedDate = DateTime.Now;
                    if (!DateTime.TryParse(installDateStr, out installedDate))
                    {
                        _log.Info("Failed to get {0} regkey", MigratorPluginRegistry.InstallDate);
                        return false;
                    }

                    // MaxDays must exist as a DWORD; otherwise the unboxing cast throws, and the
                    // catch logs it and leaves the result false.
                    int maximumInstalledDays = (int)key.GetValue(MigratorPluginRegistry.MaxDays);
                    var now = DateTime.Now;
                    // diff.Days counts whole days and is negative for a stored date in the future.
                    TimeSpan diff = now - installedDate;

                    if (diff.Days >= maximumInstalledDays)
                        condition = true;

                    _log.Info("Condition {0} - Installed date({1}) , Current date({2}) , MaxDays {3}",
                        condition ? "satisfied" : "not satisfied",
                        installDateStr, now.ToString("u"), maximumInstalledDays);
                }
            }
            catch (System.Exception e)
            {
                _log.Info("Exception while opening migration regkey {0}", e.Message);
                _log.Error(e);
            }
            finally
            {
                // The finally block also runs on the early returns above, so the key is closed on
                // every path.
                if (key != null)
                    key.Close();
            }

            return condition;
        }

        /// <summary>
        /// Returns true only when RemoveiPC parses as true and the stored counter is strictly
        /// greater than MaxConnections; for example, MaxConnections 5 needs a counter of 6.
        /// </summary>
        bool _checkInitiatedConnectionsExceeds()
        {
            bool condition = false;
            RegistryKey key = null;

            try
            {
                key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MigratorPluginPath);
                if (key != null)
                {
                    string value = (string)key.GetValue(MigratorPluginRegistry.RemoveIPC, "false");
                    bool flRemove = false;
                    if (!Boolean.TryParse(value, out flRemove) || !flRemove)
                        return false;

                    // A missing or non-DWORD MaxConnections throws here and ends in the catch with
                    // false.
                    int maxConnections = (int)key.GetValue(MigratorPluginRegistry.MaxConnections);
                    int connectionCounter = MigratorPluginRegistry.GetConnectionCounter();
                    if (connectionCounter > maxConnections)
                    {
                        _log.Info("Condition satisfied - OM Initiated connections > max configured connections");
                        condition = true;
                    }
                }
            }
            catch (System.Exception e)
            {
                _log.Info("Exception while opening migration regkey {0}", e.Message);
                _log.Error(e);
            }
            finally
            {
                if (key != null)
                    key.Close();
            }

            return condition;
        }

        /// <summary>
        /// Returns at once; a background thread does not keep the process alive, so the tool may
        /// never start if the application exits first.
        /// </summary>
        public void Migrate()
        {            
            ParameterizedThreadStart pts = new ParameterizedThreadStart(_invokeMigrator);
            Thread t = ManagedThread.CreateThread("IPCMigrationThread", pts);
            t.IsBackground = true;
            t.Start(CMDmigratAndRemoveIPC);           
        }

        /// <summary>
        /// The condition is boxed into Thread.Start and unboxed in _uninstallIPC.
        /// </summary>
        public void Uninstall(UninstallCondition condition)
        {
            ParameterizedThreadStart pts = new ParameterizedThreadStart(_uninstallIPC);
            Thread t = ManagedThread.CreateThread("IPCUninstallThread", pts);
            t.IsBackground = true;
            t.Start(condition);
        }
    }
}
