using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;

namespace sydeTix.OCRConfigMgr
{
    /// <summary>
    /// One shared instance, reached through Instance, fronts five helper managers and forwards each
    /// call to the one that owns the data; it keeps no state of its own beyond those helpers.
    /// </summary>
    public class CampusNetworkConfigMgr
    {
        #region members
        /// <summary>
        /// Every helper is built once with the singleton and lives for the life of the process, so
        /// all callers share the same helpers.
        /// </summary>
        private readonly IAppLog _log = new AppLog(string.Empty, true);
        private readonly IWiFiNetworkCofigMgr _wiFiNetworkConfigMgr = new WiFiNetworkCofigMgr();
        private readonly IConnectionMethodConfigMgr _connectionMethodConfiMgr = new ConnectionMethodConfigMgr();
        private readonly IAuthProtocolElements _authProtocolElements = new AuthProtocolElementsConfigMgr();
        private readonly IExport _exportMgr = new ExportMgr();
        #endregion

        #region MembersRelatedToSchemaGeneration
        #region Members
        public const string campusConMethodXml = "CampusNetworksTemplate.xml";
        public const string campusConMethodXslt = "CampusNetworksTemplate.xslt";
        #endregion// Members
        #region ConfigurationFilesNames
        ///<summary>
        ///Name of the Node which is root to the subtree containing various Key and Document definition nodes.
        ///</summary>
        internal const string rootNode = "NetworkDirectory";

        ///<summary>
        ///New CampusNetworks filename
        ///</summary>
        internal const string campusNetworksFile = "CampusNetworks.xml";

        ///<summary>
        ///AuthProtocols filename
        ///</summary>
        internal const string authProtocolElementsFile = "AuthProtocols.xml";
        #endregion// ConfigurationFilesNames

        #region DataStoreName
        /// <summary>
        /// CampusNetworksXMLStore-This is the Name of the Data Store and the Document.
        /// Document will be a single entity that can contain 1 or more Document Definitions..
        /// </summary>
        internal const string campusNetworkStoreName = "CampusNetworksXMLStore";
        /// <summary>
        /// CampusNewtorkDirectoryStore-This is the Name of the Data Store in.
        /// case campus switched from the Directory.
        /// </summary>
        internal const string campusNewtorkDirectoryStore = "CampusNewtorkDirectoryStore";

        /// <summary>
        /// AuthProtocolsElements-This is the Name of the Data Store and the Document.
        /// Document will be a single entity that can contain 1 or more Document Definitions..
        /// </summary>
        internal const string authProtocolElementsStoreName = "AuthProtocolsElements";
        #endregion//DataStoreName
        #endregion//MembersRelatedToSchemaGeneration

        /// <summary>
        /// The private constructor leaves Instance as the only way to get a manager, so no second
        /// set of helpers can be created.
        /// </summary>
        private CampusNetworkConfigMgr() { }

        /// <summary>
        /// A static readonly field is set once by the type initializer before first use, so every
        /// caller gets the same object without extra locking.
        /// </summary>
        private static readonly CampusNetworkConfigMgr _instance = new CampusNetworkConfigMgr();

        public static CampusNetworkConfigMgr Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Add campus connection method.
        /// </summary>
        /// <returns>true if the entry is succssfully added</returns>
        public bool AddCampusConMethod(CampusConMethod campusConMethodData)
        {
            // The initial false is always replaced by the helper's result; methods below follow
            // the same pattern and return exactly what the helper returns.
            bool retVal = false;
            retVal = _connectionMethodConfiMgr.AddCampusConMethod(campusConMethodData);
            return retVal;
        }

        public bool IsConnectionMethodExists(string conMethodName)
        {
            bool retVal = false;
            retVal = _connectionMethodConfiMgr.IsConnectionMethodExists(conMethodName);
            return retVal;
        }
        /// <summary>
        /// Add campus network wifi.
        /// </summary>
        /// <returns>true if the entry is succssfully added</returns>
        public bool AddWiFiNetwork(CampusNetworkProfile networkData)
        {
            bool retVal = false;
            retVal = _wiFiNetworkConfigMgr.AddWiFiNetwork(networkData);
            return retVal;
        }

        /// <summary>
        ///  Function to get all WiFi SSID list.
        /// </summary>
        public bool GetWiFiNetworkSSIDList(ref List<string> ssidList)
        {
            bool retVal = false;
            retVal = _wiFiNetworkConfigMgr.GetWiFiNetworkSSIDList(ref ssidList);
            return retVal;
        }

        /// <summary>
        /// Function to convert windows profile to campus network.
        /// </summary>
        public EnumErrorCode ConvertToOmCampusNetwork(string profileXML, ref CampusNetworkProfile campusProfile, out CampusConMethod connectionMethod)
        {
            // retVal is overwritten by the profile conversion below, so this initial value is
            // never returned.
            EnumErrorCode retVal = EnumErrorCode.ERROR_SUCCESS;
            // connectionMethod is set to null first so it is assigned on every path, including
            // when the network conversion fails and the method lookup is never run.
            connectionMethod = null;
            // The network is converted first; if that fails its error code is returned as is and
            // no connection method is read from the same XML.
            retVal = _wiFiNetworkConfigMgr.GetCampusNetworkFromWinProfileXml(profileXML, ref campusProfile);
            // Only a fully successful conversion returns ERROR_SUCCESS; a caller that
            // gets any other code cannot assume campusProfile or connectionMethod were filled.
            if (retVal == EnumErrorCode.ERROR_SUCCESS)
            {
                retVal = _connectionMethodConfiMgr.GetCampusConnectionMethodFromWinProfileXml(profileXML, out connectionMethod);
                if (retVal == EnumErrorCode.ERROR_SUCCESS)
                {
                    _log.Info("Successfully converted windows profile to connection method");
                }
                else
                {
                    // A failed method lookup is logged at Info level, and its error code replaces
                    // the success code from the network step, so the caller sees the failure.
                    _log.Info("Failed to get connection method from windows profile");
                }
            }
            return retVal;
        }

        /// <summary>
        /// Function to get campus network wifi.
        /// </summary>
        /// <returns>true if the network data is successfully read.</returns>
        public bool GetWiFiNetworkData(string ssid, ref CampusNetworkProfile wiFiNetwork)
        {
            return _wiFiNetworkConfigMgr.GetWiFiNetworkData(ssid, ref wiFiNetwork);
        }

        /// <summary>
        /// Function to get campus network wifi from directory.
        /// </summary>
        /// <returns>true if the network data is successfully read.</returns>
        public bool GetCampusConnWiFiFromDirectory(string ssid, string directoryPath, ref CampusNetworkProfile campusWiFiNetwork)
        {
            return _wiFiNetworkConfigMgr.GetCampusWiFiFromDirectory(ssid, directoryPath, ref campusWiFiNetwork);
        }

        /// <summary>
        /// Function to update campus wifi network.
        /// </summary>
        public bool ModifyCampusWiFiNetwork(CampusNetworkProfile campusWiFiNetwork)
        {
            // The initial true is always replaced by the helper's result, so it is never what the
            // method returns.
            bool result = true;
            result = _wiFiNetworkConfigMgr.ModifyWiFiNetwork(campusWiFiNetwork);
            return result;
        }

        /// <summary>
        /// Function to check whether ssid is already present
        /// </summary>
        public bool IsWiFiNetworkExists(string ssidName)
        {
            bool retVal = false;
            retVal = _wiFiNetworkConfigMgr.IsWiFiNetworkExists(ssidName);
            return retVal;
        }

        /// <summary>
        /// Function to delete campus wifi network.
        /// </summary>
        public bool DeleteCampusWiFiNetwork(CampusNetworkProfile campusWiFiNetwork)
        {
            bool retVal = false;
            retVal = _wiFiNetworkConfigMgr.DeleteWiFiNetwork(campusWiFiNetwork);
            return retVal;
        }

        /// <summary>
        /// Function to get particular campus connection method from CampusNetworks.xml.
        /// </summary>
        public bool GetCampusConnMethod(string campusMethodName, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            retVal = _connectionMethodConfiMgr.GetCampusConnMethod(campusMethodName, ref campusConMethod);
            return retVal;
        }

        /// <summary>
        /// Function to get particular campus connection method from the directory.
        /// </summary>
        public bool GetCampusConnMethodFromDirectory(string campusMethodName, string directoryPath, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            retVal = _connectionMethodConfiMgr.GetCampusConnMethodFromDirectory(campusMethodName, directoryPath, ref campusConMethod);
            return retVal;
        }

        /// <summary>
        /// Function to get complte list of campus connection methods.
        /// </summary>
        public bool GetCampusConMethods(ref List<string> campusConnectionMethodList)
        {
            bool retVal = false;
            retVal = _connectionMethodConfiMgr.GetCampusConMethods(ref campusConnectionMethodList);
            return retVal;
        }

        /// <summary>
        /// Function to delete campus connection method by name.
        /// </summary>
        public bool DeleteCampusConMethod(string campusConMethod)
        {
            bool retVal = false;
            retVal = _connectionMethodConfiMgr.DeleteCampusConMethod(campusConMethod);
            return retVal;
        }

        /// <summary>
        /// Function to update campus connection method.
        /// </summary>
        public bool ModifyCampusConMethod(string oldConMethodName, CampusConMethod campusConMethod)
        {
            bool result = false;
            result = _connectionMethodConfiMgr.ModifyConnectionMethod(oldConMethodName, campusConMethod);
            return result;
        }

        /// <summary>
        /// Function to return the AuthProtocol List.
        /// </summary>
        public List<CampusAuthProtocol> GetAuthProtocolElementsList()
        {
            // The helper's list is returned directly, so changes the caller makes reach whatever
            // list the helper gave back.
            return _authProtocolElements.GetAuthProtocolElementsList();
        }

        /// <summary>
        /// Function to export campus config.
        /// </summary>
        public bool ExportCampusConfigData(string exportLocation)
        {
            // exportLocation is passed through unchanged; how it is checked and what false means
            // are decided by the export helper.
            return _exportMgr.ExportCampusConfigData(exportLocation);
        }
    }
}
