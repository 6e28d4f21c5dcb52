using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using sydeTix.galroLor;
using sydeTix.PluginConstants;

namespace sydeTix.AppLaunchLib
{
    /// <summary>
    /// The applications the administrator defines in the active profile's AppLauncher.xml
    /// (its AdminDefined element); reloaded when the profile is updated.
    /// </summary>
    class AdminDefinedApps : DefinedApps
    {
        private static readonly Object _configLock = new Object();

        public AdminDefinedApps()
        {
            AppDefinedBy = "AdminDefined";
            ConfigFile = AppUtil.AdminConfigFile;
        }

        public override void Initialize()
        {
            Reload();
        }

        /// <summary>
        /// Reads the active profile's file again; false, with no applications left, when it is
        /// missing or cannot be read.
        /// </summary>
        public bool Reload()
        {
            lock (_configLock)
            {
                _definedApps.Clear();
                _definedEvents.Clear();
                ConfigFilePath = AppUtil.GetAdminConfigFile();
                if (!File.Exists(ConfigFilePath))
                {
                    _log.Info("AppLauncherPlugin: Configuration file is missing or no config defined {0}", ConfigFilePath);
                    return false;
                }

                try
                {
                    sydeTix.PluginConstants.AppLauncher appLauncher;
                    using (TextReader tr = SecuredXML.ReadXMLWithReader(ConfigFilePath, SecuredXML.UnSecureOption.None))
                    {
                        appLauncher = (sydeTix.PluginConstants.AppLauncher)new XmlSerializer(typeof(sydeTix.PluginConstants.AppLauncher)).Deserialize(tr);
                    }
                    if (appLauncher != null && appLauncher.AdminDef != null)
                    {
                        foreach (AppToLaunch app in appLauncher.AdminDef.AppList)
                        {
                            string appId = app.AppId.ToLower();
                            if (!_definedApps.ContainsKey(appId))
                                _definedApps.Add(appId, new AppLaunchWrapper(app));
                        }
                        foreach (Event eve in appLauncher.AdminDef.EventList)
                        {
                            var list = new List<string>();
                            foreach (AppID app in eve.AppList)
                                list.Add(app.Value.ToLower());
                            if (!_definedEvents.ContainsKey(eve.Name.ToLower()))
                                _definedEvents.Add(eve.Name.ToLower(), list);
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    _log.Error("AppLauncherPlugin: Failed to Read AppLauncher configuration File {0} {1}", ConfigFilePath, ex.Message);
                    return false;
                }
            }
        }

        public override StringBuilder GetAppXML()
        {
            lock (_configLock)
            {
                return base.GetAppXML();
            }
        }
    }
}
