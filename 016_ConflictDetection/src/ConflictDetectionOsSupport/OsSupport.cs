/*
 * Wraps process, Windows service and registry operations, with most failures reported through the
 * log or a false result rather than thrown. Registry calls are forwarded to a RegistrySupport
 * built with the same log. A non-null prefix is prepended to progress messages and switches them
 * on; with a null prefix most progress logging is skipped, while errors are still logged. Service
 * start, stop and pause wait up to 10 seconds for the target state when a change was needed. For
 * the service named "nam", start and stop also update the AutoconnectDisabled bus variable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;

namespace ConflictDetectionOsSupport
{
    public class OsSupport
    {
        private readonly IAppLog _log;
        private readonly RegistrySupport _reg;

        public OsSupport(IAppLog log)
        {
            _log = log;
            // The registry helper shares this instance's log, so its errors land in the same
            // place.
            _reg = new RegistrySupport(log);
        }

        public bool IsRegistryPresent(string key, string valueName)
        {
            return _reg.IsRegistryPresent(key, valueName);
        }

        public bool IsRegistryEq(string key, string valueName, string to)
        {
            return _reg.IsRegistryEq(key, valueName, to);
        }

        public bool SetRegistry(string prefix, string key, string valueName, string value, RegistryValueKind kind = RegistryValueKind.Unknown)
        {
            return _reg.SetRegistry(prefix, key, valueName, value, kind);
        }

        public bool RemoveRegistry(string prefix, string key)
        {
            return _reg.RemoveRegistry(prefix, key);
        }

        public bool IsProcessRunning(string processName)
        {
            // GetProcessesByName expects the bare name, so a path such as "C:\Tools\app.exe" is
            // cut to "app" first.
            processName = Path.GetFileNameWithoutExtension(processName);
            foreach (var p in Process.GetProcessesByName(processName))
            {
                // A matching process that has already exited does not count as running.
                if (!p.HasExited) return true;
            }
            return false;
        }

        public void StartProcess(string prefix, string processName, string args)
        {
            try
            {
                // A null argument string becomes empty, so ProcessStartInfo and the log line both
                // get a string.
                args = args ?? "";
                var p = new Process()
                        {
                            StartInfo = new ProcessStartInfo(processName, args),
                            EnableRaisingEvents = true
                        };
                // The handler is attached before Start. EnableRaisingEvents, set above, is what
                // makes Process raise Exited at all; without it OnProcessExited would never run.
                p.Exited += OnProcessExited;
                p.Start();
                // This success line is logged even when prefix is null, in which case the prefix
                // prints as empty.
                _log.Info("{0}StartProcess({1} {2}): PID={3}",
                          prefix, processName, args, p.Id);
            }
            catch (Exception ex)
            {
                // The header line needs a prefix, but the exception itself is always logged.
                if (prefix != null) _log.Error("{0}StartProcess({1}): Exception", prefix, processName);
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Logs the exit of a process started by StartProcess, with its file, arguments and start
        /// time. Any exception from reading those properties is caught and logged at info level.
        /// </summary>
        private void OnProcessExited(object sender, EventArgs e)
        {
            try 
            {
                var p = (Process) sender;
                var psi = p.StartInfo;
                var time = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}", p.StartTime);
                _log.Info("Process ['{0} {1}' StartTime={2}] has exited", 
                          psi.FileName, psi.Arguments, time);
            }
            catch (Exception ex) { _log.Info(ex); }
        }

        public void StopProcess(string prefix, string processName)
        {
            try
            {
                // Every process with the bare name is killed, not just one, so all running
                // instances of that program are stopped.
                var name = Path.GetFileNameWithoutExtension(processName);
                Process[] procs = Process.GetProcessesByName(name);
                // No match is logged as an error and nothing is killed.
                if (procs.Length == 0)
                {
                    _log.Error("Process {0} is not running", name);
                    return;
                }
                foreach (var p in procs)
                {
                    var t0 = DateTime.UtcNow;
                    // Kill only requests termination; WaitForExit(5000) blocks up to 5 seconds per
                    // process so that HasExited below reflects the outcome. The elapsed
                    // milliseconds cover both calls.
                    p.Kill(); p.WaitForExit(5000);
                    var ms = (int)(DateTime.UtcNow-t0).TotalMilliseconds;
                    // Logged only with a prefix. The else pairs with the inner HasExited test, so
                    // a process still alive after the wait is reported as an error.
                    if (prefix != null)
                        if (p.HasExited) _log.Info("{0}StopProcess({1}) OK: {2}ms", prefix, processName, ms);
                        else _log.Error("{0}StopProcess({1}) was unable to stop the process within {2}ms",
                                        prefix, processName, ms);
                }
            }
            catch (Exception ex)
            {
                if (prefix != null) _log.Info("{0}StopProcess({1}): Exception", prefix, processName);
                _log.Error(ex);
            }
        }

        public bool IsServiceExist(string serviceName)
        {
            bool exists = false;
            try
            {
                // Constructing a ServiceController does not check the name. Reading Status queries
                // the service manager and throws if no such service is installed, and the catch
                // maps that or any other exception to false.
                using (var scv = new ServiceController(serviceName))
                {
                    var status = scv.Status;
                }
                exists = true;
            }
            catch { exists = false; }
            return exists;
        }

        public bool IsServiceRunning(string serviceName)
        {
            bool running = false;
            try
            {
                using (var scv = new ServiceController(serviceName))
                {
                    // StartPending and ContinuePending count as running, so a service on its way
                    // up already reports true.
                    running = (scv.Status == ServiceControllerStatus.Running) ||
                        (scv.Status == ServiceControllerStatus.StartPending) ||
                        (scv.Status == ServiceControllerStatus.ContinuePending);
                }
            }
            catch { running = false; }
            return running;
        }

        public bool IsServicePaused(string serviceName)
        {
            bool paused = false;
            try
            {
                using (var scv = new ServiceController(serviceName))
                {
                    // PausePending counts as paused as well.
                    paused = (scv.Status == ServiceControllerStatus.Paused) ||
                        (scv.Status == ServiceControllerStatus.PausePending);
                }
            }
            catch { paused = false; }
            return paused;
        }

        public void StartService(string prefix, string serviceName)
        {
            try
            {
                using (var scv = new ServiceController(serviceName))
                {
                    var oldStatus = scv.Status;
                    string what = null;
                    if (prefix != null) what = string.Format("{0}StartService({1}) ...; Status={2}", prefix, serviceName, oldStatus);
                    
                    // Waiting is skipped only when the service already runs. StartPending and
                    // ContinuePending are not acted on below but are still waited on, and so is
                    // any unhandled state.
                    var check = oldStatus != ServiceControllerStatus.Running;
                    switch (oldStatus)
                    {
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.Running:
                        case ServiceControllerStatus.ContinuePending:
                            if (prefix != null) _log.Info("{0} ==> Ignore", what);
                            break;
                        case ServiceControllerStatus.PausePending:
                        case ServiceControllerStatus.Paused:
                            if (prefix != null) _log.Info("{0} ==> Continue", what);
                            // A paused or pausing service is continued rather than started.
                            scv.Continue();
                            break;
                        case ServiceControllerStatus.Stopped:
                        case ServiceControllerStatus.StopPending:
                            if (prefix != null) _log.Info("{0} ==> Start", what);
                            scv.Start();
                            break;
                        default:
                            _log.Error("Unhandled ServiceControllerStatus");
                            break;
                    }
                    if (check)
                    {
                        var timeOut = TimeSpan.FromMilliseconds(10000);
                        // WaitForStatus throws System.ServiceProcess.TimeoutException if Running
                        // is not reached within 10 seconds. That goes to the catch block, which
                        // skips the bus update below.
                        scv.WaitForStatus(ServiceControllerStatus.Running, timeOut);
                    }
                    
                    //if this is RM, disable autoconnect
                    if (serviceName.ToLower() == "nam")
                    {
                        // Runs only after the wait succeeded. The name test is case-insensitive
                        // through ToLower, and the bus value sent is the string "True".
                        EPCmdProxy.Instance.SetBusVariable(new BusVariable("AutoconnectDisabled", true.ToString()), true);
                    }

                    var newStatus = scv.Status;
                    if (prefix != null) _log.Info("{0}StartService({1}) Finished; NewStatus={2}", 
                                                  prefix, serviceName, newStatus);
                }
            }
            catch (Exception ex)
            {
                //if this is RM, enable autoconnect
                if (serviceName.ToLower() == "nam")
                {
                    // On any failure for "nam" the variable is set to "False", the opposite of the
                    // success path.
                    EPCmdProxy.Instance.SetBusVariable(new BusVariable("AutoconnectDisabled", false.ToString()), true);
                }
                _log.Error(ex);
            }
        }

        public void StopService(string prefix, string serviceName)
        {
            try
            {
                using (var scv = new ServiceController(serviceName))
                {
                    var oldStatus = scv.Status;
                    string what = null;
                    if (prefix != null) what = string.Format("{0}StopService({1}) ...; Status={2}", prefix, serviceName, oldStatus);

                    // Waiting is skipped only when the service is already Stopped; StopPending is
                    // not acted on but is still waited on.
                    var check = oldStatus != ServiceControllerStatus.Stopped;
                    switch (oldStatus)
                    {
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.Running:
                        case ServiceControllerStatus.ContinuePending:
                        case ServiceControllerStatus.PausePending:
                        case ServiceControllerStatus.Paused:
                            if (prefix != null) _log.Info("{0} ==> Stop", what);
                            // Paused and pending services are sent Stop directly, without being
                            // continued first.
                            scv.Stop();
                            break;
                        case ServiceControllerStatus.Stopped:
                        case ServiceControllerStatus.StopPending:
                            if (prefix != null) _log.Info("{0} ==> Ignore", what);
                            break;
                        default:
                            _log.Error("Unhandled ServiceControllerStatus");
                            break;
                    }
                    if (check)
                    {
                        var timeOut = TimeSpan.FromMilliseconds(10000);
                        // A timeout after 10 seconds throws into the catch block, so the bus
                        // update below is skipped.
                        scv.WaitForStatus(ServiceControllerStatus.Stopped, timeOut);
                    }

                    //if this is RM, enable autoconnect
                    if (serviceName.ToLower() == "nam")
                    {
                        // After a confirmed stop of "nam", AutoconnectDisabled is set to "False";
                        // the catch block sets it to "True" instead.
                        EPCmdProxy.Instance.SetBusVariable(new BusVariable("AutoconnectDisabled", false.ToString()), true);
                    }

                    var newStatus = scv.Status;
                    if (prefix != null) _log.Info("{0}StopService({1}) Finished; NewStatus={2}",
                                                  prefix, serviceName, newStatus);
                }
            }
            catch (Exception ex)
            {
                //if this is RM, disable autoconnect
                if (serviceName.ToLower() == "nam")
                {
                    EPCmdProxy.Instance.SetBusVariable(new BusVariable("AutoconnectDisabled", true.ToString()), true);
                }
                _log.Error(ex);
            }
        }

        public void PauseService(string prefix, string serviceName)
        {
            try
            {
                using (var scv = new ServiceController(serviceName))
                {
                    var oldStatus = scv.Status;
                    string what = null;
                    if (prefix != null) what = string.Format("{0}StartService({1}) ...; Status={2}", prefix, serviceName, oldStatus);

                    // Only the states that are paused below are waited on until Paused.
                    var check = oldStatus == ServiceControllerStatus.StartPending ||
                                oldStatus == ServiceControllerStatus.Running ||
                                oldStatus == ServiceControllerStatus.ContinuePending;
                    switch (oldStatus)
                    {
                        case ServiceControllerStatus.Stopped:
                        case ServiceControllerStatus.StopPending:
                        case ServiceControllerStatus.PausePending:
                        case ServiceControllerStatus.Paused:
                            if (prefix != null) _log.Info("{0} ==> Ignore", what);
                            break;
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.Running:
                        case ServiceControllerStatus.ContinuePending:
                            if (prefix != null) _log.Info("{0} ==> Pause", what);
                            scv.Pause();
                            break;
                        default:
                            _log.Error("Unhandled ServiceControllerStatus");
                            break;
                    }
                    if (check)
                    {
                        var timeOut = TimeSpan.FromMilliseconds(10000);
                        // A timeout after 10 seconds throws into the catch, which only logs;
                        // pausing touches no bus variable.
                        scv.WaitForStatus(ServiceControllerStatus.Paused, timeOut);
                    }
                    var newStatus = scv.Status;
                    if (prefix != null) _log.Info("{0}PauseService({1}) Finished; NewStatus={2}",
                                                  prefix, serviceName, newStatus);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        public void ResumeService(string prefix, string serviceName)
        {
            // Resuming reuses StartService. Paused and PausePending services are continued,
            // Stopped and StopPending services are started, and running states are left alone.
            // Each path is followed by the same wait and "nam" handling.
            StartService(prefix, serviceName);
        }
    }
}
