/*
 * Sets up bulk inserts of slippage report rows into either an hourly table or a minute-level
 * table, and gathers those rows from slippage job statistics before writing them. AggregateData is
 * called while the file is open for writing and only fills an in-memory cache keyed by interval,
 * location and monitor group. CloseWrite turns each cached stats item into one data record, writes
 * it when the file is OK, and then empties the cache. OpenWriteInitialize also empties the cache,
 * so nothing cached before an open reaches the next file.
 */
using System.Collections.Generic;
using MivoRia.Common.Data;
using static MivoRia.Common.Data.DbBulk;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    public class ReportSyntheticLocationSlippageFile : BinaryDbBulkFile<ReportSyntheticLocationSlippageData>
    {
        #region private

        private const string FilePrefix = "report_synthetic_location_slippage";
        private const string FiveMinAggFilePrefix = "report_synthetic_location_slippage_minute";

        /// <summary>
        /// Initial capacity of the cache dictionary, which is allocated on first use.
        /// </summary>
        private const int CapacityCache = 100001;

        private bool _byHour;
        private Dictionary<(System.DateTime ReportInterval, short SyntheticLocationId, byte MonitorGroupNumber), TestQueueSlippageNotificationJobStatsItem> _dictionaryCache;

        #endregion

        #region public

        public bool ByHour => _byHour;

        #endregion

        #region Constructors

        public ReportSyntheticLocationSlippageFile(bool byHour = true) : this(null, byHour) { }

        public ReportSyntheticLocationSlippageFile(string name, bool byHour = true)
        {
            Name = name;
            _byHour = byHour;
        }

        #endregion

        #region Overrides of BinaryDbBulkFile

        public override OperationType Operation => OperationType.Insert;

        /// <summary>
        /// The suffix includes MachineJobUtility.MachineId, so files for the same table coming from
        /// different machines differ by suffix.
        /// </summary>
        public override string Suffix => $"_m{MachineJobUtility.MachineId}";

        #endregion

        #region Overrides of IFile

        /// <summary>
        /// byHour chooses the table and is also passed into every record built in CloseWrite, so
        /// one instance writes rows of a single granularity.
        /// </summary>
        public override string TableName => _byHour ? FilePrefix : FiveMinAggFilePrefix;

        #endregion

        protected override void Prepare(MivoRia.Common.Data.DbBulk dbBulk)
        {
            // The key columns mirror both the cache key and the order in which the data record is
            // written; the three counts follow as optional columns.
            dbBulk.AddField(new DataField("report_interval", DataType.DateTime, DataField.ModifyFlags.IsKey, DataField.UpdateType.Normal, true));
            dbBulk.AddField(new DataField("synthetic_location_id", DataType.SmallInt, DataField.ModifyFlags.IsKey, DataField.UpdateType.Normal, true));
            dbBulk.AddField(new DataField("monitor_group_number", DataType.TinyInt, DataField.ModifyFlags.IsKey, DataField.UpdateType.Normal, true));
            dbBulk.AddField(new DataField("count_ok", DataType.Int, DataField.ModifyFlags.IsOptional | DataField.ModifyFlags.IsSelect, DataField.UpdateType.Standard, false, true));
            dbBulk.AddField(new DataField("count_slippage_request", DataType.Int, DataField.ModifyFlags.IsOptional | DataField.ModifyFlags.IsSelect, DataField.UpdateType.Standard, false, true));
            dbBulk.AddField(new DataField("count_slippage_response", DataType.Int, DataField.ModifyFlags.IsOptional | DataField.ModifyFlags.IsSelect, DataField.UpdateType.Standard, false, true));

            dbBulk.DoFailoverInsertsToUpdates = true;
            dbBulk.SkipSelectCheck = true;
            dbBulk.ThrowExceptionIfNoRecordsModified = false;
        }

        protected override void OpenWriteInitialize()
        {
            _dictionaryCache?.Clear();
            base.OpenWriteInitialize();
        }

        protected override void CloseWrite()
        {
            if (_dictionaryCache is { Count: > 0 })
            {
                // When the write has failed, the cached rows are dropped instead of being written,
                // but the cache is still cleared below.
                if (IsOK)
                {
                    foreach (KeyValuePair<(System.DateTime ReportInterval, short SyntheticLocationId, byte MonitorGroupNumber), TestQueueSlippageNotificationJobStatsItem> kvpCache in _dictionaryCache)
                    {
                        WriteData(new ReportSyntheticLocationSlippageData(kvpCache.Key.ReportInterval, kvpCache.Value, _byHour));
                    }
                }

                _dictionaryCache.Clear();
            }

            // The base close runs after the cached rows are written, so those rows land in this
            // file before it is closed.
            base.CloseWrite();
        }

        public void AggregateData(TestQueueSlippageNotificationJobStats stats)
        {
            System.DateTime timeIntervalUtc = stats.TimeIntervalUtc;
            IDictionary<int, TestQueueSlippageNotificationJobStatsItem> itemDictionary = stats.DictionaryItems;
            int itemDictionaryCount = itemDictionary?.Count ?? 0;
            if (0 < itemDictionaryCount)
            {
                // Allocated on the first call that brings any items.
                _dictionaryCache ??= new Dictionary<(System.DateTime ReportInterval, short SyntheticLocationId, byte MonitorGroupNumber), TestQueueSlippageNotificationJobStatsItem>(CapacityCache);
                foreach (KeyValuePair<int, TestQueueSlippageNotificationJobStatsItem> kvpItem in itemDictionary)
                {
                    TestQueueSlippageNotificationJobStatsItem item = kvpItem.Value;
                    // An item for which neither Has property is true is skipped and produces no
                    // row.
                    if (item.HasCountOKOrSlippageRecovered || item.HasSlippageRequestOrResponse)
                    {
                        (System.DateTime ReportInterval, short SyntheticLocationId, byte MonitorGroupNumber) key = (timeIntervalUtc, item.SyntheticLocationId, item.GroupNumber);
                        // Only one item is kept per interval, location and group. A later item
                        // replaces the cached one only if its OK-plus-recovered count is strictly
                        // larger, so with counts 3, 7 and 7 arriving in that order, the first 7 is
                        // kept. Request and response counts play no part in the choice.
                        if (!_dictionaryCache.TryGetValue(key, out TestQueueSlippageNotificationJobStatsItem value) || value.CountOKPlusSlippageRecovered < item.CountOKPlusSlippageRecovered)
                        {
                            _dictionaryCache[key] = item;
                        }
                    }
                }
            }
        }
    }
}
