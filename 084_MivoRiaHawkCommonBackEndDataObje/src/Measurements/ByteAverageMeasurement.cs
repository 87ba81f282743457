/*
 * Keeps a running sum, count, minimum and maximum of byte-sized samples, and derives an average
 * from them. Single samples come in through Aggregate(long), where they are clamped to 0..255.
 * Whole measurements are merged through AggregateLight, and the base class's _counter decides
 * whether min and max hold real data yet. WriteNoEndOfRecord and ReadNoEndOfRecord append this
 * class's fields after the base record in one fixed order. Randomize fills the same fields with
 * generated values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	/// A simple byte average that keeps track of total and min / max byte values
	/// </summary>
	[Serializable]
	public class ByteAverageMeasurement : Measurement, IAverageMeasurement, IEquatable<ByteAverageMeasurement>
	{
		#region Constants

		/// <summary>
		/// Version byte for this class's own section of the record, checked by the version
		/// validation helpers on both write and read.
		/// </summary>
		public const byte CurrentVersionValueAverage = 1;
		public const string ClassName = "ByteAverageMeasurement";
		public const string RandomizeVersionAverageKey = ClassName + ".Version";
		public const string RandomizeMaxKey = ClassName + ".Max";
		public const string RandomizeMinKey = ClassName + ".Min";
		public const string RandomizeTotalKey = ClassName + ".Total";

		private static readonly RandomizeParameter RandomizeVersionAverage = new RandomizeParameter(RandomizeVersionAverageKey, 1);
		/// <summary>
		/// The Max range and the Min range do not overlap, so a randomized Min stays below a
		/// randomized Max.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 100, 255);
		private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 10);
		private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 1000, 1000000);
		#endregion

		#region Member Variables

		private byte _versionAverage = CurrentVersionValueAverage;
		private byte _max;
		private byte _min;
		/// <summary>
		/// The sum is a long, so many byte samples can be added before it could overflow.
		/// </summary>
		protected long _total;

		#endregion

		#region Properties

		public double Average
		{
			// Returns 0 for an empty measurement; for example, a total of 300 over a counter of 4
			// gives 75.
			get { return _counter > 0 ? _total / (double)_counter : 0; }
		}

		public byte Max
		{
			get { return _max; }
			set { _max = value; }
		}

		public byte Min
		{
			get { return _min; }
			set { _min = value; }
		}

		public long Total
		{
			get { return _total; }
			set { _total = value; }
		}

		public byte VersionAverage
		{
			get { return _versionAverage; }
			private set { _versionAverage = ValidateVersionForReading(value, CurrentVersionValueAverage); }
		}

		/// <summary>
		/// The nullable variants return null when the count is zero, so an empty measurement is not
		/// reported as a real 0.
		/// </summary>
		public double? AverageNullable => (_counter > 0) ? _total / (double)_counter : default(double?);

		public double? MaxNullable => (_counter > 0) ? _max : default(double?);

		public override MeasurementClassType MeasurementClass => MeasurementClassType.ByteAverage;

		public double? MinNullable => (_counter > 0) ? _min : default(double?);

		public override double TotalDouble => _total;

		public override double? TotalDoubleNullable => (_counter > 0) ? _total : default(double?);

		public override long TotalLong => _total;

		public double? WeightedAverageNullable => AverageNullable;

		#endregion

		#region Constructor

		public ByteAverageMeasurement()
		{
		}

		public ByteAverageMeasurement(uint counter, long total, byte min, byte max)
			: base(counter)
		{
			_max = max;
			_min = min;
			_total = total;
		}

		public ByteAverageMeasurement(ByteAverageMeasurement copyFrom)
			: base(copyFrom)
		{
			_versionAverage = copyFrom._versionAverage;
			_max = copyFrom._max;
			_min = copyFrom._min;
			_total = copyFrom._total;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Starts from the base class's version parameters, then layers this class's version key on
		/// top.
		/// </summary>
		public static new IDictionary<string, RandomizeParameter> GetVersionParameters(
				byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> retval = Measurement.GetVersionParameters(version, parameters);
			return RandomizeUtility.GetVersionParameters(version, retval, CurrentVersionValueAverage, RandomizeVersionAverageKey);
		}

		/// <summary>
		/// The order here is base fields, then version, then total (8 bytes), then min, then max,
		/// and it must match ReadNoEndOfRecord exactly.
		/// </summary>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);
			writer.Write(ValidateVersionForWriting(ref _versionAverage, CurrentVersionValueAverage));
			writer.Write(_total);
			writer.Write(_min);
			writer.Write(_max);
		}

		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			VersionAverage = reader.ReadByte();
			_total = reader.ReadInt64();
			_min = reader.ReadByte();
			_max = reader.ReadByte();
		}

		public override void Aggregate(IMeasurement measurement)
		{
			AggregateLight(measurement);
		}

		public override void AggregateLight(IMeasurement measurement)
		{
			// Empty sources are skipped so their zero min and max cannot pull the range down.
			if (measurement.Counter == 0)
				return;
			ByteAverageMeasurement rhs = measurement as ByteAverageMeasurement;
			if (rhs != null)
			{
				_total += rhs._total;
				// When this measurement is still empty, its own min of 0 is not a real value, so
				// the other side's min and max are adopted outright.
				if ((rhs._min < _min) || (_counter == 0))
					_min = rhs._min;
				if (rhs._max > _max || (_counter == 0))
					_max = rhs._max;
				base.Aggregate(measurement);
			}
			else
			{
				// Other average types are merged through their total and nullable min and max,
				// which are clamped into byte range.
				IAverageMeasurement rhs2 = measurement as IAverageMeasurement;
				if (rhs2 != null)
				{
					_total += rhs2.TotalLong;

					// use nullable as otherwise we won't support all values
					double? minnull = rhs2.MinNullable;
					double? maxnull = rhs2.MaxNullable;

					if (minnull.HasValue)
					{
						// For example, a source minimum of -5 becomes 0, and a maximum of 300
						// becomes 255 below.
						byte min = (byte)Math.Max(0, minnull.Value);

						if ((min < _min) || (_counter == 0))
							_min = min;
					}
					if (maxnull.HasValue)
					{
						byte max = (byte)Math.Min(byte.MaxValue, maxnull.Value);

						if (max > _max || (_counter == 0))
							_max = max;
					}

					base.Aggregate(measurement);
				}
				else
				{
					// In this fallback only the total and the counter are merged; min and max stay
					// unchanged.
					GlimpseSimpleMeasurement rhs3 = measurement as GlimpseSimpleMeasurement;
					if (rhs3 != null) // Work around for specific client behavior where, all we care about is the average.
					{
						_total += rhs3.Total;
						_counter += rhs3.Counter;
					}
				}
			}
		}

		public override void Aggregate(long amount)
		{
			// The sample is clamped first and the clamped value is what goes into the total, so
			// 300 adds 255 and -7 adds 0.
			byte aggregateMin = (byte)Math.Min(Math.Max(0, amount), byte.MaxValue);

			_total += aggregateMin;

			// The first sample sets both min and max, because the counter is still zero.
			if (aggregateMin < _min || (_counter == 0))
				_min = aggregateMin;

			if (aggregateMin > _max || (_counter == 0))
				_max = aggregateMin;

			// The counter is incremented last so that the zero-count checks above still see the
			// count from before this sample.
			IncrementCounter(1);
		}

		public override void Clear()
		{
			base.Clear();
			_total = 0;
			_min = 0;
			_max = 0;
		}

		public override object Clone()
		{
			return new ByteAverageMeasurement(this);
		}

		public bool Equals(ByteAverageMeasurement other)
		{
			bool retval = base.Equals(other)
				&& _versionAverage.Equals(other._versionAverage)
				&& _max.Equals(other._max)
				&& _min.Equals(other._min)
				&& _total.Equals(other._total);
			return retval;
		}

		/// <summary>
		/// The fields are cleared first, so when the randomized counter is zero, min, max and total
		/// remain 0 and match an empty measurement.
		/// </summary>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			base.Randomize(parameters);
			VersionAverage = RandomizeUtility.RandomByte(parameters, RandomizeVersionAverage);

			if (_counter > 0)
			{
				_max = RandomizeUtility.RandomByte(parameters, RandomizeMax);
				_min = RandomizeUtility.RandomByte(parameters, RandomizeMin);
				_total = RandomizeUtility.RandomLong(parameters, RandomizeTotal);
			}
		}

		/// <summary>
		/// The column order here has to match the cells written by GetMonitorContent.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter retval = new HtmlWriter();
			retval
				.Table()
				.Tr()
				.Th("Counter")
				.Th("Average")
				.Th("Min")
				.Th("Max")
				.TrEnd();
			return retval.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter retval = new HtmlWriter();
			retval
				.Table()
				.Tr()
				.Td(Counter)
				.Td(Average)
				.Td(Min)
				.Td(Max)
				.TrEnd();
			return retval.ToString();
		}

		#endregion
	}
}
