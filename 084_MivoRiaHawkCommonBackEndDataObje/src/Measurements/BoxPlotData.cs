/*
 * Holds a box-plot summary of a series of numbers: count and maximum from the base class, plus
 * minimum, quartiles, median, 85th and 95th percentiles and a running total. Values arrive three
 * ways: copied from an IThinMedianMeasurement by GenerateBoxPlot, accumulated one number at a time
 * by Aggregate(double), or merged from another BoxPlotData by Aggregate(IMeasurement). The binary
 * and JSON writers append this class's fields after the base class's fields, led by a version
 * byte. The total is written and read only when that byte is 2 or more, so writer and reader must
 * agree on it. Average and the nullable properties derive from count and total, and the nullable
 * ones give null when the count is zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.Measurements;
using ProtoBuf;
using SystemMath = System.Math;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Class that holds measurements data
    /// </summary>
    [Serializable]
    [DataContract]
    public class BoxPlotData : HistogramDataItem, IAverageMeasurement, IEquatable<BoxPlotData>
    {
        #region Member Methods

        /// <summary>
        /// Allow access to internal details
        /// </summary>
        private JsonObject JsonObjectValue
        {
            get
            {
                // The cached JSON is reused only when it exists and is a dictionary; otherwise
                // Write rebuilds it from the current fields and stores it back in _jsonTmp.
                if (_jsonTmp != null && _jsonTmp.IsDictionary) return _jsonTmp;
                Write(out _jsonTmp);
                return _jsonTmp;
            }
        }

        /// <summary>
        /// Generates boxplot on behalf of ThinMedianMeasurement class;
        /// </summary>
        public static BoxPlotData GenerateBoxPlot(IThinMedianMeasurement medianMeasurement)
        {
            var counter = medianMeasurement.Counter;
            // An empty source yields null rather than a box. Past this check, each .Value below
            // assumes the source reports every statistic once its counter is nonzero.
            if (counter == 0) return null;
            // UpdateMedian runs before any median or percentile getter is read, so moving it later
            // would read those values before the update.
            medianMeasurement.UpdateMedian();
            // The 25th and 75th percentiles become the lower and upper quartiles. The source's
            // total goes last, so Average on the result works.
            var box = new BoxPlotData(counter,
                medianMeasurement.MaxNullable.Value,
                medianMeasurement.MinNullable.Value,
                medianMeasurement.MedianNullable.Value,
                medianMeasurement.GetPercentileNullable(25).Value,
                medianMeasurement.GetPercentileNullable(75).Value,
                medianMeasurement.GetPercentileNullable(85).Value,
                medianMeasurement.GetPercentileNullable(95).Value,
                medianMeasurement.TotalDouble
            );
            return box;
        }

        /// <summary>
        /// Returns the absolute gap between the 75th and 25th percentiles, or null for fewer than
        /// two values. For example, a 75th of 9 and a 25th of 4 give 5. A missing percentile counts
        /// as 0 through GetValueOrDefault, and Abs keeps the result non-negative even if the lower
        /// percentile exceeds the upper.
        /// </summary>
        public static double? GenerateInterQuartileRange(IThinMedianMeasurement medianMeasurement)
        {
            var counter = medianMeasurement.Counter;
            if (counter <= 1) return null;
            medianMeasurement.UpdateMedian();

            var upper = medianMeasurement.GetPercentileNullable(75).GetValueOrDefault();
            var lower = medianMeasurement.GetPercentileNullable(25).GetValueOrDefault();

            double iqr = SystemMath.Abs(upper - lower);

            return iqr;
        }

        /// <summary>
        /// Get version parameters
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Passes this class's current box-plot version and RandomizeVersionKey to the shared
            // helper along with the caller's version and parameters.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValueBoxPlot, RandomizeVersionKey);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public BoxPlotData()
        {
        }

        /// <summary>
        /// Constructor to generate a boxPlotData
        /// </summary>
        public BoxPlotData(long count, double max, double min, double median, double lowerQuartile, double upperQuartile,
            double percentile85, double percentile95, double total = 0)
            : base(count, max)
        {
            // Count and max go to the base class. The total defaults to 0, so Average stays 0
            // unless a total is supplied, for example count 4 with total 30 gives an average of
            // 7.5.
            _min = min;
            _median = median;
            _lowerQuartile = lowerQuartile;
            _upperQuartile = upperQuartile;
            _percentile85 = percentile85;
            _percentile95 = percentile95;
            _total = total;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public BoxPlotData(BoxPlotData copyFrom)
            : base(copyFrom)
        {
            // The version byte is copied too, so a clone serializes with the same layout as its
            // source. The JSON cache is not copied, so the clone builds its own on first use.
            _versionBoxPlot = copyFrom._versionBoxPlot;
            _lowerQuartile = copyFrom._lowerQuartile;
            _median = copyFrom._median;
            _min = copyFrom._min;
            _percentile85 = copyFrom._percentile85;
            _percentile95 = copyFrom._percentile95;
            _total = copyFrom._total;
            _upperQuartile = copyFrom._upperQuartile;
        }

        #endregion

        #region Private Fields

        private double _lowerQuartile;
        private double _median;
        private double _min;
        private double _percentile85;
        private double _percentile95;
        private double _total;
        private double _upperQuartile;
        /// <summary>
        /// Cache filled and read only by JsonObjectValue.
        /// </summary>
        private JsonObject _jsonTmp;

        /// <summary>
        /// New instances start at the current version, so they write and read the total.
        /// </summary>
        private byte _versionBoxPlot = CurrentVersionValueBoxPlot;

        #endregion

        #region IAverageMeasurement Implementation

        public System.Nullable<Double> TotalDoubleNullable
        {
            get
            {
                // The nullable members give null for an empty measurement, while TotalDouble and
                // TotalLong return the raw field regardless of count.
                return (Count > 0) ? new System.Nullable<Double>(_total) : null;
            }
        }

        public double TotalDouble
        {
            get
            {
                return _total;
            }
        }

        public long TotalLong
        {
            get
            {
                // The cast truncates toward zero, so a total of 12.9 becomes 12 and -12.9 becomes
                // -12.
                return (long)_total;
            }
        }

        /// <summary>
        /// Average.
        /// </summary>
        public double Average => (0 < Count) ? _total / Count : 0;

        public System.Nullable<Double> AverageNullable
        {
            get
            {
                // For example, a total of 30 over a count of 4 gives 7.5, and a count of 0 gives
                // null instead of dividing by zero.
                return (Count > 0) ? new System.Nullable<Double>(_total / Count) : null;
            }
        }

        public Nullable<Double> CounterNullable
        {
            get
            {
                return (Count > 0) ? new System.Nullable<Double>((double)Count) : null;
            }
        }

        /// <summary>
        /// Maximum
        /// </summary>
        public System.Nullable<Double> MaxNullable
        {
            get
            {
                // Max lives in the base class, but it is reported here only when the count is
                // positive.
                return (Count > 0) ? new System.Nullable<Double>(this.Max) : null;
            }
        }

        /// <summary>
        /// Minimum
        /// </summary>
        public System.Nullable<Double> MinNullable
        {
            get
            {
                return (Count > 0) ? new System.Nullable<Double>(_min) : null;
            }
        }

        /// <summary>
        /// Allows to get the weighted average (Average) in a more generic way
        /// </summary>
        public System.Nullable<Double> WeightedAverageNullable
        {
            get
            {
                return this.AverageNullable;
            }
        }

        /// <summary>
        /// Allows to get the weighted counter in a more generic way
        /// </summary>
        public System.Nullable<Double> WeightedCounterNullable
        {
            get
            {
                return this.CounterNullable;
            }
        }

        #endregion

        #region BaseMeasurementData

        #region Aggregation

        /// <summary>
        /// Returns the data type this BaseMeasurementData class contains.
        /// </summary>
        public MeasurementClassType MeasurementClass
        {
            get { return MeasurementClassType.BoxPlot; }
        }

        /// <summary>
        /// Aggregates this measurement as a whole, including complex elements.
        /// </summary>
        public void Aggregate(IMeasurement measurement)
        {
            // Anything that is not a BoxPlotData, including null, is ignored without error.
            BoxPlotData conditionMeasurement = measurement as BoxPlotData;

            if (conditionMeasurement != null)
            {
                // Emptiness is captured before the counts are added, because afterwards Count no
                // longer shows whether this object held data.
                bool wasEmpty = Count == 0;

                Count += conditionMeasurement.Count;
                _total += conditionMeasurement._total;


                // An empty target takes all of the other's statistics. Otherwise only min and max
                // are merged, and the quartiles, median and percentiles keep this object's values.
                // For example, min 2 and max 8 merged with min 1 and max 5 gives min 1 and max 8.
                if (wasEmpty)
                {
                    this.LowerQuartile = conditionMeasurement.LowerQuartile;
                    this.Max = conditionMeasurement.Max;
                    this.Median = conditionMeasurement.Median;
                    this.Min = conditionMeasurement.Min;
                    this.Percentile85 = conditionMeasurement.Percentile85;
                    this.Percentile95 = conditionMeasurement.Percentile95;
                    this.UpperQuartile = conditionMeasurement.UpperQuartile;
                }
                else
                {
                    this.Max = SystemMath.Max(this.Max, conditionMeasurement.Max);
                    this.Min = SystemMath.Min(this.Min, conditionMeasurement.Min);
                }
            }
        }

        /// <summary>
        /// Same as aggregate
        /// </summary>
        /// <param name="measurement"></param>
        public void AggregateLight(IMeasurement measurement)
        {
            // Delegates to Aggregate(IMeasurement) with the same merge rules.
            Aggregate(measurement);
        }


        /// <summary>
        /// Adds a single value to this data.
        /// </summary>
        public void Aggregate(double value)
        {
            // The first value sets both min and max, so zeros left by Clear or the default
            // constructor are not kept. For example, the values 5, 3 and 9 give min 3, max 9,
            // count 3 and total 17. Quartiles and percentiles are not touched here.
            if (Count == 0)
            {
                this._min = value;
                this.Max = value;
            }
            else
            {
                if (value > Max)
                    this.Max = value;
                if (value < _min)
                    this._min = value;
            }
            Count++;
            _total += value;
        }

        public void Aggregate(long value)
        {
            // Widens the long to double and follows the same path.
            Aggregate((double)value);
        }

        /// <summary>
        /// Prepare for reuse
        /// </summary>
        public void Clear()
        {
            // Resets count, max and every statistic to zero. The version byte and the cached JSON
            // are left as they are.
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
        /// Decrement the counter
        /// </summary>
        public void DecrementCounter()
        {
            // The count never drops below zero here, and the total is not adjusted, so Average
            // rises after a decrement.
            if (0 < Count)
            {
                Count--;
            }
        }

        /// <summary>
        /// Increment the counter
        /// </summary>
        public void IncrementCounter(long incr = 1)
        {
            // A zero increment returns early, which also keeps the overflow test below from
            // treating it as a negative step.
            if (incr == 0) return;

            bool isPositive = incr > 0;

            // This is a saturating add: if the sum wraps around, Count clamps to long.MaxValue or
            // long.MinValue. For example, Count = long.MaxValue - 1 with incr 5 wraps negative,
            // fails the test, and becomes long.MaxValue. A negative incr can take Count below
            // zero, unlike DecrementCounter.
            if (isPositive ? Count + incr > Count : Count + incr < Count) Count += incr;
            else Count = isPositive ? long.MaxValue : long.MinValue;
        }

        #endregion

        #region Cloning

        public override object Clone()
        {
            // The copy constructor carries the version and all statistics along with the
            // base-class state.
            return new BoxPlotData(this);
        }

        #endregion

        #region Property getters and setters

        /// <summary>
        /// Each DataMember property exposes a field to data-contract serialization. Count and max
        /// come from the base class.
        /// </summary>
        [DataMember]
        public double LowerQuartile
        {
            get
            {
                return _lowerQuartile;
            }
            set
            {
                _lowerQuartile = value;
            }
        }

        [DataMember]
        public double Median
        {
            get
            {
                return _median;
            }
            set
            {
                _median = value;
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
                _min = value;
            }
        }

        [DataMember]
        public double Percentile85
        {
            get
            {
                return _percentile85;
            }
            set
            {
                _percentile85 = value;
            }
        }

        [DataMember]
        public double Percentile95
        {
            get
            {
                return _percentile95;
            }
            set
            {
                _percentile95 = value;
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
                _total = value;
            }
        }

        [DataMember]
        public double UpperQuartile
        {
            get
            {
                return _upperQuartile;
            }
            set
            {
                _upperQuartile = value;
            }
        }

        #endregion

        #region HawkMonitoring

        /// <summary>
        /// Returns an HTML formatted string to insert into monitor file
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // Column order must match the cells written by GetMonitorContent.
            writer.Table().Tr().Th("Count").Th("Min").Th("25%").Th("Median").Th("75%").Th("85%").Th("95%").Th("Max").Th("Average").TrEnd();
            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            // Numbers use three decimals in the invariant culture. The average cell is left blank
            // when the count is zero.
            writer.Tr()
            .Td(Count, "right")
            .Td(_min.ToString("n3", System.Globalization.CultureInfo.InvariantCulture), "right")
            .Td(_lowerQuartile.ToString("n3", System.Globalization.CultureInfo.InvariantCulture), "right")
            .Td(_median.ToString("n3", System.Globalization.CultureInfo.InvariantCulture), "right")
            .Td(_upperQuartile.ToString("n3", System.Globalization.CultureInfo.InvariantCulture), "right")
            .Td(_percentile85.ToString("n3", System.Globalization.CultureInfo.InvariantCulture), "right")
            .Td(_percentile95.ToString("n3", System.Globalization.CultureInfo.InvariantCulture), "right")
            .Td(Max.ToString("n3", System.Globalization.CultureInfo.InvariantCulture), "right")
            .Td((0 < Count) ? Average.ToString("n3", System.Globalization.CultureInfo.InvariantCulture) : string.Empty, "right").TrEnd();

            return writer.ToString();
        }


        #endregion

        #region Binary Serialization

        /// <summary>
        /// Allows writing a part of the binary, could be header or data
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // Call Base
            base.WriteNoEndOfRecord(writer);

            // The version goes first, and ValidateVersionForWriting takes the field by reference
            // before its result is written. The field order here must match ReadNoEndOfRecord,
            // Write and Read.
            writer.Write(ValidateVersionForWriting(ref _versionBoxPlot, CurrentVersionValueBoxPlot));
            writer.Write(_min);
            writer.Write(_lowerQuartile);
            writer.Write(_median);
            writer.Write(_upperQuartile);
            writer.Write(_percentile85);
            writer.Write(_percentile95);
            // A version-1 record ends after the 95th percentile, and only version 2 or later
            // carries the total.
            if (_versionBoxPlot >= 2)
            {
                writer.Write(_total);
            }
        }

        #endregion

        #region JsonSerialization

        /// <summary>
        /// Write
        /// </summary>
        public override void Write(out JsonObject writer)
        {
            // Call Base
            base.Write(out writer);

            var arrayObject = writer.ArrayObject;
            // Entries are appended to the array the base class filled, and the version is stored
            // as a long.
            arrayObject.Add(new JsonObject((long)_versionBoxPlot));
            arrayObject.Add(new JsonObject(_min));
            arrayObject.Add(new JsonObject(_lowerQuartile));
            arrayObject.Add(new JsonObject(_median));
            arrayObject.Add(new JsonObject(_upperQuartile));
            arrayObject.Add(new JsonObject(_percentile85));
            arrayObject.Add(new JsonObject(_percentile95));
            if (_versionBoxPlot >= 2)
            {
                arrayObject.Add(new JsonObject(_total));
            }
        }

        /// <summary>
        /// Read
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            // Call Base
            base.ReadNoEndOfRecord(reader);

            // The setter passes the byte through ValidateVersionForReading before the version test
            // below relies on it.
            VersionBoxPlot = reader.ReadByte();
            _min = reader.ReadDouble();
            _lowerQuartile = reader.ReadDouble();
            _median = reader.ReadDouble();
            _upperQuartile = reader.ReadDouble();
            _percentile85 = reader.ReadDouble();
            _percentile95 = reader.ReadDouble();
            // Resetting first stops a version-1 record from keeping a total left over from earlier
            // use of this object.
            _total = 0;
            if (_versionBoxPlot >= 2)
            {
                this._total = reader.ReadDouble();
            }
        }


        /// <summary>
        /// Read
        /// </summary>
        public override void Read(JsonObject reader)
        {
            // Call Base
            base.Read(reader);

            // Reading starts just past the base class's entries, using base.JsonSize as the first
            // index.
            var index = base.JsonSize;

            var arrayObject = reader.ArrayObject;
            VersionBoxPlot = (byte)arrayObject[index++].IntegerObject;
            _min = arrayObject[index++].FloatObject;
            _lowerQuartile = arrayObject[index++].FloatObject;
            _median = arrayObject[index++].FloatObject;
            _upperQuartile = arrayObject[index++].FloatObject;
            _percentile85 = arrayObject[index++].FloatObject;
            _percentile95 = arrayObject[index++].FloatObject;
            _total = 0;
            if (_versionBoxPlot >= 2)
            {
                this._total = arrayObject[index++].FloatObject;
            }
        }

        public byte VersionBoxPlot
        {
            get { return _versionBoxPlot; }
            // Both reads and Randomize go through this setter, so the version is always validated
            // before it is stored.
            set { _versionBoxPlot = ValidateVersionForReading(value, CurrentVersionValueBoxPlot); }
        }

        public override int JsonSize
        {
            // JsonSizeV1 counts the version and the six statistics. The optional total entry is
            // not included.
            get { return base.JsonSize + JsonSizeV1; }
        }

        #endregion

        #region For Easy Migration from QuickBoxPlotData

        /// <summary>
        /// Counter and CounterDouble alias Count and are excluded from data-contract serialization.
        /// </summary>
        [IgnoreDataMember]
        public long Counter
        {
            get
            {
                return Count;
            }
            set
            {
                Count = value;
            }
        }

        [IgnoreDataMember]
        public double CounterDouble
        {
            get
            {
                return Count;
            }
            set
            {
                // The cast truncates, so setting 3.7 stores a count of 3.
                Count = (long)value;
            }
        }

        #endregion

        public bool Equals(BoxPlotData other)
        {
            // Equality covers the base class, the version and every statistic. Double.Equals
            // treats two NaN values as equal, unlike ==.
            var toReturn = base.Equals(other) &&
                _versionBoxPlot.Equals(other._versionBoxPlot) &&
                _lowerQuartile.Equals(other._lowerQuartile) &&
                _median.Equals(other._median) &&
                _min.Equals(other._min) &&
                _percentile85.Equals(other._percentile85) &&
                _percentile95.Equals(other._percentile95) &&
                _upperQuartile.Equals(other._upperQuartile) &&
                _total.Equals(other._total)
                ;
            return toReturn;
        }

        #region Randomize

        /// <summary>
        /// The version is written by new instances, and version 2 or more adds the total to each
        /// format.
        /// </summary>
        public const byte CurrentVersionValueBoxPlot = 2;
        public const string ClassName = "BoxPlotData";

        /// <summary>
        /// Keys that identify each field's parameter in the dictionary given to Randomize.
        /// </summary>
        public const string RandomizeVersionBoxPlotKey = "BoxPlotData.Version";
        public const string RandomizeLowerQuartileKey = "BoxPlotData.LowerQuartile";
        public const string RandomizeMedianKey = "BoxPlotData.Median";
        public const string RandomizeMinKey = "BoxPlotData.Min";
        public const string RandomizePercentile85Key = "BoxPlotData.Percentile85";
        public const string RandomizePercentile95Key = "BoxPlotData.Percentile95";
        public const string RandomizeTotalKey = "BoxPlotData.Total";
        public const string RandomizeUpperQuartileKey = "BoxPlotData.UpperQuartile";

        /// <summary>
        /// Number of JSON entries this class adds without the total: the version plus six
        /// statistics.
        /// </summary>
        const int JsonSizeV1 = 7;

        /// <summary>
        /// The version parameter takes the current version as its value, while each statistic gets
        /// its own parameter built from its key and two numbers.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionBoxPlot = new RandomizeParameter(RandomizeVersionBoxPlotKey, CurrentVersionValueBoxPlot);
        private static readonly RandomizeParameter RandomizeLowerQuartile = new RandomizeParameter(RandomizeLowerQuartileKey, 1, 10);
        private static readonly RandomizeParameter RandomizeMedian = new RandomizeParameter(RandomizeMedianKey, 1, 10);
        private static readonly RandomizeParameter RandomizeMin = new RandomizeParameter(RandomizeMinKey, 1, 10);
        private static readonly RandomizeParameter RandomizePercentile85 = new RandomizeParameter(RandomizePercentile85Key, 1, 10);
        private static readonly RandomizeParameter RandomizePercentile95 = new RandomizeParameter(RandomizePercentile95Key, 1, 10);
        private static readonly RandomizeParameter RandomizeTotal = new RandomizeParameter(RandomizeTotalKey, 10000, 99999);
        private static readonly RandomizeParameter RandomizeUpperQuartile = new RandomizeParameter(RandomizeUpperQuartileKey, 1, 10);

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Call Base
            base.Randomize(parameters);

            // The version is set before the statistics because the total is drawn only when the
            // version is 2 or more. Otherwise the total is left at zero, matching what a version-1
            // record reads back.
            VersionBoxPlot = RandomizeUtility.RandomByte(parameters, RandomizeVersionBoxPlot);
            _lowerQuartile = RandomizeUtility.RandomDouble(parameters, RandomizeLowerQuartile);
            _median = RandomizeUtility.RandomDouble(parameters, RandomizeMedian);
            _min = RandomizeUtility.RandomDouble(parameters, RandomizeMin);
            _percentile85 = RandomizeUtility.RandomDouble(parameters, RandomizePercentile85);
            _percentile95 = RandomizeUtility.RandomDouble(parameters, RandomizePercentile95);
            _upperQuartile = RandomizeUtility.RandomDouble(parameters, RandomizeUpperQuartile);
            _total = 0;
            if (_versionBoxPlot >= 2)
            {
                _total = RandomizeUtility.RandomDouble(parameters, RandomizeTotal);
            }
        }
        #endregion
        #endregion
    }
}
