/*
 * Keeps a count-per-bucket histogram of observed values, together with their count, sum, smallest
 * and largest value, and derives percentiles, median, standard deviation, geometric mean and Apdex
 * data from the buckets. Initialize turns the settings (interval count or width, data range, flag
 * bits, base-10 multiple) into two parallel arrays: inclusive upper bounds and counts, with an
 * optional zero slot in front and an optional overflow slot at the end. The Add family locates a
 * slot and stores it in the shared _index field, then an Increment or Decrement helper updates
 * that slot and the running totals, so each locate step must come right before its update. Objects
 * of version one or lower keep HistogramDataItem entries in _listData instead, and the binary and
 * JSON readers rebuild the writer's layout by calling Initialize, so layout rules and stored
 * formats must change together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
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
  /// Metric to define arbitrary ranges.
  /// </summary>
  [Serializable]
  [DataContract]
  public class HistogramData : BaseVersionedData, IAdditionalTimeIntervalMetric,
    IJsonReaderWriter, IRandomize, IComparable, IComparable<HistogramData>,
    IEquatable<HistogramData>, IThinMedianMeasurement
  {
    /// <summary>
    /// Bit flag enumerators.
    /// </summary>
    [Flags]
    public enum Flags
    {
      None = 0,
      /// <summary>
      /// When set without a positive IntervalSize, bounds are spaced evenly in log10 between
      /// DataMin and DataMax; a positive IntervalSize clears this bit in Initialize.
      /// </summary>
      IsLogarithmic = 1,
      /// <summary>
      /// Adds an overflow slot after the regular buckets for values above the last bound; its
      /// stored upper bound stays at the array default of 0.
      /// </summary>
      AllowExtraIntervalBeyondMax = 2,
      /// <summary>
      /// Adds a slot in front whose bound is 0, which catches zero and negative values.
      /// </summary>
      AllowZeroInterval = 4,
      /// <summary>
      /// Bounds run 1, 2, ... up to ten times the base-10 multiple, then go on in steps of ten,
      /// then of a hundred, and so on, instead of an even spacing.
      /// </summary>
      IsStutteredLogarithmic = 8,
      UseIntervalsForPercentiles = 16,
      UseUnevenSpacedBuckets = 32
    } // enum

    #region Fields
    public const string ClassName = "HistogramData";

    public static readonly ConfigParameterIntegerLimits IntervalLimits = new ConfigParameterIntegerLimits(10, 2, 10000);

    public static readonly ConfigParameterIntegerLimits IntervalSizeLimits = new ConfigParameterIntegerLimits(0, 0, 1000000000);

    public static readonly ConfigParameterIntegerLimits StutteredLogarithmicHistogramBase10MultipleLimits = new ConfigParameterIntegerLimits(1, 1, 100);

    /// <summary>
    /// Current data version.
    /// </summary>
    public const byte CurrentVersionValue = 7;

    /// <summary>
    /// Keys naming the RandomizeParameter fields below; Randomize passes those fields to the
    /// parameter dictionary's Random helpers.
    /// </summary>
    public const string RandomizeVersionKey = "HistogramData.Version";
    public const string RandomizeBitFlagsKey = "HistogramData.BitFlags";
    public const string RandomizeCountDataKey = "HistogramData.CountData";
    public const string RandomizeCountKey = "HistogramData.Count";
    public const string RandomizeDataMaxKey = "HistogramData.DataMax";
    public const string RandomizeDataMinKey = "HistogramData.DataMin";
    public const string RandomizeIntervalsKey = "HistogramData.Intervals";
    public const string RandomizeIntervalSizeKey = "HistogramData.IntervalSize";
    public const string RandomizeMaxKey = "HistogramData.Max";
    public const string RandomizeMinKey = "HistogramData.Min";
    public const string RandomizeStutteredHistogramBase10MultipleKey = "HistogramData.StutteredHistogramBase10Multiple";

    /// <summary>
    /// Default settings from which Randomize draws each field's value when it builds test data.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
      CurrentVersionValue);

    private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter(RandomizeBitFlagsKey, 0, 15);
    private static readonly RandomizeParameter RandomizeCountData = new RandomizeParameter(RandomizeCountDataKey, 2, 20);

    private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, 127, 255,
      32767, 65535, int.MaxValue, uint.MaxValue, long.MaxValue);

    private static readonly RandomizeParameter RandomizeDataMax = new RandomizeParameter(RandomizeDataMaxKey,
      10000, 100000);

    private static readonly RandomizeParameter RandomizeDataMin = new RandomizeParameter(RandomizeDataMinKey, 0, 10000);

    private static readonly RandomizeParameter RandomizeIntervals = new RandomizeParameter(RandomizeIntervalsKey, 10,
      100);

    private static readonly RandomizeParameter RandomizeIntervalSize = new RandomizeParameter(RandomizeIntervalSizeKey,
      100, 1000);

    private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 50000, 100000);
    private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 0, 10);

    public static readonly RandomizeParameter RandomizeStutteredHistogramBase10Multiple = new RandomizeParameter(RandomizeStutteredHistogramBase10MultipleKey,
                                                                                                                 1, 100);

    /// <summary>
    /// Upper limit on the decade counter in the stuttered branch of Initialize; it stops bound
    /// generation even if the requested bucket count has not been reached.
    /// </summary>
    private const byte StutteredHistogramBase10OrdersOfMagnitudeMax = 15;

    public const byte StutteredLogarithmicBase10MultipleMax = 100;

    public const byte StutteredLogarithmicBase10MultipleMin = 1;

    /// <summary>
    /// With multiple 1 these 64 buckets are bounded 1 to 10 (ten buckets), then six decades of nine
    /// buckets each, from 20..100 up to 2,000,000..10,000,000, so the last bound is 10,000,000.
    /// </summary>
    public const ushort StutteredLogarithmicIntervalsDefault = 64;

    /// <summary>
    /// Maps each integer from 1 to 10,000,000 to its stuttered bucket index for multiple 1 with a
    /// zero slot; it stays null until InitializeStutteredLogarithmicLookupArrayForTimeInterval
    /// builds it.
    /// </summary>
    private static int[] StutteredLogarithmicLookupArrayForTimeInterval;

    private const int JsonSizeV1 = 2;

    private const int JsonSizeV5 = 6;
    private const int JsonSizeV7 = 7;
    /// <summary>
    /// Guards the one-time build of the lookup table, so that concurrent first callers build it
    /// only once.
    /// </summary>
    private static object _lockStutteredLogarithmicLookupArrayForTimeInterval = new object();
    /// <summary>
    /// Default cap on regular buckets in Initialize; it is replaced by MaxIntervalsOverride when
    /// that is set, and skipped when explicit sizing is requested.
    /// </summary>
    internal const ushort MaxIntervals = 10000;
    internal const ushort MinIntervals = 2;
    /// <summary>
    /// Top of the range the bounds are laid out over; the largest value seen is kept separately in
    /// _max.
    /// </summary>
    private double _dataMax;
    private double _dataMin;
    /// <summary>
    /// Largest and smallest observed values. They mean something only while _counter is positive,
    /// because IncrementCount overwrites both on the first observation after construction or Clear.
    /// </summary>
    private double _max;
    private double _min;
    /// <summary>
    /// Sum of each added value times its increment; Average divides it by _counter.
    /// </summary>
    private double _total;
    /// <summary>
    /// Stored form of the layout options. The bool fields below cache the same bits for the hot
    /// paths, and the property setters and the BitFlags setter keep both in step.
    /// </summary>
    private Flags _bitFlags;
    private int _intervalSize;
    /// <summary>
    /// Count per slot, parallel to _listIntervalMax: the zero slot first when AllowZeroInterval is
    /// set, then the regular buckets, then the overflow slot when AllowExtraIntervalBeyondMax is
    /// set.
    /// </summary>
    private long[] _listIntervalCount;
    /// <summary>
    /// Holds the HistogramDataItem entries for version one or lower. For later versions it is only
    /// a copy that ListData builds on demand, and later adds do not update it.
    /// </summary>
    private List<HistogramDataItem> _listData;
    private long _counter;
    /// <summary>
    /// Requested number of regular buckets; Initialize may derive another count from IntervalSize
    /// and clamps the result.
    /// </summary>
    private ushort _intervals;
    /// <summary>
    /// Base-10 multiple for stuttered layouts; with 2 the first decade runs 1 to 20 in steps of one
    /// before steps of ten begin.
    /// </summary>
    byte _stutteredLogarithmicHistogramBase10Multiple = 1;
    /// <summary>
    /// Cached copies of flag bits, read directly by the Add paths and Initialize.
    /// </summary>
    private bool _allowExtraIntervalBeyondMax;
    private bool _allowZeroInterval;
    private bool _isLogarithmic;
    private bool _isStutteredLogarithmic;
    /// <summary>
    /// Filled by the Update methods and not recomputed when counts change, so they can be stale
    /// after later adds.
    /// </summary>
    private double? _geometricMean;
    private double? _geometricStandardDeviation;
    private double? _median;
    private double? _standardDeviation;
    /// <summary>
    /// Slot chosen by a locate step and consumed by IncrementCount, DecrementCount or
    /// IncrementCounterOnly. Any call that moves it between the two steps redirects the update to
    /// another slot.
    /// </summary>
    private int _index;
    /// <summary>
    /// Inclusive upper bound of each slot; the zero slot and the overflow slot keep the array
    /// default of 0.
    /// </summary>
    private double[] _listIntervalMax;

    [NonSerialized]
    private JsonObject _jsonTmp;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Leaves the bucket arrays null; Read, Randomize or Merge builds them later.
    /// </summary>
    public HistogramData()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="intervals"></param>
    /// <param name="isLogarithmic"></param>
    /// <param name="intervalSize"></param>
    /// <param name="dataMax"></param>
    public HistogramData(int intervals, bool isLogarithmic, int intervalSize, double dataMax)
      : this(intervals, isLogarithmic, intervalSize, dataMax, 0, false, false)
    {
    } // constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="intervals"></param>
    /// <param name="isLogarithmic"></param>
    /// <param name="intervalSize"></param>
    /// <param name="dataMax"></param>
    /// <param name="dataMin"></param>
    public HistogramData(int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin)
      : this(intervals, isLogarithmic, intervalSize, dataMax, dataMin, intervals > 0 && intervalSize > 0, false)
    {
    } // constructor

    /// <summary>
    /// Overload without DataMin, so the range starts at 0.
    /// </summary>
    public HistogramData(int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax)
      : this(intervals, isLogarithmic, intervalSize, dataMax, 0, allowExtraIntervalBeyondMax, false)
    {
    } // constructor

    public HistogramData(int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax, bool allowZeroInterval)
      : this(intervals, isLogarithmic, intervalSize, dataMax, 0, allowExtraIntervalBeyondMax, allowZeroInterval)
    {
    } // constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="intervals"></param>
    /// <param name="isLogarithmic"></param>
    /// <param name="intervalSize"></param>
    /// <param name="dataMax"></param>
    /// <param name="dataMin"></param>
    /// <param name="allowExtraIntervalBeyondMax">Set during fromCall from either HistogramData or ApdexData.</param>
    /// <param name="allowZeroInterval"></param>
    public HistogramData(int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin, bool allowExtraIntervalBeyondMax, bool allowZeroInterval)
      : this(intervals, isLogarithmic, intervalSize, dataMax, dataMin, allowExtraIntervalBeyondMax, allowZeroInterval, false, null, 1)
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="intervals">Set to one to use only <paramref name="dataMax"/>.</param>
    /// <param name="isLogarithmic"></param>
    /// <param name="intervalSize">If >0, then number of intervals might be less than specified.</param>
    /// <param name="dataMax">Should be an integer multiple of <paramref name="intervals"/> times <paramref name="intervalSize"/>.</param>
    /// <param name="dataMin"></param>
    /// <param name="allowExtraIntervalBeyondMax">Set during fromCall from either HistogramData or ApdexData.</param>
    /// <param name="allowZeroInterval"></param>
    /// <param name="isStutteredLogarithmic"></param>
    /// <param name="maxIntervalsOverride"></param>
    /// <param name="stutteredHistogramBase10Multiple"></param>
    public HistogramData(int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin, bool allowExtraIntervalBeyondMax, bool allowZeroInterval, bool isStutteredLogarithmic, ushort? maxIntervalsOverride = null, byte stutteredHistogramBase10Multiple = 1)
    {
      // The flag setters write their bits into _bitFlags first, so Initialize receives the
      // combined mask and resyncs the cached bools through BitFlags.
      AllowExtraIntervalBeyondMax = allowExtraIntervalBeyondMax;
      AllowZeroInterval = allowZeroInterval;
      IsLogarithmic = isLogarithmic;
      IsStutteredLogarithmic = isStutteredLogarithmic;
      MaxIntervalsOverride = maxIntervalsOverride;
      // intervals is narrowed to ushort here. Example: intervals 10, intervalSize 0, dataMax 100,
      // dataMin 0 and no flags give ten buckets bounded 10, 20, ..., 100.
      Initialize((ushort)intervals, intervalSize, dataMax, dataMin, _bitFlags, stutteredHistogramBase10Multiple);
    } // constructor

    /// <summary>
    /// Rebuilds the layout from the source's settings instead of sharing its arrays, so the copy's
    /// counts change independently of the source.
    /// </summary>
    public HistogramData(HistogramData copyFrom)
      : base(copyFrom)
    {
      if(copyFrom.Version > 1)
      {
        // MaxIntervalsOverride is not carried over, so the rebuilt arrays can be shorter than the
        // source's; looping only to the smaller length stays inside both arrays.
        Initialize(copyFrom._intervals, copyFrom._intervalSize, copyFrom._dataMax, copyFrom._dataMin, copyFrom._bitFlags, copyFrom._stutteredLogarithmicHistogramBase10Multiple);
        var count = Math.Min(_listIntervalCount.Length, copyFrom._listIntervalCount.Length);
        for(int ii = 0; ii < count; ii++)
        {
          _listIntervalCount[ii] = copyFrom._listIntervalCount[ii];
        }

        // The copy's cached median, deviations and geometric mean stay null until an Update method
        // runs.
        _counter = copyFrom._counter;
        _max = copyFrom._max;
        _min = copyFrom._min;
        _total = copyFrom._total;
      }
      else
      {
        // Version one or lower: each item is deep-copied through the HistogramDataItem copy
        // constructor.
        var count = copyFrom.CountData;
        _listData = new List<HistogramDataItem>(count);
        for(int ii = 0; ii < count; ii++)
        {
          _listData.Add(new HistogramDataItem(copyFrom._listData[ii]));
        }
      }
    }
    #endregion Constructors

    #region Properties
    /// <summary>
    /// Allow a bin to contain items larger than specificed max.
    /// </summary>
    [DataMember]
    public bool AllowExtraIntervalBeyondMax
    {
      get { return HasFlag(Flags.AllowExtraIntervalBeyondMax); }
      set
      {
        // The bit and the cached bool are written together, so HasFlag and the fast paths that
        // read the bool agree.
        SetFlag(Flags.AllowExtraIntervalBeyondMax, value);
        _allowExtraIntervalBeyondMax = value;
      }
    } // AllowExtraIntervalBeyondMax

    /// <summary>
    /// Tells whether to automatically set first bin equal to zero and last equal to <see cref="DataMax" />.
    /// </summary>
    [DataMember]
    public bool AllowZeroInterval
    {
      get { return HasFlag(Flags.AllowZeroInterval); }
      set
      {
        SetFlag(Flags.AllowZeroInterval, value);
        _allowZeroInterval = value;
      }
    } // AllowZeroInterval

    public double Average
    {
      get
      {
        // Returns 0 instead of dividing by zero when nothing has been added.
        if(0 >= _counter)
          return 0;

        return (_total / _counter);
      }
    } // Average

    /// <summary>
    /// Flag bits defining different formats.
    /// </summary>
    public Flags BitFlags
    {
      get { return (_bitFlags); }
      private set
      {
        // Assigning the whole mask resyncs the four cached bools: a zero mask clears them,
        // otherwise each bool is read back through its flag property.
        _bitFlags = value;
        if(0 == _bitFlags)
        {
          _allowExtraIntervalBeyondMax = false;
          _allowZeroInterval = false;
          _isLogarithmic = false;
          _isStutteredLogarithmic = false;
        }
        else
        {
          _allowExtraIntervalBeyondMax = AllowExtraIntervalBeyondMax;
          _allowZeroInterval = AllowZeroInterval;
          _isLogarithmic = IsLogarithmic;
          _isStutteredLogarithmic = IsStutteredLogarithmic;
        }
      }
    } // BitFlags

    public int BitFlagsValue
    {
      get { return (int)_bitFlags; }
    }

    /// <summary>
    /// Make sure does not return zero.
    /// </summary>
    public int CountData
    {
      get
      {
        // Once ListData has built _listData, this returns the list's count; before that it returns
        // the slot count of the arrays, which includes the zero and overflow slots.
        if(null == _listData)
          return _listIntervalCount.Length;

        return (_listData.Count);
      }
    } // CountData

    /// <summary>
    /// Request counter.
    /// </summary>
    [DataMember]
    public long Counter
    {
      get { return (_counter); }
      set { _counter = value; }
    } // Counter

    ///<summary>
    /// Counter as double for total
    /// used for selection criteria string literal in apdex case
    ///</summary>
    public double CounterDouble
    {
      get
      {
        return (double)_counter;
      }
      set { ; }
    } // CounterDouble

    /// <summary>
    /// Maximum data value used to construct histogram.
    /// </summary>
    [DataMember]
    public double DataMax
    {
      get { return (_dataMax); }
      set { _dataMax = value; }
    } // DataMax

    /// <summary>
    /// Minimum data value used to calculate intervals.  Data less than this will still be accepted.
    /// </summary>
    [DataMember]
    public double DataMin
    {
      get { return (_dataMin); }
      set { _dataMin = value; }
    } // DataMin

    /// <summary>
    /// Separate counter for CDF conversion, above version two (i.e. no longer _listData)
    /// </summary>
    [IgnoreDataMember]
    internal int Index
    {
      // Exposes the same _index cursor that the locate steps set and the increment helpers read.
      get { return (_index); }
      set { _index = value; }
    }

    /// <summary>
    /// Actual number of references is this plus one above _allowExtraIntervalBeyondMax.
    /// </summary>
    [DataMember]
    public ushort Intervals
    {
      get { return (_intervals); }
      set { _intervals = value; }
    } // Intervals

    /// <summary>
    /// Number range per histogram bucket.
    /// </summary>
    [DataMember]
    public int IntervalSize
    {
      get { return (_intervalSize); }
      set { _intervalSize = value; }
    } // IntervalSize

    /// <summary>
    /// Width of one regular bucket, set by Initialize: IntervalSize when that is positive,
    /// otherwise the range divided by the bucket count, in log10 units for logarithmic layouts.
    /// AddOptimized divides by it to find a slot without scanning.
    /// </summary>
    private double IntervalSizeToUse { get; set; }

    /// <summary>
    /// Set to log10 the intervals and find log10(DataMax) either using IntervalSize or Intervals to classify the data.
    /// </summary>
    [DataMember]
    public bool IsLogarithmic
    {
      get { return (HasFlag(Flags.IsLogarithmic)); }
      set
      {
        SetFlag(Flags.IsLogarithmic, value);
        _isLogarithmic = value;
      }
    } // IsLogarithmic

    /// <summary>
    /// True for either logarithmic style; neither can use the direct division in AddOptimized.
    /// </summary>
    private bool IsLogarithmicAny
    {
      get { return _isLogarithmic || _isStutteredLogarithmic; } // IsLogarithmicAny
    }

    /// <summary>
    /// Signals the use of logarithmic histograms, where intervals are defined in powers of ten times an integer multiple (i.e. 1 to 9 or 10 to 90), and which are not equi-distant.
    /// </summary>
    [DataMember]
    public bool IsStutteredLogarithmic
    {
      get { return (HasFlag(Flags.IsStutteredLogarithmic)); }
      set { SetFlag(Flags.IsStutteredLogarithmic, value); _isStutteredLogarithmic = value; }
    } // IsStutteredLogarithmic

    /// <summary>
    /// Counter for each interval.  If number of intervals exceeds <see cref="MaxIntervals" />, then this object is null and Dictionary is used instead.
    /// </summary>
    [DataMember]
    public List<HistogramDataItem> ListData
    {
      get
      {
        // Built from the arrays on first access and then kept. Later Add calls change only the
        // arrays, so the list stays a snapshot until PrepareWrite sets _listData to null.
        var list = _listData;
        if(null == list && 0 < CountData)
        {
          var count = _listIntervalCount.Length;
          _listData = new List<HistogramDataItem>(count);
          for(int ii = 0; ii < count; ii++)
          {
            // Each item pairs a slot's count with that slot's upper bound.
            _listData.Add(new HistogramDataItem(_listIntervalCount[ii], _listIntervalMax[ii]));
          }

          list = _listData;
        }

        return (_listData);
      }
      set { _listData = value; }
    } // ListData

    public long[] ListIntervalCount
    {
      get { return (_listIntervalCount); }
    } // ListIntervalCount

    /// <summary>
    /// Current to speed up arrays.
    /// </summary>
    public double[] ListIntervalMax
    {
      get { return (_listIntervalMax); }
      internal set
      {
        // A replacement must have the same length as the current array; any other value is ignored
        // without an error.
        if((null != value) && (_listIntervalMax.Length == value.Length))
        {
          _listIntervalMax = value;
        }
      }
    } // ListIntervalMax

    /// <summary>
    /// Maximum value item observed.
    /// </summary>
    [DataMember]
    public double Max
    {
      get { return (_max); }
      set { _max = value; }
    } // Max

    /// <summary>
    /// if incoming max interval size is zero(default), the clamp on max intervals will be used
    /// to calculate the interval size. However in some cases we might need more intervals than
    /// the defuault value, which comes with its own problems. Therefore we provide a way to increase
    /// the max intervals only and only when this variable is non-null.
    ///</summary>
    [IgnoreDataMember]
    public ushort? MaxIntervalsOverride
    {
      get; private set;
    }

    /// <summary>
    /// Minimum value item observed.
    /// </summary>
    [DataMember]
    public double Min
    {
      get { return (_min); }
      set { _min = value; }
    } // Min

    /// <summary>
    /// Optional multiple of base-10 starting-points for logarithmic histograms.
    /// </summary>
    [DataMember]
    public byte StutteredLogarithmicHistogramBase10Multiple
    {
      get { return _stutteredLogarithmicHistogramBase10Multiple; }
      set
      {
        _stutteredLogarithmicHistogramBase10Multiple = StutteredLogarithmicHistogramBase10MultipleLimits.Validate(value);
      }
    } // StutteredLogarithmicHistogramBase10Multiple

    /// <summary>
    /// Sum of all interval values multiplied by the number times an item is encountered.
    /// </summary>
    [DataMember]
    public double Total
    {
      get { return (_total); }
      set { _total = value; }
    } // Total

    public double? TotalNullable
    {
      get
      {
        if(0>=_counter)
          return null;
        return _total;
      }
    } // TotalNullable

    #region IMeasurement

    public double? AverageNullable
    {
      get
      {
        if(0 >= _counter)
          return null;

        return (_total / _counter);
      }
    } // AverageDoubleNullable

    public int CounterMedian
    {
      get { return ((int)_counter); }
    } // CounterMedian

    public double? CounterNullable
    {
      // Never null, unlike the other nullable members; an empty histogram reports 0.
      get { return ((double)_counter); }
    } // CounterNullable

    public override byte CurrentVersion
    {
      get { return (CurrentVersionValue); }
    } // CurrentVersion

    public double? GeometricMeanNullable
    {
      // These return the values cached by the last Update call, not a fresh calculation.
      get { return (_geometricMean); }
    } // GeometricMeanNullable

    public double? GeometricStandardDeviationNullable
    {
      get { return (_geometricStandardDeviation); }
    } // GeometricStandardDeviationNullable

    public virtual int JsonSize
    {
      get
      {
        // Number of elements in the JSON array: version and item list up to version 4, plus
        // counter, total, max and min from version 5, plus the base-10 multiple from version 7.
        var version = Version;
        if(version <= 4)
          return JsonSizeV1;
        if(version <= 6)
          return JsonSizeV5;
        return JsonSizeV7;
      }
    }

    public double? MaxNullable
    {
      get
      {
        if(0 >= _counter)
          return null;

        return (_max);
      }
    } // MaxNullable

    public MeasurementClassType MeasurementClass
    {
      get { return (MeasurementClassType.Histogram); }
    } // MeasurementClass

    public double? MedianNullable
    {
      get { return (_median); }
    } // MedianNullable

    public double? MinNullable
    {
      get
      {
        if(0 >= _counter)
          return null;

        return (_min);
      }
    } // MinNullable

    public double? StandardDeviationNullable
    {
      get { return (_standardDeviation); }
    } // StandardDeviationNullable

    public double TotalDouble
    {
      get { return (_total); }
    } // TotalDouble

    public double? TotalDoubleNullable
    {
      get
      {
        if(0 >= _counter)
          return null;

        return (_total);
      }
    } // TotalDoubleNullable

    public long TotalLong
    {
      get { return ((long)_total); }
    } // TotalLong

    #endregion IMeasurement

    public double? WeightedAverageNullable
    {
      get { return (AverageNullable); }
    } // WeightedAverageNullable

    public double? WeightedCounterNullable
    {
      get { return (CounterNullable); }
    } // WeightedCounterNullable

    #endregion Properties

    #region IAdditionatTimerIntervalMetric

    public string ChartName
    {
      get { return ("Percentile"); }
    }

    public string MetricName
    {
      get { return (ClassName); }
    }

    #endregion IAdditionatTimerIntervalMetric

    #region Methods

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
      IDictionary<string, RandomizeParameter> parameters)
    {
      // Passes this class's current version and version key to RandomizeUtility, which selects the
      // parameters for the requested version.
      return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
    } // GetVersionParameters

    public static HistogramData GenerateStutteredLogarithmicHistogram(ushort maxIntervals = StutteredLogarithmicIntervalsDefault, byte stutteredHistogramBase10Multiple = 1, bool allowExtraIntervalBeyondMax = true, bool allowZeroInterval = true)
    {
      // With the defaults this gives 66 slots: the zero slot, 64 stuttered buckets from 1 up to
      // 10,000,000, and the overflow slot. The DataMax and DataMin passed as 0 are then replaced
      // by the last generated bound and by the first slot's bound.
      return new HistogramData(maxIntervals, true, 0, 0, 0, allowExtraIntervalBeyondMax, allowZeroInterval, true, null, stutteredHistogramBase10Multiple);
    }

    public static HistogramData GenerateStutteredLogarithmicHistogramForTimeInterval()
    {
      // Builds the same layout as the default GenerateStutteredLogarithmicHistogram, which is the
      // layout the static lookup table was computed for, so
      // AddOptimizedStutteredLogarithmicForTimeInterval can be used on it.
      return new HistogramData(StutteredLogarithmicIntervalsDefault, true, 0, 0, 0, true, true, true, null);
    }

    public static void InitializeStutteredLogarithmicLookupArrayForTimeInterval()
    {
      // Must run before AddOptimizedStutteredLogarithmicForTimeInterval, which throws while the
      // table is null. The table holds 10,000,001 ints, about 40 MB, and is built once; later
      // calls find it set and return.
      lock(_lockStutteredLogarithmicLookupArrayForTimeInterval)
      {
        if(null == StutteredLogarithmicLookupArrayForTimeInterval)
        {
          var count = 10000000+1;
          StutteredLogarithmicLookupArrayForTimeInterval = new int[count];
          // Entry 0 stays 0. The caller never reads it, because it routes values at or below 0
          // elsewhere and rounds other values up to at least 1.
          for(int value = 1; value < count; value++)
          {
            StutteredLogarithmicLookupArrayForTimeInterval[value] = GetStutteredLogarithmicIndexFromValue(value);
          }
        }
      }
    }

    /// <summary>
    /// Quick and dirty way of calculating within a stuttered log10 histogram to construct a Dictionary<Int32,Int32> lookup table.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="base10Multiple"></param>
    /// <returns>A valid, but negative, value for values of 0.  A positive index, where 0 is interpreted as a null value, for values greater than zero.</returns>
    static int GetStutteredLogarithmicIndexFromValue(double value, byte base10Multiple = 1, bool allowZeroInterval = true)
    {
      int power10;
      int powerIfDouble10;
      double valueResidual;
      bool isPower10;
      int baseIndex;

      // Multiple 1: bounds are k times 10^p, so the index counts nine buckets per earlier decade
      // plus the leading digit, and adds one when the value is not an exact multiple of 10^p. With
      // a zero slot, 25 gives power10 1, residual 5, baseIndex 2, index 1+9+2 = 12, the bucket
      // bounded by 30; 20 gives 0+9+2 = 11, bounded by 20.
      if(base10Multiple == 1)
      {
        power10 = (int)Math.Floor(Math.Log10(value));
        powerIfDouble10 = (int)Math.Pow(10, power10);
        valueResidual = value % powerIfDouble10;
        isPower10 = (valueResidual == 0);
        baseIndex = (int)((value - valueResidual) / powerIfDouble10);
        // Without a zero slot every bucket sits one position lower, hence the final subtraction.
        var indexToReturn = (isPower10 ? 0 : 1) + 9 * power10 + baseIndex - (allowZeroInterval ? 0 : 1);
        return (indexToReturn);
      }

      // General multiple m: the first decade holds 10m buckets of width 1 and each later decade
      // holds 9m. The loop adds whole decades while the value exceeds a decade's top, then adds
      // the position inside the current decade. Example with m 2 and value 25: one pass adds 20
      // and sets the top to 200 with width 10; ceil(5/10) adds 1, giving 21, the bucket bounded by
      // 30 when a zero slot exists.
      var stutteredBase = base10Multiple * 10;
      var powerIfDouble10s = 1;
      var indexToReturn2 = 0;
      var testValue = (long)stutteredBase;
      long testValuePrevious = 0;
      while(value > testValue)
      {
        indexToReturn2 += ((powerIfDouble10s > 1) ? stutteredBase - base10Multiple : stutteredBase);
        testValuePrevious = testValue;
        testValue *= 10;
        powerIfDouble10s *= 10;
      }
      double valueToUse = value - testValuePrevious;
      if(valueToUse > 0) // ignores residual for multiples of 10^n
      {
        indexToReturn2 += (int)Math.Ceiling(valueToUse / powerIfDouble10s) - (allowZeroInterval ? 0 : 1);
      }

      return (indexToReturn2);
    }

    public object Clone()
    {
      // Deep copy through the copy constructor.
      return (new HistogramData(this));
    }

    public override string GetMonitorHeader(MonitorFormat format)
    {
      var html = new HtmlWriter();

      // Reading ListData builds the cached item list if it is absent, and later CountData calls
      // then use that list.
      var list = ListData;
      var count = list.Count;
      html.Table();
      if(0 < count)
      {
        html.Tr().Th("Details");
        for(int ii = 0; ii < count; ii++)
        {
          // One header column per slot index, matching the per-slot cells that GetMonitorContent
          // emits.
          html.Th(ii);
        }

        html.TrEnd();
      }

      return (html.ToString());
    } // GetMonitorHeader

    public override string GetMonitorContent(MonitorFormat format)
    {
      var html = new HtmlWriter();

      var list = ListData;
      var count = list.Count;
      if(0 < count)
      {
        html.Tr().Td().Table();

        // The summary values go into a nested table in the row's first cell; the per-slot cells
        // follow in the same row.
        html.Tr().Td(HtmlUtility.Bold(HtmlUtility.Nobr("Data-Max"))).Td(_dataMax.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
        html.Tr().Td(HtmlUtility.Bold(HtmlUtility.Nobr("Data-Min"))).Td(_dataMin.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();

        if(0 != _bitFlags)
        {
          html.Tr().Td(HtmlUtility.Bold("Flags")).Td(EnumerationUtility.GetBitFlagsString<Flags>((long)_bitFlags, false, true)).TrEnd();
        }

        // Observation statistics are shown only after something has been counted, because _max and
        // _min mean nothing before that.
        if(0 < _counter)
        {
          html.Tr().Td(HtmlUtility.Bold("Counter")).Td(_counter.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
          html.Tr().Td(HtmlUtility.Bold("Average")).Td(Average.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
          html.Tr().Td(HtmlUtility.Bold((string)"Max")).Td(_max.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
          html.Tr().Td(HtmlUtility.Bold((string)"Min")).Td(_min.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
        }

        html.TableEnd().TdEnd();

        for(int ii = 0; ii < count; ii++)
        {
          html.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, list[ii]));
        }

        html.TrEnd();
      }

      return (html.ToString());
    } // GetMonitorContent

    public int CompareTo(object obj)
    {
      var other = obj as HistogramData;
      // Objects that are not HistogramData, null included, compare as smaller than this one.
      if(null == other)
        return 1;
      return (CompareTo(other));
    } // CompareTo

    public int CompareTo(HistogramData other)
    {
      // Ordering uses the mean only, so histograms with different layouts or counts can compare as
      // equal.
      return (Average.CompareTo(other.Average));
    } // CompareTo

    public override bool Equals(object obj)
    {
      var that = obj as HistogramData;
      return ((null != that) && Equals(that));
    } // Equals

    public bool Equals(HistogramData other)
    {
      // The scalar summary is compared first, and the item comparison below runs only when it
      // already matches. The bucket layout is compared only through the items, and building both
      // sides' ListData snapshots is a side effect.
      var equal = ((CountData.Equals(other.CountData)) &&
                   (_counter.Equals(other._counter)) &&
                   (_max.Equals(other._max)) &&
                   (_min.Equals(other._min)) &&
                   (_total.Equals(other._total)) &&
                   (_stutteredLogarithmicHistogramBase10Multiple.Equals(other._stutteredLogarithmicHistogramBase10Multiple)));

      var listThis = ListData;
      var listThat = other.ListData;
      var count = CountData;
      var ii = 0;
      if(equal && 0 < count)
      {
        for(ii = 0; ii < count; ii++)
        {
          equal = listThis[ii].Equals(listThat[ii]);
          if(false == equal)
            break;
        }
      }

      return (equal);
    } // Equals

    public bool Equals(IAdditionalTimeIntervalMetric other)
    {
      return ((other is HistogramData) && Equals((HistogramData)other));
    } // Equals

    public override int GetHashCode()
    {
      return (base.GetHashCode());
    } // GetHashCode

    #region IJsonReaderWriter

    public override void Write(BinaryWriter writer)
    {
      // Each version branch must write its fields in the same order in which Read reads them.
      base.Write(writer);

      // From version 3: a flag byte and DataMax, then DataMin from 4, then counter, total, max and
      // min from 5, then the base-10 multiple from 7 for stuttered layouts only. Version 2 instead
      // writes two bools around DataMax.
      var version = Version;
      if(version > 1)
      {
        if(version > 2)
        {
          // Write unsigned byte.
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
                {
                  writer.Write(_stutteredLogarithmicHistogramBase10Multiple);
                }
              }
            }
          }
        }
        else
        {
          // V1 of VersionedMeasurement.
          writer.Write(_allowExtraIntervalBeyondMax);
          writer.Write(_dataMax);
          writer.Write(_isLogarithmic);
        }

        writer.Write(_intervals);
        // Read skips this field under the same conditions and leaves IntervalSize at 0.
        if(!_isLogarithmic)
        {
          if(version < 7 || !_isStutteredLogarithmic)
          {
            writer.Write(_intervalSize);
          }
        }

        // Every slot's count is written, including the zero and overflow slots. Read knows how
        // many counts to expect only by rebuilding the same layout.
        var count = _listIntervalCount.Length;
        for(int ii = 0; ii < count; ii++)
        {
          writer.WriteCounter(_listIntervalCount[ii]);
        }
      }
      else
      {
        // Version one or lower writes the item list instead of the arrays.
        writer.WriteCollection1<HistogramDataItem>(_listData);
      }

      writer.WriteEndOfRecord();
    } // Writer

    public void Write(out JsonObject writer)
    {
      // Elements are the version, the item list, then the version-dependent scalars counted by
      // JsonSize; bucket bounds travel only inside the items.
      var list = new List<JsonObject>(this.JsonSize);
      list.Add(new JsonObject((long)Version));

      // Builds the snapshot list if it is absent, so the output shows the counts as they were at
      // the first ListData access.
      var idResponses = ListData;
      list.Add(JsonObject.ConvertListToJsonObject(idResponses));

      var version = Version;
      if(version > 4)
      {
        list.Add(new JsonObject(_counter));
        list.Add(new JsonObject(_total));
        list.Add(new JsonObject(_max));
        list.Add(new JsonObject(_min));

        if(version > 6)
        {
          // Written for every version 7 object, whereas the binary writer stores it only for
          // stuttered layouts.
          list.Add(new JsonObject((long)_stutteredLogarithmicHistogramBase10Multiple));
        }
      }

      writer = new JsonObject(list);
    }

    /// <summary>
    /// Read contents of current record and position reader to the beginning of the next.
    /// </summary>
    /// <param name="reader"></param>
    public override void Read(BinaryReader reader)
    {
      base.Read(reader);

      var version = Version;
      // Resetting first gives fields that older versions lack defined values; assigning BitFlags 0
      // also clears the cached bools.
      BitFlags = 0;
      _dataMax = 0;
      _dataMin = 0;
      _intervals = 0;
      _intervalSize = 0;
      _stutteredLogarithmicHistogramBase10Multiple = 1;

      if(version > 1)
      {
        if(version > 2)
        {
          // Read unsigned byte.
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
                if(IsStutteredLogarithmic)
                {
                  // Only stuttered layouts carry the multiple, mirroring Write; all other layouts
                  // keep 1.
                  _stutteredLogarithmicHistogramBase10Multiple = reader.ReadByte();
                }
              }
            }
          }
        }
        else
        {
          // V1 of VersionedMeasurement.
          AllowExtraIntervalBeyondMax = reader.ReadBoolean();
          _dataMax = reader.ReadDouble();
          IsLogarithmic = reader.ReadBoolean();
        }

        _intervals = reader.ReadUInt16();
        if(!_isLogarithmic)
        {
          if(version < 7 || !_isStutteredLogarithmic)
          {
            _intervalSize = reader.ReadInt32();
          }
        }

        // When the stored IntervalSize is 0, the MaxIntervals clamp is skipped, so the slot count
        // follows the stored Intervals directly. With a positive size, the count is recomputed
        // from DataMin, DataMax and IntervalSize.
        Initialize(_intervalSize==0);

        var count = _listIntervalCount.Length;
        for(int ii = 0; ii < count; ii++)
        {
          _listIntervalCount[ii] = reader.ReadCounter();
        }
      }
      else
      {
        // Version one or lower reads the item list.
        reader.ReadList1<HistogramDataItem>(ref _listData);
      }

      reader.ReadEndOfRecord();
    } // Read

    public void Read(JsonObject reader)
    {
      // The version must be read before the expected length is known, so the array is checked
      // twice, the second time against JsonSize for that version.
      reader.ValidateArray(2);
      var list = reader.ArrayObject;
      var index = 0;
      Version = (byte)list[index++].IntegerObject;

      reader.ValidateArray(JsonSize);
      JsonObject.ConvertJsonObjectToList(list[index++], ref _listData);
      // Counts are rebuilt from the items but _listIntervalMax is not; InitializeConditionally
      // rebuilds the arrays when that array is missing.
      _listIntervalCount = new long[_listData.Count];
      for(int ii = 0; ii < _listData.Count; ii++)
      {
        _listIntervalCount[ii] = (long)_listData[ii].Count;
      }

      var version = Version;
      _counter = 0;
      _total = 0;
      _stutteredLogarithmicHistogramBase10Multiple = 1;

      if(version > 4)
      {
          _counter = list[index++].IntegerObject;
          _total = list[index++].FloatObject;
          _max = list[index++].FloatObject;
          _min = list[index++].FloatObject;
          // Assigned through the property, so the value goes through
          // StutteredLogarithmicHistogramBase10MultipleLimits.
          if (version > 6)
              StutteredLogarithmicHistogramBase10Multiple = (byte)list[index++].IntegerObject;
      }
    }

    #endregion IJsonReaderWriter

    #region IRandomize

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Fills the object with test data for a randomly chosen version. Every field is reset first,
      // so values from an earlier call do not survive into a version that does not carry them.
      Version = parameters.RandomByte(RandomizeVersion);
      var version = Version;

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
      _stutteredLogarithmicHistogramBase10Multiple = 1;
      _total = 0;

      if(version > 1)
      {
        BitFlags = (Flags)parameters.RandomByte(RandomizeBitFlags);
        // Versions below 3 store only the overflow and logarithmic bools, not a flag byte, so the
        // stuttered and zero-slot options would not survive a round trip and are cleared.
        if(version < 3 && IsStutteredLogarithmic)
        {
          IsStutteredLogarithmic = false;
        }
        if(version < 3 && AllowZeroInterval)
        {
          AllowZeroInterval = false;
        }

        _dataMax = Math.Round(parameters.RandomDouble(RandomizeDataMax));
        // Linear layouts get a random width and logarithmic ones a random bucket count, the input
        // by which each layout is sized.
        if(!IsLogarithmicAny)
        {
          _intervalSize = parameters.RandomInt(RandomizeIntervalSize);
        }
        else
        {
          _intervals = parameters.RandomUShort(RandomizeIntervals);
        }
        if(version > 3)
        {
          _dataMin = Math.Round(parameters.RandomDouble(RandomizeDataMin));

          // Only version 7 and later store the multiple, and only for stuttered layouts.
          if(IsStutteredLogarithmic && version > 6)
          {
            StutteredLogarithmicHistogramBase10Multiple = parameters.RandomByte(RandomizeStutteredHistogramBase10Multiple);
          }
        }

        Initialize(_intervals, _intervalSize, _dataMax, _dataMin, _bitFlags, _stutteredLogarithmicHistogramBase10Multiple);

        var count = _listIntervalCount.Length;
        var ii = 0;
        for(; ii < count; ii++)
        {
          _listIntervalCount[ii] = parameters.RandomLong(RandomizeCount);
        }

        if(version > 4)
        {
          // Counter and total are derived from the random counts and the slot bounds, so Average
          // matches the buckets; max and min are drawn independently.
          for(ii = 0; ii < count; ii++)
          {
            _counter += _listIntervalCount[ii];
            _total += _listIntervalCount[ii] * _listIntervalMax[ii];
          }
          _counter = Math.Abs(_counter);
          _max = parameters.RandomDouble(RandomizeMax);
          _min = parameters.RandomDouble(RandomizeMin);
        }
      }
      else
      {
        // Version one or lower gets a random item list instead.
        RandomizeUtility.RandomizeList(ref _listData, parameters, parameters.RandomInt(RandomizeCountData), true);
      }
    } // Randomize

    #endregion IRandomize

    public double? GetPercentileNullable(double percentile)
    {
      // 90th Method
      double? value = null;
      // Walks the running count until it reaches the 1-based rank built from the percentile, and
      // returns that bucket's upper bound, so results snap to bounds. Example: counts 2, 3, 5 with
      // bounds 10, 20, 30 and rank 6 give running totals 2, 5, 10, which pick 30.
      if(0 >= _counter)
        return value;

      var count = _listIntervalCount.Length;
      long previousSum = 0;
      long index = 1 + MathUtility.GetPercentileIndexLong(percentile, _counter);
      for(int ii = 0; ii < count; ii++)
      {
        previousSum += _listIntervalCount[ii];
        if(previousSum >= index)
        {
          // The overflow slot's stored bound is 0, so a rank that lands there reports the last
          // regular bound instead.
          if(false == AllowExtraIntervalBeyondMax || ii < (count - 1))
          {
            value = _listIntervalMax[ii];
          }
          else
          {
            value = _listIntervalMax[count - 2];
          }
          break;
        }
      }

      // Stays null when the rank is never reached.
      return (value);
    } // GetPercentileNullable

    public double GetValue(int index)
    {
      // Same running-count walk as GetPercentileNullable, with the rank given directly and no
      // overflow handling. An index of 0 or less picks the first slot; an index above the total
      // gives 0.
      double value = 0;
      var count = _listIntervalCount.Length;
      long previousSum = 0;
      for(int ii = 0; ii < count; ii++)
      {
        previousSum += _listIntervalCount[ii];
        if(previousSum >= index)
        {
          value = _listIntervalMax[ii];
          break;
        }
      }

      return (value);
    }

    public void Sort()
    {
    }

    public void Update(bool updateGeometricStandardDeviation)
    {
      // Refreshes the cached median, standard deviation and geometric mean, which the nullable
      // properties return.
      UpdateMedian();
      UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation);
    }

    public void UpdateMedian()
    {
      _median = null;

      var count = _listIntervalCount.Length;
      long sum = 0;
      if(0 < _counter)
      {
        long lowerIndex;
        long upperIndex;

        // An even count averages the bounds that hold ranks n/2 and n/2+1; an odd count uses rank
        // (n+1)/2 for both. Example: counts 2, 2 with bounds 10, 20 and n 4: rank 2 falls in the
        // first bucket (10), rank 3 in the second (20), so the median is 15.
        if(_counter % 2 == 0)
        {
          lowerIndex = _counter / 2;
          upperIndex = lowerIndex + 1;
        }
        else
        {
          lowerIndex = upperIndex = (_counter - 1) / 2 + 1;
        }

        for(int ii = 0; ii < count; ii++)
        {
          sum += _listIntervalCount[ii];

          if((sum >= lowerIndex) && (null == _median))
          {
            _median = _listIntervalMax[ii];

            // With an odd count both ranks are equal, so the first bound found is the result.
            if(lowerIndex == upperIndex)
              break;
          }

          if((sum >= upperIndex) && (null != _median))
          {
            _median = (_median.Value + _listIntervalMax[ii]) / 2;
            break;
          }
        }
      }
    }

    public void UpdateStandardDeviation()
    {
      // Population standard deviation, with each observation placed at its bucket's upper bound
      // and measured around Average, which uses the exact total rather than the bounds.
      _standardDeviation = null;
      if(0 < _counter)
      {
        var count = _listIntervalCount.Length;
        var average = (double)Average;
        double sumDeviation = 0;

        if(1 < count)
        {
          for(int ii = 0; ii < count; ii++)
          {
            var countTotal = _listIntervalCount[ii];
            if(0 < countTotal)
            {
              sumDeviation += countTotal * Math.Pow((double)_listIntervalMax[ii] - average, 2);
            }
          }

          sumDeviation = sumDeviation / _counter;
          _standardDeviation = Math.Sqrt(sumDeviation);
        }
        else
        {
          // A single slot carries no spread information, so the deviation is 0.
          _standardDeviation = 0;
          return;
        }
      }
    } // UpdateStandardDeviation

    /// <summary>
    /// Conflates two methods before measurement editing.
    /// </summary>
    /// <param name="updateGeometricStandardDeviation"></param>
    public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
    {
      // Adds to the standard deviation a geometric mean, exp of the count-weighted mean of ln
      // bound, over slots with positive bounds. The zero slot and the overflow slot, whose bounds
      // are 0, are left out.
      _geometricStandardDeviation = null;
      if(0 < _counter)
      {
        var count = _listIntervalCount.Length;
        long countTotalTotal = 0;
        var average = (double)Average;
        double sumDeviation = 0;
        double sumLogarithm = 0;


        if(1 < count)
        {
          for(int ii = 0; ii < count; ii++)
          {
            var countTotal = _listIntervalCount[ii];
            if(0 < countTotal)
            {
              var value = (double)_listIntervalMax[ii];
              sumDeviation += countTotal * Math.Pow(value - average, 2);

              if(value > 0)
              {
                sumLogarithm += countTotal * Math.Log(value);
                countTotalTotal += countTotal;
              }
            }
          }

          sumDeviation = sumDeviation / _counter;
          _standardDeviation = Math.Sqrt(sumDeviation);

          if(0 < countTotalTotal)
          {
            var sumLogarithmAverage = sumLogarithm / countTotalTotal;
            _geometricMean = Math.Exp(sumLogarithmAverage);

            // The geometric standard deviation is exp of the root-mean-square deviation of ln
            // bound from that mean, over the same slots. Example: bounds 10 and 1000 with one
            // count each give a geometric mean of 100 and a factor of 10.
            if(updateGeometricStandardDeviation)
            {
              sumLogarithm = 0;
              for(int ii = 0; ii < count; ii++)
              {
                var countTotal = _listIntervalCount[ii];
                if(0 < countTotal)
                {
                  var value = (double)_listIntervalMax[ii];
                  if(value > 0)
                    sumLogarithm += countTotal * Math.Pow((Math.Log(value) - sumLogarithmAverage), 2);
                }
              }

              _geometricStandardDeviation = Math.Exp(Math.Sqrt(sumLogarithm / countTotalTotal));
            }
          }
        }
        else
        {
          // With a single slot the geometric mean falls back to the arithmetic average.
          _geometricMean = Average;
          _standardDeviation = 0;
          return;
        }
      }
      else
      {
        // An empty histogram clears both cached values.
        _standardDeviation = null;
        _geometricMean = null;
      }
    } // UpdateStandardDeviationAndGeometricMean

    /// <summary>
    /// Conflates two methods before measurement editing.
    /// </summary>
    /// <param name="updateGeometricStandardDeviation"></param>
    public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
    {
      // Same geometric calculation as UpdateStandardDeviationAndGeometricMean, without touching
      // the standard deviation.
      _geometricStandardDeviation = null;
      if(0 < _counter)
      {
        var count = _listIntervalCount.Length;
        long countTotalTotal = 0;
        double sumLogarithm = 0;

        if(1 < count)
        {
          for(int ii = 0; ii < count; ii++)
          {
            var countTotal = _listIntervalCount[ii];
            if(0 < countTotal)
            {
              var value = (double)_listIntervalMax[ii];

              if(value > 0)
              {
                sumLogarithm += countTotal * Math.Log(value);
                countTotalTotal += countTotal;
              }
            }
          }

          if(0 < countTotalTotal)
          {
            var sumLogarithmAverage = sumLogarithm / countTotalTotal;
            _geometricMean = Math.Exp(sumLogarithmAverage);

            if(updateGeometricStandardDeviation)
            {
              sumLogarithm = 0;
              for(int ii = 0; ii < count; ii++)
              {
                var countTotal = _listIntervalCount[ii];
                if(0 < countTotal)
                {
                  var value = (double)_listIntervalMax[ii];
                  if(value > 0)
                    sumLogarithm += countTotal * Math.Pow((Math.Log(value) - sumLogarithmAverage), 2);
                }
              }

              _geometricStandardDeviation = Math.Exp(Math.Sqrt(sumLogarithm / countTotalTotal));
            }
          }
        }
        else
        {
          _geometricMean = Average;
          return;
        }
      }
      else
      {
        _geometricMean = null;
      }
    } // UpdateGeometricMean

    public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useHistogramMinOfZero, bool useIntervalsForPercentiles)
    {
      var data = this;
      // Returns this instance when the request matches the current layout. A non-positive
      // intervals or intervalSize counts as a match, and dataMax and dataMin are compared with the
      // observed Max and Min. Otherwise the full overload rebuilds, keeping this histogram's
      // overflow and stuttered settings.
      if((0>=intervals||intervals == _intervals) &&
          (isLogarithmic == _isLogarithmic) &&
          (isLogarithmic || (0 >= intervalSize || intervalSize == _intervalSize)) &&
          ((!dataMax.HasValue || dataMax == _max) &&
            (!dataMin.HasValue || dataMin == _min) &&
            (useHistogramMinOfZero == _allowZeroInterval)))
      {
        return data;
      }

      data = GenerateHistogram(intervals, isLogarithmic, intervalSize, dataMax, dataMin, useHistogramMinOfZero, _allowExtraIntervalBeyondMax, useIntervalsForPercentiles, _isStutteredLogarithmic, _stutteredLogarithmicHistogramBase10Multiple);

      return data;
    } // GenerateHistogram

    /// <summary>
    /// For use in combining two histograms of differing configurations, and for
    /// generating a histogram with the uniform settings for real-time bounds.
    /// </summary>
    /// <param name="intervals"></param>
    /// <param name="isLogarithmic"></param>
    /// <param name="intervalSize"></param>
    /// <param name="dataMax"></param>
    /// <param name="dataMin"></param>
    /// <param name="useMinOfZero">Currently used for Aggregation6Minute.cs, though more sensitive to bucket definitions.</param>
    /// <param name="allowExtraIntervalBeyondMax"></param>
    /// <param name="useIntervalsForPercentiles"></param>
    /// <param name="isStutteredLogarithmic"></param>
    /// <param name="stutteredHistogramBase10Multiple"></param>
    /// <returns></returns>
    public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
    {
      // Without bucket arrays there is nothing to redistribute, so the object is returned as it
      // is.
      if(null == _listIntervalCount || null == _listIntervalMax)
        return this;

      var countData = CountData;
      // Index of the last regular bucket; its bound is the highest value the source can place
      // exactly.
      var indexMaximum = (_allowExtraIntervalBeyondMax ? countData - 2 : countData - 1);
      var dataMaxEstimated = _listIntervalMax[indexMaximum];

      // Set _max if given parameter is less than the data.
      if(dataMax != null)
      {
        // A requested maximum that is not positive, or that lies above the source's last bound
        // while the source has an overflow slot, is dropped in favour of that bound.
        if((dataMax <= 0) || (_allowExtraIntervalBeyondMax && (dataMax > dataMaxEstimated)))
        {
          dataMax = null;
        }
      }
      var dataMaxUse = (dataMax == null ? dataMaxEstimated : (double)dataMax);
      // Without a requested minimum, the target starts at 0 when it gets a zero slot, otherwise at
      // the observed minimum.
      var dataMinUse = (dataMin == null ? (useMinOfZero ? 0 : _min) : (double)dataMin);

      // Set _max if interval data requires it.
      if(_allowExtraIntervalBeyondMax && (false == allowExtraIntervalBeyondMax) && (_max > dataMaxUse))
      {
        // Observations already beyond the target's top need an overflow slot to land in.
        allowExtraIntervalBeyondMax = true;
      }

      // Reset _min if given parameter is less than the data.
      if(dataMin == null && dataMinUse > dataMaxUse)
      {
        dataMinUse = 0;
      }

      if(0 >= intervals && 0 < _intervals)
      {
        // A non-positive intervals falls back to the source's count, and the width is raised to at
        // least the source's width.
        intervals = _intervals;
      }

      if(intervalSize < _intervalSize)
      {
        intervalSize = _intervalSize;
      }

      if(0 < intervalSize)
      {
        // Aligns the range to the width. Example: width 100 turns max 1234 into 1300 and min 57
        // into 0.
        var remainder = (int)Math.Round(dataMaxUse, 0) % intervalSize;
        if(0 < remainder)
        {
          dataMaxUse = dataMaxUse - remainder + intervalSize;
        }

        remainder = (int)Math.Round(dataMinUse, 0) % intervalSize;
        if(0 < remainder)
        {
          dataMinUse = dataMinUse - remainder;
        }
      }

      if(false == allowExtraIntervalBeyondMax && dataMax != null && dataMax < _max)
      {
        allowExtraIntervalBeyondMax = true;
      }

      HistogramData histogramConformed = new HistogramData(intervals, isLogarithmic, intervalSize, dataMaxUse, dataMinUse,
        allowExtraIntervalBeyondMax, useMinOfZero, isStutteredLogarithmic, null, stutteredHistogramBase10Multiple);

      long interval;

      // Each source bucket is replayed as one batch at its upper bound, so all of its observations
      // move together into whichever target bucket holds that bound.
      for(int index = 0; index <= indexMaximum; index++)
      {
        interval = _listIntervalCount[index];
        if(interval > 0)
        {
          histogramConformed.AddOptimizedCounterOnly(_listIntervalMax[index], interval);
        }
      }

      if(_allowExtraIntervalBeyondMax)
      {
        // Overflow counts are copied as one block into the target's last slot.
        histogramConformed._index = histogramConformed._listIntervalCount.Length - 1;
        histogramConformed.IncrementCounterOnly(_listIntervalCount[countData-1]);
      }

      // Counter-only adds leave min, max and total untouched, so the source's exact values are
      // copied across.
      histogramConformed.SetMinMaxTotal(_min, _max, _total);

      return (histogramConformed);
    } // GenerateHistogram

    public ApdexData GenerateApdex(float threshold, float frustrationRatio)
    {
      // Passes each non-empty bucket's upper bound and count, capped at int.MaxValue, to
      // ApdexData.CheckTolerance, then calls GenerateScore.
      var apdexData = new ApdexData(threshold, frustrationRatio);
      {
        var count = _listIntervalCount.Length;
        int length;
        double valueMax;

        for(int ii = 0; ii < count; ii++)
        {
          length = (int)Math.Min((long)int.MaxValue, _listIntervalCount[ii]);
          if(0 < length)
          {
            valueMax = _listIntervalMax[ii];
            apdexData.CheckTolerance(valueMax, length);
          }
        }
      }

      apdexData.GenerateScore();

      return (apdexData);
    } // GenerateApdex

    /// <summary>
    /// Set all members to zero, but keep format.
    /// </summary>
    public void Clear()
    {
      // Keeps the layout and bounds. _max and _min stay, but the next IncrementCount replaces them
      // because _counter is 0. The cached median and deviations are not reset, and _index serves
      // as the loop cursor, ending equal to the slot count.
      var count = CountData;
      _index = 0;
      _counter = 0;
      _total = 0;
      _jsonTmp = null;

      if(Version > 1)
      {
        while(_index < count)
        {
          _listIntervalCount[_index] = 0;
          _index++;
        }
      }
      else
      {
        while(_index < count)
        {
          _listData[_index].Count = 0;
          _index++;
        }
      }
    } // Clear

    /// <summary>
    /// Add an observation to the list.
    /// </summary>
    /// <param name="value"></param>
    public void Add(double value, long incr = 1)
    {
      // Non-positive increments are ignored.
      if(0 >= incr)
        return;

      var count = CountData;
      _index = 0;

      if(Version > 1)
      {
        // Scans the regular buckets for the first bound not below the value. Values beyond them go
        // to the overflow slot if there is one and are otherwise not counted. Example: with bounds
        // 10, 20, 30 and no overflow, 15 goes to the bucket bounded by 20 and 35 is dropped.
        var countIntervals = count;
        if(_allowExtraIntervalBeyondMax)
          countIntervals--;

        while(_index < countIntervals)
        {
          if(value <= _listIntervalMax[_index])
          {
            IncrementCount(value, incr);
            break;
          }

          _index++;
        }

        if((_index == countIntervals) && _allowExtraIntervalBeyondMax)
        {
          IncrementCount(value, incr);
        }
      }
      else
      {
        // Version one or lower: each item decides whether the value belongs to it.
        while(_index < count)
        {
          if(_listData[_index].Add(value))
            break;

          _index++;
        }
      }
    } // Add

    /// <summary>
    /// Remove an observation from the list.
    /// </summary>
    /// <param name="value"></param>
    public void Subtract(double value, long decr = 1)
    {
      // Reverse of Add, using the same search; DecrementCount leaves min and max as they are.
      if(0 >= decr)
        return;

      var count = CountData;
      _index = 0;

      if(Version > 1)
      {
        var countIntervals = count;
        if(_allowExtraIntervalBeyondMax)
          countIntervals--;

        while(_index < countIntervals)
        {
          if(value <= _listIntervalMax[_index])
          {
            DecrementCount(value, decr);
            break;
          }

          _index++;
        }

        if((_index == countIntervals) && _allowExtraIntervalBeyondMax)
        {
          DecrementCount(value, decr);
        }
      }
      else
      {
        while(_index < count)
        {
          if(_listData[_index].Subtract(value))
            break;

          _index++;
        }
      }
    } // Subtract

    /// <summary>
    /// Add an observation to the list.
    /// </summary>
    /// <param name="value"></param>
    internal void AddCounterOnly(double value, long incr = 1)
    {
      // Same search as Add, but only the slot count and _counter change. Callers set min, max and
      // total themselves, as GenerateHistogram does through SetMinMaxTotal.
      if(0 >= incr)
        return;

      var count = CountData;
      _index = 0;

      if(Version > 1)
      {
        var countIntervals = count;
        if(_allowExtraIntervalBeyondMax)
          countIntervals--;

        while(_index < countIntervals)
        {
          if(value <= _listIntervalMax[_index])
          {
            IncrementCounterOnly(incr);
            break;
          }

          _index++;
        }

        if((_index == countIntervals) && _allowExtraIntervalBeyondMax)
        {
          IncrementCounterOnly(incr);
        }
      }
      else
      {
        while(_index < count)
        {
          if(_listData[_index].Add(value))
            break;

          _index++;
        }
      }
    } // Add

    public void AddOptimized(double value, long incr = 1)
    {
      // Finds the slot by arithmetic instead of a scan when the layout is linear with a positive
      // width. Logarithmic and zero-width layouts fall back to Add, and stuttered ones go to
      // AddOptimizedStutteredLogarithmic.
      if(0 >= incr)
        return;

      if(false == IsLogarithmicAny)
      {
        if(value <= _dataMax)
        {
          if(0 < IntervalSizeToUse)
          {
            if(value > _dataMin)
            {
              // Computes ceil((value - DataMin) / width) - 1, shifted by one for the zero slot and
              // capped at the last regular bucket. Example: DataMin 0, width 10, no zero slot: 25
              // gives ceil(2.5) - 1 = 2, the bucket bounded by 30; exactly 10 gives 0, matching
              // Add's inclusive bounds.
              _index = Math.Min((int)(Math.Ceiling(((value - _dataMin) / IntervalSizeToUse)) - 1) + (_allowZeroInterval ? 1 : 0), _listIntervalCount.Length - (_allowExtraIntervalBeyondMax ? 2 : 1));
            }
            else if(_allowZeroInterval && value > 0)
            {
              // Values at or below DataMin go to the first regular bucket when a zero slot exists
              // and they are positive, and otherwise to slot 0.
              _index = 1;
            }
            else
            {
              _index = 0;
            }

            IncrementCount(value, incr);
          }
          else
          {
            Add(value, incr);
          }
        }
        else if(_allowExtraIntervalBeyondMax)
        {
          // Values above DataMax go to the overflow slot; without one they are dropped.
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
    } // AddOptimized

    public void SubtractOptimized(double value, long decr = 1)
    {
      // Mirror of AddOptimized for removals, using DecrementCount.
      if(0 >= decr)
        return;

      if(false == IsLogarithmicAny)
      {
        if(value <= _dataMax)
        {
          if(value > _dataMin)
          {
            _index = Math.Min((int)(Math.Ceiling(((value - _dataMin) / IntervalSizeToUse)) - 1) + (_allowZeroInterval ? 1 : 0), _listIntervalCount.Length - (_allowExtraIntervalBeyondMax ? 2 : 1));
          }
          else if(_allowZeroInterval && value > 0)
          {
            _index = 1;
          }
          else
          {
            _index = 0;
          }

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
    } // SubtractOptimized

    public void AddOptimizedStutteredLogarithmic(double value, long incr = 1)
    {
      if(0 >= incr)
        return;

      // Values above DataMax go to the overflow slot or are dropped. Values at or below 0 go to
      // slot 0, and values in (0, 1] go to the bucket bounded by 1, which is slot 1 with a zero
      // slot and slot 0 without. Larger values use the computed index.
      if(value > _dataMax)
      {
        if(_allowExtraIntervalBeyondMax)
        {
          _index = _listIntervalCount.Length - 1;
          IncrementCount(value, incr);
        }
        return;
      }
      else if(value <= 0)
      {
        _index = 0;
      }
      else if(value <= 1)
      {
        _index = _allowZeroInterval ? 1 : 0;
      }
      else
      {
        _index = GetStutteredLogarithmicIndexFromValue(value, _stutteredLogarithmicHistogramBase10Multiple,_allowZeroInterval);
      }
      IncrementCount(value, incr);
    }

    public void SubtractOptimizedStutteredLogarithmic(double value, long decr = 1)
    {
      // Mirror of AddOptimizedStutteredLogarithmic for removals.
      if(0 >= decr)
        return;

      if(value > _dataMax)
      {
        if(_allowExtraIntervalBeyondMax)
        {
          _index = _listIntervalCount.Length - 1;
          DecrementCount(value, decr);
        }
        return;
      }
      else if(value <= 0)
      {
        _index = 0;
      }
      else if(value <= 1)
      {
        _index = _allowZeroInterval ? 1 : 0;
      }
      else
      {
        _index = GetStutteredLogarithmicIndexFromValue(value, _stutteredLogarithmicHistogramBase10Multiple,_allowZeroInterval);
      }
      DecrementCount(value, decr);
    }

    public void AddOptimizedStutteredLogarithmicForTimeInterval(double value, long incr = 1)
    {
      // Same routing as AddOptimizedStutteredLogarithmic, but positive values read the precomputed
      // table after rounding up, so 2.3 uses the entry for 3. The table assumes multiple 1 with a
      // zero slot, as built by GenerateStutteredLogarithmicHistogramForTimeInterval.
      if(null == StutteredLogarithmicLookupArrayForTimeInterval)
      {
        throw (new IndexOutOfRangeException());
      }

      if(0 >= incr)
        return;

      if(value > _dataMax)
      {
        if(_allowExtraIntervalBeyondMax)
        {
          _index = _listIntervalCount.Length - 1;
          IncrementCount(value, incr);
        }
        return;
      }
      else if(value <= 0)
      {
        _index = 0;
      }
      else
      {
        // Only values up to DataMax reach this line; with the default layout DataMax is
        // 10,000,000, the table's last entry.
        _index = StutteredLogarithmicLookupArrayForTimeInterval[(int)Math.Ceiling(value)];
      }
      IncrementCount(value, incr);
    }

    public void AddOptimizedCounterOnly(double value, long incr = 1)
    {
      // Counter-only counterpart of AddOptimized, used when whole buckets are replayed;
      // logarithmic layouts, stuttered ones included, go through the scan in AddCounterOnly.
      if(0 >= incr)
        return;

      if(false == IsLogarithmicAny)
      {
        if(value <= _dataMax)
        {
          if(value > _dataMin)
          {
            // Divides by the step size in use, so this path needs a positive step.
            _index = Math.Min((int)(Math.Ceiling(((value - _dataMin) / IntervalSizeToUse)) - 1) + (_allowZeroInterval ? 1 : 0), _listIntervalCount.Length - (_allowExtraIntervalBeyondMax ? 2 : 1));
          }
          else if(_allowZeroInterval && value > 0)
          {
            _index = 1;
          }
          else
          {
            _index = 0;
          }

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
    } // AddOptimizedCounterOnly

    /// <summary>
    /// Search for first bin with a value greater than or equal.  If not at edge, increments by one and return true.  If
    /// at edge, increment to the value of <paramref name="countRemaining"/> and return false.  If corresponding to
    /// ListData not ListCount, assumes ListIntervalMax sorted in increasing order.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="index"></param>
    /// <param name="countRemaining">For use with logarithmic histograms where interval max decreasess from interval min to zero.</param>
    /// <returns></returns>
    public bool Add(double value, ref int index, int countRemaining, long incr = 1)
    {
      // Sequential fill for ascending values: the caller keeps index between calls, so each search
      // resumes where the last one stopped. Returns false once the last bucket has been reached.
      if(0 >= incr)
        return (false);

      var ret = true;
      var count = CountData;

      if(Version > 1)
      {
        var countIntervals = count;
        if(_allowExtraIntervalBeyondMax)
          countIntervals--;

        while(index < countIntervals)
        {
          if(value <= _listIntervalMax[index])
          {
            _index = index;
            IncrementCounterOnly(incr);
            // Without an overflow slot, reaching the last regular bucket also absorbs the
            // countRemaining values still to come.
            if(!_allowExtraIntervalBeyondMax && (_index == (countIntervals - 1)))
            {
              if(0 < countRemaining)
              {
                IncrementCounterOnly(countRemaining);
              }
              ret = false;
            }
            break;
          }
          index++;
        }

        // With an overflow slot, a value past every regular bucket adds one plus countRemaining
        // there, whatever incr is.
        if(_allowExtraIntervalBeyondMax && (index == countIntervals))
        {
          _index = index;
          IncrementCounterOnly(++countRemaining);
          ret = false;
        }
      }
      else
      {
        // Version one or lower performs the same resumable walk over the items.
        while(index < count)
        {
          if(_listData[index].Add(value))
          {
            if(index == (count - 1))
            {
              if(0 < countRemaining)
              {
                _listData[count - 1].IncrementCount(countRemaining);
              }
              ret = false;
            }
            break;
          }
          index++;
        }
      }

      return (ret);
    } // Add


    /// <summary>
    /// Increment counter given index set in call prior to IncrementCount.
    /// </summary>
    private void IncrementCount(double value, long incr)
    {
      if(0 >= incr)
        return;

      _listIntervalCount[_index] += incr;
      // The first observation after construction or Clear sets min and max outright instead of
      // comparing them with stale values.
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

    private void DecrementCount(double value, long decr)
    {
      // Does nothing on an empty histogram.
      if(decr <= 0 || _counter <= 0)
        return;

      // The decrement is capped at the total count, not at this slot's count.
      if(decr >= _counter)
      {
        decr = _counter;
      }
      _counter -= decr;
      _listIntervalCount[_index] -= decr;
      _total -= value * decr;
    }

    /// <summary>
    /// Use incremement to optimize conversion to cumulative distribution.
    /// </summary>
    internal void IncrementCounterOnly(long counter)
    {
      // No sign check is made; min, max and total are not touched.
      _listIntervalCount[_index] += counter;
      _counter += counter;
    } // IncrementCounterOnly

    public void IncrementCounter(long incr = 1)
    {
    } // IncrementCounter

    public void DecrementCounter()
    {
    } // DecrementCount

    /// <summary>
    /// Used by Repository.GetMinuteAggregation.
    /// </summary>
    /// <param name="measurement"></param>
    public void Aggregate(IMeasurement measurement)
    {
      var histogram = measurement as HistogramData;
      if(null != histogram)
      {
        // The Merge result is ignored, so a histogram with a different slot count adds nothing.
        Merge(histogram);
      }
      else
      {
        var index = measurement as IThinMedianMeasurement;
        if(null != index)
        {
          // Other IThinMedianMeasurement values are replayed one at a time through GetValue with
          // indices 0 to Counter - 1, capped at int.MaxValue, each going through AddOptimized.
          var count = (int)Math.Min((long)int.MaxValue, index.Counter);
          for(int ii = 0; ii < count; ii++)
          {
            Aggregate(index.GetValue(ii));
          }
        }
      }
    } // Aggregate

    public void AggregateLight(IMeasurement measurement)
    {
      Aggregate(measurement);
    } // AggregateLight

    public void Aggregate(double value)
    {
      AddOptimized(value);
    } // Aggregate

    /// <summary>
    /// Used by RepositoryPerformance.GetMinuteMetric.
    /// </summary>
    /// <param name="value"></param>
    public void Aggregate(long value)
    {
      AddOptimized(value);
    } // Aggregate

    public void InitializeConditionally()
    {
      // When only the item list is present, as after Read(JsonObject) on a fresh object, rebuilds
      // the bucket arrays from the current layout fields and copies the item counts in.
      if((null != _listData) && (null == _listIntervalCount || null == _listIntervalMax))
      {
        Initialize();
        var count = _listData?.Count ?? 0;
        for(int ii = 0; ii < count; ii++)
        {
          _listIntervalCount[ii] = (long)_listData[ii].Count;
        }
      }
    } // InitializeConditionally

    public bool Merge(HistogramData other)
    {
      // Adds another histogram's counts slot by slot when both have the same number of slots, and
      // returns whether they did. Only slot counts are compared, not bounds.
      var equalFormat = false;
      if(Version > 1)
      {
        var countType = other._listIntervalCount?.Length ?? 0;
        if(0 == countType)
          return (false);

        var countThis = _listIntervalCount?.Length ?? 0;
        if(0 == countThis)
        {
          // An instance without arrays first adopts the other's settings and rebuilds its layout,
          // starting with zero counts and total.
          BitFlags = (Flags)other.BitFlagsValue;
          _counter = 0;
          _dataMax = other.DataMax;
          _dataMin = other.DataMin;
          // Stores the other's full slot count, zero and overflow slots included, as the interval
          // count.
          _intervals = (ushort)countType;
          _intervalSize = other._intervalSize;
          _max = other.Max;
          _min = other.Min;
          _total = 0;
          _stutteredLogarithmicHistogramBase10Multiple = other._stutteredLogarithmicHistogramBase10Multiple;
          Initialize();

          countThis = _listIntervalCount.Length;
        }

        equalFormat = (countType==countThis);
        if(equalFormat && 0 < other._counter)
        {
          // Min and max are combined only when this side already holds observations.
          if(0 < _counter)
          {
            _max = Math.Max(_max, other._max);
            _min = Math.Min(_min, other._min);
          }
          _counter += other._counter;
          _total += other._total;
          var count = countThis;
          for(int ii = 0; ii < count; ii++)
          {
            _listIntervalCount[ii] += other._listIntervalCount[ii];
          }
        }
      }
      else
      {
        // Version one or lower merges the item counts, cast to int.
        var count = _listData.Count;
        equalFormat = (count == other._listData.Count);

        if(equalFormat)
        {
          for(int ii = 0; ii < count; ii++)
          {
            _listData[ii].IncrementCount((int)other._listData[ii].Count);
          }
        }
      }

      return (equalFormat);
    } // Merge

    public void ConvertToCDF()
    {
      // Turns per-slot counts into running totals in place: 2, 3, 5 become 2, 5, 10. _counter is
      // unchanged, and methods that sum counts, such as GetPercentileNullable and UpdateMedian,
      // then sum the running totals.
      long sum = 0;

      if(Version > 1)
      {
        var count = _listIntervalCount.Length;
        for(int ii = 0; ii < count; ii++)
        {
          _listIntervalCount[ii] += sum;
          sum = _listIntervalCount[ii];
        }
      }
      else
      {
        var count = _listData.Count;
        for(int ii = 0; ii < count; ii++)
        {
          _listData[ii].Count += sum;
          sum = _listData[ii].Count;
        }
      }
    } // ConvertToCDF

    public double? GetTimeIntervalMetricValue(string modifier)
    {
      double percentile;
      // A modifier that does not parse as a number in the current culture falls back to the 50th
      // percentile.
      if (!double.TryParse(modifier, out percentile))
        percentile = 50f;
      return GetPercentileNullable(percentile);
    }

    public void Merge(IAdditionalTimeIntervalMetric metric)
    {
      var that = metric as HistogramData;
      if(null != that)
      {
        Merge(that);
      }
    }

    /// <summary>
    /// Prepare object for protobuf serialization.
    /// </summary>
    public void PrepareWrite()
    {
      // Dropping the snapshot list makes CountData and ListData read from the arrays again.
      _listData = null;
    } // PrepareWrite

    private bool HasFlag(Flags flag)
    {
      return (0 < (int)(_bitFlags & flag));
    } // HasFlag

    /// <summary>
    /// Normal constructor.
    /// </summary>
    /// <param name="intervals"></param>
    /// <param name="intervalSize"></param>
    /// <param name="dataMax"></param>
    /// <param name="dataMin"></param>
    /// <param name="bitFlags"></param>
    /// <param name="stutteredHistogramBase10Multiple"></param>
    private void Initialize(ushort intervals, int intervalSize, double dataMax, double dataMin, Flags bitFlags, byte stutteredHistogramBase10Multiple = 1)
    {
      // Assigned through BitFlags, so the cached bools match the mask before the layout is built.
      BitFlags = bitFlags;
      _dataMax = dataMax;
      _dataMin = dataMin;
      MathUtility.VerifyRange(ref _dataMin, ref _dataMax);

      _intervals = intervals;
      _intervalSize = intervalSize;
      StutteredLogarithmicHistogramBase10Multiple = stutteredHistogramBase10Multiple;

      Initialize();
    } // Initialize

    /// <summary>
    /// Common constructor and Read method.
    /// </summary>
    private void Initialize(bool allowExplicitIntervalSizing = false)
    {
      // Keeps the requested maximum, so the aligned maximum can be compared with it.
      var dataMaxPre = _dataMax;
      var intervalsUse = _intervals;

      // A positive width overrides logarithmic spacing. Without an overflow slot, without a
      // requested interval count, or below version 6, the count becomes ceil(range / width), at
      // least 1: range 100 with width 25 gives four buckets bounded 25, 50, 75, 100.
      if(0 < _intervalSize)
      {
        BitFlags &= ~Flags.IsLogarithmic;
        if((false == _allowExtraIntervalBeyondMax) || (0 == intervalsUse) || Version < 6)
        {
          var rangeUsed = _dataMax - _dataMin;
          if(_intervalSize < rangeUsed)
          {
            intervalsUse = (ushort)Math.Ceiling(rangeUsed / _intervalSize);
          }
          else
          {
            intervalsUse = 1;
          }
        }
        else
        {
          // Otherwise the range is snapped to the width and stretched to exactly the requested
          // bucket count; if that lifts DataMax above the requested maximum, the overflow flag is
          // cleared. Example: min 37, width 10, 5 intervals, requested max 60 become min 30 and
          // max 80, and the overflow flag is cleared.
          _dataMin = Math.Floor(_dataMin / _intervalSize) * _intervalSize;
          _dataMax = _dataMin + (_intervalSize * intervalsUse);
          if(dataMaxPre < _dataMax)
          {
            BitFlags &= ~Flags.AllowExtraIntervalBeyondMax;
          }
        }
      }

      // To limit length of arrays and memory usage, limit the number of references.
      if(false == allowExplicitIntervalSizing)
      {
        // Clamped between 1 and MaxIntervals, or MaxIntervalsOverride when that is set.
        intervalsUse = (ushort)Math.Max((ushort)1, Math.Min(MaxIntervalsOverride ?? MaxIntervals, intervalsUse));
      }

      var idxStart = _allowZeroInterval ? 1 : 0;
      // Slots are the optional zero slot, the regular buckets and the optional overflow slot; 64
      // intervals with both options give 66.
      var count = intervalsUse + idxStart + (_allowExtraIntervalBeyondMax ? 1 : 0);
      _listIntervalCount = new long[count];
      _listIntervalMax = new double[count];

      double max;
      double maxLog;
      double minLog;
      if (!IsLogarithmicAny)
      {
        max = _dataMax;
        maxLog = max;
        minLog = _dataMin;
      }
      else
      {
        // Logarithmic layouts work in log10 and raise anything below 1 to 1, so DataMin 0 starts
        // at log 0.
        max = Math.Max(1, _dataMax);
        maxLog = Math.Log10(max);
        minLog = Math.Log10(Math.Max(1, _dataMin));
      }

      IntervalSizeToUse = (_intervalSize == 0 ? (maxLog - minLog) / intervalsUse : _intervalSize);
      if (!IsLogarithmicAny && _intervalSize == 0) // Avoid imprecision associated with integer math.
      {
        IntervalSizeToUse = Math.Round(IntervalSizeToUse, 3);
      }

      if(1 < intervalsUse)
      {
        // The stuttered layout is built even when the computed step is not positive, which happens
        // when DataMax is at most 1.
        if (0 < IntervalSizeToUse && 0 < max || _isStutteredLogarithmic)
        {
          if (false == IsLogarithmicAny)
          {
            // Fills every regular bucket but the last, which receives max afterwards. Example:
            // DataMin 0, step 10 and 10 buckets give 10 to 90 here, then 100.
            for (int ii = 0; ii < (intervalsUse - 1); ii++)
            {
              var value = Math.Round((IntervalSizeToUse * (ii + 1)) + minLog, 3);

              _listIntervalMax[idxStart++] = value;
            }
          }
          else if (false == _isStutteredLogarithmic)
          {
            // Bounds are 10 to the power of minLog plus step times (k + 1). Example: DataMax 1000,
            // DataMin 0 and three buckets give step 1 and bounds 10, 100, then 1000.
            for (int ii = 0; ii < (intervalsUse - 1); ii++)
            {
              var value = (IntervalSizeToUse * (ii + 1)) + minLog;

              _listIntervalMax[idxStart++] = Math.Round(Math.Pow(10, value), 3);
            }
          }
          else
          {
            // Each outer pass covers one decade with order10 = 10^order, adding bounds in steps of
            // order10 until the running bound reaches order10 times ten times the multiple. With
            // multiple 1 this gives 1 to 10, then 20 to 100, then 200 to 1000.
            byte order = 0;
            int order10;
            var index = 0;
            long value;
            long base10IntervalStart = 0;
            long base10IntervalLimit;
            long base10MultipleFactored = 10*_stutteredLogarithmicHistogramBase10Multiple;

            while (index < intervalsUse && order <= StutteredHistogramBase10OrdersOfMagnitudeMax)
            {
              order10 = (int)Math.Pow(10, order++);
              base10IntervalLimit = order10 * base10MultipleFactored;
              while (index < intervalsUse && base10IntervalStart < base10IntervalLimit)
              {
                value = base10IntervalStart + order10;
                base10IntervalStart = value;

                _listIntervalMax[idxStart] = value;

                index++;
                idxStart++;
              }
            }

            // DataMin and DataMax become the first slot's bound and the last generated bound, so
            // AddOptimizedStutteredLogarithmic treats values above the last bound as overflow.
            _dataMin=_listIntervalMax[0];
            _dataMax=_listIntervalMax[idxStart-1];
          }
        }
      }

      // For stuttered layouts idxStart now points just past the last generated bound, so no
      // closing bound is written.
      if(!_isStutteredLogarithmic)
      {
        _listIntervalMax[idxStart] = max;
      }
    } // Initialize

    /// <summary>
    /// Sets or clears a flag bit.
    /// </summary>
    /// <param name="flag">Valid bit values are [1,2,4,8].</param>
    /// <param name="doAdd"></param>
    private void SetFlag(Flags flag, bool doAdd)
    {
      if(doAdd)
      {
        _bitFlags |= flag;
      }
      else
      {
        _bitFlags = (Flags)((int)_bitFlags & ~(int)flag);
      }
    } // SetFlag

    /// <summary>
    /// Sets the observed minimum, maximum and total.
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <param name="total"></param>
    internal void SetMinMaxTotal(double min, double max, double total)
    {
      // Used after counter-only adds, which leave these three values untouched.
      _min = min;
      _max = max;
      _total = total;
    } // SetMinMax

    #endregion Methods
  } // class HistogramData
} // namespace
