/*
 * Entry point for the logon policy run. Main creates the shared log, then starts a timer whose
 * callback repeatedly checks whether the domain and the user can be found in AD. The callback
 * records the status in static fields and sets a reset event once the user is found or 90 seconds
 * have passed. Main waits up to two minutes on that event. If the domain was at least reachable,
 * it then loads the configuration and runs the password, logon script and group policy steps in
 * that order, using the AD helper from the last check.
 */
using System;
using sydeTix.Logger;
using System.Threading;
using System.Diagnostics;

namespace sydeTix.LogonPolicy
{
    internal class LogonProcessor
    {
        static IPolicyLog _policyLog = null;

        static object _adReady_Sync_Object = new object();

        /// <summary>
        /// Status levels from a check: DOMAINAVAILABLE means the domain answered but the user was
        /// not found, and ADREADY means both were found. NONE is only the starting value.
        /// </summary>
        enum ADREADYSTATUS { NONE = 0, DOMAINUNAVAILABLE = 1, DOMAINAVAILABLE = 2, ADREADY = 3 }

        private static TimeSpan _domaincheckInterval;

        private static ManualResetEvent _domaincheckEvent;

        private static TimeSpan _maxDuration;

        private static Stopwatch _domaincheckSW;

        static private ADREADYSTATUS _ADReady;

        private static IADHelper _adHelper;
       

        static void Main(string[] args)
        {
            try
            {
                _ADReady = ADREADYSTATUS.NONE;

                TimeSpan timeoutTimerInterval = TimeSpan.FromSeconds(5);

                _domaincheckInterval = TimeSpan.FromSeconds(10);
                _maxDuration = TimeSpan.FromSeconds(90);
                _domaincheckSW = Stopwatch.StartNew();

                _domaincheckEvent = new ManualResetEvent(false);

                //Create policy log
                _policyLog = new PolicyLog();

                // The timer starts with a 5-second interval, and the callback resets it to
                // _domaincheckInterval (10 seconds) while AD is not ready.
                ManagedTimer timer = new ManagedTimer("CheckDomainAvailability",timeoutTimerInterval, new EventHandler(CheckADAvailability));

                timer.Start();


              
                // The two-minute wait is a backstop beyond the 90-second limit checked in the
                // callback; on timeout, the timer is stopped here.
                if (_domaincheckEvent.WaitOne(TimeSpan.FromMinutes(2), false) == false)
                {
                    timer.Stop();
                }

                // DOMAINAVAILABLE also proceeds, so the policies run even when the user lookup did
                // not succeed.
                if (_ADReady == ADREADYSTATUS.DOMAINAVAILABLE || _ADReady == ADREADYSTATUS.ADREADY)
                {
                    _policyLog.LogObject.Info("ADReady Status = {0}, proceeding for policy execution...", _ADReady);
                    ILogonPolicy logonPolicy = new LogonPolicyImpl(_policyLog.LogObject);

                    if (logonPolicy.Initialize() == false)
                    {
                        _policyLog.LogObject.Error("Policy could not be initialized, exiting....");
                        _policyLog.UnInitialize();
                        return;
                    }

                    logonPolicy.ExecutePasswordExpire(_adHelper);

                    logonPolicy.ExecuteLogonScript(_adHelper);

                    logonPolicy.ExecuteGroupPolicy();
                }
                else
                {
                    _policyLog.LogObject.Error("Domain could not be reached even after '{0}' seconds. Exiting...",
                        _domaincheckSW.Elapsed.TotalSeconds);
                }

            }
            catch (Exception ex)
            {
                _policyLog.LogObject.Error(ex);
            }

            // Closes the log on both the normal path and the exception path.
            _policyLog.UnInitialize();
        }


        private static void CheckADAvailability(object sender, EventArgs e)
        {
            try
            {
                // Once 90 seconds have passed since Main started the stopwatch, the checks stop.
                // The event releases Main, which then acts on the last recorded status.
                if (_domaincheckSW.Elapsed > _maxDuration)
                {
                    _domaincheckEvent.Set();
                    ((ManagedTimer)sender).Stop();
                    return;
                }

                try
                {
                    // TryEnter lets a tick that overlaps a check still in progress skip its work
                    // instead of blocking.
                    if (Monitor.TryEnter(_adReady_Sync_Object))
                    {
                        _policyLog.LogObject.Verbose("Check AD");
                        ADREADYSTATUS adReady = IsADReady();

                        _ADReady = adReady;
                        if (adReady != ADREADYSTATUS.ADREADY)
                        {
                            ((ManagedTimer)sender).Interval = _domaincheckInterval;
                            return;
                        }

                        ((ManagedTimer)sender).Stop();
                        _domaincheckEvent.Set();

                    }
                }
                catch (Exception ex)
                {
                    _policyLog.LogObject.Error(ex);
                }
                finally
                {
                    Monitor.Exit(_adReady_Sync_Object);
                }

            }
            catch (Exception ex)
            {
                _policyLog.LogObject.Error(ex);
            }

            
        }

        /// <summary>
        /// Builds a new ADHelper on every call and stores it in _adHelper, so Main later uses the
        /// instance from the final check. Any exception counts as DOMAINUNAVAILABLE.
        /// </summary>
        static private ADREADYSTATUS IsADReady()
        {
            ADREADYSTATUS status = ADREADYSTATUS.DOMAINUNAVAILABLE;
            try
            {
                _adHelper = new ADHelper(_policyLog.LogObject);

                if (_adHelper.IsDomainAvailable)
                {
                    status = ADREADYSTATUS.DOMAINAVAILABLE;
                    _policyLog.LogObject.Verbose("Domain is available, check for user");
                    if (_adHelper.IsUserExists)
                    {
                        status = ADREADYSTATUS.ADREADY;
                    }
                }
                else
                {
                    status = ADREADYSTATUS.DOMAINUNAVAILABLE;
                }
            }
            catch (System.Exception ex)
            {
                _policyLog.LogObject.Error(ex);
                status = ADREADYSTATUS.DOMAINUNAVAILABLE;
            }

            _policyLog.LogObject.Info("ADREADYSTATUS={0}", status);

            return status;
        }
    }
}
