// Stand-in for the VPN client vendor's VpnApiLib COM library (its VpnApiClass and the interfaces
// it hands out), which no package registry serves; 058_VpnApiLib holds the library's other enums.
// Only the members 004 calls, written from those calls. The COM class is a host: it exists only
// where the vendor's client is installed and registered, so creating it here throws the COM
// "class not registered" error, which 004 catches as it does on a machine without the client.
using System.Collections;
using System.Runtime.InteropServices;

namespace VpnApiLib
{
    public enum MessageType
    {
        MsgType_Error,
        MsgType_Warn,
        MsgType_Info,
        MsgType_Status,
    }

    public enum PreferenceId
    {
        AUTOMATIC_SERVER_SELECTION,
    }

    public enum ConnectPromptType
    {
        CONNECT_PROMPT_TYPE_CREDENTIALS,
        CONNECT_PROMPT_TYPE_PROXY,
        CONNECT_PROMPT_TYPE_STATUS,
    }

    public interface IStringCollection
    {
        int Count { get; }

        string this[int index] { get; }
    }

    public interface IPreference
    {
        PreferenceId PreferenceId { get; }

        string PreferenceValue { get; set; }
    }

    public interface IPreferenceInfo
    {
        uint CountPreferences { get; }

        IEnumerable Preferences { get; }
    }

    public interface IPromptEntry
    {
        PromptType PromptType { get; }

        string Value { get; set; }
    }

    public interface IConnectPromptInfo
    {
        bool HasAuthenticationError { get; }

        ConnectPromptType ConnectPromptType { get; }

        int CountPromptEntry { get; }

        bool HasEnrollmentCA { get; }

        string Message { get; }

        string TunnelGroup { get; set; }

        /// <summary>
        /// Indexed from 1 to CountPromptEntry.
        /// </summary>
        IList PromptEntries { get; }
    }

    public delegate void IVpnApiEvents_VpnUserPromptEventEventHandler(IConnectPromptInfo connectPromptInfo);
    public delegate void IVpnApiEvents_ExitNotificationEventHandler(string exitMessage, int exitCode);
    public delegate void IVpnApiEvents_StateNotificationEventHandler(VPNState state, string stateString);
    public delegate void IVpnApiEvents_NoticeNotificationEventHandler(string notice, MessageType messageType);
    public delegate void IVpnApiEvents_BannerNotificationEventHandler(string bannerMessage);
    public delegate void IVpnApiEvents_EventAvailableNotificationEventHandler();

    /// <summary>
    /// The client's API object. Attach connects it to the running client, with full capabilities
    /// (it may connect and answer prompts) or diminished ones (it only watches).
    /// </summary>
    public class VpnApiClass
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public VpnApiClass()
        {
            throw new COMException("VpnApiClass: the VPN client's COM library is not registered on this machine.", REGDB_E_CLASSNOTREG);
        }

        public event IVpnApiEvents_VpnUserPromptEventEventHandler VpnUserPromptEvent;
        public event IVpnApiEvents_ExitNotificationEventHandler ExitNotificationEvent;
        public event IVpnApiEvents_StateNotificationEventHandler StateNotificationEvent;
        public event IVpnApiEvents_NoticeNotificationEventHandler NoticeNotificationEvent;
        public event IVpnApiEvents_BannerNotificationEventHandler BannerNotificationEvent;
        public event IVpnApiEvents_EventAvailableNotificationEventHandler EventAvailableNotification;

        public string DefaultHostName { get; private set; }

        public bool HasFullCapabilities { get; private set; }

        public IStringCollection HostNames { get; private set; }

        public IPreferenceInfo Preferences { get; private set; }

        public bool BannerResponse { get; set; }

        public void Attach(bool requestFullCapabilities)
        {
        }

        public void Detach()
        {
        }

        public void ConnectVpn(string host)
        {
        }

        public void DisconnectVpn()
        {
        }

        public void UserSubmit()
        {
        }

        public void SavePreferences()
        {
        }

        public void ProcessEvents()
        {
        }
    }
}
