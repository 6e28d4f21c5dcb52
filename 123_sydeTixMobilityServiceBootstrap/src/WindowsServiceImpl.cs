/*
 * Implements the Windows service callbacks by routing them into BootStrapStateMachine. ServiceMain
 * must run first, because it assigns the _log and _troubleshootLog fields every other callback
 * uses. It also hooks the unhandled exception handler, sets up logging, optionally caps the
 * working set and starts SENS. OnStart hands startup to a thread-pool item, power events map to
 * suspend or wake-up, and system shutdown notifies the account manager before shutting the state
 * machine down. OnStop stops the state machine and event dispatcher before finishing both logs.
 */
using System;
using System.Threading;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.TroubleshootLogger;
using System.ServiceProcess;
using sydeTix.galroLor;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.SENSWrapper;

namespace sydeTix.MobilityServiceBootstrap
{
    public class WindowsServiceImpl :IWindowsService
    {
        #region Private Data Members
        private AppLog _log;
        private TroubleshootLog _troubleshootLog;
        /// <summary>
        /// Value passed to SetCurrentProcessMaxWorkingSet; it is applied only when the registry
        /// check in ServiceMain is enabled.
        /// </summary>
        static readonly int TrimMaxWorkingSet = 29360192;
        #endregion
        #region IWindowsService Members
        public IntPtr ServiceHandle { get;  set; }
        public string ServiceName { get;  set; }
        /// <summary>
        /// Not stored here; each read returns the state machine's current sub-state.
        /// </summary>
        public EnumServiceInternalState ServiceState { get { return BootStrapStateMachine.SubState; } }
        public void ServiceMain(string[] argc)
        {
            Thread.CurrentThread.Name = "ServiceMain";            
            // Registered before logging and the rest of setup, so later failures on any thread
            // reach this handler.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ProcessExceptionHandler.UnhandledExceptionHandler);
            AppLog.Initialize("iMobilityService.log", new LogWriterParamOverrides()
            {
                EnableThreadsWatcher=false,
                ShowProcessInfo=false
            });

            if (SharedRegkeyHelper.IsSetMaxWorkingSetEnabled())
            {
                ProcessUtils.SetCurrentProcessMaxWorkingSet(TrimMaxWorkingSet);
            }

            // The troubleshoot log service is initialised before the TroubleshootLog instance
            // below is created.
            IInitLogComponent tlLogger=(IInitLogComponent)new TroubleshootLogService(); 
            tlLogger.DoInitialize();
            _log = new AppLog("", true);
            _troubleshootLog = new TroubleshootLog(); 
            // Session changes reach the subsystems through SENS, which they register with as
            // they start.
            SENS.Initialize();
        }
        public void OnContinue()
        {
        }
        public void OnPause()
        {
        }
        public bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            _log.Info("Received power event is: {0}", powerStatus);
            // Both suspend queries and actual suspends call Suspend. A failed suspend query and
            // every resume variant call WakeUp; for example, QuerySuspendFailed undoes a Suspend
            // started by QuerySuspend. Battery, power-status and OEM events are only logged.
            switch (powerStatus)
            {
               case PowerBroadcastStatus.QuerySuspend:
               case PowerBroadcastStatus.Suspend:

                    BootStrapStateMachine.Suspend();
                    break;
               case PowerBroadcastStatus.QuerySuspendFailed:
               case PowerBroadcastStatus.ResumeCritical:
               case PowerBroadcastStatus.ResumeSuspend:
               case PowerBroadcastStatus.ResumeAutomatic:

                    BootStrapStateMachine.WakeUp();
                    break;
                case PowerBroadcastStatus.BatteryLow:
                    break;
                case PowerBroadcastStatus.PowerStatusChange:
                    break;
                case PowerBroadcastStatus.OemEvent:
                    break;                
                default:
                    break;                
            }
            // Always returns true, so a QuerySuspend is never denied.
            return true;
        }
        //When we have change for session(logon/off) for service, this function will be triggered.        
        public void OnSessionChange(SessionChangeReason reason)
        {
            // SENS is notified of every reason before the switch; the switch cases themselves take
            // no action.
            SENS.NotifySessionChange(reason);
            switch (reason)
            {
                case SessionChangeReason.SessionLogon:
                    break;
                case SessionChangeReason.SessionLogoff:
                    
                    break;
            }
        }
        public void OnPreshutdown()
        {
            // The account manager is told the system is going down before the state machine shuts
            // down; OnShutdown repeats this same sequence.
            MultiAccountMgr.HandleSystemGoingDownEvent();
            BootStrapStateMachine.Shutdown();
        }
        public void OnShutdown()
        {
            MultiAccountMgr.HandleSystemGoingDownEvent();
            BootStrapStateMachine.Shutdown();
        }
        public void OnStart(string[] args) 
        {
            try
            {
                _log.Info("Starting service: iMobilityService");
                // Queuing lets OnStart return without waiting for the state machine. This catch
                // only covers queuing the work item, not startup failures.
                ThreadPool.QueueUserWorkItem(OnStartInternal, args);   
            }
            catch (Exception ex)
            {
                _log.Error("A fatal error ocurred during starting up service(OnStart). Contact your admin with following information: {0}", ex);
                throw;
            }                
        }
        /// <summary>
        /// Being static, it cannot use _log and creates its own logger. The rethrow happens on a
        /// pool thread, so it is unhandled there and reaches the handler registered in ServiceMain.
        /// </summary>
        public static void OnStartInternal(object obj)
        {            
            try
            {
                 BootStrapStateMachine.StartInstance();
            }
            catch (Exception ex)
            {
                AppLog logger=new AppLog("",true);
                logger.Error("A fatal error ocurred during starting up service(OnStartInternal). Contact your admin with following information: {0}", ex);
                throw;
            }
        }
        public void OnStop()
        {
            try
            {
                // The state machine stops before the event dispatcher is uninitialised.
                BootStrapStateMachine.StopService();       
                MobilityEngineEventDispatcher.Uninitialize();
                _log.Info("ServiceHost stopped");
            }
            catch (Exception ex)
            {
                _log.Error("A fatal error ocurred during service stop. Contact your admin with following information: {0}", ex);
                throw ;
            }
            finally
            {
                _troubleshootLog.Finish();
                Thread.Sleep(100);
                _log.Finish();
            }
        }
        #endregion
    }
}
