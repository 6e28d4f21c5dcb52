/*
 * Turns an application event, passed in as a serialized string, into an "SQMApplication" SQM
 * record and writes it through the shared SQMDataCollector.
 * ApplicationRecord.CreateApplicationDetails parses the string into ApplicationDetails, and its
 * lowercased AppType picks the record subclass. The common application and session fields become
 * attributes, and VPN or ROP events add their own fields. Three private mappers turn the status
 * enums into the display strings defined as constants here. Every attribute value passes through
 * SecurityElement.Escape before it is set. Empty input, a missing record, an unparsed event,
 * missing application fields or any exception give false.
 */
namespace sydeTix.SQM.SQMRecorder
{
    using System;
    using System.Linq;

    using Microsoft.Win32;

    using sydeTix.galroLor;
    using sydeTix.Constants;
    using sydeTix.Logger;
    using sydeTix.SensitiveDataStore;
    using sydeTix.SQM.SQMRecord;
    using sydeTix.SQM.DataCollector;
    using System.Security;
    /// <summary>
    /// Unlike the other record helpers in this namespace, this class does not derive from
    /// SQMAbstractHelper, so there is no install-ID fallback: clientid is whatever GetDialerId
    /// returns.
    /// </summary>
    public class SQMApplicationHelper
    {
        #region Private fields

        /*SQM constants*/
        //define a constant for sqmrecord class
        private const string SqmRecordClass = "SQMApplication";

        #endregion Private fields
        /// <summary>
        /// Lowercase texts written to connectionresult, and to the ROP status attribute, by
        /// GetConnectionResult.
        /// </summary>
        private const string CONNECTION_RESULT_SUCCESS = "success";
        private const string CONNECTION_RESULT_FAIL = "fail";
        private const string CONNECTION_RESULT_UNKNOWN = "unknown";

        /// <summary>
        /// Display texts written to the connectionstatus attribute by GetConnectionStatusCode.
        /// </summary>
        private const string CONNECTION_STATUS_UNKNOWN = "Unknown";
        private const string CONNECTION_STATUS_SUCCESS = "Connection Success";
        private const string CONNECTION_STATUS_CANCELLED_BY_USER = "Cancelled By User";
        private const string CONNECTION_STATUS_DROPPED_BY_POLICY = "Dropped By Policy";
        private const string CONNECTION_STATUS_AUTH_FAILURE = "Authentication Failure";
        private const string CONNECTION_STATUS_INVALID_CONFIG = "Invalid Configuration";
        private const string CONNECTION_STATUS_CONNECTION_TIMEOUT = "Connection Timeout";
        private const string CONNECTION_STATUS_INTERNAL_VPN_ERROR = "Internal VPN Error";
        private const string CONNECTION_STATUS_VPN_UNMONITORED = "VPN Monitoring Disabled";

        /// <summary>
        /// Display texts written to the disconnectreason attribute by GetDisconnectReasonCode.
        /// </summary>
        private const string DISCONNECT_STATUS_UNKNOWN = "Unknown";
        private const string DISCONNECT_STATUS_DISCONNECTED_BY_USER = "Disconnected By User";
        private const string DISCONNECT_STATUS_DISCONNECTED_BY_POLICY = "Disconnected By Policy";

        #region Public Functions

        /// <summary>
        /// Method to create the SQM record for Application
        /// </summary>
        /// <returns>SQM Application record</returns>
        public bool SQMCreateApplicationRecord(string xmlAppRecordString)
        {
            try
            {
                // check if nothing came inside then just return back with valid action code
                if (string.IsNullOrEmpty(xmlAppRecordString))
                {
                    return false;
                }
                ApplicationRecord applicationRecord = new ApplicationRecord();
                ApplicationDetails apd = applicationRecord.CreateApplicationDetails(xmlAppRecordString);
                string apptype = string.Empty;
                if (apd != null)
                {
                    // For example, AppType VPN gives subclass "vpn"; a null parse result leaves
                    // the subclass empty, but the method then returns false before writing
                    // anything.
                    apptype = apd.AppType.ToString().ToLower();
                }
                //Create a SQMApplication SQMRecord from SQMDataCollector
                ISQMRecord record = SQMDataCollector.Instance.GetSQMRecord(SqmRecordClass, apptype);

                // A null record from the collector means nothing is written and false is returned.
                if (record != null)
                {
                    string clientID = USID.Instance.GetDialerId();
                    record.SetAttribute("clientid", SecurityElement.Escape(clientID));
                    // If parsing gave null, the record obtained above is never written and the
                    // method returns false.
                    if (apd != null)
                    {
                        // apptype keeps the enum's own casing, while the subclass above was
                        // lowercased.
                        record.SetAttribute("apptype", SecurityElement.Escape(apd.AppType.ToString()));                       
                        record.SetAttribute("launchtrigger", SecurityElement.Escape(apd.LaunchTrigger.ToString()));


                        // Name and version are required: without CommonApplicationFields the
                        // method returns false and the partly filled record is never written.
                        if (apd.CommonApplicationFields != null)
                        {
                            record.SetAttribute("name", SecurityElement.Escape(apd.CommonApplicationFields.AppName));
                            record.SetAttribute("softwareversion", SecurityElement.Escape(apd.CommonApplicationFields.AppVersion));
                        }
                        else
                        {
                            return false;
                        }
                        // Session fields are optional; when they are absent the record is still
                        // written, just without connection, time, session or user attributes.
                        if (apd.CommonSessionFields != null)
                        {
                            record.SetAttribute("connectionresult", SecurityElement.Escape(GetConnectionResult(apd.CommonSessionFields.ConnectionStatus)));
                            record.SetAttribute("connectionstatus", SecurityElement.Escape(GetConnectionStatusCode(apd.CommonSessionFields.ConnectionStatusCode)));
                            record.SetAttribute("disconnectreason", SecurityElement.Escape(GetDisconnectReasonCode(apd.CommonSessionFields.DisconnectReasonCode)));
                            // Times are formatted by DateTimeUtility.FormatDate and then escaped
                            // like the other values.
                            string endTime = DateTimeUtility.FormatDate(apd.CommonSessionFields.EndTime);
                            record.SetAttribute("endtime", SecurityElement.Escape(endTime));
                            record.SetAttribute("index", SecurityElement.Escape(apd.CommonSessionFields.Index.ToString()));
                            record.SetAttribute("vpnSessionId", SecurityElement.Escape(apd.CommonSessionFields.SessionId));
                            // sessionid is the current session reported by USID, distinct from
                            // vpnSessionId, which comes from the parsed event.
                            string sessionid = USID.Instance.GetCurrentSessionID();
                            record.SetAttribute("sessionid", SecurityElement.Escape(sessionid));
                            // Stage is stored lowercased, like the subclass.
                            record.SetAttribute("stage", SecurityElement.Escape(apd.CommonSessionFields.Stage.ToString().ToLower()));
                            string starttime = DateTimeUtility.FormatDate(apd.CommonSessionFields.StartTime);
                            record.SetAttribute("starttime", SecurityElement.Escape(starttime));
                            record.SetAttribute("userid", SecurityElement.Escape(apd.CommonSessionFields.UserId));
                        }
                        // Only VPN and ROP add type-specific attributes; any other AppType is
                        // written with the common fields alone.
                        switch (apd.AppType)
                        {
                            case ApplicationType.VPN:
                                if (apd.VpnApplication != null)
                                {
                                    #region

                                    // Gateway is set only when the VPN-specific part was parsed;
                                    // otherwise a VPN record carries no gateway.
                                    record.SetAttribute("gateway", SecurityElement.Escape(apd.VpnApplication.Gateway));

                                    #endregion
                                }

                                break;
                            case ApplicationType.ROP:
                                if (apd.RopApplication != null)
                                {
                                    // ROP records add the ROP identifier, the execution date
                                    // formatted by DateTimeUtility, and the execution status.
                                    record.SetAttribute("ropuid", SecurityElement.Escape(apd.RopApplication.ROPUID));                                
                                    string RopExecDate = DateTimeUtility.FormatDate(apd.RopApplication.ExecutionDate);
                                    record.SetAttribute("date", SecurityElement.Escape(RopExecDate));
                                    // ExecutionStatus reuses the success, fail or unknown mapping
                                    // used for connectionresult.
                                    record.SetAttribute("status", SecurityElement.Escape(GetConnectionResult(apd.RopApplication.ExecutionStatus)));
                                }
                                break;
                        }

                        // call the SQM write
                        SQMDataCollector.Instance.WriteSQMRecord(record);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                   
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, the collector or the write all end here and turn into
                // false.
                string sTest = ex.Message;
                return false;
            }
        }

        #endregion Public Functions
        /// <summary>
        /// Get connection Result
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private string GetConnectionResult(AppConnectionStatus status)
        {
            string result;

            // Fail, Success and Unknown map to "fail", "success" and "unknown"; any other enum
            // value gives an empty string, which is still set as the attribute.
            switch (status)
            {
                case AppConnectionStatus.Fail:
                    result = CONNECTION_RESULT_FAIL;
                    break;
                case AppConnectionStatus.Success:
                    result = CONNECTION_RESULT_SUCCESS;
                    break;
                case AppConnectionStatus.Unknown:
                    result = CONNECTION_RESULT_UNKNOWN;
                    break;
                default:
                    result = string.Empty;
                    break;
            }
            return result;

        }


        /// <summary>
        /// Get disconnect status code
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private string GetDisconnectReasonCode(AppDisconnectReasonCode status)
        {
            string result;

            // Only the two explicit disconnect reasons produce text; for example,
            // DisconnectedByUser gives "Disconnected By User".
            switch (status)
            {
                case AppDisconnectReasonCode.DisconnectedByPolicy:
                    result = DISCONNECT_STATUS_DISCONNECTED_BY_POLICY;
                    break;
                case AppDisconnectReasonCode.DisconnectedByUser:
                    result = DISCONNECT_STATUS_DISCONNECTED_BY_USER;
                    break;
                // Unknown gives an empty string, not DISCONNECT_STATUS_UNKNOWN.
                case AppDisconnectReasonCode.Unknown:
                default:
                    result = string.Empty;
                    break;
            }
            return result;

        }

        /// <summary>
        /// Gets the connection status code.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <returns></returns>
        private string GetConnectionStatusCode(AppConnectionStatusCode status)
        {
            string result;

            // Each named code maps to its display text, for example ConnectionTimeOut gives
            // "Connection Timeout"; values not listed fall to the empty-string default.
            switch (status)
            {
                case AppConnectionStatusCode.AuthenticationFailed:
                    result = CONNECTION_STATUS_AUTH_FAILURE;
                    break;
                case AppConnectionStatusCode.CancelledByUser:
                    result = CONNECTION_STATUS_CANCELLED_BY_USER;
                    break;
                case AppConnectionStatusCode.ConnectionTimeOut:
                    result = CONNECTION_STATUS_CONNECTION_TIMEOUT;
                    break;
                case AppConnectionStatusCode.DroppedByPolicy:
                    result = CONNECTION_STATUS_DROPPED_BY_POLICY;
                    break;
                case AppConnectionStatusCode.InternalVPNError:
                    result = CONNECTION_STATUS_INTERNAL_VPN_ERROR;
                    break;
                case AppConnectionStatusCode.InvalidConfiguration:
                    result = CONNECTION_STATUS_INVALID_CONFIG;
                    break;
                case AppConnectionStatusCode.VPNUnmonitored:
                    result = CONNECTION_STATUS_VPN_UNMONITORED;
                    break;
                case AppConnectionStatusCode.Success:
                    result = CONNECTION_STATUS_SUCCESS;
                    break;
                // Unknown gives an empty string, not CONNECTION_STATUS_UNKNOWN.
                case AppConnectionStatusCode.Unknown:
                default:
                    result = string.Empty;
                    break;
            }

            return result;
        }

        
    }
}
