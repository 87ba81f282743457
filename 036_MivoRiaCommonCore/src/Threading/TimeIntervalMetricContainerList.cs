/*
 * Keeps rolling metric buckets at month, day, hour and minute granularity, each list holding
 * TimeIntervalMetricContainer entries newest first at index 0. AddMetric uses cached next-boundary
 * timestamps to decide under the lock whether to reuse the head bucket of each list or insert a
 * new one, then records the metric into the chosen buckets. Aggregate merges another instance's
 * buckets by interval, and CleanOldMetrics trims entries older than given cutoffs from the tail of
 * each list. The object is read and written as binary, as a versioned JSON array or as a
 * byte-keyed dictionary. Every read path ends in UpdateNextTimestamps, which recomputes the
 * boundaries and, for formats without a month list, rebuilds months from the day buckets.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MonitorFormat = MivoRia.Common.Interfaces.Core.MonitorFormat;

namespace MivoRia.Common.Core.Threading
{
    [DataContract]
    public class TimeIntervalMetricContainerList : BaseVersionedData,
                                                     ICloneable, IEquatable<TimeIntervalMetricContainerList>,
                                                     IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
    {
	    /// <summary>
	    /// Each parameter's key repeats the matching public Randomize...Key constant below, so
	    /// callers can override a value by that key in the dictionary passed to Randomize.
	    /// </summary>
	    private static readonly RandomizeParameter RandomizeCountMetricCollectionsByDay = new RandomizeParameter("TimeIntervalMetricContainerList.CountMetricCollectionsByDay", 0, 5);

	    private static readonly RandomizeParameter RandomizeCountMetricCollectionsByHour = new RandomizeParameter("TimeIntervalMetricContainerList.CountMetricCollectionsByHour", 0, 5);

	    private static readonly RandomizeParameter RandomizeCountMetricCollectionsByMinute = new RandomizeParameter("TimeIntervalMetricContainerList.CountMetricCollectionsByMinute", 0, 0, 0, 0, 1, 1, 2, 3);

	    private static readonly RandomizeParameter RandomizeCountMetricCollectionsByMonth = new RandomizeParameter("TimeIntervalMetricContainerList.CountMetricCollectionsByMonth", 0, 36);

	    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter("TimeIntervalMetricContainerList.Id", 1, 100);

	    private static readonly RandomizeParameter RandomizeIdName = new EnglishStringRandomizeParameter("TimeIntervalMetricContainerList.IdName", 1, 10);

	    /// <summary>
	    /// This key has no dot after the class name; RandomizeMonitorDescriptionKey holds the same
	    /// string so lookups still match.
	    /// </summary>
	    private static readonly RandomizeParameter RandomizeMonitorDescription = new EnglishStringRandomizeParameter("TimeIntervalMetricContainerListMonitorDescription", 1, 100);

	    /// <summary>
	    /// Randomize only ever draws version 4 from this parameter unless the caller's dictionary
	    /// overrides it.
	    /// </summary>
	    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("TimeIntervalMetricContainerList.Version", new long[] { 4 });

	    public const byte CurrentVersionValue = 4;

	    public const string ClassName = "TimeIntervalMetricContainerList";

	    public const string RandomizeCountMetricCollectionsByDayKey = "TimeIntervalMetricContainerList.CountMetricCollectionsByDay";

	    public const string RandomizeCountMetricCollectionsByHourKey = "TimeIntervalMetricContainerList.CountMetricCollectionsByHour";

	    public const string RandomizeCountMetricCollectionsByMinuteKey = "TimeIntervalMetricContainerList.CountMetricCollectionsByMinute";

	    public const string RandomizeCountMetricCollectionsByMonthKey = "TimeIntervalMetricContainerList.CountMetricCollectionsByMonth";

	    public const string RandomizeIdKey = "TimeIntervalMetricContainerList.Id";

	    public const string RandomizeIdNameKey = "TimeIntervalMetricContainerList.IdName";

	    public const string RandomizeMonitorDescriptionKey = "TimeIntervalMetricContainerListMonitorDescription";

	    public const string RandomizeVersionKey = "TimeIntervalMetricContainerList.Version";

	    /// <summary>
	    /// Array sizes per format version; the JsonSize property returns the same numbers as
	    /// literals.
	    /// </summary>
	    private const int JsonSizeV1 = 3;

	    private const int JsonSizeV2 = 4;

	    private const int JsonSizeV4 = 6;

	    /// <summary>
	    /// Byte keys for the dictionary format; Write and Read of IDictionary use the same numbers
	    /// as literals, and the CPMember attributes carry them too.
	    /// </summary>
	    private const byte ByteKeyId = 1;

	    private const byte ByteKeyListMetricCollectionsByMonth = 2;

	    private const byte ByteKeyListMetricCollectionsByDay = 3;

	    private const byte ByteKeyListMetricCollectionsByHour = 4;

	    private const byte ByteKeyListMetricCollectionsByMinute = 5;

	    private const byte ByteKeyIdName = 6;

		private const byte ByteKeyMonitorDescription = 7;

		private int _id;

	    private string _idName;

	    private string _monitorDescription;

	    /// <summary>
	    /// Exclusive end of the interval of the head bucket in the day list. DateTime.MinValue
	    /// means the list is empty, and AddMetric then always creates a new bucket because no
	    /// timestamp is earlier than it.
	    /// </summary>
	    private DateTime _utcNextDay;

	    private DateTime _utcNextHour;

	    private DateTime _utcNextMinute;

	    private DateTime _utcNextMonth;

	    /// <summary>
	    /// All four lists are kept in descending TimeInterval order; Aggregate, CleanOldMetrics,
	    /// AddMetric and UpdateNextTimestamps all rely on index 0 being the newest bucket.
	    /// </summary>
	    private List<TimeIntervalMetricContainer> _listMetricCollectionsByDay = new List<TimeIntervalMetricContainer>();

	    private List<TimeIntervalMetricContainer> _listMetricCollectionsByHour = new List<TimeIntervalMetricContainer>();

	    private List<TimeIntervalMetricContainer> _listMetricCollectionsByMinute = new List<TimeIntervalMetricContainer>();

	    private List<TimeIntervalMetricContainer> _listMetricCollectionsByMonth = new List<TimeIntervalMetricContainer>();

	    /// <summary>
	    /// Guards the four lists in AddMetric, Aggregate, the serializers and the Count properties.
	    /// </summary>
	    private object _lockObject = new object();

	    public int CountMetricCollectionsByDay
	    {
		    get
		    {
			    lock (_lockObject)
				    return _listMetricCollectionsByDay.Count;
		    }
	    }

	    public int CountMetricCollectionsByHour
	    {
		    get
		    {
			    lock (_lockObject)
				    return _listMetricCollectionsByHour.Count;
		    }
	    }

	    public int CountMetricCollectionsByMinute
	    {
		    get
		    {
			    lock (_lockObject)
				    return _listMetricCollectionsByMinute.Count;
		    }
	    }

	    public int CountMetricCollectionsByMonth
	    {
		    get
		    {
			    lock (_lockObject)
				    return _listMetricCollectionsByMonth.Count;
		    }
	    }

	    /// <summary>
	    /// Reads the list counts without taking _lockObject, unlike the Count properties.
	    /// </summary>
	    public bool HasMetrics
	    {
		    get
		    {
			    if (0 < _listMetricCollectionsByMonth.Count || 0 < _listMetricCollectionsByDay.Count || 0 < _listMetricCollectionsByHour.Count)
				    return true;

			    return 0 < _listMetricCollectionsByMinute.Count;
		    }
	    }

	    [CPMember(ByteKeyId)]
		[DataMember]
		public int Id
		{
			get => _id;
			set => _id = value;
		}

	    [CPMember(6)]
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
		/// The setter discards its value, so the list object stays the instance's own field;
		/// callers change contents through the returned IList.
		/// </summary>
		[CPMember(ByteKeyListMetricCollectionsByDay)]
		[DataMember]
		public IList<TimeIntervalMetricContainer> ListByDay
		{
			get => _listMetricCollectionsByDay;
			set
			{
			}
		}

	    [CPMember(4)]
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

	    [CPMember(5)]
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

	    [CPMember(2)]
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

	    [CPMember(7)]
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

	    /// <summary>
	    /// Matches CurrentVersionValue, the version written and expected by the newest formats.
	    /// </summary>
	    public override byte CurrentVersion
	    {
		    get
		    {
			    return 4;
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
	    /// Expected JSON array size by version: above 3 gives 6, 2 or 3 gives 4, 0 or 1 gives 3.
	    /// Write(out JsonObject) uses it as list capacity and Read(JsonObject) passes it to
	    /// ValidateArray.
	    /// </summary>
	    public virtual int JsonSize
	    {
		    get
		    {
			    byte version = Version;
			    if (version > 3)
				    return 6;

			    return (version > 1) ? 4 : 3;
		    }
	    }

	    public TimeIntervalMetricContainerList()
        {
        }

        public TimeIntervalMetricContainerList(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Deep copy: every container is cloned so the two instances share no buckets. The month
        /// list is copied as is, so UpdateNextTimestamps gets false and only recomputes the
        /// boundaries from the copied heads.
        /// </summary>
        public TimeIntervalMetricContainerList(TimeIntervalMetricContainerList copyFrom) : base(copyFrom)
        {
            _id = copyFrom._id;
            _idName = copyFrom._idName;
			_monitorDescription = copyFrom._monitorDescription;
			int i = copyFrom._listMetricCollectionsByMonth.Count;
            for (int j = 0; j < i; j++)
                _listMetricCollectionsByMonth.Add((TimeIntervalMetricContainer) copyFrom._listMetricCollectionsByMonth[j].Clone());

            i = copyFrom._listMetricCollectionsByDay.Count;
            for (int j = 0; j < i; j++)
                _listMetricCollectionsByDay.Add((TimeIntervalMetricContainer) copyFrom._listMetricCollectionsByDay[j].Clone());

            i = copyFrom._listMetricCollectionsByHour.Count;
            for (int j = 0; j < i; j++)
                _listMetricCollectionsByHour.Add((TimeIntervalMetricContainer) copyFrom._listMetricCollectionsByHour[j].Clone());

            i = copyFrom._listMetricCollectionsByMinute.Count;
            for (int j = 0; j < i; j++)
                _listMetricCollectionsByMinute.Add((TimeIntervalMetricContainer) copyFrom._listMetricCollectionsByMinute[j].Clone());
            UpdateNextTimestamps(false);
        }

	    /// <summary>
	    /// Delegates to RandomizeUtility with this class's current version and version key.
	    /// </summary>
	    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
	    {
		    return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
	    }

	    /// <summary>
	    /// Merges src into dest, keeping dest in descending interval order. For each src bucket
	    /// dest is scanned from the front: the first dest bucket with an earlier interval gets a
	    /// clone inserted before it, an equal interval is merged in place, and if none qualify the
	    /// clone is appended. Example: dest [10:00, 08:00] and src 09:00 compares below 10:00 and
	    /// above 08:00, so the result is [10:00, 09:00, 08:00]. Dest must already be sorted
	    /// descending for this to hold.
	    /// </summary>
	    private static void Aggregate(List<TimeIntervalMetricContainer> listMetricContainerSrc,
									  List<TimeIntervalMetricContainer> listMetricContainerDest)
	    {
		    TimeIntervalMetricContainer metric;
		    var done = false;
		    int i, j;
		    int countDest = listMetricContainerDest.Count;
		    int countSrc = listMetricContainerSrc.Count;
		    for (int k = 0; k < countSrc; k++)
		    {
			    var metricSrc = listMetricContainerSrc[k];
			    // Re-read each round because inserts and appends from earlier src buckets grow
			    // dest.
			    countDest = listMetricContainerDest.Count;
			    if (0 < countDest)
			    {
				    done = false;
				    for (j = 0; j < countDest; j++)
				    {
					    metric = listMetricContainerDest[j];
					    i = metricSrc.TimeInterval.CompareTo(metric.TimeInterval);
					    if (0 < i)
					    {
						    // Src buckets are cloned so later changes to dest never reach the
						    // source instance.
						    listMetricContainerDest.Insert(j, (TimeIntervalMetricContainer)metricSrc.Clone());

						    done = true;
						    break;
					    }

					    if (0 == i)
					    {
						    metric.Aggregate(metricSrc);
						    done = true;
						    break;
					    }
				    }

				    if (!done)
					    listMetricContainerDest.Add((TimeIntervalMetricContainer)metricSrc.Clone());

				    continue;
			    }
			    listMetricContainerDest.Add((TimeIntervalMetricContainer)metricSrc.Clone());
		    }
	    }

	    /// <summary>
	    /// Removes the oldest buckets, which sit at the end of the descending list, whose interval
	    /// is earlier than the cutoff, and returns how many went. Example: intervals [5, 4, 3, 2]
	    /// with cutoff 3: the last entry 2 is older; stepping back, 3 is kept, so idx becomes 3 and
	    /// one entry is removed.
	    /// </summary>
	    private static int CleanOldMetrics(DateTime maxOldestInterval, List<TimeIntervalMetricContainer> listContainer)
	    {
		    int count = listContainer.Count;
		    if (count == 0)
			    return 0;

		    var idx = count - 1;
		    TimeIntervalMetricContainer container = listContainer[idx];
		    // Newest-first order means that if the oldest entry survives the cutoff, all entries
		    // do.
		    if (container.TimeInterval >= maxOldestInterval)
			    return 0;

		    while (0 <= --idx)
		    {
			    container = listContainer[idx];
			    if (container.TimeInterval >= maxOldestInterval)
			    {
				    idx += 1;
				    break;
			    }
		    }

		    // The walk reaches -1 when every entry is older than the cutoff; clamping to 0 then
		    // removes the whole list.
		    if (idx < 0)
			    idx = 0;

		    listContainer.RemoveRange(idx, (count - idx));

		    return count - idx;
	    }

	    /// <summary>
	    /// Deep copy through the copy constructor, id included.
	    /// </summary>
	    public object Clone()
        {
            return new TimeIntervalMetricContainerList(this);
        }

	    /// <summary>
	    /// Same deep copy, but the copy carries the given id instead of this one.
	    /// </summary>
	    public TimeIntervalMetricContainerList Clone(int id)
	    {
		    return new TimeIntervalMetricContainerList(this) { _id = id };
	    }

		/// <summary>
		/// Adds the Minute column whenever the minute list field is not null.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Tr().Th("ID").Th("Day").Th("Hour");
            if (null != _listMetricCollectionsByMinute)
                writer.Th("Minute");
            return writer.TrEnd().ToString();
        }

	    /// <summary>
	    /// One table row: the id right-aligned, then one cell per list in month, day, hour, minute
	    /// order, each rendered by MonitorQuerySingleton.
	    /// </summary>
	    public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Tr().Td(_id, "right").Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listMetricCollectionsByMonth)).Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listMetricCollectionsByDay)).Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listMetricCollectionsByHour)).Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listMetricCollectionsByMinute)).TrEnd();

            return writer.ToString();
        }

		/// <summary>
		/// The base class writes its data first; the Version it holds then selects the layout.
		/// Above 2 the whole object goes through the byte-keyed dictionary members as BSON.
		/// Otherwise the id, day and hour lists are written, the minute list only from version 2,
		/// then an end-of-record marker; the month list is never written in this layout.
		/// </summary>
		public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);

			var version = Version;
			if (version > 2)
			{
				JsonObject.WriteByteBson(this, writer, true, CurrentVersionValue);
			}
			else
			{
				writer.Write(_id);

				lock (_lockObject)
				{
					BinaryFileUtility.WriteCollection4(writer, _listMetricCollectionsByDay);
					BinaryFileUtility.WriteCollection4(writer, _listMetricCollectionsByHour);

					if (version > 1)
						BinaryFileUtility.WriteCollection4(writer, _listMetricCollectionsByMinute);
				}

				BinaryFileUtility.WriteEndOfRecord(writer);
			}
        }

	    /// <summary>
	    /// Mirrors Write: the base read sets Version, which picks the layout. The old layout has no
	    /// month list, so UpdateNextTimestamps(true) rebuilds months from the day buckets; version
	    /// 1 has no minute list, so it is cleared instead of left holding stale entries.
	    /// </summary>
	    public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);

			var version = Version;
			if (version > 2)
			{
				JsonObject.ReadByteBson(this, reader, true);
			}
			else
			{
				_id = reader.ReadInt32();

				lock (_lockObject)
				{
					BinaryFileUtility.ReadCollection4(reader, _listMetricCollectionsByDay);
					BinaryFileUtility.ReadCollection4(reader, _listMetricCollectionsByHour);
					if (Version > 1)
						BinaryFileUtility.ReadCollection4(reader, _listMetricCollectionsByMinute);
					else
						_listMetricCollectionsByMinute.Clear();
				}

				BinaryFileUtility.ReadEndOfRecord(reader);
				UpdateNextTimestamps(true);
			}
        }

	    /// <summary>
	    /// Array layout: version, id, day list, hour list, then the minute list from version 2,
	    /// then IdName and MonitorDescription from version 4. The month list is not part of this
	    /// format and is rebuilt from days on Read.
	    /// </summary>
	    public void Write(out JsonObject writer)
	    {
		    var version = Version;
		    var list = new List<JsonObject>(JsonSize);
		    list.Add(new JsonObject((long)version));
		    list.Add(new JsonObject((long)_id));
		    lock (_lockObject)
		    {
			    list.Add(JsonObject.ConvertListToJsonObject(_listMetricCollectionsByDay));
			    list.Add(JsonObject.ConvertListToJsonObject(_listMetricCollectionsByHour));
			    
			    if (version > 1) list.Add(JsonObject.ConvertListToJsonObject(_listMetricCollectionsByMinute));
		    }

		    if (version > 3)
		    {
			    // version 4
			    list.Add(new JsonObject(_idName));
			    list.Add(new JsonObject(_monitorDescription));
			}

			writer = new JsonObject(list);
	    }

	    /// <summary>
	    /// The array is checked against 3 before the version is known, then against JsonSize once
	    /// Version is set, because the expected size depends on it. Fields are read by a running
	    /// index, so their order must match Write(out JsonObject) exactly.
	    /// </summary>
	    public void Read(JsonObject reader)
	    {
		    reader.ValidateArray(3);
		    IList<JsonObject> list = reader.ArrayObject;
		    int i = 0;
		    Version = (byte)list[i++].IntegerObject;

			var version = Version;
			reader.ValidateArray(JsonSize);
		    _id = (int)list[i++].IntegerObject;
		    lock (_lockObject)
		    {
			    JsonObject.ConvertJsonObjectToList(list[i++], ref _listMetricCollectionsByDay);
				JsonObject.ConvertJsonObjectToList(list[i++], ref _listMetricCollectionsByHour);

				if (version > 1)
					JsonObject.ConvertJsonObjectToList(list[i++], ref _listMetricCollectionsByMinute);
				else
					_listMetricCollectionsByMinute.Clear();
			}

		    if (version > 3)
		    {
				// version 4
			    _idName = list[i++].StringObject;
				_monitorDescription = list[i++].StringObject;
			}

		    // JSON carries no month list, so months are rebuilt from the day buckets here.
		    UpdateNextTimestamps(true);
	    }

	    /// <summary>
	    /// Unlike the JSON array, this format stores all fields including the month list, under the
	    /// same keys as the ByteKey constants.
	    /// </summary>
	    public void Write(IDictionary<byte, JsonObject> writer)
	    {
		    var builder = new JsonSerializationByteBuilder(writer);
		    builder.AddEntry(1, _id)
			    .AddEntry(6, _idName)
				.AddEntry(7, _monitorDescription);

		    lock (_lockObject)
		    {
			    builder.AddEntry(2, _listMetricCollectionsByMonth)
				    .AddEntry(3, _listMetricCollectionsByDay)
				    .AddEntry(4, _listMetricCollectionsByHour)
				    .AddEntry(5, _listMetricCollectionsByMinute);
			}
	    }

	    /// <summary>
	    /// The out arguments replace the list fields with whatever the deserializer produces. The
	    /// month list comes from the data, so UpdateNextTimestamps only recomputes the boundaries.
	    /// </summary>
	    public void Read(IDictionary<byte, JsonObject> reader)
	    {
		    var deserializer = new JsonByteDeserializer(reader);

			_id = deserializer.GetInt(1);
			_idName = deserializer.GetString(6);
			_monitorDescription = deserializer.GetString(7);

			lock (_lockObject)
		    {
			    deserializer.GetListWithObjects(2, out _listMetricCollectionsByMonth);
			    deserializer.GetListWithObjects(3, out _listMetricCollectionsByDay);
			    deserializer.GetListWithObjects(4, out _listMetricCollectionsByHour);
			    deserializer.GetListWithObjects(5, out _listMetricCollectionsByMinute);
			}

		    UpdateNextTimestamps(false);
		}

	    /// <summary>
	    /// Compares base data, id, IdName, MonitorDescription and the hour, day and minute counts,
	    /// then the hour, day and minute buckets pairwise. Month buckets are compared only by
	    /// whatever base.Equals covers.
	    /// </summary>
	    public bool Equals(TimeIntervalMetricContainerList other)
        {
            bool result = base.Equals(other) && _id.Equals(other._id) && string.Equals(_idName, other._idName) && CountMetricCollectionsByHour.Equals(other.CountMetricCollectionsByHour) && CountMetricCollectionsByDay.Equals(other.CountMetricCollectionsByDay) && CountMetricCollectionsByMinute.Equals(other.CountMetricCollectionsByMinute) && string.Equals(_monitorDescription, other._monitorDescription);
            int count = CountMetricCollectionsByHour;
            if (result && 0 < count)
            {
                // Both sides are sorted in place before the pairwise comparison, so a difference
                // in order alone does not make them unequal; this reorders the lists stored in
                // both instances.
                _listMetricCollectionsByHour.Sort();
                other._listMetricCollectionsByHour.Sort();

                for (int i = 0; i < count; i++)
                {
                    result = _listMetricCollectionsByHour[i].Equals(other._listMetricCollectionsByHour[i]);
                    if (!result)
                        break;
                }
            }
            count = CountMetricCollectionsByDay;
            if (result && 0 < count)
            {
                _listMetricCollectionsByDay.Sort();
                other._listMetricCollectionsByDay.Sort();

                for (int i = 0; i < count; i++)
                {
                    result = _listMetricCollectionsByDay[i].Equals(other._listMetricCollectionsByDay[i]);
                    if (!result)
                        break;
                }            }
            count = CountMetricCollectionsByMinute;
            if (result && 0 < count)
            {
                _listMetricCollectionsByMinute.Sort();
                other._listMetricCollectionsByMinute.Sort();

                for (int i = 0; i < count; i++)
                {
                    result = _listMetricCollectionsByMinute[i].Equals(other._listMetricCollectionsByMinute[i]);
                    if (!result)
                        break;
                }            }

            return result;
        }

	    /// <summary>
	    /// Version is drawn first because it decides which fields get filled: hour and day always,
	    /// minute from version 2, month from 3, IdName and MonitorDescription from 4. Versions 0
	    /// and 1 clear the minute and month lists.
	    /// </summary>
	    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            RandomizeUtility.RandomizeList(ref _listMetricCollectionsByHour, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountMetricCollectionsByHour), true);
            RandomizeUtility.RandomizeList(ref _listMetricCollectionsByDay, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountMetricCollectionsByDay), true);
            if (Version > 1)
            {
                RandomizeUtility.RandomizeList(ref _listMetricCollectionsByMinute, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountMetricCollectionsByMinute), true);
                if (Version > 2)
                {
                    RandomizeUtility.RandomizeList(ref _listMetricCollectionsByMonth, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountMetricCollectionsByMonth), true);
                    if (Version > 3)
                    {
                        _idName = RandomizeUtility.RandomString(parameters, RandomizeIdName);
                        _monitorDescription = RandomizeUtility.RandomString(parameters, RandomizeMonitorDescription);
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
	    /// Returns the live list, not a copy, so changes made by the caller alter this instance.
	    /// Unknown interval types fall back to the day list.
	    /// </summary>
	    public List<TimeIntervalMetricContainer> GetTimeIntervalList(TimeIntervalMetricContainer.IntervalType intervalType)
        {
            switch (intervalType)
            {
                case TimeIntervalMetricContainer.IntervalType.Day:
                    return _listMetricCollectionsByDay;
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
	    /// Looks only at the two newest hour buckets and copies those whose interval equals
	    /// utcNowHour or the hour before; utcNowHour must be on an exact hour for equality to
	    /// match. Example: utcNowHour 14:00 picks buckets at 14:00 and 13:00. Returns null when
	    /// neither matches; the copy has the same id and only hour buckets.
	    /// </summary>
	    public TimeIntervalMetricContainerList GetMostRecentHourlyData(DateTime utcNowHour, bool skipCopyingNonAggregatedMetrics)
	    {
		    var copy = (TimeIntervalMetricContainerList)null;
		    lock (_lockObject)
		    {
			    var c = _listMetricCollectionsByHour.Count;
			    var oneHourEarlier = utcNowHour.AddHours(-1);
			    for (int i = 0; i < c && i < 2; ++i)
			    {
				    var container = _listMetricCollectionsByHour[i];
				    var timestamp = container.TimeInterval;
				    if (!timestamp.Equals(utcNowHour) && !timestamp.Equals(oneHourEarlier))
					    continue;

				    if (copy == null)
					    copy = new TimeIntervalMetricContainerList(_id);

				    copy._listMetricCollectionsByHour.Add(container.Clone(skipCopyingNonAggregatedMetrics));
			    }
		    }

		    return copy;
	    }

	    /// <summary>
	    /// Shortcut with no averaging counter, no minute data and no additional metric type.
	    /// </summary>
	    public void AddMetric(DateTime utcTimestamp, long id, bool success)
        {
            AddMetric(utcTimestamp, id, success, 0L, false, null);
        }

	    /// <summary>
	    /// Picks one bucket per granularity under the lock, then records the metric into each after
	    /// releasing it. A timestamp before the head hour's end reuses every head; past the hour
	    /// but before the day's end gets a new hour bucket only; past the day gets new day and hour
	    /// buckets; past the month gets all new. Example: head hour 10:00, so 10:59 reuses it while
	    /// 11:05 creates an 11:00 hour bucket and keeps the day. Timestamps older than the head
	    /// still land in the head bucket.
	    /// </summary>
	    public void AddMetric(
		    DateTime utcTimestamp,
		    long id,
		    bool success,
		    long counterForAveraging,
		    bool collectMinuteData,
		    string additionalMetric)
	    {
		    TimeIntervalMetricContainer container = null;
		    TimeIntervalMetricContainer containerHour = null;
		    TimeIntervalMetricContainer containerMinute = null;
		    int countDay;
		    int countHour;
		    int countMinute;
		    TimeIntervalMetricContainer containerMonth = null;
		    // Null when no additional metric name is given; the containers then get a null
		    // factory.
		    Func<IAdditionalTimeIntervalMetric> factory = additionalMetric != null ? TimeIntervalMetric.GetFactory(additionalMetric) : null;
		    lock (_lockObject)
		    {
			    countDay = _listMetricCollectionsByDay.Count;
			    countHour = _listMetricCollectionsByHour.Count;
			    int countMonth = _listMetricCollectionsByMonth.Count;
			    if (collectMinuteData)
			    {
				    countMinute = _listMetricCollectionsByMinute.Count;
				    // Minute buckets are checked separately because they only exist when
				    // collectMinuteData is set; otherwise containerMinute stays null and is
				    // skipped below.
				    containerMinute = (utcTimestamp < _utcNextMinute) ? (0 < countMinute) ? _listMetricCollectionsByMinute[0] : AddIntervalByMinute(utcTimestamp, factory) : AddIntervalByMinute(utcTimestamp, factory);
			    }

			    if (utcTimestamp < _utcNextHour)
			    {
				    // Even when the boundary says reuse, an empty list still gets a bucket
				    // created, since the boundary may come from a different list.
				    containerMonth = (0 < countMonth) ? _listMetricCollectionsByMonth[0] : AddIntervalByMonth(utcTimestamp, factory);
				    container = (0 < countDay) ? _listMetricCollectionsByDay[0] : AddIntervalByDay(utcTimestamp, factory);
				    containerHour = (0 < countHour) ? _listMetricCollectionsByHour[0] : AddIntervalByHour(utcTimestamp, factory);
			    } else if (utcTimestamp < _utcNextDay)
			    {
				    containerMonth = (0 < countMonth) ? _listMetricCollectionsByMonth[0] : AddIntervalByMonth(utcTimestamp, factory);
				    container = (0 < countDay) ? _listMetricCollectionsByDay[0] : AddIntervalByDay(utcTimestamp, factory);
				    containerHour = AddIntervalByHour(utcTimestamp, factory);
			    } else if (utcTimestamp < _utcNextMonth)
			    {
				    containerMonth = (0 < countMonth) ? _listMetricCollectionsByMonth[0] : AddIntervalByMonth(utcTimestamp, factory);
				    container = AddIntervalByDay(utcTimestamp, factory);
				    containerHour = AddIntervalByHour(utcTimestamp, factory);
			    } else
			    {
				    containerMonth = AddIntervalByMonth(utcTimestamp, factory);
				    container = AddIntervalByDay(utcTimestamp, factory);
				    containerHour = AddIntervalByHour(utcTimestamp, factory);
			    }
		    }

		    containerMonth.AddMetric(id, success, counterForAveraging, factory);
		    container.AddMetric(id, success, counterForAveraging, factory);
		    containerHour.AddMetric(id, success, counterForAveraging, factory);
		    containerMinute?.AddMetric(id, success, counterForAveraging, factory);
	    }

	    /// <summary>
	    /// Merges each of the four lists by interval. Only this instance's lock is taken while the
	    /// other instance's lists are read.
	    /// </summary>
	    public void Aggregate(TimeIntervalMetricContainerList metricContainerList)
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
	    /// Resets all boundaries to MinValue, then sets each from the head bucket of its list. With
	    /// the flag set and days present, the month list is rebuilt from the day buckets before the
	    /// month boundary is computed, so the boundary reflects the rebuilt list.
	    /// </summary>
	    private void UpdateNextTimestamps(bool populateMonthIntervalsFromDayIntervals)
	    {
		    _utcNextDay = DateTime.MinValue;
		    _utcNextHour = DateTime.MinValue;
		    _utcNextMinute = DateTime.MinValue;
		    _utcNextMonth = DateTime.MinValue;

		    int countDayIntervals = _listMetricCollectionsByDay.Count;
		    if (0 < countDayIntervals)
		    {
			    _utcNextDay = _listMetricCollectionsByDay[0].TimeInterval.AddDays(1.0);

			    if (populateMonthIntervalsFromDayIntervals)
			    {
				    _listMetricCollectionsByMonth.Clear();

				    DateTime endOfWalk = DateTime.MaxValue, monthInterval, dayInterval;
				    TimeIntervalMetricContainer newMonthContainer = null;
				    TimeIntervalMetricContainer container;
				    // Days are descending, so month starts only go down. A new month container is
				    // made whenever a day's month start is earlier than the last one. Example:
				    // days on the 2nd and 1st of one month and the 28th of the previous give two
				    // month buckets holding two days and one day.
				    for (var i = 0; i < countDayIntervals; ++i)
				    {
					    container = _listMetricCollectionsByDay[i];
					    dayInterval = container.TimeInterval.Date;
					    monthInterval = dayInterval.AddDays(-(dayInterval.Day - 1));
					    if (monthInterval < endOfWalk)
					    {
						    newMonthContainer = new TimeIntervalMetricContainer(monthInterval, TimeIntervalMetricContainer.IntervalType.Month, null);
						    _listMetricCollectionsByMonth.Add(newMonthContainer);
						    endOfWalk = monthInterval;
					    }

					    newMonthContainer.Aggregate(container);
				    }
			    }
		    }

		    if (0 < _listMetricCollectionsByMonth.Count)
			    _utcNextMonth = _listMetricCollectionsByMonth[0].TimeInterval.AddMonths(1);

		    if (0 < _listMetricCollectionsByHour.Count)
			    _utcNextHour = _listMetricCollectionsByHour[0].TimeInterval.AddHours(1.0);

		    if (0 < _listMetricCollectionsByMinute.Count)
			    _utcNextMinute = _listMetricCollectionsByMinute[0].TimeInterval.AddMinutes(1.0);
	    }

	    /// <summary>
	    /// Aligns the timestamp to midnight on the first of its month. Example: the 17th at 09:30
	    /// becomes the 1st at 00:00, and the month boundary becomes the 1st of the next month. The
	    /// new bucket goes to the front and the list is cut to TimeIntervalMetricJob.MaxMonths,
	    /// dropping the oldest.
	    /// </summary>
	    private TimeIntervalMetricContainer AddIntervalByMonth(DateTime utcTimestamp, Func<IAdditionalTimeIntervalMetric> factory)
        {
            DateTime timestamp = utcTimestamp.Date;
            timestamp = timestamp.AddDays(-(double) (utcTimestamp.Day - 1));
            var container = new TimeIntervalMetricContainer(timestamp, TimeIntervalMetricContainer.IntervalType.Month, factory);
            _listMetricCollectionsByMonth.Insert(0, container);
            _utcNextMonth = timestamp.AddMonths(1);
            int i = TimeIntervalMetricJob.MaxMonths, count = (_listMetricCollectionsByMonth.Count - i);
            if (0 < count)
                _listMetricCollectionsByMonth.RemoveRange(i, count);
            return container;
        }

	    /// <summary>
	    /// Aligns to midnight of the timestamp's day, inserts at the front, sets the day boundary
	    /// one day later and keeps at most TimeIntervalMetricJob.MaxDays buckets.
	    /// </summary>
	    private TimeIntervalMetricContainer AddIntervalByDay(DateTime utcTimestamp, Func<IAdditionalTimeIntervalMetric> factory)
        {
            DateTime timestamp = utcTimestamp.Date;
            var container = new TimeIntervalMetricContainer(timestamp, TimeIntervalMetricContainer.IntervalType.Day, factory);
            _listMetricCollectionsByDay.Insert(0, container);
            _utcNextDay = timestamp.AddDays(1.0);
            int i = TimeIntervalMetricJob.MaxDays, count = (_listMetricCollectionsByDay.Count - i);
            if (0 < count)
                _listMetricCollectionsByDay.RemoveRange(i, count);
            return container;
        }

	    /// <summary>
	    /// Truncates minutes and seconds, so 09:47 becomes 09:00 with the hour boundary at 10:00.
	    /// The list is capped at TimeIntervalMetricJob.MaxHours, dropping the oldest.
	    /// </summary>
	    private TimeIntervalMetricContainer AddIntervalByHour(DateTime utcTimestamp, Func<IAdditionalTimeIntervalMetric> factory)
        {
            DateTime timestamp = utcTimestamp.Date.AddHours(utcTimestamp.Hour);
            var container = new TimeIntervalMetricContainer(timestamp, TimeIntervalMetricContainer.IntervalType.Hour, factory);
            _listMetricCollectionsByHour.Insert(0, container);
            _utcNextHour = timestamp.AddHours(1.0);
            int i = TimeIntervalMetricJob.MaxHours, count = (_listMetricCollectionsByHour.Count - i);
            if (0 < count)
                _listMetricCollectionsByHour.RemoveRange(i, count);
            return container;
        }

	    /// <summary>
	    /// Truncates seconds and below, so 09:47:30 becomes 09:47 with the boundary at 09:48. This
	    /// list is capped at TimeIntervalMetricJob.MaxHours entries.
	    /// </summary>
	    private TimeIntervalMetricContainer AddIntervalByMinute(DateTime utcTimestamp, Func<IAdditionalTimeIntervalMetric> factory)
        {
            DateTime timestamp = utcTimestamp.Date;
            timestamp = timestamp.AddHours(utcTimestamp.Hour);
            timestamp = timestamp.AddMinutes(utcTimestamp.Minute);
            var container = new TimeIntervalMetricContainer(timestamp, TimeIntervalMetricContainer.IntervalType.Minute, factory);
            _listMetricCollectionsByMinute.Insert(0, container);
            _utcNextMinute = timestamp.AddMinutes(1.0);
            int i = TimeIntervalMetricJob.MaxHours, count = (_listMetricCollectionsByMinute.Count - i);
            if (0 < count)
                _listMetricCollectionsByMinute.RemoveRange(i, count);
            return container;
        }

	    /// <summary>
	    /// Applies a separate cutoff to each list and returns the total number of buckets removed
	    /// across all four.
	    /// </summary>
	    internal int CleanOldMetrics(DateTime maxOldestIntervalMonth, DateTime maxOldestIntervalDay, DateTime maxOldestIntervalHour,
	                                 DateTime maxOldestIntervalMinute)
	    {
		    var removed = CleanOldMetrics(maxOldestIntervalMonth, _listMetricCollectionsByMonth);
		    removed += CleanOldMetrics(maxOldestIntervalDay, _listMetricCollectionsByDay);
		    removed += CleanOldMetrics(maxOldestIntervalHour, _listMetricCollectionsByHour);
		    removed += CleanOldMetrics(maxOldestIntervalMinute, _listMetricCollectionsByMinute);
		    return removed;
	    }
    }
}
