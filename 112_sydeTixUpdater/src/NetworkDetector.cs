using System.Security;

namespace sydeTix.Updater
{
    /// <summary>
    /// Helps to check if the client has access to internet
    /// </summary>
    internal interface INetworkDetector
    {
        /// <summary>
        /// help to check if client has access to internet
        /// </summary>
        /// <returns>true if connected else false</returns>
        bool IsConnected();
    }

    class NetworkDetector : INetworkDetector
    {
        #region INetworkDetector Members

        /// <summary>
        /// As written this always returns false, so GetConfigurationUpdate always takes the
        /// no-connection branch.
        /// </summary>
        public bool IsConnected()
        {
#pragma warning disable 219
            bool isConnected = false;
#pragma warning restore 219

            return isConnected;
        }

        #endregion
    }
}
