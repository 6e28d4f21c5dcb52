using sydeTix.BasicStructs;
using sydeTix.Constants;
using System.Collections.Generic;

namespace sydeTix.NetworkConnectionsProfiler
{
    /// <summary>
    /// Use this cache to store corresponding adapter quality values over a period
    /// when we have poll backoff algorithm enabled. Corresponding adapter properties
    /// are sampled and stored on the most recent test and then we clear the list when the samples
    /// end to avoid data skew.   
    /// </summary>
    class QualitySampleCache
    {
        #region Constructors

        private const int DEFAULT_SAMPLE_SIZE = 2;

        #endregion

        #region Properties

        private static readonly QualitySampleCache _instance = new QualitySampleCache();

        public static QualitySampleCache Instance
        {
            get
            {
                return _instance;
            }
        }

        private readonly Dictionary<AdapterId, Queue<EnumConnectionQuality>> _cache =
                                        new Dictionary<AdapterId, Queue<EnumConnectionQuality>>();

        private int _sampleSize = DEFAULT_SAMPLE_SIZE;

        #endregion

        #region Constructors

        private QualitySampleCache(){}

        #endregion

        #region Methods

        /// <summary>
        /// The new limit applies to later Add calls and to the count check in GetAverageQualities.
        /// </summary>
        public void Initialize(int limit)
        {
            _sampleSize = limit;
        }

        public int Count()
        {
            return _cache.Count;
        }

        /// <summary>
        /// An adapter not yet in the cache gets a new entry on its first sample.
        /// Dequeue happens when the count has reached the limit, so a queue holds up to limit
        /// items.
        /// </summary>
        public void Add(AdapterId adaptId,
            EnumConnectionQuality quality)
        {
            if (!_cache.ContainsKey(adaptId))
            {
                _cache[adaptId] = new Queue<EnumConnectionQuality>();
            }

            if (_cache.ContainsKey(adaptId))
            {
                if (_cache[adaptId].Count > 0 && _cache[adaptId].Count >= _sampleSize)
                {
                    _cache[adaptId].Dequeue();
                }

                _cache[adaptId].Enqueue(quality);
            }
        }

        public void Delete(AdapterId adaptId)
        {
            if (_cache.ContainsKey(adaptId))
            {
                _cache.Remove(adaptId);
            }
        }

        public void ClearCache()
        {

            _cache.Clear();
        }

        /// <summary>
        /// Returns false as soon as any adapter lacks exactly _sampleSize samples; the partly
        /// filled dictionary is then not usable. On success the average uses integer division, e.g.
        /// qualities 3 and 4 with size 2 give 3, and the whole cache is then cleared.
        /// </summary>
        public bool GetAverageQualities(out Dictionary<AdapterId, int> averageQuality)
        {
            averageQuality = new Dictionary<AdapterId, int>();

            foreach (var pair in _cache)
            {
                if (_cache[pair.Key].Count != _sampleSize)
                    return false;

                var qualitySum = 0;

                foreach (var p in pair.Value)
                {
                    var qualInt = (int)p;
                    qualitySum += qualInt;
                }

                var averageQualityInt = qualitySum / _sampleSize;

                if (!averageQuality.ContainsKey(pair.Key))
                {
                    averageQuality.Add(pair.Key, averageQualityInt);
                }
            }

            ClearCache();

            return true;
        }

        #endregion
    }
}
