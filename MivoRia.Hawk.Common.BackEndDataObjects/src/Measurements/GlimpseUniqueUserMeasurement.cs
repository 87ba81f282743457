/*
 * Estimates a count of distinct users from a HyperLogLog sketch and scales that estimate by an
 * average sample rate kept beside it. Merging combines the sketches and adds up the sample-rate
 * counters and totals, so the rate average covers every contribution. In practice the count cannot
 * be changed directly: its setters do nothing and the increment methods throw. Write and Read
 * handle the rate counter, the rate total and the sketch in that order, then the end marker.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	[Serializable]
	public class GlimpseUniqueUserMeasurement : BaseVersionedData, IMeasurement, IEquatable<GlimpseUniqueUserMeasurement>
	{
		#region Constants

		public const byte CurrentVersionValue = 1;

		public const string ClassName = "GlimpseUniqueUserMeasurement";

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("GlimpseUniqueUserMeasurement.Version", CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeSampleRateCounter = new RandomizeParameter("GlimpseUniqueUserMeasurement.SampleRateCounter", (long)1, (long)1000000);
		private static readonly RandomizeParameter RandomizeSampleRateTotal = new RandomizeParameter("GlimpseUniqueUserMeasurement.SampleRateTotal", (long)1, (long)50000);

		public const string RandomizeVersionKey = "GlimpseUniqueUserMeasurement.Version";
		public const string RandomizeSampleRateCounterKey = "GlimpseUniqueUserMeasurement.SampleRateCounter";
		public const string RandomizeSampleRateTotalKey = "GlimpseUniqueUserMeasurement.SampleRateTotal";

		#endregion
		#region Fields and Properties

		/// <summary>
		/// May be null. It is set by a constructor, a merge, the property or Randomize, and while
		/// it is null CounterNullable reports null.
		/// </summary>
		private HyperLogLog _hyperLogLog;
		public HyperLogLog HyperLogLogObject 
		{ 
			get 
			{ 
				return _hyperLogLog; 
			} 
			set 
			{ 
				_hyperLogLog = value; 
			} 
		}

		private long _sampleRateCounter;

		/// <summary>
		/// Example: a rate total of 2.0 over a counter of 4 gives 0.5. With no counted rates the
		/// result is 0.0, which CounterNullable treats as no scaling.
		/// </summary>
		public double SampleRateAverage
		{
			get
			{
				double sampleRateAverage = 0.0;
				if (_sampleRateCounter > 0)
				{
					sampleRateAverage = _sampleRateTotal / _sampleRateCounter;
				}

				return sampleRateAverage;
			}
		}

		public long SampleRateCounter
		{
			get 
			{ 
				return _sampleRateCounter; 
			} 
			set 
			{ 
				_sampleRateCounter = value; 
			} 
		}

		private double _sampleRateTotal;
		public double SampleRateTotal 
		{ 
			get 
			{ 
				return _sampleRateTotal; 
			} 
			set 
			{ 
				_sampleRateTotal = value; 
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

		/// <summary>
		/// Truncates the scaled estimate, and gives 0 when there is no sketch. Assignments are
		/// ignored because the count always comes from the sketch.
		/// </summary>
		public long Counter
		{
			get
			{
				return (long)CounterNullable.GetValueOrDefault();
			}
			set
			{
			}
		}

		public double CounterDouble
		{
			get
			{
				return Counter;
			}
			set {}
		}

		/// <summary>
		/// Example: an estimate of 200 with an average rate of 0.5 gives 400. A rate that is zero
		/// or above 1 leaves the estimate unscaled, and an estimate of 0 is returned as 0.
		/// </summary>
		public double? CounterNullable
		{
			get
			{
				double? counter = null;

				if (_hyperLogLog != null)
				{
					counter = _hyperLogLog.EstimatedCount();

					if (counter > 0.0)
					{
						double sampledRateAverage = SampleRateAverage;

						if ((sampledRateAverage > 0.0) && (sampledRateAverage <= 1.0))
						{
							counter /= sampledRateAverage;
						}
					}
				}

				return counter;
			}
		}

		public MeasurementClassType MeasurementClass
		{
			get 
			{
				return MeasurementClassType.GlimpseUniqueUser;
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
		#region Construction / Destruction

		public GlimpseUniqueUserMeasurement()
		{
		}
		/// <summary>
		/// A null sketch leaves the field null. Otherwise a new HyperLogLog is built from the given
		/// one, and later merges act on that new instance.
		/// </summary>
		public GlimpseUniqueUserMeasurement(HyperLogLog hyperLogLog, long sampleRateCounter, double sampleRateTotal)
		{
			if (hyperLogLog != null)
			{
				_hyperLogLog = new HyperLogLog(hyperLogLog);
			}

			_sampleRateCounter = sampleRateCounter;
			_sampleRateTotal = sampleRateTotal;
		}
		public GlimpseUniqueUserMeasurement(GlimpseUniqueUserMeasurement copyFrom)
			: base(copyFrom)
		{
			if (copyFrom._hyperLogLog != null)
			{
				_hyperLogLog = new HyperLogLog(copyFrom._hyperLogLog);
			}

			_sampleRateCounter = copyFrom._sampleRateCounter;
			_sampleRateTotal = copyFrom._sampleRateTotal;
		}

		#endregion
		#region Version Parameters

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		#endregion
		#region Read / Write

		/// <summary>
		/// The order must match Read: the rate counter in counter encoding, the rate total as a raw
		/// double, the sketch object, then the end marker.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			BinaryFileUtility.WriteCounter(writer, _sampleRateCounter);
			writer.Write(_sampleRateTotal);
			BinaryFileUtility.WriteObject(writer, _hyperLogLog);
			BinaryFileUtility.WriteEndOfRecord(writer);
		}
		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			_sampleRateCounter = BinaryFileUtility.ReadCounter(reader);
			_sampleRateTotal = reader.ReadDouble();

			BinaryFileUtility.ReadObject(reader, ref _hyperLogLog);
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		#endregion
		#region IMeasurement Methods

		/// <summary>
		/// Other measurement types are ignored.
		/// </summary>
		public void Aggregate(IMeasurement measurement)
		{
			GlimpseUniqueUserMeasurement glimpseUniqueUserMeasurement = measurement as GlimpseUniqueUserMeasurement;
			if (glimpseUniqueUserMeasurement != null)
			{
				Aggregate(glimpseUniqueUserMeasurement._hyperLogLog, glimpseUniqueUserMeasurement._sampleRateCounter, glimpseUniqueUserMeasurement._sampleRateTotal);
			}
		}
		public void AggregateLight(IMeasurement measurement)
		{
			this.Aggregate(measurement);
		}

		/// <summary>
		/// Needs a sketch to be in place already; the value is cast to uint before it is merged.
		/// </summary>
		public void Aggregate(double value)
		{
			_hyperLogLog.Merge((uint)value);
		}
		public void Aggregate(long value)
		{
			_hyperLogLog.Merge((uint)value);
		}

		/// <summary>
		/// Throws because the count is derived from the sketch and cannot be stepped.
		/// </summary>
		public void IncrementCounter(long incr = 1L)
		{
			throw new InvalidOperationException("This method is only defined for 'IMeasurement' compliance.");
		}

		public void DecrementCounter()
		{
			throw new InvalidOperationException("This method is only defined for 'IMeasurement' compliance.");
		}

		/// <summary>
		/// Keeps the sketch instance and clears it, so later Aggregate(long) calls still have a
		/// sketch to merge into.
		/// </summary>
		public void Clear()
		{
			if (_hyperLogLog != null)
			{
				_hyperLogLog.Clear();
			}
			_sampleRateCounter = 0;
			_sampleRateTotal = 0.0;
		}
		#endregion
		#region ICloneable Methods

		public object Clone()
		{
			return new GlimpseUniqueUserMeasurement(this);
		}

		#endregion
		#region IEquatable<T> Methods

		public bool Equals(GlimpseUniqueUserMeasurement other)
		{
            var equals = base.Equals(other) &&
                         _sampleRateCounter.Equals(other._sampleRateCounter) &&
                         _sampleRateTotal.Equals(other._sampleRateTotal) &&
                         ObjectUtility.Equals(_hyperLogLog, other._hyperLogLog);

			return equals;
		}

		#endregion
		#region IRandomize Methods

		/// <summary>
		/// Unlike the simple measurement, no Clear runs first; each field is replaced directly.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _hyperLogLog = RandomizeUtility.RandomizeObject<HyperLogLog>(parameters);
			_sampleRateCounter = RandomizeUtility.RandomLong(parameters, RandomizeSampleRateCounter);
			_sampleRateTotal = RandomizeUtility.RandomDouble(parameters, RandomizeSampleRateTotal);
		}

		#endregion
		#region Core Methods

		/// <summary>
		/// A null sketch contributes nothing, and its sample-rate values are dropped with it, so
		/// the rate average reflects only inputs that had a sketch. When this object has no sketch
		/// yet, a new one is built from the input instead of merging into it.
		/// </summary>
		public void Aggregate(HyperLogLog hyperLogLog, long sampleRateCounter, double sampleRateTotal)
		{
			if (hyperLogLog != null)
			{
				if (_hyperLogLog != null)
				{
					_hyperLogLog.Merge(hyperLogLog);
				}
				else
				{
					_hyperLogLog = new HyperLogLog(hyperLogLog);
				}
				_sampleRateCounter += sampleRateCounter;
				_sampleRateTotal += sampleRateTotal;
			}
		}
		#endregion
	}
}
