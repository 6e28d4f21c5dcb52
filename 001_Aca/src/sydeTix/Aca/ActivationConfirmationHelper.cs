/*
 * Posts an XML activation confirmation to the profile server. The constructor resolves the target
 * address from profile and server configuration. SendActivationConfirmation fills an
 * ActivationConfirmationRecord from account, profile, product and machine data, serializes it with
 * XmlSerializer and posts it as text/xml, and the outcome is only logged.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using sydeTix.ConfigMgr;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.Shared.MultiUserAccount;

namespace sydeTix.Aca
{
    internal class ActivationConfirmationHelper
    {
        private readonly string _activationConfirmationUrl;
        private readonly IAppLog _log;

        internal ActivationConfirmationHelper(IAppLog log)
        {
            _log = log;

            var profileConfig = ConfigManager.ConfigManagerInstance.GetProfileConfig();
            var serverConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();

            if (profileConfig != null && serverConfig != null)
            {
                // The placeholder is replaced together with its slash, so a configured
                // @PROFILE_SERVER/x with a ProfileServer of S/ becomes S/x; without either config
                // the address stays null.
                _activationConfirmationUrl = profileConfig.ActivationConfirmationURL.Replace("@PROFILE_SERVER/", serverConfig.ProfileServer);
            }
        }

        internal void SendActivationConfirmation(string status, string activationEmail)
        {
            var masterAccount = new AccountInfo();
            MultiAccountMgr.Instance.GetMasterAccount(ref masterAccount, false);

            var cfg = ConfigManager.ConfigManagerInstance.GetProfileProperties();
            string make, model;
            WmiUtils.GetManufacturerDetails(out make, out model);

            var record = new ActivationConfirmationRecord();
            record.bundleRequest.bundleClass = "bundleClass";
            record.bundleRequest.name = SharedRegkeyHelper.GetEntityName();
            record.bundleRequest.platform = "Windows";
            record.bundleRequest.version = WinProgram.ProductVersion;
            record.principal.email = activationEmail;
            // The master account fetched above is used only to build this identifier.
            record.principal.user.nai = Utils.NaiUtil.buildNAI(masterAccount);
            // Without profile properties the company, profile and version values stay null, and
            // XmlSerializer leaves those elements out.
            if(cfg != null)
            {
                record.companyId = cfg.AccountID;
                record.profileId = cfg.ProfileID;
                record.profileVersion = cfg.Version;
            }
            record.status = status;
            record.guid = MachineId.get();
            // Empty strings, unlike null, still produce empty pin and comments elements in the
            // XML.
            record.pin = "";
            record.comments = "";

            string auditXML = "";
            var serializer = new XmlSerializer(record.GetType());
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, record);
                auditXML = writer.ToString();
            }
            var body = auditXML;
            var userAgent = "sydeTixConnect";
            var username = "";
            var password = "";
            var contentType = "text/xml";

            var hc = new HttpClient(userAgent, username, password, contentType, _log);
            string response, responseCode, responseStatus;
            // The result of the post is only logged; a failure is neither retried nor reported to
            // the caller.
            if (hc.PostData(_activationConfirmationUrl, body, out response, out responseCode, out responseStatus, true))
            {
                _log.Info("ActivationConfirmationRecord with status "+status+" sent.");
            }
            else
            {
                _log.Info("Failed to send ActivationConfirmationRecord for status " + status);
            }
        }
    }
}
