/*
 * Turns one audit record string into an SQM event-audit record. EventAuditRecord parses the string
 * into EventAuditDetails. An empty record of class SQMEventAudit, sub-class eventAudit, is then
 * fetched from the shared SQMDataCollector, filled with attributes and handed back to the
 * collector to write. Every failure ends as false: empty input, a string that yields no details,
 * no record from the collector, or an exception.
 */
using System;

namespace sydeTix.SQM.SQMRecorder 
{
    using sydeTix.galroLor;
    using sydeTix.Logger;
    using sydeTix.SQM.DataCollector;
    using sydeTix.SQM.SQMRecord;
    using sydeTix.SensitiveDataStore;
    using System.Security;

    /// <summary>
    /// SQM Helper for Rule Event Auditing
    /// </summary>
    public class SQMEventAuditHelper : 
        SQMAbstractHelper
    {
        private const string SqmRecordClass = "SQMEventAudit";  //Major Tag exposed to Cloud

        private const string SqmSubClass = "eventAudit";



        /// <summary>
        /// Method to create SQM record for rules execution events (Eg. Who-3g. wifi-smart). 
        /// </summary>
        /// <param name="xmlAuditRecordString">Audit record in string format received by invoking diagnostics API</param>
        /// <returns></returns>
        public bool SQMCreateEventAuditRecord(string xmlAuditRecordString)
        {
            try
            {
                // Null or empty input is rejected before any parsing or collector call.
                if (string.IsNullOrEmpty(xmlAuditRecordString))
                    return false;

                EventAuditRecord record = new EventAuditRecord();

                EventAuditDetails auditDetails = record.CreateEventAuditDetails(xmlAuditRecordString);

                // A null result from CreateEventAuditDetails stops the method with false before
                // any record is fetched.
                if (auditDetails == null)
                    return false;

                ISQMRecord sqmRecord = SQMDataCollector.Instance.GetSQMRecord(SqmRecordClass, SqmSubClass);

                if (sqmRecord != null)
                {
                    //clientId
                    string clientId = USID.Instance.GetDialerId();
                    // SecurityElement.Escape replaces the XML-special characters <, >, &, " and '
                    // with entities, so these values are stored as entity text. companyId and
                    // profileId are set exactly as the base class returns them.
                    sqmRecord.SetAttribute("clientid", SecurityElement.Escape(clientId));

                    sqmRecord.SetAttribute("companyId", GetCompanyID());

                    sqmRecord.SetAttribute("profileId", GetProfileID());

                    string occurrenceTime = DateTimeUtility.FormatDate(auditDetails.OccurrenceTime);
                    sqmRecord.SetAttribute("occurrenceTime", SecurityElement.Escape(occurrenceTime));

                    sqmRecord.SetAttribute("auditGroup", SecurityElement.Escape(auditDetails.GroupType.ToString()));

                    sqmRecord.SetAttribute("status", SecurityElement.Escape(auditDetails.Status.ToString()));

                    sqmRecord.SetAttribute("description", SecurityElement.Escape(auditDetails.Description.ToString()));

                    // auditItem is added only when a name is present, while the other attributes
                    // are set unconditionally. A null Description makes ToString throw, and the
                    // catch turns that into false.
                    if (!string.IsNullOrEmpty(auditDetails.AuditItemName))
                    {
                        sqmRecord.SetAttribute("auditItem", SecurityElement.Escape(auditDetails.AuditItemName));
                    }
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
