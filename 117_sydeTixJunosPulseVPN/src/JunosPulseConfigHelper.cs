using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.JunosPulseVPN
{
    /// <summary>
    /// Loads the table that maps client exit codes to readable error text; the table stays null
    /// until ProcessErrorDescrConfigFile succeeds.
    /// </summary>
    public class JunosPulseConfigHelper
    {
        const string ERROR_CONFIG_FILENAME = ("JunosErrorDescription.xml");
        JunosPulseData m_errorDescrList;
        IAppLog m_log;

        /// <summary>
        /// Read only property to access the list of error codes and its corresponding error description 
        /// as read from the xml file "JunosErrorDescription.xml".
        /// </summary>
        public JunosPulseData ErrorDescriptionList
        {
            get { return m_errorDescrList; }
        }

        /// <summary>
        /// Constructor of the JunosPulseConfigHelper class.
        /// </summary>
        /// <param name="log">Applog object</param>
        public JunosPulseConfigHelper(IAppLog log)
        {
            m_log = log;
        }

        /// <summary>
        /// This function reads the Error description xml file and populates the data in structures in the objects.
        /// </summary>
        /// <returns>True on success, False on failure</returns>
        public bool ProcessErrorDescrConfigFile()
        {
            try
            {
                m_log.Info("ProcessErrorDescrConfigFile:: ******* start *********");

                // First look in the custom folder of the active profile.
                string strCustomLocation = Path.Combine(ActivePath.GetActiveProfilePath(), "Custom");
                string configFilePath = string.Empty;
                configFilePath = Path.Combine(strCustomLocation, ERROR_CONFIG_FILENAME);

                // Lookup order is the profile's Custom folder, then the profile folder, then the
                // folder holding this assembly; the first file that exists wins.
                if (File.Exists(configFilePath) == false)
                {
                    // Then look in the base path of the active profile.
                    configFilePath = Path.Combine(ActivePath.GetActiveProfilePath(), ERROR_CONFIG_FILENAME);

                    if (File.Exists(configFilePath) == false)
                    {
                        // Lastly look in the dll directory.
                        string strAssemblyDir = null;
                        strAssemblyDir = Assembly.GetExecutingAssembly().Location;
                        // If the assembly location is empty, configFilePath keeps the
                        // profile-folder path, so the open below throws and the method returns
                        // false.
                        if (!String.IsNullOrEmpty(strAssemblyDir))
                        {
                            strAssemblyDir = Path.GetDirectoryName(strAssemblyDir);
                            configFilePath = Path.Combine(strAssemblyDir, ERROR_CONFIG_FILENAME);
                        } 
                    }
                }

                // Any missing file or malformed XML throws here or in the next two lines and is
                // turned into a false return by the catch.
                XmlSerializer mySerializer = new XmlSerializer(typeof(JunosPulseData));
                FileStream fs = new FileStream(configFilePath, FileMode.Open, FileAccess.Read);
                m_errorDescrList = (JunosPulseData)mySerializer.Deserialize(fs);

                fs.Close();

                if (m_errorDescrList == null)
                {
                    m_log.Info("ProcessErrorDescrConfigFile:: Failed to read the Junos Error Description File");
                    return false;
                }
                m_log.Info("ProcessErrorDescrConfigFile:: ******* end *********");

            }
            catch (Exception Ex)
            {
                m_log.Error("Exception: {0}, {1}", Ex.Message, Ex.InnerException);
                return false;
            }

            return true;
        }
    }
}
