using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>Represents an measurement that is the median byte, with a smaller memory footprint than measurements of type ByteMeasurement.</summary>
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1036")]
    public class ThinByteMedianMeasurement : ByteAverageMeasurement, IEquatable<ThinByteMedianMeasurement>, IThinMedianMeasurement
    {
        #region Constants
        /// <summary>1</summary>
        public const byte CurrentVersionValueMedian = 1;

        /// <summary>ThinByteMedianMeasurement</summary>
        public new const string ClassName = "ThinByteMedianMeasurement";

        /// <summary>ThinByteMedianMeasurement.Version</summary>
        public const string RandomizeVersionMedianKey = "ThinByteMedianMeasurement.Version";

        /// <summary>ThinByteMedianMeasurement.Value</summary>
        public const string RandomizeValueKey = "ThinByteMedianMeasurement.Value";
        #endregion

        #region Static Fields
        private static readonly RandomizeParameter RandomizeVersionMedian = new RandomizeParameter(RandomizeVersionMedianKey, CurrentVersionValueMedian);
        /// <summary>
        /// The range goes up to 65535, but RandomByte produces a byte value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 0, ushort.MaxValue);
        #endregion

        #region Fields
        private byte _versionMedian = CurrentVersionValueMedian;

        /// <summary>
        /// Every raw sample is kept, and the list grows with the counter; this list is what the
        /// median, deviation and percentile results are derived from.
        /// </summary>
        private List<byte> _listMeasurements = new List<byte>(128);
        /// <summary>
        /// The flag is cleared when samples are added or read, so Sort() sorts again after new data
        /// arrives.
        /// </summary>
        private bool _isSortedAlready = false;

        /// <summary>
        /// These derived statistics are cached; they are refreshed only by the Update methods and
        /// are not kept in step when samples are added.
        /// </summary>
        private double _geometricMean;
        private double _geometricStandardDeviation;
        private double _median;
        private double _standardDeviation;
        #endregion

        #region Properties
        /// <summary>Get or set the geometric mean for the measurement, which is exp(Average(ln(X)).</summary>
        public double GeometricMean
        {
            get { return _geometricMean; }
            set { _geometricMean = value; }
        }

        /// <summary>Get or set the geometric standard deviation for the measurement.</summary>
        public double GeometricStandardDeviation
        {
            get { return _geometricStandardDeviation; }
            set { _geometricStandardDeviation = value; }
        }

        /// <summary>Indicates that the list is sorted already and doesn't need to be sorted again.</summary>
        /// <remarks>This could happen, for example, if you sort it by both the median, and the standard deviation, and then by the geometric standard deviation.</remarks>
        public bool IsSortedAlready
        {
            get { return _isSortedAlready; }
            set { _isSortedAlready = value; }
        }

        /// <summary>Returns the measurement's class type.</summary>
        /// <returns>The class type of the measurement.</returns>
        public override MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.ByteMedian; }
        }

        /// <summary>Get or set the median for the measurement.</summary>
        public double Median
        {
            get { return _median; }
            set { _median = value; }
        }

        /// <summary>Get or set the standard deviation for the measurement, which is sqrt(sum((Xi-mean)^2)/(N-1).</summary>
        public double StandardDeviation
        {
            get { return _standardDeviation; }
            set { _standardDeviation = value; }
        }

        /// <summary>The version of the median class.</summary>
        public byte VersionMedian
        {
            get { return _versionMedian; }
            private set { _versionMedian = ValidateVersionForReading(value, CurrentVersionValueMedian); }
        }

        /// <summary>Get the counter for the number of measurements collected.</summary>
        public int CounterMedian
        {
            // This can differ from the base Counter, for example after aggregating a
            // ThinFloatMedianMeasurement whose list is null.
            get { return _listMeasurements.Count; }
        }

        /// <summary>Returns the GeometricMean double value, declared as a nullable, for histogram support. Returns null if count == 0.</summary>
        public double? GeometricMeanNullable
        {
            // The check uses the base counter rather than the list size, matching the other
            // nullable properties.
            get { return (_counter <= 0) ? (double?) null : _geometricMean; }
        }

        /// <summary>Returns the GeometricStandardDeviation double value, declared as a nullable, for histogram support. Returns null if count == 0.</summary>
        public double? GeometricStandardDeviationNullable
        {
            get { return (_counter <= 0) ? (double?) null : _geometricStandardDeviation; }
        }

        /// <summary>Returns the Median double value, declared as a nullable, for histogram support. Returns null if count == 0.</summary>
        public double? MedianNullable
        {
            get { return (_counter <= 0) ? (double?) null : _median; }
        }

        /// <summary>Returns the StandardDeviation double value, declared as a nullable, for histogram support. Returns null if count == 0.</summary>
        public double? StandardDeviationNullable
        {
            get {  return (_counter <= 0) ? (double?)null : _standardDeviation; }
        }
        #endregion

        #region Constructors
        /// <summary>Default constructor.</summary>
        public ThinByteMedianMeasurement()
            : base()
        {
        }

        /// <summary>Constructor that takes a value as an int and copies it into the measurement.</summary>
        /// <remarks>We explicitly use int since a byte's constructor conflicts with the base short class's constructor, which takes a short.</remarks>
        /// <param name="value">The value to set as the value on this measurement.</param>
        public ThinByteMedianMeasurement(int value)
            : base(1, value, (byte) value, (byte) value)
        {
            // The cast to byte wraps, so 300 becomes 44 in the list, while the base total is built
            // from the uncast int value.
            _listMeasurements.Add((byte)value);
        }

        /// <summary>Copy constructor.</summary>
        public ThinByteMedianMeasurement(ThinByteMedianMeasurement copyFrom)
            : base(copyFrom)
        {
            _versionMedian = copyFrom._versionMedian;

            // AddRange copies the byte values, so the clone's list is independent of the source
            // list.
            _listMeasurements.AddRange(copyFrom._listMeasurements);
            
            // Additional member fields (need to add to copy constructor, clear, and randomize to test new fields automatically)
            _geometricMean = copyFrom._geometricMean;
            _geometricStandardDeviation = copyFrom._geometricStandardDeviation;
            _median = copyFrom._median;
            _standardDeviation = copyFrom._standardDeviation;
        }
        #endregion

        #region Static Methods
        /// <summary>Get version parameters.</summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base average parameters are resolved first, and the median version key is
            // layered on top.
            var randomizeVersionParameters = ByteAverageMeasurement.GetVersionParameters(version, parameters);

            return RandomizeUtility.GetVersionParameters(version, randomizeVersionParameters,
                                                        CurrentVersionValueMedian, RandomizeVersionMedianKey);
        }
        #endregion

        #region Indexers
        /// <summary>Get the value at an index in the list (of unsorted data).</summary>
        /// <param name="index">The index of the value to retrieve.</param>
        public byte this[int index]
        {
            get
            {
                byte value = 0;

                // An index outside the range returns 0 instead of throwing, so callers cannot tell
                // that case apart from a stored 0.
                if (index >=  0 && index < _listMeasurements.Count)
                {
                    value = _listMeasurements[index];
                }

                return value;
            }
        }
        #endregion

        #region Methods
        /// <summary>Write the value to the specified binary writer, excluding the end of record flag.</summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // The version byte comes first, then the Int32 count, then one byte per sample, and
            // ReadNoEndOfRecord expects that order; the derived statistics are not written.
            writer.Write(ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueMedian));

            int count = _listMeasurements.Count;
            writer.Write(count);
            for (int i = 0; i < count; i++)
            {
                writer.Write(_listMeasurements[i]);
            }
        }

        /// <summary>Read the value from the specified binary reader, excluding the end of record flag.</summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // Read the members that were added to this class:
            VersionMedian = reader.ReadByte();
            // The cached statistics are reset to 0 because they are not stored in the stream;
            // Update must be called to recompute them.
            _median = 0;
            _standardDeviation = 0;
            _geometricMean = 0;
            _geometricStandardDeviation = 0;

            _listMeasurements.Clear();
            _isSortedAlready = false;

            // The count comes straight from the stream and is used as the loop bound without any
            // limit check.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                _listMeasurements.Add(reader.ReadByte());
            }
        }

        /// <summary>Aggregate a measurement, combining the crent measurement's value with the specified measurement.</summary>
        /// <param name="measurement">The measurement to aggregate to the current measurement.</param>
        public override void Aggregate(IMeasurement measurement)
        {
            var mymeasurement = measurement as ThinByteMedianMeasurement;
            if (mymeasurement != null)
            {
                // The samples are appended unsorted, so the sort flag is cleared.
                _listMeasurements.AddRange(mymeasurement._listMeasurements);
                _isSortedAlready = false;
                // Increment the counter
                base.Aggregate(measurement);
                return;
            }

            var byteMeasurement = measurement as ThinFloatMedianMeasurement;
            if (byteMeasurement != null)
            {
                var measurementList = byteMeasurement.ListMeasurements;
                // A null list counts as zero samples, yet base.Aggregate still runs, so Counter
                // and CounterMedian can differ afterwards.
                var count = measurementList?.Count ?? 0;

                for (int i = 0; i < count; i++)
                {
                    // Float values are truncated and go through ConvertTimingToByte, like
                    // Aggregate(long).
                    _listMeasurements.Add(Measurement.ConvertTimingToByte((long) measurementList[i]));
                }
                _isSortedAlready = false;

                // Increment the counter
                base.Aggregate(measurement);
                return;
            }

            var averageMeasurement = measurement as IAverageMeasurement;
            if (averageMeasurement != null)
            {
                var averageNullable = averageMeasurement.AverageNullable;
                if (averageNullable != null)
                {
                    // Only the average is available, so each source sample is added as the
                    // truncated average; for example, an average of 12.7 over 3 samples adds 12
                    // three times.
                    var average = (long) averageNullable.Value;
                    var counter = averageMeasurement.Counter;

                    // The loop runs once per source sample, so the cost grows with the source
                    // counter.
                    for (long i = 0; i < counter; i++)
                    {
                        Aggregate(average);
                    }                    
                }
            }
        }

        /// <summary>Aggregate a single long amount, combining the crent measurement's value with the specified amount.</summary>
        /// <param name="amount">The amount to aggregate to the current measurement.</param>
        public override void Aggregate(long amount)
        {
            // Some magicking will occur when the value is larger than what a byte can store
            var amountByte = Measurement.ConvertTimingToByte(amount);

            // The value is converted before both the base update and the list append, so the base
            // Min, Max and Total match the list values.
            base.Aggregate(amountByte);

            _listMeasurements.Add(amountByte);
            _isSortedAlready = false;
        }

        /// <summary>Clears the measurement back to its default state.</summary>
        public override void Clear()
        {
            base.Clear();

            // The version is left unchanged; the list, the flag and the cached statistics are
            // reset.
            _listMeasurements.Clear();

            _isSortedAlready = false;

            // Additional member fields (need to add to copy constructor, clear, and randomize to test new fields automatically)
            _median = 0;
            _standardDeviation = 0;
            _geometricMean = 0;
            _geometricStandardDeviation = 0;
        }

        /// <summary>Clones the measurement by returning a deep copy of it.</summary>
        /// <returns>A clone of this measurement as an object.</returns>
        public override object Clone()
        {
            return new ThinByteMedianMeasurement(this);
        }

        /// <summary>Determines whether this instance of ThinByteMedianMeasurement collection data object equals another ThinByteMedianMeasurement collection data object.</summary>
        /// <param name="other">The ThinByteMedianMeasurement object to compare to this instance.</param>
        /// <returns>True if equal, false otherwise.</returns>
        public bool Equals(ThinByteMedianMeasurement other)
        {
            // Note that although equal doesn't compare the median, standard deviation, or geometric mean, or geometric standard deviation, those values are determined by the measurement list, and thus would be equal if the measurement lists are equal.
            var equals = base.Equals(other) &&
                         _versionMedian.Equals(other._versionMedian) &&
                         CounterMedian.Equals(other.CounterMedian);

            if (equals)
            {
                int measurementCount = CounterMedian;

                if (measurementCount > 0)
                {
                    // Comparing sorted lists makes equality ignore the order in which samples
                    // arrived, but it changes the order of both instances' lists as a side effect.
                    this._listMeasurements.Sort();
                    other._listMeasurements.Sort();

                    for (int i = 0; i < measurementCount; i++)
                    {
                        equals = _listMeasurements[i].Equals(other._listMeasurements[i]);
                        if (!equals)
                        {
                            break;
                        }
                    }
                }
            }

            return equals;
        }

        /// <summary>Randomize.</summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first empties the list, so it ends up holding exactly _counter random
            // samples.
            Clear();
            base.Randomize(parameters);

            VersionMedian = RandomizeUtility.RandomByte(parameters, RandomizeVersionMedian);

            if (_counter > 0)
            {
                for (uint i = 0; i < _counter; i++)
                {
                    var value = RandomizeUtility.RandomByte(parameters, RandomizeValue);
                    _listMeasurements.Add(value);
                }

                // Only the median and standard deviation are computed here; the geometric mean and
                // geometric deviation are passed false.
                Update(false);
            }
        }

        /// <summary>Gets the value at a given index (after sorting).</summary>
        /// <param name="index">The index of the value that you want from the sorted list.</param>
        public double GetValue(int index)
        {
            // This reads the list as it currently stands and is sorted only if Sort() has already
            // run.
            return this[index];
        }

        /// <summary>Sort.</summary>
        public void Sort()
        {
            // Relies on the flag, which is cleared when samples are added or read.
            if (!_isSortedAlready)
            {
                _listMeasurements.Sort();
                _isSortedAlready = true;
            }
        }

        /// <summary>Get a percentile of measurements out of the list (the median is at .5).</summary>
        /// <param name="percentile">The percentile that you want (0-1.0) (.5 is the median).</param>
        /// <returns>The median percentile or null if count == 0.</returns>
        public double? GetPercentileNullable(double percentile)
        {
            // The result is computed by MeasurementUtility from this instance.
            return MeasurementUtility.GetPercentileNullable(this, percentile);
        }

        /// <summary>Update the median, and standard deviation and geometric mean, all in one pass, with optional timer caching if the begin timer was already called.</summary>
        /// <remarks>Not as precise as calling the individual functions on their own because Variance picking up the stdDev is only
        /// precise 0.02%, and GeometricMean is only precise 0.05%. If you're not going to update the geometric mean, call UpdateStandardDeviation()
        /// or just updateStandardDeviationAndGeometricMean(), which is slightly slower (see code to see why).
        /// Will pass the cached median to the Variance() and GeometricMean() function, to speed them up some.</remarks>
        /// <param name="updateGeometricStandardDeviation">Indicate whether to update the geometric mean and standard deviation (CPU heavy calculation!).</param>
        public void Update(bool updateGeometricStandardDeviation)
        {
            // The median is computed first, as the remarks say that the later deviation and
            // geometric mean calls reuse the cached median.
            UpdateMedian();
            UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
        }


        /// <summary>Update the median (if the count is 0, the median is set to zero).</summary>
        public void UpdateMedian()
        {
            MeasurementUtility.UpdateMedian(this, out _median);
        }

        /// <summary>Update the standard deviation (if the count is 0, the median is set to zero) without geometric mean.</summary>
        public void UpdateStandardDeviation()
        {
            MeasurementUtility.UpdateStandardDeviation(this, out _standardDeviation);
        }

        /// <summary>Update the standard deviation and geometric mean (if the count is 0, the median is set to zero). Use the cached median if we are in a cached measurement part of this class.</summary>
        /// <param name="updateGeometricStandardDeviation">Indicate whether to update the geometric mean and standard deviation (CPU heavy calculation!).</param>
        public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateStandardDeviationAndGeometricMean(this, updateGeometricStandardDeviation, out _standardDeviation, out _geometricMean, out _geometricStandardDeviation);
        }

        /// <summary>Update the geometric mean (if the count is 0, the _geometricMean is set to zero).</summary>
        /// <param name="updateGeometricStandardDeviation">Indicate whether to update the geometric mean and standard deviation (CPU heavy calculation!).</param>
        public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateGeometricMean(this, updateGeometricStandardDeviation, out _geometricMean, out _geometricStandardDeviation);
        }

        /// <summary>Generate a histogram using this measurement and the given parameters.</summary>
        /// <param name="intervals">The number of histogram intervals to generate.</param>
        /// <param name="isLogarithmic">Indicates whether the histogram should be logarithmic or linear.</param>
        /// <param name="intervalSize">The interval size for the logarithmic intervals.</param>
        /// <param name="dataMax">The data maximum to use to generate the intervals.</param>
        /// <param name="dataMin">The data minimum to use to generate the intervals.</param>
        /// <param name="useMinOfZero">Indicate whether to set the minimum of the histogram to zero, or to use the the interval min value calculation for intervals (see code).</param>
        /// <param name="allowExtraIntervalBeyondMax">Indicate whether to allow an extra interval for data beyond the max value (or outliers).</param>
        /// <param name="useIntervalsForPercentiles">Indicate whether to use the intervals for percentiles (true) or use the raw data for percentiles (false).</param>
        /// <param name="isStutteredLogarithmic">Indicates whether the logarithmic intervals are stuttered along the base 10 multiples. If true, will add base 10 multiple intervals in between the default intervals.</param>
        /// <param name="stutteredHistogramBase10Multiple">The stuttered base 10 multiple of the histogram class</param>
        /// <returns>A number of visualization histograms populated, up to intervalCount + 1 (to catch outlier data at the end).</returns>
        public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
        {
            return MeasurementUtility.GenerateHistogram(this, intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero, allowExtraIntervalBeyondMax, useIntervalsForPercentiles, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
        }

        /// <summary>Generates the apdex for this measurement.</summary>
        /// <param name="threshold">The low threshold.</param>
        /// <param name="frustrationRatio">The frustration ratio.</param>
        /// <returns>ApdexData.</returns>
        public ApdexData GenerateApdex(float threshold, float frustrationRatio)
        {
            return MeasurementUtility.GenerateApdex(this, threshold, frustrationRatio);
        }
        #endregion
    }
}
