/*
 * Runs a connectivity probe over and over on its own background thread and reports the result
 * once, through a delegate that the caller supplies. The constructor stores the network, media,
 * interface, simulation settings and timing. Start launches TaskThread. Each pass builds
 * AmIOnInputParams, calls AmIOnHelper.TestAmIOn, then applies the simulation overrides. A passing
 * probe posts an _IAmOnEvent; a failing probe after the duration has run out posts a
 * _QualifiedLinkedUpEvent with the last response. Either event ends the thread, and Stop clears a
 * shared volatile flag so that a pass still in progress posts nothing.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using sydeTix.AmIOn;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.NetworkStructs;
using sydeTix.XMLConfig.Simulation;

namespace sydeTix.ConnectionsManager
{
    /// <summary>
    /// The version of AmIOn event that carries no data.
    /// </summary>
    public class _IAmOnEvent : AbstractMobilityEngineEvent
    {

    }

    /// <summary>
    /// The version of AmIOn event that carries the response data.
    /// </summary>
    public class _QualifiedLinkedUpEvent : AbstractMobilityEngineEvent
    {
        /// <summary>
        /// These hold values from the last failed probe. Header and data are null when simulated
        /// failure is enabled, while the user agent is kept.
        /// </summary>
        public readonly string ResponseHeader;
        public readonly string ResponseData;
        public readonly string UserAgent;

        public _QualifiedLinkedUpEvent(string responseHeader, string responseData, string userAgent)
        {
            ResponseHeader = responseHeader;
            ResponseData = responseData;
            UserAgent = userAgent;
        }
    }

    /// <summary>
    /// To manage AmIOn repeated execution.
    /// </summary>
    public class AmIOnTask
    {
        private PostEventDelegate _postEvent;
        /// <summary>
        /// Start sets this and Stop clears it on the caller's thread, and the worker reads it after
        /// each probe, so the field is volatile.
        /// </summary>
        private volatile bool _reportAmIOnEvents;
        private Thread _thread;
        private SimulationParams _sim;

        private NetworkInterface _networkInterface;
        private int _msDuration;
        private int _msFrequency;
        private OpenMobileNetwork _network;
        private EnumMediaType _media;

        public AmIOnTask(OpenMobileNetwork network,
            EnumMediaType media,
            NetworkInterface networkInterface,
            SimulationParams sim,
            PostEventDelegate postEvent,
            int msDuration,
            int msFrequency)
        {
            _networkInterface = networkInterface;
            _sim = sim;
            _postEvent = postEvent;
            _msDuration = msDuration;
            _msFrequency = msFrequency;
            _network = network;
            _media = media;
            // The thread is created here but not started. A Thread can be started only once, so
            // Start may be called at most once per instance.
            _thread = ManagedThread.CreateThread("SM.AmIOnTask", TaskThread);
            // As a background thread, a running probe loop does not keep the process alive.
            _thread.IsBackground = true;
        }

        public void Start()
        {
            _reportAmIOnEvents = true;
            _thread.Start();
        }

        /// <summary>
        /// The task is suppose to go infinitely until this call.
        /// </summary>
        public void Stop()
        {
            _reportAmIOnEvents = false;
            // The flag is cleared before the abort, so a worker that gets past the probe before
            // the abort takes effect returns without posting.
            _thread.Abort(); // simple and brutal solution
        }

        private void TaskThread()
        {
            // This is computed once per thread run, so the retry window is _msDuration from thread
            // start, not per pass. For example, with 5000 ms, failed passes keep retrying until
            // one ends more than 5 s after the start.
            var   qualifiedLinkedUpDeadLine = DateTime.UtcNow.AddMilliseconds(_msDuration);

            while (true)
            {
                DateTime taskStarted = DateTime.UtcNow;

                String networkName = String.Empty;
                String authName = String.Empty;
                bool isPrivateAPN = false;
                bool ignoreAmIon = false;

                if (_network != null)
                {
                    networkName = _network.NetworkName;
                    authName = _network.DirAuthMethod;
                    ignoreAmIon = _network.IgnoreAmIOn;

                    if (EnumMediaType.MobileData == _media)
                    {
                        // For mobile data, the private-APN flag is read from the underlying
                        // network viewed as an MBNetwork.
                        NetworkStructs.Network network = (NetworkStructs.Network)_network.Network;
                        if (null != network)
                        {
                            MBNetwork mbNetwork = network as MBNetwork;
                            isPrivateAPN = mbNetwork.IsPrivateAPN;
                        }
                    }
                }
                // This is always false, so the probe is never told that a password is needed.
                bool isPasswordRequired = false;
                AmIOnInputParams inputParams = new AmIOnInputParams(isPasswordRequired, _media, _networkInterface, networkName, authName,
                                isPrivateAPN, ignoreAmIon, false);
                AmIOnHelper amIOnHelper = new AmIOnHelper(inputParams);
                String responseHeader = null;
                String responseData = null;
                string userAgent = null;
                bool bAmIOn = amIOnHelper.TestAmIOn(out responseHeader, out responseData, out userAgent, false);

                // the following is a simulation

                if (_sim.SimulateLongAmIOn.Enabled)
                {
                    Thread.Sleep(_sim.SimulateLongAmIOn.Time);
                }

                if (_sim.SimulateAmIOnFailure)
                {
                    bAmIOn = false;
                    responseData = null;
                    responseHeader = null;
                }

                if (!_reportAmIOnEvents)
                {
                    // Report AmIOn events flag may become false while in TestAmIOn() call.
                    return;
                }

                if (bAmIOn)
                {
                    _postEvent(new _IAmOnEvent());
                    return;
                }
                // The deadline is checked only after a failed pass, so the last probe, including
                // any simulated delay, can run past it before the qualified event is posted.
                DateTime now = DateTime.UtcNow;
                if (now > qualifiedLinkedUpDeadLine)
                {
                    _postEvent(new _QualifiedLinkedUpEvent(responseHeader, responseData, userAgent));
                    return;
                }
                // For example, a 1000 ms frequency and a 300 ms pass give a 700 ms sleep. A 1200
                // ms pass gives -200, so no sleep happens and the next pass starts at once.
                int msElapsed = (int)(now - taskStarted).TotalMilliseconds;
                int dealyMs = _msFrequency - msElapsed; // spend time within one cycle
                if (dealyMs > 0)
                {
                    Thread.Sleep(_msFrequency - msElapsed);
                }
            }
        }

        /// <summary>
        /// The worker thread invokes this once, on that thread, with whichever event ends the loop.
        /// </summary>
        public delegate void PostEventDelegate(IMobilityEngineEvent evt);
    }
}
