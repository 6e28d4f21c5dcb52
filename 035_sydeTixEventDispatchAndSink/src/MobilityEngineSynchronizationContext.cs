/*
 * Queues callbacks given to this context until some thread calls ProcessCallbacks, which runs them
 * in turn, taking waiting Sends before Posts. Send from any other thread blocks on its own
 * ManualResetEvent until the callback has run. It then rethrows any error wrapped in
 * TargetInvocationException. Each queue has its own lock and a count that PopNext checks first.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;

namespace sydeTix.EventDispatchAndSink
{
    public class MobilityEngineSynchronizationContext : SynchronizationContext, IDisposable
    {
        

        readonly Queue<CallbackInstance> _sendCallbacks = new Queue<CallbackInstance>();
        readonly Queue<CallbackInstance> _postCallbacks = new Queue<CallbackInstance>();
        readonly ReaderWriterLockSlim _sendCallbackLock = new ReaderWriterLockSlim();
        readonly ReaderWriterLockSlim _postCallbackLock = new ReaderWriterLockSlim();
        int _sendCallbackCount;
        int _postCallbackCount;

        public void Dispose()
        {
            _sendCallbackLock.Dispose();
            _postCallbackLock.Dispose();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // When the calling thread's current context is this instance, the callback runs
            // inline. Queuing it and waiting would block the very thread that has to process the
            // queue.
            if (Current == this) base.Send(d, state);
            else
            {
                var cb = new CallbackInstance(d, state) { Done = new ManualResetEvent(false) };

                _sendCallbackLock.EnterWriteLock();
                _sendCallbacks.Enqueue(cb);
                ++_sendCallbackCount;
                _sendCallbackLock.ExitWriteLock();

                bool waiting = true;
                while (waiting)
                {
                    // Each sent callback carries its own event, set once the callback has finished
                    // running, so every waiting sender wakes for its own callback and then checks
                    // that it has left the queue.
                    cb.Done.WaitOne();
                    _sendCallbackLock.EnterReadLock();
                    waiting = _sendCallbacks.Contains(cb);
                    _sendCallbackLock.ExitReadLock();
                }
                cb.Done.Close();
                if (cb.Error != null) throw new TargetInvocationException(cb.Error);

            }
        }

        /// <summary>
        /// Returns at once, and the callback runs on a later ProcessCallbacks call.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            _postCallbackLock.EnterWriteLock();
            _postCallbacks.Enqueue(new CallbackInstance(d, state));
            ++_postCallbackCount;
            _postCallbackLock.ExitWriteLock();

        }

        public void ProcessCallbacks()
        {
            CallbackInstance cb;
            do
            {
                // Send callbacks are taken first on every pass, so a Send queued during processing
                // runs before the remaining Posts. The loop ends once both queues are empty.
                cb = PopNext(_sendCallbacks, _sendCallbackLock, ref _sendCallbackCount) ?? PopNext(_postCallbacks, _postCallbackLock, ref _postCallbackCount);
                if (cb != null)
                {
                    try
                    {
                        cb.Callback(cb.State);
                    }
                    catch (Exception ex)
                    {
                        // An exception from a posted callback propagates out of ProcessCallbacks
                        // and leaves later callbacks queued for the next call. An exception from a
                        // sent callback is stored for the waiting sender instead.
                        if (cb.Done == null) throw;
                        cb.Error = ex;
                    }
                    finally
                    {
                        if (cb.Done != null) cb.Done.Set();
                    }
                }
            } while (cb != null);
        }

        CallbackInstance PopNext(Queue<CallbackInstance> callbacks, ReaderWriterLockSlim callbackLock, ref int callbackCount)
        {
            CallbackInstance ret = null;
            // The count is read without the lock as a quick emptiness check. It is changed only
            // while the lock is held.
            if (callbackCount > 0)
            {
                callbackLock.EnterWriteLock();
                --callbackCount;
                ret = callbacks.Dequeue();
                callbackLock.ExitWriteLock();
            }

            return ret;

        }

        class CallbackInstance
        {
            public readonly SendOrPostCallback Callback;
            public readonly Object State;
            public ManualResetEvent Done;
            public Exception Error;
            public CallbackInstance(SendOrPostCallback callback, object state)
            {
                Callback = callback;
                State = state;
            }
        }
    }
}
