/*
 * Loads the notification settings from Notifications.xml in the active profile folder and answers
 * two questions: whether smartphone notifications are turned on, and which localized text and
 * title to show for a given platform. Initialize must succeed first; until it does, notifications
 * are reported as disabled and the settings object stays empty.
 */
using System;
using System.Xml.Serialization;
using System.IO;

using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.Localizer;

using EPCmdProxy = sydeTix.EPcmdHelper.EPCmdProxy;

namespace sydeTix.ConfigMgr
{
    public class NotificationsHelper
    {

        /// <summary>
        /// The file name is combined with the active profile path in Initialize.
        /// </summary>
        private const string NotificationsFileName = "Notifications.xml";
        /// <summary>
        /// Starts as an empty object so that later member access has an object to read even when no
        /// file was loaded.
        /// </summary>
        private Notifications _notifications = new Notifications();
        /// <summary>
        /// Becomes true only after the file exists and deserializes without error.
        /// </summary>
        private bool _isInitialized;
        private string _notificationsFilePath;
        private static readonly AppLog _log = new AppLog("", true);

        #region Constructor and Initialization

        public NotificationsHelper()
        {

        }

        public bool Initialize()
        {
            try
            {
                _notificationsFilePath = Path.Combine(ActivePath.GetActiveProfilePath(), NotificationsFileName);

                // A missing file is not logged: Initialize simply returns false and the empty
                // default settings stay in place.
                if( File.Exists(_notificationsFilePath))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(Notifications));
                    TextReader reader = SecuredXML.ReadXMLWithReader(_notificationsFilePath, SecuredXML.UnSecureOption.None);
                    
                    _notifications = (Notifications) deserializer.Deserialize(reader);
                    
                    _isInitialized = true;
                }            
            }
            catch(Exception ex)
            {
                // Any read or deserialization error is logged, and the helper stays uninitialized.
                _log.Error("Failed to load notifications configuration file: <{0}>, with Exception: <{1}>", _notificationsFilePath, ex.Message);
            }

            return _isInitialized;
        }

        #endregion Constructor and Initialization

        #region Smart Phone Notifications

        /// <summary>
        /// Only the value Yes enables notifications; No, any other value, or an uninitialized
        /// helper gives false.
        /// </summary>
        public bool AreSmartPhoneNotificationsEnabled
        {
            get
            {
                bool isEnabled = false;

                if (_isInitialized)
                {
                    switch (_notifications.SmartPhone.Enabled)
                    {
                        case SmartPhoneEnabled.Yes:
                            isEnabled = true;
                            break;
                        case SmartPhoneEnabled.No:
                            isEnabled = false;
                            break; 
                        default:
                            isEnabled = false;
                            break; 
                    }
                }
                else
                {
                    isEnabled = false;

                }

                return isEnabled;
            }
        }

        /// <summary>
        /// Both outputs start empty and stay empty when the platform is not listed or a resource ID
        /// is not found.
        /// </summary>
        public void GetNotificationResource(string platform, out string displayText, out string titleText)
        {
            displayText = string.Empty;
            titleText = string.Empty;

            string localeStr;

            NotificationType notificationType = null;

            try
            {
                // The user's locale is requested from the UI through the command proxy; an empty
                // answer falls back to "en-US".
                EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.GetUserLocale", out localeStr);

                if (string.IsNullOrEmpty(localeStr))
                {
                    localeStr = "en-US";
                }

                // Get the Platform Notification info
                foreach (NotificationType notification in _notifications.SmartPhone.PlatformNotifications)
                {
                    // The first entry whose name matches the platform exactly, case included, is
                    // used.
                    if (notification.Name.Equals(platform))
                    {
                        notificationType = notification;
                        break;
                    }
                }

                if (notificationType != null)
                {
                    // The resource file named by the notification is loaded from the active
                    // profile folder, and the text and the title are each looked up by their own
                    // ID for the chosen locale.
                    Localize localizer = new Localize(ActivePath.GetActiveProfilePath(), notificationType.Resource.FileName);

                    if (!localizer.GetResourceByID(localeStr, notificationType.Resource.ID, out displayText))
                    {
                        displayText = string.Empty;
                    }

                    if (!localizer.GetResourceByID(localeStr, notificationType.Resource.TitleResourceID, out titleText))
                    {
                        titleText = string.Empty;
                    }
                }
            }

            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown; the outputs keep whatever had been
                // assigned before the failure.
                _log.Error(ex);
            }

        }

        #endregion Smart Phone Notifications

    }
}
