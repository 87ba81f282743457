/*
 * Answers yes/no questions about report metric types and metric data types so callers can decide
 * how a metric is stored, filtered or shown. Every method is a pure lookup over enum values and
 * keeps no per-call state. Two methods also call ReportTypeUtility, so for those metrics the
 * answer depends on the report type as well as the metric type. The floating-point check falls
 * back to the percentage set, which ties the results of those two checks together. The timing
 * check reads its own separate set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Holds only static lookups, so the class is never instantiated. The only shared state is the
    /// two readonly sets declared further down, and their contents drive the percentage,
    /// floating-point and timing checks.
    /// </summary>
    public static class MetricUtility
    {
        /// <summary>
        /// Maps a metric type, optionally narrowed by a report type, to a flag that says the metric
        /// uses only the counter data type. Most listed metrics ignore reportType. Three metric
        /// types look at it, and ItemErrors and Items return false when it is null.
        /// </summary>
        public static Boolean DoesMetricTypeOnlyUseDataTypeCounter(AvailablePartitionTestReportMetricType metricType, AvailablePartitionTestReportType? reportType = null)
        {
            // Starts false so that any metric type the switch does not match, and any unlisted
            // case left without a report type, reports false.
            Boolean ret = false;
            // The switch has no default branch; unmatched values fall through to the final return
            // with ret still false.
            switch (metricType)
            {
                // AlertTriggerTotal is the only case that is true when no report type is given.
                case AvailablePartitionTestReportMetricType.AlertTriggerTotal:
                    // Traced: reportType null makes HasValue false, so the result is !(false) =
                    // true. Alerts gives !(true) = false. Any other report type gives !(false) =
                    // true.
                    ret = !(reportType.HasValue && reportType.Value == AvailablePartitionTestReportType.Alerts);
                    break;

                // ItemErrors depends on the report type: with none supplied it stays false.
                case AvailablePartitionTestReportMetricType.ItemErrors:
                    // The HasValue guard keeps reportType.Value from throwing
                    // InvalidOperationException on a null nullable.
                    if (reportType.HasValue)
                    {
                        // The result is true when ReportTypeUtility classifies the report type
                        // with IsGlimpseWebAnyReportType, or when the report type is exactly
                        // Request.
                        ret = (ReportTypeUtility.IsGlimpseWebAnyReportType(reportType.Value) ||
                               reportType.Value == AvailablePartitionTestReportType.Request);
                    }
                    break;

                // Items defers entirely to ReportTypeUtility.IsRequestReportType and is false
                // without a report type.
                case AvailablePartitionTestReportMetricType.Items:
                    if (reportType.HasValue)
                    {
                        ret = ReportTypeUtility.IsRequestReportType(reportType.Value);
                    }
                    break;

                // Each of the stacked labels down to UniqueHopAddresses shares one body, so every
                // one of them returns true whatever reportType holds. To add a counter-only metric
                // that needs no report type, add its label to this group.
                case AvailablePartitionTestReportMetricType.PageViews:
                case AvailablePartitionTestReportMetricType.PageViewsIncomplete:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageLoadErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithObjectLoadErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithScriptErrors:
                case AvailablePartitionTestReportMetricType.Exits:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageDnsErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageConnectionErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageSslErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageResponseErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageContentErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithObjectContentSystemErrors:
                // The four metrics that IsMetricTypeAvailabilityBased recognises all appear in
                // this group: AvailabilityPagePct, AvailabilityContentPct,
                // AvailabilityTransactionStepPct and BgpReachabilityPct. Each of them is therefore
                // counter-only as well.
                case AvailablePartitionTestReportMetricType.AvailabilityPagePct:
                case AvailablePartitionTestReportMetricType.AvailabilityContentPct:
                case AvailablePartitionTestReportMetricType.ItemsCachedPct:
                case AvailablePartitionTestReportMetricType.PageViewsWithVerifyOnError:
                case AvailablePartitionTestReportMetricType.PageViewsWithCookieCollections:
                case AvailablePartitionTestReportMetricType.PageViewsWithScreenCapture:
                case AvailablePartitionTestReportMetricType.ExitPct:
                case AvailablePartitionTestReportMetricType.AvailabilityTransactionStepPct:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageTimeoutErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithHostCollections:
                case AvailablePartitionTestReportMetricType.PageViewsWithContentZones:
                case AvailablePartitionTestReportMetricType.ImpactTimePct:
                case AvailablePartitionTestReportMetricType.PageViewsWithFilmStrip:
                case AvailablePartitionTestReportMetricType.UniqueUsers:
                case AvailablePartitionTestReportMetricType.Visits:
                case AvailablePartitionTestReportMetricType.PagesPerVisit:
                case AvailablePartitionTestReportMetricType.Conversions:
                case AvailablePartitionTestReportMetricType.ConversionRate:
                case AvailablePartitionTestReportMetricType.UniqueTestRuns:
                case AvailablePartitionTestReportMetricType.DownTimePct:
                case AvailablePartitionTestReportMetricType.ImpactTimePctSelf:
                case AvailablePartitionTestReportMetricType.ImpactTimePctThirdParty:
                case AvailablePartitionTestReportMetricType.UniqueNodes:
                case AvailablePartitionTestReportMetricType.UniqueASNs:
                case AvailablePartitionTestReportMetricType.UniqueCities:
                case AvailablePartitionTestReportMetricType.UniqueCountries:
                case AvailablePartitionTestReportMetricType.AdjustedAvailabilityPagePct:
                case AvailablePartitionTestReportMetricType.PageViewsPurged:
                case AvailablePartitionTestReportMetricType.PageAborts:
                case AvailablePartitionTestReportMetricType.Waterfalls:
                case AvailablePartitionTestReportMetricType.AlertsCritical:
                case AvailablePartitionTestReportMetricType.AlertsWarning:
                case AvailablePartitionTestReportMetricType.AlertsImproved:
                case AvailablePartitionTestReportMetricType.SessionTerminations:
                case AvailablePartitionTestReportMetricType.SessionTerminationsPct:
                case AvailablePartitionTestReportMetricType.BgpAnnouncements:
                case AvailablePartitionTestReportMetricType.BgpWithdrawals:
                case AvailablePartitionTestReportMetricType.BgpEvents:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageUnavailable:
                case AvailablePartitionTestReportMetricType.BgpReachabilityPct:
                case AvailablePartitionTestReportMetricType.TotalRuns:
                case AvailablePartitionTestReportMetricType.PageViewsWithTraceRouteLoops:
                case AvailablePartitionTestReportMetricType.PingPacketsSent:
                case AvailablePartitionTestReportMetricType.PingPacketsSuccess:
                case AvailablePartitionTestReportMetricType.DeadClicks:
                case AvailablePartitionTestReportMetricType.ErrorClicks:
                case AvailablePartitionTestReportMetricType.RageClicks:
                case AvailablePartitionTestReportMetricType.ThrashedCursor:
                case AvailablePartitionTestReportMetricType.ThrashedCursorPct:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageTransactionErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageOtherErrors:
                case AvailablePartitionTestReportMetricType.CrashCount:
                case AvailablePartitionTestReportMetricType.BgpPathChanges:
                case AvailablePartitionTestReportMetricType.UniqueHopAddresses:
                    ret = true;
                    break;
            }

            // Single exit point; ret is either the false default or the value set by the matched
            // case.
            return ret;
        }

        /// <summary>
        /// True only for the six Apdex data type values named in the condition. Every other data
        /// type, including ones added to the enum later, yields false.
        /// </summary>
        public static Boolean IsDataTypeApdexBased(AvailablePartitionTestReportMetricDataType dataType)
        {
            var ret = false;

            // Plain equality checks against each enum member; any new Apdex variant must be added
            // here by hand to be recognised.
            if (dataType == AvailablePartitionTestReportMetricDataType.Apdex ||
                dataType == AvailablePartitionTestReportMetricDataType.Apdex0 ||
                dataType == AvailablePartitionTestReportMetricDataType.Apdex187 ||
                dataType == AvailablePartitionTestReportMetricDataType.Apdex250 ||
                dataType == AvailablePartitionTestReportMetricDataType.Apdex1000 ||
                dataType == AvailablePartitionTestReportMetricDataType.ApdexAll)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// True for exactly four percentage metrics, and false for every other metric, including
        /// other names ending in Pct such as DownTimePct or ExitPct.
        /// </summary>
        public static Boolean IsMetricTypeAvailabilityBased(AvailablePartitionTestReportMetricType metricType)
        {
            var ret = false;

            if (metricType == AvailablePartitionTestReportMetricType.AvailabilityPagePct ||
                metricType == AvailablePartitionTestReportMetricType.AvailabilityContentPct ||
                metricType == AvailablePartitionTestReportMetricType.AvailabilityTransactionStepPct ||
                metricType == AvailablePartitionTestReportMetricType.BgpReachabilityPct)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// True only for the self and third-party impact-time metrics; plain ImpactTimePct is not
        /// included. Both of these metrics also appear in the unfilterable list of
        /// IsMetricTypeFilterableBySLA, so that method returns false for them.
        /// </summary>
        public static Boolean IsMetricTypeDependentOnSLAPurges(AvailablePartitionTestReportMetricType metricType)
        {
            return metricType == AvailablePartitionTestReportMetricType.ImpactTimePctSelf ||
                   metricType == AvailablePartitionTestReportMetricType.ImpactTimePctThirdParty;
        }

        /// <summary>
        /// Inverse default: every metric counts as filterable unless it is listed in the switch.
        /// Traced: Visits is not listed, so the result is true, while PageViews matches a label and
        /// gives false.
        /// </summary>
        public static Boolean IsMetricTypeFilterableBySLA(AvailablePartitionTestReportMetricType metricType)
        {
            // Starting at true means unlisted metric types, including ones added to the enum
            // without updating this switch, are treated as filterable.
            var ret = true;

            // Like the counter check, this switch has no default; only the grouped labels change
            // the result.
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.PageViews:
                case AvailablePartitionTestReportMetricType.PageViewsIncomplete:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageLoadErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithObjectLoadErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithScriptErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageDnsErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageConnectionErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageSslErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageResponseErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageContentErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithObjectContentSystemErrors:
                case AvailablePartitionTestReportMetricType.AvailabilityPagePct:
                case AvailablePartitionTestReportMetricType.AvailabilityContentPct:
                case AvailablePartitionTestReportMetricType.PageViewsWithVerifyOnError:
                case AvailablePartitionTestReportMetricType.PageViewsWithCookieCollections:
                case AvailablePartitionTestReportMetricType.PageViewsWithScreenCapture:
                case AvailablePartitionTestReportMetricType.AvailabilityTransactionStepPct:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageTimeoutErrors:
                case AvailablePartitionTestReportMetricType.PageViewsWithHostCollections:
                case AvailablePartitionTestReportMetricType.PageViewsWithContentZones:
                case AvailablePartitionTestReportMetricType.ImpactTimePct:
                case AvailablePartitionTestReportMetricType.PageViewsWithFilmStrip:
                case AvailablePartitionTestReportMetricType.DownTimePct:
                case AvailablePartitionTestReportMetricType.ImpactTimePctSelf:
                case AvailablePartitionTestReportMetricType.ImpactTimePctThirdParty:
                case AvailablePartitionTestReportMetricType.PageViewsWithPageUnavailable:
                case AvailablePartitionTestReportMetricType.BgpReachabilityPct:
                case AvailablePartitionTestReportMetricType.PageViewsWithTraceRouteLoops:
                    // Every listed label shares this one assignment. To make a metric
                    // unfilterable, add its label to the group above.
                    ret = false;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// This set holds the metric types that count as percentages. It is read by
        /// IsMetricTypePercentageBased and, as a fallback, by IsMetricTypeFloatingPointBased.
        /// Readonly only fixes the reference; the set's contents are what both methods depend on,
        /// and HashSet.Contains keeps each lookup constant-time on average.
        /// </summary>
        private static readonly HashSet<AvailablePartitionTestReportMetricType> SetMetricTypesPercentageBased = new HashSet<AvailablePartitionTestReportMetricType>();
        /// <summary>
        /// Checks an explicit list first and falls back to the percentage set. As a result, any
        /// metric for which IsMetricTypePercentageBased is true is also floating-point based.
        /// Traced: Jitter matches a label and returns true at once, while a metric absent from the
        /// list returns whatever SetMetricTypesPercentageBased.Contains reports.
        /// </summary>
        public static Boolean IsMetricTypeFloatingPointBased(AvailablePartitionTestReportMetricType metricType)
        {
            // Each branch returns directly, so there is no result variable and no fall-through to
            // a later statement.
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.TotalPageThroughput:
                case AvailablePartitionTestReportMetricType.Throughput:

                case AvailablePartitionTestReportMetricType.StreamingDroppedFrames:
                case AvailablePartitionTestReportMetricType.SalesRevenue:
                case AvailablePartitionTestReportMetricType.BytesReceiveAvg:
                case AvailablePartitionTestReportMetricType.BytesSendAvg:
                case AvailablePartitionTestReportMetricType.ConnectTimeAvg:
                case AvailablePartitionTestReportMetricType.DnsTimeAvg:
                case AvailablePartitionTestReportMetricType.FullConnectTimeAvg:
                case AvailablePartitionTestReportMetricType.ReceiveTimeAvg:
                case AvailablePartitionTestReportMetricType.SslTimeAvg:
                case AvailablePartitionTestReportMetricType.TotalLoadTimePageAvg:
                case AvailablePartitionTestReportMetricType.WaitTimeAvg:
                case AvailablePartitionTestReportMetricType.MaxReceiveRate:
                case AvailablePartitionTestReportMetricType.MaxTransmitRate:
                case AvailablePartitionTestReportMetricType.SignalQuality:
                case AvailablePartitionTestReportMetricType.ExpirationTime:
                case AvailablePartitionTestReportMetricType.LinkQuality:
                case AvailablePartitionTestReportMetricType.Rssi:
                case AvailablePartitionTestReportMetricType.RssiMax:
                case AvailablePartitionTestReportMetricType.AverageFramesPerSecond:
                case AvailablePartitionTestReportMetricType.Jitter:
                case AvailablePartitionTestReportMetricType.DownloadBandwidth:
                case AvailablePartitionTestReportMetricType.UploadBandwidth:
                case AvailablePartitionTestReportMetricType.EndpointAppScore:
                case AvailablePartitionTestReportMetricType.EndpointDeviceScore:
                case AvailablePartitionTestReportMetricType.NetworkScore:
                case AvailablePartitionTestReportMetricType.CumulativeLayoutShift:
                case AvailablePartitionTestReportMetricType.CpuUsage:
                case AvailablePartitionTestReportMetricType.MemoryUsage:
                case AvailablePartitionTestReportMetricType.LighthousePerformanceScore:
                case AvailablePartitionTestReportMetricType.LighthouseAccessiblityScore:
                case AvailablePartitionTestReportMetricType.LighthouseBestPracticesScore:
                case AvailablePartitionTestReportMetricType.LighthousePwaScore:
                case AvailablePartitionTestReportMetricType.LighthouseSeoScore:
                case AvailablePartitionTestReportMetricType.CpuEvaluateScript:
                case AvailablePartitionTestReportMetricType.Cpuv8Compile:
                case AvailablePartitionTestReportMetricType.CpuParseHTML:
                case AvailablePartitionTestReportMetricType.CpuParseAuthorStyleSheet:
                case AvailablePartitionTestReportMetricType.CpuUpdateLayoutTree:
                case AvailablePartitionTestReportMetricType.CpuLayout:
                case AvailablePartitionTestReportMetricType.CpuPaint:
                case AvailablePartitionTestReportMetricType.CpuFunctionCall:
                case AvailablePartitionTestReportMetricType.CpuFireAnimationFrame:
                case AvailablePartitionTestReportMetricType.CpuXhrLoad:
                case AvailablePartitionTestReportMetricType.CpuIdle:
                case AvailablePartitionTestReportMetricType.FullyLoadedCpuTime:
                case AvailablePartitionTestReportMetricType.FullyLoadedCpuPct:
                case AvailablePartitionTestReportMetricType.DomElements:
                case AvailablePartitionTestReportMetricType.EffectiveBpsDoc:
                case AvailablePartitionTestReportMetricType.LongJsTaskTime:
                case AvailablePartitionTestReportMetricType.LongJsTaskCount:
                case AvailablePartitionTestReportMetricType.LongestJsTaskTime:
                case AvailablePartitionTestReportMetricType.RenderBlockingCss:
                case AvailablePartitionTestReportMetricType.RenderBlockingJs:
                case AvailablePartitionTestReportMetricType.SyntheticExperienceScore:
                case AvailablePartitionTestReportMetricType.PingPacketLossPctPerRun:
                    return true;
                // The default branch is what makes the percentage set a subset of the
                // floating-point answer. Removing it would report every percentage metric missing
                // from the explicit list as not floating-point.
                default:
                    return SetMetricTypesPercentageBased.Contains(metricType);
            }
        }

        /// <summary>
        /// Reads the same set used as the floating-point fallback. Any metric added to
        /// SetMetricTypesPercentageBased therefore changes the result of both methods.
        /// </summary>
        public static Boolean IsMetricTypePercentageBased(AvailablePartitionTestReportMetricType metricType)
        {
            return SetMetricTypesPercentageBased.Contains(metricType);
        }

        /// <summary>
        /// A separate set of timing metric types, read only by IsMetricTypeTimingBased. Its
        /// contents do not affect the floating-point or percentage checks.
        /// </summary>
        private static readonly HashSet<AvailablePartitionTestReportMetricType> SetMetricTypesTimingBased = new HashSet<AvailablePartitionTestReportMetricType>();
        /// <summary>
        /// Returns true exactly when the metric type is a member of SetMetricTypesTimingBased.
        /// </summary>
        public static Boolean IsMetricTypeTimingBased(AvailablePartitionTestReportMetricType metricType)
        {
            return SetMetricTypesTimingBased.Contains(metricType);
        }
    }
}
