/*
 * Tracks a ratio as a 64-bit numerator and denominator on top of Measurement's counter and reports
 * it as a percentage computed by MathUtility.GetPercentage. Each single sample adds one to the
 * denominator, and also to the numerator when the amount equals exactly 1. Merging another ratio
 * measurement sums both parts. Serialization appends a separate percentage version byte, the
 * numerator and the denominator after everything Measurement writes, and reading consumes them in
 * the same order. Measurement's Write and Read add the end-of-record marker around these fields. A
 * zero or negative denominator makes CounterNullable and RatioNullable return null.
 */
using System;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// The percentage measurement.
    /// </summary>
    [Serializable]
    public class PercentageMeasurement : Measurement, IEquatable<PercentageMeasurement>, IRandomize, IRatioMeasurement, IMeasurement, ICloneable
    {
        /// <summary>
        /// Kept separate from Measurement's Version so the percentage fields can change their
        /// layout without affecting the base layout.
        /// </summary>
        public const byte CurrentVersionValuePct = 1;
        
        public const string ClassName = "PercentageMeasurement";
        public const string RandomizeVersionPctKey = ClassName + ".Version";
        public const string RandomizeDenominatorKey = ClassName + ".Denominator";
        public const string RandomizeNumeratorKey = ClassName + ".Numerator";

        /// <summary>
        /// The numerator counts matching samples and the denominator counts all samples.
        /// </summary>
        private byte _versionPct = CurrentVersionValuePct;
        private long _denominator;
        private long _numerator;

        /// <summary>
        /// Gets PercentageMeasurement.Denominator
        /// </summary>
        public long Denominator
        {
            get => _denominator;
            set => _denominator = value;
        }

        /// <summary>
        /// Gets PercentageMeasurement.Numerator
        /// </summary>
        public long Numerator
        {
            get => _numerator;
            set => _numerator = value;
        }

        /// <summary>
        /// Gets PercentageMeasurement.Percentage
        /// </summary>
        public double Percentage => MathUtility.GetPercentage((double)_numerator, _denominator, 3);

        /// <summary>
        /// Gets PercentageMeasurement.VersionPct
        /// </summary>
        public byte VersionPct
        {
            get => _versionPct;
            // Every value read from a stream or drawn at random passes through
            // ValidateVersionForReading against CurrentVersionValuePct.
            private set => _versionPct = ValidateVersionForReading(value, CurrentVersionValuePct);
        }

        #region IMeasurement
        public override double? CounterNullable
        {
            get
            {
                // With no samples in the denominator there is no percentage to report, so the
                // result is null rather than 0.
                if (0 >= _denominator) return null;
                return Percentage;
            }
        }

        public override MeasurementClassType MeasurementClass => MeasurementClassType.Percentage;

        /// <summary>
        /// Same value as CounterNullable: the percentage, or null when the denominator is not
        /// positive.
        /// </summary>
        public double? RatioNullable => CounterNullable;
        #endregion

        #region Constructors
        public PercentageMeasurement()
        {
        }

        /// <summary>
        /// Both values are stored as given; the constructor does not check that the numerator is at
        /// most the denominator.
        /// </summary>
        public PercentageMeasurement(long numerator, long denominator)
        {
            _numerator = numerator;
            _denominator = denominator;
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public PercentageMeasurement(PercentageMeasurement copyFrom)
            : base(copyFrom)
        {
            // The base constructor copies the counter and base data; these lines add the
            // percentage fields.
            _versionPct = copyFrom._versionPct;
            _numerator = copyFrom._numerator;
            _denominator = copyFrom._denominator;
        }
        #endregion

        #region Utility
        /// <summary>
        /// The same version argument is applied twice, first under Measurement's key and then under
        /// the percentage key.
        /// </summary>
        public static System.Collections.Generic.IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
        {
            // first on the parent
            var parentParams = Measurement.GetVersionParameters(version, parameters);

            // then on this object
            return RandomizeUtility.GetVersionParameters(version, parentParams, CurrentVersionValuePct, RandomizeVersionPctKey);
        }
        #endregion

        #region IO
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // Function uses the private backing field because Version is ReadOnly for this class
            writer.Write(ValidateVersionForWriting(ref _versionPct, CurrentVersionValuePct));
            // Both values are written as 8-byte integers, and ReadNoEndOfRecord reads them back
            // with ReadInt64 in the same order.
            writer.Write(_numerator);
            writer.Write(_denominator);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // Read through the VersionPct setter, so the byte is validated before it is stored.
            VersionPct = reader.ReadByte();
            _numerator = reader.ReadInt64();
            _denominator = reader.ReadInt64();
        }
        #endregion

        /// <summary>
        /// This function aggregate measurement into current instance
        /// The check on NULL reference must be done prior to this call
        /// </summary>
        /// <param name="measurement">
        /// The measurement.
        /// </param>
        public override void Aggregate(IMeasurement measurement)
        {
            // IRatioMeasurement is tried first. A null measurement makes both casts yield null, so
            // nothing changes, and neither does a measurement of another type.
            var realMeasurement = measurement as IRatioMeasurement;
            if (realMeasurement != null)
            {
                _numerator += realMeasurement.Numerator;
                _denominator += realMeasurement.Denominator;
            }
            else
            {
                // In case the measurement exposes its ratio as doubles
                var doubleValue = measurement as IRatioMeasurementDouble;
                if (doubleValue != null)
                {
                    // The casts truncate toward zero, so a numerator of 2.9 adds 2.
                    _numerator += (long)doubleValue.Numerator;
                    _denominator += (long)doubleValue.Denominator;
                }
            }
        }

        public override void Aggregate(long amount)
        {
            // Only an amount of exactly 1 counts as a hit. For example, the amounts 1, 0 and 1
            // give 2/3, and 5 adds to the denominator only.
            if (amount == 1) ++_numerator;
            ++_denominator;
        }

        public override void Aggregate(double amount)
        {
            // Uses exact equality with 1.0, so 0.999 counts only toward the denominator.
            if (amount == 1) ++_numerator;
            ++_denominator;
        }

        /// <summary>
        /// Clear current instance
        /// </summary>
        public override void Clear()
        {
            // Resets only the ratio; the inherited counter is left as it is.
            _numerator = 0;
            _denominator = 0;
        }

        public override object Clone()
        {
            return new PercentageMeasurement(this);
        }

        /// <summary>
        /// The version and the numerator and denominator are compared; the inherited base data is
        /// not.
        /// </summary>
        public bool Equals(PercentageMeasurement other)
        {
            // Not checking the counter because the percentage might have a 0 counter but available data
            var value = _versionPct.Equals(other._versionPct) && _numerator.Equals(other._numerator) && _denominator.Equals(other._denominator);
            return value;
        }

        #region Randomize
        /// <summary>
        /// Default parameters, used when the dictionary passed to Randomize has no entry under the
        /// matching key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionPct = new RandomizeParameter(RandomizeVersionPctKey, CurrentVersionValuePct);
        private static readonly RandomizeParameter RandomizeDenominator = new RandomizeParameter(RandomizeDenominatorKey, 500, 1000);
        private static readonly RandomizeParameter RandomizeNumerator = new RandomizeParameter(RandomizeNumeratorKey, 1, 1000);

        /// <summary>
        /// The randomize.
        /// </summary>
        /// <param name="parameters">
        /// The randomize parameters.
        /// </param>
        public override void Randomize(System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
        {
            // first on the parent
            base.Randomize(parameters);

            // base.Randomize runs first and sets Version and the counter; the percentage version
            // and ratio are drawn after it.
            VersionPct = RandomizeUtility.RandomByte(parameters, RandomizeVersionPct);
            _numerator = RandomizeUtility.RandomUInt(RandomizeUtility.TryGetValue(RandomizeNumeratorKey, parameters, RandomizeNumerator));
            _denominator = RandomizeUtility.RandomUInt(RandomizeUtility.TryGetValue(RandomizeDenominatorKey, parameters, RandomizeDenominator));
        }
        #endregion

        public void Aggregate(long numerator, long denominator)
        {
            // Adds the raw parts, so 3/4 merged with 1/2 gives 4/6, not an average of the two
            // percentages.
            _numerator += numerator;
            _denominator += denominator;
        }
    }
}
