/*
 * Holds the fixed names, paths, registry location and command-line flags used to find and drive
 * the Junos Pulse client. It also holds the exit-code enum and the gateway record shared by the
 * parser, the handler and the wrapper. The class is abstract and contains only constants and
 * nested types, so it is never instantiated and is used only through its members.
 */
namespace sydeTix.JunosPulseVPN
{
    public abstract class JunosPulseConstants
    {
        public const string PartialPulseAdapterName = "Juniper Networks";
        public const string JuniperCommonFolder = "Common Files\\Juniper Networks\\";
        public const string JunosPulseInstallFolder = ("JamUI");
        public const string JunosPulseCLIInstallFolder = ("Integration");
        public const string JunosConnectionStoreFolder = ("ConnectionStore");
        public const string JunosPulseEXE = ("Pulse.exe");
        public const string JunosPulseCLIExe = ("pulselauncher.exe");
        public const string ConnectionStoreDATFile = ("connstore.dat");
        public const string PulseProcessName = ("Pulse");
        /// <summary>
        /// StartDoubleQuote carries a leading space, and the flags below have spaces on both sides.
        /// Joining a flag, StartDoubleQuote, an escaped value and EndDoubleQuote therefore gives '
        /// -u  "value"' with no separator added by the caller.
        /// </summary>
        public const string EndDoubleQuote = ("\"");
        public const string StartDoubleQuote = (" \"");
        public const string BACKSLASH = ("\\");
        public const string JUNOS_REGPATH = "SOFTWARE\\Juniper Networks\\Common Files";
        public const string JUNOS_INTEGRATION = "Integration";

        /// <summary>
        /// Command line parameters
        /// </summary>
        public const string URLParam = (" -url ");
        public const string UserParam = (" -u ");
        public const string PwdParam = (" -p ");
        public const string RealmParam = (" -r ");
        public const string TimeoutParam = (" -t ");
        public const string CertParam  = (" -cert ");
        public const string CookieParam = (" -d ");
        public const string DisconnectParam = (" -signout ");
        public const string StopParam = (" -stop ");

        /// <summary>
        /// Members after SUCCESS are numbered implicitly from 1, so PARAMETER_INVALID is 1 and
        /// NO_POLICY_OVERRIDE_FROM_UI is 9. NOT_RUNNING (-1) is the handlers' default when no
        /// process result was obtained.
        /// </summary>
        public enum PulseErrorCodes
        {
            NOT_RUNNING = -1,
            SUCCESS = 0,
            PARAMETER_INVALID,
            CONNECT_GATEWAY_FAILED,
            CONNECTION_ESTABLISHED_WITH_ERROR,
            CONNECTION_DOES_N0T_EXIST,
            CONNECTION_CANCELLED,
            CLIENT_CERT_ERROR,
            TIMEOUT_ERROR,
            NO_USER_CONNECTION_ALLOWED_FROM_UI,
            NO_POLICY_OVERRIDE_FROM_UI,
            GENERAL_ERROR = 100
        }

        /// <summary>
        /// One gateway from connstore.dat. TranslateProfileNameToURL maps FriendlyName to URL, and
        /// URL stays null when a block has no uri entry.
        /// </summary>
        public struct GatewayListStruct
        {
            public string FriendlyName;
            public string URL;
        }
    }
}
