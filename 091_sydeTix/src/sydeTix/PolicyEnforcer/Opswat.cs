/*
 * Decides whether antivirus, antispyware and firewall protection is active, and tries to turn it
 * on, for products that OESIS detects and the configuration lists. For each interface, GetProducts
 * detects products once and caches the list. IsSupportedProduct then reads each product's vendor,
 * name and version through SoftwareProduct and matches them against the configured entries. The
 * IsXEnabled methods ask the OesisCommonLib wrappers about the first supported products until one
 * reports protection. The EnableX methods send the enable request through EnforcerEPCmdProxy until
 * one succeeds. IsProtecting and Protect pick a method by SecurityType and time it. IsProtecting
 * logs only on a change of state or after ten quiet minutes.
 */
using sydeTix.PolicyEnforcer.Config;
using sydeTix.Utils;
using sydeTix.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;    // for SuppressMessage attribute
using System.Text.RegularExpressions;
using System.ServiceProcess;
using Microsoft.Win32;

namespace sydeTix.PolicyEnforcer
{
    #region Opswat
    public class Opswat
    {
        /// <summary>
        /// These IDs must equal the InterfaceId constants in the OesisCommonLib wrappers, 9, 10 and
        /// 11, because GetProducts detects products by the same numbers.
        /// </summary>
        private const int AntivirusInterfaceId = 9;
        private const int AntispywareInterfaceId = 10;
        private const int FirewallInterfaceId = 11;

        private IAppLog _log;
        private OpswatConfig _config;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first IsProtecting call always clears the state map
        /// and logs.
        /// </summary>
        private DateTime _lastReportedTime;

        // OesisManager object to facilitate Agent interaction with OESIS SDK
        private GenOpswatAdapter.OesisManager _oesisManager = GenOpswatAdapter.OesisManager.Instance;

        /// <summary>
        /// Cache of detected products per interface ID. It is filled once per ID and never cleared
        /// for the life of the object.
        /// </summary>
        private Dictionary<int, List<GenOpswatAdapter.OESISProduct>> _allProducts = new Dictionary<int, List<GenOpswatAdapter.OESISProduct>>();
        /// <summary>
        /// The last logged result per security type, used to suppress repeated identical log lines.
        /// </summary>
        private Dictionary<SecurityType, bool> _protectionState = new Dictionary<SecurityType, bool>();

        public Opswat(IAppLog log, OpswatConfig config)
        {
            _log = log;
            _config = config;
        }

        public bool Initialize()
        {
            // Only checks that the OESIS manager singleton exists. No detection happens here.
            return (_oesisManager != null);
        }

        /// <summary>
        /// Indicates the ON/OFF status of the given security parameter - Antivirus, AntiSpyware, Firewall.
        /// Each security interface may have multiple security applications installed. generalized interface to get the data.
        /// </summary>
        public bool IsProtecting(SecurityType securityInterface)
        {
            if (_oesisManager == null)
            {
                return false;
            }

            DateTime start = DateTime.UtcNow;

            bool protecting = false;
            string productName,
                   productVersion;
            switch (securityInterface)
            {
                case SecurityType.Antivirus:
                    protecting = IsAntivirusEnabled(out productName, out productVersion);
                    break;
                case SecurityType.Antispyware:
                    protecting = IsAntispywareEnabled(out productName, out productVersion);
                    break;
                case SecurityType.Firewall:
                    protecting = IsFirewallEnabled(out productName, out productVersion);
                    break;
                default:
                    // An unknown type returns false before any timing or logging takes place.
                    Logic.Assert(false, "Unhandled securityInterface '{0}'", securityInterface);
                    return false;
            }

            DateTime stop = DateTime.UtcNow;
            // Once ten minutes have passed since the last reset, the cache is emptied. For
            // example, a call at 12:10 after a reset at 12:00 logs even if the result is
            // unchanged.
            if ((stop - _lastReportedTime).TotalMinutes >= 10)
            {
                _protectionState.Clear(); // force log more often
                _lastReportedTime = stop;
            }

            // Logs only when this type has no cached result or the result changed since it was
            // last logged.
            if (!_protectionState.ContainsKey(securityInterface) ||
                _protectionState[securityInterface] != protecting)
            {
                double elapsed = (stop - start).TotalMilliseconds;
                // The product name and version appear only for a positive result. On false they
                // hold the values of the last product examined, or empty strings.
                string name = protecting ? string.Format(" <{0}#{1}>", productName, productVersion) : "";
                _log.Info("IsProtecting({0,-11}): {1,-5} {2:0,0.0}ms{3}", securityInterface, protecting, elapsed, name);
                _protectionState[securityInterface] = protecting;
            }

            return protecting;
        }

        public bool Protect(SecurityType securityInterface)
        {
            if (_oesisManager == null)
            {
                return false;
            }

            DateTime start = DateTime.UtcNow;

            _log.Info("Protect({0}): Start", securityInterface);

            bool success = false;
            // There is no default case, so an unknown type logs a start and finish with the result
            // false.
            switch (securityInterface)
            {
                case SecurityType.Antivirus:
                    success = EnableAntivirus();
                    break;
                case SecurityType.Antispyware:
                    success = EnableAntispyware();
                    break;
                case SecurityType.Firewall:
                    success = EnableFirewall();
                    break;
            }

            double elapsed = (DateTime.UtcNow - start).TotalMilliseconds;
            _log.Info("Protect({0}): Finish. Time={1}ms Result={2}",
                    securityInterface, elapsed, success);

            return success;
        }

        #region IsProtecting/Protect implementations

        public bool IsAntivirusEnabled(out string productName, out string productVersion)
        {
            // Cleared first, so that the out values are set even when nothing matches.
            productName = productVersion = "";
            if (_oesisManager == null)
            {
                return false;
            }

            int interfaceId = AntivirusInterfaceId;
            // This is the cached detection list, which may be empty if detection failed earlier.
            var assumedEnabledProducts = GetProducts(interfaceId);

            foreach (var product in assumedEnabledProducts)
            {
                // After this call, productName and productVersion describe the product just
                // examined. They are returned even when its protection turns out to be off.
                if (IsSupportedProduct(product, interfaceId, out productName, out productVersion))
                {
                    OesisCommonLib.Antivirus antivirus =
                        new OesisCommonLib.Antivirus(product.ProductID, product.ProductVersion, _log);

                    // A fresh wrapper is built per product. The first product whose real-time
                    // protection reports on ends the search.
                    if (antivirus.IsRTPEnabled())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsAntispywareEnabled(out string productName, out string productVersion)
        {
            productName = productVersion = "";
            if (_oesisManager == null)
            {
                return false;
            }

            int interfaceId = AntispywareInterfaceId;
            var assumedEnabledProducts = GetProducts(interfaceId);

            foreach (var product in assumedEnabledProducts)
            {
                if (IsSupportedProduct(product, interfaceId, out productName, out productVersion))
                {
                    OesisCommonLib.Antispyware antispyware =
                        new OesisCommonLib.Antispyware(product.ProductID, product.ProductVersion, _log);

                    if (antispyware.IsRTPEnabled())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsFirewallEnabled(out string productName, out string productVersion)
        {
            productName = productVersion = "";
            if (_oesisManager == null)
            {
                return false;
            }

            int interfaceId = FirewallInterfaceId;
            var assumedEnabledProducts = GetProducts(interfaceId);

            foreach (var product in assumedEnabledProducts)
            {
                if (IsSupportedProduct(product, interfaceId, out productName, out productVersion))
                {
                    OesisCommonLib.Firewall firewall =
                        new OesisCommonLib.Firewall(product.ProductID, product.ProductVersion, _log);

                    if (firewall.IsFirewallEnabled())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool EnableAntivirus()
        {

            if (_oesisManager == null)
            {
                return false;
            }

            int interfaceId = AntivirusInterfaceId;
            var assumedEnabledProducts = GetProducts(interfaceId);
            // Stays false when no detected product is supported.
            bool enabled = false;

            string productName;
            string productVersion;
            foreach (var product in assumedEnabledProducts)
            {
                if (IsSupportedProduct(product, interfaceId, out productName, out productVersion))
                {
                    // Each supported product is tried in detection order, and the loop stops at
                    // the first enable request that EPCmd reports as successful.
                    enabled = EnforcerEPCmdProxy.Instance.EnableAntivirus(product.ProductID, product.ProductVersion);
                    if (enabled)
                        break;
                }
            }
            
            return enabled;
        }

        public bool EnableAntispyware()
        {
            if (_oesisManager == null)
            {
                return false;
            }

            int interfaceId = AntispywareInterfaceId;
            var assumedEnabledProducts = GetProducts(interfaceId);
            bool enabled = false;

            string productName;
            string productVersion;
            foreach (var product in assumedEnabledProducts)
            {
                if (IsSupportedProduct(product, interfaceId, out productName, out productVersion))
                {
                    // The result is overwritten for each supported product, so only the last
                    // attempt counts when none succeeds.
                    enabled = EnforcerEPCmdProxy.Instance.EnableAntiSpyware(product.ProductID, product.ProductVersion);
                    if (enabled)
                        break;
                }
            }
            
            return enabled;
        }

        public bool EnableFirewall()
        {
            if (_oesisManager == null)
            {
                return false;
            }

            int interfaceId = FirewallInterfaceId;
            var assumedEnabledProducts = GetProducts(interfaceId);
            bool enabled = false;

            string productName;
            string productVersion;
            foreach (var product in assumedEnabledProducts)
            {
                if (IsSupportedProduct(product, interfaceId, out productName, out productVersion))
                {
                    // The request goes through EPCmd, not through the OesisCommonLib.Firewall
                    // wrapper used for the check.
                    enabled = EnforcerEPCmdProxy.Instance.EnableFirewall(product.ProductID, product.ProductVersion);
                    if (enabled)
                        break;
                }
            }

            return enabled;
        }

        #endregion

        #region Helpers

        private bool IsSupportedProduct(GenOpswatAdapter.OESISProduct product, int interfaceId, out string productName, out string productVersion)
        {
            // Empty rather than null on early exits. GetProductInfo sets them to null when it
            // fails.
            productName = productVersion = "";
            if (_oesisManager == null)
            {
                return false;
            }

            string vendorName;
            // On failure, the product is skipped rather than treated as supported.
            bool found = GetProductInfo(product, out vendorName, out productName, out productVersion);
            if (!found)
            {
                return false;
            }

            var securityType = GetSecurityInterfaceType(interfaceId);
            // The interface ID is mapped back to a SecurityType to choose the configured section
            // of vendor entries.
            ProductSection sectionType = _config.SecurityProducts[securityType];
            // Vendor names are looked up with the comparer of ProductSection's underlying
            // Dictionary, which is the default, case-sensitive one.
            if (!sectionType.ContainsKey(vendorName))
            {
                return false;
            }

            SecurityProduct[] spList = sectionType[vendorName];
            foreach (SecurityProduct sp in spList)
            {
                OperatorType opType = sp.Match;
                // Names must match exactly, including case. The version check then applies the
                // entry's operator.
                if ((productName == sp.Name)
                   && IsVersionMatch(productVersion, sp.Version, sp.Match))
                {
                    return true;
                }
            }

            return false;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        private bool IsVersionMatch(string version, string pattern, OperatorType match)
        {
            // If none is specified then the default .NET comparison is good enough.
            // Otherwise, if its greater-or-eqaul to then the url format must have been used
            // Then use the url versioncompare
            VersionMatch.CompareType matchOperator =
                (match == OperatorType.geq) ? VersionMatch.CompareType.geq : VersionMatch.CompareType.eq;

            // An operator of geq selects greater-or-equal comparison, and every other operator
            // falls back to equality.
            return VersionMatch.IsMatching(version, pattern, matchOperator);
        }

        // Retrieves the vendor name, product name and product version of the product.
        private bool GetProductInfo(GenOpswatAdapter.OESISProduct product, out string vendorName, out string productName, out string productVersion)
        {
            Logic.Assert(_oesisManager != null);

            try
            {
                // One SoftwareProduct per lookup makes four OESIS calls, even though the interface
                // list they return is not used below.
                OesisCommonLib.SoftwareProduct sp = new OesisCommonLib.SoftwareProduct(product);

                List<string> productNames = sp.GetNamesForProductId();
                List<string> productVendorNames = sp.GetVendorNamesForProductId();
                List<string> productVersions = sp.GetProductVersion();
                List<string> productSecurityFuntions = sp.GetSecurityInterfaces();

                // Should we deal with all returned items or just the first one is good enough ?
                vendorName = productVendorNames[0];
                // Only the first entry of each list is taken. An empty list throws
                // ArgumentOutOfRangeException, which is caught below and turned into false.
                productName = productNames[0];
                productVersion = productVersions[0];
                return true;
            }
            catch (System.Exception ex)
            {
                _log.Error("GetProductInfo(ProductID={0}, ProductVersion={1})", product.ProductID, product.ProductVersion);
                _log.Error("Exception: {0}", ex.ToString());
                // Nulls signal failure to callers that ignore the false return.
                vendorName = productName = productVersion = null;
                return false;
            }
        }

        private SecurityType GetSecurityInterfaceType(int interfaceId)
        {
            switch (interfaceId)
            {
                case AntivirusInterfaceId:
                    return SecurityType.Antivirus;
                case AntispywareInterfaceId:
                    return SecurityType.Antispyware;
                case FirewallInterfaceId:
                    return SecurityType.Firewall;
            }

            // Any unrecognized ID falls back to Antivirus.
            return SecurityType.Antivirus;
        }

        private int GetInterfaceId(SecurityType interfaceType)
        {
            switch (interfaceType)
            {
                case SecurityType.Antivirus:
                    return AntivirusInterfaceId;
                case SecurityType.Antispyware:
                    return AntispywareInterfaceId;
                case SecurityType.Firewall:
                    return FirewallInterfaceId;
            }

            // Any unrecognized type falls back to the antivirus interface ID 9.
            return AntivirusInterfaceId;
        }

        private List<GenOpswatAdapter.OESISProduct> GetProducts(int interfaceId)
        {
            Logic.Assert(_oesisManager != null);

            List<GenOpswatAdapter.OESISProduct> assumedEnabledProducts;
            // Only retrieve the list once since it should never change
            if (!_allProducts.TryGetValue(interfaceId, out assumedEnabledProducts))
            {
                // Holds an empty list so that a failed detection still stores an entry.
                assumedEnabledProducts = new List<GenOpswatAdapter.OESISProduct>();
                try
                {
                    // Detection can raise an OesisException or some other exception. Both are
                    // logged, and the empty list is kept.
                    assumedEnabledProducts = _oesisManager.OesisDetectProductsByInterfaceId(interfaceId);
                }
                catch (GenOpswatAdapter.OesisException oex)
                {
                    _log.Error("Oesis_Detect Failed!! Error code: {0}, Error logs: {1}", oex.ErrorCode, oex.ErrorLog);

                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }

                // The result is cached even when it is empty after a failure, so that interface is
                // never detected again by this object.
                _allProducts[interfaceId] = assumedEnabledProducts;
            }

            return assumedEnabledProducts;
        }


        #endregion
    }
    #endregion

}
