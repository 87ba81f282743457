/*
 * Collects slippage stats per interval, location and group in memory, then writes them as binary
 * bulk rows for an insert-or-update into one of two tables. Callers open the file for writing and
 * call AggregateData any number of times; rows are emitted only at CloseWrite. The cache is
 * cleared when writing opens and again when it closes, so no state carries from one write session
 * into the next.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Data;
using MivoRia.Common.Data.DbBulk;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk;

public class ReportSyntheticLocationSlippageFile : BinaryDbBulkFile<ReportSyntheticLocationSlippageData>
{
    /// <summary>
    /// This flag picks the hourly table or the minute table, and is passed to each data row.
    /// </summary>
    private bool _byHour;
    private const string FilePrefix = "report_synthetic_location_slippage";
    private const string FiveMinAggFilePrefix = "report_synthetic_location_slippage_minute";
    /// <summary>
    /// Holds at most one stats item per (interval, location, group) key until CloseWrite turns each
    /// entry into a row.
    /// </summary>
    private Dictionary<(DateTime timeInterval, short locationId, byte groupNumber), TestQueueSlippageNotificationJobStatsItem> _dictionaryCache;
    private const int CapacityCache = 100000 + 1;

    public bool ByHour => _byHour;
    
    /// <summary>
    /// An existing row with the same key columns gets its counts replaced instead of causing a
    /// failed insert.
    /// </summary>
    public override OperationType Operation => OperationType.InsertIfNotExistOrUpdate;
    /// <summary>
    /// Adds the machine id to the file suffix.
    /// </summary>
    public override string Suffix => $"_m{MachineJobUtility.MachineId}";
    public override string TableName => _byHour ? FilePrefix : FiveMinAggFilePrefix;

    public ReportSyntheticLocationSlippageFile(bool byHour = true) : this(null, byHour)
    {
    }

    public ReportSyntheticLocationSlippageFile(string name, bool byHour = true)
    {
        Name = name;
        _byHour = byHour;
    }

    protected override void Prepare(MivoRia.Common.Data.DbBulk dbBulk)
    {
        // The three required fields flagged true form the row key. The three count fields are
        // modifiable and replaced on update.
        dbBulk.AddField(new DataField("report_interval", DataType.DateTime2, DataField.ModifyFlags.Required, DataField.UpdateType.None, true));
        dbBulk.AddField(new DataField("synthetic_location_id", DataType.SmallInt, DataField.ModifyFlags.Required, DataField.UpdateType.None, true));
        dbBulk.AddField(new DataField("monitor_group_number", DataType.TinyInt, DataField.ModifyFlags.Required, DataField.UpdateType.None, true));
        dbBulk.AddField(new DataField("count_ok", DataType.Int, DataField.ModifyFlags.Modifiable, DataField.UpdateType.Replace, false, true));
        dbBulk.AddField(new DataField("count_slippage_request", DataType.Int, DataField.ModifyFlags.Modifiable, DataField.UpdateType.Replace, false, true));
        dbBulk.AddField(new DataField("count_slippage_response", DataType.Int, DataField.ModifyFlags.Modifiable, DataField.UpdateType.Replace, false, true));

        // These settings let inserts that fail fall back to updates without a prior select, and an
        // update that changes no rows does not throw.
        dbBulk.DoFailoverInsertsToUpdates = true;
        dbBulk.SkipSelectCheck = true;
        dbBulk.ThrowExceptionIfNoRecordsModified = false;
    }

    protected override void OpenWriteInitialize()
    {
        // Clearing here drops entries left over from an earlier session before any new ones are
        // aggregated.
        _dictionaryCache?.Clear();
        base.OpenWriteInitialize();
    }
    
    protected override void CloseWrite()
    {
        // Cached rows are written only if the file is still OK. Otherwise they are discarded, but
        // the cache is cleared either way.
        if (0 < _dictionaryCache?.Count)
        {
            if (IsOK)
            {
                foreach (KeyValuePair<(DateTime timeInterval, short locationId, byte groupNumber), TestQueueSlippageNotificationJobStatsItem> kvp in _dictionaryCache)
                {
                    WriteData( new ReportSyntheticLocationSlippageData(kvp.Key.timeInterval, kvp.Value, _byHour) );
                }
            }
            
            _dictionaryCache.Clear();
        }

        base.CloseWrite();
    }

    /// <summary>
    /// Adds one stats snapshot to the cache. Null or empty item dictionaries are ignored, and the
    /// cache is created on first use.
    /// </summary>
    public void AggregateData(TestQueueSlippageNotificationJobStats stats)
    {
        DateTime timeInterval = stats.TimeIntervalUtc;
        var dictionaryItems = stats.DictionaryItems;
        int count = dictionaryItems?.Count ?? 0;
        if (0 < count)
        {
            _dictionaryCache ??= new Dictionary<(DateTime, short, byte), TestQueueSlippageNotificationJobStatsItem>(CapacityCache);
            TestQueueSlippageNotificationJobStatsItem itemStats, itemCache;
            (DateTime, short, byte) key;
            foreach (KeyValuePair<int, TestQueueSlippageNotificationJobStatsItem> kvp in dictionaryItems)
            {
                itemStats = kvp.Value;
                // Items with neither an OK/recovered count nor a slippage request or response are
                // skipped, so they never produce a row.
                if( !itemStats.HasCountOKOrSlippageRecovered 
                 && !itemStats.HasSlippageRequestOrResponse )
                {
                    continue;
                }
            
                key = (timeInterval, itemStats.SyntheticLocationId, itemStats.GroupNumber);
                // For each key, the item with the highest OK-plus-recovered count wins. For
                // example, given items with 5 and then 8, the 8 replaces the 5; a later item with
                // 8 leaves the stored one in place, because only a strictly greater count replaces
                // it.
                if (!_dictionaryCache.TryGetValue(key, out itemCache)
                 || itemCache.CountOKPlusSlippageRecovered < itemStats.CountOKPlusSlippageRecovered)
                {
                    _dictionaryCache[key] = itemStats;
                }
            }
        }
    }
}
