/*
 * Keeps per-interval counts of test-queue slippage as a dictionary of stats items, one item per
 * group number and synthetic location pair, and turns them into monitor pages and alert messages.
 * AddSlippage and Aggregate fill the dictionary, and GetTotalSlippageStats sums it.
 * GetMonitorContent filters, sorts and prints the items as CSV or HTML under a block of totals,
 * while GetMonitorContentForAlerts builds an HTML message listing unresponsive nodes and the tests
 * with the most nodes affected. Binary and JSON Write/Read pairs store the time interval and the
 * items, and each Read must consume fields in the order its Write emitted them. Both monitor paths
 * look up location names through the feeder singleton and store them on the held items, so later
 * calls reuse the names.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Globalization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;

using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
	/// <summary>
	/// Equals compares base data, the interval and every item by key, but CompareTo looks only at
	/// the interval, so two instances can compare as 0 and still not be Equal.
	/// </summary>
	[Serializable]
	public class TestQueueSlippageNotificationJobStats : BaseVersionedData, ICloneable, IComparable<TestQueueSlippageNotificationJobStats>, IEquatable<TestQueueSlippageNotificationJobStats>, IJsonReaderWriter, IRandomize
	{
		/// <summary>
		/// Returned by CurrentVersion and used as the only allowed value of RandomizeVersion, so
		/// Randomize always sets Version to this number.
		/// </summary>
		public const byte CurrentVersionValue = 1;
		public const string ClassName = "TestQueueSlippageNotificationJobStats";
		public const string RandomizeVersionKey = "TestQueueSlippageNotificationJobStats.Version";
		public const string RandomizeCountItemsKey = "TestQueueSlippageNotificationJobStats.CountItems";
		public const string RandomizeTimeIntervalUtcKey = "TestQueueSlippageNotificationJobStats.TimeIntervalUtc";

		/// <summary>
		/// RandomizeVersion is built from the single current version value, while the count and
		/// time parameters carry a range of 1 to 100; Randomize hands each one, together with the
		/// caller's parameter dictionary, to RandomizeUtility.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long) CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeCountItems = new RandomizeParameter(RandomizeCountItemsKey, 1L, 100L);
		private static readonly RandomizeParameter RandomizeTimeIntervalUtc = new RandomizeParameter(RandomizeTimeIntervalUtcKey, 1L, 100L);

		/// <summary>
		/// Minimum capacity in the main constructor and the size hint given to ReadDictionary2; a
		/// requested capacity of 20 still allocates room for 101 entries.
		/// </summary>
		private const int DefaultDictionarySize = 101;

		#region Json Key

		/// <summary>
		/// Write and Read both use these constants, so renaming one without the other makes stored
		/// JSON stop reading back.
		/// </summary>
		internal const string JsonKeyItems = "i";

        private const string JsonKeyTimeIntervalUtc = "t";

		#endregion

		#region Class Variables

		/// <summary>
		/// time interval
		/// </summary>
		private DateTime _timeIntervalUtc;

		/// <summary>
		/// Keyed by TestQueueSlippageNotificationJobStatsItem.GetKeyNumeric(groupNumber,
		/// syntheticLocationId), so each group and location pair has at most one item; JSON Read
		/// keys by item.KeyNumeric instead.
		/// </summary>
		private Dictionary<int, TestQueueSlippageNotificationJobStatsItem> _dictionaryItems;

		#endregion

		#region Properties

		public int CountItems { get { return _dictionaryItems.Count; } }

		/// <summary>
		/// Returns the live dictionary, not a copy; entries added through it must use the same key
		/// scheme as AddSlippage, or AddSlippage will not find them and will add a second item for
		/// the same pair.
		/// </summary>
		public IDictionary<int, TestQueueSlippageNotificationJobStatsItem> DictionaryItems { get { return _dictionaryItems; } }

		public DateTime TimeIntervalUtc { get { return _timeIntervalUtc; } set { _timeIntervalUtc = value; } }

		public override byte CurrentVersion { get { return CurrentVersionValue; } }

		#endregion

		#region Constructors

		/// <summary>
		/// Starts at DateTime.MinValue, the same value Clear resets to, with the minimum dictionary
		/// capacity.
		/// </summary>
		public TestQueueSlippageNotificationJobStats()
			: this(DateTime.MinValue, 0)
		{
		}

		public TestQueueSlippageNotificationJobStats(DateTime timeIntervalUtc, int capacity = 0)
		{
			_timeIntervalUtc = timeIntervalUtc;
			// Math.Max keeps capacity at least DefaultDictionarySize: a capacity of 0 or 50 gives
			// 101, and 500 gives 500.
			_dictionaryItems = new Dictionary<int, TestQueueSlippageNotificationJobStatsItem>(Math.Max(capacity, DefaultDictionarySize));
		}

		/// <summary>
		/// Builds each item anew through the item copy constructor, forwarding
		/// includeSlippageResponseTestIds, so this instance never holds the same item objects as
		/// copyFrom.
		/// </summary>
		public TestQueueSlippageNotificationJobStats(TestQueueSlippageNotificationJobStats copyFrom, bool includeSlippageResponseTestIds = true)
			: base(copyFrom)
		{
			_timeIntervalUtc = copyFrom._timeIntervalUtc;

			// Capacity is one more than the source count with a floor of 17: 3 items give 17 and
			// 40 items give 41.
			_dictionaryItems = new Dictionary<int, TestQueueSlippageNotificationJobStatsItem>(Math.Max(17, 1 + copyFrom.CountItems));
			foreach (KeyValuePair<int, TestQueueSlippageNotificationJobStatsItem> kvp in copyFrom._dictionaryItems)
			{
				_dictionaryItems.Add(kvp.Key, new TestQueueSlippageNotificationJobStatsItem(kvp.Value, includeSlippageResponseTestIds));
			}
		}
		#endregion

		// ********************************************************************
		//	Randomize
		// ********************************************************************
		#region Randomize

		/// <summary>
		/// Get the version parameters.
		/// </summary>
		/// <param name="version">Version to search for. 0 to search for maximum from parameters.</param>
		/// <param name="parameters">Parameters</param>
		/// <returns>
		/// Dictionary with the desired version as the version parameter value and removing parameters
		/// that do not match the version. Returns null if no proper parameters exist.
		/// </returns>
		public static IDictionary<String, RandomizeParameter> GetVersionParameters(byte version, IDictionary<String, RandomizeParameter> parameters)
		{
			// Delegates to RandomizeUtility with this class's current version and its version key.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		#endregion


		// ********************************************************************
		//	Static Methods
		// ********************************************************************
		#region Static Methods

		/// <summary>
		/// Appends the key-value for an integer to the string builder.
		/// </summary>
		/// <param name="s">string builder</param>
		/// <param name="key">key</param>
		/// <param name="value">value</param>
		private static void AppendKeyValueInteger(StringBuilder s, string key, int value)
		{
			// The n0 format adds group separators inside quotes, so the comma stays part of the
			// value: key "Total-OK" with 1234 writes Total-OK,"1,234" followed by CRLF.
			s.AppendFormat(CultureInfo.InvariantCulture, "{0},\"{1:n0}\"\r\n", key, value);
		}

		#endregion




        // ********************************************************************
        //	IO
        // ********************************************************************
        #region IO

        #region BinaryFileUtility

        public override void Write(BinaryWriter writer)
        {
            // Base data, interval, items, then an end-of-record marker; Read consumes them in this
            // same order, so inserting or reordering a field here breaks reading of data written
            // before.
            base.Write(writer);
            BinaryFileUtility.WriteDateTime(writer, _timeIntervalUtc);
            BinaryFileUtility.WriteDictionary2(writer, _dictionaryItems);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        #endregion BinaryFileUtility

        #region Json

        /// <summary>
        /// Writes every item, with no filter.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Write(out writer, null);
        }

        public void Write(out JsonObject writer, Func<TestQueueSlippageNotificationJobStatsItem, bool> doCustomFilter)
        {
            // Note: Not calling base Write.
            // Note: Version is not written to json; the json keeps its own names rather than the abbreviated names in BaseVersionedData, so everything is written out here.
            Dictionary<String, JsonObject> data = new Dictionary<string, JsonObject>(1 + 4);
            data[JsonKeyTimeIntervalUtc] = new JsonObject(_timeIntervalUtc);

            int countItems = CountItems;
            // The list is put into the map even when empty, so the JSON always carries the items
            // key as an array, possibly with no elements.
            List<JsonObject> itemsWrite = new List<JsonObject>(Math.Max(1, countItems));
            data[JsonKeyItems] = new JsonObject(itemsWrite);

            if (0 < countItems)
            {
                foreach (TestQueueSlippageNotificationJobStatsItem item in _dictionaryItems.Values)
                {
                    // A null filter writes every item; otherwise only items the filter accepts are
                    // written, and the interval is written either way.
                    if ((doCustomFilter == null) || doCustomFilter(item))
                    {
                        itemsWrite.Add(JsonObject.ConvertObjectToJsonObject(item));
                    }
                }
            }

            // writer is assigned only after the map is complete.
            writer = new JsonObject(data);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadDateTime(reader, ref _timeIntervalUtc);
            // _dictionaryItems is passed by ref, so ReadDictionary2 may put a new dictionary in
            // its place; DefaultDictionarySize is the size hint.
            BinaryFileUtility.ReadDictionary2(reader, ref _dictionaryItems, DefaultDictionarySize);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// A missing interval key leaves the current interval as it was, and a missing or non-array
        /// items key leaves the current dictionary untouched; an items array replaces the whole
        /// dictionary.
        /// </summary>
        public void Read(JsonObject reader)
        {
            // Should already verified object is a dictionary during In request.
            reader.ValidateDictionary();

            IDictionary<string, JsonObject> dictionaryObjects = reader.DictionaryObject;

            JsonObject jsonObject;
            if (dictionaryObjects.TryGetValue(JsonKeyTimeIntervalUtc, out jsonObject))
            {
                _timeIntervalUtc = jsonObject.DateTimeObject;
            }

            if (dictionaryObjects.TryGetValue(JsonKeyItems, out jsonObject) && jsonObject.IsArray)
            {
                IList<JsonObject> items = jsonObject.ArrayObject;

                int countItems = items.Count;
                // Capacity is twice the item count plus one: 10 items give 21.
                _dictionaryItems = new Dictionary<int, TestQueueSlippageNotificationJobStatsItem>(1 + 2 * countItems);

                TestQueueSlippageNotificationJobStatsItem item;
                for (int index = 0; index < countItems; index++)
                {
                    item = new TestQueueSlippageNotificationJobStatsItem();
                    item.Read(items[index]);
                    // The indexer is used rather than Add, so two items with the same KeyNumeric
                    // do not throw; the later one in the array wins.
                    _dictionaryItems[item.KeyNumeric] = item;
                }
            }
        }

        #endregion Json

        #region Monitor

        public override String GetMonitorHeader(MonitorFormat format)
        {
            String s;
            // CSV gets a Key,Value header line; HTML opens a key/value table that
            // GetMonitorContent closes with TableEnd, which is why GetMonitorFooter returns
            // nothing.
            if (format == MonitorFormat.CSV)
            {
                s = "Key,Value" + Environment.NewLine;
            }
            else
            {
                HtmlWriter w = new HtmlWriter();
                w.Table().TableKeyValueHeader();
                s = w.ToString();
            }
            return s;
        }

        public override String GetMonitorContent(MonitorFormat format)
        {
            bool hasItems;
            // Default view: every item, no node, set or custom filter, test ids hidden, totals
            // block and item rows both shown.
            return GetMonitorContent(format, false, false, null, null, out hasItems);
        }

        /// <summary>
        /// Get the monitor content
        /// </summary>
        /// <param name="format">Monitor format</param>
        /// <param name="onlyDisplayItemsWithRequestOrResponseSlippage">Flag which only display items with request or response slippage</param>
        /// <param name="showTestIds">Flag which determines whether to show test ids</param>
        /// <param name="nodeId">Filter nodeId to only show if equal to. Leave null for no filter.</param>
        /// <param name="monitorSetId">Filter based on monitor set id. Leave null for no filter.</param>
        /// <param name="hasItems">Which item(s) exist in list or summary</param>
        /// <param name="showItems">Flag which determines whether to show items so only display test ids or node ids.</param>
        /// <returns></returns>
        public String GetMonitorContent(MonitorFormat format, bool onlyDisplayItemsWithRequestOrResponseSlippage, bool showTestIds, short? nodeId, byte? monitorSetId, out bool hasItems, bool showItems = true, bool isSingleTable = false, Func<TestQueueSlippageNotificationJobStatsItem, bool> doCustomFilter = null)
        {
            // Collects the items that pass every filter, sorts them with the item's own ordering,
            // then writes the totals block and the item rows in the chosen format; with
            // isSingleTable the totals, the item header and the footer are left out and each row
            // is given the interval time instead.
            String s;

            StringBuilder sb;

            int countSlippageRequest = 0;
            int countSlippageResponse = 0;
            int countSlippageRetried = 0;
            int countSlippageRecovered = 0;
            int countOk = 0;

            List<TestQueueSlippageNotificationJobStatsItem> list = new List<TestQueueSlippageNotificationJobStatsItem>(1 + CountItems);
            TestQueueSlippageNotificationJobStatsItem item;
            FeederSyntheticLocationJob feederSyntheticLocationJob = FeederSyntheticLocationJob.Instance;
            FeederSyntheticLocation feederSyntheticLocation;
            // Totals come from all held items, before any filter below, so with a nodeId filter
            // the totals still cover every node; the threshold count it returns is not used here.
            GetTotalSlippageStats(1, 1, out countSlippageRequest, out countSlippageResponse, out countSlippageRetried, out countSlippageRecovered, out countOk);

            foreach (KeyValuePair<int, TestQueueSlippageNotificationJobStatsItem> kvp in _dictionaryItems)
            {
                item = kvp.Value;
                // Filters apply in order: nodeId against SyntheticLocationId, monitorSetId against
                // GroupNumber, then the custom filter; a null nodeId or monitorSetId lets every
                // item through that step.
                if (!nodeId.HasValue || item.SyntheticLocationId == nodeId.Value)
                {
                    if (!monitorSetId.HasValue || item.GroupNumber == monitorSetId.Value)
                    {
                        if (doCustomFilter == null || doCustomFilter(item))
                        {
                            // The name lookup runs before the slippage-only check, so items hidden
                            // by that check still get their name stored; the name is written onto
                            // the held item, so later calls skip the lookup.
                            if (feederSyntheticLocationJob != null && item.SyntheticLocationName == null)
                            {
                                feederSyntheticLocation = feederSyntheticLocationJob[item.SyntheticLocationId];
                                if (feederSyntheticLocation != null)
                                {
                                    item.SyntheticLocationName = feederSyntheticLocation.Name;
                                }
                            }
                            // With onlyDisplayItemsWithRequestOrResponseSlippage false, every item
                            // that passed the filters is listed.
                            if (!onlyDisplayItemsWithRequestOrResponseSlippage || item.HasSlippageRequestOrResponse)
							{
								list.Add(item);
							}
                        }
                    }
                }
            }

            int countItems = list.Count;
            int index = 0;
            // hasItems reflects the filtered list, and is set even when showItems is false and no
            // rows are written.
            hasItems = 0 < countItems;
            // Sorting is skipped for zero or one item, where order cannot change.
            if (1 < countItems)
            {
                list.Sort();
            }

            if (format == MonitorFormat.CSV)
            {
                sb = new StringBuilder(65536);
                if (!isSingleTable)
                {
                    // The totals block is written only in multi-table mode, before any item rows.
                    sb.AppendFormat(CultureInfo.InvariantCulture, "Time-Interval,\"{0}\"\r\n", Logger.GetUtcPlusLocalTimestampString(_timeIntervalUtc));
                    AppendKeyValueInteger(sb, "Total-Request-Slippage", countSlippageRequest);
                    AppendKeyValueInteger(sb, "Total-Response-Slippage", countSlippageResponse);
                    AppendKeyValueInteger(sb, "Total-Retried-Slippage", countSlippageRetried);
                    AppendKeyValueInteger(sb, "Total-Recovered-Slippage", countSlippageRecovered);
                    AppendKeyValueInteger(sb, "Total-OK", countOk);

                }
                if (showItems && 0 < countItems)
                {
                    sb.Append("\r\n");
                    foreach (TestQueueSlippageNotificationJobStatsItem itemToOutput in list)
                    {
                        // index stays 0 until the first row, so the item header is written once
                        // before it; the post-increment below moves index on after each row.
                        if (!isSingleTable && index == 0)
                        {
                            sb.Append(itemToOutput.GetMonitorHeader(format, showTestIds, false));
                        }
                        // The interval is passed only in single-table mode; otherwise a null
                        // DateTime? goes to the item.
                        sb.Append(itemToOutput.GetMonitorContent(format, showTestIds, !onlyDisplayItemsWithRequestOrResponseSlippage, isSingleTable ? _timeIntervalUtc : new DateTime?()));
                        if (!isSingleTable)
                        {
                            // index is compared before it is incremented, so with 3 rows the
                            // footer follows the row at index 2, the last one.
                            if (countItems - 1 == index++)
                            {
                                sb.Append(itemToOutput.GetMonitorFooter(format));
                            }
                        }
                    }
                }
                s = sb.ToString();
            }
            else
            {
                HtmlWriter w = new HtmlWriter();
                if (!isSingleTable)
                {
                    w.TableKeyValueRecord("Time-Interval", Logger.GetUtcPlusLocalTimestampString(_timeIntervalUtc));
                    w.TableKeyValueRecord("Total-Request-Slippage", countSlippageRequest.ToString("n0", CultureInfo.InvariantCulture));
                    w.TableKeyValueRecord("Total-Response-Slippage", countSlippageResponse.ToString("n0", CultureInfo.InvariantCulture));
                    w.TableKeyValueRecord("Total-Retried-Slippage", countSlippageRetried.ToString("n0", CultureInfo.InvariantCulture));
                    w.TableKeyValueRecord("Total-Recovered-Slippage", countSlippageRecovered.ToString("n0", CultureInfo.InvariantCulture));
                    w.TableKeyValueRecord("Total-OK", countOk.ToString("n0", CultureInfo.InvariantCulture));
                    // Closes the key/value table opened by GetMonitorHeader, so the item rows that
                    // follow form a table of their own.
                    w.TableEnd();
                }
                if (showItems && 0 < countItems)
                {
                    if (!isSingleTable)
                    {
                        // The horizontal rule separates the totals table from the item rows and is
                        // skipped in single-table mode.
                        w.Hr();
                    }
                    foreach (TestQueueSlippageNotificationJobStatsItem itemToOutput in list)
                    {
                        if (!isSingleTable && index == 0)
                        {
                            w.Append(itemToOutput.GetMonitorHeader(format, showTestIds, false));
                        }
                        w.Append(itemToOutput.GetMonitorContent(format, showTestIds, !onlyDisplayItemsWithRequestOrResponseSlippage, isSingleTable ? _timeIntervalUtc : new DateTime?()));
                        if (!isSingleTable)
                        {
                            if (countItems - 1 == index++)
                            {
                                w.Append(itemToOutput.GetMonitorFooter(format));
                            }
                        }
                    }
                }

                s = w.ToString();
            }
            
            return s.ToString();
        }

        /// <summary>
        /// Get the monitor content for alerts.
        /// </summary>
        /// <returns>The monitor content for alerts.</returns>
        public String GetMonitorContentForAlerts()
        {
            // Stays null when no item has request or response slippage, so callers get null rather
            // than an empty message.
            String monitorContentForAlerts = null;

            // Just assume all will be displayed, so not fixing initial capacity size.
            List<TestQueueSlippageNotificationJobStatsItem> list = new List<TestQueueSlippageNotificationJobStatsItem>(1 + CountItems);
            TestQueueSlippageNotificationJobStatsItem item;
            FeederSyntheticLocationJob feederSyntheticLocationJob = FeederSyntheticLocationJob.Instance;
            FeederSyntheticLocation feederSyntheticLocation;
            FeederTestJob<ScheduleServerFeederTest> feederTestJob = FeederTestJob<ScheduleServerFeederTest>.Instance;
            ScheduleServerFeederTest feederTest;
            FeederDivisionJob feederDivisionJob = FeederDivisionJob.Instance;
            FeederDivision feederDivision;

            foreach (KeyValuePair<int, TestQueueSlippageNotificationJobStatsItem> kvp in _dictionaryItems)
            {
                item = kvp.Value;
                // Same name lookup and caching as in GetMonitorContent, applied to every held item
                // with no filter.
                if (feederSyntheticLocationJob != null && item.SyntheticLocationName == null)
                {
                    feederSyntheticLocation = feederSyntheticLocationJob[item.SyntheticLocationId];
                    if (feederSyntheticLocation != null)
                    {
                        item.SyntheticLocationName = feederSyntheticLocation.Name;
                    }
                }

                if (item.HasSlippageRequestOrResponse)
                {
                    list.Add(item);
                }
            }

            // Sorting fixes the order in which nodes and tests are gathered below, and therefore
            // the order of the node rows in the message.
            list.Sort();

            int countItems = list.Count;
            if (0 < countItems)
            {
                #region Build Message

                HtmlWriter hw = new HtmlWriter();

                // Gather node ids with partial and total
                Dictionary<short, bool> dictionaryIsPartial = new Dictionary<short, bool>(DefaultDictionarySize);

                // Holds the first item seen for each location with request slippage, in sorted
                // order; dictionaryIsPartial holds that location's PARTIAL/TOTAL flag.
                List<TestQueueSlippageNotificationJobStatsItem> listNodeIdsToShow = new List<TestQueueSlippageNotificationJobStatsItem>(DefaultDictionarySize);
                
                List<TestSlippageData> listTestSlippageData = new List<TestSlippageData>(10);
                IDictionary<long, TestSlippageData> dictionaryTestSlippageData_AgentBrowser = new SortedDictionary<long, TestSlippageData>();
                IDictionary<long, TestSlippageData> dictionaryTestSlippageData_AgentNonBrowser = new SortedDictionary<long, TestSlippageData>();
                IDictionary<long, TestSlippageData> dictionaryTestSlippageData;
                TestSlippageData testSlippageData;
                short syntheticLocationId;
                long testId;

                IDictionary<long, bool> dictionarySlippageResponseTestIds;

                foreach (TestQueueSlippageNotificationJobStatsItem statsItem in list)
                {
                    if (0 < statsItem.CountSlippageRequest)
                    {
                        syntheticLocationId = statsItem.SyntheticLocationId;
                        // The first item at a location sets its flag from HasCountOK; any later
                        // item there with OK counts turns it to partial. Example: items at
                        // location 5 with OK false then true end as PARTIAL, while all-false stays
                        // TOTAL.
                        if (!dictionaryIsPartial.TryGetValue(syntheticLocationId, out bool isPartial))
                        {
                            dictionaryIsPartial.Add(syntheticLocationId, statsItem.HasCountOK);
                            listNodeIdsToShow.Add(statsItem);
                        }
                        else if (!isPartial && statsItem.HasCountOK)
                        {
                            dictionaryIsPartial[syntheticLocationId] = true;
                        }
                    }

                    if (0 < statsItem.CountSlippageResponseTestIds)
                    {
                        // Items with GroupNumber 0 go to the browser table and all other groups to
                        // the non-browser table; each table is a SortedDictionary keyed by test
                        // id.
                        bool isAgentBrowser = statsItem.GroupNumber == 0;
                        dictionaryTestSlippageData = isAgentBrowser ? dictionaryTestSlippageData_AgentBrowser : dictionaryTestSlippageData_AgentNonBrowser;

                        // A table with ten tests takes nothing more from later items, so Count no
                        // longer grows for tests it already holds.
                        if (dictionaryTestSlippageData.Count < 10)
                        {
                            dictionarySlippageResponseTestIds = statsItem.DictionaryResponseSlippageTestIds;
                            foreach (KeyValuePair<long, bool> kvp in dictionarySlippageResponseTestIds)
                            {
                                testId = kvp.Key;
                                if (!dictionaryTestSlippageData.TryGetValue(testId, out testSlippageData))
                                {
                                    // Tests not known to feederTestJob are skipped and never enter
                                    // the table.
                                    feederTest = feederTestJob[testId];
                                    if (feederTest == null)
                                    {
                                        continue;
                                    }
                                    testSlippageData = new TestSlippageData(testId, SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(feederTest.MonitorTypeBitFlags, false));
                                    feederDivision = feederDivisionJob[feederTest.DivisionId];
                                    // ClientId is set only when the division is found and is a
                                    // parent client; otherwise it keeps its default of 0.
                                    if (feederDivision != null && feederDivision.IsParentClient)
                                    {
                                        testSlippageData.ClientId = feederDivision.ObjectId;
                                    }

                                    dictionaryTestSlippageData.Add(testId, testSlippageData);
                                    // After an addition the loop goes on until the table holds ten
                                    // tests, then breaks out of this item's test ids.
                                    if (dictionaryTestSlippageData.Count < 10)
                                    {
                                        continue;
                                    }
                                    break;
                                }
                                else
                                {
                                    // A test already in the table gains one per further item that
                                    // lists it, which is the Nodes-Impacted column.
                                    testSlippageData.Count++;
                                }
                            }
                        }
                    }
                }

                hw.HtmlBody();
                    hw.Bold("Time-Interval").Br().Append("\r\n").Append(Logger.GetUtcPlusLocalTimestampString(_timeIntervalUtc)).Br().Br().Append("\r\n");

                if (0 < listNodeIdsToShow.Count)
                {
                    hw.Bold("Unresponsive Nodes:").Br().Append("\r\n").Table();
                        foreach (TestQueueSlippageNotificationJobStatsItem statsItem in listNodeIdsToShow)
                        {
                            // Reads back the flag that the gathering loop settled for this
                            // location.
                            dictionaryIsPartial.TryGetValue(statsItem.SyntheticLocationId, out bool isPartial);
                            hw.Tr().Td(statsItem.SyntheticLocationInfo).Td(isPartial ? "PARTIAL" : "TOTAL").TrEnd();
                        }
                    hw.TableEnd().Br().Append("\r\n");            
                }
                if (0 < dictionaryTestSlippageData_AgentBrowser.Count)
                {
                    hw.Bold("Unresponsive Browser-Monitor Tests:").Br().Append("\r\n");
                    
                    listTestSlippageData.Clear();
                    foreach (KeyValuePair<long, TestSlippageData> kvp in dictionaryTestSlippageData_AgentBrowser)
                    {
                        listTestSlippageData.Add(kvp.Value);
                    }
                    // The sorted dictionary gives id order; this Sort reorders by
                    // TestSlippageData.CompareTo, most nodes impacted first.
                    listTestSlippageData.Sort();

                    // GetMonitorHeaderContentFooter writes this class's header, one row per entry
                    // and its footer, which closes the table.
                    hw.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(MonitorFormat.Html, listTestSlippageData, -1));
                    hw.Br().Append("\r\n");
                }
                if (0 < dictionaryTestSlippageData_AgentNonBrowser.Count)
                {
                    hw.Bold("Unresponsive Non-Browser-Monitor Tests:").Br().Append("\r\n");

                    listTestSlippageData.Clear();
                    foreach (KeyValuePair<long, TestSlippageData> kvp in dictionaryTestSlippageData_AgentNonBrowser)
                    {
                        listTestSlippageData.Add(kvp.Value);
                    }
                    listTestSlippageData.Sort();

                    hw.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(MonitorFormat.Html, listTestSlippageData, -1));
                    hw.Br().Append("\r\n");
                }

                // Closes the body opened by HtmlBody before the string is taken.
                hw.BodyEndHtmlEnd();
                monitorContentForAlerts = hw.ToString();  
                
                #endregion
            }

            return monitorContentForAlerts;
        }


        /// <summary>
        /// Test slippage data
        /// </summary>
        internal class TestSlippageData : IComparable<TestSlippageData>, IMonitorHeaderContentFooter
        {
            /// <summary>
            /// Test id; also the tie-breaker in CompareTo.
            /// </summary>
            public long Id { get; set; }

            public long ClientId { get; set; }

            /// <summary>
            /// Starts at 1 for the item where the test is first found and rises by one for each
            /// further item listing it.
            /// </summary>
            public int Count { get; set; }

            public AvailableMonitorType MonitorType { get; set; }

            public TestSlippageData(long id, AvailableMonitorType monitorType)
            {
                Id = id;
                MonitorType = monitorType;
                Count = 1;
            }

            /// <summary>
            /// Higher Count first, then lower Id: counts 3, 5, 3 for ids 7, 4, 2 sort as id 4 (5),
            /// id 2 (3), id 7 (3).
            /// </summary>
            public int CompareTo(TestSlippageData other)
            {
                // Sorted descending since we want the top 10
                int c = other.Count.CompareTo(Count);
                if (c == 0)
                {
                    c = Id.CompareTo(other.Id);
                }
                return c;
            }

            /// <summary>
            /// format is ignored; HTML is always produced, opening the table that GetMonitorFooter
            /// closes.
            /// </summary>
            public String GetMonitorHeader(MonitorFormat format)
            {
                // Currently just assumes HTML.
                HtmlWriter hw = new HtmlWriter();
                hw.Table().Tr().Th("Test-ID").Th("Monitor-Type").Th("Client-ID").Th("Nodes-Impacted").TrEnd();

                return hw.ToString();
            }

            public String GetMonitorContent(MonitorFormat format)
            {
                // Currently just assumes HTML.
                HtmlWriter hw = new HtmlWriter();
                hw.Tr().Td(Id).Td(MonitorType).Td(ClientId).Td(Count, "right").TrEnd();

                return hw.ToString();
            }

            public String GetMonitorFooter(MonitorFormat format)
            {
                // Closes the table opened by GetMonitorHeader.
                return HtmlUtility.TableEnd();
            }
        }

        public override String GetMonitorFooter(MonitorFormat format)
        {
            // Empty because GetMonitorContent already closes every table it opens.
            return String.Empty;
        }

        #endregion Monitor

        #endregion IO

        #region Class Methods

        public bool Equals(TestQueueSlippageNotificationJobStats other)
		{
			// Equal counts plus every key of this instance found in other with an Equals item
			// means both dictionaries hold the same pairs; with no items the result rests on base
			// data, interval and count alone.
			bool hasSame = base.Equals(other) &&
				_timeIntervalUtc.Equals(other._timeIntervalUtc) &&
				 CountItems.Equals(other.CountItems);

			int countItems = CountItems;
			if (hasSame && 0 < countItems)
			{
				TestQueueSlippageNotificationJobStatsItem itemOther;

				foreach (KeyValuePair<int, TestQueueSlippageNotificationJobStatsItem> kvp in _dictionaryItems)
				{
					// The loop stops at the first missing key or differing item.
					hasSame = other._dictionaryItems.TryGetValue(kvp.Key, out itemOther) && kvp.Value.Equals(itemOther);
					if (!hasSame)
					{
						break;
					}
				}
			}

			return hasSame;
		}

		public void Randomize(IDictionary<String, RandomizeParameter> parameters)
		{
			// Sets Version, interval and a freshly randomized item dictionary, with the item count
			// taken from RandomizeCountItems.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			_timeIntervalUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimeIntervalUtc);

			RandomizeUtility.RandomizeDictionary(ref _dictionaryItems, RandomizeUtility.RandomInt(parameters, RandomizeCountItems));
		}

		/// <summary>
		/// Given a threshold, get the total slippage stats.
		/// </summary>
		/// <param name="threshold">The time in seconds for the slippage greater equal to this value are considered as having slippage.</param>
		/// <param name="thresholdPercentage">The percentage of slippage for greater equal to this value are considered as having slippage.</param>
		/// <param name="countSlippageRequest">Out param which has the total number of request slippage.</param>
		/// <param name="countSlippageResponse">Out param which has the total number of response slippage.</param>
		/// <param name="countSlippageRetried">Out param which has the total number of retried slippage.</param>
		/// <param name="countSlippageRecovered">Out param which has the total number of recovered slippage.</param>
		/// <param name="countOK">Out param which has the total number of OK slippage.</param>
		/// <returns></returns>
		public int GetTotalSlippageStats(int threshold, int thresholdPercentage, out int countSlippageRequest, out int countSlippageResponse, out int countSlippageRetried, out int countSlippageRecovered, out int countOK)
		{
			// Returns how many items reach both thresholds, while the out totals add up every item
			// whatever the thresholds.
			int threshold_items = 0;
			countSlippageRequest = 0;
            countSlippageResponse = 0;
            countSlippageRetried = 0;
			countSlippageRecovered = 0;
            countOK = 0;

			TestQueueSlippageNotificationJobStatsItem item;

			foreach (KeyValuePair<int, TestQueueSlippageNotificationJobStatsItem> kvp in _dictionaryItems)
			{
				item = kvp.Value;

				countSlippageRequest += item.CountSlippageRequest;
				countSlippageResponse += item.CountSlippageResponse;
				countSlippageRetried += item.CountSlippageRetried;
				countSlippageRecovered += item.CountSlippageRecovered;
				countOK += item.CountOK;

				// An item counts when request plus response slippage is at least threshold and its
				// SlippagePercentage is at least thresholdPercentage: with 1 and 1, an item with 0
				// requests, 2 responses and 5 percent counts.
				if (threshold <= (item.CountSlippageRequest + item.CountSlippageResponse) && thresholdPercentage <= item.SlippagePercentage)
				{
					threshold_items++;
				}
			}

			return threshold_items;
		}

		public void Clear()
		{
			// Resets to the same state the default constructor gives, keeping the dictionary
			// object with its capacity.
			_timeIntervalUtc = DateTime.MinValue;
			_dictionaryItems.Clear();
		}

		public void AddSlippage(byte groupNumber, short syntheticLocationId, ScheduleSlippage slippage, long testId, int count = 1)
		{
			// Items are found by the group and location pair alone; testId and count go to the
			// item and do not affect the key.
			int key = TestQueueSlippageNotificationJobStatsItem.GetKeyNumeric(groupNumber, syntheticLocationId);

			TestQueueSlippageNotificationJobStatsItem item;
			// The item is created on the first slippage for its pair, so no item exists for a pair
			// that never saw one.
			if (!_dictionaryItems.TryGetValue(key, out item))
			{
				item = new TestQueueSlippageNotificationJobStatsItem(groupNumber, syntheticLocationId);
				_dictionaryItems.Add(key, item);
			}

			// The item decides how slippage kind, test id and count change its counters.
			item.IncrementSlippage(slippage, testId, count);
		}

		/// <summary>
		/// Combine the input into the existing instance.  May create new stats items.
		/// </summary>
		/// <param name="stats">Stats</param>
		internal void Aggregate(TestQueueSlippageNotificationJobStats stats)
		{
			int key;
			TestQueueSlippageNotificationJobStatsItem itemFrom, itemTo;

			foreach (KeyValuePair<int, TestQueueSlippageNotificationJobStatsItem> kvp in stats._dictionaryItems)
			{
				key = kvp.Key;
				itemFrom = kvp.Value;
				if (!_dictionaryItems.TryGetValue(key, out itemTo))
				{
					// A new item built from the source, with its response test ids, is stored
					// instead of the source item, so this instance does not share item objects
					// with stats.
					itemTo = new TestQueueSlippageNotificationJobStatsItem(itemFrom, true);
					_dictionaryItems[key] = itemTo;
				}
				else
				{
					// Keys held by both instances are merged by the item's own Aggregate.
					itemTo.Aggregate(itemFrom);
				}
			}
		}
		#endregion

		#region ICloneable

		public Object Clone()
		{
			// Uses the copy constructor with its default, so response test ids are included in the
			// copy.
			return new TestQueueSlippageNotificationJobStats(this);
		}

		#endregion

		#region IComparable

		/// <summary>
		/// Compares this object to another based on the time interval.
		/// </summary>
		public int CompareTo(TestQueueSlippageNotificationJobStats other)
		{
			// Orders by interval only; items play no part, so stats for the same interval compare
			// as 0.
			int compare = _timeIntervalUtc.CompareTo(other._timeIntervalUtc);
			return compare;
		}

		#endregion
	}
}
