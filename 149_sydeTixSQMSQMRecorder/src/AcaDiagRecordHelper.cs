/*
 * Records an ACA migration diagnostic. The public CreateAcaMigrationDiagRecord serializes an
 * AcaMigartionRecordPayload to JSON through PrepareWiFidetails. It then hands the text to
 * CreateAcaMigartionDiagRecord, which asks the shared SQMDataCollector for a "Diag"/"acamigration"
 * record, fills its extended attributes and writes it. Exceptions at either stage are logged and
 * reported as false rather than thrown.
 */
using System;
using System.Linq;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.ConfigMgr;
using System.Security;
using sydeTix.SensitiveDataStore;
using sydeTix.SQM.SQMRecord;
using sydeTix.SQM.DataCollector;
using sydeTix.SQM.DiagRecorder;

namespace sydeTix.SQM.SQMRecorder
{
    public class AcaDiagRecordHelper : SQMAbstractHelper
    {
        #region Private fields

        /// <summary>
        /// Static, so every instance of this helper shares one logger created with an empty prefix
        /// argument.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("", true);

        /*SQM constants*/
        //define a constant for sqmrecord class
        private const string SqmRecordClass = "Diag";
        /// <summary>
        /// Used both as the record subclass and as the name of the attribute that carries the JSON
        /// body.
        /// </summary>
        private const string SqmSubClass = "acamigration";

        #endregion Private fields

        #region Private Functions
        private bool CreateAcaMigartionDiagRecord(string diagDetails)
        {
            try
            {
                //Create an ACA migration DiagRecord from SQMDataCollector
                ISQMRecord record = SQMDataCollector.Instance.GetSQMRecord(SqmRecordClass, SqmSubClass);

                // A null record means the collector supplied nothing for this class and subclass,
                // so nothing is written and the caller gets false.
                if (record != null)
                {
                    string clientID = USID.Instance.GetDialerId();
                    // When no dialer ID is assigned, the install ID that the base class reads from
                    // the registry identifies the client instead.
                    if (clientID == USID.DEFAULT_ID)
                    {
                        clientID = GetInstallID();
                    }
                    // find the profile id and version here and pass the extattr1 as <profileid>.V<version>
                    record.SetAttribute("extAttr1", GetProfileIDVersion());
                    record.SetAttribute("extAttr2", SecurityElement.Escape(clientID));

                    string sessionid = USID.Instance.GetCurrentSessionID();
                    record.SetAttribute("extAttr3", sessionid);
                    record.SetAttribute(SqmSubClass, diagDetails);

                    // true is returned only after the write call returns; an exception from the
                    // write lands in the catch below.
                    SQMDataCollector.Instance.WriteSQMRecord(record);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                _log.Info("DiagHelper, Exception while creating diag record :{0}", e);
                return false;
            }
        }
        #endregion Private Functions
        #region Public Methods
        public bool CreateAcaMigrationDiagRecord(AcaMigartionRecordPayload diagPayload)
        {
            bool result = false;
            try
            {
                // Serialization runs in this method's try, so a serializer exception is logged as
                // an error here, while record-building failures are logged at Info level inside
                // CreateAcaMigartionDiagRecord.
                var diagDetails = PrepareWiFidetails(diagPayload);
                _log.Verbose("DiagDetails: {0}", diagDetails);

                result = CreateAcaMigartionDiagRecord(diagDetails);

            }
            catch (Exception ex)
            {
                _log.Error("Diag Details helper: {0}", ex);
            }
            return result;
        }

        private string PrepareWiFidetails(AcaMigartionRecordPayload record)
        {
            sydeTix.galroLor.JsonSerializer jsonSerializer = new sydeTix.galroLor.JsonSerializer(_log);
            return jsonSerializer.SerializeToJsonString(record);
        }
        #endregion Public Methods
    }
}
