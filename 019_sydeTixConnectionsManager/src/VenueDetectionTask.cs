/*
 * Runs venue detection once on a background thread and posts the outcome as an event. The task
 * first decides from configuration and bus variables whether to run a fresh detection or reuse the
 * venue already on the bus. It then hands either result to the caller's delegate. Start must come
 * before Stop, and Stop keeps the event from being posted if the worker has not reached that point
 * yet.
 */
using System;
using sydeTix.Logger;
using
    sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EPcmdHelper;
using sydeTix.ConfigMgr;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using System.Threading;
namespace sydeTix.ConnectionsManager
{
    public class VenueDetectionTask
    {
        public delegate void PostEventDelegate(IMobilityEngineEvent evt);
        private IAppLog _log;
        private readonly GenericAdapter _adapter;
        private readonly String _networkName;
        private readonly PostEventDelegate _postEvent;
        /// <summary>
        /// Volatile so the worker thread sees the false written by Stop on another thread.
        /// </summary>
        private volatile bool _reportEvents;
        private readonly Thread _thread;

        public VenueDetectionTask(IAppLog log, GenericAdapter adapter, String networkName, PostEventDelegate postEvent)
        {
            _log = log;
            _adapter = adapter;
            _networkName = networkName;
            _postEvent = postEvent;
            _thread = ManagedThread.CreateThread("SM.DetectingVenueTask", TaskThread);
            // A background thread does not keep the process running.
            _thread.IsBackground = true;
        }

        public void Start()
        {
            _reportEvents = true;
            // The flag is set before the thread starts, so the worker cannot read a stale false; a
            // Thread can be started only once, so each task runs a single time.
            _thread.Start();
        }

        public void Stop()
        {
            _reportEvents = false;
            _thread.Abort();
        }

        /// <summary>
        /// Returns true, meaning run detection, unless the MNAAT setting is on for some media and
        /// either venueAdapterID is already set or tunnelStatus is Connected or Connecting. In that
        /// case info carries the venue values now on the bus. An exception is logged, and the flag
        /// and any values read so far are kept.
        /// </summary>
        private bool ContinueWithCND(GenericAdapter adapter, string networkName, out VenueInfo info)
        {
            bool updateVenueProfileWithCND = true;
            string venueDescription = null;
            string venueID = null;
            string venueType = null;
            try
            {
                //1. verify if MNAAT is enabled , only then we need to update the CND
                //2. if VenueAdapterId the applicability is for an inbox client based update. in other case the tunnel interface will be the best available choice.
                if (ConfigManager.ConfigManagerInstance.IsMNAATEnabledForAnyMedia())
                {
                    var busVariable = EPCmdProxy.Instance.GetBusVariableValue("venueAdapterID", false);
                    if (!string.IsNullOrEmpty(busVariable))
                    {
                        updateVenueProfileWithCND = false;
                    }
                    else
                    {
                        var tunnelStatus = EPCmdProxy.Instance.GetBusVariableValue("tunnelStatus", false);
                        if (tunnelStatus == "Connected" || tunnelStatus == "Connecting")
                        {
                            updateVenueProfileWithCND = false;
                        }
                    }

                    //Default the parameters , depending on the scenario the best available venue detected will be updated
                    if (!updateVenueProfileWithCND)
                    {
                        venueDescription = EPCmdProxy.Instance.GetBusVariableValue("venueDescription", false);
                        venueID = EPCmdProxy.Instance.GetBusVariableValue("venueID", false);
                        venueType = EPCmdProxy.Instance.GetBusVariableValue("venueType", false);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex.Message);
            }
            info = new VenueInfo(venueDescription, venueID, venueType);
            return updateVenueProfileWithCND;
        }
        private void TaskThread()
        {
            VenueDetection venueDetection = new VenueDetection(_log);

            VenueInfo venueInfo;
            if (ContinueWithCND(_adapter, _networkName, out venueInfo))
            {
                // Replaces the reused info whenever detection runs.
                venueDetection.DetectVenue(_adapter, _networkName, out venueInfo);
            }
            if (_reportEvents)
            {
                _postEvent(new _VenueDetectedEvent(venueInfo));
            }
        }
    }
}
