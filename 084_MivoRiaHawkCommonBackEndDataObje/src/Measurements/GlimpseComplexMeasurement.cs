using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.NetCore.Hawk.CommandInterface.Query;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	///   Complex measurement class, keeping statistics such as median, percentiles and standard deviation.
	/// </summary>
	[Serializable]
	public class GlimpseComplexMeasurement : GlimpseSimpleMeasurement,
	                                         IEquatable<GlimpseComplexMeasurement>,
	                                         IRandomize,
	                                         IThinMedianMeasurement
	{
		/// <summary>
		///   The current version for this class
		/// </summary>
		public const byte CurrentVersionValueComplex = 1;

		public const string ClassName = "GlimpseComplexMeasurement";

		/// <summary>
		///   default list size
		/// </summary>
		private const int DefaultMeasurementsSize = 4096;

		public const string RandomizeVersionComplexKey = ClassName + ".Version";
		public const string RandomizeValueKey = ClassName + ".Value";
		private static readonly RandomizeParameter RandomizeVersionComplex = new RandomizeParameter(RandomizeVersionComplexKey, new[] { (long)CurrentVersionValueComplex });
		private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 0, 65535);

		private float _geometricMean;
		private float _median;
		private float _percentile25;
		private float _percentile75;
		private float _percentile85;
		private float _percentile95;
		private float _percentile99;
		private float _standardDeviation;

		//new to allow for averaging over multiple aggregations
		private bool _isSortedAlready;
		private float _geometricMeanTotal;
		private float _medianTotal;
		private float _percentile25Total;
		private float _percentile75Total;
		private float _percentile85Total;
		private float _percentile95Total;
		private float _percentile99Total;
		private float _standardDeviationTotal;

		private List<long> _listMeasurements;
		private byte _versionMedian = CurrentVersionValueComplex;

		//keeps count of the number of aggregations for accurate value reports
		private uint _countAggregations;

		/// <summary>
		///   Default constructor
		/// </summary>
		public GlimpseComplexMeasurement()
		{
		}

		/// <summary>
		///   Creates a new glimpse complex measurement, with a value
		/// </summary>
		/// <param name="value">the value</param>
		public GlimpseComplexMeasurement(long value)
			: base(1, value)
		{
			// The raw value is kept as well, so median and percentiles can later be computed from
			// the list.
			_listMeasurements = new List<long>(DefaultMeasurementsSize);
			_listMeasurements.Add(value);
		}

		/// <summary>
		///   Copy constructor
		/// </summary>
		/// <param name="copyFrom"> </param>
		public GlimpseComplexMeasurement(GlimpseComplexMeasurement copyFrom)
			: base(copyFrom)
		{
			// The version, the computed statistics, the raw values and the aggregation totals are
			// copied here, beyond what the base copy constructor handles.
			_versionMedian = copyFrom._versionMedian;
			_listMeasurements = (null != copyFrom._listMeasurements) ? new List<long>(copyFrom._listMeasurements) : null;
			_isSortedAlready = copyFrom._isSortedAlready;
			_countAggregations = copyFrom._countAggregations;
			_geometricMeanTotal = copyFrom._geometricMeanTotal;
			_medianTotal = copyFrom._medianTotal;
			_percentile25Total = copyFrom._percentile25Total;
			_percentile75Total = copyFrom._percentile75Total;
			_percentile85Total = copyFrom._percentile85Total;
			_percentile95Total = copyFrom._percentile95Total;
			_percentile99Total = copyFrom._percentile99Total;
			_standardDeviationTotal = copyFrom._standardDeviationTotal;
			_geometricMean = copyFrom._geometricMean;
			_median = copyFrom._median;
			_percentile25 = copyFrom._percentile25;
			_percentile75 = copyFrom._percentile75;
			_percentile85 = copyFrom._percentile85;
			_percentile95 = copyFrom._percentile95;
			_percentile99 = copyFrom._percentile99;
			_standardDeviation = copyFrom._standardDeviation;
		}

		/// <summary>
		///   Geometric mean of the measurement
		///   if the object has been aggregated prior to a GetXXX, this will return the average of the computed geometric means
		/// </summary>
		public float GeometricMean
		{
			// After aggregations this is the mean of the per-aggregation values, not a value
			// recomputed from combined data. Example: 10 and 20 over 2 aggregations give 15.
			get { return (0 == _countAggregations) ? _geometricMean : _geometricMeanTotal/_countAggregations; }
			set { _geometricMean = value; }
		}

		public bool IsSortedAlready
		{
			get { return _isSortedAlready; }
			set { _isSortedAlready = value; }
		}

		/// <summary>
		///   Median of the measurement
		///   if the object has been aggregated prior to a GetXXX, this will return the average of the computed medians
		/// </summary>
		public float Median
		{
			// Same averaging as GeometricMean: the mean of the aggregated medians, not a true
			// combined median.
			get { return (0 == _countAggregations) ? _median : _medianTotal/_countAggregations; }
			set { _median = value; }
		}

		/// <summary>
		///   Percentile 25 of the measurement
		///   if the object has been aggregated prior to a GetXXX, this will return the average of the computed percentiles
		/// </summary>
		public float Percentile25
		{
			get { return (0 == _countAggregations) ? _percentile25 : _percentile25Total/_countAggregations; }
			set { _percentile25 = value; }
		}

		/// <summary>
		///   Percentile 75 of the measurement
		///   if the object has been aggregated prior to a GetXXX, this will return the average of the computed percentiles
		/// </summary>
		public float Percentile75
		{
			get { return (0 == _countAggregations) ? _percentile75 : _percentile75Total/_countAggregations; }
			set { _percentile75 = value; }
		}

		/// <summary>
		///   Percentile 85 of the measurement
		///   if the object has been aggregated prior to a GetXXX, this will return the average of the computed percentiles
		/// </summary>
		public float Percentile85
		{
			get { return (0 == _countAggregations) ? _percentile85 : _percentile85Total/_countAggregations; }
			set { _percentile85 = value; }
		}

		/// <summary>
		///   Percentile 95 of the measurement
		///   if the object has been aggregated prior to a GetXXX, this will return the average of the computed percentiles
		/// </summary>
		public float Percentile95
		{
			get { return (0 == _countAggregations) ? _percentile95 : _percentile95Total/_countAggregations; }
			set { _percentile95 = value; }
		}

		/// <summary>
		///   Percentile 99 of the measurement
		///   if the object has been aggregated prior to a GetXXX, this will return the average of the computed percentiles
		/// </summary>
		public float Percentile99
		{
			get { return (0 == _countAggregations) ? _percentile99 : _percentile99Total/_countAggregations; }
			set { _percentile99 = value; }
		}

		/// <summary>
		///   Standard deviation of the measurement
		///   if the object has been aggregated prior to a GetXXX, this will return the average of the computed standard
		///   deviations
		/// </summary>
		public float StandardDeviation
		{
			// Same averaging: the mean of the aggregated standard deviations.
			get { return (0 == _countAggregations) ? _standardDeviation : _standardDeviationTotal/_countAggregations; }
			set { _standardDeviation = value; }
		}

		/// <summary>
		///   Version of the element for Medians
		/// </summary>
		public byte VersionMedian
		{
			get { return _versionMedian; }
			// Reading through this setter validates the stored version byte.
			private set { _versionMedian = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueComplex); }
		}

		/// <summary>
		///   Counter for the list associated with the element for Medians
		/// </summary>
		public int CounterMedian
		{
			// This is the number of raw values held in the list, which can differ from the
			// counter, for example after merging whole measurements.
			get { return (null != _listMeasurements) ? _listMeasurements.Count : 0; }
		}

		public double? GeometricMeanNullable
		{
			get { return (0 < _counter) ? GeometricMean : (double?)null; }
		}

		public double? GeometricStandardDeviationNullable
		{
			// No geometric standard deviation is kept, so this always returns null.
			get { return null; }
		}

		public override MeasurementClassType MeasurementClass => MeasurementClassType.GlimpseComplex;

		public double? MedianNullable
		{
			get { return (0 < _counter) ? Median : (double?)null; }
		}

		public double? StandardDeviationNullable
		{
			get { return (0 < _counter) ? StandardDeviation : (double?)null; }
		}

		/// <summary>
		///   Property to control access to internal representation of the measurement
		/// </summary>
		/// <param name="index"> </param>
		/// <returns> </returns>
		public long this[int index]
		{
			get
			{
				long ret = 0;

				// Returns 0 when there is no list or the index is at or past the end, instead of
				// throwing.
				if (null != _listMeasurements && index < _listMeasurements.Count)
					ret = _listMeasurements[index];

				return ret;
			}
		}

		/// <summary>
		///   Gets the versioning parameters
		/// </summary>
		/// <param name="version"> </param>
		/// <param name="parameters"> </param>
		/// <returns> </returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> dict = GlimpseSimpleMeasurement.GetVersionParameters(version, parameters);
			// Chains the simple measurement parameters first, then adds this class's own version
			// key.
			return RandomizeUtility.GetVersionParameters(version, dict, CurrentVersionValueComplex, RandomizeVersionComplexKey);
		}

		/// <summary>
		///   Writes a complete instance of this measurement onto a stream
		/// </summary>
		/// <param name="writer">writes to a underlying stream</param>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

			// The statistics block is only written for non-empty measurements. ReadNoEndOfRecord
			// relies on the same counter test to know whether it is present.
			if (0 < _counter)
			{
				writer.Write(ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueComplex));
				writer.Write(_median);
				writer.Write(_standardDeviation);
				writer.Write(_geometricMean);
				writer.Write(_percentile25);
				writer.Write(_percentile75);
				writer.Write(_percentile85);
				writer.Write(_percentile95);
				writer.Write(_percentile99);
			}
		}

		/// <summary>
		///   Reads a complete instance of this measurement from a stream
		/// </summary>
		/// <param name="reader">reads from an underlying stream</param>
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

			// Must mirror the write side: the block exists only if the counter just read is
			// positive.
			if (0 < _counter)
			{
				VersionMedian = reader.ReadByte();
				_median = reader.ReadSingle();
				_standardDeviation = reader.ReadSingle();
				_geometricMean = reader.ReadSingle();
				_percentile25 = reader.ReadSingle();
				_percentile75 = reader.ReadSingle();
				_percentile85 = reader.ReadSingle();
				_percentile95 = reader.ReadSingle();
				_percentile99 = reader.ReadSingle();
			}
			else
			{
				// An empty record carries no statistics, so they are reset to keep no stale values
				// from before the read.
				VersionMedian = CurrentVersionValueComplex;
				_median = 0;
				_standardDeviation = 0;
				_geometricMean = 0;
				_percentile25 = 0;
				_percentile75 = 0;
				_percentile85 = 0;
				_percentile95 = 0;
				_percentile99 = 0;
			}
		}

		/// <summary>
		///   Aggregates the measurement and sums its statistics for averaging
		/// </summary>
		/// <param name="measurement"> </param>
		public override void Aggregate(IMeasurement measurement)
		{
			GlimpseComplexMeasurement gcm = measurement as GlimpseComplexMeasurement;
			if (null != gcm)
			{
				// The base merges the counter and total first. The statistics below are summed
				// only when the other instance is complex.
				bool hasOwnValues = 0 < _counter;
				base.Aggregate(measurement);

				//first entry assignment
				if (_countAggregations == 0)
				{
					// On the first merge, this instance's own statistics become the first term of
					// each running total, so it counts as one aggregation when it holds samples.
					_countAggregations = hasOwnValues ? 1u : 0u;
					_geometricMeanTotal = _geometricMean;
					_medianTotal = _median;
					_standardDeviationTotal = _standardDeviation;
					_percentile25Total = _percentile25;
					_percentile75Total = _percentile75;
					_percentile85Total = _percentile85;
					_percentile95Total = _percentile95;
					_percentile99Total = _percentile99;
				}

				//subsequent total sums
				if (0 < gcm._counter) //don't aggregate if the counter is 0, otherwise this poisons the average
				{
					// Each non-empty source adds one term, so the getters divide each total by the
					// number of contributing measurements.
					_countAggregations++;
					_geometricMeanTotal += gcm._geometricMean;
					_medianTotal += gcm._median;
					_standardDeviationTotal += gcm._standardDeviation;
					_percentile25Total += gcm._percentile25;
					_percentile75Total += gcm._percentile75;
					_percentile85Total += gcm._percentile85;
					_percentile95Total += gcm._percentile95;
					_percentile99Total += gcm._percentile99;
				}
			}
		}

		/// <summary>
		///   Increments counter and adds amount
		/// </summary>
		/// <param name="amount"> the amount to add</param>
		public override void Aggregate(long amount)
		{
			base.Aggregate(amount);

			if (null == _listMeasurements)
				_listMeasurements = new List<long>(DefaultMeasurementsSize);

			// Raw values are appended unsorted, for later median and percentile computation.
			_listMeasurements.Add(amount);
			_isSortedAlready = false;
		}

		/// <summary>
		///   Method that allows to clear the object
		/// </summary>
		public override void Clear()
		{
			// clean the base
			base.Clear();

			// clean the complex part
			if (null != _listMeasurements)
				_listMeasurements.Clear();

			// The list is now empty, so the next Sort must run again.
			_isSortedAlready = false;

			_median = 0;
			_standardDeviation = 0;

			_geometricMean = 0;

			_percentile25 = 0;
			_percentile75 = 0;
			_percentile85 = 0;
			_percentile95 = 0;
			_percentile99 = 0;

			//new to facilitate averaging with multiple aggregations
			_countAggregations = 0;
		}

		/// <summary>
		///   Clones the current object
		/// </summary>
		/// <returns>a clone of the current object</returns>
		public override object Clone()
		{
			return new GlimpseComplexMeasurement(this);
		}

		/// <summary>
		///   Compare for equality
		/// </summary>
		/// <param name="other"> </param>
		/// <returns> </returns>
		public bool Equals(GlimpseComplexMeasurement other)
		{
			bool ret = base.Equals(other) &&
			           (
				           // in case one is empty but the other is not we do not read or write the version in the file
				           (Counter == 0 && other.Counter == 0) ||
				           _versionMedian.Equals(other._versionMedian)) &&
			           (_geometricMean.Equals(other._geometricMean)
			            && _median.Equals(other._median)
			            && _standardDeviation.Equals(other._standardDeviation)
			            && _percentile25.Equals(other._percentile25)
			            && _percentile75.Equals(other._percentile75)
			            && _percentile85.Equals(other._percentile85)
			            && _percentile95.Equals(other._percentile95)
			            && _percentile99.Equals(other._percentile99));
			return ret;
		}

		/// <summary>
		///   Method that allows to randomize the data for a give set of parameters
		/// </summary>
		/// <param name="parameters">the dictionary defines the range of random values</param>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			base.Randomize(parameters);
			VersionMedian = RandomizeUtility.RandomByte(parameters, RandomizeVersionComplex);

			if (0 < _counter)
			{
				// generating random contents
				_listMeasurements = new List<long>((int)_counter);
				for (uint i = 0; i < _counter; i++)
				{
					_listMeasurements.Add(RandomizeUtility.RandomLong(parameters, RandomizeValue));
				}

				// Recomputes all statistics from the generated list, without the geometric
				// standard deviation.
				Update(false);
			}
		}

		/// <summary>
		///   Allows to get the value for an index
		/// </summary>
		/// <param name="index"> </param>
		/// <returns> </returns>
		public double GetValue(int index)
		{
			return this[index];
		}

		/// <summary>
		///   Sort is done only once
		/// </summary>
		public void Sort()
		{
			// Sorting runs only once, while the flag is false. The flag must be cleared whenever
			// the list contents change, or the list will stay unsorted.
			if (IsSortedAlready == false)
			{
				if (_listMeasurements != null)
					_listMeasurements.Sort();

				IsSortedAlready = true;
			}
		}

		/// <summary>
		///   Returns the value for a percentile, null if not available
		/// </summary>
		/// <param name="percentile"> </param>
		/// <returns> </returns>
		public double? GetPercentileNullable(double percentile)
		{
			return MeasurementUtility.GetPercentileNullable(this, percentile);
		}

		/// <summary>
		///   Updates all the statistics from the list
		/// </summary>
		public void Update(bool updateGeometricStandardDeviation)
		{
			// Order: median, then standard deviation and geometric mean, then percentiles, all
			// computed from the same list.
			UpdateMedian();
			UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
			UpdatePercentiles();
		}

		/// <summary>
		///   Allows updating just the median
		/// </summary>
		public void UpdateMedian()
		{
			MeasurementUtility.UpdateMedian(this, out var median);
			_median = (float)median;
		}

		/// <summary>
		///   Allows updating just the standard deviation
		/// </summary>
		public void UpdateStandardDeviation()
		{
			MeasurementUtility.UpdateStandardDeviation(this, out var standardDeviation);
			_standardDeviation = (float)standardDeviation;
		}


		/// <summary>
		///   Allows updating the standard deviation, or the geometric mean
		///   NOTE:
		///   Excluded max/min, all zeroed/negative values (prevents 0 from poisoning the measurement)
		/// </summary>
		public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
		{
			MeasurementUtility.UpdateStandardDeviationAndGeometricMean(this, updateGeometricStandardDeviation, out var standardDeviation, out var geometricMean, out _);
			_standardDeviation = (float)standardDeviation;
			_geometricMean = (float)geometricMean;
		}

		/// <summary>
		///   Allows updating only the geometric mean (and standard deviation if bool is true)
		///   NOTE:
		///   Excluded max/min, all zeroed/negative values (prevents 0 from poisoning the measurement)
		/// </summary>
		public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
		{
			MeasurementUtility.UpdateGeometricMean(this, updateGeometricStandardDeviation, out var geometricMean, out _);
			_geometricMean = (float)geometricMean;
		}

		private void UpdatePercentiles()
		{
			int count = CounterMedian;

			// default all to zero at startup
			_percentile25 = 0;
			_percentile75 = 0;
			_percentile85 = 0;
			_percentile95 = 0;
			_percentile99 = 0;

			if (0 < count)
			{
				// Values are taken by position in the list, so they are meaningful only when the
				// list is in ascending order.
				int percentileIndex = MathUtility.GetPercentileIndex(25, count);
				_percentile25 = _listMeasurements[percentileIndex];

				percentileIndex = MathUtility.GetPercentileIndex(75, count);
				_percentile75 = _listMeasurements[percentileIndex];

				percentileIndex = MathUtility.GetPercentileIndex(85, count);
				_percentile85 = _listMeasurements[percentileIndex];

				percentileIndex = MathUtility.GetPercentileIndex(95, count);
				_percentile95 = _listMeasurements[percentileIndex];

				percentileIndex = MathUtility.GetPercentileIndex(99, count);
				_percentile99 = _listMeasurements[percentileIndex];
			}
		}

		public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false,
		                                       byte stutteredHistogramBase10Multiple = 1)
		{
			return MeasurementUtility.GenerateHistogram(this, intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero, allowExtraIntervalBeyondMax, useIntervalsForPercentiles, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
		}

		public ApdexData GenerateApdex(float threshold, float frustrationRatio)
		{
			return MeasurementUtility.GenerateApdex(this, threshold, frustrationRatio);
		}
	}
}
