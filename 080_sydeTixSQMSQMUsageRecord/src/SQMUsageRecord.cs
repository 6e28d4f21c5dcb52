/*
 * Builds a usage record as an XML-like string. The base formatter runs first, and any error code
 * it returns is passed back straight away. On success, the client ID element is built from a
 * cached time stamp. That element, six usage elements and the vendor attributes are then joined
 * inside a usage element.
 */
using System;
using sydeTix.SQM.SQMRecord;

namespace sydeTix.SQM.SQMUsageRecord
{
    public class SQMUsageRecord:AbstractSQMRecord
    {
        /// <summary>
        /// The three arguments go straight into base properties without any checks.
        /// </summary>
        public SQMUsageRecord(string className, string rootElement, string subClass)
        {
            base.ClassName = className;
            base.RootElement = rootElement;
            base.SubClass = subClass;

        }
        public override SQMRecord.SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // The base formatter writes to formattedData first, but on success that value is
            // overwritten below.
            SQM_ERR_CODE errCode = base.FormatRecord(ref formattedData);
            if (errCode != SQMRecord.SQM_ERR_CODE.ERR_SUCCESS)
            {
                return errCode;
            }
            //Generate current time stamp.
            SQMTimeStamp timeStampObj = new SQMTimeStamp();
            String logTime = timeStampObj.GetCachedTimeStamp();
            //Get client ID string.
            String clientid = base.GetClientIDXMLString(logTime);
            //strings of usage elements.
            string session=base.GetXMLString("sessionId", false);
            string time = base.GetXMLString("time", false);
            string totalBytesSent = base.GetXMLString("totalBytesSent", false);
            string totalBytesReceived = base.GetXMLString("totalBytesRcvd", false);
            string policyBy = base.GetXMLString("policyBy", false);
            string record = base.GetXMLString("record", false);

            // Elements are separated by single spaces, and an empty element still leaves its
            // space. For example, an empty session string gives two spaces between the client ID
            // and the time.
            formattedData = String.Format("<usage> {0} {1} {2} {3} {4} {5} {6} {7}</usage>",
                clientid, session, time,totalBytesSent, totalBytesReceived, policyBy, record, base.GetVendorAttributeXMLString());
            // errCode is always ERR_SUCCESS here.
            return errCode;

        }

    }
}
