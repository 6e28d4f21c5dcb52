/*
 * Reports the service status over WCF. Because of PerCall mode, each request gets a new
 * ServiceStatusService instance.
 */
using System.ServiceModel;
using sydeTix.ClientUtilityAPI;
using sydeTix.Constants;

namespace sydeTix.WCFServiceStatusService
{
    [ServiceContract(Namespace = "http://sydeTix.WCFServiceStatusService")]
    public interface IServiceStatusService
    {
        [OperationContract(IsOneWay = false)]
        EnumServiceStatus GetServiceStatus();
    }

    [ServiceBehavior(Name = "ServiceStatusService", Namespace = "http://sydeTix.WCFServiceStatusService",
        ConcurrencyMode = ConcurrencyMode.Reentrant, InstanceContextMode = InstanceContextMode.PerCall,
        UseSynchronizationContext = false)]
    public class ServiceStatusService : IServiceStatusService
    {
        public EnumServiceStatus GetServiceStatus()
        {
            // A fresh ClientUtility is created per request, and its GetServiceStatus result is
            // returned directly.
            ClientUtility clientUtilityAPI = new ClientUtility();
            return clientUtilityAPI.GetServiceStatus();
        }
    }
}
