using System.Xml.Serialization;
using sydeTix.Constants;
namespace sydeTix.NetworkConnectionsProfiler
{
    public partial class OOKLAServer : AbstractServer,IServer
    {
    }
}
