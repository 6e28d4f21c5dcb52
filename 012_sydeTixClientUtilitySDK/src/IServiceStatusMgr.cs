/*
 * Declares two ways to read the service status: a plain interface, and a WCF service contract
 * exposing the same single operation.
 */
using System.ServiceModel;

using sydeTix.Constants;

namespace sydeTix.ClientUtilitySDK
{
    public interface IServiceStatusMgr
    {
        /// <summary>
        /// Get the Service Status
        /// </summary>
        EnumServiceStatus GetServiceStatus();
    }

    [ServiceContract(Namespace = "http://sydeTix.WCFServiceStatusService",
                    ConfigurationName = "IServiceStatusService")]
    public interface IServiceStatusService
    {
        
        /// <summary>
        /// The Action and ReplyAction URIs must match the service's contract exactly, or WCF cannot
        /// route the message to this operation.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFServiceStatusService/IServiceStatusService/GetServiceStatus",
            ReplyAction = "http://sydeTix.WCFServiceStatusService/IServiceStatusService/GetServiceStatusResponse")]
        EnumServiceStatus GetServiceStatus();

    }

}
