using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.NetCore.Hawk.CommandInterface.Query;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	///   This is the same as the simple measurement but allows for representing total as a double
	/// </summary>
	[Serializable]
	public class GlimpseSimpleDoubleMeasurement : BaseVersionedData,
	                                              IAverageMeasurement,
	                                              IMeasurement,
	                                              ICloneable,
	                                              IBinaryReaderWriterNoEndOfRecord,
	                                              IEquatable<GlimpseSimpleDoubleMeasurement>,
	                                              IRandomize
	{
		/// <summary>
		///   The current version for this class
		/// </summary>
		public const byte CurrentVersionValue = 1;

		public const string ClassName = "GlimpseSimpleDoubleMeasurement";

		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeCounterKey = ClassName + ".Counter";
		public const string RandomizeTotalKey = ClassName + ".Total";
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new[] { (long)CurrentVersionValue });
		/// <summary>
		/// A counter drawn from 1 to 1000 means default random instances always carry data.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter(RandomizeCounterKey, 1, 1000);
		private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 1000, 1000000);

		/// <summary>
		///   Number of measurements
		/// </summary>
		protected long _counter;

		/// <summary>
		///   Sum of the measurements
		/// </summary>
		private double _total;

		/// <summary>
		///   Default constructor
		/// </summary>
		public GlimpseSimpleDoubleMeasurement()
		{
		}

		/// <summary>
		///   Constructor
		/// </summary>
		/// <param name="counter">of data points</param>
		/// <param name="total">sum of data points</param>
		public GlimpseSimpleDoubleMeasurement(long counter, double total)
		{
			_counter = counter;
			_total = total;
		}

		/// <summary>
		///   Copy constructor
		/// </summary>
		/// <param name="copyFrom"> </param>
		public GlimpseSimpleDoubleMeasurement(GlimpseSimpleDoubleMeasurement copyFrom)
			: base(copyFrom)
		{
			_counter = copyFrom._counter;
			_total = copyFrom._total;
		}

		/// <summary>
		///   Average of the measurement
		/// </summary>
		public double Average
		{
			get { return (0 < _counter) ? _total/_counter : 0; }
		}

		/// <summary>
		///   Returns the average of the measurement as nullable.
		/// </summary>
		public double? AverageNullable
		{
			get { return (0 < _counter) ? _total/_counter : (double?)null; }
		}

		/// <summary>
		///   Version of the element
		/// </summary>
		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		/// <summary>
		///   Returns the counter of measurements
		/// </summary>
		public long Counter
		{
			get { return _counter; }
			set { _counter = value; }
		}

		/// <summary>
		///   Returns the counter of measurements as a double for math
		/// </summary>
		public double CounterDouble
		{
			get { return _counter; }
			// Any fractional part is dropped on assignment. Example: 3.9 becomes 3.
			set { _counter = (long)value; }
		}

		/// <summary>
		///   Returns the counter of measurements as nullable
		/// </summary>
		public double? CounterNullable
		{
			// This is never null, even when the counter is 0.
			get { return _counter; }
		}

		/// <summary>
		///   Returns the maximum observed for this measurement, possibly null if no data has been collected.
		/// </summary>
		public double? MaxNullable
		{
			// No max is tracked, so aggregators that read this skip it.
			get { return null; }
		}

		public MeasurementClassType MeasurementClass => MeasurementClassType.GlimpseSimpleDouble;

		/// <summary>
		///   Returns the minimum observed for this measurement, possibly null if no data has been collected.
		/// </summary>
		public double? MinNullable
		{
			// No min is tracked, so aggregators that read this skip it.
			get { return null; }
		}

		/// <summary>
		///   Returns the total of measurements collected over the refresh period
		/// </summary>
		public long Total
		{
			// Truncates toward zero. Example: a total of 12.9 reads back as 12.
			get { return (long)_total; }
			set { _total = value; }
		}

		/// <summary>
		///   Returns the total of measurements collected over the refresh period
		/// </summary>
		public double TotalDouble
		{
			get { return _total; }
			set { _total = value; }
		}

		/// <summary>
		///   Returns the total of measurements collected over the refresh period, possibly null if no data has been collected
		/// </summary>
		public double? TotalDoubleNullable
		{
			get { return (0L < _counter) ? _total : (double?)null; }
		}

		/// <summary>
		///   Returns the total of measurements collected over the refresh period
		/// </summary>
		public long TotalLong
		{
			get { return (long)_total; }
		}

		/// <summary>
		///   Average, used for computing weighted averages (not entirely accurate.
		/// </summary>
		/// <returns> </returns>
		public double? WeightedAverageNullable
		{
			get { return AverageNullable; }
		}

		/// <summary>
		///   Counter, used for computing weighted frequencies ( a frequency over an interval, normed over the interval )
		/// </summary>
		/// <returns> </returns>
		public double? WeightedCounterNullable
		{
			get { return CounterNullable; }
		}

		/// <summary>
		///   Gets the versioning parameters
		/// </summary>
		/// <param name="version"> </param>
		/// <param name="parameters"> </param>
		/// <returns> </returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Only this class's own version key is involved; there is no base chain here.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		///   Writes the measurement to the underlying stream
		/// </summary>
		/// <param name="writer"> </param>
		public override void Write(BinaryWriter writer)
		{
			// The end-of-record marker follows the body, so subclasses extend WriteNoEndOfRecord,
			// not this method.
			WriteNoEndOfRecord(writer);
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public virtual void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.Write(writer);

			// The total is written only for a positive counter. The reader applies the same test
			// and uses 0 otherwise.
			BinaryFileUtility.WriteCounter(writer, _counter);
			if (0 < _counter)
				writer.Write(_total);
		}

		/// <summary>
		///   Reads the measurement from the underlying stream
		/// </summary>
		/// <param name="reader"> </param>
		public override void Read(BinaryReader reader)
		{
			ReadNoEndOfRecord(reader);
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public virtual void ReadNoEndOfRecord(BinaryReader reader)
		{
			// The base versioned data must be read first, matching the write order.
			base.Read(reader);

			_counter = BinaryFileUtility.ReadCounter(reader);

			if (0 < _counter)
				_total = reader.ReadDouble();
			else
				_total = 0;
		}

		/// <summary>
		///   Aggregates the measurement
		/// </summary>
		/// <param name="measurement"> </param>
		public virtual void Aggregate(IMeasurement measurement)
		{
			var glimpseMeasurement = measurement as GlimpseSimpleDoubleMeasurement;

			if (null != glimpseMeasurement)
			{
				_counter += glimpseMeasurement._counter;
				_total += glimpseMeasurement._total;
			}
			else
			{
				// Other measurement types contribute only their counter, and the total is left
				// unchanged.
				_counter += measurement.Counter;
			}
		}

		/// <summary>
		///   Aggregates the measurement
		/// </summary>
		/// <param name="measurement"> </param>
		public virtual void AggregateLight(IMeasurement measurement)
		{
			// Here the light aggregation is identical to the full one.
			Aggregate(measurement);
		}

		/// <summary>
		///   Increments counter and adds amount
		/// </summary>
		/// <param name="amount"> the amount to add</param>
		public virtual void Aggregate(long amount)
		{
			Aggregate((double)amount);
		}

		/// <summary>
		///   Increments counter and adds amount
		/// </summary>
		/// <param name="amount"> the amount to add</param>
		public virtual void Aggregate(double amount)
		{
			// The total changes only if the counter could be raised, so counter and total stay in
			// step.
			if (IncrementCounterRestricted())
				_total += amount;
		}

		/// <summary>
		///   Increments counter and adds amount
		/// </summary>
		/// <param name="measurement"> measurement to add</param>
		public virtual void Aggregate(GlimpseSimpleDoubleMeasurement measurement)
		{
			// Adds the counter and total directly, without the increment check used by
			// Aggregate(double).
			_counter += measurement.Counter;
			_total += measurement.TotalDouble;
		}

		/// <summary>
		///   Method that allows to clear the object
		/// </summary>
		public virtual void Clear()
		{
			_counter = 0;
			_total = 0;
		}

		/// <summary>
		///   Clones the current object
		/// </summary>
		/// <returns>a clone of the current object</returns>
		public virtual object Clone()
		{
			return new GlimpseSimpleDoubleMeasurement(this);
		}

		/// <summary>
		///   Compare for equality
		/// </summary>
		/// <param name="other"> </param>
		/// <returns> </returns>
		public bool Equals(GlimpseSimpleDoubleMeasurement other)
		{
			bool ret = base.Equals(other)
			           && _counter.Equals(other._counter)
			           && _total.Equals(other._total);
			return ret;
		}

		/// <summary>
		///   Returns the monitor content
		/// </summary>
		/// <param name="format"> </param>
		/// <returns> </returns>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			// Invariant culture keeps the output format the same regardless of server locale.
			writer.TableKeyValueRecord("Counter", _counter.ToString("n0", CultureInfo.InvariantCulture));
			writer.TableKeyValueRecord("Total", _total.ToString("n3", CultureInfo.InvariantCulture));

			return writer.ToString();
		}

		/// <summary>
		///   Increases the counter if not maximum value, otherwise, can also be used for throttling
		///   returns whether the counter could be incremented or not
		/// </summary>
		/// <param name="incr"> </param>
		public void IncrementCounter(long incr = 1) => IncrementCounterRestricted(incr);

		/// <summary>
		///   Method that allows to randomize the data for a give set of parameters
		/// </summary>
		/// <param name="parameters">the dictionary defines the range of random values</param>
		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			// Clear has already reset counter and total, so only version, counter and total are
			// set here.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_counter = RandomizeUtility.RandomLong(parameters, RandomizeCounter);

			// The total stays at 0 when the random counter is not positive.
			if (0 < _counter)
				_total = RandomizeUtility.RandomDouble(parameters, RandomizeTotal);
		}

		/// <summary>
		///   Returns both the counter and the total as a measurement
		/// </summary>
		/// <param name="counter"> </param>
		/// <param name="total"> </param>
		public void GetCounterAndTotal(out long counter, out double total)
		{
			counter = _counter;
			total = _total;
		}

		public void AggregateOnlyIfGreaterThanZero(long amount)
		{
			// Zero and negative amounts are ignored, so they change neither the counter nor the
			// total.
			if (0 < amount) Aggregate(amount);
		}

		private bool IncrementCounterRestricted(long incr = 1)
		{
			// Reports whether the increment was applied. Callers use the result to decide whether
			// to add to the total.
			bool ret = long.MaxValue >= _counter + incr;

			if (ret)
				_counter += incr;

			return ret;
		}

		public void DecrementCounter()
		{
			// The counter never goes below 0.
			if (0 < _counter)
				_counter--;
		}
	}
}
