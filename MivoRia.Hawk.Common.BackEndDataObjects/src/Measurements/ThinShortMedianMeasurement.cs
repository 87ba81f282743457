/*
 * Keeps each sample as a ushort next to the running totals of ShortAverageMeasurement, so median,
 * percentile, deviation, histogram and Apdex figures can be derived from the raw list. Values from
 * Aggregate(long) go through ConvertTimingToUShort once, and the same result reaches both the base
 * and the list. Samples taken from a ThinFloatMedianMeasurement are converted the same way before
 * being stored. Paths that add or replace samples leave _isSortedAlready false, and Sort sets it.
 * Version 1 records also carry median, standard deviation and geometric mean as floats, while
 * version 2 records carry only the samples.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1036")]
    public class ThinShortMedianMeasurement : ShortAverageMeasurement, IEquatable<ThinShortMedianMeasurement>, IRandomize, IThinMedianMeasurement
    {
        /// <summary>
        /// Version 2 writes only the count and the samples. When _versionMedian holds 1, three
        /// float statistics are written and read between the version byte and the count.
        /// </summary>
        public const byte CurrentVersionValueMedian = 2;

        public const string ClassName = "ThinShortMedianMeasurement";

        /// <summary>
        /// Key under which callers can override the version that Randomize assigns.
        /// </summary>
        public const string RandomizeVersionMedianKey = "ThinShortMedianMeasurement.Version";

        public const string RandomizeValueKey = "ThinShortMedianMeasurement.Value";

        private byte _versionMedian = CurrentVersionValueMedian;

        /// <summary>
        /// Samples are held as ushort, so each lies between 0 and 65535 and takes two bytes in the
        /// binary record.
        /// </summary>
        private List<ushort> _listMeasurements = new List<ushort>(128);

        /// <summary>
        /// Cleared by every path that adds or replaces samples and set only by Sort.
        /// </summary>
        private bool _isSortedAlready = false;

        /// <summary>
        /// These cached statistics are filled by the Update methods. A version 1 record restores
        /// three of them; otherwise reading zeroes them.
        /// </summary>
        private double _geometricMean = 0.0d;
        private double _geometricStandardDeviation = 0.0d;
        private double _median = 0.0d;

        private double _standardDeviation = 0.0d;

        public double GeometricMean { get => _geometricMean; set => _geometricMean = value; }

        public double GeometricStandardDeviation { get => _geometricStandardDeviation; set => _geometricStandardDeviation = value; }

        public bool IsSortedAlready { get => _isSortedAlready; set => _isSortedAlready = value; }

        public double Median { get => _median; set => _median = value; }

        public double StandardDeviation { get => _standardDeviation; set => _standardDeviation = value; }

        public byte VersionMedian
        {
            get => _versionMedian;

            // Every version assigned through this setter, from reading or from Randomize, is
            // checked by ValidateVersionForReading against CurrentVersionValueMedian.
            private set => _versionMedian = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueMedian);
        }

        #region IThinMedianMeasurement

        /// <inheritdoc />
        public int CounterMedian => _listMeasurements.Count;

        /// <inheritdoc />
        public double? GeometricMeanNullable => 0 < Counter ? GeometricMean : new double?();

        /// <inheritdoc />
        public double? GeometricStandardDeviationNullable => 0 < Counter ? GeometricStandardDeviation : new double?();

        /// <inheritdoc />
        public override MeasurementClassType MeasurementClass => MeasurementClassType.ShortMedian;

        /// <inheritdoc />
        public double? MedianNullable => 0 < Counter ? Median : new double?();

        /// <inheritdoc />
        public double? StandardDeviationNullable => 0 < Counter ? StandardDeviation : new double?();

        #endregion IThinMedianMeasurement

        #region Constructors

        public ThinShortMedianMeasurement()
        {
        }


        /// <summary>
        /// The (ushort) casts keep the low 16 bits in an unchecked context, so 70000 becomes 4464
        /// and -1 becomes 65535. The second base argument receives the uncast int.
        /// </summary>
        public ThinShortMedianMeasurement(int value) : base(1, value, (ushort)value, (ushort)value)
        {
            // The list gets the same cast value as the base's last two arguments.
            _listMeasurements.Add((ushort)value);
        }

        public ThinShortMedianMeasurement(ThinShortMedianMeasurement copyFrom) : base(copyFrom)
        {
            _versionMedian = copyFrom._versionMedian;
            // Samples are copied into a new list, so the two objects evolve independently. The
            // sorted flag is not copied.
            _listMeasurements.AddRange(copyFrom._listMeasurements);
            _geometricMean = copyFrom._geometricMean;
            _geometricStandardDeviation = copyFrom._geometricStandardDeviation;
            _median = copyFrom._median;
            _standardDeviation = copyFrom._standardDeviation;
        }

        #endregion Constructors

        #region Static Utility Methods
        private static readonly RandomizeParameter RandomizeVersionMedian = new RandomizeParameter(RandomizeVersionMedianKey, CurrentVersionValueMedian);
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> versionParameters = ShortAverageMeasurement.GetVersionParameters(version, parameters);
            // ShortAverageMeasurement builds its entries first, then this class's version key is
            // added for the requested version.
            return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueMedian, RandomizeVersionMedianKey);
        }
        /// <summary>
        /// The range matches ushort exactly, so randomized samples need no conversion.
        /// </summary>
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, ushort.MinValue, ushort.MaxValue);
        #endregion Static Utility Methods

        #region Public Methods

        /// <summary>
        /// Returns the sample at the index in the current list order. Any index outside 0 to
        /// CounterMedian - 1 yields 0 instead of throwing.
        /// </summary>
        public ushort this[int index]
        {
            get
            {
                ushort result = 0;
                if (0 <= index && index < _listMeasurements.Count)
                {
                    result = _listMeasurements[index];
                }

                return result;
            }
        }

        #region IBinarySerialization

        /// <inheritdoc/>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // The base record comes first, so ReadNoEndOfRecord must read the base before this
            // class's fields.
            base.WriteNoEndOfRecord(writer);

            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueMedian));
            // The check reads _versionMedian after ValidateVersionForWriting, which takes it by
            // ref, so it sees the version as that call leaves it.
            if (_versionMedian == 1)
            {
                // Doubles narrow to float here, so values lose precision beyond about seven
                // significant digits.
                writer.Write((float)_median);
                writer.Write((float)_standardDeviation);
                writer.Write((float)_geometricMean);
            }

            int count = _listMeasurements.Count;
            // The 32-bit count precedes the two-byte samples. For example, three samples take 4 +
            // 6 = 10 bytes after the version data.
            writer.Write(count);
            for (int i = 0; i < count; i++)
            {
                writer.Write(_listMeasurements[i]);
            }
        }

        /// <inheritdoc/>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // The version is validated before it chooses which fields follow.
            VersionMedian = reader.ReadByte();
            // Version 1 restores the three stored statistics, widened back from float. Other
            // versions zero them, so Update is needed to rebuild them.
            if (_versionMedian == 1)
            {
                _median = reader.ReadSingle();
                _standardDeviation = reader.ReadSingle();
                _geometricMean = reader.ReadSingle();
            }
            else
            {
                _median = 0.0d;
                _standardDeviation = 0.0d;
                _geometricMean = 0.0d;
            }
            // No version of the record holds the geometric standard deviation, so reading always
            // zeroes it.
            _geometricStandardDeviation = 0.0d;

            // Clearing first makes the read replace, not extend, the existing samples, with the
            // flag reset to match.
            _listMeasurements.Clear();
            _isSortedAlready = false;
            int size = reader.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                _listMeasurements.Add(reader.ReadUInt16());
            }
        }

        #endregion IBinarySerialization

        #region IMeasurement

        /// <inheritdoc />
        public override void Aggregate(IMeasurement measurement)
        {
            // The most specific type is tested first, so a ThinShortMedianMeasurement contributes
            // raw samples, not a repeated average. A measurement that matches no branch changes
            // nothing.
            if (measurement is ThinShortMedianMeasurement)
            {
                ThinShortMedianMeasurement that = (ThinShortMedianMeasurement)measurement;
                // Samples are already ushort, so they are appended without conversion.
                _listMeasurements.AddRange(that._listMeasurements);
                _isSortedAlready = false;
                base.Aggregate(measurement);
            }
            else if (measurement is ThinFloatMedianMeasurement)
            {
                ThinFloatMedianMeasurement that = (ThinFloatMedianMeasurement)measurement;
                IReadOnlyList<float> thatList = that.ListMeasurements;
                // A null list counts as empty, so only base.Aggregate runs.
                int thatCount = (thatList == null) ? 0 : thatList.Count;
                for (int i = 0; i < thatCount; ++i)
                {
                    // Float values are truncated and go through ConvertTimingToUShort, like
                    // Aggregate(long).
                    _listMeasurements.Add(ConvertTimingToUShort((long)thatList[i]));
                }

                _isSortedAlready = false;

                // The base receives the whole measurement once rather than each converted sample.
                base.Aggregate(measurement);
            }
            else if (measurement is IAverageMeasurement)
            {
                IAverageMeasurement that = (IAverageMeasurement)measurement;
                double? thatAverageNullable = that.AverageNullable;
                if (thatAverageNullable.HasValue)
                {
                    // The average is truncated and added Counter times through Aggregate(long), so
                    // each copy is also converted. For example, an average of 12.7 with Counter 3
                    // appends three converted values of 12.
                    long thatAverage = (long)thatAverageNullable.Value;
                    long thatCounter = that.Counter;
                    for (long i = 0; i < thatCounter; ++i)
                    {
                        this.Aggregate(thatAverage);
                    }
                }
            }
        }

        /// <inheritdoc />
        public override void Aggregate(long amount)
        {
            // Converting once and passing the result to both the base and the list keeps them on
            // the same value rather than the raw input.
            ushort converted = ConvertTimingToUShort(amount);
            base.Aggregate(converted);
            _listMeasurements.Add(converted);
            _isSortedAlready = false;
        }

        /// <inheritdoc />
        public override void Clear()
        {
            // Leaves no samples and zero statistics; the version byte is kept.
            base.Clear();
            _listMeasurements.Clear();
            _isSortedAlready = false;
            _median = 0.0d;
            _standardDeviation = 0.0d;
            _geometricMean = 0.0d;
            _geometricStandardDeviation = 0.0d;
        }

        /// <inheritdoc />
        public override object Clone()
        {
            // The copy constructor gives the clone its own sample list.
            return new ThinShortMedianMeasurement(this);
        }
        #endregion IMeasurement

        #region IEquatable

        /// <inheritdoc />
        public bool Equals(ThinShortMedianMeasurement other)
        {
            // Equal base state, median version and sample count are required before samples are
            // compared; short-circuit evaluation skips the list work otherwise.
            bool result = base.Equals(other) &&
              _versionMedian.Equals(other._versionMedian) &&
              this.CounterMedian.Equals(other.CounterMedian);
            if (result)
            {
                int thisVal = CounterMedian;
                if (0 < thisVal)
                {
                    // Both lists are sorted in place, including other's, so [7, 2] equals [2, 7].
                    // The first mismatch ends the loop with false.
                    _listMeasurements.Sort();
                    other._listMeasurements.Sort();
                    for (int i = 0; i < thisVal; ++i)
                    {
                        result = _listMeasurements[i].Equals(other._listMeasurements[i]);
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }
        #endregion IEquatable

        #region IRandomize

        /// <inheritdoc />
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first so no earlier samples remain.
            Clear();

            base.Randomize(parameters);

            VersionMedian = RandomizeUtility.RandomByte(parameters, RandomizeVersionMedian);

            // One sample is drawn per unit of the _counter set by base.Randomize, keeping the list
            // length equal to that counter.
            if (0 < _counter)
            {
                for (uint i = 0; i < _counter; ++i)
                {
                    _listMeasurements.Add(RandomizeUtility.RandomUShort(parameters, RandomizeValue));
                }

                // Rebuilds the median, standard deviation and geometric mean, passing false for
                // the geometric standard deviation flag.
                Update(false);
            }
        }
        #endregion IRandomize

        #region IThinMedianMeasurement

        /// <inheritdoc />
        public double GetValue(int index)
        {
            // Widening ushort to double is exact, and out-of-range indexes still give 0.
            return this[index];
        }

        /// <inheritdoc />
        public void Sort()
        {
            // Sorts only once until samples are added, read or cleared, which reset the flag.
            if (!_isSortedAlready)
            {
                _listMeasurements.Sort();
                _isSortedAlready = true;
            }
        }

        #endregion IThinMedianMeasurement

        #region IMedianMeasurement
        /// <inheritdoc />
        public double? GetPercentileNullable(double percentile)
        {
            // The percentile rules and the null result come from MeasurementUtility working on
            // this object's samples.
            return MeasurementUtility.GetPercentileNullable(this, percentile);
        }

        /// <inheritdoc />
        public void Update(bool updateGeometricStandardDeviation)
        {
            // The median is computed first, then the deviation and geometric mean, all stored in
            // the cached fields.
            UpdateMedian();
            UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
        }

        /// <inheritdoc />
        public void UpdateMedian()
        {
            MeasurementUtility.UpdateMedian(this, out _median);
        }

        /// <inheritdoc />
        public void UpdateStandardDeviation()
        {
            MeasurementUtility.UpdateStandardDeviation(this, out _standardDeviation);
        }

        /// <inheritdoc />
        public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
        {
            // One helper call fills three cached fields through its out parameters.
            MeasurementUtility.UpdateStandardDeviationAndGeometricMean(this, updateGeometricStandardDeviation, out _standardDeviation, out _geometricMean, out _geometricStandardDeviation);
        }

        /// <inheritdoc />
        public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
        {
            MeasurementUtility.UpdateGeometricMean(this, updateGeometricStandardDeviation, out _geometricMean, out _geometricStandardDeviation);
        }

        /// <inheritdoc />
        public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
        {
            // All histogram options pass through unchanged; the samples reach the helper through
            // the interface.
            return MeasurementUtility.GenerateHistogram(this, intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero, allowExtraIntervalBeyondMax, useIntervalsForPercentiles, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
        }
        /// <inheritdoc />
        public ApdexData GenerateApdex(float threshold, float frustrationRatio)
        {
            return MeasurementUtility.GenerateApdex(this, threshold, frustrationRatio);
        }
        #endregion IMedianMeasurement

        #endregion Public Methods
    }
}
