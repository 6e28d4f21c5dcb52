/*
 * Runs as a process-wide singleton that turns SQM record requests into queued XML files.
 * Initialize loads the class map from an XML data store into a dictionary of SQMCLASS entries
 * keyed by name. It then starts the filter cache, reconciles the stored machine SID and subscribes
 * to configuration update events, which can rebuild the filters. GetSQMRecord checks the filters
 * and then the class map to create a record. The caller fills that record and hands it to
 * WriteSQMRecord, which filters it, formats it and appends it to a new file under the queued
 * folder. Both entry points refuse to work until Initialize succeeds and again after UnInitialize.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.SQM.SQMDataFilter;
using sydeTix.SQM.SQMRecord;

namespace sydeTix.SQM.DataCollector
{
    public class SQMDataCollector
    {
        /// <summary>
        /// Created eagerly; with the constructor private, Instance is the only way to reach the
        /// collector.
        /// </summary>
        private readonly static SQMDataCollector _instance = new SQMDataCollector();
        private static sydeTix.Logger.IAppLog _log = new sydeTix.Logger.AppLog(string.Empty, true);

        private const string sqmClassMapStoreName = "sqmClassMap";
        /// <summary>
        /// Concatenated to the store folder path as plain text, so it carries its own leading
        /// backslash.
        /// </summary>
        private const string sqmClassMapFileName = @"\SQMClassMap.xml";
        /// <summary>
        /// XPath of the SQMCLASS nodes read from the class map; each node's outer XML is
        /// deserialized on its own.
        /// </summary>
        private const string keysqmClassMapSQMClass = "SQMRECORDTYPES/SQMCLASS";

        /// <summary>
        /// Opened by CreateSQMClassMapStore and kept for the life of the instance.
        /// </summary>
        private IXML _sqmClassMapStore = null;
        /// <summary>
        /// Keyed by each entry's name attribute with the default case-sensitive comparer, so
        /// GetSQMRecord callers must match the configured casing of the class name.
        /// </summary>
        private Dictionary<string, SQMCLASS> _sqmClasses;

        /// <summary>
        /// Set only at the end of a successful Initialize and cleared by UnInitialize;
        /// GetSQMRecord, WriteSQMRecord and UnInitialize all check it.
        /// </summary>
        private bool _initializationDone = false;
        /// <summary>
        /// One readonly cache serves every filter check; configuration updates reinitialize it in
        /// place rather than replacing it.
        /// </summary>
        private readonly SQMFiltersCache _sqmFilterHandler = new SQMFiltersCache();

        private SQMDataCollector()
        {
        }

        public static SQMDataCollector Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// The class map is loaded before filters and identity checks. If the map fails to load or
        /// any step throws, the subscription is not made and the collector stays uninitialized, so
        /// GetSQMRecord and WriteSQMRecord refuse to work.
        /// </summary>
        public SQM_ERR_CODE Initialize()
        {
            try
            {
                if (CreateSQMClassMapStore() != SQM_ERR_CODE.ERR_SUCCESS)
                {
                    return SQM_ERR_CODE.ERR_FAIL;
                }
                _sqmFilterHandler.Initialize();
                // VerifySystem catches and logs its own exceptions, so identity checks never make
                // initialization fail.
                VerifySystem();
                // Subscribed last, so the handler that restarts the filters is attached only after
                // they have been initialized once.
                ConfigMgr.ConfigManager.ConfigManagerInstance.SubcribeClientUpdateProgressEvent(OnClientUpdateEvent);
                
            }
            catch (Exception e)
            {
                _log.Error("SQM Data Collector: Exception during initialization {0}", e);
                return SQM_ERR_CODE.ERR_FAIL;
            }

            _initializationDone = true;
            return SQM_ERR_CODE.ERR_SUCCESS;
        }
        
        /// <summary>
        /// Builds a SID from a local adapter MAC and the volume serial, then reconciles it with the
        /// SID stored in the registry.
        /// </summary>
        private void VerifySystem()
        {
            try
            {
                var devicehelper = new LANDeviceHelper();
                var lstAdapters = devicehelper.GetDevices();
                var wiredMacAddress = string.Empty;
                var wirelessMacAddress = string.Empty;
                // Only devices that have an Id and are not external count; when several share a
                // media type, the last one listed wins.
                foreach (var device in lstAdapters)
                {
                    if (null != device.Id 
                        && device.IsExternal == false)
                    {
                        if (device.Media == EnumMediaType.Ethernet)
                        {
                            // A device of this media that is not a LANDeviceInfo makes the cast
                            // yield null, so the property read throws and ends verification
                            // through the catch below.
                            LANDeviceInfo wiredDevice = device as LANDeviceInfo;
                            wiredMacAddress = wiredDevice.MacAddress;
                        }
                        else if (device.Media == EnumMediaType.WiFi)
                        {
                            LANDeviceInfo wifiDevice = device as LANDeviceInfo;
                            wirelessMacAddress = wifiDevice.MacAddress;
                        }
                    }
                }
                var volumeSerial = WinPlatform.GetVolumeSerial();
                var registrySID = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "SID");
                var computedSID = string.Empty;
                // Wired MAC takes precedence over wireless. Example: wired "AA", wireless "BB" and
                // serial "123" give "AA:123". With neither MAC found, the computed SID stays
                // empty.
                if (!string.IsNullOrEmpty(wiredMacAddress))
                {
                    computedSID = string.Format("{0}:{1}", wiredMacAddress, volumeSerial);
                }
                else if (!string.IsNullOrEmpty(wirelessMacAddress))
                {
                    computedSID = string.Format("{0}:{1}", wirelessMacAddress, volumeSerial);
                }

                // A matching stored SID needs no action; Equals with a null argument returns
                // false, so a missing value falls through.
                if (computedSID.Equals(registrySID))
                {
                    return;
                }
                else if (string.IsNullOrEmpty(registrySID))
                {
                    // A missing or empty stored SID is simply filled in, even with an empty
                    // computed value.
                    ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "SID", computedSID);
                }
                else
                {
                    // A different stored SID counts as a new system: SPAP.xml under
                    // CommonApplicationData\NGC\spap is deleted if present, and the new SID is
                    // then written.
                    _log.Info("VerifySystem : Detected a new system : Computed SID={0} Previous SID={1}",
                                computedSID, registrySID);
                    var spapFileName = "SPAP.xml";
                    var spapFileFolderName = @"NGC\spap";
                    var spapFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).ToString(), spapFileFolderName);
                    if (Directory.Exists(spapFolderPath))
                    {
                        var spapFilePath = Path.Combine(spapFolderPath, spapFileName);
                        if (File.Exists(spapFilePath))
                        {
                            File.Delete(spapFilePath);
                        }
                    }
                    ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "SID", computedSID);
                }
            }
            catch (Exception e)
            {
                // Any failure is logged at info level and swallowed; registry writes made before
                // the failure stay in place.
                _log.Info(e);
            }
        }

        private void OnClientUpdateEvent(ClientUpdateEventArg updateEventArg)
        {
            // Filters are rebuilt only for a finished Info notification whose message text matches
            // exactly; any other code, state or wording is ignored. The same cache instance is
            // uninitialized and then initialized again.
            if (updateEventArg != null 
                && updateEventArg.UpdateNotificationCode == EnumUpdateNotificationCode.Info
                && updateEventArg.NotificationMessage == "Configuration file was successfully updated."
                && updateEventArg.UpdateProgressState == EnumUpdateProgressState.Done)
            {
                _sqmFilterHandler.UnInitialize();
                _sqmFilterHandler.Initialize();
            }
        }

        /// <summary>
        /// Registers and opens an XML data store over SQMClassMap.xml and fills _sqmClasses from
        /// its SQMCLASS nodes; any exception becomes ERR_FAIL.
        /// </summary>
        private SQM_ERR_CODE CreateSQMClassMapStore()
        {
            try
            {
                // Replaced on every call, so a repeat Initialize starts from an empty map.
                _sqmClasses = new Dictionary<string, SQMCLASS>();
                var storeDescriptor = new DatastoreDescriptor();
                storeDescriptor.AllowedAccess = accessType.ReadWrite;
                storeDescriptor.StorageMedia = storageType.XML;
                storeDescriptor.StoreName = sqmClassMapStoreName;

                var path = new FromApplicationInstalledPath("iMobilityService.exe");
                var physPath = path.GetStorePath() + sqmClassMapFileName;
                storeDescriptor.PhysicalResource = physPath;

                var storeManager = new DataStoreManager();

                if (storeManager != null)
                {
                    // The store is registered under this name first so the factory can create it
                    // from the same name.
                    storeManager.AddStore(sqmClassMapStoreName, storeDescriptor);
                }

                var dataStoreFactory = new DataStoreFactory();
                dataStoreFactory.CreateStore(sqmClassMapStoreName);
                dataStoreFactory.DataStore.Open(accessType.ReadWrite);
                _sqmClassMapStore = dataStoreFactory.DataStore as IXML;

                object strsqmClasses;
                _sqmClassMapStore.GetItemsAsOuterXml(keysqmClassMapSQMClass, out strsqmClasses);
                // If the store returns anything other than a List<string>, this is null and the
                // foreach throws, which is reported as ERR_FAIL.
                var lstsqmClasses = strsqmClasses as List<string>;

                foreach (var outerXmlsqmClass in lstsqmClasses)
                {
                    SQMCLASS sqmClass = DeserializeFromXml<SQMCLASS>(outerXmlsqmClass);
                    if (sqmClass != null)
                    {
                        // A duplicate or missing name attribute makes Add throw, so the whole load
                        // fails; entries that deserialize to null are skipped.
                        _sqmClasses.Add(sqmClass.SQMClassName, sqmClass);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("SQM Data Collector: Exception while loading SQMClassMap.xml file {0}", e);
                return SQM_ERR_CODE.ERR_FAIL;
            }

            return SQM_ERR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// A new XmlSerializer is built on each call; malformed XML makes Deserialize throw
        /// InvalidOperationException to the caller.
        /// </summary>
        private T DeserializeFromXml<T>(string xml)
        {
            T result;
            using (TextReader reader = new StringReader(xml))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                result = (T)serializer.Deserialize(reader);
            }
            return result;
        }

        /// <summary>
        /// Reverses Initialize: detaches the update handler, stops the filters and clears the flag.
        /// The class map dictionary and the opened store are left as they are.
        /// </summary>
        public SQM_ERR_CODE UnInitialize()
        {
            if (_initializationDone == false)
            {
                return SQM_ERR_CODE.ERR_FAIL_DATA_COLLECTOR_NOT_INITIALIZED;
            }
            var configMgr = sydeTix.ConfigMgr.ConfigManager.ConfigManagerInstance;
            if(configMgr != null)
            {
                configMgr.UnSubcribeClientUpdateProgressEvent(OnClientUpdateEvent);
            }
            _sqmFilterHandler.UnInitialize();
            _initializationDone = false;
            return SQM_ERR_CODE.ERR_SUCCESS;
        }

        /// <summary>
        /// Returns null for empty arguments, before initialization, when the filters disable the
        /// pair, when the class or subtype is not configured, or when any step throws.
        /// </summary>
        public ISQMRecord GetSQMRecord(string sqmRecordClass, string sqmClassSubType)
        {
            if (string.IsNullOrEmpty(sqmRecordClass) || string.IsNullOrEmpty(sqmClassSubType))
            {
                _log.Info("SQM Data Collector: Invalid input params");
                return null;
            }
            if (_initializationDone == false)
            {
                return null;
            }

            try
            {
                // Also check if we need to collect the record at all..
                if (_sqmFilterHandler.IsRecordingDisabled(sqmRecordClass, sqmClassSubType)) return null;

                // The class name lookup is case-sensitive; the subtype below is compared
                // case-insensitively.
                if ((_sqmClasses != null) && (_sqmClasses.Count > 0) && _sqmClasses.ContainsKey(sqmRecordClass))
                {
                    var sqmClass = _sqmClasses[sqmRecordClass];

                    foreach (var fqcn in sqmClass.FQCNS)
                    {
                        if (fqcn.Key.ToLower() == sqmClassSubType.ToLower())
                        {
                            // The configured key, not the caller's spelling, is passed on.
                            // Example: a caller asking for "WIFI" against a map key "Wifi" gets a
                            // record built with "Wifi".
                            string key = fqcn.Key;
                            var classObject = sqmClass.GetClassObject(key);

                            // A null result means no built-in type matches, so the loop continues
                            // with any later FQCN entries.
                            if (classObject != null)
                            {
                                // Per-class setting copied into the record; WriteSQMRecord later
                                // passes it back to the filters.
                                classObject.LogTransformations = sqmClass.EnableTransformationLogging();
                                return classObject;
                            }

                        }

                    } // eof:FQCN loop
                }
            }
            catch (Exception e)
            {
                _log.Error("SQM Data Collector: Exception in GetSQMRecord {0}", e);
            }

            return null;

        }

        /// <summary>
        /// Filters, formats and queues one record. Returns ERR_FAIL_INVALID_INPUT_PARAMS for null
        /// and ERR_FAIL_DATA_COLLECTOR_NOT_INITIALIZED before Initialize. A formatting failure
        /// returns ERR_DUPLICATE_RECORD or ERR_FAIL; otherwise the method returns whatever
        /// WriteToDisk returns.
        /// </summary>
        public SQM_ERR_CODE WriteSQMRecord(ISQMRecord sqmRecord)
        {
            SQM_ERR_CODE returnCode = SQM_ERR_CODE.ERR_SUCCESS;

            if (sqmRecord == null)
            {
                _log.Info("SQM Data Collector: Invalid input params");
                return SQM_ERR_CODE.ERR_FAIL_INVALID_INPUT_PARAMS;
            }
            if (_initializationDone == false)
            {
                return SQM_ERR_CODE.ERR_FAIL_DATA_COLLECTOR_NOT_INITIALIZED;
            }

            //pick attribute value pairs from record
            //pass attribute value pairs from record to filter library
            //receive modified attribute value pairs from filter library
            //set the modified attribute value pairs into record

            try
            {
                var sqmRecordAttributesNValue = sqmRecord.GetAttributeValuePairs();
                var modifiedSQMRecordAttributesNValue = new Dictionary<string, SQMAttributeData>();
                var transformedRecordAttributesNValue = new Dictionary<string, SQMAttributeData>();
                
                // ApplyFilters fills both dictionaries passed by ref, and the record then receives
                // both the modified and the transformed sets.
                _sqmFilterHandler.ApplyFilters(sqmRecord.ClassName, sqmRecord.SubClass, sqmRecordAttributesNValue, ref modifiedSQMRecordAttributesNValue, ref transformedRecordAttributesNValue, sqmRecord.LogTransformations);

                sqmRecord.SetAttributeValuePairs(modifiedSQMRecordAttributesNValue, transformedRecordAttributesNValue);

                //format record
                string formattedSQMRecord = string.Empty;
                returnCode = sqmRecord.FormatRecord(ref formattedSQMRecord);
                // ERR_DUPLICATE_RECORD is passed through unchanged. Every other failure, including
                // empty formatted output, becomes ERR_FAIL.
                if (returnCode != SQM_ERR_CODE.ERR_SUCCESS || string.IsNullOrEmpty(formattedSQMRecord))
                {
                    if (returnCode == SQM_ERR_CODE.ERR_DUPLICATE_RECORD)
                    {
                        return returnCode;
                    }
                    else
                    {
                        return SQM_ERR_CODE.ERR_FAIL;
                    }
                }

                //dump formatted record to file
                returnCode = WriteToDisk(sqmRecord.ClassName, sqmRecord.RootElement, formattedSQMRecord);
            }
            catch (Exception e)
            {
                // Exceptions from reading attributes, filtering or formatting are logged at info
                // level and reported as ERR_FAIL.
                _log.Info("SQM Data Collector: Exception in WriteSQMRecord {0}", e);
                return SQM_ERR_CODE.ERR_FAIL;
            }

            return returnCode;
        }

        /// <summary>
        /// Appends one formatted record to a new XML file in the class's queued folder. Exceptions
        /// are logged at info level, and the method still returns the ERR_SUCCESS it started with.
        /// </summary>
        private SQM_ERR_CODE WriteToDisk(string sqmClass, string rootElement, string formattedRecord)
        {
            SQM_ERR_CODE result = SQM_ERR_CODE.ERR_SUCCESS;

            try
            {
                if (!string.IsNullOrEmpty(formattedRecord))
                {
                    _log.Verbose("SQM record :{0}", formattedRecord);
                }
                // Example: class "SQMClient" gives the folder "<queued folder>\SQMClient"; the
                // folder keeps the class name's casing.
                string queuedRecordsDestPath = Path.Combine(SQMRecordsFolderPath, sqmClass);
                // For the client class every file already in its folder is deleted first, so the
                // folder then holds only the file written by this call.
                if (sqmClass.ToLower().Equals("sqmclient"))
                {
                    if (Directory.Exists(queuedRecordsDestPath))
                    {
                        var reportFiles = Directory.GetFiles(queuedRecordsDestPath);
                        foreach (var file in reportFiles)
                        {
                            File.Delete(file);
                        }
                    }
                }
                if (!Directory.Exists(queuedRecordsDestPath))
                    Directory.CreateDirectory(queuedRecordsDestPath);

                // SQMRecordFilename yields a new tick-based name on each read, so this path
                // normally points to a file that does not exist yet.
                queuedRecordsDestPath = Path.Combine(queuedRecordsDestPath, SQMRecordFilename);

                XmlDocument dbDocument = new XmlDocument();
                if (File.Exists(queuedRecordsDestPath))
                {
                    dbDocument.Load(queuedRecordsDestPath);
                }
                else
                {
                    // Default root element used when the record supplies none.
                    if (string.IsNullOrEmpty(rootElement))
                        rootElement = "connectionList";

                    dbDocument.AppendChild(dbDocument.CreateElement(rootElement));
                }

                //load existing db document and append to list
                XmlNode nodeSQMRecords = dbDocument.DocumentElement;

                XmlDocument sqmRecordDocument = new XmlDocument();
                // LoadXml throws on malformed record text; the catch below logs it, and nothing is
                // written.
                sqmRecordDocument.LoadXml(formattedRecord);

                // The record's root is rebuilt in this document from its name and inner XML only,
                // so attributes on that root element are not carried over.
                XmlElement importNode = dbDocument.CreateElement(sqmRecordDocument.DocumentElement.Name);
                importNode.InnerXml = sqmRecordDocument.DocumentElement.InnerXml;
                nodeSQMRecords.AppendChild(importNode);

                //save it back to file
                using (var sw = new StreamWriter(queuedRecordsDestPath))
                {
                    // Set just before Save, so the document is written as-is without added
                    // indentation.
                    dbDocument.PreserveWhitespace = true;
                    dbDocument.Save(sw);
                }
            }
            catch (Exception e)
            {
                _log.Info("SQM Data Collector: Exception in WriteToDisk {0}", e);
            }
            return result;
        }

        /// <summary>
        /// Resolves CommonApplicationData\NGC\SQM\Queued and creates any missing level on every
        /// read.
        /// </summary>
        public string SQMRecordsFolderPath
        {
            get
            {
                var queuedRecordsFolder = "Queued";
                var SQMRootFolder = "SQM";
                var ngcFolder = "NGC";

                var csidlAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var pathSQM = Path.Combine(csidlAppData, ngcFolder);
                pathSQM = Path.Combine(pathSQM, SQMRootFolder);

                if (!Directory.Exists(pathSQM))
                    Directory.CreateDirectory(pathSQM);

                pathSQM = Path.Combine(pathSQM, queuedRecordsFolder);
                if (!Directory.Exists(pathSQM))
                    Directory.CreateDirectory(pathSQM);

                return pathSQM;
            }
        }

        /// <summary>
        /// Returns a bare file name, not a path, such as "sqmdb_638000000000000000.xml" for that
        /// tick count; if a file with that name already exists, the ticks are read a second time.
        /// </summary>
        public string SQMRecordFilename
        {
            get
            {
                var filename = "sqmdb_" + DateTime.Now.Ticks.ToString() + ".xml";

                if (File.Exists(filename))
                {
                    filename = "sqmdb_" + DateTime.Now.Ticks.ToString() + ".xml";
                }
                return filename;
            }
        }

        public SQM_ERR_CODE ReloadSQMDataCollector()
        {
            return SQM_ERR_CODE.ERR_SUCCESS;
        }

    }
}
