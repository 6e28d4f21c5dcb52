/*
 * Queries and switches on real-time protection for one antispyware product, named by product ID
 * and version, through the shared OesisManager singleton. Each call builds an InvokeParam that
 * carries interface 10 and a method ID, hands it by reference to OesisDoInvoke, and reads any
 * result back from OutParam.
 */
using System;
using GenOpswatAdapter;
using sydeTix.Logger;

namespace OesisCommonLib
{
    /// <summary>
    /// Wrapper class for Antispyware--contains members for querying and setting the
    /// real-time protection state of the local machine's Antispyware product
    /// </summary>
    public class Antispyware
    {

        /// <summary>
        /// Required memebers in case of Antispyware interface
        /// </summary>
        const int InterfaceId = 10;
        const int MID_ANTISPYWARE_CHECKRTPSTATE = 5;
        const int MID_ANTISPYWARE_SETRTPSTATE = 6;

        /// <summary>
        /// Built once in the constructor and reused for every call, so one instance always
        /// addresses the same product.
        /// </summary>
        private OESISProduct _product;
        private IAppLog _log;
        /// <summary>
        /// Taken from the singleton when the object is built. When it is null, both methods return
        /// false without making any call.
        /// </summary>
        private OesisManager _oesisManager = OesisManager.Instance;

        public Antispyware(int prodID, string prodVersion, IAppLog log)
        {
            _log = log;
            _product = new OESISProduct(prodID, prodVersion);
        }

        public bool IsRTPEnabled()
        {
            if (_oesisManager == null)
            {
                return false;
            }

            int methodId = MID_ANTISPYWARE_CHECKRTPSTATE;
            bool enabled = false;
            try
            {
                InvokeParam inputParams = new InvokeParam(_product, InterfaceId, methodId);
                _oesisManager.OesisDoInvoke(ref inputParams);
                object output = inputParams.OutParam;
                // The output is turned into text and parsed, so only a value that parses to 1
                // counts as enabled. A 0, or any other integer, gives false.
                enabled = (Int32.Parse(output.ToString()) == 1);
            }
            catch (OesisException oex)
            {
                _log.Error("IsRTPEnabled Failure. Error code={0}, Error log: {1}", oex.ErrorCode, oex.ErrorLog);
                enabled = false;
            }

            return enabled;
        }

        public bool EnableRTP()
        {
            if (_oesisManager == null)
            {
                return false;
            }

            int methodId = MID_ANTISPYWARE_SETRTPSTATE;
            object input = 1;
            // Success is assumed unless OesisDoInvoke throws an OesisException. The call's output
            // is never examined.
            bool success = true;
            try
            {
                InvokeParam inputParams = new InvokeParam(_product, InterfaceId, methodId, input);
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
