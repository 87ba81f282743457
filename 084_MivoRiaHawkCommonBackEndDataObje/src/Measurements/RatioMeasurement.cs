using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.IO;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary> Specialized Measurement with Numerator and Denominator </summary>
	[Serializable]
	public class RatioMeasurement :	Measurement, IAverageMeasurement, IEquatable<RatioMeasurement>, IRatioMeasurement
	{
		/// <summary> Versioning support for data compatibility </summary>
		public const byte CurrentVersionValueRatio = 1;
		public const string ClassName = "RatioMeasurement";

		/// <summary>Random Generator Parameter: Version </summary>
		public const string RandomizeVersionRatioKey = "RatioMeasurement.Version";

		/// <summary>Random Generator Parameter: Denominator </summary>
		public const string RandomizeDenominatorKey = "RatioMeasurement.Denominator";

		/// <summary>Random Generator Parameter: Numerator </summary>
		public const string RandomizeNumeratorKey = "RatioMeasurement.Numerator";

		#region Data Members (Private)

		// Random Generator Parameters
		private static readonly RandomizeParameter RandomizeVersionRatio = new RandomizeParameter(RandomizeVersionRatioKey, new long[]{CurrentVersionValueRatio});
		private static readonly RandomizeParameter RandomizeDenominator = new RandomizeParameter(RandomizeDenominatorKey, 500L, 1000L);
		private static readonly RandomizeParameter RandomizeNumerator = new RandomizeParameter(RandomizeNumeratorKey, 1L, 1000L);

		private long _denominator;
		private long _numerator;

		/// <summary> Stores and gets value for serialisation version. By default, the data is of the current version </summary>
		private byte _versionRatio = CurrentVersionValueRatio;

		#endregion


		#region Constructors

		public RatioMeasurement ()
		{}

		/// <summary> Parametric Constructor </summary>
		public RatioMeasurement (long numerator, long denominator)
		{
			_numerator = numerator;
			_denominator = denominator;
		}

		/// <summary> Copy Constructor </summary>
		public RatioMeasurement (RatioMeasurement copyFrom) : base(copyFrom)
		{
			_versionRatio = copyFrom._versionRatio;
			_numerator = copyFrom._numerator;
			_denominator = copyFrom._denominator;
		}

		#endregion


		public static IDictionary<string, RandomizeParameter> GetVersionParameters (byte version,IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> parametersPartial = Measurement.GetVersionParameters(version, parameters);
			return RandomizeUtility.GetVersionParameters(version, parametersPartial, CurrentVersionValueRatio, RandomizeVersionRatioKey);
		}


		#region INetSerializable Interface


		/// <summary> Write to the binary stream, but do not write an end-of-record indicator </summary>
		public override void WriteNoEndOfRecord (BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

			// The version byte is written before the fields it describes, after the base record,
			// so a reader sees the base data, then this version, then numerator and denominator;
			// ReadNoEndOfRecord must keep the same order.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionRatio, CurrentVersionValueRatio));
			writer.Write(_numerator);
			writer.Write(_denominator);
		}


		/// <summary> Read from the binary stream, but do not check for end-of-record indicator </summary>
		public override void ReadNoEndOfRecord (BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

			// Assigning through the property validates the version read against the current one
			// before the two values are read.
			VersionRatio= reader.ReadByte();
			_numerator = reader.ReadInt64();
			_denominator= reader.ReadInt64();
		}


		#endregion


		#region Methods

		/// <summary> Aggregate the specified amount with the existing measurement </summary>
		/// <param name="amount"> The amount to add to the measurement </param>
		public override void Aggregate (double amount)
		{
			// The double is truncated toward zero before adding, so 2.9 adds 2 and -2.9 adds -2;
			// each call still counts one sample in the denominator.
			_numerator += ((long)amount);
			_denominator++;
		}


		/// <summary> Aggregate the specified amount with the existing measurement </summary>
		/// <param name="amount"> The amount to add to the measurement </param>
		public override void Aggregate (long amount)
		{
			_numerator += amount;
			_denominator++;
		}


		/// <summary> Aggregate the specified statistic with the existing measurement </summary>
		/// <param name="measurement"> The measurement to be included </param>
		public override void Aggregate(IMeasurement measurement)
		{
			// Integer ratios are tried first and return early, so a measurement matching both
			// interfaces is only added once.
			IRatioMeasurement m = measurement as IRatioMeasurement;
			if (null != m)
			{
				_numerator += m.Numerator;
				_denominator += m.Denominator;
				return;
			}

			IRatioMeasurementDouble m2 = measurement as IRatioMeasurementDouble;
			if (null != m2)
			{
				// Double ratios are truncated toward zero here, so fractional parts are lost; any
				// other measurement type is ignored without error.
				_numerator += ((long)m2.Numerator);
				_denominator += ((long)m2.Denominator);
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
			return new RatioMeasurement(this);
		}


		/// <summary> Returns a value indicating whether the specified object is equal to the current one </summary>
		public bool Equals (RatioMeasurement other)
		{
			// Only the version, numerator and denominator are compared; base Measurement state is
			// not part of this equality, and a null argument throws.
			var equal = _versionRatio.Equals(other._versionRatio)
						&& _numerator.Equals(other._numerator)
						&& _denominator.Equals(other._denominator);
			return equal;
		}


		/// <summary> Randomize properties from the specified parameters </summary>
		public override void Randomize (IDictionary<string,RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			VersionRatio = RandomizeUtility.RandomByte(parameters, RandomizeVersionRatio);
			// The numerator and denominator are drawn from parameters supplied under these keys,
			// falling back to the class defaults of 1 to 1000 and 500 to 1000.
			_numerator = RandomizeUtility.RandomUInt(RandomizeUtility.TryGetValue(RandomizeNumeratorKey, parameters, RandomizeNumerator));
			_denominator = RandomizeUtility.RandomUInt(RandomizeUtility.TryGetValue(RandomizeDenominatorKey, parameters, RandomizeDenominator));
		}


		/// <summary> Aggregates the specified values with the existing ones </summary>
		public void Aggregate(long numerator, long denominator)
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
				// A zero or negative denominator yields 0.0 rather than dividing, unlike
				// CounterNullable which yields null for the same case.
				return  0 < _denominator ? ((double)_numerator) / ((double)_denominator) : 0.0;
			}
		}


		public long Denominator
		{
			get { return _denominator; }
			set	{ _denominator = value; }
		}


		public long Numerator
		{
			get { return _numerator; }
			set	{ _numerator = value; }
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

		public byte VersionRatio
		{
			get { return _versionRatio; }
			private set	{ _versionRatio = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueRatio); }
		}


		public override double? CounterNullable
		{
			// Null when the denominator is zero or negative, e.g. 3 over 4 gives 0.75 but 3 over 0
			// gives null.
			get
			{ return 0 >= _denominator ? (double?)null : (double)_numerator / (double)_denominator; }
		}


		#endregion

		#region IMeasurement

		/// <summary>
		/// Totals report only the numerator; the denominator is not part of any total.
		/// </summary>
		public override double TotalDouble {get { return _numerator; }}
		public override long TotalLong {get { return _numerator; }}
		public override double? TotalDoubleNullable { get { return (double) _numerator; } }

		/// <summary>Measurement is of ratio type and it can only be aggregated.</summary>
		public override MeasurementClassType MeasurementClass {get { return MeasurementClassType.Ratio; }}

		#endregion

	}
}
