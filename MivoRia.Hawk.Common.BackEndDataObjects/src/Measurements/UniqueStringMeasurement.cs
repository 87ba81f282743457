/*
 * Counts distinct strings by keeping them as the keys of a string-to-bool dictionary, so the
 * counter is the number of keys and assignments to the counter setters are dropped. Strings arrive
 * through Aggregate(string), by merging another instance, from Randomize, or by reading binary
 * data. The binary layout after the base record is a version byte, an Int32 key count, then each
 * key as a variable-length string. Values are not written, and every key that is read back gets
 * true. AggregateInto hands each stored key to a HyperLogLogMeasurement.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    // NEW_MEASUREMENT_CLASS

    public class UniqueStringMeasurement : Measurement, IEquatable<UniqueStringMeasurement>, IRandomize
    {
        public const byte CurrentVersionValueUniqueString = 1;
        private byte _versionUniqueString = CurrentVersionValueUniqueString;
        public byte VersionUniqueString
        {
            get
            {
                return _versionUniqueString;
            }
            private set
            {
                // Assigning through this setter runs the read-side version check, but the copy
                // constructor and the initializer set the field directly and skip it.
                _versionUniqueString = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueUniqueString);
            }
        }

        public const string ClassName = "UniqueStringMeasurement";
        /// <summary>
        /// Sets the initial capacity for the parameterless constructor and the minimum capacity for
        /// the two copying constructors.
        /// </summary>
        private const int DefaultDictionarySize = 101;

        public const string RandomizeVersionUniqueStringKey = "UniqueStringMeasurement.Version";
        private static readonly RandomizeParameter RandomizeVersionUniqueString =
            new RandomizeParameter(RandomizeVersionUniqueStringKey, CurrentVersionValueUniqueString);
        public const string RandomizeDictionaryCountKey = "UniqueStringMeasurement.DictionaryCount";
        private static readonly RandomizeParameter RandomizeDictionaryCount =
            new RandomizeParameter(RandomizeDictionaryCountKey, 0, 2);

        public const string RandomizeKeyKey = "UniqueStringMeasurement.Key";
        /// <summary>
        /// Keys are English strings with length bounds 8 and 12. A repeated draw collapses into one
        /// key, so the final count can be below the drawn count.
        /// </summary>
        private static readonly RandomizeParameter RandomizeKey =
            new EnglishStringRandomizeParameter(RandomizeKeyKey, 8, 12);

        /// <summary>
        /// Equals compares the values, but serialization drops them, so a false value becomes true
        /// after a write and read.
        /// </summary>
        private Dictionary<string, bool> _dictionary;

        public override long Counter
        {
            get
            {
                return _dictionary.Count;
            }
            set
            {
                // Ignore
            }
        }

        public override double CounterDouble
        {
            get
            {
                return (double)Counter;
            }
            set
            {
                // Ignore
            }
        }

        public override double? CounterNullable
        {
            get
            {
                // An empty set reports null rather than 0.
                if (0 >= _dictionary.Count)
                {
                    return null;
                }
                else
                {
                    return _dictionary.Count;
                }
            }
        }

        public override MeasurementClassType MeasurementClass
        {
            get
            {
                // NEW_MEASUREMENT_CLASS
                return MeasurementClassType.UniqueString;
            }
        }

        public UniqueStringMeasurement() : this(DefaultDictionarySize) { }

        public UniqueStringMeasurement(int capacity)
        {
            _dictionary = new Dictionary<string, bool>(capacity);
        }

        public UniqueStringMeasurement(IDictionary<string, bool> dictionary)
        {
            // Capacity is at least twice the source count plus one, e.g. 10 entries gives max(101,
            // 21) = 101 and 80 entries gives 161.
            _dictionary = new Dictionary<string, bool>(Math.Max(DefaultDictionarySize, 1 + 2 * dictionary.Count));
            foreach (var item in dictionary)
            {
                // The indexer assignment overwrites an existing key instead of throwing, as Add
                // would.
                _dictionary[item.Key] = item.Value;
            }
        }

        public UniqueStringMeasurement(UniqueStringMeasurement copyFrom) : base(copyFrom)
        {
            _versionUniqueString = copyFrom._versionUniqueString;
            _dictionary = new Dictionary<string, bool>(Math.Max(DefaultDictionarySize, 1 + 2 * (int)copyFrom.Counter));
            foreach (var item in copyFrom._dictionary)
            {
                _dictionary[item.Key] = item.Value;
            }
        }

        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> newParameters = Measurement.GetVersionParameters(version, parameters);
            // The base Measurement parameters are resolved first, then this class's version key is
            // applied on top.
            return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueUniqueString, RandomizeVersionUniqueStringKey);
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The field is passed by ref, so the writing check can update the stored version
            // before it is written.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionUniqueString, CurrentVersionValueUniqueString));
            int dictionaryCount = _dictionary.Count;
            writer.Write(dictionaryCount);
            // With zero keys only the count is written, and Read then skips the loop.
            if (0 < dictionaryCount)
            {
                foreach (string key in _dictionary.Keys)
                {
                    BinaryFileUtility.WriteVarString1(writer, key);
                }
            }
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Clearing first keeps keys from an earlier state out of the result. The reads must
            // follow the write order: base, version, count, keys.
            _dictionary.Clear();
            VersionUniqueString = reader.ReadByte();
            int dictionaryCount = reader.ReadInt32();
            if (0 < dictionaryCount)
            {
                // The same variable is the ref target on every pass and receives each string in
                // turn.
                string key = null;
                for (int i = 0; i < dictionaryCount; ++i)
                {
                    BinaryFileUtility.ReadVarString1(reader, ref key);
                    // If the data repeats a key, it collapses here, so Counter can end up below
                    // the stored count.
                    _dictionary[key] = true;
                }
            }
        }

        public override void Aggregate(IMeasurement measurement)
        {
            // A measurement of any other type is ignored without error.
            if (measurement is UniqueStringMeasurement mUniqueString)
            {
                foreach (var item in mUniqueString._dictionary)
                {
                    _dictionary[item.Key] = true;
                }
            }
        }

        public override void Clear()
        {
            _dictionary.Clear();
        }

        public override object Clone()
        {
            return new UniqueStringMeasurement(this);
        }

        public bool Equals(UniqueStringMeasurement other)
        {
            // Version and count must match first. Because keys are unique, finding each of the
            // other's keys here with an equal value is enough to prove the sets are equal.
            bool isEqual = (_versionUniqueString.Equals(other._versionUniqueString)) && (Counter.Equals(other.Counter));
            if (isEqual && (0 < Counter))
            {
                foreach (KeyValuePair<string, bool> item in other._dictionary)
                {
                    bool value;
                    isEqual = _dictionary.TryGetValue(item.Key, out value) && value.Equals(item.Value);
                    if (!isEqual)
                    {
                        break;
                    }
                }
            }
            return isEqual;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first makes the randomized keys replace the old ones instead of adding to
            // them.
            Clear();
            base.Randomize(parameters);
            VersionUniqueString = RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueString);
            int dictionaryCount = RandomizeUtility.RandomInt(parameters, RandomizeDictionaryCount);
            for (int i = 0; i < dictionaryCount; ++i)
            {
                _dictionary[RandomizeUtility.RandomString(parameters, RandomizeKey)] = true;
            }
        }

        public bool Contains(string key)
        {
            bool ignore;
            // Only the presence of the key matters, and the stored value is discarded.
            return _dictionary.TryGetValue(key, out ignore);
        }

        public void Aggregate(string key)
        {
            // Aggregating a key that is already present leaves Counter unchanged.
            _dictionary[key] = true;
        }

        public void AggregateInto(HyperLogLogMeasurement hyperLogLogMeasurement)
        {
            // Each distinct key is passed exactly once, whatever number of times it was aggregated
            // here.
            foreach (string key in _dictionary.Keys)
            {
                hyperLogLogMeasurement.Aggregate(key);
            }
        }
    }
}
