/*
 * Counts successes and failures for one time interval of a given granularity (day, hour, minute or
 * month). It keeps one running total for all ids plus a per-id dictionary guarded by
 * `_lockObject`. AddMetric updates both the per-id entry and the total, and Aggregate merges a
 * whole container into this one. State is saved through a versioned binary layout, a positional
 * JSON array or a byte-keyed dictionary. The binary (version 2 and below), JSON and
 * byte-dictionary readers hand their dictionary to AssignDictionaryMetrics, which caps the id
 * count by folding extra ids into the -1 bucket. The monitor methods render the same data as HTML
 * rows or CSV lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Threading
{
    using System.Runtime.Serialization;

    [DataContract]
    public class TimeIntervalMetricContainer : BaseVersionedData, ICloneable, IComparable<TimeIntervalMetricContainer>,
        IEquatable<TimeIntervalMetricContainer>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
    {
        /// <summary>
        /// Range Randomize uses when choosing how many per-id entries to generate.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountMetrics = new RandomizeParameter(RandomizeCountMetricsKey, 0, 5);

        /// <summary>
        /// Covers every IntervalType value from Day (0) to Month (3); Randomize then swaps out
        /// types that the chosen version's format cannot hold.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIntervalType = new RandomizeParameter(RandomizeIntervalTypeKey,
            (int) IntervalType.Day, (int) IntervalType.Month);

        /// <summary>
        /// Parameter passed to RandomDateTime when Randomize picks the interval timestamp.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTimeInterval = new RandomizeParameter(RandomizeTimeIntervalKey,
            1, 100);

        /// <summary>
        /// Built from CurrentVersionValue; Randomize draws the version from it first because the
        /// interval-type limits depend on the version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
            CurrentVersionValue);

        /// <summary>
        /// Totals across all ids; kept non-null because the property setter ignores null and the
        /// byte-dictionary reader substitutes a new instance.
        /// </summary>
        private TimeIntervalMetric _aggregateMetrics = new TimeIntervalMetric();

        /// <summary>
        /// Per-id metrics; the key -1 is the overflow bucket for ids beyond
        /// TimeIntervalMetricJob.MaxIds. It is replaced wholesale by AssignDictionaryMetrics and
        /// the DictionaryMetrics setter.
        /// </summary>
        private Dictionary<long, TimeIntervalMetric> _dictionaryMetrics = new Dictionary<long, TimeIntervalMetric>();
        private IntervalType _intervalType;
        /// <summary>
        /// Guards `_dictionaryMetrics` only; updates to `_aggregateMetrics` in AddMetric and
        /// Aggregate happen outside it.
        /// </summary>
        private object _lockObject = new object();

        private DateTime _timeInterval;

        public TimeIntervalMetricContainer()
        {
        }

        /// <summary>
        /// True maps to Hour and false to Day; no factory is passed, so the aggregate keeps its
        /// default instance.
        /// </summary>
        public TimeIntervalMetricContainer(DateTime timeInterval, bool isIntervalByHour)
            : this(timeInterval, isIntervalByHour ? IntervalType.Hour : IntervalType.Day, null)
        {
        }

        /// <summary>
        /// The factory is called once, here, to attach extra metric data to the aggregate only;
        /// per-id entries get theirs from the factory passed to AddMetric.
        /// </summary>
        public TimeIntervalMetricContainer(DateTime timeInterval, IntervalType intervalType,
            Func<IAdditionalTimeIntervalMetric> factory)
        {
            _timeInterval = timeInterval;
            _intervalType = intervalType;
            if (factory != null)
                _aggregateMetrics = new TimeIntervalMetric(factory());
        }

        /// <summary>
        /// The aggregate is always cloned. When skipCopyingNonAggregatedMetrics is true, the copy
        /// keeps the empty dictionary from the field initializer, so CountMetrics is 0 while the
        /// aggregate still carries the totals.
        /// </summary>
        public TimeIntervalMetricContainer(TimeIntervalMetricContainer copyFrom, bool skipCopyingNonAggregatedMetrics)
            : base(copyFrom)
        {
            _timeInterval = copyFrom._timeInterval;
            _intervalType = copyFrom._intervalType;
            _aggregateMetrics = (TimeIntervalMetric) copyFrom._aggregateMetrics.Clone();
            if (!skipCopyingNonAggregatedMetrics)
            {
                lock (copyFrom._lockObject)
                {
                    // The source lock is held for the whole copy so entries cannot change
                    // mid-enumeration; capacity is at least 17, so 40 entries give 41 and 3
                    // entries give 17.
                    _dictionaryMetrics = new Dictionary<long, TimeIntervalMetric>(Math.Max(17, 1 + copyFrom._dictionaryMetrics.Count));
                    foreach (var kvpair in copyFrom._dictionaryMetrics)
                    {
                        _dictionaryMetrics[kvpair.Key] = (TimeIntervalMetric) kvpair.Value.Clone();
                    }
                }
            }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }


        public override int DictionaryCapacity
        {
            get { return 9; }
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing; there is no setter, so entries are
        /// added only through AddMetric, Aggregate or the readers.
        /// </summary>
        public TimeIntervalMetric this[long id]
        {
            get
            {
                TimeIntervalMetric value;
                lock (_lockObject)
                {
                    _dictionaryMetrics.TryGetValue(id, out value);
                }
                return value;
            }
        }

        /// <summary>
        /// Deep copy, including every per-id metric.
        /// </summary>
        public object Clone()
        {
            return new TimeIntervalMetricContainer(this, false);
        }

        public TimeIntervalMetricContainer Clone(bool skipCopyingNonAggregatedMetrics)
        {
            return new TimeIntervalMetricContainer(this, skipCopyingNonAggregatedMetrics);
        }

        /// <summary>
        /// Version 3 and above writes the whole object as byte-keyed BSON and returns before the
        /// end-of-record marker. Older versions write the interval type, timestamp, aggregate,
        /// dictionary and marker in that order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            var two = Version;
            if (two > 2)
            {
                JsonObject.WriteByteBson(this, writer, true, ByteKeyDictionaryMetrics);
                return;
            }

            // Version 2 stores the type as a byte; version 1 stores only a bool that is true for
            // Hour, so Minute and Month are written as false and read back as Day.
            if (two > 1)
                writer.Write((byte) _intervalType);
            else
                writer.Write(_intervalType == IntervalType.Hour);
            BinaryFileUtility.WriteDateTime(writer, _timeInterval);
            _aggregateMetrics.Write(writer);
            // Held so the dictionary cannot change while WriteDictionary4 enumerates it.
            lock (_lockObject)
            {
                BinaryFileUtility.WriteDictionary4(writer, _dictionaryMetrics);
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Must mirror Write field for field, since the binary layout has no keys.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            var two = Version;
            if (two > 2)
            {
                JsonObject.ReadByteBson(this, reader, true);
                return;
            }

            if (two > 1)
                _intervalType = (IntervalType) reader.ReadByte();
            else
                _intervalType = reader.ReadBoolean() ? IntervalType.Hour : IntervalType.Day;
            BinaryFileUtility.ReadDateTime(reader, ref _timeInterval);
            _aggregateMetrics.Read(reader);

            // Reading into a fresh dictionary lets AssignDictionaryMetrics apply the id cap and
            // swap it in under the lock in one step.
            var tmp = new Dictionary<long, TimeIntervalMetric>();
            BinaryFileUtility.ReadDictionary4(reader, tmp);
            AssignDictionaryMetrics(tmp);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Produces a five-element array in a fixed order: version, interval type, timestamp,
        /// aggregate, dictionary. Read indexes the same positions. The interval type goes out as a
        /// number from version 2 and as the Hour bool for version 1.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            const int size = JsonSizeV1;

            var elements = new List<JsonObject>(size);
            elements.Add(new JsonObject(Version));
            if (Version > 1)
                elements.Add(new JsonObject((long) _intervalType));
            else
                elements.Add(new JsonObject(_intervalType == IntervalType.Hour));
            elements.Add(new JsonObject(_timeInterval));
            elements.Add(JsonObject.ConvertObjectToJsonObject(_aggregateMetrics));
            lock (_lockObject)
            {
                elements.Add(JsonObject.ConvertDictionaryToJsonObject(_dictionaryMetrics));
            }
            writer = new JsonObject(elements);
        }

        public void Read(JsonObject reader)
        {
            const int size = JsonSizeV1;
            // The array is checked against JsonSizeV1 before positions 0 to 4 are indexed.
            reader.ValidateArray(size);

            var elements = reader.ArrayObject;
            var idx = 0;
            // Version is read first because it decides how the next element is decoded.
            Version = (byte) elements[idx++].IntegerObject;

            var intervalTypeObject = elements[idx++];
            if (Version > 1)
                _intervalType = (IntervalType) intervalTypeObject.IntegerObject;
            else
                _intervalType = intervalTypeObject.BooleanObject ? IntervalType.Hour : IntervalType.Day;
            _timeInterval = elements[idx++].DateTimeObject;
            
            _aggregateMetrics.Read(elements[idx++]);

            // Starts as null; if the conversion leaves it null, AssignDictionaryMetrics
            // substitutes an empty dictionary.
            Dictionary<long, TimeIntervalMetric> dic = null;
            JsonObject.ConvertJsonObjectToDictionary(elements[idx++], ref dic);
            
            AssignDictionaryMetrics(dic);            
        }

        /// <summary>
        /// Uses keys 1 to 4 and writes no version entry; the dictionary entry is added under the
        /// lock so it cannot change while being serialized.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var serializer = new JsonSerializationByteBuilder(writer);
            serializer
                .AddEntry(ByteKeyIntervalType, (byte)(_intervalType))
                .AddEntry(ByteKeyTimeInterval, _timeInterval)
                .AddEntry(ByteKeyAggregateMetrics, (IJsonWriterByteDictionary)_aggregateMetrics);
            lock (_lockObject)
            {
                serializer.AddEntryDictionary(ByteKeyDictionaryMetrics, _dictionaryMetrics);
            }
        }

        /// <summary>
        /// Any missing key falls back to a default: Day, DateTime.MinValue, a new aggregate, or a
        /// null dictionary that AssignDictionaryMetrics turns into an empty one.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var deserializer = new JsonByteDeserializer(reader);
            _intervalType = (IntervalType) deserializer.GetInt(ByteKeyIntervalType, (int)IntervalType.Day);
            _timeInterval = deserializer.GetDateTime(ByteKeyTimeInterval, DateTime.MinValue);
            _aggregateMetrics = deserializer.GetObject(ByteKeyAggregateMetrics, (TimeIntervalMetric)null) ?? new TimeIntervalMetric();

            Dictionary<long, TimeIntervalMetric> tmp;
            deserializer.GetDictionaryWithObjects(ByteKeyDictionaryMetrics, out tmp, null);
            AssignDictionaryMetrics(tmp);
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            return GetMonitorHeaderWithChartLinks(format, null, null, null, false);
        }

        /// <summary>
        /// HTML builds a header row of Timestamp, then the aggregate's columns, then an IDs column.
        /// CSV prefixes the aggregate header with "Timestamp (UTC)," and always passes false for
        /// showFullMetric.
        /// </summary>
        public string GetMonitorHeaderWithChartLinks(MonitorFormat format, long? id = null, string key = null, string modifier = null, bool showFullMetric = false)
        {
            if (format == MonitorFormat.HTML)
            {
                var writer = new HtmlWriter();
                writer.Table().Tr().Th("Timestamp (UTC)");
                writer.Append(_aggregateMetrics.GetMonitorHeader(format, false, id, key, (int) _intervalType, 0, modifier, showFullMetric, null));
                writer.Th("IDs");
                writer.TrEnd();
                return writer.ToString();
            }

            return "Timestamp (UTC)," +
                   _aggregateMetrics.GetMonitorHeader(format, false, id, key, (int) _intervalType, 0, modifier, false, null) +
                   Environment.NewLine;
        }

        /// <summary>
        /// Headers for the per-id breakdown; the true flag passed to the aggregate selects its
        /// by-id columns. The hour-style timestamp format is used for every type except Day.
        /// </summary>
        internal string GetMonitorHeaderByIds(MonitorFormat format, string key = null, int intervalIndex = 0, string modifier = null, bool showFullMetric = false, string idName = null)
        {
            if (format == MonitorFormat.HTML)
            {
                var writer = new HtmlWriter();
                writer.Table()
                    .Tr().Th("Timestamp (UTC)").TrEnd()
                    .Tr().Td(DateTimeUtility.GetString(_timeInterval, (_intervalType != IntervalType.Day) ? DateTimeUtility.Format.DateTimeFriendlyHour : DateTimeUtility.Format.DateTimeFriendsly)).TrEnd()
                    .TableEnd()
                    .Hr();
                writer.Table().Tr();
                writer.Append(_aggregateMetrics.GetMonitorHeader(format, true, null, key, (int) _intervalType, intervalIndex, modifier, showFullMetric, idName));
                writer.TrEnd();
                return writer.ToString();
            }
            return _aggregateMetrics.GetMonitorHeader(format, true, null, key, (int) _intervalType, intervalIndex, modifier, false, idName) +
                   Environment.NewLine;
        }

        /// <summary>
        /// Wraps the timestamp cell and the aggregate's content in one table row, whatever format
        /// is passed.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Tr().Td(DateTimeUtility.GetString(_timeInterval,
                (_intervalType != IntervalType.Day) ? DateTimeUtility.Format.DateTimeFriendlyHour : DateTimeUtility.Format.DateTimeFriendsly));
            writer.Append(_aggregateMetrics.GetMonitorContent(format));
            writer.TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// A null id shows the aggregate, and any other id shows that id's metric, which may be
        /// null. A missing metric gets seven empty cells in HTML and six empty CSV fields. The HTML
        /// row ends with a Go button linking to the per-id view for this interval type and index.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format, long? id, string key, int intervalIndex, string modifier, bool showFullMetric)
        {
            var timeStampString = DateTimeUtility.GetString(_timeInterval,
                (_intervalType != IntervalType.Day) ? DateTimeUtility.Format.DateTimeFriendlyHour : DateTimeUtility.Format.DateTimeFriendsly);

            var metrics = id == null ? _aggregateMetrics : this[id.Value];
            if (format == MonitorFormat.HTML)
            {
                var writer = new HtmlWriter();
                writer.Tr().Td(HtmlUtility.Nobr(timeStampString));
                if (metrics != null)
                {
                    writer.Append(metrics.GetMonitorContent(format, false, null, 0, modifier, showFullMetric));
                }
                else
                {
                    writer.Td("&nbsp;").Td("&nbsp;").Td("&nbsp;").Td("&nbsp;").Td("&nbsp;").Td("&nbsp;").Td("&nbsp;");
                }
                // Key and modifier are escaped; the interval type is sent as its integer value,
                // for example Minute becomes 2.
                writer.Td("<button onclick=\"window.location='./query?name=" + TimeIntervalMetricJob.Instance.MonitorName +
                          "&parameters=key," + EscapeQueryValue(key) +
                          "|showkeyids,1" +
                          "|interval," + ((int) _intervalType) +
                          "|index," + intervalIndex +
                          "|custommodifier," + EscapeQueryValue(modifier) + "';\">Go</button>");
                writer.TrEnd();
                return writer.ToString();
            }

            return metrics != null
                ? timeStampString + "," + metrics.GetMonitorContent(format) + Environment.NewLine
                : timeStampString + ",,,,,," + Environment.NewLine;
        }

        /// <summary>
        /// Null and empty both become an empty string; passing null to Uri.EscapeDataString would
        /// throw.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Returns an empty string for an unknown id so callers can concatenate results without
        /// null checks.
        /// </summary>
        public string GetMonitorContentByIds(MonitorFormat format, long id, string key, string modifier, bool showFullMetric)
        {
            var metrics = this[id];
            if (metrics == null)
                return string.Empty;

            if (format == MonitorFormat.HTML)
            {
                // When adding content for IDs on the same row, the above function "GetMonitorContent" is assumed to be called
                // previously irrespective of whether that aggregate is valid or not valid.
                var writer = new HtmlWriter();
                writer.Tr();
                writer.Append(metrics.GetMonitorContent(format, true, key, (int)_intervalType, modifier, showFullMetric));
                writer.TrEnd();
                return writer.ToString();
            }

            // When adding content for IDs on the same row, the above function "GetMonitorContent" is assumed to be called
            // previously irrespective of whether that aggregate is valid or not valid.
            return metrics.GetMonitorContent(format, true, key, (int)_intervalType) + Environment.NewLine;
        }
        #region Comparable

        /// <summary>
        /// Orders by timestamp only, so two containers for the same time compare as 0 even when
        /// Equals returns false.
        /// </summary>
        public int CompareTo(TimeIntervalMetricContainer other)
        {
            return _timeInterval.CompareTo(other._timeInterval);
        }

        /// <summary>
        /// Compares the base, type, time, entry count and aggregate, then looks up every key of
        /// this dictionary in the other. With equal counts and every key found, both dictionaries
        /// hold the same key set.
        /// </summary>
        public bool Equals(TimeIntervalMetricContainer other)
        {
            bool bRet = base.Equals(other)
                        && _intervalType.Equals(other._intervalType)
                        && _timeInterval.Equals(other._timeInterval)
                        && CountMetrics.Equals(other.CountMetrics)
                        && _aggregateMetrics.Equals(other._aggregateMetrics);
            if (bRet && CountMetrics > 0)
            {
                TimeIntervalMetric otherMetric;
                foreach (var kvpair in _dictionaryMetrics)
                {
                    bRet = other._dictionaryMetrics.TryGetValue(kvpair.Key, out otherMetric) &&
                           kvpair.Value.Equals(otherMetric);
                    if (!bRet)
                    {
                        break;
                    }
                }
            }
            return bRet;
        }
        #endregion Comparable

        #region Randomizable

        /// <summary>
        /// Draws the version first, then the interval type. Minute needs version 2 or higher and
        /// Month needs version 3; for example, version 2 with Month becomes Day. The aggregate's Id
        /// is reset to 0 after randomizing.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            var version = Version;
            _intervalType = (IntervalType) RandomizeUtility.RandomByte(parameters, RandomizeIntervalType);
            if (_intervalType == IntervalType.Minute && version < 2)
                _intervalType = IntervalType.Day;
            if (_intervalType == IntervalType.Month && version < 3)
                _intervalType = IntervalType.Day;
            _timeInterval = RandomizeUtility.RandomDateTime(parameters, RandomizeTimeInterval);

            RandomizeUtility.RandomizeDictionary(ref _dictionaryMetrics, parameters,
                RandomizeUtility.RandomInt(parameters, RandomizeCountMetrics));

            _aggregateMetrics.Randomize(parameters);
            _aggregateMetrics.Id = 0;
        }

        #endregion Randomizable

        #region Public

        /// <summary>
        /// Counts only per-id entries, including the -1 overflow bucket when present.
        /// </summary>
        public int CountMetrics
        {
            get
            {
                int result;
                lock (_lockObject)
                {
                    result = _dictionaryMetrics.Count;
                }
                return result;
            }
        }

        /// <summary>
        /// Null assignments are ignored so the aggregate is never null.
        /// </summary>
        [DataMember]
        [CPMember(ByteKeyAggregateMetrics)]
        public TimeIntervalMetric AggregateMetrics
        {
            get { return _aggregateMetrics; }
            set
            {
                if (value != null)
                    _aggregateMetrics = value;
            }
        }

        /// <summary>
        /// The getter hands out the internal dictionary itself, while the setter stores a copy of
        /// the one given; null is ignored.
        /// </summary>
        [DataMember]
        [CPMember(ByteKeyDictionaryMetrics)]
        public IDictionary<long, TimeIntervalMetric> DictionaryMetrics
        {
            get { return _dictionaryMetrics; }
            set
            {
                if (value != null)
                    _dictionaryMetrics = new Dictionary<long, TimeIntervalMetric>(value);
            }
        }

        public void AddMetric(long id, bool success)
        {
            AddMetric(id, success, 0, null);
        }

        /// <summary>
        /// Under the lock, an unknown id is redirected to the -1 bucket once the dictionary holds
        /// MaxIds entries. If MaxIds were 100 and 100 ids existed, a new id 555 would count under
        /// -1, and creating that bucket makes 101 entries. The factory runs only when a new entry
        /// is created. Both counters are then incremented outside the lock.
        /// </summary>
        public void AddMetric(long id, bool success, long counterForAveraging, Func<IAdditionalTimeIntervalMetric> additionalMetric)
        {
            TimeIntervalMetric metric;
            lock (_lockObject)
            {
                if (!_dictionaryMetrics.TryGetValue(id, out metric))
                {
                    if (_dictionaryMetrics.Count >= TimeIntervalMetricJob.MaxIds)
                    {
                        id = OtherMetricId;
                        _dictionaryMetrics.TryGetValue(id, out metric);
                    }
                }
                if (metric == null)
                {
                    metric = new TimeIntervalMetric(id, additionalMetric != null ? additionalMetric() : null);
                    _dictionaryMetrics.Add(id, metric);
                }
            }
            metric.IncrementCounter(success, counterForAveraging);
            _aggregateMetrics.IncrementCounter(success, counterForAveraging);
        }

        /// <summary>
        /// Ids missing here are added as new metrics built from the other container's entry, and
        /// existing ids are merged. No MaxIds cap is applied on this path. The aggregates are
        /// merged after the lock is released.
        /// </summary>
        public void Aggregate(TimeIntervalMetricContainer metricContainer)
        {
            lock (_lockObject)
            {
                TimeIntervalMetric thisMetric, otherMetric;
                foreach (var kvpair in metricContainer._dictionaryMetrics)
                {
                    var idKey = kvpair.Key;
                    otherMetric = kvpair.Value;
                    if (!_dictionaryMetrics.TryGetValue(idKey, out thisMetric))
                    {
                        thisMetric = new TimeIntervalMetric(otherMetric);
                        _dictionaryMetrics.Add(idKey, thisMetric);
                    }
                    else
                    {
                        thisMetric.Aggregate(otherMetric);
                    }
                }
            }
            _aggregateMetrics.Aggregate(metricContainer._aggregateMetrics);
        }

        /// <summary>
        /// When the count exceeds MaxIds, metrics are sorted by their own ordering. The first
        /// MaxIds are kept, except an existing -1 entry, and the rest are folded into a new -1
        /// entry. With MaxIds 3 and five sorted entries without -1, positions 3 and 4 are folded,
        /// leaving four entries. The result, or an empty dictionary for null, is swapped in under
        /// the lock.
        /// </summary>
        private void AssignDictionaryMetrics(Dictionary<long, TimeIntervalMetric> dictionaryMetricsTmp)
        {
            var count = dictionaryMetricsTmp == null ? 0 : dictionaryMetricsTmp.Count;
            var maxIdsAllowed = TimeIntervalMetricJob.MaxIds;
            if (count > maxIdsAllowed)
            {
                var list = dictionaryMetricsTmp.Values.ToList();
                list.Sort();
                
                var metricOther = new TimeIntervalMetric() { Id = OtherMetricId}; 
                for (var i = 0; i < count; i++)
                {
                    var metric = list[i];
                    var id = metric.Id;
                    // An existing -1 entry is never kept, whatever its position, so its counts
                    // move into the new bucket and the Add below cannot hit a duplicate key.
                    if (id != OtherMetricId && i < maxIdsAllowed) continue;

                    dictionaryMetricsTmp.Remove(id);
                    metricOther.Aggregate(metric);
                }
                dictionaryMetricsTmp.Add(metricOther.Id, metricOther);
            }
            lock (_lockObject)
            {
                _dictionaryMetrics = dictionaryMetricsTmp ?? new Dictionary<long, TimeIntervalMetric>();
            }
        }

        /// <summary>
        /// Only per-id entries are cleared; the aggregate keeps its totals, so it no longer equals
        /// the sum of the entries.
        /// </summary>
        public void ClearDictionaryMetrics()
        {
            lock (_lockObject)
            {
                _dictionaryMetrics.Clear();
            }
        }

        [CPMember(ByteKeyTimeInterval)]
        [DataMember]
        public DateTime TimeInterval
        {
            get { return _timeInterval; }
            set { _timeInterval = value; }
        }

        [CPMember(ByteKeyIntervalType)]
        [DataMember]
        public IntervalType Interval
        {
            get { return _intervalType; }
            set { _intervalType = value; }
        }

        public bool IsIntervalByMinute
        {
            get { return _intervalType == IntervalType.Minute; }
        }

        public bool IsIntervalByHour
        {
            get { return _intervalType == IntervalType.Hour; }
        }

        public bool IsIntervalByDay
        {
            get { return _intervalType == IntervalType.Day; }
        }

        public bool IsIntervalByMonth
        {
            get { return _intervalType == IntervalType.Month; }
        }

        /// <summary>
        /// The numeric values are persisted: as a byte in binary version 2 and the byte dictionary,
        /// and as an integer in JSON. Changing them would misread stored data.
        /// </summary>
        public enum IntervalType : int
        {
            Day = 0,
            Hour = 1,
            Minute = 2,
            Month = 3
        }

        /// <summary>
        /// Version 3 selects the byte-keyed BSON path in the binary Write and Read.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "TimeIntervalMetricContainer";

        public const string RandomizeCountMetricsKey = "TimeIntervalMetricContainer.CountMetrics";
        public const string RandomizeIntervalTypeKey = "TimeIntervalMetricContainer.IntervalType";
        public const string RandomizeTimeIntervalKey = "TimeIntervalMetricContainer.TimeInterval";
        public const string RandomizeVersionKey = "TimeIntervalMetricContainer.Version";

        /// <summary>
        /// Element count of the positional JSON array.
        /// </summary>
        private const int JsonSizeV1 = 5;

        /// <summary>
        /// Bucket id for ids beyond the cap; an id of -1 passed to AddMetric shares this bucket.
        /// </summary>
        private const long OtherMetricId = -1;

        // JSON Dictionary keys
        private const byte ByteKeyIntervalType = 1;
        /// <summary>
        /// These keys are shared by the CPMember attributes and the byte-dictionary Write and Read,
        /// so they must stay consistent.
        /// </summary>
        private const byte ByteKeyTimeInterval = 2;
        private const byte ByteKeyAggregateMetrics = 3;
        private const byte ByteKeyDictionaryMetrics = 4;
        #endregion Public
    }
}
