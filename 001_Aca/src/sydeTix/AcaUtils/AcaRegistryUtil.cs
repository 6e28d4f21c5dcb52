using System;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.AcaUtils
{
    /// <summary>
    /// The ACA (credential activation) state kept in the client's registry configuration key.
    /// </summary>
    public class AcaRegistryUtil
    {
        private const string ACAProgressValueName = "ACAProgress";
        private const string ACAEmailValueName = "ACAEmail";
        private const string ACADomainListValueName = "ACADomainList";
        private const string ADPValueName = "ADP";

        private readonly IAppLog _log;

        public AcaRegistryUtil(IAppLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Records that the client's credentials are now activated (migrated to ACA).
        /// </summary>
        public void OnActivationSucceeded()
        {
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, Consts.CredentialsMigratedToACA, 1);
        }

        /// <summary>
        /// Forgets the ACA progress (progress step, e-mail and e-mail domains), so the next ACA
        /// run starts from the beginning.
        /// </summary>
        public void ResetACAState()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath, true))
                {
                    if (key != null)
                    {
                        key.DeleteValue(ACAProgressValueName, false);
                        key.DeleteValue(ACAEmailValueName, false);
                        key.DeleteValue(ACADomainListValueName, false);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        /// <summary>
        /// Keeps the activation data principal (encrypted) that activation brought.
        /// </summary>
        public void SaveADP(string encryptedPrincipal)
        {
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, ADPValueName, encryptedPrincipal);
        }

        /// <summary>
        /// Forgets the activation data principal, as when activation fails.
        /// </summary>
        public void ResetADP()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath, true))
                {
                    if (key != null)
                        key.DeleteValue(ADPValueName, false);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        private const string ACAProfileIdValueName = "ACAProfileId";
        private const string OATValueName = "OAT";
        private const string DeviceCheckTimeValueName = "ACADeviceCheckTime";
        private const string MigrationAttemptTimeValueName = "ACAMigrationAttemptTime";
        private const char DomainSeparator = ';';

        /// <summary>
        /// Keeps the ACA progress step, with the e-mail and e-mail domains of an e-mail request.
        /// </summary>
        public void SaveACAProgressState(EnumACAProgress progress, string email = null, string[] domainList = null)
        {
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, ACAProgressValueName, (int)progress);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, ACAEmailValueName, email);
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, ACADomainListValueName,
                domainList == null ? string.Empty : string.Join(DomainSeparator.ToString(), domainList));
        }

        /// <summary>
        /// The kept ACA progress step (Undefined when none), its e-mail and e-mail domains.
        /// </summary>
        public void GetACAProgressState(out EnumACAProgress progress, out string email, out string[] domainList)
        {
            progress = (EnumACAProgress)ActivePath.GetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, ACAProgressValueName);
            email = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, ACAEmailValueName);
            string domains = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, ACADomainListValueName);
            domainList = string.IsNullOrEmpty(domains) ? new string[0] : domains.Split(DomainSeparator);
        }

        /// <summary>
        /// The profile the e-mail request is for.
        /// </summary>
        public void SaveProfileId(string profileId)
        {
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, ACAProfileIdValueName, profileId);
        }

        public string GetCurrentProfileId()
        {
            return ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, ACAProfileIdValueName);
        }

        /// <summary>
        /// Keeps the activation token (OAT) the client was activated with.
        /// </summary>
        public void SetOAT(string token)
        {
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, OATValueName, token);
        }

        /// <summary>
        /// The time (DateTime.ToBinary) of the last device registration check, 0 when none.
        /// </summary>
        public void GetLastDeviceCheckTime(out long binaryTime)
        {
            binaryTime = GetBinaryTime(DeviceCheckTimeValueName);
        }

        public void SetLastDeviceCheckTime(long binaryTime)
        {
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, DeviceCheckTimeValueName, binaryTime.ToString());
        }

        /// <summary>
        /// The time (DateTime.ToBinary) of the last failed migration attempt, 0 when none.
        /// </summary>
        public void GetLastACAMigrationAttemptTime(out long binaryTime)
        {
            binaryTime = GetBinaryTime(MigrationAttemptTimeValueName);
        }

        public void SetLastMigrationAttemptTime(long binaryTime)
        {
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, MigrationAttemptTimeValueName, binaryTime.ToString());
        }

        private static long GetBinaryTime(string valueName)
        {
            long binaryTime;
            return long.TryParse(ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, valueName), out binaryTime) ? binaryTime : 0;
        }
    }
}
