using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// Represents the proxy server addresses used for each protocol.
    /// </summary>
    public class ProtocolSpecificServers : BaseModel
    {
        #region Fields

        /// <summary>
        /// Every address starts non-null, which CopyFrom and ProxySetting.IsValidForm rely on when
        /// they dereference these.
        /// </summary>
        private ServerAddress _httpServer = new ServerAddress();
        private ServerAddress _httpsServer = new ServerAddress();
        private ServerAddress _ftpServer = new ServerAddress();
        private ServerAddress _socksServer = new ServerAddress();

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a proxy server address used for HTTP traffic.
        /// </summary>
        public ServerAddress HttpServer
        {
            get { return _httpServer; }
            set { SetValue(ref _httpServer, value, "HttpServer"); }
        }

        /// <summary>
        /// Gets or sets a proxy server address used for HTTPS traffic.
        /// </summary>
        public ServerAddress HttpsServer
        {
            get { return _httpsServer; }
            set { SetValue(ref _httpsServer, value, "HttpsServer"); }
        }

        /// <summary>
        /// Gets or sets a proxy server address used for FTP traffic.
        /// </summary>
        public ServerAddress FtpServer
        {
            get { return _ftpServer; }
            set { SetValue(ref _ftpServer, value, "FtpServer"); }
        }

        /// <summary>
        /// Gets or sets a proxy server address used for SOCKS traffic.
        /// </summary>
        public ServerAddress SocksServer
        {
            get { return _socksServer; }
            set { SetValue(ref _socksServer, value, "SocksServer"); }
        }
        #endregion

        #region Methods

        /// <inheritdoc />
        public override object Clone()
        {
            var clone = new ProtocolSpecificServers();
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// Sets values from another ProtocolSpecificServers.
        /// </summary>
        /// <param name="other">Another ProtocolSpecificServers to copy values from.</param>
        public void CopyFrom(ProtocolSpecificServers other)
        {
            // Each address is cloned and assigned through its setter, so change notifications are
            // raised and the copy shares no address with the source.
            HttpServer = (ServerAddress)other.HttpServer.Clone();
            HttpsServer = (ServerAddress)other.HttpsServer.Clone();
            FtpServer = (ServerAddress)other.FtpServer.Clone();
            SocksServer = (ServerAddress)other.SocksServer.Clone();
            base.CopyFrom(other);
        }
        #endregion
    }
}
