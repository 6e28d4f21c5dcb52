/*
 * Reads and stores VPN gateway choices through the bus and user settings. The gateway list comes
 * from the "gatewaysList" bus variable as newline-separated text. The user's choice is written
 * either to the bus as "selectedGatewayName" or to settings, and is read back with the bus taking
 * priority. Each outcome is logged, and missing values come back as empty strings or lists.
 */
using System;
using System.Collections.Generic;
using sydeTix.EPcmdHelper;
using sydeTix.UIPluginApp.Util;
using sydeTix.Logger;

namespace sydeTix.UIPluginApp.ViewModel
{
    internal class VPNGatewayViewModel : BaseWindowViewModel
    {
        private static string GetVpnGatewaysFromBus()
        {
            string vpnGateways = EPCmdProxy.Instance.GetBusVariableValue("gatewaysList", false);
            if (string.IsNullOrEmpty(vpnGateways))
            {
                _log.Info("Failed to retrieve the VPN Gateway List from BUS.");
            }
            else
            {
                _log.Info("Successfully retrieved the VPN Gateway List from Bus : {0}", vpnGateways);
            }
            
            return vpnGateways;
        }


        public static List<string> GetVpnGateways()
        {
            List<string> retLst = new List<string>();
            string vpnGateways = GetVpnGatewaysFromBus();
            if (!string.IsNullOrEmpty(vpnGateways))
            {
                // Outer whitespace is trimmed and the text is split on '\n'; blank entries from
                // repeated newlines are removed. For example, "gw1\ngw2\n\n" becomes ["gw1",
                // "gw2"].
                retLst.AddRange(vpnGateways.Trim().Split('\n'));
                retLst.RemoveAll(string.IsNullOrEmpty);
            }
            return retLst;
        }

        public static void SetSelectedGatewayToReg(string selGateway)
        {
            UISettings.Instance.Gateway = selGateway;
            _log.Info("Gateway {0} set to registry - HKCU Preferences", selGateway);
        }


        /// <summary>
        /// Static field initializers run before any static method of the type is first used, so
        /// placing this field after the methods still gives them a logger.
        /// </summary>
        private readonly static IAppLog _log = new AppLog("", true);

        public static void SetSelectedGatewayToBus(string selGateway)
        {
            BusVariable busVariable = new BusVariable("selectedGatewayName", selGateway);
            // On failure this only logs and returns; nothing is written to settings instead.
            if (!EPCmdProxy.Instance.SetBusVariable(busVariable, true))
            {
                _log.Info("Failed to set the selected gateway to bus");
                return;
            }

            _log.Info("Successfully set selected gateway : {0}", selGateway);
        }

        public static string RetrieveSelectedGatewayFromBus()
        {
            string gateway = EPCmdProxy.Instance.GetBusVariableValue("selectedGatewayName");

            if (!string.IsNullOrEmpty(gateway))
            {
                _log.Info("Successfully retrieved the selected gateway from bus");
            }
            else
            {
                // Falls back to the stored setting, with null turned into an empty string so this
                // method never returns null.
                gateway = UISettings.Instance.Gateway ?? string.Empty;

                if (!string.IsNullOrEmpty(gateway))
                {
                    _log.Info("Successfully retrieved the selected gateway from the registry");
                }
                else
                {
                    _log.Info("Failed to retrieve the selected gateway from bus or registry");
                }
            }

            _log.Info("Selected Gateway : {0}", gateway);

            return gateway;
        }

        public static string RetrieveDefaultGatewayFromBus()
        {
            // Null is turned into an empty string, so callers always get a string.
            string gateway = EPCmdProxy.Instance.GetBusVariableValue("defaultGatewayName") ?? string.Empty;

            if (!string.IsNullOrEmpty(gateway))
            {
                _log.Info("Successfully retrieved the default gateway from bus");
            }
            else
            {
                _log.Info("Failed to retrieve the default gateway from bus");
            }

            _log.Info("Default Gateway : {0}", gateway);

            return gateway;
        }

        /// <summary>
        /// Nothing to release, since every member of this class is static.
        /// </summary>
        protected override void CleanUp()
        {
        }
    }
}
