namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.IO;
    /// <summary>
    /// The UniqueShortMeasurement class adds to the basic measurement, indicating the number of unique
    /// counts found in the metric collated by distinct dictionary key.
    /// </summary>
    public class UniqueShortMeasurement :
        Measurement,
        IEquatable<UniqueShortMeasurement>,
        IRandomize {
            #region Public Constants
            /// <summary>
            /// The value of the latest Unique Short Measurement version.
            /// </summary>
            public const byte CurrentVersionValueUniqueShort = 1;
            /// <summary>
            /// The class name for serialization.
            /// </summary>
            public const string ClassName = nameof(UniqueShortMeasurement);
            /// <summary>
            /// The key in the randomize parameters dictionary to test the version.
            /// </summary>
            public const string RandomizeVersionUniqueShortKey = ClassName + ".Version";
            /// <summary>
            /// The key in the randomize parameters dictionary to test the dictionary count.
            /// </summary>
            public const string RandomizeDictionaryCountKey = ClassName + ".DictionaryCount";
            /// <summary>
            /// The key in the randomize parameters dictionary to test the dictionary key.
            /// </summary>
            public const string RandomizeKeyKey = ClassName + ".Key";
            #endregion
            /// <summary>
            /// The version number of MeasurementUniqueShort.
            /// </summary>
            public byte VersionUniqueShort {
                get {
                    return _versionUniqueShort;
                }

                private set {
                    _versionUniqueShort = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueUniqueShort);
                }
            }
            #region Measurement Overrides
            /// <summary>
            /// The counter, also found in measurement baseclass.
            /// </summary>
            public override long Counter {
                get {
                    // The counter is the number of distinct keys. It is derived from the
                    // dictionary, never stored.
                    return _dictionary.Count;
                }

                // Writes are discarded, so callers cannot set a count that disagrees with the
                // keys.
                set { // Ignored; managed by aggregation.
                }
            }
            /// <summary>
            /// The counter, converted to double.
            /// </summary>
            public override double CounterDouble {
                get {
                    return Counter;
                }
                set { // Ignored; managed by aggregation.
                }
            }
            /// <summary>
            /// The counter, as a double.
            /// </summary>
            public override double? CounterNullable {
                get {
                    // An empty set yields null rather than 0.
                    return (0 < _dictionary.Count) ? ((double) _dictionary.Count) : (double?) null;
                }
            }
            #endregion
            #region IMeasurement Implementation
            /// <summary>
            /// Retuns the Measurement Class enum value.
            /// </summary>
            public override MeasurementClassType MeasurementClass => MeasurementClassType.UniqueShort;
            #endregion
            /// <summary>
            /// The version number of MeasurementShort.
            /// </summary>
            byte _versionUniqueShort = CurrentVersionValueUniqueShort;

            /// <summary>
            /// The default dictionary size.
            /// </summary>
            const int DefaultDictionarySize = 101;
            /// <summary>
            /// The dictionary of tags.
            /// </summary>
            Dictionary<short, bool> _dictionary;
            #region Constructor(s) & Related
            /// <summary>
            /// Initializes a new instance of the <see cref="UniqueShortMeasurement"/> class.
            /// </summary>
            public UniqueShortMeasurement()
                : this(DefaultDictionarySize) { }
            /// <summary>
            /// Initializes a new instance of the <see cref="UniqueShortMeasurement"/> class.
            /// </summary>
            /// <param name="capacity">the capacity of the dictionary.</param>
            public UniqueShortMeasurement(
                int capacity) {
                // Capacity only pre-sizes the dictionary and has no effect on behaviour.
                _dictionary = new Dictionary<short, bool>(capacity);
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="UniqueShortMeasurement"/> class.
            /// </summary>
            /// <param name="dictionary">the dictionary to replicate.</param>
            public UniqueShortMeasurement(
                IDictionary<short, bool> dictionary) {
                // Capacity is at least 101, or twice the source count plus one. For example, 80
                // entries give 161 and 20 entries give 101.
                _dictionary = new Dictionary<short, bool>(Math.Max(DefaultDictionarySize, 1 + (2 * dictionary.Count)));
                foreach (KeyValuePair<short, bool> kvp in dictionary) {
                    // The indexer is used instead of Add, so a repeated key overwrites its entry
                    // rather than throwing.
                    _dictionary[kvp.Key] = kvp.Value;
                }
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="UniqueShortMeasurement"/> class.
            /// </summary>
            /// <param name="copyFrom">the object to clone.</param>
            public UniqueShortMeasurement(
                UniqueShortMeasurement copyFrom) {
                _versionUniqueShort = copyFrom._versionUniqueShort;
                // Same sizing rule as the dictionary constructor, based on the source's
                // distinct-key count.
                _dictionary = new Dictionary<short, bool>(Math.Max(DefaultDictionarySize, 1 + (2 * (int) copyFrom.Counter)));
                foreach (KeyValuePair<short, bool> kvp in copyFrom._dictionary) {
                    _dictionary[kvp.Key] = kvp.Value;
                }
            }
            #endregion
            #region Static Methods
            /// <summary>
            /// Tests the version and returns the appropriate randomize parameters.
            /// </summary>
            /// <param name="version">the version number to test.</param>
            /// <param name="parameters">the original parameters.</param>
            /// <returns>the new parameters.</returns>
            public static IDictionary<string, RandomizeParameter> GetVersionParameters(
                byte version,
                IDictionary<string, RandomizeParameter> parameters) {
                // The base Measurement parameters are resolved first, then this class's version
                // key is applied on top.
                return RandomizeUtility.GetVersionParameters(version, Measurement.GetVersionParameters(version, parameters), CurrentVersionValueUniqueShort, RandomizeVersionUniqueShortKey);
            }
            #region Static Randomize
            /// <summary>
            /// The version specific randomize parameter.
            /// </summary>
            static readonly RandomizeParameter RandomizeVersionUniqueShort = new RandomizeParameter(RandomizeVersionUniqueShortKey, CurrentVersionValueUniqueShort);
            /// <summary>
            /// The dictionary count randomize parameter.
            /// </summary>
            static readonly RandomizeParameter RandomizeDictionaryCount = new RandomizeParameter(RandomizeDictionaryCountKey, (long)0, (long)2);
            /// <summary>
            /// The dictionary key randomize parameter.
            /// </summary>
            static readonly RandomizeParameter RandomizeKey = new RandomizeParameter(RandomizeKeyKey, (long)0, Int32.MaxValue);
            #endregion
            #endregion
            /// <summary>
            /// Writes the measurement to the writer.
            /// </summary>
            /// <param name="writer">the writer to write to.</param>
            public override void WriteNoEndOfRecord(
                BinaryWriter writer) {
                // Wire format: base fields, a version byte, an Int32 count, then count 2-byte
                // keys. The bool values are not written; every key reads back as true.
                base.WriteNoEndOfRecord(writer);
                writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionUniqueShort, CurrentVersionValueUniqueShort));
                int count = _dictionary.Count;
                writer.Write(count);
                // An empty set writes only the count 0.
                if (0 < count) {
                    foreach (KeyValuePair<short, bool> kvp in _dictionary) {
                        writer.Write(kvp.Key);
                    }
                }
            }
            /// <summary>
            /// Reads the measurement from the reader.
            /// </summary>
            /// <param name="reader">the reader to read from.</param>
            public override void ReadNoEndOfRecord(
                BinaryReader reader) {
                base.ReadNoEndOfRecord(reader);
                // Cleared before reading, so the result holds only the keys from the stream.
                _dictionary.Clear();
                // The property setter validates the version byte that was read.
                VersionUniqueShort = reader.ReadByte();
                int count = reader.ReadInt32();
                // A zero or negative count reads no keys.
                if (0 < count) {
                    for (int i = 0; i < count; i++) {
                        // Duplicate keys in the stream collapse, so Counter can end up below the
                        // count that was read.
                        _dictionary[reader.ReadInt16()] = true;
                    }
                }
            }
            /// <summary>
            /// Aggregate the supplied measurement into this one. Ignores the extended version. 
            /// Handles the configuration, counter and dictionary. Static fields will not be replaced.
            /// </summary>
            /// <param name="measurement">the measurement to aggregate in.</param>
            public override void Aggregate(
                IMeasurement measurement) {
                // Only another UniqueShortMeasurement is merged, as a union of keys. The base
                // Aggregate is not called and other types are ignored.
                if (measurement is UniqueShortMeasurement other) {
                    foreach (KeyValuePair<short, bool> kvp in other._dictionary) {
                        _dictionary[kvp.Key] = true;
                    }
                }
            }
            /// <summary>
            /// Clears the dictionary.
            /// </summary>
            public override void Clear() {
                _dictionary.Clear();
            }
            /// <summary>
            /// Clones this measurement
            /// </summary>
            /// <returns>the clone.</returns>
            public override object Clone() {
                return new UniqueShortMeasurement(this);
            }
            #region IEqualable<UniqueShortMeasurement> Implementation
            /// <summary>
            /// Returns true if the measurement are equal.
            /// </summary>
            /// <param name="other">the measurement to test against.</param>
            /// <returns>true if this measurement is equal.</returns>
            public bool Equals(
                UniqueShortMeasurement other) {
                // Equal counts, plus every key of other being present here with the same value,
                // together imply identical key sets.
                bool result = _versionUniqueShort.Equals(other._versionUniqueShort) &&
                     Counter.Equals(other.Counter);
                // With no keys the version and count comparison is enough.
                if (result && 0L < Counter) {
                    foreach (KeyValuePair<short, bool> kvp in other._dictionary) {
                        result = _dictionary.TryGetValue(kvp.Key, out bool value) &&
                                 value.Equals(kvp.Value);
                        if (!result) {
                            break;
                        }
                    }
                }
                return result;
            }
            #endregion
            #region IRandomize Implementation
            /// <summary>
            /// Randomizes the measurement.
            /// </summary>
            /// <param name="parameters">the parameters to use.</param>
            public override void Randomize(
                IDictionary<string, RandomizeParameter> parameters) {
                // Clearing first leaves only randomized keys. The base is randomized before the
                // fields added here.
                this.Clear();
                base.Randomize(parameters);
                VersionUniqueShort = RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueShort);
                // By default 0 to 2 draws are made. Duplicate draws collapse, so Counter may be
                // lower than count.
                int count = RandomizeUtility.RandomInt(parameters, RandomizeDictionaryCount);
                for (int i = 0; i < count; i++) {
                    _dictionary[RandomizeUtility.RandomShort(parameters, RandomizeKey)] = true;
                }
            }
            #endregion
            /// <summary>
            /// Returns true if the dictionary key is found.
            /// </summary>
            /// <param name="key">the key to lookup.</param>
            /// <returns>true if the key is in the dictionary.</returns>
            public bool Contains(
                 short key) {
                // Only presence is tested; the stored bool is ignored.
                return _dictionary.TryGetValue(key, out bool value);
            }
            /// <summary>
            /// Aggregate the long key (assume it has no longer been encoded).
            /// </summary>
            /// <param name="key">the encoded key.</param>
            public override void Aggregate(
                 long key) {
                // The cast keeps the low 16 bits, so distinct longs can share a key. For example,
                // 65537 becomes 1 and 40000 becomes -25536.
                _dictionary[(short) key] = true;
            }
            /// <summary>
            /// Aggregates all keys into the supplied HyperLogLog measurement.
            /// </summary>
            /// <param name="hyperLogLogMeasurement">the measurement to aggregate into.</param>
            public void AggregateInto(HyperLogLogMeasurement hyperLogLogMeasurement) {
                // Each key is widened to long with its sign kept, so -5 is aggregated as -5L.
                foreach (short key in _dictionary.Keys)
                    hyperLogLogMeasurement.Aggregate((long) key);
            }
        }
}
