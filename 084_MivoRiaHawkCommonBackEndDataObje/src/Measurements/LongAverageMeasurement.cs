using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// LongAverageMeasurement : Use this measurement to record and calculate a simple integer average, you can also retrieve min, max, average, total
    /// </summary>
    [Serializable]
    public class LongAverageMeasurement : Measurement, IEquatable<LongAverageMeasurement>, IAverageMeasurement
    {
        /// <summary>
        /// current serialization version value of object, incremented if changed
        /// </summary>
        public const byte CurrentVersionValueAverage = 1;

        /// <summary>
        /// The class name for this type
        /// </summary>
        public const string ClassName = "LongAverageMeasurement";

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
                return 0 < _counter
                    ? _total / (double)_counter
                    : 0;
            }
        }

        /// <summary>
        /// Indicates the maximum value aggregated.
        /// </summary>
        public long Max { get => _max; set => _max = value; }

        // Store highest value received during the interval
        private long _max;

        /// <summary>
        /// Indicates the minimum value aggregated.
        /// </summary>
        public long Min { get => _min; set => _min = value; }

        // Store lowest value received during the interval
        private long _min;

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
                return 0 < _counter
                    ? _max
                    : default(double?);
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
        /// return the measurement class
        /// </summary>
        public override MeasurementClassType MeasurementClass
        {
            get
            {
                return MeasurementClassType.LongAverage;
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
		/// Initializes a new instance of the <see cref="LongAverageMeasurement" /> serialized object.
        /// </summary>
        public LongAverageMeasurement()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LongAverageMeasurement" /> class given a counter, total, min and max.
        /// </summary>
        /// <param name="counter">Number of values to aggregate</param>
        /// <param name="total">Initial total value</param>
        /// <param name="min">Initial min value</param>
        /// <param name="max">Initial max value</param>
        public LongAverageMeasurement(uint counter, long total, long min, long max)
            : base(counter)
        {
            // The counter is a uint here, so this constructor cannot build a measurement with a
            // counter above UInt32.MaxValue.
            _max = max;
            _min = min;
            _total = total;
        }

        /// <summary>
		/// Initializes a new instance of the <see cref="LongAverageMeasurement" /> class by copying another LongAverageMeasurement.
        /// </summary>
        /// <param name="copyFrom">Source measurement</param>
        public LongAverageMeasurement(LongAverageMeasurement copyFrom)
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
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionAverage, CurrentVersionValueAverage));
            writer.Write(_total);
            writer.Write(_min);
            // All three values are eight bytes, unlike the int variant, so the two types cannot
            // read each other's streams.
            writer.Write(_max);
        }

        /// <inheritdoc/>s
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // The version byte is read and validated before the fields that depend on it.
            VersionAverage = reader.ReadByte();    // Only one version so far.
            _total = reader.ReadInt64();
            _min = reader.ReadInt64();
            _max = reader.ReadInt64();
        }

        /// <inheritdoc/>s
        public override void Aggregate(IMeasurement measurement)
        {
            AggregateLight(measurement);
        }

        /// <inheritdoc/>s
        public override void AggregateLight(IMeasurement measurement)
        {
            // An empty source is skipped so its zeroed min and max never replace real values.
            if (measurement.Counter == 0)
                return;

            if (measurement is LongAverageMeasurement longAverageMeasurement)
            {
                _total += longAverageMeasurement._total;

                if (longAverageMeasurement._min < _min || _counter == 0)
                    _min = longAverageMeasurement._min;

                if (longAverageMeasurement._max > _max || _counter == 0)
                    _max = longAverageMeasurement._max;

                base.Aggregate(measurement);
            }
            else if (measurement is IAverageMeasurement avgMeasurement)
            {
                _total += avgMeasurement.TotalLong;

                double? min = avgMeasurement.MinNullable;
                double? max = avgMeasurement.MaxNullable;

                if (min != null)
                {
                    // A double min is clamped to the long range before the cast, so an
                    // out-of-range value does not wrap.
                    long lmin = (long)Math.Max(Int64.MinValue, min.Value);
                    if (lmin < _min || _counter == 0)
                        _min = lmin;
                }

                if (max != null)
                {
                    long lmax = (long)Math.Min(Int64.MaxValue, max.Value);
                    if (lmax > _max || _counter == 0)
                        _max = lmax;
                }

                base.Aggregate(measurement);
            }
            else if (measurement is GlimpseSimpleMeasurement glimpseMeasurement)
            {
                // this will only be used to aggregate actual glimpse measurements. Custom glimpse measurements are not supported.
                _total += glimpseMeasurement.Total;
                _counter += glimpseMeasurement.Counter;
            }
        }

        /// <inheritdoc/>s
        public override void Aggregate(long amount)
        {
            // Negative amounts are counted as 0; unlike the int variant there is no upper cap,
            // since the full long range fits.
            amount = Math.Max(0, amount);
            _total += amount;

            if (amount < _min || _counter == 0)
                _min = amount;

            if (amount > _max || _counter == 0)
                _max = amount;

            IncrementCounter();
        }

        /// <summary>
        /// Aggregate an amount with a counter value
        /// </summary>
        /// <param name="numerator">Average amount to aggregate</param>
        /// <param name="denominator">Amount of items</param>
        public void Aggregate(long numerator, long denominator)
        {
            // Only the total is raised to at least 0. Min and max take the raw numerator, so a
            // negative value can still become Min.
            _total += Math.Max(0, numerator);

            if (numerator < _min || _counter == 0)
                _min = numerator;

            if (numerator > _max || _counter == 0)
                _max = numerator;

            // The counter rises by the denominator, so one call can account for several items.
            // With a numerator of 500 and a denominator of 5, the average changes as if five items
            // had been added.
            IncrementCounter(denominator);
        }

        /// <summary>
        /// Clear this measurement to be empty
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _total = 0u;
            _min = 0u;
            _max = 0u;
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns>New LongAverageMeasurement</returns>
        public override object Clone()
        {
            return new LongAverageMeasurement(this);
        }

        /// <summary>
        /// Equality test.
        /// </summary>
        /// <param name="other">Another LongAverageMeasurement</param>
        /// <returns>Whether it is the same</returns>
        public bool Equals(LongAverageMeasurement other)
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
            Clear();
            base.Randomize(parameters);

            VersionAverage = RandomizeUtility.RandomByte(parameters, RandomizeVersionAverage);

            // Min, max and total are only randomized when the counter is non-zero, which keeps an
            // empty instance all zeros.
            if (0 < _counter)
            {
                _max = RandomizeUtility.RandomLong(parameters, RandomizeMax);
                _min = RandomizeUtility.RandomLong(parameters, RandomizeMin);
                _total = RandomizeUtility.RandomLong(parameters, RandomizeTotal);
            };
        }
    }
}
