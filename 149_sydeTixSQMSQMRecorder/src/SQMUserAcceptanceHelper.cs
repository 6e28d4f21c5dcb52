using System;
using sydeTix.Logger;

namespace sydeTix.SQM.SQMRecorder
{
    using sydeTix.Constants;
    using sydeTix.EngineDefinitions;
    using sydeTix.EPcmdHelper;
    using sydeTix.galroLor;
    using sydeTix.SQM.DataCollector;
    using sydeTix.SQM.SQMRecord;
    using sydeTix.SensitiveDataStore;

    /// <summary>
    /// Info pertaining to the User acceptance events
    /// </summary>
    public class SQMUserAcceptanceParams
    {
        /// <summary>
        /// Session ID of the connection 
        /// First connection this will be NULL
        /// </summary>
        public string SessionId
        {
            // When SessionId is null the "sessionid" attribute is left out of the record.
            get; set;
        }

        /// <summary>
        /// If the user accepted the update or not
        /// </summary>
        public EnumUserAccepted Accepted
        {
            get; set;
        }

        private string _date;

        /// <summary>
        /// Date in UTC
        /// </summary>
        public string AcceptDate
        {
            // Formatted on read; the raw value is whatever the setter stored.
            get { return DateTimeUtility.FormatDate(_date); }
            set { _date = value; }
        }

        /// <summary>
        /// Source of the acceptance
        /// </summary>
        public EnumUserAcceptanceSource Matter
        {
            get; set;
        }
    }
    /// <summary>
    ///  Helper class for User Acceptance SQM
    /// </summary>
    public class SQMUserAcceptanceHelper
    {
        private const string SqmRecordClass = "SQMUserAcceptance";  //Major Tag exposed to Cloud

        private const string SqmSubClass = "useracceptance";    //Sub tag under SQMUserAcceptance

        /// <summary>
        /// Called after a Software Acceptance ENT happens
        /// Need to read the registry, check if a var exists and send the value
        /// </summary>
        public void CheckForSoftwareAcceptance()
        {
            //Build Enterprise command
            string cmd = string.Format("{0} {1}",
                "var /get ", "SoftwareUpdateAccepted");
            // Filled by the enterprise command and reused for the output of the delete command.
            string value;
            //Execute enterprise command
            int result = EPCmdProxy.Instance.ExecuteEPCmd(cmd, out value);
            // A result of 0 means success; on any other result the variable is neither read nor
            // deleted.
            if (result == 0)
            {
                //Read the registry value to find if the user accepted or not
                if (!string.IsNullOrEmpty(value))
                {
                    EnumUserAccepted accepted = EnumUserAccepted.No;
                    // Matching ignores case, so "YES" and "yes" both map to Yes.
                    switch (value.ToLower())
                    {
                        case "yes":
                            accepted = EnumUserAccepted.Yes;
                            break;
                        case "no":
                            accepted = EnumUserAccepted.No;
                            break;
                        case "postponed":
                            accepted = EnumUserAccepted.Postponed;
                            break;
                        default:
                            // Any other value returns here, before the delete below runs, so the
                            // variable is kept.
                            return;
                    }

                    SQMUserAcceptanceParams param = new SQMUserAcceptanceParams();
                    // The "u" format gives the sortable universal form, for example 2000-01-02
                    // 03:04:05Z.
                    param.AcceptDate = DateTime.UtcNow.ToString("u");
                    param.Accepted = accepted;
                    param.Matter = EnumUserAcceptanceSource.SoftwareUpdate;
                    SQMCreateUserAcceptanceRecord(param);
                }
                //Clean up the var
                cmd = string.Format("{0} {1}",
                    "var /delete ", "SoftwareUpdateAccepted");
                // Deleting the variable after it has been read stops the same answer from being
                // recorded again on a later check; an empty value is deleted too.
                EPCmdProxy.Instance.ExecuteEPCmd(cmd, out value);
            }
        }
        /// <summary>
        /// Method to create SQM record for User acceptance during software updates
        /// </summary>
        /// <param name="acceptanceParams"></param>
        /// <returns></returns>
        public bool SQMCreateUserAcceptanceRecord(SQMUserAcceptanceParams acceptanceParams)
        {
            try
            {
                //Create record
                ISQMRecord sqmRecord = SQMDataCollector.Instance.GetSQMRecord(SqmRecordClass, SqmSubClass);
                if (sqmRecord != null)
                {
                    //Get USID
                    string clientId = USID.Instance.GetDialerId();

                    sqmRecord.SetAttribute("clientid", System.Security.SecurityElement.Escape(clientId));

                    if (acceptanceParams.SessionId != null)
                        sqmRecord.SetAttribute("sessionid", System.Security.SecurityElement.Escape(acceptanceParams.SessionId));

                    // Enum names are lower-cased, so Postponed is sent as "postponed".
                    sqmRecord.SetAttribute("accepted", System.Security.SecurityElement.Escape(acceptanceParams.Accepted.ToString().ToLower()));

                    sqmRecord.SetAttribute("date", System.Security.SecurityElement.Escape(acceptanceParams.AcceptDate));

                    sqmRecord.SetAttribute("matter", System.Security.SecurityElement.Escape(acceptanceParams.Matter.ToString().ToLower()));
                    //Commit
                    SQMDataCollector.Instance.WriteSQMRecord(sqmRecord);

                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                string message = e.Message;
                return false;
            }
        }
    }
}
