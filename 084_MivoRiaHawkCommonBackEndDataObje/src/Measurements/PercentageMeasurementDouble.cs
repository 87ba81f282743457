/*
 * Tracks a ratio of two double-valued amounts, a part and a whole, and reports it as a percentage
 * that stays null until the whole is positive. The amounts grow through Aggregate: one sample at a
 * time, a part and whole added directly, or another ratio measurement merged in. Integer-valued
 * ratios are widened to double rather than truncated. The version byte and both amounts are
 * written and read in that order after the base Measurement fields, and Randomize fills all three.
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
    public class PercentageMeasurementDouble:
        Measurement
        , IEquatable<PercentageMeasurementDouble>
        , IRatioMeasurementDouble
    {
        #region class variables

        /// <summary>
        /// Version of this class's own fields, written after the base fields; every assignment
        /// through VersionPct passes through ValidateVersionForReading.
        /// </summary>
        public const byte CurrentVersionValuePct = 1;
        public const string ClassName = "PercentageMeasurementDouble";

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
        /// The whole. It has no public setter and changes only through the constructors, Aggregate,
        /// reading, Randomize and Clear.
        /// </summary>
        private double _denominator;

        /// <summary>
        /// The part; the single-amount Aggregate overloads raise it by one only for an amount of
        /// exactly 1.
        /// </summary>
        private double _numerator;

        #endregion instance variables

        #region properties

        #region instance properties

        public double Denominator
        {
            get { return _denominator; }
        }

        public double Numerator
        {
            get { return _numerator; }
        }

        public double Percentage
        {
            // Both amounts go to MathUtility.GetPercentage as they stand; CounterNullable is the
            // form that tells an empty ratio from a real one.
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
            // The test is false for NaN as well as for zero or negative values, so all of these
            // report null; 0.5 of 2.0 reports Percentage.
            get { return 0 < _denominator ? Percentage: (double?)null; }
        }

        public override MeasurementClassType  MeasurementClass 
        {
            get { return MeasurementClassType.PercentageDouble; }
        }

        /// <summary>
        /// Returns the same value as CounterNullable for IRatioMeasurementDouble users.
        /// </summary>
        public double? RatioNullable { get { return CounterNullable; } }

        #endregion overriden instance properties

        #endregion properites;

        #region constructor

        public PercentageMeasurementDouble()
        {
        }

        /// <summary>
        /// Starts with the given part and whole, and the version stays at the current value.
        /// </summary>
        public PercentageMeasurementDouble(double numerator, double denominator)
        {
            _numerator = numerator;
            _denominator = denominator;
        }

        public PercentageMeasurementDouble(PercentageMeasurementDouble copyFrom): base(copyFrom)

        {
            _versionPct = copyFrom._versionPct;

            _numerator = copyFrom._numerator;
            _denominator = copyFrom._denominator;
        }

        #region static methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var result = Measurement.GetVersionParameters(version, parameters);
            // A single version is applied both to the base Measurement parameters and to this
            // class's version key.
            return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValuePct, RandomizeVersionPctKey);
        }

        #endregion static methods

        #endregion constructors

        #region instance methods

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // Writes the version, then the numerator, then the denominator as two doubles;
            // ReadNoEndOfRecord must use the same order.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionPct, CurrentVersionValuePct));
            writer.Write(_numerator);
            writer.Write(_denominator);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // The version goes through the VersionPct setter before the two amounts are read in
            // the order they were written.
            VersionPct = reader.ReadByte();
            _numerator = reader.ReadDouble();
            _denominator = reader.ReadDouble();
        }

        public override void Aggregate(IMeasurement measurement)
        {
            // Double ratios are tried first. Integer ratios are then widened to double rather than
            // truncated, so 3 of 7 from an integer ratio adds exactly 3.0 and 7.0. Any other
            // measurement kind changes nothing.
            IRatioMeasurementDouble ratioMeasurement = measurement as IRatioMeasurementDouble;
            if (ratioMeasurement != null)
            {
                _numerator += ratioMeasurement.Numerator;
                _denominator += ratioMeasurement.Denominator;
            }
            else
            {
                IRatioMeasurement ratioMeasurementDouble = measurement as IRatioMeasurement;
                if (ratioMeasurementDouble != null)
                {
                    _numerator += ratioMeasurementDouble.Numerator;
                    _denominator += ratioMeasurementDouble.Denominator;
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
            // Every call counts one sample in the whole, so amounts 1, 0, 1 give a numerator of
            // 2.0 and a denominator of 3.0.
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
            // Only the amounts are reset; the version keeps its value.
            _numerator = 0.0;
            _denominator = 0.0;
        }

        public override object Clone()
        {
            return new PercentageMeasurementDouble(this);
        }

        public bool Equals(PercentageMeasurementDouble other)
        {
            // Compares the version and both amounts only, using exact double equality.
            bool result = _versionPct.Equals(other._versionPct)
                && _numerator.Equals(other._numerator)
                && _denominator.Equals(other._denominator);
            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            VersionPct = RandomizeUtility.RandomByte(parameters, RandomizeVersionPct);
            // For each amount, RandomizeUtility.TryGetValue chooses between the caller's parameter
            // for that key and the default range, and the two amounts are drawn independently.
            _numerator = RandomizeUtility.RandomDouble(RandomizeUtility.TryGetValue(RandomizeNumeratorKey, parameters, RandomizeNumerator));
            _denominator = RandomizeUtility.RandomDouble(RandomizeUtility.TryGetValue(RandomizeDenominatorKey, parameters, RandomizeDenominator));
        }

        /// <summary>
        /// Adds a part and a whole together: (2.5, 10.0) and then (1.5, 10.0) leave 4.0 of 20.0.
        /// </summary>
        public void Aggregate(double numerator, double denominator)
        {
            _numerator += numerator;
            _denominator += denominator;
        }

        #endregion instance methods
    }

}
