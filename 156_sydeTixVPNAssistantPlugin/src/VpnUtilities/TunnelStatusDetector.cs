using System;
using System.Net.NetworkInformation;

namespace sydeTix.VpnUtilities
{
    /// <summary>
    /// Tells whether a VPN client's virtual adapter is up, by the adapter's name.
    /// </summary>
    public static class TunnelStatusDetector
    {
        /// <summary>
        /// True when an adapter whose description or name contains partialAdapterName is up.
        /// </summary>
        public static bool GetAdapterConnectStatus(string partialAdapterName)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus == OperationalStatus.Up &&
                    (adapter.Description.IndexOf(partialAdapterName, StringComparison.OrdinalIgnoreCase) >= 0 ||
                     adapter.Name.IndexOf(partialAdapterName, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
