using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.PluginConstants;

namespace iMobility.Util
{
    /// <summary>
    /// The quick-launch applications of the AppLauncher plug-in (its GetInfo and
    /// GetUserDefinedInfo bus commands), read once and kept until InvalidateCache, which raises
    /// Updated on the new reading; LaunchApplication asks the plug-in to start one.
    /// </summary>
    public class AppLaunchUtil
    {
        static readonly IAppLog _log = new AppLog("`AL:", true);
        static readonly object _lock = new object();
        static AppLaunchUtil _instance;
        static event EventHandler _updated;

        AppLaunchUtil()
        {
            AdminApps = ReadApps("sydeTix.AppLauncher.GetInfo", o => o.AdminDef);
            UserApps = ReadApps("sydeTix.AppLauncher.GetUserDefinedInfo", o => o.UserDef);
        }

        public static AppLaunchUtil Instance
        {
            get
            {
                lock (_lock)
                {
                    return _instance ?? (_instance = new AppLaunchUtil());
                }
            }
        }

        /// <summary>
        /// Raised after the applications changed and were read again.
        /// </summary>
        public event EventHandler Updated
        {
            add { _updated += value; }
            remove { _updated -= value; }
        }

        public List<AppToLaunch> AdminApps { get; private set; }

        public List<AppToLaunch> UserApps { get; private set; }

        /// <summary>
        /// Whether the user may edit the quick-launch applications (the branding's app toolbar
        /// setting).
        /// </summary>
        public bool IsUserEditEnabled
        {
            get { return UIConfig.Instance.HasAppToolbar && UIConfig.Instance.IsAppToolbarEnabled.UserCanEdit; }
        }

        public static void InvalidateCache()
        {
            lock (_lock)
            {
                _instance = null;
            }
            var handler = _updated;
            if (handler != null)
            {
                handler(Instance, EventArgs.Empty);
            }
        }

        public static void LaunchApplication(AppToLaunch app)
        {
            _log.Info("Launching application '{0}'", app.AppId);
            EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.AppLauncher.LaunchApp {0}", app.AppId);
        }

        static List<AppToLaunch> ReadApps(string command, Func<AppLauncher, BaseDefinedApps> select)
        {
            try
            {
                string xml;
                if (EPCmdProxy.Instance.ExecuteEPCmd(command, out xml) == 0 && !string.IsNullOrEmpty(xml))
                {
                    var document = (AppLauncher)new XmlSerializer(typeof(AppLauncher)).Deserialize(new StringReader(xml));
                    var apps = select(document);
                    if (apps != null)
                    {
                        return apps.AppList;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return new List<AppToLaunch>();
        }
    }
}
