/*
 * Counts weighted samples into a fixed set of bins and derives summary statistics from those bin
 * counts. The bins are linear or base-10 logarithmic, with an optional zero bin in front and an
 * optional overflow bin at the end. Initialize turns the range, interval count, interval size and
 * flags into two parallel arrays: each bin's upper bound, and its accumulated count. The Add
 * variants choose a bin through the shared _index cursor and then increment it, which also updates
 * the counter, total, min and max. Update fills in the median, standard deviation and geometric
 * statistics, using each bin's upper bound as its representative value. The binary and JSON
 * readers rebuild the bins with Initialize before they fill in the counts.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	/// A sampled histogram whose counter and bin counts are doubles, so fractional sample
	/// multipliers can be added without rounding.
	/// </summary>
	[Serializable]
	[DataContract]
	public class HistogramDataSampled : BaseVersionedData, ICloneable, IComparable<HistogramDataSampled>, IEquatable<HistogramDataSampled>, IJsonReaderWriter, IMeasurementSampled, IRandomize
	{
		/// <summary>
		/// Default randomization parameters; Randomize hands each one, together with the caller's
		/// dictionary, to RandomizeUtility, and the key strings match the public constants below.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("HistogramDataSampled.Version", 1);

		private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter("HistogramDataSampled.BitFlags", 0L, 7L);

		private static readonly RandomizeParameter RandomizeCountData = new RandomizeParameter("HistogramDataSampled.CountData", 2, 20);

		private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter("HistogramDataSampled.Count", 0, 127, 255, 32767, ushort.MaxValue, int.MaxValue, uint.MaxValue, long.MaxValue);

		private static readonly RandomizeParameter RandomizeDataMax = new RandomizeParameter("HistogramDataSampled.DataMax", 10000, 100000);

		private static readonly RandomizeParameter RandomizeDataMin = new RandomizeParameter("HistogramDataSampled.DataMin", 0, 10000);

		private static readonly RandomizeParameter RandomizeIntervals = new RandomizeParameter("HistogramDataSampled.Intervals", 10, 100);

		private static readonly RandomizeParameter RandomizeIntervalSize = new RandomizeParameter("HistogramDataSampled.IntervalSize", 100, 1000);

		private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter("HistogramDataSampled.Max", 50000, 100000);

		private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter("HistogramDataSampled.Min", 0, 10);

		public static readonly ConfigParameterIntegerLimits IntervalLimits = new ConfigParameterIntegerLimits(10L, 2L, 1000L);

		public static readonly ConfigParameterIntegerLimits IntervalSizeLimits = new ConfigParameterIntegerLimits(0L, 0L, 1000000000L);

		/// <summary>
		/// MaxIntervals also limits the fast path in AddOptimized: direct indexing is used only
		/// when the data range spans at most this many interval sizes.
		/// </summary>
		internal const ushort MinIntervals = 2;

		internal const ushort MaxIntervals = 1000;

		/// <summary>
		/// The JSON record has eleven elements: version, flags, data max, data min, counter, total,
		/// max, min, interval count, interval size and the count array.
		/// </summary>
		private const int JsonSizeV1 = 11;

		public const byte CurrentVersionValue = 1;

		public const string ClassName = "HistogramDataSampled";

		public const string RandomizeVersionKey = "HistogramDataSampled.Version";

		public const string RandomizeBitFlagsKey = "HistogramDataSampled.BitFlags";

		public const string RandomizeCountDataKey = "HistogramDataSampled.CountData";

		public const string RandomizeCountKey = "HistogramDataSampled.Count";

		public const string RandomizeDataMaxKey = "HistogramDataSampled.DataMax";

		public const string RandomizeDataMinKey = "HistogramDataSampled.DataMin";

		public const string RandomizeIntervalsKey = "HistogramDataSampled.Intervals";

		public const string RandomizeIntervalSizeKey = "HistogramDataSampled.IntervalSize";

		public const string RandomizeMaxKey = "HistogramDataSampled.Max";

		public const string RandomizeMinKey = "HistogramDataSampled.Min";

		private double _dataMax;

		private double _dataMin;

		private double _max;

		private double _min;

		private double _total;

		/// <summary>
		/// Source of truth for the three flag options; the bool fields below cache its bits for the
		/// hot paths.
		/// </summary>
		private Flags _bitFlags;

		/// <summary>
		/// Zero means the bins are divided evenly by interval count, or that the histogram is
		/// logarithmic; a positive value fixes the bin width.
		/// </summary>
		private int _intervalSize;

		/// <summary>
		/// Parallel to _listIntervalMax: element i holds the weighted count of values that fell
		/// into bin i.
		/// </summary>
		private double[] _listIntervalCount;

		/// <summary>
		/// Sum of all added weights; an empty histogram is one whose counter is not positive.
		/// </summary>
		private double _counter;

		private ushort _intervals;

		/// <summary>
		/// The next three fields mirror bits of _bitFlags; the BitFlags setter and the flag
		/// property setters keep them in step.
		/// </summary>
		private bool _allowExtraIntervalBeyondMax;

		private bool _allowZeroInterval;

		private bool _isLogarithmic;

		private double? _geometricMean;

		private double? _geometricStandardDeviation;

		private double? _median;

		private double? _standardDeviation;

		/// <summary>
		/// Bin cursor shared by the Add methods and IncrementCount/IncrementCounterOnly, so it has
		/// to be set before each increment.
		/// </summary>
		private int _index;

		/// <summary>
		/// Upper bound of each bin, inclusive: a value equal to a bound lands in that bin.
		/// </summary>
		private double[] _listIntervalMax;

		[DataMember]
		public bool AllowExtraIntervalBeyondMax
		{
			// Reads the flag bit, not the cached field; both agree because every setter updates
			// them together.
			get
			{
				return HasFlag(Flags.AllowExtraIntervalBeyondMax);
			}
			set
			{
				// SetFlag writes _bitFlags directly and skips the BitFlags setter, so the cached
				// field has to be assigned here as well.
				SetFlag(Flags.AllowExtraIntervalBeyondMax, value);
				_allowExtraIntervalBeyondMax = value;
			}
		}

		[DataMember]
		public bool AllowZeroInterval
		{
			get
			{
				return HasFlag(Flags.AllowZeroInterval);
			}
			set
			{
				SetFlag(Flags.AllowZeroInterval, value);
				_allowZeroInterval = value;
			}
		}

		/// <summary>
		/// The mean of the actual added values, because the total accumulates each value times its
		/// weight rather than bin bounds.
		/// </summary>
		public double Average => ((0.0 < _counter) ? (_total / (double)_counter) : 0.0);

		public int CountData => _listIntervalCount?.Length ?? 0;

		[DataMember]
		public long Counter
		{
			get
			{
				// Truncates a fractional weighted counter toward zero, for example 7.9 becomes 7.
				return (long)_counter;
			}
			set
			{
			}
		}

		public double CounterDouble
		{
			get
			{
				return _counter;
			}
			set
			{
			}
		}

		[DataMember]
		public double DataMax
		{
			get
			{
				return _dataMax;
			}
			set
			{
			}
		}

		[DataMember]
		public double DataMin
		{
			get
			{
				return _dataMin;
			}
			set
			{
			}
		}

		public Flags BitFlags
		{
			get
			{
				return _bitFlags;
			}
			// Every change of the flags refreshes the three cached booleans from the new bits;
			// when no bit is set they are all cleared directly.
			private set
			{
				_bitFlags = value;
				if ((int)_bitFlags != 0)
				{
					_allowExtraIntervalBeyondMax = AllowExtraIntervalBeyondMax;
					_allowZeroInterval = AllowZeroInterval;
					_isLogarithmic = IsLogarithmic;
				}
				else
				{
					_allowExtraIntervalBeyondMax = false;
					_allowZeroInterval = false;
					_isLogarithmic = false;
				}
			}
		}

		[DataMember]
		public ushort Intervals
		{
			get
			{
				return _intervals;
			}
			set
			{
			}
		}

		[DataMember]
		public int IntervalSize
		{
			get
			{
				return _intervalSize;
			}
			set
			{
			}
		}

		[DataMember]
		public bool IsLogarithmic
		{
			get
			{
				return HasFlag(Flags.IsLogarithmic);
			}
			set
			{
				SetFlag(Flags.IsLogarithmic, value);
				_isLogarithmic = value;
			}
		}

		public double[] ListIntervalCount => _listIntervalCount;

		public double[] ListIntervalMax
		{
			get
			{
				return _listIntervalMax;
			}
			internal set
			{
				// A replacement is accepted only when it is non-null and has the same length as
				// the current bounds; anything else is ignored so that bounds and counts stay
				// aligned.
				if (value != null && _listIntervalMax.Length == value.Length)
				{
					_listIntervalMax = value;
				}
			}
		}

		[DataMember]
		public double Max
		{
			get
			{
				return _max;
			}
			set
			{
			}
		}

		[DataMember]
		public double Min
		{
			get
			{
				return _min;
			}
			set
			{
			}
		}

		[DataMember]
		public double Total
		{
			get
			{
				return _total;
			}
			set
			{
			}
		}

		public double? AverageNullable
		{
			get
			{
				// The nullable statistics return null when nothing has been counted, unlike
				// Average, which returns 0 in that case.
				if (!(0.0 < _counter))
				{
					return null;
				}
				return _total / _counter;
			}
		}

		public int CounterMedian => (int)_counter;

		public double? CounterNullable => _counter;

		public override byte CurrentVersion => 1;

		public double? GeometricMeanNullable => _geometricMean;

		public double? GeometricStandardDeviationNullable => _geometricStandardDeviation;

		public virtual int JsonSize => 11;

		public double? MaxNullable
		{
			get
			{
				if (!(0.0 < _counter))
				{
					return null;
				}
				return _max;
			}
		}

		public MeasurementClassType MeasurementClass => MeasurementClassType.HistogramSampled;

		public double? MedianNullable => _median;

		public double? MinNullable
		{
			get
			{
				if (!(0.0 < _counter))
				{
					return null;
				}
				return _min;
			}
		}

		public double? StandardDeviationNullable => _standardDeviation;

		public double TotalDouble => _total;

		public double? TotalDoubleNullable
		{
			get
			{
				if (!(0.0 < _counter))
				{
					return null;
				}
				return _total;
			}
		}

		public long TotalLong => (long)_total;

		public double? WeightedAverageNullable => AverageNullable;

		public double? WeightedCounterNullable => CounterNullable;

		public HistogramDataSampled()
		{
		}

		public HistogramDataSampled(int intervals, bool isLogarithmic, int intervalSize, double dataMax)
			: this(intervals, isLogarithmic, intervalSize, dataMax, 0.0, allowExtraIntervalBeyondMax: false, allowZeroInterval: false)
		{
		}

		/// <summary>
		/// The overflow bin is switched on exactly when both the interval count and the interval
		/// size are positive.
		/// </summary>
		public HistogramDataSampled(int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin)
			: this(intervals, isLogarithmic, intervalSize, dataMax, dataMin, 0 < intervals && 0 < intervalSize, allowZeroInterval: false)
		{
		}

		public HistogramDataSampled(int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax)
			: this(intervals, isLogarithmic, intervalSize, dataMax, 0.0, allowExtraIntervalBeyondMax, allowZeroInterval: false)
		{
		}

		public HistogramDataSampled(int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax, bool allowZeroInterval)
			: this(intervals, isLogarithmic, intervalSize, dataMax, 0.0, allowExtraIntervalBeyondMax, allowZeroInterval)
		{
		}

		/// <summary>
		/// The flag setters run first so that _bitFlags holds all three options; Initialize then
		/// reassigns it through BitFlags, which refreshes the cached booleans before the bins are
		/// built.
		/// </summary>
		public HistogramDataSampled(int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin, bool allowExtraIntervalBeyondMax, bool allowZeroInterval)
		{
			AllowExtraIntervalBeyondMax = allowExtraIntervalBeyondMax;
			AllowZeroInterval = allowZeroInterval;
			IsLogarithmic = isLogarithmic;
			Initialize((ushort)intervals, intervalSize, dataMax, dataMin, _bitFlags);
		}

		/// <summary>
		/// The bins are rebuilt from the source's parameters rather than copied, and counts are
		/// copied only up to the shorter array. Median, deviation and geometric values are not
		/// carried over; they stay null until Update runs.
		/// </summary>
		public HistogramDataSampled(HistogramDataSampled copyFrom)
			: base(copyFrom)
		{
			Initialize(copyFrom._intervals, copyFrom._intervalSize, copyFrom._dataMax, copyFrom._dataMin, copyFrom._bitFlags);
			int num = Math.Min(CountData, copyFrom.CountData);
			for (int i = 0; i < num; i++)
			{
				_listIntervalCount[i] = copyFrom._listIntervalCount[i];
			}
			_counter = copyFrom._counter;
			_max = copyFrom._max;
			_min = copyFrom._min;
			_total = copyFrom._total;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, "HistogramDataSampled.Version");
		}

		public object Clone()
		{
			return new HistogramDataSampled(this);
		}

		/// <summary>
		/// Anything that is not a HistogramDataSampled, including null, sorts before this instance.
		/// </summary>
		public int CompareTo(object obj)
		{
			HistogramDataSampled histogramDataSampled = obj as HistogramDataSampled;
			if (histogramDataSampled != null)
			{
				return CompareTo(histogramDataSampled);
			}
			return -1;
		}

		/// <summary>
		/// Ordering looks only at the average, so histograms with different bins but equal means
		/// compare as equal.
		/// </summary>
		public int CompareTo(HistogramDataSampled other)
		{
			return Average.CompareTo(other.Average);
		}

		public override string GetMonitorHeader(MonitorFormat format)
		{
			// Produces one header row: a "Details" column followed by one column per bin index.
			// The table opened here is not closed in this method, and GetMonitorContent's row
			// lines up under these columns.
			HtmlWriter htmlWriter = new HtmlWriter();
			int countData = CountData;
			htmlWriter.Table();
			if (0 < countData)
			{
				htmlWriter.Tr()
					.Th((object)"Details");
				for (int i = 0; i < countData; i++)
				{
					htmlWriter.Append((object)HtmlUtility.Th((object)i));
				}
				htmlWriter.TrEnd();
			}
			return htmlWriter.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter htmlWriter = new HtmlWriter();
			int countData = CountData;
			// The first cell holds a nested table of range, flags and, when anything has been
			// counted, counter, average, max and min. Each later cell shows one bin's count and
			// upper bound.
			if (0 < countData)
			{
				htmlWriter.Tr().Td()
					.Table();
				htmlWriter.Tr().Td(HtmlUtility.Bold(HtmlUtility.Nobr("Data-Max"))).Td(_dataMax.ToString("n3", CultureInfo.InvariantCulture))
					.TrEnd();
				htmlWriter.Tr().Td(HtmlUtility.Bold(HtmlUtility.Nobr("Data-Min"))).Td(_dataMin.ToString("n3", CultureInfo.InvariantCulture))
					.TrEnd();
				if ((int)_bitFlags != 0)
				{
					htmlWriter.Tr().Td(HtmlUtility.Bold("Flags")).Td(EnumerationUtility.GetBitFlagsString<Flags>((long)_bitFlags, abbreviate: false, appendHexValue: true))
						.TrEnd();
				}
				if (0.0 < _counter)
				{
					htmlWriter.Tr().Td(HtmlUtility.Bold("Counter")).Td(_counter.ToString("n3", CultureInfo.InvariantCulture))
						.TrEnd();
					htmlWriter.Tr().Td(HtmlUtility.Bold("Average")).Td(Average.ToString("n3", CultureInfo.InvariantCulture))
						.TrEnd();
					htmlWriter.Tr().Td(HtmlUtility.Bold("Max")).Td(_max.ToString("n3", CultureInfo.InvariantCulture))
						.TrEnd();
					htmlWriter.Tr().Td(HtmlUtility.Bold("Min")).Td(_min.ToString("n3", CultureInfo.InvariantCulture))
						.TrEnd();
				}
				htmlWriter.TableEnd().TdEnd();
				for (int i = 0; i < countData; i++)
				{
					htmlWriter.Td().Table().Tr()
						.Th("Count")
						.Th("Max")
						.TrEnd();
					htmlWriter.Tr().Td(_listIntervalCount[i].ToString("n0", CultureInfo.InvariantCulture), "right").Td(_listIntervalMax[i].ToString("n1", CultureInfo.InvariantCulture), "right")
						.TrEnd()
						.TableEnd()
						.TdEnd();
				}
				htmlWriter.TrEnd();
			}
			return htmlWriter.ToString();
		}

		public bool Equals(HistogramDataSampled other)
		{
			// Compares the stored data and the counts but not the bin bounds or the derived
			// statistics; the bounds follow from the compared parameters through Initialize.
			return base.Equals(other) && _bitFlags.Equals(other._bitFlags) && _dataMax.Equals(other._dataMax) && _dataMin.Equals(other._dataMin) && _counter.Equals(other._counter) && _total.Equals(other._total) && _max.Equals(other._max) && _min.Equals(other._min) && _intervals.Equals(other._intervals) && _intervalSize.Equals(other._intervalSize) && ObjectUtility.Equals<double>(_listIntervalCount, other._listIntervalCount);
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			// Only the low byte of the flags is stored, which covers all three defined bits.
			writer.Write((byte)_bitFlags);
			writer.Write(_dataMax);
			writer.Write(_dataMin);
			writer.Write(_counter);
			writer.Write(_total);
			writer.Write(_max);
			writer.Write(_min);
			writer.Write(_intervals);
			// Logarithmic histograms leave out the interval size. Read checks the same flag after
			// restoring it, so the two methods have to stay in this order.
			if (!_isLogarithmic)
			{
				writer.Write(_intervalSize);
			}
			// The number of counts is not written. The reader works it out again from the fields
			// above through Initialize, so those fields fully determine the record length.
			int countData = CountData;
			for (int i = 0; i < countData; i++)
			{
				writer.Write(_listIntervalCount[i]);
			}
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public void Write(out JsonObject writer)
		{
			List<JsonObject> list = new List<JsonObject>(JsonSize);
			long num = Version;
			list.Add(new JsonObject(num));
			list.Add(new JsonObject((long)(byte)_bitFlags));
			list.Add(new JsonObject(_dataMax));
			list.Add(new JsonObject(_dataMin));
			list.Add(new JsonObject(_counter));
			list.Add(new JsonObject(_total));
			list.Add(new JsonObject(_max));
			list.Add(new JsonObject(_min));
			list.Add(new JsonObject((long)_intervals));
			list.Add(new JsonObject((long)_intervalSize));
			list.Add(JsonObject.ConvertArrayToJsonObject(_listIntervalCount));
			writer = new JsonObject((IList<JsonObject>)list);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			// Assigning through BitFlags sets _isLogarithmic before it decides whether an interval
			// size follows.
			BitFlags = (Flags)reader.ReadByte();
			_dataMax = reader.ReadDouble();
			_dataMin = reader.ReadDouble();
			_counter = reader.ReadDouble();
			_total = reader.ReadDouble();
			_max = reader.ReadDouble();
			_min = reader.ReadDouble();
			_intervals = reader.ReadUInt16();
			if (!_isLogarithmic)
			{
				_intervalSize = reader.ReadInt32();
			}
			else
			{
				_intervalSize = 0;
			}
			// Rebuilds both arrays from the values just read before the counts are filled in;
			// derived statistics are not part of the record and need a call to Update.
			Initialize();
			int countData = CountData;
			for (int i = 0; i < countData; i++)
			{
				_listIntervalCount[i] = reader.ReadDouble();
			}
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		public void Read(JsonObject reader)
		{
			// The fixed length is checked before the version is read, then JsonSize is checked
			// again, because a derived type may report a different size.
			reader.ValidateArray(11);
			IList<JsonObject> arrayObject = reader.ArrayObject;
			int num = 0;
			Version = (byte)arrayObject[num++].IntegerObject;
			reader.ValidateArray(JsonSize);
			// Unlike the binary reader, the interval size is always present here, even for
			// logarithmic data.
			BitFlags = (Flags)(int)arrayObject[num++].IntegerObject;
			_dataMax = arrayObject[num++].FloatObject;
			_dataMin = arrayObject[num++].FloatObject;
			_counter = arrayObject[num++].FloatObject;
			_total = arrayObject[num++].FloatObject;
			_max = arrayObject[num++].FloatObject;
			_min = arrayObject[num++].FloatObject;
			_intervals = (ushort)arrayObject[num++].IntegerObject;
			_intervalSize = (int)arrayObject[num++].IntegerObject;
			Initialize();
			IList<JsonObject> arrayObject2 = arrayObject[num++].ArrayObject;
			// Copies no more counts than there are bins; a shorter or missing array leaves the
			// remaining bins at zero.
			int num3 = Math.Min((arrayObject2?.Count).GetValueOrDefault(), CountData);
			for (int i = 0; i < num3; i++)
			{
				_listIntervalCount[i] = arrayObject2[i].FloatObject;
			}
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Counter and total are reset first because the loop below adds every randomized bin
			// count to them.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_intervals = 0;
			_intervalSize = 0;
			_isLogarithmic = false;
			_counter = 0.0;
			_total = 0.0;
			// Setting the flags also sets _isLogarithmic, which chooses between a random bin width
			// for linear data and a random interval count for logarithmic data.
			BitFlags = (Flags)RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);
			_dataMax = Math.Round(RandomizeUtility.RandomDouble(parameters, RandomizeDataMax));
			_dataMin = Math.Round(RandomizeUtility.RandomDouble(parameters, RandomizeDataMin));
			if (!_isLogarithmic)
			{
				_intervalSize = RandomizeUtility.RandomInt(parameters, RandomizeIntervalSize);
			}
			else
			{
				_intervals = RandomizeUtility.RandomUShort(parameters, RandomizeIntervals);
			}
			// For linear data the interval count is still zero here, so Initialize derives it from
			// the random range and interval size.
			Initialize(_intervals, _intervalSize, _dataMax, _dataMin, _bitFlags);
			int countData = CountData;
			for (int i = 0; i < countData; i++)
			{
				double num = Math.Abs(RandomizeUtility.RandomDouble(parameters, RandomizeCount));
				_listIntervalCount[i] = num;
				_counter += num;
				// The total treats every counted sample as sitting at its bin's upper bound. Max
				// and min are drawn separately below, so they do not need to match the bins.
				_total += num * _listIntervalMax[i];
			}
			_max = RandomizeUtility.RandomDouble(parameters, RandomizeMax);
			_min = RandomizeUtility.RandomDouble(parameters, RandomizeMin);
		}

		/// <summary>
		/// Walks the cumulative counts until they reach percentile/100 × counter and returns that
		/// bin's upper bound. Example: counts [2,3,5] and 50 give a target of 5, which is reached
		/// at bin 1. If the target is never reached, for example for a percentile above 100, the
		/// result is null.
		/// </summary>
		public double? GetPercentileNullable(double percentile)
		{
			double? result = null;
			if (0.0 >= _counter)
			{
				return result;
			}
			double num = 0.0;
			double num2 = percentile / 100.0 * _counter;
			int num3 = _listIntervalCount?.Length ?? 0;
			for (int i = 0; i < num3; i++)
			{
				num += _listIntervalCount[i];
				if (num >= num2)
				{
					// A hit in the overflow bin reports the last real bin's bound instead, because
					// Initialize leaves the overflow bin's own bound at 0.
					result = ((!AllowExtraIntervalBeyondMax || i < num3 - 1) ? _listIntervalMax[i] : _listIntervalMax[num3 - 2]);
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the upper bound of the bin that holds the sample of the given 1-based rank, or 0
		/// when the counts never reach that rank. Example: counts [2,3] and rank 3 give bin 1; rank
		/// 0 gives bin 0.
		/// </summary>
		public double GetValue(int index)
		{
			double result = 0.0;
			int num = _listIntervalCount?.Length ?? 0;
			double num2 = 0.0;
			for (int i = 0; i < num; i++)
			{
				num2 += _listIntervalCount[i];
				if (num2 >= (double)index)
				{
					result = _listIntervalMax[i];
					break;
				}
			}
			return result;
		}

		public void Sort()
		{
		}

		/// <summary>
		/// The median is computed first, then the standard deviation and the geometric values in
		/// one combined pass.
		/// </summary>
		public void Update(bool updateGeometricStandardDeviation)
		{
			UpdateMedian();
			UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
		}

		/// <summary>
		/// The median ranks come from the counter truncated to a whole number. An even n averages
		/// the bounds at ranks n/2 and n/2+1; an odd n uses rank (n+1)/2. Example: counts [1,1]
		/// with bounds [10,20] give ranks 1 and 2, so the median is (10+20)/2 = 15.
		/// </summary>
		public void UpdateMedian()
		{
			_median = null;
			int countData = CountData;
			double num = 0.0;
			if (0.0 < _counter)
			{
				long num2;
				long num3;
				if ((long)_counter % 2L == 0L)
				{
					num2 = (long)(_counter / 2.0);
					num3 = num2 + 1;
				}
				else
				{
					num3 = (num2 = ((long)_counter - 1) / 2 + 1);
				}
				for (int i = 0; i < countData; i++)
				{
					num += _listIntervalCount[i];
					if (num >= (double)num2 && !_median.HasValue)
					{
						_median = _listIntervalMax[i];
						// Both ranks are the same when the count is odd, so the first bound found
						// is the median.
						if (num2 == num3)
						{
							break;
						}
					}
					if (num >= (double)num3 && _median.HasValue)
					{
						_median = (_median.Value + _listIntervalMax[i]) / 2.0;
						break;
					}
				}
			}
		}

		/// <summary>
		/// The result is a population standard deviation that uses bin upper bounds as the sample
		/// values and the actual mean from the total. With a single bin it is defined as 0.
		/// </summary>
		public void UpdateStandardDeviation()
		{
			_standardDeviation = null;
			if (0.0 < _counter)
			{
				int countData = CountData;
				double num = Average;
				double num2 = 0.0;
				if (1 < countData)
				{
					for (int i = 0; i < countData; i++)
					{
						double num3 = _listIntervalCount[i];
						if (0.0 < num3)
						{
							num2 += num3 * Math.Pow(_listIntervalMax[i] - num, 2.0);
						}
					}
					num2 /= _counter;
					_standardDeviation = Math.Sqrt(num2);
				}
				else
				{
					_standardDeviation = 0.0;
				}
			}
		}

		/// <summary>
		/// One pass gathers the squared deviations and the count-weighted natural logs of the
		/// positive bounds. The geometric mean is exp of the mean log: counts [1,1] with bounds
		/// [10,1000] give exp(ln 100) = 100. Bins whose bound is 0 or below add to the deviation
		/// but not to the geometric values.
		/// </summary>
		public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
		{
			// It is cleared first, so it stays null unless the optional second pass runs.
			_geometricStandardDeviation = null;
			if (0.0 < _counter)
			{
				int countData = CountData;
				double num = 0.0;
				double average = Average;
				double num2 = 0.0;
				double num3 = 0.0;
				if (1 < countData)
				{
					for (int i = 0; i < countData; i++)
					{
						double num5 = _listIntervalCount[i];
						if (0.0 < num5)
						{
							double num6 = _listIntervalMax[i];
							num2 += num5 * Math.Pow(num6 - average, 2.0);
							if (num6 > 0.0)
							{
								num3 += num5 * Math.Log(num6);
								num += num5;
							}
						}
					}
					num2 /= _counter;
					_standardDeviation = Math.Sqrt(num2);
					if (0.0 < num)
					{
						double num7 = num3 / num;
						_geometricMean = Math.Exp(num7);
						if (updateGeometricStandardDeviation)
						{
							num3 = 0.0;
							for (int i = 0; i < countData; i++)
							{
								double num5 = _listIntervalCount[i];
								if (0.0 < num5)
								{
									double num6 = _listIntervalMax[i];
									if (num6 > 0.0)
									{
										num3 += num5 * Math.Pow(Math.Log(num6) - num7, 2.0);
									}
								}
							}
							// The geometric standard deviation is exp of the standard deviation of
							// the logs, weighted only by the counts of positive bounds.
							_geometricStandardDeviation = Math.Exp(Math.Sqrt(num3 / num));
						}
					}
				}
				else
				{
					// With a single bin there is no spread of bounds, so the geometric mean falls
					// back to the plain average.
					_geometricMean = Average;
					_standardDeviation = 0.0;
				}
			}
			else
			{
				_standardDeviation = null;
				_geometricMean = null;
			}
		}

		/// <summary>
		/// Uses the same geometric calculation as UpdateStandardDeviationAndGeometricMean but
		/// leaves the standard deviation unchanged.
		/// </summary>
		public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
		{
			_geometricStandardDeviation = null;
			if (0.0 < _counter)
			{
				int countData = CountData;
				double num = 0.0;
				double num2 = 0.0;
				if (1 < countData)
				{
					for (int i = 0; i < countData; i++)
					{
						double num3 = _listIntervalCount[i];
						if (0.0 < num3)
						{
							double num4 = _listIntervalMax[i];
							if (num4 > 0.0)
							{
								num2 += num3 * Math.Log(num4);
								num += num3;
							}
						}
					}
					if (0.0 < num)
					{
						double num5 = num2 / num;
						_geometricMean = Math.Exp(num5);
						if (updateGeometricStandardDeviation)
						{
							num2 = 0.0;
							for (int i = 0; i < countData; i++)
							{
								double num3 = _listIntervalCount[i];
								if (0.0 < num3)
								{
									double num4 = _listIntervalMax[i];
									if (num4 > 0.0)
									{
										num2 += num3 * Math.Pow(Math.Log(num4) - num5, 2.0);
									}
								}
							}
							_geometricStandardDeviation = Math.Exp(Math.Sqrt(num2 / num));
						}
					}
				}
				else
				{
					_geometricMean = Average;
				}
			}
			else
			{
				_geometricMean = null;
			}
		}

		/// <summary>
		/// Passes this histogram's own overflow setting as the requested one.
		/// </summary>
		public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
		{
			return GenerateHistogram(intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero, _allowExtraIntervalBeyondMax, useIntervalsForPercentiles, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
		}

		/// <summary>
		/// Re-bins this histogram into a new HistogramData. Each real bin with a positive count is
		/// added at its upper bound with the count rounded to a whole number, and the overflow
		/// bin's count goes straight into the new histogram's last slot. Min, max and total are
		/// copied as recorded rather than recomputed.
		/// </summary>
		public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
		{
			if (_listIntervalCount == null || _listIntervalMax == null)
			{
				return null;
			}
			int num = CountData;
			// Index of the last real bin: the overflow bin, when there is one, is the final
			// element.
			int num2 = (_allowExtraIntervalBeyondMax ? (num - 2) : (num - 1));
			double num3 = _listIntervalMax[num2];
			// A requested maximum that is not positive, or that lies past the last real bound
			// while an overflow bin exists, is dropped in favour of that bound.
			if (dataMax.HasValue && (dataMax.Value <= 0.0 || (_allowExtraIntervalBeyondMax && dataMax.Value > num3)))
			{
				dataMax = null;
			}
			double num4 = (dataMax.HasValue ? dataMax.Value : num3);
			double num5 = (dataMin.HasValue ? dataMin.Value : (useMinOfZero ? 0.0 : _min));
			// If the recorded maximum lies beyond the target maximum, the new histogram gets an
			// overflow bin so those samples have somewhere to go.
			if (_allowExtraIntervalBeyondMax && !allowExtraIntervalBeyondMax && _max > num4)
			{
				allowExtraIntervalBeyondMax = true;
			}
			if (!dataMin.HasValue && num5 > num4)
			{
				num5 = 0.0;
			}
			if (0 >= intervals && 0 < _intervals)
			{
				intervals = _intervals;
			}
			if (intervalSize < _intervalSize)
			{
				intervalSize = _intervalSize;
			}
			if (0 < intervalSize)
			{
				// Widens the range to whole intervals. With an interval size of 100, a max of 950
				// has remainder 50 and becomes 1000, and a min of 130 has remainder 30 and becomes
				// 100.
				int num6 = (int)Math.Round(num4, 0) % intervalSize;
				if (0 < num6)
				{
					num4 = num4 - (double)num6 + (double)intervalSize;
				}
				num6 = (int)Math.Round(num5, 0) % intervalSize;
				if (0 < num6)
				{
					num5 -= num6;
				}
			}
			if (!allowExtraIntervalBeyondMax && dataMax.HasValue && dataMax.Value < _max)
			{
				allowExtraIntervalBeyondMax = true;
			}
			HistogramData histogramData = new HistogramData(intervals, isLogarithmic, intervalSize, num4, num5, allowExtraIntervalBeyondMax, useMinOfZero, isStutteredLogarithmic, null, stutteredHistogramBase10Multiple);
			for (int i = 0; i <= num2; i++)
			{
				double num7 = _listIntervalCount[i];
				if (0.0 < num7)
				{
					histogramData.AddOptimizedCounterOnly(_listIntervalMax[i], (long)Math.Round(num7));
				}
			}
			if (_allowExtraIntervalBeyondMax)
			{
				histogramData.Index = histogramData.ListIntervalCount.Length - 1;
				histogramData.IncrementCounterOnly((long)Math.Round(_listIntervalCount[num - 1]));
			}
			histogramData.SetMinMaxTotal(_min, _max, _total);
			return histogramData;
		}

		public ApdexData GenerateApdex(float threshold, float frustrationRatio)
		{
			ApdexData apdexData = new ApdexData(threshold, frustrationRatio);
			int countData = CountData;
			for (int i = 0; i < countData; i++)
			{
				// Each bin count is capped at int.MaxValue and truncated before it is passed on
				// with the bin's upper bound as the tolerance.
				int num = (int)Math.Min(2.147483647E+09, _listIntervalCount[i]);
				if (0 < num)
				{
					double tolerance = _listIntervalMax[i];
					apdexData.CheckTolerance(tolerance, num);
				}
			}
			apdexData.GenerateScore();
			return apdexData;
		}

		public void Aggregate(double value, double sampleMultiplier)
		{
			Add(value, sampleMultiplier);
		}

		public void DecrementCounter(double sampleMultipler)
		{
		}

		public void IncrementCounter(double sampleMultipler, long incr)
		{
		}

		public SampledData GetAverageMetric(bool roundToInteger)
		{
			return null;
		}

		public SampledData GetCounterMetric(bool roundToInteger)
		{
			return null;
		}

		public SampledData GetTotalMetric(bool roundToInteger)
		{
			return null;
		}

		/// <summary>
		/// Min and max are kept, but the zeroed counter makes IncrementCount overwrite them with
		/// the next value added.
		/// </summary>
		public void Clear()
		{
			int countData = CountData;
			_counter = 0.0;
			_total = 0.0;
			for (_index = 0; _index < countData; _index++)
			{
				_listIntervalCount[_index] = 0.0;
			}
			_index = 0;
		}

		/// <summary>
		/// Searches the bins in order for the first upper bound at or above the value. Example:
		/// with bounds 100, 200 … 1000, the value 250 goes to bin 2 and the value 100 goes to bin
		/// 0. The overflow bin is left out of the search and only receives values above every real
		/// bound; without one, such values are not counted at all.
		/// </summary>
		public void Add(double value, double counter = 1.0)
		{
			int num = CountData;
			int num2 = num;
			if (_allowExtraIntervalBeyondMax)
			{
				num2--;
			}
			for (_index = 0; _index < num2; _index++)
			{
				if (value <= _listIntervalMax[_index])
				{
					IncrementCount(value, counter);
					break;
				}
			}
			if (_index == num2 && _allowExtraIntervalBeyondMax)
			{
				IncrementCount(value, counter);
			}
		}

		/// <summary>
		/// Uses the same bin search as Add but updates only the bin count and the counter, leaving
		/// total, min and max untouched.
		/// </summary>
		internal void AddCounterOnly(double value, double counter = 1.0)
		{
			int num = CountData;
			int num2 = num;
			if (_allowExtraIntervalBeyondMax)
			{
				num2--;
			}
			for (_index = 0; _index < num2; _index++)
			{
				if (value <= _listIntervalMax[_index])
				{
					IncrementCounterOnly(counter);
					break;
				}
			}
			if (_index == num2 && _allowExtraIntervalBeyondMax)
			{
				IncrementCounterOnly(counter);
			}
		}

		/// <summary>
		/// The bin index is computed directly for linear bins of fixed width. Example: dataMin 0,
		/// width 100 and value 250 give ceil(2.5) − 1 = 2, the same bin the search in Add would
		/// find; a zero bin shifts every index up by 1.
		/// </summary>
		public void AddOptimized(double value, double counter = 1.0)
		{
			if (!_isLogarithmic && 0 < _intervalSize && _dataMax - _dataMin <= (double)_intervalSize * MaxIntervals)
			{
				if (value <= _dataMax)
				{
					if (value > _dataMin)
					{
						_index = (int)Math.Ceiling((value - _dataMin) / (double)_intervalSize) - 1 + (_allowZeroInterval ? 1 : 0);
					}
					else if (!_allowZeroInterval || value <= 0.0)
					{
						_index = 0;
					}
					else
					{
						_index = 1;
					}
					IncrementCount(value, counter);
				}
				else if (_allowExtraIntervalBeyondMax)
				{
					_index = CountData - 1;
					IncrementCount(value, counter);
				}
			}
			else
			{
				// Logarithmic bins, variable bin widths and very wide ranges fall back to the
				// linear search.
				Add(value, counter);
			}
		}

		/// <summary>
		/// Uses the same index arithmetic as AddOptimized but updates only the bin count and the
		/// counter.
		/// </summary>
		public void AddOptimizedCounterOnly(double value, double counter = 1.0)
		{
			if (!_isLogarithmic && 0 < _intervalSize && _dataMax - _dataMin <= (double)_intervalSize * MaxIntervals)
			{
				if (value <= _dataMax)
				{
					if (value > _dataMin)
					{
						_index = (int)Math.Ceiling((value - _dataMin) / (double)_intervalSize) - 1 + (_allowZeroInterval ? 1 : 0);
					}
					else if (!_allowZeroInterval || value <= 0.0)
					{
						_index = 0;
					}
					else
					{
						_index = 1;
					}
					IncrementCounterOnly(counter);
				}
				else if (_allowExtraIntervalBeyondMax)
				{
					_index = CountData - 1;
					IncrementCounterOnly(counter);
				}
			}
			else
			{
				AddCounterOnly(value, counter);
			}
		}

		/// <summary>
		/// For sorted input, the caller's index carries over between calls, so each search resumes
		/// where the last one stopped. A false result tells the caller to stop: once the last bin
		/// is reached, the remaining count is added there in one step. Without an overflow bin, a
		/// value above every bound is not counted and the result is true.
		/// </summary>
		public bool Add(double value, ref int index, int countRemaining)
		{
			bool result = true;
			int num = CountData;
			int num2 = num;
			if (_allowExtraIntervalBeyondMax)
			{
				num2--;
			}
			while (index < num2)
			{
				if (value <= _listIntervalMax[index])
				{
					_index = index;
					IncrementCounterOnly(1.0);
					if (!_allowExtraIntervalBeyondMax && _index == num2 - 1)
					{
						if (0 < countRemaining)
						{
							IncrementCounterOnly(countRemaining);
						}
						result = false;
					}
					break;
				}
				index++;
			}
			if (_allowExtraIntervalBeyondMax && index == num2)
			{
				_index = index;
				// The prefix increment counts the current value together with the remaining ones.
				IncrementCounterOnly(++countRemaining);
				result = false;
			}
			return result;
		}

		private void IncrementCount(double value, double counter = 1.0)
		{
			_listIntervalCount[_index] += counter;
			// The first value counted sets min and max outright instead of comparing them with
			// stale or zero values.
			if (0.0 < _counter)
			{
				_counter += counter;
				if (value > _max)
				{
					_max = value;
				}
				if (value < _min)
				{
					_min = value;
				}
			}
			else
			{
				_counter = counter;
				_max = value;
				_min = value;
			}
			// Total gains the value once per unit of counter, so it is weighted like the counter.
			_total += value * counter;
		}

		/// <summary>
		/// Leaves total, min and max unchanged; callers that use it set those separately, as
		/// GenerateHistogram does through SetMinMaxTotal.
		/// </summary>
		private void IncrementCounterOnly(double counter)
		{
			_listIntervalCount[_index] += counter;
			_counter += counter;
		}

		public void IncrementCounter(long incr = 1L)
		{
		}

		public void DecrementCounter()
		{
		}

		/// <summary>
		/// Measurements of any other type are ignored without any change.
		/// </summary>
		public void Aggregate(IMeasurement measurement)
		{
			HistogramDataSampled histogramDataSampled = measurement as HistogramDataSampled;
			if (histogramDataSampled != null)
			{
				Merge(histogramDataSampled);
			}
		}

		public void AggregateLight(IMeasurement measurement)
		{
			Aggregate(measurement);
		}

		public void Aggregate(double value)
		{
			Add(value, 1.0);
		}

		public void Aggregate(long value)
		{
			Add(value, 1.0);
		}

		/// <summary>
		/// Only the number of bins is compared, then counts are added index by index. A false
		/// result means nothing changed; an empty source also changes nothing but still returns
		/// true.
		/// </summary>
		public bool Merge(HistogramDataSampled data)
		{
			int countData = CountData;
			bool num = countData == data.CountData;
			if (num && 0.0 < data._counter)
			{
				_total += data._total;
				// If this histogram is still empty, it takes the other histogram's extremes rather
				// than comparing them with its own unset values.
				_max = 0.0 < _counter ? Math.Max(_max, data._max) : data._max;
				_min = 0.0 < _counter ? Math.Min(_min, data._min) : data._min;
				_counter += data._counter;
				for (int i = 0; i < countData; i++)
				{
					_listIntervalCount[i] += data._listIntervalCount[i];
				}
			}
			return num;
		}

		/// <summary>
		/// Turns the counts into running sums in place, for example [2,3,5] becomes [2,5,10]. The
		/// counter is not changed, so afterwards the last bin equals the summed counts.
		/// </summary>
		public void ConvertToCDF()
		{
			double num = 0.0;
			int countData = CountData;
			for (int i = 0; i < countData; i++)
			{
				_listIntervalCount[i] += num;
				num = _listIntervalCount[i];
			}
		}

		private bool HasFlag(Flags flag)
		{
			return 0 < ((int)_bitFlags & (int)flag);
		}

		/// <summary>
		/// BitFlags is assigned first so that the cached options are up to date before Initialize
		/// reads them.
		/// </summary>
		private void Initialize(ushort intervals, int intervalSize, double dataMax, double dataMin, Flags bitFlags)
		{
			BitFlags = bitFlags;
			_dataMax = dataMax;
			_dataMin = dataMin;
			MathUtility.VerifyRange(ref _dataMin, ref _dataMax);
			_intervals = intervals;
			_intervalSize = intervalSize;
			Initialize();
		}

		/// <summary>
		/// Rebuilds both arrays from the current parameters. With an interval size, the count is
		/// ceil(range/size), for example 1000/100 = 10, and it is 1 when the size is at least the
		/// range; the count is then clamped to 1–1000. Linear bounds for width 100 from 0 are 100,
		/// 200 … 900, and the last bin ends at dataMax.
		/// </summary>
		private void Initialize()
		{
			double dataMax = _dataMax;
			int intervals = _intervals;
			if (0 < _intervalSize)
			{
				// A fixed bin width always means linear bins, so the logarithmic flag is cleared
				// through the setter, which also clears the cached field.
				BitFlags &= ~Flags.IsLogarithmic;
				// This branch runs only when an overflow bin is wanted and Version is 6 or higher.
				// It snaps dataMin down to a whole width and sets dataMax to exactly intervals ×
				// width above it, and it drops the overflow flag when the snapped range already
				// covers the requested maximum.
				if (_allowExtraIntervalBeyondMax && intervals != 0 && Version >= 6)
				{
					_dataMin = Math.Floor(_dataMin / (double)_intervalSize) * (double)_intervalSize;
					_dataMax = _dataMin + (double)_intervalSize * (double)intervals;
					if (dataMax < _dataMax)
					{
						BitFlags &= ~Flags.AllowExtraIntervalBeyondMax;
					}
				}
				else
				{
					double num = _dataMax - _dataMin;
					intervals = ((!((double)_intervalSize < num)) ? ((ushort)1) : ((ushort)Math.Ceiling(num / (double)_intervalSize)));
				}
			}
			intervals = (ushort)Math.Max(1, Math.Min(1000, intervals));
			int num2 = 0;
			// With a zero bin, element 0 keeps an upper bound of 0 and the regular bins start at
			// index 1.
			int num3 = (_allowZeroInterval ? 1 : 0);
			int num4 = intervals + num3;
			if (_allowExtraIntervalBeyondMax)
			{
				// The overflow slot is appended after the last regular bin, and its bound stays 0.
				num4 += 1;
			}
			_listIntervalCount = new double[num4];
			_listIntervalMax = new double[num4];
			double num5;
			double num6;
			double num9;
			if (!_isLogarithmic)
			{
				num5 = _dataMax;
				num6 = num5;
				num9 = _dataMin;
			}
			else
			{
				// Logarithmic bins divide log10 of the range evenly: dataMin 1, dataMax 1000 and 3
				// intervals give bounds 10, 100 and 1000. Both ends are raised to at least 1 so
				// that the logarithm is defined.
				num5 = Math.Max(1.0, _dataMax);
				num6 = Math.Log10(num5);
				num9 = Math.Log10(Math.Max(1.0, _dataMin));
			}
			double num7 = ((_intervalSize == 0) ? ((num6 - num9) / (double)intervals) : ((double)_intervalSize));
			if (!_isLogarithmic && _intervalSize == 0)
			{
				// Evenly divided linear widths are rounded to three decimals.
				num7 = Math.Round(num7, 3);
			}
			if (1 < intervals && 0.0 < num7 && 0.0 < num5)
			{
				if (!_isLogarithmic)
				{
					for (; num2 < intervals - 1; num2++)
					{
						double num8 = num7 * (double)(num2 + 1) + num9;
						_listIntervalMax[num3++] = num8;
					}
				}
				else
				{
					for (; num2 < intervals - 1; num2++)
					{
						double num8 = num7 * (double)(num2 + 1) + num9;
						_listIntervalMax[num3++] = Math.Pow(10.0, num8);
					}
				}
			}
			// The last regular bin always ends exactly at the maximum, whatever rounding happened
			// in the steps above.
			_listIntervalMax[num3] = num5;
		}

		private void SetFlag(Flags flag, bool doAdd)
		{
			if (doAdd)
			{
				_bitFlags |= flag;
			}
			else
			{
				_bitFlags = (Flags)((int)_bitFlags & ~(int)flag);
			}
		}

		internal void SetMinMaxTotal(double min, double max, double total)
		{
			_min = min;
			_max = max;
			_total = total;
		}

		/// <summary>
		/// Bit values of the options stored in _bitFlags; they fit in one byte, which is how Write
		/// stores them.
		/// </summary>
		[FlagsAttribute]
		public enum Flags
		{
			None = 0,
			IsLogarithmic = 1,
			AllowExtraIntervalBeyondMax = 2,
			AllowZeroInterval = 4
		}
	}
}
