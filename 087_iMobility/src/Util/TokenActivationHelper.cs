/*
 * Looks for an activation token on the SDK dispatcher. When the token is found and differs from
 * the one last saved in the registry, it is handed to the client utility SDK for activation.
 * Otherwise the caller's fallback is run.
 */
using System;
using sydeTix.ClientUtilitySDK;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace iMobility.Util
{
    internal class TokenActivationHelper
    {
        private readonly IAppLog _log;
        private ClientUtilityMgr _clientUtilSDK = new ClientUtilityMgr();

        internal TokenActivationHelper(IAppLog log)
        {
            _log = log;
        }

        internal void TryTokenActivation(Action onTokenNotFound)
        {
            // BeginInvoke queues the work, so TryTokenActivation returns at once. The token lookup
            // and the onTokenNotFound callback run later on the SDK dispatcher's thread, not the
            // caller's.
            App.SdkDispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    string newToken = GetActivationToken();

                    if (IsValidToken(newToken))
                    {
                        _log.Info("Found new token for activation");
                        _clientUtilSDK.ProcessActivationToken(newToken);
                    }

                    else
                    {
                        if (onTokenNotFound != null)
                        {
                            onTokenNotFound();
                        }

                        _log.Info("Token not found/old... will not initiate activation.");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from lookup, processing or the callback are logged at Info level
                    // and swallowed. If the lookup throws, onTokenNotFound is not called.
                    _log.Info(ex);
                }
            }
            ));
        }

        private string GetActivationToken()
        {
            ActivationTokenFinder tokenFinder = new ActivationTokenFinder();
            return tokenFinder.GetActivationToken();
        }

        private bool IsValidToken(string newToken)
        {
            bool isValid = false;
            if (String.IsNullOrEmpty(newToken))
            {
                isValid = false;
            }
            else
            {
                // The last token is the one activation saved (AcaRegistryUtil.SetOAT).
                string lastToken = ActivePath.GetRegistryValue(sydeTix.Constants.Consts.LocalMachine_MobilityClientConfigRegistryPath, "OAT");
                // The comparison is ordinal and case-sensitive. If the registry value is missing
                // (null), any non-empty token counts as new.
                isValid = !newToken.Equals(lastToken);
            }
            return isValid;
        }
    }
}
