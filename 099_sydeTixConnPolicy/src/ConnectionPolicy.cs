/*
 * Applies configured connection policies as the mobility engine reports network scans, connection
 * changes and configuration updates. Initialize registers the event handlers, and Continue then
 * loads policy implementations into a cache keyed by event type. Scan results pass through SN, NP
 * and timeout stages on one shared CCParams before the reworked list is dispatched. Pre-connect
 * checks answer with a single proceed, consent, alert or not-allowed event. Each connected network
 * is tracked so that a configuration reload can stop, unload and reload every policy and then
 * restart in-session and post-connect checks for it. Stop undoes registration and loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using sydeTix.Logger;
using sydeTix.ConfigMgr;
using sydeTix.CMPolicyMgr;
using sydeTix.EventDispatchAndSink;
using sydeTix.EngineDefinitions;
using sydeTix.MobilityService.Events;
using sydeTix.Constants;

namespace sydeTix.ConnPolicy
{   
    /// <summary>
    /// The static _instance is the object handed out through GetInitializer, but the constructor is
    /// public, so other instances can still be built.
    /// </summary>
    public class ConnectionPolicy : MobilityEngineTask, IConnectionPolicyInitializer
    {
        /// <summary>
        /// Each delegate type wraps a handler method for RegisterEvent and UnregisterEvent on
        /// MobilityEngineEventDispatcher. Unregistration builds a fresh delegate over the same
        /// method rather than reusing the registered object.
        /// </summary>
        public delegate void ConnectionEventsDelegate(ConnectionEvent evt);
        public delegate void NetworksAvailableDelegate(NetworksAvailableEvent evt);
        public delegate void UserPolicyUpdateEventDelegate(UserPolicyUpdateEvent evt);
        public delegate void UserNPPolicyUpdateEventDelegate(UserNPPolicyUpdateEvent evt);

        /// <summary>
        /// Created during type initialization with the task name "CPTask". GetInitializer returns
        /// it.
        /// </summary>
        private static readonly ConnectionPolicy _instance = new ConnectionPolicy("CPTask");

        private IAppLog _log = null;

        /// <summary>
        /// Set to true only after LoadPolicies and LoadTimeoutPolicies finish. It is false while a
        /// full reload runs and after UnInitializePolicies. ExecuteSNPolicies does nothing while it
        /// is false, and Continue loads policies only while it is false.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// Holds one CCParams, with adapter and network, for each ConnectedEvent. A repeated
        /// ConnectedEvent for the same network adds a second entry. A DisconnectedEvent removes the
        /// first entry whose network DeviceID equals the event's AdapterId. After a reload the list
        /// is walked to restart cost-control policies. Stop clears it.
        /// </summary>
        private List<CCParams> _connectedNetworks = null;

        /// <summary>
        /// The value is in milliseconds if the base task treats SleepInterval that way. It is
        /// assigned once, in the constructor.
        /// </summary>
        private const int SLEEP_INTERVAL = 15000;

        /// <summary>
        /// Maps each event type to a PolicyCache. Indexing a PolicyCache by EnumPolicyType yields
        /// the list that GetPolicies returns. Entries are added by AddToPolicyCache and cleared by
        /// LoadPolicies and UnloadPolicies.
        /// </summary>
        private Dictionary<EventType, PolicyCache> _eventPoliciesCache = new Dictionary<EventType, PolicyCache>();

        /// <summary>
        /// Kept separate from the event cache. UpdatePolicies fills it during LoadTimeoutPolicies,
        /// and a full reload clears it first.
        /// </summary>
        private TimeoutPolicyCache _timeoutPolicies = new TimeoutPolicyCache();
       
        public ConnectionPolicy(string taskName) : base(taskName)
        {
            _log = new AppLog("CMP: ", true);
            _connectedNetworks = new List<CCParams>();

            this.SleepInterval = SLEEP_INTERVAL;
        }

        public static IConnectionPolicyInitializer GetInitializer
        {
            get
            {
                return _instance;
            }
        }

        public override void Start()
        {
            base.Start();      
            _log.Info("Started");
        }

        /// <summary>
        /// Order matters here. Running policies are stopped with reason Exit and unloaded before
        /// handlers are unregistered and the task is stopped, so no event can arrive while half the
        /// policies are gone. The tracked connections are cleared last.
        /// </summary>
        public void Stop(bool isStoppingService)
        {
            this.UnInitializePolicies();
            this.UnRegisterEvents();

            this.Stop();
            _connectedNetworks.Clear();
            _log.Info("Un-intialized.");
        }

        /// <summary>
        /// Only registers handlers. The policies themselves are loaded later, in Continue.
        /// </summary>
        public override void Initialize()
        {
             this.RegisterEvents();
            _log.Info("initialized");
        }
                
        public override void Terminate()
        {
            base.Terminate();
            _log.Info("Terminated.");
        }

        /// <summary>
        /// Loads policies on the first Continue, and again after Stop has cleared _isInitialized,
        /// before handing over to the base task.
        /// </summary>
        public override void Continue()
        {
            if (!_isInitialized)
            {
                this.InitializePolicies();
            }

            base.Continue();
        }

        private void RegisterEvents()
        {
            _log.Info("Registering events.... ");

            MobilityEngineEventDispatcher.RegisterEvent(new NetworksAvailableDelegate(HandleNetworks));
            MobilityEngineEventDispatcher.RegisterEvent(new ConnectionEventsDelegate(HandleConnectionEvents));   
            this.RegisterForConfigUpdateNotifications();

            // The network usage cache is started after all handlers are registered.
            // UnRegisterEvents stops it last, reversing this order.
            NetworkUsageCache.Instance.Initialize();
        }

        private void UnRegisterEvents()
        {
            _log.Info("Un-registering events ... ");
            // Unregisters in the reverse of RegisterEvents, with config notifications first and
            // the usage cache last.
            this.UnRegisterConfigUpdateNotifications();
            MobilityEngineEventDispatcher.UnregisterEvent(new ConnectionEventsDelegate(HandleConnectionEvents));
            MobilityEngineEventDispatcher.UnregisterEvent(new NetworksAvailableDelegate(HandleNetworks));
            NetworkUsageCache.Instance.UnInitialize();
        }

        /// <summary>
        /// Every scan result goes through the same CCParams, in this order: SN policies, then NP
        /// policies for each network, then timeout settings. Each stage takes the params by ref and
        /// may alter the list. TransformedNetworksEvent carries whatever NetworkList the stages
        /// leave, not necessarily the original list object.
        /// </summary>
        private void HandleNetworks(NetworksAvailableEvent evt)
        {
            List<OpenMobileNetwork> networks = evt.OpenMobileNetworks;
            CCParams ccParams = new CCParams();
            ccParams.NetworkList = networks;
            ccParams.CurrentEvent = EventType.NetworkScan;
            ccParams.CurrentNetwork = null;

            // OnPreAmIOnEvent reads IsTransformed to decide whether a single network still needs
            // these stages, so the flag is cleared on every scanned network before the stages run.
            networks.ForEach(n => { 
                n.IsTransformed = false;  //reset
            });           
           
            this.ExecuteSNPolicies(ref ccParams);
            this.ExecuteNPPolicies(ref ccParams);                        
            this.SetTimeoutPolicies(ref ccParams);

            TransformedNetworksEvent processedNetworks = new TransformedNetworksEvent(ccParams.NetworkList);
            MobilityEngineEventDispatcher.DispatchEvent(processedNetworks);
        }


        private void HandleConnectionEvents(ConnectionEvent evt)
        {
            if (evt == null)
            {
                return;
            }

            if (evt is PreConnectEvent)
            {                
                PreConnectEvent nevt = evt as PreConnectEvent;
                this.ExecutePreconnectPolicies(nevt);
                // cc processing should have been completed 'bfore' connect processing  
            }
            else if (evt is ConnectedEvent)
            {                
                ConnectedEvent nevt = evt as ConnectedEvent;
              
                // In-session checks start before post-connect ones. The network is recorded
                // afterward so that a later reload can restart both kinds for it.
                this.ExecuteInSessionPolicies(nevt);     
                this.ExecutePostConnectPolicies(nevt);
                // cc processing should be completed 'after' connect processing 
                
                CCParams ccp = new CCParams();
                ccp.CurrentAdapter = nevt.ConnectedAdapter;
                ccp.CurrentNetwork = nevt.OpenMobileNetwork;
                _connectedNetworks.Add(ccp);
            }
            else if (evt is DisconnectedEvent)
            {
                // remove from connected networks if current network is in the list
                foreach (var ccp in _connectedNetworks)
                {
                    if (evt.NetworkId.AdapterId == ccp.CurrentNetwork.DeviceID)
                    {
                        _connectedNetworks.Remove(ccp);
                        break;
                    }
                }

                // Policies for the event's media type are stopped whether or not a tracked entry
                // matched.
                this.StopPolicyExecution(evt.NetworkId.MediaType, EnumPolicyStopReason.Disconnected );
            }
            else if (evt is DialConnectionEvent)
            {
                DialConnectionEvent nevt = evt as DialConnectionEvent;
                this.ExecuteDialInSessionPolicies(nevt);
            }
            else if (evt is DialDisconnectionEvent)
            {
                // Dial connections are never added to _connectedNetworks, so a dial disconnect
                // only stops policies for Dial media.
                this.StopPolicyExecution(EnumMediaType.Dial, EnumPolicyStopReason.Disconnected);
            }
            else if (evt is PreAmIOnEvent)
            {
                OnPreAmIOnEvent(evt as PreAmIOnEvent);
            }
        }

        /// <summary>
        /// A null network dispatches nothing, so no Ignore or Proceed event follows. An
        /// untransformed network is first run through HandleNetworks as a one-element list, which
        /// also dispatches a TransformedNetworksEvent for it, before the PreAmIOn step.
        /// </summary>
        private void OnPreAmIOnEvent(PreAmIOnEvent evt)
        {
            if (evt.OpenMobileNetwork != null)
            {
                CCParams ccp = new CCParams();

                if(!evt.OpenMobileNetwork.IsTransformed)
                {
                    _log.Info("NetworkScan policies not applied to network {0}, running them before PreAmIOn", 
                                evt.OpenMobileNetwork);
                    List <OpenMobileNetwork> networks = 
                        new List<OpenMobileNetwork>(new OpenMobileNetwork[]{evt.OpenMobileNetwork});
                    this.HandleNetworks(new NetworksAvailableEvent(networks));
                }

                this.PerformPreAmIOnActions(evt.OpenMobileNetwork);
            }
        }

        /// <summary>
        /// Exactly one of IgnoreAmIOnEvent or ProceedAmIOnEvent is dispatched. NP policies run only
        /// on the proceed path, and they finish before ProceedAmIOnEvent goes out.
        /// </summary>
        private void PerformPreAmIOnActions(OpenMobileNetwork omNetwork)
        {
            _log.Verbose("IgnoreAmIOn for network {0} is {1}", omNetwork, omNetwork.IgnoreAmIOn);

            if (omNetwork.IgnoreAmIOn)
            {
                MobilityEngineEventDispatcher.DispatchEvent(new IgnoreAmIOnEvent(omNetwork));
            }
            else // normal case
            {
                CCParams ccp = new CCParams();

                ccp.NetworkList = null;
                ccp.CurrentNetwork = omNetwork;
                ccp.CurrentAdapter = null;
                // ExecuteNPPolicies maps PreAmIOn to the PostConnect NP policies and calls
                // ExecuteOnConnect.
                ccp.CurrentEvent = EventType.PreAmIOn;
                this.ExecuteNPPolicies(ref ccp); 

                MobilityEngineEventDispatcher.DispatchEvent(new ProceedAmIOnEvent(omNetwork));
            }
        }

        private void InitializePolicies()
        {
            // Create new policies and add to policy cache
            LoadPolicies();
            LoadTimeoutPolicies();
            // The flag is set even when either load found nothing or failed, so Continue does not
            // retry the load.
            _isInitialized = true;
        }

        /// <summary>
        /// The timeout policy cache is left as it is here. Only ReloadPolicies clears it.
        /// </summary>
        private void UnInitializePolicies()
        {
            // Undefined media with reason Exit stops every policy regardless of media type.
            this.StopPolicyExecution(EnumMediaType.Undefined , EnumPolicyStopReason.Exit);
            this.UnloadPolicies();
            _isInitialized = false;
        }

        private void LoadPolicies()
        {
            // Clear drops the cached entries without calling Unload on them. ReloadPolicies calls
            // UnloadPolicies before this.
            if(_eventPoliciesCache != null)
            {
                _eventPoliciesCache.Clear();
            }

            List<Policy> allUniquePolicies = new List<Policy>();
            // If the call fails or the list is null, the event cache stays empty and no policy
            // runs until a later reload.
            bool bReturn = ConfigManager.ConfigManagerInstance.GetAllUniquePolicies(out allUniquePolicies);            
            if ( bReturn && allUniquePolicies != null )
            {
                allUniquePolicies.ForEach(policy => { AddToPolicyCache(policy);});
                
                _log.Info("Finished loading policies: {0} ", allUniquePolicies.Count);
            }
        }

        private void LoadTimeoutPolicies()
        {
            try
            {
                List<Timeout> configPolicies = null;
                // Keeping the previous values only helps on first load or Continue. During
                // ReloadPolicies, UnloadTimeoutPolicies has already emptied the cache, so a
                // failure here leaves no timeout policies at all.
                bool bSuccess = ConfigManager.ConfigManagerInstance.GetTimeoutPolicies(out configPolicies);                
                if (!bSuccess)
                {
                    // can continue using prevoius values 
                    return;
                }

                _timeoutPolicies.UpdatePolicies(configPolicies);
            }
            catch (Exception exc)
            {
                _log.Error("Error loading timeout policies");
                _log.Error(exc);
            }
        }

        /// <summary>
        /// Groups initialized policy implementations by p.Event, creating a PolicyCache the first
        /// time an event appears. A null p is ignored, and a policy whose Initialize returns false
        /// is not cached.
        /// </summary>
        private void AddToPolicyCache(Policy p)
        {
            if (p != null)
            {
                ICMPolicyImpl policy = CreatePolicyType(p);
                // CreatePolicyType returns null for an unknown type, which is dropped like a
                // policy whose Initialize fails, silently.
                bool bInit = policy != null && policy.Initialize(p);                
                if (!bInit)
                {
                    return;
                }

                List<ICMPolicyImpl> policyList = new List<ICMPolicyImpl>();
                if (!_eventPoliciesCache.ContainsKey(p.Event))
                {
                    PolicyCache policyCache = new PolicyCache(_log);
                    _eventPoliciesCache.Add(p.Event, policyCache);
                }

                _eventPoliciesCache[p.Event].Add(policy);
            }
        }

        /// <summary>
        /// Chooses the implementation from the type and the event. For example, type Policy on
        /// NetworkScan gives SNPolicy, and type Policy on PreConnect gives CostControlPolicy. SN,
        /// NP and CostControl map directly whatever the event. Any other type is logged and yields
        /// null.
        /// </summary>
        private ICMPolicyImpl CreatePolicyType(Policy p)
        {
            ICMPolicyImpl policy = null;

            if (p.Type == EnumPolicyType.Policy)
            {
                EventType current = p.Event;
                switch (current)
                {
                    // SN Policy is for legacy cost control, so a single policy with Policy type is used.
                    case EventType.NetworkScan:
                        policy = new SNPolicy();
                        break;
                    default:
                        policy = new CostControlPolicy();          //  CostControl policy
                        break;
                }
            }
            else
            {                
                switch (p.Type)
                {
                    case EnumPolicyType.SN:
                        policy = new SNPolicy();        //  Service Network Policy.
                        break;
                    case EnumPolicyType.NP:
                        policy = new NPPolicy();        //  Network Profile Policy.
                        break;
                    case EnumPolicyType.CostControl:
                        policy = new CostControlPolicy();          //  CostControl policy
                        break;
                    default:
                        _log.Info("Unknown policy type {0}", p.Type);
                        break;
                }
            }

            return policy;
        }

        /// <summary>
        /// Every event cache is unloaded before the dictionary is cleared. If one Unload throws,
        /// the remaining caches are not unloaded, the dictionary keeps its entries, and the
        /// exception is only logged.
        /// </summary>
        private void UnloadPolicies()
        {
            try
            {
                if (_eventPoliciesCache == null)
                {
                    return;
                }

                foreach (EventType type in _eventPoliciesCache.Keys)
                {                    
                    _eventPoliciesCache[type].Unload();
                }

                _eventPoliciesCache.Clear();
                _log.Info("Finished unloading policies ...");
            }
            catch (Exception exc)
            {
                _log.Info(exc);
            }
        }

        private void UnloadTimeoutPolicies()
        {
            _timeoutPolicies.Clear();            
        }

        /// <summary>
        /// Removes only the policies of the given type from each event cache. The event keys
        /// themselves stay in the dictionary.
        /// </summary>
        private void UnloadPolicyType(EnumPolicyType type)
        {
            try
            {
                if (_eventPoliciesCache == null)
                {
                    return;
                }

                foreach (EventType eventType in _eventPoliciesCache.Keys)
                {
                    _eventPoliciesCache[eventType].UnloadPoliciesByType(type);
                }

                _log.Info("Finished unloading policies of type {0} ...", type);
            }
            catch (Exception exc)
            {
                _log.Info(exc);
            }
        }

        #region User Profile notifications Administrator ICP updation notifications.     

        private void RegisterForConfigUpdateNotifications()
        {            
            _log.Info("Registered for profile update notification ...");
            // Config-file progress comes from ConfigManager, while user policy updates come
            // through the dispatcher. Both lead to a reload.
            ConfigManager.ConfigManagerInstance.SubcribeClientUpdateProgressEvent(OnClientUpdateEvent);
            MobilityEngineEventDispatcher.RegisterEvent(new UserPolicyUpdateEventDelegate(OnUserPolicyUpdateEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new UserNPPolicyUpdateEventDelegate(OnUserNPPolicyUpdateEvent));
        }

        private void UnRegisterConfigUpdateNotifications()
        {
            ConfigManager configManager = ConfigManager.ConfigManagerInstance;
            // The config manager is checked for null here before unsubscribing, since this runs
            // during Stop.
            if (configManager != null)
            {                
                _log.Info("Un-registered for profile update notification ...");
                configManager.UnSubcribeClientUpdateProgressEvent(OnClientUpdateEvent);
            }

            MobilityEngineEventDispatcher.UnregisterEvent(new UserPolicyUpdateEventDelegate(OnUserPolicyUpdateEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new UserNPPolicyUpdateEventDelegate(OnUserNPPolicyUpdateEvent));
        }

        /// <summary>
        /// A full reload runs with _isInitialized false, so SN scan policies are skipped meanwhile.
        /// Afterward, in-session and post-connect cost-control checks restart for every tracked
        /// connection. For example, two connected networks give four StartPolicyExecution calls.
        /// </summary>
        private void OnUserPolicyUpdateEvent(UserPolicyUpdateEvent evt)
        {
            _log.Info("User policy configuration updated. Updating connection policy configuration ...");
            _isInitialized = false;
            this.ReloadPolicies();

            _log.Info("User policy Configuration updated.");
            _isInitialized = true;

            if (_connectedNetworks.Count > 0)
            {
                foreach (var ccp in _connectedNetworks)
                {
                    StartPolicyExecution(ccp.CurrentNetwork, ccp.CurrentAdapter, EventType.InSession);
                    StartPolicyExecution(ccp.CurrentNetwork, ccp.CurrentAdapter, EventType.PostConnect);
                }
            }
        }

        private void OnClientUpdateEvent(ClientUpdateEventArg updateEventArg)
        {
            // Only a completed, informational notice whose message matches this exact text causes
            // a reload. Any other wording, state or code is ignored.
            if (updateEventArg != null &&
                updateEventArg.UpdateNotificationCode == EnumUpdateNotificationCode.Info &&
                updateEventArg.NotificationMessage == "Configuration file was successfully updated." &&
                updateEventArg.UpdateProgressState == EnumUpdateProgressState.Done)
            {
                // Partial configuration updates never reload policies.
                if (updateEventArg.PartialUpdate)
                {
                    return;
                }
                _log.Info("Profile updated. Updating connection policy configuration ...");
                _isInitialized = false;
                this.ReloadPolicies();

                _log.Info("Configuration updated.");                
                _isInitialized = true;

                if (_connectedNetworks.Count > 0)
                {
                    foreach (var ccp in _connectedNetworks)
                    {
                        StartPolicyExecution(ccp.CurrentNetwork, ccp.CurrentAdapter, EventType.InSession);
                        StartPolicyExecution(ccp.CurrentNetwork, ccp.CurrentAdapter, EventType.PostConnect);
                    }
                }
            }
        }

        /// <summary>
        /// Cost-control policies are stopped with reason Reload first. Event and timeout policies
        /// are then unloaded and loaded again, and bus plugins are notified only after the new
        /// policies are in place.
        /// </summary>
        private void ReloadPolicies()
        {
            _log.Info("Stopping execution of all policies.");
            // Policies are stopped before they are unloaded so running cost-control checks end
            // with the Reload reason rather than being dropped mid-execution.
            StopPolicyExecution(EnumMediaType.Undefined, EnumPolicyStopReason.Reload);
            _log.Info("Unloading all policies");
            UnloadPolicies();
            UnloadTimeoutPolicies();
            _log.Info("Reloading updated policies.");
            LoadPolicies();
            LoadTimeoutPolicies();

            ConfigManager.ConfigManagerInstance.NotifyBusPlugins();
        }
                
        /// <summary>
        /// Unlike a full reload, this leaves _isInitialized and running cost-control policies
        /// untouched and restarts nothing for tracked connections.
        /// </summary>
        private void OnUserNPPolicyUpdateEvent(UserNPPolicyUpdateEvent evt)
        {
            _log.Info("NtwkProf: User network profiles updated. Updating connection policy configuration ...");                        
            this.ReloadNPPolicies();

            _log.Info("User network profiles policy updated.");
        }        

        private void ReloadNPPolicies()
        {
            _log.Info("Unloading network profile policies");
            UnloadPolicyType(EnumPolicyType.NP);
            _log.Info("Reloading updated network profile policies.");

            List<Policy> newNetworkProfileList = new List<Policy>();
            Collection<Policy> unused = null;
            // The first argument is passed as null by ref. Only the out list is read, and each of
            // its policies is cached as for a full load.
            bool bReturn = ConfigManager.ConfigManagerInstance.GetAllNPPolicies(ref unused, out newNetworkProfileList);
            if (bReturn)
            {
                foreach (Policy npPolicy in newNetworkProfileList)
                {
                    AddToPolicyCache(npPolicy);
                }
            }
            else
            {
                // The NP policies were already unloaded above, so after this failure no NP policy
                // is cached until the next reload.
                _log.Info("Could not retrieve admin network profile policies...");
            }
        }
        #endregion

        #region Policy Execution
        /// <summary>
        /// Returns true only when the object is initialized, params are non-null and SN policies
        /// exist for the current event. The direct cast throws for an entry that is not an
        /// ISNPolicy; the catch then logs it and the remaining policies are skipped.
        /// </summary>
        private bool ExecuteSNPolicies(ref CCParams networkParams)
        {
            try
            {
                if (_isInitialized)
                {
                    if (networkParams == null)
                        return false;

                    EventType currentEvent = networkParams.CurrentEvent;                    
                    List<ICMPolicyImpl> policies = this.GetPolicies(currentEvent, EnumPolicyType.SN);                    

                    if (policies == null)
                        return false;

                    foreach (ICMPolicyImpl policyBase in policies)
                    {
                        ISNPolicy policy = (ISNPolicy)(policyBase);
                        if (policy != null)
                        {
                            policy.Execute(ref networkParams);
                        }
                    }

                    return true;
                }
            }
            catch (Exception exc)
            {
                _log.Info(exc);
            }

            return false;
        }

        /// <summary>
        /// Every PreConnect cost-control policy appends to one shared alert list, and exactly one
        /// event is dispatched per call. The first alert with EnforceDisconnection wins outright.
        /// Otherwise the first Popup alert, or else the first alert of any kind, decides the event.
        /// No policies or no alerts means ProceedToConnectEvent.
        /// </summary>
        private void ExecutePreconnectPolicies(PreConnectEvent evt)
        {
            List<ICMPolicyImpl> policies = this.GetPolicies(EventType.PreConnect, EnumPolicyType.CostControl);


            ConnectionPolicyEvent eventToDispatch = null;
            
            if (policies != null)
            {
                CCParams ccp = new CCParams();
                ccp.CurrentNetwork = evt.OpenMobileNetwork;
                ccp.CurrentEvent = EventType.PreConnect;

                ccp.CurrentAdapter = evt.CurrentAdapter;
                List<UserAlerts> alerts = new List<UserAlerts>();
                foreach (ICMPolicyImpl policyBase in policies)
                {
                    ICostControlPolicy policy = (ICostControlPolicy)(policyBase);
                    policy.Execute(ccp, ref alerts);
                }

                if ((alerts != null) && (alerts.Count > 0))
                {
                    UserAlerts uAlert = null;
                    foreach (UserAlerts alert in alerts)
                    {
                        if (alert.EnforceDisconnection)
                        {
                            eventToDispatch = new PolicyEnforcedConnectionNotAllowed(evt.OpenMobileNetwork, alert.AlertMessage);
                            MobilityEngineEventDispatcher.DispatchEvent(eventToDispatch);
                            return;
                        }
                    }

                    // For example, alerts [Log "a", Popup "b"] give a UserConsentRequiredEvent
                    // carrying "b". Alerts [Log "a", Popup "b"] where "a" also has
                    // EnforceDisconnection give PolicyEnforcedConnectionNotAllowed with "a".
                    foreach (UserAlerts alert in alerts)
                    {
                        if (alert.AlertType == MethodType.Popup)
                        {
                            uAlert = alert;
                            break;
                        }
                    }

                    // The list is known to be non-empty here, so alerts[0] exists. For example,
                    // [Log "a", other "c"] picks "a" and yields AlertToUserEvent.
                    if(uAlert == null) // picking first
                    {
                        uAlert = alerts[0];
                    }

                    // An alert that is neither Popup nor Log lets the connection proceed.
                    if (uAlert.AlertType == MethodType.Popup)
                    {
                        eventToDispatch = new UserConsentRequiredEvent(evt.OpenMobileNetwork, evt.AuthMethod, uAlert.AlertMessage);
                    }
                    else if (uAlert.AlertType == MethodType.Log)
                    {
                        eventToDispatch = new AlertToUserEvent(evt.OpenMobileNetwork, uAlert.AlertMessage);
                    }
                    else
                    {
                        eventToDispatch = new ProceedToConnectEvent(evt.OpenMobileNetwork, evt.AuthMethod);
                    }
                }
                else
                {
                    eventToDispatch = new ProceedToConnectEvent(evt.OpenMobileNetwork, evt.AuthMethod);
                }
            }
            else
            {
                eventToDispatch = new ProceedToConnectEvent(evt.OpenMobileNetwork, evt.AuthMethod);
            }

            MobilityEngineEventDispatcher.DispatchEvent(eventToDispatch);
        }

        private void ExecuteInSessionPolicies(ConnectedEvent evt)
        {
            StartPolicyExecution(evt.OpenMobileNetwork, evt.ConnectedAdapter, EventType.InSession);
        }


        /// <summary>
        /// Cost-control post-connect checks start first, and the NP post-connect policies run
        /// afterward.
        /// </summary>
        private void ExecutePostConnectPolicies(ConnectedEvent evt)
        {
            StartPolicyExecution(evt.OpenMobileNetwork, evt.ConnectedAdapter, EventType.PostConnect);

            CCParams ccp = new CCParams();
            ccp.CurrentAdapter = null;
            ccp.CurrentNetwork = evt.OpenMobileNetwork;
            // CurrentNetwork is the event's own network object, so this writes VenueId onto the
            // shared network before the NP policies read it.
            ccp.CurrentNetwork.VenueId = evt.VenueId;
            ccp.NetworkList = null;
            ccp.CurrentEvent = EventType.PostConnect;
            ExecuteNPPolicies(ref ccp);        
        }
        

        /// <summary>
        /// The same pattern as StartPolicyExecution, but always for InSession and with no adapter.
        /// </summary>
        private void ExecuteDialInSessionPolicies( DialConnectionEvent evt )
        {
            List<ICMPolicyImpl> policies = this.GetPolicies(EventType.InSession, EnumPolicyType.CostControl);
            if (policies == null)
                return;

            CCParams ccp = new CCParams();
            ccp.CurrentAdapter = null;
            ccp.CurrentNetwork = evt.OpenMobileNetwork;
            ccp.NetworkList = null;
            ccp.CurrentEvent = EventType.InSession;
            List<UserAlerts> alerts = new List<UserAlerts>();            
            foreach (ICMPolicyImpl policyBase in policies)
            {
                ICostControlPolicy policy = (ICostControlPolicy)(policyBase);
                policy.Execute(ccp, ref alerts);
            }
        }

        /// <summary>
        /// Runs every cost-control policy registered for the event type, in cache order, with one
        /// CCParams. Nothing runs when no cache or list exists for that event.
        /// </summary>
        private void StartPolicyExecution(OpenMobileNetwork network, sydeTix.AdapterCommon.GenericAdapter adapter, EventType eventType)
        {
            List<ICMPolicyImpl> policies = this.GetPolicies(eventType, EnumPolicyType.CostControl);
            if (policies == null)
                return;

            CCParams ccp = new CCParams();
            ccp.CurrentAdapter = adapter;
            ccp.CurrentNetwork = network;
            ccp.NetworkList = null;
            ccp.CurrentEvent = eventType;
            List<UserAlerts> alerts = new List<UserAlerts>();
            foreach (ICMPolicyImpl policyBase in policies)
            {
                ICostControlPolicy policy = (ICostControlPolicy)(policyBase);
                policy.Execute(ccp, ref alerts);
            }
        }

        /// <summary>
        /// The result is false on every path. For NetworkScan, each network in turn becomes
        /// CurrentNetwork and gets its own first-applicable pass. PostConnect and PreAmIOn both use
        /// the PostConnect NP policies through ExecuteOnConnect. Any other event does nothing.
        /// </summary>
        private bool ExecuteNPPolicies(ref CCParams networkParams)
        {
            bool bReturn = false;
            if (networkParams == null)
                return bReturn;

            List<ICMPolicyImpl> policies = null;
            switch (networkParams.CurrentEvent)
            {
                case EventType.NetworkScan:                
                    foreach (OpenMobileNetwork network in networkParams.NetworkList)
                    {
                        // The same params object is reused for each network, so after the loop
                        // CurrentNetwork is the last network in the list.
                        networkParams.CurrentNetwork = network;
                        policies = this.GetPolicies(EventType.NetworkScan, EnumPolicyType.NP);

                        ExecuteFirstApplicablePolicy(policies, ref networkParams,
                            (ICMPolicyImpl policy, ref CCParams ccParams) =>
                            {                                
                                INPPolicy scanPolicy = policy as INPPolicy;                                
                                return scanPolicy.ExecuteOnScan(ref ccParams);
                            }
                            );
                    }
                    break;
                case EventType.PostConnect:
                    policies = this.GetPolicies(EventType.PostConnect, EnumPolicyType.NP);

                    ExecuteFirstApplicablePolicy(policies, ref networkParams, 
                        (ICMPolicyImpl policy, ref CCParams ccParams) =>
                        {
                            INPPolicy connectPolicy = policy as INPPolicy;
                            return connectPolicy.ExecuteOnConnect(ref ccParams);
                        }
                    );
                    break;
                case EventType.PreAmIOn:
                    policies = this.GetPolicies(EventType.PostConnect, EnumPolicyType.NP);

                    ExecuteFirstApplicablePolicy(policies, ref networkParams,
                        (ICMPolicyImpl policy, ref CCParams ccParams) =>
                        {
                            INPPolicy connectPolicy = policy as INPPolicy;
                            return connectPolicy.ExecuteOnConnect(ref ccParams);
                        }
                    );
                    break;
                default:
                    break;
            }
            return bReturn;
        }

        /// <summary>
        /// Takes the params by ref so that a policy's changes to CCParams reach the caller. A
        /// lambda cannot use a ref parameter with Func, which is why this delegate type exists.
        /// </summary>
        private delegate bool PolicyExecuterDelegate(ICMPolicyImpl policy, ref CCParams networkParams);

        /// <summary>
        /// Runs policies in list order until one reports that it applied. For example, with [A
        /// returns false, B returns true, C], A and B run and C does not. If none applies, all of
        /// them run.
        /// </summary>
        private void ExecuteFirstApplicablePolicy(List<ICMPolicyImpl> policies, ref CCParams networkParams, PolicyExecuterDelegate executer )
        {
            if (policies == null)
                return;

            foreach (ICMPolicyImpl policy in policies)
            {                
                if (executer(policy, ref networkParams))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Every cached policy of every event type receives the media and reason. Each policy
        /// decides whether the media concerns it. An exception from one Stop is logged and ends the
        /// pass, so later policies are not told.
        /// </summary>
        private void StopPolicyExecution(EnumMediaType media, EnumPolicyStopReason reason)
        {
            try
            {
                if (_eventPoliciesCache != null && _eventPoliciesCache.Count > 0)
                {
                    foreach (EventType eventType in _eventPoliciesCache.Keys)
                    {
                        List<ICMPolicyImpl> policies = _eventPoliciesCache[eventType].Policies;
                        if (policies != null)
                        {
                            foreach (ICMPolicyImpl policy in policies)
                            {
                                policy.Stop(media, reason);                                
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _log.Info(exc);
            }
        }
       
        private void SetTimeoutPolicies(ref CCParams networkParams)
        {
            if (networkParams == null)
                return;

            // An empty scan list skips all timeout work.
            if (networkParams.NetworkList.Count == 0)
            {
                return;
            }

            // Each configured timeout type with a policy found for it is applied in turn to every
            // network in the list.
            List<TimeoutType> allKeysAvailable = _timeoutPolicies.GetConfiguredTimeoutTypes();
            if (allKeysAvailable == null || allKeysAvailable.Count == 0)
            {
                return;
            }

            Timeout timeoutPolicy = null;
            foreach (TimeoutType timeoutType in allKeysAvailable)
            {
                if (_timeoutPolicies.GetTimeoutPolicyForEvent(timeoutType, out timeoutPolicy))
                {
                    this.ApplyTimeoutPolicy(timeoutPolicy, networkParams);
                }
            }
        }

        /// <summary>
        /// For each network, the default timeout and retry counts are applied first. A matching
        /// network entry then supplies its override with a second UpdateConnectionTimeout call. An
        /// exception stops the rest of this policy but not the other timeout types.
        /// </summary>
        private void ApplyTimeoutPolicy(Timeout timeoutPolicy, CCParams networkParams)
        {
            try
            {
                string timeoutType = TimeoutPolicyCache.Util.GetMappedTimeoutTypeString(timeoutPolicy.Type);

                List<TimeoutNetwork> networkTimeouts = null;
                if(timeoutPolicy.Network != null)
                {
                    // Copies the configured network entries into a List so that Find can be used
                    // below.
                    networkTimeouts = new List<TimeoutNetwork>(timeoutPolicy.Network);
                }

                networkParams.NetworkList.ForEach(
                    omn => {
                        int[] retry = TimeoutPolicyCache.Util.GetRetryAttempts(timeoutPolicy.RetryAttempts);

                        // update default timeout settings
                        omn.UpdateConnectionTimeout(timeoutType, timeoutPolicy.DefaultTimeout, retry);
                        
                        // update network specific timeout settings
                        if(networkTimeouts != null)
                        {
                            // string.Compare with two arguments is culture-sensitive and
                            // case-sensitive, so an SSID that differs only in letter case gets no
                            // override.
                            TimeoutNetwork network = networkTimeouts.Find(o => { return string.Compare(omn.NetworkName, o.SSID) == 0; });                       
                            if (network != null)
                            {
                                int[] networkRetry = TimeoutPolicyCache.Util.GetRetryAttempts(network.RetryAttempts);
                                omn.UpdateConnectionTimeout(timeoutType, network.OverrideTimeout , networkRetry);
                            }                       
                        }
                    }
                );            
            }
            catch(Exception exc)
            {
                _log.Error("exception while applying timeout policies");
                _log.Error(exc);
            }
        }
        #endregion      

        /// <summary>
        /// Returns null when no cache exists for the event. Otherwise it returns whatever the
        /// PolicyCache indexer yields for the type, which callers also check for null.
        /// </summary>
        private List<ICMPolicyImpl> GetPolicies(EventType eventType, EnumPolicyType type)
        {
            List<ICMPolicyImpl> policies = null;
            if (_eventPoliciesCache != null && _eventPoliciesCache.ContainsKey(eventType))
            {                
                policies = _eventPoliciesCache[eventType][type];
            }

            return policies;
        }        
    }
}
