/*
 * Holds connect-before-login settings, with string constants for the configuration key names and
 * plain settable properties for their values; nothing in this class ties a key to a property.
 */
namespace sydeTix.ConnectBeforeLogin
{
    public class CBLConfigurationData
    {
        public const string ProviderTypeTag = "Provider";
        public const string WaitTimeInternetTag = "WaitTimeInternet";
        public const string CblEditTag = "AllowToEdit";
        public const string WinCredAccountsTag = "UseWinCredsForAccounts";
        public const string AccountNameTag = "AccountName";
        public const string WindowTitleTag = "TitleText";
        public const string TileImageTag = "WindowIcon";


        // UI Values
        public string AllowedToEdit { get; set; }
        public string ProviderType { get; set; }
        /// <summary>
        /// This is the only numeric value, and no range or unit is enforced here.
        /// </summary>
        public int WaitTimeInternet { get; set; }
        public string AccountNameForWin { get; set; }
        public string MsgBoxTitleText { get; set; }
        public string TileImageFilename { get; set; }

    }
}
