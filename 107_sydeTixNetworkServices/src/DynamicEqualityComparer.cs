using System;
using System.Collections.Generic;

namespace sydeTix.NetworkServices
{
    /// <summary>
    /// Compares items by the key the given function picks from each, e.g. networks by name.
    /// </summary>
    internal sealed class DynamicEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, object> _key;

        public DynamicEqualityComparer(Func<T, object> key)
        {
            _key = key;
        }

        public bool Equals(T x, T y)
        {
            return object.Equals(_key(x), _key(y));
        }

        public int GetHashCode(T obj)
        {
            object key = _key(obj);
            return key == null ? 0 : key.GetHashCode();
        }
    }
}
