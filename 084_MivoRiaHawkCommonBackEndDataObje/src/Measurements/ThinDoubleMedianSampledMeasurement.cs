/*
 * Collects weighted measurements as pairs of a value and a sampling multiplier, and also passes
 * each one to the base average class, so that a weighted median, percentiles, geometric mean and
 * geometric standard deviation can be derived. Each Aggregate overload appends pairs and clears
 * the sorted flag. Sort then orders the pairs and rebuilds a parallel list of cumulative
 * multiplier positions, which GetSampledValue searches and interpolates over. Derived values are
 * cached in fields and change only when Update, UpdateMedian or the geometric update methods run,
 * so callers must invoke one of them after adding data. Binary reading and writing append the pair
 * list after the base record, and the metric getters pair the cached values with standard errors
 * built from SampledCounter and _counter.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    public class ThinDoubleMedianSampledMeasurement : DoubleAverageSampledMeasurement, System.IEquatable<ThinDoubleMedianSampledMeasurement>, IThinMedianMeasurement
    {
        #region Constants

        /// <summary>
        /// Version of this class's own part of the binary record; it is written after the base
        /// record's data and checked on read through VersionMedian.
        /// </summary>
        public const byte CurrentVersionValueMedian = 1;
        public const string ClassName = "ThinDoubleMedianSampledMeasurement";
        /// <summary>
        /// Keys under which Randomize looks up overrides in the parameter dictionary it receives.
        /// </summary>
        public const string RandomizeVersionMedianKey = "ThinDoubleMedianSampledMeasurement.Version";
        public const string RandomizeValueKey = "ThinDoubleMedianSampledMeasurement.Value";
        public const string RandomizeSamplingMultiplierKey = "ThinDoubleMedianSampledMeasurement.samplingMultiplier";

        private const int InitialSizeOfValues = 128; // start with small collection (that can grow automatically if needed beyond it if needed)

        #endregion Constants

        #region Members

        /// <summary>
        /// Default randomization parameters. The value parameter is built with 0 and int.MaxValue
        /// and the multiplier parameter with 1 and 5; Randomize draws each pair's value and
        /// multiplier through RandomizeUtility with these.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeVersionMedian = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeVersionMedianKey, CurrentVersionValueMedian);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeValue = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeValueKey, 0, int.MaxValue);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeSamplingMultiplier = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeSamplingMultiplierKey, 1, 5);

        private byte _versionMedian = CurrentVersionValueMedian;
        /// <summary>
        /// Item1 holds the measured value and Item2 its sampling multiplier (weight). Entries stay
        /// in insertion order until Sort runs, and Tuple comparison orders them by value first,
        /// then by multiplier.
        /// </summary>
        private List<Tuple<double, double>> _listMeasurements = new List<Tuple<double, double>>(InitialSizeOfValues);
        /// <summary>
        /// True only between a Sort and the next change to the list; Aggregate, Clear and
        /// ReadNoEndOfRecord set it false, so the next Sort reorders the list and rebuilds the
        /// index list.
        /// </summary>
        private bool _isSortedAlready;
        /// <summary>
        /// Cached results; they are zero after Clear or ReadNoEndOfRecord until an Update method
        /// recomputes them.
        /// </summary>
        private double _sampledMedian, _sampledGeometricMean, _sampledGeometricStandardDeviation;
        /// <summary>
        /// Sort fills this with the cumulative multiplier in front of each sorted entry, so
        /// multipliers 2, 3, 1 give 0, 2, 5. Aggregate doesn't touch it, so it matches the pair
        /// list only as of the last Sort.
        /// </summary>
        private List<double> _listIndices; // calculated only when sampling is needed

        public double SampledGeometricMean
        {
            get
            {
                return _sampledGeometricMean;
            }
            set
            {
                _sampledGeometricMean = value;
            }
        }

        public double SampledGeometricStandardDeviation
        {
            get
            {
                return _sampledGeometricStandardDeviation;
            }
            set
            {
                _sampledGeometricStandardDeviation = value;
            }
        }

        /// <summary>
        /// The public setter lets a caller mark the list as sorted, which makes Sort skip both the
        /// sorting and the rebuilding of the index list.
        /// </summary>
        public bool IsSortedAlready
        {
            get
            {
                return _isSortedAlready;
            }
            set
            {
                _isSortedAlready = value;
            }
        }

        public double SampledMedian
        {
            get
            {
                return _sampledMedian;
            }
            set
            {
                _sampledMedian = value;
            }
        }

        /// <summary>
        /// Hides the base class's member of the same name; the private setter passes each byte read
        /// through ValidateVersionForReading against CurrentVersionValueMedian.
        /// </summary>
        public new byte VersionMedian
        {
            get
            {
                return _versionMedian;
            }
            private set
            {
                _versionMedian = MivoRia.Common.Core.IO.BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueMedian);
            }
        }

        /// <summary>
        /// Number of stored pairs, not the sum of their multipliers.
        /// </summary>
        public int CounterMedian
        {
            get
            {
                return _listMeasurements.Count;
            }
        }

        /// <summary>
        /// Null when the base counter _counter is not positive; otherwise the value cached by the
        /// last geometric update.
        /// </summary>
        public double? GeometricMeanNullable
        {
            get { return 0L < _counter ? _sampledGeometricMean : (double?)null; }
        }

        public double? GeometricStandardDeviationNullable
        {
            get { return 0L < _counter ? _sampledGeometricStandardDeviation : (double?)null; }
        }

        public override MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.DoubleMedianSampled; }
        }

        public double? MedianNullable
        {
            get { return 0L < _counter ? _sampledMedian : (double?)null; }
        }

        /// <summary>
        /// Unlike the other nullable properties, this one doesn't check _counter and returns the
        /// base class's SampledStandardDeviation unchanged.
        /// </summary>
        public double? StandardDeviationNullable
        {
            get { return SampledStandardDeviation; }
        }

        #endregion Members

        #region Constructors

        public ThinDoubleMedianSampledMeasurement()
            : base()
        {
        }

        /// <summary>
        /// The sorted flag is not copied, so the copy starts unsorted and its first Sort rebuilds
        /// its index list. The same tuple objects end up in both lists, and because Tuple is
        /// immutable, neither object can change the other's entries.
        /// </summary>
        public ThinDoubleMedianSampledMeasurement(ThinDoubleMedianSampledMeasurement copyFrom)
            : base(copyFrom)
        {
            _versionMedian = copyFrom._versionMedian;
            _listMeasurements.AddRange(copyFrom._listMeasurements);

            _sampledGeometricMean = copyFrom._sampledGeometricMean;
            _sampledGeometricStandardDeviation = copyFrom._sampledGeometricStandardDeviation;
            _sampledMedian = copyFrom._sampledMedian;

            // The index list exists only if the source was sorted at least once. It is copied into
            // a new list, so a later Sort on either object leaves the other unchanged.
            if (null != copyFrom._listIndices)
            {
                _listIndices = new List<double>(copyFrom._listIndices.Count);
                _listIndices.AddRange(copyFrom._listIndices);
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Lets the base class fill its parameters for the given version first, then adds this
        /// class's version entry under RandomizeVersionMedianKey.
        /// </summary>
        public static IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> p = DoubleAverageSampledMeasurement.GetVersionParameters(version, parameters);
            return MivoRia.Common.Core.Randomize.RandomizeUtility.GetVersionParameters(version, p, CurrentVersionValueMedian, RandomizeVersionMedianKey);
        }

        #endregion Properties

        #region Getters and Setters

        /// <summary>
        /// Returns the value (Item1) at a position in the current list order, or 0 for an index
        /// outside the list, so an out-of-range read looks the same as a stored zero.
        /// </summary>
        public double this[int index]
        {
            get
            {
                double result = 0;
                if (0 <= index && index < _listMeasurements.Count)
                {
                    result = _listMeasurements[index].Item1;
                }
                return result;
            }
        }

        #endregion Getters and Setters

        #region Methods

        /// <summary>
        /// Record layout after the base fields is one version byte, an Int32 pair count, then each
        /// pair as two doubles with the value before the multiplier; ReadNoEndOfRecord reads them
        /// back in exactly this order.
        /// </summary>
        public override void WriteNoEndOfRecord(System.IO.BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The byte written is whatever ValidateVersionForWriting returns for the field, which
            // it receives by reference.
            writer.Write(MivoRia.Common.Core.IO.BaseVersionedData.ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueMedian));
            int countMeasurements = _listMeasurements.Count;
            writer.Write(countMeasurements);
            for (int ix = 0; ix < countMeasurements; ix++)
            {
                Tuple<double, double> doubleIsDouble = _listMeasurements[ix];
                writer.Write(doubleIsDouble.Item1);
                writer.Write(doubleIsDouble.Item2);
            }
        }

        public override void ReadNoEndOfRecord(System.IO.BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            VersionMedian = reader.ReadByte();
            // Cached results are not part of the record, so they are zeroed here and stay zero
            // until an Update method runs on the loaded pairs.
            _sampledGeometricMean = _sampledGeometricStandardDeviation = _sampledMedian = 0;
            _listMeasurements.Clear();
            _isSortedAlready = false;
            // A count of zero or less leaves the list empty.
            int countMeasurements = reader.ReadInt32();
            for (int ix = 0; ix < countMeasurements; ix++)
            {
                double value = reader.ReadDouble();
                double sampling = reader.ReadDouble();
                _listMeasurements.Add(new Tuple<double, double>(value, sampling));
            }
        }

        /// <summary>
        /// Only another instance of this class is merged: its pairs are appended and then the base
        /// class combines its own state. Any other measurement type is ignored without error.
        /// </summary>
        public override void Aggregate(IMeasurement measurement)
        {
            ThinDoubleMedianSampledMeasurement thinFloatMedianMeasurement = measurement as ThinDoubleMedianSampledMeasurement;
            if (null != thinFloatMedianMeasurement)
            {
                _listMeasurements.AddRange(thinFloatMedianMeasurement._listMeasurements);
                _isSortedAlready = false;

                base.Aggregate(measurement);
            }
        }

        /// <summary>
        /// Both single-value overloads record the amount with a multiplier of 1, that is, as one
        /// unsampled observation.
        /// </summary>
        public override void Aggregate(long amount)
        {
            Aggregate(amount, 1);
        }

        public override void Aggregate(double amount)
        {
            Aggregate(amount, 1);
        }

        /// <summary>
        /// The base class receives the amount and multiplier first, then the pair is appended here;
        /// cached statistics are not refreshed.
        /// </summary>
        public override void Aggregate(double amount, double samplingMultiplier)
        {
            base.Aggregate(amount, samplingMultiplier);
            _listMeasurements.Add(new Tuple<double, double>(amount, samplingMultiplier));
            _isSortedAlready = false;
        }

        public override void Clear()
        {
            base.Clear();
            _listMeasurements.Clear();
            if (null != _listIndices)
            {
                _listIndices.Clear();
            }
            _sampledGeometricMean = _sampledGeometricStandardDeviation = _sampledMedian = 0;
            _isSortedAlready = false;
        }

        /// <summary>
        /// Builds the copy through the copy constructor, so the pair list and index list are new
        /// lists.
        /// </summary>
        public override object Clone()
        {
            return new ThinDoubleMedianSampledMeasurement(this);
        }

        /// <summary>
        /// Compares base state, version and pair count first, then sorts both pair lists in place
        /// and compares them entry by entry. Two measurements holding the same pairs in a different
        /// insertion order are therefore equal, and calling this reorders both objects' lists as a
        /// side effect.
        /// </summary>
        public bool Equals(ThinDoubleMedianSampledMeasurement /*!*/other)
        {
            bool result = base.Equals(other) && _versionMedian.Equals(other._versionMedian) && CounterMedian.Equals(other.CounterMedian);
            if (result)
            {
                int countMeasurements = CounterMedian;
                if (0 < countMeasurements)
                {
                    _listMeasurements.Sort();
                    other._listMeasurements.Sort();
                    for (int ix = 0; ix < countMeasurements; ix++)
                    {
                        result = _listMeasurements[ix].Equals(other._listMeasurements[ix]);
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Clears everything and lets the base class randomize its fields. It then creates as many
        /// random pairs as Counter reports and recomputes the median and geometric mean through
        /// Update(false), so the geometric standard deviation stays 0.
        /// </summary>
        public override void Randomize(IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            Clear();
            base.Randomize(parameters);
            VersionMedian = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeVersionMedian);
            if (0 < Counter)
            {
                for (uint ix = 0; ix < Counter; ix++)
                {
                    double value = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomDouble(parameters, RandomizeValue);
                    double sampling = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomDouble(parameters, RandomizeSamplingMultiplier);
                    _listMeasurements.Add(new Tuple<double, double>(value, sampling));
                }
                Update(false);
            }
        }

        public double GetValue(int index)
        {
            return this[index];
        }

        /// <summary>
        /// Returns the multiplier (Item2) at a position in the current list order, or 0 when the
        /// index is out of range.
        /// </summary>
        public double GetSamplingMultiplier(int index)
        {
            double result = 0;
            if (0 <= index && index < _listMeasurements.Count)
            {
                result = _listMeasurements[index].Item2;
            }
            return result;
        }

        /// <summary>
        /// Maps a fractional position on the cumulative-multiplier scale to a value, using the
        /// index list that Sort builds; it returns 0 when Sort hasn't run or the list is empty.
        /// </summary>
        public double GetSampledValue(double index)
        {
            int countSampledValues = null != _listIndices ? _listIndices.Count : 0;
            if (0 == countSampledValues)
            {
                return 0;
            }
            else
            {
                // An exact hit means the position is where a stored entry starts, so that entry's
                // value is returned unchanged.
                int indexOfIndex = _listIndices.BinarySearch(index);
                if (0 <= indexOfIndex)
                {
                    return _listMeasurements[indexOfIndex].Item1;
                }
                else
                {
                    // The complement of a negative BinarySearch result is the first entry whose
                    // start lies beyond the position. At or past the end, the last value is
                    // returned, so positions after the final start all give the maximum.
                    int indexOfIndexInConverted = ~indexOfIndex;
                    if (countSampledValues <= indexOfIndexInConverted)
                    {
                        return this[countSampledValues - 1];
                    }
                    else
                    {
                        double value = this[indexOfIndexInConverted - 1];
                        double valuePrior = this[indexOfIndexInConverted];
                        double indexValue = _listIndices[indexOfIndexInConverted - 1];
                        double indexValuePrior = _listIndices[indexOfIndexInConverted];
                        double indexChange = indexValuePrior - indexValue;
                        // Neighbouring starts are equal only when a multiplier is zero or
                        // negative; the earlier value is then returned instead of dividing by
                        // zero.
                        if (indexChange <= 0)
                        {
                            return value;
                        }
                        else
                        {
                            // Linear interpolation between the entry starting before the position
                            // and the one starting after it. For example, starts 2 and 5 with
                            // values 20 and 30 at position 3.5 give ratio (5 - 3.5) / 3 = 0.5 and
                            // a result of 20 * 0.5 + 30 * 0.5 = 25.
                            double ratio = (indexValuePrior - index) / indexChange;
                            return value * ratio + valuePrior * (1 - ratio);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts by value and rebuilds the cumulative index list; it does nothing while the list is
        /// marked sorted, so repeated calls between additions cost nothing.
        /// </summary>
        public void Sort()
        {
            if (!_isSortedAlready)
            {
                _listMeasurements.Sort();

                int countMeasurements = CounterMedian;
                if (null == _listIndices)
                {
                    _listIndices = new List<double>(countMeasurements);
                }
                else
                {
                    _listIndices.Clear();
                }
                // Each entry's start is the sum of the multipliers before it, so sorted values 10,
                // 20, 30 with multipliers 2, 3, 1 get starts 0, 2 and 5.
                double index = 0;
                for (int indexMeasurements = 0; indexMeasurements < countMeasurements; indexMeasurements++)
                {
                    _listIndices.Add(index);
                    index += _listMeasurements[indexMeasurements].Item2;
                }

                _isSortedAlready = true;
            }
        }

        public double? GetPercentileNullable(double percentile)
        {
            return MeasurementUtility.GetPercentileNullable(this, percentile);
        }

        /// <summary>
        /// Scales the percentile onto positions 0 to SampledCounter - 1 and reads the value there;
        /// with SampledCounter 6, the 50th percentile is position 0.5 * 5 = 2.5. It returns null
        /// when SampledCounter isn't positive or the position falls outside that range, such as for
        /// a negative percentile. It relies on the index list from Sort, which UpdateMedian runs
        /// first.
        /// </summary>
        public double? GetSampledPercentileNullable(double percentile)
        {
            double? result = null;
            double sampledCounter = SampledCounter;
            if (0 < sampledCounter)
            {
                double sampledIndex = (percentile / 100) * (sampledCounter - 1);
                if (0 <= sampledIndex && sampledIndex < sampledCounter)
                {
                    result = GetSampledValue(sampledIndex);
                }
            }
            return result;
        }

        /// <summary>
        /// The median goes first because it sorts and rebuilds the index list; the flag then
        /// chooses whether the geometric standard deviation is computed as well as the geometric
        /// mean.
        /// </summary>
        public void Update(bool updateGeometricStandardDeviation)
        {
            UpdateMedian();
            UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
        }

        public void UpdateMedian()
        {
            Sort();
            // A null percentile, which happens when SampledCounter is not positive, is stored as
            // 0.
            _sampledMedian = GetSampledPercentileNullable(50) ?? 0;
        }

        // for interface purpose only
        public void UpdateStandardDeviation()
        {
        }

        /// <summary>
        /// Despite its name, this stores no standard deviation: true recomputes both the geometric
        /// mean and the geometric standard deviation, and false recomputes only the geometric mean.
        /// </summary>
        public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
        {
            if (updateGeometricStandardDeviation)
            {
                UpdateSampledGeometricStandardDeviation();
            }
            else
            {
                UpdateSampledGeometricMean();
            }
        }

        /// <summary>
        /// The parameter is ignored; only the geometric mean is recomputed.
        /// </summary>
        public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
        {
            UpdateSampledGeometricMean();
        }

        public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
        {
            return MeasurementUtility.GenerateHistogram(this, intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero, allowExtraIntervalBeyondMax, useIntervalsForPercentiles, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
        }

        public ApdexData GenerateApdex(float threshold, float frustrationRatio)
        {
            return MeasurementUtility.GenerateApdex(this, threshold, frustrationRatio);
        }

        /// <summary>
        /// A null list counts as empty, and each value is added with multiplier 1.
        /// </summary>
        public void Aggregate(IList<double> listMeasurements)
        {
            int countListMeasurements = null != listMeasurements ? listMeasurements.Count : 0;
            for (int ix = 0; ix < countListMeasurements; ix++)
            {
                Aggregate(listMeasurements[ix]);
            }
        }

        // returns null if there is no data
        public SampledData GetSampledMedianMetric(bool roundToInteger = true)
        {
            // Wraps the cached median, so UpdateMedian must have run first, together with its
            // sampling standard error.
            return 0 < _counter ? new SampledData(_sampledMedian, GetSampledPercentileStandardError(50, _sampledMedian), roundToInteger) : null;
        }

        // returns null if there is no data
        public SampledData GetSampledPercentileMetric(double percent, bool roundToInteger = true)
        {
            double? percentile = GetSampledPercentileNullable(percent);
            // The result carries the sampled percentile, the plain percentile from
            // GetPercentileNullable and the standard error; it is null when the sampled percentile
            // is null.
            return percentile.HasValue ? new SampledData(percentile.Value, GetPercentileNullable(percent), GetSampledPercentileStandardError(percent, percentile.Value), roundToInteger) : null;
        }

        // returns null if there is no data
        public SampledData GetSampledGeometricMeanMetric(bool roundToInteger = true)
        {
            double sampledCounter = SampledCounter;
            if (0 >= _counter || 0 >= sampledCounter)
            {
                return null;
            }
            else
            {
                double standardError = 0;
                if (0 < _sampledGeometricStandardDeviation && 0 < _sampledGeometricMean)
                {
                    // Standard error of the log geometric mean, computed as sqrt((m - n) / (n *
                    // m)) * ln(GSD) with m the sampled counter and n = _counter. For n = 4 and m =
                    // 8 this is sqrt(4 / 32) ≈ 0.354 times ln(GSD). It stays 0 when either cached
                    // geometric value isn't positive.
                    standardError = System.Math.Sqrt((double)(sampledCounter - _counter) / (_counter * sampledCounter)) * System.Math.Log(_sampledGeometricStandardDeviation);
                }
                return new SampledData(_sampledGeometricMean, standardError, roundToInteger);
            }
        }

        #endregion Methods

        #region Private Methods

        /// <summary>
        /// Overload for callers that need neither the weight sum nor the log mean.
        /// </summary>
        private void UpdateSampledGeometricMean()
        {
            double sampledCounter;
            double logSampledGeometricMean;
            UpdateSampledGeometricMean(out sampledCounter, out logSampledGeometricMean);
        }

        /// <summary>
        /// Weighted geometric mean over positive values, exp(sum(w * ln x) / sum(w)); values 2 and
        /// 8 with weight 1 each give exp(ln 4) = 4. With fewer than two pairs, or with no positive
        /// values, it keeps SampledAverage and reports a weight sum of 0.
        /// </summary>
        private void UpdateSampledGeometricMean(out double sampledCount, out double logSampledGeometricMean)
        {
            int countMeasurements = CounterMedian;
            _sampledGeometricMean = SampledAverage;
            logSampledGeometricMean = sampledCount = 0.0;
            if (2 <= countMeasurements)
            {
                // Sorting doesn't change the sum, but it keeps the sorted flag and the index list
                // current.
                Sort();
                double logSum = 0;
                for (int ix = 0; ix < countMeasurements; ix++)
                {
                    Tuple<double, double> val = _listMeasurements[ix];
                    double value = val.Item1;
                    // Zero and negative values have no logarithm, so they are skipped and their
                    // weights are left out of the count.
                    if (0 < value)
                    {
                        double sampling = val.Item2;
                        logSum += (double)sampling * System.Math.Log((double)value);
                        sampledCount += sampling;
                    }
                }

                if (0 < sampledCount)
                {
                    logSampledGeometricMean = logSum / sampledCount;
                    _sampledGeometricMean = System.Math.Exp(logSampledGeometricMean);
                }
            }
        }

        /// <summary>
        /// Weighted standard deviation of the logarithms about the log mean, divided by the weight
        /// sum minus one and then exponentiated. Values 2 and 8 with weight 1 give sqrt(2 * (ln
        /// 2)^2 / 1) ≈ 0.980 and a geometric standard deviation of about 2.67. It stays 0 when no
        /// positive value carried weight.
        /// </summary>
        private void UpdateSampledGeometricStandardDeviation()
        {
            double sampledCounter;
            double logSampledGeometricMean;
            UpdateSampledGeometricMean(out sampledCounter, out logSampledGeometricMean);
            int countMeasurements = CounterMedian;
            _sampledGeometricStandardDeviation = 0.0;
            if (0 < sampledCounter)
            {
                double sumPowers = 0;
                for (int ix = 0; ix < countMeasurements; ix++)
                {
                    Tuple<double, double> val = _listMeasurements[ix];
                    double value = val.Item1;
                    if (0 < value)
                    {
                        double sampling = val.Item2;
                        sumPowers += sampling * System.Math.Pow(System.Math.Log((double)value) - logSampledGeometricMean, 2);
                    }
                }
                _sampledGeometricStandardDeviation = System.Math.Exp(System.Math.Sqrt(sumPowers / (sampledCounter - 1)));
            }
        }

        // for median, mean, or percentile
        private double? GetSampledPercentileStandardError(double percent, double percentile)
        {
            // Standard error of a sampled percentile under a normal approximation. It is 0 when
            // SampledCounter equals _counter, meaning nothing was sampled, and null when the base
            // class has no sampled standard deviation.
            double sampledCounter = SampledCounter;                             // m
            if (sampledCounter == _counter)
            {
                return 0;
            }
            else
            {
                double? sampledStandardDeviation = this.SampledStandardDeviation;   // sigma

                if (sampledStandardDeviation.HasValue)
                {
                    double ratio = percent / 100;                                       // k
                    double sampledStandardDeviationValue = (double)sampledStandardDeviation.Value;
                    double xMinusMu = (percentile - SampledAverage) / sampledStandardDeviationValue;    // t

                    // Normal density at the percentile, with SampledAverage as mean and the
                    // sampled standard deviation as sigma. For the 50th percentile at the mean
                    // with sigma 10, fX = 1 / (10 * sqrt(2π)) ≈ 0.0399, and with n = 4 and m = 8
                    // the result is sqrt(4 * 0.25 / (32 * 0.00159)) ≈ 4.43.
                    double fX = (1.0 / (sampledStandardDeviationValue * System.Math.Sqrt(System.Math.PI * 2.0))) * System.Math.Exp(-(xMinusMu * xMinusMu) / 2.0);

                    // Generalized central limit theorem
                    // 
                    // Dy/m = p(1 - p) / (n Theta^2)
                    // Theta = f(xk)
                    // 
                    // with...
                    // m = sampled population
                    // n = sample size
                    // p = percentile / 100
                    return System.Math.Sqrt((sampledCounter - _counter) * ratio * (1.0 - ratio) / (_counter * sampledCounter * fX * fX));
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion Private Methods
    }
}
