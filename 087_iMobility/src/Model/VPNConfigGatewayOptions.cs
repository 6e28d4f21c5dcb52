/*
 * Stores how a profile chooses its VPN gateway: a default destination, an INI file body, or a web
 * URL typed in, plus a VPN auth type and group credentials. Values sit in one private struct that
 * CopyFrom copies and Equals compares in single steps, and Equals also requires the BaseModel Name
 * to match. The constructor registers a validator for WebUrl that reports WEBURL_EMPTY when
 * entry-based selection is on but no URL is set. Clone builds a new instance and fills it through
 * CopyFrom.
 */
using System;
using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    internal class VPNConfigGatewayOptions : BaseModel, IEquatable<VPNConfigGatewayOptions>
    {
        /// <summary>
        /// The constant's text is stored in Error, so callers can test Error against this constant
        /// to detect the empty-URL case.
        /// </summary>
        public const string WEBURL_EMPTY = "WEBURL_EMPTY";

        private SimpleFields _fields;
        
        public VPNConfigGatewayOptions()
        {
            // Registers ValidateGatewayUrl under the WebUrl property name; the validator reads
            // GatewayViaEntry as well, so the check depends on that flag's value at the time it
            // runs.
            SetPropertyValidator(ValidateGatewayUrl, PN.WebUrl);
            // The mode is set after the validator is registered; what None means is defined in
            // BaseModel.
            ValidationMode = EnumPropertyValidationMode.None;
        }

        public bool AllowGatewaySelection
        {
            get { return _fields.AllowGatewaySelection; }
            set { SetValue(ref _fields.AllowGatewaySelection, value, PN.AllowGatewaySelection); }
        }

        public bool GatewaySelection
        {
            get { return _fields.GatewaySelection; }
            set { SetValue(ref _fields.GatewaySelection, value, PN.GatewaySelection); }
        }

        public string DefaultDestination
        {
            get { return _fields.DefaultDestination; }
            set { SetValue(ref _fields.DefaultDestination, value, PN.DefaultDestination); }
        }

        public bool AllowGatewayViaIniFile
        {
            get { return _fields.AllowGatewayViaIniFile; }
            set { SetValue(ref _fields.AllowGatewayViaIniFile, value, PN.AllowGatewayViaIniFile); }
        }

        public bool GatewayViaIniFile
        {
            get { return _fields.GatewayViaIniFile; }
            set { SetValue(ref _fields.GatewayViaIniFile, value, PN.GatewayViaIniFile); }
        }

        public string IniFileContent
        {
            get { return _fields.IniFileContent; }
            set { SetValue(ref _fields.IniFileContent, value, PN.IniFileContent); }
        }

        public bool AllowGatewayViaEntry
        {
            get { return _fields.AllowGatewayViaEntry; }
            set { SetValue(ref _fields.AllowGatewayViaEntry, value, PN.AllowGatewayViaEntry); }
        }

        /// <summary>
        /// The validator below reads this flag, so turning it on changes whether an empty WebUrl is
        /// reported.
        /// </summary>
        public bool GatewayViaEntry
        {
            get { return _fields.GatewayViaEntry; }
            set { SetValue(ref _fields.GatewayViaEntry, value, PN.GatewayViaEntry); }
        }

        public string WebUrl
        {
            get { return _fields.WebUrl; }
            // Assigning WebUrl goes through SetValue under PN.WebUrl, the same name the validator
            // was registered with.
            set { SetValue(ref _fields.WebUrl, value, PN.WebUrl); }
        }

        public bool AllowVPNAuthType
        {
            get { return _fields.AllowVPNAuthType; }
            set { SetValue(ref _fields.AllowVPNAuthType, value, PN.AllowVPNAuthType); }
        }

        public EnumNortelVPNAuthType VPNAuthType
        {
            get { return _fields.VPNAuthType; }
            set { SetValue(ref _fields.VPNAuthType, value, PN.VPNAuthType); }
        }

        public string GroupId
        {
            get { return _fields.GroupId; }
            set { SetValue(ref _fields.GroupId, value, PN.GroupId); }
        }

        public string GroupPassword
        {
            get { return _fields.GroupPassword; }
            set { SetValue(ref _fields.GroupPassword, value, PN.GroupPassword); }
        }

        public void CopyFrom(VPNConfigGatewayOptions other)
        {
            // The struct copy shares string references such as IniFileContent and GroupPassword;
            // setters later replace them on one object only.
            _fields = other._fields; 
            base.CopyFrom(other);
        }

        public override object Clone()
        {
            var clone = new VPNConfigGatewayOptions();
            // Clone relies on CopyFrom, so the clone's validator and mode come from its own
            // constructor rather than the source.
            clone.CopyFrom(this);
            return clone;
        }

        private struct SimpleFields
        {
            public bool AllowGatewaySelection;
            public bool GatewaySelection;

            public String DefaultDestination;

            public bool AllowGatewayViaIniFile;
            public bool GatewayViaIniFile;
            public String IniFileContent;

            public bool AllowGatewayViaEntry;
            public bool GatewayViaEntry;
            public String WebUrl;

            public bool AllowVPNAuthType;
            public EnumNortelVPNAuthType VPNAuthType;

            public String GroupId;
            public String GroupPassword;
        }
        #region Equals, GetHashCode
        public bool Equals(VPNConfigGatewayOptions other)
        {
            // Unlike the other option classes, equality also needs BaseModel Name to match, so two
            // gateways with identical settings but different names are unequal.
            return other != null && Name == other.Name && _fields.Equals(other._fields);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VPNConfigGatewayOptions);
        }

        public override int GetHashCode()
        {
            // Constant hash for every instance, consistent with Equals at the cost of one shared
            // bucket.
            return 1;
        }
        #endregion
        
        // checks if Gateway Entry in Web URL
        private string ValidateGatewayUrl(string propertyName)
        {
            // Example: GatewayViaEntry true with WebUrl null or "" sets Error to WEBURL_EMPTY.
            if (GatewayViaEntry && string.IsNullOrEmpty(WebUrl))
            {
                Error = WEBURL_EMPTY;
            }
            // When the condition does not hold, Error is left as it was and that current value is
            // returned.
            return Error;
        }

    }
}
