using sydeTix.ClientDefinitions;
using sydeTix.EngineDefinitions;
using sydeTix.NetworkTranslation;
using sydeTix.NetworkAPI;
using System.Text;
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.TranslationBase;
using System.ServiceModel;
using System;

namespace sydeTix.WCFNetworkService
{
  /// <summary>
  /// One service instance is created per client session, so each session gets its own
  /// NetworkUtility. Reentrant concurrency lets the instance accept another call while one of its
  /// own outgoing calls is still pending. UseSynchronizationContext is false so calls run on
  /// service threads rather than being queued to a UI thread.
  /// </summary>
  [ServiceBehaviorAttribute(
	  Name = "NetworkProvider",
	  Namespace = "http://sydeTix.WCFNetworkService",
	  ConcurrencyMode = ConcurrencyMode.Reentrant,
	  InstanceContextMode = InstanceContextMode.PerSession,
	  UseSynchronizationContext = false
	  )]
	public class NetworkService:INetworkService
  {
    /// <summary>
    /// A static constructor runs once per AppDomain, before the first instance is created. This
    /// registers the event translator once, however many sessions are opened.
    /// </summary>
    static NetworkService()
    {
      EventTranslatorTask.Instance.RegisterTranslator(new EventTranslator());
    }
    /// <summary>
    /// Created together with the service instance, so it lives exactly as long as the client's
    /// session.
    /// </summary>
    NetworkAPI.NetworkUtility _networkAPI = new NetworkUtility();
	IAppLog _log;
    public NetworkService()
    {
		_log = new AppLog("", true);
    }

    /// <summary>
    /// Returns true only when the engine call succeeds and its result translates to a non-null
    /// table. On failure the caller's annotationTable is left exactly as it was sent.
    /// </summary>
    public bool GetLocalizedAnnotations(CCookieInfo clientCookie, ref Dictionary<string, CAnnotationItem> annotationTable)
    {
      CookieInfo engineCookie = Translate2EngineData.Convert(clientCookie);
      // A fresh engine dictionary is passed by ref, so whatever the client sent in annotationTable
      // is never forwarded to the engine.
      Dictionary<string, AnnotationItem> enginedict = new Dictionary<string, AnnotationItem>();
      if (_networkAPI.GetLocalizedAnnotations(engineCookie, ref enginedict))
      {
        annotationTable = Translate2ClientContract.Convert(enginedict);
        if (annotationTable != null) return true;
      }
      return false;
    }

    /// <summary>
    /// The client's list goes straight to the engine by ref, and the engine's result comes back
    /// unchanged, with no translation step.
    /// </summary>
    public bool GetProfiles(ref List<string> profileList)
    {
      return _networkAPI.GetProfiles(ref profileList);
    }

    /// <summary>
    /// The engine profile is translated even when the lookup finds nothing, so a missing profile
    /// produces whatever the translator makes of that result.
    /// </summary>
    public CNetworkProfile GetProfile(string profileName)
    {
		NetworkProfile networkProfile = _networkAPI.GetProfile(profileName);
		return Translate2ClientContract.Convert(networkProfile);
	}

    public bool AddProfile(CNetworkProfile netProfile)
    {
      return _networkAPI.AddProfile(Translate2EngineData.Convert(netProfile));
    }

    /// <summary>
    /// Chooses the engine call from the runtime type of the argument. A campus profile sent through
    /// this general method still reaches the campus-specific modify.
    /// </summary>
    public bool ModifyProfile(CNetworkProfile netProfile)
    {
      bool result = false;
      if (netProfile is CCampusNetworkProfile)
      {
        // The as cast yields null if the translated object is not a CampusNetworkProfile, and that
        // null is then passed to the engine.
        result = _networkAPI.ModifyCampusProfile(Translate2EngineData.Convert(netProfile) as CampusNetworkProfile);
      }
      else
        result = _networkAPI.ModifyProfile(Translate2EngineData.Convert(netProfile));
      return result;
    }

    public bool DeleteProfile(string profileName)
    {
      return _networkAPI.DeleteProfile(profileName);
    }

    public bool KeepAlive()
    {
      return _networkAPI.KeepAlive();
    }

    /// <summary>
    /// The engine settings are always translated, with no success check in between.
    /// </summary>
    public CAutoConnectSettings GetAutoConnectSettings()
    {
      CAutoConnectSettings dSettings = null;
      dSettings = Translate2ClientContract.Convert(_networkAPI.GetAutoConnectSettings());
      return dSettings;
    }
	/// <summary>
	/// Enables client program to set up its auto connect settings, a list of networks to auto connect and a list of networks to avoid.
	/// </summary> 
	/// <param name="dSettings: user defined setting"></param> 
	/// <returns> true if success false otherwise
	/// </returns>  "
	public bool SetAutoConnectToNetworks(CAutoConnectSettings dSettings)
    {
      return _networkAPI.SetAutoConnectToNetworks(Translate2EngineData.Convert(dSettings));
    }
	/// <summary>
	/// Determine if auto connect is setup to sydeTix networks only
	/// </summary> 
	/// <returns>True if the network manager auto connects to sydeTix networks only
	/// </returns>  "
	public bool ShowiPassNetworkOnly()
    {
      return _networkAPI.ShowiPassNetworkOnly();
    }

	/// <summary>
	/// Enable/disable auto connect to sydeTix networks only
	/// </summary> 
	/// <param name="sydeTixNetworksOnly: true to auto connect to sydeTix networks only"></param> 
	/// <returns>True if the method succeeds
	/// </returns>  "
	public bool SetShowiPassNetworkOnly(bool sydeTixNetworksOnly)
    {
      return _networkAPI.SetShowiPassNetworksOnly(sydeTixNetworksOnly);
    }
	/// <summary>
	/// Do the same thing as AddProfile, but it supports more fields than the base class.  
	/// </summary> 
	/// <param name="netProfile: Campus specific nework profile"></param> 
	/// <returns>True if the method succeeds
	/// </returns>  "
	public bool AddCampusProfile(CCampusNetworkProfile netProfile)
    {
      return _networkAPI.AddCampusProfile(Translate2EngineData.Convert(netProfile));
    }
	/// <summary>
	/// Modifies a certain campus network profile
	/// </summary> 
	/// <param name="netProfile: campus profile with the same name as profile to be modified"></param> 
	/// <returns>True if the method succeeds
	/// </returns>  "
	public bool ModifyCampusProfile(CCampusNetworkProfile netProfile)
    {
      return _networkAPI.ModifyCampusProfile(Translate2EngineData.Convert(netProfile));
    }
	/// <summary>
	/// Retrieves the names of the campus profiles.
	/// </summary> 
	/// <param name="profileList: list containing names of profiles retrieved"></param> 
	/// <returns>True if the method succeeds
	/// </returns>  "
	public bool GetCampusProfiles(ref List<string> profileList)
    {
      return _networkAPI.GetCampusProfiles(ref profileList);
    }
	/// <summary>
	/// Retrieves the campus profiles.
	/// </summary> 
	/// <param name="campusProfileList: List of campus profile retrieved"></param> 
	/// <returns>True if the method succeeds
	/// </returns>  "
	public bool GetCampusProfileList(ref List<CCampusNetworkProfile> campusProfileList)
    {
      // The output list is always replaced with a new one, so the caller never gets back the list
      // it sent. If the engine adds nothing, the caller receives an empty list.
      List<CampusNetworkProfile> dCampusProfiles = new List<CampusNetworkProfile>();
      campusProfileList = new List<CCampusNetworkProfile>();
      // Profiles the engine returns are translated even when it reports failure, so a partial list
      // can come back together with false.
      bool bResult = _networkAPI.GetCampusProfiles(ref dCampusProfiles);
      foreach (CampusNetworkProfile dCampusProfile in dCampusProfiles)
      {
        // Each engine profile is converted one at a time and kept in the engine's order.
        campusProfileList.Add(Translate2ClientContract.Convert(dCampusProfile));
      }
      return bResult;
    }
	/// <summary>
	/// Gets information about a certain campus profile by its name.
	/// </summary> 
	/// <param name="profileName: Name of the profile requested"></param> 
	/// <returns>An object that contains network profile information that complies with CCampusNetworkProfile definition 
	/// and contains valid data if it successfully retrieves one; null otherwise..
	/// </returns> 
    public CCampusNetworkProfile GetCampusProfile(string profileName)
    {
		// Like GetProfile, the result is translated without first checking that the lookup
		// succeeded.
		CampusNetworkProfile campusProfile = _networkAPI.GetCampusProfile(profileName);
		return Translate2ClientContract.Convert(campusProfile);
	}
	/// <summary>
	/// Retrieve a list of supported campus auth protocols.
	/// </summary> 
	/// <param name="dCampusAuthProtocols: A list of supported protocols supported"></param> 
	/// <returns>True if succeeds, false otherwise..
	/// </returns>  "
	public bool GetSupportedCampusAuthProtocolList(ref List<CCampusAuthProtocol> dCampusAuthProtocols)
    {
		if (dCampusAuthProtocols == null)
			dCampusAuthProtocols = new List<CCampusAuthProtocol>();

		// The engine returns its own list, and the translated result replaces the ref argument
		// entirely.
		List<CampusAuthProtocol> authProtocol = _networkAPI.GetSupportedCampusAuthProtocolList();
		dCampusAuthProtocols = Translate2ClientContract.Convert(authProtocol);
		// Success here means only that translation produced a non-null list. An empty list still
		// counts as success.
		if (dCampusAuthProtocols != null)
			return true;
		else
			return false;
	}
	/// <summary>
	/// Retrieve a list of supported outer tunnel identities
	/// </summary> 
	/// <param name="accountNames: List of Outer tunnel names supported"></param> 
	/// <param name="outerTunnelFormats: List of Outer tunnel formats supported"></param> 
	/// <returns>True if succeeds, false otherwise
	/// </returns>  "
	public bool GetOuterTunnelIdentityList(out List<string> accountNames, out List<string> outerTunnelFormats)
	{
		// Whatever the engine assigns becomes the result.
		return (_networkAPI.GetOuterTunnelIdentityList(out accountNames, out outerTunnelFormats));
	}
	/// <summary>
	/// Retrieve a list of supported inner tunnel identities
	/// </summary> 
	/// <param name="accountNames: List of inner tunnel identities supported"></param> 
	/// <param name="innerTunnelFormats: List of inner tunnel formats supported"></param> 
	/// <returns>True if succeeds, false otherwise
	/// </returns>  "
	public bool GetInnerTunnelIdentityList(out List<string> accountNames, out List<string> innerTunnelFormats)
	{
		// Same pattern as the outer tunnel list: the engine fills both.
		return (_networkAPI.GetInnerTunnelIdentityList(out accountNames, out innerTunnelFormats));
	}
	/// <summary>
	/// Retrieve a list of supported campus connection methods.
	/// </summary> 
	/// <param name="campusConMethodsList: A list of supported campus connection methods supported"></param> 
	/// <returns>True if succeeds, false otherwise
	/// </returns>  "
	public bool GetCampusConMethods(ref List<string> campusConMethodsList)
    {
		// The names come back directly from the engine without translation.
		return _networkAPI.GetCampusConMethods(ref campusConMethodsList);
	}
	/// <summary>
	/// Retrieve campus connection method by its name
	/// </summary> 
	/// <param name="campusConMethodName: Connection method name"></param> 
	/// <param name="dCampusConMethod: connection method returned"></param> 
	/// <returns>True if succeeds, false otherwise
	/// </returns>  "
	public bool GetCampusConMethod(string campusConMethodName, ref CCampusConMethod dCampusConMethod)
    {
		// Stays false unless the engine succeeds and the translated method is non-null.
		bool bRetValue = false;
		// The engine fills this instance in place through ref.
		CampusConMethod campusConMethod = new CampusConMethod();
		bRetValue = _networkAPI.GetCampusConMethod(campusConMethodName, ref campusConMethod);
		// The caller's dCampusConMethod is overwritten only on success. On failure it keeps the
		// value the client sent.
		if (bRetValue)
		{
			dCampusConMethod = Translate2ClientContract.Convert(campusConMethod);
			// A null translation is reported as failure even if the engine call succeeded.
			if( dCampusConMethod == null)
				bRetValue = false;
		}
		return bRetValue;
	}
	/// <summary>
	/// Enables client program to add campus connection method into the config file.
	/// </summary> 
	/// <param name="dCampusConMethod: Campus connection method to be added"></param> 
	/// <returns> true if success false otherwise
	/// </returns> 
    public bool AddCampusConMethod(CCampusConMethod dCampusConMethod)
    {
      return _networkAPI.AddCampusConMethod(Translate2EngineData.Convert(dCampusConMethod));
    }
	/// <summary>
	/// Modifies a certain campus connection method.
	/// </summary> 
	/// <param name="oldConMethodName: name of the campus connection method to be modified"></param> 
	/// <param name="dCampusConMethod: Campus connection method to be modified"></param> 
	/// <returns> true if success false otherwise
	/// </returns>  
    public bool ModifyCampusConMethod(string oldConMethodName, CCampusConMethod dCampusConMethod)
    {
      // The old name identifies the entry to change, so the new method may carry a different name.
      return _networkAPI.ModifyCampusConMethod(oldConMethodName, Translate2EngineData.Convert(dCampusConMethod));
    }
	/// <summary>
	/// Delete connection method from Profile XML based on name.
	/// </summary> 
	/// <param name="campusConMethod: name of the campus connection method to be deleted"></param> 
	/// <returns> true if success false otherwise
	/// </returns> 
    public bool DeleteCampusConMethod(string campusConMethod)
    {
      return _networkAPI.DeleteCampusConMethod(campusConMethod);
    }
	/// <summary>
	/// Enables client program to delete campus profile.
	/// </summary> 
	/// <param name="netProfile: Campus specific network profile"></param> 
	/// <returns> true if success false otherwise
	/// </returns> 
    public bool DeleteCampusProfile(CCampusNetworkProfile netProfile)
    {
      // The engine deletes using the whole translated profile, not just the name.
      return _networkAPI.DeleteCampusProfile(Translate2EngineData.Convert(netProfile));
    }
	/// <summary>
	/// Export Campus Configuration Data.
	/// </summary> 
	/// <param name="exportLocation: Campus Configuration Export Path"></param> 
	/// <returns> true if success false otherwise
	/// </returns> 
    public bool ExportCampusConfigData(string exportLocation)
    {
		bool bRetValue = false;
		bRetValue = _networkAPI.ExportCampusConfigData(exportLocation);
		return bRetValue;
    }
	/// <summary>
	/// Converts a campus profile and returns the converted profile together with its connection method
	/// </summary> 
	/// <param name="campusProfile: campus profile to be converted; receives the converted profile"></param> 
	/// <param name="connectionMethod: connection method of the converted profile"></param> 
	/// <returns>True if the method succeeds
	/// </returns>  "
	public bool ConvertToOmCampusNetwork(ref CCampusNetworkProfile campusProfile, out CCampusConMethod connectionMethod)
    {
		// connectionMethod is set to null first so that it is definitely assigned on every return
		// path.
		bool bRetval = false;
		connectionMethod = null;
		// The incoming profile is translated once. The engine may then replace it through ref.
		CampusNetworkProfile connectionProfile = Translate2EngineData.Convert(campusProfile);
		CampusConMethod campusConnectionMethod = new CampusConMethod();

		// The engine fills both the converted profile and its connection method.
		bRetval = _networkAPI.ConvertToOmCampusNetwork(ref connectionProfile, out campusConnectionMethod);
		// Both outputs are written back only on success. On failure the caller keeps its original
		// profile and receives a null method.
		if (bRetval)
		{
			campusProfile = Translate2ClientContract.Convert(connectionProfile);
			connectionMethod = Translate2ClientContract.Convert(campusConnectionMethod);
		}
		return bRetval;
    }
	/// <summary>
	/// Enable/disable the preferrence to use MB network
	/// </summary> 
	/// <param name="preferMBNetwork: true to use MB network; false not to use"></param> 
	/// <returns>True if the method succeeds
	/// </returns>  "
	public bool SetMBNetworkPreferred(bool preferMBNetwork)
    {
      return _networkAPI.SetMBNetworkPreferred(preferMBNetwork);
    }
	/// <summary>
	/// Whether MB network is currently preferred for use
	/// </summary> 
	/// <returns>True if MB network preferred
	/// </returns> "
	public bool IsMBNetworkPreferred()
    {
      return _networkAPI.IsMBNetworkPreferred();
    }
	/// <summary>
	/// Updated usage time alert values: high, low and timeinterval when no data connection & when data network already connected
	/// </summary> 
	/// <param name="userUsageAlerts: A list of time usage limits that needs to be set."></param> 
	/// <returns>true if success false otherwise.
	/// </returns> "
	public bool UpdateUserUsageLimits(List<CUserUsageAlert> userUsageAlerts)
    {
      // The whole list is translated in one call, so the engine receives every alert in a single
      // update.
      return _networkAPI.UpdateUserUsageLimits(Translate2EngineData.Convert(userUsageAlerts));
    }
	/// <summary>
	/// Get user time usages and updated time usage alert values: high, low and timeinterval when no data connection & when data network already connected
	/// </summary> 
	/// <param name="userUsageAlerts: A list of time usage limits retrieved."></param> 
	/// <returns>true if success false otherwise.
	/// </returns> "
	public bool GetUserUsageLimits(out List<CUserUsageAlert> userUsageAlerts)
    {
		// Null unless the engine succeeds. A failed call never returns a partly translated list.
		userUsageAlerts = null;
		List<UserUsageAlert> userUsageAlertList;
		bool bRet = _networkAPI.GetUserUsageLimits(out userUsageAlertList);
		if (bRet)
		{
			userUsageAlerts = Translate2ClientContract.Convert(userUsageAlertList);
		}
		return bRet;
    }

	/// <summary>
	/// Register as an usage updater
	/// </summary> 
	/// <returns>True if the operations succeeds</returns> "
	public bool UsageUpdateRegistered()
    {
      // Registration is tracked by the engine, not by this session instance.
      return _networkAPI.UsageUpdateRegistered();
    }

	/// <summary>
	/// Unregister as an usage updater
	/// </summary> 
	/// <returns>True if the operations succeeds</returns> "
	public bool UsageUpdateUnRegistered()
    {
      return _networkAPI.UsageUpdateUnRegistered();
    }

	/// <summary>
	/// Whether User Network Profiles are enabled
	/// </summary> 
	/// <returns>True if enabled, false otherwise</returns>
    public bool IsUserNtwkProfsEnabled()
    {
		return _networkAPI.IsUserNtwkProfsEnabled();
    }

	/// <summary>
	/// Retrieve the names of all the user network profiles
	/// </summary> 
	/// <param name="userNPs: list of User Network Profile names"></param> 
	/// <returns>True if the method succeeds </returns>
	public bool GetUserNtwkProfNames(out List<string> userNPs)
    {
		  // The out parameter goes straight through to the engine, so this method does not assign
		  // it itself.
		  return _networkAPI.GetUserNtwkProfNames(out userNPs);
    }

	/// <summary>
	/// Retrieves a specific user network profile, given its name
	/// </summary> 
	/// <param name="npName: name of the User Network Profile"></param> 
	/// <param name="userNP: the returned User Network Profile"></param> 
	/// <returns>SuccessCode if the method succeeds; failure code otherwise </returns>
	public EnumErrorCode GetUserNtwkProf(string npName, out CUserNtwkProf userNP)
	{
		// The engine assigns this through out, and it may be null when the lookup fails.
		UserNtwkProf engineNtwkProf = null;
		EnumErrorCode retVal = _networkAPI.GetUserNtwkProf(npName, out engineNtwkProf);

		// The profile is translated whatever code the engine returned, so a failure code can come
		// back together with a translated empty or null profile.
		userNP = Translate2ClientContract.Convert(engineNtwkProf);
	  return retVal;
	}

	/// <summary>
	/// Add a new network profile - also known as a Location
	/// </summary> 
	/// <param name="userNP: The User network profile to be added"></param> 
	/// <returns>Status code if the profile addition succeeds</returns>
    public EnumErrorCode AddUserNtwkProf(CUserNtwkProf userNP)
    {
		// Any validation of the new profile happens in the engine, which reports the outcome as a
		// status code.
		UserNtwkProf engineNtwkProf = Translate2EngineData.Convert(userNP);
      return _networkAPI.AddUserNtwkProf(engineNtwkProf);
    }

	/// <summary>
	/// Updates an existing user network profile
	/// </summary> 
	/// <param name="name: name of the User Network Profile to be modified"></param> 
	/// <param name="userNP: User Network Porfile to be modified"></param> 
	/// <returns>Status code if the profile modification succeeds</returns>
	public EnumErrorCode ModifyUserNtwkProf(string name, CUserNtwkProf userNP)
    {
		// The name selects the existing profile, so the profile passed in may carry a different
		// name.
		UserNtwkProf engineNtwkProf = Translate2EngineData.Convert(userNP);
      return _networkAPI.ModifyUserNtwkProf(name, engineNtwkProf);
    }

	/// <summary>
	/// Delete a user network profiles based on its name.
	/// </summary> 
	/// <param name="npName: name of the User Network Profile to be deleted"></param> 
	/// <returns>Status code if the profile deletion succeeds</returns>
	public EnumErrorCode DeleteUserNtwkProf(string npName)
    {
      return _networkAPI.DeleteUserNtwkProf(npName);
    }

	/// <summary>
	/// Gets the User Network Profile name that best matches the requested connection parameters.
	/// </summary> 
	/// <param name="networkName: The name of the network to connect to."></param> 
	/// <param name="media: The connection media type."></param> 
	/// <param name="npName: The name of the best matching profile."></param> 
	/// <returns>Status code if the profile search succeeds</returns>
    public EnumErrorCode GetNtwkProfForNetwork(string networkName, EnumMediaType media, out string npName)
    {
		// The media type is passed through unchanged, and the engine chooses the best match.
		return _networkAPI.GetNtwkProfForNetwork(networkName, media, out npName);
	}

	/// <summary>
	/// Manipulates User Network Profile rules;
	/// </summary> 
	/// <param name="rule: The rule to be applied."></param> 
	/// <returns>Method return code if the rule operation succeeds</returns>
    public EnumErrorCode SetNtwkProfRule(CNtwkProfRule rule)
    {
      // The engine decides whether this adds a new rule or replaces an existing one.
      return _networkAPI.SetNtwkProfRule(Translate2EngineData.Convert(rule));
    }

	/// <summary>
	/// Deletes a User Network Profile rule;
	/// </summary> 
	/// <param name="rule: The rule to be deleted."></param> 
	/// <returns>Method return code if the rule is deleted successfully.</returns>
	public EnumErrorCode DeleteNtwkProfRule(CNtwkProfRule rule)
	{
		return _networkAPI.DeleteNtwkProfRule(Translate2EngineData.Convert(rule));
	}

	/// <summary>
	/// Gets all the user network profile rules.
	/// </summary> 
	/// <param name="userRules: list of user rules retrieved."></param> 
	/// <returns>Status code if the user rules retrieval succeeds</returns>
    public EnumErrorCode GetUserNtwkProfRules(out List<CNtwkProfRule> userRules)
		{
			// Both start as null: the engine list is assigned through out, and the client list
			// stays null unless the engine succeeds.
			List<NtwkProfRule> engineNtwkProfRules = null;
			userRules = null;

			EnumErrorCode retVal = _networkAPI.GetUserNtwkProfRules(out engineNtwkProfRules);

			// Any code other than ERROR_SUCCESS leaves userRules null, even if the engine produced a
			// list.
			if(EnumErrorCode.ERROR_SUCCESS == retVal)
			{
				userRules = Translate2ClientContract.Convert(engineNtwkProfRules);
			}
			return retVal;
		}
	}
}
