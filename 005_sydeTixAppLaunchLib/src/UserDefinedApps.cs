/*
 * Keeps in-memory tables of user-defined launchable apps and named events, filled from the quick
 * launch XML config file and kept in step with it. Initialize creates the per-user QuickLaunch
 * data folder if needed, starts a watcher on the config file, then does the first load. A later
 * create or change of the file reloads it after a one-second pause, and a delete empties both
 * tables. One static lock serializes the watcher handlers with GetAppXML. UpdateUserDefinedApps
 * writes new XML text to the file, or deletes it on empty input, which the watcher then sees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using sydeTix.Logger;
using sydeTix.galroLor;
using sydeTix.PluginConstants;

namespace sydeTix.AppLaunchLib
{
    using AppLauncher = sydeTix.PluginConstants.AppLauncher;

    /// <summary>
    /// Class for reading User defined applications from the quick launch XML file.
    /// </summary>
    class UserDefinedApps : DefinedApps
    {
        public UserDefinedApps()
        {
            AppDefinedBy = "UserDefined";
            ConfigFile = "QuickLaunchApps.xml";
            ConfigFilePath = AppUtil.GetQuickLaunchConfigFile();
        }

        /// <summary>
        /// The watcher starts before the first load, so any edit made after this point triggers a
        /// reload of its own.
        /// </summary>
        public override void Initialize()
        {
            CreateDataFolderIfAbsent();
            InitFileWatch();
            LoadUserDefinedApps();
        }

        private void InitFileWatch()
        {
            String fileName = ConfigFilePath;

            // The watcher covers the whole directory, but the filter narrows events to the config
            // file's name, so other files there raise nothing.
            _configFileWatcher = new FileSystemWatcher(Path.GetDirectoryName(fileName));
            _configFileWatcher.Filter = Path.GetFileName(fileName);
            _configFileWatcher.Created += new FileSystemEventHandler(ConfigFileWatcher_Created);
            _configFileWatcher.Changed += new FileSystemEventHandler(ConfigFileWatcher_Changed);
            _configFileWatcher.Deleted += new FileSystemEventHandler(ConfigFileWatcher_Deleted);
            _configFileWatcher.EnableRaisingEvents = true;
        }

        private void ConfigFileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // The sleep happens inside the lock, so overlapping events queue behind it and each
            // reload in turn sees the finished file. One save can raise several Changed events,
            // and each one reloads.
            lock (_configLock)
            {
                // Sleeping for a second to allow it to be lib to read.
                System.Threading.Thread.Sleep(1000);

                LoadUserDefinedApps();
            }
        }

        private void ConfigFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            lock (_configLock)
            {
                // Sleeping for a second to allow it to be lib to read.
                System.Threading.Thread.Sleep(1000);

                LoadUserDefinedApps();
            }
        }

        private void ConfigFileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            lock (_configLock)
            {
                // A deleted file leaves no stale entries: both tables become empty, as they would
                // after a load that finds no file.
                _definedEvents.Clear();
                _definedApps.Clear();
            }
        }

        private void CreateDataFolderIfAbsent()
        {
            String dataFolder = Path.Combine(AppUtil.GetCurrentUserAppDataPath(), "QuickLaunch");

            if (!Directory.Exists(dataFolder))
                Directory.CreateDirectory(dataFolder);
        }

        /// <summary>
        /// Loads the user defined applications from the config file.
        /// </summary>
        private void LoadUserDefinedApps()
        {
            // Both tables are cleared before the file is checked, so a missing file or a failed
            // parse leaves them empty or partly filled, never holding old data.
            _definedApps.Clear();
            _definedEvents.Clear();
            string file = AppUtil.GetQuickLaunchConfigFile();
            if (!File.Exists(file))
            {
                _log.Info("AppLauncherPlugin: Configuration file is missing or no config defined {0}", ConfigFile);
                return;
            }
            XmlSerializer ds = new XmlSerializer(typeof(AppLauncher));
            TextReader tr = null;
            try
            {
                tr = SecuredXML.ReadXMLWithReader(file, SecuredXML.UnSecureOption.None);
                AppLauncher appLauncher = (AppLauncher)ds.Deserialize(tr);
                if (appLauncher != null && appLauncher.UserDef != null)
                {
                    foreach (AppToLaunch app in appLauncher.UserDef.AppList)
                    {
                        // Keys are lower-cased, so lookups ignore case. For duplicate ids the
                        // first entry wins: with "Calc" then "calc", only the first is kept.
                        string appId = app.AppId.ToLower();
                        if (!_definedApps.ContainsKey(appId))
                        {
                            AppLaunchWrapper alw = new AppLaunchWrapper(app);
                            _definedApps.Add(appId, alw);
                        }
                    }

                    foreach (Event eve in appLauncher.UserDef.EventList)
                    {
                        List<string> list = new List<string>();
                        // App ids inside an event are lower-cased to match the keys of the app
                        // table. Among events with the same name, only the first one's list is
                        // kept.
                        foreach (AppID app in eve.AppList)
                        {
                            list.Add(app.Value.ToLower());
                        }
                        if (!_definedEvents.ContainsKey(eve.Name.ToLower()))
                        {
                            _definedEvents.Add(eve.Name.ToLower(), list);
                        }

                    }
                }
                tr.Close();
            }
            catch (Exception ex)
            {
                // If the failure comes partway through, the entries added before the exception
                // stay in the tables.
                _log.Error("AppLauncherPlugin: Failed to Read AppLauncher configuration File {0}" + ex.Message, ConfigFile);
                if (tr != null)
                    tr.Close();
            }

        }

        public override StringBuilder GetAppXML()
        {
            StringBuilder appXML;
            lock (_configLock)
            {
                // The lock stops the base XML from being built while a watcher reload is clearing
                // or refilling the tables.
                appXML = base.GetAppXML();
            }
            return appXML;
        }
        /// <summary>
        /// Null or empty input deletes the file, which fires the Deleted handler. Other input
        /// overwrites the file as UTF-8 text, and the watcher then reloads it. Errors are logged,
        /// not thrown.
        /// </summary>
        public void UpdateUserDefinedApps(string definedApps)
        {
            string definedAppsFile = AppUtil.GetQuickLaunchConfigFile();

            try
            {
                CreateDataFolderIfAbsent();
                if (String.IsNullOrEmpty(definedApps))
                {
                    if (File.Exists(definedAppsFile))
                    {
                        File.Delete(definedAppsFile);
                    }
                }
                else
                {
                    using (TextWriter writer = new StreamWriter(definedAppsFile, false, Encoding.UTF8))
                    {
                        writer.Write(definedApps);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("AppLauncherPlugin: Error while updating user defined applications. Error - {0}", ex.Message);
            }
        }

        /// <summary>
        /// The lock is static, so every instance shares it.
        /// </summary>
        private static readonly Object _configLock = new Object();
        private FileSystemWatcher _configFileWatcher;
    }
}
