/*
 * Enforces a configured list of disallowed applications against the running processes and
 * services. Enforce takes one snapshot of all processes and of the services that are running or
 * starting. For each DisallowedApp entry it matches that snapshot by comma-separated name lists
 * and by explicit names, then hands any matches to RemediateBadApps. RemediateBadApps kills the
 * matches when autokill is on and builds a message naming them. _warnedApps lives across Enforce
 * calls, so without autokill each name is reported only once until Reset clears the set.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows.Forms;

using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    public class AppRestriction : IDisposable
    {
        /// <summary>
        /// Passed to UIMessage.Inform as the timeout, in milliseconds, for Ask and Inform
        /// interactions.
        /// </summary>
        const uint DefaultDisallowedAppInformTimeout = 60000;  //Default is: 60 seconds

        readonly sydeTix.Logger.IAppLog _log;
        readonly UIMessage _uiMessage;
        /// <summary>
        /// Matches process and service names against the comma-separated lists ProcessFileList and
        /// ServiceNameList.
        /// </summary>
        ListStringSearch _listStringSearch = new ListStringSearch(',');

        /// <summary>
        /// Pairs a live Process with the name shown to the user, taken either from the config entry
        /// or from the process's own file information.
        /// </summary>
        public struct NamedProcess
        {
            public string DisplayName;
            public Process ProcessObj;
        }

        public struct NamedService
        {
            public string DisplayName;
            public ServiceController ServiceObj;
        }
        /// <summary>
        /// Names already reported while autokill was off; it is kept across Enforce calls and uses
        /// the default case-sensitive string comparer.
        /// </summary>
        HashSet<String> _warnedApps = new HashSet<String>();

        public AppRestriction(Logger.IAppLog log, PolicyEnforcerConfig cfg)
        {
            _log = log;
            _uiMessage = new UIMessage(log);

            _listStringSearch.Clear();
        }

        public void Dispose()
        {
            _log.Info("Disposing AppRestriction");
        }

        /// <summary>
        /// Returns without doing anything when the restriction is null, explicitly disabled, or has
        /// no DisallowedApp entries.
        /// </summary>
        public void Enforce(Config.AppRestriction appRestriction)
        {
            if (appRestriction == null)
                return;

            // Enable only counts when EnableSpecified is set, so an unspecified Enable leaves
            // enforcement on.
            if (appRestriction.EnableSpecified && appRestriction.Enable == false)
                return;

            if (appRestriction.DisallowedApp == null || 0 == appRestriction.DisallowedApp.Length)
                return;

            //Retrieve all process list and service list at the first time
            Process[] processList = Process.GetProcesses();
            // Stays null if enumerating services throws, in which case every entry is checked
            // against processes only.
            ServiceController[] svcList = null;
            try
            {
                List<ServiceController> runningServiceList = new List<ServiceController>();
                ServiceController[] tempList = ServiceController.GetServices();
                foreach(ServiceController aService in tempList)
                {
                    // Only Running or StartPending services are candidates, so a stopped service
                    // is never matched or stopped.
                    if (aService.Status == ServiceControllerStatus.Running ||
                        aService.Status == ServiceControllerStatus.StartPending)
                    {
                        runningServiceList.Add(aService);
                    }
                }
                svcList = runningServiceList.ToArray();
            }
            catch (Exception)
            {
            }

            // Both lists are reused for every entry; the Evaluate methods clear them first, so
            // each entry remediates only its own matches.
            List<NamedProcess> detectedBadProcessList = new List<NamedProcess>();
            List<NamedService> detectedBadServiceList = new List<NamedService>();

            foreach (AppRestrictionDisallowedApp disallowedAppEntry in appRestriction.DisallowedApp)
            {
                if (processList != null)
                {
                    EvaluateDisallowedProcess(disallowedAppEntry, processList, ref detectedBadProcessList);
                }
                if (svcList != null)
                {
                    EvaluateDisallowedService(disallowedAppEntry, svcList, ref detectedBadServiceList);
                }

                if (0 != detectedBadProcessList.Count || 0 != detectedBadServiceList.Count)
                {
                    RemediateBadApps(disallowedAppEntry, detectedBadProcessList, detectedBadServiceList);
                } 
            }

            GC.Collect();
        }

        /// <summary>
        /// Clears the reported names, so the next Enforce without autokill reports every detected
        /// app again.
        /// </summary>
        public void Reset()
        {
            _warnedApps.Clear();
        }

        /// <summary>
        /// Keeps only names not yet warned about and records them as warned. Example:
        /// ["a.exe","b.exe"] returns both, and a later ["b.exe","c.exe"] returns ["c.exe"]. A name
        /// repeated within one list is kept only once.
        /// </summary>
        List<String> AdjustWarnedApps(List<String> nameList)
        {
            List<String> namesToReport = new List<String>();

            //Remove the apps which we have warned the user of
            foreach (var itemName in nameList)
            {
                if (!_warnedApps.Contains(itemName))
                {
                    namesToReport.Add(itemName);
                    _warnedApps.Add(itemName);
                }
            }
 
            return namesToReport;
        }

        /// <summary>
        /// Returns true on every path; kill failures are only logged inside KillApps.
        /// </summary>
        bool RemediateBadApps(AppRestrictionDisallowedApp disallowedAppEntry, List<NamedProcess> detectedBadProcessList, List<NamedService> detectedBadServiceList)
        {
            //Retrieve User Interaction from disallowedAppEntry
	        bool AutoKillAllowed = disallowedAppEntry.AutokillSpecified && disallowedAppEntry.Autokill;

            List<NamedProcess> killedProcessList = new List<NamedProcess>();
            List<NamedService> killedSvcList = new List<NamedService>();
            if (AutoKillAllowed)
            {
                KillApps(detectedBadProcessList, detectedBadServiceList,
                         ref killedProcessList, ref killedSvcList);
            }

            // With autokill on but nothing actually stopped, for instance because every kill
            // failed, no message is shown.
            if (AutoKillAllowed && killedProcessList.Count == 0 && killedSvcList.Count == 0)
            {
                return true;
            }

            List<String> namesToReport;
            //If autokill is on, we will inform user the apps which were successfully killed.
            //So no need to do HashSet removal with the '_warnedApps'
            if (AutoKillAllowed)
            {
                // Killed names are reported on every run; they bypass _warnedApps and are not
                // added to it.
                namesToReport = BuildNameList(killedProcessList, killedSvcList);
            }
            else
            {
                // Without autokill, detected names are filtered through _warnedApps so repeated
                // Enforce calls do not warn about the same app again.
                namesToReport = BuildNameList(detectedBadProcessList, detectedBadServiceList);
                namesToReport = AdjustWarnedApps(namesToReport);
            }

            if (namesToReport.Count == 0)
                return true;

            Config.UserInteraction userInteraction = disallowedAppEntry.UserInteraction;
            // Without a UserInteraction the user sees nothing, though any kills above have already
            // happened.
            if (userInteraction == null)  
                return true;

            StringBuilder message = new StringBuilder();
            //Print some warning messages
            string finalMsg = string.Empty;
            if (string.IsNullOrEmpty(userInteraction.Message))
            {
                if (AutoKillAllowed)
                {
                    // The default text comes from a resource lookup with an English fallback, and
                    // it differs depending on whether apps were closed or only detected.
                    finalMsg = EnforcerEPCmdProxy.Instance.GetResource("DisallowedAppInformAutoKillMessage", "Some disallowed Applications have been closed automatically.");
                }
                else
                {
                    finalMsg = EnforcerEPCmdProxy.Instance.GetResource("DisallowedAppInformNoAutoKillMessage", "Some disallowed Applications have been detected.");
                }
                message.Append(finalMsg);
            }
            else
            {
                // A custom Message is used as a resource ID and looked up for the user's locale;
                // double quotes are stripped from the result.
                string lcID;
                sydeTix.EPcmdHelper.EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.GetUserLocale", out lcID);
                sydeTix.Localizer.Localize localize = new Localizer.Localize(galroLor.ActivePath.GetActiveProfilePath());
                localize.GetResourceByID(lcID, userInteraction.Message, out finalMsg);
                message.Append(finalMsg.Replace("\"", ""));
            }

            // Layout is the header, a blank line, then one name per line indented by five spaces,
            // then a trailing blank line.
            message.AppendLine("\r\n");
            foreach (string filename in namesToReport)
            {
                message.Append("     ");
                message.AppendLine(filename);
            }
            message.AppendLine();

            string uiMessage = message.ToString();
            // Ask behaves like Inform and shows an OK box with a 60-second timeout; Inform_ToolTip
            // shows a tooltip; any other type shows nothing.
            switch (userInteraction.Type)
            {
                case UserInteractionType.Ask:
                case UserInteractionType.Inform:
                    _uiMessage.Inform(uiMessage, MessageBoxButtons.OK, MessageBoxIcon.Asterisk/*Information*/, DefaultDisallowedAppInformTimeout);
                    break;

                case UserInteractionType.Inform_ToolTip:
                    _uiMessage.InformTooltip(uiMessage, MessageBoxIcon.Asterisk/*Information*/);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Asks each process to close and forces it if needed, then stops each service. Each
        /// success goes into the killed lists. Returns false if any item failed, and true
        /// immediately when both lists are empty.
        /// </summary>
        bool KillApps(List<NamedProcess> detectedBadProcessList, List<NamedService> detectedBadServiceList,
                      ref List<NamedProcess> killedProcessList, ref List<NamedService> killedSvcList
                     )
        {
            if (0 == detectedBadProcessList.Count && 0 == detectedBadServiceList.Count)
                return true;

            //Should not cache the Process object or Services object, and just cache the file name or the display name.
            //Since the System state may have changed from last time. Caching object will get 'Process has exited' exception at sometime.
            bool success = true;

            //// Beg process killing
            foreach (NamedProcess itemObj in detectedBadProcessList)
            {
                Process processObj = itemObj.ProcessObj;
                try
                {
                    try
                    {
                        processObj.CloseMainWindow();
                    }
                    catch (Exception)
                    {
                        //skip it silently, not very matter, we will force it at next step
                    }

                    //Normally it exits within 1 seconds if it accepted the gracefully shutdown
                    //wait finite seconds
                    int maximumWaitingCount = 10; //iterate in a interval of 200 ms internally
                    // Checks up to 10 times with 200 ms sleeps, so a process gets about 2 seconds
                    // to exit after CloseMainWindow before it is killed.
                    for (int i = 0; i < maximumWaitingCount; ++i)
                    {
                        processObj.Refresh();
                        if (processObj.HasExited)
                            break;
                        System.Threading.Thread.Sleep(200);
                    }
                    // A final check is needed because the last loop pass sleeps after its check.
                    processObj.Refresh();
                    if (!processObj.HasExited)
                    {
                        processObj.Kill();
                    }
                    // A process counts as killed whether it closed on its own or was forced.
                    killedProcessList.Add(itemObj);
                    _log.Info("Disallowed Process is terminated, name: " + itemObj.DisplayName + ", pid: " + processObj.Id);
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    // A failure is logged, the process is left out of the killed list, and the
                    // loop moves on to the next process.
                    _log.Error("failed to terminate processs: {0}, err: {1}", itemObj.DisplayName, ex.NativeErrorCode);
                    _log.Error(ex);
                    success = false;
                }
                catch (System.InvalidOperationException ex)
                {
                    _log.Error("failed to terminate processs: {0}", itemObj.DisplayName);
                    _log.Error(ex);
                    success = false;
                }
            }
            //// End process killing

            //// Beg service killing
            foreach (NamedService itemObj in detectedBadServiceList)
            {
                ServiceController serviceObj = itemObj.ServiceObj;
                try
                {
                    // Stop only requests the stop and does not wait for Stopped; the service
                    // counts as killed once the call returns without throwing.
                    serviceObj.Stop();
                    killedSvcList.Add(itemObj);
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    _log.Error("failed to stop service: {0}, err: {1}", serviceObj.ServiceName, ex.NativeErrorCode);
                    _log.Error(ex);
                    success = false;
                }
                catch (System.InvalidOperationException ex)
                {
                    _log.Error("failed to stop service: {0}", serviceObj.ServiceName);
                    _log.Error(ex);
                    success = false;
                }
            }
            //// End service checking

            return success;
        }

        /// <summary>
        /// Lists process display names first, then service display names, keeping any duplicates.
        /// </summary>
        List<String> BuildNameList(List<NamedProcess> detectedBadProcessList, List<NamedService> detectedBadServiceList)
        {
            List<String> nameList = new List<String>();
            if (0 == detectedBadProcessList.Count && 0 == detectedBadServiceList.Count)
                return nameList;

            foreach (NamedProcess itemObj in detectedBadProcessList)
            {
                nameList.Add(itemObj.DisplayName);
            }
            foreach (NamedService itemObj in detectedBadServiceList)
            {
                nameList.Add(itemObj.DisplayName);
            }
            return nameList;
        }

        /// <summary>
        /// First matches snapshot process names against ProcessFileList, showing each file's
        /// description. Then it queries live processes for each DisallowedProcess using the
        /// configured DisplayName. A process caught by both passes appears twice.
        /// </summary>
        void EvaluateDisallowedProcess(AppRestrictionDisallowedApp disallowedAppEntry, Process[] processList, ref List<NamedProcess> detectedBadProcessList)
        {
            detectedBadProcessList.Clear();
            
            string fileStr = disallowedAppEntry.ProcessFileList;
            if (fileStr != null)
            {
                //We need to expand each item which contain the wildcard
                foreach (var item in processList)
                {
                    //The process item may be terminated by user at any time, so we cannot cache the Process object
                    try
                    {
                        // ProcessName has no extension, so list entries are compared against names
                        // like "tool", not "tool.exe".
                        if (_listStringSearch.Search(item.ProcessName, fileStr))
                        {
                            detectedBadProcessList.Add(new NamedProcess() { DisplayName = GetProcessUserFriendlyName(item), ProcessObj = item });
                        }
                    }
                    catch (System.InvalidOperationException)
                    {
                        //Process has exited
                    }
                }
            }

            if (disallowedAppEntry.DisallowedProcess != null)
            {
                foreach (var disallowedProcessItem in disallowedAppEntry.DisallowedProcess)
                {
                    // Queries live processes rather than the snapshot, with the extension removed:
                    // "tool.exe" becomes "tool".
                    Process[] tempList = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(disallowedProcessItem.FileName));
                    foreach (var item in tempList)
                    {
                        detectedBadProcessList.Add(new NamedProcess() { DisplayName = disallowedProcessItem.DisplayName, ProcessObj = item });
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same two passes as processes, but both passes search only the running-service
        /// snapshot. List matches show the service's own DisplayName; explicit matches show the
        /// configured one.
        /// </summary>
        void EvaluateDisallowedService(AppRestrictionDisallowedApp disallowedAppEntry, ServiceController[] svcList, ref List<NamedService> detectedBadServiceList)
        {
            detectedBadServiceList.Clear();

            string svcFileStr = disallowedAppEntry.ServiceNameList;
            if (svcFileStr != null)
            {
                foreach (var item in svcList)
                {
                    if (_listStringSearch.Search(item.ServiceName, svcFileStr))
                    {
                        detectedBadServiceList.Add(new NamedService() { DisplayName = item.DisplayName, ServiceObj = item });
                    }
                }
            }

            if (disallowedAppEntry.DisallowedService != null)
            {
                foreach (AppRestrictionDisallowedAppDisallowedService disallowedServiceItem in disallowedAppEntry.DisallowedService)
                {
                    foreach (var item in svcList)
                    {
                        // Exact, case-sensitive comparison: "MySvc" does not match "mysvc".
                        if (disallowedServiceItem.ServiceName == item.ServiceName)
                        {
                            detectedBadServiceList.Add(new NamedService() { DisplayName = disallowedServiceItem.DisplayName, ServiceObj = item });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Falls back from file description to module file name to ProcessName. A null or empty
        /// FileDescription is returned as it is and does not fall through.
        /// </summary>
        string GetProcessUserFriendlyName(Process proc)
        {
            try
            {
                //Retrieve the file description, eg: Mozilla Firefox
                return proc.MainModule.FileVersionInfo.FileDescription;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                _log.Info("Warning: failed to get process desc: {0}, err: {1}", proc.ProcessName, ex.NativeErrorCode);
            }

            try
            {
                //Continually retrieve the file name, eg: Firefox.exe
                return Path.GetFileName(proc.MainModule.FileName);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                _log.Error("Warning: failed to get process filename: {0}, err: {1}", proc.ProcessName, ex.NativeErrorCode);
            }
            catch (System.InvalidOperationException)
            {
                _log.Error("failed to get processs: {0}", proc.ProcessName);
            }
            return proc.ProcessName;
        }

        /// <summary>
        /// Falls back from DisplayName to ServiceName, then to the fixed text "Unknown Service".
        /// </summary>
        string GetServiceUserFriendlyName(ServiceController svc)
        {
            try
            {
                //Retrieve the service user friendly name, eg: Intel(R) Graphics Manager
                return svc.DisplayName;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                _log.Info("failed to get service info: {0}, err: {1}", svc.ServiceName, ex.NativeErrorCode);
            }
            catch (System.InvalidOperationException)
            {
                _log.Info("failed to get service: {0}", svc.ServiceName);
            }

            try
            {
                //Retrieve the service file name, eg: iegs.exe
                return svc.ServiceName;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                _log.Error("failed to get service info: {0}, err: {1}", svc.ServiceName, ex.NativeErrorCode);
            }
            catch (System.InvalidOperationException)
            {
                _log.Error("failed to get service: {0}", svc.ServiceName);
            }

            return "Unknown Service";
        }
    }
}
