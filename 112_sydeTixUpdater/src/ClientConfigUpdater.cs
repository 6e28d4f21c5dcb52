/*
 * Downloads a client configuration zip with an HTTP GET, saves it in the update temp folder and
 * unpacks it there, reporting progress through a callback supplied by the caller.
 * GetConfigurationUpdate checks the callback, network availability and URL, then asks RESTHelper
 * for the status text, headers and body. HandleServerResponse turns the status into an outcome. On
 * OK, HandleHttpOKResponse names the file with GetZipFilename, writes it and unzips it, passing
 * the caller's list along so it collects the extracted paths. The callback is kept in instance
 * state and must be stored by GetConfigurationUpdate before SendNotificationMessage can deliver
 * anything.
 */
using sydeTix.Constants;
using sydeTix.Http;
using sydeTix.Logger;
using sydeTix.galroLor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace sydeTix.Updater
{
    /// <summary>
    /// Holds the names of System.Net.HttpStatusCode members as strings, plus the response header
    /// name that GetZipFilename looks up.
    /// </summary>
    static class HTTPResponseConsts
    {
        // http://msdn.microsoft.com/en-us/library/system.net.httpstatuscode.aspx
        internal const string Continue = "Continue";
        internal const string SwitchingProtocols = "SwitchingProtocols";
        internal const string OK = "OK";
        internal const string Created = "Created";
        internal const string Accepted = "Accepted";
        internal const string NonAuthoritativeInformation = "NonAuthoritativeInformation";
        internal const string NoContent = "NoContent";
        internal const string ResetContent = "ResetContent";
        internal const string PartialContent = "PartialContent";
        internal const string MultipleChoices = "MultipleChoices";
        internal const string Ambiguous = "Ambiguous";
        internal const string MovedPermanently = "MovedPermanently";
        internal const string Moved = "Moved";
        internal const string Found = "Found";
        internal const string Redirect = "Redirect";
        internal const string SeeOther = "SeeOther";
        internal const string RedirectMethod = "RedirectMethod";
        internal const string NotModified = "NotModified";
        internal const string UseProxy = "UseProxy";
        internal const string Unused = "Unused";
        internal const string TemporaryRedirect = "TemporaryRedirect";
        internal const string RedirectKeepVerb = "RedirectKeepVerb";
        internal const string BadRequest = "BadRequest";
        internal const string Unauthorized = "Unauthorized";
        internal const string PaymentRequired = "PaymentRequired";
        internal const string Forbidden = "Forbidden";
        internal const string NotFound = "NotFound";
        internal const string MethodNotAllowed = "MethodNotAllowed";
        internal const string NotAcceptable = "NotAcceptable";
        internal const string ProxyAuthenticationRequired = "ProxyAuthenticationRequired";
        internal const string RequestTimeout = "RequestTimeout";
        internal const string Conflict = "Conflict";
        internal const string Gone = "Gone";
        internal const string LengthRequired = "LengthRequired";
        internal const string PreconditionFailed = "PreconditionFailed";
        internal const string RequestEntityTooLarge = "RequestEntityTooLarge";
        internal const string RequestUriTooLong = "RequestUriTooLong";
        internal const string UnsupportedMediaType = "UnsupportedMediaType";
        internal const string RequestedRangeNotSatisfiable = "RequestedRangeNotSatisfiable";
        internal const string ExpectationFailed = "ExpectationFailed";
        internal const string InternalServerError = "InternalServerError";
        internal const string NotImplemented = "NotImplemented";
        internal const string BadGateway = "BadGateway";
        internal const string ServiceUnavailable = "ServiceUnavailable";
        internal const string GatewayTimeout = "GatewayTimeout";
        internal const string HttpVersionNotSupported = "HttpVersionNotSupported";

        internal const string HdrContentDisposition = "Content-Disposition";

    }

    /// <summary>
    /// Downloads the configuration zip and unpacks it into the update temp folder.
    /// </summary>
    internal class ClientConfigUpdater
    {
        #region Private Data Members

        /// <summary>
        /// GetZipFilename searches the Content-Disposition value for this marker and takes
        /// everything after it, up to the end of the value, as the file name.
        /// </summary>
        private const string HdrToken = "filename=";
        /// <summary>
        /// Static, so one logger serves every instance of the class.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// Holds the callback passed to GetConfigurationUpdate; SendNotificationMessage does
        /// nothing while it is null.
        /// </summary>
        private event UpdateNotificationCallback _updateNotificationEvent;


        #endregion

        /// <summary>
        /// Does the actual work of download and saving config updates.
        /// </summary>
        /// <param name="serverURL">The REST config service endpoint.</param>
        /// <param name="filePaths">Newly added file names(full paths).</param>
        /// <param name="notificationCallback">Notifies caller when important event happen during update.</param>
        /// <returns>True if update was successful.</returns>
        internal bool GetConfigurationUpdate(string serverURL, out List<string> filePaths, UpdateNotificationCallback notificationCallback)
        {
            // Assigned first so the out list exists on every return path, including the early
            // failures below; it stays empty unless an OK response is unpacked.
            filePaths = new List<string>();
            // A null callback fails with only a log entry, because no notification could be
            // delivered.
            if (notificationCallback == null)
            {
                _log.Info("Notification callback can't be null");
                return false;
            }
            //// Setup the Constructor properties
            bool isUpdateSuccess = false;
            // Stored before the first SendNotificationMessage call; any notification sent earlier
            // would be dropped.
            this._updateNotificationEvent = notificationCallback;

            //// Check if client has access to internet
            var networkDetector = new NetworkDetector();
            bool isInternetConnected = networkDetector.IsConnected();
            // With no network interface available, no request is made, and the caller gets one
            // Error/Done message and false.
            if (!isInternetConnected)
            {
                _log.Error("Client can't detect internet connection!!");
                this.SendNotificationMessage(EnumUpdateNotificationCode.Error, EnumUpdateProgressState.Done, "No Internet connection detected. Please make sure your wireless switch is on or your ethernet cable is plugged in.");
            }
            else
            {
                //// Endpoint to pull the config updates
                string uri = serverURL;
                // An empty URL fails with a log entry but no notification, so the caller sees only
                // the false result.
                if (string.IsNullOrEmpty(uri))
                {
                    _log.Error("Config service URI is null or empty");
                    return isUpdateSuccess;
                }

                //// Try to connect to distribution server to pull the config data
                try
                {
                    var restHelper = new RESTHelper();
                    Dictionary<string, string> responseHeader = new Dictionary<string, string>();
                    byte[] responseBody = null;
                    // The Downloading notice goes out before the blocking GET, so the caller can show
                    // progress while the download runs.
                    this.SendNotificationMessage(EnumUpdateNotificationCode.Info, EnumUpdateProgressState.InProgress, "Downloading the configuration file from the server...");
                    // Blocks until the connector finishes; the returned status text is what
                    // HandleServerResponse parses as an HttpStatusCode name.
                    var httpCode = restHelper.PerformHttpGet(uri, ref responseHeader, ref responseBody);
                    _log.Info("Received HTTP code {0}", httpCode);
                    // Any exception from the GET or the response handling lands in the catch
                    // below, where it is logged; the result stays false and no Done notification
                    // follows the Downloading notice.
                    isUpdateSuccess = HandleServerResponse(httpCode, responseHeader, responseBody, filePaths);
                }
                catch (Exception httpEx)
                {
                    // Unable to connect
                    _log.Error(httpEx);
                }
            }
            return isUpdateSuccess;
        }

        private bool HandleServerResponse(string httpCode, IDictionary<string, string> responseHeader
            , byte[] responseData, List<string> filePaths)
        {
            var isSuccess = false;
            
            HttpStatusCode httpStatusCode;
            // A null status is passed on as an empty string, so the parser never receives null.
            EnumUtil.TryParse(httpCode ?? string.Empty, true, out httpStatusCode);
            // Only the OK branch can return true. Every other status returns false after an
            // Error/Done message, except a 404 with no body, which sends nothing.
            switch (httpStatusCode)
            {
                case HttpStatusCode.OK:
                        {
                            isSuccess = HandleHttpOKResponse(responseHeader, responseData, filePaths);
                        }
                        break;
                // A 404 with a null body sends no message at all, so the caller gets only the
                // Downloading notice and a false result.
                case HttpStatusCode.NotFound:
                        {
                            // No data means not update.
                            if (responseData != null)
                            {
                                SendNotificationMessage(EnumUpdateNotificationCode.Error, EnumUpdateProgressState.Done, "No update is available.");
                            }
                        }
                        break;
                case HttpStatusCode.BadRequest:
                        {
                            SendNotificationMessage(EnumUpdateNotificationCode.Error, EnumUpdateProgressState.Done, "Server could not understand request sent by client.");
                        }
                        break;
                // Treated as no update, but still reported with the Error code and the Done state.
                case HttpStatusCode.NotModified:
                    {
                        SendNotificationMessage(EnumUpdateNotificationCode.Error, EnumUpdateProgressState.Done, "No update is available");
                    }
                    break;
                // Covers every other status, such as redirects and server errors, and any status
                // text that matched none of the cases above.
                default:
                        {
                            SendNotificationMessage(EnumUpdateNotificationCode.Error, EnumUpdateProgressState.Done, "Error during download,Please contact helpdesk for help");
                        }
                        break;
            }

            return isSuccess;
        }

        private bool HandleHttpOKResponse(IDictionary<string, string> responseHeader, byte[] responseData, List<string> filePaths)
        {
            bool success = false;

            // A null body sends no message and returns false; an empty but non-null body is still
            // written and handed to the unzip routine.
            if (responseData != null)
            {
                string filename = this.GetZipFilename(responseHeader);
                // Reading this property creates the folder when it is missing, so the file write
                // below has a directory to go into.
                var updateTempDir = UpdaterHelper.UpdateTempFolderPath;
                var fullzipPath = Path.Combine(updateTempDir, filename);
                try
                {
                    //// Save the file to temp location for future updates
                    var fileInfo = new FileInfo(fullzipPath);
                    // FileInfo.Create overwrites a file of the same name, so a repeated download
                    // with the same header name replaces the older zip.
                    using (var fs = fileInfo.Create())
                    {
                        fs.Write(responseData, 0, responseData.Length);
                    }
                    // Once the stream is closed, the zip is unpacked into the same temp folder.
                    // The list's Add method is passed as a callback, so the paths it receives
                    // reach the caller through the out parameter.
                    _log.Info("Config zip file {0} created successfully ", fullzipPath);

                    //// Unzip the configuration file.
                    success = FileUtilities.UnzipArchive(fullzipPath, updateTempDir, true, null, filePaths.Add);
                }
                catch (Exception ex)
                {
                    // A failed write or unzip is logged and leaves the result false; the notice
                    // below is still sent.
                    _log.Error("Config update failed : {0} Exception : {1}", fullzipPath, ex);
                }
                // Sent for every non-null body, whether or not saving and unzipping succeeded, and
                // with InProgress rather than Done.
                this.SendNotificationMessage(EnumUpdateNotificationCode.Info, EnumUpdateProgressState.InProgress, "Download finished.");
            }

            return success;
        }

        private string GetZipFilename(IDictionary<string, string> responseHeaders)
        {
            string zipFilename = null;
            string contentDispStr;
            int hdrTokenIndex = -1;

            // The key is looked up in lower case, so it matches only if the header dictionary
            // holds lower-case keys or compares keys without regard to case.
            if (responseHeaders.TryGetValue(HTTPResponseConsts.HdrContentDisposition.ToLower(), out contentDispStr) && contentDispStr != null)
            {
                hdrTokenIndex = contentDispStr.IndexOf(HdrToken);
            }

            // For "attachment; filename=a.zip" the marker sits at index 12. The name starts at 12
            // + 9 = 21 and runs to the end of the string, giving "a.zip".
            if (hdrTokenIndex >= 0)
            {
                // Format: Content-Disposition:attachment; filename=ConfigurationData_CA_775.900.24.9.0_290813_071346.zip
                int firstIndexOfFilename = hdrTokenIndex + HdrToken.Length;
                int lenFilename = contentDispStr.Length - firstIndexOfFilename;
                // Path.GetFileName drops any directory part, so a value like "dir/a.zip" yields
                // "a.zip" and the file is written directly in the temp folder.
                zipFilename = Path.GetFileName(contentDispStr.Substring(firstIndexOfFilename, lenFilename));
                // Blank results and the bare "." or ".." names are rejected, and the fallback
                // below is used instead.
                if (string.IsNullOrWhiteSpace(zipFilename) || zipFilename.Trim() == "." || zipFilename.Trim() == "..")
                {
                    zipFilename = null;
                }
            }

            if (zipFilename == null)
            {
                // The fallback name comes from the local clock, down to the second, in
                // year-month-day then hour-minute-second order. Two downloads in the same second
                // therefore get the same name.
                zipFilename = DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".zip";
            }
     
            return zipFilename;
        }

        private void SendNotificationMessage(EnumUpdateNotificationCode notificationCode, EnumUpdateProgressState updateProgressState, string notificationMessage)
        {
            // With no stored callback, nothing is sent; GetConfigurationUpdate stores it before
            // any call reaches here.
            if (this._updateNotificationEvent != null)
            {
                var notificationArg = new UpdateNotificationArg();
                notificationArg.NotificationCode = notificationCode;
                notificationArg.NotificationMessage = notificationMessage;
                notificationArg.UpdateProgressState = updateProgressState;
                // The delegate is invoked synchronously on the calling thread, so the update waits
                // until the handler returns.
                this._updateNotificationEvent(notificationArg);
            }
        }

    }
}
