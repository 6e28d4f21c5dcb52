/*
 * Client-side wrapper that forwards network profile, campus profile, connection method,
 * auto-connect, usage-limit and user network profile requests to the service proxy held by the
 * NetworkProviderFactory singleton. Nearly every public method follows one shape: call the proxy,
 * and on any exception ask the factory to reinitialize the proxy. If that reports success, the
 * method makes the same call once more, and a failure of that second call goes to the factory's
 * HandleCommunicationException. When no call completes, the method returns its starting value:
 * false, null or ERROR_FAIL. The security-mode and WEP key lists are built locally with no service
 * call, and all connection state lives in the factory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.EventSDK;

namespace sydeTix.NetworkSDK
{
    /// <summary>
    /// Holds no field other than the logger, and each method reads
    /// NetworkProviderFactory.Instance.ServiceProxy afresh, so every call goes to whatever proxy
    /// the factory currently holds.
    /// </summary>
    public class NetworkProvider : INetworkProvider
    {
        /// <summary>
        /// Used only by ReInitializeProxy, to record each reinitialization result and any exception
        /// it throws.
        /// </summary>
        readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// annotationTable starts as null and is handed to the service by ref, so it is still null
        /// when neither call returns.
        /// </summary>
        public Boolean GetLocalizedAnnotations(CCookieInfo clientCookie, out Dictionary<string, CAnnotationItem> annotationTable)
        {
            Boolean retVal = false;
            annotationTable = null;
            try
            {
                // First attempt; an exception here is neither logged nor passed on, and only
                // starts the reinitialize-and-retry path below.
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetLocalizedAnnotations(clientCookie, ref annotationTable);
            }
            catch (Exception)
            {
                // Retries only when the factory reports the proxy was rebuilt; if
                // ReInitializeProxy returns false, the method falls through with retVal still
                // false.
                if (ReInitializeProxy())
                {
                    try
                    {
                        // ServiceProxy is read again here rather than kept in a local, so the
                        // retry goes through the proxy that reinitialization left in place.
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetLocalizedAnnotations(clientCookie, ref annotationTable);
                    }
                    catch (Exception inE)
                    {
                        // Only the retry's exception reaches the factory handler; the method still
                        // returns normally with its default result.
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Same retry shape as GetLocalizedAnnotations; profileNames is null rather than an empty
        /// list when no call returns.
        /// </summary>
        public Boolean GetProfiles(out List<String> profileNames)
        {
            Boolean retVal = false;
            profileNames = null;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetProfiles(ref profileNames);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetProfiles(ref profileNames);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Returns the profile object directly, or null when neither attempt completes, so a null
        /// from the service and a failed call look the same to the caller.
        /// </summary>
        public CNetworkProfile GetProfile(String profileName)
        {
            CNetworkProfile retVal = null;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetProfile(profileName);

            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetProfile(profileName);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// On success the result is the service's own flag; false also covers the case where the
        /// service could not be reached at all.
        /// </summary>
        public Boolean AddProfile(CNetworkProfile netProfile)
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.AddProfile(netProfile);

            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.AddProfile(netProfile);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Mirrors AddProfile, sending the changed profile through the same retry path.
        /// </summary>
        public Boolean ModifyProfile(CNetworkProfile netProfile)
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.ModifyProfile(netProfile);

            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.ModifyProfile(netProfile);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Deletes by name, unlike DeleteCampusProfile, which sends the whole campus profile
        /// object.
        /// </summary>
        public Boolean DeleteProfile(String profileName)
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.DeleteProfile(profileName);

            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.DeleteProfile(profileName);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;
        }

        public Boolean KeepAlive()
        {
            Boolean retVal = false;
            try
            {
                // The factory's KeepAlive catches exceptions from the service itself, calls
                // ResetProxy and returns false, so a failed keep-alive usually shows up here as
                // false rather than as an exception.
                retVal = NetworkProviderFactory.Instance.KeepAlive();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.KeepAlive();
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;
        }
        /// <summary>
        /// Built locally without contacting the service: a fresh list of the four indexes 1 to 4 on
        /// each call.
        /// </summary>
        public ReadOnlyCollection<int> GetWEPKeyIndexList()
        {
            List<int> weKeyList = new List<int>();

            weKeyList.Add(1);
            weKeyList.Add(2);
            weKeyList.Add(3);
            weKeyList.Add(4);

            // AsReadOnly wraps the list rather than copying it; since the list is local, nothing
            // else can change what the caller sees.
            return weKeyList.AsReadOnly();
        }

        /// <summary>
        /// Seven fixed mode strings produced locally in this order; the service is not consulted,
        /// so adding a mode means editing this list.
        /// </summary>
        public ReadOnlyCollection<String> GetNetworkSecurityModes()
        {
            List<String> securityModeList = new List<string>();
            securityModeList.Add("None");
            securityModeList.Add("WEP-OPEN");
            securityModeList.Add("WEP-SHARED");
            securityModeList.Add("WPAPSK-TKIP");
            securityModeList.Add("WPAPSK-AES");
            securityModeList.Add("WPA2PSK-TKIP");
            securityModeList.Add("WPA2PSK-AES");

            return securityModeList.AsReadOnly();
        }

        /// <summary>
        /// Ad hoc subset: only three of the seven modes in GetNetworkSecurityModes are offered
        /// here.
        /// </summary>
        public ReadOnlyCollection<String> GetAdhocNetworkSecurityModes()
        {
            List<String> securityModeList = new List<string>();
            securityModeList.Add("None");
            securityModeList.Add("WEP-OPEN");
            securityModeList.Add("WPA2PSK-AES");

            return securityModeList.AsReadOnly();
        }

        /// <summary>
        /// Campus modes use their own names without the PSK part and list WPA2 before WPA; five
        /// entries, built locally.
        /// </summary>
        public ReadOnlyCollection<String> GetCampusSecurityModes()
        {
            List<String> securityModeList = new List<string>();
            securityModeList.Add("WPA2-AES");
            securityModeList.Add("WPA2-TKIP");
            securityModeList.Add("WPA-AES");
            securityModeList.Add("WPA-TKIP");
            securityModeList.Add("WEP-OPEN");

            return securityModeList.AsReadOnly();
        }

        /// <summary>
        /// Returns the service's flag and also sets both out collections, even when the flag is
        /// false.
        /// </summary>
        public Boolean GetOuterTunnelIdentityList(out ReadOnlyCollection<string> accountNames, out ReadOnlyCollection<string> formats)
        {
            // Start as empty lists, so when the service call never returns these are what get
            // wrapped below and the caller receives empty collections instead of null.
            List<string> excNames = new List<string>();
            List<string> fmts = new List<string>();
            Boolean retVal = false;
            try
            {
                // The out arguments replace the local lists when the call returns.
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetOuterTunnelIdentityList(out excNames, out fmts);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetOuterTunnelIdentityList(out excNames, out fmts);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            // Wrapping happens after both attempts, whatever their outcome.
            accountNames = excNames.AsReadOnly();
            formats = fmts.AsReadOnly();
            return retVal;
        }

        /// <summary>
        /// Same structure as GetOuterTunnelIdentityList, for the inner tunnel identities.
        /// </summary>
        public Boolean GetInnerTunnelIdentityList(out ReadOnlyCollection<string> accountNames, out ReadOnlyCollection<string> formats)
        {
            List<string> excNames = new List<string>();
            List<string> fmts = new List<string>();
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetInnerTunnelIdentityList(out excNames, out fmts);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetInnerTunnelIdentityList(out excNames, out fmts);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            accountNames = excNames.AsReadOnly();
            formats = fmts.AsReadOnly();
            return retVal;
        }

        /// <summary>
        /// Returns straight from inside the try blocks instead of using a result variable.
        /// </summary>
        public CAutoConnectSettings GetAutoConnectSettings()
        {
            try
            {
                return NetworkProviderFactory.Instance.ServiceProxy.GetAutoConnectSettings();
            }

            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return NetworkProviderFactory.Instance.ServiceProxy.GetAutoConnectSettings();
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            // Reached when the first call threw and either reinitialization failed or the retry
            // threw as well.
            return null;

        }

        /// <summary>
        /// Sends the whole settings object; a false result does not say whether the service
        /// rejected it or was unreachable.
        /// </summary>
        public Boolean SetAutoConnectToNetworks(CAutoConnectSettings settings)
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.SetAutoConnectToNetworks(settings);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.SetAutoConnectToNetworks(settings);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the service's show-only filter flag; false is also the result when the service
        /// cannot be reached, so "off" and "unreachable" look the same.
        /// </summary>
        public Boolean ShowiPassNetworkOnly()
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.ShowiPassNetworkOnly();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.ShowiPassNetworkOnly();
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes the flag that the method above reads; the value is passed straight to the
        /// service.
        /// </summary>
        public Boolean SetShowiPassNetworksOnly(Boolean sydeTixNetworksOnly)
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.SetShowiPassNetworkOnly(sydeTixNetworksOnly);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.SetShowiPassNetworkOnly(sydeTixNetworksOnly);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Campus profiles go through their own proxy calls, separate from the plain profile
        /// methods above.
        /// </summary>
        public Boolean AddCampusProfile(CCampusNetworkProfile profile)
        {
            Boolean retVal = false;

            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.AddCampusProfile(profile);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.AddCampusProfile(profile);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }

            return retVal;

        }

        /// <summary>
        /// Counterpart to AddCampusProfile, with the same failure reporting.
        /// </summary>
        public Boolean ModifyCampusProfile(CCampusNetworkProfile profile)
        {

            Boolean retVal = false;

            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.ModifyCampusProfile(profile);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.ModifyCampusProfile(profile);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;

        }

        /// <summary>
        /// Names only; GetCampusProfileList returns the full profile objects.
        /// </summary>
        public Boolean GetCampusProfiles(out List<string> profileNames)
        {
            Boolean retVal = false;
            profileNames = null;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetCampusProfiles(ref profileNames);

            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetCampusProfiles(ref profileNames);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;

        }

        /// <summary>
        /// ref, not out: this method assigns nothing to campusProfileList itself, and whatever list
        /// the caller passed is given to the service.
        /// </summary>
        public Boolean GetCampusProfileList(ref List<CCampusNetworkProfile> campusProfileList)
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetCampusProfileList(ref campusProfileList);

            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetCampusProfileList(ref campusProfileList);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;

        }
        
        /// <summary>
        /// Returns null both for an unreachable service and for a null returned by the service
        /// itself.
        /// </summary>
        public CCampusNetworkProfile GetCampusProfile(String profileName)
        {

            CCampusNetworkProfile profile = null;

            try
            {
                profile = NetworkProviderFactory.Instance.ServiceProxy.GetCampusProfile(profileName);

            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        profile = NetworkProviderFactory.Instance.ServiceProxy.GetCampusProfile(profileName);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }

            return profile;
        }

        /// <summary>
        /// The service's return value is discarded; the only signal is the list, which stays null
        /// when no call fills it.
        /// </summary>
        public List<CCampusAuthProtocol> GetSupportedCampusAuthProtocolList()
        {

            List<CCampusAuthProtocol> list = null;
            try
            {
                NetworkProviderFactory.Instance.ServiceProxy.GetSupportedCampusAuthProtocolList(ref list);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        NetworkProviderFactory.Instance.ServiceProxy.GetSupportedCampusAuthProtocolList(ref list);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }

            return list;
        }

        /// <summary>
        /// A null connectionMethod returns false without any service call or reinitialization.
        /// </summary>
        public bool AddCampusConnectionMethod(CCampusConMethod connectionMethod)
        {

            Boolean retVal = false;

            try
            {
                if (connectionMethod != null)
                {
                    retVal = NetworkProviderFactory.Instance.ServiceProxy.AddCampusConMethod(connectionMethod);
                }
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        if (connectionMethod != null)
                        {
                            retVal = NetworkProviderFactory.Instance.ServiceProxy.AddCampusConMethod(connectionMethod);
                        }
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }

            return retVal;

        }

        /// <summary>
        /// Sends oldConnectionMethodName together with the new object; as with
        /// AddCampusConnectionMethod, a null connectionMethod returns false with no service call.
        /// </summary>
        public bool ModifyCampusConnectionMethod(String oldConnectionMethodName, CCampusConMethod connectionMethod)
        {

            Boolean retVal = false;
            try
            {
                if (connectionMethod != null)
                {
                    retVal = NetworkProviderFactory.Instance.ServiceProxy.ModifyCampusConMethod(oldConnectionMethodName, connectionMethod);
                }

            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        if (connectionMethod != null)
                        {
                            retVal = NetworkProviderFactory.Instance.ServiceProxy.ModifyCampusConMethod(oldConnectionMethodName, connectionMethod);
                        }
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;

        }

        /// <summary>
        /// connectionMethods is null when no call returns.
        /// </summary>
        public Boolean GetCampusConnectionMethods(out List<string> connectionMethods)
        {

            Boolean retVal = false;
            connectionMethods = null;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetCampusConMethods(ref connectionMethods);

            }

            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetCampusConMethods(ref connectionMethods);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;

        }
        
        /// <summary>
        /// Turns the service's flag into the return value: the object comes back only when the
        /// service reported success.
        /// </summary>
        public CCampusConMethod GetCampusConnectionMethod(String campusConMethodName)
        {

            Boolean retVal = false;
            CCampusConMethod obj = null;
            try
            {

                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetCampusConMethod(campusConMethodName, ref obj);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetCampusConMethod(campusConMethodName, ref obj);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            // Drops any object the service filled in alongside a false result, so callers only
            // need to test for null.
            if(!retVal)
            {
                obj = null;
            }
            
            return obj;
            
        }

        /// <summary>
        /// Deletes by name, while DeleteCampusProfile takes the whole profile object.
        /// </summary>
        public Boolean DeleteCampusConnectionMethod(String campusConMethod)
        {

            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.DeleteCampusConMethod(campusConMethod);

            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.DeleteCampusConMethod(campusConMethod);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// The location string is passed to the service without any check here.
        /// </summary>
        public Boolean ExportCampusConfigData(String exportLocation)
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.ExportCampusConfigData(exportLocation);

            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.ExportCampusConfigData(exportLocation);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// campusProfile is by ref, so the service may hand back a different profile object;
        /// connectionMethod starts null and stays null unless a call returns.
        /// </summary>
        public bool ConvertToOmCampusNetwork(ref CCampusNetworkProfile campusProfile, out CCampusConMethod connectionMethod)
        {

            Boolean retVal = false;

            connectionMethod = null;

            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.ConvertToOmCampusNetwork(ref campusProfile, out connectionMethod);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.ConvertToOmCampusNetwork(ref campusProfile, out connectionMethod);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }

            return retVal;

        }

        /// <summary>
        /// Unlike DeleteProfile, this sends the full campus profile rather than a name.
        /// </summary>
        public Boolean DeleteCampusProfile(CCampusNetworkProfile netProfile)
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.DeleteCampusProfile(netProfile);

            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.DeleteCampusProfile(netProfile);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Shared recovery step for every retry path: asks the factory to rebuild its proxy and
        /// reports whether that worked.
        /// </summary>
        private Boolean ReInitializeProxy()
        {
            Boolean retVal = false;

            try
            {
                retVal = NetworkProviderFactory.Instance.ReInitializeProxy();
                // Logged whether the result is true or false, giving one Info entry per recovery
                // attempt.
                _log.Info("ReInitializing NetworkProvider Proxy. Result : {0}", retVal);
            }
            catch (Exception inE)
            {
                // An exception during reinitialization is logged and counted as false, so the
                // caller skips its retry instead of throwing.
                _log.Error(inE);
            }
            return retVal;
        }

        /// <summary>
        /// The preference flag is passed straight to the service.
        /// </summary>
        public Boolean SetMBNetworkPreferred(Boolean preferMBNetworks)
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.SetMBNetworkPreferred(preferMBNetworks);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.SetMBNetworkPreferred(preferMBNetworks);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Read side of SetMBNetworkPreferred; false also stands for a failed call.
        /// </summary>
        public bool IsMBNetworkPreferred()
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.IsMBNetworkPreferred();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.IsMBNetworkPreferred();
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sends the caller's alert list as one argument; false covers both a refusal and an
        /// unreachable service.
        /// </summary>
        public bool UpdateUserUsageLimits(List<CUserUsageAlert> userUsageAlerts)
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.UpdateUserUsageLimits(userUsageAlerts);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.UpdateUserUsageLimits(userUsageAlerts);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// userUsageAlerts is null unless a call returns.
        /// </summary>
        public bool GetUserUsageLimits(out List<CUserUsageAlert> userUsageAlerts)
        {
            userUsageAlerts = null;
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetUserUsageLimits(out userUsageAlerts);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetUserUsageLimits(out userUsageAlerts);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Registers the handler with the local event dispatcher before contacting the service, so
        /// it stays registered even when this method returns false.
        /// </summary>
        public bool SubscribeUsageMeterUpdates(Action<CUsageMeterEventArg> handler)
        {

            MobilityEngineEventDispatcher.RegisterEvent(handler);
            Boolean retVal = false;
            try
            {
                // Only tells the service that usage updates are wanted; the handler itself is
                // never sent.
                retVal = NetworkProviderFactory.Instance.ServiceProxy.UsageUpdateRegistered();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.UsageUpdateRegistered();
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Removes the handler locally first; a false result from the service does not put it back.
        /// </summary>
        public bool UnsubscribeUsageMeterUpdates(Action<CUsageMeterEventArg> handler)
        {

            MobilityEngineEventDispatcher.UnregisterEvent(handler);
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.UsageUpdateUnRegistered();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.UsageUpdateUnRegistered();
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// false means either that the feature is off or that the service could not be reached.
        /// </summary>
        public bool IsUserNtwkProfsEnabled()
        {
            Boolean retVal = false;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.IsUserNtwkProfsEnabled();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.IsUserNtwkProfsEnabled();
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// userNPs is null unless a call returns.
        /// </summary>
        public bool GetUserNtwkProfNames(out List<string> userNPs)
        {
            Boolean retVal = false;
            userNPs = null;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetUserNtwkProfNames(out userNPs);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetUserNtwkProfNames(out userNPs);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// The user network profile and rule methods return the service's EnumErrorCode rather than
        /// a flag, and ERROR_FAIL when neither call completes. userNP is null unless a call
        /// completes.
        /// </summary>
        public EnumErrorCode GetUserNtwkProf(string npName, out CUserNtwkProf userNP)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            userNP = null;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetUserNtwkProf(npName, out userNP);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetUserNtwkProf(npName, out userNP);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        public EnumErrorCode AddUserNtwkProf(CUserNtwkProf userNP)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.AddUserNtwkProf(userNP);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.AddUserNtwkProf(userNP);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        public EnumErrorCode ModifyUserNtwkProf(string name, CUserNtwkProf prof)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.ModifyUserNtwkProf(name, prof);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.ModifyUserNtwkProf(name, prof);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        public EnumErrorCode DeleteUserNtwkProf(string npName)
        {

            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.DeleteUserNtwkProf(npName);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.DeleteUserNtwkProf(npName);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// npName starts as string.Empty rather than null, unlike the out values of the other
        /// EnumErrorCode methods.
        /// </summary>
        public EnumErrorCode GetNtwkProfForNetwork(string networkName, EnumMediaType media, out string npName)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            npName = string.Empty;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetNtwkProfForNetwork(networkName, media, out npName);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetNtwkProfForNetwork(networkName, media, out npName);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;

        }

        /// <summary>
        /// Set and delete both take a full CNtwkProfRule object, and the result code comes straight
        /// from the service.
        /// </summary>
        public EnumErrorCode SetNtwkProfRule(CNtwkProfRule rule)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.SetNtwkProfRule(rule);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.SetNtwkProfRule(rule);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        public EnumErrorCode DeleteNtwkProfRule(CNtwkProfRule rule)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.DeleteNtwkProfRule(rule);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.DeleteNtwkProfRule(rule);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// userRules stays null when no call returns, so check the code before using the list.
        /// </summary>
        public EnumErrorCode GetUserNtwkProfRules(out List<CNtwkProfRule> userRules)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            userRules = null;
            try
            {
                retVal = NetworkProviderFactory.Instance.ServiceProxy.GetUserNtwkProfRules(out userRules);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        retVal = NetworkProviderFactory.Instance.ServiceProxy.GetUserNtwkProfRules(out userRules);
                    }
                    catch (Exception inE)
                    {
                        NetworkProviderFactory.Instance.HandleCommunicationException(inE);
                    }
                }
            }
            return retVal;
        }
    }
}
