/*
 * Accumulates unsigned 16-bit samples as a running total, minimum and maximum on top of
 * Measurement, which owns the sample counter. Aggregate(long) adds one sample. AggregateLight
 * merges another measurement through one of three paths: a same-type path, a path for any
 * IAverageMeasurement that clamps min and max into ushort range, and a path for
 * GlimpseSimpleMeasurement that adds only total and count. Average and the nullable views are
 * computed on read from total and counter; the nullable ones give null while the counter is zero.
 * The binary fields follow the base record, headed by their own version byte, which is validated
 * on read.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    public class ShortAverageMeasurement:
        Measurement,
        IAverageMeasurement,
        IEquatable<ShortAverageMeasurement>,
        IRandomize
    {
        public const byte CurrentVersionValueAverage = 1;
        public const string RandomizeVersionAverageKey = "ShortAverageMeasurement.Version";
        public const string RandomizeMaxKey = "ShortAverageMeasurement.Max";
        public const string RandomizeMinKey = "ShortAverageMeasurement.Min";
        public const string RandomizeTotalKey = "ShortAverageMeasurement.Total";

        private ushort _max;
        private ushort _min;
        /// <summary>
        /// Held as a long because ushort samples add up quickly: 40,000 samples at 65,535 each
        /// already reach about 2.6 billion, past int range.
        /// </summary>
        protected long _total;
        /// <summary>
        /// Version of this class's own binary section, separate from the base class version; it is
        /// written and read just before the total.
        /// </summary>
        private byte _versionAverage = CurrentVersionValueAverage;

        #region Properties

        /// <summary>
        /// Returns 0 instead of dividing by zero when there are no samples; with a total of 300 and
        /// a counter of 4 it gives 75.
        /// </summary>
        public double Average => 0 < _counter ? (double)_total / _counter : 0;

        public ushort Max { get => _max; set => _max = value; }

        public ushort Min { get => _min; set => _min = value; }

        /// <summary>Column property.</summary>
        public long Total { get => _total; set => _total = value; }

        public byte VersionAverage
        {
            get => _versionAverage;
            // Every assignment goes through ValidateVersionForReading against
            // CurrentVersionValueAverage; ReadNoEndOfRecord and Randomize both set it this way.
            private set => _versionAverage = ValidateVersionForReading(value, CurrentVersionValueAverage);
        }

        #endregion Properties

        #region IAverageMeasurement Members

        /// <summary>
        /// The cast to double? comes before the division, so the division is done in floating point
        /// and not in integer arithmetic.
        /// </summary>
        public double? AverageNullable => 0 < _counter ? (double?)_total / _counter : null;

        public double? MaxNullable => 0 < _counter ? (double?)_max : null;

        public override MeasurementClassType MeasurementClass => MeasurementClassType.ShortAverage;

        public double? MinNullable => 0 < _counter ? (double?)_min : null;

        /// <summary>
        /// Used when total has no limits, so it can be double or long.
        /// </summary>
        public override double TotalDouble => _total;

        public override double? TotalDoubleNullable => 0 < _counter ? (double?)_total : null;

        public override long TotalLong => _total;

        /// <summary>
        /// Every sample carries the same weight here, so the weighted average is the plain average.
        /// </summary>
        public double? WeightedAverageNullable => AverageNullable;

        #endregion IAverageMeasurement Members

        #region Constructor

        public ShortAverageMeasurement() { }

        public ShortAverageMeasurement(uint counter, long total, ushort min, ushort max)
            : base(counter)
        {
            _max = max;
            _min = min;
            _total = total;
        }

        public ShortAverageMeasurement(ShortAverageMeasurement copyFrom)
            : base(copyFrom)
        {
            _versionAverage = copyFrom._versionAverage;
            _max = copyFrom._max;
            _min = copyFrom._min;
            _total = copyFrom._total;
        }

        /// <summary>
        /// First lets Measurement pick its version-specific parameters, then applies this class's
        /// average version on top of that result.
        /// </summary>
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var versionParameters = Measurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueAverage, RandomizeVersionAverageKey);
        }

        /// <summary>
        /// Field order is base fields, average version, total, min, max; ReadNoEndOfRecord reads
        /// them back in the same order. No end-of-record marker is written at this level.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            writer.Write(ValidateVersionForWriting(ref _versionAverage, CurrentVersionValueAverage));
            writer.Write(_total);
            writer.Write(_min);
            writer.Write(_max);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            VersionAverage = reader.ReadByte();
            _total = reader.ReadInt64();
            _min = reader.ReadUInt16();
            _max = reader.ReadUInt16();
        }

        public override void Aggregate(IMeasurement measurement)
        {
            // Both merge entry points share the same logic.
            AggregateLight(measurement);
        }

        public override void AggregateLight(IMeasurement measurement)
        {
            // A source with no samples is skipped entirely, so its zero min and max can't
            // overwrite real values here.
            if (0 == measurement.Counter)
            {
                return;
            }

            // Update total, min, and max from measurement
            var typedMeasurement = measurement as ShortAverageMeasurement;
            if (typedMeasurement != null)
            {
                _total += typedMeasurement._total;
                // When this instance has no samples yet, its stored min and max of 0 are
                // placeholders, so the source's values replace them unconditionally. For example,
                // an empty instance merging a min of 12 takes 12 instead of keeping 0. These
                // checks run before base.Aggregate is called.
                if (typedMeasurement._min < _min || 0 == _counter)
                {
                    _min = typedMeasurement._min;
                }
                if (typedMeasurement._max > _max || 0 == _counter)
                {
                    _max = typedMeasurement._max;
                }
                base.Aggregate(measurement);
            }
            else
            {
                var typedAverageMeasurement = measurement as IAverageMeasurement;
                if (typedAverageMeasurement != null)
                {
                    _total += typedAverageMeasurement.TotalLong;
                    var measurementMin = typedAverageMeasurement.MinNullable;
                    var measurementMax = typedAverageMeasurement.MaxNullable;
                    if (measurementMin != null)
                    {
                        // Clamps to the ushort range before the cast, and the cast truncates: -3.5
                        // becomes 0, 70000 becomes 65535, and 12.9 becomes 12.
                        var convertedMin = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, measurementMin.Value));
                        if (convertedMin < _min || 0 == _counter)
                        {
                            _min = convertedMin;
                        }
                    }
                    if (measurementMax != null)
                    {
                        var convertedMax = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, measurementMax.Value));
                        if (convertedMax > _max || 0 == _counter)
                        {
                            _max = convertedMax;
                        }
                    }
                    base.Aggregate(measurement);
                }
                else
                {
                    // Last fallback. A measurement that matches none of the three types leaves
                    // this instance unchanged.
                    var typedGlimpseMeasurement = measurement as GlimpseSimpleMeasurement;
                    if (typedGlimpseMeasurement != null)
                    {
                        _total += typedGlimpseMeasurement.Total;
                        // The counter is added directly here rather than through base.Aggregate,
                        // as the other two paths do.
                        _counter += typedGlimpseMeasurement.Counter;
                        // Min and max are not updated, so the average includes this count but min and max won't.
                    }
                }
            }
        }

        public override void Aggregate(long amount)
        {
            // Clamps negative amounts to 0 and large amounts to 65535 before casting, e.g. -5
            // becomes 0, 70000 becomes 65535 and 300 stays 300. The clamped value is what gets
            // added to the total.
            var convertedAmount = (ushort)Math.Min(Math.Max(0, amount), ushort.MaxValue);

            _total += convertedAmount;

            if (convertedAmount < _min || 0 == _counter)
            {
                _min = convertedAmount;
            }

            if (convertedAmount > _max || 0 == _counter)
            {
                _max = convertedAmount;
            }

            // The counter is raised only after the min and max checks, so the zero-counter test
            // above sees the state from before this sample.
            IncrementCounter();
        }

        /// <summary>
        /// Resets the accumulated fields; _versionAverage keeps its current value.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _total = 0;
            _min = 0;
            _max = 0;
        }

        /// <summary>Clone.</summary>
        /// <returns>Clone object.</returns>
        public override object Clone()
        {
            return new ShortAverageMeasurement(this);
        }

        /// <summary>Checks if the current object equals another object.</summary>
        /// <param name="other">The other object to compare to.</param>
        /// <returns>True for the mentioned case.</returns>
        public bool Equals(ShortAverageMeasurement other)
        {
            // The section version takes part in equality, so two instances with equal data but
            // different average versions are not equal.
            var result =
                base.Equals(other)
                && _versionAverage.Equals(other._versionAverage)
                && _max.Equals(other._max)
                && _min.Equals(other._min)
                && _total.Equals(other._total);
            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first so that, when the base randomize leaves the counter at 0, total,
            // min and max stay zero. Max, min and total are drawn independently of each other and
            // of the counter.
            Clear();
            base.Randomize(parameters);
            VersionAverage = RandomizeUtility.RandomByte(parameters, RandomizeVersionAverage);
            if (0 < _counter)
            {
                _max = RandomizeUtility.RandomUShort(parameters, RandomizeMax);
                _min = RandomizeUtility.RandomUShort(parameters, RandomizeMin);
                _total = RandomizeUtility.RandomLong(parameters, RandomizeTotal);
            }
        }

        #endregion Constructor

        #region Serialization

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // Four columns, in the same order as the cells written by GetMonitorContent.
            writer.Table().Tr()
                .Th("Counter")
                .Th("Average")
                .Th("Min")
                .Th("Max")
                .TrEnd();
            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // Average shows 0 for an empty measurement, as the Average property returns.
            writer.Table().Tr()
                .Td(Counter)
                .Td(Average)
                .Td(Min)
                .Td(Max)
                .TrEnd();
            return writer.ToString();
        }
        #endregion Serialization

        #region Members

        /// <summary>
        /// Defaults used by Randomize; each one carries the matching public key constant.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionAverage =
            new RandomizeParameter(RandomizeVersionAverageKey, CurrentVersionValueAverage);
        private static readonly RandomizeParameter RandomizeMax =
            new RandomizeParameter(RandomizeMaxKey, 500, 5000);
        private static readonly RandomizeParameter RandomizeMin =
            new RandomizeParameter(RandomizeMinKey, 0, 250);
        private static readonly RandomizeParameter RandomizeTotal =
            new RandomizeParameter(RandomizeTotalKey, 1000, 1000000);

        #endregion Members
    }
}
