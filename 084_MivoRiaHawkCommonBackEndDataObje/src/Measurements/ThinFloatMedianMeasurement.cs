/*
 * Keeps every measurement as a float in a list and also feeds each value to the base average
 * class, so that median, percentiles, standard deviation and geometric statistics can be computed
 * from the raw values. Values enter through the Aggregate overloads, the JSON reader or a
 * '|'-delimited string, and each addition clears the sorted flag that Sort checks. The statistics
 * are cached in fields and filled in only by the Update methods, which hand this object to
 * MeasurementUtility. The binary record appends a version byte and the value list to the base
 * record, with three precomputed statistics in between when the version is 1.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [System.Serializable]
    public class ThinFloatMedianMeasurement : MivoRia.Hawk.Common.BackEndDataObjects.Measurements.FloatAverageMeasurement, System.IEquatable<ThinFloatMedianMeasurement>, MivoRia.Common.Core.IO.IJsonReaderWriter, IThinMedianMeasurement
    {
        #region Constants

        /// <summary>
        /// Version 2 records carry only the value list; version 1 records
        /// (CurrentVersionValueMedian - 1) also hold the median, standard deviation and geometric
        /// mean as floats before the list.
        /// </summary>
        public const byte CurrentVersionValueMedian = 2;
        public const string ClassName = "ThinFloatMedianMeasurement";
        public const string RandomizeVersionMedianKey = "ThinFloatMedianMeasurement.Version";
        public const string RandomizeValueKey = "ThinFloatMedianMeasurement.Value";

        /// <summary>
        /// Separator for GetDelimitedValues and Read(string); invariant-culture number formatting
        /// never produces it, so the two methods round-trip.
        /// </summary>
        private const char ValueDelimiter = '|';

        #endregion Constants

        #region Members

        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeVersionMedian = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeVersionMedianKey, CurrentVersionValueMedian);
        /// <summary>
        /// Randomize draws integer values with this parameter, which is built with 0 and
        /// ushort.MaxValue, and stores them as floats.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeValue = new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeValueKey, 0, ushort.MaxValue);

        private byte _versionMedian = CurrentVersionValueMedian;
        /// <summary>
        /// Values are stored as float, so doubles passed to Aggregate lose precision here while the
        /// base class receives them unrounded.
        /// </summary>
        private List<float> _listMeasurements = new List<float>(128); // start with small collection (that can grow automatically if needed beyond it if needed)
        /// <summary>
        /// Set only by Sort; every Aggregate, Clear and ReadNoEndOfRecord resets it so the next
        /// Sort reorders the list.
        /// </summary>
        private bool _isSortedAlready;
        private double _geometricMean, _geometricStandardDeviation, _median, _standardDeviation;

        public double GeometricMean
        {
            get
            {
                return _geometricMean;
            }
            set
            {
                _geometricMean = value;
            }
        }

        public double GeometricStandardDeviation
        {
            get
            {
                return _geometricStandardDeviation;
            }
            set
            {
                _geometricStandardDeviation = value;
            }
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
        /// Returns the internal list itself, so changes made through it neither clear the sorted
        /// flag nor update the base class.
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
            get
            {
                return _median;
            }
            set
            {
                _median = value;
            }
        }

        public double StandardDeviation
        {
            get
            {
                return _standardDeviation;
            }
            set
            {
                _standardDeviation = value;
            }
        }

        /// <summary>
        /// Hides the base class's member of the same name; the private setter passes each byte read
        /// through ValidateVersionForReading.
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

        public int CounterMedian
        {
            get
            {
                return _listMeasurements.Count;
            }
        }

        /// <summary>
        /// Each nullable property is null when the base counter _counter is not positive, otherwise
        /// the cached field from the last Update.
        /// </summary>
        public double? GeometricMeanNullable
        {
            get { return 0L < _counter ? _geometricMean : (double?)null; }
        }

        public double? GeometricStandardDeviationNullable
        {
            get { return 0L < _counter ? _geometricStandardDeviation : (double?)null; }
        }

        public override MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.FloatMedian; }
        }

        public double? MedianNullable
        {
            get { return 0L < _counter ? _median : (double?)null; }
        }

        public double? StandardDeviationNullable
        {
            get { return 0L < _counter ? _standardDeviation : (double?)null; }
        }

        #endregion Members

        #region Methods

        public ThinFloatMedianMeasurement()
            : base()
        {
        }

        /// <summary>
        /// Passes a count of 1 and the value in its three other forms to the base constructor, and
        /// stores the value as the list's only entry.
        /// </summary>
        public ThinFloatMedianMeasurement(float value)
            : base((uint)1, (double)value, value, value)
        {
            _listMeasurements.Add(value);
        }

        /// <summary>
        /// Copies the values into a new list; the sorted flag isn't copied, so the copy sorts again
        /// on its first Sort.
        /// </summary>
        public ThinFloatMedianMeasurement(ThinFloatMedianMeasurement /*!*/copyFrom)
            : base(copyFrom)
        {
            _versionMedian = copyFrom._versionMedian;
            _listMeasurements.AddRange(copyFrom._listMeasurements);

            _geometricMean = copyFrom._geometricMean;
            _geometricStandardDeviation = copyFrom._geometricStandardDeviation;
            _median = copyFrom._median;
            _standardDeviation = copyFrom._standardDeviation;
        }

        public static IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> p = FloatAverageMeasurement.GetVersionParameters(version, parameters);
            return MivoRia.Common.Core.Randomize.RandomizeUtility.GetVersionParameters(version, p, CurrentVersionValueMedian, RandomizeVersionMedianKey);
        }

        /// <summary>
        /// Returns the value at a position in the current list order, or 0 for an out-of-range
        /// index.
        /// </summary>
        public float this[int index]
        {
            get
            {
                float result = 0;
                if (0 <= index && index < _listMeasurements.Count)
                {
                    result = _listMeasurements[index];
                }
                return result;
            }
        }

        /// <summary>
        /// Layout after the base fields is a version byte, then for version 1 only the median,
        /// standard deviation and geometric mean as floats, then an Int32 count and each value as a
        /// float. ReadNoEndOfRecord reads them back in this order.
        /// </summary>
        public override void WriteNoEndOfRecord(System.IO.BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            writer.Write(MivoRia.Common.Core.IO.BaseVersionedData.ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueMedian));
            if (_versionMedian == (CurrentVersionValueMedian - 1))
            {
                writer.Write((float)Median);
                writer.Write((float)StandardDeviation);
                writer.Write((float)GeometricMean);
            }
            int countMeasurements = _listMeasurements.Count;
            writer.Write(countMeasurements);
            for (int ix = 0; ix < countMeasurements; ix++)
            {
                writer.Write(_listMeasurements[ix]);
            }
        }

        public override void ReadNoEndOfRecord(System.IO.BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            VersionMedian = reader.ReadByte();
            // Only version 1 records carry the precomputed statistics; for other versions these
            // are zeroed until an Update method runs. The geometric standard deviation is never
            // stored, so it is always reset.
            if (_versionMedian == (CurrentVersionValueMedian - 1))
            {
                _median = (double)reader.ReadSingle();
                _standardDeviation = (double)reader.ReadSingle();
                _geometricMean = (double)reader.ReadSingle();
            }
            else
            {
                _median = _standardDeviation = _geometricMean = 0;
            }
            _geometricStandardDeviation = 0;
            _listMeasurements.Clear();
            _isSortedAlready = false;
            int countMeasurements = reader.ReadInt32();
            for (int ix = 0; ix < countMeasurements; ix++)
            {
                _listMeasurements.Add(reader.ReadSingle());
            }
        }

        /// <summary>
        /// Produces a JSON array with one float per value; for an empty list the output is null
        /// rather than an empty array.
        /// </summary>
        public void Write(out MivoRia.Common.Core.IO.JsonObject writer)
        {
            int countMeasurements = _listMeasurements.Count;
            if (0 < countMeasurements)
            {
                List<MivoRia.Common.Core.IO.JsonObject> listMeasurementsJson = new List<MivoRia.Common.Core.IO.JsonObject>(countMeasurements);
                for (int ix = 0; ix < countMeasurements; ix++)
                {
                    listMeasurementsJson.Add(new MivoRia.Common.Core.IO.JsonObject(_listMeasurements[ix]));
                }
                writer = new MivoRia.Common.Core.IO.JsonObject(listMeasurementsJson);
            }
            else
            {
                writer = null;
            }
        }

        /// <summary>
        /// Clears first, then adds each array element as one value, so the base class is rebuilt as
        /// well; a reader without an array leaves the measurement empty. Cached statistics are not
        /// recomputed.
        /// </summary>
        public void Read(MivoRia.Common.Core.IO.JsonObject reader)
        {
            Clear();
            IList<MivoRia.Common.Core.IO.JsonObject> listMeasurementsJson = reader.ArrayObject;
            if (null != listMeasurementsJson)
            {
                int countMeasurementsJson = listMeasurementsJson.Count;
                for (int ix = 0; ix < countMeasurementsJson; ix++)
                {
                    Aggregate(listMeasurementsJson[ix].FloatObject);
                }
            }
        }

        /// <summary>
        /// Parses a '|'-separated string such as "1.5|2|3" with the invariant culture. Tokens that
        /// fail to parse, including empty ones as in "1||2", are skipped, and null input leaves the
        /// measurement empty.
        /// </summary>
        public void Read(string values)
        {
            Clear();
            if (null != values)
            {
                string[] tokens = values.Split(ValueDelimiter);
                int countTokens = tokens.Length;
                for (int ix = 0; ix < countTokens; ix++)
                {
                    float value;
                    if (float.TryParse(tokens[ix], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                    {
                        Aggregate(value);
                    }
                }
            }
        }

        public override void Aggregate(IMeasurement measurement)
        {
            ThinFloatMedianMeasurement thinFloatMedianMeasurement = measurement as ThinFloatMedianMeasurement;
            if (null != thinFloatMedianMeasurement)
            {
                _listMeasurements.AddRange(thinFloatMedianMeasurement._listMeasurements);
                _isSortedAlready = false;

                base.Aggregate(measurement);
            }
            else
            {
                // Other measurement types that expose an average add that average once per counted
                // observation, so a counter of 3 with an average of 4.2 adds 4.2 three times and
                // the spread of their values is lost. Types without an average, or with a null
                // average, are ignored.
                IAverageMeasurement measurementAverage = measurement as IAverageMeasurement;
                if (null != measurementAverage)
                {
                    double? average = measurementAverage.AverageNullable;
                    if (average.HasValue)
                    {
                        double averageValue = average.Value;
                        for (long counter = measurementAverage.Counter, ix = 0; ix < counter; ix++)
                            Aggregate(averageValue);
                    }
                }
            }
        }

        public override void Aggregate(long amount)
        {
            Aggregate((double)amount);
        }

        /// <summary>
        /// The base class receives the double, the list receives it rounded to float, and cached
        /// statistics are not refreshed.
        /// </summary>
        public override void Aggregate(double amount)
        {
            base.Aggregate(amount);
            _listMeasurements.Add((float)amount);
            _isSortedAlready = false;
        }

        public override void Clear()
        {
            base.Clear();
            _listMeasurements.Clear();
            _isSortedAlready = false;
            _median = _standardDeviation = _geometricMean = _geometricStandardDeviation = 0;
        }

        public override object Clone()
        {
            return new ThinFloatMedianMeasurement(this);
        }

        /// <summary>
        /// Compares base state, version and count, then sorts both lists in place and compares them
        /// value by value, so insertion order doesn't matter; both objects' lists are reordered as
        /// a side effect.
        /// </summary>
        public bool Equals(ThinFloatMedianMeasurement /*!*/other)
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
        /// Clears everything and lets the base class randomize its fields. It then adds as many
        /// random integer values as Counter reports and recomputes through Update(false).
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
                    _listMeasurements.Add((float)MivoRia.Common.Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeValue));
                }
                Update(false);
            }
        }

        public double GetValue(int index)
        {
            return this[index];
        }

        /// <summary>
        /// Sorts ascending only when the flag is clear; MeasurementUtility receives this object for
        /// the percentile, median and histogram work.
        /// </summary>
        public void Sort()
        {
            if (!_isSortedAlready)
            {
                _listMeasurements.Sort();
                _isSortedAlready = true;
            }
        }

        public double? GetPercentileNullable(double percentile)
        {
            return MeasurementUtility.GetPercentileNullable(this, percentile);
        }

        public void Update(bool updateGeometricStandardDeviation)
        {
            UpdateMedian();
            UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
        }

        /// <summary>
        /// Each Update method writes its results straight into the cached fields through out
        /// parameters.
        /// </summary>
        public void UpdateMedian()
        {
            MeasurementUtility.UpdateMedian(this, out _median);
        }

        public void UpdateStandardDeviation()
        {
            MeasurementUtility.UpdateStandardDeviation(this, out _standardDeviation);
        }

        /// <summary>
        /// One call covers the standard deviation, the geometric mean and, depending on the flag,
        /// the geometric standard deviation.
        /// </summary>
        public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateStandardDeviationAndGeometricMean(this, updateGeometricStandardDeviation, out _standardDeviation, out _geometricMean, out _geometricStandardDeviation);
        }

        public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateGeometricMean(this, updateGeometricStandardDeviation, out _geometricMean, out _geometricStandardDeviation);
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
        /// Inverse of Read(string): joins the values in current list order with '|' using the
        /// invariant culture, so [1.5, 2] becomes "1.5|2". An empty list returns null rather than
        /// an empty string.
        /// </summary>
        public string GetDelimitedValues()
        {
            StringBuilder stringBuilder = new StringBuilder();
            int listMeasurementsCount = _listMeasurements.Count;
            for (int ix = 0; ix < listMeasurementsCount; ix++)
            {
                if (0 < ix) stringBuilder.Append(ValueDelimiter);
                stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", _listMeasurements[ix]);
            }
            return 0 < listMeasurementsCount ? stringBuilder.ToString() : null;
        }

        #endregion Methods
    }
}
