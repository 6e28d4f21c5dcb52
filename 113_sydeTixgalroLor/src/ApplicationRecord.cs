using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Usage: 
    ///     ApplicationRecord appRecord = new ApplicationRecord();
    ///     ApplicationDetails appDetails = appRecord.GetApplicationDetailsObject();
    ///     //Fill up the details below
    ///     appDetails.CommonApplicationFields.AppName = @"";
    ///     appDetails.CommonApplicationFields.AppVersion = @"";
    ///     appDetails.CommonSessionFields.Index = 0;
    ///     appDetails.CommonSessionFields.Stage = StageType.Trial | StageType.Install;// enums can be chained
    ///     appDetails.CommonSessionFields.StartTime = DateTime.Now;
    ///     appDetails.CommonSessionFields.EndTime = DateTime.Now;
    ///     appDetails.CommonSessionFields.SessionId = @"";
    ///     appDetails.CommonSessionFields.UserId = @"";
    ///     appDetails.CommonSessionFields.ConnectionStatus = AppConnectionStatus.Connected ;
    ///     appDetails.CommonSessionFields.ConnectionStatusCode = 1;
    ///     appDetails.CommonSessionFields.DisconnectReasonCode = 1;
    ///     appDetails.VpnApplication.Gateway = @"";
    ///     appDetails.RopApplication.ROPUID = @"";
    ///     appDetails.RopApplication.ExecutionDate = DateTime.Now;
    ///     appDetails.RopApplication.ExecutionStatus = AppConnectionStatus.Disconnected;
    ///     //Create application record
    ///     bool status = appRecord.CreateApplicationRecord(appDetails);
    /// </summary>
    public class ApplicationRecord
    {
        /// <summary>
        /// Method to be called by the client to populate empty application details object.
        /// </summary>
        /// <returns>Returns an object of ApplicationDetails.</returns>
        public ApplicationDetails GetApplicationDetailsObject()
        {
            // All nested objects are created here, so callers can set fields directly as the usage
            // above shows.
            ApplicationDetails appDetails = new ApplicationDetails();
            appDetails.CommonApplicationFields = new CommonApplicationFields();
            appDetails.CommonSessionFields = new CommonSessionFields();
            appDetails.VpnApplication = new VPNApplicationType();
            appDetails.RopApplication = new ROPApplicationType();
            return appDetails;
        }
        
        /// <summary>
        /// Method to be called by client to create the application record.
        /// </summary>
        /// <param name="ad">Application details object access as ApplicationDetails</param>
        /// <returns>Returns whether the application record was successfully created</returns>
        public bool CreateApplicationRecord(ApplicationDetails ad)
        {
            bool result = false;

            if (ad != null)
            {
                //Serialize the details
                string xmlAppDetails = SerializeApplicationDetails(ad);
                //Pass this on to EP Cmd Proxy to call the ConnMgr executable.
                if (!string.IsNullOrEmpty(xmlAppDetails))
                {
                    // The XML follows the command name after a single space and is neither quoted
                    // nor escaped here.
                    string cmdName = string.Format("{0} {1}", "sydeTix.ConnManager.CreateApplicationRecord", xmlAppDetails);
                    string processOutData = string.Empty;

                    int processRetCode = EPcmdHelper.EPCmdProxy.Instance.ExecuteEPCmd(cmdName, out processOutData);

                    // Only exit code 0 counts as success, and the command output is not inspected.
                    if (processRetCode == 0)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null for empty input or when deserialization fails.
        /// </summary>
        public ApplicationDetails CreateApplicationDetails(string xmlAppDetails)
        {
            if (!string.IsNullOrEmpty(xmlAppDetails))
            {
                var result = DeserializeApplicationDetails(xmlAppDetails);
  
                if (result != null)
                {
                    return result as ApplicationDetails;
                }
            }

            return null;
        }


        /// <summary>
        /// The serializer is bound to ApplicationDetails whatever is passed in, so an object of
        /// another type throws here and the method returns null.
        /// </summary>
        public string SerializeApplicationDetails(object pObject)
        {
            try
            {
                String XmlizedString = null;
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(typeof(ApplicationDetails));
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);

                xs.Serialize(xmlTextWriter, pObject);

                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
                return XmlizedString;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// Reads straight from the byte stream and returns null for malformed XML.
        /// </summary>
        private object DeserializeApplicationDetails(string pXmlizedString)
        {

            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(ApplicationDetails));
                MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                return xs.Deserialize(memoryStream);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                return null;
            }
        }

        private string UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            // The default UTF8Encoding substitutes invalid bytes instead of throwing.
            return encoding.GetString(characters);
        }

        private Byte[] StringToUTF8ByteArray(String pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }
    }
}
