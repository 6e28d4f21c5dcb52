/*
 * Drives the service lifecycle as a finite state machine. Each transition runs one of six ordered
 * lists of IMobilityServiceInitializer components. Initialize runs the startup list and only then
 * subscribes to web-wizard activation and ACA progress callbacks, which post profile-reload
 * events. The static helpers find the first registered instance, post a power event, and wait up
 * to ChangeTimeout for the target state. A profile reload takes two steps: entering a reload state
 * un-initializes the reload list, that state's OnEnter posts the matching "reloaded" event, and
 * that event's transition re-initializes the list and returns to Started. The static SubState
 * tracks progress within the power transitions.
 */
using System;
using System.Linq;
using sydeTix.Aca;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.StateMachine;
using sydeTix.galroLor;

namespace sydeTix.MobilityServiceBootstrap
{
    public class BootStrapStateMachine : FiniteStateMachine
    {
        /// <summary>
        /// No transition shown leaves Stopped, so once the machine reaches it, it stays there.
        /// DeactivationReloadProfile and ActivationReloadProfile can only be reached from Started.
        /// </summary>
        public enum BootStrapStates
        {
            Started,
            Suspended,
            DeactivationReloadProfile,
            ActivationReloadProfile,
            Stopped
        }
        /// <summary>
        /// Static, so it is shared by all instances and readable without one. It moves
        /// Starting→Started in Initialize, Suspending→Suspended for suspend and logoff,
        /// Stopping→Stopped for the shutdown and stop paths, and Resuming→Started on wake-up. The
        /// reload handlers leave it unchanged.
        /// </summary>
        public static EnumServiceInternalState SubState { get; set; }

        /// <summary>
        /// The limit passed to every WaitForState call in the static helpers. The helpers ignore
        /// WaitForState's result, so they return after the wait whether or not the state was
        /// reached.
        /// </summary>
        private const int ChangeTimeout = 20000;

        /// <summary>
        /// Each list holds its own initializer instances, so the same component type appears in
        /// several lists as separate objects. They all receive the same roamTaskLog.
        /// </summary>
        MobilityServiceInitializerAction startUpActions = new MobilityServiceInitializerAction();
        MobilityServiceInitializerAction suspendActions = new MobilityServiceInitializerAction();
        MobilityServiceInitializerAction cleanupOnResumeActions = new MobilityServiceInitializerAction();
        MobilityServiceInitializerAction wakeUpOnResumeActions = new MobilityServiceInitializerAction();
        MobilityServiceInitializerAction suspendShutdownActions = new MobilityServiceInitializerAction();
        MobilityServiceInitializerAction profileReloadActions = new MobilityServiceInitializerAction();

        public BootStrapStateMachine()
            : base("BootstrapSM", typeof(BootStrapStates))
        {
            InitializationReporting.SetLog(new AppLog("", true));

            // These OnEnter handlers make both reload states transient. Entering the state queues
            // the matching "reloaded" event, so the machine goes back to Started after the
            // un-initialize step.
            States[BootStrapStates.DeactivationReloadProfile].OnEnter += OnDeactivationReloadProfileEnter;
            States[BootStrapStates.ActivationReloadProfile].OnEnter += OnActivationReloadProfileEnter;

            AddTransition<SuspendEvent>(BootStrapStates.Started, BootStrapStates.Suspended, OnSuspend);
            AddTransition<ShutdownEvent>(BootStrapStates.Started, BootStrapStates.Stopped, OnShutdown);
            AddTransition<StopEvent>(BootStrapStates.Started, BootStrapStates.Stopped, OnStop);
            // Logoff takes the same Started→Suspended path as Suspend. OnLogoff differs only in
            // passing isStoppingService as true.
            AddTransition<LogoffEvent>(BootStrapStates.Started, BootStrapStates.Suspended, OnLogoff);

            // From Suspended, only ShutdownEvent and WakeUpEvent have transitions. Suspend, Stop,
            // Logoff and both reload events have none from this state.
            AddTransition<ShutdownEvent>(BootStrapStates.Suspended, BootStrapStates.Stopped, OnSuspendedShutdown);
            AddTransition<WakeUpEvent>(BootStrapStates.Suspended, BootStrapStates.Started, OnWakeUp);

            AddTransition<DeactivationReloadProfileEvent>(BootStrapStates.Started, BootStrapStates.DeactivationReloadProfile, OnDeactivationReloadProfile);
            AddTransition<DeactivationProfileReloadedEvent>(BootStrapStates.DeactivationReloadProfile, BootStrapStates.Started, OnDeactivationReloadedProfile);

            AddTransition<ActivationReloadProfileEvent>(BootStrapStates.Started, BootStrapStates.ActivationReloadProfile, OnActivationReloadProfile);
            AddTransition<ActivationProfileReloadedEvent>(BootStrapStates.ActivationReloadProfile, BootStrapStates.Started, OnActivationReloadedProfile);

            AppLog roamTaskLog = new AppLog("`O:", true);
            // Order matters here. The gated initializers shown (connection policy, network
            // service, auto-connect) start only once DataStoreManager and ConfigManager report
            // ready, and DataStoreInitializer and ConfigMgrInitializer are listed ahead of them.
            // Keep that ordering when inserting entries.
            startUpActions.AddAction(new WCFServiceHandler(roamTaskLog));
            startUpActions.AddAction(new DataStoreInitializer(roamTaskLog));
            startUpActions.AddAction(new ConfigMgrInitializer(roamTaskLog));
            startUpActions.AddAction(new ConnectionPolicyInitializer(roamTaskLog));
            startUpActions.AddAction(new NetworkServiceInitializer(roamTaskLog));
            startUpActions.AddAction(new AccountsInitializer(roamTaskLog));
            startUpActions.AddAction(new MSMediaManagerInitializer(roamTaskLog));
            startUpActions.AddAction(new VenueDiscoveryInitializer(roamTaskLog));
            startUpActions.AddAction(new SQMDataCollectorInitializer(roamTaskLog));
            startUpActions.AddAction(new ConnectionManagerInitializer(roamTaskLog));
            startUpActions.AddAction(new AutoConnectInitializer(roamTaskLog));
            startUpActions.AddAction(new NetworkMonitorInitializer(roamTaskLog));
            startUpActions.AddAction(new SmartPhoneHelperInitializer(roamTaskLog));
            startUpActions.AddAction(new AcaMgrInitializer(roamTaskLog));

            // The suspend list leaves WCF, the data store, config, accounts, venue discovery, SQM
            // and smartphone helper untouched. DialInitializer appears only in this list, so the
            // dial connection is reset only on suspend or logoff.
            suspendActions.AddAction(new MSMediaManagerInitializer(roamTaskLog));
            suspendActions.AddAction(new ConnectionManagerInitializer(roamTaskLog));
            suspendActions.AddAction(new NetworkServiceInitializer(roamTaskLog));
            suspendActions.AddAction(new ConnectionPolicyInitializer(roamTaskLog));
            suspendActions.AddAction(new AutoConnectInitializer(roamTaskLog));
            suspendActions.AddAction(new NetworkMonitorInitializer(roamTaskLog));
            suspendActions.AddAction(new DialInitializer(roamTaskLog));
            suspendActions.AddAction(new AcaMgrInitializer(roamTaskLog));

            // Accounts is the only entry. It is torn down first on wake-up, and the wake-up list
            // then brings it back.
            cleanupOnResumeActions.AddAction(new AccountsInitializer(roamTaskLog));

            // The wake-up list contains no WCF or data store entries, matching the suspend list,
            // which never un-initializes them. Config is re-run even though suspend left it in
            // place.
            wakeUpOnResumeActions.AddAction(new ConfigMgrInitializer(roamTaskLog));
            wakeUpOnResumeActions.AddAction(new ConnectionPolicyInitializer(roamTaskLog));
            wakeUpOnResumeActions.AddAction(new NetworkServiceInitializer(roamTaskLog));
            wakeUpOnResumeActions.AddAction(new AccountsInitializer(roamTaskLog));
            wakeUpOnResumeActions.AddAction(new MSMediaManagerInitializer(roamTaskLog));
            wakeUpOnResumeActions.AddAction(new ConnectionManagerInitializer(roamTaskLog));
            wakeUpOnResumeActions.AddAction(new AutoConnectInitializer(roamTaskLog));
            wakeUpOnResumeActions.AddAction(new NetworkMonitorInitializer(roamTaskLog));
            wakeUpOnResumeActions.AddAction(new AcaMgrInitializer(roamTaskLog));

            // Used when shutting down from Suspended. It covers the components the suspend list
            // left running, plus NetworkMonitor and AcaMgr, which suspend already un-initialized
            // once.
            suspendShutdownActions.AddAction(new WCFServiceHandler(roamTaskLog));
            suspendShutdownActions.AddAction(new DataStoreInitializer(roamTaskLog));
            suspendShutdownActions.AddAction(new ConfigMgrInitializer(roamTaskLog));
            suspendShutdownActions.AddAction(new VenueDiscoveryInitializer(roamTaskLog));
            suspendShutdownActions.AddAction(new SQMDataCollectorInitializer(roamTaskLog));
            suspendShutdownActions.AddAction(new AccountsInitializer(roamTaskLog));
            suspendShutdownActions.AddAction(new NetworkMonitorInitializer(roamTaskLog));
            suspendShutdownActions.AddAction(new AcaMgrInitializer(roamTaskLog));

            // The startup list minus WCFServiceHandler, so the service host is not restarted
            // during a profile reload.
            profileReloadActions.AddAction(new DataStoreInitializer(roamTaskLog));
            profileReloadActions.AddAction(new ConfigMgrInitializer(roamTaskLog));
            profileReloadActions.AddAction(new ConnectionPolicyInitializer(roamTaskLog));
            profileReloadActions.AddAction(new NetworkServiceInitializer(roamTaskLog));
            profileReloadActions.AddAction(new AccountsInitializer(roamTaskLog));
            profileReloadActions.AddAction(new MSMediaManagerInitializer(roamTaskLog));
            profileReloadActions.AddAction(new VenueDiscoveryInitializer(roamTaskLog));
            profileReloadActions.AddAction(new SQMDataCollectorInitializer(roamTaskLog));
            profileReloadActions.AddAction(new ConnectionManagerInitializer(roamTaskLog));
            profileReloadActions.AddAction(new AutoConnectInitializer(roamTaskLog));
            profileReloadActions.AddAction(new NetworkMonitorInitializer(roamTaskLog));
            profileReloadActions.AddAction(new SmartPhoneHelperInitializer(roamTaskLog));
            profileReloadActions.AddAction(new AcaMgrInitializer(roamTaskLog));
        }
        
        /// <summary>
        /// Steps run in this order: SubState is set to Starting, then base.Initialize, the startup
        /// list, SystemInitializationComplete, and SubState Started. Only after all of that are the
        /// callbacks subscribed, so reload events cannot be posted from them before startup has
        /// run.
        /// </summary>
        public override void Initialize()
        {
            IAppLog log = new AppLog("", true);
            log.Info("`Version: Release");

            SubState = EnumServiceInternalState.Starting;
            
            // Do anything before the state machine thread initializes
            base.Initialize();

            // Startup
            startUpActions.DoInitialise();
            // Runs after every component's DoInitialise. A component's completion hook, such as
            // AutoConnect's forwarding to its task, therefore runs after all components in the
            // list have started.
            startUpActions.SystemInitializationComplete();
            SubState = EnumServiceInternalState.Started;

            ConfigMgr.ConfigManager.ConfigManagerInstance.SubscribeWebWizardActivatedEvent(OnWebWizardActivated);
            AcaMgr.Instance.SubcribeACAProgressEvent(OnACAEvent);
        }

        #region Events


        private void OnWebWizardActivated()
        {
            ConfigMgr.ConfigManager.ConfigManagerInstance.ActivateClient();
            // Activates the client in the config manager, then queues
            // ActivationReloadProfileEvent. The reload itself runs through the state machine's
            // transition from Started, not in this callback.
            this.PostEvent(new ActivationReloadProfileEvent());
        }

        private bool OnSuspend(SuspendEvent evt)
        {
            SubState = EnumServiceInternalState.Suspending;
            // Suspend passes false. Logoff runs the same list with true.
            bool isStoppingService = false;

            // suspend
            suspendActions.DoUnInitialise(isStoppingService, "OnSuspend");

            // Call GC to flush dead objects after suspend actions
            System.GC.Collect();

            SubState = EnumServiceInternalState.Suspended;

            return true;
        }

        private bool OnShutdown(ShutdownEvent evt)
        {
            SubState = EnumServiceInternalState.Stopping;
            bool isStoppingService = true;
            // Shutdown from Started un-initializes the full startup list.
            startUpActions.DoUnInitialise(isStoppingService, "OnShutdown");

            // Call GC to flush dead objects after shutdown actions
            System.GC.Collect();

            SubState = EnumServiceInternalState.Stopped;
            
            return true;
        }

        private bool OnSuspendedShutdown(ShutdownEvent evt)
        {
            SubState = EnumServiceInternalState.Stopping;
            bool isStoppingService = true;
            
            // Shutdown while suspended uses suspendShutdownActions instead of the startup list.
            suspendShutdownActions.DoUnInitialise(isStoppingService, "OnSuspendedShutdown");

            // Call GC to flush dead objects after shutdown actions
            System.GC.Collect();

            SubState = EnumServiceInternalState.Stopped;
            
            return true;
        }

        /// <summary>
        /// This handler is identical to OnShutdown. StopEvent is a separate event type with its own
        /// transition from Started to Stopped, and it has no transition from Suspended.
        /// </summary>
        private bool OnStop(StopEvent evt)
        {
            SubState = EnumServiceInternalState.Stopping;
            bool isStoppingService = true;
            
            startUpActions.DoUnInitialise(isStoppingService, "OnStop");

            // Call GC to flush dead objects after shutdown actions
            System.GC.Collect();

            SubState = EnumServiceInternalState.Stopped;

            return true;
        }

        private bool OnLogoff(LogoffEvent evt)
        {
            SubState = EnumServiceInternalState.Suspending;
            bool isStoppingService = true;

            // suspend
            suspendActions.DoUnInitialise(isStoppingService, "OnLogoff");

            // Call GC to flush dead objects after suspend actions
            System.GC.Collect();

            SubState = EnumServiceInternalState.Suspended;
            
            return true;
        }

        /// <summary>
        /// Wake-up runs four steps in order: accounts are cleaned up, the GC runs, the wake-up list
        /// is re-initialized through DoReinitializeOnResume rather than DoInitialise, and
        /// completion hooks fire. AccountsInitializer is in both lists, so it is torn down and then
        /// rebuilt.
        /// </summary>
        private bool OnWakeUp(WakeUpEvent evt)
        {
            IAppLog log = new AppLog("", true);
            log.Info(WinProgram.ApplicationEnvironment);
            SubState = EnumServiceInternalState.Resuming;
            bool isStoppingService = false;

            cleanupOnResumeActions.DoUnInitialise(isStoppingService, "OnWakeUp:Cleanup");

            // Call GC to flush dead objects
            System.GC.Collect();

            wakeUpOnResumeActions.DoReinitializeOnResume();
            wakeUpOnResumeActions.SystemInitializationComplete();
            SubState = EnumServiceInternalState.Started;
            
            return true;
        }

        private bool OnDeactivationReloadProfile(DeactivationReloadProfileEvent evt)
        {
            // First half of a deactivation reload. The return to Started is triggered by the event
            // posted from OnDeactivationReloadProfileEnter.
            profileReloadActions.DoUnInitialise(false, "OnDeactivationReloadProfile:ReloadProfile");

            return true;
        }

        private void OnDeactivationReloadProfileEnter()
        {
            // The completion event is posted, not handled directly, so it is processed as a
            // separate transition once the state machine has entered this state.
            this.PostEvent(new DeactivationProfileReloadedEvent());
        }

        private bool OnDeactivationReloadedProfile(DeactivationProfileReloadedEvent evt)
        {
            // Second half of the deactivation reload, which runs the shared re-initialize path.
            DoInitialise(evt);

            return true;
        }

        private bool OnActivationReloadProfile(ActivationReloadProfileEvent evt)
        {
            // First half of an activation reload. It un-initializes the same list as the
            // deactivation path.
            profileReloadActions.DoUnInitialise(false, "OnActivationReloadProfile:ReloadProfile");

            return true;
        }

        private void OnActivationReloadProfileEnter()
        {
            this.PostEvent(new ActivationProfileReloadedEvent());
        }

        private bool OnActivationReloadedProfile(ActivationProfileReloadedEvent evt)
        {
            DoInitialise(evt);

            return true;
        }

        /// <summary>
        /// Shared by both reload completions. It re-initializes the reload list and runs its
        /// completion hooks. Only the activation path then calls AcaMgr.OnProfileReloaded; the
        /// deactivation path skips it.
        /// </summary>
        private void DoInitialise(AbstractMobilityEngineEvent evt)
        {
            // Call GC to flush dead objects
            System.GC.Collect();

            profileReloadActions.DoInitialise();
            profileReloadActions.SystemInitializationComplete();

            if (evt is ActivationProfileReloadedEvent)
            {
                AcaMgr.Instance.OnProfileReloaded();
            }
        }
        #endregion

        #region Static Helpers

        /// <summary>
        /// Creates and starts a machine only when none is registered, so a second call does
        /// nothing.
        /// </summary>
        public static void StartInstance()
        {
            var statemachines = StateMachineManager.Get<BootStrapStateMachine>();
            if (statemachines == null || statemachines.Count == 0)
            {
                BootStrapStateMachine bootStrapStateMachine = new BootStrapStateMachine();
                bootStrapStateMachine.Start();
            }
        }

        public static void Suspend()
        {
            // Every helper acts on the first registered machine and does nothing if none exists.
            var sm = StateMachineManager.Get<BootStrapStateMachine>().FirstOrDefault();
            if (sm != null)
            {
                sm.PostEvent(new SuspendEvent());
                // Blocks the caller until the machine reports Suspended or ChangeTimeout elapses.
                sm.WaitForState(BootStrapStates.Suspended, ChangeTimeout);
            }
        }

        public static void Shutdown()
        {
            var sm = StateMachineManager.Get<BootStrapStateMachine>().FirstOrDefault();
            if (sm != null)
            {
                sm.PostEvent(new ShutdownEvent());
                // Waits for Stopped, the target of both the Started and the Suspended shutdown
                // transitions.
                sm.WaitForState(BootStrapStates.Stopped, ChangeTimeout);
            }
        }

        public static void StopService()
        {
            var sm = StateMachineManager.Get<BootStrapStateMachine>().FirstOrDefault();
            if (sm != null)
            {
                sm.PostEvent(new StopEvent());
                sm.WaitForState(BootStrapStates.Stopped, ChangeTimeout);
            }
        }

        public static void Logoff()
        {
            var sm = StateMachineManager.Get<BootStrapStateMachine>().FirstOrDefault();
            if (sm != null)
            {
                sm.PostEvent(new LogoffEvent());
                // Logoff waits for Suspended, not Stopped, because its transition goes from
                // Started to Suspended.
                sm.WaitForState(BootStrapStates.Suspended, ChangeTimeout);
            }
        }

        public static void WakeUp()
        {
            var sm = StateMachineManager.Get<BootStrapStateMachine>().FirstOrDefault();
            if (sm != null)
            {
                // Waits for Suspended before posting the wake-up. A wake-up that arrives while a
                // suspend is still running is therefore posted after the suspend completes, or
                // after the timeout.
                sm.WaitForState(BootStrapStates.Suspended, ChangeTimeout);
                sm.PostEvent(new WakeUpEvent());
                sm.WaitForState(BootStrapStates.Started, ChangeTimeout);
            }
        }
        #endregion

        #region ACA Event

        /// <summary>
        /// Maps three ACA progress values to a client deactivation followed by a queued
        /// DeactivationReloadProfileEvent. Any other progress value is ignored.
        /// </summary>
        public void OnACAEvent(AcaProgressEventArg acaEvent)
        {
            var bootface = StateMachineManager.Get<BootStrapStateMachine>().FirstOrDefault();
            switch (acaEvent.ACAProgress)
            {
                case EnumACAProgress.ACADeactivated:
                    // Deactivation and reload happen only when the profile status is not already
                    // "AcaDeactivated", so a repeated ACADeactivated event does not trigger a
                    // second reload.
                    if (ConfigMgr.ConfigManager.ConfigManagerInstance.ProfileStatus != "AcaDeactivated")
                    {
                        ConfigMgr.ConfigManager.ConfigManagerInstance.DeactivateClient(EnumActivationState.AcaDeactivated);
                        this.PostEvent(new DeactivationReloadProfileEvent());
                    }
                    break;
                // A suspended user and an unregistered device always deactivate and reload,
                // with no profile-status check.
                case EnumACAProgress.Deactivate_UserSuspended:
                    ConfigMgr.ConfigManager.ConfigManagerInstance.DeactivateClient(EnumActivationState.UserSuspendedDeactivated);
                    this.PostEvent(new DeactivationReloadProfileEvent());
                    break;
                case EnumACAProgress.Deactivate_DeviceUnregistered:
                    ConfigMgr.ConfigManager.ConfigManagerInstance.DeactivateClient(EnumActivationState.DeviceUnregisteredDeactivated);
                    this.PostEvent(new DeactivationReloadProfileEvent());
                    break;
            }
        }

        #endregion
    }
}
