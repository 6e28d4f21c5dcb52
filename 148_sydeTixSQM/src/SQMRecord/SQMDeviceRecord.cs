namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// <para> class   : SQMDeviceRecord</para>
    /// <para>Purpose  : To process the device record data handling</para>
    /// </summary>
    public abstract class SQMDeviceRecord : AbstractSQMRecord
    {
        /// <summary>
        /// Constructor - sets all base class members related to the device records
        /// </summary>
        public SQMDeviceRecord(string className,
                        string rootElement,
                        string subClass)
        {
            // Derived record types pass all three names through unchanged, so in this file these
            // names are set only here.
            this.ClassName = className;
            this.RootElement = rootElement;
            this.SubClass = subClass;

        }

        /// <summary>
        /// Formats the client id with the cached time stamp and the device id.
        /// </summary>
        public string FormatCommonDeviceRecordFields()
        {
            SQMTimeStamp timeStampPtr = new SQMTimeStamp();

            // The stamp comes from GetCachedTimeStamp on a fresh SQMTimeStamp and is handed to the
            // client id element.
            string timeStampString = timeStampPtr.GetCachedTimeStamp();

            string formattedString = this.GetClientIDXMLString(timeStampString);

            // The device id follows the client id element directly, and it is the only field in
            // this method fetched with false.
            formattedString = string.Concat(formattedString, this.GetXMLString("deviceId", false));

            return formattedString;
        }


    }


    /// <summary>
    /// <para> class   : SQMDSLDeviceRecord</para>
    /// <para>Purpose  : To implement the DSL device record responsibilities.</para>
    /// </summary>
    public class SQMDSLDeviceRecord : SQMDeviceRecord
    {

        /// <summary>
        /// Constructor - Creates a new instance of class SQMDSLDeviceRecord that initializes
        /// all set all Base Class values.
        /// </summary>
        public SQMDSLDeviceRecord(string className,
                              string rootElement,
                              string subClass)
            : base(className,
                   rootElement,
                   subClass)
        {
        }

        /// <summary>
        /// This method always returns SUCCESS.
        /// </summary>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // Returns success without writing formattedData, so the caller keeps the string it
            // passed in and no DSL element is produced.
            return SQM_ERR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// Returns an empty string.
        /// </summary>
        private string FormatWiFiDeviceFields()
        {
            string formattedString = string.Empty;

            return formattedString;
        }
    }

    /// <summary>
    /// <para> class   : SQM3GDeviceRecord</para>
    /// <para>Purpose  : To implement the 3G device record responsibilities.</para>
    /// </summary>
    public class SQM3GDeviceRecord : SQMDeviceRecord
    {

        /// <summary>
        /// Constructor - Creates a new instance of class SQM3GDeviceRecord that initializes
        /// all set all Base Class values.
        /// </summary>
        public SQM3GDeviceRecord(string className,
                             string rootElement,
                             string subClass)
            : base(className,
                   rootElement,
                   subClass)
        {
        }

        /// <summary>
        /// Formats the mobile device record; returns the base class error code if it fails.
        /// </summary>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // The base call below always overwrites this starting value.
            SQM_ERR_CODE retCode = SQM_ERR_CODE.ERR_SUCCESS;

            //Ask the base class to format its fields and keep it ready.
            retCode = base.FormatRecord(ref formattedData);

            // On failure the base error code is returned at once, and formattedData keeps whatever
            // the base call left in it. The mobileDevice element is not built in that case.
            if (SQM_ERR_CODE.ERR_SUCCESS != retCode)
                return retCode;

            //Now to that, add xml header and footer.
            formattedData = string.Format("<mobileDevice> {0} {1} {2}</mobileDevice>", FormatCommonDeviceRecordFields(), Format3GDeviceFields(), GetVendorAttributeXMLString());

            // At this point formattedData is one mobileDevice element with its content in a fixed
            // order: client id with time stamp and device id, then the 3G fields, then the vendor
            // attributes. It replaces whatever the base call wrote into formattedData rather than
            // adding to it.
            return SQM_ERR_CODE.ERR_SUCCESS;

        }


        /// <summary>
        /// Formats the 3G device fields and returns them as a string.
        /// </summary>
        private string Format3GDeviceFields()
        {

            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            // The append order sets the element order in the output: portName, imei, manufacturer,
            // model, hardwareVersion, softwareVersion, name, type, driverVersion. Every field here
            // passes true to GetXMLString, unlike deviceId.
            builder.Append(GetXMLString("portName", true));

            builder.Append(GetXMLString("imei", true));

            builder.Append(GetXMLString("manufacturer", true));

            builder.Append(GetXMLString("model", true));

            builder.Append(GetXMLString("hardwareVersion", true));

            builder.Append(GetXMLString("softwareVersion", true));

            builder.Append(GetXMLString("name", true));

            builder.Append(GetXMLString("type", true));

            builder.Append(GetXMLString("driverVersion", true));

            return builder.ToString();
        }
    }


    /// <summary>
    /// <para> class   : SQMDialDeviceRecord</para>
    /// <para>Purpose  : To implement the Dial device record responsibilities.</para>
    /// </summary>
    public class SQMDialDeviceRecord : SQMDeviceRecord
    {

        /// <summary>
        /// Constructor - Creates a new instance of class SQMDialDeviceRecord that initializes
        /// all set all Base Class values.
        /// </summary>
        public SQMDialDeviceRecord(string className,
                               string rootElement,
                               string subClass)
            : base(className,
                   rootElement,
                   subClass)
        {
        }

        /// <summary>
        /// This method always returns SUCCESS.
        /// </summary>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // Like the DSL record, this returns success and leaves formattedData untouched, so no
            // dial-up element is produced.
            return SQM_ERR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// Returns an empty string.
        /// </summary>
        private string FormatDialDeviceFields()
        {
            string formattedString = string.Empty;

            return formattedString;
        }
    }

    /// <summary>
    /// <para> class   : SQMEnetDeviceRecord</para>
    /// <para>Purpose  : To implement the ENET device record responsibilities.</para>
    /// </summary>
    public class SQMEnetDeviceRecord : SQMDeviceRecord
    {

        /// <summary>
        /// Constructor - Creates a new instance of class SQMEnetDeviceRecord that initializes
        /// all set all Base Class values.
        /// </summary>
        public SQMEnetDeviceRecord(string className,
                               string rootElement,
                               string subClass)
            : base(className,
                   rootElement,
                   subClass)
        {
        }

        /// <summary>
        /// This method always returns SUCCESS.
        /// </summary>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // Returns success and leaves formattedData as the caller passed it, so no Ethernet
            // element is produced.
            return SQM_ERR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// Returns an empty string.
        /// </summary>
        private string FormatEnetDeviceFields()
        {
            string formattedString = string.Empty;

            return formattedString;
        }
    }

    /// <summary>
    /// <para> class   : SQMWifiDeviceRecord</para>
    /// <para>Purpose  : To implement the Wifi device record responsibilities.</para>
    /// </summary>
    public class SQMWifiDeviceRecord : SQMDeviceRecord
    {

        /// <summary>
        /// Constructor - Creates a new instance of class SQMWifiDeviceRecord that initializes
        /// all set all Base Class values.
        /// </summary>
        public SQMWifiDeviceRecord(string className,
                               string rootElement,
                               string subClass)
            : base(className,
                   rootElement,
                   subClass)
        {
        }

        /// <summary>
        /// This method always returns SUCCESS.
        /// </summary>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // Returns success and leaves formattedData as the caller passed it, so no Wi-Fi
            // element is produced.
            return SQM_ERR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// Returns an empty string.
        /// </summary>
        private string FormatWiFiDeviceFields()
        {
            string formattedString = string.Empty;

            return formattedString;
        }
    }
}
