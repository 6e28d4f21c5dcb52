/*
 * Media handler for mobile data that hands each lifecycle step to an MBAdapterManager created in
 * its constructor, records its progress in HandlerState and announces each completed step with a
 * media-handler event.
 */
using sydeTix.Logger;
using sydeTix.AdapterCommon;
using sydeTix.NetworkStructs;
using sydeTix.GenericMediaHandler;
using sydeTix.EngineDefinitions;
using sydeTix.Constants;
using sydeTix.BasicStructs;

namespace sydeTix.MBMediaHandler
{
    public class MBMediaHandler : AbstractMediaHandler
    {
        public MBMediaHandler()
            : base(EnumMediaType.MobileData)
        {
            _log.Tag = "MBMediaMgr: ";
            _adapterManager = new MBAdapterManager();
        }

        public override bool Initialize()
        {
            HandlerState = EnumMediaHandlerState.Initializing;
            // On failure the state falls back to UnInitialized and no initialized event is sent.
            if (!_adapterManager.Initialize())
            {
                _log.Info("Failed to initialize");
                HandlerState = EnumMediaHandlerState.UnInitialized;
                return false;
            }

            _log.Info("Initialized successfully");
            HandlerState = EnumMediaHandlerState.Initialized;
            SendEvent(new MediaHandlerInitializedEvent(_mediaType));
            return true;
        }
        public override void UnInitialize(bool isStoppingService)
        {            
            HandlerState = EnumMediaHandlerState.UnInitializing;
            // Has no failure path, so the uninitialized event is always sent.
            _adapterManager.UnInitialize(isStoppingService);
            HandlerState = EnumMediaHandlerState.UnInitialized;
            SendEvent(new MediaHandlerUnInitializedEvent(_mediaType));
        }

        public override bool StartUp()
        {
            bool retVal = false;
            // The started event depends on the manager's result, and MBAdapterManager.StartUp
            // always returns true.
            if (_adapterManager.StartUp())
            {
                retVal = true;
                SendEvent(new MediaHandlerStartedEvent(_mediaType));
            }
            _log.Info("{0}MediaHandler started :{1}",_mediaType,retVal);
            return retVal;
        }

        public override void Shutdown()
        {
            _adapterManager.Shutdown();
            SendEvent(new MediaHandlerShutdownEvent(_mediaType));
            _log.Info("{0}MediaHandler shutdown", _mediaType);
        }

        /// <summary>
        /// Does nothing; the adapter manager updates its adapter list from device notifications.
        /// </summary>
        public override void RefreshAdapterList()
        {
        }
    }
}
