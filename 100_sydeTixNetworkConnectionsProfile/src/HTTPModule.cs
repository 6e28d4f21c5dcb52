/*
 * Builds the plain-HTTP download and upload requests for a speed test, using the file names and
 * optional local bind address that the module was given. Downloads fetch a named file from the
 * server, and uploads post the local file as one multipart form part whose bytes are handed back
 * through fulldata.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using sydeTix.Logger;
using sydeTix.NetworkConnectionsProfiler;
using sydeTix.SystemSettingsHelper;

namespace sydeTix.NetworkConnectionsProfiler
{
    public class HTTPModule : AbstractTestModule
    {
        private const string LOGTAG = "ConnectionsProfiler HTTP:";

        public HTTPModule(TestFile files, IPAddress bindIP)
            : base(new AppLog(LOGTAG, true), files, bindIP)
        {
        }

        /// <summary>
        /// The request gets a proxy chosen by the system proxy settings for its URL, and is pinned
        /// to a local address through the bind callback only when one was given.
        /// </summary>
        protected override WebRequest CreateDownloadRequest(SpeedTestServer server)
        {
            string url = Utils.FormatRequest("http://", server.URL, _filename);
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

            if (request == null)
            {
                throw new WebException("Bad request " + url);
            }
            request.Proxy = ProxySettingsServices.GetWebProxy(url);
            if (_bindIP != null)
            {
                request.ServicePoint.BindIPEndPointDelegate = new BindIPEndPoint(BindIPEndPointCallback);
            }
            return request;
        }

        protected override WebRequest CreateUploadRequest(SpeedTestServer server, out byte[] fulldata)
        {
            // The boundary is a run of dashes followed by the current tick count in lowercase hex,
            // so it differs from call to call.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");

            byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            string url = Utils.FormatRequest("http://", server.URL, null);

            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

            if (request == null)
            {
                throw new WebException("Bad request " + url);
            }

            if (_bindIP != null)
            {
                request.ServicePoint.BindIPEndPointDelegate = new BindIPEndPoint(BindIPEndPointCallback);
            }
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Method = "POST";
            request.KeepAlive = true;
            request.Credentials = System.Net.CredentialCache.DefaultCredentials;
            request.PreAuthenticate = true;
            request.Proxy = ProxySettingsServices.GetWebProxy(url);

            // Body layout: opening boundary, a part named media carrying the local file's name and
            // an octet-stream type, a blank line, the file contents, then the closing boundary
            // with trailing dashes.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("--{0}", boundary);
            sb.AppendFormat("\r\n");
            sb.AppendFormat("Content-Disposition: form-data; name=\"media\"; filename=\"{0}\"", Path.GetFileName(_localFile));
            sb.AppendFormat("\r\n");
            sb.AppendFormat("Content-Type:  application/octet-stream");
            sb.AppendFormat("\r\n");
            sb.AppendFormat("\r\n");

            using (FileStream fileStream = new FileStream(_localFile, FileMode.Open, FileAccess.Read))
            {
                byte[] data = new byte[fileStream.Length];
                fileStream.Read(data, 0, data.Length);
                // The file bytes enter the body as text through Encoding.Default and are turned
                // back into bytes with the same encoding below.
                sb.Append(Encoding.Default.GetString(data));
            }
            sb.AppendFormat("\r\n");
            sb.AppendFormat("--{0}--", boundary);

            fulldata = Encoding.Default.GetBytes(sb.ToString());
            // ContentLength is the byte count of the encoded body, so it matches the bytes
            // returned through fulldata.
            request.ContentLength = fulldata.Length;
            return request;
        }
    }
}
