/*
 * Wraps HttpConnector to run a single GET and hands back its status text, headers and body through
 * ref arguments.
 */
using sydeTix.Http;
using sydeTix.Logger;
using System.Collections.Generic;

namespace sydeTix.Updater
{
    class RESTHelper
    {
        private readonly static IAppLog _log = new AppLog("", true);


        /// <summary>
        /// Headers, body and status are copied from the connector whether or not Connect reports
        /// success, so a failed GET still passes on whatever status the connector holds. An empty
        /// URI returns an empty string and leaves both ref arguments as they were.
        /// </summary>
        public string PerformHttpGet(string uri, ref Dictionary<string, string> responseHeader, ref byte[] responseBody)
        {
            string httpStatusCode = string.Empty;
            if (!string.IsNullOrEmpty(uri))
            {
                var httpConn = new HttpConnector(uri, "GET");
                if (httpConn.Connect(false))
                {
                    _log.Info("Http GET was successful");
                }
                else
                {
                    _log.Info("Http GET was not successful");
                }
                responseHeader = httpConn.ResponseHeaders;
                responseBody = httpConn.ResponseBuffer;
                httpStatusCode = httpConn.Status;
            }
            else
            {
                _log.Info("Request uri cann't be null or empty");
            }

            return httpStatusCode;
        }

        public string PerformHttpPost(string uri, string postData, ref Dictionary<string, string> responseHeader, ref string responseBody)
        {
            return string.Empty;

        }  
    }
}
