/*
 * Wraps a scanned Network with the engine's per-network view: connect and display flags, directory
 * values, score components, connection quality, per-type connection timeouts and assessment
 * strings. NetworkName, DeviceID, MacAdress, MediaType, SignalStrength and Key are read live from
 * the wrapped Network; everything else is stored on this object. The constructor sets defaults,
 * UpdateConnectionQuality and UpdateConnectionTimeout change state, and GetTimeout and
 * GetRetryTimeouts read timeouts back by type string. Clone copies members one by one but gives
 * the copy its own cloned Network, so the quality object, timeout dictionary, assessment holder
 * and matching list stay shared with the original.
 */
using System;
using System.Collections.Generic;
using System.Text;
using sydeTix.BasicStructs;
using sydeTix.NetworkStructs;
using sydeTix.Constants;
using System.Linq;

namespace sydeTix.EngineDefinitions
{
    public class OpenMobileNetwork : ICloneable
    {
        /// <summary>
        /// Created once and changed in place by UpdateConnectionQuality. ConnectionQualityParams
        /// returns this same instance, so holders see later updates.
        /// </summary>
        ConnectionQuality _connectionQuality = new ConnectionQuality();
        Network _network;
        /// <summary>
        /// The three strings stay null until SetAssessParams runs; the Get methods return whatever
        /// that call stored.
        /// </summary>
        NetworkAssessParams _networkAssessParams = new NetworkAssessParams();

        /// <summary>
        /// One ConnectionTimeout per type string, updated in place on later calls. Keys match with
        /// the default string comparer, so "WiFi" and "wifi" would be separate entries.
        /// </summary>
        private Dictionary<string, ConnectionTimeout> _connectionTimeouts = new Dictionary<string, ConnectionTimeout>();
        /// <summary>
        /// Created empty; Clone copies the reference, so a clone and its source share this list.
        /// </summary>
        public List<OpenMobileNetwork> _matchingNetworks = new List<OpenMobileNetwork>();
        public string GetHotspotListing() { return _networkAssessParams.HotspotListing; }
        public string GetHotspotAvailability() { return _networkAssessParams.HotspotAvailability; }
        public string GetHistoryAvailability() { return _networkAssessParams.HistoryAvailability; }
        public void SetAssessParams(string hotspotListing, string hotspotAvailability, string historyAvailability)
        {
            _networkAssessParams.SetAssessParams(hotspotListing, hotspotAvailability, historyAvailability);
        }

        /// <summary>
        /// DisplayName falls back to an empty string when network is null. The pass-through
        /// properties such as NetworkName and Key read _network directly, so they need a non-null
        /// network.
        /// </summary>
        public OpenMobileNetwork(Network network)
        {
            _network = network;
            DisplayName = network != null ? network.NetworkName : string.Empty;
            AllowAutoConnect = true;
            AllowConnect = true;
            EnableNetwork = true;
            AllowVPNAutoConnect = true;
            OCN = -1;
        }

        public Network Network
        {
            get { return _network; }
        }

        /// <summary>
        /// Builds a new UniqueNetworkId from device id, name and media type on each call, all read
        /// from the wrapped Network.
        /// </summary>
        public UniqueNetworkId GetUniqueNetworkId()
        {
            return new UniqueNetworkId(DeviceID, NetworkName, MediaType);
        }

        /// <summary>
        /// No initializer, so it is null until assigned; VerboseToString prints "null" for that
        /// case.
        /// </summary>
        public List<AnnotationItem> AnnotationItemList { get; set; }

        public EnumProviderType NetworkProvider { get; set; }
        
        public string NetworkName { get { return _network.NetworkName; } }
        public AdapterId DeviceID { get { return _network.DeviceID; } }
        public string MacAdress { get { return _network.MacAddress; } }
        public EnumMediaType MediaType { get { return _network.MediaType; } }
        public int SignalStrength { get { return _network.SignalStrength; } }
        /// <summary>
        /// Stored separately from SignalStrength, which comes from the Network; nothing here
        /// converts one into the other.
        /// </summary>
        public int SignalStrengthBars { get; set; }
        public ConnectionQuality ConnectionQualityParams{ get { return _connectionQuality; } }
        public string Key { get { return _network.Key; } }
        public bool IsWalledGardenNetwork {get; set;}
        public EnumConnectionSharingState ShareConnectionState { get; set; }
        public bool EnableConnectionSharing { get; set; }
        public bool EnableConnectionSharingOnCND { get; set; }
        public bool Allowed2Connect { get; set; }
        public bool Allowed2Disconnect { get; set; }
        public bool EnableNetwork { get; set; }
        public bool MNAATEnabled { get; set; }
        public bool Allowed2SwitchConnection { get; set; }

        public int OCN { get; set; }

        /// <summary>
        /// Only an EthernetNetwork carries the restricted flag. Any other Network type, or a null
        /// Network, reports false because the type test fails.
        /// </summary>
        public bool IsRestrictedNetwork
        {
            get 
            {
                bool restricted = false;

                if (Network is EthernetNetwork)
                {
                    EthernetNetwork ethNet = (EthernetNetwork)Network;
                    restricted = ethNet.IsRestrictedNetwork;
                }

                return restricted; 
            }
        }

        public String VenueId { get; set; }
        public String VenueDescription { get; set; }
        public String VenueType { get; set; }
        public double SignalStrengthScore { get; set; }
        public double HistoryScore { get; set; }
        public double MediaTypeScore { get; set; }
        public double ProvTypeScore { get; set; }
        public double DirectoryScore { get; set; }
        public double SortPriorityScore { get; set; }

        /// <summary>
        /// Sums five score parts and the int cast truncates toward zero; DirectoryScore is not
        /// included. Example: HistoryScore 10.6, MediaTypeScore 20.5, ProvTypeScore 5,
        /// SignalStrengthScore 30.2 and SortPriorityScore 0 sum to 66.3, giving 66.
        /// </summary>
        public int GrandTotalScore
        {
            get { return (int)(HistoryScore+MediaTypeScore+ProvTypeScore+SignalStrengthScore+SortPriorityScore); }
        }

        public int DirNetworkID { get; set; }
        public string DirID { get; set; }
        public int DirPriority { get; set; }
        public string DirAccount { get; set; }
        public string DirStatus { get; set; }
        public int DirSecurity { get; set; }
        public int DirBroadcast { get; set; }
        public int DirKeyIndex { get; set; }
        public string DirKeyValue { get; set; }
        public bool DiriSEELEnabled { get; set; }
        public string DirAuthMethod { get; set; }
        public string DirPrefix { get; set; }
        public string DirSuffix { get; set; }
        public string DirIcon { get; set; }
        public bool DirUseUsidInAuthString { get; set; }
        public string DirAuthFormat { get; set; }
        public string DirLocalContentURL { get; set; }
        public int DirINPR { get; set; }

        /// <summary>
        /// Returns the wrapped network's Key, so lists and logs that print this object show that
        /// key.
        /// </summary>
        public override string ToString()
        {
            return Key;
        }

        /// <summary>
        /// A one-line summary that reads Network.ConnectionState and the pass-through properties,
        /// so the wrapped Network must be set.
        /// </summary>
        public string FullToString()
        {
            return string.Format("NetworkName: {0} MacAdress: {1} MediaType: {2} NetworkProvider: {3} Allowed2Connect: {4} Allowed2Disconnect: {5} EnableNetwork: {6} ConnStatus: {7}",
                NetworkName, MacAdress, MediaType, NetworkProvider, Allowed2Connect, Allowed2Disconnect, EnableNetwork, Network.ConnectionState);
        }

        /// <summary>
        /// Writes a multi-line dump with one "name = value" line per property. The annotation list
        /// is nested in braces, or shown as "null" when unset. DeviceName is passed a null
        /// argument, so its value prints empty, and Network prints through its own ToString.
        /// </summary>
        public string VerboseToString()
        {
            StringBuilder result = new StringBuilder("OpenMobileNetwork(\n");

            result.AppendFormat("     {0} = {1}\n", "AllowAutoConnect", AllowAutoConnect);
            result.AppendFormat("     {0} = {1}\n", "Allowed2Connect", Allowed2Connect);
            result.AppendFormat("     {0} = {1}\n", "Allowed2Disconnect", Allowed2Disconnect);
            result.AppendFormat("     {0} = {1}\n", "EnableNetwork", EnableNetwork);

            // Walk any Annotations
            result.AppendFormat("     {0} = {1}\n", "AnnotationItemList", "{");
            if (AnnotationItemList != null)
            {
                foreach (AnnotationItem annotation in AnnotationItemList)
                {
                    result.AppendFormat("         AnnotationItem(\n");
                    result.AppendFormat("             {0} = {1}\n", "AnnotationId)", annotation.AnnotationId);
                    result.AppendFormat("             {0} = {1}\n", "LocaleID", annotation.LocaleID);
                    result.AppendFormat("             {0} = {1}\n", "Type", annotation.Type);
                    result.AppendFormat("             {0} = {1}\n", "Value", annotation.Value);
                    result.AppendFormat("         ),\n");
                }
            }
            else
            {
                result.AppendFormat("         null\n");
            }
            result.AppendFormat("     {0}\n", "}");

            result.AppendFormat("     {0} = {1}\n", "DeviceID", DeviceID);
            result.AppendFormat("     {0} = {1}\n", "DeviceName", null);
            result.AppendFormat("     {0} = {1}\n", "DirAccount", DirAccount);
            result.AppendFormat("     {0} = {1}\n", "DirAuthFormat", DirAuthFormat);
            result.AppendFormat("     {0} = {1}\n", "DirAuthMethod", DirAuthMethod);
            result.AppendFormat("     {0} = {1}\n", "DirBroadcast", DirBroadcast);
            result.AppendFormat("     {0} = {1}\n", "DirectoryScore", DirectoryScore);
            result.AppendFormat("     {0} = {1}\n", "DirIcon", DirIcon);
            result.AppendFormat("     {0} = {1}\n", "DirID", DirID);
            result.AppendFormat("     {0} = {1}\n", "DiriSEELEnabled", DiriSEELEnabled);
            result.AppendFormat("     {0} = {1}\n", "DirKeyIndex", DirKeyIndex);
            result.AppendFormat("     {0} = {1}\n", "DirKeyValue", DirKeyValue);
            result.AppendFormat("     {0} = {1}\n", "DirNetworkID", DirNetworkID);
            result.AppendFormat("     {0} = {1}\n", "DirPrefix", DirPrefix);
            result.AppendFormat("     {0} = {1}\n", "DirPriority", DirPriority);
            result.AppendFormat("     {0} = {1}\n", "DirSecurity", DirSecurity);
            result.AppendFormat("     {0} = {1}\n", "DirStatus", DirStatus);
            result.AppendFormat("     {0} = {1}\n", "DirSuffix", DirSuffix);
            result.AppendFormat("     {0} = {1}\n", "DirUseUsidInAuthString", DirUseUsidInAuthString);
            result.AppendFormat("     {0} = {1}\n", "DirLocalContentURL", DirLocalContentURL);
            result.AppendFormat("     {0} = {1}\n", "DirINPR", DirINPR);
            result.AppendFormat("     {0} = {1}\n", "IsHidden", IsHidden);
            result.AppendFormat("     {0} = {1}\n", "DisplayName", DisplayName);
            result.AppendFormat("     {0} = {1}\n", "GrandTotalScore", GrandTotalScore);
            result.AppendFormat("     {0} = {1}\n", "HistoryScore", HistoryScore);
            result.AppendFormat("     {0} = {1}\n", "Key", Key);
            result.AppendFormat("     {0} = {1}\n", "MacAdress", MacAdress);
            result.AppendFormat("     {0} = {1}\n", "MediaType", MediaType);
            result.AppendFormat("     {0} = {1}\n", "MediaTypeScore", MediaTypeScore);
            result.AppendFormat("     {0} = {1}\n", "Network", Network);
            result.AppendFormat("     {0} = {1}\n", "NetworkName", NetworkName);
            result.AppendFormat("     {0} = {1}\n", "NetworkProvider", NetworkProvider);
            result.AppendFormat("     {0} = {1}\n", "ProvTypeScore", ProvTypeScore);
            result.AppendFormat("     {0} = {1}\n", "SignalStrength", SignalStrength);
            result.AppendFormat("     {0} = {1}\n", "SignalStrengthBars", SignalStrengthBars);
            result.AppendFormat("     {0} = {1}\n", "SignalStrengthScore", SignalStrengthScore);
            result.AppendFormat("     {0} = {1}\n", "VenueDescription", VenueDescription);
            result.AppendFormat("     {0} = {1}\n", "VenueId", VenueId);
            result.AppendFormat("     {0} = {1}\n", "VenueType", VenueType);
            result.AppendFormat("     {0} = {1}\n", "OCN", OCN);
            result.Append(")\n");

            return result.ToString();
        }

        #region UIReflector properties
        /// <summary>
        /// Plain flags with no logic. The constructor sets AllowConnect, AllowAutoConnect and
        /// AllowVPNAutoConnect to true; the rest start false or null.
        /// </summary>
        public bool IsHidden { get; set; }
        public string DisplayName { get; set; }
        public bool AllowConnect { get; set; }
        public bool AllowAutoConnect { get; set; }
        public bool AllowConnectWithoutLogin { get; set; }
        public bool ShowAsDisabled { get; set; }
        public bool IgnoreAmIOn { get; set; }
        public bool HomeNetwork { get; set; }
        public bool AllowVPNAutoConnect { get; set; }
        public bool PhoneOrMifiNetwork { get; set; }
        #endregion

        #region sydeTix proprietary methods

        public bool IsTransformed { get; set; }

        /// <summary>
        /// Overwrites every field of the shared ConnectionQuality in one call. Null rates or
        /// latency are stored as given, so passing null clears that measurement.
        /// </summary>
        public void UpdateConnectionQuality(long? downloadRate, long? uploadRate, long? latency, EnumConnectionQuality cq, bool email, bool webBrowsing, bool voice, bool video)
        {
            _connectionQuality.DownloadDataRate = downloadRate;
            _connectionQuality.Latency = latency;
            _connectionQuality.UploadDataRate = uploadRate;
            _connectionQuality.Grade = cq;
            _connectionQuality.Email = email;
            _connectionQuality.WebBrowsing = webBrowsing;
            _connectionQuality.Video = video;
            _connectionQuality.Voice = voice;
        }

        /// <summary>
        /// Adds an entry the first time a type is seen, and on later calls updates that entry's
        /// timeout. Retry timeouts are applied after the branch in both cases. Example: ("x", 30,
        /// [5,10]) creates an entry with 30 and retries [5,10]; a later ("x", 45, [5]) changes the
        /// same entry to 45 and [5]. A null type throws ArgumentNullException from the dictionary.
        /// </summary>
        public void UpdateConnectionTimeout(string type, int timeout, int[] retryTimeouts)
        {
            ConnectionTimeout connectionTimeout;
            if (_connectionTimeouts.TryGetValue(type, out connectionTimeout))
            {
                connectionTimeout.UpdateTimeout(timeout);
            }
            else
            {
                connectionTimeout = new ConnectionTimeout(type, timeout);
                _connectionTimeouts.Add(type, connectionTimeout);
            }
            connectionTimeout.UpdateRetryTimeouts(retryTimeouts);
        }

        /// <summary>
        /// Returns false with a null array when the type has no entry. Otherwise it returns a new
        /// array copied from the stored retries, so changing the array leaves the entry unchanged.
        /// </summary>
        public bool GetRetryTimeouts(string type, out int[] timeout)
        {
            timeout = null;
            ConnectionTimeout connectionTimeout;
            var result = _connectionTimeouts.TryGetValue(type, out connectionTimeout);
            if (result)
            {
                timeout = connectionTimeout.RetryTimeouts.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Treats a stored timeout of -1 as absent. It returns false with -1 both for an unknown
        /// type and for an entry holding -1; an entry holding 30 returns true with 30.
        /// </summary>
        public bool GetTimeout(string type, out int timeout)
        {
            timeout = -1;
            ConnectionTimeout connectionTimeout;
            var result = _connectionTimeouts.TryGetValue(type, out connectionTimeout) && connectionTimeout.Timeout != -1;
            if (result)
            {
                timeout = connectionTimeout.Timeout;
            }
            return result;
        }
        #endregion
        /// <summary>
        /// MemberwiseClone shares every reference field; only the Network is replaced with its own
        /// Clone. A null Network makes this throw.
        /// </summary>
        public object Clone()
        {
            OpenMobileNetwork clonedNetwork = (OpenMobileNetwork)this.MemberwiseClone();
            clonedNetwork._network = (Network)this.Network.Clone(); //deep clone
            return clonedNetwork;
        }

        /// <summary>
        /// Holds the three assessment strings; the private setters mean only SetAssessParams
        /// changes them, and it sets all three together.
        /// </summary>
        class NetworkAssessParams
        {
            public string HotspotListing { get; private set; }
            public string HotspotAvailability { get; private set; }
            public string HistoryAvailability { get; private set; }

            public void SetAssessParams(string hotspotListing, string hotspotAvailability, string historyAvailability)
            {
                this.HotspotListing = hotspotListing;
                this.HotspotAvailability = hotspotAvailability;
                this.HistoryAvailability = historyAvailability;
            }
        }
    }
}
