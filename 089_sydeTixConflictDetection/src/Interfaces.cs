/*
 * Adapts platform services to the interfaces the conflict detector consumes. State reports go to
 * the ConflictState bus variable through the proxy. Engine access reprobes networks, toggles media
 * management and checks device initialization, creating a new manager for each call. Network lists
 * come from a NetworkUpdater snapshot, and each reprobe or media change refreshes that snapshot so
 * the detector sees the result.
 */
using System.Collections.Generic;
using ConflictDetection;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.ConnectivitySDK;
using sydeTix.DeviceSDK;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;

namespace sydeTix.ConflictDetection
{
    public delegate void OnNetworksUpdateDelegate();

    public class BusConflictStateReporting : IConflictStateReporting
    {
        readonly IAppLog _log;

        public BusConflictStateReporting(IAppLog log)
        {
            _log = log;
        }

        void IConflictStateReporting.UpdateState(ConflictState state)
        {
            ConflictDetectorEPCmdProxy.Instance.SetConflictState(state);
        }
    }

    public class EngineAccess : IEngineAccess
    {
        readonly IAppLog _log;
        readonly NetworkUpdater _networkUpdater;

        public EngineAccess(IAppLog log, OnNetworksUpdateDelegate onNetworksUpdate)
        {
            _log = log;
            _networkUpdater = new NetworkUpdater(_log, onNetworksUpdate);
        }

        void IEngineAccess.ReprobeNetwork(EnumMediaType media, string networkName)
        {
            _log.Info("ReprobeNetwork({0}, {1})", media, networkName);
            IConnectivityManager manager = new ConnectivityManager();
            manager.ReprobeNetwork(networkName, media);
            // Refresh takes a new snapshot on this thread and wakes the updater thread, which then
            // runs the change callback.
            _networkUpdater.Refresh();
        }

        void IEngineAccess.ManageMedia(EnumMediaType media, bool enable)
        {
            _log.Info("EnableMedia({0}, {1})", media, enable);
            IConnectivityManager manager = new ConnectivityManager();
            manager.SetMediaManagementEnabled(media, enable);
            // The refresh and the read-back happen one second after the change; the read-back
            // value is only logged.
            System.Threading.Thread.Sleep(1000);
            _networkUpdater.Refresh();
            bool isMediaManaged, reserved;
            manager.GetMediaManagementEnabled(media, out isMediaManaged, out reserved);
            _log.Info("Media {0} is {1}; AllowModify={2}", media, isMediaManaged, reserved);
        }

        bool IEngineAccess.IsMediaManaged(EnumMediaType media)
        {
            IDeviceManager deviceManager = new DeviceManager();
            return deviceManager.IsMediaInitialized(media);
        }

        List<CNetwork> IEngineAccess.GetNetworks()
        {
            // Returns the list object the updater holds at this moment, not a copy.
            return _networkUpdater.Networks;
        }
    }
}
