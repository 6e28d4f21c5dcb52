using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.SoftwareManager
{
    /// <summary>
    /// The software manager's bus plug-in (sydeTix.SoftwareManager): its service runs the one
    /// SoftwareManager of the process and listens for the software files that profile updates
    /// bring (Updater.SoftwareReload.Profile); its commands reach that manager.
    /// </summary>
    public class SoftwareManagerPlugin : IDisposable
    {
        public static readonly string SmConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                                  "NGC\\SoftwareUpdate\\SoftwareManagerConfig.xml");
        private const string ReloadMessage = "Updater.SoftwareReload.Profile";
        private const string ReloadHandler = "sydeTix.SoftwareManager.OnUpdateReload";

        private static SoftwareManager _softwareManager;

        public SoftwareManagerPlugin()
        {
            AppLog.Initialize("BusPlugins.log", null);
            _softwareManager = new SoftwareManager(SmConfigFile);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register " + ReloadMessage + " " + ReloadHandler);
        }

        public void Dispose()
        {
            EPCmdProxy.Instance.ExecuteEPCmd("message /unregister " + ReloadMessage + " " + ReloadHandler);
            _softwareManager.Dispose();
            _softwareManager = null;
        }

        /// <summary>
        /// "&lt;file&gt; [/SrcProfile:&lt;dir&gt; /DstProfile:&lt;dir&gt;]": a software spec is matched
        /// against the installed client, a run-once package image is queued, a software manager
        /// configuration is kept and applied. Returns the EnumSoftwareSpecMatchResult.
        /// </summary>
        public static int OnUpdateReload(string parameter, ref StringBuilder outputstr)
        {
            // the file comes first, the options after it
            string[] args = CommandLineParser.ParseToArray(parameter, false);
            if (args.Length < 1)
            {
                outputstr.AppendLine("usage: OnUpdateReload <file> [/SrcProfile:<dir> /DstProfile:<dir>]");
                return -1;
            }

            string file = args[0];
            string srcProfile = Option(args, "/SrcProfile:"), dstProfile = Option(args, "/DstProfile:");
            try
            {
                string root = SecuredXML.ReadXML(file).DocumentElement.Name;
                EnumSoftwareSpecMatchResult result = EnumSoftwareSpecMatchResult.RedundantSpecFile;
                switch (root)
                {
                    case "SoftwareImageSpec":
                        result = _softwareManager.ApplySoftwareImage(file, srcProfile, dstProfile);
                        break;
                    case "RunOncePackageImage":
                        _softwareManager.ApplyRopImage(file);
                        break;
                    case "SoftwareManagerConfig":
                        Directory.CreateDirectory(Path.GetDirectoryName(SmConfigFile));
                        File.Copy(file, SmConfigFile, true);
                        _softwareManager.ApplyConfig(SmConfigFile);
                        break;
                    default:
                        outputstr.AppendLine("Not a software manager file: " + file);
                        return -1;
                }
                outputstr.Append(result);
                return (int)result;
            }
            catch (Exception ex)
            {
                Utils.DebugLog("OnUpdateReload failed, file: " + file + "\r\n" + ex);
                outputstr.AppendLine(ex.Message);
                return -1;
            }
        }

        private static string Option(string[] args, string prefix)
        {
            string arg = args.Skip(1).FirstOrDefault(a => a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return arg == null ? null : arg.Substring(prefix.Length);
        }

        /// <summary>
        /// Checks for a software update now, as the user asked; the output says whether one started.
        /// </summary>
        public static int GetUpdates(string parameter, ref StringBuilder outputstr)
        {
            outputstr.Append(_softwareManager.GetUpdates(false));
            return 0;
        }

        /// <summary>
        /// The time the last software update was installed ("MM/dd/yyyy HH:mm:ss"), empty if none.
        /// </summary>
        public static int GetLastSuccessfulUpdateTime(string parameter, ref StringBuilder outputstr)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, false))
            {
                outputstr.Append(key == null ? string.Empty : key.GetValue("LastSoftwareUpdate", string.Empty));
            }
            return 0;
        }
    }
}
