/*
 * Builds the ODF device records from the wizard's current selection, serializes them to XML text
 * and checks that text against an XSD file. Each Validate method asks ODFWizardXMLStore to rebuild
 * its record, so calling it also refreshes the static objects that SaveXMLFiles later writes out.
 * The GPRS and CDMA checks also put the generated XML into
 * SelectedDeviceInfo.Instance.DisplayData. A schema error is logged and reported through the ref
 * argument together with false; other errors are not caught here.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Xml.Serialization;

using ODFWizard.ConfigMgr.MbLiteGprs;
using ODFWizard.ConfigMgr.MbLiteCdma;

using sydeTix.Logger;
using ODFWizard.ConfigMgr.Devices;
using ODFWizard.Utils;

namespace ODFWizard
{
    class ODFWizardValidate
    {
        #region Singleton
        /// <summary>
        /// Created eagerly, and the private constructor makes Instance the only object, so every
        /// caller shares the same _log.
        /// </summary>
        private static readonly ODFWizardValidate _instance = new ODFWizardValidate();
        private IAppLog _log;
        private ODFWizardValidate()
        {
            _log = new AppLog("", true);
        }
        public static ODFWizardValidate Instance
        {
            get
            { 
                return _instance;
            }
        }
        #endregion

        #region Serialize the objects
        /// <summary>
        /// Declares xsi for the schema-instance namespace, plus a noNamespaceSchemaLocation prefix
        /// bound to the schema file name, on the root element. If the store returns false after a
        /// build failure, Serialize throws because that object is not a DeviceDB.
        /// </summary>
        public string SerializeGprsObject()
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("noNamespaceSchemaLocation", "RulesMBLiteGprs.xsd");
            namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");

            object obj = ODFWizardXMLStore.GetMBLiteGprsXMLObj();

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ODFWizard.ConfigMgr.MbLiteGprs.DeviceDB));
            StringWriter writer = new StringWriter();
            xmlSerializer.Serialize(writer, obj, namespaces);
            return writer.ToString();
        }
        public string SerializeCdmaObject()
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("noNamespaceSchemaLocation", "RulesMBLiteCdma.xsd");
            namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");

            object obj = ODFWizardXMLStore.GetMBLiteCdmaXMLObj();

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ODFWizard.ConfigMgr.MbLiteCdma.DeviceDB));
            StringWriter writer = new StringWriter();
            xmlSerializer.Serialize(writer, obj, namespaces);
            return writer.ToString();
        }
        /// <summary>
        /// Besides xsi and schemaLocation, also declares the wwdfdb prefix for the admin device
        /// record.
        /// </summary>
        private string SerializeDevicesObject()
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("schemaLocation", "http://www.sydetix.com/ns/wwdfdb RulesAdminDevicesFile.xsd");
            namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            namespaces.Add("wwdfdb", "http://www.sydetix.com/ns/wwdfdb");

            object obj = ODFWizardXMLStore.GetDevicesXMLobj();

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ODFWizard.ConfigMgr.Devices.DeviceDB));
            StringWriter writer = new StringWriter();
            xmlSerializer.Serialize(writer, obj, namespaces);
            return writer.ToString();
        }
        #endregion

        #region Validate
        /// <summary>
        /// Writes the text through a StreamWriter with its default UTF-8 encoding, then rewinds to
        /// position 0 so the reader starts at the first byte. The writer is flushed but not
        /// disposed, since disposing it would also close the stream.
        /// </summary>
        private Stream GenerateStreamFromString(string str)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(str);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
        /// <summary>
        /// Serializes the GPRS record twice, once for DisplayData and once for loading, so the
        /// store rebuilds gprsdb twice from the same selection. Schemas.Add with a null namespace
        /// takes the target namespace from the XSD itself. result is written only on failure, so on
        /// success it keeps the caller's value.
        /// </summary>
        public bool ValidateGprsData(string xsdsPath, ref string result)
        {
            XmlDocument Gprsdoc = new XmlDocument();
            SelectedDeviceInfo.Instance.DisplayData = SerializeGprsObject();
            StreamReader Gprsreader = new StreamReader(GenerateStreamFromString(SerializeGprsObject()));
            Gprsdoc.Load(Gprsreader);
            Gprsdoc.Schemas.Add(null, xsdsPath);
            try
            {
                // With a null handler, Validate throws on the first schema error, so only that one
                // message is reported.
                Gprsdoc.Validate(null);
            }
            catch (XmlSchemaValidationException Gprsex)
            {
                _log.Info("XML Exception: {0}", Gprsex.Message);
                result = Gprsex.Message;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Follows the same steps as ValidateGprsData, using the CDMA record and schema.
        /// </summary>
        public bool ValidateCdmaData(string xsdsPath, ref string result)
        {
            XmlDocument Cdmadoc = new XmlDocument();
            SelectedDeviceInfo.Instance.DisplayData = SerializeCdmaObject();
            StreamReader Cdmareader = new StreamReader(GenerateStreamFromString(SerializeCdmaObject()));
            Cdmadoc.Load(Cdmareader);
            Cdmadoc.Schemas.Add(null, xsdsPath);
            try
            {
                Cdmadoc.Validate(null);
            }
            catch (XmlSchemaValidationException Cdmaex)
            {
                _log.Info("XML Exception: {0}", Cdmaex.Message);
                result = Cdmaex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks the admin device record; unlike the other two checks, it leaves DisplayData
        /// unchanged.
        /// </summary>
        public bool ValidateAdminDevices(string xsdsPath, ref string result)
        {
            XmlDocument Adminxmldoc = new XmlDocument();
            StreamReader Adminreader = new StreamReader(GenerateStreamFromString(SerializeDevicesObject()));
            Adminxmldoc.Load(Adminreader);
            Adminxmldoc.Schemas.Add(null, xsdsPath);
            try
            {
                Adminxmldoc.Validate(null);
            }
            catch (XmlSchemaValidationException Adminex)
            {
                _log.Info("XML Exception: {0}", Adminex.Message);
                result = Adminex.Message;
                return false;
            }

            return true;
        }
       #endregion
    }
}
