using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Exceptions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Server.Exceptions;
using System.Text;
using System.Globalization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Keeps every aggregated sample as a double so medians, percentiles, deviations, histograms
    /// and Apdex can be derived. It can also be read from and written to JSON arrays and
    /// '|'-delimited text.
    /// </summary>
    [Serializable()]
    public class ThinDoubleMedianMeasurement : DoubleAverageMeasurement, IEquatable<ThinDoubleMedianMeasurement>, IJsonReaderWriter, IRandomize, IThinMedianMeasurement
    {

        #region Constants and Fields

        /// <summary>
        /// A new measurement should always be the current value.
        /// </summary>
        public const byte CurrentVersionValueMedian = 1;

        public const string ClassName = "ThinDoubleMedianMeasurement";
        public const String RandomizeVersionMedianKey = ClassName + ".Version";

        public const string RandomizeValueKey = ClassName + ".Value";
        private static readonly RandomizeParameter RandomizeVersionMedian = new RandomizeParameter(RandomizeVersionMedianKey, CurrentVersionValueMedian);
        /// <summary>
        /// Randomized samples are whole numbers from 0 to Int32.MaxValue, stored as doubles.
        /// </summary>
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 0, Int32.MaxValue);
        /// <summary>
        /// Separates the values in the delimited text handled by Read(String) and
        /// GetDelimitedValues. Both must use the same character.
        /// </summary>
        private const Char ValueDelimiter = '|';

        /// <summary>
        /// The measurements that have been aggregated in this median measurement.
        /// </summary>
        private List<double> _listMeasurements = new List<double>(128);

        private bool _isSortedAlready = false;

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        private double _geometricMean = 0;

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        private double _geometricStandardDeviation = 0;

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        private double _median = 0;

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        private double _standardDeviation = 0;

        private byte _versionMedian = CurrentVersionValueMedian;

        #endregion Constants and Fields

        #region Properties

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        public double GeometricMean { get { return _geometricMean; } set { _geometricMean = value; } }

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        public double GeometricStandardDeviation { get { return _geometricStandardDeviation; } set { _geometricStandardDeviation = value; } }

        /// <summary>
        /// True = it is safe to call GetValue(int) without first sorting this measurement.
        /// 
        /// False = you must first call Sort() or UpdateStandardDeviation[...]() before calling
        /// GetValue(int).
        /// </summary>
        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        public bool IsSortedAlready { get { return _isSortedAlready; } set { _isSortedAlready = value; } }

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        public double Median { get { return _median; } set { _median = value; } }

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        public double StandardDeviation { get { return _standardDeviation; } set { _standardDeviation = value; } }

        /// <summary>
        /// Version of this class that this instance of the class represents.
        /// Supports older saved versions as long as they are officially supported.
        /// </summary>
        public byte VersionMedian
        {
            get { return _versionMedian; }
            private set
            {
                // This checks that the version is a known version and will throw an exception if the version is not known.
                _versionMedian = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueMedian);
            }
        }

        public Int32 CounterMedian { get { return _listMeasurements.Count; } }

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        public double? GeometricMeanNullable { get { return (0 >= _counter ? new double?() : _geometricMean); } }

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        public double? GeometricStandardDeviationNullable { get { return (0 >= _counter ? new double?() : _geometricStandardDeviation); } }

        public override MeasurementClassType MeasurementClass { get { return MeasurementClassType.DoubleMedian; } }

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        public double? MedianNullable { get { return (0 >= _counter ? new double?() : _median); } }

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        public double? StandardDeviationNullable { get { return (0 >= _counter ? new double?() : _standardDeviation); } }

        #endregion Properties


        /// <summary>
        /// Used in serialization and copy constructor.
        /// </summary>
        public ThinDoubleMedianMeasurement()
        {
        }

        /// <remarks>
        /// assumes version is already initialized in member initialization
        /// </remarks>
        public ThinDoubleMedianMeasurement(double value)
            : base(value)
        {
            // The base is built from the same value, so both the base counter and CounterMedian
            // start at one.
            _listMeasurements.Add(value);
        }

        public ThinDoubleMedianMeasurement(ThinDoubleMedianMeasurement copyFrom)
            : base(copyFrom)
        {
            _versionMedian = copyFrom._versionMedian;
            _listMeasurements.AddRange(copyFrom._listMeasurements);
            _geometricMean = copyFrom._geometricMean;
            _geometricStandardDeviation = copyFrom._geometricStandardDeviation;
            _median = copyFrom._median;
            _standardDeviation = copyFrom._standardDeviation;
        }

        /// <summary>
        /// Samples go through Aggregate one at a time, so the base totals and the sample list grow
        /// together. A null list leaves the measurement empty.
        /// </summary>
        public ThinDoubleMedianMeasurement(IList<Double> listMeasurements)
        {
            this.Aggregate(listMeasurements);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> newRandomizeParameter = DoubleAverageMeasurement.GetVersionParameters(version,
                   parameters);

            return RandomizeUtility.GetVersionParameters(version, newRandomizeParameter, CurrentVersionValueMedian, ThinDoubleMedianMeasurement.RandomizeVersionMedianKey);
        }

        /// <summary>
        /// Get the i'th measurement without changing the sorted status.
        /// </summary>
        /// <remarks>
        /// This is set up like a .NET property (and access is like a
        /// .NET property) instead of a method so a deriving .NET
        /// interface can implement access as:
        /// 
        ///     [int index] property instead of a GetValue([int] index) method
        /// </remarks>
        public Double this[int index]
        {
            // An index outside the list yields 0 instead of throwing, so a caller cannot tell a
            // missing sample from a stored zero.
            get
            {
                ///////////////////
                // Local Variables

                Double value = 0;

                //////////
                // LOGIC

                // Is the [index] in-range?
                if (0 <= index && index < _listMeasurements.Count)
                {
                    // Yes!  Just do a direct read.
                    value = _listMeasurements[index];
                }

                ////////////
                // EXIT POINT

                return value;
            }
        }
        #region IO Methods

        /// <summary>
        /// Write this instance data to a binary writer.
        /// </summary>
        public override void WriteNoEndOfRecord(System.IO.BinaryWriter writer)
        {
            // Always call base first
            base.WriteNoEndOfRecord(writer);

            // This checks that the version is a known version and will set _versionMedian to the current version if the version is not known.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueMedian));

            // Binary layout after the base record: one version byte, an Int32 count, then that
            // many 8-byte doubles. ReadNoEndOfRecord must read the same fields in the same order.
            int eCount = _listMeasurements.Count;

            // Extra __not__ stored:
            //     _geometricMean
            //     _geometricStandardDeviation
            //     _median
            //     _standardDeviation

            writer.Write(eCount);
            Int32 i;

            for (i = 0; i < eCount; i++)
            {
                writer.Write(this._listMeasurements[i]);
            }
        }

        /// <summary>
        /// Read this instance data from a binary reader.
        /// </summary>
        public override void ReadNoEndOfRecord(System.IO.BinaryReader reader)
        {
            Int32 eCount;

            // Always call base first
            base.ReadNoEndOfRecord(reader);

            // The setter validates the version, so an unknown version stops the read here, before
            // any samples are taken in.
            VersionMedian = reader.ReadByte();
            // The derived statistics are not stored, so they are zeroed after a read and stay zero
            // until one of the Update methods runs again.
            _median = 0;
            _standardDeviation = 0;
            _geometricMean = 0;
            _geometricStandardDeviation = 0;

            // Extra __not__ stored:
            //     _geometricMean
            //     _geometricStandardDeviation
            //     _median
            //     _standardDeviation

            _listMeasurements.Clear();
            _isSortedAlready = false;

            eCount = reader.ReadInt32();
            for (Int32 i = 0; i < eCount; i++)
            {
                _listMeasurements.Add(reader.ReadDouble());
            }
        }

        #endregion IO Methods

        #region IO Methods (to Redis as a Text Blob)

        /// <summary>
        /// Writes only the sample values as a JSON array. An empty measurement yields null instead
        /// of an empty array, so callers must handle a null writer.
        /// </summary>
        public new void Write(out JsonObject writer)
        {
            Int32 eCount = _listMeasurements.Count;
            if (0 < eCount)
            {
                List<JsonObject> listValues = new List<JsonObject>(eCount);
                for (Int32 i = 0; i < eCount; i++)
                {
                    listValues.Add(new JsonObject(_listMeasurements[i]));
                }
                writer = new JsonObject(listValues);
            }
            else
            {
                writer = null;
            }
        }

        public void Read(JsonObject reader)
        {
            // Clearing first means the read replaces the current samples rather than adding to
            // them.
            this.Clear();
            // Anything that is not an array leaves the measurement empty after the clear above.
            IList<JsonObject> listObj = reader.ArrayObject;
            if (listObj != null)
            {
                Int32 eCount = listObj.Count;
                for (Int32 i = 0; i < eCount; i++)
                {
                    // Each element is read through FloatObject and added through Aggregate, so the
                    // base totals are rebuilt from the same values.
                    this.Aggregate(listObj[i].FloatObject);
                }
            }
        }

        /// <summary>
        /// The hawk converter reads strings of '|' delimited values.
        /// </summary>
        public void Read(String values)
        {
            // A null string leaves the measurement empty after this clear.
            Clear();

            if (values != null)
            {
                var stringValues = values.Split(ValueDelimiter);
                var count = stringValues.Length;
                double val;
                for (int i = 0; i < count; ++i)
                {
                    // Parsing uses the invariant culture to match GetDelimitedValues. Pieces that
                    // do not parse, including empty ones from "1||2", are skipped without error,
                    // so "1|x|3" yields two samples.
                    if (double.TryParse(stringValues[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
                        this.Aggregate(val);
                }
            }
        }

        #endregion IO Methods (to Redis as a Text Blob)

        public override void Aggregate(IMeasurement measurement)
        {
            ThinDoubleMedianMeasurement doubleMeasurement = measurement as ThinDoubleMedianMeasurement;
            if (doubleMeasurement != null)
            {
                // Samples and base totals are merged together so that CounterMedian and the base
                // counter stay equal after the merge.
                _listMeasurements.AddRange(doubleMeasurement._listMeasurements);
                _isSortedAlready = false;
                base.Aggregate(measurement);
            }
            else
            {
                ThinFloatMedianMeasurement floatMeasurement = measurement as ThinFloatMedianMeasurement;
                if (floatMeasurement != null)
                {
                    List<float> listMeasurements = floatMeasurement.ListMeasurements;

                    Int32 eCount = listMeasurements == null ? 0 : listMeasurements.Count;
                    for (Int32 i = 0; i < eCount; i++) _listMeasurements.Add(listMeasurements[i]);
                    _isSortedAlready = false;

                    base.Aggregate(measurement);
                }
                else
                {
                    IAverageMeasurement averageMeasurement = measurement as IAverageMeasurement;
                    if (averageMeasurement != null)
                    {
                        // An average-only measurement is expanded into Counter copies of its exact
                        // average, e.g. an average of 2.5 over 4 samples adds four values of 2.5.
                        // One with no average adds nothing.
                        Double? value = averageMeasurement.AverageNullable;
                        if (value.HasValue)
                        {
                            double eValue = value.Value;
                            long eCount = averageMeasurement.Counter;
                            for (long i = 0L; i < eCount; ++i) Aggregate(eValue);
                        }
                    }
                }
            }
        }

        public override void Aggregate(Double amount)
        {
            base.Aggregate(amount);
            this._listMeasurements.Add(amount);
            _isSortedAlready = false;
        }

        public override void Clear()
        {
            base.Clear();

            _listMeasurements.Clear();
            // A cleared measurement is marked unsorted, so the next Sort() always runs.
            _isSortedAlready = false;
            _median = 0;
            _standardDeviation = 0;
            _geometricMean = 0;
            _geometricStandardDeviation = 0;
        }

        public override object Clone()
        {
            return new ThinDoubleMedianMeasurement(this);
        }

        public bool Equals(ThinDoubleMedianMeasurement other)
        {
            Boolean retVal;



            // Counts are compared first so that the element loop below can index both lists over
            // the same range.
            retVal = base.Equals(other) &&
                _versionMedian.Equals(other._versionMedian) &&
                this.CounterMedian.Equals(other.CounterMedian);



            if (retVal == true)
            {
                Int32 eCount = this.CounterMedian;
                if (0 < eCount)
                {
                    // Both lists are sorted in place so the comparison ignores the order in which
                    // samples arrived. This changes both instances even though _isSortedAlready is
                    // not set.
                    _listMeasurements.Sort();
                    other._listMeasurements.Sort();

                    for (Int32 i = 0; i < eCount; i++)
                    {
                        // double.Equals treats NaN as equal to NaN, so two lists that both hold
                        // NaN can still compare as equal.
                        retVal = (_listMeasurements[i].Equals(other._listMeasurements[i]));
                        if (retVal == false) { break; }
                    }
                }
            }
            return retVal;
        }

        // Interface MivoRia.Common.Core.Randomize.IRandomize
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first makes sure the samples added below are the only ones, so their number
            // matches the _counter chosen by base.Randomize.
            Clear();

            base.Randomize(parameters);

            this.VersionMedian = RandomizeUtility.RandomByte(parameters, RandomizeVersionMedian);

            if (0 < _counter)
            {
                for (UInt32 i = 0; i < _counter; i++)
                {
                    this._listMeasurements.Add(RandomizeUtility.RandomInt(parameters, RandomizeValue));
                }

                // The derived statistics are refreshed only when samples were added. An empty
                // randomized measurement keeps the zeros set by Clear.
                Update(false);
            }
        }

        public double GetValue(int index)
        {
            return this[index];
        }

        public void Sort()
        {
            // Sorting happens once until new samples or Clear reset the flag.
            if (false == _isSortedAlready)
            {
                _listMeasurements.Sort();
                _isSortedAlready = true;
            }
        }

        #region Updater Methods


        public double? GetPercentileNullable(double percentile)
        {
            return MeasurementUtility.GetPercentileNullable(this, percentile);
        }

        public void Update(bool updateGeometricStandardDeviation)
        {
            this.UpdateMedian();
            this.UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
        }

        public void UpdateMedian()
        {
            MeasurementUtility.UpdateMedian(this, out this._median);
        }

        public void UpdateStandardDeviation()
        {
            MeasurementUtility.UpdateStandardDeviation(this, out this._standardDeviation);
        }

        public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateStandardDeviationAndGeometricMean(this, updateGeometricStandardDeviation, out this._standardDeviation, out this._geometricMean, out this._geometricStandardDeviation);
        }

        public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateGeometricMean(this, updateGeometricStandardDeviation, out this._geometricMean, out this._geometricStandardDeviation);
        }

        public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin,
                                               bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles,
                                               bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
        {
            return MeasurementUtility.GenerateHistogram(this, intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero,
                    allowExtraIntervalBeyondMax, useIntervalsForPercentiles, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
        }

        public ApdexData GenerateApdex(float threshold, float frustrationRatio)
        {
            return MeasurementUtility.GenerateApdex(this, threshold, frustrationRatio);
        }

        /// <summary>
        /// Produces text that Read(String) accepts, using the invariant culture. For samples 1.5
        /// and 20 the result is "1.5|20".
        /// </summary>
        public String GetDelimitedValues()
        {
            StringBuilder builder = new StringBuilder();
            Int32 eCount = _listMeasurements.Count;
            for (Int32 i = 0; i < eCount; i++)
            {
                if (0 < i) builder.Append(ValueDelimiter);
                builder.AppendFormat(CultureInfo.InvariantCulture, "{0}", _listMeasurements[i]);
            }
            // An empty measurement yields null instead of an empty string.
            return 0 < eCount ? builder.ToString() : null;
        }

        public void Aggregate(IList<Double> listMeasurements)
        {
            // A null list is treated as empty.
            Int32 eCount = listMeasurements == null ? 0 : listMeasurements.Count;
            for (Int32 i = 0; i < eCount; i++)
            {
                this.Aggregate(listMeasurements[i]);
            }
        }

        #endregion Updater Methods
    }
}
