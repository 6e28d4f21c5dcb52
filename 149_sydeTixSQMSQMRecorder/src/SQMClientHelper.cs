/*
 * Builds and writes the "SQMClient"/"client" SQM record that describes the machine and
 * installation. SQMCreateClientRecord gathers each attribute from a private helper. These include
 * the host device from WMI, locale and OS, the install and company IDs from the base class, and
 * product ID, version and update time from the registry. Profiles come from each configured
 * profile's Profile.xml, and network directories from the MobilityDB store. Most values are small
 * XML fragments built with string.Format and escaped with SecurityElement.Escape. Building the
 * product section also writes the running product version back to the registry, and exceptions in
 * the main method give false.
 */
namespace sydeTix.SQM.SQMRecorder
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Security;
    using System.Text;
    using System.Xml;
    using System.IO;

    using Microsoft.Win32;

    using sydeTix.galroLor;
    using sydeTix.Constants;
    using sydeTix.SQM.DataCollector;
    using sydeTix.SQM.SQMRecord;
    using sydeTix.ConfigMgr;
    using sydeTix.Logger;
    using sydeTix.SensitiveDataStore;
    public class SQMClientHelper : SQMAbstractHelper
    {
        #region Private fields

        /*SQM constants*/
        //define a constant for sqmrecord class
        private const string SqmRecordClass = "SQMClient";
        private const string SqmSubClass = "client";
        private const string VERSION_INFO_FILE = "VersionInfo.ini";
        private const string VERSION_INFO_SECTION = "Client";
        private const string VERSION_INFO_BUILD_VERSION = "BuildVersion";
        /// <summary>
        /// Registry value that GetProductVersion overwrites with the running product version each
        /// time a client record is built.
        /// </summary>
        private const string PRODUCT_VERSION_KEY = "CurrentVersion";

        #endregion Private fields

        #region Public Functions

        /// <summary>
        /// Method to create the SQM record for the Client Agent
        /// </summary>
        /// <returns>SQM Activity record</returns>
        public bool SQMCreateClientRecord()
        {
            try
            {
                //Create a Client SQMRecord from SQMDataCollector
                ISQMRecord record = SQMDataCollector.Instance.GetSQMRecord(SqmRecordClass, SqmSubClass);

                // If the collector returns no record, nothing is gathered or written and the
                // method returns false.
                if (record != null)
                {
                    // Unlike the diag helpers, clientid here is the dialer ID as returned, with no
                    // install-ID fallback.
                    string clientID = USID.Instance.GetDialerId();
                    record.SetAttribute("clientid", SecurityElement.Escape(clientID));

                    // ok - first get the manufacturer and model
                    string manufacturer;
                    string model;
                    string host = string.Empty;
                    WmiUtils.GetManufacturerDetails(out manufacturer, out model);

                    // Each part is added only when non-empty: manufacturer "Maker" and model "X1"
                    // on a tablet PC give
                    // "<manufacturer>Maker</manufacturer><model>X1_Touch</model>".
                    if (manufacturer != string.Empty)
                    {
                        host = string.Format("<manufacturer>{0}</manufacturer>", manufacturer);
                    }

                    if (model != string.Empty)
                    {
                        // The "_Touch" suffix is appended only when a model was found and
                        // Win32Interops reports a tablet PC.
                        if (Win32Interops.IsTabletPC())
                        {
                            model += "_Touch";
                        }
                        host += string.Format("<model>{0}</model>", model);
                    }

                    // When both parts are empty, the hostDevice attribute is left out entirely.
                    if (host != string.Empty)
                    {
                        record.SetAttribute("hostDevice", host);
                    }

                    // Each of the three values is escaped by its own getter, so the fragment is
                    // assembled without further escaping.
                    string environment = string.Format(@"<locale>{0}</locale><os>{1}</os><osVersion>{2}</osVersion>", GetCurrentSystemLocale(), GetOSName(), GetOSVersion());
                    record.SetAttribute("environment", environment);
                    // GetInstallID returns an already escaped value, or its fallback text when the
                    // registry key cannot be opened.
                    record.SetAttribute("installid", GetInstallID());

                    string products = string.Format("<product>{0}</product>", GetProductInfo());
                    record.SetAttribute("products", products);
                    // GetAllProfiles returns concatenated <profile> elements with no outer
                    // wrapper, or an empty string when none could be read.
                    record.SetAttribute("profiles", GetAllProfiles());

                    // Empty when the directory store cannot be opened or reading fails.
                    record.SetAttribute("networkdirectories", GetNetworkDirectoryDetails());
                    // companyid is the profile's AccountID, or empty when no profile is loaded.
                    record.SetAttribute("companyid", GetCompanyID());
                    // check if the client is startup as full / lite / normal
                    string clientStartupMode = GetOMStartupInfo();
                    // An exception while reading the startup settings yields an empty string and
                    // the attribute is omitted; "None" is still sent.
                    if (clientStartupMode != string.Empty)
                    {
                        record.SetAttribute("clientStartupMode", clientStartupMode);
                    }

                    // The record is written before the profile is logged, and the logging step
                    // swallows its own errors, so it cannot turn a written record into a false
                    // result.
                    SQMDataCollector.Instance.WriteSQMRecord(record);
                    // record this information in the log every time client sends the data
                    PrintActiveProfileInfo();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                string errorMessage = e.Message;
                return false;
            }
        }
        private string GetOMStartupInfo()
        {
            // Stays "None" when the OMClient value under the Run path is missing or empty.
            string result = "None";
            try
            {
                // the below value denotes - whether run time updater or old service is used to launch client
                string clientStartupMode = ActivePath.GetRegistryValue(Consts.LocalMachine_WindowsRunRegistryPath, "OMClient");
                // The Lite or Full decision is made only when that Run entry exists.
                if (!string.IsNullOrEmpty(clientStartupMode))
                {
                    string startupLogic = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "OMLiteSupport");
                    // say if we put - OMLiteSupport as true, then run the client as Full, 
                    // by default if nothing is specificed or given as 'false' -> lite mode.
                    bool isClientLiteMode = !string.Equals(startupLogic, Boolean.TrueString, StringComparison.OrdinalIgnoreCase);

                    // Boolean.TrueString is "True" and the comparison ignores case, so "true" or
                    // "TRUE" selects Full; anything else, including a missing value, selects Lite.
                    result = isClientLiteMode ? "Lite" : "Full";
                }
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Message;
                result = string.Empty;
            }
            return result;
        }

        private string GetNetworkDirectoryDetails()
        {
            StringBuilder sb = new StringBuilder();
            bool status = false;

            try
            {
                // If the "MobilityDB" store is not relational or fails to open, the builder stays
                // empty and an empty string is returned.
                DataStoreHelpers.DataStoreFactory factory = new DataStoreHelpers.DataStoreFactory();

                // The using block disposes the store even when reading throws.
                using (DataStoreHelpers.IDataStore ds = factory.CreateStore("MobilityDB"))
                {
                    DataStoreHelpers.IRelationalDB rdb = ds as DataStoreHelpers.IRelationalDB;
                    if (rdb != null)
                    {
                        // Only read access is requested; a false return skips the query.
                        status = ((DataStoreHelpers.IDataStore)rdb).Open(DataStoreHelpers.accessType.ReadOnly);
                        if (status == true)
                        {
                            object dataReader;

                            // GetView hands back an untyped object, which must be a DbDataReader
                            // to be read; anything else produces no entries.
                            rdb.GetView("SELECT * FROM DIRECTORY_DATA", out dataReader);

                            if (dataReader != null)
                            {
                                using (System.Data.Common.DbDataReader dr = dataReader as System.Data.Common.DbDataReader)
                                {
                                    if (dr != null)
                                    {
                                        // Each row becomes one <networkDirectory> element in
                                        // reader order; an empty ID, version or import time is
                                        // written as "not defined".
                                        while (dr.Read() == true)
                                        {
                                            String id = dr.GetString(dr.GetOrdinal("DIRECTORY_ID"));
                                            if (string.IsNullOrEmpty(id))
                                            {
                                                id = "not defined";
                                            }

                                            string version = dr.GetString(dr.GetOrdinal("VERSION"));
                                            if (string.IsNullOrEmpty(version))
                                            {
                                                version = "not defined";
                                            }

                                            string lastUpdated;
                                            lastUpdated = dr.GetString(dr.GetOrdinal("LAST_IMPORTED"));
                                            if (string.IsNullOrEmpty(lastUpdated))
                                            {
                                                lastUpdated = "not defined";
                                            }
                                            else
                                            {
                                                DateTime lt;
                                                // When parsing fails, lt stays DateTime.MinValue, so
                                                // the formatted time is based on that value rather
                                                // than on the stored text.
                                                DateTime.TryParse(lastUpdated, out lt);
                                                lastUpdated = sydeTix.galroLor.DateTimeUtility.FormatDate(lt.ToLocalTime());
                                            }

                                            // All three values are escaped before being placed in
                                            // the fragment.
                                            sb.AppendFormat("<networkDirectory><id>{0}</id><version>{1}</version><lastUpdated>{2}</lastUpdated></networkDirectory>", SecurityElement.Escape(id), SecurityElement.Escape(version), SecurityElement.Escape(lastUpdated));
                                        }
                                    }
                                }

                            }

                        }
                    }
                }

            }
            catch (Exception)
            {
                // Any exception discards partial output, so the attribute is either complete or
                // empty.
                sb.Length = 0;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Private method to get ther client installation information 
        /// </summary>
        /// <returns></returns>
        private string GetProductInfo()
        {
            // All three fields stay "unknown" when the client registry key cannot be opened.
            string prodID = @"unknown";
            string prodVersion = @"unknown";
            string installTime = @"unknown";

            IAppLog _log = new AppLog("", true);
            // The three placeholders take the escaped product ID, version and update or install
            // time.
            string prodInfoFormat = "<id>{0}</id><version>{1}</version><lastUpdated>{2}</lastUpdated>";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath))
            {
                if (key != null)
                {
                    //First check if the last software update was done
                    string dTime = string.Empty;
                    // The last software update time takes priority; the install creation date is
                    // used only when that value is absent.
                    object value = key.GetValue("LastSoftwareUpdate");
                    if (value != null)
                    {
                        dTime = value.ToString();
                    }
                    else // if not check for the software install date
                    {
                        value = key.GetValue("InstallCreationDate");
                        if (value != null)
                        {
                            dTime = value.ToString();
                        }
                    }
                    // If neither value exists, FormatDate receives an empty string.
                    installTime = DateTimeUtility.FormatDate(dTime);
                    // A ProductID stored as a non-string value yields null.
                    prodID = key.GetValue("ProductID") as string;
                    // This call also writes CurrentVersion to the registry as a side effect.
                    prodVersion = GetProductVersion();
                }
            }
            return string.Format(prodInfoFormat, SecurityElement.Escape(prodID), SecurityElement.Escape(prodVersion), SecurityElement.Escape(installTime));
        }

        /// <summary>
        /// Gets the product version.
        /// </summary>
        /// <returns></returns>
        private string GetProductVersion()
        {
            string prodVersion = string.Empty;
            try
            {
                // WinProgram.ProductVersion supplies the version string, which is written to the
                // registry only when non-empty.
                prodVersion = WinProgram.ProductVersion;
                // update the same with the product version.
                UpdateProductVersionInRegistry(prodVersion);
            }
            catch (Exception)
            {
                // Only failures reading the version reach here, since
                // UpdateProductVersionInRegistry catches its own errors.
                prodVersion = string.Empty;
            }
            return prodVersion;
        }

        /// <summary>
        /// Updates the product version in registry.
        /// </summary>
        /// <param name="prodVersion">The product version.</param>
        private void UpdateProductVersionInRegistry(string prodVersion)
        {
            try
            {
                if (!string.IsNullOrEmpty(prodVersion))
                {
                    // Opened for writing under the local-machine hive; missing rights or a missing
                    // key leave the stored value unchanged, and no error reaches the caller.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, true))
                    {
                        if (key != null)
                        {
                            key.SetValue(PRODUCT_VERSION_KEY, prodVersion);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore the errors while updating the registry
            }
        }

        /// <summary>
        /// Private method to query the locale information from the system using CultureInfo method
        /// </summary>
        /// <returns></returns>
        private string GetCurrentSystemLocale()
        {
            // InstalledUICulture is the UI culture installed with the operating system, not the
            // current user's or thread's culture; its Name is a tag such as "en-US".
            string Language = System.Globalization.CultureInfo.InstalledUICulture.Name;
            // Escaped like the other environment values before going into the XML fragment.
            return SecurityElement.Escape(Language);
        }

        /// <summary>
        /// Private method to query the OS version from System Environment
        /// </summary>
        /// <returns></returns>
        private string GetOSVersion()
        {
            // VersionString is the full platform and version text from Environment.OSVersion,
            // escaped for the environment fragment.
            return SecurityElement.Escape(Environment.OSVersion.VersionString);
        }

        /// <summary>
        /// Private method to query the OS name from system
        /// </summary>
        /// <returns></returns>
        private string GetOSName()
        {
            // WinVersion.OsShortName supplies the short OS name, escaped for the environment
            // fragment.
            return SecurityElement.Escape(WinVersion.OsShortName);
        }

        /// <summary>
        /// Api to print the active profile
        /// </summary>
        private void PrintActiveProfileInfo()
        {
            // Logging is best effort: any exception is swallowed, so it cannot change the true
            // result of SQMCreateClientRecord.
            try
            {
                Profile curProfile = ConfigManager.ConfigManagerInstance.GetProfileProperties();
                if (curProfile != null)
                {
                    IAppLog _log = new AppLog("", true);

                    // Logged each time a client record is built, with the customer ID, profile ID
                    // and version of the active profile.
                    _log.Info("Active Profile Details: CustomerID={0} ProfileID={1} ProfileVersion={2}", curProfile.AccountID, curProfile.ProfileID, curProfile.Version);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Private method to get all the profile Information via registry
        /// </summary>
        /// <returns></returns>
        private string GetAllProfiles()
        {
            // Profiles are appended to one string in subkey enumeration order.
            string profileString = string.Empty;
            string profileFormat = "<profile><id>{0}</id><version>{1}</version><lastUpdated>{2}</lastUpdated></profile>";
            string path = string.Empty;
            string dTime = string.Empty;
            IAppLog _log = new AppLog("", true);

            // Each subkey under the config path is checked for a Path value naming a folder that
            // holds Profile.xml.
            using (RegistryKey hKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath))
            {
                if (hKey != null)
                {
                    string[] subKeyNames = hKey.GetSubKeyNames();
                    foreach (string subKeyName in subKeyNames)
                    {
                        string subKeyPath = Consts.LocalMachine_MobilityClientConfigRegistryPath + "\\" + subKeyName;
                        using (RegistryKey hSubKey = Registry.LocalMachine.OpenSubKey(subKeyPath))
                        {
                            if (hSubKey != null)
                            {
                                object value = hSubKey.GetValue("Path");
                                if (value != null)
                                {
                                    path = (string)value;
                                }

                                value = hSubKey.GetValue("LastUpdated");
                                if (value != null)
                                {
                                    dTime = (string)value;
                                    DateTime pDateTime;
                                    // "u" is the universal sortable pattern yyyy-MM-dd HH:mm:ssZ;
                                    // a value in any other form leaves pDateTime at
                                    // DateTime.MinValue.
                                    DateTime.TryParseExact(dTime, @"u", null, System.Globalization.DateTimeStyles.None, out pDateTime);
                                    dTime = sydeTix.galroLor.DateTimeUtility.FormatDate(pDateTime.ToLocalTime());
                                }

                                string profileID, profileVersion;
                                // A profile is listed only when its Profile.xml exists and yields
                                // both an id attribute and a Version element.
                                bool status = GetProfileIDandVersion(path, out profileID, out profileVersion);
                                if (status == true)
                                {
                                    profileString += string.Format(profileFormat, SecurityElement.Escape(profileID), SecurityElement.Escape(profileVersion), SecurityElement.Escape(dTime));
                                }
                            }
                        }
                    }
                }
            }

            return profileString;
        }

        /// <summary>
        /// Private method to get the profile id and profile version from the configdata and this needs to be replaced when the profile id and profile version information is 
        /// available in the mobility profile itself
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="profileID"></param>
        /// <param name="profileVersion"></param>
        /// <returns></returns>
        private bool GetProfileIDandVersion(string filepath, out string profileID, out string profileVersion)
        {
            string sProfilefilePath = filepath + @"\Profile.xml";
            if (File.Exists(sProfilefilePath) == false)
            {
                profileID = string.Empty;
                profileVersion = string.Empty;
                return false;
            }

            XmlDocument myXmlDocument = new XmlDocument();

            try
            {
                // SecuredXML.ReadXML loads the file, and its result replaces the XmlDocument
                // created above.
                myXmlDocument = SecuredXML.ReadXML(sProfilefilePath, SecuredXML.UnSecureOption.None);

                // A missing id attribute or Version element makes the node null so the dereference
                // throws, which the catch turns into false with empty outputs.
                profileID = myXmlDocument.SelectSingleNode("/Profile/@id").Value;
                XmlElement versionElement = myXmlDocument.SelectSingleNode("/Profile/Version") as XmlElement;
                profileVersion = versionElement.InnerText;
            }
            catch (Exception e)
            {
                string errorMessage = e.Message;
                profileID = string.Empty;
                profileVersion = string.Empty;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Private method used to get all the binaries information
        /// </summary>
        /// <returns></returns>
        private string GetAllBinariesInfo()
        {
            // Wraps one <component> element per DLL in the executing assembly's folder inside a
            // single <components> element.
            string binaryFormat = @"<components>{0}</components>";
            string allBinariesInfo = string.Empty;

            string assemblyPath = GetAssemblyPath();

            // Only the top folder is searched, not subdirectories; if GetAssemblyPath returns an
            // empty string, GetFiles throws and the exception reaches the caller.
            string[] fileNames = Directory.GetFiles(assemblyPath, "*.dll");
            foreach (string fileName in fileNames)
            {
                string id = string.Empty;
                string version = string.Empty;
                allBinariesInfo += PopulateFileDetails(fileName);
            }

            // With no DLLs the result is the empty wrapper "<components></components>".
            string allBinaries = string.Format(binaryFormat, allBinariesInfo);

            return allBinaries;
        }

        /// <summary>
        /// Private API to get the assemble path
        /// </summary>
        /// <returns></returns>
        private string GetAssemblyPath()
        {
            string path = @"";
            string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Location is empty for an assembly loaded from memory, in which case an empty path is
            // returned.
            if (false == String.IsNullOrEmpty(assemblyLocation))
            {
                path = Path.GetDirectoryName(assemblyLocation);
            }

            return path;
        }

        /// <summary>
        /// Private method to populate the file version infor
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string PopulateFileDetails(string filePath)
        {
            // Used per file by GetAllBinariesInfo; the placeholders take the escaped name, version
            // and creation time.
            string componentString = "<component><id>{0}</id><version>{1}</version><lastUpdated>{2}</lastUpdated></component>";
            string sVersion = @"";
            string sName = @"";
            string sInstallTime = @"";

            // FileVersion and OriginalFilename come from the file's version resource and can be
            // null when it has none; Escape then returns null and Format writes nothing for that
            // placeholder.
            System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(filePath);
            //Check if Fill version is present
            sVersion = fileVersionInfo.FileVersion;
            //Check if you can get the name
            sName = fileVersionInfo.OriginalFilename;
            //Get the last updated time based on file date time
            FileInfo rFileInfo = new FileInfo(filePath);
            // The creation time, not the last write time, is reported as lastUpdated.
            sInstallTime = sydeTix.galroLor.DateTimeUtility.FormatDate(rFileInfo.CreationTime);

            string attributes = String.Format(componentString, SecurityElement.Escape(sName), SecurityElement.Escape(sVersion), SecurityElement.Escape(sInstallTime));

            return attributes;
        }

        #endregion Public Functions
    }
}
