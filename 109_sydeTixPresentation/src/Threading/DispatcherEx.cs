/*
 * Wraps a WPF Dispatcher so that each dispatcher has one wrapper kept in a static map, and adds
 * starting and stopping of extra dispatcher threads. Create starts an STA thread and pumps the
 * caller's thread in a nested frame until the new thread has registered its wrapper as created,
 * then returns that wrapper. The implicit conversion from Dispatcher finds or adds wrappers for
 * any other dispatcher. ShutdownAll takes the created, unfinished wrappers from the map, asks each
 * to shut down, and waits only for the foreground ones. Most other members forward to the wrapped
 * dispatcher; some call static Dispatcher methods instead.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using sydeTix.Logger;
using System.Linq;
using System.Diagnostics;

namespace sydeTix.Presentation.Threading {
    public class DispatcherEx {
        /// <summary>
        /// Shared by every thread under a lock on the map; entries are added from new dispatcher
        /// threads and from the implicit conversion, and are never removed.
        /// </summary>
        private static readonly Dictionary<Dispatcher, DispatcherEx> _exMap = new Dictionary<Dispatcher, DispatcherEx>();
        readonly Dispatcher _dispatcher;
        /// <summary>
        /// True only for wrappers built in DispatchProc, that is for threads started by Create;
        /// ShutdownAll acts only on these.
        /// </summary>
        readonly bool _isCreated;
        /// <summary>
        /// Fixed at construction from the thread's IsBackground; Create sets IsBackground before
        /// Start, so the value read in DispatchProc matches its isForeground argument.
        /// </summary>
        readonly bool _isForeground;
        DispatcherEx(Dispatcher dispatcher, bool isCreated) {
            _dispatcher = dispatcher;
            _isCreated = isCreated;
            _isForeground = !dispatcher.Thread.IsBackground;
        }
        /// <summary>
        /// The events pass add and remove straight to the wrapped dispatcher, so handlers are held
        /// by the WPF object and not by this wrapper.
        /// </summary>
        public event EventHandler ShutdownFinished {
            add { _dispatcher.ShutdownFinished += value; }
            remove { _dispatcher.ShutdownFinished -= value; }
        }
        public event EventHandler ShutdownStarted {
            add { _dispatcher.ShutdownStarted += value; }
            remove { _dispatcher.ShutdownStarted -= value; }
        }
        public event DispatcherUnhandledExceptionEventHandler UnhandledException {
            add { _dispatcher.UnhandledException += value; }
            remove { _dispatcher.UnhandledException -= value; }
        }
        public event DispatcherUnhandledExceptionFilterEventHandler UnhandledExceptionFilter {
            add { _dispatcher.UnhandledExceptionFilter += value; }
            remove { _dispatcher.UnhandledExceptionFilter -= value; }
        }
        /// <summary>
        /// Returns the calling thread's dispatcher, not this instance's, so the result does not
        /// depend on which wrapper is used; the implicit conversion adds a wrapper with IsCreated
        /// false if that dispatcher has none yet.
        /// </summary>
        public DispatcherEx CurrentDispatcher { get { return Dispatcher.CurrentDispatcher; } }
        public DispatcherHooks Hooks { get { return _dispatcher.Hooks; } }
        public bool HasShutdownFinished { get { return _dispatcher.HasShutdownFinished; } }
        public bool HasShutdownStarted { get { return _dispatcher.HasShutdownStarted; } }
        public bool IsCreated { get { return _isCreated; } }
        public bool IsForeground { get { return _isForeground; } }
        public Thread Thread { get { return _dispatcher.Thread; } }
        /// <summary>
        /// Runs on the caller's thread: it starts a named STA thread on DispatchProc with the frame
        /// as its argument, then pumps the caller's own dispatcher in that frame until DispatchProc
        /// clears Continue, so work already queued on the caller's thread can run meanwhile. When
        /// PushFrame returns, the new dispatcher's created wrapper is already in the map, and the
        /// implicit conversion on the return value finds it instead of adding one with IsCreated
        /// false.
        /// </summary>
        public static DispatcherEx Create(string threadName, bool isForeground = false) {
            var frame = new DispatcherFrame();
            var thread = ManagedThread.CreateThread(threadName, DispatchProc);
            thread.IsBackground = !isForeground;
            // Set before Start, because a thread's apartment state can't be changed once it is
            // running.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start(frame);
            Dispatcher.PushFrame(frame);
            return Dispatcher.FromThread(thread);
        }
        /// <summary>
        /// Body of the thread started by Create. Dispatcher.CurrentDispatcher creates the new
        /// thread's dispatcher. The wrapper is stored under the lock before frame.Continue is
        /// cleared, which is the order Create depends on. Dispatcher.Run then keeps the thread
        /// processing work until the dispatcher shuts down.
        /// </summary>
        static void DispatchProc(object param) {
            var frame = (DispatcherFrame)param;
            var dispatcher = Dispatcher.CurrentDispatcher;
            lock(_exMap) _exMap[dispatcher] = new DispatcherEx(dispatcher, true);
            frame.Continue = false;
            Dispatcher.Run();
        }
        /// <summary>
        /// Lets a wrapper be passed wherever a Dispatcher is expected.
        /// </summary>
        public static implicit operator Dispatcher(DispatcherEx dispatcherEx) {
            return dispatcherEx._dispatcher;
        }
        /// <summary>
        /// Null maps to null. Otherwise the stored wrapper is returned, or a new one with IsCreated
        /// false is added. The lookup and the insert share one lock, so two threads converting the
        /// same dispatcher get the same wrapper.
        /// </summary>
        public static implicit operator DispatcherEx(Dispatcher dispatcher) {
            DispatcherEx dispatcherEx = null;
            lock(_exMap) if(dispatcher != null && !_exMap.TryGetValue(dispatcher, out dispatcherEx)) _exMap[dispatcher] = dispatcherEx = new DispatcherEx(dispatcher, false);
            return dispatcherEx;
        }
        /// <summary>
        /// An instance method whose result depends only on the argument; a thread with no
        /// dispatcher gives null, which the conversion passes through as null.
        /// </summary>
        public DispatcherEx FromThread(Thread thread) {
            return Dispatcher.FromThread(thread);
        }
        public override string ToString() {
            // Falls back to the default type name when the thread has no name.
            return Thread.Name ?? base.ToString();
        }
        public bool CheckAccess() {
            return _dispatcher.CheckAccess();
        }
        [DebuggerNonUserCode]
        public void VerifyAccess() {
            if (!_dispatcher.CheckAccess()) {
                Logic.Fail("Must be called on thread '{0}", _dispatcher.Thread.Name);
                _dispatcher.VerifyAccess();
            }
        }
        /// <summary>
        /// Stops every dispatcher started by Create that has not finished; wrappers made by the
        /// conversion are left alone. Each gets BeginInvokeShutdown at Send priority. Background
        /// ones are not waited for, while the calling thread pumps a nested frame until every
        /// foreground one has raised ShutdownFinished. For example, with three created dispatchers
        /// of which two are foreground, foregroundCount is 2, and the frame ends once the set holds
        /// both of them.
        /// </summary>
        public static void ShutdownAll() {
            if(_exMap.Count == 0) return;
            Thread.Sleep(TimeSpan.FromSeconds(0.1));
            // Counted from the same list of unfinished created dispatchers that the loop walks.
            List<DispatcherEx> created;
            lock(_exMap) created = _exMap.Values.Where(o => o.IsCreated && !o.HasShutdownFinished).ToList();
            var foregroundCount = created.Count(o => o.IsForeground);
            var foreground = new Dictionary<DispatcherEx, object>();
            var frame = new DispatcherFrame();
            foreach(var dispatcher in created) {
                if(dispatcher.IsForeground) {
                    var tmp = dispatcher;
                    tmp.ShutdownFinished += (sender, e) => UpdateShutdownFrame(foregroundCount, foreground, frame, tmp);
                    // Covers a dispatcher that finished between the snapshot and the subscription
                    // and so may already have raised its event; if both this call and the handler
                    // run, the dictionary key makes the second one count nothing.
                    if(dispatcher.HasShutdownFinished) UpdateShutdownFrame(foregroundCount, foreground, frame, dispatcher);
                }
                dispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
            }
            // Only foreground dispatchers can clear the frame, so it is pushed only when there is
            // at least one; otherwise nothing would ever set Continue to false.
            if(foregroundCount > 0
                ) Dispatcher.PushFrame(frame);
        }
        public void BeginInvokeShutdown(DispatcherPriority priority) {
            _dispatcher.BeginInvokeShutdown(priority);
        }
        public void InvokeShutdown() {
            _dispatcher.InvokeShutdown();
        }
        /// <summary>
        /// Called from the caller's loop or, through the event, on a finishing dispatcher's own
        /// thread, hence the lock. The dictionary serves as a set, so repeated reports for one
        /// dispatcher count once, and Continue is cleared when the count reaches foregroundCount.
        /// </summary>
        static void UpdateShutdownFrame(int foregroundCount, Dictionary<DispatcherEx, object> foreground, DispatcherFrame frame, DispatcherEx dispatcher) {
            lock(foreground) {
                foreground[dispatcher] = null;
                if(foreground.Count == foregroundCount) frame.Continue = false;
            }
        }
        public DispatcherProcessingDisabled DisableProcessing() {
            return _dispatcher.DisableProcessing();
        }
        public void PushFrame(DispatcherFrame frame) {
            // PushFrame, ExitAllFrames, Run and ValidatePriority call static Dispatcher methods,
            // so they act on the calling thread's dispatcher and not on the wrapped one.
            Dispatcher.PushFrame(frame);
        }
        public void ExitAllFrames() {
            Dispatcher.ExitAllFrames();
        }
        public void Run() {
            Dispatcher.Run();
        }
        public void ValidatePriority(DispatcherPriority priority, string parameterName) {
            Dispatcher.ValidatePriority(priority, parameterName);
        }
        public DispatcherOperation BeginInvoke(Action method) {
            // Each BeginInvoke overload queues the delegate and its arguments on the wrapped
            // dispatcher, optionally at the given priority, and returns the DispatcherOperation at
            // once without waiting for the call to run.
            return _dispatcher.BeginInvoke(method);
        }
        public DispatcherOperation BeginInvoke<T1>(Action<T1> method, T1 arg1) {
            return _dispatcher.BeginInvoke(method, arg1);
        }
        public DispatcherOperation BeginInvoke<T1, T2>(Action<T1, T2> method, T1 arg1, T2 arg2) {
            return _dispatcher.BeginInvoke(method, arg1, arg2);
        }
        public DispatcherOperation BeginInvoke<T1, T2, T3>(Action<T1, T2, T3> method, T1 arg1, T2 arg2, T3 arg3) {
            return _dispatcher.BeginInvoke(method, arg1, arg2, arg3);
        }
        public DispatcherOperation BeginInvoke<T1, T2, T3, T4>(Action<T1, T2, T3, T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4) {
            return _dispatcher.BeginInvoke(method, arg1, arg2, arg3, arg4);
        }
        public DispatcherOperation BeginInvoke(DispatcherPriority priority, Action method) {
            return _dispatcher.BeginInvoke(priority, method);
        }
        public DispatcherOperation BeginInvoke<T1>(DispatcherPriority priority, Action<T1> method, T1 arg1) {
            return _dispatcher.BeginInvoke(priority, method, arg1);
        }
        public DispatcherOperation BeginInvoke<T1, T2>(DispatcherPriority priority, Action<T1, T2> method, T1 arg1, T2 arg2) {
            return _dispatcher.BeginInvoke(priority, method, arg1, arg2);
        }
        public DispatcherOperation BeginInvoke<T1, T2, T3>(DispatcherPriority priority, Action<T1, T2, T3> method, T1 arg1, T2 arg2, T3 arg3) {
            return _dispatcher.BeginInvoke(priority, method, arg1, arg2, arg3);
        }
        public DispatcherOperation BeginInvoke<T1, T2, T3, T4>(DispatcherPriority priority, Action<T1, T2, T3, T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4) {
            return _dispatcher.BeginInvoke(priority, method, arg1, arg2, arg3, arg4);
        }
        public DispatcherOperation BeginInvoke<TResult>(Func<TResult> method) {
            return _dispatcher.BeginInvoke(method);
        }
        public DispatcherOperation BeginInvoke<T1, TResult>(Func<T1, TResult> method, T1 arg1) {
            return _dispatcher.BeginInvoke(method, arg1);
        }
        public DispatcherOperation BeginInvoke<T1, T2, TResult>(Func<T1, T2, TResult> method, T1 arg1, T2 arg2) {
            return _dispatcher.BeginInvoke(method, arg1, arg2);
        }
        public DispatcherOperation BeginInvoke<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> method, T1 arg1, T2 arg2, T3 arg3) {
            return _dispatcher.BeginInvoke(method, arg1, arg2, arg3);
        }
        public DispatcherOperation BeginInvoke<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4) {
            return _dispatcher.BeginInvoke(method, arg1, arg2, arg3, arg4);
        }
        public DispatcherOperation BeginInvoke<TResult>(DispatcherPriority priority, Func<TResult> method) {
            return _dispatcher.BeginInvoke(priority, method);
        }
        public DispatcherOperation BeginInvoke<T1, TResult>(DispatcherPriority priority, Func<T1, TResult> method, T1 arg1) {
            return _dispatcher.BeginInvoke(priority, method, arg1);
        }
        public DispatcherOperation BeginInvoke<T1, T2, TResult>(DispatcherPriority priority, Func<T1, T2, TResult> method, T1 arg1, T2 arg2) {
            return _dispatcher.BeginInvoke(priority, method, arg1, arg2);
        }
        public DispatcherOperation BeginInvoke<T1, T2, T3, TResult>(DispatcherPriority priority, Func<T1, T2, T3, TResult> method, T1 arg1, T2 arg2, T3 arg3) {
            return _dispatcher.BeginInvoke(priority, method, arg1, arg2, arg3);
        }
        public DispatcherOperation BeginInvoke<T1, T2, T3, T4, TResult>(DispatcherPriority priority, Func<T1, T2, T3, T4, TResult> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4) {
            return _dispatcher.BeginInvoke(priority, method, arg1, arg2, arg3, arg4);
        }
        public void Invoke(Action method) {
            // The Invoke overloads run the delegate synchronously on the wrapped dispatcher's
            // thread; the cast to Delegate binds this call to Dispatcher.Invoke(Delegate, params
            // object[]).
            _dispatcher.Invoke((Delegate)method);
        }
        public void Invoke<T1>(Action<T1> method, T1 arg1) {
            _dispatcher.Invoke(method, arg1);
        }
        public void Invoke<T1, T2>(Action<T1, T2> method, T1 arg1, T2 arg2) {
            _dispatcher.Invoke(method, arg1, arg2);
        }
        public void Invoke<T1, T2, T3>(Action<T1, T2, T3> method, T1 arg1, T2 arg2, T3 arg3) {
            _dispatcher.Invoke(method, arg1, arg2, arg3);
        }
        public void Invoke<T1, T2, T3, T4>(Action<T1, T2, T3, T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4) {
            _dispatcher.Invoke(method, arg1, arg2, arg3, arg4);
        }
        public void Invoke(DispatcherPriority priority, Action method) {
            _dispatcher.Invoke(priority, method);
        }
        public void Invoke<T1>(DispatcherPriority priority, Action<T1> method, T1 arg1) {
            _dispatcher.Invoke(priority, method, arg1);
        }
        public void Invoke<T1, T2>(DispatcherPriority priority, Action<T1, T2> method, T1 arg1, T2 arg2) {
            _dispatcher.Invoke(priority, method, arg1, arg2);
        }
        public void Invoke<T1, T2, T3>(DispatcherPriority priority, Action<T1, T2, T3> method, T1 arg1, T2 arg2, T3 arg3) {
            _dispatcher.Invoke(priority, method, arg1, arg2, arg3);
        }
        public void Invoke<T1, T2, T3, T4>(DispatcherPriority priority, Action<T1, T2, T3, T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4) {
            _dispatcher.Invoke(priority, method, arg1, arg2, arg3, arg4);
        }
        public TResult Invoke<TResult>(Func<TResult> method) {
            // The Func forms get the delegate's result back as object and cast it to TResult.
            return (TResult)_dispatcher.Invoke((Delegate)method);
        }
        public TResult Invoke<T1, TResult>(Func<T1, TResult> method, T1 arg1) {
            return (TResult)_dispatcher.Invoke(method, arg1);
        }
        public TResult Invoke<T1, T2, TResult>(Func<T1, T2, TResult> method, T1 arg1, T2 arg2) {
            return (TResult)_dispatcher.Invoke(method, arg1, arg2);
        }
        public TResult Invoke<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> method, T1 arg1, T2 arg2, T3 arg3) {
            return (TResult)_dispatcher.Invoke(method, arg1, arg2, arg3);
        }
        public TResult Invoke<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4) {
            return (TResult)_dispatcher.Invoke(method, arg1, arg2, arg3, arg4);
        }
        public TResult Invoke<TResult>(DispatcherPriority priority, Func<TResult> method) {
            return (TResult)_dispatcher.Invoke(priority, method);
        }
        public TResult Invoke<T1, TResult>(DispatcherPriority priority, Func<T1, TResult> method, T1 arg1) {
            return (TResult)_dispatcher.Invoke(priority, method, arg1);
        }
        public TResult Invoke<T1, T2, TResult>(DispatcherPriority priority, Func<T1, T2, TResult> method, T1 arg1, T2 arg2) {
            return (TResult)_dispatcher.Invoke(priority, method, arg1, arg2);
        }
        public TResult Invoke<T1, T2, T3, TResult>(DispatcherPriority priority, Func<T1, T2, T3, TResult> method, T1 arg1, T2 arg2, T3 arg3) {
            return (TResult)_dispatcher.Invoke(priority, method, arg1, arg2, arg3);
        }
        public TResult Invoke<T1, T2, T3, T4, TResult>(DispatcherPriority priority, Func<T1, T2, T3, T4, TResult> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4) {
            return (TResult)_dispatcher.Invoke(priority, method, arg1, arg2, arg3, arg4);
        }
    }
}
