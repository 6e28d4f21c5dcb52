using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
namespace sydeTix.NetworkSDK
{
	/// <summary>
	/// Caller-facing contract over the background service, with shapes that differ from
	/// NetworkServiceClient. Lists the proxy passes by ref are out values here. Tunnel identity
	/// lists are ReadOnlyCollection instead of List. Campus auth protocols and a campus connection
	/// method are returned directly instead of through a Boolean plus a ref argument. An
	/// implementation built on the proxy has to bridge each of these differences.
	/// </summary>
	public interface INetworkProvider
	{
		#region General & Localization APIs
		
		/// <summary>
		/// Because the dictionary is an out parameter, every implementation must assign it on every
		/// return path, including a false result. Callers should test the Boolean before using it.
		/// </summary>
		Boolean GetLocalizedAnnotations(CCookieInfo clientCookie, out Dictionary<String, CAnnotationItem> annotationTable);
		
		#endregion General & Localization APIs
	
		#region Profile & Campus Profile APIs
		
		/// <summary>
		/// Get the list of Profile Names
		/// </summary>
		/// <param name="profileNames">Profile name list to be filled</param>
		/// <returns>True if successful, otherwise false</returns>
		Boolean GetProfiles(out List<String> profileNames);
		
		/// <summary>
		/// Get the specified profile class
		/// </summary>
		/// <param name="profileName">Profile name</param>
		CNetworkProfile GetProfile(String profileName);
		
		/// <summary>
		/// Add new profile
		/// </summary>
		/// <param name="netProfile">Network profile</param>
		/// <returns>True if Added, otherwise False</returns>
		Boolean AddProfile(CNetworkProfile netProfile);
		
		/// <summary>
		/// Modifies the profile
		/// </summary>
		/// <param name="netProfile">Network profile</param>
		/// <returns>True if Modified, otherwise False</returns>
		Boolean ModifyProfile(CNetworkProfile netProfile);
		
		/// <summary>
		/// Delete a profile
		/// </summary>
		/// <param name="profileName">Network profile's name</param>
		/// <returns>True if deleted, otherwise False</returns>
		Boolean DeleteProfile(String profileName);
		
		/// <summary>
		/// Get the list of Campus Profile Names
		/// </summary>
		/// <param name="profileNames">Profile name list to be filled</param>
		/// <returns>True if successful, otherwise false</returns>
		Boolean GetCampusProfiles(out List<String> profileNames);
		
		/// <summary>
		/// Get the list of Campus Profiles
		/// </summary>
		/// <param name="campusProfileList">Campus Profile list to be filled</param>
		/// <returns>True if successful, otherwise false</returns>
		Boolean GetCampusProfileList(ref List<CCampusNetworkProfile> campusProfileList);
		
		/// <summary>
		/// Get the specified profile class
		/// </summary>
		/// <param name="profileName">Profile name</param>
		CCampusNetworkProfile GetCampusProfile(String profileName);
		
		/// <summary>
		/// Add new campus profile
		/// </summary>
		/// <param name="profile">Campus profile</param>
		/// <returns>True if Added, otherwise False</returns>
		Boolean AddCampusProfile(CCampusNetworkProfile profile);
		
		/// <summary>
		/// Modifies the campus profile
		/// </summary>
		/// <param name="profile">Campus profile</param>
		/// <returns>True if Modified, otherwise False</returns>
		Boolean ModifyCampusProfile(CCampusNetworkProfile profile);
		
		/// <summary>
		/// Deletes a campus profile
		/// </summary>
		/// <param name="profile">Campus profile</param>
		/// <returns>True if deleted, otherwise False</returns>
		Boolean DeleteCampusProfile(CCampusNetworkProfile profile);
		
		/// <summary>
		/// Retrive the supported WEP Key Index list
		/// </summary>
		/// <returns>ReadOnlyCollection of Key index values. Empty object is returned, if no educated list found</returns>
		System.Collections.ObjectModel.ReadOnlyCollection<Int32> GetWEPKeyIndexList();
		
		/// <summary>
		/// Retrives the wireless network security modes
		/// </summary>
		/// <returns>ReadOnly collection of Security Names that are supported. <c>Empty</c> object if failed</returns>
		System.Collections.ObjectModel.ReadOnlyCollection<String> GetNetworkSecurityModes();
		
		/// <summary>
		/// Retrives the Adhoc wireless network security modes
		/// </summary>
		/// <returns>ReadOnly collection of Security Names that are supported. <c>Empty</c> object if failed</returns>
		System.Collections.ObjectModel.ReadOnlyCollection<String> GetAdhocNetworkSecurityModes();
		
		/// <summary>
		/// Retrives the Campus wireless network security modes
		/// </summary>
		/// <returns>ReadOnly collection of Campus Security Names that are supported. <c>Empty</c> object if failed</returns>
		System.Collections.ObjectModel.ReadOnlyCollection<String> GetCampusSecurityModes();
		
		/// <summary>
		/// Gets the outer tunnel identity list
		/// </summary>
		/// <param name="accountNames">Account names collection on return</param>
		/// <param name="formats">Tunnel formats</param>
		/// <returns>True if obtained, otherwise false</returns>
		Boolean GetOuterTunnelIdentityList(out ReadOnlyCollection<String> accountNames, out ReadOnlyCollection<String> formats);
		
		/// <summary>
		/// Gets the inner tunnel identity list
		/// </summary>
		/// <param name="accountNames">Account names collection on return</param>
		/// <param name="formats">Tunnel formats</param>
		/// <returns>True if obtained, otherwise false</returns>
		Boolean GetInnerTunnelIdentityList(out ReadOnlyCollection<String> accountNames, out ReadOnlyCollection<String> formats);
		
		/// <summary>
		/// Gets the list of Campus authentication protocols supported
		/// </summary>
		List<CCampusAuthProtocol> GetSupportedCampusAuthProtocolList();

		#endregion Profile & Campus Profile APIs

		#region Common Network APIs
		
		/// <summary>
		/// Get the Network Autoconnect option currently set on sydeTix Connect
		/// </summary>
		/// <returns>Auto Connect settings</returns>
		CAutoConnectSettings GetAutoConnectSettings();
		
		/// <summary>
		/// Sets the Autoconnect to networks option
		/// </summary>
		/// <param name="settings">Autoconnect settings</param>
		/// <returns>True if successful, otherwise false</returns>
		Boolean SetAutoConnectToNetworks(CAutoConnectSettings settings);
		
		/// <summary>
		/// Checks if Only sydeTix Networks only option is set 
		/// </summary>
		/// <returns>True if set, otherwise false</returns>
		Boolean ShowiPassNetworkOnly();
		
		/// <summary>
		/// Sets the Show sydetix networks only option
		/// </summary>
		/// <param name="sydeTixNetworksOnly">True/False</param>
		/// <returns>True if set, otherwise false</returns>
		Boolean SetShowiPassNetworksOnly(Boolean sydeTixNetworksOnly);

		#endregion Common Network APIs

		#region Campus Connection Methods APIs
	
		/// <summary>
		/// Get the CampusConnectionMethods list
		/// </summary>
		/// <param name="connectionMethods">Connection Methods to be filled</param>
		Boolean GetCampusConnectionMethods(out List<String> connectionMethods);
		
		/// <summary>
		/// Get the given Campus Connection Method
		/// </summary>
		/// <param name="connectionMethodName">Connection method name</param>
		CCampusConMethod GetCampusConnectionMethod(String connectionMethodName);
		
		/// <summary>
		/// Adds the Campus Connection Method
		/// </summary>
		/// <param name="connectionMethod">Connection Method</param>
		/// <returns>True if added, otherwise false</returns>
		Boolean AddCampusConnectionMethod(CCampusConMethod connectionMethod);
		
		/// <summary>
		/// Modifies the campus connection method
		/// </summary>
		/// <param name="oldConnectionMethodName">Old Connection Method name, if the Connection Method is renaming</param>
		/// <param name="connectionMethod">Connection Method</param>
		/// <returns>True if Modified, otherwise false</returns>
		Boolean ModifyCampusConnectionMethod(String oldConnectionMethodName, CCampusConMethod connectionMethod);
		
		/// <summary>
		/// Deletes the supplied campus connection method
		/// </summary>
		/// <param name="connectionMethodName">Campus connection method name</param>
		/// <returns>True if deleted</returns>
		Boolean DeleteCampusConnectionMethod(String connectionMethodName);
		
		/// <summary>
		/// Converts the campus profile to a recipe that can be sent to OM for connection
		/// </summary>
		/// <param name="campusProfile">Campus network profile</param>
		/// <param name="connectionMethod">Connection method if out params and campus type set to Profiled</param>
		/// <returns>True if converted, otherwise false</returns>
		Boolean ConvertToOmCampusNetwork(ref CCampusNetworkProfile campusProfile, out CCampusConMethod connectionMethod);
		
		/// <summary>
		/// Exports the profiles and campus profiles to the config file specified
		/// </summary>
		/// <param name="exportLocation">Export location</param>
		/// <returns>True if the settings are exported, otherwise false</returns>
		Boolean ExportCampusConfigData(String exportLocation);

		#endregion Campus Connection Methods APIs

		#region Mobile Broadband Networks
		
		/// <summary>
		/// Sets the mobile broadband network preferred to wifi
		/// </summary>
		/// <param name="preferMBNetworks">True is preferred, otherwiee False</param>
		/// <returns>True, if set, otherwise false</returns>
		Boolean SetMBNetworkPreferred(Boolean preferMBNetworks);
		
		/// <summary>
		/// Checks is mobile broadband networks are preferred 
		/// </summary>
		/// <returns>True if preferred, else false</returns>
		Boolean IsMBNetworkPreferred();

		#endregion Mobile Broadband Networks
		
		#region Usage Meter APIs

		/// <summary>
		/// Updates the user usage alert limit
		/// </summary>
		/// <param name="userUsageAlerts">User Usage limit alert option</param>
		/// <returns>True if the usage limits are updated, otherwise false</returns>
		Boolean UpdateUserUsageLimits(List<CUserUsageAlert> userUsageAlerts);
		
		/// <summary>
		/// Gets the user usage limits
		/// </summary>
		/// <param name="userUsageAlerts">User usage limits on return</param>
		/// <returns>True if received, otherwise false</returns>
		Boolean GetUserUsageLimits(out List<CUserUsageAlert> userUsageAlerts);
		
		/// <summary>
		/// Keep the delegate passed here. Two separately written lambdas with the same body are
		/// different delegates and do not compare equal, so only the same instance can be handed to
		/// UnsubscribeUsageMeterUpdates.
		/// </summary>
		Boolean SubscribeUsageMeterUpdates(Action<CUsageMeterEventArg> handler);
		
		Boolean UnsubscribeUsageMeterUpdates(Action<CUsageMeterEventArg> handler);

		#endregion Usage Meter APIs

		/// <summary>
		/// This returns a plain Boolean, unlike the user network profile and rule calls below,
		/// which report EnumErrorCode.
		/// </summary>
		Boolean IsUserNtwkProfsEnabled();

		/// <summary>
		/// Only names come back here; each profile has to be fetched separately with
		/// GetUserNtwkProf.
		/// </summary>
		Boolean GetUserNtwkProfNames(out List<String> userNPs);

		/// <summary>
		/// userNP is always assigned, as any out parameter must be, but read it only after checking
		/// the returned code.
		/// </summary>
		EnumErrorCode GetUserNtwkProf(String npName, out CUserNtwkProf userNP);
		EnumErrorCode AddUserNtwkProf(CUserNtwkProf userNP);
		/// <summary>
		/// name is passed separately from userNP, so the stored name and the name inside userNP can
		/// differ.
		/// </summary>
		EnumErrorCode ModifyUserNtwkProf(String name, CUserNtwkProf userNP);
		EnumErrorCode DeleteUserNtwkProf(String npName);

		/// <summary>
		/// The lookup takes both a network name and an EnumMediaType. npName is always assigned,
		/// but use it only after the returned code has been checked.
		/// </summary>
		EnumErrorCode GetNtwkProfForNetwork(String networkName, EnumMediaType media, out String npName);

		/// <summary>
		/// Rules travel as whole CNtwkProfRule objects, both here and in DeleteNtwkProfRule, rather
		/// than by name.
		/// </summary>
		EnumErrorCode SetNtwkProfRule(CNtwkProfRule rule);
		EnumErrorCode DeleteNtwkProfRule(CNtwkProfRule rule);
		/// <summary>
		/// All user rules come back in one list. Check the returned code before using userRules, as
		/// with the other out results.
		/// </summary>
		EnumErrorCode GetUserNtwkProfRules(out List<CNtwkProfRule> userRules);
	}
}
