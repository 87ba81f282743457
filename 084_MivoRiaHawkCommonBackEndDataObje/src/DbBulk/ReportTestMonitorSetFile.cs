/*
 * Collects ReportTestMonitorSetData records in a keyed cache during a write session and flushes
 * them as inserts into the report_test_monitor_set table when the session closes. One Aggregate
 * overload creates or updates a record per quarter hour, location and monitor set from node health
 * statistics; the other only fills CountTestsUnique on records that already exist. Unique counts
 * must therefore be applied after the node data and before CloseWrite, since records still lacking
 * a unique count are skipped outside unit test mode. OpenWriteInitialize empties the cache so that
 * each session starts fresh.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Data;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    public class ReportTestMonitorSetFile : BinaryDbBulkFile<ReportTestMonitorSetData>
    {
        private const string FilePrefix = "report_test_monitor_set";

        private const int CapacityCacheDefault = (100)*1000 + 1;
        private const int CapacityCacheMin = 101;
        private int _capacity;

        /// <summary>
        /// Exposes the live cache, which stays null until the first node-data Aggregate call
        /// creates it.
        /// </summary>
        public Dictionary<string, ReportTestMonitorSetData> DictionaryMonitorSetDataForUnitTest => _dictionaryCache;

        /// <summary>
        /// Gets or sets a flag indicating that this file is in unit test mode.
        /// Normally, records with null CountTestsUnique are not written out.
        /// </summary>
        public bool IsInUnitTestMode { get; set; }
        private Dictionary<string, ReportTestMonitorSetData> _dictionaryCache;

        public override string TableName => FilePrefix;

        public override MivoRia.Common.Data.DbBulk.OperationType Operation => MivoRia.Common.Data.DbBulk.OperationType.Insert;

        public ReportTestMonitorSetFile() : this(null)
        {
        }

        public ReportTestMonitorSetFile(string name, int capacityOverride = 0)
        {
            Name = name;

            // The override is clamped into 101..100,001: the default argument 0 gives 101, and
            // 500,000 gives 100,001. The value is only the initial dictionary capacity, not a
            // limit on entries.
            _capacity = Math.Min(CapacityCacheDefault, Math.Max(CapacityCacheMin, capacityOverride));
        }

        protected override void Prepare(MivoRia.Common.Data.DbBulk dbBulk)
        {
            // The three PrimaryKey fields are the same interval, monitor set and location values
            // that GetKey combines, so each cached record corresponds to one table row.
            dbBulk.AddField(new DataField("report_interval", DataType.DataTypeDateTime, DataField.ModifyFlags.PrimaryKey));
            dbBulk.AddField(new DataField("synthetic_monitor_set_id", DataType.DataTypeInt32, DataField.ModifyFlags.PrimaryKey));
            dbBulk.AddField(new DataField("synthetic_location_id", DataType.DataTypeInt32, DataField.ModifyFlags.PrimaryKey));
            dbBulk.AddField(new DataField("count_tests", DataType.DataTypeInt32, DataField.ModifyFlags.Always, DataField.UpdateType.Increment, false, false));
            dbBulk.AddField(new DataField("count_tests_failed", DataType.DataTypeInt32, DataField.ModifyFlags.Always, DataField.UpdateType.Increment, false, false));
            dbBulk.AddField(new DataField("total_time_msec", DataType.DataTypeInt64, DataField.ModifyFlags.Always, DataField.UpdateType.Increment, false, false));
            dbBulk.AddField(new DataField("count_tests_unique", DataType.DataTypeInt32, DataField.ModifyFlags.Always, DataField.UpdateType.Increment, false));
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
            // Records are written only while IsOK holds, but the cache is cleared either way, so a
            // failed session leaves no records behind for the next one.
            if (0 < (_dictionaryCache?.Count ?? 0))
            {
                if (IsOK)
                {
                    foreach (var value in _dictionaryCache.Values)
                        if (value.CountTestsUnique != null || IsInUnitTestMode)
                            WriteData(value);
                }
                _dictionaryCache.Clear();
            }

            base.CloseWrite();
        }

        public void Aggregate(Int16 syntheticLocationId, SyntheticNodeMachineHealthData nodeData)
        {
            var timestamp = nodeData.TimestampUtc;
            var dictionaryStatsData = nodeData.DictionaryMonitorStatsData;
            var statsDataCount = dictionaryStatsData?.Count ?? 0;

            var feederLocationJob = FeederSyntheticLocationJob.Instance;
            var feederMonitorSetJob = FeederSyntheticMonitorSetJob.Instance;
            // Returns without caching anything when there are no statistics, when either feeder
            // singleton has not been initialized, or when the location feeder does not know the
            // location id.
            if (statsDataCount == 0 || feederLocationJob == null || feederMonitorSetJob == null) return;

            var synLocation = feederLocationJob[syntheticLocationId];
            if (synLocation == null) return;

            if (_dictionaryCache == null)
                _dictionaryCache = new Dictionary<string, ReportTestMonitorSetData>(_capacity);
            // A location with a monitor package id counts as SaaS, and that flag selects the
            // monitor-set lookup; a lookup result of 0 means no monitor set, and that statistic is
            // skipped.
            var isSaas = synLocation.SyntheticMonitorPackageId != null;

            foreach (var monitorStats in dictionaryStatsData)
            {
                var monitorSetId = feederMonitorSetJob.GetMonitorSetId(monitorStats.Key, isSaas);
                if (monitorSetId == 0) continue;
                var key = ReportTestMonitorSetData.GetKey(timestamp, monitorSetId, syntheticLocationId);
                ReportTestMonitorSetData reportMonitorSet = null;
                // Statistics for the same quarter hour, location and monitor set fold into one
                // shared record.
                if (!_dictionaryCache.TryGetValue(key, out reportMonitorSet))
                {
                    reportMonitorSet = new ReportTestMonitorSetData(timestamp, monitorSetId, syntheticLocationId);
                    _dictionaryCache.Add(key, reportMonitorSet);
                }

                //Aggregate values into the combined model object
                reportMonitorSet.Aggregate(monitorStats.Value);
            }
        }

        public int Aggregate(SyntheticNodeMonitorSetStatsData data)
        {
            // Returns 0 when no node data has created the cache yet or when there are no timestamp
            // entries. Otherwise it overwrites CountTestsUnique on matching records and returns
            // how many matched, with data.NodeId taking the location position in the key; entries
            // without a cached record are ignored.
            if (_dictionaryCache == null) return 0;

            var nodeId = data.NodeId;
            var monitorSetId = data.MonitorSetId;
            var dictionaryTimestampToUniqueTests = data.DictionaryTimestampToUniqueTests;
            var statsDataCount = dictionaryTimestampToUniqueTests?.Count ?? 0;

            if (statsDataCount == 0) return 0;

            int count = 0;
            foreach (var timestampAndTest in dictionaryTimestampToUniqueTests)
            {
                var key = ReportTestMonitorSetData.GetKey(timestampAndTest.Key, monitorSetId, nodeId);
                if (_dictionaryCache.TryGetValue(key, out var m))
                {
                    m.CountTestsUnique = timestampAndTest.Value;
                    count++;
                }
            }
            return count;
        }
    }
}
