/*
 * Keeps a registry of WCF callback channels for each callback type T, keyed by client process id,
 * and pushes events to them. Subscribe and Unsubscribe run inside a WCF call and add, replace or
 * remove the caller's channel. PublishEvent takes a locked snapshot of the registry and puts the
 * subscriber's process id in front of the arguments. It then queues one delivery per subscriber on
 * the thread pool. Invoke calls the named method on T by reflection and drops the subscriber when
 * delivery throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Description;

using sydeTix.Logger;

namespace sydeTix.WCFEventService
{
    #region Process Management

    public abstract class SubscriptionConcierge<T> where T : class
    {
        #region Private Data

        /// <summary>
        /// Static in a generic class, so each closed type T has its own dictionary; it is also the
        /// lock object for every read and write.
        /// </summary>
        private static Dictionary<int, T> _subscriberDictionary = new Dictionary<int, T>(); // update for subscribers
        private static IAppLog _log = new AppLog();

        #endregion

        #region Subscription Managment

        /// <summary>
        /// Copies the dictionary under the lock, so callers can enumerate outside the lock while
        /// subscriptions change concurrently.
        /// </summary>
        internal static Dictionary<int, T>.Enumerator GetSubscriberList()
        {
            lock (_subscriberDictionary)
            {
                return new Dictionary<int, T>(_subscriberDictionary).GetEnumerator();
            }
        }

        /// <summary>
        /// With no subscriber given, the entry for processId is removed unconditionally. The
        /// removal is logged even when no entry existed.
        /// </summary>
        internal static void RemoveFromSubscriberList(int processId, String reason, T subscriber = null)
        {
            lock (_subscriberDictionary)
            {
                // Given a subscriber, only that channel goes, not a newer one of the same process.
                T current;
                if (subscriber != null && _subscriberDictionary.TryGetValue(processId, out current) && current != subscriber)
                    return;
                _subscriberDictionary.Remove(processId);
                Log(String.Format("{0} was removed. NumSubscribers={1}. Reason={2}", SubscriberCaption(processId), _subscriberDictionary.Count, reason));
            }
        }

        /// <summary>
        /// Only a new process id is added. The same channel subscribing again changes nothing and
        /// logs nothing. A different channel for a known id replaces the old one.
        /// </summary>
        public void Subscribe(int processId)
        {
            // get current client object: exists only during call
            T localSubscriber = OperationContext.Current.GetCallbackChannel<T>();
            lock (_subscriberDictionary)
            {
                if (!_subscriberDictionary.ContainsKey(processId))
                {
                    Logic.Assert(!_subscriberDictionary.ContainsValue(localSubscriber), "{0} exists under different process id", SubscriberCaption(processId));

                    _subscriberDictionary.Add(processId, localSubscriber);
                    Log(String.Format("{0} was added. NumSubscribers={1}", SubscriberCaption(processId), _subscriberDictionary.Count));
                }
                else if (_subscriberDictionary[processId] != localSubscriber)// see if we are renewing our subscription
                {
                    // the value of the key changed
                    _subscriberDictionary[processId] = localSubscriber;
                    Log(String.Format("{0} has replaced previous subscriber. NumSubscribers={1}", SubscriberCaption(processId), _subscriberDictionary.Count));
                }
            }
        }

        /// <summary>
        /// Removes by process id alone, so whatever channel is current for that id goes.
        /// </summary>
        public void Unsubscribe(int processId)
        {
            // get current client object
            T localSubscriber = OperationContext.Current.GetCallbackChannel<T>();
            RemoveFromSubscriberList(processId, "Normal Unsubscribe");
        }

        #endregion

        #region Diagnostics

        /// <summary>
        /// Builds a log caption from the live process's main module name. If the process has exited
        /// or cannot be inspected, the exception message takes the name's place.
        /// </summary>
        private static String SubscriberCaption(int processId)
        {
            String fileName = "unknown";
            try
            {
                System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(processId);
                System.Diagnostics.ProcessModule moduleMain = process.MainModule;
                fileName = moduleMain.ModuleName;
            }
            catch (Exception ex)
            {
                fileName = ex.Message;
            }

            return String.Format(" **** `Subscriber ProcessId={0}({1}:{2})", processId, fileName, typeof(T).Name);
        }

        #endregion

        private static void Log(String msg)
        {
            _log.Info(msg);
        }
    }

    #endregion

    public abstract class PublishService<T> where T : class
    {
        #region Private Data

        static IAppLog _log = new AppLog();

        #endregion

        #region Event Firing

        internal static void FireEvent(String methodName, params Object[] args)
        {
            PublishEvent(methodName, args);
        }

        // some callbacks fail due to orderly client shutdown.
        // to avoid pipe full busy wait induced stalls, offload communication to the threadpool

        internal static void PublishEvent(String methodName, params Object[] args)
        {
            // Enumerates a snapshot, so subscribers added or removed during publishing are not
            // seen until the next event.
            Dictionary<int, T>.Enumerator subscriberEnumerator = SubscriptionConcierge<T>.GetSubscriberList();
            while (subscriberEnumerator.MoveNext())
            {
                // For example, args {"a", 5} for process 42 becomes {42, "a", 5}. Null args
                // becomes just {42}.
                Object[] args1 = new Object[args == null ? 1 : args.Length + 1];	// +1 because we add processId as first param
                args1[0] = subscriberEnumerator.Current.Key;

                if (args != null)
                    Array.Copy(args, 0, args1, 1, args.Length);

                KeyValuePair<int, T> keyValuePair = subscriberEnumerator.Current;
                Publish(keyValuePair.Key, subscriberEnumerator.Current.Value, false, methodName, args1);
            }
        }

        /// <summary>
        /// Returns before delivery happens. Each callback runs later on a pool thread, so no order
        /// between subscribers is kept. With closeSubscriber set, the subscriber is disposed after
        /// the call on that same thread.
        /// </summary>
        internal static void Publish(int processId, T subscriber, bool closeSubscriber, String methodName, params Object[] args)
        {
            WaitCallback fire = delegate(Object localSubscriber)
            {
                Invoke(processId, localSubscriber as T, methodName, args);
                if (closeSubscriber)
                {
        	        IDisposable disposable = subscriber as IDisposable;
			        if (disposable != null)
				        disposable.Dispose();		// throws pipe full if subscriber is a channel
                }
            };

            Action<T> act = delegate(T localSubscriber)
            {
                ThreadPool.QueueUserWorkItem(fire, localSubscriber);
            };

            act(subscriber);
        }

        internal static void Invoke(int processId, T subscriber, string methodName, object[] args)
        {
            Type celType = typeof(T);
            // Looks the method up by name only, so the argument array must match that method's
            // parameters, process id first.
            System.Reflection.MethodInfo method = celType.GetMethod(methodName);

            String methodCaption = String.Format("{0}.{1}", celType.Name, methodName);
            Logic.Assert(method != null, "Method {0} doesn't exist", methodCaption);
            try
            {
                method.Invoke(subscriber, args);
            }
            catch (Exception ex)
            {
                // Null arguments are skipped and each value gets a trailing comma, e.g. {42, "x",
                // null} gives "42,x,".
                String argStr = String.Empty;
                if (args.Length > 0)
                {
                    foreach (Object a in args)
                    {
                        if (a != null)
                        {
                            argStr += a;
                            argStr += ",";
                        }
                    }
                }

                String error = String.Format("Invocation failure of {0}({1})", methodCaption, argStr);

                _log.Error(error);
                _log.Error(ex);

                // Any failed delivery drops the subscriber, so a client that stops answering stops
                // receiving events until it subscribes again; a newer subscription of the same
                // process stays.
                SubscriptionConcierge<T>.RemoveFromSubscriberList(processId, error, subscriber);
            }
        }
        #endregion
    }
}
