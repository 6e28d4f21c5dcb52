namespace sydeTix.ConfigMgr.NPCfg
{
    /// <summary>
    /// Visits the settings and flags of a network profile configuration (Accept on each item).
    /// </summary>
    public interface INPCfgVisitor
    {
        void VisitProxySetting(ProxySettingCfg src);

        void VisitPrinterSetting(PrinterSettingCfg src);

        void VisitHomeNetwork(HomeNetworkFlag flag);

        void VisitPhoneOrMiFiNetwork(PhoneOrMiFiNetworkFlag flag);

        void VisitDisableVPNAutoConnect(DisableVPNAutoConnectFlag flag);

        void VisitAutoConnect(DisableAutoConnectFlag flag);
    }
}
