/*
 * Starts, stops and restarts Windows services by name through ServiceController. Every action is
 * logged, and any exception becomes a false return. StartSvc and StopSvc use the same timeout
 * rule, based on the constructor value. RestartSvc checks whether the service is stopped, calls
 * StopSvc if needed, then StartSvc, then sleeps.
 */
using System;
using sydeTix.Logger;
using System.ServiceProcess;

namespace sydeTix.galroLor
{
    public class ServiceControllerUtility
    {
        private IAppLog log_ = new AppLog(String.Empty, true);
        /// <summary>
        /// Set once by the constructor. A value of zero or less makes the waits fall back to
        /// defaultWaitTimeMilliSeconds, but RestartSvc sleeps for this raw value.
        /// </summary>
        private double MaxWaitTimeMilliseconds { get; set; }
        private double defaultWaitTimeMilliSeconds = 2000;
        public ServiceControllerUtility(int maximumWaitTime)
        {
            this.MaxWaitTimeMilliseconds = maximumWaitTime;
        }

        public bool StartSvc(string svc, bool waitForStartup)
        {
            bool retVal = false;
            try
            {
                ServiceController svcController = new ServiceController(svc);
                // Example: constructed with 0 gives a 2000 ms timeout; constructed with 5000 gives
                // 5000 ms.
                double waitTimespan = (this.MaxWaitTimeMilliseconds > 0) ? this.MaxWaitTimeMilliseconds : defaultWaitTimeMilliSeconds;
                TimeSpan timeout = TimeSpan.FromMilliseconds(waitTimespan);
                log_.Info("Starting {0} service", svc);
                svcController.Start();                
                if (waitForStartup)
                {
                    // If the service is not Running within the timeout, WaitForStatus throws, and
                    // the catch turns the call into false even though Start was already sent.
                    svcController.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
                retVal = true;
            }
            catch (Exception e)
            {
                log_.Error(e);
            }
            return retVal;
        }

        public bool StopSvc(string svc, bool waitForShutDown)
        {
            bool retVal = false;
            try
            {
                ServiceController svcController = new ServiceController(svc);
                double waitTimespan = (this.MaxWaitTimeMilliseconds > 0) ? this.MaxWaitTimeMilliseconds : defaultWaitTimeMilliSeconds;
                TimeSpan timeout = TimeSpan.FromMilliseconds(waitTimespan);
                log_.Info("Stopping {0} service", svc);
                svcController.Stop();
                if (waitForShutDown)
                {
                    svcController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
                retVal = true;
            }
            catch (Exception e)
            {
                log_.Error(e);
            }
            return retVal;
        }

        public bool RestartSvc(string svc) {
            bool retVal = false;
            //send a shutdown
            retVal = IsStopped(svc) || StopSvc(svc, true);
            if (retVal)
            {
                //send a startup
                retVal = StartSvc(svc, true);
                //send a sleep to allow svc to start up
                TimeSpan sleepms = TimeSpan.FromMilliseconds(this.MaxWaitTimeMilliseconds);
                // Seconds is only the seconds component of the span, so 2500 ms is logged as 2.
                log_.Info("Allowing {0} to boot up, sleeping for {1} seconds", svc, sleepms.Seconds);
                // Runs after the start attempt whether or not it succeeded.
                System.Threading.Thread.Sleep(sleepms);
            }
            return retVal;
        }

        private bool IsStopped(string svc)
        {
            try
            {
                using (ServiceController svcController = new ServiceController(svc))
                {
                    return svcController.Status == ServiceControllerStatus.Stopped;
                }
            }
            catch (Exception)
            {
                // Any failure to read the status, such as an unknown service name, is treated as
                // not stopped.
                return false;
            }
        }
    }
}
