using System.Xml;
using System.Xml.Serialization;
using sydeTix.galroLor;

namespace sydeTix.TokenAuthProvider
{
    /// <summary>
    /// Class for loading and managing the provider-specific response to server challenges
    /// </summary>
    internal class ProviderConfigMessages
    {

        #region Constants
        /// <summary>
        /// XML file name
        /// </summary>
        private const string PROVIDER_MESSAGE_XML = "ProviderMessage.xml";
        #endregion

        #region Variables & Properties
        /// <summary>
        /// Provider message-config class object 
        /// </summary>
        private ProviderMessageConfig _providerMessageConfig;

        /// <summary>
        /// flag for loading the configuration from XML
        /// </summary>
        private bool _initialized = false;

        /// <summary>
        /// Returns Provider messages
        /// </summary>
        public ProviderMessageConfig ProviderMessage
        {
            // Loading is retried on each read until it succeeds, so a missing or bad file makes
            // every access try the disk again.
            get
            {
                if (!_initialized)
                {
                    // Load the provider messages
                    _initialized = this.LoadProviderMessages();
                }
                return _providerMessageConfig;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Load provider messages from file
        /// </summary>
        /// <returns>true is success</returns>
        public bool LoadProviderMessages()
        {
            //First try to get the file in the Custom folder
            string customPath = System.IO.Path.Combine(ActivePath.GetActiveProfilePath(), "Custom");
            // Lookup order is the profile's Custom folder, then the profile folder, then the
            // folder holding the executing assembly; the first existing file wins.
            string cfgFile = "";
            cfgFile = System.IO.Path.Combine(customPath, PROVIDER_MESSAGE_XML);

            //If not found, look for the regular file
            if (!System.IO.File.Exists(cfgFile))
            {
                cfgFile = System.IO.Path.Combine(ActivePath.GetActiveProfilePath(), PROVIDER_MESSAGE_XML);

                //Finally look in the starter dir (same level as the EXE)
                if (!System.IO.File.Exists(cfgFile))
                {
                    string appDir = null;
                    appDir = System.Reflection.Assembly.GetExecutingAssembly().Location;

                    // Location can be empty for assemblies loaded from memory, in which case the
                    // profile-folder path is kept even though it does not exist.
                    if (!string.IsNullOrEmpty(appDir))
                    {
                        appDir = System.IO.Path.GetDirectoryName(appDir);
                        cfgFile = System.IO.Path.Combine(appDir, PROVIDER_MESSAGE_XML);
                    }
                }
            }

            XmlDocument sydeTixProviderMessage = new XmlDocument();
            // This read sits outside the try block, so a missing or unsecured file throws to the
            // caller instead of returning false.
            sydeTixProviderMessage = SecuredXML.ReadXML(cfgFile, SecuredXML.UnSecureOption.ExceptionOnNoSecurity);
            System.IO.StringWriter stringWriter = new System.IO.StringWriter();
            XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
            sydeTixProviderMessage.WriteTo(xmlTextWriter);
            string xmlData = stringWriter.ToString();

            try
            {
                // Empty XML leaves the previous config in place, yet the method still reports
                // success.
                if (!string.IsNullOrEmpty(xmlData))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProviderMessageConfig));
                    using (System.IO.TextReader reader = new System.IO.StringReader(xmlData))
                    {
                        _providerMessageConfig = (ProviderMessageConfig)xmlSerializer.Deserialize(reader);
                    }
                }
            }
            catch (System.Exception ex)
            {
                string logMessage = ex.Message;
                // The exception text is captured but not logged; the caller only sees false.
                return false;
            }

            // Assigns and returns in one step, so a later ProviderMessage read skips reloading.
            return _initialized = true;
        }

        #endregion

    }
}
