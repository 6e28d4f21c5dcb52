using System;
using System.IO;
using System.Xml.Serialization;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    /// <summary>
    /// The plug-in's engine: holds the loaded policy, answers the pre-connect messages with the
    /// internet or VPN pre-connect enforcement, and every SecurityCheckFrequency seconds runs the
    /// auto-teardown rules and the app restriction (and reloads a watched config file that
    /// changed).
    /// </summary>
    public class EnforcerEngine : IDisposable
    {
        private readonly IAppLog _log;
        private readonly string _configFileName;
        private readonly UserInteraction _userInteraction;
        private readonly object _sync = new object();

        private PolicyEnforcerConfig _config;
        private Enforcement _enforcement;
        private AppRestriction _appRestriction;
        private ManagedTimer _securityCheck;
        private DateTime _configTimeStamp;
        private bool _disposed;

        /// <summary>
        /// succeeded is false when the file cannot be read; the built-in default (no policies)
        /// is then in force.
        /// </summary>
        public EnforcerEngine(IAppLog log, string configFileName, out bool succeeded)
        {
            _log = log;
            _configFileName = configFileName;
            _userInteraction = new UserInteraction(log);
            succeeded = SetConfiguration(configFileName);
        }

        public bool SetConfiguration(string configFileName)
        {
            PolicyEnforcerConfig config = ReadConfiguration(configFileName);
            bool ok = config != null;
            if (!ok)
            {
                config = DefaultConfig.Create();
            }

            lock (_sync)
            {
                StopSecurityCheck();
                if (_enforcement != null)
                    _enforcement.Dispose();
                if (_appRestriction != null)
                    _appRestriction.Dispose();

                _config = config;
                _configTimeStamp = File.Exists(configFileName) ? File.GetLastWriteTime(configFileName) : DateTime.MinValue;
                _userInteraction.ClearCachedAnswers();
                _enforcement = new Enforcement(_log, config, config.SecurityCheckFrequency, _userInteraction);
                _appRestriction = new AppRestriction(_log, config);

                if (config.SecurityCheckFrequency > 0)
                {
                    _securityCheck = new ManagedTimer("EnfSecurityCheck", TimeSpan.FromSeconds(config.SecurityCheckFrequency), OnSecurityCheck);
                    _securityCheck.Start();
                }
            }
            _log.Info("SetConfiguration({0}): {1}", configFileName, ok ? "loaded" : "default");
            return ok;
        }

        public bool OnMsgInetPreConnect()
        {
            lock (_sync)
            {
                _appRestriction.Enforce(_config.AppRestriction);
                var policy = _config.InternetPolicy;
                return _enforcement.EnforceSecurePreconnect("InternetPreConnect", PreConnectEnforcement(policy == null ? null : policy.SecureConnect), EnforcementType.Internet);
            }
        }

        public bool OnMsgVpnPreConnect()
        {
            lock (_sync)
            {
                var policy = _config.VPNPolicy;
                return _enforcement.EnforceSecurePreconnect("VpnPreConnect", PreConnectEnforcement(policy == null ? null : policy.SecureConnect), EnforcementType.VPN);
            }
        }

        /// <summary>
        /// A new connection asks again: the user's answers and the apps already reported are
        /// forgotten.
        /// </summary>
        public void OnMsgInetDisconnected()
        {
            lock (_sync)
            {
                _userInteraction.ClearCachedAnswers();
                _appRestriction.Reset();
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed)
                    return;
                _disposed = true;
                StopSecurityCheck();
                _enforcement.Dispose();
                _appRestriction.Dispose();
            }
        }

        private static Config.Enforcement PreConnectEnforcement(SecureConnect secureConnect)
        {
            if (secureConnect == null || secureConnect.PreConnect == null)
                return null;
            return secureConnect.PreConnect.Enforcement;
        }

        private void OnSecurityCheck(object sender, EventArgs e)
        {
            if (_config.Debug != null && _config.Debug.WatchConfigFile && File.Exists(_configFileName)
                && File.GetLastWriteTime(_configFileName) != _configTimeStamp)
            {
                SetConfiguration(_configFileName);
                return;
            }

            lock (_sync)
            {
                if (_disposed)
                    return;
                _enforcement.EnforceInternetAutoTeardown();
                _enforcement.EnforceVpnAutoTeardown();
                _appRestriction.Enforce(_config.AppRestriction);
            }
        }

        private void StopSecurityCheck()
        {
            if (_securityCheck != null)
            {
                _securityCheck.Dispose();
                _securityCheck = null;
            }
        }

        private PolicyEnforcerConfig ReadConfiguration(string configFileName)
        {
            try
            {
                using (TextReader reader = SecuredXML.ReadXMLWithReader(configFileName, SecuredXML.UnSecureOption.None))
                {
                    return (PolicyEnforcerConfig)new XmlSerializer(typeof(PolicyEnforcerConfig)).Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                _log.Error("Cannot read '{0}'", configFileName);
                _log.Error(e);
                return null;
            }
        }
    }
}
