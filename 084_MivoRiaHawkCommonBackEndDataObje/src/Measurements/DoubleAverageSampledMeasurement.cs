/*
 * Extends the double average with weighted sums for sampled data. Each observed value carries a
 * sampling multiplier: the weighted count and weighted sum estimate the full population, while the
 * plain count, total and sum of squares describe the sample actually seen. A sample standard
 * deviation is derived from the unweighted figures and cached, with _hasUpdates marking the cache
 * stale; the aggregation, counter, clear and read methods set that flag. The standard errors and
 * the SampledData results combine the cached deviation with the weighted and observed counts. The
 * binary fields are written after the parent's, in an order that ReadNoEndOfRecord mirrors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    public class DoubleAverageSampledMeasurement : DoubleAverageMeasurement, IEquatable<DoubleAverageSampledMeasurement>, IMeasurementSampled
    {
        #region Data

        public const byte CurrentVersionValueSampled = 1;

        public const string ClassName = "DoubleAverageSampledMeasurement";

        public const string RandomizeVersionSampledKey = ClassName + ".Version";

        public const string RandomizeSampledCounterKey = ClassName + ".SampledCounter";

        public const string RandomizeSampledSumKey = ClassName + ".SampledSum";

        public const string RandomizeSampledSumSquaredKey = ClassName + ".SampledSumSquared";

        private static readonly RandomizeParameter RandomizeVersionSampled = new RandomizeParameter(RandomizeVersionSampledKey, CurrentVersionValueSampled);

        private static readonly RandomizeParameter RandomizeSampledCounter = new RandomizeParameter(RandomizeSampledCounterKey, 0, 999);
        private static readonly RandomizeParameter RandomizeSampledSum = new RandomizeParameter(RandomizeSampledSumKey, 0, 999);
        private static readonly RandomizeParameter RandomizeSampledSumSquared = new RandomizeParameter(RandomizeSampledSumSquaredKey, 0, 999);

        private byte _versionSampled = CurrentVersionValueSampled;
        /// <summary>
        /// Sum of each value times its sampling multiplier, which estimates the population total.
        /// </summary>
        private double _sampledSum;
        /// <summary>
        /// Sum of squared raw values, not weighted; it is paired with the base total and counter to
        /// compute the deviation.
        /// </summary>
        private double _sumSquared;
        /// <summary>
        /// Sum of the sampling multipliers, held as a double because the multipliers are doubles.
        /// </summary>
        private double _sampledCounter;
        private bool _hasUpdates;
        /// <summary>
        /// Cached deviation, valid only while _hasUpdates is false.
        /// </summary>
        private double? _sampledStandardDeviation;

        public byte VersionSampled
        {
            get { return this._versionSampled; }
            private set { this._versionSampled = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSampled); }
        }

        public double SampledCounter
        {
            get { return this._sampledCounter; }
        }

        public double? SampledStandardDeviation
        {
            get { return this.GetStandardDeviation(); }
        }

        public double SampledTotal
        {
            get { return this._sampledSum; }
        }

        public double? SampledTotalStandardError
        {
            get
            {
                double? stdDevs = this.SampledStandardDeviation;
                // With N as the weighted count and n as the observed count, this is sqrt(N / n *
                // (N - n)) times the deviation. Example: n 2, N 10 and deviation √2 give sqrt(5 *
                // 8) ≈ 6.32, times 1.414 ≈ 8.94, which is exactly N times the average error below.
                return (false == stdDevs.HasValue ? new double?() : Math.Sqrt(this._sampledCounter / this._counter * (this._sampledCounter - this._counter))
                                                                    *stdDevs);
            }
        }

        public double SampledAverage
        {
            // Example: a sampled sum of 30 over a weighted count of 10 gives 3; a zero weighted
            // count gives 0.0.
            get { return 0.0 < this._sampledCounter ? this._sampledSum / this._sampledCounter : 0.0; }
        }

        public double? SampledAverageStandardError
        {
            get
            {
                double? stdDevs = this.SampledStandardDeviation;
                // This is sqrt((N - n) / (n * N)) times the deviation. With n 2, N 10 and
                // deviation √2 that is sqrt(0.4) * 1.414 ≈ 0.894, and it falls to 0 when every
                // multiplier was 1, so that N equals n.
                return (false == stdDevs.HasValue ? new double?() : Math.Sqrt((this._sampledCounter - this._counter) / (this._counter * this._sampledCounter)) *stdDevs);
            }
        }

        #endregion Data

        #region Public Properties

        public override MeasurementClassType MeasurementClass
        {
            get
            {
                return MeasurementClassType.DoubleAverageSampled;
            }
        }

        #endregion Public Properties

        #region Constructors
        public DoubleAverageSampledMeasurement()
        {
        }

        public DoubleAverageSampledMeasurement(DoubleAverageSampledMeasurement copyFrom)
            : base(copyFrom)
        {
            this._versionSampled = copyFrom._versionSampled;
            this._sampledCounter = copyFrom._sampledCounter;
            this._sampledSum = copyFrom._sampledSum;
            this._sumSquared = copyFrom._sumSquared;
            // The cached deviation is not copied, so the flag forces it to be recomputed on first
            // use.
            this._hasUpdates = true;
        }

        public DoubleAverageSampledMeasurement(SampledData sampledData)
        {
            // Seeds one observation with multiplier 1 by writing the fields directly instead of
            // going through Aggregate.
            _counter = 1;
            _total = sampledData.Value;
            _sampledCounter = 1;
            _sampledSum = _total;
            _sumSquared = _total * _total;
        }

        #endregion Constructors

        #region Public Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Chains through DoubleAverageMeasurement and Measurement before adding this level's
            // version key.
            IDictionary<string, RandomizeParameter> newParameters = DoubleAverageMeasurement.GetVersionParameters(version, parameters);
            return (RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueSampled, RandomizeVersionSampledKey));
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // Written after all parent fields as version byte, weighted count, weighted sum, then
            // sum of squares; ReadNoEndOfRecord reads them in the same order.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref this._versionSampled, CurrentVersionValueSampled));
            writer.Write(this._sampledCounter);
            writer.Write(this._sampledSum);
            writer.Write(this._sumSquared);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            this.VersionSampled = reader.ReadByte();
            this._sampledCounter = reader.ReadDouble();
            this._sampledSum = reader.ReadDouble();
            this._sumSquared = reader.ReadDouble();
            // Marks the cache stale because the loaded sums replace the ones the cached deviation
            // was computed from.
            this._hasUpdates = true;
        }

        public override void Aggregate(IMeasurement measurement)
        {
            // Only another sampled measurement is merged; any other type is ignored entirely,
            // including its plain count and total. The parent merge then handles the plain total,
            // min, max and counter.
            DoubleAverageSampledMeasurement realMeasurement = measurement as DoubleAverageSampledMeasurement;
            if (null != realMeasurement)
            {
                this._sampledSum += realMeasurement._sampledSum;
                this._sumSquared += realMeasurement._sumSquared;
                this._sampledCounter += realMeasurement._sampledCounter;
                base.Aggregate(measurement);
                this._hasUpdates = true;
            }
        }

        public override void Aggregate(long amount)
        {
            // Unsampled values count with multiplier 1, so the same amount is added to both the
            // weighted sum and the plain sum.
            this.Aggregate((double)amount, 1.0);
        }

        public override void Aggregate(double amount)
        {
            this.Aggregate(amount, 1.0);
        }

        public virtual void Aggregate(double amount, double samplingMultiplier)
        {
            // base.Aggregate is a non-virtual call to the parent's double overload, so it updates
            // total, min, max and counter without recursing back here. Example: Aggregate(3, 4)
            // adds 3 to total, 12 to the weighted sum, 9 to the sum of squares and 4 to the
            // weighted count.
            base.Aggregate(amount);
            this._sampledSum += amount * samplingMultiplier;
            this._sumSquared += amount * amount;
            this._sampledCounter += samplingMultiplier;
            this._hasUpdates = true;
        }

        public void IncrementCounter(double samplingMultiplier, long incr = 1)
        {
            base.IncrementCounter(incr);
            // The weighted count grows by multiplier times increment, while the plain counter
            // grows by the increment alone. Example: multiplier 2.5 with increment 4 adds 10 to
            // the weighted count.
            this._sampledCounter += samplingMultiplier * incr;
            this._hasUpdates = true;
        }

        public void DecrementCounter(double samplingMultiplier)
        {
            // Removes one observation's weight, which undoes a single IncrementCounter call with
            // the same multiplier and increment 1.
            this.DecrementCounter();
            this._sampledCounter -= samplingMultiplier;
            this._hasUpdates = true;
        }

        public override void Clear()
        {
            base.Clear();
            this._sampledSum = 0;
            this._sampledCounter = 0;
            this._sumSquared = 0;
            this._hasUpdates = true;
        }

        public override object Clone()
        {
            return new DoubleAverageSampledMeasurement(this);
        }

        public bool Equals(DoubleAverageSampledMeasurement other)
        {
            // Compares the three weighted sums after the parent's fields. The cache fields are
            // left out, so equality does not depend on whether a deviation has been computed.
            bool rc = base.Equals(other) && this._sampledSum.Equals(other._sampledSum) && this._sampledCounter.Equals(other._sampledCounter) && this._sumSquared.Equals(other._sumSquared);
            return (rc);
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear sets the stale flag, so a deviation cached before randomizing is not reused.
            this.Clear();
            base.Randomize(parameters);
            this.VersionSampled = RandomizeUtility.RandomByte(parameters, RandomizeVersionSampled);
            if (0 < _counter)
            {
                // Floors the weighted count at the plain count, which keeps N - n non-negative in
                // the error formulas. The sum of squares is then floored at sum squared divided by
                // count, the lower bound that any sum of squares obeys.
                _sampledCounter = Math.Max(_counter, RandomizeUtility.RandomDouble(parameters, RandomizeSampledCounter));
                _sampledSum = RandomizeUtility.RandomDouble(parameters, RandomizeSampledSum);
                _sumSquared = Math.Max(_sampledSum * _sampledSum / _sampledCounter, RandomizeUtility.RandomDouble(parameters, RandomizeSampledSumSquared));
            }
        }

        public SampledData GetCounterMetric(bool roundToInteger = true)
        {
            // Returns the weighted count, the observed count and an error of sqrt((N - n) * N /
            // n); with n 2 and N 10 that error is sqrt(40) ≈ 6.32. Returns null when nothing was
            // observed.
            return (0 < _counter ? new SampledData(_sampledCounter, _counter,
                                                   Math.Sqrt((_sampledCounter - _counter) * _sampledCounter / _counter), roundToInteger) : null);
        }

        public SampledData GetAverageMetric(bool roundToInteger = true)
        {
            // Pairs the weighted average with the plain average and its standard error; the error
            // stays null while fewer than two values have been observed.
            return (0 < this._counter ? new SampledData(this.SampledAverage, this.Average, this.SampledAverageStandardError, roundToInteger) : null);
        }

        public SampledData GetTotalMetric(bool roundToInteger = true)
        {
            // Pairs the weighted sum with the plain total and the total's standard error.
            return (0 < _counter ? new SampledData(_sampledSum, _total, SampledTotalStandardError, roundToInteger) : null);
        }

        #endregion Public Methods

        #region Private Methods

        private double? GetStandardDeviation()
        {
            // Recomputes only when something has changed since the last computation; otherwise it
            // returns the cached value, which may be null.
            if (this._hasUpdates)
            {
                // Fewer than two observations, or a zero weighted count, leave no deviation, and
                // null is cached.
                if (2 <= this._counter && 0.0 < this._sampledCounter)
                {
                    // Sample standard deviation from the unweighted figures: (sum of squares minus
                    // total squared over n) divided by (n - 1), then square-rooted. Example: the
                    // values 2 and 4 give 20 - 36 / 2 = 2, divided by 1, so √2 ≈ 1.414.
                    var num = this._sumSquared - this._total*this._total/this._counter;
                    this._sampledStandardDeviation = Math.Sqrt(num/(this._counter - 1));
                }
                else
                {
                    this._sampledStandardDeviation = null;
                }
                this._hasUpdates = false;
            }
            return (this._sampledStandardDeviation);
        }

        #endregion Private Methods
    }
}
