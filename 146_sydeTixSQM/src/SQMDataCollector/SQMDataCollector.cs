/*
 * A single shared collector that turns SQM records into XML files queued on disk. Initialize must
 * run first: it loads the class map into a dictionary of SQMCLASS entries keyed by class name,
 * initializes the filter cache, compares a computed system id with the stored one, and subscribes
 * to client update events. The m_initializationDone flag it sets gates GetSQMRecord,
 * WriteSQMRecord and UnInitialize. Callers get a record object from GetSQMRecord, fill it, and
 * pass it to WriteSQMRecord. WriteSQMRecord filters and formats the record, then writes it into a
 * per-class queue folder. A configuration-update event rebuilds the filter cache.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.SQM;
using sydeTix.SQM.SQMRecord;
using sydeTix.SQM.SQMRecord.Constants;
using System.Xml.Serialization;
using sydeTix.ConfigMgr;
using sydeTix.DataStoreHelpers;

using sydeTix.SQM.SQMDataFilter;
using sydeTix.EngineDefinitions;

namespace sydeTix.SQM.SQMDataCollector
{
	public class SQMDataCollector
	{
		#region Private
        private const string sqmClassMapStoreName = "sqmClassMap";
        private const string sqmClassMapFileName = @"\SQMClassMap.xml";
        private const string keysqmClassMapSQMClass = @"SQMRECORDTYPES/SQMCLASS";
        private IXML sqmClassMapStore;
        /// <summary>
        /// Uses the dictionary's default case-sensitive comparer, so GetSQMRecord needs the class
        /// name spelled in the same case as the map's name attribute. Subtype keys, by contrast,
        /// are compared case-insensitively.
        /// </summary>
        private Dictionary<string, SQMCLASS> m_SQMClasses;

        private static SQMDataCollector sqmDataCollectorInstance = null;
        private static readonly object sqmDataCollectorLock = new object();

        /// <summary>
        /// Set only after every Initialize step has passed, and cleared by UnInitialize. The public
        /// record methods return early while it is false.
        /// </summary>
        private bool m_initializationDone = false;

        private static IAppLog m_log = new sydeTix.Logger.AppLog();

        private SQMFiltersCache m_SQMFilterHandler = null;
        #endregion


        private SQMDataCollector()
        {
            m_SQMFilterHandler = new SQMFiltersCache();
        }

        #region Singletons

        /// <summary>
        /// The instance is created under a lock, so concurrent first calls share one object. The
        /// constructor only builds the filter cache, so Initialize still has to be called on the
        /// returned instance.
        /// </summary>
        public static SQMDataCollector SQMDataCollectorInstance
        {
            get
            {
                try
                {
                    lock (sqmDataCollectorLock)
                    {
                        if (sqmDataCollectorInstance == null)
                        {
                            sqmDataCollectorInstance = new SQMDataCollector();
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_log.Error(ex);
                    return null;
                }
                return sqmDataCollectorInstance;
            }
        }

        #endregion


        #region InitAndUnInit

        /// <summary>
        /// Loads the SQM class map.
        /// Caches the SQMFilter xml
        /// Checks for a system change.
        /// Subscribes for the client update event to reinitialize the SQM filters.
        /// </summary>
        /// 
        public SQM_ERR_CODE Initialize()
        {
            try
            {
                // Failure here comes back as a return value, not an exception, so Initialize
                // carries on. GetSQMRecord then finds no matching class and returns null.
                CreateSQMClassMapStore();
                m_SQMFilterHandler.Initialize();
                // VerifySystem catches its own exceptions, so it never fails Initialize. Only the
                // filter cache and the subscription can do that.
                VerifySystem();
                ConfigManager.ConfigManagerInstance.SubcribeClientUpdateProgressEvent(
                new ClientUpdateCallback(OnClientUpdateEvent));
            }
            catch (Exception e)
            {
                m_log.Error("SQM Data Collector: Exception during initialization {0}", e.Message);
                return SQM_ERR_CODE.SQM_INIT_UNINIT_FAILED;
            }
            m_initializationDone = true;
            return SQM_ERR_CODE.SQM_NO_ERR;
        }

        
        /// <summary>
        /// Checks if there is a system reinstall or device change
        /// Invalidates the cache when there is a change
        /// </summary>
        private void VerifySystem()
        {
            try
            {
                // get the LAN devices
                galroLor.LANDeviceHelper devhelper = new galroLor.LANDeviceHelper();

                List<sydeTix.AdapterCommon.GenericDeviceInfo> devices = devhelper.GetDevices();

                string wiredMac = String.Empty;
                string wirelessMac = String.Empty;

                // Devices with no Id and external devices are skipped. When several internal
                // devices share a media type, the last one in the list sets the MAC.
                foreach (sydeTix.AdapterCommon.GenericDeviceInfo device in devices)
                {

                    if (device.Id != null && !device.IsExternal)
                    {
                        if(device.Media == Constants.EnumMediaType.EnumMediaTypeEthernet)
                        {
                            sydeTix.AdapterCommon.LANDeviceInfo lanDevice = device as sydeTix.AdapterCommon.LANDeviceInfo;
                            wiredMac = lanDevice.MacAddress;
                        }

                        else if (device.Media == Constants.EnumMediaType.EnumMediaTypeWifi)
                        {
                            sydeTix.AdapterCommon.LANDeviceInfo lanDevice = device as sydeTix.AdapterCommon.LANDeviceInfo;
                            wirelessMac = lanDevice.MacAddress;
                        }
                    }
                }

                string volumeSerial = galroLor.WinPlatform.GetVolumeSerial();

                string currentSID = galroLor.ActivePath.GetRegistryValue( Constants.Consts.LocalMachine_MobilityClientRegistryPath , "SID" );

                // generate the system id using wired mac , wireless mac and volume serial
                string computedSID = string.Empty;
                // The wired MAC takes priority. With neither MAC found, computedSID stays empty.
                if (!string.IsNullOrEmpty(wiredMac))
                {
                    computedSID = string.Format("{0}:{1}", wiredMac, volumeSerial);
                }
                else if ( !string.IsNullOrEmpty(wirelessMac))
                {
                    computedSID = string.Format("{0}:{1}", wirelessMac , volumeSerial);
                }

                if ( computedSID.Equals(currentSID))
                {
                    // same system
                    return;
                }

                if (String.IsNullOrEmpty(currentSID))
                {
                    // Install scenario
                    galroLor.ActivePath.SetRegistryValue(Constants.Consts.LocalMachine_MobilityClientRegistryPath, "SID", computedSID);
                    return;
                }


                // device change detected
                m_log.Info("VerifySystem : Detected a new system : Computed SID={0} Previous SID={1}" ,computedSID,currentSID);


                // Invalidate the cache

                string fileName = "SPAP.xml";
                string dirName = @"NGC\spap";

                // The file is removed only when both the folder and the file exist. The new SID is
                // written either way.
                string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).ToString();

                string commonDataPath = Path.Combine(commonAppData, dirName);

                if (Directory.Exists(commonDataPath))
                {
                    string filePath = Path.Combine(commonDataPath, fileName);
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }

                galroLor.ActivePath.SetRegistryValue(Constants.Consts.LocalMachine_MobilityClientRegistryPath, "SID", computedSID);

            }
            catch (Exception ex)
            {
                // Any failure is logged at info level and swallowed, so initialization continues.
                m_log.Info(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the filter cache only when the notification code and progress state both report
        /// completion and the message text matches exactly. Any other update event, including a
        /// reworded message, leaves the cache untouched. UnInitialize runs before Initialize so the
        /// cache is rebuilt from scratch.
        /// </summary>
        private void OnClientUpdateEvent(ClientUpdateEventArg updateEventArg)
        {
            if (updateEventArg != null && updateEventArg.UpdateNotificationCode == Constants.EnumUpdateNotificationCode.EnumUpdateComplete &&
                this.m_SQMFilterHandler != null && updateEventArg.UpdateProgressState == Constants.EnumUpdateProgressState.EnumUpdateComplete &&
                updateEventArg.NotificationMessage == "Configuration file was successfully updated.")
            {
                this.m_SQMFilterHandler.UnInitialize();
                this.m_SQMFilterHandler.Initialize();
            }
        }

        /// <summary>
        /// Registers a read-only XML store for SQMClassMap.xml in the install path, opens it, and
        /// reads the outer XML of each SQMRECORDTYPES/SQMCLASS element. Each string becomes an
        /// SQMCLASS stored under its name. The dictionary is recreated on each call. An exception,
        /// such as a duplicate name making Add throw, ends the load with the earlier entries kept
        /// and returns SQM_INIT_UNINIT_FAILED.
        /// </summary>
        private SQM_ERR_CODE CreateSQMClassMapStore()
        {
            try
            {
                m_SQMClasses = new Dictionary<string, SQMCLASS>();

                var descriptor = new DatastoreDescriptor();
                descriptor.AllowedAccess = accessType.ReadOnly;
                descriptor.StorageMedia = storageType.XML;
                descriptor.StoreName = sqmClassMapStoreName;
                var fromAppPath = new FromApplicationInstalledPath("iMobilityService.exe");
                // sqmClassMapFileName begins with a backslash, so it is appended directly to the
                // store path.
                var filePath = fromAppPath.GetStorePath() + sqmClassMapFileName;
                descriptor.PhysicalResource = filePath;
                var dataStoreMgr = new DataStoreManager();

                if (dataStoreMgr != null)
                {
                    dataStoreMgr.AddStore(sqmClassMapStoreName, descriptor);
                }

                var dataStoreFactory = new DataStoreFactory();

                dataStoreFactory.CreateStore(sqmClassMapStoreName);
                dataStoreFactory.DataStore.Open(accessType.ReadOnly);
                sqmClassMapStore = dataStoreFactory.DataStore as IXML;

                Object recordOuterXml = null;
                sqmClassMapStore.GetItemsAsOuterXml(keysqmClassMapSQMClass, out recordOuterXml);
                // If the store hands back anything other than a List<String>, items is null and
                // the loop throws into the catch below.
                List<String> items = recordOuterXml as List<String>;

                foreach (var item in items)
                {
                    SQMCLASS sqmMap = this.DeserializeFromXml<SQMCLASS>(item);
                    if (sqmMap != null)
                        m_SQMClasses.Add(sqmMap.SQMClassName, sqmMap);
                }
            }
            catch (Exception ex)
            {
                m_log.Error("SQM Data Collector: Exception while loading SQMClassMap.xml file {0}", ex.Message);
                return SQM_ERR_CODE.SQM_INIT_UNINIT_FAILED;
            }
            return SQM_ERR_CODE.SQM_NO_ERR;
        }

        /// <summary>
        /// Creates a new XmlSerializer for T on each call and reads the given string. XML whose
        /// root does not fit T makes Deserialize throw InvalidOperationException to the caller.
        /// </summary>
        T DeserializeFromXml<T>(string xml)
        {
            var log = new AppLog();
            log.TraceEnter();

            T result;
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (TextReader tr = new StringReader(xml))
            {
                result = (T)ser.Deserialize(tr);
            }

            log.TraceExit();

            return result;
        }


        /// <summary>
        /// Uninitializes the SQM filters and unsubscribes for the client update event
        /// </summary>
        /// <returns>SQM_ERR_CODE</returns>
        public SQM_ERR_CODE UnInitialize()
        {
            if (!m_initializationDone)
            {
                return SQM_ERR_CODE.SQM_UNINITIALIZED;
            }

            ConfigManager configMgr = ConfigManager.ConfigManagerInstance;
            if ( configMgr != null)
            {
                configMgr.UnSubcribeClientUpdateProgressEvent(new ClientUpdateCallback(OnClientUpdateEvent));
            }

            if (this.m_SQMFilterHandler != null)
            {
                this.m_SQMFilterHandler.UnInitialize();
            }

            m_initializationDone = false;

            return SQM_ERR_CODE.SQM_NO_ERR;
        }

        #endregion

        #region SQMInterface

        /// <summary>
        /// Returns back the SQM Class belonging to sqmClassSubType
        /// </summary>
        /// <param name="sqmRecordClass">
        /// A string describing the SQM class
        /// </param>
        /// <param name="sqmClassSubType">
        /// A string describing the SQM subclass
        /// </param>
        /// <returns></returns>
        public ISQMRecord GetSQMRecord(string sqmRecordClass, string sqmClassSubType)
        {

            if (string.IsNullOrEmpty(sqmRecordClass) || string.IsNullOrEmpty(sqmClassSubType))
            {
                m_log.Info("SQM Data Collector: Invalid input params");
                return null;
            }

            if (!m_initializationDone)
            {
                return null;
            }

            try
            {
                if (this.m_SQMFilterHandler != null && this.m_SQMFilterHandler.IsRecordingDisabled(sqmRecordClass, sqmClassSubType) == true)
                {
                    return null;
                }

                if (m_SQMClasses != null && m_SQMClasses.Count > 0 && m_SQMClasses.ContainsKey(sqmRecordClass))
                {
                    SQMCLASS sqmClass = m_SQMClasses[sqmRecordClass];

                    foreach (FQCN fullyQualifiedClassName in sqmClass.FQCNS)
                    {
                        string key = string.Empty;

                        if (fullyQualifiedClassName.Key.ToLower() == sqmClassSubType.ToLower())
                        {
                            key = fullyQualifiedClassName.Key;
                            ISQMRecord sqmRecord = sqmClass.GetClassObject(key);
                            if (sqmRecord != null)
                            {
                                sqmRecord.LogTransformations = sqmClass.EnableTransformationLogging();
                                return sqmRecord;
                            }
                        }
                    }

                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
               m_log.Info("SQM Data Collector: Exception in GetSQMRecord {0}", ex.Message);
                return null;
            }
            return null;
        }


        /// <summary>
        /// Writes the SQM Record
        /// </summary>
        /// <param name="sqmRecord">
        /// A SQM Record
        /// </param>
        /// <returns>SQM_ERR_CODE</returns>
        public SQM_ERR_CODE WriteSQMRecord(ISQMRecord sqmRecord)
        {
            SQM_ERR_CODE retCode = SQM_ERR_CODE.SQM_NO_ERR;

            if ( sqmRecord == null )
            {
                m_log.Info("SQM Data Collector: Invalid input params");
                return SQM_ERR_CODE.SQM_INVALID_PARAM;
            }

            if (!m_initializationDone)
            {
                return SQM_ERR_CODE.SQM_UNINITIALIZED;
            }

            try
            {
                if (this.m_SQMFilterHandler != null)
                {
                    Dictionary<string, SQMAttributeData> oldAttributeValuePairs = sqmRecord.GetAttributeValuePairs();
                    Dictionary<string, SQMAttributeData> newAttributeValuePairs = new Dictionary<string, SQMAttributeData>();
                    Dictionary<string, SQMAttributeData> oldSensitiveAttribValuePair = new Dictionary<string, SQMAttributeData>();

                    // ApplyFilters fills the two new dictionaries by ref, and
                    // SetAttributeValuePairs stores them on the record. This has to happen before
                    // FormatRecord so the formatted text carries the filtered values.
                    this.m_SQMFilterHandler.ApplyFilters(sqmRecord.ClassName, sqmRecord.SubClass, oldAttributeValuePairs, ref newAttributeValuePairs, ref oldSensitiveAttribValuePair, sqmRecord.LogTransformations);
                    sqmRecord.SetAttributeValuePairs(newAttributeValuePairs, oldSensitiveAttribValuePair);
                }
                string formattedRecord = string.Empty;
                retCode = sqmRecord.FormatRecord(ref formattedRecord);

                if (retCode != SQM_ERR_CODE.SQM_NO_ERR || string.IsNullOrEmpty(formattedRecord))
                {
                    if (retCode == SQM_ERR_CODE.SQM_EMPTY_RECORD)
                    {
                        return retCode;
                    }
                    return SQM_ERR_CODE.SQM_INIT_UNINIT_FAILED;
                }

                retCode = WriteToDisk(sqmRecord.ClassName, sqmRecord.RootElement, formattedRecord);
            }
            catch (Exception ex)
            {
                m_log.Info("SQM Data Collector: Exception in WriteSQMRecord {0}", ex.Message);
                return SQM_ERR_CODE.SQM_INIT_UNINIT_FAILED;
            }
            return retCode;
        }

        /// <summary>
        /// Writes into a folder named after the record class under the queue folder. For sqmclient,
        /// every existing file in that folder is deleted first, so only the newest client record
        /// stays queued, while other classes accumulate files. A new file gets a root element named
        /// rootElement, defaulting to "connectionList".
        /// </summary>
        private SQM_ERR_CODE WriteToDisk(string sqmClass, string rootElement, string formattedRecord)
        {
            SQM_ERR_CODE retCode = SQM_ERR_CODE.SQM_NO_ERR;
            try
            {
                if (!string.IsNullOrEmpty(formattedRecord))
                {
                    m_log.Verbose("SQM record :{0}", formattedRecord);
                }

                string filePath = Path.Combine(SQMRecordsFolderPath, sqmClass);
                if (sqmClass.ToLower().Equals("sqmclient") && Directory.Exists(filePath))
                {
                    string[] filePaths = Directory.GetFiles(filePath);
                    foreach (string path in filePaths)
                    {
                        File.Delete(path);
                    }
                }
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                // The filename property yields a fresh tick-based name on each read. Two writes in
                // the same tick would share a name; in that case the existing file is loaded below
                // and the record is appended to it.
                filePath = Path.Combine(filePath, SQMRecordFilename);

                {
                    XmlDocument fileData = new XmlDocument();
                    // A null XmlResolver stops external resources referenced by the XML from being
                    // fetched during Load.
                    fileData.XmlResolver = null;
                    if (File.Exists(filePath))
                    {
                        fileData.Load(filePath);
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(rootElement))
                        {
                            rootElement = "connectionList";
                        }
                        fileData.AppendChild(fileData.CreateElement(rootElement));
                    }

                    XmlNode fileDataRootNode = fileData.DocumentElement;

                    {
                        XmlDocument recordData = new XmlDocument();
                        recordData.XmlResolver = null;
                        recordData.LoadXml(formattedRecord);
                        // A node from recordData cannot be appended to fileData directly, so an
                        // element with the same name is created in fileData and the inner XML is
                        // copied into it. Attributes on the record's root element are not carried
                        // over.
                        XmlElement recordDataRootNode = fileData.CreateElement(recordData.DocumentElement.Name);
                        recordDataRootNode.InnerXml = recordData.DocumentElement.InnerXml; //use inner xml 
                        fileDataRootNode.AppendChild(recordDataRootNode);

                        using (StreamWriter sw = new StreamWriter(filePath))
                        {
                            fileData.PreserveWhitespace = true;
                            fileData.Save(sw);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Info("SQM Data Collector: Exception in WriteToDisk {0}", ex.Message);
            }
            return retCode;
        }

        /// <summary>
        /// Returns a "Queued" folder inside "SQM" inside a fixed subfolder of the common
        /// application data folder. Each missing level is created on every read, so callers can
        /// write there straight away.
        /// </summary>
        public string SQMRecordsFolderPath
        {
            get
            {
                string queuedDirectory = "Queued";
                string sqmDirectory = "SQM";
                string dirName = @"NGC";
                string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string commonDataPath = Path.Combine(commonAppData, dirName);
                commonDataPath = Path.Combine(commonDataPath, sqmDirectory);
                if (!Directory.Exists(commonDataPath))
                {
                    Directory.CreateDirectory(commonDataPath);
                }
                commonDataPath = Path.Combine(commonDataPath, queuedDirectory);
                if (!Directory.Exists(commonDataPath))
                {
                    Directory.CreateDirectory(commonDataPath);
                }
                return commonDataPath;
            }
        }

        /// <summary>
        /// The name is "sqmdb_" plus DateTime.Now.Ticks plus ".xml"; ticks 638000000000000000 give
        /// "sqmdb_638000000000000000.xml". Each read can return a different name, so a caller
        /// should read it once per write.
        /// </summary>
        public string SQMRecordFilename
        {
            get
            {
                string recordFilename = "sqmdb_" + DateTime.Now.Ticks.ToString() + ".xml";
                if (File.Exists(recordFilename))
                {
                    recordFilename = "sqmdb_"+ DateTime.Now.Ticks.ToString() + ".xml";
                }

                return recordFilename;
            }
        }

        /// <summary>
        /// Returns SQM_NO_ERR with no other action.
        /// </summary>
        public SQM_ERR_CODE ReloadSQMDataCollector()
        {
            return SQM_ERR_CODE.SQM_NO_ERR;
        }
        #endregion
	}
}
