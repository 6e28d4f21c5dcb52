/*
 * Loads the logon policy settings for the active profile. The profile directory comes from the
 * local machine registry: the Active value names a profile, and that profile's subkey holds a Path
 * value. LogonPolicy.xml in that directory is read through SecuredXML and deserialized with
 * XmlSerializer into a LogonPolicy object, which is exposed as ConfigurationData. Every failure is
 * logged and reported as false, and ConfigurationData stays null until a load succeeds.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;
using sydeTix.Logger;
using sydeTix.galroLor;
using sydeTix.Constants;

namespace sydeTix.LogonPolicy
{
    internal class LogonPolicyConfig : ILogonPolicyConfig
    {
        #region Create/Destroy


        public LogonPolicyConfig(AppLog log)
        {
            _log = log;
        }

        #endregion


        public bool LoadConfiguration()
        {
            try
            {
                _log.TraceEnter();

                string activeProfilePath = GetActiveProfilePath();

                if (string.IsNullOrEmpty(activeProfilePath))
                {
                    _log.Info("Path to configuration file not found.");

                    return false;
                }

                //Read LogonPolicy.xml file
                activeProfilePath = activeProfilePath + "\\LogonPolicy.xml";
                if (!File.Exists(activeProfilePath))
                {
                    _log.Error("Logonpolicy.xml is not present in the given path");
                    return false;
                }

                _log.Info("Loading configuration from Logonpolicy.xml");

                XmlSerializer ser = new XmlSerializer(typeof(LogonPolicy));
                TextReader reader = SecuredXML.ReadXMLWithReader(activeProfilePath, SecuredXML.UnSecureOption.None);

                // The deserialized LogonPolicy must implement ILogonPolicyData. If it does not,
                // the cast throws and the catch returns false.
                _logonConfig = (ILogonPolicyData)ser.Deserialize(reader);

                reader.Close();

                if (_logonConfig == null)
                {
                    _log.Error("Failed to read LogonPolicy.xml file.");
                    return false;
                }

                _log.Info("Successfully loaded LogonPolicy.xml file.");
            }
            catch (System.Exception ex)
            {
                _log.Error("Exception in reading LogonPolicy.xml file: {0}", ex.Message);
                return false;
            }

            // TraceExit is written only on the success path; the early returns and the catch skip
            // it.
            _log.TraceExit();
            return true;
        }

        public ILogonPolicyData ConfigurationData => _logonConfig;


        #region private methods

        /// <summary>
        /// Returns the profile directory or an empty string, using two registry reads. First,
        /// Active under the client configuration key gives a profile name such as P1. Then the Path
        /// value under that key's P1 subkey gives the directory. A missing key or value leaves the
        /// result empty. A non-string value makes the cast throw, which is logged and also yields
        /// an empty result.
        /// </summary>
        private string GetActiveProfilePath()
        {
            string activeProfilePath = string.Empty;
            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(sydeTix.Constants.Consts.LocalMachine_MobilityClientConfigRegistryPath);

                if (regKey != null)
                {
                    var objActiveProfName = regKey.GetValue("Active");

                    if (objActiveProfName != null)
                    {
                        string sActiveProfName = (string)objActiveProfName;

                        //Read the active profile path from the registery.
                        string sActiveProfKey = sydeTix.Constants.Consts.LocalMachine_MobilityClientConfigRegistryPath + "\\" + sActiveProfName;

                        RegistryKey profKey = Registry.LocalMachine.OpenSubKey(sActiveProfKey);
                        if (profKey != null)
                        {
                            object objActiveProfPath = profKey.GetValue("Path");
                            if (objActiveProfPath != null)
                            {
                                activeProfilePath = (string)objActiveProfPath;
                            }
                            else
                            {
                                activeProfilePath = string.Empty;
                            }

                            profKey.Close();
                        }
                    }

                    regKey.Close();
                }
            }
            catch (System.Exception ex)
            {
                _log.Info("GetActiveProfilePath(): got exception: {0}", ex.Message);
                return string.Empty;
            }

            _log.Info("GetActiveProfilePath={0}", activeProfilePath);
            return activeProfilePath;
        }


        #endregion

        #region members

        private AppLog _log;
        private ILogonPolicyData _logonConfig;

        #endregion
    }
}
