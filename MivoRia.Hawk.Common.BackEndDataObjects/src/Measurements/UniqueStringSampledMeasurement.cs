/*
 * Estimates how many distinct strings a full stream holds, using only a sample of that stream.
 * Each counted record adds to _counter, which is the sample size. Its sampling multiplier is added
 * to _sampledCounter, which stands for the population size. The base class supplies Counter, the
 * number of distinct keys. EstimatedTotal passes these three values to GetEstimatedTotal, which
 * either extrapolates linearly or solves a saturation equation by Newton's method. The sampled
 * state is written to the binary stream after the base fields, merged through Aggregate, and
 * reported as SampledData with a standard error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    public class UniqueStringSampledMeasurement : UniqueStringMeasurement, IEquatable<UniqueStringSampledMeasurement>, IMeasurementSampled, IRandomize
    {
        public const byte CurrentVersionValueUniqueStringSampled = 1;
        private static readonly RandomizeParameter RandomizeVersionUniqueStringSampled = new RandomizeParameter("UniqueStringSampledMeasurement.Version", CurrentVersionValueUniqueStringSampled);
        public const string ClassName = "UniqueStringSampledMeasurement";
        private byte _versionUniqueStringSampled = CurrentVersionValueUniqueStringSampled;
        public const string RandomizeVersionUniqueStringSampledKey = "UniqueStringSampledMeasurement.Version";
        public const string RandomizeSamplingMultiplierKey = "UniqueStringSampledMeasurement.SamplingMultiplier";

        #region Constants
        /// <summary>
        /// Newton's loop stops after this many steps even if it has not converged. In that case it
        /// returns its latest estimate, which can still be off by more than
        /// StoppingCriteriaForNewtonsMethod.
        /// </summary>
        private const int MaxIterationsForNewtonsMethod = 25;
        private const double StoppingCriteriaForNewtonsMethod = .0001;
        #endregion

        /// <summary>
        /// Holds the sum of the sampling multipliers of all counted records and serves as the
        /// population size. It is a double because the multipliers need not be whole numbers.
        /// </summary>
        private double _sampledCounter;
        /// <summary>
        /// Set only by the constructors. When true, the linear estimator is used; when false, the
        /// Newton's method solve is used.
        /// </summary>
        private bool _useConstantRateOfDiscovery;
        /// <summary>
        /// A value of zero or less means the estimate is not capped.
        /// </summary>
        private long _maxEstimatedTotal;

        #region Constructor
        public UniqueStringSampledMeasurement()
            : this(false)
        {
        }

        public UniqueStringSampledMeasurement(bool useConstantRateOfDiscovery)
        {
            _useConstantRateOfDiscovery = useConstantRateOfDiscovery;
        }

        public UniqueStringSampledMeasurement(int capacity, bool useConstantRateOfDiscovery = false)
            : base(capacity)
        {
            _useConstantRateOfDiscovery = useConstantRateOfDiscovery;
        }

        public UniqueStringSampledMeasurement(UniqueStringSampledMeasurement copyFrom)
            : base(copyFrom)
        {
            _versionUniqueStringSampled = copyFrom._versionUniqueStringSampled;
            _sampledCounter = copyFrom._sampledCounter;
            _useConstantRateOfDiscovery = copyFrom._useConstantRateOfDiscovery;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Estimate of distinct values in the full stream. _counter serves as the sample size,
        /// Counter as the distinct keys seen, and _sampledCounter as the population size. A positive
        /// MaxEstimatedTotal caps this estimate.
        /// </summary>
        public double EstimatedTotal => GetEstimatedTotal(_useConstantRateOfDiscovery, _counter, Counter, _sampledCounter, _maxEstimatedTotal);

        /// <summary>
        /// Computes sqrt(p(1-p)(N-n)N/n^3), where p is ProbabilityIsKey, N is _sampledCounter and n
        /// is _counter. For example, Counter=50, n=100 and N=1000 give p=0.5 and
        /// 0.25*900*1000/1e6=0.225, so the error is about 0.47.
        /// </summary>
        public double EstimatedTotalStandardError
        {
            get
            {
                // This guard prevents division by zero when nothing has been sampled yet.
                if (0 == _counter)
                {
                    return 0;
                }
                double probabilityIsKey = ProbabilityIsKey;
                double enumerationSize = _sampledCounter;
                long p = _counter;
                return Math.Sqrt((probabilityIsKey * (1 - probabilityIsKey)*(enumerationSize - p) * enumerationSize) / Math.Pow(p, 3));
            }
        }

        public long MaxEstimatedTotal
        {
            get => _maxEstimatedTotal;
            set => _maxEstimatedTotal = value;
        }

        internal double ProbabilityIsKey
        {
            get
            {
                if (0 >= _counter)
                {
                    return 0;
                }
                return (double) Counter / _counter;
            }
        }

        internal double SampledCounter => _sampledCounter;

        public byte VersionUniqueStringSampled
        {
            get => _versionUniqueStringSampled;
            private set => _versionUniqueStringSampled = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueUniqueStringSampled);
        }

        public override MeasurementClassType MeasurementClass => MeasurementClassType.UniqueStringSampled;

        #endregion

        /// <summary>
        /// Gets the Measurement-level version parameters first, then adds this class's own version
        /// key on top of them.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var result = Measurement.GetVersionParameters(version, parameters);

            return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValueUniqueStringSampled, RandomizeVersionUniqueStringSampledKey);
        }

        /// <summary>
        /// Solves s(1-q^(N/s))=k for s, the distinct total, starting from s=k. Here q=1-n/N and N/s
        /// is the average number of occurrences per key. For n=100, k=50 and N=1000: q=0.9, and at
        /// s=50 the residual is about -6.08 with a derivative of about 0.622. The next steps give
        /// s≈59.8, then about 60.7, where the residual is near zero.
        /// </summary>
        private static double GetEstimatedTotalUsingUniformAssumption(long sampleSize, long uniqueKeysInSample, double populationSize)
        {

            #region Algorithm Description

            // We pretended everything was sampled in a uniformly distributed manner.
            // In that case, n=sampleSize, k=uniqueKeysInSample and N=populationSize.
            // The probability that a key is in the sample, p = n/N.
            // The probability a key is not in the sample is q = 1-p.
            // The probability that there are no keys in the sample is lookupKeySpace = q^(N/k)
            // Then k(1-lookupKeySpace) is the theorhetical number of unique keys that should be in a sample of size n.
            // Unfortunately we do not know N!! 
            // Essentially what needs to be done is we need to solve N in the equation uniqueKeysInSample = populationSize(1-q^(populationSize/uniqueKeysInSample)).
            // We use Newton's method for approximating the root of a polynomial to numerically solve this equation.
            // Let us call this polynomial f and the solution N=r, we are solving the following equation for r:
            // f(r)= 0
            // Furthermore f'(N) = 1+(ln(q)N/k - 1)q^(N/k).
            // We essentially iterate setting  N=N-f(N)/f'(N).

            #endregion
            double s = uniqueKeysInSample;
            double p = ((double)sampleSize) / populationSize;
            double q = 1 - p;
            double logQ = Math.Log(q);
            // Approximate the root of uniqueKeysInSample = populationSize(1-q^(populationSize/uniqueKeysInSample)) by performing Newton's method
            for (int x = 0; x < MaxIterationsForNewtonsMethod; ++x)
            {
                double newtonsAt = populationSize / s;
                double qPow = Math.Pow(q, newtonsAt);
                double func = s * (1 - qPow) - uniqueKeysInSample;
                if (Math.Abs(func) <= StoppingCriteriaForNewtonsMethod)
                {
                    break;
                }
                // This is the derivative of s(1-q^(N/s)) with respect to s. If it is zero, the
                // Newton step would divide by zero, so the loop stops.
                double deriv = 1 + (newtonsAt * logQ - 1) * qPow;
                if (0 == deriv)
                {
                    break;
                }
                s -= func / deriv;
            }

            return s;
        }

        /// <summary>
        /// Scales the fraction of distinct keys in the sample up to the whole population. For
        /// example, k=50, n=100 and N=1000 give 500, whereas the uniform solve gives about 60.7 for
        /// the same input.
        /// </summary>
        private static double GetEstimatedTotalUsingConstantRateOfDiscovery(long sampleSize, long uniqueKeysInSample, double populationSize)
        {
            return ((double)uniqueKeysInSample)/sampleSize * populationSize;
        }

        public static double GetEstimatedTotal(bool useConstantRateOfDiscovery, long sampleSize, long uniqueKeysInSample,
            double populationSize, long maxEstimatedTotal = 0)
        {
            // When the population is no bigger than the sample, the sample is taken to be the
            // whole stream. The distinct count is then returned exactly, with no cap or floor
            // applied.
            if (populationSize <= sampleSize)
            {
                return uniqueKeysInSample;
            }
            double result;
            if (useConstantRateOfDiscovery)
            {
                result = GetEstimatedTotalUsingConstantRateOfDiscovery(sampleSize, uniqueKeysInSample, populationSize);
            }
            else
            {
                result = GetEstimatedTotalUsingUniformAssumption(sampleSize, uniqueKeysInSample, populationSize);
            }
            if (0 < maxEstimatedTotal)
            {
                result = Math.Min(maxEstimatedTotal, result);
            }
            // The floor at the observed distinct count is applied after the cap, so the floor
            // wins. For example, with max=40 and k=50 the result is 50, not 40.
            result = Math.Max(uniqueKeysInSample, result);

            return result;
        }

        /// <summary>
        /// Appends the version byte and then _sampledCounter after the base fields.
        /// ReadNoEndOfRecord must read them back in this same order.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionUniqueStringSampled, CurrentVersionValueUniqueStringSampled));
            writer.Write(_sampledCounter);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            _versionUniqueStringSampled = reader.ReadByte();
            _sampledCounter = reader.ReadDouble();
        }

        /// <summary>
        /// The sample sizes and the population sizes are added only when both objects are sampled
        /// measurements. Any other measurement type goes through the base merge alone.
        /// </summary>
        public override void Aggregate(IMeasurement measurement)
        {
            base.Aggregate(measurement);
            var uss = measurement as UniqueStringSampledMeasurement;
            if (null != uss)
            {
                _counter += uss._counter;
                _sampledCounter += uss._sampledCounter;
            }
        }

        public override void Clear()
        {
            base.Clear();
            _counter = 0;
            _sampledCounter = 0;
        }

        public override object Clone()
        {
            return new UniqueStringSampledMeasurement(this);
        }

        public bool Equals(UniqueStringSampledMeasurement other)
        {
            if (!base.Equals(other))
            {
                return false;
            }
            bool objects =
                _versionUniqueStringSampled.Equals(other._versionUniqueStringSampled) &&
                _sampledCounter.Equals(other._sampledCounter);
            return objects;
        }
        
        /// <summary>
        /// The sampled counter is drawn from the SamplingMultiplier parameter, which is built with
        /// the bounds 1 and 10. Clear runs before the draw, so _counter is zero afterwards.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            Clear();
            VersionUniqueStringSampled = RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueStringSampled);
            _sampledCounter = RandomizeUtility.RandomDouble(parameters, RandomizeSamplingMultiplier);
        }

        private static readonly RandomizeParameter RandomizeSamplingMultiplier = new RandomizeParameter("UniqueStringSampledMeasurement.SamplingMultiplier", 1, 10);

        public SampledData GetAverageMetric(bool roundToInteger = true)
        {
            return null;
        }

        public SampledData GetCounterMetric(bool roundToInteger = true)
        {
            long count = Counter;
            // Returns null when no distinct keys have been seen, so callers get no metric instead
            // of a zero estimate.
            if (0 >= count)
            {
                return null;
            }
            return new SampledData(EstimatedTotal, count, EstimatedTotalStandardError, roundToInteger);
        }

        public SampledData GetTotalMetric(bool roundToInteger = true)
        {
            return GetCounterMetric(roundToInteger);
        }

        public void DecrementCounter(double samplingMultiplier)
        {
            DecrementCounter();
            _sampledCounter -= samplingMultiplier;
        }

        /// <summary>
        /// Each of the incr records carries the same multiplier. For example, a multiplier of 4
        /// with incr=3 adds 12 to _sampledCounter.
        /// </summary>
        public void IncrementCounter(double samplingMultiplier, long incr = 1)
        {
            base.IncrementCounter(incr);
            _sampledCounter += samplingMultiplier*incr;
        }

        public void Aggregate(double value, double samplingMultiplier)
        {
            base.Aggregate(value);
            _sampledCounter += samplingMultiplier;
        }

        /// <summary>
        /// A null key skips the distinct-key recording. It still counts toward the sample size and
        /// the population size, which lowers the distinct ratio.
        /// </summary>
        public void Aggregate(string key, double samplingMultiplier)
        {
            if (null != key)
            {
                Aggregate(key);
            }
            _sampledCounter += samplingMultiplier;
            ++_counter;
        }
    }
}
