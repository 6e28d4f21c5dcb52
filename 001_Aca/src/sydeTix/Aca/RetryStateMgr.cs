namespace sydeTix.Aca
{
    using System;
    using System.Threading;
    using sydeTix.Logger;
    using sydeTix.AcaUtils;

    /// <summary>
    /// RetryStateMgr defines the state for retrying credential migration to ACA.
    /// </summary>
    internal class RetryStateMgr
    {
        /// <summary>
        /// State of retrying credential migration.
        /// </summary>
        private enum State
        {
            /// <summary>
            /// Ready is the only state in which CanProceed lets a migration request go out.
            /// </summary>
            Ready,      // Allow an attempt or a re-attempt
            /// <summary>
            /// Entered after the server answers AuthorizedRetryLater. A one-shot timer returns the
            /// state to Ready after SHORT_RETRY_INTERVAL.
            /// </summary>
            ShortWait,  // Reattempting immediately
            /// <summary>
            /// Held while less than LONG_RETRY_INTERVAL has passed since the attempt time stored in
            /// the registry. No timer ends it; only LoadRetryTime or Reset does.
            /// </summary>
            Wait        // Wait for 24 hours
        };

        // this is the delay(in milliseconds) between retrying the request immediately when user does not respond
        private const int SHORT_RETRY_INTERVAL = 3 * 60 * 1000; 
        
        // retry the request this many times
        private const int MAX_SHORT_RETRY_ATTEMPTS = 3;

        // this is the delay(in milliseconds) before reattempting migration after a failure
        private const int LONG_RETRY_INTERVAL = 24 * 60 * 60 * 1000;

        private readonly IAppLog _log;
        private readonly Action _handler;
        private readonly AcaRegistryUtil _registryUtil;
        private State _state;
        /// <summary>
        /// Counts short retries. Only Reset sets it back to zero, so once three short waits are
        /// used up, every later AuthorizedRetryLater falls through to the 24-hour wait until a
        /// success.
        /// </summary>
        private int _authorizedRetryCount;

        /// <summary>
        /// Created on first use by SetTimer and reused for later short waits. ResetTimer takes it
        /// out of the field and disposes it.
        /// </summary>
        private ManagedTimer _retryTimer;

        internal RetryStateMgr(IAppLog log, Action handler)
        {
            _log = log;
            _handler = handler;

            _registryUtil = new AcaRegistryUtil(log);
            // Reading the stored attempt time here lets a 24-hour wait carry over a restart of the
            // service.
            LoadRetryTime();
        }

        internal bool CanProceed
        {
            get { return _state == State.Ready; }
        }

        private void ResetTimer()
        {
            // Interlocked.Exchange removes the timer from the field in one step, so two callers
            // cannot both dispose the same instance.
            ManagedTimer timerSnapshot = Interlocked.Exchange(ref _retryTimer, null);

            if (timerSnapshot != null)
                timerSnapshot.Dispose();
        }

        private void SetTimer(long dueTime)
        {
            ManagedTimer timerSnapshot = _retryTimer;

            // AutoReset is false, so the timer fires once per Restart; each short retry arms it
            // again through SetTimer.
            if (_retryTimer == null)
                timerSnapshot = _retryTimer = new ManagedTimer("ACA Retry Timer", TimeSpan.Zero, OnTimeElapsed)
                {
                    AutoReset = false
                };

            // dueTime is in milliseconds; a short retry passes 3 * 60 * 1000 = 180000.
            timerSnapshot.Interval = TimeSpan.FromMilliseconds(dueTime);
            timerSnapshot.Restart();
        }

        private void OnTimeElapsed(object sender, EventArgs e)
        {
            // The state must be Ready before the handler runs, because the handler's migration
            // path checks CanProceed and would otherwise return at once.
            _state = State.Ready;
            _handler();
        }

        internal void LoadRetryTime()
        {
            long dueTime;
            // The stored value is DateTime.ToBinary of a UTC time; 0 means no wait is pending.
            _registryUtil.GetLastACAMigrationAttemptTime(out dueTime);

            if (dueTime > 0)
            {
                var currentTime = DateTime.UtcNow;
                var lastKnownTime = DateTime.FromBinary(dueTime);
                var timeDifference = currentTime - lastKnownTime;

                // LONG_RETRY_INTERVAL is 86400000 ms. Example: with an attempt stored at 10:00
                // UTC, a connect at 09:00 the next day is 23 h later and stays in Wait; at 10:00
                // or later the state becomes Ready.
                _state = timeDifference.TotalMilliseconds >= LONG_RETRY_INTERVAL ? State.Ready : State.Wait;
                return;
            }
            // reset registry in case the value was corrupted
            _state = State.Ready;
            // A value of zero or less is written back as 0, so later reads take this same path.
            _registryUtil.SetLastMigrationAttemptTime(0);
        }

        private void ModifyRetryTime(long dueTime)
        {
            // Persisted before the state changes, so a restart sees the same wait.
            _registryUtil.SetLastMigrationAttemptTime(dueTime);

            if (dueTime > 0)
            {
                // No timer is armed for the long wait. Ready returns only when LoadRetryTime runs
                // again (at construction or on a connected event) and a full day has passed.
                _state = State.Wait;
                _log.Info("Will reattempt migration at {0}", DateTime.Now.AddMilliseconds(LONG_RETRY_INTERVAL));

                return;
            }
            _state = State.Ready;
        }

        // this function is called if someone from activation server responds saying reattempt after x mins.
        internal void AuthorizedRetryLater()
        {
            if (_authorizedRetryCount < MAX_SHORT_RETRY_ATTEMPTS)
            {
                // Allows at most MAX_SHORT_RETRY_ATTEMPTS (3) short waits before the daily
                // fallback.
                ++_authorizedRetryCount;

                _log.Info("Attempt#{0}, will reattempt after {1} mins", _authorizedRetryCount, MAX_SHORT_RETRY_ATTEMPTS);

                _state = State.ShortWait;
                SetTimer(SHORT_RETRY_INTERVAL);
            }
            else // fallback to reattempt migration after 24hrs
                ModifyRetryTime(DateTime.UtcNow.ToBinary());
        }

        internal void HandleError()
        {
            // Stamps the current UTC time, starting a 24-hour wait.
            ModifyRetryTime(DateTime.UtcNow.ToBinary());
        }

        internal void Reset()
        {
            _authorizedRetryCount = 0;
            // Zero clears the stored time and sets Ready. The timer is disposed after that, so a
            // pending short retry will not fire.
            ModifyRetryTime(0);
            ResetTimer();
        }

        internal void HandleConnectedEvent()
        {
            // Runs on every connect, because that is the path that ends a long wait.
            LoadRetryTime();
        }

        internal void HandleDisconnected()
        {
            // A short wait is turned into a full day's wait stamped now. Ready and Wait are left
            // as they are.
            if (_state == State.ShortWait)
            {
                _state = State.Wait;
                ModifyRetryTime(DateTime.UtcNow.ToBinary());
            }
        }

        internal void Uninitialize()
        {
            // Disposes any pending short-retry timer, so the handler is not called after this.
            ResetTimer();
        }
    }

}
