using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Running count, sum, minimum and maximum of double samples, merged from other measurements
    /// and saved to binary after the base Measurement record.
    /// </summary>
    [Serializable]
    public class DoubleAverageMeasurement : Measurement, IEquatable<DoubleAverageMeasurement>
    {
        /// <summary>
        /// Total measurement :512 bytes
        /// Version           :1 byte
        /// Max               :8 bytes
        /// Min               :8 bytes
        /// Average           :8 bytes
        /// TOTAL             :537 bytes
        /// </summary>
        public const byte CurrentVersionValueAverage = 1;

        /// <summary>
        /// Randomized version is always 1, matching CurrentVersionValueAverage, so randomized data
        /// passes the version check in VersionAverage.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionAverage = new RandomizeParameter(RandomizeVersionAverageKey, 1);
        /// <summary>
        ///     Parameter that determines the max for the randomized data
        /// </summary>
        private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter("DoubleAverageMeasurement.Max", 500, 5000);
        /// <summary>
        ///     Parameter that determines the min for the randomized data
        /// </summary>
        private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter("DoubleAverageMeasurement.Min", 0, 250);
        /// <summary>
        ///     Parameter that determines the total for the randomized data
        /// </summary>
        private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter("DoubleAverageMeasurement.Total", 1000, 1000000);

        /// <summary>
        ///     Since 3.6.2
        /// </summary>
        public const string ClassName = "DoubleAverageMeasurement";
        /// <summary>
        ///     The Randomize Version Average key for the Randomize Parameter
        /// </summary>
        public const string RandomizeVersionAverageKey = "DoubleAverageMeasurement.Version";
        /// <summary>
        ///     The Randomize Max key for the Randomize Parameter
        /// </summary>
        public const string RandomizeMaxKey = "DoubleAverageMeasurement.Max";
        /// <summary>
        ///     The Randomize Min key for the Randomize Parameter
        /// </summary>
        public const string RandomizeMinKey = "DoubleAverageMeasurement.Min";
        /// <summary>
        ///     The Randomize Total key for the Randomize Parameter
        /// </summary>
        public const string RandomizeTotalKey = "DoubleAverageMeasurement.Total";

        private byte _versionAverage = CurrentVersionValueAverage;
        private double _max;
        private double _min;
        /// <summary>
        /// Holds the sum of all samples, not the average; Average divides it by _counter on every
        /// read.
        /// </summary>
        protected double _total;
        private bool _isUsedForDataView = false;

        /// <summary>
        ///     Since 3.6.2
        /// </summary>
        /// <value>If This value is Created For Data View Only</value>
        public bool IsUsedForDataView { get { return _isUsedForDataView; } set { _isUsedForDataView = value; } }

        /// <summary>
        ///     Since 2.0
        /// </summary>
        /// <value>The Average value</value>
        public double Average
        {
            get
            {
                // An empty measurement reports 0 rather than dividing by zero; for example a total
                // of 30 over a counter of 4 gives 7.5.
                return _counter <= 0 ? 0 : _total / _counter;
            }
        }

        /// <summary>
        ///     Since 2.0
        /// </summary>
        /// <value>The Max value</value>
        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        /// <summary>
        ///     Since 2.0
        /// </summary>
        /// <value>The Min value</value>
        public double Min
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
                // Every version read from a stream or randomizer goes through this check against
                // CurrentVersionValueAverage.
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
                // Null, not 0, when nothing has been counted, so callers can tell "no data" from a
                // real average of 0.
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
                // Min and max are only meaningful once at least one sample is counted; before that
                // they report null.
                return _counter <= 0 ? (double?)null : _max;
            }
        }

        /// <summary>
        ///     Since 17.1.0
        /// </summary>
        public override MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.DoubleAverage; }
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
            // Truncates toward zero, for example 7.9 becomes 7, and the fraction is lost.
            get { return (long)_total; }
        }

        /// <summary>
        ///     Since 17.1.0
        /// </summary>
        public double? WeightedAverageNullable
        {
            get
            {
                // Every sample has weight one here, so the weighted average equals the plain
                // average.
                return AverageNullable;
            }
        }

        /// <summary>
        ///     Constructs the instance.
        /// </summary>
        /// <returns>A instance of a DoubleAverageMeasurement.</returns>
        public DoubleAverageMeasurement() { }

        /// <summary>
        ///     Constructs the instance.
        /// </summary>
        /// <returns>A instance of a DoubleAverageMeasurement.</returns>
        public DoubleAverageMeasurement(double value)
            : this(1, value, value, value)
        {
        }

        /// <summary>
        ///     Constructs the instance.
        /// </summary>
        /// <param name="counter">The counter.</param>
        /// <param name="total">The total.</param>
        /// <param name="min">The min.</param>
        /// <param name="max">The max.</param>
        /// <returns>A instance of a DoubleAverageMeasurement.</returns>
        public DoubleAverageMeasurement(long counter, double total, double min, double max, bool isUsedForDataView = false)
            : base(counter)
        {
            // The arguments are stored as given; nothing checks that min is at most max or that
            // total fits the counter.
            _max = max;
            _min = min;
            _total = total;
            _isUsedForDataView = isUsedForDataView;
        }

        /// <summary>
        ///     Constructs the instance.
        /// </summary>
        /// <param name="copyFrom">An instance of DoubleAverageMeasurement.</param>
        /// <returns>A instance of a DoubleAverageMeasurement.</returns>
        public DoubleAverageMeasurement(DoubleAverageMeasurement copyFrom)
            : base(copyFrom)
        {
            _versionAverage = copyFrom._versionAverage;
            _max = copyFrom._max;
            _min = copyFrom._min;
            _total = copyFrom._total;
            _isUsedForDataView = copyFrom._isUsedForDataView;
        }

        /// <summary>
        ///     Only used by the Randomize process. There is no guarantee that this returned list includes all RandomizeParameters of the class or its inherited class.
        ///     This will possibly return a list of null, if the class doesn't require a instantiated IDictionary
        /// </summary>
        /// <returns>IDictionary with relative RandomizeParameters for this class</returns>
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Base parameters are gathered first, then the entry for this class's own version key
            // is layered over them.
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
            // The field order here must match ReadNoEndOfRecord exactly: base record, version
            // byte, total, min, max.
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
            // Assigning through the property, not the field, makes the read version pass
            // ValidateVersionForReading.
            VersionAverage = reader.ReadByte();
            _total = reader.ReadDouble();
            _min = reader.ReadDouble();
            _max = reader.ReadDouble();
        }

        /// <summary>
        ///     used for aggregating DoubleAverageMeasurements
        /// </summary>
        /// <param name="measurement"> The DoubleAverageMeasurement to add</param>
        public override void Aggregate(IMeasurement measurement)
        {
            // Full and light aggregation do the same work for this type.
            AggregateLight(measurement);
        }

        /// <summary>
        ///     used for aggregating DoubleAverageMeasurements
        /// </summary>
        /// <param name="measurement"> The DoubleAverageMeasurement to add</param>
        public override void AggregateLight(IMeasurement measurement)
        {
            // A measurement with a null counter has no data, and merging it would reset nothing
            // but could still add its total, so it is skipped.
            if (measurement.CounterNullable == null)
            {
                return;
            }

            // A ratio measurement is merged as one sample of its ratio, not by its count and
            // total.
            var alpha = measurement as IRatioMeasurement;
            if (alpha != null)
            {
                this.AggregateNullable(alpha.RatioNullable);
                return;
            }

            var beta = measurement as IRatioMeasurementDouble;
            if (beta != null)
            {
                this.AggregateNullable(beta.RatioNullable);
                return;
            }

            var charlie = measurement as IAverageMeasurement;
            if (charlie != null)
            {

                // The total is added before min and max are compared, but _counter is still the
                // old count, so the "_counter == 0" checks still see an empty target.
                _total += charlie.TotalDouble;

                var minNullable = charlie.MinNullable;
                var maxNullable = charlie.MaxNullable;

                if (minNullable != null)
                {
                    var valueMin = (double)minNullable;
                    // While this measurement is empty the incoming min is taken as is, since the
                    // stored 0 is not a real sample.
                    if (valueMin < _min || _counter == 0)
                    {
                        _min = valueMin;
                    }
                }

                if (maxNullable != null)
                {
                    var valueMax = (double)maxNullable;
                    if (valueMax > _max || _counter == 0)
                    {
                        _max = valueMax;
                    }
                }

                // The counter grows in the base call, so it must come after the min and max
                // checks, which rely on the old count.
                base.Aggregate(measurement);
                return;
            }

            var delta = measurement as GlimpseSimpleDoubleMeasurement;
            if (delta != null)
            {
                // This branch updates only total and counter; min and max stay as they were.
                _total += delta.TotalDouble;
                _counter += delta.Counter;
            }
        }

        /// <summary>
        ///     used to add a single DoubleAverageMeasurement
        /// </summary>
        /// <param name="amount"> the amount to add</param>
        public override void Aggregate(long amount)
        {
            Aggregate((double)amount);
        }

        private void AggregateNullable(double? amount)
        {
            if (amount != null)
            {
                this.Aggregate((double)amount);
            }
        }

        /// <summary>
        ///     used to add a single DoubleAverageMeasurement
        /// </summary>
        /// <param name="amount"> the amount to add</param>
        public override void Aggregate(double amount)
        {
            _total += amount;
            // The first sample sets both min and max whatever the stored zeros are; for example,
            // samples 5 then 3 give a min of 3 and a max of 5.
            if (amount < _min || _counter == 0)
            {
                _min = amount;
            }

            if (amount > _max || _counter == 0)
            {
                _max = amount;
            }

            // The counter is incremented last so the checks above still see whether this is the
            // first sample.
            IncrementCounter(1);
        }

        /// <summary>
        ///     clears the data stored within the measurement
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // Min and max go back to 0, and the "_counter == 0" checks in Aggregate make the next
            // sample replace them.
            _total = 0;
            _min = 0;
            _max = 0;
        }

        public override object Clone()
        {
            return new DoubleAverageMeasurement(this);
        }

        public bool Equals(DoubleAverageMeasurement other)
        {
            // _isUsedForDataView is not part of equality, so two measurements that differ only in
            // that flag compare equal.
            var value = base.Equals(other) &&
                        _versionAverage.Equals(other._versionAverage) &&
                        _max.Equals(other._max) &&
                        _min.Equals(other._min) &&
                        _total.Equals(other._total);

            return value;
        }

        #endregion

        #region IRandomize Members

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first means a zero counter after randomizing leaves min, max and total at
            // 0.
            Clear();

            base.Randomize(parameters);
            VersionAverage = RandomizeUtility.RandomByte(parameters, RandomizeVersionAverage);

            // An empty measurement keeps zeroed values, so the nullable properties still report
            // null for it.
            if (_counter <= 0)
            {
                return;
            }

            _max = RandomizeUtility.RandomDouble(parameters, RandomizeMax);
            _min = RandomizeUtility.RandomDouble(parameters, RandomizeMin);
            // The three values are drawn independently, so the randomized min is not guaranteed to
            // lie below the total or the average.
            _total = RandomizeUtility.RandomDouble(parameters, RandomizeTotal);
        }

        #endregion
    }
}
