/*
 * Keeps every int sample of a measurement in a list on top of the running totals of
 * IntAverageMeasurement, so MeasurementUtility can derive median, standard deviation, geometric
 * mean, percentiles, histograms and Apdex from the full set. Samples come in through the
 * constructors, Aggregate and ReadNoEndOfRecord, and the paths here that add samples leave the
 * sorted flag false. List order is only guaranteed after Sort has run. The cached statistics
 * change only when Update or one of the other Update methods runs. The binary record appends a
 * version byte, optional statistics and the sample list after the base record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.IO; 

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    public class ThinIntMedianMeasurement : IntAverageMeasurement, IEquatable<ThinIntMedianMeasurement>, IRandomize, IThinMedianMeasurement
    {
        /// <summary>
        /// Version byte written after the base record; version 1 also carries three float
        /// statistics, while version 2 writes only the sample list.
        /// </summary>
        public const byte CurrentVersionValueMedian = 2;
        #region Class Name

        public const string ClassName = "ThinIntMedianMeasurement";

        #endregion


        #region Randomization

        public const string RandomizeVersionMedianKey = ClassName + ".Version";
        /// <summary>
        /// Built with the current version under RandomizeVersionMedianKey; Randomize draws the
        /// version byte from it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionMedian = new RandomizeParameter(RandomizeVersionMedianKey, CurrentVersionValueMedian);
        public const string RandomizeValueKey = ClassName + ".Value";
        /// <summary>
        /// Bounds for random samples run from 0 to 65535, because byte.MinValue is 0 and Randomize
        /// draws each sample as a ushort.
        /// </summary>
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, byte.MinValue, ushort.MaxValue);

        #endregion

        #region Version 
        /// <summary>
        /// Set through VersionMedian on read and randomize, so incoming values are checked against
        /// CurrentVersionValueMedian.
        /// </summary>
        byte _versionMedian = CurrentVersionValueMedian;
        #endregion

        #region List Of Measurements

        /// <summary>
        /// Every recorded sample, in arrival order until Sort runs; it is protected so the signed
        /// subclass can append to it directly. The capacity of 128 only presizes the list.
        /// </summary>
        protected List<int> _listMeasurements = new List<int>(128);

        #endregion

        #region Median-Specific Measurements

        /// <summary>
        /// True only after Sort has ordered the list; every append in this class resets it to false
        /// so the next Sort reorders.
        /// </summary>
        bool _isSortedAlready;
        double _geometricMean;
        double _geometricStandardDeviation;
        /// <summary>
        /// Cached statistics, written by the Update methods through out parameters; they go stale
        /// whenever samples are added, until Update runs again.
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
            get { return MeasurementClassType.IntMedian; }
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




        public ThinIntMedianMeasurement()
        { }


        /// <summary>
        /// The base gets a count of one plus the value three more times, and the list gets the same
        /// sample, so CounterMedian and the base count both start at 1.
        /// </summary>
        public ThinIntMedianMeasurement(int value)
            : base(1, value, value, value)
        {
            // start with a count of one
            _listMeasurements.Add(value);
        }
        /// <summary>
        /// The samples are copied into this instance's own list, so later appends to either side
        /// don't affect the other. The sorted flag isn't copied and stays false, so the first Sort
        /// on the copy reorders even if the source was sorted.
        /// </summary>
        public ThinIntMedianMeasurement(ThinIntMedianMeasurement copyFrom)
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
        /// IntAverageMeasurement adjusts the parameters for the requested version first, then that
        /// result goes through RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> geoParameters = IntAverageMeasurement.GetVersionParameters(version, parameters);
            geoParameters = RandomizeUtility.GetVersionParameters(version, geoParameters, CurrentVersionValueMedian, ThinIntMedianMeasurement.RandomizeVersionMedianKey);

            return geoParameters;
        }

        /// <summary>
        /// Reads at or past the end return 0 instead of throwing; with 3 samples, this[5] is 0.
        /// Which sample an index returns depends on whether Sort has run.
        /// </summary>
        public int this[int index]
        {
            get
            {
                int returnValue = 0;
                if (index < _listMeasurements.Count)
                    returnValue = _listMeasurements[index];
                return returnValue;
            }
        }

        /// <summary>
        /// Record layout after the base fields: the version byte, then three floats (median,
        /// standard deviation, geometric mean) only for version 1, then an Int32 count followed by
        /// that many Int32 samples. ReadNoEndOfRecord must read in exactly this order.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // version number
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueMedian));

            // The check runs after validation, because ValidateVersionForWriting receives the
            // field by ref.
            if (_versionMedian == 1)
            {
                writer.Write((float)_median);
                writer.Write((float)_standardDeviation);
                writer.Write((float)_geometricMean);
            }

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
        /// Reads the layout above in the same order. Statistics absent from the stream are zeroed,
        /// and the geometric standard deviation is zeroed at every version. The list is replaced,
        /// not merged, and is marked unsorted.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // Goes through the private setter, so ValidateVersionForReading checks the version
            // before the rest of the record is parsed.
            VersionMedian = reader.ReadByte();
            if (_versionMedian == 1)
            {
                _median = reader.ReadSingle();
                _standardDeviation = reader.ReadSingle();
                _geometricMean = reader.ReadSingle();
            }
            else
            {
                _median = 0;
                _standardDeviation = 0;
                _geometricMean = 0;
            }
            _geometricStandardDeviation = 0;

            _listMeasurements.Clear();
            _isSortedAlready = false;
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                _listMeasurements.Add(reader.ReadInt32());
            }
        }
        /// <summary>
        /// Merges by type. The same class appends its samples. ThinFloatMedianMeasurement samples
        /// are truncated toward zero into ints, so 2.9 becomes 2 and -2.9 becomes -2. Any other
        /// IAverageMeasurement is expanded into Counter copies of its truncated average: an average
        /// of 12.7 with a count of 3 becomes three calls to Aggregate(long) with 12, and each call
        /// goes through ConvertTimingToInt.
        /// </summary>
        public override void Aggregate(IMeasurement measurement)
        {
            // special cast for nodes...
            ThinIntMedianMeasurement other = measurement as ThinIntMedianMeasurement;
            if (other != null)
            {
                // Samples are appended unsorted, so the sorted flag is cleared; the stored median
                // and deviations can be stale until Sort and Update run again.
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
                    for (int item = aboveone?.Count ?? 0, i = 0; i < item; ++i) _listMeasurements.Add((int)aboveone![i]);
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
                            // The copies are added one at a time, so the base totals and the list
                            // both grow by Counter entries; a count of 0 adds nothing.
                            long counter = avg.Counter;
                            long newVal = (long)val.Value;
                            for (long i = 0; i < counter; ++i)
                                Aggregate(newVal);
                        }
                    }
                }
                // cannot aggregate anything else
            }
        }
        /// <summary>
        /// Converts the raw amount with the inherited ConvertTimingToInt, then records the
        /// converted value in both the base totals and the sample list so the two stay in step.
        /// </summary>
        public override void Aggregate(long amount)
        {
            int newValue = ConvertTimingToInt(amount);
            base.Aggregate(newValue);

            _listMeasurements.Add(newValue);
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
            return new ThinIntMedianMeasurement(this);
        }

        /// <summary>
        /// Equal when the base parts, the versions and the sample counts match and the samples
        /// match as multisets. Both lists are sorted in place first, so [3,1] equals [1,3]. This
        /// reorders both instances' lists but leaves their sorted flags unchanged.
        /// </summary>
        public bool Equals(ThinIntMedianMeasurement other)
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
        /// Clears everything and runs the base randomization, then draws a random version. It adds
        /// as many random samples as the base counter then holds, so CounterMedian matches the base
        /// count. Update(false) then refreshes the cached statistics with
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
        /// Widens the indexer result to double, and keeps its 0 for out-of-range indexes.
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
        /// Refreshes the median first, then the standard deviation and geometric mean; each step
        /// writes straight into the cached fields through out parameters.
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
