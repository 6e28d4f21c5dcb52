/*
 * Keeps a protection flag per security type that a background thread refreshes from
 * Opswat.IsProtecting every pollInterval milliseconds, so callers of IsProtecting read the cached
 * flag instead of querying products themselves. The constructor fixes the set of types from the
 * config's SecurityProducts keys and starts the thread; Dispose only asks the loop to stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using sydeTix.Logger;
using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    /// <summary>
    /// OpswatCached provides cached OPSWAT query. Access to the OPSWAT
    /// function only returns a cache result, which is updated by a polling thread.
    /// </summary>
    internal class OpswatCached : IDisposable
    {
        private bool _disposed;
        private readonly IAppLog _log;
        private readonly Opswat _opswat;
        private readonly int _pollInterval;
        private readonly Thread _opswatPoll;
        /// <summary>
        /// Read by the loop on each pass; after Dispose the thread finishes its current check and
        /// sleep before it exits.
        /// </summary>
        private volatile bool _exitPoll;
        /// <summary>
        /// Counts completed polls; zero means no flag has been filled yet, which
        /// WaitForCacheInitialization uses as its signal.
        /// </summary>
        private volatile int _pollCount;

        /// <summary>
        /// Keys are fixed in the constructor; the poll thread only changes each entry's flag and
        /// never adds or removes keys.
        /// </summary>
        private readonly Dictionary<SecurityType, CachedState> 
            _cachedState = new Dictionary<SecurityType, CachedState>();

        public OpswatCached(IAppLog log, Opswat opswat, OpswatConfig config, int pollInterval)
        {
            _log = log;
            _opswat = opswat;
            _pollInterval = pollInterval;

            foreach (var pair in config.SecurityProducts)
            {
                var securityType = pair.Key;
                _cachedState[securityType] = new CachedState();
            }

            _opswatPoll = ManagedThread.CreateThread("OpswatPoll", OpswatPollProc);
            _opswatPoll.IsBackground = true;
            _opswatPoll.Start();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~OpswatCached()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            _log.Info("Dispose({0})", disposing);

            if (!_disposed)
            {
                _exitPoll = true;
                _disposed = true;

                _log.Info("OpswatCached was disposed.");
            }
            else
            {
                _log.Error("Trying to Dispose OpswatCached after being disposed.");
            }
        }

        /// <summary>
        /// Blocks the caller until the first poll completes, then returns the last cached flag; a
        /// type absent from the config is logged and reported as not protecting.
        /// </summary>
        public bool IsProtecting(SecurityType securityInterface)
        {
            WaitForCacheInitialization();

            CachedState state;
            if (!_cachedState.TryGetValue(securityInterface, out state))
            {
                _log.Error("No products defined for {0}", securityInterface);
                return false;
            }

            return state.IsProtecting;
        }

        /// <summary>
        /// When a check throws, the exception is logged and the loop retries at once without
        /// sleeping, and _pollCount is not advanced, so waiters keep waiting until a poll succeeds.
        /// </summary>
        private void OpswatPollProc()
        {
            while (!_exitPoll)
            {
                try
                {
                    CheckOpswatState();
                    ++_pollCount;
                    Thread.Sleep(_pollInterval);
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
            }
        }

        private void CheckOpswatState()
        {
            foreach (var pair in _cachedState)
            {
                var secType = pair.Key;
                _cachedState[secType].IsProtecting = _opswat.IsProtecting(secType);
            }
        }

        /// <summary>
        /// Checks once per second, logging each wait as an error.
        /// </summary>
        private void WaitForCacheInitialization()
        {
            while (_pollCount == 0)
            {
                _log.Error("Waiting for OpswatCached Initialization");
                Thread.Sleep(1000);
            }
        }

        private class CachedState
        {
            public bool IsProtecting;

            public CachedState()
            {
                IsProtecting = false;
            }
        }
    }
}
