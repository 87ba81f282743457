/*
 * Sums synthetic test counters from per-machine stats rows into one aggregate for a synthetic
 * location and monitor type, and records which machines contributed. GetKey builds the grouping
 * key from the same two ids through the flyweight helper, so rows that share a key can be merged
 * into one instance. The first Merge on an instance with location id 0 sets its identity; every
 * Merge then adds the row's counters and notes its machine name.
 */
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
{
	public class AlertReportSyntheticLocationMachineStatsAggData : ReportSyntheticLocationMachineStatsAggData
	{
		public AlertReportSyntheticLocationMachineStatsAggData()
		{
		}

        public AlertReportSyntheticLocationMachineStatsAggData(short syntheticLocationId, byte monitorTypeId)
            : base(syntheticLocationId, monitorTypeId)
        {
        }

        /// <summary>
        /// Identity starts unset here, so the Merge call below takes both ids from the row.
        /// </summary>
        public AlertReportSyntheticLocationMachineStatsAggData(DataObjectsEF.ReportSyntheticLocationMachineStats data)
		{
			Merge(data);
		}

		public static string GetKey(DataObjectsEF.ReportSyntheticLocationMachineStats data)
		{
			return ReportSyntheticLocationMachineStatsAggDataFlyweight.GetKey(data.SyntheticLocationId, data.MonitorTypeId);
		}

		public void Merge(DataObjectsEF.ReportSyntheticLocationMachineStats data)
		{
			// Identity comes from the first merged row only; later rows are not checked against
			// it, so callers must group rows by GetKey first.
			if (SyntheticLocationId == 0)
			{
				SyntheticLocationId = data.SyntheticLocationId;
				MonitorTypeId = data.MonitorTypeId;
            }

			CountTests += data.CountTests;
            CountTestsSsl += data.CountTestsSsl;
            CountFailuresConnection += data.CountFailuresConnection;
            CountFailuresDns += data.CountFailuresDns;
            CountFailuresSsl += data.CountFailuresSsl;
            CountFailuresWait += data.CountFailuresWait;
            CountFailuresResponse += data.CountFailuresResponse;
            CountFailuresSystemLimit += data.CountFailuresSystemLimit;
            CountFailuresOther += data.CountFailuresOther;
			// Keys are lowercased, so "Web01" and "web01" share one entry; the true value only
			// marks presence.
			DictionaryMachineNames[data.SyntheticMachineName.ToLowerInvariant()] = true;
        }
    }
}
