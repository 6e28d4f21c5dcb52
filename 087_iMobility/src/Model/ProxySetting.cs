using sydeTix.Constants;
using iMobility.Resources;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// Represents a configurable proxy setting.
    /// </summary>
    public class ProxySetting : BaseModel
    {
        /// <summary>
        /// This key is placed in Error when a proxy change is requested but no State is chosen.
        /// </summary>
        public const string NP_SELECT_PROXY_SETTING = "NP_SELECT_PROXY_SETTING";

        #region Fields

        private struct SimpleFields
        {
            public EnumProxyState? State;
            public bool BypassLocalAddresses;
            public bool ChangeProxySetting;
            public bool AutoDetect;
            public bool AutoConfigUrlSpecified;
            public string AutoConfigUrl;
            public bool UseSameServerForAllProtocols;
            public string Exceptions;
        }

        /// <summary>
        /// Defaults to one shared server for every protocol.
        /// </summary>
        private SimpleFields _fields = new SimpleFields { UseSameServerForAllProtocols = true };
        private ServerAddress _server = new ServerAddress();
        private ProtocolSpecificServers _protocolServers = new ProtocolSpecificServers();

        #endregion

        #region Constructor
        /// <summary />
        public ProxySetting()
        {
            InitValidation();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets value that indicates whether proxy state must change or not.
        /// </summary>
        /// <remarks>
        /// Generally when this property is changed, Applier must reset proxy state to the appropriate state.
        /// </remarks>
        public bool ChangeProxySetting
        {
            get { return _fields.ChangeProxySetting; }
            set 
            { 
                if (SetValue(ref _fields.ChangeProxySetting, value, "ChangeProxySetting"))
                {
                    // Turning the change off resets the state, the common server address and local
                    // bypass. Protocol-specific servers and the auto settings are kept.
                    if (!_fields.ChangeProxySetting)
                    {
                        State = null;
                        Server.Hostname = string.Empty ;
                        Server.Port = string.Empty;
                        BypassLocalAddresses = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the const specifies and defines specific proxy state.
        /// </summary>
        public EnumProxyState? State
        {
            get { return _fields.State; }
            set { SetValue(ref _fields.State, value, "State"); }
        }

        /// <summary>
        /// Gets or sets common protocol server address.
        /// </summary>
        public ServerAddress Server
        {
            get { return _server; }
            set { SetValue(ref _server, value, "Server"); }
        }

        /// <summary>
        /// Gets or sets value that indicates whether proxy should bypass local network addresses.
        /// </summary>
        public bool BypassLocalAddresses
        {
            get { return _fields.BypassLocalAddresses; }
            set { SetValue(ref _fields.BypassLocalAddresses, value, "BypassLocalAddresses"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether automatically detection of proxy is enabled.
        /// </summary>
        public bool AutoDetect
        {
            get { return _fields.AutoDetect; }
            set { SetValue(ref _fields.AutoDetect, value, "AutoDetect"); }
        }

        /// <summary>
        /// Gets or sets an auto configure Url value that represents administratively specified url connecting server.
        /// </summary>
        public string AutoConfigUrl
        {
            get { return _fields.AutoConfigUrl; }
            set { SetValue(ref _fields.AutoConfigUrl, value, "AutoConfigUrl"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether AutoConfigUrl is specified.
        /// </summary>
        public bool AutoConfigUrlSpecified
        {
            get { return _fields.AutoConfigUrlSpecified; }
            set { SetValue(ref _fields.AutoConfigUrlSpecified, value, "AutoConfigUrlSpecified"); }
        }

        /// <summary>
        /// Gets or sets a value indicating different servers will be used for each protocol or not.
        /// </summary>
        public bool UseSameServerForAllProtocols
        {
            get { return _fields.UseSameServerForAllProtocols; }
            set { SetValue(ref _fields.UseSameServerForAllProtocols, value, "UseSameServerForAllProtocols"); }
        }

        /// <summary>
        /// Gets or sets the protocol-specifc list of separate servers.
        /// </summary>
        public ProtocolSpecificServers ProtocolSpecificServers
        {
            get { return _protocolServers; }
            set { SetValue(ref _protocolServers, value, "ProtocolSpecificServers"); }
        }

        /// <summary>
        /// Gets or sets an optional string that defines one or more sites as exceptions to
        /// the proxy servers specified by sydeTix.
        /// </summary>
        public string Exceptions
        {
            get { return _fields.Exceptions; }
            set { SetValue(ref _fields.Exceptions, value, "Exceptions"); }
        }

        /// <inheritdoc />
        public override bool IsValidForm
        {
            get
            {
                // No state chosen falls back to the base form check.
                if (State == null)
                    return base.IsValidForm;
                // Only manual configuration needs a server. Either a complete HTTP host and port,
                // or a valid common server, satisfies it.
                return State != EnumProxyState.UseProxy
                    || (!string.IsNullOrEmpty(ProtocolSpecificServers.HttpServer.Hostname)
                        && !string.IsNullOrEmpty(ProtocolSpecificServers.HttpServer.Port))
                    || Server.IsValidForm;
            }
        }
        #endregion

        #region Methods

        private void InitValidation()
        {
            SetPropertyValidator(ValidateProxySetting, "State");
        }

        /// <inheritdoc />
        public override object Clone()
        {
            var clone = new ProxySetting();
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// Sets values from another ProxySetting.
        /// </summary>
        /// <param name="other">Another ProxySetting to copy values from.</param>
        public void CopyFrom(ProxySetting other)
        {
            // The struct copy covers all value fields. The servers are cloned separately so the
            // copy does not share them with the source.
            _fields = other._fields;
            Server = (ServerAddress) other.Server.Clone();
            ProtocolSpecificServers = (ProtocolSpecificServers) other.ProtocolSpecificServers.Clone();
            base.CopyFrom(other);
        }

        private string ValidateProxySetting(string propertyName)
        {
            if (ChangeProxySetting)
            {
                // Error is set only when a change is requested with no state, and it is not
                // cleared here.
                if(!State.HasValue)
                {
                    Error = NP_SELECT_PROXY_SETTING;
                }
            }
            return Error;
        }

        #endregion
    }
}
