using System;
using sydeTix.Constants;
using sydeTix.EngineConfigData;
using sydeTix.EventDispatchAndSink;
using sydeTix.GenericMediaHandler;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.MobilityService;
using sydeTix.MobilityService.Events;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.NetworkStructs;
using sydeTix.AdapterCommon;
using sydeTix.ConfigMgr;
using sydeTix.EngineDefinitions;

namespace sydeTix.WiFiMediaHandler
{
	/// WiFiMediaHandler
	/// Wi-Fi specific media handler
	public class WiFiMediaHandler : AbstractMediaHandler
	{
        /// <summary>
        /// The media type is built by parsing the upper-cased name of WiFi back into the enum,
        /// ignoring case.
        /// </summary>
        public WiFiMediaHandler()
            : base((EnumMediaType)Enum.Parse(typeof(EnumMediaType), EnumMediaType.WiFi.ToString().ToUpper(), true))
        {
            _log.Tag = "WifiMediaMgr: ";
            _adapterManager = new WiFiAdapterManager();
        }

        /// <summary>
        /// Initializes the MediaHandler and its subsystems.
        /// Sets <code>MediaHandlerState</code> to Initializing and passes the call onto
        /// the subsystems to initialize. When the subsystems are all done it sets
        /// <code>MediaHandlerState</code> to Initialized
        /// </summary>
        public override bool Initialize()
        {
            // State moves to INITIALIZING before the adapter manager runs and falls back to
            // NOT_INITIALIZED on failure, so observers never see INITIALIZED unless the adapter
            // manager succeeded.
            HandlerState = EnumMediaHandlerState.Initializing;
            if (!_adapterManager.Initialize())
            {
                _log.Info("Failed to initialize");
                HandlerState = EnumMediaHandlerState.UnInitialized;
                return false;
            }

            _log.Info("Initialized successfully");
            HandlerState = EnumMediaHandlerState.Initialized;

            // The initialized event is sent only on success; a failed Initialize returns false
            // without any event.
            SendEvent(new MediaHandlerInitializedEvent(_mediaType));

            return true;
        }

        /// <summary>
        /// Uinitializes the MediaHandler and its subsystems. 
        /// Sets <code>MediaHandlerState</code> to UnInitializing and passes the call onto
        /// the subsystems to uninitialize. When the subsystems are all done it sets
        /// <code>MediaHandlerState</code> to not initialized
        /// </summary>
        /// <param name="isStoppingService">  Indicates if the service is being stopped or not</param>
        public override void UnInitialize(bool isStoppingService)
        {
            // UNINITIALIZING is set before the adapter manager is torn down and NOT_INITIALIZED
            // after, and the event is sent unconditionally.
            HandlerState = EnumMediaHandlerState.UnInitializing;
            _adapterManager.UnInitialize(isStoppingService);
            HandlerState = EnumMediaHandlerState.UnInitialized;

            SendEvent(new MediaHandlerUnInitializedEvent(_mediaType));
        }

        /// <summary>
        /// Starts the MediaHandler by starting up the adapter manager.
        /// Raises a started event when the start up succeeds.
        /// </summary>
        public override bool StartUp()
        {
            // Stays false unless the adapter manager starts; the started event is raised only in
            // that case, while the log line is written either way.
            bool retVal = false;

            // Start Up Adapter Manager
            if (_adapterManager.StartUp())
            {
                // raise the engine event to inform start up success
                retVal = true;
                SendEvent(new MediaHandlerStartedEvent(_mediaType));
            }

            _log.Info("{0}MediaHandler started :{1}", _mediaType, retVal);

            return retVal;
        }

        /// <summary>
        /// Shutdown the subsytems of the MediahHandler.
        /// Passes the call onto the adapter manager to shutdown and
        /// raises a shutdown event.
        /// </summary>
        public override void Shutdown()
        {
            // Do AdapterMgr Shutdown
            _adapterManager.Shutdown();

            // Notify a mediahandler shutdown event
            SendEvent(new MediaHandlerShutdownEvent(_mediaType));
            _log.Info("{0}MediaHandler shutdown", _mediaType);
        }

        /// <summary>
        /// Refresh the Available Adapter list for the Media Type
        /// It gets used in gathering/refreshing Available/ALL adapter list
        /// </summary>
        public override void RefreshAdapterList()
        {
            // Not required for WiFi
        }

        /// <summary>
        /// Casts the base adapter manager field; valid because the constructor always assigns a
        /// WiFiAdapterManager.
        /// </summary>
        public void ReInitializeWiFiData()
        {
            ((WiFiAdapterManager)_adapterManager).ReInitializeWiFiData();
        }
    }
}
