using System;
using System.Windows;
using System.Windows.Input;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    /// <summary>
    /// Base class for view model for window controls for similar functionality.
    /// </summary>
    public abstract class BaseWindowViewModel : BaseViewModel
    {
        #region Delegates

        /// <summary>
        /// Event to indicate window to close.
        /// </summary>
        public event EventHandler WindowClose;

        #endregion

        #region Properties

        /// <summary>
        /// Command to attach to window clicked buttons in view.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Base constructor that initializes the closeCommand
        /// </summary>
        public BaseWindowViewModel()
        {
            CloseCommand = new RelayCommand(o => OnWindowClose());
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// When we close the window, we call this virtual method to determine how to do special cleanup if needed
        /// </summary>
        protected abstract void CleanUp();

        #endregion

        #region Public Methods

        /// <summary>
        /// Attach w handler for the window close event.
        /// </summary>
        /// <param name="window">Window to attach.</param>
        /// <param name="removeHandlerOnClosing">Specify whether close handler should be removed here on test initiated closing.</param>
        public void AddWindowToClose(Window window, bool removeHandlerOnClosing = true)
        {
            // The lambda captures this window, so each call adds a separate handler and firing
            // WindowClose closes every window attached so far.
            EventHandler windowCloseHandler = (sender, e) => window.Close();
            WindowClose += windowCloseHandler;
            // When false, the handler stays subscribed after the window closes, and a later close
            // request calls Close on that window again.
            if (removeHandlerOnClosing)
                // Remove the WindowClose event subscription when the window is being closed
                window.Closing += (sender, e) => WindowClose -= windowCloseHandler;
        }

        /// <summary>
        /// Attach a connection prompt window close event handler.
        /// </summary>
        /// <param name="prompt">The connection prompt window to attach to.</param>
        /// <param name="removeHandlerOnClosing">Specify whether close handler should be removed here on test initiated closing.</param>
        public void AddPromptToClose(ConnectionPrompt prompt, bool removeHandlerOnClosing = true)
        {
            // Same pattern as AddWindowToClose, but the handler is removed only after the prompt
            // has closed, not while it is closing.
            EventHandler promptCloseHandler = (sender, e) => prompt.Close();
            WindowClose += promptCloseHandler;
            if (removeHandlerOnClosing)
                prompt.Closed += (sender, e) => WindowClose -= promptCloseHandler;
        }

        /// <summary>
        /// Close window command event handler.
        /// </summary>
        private void OnWindowClose()
        {
            // The handler list is copied before CleanUp runs, so the windows closed here are those
            // attached when the command started.
            var handler = WindowClose;
            // CleanUp runs before any window closes, so derived classes can still reach their
            // window here.
            CleanUp();

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
