using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
    {
    /// <summary>
    /// This is the measurement of the counter to the number of unique strings ratio
    /// </summary>
    public class UniqueStringDenominatorRatioMeasurement : Measurement, IComparable<UniqueStringDenominatorRatioMeasurement>, IEquatable<UniqueStringDenominatorRatioMeasurement>, IRandomize, IRatioMeasurement
        {
        #region Constants/Properties
        /// <summary>
        /// This identifies the current version
        /// </summary>
        public const byte CurrentVersionValueUniqueStringRatio = 1;
        /// <summary>
        /// This identifies the version assiocated with the ratio variables
        /// </summary>
        private byte _versionUniqueString = CurrentVersionValueUniqueStringRatio;

        /// <summary>
        /// This identifies the class name
        /// </summary>
        public const string ClassName = "UniqueStringDenominatorRatioMeasurement";

        /// <summary>
        /// This is the default hash set size
        /// </summary>
        private const int DefaultHashSetSize = 101;

        /// <summary>
        /// This is a basic HashSet to detect unique strings
        /// </summary>
        private HashSet<string> _hashSet;

        /// <summary>
        /// This is the version of the unique string ratio fields
        /// </summary>
        public byte VersionUniqueString
            {
            get { return _versionUniqueString; }
            private set { _versionUniqueString = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueUniqueStringRatio); }
            }

        /// <summary>
        /// This is the number of times the value was seen at least one
        /// </summary>
        public long Numerator
            {
            get { return _counter; }
            }

        /// <summary>
        /// This is the number of unique strings that were seen
        /// </summary>
        public long Denominator
            {
            get { return _hashSet.Count; }
            }

        /// <summary>
        /// This is the count of the number of times the event occured, the measurement can use Counter for this value which supports long, 
        /// or CounterNullable which supports nulls
        /// </summary>
        public override Double? CounterNullable
            {
            // The ratio is null when no strings were seen, so callers never divide by zero. For
            // example, a counter of 10 over 4 unique strings gives 2.5.
            get { return 0 >= _hashSet.Count ? null : (Double?)_counter / _hashSet.Count; }
            }

        /// <summary>
        /// This returns the class name for variate measurements and class-specific de-serialization. The value must be constant for all time.
        /// </summary>
        public override MeasurementClassType MeasurementClass { get { return MeasurementClassType.UniqueStringDenominatorRatio; } }

        /// <summary>
        /// This is the ratio of something to something else
        /// </summary>
        public Double? RatioNullable { get { return CounterNullable; } }
        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// This is to initialize a ratio measurement class
        /// </summary>
        public UniqueStringDenominatorRatioMeasurement()
            : this(DefaultHashSetSize)
            {
            }

        /// <summary>
        /// This is to initialize a ratio measurement
        /// </summary>
        /// <param name="capacity"></param>
        public UniqueStringDenominatorRatioMeasurement(int capacity)
            : base()
            {
            // The capacity argument is not passed to the set; the set starts at its default size.
            _hashSet = new HashSet<string>();
            }

        /// <summary>
        /// This is to initialize a ratio measurement with the hash set copied over
        /// </summary>
        /// <param name="HashSet"></param>
        public UniqueStringDenominatorRatioMeasurement(HashSet<string> HashSet)
            : base()
            {
            // A new set is built from the given one rather than shared with it, so later changes
            // to either set do not affect the other.
            _hashSet = new HashSet<string>();
            foreach (var item in HashSet)
                {
                _hashSet.Add(item);
                }
            }

        /// <summary>
        /// This is a copy constructor which can also be used by derived classes in their copy constructors.
        /// This is a deep copy of the UniqueStringDenominatorRatioMeasurement object.
        /// </summary>
        /// <param name="copyFrom"></param>
        public UniqueStringDenominatorRatioMeasurement(UniqueStringDenominatorRatioMeasurement copyFrom)
            : base(copyFrom)
            {
            _versionUniqueString = copyFrom._versionUniqueString;
            // The strings are copied into a new set so the clone and the source can be aggregated
            // independently.
            _hashSet = new HashSet<string>();
            foreach (var item in copyFrom._hashSet)
                {
                _hashSet.Add(item);
                }
            }
        #endregion

        #region Randomize Methods
        /// <summary>
        /// This returns the randomize parameters for the specified version
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            {
            // Base parameters are gathered first and then extended with this class's version
            // entry.
            parameters = Measurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValueUniqueStringRatio, RandomizeVersionUniqueStringRatioKey);
            }

        /// <summary>
        /// This identifies the version value for the unique string ratio class version value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionUniqueStringRatio = new RandomizeParameter(RandomizeVersionUniqueStringRatioKey, new long[] { CurrentVersionValueUniqueStringRatio });

        /// <summary>
        /// This identifies the parameter to randomize the hash set count
        /// </summary>
        private static readonly RandomizeParameter RandomizeHashSetCount = new RandomizeParameter(RandomizeHashSetCountKey, 0, 2);

        /// <summary>
        /// This identifies the parameter to randomize the key
        /// </summary>
        private static readonly RandomizeParameter RandomizeKey = new EnglishStringRandomizeParameter(RandomizeKeyKey, 8, 12);

        /// <summary>
        /// This identifies the randomize key used to store and retrieve the version associate with this class
        /// </summary>
        public const string RandomizeVersionUniqueStringRatioKey = ClassName + ".Version";

        /// <summary>
        /// This identifies the number string added to the hash set
        /// </summary>
        public const string RandomizeHashSetCountKey = ClassName + ".HashSetCount";

        /// <summary>
        /// This identifies the random key string for the hash set
        /// </summary>
        public const string RandomizeKeyKey = ClassName + ".Key";
        #endregion

        #region Binary Serialization

        /// <summary>
        /// This is the binary writer which allows us to serialize the object to disk
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
            {
            // Let the base class do its thing
            base.WriteNoEndOfRecord(writer);

            // Write out the UniqueStringDenominatorRatioMeasurement information with its version
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionUniqueString, CurrentVersionValueUniqueStringRatio));
            // The count is written before the strings so that the reader knows how many strings to
            // read back. Strings go out in the set's enumeration order, which need not match the
            // order in which they were added.
            int count = _hashSet.Count;
            writer.Write(count);
            if (0 < count)
                foreach (var item in _hashSet)
                    BinaryFileUtility.WriteVarString1(writer, item);
            }

        /// <summary>
        /// This is the binary read which allows us to de-serialize the object from disk
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadNoEndOfRecord(BinaryReader reader)
            {
            // Let the base class do its thing
            base.ReadNoEndOfRecord(reader);

            // The set is emptied before reading so a reused instance holds only the serialized
            // strings afterwards; the base counter has already been restored by the base read
            // above.
            _hashSet.Clear();
            // Assigning through the property runs the read validation against the current version
            // before the count is read.
            VersionUniqueString = reader.ReadByte();
            int count = reader.ReadInt32();
            // A zero or negative count reads no strings and leaves the set empty.
            if (0 < count)
                {
                // The same variable is reused as the ref target for each read. Each string read is
                // added as a separate value, and duplicates in the stream collapse into one entry.
                string item = null;
                for (int i = 0; i < count; i++)
                    {
                    BinaryFileUtility.ReadVarString1(reader, ref item);
                    _hashSet.Add(item);
                    }
                }
            }
        #endregion

        #region IAggregate Members
        /// <summary>
        /// Aggregate method which combines the incoming measurement with the collected data.
        /// </summary>
        /// <param name="measurement"></param>
        public override void Aggregate(IMeasurement measurement)
            {
            // Measurements of any other type are ignored silently, leaving this one unchanged.
            if (measurement is UniqueStringDenominatorRatioMeasurement)
                Aggregate((UniqueStringDenominatorRatioMeasurement)measurement);
            }

        /// <summary>
        /// Aggregate method which combines the incoming measurement with the collected data.
        /// </summary>
        /// <param name="uniqueStringRatioMeasurement"></param>
        public void Aggregate(UniqueStringDenominatorRatioMeasurement uniqueStringRatioMeasurement)
            {
            // Strings already present are not added twice, so the denominator grows only by
            // strings new to this set, while the counter adds in full. For example, merging {a,b}
            // with count 3 into {b,c} with count 2 gives {a,b,c} with count 5.
            foreach (var item in uniqueStringRatioMeasurement._hashSet)
                _hashSet.Add(item);
            _counter += uniqueStringRatioMeasurement._counter;
            }

        /// <summary>
        /// This method clears what was collected including the base clear.
        /// </summary>
        public override void Clear()
            {
            base.Clear();
            // The base clear runs first and resets the shared counter; the set is then emptied so
            // the ratio becomes null again.
            _hashSet.Clear();
            }
        #endregion

        #region ICloneable
        /// <summary>
        /// This returns a deep copy of this object.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
            {
            return new UniqueStringDenominatorRatioMeasurement(this);
            }
        #endregion

        #region IComparer<UniqueStringRatioMeasurement> Members
        /// <summary>
        /// This is an IComparer method which uses the ratio values to sort the captured results
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(Object obj)
            {
            // Any object of another type, including null, sorts before this one.
            return obj is UniqueStringDenominatorRatioMeasurement ? CompareTo((UniqueStringDenominatorRatioMeasurement)obj) : 1;
            }

        /// <summary>
        /// This is an IComparer<T> method which uses the ratio values to sort the captured results
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(UniqueStringDenominatorRatioMeasurement other)
            {
            // A null ratio is treated as 0 here, so a measurement with no strings sorts together
            // with one whose counter is zero.
            return CounterNullable.GetValueOrDefault().CompareTo(other.CounterNullable.GetValueOrDefault());
            }
        #endregion

        #region IEquatable<UniqueStringDenominatorRatioMeasurement> Members and Object Overrides
        /// <summary>
        /// This performs an equality check based upon the both equal
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override Boolean Equals(Object obj)
            {
            return obj is UniqueStringDenominatorRatioMeasurement ? Equals((UniqueStringDenominatorRatioMeasurement)obj) : false;
            }

        /// <summary>
        /// This performs an equality check on all of the fields and properties
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(UniqueStringDenominatorRatioMeasurement other)
            {
            // Counts are compared first so that sets of different size fail cheaply before any
            // element walk.
            bool eq = base.Equals((Measurement)other) && _versionUniqueString.Equals(other._versionUniqueString)
                && _hashSet.Count.Equals(other._hashSet.Count);
            // Element order is only checked when Counter is positive, so two measurements with
            // equal counts but no events compare equal whatever strings they hold. SetEquals does
            // not depend on enumeration order.
            if (eq && 0 < this.Counter)
                eq &= _hashSet.SetEquals(other._hashSet);
            return eq;
            }

        /// <summary>
        /// This returns the hash code of the base measurement.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
            {
            // Only the base hash is used, so measurements that are equal here, and therefore have
            // equal base state, also share a hash code.
            return base.GetHashCode();
            }
        #endregion

        #region IRandomize Methods

        /// <summary>
        /// This randomizes the object
        /// </summary>
        /// <param name="parameters">The randomization parameters.</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
            {
            // The measurement is cleared first so random strings never mix with earlier contents.
            Clear();
            base.Randomize(parameters);
            VersionUniqueString = RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueStringRatio);
            // The count is drawn from the hash set count parameter, with a default range of 0 to
            // 2. Keys are random English strings of 8 to 12 characters, and any duplicates
            // collapse, so the final size can be smaller than the count drawn.
            int hashSetCount = RandomizeUtility.RandomInt(parameters, RandomizeHashSetCount);
            for (int i = 0; i < hashSetCount; i++)
                {
                _hashSet.Add(RandomizeUtility.RandomString(parameters, RandomizeKey));
                }
            }
        #endregion

        #region Other Methods
        /// <summary>
        /// This determines whether the Key exists in the unique string hash set
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Contains(string key)
            {
            return _hashSet.Contains(key);
            }

        /// <summary>
        /// This aggregates the Key by adding it to the unique string hahset and incrementing the counter by increment
        /// </summary>
        /// <param name="key"></param>
        /// <param name="increment"></param>
        public void Aggregate(string key, int increment = 1)
            {
            // A repeated key leaves the denominator unchanged but still raises the counter by
            // increment, so the ratio rises with repeats.
            _hashSet.Add(key);
            _counter += increment;
            }
        #endregion
        }
    }
