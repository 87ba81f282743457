using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// An ordered list of waterfall items: the whole page, or the objects of one domain.
    /// </summary>
    public class TestWaterfall : BaseVersionedData, IEquatable<TestWaterfall>, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "TestWaterfall";
        public const string RandomizeCountItemsKey = ClassName + ".CountItems";

        private static readonly RandomizeParameter RandomizeCountItems = new RandomizeParameter(RandomizeCountItemsKey, 0, 3);

        private List<TestWaterfallItem> _listWaterfallItems = new List<TestWaterfallItem>();

        public override byte CurrentVersion => CurrentVersionValue;

        public int Count => _listWaterfallItems.Count;

        /// <summary>
        /// Replaces the backing list itself. Count, Write, Read and Equals all dereference it, so
        /// it must not be set to null.
        /// </summary>
        public List<TestWaterfallItem> ListWaterfallItems { get => _listWaterfallItems; set => _listWaterfallItems = value; }

        /// <summary>
        /// Orders by start time, then by load time, then by waterfall index; nulls sort first.
        /// </summary>
        public static int CompareTestWaterfallMetrics(ITestWaterfallMetric x, ITestWaterfallMetric y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            var result = x.StartTimeMSec.CompareTo(y.StartTimeMSec);
            if (result == 0) result = x.LoadTimeMSec.CompareTo(y.LoadTimeMSec);
            // The waterfall index is the last tie-break, so items with the same start and load
            // time still get a fixed order.
            return result != 0 ? result : x.WaterfallIndex.CompareTo(y.WaterfallIndex);
        }

        /// <summary>Adds the item; false (nothing added) for a null item.</summary>
        public bool Add(TestWaterfallItem item)
        {
            if (item == null) return false;
            _listWaterfallItems.Add(item);
            return true;
        }

        /// <summary>
        /// Unlike Add, this takes null. The index must lie within 0..Count, or List throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int index, TestWaterfallItem item) => _listWaterfallItems.Insert(index, item);

        /// <summary>
        /// Uses the items' own default ordering, not CompareTestWaterfallMetrics.
        /// </summary>
        public void Sort() => _listWaterfallItems.Sort();

        /// <summary>
        /// Logs a test's (or step's) waterfall when showWaterfall is on, with the triggered alerts when
        /// addAlertPerformance is set and the final results when given; in test mode outputCsvFile also
        /// receives one row per waterfall item.
        /// </summary>
        public static void LogWaterfallResults(TestWaterfall testWaterfall, AvailableMonitorType monitorType, PrimaryBaseSyntheticNodeTestResultsData resultsData,
            bool showWaterfall, string outputCsvFile, bool addAlertPerformance, ILogger log, LoggerOptions loggerOptions, byte transactionStepIndex, bool isStep, Results resultsPostWaterfalls)
        {
            if (testWaterfall == null) return;
            // An item with no metric is shown by its waterfall type. The query is lazy, so each
            // item's text is built again for the log and for the CSV.
            var items = testWaterfall.ListWaterfallItems.Select(item => item.WaterfallMetric?.ToString() ?? item.WaterfallTypeValue.ToString());
            if (showWaterfall && log != null)
            {
                // The step number is shown 1-based: transactionStepIndex 0 prints "STEP 1".
                var logText = new StringBuilder($"<< {monitorType.GetMonitorTypeAcronym()}{(isStep ? $" STEP {transactionStepIndex + 1}" : null)} WATERFALL >>");
                foreach (var item in items) logText.Append("\r\n").Append(item);
                // The alert block appears only when at least one alert group item triggered.
                if (addAlertPerformance && resultsData != null && 0 < resultsData.CountTriggeredAlertGroupItems)
                    logText.Append("\r\n<< ALERTS >>\r\n").Append(resultsData.GetTriggeredAlertGroupItemsString());
                if (resultsPostWaterfalls != null) logText.Append("\r\n<< RESULTS >>\r\n").Append(resultsPostWaterfalls);
                log.Info(logText.ToString());
            }
            // Each row is monitor type, raw 0-based step index, and the quoted item text with
            // embedded quotes doubled: a"b becomes "a""b". AppendAllLines creates the file if it
            // is missing.
            if (!string.IsNullOrEmpty(outputCsvFile))
                File.AppendAllLines(outputCsvFile, items.Select(item => $"{monitorType},{transactionStepIndex},\"{item.Replace("\"", "\"\"")}\""));
        }

        /// <summary>
        /// The layout is the base fields, an Int32 item count, then each item; Read consumes
        /// exactly this order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_listWaterfallItems.Count);
            foreach (var item in _listWaterfallItems) item.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            var count = reader.ReadInt32();
            // Cleared first, so reading into a used instance replaces its items rather than
            // appending to them.
            _listWaterfallItems.Clear();
            for (var i = 0; i < count; i++)
            {
                var item = new TestWaterfallItem();
                item.Read(reader);
                _listWaterfallItems.Add(item);
            }
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            // The header comes from the first item; an empty waterfall has no header, but the
            // footer is still emitted.
            return 0 < Count ? _listWaterfallItems[0].GetMonitorHeader(format) : string.Empty;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            foreach (var item in _listWaterfallItems) writer.Append(item.GetMonitorContent(format));
            return writer.ToString();
        }

        public override string GetMonitorFooter(MonitorFormat format) => "</table>";

        public bool Equals(TestWaterfall other)
        {
            // Equality is element by element and order-sensitive, so the same items in another
            // order are unequal.
            if (other == null || Count != other.Count) return false;
            for (var i = 0; i < Count; i++)
                if (!_listWaterfallItems[i].Equals(other._listWaterfallItems[i])) return false;
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as TestWaterfall);

        /// <summary>
        /// Equal waterfalls always have equal counts, so this agrees with Equals, though every list
        /// of the same length collides.
        /// </summary>
        public override int GetHashCode() => Count;

        public void Randomize(IDictionary<string, RandomizeParameter> parameters) => Randomize(parameters, false);

        /// <summary>
        /// Fills the list with random items; with applyWaterfallIndex the items are numbered in
        /// list order, as a domain waterfall read from an agent is.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters, bool applyWaterfallIndex)
        {
            _listWaterfallItems.Clear();
            var count = RandomizeUtility.RandomInt(parameters, RandomizeCountItems);
            for (var i = 0; i < count; i++)
            {
                var item = new TestWaterfallItem();
                item.Randomize(parameters);
                // Numbering follows list position, 0 for the first item; items without a metric
                // keep no index.
                if (applyWaterfallIndex && item.WaterfallMetric != null) item.WaterfallMetric.WaterfallIndex = (ushort)i;
                _listWaterfallItems.Add(item);
            }
        }
    }
}
