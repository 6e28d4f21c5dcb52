/*
 * Stores one named client preference whose value may be any object.
 */
using System;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    [KnownType(typeof(EnumClientView))]
    public class CClientPreference
    {
        public CClientPreference() { }

        /// <summary>
        /// Stores both arguments as given, without checks.
        /// </summary>
        public CClientPreference(string preferenceName, object preferenceVal)
        {
            this.PreferenceName = preferenceName;
            this.PreferenceValue = preferenceVal;
        }

        [DataMember]
        public string PreferenceName { get; set; }
        
        /// <summary>
        /// Declared as object, so the serializer must know the runtime type. The KnownType on the
        /// class covers EnumClientView values.
        /// </summary>
        [DataMember]
        public object PreferenceValue { get; set; }
    }
}
