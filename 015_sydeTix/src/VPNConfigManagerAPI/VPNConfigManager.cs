#region Using directives

using System.Collections.Generic;


using sydeTix.Logger;

using System.IO;

using System;
using sydeTix.galroLor;

using sydeTix.VPNConfigUtil;
using sydeTix.EngineDefinitions;
using sydeTix.VPNConfigFactoryImpl;
using sydeTix.Constants;
using sydeTix.Shared.MultiUserAccount;



#endregion



namespace sydeTix.VPNConfigManagerAPI
{
    /// <summary>
    /// The concrete business class. It is initialized as a singleton class using public property Instance.
    /// This instance is used for interaction between sydeTix.VPNConfigCommonUtil.VPNConfigManager and sydeTixVPNConfig.exe
    /// </summary>
    public class VPNConfigManager : IVPNConfigManager
    {
        #region Member Variables

        /// <summary>
        /// This member is used to store the singleton instance of this class.
        /// </summary>
        private static readonly object _cacheLock = new object();
        /// <summary>
        /// Created eagerly in the static initializer, so one instance exists per application
        /// domain.
        /// </summary>
        private static readonly VPNConfigManager _instance = new VPNConfigManager();
        /// <summary>
        /// Must match the file name deleted in DeleteConfigurations.
        /// </summary>
        private readonly string _fileName = "VPNConnectionConfigEx.XML";

        /// <summary>
        /// Only these five types are offered; CheckPoint and Nortel have builders but lookups here
        /// for them throw KeyNotFoundException.
        /// </summary>
        private Dictionary<EnumVPNType, string> _supportedVPNForConfig = new Dictionary<EnumVPNType, string>() { { EnumVPNType.Juniper, "Juniper Networks" }, { EnumVPNType.CiscoAnyConnect, "Cisco AnyConnect" }, { EnumVPNType.CiscoIPSec, "Cisco IPsec" }, { EnumVPNType.NCP, "NCP" }, { EnumVPNType.JunosPulse, "Junos Pulse" } };
        
        private readonly sydeTix.Logger.IAppLog _log = new sydeTix.Logger.AppLog("UCVPN:", true);
        #endregion Member Variables

        private VPNConfigManager()
        {
        }

        public static IVPNConfigManager Instance
        {
            get
            {
                return _instance;
            }
        }

        #region private members

        /// <summary>
        /// Loads VPNConnectionConfigEx object from XML file.
        /// After loading the file, it parses this object to conver it into an sydeTix.EngineDefinitions.VPNConfigEx object.
        /// </summary>
        /// <returns></returns>
        private sydeTix.VPNConfigUtil.VPNConnectionConfig LoadConfig()
        {
            sydeTix.VPNConfigUtil.VPNConnectionConfig vpnConnectionConfigObj = null;
            // Shares the lock with SaveConfiguration so a read never overlaps a write of the same
            // file.
            lock (_cacheLock)
            {
                try
                {
                    string vpnConfigFolderPath = sydeTix.galroLor.CurrentUserUtils.GetUserConfiguredVPNConfigPath();
                    string path = Path.Combine(vpnConfigFolderPath, _fileName);
                    // A missing file returns null rather than failing.
                    if (File.Exists(path))
                    {
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(sydeTix.VPNConfigUtil.VPNConnectionConfig));
                        // If Deserialize throws, the reader is not closed before the exception is
                        // logged.
                        TextReader reader = new StreamReader(path);
                        vpnConnectionConfigObj = (sydeTix.VPNConfigUtil.VPNConnectionConfig)serializer.Deserialize(reader);
                        reader.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Any read or parse failure is logged and reported to callers as null, the
                    // same as no file.
                    _log.Error(ex);
                }
            }
            return vpnConnectionConfigObj;
        }
        #endregion

        #region Public Members
        public Dictionary<EnumVPNType, string> SupportedVPNs
        {
            get { return _supportedVPNForConfig; }
        }

        public EnumVPNType ConfiguredType
        {
            get
            {
                EnumVPNType vpnType = EnumVPNType.None;
                // Reads the file from disk on every access.
                sydeTix.VPNConfigUtil.VPNConnectionConfig vpnConnectionConfig = LoadConfig();
                if (vpnConnectionConfig != null)
                {
                    // A loaded config with a null VPNClient throws here.
                    vpnType = sydeTix.VPNConfigUtil.ConvertType.ToLC(vpnConnectionConfig.VPNClient.VpnType);
                }
                return vpnType;
            }
        }

        public IVPNConfig GetConfigured()
        {
            // Passes null through to the factory when no config file exists or it fails to load.
            return sydeTix.VPNConfigFactoryImpl.VPNConfigFactory.CreateVPNConfig(LoadConfig());
        }

        /// <summary>
        /// Create a new instance of VPNConnectionConfigEx with minimal info. It will contain -
        /// ProfileID, server name, server type (lc enum to sc enum to string)
        /// </summary>
        /// <param name="vpnType"></param>
        /// <returns></returns>
        public IVPNConfig GetConfiguration(EnumVPNType vpnType)
        {
            // The indexer throws for a type not in the supported list, including None.
            sydeTix.VPNConfigUtil.VPNConnectionConfig vpnConnectionConfig = sydeTix.VPNConfigUtil.VPNConnectionConfigFactory.
                                    ConstructFromConfig(vpnType, _supportedVPNForConfig[vpnType]);
            return sydeTix.VPNConfigFactoryImpl.VPNConfigFactory.CreateVPNConfig(vpnConnectionConfig);
        }

        /// <summary>
        /// Create an instance of sydeTix.VPNConfigUtil.VPNConfigSerializer and serialize
        /// the instance of sydeTix.EngineDefinitions.VPNConfig.
        /// </summary>
        /// <param name="vpnConfig"></param>
        /// <returns></returns>
        public bool SaveConfiguration(IVPNConfig vpnConfig)
        {
            bool isSuccessful = true;
            // Resolved outside the lock; the existence check inside it protects the save.
            string vpnConfigFolderPath = sydeTix.galroLor.CurrentUserUtils.GetUserConfiguredVPNConfigPath();

            //Abort save if the path has been tampered/deleted
            lock (_cacheLock)
            {
                if (!Directory.Exists(vpnConfigFolderPath))
                {
                    _log.Info("User defined vpn path: {0} does not exists", vpnConfigFolderPath);
                    // Returns false without saving and without deleting when the folder is
                    // missing.
                    return false;
                }

                //if VPNConfig is null. delete the existing VPNConfig files in user
             
                if (vpnConfig == null)
                {
                    // A null config means reset: the stored files are removed and the call reports
                    // success even if the delete failed.
                    DeleteConfigurations();
                    return true;

                }

                // The configured type must be in the supported list or the indexer throws,
                // escaping this method.
                VPNConfigSerializer configSerializer = new VPNConfigSerializer(vpnConfig, _supportedVPNForConfig[vpnConfig.ConfiguredType], vpnConfigFolderPath);
                isSuccessful = configSerializer.Serialize();
            } //lock ends
            return isSuccessful;
        }

    #endregion

        #region Internal Helpers
        /// <summary>
        /// This method is basically used to delete existing VPN Config for the user.
        /// In the absence of this method the left over config will be used. We need to
        /// delete the config inorder to get this node into a pristine state. The local 
        /// config files are also deleted that are called by this method.
        /// </summary>
        /// <returns></returns>
        protected void DeleteConfigurations()
        {
            try
            {
                // Only reached from SaveConfiguration with a null config, which this message
                // assumes.
                _log.Info("Input param is null, deleting user defined vpn configurations.");
                string vpnConfigFolderPath = sydeTix.galroLor.CurrentUserUtils.GetUserConfiguredVPNConfigPath();
                string accountsXmlPath = Path.Combine(vpnConfigFolderPath, "AccountsEx.XML");
                if (File.Exists(accountsXmlPath))
                {
                    // The accounts file is removed first; if a later step throws, the remaining
                    // steps are skipped and only logged.
                    File.Delete(accountsXmlPath);
                }
                string vpnConfigXmlPath = Path.Combine(vpnConfigFolderPath, "VPNConnectionConfigEx.XML");
                if (File.Exists(vpnConfigXmlPath))
                {
                    File.Delete(vpnConfigXmlPath);
                }
                // Account parameters are reset and admin accounts reloaded before the plugin
                // reload, so the plugin sees the cleared state.
                sydeTix.VPNConfigUtil.VPNConfigUtils.ResetUserDefAccountParams();
                //informing shell/plugin to reload VPN Config.
                sydeTix.Shared.MultiUserAccount.MultiAccountMgr.Instance.ReloadAdminAccounts();
                sydeTix.VPNConfigUtil.VPNConfigUtils.FireVPNPluginReload(_log);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers cannot tell a partial delete from
                // a complete one.
                _log.Error(ex);
            }
 
        }


        #endregion


    }
}
