/*
 * Keeps every sample as an Int32 beside the running totals of IntAverageMeasurement, so
 * MeasurementUtility can work out median, standard deviation, geometric mean, percentiles,
 * histograms and Apdex scores from the raw values. Samples come in through the single-value
 * constructor, the Aggregate overloads, ReadNoEndOfRecord or Randomize. Each of these paths leaves
 * the sorted flag false, so Sort re-sorts before any order-dependent work. The derived statistics
 * are stored fields that change only through the Update methods, Clear, a version 1 read, the copy
 * constructor or the public setters. Callers therefore have to call Update after adding samples,
 * or they will read stale numbers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// The integer counterpart of the float version: samples are kept as Int32 next to the base
    /// integer totals. Derived statistics are stored fields and change only when an Update method
    /// runs.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1036")]
    public class ThinIntMedianMeasurement : IntAverageMeasurement, IEquatable<ThinIntMedianMeasurement>, IThinMedianMeasurement
    {
        /// <summary>
        /// New instances start at this version. It is passed to ValidateVersionForReading and
        /// ValidateVersionForWriting, and of the versions seen here only version 1 carries the
        /// three statistics in the binary stream.
        /// </summary>
        public const byte CurrentVersionValueMedian = 2;
        public const string ClassName = "ThinIntMedianMeasurement";
        public const string RandomizeVersionMedianKey = "ThinIntMedianMeasurement.Version";
        /// <summary>
        /// These keys look up overrides in the parameter dictionary that Randomize and
        /// GetVersionParameters receive.
        /// </summary>
        public const string RandomizeValueKey = "ThinIntMedianMeasurement.Value";

        //fields
        private byte _versionMedian = CurrentVersionValueMedian;
        /// <summary>
        /// This flag becomes true only in Sort or through the public setter, and every
        /// sample-adding path in this class sets it back to false.
        /// </summary>
        private bool _isSortedAlready = false;
        double _geometricMean = 0;
        double _geometricStandardDeviation = 0;
        double _median = 0;
        double _standardDeviation = 0;
        /// <summary>
        /// The field is protected, so a subclass that adds to it directly must also reset
        /// _isSortedAlready, or Sort will skip the new samples.
        /// </summary>
        protected List<int> _listMeasurements = new List<int>(128);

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
        /// Setting this to true makes Sort skip sorting. Percentile and median work then sees the
        /// list in whatever order it is in.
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

        /// <summary>
        /// The setter stores the value as given, and the next UpdateMedian or Update call
        /// overwrites it.
        /// </summary>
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
                _versionMedian = ValidateVersionForReading(value, CurrentVersionValueMedian);
            }
        }

        /// <summary>
        /// This counts the stored samples, not the base counter. Equals compares both.
        /// </summary>
        public int CounterMedian
        {
            get 
            { 
                return _listMeasurements.Count; 
            }
        }

        /// <summary>
        /// The check uses the base _counter, not the list length, so a cleared measurement reports
        /// null instead of the stored 0.
        /// </summary>
        public double? GeometricMeanNullable
        {
            get
            {
                double? geometricMean = null;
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
            get { return MeasurementClassType.IntMedian; }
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
        /// Random samples are drawn from 0 to 65535, the full ushort range.
        /// </summary>
        static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, ushort.MinValue, ushort.MaxValue);

        public ThinIntMedianMeasurement()
        { }

        /// <summary>
        /// The base totals are seeded from this one value and the list gets the same value, so the
        /// list already holds one sample.
        /// </summary>
        public ThinIntMedianMeasurement(int value) : base(1, value, value, value)
        {
            _listMeasurements.Add(value);
        }

        /// <summary>
        /// The samples are copied into this instance's own list, so later aggregation on the copy
        /// leaves the source alone. The sorted flag is not copied and starts false.
        /// </summary>
        public ThinIntMedianMeasurement(ThinIntMedianMeasurement copyFrom) : base(copyFrom)
        {
            _versionMedian = copyFrom._versionMedian;
            _listMeasurements.AddRange(copyFrom._listMeasurements);
            _geometricMean = copyFrom._geometricMean;
            _geometricStandardDeviation = copyFrom._geometricStandardDeviation;
            _median = copyFrom._median;
            _standardDeviation = copyFrom._standardDeviation;
        }

        /// <summary>
        /// The base class's version parameters are resolved first, and then this class's version
        /// key is applied to that result.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> clone = IntAverageMeasurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, clone, CurrentVersionValueMedian, RandomizeVersionMedianKey);
        }

        public int this[int index]
        {
            get
            {
                int value = 0;
                // Out-of-range indexes return 0 instead of throwing.
                if (index >= 0 && index < _listMeasurements.Count)
                {
                    value = _listMeasurements[index];
                }
                return value;
            }
        }

        /// <summary>
        /// Version 1 narrows the double statistics to float, so a median such as 2.5 survives the
        /// round trip but extra double precision does not.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            writer.Write(ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueMedian));
            // The binary layout matches the float class except that the samples are written as
            // Int32. The two formats cannot be read interchangeably.
            if (_versionMedian == 1)
            {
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

        /// <summary>
        /// The reads must follow exactly the order that WriteNoEndOfRecord uses: base fields,
        /// version byte, the optional three floats, then the count and the samples.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            this.VersionMedian = reader.ReadByte();
            if (_versionMedian == 1)
            {
                _median = reader.ReadSingle();
                _standardDeviation = reader.ReadSingle();
                _geometricMean = reader.ReadSingle();
            }
            else
            {
                // After a version 2 read, callers must call Update to get real statistics from the
                // samples just read.
                _median = 0;
                _standardDeviation = 0;
                _geometricMean = 0;
            }
            // The geometric standard deviation is never written, so a read always leaves it at
            // zero.
            _geometricStandardDeviation = 0;
            _listMeasurements.Clear();
            _isSortedAlready = false;
            // The sample count is read as Int32 and drives the loop directly. A zero or negative
            // count gives an empty list.
            int remaining = reader.ReadInt32();
            for (int index = 0; index < remaining; ++index)
            {
                _listMeasurements.Add(reader.ReadInt32());
            }
        }

        /// <summary>
        /// The two Thin types are tested before the general IAverageMeasurement case, so their raw
        /// samples are kept rather than replaced by a repeated average. A measurement that matches
        /// none of the branches is ignored.
        /// </summary>
        public override void Aggregate(IMeasurement measurement)
        {
            if (measurement is ThinIntMedianMeasurement otherMeasurement)
            {
                _listMeasurements.AddRange(otherMeasurement._listMeasurements);
                _isSortedAlready = false;
                base.Aggregate(measurement);
            }
            else if (measurement is ThinFloatMedianMeasurement otherFloatMeasurement)
            {
                List<float>? otherMeasurements = otherFloatMeasurement.ListMeasurements;
                // A null list is treated as empty, which adds no samples while the base totals are
                // still merged.
                int otherCounterMedian = otherMeasurements?.Count ?? 0;
                for (int index = 0; index < otherCounterMedian; ++index)
                {
                    // The cast truncates toward zero, so 2.9f becomes 2 and -2.9f becomes -2.
                    _listMeasurements.Add((int)otherMeasurements![index]);
                }
                _isSortedAlready = false;
                base.Aggregate(measurement);
            }
            else if (measurement is IAverageMeasurement otherAverageMeasurement)
            {
                double? otherAverage = otherAverageMeasurement.AverageNullable;
                if (otherAverage != null)
                {
                    long otherCounter = otherAverageMeasurement.Counter;
                    // The average is truncated to a whole number before being replayed Counter
                    // times. An average of 4.7 over 3 samples adds 4, 4, 4.
                    long averageValue = (long)(double)otherAverage;
                    // Each replay goes through Aggregate(long), so the base counter and the list
                    // both grow by otherCounter entries.
                    for (long index = 0; index < otherCounter; ++index)
                    {
                        this.Aggregate(averageValue);
                    }
                }
            }
        }
        
        public override void Aggregate(long amount)
        {
            // The value is converted once, and the same int goes to both the base totals and the
            // list, so the two stay consistent.
            int amountInt = Measurement.ConvertTimingToInt(amount);
            base.Aggregate((long)amountInt);
            _listMeasurements.Add(amountInt);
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
            return new ThinIntMedianMeasurement(this);
        }

        /// <summary>
        /// Median, standard deviation and the geometric values are not compared here, so two
        /// instances with the same samples but different stored statistics count as equal.
        /// </summary>
        public bool Equals(ThinIntMedianMeasurement? other)
        {
            bool isEqual = base.Equals(other) && _versionMedian.Equals(other._versionMedian) && this.CounterMedian.Equals(other.CounterMedian);
            if (isEqual)
            {
                int counterMedian = this.CounterMedian;
                if (0 < counterMedian)
                {
                    // Sorting in place makes equality independent of sample order. It also changes
                    // the other instance's list order without updating IsSortedAlready.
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

        /// <summary>
        /// The order matters. Clear empties the list first, base.Randomize then sets _counter, and
        /// the sample loop sizes itself from that counter.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            this.Clear();
            base.Randomize(parameters);
            this.VersionMedian = RandomizeUtility.RandomByte(parameters, RandomizeVersionMedian);
            long count = _counter;
            if (0 < count)
            {
                for (uint index = 0; (long)index < count; ++index)
                {
                    // Random samples stay in the ushort range, 0 to 65535, as set by
                    // RandomizeValue. One sample is added per base counter.
                    _listMeasurements.Add(RandomizeUtility.RandomUShort(parameters, RandomizeValue));
                }
                // The median, standard deviation and geometric mean are recomputed from the random
                // samples. The geometric standard deviation is left at zero.
                Update(false);
            }
        }

        public double GetValue(int index)
        {
            return this[index];
        }

        /// <summary>
        /// The samples are sorted into ascending Int32 order.
        /// </summary>
        public void Sort()
        {
            // Adding samples through Aggregate resets the flag, so this call re-sorts after new
            // samples arrive.
            if (!_isSortedAlready)
            {
                _listMeasurements.Sort();
                _isSortedAlready = true;
            }
        }

        /// <summary>
        /// The work is handed to MeasurementUtility, with this instance serving as the sample
        /// source through CounterMedian and the indexer.
        /// </summary>
        public double? GetPercentileNullable(double percentile)
        {
            return MeasurementUtility.GetPercentileNullable(this, percentile);
        }

        /// <summary>
        /// The median is computed before the standard deviation and geometric mean. Randomize
        /// passes false, so the geometric standard deviation is only computed when a caller asks
        /// for it.
        /// </summary>
        public void Update(bool updateGeometricStandardDeviation)
        {
            UpdateMedian();
            UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
        }

        /// <summary>
        /// The result goes straight into _median through the out argument, and the nullable and
        /// plain getters then return it.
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
        /// Because the fields are passed as out arguments, every call overwrites all three,
        /// including _geometricStandardDeviation when the flag is false.
        /// </summary>
        public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateStandardDeviationAndGeometricMean(this,
                updateGeometricStandardDeviation,
                out _standardDeviation,
                out _geometricMean,
                out _geometricStandardDeviation);
        }
        /// <summary>
        /// This overwrites both geometric fields on every call, but the standard deviation and the
        /// median are left untouched.
        /// </summary>
        public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateGeometricMean(this,
                updateGeometricStandardDeviation,
                out _geometricMean,
                out _geometricStandardDeviation);
        }

        /// <summary>
        /// All parameters go unchanged to MeasurementUtility. The optional ones default to a
        /// non-stuttered scale with a multiple of 1.
        /// </summary>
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

        /// <summary>
        /// Threshold and frustration ratio go unchanged to MeasurementUtility, which reads the
        /// samples from this instance.
        /// </summary>
        public ApdexData GenerateApdex(float threshold, float frustrationRatio)
        {
            return MeasurementUtility.GenerateApdex(this, threshold, frustrationRatio);
        }
    }
}
