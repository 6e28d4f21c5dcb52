using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using sydeTix.Bus;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.EventsAction
{
    /// <summary>
    /// The actions the active profile's EventActions.xml configures for bus events: a program
    /// started as the logged-on user (or, with SystemMode, as the bus itself), or a bus command
    /// line. A profile without the file configures none.
    /// </summary>
    public class EventActions
    {
        public const string ConfigFileName = "EventActions.xml";

        private static readonly IAppLog _log = new AppLog("EventActions: ", true);

        public static readonly EventActions Instance = new EventActions();

        private readonly object _syncRoot = new object();
        private EventActionsConfig _config = new EventActionsConfig();

        private EventActions()
        {
        }

        public bool Initialize()
        {
            return Reload(ActivePath.GetActiveProfilePath());
        }

        /// <summary>
        /// Reads EventActions.xml from profilePath; false, keeping the actions loaded before, when
        /// the file cannot be read.
        /// </summary>
        public bool Reload(string profilePath)
        {
            string file = Path.Combine(profilePath ?? string.Empty, ConfigFileName);
            EventActionsConfig config = new EventActionsConfig();
            if (File.Exists(file))
            {
                try
                {
                    using (TextReader reader = SecuredXML.ReadXMLWithReader(file))
                    {
                        config = (EventActionsConfig)new XmlSerializer(typeof(EventActionsConfig)).Deserialize(reader);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to read {0}: {1}", file, ex.Message);
                    return false;
                }
            }
            else
            {
                _log.Info("No event actions configured: {0} does not exist", file);
            }

            lock (_syncRoot)
            {
                _config = config;
            }
            return true;
        }

        /// <summary>
        /// Runs the actions of the event in their configured order; a failing action is logged and
        /// the next one still runs.
        /// </summary>
        public void Execute(string eventName)
        {
            foreach (EventAction action in GetActions(eventName))
            {
                try
                {
                    Run(action);
                }
                catch (Exception ex)
                {
                    _log.Error("Action {0} of {1} failed: {2}", action.ID, eventName, ex.Message);
                }
            }
        }

        /// <summary>
        /// Starts the program action with this ID as the bus itself; the output is its process id.
        /// False when no program action has the ID or it cannot be started.
        /// </summary>
        public bool LaunchAppSysMode(string actionId, ref StringBuilder outputstr)
        {
            EventAction action = FindAction(actionId);
            if (action == null || action.Type != EventActionType.Process)
            {
                _log.Error("LaunchAppSysMode: no program action {0}", actionId);
                return false;
            }
            try
            {
                outputstr.Append(StartAsSystem(action));
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("LaunchAppSysMode: {0} failed: {1}", actionId, ex.Message);
                return false;
            }
        }

        private List<EventAction> GetActions(string eventName)
        {
            var actions = new List<EventAction>();
            lock (_syncRoot)
            {
                foreach (EventActionsEvent eve in _config.Events)
                {
                    if (string.Equals(eve.Name, eventName, StringComparison.OrdinalIgnoreCase))
                        actions.AddRange(eve.Actions);
                }
            }
            return actions;
        }

        private EventAction FindAction(string actionId)
        {
            lock (_syncRoot)
            {
                foreach (EventActionsEvent eve in _config.Events)
                {
                    EventAction action = eve.Actions.Find(a => string.Equals(a.ID, actionId == null ? null : actionId.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (action != null)
                        return action;
                }
            }
            return null;
        }

        private void Run(EventAction action)
        {
            if (action.Type == EventActionType.Command)
            {
                var output = new StringBuilder();
                int ret = PluginHelper.PluginManager.ExecuteCommand(action.Command, ref output);
                _log.Info("Action {0}: \"{1}\" returned {2} {3}", action.ID, action.Command, ret, output);
            }
            else if (action.SystemMode)
            {
                StartAsSystem(action);
            }
            else
            {
                int pid; bool exited; int exitCode;
                PluginHelper.CreateProcessAsCurrentUser(action.CommandLine, action.WorkingDirectory, false, -1, out pid, out exited, out exitCode);
                _log.Info("Action {0}: started \"{1}\" as the user, pid {2}", action.ID, action.CommandLine, pid);
            }
        }

        private int StartAsSystem(EventAction action)
        {
            var startInfo = new ProcessStartInfo(action.Program, action.Arguments ?? string.Empty) { UseShellExecute = false };
            if (!string.IsNullOrEmpty(action.WorkingDirectory))
                startInfo.WorkingDirectory = action.WorkingDirectory;
            using (Process process = Process.Start(startInfo))
            {
                _log.Info("Action {0}: started \"{1}\" in system mode, pid {2}", action.ID, action.CommandLine, process.Id);
                return process.Id;
            }
        }
    }

    /// <summary>
    /// EventActions.xml: &lt;EventActions&gt;&lt;Event Name="ConnManager.MsgConnected"&gt;&lt;Action ...&gt;
    /// </summary>
    [XmlRoot("EventActions")]
    public class EventActionsConfig
    {
        [XmlElement("Event")]
        public List<EventActionsEvent> Events = new List<EventActionsEvent>();
    }

    public class EventActionsEvent
    {
        [XmlAttribute("Name")]
        public string Name;

        [XmlElement("Action")]
        public List<EventAction> Actions = new List<EventAction>();
    }

    public enum EventActionType
    {
        Process,
        Command
    }

    /// <summary>
    /// A Process action names its Program (with Arguments and WorkingDirectory); a Command action
    /// holds a bus command line.
    /// </summary>
    public class EventAction
    {
        [XmlAttribute("ID")]
        public string ID;

        [XmlAttribute("Type")]
        public EventActionType Type;

        [XmlAttribute("SystemMode")]
        public bool SystemMode;

        [XmlElement("Program")]
        public string Program;

        [XmlElement("Arguments")]
        public string Arguments;

        [XmlElement("WorkingDirectory")]
        public string WorkingDirectory;

        [XmlElement("Command")]
        public string Command;

        [XmlIgnore]
        public string CommandLine
        {
            get { return string.IsNullOrEmpty(Arguments) ? "\"" + Program + "\"" : "\"" + Program + "\" " + Arguments; }
        }
    }
}
