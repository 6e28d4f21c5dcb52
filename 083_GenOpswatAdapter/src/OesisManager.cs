/*
 * Lazily creates one shared wrapper around the OESIS COM core and routes method invocations
 * through it. Under a lock, the Instance getter checks COM registration, creates the core, sets
 * the license from LicenseProvider, calls OESIS_Init and logs the module version. The core object,
 * its init flag and the logger are static and shared by every caller. Invocation helpers pack
 * arguments, call OESIS_InvokeMethod, turn failures into OesisException with the core's last-error
 * text, and unpack results into OESISProduct objects or ids.
 */
using System;
using System.Collections.Generic;

using OESISComLib;
using sydeTix.Logger;

namespace GenOpswatAdapter
{
#region OESISNativeProxy

    public class OesisManager
    {
        static private volatile bool _isInstanceInitialiazed = false;
        static private volatile OesisManager _instance = null;
        static private volatile bool _isOesisCoreInitialized = false;
        static private volatile OESISCoreComClass _oesisCore = null;
        static private object _syncRoot = new Object();
        static private IAppLog _log = null;

        private OesisManager()
        {

        }

        /// <summary>
        /// Runs when the singleton is collected: it deinitializes the static core and clears the
        /// flag and the reference. Failures are logged, and any logging failure is swallowed, so
        /// the finalizer does not throw.
        /// </summary>
        ~OesisManager()
        {
            try
            {
                if (_oesisCore != null && _isOesisCoreInitialized)
                {
                    _oesisCore.OESIS_Deinit();
                    _isOesisCoreInitialized = false;
                    _oesisCore = null;
                    _log.Info("OESISCoreComClass: successful destruction");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    _log.Error(ex);
                }
                catch
                {}
            }
        }

        static public OesisManager Instance
        {
            get
            {
                // Double-checked locking: the volatile flag lets later calls skip the lock, and
                // the second check inside the lock stops two threads that both saw false from
                // initializing twice.
                if (_isInstanceInitialiazed == false)
                {
                    lock (_syncRoot)
                    {
                        if (_isInstanceInitialiazed == false)
                        {
                            _log = new AppLog("`OpswatManager: ", true);
                            try
                            {
                                if (ValidateOesisComRegistration() == false)
                                {
                                    _log.Error("Failed to register OesisCom");
                                    return null;
                                }

                                _oesisCore = new OESISCoreComClass();
                                _log.Info("OESISCoreComClass: successful creation");

                                //Set license
                                if (SetLicense() == false)
                                {
                                    _log.Error("Failed to set License");
                                    return null;
                                }
                                _log.Info("License was set successfully");

                                // OESIS_Init runs only after a successful license call, and the
                                // instance is created only after init, so a non-null Instance has
                                // a core that was initialized.
                                _oesisCore.OESIS_Init();
                                _isOesisCoreInitialized = true;
                                _instance = new OesisManager();

                                string realVersion = _instance.GetModuleVersion();
                                _log.Info("OpswatVersion={0}", realVersion);
                                
                            }
                            catch (Exception ex)
                            {
                                _log.Error("Failure initializing Opswat");
                                _log.Error(ex);
                                _instance = null;
                            }
                            finally
                            {
                                // The flag is set even after an early return or an exception, so a
                                // failed attempt is permanent: every later call returns null
                                // without retrying.
                                _isInstanceInitialiazed = true;
                            }
                        }
                    }
                }
                return _instance;
            }
        }

        #region INTERNAL_API

        public List<OESISProduct> OesisDetectProductsByInterfaceId(int interfaceId)
        {
            // The input is a one-row name/value table, e.g. {{"Security Interface ID", 11}} asks
            // for installed products implementing the firewall interface.
            object argsToPassIn = new object[,] { 
				{OESISConstants.PROP__SEC_PROD__SEC_INT_ID, interfaceId}
			};


            List<OESISProduct> newProducts = new List<OESISProduct>();

            object argsToPassOut = new object();
            object argsInOut = argsToPassIn;
            string version = "";

            Oesis_DoInternalInvoke(0, OESISConstants.SECI_OESISCORE, OESISConstants.MID_OESIS_CORE_FINDINSTALLEDPRODUCTSIMPLEMENTINGINTERFACE, ref version, ref argsInOut, ref argsToPassOut);

            // The output is expected as an array whose elements are each a two-column property
            // table. A null result throws OesisException with ORC_ERR_NOT_FOUND, while an empty
            // array yields an empty list.
            var argsOut = (object[])argsToPassOut;

            if (argsOut == null)
                throw new OesisException(OESISConstants.ORC_ERR_NOT_FOUND, GetLastErrorInfo());

            for (int i = 0; i < argsOut.GetLength(0); ++i)
            {
                var outValues = (object[,])argsOut[i];
                OESISProduct product = new OESISProduct(outValues);

                newProducts.Add(product);
            }

            return newProducts;
        }

        /// <summary>
        /// Properties cannot be passed by ref, so the fields are copied to locals first. Only a
        /// zero return counts as success and copies the output back; the invocation-arguments
        /// object is never written back.
        /// </summary>
        public void OesisDoInvoke(ref InvokeParam invocationParams)
        {
            int retVal;
            string version = invocationParams.ProductVersion;
            object argsIn = invocationParams.InParam;
            object argsOut = invocationParams.OutParam;
            typeInvocationArgsCom invocationArguments = invocationParams.PinvocationArguments;

            retVal = _oesisCore.OESIS_InvokeMethod(invocationParams.SoftwareProductid, invocationParams.SecurityInterfaceid,
                                                   invocationParams.MethodId, ref version,
                                                   ref argsIn, ref argsOut, ref invocationArguments);

            if (retVal == 0)
            {
                invocationParams.OutParam = argsOut;
            }
            else
            {
                // A failure whose last error code is ORC_ERR_NOTIMPLEMENTED returns silently and
                // leaves OutParam unchanged. Other failures throw with retVal as the code, not the
                // last error code.
                if (GetLastErrorCode() != OESISConstants.ORC_ERR_NOTIMPLEMENTED)
                    throw new OesisException(retVal, GetLastErrorInfo());
            }
        }

        /// <summary>
        /// Runs a core method with product id 0 and interface SECI_OESISCORE; any exception from
        /// OesisDoInvoke reaches the caller.
        /// </summary>
        public void OesisCoreDoInvoke(int methodId, string version, object inParam, out object outParam)
        {
            try
            {
                OESISProduct product = new OESISProduct(0, version);
                InvokeParam invocationParams = new InvokeParam(product, OESISConstants.SECI_OESISCORE, methodId, inParam);
                OesisDoInvoke(ref invocationParams);
                outParam = invocationParams.OutParam;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion INTERNAL_API

        public string GetErrorDescription(int errCode)
        {
            string errorMessage;

            _oesisCore.OESIS_GetErrorDescription(errCode, out errorMessage);

            return errorMessage;
        }

        /// <summary>
        /// GetLastErrorInfo and GetLastErrorCode each call OESIS_GetLastErrorInfo and keep half of
        /// its result, so reading both makes two native calls.
        /// </summary>
        public string GetLastErrorInfo()
        {
            string errInfo;
            int errorNo;

            _oesisCore.OESIS_GetLastErrorInfo(out errorNo, out errInfo);

            return errInfo;
        }

        public int GetLastErrorCode()
        {
            string errInfo;
            int errorNo;

            _oesisCore.OESIS_GetLastErrorInfo(out errorNo, out errInfo);

            return errorNo;
        }

        public int GetProductIdForName(string productName)
        {
            object[,] argsToPassIn = new object[,] { 
				{OESISConstants.PROP__SEC_PROD__PRODUCT_NAME, productName}
			};
            
            object argsToPassOut	= new object();
            object argsInOut		= argsToPassIn;
            string version;
            version = "";
            int methodID = OESISConstants.MID_OESIS_CORE_GETPRODUCTIDFORNAME;
            Oesis_DoInternalInvoke(OESISConstants.PRODUCT_ID__GENERIC, OESISConstants.SECI_OESISCORE, methodID, ref version, ref argsInOut, ref argsToPassOut);

            // A null output returns ORC_ERR_GENERAL (-1) instead of throwing, so callers need to
            // check for it before using the id.
            if (argsToPassOut == null)
                return OESISConstants.ORC_ERR_GENERAL;

            var retValArray = argsToPassOut as object[,];
            // Only the value cell of the first output row is read, whatever its name: {{"Product
            // ID", "42"}} returns 42. A non-numeric value makes Int32.Parse throw FormatException.
            Int32 Value = Int32.Parse(retValArray[0, 1].ToString()); 

            return Value;
        }

        public string GetModuleVersion()
        {
            string version;
            try
            {
                object argsIn = new object();
                object argsOut = new object();
                // Output that is not a string becomes null through as, and any exception yields
                // "unknown".
                OesisCoreDoInvoke(OESISConstants.MID_OESIS_CORE_GETMODULEVERSION, "0", argsIn, out argsOut);
                version = argsOut as string;
            }
            catch
            {
                version = "unknown";
            }
            
            return version;
        }

        #region PRIVATE_API

        static private bool ValidateOesisComRegistration()
        {
            if (!OesisComRegistrar.IsComRegistered())
            {
                _log.Error("OesisCOM is not registered");
                return false;
            }
            return true;
        }


        static private bool SetLicense()
        {
            LicenseProvider licenseProvider = new LicenseProvider();
            string licenseKey = licenseProvider.GetLicenseKey();
            int retVal = _oesisCore.OESIS_SetLicense(licenseKey);
            // Any non-negative return counts as success. The key passed is TRIAL when no license
            // file was found.
            bool isLicenseSet = (retVal >= 0) ? true : false;

            return isLicenseSet;
        }

        private void Oesis_DoInternalInvoke(int software_product_id, int security_interface_id, int methodId, ref string versionStr, ref object argsIn, ref object argsOut)
        {
            // Each call gets a fresh invocation-arguments object. Unlike OesisDoInvoke, only a
            // negative return throws, so positive codes pass as success and the output stays in
            // argsOut for the caller.
            typeInvocationArgsCom invocationArguments = new typeInvocationArgsCom();

            int retVal = _oesisCore.OESIS_InvokeMethod(software_product_id, security_interface_id, methodId, 
                                                       ref versionStr, ref argsIn, ref argsOut, ref invocationArguments);
            // Check/Handle error
            if (retVal < 0)
                throw new OesisException(retVal, GetLastErrorInfo());

        }

        #endregion PRIVATE_API
    }

#endregion OESISNativeProxy
}
