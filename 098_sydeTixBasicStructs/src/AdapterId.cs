/*
 * Identifies a network adapter by a Guid, whether its native id is GUID text or any other string;
 * other strings are hashed into a stable Guid by GuidUtils. Two process-wide caches, each guarded
 * by a lock, keep the first instance built per string or per Guid, and the implicit conversions
 * return those instances. Every equality path converts to AdapterId and compares only the Guid,
 * including comparisons with strings and Guids.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Text;

namespace sydeTix.BasicStructs
{
	[Serializable]
	[DataContract(Namespace = "http://sydeTix.MobilityService")]
	public class AdapterId: IEquatable<AdapterId>, IEquatable<string>, IEquatable<Guid>
	{
		/// <summary>
		/// Keyed by native id text, and only the first instance for a string is stored, never
		/// replaced; a null key makes the dictionary lookup throw ArgumentNullException.
		/// </summary>
		private static readonly Dictionary<string, AdapterId> _adapterIdStringCache = new Dictionary<string, AdapterId>();

		private static void SetInAdapterIdStringCache (string nativeId, AdapterId id)
		{
			lock (_adapterIdStringCache)
			{
				if (! _adapterIdStringCache.ContainsKey (nativeId))
				{
					_adapterIdStringCache [nativeId] = id;
				}
			}
		}

	    private static AdapterId GetFromAdapterIdStringCache(string nativeId)
	    {
	        AdapterId id;
            lock (_adapterIdStringCache)
            {
                if (_adapterIdStringCache.TryGetValue(nativeId, out id))
                    return id;
            }
			return null;
	    }

		private static readonly Dictionary<Guid, AdapterId> _adapterIdGuidCache = new Dictionary<Guid, AdapterId>();

		private static void SetInAdapterIdGuidCache (Guid guid, AdapterId id)
		{
			lock (_adapterIdGuidCache)
			{
				if (! _adapterIdGuidCache.ContainsKey (guid))
				{
					_adapterIdGuidCache [guid] = id;
				}
			}
		}

		private static bool IsInAdapterIdGuidCache (Guid guid)
		{
			bool result;
			lock (_adapterIdGuidCache)
			{
				result = _adapterIdGuidCache.ContainsKey (guid);
			}

			return result;
		}

		private static AdapterId GetFromAdapterIdGuidCache (Guid guid)
		{
			AdapterId result;
			lock (_adapterIdGuidCache)
			{
				result = _adapterIdGuidCache.TryGetValue (guid, out result) ? result : null;
			}
			return result;
		}

		public AdapterId (string nativeId)
		{
            NativeId = nativeId;
			// A cached instance for the same text has already parsed or hashed it, so its results
			// are copied and caching is skipped.
			AdapterId cachedId = GetFromAdapterIdStringCache(nativeId);
			if (cachedId != null)
			{
				IsGuid = cachedId.IsGuid;
				Guid = cachedId.Guid;
				return;
			}
				
			// Example: text in 8-4-4-4-12 hex form parses directly and IsGuid becomes true; a name
			// such as "eth0" fails the parse, so Guid comes from its MD5 hash and IsGuid stays
			// false.
			IsGuid = GuidUtils.TryParse (nativeId, out Guid);

			if (! IsGuid)
			{
				Guid = GuidUtils.CreateGuid (nativeId);
			}

            SetInAdapterIdStringCache(nativeId, this);
		}


		public AdapterId (Guid guid)
		{
			IsGuid = true;
			Guid = guid;
			// NativeId becomes the Guid's default hyphenated text, and only the Guid cache is
			// filled, so the first string conversion of that text still builds its own instance.
			NativeId = guid.ToString ();
			if (! IsInAdapterIdGuidCache(guid))
			{
				SetInAdapterIdGuidCache (guid, this);
			}
		}

		[DataMember]
        public readonly string NativeId;

		[DataMember]
		public readonly Guid Guid;

		[DataMember]
		public readonly bool IsGuid;

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

		public static implicit operator AdapterId (string nativeId)
		{
		    return GetFromAdapterIdStringCache(nativeId) ?? new AdapterId(nativeId);
		}

		public static implicit operator AdapterId (Guid guid)
		{
			return GetFromAdapterIdGuidCache (guid) ?? new AdapterId (guid);
		}

		public static bool operator ==(AdapterId left, AdapterId right)
		{
			if ((object)left != null) return left.Equals(right);
			return ReferenceEquals(right, null);
		}

		public static bool operator !=(AdapterId left, AdapterId right)
		{
			return ! (left == right);
		}


        public override string ToString()
		{
			return NativeId;
		}

        public bool Equals(AdapterId other)
        {
            // This test re-enters operator ==, which calls other.Equals(null); inside that call
            // both sides are null, so ReferenceEquals ends the recursion after one level.
            if (other != null)
            {
                if (ReferenceEquals(this, other))
                    return true;

                return Guid.Equals(other.Guid);
            }
            return false;
        }

		/// <summary>
		/// The string goes through the implicit conversion, so the same GUID written with or
		/// without braces, or in either case, matches this id.
		/// </summary>
		public bool Equals (string id)
		{
			return this.Equals ((AdapterId)id);
		}

		public bool Equals (Guid id)
		{
			return this.Equals ((AdapterId)id);
		}

		public override bool Equals(object obj)
		{
			if (obj is AdapterId) return Equals((AdapterId)obj);
			if (obj is string) return Equals((string)obj);
            if (obj is Guid) return Equals((Guid)obj);

            return false;
		}
	}

    public class GuidUtils
    {
        private static Regex isGuid = new Regex(@"^(\{){0,1}[0-9a-fA-F]{8}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{4}\-[0-9a-fA-F]{12}(\}){0,1}$", RegexOptions.Compiled);
		
		/// <summary>
		/// Hashes the string's bytes with MD5; the 16-byte digest is exactly what the Guid
		/// constructor takes, so the same text always maps to the same Guid.
		/// </summary>
		public static Guid CreateGuid(string str)
		{
			byte [] charArray = Encoding.Default.GetBytes(str);

			MD5 MD5Instance = new MD5CryptoServiceProvider();
			//is generating Hash Code
			byte [] hashBytes = MD5Instance.ComputeHash(charArray);
			
			//creating GUID according to the Hash Code bytes
			Guid secondguid = new Guid(hashBytes);

		    return secondguid;
		}

        [System.Diagnostics.DebuggerNonUserCode]
		public static bool TryParse (string str, out Guid guid)
		{
            bool result = false;
			guid = Guid.Empty;
			try
			{
			    // The regex check keeps ordinary names away from the throwing Guid constructor.
			    // Input that passes the regex but is rejected there, such as a single unmatched
			    // brace, reaches the catch and gives false with Guid.Empty.
			    if (! string.IsNullOrEmpty(str) && isGuid.IsMatch(str))
			    {
			        guid = new Guid(str);
			        result = true;
			    }
			}
			catch
			{
				guid = Guid.Empty;
				result = false;
			}

            return result;
		}

        public static bool IsValidGuid(string str)
		{
			Guid guid;
			return TryParse (str, out guid);
		}
    }

}
