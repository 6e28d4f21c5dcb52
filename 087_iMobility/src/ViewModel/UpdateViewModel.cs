/*
 * Backs a software update dialog. Building it subscribes OnUpdateEvent to client update events and
 * asks the client utility manager for a config update, and only then sets UpdateStatus to
 * IN_PROGRESS. Update events are only written to the console. UpdateMessage and UpdateStatus are
 * plain notifying properties set by other code.
 */
using System.Windows.Threading;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using sydeTix.Presentation;
using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using sydeTix.ClientUtilitySDK;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using System;


namespace iMobility.ViewModel
{
    /// <summary>
    /// Provides behaviors and state for the Software Update dialog box.
    /// </summary>
    internal class UpdateViewModel : BaseWindowViewModel
    {
        private string _updateMessage;
        private string _updateStatus;
        /// <summary>
        /// Each dialog instance creates its own client utility manager for the subscription and the
        /// update request.
        /// </summary>
        private readonly ClientUtilityMgr _utilSDK = new ClientUtilityMgr();



        public UpdateViewModel()
        {
            // Runs before UpdateStatus is set, so the subscription and request are already made
            // when the dialog first shows IN_PROGRESS.
            Init();
            UpdateStatus = "IN_PROGRESS";

        }
        private void Init()
        {
            // The handler is subscribed before RequestConfigUpdate, so events raised by that
            // request already have a handler.
            _utilSDK.SubscribeClientUpdateEvent( OnUpdateEvent);
            _utilSDK.RequestConfigUpdate();
        }
        /// <summary>
        /// Message displayed while the software update is in progress.
        /// </summary>
        public string UpdateMessage
        {
            get
            {
                return _updateMessage;
            }
            set
            {
                SetValue(ref _updateMessage, value);
            }
       
        }

        public string UpdateStatus
        {
            get
            {
                return _updateStatus;
            }
            set
            {
                SetValue(ref _updateStatus, value);
            }
        }
        private void OnUpdateEvent(CClientUpdateEventArg updateEventArgs)
        {            
            // Only writes the progress state to the console. UpdateMessage and UpdateStatus stay
            // as they are.
            Console.WriteLine(updateEventArgs.UpdateProgressState);
        }
         /// <summary>
         /// Nothing is released here, and the update-event subscription is left in place.
         /// </summary>
         protected override void CleanUp()
        {
        }

    }


}
