/*
 * Builds a WiFi diagnostic SQM record whose payload is a JSON document. The public entry takes an
 * SSID, samples grouped by connection state and the list of visible networks. PrepareWiFiDetails
 * maps them onto the DataContract classes at the end of the file (DiagDetails holding WifiDetails,
 * which holds per-stage WifiConnectionParam values, session samples and Ssid lists) and serializes
 * them. CreateWifiDetailsDiagRecord then fetches a record of class WifiDiag, sub-class
 * wifidetails, from SQMDataCollector, sets identity attributes and the JSON, and writes it.
 * WifiDetailDiagParam is the input sample type; the DataContract classes give the output shape.
 */
#region
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using sydeTix.BasicStructs;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.SQM.DataCollector;
using sydeTix.SQM.SQMRecord;
using sydeTix.SensitiveDataStore;
using System.Security;
using sydeTix.galroLor;
using sydeTix.NetworkStructs;
#endregion

namespace sydeTix.SQM.SQMRecorder
{
    /// <summary>
    /// One sample taken at a connection stage. TimeStamp is written out as its decimal string and
    /// the other fields are copied unchanged. OpenMobileNetworkList is read only for samples in the
    /// Connected state.
    /// </summary>
    public class WifiDetailDiagParam
    {
        public long TimeStamp { get; set; }
        public string Speed { get; set; }
        public string BSSID { get; set; }
        public string SignalStrength { get; set; }
        public string Frequency { get; set; }
        public List<OpenMobileNetwork> OpenMobileNetworkList { get; set; }
    }

    /// <summary>
    /// SQM Helper for WiFi details Diagnosis
    /// </summary>
    public class SQMWiFiDetailsDiagHelper : SQMAbstractHelper
    {
        #region members
        /// <summary>
        /// Static, so shared by all instances. It records the verbose JSON dump, errors and
        /// record-creation exceptions, and is passed to JsonSerializer.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("", true);

        private const string SqmRecordClass = "WifiDiag";  //Major Tag exposed to Cloud

        /// <summary>
        /// SqmSubClass serves twice: as the record's sub-class and as the attribute name that
        /// carries the JSON payload.
        /// </summary>
        private const string SqmSubClass = "wifidetails";   //Sub tag under WifiDiag 
        #endregion

        #region Method responsible to interact with SQM Data Collector
        /// <summary>
        /// Method to create WiFi Details Diagnosis SQM record
        /// </summary>
        /// <returns></returns>
        private bool CreateWifiDetailsDiagRecord(string diagDetails)
        {
            try
            {
                ISQMRecord sqmRecord = SQMDataCollector.Instance.GetSQMRecord(SqmRecordClass, SqmSubClass);

                // A null record from the collector ends the method with false and nothing is
                // written.
                if (sqmRecord != null)
                {
                    //Use the install id as clientID when the dialer id is not populated
                    string clientId = USID.Instance.GetDialerId();
                    // When the dialer id still equals USID.DEFAULT_ID, the install id from the
                    // base class is reported instead, so extAttr2 carries one or the other.
                    if (clientId == USID.DEFAULT_ID)
                    {
                        clientId = GetInstallID();
                    }

                    sqmRecord.SetAttribute("extAttr1", GetProfileIDVersion());

                    sqmRecord.SetAttribute("extAttr2", SecurityElement.Escape(clientId));
                    
                    // The current session id is stored without escaping, unlike the client id.
                    string sessionId = USID.Instance.GetCurrentSessionID();
                    sqmRecord.SetAttribute("extAttr3", sessionId);

                    // The JSON string is stored under the attribute named by SqmSubClass.
                    sqmRecord.SetAttribute(SqmSubClass, diagDetails);

                    SQMDataCollector.Instance.WriteSQMRecord(sqmRecord);

                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // Exceptions here are logged at Info level and turned into false. The caller's own
                // catch only sees errors raised while building the JSON.
                _log.Info("DiagHelper, Exception while creating diag record :{0}", e);
                return false;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Public entry: the JSON is built first, then written. Any exception from
        /// PrepareWiFiDetails is logged as an error and false is returned without fetching a
        /// record. A null sessionDataList or availableNetworks is allowed and leaves the matching
        /// parts empty.
        /// </summary>
        public bool SQMCreateWiFiDetailsDiagRecord(string ssid, Dictionary<ConnectionState, List<WifiDetailDiagParam>> sessionDataList, List<OpenMobileNetwork> availableNetworks)
        {
            bool result = false;
            try
            {
                string diagDetails = PrepareWiFiDetails(ssid, sessionDataList, availableNetworks);
                _log.Verbose("DiagDetails: {0}", diagDetails);
                result = CreateWifiDetailsDiagRecord(diagDetails);
            }
            catch (Exception ex)
            {
                _log.Error("Diag Details helper: {0}", ex);
            }
            return result;
        }
        #endregion

        #region Private Methods
        private String PrepareWiFiDetails(string ssid, Dictionary<ConnectionState, List<WifiDetailDiagParam>> sessionDataList, List<OpenMobileNetwork> availableNetworks)
        {
            DiagDetails diagDetails = new DiagDetails();

            // Each stage stays null unless its state key carries at least one sample, so a stage
            // with no samples has no value to serialize.
            WifiConnectionParam associateParam = null;
            WifiConnectionParam amIOnParam = null;
            WifiConnectionParam loginParam = null;
            WifiConnectionParam disassociateParam = null;
            List<WifiConnectionSessionParam> sessions = null;
            
            if (sessionDataList != null)
            {
                // Dictionary keys are unique, so each case runs at most once. Keys for any other
                // ConnectionState fall through the switch and are ignored.
                foreach (var keyValue in sessionDataList)
                {
                    var list = keyValue.Value;
                    switch (keyValue.Key)
                    {
                        //Link connected (associated)
                        case ConnectionState.LinkConnected:
                            // Only the first sample of the list describes the stage. For example,
                            // three LinkConnected samples stamped 100, 200 and 300 give
                            // associate.time "100", and the rest are dropped. Disconnected,
                            // CheckingAmIOn and Authenticating follow the same rule.
                            if (list != null && list.Count > 0)
                            {
                                associateParam = new WifiConnectionParam();
                                associateParam.BSSID = list[0].BSSID;
                                associateParam.Frequency = list[0].Frequency;
                                associateParam.SignalStrength = list[0].SignalStrength;
                                associateParam.Spd = list[0].Speed;
                                associateParam.Time = list[0].TimeStamp.ToString();
                            }
                            break;
                        //Disassociate: the closing sample
                        case ConnectionState.Disconnected:
                            if (list != null && list.Count > 0)
                            {
                                disassociateParam = new WifiConnectionParam();
                                disassociateParam.BSSID = list[0].BSSID;
                                disassociateParam.Frequency = list[0].Frequency;
                                disassociateParam.SignalStrength = list[0].SignalStrength;
                                disassociateParam.Spd = list[0].Speed;
                                disassociateParam.Time = list[0].TimeStamp.ToString();
                            }
                            break;
                        //Session details, sampled while connected
                        case ConnectionState.Connected:
                            if (list != null && list.Count > 0)
                            {
                                // Connected keeps every sample, in list order, each with its own
                                // list of visible SSIDs.
                                sessions = new List<WifiConnectionSessionParam>();
                                PrepareSessionObject(sessions, list);
                            }
                            break;
                        //Checking AmIOn  --> AmIOnParam
                        case ConnectionState.CheckingAmIOn:
                            if (list != null && list.Count > 0)
                            {
                                amIOnParam = new WifiConnectionParam();
                                amIOnParam.BSSID = list[0].BSSID;
                                amIOnParam.Frequency = list[0].Frequency;
                                amIOnParam.SignalStrength = list[0].SignalStrength;
                                amIOnParam.Spd = list[0].Speed;
                                amIOnParam.Time = list[0].TimeStamp.ToString();
                            }
                            break;
                        //Authenticating  --> LoginParam
                        case ConnectionState.Authenticating:
                            if (list != null && list.Count > 0)
                            {
                                loginParam = new WifiConnectionParam();
                                loginParam.BSSID = list[0].BSSID;
                                loginParam.Frequency = list[0].Frequency;
                                loginParam.SignalStrength = list[0].SignalStrength;
                                loginParam.Spd = list[0].Speed;
                                loginParam.Time = list[0].TimeStamp.ToString();
                            }
                            break;
                  }
                }
            }

            // The top-level Ssids list comes from availableNetworks and is separate from the
            // per-session lists.
            diagDetails.WifiDetails = new WifiDetails() { Ssid = ssid, Sessions = sessions, Associate = associateParam, 
                                   AmIOn = amIOnParam, Login = loginParam, Disassociate = disassociateParam, Ssids = GetSsidList(availableNetworks)  };

            // The output shape and key names come from the DataContract classes below.
            JsonSerializer serailizer = new JsonSerializer(_log);
            return serailizer.SerializeToJsonString(diagDetails);

        }

        /// <summary>
        /// Returns null for a null or empty input, but an empty list when networks exist and none
        /// pass the filter. Only WiFi entries with a non-empty DirID are kept. For example, a
        /// cellular entry, a WiFi entry with an empty DirID and a WiFi entry with a DirID yield one
        /// Ssid.
        /// </summary>
        private List<Ssid> GetSsidList(List<OpenMobileNetwork> availableNetworks)
        {
            List<Ssid> ssidParamList = null;
            if (availableNetworks != null && availableNetworks.Count > 0)
            {
                ssidParamList = new List<Ssid>();
                var wifiNetworks = availableNetworks.Where(o => o.Network.MediaType == Constants.EnumMediaType.WiFi && !string.IsNullOrEmpty(o.DirID));
                foreach (var cm in wifiNetworks)
                {
                    // The MediaType filter is what makes this cast hold: Network must be a
                    // WiFiNetwork whenever MediaType is WiFi.
                    var wifiNetwork = (WiFiNetwork)cm.Network;
                    ssidParamList.Add(
                        new Ssid()
                        {
                            NetworkName = wifiNetwork.NetworkName,
                            SignalStrength = wifiNetwork.SignalRSSI,
                            Security = SQMNetworkSecurity.GetSecurityMode(wifiNetwork.SecurityType)
                        });
                }
            }
            return ssidParamList;
        }

        /// <summary>
        /// Appends to the caller's list rather than returning a new one, adding one
        /// WifiConnectionSessionParam per sample.
        /// </summary>
        private void PrepareSessionObject(List<WifiConnectionSessionParam> wifiConnectionSessions, List<WifiDetailDiagParam> wifiparams)
        {
            foreach (var p in wifiparams)
            {
                wifiConnectionSessions.Add(new WifiConnectionSessionParam()
                {
                    Time = p.TimeStamp.ToString(),
                    BSSID = p.BSSID,
                    Frequency = p.Frequency,
                    SignalStrength = p.SignalStrength,
                    Spd = p.Speed,
                    SsidList = GetSsidList(p.OpenMobileNetworkList)
                });
            }
        }
        #endregion
    }

    /// <summary>
    /// DataMember names are the short JSON keys. EmitDefaultValue = false tells a data-contract
    /// serializer to leave out members holding their default value. A null string or list is
    /// dropped, and so is a SignalStrength of 0 for this int field.
    /// </summary>
    [DataContract]
    public class Ssid
    {
        [DataMember(Name = "sec", EmitDefaultValue = false)]
        public string Security { get; set; }

        [DataMember(Name = "sig", EmitDefaultValue = false)]
        public int SignalStrength { get; set; }

        [DataMember(Name = "nm", EmitDefaultValue = false)]
        public string NetworkName { get; set; }
    }

    /// <summary>
    /// Shape shared by the four single-sample stages. All fields are strings, so only nulls fall
    /// under EmitDefaultValue.
    /// </summary>
    [DataContract]
    public class WifiConnectionParam
    {
        [DataMember(Name = "time", EmitDefaultValue = false)]
        public String Time { get; set; }

        [DataMember(Name = "spd", EmitDefaultValue = false)]
        public String Spd { get; set; }

        [DataMember(Name = "bss", EmitDefaultValue = false)]
        public String BSSID { get; set; }

        [DataMember(Name = "sig", EmitDefaultValue = false)]
        public String SignalStrength { get; set; }

        [DataMember(Name = "freq", EmitDefaultValue = false)]
        public String Frequency { get; set; }
    }

    /// <summary>
    /// Adds the SSID list seen with a Connected sample to the stage fields it inherits.
    /// </summary>
    [DataContract]
    public class WifiConnectionSessionParam : WifiConnectionParam
    {
        [DataMember(Name = "ssidList", EmitDefaultValue = false)]
        public List<Ssid> SsidList { get; set; }
    }

    /// <summary>
    /// Each stage property is filled from one ConnectionState in PrepareWiFiDetails: LinkConnected
    /// to Associate, CheckingAmIOn to AmIOn, Authenticating to Login, Connected to Sessions and
    /// Disconnected to Disassociate.
    /// </summary>
    [DataContract]
    public class WifiDetails
    {
        [DataMember(Name = "ssid", EmitDefaultValue = false)]
        public String Ssid { get; set; }

        [DataMember(Name = "associate", EmitDefaultValue = false)]
        public WifiConnectionParam Associate { get; set; }
        [DataMember(Name = "am-i-on", EmitDefaultValue = false)]
        public WifiConnectionParam AmIOn { get; set; }
        [DataMember(Name = "login", EmitDefaultValue = false)]
        public WifiConnectionParam Login { get; set; }
        [DataMember(Name = "session", EmitDefaultValue = false)]
        public List<WifiConnectionSessionParam> Sessions { get; set; }
        [DataMember(Name = "disassociate", EmitDefaultValue = false)]
        public WifiConnectionParam Disassociate { get; set; }

        [DataMember(Name = "ssids", EmitDefaultValue = false)]
        public List<Ssid> Ssids { get; set; }
    }

    /// <summary>
    /// Root object of the payload; its single key wraps WifiDetails.
    /// </summary>
    [DataContract]
    public class DiagDetails
    {
        [DataMember(Name = "wifidetails", EmitDefaultValue = false)]
        public WifiDetails WifiDetails { get; set; }
    }
}
