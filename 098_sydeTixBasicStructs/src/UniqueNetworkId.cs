/*
 * Immutable identity of a network on an adapter. Adapter, network name and media type are fixed in
 * the constructor and folded into a Key string, and equality, hashing and ToString all use that
 * Key alone.
 */
using System;
using System.Runtime.Serialization;

using sydeTix.Logger;
using sydeTix.Constants;

namespace sydeTix.BasicStructs
{
    [Serializable]
    [DataContract (Namespace = "http://sydeTix.MobilityService")]
	public class UniqueNetworkId : IEquatable<UniqueNetworkId>
	{
        [DataMember]
        public readonly AdapterId AdapterId;

        [DataMember]
        public readonly string NetworkName;

        [DataMember]
        public readonly EnumMediaType MediaType;

        [DataMember]
        public readonly string Key;

        public UniqueNetworkId (AdapterId adapterId, string networkName, EnumMediaType mediaType)
        {
            Logic.Assert (adapterId != null, "adapterId is null");
            Logic.Assert (networkName != null, "networkName is null");
            Logic.Assert (networkName != string.Empty, "networkName is empty");
            Logic.Assert (Enum.IsDefined (typeof (EnumMediaType), mediaType), "mediaType is invalid value");

            AdapterId = adapterId;
            NetworkName = networkName;
            MediaType = mediaType;

			// The adapter is written through its ToString, which is its native id text, so keys
			// compare adapter text, not Guids. Example: a network "Home" of media type M on
			// adapter A gives "M+Home+A"; a Virtual one skips the name and gives "Virtual+A", so
			// all virtual networks on one adapter share a key.
			Key = string.Format (mediaType == EnumMediaType.Virtual ? "{0}+{2}" : "{0}+{1}+{2}", mediaType, networkName, AdapterId);
        }

		public static bool operator ==(UniqueNetworkId left, UniqueNetworkId right)
		{
			if ((object)left != null) return left.Equals (right);
			return ReferenceEquals (right, null);
		}

		public static bool operator !=(UniqueNetworkId left, UniqueNetworkId right)
		{
			return ! (left == right);
		}

		public bool Equals (UniqueNetworkId other)
		{
		    return other != null && (ReferenceEquals(this, other) || Key == other.Key);
		}

		public override bool Equals (object obj)
		{
			return Equals (obj as UniqueNetworkId);
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode ();
		}

		public override string ToString ()
		{
			return Key;
		}
	}
}
