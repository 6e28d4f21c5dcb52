/*
 * Sets up and tears down Internet Connection Sharing over an ad-hoc Wi-Fi network.
 * StartConnectionSharing builds an ad-hoc profile from the SharedConnectionNetworkProfile, writes
 * it and associates through the native Wi-Fi context, then calls FlagConnectionSharing. That call
 * marks one connected connection as public and the Wi-Fi adapter's own connection as private. If
 * flagging fails, the ad-hoc profile is deleted again. StopConnectionSharing disables sharing on
 * the enumerated connections and deletes the profile. Every connection lookup goes through the COM
 * sharing manager created in the constructor, and failures whose message carries 0x80070005 come
 * back as EnumSCError.AccessDenied.
 */
using NETCONLib;
using INetConnection = NETCONLib.INetConnection;
using System;
using System.Linq;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.AdapterCommon;
using sydeTix.Logger;
using sydeTix.EngineDefinitions;
using sydeTix.BasicStructs;
using sydeTix.NetworkStructs;

namespace sydeTix.WiFi
{
    public class ICSMgr
    {
        /// <summary>
        /// COM sharing manager used both to enumerate connections and to get each connection's
        /// sharing configuration.
        /// </summary>
        private INetSharingManager netSharingManager;
        private IAppLog _log;

        /// <summary>
        /// Native Wi-Fi context that holds the ad-hoc profile; its DeviceDescription is matched
        /// against connection device names to find the private side.
        /// </summary>
        private INativeWifiContext _nativeAdapter;

        /// <summary>
        /// Being private, the parameterless constructor cannot be used from outside, so an instance
        /// always has a native context and a sharing manager.
        /// </summary>
        private ICSMgr()
        {

        }
        public ICSMgr(INativeWifiContext nativeAdapter)
        {
            _nativeAdapter = nativeAdapter;
            netSharingManager = new NetSharingManagerClass();
            _log = new AppLog("`telleNix: ");
        }
        /// <summary>
        /// Returns Failed unless setting the profile, associating and flagging all succeed. If the
        /// profile or the association fails, err is never touched and stays Failed. Exceptions are
        /// logged and swallowed, which also gives Failed.
        /// </summary>
        public EnumSCError StartConnectionSharing(SharedConnectionNetworkProfile profile, GenericAdapter targetAdapter, string enetAdapterName)
        {
            EnumSCError err;
            err = EnumSCError.Failed;
            try
            {
                _log.Info("Creating Ad-hoc network with SSID = {0} for connection sharing", profile.SSID);
                //Create an ad-hoc profile
                string adHocProfileStr = null;
                string networkName = profile.SSID;
                string networkKey = profile.NetworkKey;

                EnumErrorCode retVal = EnumErrorCode.ERROR_SUCCESS;
                WiFiNetwork network = new WiFiNetwork();
                network.NetworkName = networkName;
                // Independent mode produces an ad-hoc (peer-to-peer) network rather than an
                // infrastructure one.
                network.NetworkMode = EnumNetworkMode.Independent;
                network.SecurityEnabled = true;
                network.SecurityType = profile.SecurityType;
                network.PresharedKey = networkKey;

                NativeWifiProfileXml nativeWifiProfileXml = new NativeWifiProfileXml(network);
                adHocProfileStr = nativeWifiProfileXml.ToXml();
                

                retVal = _nativeAdapter.SetProfile(adHocProfileStr);
                if (retVal == EnumErrorCode.ERROR_SUCCESS)
                {
                    // Association is only tried once the profile was stored, using the same name
                    // the profile was built from.
                    retVal = _nativeAdapter.Associate(networkName);
                }
                else
                {
                    _log.Info("Failed to set ad-hoc network profile {0}", retVal);
                }

                if (retVal == EnumErrorCode.ERROR_SUCCESS)
                {
                    _log.Info("Sharing connection of Adapter {0}",targetAdapter.DeviceInfo.Description);
                    // The Ethernet adapter name is passed through so that adapter can be left out
                    // when choosing the public connection.
                    err = FlagConnectionSharing(true, targetAdapter, enetAdapterName);
                    if (err != EnumSCError.Success)
                    {
                        _log.Info("Failed to enable connection bridge {0}", err);
                        //Since failed to enable connection bridging, delete the ad-hoc profile anyway
                        _nativeAdapter.DeleteProfile(networkName);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Info("Exception {0}", e.Message);
            }
            return err;
        }
        /// <summary>
        /// Returns nothing, so callers cannot tell whether it failed. If enumerating connections
        /// throws, DeleteProfile is skipped and only a log line remains.
        /// </summary>
        public void StopConnectionSharing(SharedConnectionNetworkProfile profile, GenericAdapter targetAdapter)
        {
            try
            {
                _log.Info("Disabling Shared connection of Adapter {0}", targetAdapter.DeviceInfo.Description);
                // The disable path of FlagConnectionSharing never reads the Ethernet name, so an
                // empty string is enough.
                FlagConnectionSharing(false, targetAdapter, string.Empty);
                _nativeAdapter.DeleteProfile(profile.SSID);
            }
            catch (Exception e)
            {
                _log.Info("Exception {0}", e.Message);
            }
        }
        /// <summary>
        /// Walks every connection and returns the sharing configuration of the first one whose
        /// DeviceName equals privateConnectionName exactly (case-sensitive). When none matches,
        /// connInfo stays null and the result is Failed.
        /// </summary>
        private EnumSCError GetPrivateConnectionInformation(out INetSharingConfiguration connInfo, string privateConnectionName)
        {
            var errStatus = EnumSCError.Failed;
            connInfo = null;
            try
            {

                foreach (INetConnection conn in netSharingManager.EnumEveryConnection)
                {
                    var connProps = netSharingManager.get_NetConnectionProps(conn);
                    if (connProps == null)
                    {
                        continue;
                    }

                    if (!connProps.DeviceName.Equals(privateConnectionName))
                    {
                        continue;
                    }

                    connInfo = netSharingManager.get_INetSharingConfigurationForINetConnection(conn);
                    errStatus = EnumSCError.Success;
                    break;
                }
            }
            catch (Exception e)
            {
                _log.Info("Exception {0}", e.Message);
                errStatus = EnumSCError.Failed;
                // The COM error arrives only as message text, so the access-denied code is
                // detected by substring.
                if (e.Message.Contains("0x80070005"))
                {
                    errStatus = EnumSCError.AccessDenied;
                }
            }

            return errStatus;
        }

        /// <summary>
        /// On enable, the private configuration is resolved first, and its failure is returned
        /// unchanged. The loop then picks the first connected connection that passes the media
        /// filters, enables it as public and the private one as private, and stops. On disable,
        /// every connection with a sharing configuration is disabled. The result reflects the last
        /// connection that reached DisableSharing or threw, because each iteration overwrites
        /// errStatus.
        /// </summary>
        private EnumSCError FlagConnectionSharing(bool enable, GenericAdapter targetAdapter, string enetAdapterName)
        {
            EnumSCError errStatus = EnumSCError.Failed;
            INetSharingConfiguration privateConnConfig = null;
            if (enable)
            {
                _log.Info("Enabling connection Sharing");
                string targetConnName = _nativeAdapter.DeviceDescription;
                errStatus = GetPrivateConnectionInformation(out privateConnConfig, targetConnName);
                if (errStatus != EnumSCError.Success)
                {
                    return errStatus;
                }
                _log.Info("Setting private connection on adapter {0}", targetConnName);
            }
            else
            {
                _log.Info("Disabling connection Sharing");
            }
            foreach (INetConnection conn in netSharingManager.EnumEveryConnection)
            {
                try
                {
                    INetConnectionProps connProps = netSharingManager.get_NetConnectionProps(conn);
                    if (connProps == null)
                    {
                        continue;
                    }

                    if (enable)
                    {
                        // Only connections currently connected can be chosen as public;
                        // disconnected ones are skipped on enable only.
                        if (connProps.Status != tagNETCON_STATUS.NCS_CONNECTED)
                        {
                            continue;
                        }

                        _log.Info("ICS iconnnProps Adapter {0} targetadapter {1}", connProps.DeviceName, targetAdapter.DeviceInfo.Description);

                        // For a dial-up target only its own connection qualifies. For example, a
                        // target described as "Modem A" skips every connection whose DeviceName is
                        // not "Modem A". For an Ethernet target with a named adapter, the else
                        // branch skips that named adapter instead.
                        if (targetAdapter.DeviceInfo.Media == EnumMediaType.Dial && !(connProps.DeviceName.Equals(targetAdapter.DeviceInfo.Description)))
                        {
                            continue;
                        }
                        else if (!string.IsNullOrEmpty(enetAdapterName) && targetAdapter.DeviceInfo.Media == EnumMediaType.Ethernet && connProps.DeviceName.Equals(enetAdapterName))
                        {
                            continue;
                        }
                    }
                    _log.Info($"Flagging connection sharing on {connProps.DeviceName} . Enabled= {enable}");

                    INetSharingConfiguration sharingConfig = netSharingManager.get_INetSharingConfigurationForINetConnection(conn);
                    if (sharingConfig == null)
                    {
                        continue;
                    }

                    if (enable)
                    {
                        // The public side is enabled before the private side, and both use
                        // configurations from the same sharing manager.
                        sharingConfig.EnableSharing(tagSHARINGCONNECTIONTYPE.ICSSHARINGTYPE_PUBLIC);
                        privateConnConfig.EnableSharing(tagSHARINGCONNECTIONTYPE.ICSSHARINGTYPE_PRIVATE);
                        errStatus = EnumSCError.Success;
                        // Breaking here leaves exactly one connection marked public.
                        break;
                    }

                    // The disable path reaches this for every connection with a configuration,
                    // whatever its status.
                    sharingConfig.DisableSharing();
                    errStatus = EnumSCError.Success;
                }
                catch (Exception e)
                {
                    _log.Info("Exception {0}", e.Message);
                    errStatus = EnumSCError.Failed;
                    // A failure on one connection does not stop the loop; later connections are
                    // still processed and may reset errStatus.
                    if (e.Message.Contains("0x80070005"))
                    {
                        errStatus = EnumSCError.AccessDenied;
                    }
                }
            }

            return errStatus;
        }
    }
}
