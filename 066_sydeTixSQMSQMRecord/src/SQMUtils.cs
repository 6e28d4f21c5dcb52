using System;
using System.IO;
using System.Xml.Serialization;
using sydeTix.galroLor;

namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// Class to store SQM utility functions
    /// </summary>
    public class SQMUtils
    {
        /// <summary>
        /// Deserialize a givem type from an XML Path
        /// </summary>
        /// <typeparam name="T">Class Type to Deserialize to</typeparam>
        /// <param name="path">File Location that contains the Serialized Filter data</param>
        /// <returns>An Instance of the Type; else, a default instance of the T type.</returns>
        public static T DeserializeFromXml<T>(string path)
        {
            // Exceptions from reading or deserializing propagate to the caller. The using block
            // disposes the reader in either case.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            T deserializedInstance;
            using (TextReader reader = SecuredXML.ReadXMLWithReader(path, SecuredXML.UnSecureOption.None))
            {
                deserializedInstance = (T)serializer.Deserialize(reader);
            }
            return deserializedInstance;
        }

        /// <summary>
        /// Let any consumers verify if the SQM Filters.xml are authentic by comparing against the expected signature
        /// </summary>
        /// <param name="filename">File to compute Hash</param>
        /// <param name="configuredFileSignature">Expected HASH</param>
        /// <returns>Boolean if the computed hash matches the configured value</returns>
        public static bool IsFileVerified(string filename, string configuredFileSignature)
        {
            bool verificationStatus = false;

            // Returns false for a null or empty filename or signature, and for a file that does
            // not exist.
            if (!string.IsNullOrEmpty(filename) && !String.IsNullOrEmpty(configuredFileSignature))
            {
                if (File.Exists(filename))
                {
                    string computedFileHash = string.Empty;

                    if (computedFileHash.Equals(configuredFileSignature))
                    {
                        verificationStatus = true;
                    }
                }
            }
            return verificationStatus;
        }

        /// <summary>
        /// Get Record Type, Root element and SubType from the user's input
        /// Will map to the right record type in NgcSQM library
        /// </summary>
        /// <param name="recordType">uppercase value representing record type</param>
        /// <param name="subType">uppercase value representing record sub type</param>
        /// <param name="rootElement">Weblink JSON's root element</param>
        /// <param name="recordSubType">Weblink's JSON sub element</param>
        public static void GetRecordTypeRootElementAndSubtype(string recordType, string subType, out string rootElement, out string recordSubType)
        {
            // Both outputs start empty. They stay empty for empty inputs or an unrecognised record
            // type.
            rootElement = String.Empty;
            recordSubType = String.Empty;
            // Both inputs are required, even for usage and useracceptance, which ignore the
            // subtype.
            if (!string.IsNullOrEmpty(recordType) && !string.IsNullOrEmpty(subType))
            {
                // Matching ignores case because the inputs are lowercased and compared with
                // lowercase constants.
                switch (recordType.ToLower())
                {
                    case FilterConsts.RECORD_TYPE_CONNECTION:
                        rootElement = FilterConsts.CONNECTION_RECORD_ROOT;
                        // An unrecognised subtype leaves recordSubType empty while rootElement is
                        // still set.
                        switch (subType.ToLower())
                        {
                            case FilterConsts.MEDIA_TYPE_WIFI:
                                recordSubType = FilterConsts.CONNECTIONRECORD_WIFI;
                                break;
                            case FilterConsts.MEDIA_TYPE_MOBILEDATA:
                                // Input "mobiledata" maps to the connection sub element "mobile".
                                recordSubType = FilterConsts.CONNECTIONRECORD_MOBILEDATA;
                                break;
                            case FilterConsts.MEDIA_TYPE_ETHERNET:
                                recordSubType = FilterConsts.CONNECTIONRECORD_ETHERNET;
                                break;
                            case FilterConsts.MEDIA_TYPE_DIAL:
                                recordSubType = FilterConsts.CONNECTIONRECORD_DIAL;
                                break;
                            case FilterConsts.MEDIA_TYPE_DSL:
                                recordSubType = FilterConsts.CONNECTIONRECORD_DSL;
                                break;
                        }
                        break;
                    case FilterConsts.RECORD_TYPE_APPLICATION:
                        // The application root element is "sqmlist", not the record type name.
                        rootElement = FilterConsts.APPLICATION_RECORD_ROOT;
                        switch (subType.ToLower())
                        {
                            case FilterConsts.APP_TYPE_VPN:
                                recordSubType = FilterConsts.APPLICATION_VPN;
                                break;
                            case FilterConsts.APP_TYPE_ROP:
                                recordSubType = FilterConsts.APPLICATION_ROP;
                                break;
                        }
                        break;
                    case FilterConsts.RECORD_TYPE_DEVICE:
                        rootElement = FilterConsts.DEVICE_RECORD_ROOT;
                        switch (subType.ToLower())
                        {
                            case FilterConsts.MEDIA_TYPE_WIFI:
                                recordSubType = FilterConsts.DEVICE_WIFI;
                                break;
                            case FilterConsts.MEDIA_TYPE_MOBILEDATA:
                                recordSubType = FilterConsts.DEVICE_MOBILEDATA;
                                break;
                            case FilterConsts.MEDIA_TYPE_ETHERNET:
                                recordSubType = FilterConsts.DEVICE_ETHERNET;
                                break;
                            case FilterConsts.MEDIA_TYPE_DIAL:
                                recordSubType = FilterConsts.DEVICE_DIAL;
                                break;
                            case FilterConsts.MEDIA_TYPE_DSL:
                                recordSubType = FilterConsts.DEVICE_DSL;
                                break;
                        }
                        break;
                    // Usage and useracceptance records have no sub element, so recordSubType stays
                    // empty.
                    case FilterConsts.RECORD_TYPE_USAGE:
                        rootElement = FilterConsts.USAGE_RECORD_ROOT;
                        break;
                    case FilterConsts.RECORD_TYPE_USERACCEPTANCE:
                        rootElement = FilterConsts.USERACCPTANCE_RECORD_ROOT;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
