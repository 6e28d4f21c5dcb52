/*
 * Stores named campus connection methods as AuthProcedure elements under
 * NetworkDirectory/AuthProcedureList in the per-user CampusNetworks.xml store, and adds, checks,
 * reads, lists, deletes and modifies them. Each public call opens the store again through
 * GetXMLStore, builds an XPath with the name quoted by XPathUtil, and works through the IXML
 * store. Reads take the matching element's outer XML, deserialize it into AuthProcedure and map it
 * into a CampusConMethod. A second, read-only store serves lookups in a file from another
 * directory. Modifying is delete-then-add, with the old XML put back if the add fails, and most
 * failures are logged and return false.
 */
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace sydeTix.OCRConfigMgr
{
    internal class ConnectionMethodConfigMgr : IConnectionMethodConfigMgr
    {
        /// <summary>
        /// XPaths relative to the document. {0} receives a complete quoted XPath literal, or a
        /// concat() expression, from XPathUtil.GetFormattedXPathLiteral, so callers must not add
        /// their own quotes.
        /// </summary>
        internal class CampusConMethodXPaths
        {
            internal const string AuthProcedureListXPath = @"NetworkDirectory/AuthProcedureList";
            internal const string SpecificAuthProcedureXPath = @"NetworkDirectory/AuthProcedureList/AuthProcedure[@Name={0}]";
            internal const string MethodNamesXPath = @"NetworkDirectory/AuthProcedureList/AuthProcedure/@Name";
        }
        internal const string rootNode = "NetworkDirectory";
        internal const string campusNetworksFile = "CampusNetworks.xml";
        public const string UserSpecified = "UserSpecified";

        readonly IAppLog _log = new AppLog("`OCRConfigMgr: ", true);
        private IAuthTypeConvertor authTypeConvertor = new AuthTypeConvertor();

        #region XML store Helper methods
        /// <summary>
        /// Resolves the store path on each call, which creates the CampusNetworks folder and an
        /// empty file when they are missing. It then registers and opens the file read-write under
        /// the name CampusNetworksXMLStore. WiFiNetworkCofigMgr uses the same name and path, so
        /// both managers share one file. Returns null when opening fails inside the store helper.
        /// </summary>
        private IXML GetXMLStore()
        {
            string campusNetworkStorePath = XMLFilesPathHelper.GetCampusNetworkStoreFilePath();
            _log.Info("CampusNetworkStore Path={0}", campusNetworkStorePath);
            return XmlStoreHelper.GetCampusNetworkStore("CampusNetworksXMLStore", campusNetworkStorePath, accessType.ReadWrite);
        }

        /// <summary>
        /// Fills conMethod from a deserialized AuthProcedure: the name is copied directly, and
        /// ConnectionMethodDeserializers fills the protocol-specific settings according to
        /// authProcedure.protocol.ProtocolType. A null authProcedure returns false and leaves
        /// conMethod untouched.
        /// </summary>
        private bool GetConnectionMethodFromXml(AuthProcedure authProcedure, ref CampusConMethod conMethod)
        {
            bool bRetVal = true;
            try
            {
                if (authProcedure == null)
                {
                    return false;
                }

                conMethod.Name = authProcedure.Name;
                ConnectionMethodDeserializers.GetCampusProtocolConnectionMethod(authProcedure.protocol.ProtocolType, ref conMethod);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return bRetVal;
            }
            return bRetVal;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Adds a new method. A name that already exists returns false without touching the file,
        /// so changing an existing method has to go through ModifyConnectionMethod. The data is
        /// serialized to an AuthProcedure fragment and appended inside AuthProcedureList. An empty
        /// serialization, a missing store or any exception, including a null argument, also returns
        /// false.
        /// </summary>
        public bool AddCampusConMethod(CampusConMethod campusConMethodData)
        {
            try
            {
                // if it already exists, refuse to add it again 
                if (IsConnectionMethodExists(campusConMethodData.Name))
                {
                    _log.Info("Connection Method = {0} already exists. Please Provide a different name", campusConMethodData.Name);
                    return false;
                }
                //get xml store
                IXML xmlStore = GetXMLStore();
                if (xmlStore == null)
                {
                    _log.Error("Failed to get xml store!!");
                    return false;
                }

                string xmlData = ConnectionMethodSerializers.CreateConnectionMethodXml(campusConMethodData);
				if (string.IsNullOrEmpty(xmlData))
				{
					_log.Error("Failed in transformation, unable to generate a campusconnectionMethod xml!!");
					return false;
				}
                //append node to store
                _log.Info("Connection Method xml = \n {0} \n", xmlData);
                xmlStore.AppendNodeAsInnerXml(CampusConMethodXPaths.AuthProcedureListXPath, xmlData);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Looks for an AuthProcedure whose Name attribute equals conMethodName and returns
        /// GetItem's result; a store that cannot be opened reads as not existing. conMethodName
        /// must not be null, because XPathUtil calls Contains on it and nothing here catches the
        /// exception.
        /// </summary>
        public bool IsConnectionMethodExists(string conMethodName)
        {
            bool bRetVal = false;

            string xpath = XPathUtil.GetFormattedXPathLiteral(CampusConMethodXPaths.SpecificAuthProcedureXPath, conMethodName);
            IXML xmlStore = GetXMLStore();
            if (xmlStore == null)
            {
                _log.Error("Failed to get xml store!!");
                return bRetVal;
            }
            object obj = null;
            bRetVal = xmlStore.GetItem(xpath, out obj);
            return bRetVal;
        }


        /// <summary>
        /// Reads one method from the local store: the matching element's outer XML is deserialized
        /// into AuthProcedure and then mapped into campusConMethod by GetConnectionMethodFromXml.
        /// When no element matches, false is returned and campusConMethod is left as passed.
        /// Deserialization exceptions are not caught here and reach the caller.
        /// </summary>
        public bool GetCampusConnMethod(string campusMethodName, ref CampusConMethod campusConMethod)
        {
            bool bRetVal = false;
            IXML xmlStore = GetXMLStore();
            if (xmlStore == null)
            {
                _log.Error("Failed to get XML store");
                return false;
            }

            object outerXml = null;
            string xpath = XPathUtil.GetFormattedXPathLiteral(CampusConMethodXPaths.SpecificAuthProcedureXPath, campusMethodName);
            bRetVal = xmlStore.GetItemAsOuterXml(xpath, out outerXml);

            Logic.Assert(bRetVal, "Failed to get outer Xml for connection Method {0}", campusConMethod);
            if (bRetVal)
            {
                TextReader textReader = new StringReader(outerXml as string);
                XmlReader reader = XmlReader.Create(textReader);
                XmlSerializer deserializer = new XmlSerializer(typeof(AuthProcedure));
                AuthProcedure authProcedure = (AuthProcedure)deserializer.Deserialize(reader);
                bRetVal = GetConnectionMethodFromXml(authProcedure, ref campusConMethod);
            }
            return bRetVal;
        }

        /// <summary>
        /// Same lookup as GetCampusConnMethod, but against a CampusNetworks-style file at
        /// directoryPath opened read-only. An empty directoryPath returns false before any lookup.
        /// </summary>
        public bool GetCampusConnMethodFromDirectory(string campusMethodName, string directoryPath, ref CampusConMethod campusConMethod)
        {
            bool bRetVal = false;

            IXML xmlStore = null;
            if (!String.IsNullOrEmpty(directoryPath))
            {
                // Uses its own store name. GetCampusNetworkStore replaces a registration whenever
                // the requested path differs, so sharing CampusNetworksXMLStore would swap that
                // registration between the two files.
                xmlStore = GetXMLStore(directoryPath);
            }

            if (xmlStore == null)
            {
                _log.Error("Failed to get XML store");
                return false;
            }

            object outerXml = null;
            string xpath = XPathUtil.GetFormattedXPathLiteral(CampusConMethodXPaths.SpecificAuthProcedureXPath, campusMethodName);
            bRetVal = xmlStore.GetItemAsOuterXml(xpath, out outerXml);
            if (bRetVal)
            {
                TextReader textReader = new StringReader(outerXml as string);
                XmlReader reader = XmlReader.Create(textReader);
                XmlSerializer deserializer = new XmlSerializer(typeof(AuthProcedure));
                AuthProcedure authProcedure = (AuthProcedure)deserializer.Deserialize(reader);
                bRetVal = GetConnectionMethodFromXml(authProcedure, ref campusConMethod);
            }
            else
            {
                _log.Error("Warning: ### Failed to get Connection method {0} from directory", campusMethodName);
            }

            return bRetVal;
        }


        /// <summary>
        /// Opens the file at directoryPath read-only as CampusNewtorkDirectoryStore. An empty path
        /// gives null without touching the store registry.
        /// </summary>
        private IXML GetXMLStore(string directoryPath)
        {
            _log.Info("CampusNetworkStore Path={0}", directoryPath);
            IXML refXml = null;
            if (!String.IsNullOrEmpty(directoryPath))
            {
                refXml = XmlStoreHelper.GetCampusNetworkStore("CampusNewtorkDirectoryStore", directoryPath, accessType.ReadOnly);
            }
            return refXml;
        }

        /// <summary>
        /// Collects every method name by selecting the Name attributes. campusConnectionMethodList
        /// is replaced only when the store returns a List&lt;string&gt;; otherwise the caller's
        /// list is kept. Returns GetItems' result, or false when the store cannot be opened.
        /// </summary>
        public bool GetCampusConMethods(ref List<string> campusConnectionMethodList)
        {
            bool bRetVal = false;
            IXML xmlStore = GetXMLStore();
            if (xmlStore == null)
            {
                _log.Error("Failed to open xml store");
                return bRetVal;
            }

            // retrive the existing list 
            object outLoookUpTable = new object();
            bRetVal = xmlStore.GetItems(CampusConMethodXPaths.MethodNamesXPath, out outLoookUpTable);
            _log.Info("Found {0} campus network methods in file ", outLoookUpTable is List<string> ? (outLoookUpTable as List<string>).Count : 0);
            if (outLoookUpTable != null && outLoookUpTable is List<string>)
            {
                campusConnectionMethodList = outLoookUpTable as List<string>;
            }
            return bRetVal;
        }

        /// <summary>
        /// Removes the AuthProcedure with this name and returns RemoveStoreItem's result. An empty
        /// name or a store that cannot be opened returns false. ModifyConnectionMethod relies on
        /// this result to detect a name that does not exist.
        /// </summary>
        public bool DeleteCampusConMethod(string campusConMethod)
        {
            // delete the connection method if exists 
            bool bRetVal = false;
            if (String.IsNullOrEmpty(campusConMethod))
            {
                _log.Info("Connection method name is null or empty, cannot delete returning");
                return false;
            }

            IXML xmlStore = GetXMLStore();
            if (xmlStore == null)
            {
                _log.Error("Failed to get xml store");
                return bRetVal;
            }
            string xpath = XPathUtil.GetFormattedXPathLiteral(CampusConMethodXPaths.SpecificAuthProcedureXPath, campusConMethod);
            bRetVal = xmlStore.RemoveStoreItem(xpath);
            return bRetVal;
        }

        /// <summary>
        /// Replaces a method by deleting the old name and then adding the new data. Deleting first
        /// lets the new data keep the same name, since AddCampusConMethod refuses a name that still
        /// exists. Example: renaming A to B when B already exists deletes A, the add of B is
        /// refused, A's saved XML is appended back, and false is returned.
        /// </summary>
        public bool ModifyConnectionMethod(string oldConMethodName, CampusConMethod campusConMethod)
        {
            bool bRetVal = false;

            GetXMLStore();

            if (String.IsNullOrEmpty(oldConMethodName))
            {
                _log.Error("ConnectionMethodConfigMgr.ModifyConnectionMethod-old connection method is null or empty");
                return bRetVal;
            }

            // if does not exist , we cannot modify 
            object oldConMethodXml = null;
            IXML oldStore = GetXMLStore();
            if (oldStore != null)
            {
                // The old element's outer XML is captured before deletion so it can be restored if
                // the add fails. If the store cannot be opened, nothing is captured and no restore
                // happens.
                oldStore.GetItemAsOuterXml(XPathUtil.GetFormattedXPathLiteral(CampusConMethodXPaths.SpecificAuthProcedureXPath, oldConMethodName), out oldConMethodXml);
            }
            // A false result from the delete stops here, before any add is attempted.
            bRetVal = DeleteCampusConMethod(oldConMethodName);
            if (!bRetVal)
            {
                _log.Error("Cannot modify non-existent connection method {0} ", oldConMethodName);
                return bRetVal;
            }

            bRetVal = AddCampusConMethod(campusConMethod);

            if (!bRetVal)
            {
                _log.Error("Modifcation failed WITH old connection method {0} and new method name-{1}", oldConMethodName, campusConMethod.Name);
                IXML restoreStore = GetXMLStore();
                if (restoreStore != null && !string.IsNullOrEmpty(oldConMethodXml as string))
                {
                    // Puts the captured element back inside AuthProcedureList. The add's failure
                    // is still returned even when this restore succeeds.
                    restoreStore.AppendNodeAsInnerXml(CampusConMethodXPaths.AuthProcedureListXPath, oldConMethodXml as string);
                }
            }
            else
            {
                _log.Info("Modification succeeded with old method name ={0} and new method name={1}", oldConMethodName, campusConMethod.Name);
            }
            return bRetVal;
        }

        /// <summary>
        /// Hands the Windows profile XML to the shared WinProfileXmlConvertor instance and returns
        /// its error code unchanged.
        /// </summary>
        public EnumErrorCode GetCampusConnectionMethodFromWinProfileXml(string profileXml, out CampusConMethod connectionMethod)
        {
            EnumErrorCode errorCode = EnumErrorCode.ERROR_FAIL;
            connectionMethod = null;
            errorCode = WinProfileXmlConvertor.Instance.GetConnectionMethodFromXml(profileXml, out connectionMethod);
            return errorCode;
        }
        #endregion
    }

}
