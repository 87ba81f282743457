using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// ByteAverageMeasurement, subclass of Measurement, used for storing averages of byte values.
    /// </summary>
    [Serializable]
    public class ByteAverageMeasurement : Measurement, IAverageMeasurement, IEquatable<ByteAverageMeasurement>
    {
        /// <summary>
        /// CurrentVersion defines the latest version of this data that we write out.
        /// </summary>
        public const byte CurrentVersionValueAverage = 1;
        /// <summary>
        /// ClassName defines the unique value that identifies this class for JSON.
        /// </summary>
        public new const string ClassName = "ByteAverageMeasurement";
        #region VersionNumbers null
        /// <summary>
        /// RandomizeVersion for the version of this class that is Randomized.
        /// </summary>
        public new const string RandomizeVersionAverageKey = "ByteAverageMeasurement.Version";
        /// <summary>
        /// RandomizeMax is the key to the dictionary parameter used for generating random values for the Max
        /// </summary>
        public const string RandomizeMaxKey = "ByteAverageMeasurement.Max";
        /// <summary>
        /// RandomizeMin is the key to the dictionary parameter used for generating random values for the Min
        /// </summary>
        public const string RandomizeMinKey = "ByteAverageMeasurement.Min";
        /// <summary>
        /// RandomizeTotal is the key to the dictionary parameter used for generating random values for the Total
        /// </summary>
        public const string RandomizeTotalKey = "ByteAverageMeasurement.Total";
        #endregion
        /// <summary>
        /// RandomizeVersion for the version of this class that is Randomized.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionAverage = new RandomizeParameter(RandomizeVersionAverageKey, CurrentVersionValueAverage);

        /// <summary>
        /// Max Value
        /// </summary>
        private byte _max;
        /// <summary>
        /// RandomizeMax defines the range when randomizing the value for Max
        /// </summary>
        private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 100, 0xff);
        /// <summary>
        /// Min Value
        /// </summary>
        private byte _min;
        /// <summary>
        /// RandomizeMin defines the range when randomizing the value for Min
        /// </summary>
        private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 10);
        /// <summary>
        /// Total Value
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051")]
        protected long _total;
        /// <summary>
        /// RandomizeTotal defines the range when randomizing the value for Total
        /// </summary>
        private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 1000, 1000000);

        /// <summary>
        /// Average out of bytes.
        /// </summary>
        public double Average
        {
            get
            {
                // With no samples, Average returns 0 instead of dividing by zero. Example: total
                // 300 over counter 4 gives 75.0.
                if (0 >= Counter)
                {
                    return 0;
                }

                return ((double)_total / (double)Counter);
            }
        }

        /// <summary>
        /// Max of bytes.
        /// </summary>
        public byte Max
        {
            get { return _max; }
            set { _max = value; }
        }

        /// <summary>
        /// Min of bytes.
        /// </summary>
        public byte Min
        {
            get { return _min; }
            set { _min = value; }
        }

        /// <summary>
        /// Total of bytes.
        /// </summary>
        public long Total
        {
            get { return _total; }
            set { _total = value; }
        }
        #region VersionNumbers Average
        /// <summary>
        /// VersionAverage of the Version data element.
        /// </summary>
        private byte _versionAverage = CurrentVersionValueAverage;
        /// <summary>
        /// VersionAverage of the Version data element.
        /// </summary>
        public byte VersionAverage
        {
            get { return _versionAverage; }
            // The setter validates the version against CurrentVersionValueAverage, so reading or
            // randomizing an unsupported version goes through that check.
            private set { _versionAverage = ValidateVersionForReading(value, CurrentVersionValueAverage); }
        }
        #endregion
        #region IMeasurement
        /// <inheritdoc />
        public double? AverageNullable
        {
            // Returns null when there are no samples, so callers can tell an empty measurement
            // from a real average of zero.
            get { return (0 >= Counter) ? null : (double?)((double)_total / (double)Counter); }
        }

        /// <inheritdoc />
        public double? MaxNullable
        {
            // Max and Min also report null when empty, because the stored zeros are only
            // placeholders left by Clear.
            get { return (0 >= Counter) ? null : (double?)_max; }
        }

        /// <inheritdoc />
        public override MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.ByteAverage; }
        }

        /// <inheritdoc />
        public double? MinNullable
        {
            get { return (0 >= Counter) ? null : (double?)_min; }
        }
        /// <inheritdoc />
        public double? WeightedAverageNullable
        {
            get { return AverageNullable; }
        }
        /// <inheritdoc />
        public override double TotalDouble
        {
            get { return _total; }
        }

        /// <inheritdoc />
        public override double? TotalDoubleNullable
        {
            get { return (0 >= Counter) ? null : (double?)_total; }
        }

        /// <inheritdoc />
        public override long TotalLong
        {
            get { return _total; }
        }
        #endregion
        #region Constructors, etc.
        /// <summary>
        /// ByteAverageMeasurement test
        /// </summary>
        public ByteAverageMeasurement()
        {
        }
        /// <summary>
        /// ByteAverageMeasurement test
        /// </summary>
        /// <param name="counter">Counter</param>
        /// <param name="total">Value</param>
        /// <param name="min">Value</param>
        /// <param name="max">Value</param>
        public ByteAverageMeasurement(uint counter, long total, byte min, byte max) : base(counter)
        {
            // The counter goes to the base class; total, min and max are taken as given, without
            // checking them against each other.
            _max = max;
            _min = min;
            _total = total;
        }
        /// <summary>
        /// ByteAverageMeasurement test
        /// </summary>
        /// <param name="copyFrom">ByteAverageMeasurement test</param>
        public ByteAverageMeasurement(ByteAverageMeasurement copyFrom) : base(copyFrom)
        {
            _versionAverage = copyFrom._versionAverage;
            _max = copyFrom._max;
            _min = copyFrom._min;
            _total = copyFrom._total;
        }
        /// <summary>
        /// GetVersionParameters of this class, which is normally contained in a Collection Class of another type.
        /// This function is required so that each class has a specific and a collection version number and both can be serialized properly.
        /// </summary>
        /// <param name="version">Byte Version Number</param>
        /// <param name="parameters">Dictionary of parameters</param>
        /// <returns>Updated Dictionary of parameters</returns>
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var updated = Measurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, updated, CurrentVersionValueAverage, RandomizeVersionAverageKey);
        }
        #endregion
        /// <summary>
        /// WriteNoEndOfRecord functions is used to write the full internal data to the binary file.
        /// </summary>
        /// <param name="writer">BinaryWriter for writing the binary data.</param>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // Field order is version, total, min, max, and ReadNoEndOfRecord reads the same order.
            // No end-of-record marker is written here, so more data can follow in the same record.
            writer.Write(ValidateVersionForWriting(ref _versionAverage, CurrentVersionValueAverage));
            writer.Write(_total);
            writer.Write(_min);
            writer.Write(_max);
        }
        /// <summary>
        /// ReadNoEndOfRecord functions is used to read back the full internal data from the binary file.
        /// </summary>
        /// <param name="reader">BinaryReader for reading the binary data.</param>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Read through the property so the stored version is validated like any other incoming
            // version.
            VersionAverage = reader.ReadByte();
            _total = reader.ReadInt64();
            _min = reader.ReadByte();
            _max = reader.ReadByte();
        }
        #region IMeasurement Implementations
        /// <inheritdoc />
        public override void Aggregate(IMeasurement measurement)
        {
            AggregateLight(measurement);
        }

        /// <inheritdoc />
        public override void AggregateLight(IMeasurement measurement)
        {
            // An incoming measurement with no samples adds nothing. Returning early also keeps it
            // from overwriting min and max on an empty target.
            if (0 == measurement.Counter)
            {
                return;
            }
            if (measurement is ByteAverageMeasurement copyMeasurement)
            {
                _total += copyMeasurement._total;
                // When this object has no samples, min and max are placeholder zeros, so the
                // incoming values are taken whatever they are.
                if (copyMeasurement._min < _min || _counter == 0)
                {
                    _min = copyMeasurement._min;
                }
                if (copyMeasurement._max > _max || _counter == 0)
                {
                    _max = copyMeasurement._max;
                }
                // Called after the checks above, which need _counter as it was before the merge.
                base.Aggregate(measurement);
            }
            else if (measurement is IAverageMeasurement averageMeasurement)
            {
                _total += averageMeasurement.TotalLong;
                double? testValueDouble = averageMeasurement.MinNullable;
                if (testValueDouble.HasValue)
                {
                    // A negative minimum is raised to 0 before the byte cast.
                    var novelty = (byte)Math.Max(0, testValueDouble.Value);
                    if (novelty < _min || _counter == 0)
                    {
                        _min = novelty;
                    }
                }

                testValueDouble = averageMeasurement.MaxNullable;
                if (testValueDouble.HasValue)
                {
                    // A maximum above 255 is capped at 255 before the byte cast.
                    var novelty = (byte)Math.Min(0xff, testValueDouble.Value);
                    if (novelty > _max || _counter == 0)
                    {
                        _max = novelty;
                    }
                }
                base.Aggregate(measurement);
            }
            else if (measurement is GlimpseSimpleMeasurement glimpseMeasurement)
            {
                _total += glimpseMeasurement.Total;
                // This branch adds only the total and the count. Min and max are left unchanged,
                // and base.Aggregate is not called.
                _counter += glimpseMeasurement.Counter;
            }
        }

        /// <inheritdoc />
        public override void Aggregate(long amount)
        {
            // The amount is clamped to the byte range before use. Examples: -5 becomes 0, 300
            // becomes 255, 42 stays 42.
            var novelty = (byte)Math.Min(Math.Max(0, amount), 0xff);
            _total += novelty;
            if (novelty < _min || _counter == 0)
            {
                _min = novelty;
            }
            if (novelty > _max || _counter == 0)
            {
                _max = novelty;
            }
            // The counter is incremented last so the _counter == 0 checks above still see the
            // first sample as the first.
            IncrementCounter(1);
        }

        /// <inheritdoc />
        public override void Clear()
        {
            base.Clear();
            _total = 0;
            // Zeroing min and max restores the placeholder state that the _counter == 0 checks
            // rely on.
            _min = 0;
            _max = 0;
        }

        /// <inheritdoc />
        public override object Clone()
        {
            return new ByteAverageMeasurement(this);
        }

        /// <summary>
        /// Equals, used heavily in unit tests.
        /// Also for knowing if the object has been changed or not.
        /// </summary>
        /// <param name="other">ByteAverageMeasurement test</param>
        /// <returns>Bool, if they are equal.</returns>
        public bool Equals(ByteAverageMeasurement other)
        {
            var equals = base.Equals(other)
                         && _versionAverage.Equals(other._versionAverage)
                         && _max.Equals(other._max)
                         && _min.Equals(other._min)
                         && _total.Equals(other._total);
            return equals;
        }

        /// <summary>
        /// Randomize for Unit Test
        /// </summary>
        /// <param name="parameters">Dictionary of Parameters used for the Randomize</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first so no field from an earlier state survives when the randomized
            // Counter is zero.
            Clear();
            base.Randomize(parameters);
            VersionAverage = RandomizeUtility.RandomByte(parameters, RandomizeVersionAverage);
            // Max, min and total are only randomized when there are samples, so an empty
            // measurement stays all zero.
            if (0 < Counter)
            {
                // The ranges keep min within 0 to 10 and max within 100 to 255, so min never
                // exceeds max in test data.
                _max = RandomizeUtility.RandomByte(parameters, RandomizeMax);
                _min = RandomizeUtility.RandomByte(parameters, RandomizeMin);
                _total = RandomizeUtility.RandomLong(parameters, RandomizeTotal);
            }
        }

        /// <inheritdoc />
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table().Tr().Th("Counter").Th("Average").Th("Min").Th("Max").TrEnd();
            return writer.ToString();
        }

        /// <inheritdoc />
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table().Tr().Td(Counter).Td(Average).Td(Min).Td(Max).TrEnd();
            return writer.ToString();
        }
        #endregion
    }
}
