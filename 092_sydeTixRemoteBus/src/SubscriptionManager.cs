/*
 * Tracks which sessions subscribe to which bus message names, registering a name with the external
 * command processor when its first session subscribes and unregistering it when its last session
 * leaves. One map holds the subscriber list per message name and another holds each session's
 * subscription count, and Subscribe and Unsubscribe update both together under the write lock. If
 * the register or unregister command fails, the call returns false and the maps stay unchanged.
 * RemoteBusService reads subscribers when publishing and removes a session's subscriptions when it
 * is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace sydeTix.RemoteBus
{
    sealed class SubscriptionManager
    {
        private readonly ReaderWriterLockSlim dataLock = new ReaderWriterLockSlim();
        /// <summary>
        /// A message name is a key only while its list holds at least one context; the last removal
        /// deletes the key.
        /// </summary>
        private readonly Dictionary<string, List<OperationContext>> subscriptions = new Dictionary<string, List<OperationContext>>();
        /// <summary>
        /// Holds for each context the number of lists it appears in; contexts with no subscriptions
        /// have no entry, so lookups fall back to zero.
        /// </summary>
        private readonly Dictionary<OperationContext, int> subscriptionCount = new Dictionary<OperationContext, int>();
            
        /// <summary>
        /// Number of subscribers for the bus plugin
        /// </summary>
        public int SubscriberCount
        {
            get
            {
                dataLock.EnterReadLock();
                try
                {
                    return subscriptionCount.Count;
                }
                finally
                {
                    dataLock.ExitReadLock();
                }
            }
        }

        public int GetSubscriptionCount(OperationContext sessionContext)
        {
            dataLock.EnterReadLock();
            try
            {
                int subscriptions;
                if (subscriptionCount.TryGetValue(sessionContext, out subscriptions))
                {
                    return subscriptions;
                }
                return 0;
            }
            finally
            {
                dataLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns early when the count is zero, otherwise scans every message name for this
        /// context; a context in the lists for X and Y yields both names, in dictionary order.
        /// </summary>
        public string[] GetSubscriptions(OperationContext sessionContext)
        {
            if (GetSubscriptionCount(sessionContext) == 0)
            {
                return new string[0];
            }
            var subs = new List<string>();
            dataLock.EnterReadLock();
            try
            {
                foreach(var subscription in subscriptions.Keys)
                {
                    if (subscriptions[subscription].Contains(sessionContext))
                    {
                        subs.Add(subscription);
                    }
                }
                return subs.ToArray();
            }
            finally
            {
                dataLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Gets the OperationContext of each subscriber for the bus service
        /// </summary>
        public OperationContext[] GetSubscribers(string busMessage)
        {
            dataLock.EnterReadLock();
            try
            {
                List<OperationContext> sessionContexts;
                if (subscriptions.TryGetValue(busMessage, out sessionContexts))
                {
                    // Returns a copy so callers can iterate while other threads change the list.
                    return sessionContexts.ToArray();
                }
                return new OperationContext[0];
            }
            finally
            {
                dataLock.ExitReadLock();
            }
        }

        public bool IsSubscribed(OperationContext sessionContext, string busMessage)
        {
            dataLock.EnterReadLock();
            try
            {
                List<OperationContext> subscribers;
                if (subscriptions.TryGetValue(busMessage, out subscribers))
                {
                    if (subscribers.Contains(sessionContext))
                    {
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                dataLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns true at once when already subscribed, and returns false without changing
        /// anything when the name is rejected or registration fails.
        /// </summary>
        public bool Subscribe(OperationContext sessionContext, string busMessage)
        {
            bool busMessageExists = false;

            // the message name is passed on a command line, so it must be a single plain token
            if (busMessage != null && busMessage.Any(c => char.IsWhiteSpace(c) || c == '"' || c == '/'))
            {
                return false;
            }

            // Only one thread can hold the upgradeable lock, so Subscribe and Unsubscribe calls
            // run one at a time, while plain readers such as GetSubscribers proceed until the
            // write lock is taken.
            dataLock.EnterUpgradeableReadLock();
            try
            {
                if (IsSubscribed(sessionContext, busMessage))
                {
                    return true;
                }

                if (subscriptions.ContainsKey(busMessage))
                {
                    busMessageExists = true;
                }

                // Registration happens only for a name with no subscribers yet, and before the
                // maps change, so a failed command leaves no entry behind.
                if (!busMessageExists)
                {
                    // only shared locking one bus message
                    try
                    {
                        RemoteBusService.InvokeEPCmd("message /register /m " + busMessage + " sydeTix.RemoteBus.PublishMessage");
                    }
                    catch (EPCmdException) // e.g. The specified message type is not valid. (8), Registration in Progress. (2019), Message already registered (2151)
                    {
                        return false;
                    }
                }

                dataLock.EnterWriteLock();
                try
                {
                    // double checked read and write locks see result of first read also
                    if (!busMessageExists)
                    {
                        subscriptions.Add(busMessage, new List<OperationContext>());
                    }
                    // Example: A subscribes to X, creating the list [A] with A's count at 1; B
                    // then subscribes without a new register command, giving [A, B].
                    var subscribers = subscriptions[busMessage];
                    if (!subscribers.Contains(sessionContext))
                    {
                        subscribers.Add(sessionContext);
                        if (!subscriptionCount.ContainsKey(sessionContext))
                        {
                            subscriptionCount.Add(sessionContext, 1);
                        }
                        else
                        {
                            subscriptionCount[sessionContext]++;
                        }
                    }
                }
                finally
                {
                    dataLock.ExitWriteLock();
                }
                return true; // subscription failure is specified by EPCmd method exceptions
            }
            finally
            {
                dataLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Returns true when the context is not subscribed, and false, with nothing removed, when
        /// the last subscriber's unregister command fails.
        /// </summary>
        public bool Unsubscribe(OperationContext sessionContext, string busMessage)
        {
            dataLock.EnterUpgradeableReadLock();
            try
            {
                if (!IsSubscribed(sessionContext, busMessage))
                {
                    return true;
                }

                var subscribers = subscriptions[busMessage];

                // Unregistering happens only when this context is the sole subscriber; continuing
                // the example, A leaving [A, B] sends no command, and B then leaving [B] does.
                if (subscribers.Count == 1)
                {
                    // only shared lock on last group member
                    try
                    {
                        RemoteBusService.InvokeEPCmd("message /unregister " + busMessage + " sydeTix.RemoteBus.PublishMessage");
                    }
                    catch (EPCmdException) // e.g. The specified message type is not valid. (8), Registration in Progress. (2019), Message already registered (2151)
                    {
                        return false;
                    }
                }

                dataLock.EnterWriteLock();
                try
                {
                    subscribers.Remove(sessionContext);
                    if (subscribers.Count == 0)
                    {
                        subscriptions.Remove(busMessage);
                    }

                    // The entry exists because IsSubscribed found the context in a list, and each
                    // list membership was counted when it was added.
                    if (--subscriptionCount[sessionContext] == 0)
                    {
                        subscriptionCount.Remove(sessionContext);
                    }
                }
                finally
                {
                    dataLock.ExitWriteLock();
                }
                return true; // unsubscription failure is specified by EPCmd method exceptions
            }
            finally
            {
                dataLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Removes subscriptions one by one from a snapshot and stops at the first failure, leaving
        /// earlier removals in place and later ones untouched.
        /// </summary>
        public bool Unsubscribe(OperationContext sessionContext)
        {
            var subscriptions = GetSubscriptions(sessionContext);
            foreach (var busMessage in subscriptions)
            {
                if (!Unsubscribe(sessionContext, busMessage))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
