/*
 * Start and stop contract for a network service; Stop takes an isStoppingService flag.
 */
using System;
using sydeTix.BasicStructs;
using sydeTix.Logger;

namespace sydeTix.NetworkServices
{
    public interface INetworkService
    {
        void Start();
        void Stop(Boolean isStoppingService);
     }
}
