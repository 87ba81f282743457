using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Same scheme as DoubleAverageMeasurement, but min and max are stored as floats while the
    /// total stays a double.
    /// </summary>
    [Serializable]
    public class FloatAverageMeasurement : Measurement, IEquatable<FloatAverageMeasurement>
    {
        /// <summary>
        /// Total measurement :512 bytes
        /// Version           :1 byte
        /// Max               :4 bytes
        /// Min               :4 bytes
        /// Average           :8 bytes
        /// TOTAL             :529 bytes
        /// </summary>
        public const byte CurrentVersionValueAverage = 1;

        private static readonly RandomizeParameter RandomizeVersionAverage = new RandomizeParameter(RandomizeVersionAverageKey, 1);
        /// <summary>
        ///     Parameter that determines the max for the randomized data
        /// </summary>
        private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter("FloatAverageMeasurement.Max", 500, 5000);
        /// <summary>
        ///     Parameter that determines the min for the randomized data
        /// </summary>
        private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter("FloatAverageMeasurement.Min", 0, 250);
        /// <summary>
        ///     Parameter that determines the total for the randomized data
        /// </summary>
        private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter("FloatAverageMeasurement.Total", 1000, 1000000);

        /// <summary>
        ///     Since 2.1.0
        /// </summary>
        public const string ClassName = "FloatAverageMeasurement";
        /// <summary>
        ///     The Randomize Version Average key for the Randomize Parameter
        /// </summary>
        public const string RandomizeVersionAverageKey = "FloatAverageMeasurement.Version";
        /// <summary>
        ///     The Randomize Max key for the Randomize Parameter
        /// </summary>
        public const string RandomizeMaxKey = "FloatAverageMeasurement.Max";
        /// <summary>
        ///     The Randomize Min key for the Randomize Parameter
        /// </summary>
        public const string RandomizeMinKey = "FloatAverageMeasurement.Min";
        /// <summary>
        ///     The Randomize Total key for the Randomize Parameter
        /// </summary>
        public const string RandomizeTotalKey = "FloatAverageMeasurement.Total";

        private byte _versionAverage = CurrentVersionValueAverage;
        private float _max;
        private float _min;
        /// <summary>
        /// The total stays double so that long runs of float samples keep their precision in the
        /// sum.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051")]
        protected double _total;

        /// <summary>
        ///     Since 2.1.0
        /// </summary>
        /// <value>The Average value</value>
        public double Average
        {
            get
            {
                return _counter <= 0 ? 0 : _total / _counter;
            }
        }

        /// <summary>
        ///     Since 2.1.0
        /// </summary>
        /// <value>The Max value</value>
        public float Max
        {
            get { return _max; }
            set { _max = value; }
        }

        /// <summary>
        ///     Since 2.1.0
        /// </summary>
        /// <value>The Min value</value>
        public float Min
        {
            get { return _min; }
            set { _min = value; }
        }

        /// <summary>
        ///     Since 3.6.2
        /// </summary>
        /// <value>The Total value</value>
        public double Total
        {
            get { return _total; }
            set { _total = value; }
        }

        /// <summary>
        ///     Since 3.6.2
        /// </summary>
        /// <value>The Version Average for the data</value>
        public byte VersionAverage
        {
            get { return _versionAverage; }
            private set
            {
                _versionAverage = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueAverage);
            }
        }

        /// <summary>
        ///     Since 17.1.0
        /// </summary>
        public double? AverageNullable
        {
            get
            {
                return _counter <= 0 ? (double?)null : _total / _counter;
            }
        }

        /// <summary>
        ///     Since 17.1.0
        /// </summary>
        public double? MaxNullable
        {
            get
            {
                // The float min and max widen to double here without loss.
                return _counter <= 0 ? (double?)null : _max;
            }
        }

        /// <summary>
        ///     Since 17.1.0
        /// </summary>
        public override MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.FloatAverage; }
        }

        /// <summary>
        ///     Since 17.1.0
        /// </summary>
        public double? MinNullable
        {
            get
            {
                return _counter <= 0 ? (double?)null : _min;
            }
        }

        /// <summary>
        ///     Since 17.1.0
        /// </summary>
        /// <value>The Total value</value>
        public override double TotalDouble
        {
            get { return _total; }
        }

        /// <summary>
        ///     Since 19.3.0
        /// </summary>
        /// <value>The Total value</value>
        public override double? TotalDoubleNullable
        {
            get
            {
                return _counter <= 0 ? (double?)null : _total;
            }
        }

        /// <summary>
        ///     Since 17.1.0
        /// </summary>
        public override long TotalLong
        {
            get { return (long)_total; }
        }

        /// <summary>
        ///     Since 17.1.0
        /// </summary>
        public double? WeightedAverageNullable
        {
            get
            {
                return AverageNullable;
            }
        }

        /// <summary>
        ///     Constructs the instance.
        /// </summary>
        /// <returns>A instance of a FloatAverageMeasurement.</returns>
        public FloatAverageMeasurement() { }

        /// <summary>
        ///     Constructs the instance.
        /// </summary>
        /// <param name="counter">The counter.</param>
        /// <param name="total">The total.</param>
        /// <param name="min">The min.</param>
        /// <param name="max">The max.</param>
        /// <returns>A instance of a FloatAverageMeasurement.</returns>
        public FloatAverageMeasurement(uint counter, double total, float min, float max)
            : base(counter)
        {
            // An unsigned counter means this constructor can never set a negative count.
            _max = max;
            _min = min;
            _total = total;
        }

        /// <summary>
        ///     Constructs the instance.
        /// </summary>
        /// <param name="copyFrom">An instance of FloatAverageMeasurement.</param>
        /// <returns>A instance of a FloatAverageMeasurement.</returns>
        public FloatAverageMeasurement(FloatAverageMeasurement copyFrom)
            : base(copyFrom)
        {
            _versionAverage = copyFrom._versionAverage;
            _max = copyFrom._max;
            _min = copyFrom._min;
            _total = copyFrom._total;
        }

        /// <summary>
        ///     Only used by the Randomize process. There is no guarantee that this returned list includes all RandomizeParameters of the class or its inherited class.
        ///     This will possibly return a list of null, if the class doesn't require a instantiated IDictionary
        /// </summary>
        /// <returns>IDictionary with relative RandomizeParameters for this class</returns>
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> parametersToReturn = Measurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, parametersToReturn, CurrentVersionValueAverage, RandomizeVersionAverageKey);
        }

        #region Methods : Overrides

        /// <summary>
        ///     Writes data, without an EOR marker.
        ///     <note type="implementnotes">
        ///     This method is not designed to be used outside of the 'Write(BinaryWriter writer)' method
        ///     </note>
        /// </summary>
        /// <param name="writer">BinaryWriter object with write permissions</param>
        /// <exception cref="IOException">
        ///     Cannot write to underlying stream of <paramref name="writer">writer</paramref>
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="writer">writer</paramref> is a null value</exception>
        /// <exception cref="ObjectDisposedException">
        ///     Underlying stream of <paramref name="writer">writer</paramref> is closed
        /// </exception>
        /// <exception cref="IndexOutOfRangeException">Trying to write outside of file boundaries</exception>
        /// <permission cref="System.Security.PermissionSet"><c>FileIOPermission</c>, for reading and appending files at the specified path</permission>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // Field order must match ReadNoEndOfRecord: version byte, total as a double, then min
            // and max as 4-byte floats.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionAverage, CurrentVersionValueAverage));
            writer.Write(_total);
            writer.Write(_min);
            writer.Write(_max);
        }

        /// <summary>
        ///     Reads data, without an EOR marker.
        ///     <note type="implementnotes">
        ///     This method is not designed to be used outside of the 'Read(BinaryReader writer)' method
        ///     </note>
        /// </summary>
        /// <param name="reader">BinaryReader object with read permissions</param>
        /// <exception cref="IOException">
        ///     Cannot read from underlying stream of <paramref name="reader">reader</paramref>
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="reader">reader</paramref> is a null value</exception>
        /// <exception cref="ObjectDisposedException">
        ///     Underlying stream of <paramref name="reader">reader</paramref> is closed
        /// </exception>
        /// <exception cref="IndexOutOfRangeException">Trying to read outside of file boundaries</exception>
        /// <permission cref="System.Security.PermissionSet"><c>FileIOPermission</c>, for reading files at the specified path</permission>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            VersionAverage = reader.ReadByte();
            _total = reader.ReadDouble();
            // Min and max are read as singles because they were written as floats; reading doubles
            // here would misalign the stream.
            _min = reader.ReadSingle();
            _max = reader.ReadSingle();
        }

        /// <summary>
        ///     used for aggregating FloatAverageMeasurements
        /// </summary>
        /// <param name="measurement"> The FloatAverageMeasurement to add</param>
        public override void Aggregate(IMeasurement measurement)
        {
            AggregateLight(measurement);
        }

        /// <summary>
        ///     used for aggregating FloatAverageMeasurements
        /// </summary>
        /// <param name="measurement"> The FloatAverageMeasurement to add</param>
        public override void AggregateLight(IMeasurement measurement)
        {
            // Unlike the double class, this skips on a zero Counter, not on a null
            // CounterNullable.
            if (measurement.Counter == 0)
            {
                return;
            }

            // Same-type input is merged from the private fields directly, without casting through
            // the nullable properties.
            var alpha = measurement as FloatAverageMeasurement;
            if (alpha != null)
            {
                _total += alpha._total;

                if (alpha._min < _min || _counter == 0)
                {
                    _min = alpha._min;
                }

                if (alpha._max > _max || _counter == 0)
                {
                    _max = alpha._max;
                }

                // The counter grows in the base call after the min and max checks, which rely on
                // the old count.
                base.Aggregate(measurement);
                return;
            }

            var beta = measurement as IAverageMeasurement;
            if (beta != null)
            {
                _total += beta.TotalDouble;

                var minNullable = beta.MinNullable;
                var maxNullable = beta.MaxNullable;

                if (minNullable != null)
                {
                    // Clamped to the float range before the cast, so a double below float.MinValue
                    // becomes float.MinValue instead of negative infinity.
                    var valueMin = (float)Math.Max(float.MinValue, (double)minNullable);
                    if (valueMin < _min || _counter == 0)
                    {
                        _min = valueMin;
                    }
                }

                if (maxNullable != null)
                {
                    // Likewise, a double above float.MaxValue becomes float.MaxValue instead of
                    // infinity.
                    var valueMax = (float)Math.Min(float.MaxValue, (double)maxNullable);
                    if (valueMax > _max || _counter == 0)
                    {
                        _max = valueMax;
                    }
                }

                base.Aggregate(measurement);
                return;
            }

            var delta = measurement as GlimpseSimpleMeasurement;
            if (delta != null)
            {
                // This branch updates only total and counter; min and max stay as they were.
                _total += delta.Total;
                _counter += delta.Counter;
            }
        }

        /// <summary>
        ///     used to add a single FloatAverageMeasurement
        /// </summary>
        /// <param name="amount"> the amount to add</param>
        public override void Aggregate(double amount)
        {
            // A sample is clamped to 0..float.MaxValue, so a negative amount counts as 0; for
            // example, -3 adds 0 to the total and can set the min to 0.
            var amt = (float)Math.Min(Math.Max(0, amount), float.MaxValue);
            _total += amt;
            if (amt < _min || _counter == 0)
            {
                _min = amt;
            }

            if (amt > _max || _counter == 0)
            {
                _max = amt;
            }

            // The counter is incremented last so the first-sample checks above still see an empty
            // measurement.
            IncrementCounter(1);
        }

        /// <summary>
        ///     clears the data stored within the measurement
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _total = 0;
            _min = 0;
            _max = 0;
        }

        /// <summary>
        ///     Creates a copy of the FloatAverageMeasurement and the Measurement
        /// </summary>
        /// <returns>A new instance of the current object.</returns>
        public override object Clone()
        {
            return new FloatAverageMeasurement(this);
        }

        #endregion

        public bool Equals(FloatAverageMeasurement other)
        {
            var value = base.Equals(other) &&
                        _versionAverage.Equals(other._versionAverage) &&
                        _max.Equals(other._max) &&
                        _min.Equals(other._min) &&
                        _total.Equals(other._total);

            return value;
        }

        #region IRandomize Members

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first means a zero counter after randomizing leaves min, max and total at
            // 0.
            Clear();

            base.Randomize(parameters);
            VersionAverage = RandomizeUtility.RandomByte(parameters, RandomizeVersionAverage);

            if (_counter <= 0)
            {
                return;
            }

            _max = RandomizeUtility.RandomFloat(parameters, RandomizeMax);
            _min = RandomizeUtility.RandomFloat(parameters, RandomizeMin);
            _total = RandomizeUtility.RandomDouble(parameters, RandomizeTotal);
        }

        #endregion
    }
}
