using System;
using System.Runtime.InteropServices;
using System.Text;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Reads a cookie of the current user's Internet Explorer (WinINet) cookie store.
    /// </summary>
    public class CookieReaderProxy
    {
        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool InternetGetCookie(string lpszUrl, string lpszCookieName, StringBuilder lpszCookieData, ref int lpdwSize);

        private readonly IAppLog _log;

        public CookieReaderProxy(IAppLog log)
        {
            _log = log;
        }

        /// <summary>
        /// The value of the named cookie that the store sends to url, or an empty string.
        /// </summary>
        public string GetCookie(string url, string name)
        {
            try
            {
                int size = 0;
                if (!InternetGetCookie(url, null, null, ref size) || size <= 0)
                {
                    return string.Empty;
                }
                StringBuilder cookies = new StringBuilder(size);
                if (!InternetGetCookie(url, null, cookies, ref size))
                {
                    return string.Empty;
                }
                // The store gives all cookies of the url as "name1=value1; name2=value2".
                foreach (string cookie in cookies.ToString().Split(';'))
                {
                    int equals = cookie.IndexOf('=');
                    if (equals > 0 && cookie.Substring(0, equals).Trim() == name)
                    {
                        return cookie.Substring(equals + 1).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }
            return string.Empty;
        }
    }
}
