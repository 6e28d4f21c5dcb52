/*
 * Connects a profile's XML configuration to the native network assessment library.
 * LoadAssessConfig finds and deserializes NetworkAssessConfig.xml into the serializable types
 * declared here. SetAssessConfig copies those scores and confidence bands into ManagedLibWrapper
 * structs, with the band array in CoTaskMem, and calls native SetConfig. On success it sets
 * _isNetworkAssessEnabled, which AssessNetwork checks before it converts caller parameters and
 * connection history into native structs, calls the library and frees the history array. A
 * separate test path builds the configuration from hard-coded scores and bands and runs
 * AssessNetworkWithConfig.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Globalization;
using sydeTix.Logger;
using sydeTix.EngineDefinitions;

namespace sydeTix.NetworkAssess
{
    /// <summary>
    /// With no XmlRoot attribute, XmlSerializer expects the root element to be named after the
    /// class, NetworkAssessConfig.
    /// </summary>
    [Serializable]
    public class NetworkAssessConfig
    {
        /// <summary>
        /// Reads a ConfidenceLevels element with Level children, each carrying MaxScore, MinScore
        /// and Value attributes. SetConfigLevels turns each one into a native band.
        /// </summary>
        [XmlArray("ConfidenceLevels")]
        [XmlArrayItem("Level")]
        public NetworkAssessConfidenceLevel[] ConfidenceLevels
        {
            get; set;
        }

        [XmlElement("ConfigParams")]
        public NetworkAssessConfigParams ConfigParams
        {
            get; set;
        }

        /// <summary>
        /// This is the Enabled element's Value attribute. SetAssessConfig(string) goes on only when
        /// it equals "yes" in any letter case.
        /// </summary>
        [XmlElement("Enabled")]
        public NetworkAssessConfigEnabled ConfigEnabled
        {
            get; set;
        }
    }

    [Serializable]
    public class NetworkAssessConfidenceLevel
    {
        [XmlAttribute]
        public int MaxScore
        {
            get; set;
        }

        [XmlAttribute]
        public int MinScore
        {
            get; set;
        }

        [XmlAttribute]
        public int Value
        {
            get; set;
        }
    }

    [Serializable]
    public struct NetworkAssessConfigParams
    {
        [XmlElement("WhiteList", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NetworkAssessScoreList WhiteList
        {
            get; set;
        }

        [XmlElement("BlackList", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NetworkAssessScoreList BlackList
        {
            get; set;
        }

        [XmlElement("ClientHistory", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NetworkAssessClientHistory ClientHistory
        {
            get; set;
        }

        [XmlElement("LocationInfo", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NetworkAssessLocationInfo LocationInfo
        {
            get; set;
        }
    }

    [Serializable]
    public struct NetworkAssessClientHistory
    {
        [XmlElement("ConnectionHistory", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NetworkAssessConnectionHistory ConnectionHistory
        {
            get; set;
        }
    }

    /// <summary>
    /// SetConfigParams copies these into the native ConnectionHistory fields, which use different
    /// names: Positive becomes PositiveScore and PFP becomes PfpScore.
    /// </summary>
    [Serializable]
    public struct NetworkAssessConnectionHistory
    {
        [XmlElement("Positive", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NetworkAssessScore Positive
        {
            get; set;
        }

        [XmlElement("Negative", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NetworkAssessScore Negative
        {
            get; set;
        }

        [XmlElement("PFP", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NetworkAssessScore PFP
        {
            get; set;
        }

        [XmlElement("None")]
        public NetworkAssessScore None
        {
            get; set;
        }

        [XmlElement("Unknown", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NetworkAssessScore Unknown
        {
            get; set;
        }
    }

    [Serializable]
    public struct NetworkAssessLocationInfo
    {
        [XmlElement("NetworkAvailable", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public NetworkAssessScoreList NetworkAvailable
        {
            get; set;
        }
    }

    [Serializable]
    public struct NetworkAssessScore
    {
        [XmlAttribute]
        public int Score
        {
            get; set;
        }
    }

    [Serializable]
    public struct NetworkAssessScoreList
    {
        [XmlElement("Yes")]
        public NetworkAssessScore Yes
        {
            get; set;
        }

        [XmlElement("No")]
        public NetworkAssessScore No
        {
            get; set;
        }

        [XmlElement("None")]
        public NetworkAssessScore None
        {
            get; set;
        }
    }

    /// <summary>
    /// Kept as a string instead of a bool, so the XML can say "yes" and SetAssessConfig(string)
    /// compares it without regard to case.
    /// </summary>
    [Serializable]
    public struct NetworkAssessConfigEnabled
    {
        [XmlAttribute]
        public string Value
        {
            get; set;
        }
    }

    public class NetworkAssessHandler
    {
        /// <summary>
        /// Every Info and Error entry from this class goes through this log with the
        /// "NetworkAssess: " prefix.
        /// </summary>
        private readonly IAppLog _log = new AppLog("NetworkAssess: ", true);
        /// <summary>
        /// Caps the history records passed to the native library. With 120 records, SetHistoryParam
        /// sends 90.
        /// </summary>
        private const int MAX_CONNECTION_HISTORY_RECORDS = 90;

        /// <summary>
        /// Only a successful native SetConfig in SetAssessConfig sets this to true, and nothing in
        /// this class sets it back. Until then AssessNetwork returns -1 without calling the
        /// library.
        /// </summary>
        private bool _isNetworkAssessEnabled = false;

        /// <summary>
        /// Looks for the file first in the profile's Custom folder, then in the profile folder,
        /// then beside the executing assembly. Returns true only if deserialization produced an
        /// object. A missing file returns false, and a deserialization error is logged and also
        /// returns false.
        /// </summary>
        public bool LoadAssessConfig(out NetworkAssessConfig assessConfig)
        {
            string configFile = Path.Combine(Path.Combine(galroLor.ActivePath.GetActiveProfilePath(), "Custom"), "NetworkAssessConfig.xml");

            assessConfig = null;

            //check if present in profiles/Custom
            if (!System.IO.File.Exists(configFile))
            {
                //check if present in profiles/SPname
                configFile = Path.Combine(galroLor.ActivePath.GetActiveProfilePath(), "NetworkAssessConfig.xml");
                // The third location is taken without an existence check here. The check at the
                // next step covers all three paths.
                if (!System.IO.File.Exists(configFile))
                {
                    //check if present in engine folder as part of installer
                    configFile = Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "NetworkAssessConfig.xml");
                }
            }

            if (System.IO.File.Exists(configFile))
            {
                XmlDocument doc = galroLor.SecuredXML.ReadXML(configFile, galroLor.SecuredXML.UnSecureOption.None);

                string configParams;
                // The XmlDocument is written back to a string, so XmlSerializer reads the content
                // returned by ReadXML rather than the raw file.
                using(StringWriter sw = new StringWriter())
                {
                    using(XmlTextWriter xw = new XmlTextWriter(sw))
                    {
                        doc.WriteTo(xw);
                        configParams = sw.ToString();
                    }
                }

                // Only deserialization is guarded here. Exceptions from reading or rewriting the
                // document reach the caller, and SetAssessConfig(string) catches and logs them.
                try
                {
                    if (!string.IsNullOrEmpty(configParams))
                    {
                        using (TextReader reader = new StringReader(configParams))
                        {
                            var serializer = new XmlSerializer(typeof(NetworkAssessConfig));

                            assessConfig = (NetworkAssessConfig)serializer.Deserialize(reader);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }

            return (null != assessConfig);
        }

        /// <summary>
        /// Points native logging at logsDir, then builds the interop configuration and calls
        /// SetConfig. The band array passed to the library is CoTaskMem allocated by
        /// SetConfigLevels.
        /// </summary>
        public bool SetAssessConfig(string logsDir, NetworkAssessConfig assessConfig)
        {
            bool success = false;

            ManagedLibWrapper.NativeMethods.SetLogConfig(logsDir, "networkAssessLib.log", "NetworkAssessLib", 2);

            ManagedLibWrapper.NetworkAssessConfig allConfig = new ManagedLibWrapper.NetworkAssessConfig();

            SetConfigParams(assessConfig, ref allConfig.ConfigParams);
            SetConfigLevels(assessConfig,ref allConfig.ConfidenceLevels);

            // A return of 1 enables assessment. Any other value leaves _isNetworkAssessEnabled as
            // it was and returns false.
            if (ManagedLibWrapper.NativeMethods.SetConfig(allConfig) == 1)
            {
                _log.Info("NetworkAssess SetConfig success");
                _isNetworkAssessEnabled = true;
                success = true;
            }
            else
            {
                _log.Info("NetworkAssess SetConfig Fail");
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Loads the XML configuration and applies it only when Enabled is "yes". Every exception
        /// is logged, and the method then returns false.
        /// </summary>
        public bool SetAssessConfig(string logsDir)
        {
            bool success = false;

            try
            {
                NetworkAssessConfig assessConfig;
                if (LoadAssessConfig(out assessConfig) && assessConfig != null)
                {
                    _log.Info("NetworkAssess Enabled = {0}", assessConfig.ConfigEnabled.Value);

                    // For example, "YES" and "Yes" pass. "true" or a missing Enabled attribute
                    // (Value null) makes string.Equals return false, so SetConfig is not called.
                    if (string.Equals(assessConfig.ConfigEnabled.Value, "yes", StringComparison.OrdinalIgnoreCase))
                    {
                        success = SetAssessConfig(logsDir, assessConfig);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return success;
        }

        /// <summary>
        /// Copies score by score because the XML types expose properties with different nesting and
        /// names from the native fields.
        /// </summary>
        private void SetConfigParams(NetworkAssessConfig assessConfig, ref ManagedLibWrapper.NetworkAssessConfigParams allParams)
        {
            allParams.WhiteList.Yes.Score = assessConfig.ConfigParams.WhiteList.Yes.Score;
            allParams.WhiteList.No.Score = assessConfig.ConfigParams.WhiteList.No.Score;
            allParams.WhiteList.None.Score = assessConfig.ConfigParams.WhiteList.None.Score;

            allParams.BlackList.Yes.Score = assessConfig.ConfigParams.BlackList.Yes.Score;
            allParams.BlackList.No.Score = assessConfig.ConfigParams.BlackList.No.Score;
            allParams.BlackList.None.Score = assessConfig.ConfigParams.BlackList.None.Score;

            allParams.ClientHistory.ConnectionHistory.PositiveScore = assessConfig.ConfigParams.ClientHistory.ConnectionHistory.Positive.Score;
            allParams.ClientHistory.ConnectionHistory.PfpScore = assessConfig.ConfigParams.ClientHistory.ConnectionHistory.PFP.Score;
            allParams.ClientHistory.ConnectionHistory.NegativeScore = assessConfig.ConfigParams.ClientHistory.ConnectionHistory.Negative.Score;

            allParams.LocationInfo.NetworkAvailable.Yes.Score = assessConfig.ConfigParams.LocationInfo.NetworkAvailable.Yes.Score;
            allParams.LocationInfo.NetworkAvailable.No.Score = assessConfig.ConfigParams.LocationInfo.NetworkAvailable.No.Score;
            allParams.LocationInfo.NetworkAvailable.None.Score = assessConfig.ConfigParams.LocationInfo.NetworkAvailable.None.Score;
        }

        /// <summary>
        /// Maps each XML Level to a native band, with Value becoming ConfidenceLevel. A null
        /// configuration or a missing ConfidenceLevels element gives an empty array, so NoOfLevels
        /// becomes 0.
        /// </summary>
        private void SetConfigLevels(NetworkAssessConfig assessConfig, ref ManagedLibWrapper.NetworkAssessConfidenceLevels configLevels)
        {
            Func<NetworkAssessConfidenceLevel, ManagedLibWrapper.NetworkAssessConfidenceLevel> func = o => 
            new ManagedLibWrapper.NetworkAssessConfidenceLevel { MaxScore = o.MaxScore, MinScore = o.MinScore, ConfidenceLevel = o.Value };

            ManagedLibWrapper.NetworkAssessConfidenceLevel[] levels = (assessConfig == null || assessConfig.ConfidenceLevels == null)
                ? new ManagedLibWrapper.NetworkAssessConfidenceLevel[] { }
                : assessConfig.ConfidenceLevels.Select(func).ToArray();

            // Writes the new CoTaskMem pointer and the element count straight into the caller's
            // struct fields.
            CopyToNativeArray(levels, out configLevels.Levels, out configLevels.NoOfLevels);
        }

        /// <summary>
        /// Returns -1 when assessment is not enabled, and otherwise the native return code. The
        /// confidence is overwritten only when that code is 1. For example, a response of
        /// MAYBE_SYDETIX sets it to 3; any other code leaves it as passed in.
        /// </summary>
        public int AssessNetwork(NetworkAssessParams assessParams, ref int confidence)
        {
            int retVal = -1;

            if (_isNetworkAssessEnabled)
            {
                ManagedLibWrapper.NetworkAssessParams netAssesParams = new ManagedLibWrapper.NetworkAssessParams();
                SetAssessParams(assessParams, ref netAssesParams);

                ManagedLibWrapper.NetworkAssessResponse netAssessRes = new ManagedLibWrapper.NetworkAssessResponse();

                // The finally block frees the history array even if the native call throws, so the
                // CoTaskMem block lives only for the length of this call.
                try
                {
                    retVal = ManagedLibWrapper.NativeMethods.AssessNetwork(netAssesParams, ref netAssessRes);
                }
                finally
                {
                    // The count is the one CopyToNativeArray stored in the struct, so exactly the
                    // elements that were written are destroyed.
                    FreeNativeArray<ManagedLibWrapper.ConnectionHistoryParam>(netAssesParams.ClientHistory.ConnectionHistoryParams, netAssesParams.ClientHistory.ConnectionHistoryCount);
                }

                if (retVal == 1)
                {
                    _log.Info("Confidence:{0}, Score={1}", netAssessRes.ConfidenceLevel, netAssessRes.Score);
                    confidence = (int)netAssessRes.ConfidenceLevel;
                }
                else
                {
                    _log.Info("Could not determine confidence level");
                }
            }

            return retVal;
        }

        /// <summary>
        /// Converts the caller's parameters into the interop struct. Bools become 1 or 0, and the
        /// connection history is copied into unmanaged memory that AssessNetwork must free.
        /// </summary>
        private void SetAssessParams(NetworkAssessParams assessParams, ref ManagedLibWrapper.NetworkAssessParams managedLibAssessParams)
        {
            managedLibAssessParams.NetworkName = assessParams.NetworkName;
            managedLibAssessParams.DirConfidenceLevel = assessParams.DirConfidenceLevel;
            managedLibAssessParams.WhiteList = assessParams.IsWhitelisted ? 1 : 0;
            managedLibAssessParams.BlackList = assessParams.IsBlacklisted ? 1 : 0;
            managedLibAssessParams.GeocodeInfo = assessParams.GeocodeInfo;

            ManagedLibWrapper.ClientHistoryParams clientHistoryParams = new ManagedLibWrapper.ClientHistoryParams();
            SetHistoryParam(assessParams.ClientHistory,ref clientHistoryParams);

            managedLibAssessParams.ClientHistory = clientHistoryParams;

            // The logged history count is taken after the 90-record cap.
            _log.Info("networkName={0},dirConfidenceLevel={1},whiteList={2},blackList={3},geocodeInfo={4},clientHistory={5}",
                managedLibAssessParams.NetworkName,
                managedLibAssessParams.DirConfidenceLevel,
                managedLibAssessParams.WhiteList,
                managedLibAssessParams.BlackList,
                managedLibAssessParams.GeocodeInfo,
                managedLibAssessParams.ClientHistory.ConnectionHistoryCount
                );
        }

        /// <summary>
        /// Formats each record's ConnectionTime with the invariant culture, so the date string does
        /// not change with the machine's regional settings. The result goes into the 260-character
        /// native buffer.
        /// </summary>
        private void SetHistoryParam(ClientHistoryParams historyParams,ref ManagedLibWrapper.ClientHistoryParams managedHistoryParams)
        {
            int max_conn_history_records = historyParams.ConnectionHistoryCount;

            // For example, 120 records are logged here and cut down to 90.
            if (historyParams.ConnectionHistoryCount > MAX_CONNECTION_HISTORY_RECORDS)
            {
                _log.Info("History Count = {0} using only the recent 90 of them",historyParams.ConnectionHistoryCount);
                max_conn_history_records = MAX_CONNECTION_HISTORY_RECORDS;
            }

            Func<RecentWiFiConnectionHistory, ManagedLibWrapper.ConnectionHistoryParam> func = o =>
            new ManagedLibWrapper.ConnectionHistoryParam
            {
                ConnectionDate = o.ConnectionTime.ToString(CultureInfo.InvariantCulture),
                ConnectionStatus = o.ConnectionStatus,
                ConnectionStatusCode = o.ConnectionStatusCode,
                RtnStatus = o.RTNStatus,
                CredStatus = o.CredStatus
            };

            // Take keeps the first max_conn_history_records items in the sequence's own order.
            // Because Select is lazy, the conversion runs only for those items. A null history
            // list gives an empty array and a count of 0.
            ManagedLibWrapper.ConnectionHistoryParam[] paramArray = (historyParams == null || historyParams.ConnectionHistory == null)
                ? new ManagedLibWrapper.ConnectionHistoryParam[] { }
                : historyParams.ConnectionHistory.Select(func).Take(max_conn_history_records).ToArray();

            CopyToNativeArray(paramArray, out managedHistoryParams.ConnectionHistoryParams, out managedHistoryParams.ConnectionHistoryCount);
        }

        /// <summary>
        /// Allocates size × count bytes of CoTaskMem and marshals each item into consecutive slots,
        /// so three items sit at ptr, ptr+size and ptr+2×size. The caller owns ptr and must release
        /// it with FreeNativeArray using the same T and count.
        /// </summary>
        private static void CopyToNativeArray<T>(T[] items, out IntPtr ptr, out int count)
        {
            // Marshal.SizeOf gives the unmanaged size, which includes inline string buffers such
            // as the 260-character ConnectionDate.
            int size = Marshal.SizeOf(typeof(T));

            count = items.Length;

            ptr = Marshal.AllocCoTaskMem(size * count);

            // The address is computed as a long so the pointer arithmetic also works for 64-bit
            // pointers.
            long address = ptr.ToInt64();

            foreach (T item in items)
            {
                // fDeleteOld is false because the freshly allocated memory holds no earlier
                // structure to release.
                Marshal.StructureToPtr(item, new IntPtr(address), false);

                address += size;
            }
        }

        /// <summary>
        /// Calls DestroyStructure on each element to release memory its marshaled fields may own,
        /// then frees the block itself.
        /// </summary>
        private static void FreeNativeArray<T>(IntPtr ptr, int count)
        {
            int size = Marshal.SizeOf(typeof(T));
            long address = ptr.ToInt64();
            for (int i = 0; i < count; i++)
            {
                Marshal.DestroyStructure(new IntPtr(address), typeof(T));
                address += size;
            }
            Marshal.FreeCoTaskMem(ptr);
        }

        /// <summary>
        /// Runs the hard-coded configuration path. It returns 0 whenever AssessNetworkWithConfig
        /// returns without throwing, and the confidence is set only when the native call succeeds.
        /// </summary>
        public int TestAssess(string[] args, ref int confidence)
        {
            int retVal = -1;

            AssessNetworkWithConfig(args, ref confidence);

            retVal = 0;

            return retVal;
        }

        /// <summary>
        /// These are fixed test scores. Location-info scores keep their default of zero.
        /// </summary>
        private void SetConfigParams(ref ManagedLibWrapper.NetworkAssessConfigParams allParams)
        {
            allParams.WhiteList.Yes.Score = 125;
            allParams.WhiteList.No.Score = 0;
            allParams.WhiteList.None.Score = 0;

            allParams.BlackList.Yes.Score = -125;
            allParams.BlackList.No.Score = 0;
            allParams.BlackList.None.Score = 0;

            allParams.ClientHistory.ConnectionHistory.PositiveScore = 125;
            allParams.ClientHistory.ConnectionHistory.PfpScore = -125;
            allParams.ClientHistory.ConnectionHistory.NegativeScore = -75;
        }

        /// <summary>
        /// Fixed test bands, contiguous from -9999 to 9999; for example a score of 120 falls in
        /// 100..149 and maps to MAYBE_SYDETIX.
        /// </summary>
        private void SetConfigLevels(ref ManagedLibWrapper.NetworkAssessConfidenceLevels configLevels)
        {
            int numLevels = 6;
            ManagedLibWrapper.NetworkAssessConfidenceLevel[] levels = new ManagedLibWrapper.NetworkAssessConfidenceLevel[numLevels];

            levels[0].MaxScore = -1;
            levels[0].MinScore = -9999;
            levels[0].ConfidenceLevel = (int)ManagedLibWrapper.CONFIDENCELEVEL.NOT_AN_SYDETIX;

            levels[1].MaxScore = 24;
            levels[1].MinScore = 0;
            levels[1].ConfidenceLevel = (int)ManagedLibWrapper.CONFIDENCELEVEL.UNLIKELY_SYDETIX;

            levels[2].MaxScore = 99;
            levels[2].MinScore = 25;
            levels[2].ConfidenceLevel = (int)ManagedLibWrapper.CONFIDENCELEVEL.UNKNOWN_SYDETIX;

            levels[3].MaxScore = 149;
            levels[3].MinScore = 100;
            levels[3].ConfidenceLevel = (int)ManagedLibWrapper.CONFIDENCELEVEL.MAYBE_SYDETIX;

            levels[4].MaxScore = 174;
            levels[4].MinScore = 150;
            levels[4].ConfidenceLevel = (int)ManagedLibWrapper.CONFIDENCELEVEL.PROBABLE_SYDETIX;

            levels[5].MaxScore = 9999;
            levels[5].MinScore = 175;
            levels[5].ConfidenceLevel = (int)ManagedLibWrapper.CONFIDENCELEVEL.YES_SYDETIX;

            CopyToNativeArray(levels, out configLevels.Levels, out configLevels.NoOfLevels);
        }

        private void SetAssessParamsTest(string[] args, ref ManagedLibWrapper.NetworkAssessParams netAssesParams)
        {

            // These defaults are used unless exactly five arguments are given.
            int dirConfLevel = 100;
            int whiteList = 1;
            int blackList = 0;
            int geoCodeInfo = 0;

            // For example, the arguments "150 0 1 2 7" give dirConfLevel 150, whiteList 0,
            // blackList 1 and geoCodeInfo 2. Convert.ToInt32 throws on text that is not a number.
            if (args.Length == 5)
            {
                dirConfLevel = Convert.ToInt32(args[0]);
                whiteList = Convert.ToInt32(args[1]);
                blackList = Convert.ToInt32(args[2]);
                geoCodeInfo = Convert.ToInt32(args[3]);
                Convert.ToInt32(args[4]);
            }

            netAssesParams.NetworkName = "iRoam";
            netAssesParams.DirConfidenceLevel = dirConfLevel;
            netAssesParams.WhiteList = whiteList;
            netAssesParams.BlackList = blackList;
            netAssesParams.GeocodeInfo = geoCodeInfo;

            ManagedLibWrapper.ClientHistoryParams clientHistoryParams = new ManagedLibWrapper.ClientHistoryParams();

            SetHistoryParamTest(args, ref clientHistoryParams);

            netAssesParams.ClientHistory = clientHistoryParams;
        }

        /// <summary>
        /// Builds three fixed history records, each with ConnectionStatus 0 and the other numeric
        /// fields left at 0.
        /// </summary>
        private void SetHistoryParamTest(string[] args, ref ManagedLibWrapper.ClientHistoryParams historyParams)
        {
            int histCount = 3;
            ManagedLibWrapper.ConnectionHistoryParam[] paramArray = new ManagedLibWrapper.ConnectionHistoryParam[histCount];
            paramArray[0].ConnectionDate = "2013-12-10";
            paramArray[0].ConnectionStatus = 0;
               
            paramArray[1].ConnectionDate = "2012-11-10";
            paramArray[1].ConnectionStatus = 0;

            paramArray[2].ConnectionDate = "2011-10-10";
            paramArray[2].ConnectionStatus = 0;

            CopyToNativeArray(paramArray, out historyParams.ConnectionHistoryParams, out historyParams.ConnectionHistoryCount);
        }


        /// <summary>
        /// Passes the configuration with the call instead of through SetConfig, so this path does
        /// not depend on _isNetworkAssessEnabled.
        /// </summary>
        private void AssessNetworkWithConfig(string[] args, ref int confidence)
        {
            // %ProgramData% is expanded from the process environment.
            string logsDir = Environment.ExpandEnvironmentVariables(@"%ProgramData%\ngc\Logs\");
            ManagedLibWrapper.NativeMethods.SetLogConfigEx();

            ManagedLibWrapper.NativeMethods.SetLogConfig(logsDir, "networkAssessLib.txt", "NetworkAssessLib", 2);

            ManagedLibWrapper.NetworkAssessConfigParams allParams = new ManagedLibWrapper.NetworkAssessConfigParams();

            SetConfigParams(ref allParams);

            ManagedLibWrapper.NetworkAssessConfidenceLevels configLevels = new ManagedLibWrapper.NetworkAssessConfidenceLevels();
            SetConfigLevels(ref configLevels);

            ManagedLibWrapper.NetworkAssessConfig config = new ManagedLibWrapper.NetworkAssessConfig();
            config.Enabled = true;
            config.ConfigParams = allParams;
            config.ConfidenceLevels = configLevels; 

            ManagedLibWrapper.NetworkAssessParams netAssesParams = new ManagedLibWrapper.NetworkAssessParams();

            SetAssessParamsTest(args, ref netAssesParams);

            ManagedLibWrapper.NetworkAssessResponse netAssessRes = new ManagedLibWrapper.NetworkAssessResponse();

            // The confidence is written only when the native return code is 1.
            if (ManagedLibWrapper.NativeMethods.AssessNetworkWithConfig(config, netAssesParams, ref netAssessRes) == 1)
            {
                confidence = (int)netAssessRes.ConfidenceLevel;
            }
        }

        /// <summary>
        /// Follows the same order as the main path: SetConfig first, then AssessNetwork, returning
        /// early if SetConfig does not return 1.
        /// </summary>
        private void SetConfigAndThenAssess(string[] args)
        {
            ManagedLibWrapper.NetworkAssessConfigParams allParams = new ManagedLibWrapper.NetworkAssessConfigParams();

            SetConfigParams(ref allParams);

            ManagedLibWrapper.NetworkAssessConfidenceLevels configLevels = new ManagedLibWrapper.NetworkAssessConfidenceLevels();
            SetConfigLevels(ref configLevels);

            if (ManagedLibWrapper.NativeMethods.SetConfig(new ManagedLibWrapper.NetworkAssessConfig { Enabled = true, ConfigParams = allParams, ConfidenceLevels = configLevels}) != 1)
            {
                return;
            }

            ManagedLibWrapper.NetworkAssessParams netAssesParams = new ManagedLibWrapper.NetworkAssessParams();

            SetAssessParamsTest(args, ref netAssesParams);
            
            ManagedLibWrapper.NetworkAssessResponse netAssessRes = new ManagedLibWrapper.NetworkAssessResponse();
            ManagedLibWrapper.NativeMethods.AssessNetwork(netAssesParams, ref netAssessRes);
        }
    }
}
