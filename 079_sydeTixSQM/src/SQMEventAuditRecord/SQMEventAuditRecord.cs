/*
 * Builds an eventAudit XML element for an audit record. The base class formats first, and only if
 * that succeeds does this code build the element. It places a client-ID fragment made from a
 * timestamp, seven named field fragments and the vendor-attribute fragment inside the element.
 */
using sydeTix.SQM.SQMRecord;

namespace sydeTix.SQM.SQMEventAuditRecord
{
    public class SQMEventAuditRecord : AbstractSQMRecord
    {
        // constructor
        public SQMEventAuditRecord(string className, string rootElement, string subClass)
        {
            this.ClassName = className;
            this.RootElement = rootElement;
            this.SubClass = subClass;
        }

        /// <summary>
        /// Returns the base class's code unchanged, so formattedData is replaced only when that
        /// code is SQM_RECORD_OK.
        /// </summary>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            SQM_ERR_CODE retVal = base.FormatRecord(ref formattedData);
            if (retVal != SQM_ERR_CODE.SQM_RECORD_OK)
            {
                return retVal;
            }
            // The timestamp is read once and used only for the client-ID fragment.
            SQMTimeStamp ts = new SQMTimeStamp();
            string timestamp = ts.GetCachedTimeStamp();

            // record the client information
            string clientInfo = GetClientIDXMLString(timestamp);

            // get attribute string
            string companyId = GetXMLString("companyId", false);
            string profileId = GetXMLString("profileId", false);
            string occurrenceTime = GetXMLString("occurrenceTime", false);
            string auditGroup = GetXMLString("auditGroup", false);
            string status = GetXMLString("status", false);
            string description = GetXMLString("description", false);
            string auditItem = GetXMLString("auditItem", false);

            // The nine fragments are joined by single spaces, so an empty fragment still leaves
            // its separators inside the element.
            formattedData = string.Format("<eventAudit>{0} {1} {2} {3} {4} {5} {6} {7} {8}</eventAudit>", clientInfo, companyId, profileId, occurrenceTime, auditGroup, status, description, auditItem, GetVendorAttributeXMLString());
            return retVal;
        }
    }
}
