using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.IO;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	// <summary> Specialized Measurement with Numerator and Sampled Denominator (for public writing) </summary>
	[Serializable]
	public class RatioSampledMeasurement : RatioMeasurement, IEquatable<RatioSampledMeasurement>, IMeasurementSampled
	{
		/// <summary> Versioning support for data compatibility </summary>
		public const byte CurrentVersionValueSampledRatio = 1;
		public const string ClassName = "PercentageMeasurement";

		/// <summary>Random Generator Parameter: Version </summary>
		public const string RandomizeVersionSampledRatioKey = "PercentageMeasurement.Version";

	  /// <summary>Random Generator Parameter: Sampled Denominator </summary>
		public const string RandomizeSampledDenominatorKey = "PercentageMeasurement.SampledDenominator";

		/// <summary>Random Generator Parameter: Sampled Numerator </summary>
		public const string RandomizeSampledNumeratorKey = "PercentageMeasurement.SampledNumerator";

		/// <summary>Random Generator Parameter: Numerator Squared </summary>
		public const string RandomizeNumeratorSquaredKey = "PercentageMeasurement.NumeratorSquared";


		#region Data Members (Private)

		// Random Generator Parameters
		private static readonly RandomizeParameter RandomizeVersionSampledRatio = new RandomizeParameter(RandomizeVersionSampledRatioKey, new long[]{CurrentVersionValueSampledRatio});
		private static readonly RandomizeParameter RandomizeSampledDenominator = new RandomizeParameter(RandomizeSampledDenominatorKey, 500L, 1000L);
		private static readonly RandomizeParameter RandomizeSampledNumerator = new RandomizeParameter(RandomizeSampledNumeratorKey, 1L, 1000L);
		private static readonly RandomizeParameter RandomizeNumeratorSquared = new RandomizeParameter(RandomizeNumeratorSquaredKey, 1L, 1000L);

		private double _sampledDenominator;
		private double _sampledNumerator;
		private double _numeratorSquared;
		private byte _versionSampledPct  = CurrentVersionValueSampledRatio;

		private bool _isPercentage;

		#endregion


		#region Constructors

		public RatioSampledMeasurement ()
		{}


		/// <summary> Parametric Constructor </summary>
		public RatioSampledMeasurement (bool isPercentage)
		{
			_isPercentage = isPercentage;
		}


		/// <summary> Copy Constructor </summary>
		public RatioSampledMeasurement (RatioSampledMeasurement copyFrom) : base(copyFrom)
		{
			_versionSampledPct = copyFrom._versionSampledPct;
			_sampledNumerator = copyFrom._sampledNumerator;
			_sampledDenominator = copyFrom._sampledDenominator;
			_numeratorSquared = copyFrom._numeratorSquared;
			_isPercentage = copyFrom._isPercentage;
		}

		#endregion


		public new static IDictionary<string, RandomizeParameter> GetVersionParameters (byte version,IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> parametersPartial = PercentageMeasurement.GetVersionParameters(version, parameters);
			return RandomizeUtility.GetVersionParameters(version, parametersPartial, CurrentVersionValueSampledRatio, RandomizeVersionSampledRatioKey);
		}


		#region INetSerializable Interface


		/// <summary> Write to the binary stream, but do not write an end-of-record indicator </summary>
		public override void WriteNoEndOfRecord (BinaryWriter writer)
		{
			// The base record, holding numerator and denominator, comes first, then this version
			// byte and the three sampled doubles; the read below must match this order.
			base.WriteNoEndOfRecord(writer);

			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSampledPct, CurrentVersionValueSampledRatio));
			writer.Write(_sampledNumerator);
			writer.Write(_sampledDenominator);
			writer.Write(_numeratorSquared);
		}


		/// <summary> Read from the binary stream, but do not check for end-of-record indicator </summary>
		public override void ReadNoEndOfRecord (BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

			VersionSampledPct	= reader.ReadByte();
			_sampledNumerator	= reader.ReadDouble();
			_sampledDenominator	= reader.ReadDouble();
			_numeratorSquared	= reader.ReadDouble();
		}


		#endregion


		#region Methods


		// <summary> Aggregate the specified statistic with the existing measurement </summary>
		// <param name="measurement"> The measurement to be included </param>
		public override void Aggregate(IMeasurement measurement)
		{
			RatioSampledMeasurement m = measurement as RatioSampledMeasurement;
			if (null != m)
			{
				// Only another sampled measurement is aggregated; a plain ratio passed in is
				// ignored entirely, not even its numerator and denominator are added.
				base.Aggregate(measurement);
				_sampledNumerator += m._sampledNumerator;
				_sampledDenominator += m._sampledDenominator;
				_numeratorSquared += m._numeratorSquared;
			}
		}


		// <summary> Aggregate the specified amount with the existing measurement </summary>
		// <param name="amount"> The amount to add to the measurement </param>
		public override void Aggregate(long amount)
		{
			Aggregate(amount, 1);
		}


		// <summary> Aggregate the specified amount and counter weight with the existing measurement </summary>
		// <param name="amount"> The amount to add to the measurement </param>
		public void Aggregate(double amount, double samplingMultiplier)
		{
			// The base call truncates the amount and counts one sample; the sampled numerator
			// grows only when the amount is exactly 1.0, so this treats amounts as hits or misses.
			base.Aggregate(amount);

			// With amount 1 and multiplier 5, sampled numerator and denominator both grow by 5;
			// with amount 0 only the denominator grows by 5.
			if (1.0 == amount)
				_sampledNumerator += samplingMultiplier;
			_sampledDenominator += samplingMultiplier;
			_numeratorSquared += amount * amount;
		}


		// <summary> Aggregate the specified amount with the existing measurement </summary>
		// <param name="amount"> The amount to add to the measurement </param>
		public override void Aggregate(double amount)
		{
			Aggregate(amount, 1);
		}


		// ReSharper disable RedundantNameQualifier
		/// <summary> Increment the counter </summary>
		/// <param name="samplingMultiplier"> (floating point) sampling multiplier </param>
		public void IncrementCounter(double samplingMultiplier, long incr)
		{
			IncrementCounter(incr);
			// The sampled denominator grows by multiplier times increment, e.g. 2.5 and 4 add 10.
			_sampledDenominator += (samplingMultiplier * incr);
		}
		// ReSharper restore RedundantNameQualifier

		/// <summary> Decrement the counter </summary>
		/// <param name="samplingMultiplier"> (floating point) sampling multiplier </param>
		public void DecrementCounter(double samplingMultiplier)
		{
			DecrementCounter();
			_sampledDenominator -= samplingMultiplier;
		}


		/// <summary> Create the average metric </summary>
		public SampledData GetAverageMetric(bool roundToInteger = true)
		{
			return null; // NOTE: no average for Percent and Ratio
		}


		/// <summary> Create the counter (numerator/counter) metric </summary>
		public SampledData GetCounterMetric(bool roundToInteger = true)
		{
			// Returns null only when both sampled values are zero or negative, so a sample with
			// hits and no denominator still produces a metric.
			if (0.0 >= _sampledNumerator && 0.0 >= _sampledDenominator)
				return null;

			return _isPercentage
				    ? new SampledData(SampledPercentage, Percentage, SampledPercentageStandardError, roundToInteger)
				    : new SampledData(SampledRatio, Ratio, SampledRatioStandardError, roundToInteger);
		}


		/// <summary> Create the total metric </summary>
		public SampledData GetTotalMetric(bool roundToInteger = true)
		{
			return null; // NOTE: no total for Percent and Ratio
		}


		public override void Clear ()
		{
			base.Clear();

			_sampledDenominator = 0;
			_sampledNumerator = 0;
			_numeratorSquared = 0;
		}


		/// <summary> Creates a deep copy of another instance </summary>
		public override object Clone()
		{
			return new RatioSampledMeasurement(this);
		}


		/// <summary> Returns a value indicating whether the specified object is equal to the current one </summary>
		public bool Equals(RatioSampledMeasurement other)
		{
			var equal =    base.Equals(other)
						&& _versionSampledPct.Equals(other._versionSampledPct)
						&& _sampledNumerator.Equals(other._sampledNumerator)
						&& _sampledDenominator.Equals(other._sampledDenominator)
						&& _numeratorSquared.Equals(other._numeratorSquared);
			return equal;
		}


		/// <summary> Randomize properties from the specified parameters </summary>
		public override void Randomize(IDictionary<string,RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			VersionSampledPct = RandomizeUtility.RandomByte(parameters, RandomizeVersionSampledRatio);
			_sampledNumerator = RandomizeUtility.RandomDouble(parameters, RandomizeSampledNumerator);
			_sampledDenominator = RandomizeUtility.RandomDouble(parameters, RandomizeSampledDenominator);
			// The squared numerator is drawn as an integer in the 1 to 1000 range and is not tied
			// to the drawn numerator.
			_numeratorSquared = RandomizeUtility.RandomInt(parameters, RandomizeNumeratorSquared);

			// Clamping keeps the sampled numerator non-negative and the sampled denominator at
			// least as large as it, so the sampled ratio stays within 0 to 1.
			_sampledNumerator = Math.Max(0.0, _sampledNumerator);
			_sampledDenominator = Math.Max(_sampledNumerator, _sampledDenominator);
		}


		/// <summary> Aggregates the specified values with the existing ones </summary>
		public void Aggregate(long numerator, long denominator, double samplingMultiplier)
		{
			base.Aggregate(numerator, denominator);
			// Sampled values scale by the multiplier, e.g. 3 over 10 with multiplier 2 adds 6 and
			// 20; the squared term uses the unscaled numerator, computed in long arithmetic.
			_sampledNumerator += numerator * samplingMultiplier;
			_sampledDenominator += denominator * samplingMultiplier;
			_numeratorSquared += numerator * numerator;
		}


		#endregion


		#region Data Member Accessors

		public double Percentage
		{
			get
			{
				// Percentage from the unsampled numerator and denominator, passing 3 to the
				// helper.
				return MathUtility.GetPercentage(Numerator, Denominator, 3);
			}
		}


		public double SampledDenominator
		{
			get { return _sampledDenominator; }
			set	{ _sampledDenominator = value; }
		}


		public double SampledNumerator
		{
			get { return _sampledNumerator; }
			set	{ _sampledNumerator = value; }
		}


		public double SampledPercentage
		{
			get
			{
				return MathUtility.GetPercentage(_sampledNumerator, _sampledDenominator, 3);
			}
		}


		public double SampledRatio
		{
			get
			{
				// Zero or negative sampled denominator yields 0.0 instead of dividing.
				return 0 < _sampledDenominator ? _sampledNumerator / _sampledDenominator : 0.0;
			}
		}


		/// <summary> 
		/// http://www.stata.com/help.cgi?standse
		///	http://www.stata.com/manuals13/svysvy.pdf#Sampling%20error%20standard%20errors
		/// http://support.sas.com/documentation/cdl/en/statug/65328/HTML/default/statug_surveyfreq_a0000000282.htm	: see page 2412
		/// http://support.sas.com/rnd/app/papers/SurveyFrequency.pdf
		/// http://v8doc.sas.com/sashtml/stat/chap40/sect16.htm
		/// </summary>
		public double SampledPercentageStandardError
		{
			get { return 100.0 * SampledRatioStandardError; }
		}

		/// <summary> 
		/// http://support.sas.com/documentation/cdl/en/statug/65328/HTML/default/statug_stdrate_details01.htm
		/// <para> http://support.sas.com/documentation/cdl/en/statug/65328/HTML/default/statug_surveyfreq_a0000000282.htm</para>
		/// <para> http://support.sas.com/rnd/app/papers/SurveyFrequency.pdf </para>
		/// <para> http://v8doc.sas.com/sashtml/stat/chap40/sect16.htm</para>
		/// <para> http://www.amstat.org/sections/srms/proceedings/papers/1994_091.pdf  </para>
		/// <para> http://www.analyticpress.in/examples/MyExamp6.php?lang=SAS&amp;pkg=stdrate&amp;proc=std_adj_rates  (for Rate to check valid results of formulas to double check the implementation)   </para>
		/// <para> http://www.cdc.gov/nchs/data/nhsr/nhsr010.pdf  (for Rate to double check implementation)   </para>
		/// </summary>
		public double SampledRatioStandardError
		{
			get
			{
				// With one sample or none, the divisor counter minus one would be zero or
				// negative, so no error is reported.
				if (_counter <= 1)
					return 0.0;

				double x = _sampledDenominator;
				double y = Denominator;
				// Sample variance around the ratio: sum of squares minus denominator times ratio
				// squared, over counter minus one; e.g. squares 10, denominator 10, ratio 0.5,
				// counter 10 gives (10 - 2.5) / 9.
				double ssq = (_numeratorSquared - y * Math.Pow(Ratio, 2)) / (_counter - 1);
				// Scales the variance by (x - y) / (x y), with x the sampled and y the unsampled
				// denominator; when they are equal the error is zero.
				return Math.Sqrt((ssq * (x - y)) / (x * y));
			}
		}


		#endregion


		#region IMeasurementSampled Members

		public byte VersionSampledPct
		{
			get { return _versionSampledPct; }
			private set { _versionSampledPct = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSampledRatio); }
		}

		/// <summary>
		/// The class type depends on the flag set at construction or copy; the flag is not written
		/// to or read from the binary record.
		/// </summary>
		public override MeasurementClassType MeasurementClass { get { return _isPercentage ? MeasurementClassType.PercentageSampled : MeasurementClassType.RatioSampled; } }

		#endregion

	}
}
