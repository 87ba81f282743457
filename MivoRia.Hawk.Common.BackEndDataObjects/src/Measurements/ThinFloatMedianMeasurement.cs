/*
 * Keeps every float sample of a measurement next to the running totals held by
 * FloatAverageMeasurement, so that median, percentile, standard deviation, geometric mean,
 * histogram and Apdex figures can be worked out from the raw values. The Aggregate overloads, Read
 * and Clear keep the sample list and the base statistics in step. The cached median, standard
 * deviation and geometric figures are only recomputed when an Update method is called. Samples can
 * be written and read in binary form, as a JSON array, or as a '|'-delimited string. Sorting
 * happens in place and is tracked by a flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1036")]
    public class ThinFloatMedianMeasurement : FloatAverageMeasurement, IEquatable<ThinFloatMedianMeasurement>, IJsonReaderWriter, IThinMedianMeasurement
    {
        /// <summary>
        /// Version 1 of the binary record also carries median, standard deviation and geometric
        /// mean as floats. Version 2 carries only the samples.
        /// </summary>
        public const byte CurrentVersionValueMedian = 2;
        public const string ClassName = "ThinFloatMedianMeasurement";
        public const string RandomizeVersionMedianKey = "ThinFloatMedianMeasurement.Version";
        public const string RandomizeValueKey = "ThinFloatMedianMeasurement.Value";

        //fields
        private byte _versionMedian = CurrentVersionValueMedian;
        /// <summary>
        /// Separator shared by Read(string) and GetDelimitedValues, so a delimited string produced
        /// here can be read back.
        /// </summary>
        private const char ValueDelimiter = '|';
        private bool _isSortedAlready = false;
        /// <summary>
        /// Cached results, set only by the Update methods, the copy constructor, version-1 reads
        /// and Clear. Aggregating new samples leaves them stale until Update runs again.
        /// </summary>
        double _geometricMean = 0;
        double _geometricStandardDeviation = 0;
        double _median = 0;
        double _standardDeviation = 0;
        /// <summary>
        /// Holds every sample in insertion order until Sort or Equals reorders it in place.
        /// </summary>
        List<float> _listMeasurements = new List<float>(128);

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

        /// <summary>
        /// Returns the live list, not a copy. Items added through it do not change the base counter
        /// or clear the sorted flag.
        /// </summary>
        public List<float> ListMeasurements
        {
            get 
            {
                return _listMeasurements;
            }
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
                // The byte goes through ValidateVersionForReading against
                // CurrentVersionValueMedian before it is stored, so both reads and Randomize are
                // checked.
                _versionMedian = ValidateVersionForReading(value, CurrentVersionValueMedian);
            }
        }

        /// <summary>
        /// Counts the stored samples. The nullable getters below check the base _counter instead.
        /// </summary>
        public int CounterMedian
        {
            get
            {
                return _listMeasurements.Count;
            }
        }

        public double? GeometricMeanNullable
        {
            get
            {
                double? geometricMean = null;
                // Null when the base counter is zero, so an empty or cleared measurement reports
                // no value instead of the zero held in the field.
                if (0 < _counter)
                {
                    geometricMean = _geometricMean;
                }
                return geometricMean;
            }
        }

        public double? GeometricStandardDeviationNullable
        {
            get
            {
                double? geometricStandardDeviation = null;
                if (0 < _counter)
                {
                    geometricStandardDeviation = _geometricStandardDeviation;
                }
                return geometricStandardDeviation;
            }
        }

        public override MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.FloatMedian; }
        }

        public double? MedianNullable
        {
            get
            {
                double? median = null;
                if (0 < _counter)
                {
                    median = _median;
                }
                return median;
            }
        }

        public double? StandardDeviationNullable
        {
            get
            {
                double? standardDeviation = null;
                if (0 < _counter)
                {
                    standardDeviation = _standardDeviation;
                }
                return standardDeviation;
            }
        }

        static readonly RandomizeParameter RandomizeVersionMedian = new RandomizeParameter(RandomizeVersionMedianKey, CurrentVersionValueMedian);
        /// <summary>
        /// Random sample values fall in the ushort range, 0 to 65535.
        /// </summary>
        static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, ushort.MinValue, ushort.MaxValue);

        public ThinFloatMedianMeasurement()
        { }

        /// <summary>
        /// The base gets a count of 1 and the value in each of its three value slots. The cached
        /// median stays 0 until Update is called.
        /// </summary>
        public ThinFloatMedianMeasurement(float value) : base(1u, value, value, value)
        {
            _listMeasurements.Add(value);
        }

        /// <summary>
        /// The samples are copied into this object's own list. _isSortedAlready is not copied, so
        /// the copy starts as unsorted.
        /// </summary>
        public ThinFloatMedianMeasurement(ThinFloatMedianMeasurement copyFrom) : base(copyFrom)
        {
            _versionMedian = copyFrom._versionMedian;
            _listMeasurements.AddRange(copyFrom._listMeasurements);
            _geometricMean = copyFrom._geometricMean;
            _geometricStandardDeviation = copyFrom._geometricStandardDeviation;
            _median = copyFrom._median;
            _standardDeviation = copyFrom._standardDeviation;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base class's versioned parameters are resolved first, then the median version
            // key is applied to that result.
            IDictionary<string, RandomizeParameter> clone = FloatAverageMeasurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, clone, CurrentVersionValueMedian, RandomizeVersionMedianKey);
        }

        /// <summary>
        /// An index outside 0 to Count-1 returns 0 instead of throwing; for example, -1 and Count
        /// both give 0.
        /// </summary>
        public float this[int index]
        {
            get
            {
                float value = 0;
                if (index >= 0 && index < _listMeasurements.Count)
                {
                    value = _listMeasurements[index];
                }
                return value;
            }
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // ValidateVersionForWriting takes the field by ref, so the check below uses whatever
            // version it leaves there. Order: base record, version byte, three floats for version
            // 1 only, an Int32 count, then each sample.
            writer.Write(ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueMedian));
            if (_versionMedian == 1)
            {
                // The double caches are narrowed to float, so a version-1 round trip can lose
                // precision.
                writer.Write((float)_median);
                writer.Write((float)_standardDeviation);
                writer.Write((float)_geometricMean);
            }
            int remaining = _listMeasurements.Count;
            writer.Write(remaining);
            for (int index = 0; index < remaining; ++index)
            {
                writer.Write(_listMeasurements[index]);
            }
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Mirrors the write order. For version 2 the cached statistics are zeroed, and the
            // caller must run Update to recompute them.
            this.VersionMedian = reader.ReadByte();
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
            // The geometric standard deviation is never serialized, so it is always reset here.
            _geometricStandardDeviation = 0;
            // The list is cleared before filling, so a reused instance does not keep old samples.
            // Samples come back unsorted, in stored order.
            _listMeasurements.Clear();
            _isSortedAlready = false;
            int remaining = reader.ReadInt32();
            for (int index = 0; index < remaining; ++index)
            {
                _listMeasurements.Add(reader.ReadSingle());
            }
        }

        public void Write(out JsonObject writer)
        {
            int count = _listMeasurements.Count;
            // An empty list produces a null JsonObject, not an empty array.
            if (0 < count)
            {
                List<JsonObject> measurements = new List<JsonObject>(count);
                for (int index = 0; index < count; ++index)
                {
                    measurements.Add(new JsonObject(_listMeasurements[index]));
                }
                writer = new JsonObject(measurements);
            }
            else
            {
                writer = null;
            }
        }
        
        public void Read(JsonObject reader)
        {
            // Clear runs first, and each value then goes through Aggregate, so the base totals are
            // rebuilt sample by sample. A null array leaves the measurement empty.
            this.Clear();
            IList<JsonObject> measurements = reader.ArrayObject;
            if (measurements != null)
            {
                int count = measurements.Count;
                for (int index = 0; index < count; ++index)
                {
                    this.Aggregate(measurements[index].FloatObject);
                }
            }
        }

        public void Read(string? values)
        {
            this.Clear();
            if (values != null)
            {
                // Entries that fail to parse are skipped silently. With AllowThousands and the
                // invariant culture, "1,000|x|2.5" adds 1000 and 2.5. A null string leaves the
                // measurement empty.
                string[] split = values.Split(ValueDelimiter);
                int splitLength = split.Length;
                float measurement;
                for (int index = 0; index < splitLength; ++index)
                {
                    if (Single.TryParse(split[index], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out measurement))
                    {
                        this.Aggregate(measurement);
                    }
                }
            }
        }

        public override void Aggregate(IMeasurement measurement)
        {
            // Merging another thin measurement appends its samples and lets the base merge its
            // totals. The cached median and other figures are not touched.
            if (measurement is ThinFloatMedianMeasurement otherMeasurement)
            {
                _listMeasurements.AddRange(otherMeasurement._listMeasurements);
                _isSortedAlready = false;
                base.Aggregate(measurement);
            }
            else if (measurement is IAverageMeasurement otherAverageMeasurement)
            {
                // Any other average measurement is expanded into Counter copies of its average.
                // For example, an average of 4.0 with a counter of 3 adds three samples of 4.0. A
                // null average adds nothing, and other measurement types are ignored.
                double? otherAverage = otherAverageMeasurement.AverageNullable;
                if (otherAverage != null)
                {
                    double averageValue = (double)otherAverage;
                    long otherCounter = otherAverageMeasurement.Counter;
                    for (long index = 0; index < otherCounter; ++index)
                    {
                        this.Aggregate(averageValue);
                    }
                }
            }
        }

        public override void Aggregate(long amount)
        {
            // Samples are stored as float, so large longs lose precision; for example, 16777217 is
            // stored as 16777216.
            this.Aggregate((double)amount);
        }

        public override void Aggregate(double amount)
        {
            // The base totals receive the full double, while the sample list keeps only its float
            // form.
            base.Aggregate(amount);
            _listMeasurements.Add((float)amount);
            // Any new sample invalidates a previous sort.
            _isSortedAlready = false;
        }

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
            return new ThinFloatMedianMeasurement(this);
        }

        public bool Equals(ThinFloatMedianMeasurement? other)
        {
            // Equality requires the base fields, the median version and the sample count to match,
            // and then the samples to match after sorting. Sample order therefore does not matter.
            bool isEqual = base.Equals(other) && _versionMedian.Equals(other._versionMedian) && this.CounterMedian.Equals(other.CounterMedian);
            if (isEqual)
            {
                int counterMedian = this.CounterMedian;
                if (0 < counterMedian)
                {
                    // Both lists are sorted in place as a side effect. The _isSortedAlready flags
                    // are not updated.
                    _listMeasurements.Sort();
                    other._listMeasurements.Sort();
                    for (int index = 0; index < counterMedian; ++index)
                    {
                        isEqual = _listMeasurements[index].Equals(other._listMeasurements[index]);
                        if (!isEqual)
                        {
                            break;
                        }
                    }
                }
            }
            return isEqual;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first, so base.Randomize chooses a fresh counter and the sample loop
            // below creates exactly that many values.
            this.Clear();
            base.Randomize(parameters);
            this.VersionMedian = RandomizeUtility.RandomByte(parameters, RandomizeVersionMedian);
            long count = _counter;
            if (0 < count)
            {
                for (uint index = 0; (long)index < count; ++index)
                {
                    _listMeasurements.Add((float)RandomizeUtility.RandomInt(parameters, RandomizeValue));
                }
                // Recomputes median, standard deviation and geometric mean from the new samples,
                // but not the geometric standard deviation.
                Update(false);
            }
        }

        public double GetValue(int index)
        {
            // Out-of-range indexes give 0, as with the indexer.
            return this[index];
        }

        public void Sort()
        {
            // The flag lets repeated percentile or median calls avoid re-sorting. Anything that
            // adds samples without Clear or Aggregate leaves it set, so Sort may then skip.
            if (!_isSortedAlready)
            {
                _listMeasurements.Sort();
                _isSortedAlready = true;
            }
        }

        public double? GetPercentileNullable(double percentile)
        {
            // The calculation is done by MeasurementUtility on this object's samples.
            return MeasurementUtility.GetPercentileNullable(this, percentile);
        }

        public void Update(bool updateGeometricStandardDeviation)
        {
            // The median is updated first, then standard deviation and geometric mean. The
            // geometric standard deviation is only recomputed when the flag is true.
            UpdateMedian();
            UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
        }

        public void UpdateMedian()
        {
            // The utility writes the result straight into the cached field through the out
            // parameter.
            MeasurementUtility.UpdateMedian(this, out _median);
        }

        public void UpdateStandardDeviation()
        {
            MeasurementUtility.UpdateStandardDeviation(this, out _standardDeviation);
        }

        public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateStandardDeviationAndGeometricMean(this,
                updateGeometricStandardDeviation,
                out _standardDeviation,
                out _geometricMean,
                out _geometricStandardDeviation);
        }
        public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateGeometricMean(this,
                updateGeometricStandardDeviation,
                out _geometricMean,
                out _geometricStandardDeviation);
        }

        public HistogramData GenerateHistogram(int intervals,
            bool isLogarithmic,
            int intervalSize,
            double? dataMax,
            double? dataMin,
            bool useMinOfZero,
            bool allowExtraIntervalBeyondMax,
            bool useIntervalsForPercentiles,
            bool isStutteredLogarithmic = false,
            byte stutteredHistogramBase10Multiple = 1)
        {
            // All histogram options go unchanged to MeasurementUtility, with this measurement as
            // the data source.
            return MeasurementUtility.GenerateHistogram(this,
                intervals,
                isLogarithmic,
                intervalSize,
                dataMax,
                dataMin,
                useMinOfZero,
                allowExtraIntervalBeyondMax,
                useIntervalsForPercentiles,
                isStutteredLogarithmic,
                stutteredHistogramBase10Multiple);
        }

        public ApdexData GenerateApdex(float threshold, float frustrationRatio)
        {
            // The Apdex figures come from MeasurementUtility using the given threshold and
            // frustration ratio.
            return MeasurementUtility.GenerateApdex(this, threshold, frustrationRatio);
        }

        [SuppressMessage("Microsoft.Design", "CA1024")]
        public string? GetDelimitedValues()
        {
            StringBuilder stringBuilder = new StringBuilder();

            int count = _listMeasurements.Count;
            for (int index = 0; index < count; ++index)
            {
                if (0 < index)
                {
                    stringBuilder.Append(ValueDelimiter);
                }
                // Values are formatted with the invariant culture, so samples 1.5 and 2 give
                // "1.5|2", which Read(string) parses back.
                stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", _listMeasurements[index]);
            }

            string? delimitedValues = null;
            // An empty list returns null instead of an empty string.
            if (0 < count)
            {
                delimitedValues = stringBuilder.ToString();
            }
            return delimitedValues;
        }
    }
}
