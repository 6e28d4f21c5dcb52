using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

using sydeTix.Constants;
using sydeTix.EngineDefinitions;

namespace sydeTix.OCRConfigMgr
{
    /// <summary>
    /// The reverse of ConnectionMethodDeserializers: a connection method as the AuthProcedure
    /// element the campus networks file keeps.
    /// </summary>
    internal static class ConnectionMethodSerializers
    {
        /// <summary>
        /// The AuthProcedure XML of the method, empty when its protocol is not one the file knows.
        /// </summary>
        public static string CreateConnectionMethodXml(CampusConMethod campusConMethod)
        {
            XmlElementAttribute protocolElement = typeof(Protocol).GetProperty("ProtocolType").GetCustomAttributes<XmlElementAttribute>()
                .FirstOrDefault(e => e.ElementName == campusConMethod.AuthProtocol.Name);
            if (null == protocolElement)
            {
                return string.Empty;
            }

            BaseEapProtocol protocol = (BaseEapProtocol)Activator.CreateInstance(protocolElement.Type);
            bool machine = Consts.engine_Machine_AuthMode == campusConMethod.AuthenticationMode;
            BaseAuthMode authMode = machine ? (BaseAuthMode)new AuthMode_Machine() : new AuthMode_User();
            authMode.CredentialSource = new BaseCredentialSource { CredentialSource = GetCredentialSource(campusConMethod, machine) };
            authMode.OuterTunnel = GetOuterTunnel(campusConMethod.OuterTunnelIdentity);
            authMode.InnerTunnel = GetInnerTunnel(campusConMethod.InnerTunnelIdentity);
            protocol.AuthMode = new BaseAuthMode { AuthModeType = authMode };
            protocol.ServerCertificate = new ServerCertificate
            {
                ServerNameList = (campusConMethod.ServerNames ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                TrustedCAList = campusConMethod.TrustedCAList.ToArray(),
                ValidateCertificate = campusConMethod.ValidateServerCertificate,
                TrustAnyCA = campusConMethod.TrustAnyCA
            };
            protocol.FastReconnect = campusConMethod.FastReconnect;

            PeapGtc peapGtc = protocol as PeapGtc;
            if (null != peapGtc)
            {
                peapGtc.EncryptionLabelVersion = campusConMethod.EncryptionLabelVersion;
            }
            PropertyInfo usePac = protocol.GetType().GetProperty("UsePAC");
            if (null != usePac)
            {
                usePac.SetValue(protocol, GetPacUsage(campusConMethod.PACUsage));
            }

            return XmlStoreHelper.SerializeToXml<AuthProcedure>(new AuthProcedure { Name = campusConMethod.Name, protocol = new Protocol { ProtocolType = protocol } });
        }

        private static BaseCredentialSource GetCredentialSource(CampusConMethod campusConMethod, bool machine)
        {
            Criteria[] criteria = campusConMethod.CertSelectionCriteria.Select(c => new Criteria { Key = c.Key, Value = c.Value }).ToArray();
            switch (campusConMethod.CredentialSource)
            {
                case Consts.IdentityTypeAccount:
                    return new Account { AccountName = campusConMethod.AccountName };
                case Consts.IdentityTypeWindowsLogon:
                    return new WindowsLogon();
                case Consts.IdentityTypeMachineCred:
                    return new MachineCredential();
                case Consts.IdentityTypeCertificate:
                    return machine ? (BaseCredentialSource)new MachineCertificate { criteriaList = criteria }
                        : new UserCertificate { criteriaList = criteria, CertPhysicalLocation = campusConMethod.CertPhysicalLocation };
                case "SmartCard":
                    return new SmartCard();
                default:
                    return null;
            }
        }

        private static OuterTunnel GetOuterTunnel(CampusTunnelIdentity identity)
        {
            switch (identity.IdentityType)
            {
                case Consts.IdentityTypeDefinedCredSource:
                    return new OuterTunnel { OuterTunnelFormat = new DefinedCredentialSourceFormat { Format = identity.IdentityFormat } };
                case Consts.IdentityTypePreDefined:
                    return new OuterTunnel { OuterTunnelFormat = new PredefinedFormat { PredefinedValue = identity.IdentityFormat } };
                case Consts.IdentityTypeUserSpecified:
                    return new OuterTunnel { OuterTunnelFormat = new UserSpecifiedFormat { Value = identity.IdentityFormatValue } };
                default:
                    return null;
            }
        }

        private static InnerTunnel GetInnerTunnel(CampusTunnelIdentity identity)
        {
            switch (identity.IdentityType)
            {
                case Consts.IdentityTypeDefinedCredSource:
                    return new InnerTunnel { InnerTunnelFormat = new DefinedCredentialSourceFormat { Format = identity.IdentityFormat } };
                case Consts.IdentityTypePreDefined:
                    return new InnerTunnel { InnerTunnelFormat = new PredefinedFormat { PredefinedValue = identity.IdentityFormat } };
                default:
                    return null;
            }
        }

        private static UsePac GetPacUsage(PACUsage pacUsage)
        {
            if (!pacUsage.Enabled)
            {
                return new UsePac { Disabled = new PacDisabled() };
            }
            Provisioning provisioning = (Consts.PACAutoMode == pacUsage.Provisioning.Mode)
                ? new Provisioning { Auto = new PacAutoProvisioning { Type = pacUsage.Provisioning.ServerAuthentication } }
                : new Provisioning { Manual = new PacManualProvisioning() };
            return new UsePac { Enabled = new PacEnabled { Provisioning = provisioning } };
        }
    }
}
