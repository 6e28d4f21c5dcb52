using System.ServiceModel;
using System.Collections.Generic;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.TranslationBase;
using System;

namespace sydeTix.WCFNetworkService
{
  /// <summary>
  /// The same namespace appears on the service behavior, and the two must stay equal so that
  /// contract and implementation share XML names on the wire.
  /// </summary>
  [ServiceContract(Namespace = "http://sydeTix.WCFNetworkService")]
	public interface INetworkService
	{
		/// <summary>
		/// Client application can call this function to get the latest annotation table
		/// </summary> 
		/// <param name="clientCookie: User's profiles"></param> 
		/// <param name="annotationTable: returned annotation table"></param> 
		/// <returns> true if we succeed false otherwise</returns>
		[OperationContract]
		bool GetLocalizedAnnotations(CCookieInfo clientCookie, ref Dictionary<string, CAnnotationItem> annotationTable);
		/// <summary>
		/// Return campus profile list
		/// </summary> 
		/// <param name="profileList"></param> 
		/// <returns></returns>
		[OperationContract]
		bool GetCampusProfiles(ref List<string> profileList);

		/// <summary>
		/// Return the campus profiles
		/// </summary> 
		/// <param name="campusProfileList"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool GetCampusProfileList(ref List<CCampusNetworkProfile> campusProfileList);
		/// <summary>
		/// Return a campus profile by its name
		/// </summary> 
		/// <param name="profileName"></param> 
		/// <returns></returns>"
		[OperationContract]
		CCampusNetworkProfile GetCampusProfile(string profileName);
		/// <summary>
		/// Get the list of profiles
		/// </summary> 
		/// <param name="profileList"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool GetProfiles(ref List<string> profileList);
		/// <summary>
		/// Get a profile by its name
		/// </summary> 
		/// <param name="profileName: profile name"></param> 
		/// <returns></returns>"
		[OperationContract]
		CNetworkProfile GetProfile(string profileName);
		/// <summary>
		/// Adds a profile in the xml
		/// </summary> 
		/// <param name="netProfile: profile with the new profile's information"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool AddProfile(CNetworkProfile netProfile);
		/// <summary>
		/// Modifies a certain profile
		/// </summary> 
		/// <param name="netProfile: profile with the new profile's information"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool ModifyProfile(CNetworkProfile netProfile);
		/// <summary>
		/// Delete profile with given name
		/// </summary> 
		/// <param name="profileName: given profile name"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool DeleteProfile(string profileName);
		/// <summary>
		/// Keeeps WCF channel alive
		/// </summary> 
		/// <returns></returns>"
		[OperationContract]
		bool KeepAlive();
		/// <summary>
		/// Obtains Auto Connect Settings
		/// </summary> 
		/// <returns></returns>"
		[OperationContract]
		CAutoConnectSettings GetAutoConnectSettings();
		/// <summary>
		/// Sets automatic connect settings and profile lists
		/// </summary> 
		/// <param name="dSettings: user defined setting"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool SetAutoConnectToNetworks(CAutoConnectSettings dSettings);
		/// <summary>
		/// Determine if auto connect is setup to sydeTix networks only
		/// </summary> 
		/// <returns></returns>"
		[OperationContract]
		bool ShowiPassNetworkOnly();
		/// <summary>
		/// Enable/disable auto connect to sydeTix networks only
		/// </summary> 
		/// <param name="autoConnect: true to auto connect to sydeTix networks only"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool SetShowiPassNetworkOnly(bool autoConnect);
		/// <summary>
		/// Adds a campus profile
		/// </summary> 
		/// <param name="netProfile: Campus specific nework profile"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool AddCampusProfile(CCampusNetworkProfile  netProfile);
		/// <summary>
		/// Modifies a certain campus profile
		/// </summary> 
		/// <param name="netProfile: Campus specific nework profile"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool ModifyCampusProfile(CCampusNetworkProfile  netProfile);
		/// <summary>
		/// Deletes a certain campus profile
		/// </summary> 
		/// <param name="netProfile: Campus specific nework profile"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool DeleteCampusProfile(CCampusNetworkProfile netProfile);
		/// <summary>
		/// Get supported campus auth protocol list
		/// </summary> 
		/// <param name="dCampusAuthProtocols: campus auth protocol list"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool GetSupportedCampusAuthProtocolList(ref List<CCampusAuthProtocol> dCampusAuthProtocols);
		/// <summary>
		/// Get supported outertunnel identity list, it returns an array that contains all supported idenity that client can use for outertunnel
		/// </summary> 
		/// <param name="accountNames: outter tunnel identity list"></param> 
		/// <param name="outerTunnelFormats: outter tunnel format list"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool GetOuterTunnelIdentityList(out List<string> accountNames, out List<string> outerTunnelFormats);
		/// <summary>
		/// Get supported innertunnel identity list, it returns an array that contains all supported idenity that client can use for innertunnel
		/// </summary> 
		/// <param name="accountNames: Inner tunnel identity list"></param> 
		/// <param name="innerTunnelFormats: Inner tunnel format list"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool GetInnerTunnelIdentityList(out List<string> accountNames, out List<string> innerTunnelFormats);
		/// <summary>
		/// Retrieves a campus connection method list from Profile XML.
		/// </summary> 
		/// <param name="campusConMethodsList: String list of campus connection method names"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool GetCampusConMethods(ref List<string> campusConMethodsList);
		/// <summary>
		/// Retrieves a campus connection method by its name from Profile XML.
		/// </summary> 
		/// <param name="campusConMethodName: Campus connection method name to be retrieved"></param> 
		/// <param name="dCampusConMethod: Campus connection method retrieved"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool GetCampusConMethod(string campusConMethodName, ref CCampusConMethod dCampusConMethod);
		/// <summary>
		/// Add campus connection method into the config file.
		/// </summary> 
		/// <param name="dCampusConMethod: Campus connection method to be added"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool AddCampusConMethod(CCampusConMethod dCampusConMethod);
		/// <summary>
		/// Modifies a certain campus connection method.
		/// </summary> 
		/// <param name="oldConMethodName: name of the campus connection method to be modified"></param> 
		/// <param name="dCampusConMethod: Campus connection method to be modified"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool ModifyCampusConMethod(string oldConMethodName, CCampusConMethod dCampusConMethod);
		/// <summary>
		/// Delete connection method from Profile XML based on name.
		/// </summary> 
		/// <param name="campusConMethod: name of the campus connection method to be deleted"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool DeleteCampusConMethod(string campusConMethod);
		/// <summary>
		/// Export Campus Configuration Data.
		/// </summary> 
		/// <param name="exportLocation"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool ExportCampusConfigData(string exportLocation);
		/// <summary>
		/// Converts a campus profile and returns the converted profile together with its connection method
		/// </summary> 
		/// <param name="campusProfile: campus profile to be converted; receives the converted profile"></param> 
		/// <param name="connectionMethod: connection method of the converted profile"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool ConvertToOmCampusNetwork(ref CCampusNetworkProfile campusProfile, out CCampusConMethod connectionMethod);
		/// <summary>
		/// Enable/disable the preferrence to use MB network
		/// </summary> 
		/// <param name="preferMBNetwork: true to use MB network; false not to use"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool SetMBNetworkPreferred(bool preferMBNetwork);
		/// <summary>
		/// Whether MB network is currently preferred for use
		/// </summary> 
		/// <returns></returns>"
		[OperationContract]
		bool IsMBNetworkPreferred();
		/// <summary>
		/// Updated usage time alert values: high, low and timeinterval when no data connection & when data network already connected
		/// </summary> 
		/// <param name="userUsageAlerts: List of time usage limits that needs to be set."></param> 
		/// <returns></returns>"
		[OperationContract]
		bool UpdateUserUsageLimits(List<CUserUsageAlert> userUsageAlerts);
		/// <summary>
		/// Get user time usages and updated time usage alert values: high, low and timeinterval when no data connection & when data network already connected
		/// </summary> 
		/// <param name="userUsageAlerts: List of time usage limits retrieved."></param> 
		/// <returns></returns>"
		[OperationContract]
		bool GetUserUsageLimits(out List<CUserUsageAlert> userUsageAlerts);
		/// <summary>
		/// Register as an usage updater
		/// </summary> 
		/// <returns></returns>"
		[OperationContract]
		bool UsageUpdateRegistered();
		/// <summary>
		/// Unregister as an usage updater
		/// </summary> 
		/// <returns></returns>"
		[OperationContract]
		bool UsageUpdateUnRegistered();
		/// <summary>
		/// Returs whether User Network Profiles are enabled
		/// </summary> 
		/// <returns></returns>
		[OperationContract]
		bool IsUserNtwkProfsEnabled();

		/// <summary>
		/// Retrieve the names of all the user network profiles
		/// </summary> 
		/// <param name="userNPs: list of User Network Profile names"></param> 
		/// <returns></returns>"
		[OperationContract]
		bool GetUserNtwkProfNames(out List<string> userNPs);

		/// <summary>
		/// Retrieves a specific user network profile, given its name
		/// </summary> 
		/// <param name="npName: name of the User Network Profile"></param> 
		/// <param name="userNP: The user network profile retrieved"></param> 
		/// <returns>Error code to indicate success or failure"</returns>
		[OperationContract]
		EnumErrorCode GetUserNtwkProf(string npName, out CUserNtwkProf userNP);

		/// <summary>
		/// Add a new network profile - also known as a Location
		/// </summary> 
		/// <param name="userNP: The User Network Profile to be added"></param> 
		/// <returns>Error code to indicate success or failure"</returns>
		[OperationContract]
		EnumErrorCode AddUserNtwkProf(CUserNtwkProf userNP);

		/// <summary>
		/// Updates an existing user network profile
		/// </summary> 
		/// <param name="name: name of the User Network Profile to be modified"></param> 
		/// <param name="userNP: User Network Porfile to be modified"></param> 
		/// <returns>Error code to indicate success or failure"</returns>
		[OperationContract]
		EnumErrorCode ModifyUserNtwkProf(string name, CUserNtwkProf userNP);

		/// <summary>
		/// Delete a user network profile based on its name
		/// </summary> 
		/// <param name="npName: name of the User Network Profile to be deleted"></param> 
		/// <returns>Error code to indicate success or failure"</returns>
		[OperationContract]
		EnumErrorCode DeleteUserNtwkProf(string npName);

		/// <summary>
		/// Gets the User Network Profile name that best matches the requested connection parameters.
		/// </summary> 
		/// <param name="networkName: The name of the network to connect to"></param> 
		/// <param name="media: The connection media type"></param> 
		/// <param name="npName: The name of the best matching profile"></param> 
		/// <returns>Error code to indicate success or failure"</returns>
		[OperationContract]
		EnumErrorCode GetNtwkProfForNetwork(string networkName, EnumMediaType media, out string npName);

		/// <summary>
		/// Adds or modifies a User Network Profile rule; that is, a rule that determines the profile
		/// engine's response to a connection.
		/// To delete a rule, use DeleteNtwkProfRule
		/// </summary> 
		/// <param name="rule: the rule to be applied"></param> 
		/// <returns>Error code to indicate success or failure"</returns>
		[OperationContract]
		EnumErrorCode SetNtwkProfRule(CNtwkProfRule rule);

		/// <summary>
		/// Delete a user network profile rule matching network name
		/// </summary> 
		/// <param name="rule: The rule to be deleted"></param> 
		/// <returns>Error code to indicate success or failure"</returns>
		[OperationContract]
		EnumErrorCode DeleteNtwkProfRule(CNtwkProfRule rule);

		/// <summary>
		/// Get all the user network profile rules
		/// </summary> 
		/// <param name="userRules: the retrieved user network profile rules"></param> 
		/// <returns>Error code to indicate success or failure"</returns>
		[OperationContract]
		EnumErrorCode GetUserNtwkProfRules(out List<CNtwkProfRule> userRules);
	}
}
