/*
 * Watches the mobility service's process through a ProcessWatcher and turns its state changes into
 * SERVICE_STARTED or SERVICE_STOPPED notifications for registered callbacks, keeping
 * ServiceAvailablility in step. The single instance is built when the static field is initialized,
 * which creates and starts the watcher, so callbacks registered afterwards miss any event already
 * raised. A Running state counts as started only after a KeepAlive check succeeds; an Exited state
 * is reported as stopped at once.
 */
using System;
using System.Threading;

using sydeTix.galroLor;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Logger;

namespace sydeTix.ClientUtilitySDK
{
    public class MobilityServiceMonitor
    {
        private const string MobilityServiceExeName = "iMobilityService";
        /// <summary>
        /// Passed to ProcessWatcher as its polling frequency.
        /// </summary>
        private const int ProcessWatcherFrequency = 1000; //in milliseconds
        private ProcessWatcher _processWatcher;
        private static readonly MobilityServiceMonitor _serviceMonitor = new MobilityServiceMonitor();
        private Action<CNTServiceEvent> _sendServiceStartStopEvents;
        private readonly IAppLog _log = new AppLog("", true);

        public static MobilityServiceMonitor Instance
        {
            get
            {
                return _serviceMonitor;
            }
        }


        /// <summary>
        /// Private, so the static field holds the only instance. If creating or starting the
        /// watcher throws, the error is only logged, and no start or stop events will ever fire.
        /// </summary>
        private MobilityServiceMonitor()
        {
            SubscribeForWatcherEvents();
        }

        private void SubscribeForWatcherEvents()
        {
            try
            {
                _processWatcher = new ProcessWatcher(MobilityServiceExeName, ProcessWatcherFrequency);
                _processWatcher.ProcessWatcherEvent += ProcessWatcher_ProcessWatcherEvent;
                _processWatcher.Start();
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        public bool ServiceAvailablility { get; set; }

        private void ProcessWatcher_ProcessWatcherEvent(object sender, ProcessWatcherEventArgs args)
        {
            _log.Info("Process Watcher -> {0} state {1}", MobilityServiceExeName, args.ProcessState);
            if (args.ProcessState == EnumProcessState.Running)
            {
                var retryCount = 1;
                var serviceResponding = false;
                // Trace: checks 1 to 10, each failure followed by a 1000 ms sleep, including after
                // the tenth. An unresponsive service therefore holds this handler for about 10 s
                // plus the call times before it gives up.
                while (retryCount <= 10)
                {
                    _log.Info("Service responding check #{0}", retryCount);
                    serviceResponding = IsServiceResponding();
                    if (serviceResponding)
                    {
                        break;
                    }

                    Thread.Sleep(1000);
                    retryCount++;
                }

                if (serviceResponding)
                {
                    SendServiceAvailableEvent();
                }
                else
                {
                    // No event is sent here and ServiceAvailablility is left unchanged; only the
                    // watcher's state is set.
                    _processWatcher.ProcessState = EnumProcessState.NotResponding;
                }
            }

            else if (args.ProcessState == EnumProcessState.Exited)
            {
                this.SendServiceNotAvailableEvent();
            }
        }

        private void SendServiceAvailableEvent()
        {
            var cnEvent = new CNTServiceEvent { Message = EnumServiceEvent.SERVICE_STARTED };
            _log.Info("ProcessWatcher Dispatching service STARTED & RESPONDING ");
            // Callbacks run before the flag is updated, so a callback reading ServiceAvailablility
            // still sees the previous value. The same order holds in SendServiceNotAvailableEvent.
            if (_sendServiceStartStopEvents != null)
            {
                _sendServiceStartStopEvents(cnEvent);
            }
            ServiceAvailablility = true;
        }

        private void SendServiceNotAvailableEvent()
        {
            var cnEvent = new CNTServiceEvent { Message = EnumServiceEvent.SERVICE_STOPPED };
            _log.Info("ProcessWatcher Dispatching service STOP event");
            if (_sendServiceStartStopEvents != null)
            {
                _sendServiceStartStopEvents(cnEvent);
            }
            ServiceAvailablility = false;
        }

        public void RegisterForServiceStartStopEvents(Action<CNTServiceEvent> callback)
        {
            // Callbacks are combined with +=, so each one registered is called, a callback added
            // twice runs twice, and there is no way to remove one.
            _sendServiceStartStopEvents += callback;
        }

        //just to make sure the service has completely started
        private bool IsServiceResponding()
        {
            var serviceResponding = false;
            try
            {
                // Any exception, such as no listening endpoint yet, counts as not responding, so
                // the retry loop continues instead of aborting.
                serviceResponding = ClientUtilityFactory.Instance.ServiceProxy.KeepAlive();
            }
            catch
            {
            }
            _log.Info("Service Responding : {0}", serviceResponding);
            return serviceResponding;
        }

    }
}
