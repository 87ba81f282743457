/*
 * Loads log-normal Core Web Vitals parameters through the generic feeder and keeps a side cache
 * that holds, for each metric type, the entry with the latest month. The cache is rebuilt after
 * every feed read and after a unit test injects a dictionary, and GetMostRecentMetric answers from
 * it. A rebuild fills a fresh dictionary and swaps the reference under _lockDictionary. The
 * monitor page lists the cache under that same lock before it appends the base monitor output.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Feeder job for CoreWebVitalsLogNormalMetric - provides read-only access to the latest log-normal distribution parameters
    /// </summary>
    public class FeederCoreWebVitalsLogNormalMetricJob : FeederGenericJob<int, FeederCoreWebVitalsLogNormalMetric, CoreWebVitalsLogNormalMetric>
    {
        public new const string ClassName                       = "FeederCoreWebVitalsLogNormalMetricJob";
        private const    string FeederFileName                   = "feeder_core_web_vitals_log_normal_metric.dat.gz";

        public static FeederCoreWebVitalsLogNormalMetricJob Instance { get; private set; }

        /// <summary>
        /// Sends this feed to the partition updater services.
        /// </summary>
        public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed => FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices;

        /// <summary>
        /// Cache of the most recent metrics per metric_type_id for optimized lookup
        /// </summary>
        private Dictionary<short, FeederCoreWebVitalsLogNormalMetric> _dictionaryMostRecentMonthMetrics 
            = new Dictionary<short, FeederCoreWebVitalsLogNormalMetric>();

        public FeederCoreWebVitalsLogNormalMetricJob()
            : base(false)
        {
            FileName = FeederFileName;
            UseConnectionWithDictionary = true;
            AllowDeletedItemFeeds = false;
        }

        // Override methods from FeederGenericJob

        protected override bool DoWorkReading()
        {
            // The cache is rebuilt whether or not the base read succeeded, and the base result is
            // returned unchanged.
            var result = base.DoWorkReading();
            
            // Update the cache of most recent metrics after loading dictionary
            UpdateMostRecentMonthMetricsCache();
            
            return result;
        }

        public override void SetDictionaryForUnitTest(Dictionary<int, FeederCoreWebVitalsLogNormalMetric> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            UpdateMostRecentMonthMetricsCache();
        }

        /// <summary>
        /// Looks up the current cache reference without taking the lock. The enum is narrowed to
        /// short to match the cache keys, and a type with no entry returns the default value.
        /// </summary>
        public FeederCoreWebVitalsLogNormalMetric GetMostRecentMetric(AvailablePartitionTestReportMetricType metricTypeId)
        {
            _dictionaryMostRecentMonthMetrics.TryGetValue((short)metricTypeId, out FeederCoreWebVitalsLogNormalMetric metric);
            return metric;
        }

        private void UpdateMostRecentMonthMetricsCache()
        {
            // Built aside so that readers never see a partly filled cache.
            var newCache = new Dictionary<short, FeederCoreWebVitalsLogNormalMetric>();
            
            lock (_lockDictionary)
            {
                foreach (var metric in GetDictionaryValuesList())
                {
                    var metricTypeId = metric.MetricTypeId;
                    
                    // Keeps the later month for each type, and equal months keep the entry
                    // enumerated first; for example, months M and M+1 for one type leave the M+1
                    // entry.
                    if (!newCache.TryGetValue(metricTypeId, out var existingMetric) || 
                        metric.Month > existingMetric.Month)
                    {
                        newCache[metricTypeId] = metric;
                    }
                }

                _dictionaryMostRecentMonthMetrics = newCache;
            }
        }

        /// <summary>
        /// Get formatted monitoring content for web interface display
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            
            lock (_lockDictionary)
            {
                if (_dictionaryMostRecentMonthMetrics.Count > 0)
                {
                    html.Table().Tr()
                        .Th("Cached Metric Type")
                        .Th("Month")
                        .Th("Mean Desktop")
                        .Th("Sigma Desktop")
                        .Th("Mean Mobile")
                        .Th("Sigma Mobile")
                        .TrEnd();

                    foreach (var kvp in _dictionaryMostRecentMonthMetrics)
                    {
                        var metric = kvp.Value;
                        // Shows the enum name when the id maps to a defined member, and the raw
                        // number otherwise.
                        var metricTypeEnum = Enum.IsDefined(typeof(AvailablePartitionTestReportMetricType), (int)metric.MetricTypeId) 
                            ? ((AvailablePartitionTestReportMetricType)metric.MetricTypeId).ToString() 
                            : metric.MetricTypeId.ToString();

                        // Shows the month as yyyy-MM and the four distribution values with two
                        // decimals.
                        html.Tr()
                            .Td(metricTypeEnum)
                            .Td(metric.Month.ToString("yyyy-MM"))
                            .Td(metric.MeanDesktop.ToString("F2"))
                            .Td(metric.StandardDeviationDesktop.ToString("F2"))
                            .Td(metric.MeanMobile.ToString("F2"))
                            .Td(metric.StandardDeviationMobile.ToString("F2"))
                            .TrEnd();
                    }

                    html.TableEnd().Hr(2);
                }
            }
            
            // The base monitor output follows the cache table, which is left out when the cache is
            // empty.
            html.Append(base.GetMonitorContent(format));
            return html.ToString();
        }
    }
}
