/*
 * Keeps a histogram with several parallel count columns, set by the width, over one shared list of
 * slot upper bounds, plus each column's count, total, minimum and maximum. A constructor, Read or
 * Randomize calls Initialize, which builds the slots from the interval count, interval size, data
 * range and flags: an optional leading zero slot, regular slots with linear or base-10 logarithmic
 * bounds, and an optional trailing overflow slot. The Add methods first choose a slot into the
 * shared _index field and then call IncrementCount or IncrementCounterOnly, so those two steps
 * must run in that order. Estimated statistics are cached by the Update methods, and the histogram
 * can be projected, merged and written as binary, JSON or HTML.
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
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

/// <summary>
/// _listIntervalCount and _listIntervalMax stay parallel, with one entry per slot. Each slot's
/// WideData has _width columns, and so do _counter, _total, _max and _min, so column k of every one
/// of them describes the same data series.
/// </summary>
[Serializable]
[DataContract]
public class WideHistogramData : BaseVersionedData, ICloneable, IEquatable<WideHistogramData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, IWideHistogramDataMeasurement, IThinMedianMeasurement, IAverageMeasurement, IMeasurement
{
    /// <summary>
    /// A fixed-width row of long counters, one per column. The width is set only by the
    /// constructor. Add, Mult, Max, Min and CopyFrom walk this instance's length and index the
    /// other operand with the same positions, so the other operand must be at least as wide.
    /// </summary>
    [DataContract]
    public class WideData : IBinaryReaderWriter, IBinaryReader, IBinaryWriter, ICloneable, IEquatable<WideData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IMonitorHeaderContentFooter, IMonitorHeader, IMonitorContent, IMonitorFooter, IRandomize
    {
        public const string ClassName = "WideData";

        public const string RandomizeValueKey = "WideData.Value";

        private long[] _data;

        /// <summary>
        /// The getter returns the internal array itself, not a copy, so writes through it change
        /// the counters directly.
        /// </summary>
        [DataMember]
        public long[] Data
        {
            get
            {
                return _data;
            }
            set
            {
            }
        }

        /// <summary>
        /// The width is a byte, so a row holds at most 255 columns. All counters start at zero.
        /// </summary>
        public WideData(byte width)
        {
            _data = new long[width];
        }

        /// <summary>
        /// Copies the element values into a new array, so later changes to either row leave the
        /// other unchanged.
        /// </summary>
        public WideData(WideData copyFrom)
        {
            int width = copyFrom._data.Length;
            _data = new long[width];
            Array.Copy(copyFrom._data, _data, width);
        }

        public long this[int index]
        {
            get
            {
                return _data[index];
            }
            set
            {
                _data[index] = value;
            }
        }

        public object Clone()
        {
            return new WideData(this);
        }

        /// <summary>
        /// Writes exactly width counters with no length prefix. The reader must therefore already
        /// have the same width, because Read loops over its own array length.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                BinaryFileUtility.WriteCounter(writer, _data[i]);
            }
        }

        /// <summary>
        /// Produces a JSON array with one number per column, in column order.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            int width = _data.Length;
            List<JsonObject> list = new List<JsonObject>(width);
            for (int i = 0; i < width; i++)
            {
                list.Add(new JsonObject(_data[i]));
            }
            writer = new JsonObject(list);
        }

        /// <summary>
        /// Fills the existing array in place. The number of counters read comes from the width
        /// given to the constructor, not from the stream.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] = BinaryFileUtility.ReadCounter(reader);
            }
        }

        /// <summary>
        /// The JSON array is checked against the current width with ValidateArray before any
        /// element is indexed. Each element is then read through IntegerObject.
        /// </summary>
        public void Read(JsonObject reader)
        {
            int width = _data.Length;
            reader.ValidateArray(width);
            IList<JsonObject> arrayObject = reader.ArrayObject;
            for (int i = 0; i < width; i++)
            {
                _data[i] = arrayObject[i].IntegerObject;
            }
        }

        /// <summary>
        /// Returns false straight away when the widths differ. Otherwise it compares column by
        /// column and stops at the first mismatch, so a row of 3 is never equal to a row of 2.
        /// </summary>
        public bool Equals(WideData other)
        {
            int width = _data.Length;
            bool isEqual = width.Equals(other._data.Length);
            if (isEqual)
            {
                for (int i = 0; i < width; i++)
                {
                    isEqual = _data[i].Equals(other._data[i]);
                    if (!isEqual)
                    {
                        break;
                    }
                }
            }
            return isEqual;
        }

        /// <summary>
        /// The default parameter handed to RandomizeUtility.RandomLong, together with the caller's
        /// dictionary, for every column in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter("WideData.Value", 0L, 100000L);

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] = RandomizeUtility.RandomLong(parameters, WideData.RandomizeValue);
            }
        }

        public string GetMonitorHeader(MonitorFormat format)
        {
            return GetMonitorHeader(format, null);
        }

        /// <summary>
        /// When max is given, this opens a table and writes a header row with one "Count" heading
        /// spanning all columns plus a "Max" column. Without max it only opens the table. In both
        /// cases the table is left open for GetMonitorFooter or the caller to close.
        /// </summary>
        public string GetMonitorHeader(MonitorFormat format, double? max)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            if (max.HasValue)
            {
                htmlWriter.Table().Tr().AppendFormat("<th colspan={0}>Count<th>Max</th>", _data.Length)
                    .TrEnd();
            }
            else
            {
                htmlWriter.Table();
            }
            return htmlWriter.ToString();
        }

        public string GetMonitorContent(MonitorFormat format)
        {
            return GetMonitorContent(format, null);
        }

        /// <summary>
        /// Emits a single row with every counter right-aligned in "n0" invariant format, for
        /// example 1234567 becomes "1,234,567". When max is present, a last cell shows it in "n1"
        /// format, such as "12.5".
        /// </summary>
        public string GetMonitorContent(MonitorFormat format, double? max)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            int width = _data.Length;
            htmlWriter.Tr();
            for (int i = 0; i < width; i++)
            {
                htmlWriter.Td(_data[i].ToString("n0", CultureInfo.InvariantCulture), "right");
            }
            if (max.HasValue)
            {
                htmlWriter.Td(max.Value.ToString("n1", CultureInfo.InvariantCulture), "right");
            }
            htmlWriter.TrEnd();
            return htmlWriter.ToString();
        }

        public string GetMonitorFooter(MonitorFormat format)
        {
            return HtmlUtility.TableEnd();
        }

        /// <summary>
        /// Zeroes every column in place and keeps the width.
        /// </summary>
        public void Clear()
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] = 0L;
            }
        }

        internal void Add(WideData other)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] += other._data[i];
            }
        }

        /// <summary>
        /// Multiplies every column by the same factor. Randomize uses this to turn a slot's counts
        /// into count times the slot bound before adding them to the totals.
        /// </summary>
        internal void Mult(long value)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] *= value;
            }
        }

        /// <summary>
        /// Keeps the larger value of each column pair. Merge uses it to combine per-column maxima.
        /// </summary>
        internal void Max(WideData other)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] = Math.Max(_data[i], other._data[i]);
            }
        }

        internal void Min(WideData other)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] = Math.Min(_data[i], other._data[i]);
            }
        }

        /// <summary>
        /// Copies only this row's length of values from other, so other must be at least as wide.
        /// </summary>
        internal void CopyFrom(WideData other)
        {
            Array.Copy(other._data, _data, _data.Length);
        }
    }

    /// <summary>
    /// The double counterpart of WideData, used for per-column totals, maxima and minima. Binary
    /// output writes each column with BinaryWriter.Write(double), one raw 8-byte value per column
    /// with no length prefix.
    /// </summary>
    [DataContract]
    public class WideDataDouble : IBinaryReaderWriter, IBinaryReader, IBinaryWriter, ICloneable, IEquatable<WideDataDouble>, IJsonReaderWriter, IJsonReader, IJsonWriter, IMonitorContent, IRandomize
    {
        public const string ClassName = "WideDataDouble";

        public const string RandomizeValueKey = "WideDataDouble.Value";

        private double[] _data;

        [DataMember]
        public double[] Data
        {
            get
            {
                return _data;
            }
            set
            {
            }
        }

        public WideDataDouble(byte width)
        {
            _data = new double[width];
        }

        public WideDataDouble(WideDataDouble copyFrom)
        {
            int width = copyFrom._data.Length;
            _data = new double[width];
            Array.Copy(copyFrom._data, _data, width);
        }

        public double this[int index]
        {
            get
            {
                return _data[index];
            }
            set
            {
                _data[index] = value;
            }
        }

        public object Clone()
        {
            return new WideDataDouble(this);
        }

        public void Write(BinaryWriter writer)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                writer.Write(_data[i]);
            }
        }

        public void Write(out JsonObject writer)
        {
            int width = _data.Length;
            List<JsonObject> list = new List<JsonObject>(width);
            for (int i = 0; i < width; i++)
            {
                list.Add(new JsonObject(_data[i]));
            }
            writer = new JsonObject(list);
        }

        public void Read(BinaryReader reader)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] = reader.ReadDouble();
            }
        }

        public void Read(JsonObject reader)
        {
            int width = _data.Length;
            reader.ValidateArray(width);
            IList<JsonObject> arrayObject = reader.ArrayObject;
            for (int i = 0; i < width; i++)
            {
                _data[i] = arrayObject[i].FloatObject;
            }
        }

        /// <summary>
        /// Uses double.Equals, which treats two NaN values as equal, unlike the == operator.
        /// </summary>
        public bool Equals(WideDataDouble other)
        {
            int width = _data.Length;
            bool isEqual = width.Equals(other._data.Length);
            if (isEqual)
            {
                for (int i = 0; i < width; i++)
                {
                    isEqual = _data[i].Equals(other._data[i]);
                    if (!isEqual)
                    {
                        break;
                    }
                }
            }
            return isEqual;
        }

        /// <summary>
        /// The default parameter handed to RandomizeUtility.RandomDouble, together with the
        /// caller's dictionary, for every column.
        /// </summary>
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter("WideDataDouble.Value", 0L, 100000L);

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] = RandomizeUtility.RandomDouble(parameters, WideDataDouble.RandomizeValue);
            }
        }

        /// <summary>
        /// Unlike WideData, this builds a complete table of its own: one row in "n1" invariant
        /// format, for example 1234.5 becomes "1,234.5".
        /// </summary>
        public string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            int width = _data.Length;
            htmlWriter.Table().Tr();
            for (int i = 0; i < width; i++)
            {
                htmlWriter.Td(_data[i].ToString("n1", CultureInfo.InvariantCulture));
            }
            htmlWriter.TrEnd().TableEnd();
            return htmlWriter.ToString();
        }

        public void Clear()
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] = 0.0;
            }
        }

        /// <summary>
        /// Adds long counts into double columns. Randomize relies on this to accumulate a slot's
        /// count times bound into _total.
        /// </summary>
        internal void Add(WideData other)
        {
            int width = _data.Length;
            long[] data = other.Data;
            for (int i = 0; i < width; i++)
            {
                _data[i] += data[i];
            }
        }

        internal void Add(WideDataDouble other)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] += other._data[i];
            }
        }

        /// <summary>
        /// Scales every column by value.
        /// </summary>
        internal void Mult(double value)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] *= value;
            }
        }

        /// <summary>
        /// Element-wise maximum and minimum. Merge and MergeFinalizedHistogram use them to combine
        /// column extremes.
        /// </summary>
        internal void Max(WideDataDouble other)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] = Math.Max(_data[i], other._data[i]);
            }
        }

        internal void Min(WideDataDouble other)
        {
            int width = _data.Length;
            for (int i = 0; i < width; i++)
            {
                _data[i] = Math.Min(_data[i], other._data[i]);
            }
        }

        internal void CopyFrom(WideDataDouble other)
        {
            Array.Copy(other._data, _data, _data.Length);
        }
    }

    /// <summary>
    /// Three independent bits, so every combination from 0 to 7 fits in the single byte written by
    /// Write. IsLogarithmic selects base-10 spaced bounds, AllowExtraIntervalBeyondMax adds a
    /// trailing overflow slot, and AllowZeroInterval adds a leading slot whose bound stays 0.0.
    /// </summary>
    [Flags]
    public enum Flags
    {
        None = 0x0,
        IsLogarithmic = 0x1,
        AllowExtraIntervalBeyondMax = 0x2,
        AllowZeroInterval = 0x4
    }

    public const byte CurrentVersionValue = 1;

    public const string ClassName = "WideHistogramData";

    public const string RandomizeVersionKey = "WideHistogramData.Version";

    public const string RandomizeBitFlagsKey = "WideHistogramData.BitFlags";

    public const string RandomizeCountDataKey = "WideHistogramData.CountData";

    public const string RandomizeCountKey = "WideHistogramData.Count";

    public const string RandomizeDataMaxKey = "WideHistogramData.DataMax";

    public const string RandomizeDataMinKey = "WideHistogramData.DataMin";

    public const string RandomizeIntervalsKey = "WideHistogramData.Intervals";

    public const string RandomizeIntervalSizeKey = "WideHistogramData.IntervalSize";

    public const string RandomizeMaxKey = "WideHistogramData.Max";

    public const string RandomizeMinKey = "WideHistogramData.Min";

    public const string RandomizeWidthKey = "WideHistogramData.Width";

    public static readonly ConfigParameterIntegerLimits IntervalLimits = new ConfigParameterIntegerLimits(10L, 2L, 1000L);

    public static readonly ConfigParameterIntegerLimits IntervalSizeLimits = new ConfigParameterIntegerLimits(0L, 0L, 1000000000L);

    /// <summary>
    /// The number of columns. CreateWideData and CreateWideDataDouble size every row from it, so it
    /// must be set before they run, as the constructors, Read and MergeFinalizedHistogram do.
    /// </summary>
    private byte _width;

    private double _dataMax;

    private double _dataMin;

    /// <summary>
    /// The stored flag bits. The three bool fields below cache the same bits for the Add and
    /// Initialize paths; the BitFlags setter and the flag properties keep them in step.
    /// </summary>
    private Flags _bitFlags;

    private int _intervalSize;

    private WideData[] _listIntervalCount;

    /// <summary>
    /// The requested interval count. When an interval size is set and there is no overflow slot,
    /// Initialize derives the real count from the data range without storing it back, so CountData
    /// can differ from this value.
    /// </summary>
    private ushort _intervals;

    /// <summary>
    /// Per-column number of added values. A count of zero marks the column as empty, and
    /// IncrementCount then seeds _max and _min from the first value.
    /// </summary>
    private WideData _counter;

    private WideDataDouble _max;

    private WideDataDouble _min;

    private WideDataDouble _total;

    private bool _allowExtraIntervalBeyondMax;

    private bool _allowZeroInterval;

    private bool _isLogarithmic;

    /// <summary>
    /// Cached statistics. They are null until an Update method runs, and Add, Merge and Clear do
    /// not refresh them.
    /// </summary>
    private double? _geometricMean;

    private double? _geometricStandardDeviation;

    private double? _median;

    private double? _standardDeviation;

    /// <summary>
    /// The slot picked by the most recent search. IncrementCount and IncrementCounterOnly write
    /// into this slot, so whatever sets it must run right before them.
    /// </summary>
    private int _index;

    /// <summary>
    /// The upper bound of each slot, parallel to _listIntervalCount. It is rebuilt by Initialize
    /// and never written to the binary stream.
    /// </summary>
    private double[] _listIntervalMax;

    [NonSerialized]
    private JsonObject _jsonTmp;

    /// <summary>
    /// The JSON form is a 12-element array, matching the list built in Write(out JsonObject) and
    /// the JsonSize property.
    /// </summary>
    private const byte JsonSizeV1 = 12;

    /// <summary>
    /// The setter changes both the flag bit and the cached bool but does not rebuild the slots. The
    /// layout follows a change only once Initialize runs again, which the constructors, Read and
    /// Randomize do.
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
    /// Column 0 only. For example, a total of 300 over 4 values gives 75. Returns 0.0 when the
    /// column is empty.
    /// </summary>
    public double Average
    {
        get
        {
            if (_counter[0] <= 0)
            {
                return 0.0;
            }
            return _total[0] / _counter[0];
        }
    }

    /// <summary>
    /// Counts every slot, including the zero slot and the overflow slot when present.
    /// </summary>
    public int CountData => _listIntervalCount.Length;

    [DataMember]
    public long Counter
    {
        get
        {
            return _counter[0];
        }
        set
        {
        }
    }

    public double CounterDouble
    {
        get
        {
            return _counter[0];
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

    /// <summary>
    /// Stores the bits first and then re-derives the cached bools through the flag property
    /// getters, which read _bitFlags. Initialize relies on this when it clears IsLogarithmic or
    /// AllowExtraIntervalBeyondMax with &amp;=.
    /// </summary>
    public Flags BitFlags
    {
        get
        {
            return _bitFlags;
        }
        private set
        {
            _bitFlags = value;
            if (_bitFlags != 0)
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

    [DataMember]
    public WideData[] ListIntervalCount
    {
        get
        {
            return _listIntervalCount;
        }
        set
        {
        }
    }

    [DataMember]
    public double[] ListIntervalMax
    {
        get
        {
            return _listIntervalMax;
        }
        set
        {
        }
    }

    [DataMember]
    public double Max
    {
        get
        {
            return _max[0];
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
            return _min[0];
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
            return _total[0];
        }
        set
        {
        }
    }

    /// <summary>
    /// Like the other nullable getters, this returns null when column 0 has no counts, rather than
    /// a zero that would read as real data.
    /// </summary>
    public double? TotalNullable
    {
        get
        {
            if (_counter[0] <= 0)
            {
                return null;
            }
            return _total[0];
        }
    }

    public WideData WideDataCounter => _counter;

    public WideDataDouble WideDataTotal => _total;

    [DataMember]
    public byte Width
    {
        get
        {
            return _width;
        }
        set
        {
        }
    }

    public double? AverageNullable
    {
        get
        {
            if (_counter[0] <= 0)
            {
                return null;
            }
            return _total[0] / _counter[0];
        }
    }

    /// <summary>
    /// Narrows the column-0 count to int.
    /// </summary>
    public int CounterMedian => (int)_counter[0];

    public double? CounterNullable => _counter[0];

    /// <summary>
    /// The version matches CurrentVersionValue, and JsonSize matches JsonSizeV1, the 12 entries
    /// read and written by the JSON methods.
    /// </summary>
    public override byte CurrentVersion => 1;

    public double? GeometricMeanNullable => _geometricMean;

    public double? GeometricStandardDeviationNullable => _geometricStandardDeviation;

    public int JsonSize => 12;

    public double? MaxNullable
    {
        get
        {
            if (_counter[0] <= 0)
            {
                return null;
            }
            return _max[0];
        }
    }

    public MeasurementClassType MeasurementClass => MeasurementClassType.WideHistogram;

    public double? MedianNullable => _median;

    public double? MinNullable
    {
        get
        {
            if (_counter[0] <= 0)
            {
                return null;
            }
            return _min[0];
        }
    }

    public double? StandardDeviationNullable => _standardDeviation;

    public double TotalDouble => _total[0];

    public double? TotalDoubleNullable
    {
        get
        {
            if (_counter[0] <= 0)
            {
                return null;
            }
            return _total[0];
        }
    }

    /// <summary>
    /// Casting the double total to long drops the fractional part toward zero.
    /// </summary>
    public long TotalLong => (long)_total[0];

    /// <summary>
    /// No weights are kept, so the weighted values are the same as the plain column-0 average and
    /// count.
    /// </summary>
    public double? WeightedAverageNullable => AverageNullable;

    public double? WeightedCounterNullable => CounterNullable;

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("WideHistogramData.Version", new long[1] { 1 });

    /// <summary>
    /// The range 0 to 7 covers every combination of the three flag bits.
    /// </summary>
    private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter("WideHistogramData.BitFlags", 0L, 7L);

    private static readonly RandomizeParameter RandomizeCountData = new RandomizeParameter("WideHistogramData.CountData", 2L, 20L);

    private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter("WideHistogramData.Count", new long[8] { 0L, 127L, 255L, 32767L, 65535L, 2147483647L, 4294967295L, 9223372036854775807L });

    private static readonly RandomizeParameter RandomizeDataMax = new RandomizeParameter("WideHistogramData.DataMax", 10000L, 100000L);

    private static readonly RandomizeParameter RandomizeDataMin = new RandomizeParameter("WideHistogramData.DataMin", 0L, 10000L);

    private static readonly RandomizeParameter RandomizeIntervals = new RandomizeParameter("WideHistogramData.Intervals", 10L, 100L);

    private static readonly RandomizeParameter RandomizeIntervalSize = new RandomizeParameter("WideHistogramData.IntervalSize", 100L, 1000L);

    private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter("WideHistogramData.Max", 50000L, 100000L);

    private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter("WideHistogramData.Min", 0L, 10L);

    private static readonly RandomizeParameter RandomizeWidth = new RandomizeParameter("WideHistogramData.Width", 1L, 10L);

    /// <summary>
    /// Initialize clamps the interval count to between 1 and 1000 using literals. The upper end
    /// matches MaxIntervals.
    /// </summary>
    internal const ushort MinIntervals = 2;

    internal const ushort MaxIntervals = 1000;

    /// <summary>
    /// Leaves every array null, so Read or Randomize must run before the instance is used for
    /// anything else.
    /// </summary>
    public WideHistogramData()
    {
    }

    public WideHistogramData(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax)
        : this(width, intervals, isLogarithmic, intervalSize, dataMax, 0.0, allowExtraIntervalBeyondMax: false, allowZeroInterval: false)
    {
    }

    /// <summary>
    /// Enables the overflow slot only when both intervals and intervalSize are positive.
    /// </summary>
    public WideHistogramData(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin)
        : this(width, intervals, isLogarithmic, intervalSize, dataMax, dataMin, 0 < intervals && 0 < intervalSize, allowZeroInterval: false)
    {
    }

    public WideHistogramData(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax)
        : this(width, intervals, isLogarithmic, intervalSize, dataMax, 0.0, allowExtraIntervalBeyondMax, allowZeroInterval: false)
    {
    }

    public WideHistogramData(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax, bool allowExtraIntervalBeyondMax, bool allowZeroInterval)
        : this(width, intervals, isLogarithmic, intervalSize, dataMax, 0.0, allowExtraIntervalBeyondMax, allowZeroInterval)
    {
    }

    /// <summary>
    /// The width is raised to at least 1. The three flag properties are set before Initialize, so
    /// _bitFlags already holds all three bits when it is passed in and reapplied. Example:
    /// intervals 4, linear, size 25, dataMax 100, dataMin 0 gives 4 slots with bounds 25, 50, 75
    /// and 100.
    /// </summary>
    public WideHistogramData(byte width, int intervals, bool isLogarithmic, int intervalSize, double dataMax, double dataMin, bool allowExtraIntervalBeyondMax, bool allowZeroInterval)
    {
        _width = Math.Max((byte)1, width);
        AllowExtraIntervalBeyondMax = allowExtraIntervalBeyondMax;
        AllowZeroInterval = allowZeroInterval;
        IsLogarithmic = isLogarithmic;
        Initialize((ushort)intervals, intervalSize, dataMax, dataMin, _bitFlags);
    }

    /// <summary>
    /// Rebuilds the slot layout from the source's settings and then copies its counts. The
    /// aggregate rows are replaced with copies, so the two histograms share no count storage.
    /// </summary>
    public WideHistogramData(WideHistogramData copyFrom)
        : base(copyFrom)
    {
        _width = copyFrom._width;
        Initialize(copyFrom._intervals, copyFrom._intervalSize, copyFrom._dataMax, copyFrom._dataMin, copyFrom._bitFlags);
        // Copies only up to the shorter slot list, in case Initialize lays the slots out
        // differently for this instance.
        for (int b = Math.Min(_listIntervalCount.Length, copyFrom._listIntervalCount.Length), i = 0; i < b; i++)
        {
            _listIntervalCount[i].CopyFrom(copyFrom._listIntervalCount[i]);
        }
        _counter = new WideData(copyFrom._counter);
        _max = new WideDataDouble(copyFrom._max);
        _min = new WideDataDouble(copyFrom._min);
        _total = new WideDataDouble(copyFrom._total);
    }

    /// <summary>
    /// Passes current version 1 and the version key to RandomizeUtility.GetVersionParameters.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
        return RandomizeUtility.GetVersionParameters(version, parameters, 1, "WideHistogramData.Version");
    }

    public object Clone()
    {
        return new WideHistogramData(this);
    }

    /// <summary>
    /// Opens the outer table and, when there are slots, writes a header row with "Details" followed
    /// by each slot's position. The table is left open for the content and footer.
    /// </summary>
    public override string GetMonitorHeader(MonitorFormat format)
    {
        HtmlWriter htmlWriter = new HtmlWriter();
        int countData = CountData;
        htmlWriter.Table();
        if (0 < countData)
        {
            htmlWriter.Tr().Th("Details");
            for (int i = 0; i < countData; i++)
            {
                htmlWriter.Th(i);
            }
            htmlWriter.TrEnd();
        }
        return htmlWriter.ToString();
    }

    /// <summary>
    /// Writes one row. Its first cell holds a nested table of the data range, the flags, the
    /// counter and the totals, maxima and minima rows. Each following cell holds one slot's counts.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
        HtmlWriter htmlWriter = new HtmlWriter();
        int countData = CountData;
        if (0 < countData)
        {
            htmlWriter.Tr().Td()
                .Table();
            htmlWriter.Tr().Td(HtmlUtility.Bold(HtmlUtility.Nobr("Data-Max")))
                .Td(_dataMax.ToString("n3", CultureInfo.InvariantCulture))
                .TrEnd();
            htmlWriter.Tr().Td(HtmlUtility.Bold(HtmlUtility.Nobr("Data-Min")))
                .Td(_dataMin.ToString("n3", CultureInfo.InvariantCulture))
                .TrEnd();
            // The flags row appears only when at least one bit is set.
            if (_bitFlags != 0)
            {
                htmlWriter.Tr().Td(HtmlUtility.Bold("Flags"))
                    .Td(EnumerationUtility.GetBitFlagsString<Flags>((long)_bitFlags, false, true))
                    .TrEnd();
            }
            htmlWriter.Tr().Td(HtmlUtility.Bold("Counter"))
                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _counter))
                .TrEnd();
            htmlWriter.Tr().Td(HtmlUtility.Bold("Totals"))
                .Td(_total.GetMonitorContent(format))
                .TrEnd();
            htmlWriter.Tr().Td(HtmlUtility.Bold("Max"))
                .Td(_max.GetMonitorContent(format))
                .TrEnd();
            htmlWriter.Tr().Td(HtmlUtility.Bold("Min"))
                .Td(_min.GetMonitorContent(format))
                .TrEnd();
            htmlWriter.TableEnd().TdEnd();
            // For each slot, WideData.GetMonitorHeader opens a table with Count and Max headings,
            // GetMonitorContent adds the row with the slot bound as Max, and TableEnd here closes
            // it.
            if (0 < countData)
            {
                for (int i = 0; i < countData; i++)
                {
                    double max = _listIntervalMax[i];
                    htmlWriter.Td().Append(_listIntervalCount[i].GetMonitorHeader(format, max));
                    htmlWriter.Append(_listIntervalCount[i].GetMonitorContent(format, max));
                    htmlWriter.TableEnd().TdEnd();
                }
            }
            htmlWriter.TrEnd();
        }
        return htmlWriter.ToString();
    }

    /// <summary>
    /// Anything that is not a WideHistogramData, including null, which fails the is pattern,
    /// returns 1. Histograms are ordered by their column-0 Average.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (!(obj is WideHistogramData other))
        {
            return 1;
        }
        return ComapreTo(other);
    }

    public int ComapreTo(WideHistogramData other)
    {
        return Average.CompareTo(other.Average);
    }

    public override bool Equals(object obj)
    {
        if (!(obj is WideHistogramData other))
        {
            return false;
        }
        return Equals(other);
    }

    /// <summary>
    /// Compares the width, the slot count, the counter, max, min and total rows, and then each
    /// slot's counts. Slot bounds, flags and the data range are not part of the comparison.
    /// </summary>
    public bool Equals(WideHistogramData other)
    {
        bool isEqual = _width.Equals(other._width) && CountData.Equals(other.CountData) && _counter.Equals(other._counter) && _max.Equals(other._max) && _min.Equals(other._min) && _total.Equals(other._total);
        int countData = CountData;
        if (isEqual && 0 < countData)
        {
            for (int i = 0; i < countData; i++)
            {
                isEqual = _listIntervalCount[i].Equals(other._listIntervalCount[i]);
                if (!isEqual)
                {
                    break;
                }
            }
        }
        return isEqual;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    /// <summary>
    /// The binary layout is: base fields, width, the flags byte, dataMax, dataMin, then the
    /// counter, total, max and min rows of width entries each, the interval count, the interval
    /// size when linear, every slot's counts, and an end-of-record marker. Read must mirror this
    /// order exactly.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        writer.Write(_width);
        writer.Write((byte)_bitFlags);
        writer.Write(_dataMax);
        writer.Write(_dataMin);
        _counter.Write(writer);
        _total.Write(writer);
        _max.Write(writer);
        _min.Write(writer);
        writer.Write(_intervals);
        if (!_isLogarithmic)
        {
            writer.Write(_intervalSize);
        }
        int countData = _listIntervalCount.Length;
        for (int i = 0; i < countData; i++)
        {
            _listIntervalCount[i].Write(writer);
        }
        BinaryFileUtility.WriteEndOfRecord(writer);
    }

    /// <summary>
    /// The interval-size position always holds a value, 0 when logarithmic, so the array keeps its
    /// 12 positions whatever the flags are.
    /// </summary>
    public void Write(out JsonObject writer)
    {
        List<JsonObject> list = new List<JsonObject>(12)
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
            new JsonObject(_isLogarithmic ? 0 : _intervalSize),
            JsonObject.ConvertListToJsonObject(_listIntervalCount)
        };
        writer = new JsonObject(list);
    }

    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        _width = reader.ReadByte();
        // Flags are read before the interval-size test, so _isLogarithmic matches the writer's and
        // decides whether the size field is present.
        BitFlags = (Flags)reader.ReadByte();
        _dataMax = reader.ReadDouble();
        _dataMin = reader.ReadDouble();
        // _width is read before the rows are created, so CreateWideData and CreateWideDataDouble
        // size each row to match the stream.
        _counter = CreateWideData();
        _counter.Read(reader);
        _total = CreateWideDataDouble();
        _total.Read(reader);
        _max = CreateWideDataDouble();
        _max.Read(reader);
        _min = CreateWideDataDouble();
        _min.Read(reader);
        _intervals = reader.ReadUInt16();
        // Logarithmic records carry no interval size, so the field is set to 0.
        if (!_isLogarithmic)
        {
            _intervalSize = reader.ReadInt32();
        }
        else
        {
            _intervalSize = 0;
        }
        // Bounds are not stored, so Initialize recreates the slots from the settings just read.
        // That gives the slot count the following reads depend on.
        Initialize();
        int countData = _listIntervalCount.Length;
        for (int i = 0; i < countData; i++)
        {
            _listIntervalCount[i].Read(reader);
        }
        BinaryFileUtility.ReadEndOfRecord(reader);
    }

    /// <summary>
    /// Reads the same positions that Write(out JsonObject) produces. Each row is rebuilt at the
    /// restored width before its JSON array is read into it.
    /// </summary>
    public void Read(JsonObject reader)
    {
        reader.ValidateArray(12);
        IList<JsonObject> arrayObject = reader.ArrayObject;
        int position = 0;
        Version = (byte)arrayObject[position++].IntegerObject;
        reader.ValidateArray(JsonSize);
        _width = (byte)arrayObject[position++].IntegerObject;
        BitFlags = (Flags)(int)arrayObject[position++].IntegerObject;
        _dataMax = arrayObject[position++].FloatObject;
        _dataMin = arrayObject[position++].FloatObject;
        _counter = CreateWideData();
        _counter.Read(arrayObject[position++]);
        _total = CreateWideDataDouble();
        _total.Read(arrayObject[position++]);
        _max = CreateWideDataDouble();
        _max.Read(arrayObject[position++]);
        _min = CreateWideDataDouble();
        _min.Read(arrayObject[position++]);
        _intervals = (ushort)arrayObject[position++].IntegerObject;
        _intervalSize = (int)arrayObject[position++].IntegerObject;
        Initialize();
        int countData = _listIntervalCount.Length;
        JsonObject jsonObject = arrayObject[position++];
        // The last element must be an array with exactly one entry per rebuilt slot.
        jsonObject.ValidateArray(countData);
        IList<JsonObject> arrayObject2 = jsonObject.ArrayObject;
        for (int i = 0; i < countData; i++)
        {
            _listIntervalCount[i].Read(arrayObject2[i]);
        }
    }

    /// <summary>
    /// Builds a random but self-consistent histogram. The layout comes from random settings, each
    /// slot gets random counts, and then the column counts and totals are derived from the slots.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
        _width = RandomizeUtility.RandomByte(parameters, RandomizeWidth);
        BitFlags = (Flags)RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);
        _dataMax = Math.Round(RandomizeUtility.RandomDouble(parameters, RandomizeDataMax));
        // A linear histogram gets a random interval size. A logarithmic one, which stores no size,
        // gets a random interval count instead.
        if (!_isLogarithmic)
        {
            _intervalSize = RandomizeUtility.RandomInt(parameters, RandomizeIntervalSize);
        }
        else
        {
            _intervals = RandomizeUtility.RandomUShort(parameters, RandomizeIntervals);
        }
        _dataMin = Math.Round(RandomizeUtility.RandomDouble(parameters, RandomizeDataMin));
        Initialize(_intervals, _intervalSize, _dataMax, _dataMin, _bitFlags);
        int countData = _listIntervalCount.Length;
        for (int i = 0; i < countData; i++)
        {
            _listIntervalCount[i].Randomize(parameters);
        }
        // Example: a slot with count 3 and bound 50 adds 3 to the counter and 150 to the total,
        // because the cloned row is multiplied by the truncated bound.
        for (int j = 0; j < countData; j++)
        {
            _counter.Add(_listIntervalCount[j]);
            WideData wideData = _listIntervalCount[j].Clone() as WideData;
            wideData.Mult((long)_listIntervalMax[j]);
            _total.Add(wideData);
        }
        // Maxima and minima are drawn on their own, independent of the slot bounds.
        _max.Randomize(parameters);
        _min.Randomize(parameters);
    }

    public double? GetPercentileNullable(double percentile)
    {
        return GetPercentileNullable(percentile, 0);
    }

    /// <summary>
    /// Walks the slots adding up counts and returns the upper bound of the first slot whose running
    /// count reaches the target rank. Returns null when the column is empty or the rank is never
    /// reached.
    /// </summary>
    public double? GetPercentileNullable(double percentile, byte wideIndex)
    {
        double? result = null;
        long totalCount = _counter[wideIndex];
        if (totalCount <= 0)
        {
            return result;
        }
        int countData = CountData;
        long cumulativeCount = 0L;
        // The target is one more than the index from MathUtility.GetPercentileIndexLong. Example:
        // counts 2, 3, 5 over bounds 10, 20, 30 with an index of 4 gives target 5, running counts
        // 2 and then 5, so the result is 20.
        long targetRank = 1 + MathUtility.GetPercentileIndexLong(percentile, totalCount);
        for (int i = 0; i < countData; i++)
        {
            cumulativeCount += _listIntervalCount[i][wideIndex];
            if (cumulativeCount >= targetRank)
            {
                result = _listIntervalMax[i];
                break;
            }
        }
        return result;
    }

    public double GetValue(int index)
    {
        return GetValue(index, 0);
    }

    /// <summary>
    /// Here index is a rank used directly, with no adjustment. Index 0 matches the first slot even
    /// when it is empty, because 0 &gt;= 0. A rank beyond the total count returns 0.0.
    /// </summary>
    public double GetValue(int index, byte wideIndex)
    {
        double result = 0.0;
        int countData = CountData;
        long cumulativeCount = 0L;
        for (int i = 0; i < countData; i++)
        {
            cumulativeCount += _listIntervalCount[i][wideIndex];
            if (cumulativeCount >= index)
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

    public void Update(bool updateGeometricStandardDeviation)
    {
        Update(updateGeometricStandardDeviation, 0);
    }

    /// <summary>
    /// Refreshes the cached median and then the standard deviation and geometric mean for one
    /// column. It does not touch the data itself.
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
    /// Uses each slot's upper bound as the value of everything counted in it, so the median is only
    /// as precise as the slot width.
    /// </summary>
    public void UpdateMedian(byte wideIndex)
    {
        int countData = _listIntervalCount.Length;
        long cumulativeCount = 0L;
        long totalCount = _counter[wideIndex];
        _median = null;
        if (0 >= totalCount)
        {
            return;
        }
        long lowerRank;
        long upperRank;
        // An even count averages ranks N/2 and N/2+1. An odd count uses the single middle rank,
        // for example N=5 gives rank 3.
        if (totalCount % 2 == 0L)
        {
            lowerRank = totalCount / 2;
            upperRank = lowerRank + 1;
        }
        else
        {
            upperRank = (lowerRank = (totalCount - 1) / 2 + 1);
        }
        // Example: counts 2 and 2 over bounds 10 and 20 (N=4, ranks 2 and 3). Slot 0 reaches rank
        // 2, so the median is 10. Slot 1 reaches rank 3, so the result is (10+20)/2 = 15. If both
        // ranks fall in the same slot, its bound is averaged with itself.
        for (int i = 0; i < countData; i++)
        {
            cumulativeCount += _listIntervalCount[i][wideIndex];
            if (cumulativeCount >= lowerRank && !_median.HasValue)
            {
                _median = _listIntervalMax[i];
                if (lowerRank == upperRank)
                {
                    break;
                }
            }
            if (cumulativeCount >= upperRank && _median.HasValue)
            {
                _median = (_median.Value + _listIntervalMax[i]) / 2.0;
                break;
            }
        }
    }

    public void UpdateStandardDeviation()
    {
        UpdateStandardDeviation(0);
    }

    /// <summary>
    /// A population standard deviation over slot upper bounds, divided by the total count. Example:
    /// counts 1 and 1 over bounds 10 and 20 with total 30 give an average of 15, squared deviations
    /// 25+25 = 50, then 50/2 = 25 and a result of 5.
    /// </summary>
    public void UpdateStandardDeviation(byte wideIndex)
    {
        long totalCount = _counter[wideIndex];
        _standardDeviation = null;
        if (0 >= totalCount)
        {
            return;
        }
        int countData = _listIntervalCount.Length;
        // The average is taken from column wideIndex.
        double average = _total[wideIndex] / totalCount;
        double sumSquaredDeviations = 0.0;
        // With only one slot there is no spread among bounds, so the deviation is 0.0.
        if (1 < countData)
        {
            for (int i = 0; i < countData; i++)
            {
                long intervalCount = _listIntervalCount[i][wideIndex];
                if (0 < intervalCount)
                {
                    sumSquaredDeviations += (double)intervalCount * Math.Pow((double)_listIntervalMax[i] - average, 2.0);
                }
            }
            sumSquaredDeviations /= totalCount;
            _standardDeviation = Math.Sqrt(sumSquaredDeviations);
        }
        else
        {
            _standardDeviation = 0.0;
        }
    }

    public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation)
    {
        UpdateStandardDeviationAndGeometricMean(updateGeometricStandardDeviation, 0);
    }

    /// <summary>
    /// Computes the standard deviation and the geometric mean in one pass over the slots. A second
    /// pass follows only when the geometric standard deviation is requested, because it needs the
    /// finished mean log.
    /// </summary>
    public void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation, byte wideIndex)
    {
        long totalCount = _counter[wideIndex];
        _geometricStandardDeviation = null;
        if (0 < totalCount)
        {
            int countData = _listIntervalCount.Length;
            long positiveBoundCount = 0L;
            double average = _total[wideIndex] / totalCount;
            double sumSquaredDeviations = 0.0;
            double logWeightedSum = 0.0;
            if (1 < countData)
            {
                for (int i = 0; i < countData; i++)
                {
                    long intervalCount = _listIntervalCount[i][wideIndex];
                    if (0 < intervalCount)
                    {
                        double intervalMax = _listIntervalMax[i];
                        sumSquaredDeviations += (double)intervalCount * Math.Pow(intervalMax - average, 2.0);
                        if (0.0 < intervalMax)
                        {
                            // The log of each bound is weighted by its interval's count, matching
                            // the divisor, which counts every value.
                            logWeightedSum += (double)intervalCount * Math.Log(intervalMax);
                            positiveBoundCount += intervalCount;
                        }
                    }
                }
                sumSquaredDeviations /= totalCount;
                _standardDeviation = Math.Sqrt(sumSquaredDeviations);
                if (0 < positiveBoundCount)
                {
                    // Example: counts 1 and 1 over bounds 10 and 1000 give a mean natural log
                    // equal to ln 100, so the geometric mean is 100. Slots with a bound of zero or
                    // below are left out of both the sum and the divisor.
                    double meanLog = logWeightedSum / (double)positiveBoundCount;
                    _geometricMean = Math.Exp(meanLog);
                    if (updateGeometricStandardDeviation)
                    {
                        logWeightedSum = 0.0;
                        for (int i = 0; i < countData; i++)
                        {
                            long intervalCount = _listIntervalCount[i][wideIndex];
                            if (0 < intervalCount)
                            {
                                double intervalMax = _listIntervalMax[i];
                                if (0.0 < intervalMax)
                                {
                                    logWeightedSum += (double)intervalCount * Math.Pow(Math.Log(intervalMax) - meanLog, 2.0);
                                }
                            }
                        }
                        // Continuing the example: each log deviates by ln 10, so the root mean
                        // square is ln 10 and the geometric standard deviation is 10.
                        _geometricStandardDeviation = Math.Exp(Math.Sqrt(logWeightedSum / (double)positiveBoundCount));
                    }
                }
            }
            else
            {
                // With a single slot there is no spread of bounds, so the arithmetic average
                // stands in for the geometric mean.
                _geometricMean = _total[wideIndex] / totalCount;
                _standardDeviation = 0.0;
            }
            return;
        }
        // An empty column sets all three statistics back to null.
        _standardDeviation = null;
        _geometricMean = null;
    }

    public void UpdateGeometricMean(bool updateGeometricStandardDeviation)
    {
        UpdateGeometricMean(updateGeometricStandardDeviation, 0);
    }

    /// <summary>
    /// The same geometric-mean calculation as UpdateStandardDeviationAndGeometricMean, without
    /// touching the standard deviation.
    /// </summary>
    public void UpdateGeometricMean(bool updateGeometricStandardDeviation, byte wideIndex)
    {
        long totalCount = _counter[wideIndex];
        _geometricStandardDeviation = null;
        if (0 < totalCount)
        {
            int countData = _listIntervalCount.Length;
            long positiveBoundCount = 0L;
            double logWeightedSum = 0.0;
            double intervalMax;
            if (1 < countData)
            {
                for (int i = 0; i < countData; i++)
                {
                    long intervalCount = _listIntervalCount[i][wideIndex];
                    if (0 < intervalCount)
                    {
                        intervalMax = _listIntervalMax[i];
                        if (0.0 < intervalMax)
                        {
                            logWeightedSum += (double)intervalCount * Math.Log(intervalMax);
                            positiveBoundCount += intervalCount;
                        }
                    }
                }
                if (0 < positiveBoundCount)
                {
                    double meanLog = logWeightedSum / (double)positiveBoundCount;
                    _geometricMean = Math.Exp(meanLog);
                    if (updateGeometricStandardDeviation)
                    {
                        logWeightedSum = 0.0;
                        for (int i = 0; i < countData; i++)
                        {
                            long intervalCount = _listIntervalCount[i][wideIndex];
                            if (0 < intervalCount)
                            {
                                intervalMax = _listIntervalMax[i];
                                if (0.0 < intervalMax)
                                {
                                    logWeightedSum += (double)intervalCount * Math.Pow(Math.Log(intervalMax) - meanLog, 2.0);
                                }
                            }
                        }
                        _geometricStandardDeviation = Math.Exp(Math.Sqrt(logWeightedSum / (double)positiveBoundCount));
                    }
                }
            }
            else
            {
                _geometricMean = _total[wideIndex] / totalCount;
            }
        }
        else
        {
            _geometricMean = null;
        }
    }

    /// <summary>
    /// Projects one column using this histogram's own settings, with _allowZeroInterval passed as
    /// useMinOfZero.
    /// </summary>
    public HistogramData GenerateHistogram(byte wideIndex)
    {
        return GenerateHistogram(_intervals, _isLogarithmic, _intervalSize, _dataMax, _dataMin, _allowZeroInterval, _allowExtraIntervalBeyondMax, useIntervalsForPercentiles: false, wideIndex);
    }

    public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
    {
        return GenerateHistogram(intervals, isLogarithmic, intervalSize, dataMax, dataMin, useMinOfZero, allowExtraIntervalBeyondMax, useIntervalsForPercentiles, 0, isStutteredLogarithmic, stutteredHistogramBase10Multiple);
    }

    /// <summary>
    /// Builds a single-column HistogramData from column wideIndex. It returns null when the column
    /// is empty, and otherwise moves each slot's count to the new histogram at that slot's upper
    /// bound.
    /// </summary>
    public HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, byte wideIndex, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
    {
        long count = _counter[wideIndex];
        if (count == 0L)
        {
            return null;
        }
        int countData = CountData;
        // The overflow slot, when present, is the last one, so the last regular slot sits one
        // position earlier.
        int lastRegularIndex = (_allowExtraIntervalBeyondMax ? (countData - 2) : (countData - 1));
        double lastRegularMax = _listIntervalMax[lastRegularIndex];
        // An explicit dataMax is dropped when it is zero or negative, or when it lies beyond the
        // last regular bound while an overflow slot exists. The last regular bound then serves as
        // the maximum.
        if (dataMax.HasValue && (dataMax.Value <= 0.0 || (_allowExtraIntervalBeyondMax && dataMax.Value > lastRegularMax)))
        {
            dataMax = null;
        }
        double histogramMax = (dataMax.HasValue ? dataMax.Value : lastRegularMax);
        double histogramMin = (dataMin.HasValue ? dataMin.Value : (useMinOfZero ? 0.0 : _min[wideIndex]));
        // When the recorded maximum is beyond the chosen maximum and this histogram has an
        // overflow slot, the output gets one too, so those values still have a place.
        if (_allowExtraIntervalBeyondMax && !allowExtraIntervalBeyondMax && _max[wideIndex] > histogramMax)
        {
            allowExtraIntervalBeyondMax = true;
        }
        if (!dataMin.HasValue && histogramMin > histogramMax)
        {
            histogramMin = 0.0;
        }
        if (intervals <= 0 && 0 < _intervals)
        {
            intervals = _intervals;
        }
        // The output interval size is never smaller than this histogram's, since finer slots could
        // not be filled from coarser counts.
        if (intervalSize < _intervalSize)
        {
            intervalSize = _intervalSize;
        }
        // Rounds the range outward to whole intervals. Example: size 100, max 1234 becomes 1300,
        // min 57 becomes 0 and min 157 becomes 100.
        if (0 < intervalSize)
        {
            int remainder = (int)Math.Round(histogramMax) % intervalSize;
            if (0 < remainder)
            {
                histogramMax = histogramMax - (double)remainder + (double)intervalSize;
            }
            remainder = (int)Math.Round(histogramMin) % intervalSize;
            if (0 < remainder)
            {
                histogramMin -= remainder;
            }
        }
        // An explicit dataMax below the column's recorded maximum turns the overflow slot on for
        // the output.
        if (!allowExtraIntervalBeyondMax && dataMax.HasValue && dataMax.Value < _max[wideIndex])
        {
            allowExtraIntervalBeyondMax = true;
        }
        // Percentile mode forces a plain linear layout with no size, overflow or zero slot,
        // because its bounds are replaced just below.
        if (useIntervalsForPercentiles)
        {
            allowExtraIntervalBeyondMax = false;
            intervalSize = 0;
            isLogarithmic = false;
            useMinOfZero = false;
        }
        HistogramData histogramData = new HistogramData(intervals, isLogarithmic, intervalSize, histogramMax, histogramMin, allowExtraIntervalBeyondMax, useMinOfZero);
        int intervalIndex = 0;
        // Each bound is a percentile of this histogram. With 4 intervals the step is 25, so the
        // bounds are the 25th, 50th, 75th and 100th percentiles, and any missing percentile
        // becomes 0.0.
        if (useIntervalsForPercentiles)
        {
            intervals = histogramData.Intervals;
            double[] percentileBounds = new double[intervals];
            double percentileStep = 100.0 / (double)intervals;
            intervalIndex = 0;
            while (intervalIndex < intervals)
            {
                percentileBounds[intervalIndex] = GetPercentileNullable(percentileStep * (double)(intervalIndex + 1), wideIndex).GetValueOrDefault();
                intervalIndex++;
            }
            histogramData.ListIntervalMax = percentileBounds;
        }
        for (intervalIndex = 0; intervalIndex <= lastRegularIndex; intervalIndex++)
        {
            count = _listIntervalCount[intervalIndex][wideIndex];
            if (0 < count)
            {
                histogramData.AddOptimizedCounterOnly(_listIntervalMax[intervalIndex], count);
            }
        }
        // The overflow count is added straight into the output's last slot rather than being
        // placed by value.
        if (_allowExtraIntervalBeyondMax)
        {
            histogramData.ListIntervalCount[histogramData.ListIntervalCount.Length - 1] += _listIntervalCount[countData - 1][wideIndex];
        }
        // The counter-only adds above leave the output's min, max and total unset, so they are
        // copied from this column here.
        histogramData.SetMinMaxTotal(_min[wideIndex], _max[wideIndex], _total[wideIndex]);
        return histogramData;
    }

    public WideHistogramData GenerateWideHistogram(byte wideIndex1, byte wideIndex2)
    {
        return GenerateWideHistogram(_intervals, _isLogarithmic, _intervalSize, _dataMax, _dataMin, _allowZeroInterval, _allowExtraIntervalBeyondMax, wideIndex1, wideIndex2);
    }

    public WideHistogramData GenerateWideHistogram(int intervals, bool isLogarithmic, int intervalSize, bool useHistogramMinOfZero)
    {
        return GenerateWideHistogram(intervals, isLogarithmic, intervalSize, null, null, useHistogramMinOfZero, _allowExtraIntervalBeyondMax, 0, 1);
    }

    /// <summary>
    /// Builds a two-column WideHistogramData in which column 0 comes from wideIndex1 and column 1
    /// from wideIndex2. It returns null only when both columns are empty.
    /// </summary>
    public WideHistogramData GenerateWideHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, byte wideIndex1, byte wideIndex2)
    {
        long totalCount1 = _counter[wideIndex1];
        long totalCount2 = _counter[wideIndex2];
        if (totalCount1 == 0L && totalCount2 == 0L)
        {
            return null;
        }
        int countData = CountData;
        int lastRegularIndex = (_allowExtraIntervalBeyondMax ? (countData - 2) : (countData - 1));
        double lastRegularMax = _listIntervalMax[lastRegularIndex];
        if (dataMax.HasValue && (dataMax.Value <= 0.0 || (_allowExtraIntervalBeyondMax && dataMax.Value > lastRegularMax)))
        {
            dataMax = null;
        }
        // Unlike GenerateHistogram, the default maximum is the larger of the two columns' recorded
        // maxima, not the last regular bound.
        double histogramMax = (dataMax.HasValue ? dataMax.Value : Math.Max(_max[wideIndex1], _max[wideIndex2]));
        double histogramMin = (dataMin.HasValue ? dataMin.Value : (useMinOfZero ? 0.0 : Math.Min(_min[wideIndex1], _min[wideIndex2])));
        if (!dataMin.HasValue && histogramMin > histogramMax)
        {
            histogramMin = 0.0;
        }
        if (intervals <= 0 && 0 < _intervals)
        {
            intervals = _intervals;
        }
        if (intervalSize < _intervalSize)
        {
            intervalSize = _intervalSize;
        }
        if (0 < intervalSize)
        {
            int remainder = (int)Math.Round(histogramMax) % intervalSize;
            if (0 < remainder)
            {
                histogramMax = histogramMax - (double)remainder + (double)intervalSize;
            }
            remainder = (int)Math.Round(histogramMin) % intervalSize;
            if (0 < remainder)
            {
                histogramMin -= remainder;
            }
        }
        // An explicit dataMax below the second column's recorded maximum turns the overflow slot
        // on for the output.
        if (!allowExtraIntervalBeyondMax && dataMax.HasValue && dataMax.Value < _max[wideIndex2])
        {
            allowExtraIntervalBeyondMax = true;
        }
        WideHistogramData wideHistogramData = new WideHistogramData(2, intervals, isLogarithmic, intervalSize, histogramMax, histogramMin, allowExtraIntervalBeyondMax, useMinOfZero);
        // The zero slot is skipped when this histogram has one and useMinOfZero is false.
        int startIndex = ((useMinOfZero || !_allowZeroInterval) ? 0 : 1);
        for (int i = startIndex; i <= lastRegularIndex; i++)
        {
            WideData wideData = _listIntervalCount[i];
            long counter = wideData[wideIndex1];
            long counter2 = wideData[wideIndex2];
            if (0 < counter || 0 < counter2)
            {
                wideHistogramData.AddOptimizedCounterOnly(_listIntervalMax[i], 0, counter, 1, counter2);
            }
        }
        if (_allowExtraIntervalBeyondMax)
        {
            WideData wideData2 = _listIntervalCount[countData - 1];
            long overflowCount1 = wideData2[wideIndex1];
            long overflowCount2 = wideData2[wideIndex2];
            // The output's _index is pointed at its last slot directly, and IncrementCounterOnly
            // then adds the overflow counts there without a value search.
            wideHistogramData._index = wideHistogramData._listIntervalCount.Length - 1;
            if (0 < overflowCount1)
            {
                wideHistogramData.IncrementCounterOnly(0, overflowCount1);
            }
            if (0 < overflowCount2)
            {
                wideHistogramData.IncrementCounterOnly(1, overflowCount2);
            }
        }
        // Counter-only adds leave the new histogram's min, max and total untouched, so they are
        // set per column from the source columns.
        wideHistogramData.SetMinMaxTotal(0, _min[wideIndex1], _max[wideIndex1], _total[wideIndex1]);
        wideHistogramData.SetMinMaxTotal(1, _min[wideIndex2], _max[wideIndex2], _total[wideIndex2]);
        return wideHistogramData;
    }

    public ApdexData GenerateApdex(float threshold, float frustrationRatio)
    {
        return GenerateApdex(threshold, frustrationRatio, 0);
    }

    /// <summary>
    /// Feeds each non-empty slot's upper bound and count to ApdexData.CheckTolerance and then calls
    /// GenerateScore. Counts are capped at int.MaxValue to fit the int parameter.
    /// </summary>
    public ApdexData GenerateApdex(float threshold, float frustrationRatio, byte wideIndex)
    {
        ApdexData apdexData = new ApdexData(threshold, frustrationRatio);
        int countData = _listIntervalCount.Length;
        for (int i = 0; i < countData; i++)
        {
            int intervalCount = (int)Math.Min(2147483647L, _listIntervalCount[i][wideIndex]);
            if (0 < intervalCount)
            {
                double intervalMax = _listIntervalMax[i];
                apdexData.CheckTolerance(intervalMax, intervalCount);
            }
        }
        apdexData.GenerateScore();
        return apdexData;
    }

    /// <summary>
    /// Zeroes every count, total and extreme and drops _jsonTmp. Slot bounds and settings are kept,
    /// so the histogram can be refilled with the same layout. _index ends equal to the slot count.
    /// </summary>
    public void Clear()
    {
        int countData = CountData;
        _index = 0;
        _counter.Clear();
        _total.Clear();
        _min.Clear();
        _max.Clear();
        _jsonTmp = null;
        while (_index < countData)
        {
            _listIntervalCount[_index].Clear();
            _index++;
        }
    }

    /// <summary>
    /// A linear search for the first bound at or above value. The overflow slot is excluded because
    /// its bound is 0.0. Example: with bounds 25, 50, 75 and 100, the value 60 lands in slot 2
    /// (bound 75).
    /// </summary>
    public void Add(double value, byte wideIndex, long counter = 1L)
    {
        int countData = CountData;
        if (_allowExtraIntervalBeyondMax)
        {
            countData--;
        }
        _index = 0;
        while (_index < countData)
        {
            if (value <= _listIntervalMax[_index])
            {
                IncrementCount(value, wideIndex, counter);
                break;
            }
            _index++;
        }
        // With an overflow slot, countData was reduced by one, so an index that ran off the end
        // already equals the overflow slot's position. Without one, a value above every bound is
        // not counted.
        if (_index == countData && _allowExtraIntervalBeyondMax)
        {
            IncrementCount(value, wideIndex, counter);
        }
    }

    /// <summary>
    /// Uses the same slot search as Add but updates only the slot and the column count, not min,
    /// max or total.
    /// </summary>
    public void AddCounterOnly(double value, byte wideIndex, long counter = 1L)
    {
        int countData = CountData;
        if (_allowExtraIntervalBeyondMax)
        {
            countData--;
        }
        _index = 0;
        while (_index < countData)
        {
            if (value <= _listIntervalMax[_index])
            {
                IncrementCounterOnly(wideIndex, counter);
                break;
            }
            _index++;
        }
        if (_index == countData && _allowExtraIntervalBeyondMax)
        {
            IncrementCounterOnly(wideIndex, counter);
        }
    }

    /// <summary>
    /// Computes the slot directly from the fixed interval size instead of searching. Values above
    /// dataMax go to the overflow slot when there is one, and are otherwise not counted.
    /// </summary>
    public void AddOptimized(double value, byte wideIndex, long counter = 1L)
    {
        // Logarithmic bounds are not evenly spaced, and without a fixed interval size the step is
        // not stored, so the linear search is used instead of the direct index.
        if (_isLogarithmic || _intervalSize <= 0)
        {
            Add(value, wideIndex, counter);
            return;
        }
        if (value <= _dataMax)
        {
            if (value > _dataMin)
            {
                // Example: dataMin 0, size 25 and a zero slot give, for value 30, Ceiling(1.2)-1 =
                // 1, plus 1 for the zero slot, so slot 2 (bound 50). The value 25 gives 0+1, so
                // slot 1 (bound 25).
                _index = (int)(Math.Ceiling((value - _dataMin) / (double)_intervalSize) - 1.0) + (_allowZeroInterval ? 1 : 0);
            }
            else if (_allowZeroInterval && 0.0 < value)
            {
                // A positive value at or below dataMin goes to the first regular slot rather than
                // the zero slot. The zero slot, slot 0, is left for values of zero or below.
                _index = 1;
            }
            else
            {
                _index = 0;
            }
            IncrementCount(value, wideIndex, counter);
        }
        else if (_allowExtraIntervalBeyondMax)
        {
            _index = _listIntervalCount.Length - 1;
            IncrementCount(value, wideIndex, counter);
        }
    }

    /// <summary>
    /// Places one value into two columns with separate counts using the same slot arithmetic. Only
    /// the logarithmic case goes through the linear search.
    /// </summary>
    public void AddOptimized(double value, byte wideIndex1, long counter1, byte wideIndex2, long counter2)
    {
        if (_isLogarithmic)
        {
            Add(value, wideIndex1, counter1);
            Add(value, wideIndex2, counter2);
            return;
        }
        if (value <= _dataMax)
        {
            if (value > _dataMin)
            {
                _index = (int)(Math.Ceiling((value - _dataMin) / (double)_intervalSize) - 1.0) + (_allowZeroInterval ? 1 : 0);
            }
            else if (_allowZeroInterval && 0.0 < value)
            {
                _index = 1;
            }
            else
            {
                _index = 0;
            }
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

    /// <summary>
    /// The counter-only two-column form that GenerateWideHistogram uses. Min, max and total must be
    /// set afterwards with SetMinMaxTotal.
    /// </summary>
    public void AddOptimizedCounterOnly(double value, byte wideIndex1, long counter1, byte wideIndex2, long counter2)
    {
        if (_isLogarithmic)
        {
            AddCounterOnly(value, wideIndex1, counter1);
            AddCounterOnly(value, wideIndex2, counter2);
            return;
        }
        if (value <= _dataMax)
        {
            if (value > _dataMin)
            {
                _index = (int)(Math.Ceiling((value - _dataMin) / (double)_intervalSize) - 1.0) + (_allowZeroInterval ? 1 : 0);
            }
            else if (_allowZeroInterval && 0.0 < value)
            {
                _index = 1;
            }
            else
            {
                _index = 0;
            }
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

    /// <summary>
    /// A search for ascending input. The caller keeps index between calls, so each search resumes
    /// where the last one stopped. A false return means the last regular or overflow slot was
    /// reached and countRemaining was put there as well. Min, max and total are not updated.
    /// </summary>
    public bool Add(double value, ref int index, int countRemaining, byte wideIndex, long counter = 1L)
    {
        bool result = true;
        int countData = CountData;
        int regularSlotCount = countData;
        if (_allowExtraIntervalBeyondMax)
        {
            regularSlotCount--;
        }
        while (index < regularSlotCount)
        {
            if (value <= _listIntervalMax[index])
            {
                _index = index;
                _counter[wideIndex] += counter;
                _listIntervalCount[_index][wideIndex] += counter;
                // Example: bounds 10, 20 and 30 with no overflow. The value 25 stops at index 2,
                // the last slot, so countRemaining joins it and false tells the caller to stop.
                if (!_allowExtraIntervalBeyondMax && index == regularSlotCount - 1)
                {
                    if (0 < countRemaining)
                    {
                        _counter[wideIndex] += countRemaining;
                        _listIntervalCount[_index][wideIndex] += countRemaining;
                    }
                    result = false;
                }
                break;
            }
            index++;
        }
        if (_allowExtraIntervalBeyondMax && index == regularSlotCount)
        {
            // The current value's own counter and countRemaining both go to the overflow slot.
            counter += countRemaining;
            _index = index;
            _counter[wideIndex] += counter;
            _listIntervalCount[_index][wideIndex] += counter;
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Adds to the slot at _index and updates the column's count, extremes and total. _index must
    /// already point at the right slot.
    /// </summary>
    private void IncrementCount(double value, byte wideIndex, long counter)
    {
        _listIntervalCount[_index][wideIndex] += counter;
        // An empty column still holds the zero values left by creation or Clear, so its first
        // value seeds count, max and min. Otherwise a zero min would never be replaced by a
        // positive value.
        if (0 < _counter[wideIndex])
        {
            _counter[wideIndex] += counter;
            if (value > _max[wideIndex])
            {
                _max[wideIndex] = value;
            }
            if (value < _min[wideIndex])
            {
                _min[wideIndex] = value;
            }
        }
        else
        {
            _counter[wideIndex] = counter;
            _max[wideIndex] = value;
            _min[wideIndex] = value;
        }
        // The total grows by value once per counted occurrence, so a call with counter 5 adds
        // value five times.
        _total[wideIndex] += value * counter;
    }

    /// <summary>
    /// Only the slot and the column count change. Callers set min, max and total afterwards through
    /// SetMinMaxTotal.
    /// </summary>
    internal void IncrementCounterOnly(byte wideIndex, long counter)
    {
        _listIntervalCount[_index][wideIndex] += counter;
        _counter[wideIndex] += counter;
    }

    /// <summary>
    /// Only another WideHistogramData is merged. Any other measurement, or one with a different
    /// slot count that Merge refuses, leaves this histogram unchanged.
    /// </summary>
    public void Aggregate(IMeasurement measurement)
    {
        if (measurement is WideHistogramData data)
        {
            Merge(data);
        }
    }

    public void AggregateLight(IMeasurement measurement)
    {
        Aggregate(measurement);
    }

    /// <summary>
    /// Adds a single occurrence to column 0 through the linear-search Add.
    /// </summary>
    public void Aggregate(double value)
    {
        Add(value, 0);
    }

    public void Aggregate(long value)
    {
        Add(value, 0);
    }

    public void IncrementCounter(long incr = 1L)
    {
    }

    public void DecrementCounter()
    {
    }

    /// <summary>
    /// Merges histograms whose slot bounds may differ. When this one has no slots it takes data's
    /// layout. Otherwise the two ascending bound lists are combined into their union, and slots
    /// with equal bounds have their counts summed.
    /// </summary>
    public void MergeFinalizedHistogram(WideHistogramData data)
    {
        int thisCount = _listIntervalCount?.Length ?? 0;
        int dataCount = data._listIntervalCount?.Length ?? 0;
        if (thisCount == 0)
        {
            // Array.Copy copies the references, so after this branch this histogram and data hold
            // the same WideData slot objects. The counter and total start at zero, so the
            // additions at the end bring in data's values once.
            _listIntervalCount = new WideData[dataCount];
            _listIntervalMax = new double[dataCount];
            _width = data._width;
            _counter = CreateWideData();
            _total = CreateWideDataDouble();
            _max = new WideDataDouble(data._max);
            _min = new WideDataDouble(data._min);
            Array.Copy(data._listIntervalCount, _listIntervalCount, dataCount);
            Array.Copy(data._listIntervalMax, _listIntervalMax, dataCount);
        }
        else if (dataCount > 0)
        {
            int thisIndex = 0;
            int dataIndex = 0;
            double thisBound = _listIntervalMax[thisIndex];
            double dataBound = data._listIntervalMax[dataIndex];
            int capacity = Math.Max(thisCount, dataCount);
            List<WideData> mergedCounts = new List<WideData>(capacity);
            List<double> mergedBounds = new List<double>(capacity);
            // Example: bounds 10 and 20 with counts 1 and 2, merged with bounds 20 and 30 with
            // counts 4 and 8, give bounds 10, 20 and 30 with counts 1, 6 and 8. Slots found only
            // in data are taken by reference.
            while (thisIndex < thisCount || dataIndex < dataCount)
            {
                // Once one side is used up, its bound variable keeps its last value, so every
                // branch also checks the indexes before touching that side.
                if (thisBound == dataBound && thisIndex < thisCount && dataIndex < dataCount)
                {
                    WideData item = _listIntervalCount[thisIndex];
                    item.Add(data._listIntervalCount[dataIndex]);
                    mergedCounts.Add(item);
                    mergedBounds.Add(thisBound);
                    thisIndex++;
                    if (thisIndex < thisCount)
                    {
                        thisBound = _listIntervalMax[thisIndex];
                    }
                    dataIndex++;
                    if (dataIndex < dataCount)
                    {
                        dataBound = data._listIntervalMax[dataIndex];
                    }
                }
                else if ((thisBound < dataBound || dataIndex >= dataCount) && thisIndex < thisCount)
                {
                    mergedCounts.Add(_listIntervalCount[thisIndex]);
                    mergedBounds.Add(thisBound);
                    thisIndex++;
                    if (thisIndex < thisCount)
                    {
                        thisBound = _listIntervalMax[thisIndex];
                    }
                }
                else
                {
                    mergedCounts.Add(data._listIntervalCount[dataIndex]);
                    mergedBounds.Add(dataBound);
                    dataIndex++;
                    if (dataIndex < dataCount)
                    {
                        dataBound = data._listIntervalMax[dataIndex];
                    }
                }
            }
            _listIntervalCount = mergedCounts.ToArray();
            _listIntervalMax = mergedBounds.ToArray();
        }
        // Column aggregates are combined only when data actually had slots.
        if (dataCount > 0)
        {
            _counter.Add(data._counter);
            _total.Add(data._total);
            _max.Max(data._max);
            _min.Min(data._min);
        }
    }

    /// <summary>
    /// Merges only when both histograms have the same number of slots; the bounds themselves are
    /// not compared. Counts are added slot by slot and column by column. Returns false, with
    /// nothing changed, when the slot counts differ.
    /// </summary>
    public bool Merge(WideHistogramData data)
    {
        int thisCount = _listIntervalCount?.Length ?? 0;
        int dataCount = data._listIntervalCount?.Length ?? 0;
        bool canMerge = thisCount == dataCount;
        if (canMerge)
        {
            for (int i = 0; i < thisCount; i++)
            {
                _listIntervalCount[i].Add(data._listIntervalCount[i]);
            }
            // An empty column still holds zero extremes, so data's are copied in first. Otherwise
            // a zero min would beat data's real minimum, for example 5, in the Min call below.
            for (int j = 0; j < _width; j++)
            {
                if (_counter[j] <= 0)
                {
                    _max[j] = data._max[j];
                    _min[j] = data._min[j];
                }
            }
            _counter.Add(data._counter);
            _total.Add(data._total);
            _max.Max(data._max);
            _min.Min(data._min);
        }
        return canMerge;
    }

    private bool HasFlag(Flags flag)
    {
        return 0 < (_bitFlags & flag);
    }

    /// <summary>
    /// Stores the settings and starts the aggregate rows from zero at the current _width. dataMin
    /// and dataMax go through MathUtility.VerifyRange by reference before Initialize() lays out the
    /// slots from them.
    /// </summary>
    private void Initialize(ushort intervals, int intervalSize, double dataMax, double dataMin, Flags bitFlags)
    {
        BitFlags = bitFlags;
        _dataMax = dataMax;
        _dataMin = dataMin;
        MathUtility.VerifyRange(ref _dataMin, ref _dataMax);
        _intervals = intervals;
        _intervalSize = intervalSize;
        _max = CreateWideDataDouble();
        _min = CreateWideDataDouble();
        _total = CreateWideDataDouble();
        _counter = CreateWideData();
        Initialize();
    }

    private WideData CreateWideData()
    {
        return new WideData(_width);
    }

    private WideDataDouble CreateWideDataDouble()
    {
        return new WideDataDouble(_width);
    }

    /// <summary>
    /// Derives the slot count, the slot bounds and fresh slot rows from the interval count,
    /// interval size, data range and flags. It can also change those flags and the data range.
    /// </summary>
    private void Initialize()
    {
        double requestedMax = _dataMax;
        int intervals = _intervals;
        double step;
        double scaledBound;
        if (0 < _intervalSize)
        {
            // A fixed interval size only makes sense on a linear scale, so the logarithmic bit is
            // cleared through BitFlags, which also updates _isLogarithmic.
            BitFlags &= ~Flags.IsLogarithmic;
            if (!_allowExtraIntervalBeyondMax || intervals == 0)
            {
                // Example: range 0 to 100 with size 30 gives Ceiling(3.33) = 4 intervals with
                // bounds 30, 60, 90 and 100. The last slot is narrower because the last bound is
                // always dataMax. A size at least as large as the range gives a single interval.
                double range = _dataMax - _dataMin;
                if (_intervalSize < range)
                {
                    intervals = (ushort)Math.Ceiling(range / (double)_intervalSize);
                }
                else
                {
                    intervals = 1;
                }
            }
            else
            {
                // With an overflow slot, the range is snapped to whole intervals. Example: dataMin
                // 7, size 10, 5 intervals gives 0 to 50. A requested max of 40 is below 50, so the
                // overflow bit is dropped, while 60 would keep it.
                _dataMin = Math.Floor(_dataMin / (double)_intervalSize) * (double)_intervalSize;
                _dataMax = _dataMin + (double)_intervalSize * (double)intervals;
                if (requestedMax < _dataMax)
                {
                    BitFlags &= ~Flags.AllowExtraIntervalBeyondMax;
                }
            }
        }
        intervals = (ushort)Math.Max(1, Math.Min(1000, intervals));
        int stepIndex = 0;
        int slot = (_allowZeroInterval ? 1 : 0);
        // Example: 4 intervals with both a zero and an overflow slot give 6 slots. Slot 0 has
        // bound 0.0, slots 1 to 4 are regular, and slot 5 is the overflow.
        int capacity = intervals + slot + (_allowExtraIntervalBeyondMax ? 1 : 0);
        _listIntervalCount = new WideData[capacity];
        _listIntervalMax = new double[capacity];
        // The logarithmic scale works on Log10 of values floored at 1, so a dataMin of 0 starts
        // the scale at 10^0.
        double maxBound = (_isLogarithmic ? Math.Max(1.0, _dataMax) : _dataMax);
        double scaledMax = (_isLogarithmic ? Math.Log10(maxBound) : maxBound);
        double scaledMin = ((_isLogarithmic ? Math.Log10(Math.Max(1.0, _dataMin)) : _dataMin));
        // Without a fixed size, the range is split evenly. A linear step is rounded, for example
        // 100 split into 3 gives 33 and bounds 33, 66 and 100. A logarithmic range of 0 to 1000 in
        // 3 steps gives bounds 10, 100 and 1000.
        step = ((_intervalSize == 0) ? ((scaledMax - scaledMin) / (double)intervals) : _intervalSize);
        if (!_isLogarithmic && _intervalSize == 0)
        {
            step = Math.Round(step);
        }
        if (_allowZeroInterval)
        {
            _listIntervalCount[0] = CreateWideData();
        }
        if (1 < intervals && 0.0 < step && 0.0 < maxBound)
        {
            if (!_isLogarithmic)
            {
                for (; stepIndex < intervals - 1; stepIndex++)
                {
                    scaledBound = step * (double)(stepIndex + 1) + scaledMin;
                    _listIntervalCount[slot] = CreateWideData();
                    _listIntervalMax[slot++] = scaledBound;
                }
            }
            else
            {
                for (; stepIndex < intervals - 1; stepIndex++)
                {
                    scaledBound = step * (double)(stepIndex + 1) + scaledMin;
                    _listIntervalCount[slot] = CreateWideData();
                    _listIntervalMax[slot++] = Math.Pow(10.0, scaledBound);
                }
            }
        }
        // The last regular bound is always maxBound itself, whatever the step would have given.
        _listIntervalCount[slot] = CreateWideData();
        _listIntervalMax[slot++] = maxBound;
        if (_allowExtraIntervalBeyondMax)
        {
            // The overflow slot gets a count row, but its bound entry keeps the array default of
            // 0.0. That is why the Add searches exclude it.
            _listIntervalCount[slot] = CreateWideData();
        }
    }

    /// <summary>
    /// Sets or clears the given bits in _bitFlags only. Callers update the cached bool fields
    /// themselves.
    /// </summary>
    private void SetFlag(Flags flag, bool doAdd)
    {
        if (doAdd)
        {
            _bitFlags |= flag;
        }
        else
        {
            _bitFlags &= ~flag;
        }
    }

    /// <summary>
    /// Overwrites one column's min, max and total. GenerateWideHistogram uses it after counter-only
    /// adds, which leave those values unset.
    /// </summary>
    internal void SetMinMaxTotal(byte wideIndex, double min, double max, double total)
    {
        _min[wideIndex] = min;
        _max[wideIndex] = max;
        _total[wideIndex] = total;
    }
}
