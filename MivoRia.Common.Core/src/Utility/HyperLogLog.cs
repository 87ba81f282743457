/*
 * Provides string hash functions and a HyperLogLog cardinality estimator that keeps one byte
 * register per bucket and estimates how many distinct hashes it has seen. The standard error picks
 * the register count and the bias constant, and every other member relies on that sizing. Callers
 * hash a key, feed the 32-bit value to Merge(uint), and read EstimatedCount; two sketches with
 * equal register counts can be combined with Merge(HyperLogLog). Binary and JSON writers store the
 * standard error before the registers, so readers can size the array before filling it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.Utility
{
    public static class HashUtility
    {
        /// <summary>
        /// Computes hash = hash * 33 + c for each UTF-16 char, starting from 5381; a null or empty
        /// key returns 0 instead of the seed, and overflow wraps silently.
        /// </summary>
        public static uint DJB2(string key)
        {
            uint hash = 0;
            if (!string.IsNullOrEmpty(key)) {
                hash = 5381;
                int len = key.Length;
                for (int i = 0; i < len; i++) {
                    hash = ((hash << 5) + hash) + key[i];
                }
            }
            return hash;
        }

        /// <summary>
        /// Same steps as DJB2 with 64-bit wraparound, so short keys match DJB2 until the value
        /// passes 32 bits.
        /// </summary>
        public static ulong DJB2_64(string key)
        {
            ulong hash = 0;
            if (!string.IsNullOrEmpty(key)) {
                hash = 5381;
                int len = key.Length;
                for (int i = 0; i < len; i++) {
                    hash = ((hash << 5) + hash) + key[i];
                }
            }
            return hash;
        }

        /// <summary>
        /// Each step equals hash * 65599 + c, since (h &lt;&lt; 6) + (h &lt;&lt; 16) - h is 65599h;
        /// it starts from 0, so null and empty keys both give 0.
        /// </summary>
        public static uint SDBM(string key)
        {
            uint hash = 0;
            if (!string.IsNullOrEmpty(key)) {
                int len = key.Length;
                for (int i = 0; i < len; i++) {
                    hash = key[i] + (hash << 6) + (hash << 16) - hash;
                }
            }
            return hash;
        }

        public static ulong SDBM_64(string key)
        {
            ulong hash = 0;
            if (!string.IsNullOrEmpty(key)) {
                int len = key.Length;
                for (int i = 0; i < len; i++) {
                    hash = key[i] + (hash << 6) + (hash << 16) - hash;
                }
            }
            return hash;
        }

        /// <summary>
        /// Mixes in each char with an add, a shift-add and an xor-shift, then runs three avalanche
        /// steps once at the end; null or empty input skips these and returns 0.
        /// </summary>
        public static uint Jenkins(string key)
        {
            uint hash = 0;
            if (!string.IsNullOrEmpty(key)) {
                int len = key.Length;
                for (int i = 0; i < len; i++) {
                    hash += key[i];
                    hash += (hash << 10);
                    hash ^= (hash >> 6);
                }
                hash += (hash << 3);
                hash ^= (hash >> 11);
                hash += (hash << 15);
            }
            return hash;
        }

        /// <summary>
        /// Same shifts as Jenkins on a ulong, so the bits differ from the 32-bit result once they
        /// pass bit 31.
        /// </summary>
        public static ulong Jenkins64(string key)
        {
            ulong hash = 0;
            if (!string.IsNullOrEmpty(key)) {
                int len = key.Length;
                for (int i = 0; i < len; i++) {
                    hash += key[i];
                    hash += (hash << 10);
                    hash ^= (hash >> 6);
                }
                hash += (hash << 3);
                hash ^= (hash >> 11);
                hash += (hash << 15);
            }
            return hash;
        }
    }

    /// <summary>
    /// HyperLogLog is a data structure that accurately approximates exceedingly large
    /// counts (10^9 with 2% error within 1.5kB structure).  It does this via probabilistic
    /// means instead of enumerating and deduplicating.
    /// 
    /// https://en.wikipedia.org/wiki/HyperLogLog
    /// http://research.google.com/pubs/pub40671.html
    /// </summary>
    public class HyperLogLog : BaseVersionedData, IEquatable<HyperLogLog>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
    {
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Randomize draws the version from this, so randomized sketches always carry the current
        /// version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeArrayValue = new RandomizeParameter(RandomizeArrayValueKey, byte.MinValue, byte.MaxValue);
        /// <summary>
        /// Byte range 1 to 30 is divided by 1000 in Randomize, giving a standard error from 0.001
        /// to 0.030.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStandardError = new RandomizeParameter(RandomizeStandardErrorKey, 1, 30);

        private static readonly ConfigParameterFloatLimits StandardErrorLimits = new ConfigParameterFloatLimits(0.01, 0.001, 0.5);

        public const string RandomizeVersionKey = "HyperLogLog.Version";
        public const string RandomizeArrayValueKey = "HyperLogLog.ArrayValue";
        public const string RandomizeStandardErrorKey = "HyperLogLog.StandardError";

        /// <summary>
        /// Equals 2^21, the register count produced by the smallest standard error of 0.001.
        /// </summary>
        private const uint MaxArraySize = 0x200000;

        /// <summary>
        /// Is 4294967296, the size of the 32-bit hash space, used for the large-range correction.
        /// </summary>
        public static readonly long Pow_2_32 = (long)Math.Pow(2, 32);

        private double _standardError;
        /// <summary>
        /// Holds one register per bucket, each storing the largest rank seen for that bucket.
        /// </summary>
        private byte[] _M;
        private double _alphaM;
        private uint _m;
        /// <summary>
        /// Is 32 minus the number of index bits; shifting a hash right by it leaves the bucket
        /// index.
        /// </summary>
        private byte _kComplement;

        public int Size { get { return _M.Length; } }

        public double StandardError
        {
            get { return _standardError; }
            // Recomputes the sizing only when the validated value changes or no array exists yet,
            // and the recompute allocates a zeroed array, so changing the error drops all counts.
            private set
            {
                double oldValue = _standardError;
                _standardError =  StandardErrorLimits.Validate(value);
                if (oldValue != _standardError || _M == null) {
                    UpdateViaStandardError();
                }
            }
        }

        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        public HyperLogLog() : this(StandardErrorLimits.Default)
        {
        }

        public HyperLogLog(double standardError)
        {
            StandardError = standardError;
        }

        /// <summary>
        /// Setting StandardError allocates a fresh array of the source's size before its registers
        /// are copied in.
        /// </summary>
        public HyperLogLog(HyperLogLog copyFrom) : base(copyFrom)
        {
            StandardError = copyFrom._standardError;

            Array.Copy(copyFrom._M, _M, _m);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        private static double Log2(double x)
        {
            return Math.Log(x) / Math.Log(2);
        }

        // lowbias32 hash
        private static uint ScrambleNumber(uint hash)
        {
            // Mixes the input so that both the top index bits and the low rank bits depend on
            // every input bit.
            hash = ((hash >> 16) ^ hash) * 0x7feb352d;
            hash = ((hash >> 15) ^ hash) * 0x846ca68b;
            hash = (hash >> 16) ^ hash;

            return hash;
        }

        /// <summary>
        /// Field order must match Read: base data, standard error, then exactly _m register bytes
        /// and an end-of-record marker.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_standardError);
            for (uint i = 0; i < _m; ++i) {
                writer.Write(_M[i]);
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public void Write(out JsonObject w)
        {
            IDictionary<string, JsonObject> v = new Dictionary<string, JsonObject>();
            Write(v);
            w = new JsonObject(v);
        }

        private const string JsonKeyStandardError = "e";
        private const string JsonKeyData = "d";

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            WriteVersionWithKeyCasing(writer, false);
            writer[JsonKeyStandardError] = new JsonObject(_standardError);
            writer[JsonKeyData] = new JsonObject(_M);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Must come before the register loop because the setter sizes _M to _m; if the error
            // is unchanged the existing array is reused and overwritten.
            StandardError = reader.ReadDouble();
            for (uint i = 0; i < _m; ++i) {
                _M[i] = reader.ReadByte();
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Read(JsonObject r)
        {
            // Zeroes the registers first so a null or non-dictionary input leaves an empty sketch.
            Clear();
            if (r?.IsDictionary == true) {
                Read(r.DictionaryObject);
            }
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            ReadWithKeyCasing(reader, false);

            if (reader.TryGetValue(JsonKeyStandardError, out JsonObject obj)) {
                StandardError = obj.FloatObject;
            }

            // Register data may arrive as raw binary or as a hex string, and it replaces the array
            // sized by the standard error.
            if (reader.TryGetValue(JsonKeyData, out obj)) {
                if (obj.IsBinary) {
                    _M = obj.BinaryObject;
                }
                else if (obj.IsString) {
                    _M = StringUtility.ConvertHexStringToByteArray(obj.StringObject);
                }
            }
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter hw = new HtmlWriter();

            hw.TableKeyValueRecord("Error", _standardError.ToString("f3", CultureInfo.InvariantCulture));
            hw.TableKeyValueRecord("Estimated-Count", EstimatedCount());

            return hw.ToString();
        }

        public bool Equals(HyperLogLog other)
        {
            // Sketches of different sizes are unequal before any register is compared; the loop
            // stops at the first differing register.
            bool rBool = base.Equals(other) && _standardError.Equals(other._standardError) && _m.Equals(other._m);

            if (rBool) {
                for (uint i = 0; i < _m; ++i) {
                    rBool = _M[i] == other._M[i];
                    if (!rBool) {
                        break;
                    }
                }
            }

            return rBool;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Randomize(parameters, false);
        }

        /// <summary>
        /// Passing true keeps the current register count; otherwise the new error may resize and
        /// reallocate the array before it is filled.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters, bool leaveStandardErrorAlone)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            if (!leaveStandardErrorAlone) {
                StandardError = (double)RandomizeUtility.RandomByte(parameters, RandomizeStandardError) / 1000.0;
            }

            for (uint i = 0; i < _m; ++i) {
                _M[i] = RandomizeUtility.RandomByte(parameters, RandomizeArrayValue);
            }
        }

        /// <summary>
        /// With 16384 registers all zero, z is 16384 and the raw estimate is about 0.7213 * 16384,
        /// below 2.5 * 16384, so linear counting gives 16384 * ln(1) = 0.
        /// </summary>
        public long EstimatedCount()
        {
            double z = 0;
            // Sums 2^-register over all buckets, so buckets that saw rarer hashes add less.
            for (int i = 0; i < _m; ++i) {
                z += (1.0 / Math.Pow(2, (int)_M[i]));
            }

            double e = (z == 0 ? 0 : (_alphaM * _m * _m) / z); // Calculate the raw estimate.

            // Correct for low cardinalities using linear counting: https://en.wikipedia.org/wiki/Linear_counting
            if (e <= (2.5 * _m)) { // Get count of number of zero registers.
                int v = 0;
                for (int i = 0; i < _m; ++i) {
                    if (_M[i] == 0) {
                        ++v;
                    }
                    if (v > 0) {
                        e = _m * Math.Log((double)_m / v);
                    }
                }
            }
            else if (e > (1.0 / 30.0) * HyperLogLog.Pow_2_32) {
                e = -HyperLogLog.Pow_2_32 * Math.Log(1 - (e / HyperLogLog.Pow_2_32));
            }
            return (long)Math.Round(e, 0);
        }

        public void Merge(uint hash)
        {
            hash = ScrambleNumber(hash);
            // With the default error of 0.01, _kComplement is 18, so the top 14 bits pick one of
            // 16384 buckets.
            uint elementIndex = hash >> _kComplement;

            if (elementIndex < MaxArraySize) {
                // Keeps only the maximum, so merging the same hash twice changes nothing.
                _M[elementIndex] = Math.Max(_M[elementIndex], Rank(hash));
            }
        }

        public void Merge(HyperLogLog other)
        {
            // Runs only for sketches with equal register counts; otherwise the call leaves this
            // sketch unchanged.
            if (_m == other._m && !ReferenceEquals(this, other)) {
                for (int i = 0; i < _m; ++i) {
                    _M[i] = Math.Max(_M[i], other._M[i]);
                }
            }
        }

        public void Clear()
        {
            for (int i = 0; i < _m; ++i) {
                _M[i] = 0;
            }
        }

        /// <summary>
        /// Returns one plus the number of trailing zero bits, e.g. a hash ending in binary 1000
        /// gives 4; the cap of _kComplement + 1 keeps the count inside the non-index bits.
        /// </summary>
        private byte Rank(uint hash)
        {
            byte rank = 1;
            while (((hash & 1) == 0) && rank <= _kComplement) {
                hash >>= 1;
                ++rank;
            }
            return rank;
        }

        private void UpdateViaStandardError()
        {
            // For error 0.01, mHll is 104, its square 10816 has log2 of about 13.4, so k is 14 and
            // _m is 16384.
            double mHll = 1.04 / _standardError;
            byte k = (byte)Math.Ceiling(Log2(mHll * mHll));
            _kComplement = (byte)(32 - k);
            _m = (uint)Math.Min(MaxArraySize, Math.Pow(2, k));
            // Counts of 16, 32 and 64 use fixed constants; larger counts fall through to the
            // formula below.
            switch (_m) {
                case 16:
                    _alphaM = 0.673;
                    break;
                case 32:
                    _alphaM = 0.697;
                    break;
                case 64:
                    _alphaM = 0.709;
                    break;
                default:
                    // For 128 or more registers alpha follows the standard formula, using the
                    // register count.
                    _alphaM = 0.7213 / (1 + 1.079 / _m);
                    break;
            }
            _M = new byte[_m];
        }
    }
}
