/*
 * Keeps every long sample next to the running totals of LongAverageMeasurement, so median,
 * percentile, deviation, histogram and Apdex figures can be derived from the raw list. Samples
 * enter through the constructors, either Aggregate overload, Randomize or ReadNoEndOfRecord. Each
 * path that adds or replaces samples leaves _isSortedAlready false, and Sort sets it. Median and
 * deviation values are stored fields that change through their setters, the Update methods, Clear,
 * Randomize or reading. Only the version and the samples are serialized. MeasurementUtility does
 * the statistical work on this object through its IThinMedianMeasurement members.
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
    public class ThinLongMedianMeasurement : LongAverageMeasurement, IEquatable<ThinLongMedianMeasurement>, IRandomize, IThinMedianMeasurement
    {
        /// <summary>
        /// The version byte is written after the base record and checked on read through
        /// VersionMedian. For this version the record holds a sample count followed by that many
        /// 64-bit samples.
        /// </summary>
        public const byte CurrentVersionValueMedian = 1;

        public const string ClassName = "ThinLongMedianMeasurement";

        /// <summary>
        /// Key under which callers can override the version that Randomize assigns.
        /// </summary>
        public const string RandomizeVersionMedianKey = "ThinLongMedianMeasurement.Version";

        /// <summary>
        /// Key under which callers can override the sample range that Randomize draws from.
        /// </summary>
        public const string RandomizeValueKey = "ThinLongMedianMeasurement.Value";

        private byte _versionMedian = CurrentVersionValueMedian;

        /// <summary>
        /// Raw samples are kept in arrival order until Sort or Equals reorders them in place.
        /// Duplicates are kept, since every sample counts toward the median.
        /// </summary>
        private List<long> _listMeasurements = new List<long>(128);

        /// <summary>
        /// Set by Sort and reset by Clear, Aggregate and ReadNoEndOfRecord.
        /// </summary>
        private bool _isSortedAlready = false;

        /// <summary>
        /// These cached statistics are filled by the Update methods. Clear and ReadNoEndOfRecord
        /// zero them because the binary record does not carry them.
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

            // The private setter passes every assigned version, whether from reading or from
            // Randomize, through ValidateVersionForReading against CurrentVersionValueMedian
            // before storing it.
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
        public override MeasurementClassType MeasurementClass => MeasurementClassType.LongMedian;

        /// <inheritdoc />
        public double? MedianNullable => 0 < Counter ? Median : new double?();

        /// <inheritdoc />
        public double? StandardDeviationNullable => 0 < Counter ? StandardDeviation : new double?();

        #endregion IThinMedianMeasurement

        #region Constructors

        public ThinLongMedianMeasurement()
        {
        }

        /// <summary>
        /// Seeds the base with a count of one for this value and stores the same value as the only
        /// sample, so the list and the base start out describing the same data.
        /// </summary>
        public ThinLongMedianMeasurement(long value) : base(1, value, value, value)
        {
            _listMeasurements.Add(value);
        }

        public ThinLongMedianMeasurement(ThinLongMedianMeasurement copyFrom) : base(copyFrom)
        {
            _versionMedian = copyFrom._versionMedian;
            // Samples are copied element by element into the new list, so later aggregation into
            // either object leaves the other unchanged. _isSortedAlready is not copied and starts
            // false, so the copy sorts again on first use.
            _listMeasurements.AddRange(copyFrom._listMeasurements);
            // Statistics are copied as stored, not recomputed, so the copy reports the same values
            // as the source until an Update runs.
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
            // LongAverageMeasurement builds its entries first, then this class's version key is
            // added. The resulting dictionary covers both levels of the hierarchy for the
            // requested version.
            IDictionary<string, RandomizeParameter> versionParameters = LongAverageMeasurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueMedian, RandomizeVersionMedianKey);
        }
        /// <summary>
        /// Random samples come from the ushort range, 0 to 65535, even though the list holds longs.
        /// </summary>
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, ushort.MinValue, ushort.MaxValue);
        #endregion Static Utility Methods

        #region Public Methods

        /// <summary>
        /// Returns the sample at the index in the list's current order, which is ascending only
        /// after Sort. An index that is negative or not below CounterMedian yields 0 instead of
        /// throwing.
        /// </summary>
        public long this[int index]
        {
            get
            {
                long result = 0;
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
            // The base record goes first and this class's fields follow, so ReadNoEndOfRecord must
            // read them in the same order.
            base.WriteNoEndOfRecord(writer);

            // Median, standard deviation and geometric values are not written; they are rebuilt by
            // Update after reading.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueMedian));

            int count = _listMeasurements.Count;
            // The count is written as a 32-bit int so the reader knows how many 64-bit values
            // follow. For example, samples 5 and 9 produce count 2 followed by two longs.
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

            // The version goes through the validating setter before anything else of this class is
            // read.
            VersionMedian = reader.ReadByte();
            // Statistics are zeroed because the record does not carry them; call Update to rebuild
            // them from the samples.
            _median = 0.0d;
            _standardDeviation = 0.0d;
            _geometricMean = 0.0d;
            _geometricStandardDeviation = 0.0d;

            // Clearing first makes reading replace, not extend, any samples already held. The flag
            // is reset because the stored order is not known to be sorted.
            _listMeasurements.Clear();
            _isSortedAlready = false;
            int size = reader.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                _listMeasurements.Add(reader.ReadInt64());
            }
        }

        #endregion IBinarySerialization

        #region IMeasurement

        /// <inheritdoc />
        public override void Aggregate(IMeasurement measurement)
        {
            // Branches are tested from most specific to least, so a ThinLongMedianMeasurement
            // contributes its raw samples rather than a repeated average. A measurement that
            // matches no branch changes nothing.
            if (measurement is ThinLongMedianMeasurement)
            {
                ThinLongMedianMeasurement that = (ThinLongMedianMeasurement)measurement;
                // Samples are appended in the source's order, and the source list is left
                // unchanged.
                _listMeasurements.AddRange(that._listMeasurements);
                _isSortedAlready = false;
                // The base receives the whole measurement once, after the list, so its totals are
                // merged in a single call rather than per sample.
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
                    // The cast truncates toward zero: 2.9f becomes 2 and -2.9f becomes -2.
                    _listMeasurements.Add((long)thatList[i]);
                }
                _isSortedAlready = false;

                base.Aggregate(measurement);
            }
            else if (measurement is IAverageMeasurement)
            {
                IAverageMeasurement that = (IAverageMeasurement)measurement;
                double? thatAverageNullable = that.AverageNullable;
                // Without an average there is nothing to expand, so neither the list nor the base
                // changes.
                if (thatAverageNullable.HasValue)
                {
                    // The average is truncated and added Counter times through Aggregate(long),
                    // which updates the base and the list per sample. For example, an average of
                    // 12.7 with Counter 3 appends 12, 12, 12.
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
            // The base and the list take the same raw value to stay in step. The flag is cleared
            // because an appended value may break the order.
            base.Aggregate(amount);
            _listMeasurements.Add(amount);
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
            return new ThinLongMedianMeasurement(this);
        }
        #endregion IMeasurement

        #region IEquatable

        /// <inheritdoc />
        public bool Equals(ThinLongMedianMeasurement other)
        {
            // Equal base state, median version and sample count are required before any samples
            // are compared. Short-circuit evaluation skips the list work when any of these differ.
            bool result = base.Equals(other) &&
              _versionMedian.Equals(other._versionMedian) &&
              this.CounterMedian.Equals(other.CounterMedian);
            if (result)
            {
                int thisVal = CounterMedian;
                if (0 < thisVal)
                {
                    // Both lists are sorted in place, including other's, so arrival order does not
                    // matter: [3, 1] equals [1, 3]. The first differing element ends the loop with
                    // false.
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
            // Clear runs first so no earlier samples survive into the random state.
            Clear();

            base.Randomize(parameters);

            VersionMedian = RandomizeUtility.RandomByte(parameters, RandomizeVersionMedian);

            // The loop draws one sample per unit of the _counter left by base.Randomize, so the
            // list length matches that counter.
            if (0 < _counter)
            {
                for (uint i = 0; i < _counter; ++i)
                {
                    _listMeasurements.Add(RandomizeUtility.RandomUShort(parameters, RandomizeValue));
                }

                // Rebuilds the median, standard deviation and geometric mean from the new samples,
                // passing false for the geometric standard deviation flag.
                Update(false);
            }
        }
        #endregion IRandomize

        #region IThinMedianMeasurement

        /// <inheritdoc />
        public double GetValue(int index)
        {
            // Widens the indexer result to double, keeping 0 for out-of-range indexes. Longs above
            // 2^53 in magnitude may round.
            return this[index];
        }

        /// <inheritdoc />
        public void Sort()
        {
            // Sorts only once until the flag is reset. The percentile, median and histogram helpers presumably
            // depend on this.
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
            // The median is computed first, then the standard deviation and geometric mean. Each
            // result lands in the fields read by the Nullable properties.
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
            // All histogram options pass through unchanged; this class only supplies its samples
            // through the interface.
            return MeasurementUtility.GenerateHistogram(this, intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero, allowExtraIntervalBeyondMax, useIntervalsForPercentiles, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
            
        }
        /// <inheritdoc />
        public ApdexData GenerateApdex(float threshold, float frustrationRatio)
        {
            // Apdex figures are computed by MeasurementUtility from this object's samples against
            // the given threshold and frustration ratio.
            return MeasurementUtility.GenerateApdex(this, threshold, frustrationRatio);
        }
        #endregion IMedianMeasurement

        #endregion Public Methods
    }
}
