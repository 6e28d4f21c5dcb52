/*
 * Wraps a WPF Dispatcher so the program can start named dispatcher threads, reach each dispatcher
 * through one shared wrapper, and shut the threads it started down together. Create starts an STA
 * thread whose DispatchProc stores a wrapper marked as created in the static map, then releases
 * the creating thread, which has been pumping a nested frame until then. The implicit conversions
 * move between Dispatcher and DispatcherEx, adding a wrapper marked as not created for any
 * dispatcher first seen there. ShutdownAll posts shutdown to every created dispatcher still
 * running and waits only for the foreground ones. Most other members forward to the wrapped
 * dispatcher or to static Dispatcher methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using sydeTix.Logger;

namespace sydeTix.Presentation.Threading
{
    public class DispatcherEx
    {
        /// <summary>
        /// True only for wrappers stored by DispatchProc for threads started by Create. ShutdownAll
        /// shuts down only these.
        /// </summary>
        private readonly bool _isCreated;
        /// <summary>
        /// Read once from the thread's IsBackground at construction; a later change to the thread
        /// is not reflected. ShutdownAll waits only for dispatchers where this is true.
        /// </summary>
        private readonly bool _isForeground;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// One wrapper per Dispatcher, shared by every thread. Entries are added both on new
        /// dispatcher threads and by callers' conversions, under a lock on the map, and are never removed.
        /// </summary>
        private static readonly Dictionary<Dispatcher, DispatcherEx> _exMap = new Dictionary<Dispatcher, DispatcherEx>();
        /// <summary>
        /// Private, so wrappers come only from DispatchProc and the Dispatcher conversion, which
        /// keep one per dispatcher in _exMap.
        /// </summary>
        private DispatcherEx(Dispatcher dispatcher, bool isCreated)
        {
            _dispatcher = dispatcher;
            _isCreated = isCreated;
            _isForeground = !dispatcher.Thread.IsBackground;
        }    
        // 
        // Events and Properties
        //
        public event EventHandler ShutdownFinished
        {
            // All four events add and remove handlers directly on the wrapped Dispatcher, so the
            // wrapper keeps no handler list of its own.
            add { _dispatcher.ShutdownFinished += value; }
            remove { _dispatcher.ShutdownFinished -= value; }
        }

        public event EventHandler ShutdownStarted
        {
            add { _dispatcher.ShutdownStarted += value; }
            remove { _dispatcher.ShutdownStarted -= value; }
        }
        public event DispatcherUnhandledExceptionEventHandler UnhandledException
        {
            add { _dispatcher.UnhandledException += value; }
            remove { _dispatcher.UnhandledException -= value; }
        }

        public event DispatcherUnhandledExceptionFilterEventHandler UnhandledExceptionFilter
        {
            add { _dispatcher.UnhandledExceptionFilter += value; }
            remove { _dispatcher.UnhandledExceptionFilter -= value; }
        }

        /// <summary>
        /// Although an instance member, this returns the wrapper for the calling thread's
        /// dispatcher, not this instance. Dispatcher.CurrentDispatcher creates a dispatcher for a
        /// thread that has none, and such a wrapper has IsCreated false.
        /// </summary>
        public DispatcherEx CurrentDispatcher { get { return (DispatcherEx)Dispatcher.CurrentDispatcher; } }
        public DispatcherHooks Hooks { get { return _dispatcher.Hooks; } }
        public bool HasShutdownFinished { get { return _dispatcher.HasShutdownFinished; } }
        public bool HasShutdownStarted { get { return _dispatcher.HasShutdownStarted; } }
        public bool IsCreated { get { return _isCreated; } }
        public bool IsForeground { get { return _isForeground; } }
        public System.Threading.Thread Thread { get { return _dispatcher.Thread; } }

        /// <summary>
        /// Starts a named STA thread running its own dispatcher loop and returns that dispatcher's
        /// wrapper. The thread is background unless isForeground is true, so by default it does not
        /// keep the process alive.
        /// </summary>
        public static DispatcherEx Create( string threadName, bool isForeground = false )
        {
            // The calling thread pumps this frame until DispatchProc has stored the wrapper and
            // cleared Continue. Without that wait, Dispatcher.FromThread could run before the new
            // thread has a dispatcher and return null.
            DispatcherFrame frame = new DispatcherFrame();

            System.Threading.Thread thread = ManagedThread.CreateThread(threadName, new System.Threading.ParameterizedThreadStart(DispatchProc));
            thread.IsBackground = !isForeground;
            // SetApartmentState must be called before Start, and WPF UI objects require an STA
            // thread.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start(frame);
            // Returns only after DispatchProc clears frame.Continue; meanwhile the calling
            // thread's own dispatcher keeps processing its queue.
            Dispatcher.PushFrame(frame);
            
            // The conversion finds the wrapper DispatchProc stored, so the result has IsCreated
            // true.
            return (DispatcherEx)Dispatcher.FromThread(thread);
        }
        
        private static void DispatchProc(object param)
        {
            // Runs on the new thread. Dispatcher.CurrentDispatcher creates the thread's
            // dispatcher, and the wrapper is stored under the map lock before the creator is
            // released. Dispatcher.Run then processes the queue until that dispatcher shuts down.
            DispatcherFrame pFrame = (DispatcherFrame)param;
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            lock (_exMap)
            {
                _exMap[dispatcher] = new DispatcherEx(dispatcher, true);
            }
            // Ends the PushFrame in Create.
            pFrame.Continue = false;
            Dispatcher.Run();
        }

        /// <summary>
        /// Lets a DispatcherEx be passed wherever a Dispatcher is expected.
        /// </summary>
        public static implicit operator Dispatcher(DispatcherEx dispatcherEx)
        {
            return dispatcherEx._dispatcher;
        }

        public static implicit operator DispatcherEx(Dispatcher dispatcher)
        {
           // Returns the single stored wrapper for a dispatcher, creating one with IsCreated false
           // on first sight. A null dispatcher skips the lookup and yields null.
           DispatcherEx dispatcherEx = null;
           lock (_exMap)
           {
               if( dispatcher != null && _exMap.TryGetValue(dispatcher, out dispatcherEx) == false )
               {
                    _exMap[dispatcher] = dispatcherEx = new DispatcherEx(dispatcher, false);
               }
           }
            
           return dispatcherEx;
        }
        public DispatcherEx FromThread(System.Threading.Thread thread)
        {
            // Ignores this instance. When the thread has no dispatcher, Dispatcher.FromThread
            // returns null and the conversion passes null through.
            return (DispatcherEx)Dispatcher.FromThread(thread);
        }

        public override string ToString()
        {
            // Uses the thread name when one is set, otherwise the default type name.
            return Thread.Name ?? base.ToString();
        }

        public bool CheckAccess() { return _dispatcher.CheckAccess(); }


        //
        // Methods
        //
        [DebuggerNonUserCode] 
        public void VerifyAccess()
        {
            // Off the dispatcher's thread, this reports through Logic.Fail with the owning
            // thread's name, then calls Dispatcher.VerifyAccess, which throws
            // InvalidOperationException. On the right thread nothing happens.
            if (_dispatcher.CheckAccess() == false)
            {
                Logic.Fail("Must be called on thread '{0}", _dispatcher.Thread.Name);
                _dispatcher.VerifyAccess();
            }
        }

        /// <summary>
        /// Shuts down every dispatcher started through Create that has not finished. It blocks the
        /// caller only until each foreground one has raised ShutdownFinished; background ones are
        /// just sent the request. Wrappers made by the conversion operator are never shut down
        /// here.
        /// </summary>
        public static void ShutdownAll()
        {
            if( _exMap.Count > 0 )
            {
                //
                // This method helps us to ensure that we do a graceful exit (here we wait for any caught exceptions)
                //
            
                // Delay for a short fixed time to allow any late-binding events to complete
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.1));
                    
                // The count is taken before the loop from the same list of unfinished dispatchers
                // that the loop walks; one that finishes later is still reported by the check below.
                List<DispatcherEx> created;
                lock (_exMap)
                {
                    // Snapshot taken under the lock so the walk below is not disturbed by threads
                    // adding entries.
                    created = _exMap.Values.Where(o => o.IsCreated && o.HasShutdownFinished == false).ToList();
                }
                // Example: three unfinished created dispatchers, two of them foreground, give
                // foregroundCount 2. The frame then ends once both foreground ones have been
                // recorded.
                int foregroundCount = created.Count(o => o.IsForeground);
                // Used as a set of finished foreground wrappers; the value is unused, so a
                // dispatcher recorded twice still counts once.
                Dictionary<DispatcherEx, object> foreground = new Dictionary<DispatcherEx, object>();
                DispatcherFrame frame = new DispatcherFrame();
                EventHandler handler = null;
                
                foreach( DispatcherEx dispatcher in created )
                {
                    if( dispatcher.IsForeground )
                    {
                        if (handler == null)
                        {
                            // Only one handler is built; it takes the dispatcher from the event's
                            // sender, so each ShutdownFinished records its own key.
                            handler = (sender, e) => UpdateShutdownFrame(foregroundCount, foreground, frame, (Dispatcher)sender);
                        }
                        // Subscribed before HasShutdownFinished is checked, so a dispatcher
                        // finishing between the two steps is still recorded by the handler.
                        dispatcher.ShutdownFinished += handler;

                        // Covers a dispatcher that finished after the snapshot but before the
                        // handler was attached, whose event has already fired.
                        if (dispatcher.HasShutdownFinished)
                        {
                            UpdateShutdownFrame(foregroundCount, foreground, frame, dispatcher);
                        }
                    }
                    // Shutdown is requested only after the handler is attached, so
                    // ShutdownFinished cannot be missed. Send is the highest priority, placing the
                    // request ahead of queued work.
                    dispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
                }
                
                if( foregroundCount > 0  )
                {
                    // Blocks while pumping the caller's dispatcher until UpdateShutdownFrame
                    // clears Continue. With no foreground dispatchers there is nothing to wait
                    // for.
                    Dispatcher.PushFrame(frame);
                }
            }
        }

        public void BeginInvokeShutdown(DispatcherPriority priority) { _dispatcher.BeginInvokeShutdown(priority); }
        public void InvokeShutdown() { _dispatcher.InvokeShutdown(); }

        private static void UpdateShutdownFrame(int foregroundCount, Dictionary<DispatcherEx, object> foreground, DispatcherFrame frame, DispatcherEx dispatcher)
        {
            // Runs on each finishing dispatcher's thread through the handler, or on the caller's
            // thread, so the set is locked. The handler passes a Dispatcher, which the implicit
            // conversion maps back to its stored wrapper, so keys match those recorded directly.
            lock (foreground)
            {
                foreground[dispatcher] = null;
                // Equality is reached only once every foreground dispatcher in the snapshot has
                // been recorded.
                if (foreground.Count == foregroundCount)
                {
                    frame.Continue = false;
                }
            }
        }

        /// <summary>
        /// Processing resumes when the returned value is disposed.
        /// </summary>
        public DispatcherProcessingDisabled DisableProcessing() { return _dispatcher.DisableProcessing(); }
        /// <summary>
        /// PushFrame, ExitAllFrames and Run are static Dispatcher calls, so they act on the calling
        /// thread's dispatcher, not the wrapped one. ValidatePriority only checks its argument.
        /// </summary>
        public void PushFrame(DispatcherFrame frame) { Dispatcher.PushFrame(frame); }
        public void ExitAllFrames() { Dispatcher.ExitAllFrames(); }
        public void Run() { Dispatcher.Run(); }
        public void ValidatePriority(DispatcherPriority priority, string parameterName) { Dispatcher.ValidatePriority(priority, parameterName); }

        public DispatcherOperation BeginInvoke(Action method)
        {
            // Parameterless delegates go through the delegate-plus-arguments overload with an
            // empty array. The overloads without a priority queue the work at Normal priority.
            return _dispatcher.BeginInvoke(method, new object[0]);
        }

        public DispatcherOperation BeginInvoke<T1>(Action<T1> method, T1 arg1)
        {
            return _dispatcher.BeginInvoke(method, arg1);
        }

        public DispatcherOperation BeginInvoke<T1,T2>(Action<T1,T2> method, T1 arg1, T2 arg2)
        {
            return _dispatcher.BeginInvoke(method, arg1, arg2);
        }

        public DispatcherOperation BeginInvoke<T1,T2,T3>(Action<T1,T2,T3> method, T1 arg1, T2 arg2, T3 arg3)
        {
            return _dispatcher.BeginInvoke(method, arg1, arg2, arg3);
        }

        public DispatcherOperation BeginInvoke<T1,T2,T3,T4>(Action<T1,T2,T3,T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            return _dispatcher.BeginInvoke(method, arg1, arg2, arg3, arg4);
        }

        /// <summary>
        /// Overloads taking a priority pass it straight to the dispatcher along with the delegate
        /// and arguments.
        /// </summary>
        public DispatcherOperation BeginInvoke(DispatcherPriority priority, Action method)
        {
            return _dispatcher.BeginInvoke(priority, method);
        }

        public DispatcherOperation BeginInvoke<T1>(DispatcherPriority priority, Action<T1> method, T1 arg1)
        {
            return _dispatcher.BeginInvoke(priority, method, arg1);
        }

        public DispatcherOperation BeginInvoke<T1,T2>(DispatcherPriority priority, Action<T1,T2> method, T1 arg1, T2 arg2)
        {
            return _dispatcher.BeginInvoke(priority, method, arg1, arg2);
        }

        public DispatcherOperation BeginInvoke<T1,T2,T3>(DispatcherPriority priority, Action<T1,T2,T3> method, T1 arg1, T2 arg2, T3 arg3)
        {
            return _dispatcher.BeginInvoke(priority, method, arg1, arg2, arg3);
        }

        public DispatcherOperation BeginInvoke<T1,T2,T3,T4>(DispatcherPriority priority, Action<T1,T2,T3,T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            return _dispatcher.BeginInvoke(priority, method, arg1, arg2, arg3, arg4);
        }

        public DispatcherOperation BeginInvoke<TResult>(Func<TResult> method)
        {
            // The Func overloads return the operation; the method's result is available from it
            // once the method has run.
            return _dispatcher.BeginInvoke(method, new object[0]);
        }

        public DispatcherOperation BeginInvoke<T1,TResult>(Func<T1,TResult> method, T1 arg1)
        {
            return _dispatcher.BeginInvoke(method, arg1);
        }

        public DispatcherOperation BeginInvoke<T1,T2,TResult>(Func<T1,T2,TResult> method, T1 arg1, T2 arg2)
        {
            return _dispatcher.BeginInvoke(method, arg1, arg2);
        }

        public DispatcherOperation BeginInvoke<T1,T2,T3,TResult>(Func<T1,T2,T3,TResult> method, T1 arg1, T2 arg2, T3 arg3)
        {
            return _dispatcher.BeginInvoke(method, arg1, arg2, arg3);
        }

        public DispatcherOperation BeginInvoke<T1,T2,T3,T4,TResult>(Func<T1,T2,T3,T4,TResult> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            return _dispatcher.BeginInvoke(method, arg1, arg2, arg3, arg4);
        }

        public DispatcherOperation BeginInvoke<TResult>(DispatcherPriority priority, Func<TResult> method)
        {
            return _dispatcher.BeginInvoke(priority, method);
        }

        public DispatcherOperation BeginInvoke<T1,TResult>(DispatcherPriority priority, Func<T1,TResult> method, T1 arg1)
        {
            return _dispatcher.BeginInvoke(priority, method, arg1);
        }

        public DispatcherOperation BeginInvoke<T1,T2,TResult>(DispatcherPriority priority, Func<T1,T2,TResult> method, T1 arg1, T2 arg2)
        {
            return _dispatcher.BeginInvoke(priority, method, arg1, arg2);
        }

        public DispatcherOperation BeginInvoke<T1,T2,T3,TResult>(DispatcherPriority priority, Func<T1,T2,T3,TResult> method, T1 arg1, T2 arg2, T3 arg3)
        {
            return _dispatcher.BeginInvoke(priority, method, arg1, arg2, arg3);
        }

        public DispatcherOperation BeginInvoke<T1,T2,T3,T4,TResult>(DispatcherPriority priority, Func<T1,T2,T3,T4,TResult> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            return _dispatcher.BeginInvoke(priority, method, arg1, arg2, arg3, arg4);
        }

        public void Invoke(Action method)
        {
            // Invoke blocks the caller until the method has run on the dispatcher's thread.
            _dispatcher.Invoke(method, new object[0]);
        }

        public void Invoke<T1>(Action<T1> method, T1 arg1)
        {
            _dispatcher.Invoke(method, arg1);
        }

        public void Invoke<T1,T2>(Action<T1,T2> method, T1 arg1, T2 arg2)
        {
            _dispatcher.Invoke(method, arg1, arg2);
        }

        public void Invoke<T1,T2,T3>(Action<T1,T2,T3> method, T1 arg1, T2 arg2, T3 arg3)
        {
            _dispatcher.Invoke(method, arg1, arg2, arg3);
        }

        public void Invoke<T1,T2,T3,T4>(Action<T1,T2,T3,T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            _dispatcher.Invoke(method, arg1, arg2, arg3, arg4);
        }

        public void Invoke(DispatcherPriority priority, Action method)
        {
            _dispatcher.Invoke(priority, method);
        }

        public void Invoke<T1>(DispatcherPriority priority, Action<T1> method, T1 arg1)
        {
            _dispatcher.Invoke(priority, method, arg1);
        }

        public void Invoke<T1,T2>(DispatcherPriority priority, Action<T1,T2> method, T1 arg1, T2 arg2)
        {
            _dispatcher.Invoke(priority, method, arg1, arg2);
        }

        public void Invoke<T1,T2,T3>(DispatcherPriority priority, Action<T1,T2,T3> method, T1 arg1, T2 arg2, T3 arg3)
        {
            _dispatcher.Invoke(priority, method, arg1, arg2, arg3);
        }

        public void Invoke<T1,T2,T3,T4>(DispatcherPriority priority, Action<T1,T2,T3,T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            _dispatcher.Invoke(priority, method, arg1, arg2, arg3, arg4);
        }

        public TResult Invoke<TResult>(Func<TResult> method)
        {
            // The result comes back as object and is cast to TResult. Exceptions thrown by the
            // method reach the caller.
            return (TResult)_dispatcher.Invoke(method, new object[0]);
        }

        public TResult Invoke<T1,TResult>(Func<T1,TResult> method, T1 arg1)
        {
            return (TResult)_dispatcher.Invoke(method, arg1);
        }

        public TResult Invoke<T1,T2,TResult>(Func<T1,T2,TResult> method, T1 arg1, T2 arg2)
        {
            return (TResult)_dispatcher.Invoke(method, arg1, arg2);
        }

        public TResult Invoke<T1,T2,T3,TResult>(Func<T1,T2,T3,TResult> method, T1 arg1, T2 arg2, T3 arg3)
        {
            return (TResult)_dispatcher.Invoke(method, arg1, arg2, arg3);
        }

        public TResult Invoke<T1,T2,T3,T4,TResult>(Func<T1,T2,T3,T4,TResult> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            return (TResult)_dispatcher.Invoke(method, arg1, arg2, arg3, arg4);
        }

        public TResult Invoke<TResult>(DispatcherPriority priority, Func<TResult> method)
        {
            // Same cast as the overloads above, with the given priority.
            return (TResult)_dispatcher.Invoke(priority, method);
        }

        public TResult Invoke<T1,TResult>(DispatcherPriority priority, Func<T1,TResult> method, T1 arg1)
        {
            return (TResult)_dispatcher.Invoke(priority, method, arg1);
        }

        public TResult Invoke<T1,T2,TResult>(DispatcherPriority priority, Func<T1,T2,TResult> method, T1 arg1, T2 arg2)
        {
            return (TResult)_dispatcher.Invoke(priority, method, arg1, arg2);
        }

        public TResult Invoke<T1,T2,T3,TResult>(DispatcherPriority priority, Func<T1,T2,T3,TResult> method, T1 arg1, T2 arg2, T3 arg3)
        {
            return (TResult)_dispatcher.Invoke(priority, method, arg1, arg2, arg3);
        }

        public TResult Invoke<T1,T2,T3,T4,TResult>(DispatcherPriority priority, Func<T1,T2,T3,T4,TResult> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            return (TResult)_dispatcher.Invoke(priority, method, arg1, arg2, arg3, arg4);
        }
    }    
} // namespace sydeTix.Presentation.Threading
