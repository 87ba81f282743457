/*
 * Keeps a sampled histogram in which every interval slot holds a fixed-width vector of fractional
 * counts, one entry per wide index, alongside per-index counter, total, maximum and minimum
 * vectors. Initialize derives the ascending interval upper bounds from the data range, the
 * interval count or size, and three flags: logarithmic spacing, a leading zero slot and a trailing
 * slot for values beyond the maximum. Write and the JSON writer do not store those bounds, so both
 * readers rebuild them from the stored settings before reading the slot counts. Add and the
 * AddOptimized methods pick a slot into the shared _index cursor, then IncrementCount or
 * IncrementCounterOnly update that slot. The Update methods derive median, deviation and geometric
 * figures from the bounds and cache them; GenerateHistogram, GenerateWideHistogram and
 * GenerateApdex copy counts into other measurement types, and Merge and MergeFinalizedHistogram
 * combine two instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime.Serialization;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MonitorFormat = MivoRia.Common.Interfaces.Core.MonitorFormat;
using static MivoRia.Common.Interfaces.Core.EnumerationUtility;
using static MivoRia.Common.Core.Randomize.RandomizeUtility;
using static MivoRia.Common.Core.Web.HtmlUtility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
  /// <summary>
  /// Histogram measurement whose counts are doubles, so weighted or sampled values (counter
  /// multipliers) accumulate without rounding until they are exported.
  /// </summary>
  [Serializable]
  [DataContract]
  public class WideHistogramDataSampled: BaseVersionedData, ICloneable, IComparable<WideHistogramDataSampled>, IEquatable<WideHistogramDataSampled>, IJsonReaderWriter, IMeasurementSampled, IRandomize, IWideHistogramDataMeasurement, IThinMedianMeasurement, IAverageMeasurement, IMeasurement
  {
    /// <summary>
    /// Version byte returned by CurrentVersion and passed to RandomizeUtility.GetVersionParameters.
    /// </summary>
    public const byte CurrentVersionValue = 0x01;

    public const string ClassName = "WideHistogramDataSampled";
    public const string RandomizeVersionKey = "WideHistogramDataSampled.Version";
    public const string RandomizeBitFlagsKey = "WideHistogramDataSampled.BitFlags";
    public const string RandomizeCountDataKey = "WideHistogramDataSampled.CountData";
    public const string RandomizeCountKey = "WideHistogramDataSampled.Count";
    public const string RandomizeDataMaxKey = "WideHistogramDataSampled.DataMax";
    public const string RandomizeDataMinKey = "WideHistogramDataSampled.DataMin";
    public const string RandomizeIntervalsKey = "WideHistogramDataSampled.Intervals";
    public const string RandomizeIntervalSizeKey = "WideHistogramDataSampled.IntervalSize";
    public const string RandomizeMaxKey = "WideHistogramDataSampled.Max";
    public const string RandomizeMinKey = "WideHistogramDataSampled.Min";
    public const string RandomizeWidthKey = "WideHistogramDataSampled.Width";

    /// <summary>
    /// Number of entries the JSON writer emits and the JSON reader validates; it must match the
    /// list built in Write(out JsonObject).
    /// </summary>
    private const byte JsonSizeV1 = 12;

    /// <summary>
    /// Interval-count limits built from MinIntervals and MaxIntervals, the same upper bound
    /// Initialize clamps to.
    /// </summary>
    public static readonly ConfigParameterIntegerLimits IntervalLimits = new(10, MinIntervals, MaxIntervals);
    public static readonly ConfigParameterIntegerLimits IntervalSizeLimits = new(0, 0, 1000000000);

    internal const ushort MinIntervals = 2;
    /// <summary>
    /// Initialize clamps the regular slot count to this; a request for 5000 intervals yields 1000
    /// regular slots plus any zero or extra slot.
    /// </summary>
    internal const ushort MaxIntervals = 1000;

    /// <summary>
    /// Number of entries in every WideDataSampled this instance creates; the constructor forces it
    /// to at least 1.
    /// </summary>
    private byte _width;
    private double _dataMax;
    private double _dataMin;
    private Flags _bitFlags;
    private int _intervalSize;
    /// <summary>
    /// Slot layout is [zero slot if AllowZeroInterval][regular slots][extra slot if
    /// AllowExtraIntervalBeyondMax]; each slot's vector has _width entries.
    /// </summary>
    private WideDataSampled[] _listIntervalCount;
    private ushort _intervals;
    /// <summary>
    /// Sum of the added counter weights per wide index; a value of 0 marks that index as having no
    /// samples yet.
    /// </summary>
    private WideDataSampled _counter;
    private WideDataSampled _max;
    private WideDataSampled _min;
    /// <summary>
    /// Sum of value times counter weight per wide index, so it holds the actual values, not
    /// interval bounds.
    /// </summary>
    private WideDataSampled _total;

    /// <summary>
    /// Cached copies of the flag bits read by the hot add paths; the flag property setters and the
    /// BitFlags setter keep them in step with _bitFlags.
    /// </summary>
    private bool _allowExtraIntervalBeyondMax;
    private bool _allowZeroInterval;
    private bool _isLogarithmic;
    /// <summary>
    /// Results cached by the Update methods; they stay null until an Update method runs and are
    /// cleared when the chosen index has no samples.
    /// </summary>
    private double? _geometricMean;
    private double? _geometricStandardDeviation;
    private double? _median;
    private double? _standardDeviation;

    /// <summary>
    /// Slot chosen by Add or AddOptimized and consumed by IncrementCount or IncrementCounterOnly;
    /// choosing and incrementing must happen in that order within one call.
    /// </summary>
    private int _index;
    /// <summary>
    /// Ascending upper bound per slot, parallel to _listIntervalCount; the zero slot and extra slot
    /// keep the default 0 because Initialize never assigns them, and the add scans skip the extra
    /// slot.
    /// </summary>
    private double[] _listIntervalMax;

    /// <summary>
    /// Ranges consulted by Randomize; a caller's parameter dictionary can override them by key.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, new[] { (long)CurrentVersionValue });
    private static readonly RandomizeParameter RandomizeBitFlags = new(RandomizeBitFlagsKey, 0, 7);
    private static readonly RandomizeParameter RandomizeCountData = new(RandomizeCountDataKey, 2, 20);
    private static readonly RandomizeParameter RandomizeCount = new(RandomizeCountKey, new[] { 0, 127, 255, 32767, 65535, int.MaxValue, uint.MaxValue, long.MaxValue });
    private static readonly RandomizeParameter RandomizeDataMax = new(RandomizeDataMaxKey, 10000, 100000);
    private static readonly RandomizeParameter RandomizeDataMin = new(RandomizeDataMinKey, 0, 10000);
    private static readonly RandomizeParameter RandomizeIntervals = new(RandomizeIntervalsKey, 10, 100);
    private static readonly RandomizeParameter RandomizeIntervalSize = new(RandomizeIntervalSizeKey, 100, 1000);
    private static readonly RandomizeParameter RandomizeMax = new(RandomizeMaxKey, 50000, 100000);
    private static readonly RandomizeParameter RandomizeMin = new(RandomizeMinKey, 0, 10);
    private static readonly RandomizeParameter RandomizeWidth = new(RandomizeWidthKey, 1, 10);

    [DataMember]
    public bool AllowExtraIntervalBeyondMax
    {
      // Reads the bit from _bitFlags, while the setter updates both the bit and the cached field.
      get => HasFlag(Flags.AllowExtraIntervalBeyondMax);
      set
      {
        SetFlag(WideHistogramDataSampled.Flags.AllowExtraIntervalBeyondMax, value);
        _allowExtraIntervalBeyondMax = value;
      }
    }
    [DataMember]
    public bool AllowZeroInterval
    {
      get => HasFlag(Flags.AllowZeroInterval);
      set
      {
        SetFlag(WideHistogramDataSampled.Flags.AllowZeroInterval, value);
        _allowZeroInterval = value;
      }
    }
    /// <summary>
    /// Returns 0 rather than NaN when nothing was counted; a total of 30 over a counter of 4 gives
    /// 7.5.
    /// </summary>
    public double Average => (0 < this._counter[0] ? this._total[0] / this._counter[0] : 0);
    /// <summary>
    /// Counts all slots, including the zero slot and the extra slot.
    /// </summary>
    public int CountData { get => _listIntervalCount.Length; }
    /// <summary>
    /// Truncates the double counter, so a weighted counter of 4.9 reads as 4.
    /// </summary>
    [DataMember]
    public long Counter { get => (long)this._counter[0]; set { } }
    public double CounterDouble { get => this._counter[0]; set { } }
    [DataMember]
    public double DataMax { get => _dataMax; set { } }
    [DataMember]
    public double DataMin { get => _dataMin; set { } }
    /// <summary>
    /// Exposes the raw flag bits; Read, JSON Read, Randomize and Initialize assign through the
    /// private setter so the cached booleans follow.
    /// </summary>
    public Flags BitFlags
    {
      get => _bitFlags;
      private set
      {
        _bitFlags = value;
        // Both branches leave the cached booleans equal to the corresponding bits of the new
        // value; a zero value simply clears all three.
        if (0 != _bitFlags)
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
    public ushort Intervals { get => _intervals; set { } }
    [DataMember]
    public int IntervalSize { get => _intervalSize; set { } }
    [DataMember]
    public bool IsLogarithmic
    {
      get => HasFlag(Flags.IsLogarithmic);
      set
      {
        SetFlag(WideHistogramDataSampled.Flags.IsLogarithmic, value);
        _isLogarithmic = value;
      }
    }
    [DataMember]
    public WideDataSampled[] ListIntervalCount { get => _listIntervalCount; set { } }
    [DataMember]
    public double[] ListIntervalMax { get => _listIntervalMax; set { } }
    [DataMember]
    public double Max { get => _max[0]; set { } }
    [DataMember]
    public double Min { get => _min[0]; set { } }
    [DataMember]
    public double Total { get => _total[0]; set { } }
    public WideDataSampled WideDataCounter { get => _counter; }
    public WideDataSampled WideDataTotal { get => _total; }
    [DataMember]
    public byte Width { get => _width; set { } }

    /// <summary>
    /// The nullable forms return null when index 0 has no samples, so callers can tell an empty
    /// histogram from a real zero.
    /// </summary>
    public double? AverageNullable => 0 < _counter[0] ? _total[0] / _counter[0] : null;
    public int CounterMedian => (int)_counter[0];
    public double? CounterNullable => _counter[0];
    public override byte CurrentVersion => CurrentVersionValue;
    public double? GeometricMeanNullable => _geometricMean;
    public double? GeometricStandardDeviationNullable => _geometricStandardDeviation;
    public int JsonSize => JsonSizeV1;
    public double? MaxNullable => 0 < _counter[0] ? _max[0] : null;
    public MeasurementClassType MeasurementClass => MeasurementClassType.WideHistogramSampled;
    /// <summary>
    /// Holds the value from the last UpdateMedian or Update call, computed for whichever wide index
    /// was passed then.
    /// </summary>
    public double? MedianNullable => _median;
    public double? MinNullable => 0 < _counter[0] ? _min[0] : null;
    public double? StandardDeviationNullable => _standardDeviation;
    public double TotalDouble => _total[0];
    public double? TotalDoubleNullable => 0 < _counter[0] ? _total[0] : null;
    public long TotalLong => (long)_total[0];
    public double? WeightedAverageNullable => AverageNullable;
    public double? WeightedCounterNullable => CounterNullable;


    /// <summary>
    /// Empty constructor required for (de)serialization
    /// </summary>
    public WideHistogramDataSampled()
    {
    }

    /// <summary>
    /// Overloads forward to the full constructor; with no data minimum the range starts at 0 and
    /// neither extra nor zero slot is created.
    /// </summary>
    public WideHistogramDataSampled(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax)
      : this(width, intervals, isLogarithmic, intervalSize, dataMax, 0, false, false)
    {
    }
    /// <summary>
    /// Turns on the extra slot whenever both the interval count and the interval size are positive.
    /// </summary>
    public WideHistogramDataSampled(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin)
      : this(width, intervals, isLogarithmic, intervalSize, dataMax, dataMin, (0 < intervals && 0 < intervalSize), false)
    {
    }
    public WideHistogramDataSampled(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax)
      : this(width, intervals, isLogarithmic, intervalSize, dataMax, 0, allowExtraIntervalBeyondMax, false)
    {
    }
    public WideHistogramDataSampled(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax, bool allowZeroInterval)
      : this(width, intervals, isLogarithmic, intervalSize, dataMax, 0, allowExtraIntervalBeyondMax, allowZeroInterval)
    {
    }
    /// <summary>
    /// Full constructor: sets width and flags, then builds bounds, slots and empty statistic
    /// vectors through Initialize.
    /// </summary>
    public WideHistogramDataSampled(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin, bool allowExtraIntervalBeyondMax, bool allowZeroInterval)
    {
      // A width of 0 would give vectors with no entries, so every [0] access on counter or slots
      // would throw; clamping to 1 prevents that.
      _width = Math.Max((byte)1, width);

      // Flags must be set before Initialize, which reads the cached booleans and receives the
      // current _bitFlags as its flag argument.
      AllowExtraIntervalBeyondMax = allowExtraIntervalBeyondMax;
      AllowZeroInterval = allowZeroInterval;
      IsLogarithmic = isLogarithmic;

      Initialize((ushort)intervals, intervalSize, dataMax, dataMin, _bitFlags);
    }

    /// <summary>
    /// Copies by rebuilding the layout from the source's settings and then copying counts, so the
    /// bounds are recomputed rather than copied.
    /// </summary>
    public WideHistogramDataSampled(WideHistogramDataSampled copyFrom)
      : base(copyFrom)
    {
      _width = copyFrom._width;
      Initialize(copyFrom._intervals, copyFrom._intervalSize, copyFrom._dataMax, copyFrom._dataMin, copyFrom._bitFlags);

      // Uses the shorter length so a layout that rebuilds differently from the source cannot index
      // past either array.
      int len = Math.Min(_listIntervalCount.Length, copyFrom._listIntervalCount.Length);
      for (int index = 0; index < len; ++index)
      {
        _listIntervalCount[index].CopyFrom(copyFrom._listIntervalCount[index]);
      }
      // Creates new vectors so later adds on the copy leave the source's counter, max, min and
      // total untouched.
      _counter = new WideDataSampled(copyFrom._counter);
      _max = new WideDataSampled(copyFrom._max);
      _min = new WideDataSampled(copyFrom._min);
      _total = new WideDataSampled(copyFrom._total);
    }

    /// <summary>
    /// Delegates to RandomizeUtility with this class's current version and version key.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
      IDictionary<string, RandomizeParameter> parameters)
      => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

    public object Clone()
    {
      return new WideHistogramDataSampled(this);
    }

    public int CompareTo(object obj)
    {
      // Any object that is not a WideHistogramDataSampled, including null, sorts before this
      // instance.
      return (obj is WideHistogramDataSampled data) ? CompareTo(data) : -1;
    }

    public int CompareTo(WideHistogramDataSampled other)
    {
      // Orders only by Average of wide index 0; counts per interval play no part.
      return this.Average.CompareTo(other.Average);
    }

    /// <summary>
    /// Emits the opening table and one header row: a Details column and one column per slot index,
    /// including zero and extra slots.
    /// </summary>
    public override string GetMonitorHeader(MonitorFormat format)
    {
      HtmlWriter html = new HtmlWriter();
      int countData = CountData;
      html.Table();
      if (0 < countData)
      {
        html.Tr().Th("Details");
        for (int index = 0; index < countData; ++index)
        {
          html.Th(index);
        }
        html.TrEnd();
      }
      return html.ToString();
    }

    /// <summary>
    /// Emits one row: a nested table of range, flags and statistic vectors, then one cell per slot
    /// holding that slot's counts and upper bound.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter html = new HtmlWriter();
      int countData = CountData;
      if (0 < countData)
      {
        html.Tr()
          .Td()
            .Table();
        html.Tr().Td(Bold(Nobr("Data-Max"))).Td(_dataMax.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
        html.Tr().Td(Bold(Nobr("Data-Min"))).Td(_dataMin.ToString("n3", CultureInfo.InvariantCulture)).TrEnd();
        // The flags row appears only when at least one flag is set.
        if (0 != _bitFlags)
          html.Tr().Td(Bold("Flags")).Td(GetBitFlagsString<Flags>((long)_bitFlags, false, true)).TrEnd();

        html.Tr().Td(Bold("Counter")).Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _counter)).TrEnd();
        html.Tr().Td(Bold("Totals")).Td(_total.GetMonitorContent(format)).TrEnd();
        html.Tr().Td(Bold("Max")).Td(_max.GetMonitorContent(format)).TrEnd();
        html.Tr().Td(Bold("Min")).Td(_min.GetMonitorContent(format)).TrEnd();
        html.TableEnd()
          .TdEnd();
        if (0 < countData)
        {
          // Each slot's header opens a table that TableEnd closes here, so header and content must
          // stay paired.
          for (int index = 0; index < countData; ++index)
          {
            double max = _listIntervalMax[index];

            html.Td()
              .Append(_listIntervalCount[index].GetMonitorHeader(format, max))
              .Append(_listIntervalCount[index].GetMonitorContent(format, max))
              .TableEnd()
              .TdEnd();
          }
        }
        html.TrEnd();
      }      
      return html.ToString();
    }
    /// <summary>
    /// Compares width, slot count, the four statistic vectors and each slot's counts; bounds, flags
    /// and range are not compared.
    /// </summary>
    public bool Equals(WideHistogramDataSampled other)
    {
      bool equals = _width.Equals(other._width)
               && CountData.Equals(other.CountData)
               && _counter.Equals(other._counter)
               && _max.Equals(other._max)
               && _min.Equals(other._min)
               && _total.Equals(other._total);
      // Stops at the first slot whose counts differ, leaving equals false.
      int len = CountData;
      if (equals && 0 < len)
      {
        for (int index = 0; index < len; ++index)
        {
          equals = _listIntervalCount[index].Equals(other._listIntervalCount[index]);
          if (!equals)
            break;
        }
      }
      return equals;
    }

    /// <summary>
    /// Binary layout: base fields, width, flags byte, data max and min, counter, total, max, min
    /// vectors, interval count, interval size (linear only), slot counts, end marker; Read must
    /// consume the same order.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);

      writer.Write(_width);

      // All defined flags fit in the low three bits, so one byte holds them.
      writer.Write((byte)_bitFlags);
      writer.Write(_dataMax);
      writer.Write(_dataMin);
      _counter.Write(writer);
      _total.Write(writer);
      _max.Write(writer);
      _min.Write(writer);
      writer.Write(_intervals);
      // A logarithmic histogram stores no interval size; Read skips the same field using the flags
      // read earlier.
      if (!_isLogarithmic)
        writer.Write(_intervalSize);

      // The slot count is not written; Read gets it from rebuilding the layout, so the stored
      // settings must reproduce the same number of slots.
      int num_counts = _listIntervalCount.Length;

      for (int index = 0; index < num_counts; ++index)
      {
        _listIntervalCount[index].Write(writer);
      }
      BinaryFileUtility.WriteEndOfRecord(writer);
    }
    /// <summary>
    /// Writes a fixed 12-entry array in the same field order as the binary form; a logarithmic
    /// histogram stores 0 as its interval size.
    /// </summary>
    public void Write(out JsonObject writer)
    {
      // update JsonSize when adding fields
      var list = new List<JsonObject>(JsonSizeV1)
      {
        new JsonObject(Version),
        new JsonObject(_width),
        new JsonObject((byte)_bitFlags),
        new JsonObject(_dataMax),
        new JsonObject(_dataMin),
        JsonObject.ConvertObjectToJsonObject(_counter),
        JsonObject.ConvertObjectToJsonObject(_total),
        JsonObject.ConvertObjectToJsonObject(_max),
        JsonObject.ConvertObjectToJsonObject(_min),
        new JsonObject(_intervals),
        new JsonObject(!_isLogarithmic ? _intervalSize : 0),
        JsonObject.ConvertListToJsonObject(_listIntervalCount)
      };
      writer = new JsonObject(list);
    }

    /// <summary>
    /// Reads in the order Write wrote, then rebuilds bounds and slots before filling the slot
    /// counts.
    /// </summary>
    public override void Read(BinaryReader reader)
    {
      base.Read(reader);

      // Width must be read first because CreateWideData sizes every vector from it, and
      // WideDataSampled.Read reads as many doubles as its length.
      _width = reader.ReadByte();

      // Assigning through BitFlags refreshes _isLogarithmic, which decides just below whether an
      // interval size follows.
      BitFlags = (Flags)reader.ReadByte();
      _dataMax = reader.ReadDouble();
      _dataMin = reader.ReadDouble();
      _counter = CreateWideData();
      _counter.Read(reader);
      _total = CreateWideDataDouble();
      _total.Read(reader);
      _max = CreateWideDataDouble();
      _max.Read(reader);
      _min = CreateWideDataDouble();
      _min.Read(reader);
      _intervals = reader.ReadUInt16();
      if (!_isLogarithmic)
        _intervalSize = reader.ReadInt32();

      // Rebuilds bounds and empty slots from the settings just read; it may also adjust the data
      // range and clear flags, exactly as it did when the source was built.
      Initialize();

      int num_counts = _listIntervalCount.Length;

      for (int index = 0; index < num_counts; ++index)
      {
        _listIntervalCount[index].Read(reader);
      }
      BinaryFileUtility.ReadEndOfRecord(reader);
    }
    /// <summary>
    /// Reads the 12-entry array written by Write(out JsonObject), validating its size before any
    /// index is used.
    /// </summary>
    public void Read(JsonObject reader)
    {
      // update JsonSize when adding fields
      reader.ValidateArray(JsonSizeV1);
      IList<JsonObject> list = reader.ArrayObject;
      int index = 0;
      Version = (byte)list[index++].IntegerObject;

      // update JsonSize when adding fields
      reader.ValidateArray(JsonSize);
      _width = (byte)list[index++].IntegerObject;
      BitFlags = (Flags)(int)list[index++].IntegerObject;
      _dataMax = list[index++].FloatObject;
      _dataMin = list[index++].FloatObject;
      _counter = CreateWideData();
      _counter.Read(list[index++]);
      _total = CreateWideDataDouble();
      _total.Read(list[index++]);
      _max = CreateWideDataDouble();
      _max.Read(list[index++]);
      _min = CreateWideDataDouble();
      _min.Read(list[index++]);
      _intervals = (ushort)list[index++].IntegerObject;
      // Read even for logarithmic data, where the writer stored 0; Initialize treats a zero size
      // as dividing the range by the interval count.
      _intervalSize = (int)list[index++].IntegerObject;

      Initialize();

      int num_counts = _listIntervalCount.Length;
      // The slot array in the JSON must have exactly as many entries as the rebuilt layout.
      JsonObject jo = list[index++];
      jo.ValidateArray(num_counts);
      IList<JsonObject> ljo = jo.ArrayObject;

      for (int i = 0; i < num_counts; ++i)
      {
        _listIntervalCount[i].Read(ljo[i]);
      }
    }

    /// <summary>
    /// Fills the instance with test data: random settings, a rebuilt layout, random slot counts,
    /// and counter and total derived from those counts.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomByte(parameters, RandomizeVersion);
      _width = RandomByte(parameters, RandomizeWidth);
      BitFlags = (Flags)RandomByte(parameters, RandomizeBitFlags);
      _dataMax = Math.Round(RandomDouble(parameters, RandomizeDataMax));

      // A linear histogram gets a random interval size and a logarithmic one a random interval
      // count; the other setting keeps its current value.
      if (false == _isLogarithmic)
        _intervalSize = RandomInt(parameters, RandomizeIntervalSize);
      else
        _intervals = RandomUShort(parameters, RandomizeIntervals);
      
      _dataMin = Math.Round(RandomDouble(parameters, RandomizeDataMin));

      // Rebuilding creates fresh zeroed counter, total, max and min vectors, which the loops below
      // then fill.
      Initialize(_intervals, _intervalSize, _dataMax, _dataMin, _bitFlags);

      int len = _listIntervalCount.Length;
      int index = 0;
      for (; index < len; ++index)
      {
        _listIntervalCount[index].Randomize(parameters);
      }

      // Counter becomes the sum of slot counts, and total adds each slot's counts times its bound
      // truncated to long; counts of 3 in a slot bounded at 250 add 750.
      index = 0;
      for (; index < len; ++index)
      {
        _counter.Add(_listIntervalCount[index]);
        WideDataSampled total = _listIntervalCount[index].Clone() as WideDataSampled;
        total.Mult((long)_listIntervalMax[index]);
        _total.Add(total);
      }

      // Max and min are random on their own and are not derived from the slot counts.
      _max.Randomize(parameters);
      _min.Randomize(parameters);
    }

    public double? GetPercentileNullable(double percentile)
    {
      return GetPercentileNullable(percentile, 0);
    }

    /// <summary>
    /// Returns the upper bound of the first slot where the running count reaches percentile/100 of
    /// the counter; counts [2,5,3] with bounds [10,20,30] and 50 give target 5, reached at 20.
    /// </summary>
    public double? GetPercentileNullable(double percentile, byte wideIndex)
    {
      double? percentileNullable = null;
      double count = _counter[wideIndex];
      // No samples for this wide index yields null.
      if (0 >= count)
        return percentileNullable;

      double current = 0;
      double target = percentile / 100 * count;
      int countData = _listIntervalCount.Length;
      for (int index = 0; index < countData; index++)
      {
        current += _listIntervalCount[index][wideIndex];

        if (current >= target)
        {
          // A target that lands in the extra slot reports the last regular bound, because the
          // extra slot's own bound is 0.
          if (false == this.AllowExtraIntervalBeyondMax || index < countData - 1)
            percentileNullable = _listIntervalMax[index];
          else
            percentileNullable = _listIntervalMax[countData - 2];
          
          break;
        }
      }
      return percentileNullable;
    }

    /// <summary>
    /// Uses wide index 0.
    /// </summary>
    public double GetValue(int index)
    {
      return GetValue(index, 0);
    }

    /// <summary>
    /// Returns the bound of the first slot where the running count reaches index, treated as a
    /// rank; counts [2,5] with bounds [10,20] give 20 for rank 3. A rank above the total count
    /// returns 0, and rank 0 returns the first bound.
    /// </summary>
    public double GetValue(int index, byte wideIndex)
    {
      double value = 0;

      int len = _listIntervalCount.Length;
      double counter = 0;
      for (int i = 0; i < len; ++i)
      {
        counter += _listIntervalCount[i][wideIndex];
        if (counter >= index)
        {
          value = _listIntervalMax[i];
          break;
        }
      }
      return value;
    }

    public void Sort()
    {
    }

    public void Update(bool updateGeometricStandardDeviation)
    {
      Update(updateGeometricStandardDeviation, 0);
    }

    /// <summary>
    /// Runs the median first, then standard deviation and geometric mean, all for the same wide
    /// index.
    /// </summary>
    public void Update(bool updateGeometricStandardDeviation, byte wideIndex)
    {
      UpdateMedian(wideIndex);
      UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation, wideIndex);
    }

    public void UpdateMedian()
    {
      UpdateMedian(0);
    }

    /// <summary>
    /// Median from cumulative slot counts using slot upper bounds as the values; the result is
    /// cached in _median.
    /// </summary>
    public void UpdateMedian(byte wideIndex)
    {
      int countData = _listIntervalCount.Length;

      double current = 0;
      long t1;
      long t2;
      int index;

      // The counter is truncated to a whole number of samples before the middle ranks are chosen.
      long count = (long)_counter[wideIndex];
      _median = null;

      if (0 < count)
      {
        // An even count averages ranks n/2 and n/2+1 (count 4 gives ranks 2 and 3); an odd count
        // uses the single middle rank (count 5 gives 3).
        if (0 == count % 2)
        {
          t1 = count / 2;
          t2 = t1 + 1;
        }
        else
        {
          t1 = t2 = (count - 1) / 2 + 1;
        }

        for (index = 0; index < countData; index++)
        {
          current += _listIntervalCount[index][wideIndex];

          // Counts [2,2] with bounds [10,20] and count 4: slot 0 reaches rank 2, so the median
          // starts at 10.
          if (current >= t1 && !_median.HasValue)
          {
            _median = _listIntervalMax[index];
            if (t1 == t2)
            {
              break;
            }
          }
          // Continuing that example, slot 1 reaches rank 3, giving (10+20)/2 = 15; when both ranks
          // fall in one slot the average equals that bound.
          if (current >= t2 && _median.HasValue)
          {
            _median = (_median.Value + _listIntervalMax[index]) / 2;
            break;
          }
        }
      }
    }

    public void UpdateStandardDeviation()
    {
      UpdateStandardDeviation(0);
    }

    /// <summary>
    /// Population standard deviation of the slot bounds weighted by slot counts, around the average
    /// taken from the real total.
    /// </summary>
    public void UpdateStandardDeviation(byte wideIndex)
    {
      double count = _counter[wideIndex];
      _standardDeviation = null;

      if (0 < count)
      {
        int countData = _listIntervalCount.Length;

        // The average comes from actual values while each deviation uses the slot bound, so the
        // result is approximate for wide slots.
        double average = _total[wideIndex] / count;
        double total = 0;

        // With a single slot every sample shares one bound, so the deviation is set to 0.
        if (1 < countData)
        {
          double counter;

          for (int index = 0; index < countData; ++index)
          {
            counter = (double)_listIntervalCount[index][wideIndex];
            if (0 < counter)
            total += (counter * Math.Pow((double)_listIntervalMax[index] - average, 2));
          }
          total /= count;

          _standardDeviation = Math.Sqrt(total);
        }
        else
        {
          _standardDeviation = 0;
        }
      }
    }

    public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
    {
      UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation, 0);
    }

    /// <summary>
    /// Computes the standard deviation as UpdateStandardDeviation does, and in the same pass sums
    /// logarithms for the geometric mean.
    /// </summary>
    public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation, byte wideIndex)
    {
      double count = _counter[wideIndex];
      _geometricStandardDeviation = null;

      if (0 < count)
      {
        // VarianceTotal = count0 * (val0 - avg)^2 + count1 * (val1 - avg)^2 . . . + countN * (valN - avg)^2
        // StandardDeviation = sqrt(VarianceTotal / totalcount)

        int countData = _listIntervalCount.Length;
        int index;

        double counter;
        double counterTotal = 0;
        double average = _total[wideIndex] / count;
        double variance = 0;
        double value;
        double valueTotal = 0;

        if (1 < countData)
        {
          for (index = 0; index < countData; ++index)
          {
            counter = (double)_listIntervalCount[index][wideIndex];
            if (0 < counter)
            {
              value = _listIntervalMax[index];
              variance += counter * Math.Pow(value - average, 2);
              if (0 < value)
              {
                // Only positive bounds enter the logarithm sums, so the zero slot and any
                // non-positive bound are left out of the geometric figures.
                valueTotal += counter * Math.Log(value);
                counterTotal += counter;
              }
            }
          }
          variance /= count;

          // Sets the standard deviation here too, so Update needs no separate
          // UpdateStandardDeviation call.
          _standardDeviation = Math.Sqrt(variance);

          if (0 < counterTotal)
          {
            // Geometric mean is exp of the count-weighted mean of ln(bound); one sample each at 10
            // and 1000 gives exp(ln 100) = 100.
            double logMean = valueTotal / counterTotal;
            _geometricMean = Math.Exp(logMean);

            // The geometric deviation needs the log mean first, hence this second pass over the
            // slots.
            if (updateGeometricStandardDeviation)
            {
              valueTotal = 0;
              for (index = 0; index < countData; ++index)
              {
                counter = (double)_listIntervalCount[index][wideIndex];
                if (0 < counter)
                {
                  value = _listIntervalMax[index];
                  if (0 < value)
                    valueTotal += (counter * Math.Pow(Math.Log(value) - logMean, 2));
                }
              }

              // In the same example each log deviation is ln 10, so the geometric standard
              // deviation is exp(ln 10) = 10.
              _geometricStandardDeviation = Math.Exp(Math.Sqrt(valueTotal / counterTotal));
            }
          }
        }
        else
        {
          // With a single slot the arithmetic mean from the real total stands in for the geometric
          // mean.
          _geometricMean = _total[wideIndex] / count;
          _standardDeviation = 0;
        }
      }
      else
      {
        _standardDeviation = null;
        _geometricMean = null;
      }
    }

    public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
    {
      UpdateGeometricMean(updateGeometricStandardDeviation, 0);
    }

    /// <summary>
    /// Same geometric mean and geometric deviation computation as
    /// UpdateStandardDeviationAndGeometricMean, without touching the standard deviation.
    /// </summary>
    public void UpdateGeometricMean(bool updateGeometricStandardDeviation, byte wideIndex)
    {
      double count = _counter[wideIndex];
      _geometricStandardDeviation = null;

      if (0 < count)
      {
        int countData = _listIntervalCount.Length;
        int index;
        double counter;
        double counterTotal = 0;
        double value;
        double valueTotal = 0;

        if (1 < countData)
        {
          for (index = 0; index < countData; ++index)
          {
            counter = (double)_listIntervalCount[index][wideIndex];
            if (0 < counter)
            {
              value = _listIntervalMax[index];
              if (0 < value)
              {
                valueTotal += counter * Math.Log(value);
                counterTotal += counter;
              }
            }
          }

          if (0 < counterTotal)
          {
            double logMean = valueTotal / counterTotal;
            _geometricMean = Math.Exp(logMean);

            if (updateGeometricStandardDeviation)
            {
              valueTotal = 0;
              for (index = 0; index < countData; ++index)
              {
                counter = (double)_listIntervalCount[index][wideIndex];
                if (0 < counter)
                {
                  value = _listIntervalMax[index];
                  if (0 < value)
                    valueTotal += (counter * Math.Pow(Math.Log(value) - logMean, 2));
                }
              }

              _geometricStandardDeviation = Math.Exp(Math.Sqrt(valueTotal / counterTotal));
            }
          }
        }
        else
        {
          _geometricMean = _total[wideIndex] / count;
        }
      }
      else
      {
        _geometricMean = null;
      }
    }

    /// <summary>
    /// Uses this instance's own settings, passing the zero-slot flag as useMinOfZero and the
    /// instance's extra-slot flag.
    /// </summary>
    public HistogramData GenerateHistogram(byte wideIndex)
    {
      return GenerateHistogram(_intervals, _isLogarithmic, _intervalSize,
                               _dataMax, _dataMin, this._allowZeroInterval, this._allowExtraIntervalBeyondMax, false, wideIndex);
    }

    public HistogramData GenerateHistogram(int intervals, bool isLogarithmic,
      int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles,
      bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
    {
      return GenerateHistogram(intervals, isLogarithmic,
      intervalSize, dataMax, dataMin, useMinOfZero, allowExtraIntervalBeyondMax, useIntervalsForPercentiles,
      0, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
    }

    /// <summary>
    /// Copies one wide index into a new HistogramData: returns null when that index has no samples,
    /// derives the target range from the arguments and recorded extremes, then feeds each slot's
    /// count at its upper bound.
    /// </summary>
    public HistogramData GenerateHistogram(int intervals, bool isLogarithmic,
      int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles,
      byte wideIndex, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
    {
      double count = _counter[wideIndex];
      if (0 == count)
        return null;

      int countData = CountData;
      // Index of the last regular slot, which excludes the extra slot when it exists.
      int countDataMinus = _allowExtraIntervalBeyondMax ? countData - 2 : countData - 1;
      double maxValue = _listIntervalMax[countDataMinus];

      // A non-positive dataMax, or one beyond the last regular bound while the extra slot exists,
      // is dropped and the last bound is used instead.
      if (dataMax.HasValue && (dataMax.Value <= 0 || (_allowExtraIntervalBeyondMax && dataMax.Value > maxValue)))
        dataMax = null;

      double max = dataMax.HasValue ? dataMax.Value : maxValue;
      // Without dataMin the minimum is 0 when useMinOfZero is set, otherwise the recorded minimum
      // of this wide index.
      double min = dataMin.HasValue ? dataMin.Value : (useMinOfZero ? 0 : _min[wideIndex]);

      // If values really landed beyond the chosen max, the target gets an extra interval even
      // though the caller did not ask for one.
      if (_allowExtraIntervalBeyondMax && !allowExtraIntervalBeyondMax && _max[wideIndex] > max)
        allowExtraIntervalBeyondMax = true;

      // A recorded minimum above the chosen maximum falls back to 0; an explicit dataMin is kept
      // as given.
      if (!dataMin.HasValue && min > max)
        min = 0;

      //when upgrading an old hawk, intervals are set to the preferences and 20 is the default.
      //This check allows using the more settings if the preferences length is still zero
      if (0 >= intervals && 0 < _intervals)
        intervals = _intervals;

      //need to expand max and min to cover the intervalSize
      if (intervalSize < _intervalSize)
        intervalSize = _intervalSize;

      if (0 < intervalSize)
      {
        // Widens the range to multiples of the interval size: max 1234 and size 100 gives
        // remainder 34, so max becomes 1300; min 57 gives remainder 57, so min becomes 0.
        int rem = (int)Math.Round(max, 0) % intervalSize;
        if (0 < rem)
          max = max - rem + intervalSize;

        rem = (int)Math.Round(min, 0) % intervalSize;
        if (0 < rem)
          min = min - rem;
      }

      // A caller-supplied max below the recorded max would lose values, so the target gets an
      // extra interval to hold them.
      if ((!allowExtraIntervalBeyondMax)
        && dataMax.HasValue && dataMax < _max[wideIndex])
      {
        allowExtraIntervalBeyondMax = true;
      }

      // Percentile mode forces a linear target with no interval size, extra interval or zero
      // minimum, because its bounds are replaced with percentiles below.
      if (useIntervalsForPercentiles)
      {
        allowExtraIntervalBeyondMax = false;
        intervalSize = 0;
        isLogarithmic = false;
        useMinOfZero = false;
      }

      HistogramData histogramData = new HistogramData(intervals, isLogarithmic,
                                                      intervalSize, max, min,
                                                      allowExtraIntervalBeyondMax, useMinOfZero,
                                                      isStutteredLogarithmic, null, stutteredHistogramBase10Multiple);
      int index = 0;

      // With 4 intervals the target bounds become the 25th, 50th, 75th and 100th percentiles of
      // this histogram; a null percentile becomes 0.
      if (useIntervalsForPercentiles)
      {
        intervals = histogramData.Intervals;

        double[] listIntervalMax = new double[intervals];
        double percent = 100.0 / intervals;

        for (index = 0; index < intervals; ++index)
        {
          listIntervalMax[index] = GetPercentileNullable(percent * (index + 1), wideIndex).GetValueOrDefault();
        }
        histogramData.ListIntervalMax = listIntervalMax;
        index = 0;
      }
      //if the if statement checking the min/max interval sizes above fail,
      //then there will'nt be a 1-1 match between the interval maximum and counter during the copy

      for (; index <= countDataMinus; ++index)
      {
        // Fractional sampled counts are rounded to whole counts for the target.
        count = _listIntervalCount[index][wideIndex];

        if (0 < count)
          histogramData.AddOptimizedCounterOnly(_listIntervalMax[index], (long)Math.Round(count));
      }

      // The extra slot's count goes straight into the target's last slot, since its stored bound
      // of 0 cannot place it.
      if (_allowExtraIntervalBeyondMax)
        histogramData.ListIntervalCount[histogramData.ListIntervalCount.Length - 1] += (long)Math.Round(_listIntervalCount[countData - 1][wideIndex]);

      // Copies the real min, max and total so the target's statistics do not depend on slot
      // bounds.
      histogramData.SetMinMaxTotal(_min[wideIndex], _max[wideIndex], _total[wideIndex]);

      return histogramData;
    }

    /// <summary>
    /// Uses this instance's own settings and puts the two wide indices into target indices 0 and 1.
    /// </summary>
    public WideHistogramData GenerateWideHistogram(byte wideIndex1, byte wideIndex2)
    {
      return GenerateWideHistogram(_intervals, _isLogarithmic,
                               _intervalSize, _dataMax, _dataMin, _allowZeroInterval, _allowExtraIntervalBeyondMax, wideIndex1, wideIndex2);
    }

    /// <summary>
    /// Lets the range default to the recorded extremes of wide indices 0 and 1.
    /// </summary>
    public WideHistogramData GenerateWideHistogram(int intervals, bool isLogarithmic,
      int intervalSize, bool useHistogramMinOfZero)
    {
      return GenerateWideHistogram(intervals, isLogarithmic,
        intervalSize, null, null, useHistogramMinOfZero, _allowExtraIntervalBeyondMax, 0, 1);
    }

    /// <summary>
    /// Builds a two-wide histogram from two wide indices, returning null only when both have no
    /// samples; the range and rounding rules match GenerateHistogram.
    /// </summary>
    public WideHistogramData GenerateWideHistogram(int intervals, bool isLogarithmic,
      int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, byte wideIndex1, byte wideIndex2)
    {
      double count1 = _counter[wideIndex1];
      double count2 = _counter[wideIndex2];
      if (0 == count1 && 0 == count2)
        return null;

      int countData = CountData;
      int countDataMinus = _allowExtraIntervalBeyondMax ? countData - 2 : countData - 1;
      double maxValue = _listIntervalMax[countDataMinus];

      if (dataMax.HasValue && (dataMax.Value <= 0 || (_allowExtraIntervalBeyondMax && dataMax.Value > maxValue)))
        dataMax = null;

      // Unlike GenerateHistogram, the default max is the larger recorded max of the two indices
      // rather than the last regular bound.
      double max = dataMax.HasValue ? dataMax.Value : Math.Max(_max[wideIndex1], _max[wideIndex2]);
      double min = dataMin.HasValue ? dataMin.Value : (useMinOfZero ? 0 : Math.Min(_min[wideIndex1], _min[wideIndex2]));

      if (!dataMin.HasValue && min > max)
        min = 0;

      //when upgrading an old hawk, intervals are set to the preferences and 20 is the default.
      //This check allows using the more settings if the preferences length is still zero
      if (0 >= intervals && 0 < _intervals)
        intervals = _intervals;

      //need to expand max and min to cover the intervalSize
      if (intervalSize < _intervalSize)
        intervalSize = _intervalSize;

      if (0 < intervalSize)
      {
        int rem = (int)Math.Round(max, 0) % intervalSize;
        if (0 < rem)
          max = max - rem + intervalSize;

        rem = (int)Math.Round(min, 0) % intervalSize;
        if (0 < rem)
          min = min - rem;
      }

      // Only the second index's recorded max is checked when deciding whether the target needs an
      // extra interval.
      if ((!allowExtraIntervalBeyondMax)
        && dataMax.HasValue && dataMax < _max[wideIndex2])
      {
        allowExtraIntervalBeyondMax = true;
      }

      WideHistogramData histogramData = new WideHistogramData(2, intervals, isLogarithmic,
                                                      intervalSize, max, min,
                                                      allowExtraIntervalBeyondMax, useMinOfZero);

      WideDataSampled widedata;
      // The zero slot is skipped when it exists and useMinOfZero is false.
      int index = useMinOfZero || false == _allowZeroInterval ? 0 : 1;

      for (; index <= countDataMinus; ++index)
      {
        widedata = _listIntervalCount[index];

        count1 = widedata[wideIndex1];
        count2 = widedata[wideIndex2];

        // Counts are cast to long here, which truncates fractional sampled counts instead of
        // rounding them.
        if (0 < count1 || 0 < count2)
          histogramData.AddOptimizedCounterOnly(_listIntervalMax[index], 0, (long)count1, 1, (long)count2);
      }

      if (_allowExtraIntervalBeyondMax)
      {
        widedata = _listIntervalCount[countData - 1];

        count1 = widedata[wideIndex1];
        count2 = widedata[wideIndex2];

        // Points the target's Index at its last slot so the extra slot's counts are added there.
        histogramData.Index = histogramData.ListIntervalCount.Length - 1;

        if (0 < count1)
          histogramData.IncrementCounterOnly(0, (long)count1);
        if (0 < count2)
          histogramData.IncrementCounterOnly(1, (long)count2);
      }

      // Copies each index's real min, max and total into the matching target index.
      histogramData.SetMinMaxTotal(0, _min[wideIndex1], _max[wideIndex1], _total[wideIndex1]);
      histogramData.SetMinMaxTotal(1, _min[wideIndex2], _max[wideIndex2], _total[wideIndex2]);

      return histogramData;
    }

    public ApdexData GenerateApdex(float threshold, float frustrationRatio)
    {
      return GenerateApdex(threshold, frustrationRatio, 0);
    }

    /// <summary>
    /// Feeds every slot with a positive count to ApdexData.CheckTolerance as a (bound, count) pair,
    /// then calls GenerateScore once all slots have been passed.
    /// </summary>
    public ApdexData GenerateApdex(float threshold, float frustrationRatio, byte wideIndex)
    {
      ApdexData apex = new ApdexData(threshold, frustrationRatio);

      int length = _listIntervalCount.Length;
      int count;
      for (int i = 0; i < length; ++i)
      {
        // Counts above int.MaxValue are clamped, and fractions are truncated when cast.
        count = (int)Math.Min(int.MaxValue, _listIntervalCount[i][wideIndex]);
        if (0 < count)
        {
          var key = _listIntervalMax[i];
          apex.CheckTolerance(key, count);
        }
      }

      apex.GenerateScore();
      return apex;
    }

    /// <summary>
    /// Adds one value to wide index 0 with sampleMultiplier as its weight.
    /// </summary>
    public void Aggregate(double value, double sampleMultiplier)
    {
      Add(value, 0, sampleMultiplier);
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
    /// Zeroes all counts and statistics but keeps the bounds, layout and flags; cached Update
    /// results are left as they were.
    /// </summary>
    public void Clear()
    {
      int countData = this.CountData;

      _index = 0;
      this._counter.Clear();
      this._total.Clear();
      this._min.Clear();
      this._max.Clear();

      for (; _index < countData; ++_index)
      {
        _listIntervalCount[_index].Clear();
      }
    }

    /// <summary>
    /// Scans for the first regular slot whose bound is at least value; with bounds [100,200,300],
    /// 150 goes to slot 1.
    /// </summary>
    public void Add(double value, byte wideIndex, double counter = 1)
    {
      int countData = CountData;
      // The extra slot has no usable bound, so the scan excludes it.
      if (_allowExtraIntervalBeyondMax)
        countData--;

      _index = 0;

      for (; _index < countData; ++_index)
      {
        if (value <= _listIntervalMax[_index])
        {
          IncrementCount(value, wideIndex, counter);
          break;
        }
      }

      // When the scan runs past every regular bound, _index already equals the extra slot's
      // position; without an extra slot such a value is not counted at all.
      if (_index == countData && _allowExtraIntervalBeyondMax)
        IncrementCount(value, wideIndex, counter);
    }

    /// <summary>
    /// Same slot choice as Add, but only counts change; total, max and min stay untouched.
    /// </summary>
    public void AddCounterOnly(double value, byte wideIndex, double counter = 1)
    {
      int countData = CountData;
      if (_allowExtraIntervalBeyondMax)
        countData--;
      _index = 0;
      for (; _index < countData; ++_index)
      {
        if (value <= _listIntervalMax[_index])
        {
          IncrementCounterOnly(wideIndex, counter);
          break;
        }
      }

      if (_index == countData && _allowExtraIntervalBeyondMax)
        IncrementCounterOnly(wideIndex, counter);
    }

    /// <summary>
    /// Computes the slot arithmetically for linear histograms instead of scanning; logarithmic ones
    /// fall back to the scanning Add.
    /// </summary>
    public void AddOptimized(double value, byte wideIndex, double counter = 1)
    {
      if (false == _isLogarithmic)
      {
        if (value <= _dataMax)
        {
          // With data min 0, size 100 and no zero slot, 250 gives ceil(2.5)-1 = 2 (bound 300) and
          // 300 gives ceil(3)-1 = 2; a zero slot shifts each index by one. The formula relies on a
          // positive interval size.
          if (value > _dataMin)
            _index = (int)(Math.Ceiling((value - _dataMin) / _intervalSize) - 1) + (_allowZeroInterval ? 1 : 0);
          else if (!_allowZeroInterval || value <= 0)
            _index = 0;
          else
            _index = 1;

          IncrementCount(value, wideIndex, counter);
        }
        else if (_allowExtraIntervalBeyondMax)
        {
          // Values above the data max go to the extra slot when one exists, otherwise they are not
          // counted.
          _index = _listIntervalCount.Length - 1;
          IncrementCount(value, wideIndex, counter);
        }
      }
      else
      {
        Add(value, wideIndex, counter);
      }
    }

    /// <summary>
    /// Places one value once and adds the two weights to two wide indices in the same slot.
    /// </summary>
    public void AddOptimized(double value, byte wideIndex1, long counter1, byte wideIndex2, long counter2)
    {
      if (false == _isLogarithmic)
      {
        if (value <= _dataMax)
        {
          if (value > _dataMin)
            _index = (int)(Math.Ceiling((value - _dataMin) / _intervalSize) - 1) + (_allowZeroInterval ? 1 : 0);
          else if (!_allowZeroInterval || value <= 0)
            _index = 0;
          else
            _index = 1;

          IncrementCount(value, wideIndex1, counter1);
          IncrementCount(value, wideIndex2, counter2);
        }
        else if (_allowExtraIntervalBeyondMax)
        {
          _index = _listIntervalCount.Length - 1;
          IncrementCount(value, wideIndex1, counter1);
          IncrementCount(value, wideIndex2, counter2);
        }
      }
      else
      {
        Add(value, wideIndex1, counter1);
        Add(value, wideIndex2, counter2);
      }
    }

    /// <summary>
    /// As the two-index AddOptimized, but changes counts only, leaving total, max and min
    /// untouched.
    /// </summary>
    public void AddOptimizedCounterOnly(double value, byte wideIndex1, double counter1, byte wideIndex2, double counter2)
    {
      if (false == _isLogarithmic)
      {
        if (value <= _dataMax)
        {
          if (value > _dataMin)
            _index = (int)(Math.Ceiling((value - _dataMin) / _intervalSize) - 1) + (_allowZeroInterval ? 1 : 0);
          else if (!_allowZeroInterval || value <= 0)
            _index = 0;
          else
            _index = 1;

          IncrementCounterOnly(wideIndex1, counter1);
          IncrementCounterOnly(wideIndex2, counter2);
        }
        else if (_allowExtraIntervalBeyondMax)
        {
          _index = _listIntervalCount.Length - 1;
          IncrementCounterOnly(wideIndex1, counter1);
          IncrementCounterOnly(wideIndex2, counter2);
        }
      }
      else
      {
        AddCounterOnly(value, wideIndex1, counter1);
        AddCounterOnly(value, wideIndex2, counter2);
      }
    }

    /// <summary>
    /// Resumable scan for values added in ascending order: index carries on from the previous
    /// call's slot, and false means the last slot was reached and countRemaining was folded into
    /// it.
    /// </summary>
    public bool Add(double value, ref int index, int countRemaining, byte wideIndex, double counter = 1)
    {
      bool status = true;

      int countData = CountData;
      int countDataMinus = countData;
      if (_allowExtraIntervalBeyondMax)
        countDataMinus--;

      // Only counter and slot counts change here; total, max and min are not updated.
      for (; index < countDataMinus; index = index + 1)
      {
        if (value <= _listIntervalMax[index])
        {
          _index = index;

          _counter[wideIndex] += counter;
          _listIntervalCount[_index][wideIndex] += counter;

          // Without an extra slot, reaching the last regular slot adds all remaining samples there
          // and ends the sequence.
          if ((!_allowExtraIntervalBeyondMax)
            && index == countDataMinus - 1)
          {
            if (0 < countRemaining)
            {
              _counter[wideIndex] += countRemaining;
              _listIntervalCount[_index][wideIndex] += countRemaining;
            }

            status = false;
          }

          break;
        }
      }

      // With an extra slot, a value beyond all regular bounds takes its own weight plus every
      // remaining sample.
      if (_allowExtraIntervalBeyondMax
          && index == countDataMinus)
      {
        counter += countRemaining;

        _index = index;
        _counter[wideIndex] += counter;
        _listIntervalCount[_index][wideIndex] += counter;
        status = false;
      }
      return status;
    }

    /// <summary>
    /// Updates the slot chosen in _index plus counter, max, min and total for one wide index.
    /// </summary>
    private void IncrementCount(double value, byte wideIndex, double counter)
    {
      _listIntervalCount[_index][wideIndex] += counter;

      // The first sample for an index sets max and min directly; comparing against the initial 0
      // would otherwise keep 0 as the minimum for positive data.
      if (0 < _counter[wideIndex])
      {
        _counter[wideIndex] += counter;
        if (value > _max[wideIndex])
          _max[wideIndex] = value;
        if (value < _min[wideIndex])
          _min[wideIndex] = value;
      }
      else
      {
        _counter[wideIndex] = counter;
        _max[wideIndex] = value;
        _min[wideIndex] = value;
      }
      // Total accumulates value times weight, so a weight of 2.5 on value 40 adds 100.
      _total[wideIndex] += value * counter;
    }

    /// <summary>
    /// Used where only distribution counts matter; max, min and total are not touched.
    /// </summary>
    private void IncrementCounterOnly(byte wideIndex, double counter)
    {
      _listIntervalCount[_index][wideIndex] += counter;
      _counter[wideIndex] += counter;
    }

    /// <summary>
    /// Only another WideHistogramDataSampled is merged; any other measurement is ignored, as is a
    /// false result from Merge.
    /// </summary>
    public void Aggregate(IMeasurement measurement)
    {
      if (measurement is WideHistogramDataSampled data)
        Merge(data);
    }

    public void AggregateLight(IMeasurement measurement)
    {
      Aggregate(measurement);
    }

    public void Aggregate(double value)
    {
      Add(value, 0);
    }

    public void Aggregate(long value)
    {
      // The long is converted to double and added to wide index 0 with weight 1.
      Add(value, 0);
    }

    public void IncrementCounter(long incr = 1)
    {
    }

    public void DecrementCounter()
    {
    }

    /// <summary>
    /// Combines two histograms whose bounds may differ by merging both ascending bound lists; this
    /// [10,20,30] and other [20,40] give [10,20,30,40] with the counts at 20 summed.
    /// </summary>
    public void MergeFinalizedHistogram(WideHistogramDataSampled data)
    {
      int countData = _listIntervalCount?.Length ?? 0;
      int countDataOther = data._listIntervalCount?.Length ?? 0;

      // An empty histogram takes over the other's slots; Array.Copy copies references, so both
      // instances then share the same slot objects.
      if (0 == countData)
      {
        _listIntervalCount = new WideDataSampled[countDataOther];
        _listIntervalMax = new double[countDataOther];

        Array.Copy(data._listIntervalCount, _listIntervalCount, countDataOther);
        Array.Copy(data._listIntervalMax, _listIntervalMax, countDataOther);
      }
      else if (0 < countDataOther)
      {
        int index = 0;
        int indexOther = 0;
        double intervalMax = _listIntervalMax[index];
        double intervalMaxOther = data._listIntervalMax[indexOther];

        int maxCountData = Math.Max(countData, countDataOther);

        List<WideDataSampled> listCount = new List<WideDataSampled>(maxCountData);
        List<double> listMax = new List<double>(maxCountData);

        // Merge-sort walk; each branch also checks its index so a stale bound from an exhausted
        // list is never used.
        while (index < countData || indexOther < countDataOther)
        {
          if (intervalMax == intervalMaxOther &&
              index < countData &&
              indexOther < countDataOther)
          {
            // Equal bounds are summed into this instance's existing slot object, which is reused
            // in the new list.
            WideDataSampled counter = _listIntervalCount[index];
            counter.Add(data._listIntervalCount[indexOther]);
            listCount.Add(counter);
            listMax.Add(intervalMax);

            if (++index < countData)
              intervalMax = _listIntervalMax[index];
            if (++indexOther < countDataOther)
              intervalMaxOther = data._listIntervalMax[indexOther];
          }
          else if (((intervalMax < intervalMaxOther) ||
                     indexOther >= countDataOther) &&
                    index < countData)
          {
            // Slots taken from either side keep their existing objects rather than copies.
            listCount.Add(_listIntervalCount[index]);
            listMax.Add(intervalMax);

            if (++index < countData)
              intervalMax = _listIntervalMax[index];
          }
          else
          {
            listCount.Add(data._listIntervalCount[indexOther]);
            listMax.Add(intervalMaxOther);

            if (++indexOther < countDataOther)
              intervalMaxOther = data._listIntervalMax[indexOther];
          }
        }
        // The arrays are replaced; interval count, size and flags remain those of this instance.
        _listIntervalCount = listCount.ToArray();
        _listIntervalMax = listMax.ToArray();
      }

      // Statistics are combined only when the other side has slots: counters and totals add, and
      // max and min keep the larger and smaller per index.
      if (0 < countDataOther)
      {
        _counter.Add(data._counter);
        _total.Add(data._total);

        _max.Max(data._max);
        _min.Min(data._min);
      }
    }

    /// <summary>
    /// Adds counts slot by slot when both have the same slot count, returning false and changing
    /// nothing otherwise; the bounds themselves are not compared.
    /// </summary>
    public bool Merge(WideHistogramDataSampled data)
    {
      int countData = _listIntervalCount?.Length ?? 0;
      int countDataOther = data._listIntervalCount?.Length ?? 0;
      bool merged = countData == countDataOther;

      if (merged)
      {
        for (int index = 0; index < countData; ++index)
        {
          _listIntervalCount[index].Add(data._listIntervalCount[index]);
        }
        _counter.Add(data._counter);
        _total.Add(data._total);

        _max.Max(data._max);
        _min.Min(data._min);
      }

      return merged;
    }

    /// <summary>
    /// Flag values are positive single bits, so a nonzero masked result means the bit is set.
    /// </summary>
    private bool HasFlag(Flags flag)
    {
      return (0 < (_bitFlags & flag));
    }

    /// <summary>
    /// Resets the configuration and replaces counter, total, max and min with fresh zeroed vectors
    /// before rebuilding the slots.
    /// </summary>
    private void Initialize(ushort intervals, int intervalSize, double dataMax, double dataMin, Flags bitFlags)
    {
      BitFlags = bitFlags;
      _dataMax = dataMax;
      _dataMin = dataMin;

      // The range is passed by reference to MathUtility.VerifyRange before any bound is computed
      // from it.
      MathUtility.VerifyRange(ref _dataMin, ref _dataMax);

      _intervals = intervals;
      _intervalSize = intervalSize;

      _max = CreateWideDataDouble();
      _min = CreateWideDataDouble();
      _total = CreateWideDataDouble();
      _counter = CreateWideData();

      Initialize();
    }

    private WideDataSampled CreateWideData()
    {
      return new WideDataSampled(_width);
    }

    private WideDataSampled CreateWideDataDouble()
    {
      return new WideDataSampled(_width);
    }

    /// <summary>
    /// Builds _listIntervalCount and _listIntervalMax from the current range, interval count,
    /// interval size and cached flags, replacing any earlier slots and counts.
    /// </summary>
    private void Initialize()
    {
      double max = _dataMax;
      int len = _intervals;

      if (0 < _intervalSize)
      {
        // A positive interval size always means linear spacing, so the logarithmic flag is cleared
        // through BitFlags, which also updates _isLogarithmic.
        BitFlags &= ~WideHistogramDataSampled.Flags.IsLogarithmic;

        // Without an extra slot the count comes from the size: range 0 to 1000 with size 100 gives
        // ceil(10) = 10 intervals, and a range no wider than one size gives 1.
        if (!_allowExtraIntervalBeyondMax || 0 == len)
        {
          double diff = (_dataMax - _dataMin);
          if (_intervalSize < diff)
            len = (ushort)Math.Ceiling(diff / _intervalSize);
          else
            len = 1;
        }
        else
        {
          //reset mins and max to be multiple of interval size
          _dataMin = Math.Floor(_dataMin / _intervalSize) * _intervalSize;
          // With an extra slot the range snaps to the size grid: min 50, size 100 and 5 intervals
          // give min 0 and max 500.
          _dataMax = _dataMin + _intervalSize * len;

          // If the requested max (400 in that example) lies below the snapped max, every value
          // fits the regular slots and the extra-slot flag is cleared, so no extra slot is
          // allocated below.
          if (max < _dataMax)
          {
            BitFlags &= ~WideHistogramDataSampled.Flags.AllowExtraIntervalBeyondMax;
          }
        }
      }

      // Keeps the regular slot count between 1 and MaxIntervals.
      len = (ushort)Math.Max(1, Math.Min(MaxIntervals, len));

      int count = 0;
      int index = _allowZeroInterval ? 1 : 0;
      // Total length adds the zero slot and extra slot to the regular ones: 10 regular intervals
      // with both flags give 12 slots.
      int totalLen = len + index + (_allowExtraIntervalBeyondMax ? 1 : 0);
      _listIntervalCount = new WideDataSampled[totalLen];
      _listIntervalMax = new double[totalLen];

      double max2;
      double startValue;
      double min;
      if (!_isLogarithmic)
      {
        max2 = _dataMax;
        startValue = max2;
        min = _dataMin;
      }
      else
      {
        // Logarithmic spacing works on base-10 exponents with the range clamped to at least 1: min
        // 1, max 1000 and 3 intervals give exponents 0 to 3 in steps of 1.
        max2 = Math.Max(1, _dataMax);
        startValue = Math.Log10(max2);
        min = Math.Log10(Math.Max(1, _dataMin));
      }

      // interval size of zero means we divide the difference between max and min by interval count
      double value = _intervalSize == 0 ? ((startValue - min) / len) : _intervalSize;

      // round to nearest integer if NOT logarithmic - we ALWAYS want linear descrete histogram 
      if (!_isLogarithmic && _intervalSize == 0)
        value = Math.Round(value);

      // The zero slot gets counts but no bound assignment, so its bound stays 0 and the add scan
      // sends values at or below 0 there.
      if (_allowZeroInterval)
        _listIntervalCount[0] = CreateWideData();

      // Intermediate bounds are min plus multiples of the step; linear 0 to 1000 in 4 intervals
      // gives 250, 500 and 750, and the logarithmic example gives 10 and 100.
      if (1 < len && 0 < value && 0 < max2)
      {
        if (!_isLogarithmic)
        {
          for (; count < (len - 1); ++count)
          {
            double v = (value * (count + 1)) + min;

            _listIntervalCount[index] = CreateWideData();
            _listIntervalMax[index++] = v;
          }
        }
        else
        {
          for (; count < (len - 1); ++count)
          {
            double v = (value * (count + 1)) + min;

            _listIntervalCount[index] = CreateWideData();
            _listIntervalMax[index++] = Math.Pow(10, v);
          }
        }
      }

      // The last regular slot always gets the maximum itself (1000 in both examples), avoiding
      // rounding drift in the top bound.
      _listIntervalCount[index] = CreateWideData();
      _listIntervalMax[index++] = max2;

      // The extra slot gets counts but keeps bound 0, which is why the scans and percentile
      // lookups skip it.
      if (_allowExtraIntervalBeyondMax)
        _listIntervalCount[index] = CreateWideData();
    }

    /// <summary>
    /// Changes only the raw bits; the callers set the matching cached boolean themselves.
    /// </summary>
    private void SetFlag(WideHistogramDataSampled.Flags flag, bool doAdd)
    {
      if (doAdd)
        _bitFlags |= flag;
      else
        _bitFlags = (_bitFlags & ~flag);
    }

    /// <summary>
    /// Overwrites min, max and total for one wide index without touching counts.
    /// </summary>
    private void SetMinMaxTotal(byte wideIndex, double min, double max, double total)
    {
      _min[wideIndex] = min;
      _max[wideIndex] = max;
      _total[wideIndex] = total;
    }

    /// <summary>
    /// Fixed-length vector of doubles, one entry per wide index, used for slot counts and for the
    /// counter, total, max and min statistics.
    /// </summary>
    [DataContract]
    public class WideDataSampled: IBinaryReaderWriter, ICloneable, 
        IEquatable<WideDataSampled>, IJsonReaderWriter, IMonitorHeaderContentFooter, IRandomize
    {
      public const string ClassName = "WideDataSampled";
      public const string RandomizeValueKey = "WideDataSampled.Value";
      
      private static readonly RandomizeParameter RandomizeValue = new(RandomizeValueKey, 0, 100000);

      /// <summary>
      /// Its length is fixed at construction; the readers fill exactly this many entries, and Add,
      /// Max and Min walk this length.
      /// </summary>
      private double[] _data;

      [DataMember]
      public double[] Data { get => _data; set { } }

      public WideDataSampled(byte width)
      {
        _data = new double[width];
      }

      /// <summary>
      /// Makes an independent array of the same length as the source.
      /// </summary>
      public WideDataSampled(WideDataSampled copyFrom)
      {
        int len = copyFrom._data.Length;
        _data = new double[len];
        Array.Copy(copyFrom._data, _data, len);
      }
      /// <summary>
      /// An index outside the width throws, as the underlying array does.
      /// </summary>
      public double this[int index]
      {
        get => _data[index];
        set => _data[index] = value;
      }

      public object Clone()
      {
        return new WideDataSampled(this);
      }
      /// <summary>
      /// Writes only the values, with no length prefix, so the reader must already have a vector of
      /// the same width.
      /// </summary>
      public void Write(BinaryWriter writer)
      {
        int len = _data.Length;
        for (int index = 0; index < len; ++index)
        {
          writer.Write(_data[index]);
        }
      }
      public void Write(out JsonObject writer)
      {
        int len = _data.Length;
        var list = new List<JsonObject>(len);
        for (int index = 0; index < len; ++index)
        {
          list.Add(new JsonObject(_data[index]));
        }
        writer = new JsonObject(list);
      }

      /// <summary>
      /// Fills the existing array; the width comes from the owning histogram, not from the stream.
      /// </summary>
      public void Read(BinaryReader reader)
      {
        int len = _data.Length;
        for (int index = 0; index < len; ++index)
        {
          _data[index] = reader.ReadDouble();
        }
      }
      /// <summary>
      /// The JSON array must have exactly as many entries as this vector.
      /// </summary>
      public void Read(JsonObject reader)
      {
        int len = _data.Length;
        reader.ValidateArray(len);
        IList<JsonObject> list = reader.ArrayObject;
        for (int index = 0; index < len; ++index)
        {
          _data[index] = list[index].FloatObject;
        }
      }

      /// <summary>
      /// Vectors of different length are never equal; otherwise every entry must match exactly.
      /// </summary>
      public bool Equals(WideDataSampled other)
      {
        int arrayLength = _data.Length;
        bool equals = arrayLength.Equals(other._data.Length);
        if (equals)
        {
          for (int index = 0; index < arrayLength; ++index)
          {
            equals = _data[index].Equals(other._data[index]);
            if (!equals)
              break;
          }
        }
        return equals;
      }

      /// <summary>
      /// Each entry gets an independent random value from the configured range.
      /// </summary>
      public void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
        int arrayLength = _data.Length;
        for (int index = 0; index < arrayLength; ++index)
        {
          _data[index] = RandomDouble(parameters, RandomizeValue);
        }
      }

      public string GetMonitorHeader(MonitorFormat format)
      {
        return GetMonitorHeader(format, null);
      }

      /// <summary>
      /// With a max it opens a table and writes a header row with a Count heading spanning the
      /// width plus a Max column; without one it only opens the table.
      /// </summary>
      public string GetMonitorHeader(MonitorFormat format, double? max)
      {
        HtmlWriter html = new HtmlWriter();
        if (max.HasValue)
          html.Table().Tr().AppendFormat("<th colspan={0}>Count<th>Max</th>", _data.Length).TrEnd();
        else
          html.Table();
        return html.ToString();
      }

      public string GetMonitorContent(MonitorFormat format)
      {
        return GetMonitorContent(format, null);
      }

      /// <summary>
      /// Writes one right-aligned row of the values to one decimal place, followed by the bound
      /// when one is given.
      /// </summary>
      public string GetMonitorContent(MonitorFormat format, double? max)
      {
        HtmlWriter html = new HtmlWriter();
        int len = _data.Length;
        html.Tr();
        for (int index = 0; index < len; ++index)
        {
          html.Td(_data[index].ToString("n1", CultureInfo.InvariantCulture), 
              "right");
        }
        if (max.HasValue)
          html.Td(max.Value.ToString("n1", CultureInfo.InvariantCulture), 
              "right");
        html.TrEnd();
        return html.ToString();
      }

      /// <summary>
      /// Closes the table opened by GetMonitorHeader.
      /// </summary>
      public string GetMonitorFooter(MonitorFormat format)
      {
        return HtmlUtility.TableEnd();
      }

      public void Clear()
      {
        int len = _data.Length;
        for (int index = 0; index < len; ++index)
        {
          _data[index] = 0;
        }
      }

      /// <summary>
      /// Adds element-wise over this vector's length, so the other vector must be at least as long.
      /// </summary>
      internal void Add(WideDataSampled other)
      {
        int len = _data.Length;
        for (int index = 0; index < len; ++index)
        {
          _data[index] += other._data[index];
        }
      }
      /// <summary>
      /// Scales every entry by the same whole number; Randomize uses it to turn slot counts into
      /// totals.
      /// </summary>
      internal void Mult(long value)
      {
        int len = _data.Length;
        for (int index = 0; index < len; ++index)
        {
          _data[index] *= value;
        }
      }
      /// <summary>
      /// Keeps the element-wise larger value; Min below keeps the smaller one.
      /// </summary>
      internal void Max(WideDataSampled other)
      {
        int len = _data.Length;
        for (int index = 0; index < len; ++index)
        {
          _data[index] = Math.Max(_data[index], other._data[index]);
        }
      }
      internal void Min(WideDataSampled other)
      {
        int len = _data.Length;
        for (int index = 0; index < len; ++index)
        {
          _data[index] = Math.Min(_data[index], other._data[index]);
        }
      }
      /// <summary>
      /// Copies as many entries as this vector holds, so the source must be at least that long.
      /// </summary>
      internal void CopyFrom(WideDataSampled other)
      {
        Array.Copy(other._data, _data, _data.Length);
      }
    }

    /// <summary>
    /// Bit values stored in _bitFlags and serialized as one byte.
    /// </summary>
    [Flags]
    public enum Flags: int
    {
      None = 0,
      IsLogarithmic = (1 << 0),
      AllowExtraIntervalBeyondMax = (1 << 1),
      AllowZeroInterval = (1 << 2)
    }
  }
}
