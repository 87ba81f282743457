/*
 * Holds a count of samples as a 64-bit value and provides the default measurement behaviour that
 * subclasses override. Each single sample adds one through IncrementCounter, which stops at the
 * long limits instead of wrapping. Merging another measurement adds its Counter, and Clear resets
 * the count. Serialization writes the versioned base data and then the counter, 64 bits wide when
 * Version is above 1 and 32 bits otherwise, and reading consumes the fields in that same order.
 * Write and Read wrap the NoEndOfRecord variants with an end-of-record marker, and Randomize picks
 * the version before the counter so the counter's width matches it.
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
    /// A measurement that counts the samples aggregated into it.
    /// </summary>
    [Serializable]
    public class Measurement : BaseVersionedData, IBinaryReaderWriterNoEndOfRecord, ICloneable, IEquatable<Measurement>, IMeasurement, IRandomize
    {
        /// <summary>
        /// Version value that selects the 64-bit counter layout. Versions 1 and below are written
        /// and read as a 32-bit unsigned counter.
        /// </summary>
        public const byte CurrentVersionValue = 2; // 2: 64-bit counter
        public const string ClassName = "Measurement";
        public const string RandomizeVersionKey = ClassName + ". Version";
        public const string RandomizeCounterKey = ClassName + ".Counter";
        
        /// <summary>
        /// Protected so subclasses can read and reset the count directly.
        /// </summary>
        protected long _counter;

        #region Properties
        
        #region IMeasurement
        public override byte CurrentVersion => CurrentVersionValue;

        public virtual long Counter { get => _counter;  set => _counter = value; }

        public virtual double CounterDouble { get => _counter; set => _counter = (long)value; }

        public virtual double? CounterNullable
        {
            get
            {
                // Zero and negative counts report no value. For example, a counter of 0 gives null
                // and a counter of 3 gives 3.0.
                if (0 >= _counter) return null;
                return _counter;
            }
        }

        public virtual MeasurementClassType MeasurementClass => MeasurementClassType.Counter;

        public virtual double? WeightedCounterNullable => CounterNullable;

        /// <summary>
        /// This base class has no total, so these members return zero or null unless a subclass
        /// overrides them.
        /// </summary>
        public virtual double TotalDouble => 0D;

        public virtual double? TotalDoubleNullable => null;

        public virtual long TotalLong => 0;
        #endregion

        #endregion

        #region Constructors
        public Measurement()
        {
        }

        public Measurement(long counter)
        {
            _counter = counter;
        }
        
        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public Measurement(Measurement copyFrom)
            : base(copyFrom)
        {
            _counter = copyFrom._counter;
        }

        #endregion

        #region Utility
        public static System.Collections.Generic.IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
        {
            // Applies the requested version to the parameter set under this class's version key,
            // using CurrentVersionValue as the current version.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        #region Timing methods

        /// <summary>
        /// Gets the timing_to_byte.
        /// </summary>
        /// <param name="timing">
        /// </param>
        /// <returns>The System.Byte.
        /// </returns>
        public static byte ConvertTimingToByte(long timing)
        {
            // Clamps into the byte range before the cast, so -5 becomes 0 and 300 becomes 255
            // instead of wrapping.
            byte value = (byte)Math.Min(Math.Max(0, timing), byte.MaxValue);
            return value;
        }

        /// <summary>
        /// Gets the timing_to_int.
        /// </summary>
        /// <param name="timing">
        /// </param>
        /// <returns>The System.Int32.
        /// </returns>
        public static int ConvertTimingToInt(long timing)
        {
            int value = (int)Math.Min(Math.Max(0, timing), int.MaxValue);
            return value;
        }

        /// <summary>
        /// Gets the timing_to_u_short.
        /// </summary>
        /// <param name="timing">
        /// </param>
        /// <returns>The System.UInt16.
        /// </returns>
        public static ushort ConvertTimingToUShort(long timing)
        {
            ushort value = (ushort)Math.Min(Math.Max(0, timing), ushort.MaxValue);
            return value;
        }

        #endregion

        #region IO
        /// <summary>
        /// The write.
        /// </summary>
        /// <param name="writer">
        /// The writer.
        /// </param>
        public override void Write(BinaryWriter writer)
        {
            // The end-of-record marker goes after all of the fields that the virtual
            // WriteNoEndOfRecord writes, including any fields that subclasses append.
            WriteNoEndOfRecord(writer); 
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Subclasses call this first and then append their own fields, so the base data and
        /// counter always come first in a record.
        /// </summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.Write(writer);

            // 64-bit counter from version 2 on, older files keep the 32-bit counter
            if (Version > 1) BinaryFileUtility.WriteCounter(writer, _counter);
            else writer.Write((uint)_counter);
        }

        /// <summary>
        /// The read.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        public override void Read(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader); 
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Version is checked only after base.Read, so the counter width follows whatever version
        /// that call leaves. The width has to match the one WriteNoEndOfRecord chose.
        /// </summary>
        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.Read(reader);

            // 64-bit counter from version 2 on, older files keep the 32-bit counter
            if (Version > 1) _counter = BinaryFileUtility.ReadCounter(reader);
            else _counter = reader.ReadUInt32();
        }

        /// <summary>
        /// This function aggregate a single sample into current instance
        /// </summary>
        /// <param name="amount">
        /// The amount.
        /// </param>
        public virtual void Aggregate(long amount)
        {
            // The amount is not used here; each call counts one sample.
            IncrementCounter(1);
        }

        public virtual void Aggregate(long amount, int weight)
        {
            Aggregate(amount);
        }

        /// <summary>
        /// The double is truncated to long and sent through the virtual Aggregate(long), so a
        /// subclass override of that method handles it.
        /// </summary>
        public virtual void Aggregate(double amount)
        {
            Aggregate((long)amount);
        }

        public virtual void Aggregate(double amount, int weight)
        {
            Aggregate((long)amount);
        }

        public virtual void Aggregate(IMeasurement measurement)
        {
            // Adds the other measurement's Counter with a plain += and throws if measurement is
            // null.
            _counter += measurement.Counter;
        }

        public virtual void AggregateLight(IMeasurement measurement)
        {
            Aggregate(measurement);
        }

        /// <summary>
        /// Clear current instance
        /// </summary>
        public virtual void Clear()
        {
            _counter = 0;
        }

        public virtual object Clone()
        {
            // Clones through the copy constructor, which also copies the base data.
            return new Measurement(this);
        }

        public bool Equals(Measurement other)
        {
            var baseValue = base.Equals(other);
            // The counters are compared only when the base data is equal.
            var value = baseValue && _counter.Equals(other._counter);
            return value;
        }
        #endregion
        
        #region Randomize
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 2);
        protected static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter(RandomizeCounterKey, 1, 1000);
        #endregion

        /// <summary>
        /// The increment counter.
        /// </summary>
        /// <param name="incr">
        /// The incr.
        /// </param>
        public void IncrementCounter(long incr = 1)
        {
            // Zero changes nothing and is skipped before the overflow test.
            if (incr == 0) return;

            var isPositive = incr > 0;
            
            // An overflowing sum wraps and fails the comparison, so the count saturates. For
            // example, a counter of long.MaxValue - 1 incremented by 5 becomes long.MaxValue.
            if (isPositive ? _counter + incr > _counter : _counter + incr < _counter) _counter += incr;
            else _counter = isPositive ? long.MaxValue : long.MinValue;
        }

        /// <summary>
        /// The decrement counter.
        /// </summary>
        public void DecrementCounter()
        {
            // Never takes the count below zero; a counter of 0 stays 0.
            if (0 < _counter)
                --_counter;
        }

        /// <summary>
        /// The decrement counter.
        /// </summary>
        /// <param name="decr">
        /// The decr.
        /// </param>
        public void DecrementCounter(long decr)
        {
            // Floors at zero. A counter of 5 decremented by 7 becomes 0, and a zero or negative
            // decr leaves the counter unchanged.
            if (0 < _counter && 0 < decr)
            {
                if (decr < _counter)
                    _counter -= decr;
                else
                    _counter = 0;
            }
        }
        
        public virtual void Randomize(System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first because it decides whether the counter is drawn as a long
            // or as a uint.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            
            // 64-bit counter from version 2 on, older versions keep the 32-bit counter
            if (Version > 1) _counter = RandomizeUtility.RandomLong(parameters, RandomizeCounter);
            else _counter = RandomizeUtility.RandomUInt(parameters, RandomizeCounter);
        }

        public void GetCounterAndTotal(out long counter, out double total)
        {
            counter = _counter;
            // TotalDouble is virtual, so the total comes from the subclass and is 0 here.
            total = TotalDouble;
        }
        
        public void AggregateOnlyIfGreaterThanZero(long amount)
        {
            // Zero and negative amounts are dropped before Aggregate, so they are not counted as
            // samples.
            if (0 < amount)
                Aggregate(amount);
        }
    }
}
