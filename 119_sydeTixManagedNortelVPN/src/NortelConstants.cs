/*
 * Holds the registry key paths, executable and DLL names, profile file names, and command-line
 * fragments used by both handlers, plus the ReturnCodes enum. Its SUCCESS value 0 is compared
 * against helper results and returned by Connect.
 */
namespace sydeTix.ManagedNortelVPN
{
    public abstract class NortelConstants
    {
        public const string RegKey_10xVer = "SOFTWARE\\Nortel Networks\\Nortel VPN Client";
        public const string RegKey_OldVer = "SOFTWARE\\Nortel Networks\\Extranet Access Client";

        public const string Nvc32BitApiWrapperDll = "NvcApi32.dll";
        /// <summary>
        /// The distribution folders end in a backslash, so the install path, folder and DLL name
        /// concatenate directly into a full source path.
        /// </summary>
        public const string Nortel32API_Dist_Folder = "APIs\\API32\\";
        public const string Nvc64BitApiWrapperDll = "NvcApi64.dll";
        public const string Nortel64API_Dist_Folder = "APIs\\API64\\";
        public const string NortelExeName_10xVer = "Nvc.exe";
        public const string NortelExeShortName_10xVer = "Nvc";
        public const string NortelExeName_OldVer = "Extranet.exe";
        public const string NortelExeShortName_OldVer = "Extranet";
        public const string NortelInstallFolder = "ProductFolder";

        public const string NvcUserProfileDatFile = "NvcProfiles_U.dat";
        public const string NvcGlobalProfileDatFile = "NvcProfiles_A.dat";
        public const string BaynetTbk = "Baynet.tbk";
        public const string OldVerProfileDatFile = "Profiles.dat";

        public const string PartialNortelAdapterName = "Nortel";
        /// <summary>
        /// The argument fragments carry their own leading and trailing spaces, so command lines are
        /// built by plain concatenation.
        /// </summary>
        public const string Auth_10 = " -auth 10 ";
        public const string Auth_3 = " -auth 3 ";
        public const string Auth_0 = " -auth 0 ";

        public const string UserProfileArg = " -userprofile ";
        public const string ProfileArg = " -profile";
        public const string UserArg = " -user ";
        public const string PasswordArg = " -pwd ";
        public const string ServerIpArg = " -serverip ";
        public const string IpsecArg = " -ipsec ";
        public const string GroupIdArg = " -gid ";
        public const string GroupPwdArg = " -gpwd ";

        public const string ConnectionProfileAuthType = "Connection Profile";
        public const string LocalAuthType = "Local";
        public const string LdapAuthType = "Radius/LDAP";

        public const string Silent = " -s";
        /// <summary>
        /// Used by both handlers' Disconnect. The CLI handler may append an authentication type
        /// after it.
        /// </summary>
        public const string DisconnectArg = " -t";
        public const string EndDoubleQuote = "\"";
        public const string StartDoubleQuote = " \"";

        /// <summary>
        /// Used both as Connect's return value and for comparing the elevated helper's integer
        /// return code.
        /// </summary>
        public enum ReturnCodes
        {
            SUCCESS = 0,
            FAILED = 1
        }
    }
}
