/*
 * Opens and closes a fixed set of WCF service hosts through commands that can be chained. Each
 * command reads the host list from a shared hosting context. The initialize command appends seven
 * hosts to that list and opens them, and the uninitialize command later begins closing whatever
 * the same list holds. HandleRequest runs a command and then its successor, so the order set with
 * SetSuccessor decides the order of steps, and an exception from any Execute stops the rest of the
 * chain.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using sydeTix.Logger;

namespace sydeTix.qualeRex
{
    public abstract class Command
    {
        protected IWCFHostingContext _serviceContext;
        /// <summary>
        /// Next command in the chain; null ends the chain.
        /// </summary>
        protected Command _successor;
        protected IAppLog _log;

        public abstract void Execute();

        public void SetSuccessor(Command successor)
        {
            _successor = successor;
        }

        /// <summary>
        /// Runs this command and then, recursively, the successor; an exception from Execute
        /// propagates before the successor is reached.
        /// </summary>
        public void HandleRequest()
        {
            Execute();
            if (_successor != null)
                _successor.HandleRequest();
        }

        /// <summary>
        /// Builds its own server logger; the other constructor lets a caller supply one instead.
        /// </summary>
        public Command(IWCFHostingContext context)
        {
            _serviceContext = context;
            _log = new AppLog(Constants.LoggerServices.Server);
        }

        public Command(IWCFHostingContext context, IAppLog log)
        {
            _serviceContext = context;
            _log = log;
        }
    }

    public class WCFServiceInitializeCommand : Command
    {
        public WCFServiceInitializeCommand(IWCFHostingContext context) : base(context)
        {
        }
        public WCFServiceInitializeCommand(IWCFHostingContext context, IAppLog log) : base(context, log)
        {
        }

        public override void Execute()
        {
            List<ServiceHost> hostedSvcList = _serviceContext.HostedServiceList;
            // A null list makes the command do nothing rather than throw.
            if (hostedSvcList == null) return;
            // Hosts are appended rather than replacing the list's contents, so each run adds seven
            // more; no base addresses are given in code.
            hostedSvcList.Add(new ServiceHost(typeof(sydeTix.WCFEventService.EventService), new Uri[0]));
            hostedSvcList.Add(new ServiceHost(typeof(sydeTix.WCFClientUtilityService.ClientService), new Uri[0]));
            hostedSvcList.Add(new ServiceHost(typeof(sydeTix.WCFNetworkService.NetworkService), new Uri[0]));
            hostedSvcList.Add(new ServiceHost(typeof(sydeTix.WCFDeviceService.DeviceService), new Uri[0]));
            hostedSvcList.Add(new ServiceHost(typeof(sydeTix.WCFConnectivityService.ConnectivityService), new Uri[0]));
            hostedSvcList.Add(new ServiceHost(typeof(sydeTix.WCFDialService.DialService), new Uri[0]));
            hostedSvcList.Add(new ServiceHost(typeof(sydeTix.WCFServiceStatusService.ServiceStatusService), new Uri[0]));
            try
            {
                foreach (ServiceHost svc in hostedSvcList)
                {
                    // Entries already in the list before this call could be null; those are logged
                    // and skipped.
                    if (svc == null)
                    {
                        _log.Info("A null WCF service reference is found in list");
                        continue;
                    }
                    svc.Open();
                }
            }
            catch (Exception exc)
            {
                _log.Error("Error while hosting wcf service: {0}", exc);
                // Rethrowing ends the loop, so hosts opened so far stay open and the remaining
                // ones are never opened.
                throw;     
            }
        }
    }

    public class WCFServiceUnInitializeCommand : Command
    {
        public WCFServiceUnInitializeCommand(IWCFHostingContext context) : base(context)
        {
        }
        public WCFServiceUnInitializeCommand(IWCFHostingContext context, IAppLog log) : base(context, log)
        {
        }

        public override void Execute()
        {
            List<ServiceHost> hostedSvcList = _serviceContext.HostedServiceList;
            if (hostedSvcList == null) return;            
            try
            {
                // BeginClose starts an asynchronous close with no callback, so Execute returns
                // without waiting for the hosts to finish closing.
                foreach (ServiceHost svc in hostedSvcList)
                    svc.BeginClose(null, null);
            }
            catch (Exception exc)
            {
                _log.Error("Error while closing wcf service: {0}", exc);
                throw;     
            }
        }
    }

}
