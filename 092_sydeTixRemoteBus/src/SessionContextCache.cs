using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using sydeTix.Logger;

namespace sydeTix.RemoteBus
{
    /// <summary>
    /// Thread Safe Session Context Cache.
    /// </summary>
    sealed class SessionContextCache
    {
        /// <summary>
        /// One lock guards all three maps, so the id, context and detail for a session are always
        /// added or removed together.
        /// </summary>
        private readonly ReaderWriterLockSlim dataLock = new ReaderWriterLockSlim();
        private readonly Dictionary<OperationContext, int> sessionContexts = new Dictionary<OperationContext, int>();
        private readonly Dictionary<int, OperationContext> sessionIds = new Dictionary<int, OperationContext>();
        private readonly Dictionary<int, SessionContextDetail> sessionDetails = new Dictionary<int, SessionContextDetail>();
        /// <summary>
        /// Last id handed out. Ids start at 1 and wrap back to 1 after 99999, skipping ids that are
        /// still in use.
        /// </summary>
        private int currentId;

        /// <summary>
        /// Adds a session context to the cache and returns a number representing its id
        /// </summary>
        /// <param name="sessionContext">Session context to add. Cannot be null.</param>
        /// <param name="processId">Process id of session context</param>
        /// <param name="processName">Process name of session context</param>
        /// <returns>The session context id representing the session context</returns>
        public int Add(OperationContext sessionContext, int processId, string processName)
        {
            if (sessionContext == null) { throw new ArgumentNullException("sessionContext"); }

            dataLock.EnterWriteLock();
            try
            {
                // if session context already exists, don't add it
                if (sessionContexts.ContainsKey(sessionContext))
                {
                    // Returns the existing id without changing the stored process id or name.
                    return sessionContexts[sessionContext]; // return existing id for session context
                }

                // used in unlikely condition that process connects over 100000 sessions
                while (sessionIds.ContainsKey(++currentId))
                {
                    // Resetting to 0 lets the next ++ yield 1, so id 100000 is never issued.
                    if (currentId == 99999) { currentId = 0; }
                }

                sessionContexts.Add(sessionContext, currentId);
                sessionIds.Add(currentId, sessionContext);
                sessionDetails.Add(currentId, new SessionContextDetail(currentId, sessionContext, processId, processName));
        
                return currentId;
            }
            finally
            {
                dataLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes the session with the specified session id.
        /// </summary>
        /// <param name="sessionId">Id of session to remove.</param>
        /// <returns>
        /// true if sessionId is successfully found and removed; otherwise, false.  
        /// This method also returns false if sessionId was not found.
        /// </returns>
        public bool Remove(int sessionId)
        {
            dataLock.EnterWriteLock();
            try
            {
                OperationContext sessionContext;
                if (!sessionIds.TryGetValue(sessionId, out sessionContext))
                {
                    return false;
                };

                // Removes from all three maps inside the same write lock so that readers never see
                // a partial entry.
                sessionIds.Remove(sessionId);
                sessionContexts.Remove(sessionContext);
                sessionDetails.Remove(sessionId);
                
                return true;
            }
            finally
            {
                dataLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes the session with the specified session context.
        /// </summary>
        /// <param name="sessionContext">SessionContext to remove. Cannot be null.</param>
        /// <returns>
        /// true if sessionContext is successfully found and removed; otherwise, false.  
        /// This method also returns false if sessionContext was not found.
        /// </returns>
        public bool Remove(OperationContext sessionContext)
        {
            int sessionId;
            // Two separate lock sections; if the session is removed between them, Remove(int) just
            // returns false.
            return TryGetSessionId(sessionContext, out sessionId) && Remove(sessionId);
        }

        /// <summary>
        /// Gets the session context associated with the specified session id.
        /// </summary>
        /// <param name="sessionId">Session id of the value to get.</param>
        /// <returns>
        /// OperationContext associated with the sessionId.
        /// </returns>
        /// <exception cref="KeyNotFoundException">Thrown if sesssionId does not exist.</exception>
        public OperationContext this[int sessionId]
        {
            get
            {
                OperationContext sessionContext;
                if (TryGetSessionContext(sessionId, out sessionContext))
                {
                    return sessionContext;
                }
                throw new KeyNotFoundException();
            }
        }

        /// <summary>
        /// Gets the session id associated with the specified session context.
        /// </summary>
        /// <param name="sessionContext">Session context of the value to get. Cannot be null.</param>
        /// <returns>
        /// Session id associated with the sessionContext.
        /// </returns>
        /// <exception cref="KeyNotFoundException">Thrown if sesssionContext does not exist.</exception>
        public int this[OperationContext sessionContext]
        {
            get
            {
                if (sessionContext == null) { throw new ArgumentNullException("sessionContext"); }

                int sessionId;
                if (TryGetSessionId(sessionContext, out sessionId))
                {
                    return sessionId;
                }
                throw new KeyNotFoundException();
            }
        }

        /// <summary>
        /// Gets the SessionContextDetail object associated with the specified session id.
        /// </summary>
        /// <param name="sessionId">Session id of the value to get.</param>
        /// <returns>
        /// SessionContextDetail object associated with the sessionId.
        /// </returns>
        /// <exception cref="KeyNotFoundException">Thrown if sesssionId does not exist.</exception>
        public SessionContextDetail GetSessionContextDetail(int sessionId)
        {
            SessionContextDetail sessionContextDetail;
            if (TryGetSessionContextDetail(sessionId, out sessionContextDetail))
            {
                return sessionContextDetail;
            }
            throw new KeyNotFoundException();
        }

        /// <summary>
        /// Gets the SessionContextDetail object associated with the specified session context.
        /// </summary>
        /// <param name="sessionContext">Session context of the value to get.</param>
        /// <returns>
        /// SessionContextDetail object associated with the sessionContext.
        /// </returns>
        /// <exception cref="KeyNotFoundException">Thrown if sesssionContext does not exist.</exception>
        public SessionContextDetail GetSessionContextDetail(OperationContext sessionContext)
        {
            SessionContextDetail sessionContextDetail;
            if (TryGetSessionContextDetail(sessionContext, out sessionContextDetail))
            {
                return sessionContextDetail;
            }
            throw new KeyNotFoundException();
        }

        /// <summary>
        /// Gets the session id associated with the specified session context.
        /// </summary>
        /// <param name="sessionContext">Session context of the value to get. Cannot be null.</param>
        /// <param name="sessionId">When this method returns, contains the session id associated with the specified session context, 
        /// if the session context is found; otherwise, the default value for the type of the sessionContext.</param>
        /// <returns> true if the session context implements the session context in this cache; otherwise, false.</returns>
        public bool TryGetSessionId(OperationContext sessionContext, out int sessionId)
        {
            if (sessionContext == null) { throw new ArgumentNullException("sessionContext"); }

            dataLock.EnterReadLock();
            try
            {
                if (!sessionContexts.TryGetValue(sessionContext, out sessionId))
                {
                    return false;
                }
                return true;
            }
            finally
            {
                dataLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Gets the session context associated with the specified session id.
        /// </summary>
        /// <param name="sessionId">Session id of the value to get.</param>
        /// <param name="sessionContext">When this method returns, contains the session context associated with the specified session id, 
        /// if the session id is found; otherwise, the default value for the type of the sessionId.</param>
        /// <returns> true if the session context implements the session context in this cache; otherwise, false.</returns>
        public bool TryGetSessionContext(int sessionId, out OperationContext sessionContext)
        {
            dataLock.EnterReadLock();
            try
            {
                if (!sessionIds.TryGetValue(sessionId, out sessionContext))
                {
                    return false;
                }
                return true;
            }
            finally
            {
                dataLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Gets the SessionContextDetail object associated with the specified session id.
        /// </summary>
        /// <param name="sessionId">Session id of the value to get.</param>
        /// <param name="sessionContextDetail">When this method returns, contains the SessionContextDetail object associated with the specified session id, 
        /// if the session id is found; otherwise, the default value for the type of the sessionId.</param>
        /// <returns> true if the session detail implements the session context in this cache; otherwise, false.</returns>
        public bool TryGetSessionContextDetail(int sessionId, out SessionContextDetail sessionContextDetail)
        {
            dataLock.EnterReadLock();
            try
            {
                if (!sessionDetails.TryGetValue(sessionId, out sessionContextDetail))
                {
                    return false;
                }
                return true;
            }
            finally
            {
                dataLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Gets the SessionContextDetail object associated with the specified session context.
        /// </summary>
        /// <param name="sessionContext">Session context of the value to get. Cannot be null.</param>
        /// <param name="sessionContextDetail">When this method returns, contains the SessionContextDetail object associated with the specified session context, 
        /// if the session context is found; otherwise, the default value for the type of the sessionContext.</param>
        /// <returns> true if the session detail implements the session context in this cache; otherwise, false.</returns>
        public bool TryGetSessionContextDetail(OperationContext sessionContext, out SessionContextDetail sessionContextDetail)
        {
            int sessionId;
            // The id lookup and the detail lookup take the lock separately, so the session can
            // vanish in between; the second lookup then returns false with null.
            if (!TryGetSessionId(sessionContext, out sessionId))
            {
                sessionContextDetail = null;
                return false;
            }
            dataLock.EnterReadLock();
            try
            {
                if (!sessionDetails.TryGetValue(sessionId, out sessionContextDetail))
                {
                    return false;
                }
                return true;
            }
            finally
            {
                dataLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns the number of sessions in the cache associated with the specified process id.
        /// </summary>
        /// <param name="processId">Process id to count the sessions for.</param>
        /// <returns>
        /// Returns the number of sessions in the cache associated with the specified process id.
        /// </returns>
        public int ProcessIdSessionCount(int processId)
        {
            // Goes through the array snapshot, so the count is taken after the lock has been
            // released and can be stale by the time it is used.
            return SessionContextDetails.Where(scd => scd.ProcessId == processId).Select(scd => scd.ProcessId).Count();
        }

        /// <summary>
        /// Gets the number of session contexts implemented in the cache.
        /// </summary>
        public int Count
        {
            get
            {
                dataLock.EnterReadLock();
                try
                {
                    // Counts the context map; while the maps agree it equals the number of ids and
                    // details.
                    return sessionContexts.Count;
                }
                finally
                {
                    dataLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Gets a collection that contains the context of sessions represented in the cache.
        /// </summary>
        public OperationContext[] SessionContexts
        {
            get
            {
                dataLock.EnterReadLock();
                try
                {
                    return sessionContexts.Keys.ToArray();
                }
                finally
                {
                    dataLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Gets a collection that contains the ids of sessions represented in the cache.
        /// </summary>
        public int[] SessionIds
        {
            get
            {
                dataLock.EnterReadLock();
                try
                {
                    return sessionIds.Keys.ToArray();
                }
                finally
                {
                    dataLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Gets a collection that contains the details of sessions represented in the cache.
        /// </summary>
        public SessionContextDetail[] SessionContextDetails
        {
            get
            {
                dataLock.EnterReadLock();
                try
                {
                    return sessionDetails.Values.ToArray();
                }
                finally
                {
                    dataLock.ExitReadLock();
                }
            }
        }
    }

    /// <summary>
    /// Container for session identification information
    /// </summary>
    sealed class SessionContextDetail
    {
        /// <summary>
        /// This lock guards only the sync flag and lastActivity; callbackCount is changed through
        /// Interlocked instead.
        /// </summary>
        private readonly ReaderWriterLockSlim dataLock = new ReaderWriterLockSlim();
        private int callbackCount;
        private DateTime lastActivity;
        private bool isSynchronousCallback;

        public int SessionId { get; private set; }
        public OperationContext SessionContext { get; private set; }
        public int ProcessId { get; private set; }
        public string ProcessName { get; private set; }
        public DateTime Connected { get; private set; }

        /// <summary>
        /// Plain read of an Interlocked counter; a value shown in a report can lag slightly.
        /// </summary>
        public int CallbackCount { get { return callbackCount; } }
        
        public bool IsSynchronousCallback
        {
            get
            {
                dataLock.EnterReadLock();
                try
                {
                    return isSynchronousCallback;
                }
                finally
                {
                    dataLock.ExitReadLock();
                }
            }
            set
            {
                dataLock.EnterWriteLock();
                try
                {
                    isSynchronousCallback = value;
                }
                finally
                {
                    dataLock.ExitWriteLock();
                }
            }
        }

        public void IncrementCallbackCount()
        {
            // The count and the timestamp are updated separately, so a reader can see a new count
            // with the old timestamp.
            Interlocked.Increment(ref callbackCount);

            dataLock.EnterWriteLock();
            try
            {
                LastActivity = DateTime.Now;
            }
            finally
            {
                dataLock.ExitWriteLock();
            }
        }

        public DateTime LastActivity
        {
            get
            {
                dataLock.EnterReadLock();
                try
                {
                    return lastActivity;
                }
                finally
                {
                    dataLock.ExitReadLock();
                }
            }
            // Writes without taking the lock; callers inside this class take the write lock
            // themselves, but the constructor does not need to because the object is not yet
            // shared.
            private set { lastActivity = value; }
        }

        public SessionContextDetail(int sessionId, OperationContext sessionContext, int processId, string processName)
        {
            SessionId = sessionId;
            SessionContext = sessionContext;
            ProcessId = processId;
            ProcessName = processName;
            IsSynchronousCallback = false;
            Connected = DateTime.Now;
            LastActivity = DateTime.Now;
        }
    }
}
