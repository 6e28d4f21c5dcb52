/*
 * Declares the operations a mobility service exposes: connecting, disconnecting or cancelling a
 * given JunoNetwork, filling a network list, options, help, dialup and automatic connection. Every
 * member except UnInitialize returns bool.
 */
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using static iMobilityPulse.iPulseWrapper;

namespace iMobilityPulse
{
    public interface iMobilityService
    {
        void UnInitialize();
        bool Connect(JunoNetwork network);
        bool Disconnect(JunoNetwork network);
        bool Cancel(JunoNetwork network);
        bool GetAvailableNetworks(ref List<JunoNetwork> networkList);
        bool OnOptions();
        bool OnHelp();
        bool OnDialup();
        bool AutoConnect();
        bool ForceAutoConnect();
        bool AutoDisconnect();

    }
}
