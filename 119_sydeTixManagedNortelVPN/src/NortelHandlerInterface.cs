/*
 * Operations the wrapper calls on whichever client handler initialization picked.
 */
namespace sydeTix.ManagedNortelVPN
{
    public interface NortelHandlerInterface
    {
        int Connect();

        int Disconnect();

        string GetErrorString();

        string GetGatewaysList();

        string GetProcessName();
    }
}
