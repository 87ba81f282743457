using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Exceptions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Server.Exceptions;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Keeps every aggregated sample as a byte so medians, percentiles, deviations, histograms and
    /// Apdex can be derived from the full set rather than only from the running average kept by the
    /// base class.
    /// </summary>
    [Serializable]
    public class ThinByteMedianMeasurement : ByteAverageMeasurement, IEquatable<ThinByteMedianMeasurement>, IRandomize, IThinMedianMeasurement
    {
        #region Constants and Fields

        /// <summary>
        /// A new measurement should always be the current value.
        /// </summary>
        public const byte CurrentVersionValueMedian = 1;

        public const string ClassName = "ThinByteMedianMeasurement";
        public const String RandomizeVersionMedianKey = ClassName + ".Version";

        public const string RandomizeValueKey = ClassName + ".Value";
        private static readonly RandomizeParameter RandomizeVersionMedian = new RandomizeParameter(RandomizeVersionMedianKey, CurrentVersionValueMedian);
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 0, 65535);

        /// <summary>
        /// The measurements that have been aggregated in this median measurement.
        /// </summary>
        private List<byte> _listMeasurements = new List<byte>(128);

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
        public override MeasurementClassType MeasurementClass { get { return MeasurementClassType.ByteMedian; } }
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

        public int CounterMedian { get { return _listMeasurements.Count; } }

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        public double? GeometricMeanNullable { get { return (0 >= _counter ? new double?() : _geometricMean); } }

        /// <remarks>
        /// Do not serialize in Redis.
        /// </remarks>
        public double? GeometricStandardDeviationNullable { get { return (0 >= _counter ? new double?() : _geometricStandardDeviation); } }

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
        public ThinByteMedianMeasurement()
        {
        }


        /// <remarks>
        /// assumes version is already initialized in member initialization
        /// </remarks>
        public ThinByteMedianMeasurement(int value)
            : base((uint)1, value, (byte)value, (byte)value)
        {
            // The constructor's argument is cast to byte both here and for the base, so a value
            // above 255 keeps only its low eight bits, e.g. 300 is stored as 44.
            _listMeasurements.Add((byte)value);
        }

        public ThinByteMedianMeasurement(ThinByteMedianMeasurement copyFrom)
            : base(copyFrom)
        {
            _versionMedian = copyFrom._versionMedian;
            _listMeasurements.AddRange(copyFrom._listMeasurements);
            _geometricMean = copyFrom._geometricMean;
            _geometricStandardDeviation = copyFrom._geometricStandardDeviation;
            _median = copyFrom._median;
            _standardDeviation = copyFrom._standardDeviation;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> newRandomizeParameter = ByteAverageMeasurement.GetVersionParameters(version,
                   parameters);

            return RandomizeUtility.GetVersionParameters(version, newRandomizeParameter, CurrentVersionValueMedian, ThinByteMedianMeasurement.RandomizeVersionMedianKey);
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
        public Byte this[int index]
        {
            // An index outside the list yields 0 instead of throwing, so a caller cannot tell a
            // missing sample from a stored zero.
            get
            {
                ///////////////////
                // Local Variables

                Byte value = 0;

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
            // many single-byte samples. ReadNoEndOfRecord must read the same fields in the same
            // order.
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
                _listMeasurements.Add(reader.ReadByte());
            }
        }

        #endregion IO Methods

        public override void Aggregate(IMeasurement measurement)
        {
            ThinByteMedianMeasurement byteMeasurement = measurement as ThinByteMedianMeasurement;
            if (byteMeasurement != null)
            {
                // Samples and base totals are merged together so that CounterMedian and the base
                // counter stay equal after the merge.
                _listMeasurements.AddRange(byteMeasurement._listMeasurements);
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
                    // Each float drops the fraction and goes through ConvertTimingToByte, like
                    // Aggregate(Int64), e.g. 12.7 becomes 12.
                    for (Int32 i = 0; i < eCount; i++) _listMeasurements.Add(Measurement.ConvertTimingToByte((long)listMeasurements[i]));
                    _isSortedAlready = false;

                    base.Aggregate(measurement);
                }
                else
                {
                    IAverageMeasurement averageMeasurement = measurement as IAverageMeasurement;
                    if (averageMeasurement != null)
                    {
                        Double? value = averageMeasurement.AverageNullable;
                        if (value.HasValue)
                        {
                            // An average-only measurement has no samples of its own, so it is
                            // expanded into Counter copies of its average, truncated toward zero.
                            // An average of 7.9 over 3 samples adds 7, 7 and 7.
                            long eValue = (long)value.Value;
                            long eCount = averageMeasurement.Counter;
                            // Each copy goes through Aggregate(Int64), so it is converted by
                            // ConvertTimingToByte exactly like a fresh timing.
                            for (long i = 0L; i < eCount; ++i) Aggregate(eValue);
                        }
                    }
                }
            }
        }

        public override void Aggregate(Int64 amount)
        {
            // The converted byte, not the raw amount, goes to both the base totals and the sample
            // list, so the average and the median are taken over the same values.
            var byteAmount = Measurement.ConvertTimingToByte(amount);
            base.Aggregate(byteAmount);
            this._listMeasurements.Add(byteAmount);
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
            return new ThinByteMedianMeasurement(this);
        }

        public bool Equals(ThinByteMedianMeasurement other)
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

            // The setter validates the version, so a randomized version that is not supported
            // throws here.
            this.VersionMedian = RandomizeUtility.RandomByte(parameters, RandomizeVersionMedian);

            if (0 < _counter)
            {
                // One sample is added per counted item, each between 0 and 65535 and then passed
                // to RandomByte.
                for (UInt32 i = 0; i < _counter; i++)
                {
                    this._listMeasurements.Add(RandomizeUtility.RandomByte(parameters, RandomizeValue));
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
            // The median is updated before the deviations, matching the order in which the helper
            // is always called here.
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
        #endregion Updater Methods

    }
}
