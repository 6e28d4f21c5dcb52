/*
 * Immutable description of one network: its name, media, connection state and owner, a CndName,
 * and flags for exclusive use, 802.1X and non-broadcast. All fields are set once in the
 * constructor. Equality compares all eight fields, which lets NetworkUpdater's SequenceEqual
 * detect a change in any of them. That includes a status flip from Disconnected to Connected under
 * the same name. The same networks listed in a different order also count as a change.
 */
using System;
using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace ConflictDetection.Shared
{
	public class NetworkInfo : IEquatable<NetworkInfo>
	{
                public readonly string Name;
                public readonly EnumMediaType Media;
                public readonly ConnectionState Status;
                public readonly string Owner;
                public readonly bool IsExclusive;
                public readonly string CndName;
                public readonly bool Is8021x;
                public readonly bool IsNonBroadcast;

                public NetworkInfo(
                        string name, 
                        EnumMediaType media, 
                        ConnectionState status, 
                        string owner, 
                        bool isExclusive,
                        string cndName, 
                        bool is8021x, 
                        bool isNonBroadcast)
                {
                        Name = name;
                        Media = media;
                        Status = status;
                        Owner = owner;
                        CndName = cndName;
                        IsExclusive = isExclusive;
                        Is8021x = is8021x;
                        IsNonBroadcast = isNonBroadcast;
                }

                public bool Equals(NetworkInfo other)
                {
                        return
                                Name == other.Name &&
                                Media == other.Media &&
                                Status == other.Status &&
                                Owner == other.Owner &&
                                IsExclusive == other.IsExclusive &&
                                CndName == other.CndName &&
                                Is8021x == other.Is8021x &&
                                IsNonBroadcast == other.IsNonBroadcast;
                }
	}
}
