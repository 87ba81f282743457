using System;
using System.Runtime.CompilerServices;

using System.IO;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using System.Text;



using System.Collections;


using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using System.Globalization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	/// ThinDoubleMedianMeasurement class with floating point values that holds each value in a List<double>.
	/// </summary>
	/// <remarks>
	/// Used for calculating medians and Standard Deviations due to List holding each individual value.
	/// </remarks>
	[Serializable]
	[SuppressMessage("Microsoft.Design", "CA1036")]
	public class ThinDoubleMedianMeasurement : DoubleAverageMeasurement, IEquatable<ThinDoubleMedianMeasurement>, IJsonReaderWriter, IThinMedianMeasurement
	{
		#region Constants

		/// <summary>
		/// 
		/// </summary>
		public const byte CurrentVersionValueMedian = 1;

		/// <summary>
		/// 
		/// </summary>
		public const string ClassName = "ThinDoubleMedianMeasurement";

		/// <summary>
		/// 
		/// </summary>
		public const string RandomizeVersionMedianKey = ClassName + ".Version";

		/// <summary>
		/// 
		/// </summary>
		public const string RandomizeValueKey = ClassName + ".Value";

		/// <summary>
		/// Returned by GetDelimitedValues, and inputted to Read(string) as the Thin*MedianMeasurement values delimiter.
		/// </summary>
		private const char ValueDelimiter = '|';

		/// <summary>
		/// 
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersionMedian = new RandomizeParameter(RandomizeVersionMedianKey, (long)CurrentVersionValueMedian);

		/// <summary>
		/// 
		/// </summary>
		private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 0L, (long)int.MaxValue);

		#endregion

		#region Fields

		/// <summary>
		/// 
		/// </summary>
		private bool _isSortedAlready;

		/// <summary>.
		/// 
		/// </summary>
		private double _geometricMean;

		/// <summary>
		/// 
		/// </summary>
		private double _geometricStandardDeviation;

		/// <summary>
		/// 
		/// </summary>
		private double _median;

		/// <summary>
		/// 
		/// </summary>
		private double _standardDeviation;

		/// <summary>
		/// Each individual value aggregated into this measurement.
		/// </summary>
		private List<double> _listMeasurements = new List<double>(128);
		#endregion
		
		#region Constructors

		public ThinDoubleMedianMeasurement()
		{ }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="value"></param>
		public ThinDoubleMedianMeasurement(double value)
			: base(value)
		{
			_listMeasurements.Add(value);
		}

		/// <summary>
		/// Copy constructor that does a deep copy of the measurements in listDoubleMeasurements.
		/// </summary>
		/// <param name="copyFrom"></param>
		public ThinDoubleMedianMeasurement(ThinDoubleMedianMeasurement copyFrom)
			: base(copyFrom)
		{
			// _isSortedAlready is not copied, so the clone always starts out as unsorted.
			_versionMedian = copyFrom._versionMedian;
			// Copies the values into this instance's own list, so later changes to either instance
			// do not affect the other.
			_listMeasurements.AddRange(copyFrom._listMeasurements);

			_geometricMean					= copyFrom._geometricMean;
			_geometricStandardDeviation		= copyFrom._geometricStandardDeviation;
			_median							= copyFrom._median;
			_standardDeviation				= copyFrom._standardDeviation;
		}

		/// <summary>
		/// For creating a measurement based on IList<double>.
		/// </summary>
		/// <param name="listMeasurements"></param>
		[SuppressMessage("Microsoft.Usage", "CA2214")]
		public ThinDoubleMedianMeasurement(IList<double> listMeasurements)
		{
			// Each value goes through Aggregate(double), so the base counter and totals stay in
			// step with the list; a null list leaves the instance empty.
			Aggregate(listMeasurements);
		}


		#endregion

		#region static Methods

		/// <summary>
		/// 
		/// </summary>
		/// <param name="version"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			IDictionary<string, RandomizeParameter> parametersVersion = DoubleAverageMeasurement.GetVersionParameters(version, parameters);
			return RandomizeUtility.GetVersionParameters(version, parametersVersion, CurrentVersionValueMedian, RandomizeVersionMedianKey);
		}
		#endregion

		#region Properties

		/// <summary>
		/// 
		/// </summary>
		public double GeometricMean
		{
			get { return _geometricMean; }
			set { _geometricMean = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public double GeometricStandardDeviation
		{
			get { return _geometricStandardDeviation; }
			set { _geometricStandardDeviation = value; }
		}

		/// <summary>
		/// True if the List of values was sorted; false if not.
		/// </summary>
		public bool IsSortedAlready
		{
			get { return _isSortedAlready; }

			set { _isSortedAlready = value; }
		}

		/// <summary>
		/// Median of the Aggregated floating point values; default 0 if no values exist.
		/// </summary>
		public double Median
		{
			get { return _median; }
			set { _median = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public double StandardDeviation
		{
			get { return _standardDeviation; }
			set { _standardDeviation = value; }
		}

		/// <summary>
		/// Current Version of the ThinDoubleMedianMeasurement class for serialized comparison
		/// detection purposes.
		/// </summary>
		public byte VersionMedian
		{
			get { return _versionMedian; }
			private set { _versionMedian = BaseVersionedData.ValidateVersionForReading (value, CurrentVersionValueMedian); }
		}
		byte _versionMedian = CurrentVersionValueMedian;

		#endregion

		#region ReadOnly Properties

		/// <summary>
		/// The number of values in the list used for a median calc.
		/// </summary>
		public int CounterMedian
		{
			// Counts the stored values, which can differ from the base counter if the list is
			// changed outside Aggregate.
			get { return _listMeasurements.Count; }
		}

		/// <summary>
		/// <see cref="GeometricMean"/>
		/// </summary>
		public double? GeometricMeanNullable
		{
			get
			{
				// The nullable getters return null when the base counter is zero or below, while
				// the plain properties return their stored value.
				if (0 >= _counter) { return (double?)null; }
				return _geometricMean;
			}
		}

		/// <summary>
		/// <see cref="GeometricStandardDeviation"/>
		/// </summary>
		public double? GeometricStandardDeviationNullable
		{
			get
			{
				if (0 >= _counter) { return (double?)null; }
				return _geometricStandardDeviation;
			}
		}

		/// <summary>
		/// Returns this type; needed for streaming when there is a mixed-class List that could
		/// contain types of this class and other calculated IMeasurement classes.
		/// </summary>
		public override MeasurementClassType MeasurementClass
		{
			get { return MeasurementClassType.DoubleMedian; }
		}

		/// <summary>
		/// Median of the Aggregated floating point values; default null if no values exist.
		/// </summary>
		public double? MedianNullable
		{
			get
			{
				if (0 >= _counter) { return (double?)null; }
				return _median;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public double? StandardDeviationNullable
		{
			get
			{
				if (0 >= _counter) { return (double?)null; }
				return _standardDeviation;
			}
		}

		#endregion

		#region [override] Read/Write
		/// <summary>
		/// 
		/// </summary>
		/// <param name="writer"></param>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);

			// Layout after the base record is: the version byte, an Int32 count, then that many
			// doubles; ReadNoEndOfRecord depends on this exact order.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionMedian, CurrentVersionValueMedian));
			
			int valueCount = _listMeasurements.Count;
			writer.Write(valueCount);

			for (int i = 0; i < valueCount; ++i)
			{
				writer.Write(_listMeasurements[i]);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reader"></param>
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);

			// The version is read before anything else specific to this class, matching the order
			// WriteNoEndOfRecord uses, and the setter validates it against
			// CurrentVersionValueMedian.
			VersionMedian = reader.ReadByte();
			// The derived statistics are zeroed rather than read, since only raw values are
			// stored; call Update after reading to rebuild them.
			_median						= 0;
			_standardDeviation			= 0;
			_geometricMean				= 0;
			_geometricStandardDeviation	= 0;

			// Replaces any existing values instead of appending, so reading into a used instance
			// gives exactly the stored list.
			_listMeasurements.Clear();
			_isSortedAlready = false;

			int valueCount = reader.ReadInt32();

			for (int i = 0; i < valueCount; ++i)
			{
				_listMeasurements.Add(reader.ReadDouble());
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="writer"></param>
		public void Write(out JsonObject writer)
		{
			int valueCount = _listMeasurements.Count;

			if (0 < valueCount)
			{
				var measurementsWriter = new List<JsonObject>(valueCount);

				for (int i = 0; i < valueCount; ++i)
				{
					measurementsWriter.Add(new JsonObject(_listMeasurements[i]));
				}
				writer = new JsonObject(measurementsWriter);
			}
			else
			{
				// An empty list produces a null object rather than an empty array.
				writer = null;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reader"></param>
		public void Read(JsonObject reader)
		{
			// Clears first so the JSON replaces the current contents; a missing array leaves the
			// instance empty.
			Clear();
			var list = reader.ArrayObject;

			if (null != list)
			{
				for (int index = 0, count = list.Count; index < count; ++index)
				{
					Aggregate(list[index].FloatObject);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="values"></param>
		public void Read(string values)
		{
			Clear();

			if (null != values)
			{
				// Splits on '|', the same delimiter GetDelimitedValues writes, so the two
				// round-trip.
				var splitValues = values.Split(ValueDelimiter);
				double val;

				for (int index = 0, count = splitValues.Length; index < count; ++index)
				{
					// Fields that fail to parse are skipped silently; invariant culture with
					// thousands allowed means "1,234.5" parses as 1234.5.
					if (double.TryParse(splitValues[index], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
					{
						Aggregate(val);
					}
				}
			}
		}
		#endregion

		#region [override] Utility Methods

		/// <summary>
		/// Adds another instance of a double measurement to this measurement
		/// and stores it in our list.
		/// </summary>
		/// <param name="measurement"></param>
		public override void Aggregate(IMeasurement measurement)
		{
			var doubleMeasurement = measurement as ThinDoubleMedianMeasurement;

			if (null != doubleMeasurement)
			{
				_listMeasurements.AddRange(doubleMeasurement._listMeasurements);
				_isSortedAlready = false;
				// Aggregates the list and the base totals from the same source, which keeps
				// CounterMedian equal to the base counter.
				base.Aggregate(measurement);
			}
			else
			{
				// also support the ThinFloatMedianMeasurement class
				var floatMeasurement = measurement as ThinFloatMedianMeasurement;

				if (null != floatMeasurement)
				{
					var floatList = floatMeasurement.ListMeasurements;

					// A null float list is treated as empty, but base.Aggregate still runs for the
					// source measurement.
					for (int index = 0, count = (null == floatList) ? 0 : floatList.Count; index < count; ++index)
					{
						_listMeasurements.Add(floatList[index]);
					}
					_isSortedAlready = false;
					// Base aggregation runs after the list is extended, so the counter and the
					// list count grow together.
					base.Aggregate(measurement);
				}
				else
				{
					var averageMeasurement = measurement as IAverageMeasurement;

					if (null != averageMeasurement)
					{
						// no list of values available, so just use the average and counter to aggregate the average value multiple times.
						double? averageValue = averageMeasurement.AverageNullable;

						if (averageValue.HasValue)
						{
							double average = averageValue.Value;

							// The source has no individual values, so its average is added Counter
							// times; for example, an average of 2.5 with Counter 4 adds 2.5 four
							// times, which raises the base counter by four through
							// Aggregate(double).
							for (long index = averageMeasurement.Counter; index > 0; --index)
							{
								this.Aggregate(average);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="amount"></param>
		public override void Aggregate(double amount)
		{
			base.Aggregate(amount);
			// Every single value goes both into the base totals and into the list; bypassing this
			// method lets the median and the percentiles drift from the average.
			_listMeasurements.Add((double)amount);
			_isSortedAlready = false;
		}

		/// <summary>
		/// Empties list, clears the base class and resets the calculated values.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			_listMeasurements.Clear();
			// The list has been emptied, so it must no longer count as sorted.
			_isSortedAlready = false;

			_median						= 0;
			_standardDeviation			= 0;
			_geometricMean				= 0;
			_geometricStandardDeviation	= 0;
		}

		/// <summary>
		/// Returns a deep-copy of the current instance of ThinDoubleMedian measurement.
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			return new ThinDoubleMedianMeasurement(this);
		}

		/// <summary>
		/// Implements IEquatable<ThinDoubleMedian> which is a type-specific Equals() method. 
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool Equals(ThinDoubleMedianMeasurement other)
		{
			// Compares the version and the value count first, so lists of different length never
			// reach the element loop.
			bool is_equal = (base.Equals(other) && _versionMedian.Equals(other._versionMedian) && CounterMedian.Equals(other.CounterMedian));

			if (is_equal)
			{
				int countAll = CounterMedian;

				if (0 < countAll)
				{
					// Sorts both lists in place so values can be compared pairwise regardless of
					// aggregation order; this mutates this and other but does not set
					// _isSortedAlready.
					_listMeasurements.Sort();
					other._listMeasurements.Sort();

					for (int index = 0; index < countAll; ++index)
					{
						is_equal = (_listMeasurements[index].Equals(other._listMeasurements[index]));
						if (!is_equal) { break; }
					}
				}
			}
			return is_equal;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();
			// for each measurement in our list, generate a random number
			// then calculate the median.
			base.Randomize(parameters);
			// The median version is randomized after the base fields; reading it from parameters
			// keeps the versioned generation reproducible.
			VersionMedian = RandomizeUtility.RandomByte(parameters, RandomizeVersionMedian);

			if (0 < _counter)
			{
				// One random value is generated for each count that base.Randomize produced, so
				// the list length matches _counter.
				for (uint index = 0; index < _counter; ++index)
				{
					_listMeasurements.Add((double)RandomizeUtility.RandomInt(parameters, RandomizeValue));
				}
				// Median calculation of the doubles.
				Update(false);
			}
		}

		#endregion
		
		#region[implementation] IThinMedianMeasurement

		/// <summary>
		/// For index, returns the value at the index; 0 otherwise.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public double this[int index]
		{
			get
			{
				double val = 0;

				// An index out of range returns 0 instead of throwing, so it cannot be told apart
				// from a stored value of 0.
				if ((0 <= index) && (index < _listMeasurements.Count))
				{
					val = _listMeasurements[index];
				}

				return val;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public double GetValue(int index)
		{
			return this[index];
		}
		
		/// <summary>
		/// 
		/// </summary>
		public void Sort()
		{
			// Sorts only once per flag; Aggregate, Clear and reading a record reset the flag, so
			// values added through them are sorted by the next Sort call.
			if (!_isSortedAlready)
			{
				_listMeasurements.Sort();
				_isSortedAlready = true;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="percentile"></param>
		/// <returns></returns>
		public double? GetPercentileNullable(double percentile)
		{
			return MeasurementUtility.GetPercentileNullable(this, percentile);
		}
		
		/// <summary>
		/// 
		/// </summary>
		public void Update(bool updateGeometricStandardDeviation)
		{
			UpdateMedian();
			UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
		}

		/// <summary>
		/// 
		/// </summary>
		public void UpdateMedian()
		{
			MeasurementUtility.UpdateMedian(this, out _median);
		}

		/// <summary>
		/// 
		/// </summary>
		public void UpdateStandardDeviation()
		{
			MeasurementUtility.UpdateStandardDeviation(this, out _standardDeviation);
		}

		/// <summary>
		/// 
		/// </summary>
		public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
		{
			MeasurementUtility.UpdateStandardDeviationAndGeometricMean(this, updateGeometricStandardDeviation, out _standardDeviation, out _geometricMean, out _geometricStandardDeviation);
		}

		/// <summary>
		/// 
		/// </summary>
		public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
		{
			MeasurementUtility.UpdateGeometricMean(this, updateGeometricStandardDeviation, out _geometricMean, out _geometricStandardDeviation);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="intervals"></param>
		/// <param name="isLogarithmic"></param>
		/// <param name="intervalSize"></param>
		/// <param name="dataMax"></param>
		/// <param name="dataMin"></param>
		/// <param name="useMinOfZero"></param>
		/// <param name="allowExtraIntervalBeyondMax"></param>
		/// <param name="useIntervalsForPercentiles"></param>
		/// <returns></returns>
		public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero,
											   bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
		{
			return MeasurementUtility.GenerateHistogram(this, intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero,
														allowExtraIntervalBeyondMax, useIntervalsForPercentiles, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="threshold"></param>
		/// <param name="frustrationRatio"></param>
		/// <returns></returns>
		public ApdexData GenerateApdex(float threshold, float frustrationRatio)
		{
			return MeasurementUtility.GenerateApdex(this, threshold, frustrationRatio);
		}

		/// <summary>
		/// Gets the delimited values (4.7 or 4.8|2.3|12|6.3 or null when empty).
		/// </summary>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Design", "CA1024")]
		public string GetDelimitedValues()
		{
			StringBuilder values = new StringBuilder();
			var valueCount = _listMeasurements.Count;

			for (int index = 0; index < valueCount; ++index)
			{
				if (0 < index)
				{
					values.Append(ValueDelimiter);
				}
				// Invariant culture keeps '.' as the decimal point, so the text parses back
				// through Read(string).
				values.AppendFormat(CultureInfo.InvariantCulture, "{0}", _listMeasurements[index]);
			}

			// An empty list returns null rather than an empty string, which Read(string) handles
			// as empty.
			if (0 >= valueCount) { return null; }
			return values.ToString();
		}
		#endregion

		#region Utility Method

		/// <summary>
		/// 
		/// </summary>
		/// <param name="listMeasurements"></param>
		public void Aggregate(IList<double> listMeasurements)
		{
			for (int index = 0, count = (null == listMeasurements) ? 0 : listMeasurements.Count; index < count; ++index)
			{
				Aggregate(listMeasurements[index]);
			}
		}

		#endregion
	}
}
