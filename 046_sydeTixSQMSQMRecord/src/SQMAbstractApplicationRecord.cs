/*
 * Builds the XML body of an application record, choosing a layout from the record's "apptype"
 * attribute. FormatRecord first runs the base formatting and, only if that succeeds, replaces the
 * output with a vpn or rop element. Both elements are assembled from base-class field helpers and
 * start with the same client, launch-trigger, name and version fields. The vpn element also adds
 * session fields and a gateway.
 */
using System;
namespace sydeTix.SQM.SQMRecord
{
    public abstract class SQMAbstractApplicationRecord : AbstractSQMRecord
    {
        /// <summary>
        /// Stores the identity values on base-class properties, which the base formatting and
        /// attribute lookups may rely on.
        /// </summary>
        public SQMAbstractApplicationRecord(string className, string rootElement, string subClass)
        {
            base.ClassName = className;
            base.RootElement = rootElement;
            base.SubClass = subClass;
        }
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // On failure the error is returned and formattedData keeps whatever the base call left
            // there. On success that text is discarded and replaced below.
            SQM_ERR_CODE tempCode = base.FormatRecord(ref formattedData);
            if (tempCode != SQM_ERR_CODE.ERR_SUCCESS) {
                return tempCode;
            }
            formattedData = this.FormatApplicationTypeData();
            return tempCode;
        }
        private string FormatApplicationTypeData()
        {
            string application_xml = string.Empty;
            // Lower-casing makes "VPN" match "vpn". Any other value, such as "web", returns an
            // empty string, so FormatRecord still reports success with empty data.
            string str = this.GetAttributeValue("apptype").ToLower();
            switch (str) {
                case "vpn":
                    application_xml = this.FormatVPNApplicationTypeData();
                    break;
                case "rop":
                    application_xml = this.FormatROPApplicationTypeData();
                    break;
            }
            return application_xml;
        }
        private string FormatCommonApplicationFields()
        {
            SQMTimeStamp clidTimeStamp = new SQMTimeStamp();
            // The client ID fragment is built using this cached timestamp.
            string time_stamp = clidTimeStamp.GetCachedTimeStamp();
            string clientID = base.GetClientIDXMLString(time_stamp);
            string launchTrigger = base.GetXMLString("launchTrigger", false);
            string appName = base.GetXMLString("name", false);
            string appVersion = base.GetXMLString("softwareVersion", false);
            // Fragments are joined by single spaces, so an empty field still leaves its separator.
            string common_fields_xml = string.Format("{0} {1} {2} {3}", clientID, launchTrigger, appName, appVersion);
            return common_fields_xml;
        }
        private string FormatCommonSessionFields()
        {
            string stage = base.GetXMLString("stage", false);
            string index = base.GetXMLString("index", false);
            string startTime = base.GetXMLString("startTime", false);
            string endTime = base.GetXMLString("endTime", false);
            string sessionId = base.GetXMLString("sessionId", false);
            string vpnSessionId = base.GetXMLString("vpnSessionId", false);
            string userId = base.GetXMLString("userId", false);
            string connectionResult = base.GetXMLString("connectionResult", false);
            string connectionStatus = base.GetXMLString("connectionStatus", false);
            string disconnectReason = base.GetXMLString("disconnectReason", false);
            // The session fields appear in this fixed order within the vpn element.
            string common_fields_xml = string.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}", 
                stage, index, startTime, endTime, sessionId, 
                vpnSessionId, userId, connectionResult, connectionStatus, disconnectReason);
            return common_fields_xml;
        }
        private string FormatVPNApplicationTypeData()
        {
            string gateway = base.GetXMLString("gateway", false);
            string common_application_xml = this.FormatCommonApplicationFields();
            string common_session_xml = this.FormatCommonSessionFields();
            // Vendor attribute XML always comes last inside the element.
            return string.Format("<vpn>{0} {1} {2} {3}</vpn>", common_application_xml, common_session_xml, gateway, base.GetVendorAttributeXMLString());
        }
        private string FormatROPApplicationTypeData()
        {
            // Unlike vpn, the rop element carries no session fields or gateway.
            string ropUid = base.GetXMLString("ropUid", false);
            string date = base.GetXMLString("date", false);
            string status = base.GetXMLString("status", false);
            string common_application_xml = this.FormatCommonApplicationFields();
            return string.Format("<rop>{0} {1} {2} {3} {4}</rop>", common_application_xml, ropUid, date, status, base.GetVendorAttributeXMLString());
        }
    }
}
