using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;

using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;

using sydeTix.Shared.MultiUserAccount;
using System.Windows.Forms;
using sydeTix.UpdateAgent.Plugin.ClientTransactions;
using sydeTix.SystemSettingsHelper; //for http proxy



namespace sydeTix.UpdateAgent.Plugin
{
    /// <summary>
    /// Implementation of the HttpTransfer interface. This is a singleton class which implements the interface using the .NET WebClient class.
    /// </summary>
    class HttpTransferImpl:IHttpTransfer
    {
        /// <summary>
        /// Volatile so the null check outside the lock in Instance never sees a reference whose
        /// constructor has not finished.
        /// </summary>
        private static volatile IHttpTransfer instance = null;
        private static object instanceLock = new object();
        private IAppLog _log = new AppLog("`UA: " , true);
        private const string ProceedToConnect = "OK";
        TSLogger tsLog = new TSLogger();
        /// <summary>
        /// GetHttpTransfer singleton instance
        /// </summary>
        public static IHttpTransfer Instance
        {
            get
            {
                // The unlocked check skips the lock once the instance exists. The second check
                // inside the lock stops two threads that both saw null from each creating an
                // instance.
                if (instance == null) // This is to prevent obtaining the lock everytime the HTTP object is requested
                {
                    lock (instanceLock)
                    {
                        if (instance == null)
                        {
                            instance = new HttpTransferImpl();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Protected so that callers outside the type hierarchy must go through Instance.
        /// </summary>
        protected HttpTransferImpl() { }

        #region IHttpTransfer Implementation

        /// <summary>
        /// HttpTransferImpl function which downloads a string from the URL passed in output.
        /// </summary>
        /// <param name="url"> url to download the string</param>
        /// <returns>the downloaded string, empty on failure</returns>
        public string DownloadString(string url)
        {
            string output = string.Empty;
            // The first attempt sends no credentials. Proxy authentication is only set up after
            // the proxy answers 407.
            RetCodes retVal = DownloadString(null, url, out output, true);

            if (retVal == RetCodes.Success)
            {
                return output;
            }
            else if (retVal == RetCodes.AuthRequired)
            {
                tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_PROXY_CREDENTIAL_REQUIRED");
                bool force = false;
                // On the first pass force is false, so stored credentials are tried before any
                // prompt. After a rejection, force is true, which skips the stored credentials and
                // goes straight to the prompt path.
                do
                {
                    _log.Info("Proxy credentials required");
                    ICredentials creds = GetCredentials(force);
                    // Null means no credentials could be had: no account configured, the dialog
                    // was cancelled, or the prompt limit was reached. That ends the loop, so it
                    // cannot spin forever.
                    if (creds == null)
                    {
                        _log.Info("Proxy credentials returned as empty");
                        return string.Empty;
                    }
                    retVal = DownloadString(creds, url, out output,true);

                    if (retVal == RetCodes.AuthRequired)
                    {
                        // With Windows credentials a retry would send the same identity again, so
                        // the loop stops instead of repeating a request that will fail.
                        if (IsDefaultCredentialUsed())
                        {
                            _log.Info("Proxy Authentication Failed. Proxy credentials are different from windows credentials.");
                            break;
                        }
                        else
                        {
                            _log.Info("Wrong proxy credentials provided");
                            force = true;
                        }
                    }
                }
                while (retVal == RetCodes.AuthRequired);
            }
            // If the loop ends on failure this is empty, because every private attempt clears
            // output before it tries.
            return output;
        }

        /// <summary>
        /// The function uploads a string to the URL passed in the url string.
        /// </summary>
        /// <param name="url">url to upload  the string</param>
        /// <param name="buffer">the buffer to be uploaded</param>
        /// <returns>the server response, empty on failure</returns>
        public string UploadString(string url, string buffer)
        {
            string output = string.Empty;
            // Same retry scheme as DownloadString. Each retry uploads the whole buffer again.
            RetCodes retVal = UploadString(null, url, buffer, out output, true);

            if (retVal == RetCodes.Success)
            {
                return output;
            }
            else if (retVal == RetCodes.AuthRequired)
            {
                bool force = false;
                
                tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_PROXY_CREDENTIAL_REQUIRED");
                do
                {
                    _log.Info("Proxy credentials required");
                    ICredentials creds = GetCredentials(force);
                    if (creds == null)
                    {
                        _log.Info("Proxy credentials returned as empty");
                        return string.Empty;
                    }
                    retVal = UploadString(creds, url, buffer, out output,true);
                    if (retVal == RetCodes.AuthRequired)
                    {
                        if (IsDefaultCredentialUsed())
                        {
                            _log.Info("Proxy Authentication Failed. Proxy credentials are different from windows credentials.");
                            break;
                        }
                        else
                        {
                            _log.Info("Wrong proxy credentials provided");
                            force = true;
                        }
                    }
                }
                while (retVal == RetCodes.AuthRequired);
            }
            // After a break on default credentials, retVal is still AuthRequired, so this check is
            // what turns that into an empty result.
            if (retVal == RetCodes.Success)
            {
                return output;
            }
            return string.Empty;
        }

        /// <summary>
        /// The function downloads a file from the URL passed in url string to the local disk location passed by the location string. Filename returns the remote filename. On success it returns true on failure it returns false.
        /// </summary>
        /// <param name="url">url to download the file from</param>
        /// <param name="fileLoc">the local disk location</param>
        /// <param name="filename">filename as in remote server</param>
        /// <param name="allowRedirect">boolean to allow auto redirection</param>
        /// <returns></returns>
        public bool DownloadFile(string url, string fileLoc, out string filename, bool allowRedirect = true)
        {
            // Same retry scheme. The file at fileLoc is downloaded again on each attempt.
            RetCodes retVal = DownloadFile(null, url, fileLoc, out filename,allowRedirect, true);

            if (retVal == RetCodes.Success)
            {
                return true;
            }
            else if (retVal == RetCodes.AuthRequired)
            {
                bool force = false;

                tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_PROXY_CREDENTIAL_REQUIRED");
                do
                {
                    _log.Info("Proxy credentials  required");
                    ICredentials creds = GetCredentials(force);
                    if (creds == null)
                    {
                        _log.Info("Proxy credentials returned as empty");
                        return false;
                    }
                    retVal = DownloadFile(creds, url, fileLoc, out filename,allowRedirect, true);

                    if (retVal == RetCodes.AuthRequired)
                    {
                        if (IsDefaultCredentialUsed())
                        {
                            _log.Info("Proxy Authentication Failed. Proxy credentials are different from windows credentials.");
                            break;
                        }
                        else
                        {
                            _log.Info("Wrong proxy credentials provided");
                            force = true;
                        }
                    }
                }
                while (retVal == RetCodes.AuthRequired);
            }
            // filename is only meaningful when this returns true. On failure it holds whatever the
            // last attempt left, usually empty.
            if (retVal == RetCodes.Success)
            {
                return true;
            }
            return false;
        }


        public bool UploadFile(string url, string fileLoc)
        {
            //check proxydetail and get the proxy
            RetCodes retVal= UploadFile(null, url, fileLoc,true);

            if (retVal == RetCodes.Success)
            {
                return true;
            }
            else if(retVal == RetCodes.AuthRequired)
            {
                bool force = false;
                
                tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_PROXY_CREDENTIAL_REQUIRED");
                do
                {
                    _log.Info("Proxy credentials required");
                    ICredentials creds = GetCredentials(force);
                    if (creds == null)
                    {
                        _log.Info("Proxy credentials returned as empty");
                        return false;
                    }
                    retVal = UploadFile(creds, url, fileLoc,true);

                    if (retVal == RetCodes.AuthRequired)
                    {
                        if (IsDefaultCredentialUsed())
                        {
                            _log.Info("Proxy Authentication Failed. Proxy credentials are different from windows credentials.");
                            break;
                        }
                        else
                        {
                            _log.Info("Wrong proxy credentials provided");
                            force = true;
                        }
                    }
                }
                while (retVal == RetCodes.AuthRequired);
            }
            if (retVal == RetCodes.Success)
            {
                return true;
            }
            return false;
        }

        public bool DownloadFileChunck(string url, FileManifest fileManifest,int startByte, int chunkSize, out byte[] data)
        {
            // Same retry scheme. startByte and chunkSize are resent unchanged on each retry.
            RetCodes retVal = DownloadFileChunck(null, url, fileManifest, startByte, chunkSize, out data, true);

            if (retVal == RetCodes.Success)
            {
                return true;
            }
            else if (retVal == RetCodes.AuthRequired)
            {
                bool force = false;
                tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_PROXY_CREDENTIAL_REQUIRED");
                do
                {
                    _log.Info("Proxy credentials required");
                    ICredentials creds = GetCredentials(force);
                    if (creds == null)
                    {
                        _log.Info("Proxy credentials returned as empty");
                        return false;
                    }
                    retVal = DownloadFileChunck(creds, url, fileManifest, startByte,chunkSize,out data, true);

                    if (retVal == RetCodes.AuthRequired)
                    {
                        if (IsDefaultCredentialUsed())
                        {
                            _log.Info("Proxy Authentication Failed. Proxy credentials are different from windows credentials.");
                            break;
                        }
                        else
                        {
                            _log.Info("Wrong proxy credentials provided");
                            force = true;
                        }
                    }
                }
                while (retVal == RetCodes.AuthRequired);
            }
            // True can come with data still null, after a redirect, a 204/403/404/410, or a
            // Last-Modified change. Callers must check data as well as the result.
            if (retVal == RetCodes.Success)
            {
                return true;
            }
            return false;
        }

        /// <param name="creds"> crendentials to be sent to proxy server</param>
        /// <param name="url">url to download the file from</param>
        /// <param name="output">The download string value</param>
        /// <returns>1. Success  2. Failed 3.Auth required</returns>
        private RetCodes DownloadString(ICredentials creds, string url, out string output, bool useConfiguredProxy = true)
        {
            output = string.Empty;
            WebClient webClient = null;
            try
            {
                webClient = new sydeTixWebClient();
                webClient.Proxy = GetProxy(creds, url, useConfiguredProxy);
                DisableServerCertificateValidation();
                output = webClient.DownloadString(url);
            }
            catch (WebException e)
            {
                // A 407 is returned even from the direct attempt, so the public caller's
                // credential loop still runs.
                if (isAuthProxyRequired(e))
                {
                    return RetCodes.AuthRequired;
                }
                else if (useConfiguredProxy)
                {
                    RetCodes retVal = DownloadString(creds, url, out output, false);
                    return retVal;
                }
                else
                {
                    _log.Error(e);
                    tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", new string[] { "Downloadstring failed with msg: " + e.Message });
                    return RetCodes.Failed;
                }
            }
            finally
            {
                // ServicePointManager settings are process-wide. This runs on every exit,
                // including after the nested fallback call, which has its own finally.
                EnableServerCertificateValidation();
            }
            return RetCodes.Success;
        }


        /// <summary>
        /// Function which uploads a string to the URL passed in the url string
        /// </summary>
        /// <param name="creds">crendentials to be sent to proxy server</param>
        /// <param name="url">url to which to upload string</param>
        /// <param name="buffer">The Buffer to be uploaded</param>
        /// <param name="output">The upload string value</param>
        /// <returns>1. Success  2. Failed 3.Auth required</returns>
        private RetCodes UploadString(ICredentials creds, string url, string buffer, out string output, bool useConfiguredProxy = true)
        {
            output = string.Empty;
            WebClient webClient = null;
            try
            {
                webClient = new sydeTixWebClient();
                webClient.Proxy = GetProxy(creds, url, useConfiguredProxy);
                DisableServerCertificateValidation();
                output = webClient.UploadString(url, buffer);
            }
            catch (WebException e)
            {
                if (isAuthProxyRequired(e))
                {
                    return RetCodes.AuthRequired;
                }
                else if (useConfiguredProxy)
                {
                    RetCodes retVal = UploadString(creds, url, buffer, out output,false);
                    return retVal;
                }
                else
                {
                    _log.Error(e);
                    tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", new string[] { "Uploadstring failed with msg: " + e.Message });
                    return RetCodes.Failed;
                }

            }
            finally
            {
                EnableServerCertificateValidation();
            }
            return RetCodes.Success;
        }


        /// <summary>
        /// Same proxy-then-direct fallback. filename is read from the response headers only after
        /// the download has completed.
        /// </summary>
        private RetCodes DownloadFile(ICredentials creds, string url, string location, out string filename,bool AllowRedirect=true, bool useConfiguredProxy = true)
        {
            filename = string.Empty;
            sydeTixWebClient webClient = null;
            try
            {
                webClient = new sydeTixWebClient();
                webClient.Proxy = GetProxy(creds, url, useConfiguredProxy);
                DisableServerCertificateValidation();
                webClient.DownloadFile(url, location,AllowRedirect);
                // The name is the raw header text. See the note in GetFilenameFromHeader about
                // checking it before use.
                filename = GetFilenameFromHeader(webClient);
            }
            catch (WebException e)
            {
                if (isAuthProxyRequired(e))
                {
                    return RetCodes.AuthRequired;
                }
                else if (useConfiguredProxy)
                {
                    RetCodes retVal = DownloadFile(creds, url, location, out filename,AllowRedirect, false);
                    return retVal;
                }
                else
                {
                    _log.Error(e);
                    tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", new string[] { "DownloadFile failed with msg: " + e.Message });
                    return RetCodes.Failed;
                }

            }
            finally
            {
                EnableServerCertificateValidation();
            }
            return RetCodes.Success;
        }


        /// <summary>
        /// Returns null for a direct connection. Setting Proxy to null on a WebClient or
        /// HttpWebRequest means no proxy, not the system default.
        /// </summary>
        IWebProxy GetProxy(ICredentials creds, string url, bool useConfiguredProxy)
        {
            IWebProxy proxyObj = null;
            try
            {
                if (useConfiguredProxy)
                {
                    proxyObj = ProxySettingsServices.GetWebProxy(url);
                    // Credentials are attached only to the configured proxy. The direct path has
                    // no proxy to authenticate to.
                    if (creds != null)
                    {
                        proxyObj.Credentials = creds;
                    }
                }
                else
                {
                    //explicitly setting the proxy to null. Will read from registry otherwise
                    proxyObj = null;
                    _log.Info("GetProxy: Trying without proxy");
                }
            }
            catch (Exception Ex)
            {
                // Any failure here is only logged. It includes GetWebProxy throwing, or it
                // returning null before credentials are set, and the method then returns null. The
                // request then goes out directly instead of through the proxy.
                _log.Info("GetProxy Exception {0}", Ex.Message);

            }
            return proxyObj;
        }



        /// <summary>
        /// Fetches one byte range and updates fileManifest in place with the size, Last-Modified
        /// and file name from the response. On Success, data is null unless the 200/206 branch read
        /// the body.
        /// </summary>
        private RetCodes DownloadFileChunck(ICredentials creds, string url, FileManifest fileManifest, int startByte,int chunkSize, out byte[] data, bool useConfiguredProxy = true)
        {
            data = null;
            HttpWebRequest request;
            try
            {
                request = WebRequest.Create(url) as HttpWebRequest;
                if (request == null)
                    throw new WebException("Bad request " + url);
                request.Proxy = GetProxy(creds, url, useConfiguredProxy);
                request.Method = "GET";
                // 20000 ms, which WebRequest applies to getting the response.
                request.Timeout = 20000;
                // Redirects are not followed. A 301 is one of the status codes below that end with
                // Success and no data.
                request.AllowAutoRedirect = false;
                request.Accept = "*/*";

               
                // The last byte is inclusive: startByte 0 and chunkSize 1000 ask for bytes 0-999.
                request.AddRange(startByte, startByte + chunkSize - 1);

                DisableServerCertificateValidation();
                
                // Both 4xx and 5xx responses come out of GetResponse as WebException, so the
                // switch below mostly sees success codes.
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    HttpStatusCode status = response.StatusCode;
                    switch (status)
                    {
                        case HttpStatusCode.OK:
                        case HttpStatusCode.PartialContent:
                            if (response.ContentType.StartsWith("multipart", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Multipart responses leave the switch with data null and the
                                // method returns Success.
                                Logic.Assert(false,"Multipart form not implemented");
                                break;
                            }

                            //check modification time first
                            if (fileManifest.LastModified == DateTime.MinValue)
                            {
                                fileManifest.LastModified = response.LastModified;
                            }
                            else if (fileManifest.LastModified != response.LastModified)
                            {
                                //Request again starting from beginning
                                return RetCodes.Success;
                            }

                            var contentRange = response.Headers["Content-Range"];
                            if (!string.IsNullOrEmpty(contentRange))
                            {
                                // "bytes 0-999/5000" splits on '-' and '/' into "bytes 0", "999"
                                // and "5000". That gives start 0, end 999, size 5000 and chunkSize
                                // 1000. A malformed value makes int.Parse throw, which ends up in
                                // the non-web catch branch as Failed.
                                string [] rangeMeta= contentRange.Split(new char[] { '-', '/' });

                                int oStartByte = int.Parse(rangeMeta[0].Replace("bytes", string.Empty).Trim());
                                int oEndByte = int.Parse(rangeMeta[1].Trim());
                                fileManifest.Size = int.Parse(rangeMeta[2].Trim());
                                chunkSize = oEndByte - oStartByte + 1;
                            }
                            else
                            {
                                // ContentLength is -1 when the server sends no length, which the
                                // chunkSize check below rejects.
                                chunkSize = fileManifest.Size = (int)response.ContentLength;
                            }

                            string contentDisposition = response.Headers["Content-Disposition"];
                            if (string.IsNullOrEmpty(contentDisposition) )
                            {
                                // Without Content-Disposition, the name is the last path segment
                                // of the final response URI.
                                fileManifest.FileName = Path.GetFileName(response.ResponseUri.ToString());
                            }
                            else
                            {

                                int start = contentDisposition.IndexOf("filename=");
                                if (start >= 0)
                                {
                                    // The value after "filename=" is kept without its quotes or
                                    // any parameters that follow.
                                    fileManifest.FileName = contentDisposition.Substring(start + "filename=".Length).Split(';')[0].Trim().Trim('"');
                                }
                            }

                            // Reached with -1 from a missing ContentLength. Zero is allowed and
                            // yields an empty array.
                            if (chunkSize < 0)
                            {
                                _log.Error("Invalid chunk size {0} in response from url {1}", chunkSize, url);
                                return RetCodes.Failed;
                            }

                            //read the response stream into buffer, growing it only as data arrives
                            Stream responseStream = response.GetResponseStream();
                            // Capped at 64 KB so a large range does not allocate its full size up
                            // front. With chunkSize 0 the block is empty and the loop below never
                            // runs.
                            byte[] block = new byte[Math.Min(chunkSize, 65536)];
                            using (MemoryStream received = new MemoryStream())
                            {
                                while (received.Length < chunkSize)
                                {
                                    // Never asks for more than the bytes still missing, so the
                                    // data is exactly chunkSize long.
                                    int read = responseStream.Read(block, 0, (int)Math.Min(block.Length, chunkSize - received.Length));
                                    // If the stream ends before chunkSize bytes arrive, the result
                                    // is Failed and data stays null.
                                    if (read <= 0)
                                    {
                                        return RetCodes.Failed;
                                    }
                                    received.Write(block, 0, read);
                                }
                                data = received.ToArray();
                            }

                            break;
                        case HttpStatusCode.NoContent:
                        case HttpStatusCode.MovedPermanently:
                        case HttpStatusCode.Forbidden:
                        case HttpStatusCode.NotFound:
                        case HttpStatusCode.Gone:
                            break;
                        default:
                            return RetCodes.Failed;
                    }
                }
            }
            catch (Exception x)
            {
                // Only WebException takes part in the 407 check and the direct fallback. Parse or
                // other errors fail at once.
                if (x is WebException)
                {
                    if (isAuthProxyRequired(x as WebException))
                    {
                        return RetCodes.AuthRequired;
                    }
                    else if (useConfiguredProxy)
                    {
                        // The direct retry reuses the same manifest, which may already hold values
                        // from the failed attempt.
                        var retVal = DownloadFileChunck(creds, url, fileManifest, startByte, chunkSize, out data, false);
                        return  retVal ;
                    }
                    else
                    {
                        _log.Info("Web request failed. Web Exception: " + x.ToString());
                        _log.Error(x);
                        tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", new string[] { "Upload file failed with msg: " + x.Message });
                        return RetCodes.Failed;
                    }
                }
                else
                {
                    _log.Error("Failed to download a chunck starting from {0} from url {1}, Exception {2}, {3}", startByte, url, x.Message, x.StackTrace);
                    _log.Error(x);
                    tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", new string[] { "Downloadchunk failed with msg: " + x.Message });
                    return RetCodes.Failed;
                }
            }
            finally
            {
                EnableServerCertificateValidation();
            }
            return RetCodes.Success;
        }




        /// <summary>
        /// The function uploads the file from the local disk location passed in the locPath string to the URL passed in the url string. On success it returns true on failure it returns false.
        /// </summary>
        /// <param name="creds">crendentials to be sent to proxy server</param>
        /// <param name="url">url to which to upload file</param>
        /// <param name="locPath">the local path of file on disk</param>
        /// <returns>1. Success  2. Failed 3.Auth required</returns>
        private RetCodes UploadFile(ICredentials creds, string url, string locPath, bool useConfiguredProxy = true)
        {
            _log.Info("Start uploading file {0} to URL {1}", locPath, url);
            HttpWebRequest request = null;
            Stream stream = null;
            HttpWebResponse response = null;
            BinaryReader formFileStream = null;

            try
            {
                request = WebRequest.Create(url) as HttpWebRequest;
                if (request == null)
                    throw new WebException("Bad request " + url);

              
                request.Method = "POST";
                // 20000 ms, which WebRequest applies to both the request stream and the response.
                request.Timeout = 20000;
                request.AllowAutoRedirect = false;
                request.Proxy = GetProxy(creds, url, useConfiguredProxy);

                DisableServerCertificateValidation();

                // The connection is opened here, before the file is read, so a missing file fails
                // after the connection has been opened.
                stream = request.GetRequestStream();

                // Read SQM file and write it to the stream
                formFileStream = new BinaryReader(new FileStream(locPath, FileMode.Open, FileAccess.Read));
                var reader = formFileStream;
                var buffer = new byte[65536];
                // Only the first block is checked for a byte order mark. Later blocks are sent
                // unchanged.
                int bytesRead = reader.Read(buffer, 0, buffer.Length);
                int readPos = 0;
                // If the first byte is 0xFE or 0xEF and the second is 0xBB or 0xFF, two bytes are
                // dropped from the start, or three for EF BB BF. For an empty file, bytesRead is 0 and
                // buffer[0] is still zero, so nothing is skipped and nothing is written.
                if (buffer[0] == (byte)0xFE || buffer[0] == (byte)0xEF)
                {    // Check for Byte Order Mark
                    if (buffer[1] == 0xBB || buffer[1] == 0xFF)
                    {   // If found, skip it
                        readPos += 2;
                        bytesRead -= 2;
                        if (buffer[0] == (byte)0xEF && buffer[1] == (byte)0xBB && buffer[2] == (byte)0xBF)
                        {
                            readPos += 1;
                            bytesRead -= 1;
                        }
                    }
                }
                if (formFileStream != null && stream != null)
                {
                    while (bytesRead > 0)
                    {   // Write buffer into the stream
                        // readPos is non-zero only for the first write, which starts after the
                        // skipped marker bytes.
                        stream.Write(buffer, readPos, bytesRead);
                        bytesRead = reader.Read(buffer, 0, buffer.Length);
                        readPos = 0;
                    }

                    // Close objects
                    stream.Flush();
                    // The request stream must be closed before GetResponse, or the request body is
                    // not complete.
                    stream.Close();
                    stream.Dispose();
                    stream = null;

                    formFileStream.Close();
                    formFileStream = null;
                }


                // Get response from the remote server and log the result and content
                _log.Verbose("SQM is written to http stream, now check upload status...");
                // Any non-200 response that does not throw falls through to the end of the method.
                response = request.GetResponse() as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    _log.Info("Upload suuccessful for file {0} ", locPath);
                    response.Close();
                    return RetCodes.Success;
                }
                if (response != null)
                {
                    response.Close();
                }
            }
            catch (Exception x)
            {
                _log.Info("Upload failed. Web request failed with exception: " + x.ToString());
                // Everything is released before the retry, so the direct attempt reopens the file
                // and the connection from scratch.
                if (request != null)
                {
                    request.Abort();
                }
                if (formFileStream != null)
                {
                    formFileStream.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
                if (response != null)
                {
                    response.Close();
                }
                // Only a WebException leads to the 407 check or the direct retry. File errors fail
                // at once.
                if (x is WebException)
                {
                    if (isAuthProxyRequired(x as WebException))
                    {
                        return RetCodes.AuthRequired;
                    }
                    if (useConfiguredProxy)
                    {
                        RetCodes retVal = UploadFile(creds, url, locPath,false);
                        return retVal;
                    }
                    else
                    {
                        tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", new string[] { "Upload file failed with msg: " + x.Message });
                        return RetCodes.Failed;
                    }
                }

                tsLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "PROFILE UPDATE", "PROFILEUPDATE_UPDATE_ERROR", new string[] { "Upload file failed with msg: " + x.Message });
                return RetCodes.Failed;

            }
            finally
            {
                EnableServerCertificateValidation();
            }


            return RetCodes.Failed;
        }

        #endregion //IHttpTransfer

        #region Utility Functions

        /// <summary>
        /// True only when the first proxy entry's credential source is a bool holding true. A
        /// string source means a named account is used instead.
        /// </summary>
        private bool IsDefaultCredentialUsed()
        {
            if (UpdateActionUtil.Instance._UAConfig != null && UpdateActionUtil.Instance._UAConfig.Proxy != null && UpdateActionUtil.Instance._UAConfig.Proxy.Length > 0)
            {
                System.Type type = UpdateActionUtil.Instance._UAConfig.Proxy[0].CredentialSource.Item.GetType();
                if (type == typeof(bool))
                {
                    string value = UpdateActionUtil.Instance._UAConfig.Proxy[0].CredentialSource.Item.ToString();
                    if (String.Compare(value, "true", true) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        ///  function to get the acount name from ua config
        /// </summary>
        /// <returns> Account name</returns>
        private string GetAccountName()
        {
            // A string credential source is the account name to look up. A bool source yields an
            // empty name, so GetUserInformation gives up.
            if (UpdateActionUtil.Instance._UAConfig != null && UpdateActionUtil.Instance._UAConfig.Proxy != null && UpdateActionUtil.Instance._UAConfig.Proxy.Length > 0)
            {
                System.Type type = UpdateActionUtil.Instance._UAConfig.Proxy[0].CredentialSource.Item.GetType();
                if (type == typeof(string))
                {
                    return UpdateActionUtil.Instance._UAConfig.Proxy[0].CredentialSource.Item.ToString();
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// function to get the max no of prompts 
        /// </summary>
        /// <returns> count of max prompts</returns>
        private int GetMaxCredentialPromptCount()
        {
            if (UpdateActionUtil.Instance._UAConfig != null && UpdateActionUtil.Instance._UAConfig.Proxy != null && UpdateActionUtil.Instance._UAConfig.Proxy.Length > 0)
            {
                // With no proxy entry the limit is 0, so the dialog is never shown.
                return Convert.ToInt32(UpdateActionUtil.Instance._UAConfig.Proxy[0].MaxCredentialPrompt);
            }
            return 0;
        }

        /// <summary>
        /// function to get the automatic credential and the credential collected from the dialog using json
        /// If there is no automatic credentails, function will send json request to prompt dialog and get the response from the this request
        /// </summary>
        /// <param name="username"> out parameter - user name</param>
        /// <param name="password">out parameter - password</param>
        /// <param name="domain"> out parameter - domain</param>
        /// <param name="force"> flag to enforce the prompt</param>
        /// <returns> true if the user name and password is available, false if not available</returns>
        private bool GetUserInformation(bool force, out string username, out string password, out string domain)
        {
            // Serialises credential lookups so that concurrent transfers cannot show several
            // dialogs or both bump the prompt count.
            lock (this)
            {
                bool result = false;
                username = string.Empty;
                password = string.Empty;
                domain = string.Empty;

               
                string accountName = GetAccountName();
                if (string.IsNullOrEmpty(accountName))
                {
                    _log.Info("account name is null");
                    return false;
                }

                if (!force)
                {
                    result = GetUserCredentialFromMultiAccount(accountName, out username, out password, out domain);
                }

                if (result == false)
                {
                    int maxCount = GetMaxCredentialPromptCount(); //get the control values
                    int promptCount = GetCurrentPromptCount(); //get the current prompt value
                    // The comparison is strict, so with a limit of 3 the dialog can be shown for
                    // counts 0, 1 and 2.
                    if (promptCount < maxCount)
                    {
                        PluginUserPrefImpl userPref = new PluginUserPrefImpl();
                        // The count is increased before the dialog is shown, so a cancelled dialog
                        // still uses up one of the allowed prompts.
                        userPref.UpdateProxyPref(promptCount + 1);//Increase the prompt count by one
                        _log.Info("Prompting credential dialog");
                        //promt credential dialog
                        string data = EPCmdProxy.Instance.ShowCredentialDialog(accountName);
                        // Any reply other than "OK", compared case-insensitively, counts as a
                        // cancel.
                        if (String.Compare(data, ProceedToConnect, true) != 0)
                        {
                            _log.Info("User has cancelled the credential dialog");
                            return false;
                        }

                        //query multiaccount manager to get the credential
                        result = GetUserCredentialFromMultiAccount(accountName, out username, out password, out domain);
                    }
                    else
                    {
                        _log.Info("Maximum credential dialog prompt reached for today. Max count : {0}", maxCount);
                        return false;
                    }
                }
                else
                {
                    _log.Info("Getting data from multiaccount manager Successful");
                }
                return result;
            }// lock (this)
        }
        /// <summary>
        /// function to get the no of time the credential dialog is prompted
        /// </summary>
        /// <returns>count for the number of times the credential dialog is prompted</returns>
        private int GetCurrentPromptCount()
        {
            PluginUserPrefImpl userPref = new PluginUserPrefImpl();
            int count = userPref.GetCredentialPromptCount();
            return count;
        }
        /// <summary>
        /// function to get the proxy credential from multi account manager using account name
        /// If the account name is empty, the function will get the master  account manager
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        private bool GetUserCredentialFromMultiAccount(string accountName, out string username, out string password, out string domain)
        {
            username = string.Empty;
            password = string.Empty;
            domain = string.Empty;
            AccountInfo info = new AccountInfo();
            bool result = false;
            MultiAccountMgr accountManager = MultiAccountMgr.Instance;
            if (string.IsNullOrEmpty(accountName))
            {
                result = accountManager.GetMasterAccount(ref info, false);
                _log.Info("Proxy account name is not available and using defualt master credentials");
            }
            else
            {
                result = accountManager.GetAccount(accountName, ref info);
            }

            if (result)
            {
                if (info.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME))
                {
                    username = info.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_USERNAME].Value;
                }
                if (info.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD))
                {
                    password = info.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD].Value;
                    if (string.IsNullOrEmpty(password))
                    {
                        _log.Info("Password is empty in account information ");
                    }

                }
                if (info.m_AccountAttributes.ContainsKey(ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN))
                {
                    domain = info.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN].Value;
                }

                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    // this condition is check whether we got the credentails in format domain\username : abcd12355\username
                    if (string.IsNullOrEmpty(domain))
                    {
                        // The split is at the last backslash. "CORP\jdoe" gives domain "CORP" and
                        // user "jdoe", and "a\b\c" gives domain "a\b" and user "c".
                        int index = username.LastIndexOf('\\');
                        if (index != -1)
                        {
                            domain = username.Substring(0, index);
                            // The length excludes the domain and the one backslash character. For
                            // "CORP\jdoe" that is 9 - 4 - 1 = 4.
                            int len = username.Length - domain.Length - 1; // one escape sequence for the back-slash '\'
                            username = username.Substring(index + 1, len);
                        }
                    }

                    // Only whether a password was found is logged, never its value.
                    _log.Info("User Data : {0}, Password found : {1}  Domain: {2}", username, !string.IsNullOrEmpty(password), domain);
                    return true;
                }//if (!string.IsNullOrEmpty(username) && => end of if statement
            }//if (result) => end of if statement
            _log.Info("Proxy Credentials are not available");
            return false;
        }

        /// <summary>
        /// Credentail accessor for password manager and windows default credential
        /// </summary>
        /// <param name="force"> flag to enforce the prompt dialog</param>
        /// <returns> network credential</returns>
        private ICredentials GetCredentials(bool force = false)
        {
            ICredentials result = null;
            if (IsDefaultCredentialUsed())
            {
                // Windows credentials are returned without a prompt, so the force flag has no
                // effect on this path.
                result = CredentialCache.DefaultCredentials;
                _log.Info("Default windows credential used for proxy authentication");
            }
            else
            {
                string username = string.Empty;
                string password = string.Empty;
                string domain = string.Empty;

                if (GetUserInformation(force, out username, out password, out domain))
                {
                    // Null is returned when no credentials could be obtained, and callers treat
                    // null as the end of their retry loop.
                    result = new NetworkCredential(username, password) { Domain = domain };
                }
            }
            return result;
        }

        /// <summary>
        ///  function to check whether the current satus is authetication required
        /// </summary>
        /// <param name="web"> web exception object</param>
        /// <returns> true if proxy authetication is needed else false</returns>
        private bool isAuthProxyRequired(WebException web)
        {
            // A 407 is detected by its status code text appearing in the exception message, and
            // only for protocol errors.
            if ((web.Status == WebExceptionStatus.ProtocolError))
            {
                string output = web.Message;
                if (output.Contains("407")) //Authetication required
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets filename from http response header
        /// This function tries to extract the file name attribuite from http response header.
        /// </summary>
        /// <param name="webClient"></param>
        /// <returns>filename given in HTTP response header</returns>
        /// <remarks>If there is no file name in the header an empty string is returned</remarks>
        private string GetFilenameFromHeader(sydeTixWebClient webClient)
        {

            /*NOTE: This function just extracts the filename given in the http response header. 
             * Callers should ensure the path is still under the expected directory or expected file name */
            string filename = string.Empty;

            // ResponseHeaders is only filled after a request has completed on this client.
            string contentDisposition = webClient.ResponseHeaders["Content-Disposition"];
            if (!string.IsNullOrEmpty(contentDisposition))
            {

                int start = contentDisposition.IndexOf("filename=");
                if (start >= 0)
                {
                    // The text after "filename=" is returned without its quotes or any
                    // trailing parameters.
                    filename = contentDisposition.Substring(start + "filename=".Length).Split(';')[0].Trim().Trim('"');
                }
            }

            return filename;
        }

        /// <summary>
        /// Checks and notify any server or client certificate errors.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns>true if the certificate is valid</returns>
        private bool CertificateValidationCallBack(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Only a certificate with no policy errors is accepted.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // Only the first matching error category is logged, even when several flags are set.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                _log.Info("Server certificate is not available");
            }
            else if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                _log.Info("The certificate name does not match the authenticated name");
            }
            else if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                _log.Info("There are certificate chain errors");
            }
            _log.Info("Certificate errors found, connection rejected");

            return false;
        }

        /// <summary>
        /// This sets the global callback again on every call. It affects all HTTPS requests in the
        /// process while it is in place.
        /// </summary>
        private void DisableServerCertificateValidation()
        {
            ServicePointManager.CheckCertificateRevocationList = false;
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateValidationCallBack);
        }

        private void EnableServerCertificateValidation()
        {
            // Only revocation checking is restored. The callback set in
            // DisableServerCertificateValidation stays installed.
            ServicePointManager.CheckCertificateRevocationList = true;
        }
        #endregion // Utility Functions
    }
}
