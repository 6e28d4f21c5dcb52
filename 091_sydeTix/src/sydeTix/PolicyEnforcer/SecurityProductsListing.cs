/*
 * Builds a text report of products detected through the OesisManager singleton. Each section
 * writes its caption, asks the manager for products by interface id, and writes one line per
 * product with its id, names, vendors, versions and interfaces, optionally followed by a
 * protection state queried through the matching OesisCommonLib wrapper. Failures are written into
 * the report rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using GenOpswatAdapter;

namespace sydeTix.PolicyEnforcer
{
    /// <summary>
    /// A module that retrieves list of installed security products
    /// </summary>
    class SecurityProductsListing
    {
        private IAppLog _log;
        /// <summary>
        /// Taken from the singleton when the listing is created; IsInitialized only checks that it
        /// is not null.
        /// </summary>
        private readonly OesisManager _oesisManager = OesisManager.Instance;

        public SecurityProductsListing(IAppLog log)
        {
            _log = log;
        }

        public void ListAllProducts(bool showState, StringBuilder sb)
        {
            if (!IsInitialized(sb))
            {
                return;
            }

            sb.AppendLine("All Products");
            ListSecuritySection("Section=SofwareProducts", 0, showState, sb);
            sb.AppendLine("=================");
        }

        public void ListSecurityProducts(bool showState, StringBuilder sb)
        {
            if (!IsInitialized(sb))
            {
                return;
            }

            sb.AppendLine("Security Products");
            // These interface ids must match the cases in ShowState, which picks the wrapper by
            // the same id.
            ListSecuritySection("Section=Antivirus", 9, showState, sb);
            ListSecuritySection("Section=Antispyware", 10, showState, sb);
            ListSecuritySection("Section=Firewall", 11, showState, sb);
            sb.AppendLine("=================");
        }

        private void ListSecuritySection(string caption, int interfaceId, bool showState, StringBuilder sb)
        {
            sb.AppendFormat("  {0}\n", caption);
            // Starts as an empty list so a detection failure still prints the caption and the
            // error, followed by no product lines.
            var products = new List<OESISProduct>();
            try
            {
                products = _oesisManager.OesisDetectProductsByInterfaceId(interfaceId);
            }
            catch (OesisException ex)
            {
                sb.AppendFormat("\nOesis_Detect Failed!! Error code: {0}, Error logs: {1}\n", ex.ErrorCode, ex.ErrorLog);
            }

            // Each product line looks like '    ProductID=5, Names=[A ] Vendors=[B ] Versions=[1.0
            // ] Interfaces=[ ]  IsRTPEnabled=True'.
            foreach (OESISProduct p in products)
            {
                sb.AppendFormat("    ");
                FormatSoftwareProduct(p, sb);
                if (showState)
                {
                    sb.Append("  ");
                    ShowState(interfaceId, p, sb);
                }
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Any id other than the three handled writes nothing, so the all-products listing shows no
        /// state even when showState is set.
        /// </summary>
        private void ShowState(int interfaceId, OESISProduct p, StringBuilder sb)
        {
            try
            {
                switch (interfaceId)
                {
                    case 9:
                        var av = new OesisCommonLib.Antivirus(p.ProductID, p.ProductVersion, _log);
                        var avEnabled = av.IsRTPEnabled();
                        sb.AppendFormat(@"IsRTPEnabled={0}", avEnabled);
                        break;
                    case 10:
                        var asm = new OesisCommonLib.Antispyware(p.ProductID, p.ProductVersion, _log);
                        var asmEnabled = asm.IsRTPEnabled();
                        sb.AppendFormat(@"IsRTPEnabled={0}", asmEnabled);
                        break;
                    case 11:
                        var fw = new OesisCommonLib.Firewall(p.ProductID, p.ProductVersion, _log);
                        var fwEnabled = fw.IsFirewallEnabled();
                        sb.AppendFormat(@"IsFirewallEnabled={0}", fwEnabled);
                        break;
                }
            }
            catch (Exception e)
            {
                sb.AppendFormat("\nException: {0}\n", e.ToString());
            }
        }

        /// <summary>
        /// An exception from any lookup is written inline; text for fields appended before the
        /// failure stays in the line.
        /// </summary>
        private void FormatSoftwareProduct(OESISProduct p, StringBuilder sb)
        {
            try
            {
                var sp = new OesisCommonLib.SoftwareProduct(p);
                var names = sp.GetNamesForProductId();
                var vendors = sp.GetVendorNamesForProductId();
                var versions = sp.GetProductVersion();
                var interfaces = sp.GetSecurityInterfaces();
                sb.AppendFormat("ProductID={0}, ", p.ProductID);
                sb.Append(FormatList("Names", names));
                sb.Append(FormatList("Vendors", vendors));
                sb.Append(FormatList("Versions", versions));
                sb.Append(FormatList("Interfaces", interfaces));
            }
            catch (Exception e)
            {
                sb.AppendFormat("\nException: {0}\n", e.ToString());
            }
        }

        /// <summary>
        /// Each item is followed by a space, so ['a','b'] under Names gives 'Names=[a b ] ', and an
        /// empty list gives 'Names=[] '.
        /// </summary>
        private string FormatList(string tag, List<string> list)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{0}=[", tag);
            foreach (var name in list)
            {
                sb.AppendFormat("{0} ", name);
            }
            sb.Append("] ");
            return sb.ToString();
        }

        private bool IsInitialized(StringBuilder sb)
        {
            if (_oesisManager != null)
            {
                return true;
            }

            sb.AppendLine("SecurityProductsListing is Unitialized");
            return false;
        }
    }
}
