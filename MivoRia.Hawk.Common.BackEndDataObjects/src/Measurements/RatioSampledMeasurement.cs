/*
 * Tracks a ratio or percentage measured over a sample, together with its extrapolated totals. Each
 * aggregate call passes the ordinary counts to the base class and adds the same counts, scaled by
 * a sampling multiplier, to a sampled numerator and denominator, plus a running sum of squared
 * numerators. These totals feed the sampled ratio, the sampled percentage and the standard error,
 * which GetCounterMetric packs into a SampledData chosen by the percentage flag. Binary reading
 * and writing append a version byte and the three totals after the base record, so both sides must
 * keep the same order. Merging, copying, clearing, equality and randomizing each handle the base
 * state first and then the three totals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    public class RatioSampledMeasurement : RatioMeasurement, IEquatable<RatioSampledMeasurement>, IMeasurementSampled 
    {
        #region Constants
        public new const byte CurrentVersionValueSampledRatio = 1;

        public const string ClassName = "PercentageMeasurement";
        public const string RandomizeVersionSampledRatioKey = "PercentageMeasurement.Version";
        public const string RandomizeSampledDenominatorKey = "PercentageMeasurement.SampledDenominator";
        public const string RandomizeSampledNumeratorKey = "PercentageMeasurement.SampledNumerator";
        public const string RandomizeNumeratorSquaredKey = "PercentageMeasurement.NumeratorSquared";
        #endregion

        #region Data Members
        private static readonly RandomizeParameter RandomizeVersionSampledRatio = new RandomizeParameter(RandomizeVersionSampledRatioKey, (long)CurrentVersionValueSampledRatio);
        private static readonly RandomizeParameter RandomizeSampledDenominator = new RandomizeParameter(RandomizeSampledDenominatorKey, 500, 1000);
        private static readonly RandomizeParameter RandomizeSampledNumerator = new RandomizeParameter(RandomizeSampledNumeratorKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeNumeratorSquared = new RandomizeParameter(RandomizeNumeratorSquaredKey, 1, 1000);

        /// <summary>
        /// Sum of sampling multipliers, or of counts times multipliers, over the aggregated items;
        /// it is the extrapolated size used by SampledRatio and as N in the standard error.
        /// </summary>
        private double _sampledDenominator;
        /// <summary>
        /// Extrapolated numerator. It grows by the multiplier only for amounts of exactly 1, or by
        /// numerator times multiplier in the three-argument Aggregate.
        /// </summary>
        private double _sampledNumerator;
        /// <summary>
        /// Unscaled sum of squared amounts or numerators, used for the sample variance in
        /// SampledRatioStandardError.
        /// </summary>
        private double _numeratorSquared;

        private byte _versionSampledPct = CurrentVersionValueSampledRatio;
        #endregion

        #region Properties
        private new bool _isPercentage;
        public double Percentage =>
                (MathUtility.GetPercentage(Numerator, Denominator, 3));

        public double SampledDenominator
        {
            get { return _sampledDenominator; } 
            set { _sampledDenominator = value; } 
        }
        public double SampledNumerator
        {
            get { return _sampledNumerator; } 
            set { _sampledNumerator = value; } 
        }

        public double SampledPercentage =>
                (MathUtility.GetPercentage(_sampledNumerator, _sampledDenominator, 3));

        public double SampledRatio
        {
            get
            {
                // A denominator of zero or below gives 0 instead of a division; for example, 20
                // over 30 gives about 0.667.
                return 0 < _sampledDenominator
                           ? _sampledNumerator/_sampledDenominator
                           : 0L;
            }
        }
        public double SampledPercentageStandardError
            => (100.0*SampledRatioStandardError);

        public double SampledRatioStandardError
        {
            get 
            {
                // With one sample or none, the (counter - 1) divisor would be zero or negative, so
                // the error is reported as 0.
                if (_counter <= 1)
                    return (0d);

                double sampledDenominator = _sampledDenominator;
                double denominator = Denominator;

                // Takes the sample variance around the base Ratio, then scales it by (N -
                // n)/(N·n), with N the sampled denominator and n the base Denominator. Example:
                // counter 3, squared sum 2, n 4 and Ratio 0.5 give moment (2 - 1)/2 = 0.5; with N
                // 40 the result is sqrt(0.5·36/160) ≈ 0.335.
                double moment = (_numeratorSquared - (denominator*Math.Pow(Ratio, 2)))/(_counter-1);
                return Math.Sqrt(moment*(sampledDenominator - denominator)/(sampledDenominator*denominator));
            }
        }

        public byte VersionSampledPct
        {
            get
            {
                return _versionSampledPct;
            }
            private set
            {
                // Reading and randomizing both go through this setter, so an incoming version is
                // checked against the current one.
                _versionSampledPct = MivoRia.Common.Core.IO.BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSampledRatio);
            }
        }
		
        /// <summary>
        /// The default constructor leaves the flag false, so such an instance reports RatioSampled.
        /// </summary>
        public override MeasurementClassType MeasurementClass 
            => (_isPercentage ? MeasurementClassType.PercentageSampled : MeasurementClassType.RatioSampled);

        #endregion

        #region CTor
        public RatioSampledMeasurement() { }
        public RatioSampledMeasurement(bool isPercentage)
        {
            _isPercentage = isPercentage;
        }

        /// <summary>
        /// Copies the flag, the version and the three totals after the base copy, so Clone returns
        /// a measurement with the same sampled state.
        /// </summary>
        public RatioSampledMeasurement(RatioSampledMeasurement copyFrom) : base(copyFrom)
        {
            _isPercentage        = copyFrom._isPercentage;
            _versionSampledPct   = copyFrom._versionSampledPct;
            _sampledNumerator    = copyFrom._sampledNumerator;
            _sampledDenominator  = copyFrom._sampledDenominator;
            _numeratorSquared    = copyFrom._numeratorSquared;
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Takes the version parameters of PercentageMeasurement first, then applies this class's
        /// own version key for the requested version.
        /// </summary>
        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> versionParameters =
                PercentageMeasurement.GetVersionParameters(version, parameters);

            return
                (MivoRia.Common.Core.Randomize.RandomizeUtility.GetVersionParameters
                    (version, versionParameters, CurrentVersionValueSampledRatio, RandomizeVersionSampledRatioKey));
        }
        #endregion

        #region Read/Write
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The version byte goes after the base record and before the three totals, and
            // ReadNoEndOfRecord reads them back in exactly this order.
            writer.Write(MivoRia.Common.Core.IO.BaseVersionedData.ValidateVersionForWriting(ref _versionSampledPct, CurrentVersionValueSampledRatio));

            writer.Write(_sampledNumerator);
            writer.Write(_sampledDenominator);
            writer.Write(_numeratorSquared);
        }
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            VersionSampledPct   = reader.ReadByte();

            _sampledNumerator   = reader.ReadDouble();
            _sampledDenominator = reader.ReadDouble();
            _numeratorSquared   = reader.ReadDouble();
        }
        #endregion

        #region Aggregate
        public override void Aggregate(IMeasurement measurement)
        {
            // Anything that is not a RatioSampledMeasurement is ignored entirely, including the
            // base aggregation.
            RatioSampledMeasurement sampled = measurement as RatioSampledMeasurement;
            if (null != sampled)
            {
                base.Aggregate(measurement);

                _sampledNumerator   += sampled._sampledNumerator;
                _sampledDenominator += sampled._sampledDenominator;
                _numeratorSquared   += sampled._numeratorSquared;
            }
        }

        public override void Aggregate(long amount) =>
            Aggregate((double)amount, 1);

        public void Aggregate(double amount, double samplingMultiplier)
        {
            base.Aggregate(amount);

            // Only an amount of exactly 1 counts as a hit for the sampled numerator, while every
            // amount adds to the denominator. Example: amounts 1, 0 and 1 with multiplier 10 give
            // sampled numerator 20, sampled denominator 30 and squared sum 2.
            if (1 == amount)
                _sampledNumerator   += samplingMultiplier;
            _sampledDenominator += samplingMultiplier;
            _numeratorSquared   += amount * amount;
        }

        public override void Aggregate(double amount) =>
            Aggregate(amount, 1);

        /// <summary>
        /// Counts incr items without hits: the sampled denominator grows by multiplier times incr
        /// while the sampled numerator stays unchanged.
        /// </summary>
        public void IncrementCounter(double samplingMultiplier, long incr)
        {
            IncrementCounter(incr);
            _sampledDenominator += samplingMultiplier * incr;
        }

        /// <summary>
        /// Removes a single unit from the counter and takes one multiplier back off the sampled
        /// denominator.
        /// </summary>
        public void DecrementCounter(double samplingMultiplier)
        {
            DecrementCounter();
            _sampledDenominator -= samplingMultiplier;
        }

        public SampledData GetAverageMetric(bool roundToInteger = true)
        {
            return null;
        }

        public SampledData GetCounterMetric(bool roundToInteger = true)
        {
            // Null is returned only when both sampled totals are zero or below. Otherwise the
            // triple is the sampled value, the base value and the standard error, in percentage or
            // ratio form according to the flag.
            if ((0 >= _sampledNumerator) & (0 >= _sampledDenominator))
            {
                return null;
            }

            return _isPercentage
                       ? new SampledData(SampledPercentage, Percentage, SampledPercentageStandardError, roundToInteger)
                       : new SampledData(SampledRatio, Ratio, SampledRatioStandardError, roundToInteger);
        }

        public SampledData GetTotalMetric(bool roundToInteger = true)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Zeroes the three totals after the base reset; the version byte and the percentage flag
        /// are kept.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _sampledDenominator = 0;
            _sampledNumerator   = 0;
            _numeratorSquared   = 0L;
        }

        public override object Clone()
        {
            return (new RatioSampledMeasurement(this));
        }

        /// <summary>
        /// Compares the base state, the version byte and the three sampled totals.
        /// </summary>
        public bool Equals(RatioSampledMeasurement other)
        {
            bool ret = (base.Equals(other)
                        && _versionSampledPct.Equals(other._versionSampledPct)
                        && _sampledNumerator.Equals(other._sampledNumerator)
                        && _sampledDenominator.Equals(other._sampledDenominator)
                        && _numeratorSquared.Equals(other._numeratorSquared));
            return (ret);
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionSampledPct = RandomizeUtility.RandomByte(parameters, RandomizeVersionSampledRatio);
            _sampledNumerator = RandomizeUtility.RandomDouble(parameters, RandomizeSampledNumerator);
            _sampledDenominator = RandomizeUtility.RandomDouble(parameters, RandomizeSampledDenominator);
            _numeratorSquared = RandomizeUtility.RandomInt(parameters, RandomizeNumeratorSquared);

            // Clamping keeps the sampled numerator non-negative and no greater than the sampled
            // denominator, so the randomized sampled ratio stays between 0 and 1.
            _sampledNumerator = Math.Max(0, _sampledNumerator);
            _sampledDenominator = Math.Max(_sampledNumerator, _sampledDenominator);
        }

        /// <summary>
        /// Merges a pre-counted ratio: both counts are scaled into the sampled totals, but only the
        /// unscaled numerator is squared. Example: 3 of 5 with multiplier 2 adds 6 and 10 to the
        /// sampled totals and 9 to the squared sum.
        /// </summary>
        public void Aggregate(long numerator, long denominator, double samplingMultiplier)
        {
            base.Aggregate(numerator, denominator);
            _sampledNumerator   += numerator * samplingMultiplier;
            _sampledDenominator += denominator * samplingMultiplier;
            _numeratorSquared   += numerator * numerator;
        }
    }
}
