/*
 * Keeps every timing sample as a ushort in a list, alongside the count and totals inherited from
 * ShortAverageMeasurement, so that median, standard deviation, geometric mean, percentiles,
 * histograms and Apdex can be worked out later. Samples arrive through the constructors, the
 * Aggregate overloads, binary reads and Randomize, and each of these leaves the sorted flag false.
 * Adding samples does not refresh the statistics fields: a caller must call Update or one of the
 * Update methods. Those methods pass this object to MeasurementUtility, which writes its results
 * straight into the fields through out parameters. A serialized record holds the base data, a
 * median version byte, three floats (version 1 only), then the sample count and the samples.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.Interfaces.Measurement;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    public class ThinShortMedianMeasurement : ShortAverageMeasurement, IEquatable<ThinShortMedianMeasurement>, IRandomize, IThinMedianMeasurement
    {
        /// <summary>
        /// Version 1 records also carry median, standard deviation and geometric mean as floats;
        /// any other version carries only the raw samples.
        /// </summary>
        public const byte CurrentVersionValueMedian = 2;
        // CLASS_NAME + sufix for each data member
        public const string ClassName = "ThinShortMedianMeasurement";
        public const string RandomizeVersionMedianKey = ClassName + ".Version";
        public const string RandomizeValueKey = ClassName + ".Value";

        private static readonly RandomizeParameter RandomizeVersionMedian = new RandomizeParameter(RandomizeVersionMedianKey, (long)CurrentVersionValueMedian);
        /// <summary>
        /// Random samples may take any value in the full ushort range, 0 to 65535.
        /// </summary>
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, (long)ushort.MinValue, (long)ushort.MaxValue);

        private byte _versionMedian = CurrentVersionValueMedian;
        private bool _isSortedAlready = false;
        private double _geometricMean;
        private double _geometricStandardDeviation;
        private double _median;
        private double _standardDeviation;

        /// <summary>
        /// Samples stay in insertion order until Sort or Equals reorders this list in place.
        /// </summary>
        private List<ushort> _listMeasurements = new List<ushort>(128);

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
            get { return _versionMedian; }
            // Every incoming version, whether from ReadNoEndOfRecord or from Randomize, goes
            // through the reading check against CurrentVersionValueMedian.
            private set { _versionMedian = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueMedian); }
        }

        /// <summary>
        /// Counts the stored samples. It is separate from the inherited _counter, which the
        /// nullable properties check.
        /// </summary>
        public int CounterMedian
        {
            get { return _listMeasurements.Count; }
        }

        public double? GeometricMeanNullable
        {
            // Returns null when _counter is zero or negative, even if the field still holds a
            // value.
            get { return 0 >= _counter ? null : (double?)GeometricMean; }
        }

        public double? GeometricStandardDeviationNullable
        {
            get { return 0 >= _counter ? null : (double?)GeometricStandardDeviation; }
        }

        public override MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.ShortMedian; }
        }

        public double? MedianNullable
        {
            get { return 0 >= _counter ? null : (double?)Median; }
        }

        public double? StandardDeviationNullable
        {
            get { return 0 >= _counter ? null : (double?)StandardDeviation; }
        }

        public ThinShortMedianMeasurement() : base()
        { }

        /// <summary>
        /// The int is cast unchecked to ushort for the stored sample and is not passed through
        /// ConvertTimingToUShort. So 70000 is stored as 4464 and -1 as 65535, while the Int64 given
        /// to the base keeps the original value.
        /// </summary>
        public ThinShortMedianMeasurement(int value) : base((uint)1, (Int64)value, (ushort)value, (ushort)value)
        {
            _listMeasurements.Add((ushort)value);
        }

        /// <summary>
        /// The samples are copied into this object's own list, so later changes to either list do
        /// not affect the other. The sorted flag is not copied and starts false.
        /// </summary>
        public ThinShortMedianMeasurement(ThinShortMedianMeasurement copyFrom) : base(copyFrom)
        {
            _versionMedian = copyFrom._versionMedian;
            _listMeasurements.AddRange(copyFrom._listMeasurements);

            _geometricMean = copyFrom._geometricMean;
            _geometricStandardDeviation = copyFrom._geometricStandardDeviation;
            _median = copyFrom._median;
            _standardDeviation = copyFrom._standardDeviation;
        }

        /// <summary>
        /// Hides the base method: it takes the base class parameters and then adds the median
        /// version key.
        /// </summary>
        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> randomParameters = ShortAverageMeasurement.GetVersionParameters(version, parameters);

            return RandomizeUtility.GetVersionParameters(version, randomParameters, CurrentVersionValueMedian, RandomizeVersionMedianKey);
        }

        /// <summary>
        /// An index out of range returns 0, so a stored 0 cannot be told apart from a miss. Which
        /// sample an index reaches depends on whether the list has been sorted.
        /// </summary>
        public ushort this[int index]
        {
            get
            {
                ushort measurement = 0;

                if ((0 <= index) && (index < _listMeasurements.Count))
                    measurement = _listMeasurements[index];

                return measurement;
            }
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // The version field is passed by ref to the writing check, so the version-1 test below
            // reads the field's value after that call.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueMedian));
            if (_versionMedian == 1)
            {
                writer.Write((float)_median);
                writer.Write((float)_standardDeviation);
                writer.Write((float)_geometricMean);
            }

            // Each sample takes two bytes after the Int32 count. For example, 3 samples add 4 + 6
            // = 10 bytes.
            Int32 countOfMeasurements = _listMeasurements.Count;

            // to save the fixed counter value in an Int32
            writer.Write(countOfMeasurements);
            // now each serialized measurement
            for (Int32 indexMeasurement = 0; indexMeasurement < countOfMeasurements; ++indexMeasurement)
            {
                // write out the serialized measurement
                writer.Write(_listMeasurements[indexMeasurement]);
            }
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            // super class read
            base.ReadNoEndOfRecord(reader);

            // read version number first
            VersionMedian = reader.ReadByte();

            // record version 1
            if (_versionMedian == (byte)1)
            {
                // These values were stored as floats, so they come back with only float precision.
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

            // Geometric standard deviation is never stored, so it is zero after every read until
            // Update(true) or UpdateGeometricMean(true) runs.
            _geometricStandardDeviation = 0;

            // Clearing first makes a read replace the samples rather than append to them.
            _listMeasurements.Clear();
            _isSortedAlready = false;

            // A zero or negative count reads no samples.
            Int32 countOfMeasurements = reader.ReadInt32();
            for (Int32 indexMeasurement = 0; indexMeasurement < countOfMeasurements; indexMeasurement++)
            {
                _listMeasurements.Add(reader.ReadUInt16());
            }
        }

        public override void Aggregate(IMeasurement measurement)
        {
            // Both casts are made up front, and the short type is checked first.
            ThinShortMedianMeasurement thinShortMedianMeasurement = measurement as ThinShortMedianMeasurement;
            ThinFloatMedianMeasurement thinFloatMedianMeasurement = measurement as ThinFloatMedianMeasurement;

            if (thinShortMedianMeasurement != null)
            {
                // The other object's samples are appended unsorted, and the base then combines its
                // own counters.
                _listMeasurements.AddRange(thinShortMedianMeasurement._listMeasurements);
                _isSortedAlready = false;

                base.Aggregate(measurement);
            }
            else if (thinFloatMedianMeasurement != null)
            {
                // Each float is truncated by the Int64 cast before conversion, so 12.9 becomes 12.
                // A null list adds no samples, but base.Aggregate still runs.
                List<float> listMeasurements = thinFloatMedianMeasurement.ListMeasurements;

                int countOfMeasurements = listMeasurements?.Count ?? 0;

                for (int indexMeasurement = 0; indexMeasurement < countOfMeasurements; ++indexMeasurement)
                    _listMeasurements.Add(ConvertTimingToUShort((Int64)listMeasurements[indexMeasurement]));
                _isSortedAlready = false;

                base.Aggregate(measurement);
            }
            else
            {
                // Any other measurement that has an average is expanded into Counter copies of its
                // truncated average. For example, average 7.6 with Counter 3 makes three
                // Aggregate(7) calls. Each call updates the base and the list, so the two counts
                // stay equal. With no average, nothing is added.
                IAverageMeasurement averageMeasurement = measurement as IAverageMeasurement;

                if (null != averageMeasurement)
                {
                    double? averageNullable = averageMeasurement.AverageNullable;

                    if (null != averageNullable)
                    {
                        Int64 value = (Int64)averageNullable.Value;
                        Int64 countToAggregate = averageMeasurement.Counter;

                        // to keep the median's current counter in synch with this class' internal counter
                        for (Int64 remainingCounter = 0; remainingCounter < countToAggregate; remainingCounter++)
                            Aggregate(value);
                    }
                }
            }
        }

        public override void Aggregate(Int64 amount)
        {
            // The converted value goes to both the base and the list, so the base totals reflect
            // converted values and not the raw amount.
            ushort newMeasurement = ConvertTimingToUShort(amount);

            base.Aggregate((Int64)newMeasurement);

            _listMeasurements.Add(newMeasurement);
            _isSortedAlready = false;
        }

        /// <summary>
        /// Resets the samples and every derived statistic together with the base state.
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
            return new ThinShortMedianMeasurement(this);
        }

        /// <summary>
        /// Compares the samples as a multiset: both lists are sorted in place before the
        /// element-by-element check. This leaves both lists reordered while their sorted flags stay
        /// unchanged, so a later Sort sorts again.
        /// </summary>
        public bool Equals(ThinShortMedianMeasurement other)
        {
            // super class equals
            bool checkValue = base.Equals(other) &&
                              _versionMedian.Equals(other._versionMedian) &&
                              CounterMedian.Equals(other.CounterMedian);

            if (checkValue)
            {
                int countMeasurements = CounterMedian;

                if (0 < countMeasurements)
                {
                    _listMeasurements.Sort();
                    other._listMeasurements.Sort();

                    for (int indexMeasurement = 0; indexMeasurement < countMeasurements; indexMeasurement++)
                    {
                        checkValue = _listMeasurements[indexMeasurement].Equals(other._listMeasurements[indexMeasurement]);
                        if (false == checkValue)
                            break;
                    }
                }
            }

            return checkValue;
        }

        /// <summary>
        /// Clear runs first so that earlier samples do not remain. The base then sets _counter, and
        /// that many random samples are generated. These samples are not fed into the base totals.
        /// Update(false) then computes median, standard deviation and geometric mean, but not
        /// geometric standard deviation.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            base.Randomize(parameters);

            VersionMedian = RandomizeUtility.RandomByte(parameters, RandomizeVersionMedian);

            if (0 < _counter)
            {
                for (UInt32 remainingMeasurement = 0; remainingMeasurement < _counter; ++remainingMeasurement)
                {
                    _listMeasurements.Add(RandomizeUtility.RandomUShort(parameters, RandomizeValue));
                }

                Update(false);
            }
        }

        /// <summary>
        /// Widens the indexer result to double, so an out-of-range index yields 0.
        /// </summary>
        public double GetValue(int index)
        {
            return this[index];
        }

        public void Sort()
        {
            // The flag lets repeated percentile or histogram calls skip re-sorting. Clear, reads
            // and added samples reset it to false.
            if (false == _isSortedAlready)
            {
                _listMeasurements.Sort();
                _isSortedAlready = true;
            }
        }

        /// <summary>
        /// The percentile is computed by MeasurementUtility over this object's samples, reached
        /// through the shared interface.
        /// </summary>
        public double? GetPercentileNullable(double percentile)
        {
            return MeasurementUtility.GetPercentileNullable(this, percentile);
        }

        /// <summary>
        /// Median is computed first, then standard deviation and geometric mean. The flag controls
        /// whether geometric standard deviation is also computed.
        /// </summary>
        public void Update(bool updateGeometricStandardDeviation)
        {
            UpdateMedian();
            UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
        }

        public void UpdateMedian()
        {
            // The out parameter writes directly into the _median field.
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
        /// Histogram building is passed whole to MeasurementUtility with this object as the data
        /// source.
        /// </summary>
        public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
        {
            return MeasurementUtility.GenerateHistogram(this, intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero, allowExtraIntervalBeyondMax, useIntervalsForPercentiles, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
        }

        /// <summary>
        /// The Apdex score comes from MeasurementUtility using the given threshold and frustration
        /// ratio over this object's samples.
        /// </summary>
        public ApdexData GenerateApdex(float threshold, float frustrationRatio)
        {
            return MeasurementUtility.GenerateApdex(this, threshold, frustrationRatio);
        }
    }
}
