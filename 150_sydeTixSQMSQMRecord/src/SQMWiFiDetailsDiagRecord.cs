using System;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// Formats a Wi-Fi details diag record: three ext attributes plus a compressed, Base64-encoded
    /// payload.
    /// </summary>
    public class SQMWiFiDetailsDiagRecord : AbstractSQMRecord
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
        /// Written as the payload's version attribute. The migration record uses the same number
        /// under the same name.
        /// </summary>
        public const int WIFI_DETAILS_DIAG_RECORD_VERSION = 1;
        /// <summary>
        /// Acts both as the key for the raw payload attribute and as the payloadType value, so a
        /// consumer can match the payload type to its source.
        /// </summary>
        public const String DIAG_TYPE_WIFI_DETAILS = "wifidetails";

        // Schema Location : <diag xsi:noNamespaceSchemaLocation="diag.xsd" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
        public const String DIAG_SCHEMA_LOC = "xsi:noNamespaceSchemaLocation=\"diag.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"";
        #endregion
        #region Constructor
        public SQMWiFiDetailsDiagRecord(string className, string rootElement, string subClass)
        {
            this.ClassName = className;
            this.RootElement = rootElement;
            this.SubClass = subClass; 
        }
        #endregion

        #region Overriden methods

        /// <summary>
        /// Always returns ERR_SUCCESS. extAttr4 is declared but not read by this record.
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
            string wifiPayload = GetAttributeValue(DIAG_TYPE_WIFI_DETAILS);
            // Compression runs first and Base64 second. The Base64 alphabet contains no XML markup
            // characters, so the encoded text can sit inside the element as is.
            byte[] compStr = StringCompressor.CompressString(wifiPayload);
            wifiPayload = System.Convert.ToBase64String(compStr);
            DateTime dtStart = new DateTime(1970, 1, 1,0,0,0,DateTimeKind.Local); // millisecond resultion needed
            // Casting to long truncates the fractional part of the millisecond difference.
            long diffTime = (long)(DateTime.UtcNow- dtStart).TotalMilliseconds;
            string payload = "<payload payloadType=\"{0}\"  version=\"{1}\" timestamp=\"{2}\">{3}</payload>";
            payload = String.Format(payload, DIAG_TYPE_WIFI_DETAILS, WIFI_DETAILS_DIAG_RECORD_VERSION, diffTime, wifiPayload);
            string diag = "<diag>{0} {1} {2} {3}</diag>";
            string formattedStr;
            formattedStr = String.Format(diag, extAttr1, extAttr2, extAttr3,payload);
            _log.Info("formatted Diag Record :" + formattedStr);
            formattedData = formattedStr;
            return errCode;
        }

        #endregion
    }
}
