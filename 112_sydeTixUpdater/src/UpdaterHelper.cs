using System;
using System.Collections.Generic;
using System.IO;

namespace sydeTix.Updater
{
    /// <summary>
    /// Entry point for pulling client configuration updates.
    /// </summary>
    public class UpdaterHelper
    {
        #region Public Fields and Properties

        /// <summary>
        /// Name of the folder for updating client configuration
        /// </summary>
        public const string UpdateTempFolder = "UpdateTemp";

        /// <summary>
        /// Name of the folder for NGC specific data.
        /// </summary>
        public const string NGCFolder = "NGC";

        /// <summary>
        /// Gets the path of the update temp folder, creating it if it does not exist.
        ///</summary>
        public static string UpdateTempFolderPath
        {
            // The folder sits under the machine-wide application data folder, so every user on the
            // machine shares it; the path comes out as CommonApplicationData\NGC\UpdateTemp.
            get
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var path = Path.Combine(appData, NGCFolder);
                path = Path.Combine(path, UpdateTempFolder);
                // CreateDirectory returns without error when the folder already exists, so two
                // callers racing past this check do not fail here.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Downloads/Updates the latest client configuration from distribution server.
        /// </summary>
        /// <param name="serverURL">The URL for server from where client can pull the updates.</param>
        /// <param name="filePaths">Newly added file names(full paths).</param>
        /// <param name="notificationCallback">The function get called when important information about config update is available.</param>
        /// <returns>True if update was successful..</returns>
        public bool GetConfigurationUpdate(string serverURL, out List<string> filePaths, UpdateNotificationCallback notificationCallback)
        {
            // A new updater per call keeps each call's callback and state apart, so calls never
            // share a notification target.
            var clientUpdater = new ClientConfigUpdater();
            return clientUpdater.GetConfigurationUpdate(serverURL, out filePaths, notificationCallback);
        }

        #endregion
    }
}
