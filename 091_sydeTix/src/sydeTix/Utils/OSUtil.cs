using System.Net.NetworkInformation;

namespace sydeTix.Utils
{
    internal static class OSUtil
    {
        /// <summary>
        /// Whether any network connection is up; the auto-teardown checks run only then.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
