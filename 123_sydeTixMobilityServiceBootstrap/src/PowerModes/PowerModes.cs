/*
 * Drives the mobility service through its power lifecycle as a three-state machine (Started,
 * Suspended, Stopped). Static helpers post an empty marker event to the first registered machine,
 * then block in WaitForState on the target state. The base class routes each event type and
 * current state to one private handler. Each handler sets the static SubState before and after its
 * work and runs one of five initializer-action lists built in the constructor. Startup, suspend,
 * resume and the two shutdown paths each bring up or tear down a different set of the service's
 * components.
 */
using System;
using System.Linq;
using sydeTix.StateMachine;
using sydeTix.EventDispatchAndSink;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.ConfigMgr;
using sydeTix.WCFMgr;
using sydeTix.NetworkAccess;
using sydeTix.MediaService;
using MediaSettings = sydeTix.MediaService.Settings;
using sydeTix.VenueDiscovery;

#pragma warning disable

namespace sydeTix.MobilityServiceBootstrap.PowerModes
{
    #region "Internal Events"
    /// <summary>
    /// Empty marker types that carry no data; they serve only as the type argument AddTransition
    /// uses to select a transition.
    /// </summary>
    class PowerModesEvent : AbstractMobilityEngineEvent
    {
    }
    class SuspendEvent : PowerModesEvent
    {
    }
    class ShutdownEvent : PowerModesEvent
    {
    }
    class LogoffEvent : PowerModesEvent
    {
    }
    class WakeUpEvent : PowerModesEvent
    {
    }
    class StopEvent : PowerModesEvent
    {
    }
    #endregion
    public class PowerModesStateMachine :  FiniteStateMachine
    {

        /// <summary>
        /// Limit passed to every WaitForState call in the static helpers; WakeUp can wait twice, so
        /// its total wait may reach twice this value.
        /// </summary>
        private const int ChangeTimeout = 20000;

        /// <summary>
        /// Static, so it is shared by all instances and readable without one; each handler sets a
        /// *Started value before its work and a *Completed value after, so a value left at a
        /// Started state means that handler is still running or did not return.
        /// </summary>
        public static EnumServiceInternalState SubState { get; set; }
        public PowerModesStateMachine()
            : base("PowerModesSM", typeof(PowerModesStates))
        {

            InitializationReporting.SetLog(new AppLog());

            // Transitions are keyed by event type and source state; an event with no entry for the
            // current state, such as WakeUpEvent while Started, matches none of these.
            AddTransition<SuspendEvent>(PowerModesStates.Started,
               PowerModesStates.Suspended,
               OnSuspend);

            AddTransition<ShutdownEvent>(PowerModesStates.Started,
              PowerModesStates.Stopped,
              OnShutdown);

            AddTransition<StopEvent>(PowerModesStates.Started,
             PowerModesStates.Stopped,
             OnStop);

            // Logoff lands in Suspended like a suspend, not Stopped, so a later WakeUp or Shutdown
            // still applies.
            AddTransition<LogoffEvent>(PowerModesStates.Started,
              PowerModesStates.Suspended,
              OnLogoff);

            // ShutdownEvent has a second entry from Suspended with its own handler, so shutting
            // down from Suspended tears down suspendShutdownActions instead of the full startup
            // list.
            AddTransition<ShutdownEvent>(PowerModesStates.Suspended,
              PowerModesStates.Stopped,
              OnSuspendedShutdown);


            AddTransition<WakeUpEvent>(PowerModesStates.Suspended,
             PowerModesStates.Started,
            OnWakeUp);


            #region "Default driven initializer actions for startup"
            // One log instance is shared by every action in all five lists; the list fields are
            // declared further down, but field initializers run before the constructor body, so
            // each list already exists here.
            IAppLog mslog = new AppLog(DataStoreLocations.InitStartLogHeader);
            // Thirteen actions; this same list is run by Initialize and later torn down by
            // OnShutdown and OnStop, so any action added here also takes part in a stop from
            // Started.
            startUpActions.AddAction(new WCFServiceHandler(mslog));
            startUpActions.AddAction(new DataStoreInitializer(mslog));
            startUpActions.AddAction(new ConfigMgrInitializer(mslog));
            startUpActions.AddAction(new ConnectionPolicyInitializer(mslog));
            startUpActions.AddAction(new NetworkServiceInitializer(mslog));
            startUpActions.AddAction(new AccountsInitializer(mslog));
            startUpActions.AddAction(new MSMediaManagerInitializer(mslog));
            startUpActions.AddAction(new VenueDiscoveryInitializer(mslog));
            startUpActions.AddAction(new SQMDataCollectorInitializer(mslog));
            startUpActions.AddAction(new ConnectionManagerInitializer(mslog));
            startUpActions.AddAction(new AutoConnectInitializer(mslog));
            startUpActions.AddAction(new NetworkMonitorInitializer(mslog));
            startUpActions.AddAction(new SmartPhoneHelperInitializer(mslog));
            #endregion

            #region "Default driven initializer actions for suspend"

            // Seven actions torn down on suspend and logoff; startup actions absent here, such as
            // WCFServiceHandler, DataStoreInitializer and AccountsInitializer, are not touched on
            // suspend.
            suspendActions.AddAction(new MSMediaManagerInitializer(mslog));
            suspendActions.AddAction(new ConnectionManagerInitializer(mslog));
            suspendActions.AddAction(new NetworkServiceInitializer(mslog));
            suspendActions.AddAction(new ConnectionPolicyInitializer(mslog));
            suspendActions.AddAction(new AutoConnectInitializer(mslog));
            suspendActions.AddAction(new NetworkMonitorInitializer(mslog));
            // DialInitializer appears in this list but not in the startup list.
            suspendActions.AddAction(new DialInitializer(mslog));
            #endregion

            #region "Default driven initializer actions for wake up suspend"
            // Resume first tears down this single-action list (OnWakeUp calls DoUnInitialise on
            // it), then brings back the components listed next.
            cleanupOnResumeActions.AddAction(new AccountsInitializer(mslog));

            // Same types as the suspend list in a different order, with ConfigMgrInitializer added
            // and DialInitializer absent.
            wakeUpOnResumeActions.AddAction(new ConfigMgrInitializer(mslog));
            wakeUpOnResumeActions.AddAction(new ConnectionPolicyInitializer(mslog));
            wakeUpOnResumeActions.AddAction(new NetworkServiceInitializer(mslog));
            wakeUpOnResumeActions.AddAction(new MSMediaManagerInitializer(mslog));
            wakeUpOnResumeActions.AddAction(new ConnectionManagerInitializer(mslog));
            wakeUpOnResumeActions.AddAction(new AutoConnectInitializer(mslog));
            wakeUpOnResumeActions.AddAction(new NetworkMonitorInitializer(mslog));
            #endregion

            #region "Default driven initializer actions for shutdown from suspend state"
            // Holds the startup components outside the suspend list except
            // SmartPhoneHelperInitializer, plus NetworkMonitorInitializer, which the suspend list
            // also tears down.
            suspendShutdownActions.AddAction(new WCFServiceHandler(mslog));
            suspendShutdownActions.AddAction(new DataStoreInitializer(mslog));
            suspendShutdownActions.AddAction(new ConfigMgrInitializer(mslog));
            suspendShutdownActions.AddAction(new VenueDiscoveryInitializer(mslog));
            suspendShutdownActions.AddAction(new SQMDataCollectorInitializer(mslog));
            suspendShutdownActions.AddAction(new AccountsInitializer(mslog));
            suspendShutdownActions.AddAction(new NetworkMonitorInitializer(mslog));
            #endregion
        }


        public enum PowerModesStates
        {
            Started,
            Suspended,
            Stopped,
        }

        #region "Start StateMachine"
        MobilityServiceInitializerAction startUpActions = new MobilityServiceInitializerAction();
        MobilityServiceInitializerAction suspendActions = new MobilityServiceInitializerAction();
        MobilityServiceInitializerAction cleanupOnResumeActions = new MobilityServiceInitializerAction();
        MobilityServiceInitializerAction wakeUpOnResumeActions = new MobilityServiceInitializerAction();
        MobilityServiceInitializerAction suspendShutdownActions = new MobilityServiceInitializerAction();

        /// <summary>
        /// Sets SubState before base.Initialize, then runs DoInitialise and
        /// SystemInitializationComplete on the startup list in that order; SubState reaches
        /// SystemInitializationCompleted only if both return.
        /// </summary>
        public override void Initialize()
        {
            IAppLog systemInitLog = new AppLog();
            systemInitLog.Info("`Version: Release");
            SubState = EnumServiceInternalState.SystemInitialized;
            base.Initialize();

            startUpActions.DoInitialise();
            startUpActions.SystemInitializationComplete();

            SubState = EnumServiceInternalState.SystemInitializationCompleted;
        }

        #endregion
        #region "StateMachine Event handlers"



        /// <summary>
        /// Passes false as isServiceShutdown so the suspend actions are told the service is not
        /// ending, then forces a garbage collection after teardown.
        /// </summary>
        private bool OnSuspend(SuspendEvent evt)
        {

            SubState = EnumServiceInternalState.SuspendStarted;
            bool isServiceShutdown = false;
            suspendActions.DoUnInitialise(isServiceShutdown, "OnSuspend");
            GC.Collect();
            SubState = EnumServiceInternalState.SuspendCompleted;
            return true;
        }

        /// <summary>
        /// From Started, tears down the whole startup list with isServiceShutdown true; OnStop does
        /// the same, differing only in the label passed.
        /// </summary>
        private bool OnShutdown(ShutdownEvent evt)
        {
            SubState = EnumServiceInternalState.ShutdownStarted;
            bool isServiceShutdown = true;
            startUpActions.DoUnInitialise(isServiceShutdown, "OnShutdown");
            GC.Collect();
            SubState = EnumServiceInternalState.ShutdownCompleted;
            return true;
        }
        /// <summary>
        /// From Suspended, only suspendShutdownActions is torn down, since the suspend list already
        /// ran on the way into Suspended.
        /// </summary>
        private bool OnSuspendedShutdown(ShutdownEvent evt)
        {
            SubState = EnumServiceInternalState.ShutdownStarted;
            bool isServiceShutdown = true;
            suspendShutdownActions.DoUnInitialise(isServiceShutdown, "OnSuspendedShutdown");
            GC.Collect();
            SubState = EnumServiceInternalState.ShutdownCompleted;
            return true;
        }

        private bool OnStop(StopEvent evt)
        {
            SubState = EnumServiceInternalState.ShutdownStarted;
            bool isServiceShutdown = true;
            startUpActions.DoUnInitialise(isServiceShutdown, "OnStop");
            GC.Collect();
            SubState = EnumServiceInternalState.ShutdownCompleted;
            return true;
        }

        /// <summary>
        /// Same list and SubState values as OnSuspend, but isServiceShutdown is true here, so on
        /// logoff the suspend actions receive the shutdown flag.
        /// </summary>
        private bool OnLogoff(LogoffEvent evt)
        {
            SubState = EnumServiceInternalState.SuspendStarted;
            bool isServiceShutdown = true;
            suspendActions.DoUnInitialise(isServiceShutdown, "OnLogoff");
            GC.Collect();
            SubState = EnumServiceInternalState.SuspendCompleted;
            return true;
        }

        /// <summary>
        /// Logs the application environment, tears down the cleanup list, collects garbage, then
        /// reinitialises the wake list and marks initialization complete; it ends at
        /// SystemInitializationCompleted, the same value Initialize ends with, not a
        /// resume-specific value.
        /// </summary>
        private bool OnWakeUp(WakeUpEvent evt)
        {
            IAppLog log = new AppLog();
            log.Info(galroLor.WinProgram.ApplicationEnvironment);
            SubState = EnumServiceInternalState.ResumeStarted;
            bool isServiceShutdown = false;
            cleanupOnResumeActions.DoUnInitialise(isServiceShutdown, "OnWakeUp:Cleanup");
            GC.Collect();
            wakeUpOnResumeActions.DoReinitializeOnResume();
            wakeUpOnResumeActions.SystemInitializationComplete();
            SubState = EnumServiceInternalState.SystemInitializationCompleted;
            return true;
        }

        #endregion

        #region "Static helper"
        /// <summary>
        /// Creates and starts a machine only when the manager returns null or an empty list, so a
        /// second call while one is registered does nothing.
        /// </summary>
        public static void StartInstance()
        {
            var smList = StateMachineManager.Get<PowerModesStateMachine>();
            if (smList == null || smList.Count == 0)
            {
                PowerModesStateMachine sm = new PowerModesStateMachine();
                sm.Start();
            }
        }
        /// <summary>
        /// Each helper acts on the first registered machine and does nothing when there is none;
        /// the result of WaitForState is not checked.
        /// </summary>
        public static void Suspend()
        {

            PowerModesStateMachine sm = StateMachineManager.Get<PowerModesStateMachine>().FirstOrDefault();
            if (sm != null)
            {
                sm.PostEvent(new SuspendEvent());
                sm.WaitForState(PowerModesStates.Suspended, ChangeTimeout);
            }
        }
        /// <summary>
        /// Stopped is the target from both Started and Suspended, so this one wait covers either
        /// shutdown handler.
        /// </summary>
        public static void Shutdown()
        {
            PowerModesStateMachine sm = StateMachineManager.Get<PowerModesStateMachine>().FirstOrDefault();
            if (sm != null)
            {
                sm.PostEvent(new ShutdownEvent());
                sm.WaitForState(PowerModesStates.Stopped, ChangeTimeout);
            }
        }

        public static void StopService()
        {
            PowerModesStateMachine sm = StateMachineManager.Get<PowerModesStateMachine>().FirstOrDefault();
            if (sm != null)
            {
                sm.PostEvent(new StopEvent());
                sm.WaitForState(PowerModesStates.Stopped, ChangeTimeout);
            }
        }

        public static void Logoff()
        {
            PowerModesStateMachine sm = StateMachineManager.Get<PowerModesStateMachine>().FirstOrDefault();
            if (sm != null)
            {
                sm.PostEvent(new LogoffEvent());
                sm.WaitForState(PowerModesStates.Suspended, ChangeTimeout);
            }
        }
        public static void WakeUp()
        {
            PowerModesStateMachine sm = StateMachineManager.Get<PowerModesStateMachine>().FirstOrDefault();
            if (sm != null)
            {
                // WakeUpEvent has a transition only from Suspended, so this wait first lets a
                // suspend or logoff still in progress reach Suspended before the event is posted.
                sm.WaitForState(PowerModesStates.Suspended, ChangeTimeout);
                sm.PostEvent(new WakeUpEvent());
                sm.WaitForState(PowerModesStates.Started, ChangeTimeout);
            }
        }
        #endregion
    }
}
