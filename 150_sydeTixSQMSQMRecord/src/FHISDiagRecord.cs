using System;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// Formats a hotspot diag record. It is the only one of the three kinds that includes extAttr4.
    /// </summary>
    public class FHISDiagRecord : AbstractSQMRecord
    {
        #region Member Variables

        /** The LOG */
        private IAppLog _log = new AppLog("", true);

        /* below constants are added to avoid using the actual names of the elements since the local members should
         * be provided by the factory class */
        const String EXT_ATTR1 = "extAttr1";
        const String EXT_ATTR2 = "extAttr2";
        const String EXT_ATTR3 = "extAttr3";
        public const String EXTRA_ATT4 = "extAttr4";

        /// <summary>
        /// Version 2 is written into the payload's version attribute. It is independent of the
        /// version 1 used by the other record kinds.
        /// </summary>
        public const int DIAG_RECORD_VERSION = 2;
        /// <summary>
        /// Used both as the attribute key for the raw payload and as the payloadType attribute
        /// value.
        /// </summary>
        public const String DIAG_TYPE = "fhis";
        #endregion

        #region Constructor
        public FHISDiagRecord(string className, string rootElement, string subClass)
        {
            this.ClassName = className;
            this.RootElement = rootElement;
            this.SubClass = subClass; 
        }
        #endregion

        #region Overriden methods

        /// <summary>
        /// Always returns ERR_SUCCESS. The diag element holds four ext attributes followed by the
        /// payload.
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
            // extAttr4 is included only in this record kind. Its table entry above marks it as
            // reserved.
            String extAttr4 = GetXMLString(EXTRA_ATT4, false);
            string fhisPayload = GetAttributeValue(DIAG_TYPE);
            // The payload must be compressed before Base64 encoding, because the Base64 text is
            // what goes inside the payload element.
            byte[] compStr = StringCompressor.CompressString(fhisPayload);
            fhisPayload = System.Convert.ToBase64String(compStr);
            DateTime dtStart = new DateTime(1970, 1, 1,0,0,0,DateTimeKind.Local); // millisecond resultion needed
            long diffTime = (long)(DateTime.UtcNow- dtStart).TotalMilliseconds;
            string payload = "<payload payloadType=\"{0}\"  version=\"{1}\" timestamp=\"{2}\">{3}</payload>";
            payload = String.Format(payload, DIAG_TYPE, DIAG_RECORD_VERSION, diffTime, fhisPayload);
            // Five placeholders: four ext attributes and then the payload. The argument order
            // below must match them.
            string diag = "<diag>{0} {1} {2} {3} {4}</diag>";
            string formattedStr;
            formattedStr = String.Format(diag, extAttr1, extAttr2, extAttr3, extAttr4,payload);
            _log.Info("formatted Diag Record :" + formattedStr);
            formattedData = formattedStr;
            return errCode;
        }

        #endregion
    }
}
