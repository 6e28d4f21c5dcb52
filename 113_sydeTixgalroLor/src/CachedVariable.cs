using System;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    public class CachedVariable<T>
    {
        private readonly Func<T> _getValueCallback;
        private readonly TimeSpan _updateInterval;
        private readonly object _lockObj = new object();
        private DateTime _lastUpdate = DateTime.MinValue;
        private T _value;

        /// <summary>
        /// The default refresh interval is 100 ms.
        /// </summary>
        public CachedVariable(Func<T> getValueCallback) : this(getValueCallback, TimeSpan.FromMilliseconds(100)) { }

        public CachedVariable(Func<T> getValueCallback, TimeSpan updateInterval)
        {
            _getValueCallback = getValueCallback;
            _updateInterval = updateInterval;
        }

        /// <summary>
        /// if value is staled:<para></para>
        /// callback is called to get the latest value.
        /// </summary>
        public T Value
        {
            get
            {
                //frequent variables access can be done cheaply. 
                var lastUpdate = _lastUpdate;
                // The comparison is strict, so with a zero interval nearly every read calls the
                // callback.
                if (DateTime.UtcNow - lastUpdate > _updateInterval)
                {
                    lock (_lockObj)
                    {
                        //check again due to race condition. but we cannot hold lock while calling another method. 
                        if (lastUpdate == _lastUpdate)
                        {
                            _value = _getValueCallback();
                            _lastUpdate = DateTime.UtcNow;
                        }
                    }
                }

                return _value;
            }
            set
            {
                lock (_lockObj)
                {
                    _value = value;
                    _lastUpdate = DateTime.UtcNow;
                }
            }
        }

        //An explicit way to refresh cache
        public void InvalidateCache()
        {
            // DateTime.MinValue makes the elapsed time exceed any interval, so the next read calls
            // the callback.
            _lastUpdate = DateTime.MinValue;
        }

    }
}
