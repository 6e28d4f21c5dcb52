using System;
using System.Net;

namespace sydeTix.SystemSettingsHelper
{
    /// <summary>
    /// The proxy the system is configured with (Internet Options: fixed server, bypass list or
    /// automatic configuration script), for the requests that use the configured proxy.
    /// </summary>
    public static class ProxySettingsServices
    {
        /// <summary>
        /// The proxy for url, with the logged-on user's credentials; a proxy with no address
        /// (a direct connection) when the configuration bypasses url.
        /// </summary>
        public static IWebProxy GetWebProxy(string url)
        {
            Uri target = new Uri(url);
            IWebProxy systemProxy = WebRequest.GetSystemWebProxy();
            if (systemProxy.IsBypassed(target))
            {
                return new WebProxy();
            }
            return new WebProxy(systemProxy.GetProxy(target)) { UseDefaultCredentials = true };
        }
    }
}
