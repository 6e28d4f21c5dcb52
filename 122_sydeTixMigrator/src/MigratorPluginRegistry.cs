/*
 * Static helpers read, update, log and delete the migrator plugin key under HKEY_LOCAL_MACHINE,
 * sharing one AppLog. Every helper except DeleteConfigRegkey opens the key at
 * Consts.LocalMachine_MigratorPluginPath itself and closes it before returning, so the calls need
 * no order. A missing key makes each helper do nothing or return its default. IPCMigrator reads
 * the counter through GetConnectionCounter when deciding whether to uninstall, while
 * IncrementConnectionCounter adds one to the stored count.
 */
using System;
using System.Text;
using Microsoft.Win32;
using sydeTix;
using sydeTix.Logger;
using sydeTix.Constants;

namespace sydeTix.Migrator
{
    class MigratorPluginRegistry
    {
        /// <summary>
        /// Value names under the plugin key, except AppDataPath, which IPCMigrator reads from the
        /// mobility client key instead.
        /// </summary>
        public const string RegKeyInstallPath = "AppDataPath";
        public const string RemoveIPC = "RemoveiPC";
        public const string InstallDate = "InstallDate";
        public const string MaxConnections = "MaxConnections";
        public const string MaxDays = "MaxDays";
        public const string ConnectionCounter = "ConnectionCounter";

        static IAppLog _log = new AppLog("`MIG: ", true);

        /// <summary>
        /// Deletes the whole plugin key with its subkeys after logging its contents; a missing key
        /// or denied access is logged and ignored.
        /// </summary>
        public static void DeleteConfigRegkey()
        {
            try
            {
                LogRegistryData("Deleting registry keys");
                Registry.LocalMachine.DeleteSubKeyTree(Consts.LocalMachine_MigratorPluginPath);                
                _log.Info("Deleted registry keys");
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        /// <summary>
        /// Opens the key read-only just to test that it exists; unlike the other helpers, any
        /// exception from OpenSubKey reaches the caller.
        /// </summary>
        public static bool ConfigRegkeyExists()
        {
            bool exists = false;

            RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MigratorPluginPath);
            if (key != null)
            {
                exists = true;
                key.Close();
            }

            return exists;
        }

        /// <summary>
        /// Opens the key writable and proceeds only when RemoveiPC parses as a Boolean, either true
        /// or false. It reads the counter, which defaults to 0, adds one and writes it back as a
        /// DWORD. Example: a stored 4 becomes 5, and a missing counter becomes 1.
        /// </summary>
        public static void IncrementConnectionCounter()
        {
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MigratorPluginPath, true);
                if (key != null)
                {
                    string value = (string)key.GetValue(MigratorPluginRegistry.RemoveIPC, "false");
                    bool flRemove = false;
                    if (!Boolean.TryParse(value, out flRemove))
                        return;

                    // It is not necessary to read or check the MaxConnections key here
                    int counter = 0;
                    object counterObj = key.GetValue(MigratorPluginRegistry.ConnectionCounter, 0);
                    // Convert.ToInt32 accepts the stored DWORD or a numeric string; a non-numeric
                    // value throws and is logged.
                    counter = Convert.ToInt32(counterObj);
                    counter++;
                    key.SetValue(ConnectionCounter, counter, RegistryValueKind.DWord);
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
        }

        /// <summary>
        /// Returns 0 when the key is missing, when RemoveiPC does not parse, or on any error; a
        /// RemoveiPC of false still returns the stored count.
        /// </summary>
        public static int GetConnectionCounter()
        {
            int counter = 0;
            RegistryKey key = null;           
            try
            {
                key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MigratorPluginPath);
                if (key != null)
                {
                    string value = (string)key.GetValue(RemoveIPC, "false");
                    bool flRemove = false;
                    if (!Boolean.TryParse(value, out flRemove))
                        return counter;

                    object counterObj = key.GetValue(MigratorPluginRegistry.ConnectionCounter, 0);
                    counter = Convert.ToInt32(counterObj);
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

            return counter;
        }

        /// <summary>
        /// Writes all five plugin values into one log entry headed by tag. A missing key is logged
        /// only at verbose level. A value stored in a type other than the cast expects throws, and
        /// only the exception is logged.
        /// </summary>
        public static void LogRegistryData(string tag)
        {
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MigratorPluginPath);
                if (key != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(tag);
                    sb.AppendLine("==== MigratorPlugin Regkeys ====");
                    sb.AppendLine(string.Format("Key: {0}, Value: {1}", RemoveIPC, (string)key.GetValue(RemoveIPC)));
                    sb.AppendLine(string.Format("Key: {0}, Value: {1}", InstallDate, (string)key.GetValue(InstallDate)));
                    sb.AppendLine(string.Format("Key: {0}, Value: {1}", MaxConnections, (int)key.GetValue(MaxConnections, 0)));
                    sb.AppendLine(string.Format("Key: {0}, Value: {1}", MaxDays, (int)key.GetValue(MaxDays, 0)));
                    sb.AppendLine(string.Format("Key: {0}, Value: {1}", ConnectionCounter, (int)key.GetValue(ConnectionCounter, 0)));
                    sb.AppendLine("================================");
                    _log.Info(sb.ToString());
                }
                else
                {
                    _log.Verbose("Migrator plugin registry does not exist...");
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }
    }
}
