/*
 * Collects slippage counts for one time interval, one item per combination of group number and
 * synthetic location id, keyed by the numeric key the item class derives from those two values.
 * AddSlippage creates items on demand and increments them, and Aggregate merges another stats
 * object into this one. The object round-trips through binary and JSON. It renders monitor output
 * either as comma-separated text or as HTML, with summary totals from GetTotalSlippageStats.
 * GetMonitorContentForAlerts builds an HTML alert body from the items with request or response
 * slippage, looking up names, tests and divisions through feeder singletons. Both rendering paths
 * write synthetic location names back onto the stored items.
 */
using MivoRia.Common.Core.Dimension;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using static MivoRia.Common.Core.Monitor.MonitorQuerySingleton;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// Response queue has slippage more than X within T-Interval, it is a NOTIFY
    /// Response queue has slippage more than Y% within T-Interval, it is a NOTIFY
    /// 
    /// Count Slippage: Count of Test-Id which are not processed when Slippage Notification runs.
    /// Percentage Slippage: Percentage = Count Slippage / Capacity of Queue during T-Interval
    /// </summary>
    [Serializable]
    public class TestQueueSlippageNotificationJobStats : BaseVersionedData, ICloneable, IComparable<TestQueueSlippageNotificationJobStats>, IEquatable<TestQueueSlippageNotificationJobStats>, IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// Returned by CurrentVersion and passed to RandomizeUtility when selecting version
        /// parameters.
        /// </summary>
        public const Byte CurrentVersionValue = 1;
        public const string ClassName = "TestQueueSlippageNotificationJobStats";

        /// <summary>
        /// Each key is the class name plus a member suffix, e.g.
        /// "TestQueueSlippageNotificationJobStats.CountItems", and is the key carried by the
        /// matching RandomizeParameter below.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCountItemsKey = ClassName + ".CountItems";
        public const string RandomizeTimeIntervalUtcKey = ClassName + ".TimeIntervalUtc";
        /// <summary>
        /// The version parameter allows only the value 1; the item count and time parameters both
        /// use the bounds 1 and 100.
        /// </summary>
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { 1 });
        static readonly RandomizeParameter RandomizeCountItems = new RandomizeParameter(RandomizeCountItemsKey, 1, 100);
        static readonly RandomizeParameter RandomizeTimeIntervalUtc = new RandomizeParameter(RandomizeTimeIntervalUtcKey, 1, 100);

        /// <summary>
        /// Minimum initial capacity for the item dictionary, also used as the size hint for binary
        /// reads and for the alert working collections.
        /// </summary>
        private const int DefaultDictionarySize = 101;

        /// <summary>
        /// The JSON object holds the item array under "i" and the timestamp under "t"; item keys
        /// are not written, because Read recovers them from each item's KeyNumeric.
        /// </summary>
        internal const string JsonKeyItems = "i";
        private const string JsonKeyTimeIntervalUtc = "t";

        #region DataMember
        /// <summary>
        /// The only field CompareTo looks at.
        /// </summary>
        private DateTime _timeIntervalUtc;
        /// <summary>
        /// Keyed by the item's numeric key; AddSlippage, JSON Read and Aggregate all keep that key
        /// consistent with the item it maps to.
        /// </summary>
        private Dictionary<int, TestQueueSlippageNotificationJobStatsItem> _dictionaryItems;
        #endregion

        #region Property
        public int CountItems { get { return _dictionaryItems.Count; } }
        /// <summary>
        /// Returns the live dictionary itself, so changes made through it alter this object's
        /// totals, output and serialization.
        /// </summary>
        public IDictionary<int, TestQueueSlippageNotificationJobStatsItem> DictionaryItems
        {
            get
            {
                return _dictionaryItems;
            }
        }
        public DateTime TimeIntervalUtc { get { return _timeIntervalUtc; } set { _timeIntervalUtc = value; } }
        public override Byte CurrentVersion { get { return CurrentVersionValue; } }
        #endregion
        #region Constructor

        /// <summary>
        /// DateTime.MinValue is also the value Clear resets the interval to.
        /// </summary>
        public TestQueueSlippageNotificationJobStats() : this(DateTime.MinValue) { }

        /// <summary>
        /// Capacity is raised to at least 101, e.g. capacity 0 gives 101 and 500 gives 500.
        /// </summary>
        public TestQueueSlippageNotificationJobStats(DateTime timeIntervalUtc, int capacity = 0)
        {
            _timeIntervalUtc = timeIntervalUtc;
            _dictionaryItems = new Dictionary<int, TestQueueSlippageNotificationJobStatsItem>(Math.Max(capacity, DefaultDictionarySize));
        }
        /// <summary>
        /// Builds a new item for each entry through the item copy constructor, forwarding
        /// includeSlippageResponseTestIds. Capacity is at least 17, e.g. a source with 40 items
        /// gives 41.
        /// </summary>
        public TestQueueSlippageNotificationJobStats(TestQueueSlippageNotificationJobStats copyFrom, bool includeSlippageResponseTestIds = true) : base(copyFrom)
        {
            _timeIntervalUtc = copyFrom._timeIntervalUtc;
            _dictionaryItems = new Dictionary<int, TestQueueSlippageNotificationJobStatsItem>(Math.Max(17, 1 + copyFrom.CountItems));
            foreach (var i in copyFrom._dictionaryItems)
            {
                _dictionaryItems.Add(i.Key, new TestQueueSlippageNotificationJobStatsItem(i.Value, includeSlippageResponseTestIds));
            }
        }
        #endregion

        #region Function
        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Writes one CSV line with the value quoted and grouped in the invariant culture, e.g. key
        /// "Total-OK" and 12345 give Total-OK,"12,345" followed by CRLF.
        /// </summary>
        private static void AppendKeyValueInteger(StringBuilder s, String key, int value) { s.AppendFormat(CultureInfo.InvariantCulture, "{0},\"{1:n0}\"\r\n", key, value); }

        #region Copy, Clone, Comparison
        /// <summary>
        /// Uses the copy constructor with its default of including response test ids.
        /// </summary>
        public object Clone() { return new TestQueueSlippageNotificationJobStats(this); }
        /// <summary>
        /// Orders only by time interval, so two stats with the same interval compare as 0 even when
        /// their items differ.
        /// </summary>
        public int CompareTo(TestQueueSlippageNotificationJobStats other)
        {
            return _timeIntervalUtc.CompareTo(other._timeIntervalUtc);
        }
        #endregion

        #region BinaryIO
        /// <summary>
        /// The field order here must match Read: base data, interval, dictionary, then the
        /// end-of-record marker.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteDateTime(writer, _timeIntervalUtc);
            BinaryFileUtility.WriteDictionary2(writer, _dictionaryItems);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }


        #endregion

        #region JsonIO
        /// <summary>
        /// Without a filter, every item is written.
        /// </summary>
        public void Write(out JsonObject writer) => Write(out writer, null);
        /// <summary>
        /// Writes the timestamp and an array of items converted to JSON. When a filter is given, it
        /// decides per item whether that item is written.
        /// </summary>
        public void Write(out JsonObject writer, Func<TestQueueSlippageNotificationJobStatsItem, bool> doCustomFilter)
        {
            var jsonData = new Dictionary<String, JsonObject>(5);

            jsonData[JsonKeyTimeIntervalUtc] = new JsonObject(_timeIntervalUtc);

            int countItems = CountItems;
            var itemsList = new List<JsonObject>(Math.Max(1, countItems));
            jsonData[JsonKeyItems] = new JsonObject(itemsList);

            if (0 < countItems)
            {
                foreach (var item in _dictionaryItems.Values)
                {
                    // A null filter makes the condition fall back to true, so the item is
                    // included.
                    if (doCustomFilter?.Invoke(item) ?? true)
                        itemsList.Add(JsonObject.ConvertObjectToJsonObject(item));
                }
            }
            writer = new JsonObject(jsonData);
        }

        /// <summary>
        /// Reads in exactly the order Write produced; a mismatch in order would misread every later
        /// field.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadDateTime(reader, ref _timeIntervalUtc);
            BinaryFileUtility.ReadDictionary2(reader, ref _dictionaryItems, DefaultDictionarySize);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        /// <summary>
        /// Missing keys leave state untouched. Without "t" the interval keeps its value, and
        /// without an "i" array the existing dictionary stays. When "i" is present, the dictionary
        /// is replaced, not merged.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();
            var collection = reader.DictionaryObject;
            if (collection.TryGetValue(JsonKeyTimeIntervalUtc, out JsonObject value)) _timeIntervalUtc = value.DateTimeObject;

            if (collection.TryGetValue(JsonKeyItems, out value) && value.IsArray)
            {
                var items = value.ArrayObject;
                int countItems = items.Count;
                // Capacity 1 + 2n, e.g. 10 items give 21.
                _dictionaryItems = new Dictionary<int, TestQueueSlippageNotificationJobStatsItem>(1 + 2 * countItems);
                TestQueueSlippageNotificationJobStatsItem tqssni;
                for (int i = 0; i < countItems; ++i)
                {
                    tqssni = new TestQueueSlippageNotificationJobStatsItem();
                    tqssni.Read(items[i]);
                    // Uses the indexer, so two array entries with the same key leave only the
                    // later one.
                    _dictionaryItems[tqssni.KeyNumeric] = tqssni;
                }
            }
        }
        #endregion


        #region Monitor
        /// <summary>
        /// The Excel header is the single line "Key,Value". The HTML header opens a table that the
        /// summary rows in GetMonitorContent continue and close with TableEnd.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            if (format == MonitorFormat.Excel)
                return "Key,Value" + Environment.NewLine;
            else
            {
                var html = new HtmlWriter();
                html.Table().TableKeyValueHeader();
                return html.ToString();
            }
        }
        /// <summary>
        /// Default view: every item, no test ids, no node or monitor-set filter.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            return GetMonitorContent(format, false, false, null, null, out bool hasItems);
        }
        /// <summary>
        /// Filters items, sorts them and emits summary rows followed by one row per item. In
        /// single-table mode the summary and the per-item header and footer are left out, and each
        /// row carries this interval's timestamp instead.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format, bool onlyDisplayItemsWithRequestOrResponseSlippage, bool showTestIds, short? nodeId, byte? monitorSetId, out bool hasItems, bool showItems = true, bool isSingleTable = false, Func<TestQueueSlippageNotificationJobStatsItem, bool> doCustomFilter = null)
        {
            List<TestQueueSlippageNotificationJobStatsItem> list = new List<TestQueueSlippageNotificationJobStatsItem>(1 + CountItems);
            // The thresholds of 1 and the returned count are not used here; only the totals are.
            // The totals cover every item, including those the filters below drop.
            GetTotalSlippageStats(1, 1, out int countSlippageRequest, out int countSlippageResponse, out int countSlippageRetried, out int countSlippageRecovered, out int countOK);
            {
                TestQueueSlippageNotificationJobStatsItem item;
                var theFeeder = FeederSyntheticLocationJob.Instance;
                FeederSyntheticLocation syntheticLocation;
                foreach (var pair in _dictionaryItems)
                {
                    item = pair.Value;
                    // nodeId is matched against SyntheticLocationId and monitorSetId against
                    // GroupNumber; a custom filter that returns false also drops the item.
                    if ((nodeId.HasValue && item.SyntheticLocationId != nodeId.Value) || (monitorSetId.HasValue && item.GroupNumber != monitorSetId.Value) || (doCustomFilter != null && doCustomFilter(item) == false)) continue;
                    // Name lookup happens only when the feeder exists and the name is still null.
                    // A failed lookup leaves it null, so it is tried again on the next call.
                    // Because it runs before the slippage test, items left out of the list still
                    // get names.
                    if (theFeeder != null && item.SyntheticLocationName == null)
                    {
                        syntheticLocation = theFeeder[item.SyntheticLocationId];
                        if (syntheticLocation != null) item.SyntheticLocationName = syntheticLocation.Name;
                    }
                    if (!onlyDisplayItemsWithRequestOrResponseSlippage || item.HasSlippageRequestOrResponse)
                        list.Add(item);
                }
            }
            int countItems = list.Count;
            int count = 0;

            // Reflects the filtered list, even when showItems is false and no rows are written.
            hasItems = 0 < countItems;

            // Sorting uses the item type's own comparison.
            if (1 < countItems) list.Sort();

            string str;
            if (format == MonitorFormat.Excel)
            {
                StringBuilder writer = new StringBuilder(64 * 1024);
                if (!isSingleTable)
                {
                    writer.AppendFormat(CultureInfo.InvariantCulture, "Time-Interval,\"{0}\"\r\n", Logger.GetUtcPlusLocalTimestampString(_timeIntervalUtc));
                    AppendKeyValueInteger(writer, "Total-Request-Slippage", countSlippageRequest);
                    AppendKeyValueInteger(writer, "Total-Response-Slippage", countSlippageResponse);
                    AppendKeyValueInteger(writer, "Total-Retried-Slippage", countSlippageRetried);
                    AppendKeyValueInteger(writer, "Total-Recovered-Slippage", countSlippageRecovered);
                    AppendKeyValueInteger(writer, "Total-OK", countOK);
                }

                if (showItems && 0 < countItems)
                {
                    writer.Append("\r\n");
                    foreach (var item in list)
                    {
                        // The item header goes before the first row, and the footer after the
                        // last. The count++ inside the footer test advances the counter: with 3
                        // items the header is written at count 0 and the footer when count is 2
                        // before the increment.
                        if (!isSingleTable && count == 0) writer.Append(item.GetMonitorHeader(format, showTestIds, false));
                        // The third argument is true when the list is not limited to slippage
                        // items. The timestamp argument is the interval in single-table mode and
                        // null otherwise.
                        writer.Append(item.GetMonitorContent(format, showTestIds, !onlyDisplayItemsWithRequestOrResponseSlippage, isSingleTable ? (DateTime?)_timeIntervalUtc : default));
                        if (!isSingleTable && (countItems - 1) == count++) writer.Append(item.GetMonitorFooter(format));
                    }
                }
                str = writer.ToString();
            }
            else
            {
                HtmlWriter html = new HtmlWriter();
                // These rows continue the key/value table from GetMonitorHeader, and TableEnd
                // closes it before any item rows.
                if (!isSingleTable)
                {
                    html.TableKeyValueRecord("Time-Interval", Logger.GetUtcPlusLocalTimestampString(_timeIntervalUtc));
                    html.TableKeyValueRecord("Total-Request-Slippage", countSlippageRequest.ToString("n0", CultureInfo.InvariantCulture));
                    html.TableKeyValueRecord("Total-Response-Slippage", countSlippageResponse.ToString("n0", CultureInfo.InvariantCulture));
                    html.TableKeyValueRecord("Total-Retried-Slippage", countSlippageRetried.ToString("n0", CultureInfo.InvariantCulture));
                    html.TableKeyValueRecord("Total-Recovered-Slippage", countSlippageRecovered.ToString("n0", CultureInfo.InvariantCulture));
                    html.TableKeyValueRecord("Total-OK", countOK.ToString("n0", CultureInfo.InvariantCulture));
                    html.TableEnd();
                }
                if (showItems && 0 < countItems)
                {
                    // A horizontal rule separates the summary table from the item table.
                    if (!isSingleTable) html.Hr();
                    foreach (var item in list)
                    {
                        if (!isSingleTable && count == 0) html.Append(item.GetMonitorHeader(format, showTestIds, false));
                        html.Append(item.GetMonitorContent(format, showTestIds, !onlyDisplayItemsWithRequestOrResponseSlippage, isSingleTable ? (DateTime?)_timeIntervalUtc : default));
                        if (!isSingleTable && (countItems - 1) == count++) html.Append(item.GetMonitorFooter(format));
                    }
                }
                str = html.ToString();
            }
            return str.ToString();
        }

        /// <summary>
        /// One row of an alert test table. Count is the number of processed items whose
        /// response-slippage test ids included this test, and it starts at 1 on creation.
        /// </summary>
        internal class TestSlippageData : IComparable<TestSlippageData>, IMonitorHeaderContentFooter
        {
            public long Id { get; set; }
            public long ClientId { get; set; }
            public int Count { get; set; }
            public AvailableMonitorType MonitorType { get; set; }
            public TestSlippageData(long id, AvailableMonitorType monitorType)
            {
                Id = id;
                MonitorType = monitorType;
                Count = 1;
            }
            /// <summary>
            /// Sorts by Count descending, then Id ascending. E.g. (id 5, count 2), (id 3, count 2),
            /// (id 9, count 4) sort as 9, 3, 5.
            /// </summary>
            public int CompareTo(TestSlippageData other)
            {
                int res = other.Count.CompareTo(Count);
                if (res == 0) res = Id.CompareTo(other.Id);
                return res;
            }
            /// <summary>
            /// The format argument is ignored by all three members, which always produce HTML.
            /// </summary>
            public string GetMonitorHeader(MonitorFormat format)
            {
                HtmlWriter writer = new HtmlWriter();
                writer.Table().Tr().Th("Test-ID").Th("Monitor-Type").Th("Client-ID").Th("Nodes-Impacted").TrEnd();
                return writer.ToString();
            }
            public string GetMonitorContent(MonitorFormat format)
            {
                HtmlWriter writer = new HtmlWriter();
                writer.Tr().Td(Id).Td(MonitorType).Td(ClientId).Td(Count, "right").TrEnd();
                return writer.ToString();
            }
            public string GetMonitorFooter(MonitorFormat format)
            {
                return HtmlUtility.TableEnd();
            }
        }

        /// <summary>
        /// Returns null when no item has request or response slippage. Otherwise it returns a full
        /// HTML body with the interval, the unresponsive nodes and up to two test tables.
        /// </summary>
        public string GetMonitorContentForAlerts()
        {
            string result = null;
            List<TestQueueSlippageNotificationJobStatsItem> list = new List<TestQueueSlippageNotificationJobStatsItem>(1 + CountItems);
            {
                TestQueueSlippageNotificationJobStatsItem item;
                var theNodeFeeder = FeederSyntheticLocationJob.Instance;
                FeederSyntheticLocation syntheticLocation;
                foreach (var pair in _dictionaryItems)
                {
                    item = pair.Value;
                    // The same lazy name fill as in GetMonitorContent, again writing onto the
                    // stored item.
                    if (theNodeFeeder != null && item.SyntheticLocationName == null)
                    {
                        syntheticLocation = theNodeFeeder[item.SyntheticLocationId];
                        if (syntheticLocation != null) item.SyntheticLocationName = syntheticLocation.Name;
                    }
                    if (item.HasSlippageRequestOrResponse)
                        list.Add(item);
                }
                // The list is sorted here even when it is empty or has one element.
                list.Sort();
            }
            var theTestFeeder = FeederTestJob<ScheduleServerFeederTest>.Instance;
            ScheduleServerFeederTest feederTest;
            var theDivisionFeeder = FeederDivisionJob.Instance;
            FeederDivision feederDivision;
            int countItems = list.Count;
            if (0 < countItems)
            {
                HtmlWriter html = new HtmlWriter();

                // Maps each synthetic location with request slippage to whether any of its items
                // reported OK counts. Only the first item seen per location goes into the display
                // list.
                Dictionary<short, bool> SyntheticLocationIdHasCountOk = new Dictionary<short, bool>(DefaultDictionarySize);
                bool dummy;
                List<TestQueueSlippageNotificationJobStatsItem> SyntheticLocationsWithRequestSlippages = new List<TestQueueSlippageNotificationJobStatsItem>(DefaultDictionarySize);
                List<TestSlippageData> topUnrespondedTests = new List<TestSlippageData>(10);
                var TestIdsResponseSlippages = new SortedDictionary<long, TestSlippageData>();
                var topTestHttpIdsResponseSlippages = new SortedDictionary<long, TestSlippageData>();
                IDictionary<long, TestSlippageData> dictionaryTest;
                TestSlippageData testData;
                long testId;
                short syntheticLocationId;
                IDictionary<long, bool> dictionaryResponseSlippageTestIds;

                foreach (var itemSlippage in list)
                {
                    // E.g. location 7 appears first in group 0 without OK counts and then in group
                    // 2 with them. The entry is recorded as false, then set to true, so the node
                    // is shown as PARTIAL.
                    if (0 < itemSlippage.CountSlippageRequest)
                    {
                        syntheticLocationId = itemSlippage.SyntheticLocationId;
                        if (!SyntheticLocationIdHasCountOk.TryGetValue(syntheticLocationId, out dummy))
                        {
                            SyntheticLocationIdHasCountOk.Add(syntheticLocationId, itemSlippage.HasCountOK);
                            SyntheticLocationsWithRequestSlippages.Add(itemSlippage);
                        }
                        else if (!dummy && itemSlippage.HasCountOK)
                        {
                            SyntheticLocationIdHasCountOk[syntheticLocationId] = true;
                        }
                    }
                    // Group 0 items feed the browser-monitor table, and every other group feeds
                    // the non-browser table.
                    if (0 < itemSlippage.CountSlippageResponseTestIds)
                    {
                        dictionaryTest = (itemSlippage.GroupNumber == 0) ?
                            TestIdsResponseSlippages : topTestHttpIdsResponseSlippages;
                        // Each table is capped at ten tests. An item is skipped entirely once its
                        // table is full, and the loop breaks when the tenth test is added. Counts
                        // of already listed tests therefore come only from items processed before
                        // that point.
                        if (dictionaryTest.Count < 10)
                        {
                            dictionaryResponseSlippageTestIds = itemSlippage.DictionaryResponseSlippageTestIds;
                            foreach (var pairTest in dictionaryResponseSlippageTestIds)
                            {
                                testId = pairTest.Key;
                                // A test the test feeder does not know is neither added nor
                                // counted.
                                if (!dictionaryTest.TryGetValue(testId, out testData))
                                {
                                    feederTest = theTestFeeder[testId];
                                    if (feederTest != null)
                                    {
                                        testData = new TestSlippageData(testId, SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(feederTest.MonitorTypeBitFlags));
                                        feederDivision = theDivisionFeeder[feederTest.DivisionId];
                                        // ClientId stays 0 unless the division is found and is a
                                        // parent client.
                                        if (feederDivision != null && feederDivision.IsParentClient) testData.ClientId = feederDivision.ObjectId;
                                        dictionaryTest.Add(testId, testData);
                                        if (dictionaryTest.Count >= 10)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    testData.Count++;
                                }
                            }
                        }
                    }
                }

                // Sections follow the interval heading and are written only when they have
                // entries.
                html.HtmlBody();
                html.Bold("Time-Interval").Br().Append("\r\n")
                    .Append(Logger.GetUtcPlusLocalTimestampString(_timeIntervalUtc)).Br().Br().Append("\r\n");

                if (0 < SyntheticLocationsWithRequestSlippages.Count)
                {
                    //unreachable nodes
                    html.Bold("Unresponsive Nodes:").Br().Append("\r\n");
                    html.Table();
                    foreach (var item in SyntheticLocationsWithRequestSlippages)
                    {
                        // The lookup always succeeds, because every listed item's location was
                        // added to the map. True means some OK counts were seen, shown as PARTIAL;
                        // false means TOTAL.
                        SyntheticLocationIdHasCountOk.TryGetValue(item.SyntheticLocationId, out dummy);
                        html.Tr()
                            .Td(item.SyntheticLocationInfo).Td(dummy ? "PARTIAL" : "TOTAL")
                        .TrEnd();
                    }
                    html.TableEnd().Br().Append("\r\n");
                }
                if (0 < TestIdsResponseSlippages.Count)
                {
                    html.Bold("Unresponsive Browser-Monitor Tests:").Br().Append("\r\n");
                    // The same list is reused for both tables, so it is cleared first. Entries
                    // come out of the SortedDictionary in ascending id order and are then
                    // re-sorted by Count descending.
                    topUnrespondedTests.Clear();
                    foreach (var pair in TestIdsResponseSlippages)
                    {
                        topUnrespondedTests.Add(pair.Value);
                    }
                    topUnrespondedTests.Sort();
                    html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(MonitorFormat.Html, topUnrespondedTests));
                    html.Br().Append("\r\n");
                }
                if (0 < topTestHttpIdsResponseSlippages.Count)
                {
                    html.Bold("Unresponsive Non-Browser-Monitor Tests:").Br().Append("\r\n");
                    topUnrespondedTests.Clear();
                    foreach (var pair in topTestHttpIdsResponseSlippages)
                    {
                        topUnrespondedTests.Add(pair.Value);
                    }
                    topUnrespondedTests.Sort();
                    html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(MonitorFormat.Html, topUnrespondedTests));
                    html.Br().Append("\r\n");
                }
                html.BodyEndHtmlEnd();
                result = html.ToString();
            }

            return result;
        }


        /// <summary>
        /// Empty, because the HTML table opened by the header is already closed in the content.
        /// </summary>
        public override string GetMonitorFooter(MonitorFormat format) { return string.Empty; }
        #endregion


        #region Equals
        /// <summary>
        /// Requires matching base data, interval and item count, and then that every key here
        /// exists in the other object with an equal item. With equal counts and unique keys, this
        /// means the two item sets match exactly.
        /// </summary>
        public bool Equals(TestQueueSlippageNotificationJobStats other)
        {
            bool result = base.Equals(other) && _timeIntervalUtc.Equals(other._timeIntervalUtc) && CountItems.Equals(other.CountItems);
            int tempCount = CountItems;
            if (result && 0 < tempCount)
            {
                TestQueueSlippageNotificationJobStatsItem otherItem;
                foreach (var pair in _dictionaryItems)
                {
                    result = other._dictionaryItems.TryGetValue(pair.Key, out otherItem) && pair.Value.Equals(otherItem);
                    if (!result) break;
                }
            }
            return result;
        }
        #endregion
        #region Randomize
        /// <summary>
        /// Replaces version, interval and items with random values; the item count comes from the
        /// CountItems parameter.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _timeIntervalUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimeIntervalUtc);
            RandomizeUtility.RandomizeDictionary(ref _dictionaryItems, RandomizeUtility.RandomInt(parameters, RandomizeCountItems));
        }
        #endregion
        #endregion


        /// <summary>
        /// Sums every counter over all items. The return value counts items whose request plus
        /// response slippage reaches threshold and whose SlippagePercentage reaches
        /// thresholdPercentage. E.g. with 5 and 10, an item with 3 + 2 at 12% counts, and one with
        /// 4 total does not.
        /// </summary>
        public int GetTotalSlippageStats(int threshold, int thresholdPercentage, out int countSlippageRequest, out int countSlippageResponse, out int countSlippageRetried, out int countSlippageRecovered, out int countOK)
        {
            int countWithSlippage = 0;
            TestQueueSlippageNotificationJobStatsItem item;
            countSlippageRequest = 0;
            countSlippageResponse = 0;
            countSlippageRetried = 0;
            countSlippageRecovered = 0;
            countOK = 0;
            foreach (var pair in _dictionaryItems)
            {
                item = pair.Value;
                countSlippageRequest += item.CountSlippageRequest;
                countSlippageResponse += item.CountSlippageResponse;
                countSlippageRetried += item.CountSlippageRetried;
                countSlippageRecovered += item.CountSlippageRecovered;
                countOK += item.CountOK;
                if (threshold <= item.CountSlippageRequest + item.CountSlippageResponse && thresholdPercentage <= item.SlippagePercentage) countWithSlippage++;
            }
            return countWithSlippage;
        }
        /// <summary>
        /// Resets the interval and items only; the base data such as Version is kept.
        /// </summary>
        public void Clear()
        {
            _timeIntervalUtc = DateTime.MinValue;
            _dictionaryItems.Clear();
        }
        #region Functions

        /// <summary>
        /// Finds or creates the item for this group and location, then lets the item record the
        /// slippage kind, test id and count.
        /// </summary>
        public void AddSlippage(byte groupNumber, short syntheticLocationId, ScheduleSlippage slippage, long testId, int count = 1)
        {
            var keyNumeric = TestQueueSlippageNotificationJobStatsItem.GetKeyNumeric(groupNumber, syntheticLocationId);
            if (!_dictionaryItems.TryGetValue(keyNumeric, out TestQueueSlippageNotificationJobStatsItem item))
            {
                item = new TestQueueSlippageNotificationJobStatsItem(groupNumber, syntheticLocationId);
                _dictionaryItems.Add(keyNumeric, item);
            }
            item.IncrementSlippage(slippage, testId, count);
        }
        #endregion


        #region AggregateStats
        /// <summary>
        /// Merges the other object's items by key. Keys new to this object get an item built by the
        /// item copy constructor, and existing keys delegate to the item's own Aggregate. This
        /// object's interval is not changed.
        /// </summary>
        internal void Aggregate(TestQueueSlippageNotificationJobStats stats)
        {
            int key;
            TestQueueSlippageNotificationJobStatsItem otherItem, thisItem;
            foreach (var pair in stats._dictionaryItems)
            {
                key = pair.Key;
                otherItem = pair.Value;
                if (!_dictionaryItems.TryGetValue(key, out thisItem))
                {
                    thisItem = new TestQueueSlippageNotificationJobStatsItem(otherItem);
                    _dictionaryItems[key] = thisItem;
                }
                else
                {
                    thisItem.Aggregate(otherItem);
                }
            }
        }
        #endregion
    }
}
