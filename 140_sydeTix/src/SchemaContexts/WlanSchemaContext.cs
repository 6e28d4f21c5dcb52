/*
 * Collects the settings of one wireless profile as strings, plus two integer OS version numbers,
 * behind a setter and getter per value. It also lets callers attach lists of values to named
 * categories. Defaults come from field initializers, which run before every constructor body; the
 * eleven-argument constructor then overrides several of them, and the seven-argument one sets only
 * its own parameters. Many getters substitute a default when a field is null, but an empty string
 * is returned as it is. Category values are added with AddValueToCategory and read back in a fixed
 * order: GetCategoryValuesCount selects a category and resets a shared cursor, then each
 * GetCategoryNextValue call returns the next value.
 */
using System;
using System.Collections.Generic;

namespace sydeTix.SchemaContexts
{
    /// <summary>
    /// Declared without an access modifier inside a namespace, so it is internal to its assembly.
    /// The class below also has public members outside it: SetProfilename, GetProfilename,
    /// SetEnableAnonymousIdentity, GetIdentityPrivacy and AddValueToCategory.
    /// </summary>
    interface IWlanSchemaContext
    {
        void SetLogonMode(string szValue);
        void SetAuthorID(string szValue);
        void SetAuthMethod(string szValue);
        void SetSSID(string szValue);
        void SetAuthentication(string szValue);
        void SetEncryption(string szValue);
        void SetKeyType(string szValue);
        void SetProtected(string szValue);
        void SetKeyMaterial(string szValue);
        void SetCategory(string szValue);
        void SetOuterTunnelEapMethod(string szValue);
        void SetInnerTunnelEapMethod(string szValue);
        void SetKeyIndex(string szValue);
        void SetUserName(string szValue);
        void SetPassword(string szValue);
        void SetCertThumbprint(string szValue);
        void SetServerNames(string szValue);
        void SetVerifyServerCert(string szValue);
        void SetCertType(string szValue);
        void SetConnectionMode(string szValue);
        void SetNonbroadcast(string szValue);
        void SetFastReconnect(string szValue);
        void SetAuthMode(string sValue);
        void SetOuterTunnelIdentity(string szValue);
        void SetWindowsLogonCreds(string szValue);
        void SetInnerTunnelIdentity(string szValue);
        /// <summary>
        /// The OS versions are the only integer settings; every other value crosses this interface
        /// as a string, including flag values such as "true" and "false".
        /// </summary>
        void SetOSMajorVersion(int nValue);
        void SetOSMinorVersion(int nValue);
        void SetCertLocation(string szValue);
        void SetEncryptionLabelVersion(string szValue);
        void SetUsePac(string szValue);
        void SetPacProvisioningMode(string szValue);
        void SetProvisioningServerAuthType(string szValue);
        void SetSCCertContainer(string szValue);
        void SetUseConfigBlob(string szValue);
        void SetConfigBlob(string szValue);
        string GetLogonMode();
        string GetInnerTunnelIdentity();
        string GetAuthorID();
        string GetAuthMethod();
        string GetSSID();
        string GetAuthentication();
        string GetEncryption();
        string GetKeyType();
        string GetProtected();
        string GetKeyMaterial();
        string GetCategory();
        string GetOuterTunnelEapMethod();
        string GetInnerTunnelEapMethod();
        string GetKeyIndex();
        string GetUserName();
        string GetPassword();
        string GetCertThumbprint();
        string GetServerNames();
        string GetVerifyServerCertificate();
        string GetCertType();
        /// <summary>
        /// Takes no category argument; it reads from whichever list the latest successful
        /// GetCategoryValuesCount call selected.
        /// </summary>
        string GetCategoryNextValue();
        /// <summary>
        /// Returns the count as a string and, as a side effect, moves the shared cursor back to the
        /// start of that category.
        /// </summary>
        string GetCategoryValuesCount( string szCategory );
        string GetConnectionMode();
        string GetNonbroadcast();
        string GetFastReconnect();
        string GetAuthMode();
        string GetOuterTunnelIdentity();
        string GetWindowsLogonCreds();
        int GetOSMajorVersion();
        int GetOSMinorVersion();
        string GetCertLocation();
        string GetEncryptionLabelVersion();
        string GetUsePac();
        string GetPacProvisioningMode();
        string GetProvisioningServerAuthType();
        string GetSCCertContainer();
        string GetUseConfigBlob();
        string GetConfigBlob();
    }

    public class WlanSchemaContext:IWlanSchemaContext
    {
         /// <summary>
         /// A List&lt;T&gt;.Enumerator is a struct, so this field holds its own copy of the
         /// iteration state. It is only meaningful after GetCategoryValuesCount has found the
         /// category. Before that, it enumerates an empty list, so MoveNext returns false.
         /// </summary>
         List<string>.Enumerator m_CatergoryValuesEnumerator = new List<string>().GetEnumerator();
         int _osMajorVersion;
         int _osMinorVersion;
         string _profileName = "";
         string _ssid = "";
         string _securityType = "";
         /// <summary>
         /// Starts as "EAP" only for objects built by the parameterless or seven-argument
         /// constructor; the eleven-argument constructor replaces it with an empty string.
         /// </summary>
         string _authMethod = "EAP";
         string _outerTunnelEapMethod = "";
         string _innerTunnelEapMethod = "";
         string _authorID = "0";
         string _logonMode = "postLogon";
         string _encryption = "";
         string _protected = "";
         string _keyType = "";
         string _keyMaterial = "";
         string _keyIndex = "";
         /// <summary>
         /// This single string is separate from m_CategoryValues: SetCategory does not choose the
         /// list that GetCategoryNextValue walks.
         /// </summary>
         string _category = "";
         string _userName = "";
         string _password = "";
         string _certThumbPrint = "";
         string _serverNames = "";
         string _verifyServerCert = "";
         string _certType = "";
        string _innerTunnelIdentity = "";
        string _enableAnonymousIdentity = "false";
        /// <summary>
        /// Maps a category name to its values in insertion order, with duplicates kept; lookups use
        /// the default string comparer, so names are case-sensitive and a null name throws
        /// ArgumentNullException.
        /// </summary>
        Dictionary<string, List<string>> m_CategoryValues = new Dictionary<string, List<string>>();

         //constructor
         public WlanSchemaContext()
         {
         }

        /// <summary>
        /// Fills the profile fields from its arguments, blanks several others, and sets fixed
        /// defaults for the remaining settings; encryption is the fourth argument although it is
        /// assigned after both EAP methods.
        /// </summary>
        public WlanSchemaContext(string profileName
                                , string ssid
                                , string securityType
                                , string encryption
                                , string outerTunnelEapMethod
                                , string innerTunnelEapMethod
                                , string keyType
                                , string keyMaterial
                                , string keyIndex
                                , string serverNames
                                , string verifyServerCert
            )
        {
            _profileName = profileName;
            _ssid = ssid;
            _securityType = securityType;
            _outerTunnelEapMethod = outerTunnelEapMethod;
            _innerTunnelEapMethod = innerTunnelEapMethod;
            _encryption = encryption;
            _keyType = keyType;
            _keyMaterial = keyMaterial;
            _keyIndex = keyIndex;
            _protected = "";
            _category = "";
            _serverNames = serverNames;
            _verifyServerCert = verifyServerCert;
            _certType = "";
            _authMethod = "";
            _authorID = "0"; //by default none
            _logonMode = "postLogon"; //by default post logon
            _password = "";
            _userName = "";
            // These values differ from the field initializers, which leave connection mode,
            // non-broadcast, fast reconnect and authentication mode as empty strings; for example,
            // GetConnectionMode returns "manual" after this constructor but "" after the
            // parameterless one.
            _fastReconnect = "true";
            _nonBroadcast = "false";
            _connectionMode = "manual";
            _authenticationMode = "user";
            _windowsLogonCreds = "false";
            _outerIdentity = "";
            _enableAnonymousIdentity = "false";
            _osMajorVersion = 0;
        }

        /// <summary>
        /// Sets only these seven fields, so everything else keeps its initializer value:
        /// _authMethod stays "EAP" and connection mode stays an empty string.
        /// </summary>
        public WlanSchemaContext(
                                     string ssid
                                    , string userName
                                    , string password
                                    , string authorId
                                    , string outerTunnelEapMethod
                                    , string innerTunnelEapMethod
                                    , string innerTunnelIdentity
            )
        {
            _outerTunnelEapMethod = outerTunnelEapMethod;
            _innerTunnelEapMethod = innerTunnelEapMethod;
            _ssid = ssid;
            _userName = userName;
            _password = password;
            _innerTunnelIdentity = innerTunnelIdentity;
            _authorID = authorId;
        }

        public void SetProfilename(string szValue)
        {
            _profileName = szValue;
        }

        public void SetLogonMode(string szValue)
        {
            _logonMode = szValue;
        }

        public void SetInnerTunnelIdentity(string szValue)
        {
            _innerTunnelIdentity = szValue;
        }

        public void SetAuthorID(string szValue)
        {
            _authorID = szValue;
        }

        public void SetAuthMethod(string szValue)
        {
            _authMethod = szValue;
        }

        public void SetSSID(string szValue)
        {
            _ssid = szValue;
        }

        /// <summary>
        /// Writes _securityType, the field GetAuthentication reads and the eleven-argument
        /// constructor fills from securityType.
        /// </summary>
        public void SetAuthentication(string szValue)
        {
            _securityType = szValue;
        }

        public void SetEncryption(string szValue)
        {
            _encryption = szValue;
        }

        public void SetKeyType(string szValue)
        {
            _keyType = szValue;
        }

        public void SetProtected(string szValue)
        {
            _protected = szValue;
        }

        public void SetKeyMaterial(string szValue)
        {
            _keyMaterial = szValue;
        }

        public void SetCategory(string szValue)
        {
            _category = szValue;
        }

        public void SetOuterTunnelEapMethod(string szValue)
        {
            _outerTunnelEapMethod = szValue;
        }

        public void SetInnerTunnelEapMethod(string szValue)
        {
            _innerTunnelEapMethod = szValue;
        }

        public void SetKeyIndex(string szValue)
        {
            _keyIndex = szValue;
        }

        public void SetUserName(string szValue)
        {
            _userName = szValue;
        }

        public void SetPassword(string szValue)
        {
            _password = szValue;
        }

        public void SetCertThumbprint(string szValue)
        {
            _certThumbPrint = szValue;
        }

        public void SetServerNames(string szValue)
        {
            _serverNames = szValue;
        }

        public void SetVerifyServerCert(string szValue)
        {
            _verifyServerCert = szValue;
        }

        public void SetCertType(string szValue)
        {
            _certType = szValue;
        }

        /// <summary>
        /// Returns the field without a null check, so it is null if null was set or passed to a
        /// constructor.
        /// </summary>
        public String GetProfilename()
        {
            return _profileName;
        }

        public String GetLogonMode()
        {
            return _logonMode == null ? "" : _logonMode;
        }

        public String GetInnerTunnelIdentity()
        {
            return _innerTunnelIdentity == null ? "" : _innerTunnelIdentity;
        }

        public String GetAuthorID()
        {
            return _authorID == null ? "" : _authorID;
        }

        public String GetAuthMethod()
        {
            return _authMethod == null ? "" : _authMethod;
        }

        public String GetSSID()
        {
            return _ssid == null ? "" : _ssid;
        }

        public String GetAuthentication()
        {
            return _securityType == null ? "" : _securityType;
        }

        public String GetEncryption()
        {
            return _encryption == null ? "" : _encryption;
        }

        public String GetKeyType()
        {
            return _keyType == null ? "" : _keyType;
        }

        public String GetProtected()
        {
            return _protected == null ? "" : _protected;
        }

        public String GetKeyMaterial()
        {
            return _keyMaterial == null ? "" : _keyMaterial;
        }

        public String GetCategory()
        {
            return _category == null ? "" : _category;
        }

        public String GetOuterTunnelEapMethod()
        {
            return _outerTunnelEapMethod == null ? "" : _outerTunnelEapMethod;
        }

        public String GetInnerTunnelEapMethod()
        {
            return _innerTunnelEapMethod == null ? "" : _innerTunnelEapMethod;
        }

        public String GetKeyIndex()
        {
            return _keyIndex == null ? "" : _keyIndex;
        }

        public String GetUserName()
        {
            return _userName == null ? "" : _userName;
        }

        public String GetPassword()
        {
            return _password == null ? "" : _password;
        }

        public String GetCertThumbprint()
        {
            return _certThumbPrint == null ? "" : _certThumbPrint;
        }

        public String GetServerNames()
        {
            return _serverNames == null ? "" : _serverNames;
        }

        public String GetVerifyServerCertificate()
        {
            return _verifyServerCert == null ? "" : _verifyServerCert;
        }

        /// <summary>
        /// Unlike most getters here, this one returns null unchanged if null was stored.
        /// </summary>
        public String GetCertType()
        {
            return _certType;
        }

        /// <summary>
        /// Returns true on every path; failure shows only as an exception, such as
        /// ArgumentNullException for a null category name.
        /// </summary>
        public bool AddValueToCategory(string szCategory, string szValue)
        {
            List<string> catValues;
            if( !m_CategoryValues.TryGetValue( szCategory, out catValues ) )
            {
                catValues = new List<string>();
                // The first value for a category creates and registers its list; later calls
                // append to the same list.
                m_CategoryValues.Add( szCategory, catValues );
            }

            // Adding to a category whose values are being read invalidates the cursor, and the
            // next MoveNext throws InvalidOperationException, so add all values before reading
            // them.
            catValues.Add( szValue );
            return true;
        }

        /// <summary>
        /// For a category holding "x" and "y", this returns "2", and the next three
        /// GetCategoryNextValue calls give "x", "y" and "".
        /// </summary>
        public String GetCategoryValuesCount(string szCategory)
        {
            List<string> catValues;
            //find the szvalue in the key value pair and return the size
            if (m_CategoryValues.TryGetValue( szCategory , out catValues) )
            {
                // Only a found category replaces the cursor; on the "0" path the previous cursor
                // is left as it was, still pointing into the previously selected list.
                m_CatergoryValuesEnumerator = catValues.GetEnumerator();
                return catValues.Count.ToString();
            }
            return "0";
        }

        public String GetCategoryNextValue()
        {
            // MoveNext advances the struct stored in the field itself, because the field is not
            // readonly; copying it into a local first would advance only the copy.
            if( m_CatergoryValuesEnumerator.MoveNext() )
            {
                return m_CatergoryValuesEnumerator.Current;
            }
            // The end of the list and a stored empty value both come back as "", so callers should
            // stop after the count from GetCategoryValuesCount.
            return "";
        }



        /// <summary>
        /// Field initializers run in declaration order before any constructor body, so these fields
        /// declared after the methods still hold their values when a constructor starts.
        /// </summary>
        String _connectionMode = "";
        String _nonBroadcast = "";
        String _fastReconnect = "";
        String _authenticationMode = "";
        String _outerIdentity = "";
        String _windowsLogonCreds = "false";
        String _certificateLocation = "Local";
        /// <summary>
        /// Backs the encryption label version setting and defaults to "false";
        /// SetEncryptionLabelVersion and GetEncryptionLabelVersion are the only members that touch
        /// it.
        /// </summary>
        String _usePEAPEncryptionLabel = "false";
        String _usePac = "false";
        String _pacProvisioningMode = "";
        String _pacProvisioningServerAuthType = "";
        String _scCertContainer = "";
        String _useConfigBlob = "false";
        String _configBlob = "";

        public void SetConnectionMode(string szValue)
        {
            _connectionMode = szValue;
        }

        public void SetNonbroadcast(string szValue)
        {
            _nonBroadcast = szValue;
        }

        public void SetFastReconnect(string szValue)
        {
            _fastReconnect = szValue;
        }

        /// <summary>
        /// Writes _authenticationMode, which GetAuthMode reads; it does not touch _authMethod,
        /// which belongs to SetAuthMethod.
        /// </summary>
        public void SetAuthMode(string szValue)
        {
            _authenticationMode = szValue;
        }

        public void SetOuterTunnelIdentity(string szValue)
        {
            _outerIdentity = szValue;
        }

        public void SetWindowsLogonCreds(string szValue)
        {
            _windowsLogonCreds = szValue;
        }

        /// <summary>
        /// Read back by GetIdentityPrivacy; neither method is part of IWlanSchemaContext.
        /// </summary>
        public void SetEnableAnonymousIdentity(string szValue)
        {
            _enableAnonymousIdentity = szValue;
        }

        public void SetOSMajorVersion(int nValue)
        {
            _osMajorVersion = nValue;
        }

        public void SetOSMinorVersion(int nValue)
        {
            _osMinorVersion = nValue;
        }

        public void SetCertLocation(string szValue)
        {
            _certificateLocation = szValue;
        }

        /// <summary>
        /// Only null maps to "manual"; the empty string left by the field initializer is returned
        /// unchanged.
        /// </summary>
        public String GetConnectionMode()
        {
            if (_connectionMode == null)
                return "manual";

            return _connectionMode;
        }

        public String GetNonbroadcast()
        {
            if (_nonBroadcast == null)
                return "false";

            return _nonBroadcast;
        }

        /// <summary>
        /// Null yields "true", but the initializer's empty string comes back as "" unless the
        /// eleven-argument constructor or SetFastReconnect set a value.
        /// </summary>
        public String GetFastReconnect()
        {
            if (_fastReconnect == null)
                return "true";

            return _fastReconnect;
        }

        /// <summary>
        /// Null yields "user"; as with the other defaulting getters, an empty string passes
        /// through.
        /// </summary>
        public String GetAuthMode()
        {
            if (_authenticationMode == null)
                return "user";

            return _authenticationMode;
        }

        public String GetOuterTunnelIdentity()
        {
            if (_outerIdentity == null)
                return "";

            return _outerIdentity;
        }

        public String GetWindowsLogonCreds()
        {
            if(_windowsLogonCreds == null)
                return "false";

            return _windowsLogonCreds;
        }

        public String GetIdentityPrivacy()
        {
            if (_enableAnonymousIdentity == null)
                return "false";

            return _enableAnonymousIdentity;
        }

        public int GetOSMajorVersion()
        {
            return _osMajorVersion;
        }

        public int GetOSMinorVersion()
        {
            return _osMinorVersion;
        }

        /// <summary>
        /// Null yields "Local", the same value the field starts with.
        /// </summary>
        public String GetCertLocation()
        {
            if (_certificateLocation == null)
                return "Local";
            else
                return _certificateLocation;
        }

        public void SetEncryptionLabelVersion(string szValue)
        {
            _usePEAPEncryptionLabel = szValue;
        }

        public String GetEncryptionLabelVersion()
        {
            if (_usePEAPEncryptionLabel == null)
                return "";
            else
            {
                return _usePEAPEncryptionLabel;
            }
        }

        public void SetUsePac(string szValue)
        {
            _usePac = szValue;
        }

        /// <summary>
        /// Returns the field unchanged; it starts as "false", but a null set here comes back as
        /// null.
        /// </summary>
        public String GetUsePac()
        {
            return _usePac;
        }

        public void SetPacProvisioningMode(string szValue)
        {
            _pacProvisioningMode = szValue;
        }

        public String GetPacProvisioningMode()
        {
            return _pacProvisioningMode;
        }

        public void SetProvisioningServerAuthType(string szValue)
        {
            _pacProvisioningServerAuthType = szValue;
        }

        public String GetProvisioningServerAuthType()
        {
            return _pacProvisioningServerAuthType;
        }

        public void SetSCCertContainer(string szValue)
        {
            _scCertContainer = szValue;
        }

        public String GetSCCertContainer()
        {
            return _scCertContainer;
        }

        public void SetUseConfigBlob(string szValue)
        {
            _useConfigBlob = szValue;
        }

        public String GetUseConfigBlob()
        {
            return _useConfigBlob;
        }

        public void SetConfigBlob(string szValue)
        {
            _configBlob = szValue;
        }

        /// <summary>
        /// Returns whatever SetConfigBlob stored, null included, without checking _useConfigBlob.
        /// </summary>
        public String GetConfigBlob()
        {
            return _configBlob;
        }
    }
}
