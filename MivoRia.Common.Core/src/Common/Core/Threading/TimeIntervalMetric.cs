/*
 * Keeps success and failure counts for one id, plus a running sum used for averaging, a largest
 * single value and an optional extra metric chosen by name from a static factory registry.
 * IncrementCounter updates the counters one at a time through Interlocked, while Aggregate folds
 * another instance in with plain arithmetic. The same fields are saved in three forms: binary, a
 * positional JSON array whose length depends on Version, and a byte-keyed dictionary. In every
 * form the extra metric travels as a one-entry object keyed by its MetricName, and it can only be
 * read back for names registered beforehand. The monitor methods render the values as HTML cells
 * with chart links or as comma-separated text, and Randomize fills every field from fixed ranges.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

using Common.Core.IO;
using Common.Core.Monitor;
using Common.Core.Randomize;
using Common.Core.Utility;
using Common.Core.Web;
using Common.Interfaces.Core;

#endregion Using Directives

namespace Common.Core.Threading
{
    [DataContract]
    public partial class TimeIntervalMetric : BaseVersionedData, IKey, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
    {
        /// <summary>
        /// Id is a plain field, while the counters below go through Interlocked.
        /// </summary>
        [CPMember(1)] [DataMember] public long Id { get { return _id; } set { _id = value; } }
        /// <summary>
        /// Interlocked.Read and Interlocked.Exchange keep each 64-bit counter from being read or
        /// written half-way on 32-bit platforms. The setters replace the value outright.
        /// </summary>
        [CPMember(2)] [DataMember] public long FailureCounter { get { return Interlocked.Read(ref _counterFailure); } set { Interlocked.Exchange(ref _counterFailure, value); } }
        [CPMember(3)] [DataMember] public long SuccessCounter { get { return Interlocked.Read(ref _counterSuccess); } set { Interlocked.Exchange(ref _counterSuccess, value); } }
        [CPMember(4)] [DataMember] public long AveragingCounter { get { return Interlocked.Read(ref _counterForAveraging); } set { Interlocked.Exchange(ref _counterForAveraging, value); } }
        [CPMember(5)] [DataMember] public long MaxCounter { get { return Interlocked.Read(ref _counterMax); } set { Interlocked.Exchange(ref _counterMax, value); } }
        /// <summary>
        /// Carries the extra metric as JSON text. The getter yields null when there is none. The
        /// setter rebuilds the metric through the registered factories, so text whose metric name
        /// has no factory leaves the metric null.
        /// </summary>
        [CPMember(6)] [DataMember] public string AdditionalMetrics
        {
            get { return WriteAdditionalMetrics()?.ToString(); }
            set
            {
                if (value != null)
                {
                    JsonObject obj = new JsonObject();
                    obj.Parse(value);
                    ReadAdditionalMetric(obj);
                }
                else
                    _additionalMetric = null;
            }
        }
        public bool HasAdditionalMetric { get { return _additionalMetric != null; } }
    }

    public partial class TimeIntervalMetric
    {
        public const string RandomizeCounterFailureKey = "TimeIntervalMetric.CounterFailure";
        public const string RandomizeCounterForAveragingKey = "TimeIntervalMetric.CounterForAveraging";
        public const string RandomizeCounterMaxKey = "TimeIntervalMetric.CounterMax";
        public const string RandomizeCounterSuccessKey = "TimeIntervalMetric.CounterSuccess";
        public const string RandomizeHasAdditionalMetricKey = "TimeIntervalMetric.HasAdditionalMetricKey";
        public const string RandomizeIdKey = "TimeIntervalMetric.Id";
        public const string RandomizeVersionKey = "TimeIntervalMetric.Version";

        /// <summary>
        /// Default ranges handed to RandomizeUtility by Randomize, each tied to the matching key
        /// constant above.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCounterFailure = new RandomizeParameter(RandomizeCounterFailureKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCounterForAveraging = new RandomizeParameter(RandomizeCounterForAveragingKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCounterSuccess = new RandomizeParameter(RandomizeCounterSuccessKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCounterMax = new RandomizeParameter(RandomizeCounterMaxKey, 1, 10);
        private static readonly RandomizeParameter RandomizeHasAdditionalMetric = new BooleanRandomizeParameter(RandomizeHasAdditionalMetricKey, 25);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10000);
        /// <summary>
        /// Version is randomized from the single value CurrentVersionValue.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Static registry shared by every instance, mapping a metric name to a constructor.
        /// ReadAdditionalMetric and Randomize both look it up, so a factory must be registered
        /// before data naming it is read.
        /// </summary>
        private static Dictionary<string, Func<IAdditionalTimeIntervalMetric>> AdditionalMetricFactories = new Dictionary<string, Func<IAdditionalTimeIntervalMetric>>();
    }

    public partial class TimeIntervalMetric
    {
        /// <summary>
        /// Version 1 uses the raw binary layout in Write(BinaryWriter). Version 3 adds the
        /// extra-metric slot to the JSON array.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "TimeIntervalMetric";

        /// <summary>
        /// Average and SuccessPercentage use this sum of the two counters as their denominator.
        /// </summary>
        public long TotalCounter { get { return FailureCounter + SuccessCounter; } }
        /// <summary>
        /// Marked DataMember with an empty setter, so a deserializer can assign it without effect.
        /// It divides the averaging sum by all calls and rounds to two places: 100 over 3 calls
        /// gives 33.33. It is 0 when no calls were counted.
        /// </summary>
        [DataMember]
        public double Average
        {
            get
            {
                long tc = TotalCounter;
                if (0 >= tc)
                    return 0;
                return Math.Round(((double)AveragingCounter) / tc, 2);
            }
            set { }
        }
        /// <summary>
        /// Divides by successes only and does not round: 100 over 3 successes gives 33.333…; 0
        /// successes gives 0.
        /// </summary>
        public double AverageFromSuccesses
        {
            get
            {
                long tc = SuccessCounter;
                if (0 >= tc)
                    return 0;
                return ((double)AveragingCounter) / tc;
            }
        }
        public double SuccessPercentage { get { return MathUtility.GetPercentage(SuccessCounter, TotalCounter); } }
        public override byte CurrentVersion { get { return CurrentVersionValue; } }
        public override int DictionaryCapacity { get { return 11; } }

        /// <summary>
        /// Forwards to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        /// <summary>
        /// The indexer overwrites an earlier factory of the same name. The name must equal the
        /// MetricName the created metric reports, because WriteAdditionalMetrics keys the JSON by
        /// MetricName and ReadAdditionalMetric looks that key up here.
        /// </summary>
        public static void RegisterAdditionalTimeIntervalMetricFactory(string name, Func<IAdditionalTimeIntervalMetric> factory)
        {
            AdditionalMetricFactories[name] = factory;
        }
        /// <summary>
        /// Returns null for a name that was never registered.
        /// </summary>
        public static Func<IAdditionalTimeIntervalMetric> GetFactory(string name)
        {
            Func<IAdditionalTimeIntervalMetric> factory;
            return AdditionalMetricFactories.TryGetValue(name, out factory) ? factory : null;
        }
    }

    public partial class TimeIntervalMetric : IComparable<TimeIntervalMetric>, ICloneable, IEquatable<TimeIntervalMetric>
    {
        public TimeIntervalMetric() { }
        public TimeIntervalMetric(IAdditionalTimeIntervalMetric additionalMetric) { _additionalMetric = additionalMetric; }
        public TimeIntervalMetric(long id, IAdditionalTimeIntervalMetric additionalMetric = null)
        {
            _id = id;
            _additionalMetric = additionalMetric;
        }
        /// <summary>
        /// Copies the fields directly and deep-clones the extra metric, so the copy never shares
        /// that instance with the source.
        /// </summary>
        public TimeIntervalMetric(TimeIntervalMetric copyFrom)
            : base(copyFrom)
        {
            _id = copyFrom._id;
            _counterFailure = copyFrom._counterFailure;
            _counterForAveraging = copyFrom._counterForAveraging;
            _counterMax = copyFrom._counterMax;
            _counterSuccess = copyFrom._counterSuccess;
            if (copyFrom._additionalMetric != null)
                _additionalMetric = (IAdditionalTimeIntervalMetric)copyFrom._additionalMetric.Clone();
        }

        public object Clone() { return new TimeIntervalMetric(this); }
        /// <summary>
        /// Sorts by TotalCounter descending, then AveragingCounter descending, then id ascending.
        /// Example: A with 10 calls and B with 5 gives 5.CompareTo(10) = -1, so A comes first.
        /// other must not be null.
        /// </summary>
        public int CompareTo(TimeIntervalMetric other)
        {
            int retVal = other.TotalCounter.CompareTo(TotalCounter);
            if (0 == retVal)
            {
                retVal = other.AveragingCounter.CompareTo(AveragingCounter);
                if (0 == retVal)
                    retVal = _id.CompareTo(other._id);
            }
            return retVal;
        }
    }

    public partial class TimeIntervalMetric
    {
        #region Serialization Data Members

        /// <summary>
        /// All three serializers, the copy constructor and Equals list these fields one by one, so
        /// a new field has to be added to each.
        /// </summary>
        private long _id;
        private long _counterFailure;
        private long _counterSuccess;
        private long _counterForAveraging;
        private long _counterMax;
        private IAdditionalTimeIntervalMetric _additionalMetric;
        #endregion Serialization Data Members
        #region IBSerializationContract Methods

        /// <summary>
        /// Any version above 1 goes through JsonObject.WriteByteBson. Version 1 writes five longs
        /// in the order id, success, failure, averaging, max.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            if (1 < Version)
                JsonObject.WriteByteBson(this, writer, false, 4);
            else
            {
                writer.Write(_id);
                writer.Write(SuccessCounter);
                writer.Write(FailureCounter);
                writer.Write(AveragingCounter);
                writer.Write(MaxCounter);
            }
        }
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            if (1 < Version)
                JsonObject.ReadByteBson(this, reader, false);
            else
            {
                // Must read in the exact order Write wrote, with success before failure.
                _id = reader.ReadInt64();
                _counterSuccess = reader.ReadInt64();
                _counterFailure = reader.ReadInt64();
                _counterForAveraging = reader.ReadInt64();
                _counterMax = reader.ReadInt64();
            }
        }

        #endregion IBSerializationContract Methods
    }
    public partial class TimeIntervalMetric
    {
        #region JSON Support
        /// <summary>
        /// Six elements: version, id and the four counters. Version 3 adds the extra-metric
        /// element.
        /// </summary>
        private const int JsonSizeV1 = 6;
        private const int JsonSizeV3 = 7;
        public int JsonSize
        {
            // Versions 1 and 2 share the six-element layout.
            get { return 2 >= Version ? JsonSizeV1 : JsonSizeV3; }
        }

        /// <summary>
        /// Element 0 is the version, and Read needs it first to learn the expected length.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            IList<JsonObject> arrayValue = new List<JsonObject>(JsonSize);
            byte versionValue = Version;
            arrayValue.Add(new JsonObject(versionValue));
            arrayValue.Add(new JsonObject(_id));
            arrayValue.Add(new JsonObject(_counterSuccess));
            arrayValue.Add(new JsonObject(_counterFailure));
            arrayValue.Add(new JsonObject(_counterForAveraging));
            arrayValue.Add(new JsonObject(_counterMax));
            // Passing false writes an empty JsonObject when there is no extra metric, so a
            // version-3 array always has seven elements.
            if (2 < versionValue)
                arrayValue.Add(WriteAdditionalMetrics(false));
            writer = new JsonObject(arrayValue);
        }
        public void Read(JsonObject reader)
        {
            // Checked first against the six-element layout so the version at index 0 can be read.
            // It is checked again against the size that version demands, so a version-3 array must
            // carry the seventh element.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> arrayValue = reader.ArrayObject;
            int index = 0;
            // The object takes on the incoming version, which then steers later Write calls and
            // JsonSize.
            Version = (byte)arrayValue[index++].IntegerObject;
            byte versionValue = Version;
            reader.ValidateArray(JsonSize);
            _id = arrayValue[index++].IntegerObject;
            _counterSuccess = arrayValue[index++].IntegerObject;
            _counterFailure = arrayValue[index++].IntegerObject;
            _counterForAveraging = arrayValue[index++].IntegerObject;
            _counterMax = arrayValue[index++].IntegerObject;
            if (2 < versionValue)
                ReadAdditionalMetric(arrayValue[index++]);
        }
        #endregion JSON Support
    }
    public partial class TimeIntervalMetric
    {
        #region JSON Byte Dictionary Support

        /// <summary>
        /// Keys that identify each value in the dictionary form. Read looks up the same numbers, so
        /// a key must not be reused for a different field.
        /// </summary>
        private const byte ByteKeyId = 1;
        private const byte ByteKeyCounterFailure = 2;
        private const byte ByteKeyCounterSuccess = 3;
        private const byte ByteKeyCounterForAveraging = 4;
        private const byte ByteKeyCounterMax = 5;
        private const byte ByteKeyAdditionalMetric = 6;
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);

            builder.AddEntry(ByteKeyId, _id)
                .AddEntry(ByteKeyCounterFailure, _counterFailure)
                .AddEntry(ByteKeyCounterSuccess, _counterSuccess)
                .AddEntry(ByteKeyCounterForAveraging, _counterForAveraging)
                .AddEntry(ByteKeyCounterMax, _counterMax);
            // The extra-metric key is left out entirely when there is no extra metric.
            if (null != _additionalMetric)
                builder.AddEntry(ByteKeyAdditionalMetric, WriteAdditionalMetrics());
        }
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);

            _id = deserializer.GetInt(ByteKeyId);
            _counterFailure = deserializer.GetLong(ByteKeyCounterFailure);
            _counterSuccess = deserializer.GetLong(ByteKeyCounterSuccess);
            _counterForAveraging = deserializer.GetLong(ByteKeyCounterForAveraging);
            _counterMax = deserializer.GetLong(ByteKeyCounterMax);
            // When GetJsonObject yields null, ReadAdditionalMetric clears the extra metric rather
            // than keeping a previous one.
            JsonObject additionalMetrics = deserializer.GetJsonObject(ByteKeyAdditionalMetric);

            ReadAdditionalMetric(additionalMetrics);
        }

        /// <summary>
        /// Calls PrepareWrite, then wraps the metric's own JSON in a one-entry object { MetricName:
        /// metricJson }. With no metric it returns null, or an empty object when canReturnNull is
        /// false.
        /// </summary>
        private JsonObject WriteAdditionalMetrics(bool canReturnNull = true)
        {
            if (null == _additionalMetric)
                return canReturnNull ? null : new JsonObject();

            JsonObject additionalMetricObject;
            IDictionary<string, JsonObject> byteDictionaryObject = new Dictionary<string, JsonObject>();
            _additionalMetric.PrepareWrite();
            ((IJsonWriter)_additionalMetric).Write(out additionalMetricObject);
            byteDictionaryObject[_additionalMetric.MetricName] = additionalMetricObject;

            return new JsonObject(byteDictionaryObject);
        }

        /// <summary>
        /// Null input clears the metric. Otherwise the metric is cleared and then the entries are
        /// scanned. The first entry whose name has a registered factory is built, filled from its
        /// value and kept. Unregistered names are skipped, so input with no registered entry, or
        /// one that is not a dictionary, leaves the metric null.
        /// </summary>
        private void ReadAdditionalMetric(JsonObject additionalMetrics)
        {
            if (null == additionalMetrics)
            {
                _additionalMetric = null;
                return;
            }

            Func<IAdditionalTimeIntervalMetric> factory;
            IAdditionalTimeIntervalMetric additionalMetric;
            IDictionary<string, JsonObject> byteDictionaryObject = additionalMetrics.DictionaryObject;
            _additionalMetric = null;
            if (null != byteDictionaryObject)
            {
                foreach (KeyValuePair<string, JsonObject> kvp in byteDictionaryObject)
                {
                    if (AdditionalMetricFactories.TryGetValue(kvp.Key, out factory))
                    {
                        // The factory's product must also implement IJsonReader, or the cast
                        // throws InvalidCastException.
                        additionalMetric = factory();
                        ((IJsonReader)additionalMetric).Read(kvp.Value);
                        _additionalMetric = additionalMetric;
                        return;
                    }
                }
            }
        }
        #endregion JSON Byte Dictionary Support
    }
    public partial class TimeIntervalMetric
    {
        #region Monitor Support

        #region BaseVersionedData Abstract Method Implementations

        /// <summary>
        /// Default header has no id column and no chart context.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            return GetMonitorHeader(format, false);
        }
        /// <summary>
        /// For Web, builds seven header cells whose onclick calls showChart with the key, a chart
        /// type, id, interval, index, the two flags as 0/1 and the modifier. Their order matches
        /// the cells GetMonitorContent emits.
        /// </summary>
        internal string GetMonitorHeader(MonitorFormat format, bool includeId, long? id = null, string key = null
            , int intervalType = 0, int intervalIndex = 0, string modifier = null, bool showFullMetric = false, string idName = null)
        {
            if (MonitorFormat.Web == format)
            {
                HtmlWriter writer = new HtmlWriter();

                int includeIdValue = includeId ? 1 : 0;
                int showFullMetricValue = showFullMetric ? 1 : 0;
                // An absent id or modifier is written as the script literal null. An id of 42
                // becomes 42.
                string idValue = id.HasValue ? string.Format("{0}", id.Value) : "null";
                string modifierValue = null == modifier ? "null" : modifier;

                // idName, when given, replaces the default "ID" heading.
                if (includeId)
                    writer.Th(idName ?? "ID");
                writer
                    .Append(string.Format("<th onclick='showChart(\"{0}\", {1}, {2}, {3}, {4}, {5}, {6}, {7})'>Success-Count</th>"
                    , key
                    , (int)TimeIntervalMetricChartType.SuccessCount, idValue, intervalType, intervalIndex, includeIdValue, modifierValue, showFullMetricValue))
                    .Append(string.Format("<th onclick='showChart(\"{0}\", {1}, {2}, {3}, {4}, {5}, {6}, {7})'>Failure-Count</th>"
                    , key
                    , (int)TimeIntervalMetricChartType.FailureCount, idValue, intervalType, intervalIndex, includeIdValue, modifierValue, showFullMetricValue))
                    .Append(string.Format("<th onclick='showChart(\"{0}\", {1}, {2}, {3}, {4}, {5}, {6}, {7})'>Success-Pct [%]</th>"
                    , key
                    , (int)TimeIntervalMetricChartType.SuccessPct, idValue, intervalType, intervalIndex, includeIdValue, modifierValue, showFullMetricValue))
                    .Append(string.Format("<th onclick='showChart(\"{0}\", {1}, {2}, {3}, {4}, {5}, {6}, {7})'>Averaging-Counter</th>"
                    , key
                    , (int)TimeIntervalMetricChartType.AveragingCounter, idValue, intervalType, intervalIndex, includeIdValue, modifierValue, showFullMetricValue))
                    .Append(string.Format("<th onclick='showChart(\"{0}\", {1}, {2}, {3}, {4}, {5}, {6}, {7})'>Average</th>"
                    , key
                    , (int)TimeIntervalMetricChartType.Average, idValue, intervalType, intervalIndex, includeIdValue, modifierValue, showFullMetricValue))
                    .Append(string.Format("<th onclick='showChart(\"{0}\", {1}, {2}, {3}, {4}, {5}, {6}, {7})'>Max</th>"
                    , key
                    , (int)TimeIntervalMetricChartType.Max, idValue, intervalType, intervalIndex, includeIdValue, modifierValue, showFullMetricValue))
                    .Append(string.Format("<th onclick='showChart(\"{0}\", {1}, {2}, {3}, {4}, {5}, {6}, {7})'>{8}</th>"
                    , key
                    , (int)TimeIntervalMetricChartType.Custom, idValue, intervalType, intervalIndex, includeIdValue, modifierValue, showFullMetricValue
                    , null == _additionalMetric ? "Custom-Metric" : _additionalMetric.ChartName));
                return writer.ToString();
            }

            // The last column is the extra metric's ChartName, or "Custom-Metric" when there is
            // none. With includeId, idName is prefixed when given, otherwise "ID,".
            string retValue = "Success-Count,Failure-Count,Success-Pct,Averaging-Counter,Average,Max," + (null == _additionalMetric ? "Custom-Metric" : _additionalMetric.ChartName);
            return (includeId ? (idName ?? "ID,") : (string.Empty)) + retValue;
        }
        public override string GetMonitorContent(MonitorFormat format)
        {
            // Default content has no id column, no key and interval 0.
            return GetMonitorContent(format, false, null, 0);
        }
        internal string GetMonitorContent(MonitorFormat format, bool includeId, string key, int intervalType, string modifier = null, bool showFullMetric = false)
        {
            if (MonitorFormat.Web == format)
            {
                HtmlWriter writer = new HtmlWriter();
                // Links the id to a monitor query. With key K, id 7, interval 2 and a null
                // modifier, the parameters part is key,K|id,7|interval,2|custommodifier, because a
                // null string concatenates as empty.
                if (includeId)
                    writer
                            .Td()
                            .Anchor("./query?name=" + TimeIntervalMetricJob.Instance.MonitorName + "&parameters=key," + key + string.Format("|{0},{1}", "id", _id) + string.Format("|{0},{1}", "interval", intervalType) + "|custommodifier," + modifier, _id)
                        .TdEnd();
                // Invariant culture keeps the digit grouping fixed: 12345 with "n0" renders as
                // 12,345.
                writer
                  .Td(SuccessCounter.ToString("n0", CultureInfo.InvariantCulture), "right")
                  .Td(FailureCounter.ToString("n0", CultureInfo.InvariantCulture), "right")
                  .Td(SuccessPercentage.ToString("f2", CultureInfo.InvariantCulture), "right")
                  .Td(AveragingCounter.ToString("n0", CultureInfo.InvariantCulture), "right")
                  .Td(Average.ToString("n2", CultureInfo.InvariantCulture), "right")
                  .Td(MaxCounter.ToString("n0", CultureInfo.InvariantCulture), "right")
                  ;
                if (null == _additionalMetric)
                    writer.Td("&nbsp;");
                else
                {
                    // With showFullMetric, the extra metric's whole monitor output goes into one
                    // cell. Otherwise only its value for modifier is shown, formatted "n2", or a
                    // non-breaking space when that value is null.
                    if (showFullMetric)
                        writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _additionalMetric));
                    else
                        writer.Td(_additionalMetric.GetTimeIntervalMetricValue(modifier)?.ToString("n2") ?? "&nbsp;", "right");
                }
                return writer.ToString();
            }

            // The text form passes no culture, so it formats with the current culture. A missing
            // extra metric or a null value leaves the last field empty.
            string retValue = string.Format("{0},{1},{2},{3},", SuccessCounter, FailureCounter, SuccessPercentage, AveragingCounter)
                + string.Format("{0},{1},{2}", Average, MaxCounter, _additionalMetric?.GetTimeIntervalMetricValue(modifier));
            return includeId ? string.Format("{0},{1}", _id, retValue) : retValue;
        }

        #endregion BaseVersionedData Abstract Method Implementations
        #endregion Monitor Support
    }
    public partial class TimeIntervalMetric
    {
        #region Equatable

        /// <summary>
        /// Compares the base data, every counter and the extra metric through ObjectUtility.Equals.
        /// </summary>
        public bool Equals(TimeIntervalMetric other)
        {
            bool retVal = base.Equals(other)
           && _id.Equals(other._id)
           && _counterFailure.Equals(other._counterFailure)
           && _counterSuccess.Equals(other._counterSuccess)
           && _counterForAveraging.Equals(other._counterForAveraging)
           && _counterMax.Equals(other._counterMax)
           && ObjectUtility.Equals(_additionalMetric, other._additionalMetric);
            return retVal;
        }
        #endregion Equatable
    }

    public partial class TimeIntervalMetric
    {
        #region Randomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first because only a version above 2 may get an extra metric.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte versionValue = Version;
            _id = RandomizeUtility.RandomLong(parameters, RandomizeId);
            _counterFailure = RandomizeUtility.RandomLong(parameters, RandomizeCounterFailure);
            _counterSuccess = RandomizeUtility.RandomLong(parameters, RandomizeCounterSuccess);
            _counterForAveraging = RandomizeUtility.RandomLong(parameters, RandomizeCounterForAveraging);
            _counterMax = RandomizeUtility.RandomLong(parameters, RandomizeCounterMax);
            // Cleared up front, so version 2 or below, a false draw or an empty registry all leave
            // no extra metric.
            _additionalMetric = null;
            if (2 < versionValue && RandomizeUtility.RandomBoolean(parameters, RandomizeHasAdditionalMetric))
            {
                int numberOfFactories = AdditionalMetricFactories.Count;
                if (0 != numberOfFactories)
                {
                    // Picks one registered factory by position in the dictionary's value list,
                    // then randomizes the metric it builds with the same parameters.
                    int index = RandomizeUtility.RandomInt(0, numberOfFactories);
                    _additionalMetric = AdditionalMetricFactories.Values.ToList()[index]();
                    ((IRandomize)_additionalMetric).Randomize(parameters);
                }
            }
        }
        #endregion Randomize
    }

    public partial class TimeIntervalMetric
    {
        /// <summary>
        /// Key is the id, boxed.
        /// </summary>
        public object Key { get { return _id; } }

        /// <summary>
        /// Counts one call with no averaging value; the extra metric still receives Aggregate(0).
        /// </summary>
        public void IncrementCounter(bool success)
        {
            IncrementCounter(success, 0);
        }
        /// <summary>
        /// Each counter changes atomically on its own. A zero value neither adds to the sum nor
        /// raises the max. A nonzero value is added and replaces the max only if larger. Example: a
        /// success with 250 while the max is 200 gives success +1, sum +250 and max 250.
        /// </summary>
        public void IncrementCounter(bool success, long counterForAveraging)
        {
            if (success)
                Interlocked.Increment(ref _counterSuccess);
            else
                Interlocked.Increment(ref _counterFailure);
            if (0 != counterForAveraging)
            {
                Interlocked.Add(ref _counterForAveraging, counterForAveraging);
                if (counterForAveraging > MaxCounter)
                    Interlocked.Exchange(ref _counterMax, counterForAveraging);
            }
            _additionalMetric?.Aggregate(counterForAveraging);
        }
        /// <summary>
        /// Adds the other instance's counters with plain += and keeps the larger max; id and
        /// version stay as they are. Example: failures 2 + 3 = 5, max max(40, 70) = 70. An extra
        /// metric from the source is cloned when this instance has none, so the instances never
        /// share it; otherwise it is merged into the existing one.
        /// </summary>
        public void Aggregate(TimeIntervalMetric metric)
        {
            _counterFailure += metric._counterFailure;
            _counterForAveraging += metric._counterForAveraging;
            _counterMax = Math.Max(_counterMax, metric._counterMax);
            _counterSuccess += metric._counterSuccess;
            if (null != metric._additionalMetric)
            {
                if (null == _additionalMetric)
                    _additionalMetric = (IAdditionalTimeIntervalMetric)((ICloneable)metric._additionalMetric).Clone();
                else
                    _additionalMetric.Merge(metric._additionalMetric);
            }
        }
        /// <summary>
        /// Yields 0 both when there is no extra metric and when it returns null for the modifier.
        /// </summary>
        public double GetCustomMetric(string modifier)
        {
            return _additionalMetric?.GetTimeIntervalMetricValue(modifier) ?? 0;
        }
    }
}
