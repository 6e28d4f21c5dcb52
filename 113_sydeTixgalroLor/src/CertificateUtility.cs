using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Finds certificates in the system's certificate stores and reads their values. A selection
    /// criterion is a (key, value) pair: "Enhanced Key Usage" takes an OID the certificate must be
    /// valid for, "Issued To" and "Issued By" a text the subject or issuer name contains, and any
    /// other key an extension (by name or OID) whose text contains the value. Only certificates
    /// valid now are selected.
    /// </summary>
    public class CertificateUtility
    {
        public enum EnumCertificateValueTypes
        {
            mSUBJECT_NAME,
            mSUBJECT_ALTERNATIVE_NAME,
            mTHUMBPRINT
        }

        private static readonly IAppLog _log = new AppLog("CertUtil: ", true);

        /// <summary>
        /// The value of the certificate, empty when it has none. The store is where the
        /// certificate was found.
        /// </summary>
        public static string GetCertificatePropertyValue(X509Certificate2 cert, EnumCertStore certStore, EnumCertificateValueTypes valueType)
        {
            if (null == cert)
            {
                return string.Empty;
            }
            switch (valueType)
            {
                case EnumCertificateValueTypes.mSUBJECT_NAME:
                    return cert.GetNameInfo(X509NameType.SimpleName, false);
                case EnumCertificateValueTypes.mSUBJECT_ALTERNATIVE_NAME:
                    string name = cert.GetNameInfo(X509NameType.UpnName, false);
                    return string.IsNullOrEmpty(name) ? cert.GetNameInfo(X509NameType.DnsName, false) : name;
                default:
                    return cert.Thumbprint ?? string.Empty;
            }
        }

        /// <summary>
        /// The value of the first certificate that meets the criteria, empty when none does.
        /// </summary>
        public string FindCertAndGetValue(Dictionary<string, string> criteria, EnumCertStore certStore, StoreName storeName, EnumCertificateValueTypes valueType)
        {
            X509Certificate2 cert = FindCerts(criteria, certStore, storeName).FirstOrDefault();
            return GetCertificatePropertyValue(cert, certStore, valueType);
        }

        public int GetValidUserCertificateCount(Dictionary<string, string> criteria, EnumCertStore certStore, StoreName storeName)
        {
            return FindCerts(criteria, certStore, storeName).Count;
        }

        /// <summary>
        /// The names of the trusted root certification authorities.
        /// </summary>
        public List<string> GetTrustedCANames(EnumCertStore certStore)
        {
            return ReadStores(certStore, StoreName.Root)
                .Select(c => c.GetNameInfo(X509NameType.SimpleName, false))
                .Where(n => !string.IsNullOrEmpty(n))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The thumbprints of the certificates whose subject is one of the names; false when none
        /// is found.
        /// </summary>
        public bool GetThumbPrintOfCerts(List<string> certNames, EnumCertStore certStore, StoreName storeName, out List<string> thumbprints)
        {
            thumbprints = new List<string>();
            if (null != certNames)
            {
                List<X509Certificate2> certs = ReadStores(certStore, storeName);
                foreach (string certName in certNames)
                {
                    thumbprints.AddRange(certs.Where(c => string.Equals(c.GetNameInfo(X509NameType.SimpleName, false), certName, StringComparison.OrdinalIgnoreCase))
                        .Select(c => c.Thumbprint));
                }
            }
            thumbprints = thumbprints.Distinct().ToList();
            return thumbprints.Count > 0;
        }

        /// <summary>
        /// The first certificate in the store that meets the criteria.
        /// </summary>
        public EnumErrorCode SelectLocalCertForAuth(Dictionary<string, string> criteria, EnumCertStore certStore, StoreName storeName, out X509Certificate2 selectedCert)
        {
            selectedCert = FindCerts(criteria, certStore, storeName).FirstOrDefault();
            if (null != selectedCert)
            {
                return EnumErrorCode.ERROR_SUCCESS;
            }
            return (EnumCertStore.Machine == certStore) ? EnumErrorCode.ERROR_CAMPUS_MACHINE_CERT_NOT_FOUND : EnumErrorCode.ERROR_CAMPUS_USER_CERT_NOT_FOUND;
        }

        /// <summary>
        /// The first of the user's certificates meeting the criteria whose private key is kept on a
        /// smart card, and the key container that holds it.
        /// </summary>
        public EnumErrorCode SelectSmartCardCertForAuth(Dictionary<string, string> criteria, out X509Certificate2 selectedCert, out string certContainer)
        {
            selectedCert = null;
            certContainer = null;
            foreach (X509Certificate2 cert in FindCerts(criteria, EnumCertStore.CurrentUser, StoreName.My))
            {
                try
                {
                    ICspAsymmetricAlgorithm key = cert.HasPrivateKey ? cert.PrivateKey as ICspAsymmetricAlgorithm : null;
                    if (null != key && key.CspKeyContainerInfo.HardwareDevice && key.CspKeyContainerInfo.Removable)
                    {
                        selectedCert = cert;
                        certContainer = key.CspKeyContainerInfo.KeyContainerName;
                        return EnumErrorCode.ERROR_SUCCESS;
                    }
                }
                catch (CryptographicException e)
                {
                    _log.Info("Cannot read the key of {0}: {1}", cert.Subject, e.Message);
                }
            }
            return EnumErrorCode.ERROR_CAMPUS_USER_CERT_NOT_FOUND;
        }

        /// <summary>
        /// The personal certificates valid now in the store.
        /// </summary>
        public List<CertInfo> GetLocalUserCerts(EnumCertStore certStore)
        {
            return FindCerts(null, certStore, StoreName.My).Select(c => ToCertInfo(c, certStore)).ToList();
        }

        public List<CertInfo> GetMachineCerts()
        {
            return GetLocalUserCerts(EnumCertStore.Machine);
        }

        /// <summary>
        /// The user's certificates valid now whose private key is kept on a smart card.
        /// </summary>
        public List<CertInfo> GetSmartCardUserCerts()
        {
            List<CertInfo> certs = new List<CertInfo>();
            foreach (X509Certificate2 cert in FindCerts(null, EnumCertStore.CurrentUser, StoreName.My))
            {
                try
                {
                    ICspAsymmetricAlgorithm key = cert.HasPrivateKey ? cert.PrivateKey as ICspAsymmetricAlgorithm : null;
                    if (null != key && key.CspKeyContainerInfo.HardwareDevice && key.CspKeyContainerInfo.Removable)
                    {
                        certs.Add(ToCertInfo(cert, EnumCertStore.CurrentUser));
                    }
                }
                catch (CryptographicException e)
                {
                    _log.Info("Cannot read the key of {0}: {1}", cert.Subject, e.Message);
                }
            }
            return certs;
        }

        private static CertInfo ToCertInfo(X509Certificate2 cert, EnumCertStore certStore)
        {
            return new CertInfo
            {
                IssuedTo = GetCertificatePropertyValue(cert, certStore, EnumCertificateValueTypes.mSUBJECT_NAME),
                IssuedBy = cert.GetNameInfo(X509NameType.SimpleName, true),
                SubjectAlternativeName = GetCertificatePropertyValue(cert, certStore, EnumCertificateValueTypes.mSUBJECT_ALTERNATIVE_NAME),
                ThumbPrint = cert.Thumbprint
            };
        }

        private static List<X509Certificate2> FindCerts(Dictionary<string, string> criteria, EnumCertStore certStore, StoreName storeName)
        {
            DateTime now = DateTime.Now;
            return ReadStores(certStore, storeName)
                .Where(c => c.NotBefore <= now && now <= c.NotAfter)
                .Where(c => null == criteria || criteria.All(criterion => Meets(c, criterion.Key, criterion.Value)))
                .ToList();
        }

        private static bool Meets(X509Certificate2 cert, string key, string value)
        {
            switch (key)
            {
                case "Enhanced Key Usage":
                    return cert.Extensions.OfType<X509EnhancedKeyUsageExtension>()
                        .Any(e => e.EnhancedKeyUsages.Cast<Oid>().Any(o => o.Value == value || o.FriendlyName == value));
                case "Issued To":
                    return Contains(cert.Subject, value);
                case "Issued By":
                    return Contains(cert.Issuer, value);
                default:
                    return cert.Extensions.Cast<X509Extension>()
                        .Any(e => (e.Oid.Value == key || e.Oid.FriendlyName == key) && Contains(e.Format(false), value));
            }
        }

        private static bool Contains(string text, string value)
        {
            return null != text && text.IndexOf(value ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static List<X509Certificate2> ReadStores(EnumCertStore certStore, StoreName storeName)
        {
            List<X509Certificate2> certs = new List<X509Certificate2>();
            if (EnumCertStore.Machine != certStore)
            {
                certs.AddRange(ReadStore(storeName, StoreLocation.CurrentUser));
            }
            if (EnumCertStore.CurrentUser != certStore)
            {
                certs.AddRange(ReadStore(storeName, StoreLocation.LocalMachine));
            }
            return certs;
        }

        private static IEnumerable<X509Certificate2> ReadStore(StoreName storeName, StoreLocation location)
        {
            X509Store store = new X509Store(storeName, location);
            try
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                return store.Certificates.Cast<X509Certificate2>().ToList();
            }
            catch (CryptographicException e)
            {
                _log.Info("Cannot open the {0} {1} store: {2}", location, storeName, e.Message);
                return Enumerable.Empty<X509Certificate2>();
            }
            finally
            {
                store.Close();
            }
        }
    }
}
