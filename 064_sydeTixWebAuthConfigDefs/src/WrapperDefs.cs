using System;

namespace sydeTix.WebAuthConfigDefs
{
    /// <summary>
    /// Holds only constants and a nested enum; being abstract, it is never instantiated.
    /// </summary>
    public abstract class WrapperDefs
    {
        /// <summary>
        /// UNKNOWN is 0, so it is the value of an uninitialized RequestType.
        /// </summary>
        public enum RequestType
        {
            UNKNOWN = 0,
            VPN_CONNECT = 1,
            VPN_DISCONNECT = 2,
            QUICK_LAUNCH = 3
        }

        // Delimiter to be used in the FIFO data communication. String format
        public const string DefaultDelimiter = @"&";

        // The UI host process launched by the wrapper. WinForm signifies the standard
        // UI for browser [similar to what Juniper has bundled.]
        public const string  WebCtrlExecutable = @"sydeTixJuniperWebHost.exe";
        public const string  WebUIProcessName  = @"sydeTixWebHost";
        public const string  WebHostLogfileName = @"sydeTixWebHost.log";

        // The Juniper specific constants describing the Juniper client process we wrap.
        // Also, the command we need to launch for disconnection from the client.
        public const string  JuniperRegkey      = "Software\\Juniper Networks\\";
        public const string  JuniperInstallPathName = "InstallPath";
        public const string  JuniperExe         = "nclauncher.exe";
        /// <summary>
        /// The leading space lets this be appended straight after the executable path as its
        /// argument.
        /// </summary>
        public const string  DisconnectCommand  = " -signout";

        public const string  CONNECT_ARG                  = "/connect";
        public const string  DISCONNECT_ARG               = "/disconnect";
        public const string  QUICK_LAUNCH_AUTH            = "/quicklaunch";
        public const string  ExitBrowserArg               = "/exit";

        // The name of the custom configuration file
        public const string  INIPath         = @".\SSLVPNShim.ini"; 

        /// <summary>
        /// The settings parser decodes &amp;lt; and &amp;gt; before matching, so these may be
        /// written there as &amp;lt;UserName&amp;gt; and &amp;lt;UserPassword&amp;gt;.
        /// </summary>
        public const string UsernameMacro     = "<UserName>";
        public const string PasswordMacro     = "<UserPassword>";

        // The name of the username control in the default file used by the shim.
        // This will define the name of the username, password text fields.
        public const string UsernameInputName = "username";
        public const string PasswordInputName = "password";

        // Names of specific controls. Wenever we a request on a button click, we 
        // want to cancel the stupid Juniper Disconnect dialog box.
        public const string btnSubmitName            = "btnSubmit";
        public const string hrefLogoutName           = "imgNavSignOut";
        public const string btnContinueName          = "btnContinue";       
        
        /// <summary>
        /// Each value repeats its constant's name; renaming a constant leaves the string unchanged.
        /// </summary>
        public const string DisconnectEvtName        = "DisconnectEvtName";
        public const string RedirectEvtName          = "RedirectEvtName";
        public const string CancelEvtName            = "CancelEvtName";
        public const string AuthFailedEvtName        = "AuthFailedEvtName";
        public const string ExitWebHostEvtName       = "ExitWebHostEvtName";
        public const string QLAuthFailedEvtName      = "QLAuthFailedEvtName";
    }
}
