/*
 * Supplies the FTP requests that AbstractTestModule runs. Downloads fetch the configured test file
 * in passive, binary mode. Uploads send the local file under a name built from TEMPFILENAME and
 * the current tick count. Both requests choose their local endpoint through BindIPEndPointCallback
 * on the ServicePoint.
 */
using sydeTix.Logger;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace sydeTix.NetworkConnectionsProfiler
{
    public class FTPModule : AbstractTestModule
    {
        #region Constructors

        public FTPModule(TestFile files, IPAddress bindIP)
            : base(new AppLog(LOGTAG, true), files, bindIP)
        {
        }

        #endregion

        private const string LOGTAG = "ConnectionsProfiler FTP:";
        
        #region Methods

        protected override WebRequest CreateDownloadRequest(SpeedTestServer server)
        {
            var url = Utils.FormatRequest("ftp://", server.URL, _filename);

            var request = WebRequest.Create(url) as FtpWebRequest;

            // For a URL that doesn't produce an FtpWebRequest, the as-cast yields null, and that
            // is reported as a WebException naming the URL.
            if (request == null)
            {
                throw new WebException("Bad request " + url);
            }

            // The bind delegate lives on the ServicePoint, which the framework can share among
            // requests to the same server.
            request.ServicePoint.BindIPEndPointDelegate =
                                new BindIPEndPoint(BindIPEndPointCallback);

            request.Method = WebRequestMethods.Ftp.DownloadFile;

            request.KeepAlive = true;
            request.UsePassive = true;
            request.UseBinary = true;

            return request;
        }

        protected override WebRequest CreateUploadRequest(SpeedTestServer server, out byte[] fulldata)
        {
            // The tick count keeps upload names distinct from one run to the next.
            var url = Utils.FormatRequest("ftp://", server.URL, TEMPFILENAME + DateTime.Now.Ticks);

            var request = WebRequest.Create(url) as FtpWebRequest;

            if (request == null)
            {
                throw new WebException("Bad request " + url);
            }

            request.ServicePoint.BindIPEndPointDelegate =
                                                    new BindIPEndPoint(BindIPEndPointCallback);

            request.Method = WebRequestMethods.Ftp.UploadFile;

            // ContentLength is taken from the file's length in bytes, while fulldata holds the
            // file's text re-encoded as UTF-8.
            using (var stream = new StreamReader(_localFile))
            {
                request.ContentLength = stream.BaseStream.Length;
                fulldata = Encoding.UTF8.GetBytes(stream.ReadToEnd());
            }

            return request;
        }

        #endregion        
    }
}
