using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using sydeTix.Logger;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Documents;

namespace sydeTix.UIPluginApp.ViewModel
{
    /// <summary>
    /// Base class for ViewModel
    /// </summary>
    public abstract class BaseViewModel : BaseModel, IDisposable
    {
        /// <summary>
        /// Captured once for all view models; with no WPF application it falls back to the
        /// dispatcher of the thread that first touches this class.
        /// </summary>
        static BaseViewModel()
        {
            var app = Application.Current;
            Dispatcher = (app != null) ? app.Dispatcher : Dispatcher.CurrentDispatcher;
        }

        // The dispatcher queue for the pages
        public static Dispatcher Dispatcher { get; private set; }

        private EnumFormStatus _formStatus;

        public EnumFormStatus FormStatus
        {
            get
            {
                return _formStatus;
            }

            set
            {
                // The last two names are raised as changed too, since both are derived from
                // FormStatus.
                SetValue(ref _formStatus, value, "FormStatus", "IsInitialized", "IsInitializing");
            }
        }

        /// <summary>
        /// Every status other than INITIALIZING counts as initialized.
        /// </summary>
        public bool IsInitialized
        {
            get { return FormStatus != EnumFormStatus.INITIALIZING; }
        }

        public bool IsInitializing
        {
            get { return FormStatus == EnumFormStatus.INITIALIZING; }
        }

        #region Methods

        /// <summary>
        /// Asynchonously invoke the provided action on a timer-thread after which the timer terminates.  This method
        /// is particular useful is situtation where one would like to perform I/O heavy operations such as login to
        /// client and init the UI fields after the handling call-back return.  It is also the pattern of choice
        /// to initialize the ViewModel to be bind to UI seamlessly in the future
        /// </summary>
        protected void AsyncInvoke(Action callback, string timerName = null)
        {
            AsyncInvoke((sender, e) => { callback(); }, timerName);
        }

        /// <summary>
        /// Asynchonously invoke the provided action on a timer-thread after which the timer terminates.  This method
        /// is particular useful is situtation where one would like to perform I/O heavy operations such as login to
        /// client and init the UI fields after the handling call-back return.  It is also the pattern of choice
        /// to initialize the ViewModel to be bind to UI seamlessly in the future
        /// </summary>
        protected void AsyncInvoke(EventHandler callback, string timerName = null)
        {
            // The default name tells init work apart from later work in logs, for example
            // "LoginViewModel Init".
            if (timerName == null)
            {
                timerName = string.Format(IsInitializing ? "{0} Init" : "{0} AsyncInvoke", GetType().Name);
            }
            // A one-shot timer that fires after 100 ms, so the callback runs off the caller's
            // stack once the current handler returns.
            var timer = new ManagedTimer(timerName, TimeSpan.FromSeconds(1.0/10), callback) { AutoReset = false };
            timer.Start();
        }
        #endregion
        #region IDisposable Support

        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }

        #endregion IDisposable Support

        #region BaseModel Overrides

        /// <summary>
        /// Clone always returns null, so view models are never copied this way.
        /// </summary>
        public override object Clone()
        {
            return null;
        }

        #endregion
    }

    public abstract class BaseWindowViewModel : BaseViewModel
    {
        public BaseWindowViewModel()
        {
            CloseCommand = new RelayCommand((o) => OnWindowClose());
        }

        public event EventHandler WindowClose;

        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Simple wrapper for common practice to hook up ViewModel and Window for closing
        /// </summary>
        public void AddWindowToClose(Window window, bool removeHandlerOnClosing = true)
        {
            // Hooks a window to WindowClose; by default the hook is removed on Closing so a closed
            // window is not closed again.
            EventHandler windowCloseHandler = (sender, e) => window.Close();
            WindowClose += windowCloseHandler;
            if (removeHandlerOnClosing)
            {
                window.Closing += (sender, e) => WindowClose -= windowCloseHandler;
            }
        }

        private void OnWindowClose()
        {
            var handler = WindowClose;
            // CleanUp runs before the windows are told to close, and runs even when nothing is
            // subscribed.
            CleanUp();
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected abstract void CleanUp();
    }
}
