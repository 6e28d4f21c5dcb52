/*
 * Models one campus connection method as a bindable object. Most settings live in a single
 * SimpleFields struct, so CopyFrom and Clone can copy them with one assignment; the trusted CA
 * collection, the installed-certificate counts and the reference count are kept outside it. Each
 * property setter goes through the base class SetValue, often naming related properties too, and
 * several setters raise a dedicated event only when SetValue reports a change. The constructor
 * registers per-property validators. Each validator asks HasAuthFields which fields the selected
 * AuthProtocol carries and writes one of the error constants into Error. SetCerts has to supply
 * the certificate counts before certificate validation means anything, because until then the
 * counts stay zero.
 */
namespace iMobility.Model
{   
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using sydeTix.Logger;
    using sydeTix.Constants;
    using sydeTix.Presentation.ComponentModel;
    using iMobility.Util;

    /// <summary>
    /// Campus connection method class
    /// </summary>
    public class CampusConMethod : BaseModel
    {
        /// <summary>
        /// Validation errors
        /// </summary>
        public const string NAME_EMPTY = "NAME_EMPTY";
        public const string PROTOCOL_EMPTY = "PROTOCOL_EMPTY";
        public const string TUNNELID_EMPTY = "TUNNELID_EMPTY";
        public const string ACCOUNTNAME_EMPTY = "ACCOUNTNAME_EMPTY";
        public const string LOGINFORMAT_EMPTY = "LOGINFORMAT_EMPTY";
        public const string INVALID_CHARS = "INVALID_CHARS";
        public const string TRUSTEDCA_EMPTY = "TRUSTEDCA_EMPTY";
        public const string SERVERNAMES_EMPTY = "SERVERNAMES_EMPTY";
        public const string CERTIFICATE_EMPTY = "CERTIFICATE_EMPTY";
        public const string NO_CERTS_INSTALLED = "NO_CERTS_INSTALLED";
        public const string CONNECTION_METHOD_ALREADY_DEFINED = "CONNECTION_METHOD_ALREADY_DEFINED";

        /// <summary>
        /// Fields to be serialized/deserialized
        /// </summary>
        private struct SimpleFields
        {
            public bool AllowEdit;

            /// <summary>
            /// AuthProtocol.AuthFields is the flag set that HasAuthFields tests, so the chosen
            /// protocol decides which of the validators below do any checking at all.
            /// </summary>
            public CampusAuthProtocol AuthProtocol;

            public bool ValidateServerCertificate;

            public bool TrustAnyCA;

            public bool FastReconnect;

            /// <summary>
            /// Required only through ValidateAccountName, and only when the inner tunnel identity
            /// is named "Account".
            /// </summary>
            public string AccountName;

            /// <summary>
            /// Its IdentityFormatValue is what OuterTunnelFormat reads and writes;
            /// InnerTunnelIdentity plays the same role for InnerTunnelFormat.
            /// </summary>
            public CampusTunnelIdentity OuterTunnelIdentity;

            public CampusTunnelIdentity InnerTunnelIdentity;

            public bool ValidateServerNames;

            /// <summary>
            /// Validate_ServerNames only checks this for emptiness; the names are not parsed here.
            /// </summary>
            public string ServerNames;

            /// <summary>
            /// A CertInfo counts as empty when both IssuedTo and SubjectAlternativeName are null or
            /// empty, even if the object itself is present.
            /// </summary>
            public CertInfo LocalUserCertificate;

            public CertInfo SmartCardUserCertificate;

            public CertInfo MachineCertificate;

            /// <summary>
            /// Compared case-insensitively with "Machine" and "User" to decide which certificate
            /// validators are skipped.
            /// </summary>
            public string AuthenticationMode;

            public string CredentialSource;

            public PACUsage PACUsage;

            /// <summary>
            /// Compared case-insensitively with "SmartCard" and "Local". A null value never
            /// matches, so both user-certificate checks then apply.
            /// </summary>
            public string CertPhysicalLocation;
        }

        /// <summary>
        /// Fields that are not to be serialized
        /// </summary>
        private int _localUserCertificateCount;
        /// <summary>
        /// These counts are written only by SetCerts and stay 0 on a new or cloned instance. While
        /// they are 0, the certificate validators report NO_CERTS_INSTALLED.
        /// </summary>
        private int _smartCardUserCertificateCount;
        private int _machineCertificateCount;
        /// <summary>
        /// Kept outside SimpleFields so CopyFrom can give each instance its own collection rather
        /// than sharing one through a struct copy.
        /// </summary>
        private ObservableCollection<CertificationAuthority> _trustedCAList;
        /// <summary>
        /// Not part of SimpleFields, so CopyFrom and Clone never carry it over; a clone starts
        /// unreferenced.
        /// </summary>
        private int _refCount;

        /// <summary>
        /// All fields bundled for easier Clone and CopyFrom
        /// </summary>
        private SimpleFields _fields = new SimpleFields
        {
            FastReconnect = true, // default value
            ValidateServerCertificate = true, // default value
            PACUsage = new PACUsage(), // default value
            TrustAnyCA = true, // default value
        };

        /// <summary>
        /// Constructor
        /// </summary>
        public CampusConMethod()
        {
            // Assigned through the property rather than the field so the setter attaches
            // OnTrustedCAListChanged. Item additions and removals then surface as TrustedCAList
            // changes.
            this.TrustedCAList = new ObservableCollection<CertificationAuthority>();
            // Validators are registered once per instance here. Clone relies on this constructor,
            // so a clone gets its own validators bound to itself.
            this.InitValidation();
        }

        /// <summary>
        /// Fires when ValidateServerCertificate property changes
        /// </summary>
        public event EventHandler ValidateServerCertificateChanged;

        /// <summary>
        /// Fires when AuthenticationMode property changes
        /// </summary>
        public event EventHandler AuthenticationModeChanged;

        /// <summary>
        /// Fires when CredentialSource property changes
        /// </summary>
        public event EventHandler CredentialSourceChanged;

        /// <summary>
        /// Fires when CertPhysicalLocation changes
        /// </summary>
        public event EventHandler CertPhysicalLocationChanged;

        /// <summary>
        /// Gets/sets if this profile should allow edit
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
        /// Gets/sets reference count
        /// </summary>
        public int RefCount
        {
            get
            {
                return this._refCount;
            }

            set
            {
                // The count is expected to stay at zero or above. IsReferenced is derived from it,
                // so its name is passed to SetValue along with RefCount.
                Logic.Assert(value >= 0, "RefCount should not be set to a negative value");

                this.SetValue(ref this._refCount, value, Reflector.GetMemberName(() => this.RefCount), Reflector.GetMemberName(() => this.IsReferenced));
            }
        }

        /// <summary>
        /// Gets if this connection method is referenced by others
        /// </summary>
        public bool IsReferenced
        {
            get
            {
                // Example: a RefCount of 2 gives true, and 0 gives false.
                return this.RefCount > 0;
            }
        }

        /// <summary> 
        /// Gets/sets Authentication protocol
        /// </summary>
        public CampusAuthProtocol AuthProtocol
        {
            get
            {
                return this._fields.AuthProtocol;
            }

            set
            {
                // A new protocol can switch whole validators on or off through HasAuthFields, yet
                // only AuthProtocol itself is named here.
                this.SetValue(ref this._fields.AuthProtocol, value, Reflector.GetMemberName(() => this.AuthProtocol));
            }
        }

        /// <summary>
        /// Gets/sets TrustedCAList
        /// </summary> 
        public ObservableCollection<CertificationAuthority> TrustedCAList
        {
            get
            {
                return this._trustedCAList;
            }

            set
            {
                // The previous collection is captured before SetValue replaces the field, so its
                // handler can be detached afterwards.
                var old = this._trustedCAList;
                // The handler is rewired only when SetValue reports a change, which avoids
                // attaching a second handler to a collection that is already wired.
                if (this.SetValue(ref this._trustedCAList, value, Reflector.GetMemberName(() => this.TrustedCAList)))
                {
                    if (old != null)
                    {
                        // Detaching stops a replaced collection from still raising TrustedCAList
                        // changes on this instance.
                        old.CollectionChanged -= this.OnTrustedCAListChanged;
                    }

                    // A null list is accepted here and is simply left without a handler.
                    if (this._trustedCAList != null)
                    {
                        this._trustedCAList.CollectionChanged += this.OnTrustedCAListChanged;
                    }
                }
            }
        }

        /// <summary> 
        /// Gets/sets ValidateServerCertificate
        /// </summary>
        public bool ValidateServerCertificate
        {
            get
            {
                return this._fields.ValidateServerCertificate;
            }

            set
            {
                // if the value is inconsistent with the collection's empty state, the ValidateTrustedCAList 
                // validator would be triggered to update state
                if (this.SetValue(ref this._fields.ValidateServerCertificate, 
                    value, 
                    Reflector.GetMemberName(() => this.ValidateServerCertificate), 
                    Reflector.GetMemberName(() => this.TrustedCAList), 
                    Reflector.GetMemberName(() => this.ValidateServerNames), 
                    Reflector.GetMemberName(() => this.ServerNames)))
                {
                    // The event follows only a reported change, so listeners are never told about
                    // a value that was not stored.
                    if (this.ValidateServerCertificateChanged != null)
                    {
                        this.ValidateServerCertificateChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary> 
        /// Gets/sets AuthenticationMode
        /// </summary>
        public string AuthenticationMode
        {
            get
            {
                return this._fields.AuthenticationMode;
            }

            set
            {
                // The three certificate property names are passed because their validators skip or
                // apply depending on this mode. For example, "Machine" exempts
                // LocalUserCertificate and SmartCardUserCertificate.
                if (this.SetValue(ref this._fields.AuthenticationMode, 
                    value, 
                    Reflector.GetMemberName(() => this.AuthenticationMode), 
                    Reflector.GetMemberName(() => this.LocalUserCertificate), 
                    Reflector.GetMemberName(() => this.SmartCardUserCertificate),
                    Reflector.GetMemberName(() => this.MachineCertificate)))
                {
                    if (this.AuthenticationModeChanged != null)
                    {
                        this.AuthenticationModeChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets user certificate location (machine/smartcard/local)
        /// </summary>
        public string CertPhysicalLocation
        {
            get
            {
                return this._fields.CertPhysicalLocation;
            }

            set
            {
                // LocalUserCertificate and SmartCardUserCertificate are named because the location
                // decides which of them is checked; MachineCertificate ignores location and is not
                // listed.
                if (this.SetValue(ref this._fields.CertPhysicalLocation, value, Reflector.GetMemberName(() => this.CertPhysicalLocation), Reflector.GetMemberName(() => this.LocalUserCertificate), Reflector.GetMemberName(() => this.SmartCardUserCertificate)))
                {
                    if (this.CertPhysicalLocationChanged != null)
                    {
                        this.CertPhysicalLocationChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary> 
        /// Gets/sets FastReconnect
        /// </summary>
        public bool FastReconnect
        {
            get
            {
                return this._fields.FastReconnect;
            }

            set
            {
                this.SetValue(ref this._fields.FastReconnect, value, Reflector.GetMemberName(() => this.FastReconnect));
            }
        }

        /// <summary> 
        /// Gets/sets TrustAnyCA
        /// </summary>
        public bool TrustAnyCA
        {
            get
            {
                return this._fields.TrustAnyCA;
            }

            set
            {
                // TrustedCAList is named too, since ValidateTrustedCAList reports an empty list
                // only while TrustAnyCA is false.
                this.SetValue(ref this._fields.TrustAnyCA, value, Reflector.GetMemberName(() => this.TrustAnyCA), Reflector.GetMemberName(() => this.TrustedCAList));
            }
        }

        /// <summary>
        /// Gets/sets where connection manager gets username/password (EAP-FAST)
        /// </summary>
        public string CredentialSource
        {
            get
            {
                return this._fields.CredentialSource;
            }

            set
            {
                if (this.SetValue(ref this._fields.CredentialSource, value, Reflector.GetMemberName(() => this.CredentialSource)))
                {
                    if (this.CredentialSourceChanged != null)
                    {
                        this.CredentialSourceChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary> 
        /// Gets/sets AccountName
        /// </summary>
        public string AccountName
        {
            get
            {
                return this._fields.AccountName;
            }

            set
            {
                this.SetValue(ref this._fields.AccountName, value, Reflector.GetMemberName(() => this.AccountName));
            }
        }

        /// <summary> 
        /// Gets/sets OuterTunnelIdentity
        /// </summary>
        public CampusTunnelIdentity OuterTunnelIdentity
        {
            get
            {
                return this._fields.OuterTunnelIdentity;
            }

            set
            {
                // OuterTunnelFormat is derived from the identity, so its name accompanies any
                // identity change.
                this.SetValue(ref this._fields.OuterTunnelIdentity, value, Reflector.GetMemberName(() => this.OuterTunnelIdentity), Reflector.GetMemberName(() => this.OuterTunnelFormat));
            }
        }

        /// <summary> 
        /// Gets/sets OuterTunnelFormat
        /// </summary>
        public string OuterTunnelFormat
        {
            get
            {
                // With no identity there is no format, so the getter yields null.
                return this.OuterTunnelIdentity != null ? this.OuterTunnelIdentity.IdentityFormatValue : null;
            }

            set
            {
                // Without an identity the assignment is dropped and no change is reported.
                if (this.OuterTunnelIdentity != null)
                {
                    // This writes into the identity object itself. If that object is shared with
                    // another instance, as after CopyFrom, the other instance sees the new format
                    // too.
                    this.OuterTunnelIdentity.IdentityFormatValue = value;
                    // Reported on every assignment, even when the format is unchanged, because
                    // nothing here compares the old and new values.
                    this.OnPropertyChanged(Reflector.GetMemberName(() => this.OuterTunnelFormat));
                }
            }
        }

        /// <summary> 
        /// Gets/sets InnerTunnelIdentity
        /// </summary>
        public CampusTunnelIdentity InnerTunnelIdentity
        {
            get
            {
                return this._fields.InnerTunnelIdentity;
            }

            set
            {
                // Same pairing as OuterTunnelIdentity: the derived InnerTunnelFormat is named
                // alongside.
                this.SetValue(ref this._fields.InnerTunnelIdentity, value, Reflector.GetMemberName(() => this.InnerTunnelIdentity), Reflector.GetMemberName(() => this.InnerTunnelFormat));
            }
        }

        /// <summary> 
        /// Gets/sets InnerTunnelFormat
        /// </summary>
        public string InnerTunnelFormat
        {
            get
            {
                return this.InnerTunnelIdentity != null ? this.InnerTunnelIdentity.IdentityFormatValue : null;
            }

            set
            {
                if (this.InnerTunnelIdentity != null)
                {
                    this.InnerTunnelIdentity.IdentityFormatValue = value;
                    this.OnPropertyChanged(Reflector.GetMemberName(() => this.InnerTunnelFormat));
                }
            }
        }

        /// <summary>
        /// User certificate for Local PC location
        /// </summary>
        public CertInfo LocalUserCertificate
        {
            get
            {
                return this._fields.LocalUserCertificate;
            }

            set
            {
                // Only this property's name is passed. Whether it is required depends on
                // CertPhysicalLocation and AuthenticationMode, whose setters name it.
                this.SetValue(ref this._fields.LocalUserCertificate, value, Reflector.GetMemberName(() => this.LocalUserCertificate));
            }
        }

        /// <summary>
        /// User certificate for Smart Card location
        /// </summary>
        public CertInfo SmartCardUserCertificate
        {
            get
            {
                return this._fields.SmartCardUserCertificate;
            }

            set
            {
                this.SetValue(ref this._fields.SmartCardUserCertificate, value, Reflector.GetMemberName(() => this.SmartCardUserCertificate));
            }
        }

        /// <summary>
        /// Machine certificate
        /// </summary>
        public CertInfo MachineCertificate
        {
            get
            {
                return this._fields.MachineCertificate;
            }

            set
            {
                this.SetValue(ref this._fields.MachineCertificate, value, Reflector.GetMemberName(() => this.MachineCertificate));
            }
        }

        /// <summary> 
        /// Gets/sets ValidateServerNames
        /// </summary>
        public bool ValidateServerNames
        {
            get
            {
                return this._fields.ValidateServerNames;
            }

            set
            {
                // ServerNames is named because Validate_ServerNames requires it only while this
                // flag is true.
                this.SetValue(ref this._fields.ValidateServerNames, value, Reflector.GetMemberName(() => this.ValidateServerNames), Reflector.GetMemberName(() => this.ServerNames));
            }
        }

        /// <summary> 
        /// Gets/sets ServerNames
        /// </summary>
        public string ServerNames
        {
            get
            {
                return this._fields.ServerNames;
            }

            set
            {
                this.SetValue(ref this._fields.ServerNames, value, Reflector.GetMemberName(() => this.ServerNames));
            }
        }

        /// <summary> 
        /// Gets/sets PACUsage
        /// </summary>
        public PACUsage PACUsage
        {
            get
            {
                return this._fields.PACUsage;
            }

            set
            {
                // Starts as a new PACUsage from the field initializer rather than null.
                this.SetValue(ref this._fields.PACUsage, value, Reflector.GetMemberName(() => this.PACUsage));
            }
        }

        /// <summary>
        /// Gets/sets NamesInUse
        /// </summary>
        public HashSet<string> NamesInUse
        {
            // Set only by code inside the assembly. ValidateName treats a null set as no names
            // taken.
            get;
            internal set;
        }

        /// <summary>
        /// Handles TrustedCAList CollectionChanged event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private void OnTrustedCAListChanged(object sender, EventArgs e)
        {
            // Raised for every edit to the attached collection, so collection edits surface under
            // the same property name that the TrustedCAList validator is registered for.
            this.OnPropertyChanged(Reflector.GetMemberName(() => this.TrustedCAList));
        }

        /// <summary>
        /// Sets certs
        /// </summary>
        /// <param name="availableTrustedCAList">availableTrustedCAList</param>
        public void SetCerts(List<CertificationAuthority> availableTrustedCAList, int localUserCertCount, int smartCardCertCount, int machineCertCount)
        {
            // The counts are stored first; the certificate validators read these fields when they
            // next run, not during this call.
            this._localUserCertificateCount = localUserCertCount;
            this._smartCardUserCertificateCount = smartCardCertCount;
            this._machineCertificateCount = machineCertCount;

            // replace an empty TrustedCAList with a new collection when validating the server certificate
            if (this.ValidateServerCertificate && this.TrustedCAList.Count == 0)
            {
                // Going through the setter moves the CollectionChanged handler onto the new,
                // equally empty collection.
                this.TrustedCAList = new ObservableCollection<CertificationAuthority>();
            }

            // remove certs that are no longer available
            for (int i = this.TrustedCAList.Count - 1; i >= 0; --i)
            {
                // Walking from the end keeps the remaining indices valid after RemoveAt. Contains
                // uses CertificationAuthority equality, and each removal raises CollectionChanged
                // and so a TrustedCAList change. Example: list [A, B, C] with available [A, C]
                // removes B at index 1 and leaves [A, C].
                if (!availableTrustedCAList.Contains(this.TrustedCAList[i]))
                {
                    this.TrustedCAList.RemoveAt(i);
                }
            }
        } 

        /// <summary>
        /// Gets a copy of current instance
        /// </summary>
        /// <returns>Copied instance</returns>
        public override object Clone()
        {
            // The fresh instance starts with default fields and its own validators; CopyFrom then
            // overwrites the simple fields and the collection.
            CampusConMethod clone = new CampusConMethod();
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// Copies other instance to current instance
        /// </summary>
        /// <param name="other">Reference to other instance</param>
        public void CopyFrom(CampusConMethod other)
        {
            // One struct assignment copies every SimpleFields value. Reference-typed members such
            // as tunnel identities and certificates become shared with other, not duplicated.
            this._fields = other._fields;
            // The CA list becomes a new collection holding the same items, assigned through the
            // setter so the handler follows. Certificate counts, RefCount and NamesInUse are not
            // copied.
            this.TrustedCAList = new ObservableCollection<CertificationAuthority>(other.TrustedCAList);

            // Base class state is copied last, after this class's own fields.
            base.CopyFrom(other);
        }

        /// <summary>
        /// Initializes validation rules
        /// </summary>
        private void InitValidation()
        {
            // Name
            this.SetPropertyValidator(this.ValidateName, Reflector.GetMemberName(() => this.Name));

            // AuthProtocol
            this.SetPropertyValidator(this.ValidateAuthProtocol, Reflector.GetMemberName(() => this.AuthProtocol));

            // AccountName
            this.SetPropertyValidator(o => this.ValidateAccountName(this.AccountName, this.InnerTunnelIdentity, EnumCampusAuthProtocolFields.InnerTunnelIdentity), Reflector.GetMemberName(() => this.AccountName));

            // OuterTunnelIdentity
            this.SetPropertyValidator(o => this.ValidateTunnelIdentity(this.OuterTunnelIdentity, EnumCampusAuthProtocolFields.OuterTunnelIdentity), Reflector.GetMemberName(() => this.OuterTunnelIdentity));

            // InnerTunnelIdentity
            this.SetPropertyValidator(o => this.ValidateTunnelIdentity(this.InnerTunnelIdentity, EnumCampusAuthProtocolFields.InnerTunnelIdentity), Reflector.GetMemberName(() => this.InnerTunnelIdentity));

            // OuterTunnelFormat
            this.SetPropertyValidator(o => this.ValidateLoginFormat(this.OuterTunnelFormat, this.OuterTunnelIdentity, EnumCampusAuthProtocolFields.OuterTunnelIdentity), Reflector.GetMemberName(() => this.OuterTunnelFormat));

            // InnerTunnelFormat
            this.SetPropertyValidator(o => this.ValidateLoginFormat(this.InnerTunnelFormat, this.InnerTunnelIdentity, EnumCampusAuthProtocolFields.InnerTunnelIdentity), Reflector.GetMemberName(() => this.InnerTunnelFormat));

            // LocalUserCertificate
            this.SetPropertyValidator(o => this.ValidateUserCertificate(this.LocalUserCertificate, this._localUserCertificateCount, "SmartCard", "Machine", EnumCampusAuthProtocolFields.UserCertificate), Reflector.GetMemberName(() => this.LocalUserCertificate));

            // SmartCardUserCertificate
            this.SetPropertyValidator(o => this.ValidateUserCertificate(this.SmartCardUserCertificate, this._smartCardUserCertificateCount, "Local", "Machine", EnumCampusAuthProtocolFields.UserCertificate), Reflector.GetMemberName(() => this.SmartCardUserCertificate));

            // MachineCertificate
            this.SetPropertyValidator(o => this.ValidateMachineCertificate(this.MachineCertificate, this._machineCertificateCount, "User", EnumCampusAuthProtocolFields.UserCertificate), Reflector.GetMemberName(() => this.MachineCertificate));

            // TrustedCAList
            this.SetPropertyValidator(this.ValidateTrustedCAList, Reflector.GetMemberName(() => this.TrustedCAList), Reflector.GetMemberName(() => this.ValidateServerCertificate));

            // ServerNames
            this.SetPropertyValidator(this.Validate_ServerNames, Reflector.GetMemberName(() => this.ServerNames), Reflector.GetMemberName(() => this.ValidateServerNames));
        }

        /// <summary>
        /// Validates name
        /// </summary>
        /// <param name="propertyName">Name of the property that is being validated</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string ValidateName(string propertyName)
        {
            // An empty name is reported before the duplicate check, so a name that is both empty
            // and listed gives NAME_EMPTY.
            if (string.IsNullOrEmpty(this.Name))
            {
                this.Error = CampusConMethod.NAME_EMPTY;
            }
            else if (this.NamesInUse != null && this.NamesInUse.Contains(this.Name))
            {
                // Membership uses the set's own comparer, so case handling depends on how
                // NamesInUse was built.
                this.Error = CampusConMethod.CONNECTION_METHOD_ALREADY_DEFINED;
            }

            return this.Error;
        }

        /// <summary>
        /// Validates protocol
        /// </summary>
        /// <param name="propertyName">Name of the property that is being validated</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string ValidateAuthProtocol(string propertyName)
        {
            // A protocol object whose Name is null or empty counts as no protocol.
            if (this.AuthProtocol == null || string.IsNullOrEmpty(this.AuthProtocol.Name))
            {
                this.Error = CampusConMethod.PROTOCOL_EMPTY;
            }

            return this.Error;
        }

        /// <summary>
        /// Validates Outer or inner tunnel identity
        /// </summary>
        /// <param name="tunnelIdentity">The tunnel identity</param>
        /// <param name="fields">EnumCampusAuthProtocolFields</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string ValidateTunnelIdentity(CampusTunnelIdentity tunnelIdentity, EnumCampusAuthProtocolFields fields)
        {
            // The identity is required only when the protocol's AuthFields include the matching
            // flag. With no protocol, HasAuthFields is false and nothing is reported.
            if (this.HasAuthFields(fields) && tunnelIdentity == null)
            {
                this.Error = CampusConMethod.TUNNELID_EMPTY;
            }

            return this.Error;
        }

        /// <summary>
        /// Validates Outer or inner login format
        /// </summary>
        /// <param name="loginFormat">The user login format</param>
        /// <param name="tunnelIdentity">The tunnel identity</param>
        /// <param name="fields">EnumCampusAuthProtocolFields</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string ValidateLoginFormat(string loginFormat, CampusTunnelIdentity tunnelIdentity, EnumCampusAuthProtocolFields fields)
        {
            // Runs only when the protocol uses this tunnel and an identity is selected; a missing
            // identity is left to ValidateTunnelIdentity.
            if (this.HasAuthFields(fields) && tunnelIdentity != null)
            { 
                // Only the "UserSpecified" identity carries a free-form format; any other name
                // falls through with no checks.
                switch (tunnelIdentity.Name)
                {
                    case "UserSpecified":
                        // the format field should not be empty
                        if (string.IsNullOrEmpty(loginFormat))
                        {
                            this.Error = CampusConMethod.LOGINFORMAT_EMPTY;
                        }
                        else if (tunnelIdentity.UnsupportedChars != null && loginFormat.IndexOfAny(tunnelIdentity.UnsupportedChars.ToCharArray()) >= 0)
                        {
                            // A single character from UnsupportedChars anywhere in the format is
                            // enough to reject it.
                            this.Error = CampusConMethod.INVALID_CHARS;
                        }
                        else
                        {
                            // check with UnsupportedIndependentChars
                            bool unsupportedFound = true;
                            // unsupportedFound starts true and is cleared by the first character
                            // outside UnsupportedIndependentChars, so the format is rejected only
                            // when it is made up entirely of those characters. Example: with
                            // UnsupportedIndependentChars "@.", the format "@." is rejected while
                            // "u@." passes.
                            List<char> unsupportedList = null;
                            // A null set means there is no whole-format restriction, which the
                            // else branch below handles.
                            if (tunnelIdentity.UnsupportedIndependentChars != null)
                            { 
                                unsupportedList = new List<char>(tunnelIdentity.UnsupportedIndependentChars.ToCharArray());
                                foreach (var c in loginFormat)
                                {
                                    if (!unsupportedList.Contains(c))
                                    {
                                        unsupportedFound = false;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                unsupportedFound = false;
                            }

                            if (unsupportedFound)
                            {
                                this.Error = CampusConMethod.INVALID_CHARS;
                            }
                        }
                        break;
                }
            }

            return this.Error;
        }

        /// <summary>
        /// Validates account name
        /// </summary>
        /// <param name="accountName">The account name</param>
        /// <param name="tunnelIdentity">The tunnel identity</param>
        /// <param name="fields">EnumCampusAuthProtocolFields</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string ValidateAccountName(string accountName, CampusTunnelIdentity tunnelIdentity, EnumCampusAuthProtocolFields fields)
        {
            // An account name is demanded only for the inner tunnel, only when an identity is set,
            // and, per the switch, only when that identity is named "Account".
            if (this.HasAuthFields(fields) && tunnelIdentity != null && string.IsNullOrEmpty(accountName))
            {
                switch (tunnelIdentity.Name)
                {
                    case "Account": 
                        this.Error = CampusConMethod.ACCOUNTNAME_EMPTY;
                        break;
                }
            }

            return this.Error;
        }

        /// <summary>
        /// Validates user cert
        /// </summary>
        /// <param name="certificate">user Cert</param>
        /// <param name="certificateCount">cert count</param>
        /// <param name="locationToIgnore">location to ignore</param>
        /// <param name="authModeToIgnore">auth mode to ignore</param>
        /// <param name="fields">field to examine</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string ValidateUserCertificate(CertInfo certificate, int certificateCount, string locationToIgnore, string authModeToIgnore, EnumCampusAuthProtocolFields fields)
        {
            if (this.HasAuthFields(fields))
            {
                // The check is skipped when the location or the auth mode matches the value to
                // ignore, compared ignoring case. Example for LocalUserCertificate: location
                // "smartcard" skips it, while location "Local", mode "User" and a count of 0 give
                // NO_CERTS_INSTALLED.
                if (!locationToIgnore.Equals(this.CertPhysicalLocation, StringComparison.OrdinalIgnoreCase) &&
                     !authModeToIgnore.Equals(this.AuthenticationMode, StringComparison.OrdinalIgnoreCase) /* NOTE: default empty string match any auth */)
                {
                    // A count of zero is reported before the chosen certificate is examined, so
                    // NO_CERTS_INSTALLED takes precedence over CERTIFICATE_EMPTY.
                    if (certificateCount <= 0)
                    {
                        this.Error = CampusConMethod.NO_CERTS_INSTALLED;
                    }
                    else if (certificate == null || (string.IsNullOrEmpty(certificate.IssuedTo) && string.IsNullOrEmpty(certificate.SubjectAlternativeName)))
                    {
                        this.Error = CampusConMethod.CERTIFICATE_EMPTY;
                    }
                }
            }

            return this.Error;
        }

        /// <summary>
        /// Validates machine cert
        /// </summary>
        /// <param name="certificate">the machine cert info</param>
        /// <param name="certificateCount">cert count</param>
        /// <param name="authModeToIgnore">auth mode to ignore</param>
        /// <param name="fields">field to examine</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string ValidateMachineCertificate(CertInfo certificate, int certificateCount, string authModeToIgnore, EnumCampusAuthProtocolFields fields)
        {
            if (this.HasAuthFields(fields))
            {
                // Machine certificates have no location to ignore; only the mode "User", as passed
                // at registration, exempts them.
                if (!authModeToIgnore.Equals(this.AuthenticationMode, StringComparison.OrdinalIgnoreCase) /* NOTE: default empty string match any auth */)
                {
                    if (certificateCount <= 0)
                    {
                        this.Error = CampusConMethod.NO_CERTS_INSTALLED;
                    }
                    else if (certificate == null || (string.IsNullOrEmpty(certificate.IssuedTo) && string.IsNullOrEmpty(certificate.SubjectAlternativeName)))
                    {
                        this.Error = CampusConMethod.CERTIFICATE_EMPTY;
                    }
                }
            }

            return this.Error;
        }

        /// <summary>
        /// Validates TrustedCAList
        /// </summary>
        /// <param name="propertyName">Name of the property that is being validated</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string ValidateTrustedCAList(string propertyName)
        {
            // All four conditions must hold. With the default TrustAnyCA of true, an empty list is
            // never reported until TrustAnyCA is cleared.
            if (this.HasAuthFields(EnumCampusAuthProtocolFields.OuterTunnelIdentity) && this.ValidateServerCertificate && this.TrustedCAList.Count == 0 && !this.TrustAnyCA)
            {
                this.Error = CampusConMethod.TRUSTEDCA_EMPTY;
            }

            return this.Error;
        }

        /// <summary>
        /// Validates ServerNames
        /// </summary>
        /// <param name="propertyName">Name of the property that is being validated</param>
        /// <returns>Error string if any, null otherwise</returns>
        private string Validate_ServerNames(string propertyName)
        {
            // Requires both server-certificate and server-name validation to be on.
            // ValidateServerNames defaults to false, so a new instance passes.
            if (this.HasAuthFields(EnumCampusAuthProtocolFields.OuterTunnelIdentity) && this.ValidateServerCertificate && this.ValidateServerNames && string.IsNullOrEmpty(this.ServerNames))
            {
                this.Error = CampusConMethod.SERVERNAMES_EMPTY;
            }

            return this.Error;
        }
        
        /// <summary>
        /// Does the calling instance have the specified fields?
        /// </summary>
        /// <param name="fields">EnumCampusAuthProtocolFields</param>
        /// <returns>Flag indicating fields check results</returns>
        private bool HasAuthFields(EnumCampusAuthProtocolFields fields)
        {
            // Every requested flag must be present: AuthFields ANDed with fields must give back
            // fields unchanged. Asking for two flags when only one is set therefore returns false.
            return this.AuthProtocol != null && (this.AuthProtocol.AuthFields & fields) == fields;
        }
    }
}
