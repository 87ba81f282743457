namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.IO;
    /// <summary>
    /// The UniqueStringMeasurement class adds to the basic measurement, indicating the number of unique
    /// strings found in the metric (to the native unit, generally an integer, for the given counter).
    /// </summary>
    public class UniqueStringMeasurement :
        Measurement,
        IEquatable<UniqueStringMeasurement>,
        IRandomize {
            #region Public Constants
            /// <summary>
            /// The value of the latest Unique String Measurement version.
            /// </summary>
            public const byte CurrentVersionValueUniqueString = 1;
            /// <summary>
            /// The class name for serialization.
            /// </summary>
            public const string ClassName = nameof(UniqueStringMeasurement);
            /// <summary>
            /// The key in the randomize parameters dictionary to test the version.
            /// </summary>
            public const string RandomizeVersionUniqueStringKey = ClassName + ".Version";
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
            /// The version number of MeasurementUniqueString.
            /// </summary>
            public byte VersionUniqueString {
                get {
                    return _versionUniqueString;
                }

                private set {
                    _versionUniqueString = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueUniqueString);
                }
            }
            #region Measurement Overrides
            /// <summary>
            /// The counter, also found in measurement baseclass.
            /// </summary>
            public override long Counter {
                get {
                    // The counter is the number of distinct strings. It is derived from the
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
            public override MeasurementClassType MeasurementClass => MeasurementClassType.UniqueString;
            #endregion
            /// <summary>
            /// The version number of MeasurementString.
            /// </summary>
            byte _versionUniqueString = CurrentVersionValueUniqueString;

            /// <summary>
            /// The default dictionary size.
            /// </summary>
            const int DefaultDictionarySize = 101;
            /// <summary>
            /// The dictionary of tags.
            /// </summary>
            Dictionary<string, bool> _dictionary;
            #region Constructor(s) & Related
            /// <summary>
            /// Initializes a new instance of the <see cref="UniqueStringMeasurement"/> class.
            /// </summary>
            public UniqueStringMeasurement()
                : this(DefaultDictionarySize) { }
            /// <summary>
            /// Initializes a new instance of the <see cref="UniqueStringMeasurement"/> class.
            /// </summary>
            /// <param name="capacity">the capacity of the dictionary.</param>
            public UniqueStringMeasurement(
                int capacity) {
                // Capacity only pre-sizes the dictionary and has no effect on behaviour.
                _dictionary = new Dictionary<string, bool>(capacity);
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="UniqueStringMeasurement"/> class.
            /// </summary>
            /// <param name="dictionary">the dictionary to replicate.</param>
            public UniqueStringMeasurement(
                IDictionary<string, bool> dictionary) {
                // Capacity is at least 101, or twice the source count plus one. For example, 60
                // entries give 121.
                _dictionary = new Dictionary<string, bool>(Math.Max(DefaultDictionarySize, 1 + (2 * dictionary.Count)));
                foreach (KeyValuePair<string, bool> kvp in dictionary) {
                    // The indexer is used, so repeated keys overwrite rather than throw. The
                    // source dictionary's comparer is not carried over; keys are compared with the
                    // default string comparer.
                    _dictionary[kvp.Key] = kvp.Value;
                }
            }
            /// <summary>
            /// Initializes a new instance of the <see cref="UniqueStringMeasurement"/> class.
            /// </summary>
            /// <param name="copyFrom">the object to clone.</param>
            public UniqueStringMeasurement(
                UniqueStringMeasurement copyFrom)
                : base(copyFrom) {
                _versionUniqueString = copyFrom._versionUniqueString;
                // Same sizing rule as the dictionary constructor, based on the source's
                // distinct-key count.
                _dictionary = new Dictionary<string, bool>(Math.Max(DefaultDictionarySize, 1 + (2 * (int) copyFrom.Counter)));
                foreach (KeyValuePair<string, bool> kvp in copyFrom._dictionary) {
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
                return RandomizeUtility.GetVersionParameters(version, Measurement.GetVersionParameters(version, parameters), CurrentVersionValueUniqueString, RandomizeVersionUniqueStringKey);
            }
            #region Static Randomize
            /// <summary>
            /// The version specific randomize parameter.
            /// </summary>
            static readonly RandomizeParameter RandomizeVersionUniqueString = new RandomizeParameter(RandomizeVersionUniqueStringKey, CurrentVersionValueUniqueString);
            /// <summary>
            /// The dictionary count randomize parameter.
            /// </summary>
            static readonly RandomizeParameter RandomizeDictionaryCount = new RandomizeParameter(RandomizeDictionaryCountKey, (long)0, (long)2);
            /// <summary>
            /// The dictionary key randomize parameter.
            /// </summary>
            static readonly RandomizeParameter RandomizeKey = new EnglishStringRandomizeParameter(RandomizeKeyKey, 8, 12);
            #endregion
            #endregion
            /// <summary>
            /// Writes the measurement to the writer.
            /// </summary>
            /// <param name="writer">the writer to write to.</param>
            public override void WriteNoEndOfRecord(
                BinaryWriter writer) {
                // Wire format: base fields, a version byte, an Int32 count, then count strings in
                // BinaryFileUtility's WriteVarString1 form. The bool values are not written.
                base.WriteNoEndOfRecord(writer);
                writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionUniqueString, CurrentVersionValueUniqueString));
                int count = _dictionary.Count;
                writer.Write(count);
                // An empty set writes only the count 0.
                if (0 < count) {
                    foreach (string key in _dictionary.Keys) {
                        BinaryFileUtility.WriteVarString1(writer, key);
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
                VersionUniqueString = reader.ReadByte();
                int count = reader.ReadInt32();
                if (0 < count) {
                    // The same variable is passed by reference for every read; each ReadVarString1
                    // call supplies the next key.
                    string key = null;
                    for (int i = 0; i < count; i++) {
                        BinaryFileUtility.ReadVarString1(reader, ref key);
                        // Duplicate strings in the stream collapse, so Counter can end up below
                        // the count that was read.
                        _dictionary[key] = true;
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
                // Only another UniqueStringMeasurement is merged, as a union of keys. The base
                // Aggregate is not called and other types are ignored.
                if (measurement is UniqueStringMeasurement other) {
                    foreach (string key in other._dictionary.Keys) {
                        _dictionary[key] = true;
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
                return new UniqueStringMeasurement(this);
            }
            #region IEqualable<UniqueStringMeasurement> Implementation
            /// <summary>
            /// Returns true if the measurement are equal.
            /// </summary>
            /// <param name="other">the measurement to test against.</param>
            /// <returns>true if this measurement is equal.</returns>
            public bool Equals(
                UniqueStringMeasurement other) {
                // Equal counts, plus every key of other being present here with the same value,
                // together imply identical key sets.
                bool result = _versionUniqueString.Equals(other._versionUniqueString) &&
                     Counter.Equals(other.Counter);
                // With no keys the version and count comparison is enough.
                if (result && 0L < Counter) {
                    foreach (KeyValuePair<string, bool> kvp in other._dictionary) {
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
                VersionUniqueString = RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueString);
                // By default 0 to 2 strings are drawn, each 8 to 12 characters long. A duplicate
                // draw collapses, so Counter may be lower than count.
                int count = RandomizeUtility.RandomInt(parameters, RandomizeDictionaryCount);
                for (int i = 0; i < count; i++) {
                    _dictionary[RandomizeUtility.RandomString(parameters, RandomizeKey)] = true;
                }
            }
            #endregion
            /// <summary>
            /// Returns true if the dictionary key is found.
            /// </summary>
            /// <param name="key">the key to lookup.</param>
            /// <returns>true if the key is in the dictionary.</returns>
            public bool Contains(
                string key) {
                // Only presence is tested; the stored bool is ignored. A null key makes Dictionary
                // throw ArgumentNullException.
                return _dictionary.TryGetValue(key, out bool value);
            }
            /// <summary>
            /// Aggregates the specified key.
            /// </summary>
            /// <param name="key">the key to aggregate.</param>
            public void Aggregate(
                string key) {
                // Adding a key already present leaves the count unchanged. A null key makes
                // Dictionary throw ArgumentNullException.
                _dictionary[key] = true;
            }
            /// <summary>
            /// Aggregates all keys into the supplied HyperLogLog measurement.
            /// </summary>
            /// <param name="hyperLogLogMeasurement">the measurement to aggregate into.</param>
            public void AggregateInto(HyperLogLogMeasurement hyperLogLogMeasurement) {
                // Every distinct key is passed on once, in dictionary enumeration order.
                foreach (string key in _dictionary.Keys)
                    hyperLogLogMeasurement.Aggregate(key);
            }
        }
}
