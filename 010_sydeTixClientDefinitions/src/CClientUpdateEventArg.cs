/*
 * Describes a client update event that carries a notification code, a message and a progress
 * state.
 */
using System;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    [KnownType(typeof(EnumUpdateNotificationCode))]
    [KnownType(typeof(EnumUpdateProgressState))]
    public class CClientUpdateEventArg : CBaseEventArgs
    {
        [DataMember]
        public EnumUpdateNotificationCode UpdateNotificationCode { get; set; }

        [DataMember]
        public string NotificationMessage { get; set; }

        [DataMember]
        public EnumUpdateProgressState UpdateProgressState { get; set; }

        /// <summary>
        /// Name is the runtime type's name, for example "CClientUpdateEventArg". It is computed on
        /// each read and has no setter.
        /// </summary>
        [DataMember]
        public override string Name
        {
            get 
            {
                return this.GetType().Name; 
            }
        }

    }
}
