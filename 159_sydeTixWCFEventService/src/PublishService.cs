/*
 * Sends events to the subscribers held by SubscriptionConcierge. FireEvent copies the subscriber
 * list, skips subscribers whose metadata the filter rejects, and queues each callback on the
 * thread pool, so a slow or dead subscriber does not hold up the others. Each callback looks up
 * the method on T by name and calls it with the process id and the event. If the call fails, that
 * exact channel is removed. MobilityEventDispatchService ties this to
 * IMobilityServiceEvent.OnEvent, and IEventConciergeService declares the subscription operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;

namespace sydeTix.WCFEventService {
    public abstract class PublishService<T, U>
        where T : class
        where U : class {
        private static readonly IAppLog _log = new AppLog("", true);
        internal static void FireEvent(string methodName, Func<U, bool> shouldSkipCallback, object arg) {
            var subscriberList = SubscriptionConcierge<T, U>.GetSubscriberList();
            foreach (var subscriberPair in subscriberList) {
                // A null filter sends the event to everyone. With EventService's filter, a
                // subscriber is skipped when its type list is non-null and no type in it matches
                // the event, so null metadata gets all events and an empty list gets none.
                if (shouldSkipCallback == null || !shouldSkipCallback(subscriberPair.Value.Metadata))
                    Publish(subscriberPair.Key, subscriberPair.Value.Subscriber, false, methodName, subscriberPair.Key, arg);
            }
        }

        /// <summary>
        /// When closeSubscriber is true, the channel is disposed after the call; FireEvent always
        /// passes false.
        /// </summary>
        private static void Publish(int processId, T subscriber, bool closeSubscriber, string methodName, params object[] args) {
            var callBack = new WaitCallback(o => {
                  Invoke(processId, o as T, methodName, args);
                  if (closeSubscriber) {
                      var disposableCallback = o as IDisposable;
                      if (disposableCallback != null) {
                          try {
                              disposableCallback.Dispose();
                          }
                          catch { }
                      }
                  }
              });
            ThreadPool.QueueUserWorkItem(callBack, subscriber);
        }

        private static void Invoke(int processId, T subscriber, string methodName, object[] args) {
            Type type = typeof(T);
            var methodInfo = type.GetMethod(methodName);
            string methodFully = string.Format("{0}.{1}", type.Name, methodName);
            Logic.Assert(methodInfo != null, "Method {0} doesn't exist", methodFully);

            try {
                // Any failure, including a faulted channel, removes the subscriber, which must
                // subscribe again to get further events; a newer subscription of the same process
                // stays.
                methodInfo.Invoke(subscriber, args);
            } catch (Exception ex) {
                // The args are the process id and the event, so the logged message shows both
                // through ToString.
                string invokingParams = string.Join(",", args.Select(o => o.ToString()).ToArray());
                string msg = String.Format("Invocation failure of {0}({1})", methodFully, invokingParams);
                _log.Error(msg); _log.Error(ex);
                SubscriptionConcierge<T, U>.RemoveFromSubscriberList(processId, msg, subscriber);
            }
        }
    }

    public class MobilityEventDispatchService : PublishService<IMobilityServiceEvent, List<Type>> {
        public void OnEvent(AbstractTransactionEvent args, Func<List<Type>, bool> shouldSkipCallback = null) {
            FireEvent("OnEvent", shouldSkipCallback, args);
        }
    }

    [System.ServiceModel.ServiceContract(Namespace = "http://sydeTix.WCFEventService")]
    public interface IEventConciergeService {
        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void Subscribe(int processId);

        [System.ServiceModel.OperationContract(IsOneWay = true)]
        void Unsubscribe(int processId);

        [System.ServiceModel.OperationContract(IsOneWay = false)]
        bool KeepAlive(int processId);

        [System.ServiceModel.OperationContract(IsOneWay = false)]
        int GetRefreshMode();
    }
}
