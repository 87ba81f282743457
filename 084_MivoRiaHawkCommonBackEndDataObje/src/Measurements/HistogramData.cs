/*
 * Records a distribution of numeric values as bucket counts, so that percentiles, median, mean,
 * standard deviation, geometric statistics and Apdex can be derived without keeping each value.
 * Initialize lays out parallel arrays of bucket upper bounds and counts for linear, logarithmic or
 * stuttered logarithmic spacing, with an optional zero bucket first and an optional overflow
 * bucket last. The Add family finds a bucket and stores it in the shared _index cursor, then
 * IncrementCount or DecrementCount applies the change there and updates the running counter,
 * total, min and max. Version 1 instances keep a list of HistogramDataItem instead, and the binary
 * and JSON readers and writers branch on Version so that older layouts stay readable. Merge,
 * Aggregate and GenerateHistogram combine or re-bin histograms, and the Update methods must run
 * before the nullable median and deviation properties hold current values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Extension;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	/// Histogram Data, used to provide percentiles, average etc
	///
	/// WARNING !
	///
	/// SEE COMMENTS ON HistogramDataColumns IF CHANGES ARE MADE !!!
	///
	/// </summary>
	[Serializable, DataContract] public class HistogramData : BaseVersionedData, IAdditionalTimeIntervalMetric, IRandomize, IComparable, IComparable<HistogramData>, IEquatable<HistogramData>, IThinMedianMeasurement, IAverageMeasurement
	{
		#region Constants

		/// <summary>
		/// Prefix for every randomize key below, and the value MetricName returns.
		/// </summary>
		public const string ClassName = "HistogramData";
		/// <summary>
		/// Highest layout version; Write, Read and the JSON methods each branch on version
		/// thresholds, so a change to the stored layout needs a new value here and a matching
		/// branch in each of them.
		/// </summary>
		public const byte CurrentVersionValue = 7;

		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeBitFlagsKey = ClassName + ".BitFlags";
		public const string RandomizeCountDataKey = ClassName + ".CountData";
		public const string RandomizeCountKey = ClassName + ".Count";
		public const string RandomizeDataMaxKey = ClassName + ".DataMax";
		public const string RandomizeDataMinKey = ClassName + ".DataMin";
		public const string RandomizeIntervalsKey = ClassName + ".Intervals";
		public const string RandomizeIntervalSizeKey = ClassName + ".IntervalSize";
		public const string RandomizeMaxKey = ClassName + ".Max";
		public const string RandomizeMinKey = ClassName + ".Min";
		public const string RandomizeStutteredHistogramBase10MultipleKey = ClassName + ".StutteredHistogramBase10Multiple";

		/// <summary>
		/// Valid range for the stuttered base multiple; the first decade of a stuttered layout gets
		/// ten times the multiple in unit-width buckets.
		/// </summary>
		public const byte StutteredLogarithmicBase10MultipleMax = 100;
		public const byte StutteredLogarithmicBase10MultipleMin = 1;
		/// <summary>
		/// With multiple 1 the stuttered layout has 10 buckets from 1 to 10 and 9 for each later
		/// decade, so 64 buckets end at 10,000,000, which is the top of the time interval lookup
		/// table.
		/// </summary>
		public const ushort StutteredLogarithmicIntervalsDefault = 64;

		/// <summary>
		/// Element counts of the JSON array that Write(out JsonObject) produces: version and item
		/// list, then counter, total, max and min from version 5, then the stuttered multiple from
		/// version 7.
		/// </summary>
		private const int JsonSizeV1 = 2;
		private const int JsonSizeV5 = 6;
		private const int JsonSizeV7 = 7;

		/// <summary>
		/// Default cap that Initialize applies to the regular bucket count, unless
		/// MaxIntervalsOverride is set or explicit sizing is requested.
		/// </summary>
		internal const ushort MaxIntervals = 10000;
		internal const ushort MinIntervals = 2;

		/// <summary>
		/// The stuttered layout stops after power 15, so its buckets span at most sixteen decades
		/// even when more intervals are requested.
		/// </summary>
		private const byte StutteredHistogramBase10OrdersOfMagnitudeMax = 15;

		public static readonly ConfigParameterIntegerLimits IntervalLimits = new ConfigParameterIntegerLimits(10, 2, MaxIntervals);
		public static readonly ConfigParameterIntegerLimits IntervalSizeLimits = new ConfigParameterIntegerLimits(0, 0, 1000000000);
		public static readonly ConfigParameterIntegerLimits StutteredLogarithmicHistogramBase10MultipleLimits = new ConfigParameterIntegerLimits(StutteredLogarithmicBase10MultipleMin, StutteredLogarithmicBase10MultipleMin, StutteredLogarithmicBase10MultipleMax);

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		/// <summary>
		/// Random flags are drawn from 0 to 15, the four layout flags combined; Randomize clears
		/// the zero and stuttered bits again for versions below 3.
		/// </summary>
		private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter(RandomizeBitFlagsKey, 0, (long)Flags.IsLogarithmic | (long)Flags.AllowExtraIntervalBeyondMax | (long)Flags.AllowZeroInterval | (long)Flags.IsStutteredLogarithmic);
		private static readonly RandomizeParameter RandomizeCountData = new RandomizeParameter(RandomizeCountDataKey, 2, 20);
		/// <summary>
		/// Bucket counts are drawn from boundary values up to long.MaxValue, so randomized counters
		/// and totals reach the limits of long.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, 127, 255, 32767, 65535, int.MaxValue, uint.MaxValue, long.MaxValue);
		private static readonly RandomizeParameter RandomizeDataMax = new RandomizeParameter(RandomizeDataMaxKey, 10000, 100000);
		private static readonly RandomizeParameter RandomizeDataMin = new RandomizeParameter(RandomizeDataMinKey, 0, 10000);
		private static readonly RandomizeParameter RandomizeIntervals = new RandomizeParameter(RandomizeIntervalsKey, 10, 100);
		private static readonly RandomizeParameter RandomizeIntervalSize = new RandomizeParameter(RandomizeIntervalSizeKey, 100, 1000);
		private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 50000, 100000);
		private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 10);
		public static readonly RandomizeParameter RandomizeStutteredHistogramBase10Multiple = new RandomizeParameter(RandomizeStutteredHistogramBase10MultipleKey, StutteredLogarithmicBase10MultipleMin, StutteredLogarithmicBase10MultipleMax);

		/// <summary>
		/// Guards the one-time build of the shared lookup table.
		/// </summary>
		private static object _lockStutteredLogarithmicLookupArrayForTimeInterval = new object();

		/// <summary>
		/// Built once by InitializeStutteredLogarithmicLookupArrayForTimeInterval and shared by all
		/// instances; it maps each whole value from 0 to 10,000,000 to its bucket index for base
		/// multiple 1 with a zero bucket.
		/// </summary>
		private static int[] StutteredLogarithmicLookupArrayForTimeInterval;

		#endregion Constants

		#region Sub-Classes, Structures & Templates

		/// <summary>
		/// Write stores these as a single byte, so combined values must stay below 256; the first
		/// four drive the layout, and the BitFlags setter mirrors them into the cached booleans.
		/// </summary>
		[Flags] public enum Flags
		{
			None = 0,
			IsLogarithmic = 1,
			AllowExtraIntervalBeyondMax = 2,
			AllowZeroInterval = 4,
			IsStutteredLogarithmic = 8,

			UseIntervalsForPercentiles = 16,
			UseUnevenSpacedBuckets = 32,

		}

		#endregion Sub-Classes, Structures & Templates

		#region Member Variables

		/// <summary>
		/// The Maximum value measurement
		/// </summary>
		private double _dataMax;

		/// <summary>
		/// The Minimum value measurement
		/// </summary>
		private double _dataMin;

		/// <summary>
		/// The Maximum Percentile
		/// </summary>
		private double _max;

		/// <summary>
		/// The Minimum Percentile
		/// </summary>
		private double _min;

		/// <summary>
		/// The TOTAL of all the values
		/// </summary>
		private double _total;

		/// <summary>
		/// Source of truth for the options; the four booleans below are cached copies that the hot
		/// paths read, and the flag properties and the BitFlags setter keep them in step.
		/// </summary>
		private Flags _bitFlags;
		private int _intervalSize;
		/// <summary>
		/// Count per bucket, parallel to _listIntervalMax and of the same length; index 0 is the
		/// zero bucket when a zero interval is allowed, and the last index is the overflow bucket
		/// when an extra interval beyond max is allowed.
		/// </summary>
		private long[] _listIntervalCount;

		/// <summary>
		/// Storage for version 1, and otherwise a view of the arrays that ListData builds on
		/// demand; once built, it is not refreshed when the arrays change, and PrepareWrite drops
		/// it.
		/// </summary>
		private List<HistogramDataItem> _listData;

		/// <summary>
		/// The number of values that are part of the Histogram
		/// </summary>
		private long _counter;

		/// <summary>
		/// Requested number of regular buckets, not counting the zero and overflow buckets;
		/// Initialize works out the real count in a local variable and never writes it back here.
		/// </summary>
		private ushort _intervals;
		private bool _allowExtraIntervalBeyondMax;
		private bool _allowZeroInterval;
		private bool _isLogarithmic;
		private bool _isStutteredLogarithmic;

		/// <summary>
		/// Starts at the minimum of 1, which selects the closed-form branch of
		/// GetStutteredLogarithmicIndexFromValue.
		/// </summary>
		private byte _stutteredLogarithmicHistogramBase10Multiple = StutteredLogarithmicBase10MultipleMin;

		/// <summary>
		/// Geometric Mean of this Histogram
		/// </summary>
		private double? _geometricMean;

		/// <summary>
		/// Geometric Standard Deviation of this Histogram
		/// </summary>
		private double? _geometricStandardDeviation;

		/// <summary>
		/// The Median of this Histogram
		/// </summary>
		private double? _median;

		/// <summary>
		/// The Standard Deviation of this Histogram
		/// </summary>
		private double? _standardDeviation;

		/// <summary>
		/// Cursor for the bucket chosen by the last locate step; IncrementCount, DecrementCount and
		/// IncrementCounterOnly write to whatever bucket it holds, so it must be set right before
		/// they are called.
		/// </summary>
		private int _index;

		/// <summary>
		/// List of internal intervals to use when adding values
		/// </summary>
		private double[] _listIntervalMax;

		/// <summary>
		/// Excluded from binary serialization; in this class only Clear touches it, setting it to
		/// null.
		/// </summary>
		[NonSerialized]
		private JsonObject _jsonTmp;

		#endregion Member Variables

		#region Properties

		/// <summary>
		/// The getter reads the flag bit, while the setter updates both the bit and the cached
		/// boolean that Add and Initialize read.
		/// </summary>
		[DataMember]
		public bool AllowExtraIntervalBeyondMax
		{
			get
			{
				return HasFlag(Flags.AllowExtraIntervalBeyondMax);
			}
			set
			{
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
		/// Exact mean of the values added, because _total accumulates the values themselves rather
		/// than bucket bounds; 0 when the histogram is empty.
		/// </summary>
		public double Average
		{
			get
			{
				return 0 < _counter ? _total / _counter : 0d;
			}
		}

		public Flags BitFlags
		{
			get
			{
				return _bitFlags;
			}
			// Resyncs all four cached booleans from the new bits; calling SetFlag on _bitFlags
			// alone would leave them stale.
			private set
			{
				_bitFlags = value;
				if(Flags.None != _bitFlags)
				{
					_allowExtraIntervalBeyondMax = AllowExtraIntervalBeyondMax;
					_allowZeroInterval = AllowZeroInterval;
					_isLogarithmic = IsLogarithmic;
					_isStutteredLogarithmic = IsStutteredLogarithmic;
				}
				else
				{
					_allowExtraIntervalBeyondMax = false;
					_allowZeroInterval = false;
					_isLogarithmic = false;
					_isStutteredLogarithmic = false;
				}
			}
		}

		public int BitFlagsValue => (int)_bitFlags;

		/// <summary>
		/// Number of buckets or items: the list's count when a cached or version 1 list exists,
		/// otherwise the array length, so one of the two must exist.
		/// </summary>
		public int CountData
		{
			get
			{
				return _listData != null ? _listData.Count : _listIntervalCount.Length;
			}
		}

		[DataMember]
		public long Counter
		{
			get
			{
				return _counter;
			}
			set
			{
				_counter = value;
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
				_dataMax = value;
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
				_dataMin = value;
			}
		}

		[IgnoreDataMember]
		internal int Index
		{
			get
			{
				return _index;
			}
			set
			{
				_index = value;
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
				_intervals = value;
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
				_intervalSize = value;
			}
		}

		/// <summary>
		/// Bucket width set by Initialize; in logarithmic modes it is a width in log10 units, and
		/// for linear layouts without an explicit size it is rounded to 3 decimals. AddOptimized
		/// divides by it to find a bucket directly.
		/// </summary>
		private double IntervalSizeToUse { get; set; }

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

		/// <summary>
		/// True for either logarithmic mode; both make the optimized add paths skip the direct
		/// width division.
		/// </summary>
		private bool IsLogarithmicAny => _isLogarithmic || _isStutteredLogarithmic;

		[DataMember]
		public bool IsStutteredLogarithmic
		{
			get
			{
				return HasFlag(Flags.IsStutteredLogarithmic);
			}
			set
			{
				SetFlag(Flags.IsStutteredLogarithmic, value);
				_isStutteredLogarithmic = value;
			}
		}

		[DataMember]
		public List<HistogramDataItem> ListData
		{
			get
			{
				// Builds the item view from the parallel arrays only on first access, pairing each
				// count with its upper bound; changes made to the arrays later do not reach a list
				// that is already built.
				if(_listData == null && 0 < CountData)
				{
					int count = _listIntervalCount.Length;
					_listData = new List<HistogramDataItem>(count);
					for(int i = 0; i < count; i++)
					{
						_listData.Add(new HistogramDataItem(_listIntervalCount[i], _listIntervalMax[i]));
					}
				}
				return _listData;
			}
			set
			{
				_listData = value;
			}
		}

		public long[] ListIntervalCount
		{
			get
			{
				return _listIntervalCount;
			}
		}

		public double[] ListIntervalMax
		{
			get
			{
				return _listIntervalMax;
			}
			internal set
			{
				// A null replacement, or one whose length differs, is ignored without error, so
				// the bounds keep the same length as the counts.
				if(value != null && _listIntervalMax.Length == value.Length)
					_listIntervalMax = value;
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
				_max = value;
			}
		}

		/// <summary>
		/// When set, replaces MaxIntervals as the cap in Initialize; only the main constructor sets
		/// it, and it is not serialized.
		/// </summary>
		[IgnoreDataMember]
		public ushort? MaxIntervalsOverride { get; private set; }

		[DataMember]
		public double Min
		{
			get
			{
				return _min;
			}
			set
			{
				_min = value;
			}
		}

		[DataMember]
		public byte StutteredLogarithmicHistogramBase10Multiple
		{
			get => _stutteredLogarithmicHistogramBase10Multiple;
			// Passes the value through the limits object with bounds 1 and 100 before storing it;
			// Initialize and JSON Read go through this setter, while binary Read and Merge write
			// the field directly.
			set => _stutteredLogarithmicHistogramBase10Multiple = StutteredLogarithmicHistogramBase10MultipleLimits.Validate(value);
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
				_total = value;
			}
		}

		/// <summary>
		/// Null while nothing has been counted, so callers can tell an empty histogram from a real
		/// total of zero.
		/// </summary>
		public double? TotalNullable
		{
			get
			{
				return 0 >= _counter ? (double?)null : _total;
			}
		}

		public double? AverageNullable
		{
			get
			{
				return 0 >= _counter ? (double?)null : _total / _counter;
			}
		}

		/// <summary>
		/// The cast keeps only the low 32 bits of the counter when it exceeds int.MaxValue, in the
		/// default unchecked context.
		/// </summary>
		public int CounterMedian
		{
			get
			{
				return (int)_counter;
			}
		}

		/// <summary>
		/// Never null, unlike the other nullable totals, even when the histogram is empty.
		/// </summary>
		public double? CounterNullable
		{
			get
			{
				return _counter;
			}
		}

		public override byte CurrentVersion
		{
			get
			{
				return CurrentVersionValue;
			}
		}

		public double? GeometricMeanNullable
		{
			get
			{
				return _geometricMean;
			}
		}

		public double? GeometricStandardDeviationNullable
		{
			get
			{
				return _geometricStandardDeviation;
			}
		}

		/// <summary>
		/// Expected JSON element count for this instance's version: 7 above version 6, 6 for
		/// versions 5 and 6, otherwise 2; JSON Read checks against it after reading the version.
		/// </summary>
		public virtual int JsonSize
		{
			get
			{
				byte version = Version;
				return version > 6 ? JsonSizeV7 : version > 4 ? JsonSizeV5 : JsonSizeV1;
			}
		}

		public double? MaxNullable
		{
			get
			{
				return 0 >= _counter ? (double?)null : _max;
			}
		}

		public MeasurementClassType MeasurementClass => MeasurementClassType.Histogram;

		public double? MedianNullable
		{
			get
			{
				return _median;
			}
		}

		public double? MinNullable
		{
			get
			{
				return 0 >= _counter ? (double?)null : _min;
			}
		}

		public double? StandardDeviationNullable
		{
			get
			{
				return _standardDeviation;
			}
		}

		public double TotalDouble
		{
			get
			{
				return _total;
			}
		}

		public double? TotalDoubleNullable
		{
			get
			{
				return 0 >= _counter ? (double?)null : _total;
			}
		}

		public long TotalLong
		{
			get
			{
				return (long)_total;
			}
		}

		public double? WeightedAverageNullable
		{
			get
			{
				return AverageNullable;
			}
		}

		public double? WeightedCounterNullable
		{
			get
			{
				return CounterNullable;
			}
		}

		public string ChartName
		{
			get
			{
				return "Percentile";
			}
		}

		public string MetricName
		{
			get
			{
				return ClassName;
			}
		}

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Leaves the arrays null; Read lays out the buckets, and until then Add and CountData have
		/// no arrays to use.
		/// </summary>
		public HistogramData()
		{
		}

		public HistogramData(int intervals, bool isLogarithmic, int intervalSize, double dataMax) : this(intervals, isLogarithmic, intervalSize, dataMax, 0, false, false)
		{
		}

		/// <summary>
		/// Turns on the overflow bucket only when both the interval count and the interval size are
		/// positive.
		/// </summary>
		public HistogramData(int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin) : this(intervals, isLogarithmic, intervalSize, dataMax, dataMin, 0 < intervals && 0 < intervalSize, false)
		{
		}

		public HistogramData(int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax) : this(intervals, isLogarithmic, intervalSize, dataMax, 0, allowExtraIntervalBeyondMax, false)
		{
		}

		public HistogramData(int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax, bool allowZeroInterval) : this(intervals, isLogarithmic, intervalSize, dataMax, 0, allowExtraIntervalBeyondMax, allowZeroInterval)
		{
		}

		public HistogramData(int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin, bool allowExtraIntervalBeyondMax, bool allowZeroInterval) : this(intervals, isLogarithmic, intervalSize, dataMax, dataMin, allowExtraIntervalBeyondMax, allowZeroInterval, false)
		{
		}

		/// <summary>
		/// The flags are set through the properties first so the bits and the cached booleans
		/// agree, and MaxIntervalsOverride is assigned before Initialize because Initialize reads
		/// the cap. Initialize then reapplies the resulting bits and builds the buckets; intervals
		/// is cast to ushort, so values outside 0 to 65535 wrap.
		/// </summary>
		public HistogramData(int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin, bool allowExtraIntervalBeyondMax, bool allowZeroInterval, bool isStutteredLogarithmic, ushort? maxIntervalsOverride = null, byte stutteredHistogramBase10Multiple = StutteredLogarithmicBase10MultipleMin)
		{
			AllowExtraIntervalBeyondMax = allowExtraIntervalBeyondMax;
			AllowZeroInterval = allowZeroInterval;
			IsLogarithmic = isLogarithmic;
			IsStutteredLogarithmic = isStutteredLogarithmic;
			MaxIntervalsOverride = maxIntervalsOverride;
			Initialize((ushort)intervals, intervalSize, dataMax, dataMin, _bitFlags, stutteredHistogramBase10Multiple);
		}

		/// <summary>
		/// Version 2 and later rebuild the layout from the source's settings and copy its counts
		/// and running statistics; version 1 deep-copies each item. Cached median and deviation
		/// values are not copied, so the copy needs its own Update call.
		/// </summary>
		public HistogramData(HistogramData copyFrom) : base(copyFrom)
		{
			if(copyFrom.Version > 1)
			{
				Initialize(copyFrom._intervals, copyFrom._intervalSize, copyFrom._dataMax, copyFrom._dataMin, copyFrom._bitFlags, copyFrom._stutteredLogarithmicHistogramBase10Multiple);
				// Copies the shorter of the two lengths; the rebuilt layout is capped by this
				// instance's MaxIntervalsOverride, which the copy does not take from the source,
				// so the two lengths can differ.
				int count = Math.Min(_listIntervalCount.Length, copyFrom._listIntervalCount.Length);
				for(int i = 0; i < count; i++)
				{
					_listIntervalCount[i] = copyFrom._listIntervalCount[i];
				}
				_counter = copyFrom._counter;
				_max = copyFrom._max;
				_min = copyFrom._min;
				_total = copyFrom._total;
			}
			else
			{
				int count = copyFrom.CountData;
				_listData = new List<HistogramDataItem>(count);
				for(int i = 0; i < count; i++)
				{
					_listData.Add(new HistogramDataItem(copyFrom._listData[i]));
				}
			}
		}

		#endregion Constructors

		#region Public Static Methods

		/// <summary>
		/// Returns a local version of the parameter list applicable to the version
		/// </summary>
		/// <param name="version"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Here intervals means regular buckets; dataMax and dataMin are passed as 0 because the
		/// stuttered branch of Initialize overwrites them with its first and last bucket bounds.
		/// </summary>
		public static HistogramData GenerateStutteredLogarithmicHistogram(ushort maxIntervals = StutteredLogarithmicIntervalsDefault, byte stutteredHistogramBase10Multiple = StutteredLogarithmicBase10MultipleMin, bool allowExtraIntervalBeyondMax = true, bool allowZeroInterval = true)
		{
			return new HistogramData(maxIntervals, true, 0, 0, 0, allowExtraIntervalBeyondMax, allowZeroInterval, true, null, stutteredHistogramBase10Multiple);
		}

		/// <summary>
		/// Builds the layout that the shared lookup table is computed for: 64 buckets, base
		/// multiple 1, zero and overflow buckets on. This keeps the indexes used by
		/// AddOptimizedStutteredLogarithmicForTimeInterval in line with it.
		/// </summary>
		public static HistogramData GenerateStutteredLogarithmicHistogramForTimeInterval()
		{
			return new HistogramData(StutteredLogarithmicIntervalsDefault, true, 0, 0, 0, true, true, true);
		}

		public static void InitializeStutteredLogarithmicLookupArrayForTimeInterval()
		{
			lock(_lockStutteredLogarithmicLookupArrayForTimeInterval)
			{
				// The table covers the whole values from 0 to 10,000,000, the top bound of the
				// default 64-bucket stuttered layout, and holds about 40 MB of ints.
				const int max = 10000000 + 1;

				// Checked inside the lock, so concurrent first callers build the table only once;
				// index 0 keeps its default of 0, the zero bucket.
				if(StutteredLogarithmicLookupArrayForTimeInterval == null)
				{
					StutteredLogarithmicLookupArrayForTimeInterval = new int[max];
					for(int i = 1; i < max; i++)
						StutteredLogarithmicLookupArrayForTimeInterval[i] = GetStutteredLogarithmicIndexFromValue(i);
				}
			}
		}

		/// <summary>
		/// Computes the bucket index of a value above 1 in the stuttered layout that Initialize
		/// builds, without scanning; callers handle values at or below 1 themselves.
		/// </summary>
		private static int GetStutteredLogarithmicIndexFromValue(double value, byte base10Multiple = StutteredLogarithmicBase10MultipleMin, bool allowZeroInterval = true)
		{
			if(base10Multiple == StutteredLogarithmicBase10MultipleMin)
			{
				// Closed form for multiple 1: after the first 10 buckets each decade d adds 9, so
				// the index is 9 times d plus the leading digit, plus one when the value is not an
				// exact multiple. Example with a zero bucket: for 250, d is 2, denominator 100,
				// mod 50 and factor 2, giving 1 + 18 + 2 = 21, the bucket with bound 300; exactly
				// 200 gives 20.
				int base10Order = (int)Math.Floor(Math.Log10(value));
				int denominator = (int)Math.Pow(10, base10Order);
				double mod = value % denominator;
				bool noMod = mod == 0;
				int indexStart = noMod ? 0 : 1;
				int factor = (int)(value - mod) / denominator;
				// Without a zero bucket, subtracting one shifts every index down to match a layout
				// that starts at bound 1.
				return indexStart + ((9 * base10Order) + factor) - (allowZeroInterval ? 0 : 1);
			}
			else
			{
				// General multiple: the first span runs from 0 to 10 times the multiple in unit
				// steps, and each later span adds buckets whose width is the next power of ten.
				// Example with multiple 2 and value 35: skip the first span's 20 buckets, then
				// ceil(15 / 10) = 2 more, giving index 22 with a zero bucket, the bound 40.
				int stutteredMax = base10Multiple * 10;
				int denominator = 1;
				int index = 0;
				long stutteredMaxLocal = stutteredMax;
				long stutteredMinLocal = 0;

				while(true)
				{
					if(value > stutteredMaxLocal)
					{
						// The first span has stutteredMax buckets because it starts at 0; each
						// later span starts at the previous top, which is already a bucket, so it
						// has multiple fewer, for example 30 to 200 is 18 buckets for multiple 2.
						index += (denominator > 1) ? (stutteredMax - base10Multiple) : stutteredMax;
						stutteredMinLocal = stutteredMaxLocal;
						stutteredMaxLocal *= 10;
						denominator *= 10;
					}
					else
					{
						double mod = value - stutteredMinLocal;
						if(mod > 0)
							index += (int)Math.Ceiling(mod / denominator) - (allowZeroInterval ? 0 : 1);
						break;
					}
				}
				return index;
			}
		}

		#endregion Public Static Methods

		#region Interface IAdditionalTimeIntervalMetric Implementation

		/// <summary>
		/// Returns a new instance built by the copy constructor, which rebuilds the arrays rather
		/// than sharing them.
		/// </summary>
		public object Clone()
		{
			return new HistogramData(this);
		}

		#endregion Interface IAdditionalTimeIntervalMetric Implementation

		#region Public Methods

		/// <summary>
		/// Opens a table whose header row has a Details column followed by one column per bucket
		/// index, and GetMonitorContent supplies the matching cells. Reading ListData here builds
		/// the cached item list.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			List<HistogramDataItem> listData = ListData;
			int count = listData.Count;

			writer.Table();
			if(0 < count)
			{
				//
				// Data Row Header
				//

				writer.Tr().Th("Details");
				for(int i = 0; i < count; i++)
				{
					writer.Th(i);
				}
				writer.TrEnd();
			}

			return writer.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			List<HistogramDataItem> listData = ListData;

			int count = listData.Count;
			if(0 < count)
			{
				// The first cell holds a nested table of the range, the flags and, when values
				// exist, the counter, average, max and min; one cell per bucket follows, in the
				// same order as the header.
				writer.Tr().Td().Table();

				writer.Tr().Td(HtmlUtility.Bold(HtmlUtility.Nobr("Data-Max"))).Td(_dataMax.ToString("n3", System.Globalization.CultureInfo.InvariantCulture)).TrEnd();
				writer.Tr().Td(HtmlUtility.Bold(HtmlUtility.Nobr("Data-Min"))).Td(_dataMin.ToString("n3", System.Globalization.CultureInfo.InvariantCulture)).TrEnd();

				//Flags, if enabled
				if(Flags.None != _bitFlags)
				{
					writer.Tr().Td(HtmlUtility.Bold("Flags")).Td(EnumerationUtility.GetBitFlagsString<Flags>((long)_bitFlags, false, true)).TrEnd();
				}

				if(0 < _counter)
				{
					writer.Tr().Td(HtmlUtility.Bold("Counter")).Td(_counter.ToString("n3", System.Globalization.CultureInfo.InvariantCulture)).TrEnd();
					writer.Tr().Td(HtmlUtility.Bold("Average")).Td(Average.ToString("n3", System.Globalization.CultureInfo.InvariantCulture)).TrEnd();
					writer.Tr().Td(HtmlUtility.Bold("Max")).Td(_max.ToString("n3", System.Globalization.CultureInfo.InvariantCulture)).TrEnd();
					writer.Tr().Td(HtmlUtility.Bold("Min")).Td(_min.ToString("n3", System.Globalization.CultureInfo.InvariantCulture)).TrEnd();
				}

				writer.TableEnd().TdEnd();

				for(int i = 0; i < count; i++)
				{
					writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, listData[i]));
				}

				writer.TrEnd();
			}
			return writer.ToString();
		}

		#endregion Public Methods

		#region Interface IComparable Implementation

		/// <summary>
		/// Anything that is not a HistogramData, null included, makes this instance compare as
		/// greater.
		/// </summary>
		public int CompareTo(object obj)
		{
			if(obj is HistogramData other)
				return CompareTo(other);
			else
				return 1;
		}

		#endregion Interface IComparable Implementation

		#region Interface IComparable<HistogramData> Implementation

		/// <summary>
		/// Orders by exact mean only, so histograms with different distributions but equal averages
		/// compare as 0.
		/// </summary>
		public int CompareTo(HistogramData other)
		{
			return Average.CompareTo(other.Average);
		}

		#endregion Interface IComparable<HistogramData> Implementation

		#region Interface IEquatable<HistogramData> Implementation

		public override bool Equals(object obj)
		{
			return obj is HistogramData other && Equals(other);
		}

		/// <summary>
		/// Compares bucket count, counter, extremes, total and stutter multiple, then each item in
		/// order; going through ListData builds and caches the item lists on both instances as a
		/// side effect.
		/// </summary>
		public bool Equals(HistogramData other)
		{
			bool result =
				CountData.Equals(other.CountData) &&
				_counter.Equals(other._counter) &&
				_max.Equals(other._max) &&
				_min.Equals(other._min) &&
				_total.Equals(other._total) &&
				_stutteredLogarithmicHistogramBase10Multiple.Equals(other._stutteredLogarithmicHistogramBase10Multiple);

			List<HistogramDataItem> list = ListData;
			List<HistogramDataItem> listOther = other.ListData;

			int count = CountData;

			int i = 0;
			if(result && 0 < count)
			{
				for(; i < count; i++)
				{
					result = list[i].Equals(listOther[i]);
					if(!result)
					{
						break;
					}
				}
			}

			return result;
		}

		public bool Equals(IAdditionalTimeIntervalMetric other)
		{
			if(other is HistogramData)
				return Equals((HistogramData)other);
			else
				return false;
		}

		#endregion Interface IEquatable<HistogramData> Implementation

		#region Method Overides

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion Method Overides

		#region Reading/Writing

		/// <summary>
		/// The layout nests by version. Version 2 stores the overflow flag, the range top and the
		/// logarithmic flag. Version 3 and later store the flag byte and the range top, then the
		/// range bottom from version 4, counter, total, max and min from version 5, and the stutter
		/// multiple from version 7 when stuttered. Intervals, the interval size and one counter per
		/// bucket follow, and Read must consume exactly this order.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			byte version = Version;

			#region Version 2+

			if(version > 1)
			{
				if(version > 2)
				{
					writer.Write((byte)_bitFlags);
					writer.Write(_dataMax);
					if(version > 3)
					{
						writer.Write(_dataMin);
						if(version > 4)
						{
							writer.WriteCounter(_counter);
							writer.Write(_total);
							writer.Write(_max);
							writer.Write(_min);

							if(version > 6)
							{
								if(IsStutteredLogarithmic)
									writer.Write(_stutteredLogarithmicHistogramBase10Multiple);
							}
						}
					}
				}
				else
				{
					writer.Write(_allowExtraIntervalBeyondMax);
					writer.Write(_dataMax);
					writer.Write(_isLogarithmic);
				}

				writer.Write(_intervals);
				// The interval size is omitted for logarithmic layouts, and from version 7 for
				// stuttered ones too; Read applies the same test, so both sides agree on whether
				// this int is present.
				if(!_isLogarithmic && (version < 7 || !_isStutteredLogarithmic))
					writer.Write(_intervalSize);

				// Counts are written for the full array, zero and overflow buckets included, so
				// the layout the reader rebuilds must have the same length.
				int count = _listIntervalCount.Length;
				for(int i = 0; i < count; i++)
				{
					writer.WriteCounter(_listIntervalCount[i]);
				}
			}
			#endregion Version 2+

			#region Version 1
			else
			{
				writer.WriteCollection1(_listData);
			}
			#endregion Version 1

			writer.WriteEndOfRecord();
		}

		// CHANGE THIS AS LITTLE AS POSSIBLE ! OTHERWISE JSON VERSIONING WILL HAVE TO CHANGE !!!
		public void Write(out JsonObject writer)
		{
			// Element order is fixed: version, item list, then counter, total, max and min from
			// version 5, and the stutter multiple from version 7. Read(JsonObject) reads by
			// position, so inserting an element shifts every later index.
			List<JsonObject> list = new List<JsonObject>(JsonSize);
			list.Add(new JsonObject((long)Version));

			// ListData builds the cached item list from the arrays if needed, so the bucket bounds
			// travel inside each item; calling PrepareWrite beforehand forces a fresh list.
			List<HistogramDataItem> listData = ListData;
			list.Add(JsonObject.ConvertListToJsonObject(listData));

			byte version = Version;

			if(version > 4)
			{
				list.Add(new JsonObject(_counter));
				list.Add(new JsonObject(_total));
				list.Add(new JsonObject(_max));
				list.Add(new JsonObject(_min));
				if(version > 6)
					list.Add(new JsonObject((long)_stutteredLogarithmicHistogramBase10Multiple));
			}

			writer = new JsonObject(list);
		}

		/// <summary>
		/// Reads and parses the Data
		/// </summary>
		/// <param name="reader"></param>
		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			byte version = Version;

			// Resets the flags and layout fields before reading, so fields absent from older
			// versions do not keep stale values; the BitFlags setter also clears the cached
			// booleans. Counter, total, max and min are not reset here and keep their previous
			// values for versions below 5.
			BitFlags = Flags.None;
			_dataMax = 0;

			_dataMin = 0;
			_intervals = 0;
			_intervalSize = 0;

			_stutteredLogarithmicHistogramBase10Multiple = 1;

			#region Version 2+

			if(version > 1)
			{
				if(version > 2)
				{
					BitFlags = (Flags)reader.ReadByte();
					_dataMax = reader.ReadDouble();
					if(version > 3)
					{
						_dataMin = reader.ReadDouble();
						if(version > 4)
						{
							_counter = reader.ReadCounter();
							_total = reader.ReadDouble();
							_max = reader.ReadDouble();
							_min = reader.ReadDouble();

							if(version > 6)
							{
								// Reads the multiple only when the flag byte just read marks the
								// layout as stuttered, matching Write.
								if(IsStutteredLogarithmic)
									_stutteredLogarithmicHistogramBase10Multiple = reader.ReadByte();
							}
						}
					}
				}
				else
				{
					// Version 2 has no flag byte, so these property setters rebuild the matching
					// bits one at a time.
					AllowExtraIntervalBeyondMax = reader.ReadBoolean();
					_dataMax = reader.ReadDouble();
					IsLogarithmic = reader.ReadBoolean();
				}

				_intervals = reader.ReadUInt16();
				// Same presence test as in Write.
				if(!_isLogarithmic && (version < 7 || !_isStutteredLogarithmic))
					_intervalSize = reader.ReadInt32();

				// Rebuilds the bucket arrays from the fields just read. With no interval size, the
				// stored interval count bypasses the MaxIntervals clamp, so the array length
				// follows the written data; the loop below then reads one counter per bucket.
				Initialize(_intervalSize == 0);

				int count = _listIntervalCount.Length;
				for(int i = 0; i < count; i++)
				{
					_listIntervalCount[i] = reader.ReadCounter();
				}
			}
			#endregion Version 2+

			#region Version 1
			else
			{
				// Version 1 stores the item list directly, and the arrays are left as they were.
				reader.ReadList1(ref _listData);
			}
			#endregion Version 1

			reader.ReadEndOfRecord();
		}

		public void Read(JsonObject reader)
		{
			// Checked first against the version 1 size, because the version sits in the first
			// element; once the version is known, a second check at its own size follows.
			reader.ValidateArray(JsonSizeV1);
			IList<JsonObject> list = reader.ArrayObject;

			int index = 0;
			Version = (byte)list[index++].IntegerObject;

			reader.ValidateArray(JsonSize);
			// Fills _listData from the item array, then copies each item's count into a fresh
			// count array. Bucket bounds are not rebuilt here, so InitializeConditionally must run
			// before any Add.
			JsonObject.ConvertJsonObjectToList(list[index++], ref _listData);
			_listIntervalCount = new long[_listData.Count];

			for(int i = 0; i < _listData.Count; i++)
			{
				_listIntervalCount[i] = _listData[i].Count;
			}

			byte version = Version;

			// Counter and total restart at 0, so data from version 4 or older, which lacks them,
			// reads as having no counted values even when its items hold counts.
			_counter = 0;
			_total = 0;

			_stutteredLogarithmicHistogramBase10Multiple = 1;

			if(version > 4)
			{
				_counter = list[index++].IntegerObject;
				_total = list[index++].FloatObject;
				_max = list[index++].FloatObject;
				_min = list[index++].FloatObject;

				if(version > 6)
				{
					// Goes through the property, so the multiple read here passes through its
					// limits.
					StutteredLogarithmicHistogramBase10Multiple = (byte)list[index++].IntegerObject;
				}
			}
		}
		#endregion Reading/Writing

		#region Interface IRandomize Implementation

		/// <summary>
		/// Produces test data for the version drawn first: every layout and running field is reset,
		/// then flags, range and size are drawn as that version allows, the buckets are built, and
		/// a count is drawn for each bucket.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			byte version = Version;

			_allowExtraIntervalBeyondMax = false;
			_dataMax = 0;

			_dataMin = 0;
			_intervals = 0;
			_intervalSize = 0;
			_isLogarithmic = false;
			_isStutteredLogarithmic = false;

			_counter = 0;
			_max = 0;
			_min = 0;
			_stutteredLogarithmicHistogramBase10Multiple = StutteredLogarithmicBase10MultipleMin;
			_total = 0;

			if(version > 1)
			{
				BitFlags = (Flags)RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);
				// Version 2 stores only the overflow and logarithmic flags, so the zero bucket and
				// stuttered bits are cleared for versions below 3.
				if(version < 3 && IsStutteredLogarithmic)
					IsStutteredLogarithmic = false;

				if(version < 3 && AllowZeroInterval)
					AllowZeroInterval = false;

				_dataMax = Math.Round(RandomizeUtility.RandomDouble(parameters, RandomizeDataMax));
				// Linear layouts draw an interval size and leave the count for Initialize to
				// derive from the range; logarithmic ones draw an interval count.
				if(!IsLogarithmicAny)
					_intervalSize = RandomizeUtility.RandomInt(parameters, RandomizeIntervalSize);
				else
					_intervals = RandomizeUtility.RandomUShort(parameters, RandomizeIntervals);

				if(version > 3)
				{
					_dataMin = Math.Round(RandomizeUtility.RandomDouble(parameters, RandomizeDataMin));

					if(IsStutteredLogarithmic && version > 6)
						StutteredLogarithmicHistogramBase10Multiple = RandomizeUtility.RandomByte(parameters, RandomizeStutteredHistogramBase10Multiple);
				}

				// Builds the buckets from the drawn values before any counts are drawn, because
				// the length of the count array depends on them.
				Initialize(_intervals, _intervalSize, _dataMax, _dataMin, _bitFlags, _stutteredLogarithmicHistogramBase10Multiple);

				int count = _listIntervalCount.Length;

				for(int i = 0; i < count; i++)
				{
					_listIntervalCount[i] = RandomizeUtility.RandomLong(parameters, RandomizeCount);
				}

				// From version 5 the counter and total are stored, so here they are derived from
				// the drawn counts, the total weighting each bucket's count by its upper bound.
				// Max and min are drawn independently of the buckets.
				if(version > 4)
				{
					for(int i = 0; i < count; i++)
					{
						_counter += _listIntervalCount[i];
						_total += _listIntervalCount[i] * _listIntervalMax[i];
					}
					_counter = Math.Abs(_counter);
					_max = RandomizeUtility.RandomDouble(parameters, RandomizeMax);
					_min = RandomizeUtility.RandomDouble(parameters, RandomizeMin);
				}
			}
			#region Version 1
			else
			{
				// Version 1 fills a list of random items whose length is drawn between 2 and 20.
				RandomizeUtility.RandomizeList(ref _listData, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountData));
			}
			#endregion Version 1
		}

		#endregion Interface IRandomize Implementation

		#region Percentile Methods

		/// <summary>
		/// Walks the buckets adding up counts until the running sum reaches the target rank, and
		/// returns that bucket's upper bound, so results are rounded up to bucket bounds. Returns
		/// null when nothing was counted or when the bucket counts never reach the rank.
		/// </summary>
		public double? GetPercentileNullable(double percentile)
		{
			double? value = null;

			if(0 >= _counter)
				return value;

			int intervalsCount = _listIntervalCount.Length;
			long count = 0;

			// The target rank is one past the index that MathUtility.GetPercentileIndexLong
			// returns for this percentile and counter.
			long percentileIndexLong = 1 + MathUtility.GetPercentileIndexLong(percentile, (double)_counter);

			//
			// Loop through all the intervals, and accumulate until we have enough "samples" to qualify
			//  where the percentile sits.....
			//

			for(int i = 0; i < intervalsCount; i++)
			{
				count += _listIntervalCount[i];
				if(count >= percentileIndexLong)
				{
					// Initialize never sets the overflow bucket's own bound, so it stays 0; a rank
					// that lands there reports the last regular bucket's bound instead.
					if(!AllowExtraIntervalBeyondMax || i < intervalsCount - 1)
						value = _listIntervalMax[i];
					else
						value = _listIntervalMax[intervalsCount - 2];
					break;
				}
			}

			return value;
		}

		/// <summary>
		/// Returns the upper bound of the bucket holding the value at position index, or 0 past the
		/// end; index 0 resolves to the first bucket. Unlike GetPercentileNullable, the overflow
		/// bucket returns its own bound here.
		/// </summary>
		public double GetValue(int index)
		{
			double value = 0;
			int intervalsCount = _listIntervalCount.Length;
			long count = 0;

			//
			// Loop through all the intervals, and accumulate until we have enough "samples" to qualify
			//  where the percentile sits.....
			//

			for(int i = 0; i < intervalsCount; i++)
			{
				count += _listIntervalCount[i];
				if(count >= index)
				{
					value = _listIntervalMax[i];
					break;
				}
			}
			return value;
		}

		#endregion Percentile Methods

		#region Histogram Statistics

		public void Sort()
		{
			// no-op
		}

		/// <summary>
		/// Refreshes the cached median and deviation statistics behind the nullable properties;
		/// nothing updates them automatically after adds.
		/// </summary>
		public void Update(bool updateGeometricStandardDeviation)
		{
			UpdateMedian();
			UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
		}

		public void UpdateMedian()
		{
			_median = null;
			int intervalsCount = _listIntervalCount.Length;
			long value = 0;
			if(0 < _counter)
			{
				long counterMid1;
				long counterMid2;
				// Picks the two middle ranks: an even counter of 4 gives ranks 2 and 3, and an odd
				// counter of 5 gives rank 3 twice.
				if(_counter % 2 == 0)
				{
					counterMid1 = _counter / 2;
					counterMid2 = counterMid1 + 1;
				}
				else
				{
					counterMid2 = counterMid1 = (_counter - 1) / 2 + 1;
				}

				for(int i = 0; i < intervalsCount; i++)
				{
					value += _listIntervalCount[i];
					// The first bucket whose running sum reaches the lower rank fixes the median,
					// and when the upper rank is reached in the same or a later bucket the two
					// bounds are averaged. Example: counts 1, 1, 2 with bounds 10, 20, 30 and
					// counter 4; rank 2 gives 20, rank 3 gives 30, so the median is 25.
					if(value >= counterMid1 && !_median.HasValue)
					{
						_median = _listIntervalMax[i];
						if(counterMid1 == counterMid2)
						{
							break;
						}
					}
					if(value >= counterMid2 && _median.HasValue)
					{
						_median = (_median.Value + _listIntervalMax[i]) / 2;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Population standard deviation of the bucket bounds around the exact Average, each bound
		/// weighted by its count; a single bucket gives 0, and an empty histogram gives null.
		/// </summary>
		public void UpdateStandardDeviation()
		{
			_standardDeviation = null;
			if(0 < _counter)
			{
				int intervalsCount = _listIntervalCount.Length;
				double average = Average;
				double variance = 0;
				if(1 < intervalsCount)
				{
					long count;
					for(int i = 0; i < intervalsCount; i++)
					{
						count = _listIntervalCount[i];
						if(0 < count)
							variance += (count * Math.Pow((_listIntervalMax[i] - average), 2));
					}
					variance /= _counter;
					_standardDeviation = Math.Sqrt(variance);
				}
				else
				{
					_standardDeviation = 0;
				}
			}
		}

		/// <summary>
		/// Also computes the geometric mean from the natural log of each positive bucket bound,
		/// weighted by its count, so the zero bucket and any bound at or below 0 are left out. When
		/// no positive bound holds values, the previous geometric mean is kept; with a single
		/// bucket it falls back to the arithmetic Average.
		/// </summary>
		public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
		{
			_geometricStandardDeviation = null;

			if(0 < _counter)
			{
				int intervalsCount = _listIntervalCount.Length;
				long counter;
				long counterGeometricMean = 0;
				double average = Average;
				double variance = 0;
				double interval;

				double geometricMean;
				double geometricMeanSum = 0;

				if(1 < intervalsCount)
				{
					for(int i = 0; i < intervalsCount; i++)
					{
						counter = _listIntervalCount[i];
						if(0 < counter)
						{
							interval = _listIntervalMax[i];
							variance += (counter * Math.Pow((interval - average), 2));

							if(0 < interval)
							{
								geometricMeanSum += counter * Math.Log(interval);
								counterGeometricMean += counter;
							}
						}
					}
					variance /= _counter;
					_standardDeviation = Math.Sqrt(variance);

					if(0 < counterGeometricMean)
					{
						geometricMean = geometricMeanSum / counterGeometricMean;
						_geometricMean = Math.Exp(geometricMean);

						if(updateGeometricStandardDeviation)
						{
							geometricMeanSum = 0;
							for(int i = 0; i < intervalsCount; i++)
							{
								counter = _listIntervalCount[i];
								if(0 < counter)
								{
									interval = _listIntervalMax[i];
									if(0 < interval)
										geometricMeanSum += (counter * Math.Pow((Math.Log(interval) - geometricMean), 2));
								}
							}

							// Geometric standard deviation: exp of the count-weighted root mean
							// square of the log bounds around the log geometric mean. Example with
							// bounds 10 and 1000 holding one value each: the log mean is ln 100,
							// each deviation is ln 10, so the result is 10 and the geometric mean
							// is 100.
							_geometricStandardDeviation = Math.Exp(Math.Sqrt(geometricMeanSum / counterGeometricMean));
						}
					}
				}
				else
				{
					_geometricMean = Average;
					_standardDeviation = 0;
				}
			}
			else
			{
				// An empty histogram clears both; the geometric deviation was already cleared at
				// the start.
				_standardDeviation = null;
				_geometricMean = null;
			}
		}


		/// <summary>
		/// Same geometric calculation as UpdateStandardDeviationAndGeometricMean, without touching
		/// the standard deviation.
		/// </summary>
		public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
		{
			_geometricStandardDeviation = null;

			if(0 < _counter)
			{
				int intervalsCount = _listIntervalCount.Length;
				long counter;
				long counterGeometricMean = 0;
				double interval;

				double geometricMean;
				double geometricMeanSum = 0;

				if(1 < intervalsCount)
				{
					for(int i = 0; i < intervalsCount; i++)
					{
						counter = _listIntervalCount[i];
						if(0 < counter)
						{
							interval = _listIntervalMax[i];
							if(0 < interval)
							{
								geometricMeanSum += counter * Math.Log(interval);
								counterGeometricMean += counter;
							}
						}
					}

					if(0 < counterGeometricMean)
					{
						geometricMean = geometricMeanSum / counterGeometricMean;
						_geometricMean = Math.Exp(geometricMean);

						if(updateGeometricStandardDeviation)
						{
							geometricMeanSum = 0;
							for(int i = 0; i < intervalsCount; i++)
							{
								counter = _listIntervalCount[i];
								if(0 < counter)
								{
									interval = _listIntervalMax[i];
									if(0 < interval)
										geometricMeanSum += (counter * Math.Pow((Math.Log(interval) - geometricMean), 2));
								}
							}

							_geometricStandardDeviation = Math.Exp(Math.Sqrt(geometricMeanSum / counterGeometricMean));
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
		#endregion Histogram Statistics

		#region Other Methods

		/// <summary>
		/// Generate statistics based on histogram values and when the sampling timing occurred
		/// </summary>
		public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useHistogramMinOfZero, bool useIntervalsForPercentiles)
		{
			HistogramData result = this;
			// Returns this instance unchanged when every requested setting is unset or already
			// matches. dataMax and dataMin are compared with the observed _max and _min rather
			// than the layout range, and useHistogramMinOfZero with the zero bucket setting.
			bool isSame = (0 >= intervals || intervals == _intervals)
				&& isLogarithmic == _isLogarithmic
				&& (isLogarithmic || 0 >= intervalSize || intervalSize == _intervalSize)
				&& (!dataMax.HasValue || dataMax == _max)
				&& (!dataMin.HasValue || dataMin == _min)
				&& useHistogramMinOfZero == _allowZeroInterval;
			if(!isSame)
			{
				// Otherwise re-bins into a new histogram, keeping this instance's overflow and
				// stuttered settings.
				result = GenerateHistogram(intervals, isLogarithmic, intervalSize, dataMax, dataMin, useHistogramMinOfZero, _allowExtraIntervalBeyondMax, useIntervalsForPercentiles, _isStutteredLogarithmic, StutteredLogarithmicHistogramBase10Multiple);
			}
			return result;
		}

		/// <summary>
		/// Generate statistics based on histogram values and when the sampling timing occurred
		/// </summary>
		public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = StutteredLogarithmicBase10MultipleMin)
		{
			// Without both arrays there is nothing to re-bin, so this instance is returned.
			if(_listIntervalCount == null || _listIntervalMax == null)
				return this;

			int countData = CountData;

			// Index of the last regular bucket, skipping the overflow bucket; its bound is the top
			// of the source layout.
			int max = _allowExtraIntervalBeyondMax ? countData - 2 : countData - 1;
			double dataMaxHistogram = _listIntervalMax[max];
			// A requested top that is not positive, or that lies beyond the top of a source with
			// an overflow bucket, is dropped in favour of the source's top bound.
			if((dataMax.HasValue) && ((dataMax <= 0) || (_allowExtraIntervalBeyondMax && dataMax > dataMaxHistogram)))
				dataMax = null;
			double maxFinal = dataMax ?? dataMaxHistogram;
			// With no requested bottom, the range starts at 0 or at the smallest observed value,
			// depending on useMinOfZero.
			double minFinal = dataMin ?? (useMinOfZero ? 0 : _min);

			// If Histogram Max > Statistics Min, then choose allowExtraIntervalBeyondMax to increase statistics accuracy, instead of 'cutting' / Aggregating the max histogram value
			if(_allowExtraIntervalBeyondMax && !allowExtraIntervalBeyondMax && _max > maxFinal)
				allowExtraIntervalBeyondMax = true;

			// Just in case DataMin of zero is invalid for MathUtility.VerifyRange, means it is more than zero, so set to zero
			if(!dataMin.HasValue && minFinal > maxFinal)
				minFinal = 0;

			// A non-positive interval count falls back to this instance's count, and a smaller
			// interval size is raised to this instance's.
			if(0 >= intervals && 0 < _intervals)
				intervals = _intervals;

			// Essentially force intervalSize to be higher in two rare cases, means if logarithmic, or if interval size was not what is wanted for Histogram or statistics generation

			if(intervalSize < _intervalSize)
				intervalSize = _intervalSize;

			// Widens the range to whole multiples of the interval size: with size 100, a top of
			// 1234 has remainder 34 and becomes 1300, and a bottom of 57 becomes 0.
			if(0 < intervalSize)
			{
				// Force dataMin and dataMax to be multiples of intervalSize
				int remainder = (int)Math.Round(maxFinal, 0) % intervalSize;
				if(0 < remainder)
					maxFinal = (maxFinal - remainder) + intervalSize;

				remainder = (int)Math.Round(minFinal, 0) % intervalSize;
				if(0 < remainder)
					minFinal -= remainder;
			}

			// Special case for overflow where statistics min and max are really high, but historgram max is not, AND we have a min and max to be used for statistics generation which won't handle overflow, just use allowExtraIntervalBeyondMax....

			if(!allowExtraIntervalBeyondMax && dataMax.HasValue && dataMax.Value < _max)
				allowExtraIntervalBeyondMax = true;

			//
			// Create a new Histogram with the newer Min and Max and Intervals
			//

			HistogramData hd = new HistogramData(intervals, isLogarithmic, intervalSize, maxFinal, minFinal, allowExtraIntervalBeyondMax, useMinOfZero, isStutteredLogarithmic, null, stutteredHistogramBase10Multiple);

			//
			// Add values to new histogram from old histogram, this will lose some accuracy in time, however this is a trade off for performance
			//   and also overall accuracy of the data......
			//

			long counter;

			// Each source bucket's count is added again at that bucket's upper bound, so its
			// values move into whichever target bucket holds that bound; AddOptimizedCounterOnly
			// leaves total, min and max alone.
			for(int i = 0; i <= max; i++)
			{
				counter = _listIntervalCount[i];
				if(0 < counter)
					hd.AddOptimizedCounterOnly(_listIntervalMax[i], counter);
			}

			//
			// Sum up count for interval
			//

			if(_allowExtraIntervalBeyondMax)
			{
				// The source's overflow count cannot be placed by value, so it goes straight into
				// the target's last bucket.
				hd._index = hd._listIntervalCount.Length - 1;
				hd.IncrementCounterOnly(_listIntervalCount[countData - 1]);
			}

			// The exact total and the observed extremes carry over, so Average, min and max stay
			// exact after re-binning; median and deviation still need an Update call on the
			// result.
			hd.SetMinMaxTotal(_min, _max, _total);

			return hd;
		}

		/// <summary>
		/// Generates Apdex from a Histogram
		/// </summary>
		/// <param name="threshold"></param>
		/// <param name="frustrationRatio"></param>
		/// <returns></returns>
		public ApdexData GenerateApdex(float threshold, float frustrationRatio)
		{
			ApdexData apdexData = new ApdexData(threshold, frustrationRatio);

			int intervalsCount = _listIntervalCount.Length;
			int count;
			double value;
			for(int i = 0; i < intervalsCount; i++)
			{
				// Each non-empty bucket reports its count, capped at int.MaxValue, at its upper
				// bound, so tolerance is judged per bucket bound rather than per value.
				count = (int)Math.Min(int.MaxValue, _listIntervalCount[i]);
				if(0 < count)
				{
					value = _listIntervalMax[i];
					apdexData.CheckTolerance(value, count);
				}
			}

			apdexData.GenerateScore();
			return apdexData;
		}

		#endregion Other Methods

		#region All the methods below are the same as HistogramDataList, to have same interface and allow map / reduce

		/// <summary>
		/// Zeroes every count, the counter and the total, but keeps the layout and the old min and
		/// max; the next IncrementCount replaces those because it sees a counter of 0. Cached
		/// median and deviation values are not cleared, and _index is left equal to the bucket
		/// count.
		/// </summary>
		public void Clear()
		{
			int counter = CountData;

			_index = 0;
			_counter = 0;
			_total = 0;
			_jsonTmp = null;

			if(Version > 1)
			{
				for(; _index < counter; _index++)
				{
					_listIntervalCount[_index] = 0;
				}
			}
			else
			{
				for(; _index < counter; _index++)
				{
					_listData[_index].Count = 0;
				}
			}
		}

		/// <summary>
		/// Linear scan that places the value in the first regular bucket whose bound is at or above
		/// it, so a value at or below 0 lands in the zero bucket when one exists. Values above the
		/// top bound go to the overflow bucket when it is allowed and are dropped otherwise;
		/// non-positive increments are ignored.
		/// </summary>
		public void Add(double value, long incr = 1)
		{
			if(0 >= incr)
				return;

			int countData = CountData;

			_index = 0;
			if(Version > 1)
			{
				int max = countData;
				if(_allowExtraIntervalBeyondMax)
					max -= 1;

				for(; _index < max; _index++)
				{
					if(value <= _listIntervalMax[_index])
					{
						IncrementCount(value, incr);
						break;
					}
				}
				// If _allowExtraIntervalBeyondMax is true, then go to last bucket
				if(_index == max && _allowExtraIntervalBeyondMax)
					IncrementCount(value, incr);
			}
			else
			{
				// Version 1 items decide membership themselves, and the first item that accepts
				// the value ends the scan.
				for(; _index < countData; _index++)
				{
					if(_listData[_index].Add(value))
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Mirror of Add that finds the bucket the same way and removes from it; DecrementCount
		/// caps the removal at the counter and leaves min and max unchanged.
		/// </summary>
		public void Subtract(double value, long decr = 1)
		{
			if(0 >= decr)
				return;

			int countData = CountData;

			_index = 0;
			if(Version > 1)
			{
				int max = countData;
				if(_allowExtraIntervalBeyondMax)
					max -= 1;

				for(; _index < max; _index++)
				{
					if(value <= _listIntervalMax[_index])
					{
						DecrementCount(value, decr);
						break;
					}
				}
				// If _allowExtraIntervalBeyondMax is true, then go to last bucket
				if(_index == max && _allowExtraIntervalBeyondMax)
					DecrementCount(value, decr);
			}
			else
			{
				for(; _index < countData; _index++)
				{
					if(_listData[_index].Subtract(value))
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Add just counter without incrementing Mean or Total, used mainly to add entire Histogram together for performance and comparison purposes
		/// </summary>
		/// <param name="value"></param>
		/// <param name="incr"></param>
		internal void AddCounterOnly(double value, long incr = 1)
		{
			// Places the value as Add does but only bumps the bucket and the counter; total, min
			// and max are left to the caller, as GenerateHistogram does with SetMinMaxTotal.
			if(0 >= incr)
				return;

			int countData = CountData;

			_index = 0;
			if(Version > 1)
			{
				int max = countData;
				if(_allowExtraIntervalBeyondMax)
					max -= 1;

				for(; _index < max; _index++)
				{
					if(value <= _listIntervalMax[_index])
					{
						IncrementCounterOnly(incr);
						break;
					}
				}
				// If _allowExtraIntervalBeyondMax is true, then go to last bucket
				if(_index == max && _allowExtraIntervalBeyondMax)
					IncrementCounterOnly(incr);
			}
			else
			{
				for(; _index < countData; _index++)
				{
					if(_listData[_index].Add(value))
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Fast path for linear layouts that finds the bucket by dividing the distance above the
		/// range bottom by the bucket width instead of scanning. Logarithmic layouts scan through
		/// Add, stuttered ones use the index formula, and a width of 0 falls back to Add.
		/// </summary>
		public void AddOptimized(double value, long incr = 1)
		{
			if(0 >= incr)
				return;
			if(!IsLogarithmicAny)
			{
				if(value <= _dataMax)
				{
					// Values at or below the range bottom go to bucket 0, except positive ones
					// when a zero bucket exists, which go to the first regular bucket.
					if(0 < IntervalSizeToUse)
					{
						// Example with bottom 0, width 10 and no zero bucket: 25 gives ceil(2.5) -
						// 1 = 2, the bucket with bound 30, and 30 gives the same bucket. A zero
						// bucket shifts the index by one, and Min caps the index at the last
						// regular bucket.
						if(value > _dataMin)
							_index = Math.Min(((int)(Math.Ceiling((value - _dataMin) / IntervalSizeToUse) - 1)) + (_allowZeroInterval ? 1 : 0), _listIntervalCount.Length - (_allowExtraIntervalBeyondMax ? 2 : 1));
						else if(!_allowZeroInterval || value <= 0)
							_index = 0;
						else
							_index = 1;

						IncrementCount(value, incr);
					}
					else
					{
						Add(value, incr);
					}
				}
				else if(_allowExtraIntervalBeyondMax)
				{
					// Above the range top only the overflow bucket can take the value; without
					// one, the value is dropped.
					_index = _listIntervalCount.Length - 1;
					IncrementCount(value, incr);
				}
			}
			else if(_isStutteredLogarithmic)
			{
				AddOptimizedStutteredLogarithmic(value, incr);
			}
			else
			{
				Add(value, incr);
			}
		}

		/// <summary>
		/// Mirror of AddOptimized for removal, using the same index arithmetic.
		/// </summary>
		public void SubtractOptimized(double value, long decr = 1)
		{
			if(0 >= decr)
				return;
			if(!IsLogarithmicAny)
			{
				if(value <= _dataMax)
				{
					if(value > _dataMin)
						_index = Math.Min(((int)(Math.Ceiling((value - _dataMin) / IntervalSizeToUse) - 1)) + (_allowZeroInterval ? 1 : 0), _listIntervalCount.Length - (_allowExtraIntervalBeyondMax ? 2 : 1));
					else if(!_allowZeroInterval || value <= 0)
						_index = 0;
					else
						_index = 1;

					DecrementCount(value, decr);
				}
				else if(_allowExtraIntervalBeyondMax)
				{
					_index = _listIntervalCount.Length - 1;
					DecrementCount(value, decr);
				}
			}
			else if(_isStutteredLogarithmic)
			{
				SubtractOptimizedStutteredLogarithmic(value, decr);
			}
			else
			{
				Subtract(value, decr);
			}
		}

		/// <summary>
		/// Stuttered add: values above the layout top go to the overflow bucket if there is one,
		/// values at or below 0 go to bucket 0, values in (0, 1] go to the bucket with bound 1, and
		/// larger ones are placed through GetStutteredLogarithmicIndexFromValue.
		/// </summary>
		public void AddOptimizedStutteredLogarithmic(double value, long incr = 1)
		{
			if(0 >= incr)
				return;

			if(value > _dataMax)
			{
				if(_allowExtraIntervalBeyondMax)
				{
					_index = _listIntervalCount.Length - 1;
					IncrementCount(value, incr);
				}
			}
			else
			{
				if(value <= 0)
				{
					_index = 0;
				}
				else if(value <= 1)
				{
					_index = _allowZeroInterval ? 1 : 0;
				}
				else
				{
					_index = GetStutteredLogarithmicIndexFromValue(value, _stutteredLogarithmicHistogramBase10Multiple, _allowZeroInterval);
				}
				IncrementCount(value, incr);
			}
		}

		/// <summary>
		/// Mirror of AddOptimizedStutteredLogarithmic that removes instead of adding.
		/// </summary>
		public void SubtractOptimizedStutteredLogarithmic(double value, long decr = 1)
		{
			if(0 >= decr)
				return;

			if(value > _dataMax)
			{
				if(_allowExtraIntervalBeyondMax)
				{
					_index = _listIntervalCount.Length - 1;
					DecrementCount(value, decr);
				}
			}
			else
			{
				if(value <= 0)
				{
					_index = 0;
				}
				else if(value <= 1)
				{
					_index = _allowZeroInterval ? 1 : 0;
				}
				else
				{
					_index = GetStutteredLogarithmicIndexFromValue(value, _stutteredLogarithmicHistogramBase10Multiple, _allowZeroInterval);
				}
				DecrementCount(value, decr);
			}
		}

		public void AddOptimizedStutteredLogarithmicForTimeInterval(double value, long incr = 1)
		{
			// Throws until InitializeStutteredLogarithmicLookupArrayForTimeInterval has built the
			// shared table.
			if(StutteredLogarithmicLookupArrayForTimeInterval == null)
				throw new IndexOutOfRangeException();

			if(0 >= incr)
				return;

			if(value > _dataMax)
			{
				if(_allowExtraIntervalBeyondMax)
				{
					_index = _listIntervalCount.Length - 1;
					IncrementCount(value, incr);
				}
			}
			else
			{
				// Rounds up to a whole value and reads the precomputed index; bucket bounds are
				// whole numbers, so 250.3 and 251 both map to index 21. The table assumes multiple
				// 1, a zero bucket and values up to 10,000,000, the layout that
				// GenerateStutteredLogarithmicHistogramForTimeInterval builds.
				if(value <= 0)
					_index = 0;
				else
					_index = StutteredLogarithmicLookupArrayForTimeInterval[(int)Math.Ceiling(value)];

				IncrementCount(value, incr);
			}
		}

		/// <summary>
		/// Increments the Counter for the Histogram Data and adjusts the total average based on the value incremented
		/// </summary>
		/// <param name="value"></param>
		/// <param name="incr"></param>
		public void AddOptimizedCounterOnly(double value, long incr = 1)
		{
			// Counter-only twin of AddOptimized used for re-binning: linear layouts use the same
			// direct index, while every logarithmic layout, stuttered included, falls back to the
			// AddCounterOnly scan. The total is not adjusted.
			if(0 >= incr)
				return;
			if(!IsLogarithmicAny)
			{
				if(value <= _dataMax)
				{
					if(value > _dataMin)
						_index = Math.Min(((int)(Math.Ceiling((value - _dataMin) / IntervalSizeToUse) - 1)) + (_allowZeroInterval ? 1 : 0), _listIntervalCount.Length - (_allowExtraIntervalBeyondMax ? 2 : 1));
					else if(!_allowZeroInterval || value <= 0)
						_index = 0;
					else
						_index = 1;

					IncrementCounterOnly(incr);
				}
				else if(_allowExtraIntervalBeyondMax)
				{
					_index = _listIntervalCount.Length - 1;
					IncrementCounterOnly(incr);
				}
			}
			else
			{
				AddCounterOnly(value, incr);
			}
		}

		/// <summary>
		/// Scan that resumes at the caller's index and never moves back, meant for feeding values
		/// in ascending order, with countRemaining being how many values are still to come. Returns
		/// false once the last regular bucket or the overflow bucket is reached, after placing all
		/// remaining values there at once.
		/// </summary>
		public bool Add(double value, ref int index, int countRemaining, long incr = 1)
		{
			//This is a bit of a mess given that the math changes based on timing
			// so leaving it in for now until we decide to depreciate Histogram 1 permanently !!!

			if(0 >= incr)
				return false;

			bool result = true;

			int countData = CountData;

			if(Version > 1)
			{
				int max = countData;
				if(_allowExtraIntervalBeyondMax)
					max -= 1;

				for(; index < max; index++)
				{
					if(value <= _listIntervalMax[index])
					{
						_index = index;
						IncrementCounterOnly(incr);
						// Reaching the last regular bucket with no overflow bucket adds the
						// remaining count here and tells the caller to stop.
						if(!_allowExtraIntervalBeyondMax && (_index == max - 1))
						{
							if(0 < countRemaining)
								IncrementCounterOnly(countRemaining);
							result = false;
						}
						break;
					}
				}
				if(_allowExtraIntervalBeyondMax && index == max)
				{
					_index = index;
					// The pre-increment adds the current value to the overflow bucket along with
					// the remaining ones.
					IncrementCounterOnly(++countRemaining);
					result = false;
				}
			}
			else
			{
				for(; index < countData; index++)
				{
					if(_listData[index].Add(value))
					{
						if(index == countData - 1)
						{
							if(0 < countRemaining)
								_listData[countData - 1].IncrementCount(countRemaining);
							result = false;
						}
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Applies an add to the bucket held in _index: the first value after an empty state sets
		/// counter, min and max outright, later values extend them, and the total grows by value
		/// times incr.
		/// </summary>
		private void IncrementCount(double value, long incr = 1)
		{
			if(0 >= incr)
				return;

			_listIntervalCount[_index] += incr;

			if(0 < _counter)
			{
				_counter += incr;

				if(value > _max)
					_max = value;

				if(value < _min)
					_min = value;
			}
			else
			{
				_counter = incr;
				_max = value;
				_min = value;
			}

			_total += value * incr;
		}

		/// <summary>
		/// Removes from the bucket held in _index, capping decr at the counter so the counter never
		/// goes below 0; min and max cannot be recovered and stay as they were.
		/// </summary>
		private void DecrementCount(double value, long decr = 1)
		{
			if(0 >= decr || 0 >= _counter)
				return;

			if(decr >= _counter)
				decr = _counter;

			_counter -= decr;
			_listIntervalCount[_index] -= decr;
			_total -= value * decr;
		}

		/// <summary>
		/// Bumps the bucket held in _index and the counter only; it has no increment check of its
		/// own, so callers filter out non-positive counts.
		/// </summary>
		internal void IncrementCounterOnly(long counter)
		{
			_listIntervalCount[_index] += counter;
			_counter += counter;
		}

		public void IncrementCounter(long incr = 1)
		{
		}
		public void DecrementCounter()
		{
		}


		/// <summary>
		/// Most dynamic aggregate for Historgram ... use this when sizes / storage / interval length etc are unknown
		/// </summary>
		/// <param name="measurement"></param>
		public void Aggregate(IMeasurement measurement)
		{
			// Another HistogramData is merged bucket by bucket and Merge's result is ignored, so a
			// bucket count mismatch adds nothing; any other thin median measurement is replayed
			// through GetValue into AddOptimized, for at most int.MaxValue values.
			if(measurement is HistogramData histogramLarge)
			{
				Merge(histogramLarge);
			}
			else if(measurement is IThinMedianMeasurement thinMedianMeasurement)
			{
				// 18-Nov-14 - Convert any IMeasurement to HistogramData, so it can be plotted with Histograms etc
				for(int i = 0; i < (int)Math.Min(int.MaxValue, measurement.Counter); i++)
					Aggregate(thinMedianMeasurement.GetValue(i));
			}
		}

		/// <summary>
		/// Lighter version of Aggregate, cannot guarantee that no exception will be thrown on a mismatch of interval, max, min etc
		/// </summary>
		/// <param name="measurement"></param>
		public void AggregateLight(IMeasurement measurement)
		{
			Aggregate(measurement);
		}

		/// <summary>
		/// Lightest version of Aggregate for Histogram ... can throw an exception if Smaller type is aggregated into a Larger type, 
		///  we will rely on user to catch the problem and generate a Conversion if needed
		/// </summary>
		/// <param name="value"></param>
		public void Aggregate(double value)
		{
			// Single values go through the optimized placement.
			AddOptimized(value);
		}

		/// <summary>
		/// Lightest version of Aggregate for Histogram ... can throw an exception if Smaller type is aggregated into a Larger type, 
		///  we will rely on user to catch the problem and generate a Conversion if needed
		/// </summary>
		/// <param name="value"></param>
		public void Aggregate(long value)
		{
			AddOptimized(value);
		}

		// Must be called to initialize before continuing with Add methods when reading from a JSON value
		public void InitializeConditionally()
		{
			// Runs when item data exists but either array is missing, as after Read(JsonObject).
			// It rebuilds both arrays from the current layout fields and copies the items' counts
			// back in, indexing the rebuilt count array by item position.
			if(_listData == null || ((_listIntervalCount != null) && (_listIntervalMax != null)))
				return;

			Initialize();

			int count = (_listData == null) ? 0 : _listData.Count;
			for(int countIndex = 0; countIndex < count; countIndex++)
				_listIntervalCount[countIndex] = _listData[countIndex].Count;
		}

		/// <summary>
		/// Adds another histogram's counts, counter and total into this one when both have the same
		/// number of buckets, and returns whether it did; bucket bounds are not compared. An empty
		/// instance of version 2 or later first adopts the other's flags, range, sizes and extremes
		/// and rebuilds its buckets.
		/// </summary>
		public bool Merge(HistogramData other)
		{
			bool result;
			int count;

			if(Version > 1)
			{
				int otherCountData = other._listIntervalCount?.Length ?? 0;
				if(0 == otherCountData)
					return false;

				count = _listIntervalCount?.Length ?? 0;

				if(0 == count)
				{
					BitFlags = (Flags)other.BitFlagsValue;
					_counter = 0;
					_dataMax = other.DataMax;
					_dataMin = other.DataMin;
					// The other's full array length, zero and overflow buckets included, becomes
					// the requested interval count before Initialize rebuilds; the length check
					// that follows decides whether the merge goes ahead.
					_intervals = (ushort)otherCountData;
					_intervalSize = other._intervalSize;
					_max = other.Max;
					_min = other.Min;
					_total = 0;
					_stutteredLogarithmicHistogramBase10Multiple = other._stutteredLogarithmicHistogramBase10Multiple;
					// Initialize builds the buckets from the adopted fields, and count is then
					// read again from the new array.
					Initialize();
					count = _listIntervalCount.Length;
				}

				result = (otherCountData == count);

				if(result && 0 < other._counter)
				{
					// Extremes are combined only when this side already holds values; otherwise
					// the current min and max stay, and for an adopted layout those are the
					// other's.
					if(0 < _counter)
					{
						_max = Math.Max(_max, other._max);
						_min = Math.Min(_min, other._min);
					}
					_counter += other._counter;
					_total += other._total;
					for(int i = 0; i < count; i++)
						_listIntervalCount[i] += other._listIntervalCount[i];
				}
			}
			else
			{
				count = _listData.Count;
				result = count == other._listData.Count;

				if(result)
				{
					for(int i = 0; i < count; i++)
					{
						// Version 1 adds counts item by item, each narrowed to int.
						_listData[i].IncrementCount((int)other._listData[i].Count);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Convert the vectors to cumulative distribution function values
		/// </summary>
		public void ConvertToCDF()
		{
			// Turns the counts into running totals in place, so 2, 3, 5 become 2, 5, 10; the
			// separate per-bucket counts are not kept, and the counter is unchanged.
			if(Version > 1)
			{
				int count = _listIntervalCount.Length;
				long countCumulative = 0;
				for(int i = 0; i < count; i++)
				{
					_listIntervalCount[i] += countCumulative;
					countCumulative = _listIntervalCount[i];
				}
			}
			else
			{
				int count = _listData.Count;
				long countCumulative = 0;
				for(int i = 0; i < count; i++)
				{
					_listData[i].Count += countCumulative;
					countCumulative = _listData[i].Count;
				}
			}
		}
		#endregion All the methods below are the same as HistogramDataList, to have same interface and allow map / reduce

		#region Interface IAdditionalTimeIntervalMetric Implementation

		public double? GetTimeIntervalMetricValue(string modifier)
		{
			double percentile;
			// The modifier is parsed as the percentile in the current culture's number format, so
			// "95" means the 95th; anything that cannot be parsed falls back to 50.
			if(!double.TryParse(modifier, out percentile))
				percentile = 50d;

			return GetPercentileNullable(percentile);
		}

		/// <summary>
		/// Only HistogramData metrics are merged; any other kind is ignored.
		/// </summary>
		public void Merge(IAdditionalTimeIntervalMetric metric)
		{
			if(metric is HistogramData histogramLarge)
				Merge(histogramLarge);
		}

		#endregion Interface IAdditionalTimeIntervalMetric Implementation

		/// <summary>
		/// Drops the cached item list, so the next ListData read, as in Write(out JsonObject),
		/// rebuilds it from the current arrays.
		/// </summary>
		public void PrepareWrite()
		{
			_listData = null;
		}

		#region Private Methods

		private bool HasFlag(Flags flag)
		{
			return Flags.None != (_bitFlags & flag);
		}


		/// <summary>
		/// Sets the layout fields and then builds the buckets. BitFlags goes first so that the
		/// cached booleans read by the parameterless Initialize are current, and
		/// MathUtility.VerifyRange is applied to the range pair before it is used.
		/// </summary>
		private void Initialize(ushort intervals, int intervalSize, double dataMax, double dataMin, Flags bitFlags, byte stutteredHistogramBase10Multiple = StutteredLogarithmicBase10MultipleMin)
		{
			// Set these first
			BitFlags = bitFlags;
			_dataMax = dataMax;
			_dataMin = dataMin;

			MathUtility.VerifyRange(ref _dataMin, ref _dataMax);

			_intervals = intervals;
			_intervalSize = intervalSize;

			StutteredLogarithmicHistogramBase10Multiple = stutteredHistogramBase10Multiple;

			Initialize();
		}

		// Initialize the Lists with Count and Prepare IntervalSizeToUse
		private void Initialize(bool allowExplicitIntervalSizing = false)
		{
			// Bucket layout: an optional zero bucket with bound 0, then the regular buckets, then
			// an optional overflow bucket whose bound stays 0. dataMaxBkup keeps the requested top
			// for comparison after alignment.
			double dataMaxBkup = _dataMax;
			int intervals = _intervals;
			if(0 < _intervalSize)
			{
				// An explicit interval size forces a linear layout by clearing the logarithmic
				// bit.
				BitFlags &= ~Flags.IsLogarithmic;
				// Without an overflow bucket, with no interval count, or below version 6, the
				// count is derived from the range: top 1000, bottom 0 and size 100 give 10
				// buckets, and a range no wider than the size gives 1.
				if(!_allowExtraIntervalBeyondMax || intervals == 0 || Version < 6)
				{
					double diff = _dataMax - _dataMin;
					if(_intervalSize < diff)
						intervals = (ushort)Math.Ceiling(diff / _intervalSize);
					else
						intervals = 1;
				}
				else
				{
					// Otherwise the bottom is aligned down to a multiple of the size and the top
					// extended to fit the requested count: bottom 150, size 100 and 5 intervals
					// give a range of 100 to 600. If that top exceeds the requested one, the
					// overflow bucket is turned off.
					_dataMin = Math.Floor(_dataMin / _intervalSize) * _intervalSize;
					_dataMax = _dataMin + _intervalSize * (double)intervals;

					if(dataMaxBkup < _dataMax)
						BitFlags &= ~Flags.AllowExtraIntervalBeyondMax;
				}
			}

			// v5 of this class, there were no limits to the maximum intervals and _listIntervalCount et al would be numerous on read and during operations
			if(!allowExplicitIntervalSizing)
				intervals = (ushort)Math.Max(1, Math.Min((MaxIntervalsOverride ?? MaxIntervals), (int)intervals));

			// Not logarithmic and have exactly 1 interval, then add two intervals, one for zero and one for max (if true)
			// Logarithmic and have exactly 1 interval, then only add max (if true)
			int index = _allowZeroInterval ? 1 : 0;
			// Total array length; the clamp just above keeps the regular count between 1 and the
			// cap unless explicit sizing was requested.
			int intervalsCount = intervals + index + (_allowExtraIntervalBeyondMax ? 1 : 0);

			_listIntervalCount = new long[intervalsCount];
			_listIntervalMax = new double[intervalsCount];

			double dataMax;
			double dataMaxScaled;
			double dataMin;

			if(!IsLogarithmicAny)
			{
				dataMax = _dataMax;
				dataMaxScaled = dataMax;
				dataMin = _dataMin;
			}
			else
			{
				// Logarithmic layouts work in log10 space and treat anything below 1 as 1, so a
				// range of 1 to 1000 over 3 intervals has width 1 and bounds 10, 100 and 1000.
				dataMax = Math.Max(1, _dataMax);
				dataMaxScaled = Math.Log10(dataMax);
				dataMin = Math.Log10(Math.Max(1, _dataMin));
			}

			// The width is the range split evenly across the regular buckets unless an explicit
			// size was given; top 100, bottom 0 and 10 intervals give width 10 and bounds 10, 20
			// up to 90, with 100 coming from the final assignment.
			IntervalSizeToUse = (_intervalSize == 0) ? ((dataMaxScaled - dataMin) / intervals) : _intervalSize;
			if(!IsLogarithmicAny && _intervalSize == 0)
				IntervalSizeToUse = Math.Round(IntervalSizeToUse, 3);

			// But note we only add the max of each interval with the values listed below !
			if(1 < intervals && ((0 < IntervalSizeToUse && 0 < dataMax) || _isStutteredLogarithmic))
			{
				if(!IsLogarithmicAny)
				{
					for(int i = 0; i < intervals - 1; i++)
					{
						// Bounds are rounded to 3 decimals, so Add compares values against the
						// rounded bound.
						double value = Math.Round((IntervalSizeToUse * (i + 1)) + dataMin, 3);
						_listIntervalMax[index++] = value;
					}
				}
				else if(!_isStutteredLogarithmic)
				{
					for(int i = 0; i < intervals - 1; i++)
					{
						double value = (IntervalSizeToUse * (i + 1)) + dataMin;
						_listIntervalMax[index++] = Math.Round(Math.Pow(10, value), 3);
					}
				}
				else
				{
					byte power = 0;
					int denominator;
					int intervalsCounter = 0;
					long stutteredMax;
					long iterationStutteredMaxTotal = 0;
					// Stuttered bounds grow by 1 up to 10 times the multiple, then by 10 up to 100
					// times the multiple, and so on. With multiple 1 that is 1 to 10, then 20 to
					// 100, then 200 to 1000; with multiple 2 it is 1 to 20, then 30 to 200.
					long iterationStutteredMax = _stutteredLogarithmicHistogramBase10Multiple * 10;
					
					// Stuttered does NOT include zero or 1 internally in the histograms intervals, even if allowZeroInterval is true
					// So less intervals by default
					while(intervalsCounter < intervals && power <= StutteredHistogramBase10OrdersOfMagnitudeMax)
					{
						denominator = (int)Math.Pow(10d, power++);
						stutteredMax = denominator * iterationStutteredMax;

						while(intervalsCounter < intervals && iterationStutteredMaxTotal < stutteredMax)
						{
							long value = iterationStutteredMaxTotal + denominator;
							iterationStutteredMaxTotal = value;
							_listIntervalMax[index++] = value;
							intervalsCounter++;
						}
					}

					// The range is overwritten with the first and last bounds, so the range passed
					// to the constructor is ignored; with a zero bucket, the first bound is that
					// bucket's 0.
					_dataMin = _listIntervalMax[0];
					_dataMax = _listIntervalMax[index - 1];
				}
			}
			// Non-stuttered layouts use the requested top as the last regular bound; with a single
			// interval this is the only bound set.
			if(!_isStutteredLogarithmic)
				_listIntervalMax[index] = dataMax;
		}

		/// <summary>
		/// Changes only _bitFlags; each property setter that calls it also updates the matching
		/// cached boolean.
		/// </summary>
		private void SetFlag(Flags flag, bool doAdd)
		{
			if(doAdd)
				_bitFlags |= flag;
			else
				_bitFlags &= ~flag;
		}

		/// <summary>
		/// Used after counter-only adds to restore the exact extremes and total, which those adds
		/// do not track.
		/// </summary>
		internal void SetMinMaxTotal(double min, double max, double total)
		{
			_min = min;
			_max = max;
			_total = total;
		}
		#endregion Private Methods
	}
}
