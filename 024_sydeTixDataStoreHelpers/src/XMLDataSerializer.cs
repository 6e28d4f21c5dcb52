using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.galroLor;

namespace sydeTix.DataStoreHelpers
{
    /// <summary>
    /// Serializes and Deserializes XML strings.
    /// </summary>
    public class XMLDataSerializer
    {
        private XmlSerializer s;
        private Type type;

        /// <summary>
        /// Constructor specifying a serialize type for which the Serialize and DeSerialize methods will work.
        /// </summary>
        /// <param name="custom_type"></param>
        public XMLDataSerializer(Type custom_type)
        {
            this.type = custom_type;
            s = new XmlSerializer(this.type);
        }

        /// <summary>
        /// Converts the given XML string data back into the specified custom 
        /// object given in this object's constructor.
        /// </summary>
        /// <param name="xml">XML data</param>
        /// <returns></returns>
        public object Deserialize(string xml)
        {
            // DTDs are prohibited and no resolver is used, so the XML cannot pull in external
            // entities.
            TextReader t = new StringReader(xml);
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            object retVal;
            using (XmlReader reader = XmlReader.Create(t, settings))
            {
                retVal = s.Deserialize(reader);
            }
            t.Close();
            return retVal;
        }

        /// <summary>
        /// Converts the given object back into XmlDocument.
        /// </summary>
        /// <param name="data">Data object to serialize.</param>
        /// <returns></returns>
        public XmlDocument Serialize(Object data)
        {
            // A fresh serializer replaces the cached one on every call; the field is then shared
            // with Deserialize.
            s = new XmlSerializer(type);
            TextWriter t = new StringWriter();
            s.Serialize(t, data);
            t.Flush();
            string old = t.ToString();
            t.Close();
            XmlDocument xDoc = new XmlDocument();
            // Whitespace is preserved so that OuterXml returns the serialized text without
            // reformatting it.
            xDoc.PreserveWhitespace = true;
            xDoc.LoadXml(old);
            return xDoc;
        }

        /// <summary>
        /// Opens a XML file, reads it into a custom object.
        /// </summary>
        /// <param name="file">file path where XML file is saved.</param>
        /// <param name="type">When serialized, type used for data object.</param>
        /// <returns>The object read, or null when the file cannot be read as that type.</returns>
        public static object ReadFile(String file, Type type)
        {
            XMLDataSerializer xds = new XMLDataSerializer(type);
            try
            {
                string sXML = string.Empty;
                using (TextReader t = SecuredXML.ReadXMLWithReader(file, SecuredXML.UnSecureOption.None))
                {
                    sXML = t.ReadToEnd();
                    t.Close();
                }

                return xds.Deserialize(sXML);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Save a data object into an XML file.
        /// </summary>
        /// <param name="file">file path for XML file</param>
        /// <param name="data">Data to save</param>
        /// <param name="type">Type of data object to save</param>
        /// <returns></returns>
        public static bool WriteFile(String file, object data, Type type)
        {
            bool retVal = false;
            XMLDataSerializer xds = new XMLDataSerializer(type);
            try
            {
                string XML_O = xds.Serialize(data).OuterXml;

                // Overwrites any existing file.
                using (StreamWriter w = new StreamWriter(file, false))
                {
                    w.Write(XML_O);
                    w.Flush();
                    w.Close();
                }
                retVal = true;
            }
            catch { }
            return retVal;
        }

    }
}
