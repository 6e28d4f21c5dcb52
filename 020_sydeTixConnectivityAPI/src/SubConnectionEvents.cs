/*
 * Turns engine state events into connectivity events for the rest of the client. The single shared
 * instance does nothing until Init runs. Init then registers a handler that copies each
 * Engine_StateEvent's active networks, available networks, timestamp and ID into a
 * ConnectivityEventArg and dispatches it.
 */
using System.Threading;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;

namespace sydeTix.ConnectivityAPI
{
    public class SubConnectionEvents
    {
        #region Static
        /// <summary>
        /// Runs once, on first use of the type, so every caller shares the same instance.
        /// </summary>
        static SubConnectionEvents()
        {
            Instance = new SubConnectionEvents();
        }

        public static SubConnectionEvents Instance { get; private set; }

        #endregion

        private readonly IAppLog _log = new AppLog(typeof(SubConnectionEvents).Name, true);

        private SubConnectionEvents()
        {
        }

        #region Members

        private int _isInitialized;

        #endregion

        #region Methods

        public void Init()
        {
            // Atomically flips the flag from 0 to 1, so repeated or concurrent Init calls register
            // the handler only once; nothing resets it.
            if (Interlocked.CompareExchange(ref _isInitialized, 1, 0) == 0)
            {
                MobilityEngineEventDispatcher.RegisterEvent(typeof(Engine_StateEvent), new System.Action<Engine_StateEvent>(DispatchTransEvent));
            }
        }

        private void DispatchTransEvent(Engine_StateEvent evt)
        {
            Logic.Assert(evt != null);

            _log.Verbose("Processing EngineToClientGenericEvent -> {0} Networks : {1}", evt.ShortCaption, evt.AvailableNetworks.Count);
            
            // Re-dispatches through the same dispatcher, so any handler registered for
            // ConnectivityEventArg receives the converted event.
            MobilityEngineEventDispatcher.DispatchEvent(
                new EngineDefinitions.ConnectivityEventArg(evt.ActiveNetworks, evt.AvailableNetworks, evt.TimeStamp, evt.ID));
        }

        #endregion
    }
}
