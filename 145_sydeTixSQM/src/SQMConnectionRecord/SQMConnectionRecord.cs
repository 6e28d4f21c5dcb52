/*
 * Builds the XML text for connection quality records, with one subclass each for DSL, dial-up,
 * mobile (3G), Ethernet and WiFi links. Each subclass's FormatRecord first runs the base record
 * formatting and stops if that fails. It then joins the shared connection fields, its own link
 * fields and the vendor attributes inside a link element, puts the record header in front, and
 * wraps both in a literal connection element. The 3G record also appends a copy of its mobile
 * fields to a local XML log file when the record's stage is "start".
 */
namespace sydeTix.SQM.SQMConnectionRecord
{
    using System;
    using System.IO;
    using System.Xml;
    using sydeTix.SQM.SQMRecord;

    /// <summary>
    /// Class SQMConnectionRecord: Abstract Subclass of SQMRecord - extends SQMRecord adding the common connection record fields
    /// </summary>
    public abstract class SQMConnectionRecord : AbstractSQMRecord
    {
        /// <summary>
        /// Constructor takes 3 parameters to identify the class and xml root element
        /// </summary>
        /// <param name="className"> CN_DSLPingRecord|CN_DialPingRecord|CN_3GPingRecord|CN_WififPingRecord|CN_EnetPingRecord</param>
        /// <param name="rootElement">"connection" for connection records</param>
        /// <param name="subClass"> parameter string describing the subclass of connection record</param>
        public SQMConnectionRecord(String className, String rootElement, String subClass)
            : base()
        {
            // These three values are stored on base-class members; this class reads none of them
            // itself, and each subclass's output uses the literal "connection" wrapper rather than
            // RootElement.
            ClassName = className;
            RootElement = rootElement;
            SubClass = subClass;
        }

        /// <summary>
        /// Creates all of the common connection record fields that subclasses need
        /// </summary>
        /// <returns>Common connection fields XML</returns>
        public String FormatCommonConnectionFields()
        {
            String retVal = String.Empty;

            // Fields are appended in this fixed order, so the order of the elements in the output
            // follows the order of these calls; the second argument is passed through to
            // GetXMLString unchanged.
            retVal += GetXMLString("startTime", false);
            retVal += GetXMLString("endTime", false);
            retVal += GetXMLString("sessionId", true);
            retVal += GetXMLString("userId", true);
            retVal += GetXMLString("alternateIds", false);
            retVal += GetXMLString("loginString", true);
            retVal += GetXMLString("profileId", true);
            retVal += GetXMLString("connectionStatus", false);
            retVal += GetXMLString("connectionStatusCode", false);
            retVal += GetXMLString("connectReason", false);
            retVal += GetXMLString("disconnectReasonCode", false);
            retVal += GetXMLString("clientIpAddress", false);
            retVal += GetXMLString("uploadedBytes", false);
            retVal += GetXMLString("downloadedBytes", false);
            retVal += GetXMLString("vpn", false);
            retVal += GetXMLString("directoryId", true);
            retVal += GetXMLString("tethered", false);

            return retVal;
        }

        /// <summary>
        /// Get the connection record header
        /// </summary>
        /// <returns>record header string</returns>
        protected String GetRecordHeader()
        {
            String retVal = String.Empty;

            // Get client ID
            SQMTimeStamp timeStamp = new SQMTimeStamp();
            // The client ID element is built from the cached timestamp, so records formatted while
            // that cache holds the same value share one timestamp string.
            String timeStampData = timeStamp.GetCachedTimeStamp();
            // Assigning here replaces the empty starting value, so the client ID element always
            // comes first in the header, followed by companyId, stage and index.
            retVal = GetClientIDXMLString(timeStampData);

            retVal += GetXMLString("companyId", false);
            retVal += GetXMLString("stage", false);
            retVal += GetXMLString("index", false);
            
            return retVal;
        }
    }

    /// <summary>
    /// Connection record for DSL links: the shared fields and DSL fields go inside a dsl element.
    /// </summary>
    public class SQMDSLConnectionRecord : SQMConnectionRecord
    {
        /// <summary>
        /// Passes all three identifying values straight to the shared connection constructor and
        /// adds no state.
        /// </summary>
        public SQMDSLConnectionRecord(String className, String rootElement, String subClass)
            : base(className, rootElement, subClass)
        {
        }

        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // The base formatting runs first; on any error its code is returned as is, and no
            // connection XML is built.
            SQM_ERR_CODE retVal = base.FormatRecord(ref formattedData);

            if (retVal != SQM_ERR_CODE.SQM_OK)
            {
                return retVal;
            }

            // The link element is built before the header, but the header still comes first in the
            // output, e.g. "<connection> HEADER <dsl> COMMON DSL VENDOR</dsl></connection>".
            String dslData = String.Format("<dsl> {0} {1} {2}</dsl>", FormatCommonConnectionFields(), FormatDSLConnectionFields(), GetVendorAttributeXMLString());

            String Header = GetRecordHeader();
            formattedData = String.Format("<connection> {0} {1}</connection>", Header, dslData);

            return SQM_ERR_CODE.SQM_OK;
        }

        private String FormatDSLConnectionFields()
        {
            String retVal = String.Empty;

            // DSL-specific fields, appended after the common fields in this order.
            retVal += GetXMLString("serviceName", true);
            retVal += GetXMLString("softwareCompression", true);
            retVal += GetXMLString("pppExtensions", true);
            retVal += GetXMLString("serverIpAddress", false);
            retVal += GetXMLString("baudRate", true);
            retVal += GetXMLString("rasVersion", true);
            retVal += GetXMLString("deviceName", true);
            retVal += GetXMLString("deviceType", true);

            return retVal;
        }
    }


    /// <summary>
    /// Connection record for dial-up links: the shared fields and dial fields go inside a dial
    /// element.
    /// </summary>
    public class SQMDialConnectionRecord : SQMConnectionRecord
    {
        /// <summary>
        /// Passes all three identifying values straight to the shared connection constructor and
        /// adds no state.
        /// </summary>
        public SQMDialConnectionRecord(String className, String rootElement, String subClass)
            : base(className, rootElement, subClass)
        {
        }

        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // Same guard as the other subclasses: a failed base formatting returns its error code
            // before any dial XML is built.
            SQM_ERR_CODE retVal = base.FormatRecord(ref formattedData);

            if (retVal != SQM_ERR_CODE.SQM_OK)
            {
                return retVal;
            }

            String dialData = String.Format("<dial> {0} {1} {2}</dial>", FormatCommonConnectionFields(), FormatDialConnectionFields(), GetVendorAttributeXMLString());
            String Header = GetRecordHeader();
            // This format ends with a space before the closing tag, so the exact text differs
            // slightly from the DSL and 3G records while the XML content matches.
            formattedData = String.Format("<connection> {0} {1} </connection>", Header, dialData);

            return SQM_ERR_CODE.SQM_OK;
        }

        private String FormatDialConnectionFields()
        {
            String retVal = String.Empty;

            // Dial-specific fields, including modem and point-of-presence location details,
            // appended after the common fields.
            retVal += GetXMLString("rasVersion", true);
            retVal += GetXMLString("dialString", true);
            retVal += GetXMLString("scriptFileName", true);
            retVal += GetXMLString("softwareCompression", true);
            retVal += GetXMLString("pppExtensions", true);
            retVal += GetXMLString("serverIpAddress", false);
            retVal += GetXMLString("baudRate", true);
            retVal += GetXMLString("modemPhoneNumber", false);
            retVal += GetXMLString("modemNegotiatedTime", false);
            retVal += GetXMLString("popCountryCode", false);
            retVal += GetXMLString("popStateCode", false);
            retVal += GetXMLString("popCity", false);
            retVal += GetXMLString("accessTypeDetail", false);

            return retVal;
        }
    }

    /// <summary>
    /// Class SQM3GConnectionRecord: SQM connection record subclass for 3G connections
    /// </summary>
    public class SQM3GConnectionRecord : SQMConnectionRecord
    {
        /// <summary>
        /// Root element name used when the mobile log file has to be created from scratch.
        /// </summary>
        private const String LOG_ROOT_ELEMENT = "MBConnections";
        /// <summary>
        /// Appended to the common application data folder to give the log directory.
        /// </summary>
        private const String LOGFILE_LOCATION = @"\NGC\Logs";
        private const String LOGFILE_NAME = @"\MBConnections.xml";
        /// <summary>
        /// Each log entry pairs the record's start time with the mobile field XML in one
        /// MBConnection element.
        /// </summary>
        private const String LOG_FORMAT = "<MBConnection><Time>{0}</Time><ConnectionDetails>{1}</ConnectionDetails></MBConnection>";

        /// <summary>
        /// Constructor for SQM3GConnectionRecord
        /// </summary>
        /// <param name="className"> CN_DSLPingRecord|CN_DialPingRecord|CN_3GPingRecord</param>
        /// <param name="rootElement">"connection" for 3GConnection records</param>
        /// <param name="subClass">Sub Class Type value for 3GConnection records</param>
        public SQM3GConnectionRecord(String className, String rootElement, String subClass)
            : base(className, rootElement, subClass)
        {
        }

        /// <summary>
        /// Method to Format the XML for the 3G Connection Record
        /// </summary>
        /// <param name="formattedData"> Reference string for returning the data</param>
        /// <returns>Error code "SQM_OK" if successful</returns>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // A failed base formatting returns its error code, so neither the mobile XML nor the
            // detailed log entry is produced.
            SQM_ERR_CODE retVal = base.FormatRecord(ref formattedData);

            if (retVal != SQM_ERR_CODE.SQM_OK)
            {
                return retVal;
            }

            // Format3GConnectionFields is called inside this expression, so the log file write it
            // can trigger happens while the record is being formatted.
            String mobileData = String.Format("<mobile> {0} {1} {2}</mobile>", FormatCommonConnectionFields(), Format3GConnectionFields(), GetVendorAttributeXMLString());

            String Header = GetRecordHeader();
            formattedData = String.Format("<connection> {0} {1}</connection>", Header, mobileData);

            return SQM_ERR_CODE.SQM_OK;
        }

        /// <summary>
        /// Method to format the 3G specific fields in the connection record
        /// </summary>
        /// <returns>XML of 3G Connection Fields</returns>
        private String Format3GConnectionFields()
        {
            String retVal = String.Empty;

            // Mobile-specific fields, covering device, network, power and radio signal values,
            // appended after the common fields.
            retVal += GetXMLString("deviceId", true);
            retVal += GetXMLString("networkId", true);
            retVal += GetXMLString("cellId", true);
            retVal += GetXMLString("networkName", true);
            retVal += GetXMLString("roamingIndicator", false);
            retVal += GetXMLString("signalStrength", false);
            retVal += GetXMLString("devicePower", false);
            retVal += GetXMLString("hostPower", false);
            retVal += GetXMLString("powerSource", false);
            retVal += GetXMLString("networkType", false);
            retVal += GetXMLString("accessPointName", false);
            retVal += GetXMLString("country", false);
            retVal += GetXMLString("imei", false);
            retVal += GetXMLString("imsi", false);
            retVal += GetXMLString("networkRegistration", false);
            retVal += GetXMLString("networkMode", false);
            retVal += GetXMLString("band", false);
            retVal += GetXMLString("bearer", false);
            retVal += GetXMLString("rssi", false);
            retVal += GetXMLString("rscp", false);
            retVal += GetXMLString("rsrp", false);
            // The stage comparison ignores case, so "Start" and "START" also write a log entry;
            // any other stage value skips logging.
            if (this.GetAttributeValue("stage").ToLower().Equals("start"))
            {
                // The log copy gets locationAreaCode appended, but retVal does not, so that field
                // appears only in the log file and never in the formatted record.
                String locationArea = retVal;
                locationArea += GetXMLString("locationAreaCode", false);
                WriteDetailedMBLog(locationArea);
            }
            return retVal;
        }

        /// <summary>
        /// Appends one MBConnection entry to the mobile log file and keeps errors from reaching the
        /// caller; any failure, including malformed XML, silently drops the entry.
        /// </summary>
        private void WriteDetailedMBLog(String innerXml)
        {
            try
            {
                // On a standard Windows setup this gives a path such as C:\ProgramData\NGC\Logs,
                // and the file becomes C:\ProgramData\NGC\Logs\MBConnections.xml.
                string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + LOGFILE_LOCATION;
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                string path = dirPath + LOGFILE_NAME;
                // The entry time comes from the "starttime" attribute, spelled in lower case here,
                // and is put into the Time element without change.
                string time = this.GetAttributeValue("starttime");
                string innerMBXml = String.Format(LOG_FORMAT, time, innerXml);
                XmlDocument lastLogsDoc = new XmlDocument();
                // With no resolver, loading the existing file does not fetch any external
                // resources the XML may refer to.
                lastLogsDoc.XmlResolver = null;
                try
                {
                    lastLogsDoc.Load(path);
                }
                catch (FileNotFoundException) //Doesn't exist so we will create it
                {
                    // Only a missing file starts a new document; a file that exists but cannot be
                    // parsed raises a different exception, which the outer catch swallows, so
                    // nothing is written.
                    lastLogsDoc.AppendChild(lastLogsDoc.CreateElement(LOG_ROOT_ELEMENT));
                }
                XmlNode docElement = lastLogsDoc.DocumentElement;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                // The entry is parsed in a separate document first; if the field text is not
                // well-formed XML this throws, and the log is left unchanged.
                doc.LoadXml(innerMBXml);
                // A node from one XmlDocument cannot be appended to another, so an element with
                // the same name is created in the log document and the parsed content is copied in
                // as InnerXml.
                XmlElement lastConnection = lastLogsDoc.CreateElement(doc.DocumentElement.Name);
                lastConnection.InnerXml = doc.DocumentElement.InnerXml;
                // New entries always go at the end of the root element; nothing is ever removed,
                // so the file keeps growing with each "start" record.
                docElement.AppendChild(lastConnection);
                // The whole document is rewritten on each call, replacing the old file, rather
                // than appended to.
                using (TextWriter sw = new StreamWriter(path))
                {
                    // With PreserveWhitespace true, Save writes the document without adding
                    // indentation.
                    lastLogsDoc.PreserveWhitespace = true;
                    lastLogsDoc.Save(sw);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Class SQMEnetConnectionRecord: SQM connection record subclass for Ethernet connections
    /// </summary>
    public class SQMEnetConnectionRecord : SQMConnectionRecord
    {
        /// <summary>
        /// Constructor for SQMEnNetConnectionRecord
        /// </summary>
        /// <param name="className"> CN_DSLPingRecord|CN_DialPingRecord|CN_3GPingRecord|CN_WififPingRecord|CN_EnetPingRecord</param>
        /// <param name="rootElement">"connection" for EnetConnection records</param>
        /// <param name="subClass">Sub Class Type value for EnetConnection records</param>
        public SQMEnetConnectionRecord(String className, String rootElement, String subClass)
            : base(className, rootElement, subClass)
        {
        }

        /// <summary>
        /// Method to Format the XML for the Enet Connection Record
        /// </summary>
        /// <param name="formattedData"> Reference string for returning the data</param>
        /// <returns>Error code "SQM_OK" if successful</returns>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            SQM_ERR_CODE retVal = base.FormatRecord(ref formattedData);

            if (retVal != SQM_ERR_CODE.SQM_OK)
            {
                return retVal;
            }

            // The Ethernet link element holds the common fields, then the Ethernet fields, then
            // the vendor attributes.
            String enetData = String.Format("<ethernet> {0} {1} {2}</ethernet>", FormatCommonConnectionFields(), FormatEthernetConnectionFields(), GetVendorAttributeXMLString());

            String Header = GetRecordHeader();
            formattedData = String.Format("<connection> {0} {1} </connection>", Header, enetData);

            return SQM_ERR_CODE.SQM_OK;
        }


        private String FormatEthernetConnectionFields()
        {
            String retVal = String.Empty;

            // Ethernet-specific fields: client MAC address, access procedure and location
            // identifiers.
            retVal += GetXMLString("clientMacAddress", true);
            retVal += GetXMLString("accessProcedure", true);
            retVal += GetXMLString("locationCodeName", true);
            retVal += GetXMLString("locationDescription", true);
            retVal += GetXMLString("locationGroupId", true);
            retVal += GetXMLString("locationId", true);

            return retVal;
        }
    }
    /// <summary>
    /// Class SQMWifiConnectionRecord: SQM connection record subclass for WiFi connections
    /// </summary>
    public class SQMWifiConnectionRecord : SQMConnectionRecord
    {
        /// <summary>
        /// Constructor for SQMWifiConnectionRecord
        /// </summary>
        /// <param name="className"> CN_DSLPingRecord|CN_DialPingRecord|CN_3GPingRecord|CN_WififPingRecord</param>
        /// <param name="rootElement">"connection" for WifiConnection records</param>
        /// <param name="subClass">Sub Class Type value for WifiConnection records</param>
        public SQMWifiConnectionRecord(String className, String rootElement, String subClass)
            : base(className, rootElement, subClass)
        {
        }

        /// <summary>
        /// Method to Format the XML for the Wifi Connection Record
        /// </summary>
        /// <param name="formattedData"> Reference string for returning the data</param>
        /// <returns>Error code "SQM_OK" if successful</returns>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // A failed base formatting returns its error code before any WiFi XML is built.
            SQM_ERR_CODE retVal = base.FormatRecord(ref formattedData);

            if (retVal != SQM_ERR_CODE.SQM_OK)
            {
                return retVal;
            }

            // The WiFi format leaves a space before both closing tags; the element content is
            // built the same way as in the other subclasses.
            String wifiData = String.Format("<wifi> {0} {1} {2} </wifi>", FormatCommonConnectionFields(), FormatWiFiConnectionFields(), GetVendorAttributeXMLString());

            String Header = GetRecordHeader();
            formattedData = String.Format("<connection> {0} {1} </connection>", Header, wifiData);

            return SQM_ERR_CODE.SQM_OK;
        }

        private String FormatWiFiConnectionFields()
        {
            String retVal = String.Empty;

            // WiFi-specific fields, covering access point, SSID, location, login and security
            // details, with the true flag passed for each one.
            retVal += GetXMLString("clientMacAddress", true);
            retVal += GetXMLString("accessPointMacAddress", true);
            retVal += GetXMLString("ssid", true);
            retVal += GetXMLString("locationDescription", true);
            retVal += GetXMLString("locationGroupId", true);
            retVal += GetXMLString("locationId", true);
            retVal += GetXMLString("loginUrl", true);
            retVal += GetXMLString("authMethod", true);
            retVal += GetXMLString("securityMode", true);
            retVal += GetXMLString("accessProcedure", true);
            retVal += GetXMLString("networkId", true);
            retVal += GetXMLString("signalStrength", true);
            return retVal;
        }
    }
}
