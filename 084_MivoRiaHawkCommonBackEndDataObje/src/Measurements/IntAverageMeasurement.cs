using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// IntAverageMeasurement : Use this measurement to record and calculate a simple integer average, you can also retrieve min, max, average, total
    /// </summary>
    [Serializable]
    public class IntAverageMeasurement : Measurement, IEquatable<IntAverageMeasurement>, IAverageMeasurement
    {
        /// <summary>
        /// current serialization version value of object, incremented if changed
        /// </summary>
        public const byte CurrentVersionValueAverage = 1;

        /// <summary>
        /// The class name for this type
        /// </summary>
        public const string ClassName = "IntAverageMeasurement";

        /// <summary>
        /// configuration key used to pick a random value from configurable range for the Version.
        /// </summary>
        public const string RandomizeVersionAverageKey = ClassName + ".Version";

        /// <summary>
        /// Configuration key used to pick a random value from configurable range for the Max.
        /// </summary>
        public const string RandomizeMaxKey = ClassName + ".Max";

        /// <summary>
        /// Configuration key used to pick a random value from configurable range for the Min.
        /// </summary>
        public const string RandomizeMinKey = ClassName + ".Min";

        /// <summary>
        /// Configuration key used to pick a random value from configurable range for the Total.
        /// </summary>
        public const string RandomizeTotalKey = ClassName + ".Total";

        // pick random values from given ranges
        private static readonly RandomizeParameter RandomizeVersionAverage = new RandomizeParameter(RandomizeVersionAverageKey, CurrentVersionValueAverage);
        /// <summary>
        /// Test-data range for Max; the Min range of 0 to 250 stays below it, so a randomized
        /// instance always has Min less than or equal to Max.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 500L, 5000L);
        private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0L, 250L);
        private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 1000L, 1000000L);

        /// <summary>
        /// average
        /// </summary>
        public double Average
        {
            get
            {
                // Dividing by the counter as a double keeps the fraction; with a total of 10 and a
                // counter of 4 this gives 2.5, not 2. An empty measurement reports 0 instead of
                // dividing by zero.
                return 0 < _counter
                    ? _total / (double)_counter
                    : 0;
            }
        }

        /// <summary>
        /// Indicates the maximum value aggregated.
        /// </summary>
        public int Max { get => _max; set => _max = value; }

        // Store highest value received during the interval
        private int _max;

        /// <summary>
        /// Indicates the minimum value aggregated.
        /// </summary>
        public int Min { get => _min; set => _min = value; }

        // Store lowest value received during the interval
        private int _min;

        /// <summary>
        /// Indicates the total value aggregated.
        /// </summary>
        public long Total { get => _total; set => _total = value; }

        /// <summary>
        /// Indicates the total value aggregated, since derived classes can overwrite this property
        /// </summary>
        protected long _total;

        /// <summary>
        /// Version number for this overall layout that was written during serialization
        /// </summary>
        /// <remarks>
        /// Must throw a <see cref="NotSupportedException"/> if the new value is not supported
        /// </remarks>
        private byte _versionAverage = CurrentVersionValueAverage;

        /// <summary>
        /// Version number for this overall layout that was written during serialization
        /// </summary>
        /// <remarks>
        /// Must throw a <see cref="NotSupportedException"/> if the new value is not supported
        /// </remarks>
        public byte VersionAverage
        {
            get
            {
                return _versionAverage;
            }
            private set
            {
                // Reading goes through validation so a stream written with an unknown layout
                // version is refused instead of being misread.
                _versionAverage = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueAverage);
            }
        }

        /// <summary>
        /// Average - nullable - null if empty
        /// </summary>
        public double? AverageNullable
        {
            get
            {
                // Unlike Average, an empty measurement yields null, so callers can tell "no data"
                // apart from a real average of zero.
                return 0 < _counter
                    ? _total / (double)_counter
                    : default(double?);
            }
        }

        /// <summary>
        /// Maximum value checked thus far - nullable - null if empty
        /// </summary>
        public double? MaxNullable
        {
            get
            {
                // Min and max are only meaningful once something has been counted; while the
                // counter is zero they still hold 0 and are hidden as null.
                return 0 < _counter
                    ? _max
                    : default(double?);
            }
        }

        /// <summary>
        /// return the measurement class
        /// </summary>
        public override MeasurementClassType MeasurementClass
        {
            get
            {
                return MeasurementClassType.IntAverage;
            }
        }

        /// <summary>
        /// Minimum value checked thus far - nullable - null if empty
        /// </summary>
        public double? MinNullable
        {
            get
            {
                return 0 < _counter
                    ? _min
                    : default(double?);
            }
        }

        /// <summary>
        /// TotalDouble
        /// </summary>
        public override double TotalDouble
        {
            get
            {
                return _total;
            }
        }

        /// <summary>
        /// TotalDouble - nullable - null if empty.
        /// </summary>
        public override double? TotalDoubleNullable
        {
            get
            {
                return 0 < _counter
                    ? _total
                    : default(double?);
            }
        }

        /// <summary>
        /// TotalLong
        /// </summary>
        public override long TotalLong
        {
            get
            {
                return _total;
            }
        }

        /// <summary>
        /// Nullable Weighted Average
        /// </summary>
        public double? WeightedAverageNullable
        {
            get
            {
                return AverageNullable;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntAverageMeasurement" /> serialized object.
        /// </summary>
        public IntAverageMeasurement()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntAverageMeasurement" /> class. given a count and initial value.
        /// </summary>
        /// <param name="counter">Number of values to aggregate</param>
        /// <param name="total">Initial value to aggregate</param>
        public IntAverageMeasurement(long counter, int total)
            : this(counter, total, total, total)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntAverageMeasurement" /> class given a counter, total, min and max.
        /// </summary>
        /// <param name="counter">Number of values to aggregate</param>
        /// <param name="total">Initial total value</param>
        /// <param name="min">Initial min value</param>
        /// <param name="max">Initial max value</param>
        public IntAverageMeasurement(long counter, long total, int min, int max)
            : base(counter)
        {
            _max = max;
            _min = min;
            _total = total;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntAverageMeasurement" /> class by copying another IntAverageMeasurement.
        /// </summary>
        /// <param name="copyFrom">Source measurement</param>
        public IntAverageMeasurement(IntAverageMeasurement copyFrom)
            : base(copyFrom)
        {
            _versionAverage = copyFrom._versionAverage;
            _max = copyFrom._max;
            _min = copyFrom._min;
            _total = copyFrom._total;
        }

        /// <summary>
        /// populate a dictionary of hard-coded randomize values
        /// </summary>
        /// <param name="version">Specific version</param>
        /// <param name="parameters">Parameters to inspect</param>
        /// <returns>Returned dictionary with parameters filled</returns>
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> d = Measurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, d, CurrentVersionValueAverage, RandomizeVersionAverageKey);
        }

        /// <inheritdoc/>s
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The average version byte comes after the base fields and before total, min and max;
            // the read order below must match this exactly.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionAverage, CurrentVersionValueAverage));
            writer.Write(_total);
            writer.Write(_min);
            writer.Write(_max);
        }

        /// <inheritdoc/>s
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Assigning through the property runs the version validation; the byte must be read
            // before the fields whose layout it governs.
            VersionAverage = reader.ReadByte();    // Only one version so far.
            _total = reader.ReadInt64();
            // Min and max are four-byte integers on the wire while total is eight bytes, matching
            // the field types.
            _min = reader.ReadInt32();
            _max = reader.ReadInt32();
        }

        /// <inheritdoc/>s
        public override void Aggregate(IMeasurement measurement)
        {
            AggregateLight(measurement);
        }

        /// <inheritdoc/>s
        public override void AggregateLight(IMeasurement measurement)
        {
            // An empty source is skipped entirely, so its zero min and max cannot overwrite real
            // values here.
            if (measurement.Counter == 0)
                return;

            if (measurement is IntAverageMeasurement intAverageMeasurement)
            {
                _total += intAverageMeasurement._total;

                // While this measurement is still empty, the incoming min is taken as it is, since
                // the zero left by Clear is not a real observation.
                if (intAverageMeasurement._min < _min || _counter == 0)
                    _min = intAverageMeasurement._min;

                if (intAverageMeasurement._max > _max || _counter == 0)
                    _max = intAverageMeasurement._max;

                // The counter is added only after min and max are compared, because those
                // comparisons rely on the counter still being zero for an empty target.
                base.Aggregate(measurement);
            }
            else if (measurement is IAverageMeasurement avgMeasurement)
            {
                _total += avgMeasurement.TotalLong;

                double? min = avgMeasurement.MinNullable;
                double? max = avgMeasurement.MaxNullable;

                if (min != null)
                {
                    // A double min from another measurement type is clamped to the int range
                    // before the cast, so a value far below Int32.MinValue does not wrap.
                    int imin = (int)Math.Max(Int32.MinValue, min.Value);
                    if (imin < _min || _counter == 0)
                        _min = imin;
                }

                if (max != null)
                {
                    // The max is clamped to Int32.MaxValue for the same reason before it is
                    // narrowed to int.
                    int imax = (int)Math.Min(Int32.MaxValue, max.Value);
                    if (imax > _max || _counter == 0)
                        _max = imax;
                }

                base.Aggregate(measurement);
            }
            else if (measurement is GlimpseSimpleMeasurement glimpseMeasurement)
            {
                // this will only be used to aggregate actual glimpse measurements. Custom glimpse measurements are not supported.
                _total += glimpseMeasurement.Total;
                // Only the total and the counter move here; min and max are left untouched for
                // this source type.
                _counter += glimpseMeasurement.Counter;
            }
        }

        /// <inheritdoc/>s
        public override void Aggregate(long amount)
        {
            // Unsigned aggregation: negative amounts are raised to 0 and large ones capped at
            // Int32.MaxValue. For example, -5 is stored as 0 and 3,000,000,000 as 2,147,483,647,
            // and the call is still counted.
            int iamount = (int)Math.Min(Math.Max(0, amount), Int32.MaxValue);
            _total += (int)iamount;

            if (iamount < _min || _counter == 0)
                _min = iamount;

            if (iamount > _max || _counter == 0)
                _max = iamount;

            // The counter rises only after the min and max checks, which use a zero counter to
            // recognize the first value.
            IncrementCounter();
        }

        /// <summary>
        /// Aggregate a signed amount
        /// </summary>
        /// <param name="amount">Amount to aggregate</param>
        /// <param name="value">Returned out parameter as a converted int32 value from an int64 amount</param>
        public void AggregateSigned(long amount, out int value)
        {
            // Signed variant: the amount is only clamped to the int range, so negative values are
            // kept. The converted value is returned so the caller can see what was actually
            // stored.
            value = (int)Math.Min(Math.Max(Int32.MinValue, amount), Int32.MaxValue);
            _total += value;

            if (value < _min || _counter == 0)
                _min = value;

            if (value > _max || _counter == 0)
                _max = value;

            IncrementCounter();
        }

        /// <summary>
        /// Clear this measurement to be empty
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _total = 0u;
            _min = 0;
            _max = 0;
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns>New IntAverageMeasurement</returns>
        public override object Clone()
        {
            return new IntAverageMeasurement(this);
        }

        /// <summary>
        /// Equality test.
        /// </summary>
        /// <param name="other">Another IntAverageMeasurement</param>
        /// <returns>Whether it is the same</returns>
        public bool Equals(IntAverageMeasurement other)
        {
            bool b = base.Equals(other) &&
            _versionAverage.Equals(other._versionAverage) &&
            _max.Equals(other._max) &&
            _min.Equals(other._min) &&
            _total.Equals(other._total);

            return b;
        }

        /// <summary>
        /// randomize values based on configurable parameters
        /// </summary>
        /// <param name="parameters">Randomize parameters</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Everything is cleared first so fields that are not randomized when the counter is
            // zero end up as zeros rather than stale values.
            Clear();
            base.Randomize(parameters);

            // The version must be set before the other fields, because it decides the layout that
            // is written later.
            VersionAverage = RandomizeUtility.RandomByte(parameters, RandomizeVersionAverage);

            // Min, max and total are only filled when the base step produced a non-zero counter,
            // which keeps an empty instance all zeros.
            if (0 < _counter)
            {
                _max = RandomizeUtility.RandomInt(parameters, RandomizeMax);
                _min = RandomizeUtility.RandomInt(parameters, RandomizeMin);
                _total = RandomizeUtility.RandomLong(parameters, RandomizeTotal);
            };
        }
    }
}
