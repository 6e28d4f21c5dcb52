/*
 * Activates the client from a token on a background thread. ProcessToken starts
 * InternalProcessToken, which stores the token, creates an RSA key pair, posts a JSON request
 * carrying the public key and device details, and deserializes the XML reply.
 * ProcessActivationResponse then RSA-decrypts the reply's symmetric key with the private key and
 * AES-decrypts the activation payload; for an approved status it hands the re-encrypted
 * ActivationData to ConfigManager. Progress is reported through UpdateUI, which reads
 * _isClientDeactivated, a field set at the start of each run, so events are dispatched only when
 * the client was deactivated.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.Aca.Contracts;
using sydeTix.AcaUtils;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.Aca
{
    internal class TokenActivationMgr
    {
        #region Fields

        /// <summary>
        /// Absolute path to the status element of the decrypted XML, whereas the ActivationData
        /// path below matches at any depth.
        /// </summary>
        private const string XPath_ActivationStatus = "/ActivationTokenResponse/status";
        private const string XPath_ActivationData = "//ActivationData";
        private readonly IAppLog _log;
        /// <summary>
        /// Set by InternalProcessToken before any UpdateUI call, and shared by every run on this
        /// instance.
        /// </summary>
        private bool _isClientDeactivated;
        /// <summary>
        /// Full activation endpoint, or empty when either config was missing.
        /// </summary>
        private readonly string _tokenActivationApi;

        #endregion  
        public TokenActivationMgr()
        {
            _log = new AppLog("TokenActivationMgr:", true);
            ServerConfig serverConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();
            ProfileConfig profileConfig = ConfigManager.ConfigManagerInstance.GetProfileConfig();

            if ((null != serverConfig) && (null != profileConfig))
            {
                // The placeholder is replaced together with its trailing slash, so any separator
                // after the host has to come from ActivationServer.
                _tokenActivationApi = (profileConfig.TokenActivationURL).Replace("@ACTIVATION_SERVER/", serverConfig.ActivationServer);
            }
            else
            {
                _log.Error("ServerConfig / ProfileConfig is null");
                _tokenActivationApi = string.Empty;
            }
        }

        private void UpdateUI(EnumProvisionProgress progress)
        {
            if (!_isClientDeactivated)
            {
                return;
            }
            // Need to show the progress bar only if sdk is in deactivated state
            var info = new ProvisionProgressEventArg { ProvisionProgress = progress };
            info.Name = "ProvisionProgressEventArg";
            MobilityEngineEventDispatcher.DispatchEvent(info);
        }

        /// <summary>
        /// Returns at once. Background threads do not keep the process alive, and the outcome is
        /// reported only through the log and progress events.
        /// </summary>
        internal void ProcessToken(string token)
        {
            var thread = new Thread(o =>
                                    {
                                        InternalProcessToken(token);
                                    });
            thread.IsBackground = true;
            thread.Start();
        }

        private void InternalProcessToken(string token)
        {
            bool success = false;
            try
            {
                _log.Info("Initiating token validation...");

                EnumActivationState activationState;
                // Must be read before any UpdateUI call in this run, since UpdateUI uses it to
                // decide whether to dispatch.
                _isClientDeactivated = ActivePath.IsDeactivated(out activationState);

                //Persist the oat
                AcaRegistryUtil regUtil = new AcaRegistryUtil(_log);
                // The token is stored before the request, so it remains in the registry even if
                // activation fails.
                regUtil.SetOAT(token);

                string privateKey = string.Empty;
                string publicKey = string.Empty;
                // A fresh key pair is made for each run; the private key stays local and is needed
                // later to unwrap the reply's symmetric key.
                BouncyCastleCrypto.GetRSAKeyPair(out privateKey, out publicKey);

                HttpClient httpClient = new HttpClient("sydeTixConnect", _log);
                string parameters = GetParams(token, publicKey);
                string responseBody = string.Empty;
                string err = string.Empty;
                string errContent = string.Empty;
                // Any PostData failure is reported as ServerNotReachable, whatever its cause; err
                // and errContent are not used.
                success = httpClient.PostData(_tokenActivationApi, parameters, out err, out errContent, out responseBody, true);

                if (success)
                {
                    TokenActivationResponse activationResponse = ReadResponse(responseBody);
                    // An unreadable reply makes ReadResponse return null, which
                    // ProcessActivationResponse treats as failure, leading to
                    // TokenActivationFailed.
                    success = ProcessActivationResponse(activationResponse, privateKey);
                    if (success)
                    {
                        UpdateUI(EnumProvisionProgress.ActivationInProgress);
                        _log.Info("Activation data being processed...");
                    }
                    else
                    {
                        UpdateUI(EnumProvisionProgress.TokenActivationFailed);
                        _log.Info("Failed to activate with current token");
                    }
                }
                else
                {
                    _log.Info("Server unreachable..., internet connection may not be available.");
                    UpdateUI(EnumProvisionProgress.ServerNotReachable);
                }

            }
            catch (Exception ex)
            {
                // Exceptions from decryption, XML parsing or configuration end here and dispatch
                // no progress event.
                _log.Error("Exception occured while activating...");
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Deserializes the raw XML body; returns null for an empty body or when deserialization
        /// throws.
        /// </summary>
        private TokenActivationResponse ReadResponse(string response)
        {
            try
            {
                if (!string.IsNullOrEmpty(response))
                {
                    using (StringReader xmlStringReader = new StringReader(response))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(TokenActivationResponse));
                        TokenActivationResponse activationResponse = (TokenActivationResponse)serializer.Deserialize(xmlStringReader);
                        return activationResponse;
                    }
                }
                _log.Info("Failed to read activation response");
            }
            catch (Exception ex)
            {
                _log.Info("Failed to read activation response");
                _log.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Uses hybrid decryption: the Base64 DecryptKey is RSA-decrypted with the run's private
        /// key, and the result serves as the AES key for the Base64 EncryptedActivationData.
        /// Returns true only when the status equals approved, compared case-insensitively, and
        /// ConfigManager accepts the data; every other status yields false.
        /// </summary>
        private bool ProcessActivationResponse(TokenActivationResponse activationResponse, string privateKey)
        {
            bool success = false;
            if (null == activationResponse)
            {
                _log.Info("Cannot process NULL response...");
                return success;
            }

            byte[] symmetricKey = BouncyCastleCrypto.RsaDecrypt(privateKey, Convert.FromBase64String(activationResponse.DecryptKey));
            //AES Key and IV.
            byte[] decryptedData = BouncyCastleCrypto.AesEcbDecrypt(symmetricKey, Convert.FromBase64String(activationResponse.EncryptedActivationData));

            string responseData = Encoding.UTF8.GetString(decryptedData);
            
            
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external entities or DTDs referenced by the
            // decrypted text.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(responseData);

            string status = xmlDoc.SelectSingleNode(XPath_ActivationStatus).InnerText;

            _log.Info("Activation token validation result = " + status);
            //credentials received
            if (string.Equals(status, Status.approved.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                // InnerXml takes the element's children without the ActivationData tags
                // themselves.
                var activationData = xmlDoc.SelectSingleNode(XPath_ActivationData).InnerXml;
                //Verify if activation data is valid
                var encryptedData = KeyCrypto.Encrypt(activationData, false);
                // The data is re-encrypted with KeyCrypto before ConfigManager processes it, and
                // ConfigManager's result becomes this method's return value.
                success = ConfigManager.ConfigManagerInstance.ProcessActivationData(encryptedData);
            }
            return success;
        }

        /// <summary>
        /// Builds the JSON request body from device, product and locale details, the hashed machine
        /// id as guid, the public key and the token.
        /// </summary>
        private string GetParams(string token, string publicKey)
        {
            var configMgr = ConfigManager.ConfigManagerInstance;
            configMgr.GetProfileProperties();

            string manfacturer;
            string model;
            WmiUtils.GetManufacturerDetails(out manfacturer, out model);
            string lang = CurrentUserUtils.GetUserLocale();
            string prodName = SharedRegkeyHelper.GetEntityName();
            string prodVersion = WinProgram.ProductVersion;
            string machineId = MachineId.get();
            string serialnumber = WmiUtils.GetSerialNumber();
            TokenActivationRequest request = new TokenActivationRequest();
            request.guid = machineId;
            request.lang = lang;
            request.targetclass = "OPEN_MOBILE";
            request.targetplatform = "Windows";
            request.prodname = prodName;
            request.prodversion = prodVersion;
            request.model = model;
            request.manufacturer = manfacturer;
            request.key = publicKey;
            request.token = token;
            request.serialnumber = serialnumber;
            JsonSerializer serializer = new JsonSerializer(_log);
            return serializer.SerializeToJsonString(request);
        }

        #region Private definitions
        /// <summary>
        /// Member names are compared as text with the status node through ToString, so they must
        /// keep their exact spelling; only approved is compared here.
        /// </summary>
        private enum Status
        {
            approved, invalidToken, serviceNotEnabled, profileNotFound, userSuspended, failedRetryOk, serialNumberRequired, serialNumberNotRegistered, serialNumberNotFound, serialNumberAlreadyRegistered, serverException
        }

        #endregion
    }
}
