/*
 * Wraps an EthernetAdapterManager as the Ethernet media handler. It forwards lifecycle calls to
 * the manager, tracks HandlerState, and sends a media-handler event after each stage.
 */
using sydeTix.Constants;

using sydeTix.AdapterCommon;
using sydeTix.NetworkStructs;

using sydeTix.GenericMediaHandler;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.EthernetMediaHandler
{
    public class EthernetMediaHandler : AbstractMediaHandler
    {
        public EthernetMediaHandler()
            : base(EnumMediaType.Ethernet)
        {
            _log.Tag = "EnetMediaMgr: ";
            _adapterManager = new EthernetAdapterManager();
        }

        /// <summary>
        /// The state moves from Initializing to either Failed or Initialized. The initialized event
        /// is sent only on success.
        /// </summary>
        public override bool Initialize()
        {
            HandlerState = EnumMediaHandlerState.Initializing;
            if (false == _adapterManager.Initialize())
            {
                HandlerState = EnumMediaHandlerState.Failed;
                return false;
            }
            HandlerState = EnumMediaHandlerState.Initialized;
            SendEvent(new MediaHandlerInitializedEvent(this._mediaType));
            return true;
        }

        public override void UnInitialize(bool isStoppingService)
        {
            // The state is set to UnInitialized both before and after the adapter manager is torn
            // down, and the uninitialized event is always sent.
            HandlerState = EnumMediaHandlerState.UnInitialized;
            _adapterManager.UnInitialize(isStoppingService);
            HandlerState = EnumMediaHandlerState.UnInitialized;
            SendEvent(new MediaHandlerUnInitializedEvent(this._mediaType));
        }

        public override bool StartUp()
        {
            bool retval = false;
            // The started event is sent only when the adapter manager's StartUp returns true, but
            // the result is logged either way.
            if (true == _adapterManager.StartUp())
            {
                retval = true;
                SendEvent(new MediaHandlerStartedEvent(_mediaType));
            }
            _log.Info("{0}MediaHandler started :{1}", _mediaType, retval);
            return retval;
        }

        public override void Shutdown()
        {
            _adapterManager.Shutdown();
            SendEvent(new MediaHandlerShutdownEvent(this._mediaType));
            _log.Info("{0}MediaHandler shutdown", _mediaType);
        }

        /// <summary>
        /// This handler performs no work when asked to refresh the adapter list.
        /// </summary>
        public override void RefreshAdapterList()
        {
        }
    }
}
