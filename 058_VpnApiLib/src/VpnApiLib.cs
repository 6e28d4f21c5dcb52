/*
 * Declares plain enumerations for prompt kinds, protocol info fields, upgrade status codes,
 * connection states and hint reasons; renumbering any member changes the meaning of stored or
 * exchanged values.
 */
namespace VpnApiLib
{
    public enum PromptType
    {
        Prompt_Input = 0,
        Prompt_Password = 1,
        Prompt_Banner = 2,
        Prompt_Combo = 3,
        Prompt_Header = 4,
        Prompt_Hidden = 5,
        Prompt_CheckBox = 6,
    }

    public enum ProtocolInfoTag
    {
        ProtocolState = 0,
        Protocol = 1,
        Cipher = 2,
        Compression = 3,
        InvalidProtocolInfoTag = 4,
    }

    public enum RegValueUpgradeCodesTag
    {
        RegValueUpgradeInProgress = 0,
        RegValueUpgradeComplete = 1,
        /// <summary>
        /// Shares the value 1 with RegValueUpgradeComplete, so a stored 1 cannot tell the two
        /// apart.
        /// </summary>
        RegValueUpgradeNotInProgress = 1,
        RegValueUpgradeError = -1,
    }

    /// <summary>
    /// Numbers don't follow declaration order; default(VPNState) is 0, which is CONNECTING, not
    /// UNKNOWN.
    /// </summary>
    public enum VPNState
    {

        CONNECTED = 1,
        DISCONNECTED = 4,
        CONNECTING = 0,
        DISCONNECTING = 3,
        RECONNECTING = 2,
        PAUSING = 5,
        PAUSED = 6,
        UNKNOWN = -1,
    }

    public enum WMHintReason
    {
        SECONDGUISTART = 0,
        PROXYREQUEST = 1,
        SERVICEFAILURE = 2,
        DISCONNECT = 3,
        SERVICESTOPPED = 4,
        CONNECT = 5,
        REASONUNKNOWN = 6,
    }
}
