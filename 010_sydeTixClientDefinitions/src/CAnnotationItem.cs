/*
 * Holds one annotation entry: its EnumAnnotationType, text value, id and locale, serialized as a
 * data contract with the enum type registered through KnownType.
 */
using System;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    [KnownType(typeof(EnumAnnotationType))]
    public class CAnnotationItem
    {
        [DataMember]
        public EnumAnnotationType Type { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string AnnotationId { get; set; }

        [DataMember]
        public string LocaleID { get; set; }

        /// <summary>
        /// Returns Value directly, so an item without a value prints as null.
        /// </summary>
        public override string ToString()
        {
            return this.Value;
        }
    }
}
