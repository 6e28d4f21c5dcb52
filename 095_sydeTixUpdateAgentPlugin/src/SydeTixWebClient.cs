/*
 * Extends WebClient so that a download or upload can refuse redirects. With AllowRedirect false it
 * first sends a probe request with automatic redirects off, through the client's own GetWebRequest
 * and GetWebResponse, and runs the normal base transfer only when that probe answers 200 OK. With
 * AllowRedirect true it goes straight to the base transfer. A probe that gives no HTTP response,
 * or any other status, ends in a WebException.
 */
using System;
using System.Net;

namespace sydeTix.UpdateAgent.Plugin
{
    public class sydeTixWebClient : WebClient
    {
        /// <summary>
        /// With redirects disallowed the URL is requested twice: once by the probe, whose body is
        /// never read, and once by base.DownloadFile, which writes to filePath.
        /// </summary>
        public void DownloadFile(string url, string filePath, bool AllowRedirect = true)
        {
            if (!AllowRedirect)
            {
                var request = GetWebRequest(new System.Uri(url)) as HttpWebRequest;
                if (request == null)
                {
                    throw new WebException("Bad web request for url:" + url);
                }

                request.Proxy = Proxy;
                request.AllowAutoRedirect = false;

                var response = GetWebResponse(request) as HttpWebResponse;
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // closed first: with one connection a host (HttpConnector sets that for
                        // the process) the download would wait for it
                        response.Close();
                        base.DownloadFile(url, filePath);
                        return;
                    }
                    else
                    {
                        response.Close();
                    }
                }
            }
            else
            {
                base.DownloadFile(url, filePath);
                return;
            }

            // Reached only on the no-redirect path, when the probe gave no HTTP response or a
            // status other than OK, for example a 302.
            throw new WebException(String.Format("Bad web response for url: {0} ", url));
        }

        /// <summary>
        /// Works like DownloadFile: probe first, then transfer. The result is the reply body
        /// returned by base.UploadFile.
        /// </summary>
        public byte[] UploadFile(string url, string filePath, bool AllowRedirect = true)
        {
            if (!AllowRedirect)
            {
                var request = GetWebRequest(new System.Uri(url)) as HttpWebRequest;
                if (request == null)
                {
                    throw new WebException("Bad web request for url:" + url);
                }

                request.Proxy = Proxy;
                request.AllowAutoRedirect = false;
                var response = GetWebResponse(request) as HttpWebResponse;
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        response.Close();
                        return base.UploadFile(url, filePath);
                    }
                    else
                    {
                        response.Close();
                    }
                }
            }
            else
            {
                return base.UploadFile(url, filePath);
            }

            throw new WebException(String.Format("Bad web response for url: {0} ", url));
        }
    }
}
