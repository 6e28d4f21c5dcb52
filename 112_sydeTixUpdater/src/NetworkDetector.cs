using System.Security;
using System.Net.NetworkInformation;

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
        /// True when some network interface other than loopback or tunnel is up.
        /// </summary>
        public bool IsConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        #endregion
    }
}
