/*
 * Watches one client process, chosen by name or by id, through a ProcessWatcher that polls at the
 * given frequency. When the watcher reports a state other than Running, the watcher is suspended
 * and the client entry for that process id is removed from ConfigManager. Each
 * MonitorClientProcess call replaces the watcher held in _processWatcher, so events are matched
 * against the latest one.
 */
using sydeTix.ConfigMgr;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.galroLor;


namespace sydeTix.ClientUtilityAPI
{
    public class ClientProcessMonitor: IClientProcessMonitor
    {
        private ProcessWatcher _processWatcher;

        public void MonitorClientProcess(string processName, int frequency)
        {
            _processWatcher = new ProcessWatcher(processName, frequency);
            _processWatcher.ProcessWatcherEvent += new ProcessWatcherEventNotify(this.OnProcessWatcherEvent);
            _processWatcher.Start();
        }

        public void MonitorClientProcess(int processId, int frequency)
        {
            _processWatcher = new ProcessWatcher(processId, frequency);
            _processWatcher.ProcessWatcherEvent += new ProcessWatcherEventNotify(this.OnProcessWatcherEvent);
            _processWatcher.Start();
        }

        private void OnProcessWatcherEvent(object sender, ProcessWatcherEventArgs args)
        {
            int watchingProcessId = 0;

            // If the state is Running, or no watcher is set, the id stays 0 and the removal below
            // still runs with ClientProcessID 0.
            if (args.ProcessState != EnumProcessState.Running && _processWatcher != null)
            {
                watchingProcessId = _processWatcher.ProcessID;
                _processWatcher.Suspend();
            }

            // Only the process id is set on the cookie; RemoveClientEntry gets every other field
            // at its default.
            CookieInfo cookieInfo = new CookieInfo();
            cookieInfo.ClientProcessID = watchingProcessId;
            ConfigManager.ConfigManagerInstance.RemoveClientEntry(cookieInfo); 
        }
    }
}
