/*
 * Keeps a counter and total, plus a raw list of sample values and summary statistics derived from
 * it: median, standard deviation, geometric mean and the 25th, 75th, 85th, 95th and 99th
 * percentiles. Values arrive through Aggregate(long), which appends to the list and clears the
 * sorted flag. Sort and then Update compute the statistics, and Update hands this object to
 * MeasurementUtility for the median, deviation and geometric mean. Merging another complex
 * measurement does not combine lists. It adds that measurement's statistics into running sums, and
 * the public statistic properties then report the mean of those sums. Only the counter, the total
 * and the own statistic fields are written and read; the list and the sums are not.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	[Serializable]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1036")]
	public class GlimpseComplexMeasurement : GlimpseSimpleMeasurement, IEquatable<GlimpseComplexMeasurement>, IThinMedianMeasurement
	{
		#region Constants

		/// <summary>
		/// Version byte of the statistics block. It is kept in _versionMedian apart from the base
		/// class version and is written just ahead of the statistics.
		/// </summary>
		public const byte CurrentVersionValueComplex = 1;

		public const string ClassName = "GlimpseComplexMeasurement";

		private static readonly RandomizeParameter RandomizeVersionComplex = new RandomizeParameter("GlimpseComplexMeasurement.Version", (long)CurrentVersionValueComplex);
		private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter("GlimpseComplexMeasurement.Value", 0, (long)ushort.MaxValue);

		public const string RandomizeVersionComplexKey = "GlimpseComplexMeasurement.Version";
		public const string RandomizeValueKey = "GlimpseComplexMeasurement.Value";

		/// <summary>
		/// Starting capacity of the raw value list when it is first created; the list grows past it
		/// as values are added.
		/// </summary>
		private const int DefaultMeasurementsSize = 4096; 

		#endregion
		#region Fields and Properties

		/// <summary>
		/// Own statistic fields. They are filled by the Update methods, by the property setters or
		/// from a stream. After any merge the getters ignore them and report the averaged sums
		/// instead.
		/// </summary>
		private float _geometricMean;

		private byte _versionMedian = CurrentVersionValueComplex;
		private float _median;
		private float _percentile25;
		private float _percentile75;
		private float _percentile85;
		private float _percentile95;
		private float _percentile99;
		private float _standardDeviation;

		/// <summary>
		/// True once Sort has ordered the list. Aggregate(long) and Clear reset it so that the next
		/// Sort sorts again.
		/// </summary>
		private bool _isSortedAlready;

		/// <summary>
		/// Running sums of each statistic across merged measurements. The getters divide them by
		/// _countAggregations, so they mean nothing while that count is zero.
		/// </summary>
		private float _geometricMeanTotal;

		private float _medianTotal;
		private float _percentile25Total;
		private float _percentile75Total;
		private float _percentile85Total;
		private float _percentile95Total;
		private float _percentile99Total;
		private float _standardDeviationTotal;

        /// <summary>
        /// Raw values added to this object. It stays null until the value constructor runs or
        /// Aggregate(long) is first called, and merges never add to it.
        /// </summary>
        private List<long> _listMeasurements;
		/// <summary>
		/// Number of statistic sets folded into the sums. Zero means no merge has happened, and
		/// then the getters return the own fields.
		/// </summary>
		private uint _countAggregations;

        /// <summary>
        /// Example: own geometric mean 4 with samples, merged with one measurement whose geometric
        /// mean is 6, gives a sum of 10 over 2 sets, so the getter returns 5. The setter writes
        /// only the own field, which the getter stops using after any merge; every statistic
        /// property below works the same way.
        /// </summary>
        public float GeometricMean
		{
			get
			{
				if (_countAggregations == 0)
				{
					return _geometricMean;
				}
				else
				{
					return _geometricMeanTotal / ((float)_countAggregations);
				}
			}
			set { _geometricMean = value; }
		}

		public bool IsSortedAlready
		{
			get
			{
				return _isSortedAlready;
			}
			set
			{
				_isSortedAlready = value;
			}
		}

		public float Median
		{
			get
			{
				if (_countAggregations == 0)
				{
					return _median;
				}
				else
				{
					return _medianTotal / ((float)_countAggregations);
				}
			}
			set { _median = value; }
		}

		public float Percentile25
		{
			get
			{
				if (_countAggregations == 0)
				{
					return _percentile25;
				}
				else
				{
					return _percentile25Total / ((float)_countAggregations);
				}
			}
			set { _percentile25 = value; }
		}
		public float Percentile75
		{
			get
			{
				if (_countAggregations == 0)
				{
					return _percentile75;
				}
				else
				{
					return _percentile75Total / ((float)_countAggregations);
				}
			}
			set { _percentile75 = value; }
		}
		public float Percentile85
		{
			get
			{
				if (_countAggregations == 0)
				{
					return _percentile85;
				}
				else
				{
					return _percentile85Total / ((float)_countAggregations);
				}
			}
			set { _percentile85 = value; }
		}
		public float Percentile95
		{
			get
			{
				if (_countAggregations == 0)
				{
					return _percentile95;
				}
				else
				{
					return _percentile95Total / ((float)_countAggregations);
				}
			}
			set { _percentile95 = value; }
		}
		public float Percentile99
		{
			get
			{
				if (_countAggregations == 0)
				{
					return _percentile99;
				}
				else
				{
					return _percentile99Total / ((float)_countAggregations);
				}
			}
			set { _percentile99 = value; }
		}

		public float StandardDeviation
		{
			get
			{
				if (_countAggregations == 0)
				{
					return _standardDeviation;
				}
				else
				{
					return _standardDeviationTotal / ((float)_countAggregations);
				}
			}
			set { _standardDeviation = value; }
		}

		public byte VersionMedian
		{
            get 
            { 
                return _versionMedian; 
            }
			private set 
            { 
                _versionMedian = ValidateVersionForReading(value, CurrentVersionValueComplex); 
            }
		}

        #endregion
        #region GlimpseSimpleMeasurement Properties

		/// <summary>
		/// Counts the raw values in the list, not Counter. After merges, Counter includes other
		/// measurements' samples, while this stays at the number of values added here.
		/// </summary>
		public int CounterMedian
		{
			get
			{
				if (_listMeasurements == null)
				{
					return 0;
				}
				else
				{
					return _listMeasurements.Count;
				}
			}
		}

        #endregion
        #region IAverageMeasurement Properties

		/// <summary>
		/// Null when no samples are counted, so an empty measurement reports no statistic rather
		/// than zero.
		/// </summary>
		public double? GeometricMeanNullable
		{
			get
			{
				double? geometricMean = null;
                if (0 < _counter)
                {
                    geometricMean = GeometricMean;
                }
                return geometricMean;
			}
		}

		/// <summary>
		/// Always null. No geometric standard deviation is stored, and
		/// UpdateStandardDeviationAndGeometricMean drops the one it receives.
		/// </summary>
		public double? GeometricStandardDeviationNullable
		{
			get
			{
				double? geometricStandardDeviation = null;
				return geometricStandardDeviation;
			}
		}

		public override MeasurementClassType MeasurementClass
		{
			get
			{
				return MeasurementClassType.GlimpseComplex;
			}
		}

		public double? MedianNullable
		{
			get
			{
				double? median = null;
                if (0 < _counter)
                {
                    median = Median;
                }
                return median;
			}
		}

        public double? StandardDeviationNullable
		{
			get
			{
				double? standardDeviation = null;
				if (0 < _counter)
				{
                    standardDeviation = StandardDeviation;
				}
				return standardDeviation;
			}
		}

        #endregion
        #region Construction / Destruction

		/// <summary>
		/// Leaves the list null and every statistic at zero.
		/// </summary>
		public GlimpseComplexMeasurement()
			: base()
		{
		}

		/// <summary>
		/// Starts with one sample: counter 1, total equal to value, and that value as the only list
		/// entry. The statistics stay zero until Update runs.
		/// </summary>
		public GlimpseComplexMeasurement(long value)
			: base(1, value)
		{
			_listMeasurements = new List<long>(DefaultMeasurementsSize);
			_listMeasurements.Add(value);
		}

		/// <summary>
		/// The raw list and aggregation totals are copied as well, so a clone reports the same
		/// statistics and can be re-Updated from values.
		/// </summary>
		public GlimpseComplexMeasurement(GlimpseComplexMeasurement copyFrom)
			: base(copyFrom)
		{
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

		#endregion
		#region Version Parameters

		/// <summary>
		/// Passes the parameters through the base class mapping first and then hands the result on
		/// with this class's version key, so both version levels are handled.
		/// </summary>
		public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> savedParameters = GlimpseSimpleMeasurement.GetVersionParameters(version, parameters);

			return RandomizeUtility.GetVersionParameters(version, savedParameters, CurrentVersionValueComplex, RandomizeVersionComplexKey);
		}

		#endregion
		#region List Methods

		/// <summary>
		/// Returns 0 instead of reading when the list is null or the index is at or past its end.
		/// </summary>
		public long this[int index]
		{
			get
			{
				long value = 0;

				if (_listMeasurements != null &&
					index < _listMeasurements.Count)
				{
					value = _listMeasurements[index];
				}

				return value;
			}
		}

		#endregion
		#region Read / Write

		/// <summary>
		/// The statistics block follows the base fields only when the counter is positive.
		/// ReadNoEndOfRecord reads it under the same condition once the base has restored the
		/// counter.
		/// </summary>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

            if (0 < _counter)
            {
                writer.Write(ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueComplex));
                
                // Writes the own fields, not the averaged values the getters report after merges.
                // This order (median, deviation, geometric mean, then percentiles 25 to 99) must
                // match the read order exactly.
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
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

            // base.ReadNoEndOfRecord has just restored _counter, so this mirrors the write side.
            // With no samples nothing more is in the stream, and the statistics are reset to zero
            // instead of keeping earlier values.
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

		#endregion
		#region GlimpseSimpleMeasusurement Methods

		/// <summary>
		/// Only another complex measurement is merged. Any other type is ignored here, including
		/// its counter.
		/// </summary>
		public override void Aggregate(IMeasurement measurement)
		{
			GlimpseComplexMeasurement glimpseComplexMeasurement = measurement as GlimpseComplexMeasurement;
			if (glimpseComplexMeasurement != null)
			{
				// Taken before base.Aggregate, because that call adds the other counter into
				// _counter.
				bool hasOwnValues = 0 < _counter;
				base.Aggregate(measurement);

				// On the first merge this object's own statistics become the first entry of the
				// running sums, so they count once in the mean when it holds samples.
				if (_countAggregations == 0)
				{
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

				// A merged measurement with no samples adds nothing, so empty inputs do not pull
				// the averages toward zero. Example: own median 10, then merging medians 20 and
				// one empty measurement, gives 30 over 2, so Median is 15.
				if (0 < glimpseComplexMeasurement._counter)
				{
					_countAggregations++;

					_geometricMeanTotal += glimpseComplexMeasurement._geometricMean;

					_medianTotal += glimpseComplexMeasurement._median;
					_standardDeviationTotal += glimpseComplexMeasurement._standardDeviation;

					_percentile25Total += glimpseComplexMeasurement._percentile25;
					_percentile75Total += glimpseComplexMeasurement._percentile75;
					_percentile85Total += glimpseComplexMeasurement._percentile85;
					_percentile95Total += glimpseComplexMeasurement._percentile95;
					_percentile99Total += glimpseComplexMeasurement._percentile99;
				}
			}
		}
		/// <summary>
		/// The base call updates the counter and total. The value is then appended and the list
		/// marked unsorted, so Sort must run again before the percentiles are read.
		/// </summary>
		public override void Aggregate(long amount)
		{
			base.Aggregate(amount);

			if (_listMeasurements == null)
			{
				_listMeasurements = new List<long>(DefaultMeasurementsSize);
			}
			_listMeasurements.Add(amount);
			_isSortedAlready = false;
		}

		/// <summary>
		/// Keeps the list instance but empties it. The running sums are left in place because the
		/// next first merge overwrites them once _countAggregations is back at zero.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			if (_listMeasurements != null)
			{
				_listMeasurements.Clear();
			}
			_isSortedAlready = false;

			_median = 0;
			_standardDeviation = 0;
			_geometricMean = 0;
			_percentile25 = 0;
			_percentile75 = 0;
			_percentile85 = 0;
			_percentile95 = 0;
			_percentile99 = 0;

			_countAggregations = 0;
		}

		#endregion
		#region ICloneable Methods

		public override object Clone() 
		{
			return new GlimpseComplexMeasurement(this);
		}

		#endregion
		#region IEquatable<T> Methods

		/// <summary>
		/// Compares the own statistic fields, not the averaged getter values, the raw list or the
		/// sums. The statistics version byte is skipped when both counters are zero, since no such
		/// byte is stored for empty measurements.
		/// </summary>
		public bool Equals(GlimpseComplexMeasurement other)
		{
			bool equals = base.Equals(other) &&
						  (((Counter == 0) && (other.Counter == 0)) ||
								_versionMedian.Equals(other._versionMedian)) &&
						  _geometricMean.Equals(other._geometricMean) &&
						  _median.Equals(other._median) &&
						  _standardDeviation.Equals(other._standardDeviation) &&
						  _percentile25.Equals(other._percentile25) &&
						  _percentile75.Equals(other._percentile75) &&
						  _percentile85.Equals(other._percentile85) &&
						  _percentile95.Equals(other._percentile95) &&
						  _percentile99.Equals(other._percentile99);

			return equals;
		}

		#endregion
		#region IRandomize Methods

		/// <summary>
		/// Clear runs first so that no list or sums survive. The base then draws a counter, that
		/// many values are drawn in RandomizeValue's range, and Update summarizes them.
		/// </summary>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			base.Randomize(parameters);

			VersionMedian = RandomizeUtility.RandomByte(parameters, RandomizeVersionComplex);
			if (0 < _counter)
			{
				this._listMeasurements = new List<long>((int)_counter);
				for (uint counter = 0; counter < _counter; counter++)
				{
					_listMeasurements.Add(RandomizeUtility.RandomLong(parameters, RandomizeValue));
				}
				Update(false);
			}
		}

        #endregion
        #region IThinMedianMeasurement Methods

		/// <summary>
		/// Gives the indexer's value as a double, with the same 0 for an index out of range.
		/// </summary>
		public double GetValue(int index)
		{
			return this[index];
		}

		/// <summary>
		/// Sorting happens at most once until the flag is cleared; adding a value clears it.
		/// </summary>
		public void Sort()
		{
			if (!_isSortedAlready)
			{
				if (_listMeasurements != null)
				{
					_listMeasurements.Sort(); 
				}
				_isSortedAlready = true;
			}
		}

		#endregion
		#region ISummaryMeasurement Methods

		public double? GetPercentileNullable(double percentile)
		{
			return MeasurementUtility.GetPercentileNullable(this, percentile);
		}

		/// <summary>
		/// Runs the median, then the deviation with the geometric mean, then the percentiles. The
		/// percentiles read list positions directly, so the list should already be in ascending
		/// order, as Sort leaves it.
		/// </summary>
		public void Update(bool updateGeometricStandardDeviation)
		{
			UpdateMedian();
			UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
			UpdatePercentiles();
		}

		public void UpdateMedian()
		{
			MeasurementUtility.UpdateMedian(this, out double median);

			_median = (float)median;
		}

		public void UpdateStandardDeviation()
		{
			MeasurementUtility.UpdateStandardDeviation(this, out double standardDeviation);

			_standardDeviation = (float)standardDeviation;
		}

		public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
		{
			MeasurementUtility.UpdateStandardDeviationAndGeometricMean(this, updateGeometricStandardDeviation, out double standardDeviation, out double geometricMean, out double geometricStandardDeviation);

			_standardDeviation = (float)standardDeviation;
			_geometricMean = (float)geometricMean;
		}

		public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
		{
			MeasurementUtility.UpdateGeometricMean(this, updateGeometricStandardDeviation, out double geometricMean, out double geometricStandardDeviation);

			_geometricMean = (float)geometricMean;
		}

		/// <summary>
		/// Each rank takes the list element at the index MathUtility.GetPercentileIndex returns for
		/// the current count. With a null or empty list all five stay zero. The results are rank
		/// statistics only when the list is sorted.
		/// </summary>
		private void UpdatePercentiles()
		{
			int count = CounterMedian;

			_percentile25 = 0;
			_percentile75 = 0;
			_percentile85 = 0;
			_percentile95 = 0;
			_percentile99 = 0;
			if (0 < count)
			{
				int index = MathUtility.GetPercentileIndex(25, count);
				_percentile25 = _listMeasurements[index];

				index = MathUtility.GetPercentileIndex(75, count);
				_percentile75 = _listMeasurements[index];

				index = MathUtility.GetPercentileIndex(85, count);
				_percentile85 = _listMeasurements[index];

				index = MathUtility.GetPercentileIndex(95, count);
				_percentile95 = _listMeasurements[index];

				index = MathUtility.GetPercentileIndex(99, count);
				_percentile99 = _listMeasurements[index];
			}
		}

		public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
		{
			return MeasurementUtility.GenerateHistogram(this, intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero, allowExtraIntervalBeyondMax, useIntervalsForPercentiles, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
		}

		public ApdexData GenerateApdex(float threshold, float frustrationRatio)
		{
			return MeasurementUtility.GenerateApdex(this, threshold, frustrationRatio);
		}

		#endregion
    }
}
