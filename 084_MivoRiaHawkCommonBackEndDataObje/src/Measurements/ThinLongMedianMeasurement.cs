/*
 * Keeps every long sample of a measurement in a list on top of the running totals of
 * LongAverageMeasurement, so MeasurementUtility can derive median, standard deviation, geometric
 * mean, percentiles, histograms and Apdex from the full set. Samples arrive through the
 * constructors, Aggregate and ReadNoEndOfRecord, and the paths here that add samples leave the
 * sorted flag false. List order is only guaranteed after Sort. The cached statistics change only
 * when an Update method runs. The binary record appends a version byte, an Int32 count and the
 * Int64 samples after the base record, and never stores statistics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.IO; 

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    public class ThinLongMedianMeasurement : LongAverageMeasurement, IEquatable<ThinLongMedianMeasurement>, IRandomize, IThinMedianMeasurement
    {
        /// <summary>
        /// The only version accepted and written for the median part; at this version the record
        /// carries no statistics.
        /// </summary>
        public const byte CurrentVersionValueMedian = 1;
        #region Class Name

        public const string ClassName = "ThinLongMedianMeasurement";

        #endregion


        #region Randomization

        public const string RandomizeVersionMedianKey = ClassName + ".Version";
        private static readonly RandomizeParameter RandomizeVersionMedian = new RandomizeParameter(RandomizeVersionMedianKey, CurrentVersionValueMedian);
        public const string RandomizeValueKey = ClassName + ".Value";
        /// <summary>
        /// Random samples range from 0 to 65535, drawn as ushort and widened to long when stored.
        /// </summary>
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, byte.MinValue, ushort.MaxValue);

        #endregion

        #region Version 
        byte _versionMedian = CurrentVersionValueMedian;
        #endregion

        #region List Of Measurements

        /// <summary>
        /// Every sample, in arrival order until Sort runs. It is private, so subclasses can't
        /// append to it directly. The capacity of 128 only presizes the list.
        /// </summary>
        List<long> _listMeasurements = new List<long>(128);

        #endregion

        #region Median-Specific Measurements

        /// <summary>
        /// True only after Sort has ordered the list; every append in this class resets it to
        /// false.
        /// </summary>
        bool _isSortedAlready;
        double _geometricMean;
        double _geometricStandardDeviation;
        /// <summary>
        /// Cached statistics, written by the Update methods through out parameters; they stay stale
        /// after appends until Update runs.
        /// </summary>
        double _median;
        double _standardDeviation;

        #endregion

        #region Property Access

        public double GeometricMean
        {
            get { return _geometricMean; }
            set { _geometricMean = value; }
        }

        public double GeometricStandardDeviation
        {
            get { return _geometricStandardDeviation; }
            set { _geometricStandardDeviation = value; }
        }

        /// <summary>
        /// The public setter lets callers mark the list as sorted; setting it to true without
        /// sorting makes Sort skip the reorder.
        /// </summary>
        public bool IsSortedAlready
        {
            get { return _isSortedAlready; }
            set { _isSortedAlready = value; }
        }

        public double Median
        {
            get { return _median; }
            set { _median = value; }
        }

        public double StandardDeviation
        {
            get { return _standardDeviation; }
            set { _standardDeviation = value; }
        }

        public byte VersionMedian
        {
            get
            {
                return _versionMedian;
            }

            private set
            {
                _versionMedian = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueMedian);
            }
        }

        #endregion
        #region Calculated Properties


        public int CounterMedian
        {
            // we do NOT use _counter here because we are only recording high values and not low ones, which ARE counted here
            get { return _listMeasurements.Count; }
        }

        /// <summary>
        /// Each nullable statistic returns null while the base counter is zero, so an empty
        /// measurement reads as no data rather than as 0.
        /// </summary>
        public double? GeometricMeanNullable
        {
            get { return (_counter > 0) ? _geometricMean : (double?)null; }
        }

        public double? GeometricStandardDeviationNullable
        {
            get { return (_counter > 0) ? _geometricStandardDeviation : (double?)null; }
        }

        public override MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.LongMedian; }
        }

        public double? MedianNullable
        {
            get { return (_counter > 0) ? _median : (double?)null; }
        }

        public double? StandardDeviationNullable
        {
            get { return (_counter > 0) ? _standardDeviation : (double?)null; }
        }

        #endregion




        public ThinLongMedianMeasurement()
        { }


        /// <summary>
        /// The base gets a count of one plus the value three more times, and the list gets the same
        /// sample, so both counts start at 1.
        /// </summary>
        public ThinLongMedianMeasurement(long value)
            : base(1, value, value, value)
        {
            // start with a count of one
            _listMeasurements.Add(value);
        }
        /// <summary>
        /// The samples go into this instance's own list, so later appends to either side don't
        /// affect the other. The sorted flag stays false, so the first Sort on the copy reorders.
        /// </summary>
        public ThinLongMedianMeasurement(ThinLongMedianMeasurement copyFrom)
            : base(copyFrom)
        {
            _versionMedian = copyFrom._versionMedian;

            // copying the list will be enough to copy the counter value
            _listMeasurements.AddRange(copyFrom._listMeasurements);

            // copy over percentile values
            GeometricMean = copyFrom.GeometricMean;
            GeometricStandardDeviation = copyFrom.GeometricStandardDeviation;
            Median = copyFrom.Median;
            StandardDeviation = copyFrom.StandardDeviation;
        }

        /// <summary>
        /// LongAverageMeasurement adjusts the parameters for the requested version first, then
        /// RandomizeUtility applies this class's current version and version key to the result.
        /// </summary>
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> geoParameters = LongAverageMeasurement.GetVersionParameters(version, parameters);
            geoParameters = RandomizeUtility.GetVersionParameters(version, geoParameters, CurrentVersionValueMedian, ThinLongMedianMeasurement.RandomizeVersionMedianKey);

            return geoParameters;
        }

        /// <summary>
        /// Reads at or past the end return 0 instead of throwing; with 2 samples, this[2] is 0.
        /// </summary>
        public long this[int index]
        {
            get
            {
                long returnValue = 0;
                if (index < _listMeasurements.Count)
                    returnValue = _listMeasurements[index];
                return returnValue;
            }
        }


        /// <summary>
        /// Record layout after the base fields: the version byte, an Int32 count, then that many
        /// Int64 samples. Unlike the int class, no statistics are written at any version, and
        /// ReadNoEndOfRecord must mirror this order.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // version number
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueMedian));

            // we should always overwrite these values anyway for the client, so we don't need to store them!

            // count of values in list
            int count = _listMeasurements.Count;
            writer.Write(count);
            for (int i = 0; i < count; ++i)
            {
                writer.Write(_listMeasurements[i]);
            }
        }

        /// <summary>
        /// Reads the layout above in the same order and replaces the list rather than merging into
        /// it.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // Goes through the private setter, so ValidateVersionForReading checks the version
            // before the samples are parsed.
            VersionMedian = reader.ReadByte();
            // No statistics are stored in the record, so all four stay zero until an Update method
            // runs.
            _median = 0;
            _standardDeviation = 0;
            _geometricMean = 0;
            _geometricStandardDeviation = 0;

            // overwrite now with correct values
            _listMeasurements.Clear();
            _isSortedAlready = false;
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                _listMeasurements.Add(reader.ReadInt64());
            }
        }

        /// <summary>
        /// Merges by type. The same class appends its samples. ThinFloatMedianMeasurement samples
        /// are truncated toward zero into longs, so 7.8 becomes 7. Any other IAverageMeasurement is
        /// expanded into Counter copies of its truncated average.
        /// </summary>
        public override void Aggregate(IMeasurement measurement)
        {
            // special cast for measurements...
            ThinLongMedianMeasurement other = measurement as ThinLongMedianMeasurement;
            if (other != null)
            {
                // Appended samples leave the list unsorted, so the sorted flag is cleared; the
                // stored median and deviations stay stale until Sort and Update run again.
                _listMeasurements.AddRange(other._listMeasurements);
                _isSortedAlready = false;
                base.Aggregate(measurement);
            }
            else
            {
                ThinFloatMedianMeasurement ToBeMed = measurement as ThinFloatMedianMeasurement;
                if (ToBeMed != null)
                {
                    // A null list counts as empty: nothing is appended, but the base still
                    // aggregates the measurement.
                    List<float>? aboveone = ToBeMed.ListMeasurements;
                    for (int item = aboveone?.Count ?? 0, i = 0; i < item; ++i)
                    {
                        var temp = (long)aboveone![i];
                        _listMeasurements.Add(temp);
                    }
                    _isSortedAlready = false;
                    base.Aggregate(measurement);
                }
                else
                {
                    IAverageMeasurement avg = measurement as IAverageMeasurement;
                    if (avg != null)
                    {
                        double? val = avg.AverageNullable;
                        if (val != null)
                        {
                            // An average of 12.7 with a count of 3 becomes three Aggregate(12)
                            // calls, each adding to both the base totals and the list; a count of
                            // 0 adds nothing.
                            var newVal = (long)val.Value;
                            var counter = avg.Counter;
                            for (long i = 0; i < counter; ++i)
                            {
                                Aggregate(newVal);
                            }
                        }
                    }
                }
                // cannot aggregate anything else
            }

        }
        /// <summary>
        /// Stores the amount unchanged in both the base totals and the list, unlike the int class,
        /// which converts first.
        /// </summary>
        public override void Aggregate(long amount)
        {
            base.Aggregate(amount);

            _listMeasurements.Add(amount);
            _isSortedAlready = false;
        }

        /// <summary>
        /// Resets the base totals, drops every sample and zeroes the cached statistics; the version
        /// byte is kept.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _listMeasurements.Clear();
            _isSortedAlready = false;

            _median = 0;
            _standardDeviation = 0;
            _geometricMean = 0;
            _geometricStandardDeviation = 0;
        }

        public override object Clone()
        {
            return new ThinLongMedianMeasurement(this);
        }

        /// <summary>
        /// Equal when the base parts, the versions, the counts and the samples match as multisets.
        /// Both lists are sorted in place first, so [5,2] equals [2,5], but the sorted flags are
        /// left unchanged.
        /// </summary>
        public bool Equals(ThinLongMedianMeasurement other)
        {
            bool returnValue = base.Equals(other) &&
                _versionMedian.Equals(other._versionMedian) &&
                CounterMedian.Equals(other.CounterMedian);

            if (returnValue) // check values too!!!
            {
                int count = CounterMedian;
                if (0 < count)
                {
                    // make sure both are sorted first!
                    _listMeasurements.Sort();
                    other._listMeasurements.Sort();

                    for (int i = 0; i < count; ++i)
                    {
                        returnValue = _listMeasurements[i].Equals(other._listMeasurements[i]);
                        if (!returnValue)
                        {
                            break;
                        }
                    }
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Clears everything and runs the base randomization, then draws the version. It adds as
        /// many random samples as the base counter then holds, and refreshes the statistics with
        /// updateGeometricStandardDeviation set to false.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            base.Randomize(parameters);
            VersionMedian = RandomizeUtility.RandomByte(parameters, RandomizeVersionMedian);
            if (0 < _counter)
            {
                for (uint i = 0; i < _counter; ++i)
                {
                    _listMeasurements.Add(RandomizeUtility.RandomUShort(parameters, RandomizeValue));
                }

                Update(false);
            }
        }

        /// <summary>
        /// Widens the long sample to double; values above 2^53 can lose precision, and out-of-range
        /// indexes still give 0.
        /// </summary>
        public double GetValue(int index)
        {
            return this[index];
        }
        /// <summary>
        /// Sorts ascending only while the flag says unsorted, so repeated calls do no work until
        /// new samples arrive.
        /// </summary>
        public void Sort()
        {
            if (!_isSortedAlready)
            {
                _listMeasurements.Sort(); //  default is to sort from least to greatest
                _isSortedAlready = true;
            }
        }
        public double? GetPercentileNullable(double percentile)
        {
            return MeasurementUtility.GetPercentileNullable(this, percentile);
        }
        /// <summary>
        /// Refreshes the median first, then the standard deviation and geometric mean, each written
        /// into the cached fields through out parameters.
        /// </summary>
        public void Update(bool updateGeometricStandardDeviation)
        {
            UpdateMedian();
            UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
        }
        public void UpdateMedian()
        {
            MeasurementUtility.UpdateMedian(this, out _median);
        }
        public void UpdateStandardDeviation()
        {
            MeasurementUtility.UpdateStandardDeviation(this, out _standardDeviation);
        }
        public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateStandardDeviationAndGeometricMean(this, updateGeometricStandardDeviation, out _standardDeviation, out _geometricMean, out _geometricStandardDeviation);
        }
        public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateGeometricMean(this, updateGeometricStandardDeviation, out _geometricMean, out _geometricStandardDeviation);
        }
        /// <summary>
        /// Passes this instance and every option to MeasurementUtility; nothing is cached here.
        /// </summary>
        public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
        {
            return MeasurementUtility.GenerateHistogram(this, intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero, allowExtraIntervalBeyondMax,
                useIntervalsForPercentiles, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
        }
        public ApdexData GenerateApdex(float threshold, float frustrationRatio)
        {
            return MeasurementUtility.GenerateApdex(this, threshold, frustrationRatio);
        }

    }


}
