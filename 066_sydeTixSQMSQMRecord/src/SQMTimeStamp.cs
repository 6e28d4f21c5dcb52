using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;

namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// Class for Frequency/TTL Criteria Timestamp
    /// </summary>
    public class SQMTimeStamp
    {
        /// <summary>
        /// Appended directly to the CommonApplicationData path, so the leading backslashes serve as
        /// the path separators.
        /// </summary>
        private const string TIMESTAMP_FILE_LOCATION = @"\NGC\SQM";
        private const string TIMESTAMP_FILE_NAME = @"\SQMTimeStamp.xml";
        private const string TIMESTAMP_FILE_ROOT_ELEMENT = "TimeStamp";
        private const string TIMESTAMP_FORMAT = @"<Value>{0}</Value>";
        private const string TIMESTAMP_XPATH = @"/TimeStamp/Value";

        /// <summary>
        /// Static, so a timestamp generated through one instance is returned by every other
        /// instance.
        /// </summary>
        static string _cachedTimeStamp = string.Empty;

        /// <summary>
        /// Generates a new TimeStamp Value. (Formatted DateTime Ticks Value)
        /// </summary>
        /// <returns>A string representing the TimeStamp. Empty if the Timestamp is not generated.</returns>
        public string GenerateNewTimeStamp()
        {
            string newTimeStamp = string.Empty;
            try
            {
                // Ticks count 100 ns units, so one second is 10,000,000 ticks and the string is a
                // long run of decimal digits.
                newTimeStamp = System.DateTime.Now.Ticks.ToString();
                // The cache is updated even if writing the file fails, because
                // StoreTimeStampToDisk swallows its own errors.
                _cachedTimeStamp = newTimeStamp;
                this.StoreTimeStampToDisk(newTimeStamp);
            }
            catch(Exception)
            {
                //catch all errors and ensure number is not generated
                newTimeStamp = string.Empty;
            }
            return newTimeStamp;
        }

        /// <summary>
        /// Stores the current timestamp in the Timestamp file
        /// </summary>
        /// <param name="timeStamp">New timestamp valu</param>
        private void StoreTimeStampToDisk(string timeStamp)
        {
            try
            {
                // Get the Path where timestamp file is located
                string tsFilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + TIMESTAMP_FILE_LOCATION;
                // The directory must exist before the file can be written into it.
                if (!Directory.Exists(tsFilePath))
                {
                    Directory.CreateDirectory(tsFilePath);
                }

                // Get the Timestamp file path
                string tsFileLocation = tsFilePath + TIMESTAMP_FILE_NAME;

                // Check if the file is already there, and delete it.
                if (File.Exists(tsFileLocation))
                {
                    // The old file is removed so the saved document holds a single Value element.
                    File.Delete(tsFileLocation);
                }

                // form the timestamp xml string
                string xmlString = string.Format(TIMESTAMP_FORMAT, timeStamp);

                // Create the XML document to store the filter values, load existing one if one exists
                XmlDocument xmlDoc = new XmlDocument();

                if (File.Exists(tsFileLocation))
                {
                    xmlDoc.Load(tsFileLocation);
                }
                else
                {
                    // Create the root element
                    xmlDoc.AppendChild(xmlDoc.CreateElement(TIMESTAMP_FILE_ROOT_ELEMENT));
                }

                XmlNode root = xmlDoc.DocumentElement;

                // load the timestamp into temporary doc
                XmlDocument tempDoc = new XmlDocument();
                // Parsing the formatted string and copying its InnerXml produces
                // <TimeStamp><Value>ticks</Value></TimeStamp>, which is the shape TIMESTAMP_XPATH
                // reads back.
                tempDoc.LoadXml(xmlString);

                // Create the node containing the new element
                XmlElement tsElement = xmlDoc.CreateElement(tempDoc.DocumentElement.Name);
                tsElement.InnerXml = tempDoc.DocumentElement.InnerXml;

                root.AppendChild(tsElement);

                // StreamWriter creates or overwrites the file.
                using (TextWriter writer = new StreamWriter(tsFileLocation))
                {
                    // With PreserveWhitespace set, Save adds no indentation to the document.
                    xmlDoc.PreserveWhitespace = true;
                    xmlDoc.Save(writer);
                }
            }
            catch (Exception)
            {
                //Do Nothing - Silently swallow all the exceptions
            }
        }

        /// <summary>
        /// Gets the current timestamp; if not yet cached; will read from the stored file on disk
        /// </summary>
        /// <returns>Timestamp Tick Count</returns>
        public string GetCachedTimeStamp()
        {
            // An empty cache, as at process start, falls back to the file. A missing file causes a
            // new timestamp to be generated.
            if (!String.IsNullOrEmpty(_cachedTimeStamp))
            {
                return _cachedTimeStamp;
            }
            else
            {
                return GetStoredTimeStampFromDisk();
            }
        }

        /// <summary>
        /// Gets the current timestamp tick count if available, else a new timestamp is generated
        /// </summary>
        /// <returns>The TimeStamp Tick Count</returns>
        public string GetStoredTimeStampFromDisk()
        {
            string timeStamp = string.Empty;

            // Get the Path where timestamp file is located
            string tsFilePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + TIMESTAMP_FILE_LOCATION;
            // A missing directory or file causes a new timestamp to be generated, cached and
            // written. The value returned is then the one read back from the file.
            if (!Directory.Exists(tsFilePath))
            {
                //Timestamp File Location doesn't exist. Return a new timestamp
                GenerateNewTimeStamp();
            }

            // Get the Timestamp file path
            string tsFileLocation = tsFilePath + TIMESTAMP_FILE_NAME;
            if (!File.Exists(tsFileLocation))
            {
                // Timestamp File doesn't Exist. Return a new timestamp
                GenerateNewTimeStamp();
            }
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    // Malformed XML returns empty. An IOException gets one immediate retry before
                    // giving up with empty.
                    xmlDoc.Load(tsFileLocation);
                }
                catch (XmlException)
                {
                    // Possible that file is corrupted. Return empty
                    return string.Empty;
                }
                catch (IOException)
                {
                    // Possible IO error, e.g. the file is still locked. Reattempt loading the file.
                    try
                    {
                        xmlDoc.Load(tsFileLocation);
                    }
                    catch (Exception)
                    {
                        // Still unreadable. Return empty
                        return string.Empty;
                    }
                }

                XmlNode xmlNode;
                try
                {
                    // Get the value element
                     xmlNode = xmlDoc.SelectSingleNode(TIMESTAMP_XPATH);
                    // A file without a Value element yields an empty string.
                    if (xmlNode != null)
                    {
                        timeStamp = xmlNode.InnerText;
                    }
                }
                catch (Exception)
                {
                    //Catch All errors.
                    timeStamp = string.Empty;
                }
            return timeStamp;
        }
    }
}
