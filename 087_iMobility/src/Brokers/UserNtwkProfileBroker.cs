/*
 * Maps user network profiles, their proxy and printer settings, and network-profile rules between
 * the sydeTix client-definition types and the iMobility model types. Every method is an overload
 * of Convert, so the argument's static type picks both the direction and the level, and a profile
 * conversion works down through the proxy, server-address and printer overloads. Inbound
 * conversions return a new object even for null input, except PrinterInfo, so callers can read
 * nested settings without null checks. Outbound conversions return null for null servers,
 * protocol-server groups and printer info. Several fields are reshaped along the way: booleans are
 * inverted, exceptions are joined into one string, and ports are held as text.
 */
using System.Collections.Generic;
using iMobility.Model;

namespace iMobility.Brokers
{
    public class UserNtwkProfileBroker
    {
        #region Convert

        public UserNtwkProfile Convert(sydeTix.ClientDefinitions.CUserNtwkProf src)
        {
            var dest = new UserNtwkProfile();
            if (src != null)
            {
                dest.Name = src.Name;
                dest.HomeNetwork = src.HomeNetwork;
                dest.DisableAutoConnect = src.DisableAutoConnect;
                dest.DisableVPNAutoConnect = src.DisableVPNAutoConnect;
                dest.PhoneOrMifiNetwork = src.PhoneOrMifiNetwork;
                dest.PrinterSetting = Convert(src.PrinterSetting);
                // ChangeDefaultPrinter records whether the source had printer settings at all.
                // Convert(PrinterSetting) always returns an object, so this assignment has a
                // target, and the outbound profile conversion reads this flag to decide whether to
                // send printer settings back.
                dest.PrinterSetting.ChangeDefaultPrinter = (src.PrinterSetting != null);
                dest.ProxySetting = Convert(src.ProxySetting);
                dest.ProxySetting.ChangeProxySetting = (src.ProxySetting != null);
                // The source exposes permissions and the model exposes their opposites: a profile
                // that cannot be deleted is marked referenced, and one that cannot be modified is
                // view-only. The outbound conversion does not write these two flags back.
                dest.IsReferenced = (src.CanDelete == false);
                dest.ViewOnly = (src.CanModify == false);
            }
            return dest;
        }

        public ProxySetting Convert(sydeTix.ClientDefinitions.CProxySetting src)
        {
            var dest = new ProxySetting();
            if (src != null)
            {
                dest.BypassLocalAddresses = src.BypassLocalAddresses;
                dest.State = src.State;
                dest.AutoDetect = src.AutoDetect;
                dest.AutoConfigUrl = src.AutoConfigUrl;
                // The two sides name this setting in opposite senses: UseProtocolSpecificServers
                // true becomes UseSameServerForAllProtocols false, and the outbound overload
                // inverts it again.
                dest.UseSameServerForAllProtocols = (src.UseProtocolSpecificServers == false);
                if (src.Exceptions != null && src.Exceptions.Count > 0)
                {
                    // Each non-empty entry is appended followed by a ';', relying on C# treating
                    // null + string as the string. For example, ["a", "", "b"] gives "a;b;". A
                    // null or empty list leaves Exceptions at whatever the new ProxySetting holds
                    // by default.
                    foreach (var s in src.Exceptions)
                    {
                        if (!string.IsNullOrEmpty(s))
                            dest.Exceptions += s + ";";
                    }
                }

                dest.Server = Convert(src.Server);
                dest.ProtocolSpecificServers = Convert(src.ProtocolSpecificServers);
            }

            return dest;
        }

        public ProtocolSpecificServers Convert(sydeTix.ClientDefinitions.CProtocolSpecificServers src)
        {
            var dest = new ProtocolSpecificServers();
            if (src != null)
            {
                dest.HttpServer = Convert(src.HttpServer);
                dest.HttpsServer = Convert(src.HttpsServer);
                dest.FtpServer = Convert(src.FtpServer);
                dest.SocksServer = Convert(src.SocksServer);
            }
            return dest;
        }

        public ServerAddress Convert(sydeTix.ClientDefinitions.CServerAddress src)
        {
            var dest = new ServerAddress();
            if (src != null)
            {
                dest.Hostname = src.Hostname;
                // The model keeps the port as text; the outbound ServerAddress overload parses it
                // back with int.TryParse.
                dest.Port = src.Port.ToString();
            }

            return dest;
        }

        public PrinterSetting Convert(sydeTix.ClientDefinitions.CPrinterSetting src)
        {
            var dest = new PrinterSetting();
            if (src != null)
            {
                // The PrinterInfo overload is the only inbound conversion that returns null for
                // null input, so PrinterInfo stays null when the source has no default printer.
                dest.PrinterInfo = Convert(src.DefaultPrinter);
            }
            return dest;
        }

        public PrinterInfo Convert(sydeTix.ClientDefinitions.CPrinterInfo src)
        {
            PrinterInfo dest = null;
            if (src != null)
            {
                dest = new PrinterInfo();
                dest.Name = src.Name;
                dest.Path = src.Path;
                dest.Server = src.Server;
            }

            return dest;
        }

        public NtwkProfRule Convert(sydeTix.ClientDefinitions.CNtwkProfRule src)
        {
            var dest = new NtwkProfRule();
            if (src != null)
            {
                dest.ProfileName = src.TargetProfile;
                dest.Criteria = Convert(src.Criteria);
                // The rule's Name is taken from its criteria's network name. The outbound rule
                // conversion does not write Name back and sets only the target profile and
                // criteria.
                dest.Name = src.Criteria.NetworkName;
            }

            return dest;
        }

        public NtwkProfCriteria Convert(sydeTix.ClientDefinitions.CNtwkProfCriteria src)
        {
            var dest = new NtwkProfCriteria();
            if (src != null)
            {
                dest.Media = src.Media;
                dest.NetworkName = src.NetworkName;
            }

            return dest;
        }

        #endregion Convert

        #region Broker

        public sydeTix.ClientDefinitions.CUserNtwkProf Convert(UserNtwkProfile src)
        {
            var dest = new sydeTix.ClientDefinitions.CUserNtwkProf();
            if (src != null)
            {
                dest.Name = src.Name;
                dest.HomeNetwork = src.HomeNetwork;
                dest.DisableAutoConnect = src.DisableAutoConnect;
                dest.DisableVPNAutoConnect = src.DisableVPNAutoConnect;
                dest.PhoneOrMifiNetwork = src.PhoneOrMifiNetwork;
                // Printer and proxy settings are sent back only when their change flags are set;
                // otherwise the destination keeps whatever its constructor gives these properties.
                if (src.PrinterSetting.ChangeDefaultPrinter)
                    dest.PrinterSetting = Convert(src.PrinterSetting);

                if (src.ProxySetting.ChangeProxySetting)
                    dest.ProxySetting = Convert(src.ProxySetting);
            }
            return dest;
        }

        public sydeTix.ClientDefinitions.CProxySetting Convert(ProxySetting src)
        {
            var dest = new sydeTix.ClientDefinitions.CProxySetting();
            if (src != null)
            {
                dest.BypassLocalAddresses = src.BypassLocalAddresses;
                // A null State in the model becomes the default EnumProxyState value, because the
                // destination receives a plain EnumProxyState rather than a nullable one.
                dest.State = (src.State == null) ? default(sydeTix.Constants.EnumProxyState) : src.State.Value;
                dest.AutoDetect = src.AutoDetect;
                dest.AutoConfigUrl = src.AutoConfigUrl;
                dest.UseProtocolSpecificServers = (src.UseSameServerForAllProtocols == false);
                // The exceptions string is split on ';' into list entries, skipping empty ones.
                dest.Exceptions = new List<string>((src.Exceptions ?? string.Empty).Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries));

                dest.Server = Convert(src.Server);
                dest.ProtocolSpecificServers = Convert(src.ProtocolSpecificServers);
            }

            return dest;
        }

        /// <summary>
        /// Unlike its siblings, this overload is private. It returns null for null input, so a
        /// profile without protocol-specific servers sends null rather than an empty group.
        /// </summary>
        private sydeTix.ClientDefinitions.CProtocolSpecificServers Convert(ProtocolSpecificServers src)
        {
            sydeTix.ClientDefinitions.CProtocolSpecificServers dest = null;
            if (src != null)
            {
                dest = new sydeTix.ClientDefinitions.CProtocolSpecificServers();
                dest.HttpServer = Convert(src.HttpServer);
                dest.HttpsServer = Convert(src.HttpsServer);
                dest.FtpServer = Convert(src.FtpServer);
                dest.SocksServer = Convert(src.SocksServer);
            }
            return dest;
        }

        public sydeTix.ClientDefinitions.CServerAddress Convert(ServerAddress src)
        {
            sydeTix.ClientDefinitions.CServerAddress dest = null;
            if (src != null)
            {
                dest = new sydeTix.ClientDefinitions.CServerAddress();
                dest.Hostname = src.Hostname;
                // TryParse writes straight into the Port field. "8080" gives 8080, while text that
                // does not parse, such as "abc" or an empty string, sets Port to 0.
                int.TryParse(src.Port, out dest.Port);
            }

            return dest;
        }

        public sydeTix.ClientDefinitions.CPrinterSetting Convert(PrinterSetting src)
        {
            var dest = new sydeTix.ClientDefinitions.CPrinterSetting();
            if (src != null)
            {
                dest.DefaultPrinter = Convert(src.PrinterInfo);
            }

            return dest;
        }

        public sydeTix.ClientDefinitions.CPrinterInfo Convert(PrinterInfo src)
        {
            sydeTix.ClientDefinitions.CPrinterInfo dest = null;
            if (src != null)
            {
                // Only Path is passed to the CPrinterInfo constructor; the model's Name and Server
                // are not copied here.
                dest = new sydeTix.ClientDefinitions.CPrinterInfo(src.Path);
            }

            return dest;
        }

        public sydeTix.ClientDefinitions.CNtwkProfRule Convert(NtwkProfRule src)
        {
            var dest = new sydeTix.ClientDefinitions.CNtwkProfRule();
            if (src != null)
            {
                dest.TargetProfile = src.ProfileName;
                dest.Criteria = Convert(src.Criteria);
            }

            return dest;
        }

        public sydeTix.ClientDefinitions.CNtwkProfCriteria Convert(NtwkProfCriteria src)
        {
            var dest = new sydeTix.ClientDefinitions.CNtwkProfCriteria();
            if (src != null)
            {
                dest.Media = src.Media;
                dest.NetworkName = src.NetworkName;
            }

            return dest;
        }

        #endregion Broker
    }
}
