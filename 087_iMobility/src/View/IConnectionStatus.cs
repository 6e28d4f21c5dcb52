using System;
using System.ComponentModel;

namespace iMobility.View
{
    /// <summary>
    /// This interface is ties the functionality of the Connection Status Form
    /// into the WICSManager class.  Through this interface, the WICSManager can
    /// call methods that make the Connection Status Window to be shown/closed;
    /// as well as accept handlers that WICSManager can use to Subscribe to Events
    /// that the Connection Status Window can use to signal transitions back to 
    /// WICSManager.
    /// </summary>
    internal interface IConnectionStatus
    {
        #region Public Events

        /// <summary>
        /// Notifies when the form is done loading and preparing itself for
        /// display.
        /// </summary>
        event EventHandler Showed;
        #endregion
      
        #region Public Events

        /// <summary>
        /// Notifies when the form is about to close itself
        /// </summary>
        event CancelEventHandler Closing;
        #endregion
      
        #region Public Events

        /// <summary>
        /// Notifies when the close attempt was canceled.
        /// </summary>
        event EventHandler CloseCanceled;
        #endregion
      
        #region Public Events

        /// <summary>
        /// Notifies when the close attempt which passed through the valitadion
        /// process has causes the form to be closed.
        /// </summary>
        event EventHandler Closed;
        #endregion

        #region Public Methods

        /// <summary>
        /// Show is expected to lead to the Showed event once the form has loaded.
        /// </summary>
        void Show();
        #endregion
      
        #region Public Methods

        /// <summary>
        /// Close raises Closing first; a handler that sets Cancel leads to CloseCanceled instead of
        /// Closed.
        /// </summary>
        void Close();
        #endregion
      
        #region Public Methods

        /// <summary>
        /// CancelClose stops a close that is already under way, which ends in CloseCanceled.
        /// </summary>
        void CancelClose();
        #endregion
    }
}
