namespace iMobility.Model
{  
    using System.Collections.Generic;
    using sydeTix.Logger;
    using sydeTix.Presentation.ComponentModel;
    using iMobility.Util; 

    /// <summary>
    /// Network profile class
    /// </summary>
    public class NetworkProfile : BaseModel
    {
        /// <summary>
        /// Validation errors
        /// </summary>
        public const string SSID_EMPTY = "SSID_EMPTY";
        public const string SSID_EXCEEDS_MAX_CHARS = "SSID_EXCEEDS_MAX_CHARS";
        public const string SECMODE_EMPTY = "SECMODE_EMPTY";
        public const string SECURITY_KEY_EMPTY = "SECURITY_KEY_EMPTY";
        public const string WEP_KEY_INVALID = "WEP_KEY_INVALID";
        public const string WPA_KEY_INVALID = "WPA_KEY_INVALID";
        public const string SSID_ALREADY_DEFINED = "SSID_ALREADY_DEFINED";
        public const string APPLIED_NETPROFILE_EMPTY = "APPLIED_NETPROFILE_EMPTY";
        public const string INVALID_ADHOC_SECMODE = "INVALID_ADHOC_SECMODE";

        /// <summary>
        /// Fields to be serialized/deserialized
        /// </summary>
        private struct SimpleFields
        {
            public string SSID;

            public string SecurityMode;

            public string NetworkKey;

            public int KeyIndex;

            public bool AutoConnect;

            public bool AllowEdit;

            public bool NonBroadcast;

            public bool AdhocNetwork;

            public bool HasNetworkProfileApplied;

            public string AppliedNetworkProfileName;
        }

        /// <summary>
        /// All fields bundled for easier Clone and CopyFrom
        /// </summary>
        private SimpleFields _fields = new SimpleFields 
        {   
            AllowEdit = true, // default value
            KeyIndex = 1, // key index is 1 based
        };

        /// <summary>
        /// Initializes a new instance of the class
        /// </summary>
        public NetworkProfile()
        {
            this.InitValidation();
        }

        /// <summary>
        /// Gets/sets SSID
        /// </summary>
        public string SSID
        {
            get
            {
                return this._fields.SSID;
            }

            set
            {
                this.SetValue(ref this._fields.SSID, value, Reflector.GetMemberName(() => this.SSID));
            }
        }

        /// <summary>
        /// Gets/sets SecurityMode
        /// </summary>
        public string SecurityMode
        {
            get
            {
                return this._fields.SecurityMode;
            }

            set
            {
                // NetworkKey is also announced because the key rules depend on the security mode,
                // so a new mode re-checks the existing key.
                this.SetValue(ref this._fields.SecurityMode, value, Reflector.GetMemberName(() => this.SecurityMode), Reflector.GetMemberName(() => this.NetworkKey));
            }
        }

        /// <summary>
        /// Gets/sets NetworkKey
        /// </summary>
        public string NetworkKey
        {
            get
            {
                return this._fields.NetworkKey;
            }

            set
            {
                this.SetValue(ref this._fields.NetworkKey, value, Reflector.GetMemberName(() => this.NetworkKey));
            }
        }

        /// <summary>
        /// Gets/sets KeyIndex
        /// </summary>
        public int KeyIndex
        {
            get
            {
                return this._fields.KeyIndex;
            }

            set
            {
                this.SetValue(ref this._fields.KeyIndex, value, Reflector.GetMemberName(() => this.KeyIndex));
            }
        }

        /// <summary>
        /// Gets/sets AutoConnect
        /// </summary>
        public bool AutoConnect
        {
            get
            {
                return this._fields.AutoConnect;
            }

            set
            {
                this.SetValue(ref this._fields.AutoConnect, value, Reflector.GetMemberName(() => this.AutoConnect));
            }
        }

        /// <summary>
        /// Gets/sets NonBroadcast
        /// </summary>
        public bool NonBroadcast
        {
            get
            {
                return this._fields.NonBroadcast;
            }

            set
            {
                this.SetValue(ref this._fields.NonBroadcast, value, Reflector.GetMemberName(() => this.NonBroadcast));
            }
        }

        /// <summary>
        /// Gets/sets AdhocNetwork
        /// </summary>
        public bool AdhocNetwork
        {
            get
            {
                return this._fields.AdhocNetwork;
            }

            set
            {
                this.SetValue(ref this._fields.AdhocNetwork, value, Reflector.GetMemberName(() => this.AdhocNetwork));
            }
        }

        /// <summary>
        /// Gets/sets HasNetworkProfileApplied
        /// </summary>
        public bool HasNetworkProfileApplied
        {
            get
            {
                return this._fields.HasNetworkProfileApplied;
            }

            set
            {
                this.SetValue(ref this._fields.HasNetworkProfileApplied, value, Reflector.GetMemberName(() => this.HasNetworkProfileApplied));
            }
        }

        /// <summary>
        /// Gets/sets AppliedNetworkProfileName
        /// </summary>
        public string AppliedNetworkProfileName
        {
            get
            {
                return this._fields.AppliedNetworkProfileName;
            }

            set
            {
                this.SetValue(ref this._fields.AppliedNetworkProfileName, value, Reflector.GetMemberName(() => this.AppliedNetworkProfileName));
            }
        }

        /// <summary> 
        /// Gets/sets AllowEdit
        /// </summary>
        public bool AllowEdit
        {
            get
            {
                return this._fields.AllowEdit;
            }
            
            set
            {
                this.SetValue(ref this._fields.AllowEdit, value, Reflector.GetMemberName(() => this.AllowEdit));
            }
        }

        /// <summary>
        /// Gets/sets NamesInUse
        /// </summary>
        public HashSet<string> NamesInUse
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets/sets AdhocNetworkSecModes
        /// </summary>
        public HashSet<string> AdhocNetworkSecModes
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets a copy of current instance
        /// </summary>
        /// <returns>Copied instance</returns>
        public override object Clone()
        {
            NetworkProfile clone = new NetworkProfile();
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// Copies other instance to current instance
        /// </summary>
        /// <param name="other">Reference to other instance</param>
        public void CopyFrom(NetworkProfile other)
        {
            // Copies every field by value in one assignment; NamesInUse and AdhocNetworkSecModes
            // are not copied and stay as set on this instance.
            this._fields = other._fields;

            base.CopyFrom(other);
        }

        /// <summary>
        /// Initializes validation rules
        /// </summary>
        private void InitValidation()
        {
            // SSID
            this.SetPropertyValidator(this.ValidateSSID, Reflector.GetMemberName(() => this.SSID));
            // SecurityMode
            this.SetPropertyValidator(this.ValidateSecurityMode, Reflector.GetMemberName(() => this.SecurityMode));
            // NetworkKey
            this.SetPropertyValidator(this.ValidateNetworkKey, Reflector.GetMemberName(() => this.NetworkKey));
            // AppliedNetworkProfileName
            this.SetPropertyValidator(this.ValidateAppliedNetworkProfileName, Reflector.GetMemberName(() => this.AppliedNetworkProfileName));
        }

        /// <summary>
        /// Validates SSID
        /// </summary>
        /// <param name="propertyName">Name of the property that is being validated</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string ValidateSSID(string propertyName)
        {
            var ssid = this.SSID;

            if (string.IsNullOrEmpty(ssid))
            {
                this.Error = NetworkProfile.SSID_EMPTY;
            }
            else if (ssid.Length > 32)
            {
                this.Error = NetworkProfile.SSID_EXCEEDS_MAX_CHARS;
            }
            else if (this.NamesInUse != null && this.NamesInUse.Contains(ssid))
            {
                this.Error = NetworkProfile.SSID_ALREADY_DEFINED;
            }

            return this.Error;
        }

        /// <summary>
        /// Validates SecurityMode
        /// </summary>
        /// <param name="propertyName">Name of the property that is being validated</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string ValidateSecurityMode(string propertyName)
        { 
            if (string.IsNullOrEmpty(this.SecurityMode))
            {
                this.Error = NetworkProfile.SECMODE_EMPTY;
            }
            else if (this.AdhocNetwork)
            {
                // only Microsoft supports WPA2 on Adhoc with Windows configuration (through WZC service only)
                if ((this.AdhocNetworkSecModes != null && !this.AdhocNetworkSecModes.Contains(this.SecurityMode)) || Utils.IsOSXPOrLower() && this.SecurityMode == "WPA2PSK-AES")
                {
                    this.Error = NetworkProfile.INVALID_ADHOC_SECMODE;
                }
            }

            return this.Error;
        }

        /// <summary>
        /// Validates AppliedNetworkProfileName
        /// </summary>
        /// <param name="propertyName">Name of the property that is being validated</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string ValidateAppliedNetworkProfileName(string propertyName)
        {
            // An applied profile name is needed only for infrastructure networks that have a
            // profile applied; ad hoc networks skip the check.
            if (!this.AdhocNetwork && this.HasNetworkProfileApplied && string.IsNullOrEmpty(this.AppliedNetworkProfileName))
            {
                this.Error = NetworkProfile.APPLIED_NETPROFILE_EMPTY;
            }

            return this.Error;
        }

        /// <summary>
        /// Validates NetworkKey
        /// </summary>
        /// <param name="propertyName">Name of the property that is being validated</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string ValidateNetworkKey(string propertyName)
        {
            string securityMode = this.SecurityMode;
            string networkKey = this.NetworkKey;

            // A null or "None" mode needs no key; every other mode needs a non-empty key and is
            // then checked by its WEP or WPA prefix.
            switch (securityMode)
            {
                case null:
                case "None":
                    // no need to validate further
                    break;
                default:
                    if (string.IsNullOrEmpty(networkKey))
                    {
                        this.Error = NetworkProfile.SECURITY_KEY_EMPTY;
                    }
                    else if (securityMode.StartsWith("WEP"))
                    {
                        // WEP key must be 5/13 ascii chars or 10/26 hex chars
                        if ((networkKey.Length != 5 && networkKey.Length != 13 && networkKey.Length != 10 && networkKey.Length != 26))
                        {
                            this.Error = NetworkProfile.WEP_KEY_INVALID;
                        }

                        // must be a hex string if specified as such for WEP Key 
                        if ((networkKey.Length == 10 || networkKey.Length == 26) && !Utils.IsHex(networkKey))
                        {
                            this.Error = NetworkProfile.WEP_KEY_INVALID;
                        }
                    }
                    else if (securityMode.StartsWith("WPA"))
                    {
                        // must be either 64 digit hex string or 8-63 digit ascii string
                        if (networkKey.Length < 8 || networkKey.Length > 64 || (networkKey.Length == 64 && !Utils.IsHex(networkKey)))
                        {
                            this.Error = NetworkProfile.WPA_KEY_INVALID;
                        }
                    }

                    break;
            }

            return this.Error;
        }
    }
}
