/*
 * Keeps success/failure counters for one time bucket: a running total (AggregateMetrics) plus one
 * TimeIntervalMetric per long id. AddMetric and Aggregate feed both the per-id entries and the
 * total; once the dictionary holds TimeIntervalMetricJob.MaxIds entries, unseen ids are counted
 * under the shared id -1. The container can be saved as binary, as a five-element JSON array or as
 * a byte-keyed dictionary, and every read path passes the dictionary through
 * AssignDictionaryMetrics, which applies the same cap before swapping it in. _lockObject guards
 * the dictionary, while the total is updated outside that lock. The monitor methods render HTML or
 * CSV rows from the total or from a single id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Threading
{
    [DataContract]
    public class TimeIntervalMetricContainer : BaseVersionedData, ICloneable, IComparable<TimeIntervalMetricContainer>,
        IEquatable<TimeIntervalMetricContainer>, IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary, IRandomize
    {
        /// <summary>
        /// Members are saved by their numeric value (byte or integer) and Randomize picks by
        /// numeric range Day..Month, so reordering or inserting values changes how stored data is
        /// read.
        /// </summary>
        public enum IntervalType
        {
            Day,
            Hour,
            Minute,
            Month
        }

        #region Member Variables

        /// <summary>
        /// Versions above 2 make binary Write/Read use the byte-keyed form; versions 1 and 2 use
        /// the field-by-field layout below.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "TimeIntervalMetricContainer";
        public const string RandomizeCountMetricsKey = "TimeIntervalMetricContainer.CountMetrics";
        public const string RandomizeIntervalTypeKey = "TimeIntervalMetricContainer.IntervalType";
        public const string RandomizeTimeIntervalKey = "TimeIntervalMetricContainer.TimeInterval";
        public const string RandomizeVersionKey = "TimeIntervalMetricContainer.Version";
        
        /// <summary>
        /// The JSON array holds version, interval, timestamp, total and dictionary, which is five
        /// entries; Read rejects arrays of another size.
        /// </summary>
        private const int JsonSizeV1 = 5;

        /// <summary>
        /// These keys tag fields in the byte-keyed form and on the CPMember attributes, so
        /// renumbering them breaks stored data; DictionaryCapacity is also derived from the highest
        /// key.
        /// </summary>
        private const byte ByteKeyIntervalType = 1;
        private const byte ByteKeyTimeInterval  = 2;
        private const byte ByteKeyAggregateMetrics = 3;
        private const byte ByteKeyDictionaryMetrics = 4;
        
        private IntervalType _intervalType;
        /// <summary>
        /// Randomize creates between 0 and 5 per-id entries.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountMetrics = new RandomizeParameter(RandomizeCountMetricsKey, 0, 5);
        /// <summary>
        /// The range is the enum's numeric values, Day (0) through Month (3).
        /// </summary>
        private static readonly RandomizeParameter RandomizeIntervalType = new RandomizeParameter(RandomizeIntervalTypeKey, (long) IntervalType.Day, (long) IntervalType.Month);
        private static readonly RandomizeParameter RandomizeTimeInterval = new RandomizeParameter(RandomizeTimeIntervalKey, 1, 100);    
        private static readonly RandomizeParameter RandomizeVersion      = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);    
        private DateTime _timeInterval;

        [CPMember(ByteKeyAggregateMetrics)]
        [DataMember]
        public TimeIntervalMetric AggregateMetrics
        {
            get => _aggregateMetrics;
            // Null is ignored, so _aggregateMetrics is never null; header, content, write and
            // equality code all dereference it.
            set
            {
                if (value != null)
                {
                    _aggregateMetrics = value;
                }
            }
        }
     
        public int CountMetrics
        {
            get
            {
                lock (_lockObject)
                {
                    return _dictionaryMetrics.Count;
                }
            }
        }

        [CPMember(ByteKeyDictionaryMetrics)]
        [DataMember]
        public IDictionary<long, TimeIntervalMetric> DictionaryMetrics
        {
            // The getter returns the internal dictionary itself, not a copy, so changes made
            // through it affect this container.
            get => _dictionaryMetrics;
            set
            {
                if (value != null)
                {
                    // A non-null value is copied into a new Dictionary, so later changes to the
                    // caller's map are not seen; null is ignored.
                    _dictionaryMetrics = new Dictionary<long, TimeIntervalMetric>(value);
                }
            }
        }

        [CPMember(ByteKeyIntervalType)]
        [DataMember]
        public IntervalType Interval
        {
            get => _intervalType;
            set => _intervalType = value;
        }

        public bool IsIntervalByDay => _intervalType == IntervalType.Day;

        public bool IsIntervalByHour => _intervalType == IntervalType.Hour;

        public bool IsIntervalByMinute => _intervalType == IntervalType.Minute;

        public bool IsIntervalByMonth => _intervalType == IntervalType.Month;

        [CPMember(ByteKeyTimeInterval)]
        [DataMember]
        public DateTime TimeInterval
        {
            get => _timeInterval;
            set => _timeInterval = value;
        }

        public override byte CurrentVersion => CurrentVersionValue;

        private Dictionary<long, TimeIntervalMetric> _dictionaryMetrics = new Dictionary<long, TimeIntervalMetric>();
        private TimeIntervalMetric _aggregateMetrics = new TimeIntervalMetric();
        /// <summary>
        /// Guards reads, writes and replacement of _dictionaryMetrics; the copy constructor also
        /// locks the source's object while cloning.
        /// </summary>
        private Object _lockObject = new Object();
        /// <summary>
        /// Highest byte key times two plus one: 4 * 2 + 1 = 9.
        /// </summary>
        public override int DictionaryCapacity => (int) (ByteKeyDictionaryMetrics * 2 + 1);

        #endregion

        #region Constructors

        public TimeIntervalMetricContainer()
        {
        }

        /// <summary>
        /// true gives Hour and false gives Day; with no factory, the total stays a plain
        /// TimeIntervalMetric.
        /// </summary>
        public TimeIntervalMetricContainer(DateTime timeInterval, bool isIntervalByHour) : this(timeInterval, isIntervalByHour ? IntervalType.Hour : IntervalType.Day, null)
        {
        }

        /// <summary>
        /// The factory is called once, here, to build the total; per-id entries call their own
        /// factory in AddMetric.
        /// </summary>
        public TimeIntervalMetricContainer(DateTime timeInterval, IntervalType intervalType, Func<IAdditionalTimeIntervalMetric> factory)
        {
            _timeInterval = timeInterval;
            _intervalType = intervalType;
            if (factory != null)
            {
                _aggregateMetrics = new TimeIntervalMetric(factory());
            }
        }

        /// <summary>
        /// Deep copy: the total and each per-id metric are cloned. With
        /// skipCopyingNonAggregatedMetrics set, the dictionary stays empty from its initializer.
        /// Capacity is at least 17; for example, a source with 40 entries gives capacity 41.
        /// </summary>
        public TimeIntervalMetricContainer(TimeIntervalMetricContainer copyFrom, bool skipCopyingNonAggregatedMetrics) : base(copyFrom)
        {
            _timeInterval = copyFrom._timeInterval;
            _intervalType = copyFrom._intervalType;
            _aggregateMetrics = (TimeIntervalMetric) copyFrom._aggregateMetrics.Clone();
            if (!skipCopyingNonAggregatedMetrics)
            {
                lock (copyFrom._lockObject)
                {
                    // Counted and copied under the source's lock so that concurrent AddMetric
                    // calls on the source cannot change the dictionary mid-copy.
                    _dictionaryMetrics = new Dictionary<long, TimeIntervalMetric>(Math.Max(17, 1 + copyFrom._dictionaryMetrics.Count));
                    foreach (KeyValuePair<long, TimeIntervalMetric> kvp in copyFrom._dictionaryMetrics)
                    {
                        _dictionaryMetrics[kvp.Key] = (TimeIntervalMetric) kvp.Value.Clone();
                    }
                }
            }
        }
        #endregion

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      // Delegates to RandomizeUtility with this class's current version and version key.
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

        #region Public Interface

        /// <summary>
        /// Returns null when the id is absent, because TryGetValue leaves the out value at its
        /// default.
        /// </summary>
        public TimeIntervalMetric this[long id]
        {
            get
            {
                TimeIntervalMetric timeIntervalMetric;
                lock (_lockObject)
                {
                    _dictionaryMetrics.TryGetValue(id, out timeIntervalMetric);
                }
                return timeIntervalMetric;
            }
        }

        public Object Clone()
        {
            // A full copy, including per-id metrics.
            return new TimeIntervalMetricContainer(this, false);
        }

        public TimeIntervalMetricContainer Clone(bool skipCopyingNonAggregatedMetrics)
        {
            return new TimeIntervalMetricContainer(this, skipCopyingNonAggregatedMetrics);
        }

        #endregion

        #region BinaryReaderWriter Methods

        public override void Write(BinaryWriter writer)
        {
            // The base class writes first; the Version it holds then picks the layout below.
            base.Write(writer);
            byte version = Version;
            if (version > 2)
            {
                // From version 3, all fields go through the byte-keyed form and none of the legacy
                // layout below is written.
                this.WriteByteBson(writer, true, ByteKeyDictionaryMetrics);
                return;
            }
            if (version > 1)
            {
                writer.Write((byte)_intervalType);
            }
            else
            {
                // Version 1 stores only whether the interval is Hour, so Minute and Month are
                // written as false and read back as Day.
                writer.Write(_intervalType == IntervalType.Hour);
            }
            BinaryFileUtility.WriteDateTime(writer, _timeInterval);
            _aggregateMetrics.Write(writer);
            lock (_lockObject)
            {
                // Written under the lock so the dictionary cannot change mid-write.
                BinaryFileUtility.WriteDictionary4(writer, _dictionaryMetrics);
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Mirrors Write field for field; the Version read by base.Read decides the layout, so both
        /// sides must agree on it.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            byte version = Version;
            if (version > 2)
            {
                this.ReadByteBson(reader, true);
                return;
            }
            if (version > 1)
            {
                _intervalType = (IntervalType) reader.ReadByte();
            }
            else
            {
                _intervalType = reader.ReadBoolean() ? IntervalType.Hour : IntervalType.Day;
            }
            BinaryFileUtility.ReadDateTime(reader, ref _timeInterval);
            _aggregateMetrics.Read(reader);
            // The dictionary is filled into a temporary so that the cap can be applied before the
            // live field is replaced under the lock.
            Dictionary<long, TimeIntervalMetric> dictionaryMetricsTmp = new Dictionary<long, TimeIntervalMetric>();
            BinaryFileUtility.ReadDictionary4(reader, dictionaryMetricsTmp);
            AssignDictionaryMetrics(dictionaryMetricsTmp);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region IJsonReaderWriter Methods

        /// <summary>
        /// Unlike the byte-keyed form, the array carries Version first, and it keeps the version-1
        /// boolean encoding of the interval.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            IList<JsonObject> list = new List<JsonObject>(JsonSizeV1);
            list.Add(new JsonObject((long)Version));
            if (Version > 1)
            {
                list.Add(new JsonObject((long)_intervalType));
            }
            else
            {
                list.Add(new JsonObject(_intervalType == IntervalType.Hour));
            }
            list.Add(new JsonObject(_timeInterval));
            list.Add(JsonObject.ConvertObjectToJsonObject(_aggregateMetrics));
            lock (_lockObject)
            {
                list.Add(JsonObject.ConvertDictionaryToJsonObject(_dictionaryMetrics));
            }
            writer = new JsonObject(list);
        }

        /// <summary>
        /// Version is taken from the first element before the interval is decoded, because it
        /// decides whether that element is a number or a boolean.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> objs = reader.ArrayObject;
            int idx = 0;
            Version = (byte) objs[idx++].IntegerObject;

            JsonObject intervalObject = objs[idx++];
            if (Version > 1)
            {
                _intervalType = (IntervalType) intervalObject.IntegerObject;
            }
            else
            {
                _intervalType = intervalObject.BooleanObject ? IntervalType.Hour : IntervalType.Day;
            }
            _timeInterval = objs[idx++].DateTimeObject;
            // Reads into the existing total instance rather than replacing it.
            _aggregateMetrics.Read(objs[idx++]);
            Dictionary<long, TimeIntervalMetric> dictionaryMetricsTmp = null;
            // The helper starts from null and may leave the value null; AssignDictionaryMetrics
            // turns null into an empty dictionary.
            JsonObject.ConvertJsonObjectToDictionary(objs[idx++], ref dictionaryMetricsTmp);
            AssignDictionaryMetrics(dictionaryMetricsTmp);
      }

      /// <summary>
      /// No version entry is written here; in the binary path the base class writes the version
      /// before this form.
      /// </summary>
      public void Write(IDictionary<byte, JsonObject> writer)
        {
            var builder = new JsonSerializationByteBuilder(writer);
            builder.AddEntry(ByteKeyIntervalType, (byte)_intervalType)
                .AddEntry(ByteKeyTimeInterval, _timeInterval)
                .AddEntry(ByteKeyAggregateMetrics, _aggregateMetrics);
            lock (_lockObject)
            {
                builder.AddEntryDictionary(ByteKeyDictionaryMetrics, (IDictionary) _dictionaryMetrics);
            }
    }

    public void Read(IDictionary<byte, JsonObject> reader)
    {
      var deserializer = new JsonByteDeserializer(reader);
      _intervalType = (IntervalType) deserializer.GetInt(ByteKeyIntervalType);
      _timeInterval = deserializer.GetDateTime(ByteKeyTimeInterval);
      // A missing total is replaced with a fresh one so the field stays non-null.
      _aggregateMetrics = deserializer.GetObject<TimeIntervalMetric>(ByteKeyAggregateMetrics) ?? new TimeIntervalMetric();
      deserializer.GetDictionaryWithObjects(ByteKeyDictionaryMetrics, out Dictionary<long, TimeIntervalMetric> dictionaryMetricsTmp);
      AssignDictionaryMetrics(dictionaryMetricsTmp);
    }

    #endregion

    #region MonitorFormatHelper Methods

    public override string GetMonitorHeader(MonitorFormat format)
        {
            return GetMonitorHeaderWithChartLinks(format);
        }

        /// <summary>
        /// HTML output opens a table and header row, followed by the timestamp column, the total's
        /// columns and an IDs column; CSV output omits the IDs column and ends with a newline.
        /// </summary>
        public string GetMonitorHeaderWithChartLinks(MonitorFormat format, long? id = null, string key = null, string modifier = null, bool showFullMetric = false)
        {
            string output;
            if (format == MonitorFormat.HTML)
            {
                HtmlWriter writer = new HtmlWriter();
                writer.Table().Tr().Th("Timestamp (UTC)");
                writer.Append(_aggregateMetrics.GetMonitorHeader(format, false, id, key, (int)_intervalType, 0, modifier, showFullMetric));
                writer.Th("IDs");
                writer.TrEnd();
                output = writer.ToString();
            }
            else
            {
                output = "Timestamp (UTC)," + _aggregateMetrics.GetMonitorHeader(format, false, id, key, (int)_intervalType, 0, modifier) + Environment.NewLine;
            }
            return output;
        }

        /// <summary>
        /// HTML output shows the bucket's timestamp in its own table, followed by a rule and a
        /// per-id header row (the byIds flag is true); intervalIndex and idName are passed through
        /// to the total's header.
        /// </summary>
        internal string GetMonitorHeaderByIds(MonitorFormat format, string key = null, int intervalIndex = 0, string modifier = null, bool showFullMetric = false, string idName = null)
        {
            string output;
            if (format == MonitorFormat.HTML)
            {
                HtmlWriter writer = new HtmlWriter();
                // Day buckets show the date with weekday; every other interval type shows the date
                // and time to the second.
                writer.Table().Tr().Th("Timestamp (UTC)").TrEnd().Tr().Td(DateTimeUtility.GetString(_timeInterval, _intervalType != IntervalType.Day ? DateTimeUtility.Format.USStandardDateTime24HoursWithSeconds : DateTimeUtility.Format.USStandardDateWithDayOfWeek)).TrEnd().TableEnd().Hr();
                writer.Table().Tr();
                writer.Append(_aggregateMetrics.GetMonitorHeader(format, true, null, key, (int) _intervalType, intervalIndex, modifier, showFullMetric, idName));
                writer.TrEnd();
                output = writer.ToString();
            }
            else
            {
                output = _aggregateMetrics.GetMonitorHeader(format, true, null, key, (int)_intervalType, intervalIndex, modifier, false, idName) + Environment.NewLine;
            }
            return output;
        }

        /// <summary>
        /// Builds one row, with the timestamp cell followed by the total's cells.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Tr().Td(DateTimeUtility.GetString(_timeInterval, _intervalType != IntervalType.Day ? DateTimeUtility.Format.USStandardDateTime24HoursWithSeconds : DateTimeUtility.Format.USStandardDateWithDayOfWeek));
            writer.Append(_aggregateMetrics.GetMonitorContent(format));
            writer.TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// A null id selects the total; otherwise the per-id entry is used, which may be missing.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format, long? id, string key, int intervalIndex, string modifier, bool showFullMetric)
        {
            string timestamp = DateTimeUtility.GetString(_timeInterval, _intervalType != IntervalType.Day ? DateTimeUtility.Format.USStandardDateTime24HoursWithSeconds : DateTimeUtility.Format.USStandardDateWithDayOfWeek);
            TimeIntervalMetric tim = id == null ? _aggregateMetrics : this[id.Value];
            if (format == MonitorFormat.HTML)
            {
                HtmlWriter writer = new HtmlWriter();
                writer.Tr().Td(HtmlUtility.Nobr(timestamp));
                if (tim != null)
                {
                    writer.Append(tim.GetMonitorContent(format, false, null, 0, modifier, showFullMetric));
                }
                else
                {
                    // Seven blank cells stand in for the missing metric's columns so the Go button
                    // stays in its column.
                    writer.Td("&nbsp;").Td("&nbsp;").Td("&nbsp;").Td("&nbsp;").Td("&nbsp;").Td("&nbsp;").Td("&nbsp;");
                }
                // Builds a link back to the monitor query. For example, key "a b", an Hour
                // interval (1) and index 2 give parameters
                // key,a%20b|showkeyids,1|interval,1|index,2|custommodifier, followed by the
                // modifier.
                writer.Td("<button onclick=\"window.location='./query?name=" + TimeIntervalMetricJob.Instance.MonitorName + 
                    "&parameters=key," + EscapeQueryValue(key) + 
                    "|showkeyids,1" + string.Format("|{0},{1}", "interval", (int)_intervalType) + string.Format("|{0},{1}", "index", intervalIndex) +
                    "|custommodifier," + EscapeQueryValue(modifier) + "';\">Go</button>");
                writer.TrEnd();
                return writer.ToString();
            }
            else if (tim != null)
            {
                return timestamp + "," + tim.GetMonitorContent(format) + Environment.NewLine;
            }
            else
            {
                // The commas keep a missing metric's row aligned with the CSV header.
                return timestamp + ",,,,,," + Environment.NewLine;
            }
        }

        /// <summary>
        /// Null or empty becomes empty. Any remaining single quote is percent-encoded because the
        /// value sits inside a single-quoted JavaScript string in the onclick attribute.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value).Replace("'", "%27");
        }

        /// <summary>
        /// Returns an empty string, not an empty row, when the id has no entry.
        /// </summary>
        public string GetMonitorContentByIds(MonitorFormat format, long id, string key, string modifier, bool showFullMetric)
        {
            TimeIntervalMetric tim = this[id];
            if (tim != null)
            {
                if (format == MonitorFormat.HTML)
                {
                    HtmlWriter writer = new HtmlWriter();
                    writer.Tr();
                    writer.Append(tim.GetMonitorContent(format, true, key, (int)_intervalType, modifier, showFullMetric));
                    writer.TrEnd();
                    return writer.ToString();
                }
                else
                {
                    return tim.GetMonitorContent(format, true, key, (int)_intervalType) + Environment.NewLine;
                }
            }
            else
            {
                return "";
            }
        }

        #endregion

        #region IComparable<TimeIntervalMetricContainer> Implementation
        /// <summary>
        /// Orders by bucket time only; interval type and counters are ignored.
        /// </summary>
        public int CompareTo(TimeIntervalMetricContainer other)
        {
            return _timeInterval.CompareTo(other._timeInterval);
        }
        #endregion
        
        #region IEquatable<TimeIntervalMetricContainer> Implementation

        /// <summary>
        /// Equal counts, together with every key here being found in other with an equal value,
        /// mean the two key sets match exactly.
        /// </summary>
        public bool Equals(TimeIntervalMetricContainer other)
        {
            bool output = base.Equals(other)
              && _intervalType.Equals(other._intervalType)
              && _timeInterval.Equals(other._timeInterval)
              && CountMetrics.Equals(other.CountMetrics)
              && _aggregateMetrics.Equals(other._aggregateMetrics);
            if (output && 0 < CountMetrics)
            {
                TimeIntervalMetric metricTmp;
                foreach (KeyValuePair<long, TimeIntervalMetric> kvp in _dictionaryMetrics)
                {
                    output = other._dictionaryMetrics.TryGetValue(kvp.Key, out metricTmp) && kvp.Value.Equals(metricTmp);
                    if (!output)
                    {
                        break;
                    }
                }
            }
            return output;
        }

        #endregion

        #region IRandomize implemenation
        /// <summary>
        /// Version is chosen first because it limits which interval types are allowed.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            var v = Version;
            _intervalType = (IntervalType) RandomizeUtility.RandomByte(parameters, RandomizeIntervalType);
            // Minute needs version 2 or later and Month needs version 3 or later; otherwise Day is
            // used. For example, version 2 with Month becomes Day, while version 2 with Minute is
            // kept.
            switch (_intervalType)
            {
                case IntervalType.Minute when v < 2:
                case IntervalType.Month when v < 3:
                    _intervalType = IntervalType.Day;
                    break;
            }
            _timeInterval = RandomizeUtility.RandomDateTime(parameters, RandomizeTimeInterval);
            RandomizeUtility.RandomizeDictionary(ref _dictionaryMetrics, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountMetrics));
            _aggregateMetrics.Randomize(parameters);
            // The total is not tied to any id, so its Id is reset to 0.
            _aggregateMetrics.Id = 0;
        }
        #endregion

        #region AddMetric Methods

        public void AddMetric(long id, bool success)
        {
            AddMetric(id, success, 0, null);
        }

        /// <summary>
        /// An existing entry for the id is always used. A new id is redirected to -1 once the
        /// dictionary holds MaxIds entries. For example, with MaxIds 100 and 100 entries, id 555 is
        /// counted under -1, and creating that -1 entry makes the count 101.
        /// </summary>
        public void AddMetric(long id, bool success, long counterForAveraging, Func<IAdditionalTimeIntervalMetric> additionalMetric)
        {
            TimeIntervalMetric tmpTim;
            lock (_lockObject)
            {
                //limit aggregated by ids in memory to 100
                //if we don't have the id in there and the dictionary is at cap
                //use the -1 value to aggregate
                if (!_dictionaryMetrics.TryGetValue(id, out tmpTim) && _dictionaryMetrics.Count >= TimeIntervalMetricJob.MaxIds)
                {
                    id = -1;
                    _dictionaryMetrics.TryGetValue(id, out tmpTim);
                }

                //if we still didn't find a value for this id or the -1 value, create one
                if (tmpTim == null)
                {
                    // additionalMetric is called only when a new entry is created.
                    tmpTim = new TimeIntervalMetric(id, additionalMetric != null ? additionalMetric() : null);
                    _dictionaryMetrics.Add(id, tmpTim);
                }
            }
            // The counters are updated after the lock is released; only the dictionary lookup and
            // insert are serialized.
            tmpTim.IncrementCounter(success, counterForAveraging);
            _aggregateMetrics.IncrementCounter(success, counterForAveraging);
        }

        #endregion

        /// <summary>
        /// Merges another container into this one. Ids missing here get a new entry built from the
        /// source metric, and existing ids aggregate into theirs. The MaxIds cap is not applied
        /// here.
        /// </summary>
        public void Aggregate(TimeIntervalMetricContainer metricContainer)
        {
            lock (_lockObject)
            {
                //iterate over the dictionary and add or aggregate the values
                TimeIntervalMetric timeIntervalMetricTmp;
                foreach (var kvp in metricContainer._dictionaryMetrics)
                {
                    var id = kvp.Key;
                    var timeIntervalMetric = kvp.Value;
                    if (!_dictionaryMetrics.TryGetValue(id, out timeIntervalMetricTmp))
                    {
                        timeIntervalMetricTmp = new TimeIntervalMetric(timeIntervalMetric);
                        _dictionaryMetrics.Add(id, timeIntervalMetricTmp);
                    }
                    else
                    {
                        timeIntervalMetricTmp.Aggregate(timeIntervalMetric);
                    }
                }
            }
            _aggregateMetrics.Aggregate(metricContainer._aggregateMetrics);
        }

        /// <summary>
        /// Applies the MaxIds cap to a freshly read dictionary. If it is over the cap, values are
        /// sorted by TimeIntervalMetric's own ordering, entries from index MaxIds onward plus any
        /// existing -1 entry are removed and summed into one new -1 entry. For example, MaxIds 100
        /// with 150 entries and no -1 keeps 100 and adds one -1, for 101.
        /// </summary>
        private void AssignDictionaryMetrics(Dictionary<long, TimeIntervalMetric> dictionaryMetricsTmp)
        {
            int countTmp = dictionaryMetricsTmp?.Count ?? 0;
            int maxIdsTmp = TimeIntervalMetricJob.MaxIds;
            if (countTmp > maxIdsTmp)
            {
                var listTmp = dictionaryMetricsTmp.Values.ToList();
                listTmp.Sort();
                TimeIntervalMetric tim = new TimeIntervalMetric {Id = -1};
                for (int i = 0; i < countTmp; i++)
                {
                    TimeIntervalMetric timeIntervalMetric = listTmp[i];
                    long id = timeIntervalMetric.Id;
                    if (id == -1 || i >= maxIdsTmp)
                    {
                        // Removes by the metric's Id, so this relies on each key equalling its
                        // metric's Id.
                        dictionaryMetricsTmp.Remove(id);
                        tim.Aggregate(timeIntervalMetric);
                    }
                }
                // Any entry whose Id is -1 was removed in the loop, so this Add does not collide
                // when keys match Ids.
                dictionaryMetricsTmp.Add(tim.Id, tim);
            }
            lock (_lockObject)
            {
                // A null input leaves an empty dictionary, never null.
                _dictionaryMetrics = dictionaryMetricsTmp ?? new Dictionary<long, TimeIntervalMetric>();
            }
        }

        /// <summary>
        /// Only per-id entries are cleared; the total keeps its counts.
        /// </summary>
        public void ClearDictionaryMetrics()
        {
            lock (_lockObject)
            {
                _dictionaryMetrics.Clear();
            }
        }
    }
}
