/*
 * Plain data shapes for a user network profile: home, auto-connect, VPN auto-connect and
 * PhoneOrMifiNetwork flags, printer and proxy settings, and delete, modify and default markers.
 * Every member is a public field and there are no constructors, so nested settings objects and the
 * Exceptions list are null until assigned.
 */
using System.Collections.Generic;

namespace sydeTix.EngineDefinitions
{
    public class UserNtwkProf
    {
        public string Name;
        public bool HomeNetwork;
        public bool DisableAutoConnect;
        public bool DisableVPNAutoConnect;
        public bool PhoneOrMifiNetwork;
        public PrinterSetting PrinterSetting;
        public ProxySetting ProxySetting;
        public bool CanDelete;
        public bool CanModify;
        public bool IsDefault;
    }

    public class PrinterSetting
    {
        public PrinterInfo DefaultPrinter;
    } 

    public class ServerAddress
    {
        public string Hostname;
        public int Port;
    }

    public class ProxySetting
    {
        public Constants.EnumProxyState State;
        public ServerAddress Server;
        public bool BypassLocalAddresses;
        public bool AutoDetect;
        public string AutoConfigUrl;
        public bool UseProtocolSpecificServers;
        /// <summary>
        /// Kept beside the single Server and the UseProtocolSpecificServers flag; these types do
        /// not decide which one applies.
        /// </summary>
        public ProtocolSpecificServers ProtocolSpecificServers;
        public List<string> Exceptions;
    }

    public class ProtocolSpecificServers
    {
        public ServerAddress HttpServer;
        public ServerAddress HttpsServer;
        public ServerAddress FtpServer;
        public ServerAddress SocksServer;
    }
}
