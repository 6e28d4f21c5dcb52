/*
 * Connects a command bus to the EventActions singleton. Constructing the plugin initializes
 * EventActions, registers the static PerformEventAction and OnUpdateReload methods as handlers for
 * connection, VPN, UI and updater messages through EPCmdProxy, and then sets the
 * EventActionsInitialized variable to True. Dispose sets that variable back to False. The static
 * handlers return 0 for success and 1 for failure and report details through the log. The static
 * constructor prepares the shared loggers before any handler or instance runs.
 */
using System;
using System.Text;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;

namespace sydeTix.EventsAction
{
    public class EventsActionBusPlugin : IDisposable
    {
        /// <summary>
        /// Shared by every instance and every static handler, and assigned only by the static
        /// constructor.
        /// </summary>
        private static IAppLog _log;
        private static sydeTix.galroLor.TSLogger _troubleShootLogger;

        /// <summary>
        /// Runs once before the type is first used, so the loggers exist even when the bus calls a
        /// static handler before any instance has been constructed.
        /// </summary>
        static EventsActionBusPlugin()
        {
            AppLog.Initialize("BusPlugins.log", null);
            _log = new AppLog("", true);
            _troubleShootLogger = new sydeTix.galroLor.TSLogger();
        }

        public EventsActionBusPlugin()
        {
            // Failure is only logged and the constructor does not throw, so the object still
            // exists but has no registrations and the flag stays unset.
            if (!Initialize())
            {
                _log.Info("EventsActionBusPlugin: Initialization failed.");
            }
        }

        private bool Initialize()
        {
            // Returning early here skips every registration, so no messages are routed to an
            // EventActions instance that failed to initialize.
            if (EventActions.Instance.Initialize() == false)
            {
                _log.Info("EventsActionBusPlugin: EventActions Initialization failed.");
                return false;
            }

            // Each command overwrites output and the result is never inspected, so Initialize
            // returns true whether or not an individual registration succeeded.
            string output;
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m ConnManager.MsgPreConnect sydeTix.EventsAction.PerformEventAction", out output);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m ConnManager.MsgCheckingAmIOn sydeTix.EventsAction.PerformEventAction", out output);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m ConnManager.MsgConnected sydeTix.EventsAction.PerformEventAction", out output);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m ConnManager.MsgPreDisconnect sydeTix.EventsAction.PerformEventAction", out output);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m ConnManager.MsgDisconnected sydeTix.EventsAction.PerformEventAction", out output);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m ConnManager.MsgInternetOnError sydeTix.EventsAction.PerformEventAction", out output);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m ConnManager.MsgVenueDetected sydeTix.EventsAction.PerformEventAction", out output);

            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m VPNAssistant.MsgPreConnect sydeTix.EventsAction.PerformEventAction", out output);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m VPNAssistant.MsgConnected sydeTix.EventsAction.PerformEventAction", out output);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m VPNAssistant.MsgPreDisconnect sydeTix.EventsAction.PerformEventAction", out output);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m VPNAssistant.MsgDisconnected sydeTix.EventsAction.PerformEventAction", out output);

            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m UI.MsgUIOnShutdown sydeTix.EventsAction.PerformEventAction", out output);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m UI.MsgUIOnStartup sydeTix.EventsAction.PerformEventAction", out output);

            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m UI.MsgUIOnCancel sydeTix.EventsAction.PerformEventAction", out output);

            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m ConnManager.MsgVpnPolicyBreach sydeTix.EventsAction.PerformEventAction", out output);

            // Updater messages go to OnUpdateReload, which reloads the configuration instead of
            // executing an event action.
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m Updater.CompleteReload.Profile sydeTix.EventsAction.OnUpdateReload", out output);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register /m Updater.SpecificReload.Directory sydeTix.EventsAction.OnUpdateReload", out output);

            // The flag is set last, so it reads True only after all registration commands have
            // been issued.
            string checkCmd = "var /set EventActionsInitialized True";
            EPCmdProxy.Instance.ExecuteEPCmd(checkCmd, out output);
            return true;
        }

        public void Dispose()
        {
            string output = null;
            string checkCmd = "var /set EventActionsInitialized False";
            EPCmdProxy.Instance.ExecuteEPCmd(checkCmd, out output);
        }

        /// <summary>
        /// Returns 1 for a null or empty parameter or when Execute throws. It returns 0 otherwise,
        /// including for unrecognised messages, which are only logged. The whole parameter is
        /// matched, so a message name followed by extra text falls to the default case.
        /// </summary>
        public static int PerformEventAction(string parameter, ref StringBuilder outputstr)
        {
            if (String.IsNullOrEmpty(parameter))
            {
                _log.Error("EventsActionBusPlugin PerformEventAction:: Failed-No parameter provided");
                return 1;
            }

            string msg;
            try
            {
                msg = String.Format("EventsActionBusPlugin PerformEventAction:: recieved message {0}", parameter);
                _log.Info(msg);
                Console.Write(msg);

                // These cases mirror the ConnManager, VPNAssistant and UI registrations in
                // Initialize. A registration added there without a matching case here is logged as
                // not implemented and does nothing.
                switch (parameter)
                {
                    case "ConnManager.MsgPreConnect":
                    case "ConnManager.MsgCheckingAmIOn":
                    case "ConnManager.MsgVenueDetected":
                    case "ConnManager.MsgConnected":
                    case "ConnManager.MsgPreDisconnect":
                    case "ConnManager.MsgDisconnected":
                    case "VPNAssistant.MsgPreConnect":
                    case "VPNAssistant.MsgConnected":
                    case "VPNAssistant.MsgPreDisconnect":
                    case "VPNAssistant.MsgDisconnected":
                    case "UI.MsgUIOnStartup":
                    case "UI.MsgUIOnShutdown":
                    case "ConnManager.MsgInternetOnError":
                    case "UI.MsgUIOnCancel":
                    case "ConnManager.MsgVpnPolicyBreach":
                        EventActions.Instance.Execute(parameter);
                        break;
                    default:
                        _log.Error("EventsActionBusPlugin PerformEventAction:: message not implemented {0}", parameter);
                        break;
                }
            }
            catch (Exception e)
            {
                _log.Error("EventsActionBusPlugin PerformEventAction:: Failed-An exception thrown- {0}", e.Message);
                // Exceptions are also sent to the troubleshooting logger at INFO level, so they
                // appear outside the plugin log.
                _troubleShootLogger.Log(sydeTix.galroLor.TROUBLESHOOT_LOGLEVEL.INFO, "EVENTSACTION", "EVENTSACTION_EXCEPTION", e.Message);
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Returns 0 and leaves outputstr untouched.
        /// </summary>
        public static int GetInfo(string parameter, ref StringBuilder outputstr)
        {
            return 0;
        }

        /// <summary>
        /// Passes outputstr through so that EventActions can write into it, and maps its boolean
        /// result to 0 or 1.
        /// </summary>
        public static int LaunchAppSysMode(string parameter, ref StringBuilder outputstr)
        {
            if (EventActions.Instance.LaunchAppSysMode(parameter, ref outputstr))
                return 0;
            else
                return 1;
        }
        
        /// <summary>
        /// Returns 1 only when a reload was needed and Reload failed. The active profile path is
        /// read on each call, so it reflects the current profile.
        /// </summary>
        public static int OnUpdateReload(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("OnUpdateReload called with parameter: {0}", parameter);
            if (IsReloadRequired(parameter))
            {
                string path = sydeTix.galroLor.ActivePath.GetActiveProfilePath();
                if (EventActions.Instance.Reload(path))
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Expects the message type, then one space, then a comma-separated file list. For example,
        /// "Updater.SpecificReload.Directory a.xml,EventActions.xml" splits into the type and
        /// "a.xml,EventActions.xml", and the second entry of the list matches, so the method
        /// returns true. Comparisons ignore case.
        /// </summary>
        private static bool IsReloadRequired(string parameter)
        {
            bool reload = false;

            string[] mesageArray = parameter.Split(' ');
            string messageType = mesageArray[0];

            if (String.Compare(messageType, "Updater.CompleteReload.Profile", true) == 0)
            {
                reload = true;
            }
            else if (String.Compare(messageType, "Updater.SpecificReload.Directory", true) == 0)
            {
                // A directory message with no file list leaves reload false.
                if ( mesageArray.Length > 1 )
                { 
                    string[] fileList = mesageArray[1].Split(',');
                    foreach (string file in fileList)
                    {
                        // File names must match exactly apart from case, so an entry such as a
                        // path ending in EventActions.xml does not trigger a reload.
                        if (String.Compare(file, "EventActions.xml", true) == 0)
                        {
                            reload = true;
                        }
                    }
                }
            }
            return reload;
        }
    }
}
