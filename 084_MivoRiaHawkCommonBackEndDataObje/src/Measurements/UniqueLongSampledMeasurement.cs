namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    /// <summary>
    /// The MeasurementLongSampled adds to the basic measurement, indicating the number of unique long
    /// found in the metric (to the native unit, generally an integer, for the given counter).
    /// </summary>
    public class UniqueLongSampledMeasurement :
        UniqueLongMeasurement,
        IEquatable<UniqueLongSampledMeasurement>,
        IMeasurementSampled,
        IRandomize {
            #region Public Constants
            /// <summary>
            /// The value of the latest Unique Long Sampled Measurement version.
            /// </summary>
            public const byte CurrentVersionValueUniqueLongSampled = 1;
            /// <summary>
            /// The class name for serialization.
            /// </summary>
            public const string ClassName = nameof(UniqueLongSampledMeasurement);
            /// <summary>
            /// The key in the randomize parameters dictionary to test the version.
            /// </summary>
            public const string RandomizeVersionUniqueIntSampledKey = ClassName + ".Version";
            /// <summary>
            /// The key in the randomize parameters dictionary to test the sampling multiplier.
            /// </summary>
            public const string RandomizeSamplingMultiplierKey = ClassName + ".SamplingMultiplier";
            #endregion
            #region Estimated Result Accessor
            /// <summary>
            /// Returns the estimated total as a double.
            /// </summary>
            public double EstimatedTotal => UniqueStringSampledMeasurement.GetEstimatedTotal(false, _counter, Counter, _sampledCounter, _maxEstimatedTotal);
            #endregion
            /// <summary>
            /// The maximum value of the estimated total to ensure there is no overflow in the calculations.
            /// </summary>
            public long MaxEstimatedTotal {
                get {
                    return _maxEstimatedTotal;
                }
                set {
                    // The setter has no range check; this value is handed unchanged to the
                    // estimated-total calculation as its upper cap.
                    _maxEstimatedTotal = value;
                }
            }
            /// <summary>
            /// The internal sampled counter.
            /// </summary>
            internal double SampledCounter => _sampledCounter;
            /// <summary>
            /// The version number of MeasurementLongSampled
            /// </summary>
            public byte VersionUniqueLongSampled {
                get {
                    return _versionUniqueLongSampled;
                }

                private set {
                    // Going through read validation means versions produced by Randomize are
                    // checked against CurrentVersionValueUniqueLongSampled, just as they would be
                    // when read.
                    _versionUniqueLongSampled = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueUniqueLongSampled);
                }
            }
            #region IMeasurement Implementation
            /// <summary>
            /// Retuns the Measurement Class enum value.
            /// </summary>
            public override MeasurementClassType MeasurementClass => MeasurementClassType.UniqueLongSampled;
            #endregion
            /// <summary>
            /// The version number to store. Public in-line.
            /// </summary>
            byte _versionUniqueLongSampled = CurrentVersionValueUniqueLongSampled;
            /// <summary>
            /// The sampled counter.
            /// </summary>
            double _sampledCounter = (double) 0;
            /// <summary>
            /// The maximum value of the estimated total to ensure there is no overflow in the calculations.
            /// </summary>
            long _maxEstimatedTotal;
            #region Constructor(s) & Related
            /// <summary>
            /// Initializes a new instance of the <see cref="UniqueLongSampledMeasurement"/> class.
            /// </summary>
            public UniqueLongSampledMeasurement()
                : base() { }
            /// <summary>
            /// Initializes a new instance of the <see cref="UniqueLongSampledMeasurement"/> class.
            /// </summary>
            /// <param name="capacity">the dictionary capacity.</param>
            public UniqueLongSampledMeasurement(
                int capacity)
                : base(capacity) { }
            /// <summary>
            /// Initializes a new instance of the <see cref="UniqueLongSampledMeasurement"/> class.
            /// </summary>
            /// <param name="copyFrom">the object to clone.</param>
            public UniqueLongSampledMeasurement(
                UniqueLongSampledMeasurement copyFrom)
                : base(copyFrom) {
                // The base copy brings over the inherited state; this level copies only the
                // version and the sampled counter.
                _versionUniqueLongSampled = copyFrom._versionUniqueLongSampled;
                _sampledCounter = copyFrom._sampledCounter;
            }
            #endregion
            #region Static Methods
            /// <summary>
            /// Tests the version and returns the appropriate randomize parameters.
            /// </summary>
            /// <param name="version">the version number to test.</param>
            /// <param name="parameters">the original parameters.</param>
            /// <returns>the new parameters.</returns>
            public static IDictionary<string, RandomizeParameter> GetVersionParameters(
                byte version,
                IDictionary<string, RandomizeParameter> parameters) {
                // The base UniqueIntMeasurement parameters are resolved first, then this class's
                // version key is applied on top of them, so the version rules of both layers hold
                // together.
                return RandomizeUtility.GetVersionParameters(version, UniqueIntMeasurement.GetVersionParameters(version, parameters), CurrentVersionValueUniqueLongSampled, RandomizeVersionUniqueIntSampledKey);
            }
            /// <summary>
            /// The version specific randomize parameter.
            /// </summary>
            static readonly RandomizeParameter RandomizeVersionUniqueIntSampled = new RandomizeParameter(RandomizeVersionUniqueIntSampledKey, CurrentVersionValueUniqueLongSampled);
            /// <summary>
            /// The sampling multiplier randomize parameter.
            /// </summary>
            static readonly RandomizeParameter RandomizeSamplingMultiplier = new RandomizeParameter(RandomizeSamplingMultiplierKey, 1L, 10L);
            #endregion
            /// <summary>
            /// Writes the measurement to the writer.
            /// </summary>
            /// <param name="writer">the writer to write to.</param>
            public override void WriteNoEndOfRecord(
                BinaryWriter writer) {
                // Field order is the wire format: base fields, then the version byte, then the
                // 8-byte sampled counter. ReadNoEndOfRecord must consume them in exactly this
                // order.
                base.WriteNoEndOfRecord(writer);
                // The version is passed by reference, so the check may change the stored version
                // before it is written.
                writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionUniqueLongSampled, CurrentVersionValueUniqueLongSampled));
                writer.Write(_sampledCounter);
            }
            /// <summary>
            /// Reads the measurement from the reader.
            /// </summary>
            /// <param name="reader">the reader to read from.</param>
            public override void ReadNoEndOfRecord(
                BinaryReader reader) {
                // This mirrors WriteNoEndOfRecord: base fields first, then the version byte, then
                // the double.
                base.ReadNoEndOfRecord(reader);
                _versionUniqueLongSampled = reader.ReadByte();
                _sampledCounter = reader.ReadDouble();
            }
            /// <summary>
            /// Aggregate the supplied measurement into this one. Ignores the extended version. 
            /// Handles the configuration, counter and dictionary. Static fields will not be replaced.
            /// </summary>
            /// <param name="measurement">the measurement to aggregate in.</param>
            public override void Aggregate(
                IMeasurement measurement) {
                // The base merge runs first. The counters below are summed only when the other
                // measurement is also sampled; any other type leaves the sampled counter
                // untouched.
                base.Aggregate(measurement);
                if (measurement is UniqueLongSampledMeasurement other) {
                    // The raw counter and the sampled counter are summed together, so the ratio
                    // that feeds EstimatedTotal keeps its meaning after a merge.
                    _counter += other._counter;
                    _sampledCounter += other._sampledCounter;
                }
            }
            /// <summary>
            /// Clears the counter.
            /// </summary>
            public override void Clear() {
                // The base is cleared first, then both counters are zeroed, so EstimatedTotal
                // starts again from an empty state.
                base.Clear();
                _counter = (long) 0;
                _sampledCounter = (double) 0;
            }
            /// <summary>
            /// Clones this measurement
            /// </summary>
            /// <returns>the clone.</returns>
            public override object Clone() {
                return new UniqueLongSampledMeasurement(this);
            }
            #region IEqualable<UniqueLongSampledMeasurement> Implementation
            /// <summary>
            /// Returns true if the measurement are equal.
            /// </summary>
            /// <param name="other">the measurement to test against.</param>
            /// <returns>true if this measurement is equal.</returns>
            public bool Equals(
                UniqueLongSampledMeasurement other) {
                bool result = base.Equals(other) &&
                     _versionUniqueLongSampled.Equals(other._versionUniqueLongSampled) &&
                     _sampledCounter.Equals(other._sampledCounter);
                return result;
            }
            #endregion
            #region IRandomize Implementation
            /// <summary>
            /// Randomizes the measurement.
            /// </summary>
            /// <param name="parameters">the parameters to use.</param>
            public override void Randomize(
                IDictionary<string, RandomizeParameter> parameters) {
                // Clearing first means no earlier counts survive. The base then randomizes its own
                // state before the fields added here are filled in.
                Clear();
                base.Randomize(parameters);
                // Assigning through the property runs the version through read validation.
                VersionUniqueLongSampled = RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueIntSampled);
                // Unless the caller's parameters override it, the sampled counter is drawn from
                // the sampling-multiplier range of 1 to 10.
                _sampledCounter = RandomizeUtility.RandomDouble(parameters, RandomizeSamplingMultiplier);
            }
            #endregion
            #region IMeasurementSampled Implementation
            /// <summary>
            /// Gets the average metric.
            /// </summary>
            /// <param name="roundToInteger">true if the result should be rounded to an integer.</param>
            /// <returns>the average metric.</returns>
            public SampledData GetAverageMetric(
                bool roundToInteger = true) {
                return null;
            }
            /// <summary>
            /// Gets the counter metric.
            /// </summary>
            /// <param name="roundToInteger">true if the result should be rounded to an integer.</param>
            /// <returns>the counter metric.</returns>
            public SampledData GetCounterMetric(
                bool roundToInteger = true) {
                // Counter is read once, so the positivity test and the value passed to SampledData
                // cannot disagree.
                long counter = Counter;
                // Returns null when the counter is zero or negative, which can happen after
                // DecrementCounter. Otherwise the estimated total is paired with the raw count,
                // for example 40.0 estimated from 4 counted.
                return (0L < counter) ? new SampledData(EstimatedTotal, counter, 0.0D, roundToInteger) : null;
            }
            /// <summary>
            /// Gets the total metric.
            /// </summary>
            /// <param name="roundToInteger">true if the result should be rounded to an integer.</param>
            /// <returns>the total metric.</returns>
            public SampledData GetTotalMetric(
                bool roundToInteger = true) {
                // For this measurement the total is the same as the counter metric.
                return GetCounterMetric(roundToInteger);
            }
            /// <summary>
            /// Decrements the internal counter and adjusts the sampling multipliers. Counter can go negative.
            /// </summary>
            /// <param name="samplingMultiplier">the dynamic sampling multiplier.</param>
            public void DecrementCounter(
                double samplingMultiplier) {
                // Both counters move together. With a multiplier of 2.5, the counter drops by 1
                // and the sampled counter by 2.5, and neither is floored at zero.
                DecrementCounter();
                _sampledCounter -= samplingMultiplier;
            }
            /// <summary>
            /// Increments the internal counter and adjusts the sampling multipliers.
            /// </summary>
            /// <param name="samplingMultiplier">the dynamic sampling multiplier.</param>
            /// <param name="incr">the amount to increment.</param>
            public void IncrementCounter(
                double samplingMultiplier, long incr = 1L) {
                // The multiplier scales with the increment. For example, incr 3 at a multiplier of
                // 4 adds 3 to the counter and 12 to the sampled counter.
                base.IncrementCounter(incr);
                _sampledCounter += samplingMultiplier * incr;
            }
            /// <summary>
            /// Aggregates the double and adjusts the aggregated sampling multiplier.
            /// </summary>
            /// <param name="value">the value to aggregate.</param>
            /// <param name="samplingMultiplier">the sampling multiplier to adjust for.</param>
            public void Aggregate(
                double value, double samplingMultiplier) {
                // Each call adds one multiplier and one count, whether or not the value was
                // already in the set. Three calls at multiplier 10 give a counter of 3 and a
                // sampled counter of 30.
                base.Aggregate(value);
                _sampledCounter += samplingMultiplier;
                ++_counter;
            }
            /// <summary>
            /// Aggregates the long and adjusts the aggregated sampling multiplier.
            /// </summary>
            /// <param name="value">the value to aggregate.</param>
            /// <param name="samplingMultiplier">the sampling multiplier to adjust for.</param>
            public void Aggregate(
                long value, double samplingMultiplier) {
                // Same accounting as the double overload: one count and one multiplier per call,
                // regardless of duplicates.
                base.Aggregate(value);
                _sampledCounter += samplingMultiplier;
                ++_counter;
            }
            #endregion
        }
}
