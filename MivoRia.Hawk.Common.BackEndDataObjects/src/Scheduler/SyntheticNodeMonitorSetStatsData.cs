/*
 * Tracks, for one pair of node ID and monitor-set ID, the distinct test IDs seen in each minute,
 * kept as a list of per-minute entries sorted by minute. Add truncates a timestamp to its minute
 * and finds or inserts the matching entry. A binary-search helper finds range boundaries, and
 * GetUniqueTestsSinceTimestampMinute unions the sets over a minute range to count distinct tests.
 * The JSON Write turns those counts into 15-minute buckets, while the JSON Read parses such
 * buckets into a timestamp-to-count dictionary rather than the per-minute list. Binary Read and
 * Write carry the full list, CleanOldest drops old entries, and a private lock object guards the
 * list.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
	public class SyntheticNodeMonitorSetStatsData : BaseVersionedData, IComparable<SyntheticNodeMonitorSetStatsData>, IEquatable<SyntheticNodeMonitorSetStatsData>, IKey, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IRandomize
	{
		/// <summary>
		/// One minute's entry: the minute it stands for and the distinct test IDs seen in it. The
		/// set is created lazily, so it may be null until the first Add or Read.
		/// </summary>
		public class UniqueTestsPerMinute : BaseVersionedData, IEquatable<UniqueTestsPerMinute>, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IRandomize
		{
			public const string ClassName = "UniqueTestsPerMinute";

			private const byte CurrentVersionValueNested = 1;

			/// <summary>
			/// Treats a null set as empty, so callers can test for zero instead of null.
			/// </summary>
			public int CountTestIds => SetTestIds?.Count ?? 0;

			[AutoMember]
			public HashSet<long> SetTestIds { get; private set; }

			[AutoMember]
			public DateTime TimestampMinute { get; set; }

			public override byte CurrentVersion => 1;

			public UniqueTestsPerMinute()
			{
			}

			internal UniqueTestsPerMinute(DateTime timestampMinute)
			{
				TimestampMinute = timestampMinute;
			}

			public bool Equals(UniqueTestsPerMinute other)
			{
				int countTestIds = CountTestIds;
				// Counts are compared first, so a null set and an empty one count as equal without
				// touching SetTestIds. Only when both hold IDs does SequenceEqual compare them, in
				// each set's enumeration order.
				return base.Equals(other) && countTestIds.Equals(other.CountTestIds) && TimestampMinute.Equals(other.TimestampMinute) && ((countTestIds == 0) ? true : SetTestIds.SequenceEqual(other.SetTestIds));
			}

			public string GetMonitorHeaderPivoted(MonitorFormat format)
			{
				HtmlWriter htmlWriter = new HtmlWriter();
				htmlWriter.Table().Tr()
					.Th("Timestamp<br/>Minute")
					.Th("Unique<br/>Tests<br/>Count")
					.Th("Unique<br/>Tests<br/>Individually")
					.TrEnd();
				return htmlWriter.ToString();
			}

			public string GetMonitorContentPivoted(MonitorFormat format)
			{
				HtmlWriter htmlWriter = new HtmlWriter();
				int countTestIds = CountTestIds;
				htmlWriter.Tr().Td(HtmlUtility.Nobr(DateTimeUtility.GetString(TimestampMinute)))
					.Td($"{countTestIds:n0}", "right")
					.Td();
				if (0 < countTestIds)
				{
					// Copies the set into a list and sorts it so IDs show in ascending order; the
					// set itself has no order and stays unchanged.
					List<long> values = new List<long>(SetTestIds);
					values.Sort();
					htmlWriter.Append(string.Join("<br/>", values));
				}
				htmlWriter.TdEnd().TrEnd();
				return htmlWriter.ToString();
			}

			public void Randomize(IDictionary<string, RandomizeParameter> parameters)
			{
				AutoRandomizeUtility.Randomize(this, parameters);
			}

			/// <summary>
			/// Reads fields in the order Write writes them: base data, the minute, an Int32 count,
			/// then that many Int64 IDs. An existing set is cleared and reused rather than merged
			/// into.
			/// </summary>
			public override void Read(BinaryReader r)
			{
				base.Read(r);
				TimestampMinute = BinaryFileUtility.ReadDateTime(r);
				if (SetTestIds == null)
				{
					SetTestIds = new HashSet<long>();
				}
				else
				{
					SetTestIds.Clear();
				}
				int countTestIds = r.ReadInt32();
				for (int i = 0; i < countTestIds; i++)
				{
					SetTestIds.Add(r.ReadInt64());
				}
			}

			public override void Write(BinaryWriter w)
			{
				base.Write(w);
				BinaryFileUtility.WriteDateTime(w, TimestampMinute);
				// A null set writes a count of zero and no IDs, which Read turns into an empty
				// set.
				int countTestIds = CountTestIds;
				w.Write(countTestIds);
				if (0 < countTestIds)
				{
					foreach (long setTestId in SetTestIds)
					{
						w.Write(setTestId);
					}
				}
			}

			/// <summary>
			/// Unions this minute's IDs into the caller's set, so a test seen in several minutes
			/// counts once across them.
			/// </summary>
			public void Aggregate(HashSet<long> setTestIdsTotal)
			{
				if (0 < CountTestIds)
				{
					foreach (long setTestId in SetTestIds)
					{
						setTestIdsTotal.Add(setTestId);
					}
				}
			}

			/// <summary>
			/// Returns true only when the ID was new for this minute, as HashSet.Add does; the set
			/// is created on first use.
			/// </summary>
			public bool Add(long testId)
			{
				if (SetTestIds == null)
				{
					SetTestIds = new HashSet<long>();
				}
				return SetTestIds.Add(testId);
			}
		}

		public const string ClassName = "SyntheticNodeMonitorSetStatsData";

		/// <summary>
		/// Bucket width in minutes; the JSON Write steps by the same 15-minute amount.
		/// </summary>
		public const int AggregationMinutes = 15;

		private const byte CurrentVersionValue = 1;

		/// <summary>
		/// Single-letter keys for node ID, monitor-set ID and the bucket map; the same letters
		/// appear as literals in the JSON methods and the monitor link.
		/// </summary>
		private const string JsonKeyMonitorSetId = "m";

		private const string JsonKeyNodeId = "n";

		private const string JsonKeyUniqueTests = "u";

		private List<UniqueTestsPerMinute> _listUniqueTestsPerMinute;

		/// <summary>
		/// Orders entries by minute alone. It is the comparer behind every BinarySearch on the
		/// list, which relies on Add keeping the list sorted by minute with one entry per minute.
		/// </summary>
		private static readonly IComparer<UniqueTestsPerMinute> DateTimeComparerAtOrAfter = Comparer<UniqueTestsPerMinute>.Create((UniqueTestsPerMinute x, UniqueTestsPerMinute y) => x.TimestampMinute.CompareTo(y.TimestampMinute));

		/// <summary>
		/// Zero when the list is null. The lock is reentrant, so methods already holding
		/// _lockObject can call it.
		/// </summary>
		public int CountListUniqueTestsPerMinute
		{
			get
			{
				lock (_lockObject)
				{
					return _listUniqueTestsPerMinute?.Count ?? 0;
				}
			}
		}

		/// <summary>
		/// Returns the list instance itself, not a copy; the lock covers only reading or swapping
		/// the reference.
		/// </summary>
		[AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
		public List<UniqueTestsPerMinute> ListUniqueTestsPerMinute
		{
			get
			{
				lock (_lockObject)
				{
					return _listUniqueTestsPerMinute;
				}
			}
			set
			{
				lock (_lockObject)
				{
					_listUniqueTestsPerMinute = value;
				}
			}
		}

		[AutoMember]
		public int MonitorSetId { get; set; }

		[AutoMember]
		public int NodeId { get; set; }

		/// <summary>
		/// Reusable probe item: BinarySearch needs an element of the list's type, so its
		/// TimestampMinute is set to the searched minute before each search.
		/// </summary>
		private UniqueTestsPerMinute UniqueTestsPerMinuteForBinarySearch { get; set; }

		/// <summary>
		/// Filled only by the JSON Read, mapping each bucket start to its unique-test count; null
		/// when no buckets were parsed. Add and the binary formats don't touch it.
		/// </summary>
		public Dictionary<DateTime, int> DictionaryTimestampToUniqueTests { get; private set; }

		public override byte CurrentVersion => 1;

		/// <summary>
		/// Tuple of node ID and monitor-set ID, matching the CompareTo order.
		/// </summary>
		public object Key => GetKey(NodeId, MonitorSetId);

		private object _lockObject = new object();

		public SyntheticNodeMonitorSetStatsData()
		{
		}

		public SyntheticNodeMonitorSetStatsData(int nodeId, int monitorSetId)
		{
			NodeId = nodeId;
			MonitorSetId = monitorSetId;
		}

		public static (int nodeId, int monitorSetId) GetKey(int nodeId, int monitorSetId)
		{
			return (nodeId: nodeId, monitorSetId: monitorSetId);
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, 1, "SyntheticNodeMonitorSetStatsData.Version");
		}

		public bool Equals(SyntheticNodeMonitorSetStatsData other)
		{
			return ObjectUtility.AutoMemberEquals(this, other);
		}

		public int CompareTo(object other)
		{
			// Anything that isn't this type sorts first, with -1.
			if (!(other is SyntheticNodeMonitorSetStatsData other2))
			{
				return -1;
			}
			return CompareTo(other2);
		}

		public int CompareTo(SyntheticNodeMonitorSetStatsData other)
		{
			int comparison = NodeId.CompareTo(other.NodeId);
			if (comparison == 0)
			{
				comparison = MonitorSetId.CompareTo(other.MonitorSetId);
			}
			return comparison;
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter htmlWriter = new HtmlWriter();
			htmlWriter.TableKeyValueRecord("Node-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, NodeId));
			htmlWriter.TableKeyValueRecord("Monitor-Set-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticMonitorSetJob.Instance, MonitorSetId));
			lock (_lockObject)
			{
				// Counted under the lock already held, so the shown count and the rendered rows
				// come from the same list state.
				int countListUniqueTestsPerMinute = CountListUniqueTestsPerMinute;
				htmlWriter.Tr().Td($"List-Unique-Tests<br/>per-Minute ({countListUniqueTestsPerMinute})").Td();
				if (0 < countListUniqueTestsPerMinute)
				{
					htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listUniqueTestsPerMinute));
				}
				else
				{
					htmlWriter.Space();
				}
			}
			htmlWriter.TdEnd().TrEnd();
			return htmlWriter.ToString();
		}

		public string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			HtmlWriter htmlWriter = new HtmlWriter();
			htmlWriter.Table().Tr().Th("Node-ID")
				.Th("Monitor-Set-ID")
				.Th("Count<br/>List-Unique-Tests<br/>per-Minute")
				.TrEnd();
			return htmlWriter.ToString();
		}

		public string GetMonitorContentPivoted(MonitorFormat format)
		{
			HtmlWriter htmlWriter = new HtmlWriter();
			// The monitor-set link carries a query of the form n=<node>|m=<set>, using the same
			// letters as the JSON keys.
			htmlWriter.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, NodeId)).Td(MonitorQuerySingleton.GetMonitorAnchor(SyntheticNodeMonitorSetStatsCacheJob.Instance, $"{"n"}={NodeId}|{"m"}={MonitorSetId}", MonitorSetId))
				.Td(CountListUniqueTestsPerMinute, "right")
				.TrEnd();
			return htmlWriter.ToString();
		}

		/// <summary>
		/// Field order here is the contract with Read: base data, NodeId, MonitorSetId, the
		/// per-minute list, then an end-of-record marker.
		/// </summary>
		public override void Write(BinaryWriter w)
		{
			base.Write(w);
			w.Write(NodeId);
			w.Write(MonitorSetId);
			lock (_lockObject)
			{
				BinaryFileUtility.WriteList4(w, _listUniqueTestsPerMinute);
			}
			BinaryFileUtility.WriteEndOfRecord(w);
		}

		public bool Write(out JsonObject w, DateTime timestampMinuteStart, DateTime timestampMinuteEnd)
		{
			w = null;
			Dictionary<string, JsonObject> bucketCounts = null;
			// Steps in 15-minute buckets from the start; each bucket counts distinct tests in [t,
			// t+15), so the last bucket can reach past timestampMinuteEnd. Example: start 10:00
			// and end 10:20 give buckets 10:00 and 10:15, the second covering 10:15 to 10:30.
			for (DateTime dateTime = timestampMinuteStart; dateTime < timestampMinuteEnd; dateTime = dateTime.AddMinutes(15.0))
			{
				int uniqueTestsSinceTimestampMinute = GetUniqueTestsSinceTimestampMinute(dateTime, dateTime.AddMinutes(15.0));
				// Empty buckets are left out, and the dictionary is made only on the first
				// non-empty one.
				if (0 < uniqueTestsSinceTimestampMinute)
				{
					if (bucketCounts == null)
					{
						bucketCounts = new Dictionary<string, JsonObject>();
					}
					bucketCounts[DateTimeUtility.GetString(dateTime, DateTimeUtility.Format.YearMonthDayTHourMinuteZ)] = new JsonObject(uniqueTestsSinceTimestampMinute);
				}
			}
			// With no non-empty bucket, w stays null and false is returned.
			if (0 < bucketCounts?.Count)
			{
				Dictionary<string, JsonObject> statsObject = new Dictionary<string, JsonObject>();
				statsObject["n"] = new JsonObject(NodeId);
				statsObject["m"] = new JsonObject(MonitorSetId);
				statsObject["u"] = new JsonObject(bucketCounts);
				w = new JsonObject(statsObject);
			}
			return w != null;
		}

		public override void Read(BinaryReader r)
		{
			base.Read(r);
			NodeId = r.ReadInt32();
			MonitorSetId = r.ReadInt32();
			lock (_lockObject)
			{
				BinaryFileUtility.ReadList4(r, ref _listUniqueTestsPerMinute);
			}
			BinaryFileUtility.ReadEndOfRecord(r);
		}

		public bool Read(JsonObject json, bool doClear = false)
		{
			// Without doClear, only the parsed dictionary is reset; the per-minute list keeps its
			// entries, and the IDs keep their values unless the JSON is a dictionary.
			if (doClear)
			{
				Clear();
			}
			else
			{
				DictionaryTimestampToUniqueTests = null;
			}
			if (json?.IsDictionary == true)
			{
				IDictionary<string, JsonObject> dictionaryObject = json.DictionaryObject;
				JsonDeserializer jsonDeserializer = new JsonDeserializer(dictionaryObject);
				NodeId = jsonDeserializer.GetInt("n");
				MonitorSetId = jsonDeserializer.GetInt("m");
				// The json parameter is reused for the bucket map. Each key is parsed as a UTC
				// timestamp string and each value cast to int; a missing or empty map leaves the
				// dictionary null and makes the method return false.
				if (dictionaryObject.TryGetValue("u", out json) && json.IsDictionary)
				{
					IDictionary<string, JsonObject> dictionaryObject2 = json.DictionaryObject;
					int count = dictionaryObject2.Count;
					if (0 < count)
					{
						DictionaryTimestampToUniqueTests = new Dictionary<DateTime, int>(count);
						foreach (KeyValuePair<string, JsonObject> item in dictionaryObject2)
						{
							DateTime key = DateTimeUtility.ConvertStringToDateTimeUtc(item.Key);
							DictionaryTimestampToUniqueTests[key] = (int)item.Value.IntegerObject;
						}
					}
				}
			}
			return DictionaryTimestampToUniqueTests != null;
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			AutoRandomizeUtility.Randomize(this, parameters);
		}

		/// <summary>
		/// Counts distinct test IDs in entries whose minute is at or after the start and before the
		/// end. Example: entries at 10:00, 10:05 and 10:15 with start 10:00 and end 10:15 give
		/// first index 0 and last index 1, so the 10:15 entry is left out.
		/// </summary>
		public int GetUniqueTestsSinceTimestampMinute(DateTime timestampMinuteStart, DateTime timestampMinuteEnd)
		{
			int uniqueTestCount = 0;
			lock (_lockObject)
			{
				int countListUniqueTestsPerMinute = CountListUniqueTestsPerMinute;
				if (0 < countListUniqueTestsPerMinute)
				{
					// If every entry is before the start, this index equals the list count, and
					// the next search, starting there, returns -1, so nothing is counted.
					int mostRecentIntervalAtOrAfterTimestampMinuteNew = GetMostRecentIntervalAtOrAfterTimestampMinuteNew(timestampMinuteStart);
					if (0 <= mostRecentIntervalAtOrAfterTimestampMinuteNew)
					{
						// The end search starts at the first index found, so an end at or before
						// the start yields an index below it and a count of zero.
						int mostRecentIntervalBeforeTimestampMinuteNew = GetMostRecentIntervalBeforeTimestampMinuteNew(timestampMinuteEnd, mostRecentIntervalAtOrAfterTimestampMinuteNew);
						if (mostRecentIntervalBeforeTimestampMinuteNew >= mostRecentIntervalAtOrAfterTimestampMinuteNew)
						{
							HashSet<long> hashSet = new HashSet<long>();
							for (int i = mostRecentIntervalAtOrAfterTimestampMinuteNew; i <= mostRecentIntervalBeforeTimestampMinuteNew; i++)
							{
								_listUniqueTestsPerMinute[i].Aggregate(hashSet);
							}
							uniqueTestCount = hashSet.Count;
						}
					}
				}
			}
			return uniqueTestCount;
		}

		public bool Add(DateTime timestamp, long testId)
		{
			// Entries are keyed by minute, so all timestamps within one minute share one set.
			DateTime dateTime = DateTimeUtility.TruncateToMinute(timestamp);
			UniqueTestsPerMinute uniqueTestsPerMinute = null;
			lock (_lockObject)
			{
				int? indexInsert = null;
				int countListUniqueTestsPerMinute = CountListUniqueTestsPerMinute;
				if (0 < countListUniqueTestsPerMinute)
				{
					UniqueTestsPerMinute uniqueTestsPerMinuteLast = _listUniqueTestsPerMinute[countListUniqueTestsPerMinute - 1];
					// DateTime.CompareTo returns -1, 0 or 1. A result of 0 reuses the last entry,
					// 1 means the minute is older than the last and needs a search, and -1 falls
					// through to appending at the end.
					int compareLast = uniqueTestsPerMinuteLast.TimestampMinute.CompareTo(dateTime);
					if (compareLast == 0)
					{
						uniqueTestsPerMinute = uniqueTestsPerMinuteLast;
					}
					else if (compareLast == 1)
					{
						// The last entry before the minute, plus one, is the first entry at or
						// after it. Because the last entry is later, that index stays inside the
						// list. Example: entries 10:00 and 10:05, adding 10:03, give index 0 + 1 =
						// 1; 10:05 differs, so the new entry is inserted at 1.
						int indexNext = GetMostRecentIntervalBeforeTimestampMinuteNew(dateTime);
						if (++indexNext < countListUniqueTestsPerMinute)
						{
							UniqueTestsPerMinute uniqueTestsPerMinuteNext = _listUniqueTestsPerMinute[indexNext];
							if (uniqueTestsPerMinuteNext.TimestampMinute == dateTime)
							{
								uniqueTestsPerMinute = uniqueTestsPerMinuteNext;
							}
							else
							{
								indexInsert = indexNext;
							}
						}
					}
				}
				else
				{
					// A null or empty list is replaced with a new one before the first entry is
					// appended.
					_listUniqueTestsPerMinute = new List<UniqueTestsPerMinute>();
				}
				if (uniqueTestsPerMinute == null)
				{
					uniqueTestsPerMinute = new UniqueTestsPerMinute(dateTime);
					if (!indexInsert.HasValue)
					{
						_listUniqueTestsPerMinute.Add(uniqueTestsPerMinute);
					}
					else
					{
						_listUniqueTestsPerMinute.Insert(indexInsert.Value, uniqueTestsPerMinute);
					}
				}
				// Returns whether the test ID was new for that minute.
				return uniqueTestsPerMinute.Add(testId);
			}
		}

		/// <summary>
		/// Removes every entry older than the cutoff minute and returns how many went. Example:
		/// entries 10:00, 10:01 and 10:05 with cutoff 10:02 give last-before index 1, so two are
		/// removed; a null or empty list gives -1 + 1 = 0.
		/// </summary>
		public int CleanOldest(DateTime timestampMinuteOldestToKeep)
		{
			int removedCount = 0;
			lock (_lockObject)
			{
				removedCount = GetMostRecentIntervalBeforeTimestampMinuteNew(timestampMinuteOldestToKeep) + 1;
				if (removedCount > 0)
				{
					_listUniqueTestsPerMinute.RemoveRange(0, removedCount);
				}
			}
			return removedCount;
		}

		/// <summary>
		/// Keeps the list instance but empties it.
		/// </summary>
		public void Clear()
		{
			MonitorSetId = 0;
			NodeId = 0;
			DictionaryTimestampToUniqueTests = null;
			lock (_lockObject)
			{
				_listUniqueTestsPerMinute?.Clear();
			}
		}

		private int GetMostRecentIntervalAtOrAfterTimestampMinuteNew(DateTime timestamp)
		{
			return GetMostRecentIntervalAroundTimestampMinute(timestamp);
		}

		private int GetMostRecentIntervalBeforeTimestampMinuteNew(DateTime timestamp, int indexStartOverride = 0)
		{
			return GetMostRecentIntervalAroundTimestampMinute(timestamp, indexStartOverride, isBeforeCheck: true);
		}

		/// <summary>
		/// Binary search over the list from indexStartOverride. An exact hit returns its index, or
		/// the one before it with isBeforeCheck; a miss complements BinarySearch's negative result
		/// to the first later entry, minus one for the before check. The plain call gives the first
		/// entry at or after the timestamp (the list count if none), the before call the last entry
		/// strictly before it (indexStartOverride - 1 if none), and an empty range gives -1.
		/// </summary>
		private int GetMostRecentIntervalAroundTimestampMinute(DateTime timestamp, int indexStartOverride = 0, bool isBeforeCheck = false)
		{
			int searchIndex = 0;
			int countListUniqueTestsPerMinute = 0;
			if (UniqueTestsPerMinuteForBinarySearch == null)
			{
				UniqueTestsPerMinuteForBinarySearch = new UniqueTestsPerMinute();
			}
			lock (_lockObject)
			{
				countListUniqueTestsPerMinute = CountListUniqueTestsPerMinute;
				if (countListUniqueTestsPerMinute <= indexStartOverride)
				{
					return -1;
				}
				UniqueTestsPerMinuteForBinarySearch.TimestampMinute = timestamp;
				searchIndex = _listUniqueTestsPerMinute.BinarySearch(indexStartOverride, countListUniqueTestsPerMinute - indexStartOverride, UniqueTestsPerMinuteForBinarySearch, DateTimeComparerAtOrAfter);
			}
			if (searchIndex == countListUniqueTestsPerMinute)
			{
				return -1;
			}
			if (0 <= searchIndex)
			{
				if (isBeforeCheck)
				{
					searchIndex--;
				}
				return searchIndex;
			}
			searchIndex = ~searchIndex;
			if (isBeforeCheck)
			{
				searchIndex--;
			}
			return searchIndex;
		}
	}
}
