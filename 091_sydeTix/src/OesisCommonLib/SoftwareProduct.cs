/*
 * Reads descriptive data about one detected product: its versions, vendor names, names and
 * interface IDs, each returned as a list of strings. The version comes from OesisDoInvoke on
 * interface 0 with the product object itself. The other three go through OesisCoreDoInvoke, with a
 * one-row table that pairs the label "Product ID" with the ID, and with the product version passed
 * separately. Every method starts from an empty list and returns it unchanged when the manager
 * singleton is null or the call yields null. Otherwise it converts each element of the returned
 * object array with ToString.
 */
using System.Collections.Generic;
using GenOpswatAdapter;

namespace OesisCommonLib
{
    /// <summary>
    /// Wrapper class around Opswat's OesisInterface. OesisInterface is a
    /// "Super-Interface" supporting APIs applicable across all products that
    /// implement OESIS SDK--all products should include this interface in
    /// addition to the interfaces appropriate for their specific functionality.
    /// </summary>
    public class SoftwareProduct
    {

        // OesisInterface-specific InterfaceId and MethodIds
        const int InterfaceId = 0;
        const int MID_OESIS_GETPRODUCTVERSION = 3;
        const int MID_OESIS_GETNAMESFORPRODID = 103;
        const int MID_OESIS_GETVENDORNAMESFORPRODID = 110;
        const int MID_OESIS_GETINTERFACEIDSFORPRODID = 116;

        private OESISProduct _oesisProduct;
        /// <summary>
        /// A null singleton makes every method return an empty list, never null.
        /// </summary>
        private OesisManager _oesisManager = OesisManager.Instance;

        public SoftwareProduct(OESISProduct productInfo)
        {
            _oesisProduct = productInfo;
        }

        /// <summary>
        /// Get the product version
        /// </summary>
        /// <returns>Version string</returns>
        public List<string> GetProductVersion()
        {
            List<string> productVersions = new List<string>();
            if (_oesisManager == null)
            {
                return productVersions;
            }

            int methodId = MID_OESIS_GETPRODUCTVERSION;
            // This call has no try/catch, so any exception from OesisDoInvoke reaches the caller.
            InvokeParam inputParams = new InvokeParam(_oesisProduct, InterfaceId, methodId);
            _oesisManager.OesisDoInvoke(ref inputParams);
            // A null OutParam leaves the list empty. A non-null value must be an object[], or the
            // cast below throws.
            if (inputParams.OutParam == null)
            {
                return productVersions;
            }

            object[] arr = (object[])inputParams.OutParam;
            foreach (object obj in arr)
            {
                productVersions.Add(obj.ToString());
            }

            return productVersions;
        }

        public List<string> GetVendorNamesForProductId()
        {
            List<string> productVendorNames = new List<string>();

            if (_oesisManager == null)
            {
                return productVendorNames;
            }

            // A 1x2 array: row 0 holds the label string and the product ID, for example {"Product
            // ID", 42}.
            object[,] operand = new object[1, 2] { { "Product ID", _oesisProduct.ProductID } };
            object inputArrayParams = operand;
            int methodId = MID_OESIS_GETVENDORNAMESFORPRODID;
            string productVersion = _oesisProduct.ProductVersion;
            // The placeholder is overwritten, because the out argument must be assigned by the
            // callee before it returns.
            object outputParams = new object();
            _oesisManager.OesisCoreDoInvoke(methodId, productVersion, inputArrayParams, out outputParams);

            if (outputParams == null)
            {
                return productVendorNames;
            }

            // Elements are converted in order with ToString, so a null element would throw
            // NullReferenceException.
            object[] arr = (object[])outputParams;
            foreach (object obj in arr)
            {
                productVendorNames.Add(obj.ToString());
            }

            return productVendorNames;
        }

        public List<string> GetNamesForProductId()
        {
            List<string> productNames = new List<string>();

            if (_oesisManager == null)
            {
                return productNames;
            }

            object[,] operand = new object[1, 2] { { "Product ID", _oesisProduct.ProductID } };
            object inputArrayParams = operand;
            int methodId = MID_OESIS_GETNAMESFORPRODID;
            string productVersion = _oesisProduct.ProductVersion;
            object outputParams = new object();
            // Same request shape as the vendor query. Only the method ID differs.
            _oesisManager.OesisCoreDoInvoke(methodId, productVersion, inputArrayParams, out outputParams);

            if (outputParams == null)
            {
                return productNames;
            }

            object[] arr = (object[])outputParams;
            foreach (object obj in arr)
            {
                productNames.Add(obj.ToString());
            }

            return productNames;
        }

        public List<string> GetSecurityInterfaces()
        {
            List<string> productSecurityInterfaces = new List<string>();
            if (_oesisManager == null)
            {
                return productSecurityInterfaces;
            }

            object[,] operand = new object[1, 2] { { "Product ID", _oesisProduct.ProductID } };
            object inputArrayParams = operand;
            int methodId = MID_OESIS_GETINTERFACEIDSFORPRODID;
            string productVersion = _oesisProduct.ProductVersion;
            object outputParams = new object();
            // The returned interface IDs are turned into strings, so a caller receives text rather
            // than integers.
            _oesisManager.OesisCoreDoInvoke(methodId, productVersion, inputArrayParams, out outputParams);

            if (outputParams == null)
            {
                return productSecurityInterfaces;
            }

            object[] arr = (object[])outputParams;
            foreach (object obj in arr)
            {
                productSecurityInterfaces.Add(obj.ToString());
            }

            return productSecurityInterfaces;
        }



    }
}
