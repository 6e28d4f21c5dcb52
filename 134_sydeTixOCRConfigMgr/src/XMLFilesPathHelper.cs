/*
 * Resolves where the configuration XML files live: AuthProtocols.xml beside the application, and
 * CampusNetworks.xml in a CampusNetworks folder under the current user's app data path. The campus
 * file is created on demand with an empty NetworkDirectory skeleton, so a new store starts with a
 * root that has an AuthProcedureList child.
 */
using sydeTix.DataStoreHelpers;
using sydeTix.galroLor;
using sydeTix.Logger;
using System;
using System.IO;
using System.Xml;

namespace sydeTix.OCRConfigMgr
{
    internal class XMLFilesPathHelper
    {
        #region Private Methods
        static IAppLog _log = new AppLog("`OCRConfigMgr: ", true);

        #endregion
        /// <summary>
        /// Creates an empty network directory xml file at the given path
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private static bool CreateXmlFile(string filepath)
        {
            // Returns true only when the whole skeleton was written; any exception is logged and
            // returns false.
            bool bRetVal = false;
            try
            {
                XmlTextWriter myXmlTextWriter = new XmlTextWriter(filepath, System.Text.Encoding.UTF8);
                myXmlTextWriter.Formatting = Formatting.Indented;
                myXmlTextWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

                #region Create Root node

                // The skeleton is the NetworkDirectory root with placeholder id, delimiter and
                // version attributes and the schema-location attributes. It also holds one empty
                // AuthProcedureList element, which ConnectionMethodConfigMgr appends methods into.
                myXmlTextWriter.WriteStartElement("NetworkDirectory");
                myXmlTextWriter.WriteAttributeString("id", "text");
                myXmlTextWriter.WriteAttributeString("delimiter", "text");
                myXmlTextWriter.WriteAttributeString("version", "text");
                myXmlTextWriter.WriteAttributeString("xsi:noNamespaceSchemaLocation", "sydeTixNetworkDirectory.xsd");
                myXmlTextWriter.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                myXmlTextWriter.WriteElementString("AuthProcedureList", string.Empty);
                // Close also ends the still-open NetworkDirectory element and releases the file.
                myXmlTextWriter.Close();
                #endregion

                bRetVal = true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return bRetVal;
        }

        /// <summary>
        /// Gets the AuthProtocols.xml file 
        /// </summary>
        /// <returns>returns the path of the AuthProtocols.xml file in the installed folder</returns>
        internal static string GetAuthProtocolElementsFilePath()
        {
            string authPFile = string.Empty;
            // BaseDirectory is the application's base folder, so the file is expected next to the
            // installed binaries. Its existence is not checked.
            string strAppPath = AppDomain.CurrentDomain.BaseDirectory;
            authPFile = Path.Combine(strAppPath, "AuthProtocols.xml");
            return authPFile;
        }

        /// <summary>
        /// Get the CampusNetworks.xml file path 
        /// </summary>
        /// <returns>returns the campus networks file in the user appdata folder, creating it when missing</returns>
        internal static string GetCampusNetworkStoreFilePath()
        {
            // Creates the CampusNetworks folder and the file on demand, then returns the file
            // path. Any exception is logged and gives an empty string, which GetCampusNetworkStore
            // rejects by throwing.
            try
            {
                string strFile = string.Empty;
                string CurAppdataPath = CurrentUserUtils.GetCurrentUserAppDataPath();
                string CampusNetworksDirectory = Path.Combine(CurAppdataPath, "CampusNetworks");
                if (!Directory.Exists(CampusNetworksDirectory))
                {
                    Directory.CreateDirectory(CampusNetworksDirectory);
                }
                strFile = Path.Combine(CampusNetworksDirectory, "CampusNetworks.xml");
                if (!File.Exists(strFile))
                {
                    _log.Info("Creating new file at : {0}", strFile);
                    CreateXmlFile(strFile);
                }
                return strFile;
            }
            catch (Exception ex)
            {
                if (_log != null)
                {
                    _log.Error("OCRConfigMgr : Exception in GetCampusNetworkStoreFilePath {0}", ex.Message);
                }
                return string.Empty;
            }
        }
    }
}
