/*
 * Holds a box-plot summary of a value series on top of HistogramDataItem's count and max: min,
 * lower and upper quartiles, median, 85th and 95th percentiles, and a running total that feeds the
 * average. GenerateBoxPlot builds an instance from a median-capable measurement. The Aggregate
 * methods grow an instance and keep count, min, max and total exact, but leave the quartiles,
 * median and percentiles as they were first set. The binary and JSON forms append a version byte
 * and six quantile doubles after the base data, followed by the total only from version 2. The
 * monitor methods render an HTML table header and a row whose columns match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	[DataContract]
	[Serializable]
	public class BoxPlotData : HistogramDataItem, IAverageMeasurement, IMeasurement, IEquatable<BoxPlotData>
	{
		#region Constants
		/// <summary>
		/// Version 2 added the total; version 1 records carry none.
		/// </summary>
		public const byte CurrentVersionValueBoxPlot = 2;
		public new const string ClassName = "BoxPlotData";
		public const string RandomizeVersionBoxPlotKey = ClassName + ".Version";
		public const string RandomizeLowerQuartileKey = ClassName + "." + "LowerQuartile";
		public const string RandomizeMedianKey = ClassName + "." + "Median";
		public const string RandomizeMinKey = ClassName + "." + "Min";
		public const string RandomizePercentile85Key = ClassName + "." + "Percentile85";
		public const string RandomizePercentile95Key = ClassName + "." + "Percentile95";
		public const string RandomizeTotalKey = ClassName + "." + "Total";
		public const string RandomizeUpperQuartileKey = ClassName + "." + "UpperQuartile";
		/// <summary>
		/// Number of JSON array entries this class adds in version 1: the version and the six
		/// quantile values. The total entry is not counted.
		/// </summary>
		private const int JsonSizeV1 = 7;
		#endregion

		#region Parameters
		private static readonly RandomizeParameter RandomizeVersionBoxPlot = new RandomizeParameter(RandomizeVersionBoxPlotKey, CurrentVersionValueBoxPlot);
		private static readonly RandomizeParameter RandomizeLowerQuartile = new RandomizeParameter(RandomizeLowerQuartileKey, 1, 10);
		private static readonly RandomizeParameter RandomizeMedian = new RandomizeParameter(RandomizeMedianKey, 1, 10);
		private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 1, 10);
		private static readonly RandomizeParameter RandomizePercentile85 = new RandomizeParameter(RandomizePercentile85Key, 1, 10);
		private static readonly RandomizeParameter RandomizePercentile95 = new RandomizeParameter(RandomizePercentile95Key, 1, 10);
		private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 10000, 99999);
		private static readonly RandomizeParameter RandomizeUpperQuartile = new RandomizeParameter(RandomizeUpperQuartileKey, 1, 10);
		#endregion Parameters

		#region Fields
		private byte _versionBoxPlot = CurrentVersionValueBoxPlot;
		private double _lowerQuartile;
		private double _median;
		private double _min;
		private double _percentile85;
		private double _percentile95;
		private double _total;
		private double _upperQuartile;
		private JsonObject _jsonTmp;
		#endregion

		#region IAverageMeasurement
		/// <summary>
		/// Mean of all aggregated values, or 0 for a zero count. For example, a total of 10 over a
		/// count of 4 gives 2.5.
		/// </summary>
		public double Average => 0L >= Count ? 0d : _total / Count;
		public double? AverageNullable => 0L >= Count ? null : (double?)(_total / Count);
		#endregion

		#region Properties
		[DataMember]
		public double LowerQuartile
		{
			get { return _lowerQuartile; }
			set { _lowerQuartile = value; }
		}

		[DataMember]
		public double Median
		{
			get { return _median; }
			set { _median = value; }
		}

		[DataMember]
		public double Min
		{
			get { return _min; }
			set { _min = value; }
		}

		[DataMember]
		public double Percentile85
		{
			get { return _percentile85; }
			set { _percentile85 = value; }
		}

		[DataMember]
		public double Percentile95
		{
			get { return _percentile95; }
			set { _percentile95 = value; }
		}

		[DataMember]
		public double Total
		{
			get { return _total; }
			set { _total = value; }
		}

		[DataMember]
		public double UpperQuartile
		{
			get { return _upperQuartile; }
			set { _upperQuartile = value; }
		}

		public byte VersionBoxPlot
		{
			get { return _versionBoxPlot; }
			set { _versionBoxPlot = ValidateVersionForReading(value, CurrentVersionValueBoxPlot); }
		}

		/// <summary>
		/// Builds the JSON form once and caches it. It writes again when there is no cache or the
		/// cached object is not a dictionary.
		/// </summary>
		private JsonObject JsonObjectValue
		{
			get
			{
				if (true != _jsonTmp?.IsDictionary)
				{
					Write(out _jsonTmp);
				}
				return _jsonTmp;
			}
		}

		/// <summary>
		/// Marks where any entries of a subclass would begin, just as Read starts this class's
		/// entries at base.JsonSize.
		/// </summary>
		public override int JsonSize => base.JsonSize + JsonSizeV1;

		#endregion

		#region Creation
		public BoxPlotData() {}

		/// <summary>
		/// Watch the argument order: max comes before min, and the lower quartile before the upper.
		/// The total defaults to 0, so Average stays 0 until values are aggregated.
		/// </summary>
		public BoxPlotData(long count, double max, double min, double median, double lowerQuartile, double upperQuartile, double percentile85, double percentile95, double total = 0) : base(count, max)
		{
			_min = min;
			_median = median;
			_lowerQuartile = lowerQuartile;
			_upperQuartile = upperQuartile;
			_percentile85 = percentile85;
			_percentile95 = percentile95;
			_total = total;
		}

		public BoxPlotData(BoxPlotData copyFrom) : base(copyFrom)
		{
			_versionBoxPlot = copyFrom._versionBoxPlot;
			_lowerQuartile = copyFrom._lowerQuartile;
			_median = copyFrom._median;
			_min = copyFrom._min;
			_percentile85 = copyFrom._percentile85;
			_percentile95 = copyFrom._percentile95;
			_total = copyFrom._total;
			_upperQuartile = copyFrom._upperQuartile;
		}

		[IgnoreDataMember]
		public long Counter
		{
			get { return Count; }
			set { Count = value; }
		}

		[IgnoreDataMember]
		public double CounterDouble
		{
			get { return Count; }
			// The setter truncates toward zero, so 2.9 sets Count to 2.
			set { Count = (long) value; }
		}
		#endregion

		#region Static methods
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValueBoxPlot, RandomizeVersionKey);
		}

		/// <summary>
		/// Returns null for an empty measurement. Otherwise it calls UpdateMedian before reading
		/// the median and percentiles, and maps the 25th and 75th percentiles to the lower and
		/// upper quartiles. The nullable results are unwrapped directly, relying on them being
		/// present whenever the counter is non-zero.
		/// </summary>
		public static BoxPlotData GenerateBoxPlot(IThinMedianMeasurement medianMeasurement)
		{
			long count = medianMeasurement.Counter;
			if (count == 0)
			{
				return null;
			}

			medianMeasurement.UpdateMedian();

			// ReSharper disable PossibleInvalidOperationException
			BoxPlotData returnValue = new BoxPlotData(count,
			                                          medianMeasurement.MaxNullable.Value,
			                                          medianMeasurement.MinNullable.Value,
			                                          medianMeasurement.MedianNullable.Value,
			                                          medianMeasurement.GetPercentileNullable(25).Value,
			                                          medianMeasurement.GetPercentileNullable(75).Value,
			                                          medianMeasurement.GetPercentileNullable(85).Value,
			                                          medianMeasurement.GetPercentileNullable(95).Value,
			                                          medianMeasurement.TotalDouble);
			// ReSharper restore PossibleInvalidOperationException
			return returnValue;
		}

		/// <summary>
		/// Needs at least two values, otherwise returns null. A missing percentile counts as 0, and
		/// the result is the absolute gap: a 75th of 8 and a 25th of 3 give 5.
		/// </summary>
		public static double? GenerateInterQuartileRange(IThinMedianMeasurement medianMeasurement)
		{
			long count = medianMeasurement.Counter;
			if (count <= 1)
			{
				return null;
			}

			medianMeasurement.UpdateMedian();
			double pct75 = medianMeasurement.GetPercentileNullable(75).GetValueOrDefault();
			double pct25 = medianMeasurement.GetPercentileNullable(25).GetValueOrDefault();
			double returnValue = Math.Abs(pct75 - pct25);
			return returnValue;
		}
		#endregion

		#region IMeasurement methods
		public override object Clone()
		{
			return new BoxPlotData(this);
		}

		/// <summary>
		/// These header columns must stay in the same order as the cells written by
		/// GetMonitorContent.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer.Table()
				.Tr()
				.Th("Count").Th("Min").Th("25%").Th("Median").Th("75%").Th("85%").Th("95%").Th("Max").Th("Average")
				.TrEnd();
			return writer.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer.Tr()
				.Td(Count, "right")
				.Td(_min.ToString("n3", CultureInfo.InvariantCulture), "right")
				.Td(_lowerQuartile.ToString("n3", CultureInfo.InvariantCulture), "right")
				.Td(_median.ToString("n3", CultureInfo.InvariantCulture), "right")
				.Td(_upperQuartile.ToString("n3", CultureInfo.InvariantCulture), "right")
				.Td(_percentile85.ToString("n3", CultureInfo.InvariantCulture), "right")
				.Td(_percentile95.ToString("n3", CultureInfo.InvariantCulture), "right")
				.Td(Max.ToString("n3", CultureInfo.InvariantCulture), "right")
				.Td(0L < Count ? Average.ToString("n3", CultureInfo.InvariantCulture) : string.Empty, "right")
				.TrEnd();
			return writer.ToString();
		}
		#endregion IMeasurement methods

		#region IBinaryReaderWriter methods
		/// <summary>
		/// Wire order: base record, version byte, min, lower quartile, median, upper quartile,
		/// 85th, 95th, and then the total only when the version is at least 2. ReadNoEndOfRecord
		/// and both JSON methods follow the same order.
		/// </summary>
		public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			base.WriteNoEndOfRecord(writer);
			writer.Write(ValidateVersionForWriting(ref _versionBoxPlot, CurrentVersionValueBoxPlot));
			writer.Write(_min);
			writer.Write(_lowerQuartile);
			writer.Write(_median);
			writer.Write(_upperQuartile);
			writer.Write(_percentile85);
			writer.Write(_percentile95);
			if (_versionBoxPlot >= 2)
			{
				writer.Write(_total);
			}
		}
		#endregion

		#region IJsonReaderWriter methods
		public override void Write(out JsonObject writer)
		{
			base.Write(out writer);
			IList<JsonObject> writerArray = writer.ArrayObject;
			writerArray.Add(new JsonObject((long) _versionBoxPlot));
			writerArray.Add(new JsonObject(_min));
			writerArray.Add(new JsonObject(_lowerQuartile));
			writerArray.Add(new JsonObject(_median));
			writerArray.Add(new JsonObject(_upperQuartile));
			writerArray.Add(new JsonObject(_percentile85));
			writerArray.Add(new JsonObject(_percentile95));
			// The total is appended only for version 2 or later, so a version 1 array ends at the
			// 95th percentile.
			if (_versionBoxPlot >= 2)
			{
				writerArray.Add(new JsonObject(_total));
			}
		}
		#endregion

		#region IBinaryReaderWriter methods
		public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			base.ReadNoEndOfRecord(reader);
			VersionBoxPlot = reader.ReadByte();
			_min = reader.ReadDouble();
			_lowerQuartile = reader.ReadDouble();
			_median = reader.ReadDouble();
			_upperQuartile = reader.ReadDouble();
			_percentile85 = reader.ReadDouble();
			_percentile95 = reader.ReadDouble();
			// Resets the total first, so a version 1 record does not keep a total from earlier
			// state.
			_total = 0;
			if (_versionBoxPlot >= 2)
			{
				_total = reader.ReadDouble();
			}
		}
		#endregion

		#region IJsonReaderWriter methods
		public override void Read(JsonObject reader)
		{
			base.Read(reader);
			IList<JsonObject> readerArray = reader.ArrayObject;

			// This class's entries follow the base's entries, and base.JsonSize gives how many of
			// those there are.
			int index = base.JsonSize;
			// Assigning through the property validates the version before the code decides whether
			// a total entry follows.
			VersionBoxPlot = (byte) readerArray[index++].IntegerObject;
			_min = readerArray[index++].FloatObject;
			_lowerQuartile = readerArray[index++].FloatObject;
			_median = readerArray[index++].FloatObject;
			_upperQuartile = readerArray[index++].FloatObject;
			_percentile85 = readerArray[index++].FloatObject;
			_percentile95 = readerArray[index++].FloatObject;
			_total = 0;
			if (_versionBoxPlot >= 2)
			{
				_total = readerArray[index++].FloatObject;
			}
		}
		#endregion

		#region IEquatable<BoxPlotData> Members
		/// <summary>
		/// Compares every field, including the version and the total.
		/// </summary>
		public bool Equals(BoxPlotData other)
		{
			bool returnValue = base.Equals(other)
			                   && _versionBoxPlot.Equals(other._versionBoxPlot)
			                   && _lowerQuartile.Equals(other._lowerQuartile)
			                   && _median.Equals(other._median)
			                   && _min.Equals(other._min)
			                   && _percentile85.Equals(other._percentile85)
			                   && _percentile95.Equals(other._percentile95)
			                   && _upperQuartile.Equals(other._upperQuartile)
			                   && _total.Equals(other._total);
			return returnValue;
		}
		#endregion

		#region IRandomize methods
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			// The version is set before the total, so the version test below sees the new value.
			VersionBoxPlot = RandomizeUtility.RandomByte(parameters, RandomizeVersionBoxPlot);
			_lowerQuartile = RandomizeUtility.RandomDouble(parameters, RandomizeLowerQuartile);
			_median = RandomizeUtility.RandomDouble(parameters, RandomizeMedian);
			_min = RandomizeUtility.RandomDouble(parameters, RandomizeMin);
			_percentile85 = RandomizeUtility.RandomDouble(parameters, RandomizePercentile85);
			_percentile95 = RandomizeUtility.RandomDouble(parameters, RandomizePercentile95);
			_upperQuartile = RandomizeUtility.RandomDouble(parameters, RandomizeUpperQuartile);
			_total = 0;
			// Version 1 records carry no total, so it stays 0 for them.
			if (_versionBoxPlot >= 2)
			{
				_total = RandomizeUtility.RandomDouble(parameters, RandomizeTotal);
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Merges another BoxPlotData and ignores other types. first is computed before Count
		/// changes, so an empty target copies every quantile from the source. Later merges sum
		/// count and total and widen min and max: a min of 2 merged with a min of 1 gives 1. The
		/// quartiles, median and percentiles keep their first values.
		/// </summary>
		public void Aggregate(IMeasurement measurement)
		{
			if (measurement is BoxPlotData boxPlotData)
			{
				bool first = Count == 0;

				Count += boxPlotData.Count;

				_total += boxPlotData._total;

				if (first)
				{
					//// Copy the median values
					LowerQuartile = boxPlotData.LowerQuartile;
					Max = boxPlotData.Max;
					Median = boxPlotData.Median;
					Min = boxPlotData.Min;
					Percentile85 = boxPlotData.Percentile85;
					Percentile95 = boxPlotData.Percentile95;
					UpperQuartile = boxPlotData.UpperQuartile;
				}
				else
				{
					//// Let the other median values be changed once the data comes in
					Max = Math.Max(Max, boxPlotData.Max);
					Min = Math.Min(Min, boxPlotData.Min);
				}
			}
		}

		/// <summary>
		/// For this type, the light merge is the same as the full Aggregate.
		/// </summary>
		public void AggregateLight(IMeasurement measurement)
		{
			Aggregate(measurement);
		}

		/// <summary>
		/// Adds one raw value. The first value sets both min and max, later values widen them, and
		/// count and total always grow. For example, 3 then 1 give min 1, max 3, total 4, count 2
		/// and average 2. The quartiles, median and percentiles are not touched.
		/// </summary>
		public void Aggregate(double value)
		{
			if (Count == 0)
			{
				_min = value;
				Max = value;
			}
			else
			{
				if (value > Max)
				{
					Max = value;
				}
				if (value < _min)
				{
					_min = value;
				}
			}
			Count++;
			_total += value;
		}

		public void Aggregate(long value)
		{
			Aggregate((double) value);
		}

		/// <summary>
		/// Resets the count and every statistic but keeps the version.
		/// </summary>
		public void Clear()
		{
			Count = 0;
			Max = 0;
			_lowerQuartile = 0;
			_median = 0;
			_min = 0;
			_percentile85 = 0;
			_percentile95 = 0;
			_total = 0;
			_upperQuartile = 0;
		}

		/// <summary>
		/// A count of zero or less is left unchanged, and the total is not adjusted.
		/// </summary>
		public void DecrementCounter()
		{
			if (0L < Count)
			{
				--Count;
			}
		}

		/// <summary>
		/// Saturating step that detects wraparound by comparing the sum with Count. A positive step
		/// that wraps yields long.MaxValue, and a negative one yields long.MinValue. For example,
		/// long.MaxValue - 1 plus 5 gives long.MaxValue, while a zero step returns at once.
		/// </summary>
		public void IncrementCounter(long incr = 1)
		{
			if (incr == 0)
			{
				return;
			}
			bool add = incr > 0;
			Count = add ? (Count + incr <= Count) ? long.MaxValue : Count + incr : (Count + incr < Count) ? Count + incr : long.MinValue;
		}

		/// <summary>
		/// Truncates the total toward zero, so 7.8 gives 7.
		/// </summary>
		public long TotalLong => (long)_total;
		public double TotalDouble => _total;
		/// <summary>
		/// These nullable views return null while Count is zero or less, so an empty box plot
		/// reports no total, counter, max or min.
		/// </summary>
		public double? TotalDoubleNullable => 0L >= Count ? null : (double?)_total;

		public double? CounterNullable => 0L >= Count ? null : (double?)Count;
		public double? WeightedCounterNullable => CounterNullable;

		public double? MaxNullable => 0L >= Count ? null : (double?)Max;

		public double? MinNullable => 0L >= Count ? null : (double?)_min;

		public MeasurementClassType MeasurementClass => MeasurementClassType.BoxPlot;
		#endregion

		#region IAverageMeasurement
		/// <summary>
		/// Every value has equal weight here, so the weighted average is the plain average.
		/// </summary>
		public double? WeightedAverageNullable => AverageNullable;
		#endregion
	}
}
