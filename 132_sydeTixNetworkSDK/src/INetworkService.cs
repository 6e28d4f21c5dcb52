/*
 * Declares the WCF service contract that client code calls to manage network profiles, campus
 * profiles and their connection methods, auto-connect and preference flags, usage alerts, and
 * per-user network profiles with their rules. Every method carries an operation contract, so each
 * one is a remote call whose arguments and results are serialized across the channel. Older
 * operations report success as a bool and move data through ref or out parameters, while the user
 * network profile group returns an EnumErrorCode instead.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;

namespace sydeTix.NetworkSDK
{
    /// <summary>
    /// The namespace is written into the message and WSDL names, and ConfigurationName is the
    /// contract name that endpoint configuration must match; changing either breaks existing
    /// clients and config files.
    /// </summary>
    [ServiceContract(Namespace = "http://sydeTix.WCFNetworkService", ConfigurationName = "INetworkService"), 
    ]
    public interface INetworkService
    {
        /// <summary>
        /// In WCF a ref argument is sent to the service and the service's value is serialized back,
        /// so the caller ends up with a new deserialized dictionary rather than the object it
        /// passed in.
        /// </summary>
        [OperationContract()]
        bool GetLocalizedAnnotations(CCookieInfo clientCookie,
                                        ref Dictionary<string, CAnnotationItem> annotationTable);

        /// <summary>
        /// Adding, removing or re-signing any operation changes the contract, so generated client
        /// proxies must be rebuilt to match.
        /// </summary>
        [OperationContract()]
        bool GetProfiles(ref List<string> profileList);
        
        [OperationContract()]
        CNetworkProfile GetProfile(string profileName);
        
        [OperationContract()]
        bool AddProfile(CNetworkProfile netProfile);
        
        [OperationContract()]
        bool ModifyProfile(CNetworkProfile netProfile);
        
        [OperationContract()]
        bool DeleteProfile(string profileName);
        
        [OperationContract()]
        bool AddCampusProfile(CCampusNetworkProfile netProfile);

        [OperationContract()]
        bool ModifyCampusProfile(CCampusNetworkProfile netProfile);
        
        [OperationContract()]
        bool KeepAlive();
        
        [OperationContract()]
        CAutoConnectSettings GetAutoConnectSettings();

        [OperationContract()]
        bool SetAutoConnectToNetworks(CAutoConnectSettings dSettings);

        [OperationContract()]
        bool ShowiPassNetworkOnly();

        [OperationContract()]
        bool SetShowiPassNetworkOnly(bool autoConnect);

        [OperationContract()]
        bool GetCampusProfiles(ref List<string> profileList);
        
        [OperationContract()]
        bool GetCampusProfileList(ref List<CCampusNetworkProfile> campusProfileList);
        
        [OperationContract()]
        CCampusNetworkProfile GetCampusProfile(string profileName);
        
        [OperationContract()]
        bool DeleteCampusProfile(CCampusNetworkProfile netProfile);
        
        [OperationContract()]
        bool GetSupportedCampusAuthProtocolList(ref List<CCampusAuthProtocol> dCampusAuthProtocols);
        
        /// <summary>
        /// Out parameters are only serialized on the reply, so nothing the caller puts in these
        /// lists reaches the service.
        /// </summary>
        [OperationContract()]
        bool GetOuterTunnelIdentityList(out List<string> accountNames, out List<string> outerTunnelFormats);
        
        [OperationContract()]
        bool GetInnerTunnelIdentityList(out List<string> accountNames, out List<string> innerTunnelFormats);
        
        [OperationContract()] 
        bool DeleteCampusConMethod(string campusConMethod);
        
        [OperationContract()]
        bool AddCampusConMethod(CCampusConMethod dCampusConMethod);
        
        /// <summary>
        /// The existing entry is identified by a separate name argument, so the object's own name
        /// can differ from the one being replaced.
        /// </summary>
        [OperationContract()]
        bool ModifyCampusConMethod(string oldConMethodName, CCampusConMethod dCampusConMethod);
        
        [OperationContract()]
        bool GetCampusConMethods(ref List<string> campusConMethodsList);
        
        [OperationContract()]
        bool GetCampusConMethod(string campusConMethodName, ref CCampusConMethod dCampusConMethod);
         
        [OperationContract()]
        bool ExportCampusConfigData(string exportLocation);
        
        /// <summary>
        /// The profile travels both ways and may come back altered, while the connection method
        /// only flows back to the caller.
        /// </summary>
        [OperationContract()]
        bool ConvertToOmCampusNetwork(ref CCampusNetworkProfile campusProfile, out CCampusConMethod connectionMethod);

        [OperationContract()]
        bool SetMBNetworkPreferred(bool preferMBNetwork); 

        [OperationContract()]
        bool IsMBNetworkPreferred();

        [OperationContract()]
        bool UpdateUserUsageLimits(List<CUserUsageAlert> userUsageAlerts);
        
        [OperationContract()]
        bool GetUserUsageLimits(out List<CUserUsageAlert> userUsageAlerts);
        
        [OperationContract()]
        bool UsageUpdateRegistered();
        
        [OperationContract()]
        bool UsageUpdateUnRegistered();

        [OperationContract()]
        bool IsUserNtwkProfsEnabled();

        [OperationContract()]
        bool GetUserNtwkProfNames(out List<String> userNPs);

        /// <summary>
        /// Returning EnumErrorCode lets the caller tell failure kinds apart, which a bool result
        /// cannot.
        /// </summary>
        [OperationContract()]
        EnumErrorCode GetUserNtwkProf(string npName, out CUserNtwkProf userNP);

        [OperationContract()]
        EnumErrorCode AddUserNtwkProf(CUserNtwkProf userNP);

        /// <summary>
        /// As with ModifyCampusConMethod, the entry to change is named apart from the new data it
        /// receives.
        /// </summary>
        [OperationContract()]
        EnumErrorCode ModifyUserNtwkProf(String name, CUserNtwkProf userNP);

        [OperationContract()]
        EnumErrorCode DeleteUserNtwkProf(string npName);

        [OperationContract()]
        EnumErrorCode GetNtwkProfForNetwork(string networkName, EnumMediaType media,
                                            out string npName);

        [OperationContract()]
        EnumErrorCode SetNtwkProfRule(CNtwkProfRule rule);

        [OperationContract()]
        EnumErrorCode DeleteNtwkProfRule(CNtwkProfRule rule);

        [OperationContract()]
        EnumErrorCode GetUserNtwkProfRules(out List<CNtwkProfRule> userRules);
    }
}
