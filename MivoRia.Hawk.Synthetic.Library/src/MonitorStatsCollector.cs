using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Stores monitor stats for the correct monitor types
    /// </summary>
    public static class MonitorStatsCollector
    {
        private static object _lockList = new object();
        private static Dictionary<AvailableMonitorType, MonitorStats> _tempMonitorStatsDictionary = new Dictionary<AvailableMonitorType, MonitorStats>();

        /// <summary>
        /// reset the data
        /// </summary>
        public static void ClearStats()
        {            
            lock (_lockList)
            {
                _tempMonitorStatsDictionary.Clear();
            }
        }

        /// <summary>
        /// Get monitor stats
        /// </summary>
        /// <returns></returns>
        public static Dictionary<AvailableMonitorType, MonitorStats> GetLatestMonitorStats()
        {
            lock (_lockList)
            {
                // The dictionary is swapped out, so each call returns only the stats gathered
                // since the previous call. The returned object is no longer written to here.
                var result = _tempMonitorStatsDictionary;
                _tempMonitorStatsDictionary = new Dictionary<AvailableMonitorType, MonitorStats>();
                return result;
            }
        }

        /// <summary>
        /// Add the time to the monitortype
        /// </summary>
        /// <param name="monitorType">bit flags value</param>
        /// <param name="success">successful test run</param>
        /// <param name="isPageFailure">test was a page failure</param> 
        /// <param name="testRunTimeMs">time to run</param>
        public static void AddTestRunMetric(AvailableMonitorType monitorType, bool success, bool isPageFailure, int testRunTimeMs)
        {
            lock (_lockList)
            {
                // Add a metric to the temp collector
                if (!_tempMonitorStatsDictionary.TryGetValue(monitorType, out MonitorStats stats))
                {
                    stats = new MonitorStats();
                    _tempMonitorStatsDictionary.Add(monitorType, stats);
                }

                stats.TotalRuns++;
                // The time is in milliseconds and kept as an int, so the total can reach about
                // 24.8 days (2,147,483,647 ms) before it overflows.
                stats.TotalTestTime += testRunTimeMs;

                // The two flags are counted independently, so one run can count as both a failure
                // and a page failure.
                if (!success)
                {
                    stats.Failures++;
                }

                if (isPageFailure)
                {
                    stats.PageFailures++;
                }
            }
        }

        /// <summary>
        /// Averages come from these totals. For example, a TotalTestTime of 3000 over 4 TotalRuns
        /// gives a mean of 750 ms.
        /// </summary>
        public class MonitorStats
        {
            public int TotalTestTime;
            public int TotalRuns;
            public int Failures;
            public int PageFailures;
        }
    }
}
