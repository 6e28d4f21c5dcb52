/*
 * Loads a ConflictDetectionConfig by XML-deserializing a file that is read through SecuredXML. A
 * missing file or any failure becomes a logged error and a null result. TestConfiguration reduces
 * that outcome to a yes/no check.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ModuleConfig;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace ConflictDetection
{
    public class Configurator
    {
        private readonly IAppLog _log;

        public Configurator(IAppLog log)
        {
            _log = log;
        }

        public ConflictDetectionConfig DeserializeConfiguration(string configFile)
        {
            // Stays null unless deserialization completes, so a missing file, a read error or
            // malformed XML all return null instead of throwing.
            ConflictDetectionConfig config = null;
            if (File.Exists(configFile))
            {
                try
                {
                    using (TextReader r = SecuredXML.ReadXMLWithReader(configFile, SecuredXML.UnSecureOption.None))
                    {
                        var xml = new XmlSerializer(typeof(ConflictDetectionConfig));
                        config = (ConflictDetectionConfig) xml.Deserialize(r);
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
            }
            else
            {
                _log.Error("Config file '{0}' does not exist", configFile);
            }

            return config;
        }

        public bool TestConfiguration(string configFile)
        {
            ConflictDetectionConfig config = DeserializeConfiguration(configFile);
            // True only when the file exists and deserializes.
            return (config != null);
        }
    }
}
