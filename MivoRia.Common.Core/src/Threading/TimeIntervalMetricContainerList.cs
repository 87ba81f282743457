/*
 * Records metrics, each an id with a success flag, into four lists of TimeIntervalMetricContainer
 * (month, day, hour and minute), each kept newest first at index 0 and capped when a container is
 * added. AddMetric compares a timestamp with cached next-boundary fields under a lock, either
 * reusing the newest container or inserting a new one, then records into the chosen containers
 * after the lock is released. Four serialized forms exist: legacy binary, byte-keyed BSON, a
 * positional JSON array and a byte-keyed dictionary. The legacy binary, JSON array and dictionary
 * reads end in UpdateNextTimestamps, which restores the boundaries and, for forms without month
 * data, rebuilds months from days. Aggregate merges another instance's lists, and CleanOldMetrics
 * trims old entries from the tail of each list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Threading
{
    /// <summary>
    /// AddMetric, Aggregate, the Count properties and the serializers take _lockObject around list
    /// access.
    /// </summary>
    [DataContract]
    public class TimeIntervalMetricContainerList : BaseVersionedData, ICloneable, IEquatable<TimeIntervalMetricContainerList>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
    {
        #region Constants

        /// <summary>
        /// The version gates the layout. Above 1 adds the minute list, above 2 switches binary to
        /// byte-keyed BSON, and above 3 adds IdName and MonitorDescription to the JSON array.
        /// </summary>
        public const byte CurrentVersionValue = 4;
        public const string ClassName = "TimeIntervalMetricContainerList";

        /// <summary>
        /// Expected array lengths for the positional JSON form by version. JsonSize picks one, and
        /// Write(out JsonObject) also uses it as the initial list capacity.
        /// </summary>
        private const int JsonSizeV1 = 3;
        private const int JsonSizeV2 = JsonSizeV1 + 1;
        private const int JsonSizeV4 = 6;

        /// <summary>
        /// Stable keys for the byte-keyed dictionary form and the CPMember attributes. Stored data
        /// is read back by these numbers, so changing or reusing one would map stored values onto
        /// the wrong member.
        /// </summary>
        private const byte ByteKeyId = 1;
        private const byte ByteKeyListMetricCollectionsByMonth = 2;
        private const byte ByteKeyListMetricCollectionsByDay = 3;
        private const byte ByteKeyListMetricCollectionsByHour = 4;
        private const byte ByteKeyListMetricCollectionsByMinute = 5;

        private const byte ByteKeyIdName = 6;
        private const byte ByteKeyMonitorDescription = 7;

        // Randomization

        public const string RandomizeCountMetricCollectionsByDayKey = "TimeIntervalMetricContainerList.CountMetricCollectionsByDay";

        /// <summary>
        /// Keys paired with the default parameters below and used by the parameters dictionary's
        /// random helpers in Randomize.
        /// </summary>
        public const string RandomizeCountMetricCollectionsByHourKey = "TimeIntervalMetricContainerList.CountMetricCollectionsByHour";
        public const string RandomizeCountMetricCollectionsByMinuteKey = "TimeIntervalMetricContainerList.CountMetricCollectionsByMinute";
        public const string RandomizeCountMetricCollectionsByMonthKey = "TimeIntervalMetricContainerList.CountMetricCollectionsByMonth";
        public const string RandomizeIdKey = "TimeIntervalMetricContainerList.Id";
        public const string RandomizeIdNameKey = "TimeIntervalMetricContainerList.IdName";
        public const string RandomizeMonitorDescriptionKey = "TimeIntervalMetricContainerListMonitorDescription";

        public const string RandomizeVersionKey = "TimeIntervalMetricContainerList.Version";

        /// <summary>
        /// Default parameters handed to the parameters dictionary's random helpers in Randomize,
        /// each built with its matching key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountMetricCollectionsByDay = new RandomizeParameter(RandomizeCountMetricCollectionsByDayKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCountMetricCollectionsByHour = new RandomizeParameter(RandomizeCountMetricCollectionsByHourKey, 0, 5);
        private static readonly RandomizeParameter RandomizeCountMetricCollectionsByMinute = new RandomizeParameter(RandomizeCountMetricCollectionsByMinuteKey, 0, 0, 0, 0, 1, 1, 2, 3); //0-3 weighted
        private static readonly RandomizeParameter RandomizeCountMetricCollectionsByMonth = new RandomizeParameter(RandomizeCountMetricCollectionsByMonthKey, 0, 36);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeIdName = new EnglishStringRandomizeParameter(RandomizeIdNameKey, 1, 10);
        private static readonly RandomizeParameter RandomizeMonitorDescription = new EnglishStringRandomizeParameter(RandomizeMonitorDescriptionKey, 1, 100);

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        #endregion

        #region Members

        /// <summary>
        /// Identifies the owner of these metrics. Clone(int) and GetMostRecentHourlyData carry it
        /// into the copies they create.
        /// </summary>
        [CPMember(ByteKeyId)]
        [DataMember]
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        [CPMember(ByteKeyIdName)]
        [DataMember]
        public string IdName
        {
            get
            {
                return _idName;
            }
            set
            {
                _idName = value;
            }
        }

        /// <summary>
        /// The list getters return the live backing list, not a copy. The setters discard any
        /// assigned value, so assigning a list never replaces the one held here.
        /// </summary>
        [CPMember(ByteKeyListMetricCollectionsByDay)]
        [DataMember]
        public IList<TimeIntervalMetricContainer> ListByDay
        {
            get
            {
                return _listMetricCollectionsByDay;
            }

            set
            {
            }
        }

        [CPMember(ByteKeyListMetricCollectionsByHour)]
        [DataMember]
        public IList<TimeIntervalMetricContainer> ListByHour
        {
            get
            {
                return _listMetricCollectionsByHour;
            }

            set
            {
            }
        }

        [CPMember(ByteKeyListMetricCollectionsByMinute)]
        [DataMember]
        public IList<TimeIntervalMetricContainer> ListByMinute
        {
            get
            {
                return _listMetricCollectionsByMinute;
            }

            set
            {
            }
        }

        [CPMember(ByteKeyListMetricCollectionsByMonth)]
        [DataMember]
        public IList<TimeIntervalMetricContainer> ListByMonth
        {
            get
            {
                return _listMetricCollectionsByMonth;
            }

            set
            {
            }
        }

        [CPMember(ByteKeyMonitorDescription)]
        [DataMember]
        public string MonitorDescription
        {
            get
            {
                return _monitorDescription;
            }
            set
            {
                _monitorDescription = value;
            }
        }

        private int _id;

        private string _idName;

        /// <summary>
        /// Each list is ordered newest interval first. New containers are inserted at index 0,
        /// Aggregate keeps descending order, and CleanOldMetrics trims from the end.
        /// </summary>
        private List<TimeIntervalMetricContainer> _listMetricCollectionsByDay = new List<TimeIntervalMetricContainer>();
        private List<TimeIntervalMetricContainer> _listMetricCollectionsByHour = new List<TimeIntervalMetricContainer>();
        private List<TimeIntervalMetricContainer> _listMetricCollectionsByMinute = new List<TimeIntervalMetricContainer>();
        private List<TimeIntervalMetricContainer> _listMetricCollectionsByMonth = new List<TimeIntervalMetricContainer>();

        /// <summary>
        /// Guards the four lists in AddMetric, Aggregate, the Count properties and the serializers.
        /// </summary>
        private object _lockObject = new object();

        private string _monitorDescription;

        /// <summary>
        /// Exclusive end of the newest container in each list, or DateTime.MinValue while that list
        /// is empty. With MinValue, no timestamp is below the boundary, so the first metric always
        /// creates a container.
        /// </summary>
        private DateTime _utcNextDay;
        private DateTime _utcNextHour;
        private DateTime _utcNextMinute;
        private DateTime _utcNextMonth;

        #endregion

        #region Properties

        /// <summary>
        /// Count reads take the lock so they never see a list in the middle of an insert or trim.
        /// </summary>
        public int CountMetricCollectionsByDay
        {
            get
            {
                lock (_lockObject)
                {
                    return _listMetricCollectionsByDay.Count;
                }
            }
        }

        public int CountMetricCollectionsByHour
        {
            get
            {
                lock (_lockObject)
                {
                    return _listMetricCollectionsByHour.Count;
                }
            }
        }

        public int CountMetricCollectionsByMinute
        {
            get
            {
                lock (_lockObject)
                {
                    return _listMetricCollectionsByMinute.Count;
                }
            }
        }

        public int CountMetricCollectionsByMonth
        {
            get
            {
                lock (_lockObject)
                {
                    return _listMetricCollectionsByMonth.Count;
                }
            }
        }

        /// <summary>
        /// True when any of the four lists holds at least one container.
        /// </summary>
        public bool HasMetrics
        {
            get
            {
                return ((0 < _listMetricCollectionsByMonth.Count) || (0 < _listMetricCollectionsByDay.Count) || (0 < _listMetricCollectionsByHour.Count) || (0 < _listMetricCollectionsByMinute.Count));
            }
        }

        #endregion

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public override int DictionaryCapacity
        {
            get
            {
                return 9;
            }
        }

        /// <summary>
        /// Versions 0 and 1 map to JsonSizeV1, versions 2 and 3 to JsonSizeV2, and anything higher
        /// to JsonSizeV4, so a version above 4 is sized like version 4.
        /// </summary>
        public virtual int JsonSize
        {
            get
            {
                switch (Version)
                {
                    case 0:
                    case 1:
                        {
                            return JsonSizeV1;
                        }
                    case 2:
                    case 3:
                        {
                            return JsonSizeV2;
                        }

                    default:
                        {
                            return JsonSizeV4;
                        }
                }
            }
        }

        #region Constructors

        /// <summary>
        /// Starts with four empty lists and every next boundary at DateTime.MinValue.
        /// </summary>
        public TimeIntervalMetricContainerList() { }

        public TimeIntervalMetricContainerList(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Deep copy: every interval container is cloned, so changes to the copy do not reach the
        /// source. The next boundaries are computed again from the copied lists.
        /// </summary>
        public TimeIntervalMetricContainerList(TimeIntervalMetricContainerList copyFrom)
            : base(copyFrom)
        {
            _id = copyFrom._id;
            _idName = copyFrom._idName;
            _monitorDescription = copyFrom._monitorDescription;

            // Each granularity is cloned in source order, so the newest container stays at index 0
            // in the copy.
            int limit = copyFrom._listMetricCollectionsByMonth.Count;
            int index = 0;
            for (; index < limit; index++)
            {
                _listMetricCollectionsByMonth.Add((TimeIntervalMetricContainer) copyFrom._listMetricCollectionsByMonth[index].Clone());
            }

            limit = copyFrom._listMetricCollectionsByDay.Count;
            index = 0;
            for (; index < limit; index++)
            {
                _listMetricCollectionsByDay.Add((TimeIntervalMetricContainer) copyFrom._listMetricCollectionsByDay[index].Clone());
            }

            limit = copyFrom._listMetricCollectionsByHour.Count;
            index = 0;
            for (; index < limit; index++)
            {
                _listMetricCollectionsByHour.Add((TimeIntervalMetricContainer) copyFrom._listMetricCollectionsByHour[index].Clone());
            }

            limit = copyFrom._listMetricCollectionsByMinute.Count;
            index = 0;
            for (; index < limit; index++)
            {
                _listMetricCollectionsByMinute.Add((TimeIntervalMetricContainer)copyFrom._listMetricCollectionsByMinute[index].Clone());
            }

            // Passing false keeps the cloned month list rather than rebuilding it from the day
            // list.
            UpdateNextTimestamps(false);
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Delegates to RandomizeUtility, supplying this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Instance methods

        #region ICloneable

        /// <summary>
        /// Returns a deep copy made by the copy constructor, typed as object.
        /// </summary>
        public object Clone()
        {
            return new TimeIntervalMetricContainerList(this);
        }

        #endregion

        /// <summary>
        /// The object initializer runs after the copy constructor, so the copy keeps every list and
        /// name but carries the given id.
        /// </summary>
        public TimeIntervalMetricContainerList Clone(int id)
        {
            return new TimeIntervalMetricContainerList(this) {_id = id};
        }

        /// <summary>
        /// Builds a single HTML header row with ID, Day and Hour cells, plus a Minute cell when the
        /// minute list is not null.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer.Tr().Th("ID").Th("Day").Th("Hour");
            if (_listMetricCollectionsByMinute != null)
            {
                writer.Th("Minute");    
            }

            writer.TrEnd();

            return writer.ToString();
        }

        /// <summary>
        /// Renders one row: the id right-aligned, then each list rendered by MonitorQuerySingleton
        /// in month, day, hour, minute order.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer
                .Tr().Td(_id, "right")
                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listMetricCollectionsByMonth))
                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listMetricCollectionsByDay))
                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listMetricCollectionsByHour))
                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listMetricCollectionsByMinute))
                .TrEnd();

            return writer.ToString();
        }

        /// <summary>
        /// Versions above 2 hand the whole object to byte-keyed BSON. Versions 0 to 2 use the
        /// legacy layout: the id, the day list, the hour list and, from version 2, the minute list,
        /// with no month list.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            byte version = Version;
            if (2 < version)
            {
                JsonObject.WriteByteBson(this, writer, true);
                return;
            }

            writer.Write(_id);

            // The lists are written under the lock so AddMetric cannot insert or trim them during
            // the write.
            lock (_lockObject)
            {
                BinaryFileUtility.WriteCollection4(writer, _listMetricCollectionsByDay);
                BinaryFileUtility.WriteCollection4(writer, _listMetricCollectionsByHour);

                // Version 2 is the first legacy layout with a minute list, and Read applies the
                // same check.
                if (1 < version)
                {
                    BinaryFileUtility.WriteCollection4(writer, _listMetricCollectionsByMinute);    
                }
            }

            // Read expects this marker through ReadEndOfRecord, so both sides must keep the same
            // field order.
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Mirrors Write: the branch uses Version as it stands after base.Read, and the legacy
        /// fields are read in the order Write produces them.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            byte version = Version;
            if (2 < version)
            {
                JsonObject.ReadByteBson(this, reader, true);
                return;
            }

            _id = reader.ReadInt32();

            lock (_lockObject)
            {
                BinaryFileUtility.ReadCollection4(reader, _listMetricCollectionsByDay);
                BinaryFileUtility.ReadCollection4(reader, _listMetricCollectionsByHour);

                if (1 < Version)
                {
                    BinaryFileUtility.ReadCollection4(reader, _listMetricCollectionsByMinute);    
                }
                else
                {
                    // Version 0 and 1 data carries no minute list, so any minute containers
                    // already held are dropped instead of being mixed with the loaded data.
                    _listMetricCollectionsByMinute.Clear();
                }
            }

            reader.ReadEndOfRecord();

            // True rebuilds the month list from the day list, because the legacy layout never
            // stores months.
            UpdateNextTimestamps(true);
        }

        /// <summary>
        /// Positional layout: version, id, day list, hour list, then the minute list from version 2
        /// and IdName and MonitorDescription from version 4. The month list is never included, and
        /// Read(JsonObject) depends on this exact order.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            byte version = Version;
            var jsonList = new List<JsonObject>(JsonSize)
                           {
                               new JsonObject(version),
                               new JsonObject(_id),
                           };

            lock (_lockObject)
            {
                // The lists are converted under the lock so AddMetric cannot change them during
                // conversion.
                jsonList.Add(JsonObject.ConvertListToJsonObject(_listMetricCollectionsByDay));
                jsonList.Add(JsonObject.ConvertListToJsonObject(_listMetricCollectionsByHour));

                if (1 < version)
                {
                    jsonList.Add(JsonObject.ConvertListToJsonObject(_listMetricCollectionsByMinute));
                }
            }

            if (3 < version)
            {
                jsonList.Add(new JsonObject(_idName));
                jsonList.Add(new JsonObject(_monitorDescription));
            }

            writer = new JsonObject(jsonList);
        }

        public void Read(JsonObject reader)
        {
            // The first check uses the smallest layout so the version entry can be read. The
            // second check, at JsonSize, then applies the length expected for that version.
            reader.ValidateArray(JsonSizeV1);

            IList<JsonObject> objectList = reader.ArrayObject;
            int index = 0;

            // The version must be read first, since it decides which later entries exist and how
            // JsonSize validates the array.
            Version = (byte) objectList[index++].IntegerObject;
            byte version = Version;
            reader.ValidateArray(JsonSize);
            _id = (int)objectList[index++].IntegerObject;

            lock(_lockObject)
            {
                JsonObject.ConvertJsonObjectToList(objectList[index++], ref _listMetricCollectionsByDay);
                JsonObject.ConvertJsonObjectToList(objectList[index++], ref _listMetricCollectionsByHour);

                if (1 < version)
                {
                    JsonObject.ConvertJsonObjectToList(objectList[index++], ref _listMetricCollectionsByMinute);    
                }
                else
                {
                    // Version 0 and 1 arrays have no minute entry, so the minute list is emptied
                    // to match the loaded data.
                    _listMetricCollectionsByMinute.Clear();
                }
            }

            if (3 < version)
            {
                _idName = objectList[index++].StringObject;
                _monitorDescription = objectList[index++].StringObject;
            }

            // Months are rebuilt from days because this layout stores no month list.
            UpdateNextTimestamps(true);
        }

        /// <summary>
        /// Writes every member whatever the version, including the month list, each under its byte
        /// key.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var builder = new JsonSerializationByteBuilder(writer);
            builder
                .AddEntry(ByteKeyId, _id)
                .AddEntry(ByteKeyIdName, _idName)
                .AddEntry(ByteKeyMonitorDescription, _monitorDescription);

            lock (_lockObject)
            {
                builder
                    .AddEntry(ByteKeyListMetricCollectionsByMonth, _listMetricCollectionsByMonth)
                    .AddEntry(ByteKeyListMetricCollectionsByDay, _listMetricCollectionsByDay)
                    .AddEntry(ByteKeyListMetricCollectionsByHour, _listMetricCollectionsByHour)
                    .AddEntry(ByteKeyListMetricCollectionsByMinute, _listMetricCollectionsByMinute);
            }
        }

        /// <summary>
        /// Missing scalar keys fall back to 0 or null. Each list is replaced by whatever
        /// GetListWithObjects returns for its key.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var deserializer = new JsonByteDeserializer(reader);

            _id = deserializer.GetInt(ByteKeyId, 0);
            _idName = deserializer.GetString(ByteKeyIdName, null);
            _monitorDescription = deserializer.GetString(ByteKeyMonitorDescription, null);

            lock (_lockObject)
            {
                deserializer.GetListWithObjects(ByteKeyListMetricCollectionsByMonth, out _listMetricCollectionsByMonth);
                deserializer.GetListWithObjects(ByteKeyListMetricCollectionsByDay, out _listMetricCollectionsByDay);
                deserializer.GetListWithObjects(ByteKeyListMetricCollectionsByHour, out _listMetricCollectionsByHour);
                deserializer.GetListWithObjects(ByteKeyListMetricCollectionsByMinute, out _listMetricCollectionsByMinute);
            }

            // False keeps the month list just read instead of rebuilding it from the day list.
            UpdateNextTimestamps(false);
        }

        /// <summary>
        /// Compares the base state, id, names and the hour, day and minute counts, then compares
        /// containers pairwise. Both sides' lists are sorted in place first, so the comparison
        /// ignores insertion order and both objects are left with sorted lists.
        /// </summary>
        public bool Equals(TimeIntervalMetricContainerList other)
        {
            bool result = base.Equals(other) &&
                          _id.Equals(other._id) &&
                          string.Equals(_idName, other._idName) &&
                          CountMetricCollectionsByHour.Equals(other.CountMetricCollectionsByHour) &&
                          CountMetricCollectionsByDay.Equals(other.CountMetricCollectionsByDay) &&
                          CountMetricCollectionsByMinute.Equals(other.CountMetricCollectionsByMinute) &&
                          string.Equals(_monitorDescription, other._monitorDescription);

            int limit = CountMetricCollectionsByHour;
            int index = 0;
            // The limit comes from this side's count, which the count checks above have already
            // matched to the other side. Once result is false, every later list comparison is
            // skipped.
            if (result && 0 < limit)
            {
                _listMetricCollectionsByHour.Sort();
                other._listMetricCollectionsByHour.Sort();

                index = 0;
                for (; index < limit; index++)
                {
                    result = _listMetricCollectionsByHour[index].Equals(other._listMetricCollectionsByHour[index]);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            limit = CountMetricCollectionsByDay;
            if (result && 0 < limit)
            {
                _listMetricCollectionsByDay.Sort();
                other._listMetricCollectionsByDay.Sort();

                index = 0;
                for (; index < limit; index++)
                {
                    result = _listMetricCollectionsByDay[index].Equals(other._listMetricCollectionsByDay[index]);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            limit = CountMetricCollectionsByMinute;
            if (result && 0 < limit)
            {
                _listMetricCollectionsByMinute.Sort();
                other._listMetricCollectionsByMinute.Sort();

                index = 0;
                for (; index < limit; index++)
                {
                    result = _listMetricCollectionsByMinute[index].Equals(other._listMetricCollectionsByMinute[index]);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses the version first, then fills the members that version uses: hour and day
        /// always, minute from version 2, month from version 3, names from version 4. Version 0 or
        /// 1 clears the minute and month lists.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = parameters.RandomByte(RandomizeVersion);
            _id = parameters.RandomInt(RandomizeId);
            RandomizeUtility.RandomizeList(ref _listMetricCollectionsByHour, parameters, parameters.RandomInt(RandomizeCountMetricCollectionsByHour), true);
            RandomizeUtility.RandomizeList(ref _listMetricCollectionsByDay, parameters, parameters.RandomInt(RandomizeCountMetricCollectionsByDay), true);

            if (1 < Version)
            {
                RandomizeUtility.RandomizeList(ref _listMetricCollectionsByMinute, parameters, parameters.RandomInt(RandomizeCountMetricCollectionsByMinute), true);

                if (2 < Version)
                {
                    RandomizeUtility.RandomizeList(ref _listMetricCollectionsByMonth, parameters, parameters.RandomInt(RandomizeCountMetricCollectionsByMonth), true);

                    if (3 < Version)
                    {
                        _idName = parameters.RandomString(RandomizeIdName);
                        _monitorDescription = parameters.RandomString(RandomizeMonitorDescription);
                    }
                }
            }
            else
            {
                _listMetricCollectionsByMinute.Clear();
                _listMetricCollectionsByMonth.Clear();
            }
        }

        /// <summary>
        /// Returns the live list, not a copy. Day and any value not listed here fall through to the
        /// day list.
        /// </summary>
        public List<TimeIntervalMetricContainer> GetTimeIntervalList(TimeIntervalMetricContainer.IntervalType intervalType)
        {
            switch (intervalType)
            {
                case TimeIntervalMetricContainer.IntervalType.Hour:
                    return _listMetricCollectionsByHour;

                case TimeIntervalMetricContainer.IntervalType.Minute:
                    return _listMetricCollectionsByMinute;

                case TimeIntervalMetricContainer.IntervalType.Month:
                    return _listMetricCollectionsByMonth;

                default:
                    return _listMetricCollectionsByDay;
            }
        }

        /// <summary>
        /// Looks only at the two newest hour containers and clones those whose interval equals
        /// utcNowHour or the hour before it. Hour containers start exactly on the hour, so
        /// utcNowHour must be truncated for any match. Example: with utcNowHour at 11:00,
        /// containers at 11:00 and 10:00 are both copied, but if the newest is 09:00 nothing is.
        /// Returns null when nothing matches; otherwise returns a list with this id holding only
        /// hour containers.
        /// </summary>
        public TimeIntervalMetricContainerList GetMostRecentHourlyData(DateTime utcNowHour, bool skipCopyingNonAggregatedMetrics)
        {
            TimeIntervalMetricContainerList copy = null;
            TimeIntervalMetricContainer existingContainer;
            DateTime utcTimestamp;

            DateTime priorUtcHour = utcNowHour.AddHours(-1.0);

            lock (_lockObject)
            {
                int limit = _listMetricCollectionsByHour.Count;
                for (int index = 0; index < limit && index < 2; index++)
                {
                    existingContainer = _listMetricCollectionsByHour[index];
                    utcTimestamp = existingContainer.TimeInterval;

                    if (utcTimestamp.Equals(utcNowHour) || utcTimestamp.Equals(priorUtcHour))
                    {
                        if (null == copy)
                        {
                            copy = new TimeIntervalMetricContainerList(_id);
                        }

                        copy._listMetricCollectionsByHour.Add(existingContainer.Clone(skipCopyingNonAggregatedMetrics));
                    }
                }
            }

            return copy;
        }

        /// <summary>
        /// Records without an averaging counter, minute bucket or additional metric.
        /// </summary>
        public void AddMetric(
            DateTime utcTimestamp,
            long id,
            bool success)
        {
            AddMetric(utcTimestamp,
                id,
                success,
                0,
                false,
                null);
        }

        /// <summary>
        /// Picks one container per granularity by comparing utcTimestamp with the boundaries from
        /// finest to coarsest. Inside the current hour all three are reused; inside the current day
        /// only a new hour is made; inside the current month a new day and hour are made; otherwise
        /// all three are new. Example: a newest hour of 10:00 gives _utcNextHour 11:00, so a metric
        /// at 10:40 reuses it, while one at 11:05 on the same day adds an 11:00 hour and reuses the
        /// day.
        /// </summary>
        public void AddMetric(
                DateTime utcTimestamp,
                long id,
                bool success,
                long counterForAveraging,
                bool collectMinuteData,
                string additionalMetric)
        {
            TimeIntervalMetricContainer day = null;
            TimeIntervalMetricContainer hour = null;
            TimeIntervalMetricContainer minute = null;
            TimeIntervalMetricContainer month = null;
            int countDay = 0;
            int countHour = 0;
            int countMonth = 0;

            // The factory is looked up once, outside the lock, and passed both to new containers
            // and to each AddMetric call below.
            var factory = additionalMetric == null ? null : TimeIntervalMetric.GetFactory(additionalMetric);

            lock (_lockObject)
            {
                // Counts are taken once under the lock. A reuse branch creates a container when
                // its list is empty, so month, day and hour always end up non-null.
                countDay = _listMetricCollectionsByDay.Count;
                countHour = _listMetricCollectionsByHour.Count;
                countMonth = _listMetricCollectionsByMonth.Count;

                // The minute bucket has its own boundary check, separate from the hour chain, and
                // stays null unless collectMinuteData is set.
                if (collectMinuteData)
                {
                    int countMinute = _listMetricCollectionsByMinute.Count;
                    if (utcTimestamp < _utcNextMinute)
                    {
                        minute = 0 < countMinute

                                     ? _listMetricCollectionsByMinute[0]
                                     : AddIntervalByMinute(utcTimestamp, factory);
                    }
                    else
                    {
                        minute = AddIntervalByMinute(utcTimestamp, factory);
                    }    
                }

                // A timestamp earlier than the newest hour's start also lands here, so it is
                // recorded in the newest containers rather than in an older one.
                if (utcTimestamp < _utcNextHour)
                {
                    month = 0 < countMonth
                                ? _listMetricCollectionsByMonth[0]
                                : AddIntervalByMonth(utcTimestamp, factory);
                    day = 0 < countDay
                              ? _listMetricCollectionsByDay[0]
                              : AddIntervalByDay(utcTimestamp, factory);

                    hour = 0 < countHour

                               ? _listMetricCollectionsByHour[0]
                               : AddIntervalByHour(utcTimestamp, factory);
                }
                else if (utcTimestamp < _utcNextDay)
                {
                    month = 0 < countMonth
                                ? _listMetricCollectionsByMonth[0]
                                : AddIntervalByMonth(utcTimestamp, factory);
                    day = 0 < countDay

                              ? _listMetricCollectionsByDay[0]
                              : AddIntervalByDay(utcTimestamp, factory);
                    hour = AddIntervalByHour(utcTimestamp, factory);
                }
                else if (utcTimestamp < _utcNextMonth)
                {
                    month = 0 < countMonth
                                ? _listMetricCollectionsByMonth[0]
                                : AddIntervalByMonth(utcTimestamp, factory);

                    day = AddIntervalByDay(utcTimestamp, factory);
                    hour = AddIntervalByHour(utcTimestamp, factory);
                }
                else
                {
                    month = AddIntervalByMonth(utcTimestamp, factory);

                    day = AddIntervalByDay(utcTimestamp, factory);
                    hour = AddIntervalByHour(utcTimestamp, factory);
                }
            }

            // Decoupled from the lock - reduced contention
            month.AddMetric(id, success, counterForAveraging, factory);
            day.AddMetric(id, success, counterForAveraging, factory);
            hour.AddMetric(id, success, counterForAveraging, factory);
            if (null != minute)
            {
                minute.AddMetric(id, success, counterForAveraging, factory);
            }
        }

        /// <summary>
        /// Merges each of the other instance's four lists into the matching list here, under this
        /// instance's lock. Source containers are cloned or folded in, never shared.
        /// </summary>
        public void Aggregate(
                TimeIntervalMetricContainerList metricContainerList)
        {
            lock (_lockObject)
            {
                Aggregate(metricContainerList._listMetricCollectionsByMonth, _listMetricCollectionsByMonth);
                Aggregate(metricContainerList._listMetricCollectionsByHour, _listMetricCollectionsByHour);
                Aggregate(metricContainerList._listMetricCollectionsByDay, _listMetricCollectionsByDay);
                Aggregate(metricContainerList._listMetricCollectionsByMinute, _listMetricCollectionsByMinute);    
            }
        }

        /// <summary>
        /// Merges source containers into a destination kept newest first. A source goes before the
        /// first destination with an earlier interval, merges into one with the same interval, or
        /// is appended when every destination is newer. Example: with a destination of 12:00 and
        /// 10:00 and a source of 11:00, the comparison is negative against 12:00 and positive
        /// against 10:00, so 11:00 is inserted at index 1.
        /// </summary>
        private static void Aggregate(List<TimeIntervalMetricContainer> listMetricContainerSrc,
                              List<TimeIntervalMetricContainer> listMetricContainerDest)
        {
            // The count is read again for each source container, so containers inserted during
            // the merge are included in the comparison.
            int countDestination = listMetricContainerDest.Count;
            int countSrc = listMetricContainerSrc.Count;
            TimeIntervalMetricContainer src;
            TimeIntervalMetricContainer dest;
            int comparison;
            bool added;
            int destinationIndex;

            for (int sourceIndex = 0; sourceIndex < countSrc; sourceIndex++)
            {
                src = listMetricContainerSrc[sourceIndex];
                countDestination = listMetricContainerDest.Count;
                if (0 < countDestination)
                {
                    added = false;
                    for (destinationIndex = 0; destinationIndex < countDestination; destinationIndex++)
                    {
                        dest = listMetricContainerDest[destinationIndex];
                        comparison = src.TimeInterval.CompareTo(dest.TimeInterval);

                        if (0 < comparison)
                        {
                            // The source is cloned so later changes to the other instance's list
                            // do not reach this one.
                            listMetricContainerDest.Insert(destinationIndex, (TimeIntervalMetricContainer)src.Clone());
                            added = true;
                            break;
                        }
                        
                        // An equal interval receives the aggregate and ends the search.
                        if (0 == comparison)
                        {
                            dest.Aggregate(src);
                            added = true;
                            break;
                        }
                    }

                    // No destination interval was earlier or equal, so the source is older than
                    // all of them and goes at the end.
                    if (!added)
                    {
                        listMetricContainerDest.Add((TimeIntervalMetricContainer) src.Clone());
                    }
                }
                else
                {
                    listMetricContainerDest.Add((TimeIntervalMetricContainer) src.Clone());
                }
            }
        }

        /// <summary>
        /// Resets all four boundaries to DateTime.MinValue, then sets each one from its list's
        /// newest container. With true, the month list is first rebuilt from the day list: each day
        /// is mapped to the first of its month, and a new month container starts whenever that
        /// month is earlier than the previous one. Example: days on the 2nd and 1st of one month
        /// and the 28th of the month before yield two month containers.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP0100:AdvancedNamingRules", Justification = "reviewed")]
        private void UpdateNextTimestamps(bool populateMonthIntervalsFromDayIntervals)
        {
            _utcNextDay = DateTime.MinValue;
            _utcNextHour = DateTime.MinValue;
            _utcNextMinute = DateTime.MinValue;
            _utcNextMonth = DateTime.MinValue;

            int listCountDay = _listMetricCollectionsByDay.Count;

            if (0 < listCountDay)
            {
                _utcNextDay = _listMetricCollectionsByDay[0].TimeInterval.AddDays(1);

                if (populateMonthIntervalsFromDayIntervals)
                {
                    _listMetricCollectionsByMonth.Clear();

                    // Starting at MaxValue makes the first day open a month container. This relies
                    // on the day list being newest first; otherwise a day would fold into the
                    // container of a later month.
                    DateTime month = DateTime.MaxValue;
                    DateTime monthByDay;
                    DateTime monthFromEachDay;
                    TimeIntervalMetricContainer currentContainer;
                    TimeIntervalMetricContainer monthContainer = null;

                    for (int dayIndex = 0; dayIndex < listCountDay; dayIndex++)
                    {
                        currentContainer = _listMetricCollectionsByDay[dayIndex];
                        monthFromEachDay = currentContainer.TimeInterval.Date;
                        // Subtracting Day - 1 days moves to day 1 of the month, so day 17 steps
                        // back 16 days to midnight on the 1st.
                        monthByDay = monthFromEachDay.AddDays(-(monthFromEachDay.Day - 1));

                        if (monthByDay < month)
                        {
                            // Rebuilt month containers are created without an additional-metric
                            // factory.
                            monthContainer = new TimeIntervalMetricContainer(monthByDay, TimeIntervalMetricContainer.IntervalType.Month, null);
                            _listMetricCollectionsByMonth.Add(monthContainer);
                            month = monthByDay;
                        }

                        monthContainer.Aggregate(currentContainer);
                    }
                }
            }

            if (0 < _listMetricCollectionsByMonth.Count)
            {
                _utcNextMonth = _listMetricCollectionsByMonth[0].TimeInterval.AddMonths(1);
            }

            if (0 < _listMetricCollectionsByHour.Count)
            {
                _utcNextHour = _listMetricCollectionsByHour[0].TimeInterval.AddHours(1);
            }

            if (0 < _listMetricCollectionsByMinute.Count)
            {
                _utcNextMinute = _listMetricCollectionsByMinute[0].TimeInterval.AddMinutes(1);
            }
        }

        /// <summary>
        /// Called only from AddMetric while _lockObject is held. Inserts a container for the start
        /// of the timestamp's month at index 0, moves _utcNextMonth one month on, then drops
        /// entries beyond TimeIntervalMetricJob.MaxMonths from the oldest end. Example with a cap
        /// of 3: four entries after insertion give limitMonths 1, and RemoveRange(3, 1) drops the
        /// last one.
        /// </summary>
        private TimeIntervalMetricContainer AddIntervalByMonth(DateTime utcTimestamp, Func<IAdditionalTimeIntervalMetric> factory)
        {
            DateTime utcThisMonth = utcTimestamp.Date.AddDays(-(utcTimestamp.Day - 1));
            var container = new TimeIntervalMetricContainer(utcThisMonth, TimeIntervalMetricContainer.IntervalType.Month, factory);
            _listMetricCollectionsByMonth.Insert(0, container);

            _utcNextMonth = utcThisMonth.AddMonths(1);

            int maxNumberMonths = TimeIntervalMetricJob.MaxMonths;
            int limitMonths = _listMetricCollectionsByMonth.Count - maxNumberMonths;
            if (0 < limitMonths)
            {
                _listMetricCollectionsByMonth.RemoveRange(maxNumberMonths, limitMonths);
            }

            return container;
        }

        /// <summary>
        /// Same pattern at day granularity: truncates to midnight, inserts at index 0, moves
        /// _utcNextDay to the next midnight and trims beyond TimeIntervalMetricJob.MaxDays.
        /// </summary>
        private TimeIntervalMetricContainer AddIntervalByDay(DateTime utcTimestamp, Func<IAdditionalTimeIntervalMetric> factory)
        {
            DateTime utcToday = utcTimestamp.Date;
            var container = new TimeIntervalMetricContainer(utcToday, TimeIntervalMetricContainer.IntervalType.Day, factory);
            _listMetricCollectionsByDay.Insert(0, container);

            _utcNextDay = utcToday.AddDays(1);

            int maxNumberDays = TimeIntervalMetricJob.MaxDays;
            int limitDays = _listMetricCollectionsByDay.Count - maxNumberDays;
            if (0 < limitDays)
            {
                _listMetricCollectionsByDay.RemoveRange(maxNumberDays, limitDays);
            }

            return container;
        }

        /// <summary>
        /// Date.AddHours(Hour) drops minutes and seconds, so 14:05:30 becomes 14:00 and
        /// _utcNextHour becomes 15:00. The list is then trimmed beyond
        /// TimeIntervalMetricJob.MaxHours.
        /// </summary>
        private TimeIntervalMetricContainer AddIntervalByHour(DateTime utcTimestamp, Func<IAdditionalTimeIntervalMetric> factory)
        {
            DateTime utcThisHour = utcTimestamp.Date.AddHours(utcTimestamp.Hour);
            var container = new TimeIntervalMetricContainer(utcThisHour, TimeIntervalMetricContainer.IntervalType.Hour, factory);
            _listMetricCollectionsByHour.Insert(0, container);

            _utcNextHour = utcThisHour.AddHours(1);

            int maxNumberHours = TimeIntervalMetricJob.MaxHours;
            int limitHours = _listMetricCollectionsByHour.Count - maxNumberHours;
            if (0 < limitHours)
            {
                _listMetricCollectionsByHour.RemoveRange(maxNumberHours, limitHours);
            }

            return container;
        }

        /// <summary>
        /// Rebuilds the timestamp from its date, hour and minute, dropping seconds and fractions,
        /// so 14:05:30.5 becomes 14:05 and _utcNextMinute becomes 14:06.
        /// </summary>
        private TimeIntervalMetricContainer AddIntervalByMinute(DateTime utcTimestamp, Func<IAdditionalTimeIntervalMetric> factory)
        {
            DateTime utcThisMinute = utcTimestamp.Date;
            utcThisMinute = utcThisMinute.AddHours(utcTimestamp.Hour);
            utcThisMinute = utcThisMinute.AddMinutes(utcTimestamp.Minute);
            var container = new TimeIntervalMetricContainer(utcThisMinute, TimeIntervalMetricContainer.IntervalType.Minute, factory);

            _listMetricCollectionsByMinute.Insert(0, container);

            _utcNextMinute = utcThisMinute.AddMinutes(1);

            int maxNumberHours = TimeIntervalMetricJob.MaxHours;
            int limitHours = _listMetricCollectionsByMinute.Count - maxNumberHours;
            if (0 < limitHours)
            {
                _listMetricCollectionsByMinute.RemoveRange(maxNumberHours, limitHours);
            }

            return container;
        }

        /// <summary>
        /// Applies a separate cutoff to each list and returns the total number of containers
        /// removed across all four.
        /// </summary>
        internal int CleanOldMetrics(
            DateTime maxOldestIntervalMonth,
            DateTime maxOldestIntervalDay,
            DateTime maxOldestIntervalHour,
            DateTime maxOldestIntervalMinute)
        {
            int cleanedCount = CleanOldMetrics(maxOldestIntervalMonth, _listMetricCollectionsByMonth);
            cleanedCount += CleanOldMetrics(maxOldestIntervalDay, _listMetricCollectionsByDay);
            cleanedCount += CleanOldMetrics(maxOldestIntervalHour, _listMetricCollectionsByHour);
            cleanedCount += CleanOldMetrics(maxOldestIntervalMinute, _listMetricCollectionsByMinute);

            return cleanedCount;
        }

        /// <summary>
        /// Removes the tail of containers older than maxOldestInterval, relying on newest-first
        /// order. The last entry is checked first, so a list with nothing old returns 0 at once;
        /// otherwise the loop walks back to the first entry still at or after the cutoff. Example:
        /// intervals 5, 4, 3, 2 with cutoff 3 stop at index 2, which moves to 3, so one entry is
        /// removed and 1 is returned.
        /// </summary>
        private static int CleanOldMetrics(DateTime maxOldestInterval, List<TimeIntervalMetricContainer> listContainer)
        {
            int binarySearchCount = listContainer.Count;

            if (binarySearchCount == 0)
            {
                return 0;
            }

            int localBinarySearchIndex = binarySearchCount - 1;

            // Check first condition to avoid iterating
            TimeIntervalMetricContainer container = listContainer[localBinarySearchIndex];
            if (container.TimeInterval >= maxOldestInterval)
            {
                return 0;
            }

            while (--localBinarySearchIndex >= 0)
            {
                container = listContainer[localBinarySearchIndex];
                if (container.TimeInterval >= maxOldestInterval)
                {
                    ++localBinarySearchIndex;
                    break;
                }
            }

            // The walk ran past the front, meaning every entry is older than the cutoff, so the
            // whole list is removed.
            if (localBinarySearchIndex < 0)
            {
                localBinarySearchIndex = 0;
            }

            listContainer.RemoveRange(localBinarySearchIndex, binarySearchCount - localBinarySearchIndex);
            return binarySearchCount - localBinarySearchIndex;
        }

        #endregion
    }
}
