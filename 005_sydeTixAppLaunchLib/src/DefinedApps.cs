using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using sydeTix.Logger;
using sydeTix.PluginConstants;

namespace sydeTix.AppLaunchLib
{
    /// <summary>
    /// One set of launchable applications (administrator- or user-defined): the applications by
    /// lower-case id and, by lower-case event name, the ids of the applications each event launches.
    /// </summary>
    abstract class DefinedApps
    {
        protected static readonly AppLog _log = new AppLog("`AL:", true);

        protected readonly Dictionary<string, AppLaunchWrapper> _definedApps = new Dictionary<string, AppLaunchWrapper>();
        protected readonly Dictionary<string, List<string>> _definedEvents = new Dictionary<string, List<string>>();

        /// <summary>"AdminDefined" or "UserDefined": the set's element in the AppLauncher XML.</summary>
        public string AppDefinedBy { get; protected set; }
        public string ConfigFile { get; protected set; }
        public string ConfigFilePath { get; protected set; }

        public abstract void Initialize();

        /// <summary>
        /// The set as an AppLauncher document holding only this set's element.
        /// </summary>
        public virtual StringBuilder GetAppXML()
        {
            BaseDefinedApps set = AppDefinedBy == "UserDefined" ? (BaseDefinedApps)new sydeTix.PluginConstants.UserDefinedApps() : new sydeTix.PluginConstants.AdminDefinedApps();
            foreach (AppLaunchWrapper app in _definedApps.Values)
            {
                set.AppList.Add(app.App);
            }
            foreach (KeyValuePair<string, List<string>> definedEvent in _definedEvents)
            {
                var eve = new Event { Name = definedEvent.Key };
                foreach (string appId in definedEvent.Value)
                {
                    eve.AppList.Add(new AppID { Value = appId });
                }
                set.EventList.Add(eve);
            }

            var document = new sydeTix.PluginConstants.AppLauncher();
            if (set is sydeTix.PluginConstants.AdminDefinedApps)
                document.AdminDef = (sydeTix.PluginConstants.AdminDefinedApps)set;
            else
                document.UserDef = (sydeTix.PluginConstants.UserDefinedApps)set;

            var xml = new StringWriter();
            new XmlSerializer(typeof(sydeTix.PluginConstants.AppLauncher)).Serialize(xml, document);
            return xml.GetStringBuilder();
        }

        /// <summary>Null when the set has no application with this id (any case).</summary>
        public AppLaunchWrapper GetApp(string appId)
        {
            AppLaunchWrapper app;
            return _definedApps.TryGetValue(appId.ToLower(), out app) ? app : null;
        }

        /// <summary>The applications the event (any case) launches, in their configured order.</summary>
        public List<AppLaunchWrapper> GetEventApps(string eventName)
        {
            var apps = new List<AppLaunchWrapper>();
            List<string> appIds;
            if (_definedEvents.TryGetValue(eventName.ToLower(), out appIds))
            {
                foreach (string appId in appIds)
                {
                    AppLaunchWrapper app = GetApp(appId);
                    if (app != null)
                        apps.Add(app);
                }
            }
            return apps;
        }
    }
}
