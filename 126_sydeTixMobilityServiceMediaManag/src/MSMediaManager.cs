/*
 * Creates, starts, stops and disposes one network media handler per media type (mobile data,
 * Wi-Fi, Ethernet, DSL), each on its own thread, and holds them in a shared handler collection
 * that also answers the adapter queries. Initialize registers dispatcher, configuration-update,
 * link and session listeners. After that, configuration updates, logon, logoff, directory imports
 * and account updates drive later handler starts, teardowns and Wi-Fi data refreshes. Teardown
 * resets one manual reset event per media type before its worker thread starts and then blocks on
 * it; the worker sets it in a finally block. A set of linked adapter IDs, fed by link events and
 * device removals, becomes one any-linked flag on the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.galroLor;
using sydeTix.BasicStructs;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.GenericMediaHandler;
using sydeTix.WiFiMediaHandler;
using sydeTix.EthernetMediaHandler;
using sydeTix.MBMediaHandler;
using sydeTix.DSLMediaHandler;
using sydeTix.EngineDefinitions;
using sydeTix.ConfigMgr;
using sydeTix.Aca.Events;
using sydeTix.SENSWrapper;
using sydeTix.ServiceStatusReporter;

namespace sydeTix.MobilityServiceMediaManager
{
    /// <summary>
    /// Reached through GetInstance; the constructor is private, so instances come only from the
    /// static field or from whatever SetMockedInstance installs.
    /// </summary>
    public class MSMediaManager : IMSMediaManager
    {
        /// <summary>
        /// Built eagerly when the class is first used, so the constructor's directory and account
        /// subscriptions exist before Initialize is ever called.
        /// </summary>
        private static IMSMediaManager _instance = new MSMediaManager();

        // Use this manual reset event to guard against unitialization complete in separate thread
        private ManualResetEvent _MBMediaHandlerUnInitCompleted = new ManualResetEvent(false);
        /// <summary>
        /// Each event is reset by _unintialize or ResetEventForAllMedia before a teardown thread
        /// starts for that media. It is set by the worker's finally block or by UpdateEvent(true,
        /// ...).
        /// </summary>
        private ManualResetEvent _WiFiMediaHandlerUnInitCompleted = new ManualResetEvent(false);
        private ManualResetEvent _EnetMediaHandlerUnInitCompleted = new ManualResetEvent(false);
        private ManualResetEvent _DSLMediaHandlerUnInitCompleted = new ManualResetEvent(false);

        /// <summary>
        /// ParameterizedThreadStart passes a single object, so the media type and the stop flag
        /// travel to the worker thread together in one instance.
        /// </summary>
        private class UnInitializeInfo {
         
            /// <summary>
            /// Passed on to the handler's UnInitialize. It is false for logon-driven teardown, true
            /// for teardown after a profile update, and the caller's value on UnInitialize.
            /// </summary>
            public bool isStoppingService;
            public EnumMediaType mediaType;
        }

        /// <summary>
        /// Typed wrappers handed to MobilityEngineEventDispatcher.RegisterEvent and
        /// UnregisterEvent; each wraps one handler method taking the matching event type.
        /// </summary>
        private delegate void GenericMediaHandlerEventDelegate(MediaHandlerEvent evt);
        private delegate void _MediaMgrLocalEventDelegate(_AbstractMediaManagerEvent evt);
        private delegate void NetworkDirectoryDelegate(NetworkDirectoryEvent evt);
        private delegate void AccountUpdateDelegate(AccountsUpdateEvent evt);
        private delegate void LinkEventDelegate(AbstractLinkEvent evt);

        /// <summary>
        /// Multicast delegate built from every RegisterLinkchangeNotification caller. It is
        /// attached to a handler only after that handler starts, and detached in
        /// ShutdownMediaHandler, so handlers created later still reach the current subscribers.
        /// </summary>
        private AdapterCommon.LinkChangeNotificationDelegate _linkChangeEvent = null;
        private readonly IAppLog _log = new AppLog("MSMediaMgr: ", true);

        /// <summary>
        /// Keyed by media type. It is read and changed by the init and teardown worker threads and
        /// by the public query methods; only _initialize, _unintialize and
        /// UnintializeOnProfileUpdate take lock(this).
        /// </summary>
        private readonly MediaHandlerCollection _mediaHandlers = new MediaHandlerCollection();

        /// <summary>
        /// IDs of adapters whose latest link event was not a disconnect. Its count alone feeds
        /// AnyAdapterLinked. It is cleared on uninitialize, and a device-removed event drops the
        /// device's GUID.
        /// </summary>
        private readonly HashSet<AdapterId> _linkAdapters = new HashSet<AdapterId>();

        /// <summary>
        /// These two subscriptions are made once per instance and are not touched by Initialize or
        /// UnInitialize, so directory and account events keep arriving between those calls.
        /// </summary>
        private MSMediaManager()
        {
            MobilityEngineEventDispatcher.RegisterEvent(
                new NetworkDirectoryDelegate(OnNetworkDirectoryEvent));
            MobilityEngineEventDispatcher.RegisterEvent(
                new AccountUpdateDelegate(OnAccountsUpdatedEvent));            
        }

        /// <summary>
        /// Undoes the two constructor subscriptions by unregistering delegates that wrap the same
        /// instance methods.
        /// </summary>
        ~MSMediaManager()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(
                new NetworkDirectoryDelegate(OnNetworkDirectoryEvent));

            MobilityEngineEventDispatcher.UnregisterEvent(
                new AccountUpdateDelegate(OnAccountsUpdatedEvent));
        }

        /// <summary>
        /// Returns _initialize's result: false if any registration or startup step threw, true
        /// otherwise, even while handlers are still starting on their own threads.
        /// </summary>
        public bool Initialize()
        {
            _log.Info("Initializing MobilityServiceMediaManager");
            return _initialize();
        }

        /// <summary>
        /// Returns only after every handler in the collection at call time has finished teardown,
        /// because _unintialize waits on each handler's completion event.
        /// </summary>
        public void UnInitialize(bool isStoppingService)
        {
            _log.Info("Uninitializing MobilityServiceMediaManager StoppingService = {0}",
                        isStoppingService);
            _unintialize(isStoppingService);
        }

        /// <summary>
        /// Exceptions are logged and swallowed and the result is always true. Handler startup then
        /// continues on background threads, so the return value says nothing about whether the
        /// handlers came up.
        /// </summary>
        private bool InitializeOnProfileUpdate()
        {
            try
            {
                AsyncInitializeMediaHandlers();
            }
            catch(Exception ex)
            {                
                _log.Info(ex);
            }

            return true;
        }

        /// <summary>
        /// Runs at logon. It compares the handlers already in the collection with the media the
        /// user may now use and tears down the extra ones, each on its own thread; it starts no
        /// handler for a newly allowed media. Example: handlers for WiFi and Ethernet with allowed
        /// list [WiFi] give one teardown thread, for Ethernet.
        /// </summary>
        private void ReinitializeMediaHandlers()
        {
            List<EnumMediaType> medias = GetMediaTypesToBeInitialized();
            
            if (medias != null)
            {                
                List<EnumMediaType> initializedMedias = _mediaHandlers.Keys;
                
                foreach(EnumMediaType medType in initializedMedias)
                {
                    if(!medias.Contains(medType))
                    {
                        _log.Info("Media {0} is disabled for this user, the handler will be uninitialized",medType);
                        string threadName = String.Format("{0} HandlerUnInit", medType);
                        // No completion event is reset or waited on here, so OnLogOnActions
                        // continues while these threads are still running.
                        Thread handlerUnInitThread = ManagedThread.CreateThread(threadName,
                                new ParameterizedThreadStart(AsyncUninitializeMediaHandler));

                        UnInitializeInfo unInitInfo = new UnInitializeInfo();
                        // The service keeps running at logon, so the handler is told this is not a
                        // service stop.
                        unInitInfo.isStoppingService = false;
                        unInitInfo.mediaType = medType;

                        handlerUnInitThread.Start(unInitInfo);
                    }
                    else
                    {
                        _log.Info("Media {0} is enabled for this user, the handler will remain active", medType);
                    }

                }
            }
            else
            {
                _log.Info("No media is enabled.");
            }
        }

        /// <summary>
        /// Starts one background init thread per media returned by GetMediaTypesToBeInitialized:
        /// supported media minus user-disabled media when a user is logged in. A null list starts
        /// nothing.
        /// </summary>
        private void AsyncInitializeMediaHandlers()
        {
            List<EnumMediaType> medias = GetMediaTypesToBeInitialized();
            
            if (medias != null)
            {
                foreach (EnumMediaType medType in medias)
                {
                    AsyncInitializeMediaHandler(medType);
                }
            }
            else
            {
                _log.Info("No media is enabled.");
            }
        }

        /// <summary>
        /// Background threads do not keep the process alive. InitializeMediaHandlerProc exits early
        /// for a media whose handler is already Initializing or Initialized, so a repeat call for
        /// an active media only logs.
        /// </summary>
        private void AsyncInitializeMediaHandler(EnumMediaType mediaType)
        {
            string threadName = String.Format("{0}Handler Init", mediaType);
            Thread handlerInitThread = ManagedThread.CreateThread(threadName,
                                    new ParameterizedThreadStart(InitializeMediaHandlerProc));
            handlerInitThread.IsBackground = true;
            handlerInitThread.Start(mediaType);
        }

        /// <summary>
        /// Enumerates a clone because each worker removes its entry from _mediaHandlers while this
        /// loop may still be running. Callers that wait for completion must reset the matching
        /// events before calling; _unintialize does so first.
        /// </summary>
        private void AsyncUninitializeMediaHandlers(bool isStoppingService)
        {
            try
            {
                MediaHandlerCollection tempHandlerCollection = _mediaHandlers.Clone();
                foreach (EnumMediaType medType in tempHandlerCollection.Keys)
                {
                    string threadName = String.Format("{0} HandlerUnInit", medType);
                    Thread handlerUnInitThread = ManagedThread.CreateThread(threadName,
                            new ParameterizedThreadStart(AsyncUninitializeMediaHandler));

                    UnInitializeInfo unInitInfo = new UnInitializeInfo();
                    unInitInfo.isStoppingService = isStoppingService;
                    unInitInfo.mediaType = medType;

                    handlerUnInitThread.Start(unInitInfo);
                }
            }
            catch(Exception e)
            {
                _log.Error("Exception uninitializing media handlers");
                _log.Error(e);
            }
        }

        /// <summary>
        /// Worker thread. It shuts the handler down (detaching the link delegate and calling
        /// Shutdown), then uninitializes it (UnInitialize, remove from the collection, Dispose).
        /// The finally block signals the media's event so the waiter wakes even if teardown threw.
        /// </summary>
        private void AsyncUninitializeMediaHandler(Object objUnInitInfo)
        {
            UnInitializeInfo unInitInfo = null;

            try
            {
                unInitInfo = (UnInitializeInfo)objUnInitInfo;

                bool isStoppingService = unInitInfo.isStoppingService;
                _log.Info("Before uninitializing Media handler for <{0}> on separate thread", unInitInfo.mediaType);

                ShutdownMediaHandler(unInitInfo.mediaType);
                UnInitializeMediaHandler(unInitInfo.mediaType, isStoppingService);

                _log.Info("After uninitializing Media handler for <{0}> on separate thread", unInitInfo.mediaType);
            }
            catch(Exception e)
            {
                _log.Error("Exception uninitializing media handlers");
                _log.Error(e);
            }
            finally
            {
                // Media types other than these four signal no event.
                if (unInitInfo.mediaType == EnumMediaType.DSL)
                {
                    _DSLMediaHandlerUnInitCompleted.Set();
                }
                    
                else if (unInitInfo.mediaType == EnumMediaType.Ethernet)
                {
                    _EnetMediaHandlerUnInitCompleted.Set();
                }
                else if (unInitInfo.mediaType == EnumMediaType.MobileData)
                {
                    _MBMediaHandlerUnInitCompleted.Set();
                }
                else if (unInitInfo.mediaType == EnumMediaType.WiFi)
                {
                    _WiFiMediaHandlerUnInitCompleted.Set();
                }
            }
        }

        /// <summary>
        /// Thread proc that brings one handler up. It checks state, reloads MobileData
        /// configuration, creates the handler through the factory, calls Initialize, adds it, calls
        /// StartUp, and fully uninitializes it if startup fails. On success it attaches the current
        /// link delegate and pushes the current any-linked flag, so a handler created after link
        /// events still sees the link state.
        /// </summary>
        private void InitializeMediaHandlerProc(Object mediaType)
        {
            EnumMediaType medType = (EnumMediaType)mediaType;

            // The state comes from the collection. Only Initializing or Initialized stops a new
            // handler from being created; any other state lets creation proceed.
            EnumMediaHandlerState mediaHandlerState = _mediaHandlers.GetMediaHandlerState(medType);
            if (EnumMediaHandlerState.Initializing == mediaHandlerState ||
                EnumMediaHandlerState.Initialized == mediaHandlerState)
            {
                _log.Error("Media handler for <{0}> current state {1}", mediaType, mediaHandlerState);
                return;
            }

            // The reload happens before the factory call, so the new MobileData handler is built
            // after the configuration has been refreshed.
            if(medType == EnumMediaType.MobileData)
            {
                //reload MBConfigManager here, as it will load data from NetDir
                ConfigManager.ConfigManagerInstance.ReloadMBConfigurations(false);        
            }

            bool initializeSuccess = false;

            MediaHandlerFactory mediaHandlerFactory = new MediaHandlerFactory();
            // When the factory returns null, nothing is stored and only the failure log at the end
            // of the method runs.
            IAbstractMediaHandler mediaHandler = mediaHandlerFactory.CreateMediaHandler(medType);
            if (mediaHandler != null)
            {
                DateTime initStart = DateTime.UtcNow;
                // On false the handler is never added to the collection, so the lookups below and
                // later queries do not see it.
                initializeSuccess = mediaHandler.Initialize();
                if (initializeSuccess)
                {
                    try
                    {
                        // An Add failure is logged and ignored. StartupMediaHandler below looks
                        // the handler up by media type, so it acts on whatever entry the
                        // collection holds for that key.
                        _mediaHandlers.Add(medType, mediaHandler);
                    }
                    catch (Exception ex)
                    {
                        _log.Info(ex);
                    }

                    // StartupMediaHandler returns false when no handler is stored or StartUp
                    // fails. UnInitializeMediaHandler then removes and disposes the entry.
                    if (!StartupMediaHandler(medType))
                    {
                        UnInitializeMediaHandler(medType, false);
                        initializeSuccess = false;
                    }
                    else
                    {
                        // Attached only after a successful start; ShutdownMediaHandler later
                        // detaches the value _linkChangeEvent holds at that time.
                        mediaHandler.RegisterLinkchangeNotification(_linkChangeEvent);
                    }

                    // Runs after every successful Initialize, including when startup failed and
                    // the entry was removed; UpdateHandlerLinkStatus then finds no handler and
                    // does nothing.
                    UpdateHandlerLinkStatus(medType, AnyAdapterLinked());
                }
                else
                {
                    mediaHandler = null;
                }

                // Measured from just before Initialize, so the logged time also covers startup,
                // the link registration and the link-flag update.
                TimeSpan initTime = DateTime.UtcNow - initStart;
                double totalSeconds = initTime.TotalSeconds;
                _log.Info("Total initialization time for {0}MediaHandler {1}s",
                    medType,
                    totalSeconds);
                return;
            }

            _log.Error("Failed to intialize Media handler for media type <{0}>", mediaType);
        }

        /// <summary>
        /// Does nothing unless the collection reports the handler initialized. The entry is removed
        /// before Dispose, so lookups stop finding it before it is disposed.
        /// </summary>
        private void UnInitializeMediaHandler(EnumMediaType mediaType, bool isStoppingService)
        {
            if (!_mediaHandlers.IsMediaHandlerInitialized(mediaType))
            {
                _log.Error("Will not unintialize since Media handler for <{0}> is not initialized", mediaType);
                return;
            }
            

            IAbstractMediaHandler mediaHandler = _mediaHandlers.GetMediaHandler(mediaType);
            if (mediaHandler != null)
            {
                mediaHandler.UnInitialize(isStoppingService);
                _mediaHandlers.Remove(mediaType );
                mediaHandler.Dispose();
                mediaHandler = null;
            }
            else
                _log.Error("Failed to intialize Media handler for media type <{0}>", mediaType);
        }

        /// <summary>
        /// Returns false without calling StartUp when no handler is stored for the media type.
        /// </summary>
        private bool StartupMediaHandler(EnumMediaType mediaType)
        {
            bool startupSuccess = false;
            IAbstractMediaHandler mediaHandler = _mediaHandlers.GetMediaHandler(mediaType);
            if (mediaHandler != null)
            {
                startupSuccess = mediaHandler.StartUp();
            }
            else
                _log.Error("Failed to startup Media handler for media type <{0}>", mediaType);

            return startupSuccess;
        }

        /// <summary>
        /// Must run before UnInitializeMediaHandler. It detaches the link delegate attached after
        /// startup, then calls the handler's Shutdown.
        /// </summary>
        private void ShutdownMediaHandler(EnumMediaType mediaType)
        {
            if (!_mediaHandlers.IsMediaHandlerInitialized(mediaType))
            {
                _log.Info("Cannot shutdown as Media handler for <{0}> is not initialized", mediaType);
                return;
            }

            IAbstractMediaHandler mediaHandler = _mediaHandlers.GetMediaHandler(mediaType);
            if (mediaHandler != null)
            {
                mediaHandler.UnRegisterLinkChangeNotification(_linkChangeEvent);
                mediaHandler.Shutdown();
            }
            else
                _log.Error("Failed to shutdown Media handler for media type <{0}>", mediaType);
        }


        /// <summary>
        /// Logon path. Handlers the user may no longer use are torn down on threads that are not
        /// awaited, and then each handler still in the collection gets its post-logon update.
        /// </summary>
        private void OnLogOnActions()
        {
            _log.Info("Calling ReinitializeMediaHandlers()");
            ReinitializeMediaHandlers();
            DoPostLogonUpdate();

        }

        /// <summary>
        /// Logoff path. It starts a handler for every supported media, ignoring user preferences.
        /// Media already Initializing or Initialized are skipped by the state check, so this brings
        /// back handlers that the logon path removed.
        /// </summary>
        private void OnLogOffActions()
        {
            HashSet<EnumMediaType> medias = GetSupportedMedia();
            if (medias != null)
            {
                _log.Info("Updating media handlers for all supported media types");
                foreach (EnumMediaType medType in medias)
                {
                    AsyncInitializeMediaHandler(medType);
                }
            }
            else
            {
                _log.Info("No media is enabled.");
            }
        }
        /// <summary>
        /// Order: load the discard list, subscribe to handler events and configuration updates,
        /// start the handler threads, then subscribe to link and session events. An exception stops
        /// the later steps and returns false, and registrations already made stay in place.
        /// lock(this) serializes this with both teardown methods.
        /// </summary>
        private bool _initialize()
        {
            lock (this)
            {
                _log.Info("Initializing...");

                try
                {
                    DBCCDiscardList.GetInstance.Initialize();
                    RegisterMediaHandlerNotifications();
                    RegisterClientUpdates();
                    AsyncInitializeMediaHandlers();
                    // Register for link/connection status
                    RegisterLinkConnectionEvents();
                    RegisterSENSEvents();
                    
                    return true;
                }
                catch(Exception e)
                {
                    _log.Error("Error while initializing...");
                    _log.Error(e);
                }

                return false;
            }
        }

        /// <summary>
        /// Unsubscribes link events and clears the link set first, then saves the discard list and
        /// tears down each present handler. It waits in the order WiFi, Ethernet, DSL, MobileData,
        /// then clears the collection and drops the remaining subscriptions.
        /// </summary>
        private void _unintialize(bool isStoppingService)
        {
            lock (this)
            {
                _log.Info("Uninitializing start...");

                UnRegisterLinkConnectionEvents();
                _linkAdapters.Clear();

                DBCCDiscardList.GetInstance.Save();

                // Set the event for other media handler to wait for handler uninitialization complete for this media
                bool mbHandler = false;
                // The reset must come before the worker threads start; an event left set from an
                // earlier round would otherwise let WaitOne return before this round's teardown
                // finished.
                if (_mediaHandlers.ContainsKey(EnumMediaType.MobileData))
                {
                    mbHandler = true;
                    _MBMediaHandlerUnInitCompleted.Reset();
                }

                bool wifiHandler = false;
                if (_mediaHandlers.ContainsKey(EnumMediaType.WiFi))
                {
                    wifiHandler = true;
                    _WiFiMediaHandlerUnInitCompleted.Reset();
                }

                bool enetHandler = false;
                if (_mediaHandlers.ContainsKey(EnumMediaType.Ethernet))
                {
                    enetHandler = true;
                    _EnetMediaHandlerUnInitCompleted.Reset();
                }

                bool dslHandler = false;
                if (_mediaHandlers.ContainsKey(EnumMediaType.DSL))
                {
                    dslHandler = true;
                    _DSLMediaHandlerUnInitCompleted.Reset();
                }

                // Returns as soon as the threads are started; the waits below provide the
                // blocking.
                AsyncUninitializeMediaHandlers(isStoppingService);

                // The workers run concurrently, so waiting on them in sequence costs about as long
                // as the slowest teardown, not the sum of all of them.
                bool wifiWaitSuccess = false;
                if (wifiHandler)
                {
                    // Wait for uninitialization complete in a separate thread
                    wifiWaitSuccess = _WiFiMediaHandlerUnInitCompleted.WaitOne();
                    if (wifiWaitSuccess)
                        _log.Verbose("UnInit WiFiMediaHandler: Event set, Uninitialize wait is successful.");
                    else
                        _log.Info("UnInit WiFiMediaHandler: Uninitialize timed out. Proceeding further.");
                }

                if (enetHandler)
                {
                    // Wait for uninitialization complete in a separate thread
                    if (_EnetMediaHandlerUnInitCompleted.WaitOne())
                        _log.Verbose("UnInit EnetMediaHandler: Event set, Uninitialize wait is successful.");
                    else
                        _log.Info("UnInit EnetMediaHandler: Uninitialize timed out. Proceeding further.");
                }

                if (dslHandler)
                {
                    // Wait for uninitialization complete in a separate thread
                    if (_DSLMediaHandlerUnInitCompleted.WaitOne())
                        _log.Verbose("UnInit DSLMediaHandler: Event set, Uninitialize wait is successful.");
                    else
                        _log.Info("UnInit DSLMediaHandler: Uninitialize timed out. Proceeding further.");
                }
                
                if (mbHandler )
                {
                    // Wait for uninitialization complete in a separate thread
                    if (_MBMediaHandlerUnInitCompleted.WaitOne())
                        _log.Verbose("UnInit MBMediaHandler: Event set, Uninitialize wait is successful.");
                    else
                        _log.Info("UnInit MBMediaHandler: Uninitialize timed out. Proceeding further.");
                }

                // Clearing here drops any entry a worker left behind, for example when its
                // teardown threw before removal.
                _mediaHandlers.Clear();
                UnregisterClientUpdates();
                UnRegisterMediaHandlerNotifications();
                UnRegisterSENSEvents();
                _log.Info("Uninitialization complete...");
            }
        }

        /// <summary>
        /// Teardown variant used after a configuration update. Each worker decides for itself
        /// whether its media is still supported, and this method waits for all of them under
        /// lock(this) before returning. Exceptions are logged and teardown is still reported
        /// complete.
        /// </summary>
        private void UnintializeOnProfileUpdate(bool isStoppingService)
        {
            lock (this)
            {
                _log.Info("Uninitializing start on profile update...");
                
                try
                {
                    MediaHandlerCollection tempHandlerCollection = _mediaHandlers.Clone();
                    // Resetting before the threads start ensures that each later wait really waits
                    // for this round's worker.
                    ResetEventForAllMedia(tempHandlerCollection); 
                    foreach (EnumMediaType medType in tempHandlerCollection.Keys)
                    {
                        string threadName = String.Format("{0} HandlerUnInit", medType);
                        Thread handlerUnInitThread = ManagedThread.CreateThread(threadName,
                                new ParameterizedThreadStart(AsyncUninitializeMediaHandlerOnProfileUpdate));

                        UnInitializeInfo unInitInfo = new UnInitializeInfo();
                        unInitInfo.isStoppingService = isStoppingService;
                        unInitInfo.mediaType = medType;

                        handlerUnInitThread.Start(unInitInfo);
                    }


                    WaitEventForAllMedia(tempHandlerCollection);
                }
                catch (Exception e)
                {
                    _log.Error("MSMediaManager: Exception uninitializing media handlers");
                    _log.Error(e);
                }

                _log.Info("Uninitialization complete on profile update...");
            }
        }

        /// <summary>
        /// Tears down only media missing from the currently supported set; user-disabled
        /// preferences are not consulted here, unlike GetMediaTypesToBeInitialized. Example:
        /// supported now {WiFi, MobileData} with handlers WiFi and Ethernet tears down Ethernet and
        /// keeps WiFi.
        /// </summary>
        private void AsyncUninitializeMediaHandlerOnProfileUpdate(Object objUnInitInfo)
        {
            UnInitializeInfo unInitInfo = null;

            try
            {
                unInitInfo = (UnInitializeInfo)objUnInitInfo;

                bool isStoppingService = unInitInfo.isStoppingService;


                // If this set is null, Contains throws; the catch logs it and the finally block
                // still signals the event.
                HashSet<EnumMediaType> medias = GetSupportedMedia();
                //Check should be done for media types in thread itself
                //-as it will work arround for multiple updates
                if (!medias.Contains(unInitInfo.mediaType))
                {
                    _log.Info("Before uninitializing Media handler for <{0}> on separate thread", unInitInfo.mediaType);

                    ShutdownMediaHandler(unInitInfo.mediaType);
                    UnInitializeMediaHandler(unInitInfo.mediaType, isStoppingService);
                    _mediaHandlers.Remove(unInitInfo.mediaType);

                    _log.Info("After uninitializing Media handler for <{0}> on separate thread", unInitInfo.mediaType);
                }
                else
                {
                    _log.Info("Uninitialization of {0} not required", unInitInfo.mediaType);
                }
                
            }
            catch (Exception e)
            {
                _log.Error("Exception uninitializing media handlers");
                _log.Error(e);
            }
            finally
            {
                // Signalled in finally so WaitEventForAllMedia's wait ends even when teardown
                // throws.
                UpdateEvent(true, unInitInfo.mediaType);   
            }
        }

        /// <summary>
        /// Resets the completion event for each of the four media present in the snapshot and does
        /// nothing for null. It is paired with WaitEventForAllMedia over the same snapshot, so
        /// every event reset here is later awaited.
        /// </summary>
        private void ResetEventForAllMedia(MediaHandlerCollection MediaCol)
        {
           if(MediaCol == null)
               return ;
           if (MediaCol.ContainsKey(EnumMediaType.MobileData))
           {
               UpdateEvent(false,EnumMediaType.MobileData );
           }

           if (MediaCol.ContainsKey(EnumMediaType.WiFi))
           {
               UpdateEvent(false, EnumMediaType.WiFi);
           }

           if (MediaCol.ContainsKey(EnumMediaType.Ethernet))
           {
               UpdateEvent(false, EnumMediaType.Ethernet);
           }

           if (MediaCol.ContainsKey(EnumMediaType.DSL))
           {
               UpdateEvent(false,EnumMediaType.DSL);
           }
        }


	/// <summary>
	/// Blocks on the completion events in the order MobileData, WiFi, Ethernet, DSL, each only if
	/// that media is in the snapshot.
	/// </summary>
	private void WaitEventForAllMedia(MediaHandlerCollection MediaCol)
        {
           if(MediaCol == null)
               return ;
           if (MediaCol.ContainsKey(EnumMediaType.MobileData))
           {
               WaitOnEvent(EnumMediaType.MobileData);
           }

           if (MediaCol.ContainsKey(EnumMediaType.WiFi))
           {
               WaitOnEvent(EnumMediaType.WiFi);
           }

           if (MediaCol.ContainsKey(EnumMediaType.Ethernet))
           {
               WaitOnEvent(EnumMediaType.Ethernet);
           }

           if (MediaCol.ContainsKey(EnumMediaType.DSL))
           {
               WaitOnEvent(EnumMediaType.DSL);
           }

        }

        /// <summary>
        /// true signals the media's completion event and false resets it; any other media type is
        /// only logged.
        /// </summary>
        private void UpdateEvent(bool set, EnumMediaType media)
        {
            EnumMediaType medType = media;
            switch (medType)
            {
                case EnumMediaType.DSL:
                    if (set)
                        _DSLMediaHandlerUnInitCompleted.Set();
                    else
                        _DSLMediaHandlerUnInitCompleted.Reset();
                    break;

                case EnumMediaType.Ethernet:
                    if (set)
                        _EnetMediaHandlerUnInitCompleted.Set();
                    else
                        _EnetMediaHandlerUnInitCompleted.Reset();
                    break;
                case EnumMediaType.MobileData:
                    if (set)
                        _MBMediaHandlerUnInitCompleted.Set();
                    else
                        _MBMediaHandlerUnInitCompleted.Reset();
                    break;
                case EnumMediaType.WiFi:
                    if (set)
                        _WiFiMediaHandlerUnInitCompleted.Set();
                    else
                        _WiFiMediaHandlerUnInitCompleted.Reset();
                    break;
                default:
                    _log.Info("Set/Reset event is not valid for media {0}",media);
                    break;

            }
                
        }


        /// <summary>
        /// Blocks on the media's completion event; the result only selects which log message is
        /// written. An unsupported media returns after logging.
        /// </summary>
        private void WaitOnEvent(EnumMediaType media)
        {
            EnumMediaType medType = media;
            bool waitSuccess=false;
            switch (medType)
            {
                case EnumMediaType.DSL:
                    if (_DSLMediaHandlerUnInitCompleted.WaitOne())
                        waitSuccess = true;
                    break;

                case EnumMediaType.Ethernet:
                    if (_EnetMediaHandlerUnInitCompleted.WaitOne())
                        waitSuccess = true;
                    break;
                case EnumMediaType.MobileData:
                    if (_MBMediaHandlerUnInitCompleted.WaitOne())
                        waitSuccess = true;
                    break;
                case EnumMediaType.WiFi:
                    if (_WiFiMediaHandlerUnInitCompleted.WaitOne())
                        waitSuccess = true;
                    break;
                default:
                    _log.Info("Wait on event is not valid for media {0}", media);
                    break;

            }
            if (waitSuccess)
                _log.Verbose("Event set, Uninitialize wait is successful for {0}", media);
            else
                _log.Info(" Uninitialize timed out. Proceeding further for {0}.", media);
        }        

        /// <summary>
        /// Replaces what GetInstance returns, for tests. The instance built at class load keeps its
        /// constructor subscriptions.
        /// </summary>
        public static void SetMockedInstance(IMSMediaManager mockedInstance)
        {
             _instance = mockedInstance;
        }

        public static IMSMediaManager GetInstance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Handler-level events arrive at OnMediaHandlerEvent, which converts them to manager
        /// events and dispatches them again.
        /// </summary>
        private void RegisterMediaHandlerNotifications()
        {
            MobilityEngineEventDispatcher.RegisterEvent(
                new GenericMediaHandlerEventDelegate(OnMediaHandlerEvent));
        }

        private void UnRegisterMediaHandlerNotifications()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(
                new GenericMediaHandlerEventDelegate(OnMediaHandlerEvent));
        }

        private void RegisterForDeviceNotifications()
        {
        }

        private void UnRegisterDeviceNotifications()
        {
        }

        /// <summary>
        /// Stores the subscriber for handlers created later and attaches it to each current
        /// handler. When GetAllMediaHandlers returns null, only the stored delegate changes. An
        /// exception from one handler ends the loop for the handlers after it.
        /// </summary>
        public void RegisterLinkchangeNotification(AdapterCommon.LinkChangeNotificationDelegate linkChangeEvent)
        {
            try
            {
                _linkChangeEvent += linkChangeEvent;
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            List<IAbstractMediaHandler> mediaHandlers = _mediaHandlers.GetAllMediaHandlers();
            if (mediaHandlers == null)
            {
                _log.Error("Failed to get media handlers or no media handler running. RegisterLinkchangeNotification failed");
                return;
            }

            try
            {
                foreach (IAbstractMediaHandler mediaHandler in mediaHandlers)
                {
                    mediaHandler.RegisterLinkchangeNotification(linkChangeEvent);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        /// <summary>
        /// Mirror of RegisterLinkchangeNotification: removes the subscriber from the stored
        /// delegate and from each current handler, with the same null and exception behaviour.
        /// </summary>
        public void UnRegisterLinkChangeNotification(AdapterCommon.LinkChangeNotificationDelegate linkChangeEvent)
        {
            try
            {
                _linkChangeEvent -= linkChangeEvent;
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            List<IAbstractMediaHandler> mediaHandlers = _mediaHandlers.GetAllMediaHandlers();
            if (mediaHandlers == null)
            {
                _log.Error("Failed to get media handlers or no media handler running. UnRegisterLinkChangeNotification failed");
                return;
            }

            try
            {
                foreach (IAbstractMediaHandler mediaHandler in mediaHandlers)
                {
                    mediaHandler.UnRegisterLinkChangeNotification(linkChangeEvent);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

        }

        /// <summary>
        /// Unregistering first keeps a handler that already received _linkChangeEvent after startup
        /// from holding it twice. It does nothing when no subscriber exists or no handler is
        /// stored.
        /// </summary>
        private void RegisterForNotifications(EnumMediaType mediaType)
        {
            IAbstractMediaHandler mediaHandler = _mediaHandlers.GetMediaHandler(mediaType);
            if (mediaHandler == null)
            {
                _log.Error("Unable to register for notification. Failed to get {0}MediaHandler", mediaType);
                return;
            }

            if (_linkChangeEvent != null)
            {
                mediaHandler.UnRegisterLinkChangeNotification(_linkChangeEvent);
                mediaHandler.RegisterLinkchangeNotification(_linkChangeEvent);
            }
        }

        /// <summary>
        /// Subscribes to configuration-update progress; OnClientUpdateEvent keeps only a completed
        /// full update.
        /// </summary>
        private void RegisterClientUpdates()
        {
            ConfigManager.ConfigManagerInstance.SubcribeClientUpdateProgressEvent(
                    OnClientUpdateEvent);
        }

        private void UnregisterClientUpdates()
        {
            ConfigManager.ConfigManagerInstance.UnSubcribeClientUpdateProgressEvent(
                    OnClientUpdateEvent);
        }

        public void SystemInitializationComplete()
        {
        }

        public void RefreshAdapterList()
        {
            _mediaHandlers.RefreshAdapterList();
        }

        /// <summary>
        /// Like the other adapter queries below, this passes through to the collection. An
        /// exception is logged, the out value stays null and the method returns false.
        /// </summary>
        public bool GetAllAdapters(out List<GenericAdapter> msAdapterList)
        {
            msAdapterList = null;

            try
            {
                return _mediaHandlers.GetAllAdapters(out msAdapterList);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        public HashSet<EnumMediaType> GetSupportedMedia()
        {
            return ConfigManager.ConfigManagerInstance.GetSupportedMedia();
        }

        public bool GetAdaptersByMedia(EnumMediaType mediaType, out List<GenericAdapter> msAdapterListByMedia)
        {
            msAdapterListByMedia = null;

            try
            {
                return _mediaHandlers.GetAdaptersByMedia(mediaType, out msAdapterListByMedia);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        public bool GetAdapterByID(AdapterId adapterId, out GenericAdapter msAdapter)
        {
            msAdapter = null;

            try
            {
                return _mediaHandlers.GetAdapterByID(adapterId, out msAdapter);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        public bool GetPreferredAdapters(out List<GenericAdapter> preferredAdapters)
        {
            preferredAdapters = null;

            try
            {
                return _mediaHandlers.GetPreferredAdapters(out preferredAdapters);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        public bool GetPreferredAdapterByMedia(EnumMediaType mediaType, out GenericAdapter msAdapter)
        {
            msAdapter = null;

            try
            {
                return _mediaHandlers.GetPreferredAdapterByMedia(mediaType, out msAdapter);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        public bool SetPreferredAdapterByMedia(EnumMediaType mediaType, AdapterId adapterId)
        {
            try
            {
                return _mediaHandlers.SetPreferredAdapterByMedia(mediaType, adapterId);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        public bool SetNextAdapter(EnumMediaType mediaType)
        {
            try
            {
                return _mediaHandlers.SetNextAdapter(mediaType);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Keeps the preferred adapters that implement IScan. When the preferred lookup succeeds it
        /// returns true, possibly with an empty list; on failure the list is empty (not null) and
        /// the result is false.
        /// </summary>
        public bool GetScannableAdapters(out List<GenericAdapter> scannableAdapters)
        {
            bool ret = false;

            scannableAdapters = new List<GenericAdapter>();
            List<GenericAdapter> preferredAdapters;
            if (GetPreferredAdapters(out preferredAdapters))
            {
                scannableAdapters.AddRange(preferredAdapters.Where(o => o is IScan));
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Returns Failed when no media may be initialized right now or no handler is stored for
        /// the media; otherwise it returns the handler's own state.
        /// </summary>
        public EnumMediaHandlerState GetMediaHandlerState(EnumMediaType media)
        {
            List<EnumMediaType> lstmedia = GetMediaTypesToBeInitialized();
            if (lstmedia == null || lstmedia.Count == 0)
            {
                return EnumMediaHandlerState.Failed;
            }

            IAbstractMediaHandler hndlr = _mediaHandlers.GetMediaHandler(media);
            if (hndlr == null)
            {
                return EnumMediaHandlerState.Failed;
            }

            return hndlr.GetMediaHandlerState();
        }

        /// <summary>
        /// Runs the init procedure on the caller's thread, so it blocks until the handler is
        /// created and started. An already Initializing or Initialized media is skipped.
        /// </summary>
        public void EnableMedia(EnumMediaType media)
        {
            _log.Info("Enabling media type : {0}", media);

            InitializeMediaHandlerProc(media);
            // Registration is repeated here; RegisterForNotifications removes any earlier
            // registration first, so the handler holds the delegate only once.
            RegisterForNotifications(media);

        }

        /// <summary>
        /// Synchronous teardown of one media, applied whether or not the media is still supported.
        /// </summary>
        public void ShutdownMedia(EnumMediaType media)
        {
            _log.Info("Disabling media type : {0}", media);
            ShutdownMediaHandler(media);
            UnInitializeMediaHandler(media, false);
            _mediaHandlers.Remove(media);
        }

        /// <summary>
        /// Collects media the user switched off: preferences whose value prints as "No", whose name
        /// is not empty and parses to one of the four media types. Parsed values outside those four
        /// are ignored. For example, a preference named for WiFi with value "No" adds WiFi.
        /// </summary>
        private List<EnumMediaType> GetUserDisabledMediaTypes()
        {
            List<EnumMediaType> lst = new List<EnumMediaType>();
            List<ClientPreference> lstClientPreference = ConfigManager.ConfigManagerInstance.GetAllWirelessPreferences();
            var q = lstClientPreference.Where(o => o.PreferenceValue.ToString() == "No" && !String.IsNullOrEmpty(o.PreferenceName));
            foreach (var item in q)
            {
                EnumMediaType MediaType;
                
                if (EnumUtil.TryParse(item.PreferenceName, out MediaType))
                {
                    switch (MediaType)
                    {
                        case EnumMediaType.MobileData:
                        case EnumMediaType.WiFi:
                        case EnumMediaType.Ethernet:
                        case EnumMediaType.DSL:
                            {
                                _log.Verbose("Media type {0} is not managed", MediaType);
                                lst.Add(MediaType);
                                break;
                            }
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// True when at least one adapter's latest link event was not a disconnect.
        /// </summary>
        public bool AnyAdapterLinked()
        {
            return _linkAdapters.Count > 0;
        }


        /// <summary>
        /// Example: supported {WiFi, Ethernet, MobileData} with a logged-in user who disabled WiFi
        /// gives [Ethernet, MobileData]; with nobody logged in, all three are returned. An empty or
        /// null result becomes null, which callers log as no media enabled.
        /// </summary>
        public List<EnumMediaType> GetMediaTypesToBeInitialized()
        {
            HashSet<EnumMediaType> lst = GetSupportedMedia();
            if (lst != null && lst.Count > 0 && !string.IsNullOrEmpty(CurrentUserUtils.GetCurrentLoggedInUsername()))
            {
                lst.ExceptWith(GetUserDisabledMediaTypes());
            }

            if (lst != null && lst.Count != 0)
            {
                return lst.ToList<EnumMediaType>();
            }

            return null;
        }


        private EnumServiceStatus GetServiceStatus()
        {
            // Returns UnKnown when no reporter exists or reading its status throws.
            EnumServiceStatus ret = EnumServiceStatus.UnKnown;
            try
            {
                ServiceReporter mservice = ServiceReporter.Instance;
                if (mservice != null)
                {
                    ret = mservice.ServiceStatus;
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            return ret;

        }

        private void RetryAdapterScanThread()
        {
        }

        private void OnDeviceNotification(object sender, DeviceEvent evt)
        {
        }

        /// <summary>
        /// Maps each handler event type to its manager counterpart and dispatches it. An
        /// unrecognized type leaves the result null, and DispatchEvent drops it. A device removal
        /// also drops that device from the link set, without pushing a new link flag to the
        /// handlers.
        /// </summary>
        private void OnMediaHandlerEvent(MediaHandlerEvent evt)
        {
            if (evt == null)
                return;

            MSMediaManagerEvent msMediaEvent = null;

            if (evt is MediaHandlerInitializedEvent)
            {
                msMediaEvent = new MSMediaHandlerInitializedEvent(evt.Media);
            }
            else if (evt is MediaHandlerUnInitializedEvent)
            {
                msMediaEvent = new MSMediaHandlerUnInitializedEvent(evt.Media);
            }
            else if (evt is MediaHandlerStartedEvent)
            {
                msMediaEvent = new MSMediaHandlerStartedEvent(evt.Media);
            }
            else if (evt is MediaHandlerShutdownEvent)
            {
                msMediaEvent = new MSMediaHandlerShutdownEvent(evt.Media);
            }
            else if (evt is MediaHandlerDeviceEvent)
            {
                MediaHandlerDeviceEvent msMediaHandlerDeviceEvent = evt as MediaHandlerDeviceEvent;
                msMediaEvent = new MSMediaHandlerDeviceEvent(msMediaHandlerDeviceEvent.Media,
                    msMediaHandlerDeviceEvent.DeviceEvent);

                if (msMediaHandlerDeviceEvent.DeviceEvent.DeviceEvent == EnumDeviceEvent.DeviceRemoved)
                {
                    _linkAdapters.Remove(msMediaHandlerDeviceEvent.DeviceEvent.DeviceGUID);
                }
            }
            else if (evt is MediaHandlerNetworksAvailableEvent)
            {
                MediaHandlerNetworksAvailableEvent msMediaHandlerNetworksAvailableEvent = evt as MediaHandlerNetworksAvailableEvent;
                msMediaEvent = new MSMediaHandlerNetworksAvailableEvent(evt.Media,
                    msMediaHandlerNetworksAvailableEvent.NetworkCount);
            }
            DispatchEvent(msMediaEvent);
        }

        private void OnClientUpdateEvent(ClientUpdateEventArg evt)
        {
            if (evt == null)
                return;

            // Only a finished, non-partial update carrying this exact info message triggers
            // reinitialization. The work runs on a background thread, so the progress callback
            // returns at once.
            if (evt.UpdateNotificationCode == EnumUpdateNotificationCode.Info
                    && evt.NotificationMessage == "Configuration file was successfully updated.")
            {
                if (evt.UpdateProgressState == EnumUpdateProgressState.Done && evt.PartialUpdate == false)
                {
                    _log.Info("Configuration updated.");
                    // Apply changes on a separate thread
                    Thread configThread = ManagedThread.CreateThread("Reinit-OnProfileUpdate", ReinitializeMediaManagerOnProfileUpdate);
                    configThread.IsBackground = true;
                    configThread.Start();
                }
            }
        }

        /// <summary>
        /// Teardown waits for its workers before returning, so startup of the allowed handlers
        /// begins only after the removed media are gone.
        /// </summary>
        private void ReinitializeMediaManagerOnProfileUpdate()
        {
            _log.Info("Uninitializing MSMediaMgr after profile update...");
            UnintializeOnProfileUpdate(true);
            _log.Info("Initializing MSMediaMgr after profile update...");
            InitializeOnProfileUpdate();

        }

        /// <summary>
        /// A null event, such as an unmapped handler event, is dropped.
        /// </summary>
        private void DispatchEvent(MSMediaManagerEvent evt)
        {
            if (evt == null)
                return;

            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        private void DispatchInternalEvent(_AbstractMediaManagerEvent evt)
        {
            if (evt == null)
                return;

            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        private void RegisterLinkConnectionEvents()
        {
            MobilityEngineEventDispatcher.RegisterEvent(
                    new LinkEventDelegate(OnLinkEvent));
        }

        private void UnRegisterLinkConnectionEvents()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(
                    new LinkEventDelegate(OnLinkEvent));
        }

        /// <summary>
        /// A disconnect removes the adapter and any other link event adds it; the set ignores
        /// duplicates. The resulting flag then goes to every handler. Example: A and B linked, A
        /// disconnects: set {B}, flag true; then B disconnects: flag false.
        /// </summary>
        protected void OnLinkEvent(AbstractLinkEvent evt)
        {
            try
            {
                _log.Verbose("Adapter:{0}, Link status is:{1}", evt.AdapterName, evt.Name);
                if (evt is AbstractLinkDisconnectedEvent)
                {
                    _linkAdapters.Remove(evt.AdapterGUID);
                }
                else
                {
                    _linkAdapters.Add(evt.AdapterGUID);
                }
                UpdateHandlersLinkStatus(AnyAdapterLinked());
            }
            catch (Exception e)
            {
               _log.Info(e);
            }

        }

        /// <summary>
        /// Sets the same any-linked flag on every stored handler and skips null entries.
        /// </summary>
        private void UpdateHandlersLinkStatus(bool linkState)
        {
            try
            {
                List<IAbstractMediaHandler> handlers = _mediaHandlers.GetAllMediaHandlers();
                if (handlers == null)
                    return;
                handlers.ForEach(mediaHandler => { 
                        if (mediaHandler != null) 
                            mediaHandler.IsAnyMediaLinked = linkState; 
                        });
            }
            catch (Exception e)
            {
                _log.Info(e);
            }
        }

        private void UpdateHandlerLinkStatus(EnumMediaType mediaType,bool linkState)
        {
            
            try
            {
                IAbstractMediaHandler handler = _mediaHandlers.GetMediaHandler(mediaType);
                if (handler != null)
                {
                    handler.IsAnyMediaLinked = linkState;
                }
                
            }
            catch (Exception e)
            {
                _log.Info(e);
            }
        }

        /// <summary>
        /// Only an import-done event refreshes data, and only for a running Wi-Fi handler.
        /// </summary>
        private void OnNetworkDirectoryEvent(NetworkDirectoryEvent evt)
        {
            _log.Info("Received {0}...", evt);

            if (evt is NetworkDirectoryImportDoneEvent)
            {
                _log.Info("Re-Initializing Media with new directory data.");
                ReInitializeMediaWithDirectoryData();
            }

        }

        private void OnAccountsUpdatedEvent(AccountsUpdateEvent evt)
        {
            _log.Info("Received {0}...", evt);
            ReInitializeMediaOnAccountUpdate();
        }

        public void ReInitializeMediaOnAccountUpdate()
        {
                _log.Info("Re-Initializing Media with new account data.");
                ReInitializeMediaWithAccountData();
        }

        /// <summary>
        /// The stored WiFi handler is cast to the concrete Wi-Fi type to reach
        /// ReInitializeWiFiData, which the shared handler interface does not expose.
        /// </summary>
        private void ReInitializeMediaWithDirectoryData()
        {
            if (_mediaHandlers.ContainsKey(EnumMediaType.WiFi))
            {
                _log.Info("WiFi Media exists. Re-initializing WiFi Data");
                WiFiMediaHandler.WiFiMediaHandler hndlr =
                    (WiFiMediaHandler.WiFiMediaHandler)_mediaHandlers.GetMediaHandler(EnumMediaType.WiFi);
                hndlr.ReInitializeWiFiData();
            }

            
        }

        private void ReInitializeMediaWithAccountData()
        {
            if (_mediaHandlers.ContainsKey(EnumMediaType.WiFi))
            {
                WiFiMediaHandler.WiFiMediaHandler hndlr =
                    (WiFiMediaHandler.WiFiMediaHandler)_mediaHandlers.GetMediaHandler(EnumMediaType.WiFi);
                hndlr.ReInitializeWiFiData();
            }
        }

        /// <summary>
        /// Each handler in the collection at call time gets its post-logon update.
        /// </summary>
        private void DoPostLogonUpdate()
        {
            List<IAbstractMediaHandler> handlers = _mediaHandlers.GetAllMediaHandlers();
            if (handlers == null)
            {  
                _log.Error("No media handlers running for Post logon update");
                return ;
            }

            foreach (IAbstractMediaHandler handler in handlers)
            {
                handler.DoPostLogonUpdate();
            }
        }


        /// <summary>
        /// Subscribes OnSessionChanged to logon and logoff session changes.
        /// </summary>
        private void RegisterSENSEvents()
        {
            SENS.Register(new SessionChangeDelegate(OnSessionChanged));
            _log.Info("Registered handler for Logon/Logoff event");
        }

        private void UnRegisterSENSEvents()
        {
            SENS.Unregister(new SessionChangeDelegate(OnSessionChanged));
            _log.Info("Unregistered handler for Logon/Logoff event");
        }

        /// <summary>
        /// Session reasons other than logon and logoff are ignored.
        /// </summary>
        private void OnSessionChanged(object sender, SENSEventArgs e)
        {
            if (e.Reason == EnumSessionChangeReason.SessionLogon)
            {
                _log.Info("Logon event: User logged on");
                OnLogOnActions();
            }
            else if (e.Reason == EnumSessionChangeReason.SessionLogoff)
            {
                _log.Info("Logoff event: User logged off");
                OnLogOffActions();
            }

        }

        /// <summary>
        /// Base type for manager-internal events sent through DispatchInternalEvent.
        /// </summary>
        private abstract class _AbstractMediaManagerEvent : AbstractMobilityEngineEvent
        {
            protected _AbstractMediaManagerEvent()
            {

            }
        }
    }

}
