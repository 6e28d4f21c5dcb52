/*
 * Base class for the account attribute classes, giving every attribute Show, AllowModify,
 * DisplayText and Value.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CAttributeBase
    {
        #region Serializable Public Properties
        /// <summary>
        /// Show, AllowModify and DisplayText are virtual so subclasses can fix them, as
        /// CAuthFormatData does. Value is not virtual.
        /// </summary>
        [DataMember]
        public virtual bool Show { get; set; }

        [DataMember]
        public virtual bool AllowModify { get; set; }

        [DataMember]
        public virtual string DisplayText { get; set; }

        [DataMember]
        public string Value { get; set; }
        #endregion

    }
}
