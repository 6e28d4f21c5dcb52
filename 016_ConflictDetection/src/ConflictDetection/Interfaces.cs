using System.Collections.Generic;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;

namespace ConflictDetection
{
    /// <summary>
    /// The events the detector reacts to; the plug-in, the demo and the harness raise them.
    /// </summary>
    public interface IConflictTriggers
    {
        void PingState();
        void OnServiceStart();
        void OnServiceStop();
        void OnWakeup();
        void OnUILaunch();
        void OnUIExit();
        void OnUIResolveRequest(string id);
        void OnUIRestoreRequest(string id);
        void OnPreconnect();
        void OnDisconnect();
        void OnNetworksUpdate();
    }

    /// <summary>
    /// The connection engine as the rules and actions see it.
    /// </summary>
    public interface IEngineAccess
    {
        void ReprobeNetwork(EnumMediaType media, string networkName);
        void ManageMedia(EnumMediaType media, bool enable);
        bool IsMediaManaged(EnumMediaType media);
        List<CNetwork> GetNetworks();
    }

    /// <summary>
    /// Runs what must run in the logged-on user's session.
    /// </summary>
    public interface IUserContext
    {
        bool StartProcess(string processName, string args);
    }

    public interface IUserInteraction
    {
        void Inform(string msg);
    }

}
