/*
 * Builds a migration plugin that runs a registry-driven migration when constructed and listens for
 * migrator events. If the config registry key exists, it also tries an uninstall right away and
 * registers a static handler for two bus messages. The bus later calls OnMsgHandler by name. A
 * connection message bumps a counter and tries an uninstall by connection count, and a logon
 * message tries one by installed days. When an UninstallCompletedEvent arrives, the messages are
 * unregistered and the config key is deleted, so later constructions skip registration. Dispose
 * detaches the event handler and unregisters.
 */
using System;
using System.Text;
using sydeTix.Constants;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using Microsoft.Win32;

namespace sydeTix.Migrator
{
    public class MigratorPlugin: IDisposable
    {
        /// <summary>
        /// Fully qualified static method name handed to the bus on registration; it has to match
        /// this class's namespace, name and OnMsgHandler or registered messages reach nothing.
        /// </summary>
        private const string MsgHandlerName = "sydeTix.Migrator.OnMsgHandler";
        /// <summary>
        /// Value name read under the migration key; only a value equal to "yes" after lowercasing
        /// triggers migration.
        /// </summary>
        private const string REMOVE_IPC = "RemoveiPC";
        private static readonly AppLog _log;
        /// <summary>
        /// Guards register and unregister so each command pair is sent once per state change;
        /// Dispose after an uninstall event sends nothing.
        /// </summary>
        private bool _MessagesRegistered;

        /// <summary>
        /// Runs once before any instance or static handler call, so _log is set even when the bus
        /// calls OnMsgHandler directly.
        /// </summary>
        static MigratorPlugin()
        {
            AppLog.Initialize("BusPlugins.log", null);
            _log = new AppLog("`MIG: ", true);
        }

        public MigratorPlugin()
        {
            Initialize();
        }

        #region IDisposable members

        public void Dispose()
        {
            MigratorEventPublisher.OnIPCMigratorEvent -= OnMigratorEvent;
            UnregisterMessages();
        }

        #endregion

        #region helper members

        /// <summary>
        /// Only the first space-separated token is matched, e.g. "ConnManager.MsgConnected extra"
        /// goes to OnInternetConnectedMsg. Other tokens are logged and ignored, and 0 is returned
        /// in every case, including after an exception.
        /// </summary>
        public static int OnMsgHandler(string parameter, ref StringBuilder outputstr)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                outputstr.AppendLine("MigratorPlugin OnMsgHandler:: No message provided\r\nusage:\r\n OnMsgHandler <message>\r\n ");
                return 0;
            }
            try
            {
                string message = parameter.Split(' ')[0];
                _log.Info("MigratorPlugin: OnMsgHandler:: got message {0}", message);
                switch (message)
                {
                    case "ConnManager.MsgConnected":
                        OnInternetConnectedMsg();
                        break;
                    case "OS.MsgSessionChange.SessionLogon":
                        OnOSSessionLogon();
                        break;
                }
            }
            catch (Exception exp)
            {
                _log.Error("Exception for message {0}. Error - {1}", parameter, exp.Message);
            }
            return 0;
        }

        private static void OnInternetConnectedMsg()
        {
            var conn = EPCmdProxy.Instance.GetBusVariableValue("inheritedConnection", true);
            // A missing or empty variable, or any text other than "false" ignoring case, skips
            // both the counter and the uninstall attempt.
            if (!string.IsNullOrEmpty(conn) && conn.Equals("false", StringComparison.CurrentCultureIgnoreCase))
            {
                MigratorPluginRegistry.IncrementConnectionCounter();
                UninstallIPC(UninstallCondition.InitiatedConnections);
            }
        }

        private static void OnOSSessionLogon()
        {
            UninstallIPC(UninstallCondition.InstalledDays);
        }

        private void Initialize()
        {
            _log.Info("Migrator plugin initializing");
            // Migration is checked on every construction, whether or not the config key exists.
            MigrateIPC();

            // Subscribing before the first uninstall attempt means a completion event published
            // during that attempt reaches OnMigratorEvent.
            MigratorEventPublisher.OnIPCMigratorEvent += OnMigratorEvent;

            //We dont want to register messages if the app removal config regkey does not exist
            if (MigratorPluginRegistry.ConfigRegkeyExists())
            {
                //Try uninstalling the app
                UninstallIPC(UninstallCondition.InstalledDays);
                RegisterMessages();
                _log.Info("Migrator plugin initialized");
            }
            else
            {
                _log.Info("Migrator plugin initialized. Plugin message registration not required as config registry key does not exist.");
            }
        }

        private void RegisterMessages()
        {
            if (_MessagesRegistered) return;
            var proxy = EPCmdProxy.Instance;
            var outstr = string.Empty;
            // Both messages route to the same static handler, which tells them apart by the first
            // token.
            proxy.ExecuteEPCmd(string.Format("message /register /m {0} {1}", "ConnManager.MsgConnected", MsgHandlerName), out outstr);
            proxy.ExecuteEPCmd(string.Format("message /register /m {0} {1}", "OS.MsgSessionChange.SessionLogon", MsgHandlerName), out outstr);
            _log.Info("Registered for plugin messages");
            _MessagesRegistered = true;
        }

        private void UnregisterMessages()
        {
            if (!_MessagesRegistered) return;
            var proxy = EPCmdProxy.Instance;
            var outstr = string.Empty;
            proxy.ExecuteEPCmd(string.Format("message /unregister {0} {1}", "ConnManager.MsgConnected", MsgHandlerName), out outstr);
            proxy.ExecuteEPCmd(string.Format("message /unregister {0} {1}", "OS.MsgSessionChange.SessionLogon", MsgHandlerName), out outstr);
            _log.Info("Unregistered plugin messages");
            _MessagesRegistered = false;
        }

        void OnMigratorEvent(object sender, AbstractMigratorEvent evt)
        {
            // Null events and any event type other than UninstallCompletedEvent are ignored.
            if (evt == null) return;

            if (evt is UninstallCompletedEvent)
            {
                _log.Info("Got UninstallCompletedEvent event");
                UnregisterMessages();
                // With the key gone, later constructions skip the startup uninstall attempt and
                // message registration.
                MigratorPluginRegistry.DeleteConfigRegkey();
            }
        }

        static void MigrateIPC()
        {
            RegistryKey migrationKey = null;
            try
            {
                _log.Info("Checking if migration required");
                // Opened read-only under HKLM; the finally block closes it on every path,
                // including the early return.
                migrationKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MigrationPath);

                if (null == migrationKey)
                {
                    _log.Info("Migration regkey not set, no migration required");
                    return;
                }

                var removeIpcValue = migrationKey.GetValue(REMOVE_IPC) as string;
                var shouldRemoveIpc = false;
                
                if (!string.IsNullOrEmpty(removeIpcValue))
                {
                    shouldRemoveIpc = removeIpcValue.ToLower().Equals("yes");
                }
                
                if (shouldRemoveIpc)
                {
                    IAppMigrator ipcMigrator = new IPCMigrator(_log);
                    ipcMigrator.Migrate();
                }
            }
            catch (Exception exp)
            {
                // Errors from opening the key or migrating are logged and swallowed so
                // construction continues.
                _log.Error(exp);
            }
            finally
            {
                if (migrationKey != null)
                {
                    migrationKey.Close();
                }
            }
        }

        static void UninstallIPC(UninstallCondition condition)
        {
            // A fresh migrator is created per attempt, so this class keeps no migrator state
            // between calls.
            IAppMigrator ipcMigrator = new IPCMigrator(_log);
            ipcMigrator.Uninstall(condition);
        }

        #endregion
    }
}
