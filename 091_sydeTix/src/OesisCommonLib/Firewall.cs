/*
 * Checks whether one firewall product is on, and switches it on, by invoking interface 11 on the
 * OesisManager singleton. The check parses OutParam for the value 1. The enable call sends no
 * input argument and reports success whenever no OesisException is thrown.
 */
using System;
using GenOpswatAdapter;
using sydeTix.Logger;

namespace OesisCommonLib
{
    /// <summary>
    /// Wrapper class for Firewall--contains members for querying and enabling
    /// the local machine's Firewall product
    /// </summary>
    public class Firewall
    {

        /// <summary>
        /// Required memebers in case of Firewall interface
        /// </summary>
        const int InterfaceId = 11;
        const int MID_FIREWALL_ISFIREWALLENABLED = 1;
        const int MID_FIREWALL_ENABLEFIREWALL = 2;

        private OESISProduct _product;
        private IAppLog _log;
        /// <summary>
        /// When this is null, both methods return false immediately.
        /// </summary>
        private OesisManager _oesisManager = OesisManager.Instance;

        public Firewall(int prodID, string prodVersion, IAppLog log)
        {
            _log = log;
            _product = new OESISProduct(prodID, prodVersion);
        }

        public bool IsFirewallEnabled()
        {
            if (_oesisManager == null)
            {
                return false;
            }

            int methodId = MID_FIREWALL_ISFIREWALLENABLED;
            bool enabled = false;
            try
            {
                InvokeParam inputParams = new InvokeParam(_product, InterfaceId, methodId);
                _oesisManager.OesisDoInvoke(ref inputParams);
                object output = inputParams.OutParam;
                // An output whose text parses to 1 means enabled. Any other integer means
                // disabled.
                enabled = (Int32.Parse(output.ToString()) == 1);
            }
            catch (OesisException oex)
            {
                _log.Error("IsFirewallEnabled Failure. Error code={0}, Error log: {1}", oex.ErrorCode, oex.ErrorLog);
                enabled = false;
            }

            return enabled;
        }

        public bool EnableFirewall()
        {
            if (_oesisManager == null)
            {
                return false;
            }

            int methodId = MID_FIREWALL_ENABLEFIREWALL;
            // True by default, and false only when OesisDoInvoke throws an OesisException.
            bool success = true;
            try
            {
                // Unlike the real-time protection setters in the sibling classes, this call
                // carries no input value, only the product, the interface and the method ID.
                InvokeParam inputParams = new InvokeParam(_product, InterfaceId, methodId);
                _oesisManager.OesisDoInvoke(ref inputParams);
            }
            catch (OesisException oex)
            {
                _log.Info("EnableRTP Failure. Error code={0}, Error log: {1}", oex.ErrorCode, oex.ErrorLog);
                success = false;
            }

            return success;
        }
    }
}
