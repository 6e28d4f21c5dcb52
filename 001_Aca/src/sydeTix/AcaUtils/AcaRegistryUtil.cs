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
    }
}
