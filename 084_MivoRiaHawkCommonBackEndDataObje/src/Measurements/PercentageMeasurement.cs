/*
 * Tracks a ratio of two whole-number counts, a part and a whole, and reports it as a percentage
 * that stays null until the whole is positive. The counts grow through Aggregate in three ways:
 * one sample at a time, a part and whole added directly, or another ratio measurement merged in,
 * with double-valued ratios truncated to whole numbers. The version byte, numerator and
 * denominator are written and read in that order after the base Measurement fields, and Randomize
 * fills all three.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    public class PercentageMeasurement:
        Measurement
        , IEquatable<PercentageMeasurement>
        , IRatioMeasurement
    {
        #region class variables

        /// <summary>
        /// Version of this class's own fields, written after the base fields; every assignment
        /// through VersionPct passes through ValidateVersionForReading.
        /// </summary>
        public const byte CurrentVersionValuePct = 1;
        public const string ClassName = "PercentageMeasurement";

        public const string RandomizeVersionPctKey = ClassName + ".Version";

        private static readonly RandomizeParameter RandomizeVersionPct =
            new RandomizeParameter(RandomizeVersionPctKey, (byte)CurrentVersionValuePct);

        public const string RandomizeDenominatorKey = ClassName + ".Denominator";

        private static readonly RandomizeParameter RandomizeDenominator =
            new RandomizeParameter(RandomizeDenominatorKey, 500, 1000);

        public const string RandomizeNumeratorKey = ClassName + ".Numerator";

        private static readonly RandomizeParameter RandomizeNumerator =
            new RandomizeParameter(RandomizeNumeratorKey, 1, 1000);

        #endregion class variables

        #region instance variables


        private byte _versionPct = CurrentVersionValuePct;

        /// <summary>
        /// The whole; CounterNullable and RatioNullable report null while it is zero or negative.
        /// </summary>
        private long _denominator;

        /// <summary>
        /// The part; the single-amount Aggregate overloads raise it only for an amount of exactly
        /// 1.
        /// </summary>
        private long _numerator;

        #endregion instance variables

        #region properties

        #region instance properties

        public long Denominator
        {
            get { return _denominator; }
            set { _denominator = value; }
        }

        public long Numerator
        {
            get { return _numerator; }
            set { _numerator = value; }
        }

        public double Percentage
        {
            // Both counts go to MathUtility.GetPercentage as they stand; callers that need to tell
            // an empty ratio from a real one should use CounterNullable.
            get { return MathUtility.GetPercentage(_numerator, _denominator); }
        }

        public byte VersionPct
        {
            get { return _versionPct; }
            private set { _versionPct = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValuePct); }
        }

        #endregion instance properties

        #region overriden instance properties

        public override double? CounterNullable
        {
            // A zero or negative denominator gives null instead of a percentage: 0 of 0 reports
            // null, while 3 of 4 reports Percentage.
            get { return 0 >= _denominator ? (double?)null : Percentage; }
        }

        public override MeasurementClassType  MeasurementClass 
        {
            get { return MeasurementClassType.Percentage; }
        }

        /// <summary>
        /// Returns the same value as CounterNullable for IRatioMeasurement users.
        /// </summary>
        public double? RatioNullable { get { return CounterNullable; } }

        #endregion overriden instance properties

        #endregion properites;

        #region constructor

        public PercentageMeasurement()
        {
        }

        /// <summary>
        /// Starts with the given part and whole, and the version stays at the current value.
        /// </summary>
        public PercentageMeasurement(long numerator, long denominator)
        {
            _numerator = numerator;
            _denominator = denominator;
        }

        public PercentageMeasurement(PercentageMeasurement copyFrom): base(copyFrom)
        {
            _versionPct = copyFrom._versionPct;

            _numerator = copyFrom._numerator;
            _denominator = copyFrom._denominator;
        }

        #region static methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // A single version is applied both to the base Measurement parameters and to this
            // class's version key.
            var result = Measurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValuePct, RandomizeVersionPctKey);
        }

        #endregion static methods

        #endregion constructors

        #region instance methods

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // Writes the version, then the numerator, then the denominator as two 64-bit integers;
            // ReadNoEndOfRecord must use the same order.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionPct, CurrentVersionValuePct));
            writer.Write(_numerator);
            writer.Write(_denominator);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // The version goes through the VersionPct setter before the two counts are read in the
            // order they were written.
            VersionPct = reader.ReadByte();
            _numerator = reader.ReadInt64();
            _denominator = reader.ReadInt64();
        }

        public override void Aggregate(IMeasurement measurement)
        {
            // Integer ratios are added as they are. Double ratios are cast to long, which
            // truncates each side, so 2.7 of 10.9 adds 2 and 10. Any other measurement kind
            // changes nothing.
            IRatioMeasurement ratioMeasurement = measurement as IRatioMeasurement;
            if (ratioMeasurement != null)
            {
                _numerator += ratioMeasurement.Numerator;
                _denominator += ratioMeasurement.Denominator;
            }
            else
            {
                IRatioMeasurementDouble ratioMEasurementDouble = measurement as IRatioMeasurementDouble;
                if (ratioMEasurementDouble != null)
                {
                    _numerator += (long)ratioMEasurementDouble.Numerator;
                    _denominator += (long)ratioMEasurementDouble.Denominator;
                }
            }
        }

        public override void Aggregate(long amount)
        {
            // Aggregate must be called with 0 or 1 parameter. PercentageMeasurement is built  not  from absolute
            // amount of arriving values - that was done in previous implementation,when Counter was called with
            // large amounts (if for example received number of bytes) and method called like this Counter.Aggregate(325)
            // Now method should be called like this: Counter.Aggregate(325, 1000) - values describe ratio between part and
            // whole - wich is true percentage
            if (1 == amount) _numerator++;
            // Every call counts one sample in the whole, so amounts 1, 0, 1, 5 give a numerator of
            // 2 and a denominator of 4.
            _denominator++;
        }

        public override void Aggregate(double amount)
        {
            // Aggregate must be called with 0 or 1 parameter. PercentageMeasurement is built  not  from absolute
            // amount of arriving values - that was done in previous implementation,when Counter was called with
            // large amounts (if for example received number of bytes) and method called like this Counter.Aggregate(325)
            // Now method should be called like this: Counter.Aggregate(325, 1000) - values describe ratio between part and
            // whole - wich is true percentage
            if (1 == amount) _numerator++;
            // The comparison with 1 is exact, so an amount of 0.999 counts in the whole but not in
            // the part.
            _denominator++;
        }

        public override void Clear()
        {
            // Only the counts are reset; the version keeps its value.
            _numerator = 0;
            _denominator = 0;
        }

        public override object Clone()
        {
            return new PercentageMeasurement(this);
        }

        public bool Equals(PercentageMeasurement other)
        {
            // Compares the version and both counts only.
            bool result = _versionPct.Equals(other._versionPct)
                && _numerator.Equals(other._numerator)
                && _denominator.Equals(other._denominator);
            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            VersionPct = RandomizeUtility.RandomByte(parameters, RandomizeVersionPct);
            // For each count, RandomizeUtility.TryGetValue chooses between the caller's parameter
            // for that key and the default range, and the two counts are drawn independently.
            _numerator = RandomizeUtility.RandomUInt(RandomizeUtility.TryGetValue(RandomizeNumeratorKey, parameters, RandomizeNumerator));
            _denominator = RandomizeUtility.RandomUInt(RandomizeUtility.TryGetValue(RandomizeDenominatorKey, parameters, RandomizeDenominator));
        }

        /// <summary>
        /// Adds a part and a whole together: (325, 1000) and then (75, 1000) leave 400 of 2000.
        /// </summary>
        public void Aggregate(long numerator, long denominator)
        {
            _numerator += numerator;
            _denominator += denominator;
        }

        #endregion instance methods
    }

}
