using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Measurement Base Class : Use this measurement to only count events, keep track of number of occurences.
    /// </summary>
    [Serializable]
	public class Measurement : BaseVersionedData, IBinaryReaderWriterNoEndOfRecord, ICloneable, IEquatable<Measurement>, IMeasurement
	{
        /// <summary>
        /// current serialization version value of object, incremented if changed
        /// </summary>
        public const byte CurrentVersionValue = 2;

		/// <summary>
		/// The class name for this type
		/// </summary>
		public const string ClassName = "Measurement";

		/// <summary>
		/// configuration key used to pick a random value from configurable range for the Version.
		/// </summary>
		public const string RandomizeVersionKey = ClassName +  ". Version";

		/// <summary>
		/// configuration key used to pick a random value from configurable range for the Counter.
		/// </summary>
		public const string RandomizeCounterKey = ClassName +  ".Counter";

		// pick random values from given ranges
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		/// <summary>
		/// Random Counter parameter
		/// </summary>
		protected static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter(RandomizeCounterKey, 1L, 1000L);

		/// <summary>
		/// Number of occurances of aggregated events.
		/// </summary>
		/// <remarks>
		/// Do not use when calculating aggregates, use GetCounterAndTotal as it has the same value and less of a runtime cost.
		/// </remarks>
		protected long _counter;

		/// <summary>
		/// Gets or sets the current serialization version to validate version compatibility during serialization
		/// </summary>
		/// <remarks>
		/// It is the class implementation responsibility to validate compatibility with older versions.
		///  Changing this value does not change how this object serializes, it's only a way
		/// snapshot the version used when it was serialized.
		/// </remarks>
		/// <value>Serialization version.</value>
		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// Number of occurances of aggregated events.
		/// </summary>
		/// <remarks>
		/// Do not use when calculating aggregates, use GetCounterAndTotal as it has the same value and less of a runtime cost.
		/// </remarks>
		public virtual long Counter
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

		/// <summary>
		/// Gets the counter as a double for quick access - virtual to allow overriding - Counter always with value.
		/// </summary>
		public virtual double CounterDouble
		{
			get
			{
                return _counter;
			}
			set
			{
				// counter is always a long, value gets truncated
				_counter = (long)value;
			}
		}

		/// <summary>
		/// Gets the counter as a nullable double for quick access - virtual to allow overriding
		/// </summary>
		public virtual double? CounterNullable
		{
			get
			{
				return 0 < _counter
					? _counter
					: default(double?);
			}
		}

		/// <summary>
		/// return the measurement class
		/// </summary>
		public virtual MeasurementClassType MeasurementClass
		{
			get
			{
				return MeasurementClassType.Counter;
			}
		}

		/// <summary>
		/// Nullable Weighted Counter
		/// </summary>
		public virtual double? WeightedCounterNullable
		{
			get
			{
				return CounterNullable;
			}
		}

		/// <summary>
		/// Gets the total as a double for quick access - virtual, can only be overriden by child classes
		/// </summary>
		public virtual double TotalDouble
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Gets the total as a nullable double if there is any data, null otherwise
		/// </summary>
		public virtual double? TotalDoubleNullable
		{
			get
			{
				return default(double?);
			}
		}

		/// <summary>
		/// Gets the total as a long for quick access - virtual, can only be overriden by child classes
		/// </summary>
		public virtual long TotalLong
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Measurement" /> serialized object
		/// </summary>
		public Measurement()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Measurement" /> class given a counter.
		/// </summary>
		/// <param name="counter">Number of values to aggregate</param>
		public Measurement(long counter)
		{
			_counter = counter;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Measurement" /> class by copying another counter.
		/// </summary>
		/// <param name="copyFrom">Source measurement</param>
		public Measurement(Measurement copyFrom)
			: base(copyFrom)
		{
			_counter = copyFrom._counter;
		}

        /// <summary>
        /// populate a dictionary of hard-coded randomize values
        /// </summary>
        /// <param name="version">Specific version</param>
        /// <param name="parameters">Parameters to inspect</param>
        /// <returns>Returned dictionary with parameters filled</returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters
				, CurrentVersionValue
				, RandomizeVersionKey);
		}

		/// <summary>
		/// Sets a long value to a byte - with minimum and maximum checks.
		/// </summary>
		/// <param name="timing">Full millisecond value long</param>
		/// <returns>Converted byte</returns>
		public static byte ConvertTimingToByte(long timing)
		{
			// The timing is clamped to 0 to 255 before narrowing, so -5 becomes 0 and 300 becomes
			// 255 rather than wrapping.
			byte b = (byte)Math.Min(Math.Max((long)0, timing), (long)Byte.MaxValue);

			return b;
		}

		/// <summary>
		/// Sets a long value to a int - with minimum and maximum checks.
		/// </summary>
		/// <param name="timing">Full millisecond value long</param>
		/// <returns>Converted int</returns>
		public static int ConvertTimingToInt(long timing)
		{
			int i = (int)Math.Min(Math.Max((long)0, timing), (long)Int32.MaxValue);

			return i;
		}

		/// <summary>
		/// Sets a long value to a ushort - with minimum and maximum checks.
		/// </summary>
		/// <param name="timing">Full millisecond value long</param>
		/// <returns>Converted ushort</returns>
		public static ushort ConvertTimingToUShort(long timing)
		{
			ushort u = (ushort)Math.Min(Math.Max((long)0, timing), (long)UInt16.MaxValue);

			return u;
		}

		/// <inheritdoc/>s
		public override void Write(BinaryWriter writer)
		{
			WriteNoEndOfRecord(writer);
			// The end-of-record marker is written only by the outer call; derived classes chain
			// through WriteNoEndOfRecord so the marker appears once, after all fields.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <inheritdoc/>s
		public virtual void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.Write(writer);

            // Version 1 stored the counter as a four-byte uint; later versions use the counter
            // helper. Read must choose the same branch for the same version.
            if (Version > 1)
			    BinaryFileUtility.WriteCounter(writer, _counter);
            else
                writer.Write((uint)_counter);
		}

		/// <inheritdoc/>s
		public override void Read(BinaryReader reader)
		{
			ReadNoEndOfRecord(reader);
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <inheritdoc/>s
		public virtual void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.Read(reader);

            // The version is read by base.Read just before, so the counter format matches what the
            // writer chose for that version.
            if (Version > 1)
			    _counter = BinaryFileUtility.ReadCounter(reader);
            else
                _counter = reader.ReadUInt32();
		}

		/// <summary>
		/// Aggregates an amount into this counter
		/// </summary>
		/// <param name="amount">The amount to aggregate</param>
		public virtual void Aggregate(long amount)
		{
			IncrementCounter();
		}

		/// <summary>
		/// Aggregates an amount into this counter.
		/// </summary>
		/// <param name="amount">Value to add</param>
		/// <param name="weight">Weight of amount to sum</param>
		public virtual void Aggregate(long amount, int weight)
		{
			Aggregate(amount);
		}

		/// <summary>
		/// Aggregates an amount into this counter
		/// </summary>
		/// <param name="amount">The amount to aggregate</param>
		public virtual void Aggregate(double amount)
		{
			Aggregate((long)amount);
		}

		/// <summary>
		/// Aggregates an amount into this counter
		/// </summary>
		/// <param name="amount">Value to add</param>
		/// <param name="weight">Weight of amount to sum</param>
		public virtual void Aggregate(double amount, int weight)
		{
			Aggregate((long)amount);
		}

		/// <summary>
		/// Aggregates one measurement into another.
		/// </summary>
		/// <param name="measurement">Measurement to aggregate</param>
		public virtual void Aggregate(IMeasurement measurement)
		{
			// measurements can be added even if there is no value.
			// e.g. an invalid Glimpse, the counter is still valid and need to be aggregated.
			_counter += measurement.Counter;
		}

		/// <summary>
		/// Aggregates one measurement into another.
		/// </summary>
		/// <param name="measurement">Measurement to aggregate</param>
		public virtual void AggregateLight(IMeasurement measurement)
		{
			Aggregate(measurement);
		}

		/// <summary>
		/// Clear this measurement to be empty
		/// </summary>
		public virtual void Clear()
		{
			_counter = 0L;
		}

		/// <summary>
		/// Create a clone of this measurement.
		/// </summary>
		/// <returns>New measurement object of which this is a clone.</returns>
		public virtual object Clone()
		{
			return new Measurement(this);
		}

		/// <summary>
		/// Determines if the measurements is equal to this measurement.
		/// </summary>
		/// <param name="other">Measurement to compare to.</param>
		/// <returns>True if values are the same or False otherwise</returns>
		public bool Equals(Measurement other)
		{
			bool b = base.Equals(other)
				&& _counter.Equals(other._counter);

			return b;
		}

		/// <summary>
		/// Increments the counter by the value specified
		/// </summary>
		/// <param name="incr">
		/// Amount to increment counter object by.
		/// when not specified it increments by 1.
		/// </param>
		public void IncrementCounter(long incr = 1)
		{
			if (incr == 0)
				return;

			bool incrPos = incr > 0;

			// Overflow check: if adding would wrap past the limit, the counter is pinned at
			// Int64.MaxValue or Int64.MinValue instead. For example, MaxValue minus 1 plus 5 gives
			// MaxValue.
			if (incrPos ? _counter + incr > _counter : _counter + incr < _counter)
				_counter += incr;
			else
				_counter = incrPos ? Int64.MaxValue : Int64.MinValue;
		}

		/// <summary>
		/// Decrements the counter
		/// </summary>
		public void DecrementCounter()
		{
			if (0 < _counter)
				_counter--;
		}

		/// <summary>
		/// Decrements the counter
		/// </summary>
		public void DecrementCounter(long decr)
		{
			// The counter never goes below zero; a decrement larger than the count sets it to 0,
			// and zero or negative decrements are ignored.
			if (0 < _counter && 0 < decr)
			{
				if (decr < _counter)
					_counter -= decr;
				else
					_counter = 0;
			}
		}

		/// <summary>
		/// randomize values based on configurable parameters
		/// </summary>
		/// <param name="parameters">Randomize parameters</param>
		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // The counter's random range follows the version, because version 1 can only hold a
            // uint counter.
            if (Version > 1)
                _counter = RandomizeUtility.RandomLong(parameters, RandomizeCounter);
            else
                _counter = RandomizeUtility.RandomUInt(parameters, RandomizeCounter);
		}

		/// <summary>
		/// Get Counter and Total in a single call to save on cost.
		/// </summary>
		/// <param name="counter">Counter</param>
		/// <param name="total">Total</param>
		public void GetCounterAndTotal(out long counter, out double total)
		{
			counter = _counter;
			// Goes through the virtual TotalDouble, so derived classes report their own total; the
			// base class reports 0.
			total = TotalDouble;
		}

		/// <summary>
		/// Aggregates the amount only if greater than zero.
		/// </summary>
		/// <remarks>
		/// Does that specifically because of IntegerMeasurement for example,
		/// where negative amounts are not allowed nor counted.
		/// </remarks>
		/// <param name="amount">The amount.</param>
		public void AggregateOnlyIfGreaterThanZero(long amount)
		{
			// Zero and negative amounts are ignored entirely and are not counted.
			if (amount > 0)
			{
				Aggregate(amount);
			}
		}
	}
}
