using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.NetCore.Hawk.CommandInterface.Query;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	///   Measurement class used for representing averages of float values
	/// </summary>
	[Serializable]
	public class FloatAverageMeasurement : Measurement,
	                                       IEquatable<FloatAverageMeasurement>,
	                                       IRandomize
	{
		/// <summary>
		///   The current version for this class
		/// </summary>
		public const byte CurrentVersionValueAverage = 1;

		public const string ClassName = "FloatAverageMeasurement";

		public const string RandomizeVersionAverageKey = ClassName + ".Version";
		public const string RandomizeMaxKey = ClassName + ".Max";
		public const string RandomizeMinKey = ClassName + ".Min";
		public const string RandomizeTotalKey = ClassName + ".Total";
		private static readonly RandomizeParameter RandomizeVersionAverage = new RandomizeParameter(RandomizeVersionAverageKey, new[] { (long)CurrentVersionValueAverage });
		private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 500, 5000);
		private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 250);
		private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 1000, 1000000);
		private byte _versionAverage = CurrentVersionValueAverage;

		/// <summary>
		///   Maximum observed during the sampling period
		/// </summary>
		private float _max;

		/// <summary>
		///   Minimum observed during the sampling period
		/// </summary>
		private float _min;

		/// <summary>
		///   Sum of the measurements
		/// </summary>
		protected double _total;

		/// <summary>
		///   Constructor
		/// </summary>
		public FloatAverageMeasurement()
		{
		}

		/// <summary>
		///   Facilitates aggregation
		/// </summary>
		/// <param name="counter">delta
		///   to
		///   add</param>
		/// <param name="total">delta
		///   to
		///   add</param>
		/// <param name="min">new
		///   min</param>
		/// <param name="max">new
		///   max</param>
		public FloatAverageMeasurement(uint counter, double total, float min, float max)
			: base(counter)
		{
			_max = max;
			_min = min;
			_total = total;
		}

		/// <summary>
		///   Copy constructor
		/// </summary>
		/// <param name="copyFrom"> </param>
		public FloatAverageMeasurement(FloatAverageMeasurement copyFrom)
			: base(copyFrom)
		{
			_versionAverage = copyFrom._versionAverage;
			_max = copyFrom._max;
			_min = copyFrom._min;
			_total = copyFrom._total;
		}

		/// <summary>
		///   Returns the average of the measurement
		/// </summary>
		public double Average
		{
			// Returns 0 rather than dividing by zero when no data was collected. Example: a total
			// of 30 over a counter of 4 gives 7.5.
			get { return (0L < _counter) ? _total/_counter : 0; }
		}

		/// <summary>
		///   Returns the average of the measurement as nullable
		/// </summary>
		public double? AverageNullable
		{
			// Null rather than 0 lets callers tell "no data" apart from a real average of zero.
			get { return (0L < _counter) ? _total/_counter : (double?)null; }
		}

		/// <summary>
		///   Returns the maximum observed for this measurement prior to the aggregation.
		///   In the case of a FloatAverageMeasurement, there is no aggregation per se, but updates on the overall average.
		///   As such, this should be used and considered a guaranteed lower maximum of the used data set.
		/// </summary>
		public float Max
		{
			get { return _max; }
			set { _max = value; }
		}

		/// <summary>
		///   Returns the maximum observed for this measurement, possibly null if no data has been collected
		///   In the case of a FloatAverageMeasurement, there is no aggregation per se, but updates on the overall average.
		///   As such, this should be used and considered a guaranteed lower maximum of the used data set.
		/// </summary>
		public double? MaxNullable
		{
			// Null while empty, because the stored max is only a placeholder until the first
			// aggregation.
			get { return (0L < _counter) ? _max : (double?)null; }
		}

		public override MeasurementClassType MeasurementClass => MeasurementClassType.FloatAverage;

		/// <summary>
		///   Returns the minimum observed for this measurement prior to the aggregation.
		///   In the case of a FloatAverageMeasurement, there is no aggregation per se, but updates on the overall average.
		///   As such, this should be used and considered a guaranteed upper minimum of the used data set.
		/// </summary>
		public float Min
		{
			get { return _min; }
			set { _min = value; }
		}

		/// <summary>
		///   Returns the minimum observed for this measurement, possibly null if no data has been collected
		///   In the case of a FloatAverageMeasurement, there is no aggregation per se, but updates on the overall average.
		///   As such, this should be used and considered a guaranteed upper minimum of the used data set.
		/// </summary>
		public double? MinNullable
		{
			// Null while empty, because the stored min is only a placeholder until the first
			// aggregation.
			get { return (0L < _counter) ? _min : (double?)null; }
		}

		/// <summary>
		///   Sum of the measurements
		/// </summary>
		public double Total
		{
			get { return _total; }
			set { _total = value; }
		}

		/// <summary>
		///   Version of the element for Averages
		/// </summary>
		public byte VersionAverage
		{
			get { return _versionAverage; }
			private set { _versionAverage = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueAverage); }
		}

		/// <summary>
		///   Returns either the total of measurements (for the sum of measurements)
		///   returns the total of measurements collected over the refresh period
		/// </summary>
		public override double TotalDouble
		{
			get { return _total; }
		}

		/// <summary>
		///   Returns either the total of measurements (for the sum of measurements), possibly null if no data has been collected
		///   returns the total of measurements collected over the refresh period
		/// </summary>
		public override double? TotalDoubleNullable
		{
			get { return (0L < _counter) ? _total : (double?)null; }
		}

		/// <summary>
		///   Returns the total of measurements collected over the refresh period
		/// </summary>
		public override long TotalLong
		{
			get { return (long)_total; }
		}

		/// <summary>
		///   Average, used for computing weighted averages (not entirely accurate).
		/// </summary>
		/// <returns> </returns>
		public double? WeightedAverageNullable
		{
			get { return AverageNullable; }
		}

		/// <summary>
		///   Gets the versioning parameters
		/// </summary>
		/// <param name="version"> </param>
		/// <param name="parameters"> </param>
		/// <returns> </returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Chains the base class parameters first, then adds this class's own version key on
			// top.
			IDictionary<string, RandomizeParameter> dict = Measurement.GetVersionParameters(version, parameters);
			return RandomizeUtility.GetVersionParameters(version, dict, CurrentVersionValueAverage, RandomizeVersionAverageKey);
		}

		/// <summary>
		///   Writes a complete instance of this measurement onto a stream
		/// </summary>
		/// <param name="writer">writes to a underlying stream</param>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);
			// Record layout is the base fields, a version byte, the double total, the float min,
			// then the float max. ReadNoEndOfRecord must consume them in exactly this order.
			writer.Write(ValidateVersionForWriting(ref _versionAverage, CurrentVersionValueAverage));
			writer.Write(_total);
			writer.Write(_min);
			writer.Write(_max);
		}

		/// <summary>
		///   Reads a complete instance of this measurement from a stream
		/// </summary>
		/// <param name="reader">reads from an underlying stream</param>
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			// Goes through the private setter so the version byte read from the stream is
			// validated against the current version.
			VersionAverage = reader.ReadByte();
			_total = reader.ReadDouble();
			_min = reader.ReadSingle();
			_max = reader.ReadSingle();
		}

		/// <summary>
		///   Aggregates the measurement
		/// </summary>
		/// <param name="measurement"> </param>
		public override void Aggregate(IMeasurement measurement)
		{
			AggregateLight(measurement);
		}

		/// <summary>
		///   Aggregates the measurement
		/// </summary>
		/// <param name="measurement"> </param>
		public override void AggregateLight(IMeasurement measurement)
		{
			// An empty measurement is skipped entirely, so its zeroed min and max can never
			// overwrite real values.
			if (0 == measurement.Counter)
				return;

			var fam = measurement as FloatAverageMeasurement;
			if (null != fam)
			{
				_total += fam._total;

				// A counter of 0 means this instance holds no data yet. The incoming min is then
				// taken as is, instead of being compared with the placeholder 0 left by Clear.
				if (fam._min < _min || _counter == 0)
					_min = fam._min;

				if (fam._max > _max || _counter == 0)
					_max = fam._max;

				// The base aggregation raises the counter, so it must run after the min and max
				// checks that depend on the counter still being 0 for a first aggregation.
				base.Aggregate(measurement);
			}
			else
			{
				var iAverageMeasurement = measurement as IAverageMeasurement;

				// this is an IAverageMeasurement implementing measurement
				if (null != iAverageMeasurement)
				{
					// Only the total, and min or max where available, are taken from a foreign
					// average measurement.
					_total += iAverageMeasurement.TotalDouble;

					// min/max are tracked only if they are available, clamped to the float range
					var minNullable = iAverageMeasurement.MinNullable;
					var maxNullable = iAverageMeasurement.MaxNullable;

					// handle minimum if possible
					if (minNullable.HasValue)
					{
						// The value is clamped to the float range before the narrowing cast. A
						// double such as -1e40 becomes float.MinValue instead of negative
						// infinity.
						float newMin = (float)Math.Max(float.MinValue, minNullable.Value);

						if (newMin < _min || _counter == 0)
							_min = newMin;
					}

					// handle maximum if possible
					if (maxNullable.HasValue)
					{
						// Same clamping on the upper side: 1e40 becomes float.MaxValue.
						float newMax = (float)Math.Min(float.MaxValue, maxNullable.Value);

						if (newMax > _max || _counter == 0)
							_max = newMax;
					}				

					// Runs after the min and max checks so the "counter is 0" test still sees the
					// state before this aggregation.
					base.Aggregate(measurement);
				}
				else
				{
					// autoresolve in case this wasn't inherited
					GlimpseSimpleMeasurement gsm = measurement as GlimpseSimpleMeasurement;
					if (null != gsm)
					{
						// A simple measurement brings no min or max, so only the total and the
						// counter are merged.
						_total += gsm.Total;
						_counter += gsm.Counter;
					}
				}
			}
		}

		/// <summary>
		///   Aggregates a new double value
		/// </summary>
		/// <param name="amount">aggregate</param>
		public override void Aggregate(double amount)
		{
			// Negative inputs are clamped to 0 and huge ones to float.MaxValue. Example: -5 is
			// added as 0, and 1e300 is added as float.MaxValue.
			float trueAmount = (float)Math.Min(Math.Max(0, amount), float.MaxValue);
			_total += trueAmount;

			if (trueAmount < _min || _counter == 0)
				_min = trueAmount;

			if (trueAmount > _max || _counter == 0)
				_max = trueAmount;

			// The counter is raised last because the min and max checks above treat a counter of 0
			// as the first sample.
			IncrementCounter();
		}

		/// <summary>
		///   Method that allows to clear the object
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			// Min and max go back to 0 as placeholders; the counter of 0 makes the next
			// aggregation replace them.
			_total = 0;
			_min = 0;
			_max = 0;
		}

		/// <summary>
		///   Clones the current object
		/// </summary>
		/// <returns>a clone of the current object</returns>
		public override object Clone()
		{
			return new FloatAverageMeasurement(this);
		}

		/// <summary>
		///   Compare for equality
		/// </summary>
		/// <param name="other"> </param>
		/// <returns> </returns>
		public bool Equals(FloatAverageMeasurement other)
		{
			// Uses exact float and double comparisons, so values from different aggregation orders
			// may not compare equal.
			bool ret = base.Equals(other) &&
			           _versionAverage.Equals(other._versionAverage)
			           && _max.Equals(other._max)
			           && _min.Equals(other._min)
			           && _total.Equals(other._total);
			return ret;
		}

		/// <summary>
		///   Method that allows to randomize the data for a give set of parameters
		/// </summary>
		/// <param name="parameters">the dictionary defines the range of random values</param>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Clearing first ensures that, when the random counter is 0, no values from the
			// previous state remain.
			Clear();
			base.Randomize(parameters);
			VersionAverage = RandomizeUtility.RandomByte(parameters, RandomizeVersionAverage);

			// Values are only generated when there is data. The min range of 0 to 250 lies below
			// the max range of 500 to 5000, so min never exceeds max.
			if (0 < _counter)
			{
				_max = RandomizeUtility.RandomFloat(parameters, RandomizeMax);
				_min = RandomizeUtility.RandomFloat(parameters, RandomizeMin);
				_total = RandomizeUtility.RandomDouble(parameters, RandomizeTotal);
			}
		}
	}
}
