/*
 * Counts samples and sums their values, which gives an average, and supports binary persistence,
 * merging and randomized test data. _counter is protected so that derived measurements can decide
 * from it whether to write their own fields. Write and Read wrap the NoEndOfRecord methods and add
 * an end marker, so a subclass overrides those methods and its fields come before the marker. The
 * total is stored only when the counter is positive. From version 2 on it uses the counter
 * encoding; version 1 stores it as a plain 64-bit integer.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	[Serializable]
	public class GlimpseSimpleMeasurement : BaseVersionedData, IAverageMeasurement, IBinaryReaderWriterNoEndOfRecord, IEquatable<GlimpseSimpleMeasurement>
	{
		#region Constants

		public const byte CurrentVersionValue = 2;

		public const string ClassName = "GlimpseSimpleMeasurement";

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("GlimpseSimpleMeasurement.Version", CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter("GlimpseSimpleMeasurement.Counter", (long)1, (long)1000);
		private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter("GlimpseSimpleMeasurement.Total", (long)1000, (long)1000000);

		public const string RandomizeVersionKey = "GlimpseSimpleMeasurement.Version";
		public const string RandomizeCounterKey = "GlimpseSimpleMeasurement.Counter";
		public const string RandomizeTotalKey = "GlimpseSimpleMeasurement.Total";

		#endregion
		#region Fields and Properties

		protected long _counter;

		private long _total;

		#endregion
		#region IAverageMeasurement Properties

		/// <summary>
		/// Example: counter 4 and total 100 give 25.0. A zero or negative counter gives 0.0 instead
		/// of dividing.
		/// </summary>
		public double Average
		{
			get
			{
				double average;
				if (_counter <= 0)
				{
					average = 0.0;
				}
				else
				{
					average = ((double)_total / (double)_counter);
				}

				return average;
			}
		}

		/// <summary>
		/// Same division as Average, but null instead of 0.0 when there are no samples.
		/// </summary>
		public double? AverageNullable
		{
			get
			{
				double? average = null;

				if (0 < _counter)
				{
					average = ((double)_total / (double)_counter);
				}

				return average;
			}
		}

		#endregion
		#region BaseVersionedData Properties

		public override byte CurrentVersion
		{
			get
			{
				return CurrentVersionValue;
			}
		}

		#endregion
		#region IMeasurement Properties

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
				_counter = (long)value;
			}
		}

		/// <summary>
		/// Never null, even for an empty measurement.
		/// </summary>
		public double? CounterNullable
		{
			get
			{
				return _counter;
			}
		}

		/// <summary>
		/// Always null, and so is MinNullable: no minimum or maximum is tracked.
		/// </summary>
		public double? MaxNullable
		{
			get
			{
				double? max = null;
				return max;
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
				double? min = null;
				return min;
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

		/// <summary>
		/// Null when there are no samples, even if _total holds a value.
		/// </summary>
		public double? TotalDoubleNullable
		{
			get
			{
				double? total = null;

				if (0 < _counter)
				{
					total = _total;
				}

				return total;
			}
		}

		public long TotalLong
		{
			get
			{
				return _total;
			}
		}

		#endregion
		#region IWeightedMeasurement Properties

		public double? WeightedAverageNullable
		{
			get
			{
				return this.AverageNullable;
			}
		}

		public double? WeightedCounterNullable
		{
			get
			{
				return this.CounterNullable;
			}
		}

		#endregion
		#region Construction / Destruction

		public GlimpseSimpleMeasurement()
			: base()
		{
		}

		public GlimpseSimpleMeasurement(long counter, long total)
			: base()
		{
			_counter = counter;
			_total = total;
		}

		public GlimpseSimpleMeasurement(GlimpseSimpleMeasurement copyFrom)
			: base(copyFrom)
		{
			_counter = copyFrom._counter;
			_total = copyFrom._total;
		}

		#endregion
		#region Version Parameters

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		#endregion
		#region Read / Write

		public override void Write(BinaryWriter writer)
		{
			WriteNoEndOfRecord(writer);
			BinaryFileUtility.WriteEndOfRecord(writer);
		}
		/// <summary>
		/// Virtual so that subclasses can append fields after the total; Write then adds the end
		/// marker after them.
		/// </summary>
		public virtual void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.Write(writer);

			BinaryFileUtility.WriteCounter(writer, _counter);
			if (_counter > 0)
			{
				// Version 2 and later store the total with the counter encoding. Version 1 stores
				// a raw 8-byte Int64, which Read still accepts.
				if (Version > 1)
				{
					BinaryFileUtility.WriteCounter(writer, _total);
				}
				else
				{
					writer.Write(_total);
				}
			}
		}

		public override void Read(BinaryReader reader)
		{
			ReadNoEndOfRecord(reader);
			BinaryFileUtility.ReadEndOfRecord(reader);
		}
		public virtual void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.Read(reader);

			_counter = BinaryFileUtility.ReadCounter(reader);
			if (_counter > 0)
			{
				if (Version > 1)
				{
					_total = BinaryFileUtility.ReadCounter(reader);
				}
				else
				{
					_total = reader.ReadInt64();
				}
			}
			else
			{
				// With no samples no total follows in the stream, so the field is reset instead of
				// keeping earlier state.
				_total = 0;
			}
		}

		#endregion
		#region IMeasurement Methods

		/// <summary>
		/// A different measurement type adds only its Counter; none of its values reach the total.
		/// </summary>
		public virtual void Aggregate(IMeasurement measurement)
		{
			GlimpseSimpleMeasurement glimpseSimpleMeasurement = measurement as GlimpseSimpleMeasurement;
			if (glimpseSimpleMeasurement != null)
			{
				_counter += glimpseSimpleMeasurement._counter;
				_total += glimpseSimpleMeasurement._total;
			}
			else
			{
				_counter += measurement.Counter;
			}
		}

		public virtual void AggregateLight(IMeasurement measurement)
		{
			this.Aggregate(measurement);
		}

		/// <summary>
		/// Adds to the total only when IncrementCounterRestricted reports that it raised the
		/// counter.
		/// </summary>
		public virtual void Aggregate(long amount)
		{
			if (IncrementCounterRestricted())
			{
				_total += amount;
			}
		}

		/// <summary>
		/// The cast truncates toward zero, so 2.9 adds 2.
		/// </summary>
		public virtual void Aggregate(double amount)
		{
			Aggregate((long)amount);
		}

		public virtual void Aggregate(GlimpseSimpleMeasurement measurement)
		{
			_counter += measurement.Counter;
			_total += measurement.Total;
		}

		public void IncrementCounter(long incr = 1L)
		{
			IncrementCounterRestricted(incr);
		}

		public virtual void Clear()
		{
			_counter = 0;
			_total = 0;
		}

		#endregion
		#region ICloneable Methods

		public virtual object Clone()
		{
			return new GlimpseSimpleMeasurement(this);
		}

		#endregion
		#region IEquatable<T> Methods

		public bool Equals(GlimpseSimpleMeasurement other)
		{
			bool equals = base.Equals(other) &&
						  _counter.Equals(other._counter) &&
						  _total.Equals(other._total);

			return equals;
		}

		#endregion
		#region IRandomize Methods

		/// <summary>
		/// Clear runs first. A total is drawn only when the drawn counter is positive, so an empty
		/// result keeps a zero total.
		/// </summary>
		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			_counter = RandomizeUtility.RandomLong(parameters, RandomizeCounter);

			if (0 < _counter)
			{
				_total = RandomizeUtility.RandomLong(parameters, RandomizeTotal);
			}
		}

		#endregion
		#region Core Methods

		public void GetCounterAndTotal(out long counter, out double total)
		{
			counter = _counter;
			total = _total;
		}

		/// <summary>
		/// Zero and negative amounts are skipped, leaving both the counter and the total unchanged.
		/// </summary>
		public void AggregateOnlyIfGreaterThanZero(long amount)
		{
			if (0 < amount)
			{
				Aggregate(amount);
			}
		}

		private bool IncrementCounterRestricted(long incr = 1L)
		{
			bool incremented = (long.MaxValue >= (_counter + incr));
			if (incremented)
			{
				_counter += incr;
			}
			
			return incremented;
		}

		/// <summary>
		/// Stops at zero, so repeated calls never make the counter negative.
		/// </summary>
		public void DecrementCounter()
		{
			if (0 < _counter)
			{
				_counter--;
			}
		}

        #endregion
    }
}
