/*
 * Declares three callback signatures that return nothing and each take one event object: a
 * config-file update, client-update progress, or a service status.
 */
using System.ServiceModel;
using sydeTix.ClientDefinitions;

namespace sydeTix.ClientUtilitySDK
{
    public delegate void ConfigFileUpdatedDelegate(CConfigFileUpdatedEvent eventArg);

    public delegate void ClientUpdateProgressEventDelegate(CClientUpdateEventArg eventArg);

    public delegate void ServiceStatusEventDelegate(CNTServiceEvent eventArg);    
}
