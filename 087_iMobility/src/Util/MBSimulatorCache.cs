namespace iMobility.Util
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Xml;
    using sydeTix.BasicStructs;
    using sydeTix.ClientDefinitions;
    using sydeTix.Constants;

    /// <summary>
    /// Mobility Simulator Configuration Cache.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Namespace = "http://sydeTix.MobilityService")]
    internal class MBSimulatorCache
    {
        private const string CacheFileName = "MBSimulatorCache.xml";

        /// <summary>
        /// Field initializers run only through this constructor, not when an instance is read from
        /// the cache file.
        /// </summary>
        public MBSimulatorCache()
        {
            //Do Nothing
        }

        /// <summary>
        /// Gets or sets if the SIM and the PIN information is saved
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool IsSIMPINSaved;

        /// <summary>
        /// Gets or sets if the SIM supports PIN locking
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool SupportsPinLock = true;

        /// <summary>
        /// Gets or sets if the SIM is PIN-locked
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool IsLockEnabled = true;

        /// <summary>
        /// Gets or sets the SIM State of the Card
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public EnumSIMState SIMState = EnumSIMState.Locked;

        /// <summary>
        /// Gets or sets the number of failed pin attempts
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int NumFailures;

        /// <summary>
        /// Gets or sets the PIN for the card
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string PIN = "1111";

        /// <summary>
        /// Gets or sets the PUK of the card
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string PUK = "00000000";

        /// <summary>
        /// Gets or sets the MEP Operator String
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string MEP = "1234567890";

        /// <summary>
        /// Gets or sets the SaveSIMPIN support
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool IsSaveSIMPINAllowed = true;

        /// <summary>
        /// Gets or sets the current Bearer Type 
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public EnumBearerType BearerType;

        /// <summary>
        /// Gets or sets the current Band Type
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public EnumBandType BandType = EnumBandType.RADIOBAND_All_Bands;

        /// <summary>
        /// Gets or sets current Scan Mode
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public EnumMBNetworkScanMode ScanMode;

        /// <summary>
        /// Gets or sets the current network
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string NetworkNumber = "1";

        /// <summary>
        /// Gets or sets if the Bearer Type is supported
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool IsBearerSelectionSupported = true;

        /// <summary>
        /// Gets or sets if the Band Selection is supported
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool IsBandSelectionSupported = true;

        /// <summary>
        /// Gets or sets if the Network Scan is supported
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool IsNetworkScanSupported = true;

        /// <summary>
        /// Gets or sets if the Apn Edit is allowed
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool IsApnEditAllowed = true;

        /// <summary>
        /// Gets or sets the list of networks
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public List<MBNetworkScanInfo> Networks = new List<MBNetworkScanInfo>
        {
            new MBNetworkScanInfo("MB Simulator 1", "1", EnumMBNetworkRoamingType.Home),
            new MBNetworkScanInfo("MB Simulator 2", "2", EnumMBNetworkRoamingType.PreferredRoaming),
            new MBNetworkScanInfo("MB Simulator 3", "3", EnumMBNetworkRoamingType.PreferredRoaming),
            new MBNetworkScanInfo("MB Simulator 4", "4", EnumMBNetworkRoamingType.Roaming),
        };

        /// <summary>
        /// Starts as four null entries, so code reading this list must expect null items.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public List<CApnInfo> ApnInfo = new List<CApnInfo>
        {
            null, null, null, null
        };

        /// <summary>
        /// Gets or sets if the Radio control is supported
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool IsRadioControlSupported = true;

        /// <summary>
        /// Gets or sets the Hardware Radio state
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public EnumRadioState HardwareRadioState = EnumRadioState.Off;

        /// <summary>
        /// Gets or sets the Software Radio mode
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public EnumRadioState SoftwareRadioState = EnumRadioState.Off;

        /// <summary>
        /// Gets or sets if SMS is Enabled or Disabled
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool IsSMSEnabled = true;

        /// <summary>
        /// Gets or sets if the SMS is supported
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool IsSMSCapable = true;

        /// <summary>
        /// Gets or sets the list of read sms
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ObservableCollection<CSMSContent> ReadSMSList = new ObservableCollection<CSMSContent>();

        /// <summary>
        /// Gets or sets the list of sent sms
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ObservableCollection<CSMSContent> SentSMSList = new ObservableCollection<CSMSContent>();

        /// <summary>
        /// Gets the relative or absolute path to the file that contains the serialized MBSimulatorCache.
        /// </summary>
        private static string _cacheFilePath;
        [System.Xml.Serialization.XmlIgnore]
        private static string CacheFilePath
        {
            get
            {
                // The path is worked out once per process and reused, so the folder check and
                // creation run only on the first access.
                if (_cacheFilePath == null)
                {
                    // The bare file name is assigned first, so if the folder still does not exist
                    // afterwards, the file is read and written relative to the current directory.
                    _cacheFilePath = CacheFileName;
                    string appDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"sydeTix\smscache");
                    if (!Directory.Exists(appDataDir))
                    {
                        Directory.CreateDirectory(appDataDir);
                    }

                    // check paths again to ensure that above operations went well
                    if (Directory.Exists(appDataDir))
                    {
                        _cacheFilePath = Path.Combine(appDataDir, CacheFileName);
                    }
                }

                return _cacheFilePath;
            }
        }

        /// <summary>
        /// Saves the cache to disk.
        /// </summary>
        internal void Save()
        {
            // Unless the PIN is saved, an unlocked SIM is stored as locked again with its failure
            // count cleared, so the next load asks for the PIN. Nothing changes when PIN locking
            // is unsupported.
            if (!IsSIMPINSaved && SupportsPinLock && SIMState == EnumSIMState.Unlocked)
            {
                SIMState = EnumSIMState.Locked;
                NumFailures = 0;
            }

            XmlWriterSettings cachedResxFileSettings = new XmlWriterSettings();
            cachedResxFileSettings.Indent = true;

            // Any existing file is replaced. Unlike Load, errors while writing are not caught here
            // and reach the caller.
            using (XmlWriter xw = XmlWriter.Create(CacheFilePath, cachedResxFileSettings))
            {
                new System.Runtime.Serialization.DataContractSerializer(typeof(MBSimulatorCache)).WriteObject(xw, this);
            }            
        }

        /// <summary>
        /// Loads the cache from disk or creates a default one if the file is missing or corrupted.
        /// </summary>
        internal static MBSimulatorCache Load()
        {
            MBSimulatorCache cache = null;

            // Reading CacheFilePath may create the folder even when only loading.
            if(File.Exists(CacheFilePath))
            {
                try
                {
                    XmlReaderSettings cacheSettings = new XmlReaderSettings();
                    // Character checking is turned off so a file holding characters outside the
                    // XML range still loads instead of falling back to defaults.
                    cacheSettings.CheckCharacters = false;

                    using (XmlReader xr = XmlReader.Create(CacheFilePath, cacheSettings))
                    {
                        // DataContractSerializer builds the object without running the constructor
                        // or field initializers, so any member absent from an older file comes
                        // back as false, zero or null, not as the defaults declared above.
                        cache = (MBSimulatorCache)new System.Runtime.Serialization.DataContractSerializer(typeof(MBSimulatorCache)).ReadObject(xr);
                    }
                }
                catch (Exception)
                {
                    //do nothing
                }
            }

            // A missing file, a parse failure or an unreadable file all yield a fresh instance
            // with every declared default applied.
            return cache ?? new MBSimulatorCache();
        }
    }
}
