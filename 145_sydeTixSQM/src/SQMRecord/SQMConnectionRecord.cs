/*
 * Builds XML connection records in five forms: DSL, dial-up, 3G mobile, Ethernet and WiFi. Each
 * concrete class overrides FormatRecord the same way. It runs the inherited FormatRecord first,
 * then wraps a header and a subtype element in a <connection> element. The subtype element holds
 * the shared connection fields, the class's own fields and the vendor attributes. Every field is
 * read by attribute name through the inherited GetXMLString, and the abstract class holds the
 * header and shared field lists. The 3G form also appends its detail fields to an XML log file
 * when the record's stage is "start".
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using sydeTix.SQM.SQMRecord;

namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// This is an abstract class.
    /// 
    /// </summary>
    public abstract class SQMConnectionRecord : AbstractSQMRecord
    {

        /// <summary>
        /// constructor
        /// </summary>
        public SQMConnectionRecord(string className, string rootElement, string subClass)
        {
            // The three arguments are stored in inherited members. Every subtype constructor
            // forwards its own arguments here unchanged.
            ClassName = className;
            RootElement = rootElement;
            SubClass = subClass;
        }
        /// <summary>
        /// Appends the fields all five subtypes share, in a fixed sequence, so their element order
        /// is the same in every connection type. Each element comes from GetXMLString keyed by
        /// attribute name, with a flag that varies per field. The result always sits first inside
        /// the subtype element.
        /// </summary>
        public string FormatCommonConnectionFields()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetXMLString("startTime", false));
            sb.Append(GetXMLString("endTime", false));
            sb.Append(GetXMLString("sessionId", true));
            sb.Append(GetXMLString("userId", true));
            sb.Append(GetXMLString("alternateIds", false));
            sb.Append(GetXMLString("loginString", true));
            sb.Append(GetXMLString("profileId", true));
            sb.Append(GetXMLString("connectionStatus", false));
            sb.Append(GetXMLString("connectionStatusCode", false));
            sb.Append(GetXMLString("connectReason", false));
            sb.Append(GetXMLString("disconnectReasonCode", false));
            sb.Append(GetXMLString("clientIpAddress", false));
            sb.Append(GetXMLString("uploadedBytes", false));
            sb.Append(GetXMLString("downloadedBytes", false));
            sb.Append(GetXMLString("vpn", false));
            sb.Append(GetXMLString("directoryId", true));
            sb.Append(GetXMLString("tethered", false)); 

         
            return sb.ToString();
        }  
        /// <summary>
        /// Builds the part of the record that precedes the subtype element. It holds the client ID,
        /// then companyId, stage and index, in that order.
        /// </summary>
        protected string GetRecordHeader()
        {
            StringBuilder sb = new StringBuilder();
            
            // The client ID element is built from the cached timestamp of a newly created
            // SQMTimeStamp, so it always leads the header.
            sb.Append(GetClientIDXMLString(new SQMTimeStamp().GetCachedTimeStamp()));
            sb.Append(GetXMLString("companyId", false));
            sb.Append(GetXMLString("stage", false));
            sb.Append(GetXMLString("index", false));          
            return sb.ToString();
        }
    }   
    /// <summary>
    /// This class handles outputting the record in DSL format
    /// </summary>
    public class SQMDSLConnectionRecord : SQMConnectionRecord
    {
        public SQMDSLConnectionRecord(string className, string rootElement, string subClass)
            : base(className, rootElement, subClass)
        {
        }
 
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // Base validation runs before anything is built. On any code other than ERR_SUCCESS
            // the method returns at once, so formattedData keeps whatever the base call left in it
            // and no DSL text is produced.
            SQM_ERR_CODE resultCode = base.FormatRecord(ref formattedData);
            if (resultCode != SQM_ERR_CODE.ERR_SUCCESS)
            { //base.FormatRecord validates and sets error data
                return resultCode;
            }
            // The body order is shared fields, then DSL fields, then vendor attributes. For
            // example, with shared text C, DSL text D and vendor text V this yields "<dsl> C D
            // V</dsl>", and the literal spaces become whitespace between elements.
            String subfieldText = String.Format("<dsl> {0} {1} {2}</dsl>", this.FormatCommonConnectionFields(), this.FormatDSLConnectionFields(), this.GetVendorAttributeXMLString());  
            string recordHeader = GetRecordHeader();           
            // The header goes before the subtype element. With header H the final string is
            // "<connection> H <dsl> C D V</dsl></connection>".
            formattedData = String.Format("<connection> {0} {1}</connection>", recordHeader, subfieldText);
            return SQM_ERR_CODE.ERR_SUCCESS;
        }
        /// <summary>
        /// DSL-specific fields. rasVersion, softwareCompression, pppExtensions, serverIpAddress and
        /// baudRate also appear in the dial list, but in a different order there.
        /// </summary>
        private string FormatDSLConnectionFields()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetXMLString("serviceName", true));
            sb.Append(GetXMLString("softwareCompression", true));
            sb.Append(GetXMLString("pppExtensions", true));
            sb.Append(GetXMLString("serverIpAddress", false));
            sb.Append(GetXMLString("baudRate", true));
            sb.Append(GetXMLString("rasVersion", true));
            sb.Append(GetXMLString("deviceName", true));
            sb.Append(GetXMLString("deviceType", true));
           
            return sb.ToString();

        }
    }
    /// <summary>
    /// This class handles outputting the record in dial record format
    /// </summary>
    public class SQMDialConnectionRecord : SQMConnectionRecord
    {
        public SQMDialConnectionRecord(string className, string rootElement, string subClass)
            : base(className, rootElement, subClass)
        {
        }
        /// <summary>
        /// Returns the formatted string in the SQM dialup connection record format.  Will be
        /// called by the SQM API
        /// </summary>
        /// <param name="formattedData">out formatted string</param>
        /// <returns>SQM_ERR_CODE</returns>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // Same flow as the DSL form: return the base code on failure, otherwise overwrite
            // formattedData with the dial record.
            SQM_ERR_CODE resultCode = base.FormatRecord(ref formattedData);
            if (resultCode != SQM_ERR_CODE.ERR_SUCCESS)
            { //base.FormatRecord validates and sets error data
                return resultCode;
            }
            String subfieldText = String.Format("<dial> {0} {1} {2}</dial>", this.FormatCommonConnectionFields(), this.FormatDialConnectionFields(), this.GetVendorAttributeXMLString());
            string recordHeader = GetRecordHeader();
            // Unlike the DSL and 3G forms, a space is left before the closing </connection> tag.
            formattedData = String.Format("<connection> {0} {1} </connection>", recordHeader, subfieldText);
            return SQM_ERR_CODE.ERR_SUCCESS;
        }
        /// <summary>
        /// Dial-up fields. Here rasVersion comes first and the list adds the dial string, the
        /// script file, modem data and point-of-presence location fields.
        /// </summary>
        private string FormatDialConnectionFields()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetXMLString("rasVersion", true));
            sb.Append(GetXMLString("dialString", true));
            sb.Append(GetXMLString("scriptFileName", true)); 
            sb.Append(GetXMLString("softwareCompression", true));
            sb.Append(GetXMLString("pppExtensions", true));
            sb.Append(GetXMLString("serverIpAddress", false));
            sb.Append(GetXMLString("baudRate", true));
            sb.Append(GetXMLString("modemPhoneNumber", false));
            sb.Append(GetXMLString("modemNegotiatedTime", false));           
            sb.Append(GetXMLString("popCountryCode", false));
            sb.Append(GetXMLString("popStateCode", false));
            sb.Append(GetXMLString("popCity", false));
            sb.Append(GetXMLString("accessTypeDetail", false));          
            return sb.ToString();
       
        }
               
        
    }
    /// <summary>
    /// This class handles outputting the record in 3g record format
    /// </summary>
    public class SQM3GConnectionRecord : SQMConnectionRecord
    {
        //constants
        private const string LOG_ROOT_ELEMENT = "MBConnections";
        /// <summary>
        /// This path starts with a backslash so it can be appended directly to the
        /// CommonApplicationData folder path.
        /// </summary>
        private const string LOGFILE_LOCATION = @"\NGC\Logs";
        /// <summary>
        /// Also starts with a backslash and is appended to the folder path above, giving the full
        /// path of the log file.
        /// </summary>
        private const string LOGFILE_NAME = @"\MBConnections.xml";
        /// <summary>
        /// {0} receives the start-time attribute and {1} the connection field XML. The whole
        /// formatted string must parse as a single element, because WriteDetailedMBLog loads it
        /// with LoadXml.
        /// </summary>
        private const string LOG_FORMAT = "<MBConnection><Time>{0}</Time><ConnectionDetails>{1}</ConnectionDetails></MBConnection>";
        

        public SQM3GConnectionRecord(string className, string rootElement, string subClass)
            : base(className, rootElement, subClass)
        {
        }
        /// <summary>
        /// Returns the formatted string in the SQM 3G Mobile connection record format.  Will be
        /// called by the SQM API
        /// </summary>
        /// <param name="formattedData">out formatted string</param>
        /// <returns>SQM_ERR_CODE</returns>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // Format3GConnectionFields is only reached after base validation succeeds, so a failed
            // validation never writes a log entry.
            SQM_ERR_CODE resultCode = base.FormatRecord(ref formattedData);
            if (resultCode != SQM_ERR_CODE.ERR_SUCCESS)
            { //base.FormatRecord validates and sets error data
                return resultCode;
            }
            String subfieldText = String.Format("<mobile> {0} {1} {2}</mobile>", this.FormatCommonConnectionFields(), this.Format3GConnectionFields(), this.GetVendorAttributeXMLString());
            string recordHeader = GetRecordHeader();

            formattedData = String.Format("<connection> {0} {1}</connection>", recordHeader, subfieldText);

            return SQM_ERR_CODE.ERR_SUCCESS;
        }
        
        /// <summary>
        /// Returns the 3G-specific fields. As a side effect it appends those fields to the
        /// MBConnections log whenever the stage attribute equals "start", compared without regard
        /// to case.
        /// </summary>
        private string Format3GConnectionFields()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetXMLString("deviceId", true));
            sb.Append(GetXMLString("networkId", true));
            sb.Append(GetXMLString("cellId", true));
            sb.Append(GetXMLString("networkName", true));
            sb.Append(GetXMLString("roamingIndicator", false));
            sb.Append(GetXMLString("signalStrength", false));
            sb.Append(GetXMLString("devicePower", false));
            sb.Append(GetXMLString("hostPower", false));
            sb.Append(GetXMLString("powerSource", false));
            sb.Append(GetXMLString("networkType", false));
            sb.Append(GetXMLString("accessPointName", false));
            sb.Append(GetXMLString("country", false));
            sb.Append(GetXMLString("imei", false));
            sb.Append(GetXMLString("imsi", false));
            sb.Append(GetXMLString("networkRegistration", false));
            sb.Append(GetXMLString("networkMode", false));
            sb.Append(GetXMLString("band", false));
            sb.Append(GetXMLString("bearer", false));
            sb.Append(GetXMLString("rssi", false));
            sb.Append(GetXMLString("rscp", false));
            sb.Append(GetXMLString("rsrp", false));
            // The returned text is captured before the log call, so the extra locationAreaCode
            // element below goes only to the log and never into the SQM record.
            string sqmConnectionXml = sb.ToString();
            // Write details to file for start event as we do not have the endtime
            if (string.Equals(GetAttributeValue("stage"), "start", StringComparison.OrdinalIgnoreCase))
            {
                // Every FormatRecord call on a start-stage record adds a new log entry. Formatting
                // the same record twice therefore appends two identical entries.
                WriteDetailedMBLog(sqmConnectionXml + GetXMLString("locationAreaCode", false));
            }

            return sqmConnectionXml;
        }

        /// <summary>
        /// Writes connection details to the file
        /// </summary>
        /// <param name="innerXml">Inner xml string of a connection</param>
        private void WriteDetailedMBLog(string innerXml)
        {
            // Any exception in the steps below is caught at the end and not rethrown, so
            // FormatRecord still returns its result. Such exceptions include directory creation,
            // reading a malformed existing file, parsing the connection text and writing the file.
            try
            {
                // Complete path to store the logs
                string logFileLoc = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + LOGFILE_LOCATION;

                // Create loc if not present
                if (!Directory.Exists(logFileLoc))
                {
                    // CreateDirectory also creates any missing parent folders, so both NGC and
                    // Logs are made in one call.
                    Directory.CreateDirectory(logFileLoc);
                }

                // Complete file name with path
                string logFile = logFileLoc + LOGFILE_NAME;

                // Complete connection string with timetamp and connection xml
                string sqmConnectionString = string.Format(LOG_FORMAT, GetAttributeValue("starttime"), innerXml);

                // Create/Load xmldocument for file
                XmlDocument xDoc = new XmlDocument();
                // With no resolver, external resources referenced by the file, such as DTDs, are
                // not fetched while it loads.
                xDoc.XmlResolver = null;
                try
                {
                    // Only a missing file gets a fresh root element. An existing file that is not
                    // well-formed throws XmlException into the outer catch, so nothing is appended
                    // and the file stays unchanged.
                    xDoc.Load(logFile);
                }
                catch (FileNotFoundException)
                {
                    // File not found create the root node
                    xDoc.AppendChild(xDoc.CreateElement(LOG_ROOT_ELEMENT));
                }

                // Get the root node
                XmlNode rootNode = xDoc.DocumentElement;

                // Create Connection xml
                XmlDocument sqmDoc = new XmlDocument();
                // Same resolver setting for the connection fragment, which is built from attribute
                // values.
                sqmDoc.XmlResolver = null;
                // Parsing fails, and the outer catch ends the method, if the concatenated field
                // fragments do not form well-formed XML inside the MBConnection template.
                sqmDoc.LoadXml(sqmConnectionString);

                // Add the Connection
                XmlElement sqmConnection = xDoc.CreateElement(sqmDoc.DocumentElement.Name);
                // A node owned by sqmDoc cannot be appended to xDoc directly. So an element with
                // the same name is created in xDoc and its children are copied across as InnerXml
                // text.
                sqmConnection.InnerXml = sqmDoc.DocumentElement.InnerXml;
                // The entry is added as the last child of the root, so entries stay in call order.
                rootNode.AppendChild(sqmConnection);

                // Save the document
                using (TextWriter tw = new StreamWriter(logFile))
                {
                    // With PreserveWhitespace set to true, Save writes no added indentation. The
                    // StreamWriter replaces the file, so the whole document, including earlier
                    // entries, is rewritten on every call.
                    xDoc.PreserveWhitespace = true;
                    xDoc.Save(tw);
                }
            }
            catch (Exception)
            {
            }
        }

    }

    /// <summary>
    /// This class handles outputting the record in enet record format
    /// </summary>
    public class SQMEnetConnectionRecord : SQMConnectionRecord
    {
        public SQMEnetConnectionRecord(string className, string rootElement, string subClass)
            : base(className, rootElement, subClass)
        {
        }
        /// <summary>
        /// Returns the formatted string in the SQM ethernet connection record format.  Will be
        /// called by the SQM API
        /// </summary>
        /// <param name="formattedData">out formatted string</param>
        /// <returns>SQM_ERR_CODE</returns>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // Same early return on a failed base code. The body is then built inside an <ethernet>
            // element.
            SQM_ERR_CODE resultCode = base.FormatRecord(ref formattedData);
            if (resultCode != SQM_ERR_CODE.ERR_SUCCESS)
            { //base.FormatRecord validates and sets error data
                return resultCode;
            }
            String subfieldText = String.Format("<ethernet> {0} {1} {2}</ethernet>", this.FormatCommonConnectionFields(), this.FormatEthernetConnectionFields(), this.GetVendorAttributeXMLString());            
            string recordHeader = GetRecordHeader();
            // Like the dial form, this leaves a space before the closing </connection> tag.
            formattedData = String.Format("<connection> {0} {1} </connection>", recordHeader, subfieldText );          
            return SQM_ERR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// Ethernet-specific fields. clientMacAddress, accessProcedure and the three location
        /// fields also occur in the WiFi list, with the same flag.
        /// </summary>
        private string FormatEthernetConnectionFields()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetXMLString("clientMacAddress", true));
            sb.Append(GetXMLString("accessProcedure", true));
            sb.Append(GetXMLString("locationCodeName", true));
            sb.Append(GetXMLString("locationDescription", true));
            sb.Append(GetXMLString("locationGroupId", true));
            sb.Append(GetXMLString("locationId", true)); 
            return sb.ToString();
        }
    }
    /// <summary>
    /// This class handles outputting the record in wifi record format
    /// </summary>
    public class SQMWifiConnectionRecord : SQMConnectionRecord
    {
        public SQMWifiConnectionRecord(string className, string rootElement, string subClass)
            : base(className, rootElement, subClass)
        {
        }
        /// <summary>
        /// Returns the formatted string in the SQM wifi connection record format.  Will be
        /// called by the SQM API
        /// </summary>
        /// <param name="formattedData">out formatted string</param>
        /// <returns>SQM_ERR_CODE</returns>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // Same validation-first flow as the other subtypes. The WiFi body is built only after
            // ERR_SUCCESS.
            SQM_ERR_CODE resultCode = base.FormatRecord(ref formattedData);
            if (resultCode != SQM_ERR_CODE.ERR_SUCCESS)
            { //base.FormatRecord validates and sets error data
                return resultCode;
            }
            // The WiFi element alone has a space before its closing tag. The body order is still
            // shared fields, then WiFi fields, then vendor attributes.
            String subfieldText = String.Format("<wifi> {0} {1} {2} </wifi>", this.FormatCommonConnectionFields(), this.FormatWiFiConnectionFields(), this.GetVendorAttributeXMLString());  
            string recordHeader = GetRecordHeader();

            formattedData = String.Format("<connection> {0} {1} </connection>",recordHeader, subfieldText);
            return SQM_ERR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// WiFi-specific fields. signalStrength and networkId are requested here with the flag
        /// true, while the 3G list requests signalStrength with false.
        /// </summary>
        private string FormatWiFiConnectionFields()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetXMLString("clientMacAddress", true));
            sb.Append(GetXMLString("accessPointMacAddress", true));
            sb.Append(GetXMLString("ssid", true));
            sb.Append(GetXMLString("locationDescription", true));
            sb.Append(GetXMLString("locationGroupId", true));
            sb.Append(GetXMLString("locationId", true));
            sb.Append(GetXMLString("loginUrl", true));
            sb.Append(GetXMLString("authMethod", true));
            sb.Append(GetXMLString("securityMode", true));
            sb.Append(GetXMLString("accessProcedure", true));
            sb.Append(GetXMLString("networkId", true));
            sb.Append(GetXMLString("signalStrength", true));
            sb.Append(GetXMLString("inr", false)); 
      
          

            return sb.ToString();
        }


      
    }


}
