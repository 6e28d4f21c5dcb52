/*
 * Bridges ACA progress events into the engine's event dispatch. The single static instance
 * subscribes its handler with AcaMgr when constructed and unsubscribes in its finalizer. Each
 * incoming progress argument is tagged with a fixed name and passed to
 * MobilityEngineEventDispatcher.
 */
using sydeTix.Aca;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;


namespace sydeTix.ClientUtilityAPI
{
    internal class AcaProgressEventProvider : IAcaProgressEventProvider
    {
        /// <summary>
        /// Built by the static initializer before Provider first returns it, so the constructor's
        /// subscription runs then; each further construction through the internal constructor adds
        /// another subscription.
        /// </summary>
        private static readonly AcaProgressEventProvider _instance = new AcaProgressEventProvider();        
        readonly IAppLog _log = new AppLog("", true);

        internal AcaProgressEventProvider()
        {
            SubcribeACAProgressEvent();
        }

        ~AcaProgressEventProvider()
        {
            UnSubcribeACAProgressEvent();
        }

        public static AcaProgressEventProvider Provider
        {
            get
            {
                return _instance;
            }
        }

        public void SubcribeACAProgressEvent()
        {
            AcaMgr.Instance.SubcribeACAProgressEvent(new AcaProgressEventCallback(OnACAProgressEvent));
        }

        public void UnSubcribeACAProgressEvent()
        {
            AcaMgr.Instance.UnSubcribeACAProgressEvent(new AcaProgressEventCallback(OnACAProgressEvent));
        }

        private void OnACAProgressEvent(AcaProgressEventArg acaEventArg)
        {
            // Overwrites any existing Name so dispatched ACA progress events carry the same fixed
            // name.
            acaEventArg.Name = "AcaProgressEventArg";
            MobilityEngineEventDispatcher.DispatchEvent(acaEventArg);
        }
    }
}
