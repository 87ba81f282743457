using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>Represents an measurement of averaging, with a smaller memory footprint.</summary>
    [Serializable]
    public class ShortAverageMeasurement : Measurement, IAverageMeasurement, IEquatable<ShortAverageMeasurement>
    {
        #region Constants
        /// <summary>1</summary>
        public const byte CurrentVersionValueAverage = 1;

        /// <summary>ShortAverageMeasurement.Version</summary>
        public const string RandomizeVersionAverageKey = "ShortAverageMeasurement.Version";

        /// <summary>ShortAverageMeasurement.Max</summary>
        public const string RandomizeMaxKey = "ShortAverageMeasurement.Max";

        /// <summary>ShortAverageMeasurement.Min</summary>
        public const string RandomizeMinKey = "ShortAverageMeasurement.Min";

        /// <summary>ShortAverageMeasurement.Total</summary>
        public const string RandomizeTotalKey = "ShortAverageMeasurement.Total";
        #endregion

        #region Static Fields
        /// <summary>
        /// Each key lets test callers override the random range; without an override these defaults
        /// apply.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionAverage = new RandomizeParameter(RandomizeVersionAverageKey, CurrentVersionValueAverage);
        /// <summary>
        /// The max default range 500 to 5000 sits above the min range 0 to 250, so randomized
        /// objects keep Min no greater than Max.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 500, 5000);
        private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 250);
        private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 1000, 1000000);
        #endregion

        #region Fields
        /// <summary>
        /// New instances start at the current version, so a freshly built object writes without a
        /// version change.
        /// </summary>
        private byte _versionAverage = CurrentVersionValueAverage;

        // Additional member fields (need to add to copy constructor, clear, and randomize to test new fields automatically)

        [SuppressMessage("Microsoft.Design", "CA1051")] protected long _total;

        /// <summary>
        /// Min and Max are ushort while Total is long, so single samples are clamped to 0..65535
        /// but the sum of many samples does not overflow early.
        /// </summary>
        private ushort _max;
        private ushort _min;
        #endregion

        #region Properties
        /// <summary>Returns the average... returns 0 if the counter is 0.</summary>
        public double Average
        {
            // A counter of zero gives 0.0 instead of dividing by zero; for example, a total of
            // 1500 over a counter of 4 gives 375.0.
            get { return (_counter <= 0) ? 0.0 : ((double)_total) / ((double)_counter); }
        }

        /// <summary>Maximum value measured.</summary>
        public ushort Max
        {
            get { return _max; }
            set { _max = value; }
        }

        /// <summary>Minimum value measured.</summary>
        public ushort Min
        {
            get { return _min; }
            set { _min = value; }
        }

        /// <summary>The total amount is keeping track of, used to get average.</summary>
        public long Total
        {
            get { return _total; }
            set { _total = value; }
        }

        /// <summary>The version of the average class.</summary>
        public byte VersionAverage
        {
            get { return _versionAverage; }
            // Reading goes through version validation, so a stream written by a newer, unknown
            // class version is rejected here instead of being misread.
            private set { _versionAverage = ValidateVersionForReading(value, CurrentVersionValueAverage); }
        }

        /// <returns>The Average double value, declared as a nullable, for histogram support. Returns null if count == 0.
        /// Better to call this property than the overridden TotalDoubleNullable, because it does a divide.</returns>
        public double? AverageNullable
        {
            // Null rather than 0 tells histogram code that there is no data, which an average of
            // zero would not.
            get { return _counter <= 0 ? null : (double?) (((double)_total) / ((double)_counter)); }
        }

        /// <returns>The Max ushort value, declared as a nullable, for histogram support. Returns null if count == 0.
        /// Better to call this property than the overridden TotalDoubleNullable, it is much quicker.</returns>
        public double? MaxNullable
        {
            // Min and Max stay at 0 while the counter is zero, so the nullable form keeps that 0
            // from looking like a measured value.
            get { return _counter <= 0 ? null : (double?)_max; }
        }

        /// <summary>Returns the measurement's class type.</summary>
        /// <returns>The class type of the measurement.</returns>
        public override MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.ShortAverage; }
        }

        /// <returns>The Min ushort value, declared as a nullable, for histogram support. Returns null if count == 0.
        /// Better to call this property than the overridden TotalDoubleNullable, because it is much quicker.</returns>
        public double? MinNullable
        {
            get { return _counter <= 0 ? null : (double?) _min; }
        }

        /// <returns>The long total value.</returns>
        public override double TotalDouble
        {
            // Unlike TotalDoubleNullable, this returns the raw total even when the counter is
            // zero.
            get { return _total; }
        }

        /// <returns>The long total value, declared as a nullable, for histogram support. Returns null if count == 0.</returns>
        public override double? TotalDoubleNullable
        {
            get { return _counter <= 0 ? null : (double?) _total; }
        }

        /// <returns>The long total value.</returns>
        public override long TotalLong
        {
            get { return _total; }
        }

        /// <returns>The WeightedAverageNullable is the Average for short average measurements.</returns>
        /// <see cref="AverageNullable"/>
        public double? WeightedAverageNullable
        {
            // With no per-sample weights kept, the weighted average equals the plain average.
            get { return AverageNullable; }
        }
        #endregion

        #region Constructors
        /// <summary>Default constructor.</summary>
        public ShortAverageMeasurement()
        {
        }

        /// <summary>Construct an average measurement based on the parameters passed.</summary>
        public ShortAverageMeasurement(uint counter, long total, ushort min, ushort max)
            : base(counter)
        {
            // Values are stored exactly as given; the constructor does not check that min is no
            // greater than max or that the total agrees with the counter.
            _max = max;
            _min = min;
            _total = total;
        }

        /// <summary>Copy constructor.</summary>
        public ShortAverageMeasurement(ShortAverageMeasurement copyFrom)
            : base(copyFrom)
        {
            // The version is copied too, so a clone writes with the same version as its source and
            // compares equal to it.
            _versionAverage = copyFrom._versionAverage;
            _max = copyFrom._max;
            _min = copyFrom._min;
            _total = copyFrom._total;
        }
        #endregion

        #region Static Methods
        /// <summary>Get version parameters.</summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base class parameters are resolved first, and this class's version key is
            // layered on top of them.
            var randomizeVersionParameters = Measurement.GetVersionParameters(version, parameters);

            return RandomizeUtility.GetVersionParameters(version, randomizeVersionParameters, CurrentVersionValueAverage,
                                                         RandomizeVersionAverageKey);
        }
        #endregion

        #region Methods
        /// <summary>Write the value to the specified binary writer, excluding the end of record flag.</summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // The base fields must come first; ReadNoEndOfRecord reads them in this same order,
            // and any change to the order breaks existing streams.
            base.WriteNoEndOfRecord(writer);

            // The field order after the version byte is total (8 bytes), min (2 bytes), max (2
            // bytes), and it must match ReadNoEndOfRecord.
            writer.Write(ValidateVersionForWriting(ref _versionAverage, CurrentVersionValueAverage));
            writer.Write(_total);
            writer.Write(_min);
            writer.Write(_max);
        }

        /// <summary>Read the value from the specified binary reader, excluding the end of record flag.</summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            // The base fields are read before this class's fields, mirroring the order in
            // WriteNoEndOfRecord.
            base.ReadNoEndOfRecord(reader);

            // Read the members that were added to this class:
            VersionAverage = reader.ReadByte();
            // These reads must follow the write order exactly: Int64 total, then UInt16 min, then
            // UInt16 max.
            _total = reader.ReadInt64();
            _min = reader.ReadUInt16();
            _max = reader.ReadUInt16();
        }

        /// <summary>Aggregate measurements, combining the current measurement's value with the specified measurement.
        /// The total values will be combined.
        /// The min value of this measurement will be updated to the min of the two measurements.
        /// The max value of this measurement will be updated to the max of the two measurements.
        /// The counter of this measurement will be incremented by one.</summary>
        /// <param name="measurement">The measurement to aggregate.</param>
        public override void Aggregate(IMeasurement measurement)
        {
            // This class keeps no per-sample data, so full aggregation and light aggregation are
            // the same operation.
            AggregateLight(measurement);
        }

        /// <summary>Aggregate measurements, combining the current measurement's value with the specified measurement.
        /// The total values will be combined.
        /// The min value of this measurement will be updated to the min of the two measurements.
        /// The max value of this measurement will be updated to the max of the two measurements.
        /// The counter of this measurement will be incremented by one.</summary>
        /// <param name="measurement">The measurement to aggregate.</param>
        public override void AggregateLight(IMeasurement measurement)
        {
            // An empty source is skipped entirely, so its default Min and Max of 0 cannot pull
            // this Min down to 0.
            if (measurement.Counter == 0)
            {
                return;
            }

            var myMeasurement = measurement as ShortAverageMeasurement;
            if (myMeasurement != null)
            {
                // The counter is checked before base.Aggregate raises it, so when this object is
                // still empty the source Min and Max are taken as they are.
                _total += myMeasurement._total;

                if (myMeasurement._min < _min || _counter == 0)
                {
                    _min = myMeasurement._min;
                }

                if (myMeasurement._max > _max || _counter == 0)
                {
                    _max = myMeasurement._max;
                }

                // The counter is increased only after Min and Max are updated, because those
                // updates depend on the counter still being zero for an empty target.
                base.Aggregate(measurement);
                return;
            }

            // Any other average type is read through the interface; its double Min and Max are
            // clamped into the ushort range before they are compared.
            var averageMeasurement = measurement as IAverageMeasurement;
            if (averageMeasurement != null)
            {
                _total += averageMeasurement.TotalLong;

                var minNullable = averageMeasurement.MinNullable;
                var maxNullable = averageMeasurement.MaxNullable;

                if (minNullable != null)
                {
                    // A negative minimum is clamped to 0; a fractional part is dropped by the
                    // cast, so 12.9 becomes 12.
                    var min = (ushort)Math.Min(ushort.MaxValue, Math.Max(0.0, minNullable.Value));
                    if (min < _min || _counter == 0)
                    {
                        _min = min;
                    }
                }

                if (maxNullable != null)
                {
                    // A maximum above 65535 is clamped to 65535 instead of wrapping around when
                    // cast.
                    var max = (ushort)Math.Min(ushort.MaxValue, Math.Max(0.0, maxNullable.Value));
                    if (max > _max || _counter == 0)
                    {
                        _max = max;
                    }
                }

                // The counter is increased only after the Min and Max checks have used its old
                // value.
                base.Aggregate(measurement);
                return;
            }

            // This forms the money shot of aggregation, by merging GlimpseSimpleMeasurements, which are gigantic with arbitrary samplings, into ShortAverageMeasurements, which are smaller and consistent.
            var glimpseSimpleMeasurement = measurement as GlimpseSimpleMeasurement;
            if (glimpseSimpleMeasurement != null)
            {
                // This branch adds only the total and the counter; Min and Max are left as they
                // were.
                _total += glimpseSimpleMeasurement.Total;
                // The counter is changed directly here rather than through base.Aggregate.
                _counter += glimpseSimpleMeasurement.Counter;
                return;
            }
        }

        /// <summary>Aggregate a single long amount, combining the crent measurement's value with the specified amount.</summary>
        /// <param name="amount">The amount to aggregate to the current measurement.</param>
        public override void Aggregate(long amount)
        {
            // The amount is clamped to 0..65535 before it is stored; for example, -5 becomes 0 and
            // 70000 becomes 65535, and the total also receives the clamped value.
            var amountShort = (ushort) Math.Min(Math.Max(0, amount), ushort.MaxValue); // Check arguments

            _total += amountShort;

            // On the first sample the counter is 0, so that sample sets both Min and Max even when
            // it is 0.
            if (amountShort < _min || _counter == 0)
            {
                _min = amountShort;
            }

            if (amountShort > _max || _counter == 0)
            {
                _max = amountShort;
            }

            // Increment the counter
            IncrementCounter(1);
        }

        /// <summary>Clears the measurement back to its default state.</summary>
        public override void Clear()
        {
            // The version is left unchanged; only the data is reset.
            base.Clear();

            _total = 0;

            _min = 0;
            _max = 0;
        }

        /// <summary>Clones the measurement by returning a deep copy of it.</summary>
        /// <returns>A clone of this measurement as an object.</returns>
        public override object Clone()
        {
            return new ShortAverageMeasurement(this);
        }

        /// <summary>Determines whether this instance of ShortAverageMeasurement collection data object equals another ShortAverageMeasurement collection data object.</summary>
        /// <param name="other">The ShortAverageMeasurement object to compare to this instance.</param>
        /// <returns>True if equal, false otherwise.</returns>
        public bool Equals(ShortAverageMeasurement other)
        {
            // The equality check includes the version byte, so two objects holding the same data
            // but different versions are not equal.
            var equals = base.Equals(other) &&
                         _versionAverage.Equals(other._versionAverage) &&
                         _max.Equals(other._max) && _min.Equals(other._min) && _total.Equals(other._total);

            return equals;
        }

        /// <summary>Randomize.</summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first makes sure that when the random counter is 0, Min, Max and Total stay
            // 0, which keeps the nullable properties consistent.
            Clear();
            base.Randomize(parameters);

            VersionAverage = RandomizeUtility.RandomByte(parameters, RandomizeVersionAverage);

            // The randomized Total is chosen independently of Min, Max and the counter, so the
            // resulting Average need not lie between Min and Max.
            if (_counter > 0)
            {
                _max = RandomizeUtility.RandomUShort(parameters, RandomizeMax);
                _min = RandomizeUtility.RandomUShort(parameters, RandomizeMin);   

                _total = RandomizeUtility.RandomLong(parameters, RandomizeTotal);
            }
        }

        /// <summary>Get the HTML header rows for the monitor format.</summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var monitor = new HtmlWriter();

            // The column order here must match the cell order in GetMonitorContent.
            monitor.Table().Tr()
                .Th("Counter")
                .Th("Average")
                .Th("Min")
                .Th("Max")
                .TrEnd();

            return monitor.ToString();
        }

        /// <summary>Returns HTML content for monitor.</summary>
        /// <returns>HTML content.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var monitor = new HtmlWriter();

            // The cells follow the same order as the header columns in GetMonitorHeader: Counter,
            // Average, Min, Max.
            monitor.Table()
                .Tr()
                .Td(Counter)
                .Td(Average)
                .Td(Min)
                .Td(Max)
                .TrEnd();

            return monitor.ToString();
        }
        #endregion
    }
}
