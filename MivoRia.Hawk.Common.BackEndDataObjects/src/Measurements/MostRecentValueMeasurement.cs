using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// The most recent value measurement.
    /// </summary>
    public class MostRecentValueMeasurement : Measurement, IEquatable<MostRecentValueMeasurement>
    {
        /// <summary>
        /// Version 2 adds a nullable double value and the AcceptNullValues flag to the stream.
        /// </summary>
        public const byte CurrentVersionValueMostRecentValue = 2; // 2: nullable double value and AcceptNullValues
        public const string ClassName = "MostRecentValueMeasurement";
        public const string RandomizeMostRecentValueVersionKey = ClassName + "MostRecentVersionKey";
        public const string RandomizeIsLeastRecentKey = ClassName + "IsLeastRecent";
        public const string RandomizeMostRecentTimestampKey = ClassName + "MostRecentTimestamp";
        public const string RandomizeHasStringValueKey = ClassName + "HasStringValueKey";
        public const string RandomzieDoubleValueKey = ClassName + "DoubleValue";
        public const string RandomizeStringValueKey = ClassName + "StringValueKey";
        public const string RandomizeAcceptNullValuesKey = ClassName + "AcceptNullValues";

        private byte _versionMostRecentValue = CurrentVersionValueMostRecentValue;
        private bool _isLeastRecent;
        private DateTime _mostRecentTimestamp;
        private double? _doubleValue;
        private string _stringValue;

        #region Properties
        /// <summary>
        ///     Gets or sets a value indicating whether accept null values.
        /// </summary>
        public bool AcceptNullValues { get; set; }

        /// <summary>
        ///     Gets the most recent value described by this measurement
        /// </summary>
        public double? DoubleValue => _doubleValue;
        
        /// <summary>
        /// Gets or sets a value indicating whether is least recent.
        /// </summary>
        public bool IsLeastRecent { get => _isLeastRecent; set => _isLeastRecent = value; }

        /// <summary>
        ///     Gets the most recent value described by this measurement
        /// </summary>
        public string StringValue
        {
            get => _stringValue;

            private set
            {
                // The string is set through ConfigParameter with a limit of 255, which matches the
                // one-byte length prefix used by WriteVarString1.
                ConfigParameter.SetMember(ref _stringValue, value, 255, RandomizeHasStringValueKey);
            }
        }

        /// <summary>
        /// Gets or sets version most recent value.
        /// </summary>
        public byte VersionMostRecentValue
        {
            get => _versionMostRecentValue;
            // Values are checked against CurrentVersionValueMostRecentValue, so a stream from a
            // newer format is rejected here.
            set => _versionMostRecentValue = ValidateVersionForReading(value, CurrentVersionValueMostRecentValue);
        }

        /// <summary>
        /// Gets a value indicating whether is least recent.
        /// </summary>
        public override MeasurementClassType MeasurementClass => _isLeastRecent ? MeasurementClassType.LeastRecentValue : MeasurementClassType.MostRecentValue;
        #endregion

        #region Constructors
        public MostRecentValueMeasurement()
            : this(false)
        {
        }

        public MostRecentValueMeasurement(bool isLeastRecent)
        {
            _isLeastRecent = isLeastRecent;
        }

        public MostRecentValueMeasurement(MostRecentValueMeasurement copyFrom)
            : base(copyFrom)
        {
            AcceptNullValues = copyFrom.AcceptNullValues;
            _isLeastRecent = copyFrom._isLeastRecent;
            _versionMostRecentValue = copyFrom._versionMostRecentValue;
            _mostRecentTimestamp = copyFrom._mostRecentTimestamp;
            _stringValue = copyFrom._stringValue;
            _doubleValue = copyFrom._doubleValue;
        }
        #endregion

        #region Utility
        public static System.Collections.Generic.IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, byte mostRecentVersion, System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
        {
            // first on the parent
            var parentParams = GetVersionParameters(version, parameters);

            // then on this object
            return RandomizeUtility.GetVersionParameters(mostRecentVersion, parentParams, CurrentVersionValueMostRecentValue, RandomizeMostRecentValueVersionKey);
        }
        #endregion

        #region IO
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // Function uses the private backing field because Version is ReadOnly for this class
            writer.Write(ValidateVersionForWriting(ref _versionMostRecentValue, CurrentVersionValueMostRecentValue));

            writer.Write(_isLeastRecent);
            BinaryFileUtility.WriteDateTime(writer, _mostRecentTimestamp);
            BinaryFileUtility.WriteVarString1(writer, _stringValue);

            // A string value and a double value exclude each other; the double is only stored when
            // there is no string.
            if (_stringValue == null)
            {
                if (_versionMostRecentValue > 1)
                    BinaryFileUtility.WriteNullable(writer, _doubleValue);
                else
                    writer.Write(_doubleValue.GetValueOrDefault()); 
            }

            // The flag exists only from version 2 on; version 1 readers expect nothing after the
            // value.
            if (_versionMostRecentValue > 1) writer.Write(AcceptNullValues);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            var mostRecentValueVersion = reader.ReadByte();
            // A stored version of zero is read as version 1.
            if (mostRecentValueVersion == 0) mostRecentValueVersion = 1;
            
            VersionMostRecentValue = mostRecentValueVersion;

            _isLeastRecent = reader.ReadBoolean();
            BinaryFileUtility.ReadDateTime(reader, ref _mostRecentTimestamp);
            BinaryFileUtility.ReadVarString1(reader, ref _stringValue);

            if (_stringValue == null)
            {
                if (_versionMostRecentValue > 1)
                    BinaryFileUtility.ReadNullable(reader, out _doubleValue);
                else
                    _doubleValue = reader.ReadDouble();
            }
            else
            {
                // A string value means the double is cleared, keeping the two exclusive after a
                // read.
                _doubleValue = null;
            }

            if (_versionMostRecentValue > 1) AcceptNullValues = reader.ReadBoolean();
            
        }
        #endregion
        

        /// <summary>
        /// This function aggregate measurement into current instance
        /// </summary>
        /// <param name="measurement">
        /// The measurement.
        /// </param>
        public override void Aggregate(IMeasurement measurement)
        {
            var mostRecentMeasurement = measurement as MostRecentValueMeasurement;
            // Measurements of other types are ignored entirely, including their counter.
            if (mostRecentMeasurement != null)
            {
                // For cascade purpose
                base.Aggregate(measurement);

                // The source's string or double value is taken following the same exclusion used
                // when writing.
                if (mostRecentMeasurement._stringValue == null)
                    Aggregate(mostRecentMeasurement._mostRecentTimestamp, mostRecentMeasurement._doubleValue);
                else
                    Aggregate(mostRecentMeasurement._mostRecentTimestamp, mostRecentMeasurement._stringValue);
            }
        }

        /// <summary>
        /// Clear current instance
        /// </summary>
        public override void Clear()
        {
            // So we don't change the count of measurement as we aggregate them
            base.Clear();
            
            _mostRecentTimestamp = DateTime.MinValue;
            _stringValue = null;
            _doubleValue = null;
        }

        public override object Clone()
        {
            return new MostRecentValueMeasurement(this);
        }

        public bool Equals(MostRecentValueMeasurement other)
        {
            var baseValue = base.Equals(other);
            var value = baseValue && _isLeastRecent.Equals(other._isLeastRecent) && _mostRecentTimestamp.Equals(other._mostRecentTimestamp) && string.Equals(_stringValue, other._stringValue) && _doubleValue.Equals(other._doubleValue) && AcceptNullValues.Equals(other.AcceptNullValues);
            return value;
        }

        #region Randomize
        /// <summary>
        /// The version parameter is set with CurrentVersionValueMostRecentValue, so test data
        /// defaults to the newest format.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMostRecentValueVersion = new RandomizeParameter(RandomizeMostRecentValueVersionKey, (int)CurrentVersionValueMostRecentValue);
        private static readonly RandomizeParameter RandomizeIsLeastRecent = new BooleanRandomizeParameter(RandomizeIsLeastRecentKey, 50);
        private static readonly RandomizeParameter RandomizeMostRecentTimestamp = new RandomizeParameter(RandomizeMostRecentTimestampKey, 1, 10);
        private static readonly RandomizeParameter RandomizeHasStringValue = new BooleanRandomizeParameter(RandomizeHasStringValueKey, 50);
        private static readonly RandomizeParameter RandomizeDoubleValue = new RandomizeParameter(RandomzieDoubleValueKey, 1, 10000);
        /// <summary>
        /// This parameter is built with RandomizeHasStringValueKey, so it is looked up under the
        /// same key as the has-string flag.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStringValue = new EnglishStringRandomizeParameter(RandomizeHasStringValueKey, 5, 15);
        private static readonly RandomizeParameter RandomizeAcceptNullValues = new BooleanRandomizeParameter(RandomizeAcceptNullValuesKey, 50);

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionMostRecentValue = RandomizeUtility.RandomByte(parameters, RandomizeMostRecentValueVersion);
            _isLeastRecent = RandomizeUtility.RandomBoolean(parameters, RandomizeIsLeastRecent);
            _mostRecentTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeMostRecentTimestamp);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasStringValue))
            {
                StringValue = RandomizeUtility.RandomString(parameters, RandomizeStringValue);
                _doubleValue = null;
            }
            else
            {
                _stringValue = null;
                _doubleValue = RandomizeUtility.RandomLong(parameters, RandomizeDoubleValue);
            }
            // Version 1 cannot store the flag, so it stays false to keep a write and read round
            // trip equal.
            AcceptNullValues = false;
            if (_versionMostRecentValue > 1) AcceptNullValues = RandomizeUtility.RandomBoolean(parameters, RandomizeAcceptNullValues);
        }
        #endregion

        /// <summary>
        /// Aggregate the object values if it adhere to certain condition. 
        /// - It's the first value that we saw for this counter (first measurement is mostRecent)
        /// - We take this new value as the most Recent one by chronological order (leastRecent is false)
        /// - We take its opposite as the least recent one (leastRecent is true).
        /// The delegate is evaluated only if the value matters. (Don't want to "extract data" for nothing)
        /// </summary>
        /// <param name="timestamp">
        /// </param>
        /// <param name="lazyEvaluate">
        /// </param>
        /// <param name="objectToEvaluate">
        /// </param>
        /// <typeparam name="T">
        /// </typeparam>
        public void Aggregate<T>(DateTime timestamp, Func<T, string> lazyEvaluate, T objectToEvaluate)
        {
            // A timestamp of DateTime.MinValue means nothing was taken yet, so any first sample
            // compares as equal and is accepted.
            var diffWithCurrentTimestamp = _mostRecentTimestamp == DateTime.MinValue ? 0 : timestamp.CompareTo(_mostRecentTimestamp);
            // The value is taken while none is held (unless nulls are accepted), or when the
            // timestamp is newer for most recent and older for least recent; equal timestamps
            // replace the value in both modes.
            if ((_stringValue == null && !AcceptNullValues) || (_isLeastRecent ? diffWithCurrentTimestamp <= 0 : diffWithCurrentTimestamp >= 0))
            {
                var value = lazyEvaluate(objectToEvaluate);
                // A null result is dropped after evaluation when nulls are not accepted, so the
                // timestamp is kept as well.
                if ((value == null) && !AcceptNullValues)
                    return;

                _mostRecentTimestamp = timestamp;
                StringValue = value;
            }
        }

        /// <summary>
        /// The aggregate.
        /// </summary>
        /// <param name="timestamp">
        /// The timestamp.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void Aggregate(DateTime timestamp, string value)
        {
            // A null is rejected before any comparison, so it never moves the timestamp.
            if ((value == null) && !AcceptNullValues)
                return;

            var diffWithCurrentTimestamp = _mostRecentTimestamp == DateTime.MinValue ? 0 : timestamp.CompareTo(_mostRecentTimestamp);
            if ((_stringValue == null && !AcceptNullValues) || (_isLeastRecent ? diffWithCurrentTimestamp <= 0 : diffWithCurrentTimestamp >= 0))
            {
                _mostRecentTimestamp = timestamp;
                StringValue = value;
            }
        }

        /// <summary>
        /// The aggregate.
        /// </summary>
        /// <param name="timestamp">
        /// The timestamp.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void Aggregate(DateTime timestamp, double? value)
        {
            if (!value.HasValue && !AcceptNullValues)
                return;

            var diffWithCurrentTimestamp = _mostRecentTimestamp == DateTime.MinValue ? 0 : timestamp.CompareTo(_mostRecentTimestamp);
            // Same rule as the string form, but checked on the double; on a tie, the later call
            // wins.
            if ((!_doubleValue.HasValue && !AcceptNullValues) || (_isLeastRecent ? diffWithCurrentTimestamp <= 0 : diffWithCurrentTimestamp >= 0))
            {
                _mostRecentTimestamp = timestamp;
                _doubleValue = value;
            }
        }
    }
}
