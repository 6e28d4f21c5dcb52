/*
 * Acts as a WCF client proxy for INetworkService: every method hands its arguments to the channel
 * that ClientBase builds from the endpoint configuration or binding given to the constructor, and
 * returns the service's answer unchanged. All calls share that one channel, which ClientBase opens
 * on first use, so there is no required call order beyond constructing the client first. A false
 * or error-code result comes from the service, while transport failures such as timeouts or a
 * faulted channel surface as exceptions instead. Warning 1591, missing XML documentation, is
 * turned off for the class and restored after it.
 */
#pragma warning disable 1591

namespace sydeTix.NetworkSDK {
    /// <summary>
    /// The debugger steps over these members, so stepping into a call lands in the WCF runtime
    /// rather than in each one-line forwarder. The signatures follow INetworkService, which differs
    /// from INetworkProvider in places: ref lists where the provider has out lists, List where it
    /// has ReadOnlyCollection, and names such as GetCampusConMethods.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class NetworkServiceClient : System.ServiceModel.ClientBase<sydeTix.NetworkSDK.INetworkService>, sydeTix.NetworkSDK.INetworkService {
        /// <summary>
        /// Reads the endpoint for INetworkService from the application configuration, so exactly
        /// one endpoint for that contract must be configured there.
        /// </summary>
        public NetworkServiceClient() {
        }
        
        /// <summary>
        /// Selects the configured endpoint by its name, for when the configuration holds more than
        /// one endpoint for the contract.
        /// </summary>
        public NetworkServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Takes binding and behaviour from the named endpoint but sends to the given address,
        /// overriding the address in the configuration.
        /// </summary>
        public NetworkServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NetworkServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Needs no configuration file, because binding and address are both supplied in code.
        /// </summary>
        public NetworkServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// annotationTable is sent to the service and then replaced by the dictionary in the reply,
        /// so the caller gets a new object rather than the one it passed in.
        /// </summary>
        public bool GetLocalizedAnnotations(sydeTix.ClientDefinitions.CCookieInfo clientCookie, ref System.Collections.Generic.Dictionary<string, sydeTix.ClientDefinitions.CAnnotationItem> annotationTable) {
            return base.Channel.GetLocalizedAnnotations(clientCookie, ref annotationTable);
        }
        
        /// <summary>
        /// As with every ref list here, whatever list is passed in is serialized into the request
        /// and the variable is overwritten with the list the service returns.
        /// </summary>
        public bool GetProfiles(ref System.Collections.Generic.List<string> profileList) {
            return base.Channel.GetProfiles(ref profileList);
        }
        

        public sydeTix.ClientDefinitions.CNetworkProfile GetProfile(string profileName) {
            return base.Channel.GetProfile(profileName);
        }
        
        public bool AddProfile(sydeTix.ClientDefinitions.CNetworkProfile netProfile) {
            return base.Channel.AddProfile(netProfile);
        }
        
        public bool ModifyProfile(sydeTix.ClientDefinitions.CNetworkProfile netProfile) {
            return base.Channel.ModifyProfile(netProfile);
        }
        
        public bool AddCampusProfile(sydeTix.ClientDefinitions.CCampusNetworkProfile netProfile) {
            return base.Channel.AddCampusProfile(netProfile);
        }
        
        public bool ModifyCampusProfile(sydeTix.ClientDefinitions.CCampusNetworkProfile netProfile) {
            return base.Channel.ModifyCampusProfile(netProfile);
        }
        
        public bool DeleteProfile(string profileName) {
            return base.Channel.DeleteProfile(profileName);
        }
        
        /// <summary>
        /// Forwards a parameterless call whose only result is the service's Boolean;
        /// INetworkProvider declares no matching member.
        /// </summary>
        public bool KeepAlive() {
            return base.Channel.KeepAlive();
        }
        
        public sydeTix.ClientDefinitions.CAutoConnectSettings GetAutoConnectSettings() {
            return base.Channel.GetAutoConnectSettings();
        }
        
        public bool SetAutoConnectToNetworks(sydeTix.ClientDefinitions.CAutoConnectSettings dSettings) {
            return base.Channel.SetAutoConnectToNetworks(dSettings);
        }
        
        public bool ShowiPassNetworkOnly() {
            return base.Channel.ShowiPassNetworkOnly();
        }
        
        /// <summary>
        /// The Boolean, named autoConnect here, is passed through unchanged as the single argument
        /// of SetShowiPassNetworkOnly.
        /// </summary>
        public bool SetShowiPassNetworkOnly(bool autoConnect) {
            return base.Channel.SetShowiPassNetworkOnly(autoConnect);
        }
        
        public bool GetCampusProfiles(ref System.Collections.Generic.List<string> profileList) {
            return base.Channel.GetCampusProfiles(ref profileList);
        }
        
        public bool GetCampusProfileList(ref System.Collections.Generic.List<sydeTix.ClientDefinitions.CCampusNetworkProfile> campusProfileList) {
            return base.Channel.GetCampusProfileList(ref campusProfileList);
        }
        
        public sydeTix.ClientDefinitions.CCampusNetworkProfile GetCampusProfile(string profileName) {
            return base.Channel.GetCampusProfile(profileName);
        }
        
        /// <summary>
        /// Returns a success flag and delivers the protocols through the ref list, where
        /// INetworkProvider returns the list directly.
        /// </summary>
        public bool GetSupportedCampusAuthProtocolList(ref System.Collections.Generic.List<sydeTix.ClientDefinitions.CCampusAuthProtocol> dCampusAuthProtocols) {
            return base.Channel.GetSupportedCampusAuthProtocolList(ref dCampusAuthProtocols);
        }
        
        /// <summary>
        /// Out parameters carry nothing to the service; both lists are assigned only from the
        /// reply.
        /// </summary>
        public bool GetOuterTunnelIdentityList(out System.Collections.Generic.List<string> accountNames, out System.Collections.Generic.List<string> outerTunnelFormats) {
            return base.Channel.GetOuterTunnelIdentityList(out accountNames, out outerTunnelFormats);
        }
        
        public bool GetInnerTunnelIdentityList(out System.Collections.Generic.List<string> accountNames, out System.Collections.Generic.List<string> innerTunnelFormats) {
            return base.Channel.GetInnerTunnelIdentityList(out accountNames, out innerTunnelFormats);
        }
        
        public bool AddCampusConMethod(sydeTix.ClientDefinitions.CCampusConMethod dCampusConMethod) {
            return base.Channel.AddCampusConMethod(dCampusConMethod);
        }
        
        public bool ModifyCampusConMethod(string oldConMethodName, sydeTix.ClientDefinitions.CCampusConMethod dCampusConMethod) {
            return base.Channel.ModifyCampusConMethod(oldConMethodName, dCampusConMethod);
        }
        
        public bool DeleteCampusConMethod(string campusConMethod) {
            return base.Channel.DeleteCampusConMethod(campusConMethod);
        }
        
        /// <summary>
        /// Fills the ref list with the names of the campus connection methods and returns the
        /// service's success flag.
        /// </summary>
        public bool GetCampusConMethods(ref System.Collections.Generic.List<string> campusConMethodsList) {
            return base.Channel.GetCampusConMethods(ref campusConMethodsList);
        }
        
        /// <summary>
        /// Returns a success flag and delivers the method through the ref argument, where
        /// INetworkProvider returns the CCampusConMethod itself.
        /// </summary>
        public bool GetCampusConMethod(string campusConMethodName, ref sydeTix.ClientDefinitions.CCampusConMethod dCampusConMethod) {
            return base.Channel.GetCampusConMethod(campusConMethodName, ref dCampusConMethod);
        }
        
        public bool ExportCampusConfigData(string exportLocation) {
            return base.Channel.ExportCampusConfigData(exportLocation);
        }
        
        /// <summary>
        /// campusProfile travels both ways, so the caller's reference is replaced by the converted
        /// profile, and connectionMethod comes only from the reply.
        /// </summary>
        public bool ConvertToOmCampusNetwork(ref sydeTix.ClientDefinitions.CCampusNetworkProfile campusProfile, out sydeTix.ClientDefinitions.CCampusConMethod connectionMethod) {
            return base.Channel.ConvertToOmCampusNetwork(ref campusProfile, out connectionMethod);
        }
        
        public bool DeleteCampusProfile(sydeTix.ClientDefinitions.CCampusNetworkProfile netProfile) {
            return base.Channel.DeleteCampusProfile(netProfile);
        }
        
        public bool SetMBNetworkPreferred(bool preferMBNetwork) {
            return base.Channel.SetMBNetworkPreferred(preferMBNetwork);
        }
        
        public bool IsMBNetworkPreferred() {
            return base.Channel.IsMBNetworkPreferred();
        }
        
        public bool UpdateUserUsageLimits(System.Collections.Generic.List<sydeTix.ClientDefinitions.CUserUsageAlert> userUsageAlerts) {
            return base.Channel.UpdateUserUsageLimits(userUsageAlerts);
        }
        
        public bool GetUserUsageLimits(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CUserUsageAlert> userUsageAlerts) {
            return base.Channel.GetUserUsageLimits(out userUsageAlerts);
        }
        
        /// <summary>
        /// Takes no handler, unlike SubscribeUsageMeterUpdates in INetworkProvider; it only
        /// forwards the call and returns the service's flag.
        /// </summary>
        public bool UsageUpdateRegistered() {
            return base.Channel.UsageUpdateRegistered();
        }
        
        public bool UsageUpdateUnRegistered() {
            return base.Channel.UsageUpdateUnRegistered();
        }
        public bool IsUserNtwkProfsEnabled() {
            return base.Channel.IsUserNtwkProfsEnabled();
        }
        public bool GetUserNtwkProfNames( out System.Collections.Generic.List<string> userNPs) {
            return base.Channel.GetUserNtwkProfNames( out userNPs);
        }
        /// <summary>
        /// The user network profile calls from here on report an EnumErrorCode from the service
        /// instead of a Boolean, so callers can tell failure reasons apart.
        /// </summary>
        public sydeTix.Constants.EnumErrorCode GetUserNtwkProf(string npName, out sydeTix.ClientDefinitions.CUserNtwkProf userNP) {
            return base.Channel.GetUserNtwkProf(npName, out userNP);
        }
        public sydeTix.Constants.EnumErrorCode AddUserNtwkProf( sydeTix.ClientDefinitions.CUserNtwkProf userNP) {
            return base.Channel.AddUserNtwkProf( userNP);
        }
        /// <summary>
        /// name is sent separately from userNP, so the service receives both the given name and the
        /// profile data.
        /// </summary>
        public sydeTix.Constants.EnumErrorCode ModifyUserNtwkProf(string name, sydeTix.ClientDefinitions.CUserNtwkProf userNP) {
            return base.Channel.ModifyUserNtwkProf(name, userNP);
        }
        public sydeTix.Constants.EnumErrorCode DeleteUserNtwkProf(string npName) {
            return base.Channel.DeleteUserNtwkProf(npName);
        }
        /// <summary>
        /// Looks up the profile for one network on one media type; npName is set only from the
        /// service's reply.
        /// </summary>
        public sydeTix.Constants.EnumErrorCode GetNtwkProfForNetwork(string networkName, sydeTix.Constants.EnumMediaType media, out string npName) {
            return base.Channel.GetNtwkProfForNetwork(networkName, media, out npName);
        }
        public sydeTix.Constants.EnumErrorCode SetNtwkProfRule(sydeTix.ClientDefinitions.CNtwkProfRule rule) {
            return base.Channel.SetNtwkProfRule(rule);
        }
        public sydeTix.Constants.EnumErrorCode DeleteNtwkProfRule(sydeTix.ClientDefinitions.CNtwkProfRule rule) {
            return base.Channel.DeleteNtwkProfRule(rule);
        }
        /// <summary>
        /// userRules is filled from the reply, and the returned code tells whether that list can be
        /// used.
        /// </summary>
        public sydeTix.Constants.EnumErrorCode GetUserNtwkProfRules(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CNtwkProfRule> userRules) {
            return base.Channel.GetUserNtwkProfRules(out userRules);
        }
    }
}

#pragma warning restore 1591
