using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// The unique measurement's counter is incremented for every unique
    /// object seen (insert, update, etc.).  Technically, a dictionary counts
    /// as one unique id.
    /// </summary>
    public class UniqueShortMeasurement : Measurement,
        IEquatable<UniqueShortMeasurement>,
        MivoRia.Common.Core.Randomize.IRandomize
    {
        #region Data Members

        /// <summary>
        /// The initial dictionary size.
        /// </summary>
        private const int DefaultDictionarySize = 101;

        /// <summary>
        /// The version of this object.
        /// </summary>
        public const byte CurrentVersionValueUniqueShort = 1;

        /// <summary>
        /// The class name for this object.
        /// </summary>
        public const string ClassName = "UniqueShortMeasurement";

        /// <summary>
        /// The version key for unique short randomization.
        /// </summary>
        public const string RandomizeVersionUniqueShortKey = ClassName + ".Version";

        /// <summary>
        /// Dictionary of the unique keys seen.
        /// </summary>
        private Dictionary<short, bool> _dictionary;

        /// <summary>
        /// The dictionary count key for randomization.
        /// </summary>
        public const string RandomizeDictionaryCountKey = ClassName + ".DictionaryCount";

        /// <summary>
        /// The key key for randomization.
        /// </summary>
        public const string RandomizeKeyKey = ClassName + ".Key";

        #endregion

        #region UniqueShortMeasurement Properties
        /// <summary>
        /// Controls the version of this data element's UniqueShortMeasurement data.
        /// </summary>
        private byte _versionUniqueShort = CurrentVersionValueUniqueShort;

        /// <summary>
        /// Gets or sets the version of this UniqueShortMeasurement data.
        /// </summary>
        public byte VersionUniqueShort
        {
            get
            {
                return _versionUniqueShort;
            }

            private set
            {
                // The version is validated when it is set, so an unsupported version fails while
                // reading, before the keys are loaded.
                _versionUniqueShort = ValidateVersionForReading(value, CurrentVersionValueUniqueShort);
            }
        }
        #endregion

        #region IMeasurement
        /// <summary>
        /// Gets the counter of this object.
        /// </summary>
        /// <remarks>
        /// Creation Date: 7/30/2014.
        /// </remarks>
        public override long Counter
        {
            get
            {
                // The counter is the number of distinct keys. Setting it through Counter or
                // CounterDouble has no effect.
                return _dictionary.Count;
            }

            set
            {
                // Nothing to do.
            }
        }

        /// <summary>
        /// Gets or sets the counter for a measurement.
        /// </summary>
        /// <remarks>
        /// Creation Date: 7/31/2014.
        /// </remarks>
        public override double CounterDouble
        {
            get
            {
                return Counter;
            }

            set
            {
                // Nothing To Do.
            }
        }

        /// <summary>
        /// Gets the counter as a nullable double.  If hasValue is false, there is no value.
        /// value, and value is required.
        /// </summary>
        /// <remarks>
        /// Creation Date: 8/2/2014.
        /// </remarks>
        public override double? CounterNullable
        {
            get
            {
                // An empty set reports no value (null) instead of 0. This lets an empty
                // measurement be told apart from one that has seen ids.
                if (0 >= _dictionary.Count)
                {
                    return null;
                }

                return (double)_dictionary.Count;
            }
        }

        /// <summary>
        /// Gets the measurement class.
        /// </summary>
        /// <remarks>
        /// Creation Date: 10/21/2014.
        /// </remarks>
        public override MeasurementClassType MeasurementClass
        {
            get
            {
                return MeasurementClassType.UniqueShort;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="UniqueShortMeasurement"/> class.
        /// </summary>
        public UniqueShortMeasurement()
            : this(DefaultDictionarySize)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UniqueShortMeasurement"/> class.
        /// </summary>
        /// <param name="capacity">The capacity to initialize an internal dictionary with.</param>
        public UniqueShortMeasurement(int capacity)
        {
            _dictionary = new Dictionary<short, bool>(capacity);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UniqueShortMeasurement"/> class.
        /// </summary>
        /// <param name="dictionary">The dictionary to prefill in this measurement with.</param>
        public UniqueShortMeasurement(IDictionary<short, bool> dictionary)
        {
            // The capacity is at least 101, and otherwise twice the incoming count plus one. For
            // example, 80 entries give 161 slots.
            _dictionary = new Dictionary<short, bool>(Math.Max(DefaultDictionarySize, 1 + (2 * dictionary.Count)));

            foreach (KeyValuePair<short, bool> pair in dictionary)
            {
                _dictionary[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UniqueShortMeasurement"/> class.
        /// </summary>
        /// <param name="copyFrom">Copy the values from this.</param>
        public UniqueShortMeasurement(UniqueShortMeasurement copyFrom)
        {
            _versionUniqueShort = copyFrom._versionUniqueShort;
            // The same sizing rule as the dictionary constructor, based on the source's distinct
            // count.
            _dictionary = new Dictionary<short, bool>(Math.Max(DefaultDictionarySize, 1 + (2 * (int)copyFrom.Counter)));

            foreach (KeyValuePair<short, bool> pair in copyFrom._dictionary)
            {
                _dictionary[pair.Key] = pair.Value;
            }
        }
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Fill a dictionary of version specific parameters.
        /// </summary>
        /// <param name="version">The version of this object.</param>
        /// <param name="parameters">A place to put the parameters.</param>
        /// <returns>
        /// Returns a dictionary based on the given version.
        /// </returns>
        /// <remarks>
        /// Creation Date: 7/30/2014.
        /// </remarks>
        public static IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> GetVersionParameters(
            byte version,
            IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> result = Measurement.GetVersionParameters(version, parameters);

            return MivoRia.Common.Core.Randomize.RandomizeUtility.GetVersionParameters(
                version, result, CurrentVersionValueUniqueShort, RandomizeVersionUniqueShortKey);
        }
        #endregion

        #region IBinaryReaderWriter

        /// <summary>
        /// Writes this object to the given BinaryWriter.
        /// </summary>
        /// <param name="writer">The BinaryWriter to write this object to.</param>
        /// <remarks>
        /// Creation Date: 7/30/2014.
        /// </remarks>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer); // Do not write an end-of-field mark.

            // Binary layout after the base fields: a version byte, an Int32 count, then that many
            // Int16 keys. The bool values are not written, so they come back as true.
            writer.Write(ValidateVersionForWriting(ref _versionUniqueShort, CurrentVersionValueUniqueShort));
            int count = _dictionary.Count;
            writer.Write(count);
            if (0 < count)
            {
                // Keys are written in the dictionary's enumeration order. Equals does not depend
                // on order, but the stored bytes can differ for the same set.
                foreach (KeyValuePair<short, bool> entry in _dictionary)
                {
                    writer.Write(entry.Key);
                }
            }
        }

        /// <summary>
        /// Reads this object from the given BinaryReader.
        /// </summary>
        /// <param name="reader">The BinaryReader to read in this object from.</param>
        /// <remarks>
        /// Creation Date: 7/30/2014.
        /// </remarks>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader); // Do not read an end-of-field mark.

            // The dictionary is emptied before reading, so keys from an earlier state never merge
            // with the keys that were read.
            _dictionary.Clear();
            VersionUniqueShort = reader.ReadByte();
            int count = reader.ReadInt32();
            if (0 < count)
            {
                for (int index = 0; index < count; index++)
                {
                    // Indexer assignment means a duplicate key in the stream collapses into one
                    // entry instead of throwing. The resulting count can be less than the count
                    // that was read.
                    _dictionary[reader.ReadInt16()] = true;
                }
            }
        }
        #endregion

        #region IMeasurement

        /// <summary>
        /// Aggregate the given measurement into this one.
        /// </summary>
        /// <param name="measurement">The measurement to possibly aggregate into this one.</param>
        /// <remarks>
        /// Creation Date: 7/30/2014.
        /// </remarks>
        public override void Aggregate(IMeasurement measurement)
        {
            UniqueShortMeasurement uniqueShort = measurement as UniqueShortMeasurement;
            // A measurement of any other type is ignored.
            if (null != uniqueShort)
            {
                foreach (KeyValuePair<short, bool> entry in uniqueShort._dictionary)
                {
                    // Merging is a set union. Keys already present stay at true, and the other
                    // measurement is not changed.
                    _dictionary[entry.Key] = true;
                }
            }
        }

        /// <summary>
        /// Clear the measurement.
        /// </summary>
        /// <remarks>
        /// Creation Date: 7/30/2014.
        /// </remarks>
        public override void Clear()
        {
            _dictionary.Clear();
        }
        #endregion

        #region ICloneable

        /// <summary>
        /// Create a deep copy of this object, not a reference.
        /// </summary>
        /// <returns>
        /// A clone of this object.
        /// </returns>
        /// <remarks>
        /// Creation Date: 7/30/2014.
        /// </remarks>
        public override object Clone()
        {
            return new UniqueShortMeasurement(this);
        }
        #endregion

        #region System.IEquatable<UniqueShortMeasurement>

        /// <summary>
        /// Returns whether the other object is equal to this object.
        /// </summary>
        /// <param name="other">The other UniqueShortMeasurement to compare with this object to see if they are equal.</param>
        /// <returns>
        /// Returns whether the other object is equal to this object.
        /// True if they are equal, false if they are not equal.
        /// </returns>
        /// <remarks>
        /// Creation Date: 7/30/2014.
        /// </remarks>
        public bool Equals(UniqueShortMeasurement other)
        {
            // Only the version and the keys are compared. The base Measurement fields are not part
            // of this equality.
            bool result = _versionUniqueShort.Equals(other._versionUniqueShort) &&
                Counter.Equals(other.Counter);

            // The counts are already equal, so checking that each of the other's keys is present
            // with the same flag is enough to show the sets match.
            if (result && (0 < Counter))
            {
                bool b;
                foreach (KeyValuePair<short, bool> entry in other._dictionary)
                {
                    result = _dictionary.TryGetValue(entry.Key, out b) && b.Equals(entry.Value);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        #endregion

        #region IRandomize

        /// <summary>
        /// Sets this object to be random based on input parameters.  
        /// If the parameter given are empty, default settings will be used 
        /// to make this object random-ish.
        /// </summary>
        /// <param name="parameters">Parameters indicating how to randomize this object.</param>
        /// <remarks>
        /// Creation Date: 7/30/2014.
        /// </remarks>
        public override void Randomize(IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            // Clearing first makes the result depend only on the random draws, not on earlier
            // contents.
            Clear();

            base.Randomize(parameters);
            VersionUniqueShort = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueShort);

            int insertCount = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeDictionaryCount);
            // Repeated random keys collapse, so the final count can be smaller than insertCount.
            for (int insertIndex = 0; insertIndex < insertCount; insertIndex++)
            {
                _dictionary[MivoRia.Common.Core.Randomize.RandomizeUtility.RandomShort(
                    parameters, RandomizeKey)] = true;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Determines whether it contains key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>true if contains key.</returns>
        public bool Contains(short key)
        {
            bool temp;
            // TryGetValue is used only to test whether the key is present. The stored flag is
            // discarded.
            return _dictionary.TryGetValue(key, out temp);
        }
        #endregion

        #region Private Static Randomization Parameters

        /// <summary>
        /// Randomization parameter for version.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeVersionUniqueShort = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeVersionUniqueShortKey, CurrentVersionValueUniqueShort);

        /// <summary>
        /// Randomization parameter for dictionary count.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeDictionaryCount = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeDictionaryCountKey, 0, 2);
        /// <summary>
        /// Randomization parameter for key.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeKey = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeKeyKey, 0, int.MaxValue);

        #endregion

        /// <summary>
        /// Aggregates the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        public override void Aggregate(long key)
        {
            // Casting to short keeps only the low 16 bits. For example, 65537 is stored as key 1,
            // and 32768 is stored as -32768.
            _dictionary[(short)key] = true;
        }

        /// <summary>
        /// Aggregates the into.
        /// </summary>
        /// <param name="hyperLogLogMeasurement">The hyper log log measurement.</param>
        public void AggregateInto(HyperLogLogMeasurement hyperLogLogMeasurement)
        {
            // Each distinct key is passed once, so a set with 3 keys adds 3 items to the other
            // measurement, however often each key was seen.
            foreach (short key in _dictionary.Keys)
            {
                hyperLogLogMeasurement.Aggregate(key);
            }
        }
    }
}
