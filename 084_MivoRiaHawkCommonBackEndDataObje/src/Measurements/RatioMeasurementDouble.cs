using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.IO;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary> Specialized Measurement with Numerator and Denominator </summary>
	[System.Serializable]
	public class RatioMeasurementDouble :	Measurement,
														IAverageMeasurement,
														System.IEquatable<RatioMeasurementDouble>,
														IRatioMeasurementDouble
	{
		/// <summary> Versioning support for data compatibility </summary>
		public const byte CurrentVersionValuePct = 1;
		public const string ClassName = "RatioMeasurementDouble";

		/// <summary>Random Generator Parameter: Version </summary>
		public const string RandomizeVersionPctKey = "RatioMeasurementDouble.Version";

		/// <summary>Random Generator Parameter: Denominator </summary>
		public const string RandomizeDenominatorKey = "RatioMeasurementDouble.Denominator";

		/// <summary>Random Generator Parameter: Numerator </summary>
		public const string RandomizeNumeratorKey = "RatioMeasurementDouble.Numerator";


		#region Data Members (Private)

		// Random Generator Parameters
		private static readonly RandomizeParameter RandomizeVersionPct = new RandomizeParameter(RandomizeVersionPctKey, new long[]{CurrentVersionValuePct});
		private static readonly RandomizeParameter RandomizeDenominator = new RandomizeParameter(RandomizeDenominatorKey, 500L, 1000L);
		private static readonly RandomizeParameter RandomizeNumerator = new RandomizeParameter(RandomizeNumeratorKey, 1L, 1000L);

		
		private double _denominator;
		private double _numerator;

		/// <summary> Stores and gets value for serialisation version. By default, the data is of the current version </summary>
		private byte _versionPct = CurrentVersionValuePct;

		#endregion


		#region Constructors

		public RatioMeasurementDouble ()
		{}


		/// <summary> Parametric Constructor </summary>
		public RatioMeasurementDouble (double numerator, double denominator)
		{
			_numerator = numerator;
			_denominator = denominator;
		}


		/// <summary> Copy Constructor </summary>
		public RatioMeasurementDouble (RatioMeasurementDouble copyFrom) : base(copyFrom)
		{
			_versionPct = copyFrom._versionPct;
			_numerator = copyFrom._numerator;
			_denominator = copyFrom._denominator;
		}

		#endregion


		public static IDictionary<string, RandomizeParameter> GetVersionParameters (byte version,IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> parametersPartial = Measurement.GetVersionParameters(version, parameters);
			return RandomizeUtility.GetVersionParameters(version, parametersPartial, CurrentVersionValuePct, RandomizeVersionPctKey);
		}


		#region INetSerializable Interface


		/// <summary> Write to the binary stream, but do not write an end-of-record indicator </summary>
		public override void WriteNoEndOfRecord (BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

			// The version byte sits between the base record and the two doubles; the read below
			// must follow the same order.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionPct, CurrentVersionValuePct));
			writer.Write(_numerator);
			writer.Write(_denominator);
		}


		/// <summary> Read from the binary stream, but do not check for end-of-record indicator </summary>
		public override void ReadNoEndOfRecord (BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

			VersionPct= reader.ReadByte();
			_numerator = reader.ReadDouble();
			_denominator= reader.ReadDouble();
		}


		#endregion


		#region Methods


		/// <summary> Aggregate the specified statistic with the existing measurement </summary>
		/// <param name="measurement"> The measurement to be included </param>
		public override void Aggregate(IMeasurement measurement)
		{
			// Double ratios are tried first and return early, so a measurement matching both
			// interfaces is only added once; integer values widen to double without loss of
			// meaning, and other types are ignored.
			IRatioMeasurementDouble mDouble = measurement as IRatioMeasurementDouble;
			if (null != mDouble)
			{
				_numerator += mDouble.Numerator;
				_denominator += mDouble.Denominator;
				return;
			}

			IRatioMeasurement m = measurement as IRatioMeasurement;
			if (null != m)
			{
				_numerator += m.Numerator;
				_denominator += m.Denominator;
			}
		}


		public override void Clear ()
		{
			_numerator = 0;
			_denominator= 0;
		}


		/// <summary> Creates a deep copy of another instance </summary>
		public override object Clone ()
		{
			return new RatioMeasurementDouble(this);
		}


		/// <summary> Returns a value indicating whether the specified object is equal to the current one </summary>
		public bool Equals (RatioMeasurementDouble other)
		{
			// Compares doubles exactly, so values reached by different summation orders can
			// differ; base Measurement state is not compared.
			var equal = _versionPct.Equals(other._versionPct)
						&& _numerator.Equals(other._numerator)
						&& _denominator.Equals(other._denominator);
			return equal;
		}


		/// <summary> Randomize properties from the specified parameters </summary>
		public override void Randomize (IDictionary<string,RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			VersionPct = RandomizeUtility.RandomByte(parameters, RandomizeVersionPct);
			// Unlike the integer class, values are drawn as doubles from the numerator and
			// denominator ranges.
			_numerator = RandomizeUtility.RandomDouble(RandomizeUtility.TryGetValue(RandomizeNumeratorKey, parameters, RandomizeNumerator));
			_denominator = RandomizeUtility.RandomDouble(RandomizeUtility.TryGetValue(RandomizeDenominatorKey, parameters, RandomizeDenominator));
		}


		/// <summary> Aggregates the specified values with the existing ones </summary>
		public void Aggregate(double numerator, double denominator)
		{
			_numerator += numerator;
			_denominator += denominator;
		}


		#endregion


		#region Data Member Accessors

		public double Ratio
		{
			get
			{
				// A denominator that is zero, negative or NaN yields 0.0, while CounterNullable
				// yields null for the same case.
				return  0.0d < _denominator ? _numerator / _denominator : 0.0;
			}
		}


		public double Denominator
		{
			get { return _denominator; }
		}


		public double Numerator
		{
			get { return _numerator; }
		}


		#endregion


		#region IRatioMeasurement Implementation

		/// <summary> Get the ratio value as the average</summary>
		public double? AverageNullable
		{
			get { return RatioNullable; }
		}


		public double? MaxNullable
		{
			get { return null; }
		}


		public double? MinNullable
		{
			get { return null; }
		}


		public double? WeightedAverageNullable
		{
			get { return RatioNullable; }
		}


		#endregion


		#region Accessor by IRatioMeasurement

		public double? RatioNullable
		{
			get 
			{ return CounterNullable; }
		}


		#endregion


		#region IMeasurementCounter Interface

		public byte VersionPct
		{
			get { return _versionPct; }
			private set	{ _versionPct = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValuePct); }
		}

		/// <summary> Derived counter ratio value (as double, not rounded) </summary>
		public override double? CounterNullable
		{
			get
			{ return 0.0d < _denominator ? _numerator / _denominator : (double?)null; }
		}

		#endregion


		#region IMeasurement

		public override double TotalDouble{get { return (double)_numerator; }}
		/// <summary>
		/// The cast truncates toward zero, so a numerator of 7.9 reports a long total of 7.
		/// </summary>
		public override long TotalLong {get { return (long) _numerator; }}
		public override double? TotalDoubleNullable { get { return (double) _numerator; } }

		/// <summary>Measurement is of ratio type and it can only be aggregated.</summary>
		public override MeasurementClassType MeasurementClass {get { return MeasurementClassType.RatioDouble; }}

		#endregion
	}


}
