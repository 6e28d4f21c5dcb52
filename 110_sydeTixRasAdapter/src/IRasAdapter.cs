using sydeTix.EngineDefinitions;

namespace sydeTix.RasAdapter
{
    /// <summary>
    /// A RAS link that dials a service and reports its state; DSLAdapter hands every call on to the
    /// RAS adapter that the factory built for the operating system.
    /// </summary>
    public interface IRasAdapter
    {
        bool Connect(IRasConnectParam connParam);
        bool Disconnect();
        bool IsConnected { get; }
        string ServiceName { get; set; }
        IAdapterStatistics GetConnectionStatistics();
    }

    /// <summary>
    /// What a dial needs: the service dialed and the credentials sent with it.
    /// </summary>
    public interface IRasConnectParam
    {
        string ServiceName { get; set; }
        string ConnectionString { get; set; }
        string UserId { get; set; }
        string Password { get; set; }
        string Domain { get; set; }
    }

    /// <summary>
    /// The RAS link's session-quality figures.
    /// </summary>
    public interface IRasSQMData
    {
        string RasVersion { get; }
        string PPPExtensions { get; }
        string SWCompression { get; }
        string BaudRate { get; }
        string POPType { get; }
        string AccessType { get; }
        string ServerIPAddress { get; }
        string ClientIPAddress { get; }
        int ConnectionFailureReasonCode { get; }
    }
}
