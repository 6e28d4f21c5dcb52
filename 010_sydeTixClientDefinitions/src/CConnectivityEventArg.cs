/*
 * Carries a connectivity change as a data contract: the active networks, the networks available at
 * that moment and when the change was seen, plus an id handed to the base event class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using sydeTix.Constants;
using sydeTix.BasicStructs;

namespace sydeTix.ClientDefinitions
{
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CConnectivityEventArg : CBaseEventArgs
    {
        /// <summary>
        /// Passes id to the base constructor and keeps availableNetworks as the caller's own list
        /// reference, so later edits to that list show through.
        /// </summary>
        public CConnectivityEventArg(ActiveNetworks activeNetworks,
            List<CNetwork> availableNetworks, DateTime timeStamp, int id)
            : base(id)
        {
            this.ActiveNetworks = activeNetworks;
            this.AvailableNetworks = availableNetworks;
            this.TimeStamp = timeStamp;
        }

        [DataMember]
        public ActiveNetworks ActiveNetworks
        {
            get;
            set;
        }

        [DataMember]
        public List<CNetwork> AvailableNetworks
        {
            get;
            set;
        }

        [DataMember]
        public DateTime TimeStamp
        {
            get;
            set;
        }
    }
}
