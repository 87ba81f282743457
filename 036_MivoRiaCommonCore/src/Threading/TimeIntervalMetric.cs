/*
 * Accumulates, for one id, counts of successes and failures, a running sum of a measured value and
 * the largest single value seen, plus an optional pluggable additional metric. The metric is
 * picked by name from a static factory registry. IncrementCounter updates the counters with
 * Interlocked calls, while Aggregate folds another instance in with plain arithmetic. The state
 * serializes three ways: a binary stream, a positional JSON array and a byte-keyed dictionary,
 * each gated by Version. The additional metric travels as a one-entry map from its MetricName to
 * its JSON and is rebuilt only if a factory is registered under that name, so factories must be
 * registered before reading. The monitor methods render a matching header and row as HTML or
 * comma-separated text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Threading
{
    [DataContract]
    public class TimeIntervalMetric : BaseVersionedData, IComparable<TimeIntervalMetric>, IEquatable<TimeIntervalMetric>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IKey, IRandomize, ICloneable
    {
        public const byte CurrentVersionValue = 3;

        public const string ClassName = "TimeIntervalMetric";

        /// <summary>
        /// Each Randomize key is prefixed with ClassName and is looked up in the parameters
        /// dictionary that Randomize receives, alongside the default parameter declared below it.
        /// </summary>
        public const string RandomizeCounterFailureKey = ClassName + ".CounterFailure";

        private static readonly RandomizeParameter RandomizeCounterFailure = new RandomizeParameter(RandomizeCounterFailureKey, 1L, 10L);

        public const string RandomizeCounterForAveragingKey = ClassName + ".CounterForAveraging";

        private static readonly RandomizeParameter RandomizeCounterForAveraging = new RandomizeParameter(RandomizeCounterForAveragingKey, 1L, 10L);

        public const string RandomizeCounterSuccessKey = ClassName + ".CounterSuccess";

        private static readonly RandomizeParameter RandomizeCounterSuccess = new RandomizeParameter(RandomizeCounterSuccessKey, 1L, 10L);

        public const string RandomizeCounterMaxKey = ClassName + ".CounterMax";

        private static readonly RandomizeParameter RandomizeCounterMax = new RandomizeParameter(RandomizeCounterMaxKey, 1L, 10L);

        public const string RandomizeHasAdditionalMetricKey = ClassName + ".HasAdditionalMetricKey";

        private static readonly RandomizeParameter RandomizeHasAdditionalMetric = new BooleanRandomizeParameter(RandomizeHasAdditionalMetricKey, 25);

        public const string RandomizeIdKey = ClassName + ".Id";

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1L, 10000L);

        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// The randomized version defaults to CurrentVersionValue, so a default Randomize produces
        /// the newest layout, including the additional metric slot.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// The version 1 array holds six elements: version, id, success, failure, averaging and
        /// max. Version 3 appends one element for the additional metric.
        /// </summary>
        private const int JsonSizeV1 = 6;

        private const int JsonSizeV3 = JsonSizeV1 + 1;

        /// <summary>
        /// These byte keys name the fields in the dictionary form and, through the CPMember
        /// attributes, in the byte BSON stream. Stored data refers to them, so their values must
        /// not be reassigned.
        /// </summary>
        private const byte ByteKeyId = 1;

        private const byte ByteKeyCounterFailure = 2;

        private const byte ByteKeyCounterSuccess = 3;

        private const byte ByteKeyCounterForAveraging = 4;

        private const byte ByteKeyCounterMax = 5;

        private const byte ByteKeyAdditionalMetric = 6;

        /// <summary>
        /// A plain static dictionary shared by every instance. ReadAdditionalMetric and Randomize
        /// look factories up here, and registering a name again replaces the earlier factory.
        /// </summary>
        private static Dictionary<string, Func<IAdditionalTimeIntervalMetric>> AdditionalMetricFactories = new Dictionary<string, Func<IAdditionalTimeIntervalMetric>>();

        private long _id;

        private long _counterFailure;

        private long _counterSuccess;

        private long _counterForAveraging;

        private long _counterMax;

        private IAdditionalTimeIntervalMetric _additionalMetric;

        /// <summary>
        /// Exposes the additional metric as a JSON string under byte key 6. The getter yields null
        /// when there is none. The setter parses the text and rebuilds the metric through the
        /// registry, so a name with no registered factory leaves the metric null.
        /// </summary>
        [DataMember(Name = nameof(AdditionalMetrics))]
        [CPMember(ByteKeyAdditionalMetric)]
        public string AdditionalMetrics
        {
            get
            {
                var result = WriteAdditionalMetrics();
                return result?.ToString();
            }

            set
            {
                if (value != null)
                {
                    JsonObject additionalMetrics = new JsonObject();

                    additionalMetrics.Parse(value, JsonObject.StringType.Any);
                    ReadAdditionalMetric(additionalMetrics);
                }
                else
                    _additionalMetric = null;
            }
        }

        /// <summary>
        /// Divides the averaging sum by all calls, successes plus failures, and rounds to two
        /// decimals. For example, a sum of 1000 over 3 successes and 1 failure gives 250. With no
        /// calls it gives 0. The setter discards its value because the result is always derived
        /// from the counters.
        /// </summary>
        [DataMember(Name = nameof(Average))]
        public double Average
        {
            get
            {
                long total = TotalCounter;
                
                return total > 0L ? Math.Round((double)AveragingCounter / total, 2) : 0;
            }

            set
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Divides by successes only and does not round. The same 1000 over 3 successes gives
        /// 333.333…, and zero successes give 0.
        /// </summary>
        public double AverageFromSuccesses
        {
            get
            {
                long total = SuccessCounter;

                return total > 0L ? (double)AveragingCounter / total : 0;
            }
        }

        [DataMember(Name = nameof(AveragingCounter))]
        [CPMember(ByteKeyCounterForAveraging)]
        public long AveragingCounter
        {
            // Interlocked.Read and Exchange keep 64-bit reads and writes whole even on 32-bit
            // platforms. The same pattern is used for the other counters.
            get => Interlocked.Read(ref _counterForAveraging);
            set => Interlocked.Exchange(ref _counterForAveraging, value);
        }

        [DataMember(Name = nameof(FailureCounter))]
        [CPMember(ByteKeyCounterFailure)]
        public long FailureCounter
        {
            get => Interlocked.Read(ref _counterFailure);
            set => Interlocked.Exchange(ref _counterFailure, value);
        }

        public bool HasAdditionalMetric => _additionalMetric != null;

        [DataMember(Name = nameof(Id))]
        [CPMember(ByteKeyId)]
        public long Id
        {
            // The id is read and written directly, without Interlocked.
            get => _id;
            set => _id = value;
        }

        public int JsonSize
        {
            get
            {
                byte version = Version;

                // Versions 3 and up expect a seven-element array; versions 1 and 2 expect six.
                return version > 2 ? JsonSizeV3 : JsonSizeV1;
            }
        }

        [DataMember(Name = nameof(MaxCounter))]
        [CPMember(ByteKeyCounterMax)]
        public long MaxCounter
        {
            get => Interlocked.Read(ref _counterMax);
            set => Interlocked.Exchange(ref _counterMax, value);
        }

        [DataMember(Name = nameof(SuccessCounter))]
        [CPMember(ByteKeyCounterSuccess)]
        public long SuccessCounter
        {
            get => Interlocked.Read(ref _counterSuccess);
            set => Interlocked.Exchange(ref _counterSuccess, value);
        }

        public double SuccessPercentage => MathUtility.GetPercentage(SuccessCounter, TotalCounter);

        /// <summary>
        /// Adds two separate atomic reads, so concurrent increments between them can make the sum
        /// slightly stale.
        /// </summary>
        public long TotalCounter => FailureCounter + SuccessCounter;

        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity => 11;

        /// <summary>
        /// Boxes the id so it can serve as this object's key.
        /// </summary>
        public object Key => _id;

        public TimeIntervalMetric()
        {
        }

        public TimeIntervalMetric(IAdditionalTimeIntervalMetric additionalMetric)
        {
            _additionalMetric = additionalMetric;
        }

        public TimeIntervalMetric(long id, IAdditionalTimeIntervalMetric additionalMetric = null)
        {
            _id = id;
            _additionalMetric = additionalMetric;
        }

        /// <summary>
        /// Copies the raw fields rather than going through the Interlocked properties. It clones
        /// the additional metric instead of sharing the source's reference.
        /// </summary>
        public TimeIntervalMetric(TimeIntervalMetric copyFrom)
            : base(copyFrom)
        {
            _id = copyFrom._id;
            _counterFailure = copyFrom._counterFailure;
            _counterForAveraging = copyFrom._counterForAveraging;
            _counterMax = copyFrom._counterMax;
            _counterSuccess = copyFrom._counterSuccess;
            _additionalMetric = copyFrom._additionalMetric != null ? (IAdditionalTimeIntervalMetric)copyFrom._additionalMetric.Clone() : null;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Assigning through the indexer overwrites any factory already registered under the same
        /// name.
        /// </summary>
        public static void RegisterAdditionalTimeIntervalMetricFactory(string name, Func<IAdditionalTimeIntervalMetric> factory)
            => AdditionalMetricFactories[name] = factory;

        /// <summary>
        /// Returns null when nothing is registered under the name.
        /// </summary>
        public static Func<IAdditionalTimeIntervalMetric> GetFactory(string name)
            => AdditionalMetricFactories.TryGetValue(name, out var factory) ? factory : null;

        /// <summary>
        /// Sorts by total calls descending, then by averaging sum descending, then by id ascending.
        /// For example, with a total of 10 against 5, `a.CompareTo(b)` evaluates 5.CompareTo(10),
        /// which is -1, so the busier metric comes first.
        /// </summary>
        public int CompareTo(TimeIntervalMetric other)
        {
            int result = other.TotalCounter.CompareTo(TotalCounter);
            if (result == 0)
            {
                result = other.AveragingCounter.CompareTo(AveragingCounter);
                if (result == 0)
                    result = _id.CompareTo(other._id);
            }

            return result;
        }

        #region IJsonReaderWriter Members

        /// <summary>
        /// The base state is written first so that Read sees the version before the payload. Above
        /// version 1 the fields go out as byte-keyed BSON. Version 1 writes five raw longs in the
        /// order id, success, failure, averaging, max, which Read must mirror.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            if (Version > 1)
                JsonObject.WriteByteBson(this, writer);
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

            // This branch relies on Version as set by base.Read just above.
            if (Version > 1)
                JsonObject.ReadByteBson(this, reader);
            else
            {
                _id = reader.ReadInt64();
                _counterSuccess = reader.ReadInt64();
                _counterFailure = reader.ReadInt64();
                _counterForAveraging = reader.ReadInt64();
                _counterMax = reader.ReadInt64();
            }
        }

        /// <summary>
        /// Builds a positional array whose order must match Read. For versions above 2 the seventh
        /// slot always exists: it holds an empty JsonObject when there is no additional metric, so
        /// the array length stays at JsonSize.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            IList<JsonObject> elements = new List<JsonObject>(JsonSize);

            byte version = Version;
            elements.Add(new JsonObject(version));
            elements.Add(new JsonObject(_id));
            elements.Add(new JsonObject(_counterSuccess));
            elements.Add(new JsonObject(_counterFailure));
            elements.Add(new JsonObject(_counterForAveraging));
            elements.Add(new JsonObject(_counterMax));

            if (version > 2)
                elements.Add(WriteAdditionalMetrics(false));

            writer = new JsonObject(elements);
        }

        public void Read(JsonObject reader)
        {
            // First checks only the six-element minimum so the version can be read. The second
            // ValidateArray then checks against JsonSize, which depends on the version just
            // assigned.
            reader.ValidateArray(JsonSizeV1);
            var elements = reader.ArrayObject;

            var index = 0;
            // The stored integer is cast to byte, keeping only its low eight bits.
            Version = (byte) (elements[index++].IntegerObject);
            var version = Version;

            reader.ValidateArray(JsonSize);
            _id = elements[index++].IntegerObject;
            _counterSuccess = elements[index++].IntegerObject;
            _counterFailure = elements[index++].IntegerObject;
            _counterForAveraging = elements[index++].IntegerObject;
            _counterMax = elements[index++].IntegerObject;

            if (version > 2)
                ReadAdditionalMetric(elements[index++]);
        }

        /// <summary>
        /// The additional metric entry is written only when one exists, so byte key 6 is absent
        /// otherwise.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var builder = new JsonSerializationByteBuilder(writer);

            builder.AddEntry(ByteKeyId, _id)
                   .AddEntry(ByteKeyCounterFailure, _counterFailure)
                   .AddEntry(ByteKeyCounterSuccess, _counterSuccess)
                   .AddEntry(ByteKeyCounterForAveraging, _counterForAveraging)
                   .AddEntry(ByteKeyCounterMax, _counterMax);

            if (_additionalMetric != null)
                builder.AddEntry(ByteKeyAdditionalMetric, WriteAdditionalMetrics());
        }

        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var parser = new JsonByteDeserializer(reader);

            _id = parser.GetInt(ByteKeyId);
            _counterFailure = parser.GetLong(ByteKeyCounterFailure);
            _counterSuccess = parser.GetLong(ByteKeyCounterSuccess);
            _counterForAveraging = parser.GetLong(ByteKeyCounterForAveraging);
            _counterMax = parser.GetLong(ByteKeyCounterMax);
            // ReadAdditionalMetric clears the metric whenever this value is null.
            var additionalMetricJson = parser.GetJsonObject(ByteKeyAdditionalMetric);
            ReadAdditionalMetric(additionalMetricJson);
        }
        #endregion

        /// <summary>
        /// Calls PrepareWrite before Write, then wraps the metric's JSON in a map keyed by
        /// MetricName so the reader can find the matching factory. With no metric it returns null,
        /// or an empty JsonObject when the caller needs a placeholder.
        /// </summary>
        private JsonObject WriteAdditionalMetrics(bool canReturnNull = true)
        {
            if (_additionalMetric == null)
                return canReturnNull ? null : new JsonObject();

            JsonObject json;
            IDictionary<string, JsonObject> additionalMetrics = new Dictionary<string, JsonObject>();
            _additionalMetric.PrepareWrite();
            _additionalMetric.Write(out json);
            additionalMetrics[_additionalMetric.MetricName] = json;

            return new JsonObject(additionalMetrics);
        }

        /// <summary>
        /// A null argument clears the metric. Otherwise the metric is reset and the map is scanned.
        /// The first entry whose key has a registered factory is built, fills itself from its JSON,
        /// and ends the scan. Any later entries are ignored, and if nothing matches or the JSON is
        /// not a dictionary, the metric stays null.
        /// </summary>
        private void ReadAdditionalMetric(JsonObject additionalMetrics)
        {
            if (additionalMetrics == null)
            {
                _additionalMetric = null;
                return;
            }

            IDictionary<string, JsonObject> dictionary = additionalMetrics.DictionaryObject;
            _additionalMetric = null;

            if (dictionary != null)
            {
                foreach (var item in dictionary)
                {
                    if (AdditionalMetricFactories.TryGetValue(item.Key, out var tryFactory))
                    {
                        var niceMetric = tryFactory();
                        niceMetric.Read(item.Value);
                        _additionalMetric = niceMetric;
                        break;
                    }
                }
            }
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            return GetMonitorHeader(format, false);
        }

        /// <summary>
        /// In HTML, each header cell calls showChart with the key, its own chart number, the id or
        /// the literal null, the interval values, the includeId and full-metric flags as 0 or 1,
        /// and the modifier. The column order must match the cells written by GetMonitorContent.
        /// </summary>
        internal string GetMonitorHeader(MonitorFormat format, bool includeId, long? id = default(long?), string key = null, int intervalType = 0, int intervalIndex = 0, string modifier = null, bool showFullMetric = false, string idName = null)
        {
            string result;

            if (format == MonitorFormat.Html)
            {
                var writer = new HtmlWriter();

                int iId = includeId ? 1 : 0;
                int chartFull = showFullMetric ? 1 : 0;
                string sId = id.HasValue ? $"{id}" : "null";
                string modifierId = modifier ?? "null";

                if (includeId)
                    writer.Th(idName ?? "ID");
                writer.Append($"<th onclick='showChart(\"{key}\", 4, {sId}, {intervalType}, {intervalIndex}, {iId}, {modifierId}, {chartFull})'>Success-Count</th>")
                      .Append($"<th onclick='showChart(\"{key}\", 5, {sId}, {intervalType}, {intervalIndex}, {iId}, {modifierId}, {chartFull})'>Failure-Count</th>")
                      .Append($"<th onclick='showChart(\"{key}\", 3, {sId}, {intervalType}, {intervalIndex}, {iId}, {modifierId}, {chartFull})'>Success-Pct [%]</th>")
                      .Append($"<th onclick='showChart(\"{key}\", 6, {sId}, {intervalType}, {intervalIndex}, {iId}, {modifierId}, {chartFull})'>Averaging-Counter</th>")
                      .Append($"<th onclick='showChart(\"{key}\", 1, {sId}, {intervalType}, {intervalIndex}, {iId}, {modifierId}, {chartFull})'>Average</th>")
                      .Append($"<th onclick='showChart(\"{key}\", 2, {sId}, {intervalType}, {intervalIndex}, {iId}, {modifierId}, {chartFull})'>Max</th>")
                      .Append($"<th onclick='showChart(\"{key}\", 7, {sId}, {intervalType}, {intervalIndex}, {iId}, {modifierId}, {chartFull})'>{_additionalMetric?.ChartName ?? "Custom-Metric"}</th>");
                result = writer.ToString();
            }
            else
            {
                // The same seven columns as the HTML header, optionally preceded by the id column.
                // The last column is named by the additional metric's ChartName when there is one.
                string headers = "Success-Count,Failure-Count,Success-Pct,Averaging-Counter,Average,Max," + (_additionalMetric?.ChartName ?? "Custom-Metric");

                result = (includeId ? (idName ?? "ID") + "," : string.Empty) + headers;
            }

            return result;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            return GetMonitorContent(format, false, null, 0);
        }

        /// <summary>
        /// In HTML, an included id becomes a link to the query page of TimeIntervalMetricJob's
        /// monitor, passing key, id, interval and modifier. The counts are formatted with the
        /// invariant culture.
        /// </summary>
        internal string GetMonitorContent(MonitorFormat format, bool includeId, string key, int intervalType, string modifier = null, bool showFullMetric = false)
        {
            string result;

            if (format == MonitorFormat.Html)
            {
                HtmlWriter writer = new HtmlWriter();

                if (includeId)
                {
                    writer.Td().Anchor($"./query?name={TimeIntervalMetricJob.Instance.MonitorName}&parameters=key,{key}|id,{_id}|interval,{intervalType}|custommodifier,{modifier}", _id).TdEnd();
                }

                writer.Td(SuccessCounter.ToString("n0", System.Globalization.CultureInfo.InvariantCulture), "right")
                      .Td(FailureCounter.ToString("n0", System.Globalization.CultureInfo.InvariantCulture), "right")
                      .Td(SuccessPercentage.ToString("f2", System.Globalization.CultureInfo.InvariantCulture), "right")
                      .Td(AveragingCounter.ToString("n0", System.Globalization.CultureInfo.InvariantCulture), "right")
                      .Td(Average.ToString("n2", System.Globalization.CultureInfo.InvariantCulture), "right")
                      .Td(MaxCounter.ToString("n0", System.Globalization.CultureInfo.InvariantCulture), "right");
                // The last cell shows either the metric's full nested monitor output or its single
                // value, and becomes a blank cell when there is no metric or the value is null.
                if (_additionalMetric != null)
                {
                    if (showFullMetric)
                    {
                        writer.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _additionalMetric));
                    }
                    else
                    {
                        writer.Td(_additionalMetric.GetTimeIntervalMetricValue(modifier)?.ToString("n2") ?? "&nbsp;", "right");
                    }
                }
                else
                {
                    writer.Td("&nbsp;");
                }

                result = writer.ToString();
            }
            else
            {
                // Interpolation formats the values with the current culture. A missing additional
                // metric leaves an empty final field.
                string output = $"{SuccessCounter},{FailureCounter},{SuccessPercentage},{AveragingCounter},{Average},{MaxCounter},{_additionalMetric?.GetTimeIntervalMetricValue(modifier)}";

                result = includeId ? $"{_id},{output}" : output;
            }

            return result;
        }

        public bool Equals(TimeIntervalMetric other)
        {
            // Compares every stored field, and also the base state and the additional metric,
            // through ObjectUtility.Equals.
            bool result = base.Equals(other)
                          && _id.Equals(other._id)
                          && _counterFailure.Equals(other._counterFailure)
                          && _counterSuccess.Equals(other._counterSuccess)
                          && _counterForAveraging.Equals(other._counterForAveraging)
                          && _counterMax.Equals(other._counterMax)
                          && ObjectUtility.Equals(_additionalMetric, other._additionalMetric);

            return result;
        }

        public object Clone()
        {
            return new TimeIntervalMetric(this);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first because only versions above 2 may receive an additional
            // metric.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;

            _id = RandomizeUtility.RandomLong(parameters, RandomizeId);
            _counterFailure = RandomizeUtility.RandomLong(parameters, RandomizeCounterFailure);
            _counterSuccess = RandomizeUtility.RandomLong(parameters, RandomizeCounterSuccess);
            _counterForAveraging = RandomizeUtility.RandomLong(parameters, RandomizeCounterForAveraging);
            _counterMax = RandomizeUtility.RandomLong(parameters, RandomizeCounterMax);
            _additionalMetric = null;

            if (version > 2)
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasAdditionalMetric))
                {
                    int max = AdditionalMetricFactories.Count;

                    if (max > 0)
                    {
                        // Picks one registered factory at random by its position in a copy of the
                        // registry's values, then randomizes the new metric with the same
                        // parameters.
                        int randomIndex = RandomizeUtility.RandomInt(0, max, false);
                        _additionalMetric = new List<Func<IAdditionalTimeIntervalMetric>>(AdditionalMetricFactories.Values)[randomIndex]();
                        _additionalMetric.Randomize(parameters);
                    }
                }
        }

        public void IncrementCounter(bool success) => IncrementCounter(success, 0L);

        /// <summary>
        /// Counts one success or one failure. A non-zero value is added to the averaging sum and
        /// replaces the max when it is larger. For example, a max of 50 and a value of 80 raise the
        /// sum by 80 and set the max to 80. A zero value skips both steps but is still passed to
        /// the additional metric.
        /// </summary>
        public void IncrementCounter(bool success, long counterForAveraging)
        {
            if (success)
                Interlocked.Increment(ref _counterSuccess);
            else
                Interlocked.Increment(ref _counterFailure);

            if (counterForAveraging != 0L)
            {
                Interlocked.Add(ref _counterForAveraging, counterForAveraging);

                if (counterForAveraging > MaxCounter)
                    Interlocked.Exchange(ref _counterMax, counterForAveraging);
            }

            _additionalMetric?.Aggregate(counterForAveraging);
        }

        /// <summary>
        /// Adds the other instance's counts and keeps the larger max, using plain field arithmetic
        /// rather than Interlocked. The id is left unchanged. The other instance's additional
        /// metric is cloned when this one has none, and merged into it otherwise.
        /// </summary>
        public void Aggregate(TimeIntervalMetric metric)
        {
            _counterFailure += metric._counterFailure;
            _counterForAveraging += metric._counterForAveraging;
            _counterMax = Math.Max(_counterMax, metric._counterMax);
            _counterSuccess += metric._counterSuccess;

            if (metric._additionalMetric != null)
            {
                if (_additionalMetric == null)
                    _additionalMetric = (IAdditionalTimeIntervalMetric)metric._additionalMetric.Clone();
                else
                    _additionalMetric.Merge(metric._additionalMetric);
            }
        }

        public double GetCustomMetric(string modifier)
        {
            // Yields 0 when there is no additional metric or it returns null for the modifier.
            var cnt = _additionalMetric?.GetTimeIntervalMetricValue(modifier);
            return cnt ?? 0;
        }
    }
}
