/*
 * Answers yes-or-no questions about report metric types and metric data types, each by mapping the
 * enum value through a switch or a set lookup. One method also takes an optional report type that
 * can change the answer for a few metrics. Nothing is shared between calls except two static hash
 * sets: one backs the percentage check and the other the timing check. The floating-point check
 * falls back to the percentage set, so any metric in that set counts as floating point as well.
 * The methods only read, so they can be called in any order.
 */
using System.Collections.Generic;


namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
  /// <summary>
  /// Static helpers with no instance state; report code can call them to decide how a metric's
  /// values are stored, shown or filtered.
  /// </summary>
  public static class MetricUtility
  {
    /// <summary>
    /// Returns true when the metric is counted only through the counter data type; the optional
    /// report type matters just for AlertTriggerTotal, ItemErrors and Items, and is ignored for
    /// every other metric.
    /// </summary>
    public static bool DoesMetricTypeOnlyUseDataTypeCounter(AvailablePartitionTestReportMetricType metricType, AvailablePartitionTestReportType? reportType = null)
    {
      // Starts false so any metric not named in a case, including any enum value added later,
      // reports as not counter-only.
      bool ret = false;
      switch(metricType)
      {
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
          // Every label above falls through to this line, so each listed metric is counter-only
          // whatever report type is passed, null included.
          ret = true;
          break;
        case AvailablePartitionTestReportMetricType.AlertTriggerTotal:
          // A missing report type counts as "not Alerts", so null gives true; for example Alerts
          // gives false, and any other report type gives true.
          ret = !reportType.HasValue || reportType.Value != AvailablePartitionTestReportType.Alerts;
          break;
        // Unlike AlertTriggerTotal, a null report type leaves the result false here, because the
        // if skips the assignment.
        case AvailablePartitionTestReportMetricType.ItemErrors:
          // True for any report type the Glimpse web check accepts, or for Request; for example a
          // null report type stays false and Request gives true.
          if(reportType != null) 
            ret = ReportTypeUtility.IsGlimpseWebAnyReportType(reportType.Value) || reportType.Value == AvailablePartitionTestReportType.Request;
          break;
        // Counter-only just for report types the request check accepts; a null report type leaves
        // the result false.
        case AvailablePartitionTestReportMetricType.Items:
          if (reportType != null)
            ret = ReportTypeUtility.IsRequestReportType(reportType.Value);
          break;
      }
      // Single exit point; the value is whatever the matching case set, or false when no case
      // matched.
      return ret;
    }

    /// <summary>
    /// True only for the six Apdex data types, the plain one, the one- to four-second variants and
    /// ApdexAll; every other data type gives false.
    /// </summary>
    public static bool IsDataTypeApdexBased(AvailablePartitionTestReportMetricDataType dataType)
    {
      bool isApdexBased = false;

      switch(dataType)
      {
        case AvailablePartitionTestReportMetricDataType.Apdex:
        case AvailablePartitionTestReportMetricDataType.Apdex1Second:
        case AvailablePartitionTestReportMetricDataType.Apdex2Second:
        case AvailablePartitionTestReportMetricDataType.Apdex3Second:
        case AvailablePartitionTestReportMetricDataType.Apdex4Second:
        case AvailablePartitionTestReportMetricDataType.ApdexAll:
          isApdexBased = true;
          break;
      }

      return isApdexBased;
    }
    /// <summary>
    /// True for the four percentage metrics listed here: page, content and transaction-step
    /// availability plus BGP reachability; all other metrics give false.
    /// </summary>
    public static bool IsMetricTypeAvailabilityBased(AvailablePartitionTestReportMetricType metricType)
    {
      bool isAvailabilityBased = false;

      switch(metricType)
      {
        case AvailablePartitionTestReportMetricType.AvailabilityPagePct:
        case AvailablePartitionTestReportMetricType.AvailabilityContentPct:
        case AvailablePartitionTestReportMetricType.AvailabilityTransactionStepPct:
        case AvailablePartitionTestReportMetricType.BgpReachabilityPct:
          isAvailabilityBased = true;
          break;
      }

      return isAvailabilityBased;
    }

    /// <summary>
    /// True only for the two metrics whose values rely on SLA purge data, the adjusted page
    /// availability and the purged page view count.
    /// </summary>
    public static bool IsMetricTypeDependentOnSLAPurges(AvailablePartitionTestReportMetricType metricType)
    {
      bool isDependentOnPurges;

      switch(metricType)
      {
        case AvailablePartitionTestReportMetricType.AdjustedAvailabilityPagePct:
        case AvailablePartitionTestReportMetricType.PageViewsPurged:
          isDependentOnPurges = true;
          break;
        // The explicit default assigns the local on every path; without it the compiler would
        // reject reading an unassigned variable at the return.
        default:
          isDependentOnPurges = false;
          break;
      }
      return isDependentOnPurges;
    }

    /// <summary>
    /// Opposite default to the other predicates: a metric is filterable by SLA unless it is listed
    /// below, so an unlisted or new metric is treated as filterable.
    /// </summary>
    public static bool IsMetricTypeFilterableBySLA(AvailablePartitionTestReportMetricType metricType)
    {
      // Starts true, so only the listed cases turn the answer off.
      bool isFilterableBySLA = true;

      switch(metricType)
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
        case AvailablePartitionTestReportMetricType.AvailabilityTransactionStepPct:
        case AvailablePartitionTestReportMetricType.PageViewsWithVerifyOnError:
        case AvailablePartitionTestReportMetricType.PageViewsWithCookieCollections:
        case AvailablePartitionTestReportMetricType.PageViewsWithScreenCapture:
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
          // The two purge-based metrics, AdjustedAvailabilityPagePct and PageViewsPurged, are not
          // in this list, so they stay filterable by SLA.
          isFilterableBySLA = false;
          break;
      }
      return isFilterableBySLA;
    }//ends bool isMetricTypeFilterableBySLA()

    /// <summary>
    /// Decides whether a metric's values are kept as floating point; it first checks a fixed list
    /// of averages, rates, scores and CPU timings, then falls back to the percentage set.
    /// </summary>
    public static bool IsMetricTypeFloatingPointBased(AvailablePartitionTestReportMetricType metricType)
    {
      switch (metricType) {
        case AvailablePartitionTestReportMetricType.TotalPageThroughput:
        case AvailablePartitionTestReportMetricType.Throughput:
        case AvailablePartitionTestReportMetricType.StreamingDroppedFrames:
        case AvailablePartitionTestReportMetricType.SalesRevenue:
        case AvailablePartitionTestReportMetricType.SpeedIndex:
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
          // Returns at once for the listed metrics, so the set lookup below runs only for metrics
          // not named in this switch.
          return true;
      }

      // Any metric in the percentage set also counts as floating point, so this method widens
      // whenever that set gains members.
      return SetMetricTypesPercentageBased.Contains(metricType);
    }

    /// <summary>
    /// Hash-set membership test; the result depends only on what SetMetricTypesPercentageBased
    /// holds when the call is made.
    /// </summary>
    public static bool IsMetricTypePercentageBased(AvailablePartitionTestReportMetricType metricType) => SetMetricTypesPercentageBased.Contains(metricType);

    /// <summary>
    /// Same pattern as the percentage check, reading SetMetricTypesTimingBased instead.
    /// </summary>
    public static bool IsMetricTypeTimingBased(AvailablePartitionTestReportMetricType metricType) => SetMetricTypesTimingBased.Contains(metricType);

    /// <summary>
    /// Static readonly, so the reference is fixed once the type is initialised and the field always
    /// points to one set. C# runs static field initializers before any static method of the type
    /// runs, so the methods above can read this set even though it is declared after them.
    /// </summary>
    private static readonly HashSet<AvailablePartitionTestReportMetricType> SetMetricTypesPercentageBased = new HashSet<AvailablePartitionTestReportMetricType>();

    /// <summary>
    /// Backing set for IsMetricTypeTimingBased; it is initialised the same way as the percentage
    /// set and is not read by any other method shown.
    /// </summary>
    private static readonly HashSet<AvailablePartitionTestReportMetricType> SetMetricTypesTimingBased = new HashSet<AvailablePartitionTestReportMetricType>();
  }
}
