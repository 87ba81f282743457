using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    public class UniqueStringSampledMeasurement : UniqueStringMeasurement, IEquatable<UniqueStringSampledMeasurement>, IMeasurementSampled, IRandomize
    {
        static readonly RandomizeParameter RandomizeVersionUniqueStringSampled = new RandomizeParameter(RandomizeVersionUniqueStringSampledKey, CurrentVersionValueUniqueStringSampled);
        static readonly RandomizeParameter RandomizeSamplingMultiplier = new RandomizeParameter(RandomizeSamplingMultiplierKey, 1L, 10L);

        public const byte CurrentVersionValueUniqueStringSampled = 1;
        public const string ClassName = "UniqueStringSampledMeasurement";
        public const string RandomizeVersionUniqueStringSampledKey = ClassName + ".Version";
        public const string RandomizeSamplingMultiplierKey = ClassName + ".SamplingMultiplier";

        const int MaxIterationsForNewtonsMethod = 25;
        const double StoppingCriteriaForNewtonsMethod = 0.0001;

        double _sampledCounter;
        bool _useConstantRateOfDiscovery;

        /// <summary>
        /// The number of times the key was visited on an estimate of the total population
        /// </summary>
        public double EstimatedTotal => GetEstimatedTotal(_useConstantRateOfDiscovery, _counter, Counter, _sampledCounter, MaxEstimatedTotal);

        /// <summary>
        /// The standard error that this estimate of the total is from the actual total.
        /// </summary>
        public double EstimatedTotalStandardError
        {
            get
            {
                // Guards the division by the cube of the sample size below.
                if (_counter == 0)
                    return 0;

                var probabilityIsKey = ProbabilityIsKey;
                var sampleTotal = (double)_sampledCounter;
                var sampleSize = _counter;
                // Finite-population variance of the estimated total: p(1-p) scaled by (N - n) * N
                // / n^3, where N is the weighted sample total and n is the raw sample size. When N
                // equals n the error is zero, since the whole population was seen.
                return Math.Sqrt(probabilityIsKey * (1 - probabilityIsKey) * (sampleTotal - sampleSize) * sampleTotal / Math.Pow(sampleSize, 3));
            }
        }

        /// <summary>
        /// The max estimated total that this measurement use when estimating the total statistics
        /// </summary>
        public long MaxEstimatedTotal { get; set; }

        /// <summary>
        /// The probability that the keys appearance follows a bernollie trial
        /// p for true and 1-p for false
        /// </summary>
        internal double ProbabilityIsKey => _counter > 0 ? (double)Counter / _counter : 0.0;

        /// <summary>
        /// The number of times measurement was sampled 
        /// </summary>
        internal double SampledCounter => _sampledCounter;

        /// <summary>
        /// The version of the sampled unique strings measurement object
        /// </summary>
        public byte VersionUniqueStringSampled
        {
            get => _versionUniqueStringSampled;
            // Reads go through the version check against the current version.
            private set => _versionUniqueStringSampled = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueUniqueStringSampled);
        }

        public override MeasurementClassType MeasurementClass => MeasurementClassType.UniqueStringSampled;

        public UniqueStringSampledMeasurement() : this(false)
        {
        }

        /// <summary>
        /// Serialization defaults treat the current version as the default value.
        /// </summary>
        [DefaultValue(CurrentVersionValueUniqueStringSampled)]
        byte _versionUniqueStringSampled = CurrentVersionValueUniqueStringSampled;

        /// <summary>
        /// A measurement data structure that estimates the total amount of appearances for a unique key, by sampling the key rate.
        /// </summary>
        /// <param name="useConstantRateOfDiscovery">If the new string discovery rate is uniform in the distribution or if it is constantly dropping</param>
        public UniqueStringSampledMeasurement(bool useConstantRateOfDiscovery)
        {
            _useConstantRateOfDiscovery = useConstantRateOfDiscovery;
        }

        /// <summary>
        /// A measurement data structure that estimates the total amount of appearances for a unique key, by sampling the key rate.
        /// </summary>
        /// <param name="capacity">Initial capacity size for dictionary. for performance considerations</param>
        /// <param name="useConstantRateOfDiscovery">If the new string discovery rate is uniform in the distribution or if it is constantly dropping</param>
        public UniqueStringSampledMeasurement(int capacity, bool useConstantRateOfDiscovery = false) : base(capacity)
        {
            _useConstantRateOfDiscovery = useConstantRateOfDiscovery;
        }

        public UniqueStringSampledMeasurement([NotNull] UniqueStringSampledMeasurement copyFrom) : base(copyFrom)
        {
            _versionUniqueStringSampled = copyFrom._versionUniqueStringSampled;
            _sampledCounter = copyFrom._sampledCounter;
            _useConstantRateOfDiscovery = copyFrom._useConstantRateOfDiscovery;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> parameterValues = Measurement.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, parameterValues, CurrentVersionValueUniqueStringSampled, RandomizeVersionUniqueStringSampledKey);
        }

        /// <summary>
        /// Estimates the population size using a simplified maximum likelihood estimation (MLE) approach in the context of the binominal distribution.
        /// This function uses Newton's method for finding the root of the fixed point equation.
        /// https://en.wikipedia.org/wiki/Binomial_distribution#Estimation_of_parameters
        /// </summary>
        /// <param name="sampleSize">The sample size.</param>
        /// <param name="uniqueKeysInSample">The number of unique keys in the population</param>
        /// <param name="populationSize">The total population size (only for the last iteration).</param>
        /// <returns>The estimated total.</returns>
        static double GetEstimatedTotalUsingUniformAssumption(long sampleSize, long uniqueKeysInSample, double populationSize)
        {
            var currentSampleSize = (double)uniqueKeysInSample;
            // The sample size divided by the weighted population, so it is below 1 whenever the
            // caller has already returned for populationSize <= sampleSize. For example, 10
            // sampled out of 40 gives p = 0.25.
            var probabilityIsKey = sampleSize / populationSize;
            var probabilityIsNotKey = 1 - probabilityIsKey;
            var logOfProbabilityNotKey = Math.Log(probabilityIsNotKey);

            // The loop is capped at 25 iterations. If it has not converged by then, the last
            // iterate is returned as is.
            for (int i = 0; i < MaxIterationsForNewtonsMethod; i++)
            {
                // Average number of population items behind each candidate unique key. Each key is
                // treated as absent from the sample with probability (1-p) raised to this power.
                var currentPopulationSize = populationSize / currentSampleSize;
                var probabilityNotPickedAnyGivenKey = Math.Pow(probabilityIsNotKey, currentPopulationSize);
                // Residual of the fixed-point equation: the expected number of distinct keys in
                // the sample, minus the number actually observed.
                var probabilityNotPickedAnyGivenKeyMinusTotal = currentSampleSize * (1 - probabilityNotPickedAnyGivenKey) - uniqueKeysInSample;

                if (Math.Abs(probabilityNotPickedAnyGivenKeyMinusTotal) <= StoppingCriteriaForNewtonsMethod)
                    break;

                // Derivative of the residual with respect to the candidate total. The loop stops
                // on a zero derivative rather than dividing by it.
                var divisor = 1 + ((currentPopulationSize * logOfProbabilityNotKey - 1) * probabilityNotPickedAnyGivenKey);
                if (divisor == 0d)
                    break;

                currentSampleSize -= probabilityNotPickedAnyGivenKeyMinusTotal / divisor;
            }

            return currentSampleSize;
        }

        /// <summary>
        /// The estimated total population using the known distribution with a rate of increase in the discovery of new unique keys.
        /// </summary>
        /// <param name="sampleSize">The sample size.</param>
        /// <param name="uniqueKeysInSample">The number of unique keys in the population</param>
        /// <param name="populationSize">The total population size (only for the last iteration).</param>
        /// <returns>The estimated total.</returns>
        static double GetEstimatedTotalUsingConstantRateOfDiscovery(long sampleSize, long uniqueKeysInSample, double populationSize)
        {
            // Scales the unique-key ratio of the sample linearly to the population. For example, 5
            // unique keys in 10 samples with a population of 40 gives 20.
            return uniqueKeysInSample / (double)sampleSize * populationSize;
        }

        /// <summary>
        /// Static method to caclulate the estimated total
        /// </summary>
        public static double GetEstimatedTotal(bool useConstantRateOfDiscovery, long sampleSize, long uniqueKeysInSample, double populationSize, long maxEstimatedTotal = 0L)
        {
            //1. Correct extreme cases such that stratification will be possible
            if (populationSize <= sampleSize)
                return uniqueKeysInSample;

            //2. Caclulate according the requested algorithm
            double newtonsMethodSolution;

            // Chooses between linear scaling and the Newton fixed-point solution, according to the
            // flag given at construction.
            if (useConstantRateOfDiscovery)
                newtonsMethodSolution = GetEstimatedTotalUsingConstantRateOfDiscovery(sampleSize, uniqueKeysInSample, populationSize);
            else
                newtonsMethodSolution = GetEstimatedTotalUsingUniformAssumption(sampleSize, uniqueKeysInSample, populationSize);

            //3. Correct outliers to the max values possible
            if (maxEstimatedTotal > 0L)
                newtonsMethodSolution = Math.Min(maxEstimatedTotal, newtonsMethodSolution);

            // The estimate is never allowed below the number of distinct keys actually seen. This
            // floor is applied after the optional max cap, so it wins if the cap is smaller.
            newtonsMethodSolution = Math.Max(uniqueKeysInSample, newtonsMethodSolution);

            return newtonsMethodSolution;
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // The version byte must be written before the sampled counter, because
            // ReadNoEndOfRecord reads the fields back in this same order.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionUniqueStringSampled, CurrentVersionValueUniqueStringSampled));
            writer.Write(_sampledCounter);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // The version is assigned straight to the field here, which bypasses the validation
            // performed by the property setter.
            _versionUniqueStringSampled = reader.ReadByte();
            _sampledCounter = reader.ReadDouble();
        }

        public override void Aggregate(IMeasurement measurement)
        {
            base.Aggregate(measurement);

            // Only sampled measurements carry a sample size and weights. Other measurement types
            // are merged by the base class alone.
            if (measurement is UniqueStringSampledMeasurement incoming)
            {
                _counter += incoming._counter;
                _sampledCounter += incoming._sampledCounter;
            }
        }

        public override void Clear()
        {
            base.Clear();

            // The raw sample size is reset together with the weighted total, so that both start
            // again from zero.
            _counter = 0;
            _sampledCounter = 0;
        }

        public override object Clone()
        {
            return new UniqueStringSampledMeasurement(this);
        }

        public bool Equals(UniqueStringSampledMeasurement other)
        {
            // The flag _useConstantRateOfDiscovery does not take part in equality, and it is not
            // serialized either.
            bool result = base.Equals(other)
                          && _versionUniqueStringSampled.Equals(other._versionUniqueStringSampled)
                          && _sampledCounter.Equals(other._sampledCounter);

            return result;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Randomize only needed fields
            this.Clear();
            VersionUniqueStringSampled = RandomizeUtility.RandomByte(parameters, RandomizeVersionUniqueStringSampled);
            // Draws the weighted total from the range 1 to 10 of the sampling-multiplier
            // parameter.
            _sampledCounter = RandomizeUtility.RandomDouble(parameters, RandomizeSamplingMultiplier);
        }

        public SampledData GetAverageMetric(bool roundToInteger = true)
        {
            return null;
        }

        public SampledData GetCounterMetric(bool roundToInteger = true)
        {
            long realCounter = Counter;
            // Returns null when no unique keys have been counted.
            return realCounter > 0 ? new SampledData(EstimatedTotal, realCounter, EstimatedTotalStandardError, roundToInteger) : null;
        }

        public SampledData GetTotalMetric(bool roundToInteger = true)
        {
            return GetCounterMetric(roundToInteger);
        }

        public void DecrementCounter(double samplingMultiplier)
        {
            DecrementCounter();
            // Only one sample weight is removed, so each call undoes a single weighted occurrence.
            _sampledCounter -= samplingMultiplier;
        }

        public void IncrementCounter(double samplingMultiplier, long incr = 1)
        {
            base.IncrementCounter(incr);
            // The weight is multiplied by incr. For example, incr 3 with a multiplier of 2.5 adds
            // 7.5.
            _sampledCounter += samplingMultiplier * incr;
        }

        public void Aggregate(double value, double samplingMultiplier)
        {
            base.Aggregate(value);
            _sampledCounter += samplingMultiplier;
        }

        public void Aggregate(string key, double samplingMultiplier)
        {
            // A null key still counts toward the sample size and the weighted total; it only skips
            // the tally of distinct strings.
            if (key != null)
                Aggregate(key);

            _sampledCounter += samplingMultiplier;
            // Each call adds one raw sample, whether or not the key was new.
            _counter++;
        }
    }
}
