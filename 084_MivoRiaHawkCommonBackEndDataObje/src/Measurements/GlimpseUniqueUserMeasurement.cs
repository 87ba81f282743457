/*
 * Estimates a number of distinct users from a HyperLogLog sketch and scales the estimate up by the
 * average sampling rate of the data that fed it. Merging other measurements merges their sketches
 * and adds their sample-rate count and sum together. CounterNullable divides the sketch estimate
 * by the mean of those two values. Write and Read must stay in step: base data, sample-rate
 * counter, sample-rate total as a double, the sketch object, then end-of-record. The counter
 * setters do nothing and IncrementCounter and DecrementCounter throw, so the count changes only
 * through the sketch.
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
    public class GlimpseUniqueUserMeasurement : BaseVersionedData,
                                                IEquatable<GlimpseUniqueUserMeasurement>,
                                                IMeasurement,
                                                ICloneable,
                                                IRandomize
    {
        #region Constants

        /// <summary>
        /// Read and Write do not branch on Version, so every version uses the same layout.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = nameof(GlimpseUniqueUserMeasurement);

        #endregion

        #region Random Parameter Names

        public const string RandomizeVersionKey = ClassName + "." + nameof(BaseVersionedData.Version);

        #endregion

        #region Local Static Members

        private static readonly RandomizeParameter RandomizeVersion
            = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        #endregion

        #region Random Parameter Names

        public const string RandomizeSampleRateCounterKey = ClassName + "." + nameof(SampleRateCounter);
        public const string RandomizeSampleRateTotalKey = ClassName + "." + nameof(SampleRateTotal);

        #endregion

        #region Local Static Members

        /// <summary>
        /// Randomize draws the sample-rate counter from 1 to 1000000 and the total from 1 to 50000
        /// unless the parameter dictionary supplies other bounds.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSampleRateCounter
            = new RandomizeParameter(RandomizeSampleRateCounterKey, 1L, 1000000L);

        private static readonly RandomizeParameter RandomizeSampleRateTotal
            = new RandomizeParameter(RandomizeSampleRateTotalKey, 1L, 50000L);

        #endregion

        #region Private Members

        /// <summary>
        /// Null until it is set, copied in by a constructor, created by a merge, read or
        /// randomized. While it is null, CounterNullable returns null and Counter returns 0.
        /// </summary>
        private HyperLogLog _hyperLogLog;

        /// <summary>
        /// Count of sampled batches merged in. The mean of _sampleRateTotal over this count is the
        /// sampling rate used to scale the estimate.
        /// </summary>
        private long _sampleRateCounter;

        private double _sampleRateTotal;

        #endregion

        #region Public Properties

        public HyperLogLog HyperLogLogObject
        {
            get
            {
                return _hyperLogLog;
            }

            set
            {
                _hyperLogLog = value;
            }
        }

        public double SampleRateAverage
        {
            get
            {
                // For example, a total of 1.5 over a counter of 3 gives 0.5. A counter of zero
                // returns 0, and CounterNullable then leaves the estimate unscaled.
                return 0 < _sampleRateCounter
                           ? _sampleRateTotal / _sampleRateCounter
                           : 0;
            }
        }

        public long SampleRateCounter
        {
            get
            {
                return _sampleRateCounter;
            }

            set
            {
                _sampleRateCounter = value;
            }
        }

        public double SampleRateTotal
        {
            get
            {
                return _sampleRateTotal;
            }

            set
            {
                _sampleRateTotal = value;
            }
        }

        /// <summary>
        ///     Version is read-only.
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public long Counter
        {
            get
            {
                // A missing sketch becomes 0, and the cast truncates an estimate of 1234.8 to
                // 1234.
                return (long)(CounterNullable ?? 0);
            }

            // Intentionally ignores the assigned value, because the count is derived from the
            // sketch.
            set
            {
            }
        }

        public double CounterDouble
        {
            get
            {
                return Counter;
            }

            set
            {
            }
        }

        public double? CounterNullable
        {
            get
            {
                double? result = null;
                if (null != _hyperLogLog)
                {
                    result = _hyperLogLog.EstimatedCount();
                    // An estimate of 0 is returned as 0, not null, since a sketch is present.
                    if (0 < result)
                    {
                        var sampleRate = SampleRateAverage;
                        // Only rates in (0, 1] scale the estimate. For example, an estimate of 500
                        // with a sample-rate total of 0.5 over a counter of 2 gives a rate of
                        // 0.25, so the result is 2000. A rate above 1 or at most 0 leaves the
                        // estimate unchanged.
                        if ((0 < sampleRate) && (1 >= sampleRate))
                        {
                            result /= sampleRate;
                        }
                    }
                }

                return result;
            }
        }

        public MeasurementClassType MeasurementClass
        {
            get
            {
                return MeasurementClassType.GlimpseUniqueUser;
            }
        }

        public double? WeightedCounterNullable
        {
            get
            {
                return CounterNullable;
            }
        }

        #endregion

        #region Public Constructors

        public GlimpseUniqueUserMeasurement() { }

        public GlimpseUniqueUserMeasurement(HyperLogLog hyperLogLog, long sampleRateCounter, double sampleRateTotal)
        {
            if (null != hyperLogLog)
            {
                // Stores a new HyperLogLog built from the argument instead of the caller's
                // reference, so later merges here go into that new instance.
                _hyperLogLog = new HyperLogLog(hyperLogLog);
            }

            _sampleRateCounter = sampleRateCounter;
            _sampleRateTotal   = sampleRateTotal;
        }

        public GlimpseUniqueUserMeasurement(GlimpseUniqueUserMeasurement copyFrom)
            : base(copyFrom)
        {
            if (null != copyFrom._hyperLogLog)
            {
                _hyperLogLog = new HyperLogLog(copyFrom._hyperLogLog);
            }

            _sampleRateCounter = copyFrom._sampleRateCounter;
            _sampleRateTotal   = copyFrom._sampleRateTotal;
        }

        #endregion

        #region Randomize Versioning Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Public Read/Write Methods

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // The field order here must match Read exactly.
            BinaryFileUtility.WriteCounter(writer, _sampleRateCounter);

            writer.Write(_sampleRateTotal);

            BinaryFileUtility.WriteObject(writer, _hyperLogLog);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            _sampleRateCounter = BinaryFileUtility.ReadCounter(reader);

            _sampleRateTotal = reader.ReadDouble();

            // The ref argument lets ReadObject replace or fill _hyperLogLog from the stream.
            BinaryFileUtility.ReadObject(reader, ref _hyperLogLog, false);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region Aggregate Methods

        public void Aggregate(IMeasurement measurement)
        {
            // Measurements of any other type are ignored without error.
            if (measurement is GlimpseUniqueUserMeasurement ourMeasurement)
            {
                Aggregate(ourMeasurement._hyperLogLog,
                          ourMeasurement._sampleRateCounter,
                          ourMeasurement._sampleRateTotal);
            }
        }

        public void AggregateLight(IMeasurement measurement)
        {
            Aggregate(measurement);
        }

        public void Aggregate(double value)
        {
            // Adds a single element to the sketch. The value is cast to uint first, and the
            // sample-rate fields are not changed.
            _hyperLogLog.Merge((uint)value);
        }

        public void Aggregate(long value)
        {
            // In the default unchecked context the cast keeps only the low 32 bits, so 4294967297
            // is merged as 1.
            _hyperLogLog.Merge((uint)value);
        }

        public void IncrementCounter(long incr = 1)
        {
            throw new InvalidOperationException("This method is only defined for 'IMeasurement' compliance.");
        }

        public void DecrementCounter()
        {
            throw new InvalidOperationException("This method is only defined for 'IMeasurement' compliance.");
        }

        #endregion

        #region ICloneable Methods

        /// <summary>
        /// Empties the existing sketch rather than dropping it, so the instance stays allocated.
        /// </summary>
        public void Clear()
        {
            if (null != _hyperLogLog)
            {
                _hyperLogLog.Clear();
            }

            _sampleRateCounter = 0;
            _sampleRateTotal   = 0;
        }

        public object Clone()
        {
            return new GlimpseUniqueUserMeasurement(this);
        }

        #endregion

        #region IEquatable Members

        public bool Equals(GlimpseUniqueUserMeasurement other)
        {
            // The sketches are compared through ObjectUtility.Equals after the base data and both
            // sample-rate fields.
            var result = base.Equals(other)
                         && _sampleRateCounter.Equals(other._sampleRateCounter)
                         && _sampleRateTotal.Equals(other._sampleRateTotal)
                         && ObjectUtility.Equals(_hyperLogLog, other._hyperLogLog);

            return result;
        }

        #endregion

        #region IRandomize Members

        /// <summary>
        /// No Clear is needed first, because every field is overwritten.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _hyperLogLog = RandomizeUtility.RandomizeObject<HyperLogLog>(parameters);

            _sampleRateCounter = RandomizeUtility.RandomLong(parameters, RandomizeSampleRateCounter);

            _sampleRateTotal = RandomizeUtility.RandomDouble(parameters, RandomizeSampleRateTotal);
        }

        public void Aggregate(HyperLogLog hyperLogLog, long sampleRateCounter, double sampleRateTotal)
        {
            // When the incoming sketch is null, its sample-rate values are skipped as well,
            // keeping the rate statistics tied to data actually merged. For example, (2, 1.0)
            // merged with (1, 0.2) becomes (3, 1.2), an average of 0.4.
            if (null != hyperLogLog)
            {
                if (null != _hyperLogLog)
                {
                    _hyperLogLog.Merge(hyperLogLog);
                }
                else
                {
                    // The first merge into an empty measurement builds a new HyperLogLog from the
                    // incoming one instead of storing its reference.
                    _hyperLogLog = new HyperLogLog(hyperLogLog);
                }

                _sampleRateCounter += sampleRateCounter;
                _sampleRateTotal   += sampleRateTotal;
            }
        }

        #endregion
    }
}
