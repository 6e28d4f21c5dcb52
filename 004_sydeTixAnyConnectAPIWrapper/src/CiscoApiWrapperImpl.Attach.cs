using VpnApiLib;

namespace sydeTix.AnyConnectAPIWrapper
{
    /// <summary>
    /// Creating the client's API object, hooking its events to the handlers of this class and
    /// attaching it to the client in full mode (it connects and answers prompts) or diminished
    /// mode (it only watches). A failure throws to the caller, which logs it and reports false.
    /// </summary>
    public partial class CiscoApiWrapperImpl
    {
        private bool RegisterApiAndAttachDiminished()
        {
            return RegisterApiAndAttach(false);
        }

        private bool RegisterApiAndAttachFull()
        {
            return RegisterApiAndAttach(true);
        }

        private bool RegisterApiAndAttach(bool fullCapabilities)
        {
            VpnApiClass vpnApi = new VpnApiClass();
            vpnApi.VpnUserPromptEvent += VpnUserPromptNotificationEventHandler;
            vpnApi.ExitNotificationEvent += VpnExitNotificationEventHandler;
            vpnApi.StateNotificationEvent += VpnStateNotificationEventHandler;
            vpnApi.NoticeNotificationEvent += VpnNoticeNotificationEventHandler;
            vpnApi.BannerNotificationEvent += VpnBannerNotificationEventHandler;
            vpnApi.EventAvailableNotification += VpnAvailableEventNotificationHandler;
            vpnApi.Attach(fullCapabilities);
            this.VpnApi = vpnApi;
            _log.Info("Attached to the VPN API, full capabilities: {0}", vpnApi.HasFullCapabilities);
            return true;
        }
    }
}
