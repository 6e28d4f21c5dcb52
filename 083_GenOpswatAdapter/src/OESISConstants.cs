/*
 * Numeric ids and property-name strings used to address the OESIS COM core. Product,
 * security-interface and method ids select what OESIS_InvokeMethod runs. Property names label rows
 * in the two-column name/value arrays passed in and out. The ORC_ERR values are the error codes
 * the core reports. OesisManager and OESISProduct read some of these constants directly.
 */
using System;

namespace GenOpswatAdapter
{
    public class OESISConstants
    {
        //PRODUCT IDs
        public const int PRODUCT_ID__GENERIC = 0;
        //SECURITY INTERFACE IDs
        public const int SECI_OESISCORE = -1;
        /// <summary>
        /// Interface ids start at 0, while the core itself uses -1 and the utilities -2. Core-level
        /// calls pair SECI_OESISCORE with product id PRODUCT_ID__GENERIC (0), as
        /// GetProductIdForName does.
        /// </summary>
        public const int SECI_SOFTWAREPRODUCT = 0;
        public const int SECI_ANTIPHISHING = 1;
        public const int SECI_BROWSER = 2;
        public const int SECI_HEALTHAGENT = 3;
        public const int SECI_HDENCRYPTION = 4;
        public const int SECI_DEVICEACCESSCONTROL = 5;
        public const int SECI_VPNCLIENT = 6;
        public const int SECI_P2P = 7;
        public const int SECI_BACKUPCLIENT = 8;
        public const int SECI_ANTIVIRUS = 9;
        public const int SECI_ANTISPYWARE = 10;
        public const int SECI_FIREWALL = 11;
        public const int SECI_PATCHMANAGEMENTAGENT = 12;
        public const int SECI_URLFILTERING = 13;
        public const int SECI_SOFTWARESUITE = 14;
        public const int SECI_VIRTUALMACHINE = 15;
        public const int SECI_DATALOSSPREVENTION = 16;
        public const int SECI_APPREMOVER = 17;
        public const int SECI_ODIS = 18;
        public const int SECI_CACHECLEANER = 19;
        public const int SECI_INSTANTMESSENGER = 20;
        public const int SECI_DESKTOPSHARING = 21;
        public const int SECI_SYSTEMMANAGEMENT = 22;
        public const int SECI_OESIS_UTILS = -2;


        //MEHTOD IDS
        public const int MID_OESIS_CORE_GETMODULEVERSION = -2;
        /// <summary>
        /// Core method ids are sent with interface SECI_OESISCORE. GetProductIdForName uses 104 and
        /// OesisDetectProductsByInterfaceId uses 115. GetModuleVersion uses the -2 id above, going
        /// through OesisCoreDoInvoke with the version string "0".
        /// </summary>
        public const int MID_OESIS_CORE_GETNAMESFORPRODUCTID = 103;
        public const int MID_OESIS_CORE_GETPRODUCTIDFORNAME = 104;
        public const int MID_OESIS_CORE_GETCAPABILITYREPORTFORPRODUCT = 109;
        public const int MID_OESIS_CORE_GETVENDORNAMESFORPRODUCTID = 110;
        public const int MID_OESIS_CORE_FINDINSTALLEDPRODUCTSIMPLEMENTINGINTERFACE = 115;
        public const int MID_OESIS_CORE_FINDSECURITYINTERFACEIMPLEMENTEDFORPRODUCT = 116;

        //PROPERTY NAMES
        public const string PROP__SEC_PROD__PRODUCT_ID = "Product ID";
        /// <summary>
        /// These strings must match the names the core reports exactly. OESISProduct compares row
        /// names with Equals, so a difference in case or spacing leaves the product id at 0 or the
        /// version null.
        /// </summary>
        public const string PROP__SEC_PROD__PRODUCT_NAME = "Product name";
        public const string PROP__SEC__PRODUCT_VERSION = "Product version";
        /// <summary>
        /// OesisDetectProductsByInterfaceId sends this name, paired with the interface id, as its
        /// only input row.
        /// </summary>
        public const string PROP__SEC_PROD__SEC_INT_ID = "Security Interface ID";

        /// <summary>
        /// Method ids for the software-product interface. The numbering has gaps, so each id has to
        /// be used as given rather than derived from a neighbour.
        /// </summary>
        public const int MID_SOFTWAREPRODUCT_GETPRODUCTVERSION = 3;
        public const int MID_SOFTWAREPRODUCT_GETPRODUCTUPDATEURLS = 4;
        public const int MID_SOFTWAREPRODUCT_UPDATEPRODUCT = 5;
        public const int MID_SOFTWAREPRODUCT_UNINSTALLPRODUCT = 7;
        public const int MID_SOFTWAREPRODUCT_GETINSTALLDIR = 8;
        public const int MID_SOFTWAREPRODUCT_OPENPRODUCTGUI = 9;
        public const int MID_SOFTWAREPRODUCT_ISPRODUCTAUTHENTIC = 10;
        public const int MID_SOFTWAREPRODUCT_GETSERVICESINFO = 11;
        public const int MID_SOFTWAREPRODUCT_GETPRODUCTLANGUAGE = 12;
        public const int MID_SOFTWAREPRODUCT_ISEXPIRED = 13;
        public const int MID_SOFTWAREPRODUCT_GETEXPIRATIONDATE = 14;
        public const int MID_SOFTWAREPRODUCT_ISUPDATEINPROGRESS = 15;
        public const int MID_SOFTWAREPRODUCT_CLOSEAPPLICATION = 16;
        public const int MID_SOFTWAREPRODUCT_GETPRODUCTMAINEXE = 19;

        /// <summary>
        /// VPN-client method ids reuse numbers that also appear under other interfaces, e.g. 3 here
        /// and in MID_SOFTWAREPRODUCT_GETPRODUCTVERSION. A method id therefore only has meaning
        /// together with the interface id passed next to it in OESIS_InvokeMethod.
        /// </summary>
        public const int MID_VPNCLIENT_GETMODULEVERSION = -2;
        public const int MID_VPNCLIENT_GETVPNTYPE = 1;
        public const int MID_VPNCLIENT_GETACTIVECONNECTIONS = 2;
        public const int MID_VPNCLIENT_VPNCONNECT = 3;
        public const int MID_VPNCLIENT_VPNDISCONNECT = 4;
        public const int MID_VPNCLIENT_VPNGETPROFILES = 5;
        public const int MID_VPNCLIENT_VPNCREATEPROFILE = 6;
        public const int MID_VPNCLIENT_VPNDELETEPROFILE = 7;
        public const int MID_VPNCLIENT_INITIALIZEAPIMODE = 8;
        public const int MID_VPNCLIENT_DEINITIALIZEAPIMODE = 9;

        //Type
        public const int VPNCLIENT_TYPE_IPSEC = 1;
        /// <summary>
        /// The three type values are distinct powers of two: 1, 2 and 4.
        /// </summary>
        public const int VPNCLIENT_TYPE_SSL = 2;
        public const int VPNCLIENT_TYPE_MOBILE = 4;

        //Property Names
        public const string PROP__VPNCLIENT__PROFILE = "Profile";
        /// <summary>
        /// Row names for VPN-client name/value arrays, in the same two-column shape the core
        /// methods use.
        /// </summary>
        public const string PROP__VPNCLIENT__USER = "User";
        public const string PROP__VPNCLIENT__PASSWORD = "Password";
        public const string PROP__VPNCLIENT__IPADDRESS = "IPAddress";
        public const string PROP__VPNCLIENT__PORT = "Port";
        public const string PROP__VPNCLIENT__PIN = "Pin";

        //Error codes
        public const int ORC_ERR_GENERAL = -1;                // General Error
        /// <summary>
        /// Every error code is negative. Oesis_DoInternalInvoke and SetLicense treat any negative
        /// return as failure. OesisDoInvoke skips throwing when the last error code equals
        /// ORC_ERR_NOTIMPLEMENTED. GetProductIdForName returns ORC_ERR_GENERAL (-1) instead of
        /// throwing when the core returns no output.
        /// </summary>
        public const int ORC_ERR_NOTIMPLEMENTED = -2;         // Not implemented
        public const int ORC_ERR_INVALIDARGS = -3;            // Invalid arguments
        public const int ORC_ERR_INVALIDSTATE = -4;           // Invalid object state
        public const int ORC_ERR_ALREADYEXISTS = -5;          // Already exist the object
        public const int ORC_ERR_NOT_FOUND = -6;              // not found
        public const int ORC_ERR_NATIVEAPI = -10;             // SDK internal error - check result code in log
        public const int ORC_ERR_NOMOREOBJECTS = -11;         // Cannot create additional object
        public const int ORC_ERR_ALREADYINITED = -12;
        public const int ORC_ERR_INVALIDPATH = -13;
        public const int ORC_ERR_DBINIT = -14;                // Attempt to init product without database initialized
        public const int ORC_ERR_CORENOINIT = -15;            // Attempt to init product without OESISProductLib initialized
        public const int ORC_ERR_DBACCESS = -16;              // Cannot access product signatures
        public const int ORC_ERR_NOLICENSE = -17;             // Process license
        public const int ORC_ERR_NOTSUPPORTED = -30;          // Not supported
        public const int ORC_ERR_DBINTEGRITY = -31;           // Signature check failed
        public const int ORC_ERR_ACCESSDENIED = -32;          // Access denied
        public const int ORC_ERR_ACCESSVIOLATION = -33;       // Internal error: Access violation
        public const int ORC_ERR_IO_ERROR = -34;              // IO Error
        public const int ORC_ERR_BAD_INPUT_PARAMS = -35;      // InParams for MethodInvocation was not of expected type, e.g. COM IDispatch, SafeArray, BSTR
        public const int ORC_ERR_BAD_OUTPUT_PARAMS = -36;     // OutParams not of expected type, e.g. COM IDispatch, SafeArray, BSTR
        public const int ORC_ERR_ELEVATION_REQUIRED = -37;    // only for Vista... admin rights are required
        public const int ORC_ERR_TIMED_OUT = -38;
        public const int ORC_ERR_CRITICAL = -40;
        public const int ORC_ERR_NOROUTETOSERVER = -41;       // VSA or HA
        public const int ORC_ERR_REBOOTREQUIRED = -42;        // e.g. method FinalizeUpdate
        public const int ORC_ERR_SCRIPTING = -50;

        /// <summary>
        /// The legacy codes lie far below the rest, so range checks such as retVal &lt; 0 still
        /// catch them.
        /// </summary>
        public const int ORC_ERR_LEGACYSERVER = -80001;
        public const int ORC_ERR_LEGACYAGENT = -80002;
    }
}
