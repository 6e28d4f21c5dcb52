using System;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.UpdateAgent.Plugin.Tasks;

namespace sydeTix.UpdateAgent.Plugin
{
    /// <summary>
    /// Provisioning: the provisioning server's answer at a URL (a Profile, with its id and the jobs
    /// that fetch it, and an optional Principal) is run as the activation job of that profile.
    /// </summary>
    internal class ProvisionMgr
    {
        private static readonly ProvisionMgr _instance = new ProvisionMgr();
        private readonly IAppLog _log = new AppLog("`UA: ", true);

        public static ProvisionMgr Instance
        {
            get { return _instance; }
        }

        public bool DoProvision(string url)
        {
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(HttpTransferImpl.Instance.DownloadString(url));

                var profile = (ActivationDataProfile)new XmlSerializer(typeof(ActivationDataProfile)).Deserialize(new XmlNodeReader(doc.SelectSingleNode("//Profile")));
                XmlNode principalNode = doc.SelectSingleNode("//Principal");
                ActivationDataPrincipal principal = principalNode == null ? null
                    : (ActivationDataPrincipal)new XmlSerializer(typeof(ActivationDataPrincipal)).Deserialize(new XmlNodeReader(principalNode));

                return ClientTransactionProcessor.Instance.ProcessProvisionData(profile.ProfileID, profile.JobData, principal);
            }
            catch (Exception ex)
            {
                _log.Error("Provisioning from {0} failed: {1}", url, ex.Message);
                return false;
            }
        }
    }
}
