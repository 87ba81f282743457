/*
 * Holds a cache entry's expiry time, last access time, ETag and hit count. Write and Read convert
 * these to and from a JsonObject dictionary under fixed keys. Equals compares the four fields, and
 * Randomize fills them using the default parameters below together with the caller's dictionary.
 * Read calls Clear first, so any key missing from the input leaves that field at its reset value.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.Har
{
    public class HarCache : IEquatable<HarCache>, IJsonReaderWriter, IRandomize
    {
        public const string RandomizeETagKey = "HarCache.ETag";
        public const string RandomizeExpiresKey = "HarCache.Expires";
        public const string RandomizeHitCountKey = "HarCache.HitCount";
        public const string RandomizeLastAccessKey = "HarCache.LastAccess";

        internal const string JsonKeyExpires = "expires";
        internal const string JsonKeyETag = "eTag";
        internal const string JsonKeyHitCount = "hitCount";
        internal const string JsonKeyLastAccess = "lastAccess";

        /// <summary>
        /// Default parameters handed to RandomizeUtility together with the caller's dictionary, one
        /// for each field; the public keys identify them.
        /// </summary>
        private static readonly RandomizeParameter RandomizeETag = new EnglishStringRandomizeParameter(
            RandomizeETagKey,
            RandomizeStringCase.Any,
            8,
            32);
        private static readonly RandomizeParameter RandomizeExpires = new RandomizeParameter(RandomizeExpiresKey, -100, 100);
        private static readonly RandomizeParameter RandomizeHitCount = new RandomizeParameter(RandomizeHitCountKey, 0, 4);
        private static readonly RandomizeParameter RandomizeLastAccess = new RandomizeParameter(RandomizeLastAccessKey, -100, 100);

        private DateTime _expires;
        private DateTime _lastAccess;
        private string _eTag;
        private int _hitCount;

        public string ETag
        {
            get => _eTag;
            set => _eTag = value;
        }

        public DateTime Expires
        {
            get => _expires;
            set => _expires = value;
        }

        public int HitCount
        {
            get => _hitCount;
            set => _hitCount = value;
        }

        public DateTime LastAccess
        {
            get => _lastAccess;
            set => _lastAccess = value;
        }

        public HarCache()
        {
        }

        public HarCache(DateTime expires, DateTime lastAccess, string eTag, int hitCount)
        {
            _expires = expires;
            _lastAccess = lastAccess;
            ETag = eTag;
            _hitCount = hitCount;
        }

        public void Write(out JsonObject writer)
        {
            var d = new Dictionary<string, JsonObject>(5);
            writer = new JsonObject(d);
            // The "o" round-trip format with invariant culture keeps fractional seconds and the
            // kind marker. Read parses these strings with AdjustToUniversal, so a value written
            // with an offset comes back converted to UTC.
            d[JsonKeyExpires] = new JsonObject(_expires.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
            d[JsonKeyLastAccess] = new JsonObject(_lastAccess.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
            // A null ETag is written as an empty string, so after a write and read it comes back
            // as empty rather than null.
            d[JsonKeyETag] = new JsonObject(_eTag ?? string.Empty);
            d[JsonKeyHitCount] = new JsonObject(_hitCount);
        }

        public virtual void Read(JsonObject reader)
        {
            // Resetting first keeps values from an earlier state from surviving when the JSON
            // lacks a key.
            Clear();

            var dict = reader.DictionaryObject;
            // If the reader is not a dictionary, the object is simply left in its cleared state.
            if (dict != null)
            {
                if (dict.TryGetValue(JsonKeyExpires, out var jsonExpires))
                {
                    // The TryParse result is ignored; on failure the out field is set to
                    // DateTime.MinValue, which matches the value Clear gives it.
                    DateTime.TryParse(jsonExpires.StringObject, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out _expires);
                }

                if (dict.TryGetValue(JsonKeyLastAccess, out var jsonLastAccess))
                {
                    DateTime.TryParse(jsonLastAccess.StringObject, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out _lastAccess);
                }

                if (dict.TryGetValue(JsonKeyETag, out var jsonETag))
                {
                    ETag = jsonETag.StringObject;
                }

                if (dict.TryGetValue(JsonKeyHitCount, out var jsonHitCount))
                {
                    _hitCount = (int)jsonHitCount.IntegerObject;
                }
            }
        }

        public bool Equals(HarCache other)
        {
            // Compares all four fields; DateTime.Equals compares ticks only, so two times with the
            // same ticks but different kinds are equal.
            var result = other != null
                && _expires.Equals(other._expires) && _lastAccess.Equals(other._lastAccess)
                && string.Equals(_eTag, other._eTag) && object.Equals(_hitCount, other._hitCount);

            return result;
        }

        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Each field is replaced, with no dependence on its previous value, so calling Clear
            // first is unnecessary.
            _expires = RandomizeUtility.RandomDateTime(parameters, RandomizeExpires);
            _lastAccess = RandomizeUtility.RandomDateTime(parameters, RandomizeLastAccess);
            ETag = RandomizeUtility.RandomString(parameters, RandomizeETag);
            _hitCount = RandomizeUtility.RandomInt(parameters, RandomizeHitCount);
        }

        public virtual void Clear()
        {
            // These values equal the defaults of a new HarCache(), so a cleared instance is Equal
            // to a freshly constructed one.
            _expires = DateTime.MinValue;
            _lastAccess = DateTime.MinValue;
            _eTag = null;
            _hitCount = 0;
        }
    }
}
