/*
 * Keeps one value from a stream of timestamped samples, either a string or a nullable double,
 * along with the timestamp it came from. The least-recent flag decides whether the latest or the
 * earliest sample wins. Callers feed samples through the three typed Aggregate overloads, or merge
 * another instance through Aggregate(IMeasurement), which passes that instance's timestamp and
 * value on to the matching overload. A stored timestamp of DateTime.MinValue means nothing has
 * been kept yet, and Clear restores that state. WriteNoEndOfRecord and ReadNoEndOfRecord must stay
 * mirror images, because the version byte they share decides whether the double carries a null
 * marker and whether AcceptNullValues is stored at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    public class MostRecentValueMeasurement:
        Measurement
        , IEquatable<MostRecentValueMeasurement>
    {
        #region class variables
        /// <summary>
        /// Version of this class's own fields, written after the base Measurement fields; at
        /// version 1 the double is stored as a plain value with no null marker and no
        /// AcceptNullValues flag, and above 1 both are present.
        /// </summary>
        public const byte CurrentVersionValueMostRecentValue = 2;
        public const string ClassName = "MostRecentValueMeasurement";

        public const string RandomizeMostRecentValueVersionKey = "MostRecentValueMeasurementMostRecentVersionKey";

        /// <summary>
        /// Default version parameter that Randomize draws from; GetVersionParameters passes the
        /// matching key to RandomizeUtility together with the requested version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMostRecentValueVersion =
            new RandomizeParameter(RandomizeMostRecentValueVersionKey, (byte)CurrentVersionValueMostRecentValue);

        public const string RandomizeIsLeastRecentKey = "MostRecentValueMeasurementIsLeastRecent";

        private static readonly RandomizeParameter RandomizeIsLeastRecent =
            new BooleanRandomizeParameter(RandomizeIsLeastRecentKey);

        public const string RandomizeMostRecentTimestampKey = "MostRecentValueMeasurementMostRecentTimestamp";

        private static readonly RandomizeParameter RandomizeMostRecentTimestamp =
            new RandomizeParameter(RandomizeMostRecentTimestampKey, 1, 10);

        public const string RandomizeHasStringValueKey = "MostRecentValueMeasurementHasStringValueKey";

        private static readonly RandomizeParameter RandomizeHasStringValue =
            new BooleanRandomizeParameter(RandomizeHasStringValueKey);

        public const string RandomzieDoubleValueKey = "MostRecentValueMeasurementDoubleValue";

        private static readonly RandomizeParameter RandomizeDoubleValue =
            new RandomizeParameter(RandomzieDoubleValueKey, 1, 10000);

        public const string RandomizeStringValueKey = "MostRecentValueMeasurementStringValueKey";

        private static readonly RandomizeParameter RandomizeStringValue =
            new EnglishStringRandomizeParameter(RandomizeHasStringValueKey, 5, 15);

        public const string RandomizeAcceptNullValuesKey = "MostRecentValueMeasurementAcceptNullValues";

        private static readonly RandomizeParameter RandomizeAcceptNullValues =
            new BooleanRandomizeParameter(RandomizeAcceptNullValuesKey);

        #endregion class variables

        #region instance variables

        /// <summary>
        /// New instances start at the current version; WriteNoEndOfRecord passes this field by
        /// reference to ValidateVersionForWriting and then tests the field itself, so its layout
        /// branches use whatever value that call leaves here.
        /// </summary>
        private byte _versionMostRecentValue = CurrentVersionValueMostRecentValue;

        /// <summary>
        /// False keeps the newest sample and true keeps the oldest, with ties replacing the kept
        /// value in both modes; the flag also selects MeasurementClass.
        /// </summary>
        private bool _isLeastRecent;

        /// <summary>
        /// DateTime.MinValue here means nothing has been kept, which makes the Aggregate overloads
        /// pass the timestamp-order test for the next sample whatever its time.
        /// </summary>
        private DateTime _mostRecentTimestamp;

        /// <summary>
        /// Reading, Randomize and Aggregate(IMeasurement) treat a non-null string as the value and
        /// the double as absent, so the two are meant to be exclusive.
        /// </summary>
        private double? _doubleValue;

        private string _stringValue;

        #endregion instance variables

        #region properties

        /// <summary>
        /// When false, null samples are dropped and an empty kept value is replaced by any non-null
        /// sample regardless of time; when true, nulls are kept like other samples and only
        /// timestamp order decides.
        /// </summary>
        public bool AcceptNullValues { get; set; }

        #region instance properties

        public double? DoubleValue { get { return _doubleValue; } }

        public bool IsLeastRecent { get { return _isLeastRecent; } set { _isLeastRecent = value; } }

        public String StringValue 
        { 
            get { return _stringValue; } 
            // Goes through ConfigParameter.SetMember with 255 and a key instead of a plain
            // assignment, so values set through this property (Aggregate, Randomize) take a
            // different path from ReadNoEndOfRecord and the copy constructor, which assign the
            // field directly.
            private set
            {
                ConfigParameter.SetMember(ref _stringValue, value, 255, RandomizeHasStringValueKey);
            }
        }

        public byte VersionMostRecentValue
        {
            get { return _versionMostRecentValue; }
            // Every assigned version passes through ValidateVersionForReading against the current
            // version, including the byte read from the stream and the one Randomize draws.
            set { _versionMostRecentValue = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueMostRecentValue); }
        }

        #endregion instance properties

        #region overriden  instance properties

        public override MeasurementClassType MeasurementClass
        {
            get
            {
                if (_isLeastRecent)
                    return MeasurementClassType.LeastRecentValue;
                return MeasurementClassType.MostRecentValue;
            }
        }

        #endregion overriden  instance properties

        #endregion properites;

        #region constructor

        /// <summary>
        /// The parameterless form keeps the most recent sample.
        /// </summary>
        public MostRecentValueMeasurement():this(false)
        {
        }

        public MostRecentValueMeasurement(bool isLeastRecent)
        {
            _isLeastRecent = isLeastRecent;
        }

        /// <summary>
        /// Copies every field, including the version, so a clone starts with the same serialization
        /// layout as its source.
        /// </summary>
        public MostRecentValueMeasurement(MostRecentValueMeasurement copyFrom): base(copyFrom)
        {
            AcceptNullValues = copyFrom.AcceptNullValues;
            _isLeastRecent = copyFrom._isLeastRecent;
            _versionMostRecentValue = copyFrom._versionMostRecentValue;
            _mostRecentTimestamp = copyFrom._mostRecentTimestamp;

            _stringValue = copyFrom._stringValue;
            _doubleValue = copyFrom._doubleValue;
        }

        #region static methods

        /// <summary>
        /// Applies version to the base Measurement parameters first, then gives mostRecentVersion
        /// with this class's version key to RandomizeUtility, so the base fields and this class's
        /// fields can use different versions.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, byte mostRecentVersion,
            IDictionary<string, RandomizeParameter> parameters)
        {
            var result = Measurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(mostRecentVersion, result, CurrentVersionValueMostRecentValue
                , RandomizeMostRecentValueVersionKey);
        }

        #endregion static methods

        #endregion constructors

        #region instance methods

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The version byte is written before the fields whose presence depends on it, so the
            // reader knows the layout before it reaches them.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionMostRecentValue, CurrentVersionValueMostRecentValue));
            writer.Write(_isLeastRecent);
            BinaryFileUtility.WriteDateTime(writer, _mostRecentTimestamp);
            // The string is always written, and the double follows only when the string is null,
            // so a record never holds both.
            BinaryFileUtility.WriteVarString1(writer, _stringValue);
            if (_stringValue == null)
            {
                // Version 1 has no null marker, so a null double is written as 0 and reads back as
                // 0 rather than as null.
                if (_versionMostRecentValue > 1)
                    BinaryFileUtility.WriteNullable(writer, _doubleValue);
                else
                    writer.Write(_doubleValue.GetValueOrDefault());
            }
            // A version 1 record carries no flag here, so after reading one, AcceptNullValues
            // keeps whatever value it had before the read.
            if (_versionMostRecentValue > 1)
            {
                writer.Write(AcceptNullValues);
            }
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            byte tempVersion = reader.ReadByte();
            // A stored version of 0 is read as 1, so such records follow the version 1 layout
            // below.
            if (tempVersion == 0)
                tempVersion = 1;
            // Assigned before the branches below, because they test the field to choose the
            // layout.
            VersionMostRecentValue = tempVersion; 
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
                // A string value means no double was written, so any double left from before the
                // read is cleared.
                _doubleValue = null;
            }
            if (_versionMostRecentValue > 1)
            {
                AcceptNullValues = reader.ReadBoolean();
            }
        }

        public override void Aggregate(IMeasurement measurement)
        {
            // Only another MostRecentValueMeasurement is merged; any other kind is ignored,
            // including by the base class.
            MostRecentValueMeasurement mostRecentMeasurement = measurement as MostRecentValueMeasurement;
            if (mostRecentMeasurement != null)
            {
                base.Aggregate(measurement);
                // The other instance's value is forwarded with its own timestamp, so the normal
                // order rules pick the winner: in most-recent mode with ours at T1 and theirs at
                // T2 > T1, theirs replaces ours.
                if (mostRecentMeasurement._stringValue == null)
                    Aggregate(mostRecentMeasurement._mostRecentTimestamp, mostRecentMeasurement._doubleValue);
                else
                    Aggregate(mostRecentMeasurement._mostRecentTimestamp, mostRecentMeasurement._stringValue);
            }
        }

        public override void Clear()
        {
            base.Clear();
            // MinValue restores the nothing-kept state that Aggregate checks; the least-recent
            // flag, AcceptNullValues and the version are left as they are.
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
            // The version byte is not part of the comparison.
            bool result = base.Equals(other)
                && _isLeastRecent.Equals(other._isLeastRecent)
                && _mostRecentTimestamp.Equals(other._mostRecentTimestamp)
                && String.Equals(_stringValue, other._stringValue)
                && _doubleValue.Equals(other._doubleValue)
                && AcceptNullValues.Equals(other.AcceptNullValues);
            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The version is drawn first because the AcceptNullValues step at the end depends on
            // it.
            VersionMostRecentValue = RandomizeUtility.RandomByte(parameters, RandomizeMostRecentValueVersion);
            _isLeastRecent = RandomizeUtility.RandomBoolean(parameters, RandomizeIsLeastRecent);
            _mostRecentTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeMostRecentTimestamp);
            // String and double are kept exclusive, matching the only combinations that
            // serialization writes and reads back.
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
            // Version 1 does not store the flag, so it is forced to false, which matches what a
            // freshly created instance holds after reading such a record.
            AcceptNullValues = false;
            if (_versionMostRecentValue > 1)
            {
                AcceptNullValues = RandomizeUtility.RandomBoolean(parameters, RandomizeAcceptNullValues);
            }
        }

        /// <summary>
        /// For example - asn1 data - timestamp and string value fields
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="lazyEvaluate"></param>
        /// <param name="objectToEvaluate"></param>
        public void Aggregate<T>(DateTime timestamp, Func<T, string> lazyEvaluate, T objectToEvaluate)
        {
            // compareResult is forced to 0 while nothing is kept, so the first sample passes the
            // order test in either mode; after that, a positive result means the incoming sample
            // is newer.
            int compareResult = _mostRecentTimestamp == DateTime.MinValue? 0: timestamp.CompareTo(_mostRecentTimestamp);
            // Since && binds tighter than ||, this reads as (kept string null and nulls not
            // accepted) or order test. In most-recent mode, with the kept sample at T2 and the
            // incoming one at T1 < T2, the result is -1 and the sample is ignored unless the kept
            // string is null.
            if (_stringValue == null && AcceptNullValues == false
                || (_isLeastRecent ? compareResult <= 0 : compareResult >= 0))
            {
                // The evaluator runs only after the sample has won. A null result is dropped at
                // this point, so the kept value and timestamp stay unchanged even though the order
                // test passed.
                string evaluated = lazyEvaluate(objectToEvaluate);
                if (evaluated == null && AcceptNullValues == false)
                    return;
                _mostRecentTimestamp = timestamp;
                StringValue = evaluated;
            }
        }

        /// <summary>
        /// For example - sip data - timestamp and string value fields
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="value"></param>
        public void Aggregate(DateTime timestamp, string value)
        {
            // Unlike the lazy overload, a null is rejected before any comparison, because the
            // value is already at hand.
            if (value == null && AcceptNullValues == false)
                return;
            int compareResult = _mostRecentTimestamp == DateTime.MinValue? 0: timestamp.CompareTo(_mostRecentTimestamp);
            if (_stringValue == null && AcceptNullValues == false
                || (_isLeastRecent ? compareResult <= 0 : compareResult >= 0))
            {
                _mostRecentTimestamp = timestamp;
                StringValue = value;
            }
        }

        /// <summary>
        /// For example - rtt / latency data - timestamp and double value fields
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="value"></param>
        public void Aggregate(DateTime timestamp, double? value)
        {
            // Null doubles are dropped unless AcceptNullValues is set.
            if (!value.HasValue && !AcceptNullValues)
                return;
            int compareResult = _mostRecentTimestamp == DateTime.MinValue? 0: timestamp.CompareTo(_mostRecentTimestamp);
            // This is the same rule as the string overloads, but it tests the kept double rather
            // than the kept string.
            if (_doubleValue == null && AcceptNullValues == false
                || (_isLeastRecent ? compareResult <= 0: compareResult >= 0))
            {
                _mostRecentTimestamp = timestamp;
                _doubleValue = value;
            }
        }

        #endregion instance methods
    }
}
