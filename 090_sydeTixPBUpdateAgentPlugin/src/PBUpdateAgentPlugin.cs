using System;
using System.Text;
using sydeTix.EPcmdHelper;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;

namespace sydeTix.PBUpdateAgent.Plugin
{
    /// <summary>
    /// The phonebook update agent's bus plug-in (sydeTix.PBUpdater): its service runs the update
    /// workflow; a connection starts an update check, and the update agent's reload message for
    /// the DialPhonebook service hands the downloaded files to the workflow.
    /// </summary>
    public class PBUpdateAgentPlugin : IDisposable
    {
        private const string ReloadMessage = "Updater.SpecificReload.DialPhonebook";
        private const string ConnectedMessage = "ConnManager.MsgConnected";
        private const string ConnectedHandler = "sydeTix.PBUpdater.OnMsgConnected";

        public PBUpdateAgentPlugin()
        {
            AppLog.Initialize("BusPlugins.log", null);
            PBUpdateAgentWorkflow.Instance.Start();
            EPCmdProxy.Instance.ExecuteEPCmd("message /register {0} {1}", ReloadMessage, PBUpdateDefs.UpdateHandlerName);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register {0} {1}", ConnectedMessage, ConnectedHandler);
        }

        public void Dispose()
        {
            EPCmdProxy.Instance.ExecuteEPCmd("message /unregister {0} {1}", ReloadMessage, PBUpdateDefs.UpdateHandlerName);
            EPCmdProxy.Instance.ExecuteEPCmd("message /unregister {0} {1}", ConnectedMessage, ConnectedHandler);
            PBUpdateAgentWorkflow.Instance.Terminate();
        }

        /// <summary>
        /// The files the update agent downloaded into Dial-New ("global.ver", or "a.txt,b.pbk").
        /// </summary>
        public static int OnUpdateReload(string parameter, ref StringBuilder outputstr)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                outputstr.AppendLine("usage: OnUpdateReload <file>[,<file>...]");
                return -1;
            }
            MobilityEngineEventDispatcher.DispatchEvent(new FileDownloadedEvent(parameter.Trim()));
            return 0;
        }

        /// <summary>
        /// Checks the phonebook server for a new version list, once a day.
        /// </summary>
        public static int OnMsgConnected(string parameter, ref StringBuilder outputstr)
        {
            PBUpdateAgentWorkflow.Instance.GetUpdates();
            return 0;
        }
    }
}
