/*
 * Loads SLA purge items from the database into ReportFeederSLAPurgeItem objects and keeps them in
 * one process-wide instance. Init must be called once before Instance returns anything; it also
 * registers the job with the monitor. GetQuery picks either changed rows (delta) or all rows with
 * status 0 (full), limited to intervals overlapping the date window held in
 * _invalidDataContainerNew. After the items are loaded, LoadAssociatedData attaches each active
 * item's match records.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    public class ReportFeederSLAPurgeItemJob : ReportFeederDataIntervalBaseJob<MivoRia.Hawk.Common.DataObjectsEF.SLAPurgeItem, ReportFeederSLAPurgeItem>
    {
        /// <summary>
        /// Only DefaultInt of these limits is passed to the base constructor; AddParameters passes
        /// the whole set to AddParametersInternal.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxDaysLimits = new ConfigParameterIntegerLimits(1000, 40, 1500);

        private const string FeederFileName = "sla_purge_item.dat.gz";

        private static ReportFeederSLAPurgeItemJob _instance;
        public static ReportFeederSLAPurgeItemJob Instance => _instance;

        protected override AvailableObjectType ObjectType => AvailableObjectType.SLAPurgeItem;

        public override string MonitorRecordName => "sla-purge";
        public override string MonitorName => "sla-purge-item";

        protected ReportFeederSLAPurgeItemJob(bool useConnection, bool useConnectionWithDictionary, bool isUpdaterService, string feederFileName) : 
            base(useConnection, useConnectionWithDictionary, isUpdaterService, feederFileName, ParameterMaxDaysLimits.DefaultInt)
        {
            
        }

        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            AddParametersInternal(parameters, isHost, ParameterMaxDaysLimits);
        }
        public static ReportFeederSLAPurgeItemJob Init(bool useConnection, bool useConnectionWithDictionary, bool isUpdaterService)
        {
            // The lock lets only one thread create the instance; any later call throws
            // SingletonAlreadyInitializedException instead of replacing it.
            lock (_lockInvalidTestReportDataInterval)
            {
                if (_instance == null)
                {
                    _instance = new ReportFeederSLAPurgeItemJob(useConnection, useConnectionWithDictionary, isUpdaterService, FeederFileName);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        protected override ReportFeederSLAPurgeItem CreateFeederDataInterval(MivoRia.Hawk.Common.DataObjectsEF.SLAPurgeItem item) => new ReportFeederSLAPurgeItem(item);

        protected override ReportFeederSLAPurgeItem CreateFeederDataInterval(int id) => new ReportFeederSLAPurgeItem(id);

        protected override System.Linq.IQueryable<MivoRia.Hawk.Common.DataObjectsEF.SLAPurgeItem> GetQuery(IDbConnection conn, bool isDelta, DateTime maxChangeDatePrevUtc, DateTime utcNow)
        {
            var dc = FeederUtilityEF.GetHawkDataContextEF(conn, 300);
            var queryRet = dc.SLAPurgeItem;
            IQueryable<MivoRia.Hawk.Common.DataObjectsEF.SLAPurgeItem> queryRetFinal = null;

            if (isDelta)
            {
                // Delta load: rows changed in [maxChangeDatePrevUtc, utcNow) whose interval
                // overlaps the window from UtcDateMin to one day past UtcDateMax.
                queryRetFinal = queryRet.Where(c =>
                    c.ChangeDate >= maxChangeDatePrevUtc && c.ChangeDate < utcNow && c.IntervalStart < _invalidDataContainerNew.UtcDateMax.AddDays(1) && c.IntervalEnd >= _invalidDataContainerNew.UtcDateMin);
            }
            else
            {
                // Full load: only rows with StatusTypeId 0, with the same interval overlap test.
                queryRetFinal = queryRet.Where(c => c.StatusTypeId == 0 &&
                    c.IntervalStart <= _invalidDataContainerNew.UtcDateMax.AddDays(1) && c.IntervalEnd >= _invalidDataContainerNew.UtcDateMin);
            }
            return queryRetFinal;
        }

        protected override void LoadAssociatedData()
        {
            var loggerTimer = new LoggerTimer(Log);
            var countMatchRecords = _list.Count;
            var SLAPurgeItemId = 0;

            var dcm = FeederUtilityEF.GetHawkDataContextEF(Connection, 20);
            // The query is built once but captures the local SLAPurgeItemId; each foreach below
            // runs it again with the value set just before, so it fetches that item's match rows.
            var queryRetMatch = dcm.SLAPurgeItemMatch.Where(c => c.SLAPurgeItemId == SLAPurgeItemId);


            for (int i = 0; i < countMatchRecords; i++)
            {
                MivoRia.Hawk.Common.BackEndDataObjects.Reporting.ReportFeederSLAPurgeItem item = _list[i];

                // Inactive items get no match records, so IsMatch returns false for them.
                if (item.IsActive)
                {
                    SLAPurgeItemId = item.Id;

                    foreach (var sla in queryRetMatch)
                    {
                        bool bAdded = item.AddMatchRecord(new ReportFeederDataIntervalMatch(sla));
                        // AddMatchRecord returns false once an item holds MaxMatchRecords records;
                        // the remaining rows for that item are skipped.
                        if (!bAdded)
                            break;
                        // The counter totals the match records added across all items, not the
                        // items themselves.
                        loggerTimer.Counter++;
                    }
                }
            }
            loggerTimer.Stop();
        }
    }
}
