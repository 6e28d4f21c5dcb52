/*
 * Builds XML text for device records of several connection kinds on top of AbstractSQMRecord. The
 * abstract base stores the class name, root element and subclass given to its constructor, and
 * supplies a shared fragment of client ID and deviceId elements tied to a time stamp. Of the
 * subclasses here, only the 3G record builds output: it runs the base FormatRecord first and, on
 * success, wraps the common fragment, its own field list and vendor attributes in a mobileDevice
 * element. The other subclasses return success from FormatRecord without assigning formattedData.
 */
using System;
using sydeTix.SQM.SQMRecord;


namespace sydeTix.SQM.SQMDeviceRecord
{
    public abstract class SQMDeviceRecord : AbstractSQMRecord
    {
        public SQMDeviceRecord(string className, string rootElement, string subClass)
        {
            ClassName = className;
            RootElement = rootElement;
            SubClass = subClass;
        }

        /// <summary>
        /// Returns the client ID XML built from the time stamp string, followed by the deviceId
        /// element. Both pieces come from base-class helpers, so what they contain depends on the
        /// state those helpers read.
        /// </summary>
        public string FormatCommonDeviceRecordFields()
        {            
            SQMTimeStamp st = new SQMTimeStamp();
            string timestampStr = st.GetCachedTimeStamp();
            string returnStr;
            returnStr = GetClientIDXMLString(timestampStr);
            // deviceId is passed false as the second argument, while every 3G field below passes
            // true.
            returnStr += GetXMLString("deviceId", false);

            return returnStr;
        }

    }

    public class SQMDSLDeviceRecord : SQMDeviceRecord
    {
        public SQMDSLDeviceRecord(string className, string rootElement, string subClass) : base(className, rootElement, subClass) { }
        
        /// <summary>
        /// Reports success and leaves formattedData as the caller passed it.
        /// </summary>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            return SQM_ERR_CODE.SQM_ERR_SUCCESS;
        }


        private string FormatWiFiDeviceFields()
        {
            return String.Empty;
        }
   
    }
    public class SQM3GDeviceRecord : SQMDeviceRecord
    {
        public SQM3GDeviceRecord(string className, string rootElement, string subClass) : base(className, rootElement, subClass) { }

        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            SQM_ERR_CODE retCode;
            
            // The base formatting runs first so that any failure code it gives is handed back
            // unchanged and no mobileDevice text is built.
            retCode = base.FormatRecord(ref formattedData);
            if ( retCode != SQM_ERR_CODE.SQM_ERR_SUCCESS)
            {
                return retCode;
            }
            
            // Overwrites whatever the base call left in formattedData. The parts go in the order
            // common fields, 3G fields, vendor attributes, separated by spaces.
            formattedData     = String.Format("<mobileDevice> {0} {1} {2}</mobileDevice>",
                                FormatCommonDeviceRecordFields(), 
                                Format3GDeviceFields(),
                                GetVendorAttributeXMLString());
            
            return SQM_ERR_CODE.SQM_ERR_SUCCESS;
        }


        /// <summary>
        /// Joins nine elements in a fixed order, from portName through driverVersion, with nothing
        /// between them.
        /// </summary>
        private string Format3GDeviceFields()
        {
            string returnStr = String.Empty;
            returnStr	 +=  GetXMLString("portName", true);
            returnStr 	 +=  GetXMLString("imei", true);
            returnStr	 +=  GetXMLString("manufacturer", true);
            returnStr	 +=  GetXMLString("model", true);
            returnStr	 +=  GetXMLString("hardwareVersion", true);
            returnStr	 +=  GetXMLString("softwareVersion", true);
            returnStr	 +=  GetXMLString("name", true);
            returnStr	 +=  GetXMLString("type", true);
            returnStr	 +=  GetXMLString("driverVersion", true);
            return returnStr;
        }

    }
    public class SQMDialDeviceRecord : SQMDeviceRecord
    {
        public SQMDialDeviceRecord(string className, string rootElement, string subClass) : base(className, rootElement, subClass) { }
        
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            return SQM_ERR_CODE.SQM_ERR_SUCCESS;
        }


        private string FormatDialDeviceFields()
        {
            return String.Empty;
        }

 
    }
    public class SQMEnetDeviceRecord : SQMDeviceRecord
    {
        public SQMEnetDeviceRecord(string className, string rootElement, string subClass) : base(className, rootElement, subClass) { }
        
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            return SQM_ERR_CODE.SQM_ERR_SUCCESS;
        }


        private string FormatEnetDeviceFields()
        {
            return String.Empty;
        }

 
    }
    public class SQMWifiDeviceRecord : SQMDeviceRecord
    {
        public SQMWifiDeviceRecord(string className, string rootElement, string subClass) : base(className, rootElement, subClass) { }
        
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            return SQM_ERR_CODE.SQM_ERR_SUCCESS;
        }


        private string FormatWiFiDeviceFields()
        {
            return String.Empty;
        }

  }
}
