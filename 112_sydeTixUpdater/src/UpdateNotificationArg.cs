using sydeTix.Constants;
using System;

namespace sydeTix.Updater
{
    /// <summary>
    /// Publishes notification messages to client app using this event 
    /// </summary>
    public class UpdateNotificationArg : EventArgs
    {
        /// <summary>
        /// defines notification message
        /// </summary>
        public EnumUpdateNotificationCode NotificationCode { get; set; }

        /// <summary>
        /// to send dynamic messages to client for show user. 
        /// </summary>
        public string NotificationMessage { get; set; }

        /// <summary>
        /// defines current progress state 
        /// </summary>
        public EnumUpdateProgressState UpdateProgressState { get; set; }

        /// <summary>
        /// true if configuration is partial
        /// </summary>
        public bool PartialUpdate { get; set; }
    }
}
