/*
 * Holds the settings of one network authentication method as private fields behind paired Set and
 * Get methods, with no logic between them beyond null handling. Most string getters turn an unset
 * or null field into an empty string. The PAC provisioning getters instead return the stored value
 * unchanged, and GetTrustedCAs returns the stored list itself. Server names, trusted CAs and
 * certificate criteria are each read as a count plus an indexed getter, so a reader loops from
 * zero to the count. Values can be set in any order and overwritten, except that SetCriteria
 * accumulates, appending each pair it receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sydeTix.SchemaContexts
{
    /// <summary>
    /// Built only through the implicit parameterless constructor, so every field starts as null or
    /// false until its setter runs, except the criteria list, which starts empty.
    /// </summary>
    public class CampusConnectionMethodContext
    {
        /// <summary>
        /// These are compile-time constants, so other assemblies that read them copy the value in
        /// when they are built; changing one here needs those callers rebuilt as well.
        /// </summary>
        public const string AuthProcedure = "AuthProcedure";
        public const string wifiEntryPoint = "WifiEntryPoint";
        #region private members
        /// <summary>
        /// Most string fields below stay null until their setter runs; the matching getter, not the
        /// field, supplies the empty-string fallback.
        /// </summary>
        private string _credentialSource;
        private string _authProcedureName;
        private string _authProtocol;
        private string _outerTunnelType;
        private string _outerTunnelFormat;
        private string _outerTunnelFormatValue;
        private string _innerTunnelType;
        private string _innerTunnelFormat;
        private string _innerTunnelFormatValue;
        private string _outerTunnelCertificateName;
        private String _outerTunnelCertificateFormat;
        private string _outerTunnelAccountName;
        private string _outerTunnelAccountFormat;
        private string _innerTunnelCertificateName;
        private string _innerTunnelCertificateFormat;
        private string _accountName;
        private string _innerTunnelAccountFormat;
        private bool _validateServerCert;
        /// <summary>
        /// Holds whatever list reference SetTrustedCAs received, without copying it, so changes the
        /// caller makes to that list later show up in the count and indexed getters.
        /// </summary>
        private List<string> _trustedCAs;
        /// <summary>
        /// Null until SetServerName runs; GetServerNameCount and GetServerName both treat null as
        /// zero names.
        /// </summary>
        private string[] _serverNames;
        private bool _FastReconnect;
        private bool _TrustAnyCA;
        // criteria :
        private List<KeyValuePair<string, string>> _criteriaList = new List<KeyValuePair<string, string>>();
        // credential source - identity 
        private string _authMode;
        private string _certLocation;
        private string _userCertName;
        /// <summary>
        /// Defaults to false. The two PAC strings after it are stored and returned independently,
        /// and this class checks no link between them.
        /// </summary>
        private bool _usePAC;
        private string _pacProvisioningMode;
        private string _pacProvServerAuthenticationType;
        //Fields for credential source - Certificate
        private string _nodeType;
        //PEAP specific
        private string _encryptionLabelVersion;
        #endregion
        #region Public Methods

        /// <summary>
        /// Writes _authProcedureName, the field that GetMethodName reads; no other member touches
        /// it.
        /// </summary>
        public void SetMethodName(string methodName)
        {
            this._authProcedureName = methodName;
        }

        public void SetAuthProtocol(string authProtocol)
        {
            this._authProtocol = authProtocol;
        }

        public void SetCredentialSource(string credentialSource)
        {
            this._credentialSource = credentialSource;
        }

        public void SetValidateCertificate(bool bSetValidateCert)
        {
            this._validateServerCert = bSetValidateCert;
        }

        /// <summary>
        /// A null argument is accepted and makes GetTrustedCAsCount report 0 and GetTrustedCA
        /// return empty strings.
        /// </summary>
        public void SetTrustedCAs(List<string> trustedCACert)
        {
            this._trustedCAs = trustedCACert;
        }

        public void SetCertUserName(string userCertName)
        {
            this._userCertName = userCertName;
        }
        
        /// <summary>
        /// Appends rather than replaces: SetCriteria("A","1") followed by SetCriteria("A","2")
        /// leaves two entries and a count of 2, read back by index in call order.
        /// </summary>
        public void SetCriteria(string key, string value)
        {
            this._criteriaList.Add(new KeyValuePair<string, string>(key, value));
        }

        public void SetFastReconnect(bool bFastReconnect)
        {
            this._FastReconnect = bFastReconnect;
        }

        public void SetTrustAnyCA(bool bTrustAnyCA)
        {
            this._TrustAnyCA = bTrustAnyCA;
        }

        public void SetAuthMode(string authMode)
        {
            this._authMode = authMode;
        }
        public void SetCertLocation(string certLocation)
        {
            this._certLocation = certLocation;
        }

        public void SetOuterTunnelCertificateName(string outerTunnelCertName)
        {
            this._outerTunnelCertificateName = outerTunnelCertName;
        }

        public void SetOuterTunnelAccountName(string outerTunnelAccountName)
        {
            this._outerTunnelAccountName = outerTunnelAccountName;
        }

        public void SetOuterTunnelAccountFormat(string outerTunnelAccountFormat)
        {
            this._outerTunnelAccountFormat = outerTunnelAccountFormat;
        }

        public void SetInnerTunnelCertificateName(string innerTunnelCertName)
        {
            this._innerTunnelCertificateName = innerTunnelCertName;
        }

        public void SetEncryptionLabelVersion(string encryptionLabel)
        {
            // Null is turned into an empty string here, on the way in, as well as in
            // GetEncryptionLabelVersion.
            this._encryptionLabelVersion = encryptionLabel == null ? "" : encryptionLabel;
        }

        public string GetMethodName()
        {
            return this._authProcedureName == null ? "" : this._authProcedureName;
        }

        public string GetAuthProtocol()
        {
            return this._authProtocol == null ? "" : this._authProtocol;
        }

        public void SetUsePAC(bool bUsePAC)
        {
            this._usePAC = bUsePAC;
        }

        public void SetPacProvisioningMode(string mode)
        {
            this._pacProvisioningMode = mode;
        }

        public void SetPacProvisioningServerAuthType(string type)
        {
            this._pacProvServerAuthenticationType = type;
        }

        public string GetInnerTunnelType()
        {
            return this._innerTunnelType == null ? "" : this._innerTunnelType;
        }

        public void SetInnerTunnelType(string innerTunnelType)
        {
            this._innerTunnelType = innerTunnelType;
        }

        public string GetInnerTunnelFormat()
        {
            return this._innerTunnelFormat == null ? "" : this._innerTunnelFormat;
        }

        public void SetInnerTunnelFormat(string innerTunnelFormat)
        {
            this._innerTunnelFormat = innerTunnelFormat;
        }

        public string GetInnerTunnelFormatValue()
        {
            return this._innerTunnelFormatValue == null ? "" : this._innerTunnelFormatValue;
        }

        public void SetInnerTunnelFormatValue(string innerTunnelFormat)
        {
            this._innerTunnelFormatValue = innerTunnelFormat;
        }

        public string GetOuterTunnelFormatValue()
        {
            return this._outerTunnelFormatValue == null ? "" : this._outerTunnelFormatValue;
        }

        public void SetOuterTunnelFormatValue(string OuterTunnelFormatValue)
        {
            this._outerTunnelFormatValue = OuterTunnelFormatValue;
        }

        public string GetOuterTunnelType()
        {
            return this._outerTunnelType == null ? "" : this._outerTunnelType;
        }

        public void SetOuterTunnelType(string outerTunnelType)
        {
            this._outerTunnelType = outerTunnelType;
        }

        public string GetOuterTunnelFormat()
        {
            return this._outerTunnelFormat == null ? "" : this._outerTunnelFormat;
        }

        public void SetOuterTunnelFormat(string outerTunnelFormat)
        {
            this._outerTunnelFormat = outerTunnelFormat;
        }

        public bool GetValidateCertificate()
        {
            return _validateServerCert;
        }

        /// <summary>
        /// Returns the stored list itself, or null if none was set, unlike GetTrustedCAsCount,
        /// which reports 0 in that case.
        /// </summary>
        public List<string> GetTrustedCAs()
        {
            return _trustedCAs;
        }

        public string GetCertUserName()
        {
            return this._userCertName == null ? "" : this._userCertName;
        }

        public bool GetFastReconnect()
        {
            return this._FastReconnect;
        }

        public bool GetTrustAnyCA()
        {
            return this._TrustAnyCA;
        }

        public bool GetUsePAC()
        {
            return this._usePAC;
        }

        /// <summary>
        /// Returns the field unchanged, so this method and GetProvisioningServerAuthType can yield
        /// null where most other string getters give an empty string.
        /// </summary>
        public string GetPacProvisioningMode()
        {
            return this._pacProvisioningMode;
        }

        public string GetProvisioningServerAuthType()
        {
            return this._pacProvServerAuthenticationType;
        }

        public string GetAuthMode()
        {
            return this._authMode == null ? "" : this._authMode;
        }
        public string GetCertLocation()
        {
            return this._certLocation == null ? "" : this._certLocation;
        }

        public string GetCredentialSource()
        {
            return this._credentialSource == null ? "" : this._credentialSource;
        }

        /// <summary>
        /// Stores the caller's array reference as it is; a null argument leaves the count at zero.
        /// </summary>
        public void SetServerName(string[] serverNames)
        {
            this._serverNames = serverNames;
        }

        /// <summary>
        /// Zero when no array was set; otherwise the full array length, which also counts null or
        /// empty entries that GetServerName turns into empty strings.
        /// </summary>
        public int GetServerNameCount()
        {
            if (this._serverNames == null)
            {
                return 0;
            }
            return this._serverNames.Length;
        }

        /// <summary>
        /// Falls back to an empty string when no array is set, when i is past the end, or when the
        /// entry is null or empty; with {"a", null}, i = 0 gives "a", while i = 1 and i = 2 both
        /// give "".
        /// </summary>
        public string GetServerName(int i)
        {
            if (this._serverNames == null)
            {
                return String.Empty;
            }
            if (i < this._serverNames.Length && !string.IsNullOrEmpty(this._serverNames[i]))
            {
                return this._serverNames[i];
            }
            return String.Empty;
        }

        /// <summary>
        /// Same fallbacks as GetServerName for a missing list or an index past the end, but a null
        /// element is returned as null rather than replaced.
        /// </summary>
        public string GetTrustedCA(int i)
        {
            if (this._trustedCAs == null)
            {
                return String.Empty;
            }
            if (i < this._trustedCAs.Count)
            {
                return this._trustedCAs[i];
            }
            return String.Empty;
        }

        public void SetNodeType(string nodeType)
        {
            this._nodeType = nodeType;
        }

        public string GetNodeType()
        {
            return this._nodeType == null ? "" : this._nodeType;
        }

        public string GetEncryptionLabelVersion()
        {
            return this._encryptionLabelVersion == null ? "" : this._encryptionLabelVersion;
        }

        public void SetOuterTunnelCertificateFormat(string outerTunnelCertificateFormat)
        {
            this._outerTunnelCertificateFormat = outerTunnelCertificateFormat;
        }

        public void SetInnerTunnelCertificateFormat(string innerTunnelCertificateFormat)
        {
            this._innerTunnelCertificateFormat = innerTunnelCertificateFormat;
        }

        public void SetAccountName(string accountName)
        {
            this._accountName = accountName;
        }

        public void SetInnerTunnelAccountFormat(string innerTunnelAccountFormat)
        {
            this._innerTunnelAccountFormat = innerTunnelAccountFormat;
        }

        public string GetOuterTunnelCertificateName()
        {
            return this._outerTunnelCertificateName == null ? "" : this._outerTunnelCertificateName;
        }

        public string GetOuterTunnelAccountName()
        {
            return this._outerTunnelAccountName == null ? "" : this._outerTunnelAccountName;
        }

        public string GetOuterTunnelAccountFormat()
        {
            return this._outerTunnelAccountFormat == null ? "" : this._outerTunnelAccountFormat;
        }

        public string GetInnerTunnelCertificateName()
        {
            return this._innerTunnelCertificateName == null ? "" : this._innerTunnelCertificateName;
        }

        public string GetOuterTunnelCertificateFormat()
        {
            return this._outerTunnelCertificateFormat == null ? "" : this._outerTunnelCertificateFormat;
        }

        public string GetInnerTunnelCertificateFormat()
        {
            return this._innerTunnelCertificateFormat == null ? "" : this._innerTunnelCertificateFormat;
        }

        public string GetAccountName()
        {
            return this._accountName == null ? "" : this._accountName;
        }

        public string GetInnerTunnelAccountFormat()
        {
            return this._innerTunnelAccountFormat == null ? "" : this._innerTunnelAccountFormat;
        }

        /// <summary>
        /// Returns 0 before SetTrustedCAs runs or after it was given null, so a loop driven by this
        /// count needs no null check of its own.
        /// </summary>
        public int GetTrustedCAsCount()
        {
            return this._trustedCAs == null ? 0 : this._trustedCAs.Count;
        }

        /// <summary>
        /// Counts every pair SetCriteria appended, duplicates included; the list exists from
        /// construction, so this gives 0 when no criteria were set.
        /// </summary>
        public int GetCertCriteriaCount()
        {
            return this._criteriaList.Count;
        }
        /// <summary>
        /// The index goes straight to the list indexer, so an index outside 0 to count minus one
        /// throws ArgumentOutOfRangeException; a null key comes back as an empty string.
        /// </summary>
        public string GetCertCriteriaKey(int index)
        {
            return this._criteriaList[index].Key == null ? "" : this._criteriaList[index].Key;
        }

        public string GetCertCriteriaValue(int index)
        {
            // Reads the same entry as GetCertCriteriaKey does for the same index, so the key and
            // value of one pair share that index.
            return this._criteriaList[index].Value == null ? "" : this._criteriaList[index].Value;
        }
        #endregion
    }
}
