using System;
using sydeTix.Logger;

namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// Formats an access-migration diag record whose payload is inserted uncompressed, unlike the
    /// Wi-Fi details and hotspot records.
    /// </summary>
    public class AcaMigrationDiagRecord : AbstractSQMRecord
    {
        #region Member Variables

        /** The LOG */
        private IAppLog _log = new AppLog("", true);

        /* below constants are added to avoid using the actual names of the elements since the local members should
         * be provided by the factory class */
        const String EXT_ATTR1 = "extAttr1";
        const String EXT_ATTR2 = "extAttr2";
        const String EXT_ATTR3 = "extAttr3";
        public const String EXTRA_ATT_4 = "extAttr4";
        public const String PAYLOAD = "payload";

        /// <summary>
        /// Sent as the payload's version attribute. This record shares the Wi-Fi details version
        /// number, so changing it here does not change the Wi-Fi record.
        /// </summary>
        public const int WIFI_DETAILS_DIAG_RECORD_VERSION = 1;
        /// <summary>
        /// Serves both as the attribute key read for the payload and as the payloadType value, so
        /// the two always match.
        /// </summary>
        public const String DIAG_ACA_MIGRATION_DETAILS = "acamigration";

        // Schema Location : <diag xsi:noNamespaceSchemaLocation="diag.xsd" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
        public const String DIAG_SCHEMA_LOC = "xsi:noNamespaceSchemaLocation=\"diag.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"";
        #endregion
        #region Constructor
        public AcaMigrationDiagRecord(string className, string rootElement, string subClass)
        {
            this.ClassName = className;
            this.RootElement = rootElement;
            this.SubClass = subClass; 
        }
        #endregion

        #region Overriden methods

        /// <summary>
        /// Always returns ERR_SUCCESS. The diag element holds only three ext attributes; extAttr4 is
        /// never read here.
        /// </summary>
        public override SQM_ERR_CODE FormatRecord(ref String formattedData)
        {
            SQM_ERR_CODE errCode = SQM_ERR_CODE.ERR_SUCCESS;
            /*       DiagEvent's extAttr1, extAttr2, extAttr3 
                    and extAttr4 field usage:
                    Field	Usage
                    extAttr1	AP BSSID
                    extAttr2	SSID
                    extAttr3	Diag Event Extra Attribute: Wi-Fi Frequency Band in MHz
                    extAttr4	Diag Event Extra Attribute: reserved for future
             * */
            String extAttr1 = GetXMLString(EXT_ATTR1, false);
            String extAttr2 = GetXMLString(EXT_ATTR2, false);
            String extAttr3 = GetXMLString(EXT_ATTR3, false);
            // The payload text is placed between the payload tags exactly as read, with no
            // compression or encoding.
            string payload = GetAttributeValue(DIAG_ACA_MIGRATION_DETAILS);
            DateTime dtStart = new DateTime(1970, 1, 1,0,0,0,DateTimeKind.Local); // millisecond resultion needed
            // The cast to long drops any fractional milliseconds from TotalMilliseconds.
            long diffTime = (long)(DateTime.UtcNow- dtStart).TotalMilliseconds;
            string strPayload = "<payload payloadType=\"{0}\"  version=\"{1}\" timestamp=\"{2}\">{3}</payload>";
            strPayload = String.Format(strPayload, DIAG_ACA_MIGRATION_DETAILS, WIFI_DETAILS_DIAG_RECORD_VERSION, diffTime, payload);
            // The single spaces between placeholders end up in the XML as text between the
            // attribute elements and the payload.
            string diag = "<diag>{0} {1} {2} {3}</diag>";
            string formattedStr;
            formattedStr = String.Format(diag, extAttr1, extAttr2, extAttr3,strPayload);
            _log.Info("formatted Diag Record :" + formattedStr);
            formattedData = formattedStr;
            return errCode;
        }

        #endregion
    }
}
