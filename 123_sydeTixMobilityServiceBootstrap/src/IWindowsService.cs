using System;
using System.ServiceProcess;
using sydeTix.Constants;


namespace sydeTix.MobilityServiceBootstrap
{
    /// <summary>
    /// sydeTix windows service interface
    /// </summary>
    public interface IWindowsService
    {
        #region Member variables        
        IntPtr ServiceHandle { get; set; }
        string ServiceName { get; set; }
        /// <summary>
        /// This is for state machine to know current service state
        /// </summary>
        EnumServiceInternalState ServiceState { get; }
        #endregion

        #region Member Methods
        /// <summary>
        /// Prepares the service process: sets up logging and the process-wide exception handler.
        /// </summary>
        /// <param name="argc">string[]</param>
        void ServiceMain(string[] argc);
        /// <summary>
        /// OnStart handles the starting of the service.
        /// </summary>
        /// <param name="args">string[]</param>
        void OnStart(string[] args);
        /// <summary>
        /// Called when the service is paused.
        /// </summary>
        void OnPause();
        
        /// <summary>
        /// This methiod is called when the service is returning from a paused or stopped state.
        /// </summary>
        void OnContinue();
        /// <summary>
        /// This stop handles a request by the OS to stop our service.  Through the state machine this will control other application and device events allowing us 
        /// to gracefully shut down.
        /// </summary>
        void OnStop();

        /// <summary>
        /// The OnPowerEvent method allows services to respond to device power management events... based on the state as follows..
        /// PBT_APMQUERYSUSPEND....The system has requested permission to suspend the computer. An application that is performing only time-critical operations can 
        /// deny the request by returning BROADCAST_QUERY_DENY. For more information, see System Broadcasts.
        /// PBT_APMQUERYSUSPENDFAILED.... A request to suspend the computer was denied. System Broadcasts
        /// PBT_APMRESUMECRITICAL....The system has resumed operation after being critically suspended.
        /// PBT_APMRESUMESUSPEND...The system has resumed operation after being suspended.
        /// PBT_APMRESUMEAUTOMATIC...Operation is resuming automatically from a low-power state.
        /// PBT_APMSUSPEND...The computer is about to enter a suspended state.
        /// other states for gps, ups, generic OEM Event...
        /// </summary>
        /// <param name="powerStatus">PowerBroadcastStatus</param>
        /// <returns>bool</returns>
        bool OnPowerEvent(PowerBroadcastStatus powerStatus);
        /// <summary>
        /// OnSessionChange...similar to OnPowerEvent...handles calls from the OS based on the sesssion state of a user, such as
        /// logging on or off.
        /// </summary>
        /// <param name="reason">SessionChangeReason</param>
        void OnSessionChange(SessionChangeReason reason);

        /// <summary>
        /// OnPreshutdown...called when the system is about to shut down.
        /// </summary>
        void OnPreshutdown();

        /// <summary>
        /// OnShutdown...called when the system is shutting down.
        /// </summary>
        void OnShutdown();
        #endregion
    }
}
