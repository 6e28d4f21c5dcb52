using System;

namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// Connection quality (speed test) record: the fields SQMConnectionQualityHelper sets, in
    /// the order it sets them, then the vendor attributes.
    /// </summary>
    public class SQMConnectionQualityRecord : AbstractSQMRecord
    {
        public SQMConnectionQualityRecord(string className, string rootElement, string subClass)
        {
            this.ClassName = className;
            this.RootElement = rootElement;
            this.SubClass = subClass;
        }

        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            SQM_ERR_CODE errCode = base.FormatRecord(ref formattedData);
            if (errCode != SQM_ERR_CODE.ERR_SUCCESS)
            {
                return errCode;
            }
            string timeStamp = new SQMTimeStamp().GetCachedTimeStamp();
            formattedData = String.Format("<connectionQuality>{0} {1} {2} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12} {13} {14}</connectionQuality>",
                GetClientIDXMLString(timeStamp),
                GetXMLString("companyId", false),
                GetXMLString("profileId", false),
                GetXMLString("sessionId", false),
                GetXMLString("time", false),
                GetXMLString("downloadRate", false),
                GetXMLString("uploadRate", false),
                GetXMLString("latency", false),
                GetXMLString("packetLoss", false),
                GetXMLString("testStatus", false),
                GetXMLString("testMode", false),
                GetXMLString("uploadServer", true),
                GetXMLString("downloadServer", true),
                GetXMLString("connectionMode", false),
                GetVendorAttributeXMLString());
            return errCode;
        }
    }
}
