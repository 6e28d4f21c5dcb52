/*
 * Exposes DSL as a media handler by forwarding each lifecycle call to the DSLAdapterManager
 * created in the constructor. Initialize and UnInitialize move the handler state through its
 * transitional value before settling, and lifecycle steps report their outcome by sending an event
 * that names the DSL media type.
 */
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.GenericMediaHandler;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;

// tabSize=4 indentSize=4
namespace sydeTix.DSLMediaHandler {
    public class DSLMediaHandler : AbstractMediaHandler {
        public DSLMediaHandler()
            : base(EnumMediaType.DSL) {
            _log.Tag = "DSLMediaMgr: ";
            _adapterManager = new DSLAdapterManager();
        }

        /// <summary>
        /// If the adapter manager fails, the state goes back to UnInitialized and no initialized
        /// event is sent. Because DSLAdapterManager.Initialize always returns true, the failure
        /// branch is not reached with the manager shown.
        /// </summary>
        public override bool Initialize() {
            HandlerState = EnumMediaHandlerState.Initializing;

            if (!_adapterManager.Initialize()) {
                HandlerState = EnumMediaHandlerState.UnInitialized;
                return false;
            }

            HandlerState = EnumMediaHandlerState.Initialized;

            // Event
            SendEvent(new MediaHandlerInitializedEvent(this._mediaType));

            return true;
        }

        public override void UnInitialize(bool isStoppingService) {
            HandlerState = EnumMediaHandlerState.UnInitializing;

            // The manager's UnInitialize returns nothing, so this path always ends in
            // UnInitialized and always sends the uninitialized event.
            _adapterManager.UnInitialize(isStoppingService);

            HandlerState = EnumMediaHandlerState.UnInitialized;

            // Event
            SendEvent(new MediaHandlerUnInitializedEvent(this._mediaType));
        }

        public override bool StartUp() {
            bool ret = false;

            // The started event goes out only when the manager reports success, but the result is
            // logged either way.
            if (_adapterManager.StartUp()) {
                ret = true;

                // Event
                SendEvent(new MediaHandlerStartedEvent(this._mediaType));
            }

            _log.Info("{0}MediaHandler started :{1}", _mediaType, ret);
            return ret;
        }

        public override void Shutdown() {
            // The shutdown event is sent unconditionally once the manager's Shutdown returns.
            _adapterManager.Shutdown();

            // Event
            SendEvent(new MediaHandlerShutdownEvent(this._mediaType));

            _log.Info("{0}MediaHandler shutdown", _mediaType);
        }


        /// <summary>
        /// Adapter list refresh does nothing here; changes in DSL adapters are picked up by the
        /// adapter manager instead.
        /// </summary>
        public override void RefreshAdapterList()
        {
            
        }

        public override void DoPostLogonUpdate()
        {
            
        }
    }
}
