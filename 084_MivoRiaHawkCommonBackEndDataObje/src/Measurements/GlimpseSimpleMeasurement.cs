/*
 * Keeps a running count and a running sum of long samples and derives their mean, with versioned
 * binary persistence, merging and random filling. Values enter through the constructors, the
 * setters or the Aggregate overloads, and the average properties read both fields, treating a
 * count of zero or less as empty. WriteNoEndOfRecord and ReadNoEndOfRecord must mirror each other
 * exactly: base data, then the counter, then the total only when the counter is positive. The
 * total's encoding depends on Version. Write and Read wrap that pair with an end-of-record marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    [Serializable]
    public class GlimpseSimpleMeasurement
        : BaseVersionedData,
          IAverageMeasurement,
          IMeasurement,
          ICloneable,
          IBinaryReaderWriterNoEndOfRecord,
          IEquatable<GlimpseSimpleMeasurement>,
          IRandomize
    {
        #region Constants

        /// <summary>
        /// Version values 0 and 1 store the total as a raw Int64. Any other Version, including this
        /// current value of 2, stores it through the counter encoding.
        /// </summary>
        public const byte CurrentVersionValue = 2;
        public const string ClassName = nameof(GlimpseSimpleMeasurement);

        #endregion

        #region Random Parameter Names

        /// <summary>
        /// Key under which a randomize parameter dictionary can supply the version.
        /// RandomizeVersion falls back to CurrentVersionValue.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + "." + nameof(BaseVersionedData.Version);

        #endregion

        #region Local Static Members

        private static readonly RandomizeParameter RandomizeVersion
            = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        #endregion

        #region Random Parameter Names

        public const string RandomizeCounterKey = ClassName + "." + nameof(Counter);
        public const string RandomizeTotalKey = ClassName + "." + nameof(Total);

        #endregion

        #region Local Static Members

        /// <summary>
        /// The bounds 1 and 1000 for the counter and 1000 and 1000000 for the total are the values
        /// Randomize draws from unless the parameter dictionary supplies others.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCounter
            = new RandomizeParameter(RandomizeCounterKey, 1L, 1000L);

        private static readonly RandomizeParameter RandomizeTotal
            = new RandomizeParameter(RandomizeTotalKey, 1000L, 1000000L);

        #endregion

        #region Protected Members

        /// <summary>
        /// Number of aggregated samples. A value of zero or less makes Average return 0, makes the
        /// nullable properties return null and stops the total from being serialized.
        /// </summary>
        protected long _counter;

        #endregion

        #region Private Members

        private long _total;

        #endregion

        #region Properties

        /// <summary>
        ///     Average is readonly
        /// </summary>
        public double Average
        {
            get
            {
                // The cast makes the division floating point, so total 7 with counter 2 gives 3.5
                // rather than 3. A counter of 0 returns 0 instead of dividing by zero.
                return 0 < _counter ? (double)_total / _counter : 0;
            }
        }

        public double? AverageNullable
        {
            get
            {
                // Returns null rather than 0 when there are no samples, so callers can tell "no
                // data" from a true zero average.
                return 0 >= _counter ? null : (double?)_total / _counter;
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
                return _counter;
            }

            set
            {
                _counter = value;
            }
        }

        public double CounterDouble
        {
            get
            {
                return _counter;
            }

            set
            {
                // The cast truncates toward zero, so setting 2.9 stores 2.
                _counter = (long)value;
            }
        }

        public double? CounterNullable
        {
            get
            {
                return _counter;
            }
        }

        /// <summary>
        /// Only count and sum are kept, so there is no minimum or maximum to report.
        /// </summary>
        public double? MaxNullable
        {
            get
            {
                return null;
            }
        }

        public virtual MeasurementClassType MeasurementClass
        {
            get
            {
                return MeasurementClassType.GlimpseSimple;
            }
        }

        public double? MinNullable
        {
            get
            {
                return null;
            }
        }

        public long Total
        {
            get
            {
                return _total;
            }

            set
            {
                _total = value;
            }
        }

        public double TotalDouble
        {
            get
            {
                return _total;
            }
        }

        public double? TotalDoubleNullable
        {
            get
            {
                // Returns null when the counter is zero or negative, even if _total holds a
                // nonzero value.
                return 0 >= _counter ? null : (double?)_total;
            }
        }

        public long TotalLong
        {
            get
            {
                return _total;
            }
        }

        public double? WeightedAverageNullable
        {
            get
            {
                return AverageNullable;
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

        public GlimpseSimpleMeasurement() { }

        public GlimpseSimpleMeasurement(long counter, long total)
        {
            _counter = counter;
            _total   = total;
        }

        /// <summary>
        /// Used by Clone. base(copyFrom) carries over the versioned base state before the two
        /// fields are copied.
        /// </summary>
        public GlimpseSimpleMeasurement(GlimpseSimpleMeasurement copyFrom)
            : base(copyFrom)
        {
            _counter = copyFrom._counter;
            _total   = copyFrom._total;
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
            WriteNoEndOfRecord(writer);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.Write(writer);

            // The counter is written first because the reader needs it to decide whether a total
            // follows.
            BinaryFileUtility.WriteCounter(writer, _counter);

            // A zero or negative counter writes no total, and ReadNoEndOfRecord then sets the
            // total to 0. A measurement with counter 0 and total 5 therefore reads back with total
            // 0.
            if (0 < _counter)
            {
                // The branch must match the one in ReadNoEndOfRecord, or the stream falls out of
                // step for every later field.
                switch (Version)
                {
                    case 0:
                    case 1:
                    {
                        writer.Write(_total);
                        break;
                    }

                    default:
                    {
                        BinaryFileUtility.WriteCounter(writer, _total);
                        break;
                    }
                }
            }
        }

        public override void Read(BinaryReader reader)
        {
            // Reads must run in the order Write used: the record body first, then the
            // end-of-record marker.
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.Read(reader);

            _counter = BinaryFileUtility.ReadCounter(reader);

            if (0 < _counter)
            {
                switch (Version)
                {
                    case 0:
                    case 1:
                    {
                        _total = reader.ReadInt64();
                        break;
                    }

                    default:
                    {
                        _total = BinaryFileUtility.ReadCounter(reader);
                        break;
                    }
                }
            }
            else
            {
                _total = 0;
            }
        }

        #endregion

        #region Aggregate Methods

        public virtual void Aggregate(IMeasurement measurement)
        {
            // The pattern also matches subclasses. Another measurement type adds only its Counter
            // and leaves the total unchanged, which lowers the average. For example, counter 2
            // with total 10 (average 5) merged with a Counter of 3 gives counter 5, total 10 and
            // average 2.
            if (measurement is GlimpseSimpleMeasurement ourMeasurement)
            {
                _counter += ourMeasurement._counter;
                _total   += ourMeasurement._total;
            }
            else
            {
                _counter += measurement.Counter;
            }
        }

        public virtual void AggregateLight(IMeasurement measurement)
        {
            Aggregate(measurement);
        }

        /// <summary>
        /// Records one sample. The amount is added to the total only when
        /// IncrementCounterRestricted reports that the counter was raised.
        /// </summary>
        public virtual void Aggregate(long amount)
        {
            if (IncrementCounterRestricted())
            {
                _total += amount;
            }
        }

        public virtual void Aggregate(double amount)
        {
            // The amount is truncated to a long before aggregating, so 2.7 adds 2.
            Aggregate((long)amount);
        }

        /// <summary>
        /// Chosen over Aggregate(IMeasurement) when the argument's static type is this class. It
        /// adds the public Counter and Total.
        /// </summary>
        public virtual void Aggregate(GlimpseSimpleMeasurement measurement)
        {
            _counter += measurement.Counter;
            _total += measurement.Total;
        }

        /// <summary>
        /// Raises only the count and discards the success flag, so the total is untouched and the
        /// average falls.
        /// </summary>
        public void IncrementCounter(long incr = 1)
        {
            IncrementCounterRestricted(incr);
        }

        #endregion

        #region ICloneable Members

        public virtual void Clear()
        {
            _counter = 0;
            _total   = 0;
        }

        public virtual object Clone()
        {
            return new GlimpseSimpleMeasurement(this);
        }

        #endregion

        #region IEquatable Members

        public bool Equals(GlimpseSimpleMeasurement other)
        {
            // Base data, counter and total must all match.
            var result = base.Equals(other)
                         && _counter.Equals(other._counter) && _total.Equals(other._total);

            return result;
        }

        #endregion

        #region IRandomize Members

        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first leaves the total at 0 when the drawn counter is not positive, the
            // same state a read of such a record produces.
            Clear();

            Version   = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _counter = RandomizeUtility.RandomLong(parameters, RandomizeCounter);

            if (0 < _counter)
            {
                _total = RandomizeUtility.RandomLong(parameters, RandomizeTotal);
            }
        }

        #endregion

        /// <summary>
        /// The total is returned widened to double.
        /// </summary>
        public void GetCounterAndTotal(out long counter, out double total)
        {
            counter = _counter;
            total   = _total;
        }

        public void AggregateOnlyIfGreaterThanZero(long amount)
        {
            // Zero and negative amounts are skipped entirely, so they neither count as a sample
            // nor change the total.
            if (0 < amount)
            {
                Aggregate(amount);
            }
        }

        #region Local Members

        /// <summary>
        /// Returns whether the counter was changed. Aggregate(long) depends on this flag to decide
        /// whether to add to the total.
        /// </summary>
        private bool IncrementCounterRestricted(long incr = 1L)
        {
            if (long.MaxValue >= _counter + incr)
            {
                _counter += incr;
                return true;
            }

            return false;
        }

        public void DecrementCounter()
        {
            // The counter never drops below zero. A counter that is already zero or negative is
            // left as it is.
            if (0 < _counter)
            {
                _counter--;
            }
        }

        #endregion
    }
}
