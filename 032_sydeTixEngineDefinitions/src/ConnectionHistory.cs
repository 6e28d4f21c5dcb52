/*
 * Defines connection history records, event arguments and parameter bags used by the engine. A
 * ConnectionHistory base holds timing and byte counters, and each media-specific subclass stamps
 * its Media value in its constructor and adds its own identifiers. The event argument classes
 * derive from AbstractTransactionEvent and carry connection quality, connectivity and dial status
 * data. CookieInfo supplies a comparer keyed on process ID, and the DataContract types shape an
 * FHIS diagnostic record for serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.EngineDefinitions
{
    /// <summary>
    /// TotalBytesSentRecvd is stored on its own and not computed from BytesSent and BytesRecvd, so
    /// whoever fills them must keep the three consistent; EndTime is nullable, so a record can be
    /// created without one.
    /// </summary>
    public class ConnectionHistory
    {
        public EnumMediaType Media { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public long BytesSent { get; set; }
        public long BytesRecvd { get; set; }
        public long TotalBytesSentRecvd { get; set; }
    }

    public class MBConnectionHistory : ConnectionHistory
    {
        /// <summary>
        /// Media has a public setter, so the value stamped here can still be overwritten after
        /// construction; the same holds for the other subclasses.
        /// </summary>
        public MBConnectionHistory()
        {
            Media = EnumMediaType.MobileData;
        }

        public string APN { get; set; }
        public string NetworkName { get; set; }

    }

    public class WifiConnectionHistory : ConnectionHistory
    {
        public WifiConnectionHistory()
        {
            Media = EnumMediaType.WiFi;
        }
        public string SSID { get; set; }
        public string AccessPointMAC { get; set; }
    }


    public class EnetConnectionHistory : ConnectionHistory
    {
        public EnetConnectionHistory()
        {
            Media = EnumMediaType.Ethernet;
        }

        public string Domain { get; set; }
        public string NetworkName { get; set; }
    }

    public class DSLConnectionHistory : ConnectionHistory
    {
        public DSLConnectionHistory()
        {
            Media = EnumMediaType.DSL;
        }

        public string ServiceName { get; set; }
    }

    /// <summary>
    /// Stands apart from ConnectionHistory: it has no Media or byte counters, and its status fields
    /// are raw integers rather than enums.
    /// </summary>
    public class RecentWiFiConnectionHistory
    {
        public DateTime ConnectionTime { get; set; }
        public string SSID { get; set; }
        public string AccessPointMAC { get; set; }
        public int ConnectionStatus { get; set; }
        public int ConnectionStatusCode { get; set; }
        public int RTNStatus { get; set; }
        public int CredStatus { get; set; }
    }

    public class ConnectionQualityEventArg : sydeTix.EventDispatchAndSink.AbstractTransactionEvent, IBaseEventArg
    {

        /// <summary>
        /// The id goes to the AbstractTransactionEvent base, and every other argument is stored
        /// once; all properties have private setters, so the object cannot change after
        /// construction. Rates, latency and packet loss are nullable, so a test can report only the
        /// figures it obtained.
        /// </summary>
        public ConnectionQualityEventArg(int id, DateTime timeStamp, sydeTix.Constants.EnumConnectionQualityTestStatus testStatus, Nullable<long> downloadRate, Nullable<long> uploadRate, Nullable<long> latency, Nullable<double> packetLoss, sydeTix.Constants.EnumConnectionQuality cq, bool email, bool webBrowsing, bool voice, bool video):base(id)
        {
            this.TimeStamp = timeStamp;
            this.TestStatus = testStatus;
            this.DownloadDataRate = downloadRate;
            this.UploadDataRate = uploadRate;
            this.Latency = latency;
            this.PacketLoss = packetLoss;
            this.ConnectionQuality = cq;
            this.Email = email;
            this.WebBrowsing = webBrowsing;
            this.Voice = voice;
            this.Video = video;
        }

        public DateTime TimeStamp { get; private set; }

        public sydeTix.Constants.EnumConnectionQualityTestStatus TestStatus { get; private set; }

        public Nullable<long> DownloadDataRate { get; private set; }
        public Nullable<long> UploadDataRate { get; private set; }
        public Nullable<long> Latency { get; private set; }
        public Nullable<double> PacketLoss { get; private set; }

        public sydeTix.Constants.EnumConnectionQuality ConnectionQuality { get; private set; }
        public bool Email { get; private set; }
        public bool WebBrowsing { get; private set; }
        public bool Voice { get; private set; }
        public bool Video { get; private set; }

    }

    public class ConnectivityEventArg : sydeTix.EventDispatchAndSink.AbstractTransactionEvent, IBaseEventArg
    {
        /// <summary>
        /// The networks list is stored by reference, not copied, so later changes to the caller's
        /// list show up in this event.
        /// </summary>
        public ConnectivityEventArg(sydeTix.BasicStructs.ActiveNetworks activeNetworks, List<OpenMobileNetwork> availableNetworks, DateTime timeStamp, int id)
            : base(id)
        {
            this.ActiveNetworks = activeNetworks;
            this.AvailableNetworks = availableNetworks;
            this.TimeStamp = timeStamp;
        }
        public sydeTix.BasicStructs.ActiveNetworks ActiveNetworks { get; set; }
        public List<OpenMobileNetwork> AvailableNetworks { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public class DialConnectionStatusEventArg : sydeTix.EventDispatchAndSink.AbstractTransactionEvent, IBaseEventArg
    {
        public DialInfo.ConnectionCallbackData DialConnectionData { get; set; }
        public override string Name
        {
            get
            {
                // Returns the runtime type name, so a subclass reports its own name.
                return base.GetType().Name;
            }
        }
    }

    [Serializable]
    public class CookieInfo
    {
        public int ClientProcessID { get; set; }
        public byte[] Cookie { get; set; }
        public string ServicePublicKey { get; set; }
        public string CurrentUserAppDataPath { get; set; }

        /// <summary>
        /// Two CookieInfo values are equal when their ClientProcessID matches, whatever their
        /// Cookie bytes or ServicePublicKey; for example two entries for process 42 collapse to one
        /// in a HashSet built with this comparer. Neither argument is null-checked.
        /// </summary>
        public class EqualityComparer : System.Collections.Generic.IEqualityComparer<CookieInfo>
        {
            public bool Equals(CookieInfo x, CookieInfo y)
            {
                return x.ClientProcessID == y.ClientProcessID;
            }

            public int GetHashCode(CookieInfo obj)
            {
                return obj.ClientProcessID.GetHashCode();
            }
        }
    }


    [DataContract]
    public class FHISDiagRecord
    {
        /// <summary>
        /// Starting every string at empty means a freshly built record serializes with empty
        /// strings instead of nulls; FhisActionsQueue is not set and stays null.
        /// </summary>
        public FHISDiagRecord()
        {
            this.SSID = this.BSSID = this.Fhisconfig = this.ProbeURL = this.CaptivePageSource = this.Regex = "";
            this.RegexMatch = false;
        }

        /// <summary>
        /// DataMember names fix the serialized keys, which differ in case from the property names,
        /// so renaming a property leaves the wire format unchanged but editing a Name changes it.
        /// </summary>
        [DataMember(Name = "ssid")]
        public string SSID { get; set; }

        [DataMember(Name = "bssid")]
        public string BSSID { get; set; }

        [DataMember(Name = "fhisconfig")]
        public string Fhisconfig { get; set; }

        [DataMember(Name = "probeURL")]
        public string ProbeURL { get; set; }

        [DataMember(Name = "captivePageSource")]
        public string CaptivePageSource { get; set; }

        [DataMember(Name = "regex")]
        public string Regex { get; set; }

        [DataMember(Name = "regexMatch")]
        public bool RegexMatch { get; set; }

        [DataMember(Name = "fhisActionsQueue")]
        public FhisActionsQueue[] FhisActionsQueue { get; set; }
    }


    [DataContract]
    public class FhisActionsQueue
    {
        [DataMember(Name = "Req")]
        public RequestRecord Req { get; set; }

        [DataMember(Name = "Resp")]
        public ResponseRecord Resp { get; set; }
    }

    [DataContract]
    public class RequestRecord
    {
        [DataMember(Name = "ActionId")]
        public string ActionId { get; set; }

        [DataMember(Name = "ActionPerformed")]
        public string ActionPerformed { get; set; }
    }

    [DataContract]
    public class ResponseRecord
    {
        [DataMember(Name = "url")]
        public string URL { get; set; }

        [DataMember(Name = "pageSource")]
        public string PageSource { get; set; }
    }



    public class ClientHistoryParams
    {
        /// <summary>
        /// A public field rather than a property, left null by default; ConnectionHistoryCount is
        /// set separately and is not tied to the list's Count.
        /// </summary>
        public List<RecentWiFiConnectionHistory> ConnectionHistory;
        public int ConnectionHistoryCount { get; set; }
    }

    public class NetworkAssessParams
    {
        /// <summary>
        /// Public field left null by default, so readers must check it before reaching its
        /// ConnectionHistory.
        /// </summary>
        public ClientHistoryParams ClientHistory;
        public string NetworkName { get; set; }
        public int DirConfidenceLevel { get; set; }
        public bool IsWhitelisted { get; set; }
        public bool IsBlacklisted { get; set; }
        public int GeocodeInfo { get; set; }
        public int CredState { get; set; }
    }
}
