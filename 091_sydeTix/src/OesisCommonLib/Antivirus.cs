/*
 * Reads and turns on real-time protection for one antivirus product through the OesisManager
 * singleton, using interface 9. Each method wraps the product, the interface and a method ID in an
 * InvokeParam, invokes it by reference, and then either parses OutParam or treats the absence of
 * an OesisException as success.
 */
using System;
using GenOpswatAdapter;
using sydeTix.Logger;

namespace OesisCommonLib
{
    /// <summary>
    ///  Wrapper class for Antivirus-- contains members for querying and setting the
    ///  real-time protection state of the local machine's Antivirus product
    /// </summary>
    public class Antivirus
    {

        /// <summary>
        /// Required memebers in case of Antivirus interface
        /// </summary>
        const int InterfaceId = 9;
        const int MID_ANTIVIRUS_CHECKRTPSTATE = 5;
        const int MID_ANTIVIRUS_SETRTPSTATE = 6;

        private OESISProduct _product;
        private IAppLog _log;

        /// <summary>
        /// A null singleton makes both methods report false, which callers cannot tell apart from a
        /// product whose protection is off.
        /// </summary>
        private OesisManager _oesisManager = OesisManager.Instance;

        public Antivirus(int prodID, string prodVersion, IAppLog log)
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

            int methodId = MID_ANTIVIRUS_CHECKRTPSTATE;
            bool enabled = false;
            try
            {
                InvokeParam inputParams = new InvokeParam(_product, InterfaceId, methodId);
                _oesisManager.OesisDoInvoke(ref inputParams);
                object output = inputParams.OutParam;
                // Only output text that parses to the integer 1 means enabled. Only OesisException
                // is caught here, so a parse failure reaches the caller.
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

            int methodId = MID_ANTIVIRUS_SETRTPSTATE;
            // The boxed integer 1 is passed as the single input argument to method 6.
            object input = 1;
            // Stays true unless an OesisException is thrown. Nothing returned by the call is
            // checked.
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
