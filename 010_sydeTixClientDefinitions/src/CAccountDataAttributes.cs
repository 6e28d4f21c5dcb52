/*
 * Defines the per-field attribute classes used by CAccountData, each extending CAttributeBase with
 * Show, AllowModify, DisplayText and Value. Some add settings of their own, such as domain
 * choices, save switches and length bounds. The Save classes start their Value at "no", and
 * CAuthFormatData fixes its display members to constant results.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CDomainData : CAttributeBase
    {
        public CDomainData()
        {
            // DomainValues starts as an empty list rather than null, so callers can add to it at
            // once.
            DomainValues = new List<string>();
        }

        [DataMember]
        public List<string> DomainValues { get; set; }

        [DataMember]
        public bool HasDomain { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CPrefixData : CAttributeBase
    {
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CAuthFormatData : CAttributeBase
    {
        /// <summary>
        /// Value starts empty instead of null. Show, AllowModify and DisplayText below are
        /// overridden with fixed results and setters that drop what they are given, so assigning
        /// true to Show still reads back false.
        /// </summary>
        public CAuthFormatData()
        {
            Value = String.Empty;
        }

        /// <summary>
        /// Always false, whatever was assigned or deserialized, because the setter body is empty.
        /// </summary>
        public override bool Show
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        public override bool AllowModify
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        /// <summary>
        /// Always returns an empty string, and a DisplayText set by a caller is discarded.
        /// </summary>
        public override string DisplayText
        {
            get
            {
                return String.Empty;
            }

            set
            {
            }
        }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CUsernameData : CAttributeBase
    {
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CPasswordData : CAttributeBase
    {
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public bool EnableSave { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CSavePasswordData : CAttributeBase
    {
        /// <summary>
        /// Value defaults to the string "no", so a newly made save attribute reads as off until it
        /// is changed.
        /// </summary>
        public CSavePasswordData()
        {
            Value = "no";
        }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CPinData : CAttributeBase
    {
        [DataMember]
        public bool EnableSave { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CSavePinData : CAttributeBase
    {
        public CSavePinData()
        {
            // Same "no" default as CSavePasswordData.
            Value = "no";
        }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CTokenPinData : CAttributeBase
    {
        [DataMember]
        public bool EnableSave { get; set; }

        [DataMember]
        public int MinLength { get; set; }

        [DataMember]
        public int MaxLength { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CSaveTokenPinData : CAttributeBase
    {
        public CSaveTokenPinData()
        {
            // Same "no" default as the other Save attribute classes.
            Value = "no";
        }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CPasscodeData : CAttributeBase
    {
        /// <summary>
        /// Read-only and always false. IgnoreDataMember keeps it out of the data contract, so it is
        /// not sent and deserialization cannot set it.
        /// </summary>
        [IgnoreDataMember]
        public bool EnableSave
        {
            get
            {
                return false;
            }
        }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CTokenData : CAttributeBase
    {
        [DataMember]
        public bool EnableSave { get; set; }

        [DataMember]
        public string TokenAuthType { get; set; }

        [DataMember]
        public string TokenProvider { get; set; }

        [DataMember]
        public int MinLength { get; set; }

        [DataMember]
        public int MaxLength { get; set; }

        [DataMember]
        public string DataType { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CSaveTokenData : CAttributeBase
    {
        public CSaveTokenData()
        {
            // Same "no" default as the other Save attribute classes.
            Value = "no";
        }
    }
}
