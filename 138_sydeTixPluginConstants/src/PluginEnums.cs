using System;

namespace sydeTix.PluginConstants
{
    /// <summary>
    /// Whether an application is started as a process or opened as a URL.
    /// </summary>
    public enum EnumAppType 
    {
        Process,
        URL
    }

    /// <summary>
    /// There are 2 types of predefined credential dialogs, 
    /// for internet and vpn. Custom dialog needs "Title" and "Message"
    /// properties to be set (non-empty strings).
    /// </summary>
    public enum EnumCredentialDialogType
    {
        InternetCredentials,
        VPNCredentials,
        CustomCredentials
    }

    /// <summary>
    /// A bit set of prompt fields that callers combine with |. Each basic field uses its own bit.
    /// </summary>
    [Flags]
    public enum EnumCredentialPromptType
    {
        NoneDefined = 0,
        AuthFormat = 1,
        Domain = 2,
        Password = 4,
        Passcode = 8,
        Pin = 16,
        Prefix = 32,
        Username = 64,
        VpnGateway = 128,
        /// <summary>
        /// The combined value is 2+4+64 = 70. Adding works here only because the bits do not
        /// overlap.
        /// </summary>
        Internet = Domain + Password + Username,
        /// <summary>
        /// The combined value is 4+64 = 68.
        /// </summary>
        VPN = Password + Username
    }
}
