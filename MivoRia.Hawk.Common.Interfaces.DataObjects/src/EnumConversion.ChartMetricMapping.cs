/*
 * Fills the lookup tables that translate chart metric enums into backend report metric enums, in
 * two separate families. Real-user chart metrics use `_backendToChartRuMetric` and
 * `_chartRuToBackendMetric`, and synthetic chart metrics use `_backendToChartSnMetric` and
 * `_chartSnToBackendMetric`. Most entries come from `Mirror`, which is given a chart value, a
 * backend value and both dictionaries of one family. A few entries are written straight into a
 * chart-to-backend dictionary by index, so they touch only that one direction. The four dictionary
 * fields must already hold instances when this runs, since every step reads or indexes them.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public static partial class EnumConversion
    {
        /// <summary>
        /// Runs through the real-user pairs first and the synthetic pairs second, then writes the
        /// one-way synthetic extras. Each family reads and writes only its own pair of
        /// dictionaries, so the same backend value can appear in both families without one entry
        /// displacing the other. For example, `ItemErrors` is the target of both the real-user
        /// `NetworkErrors` and the synthetic `ContentLoadErrorCount`. Nothing here checks for
        /// values left unmapped. A chart value added to either enum gets a backend counterpart only
        /// if a line for it is added here.
        /// </summary>
        private static void BuildChartMetricMapping()
        {
            // chart real user metrics mapping
            Mirror(AvailableChartRealMetricType.DnsLookupTime, AvailablePartitionTestReportMetricType.DnsTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            // Average variants get no automatic link to their base metric. `DnsLookupTime` and
            // `DnsLookupTimeAvg` each need their own call, pointing to `DnsTime` and `DnsTimeAvg`.
            // A new metric with an Avg form needs two calls of its own.
            Mirror(AvailableChartRealMetricType.DnsLookupTimeAvg, AvailablePartitionTestReportMetricType.DnsTimeAvg, _backendToChartRuMetric, _chartRuToBackendMetric);
            // `FullConnectTime` and `ConnectTime` are separate chart values with separate backend
            // values. Joining them would make two chart metrics resolve to one series.
            Mirror(AvailableChartRealMetricType.FullConnectTime, AvailablePartitionTestReportMetricType.FullConnectTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ConnectTime, AvailablePartitionTestReportMetricType.ConnectTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ConnectTimeAvg, AvailablePartitionTestReportMetricType.ConnectTimeAvg, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.WaitTime, AvailablePartitionTestReportMetricType.WaitTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.WaitTimeAvg, AvailablePartitionTestReportMetricType.WaitTimeAvg, _backendToChartRuMetric, _chartRuToBackendMetric);
            // Chart and backend names often differ, as here, where `LoadTime` pairs with
            // `ReceiveTime`. Matching enum member names will not find the right backend metric;
            // only this table does.
            Mirror(AvailableChartRealMetricType.LoadTime, AvailablePartitionTestReportMetricType.ReceiveTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.LoadTimeAvg, AvailablePartitionTestReportMetricType.ReceiveTimeAvg, _backendToChartRuMetric, _chartRuToBackendMetric);
            // `ResponseTime` pairs with `TotalLoadTimePage`. The synthetic
            // `PrimaryUrlResponseTime` also pairs with this backend value, but in the other
            // family's dictionaries.
            Mirror(AvailableChartRealMetricType.ResponseTime, AvailablePartitionTestReportMetricType.TotalLoadTimePage, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ResponseTimeAvg, AvailablePartitionTestReportMetricType.TotalLoadTimePageAvg, _backendToChartRuMetric, _chartRuToBackendMetric);
            // `DomLoadedTime` is the Mirror partner of `DomTime`. The one-way `ProcessTime` entry
            // near the end of this block also resolves to `DomTime`, so two real-user chart values
            // lead to the same backend metric.
            Mirror(AvailableChartRealMetricType.DomLoadedTime, AvailablePartitionTestReportMetricType.DomTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            // `PageViews` is the target of this pairing and of two later one-way entries,
            // `ScreenViewsCount` and `RequestCount`. Only this call passes `PageViews` together
            // with the backend-to-chart dictionary.
            Mirror(AvailableChartRealMetricType.PageViewsCount, AvailablePartitionTestReportMetricType.PageViews, _backendToChartRuMetric, _chartRuToBackendMetric);
            // `PagesPerVisit` is also reached one-way from `ScreenPerVisitCount` further down,
            // mirroring the page/screen split used for `PageViews`.
            Mirror(AvailableChartRealMetricType.PagesPerVisitCount, AvailablePartitionTestReportMetricType.PagesPerVisit, _backendToChartRuMetric, _chartRuToBackendMetric);
            // `JSErrorsPerPageCount` appears in both families with the same backend target,
            // `ScriptErrors`. The synthetic call uses its own dictionaries, so the two entries do
            // not collide.
            Mirror(AvailableChartRealMetricType.JSErrorsPerPageCount, AvailablePartitionTestReportMetricType.ScriptErrors, _backendToChartRuMetric, _chartRuToBackendMetric);
            // The bounce metrics come in a count/percent pair: `BounceCount` pairs with `Exits`
            // here, and `BounceRate` pairs with `ExitPct` a few calls below.
            Mirror(AvailableChartRealMetricType.BounceCount, AvailablePartitionTestReportMetricType.Exits, _backendToChartRuMetric, _chartRuToBackendMetric);
            // `NetworkErrors` pairs with `ItemErrors`. The synthetic family uses the same backend
            // value for `ContentLoadErrorCount`.
            Mirror(AvailableChartRealMetricType.NetworkErrors, AvailablePartitionTestReportMetricType.ItemErrors, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.SslTime, AvailablePartitionTestReportMetricType.SslTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.SslTimeAvg, AvailablePartitionTestReportMetricType.SslTimeAvg, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.BounceRate, AvailablePartitionTestReportMetricType.ExitPct, _backendToChartRuMetric, _chartRuToBackendMetric);
            // From here on, several chart values share their backend member's name, such as
            // `DocumentCompleteTime`. The call is still required, because the dictionaries hold
            // only what is written here.
            Mirror(AvailableChartRealMetricType.DocumentCompleteTime, AvailablePartitionTestReportMetricType.DocumentCompleteTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.VisuallyCompleteTime, AvailablePartitionTestReportMetricType.VisuallyCompleteTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            // `Redirections` is also the synthetic target of `RedirectRequestCount`, written into
            // the synthetic dictionaries later.
            Mirror(AvailableChartRealMetricType.RedirectRequestCount, AvailablePartitionTestReportMetricType.Redirections, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ContentLoadTime, AvailablePartitionTestReportMetricType.ContentLoadTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.DomInteractiveTime, AvailablePartitionTestReportMetricType.DomInteractiveTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            // The two Exit timings pair with differently named backend values. `ExitToEntryTime`
            // keeps its name, while `ExitToOnLoadTime` becomes `ExitToLoadTime`. The same happens
            // for `EntryToOnLoadTime` below.
            Mirror(AvailableChartRealMetricType.ExitToEntryTime, AvailablePartitionTestReportMetricType.ExitToEntryTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ExitToOnLoadTime, AvailablePartitionTestReportMetricType.ExitToLoadTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.RedirectTime, AvailablePartitionTestReportMetricType.RedirectTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            // `UniqueVisitCount` pairs with `Visits`. The chart name carries "Unique" and "Count",
            // but the backend name has neither.
            Mirror(AvailableChartRealMetricType.UniqueVisitCount, AvailablePartitionTestReportMetricType.Visits, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.EntryToOnLoadTime, AvailablePartitionTestReportMetricType.EntryToLoadTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            // Revenue, conversion and items-sold metrics map onto the backend's sales and
            // conversion members. `ConversionCount` pairs with `Conversions`, and `ConversionRate`
            // pairs with `ConversionRate`.
            Mirror(AvailableChartRealMetricType.Revenue, AvailablePartitionTestReportMetricType.SalesRevenue, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ConversionCount, AvailablePartitionTestReportMetricType.Conversions, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ItemsSoldCount, AvailablePartitionTestReportMetricType.SalesItems, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ConversionRate, AvailablePartitionTestReportMetricType.ConversionRate, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.WireTime, AvailablePartitionTestReportMetricType.WireTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.CrashCount, AvailablePartitionTestReportMetricType.Crashes, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.MemoryWarningCount, AvailablePartitionTestReportMetricType.MemoryWarnings, _backendToChartRuMetric, _chartRuToBackendMetric);
            // Four ratio metrics follow. Each chart value spelling out "Average" pairs with a
            // backend value abbreviating it to "Avg", so
            // `BounceRatePerAverageDocumentCompleteTime` becomes
            // `BounceRatePerAvgDocumentCompleteTime`.
            Mirror(AvailableChartRealMetricType.BounceRatePerAverageDocumentCompleteTime, AvailablePartitionTestReportMetricType.BounceRatePerAvgDocumentCompleteTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.ConversionRatePerAverageDocumentCompleteTime, AvailablePartitionTestReportMetricType.ConversionRatePerAvgDocumentCompleteTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.RevenueRatePerAverageDocumentCompleteTime, AvailablePartitionTestReportMetricType.RevenueRatePerAvgDocumentCompleteTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.PageViewRatePerAverageDocumentCompleteTime, AvailablePartitionTestReportMetricType.PageViewRatePerAvgDocumentCompleteTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            // `SublevelRequestCount` pairs with `Items`. The synthetic `ItemsTotalCount` also
            // targets `Items`, in its own dictionaries.
            Mirror(AvailableChartRealMetricType.SublevelRequestCount, AvailablePartitionTestReportMetricType.Items, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.TotalAjaxTime, AvailablePartitionTestReportMetricType.TotalAjaxTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.WaterfallsCount, AvailablePartitionTestReportMetricType.Waterfalls, _backendToChartRuMetric, _chartRuToBackendMetric);
            // The real-user family keeps `TimeToFirstByteTimePage` apart from `TimeToFirstByte`.
            // Here `TimeToFirstByteTimePage` pairs with `TimeToFirstByteTimePage`, while the
            // one-way `TimeToFirstByte` entry below resolves to `WaitTime`. In the synthetic
            // family, `TimeToFirstByte` instead pairs with `TimeToFirstByteTimePage`.
            Mirror(AvailableChartRealMetricType.TimeToFirstByteTimePage, AvailablePartitionTestReportMetricType.TimeToFirstByteTimePage, _backendToChartRuMetric, _chartRuToBackendMetric);
            // The paint and input timings add a "Time" suffix on the backend side: `FirstPaint`
            // pairs with `FirstPaintTime`, `FirstContentfulPaint` with `FirstContentfulPaintTime`,
            // and `FirstInputDelay` with `FirstInputDelayTime`.
            Mirror(AvailableChartRealMetricType.FirstPaint, AvailablePartitionTestReportMetricType.FirstPaintTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.FirstContentfulPaint, AvailablePartitionTestReportMetricType.FirstContentfulPaintTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.FirstInputDelay, AvailablePartitionTestReportMetricType.FirstInputDelayTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.TimeToInteractive, AvailablePartitionTestReportMetricType.TimeToInteractive, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.AverageFramesPerSecond, AvailablePartitionTestReportMetricType.AverageFramesPerSecond, _backendToChartRuMetric, _chartRuToBackendMetric);
            // `TimeonPage` is used exactly as the enum spells it, and it pairs with `TimeOnPage`
            // on the backend side.
            Mirror(AvailableChartRealMetricType.TimeonPage, AvailablePartitionTestReportMetricType.TimeOnPage, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.EngagementTime, AvailablePartitionTestReportMetricType.EngagementTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            // `FirstEngagement` pairs with `FirstEngagementTime`, following the same suffix
            // pattern as the paint timings.
            Mirror(AvailableChartRealMetricType.FirstEngagement, AvailablePartitionTestReportMetricType.FirstEngagementTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.PageAborts, AvailablePartitionTestReportMetricType.PageAborts, _backendToChartRuMetric, _chartRuToBackendMetric);
            // The four mark-based chart values end in "Mark", and each pairs with a backend value
            // ending in "Time", apart from `TimeToUserActionMark`, which pairs with
            // `TimeToUserAction`.
            Mirror(AvailableChartRealMetricType.FullyLoadedMark, AvailablePartitionTestReportMetricType.FullyLoadedTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.FullyVisibleMark, AvailablePartitionTestReportMetricType.FullyVisibleTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.AboveTheFoldMark, AvailablePartitionTestReportMetricType.AboveTheFoldTime, _backendToChartRuMetric, _chartRuToBackendMetric);
            Mirror(AvailableChartRealMetricType.TimeToUserActionMark, AvailablePartitionTestReportMetricType.TimeToUserAction, _backendToChartRuMetric, _chartRuToBackendMetric);
            // The next five assignments write only to `_chartRuToBackendMetric`. Each target
            // backend value is already the partner of another chart value through Mirror above. So
            // these chart values resolve forward, and nothing written here maps a backend value
            // back to them. `TimeToFirstByte` shares `WaitTime` with the `WaitTime` chart metric.
            _chartRuToBackendMetric[AvailableChartRealMetricType.TimeToFirstByte] = AvailablePartitionTestReportMetricType.WaitTime;
            // `ProcessTime` shares `DomTime` with `DomLoadedTime`. Looking up either chart value
            // gives the same backend metric.
            _chartRuToBackendMetric[AvailableChartRealMetricType.ProcessTime] = AvailablePartitionTestReportMetricType.DomTime;
            // `ScreenViewsCount` and `ScreenPerVisitCount` reuse the page-based backend values
            // `PageViews` and `PagesPerVisit`.
            _chartRuToBackendMetric[AvailableChartRealMetricType.ScreenViewsCount] = AvailablePartitionTestReportMetricType.PageViews;
            _chartRuToBackendMetric[AvailableChartRealMetricType.ScreenPerVisitCount] = AvailablePartitionTestReportMetricType.PagesPerVisit;
            // `RequestCount` is a third real-user chart value leading to `PageViews`, after
            // `PageViewsCount` and `ScreenViewsCount`. For example, looking up `RequestCount`,
            // `ScreenViewsCount` or `PageViewsCount` in `_chartRuToBackendMetric` yields
            // `PageViews` in all three cases.
            _chartRuToBackendMetric[AvailableChartRealMetricType.RequestCount] = AvailablePartitionTestReportMetricType.PageViews;

            // chart synthetic metrics mapping
            Mirror(AvailableChartSyntheticMetricType.DnsLookupTime, AvailablePartitionTestReportMetricType.DnsTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The synthetic family starts here and passes `_backendToChartSnMetric` and
            // `_chartSnToBackendMetric` to every Mirror call. A synthetic pairing given the
            // real-user dictionaries would be placed in the wrong family.
            Mirror(AvailableChartSyntheticMetricType.ConnectTime, AvailablePartitionTestReportMetricType.ConnectTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SslTime, AvailablePartitionTestReportMetricType.SslTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SendTime, AvailablePartitionTestReportMetricType.SendTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.WaitTime, AvailablePartitionTestReportMetricType.WaitTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // Unlike the real-user family, synthetic `TimeToFirstByte` pairs with
            // `TimeToFirstByteTimePage`, not with `WaitTime`. `WaitTime` keeps its own pairing in
            // the call just above.
            Mirror(AvailableChartSyntheticMetricType.TimeToFirstByte, AvailablePartitionTestReportMetricType.TimeToFirstByteTimePage, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.LoadTime, AvailablePartitionTestReportMetricType.ReceiveTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `PrimaryUrlResponseTime` pairs with `TotalLoadTimePage`, and `TestResponseTime`
            // below pairs with the similarly named `TotalPageLoadTime`. These are distinct backend
            // values, and swapping them changes which series each chart shows.
            Mirror(AvailableChartSyntheticMetricType.PrimaryUrlResponseTime, AvailablePartitionTestReportMetricType.TotalLoadTimePage, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ServerResponseTime, AvailablePartitionTestReportMetricType.ServerResponseTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DomLoadTime, AvailablePartitionTestReportMetricType.DomTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // Synthetic `ContentLoadTime` pairs with `PageLoadTime`, whereas the real-user
            // `ContentLoadTime` pairs with the backend `ContentLoadTime`. The same chart name
            // resolves differently per family.
            Mirror(AvailableChartSyntheticMetricType.ContentLoadTime, AvailablePartitionTestReportMetricType.PageLoadTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `PingPacketLossPct` is the Mirror partner of `PingPacketLossPercent`. The one-way
            // `TraceRoutePacketLossPercent` entry at the end of this method also resolves to it.
            Mirror(AvailableChartSyntheticMetricType.PingPacketLossPercent, AvailablePartitionTestReportMetricType.PingPacketLossPct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RoundtripTime, AvailablePartitionTestReportMetricType.PingRoundTripTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TestResponseTime, AvailablePartitionTestReportMetricType.TotalPageLoadTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The size names cross over. Chart `FileSize` pairs with backend
            // `ResponseContentSize`, and chart `DownloadedBytes` pairs with backend `FileSize`.
            // `TotalDownloadedBytes` then pairs with `TotalPageFileSize`.
            Mirror(AvailableChartSyntheticMetricType.FileSize, AvailablePartitionTestReportMetricType.ResponseContentSize, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DownloadedBytes, AvailablePartitionTestReportMetricType.FileSize, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TotalDownloadedBytes, AvailablePartitionTestReportMetricType.TotalPageFileSize, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `Throughput` keeps its name, while `WebpageThroughput` pairs with
            // `TotalPageThroughput`.
            Mirror(AvailableChartSyntheticMetricType.Throughput, AvailablePartitionTestReportMetricType.Throughput, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.WebpageThroughput, AvailablePartitionTestReportMetricType.TotalPageThroughput, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ExternalHostsCount, AvailablePartitionTestReportMetricType.ExternalHosts, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ItemsTotalCount, AvailablePartitionTestReportMetricType.Items, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The two availability percentages pair with distinct backend values:
            // `AvailabilityPagePct` for `AvailabilityPercent`, and `AvailabilityContentPct` for
            // `ContentAvailabilityPercent`.
            Mirror(AvailableChartSyntheticMetricType.AvailabilityPercent, AvailablePartitionTestReportMetricType.AvailabilityPagePct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentAvailabilityPercent, AvailablePartitionTestReportMetricType.AvailabilityContentPct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.JSErrorsPerPageCount, AvailablePartitionTestReportMetricType.ScriptErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentLoadErrorCount, AvailablePartitionTestReportMetricType.ItemErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The failure counts from here to `TestFailuresCount` each pair with a
            // `PageViewsWith...` or `PageViewsIncomplete` backend value. Each failure kind has its
            // own member, so no two chart values here share a target.
            Mirror(AvailableChartSyntheticMetricType.TestsWithJSErrorsCount, AvailablePartitionTestReportMetricType.PageViewsWithScriptErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DnsFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageDnsErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ConnectionFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageConnectionErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SslFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageSslErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ResponseFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageResponseErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageContentErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `InvalidTestsCount` pairs with `PageViewsWithObjectContentSystemErrors`, a backend
            // name that does not follow the chart name.
            Mirror(AvailableChartSyntheticMetricType.InvalidTestsCount, AvailablePartitionTestReportMetricType.PageViewsWithObjectContentSystemErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.LoadFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageLoadErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TimeoutFailuresCount, AvailablePartitionTestReportMetricType.PageViewsWithPageTimeoutErrors, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `TestFailuresCount` pairs with `PageViewsIncomplete`, not with a
            // `PageViewsWith...Errors` member.
            Mirror(AvailableChartSyntheticMetricType.TestFailuresCount, AvailablePartitionTestReportMetricType.PageViewsIncomplete, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `DeleteTime` pairs with `FtpDeleteTime`. The backend name carries a prefix the chart
            // name lacks.
            Mirror(AvailableChartSyntheticMetricType.DeleteTime, AvailablePartitionTestReportMetricType.FtpDeleteTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.PageSpeedScore, AvailablePartitionTestReportMetricType.PageSpeedScore, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `StepContentAvailabilityPercent` pairs with `AvailabilityTransactionStepPct`, which
            // is a separate value from the page and content availability percentages above.
            Mirror(AvailableChartSyntheticMetricType.StepContentAvailabilityPercent, AvailablePartitionTestReportMetricType.AvailabilityTransactionStepPct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RenderStartTime, AvailablePartitionTestReportMetricType.StartRenderingTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DocumentCompleteTime, AvailablePartitionTestReportMetricType.DocumentCompleteTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TimeToTitle, AvailablePartitionTestReportMetricType.TitleTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ConnectionCount, AvailablePartitionTestReportMetricType.Connections, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ZoneCount, AvailablePartitionTestReportMetricType.ContentZones, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `WaitAndReceiveTime` pairs with `WaitReceiveTime`. `DnsToReceiveInclusiveTime` pairs
            // with `TotalLoadTime`, which is distinct from the `TotalLoadTimePage` used for
            // `PrimaryUrlResponseTime`.
            Mirror(AvailableChartSyntheticMetricType.WaitAndReceiveTime, AvailablePartitionTestReportMetricType.WaitReceiveTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DnsToReceiveInclusiveTime, AvailablePartitionTestReportMetricType.TotalLoadTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.StartToEndTime, AvailablePartitionTestReportMetricType.StartToEndTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The "Bottleneck" chart values pair with "Impact" backend values: time with
            // `ImpactTime` and percent with `ImpactTimePct`. The Self and ThirdParty percentages
            // further down follow the same scheme.
            Mirror(AvailableChartSyntheticMetricType.BottleneckTime, AvailablePartitionTestReportMetricType.ImpactTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.BottleneckPercent, AvailablePartitionTestReportMetricType.ImpactTimePct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.AuthenticationTime, AvailablePartitionTestReportMetricType.AuthenticationTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `HeloTime` pairs with `MailHeloTime`. As with `FtpDeleteTime`, the backend name adds
            // a prefix.
            Mirror(AvailableChartSyntheticMetricType.HeloTime, AvailablePartitionTestReportMetricType.MailHeloTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.WireTime, AvailablePartitionTestReportMetricType.WireTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ClientTime, AvailablePartitionTestReportMetricType.ClientTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RedirectTime, AvailablePartitionTestReportMetricType.RedirectTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.HandshakeTime, AvailablePartitionTestReportMetricType.HandshakeTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ExpirationTime, AvailablePartitionTestReportMetricType.ExpirationTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RedirectRequestCount, AvailablePartitionTestReportMetricType.Redirections, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The next nine calls pair per-content-type request counts with `ContentTypes...`
            // values. The byte-count group and the timing group further down cover the same nine
            // types, with `ContentTypeBytes...` and `ContentTypeTime...` targets.
            Mirror(AvailableChartSyntheticMetricType.OtherRequestCount, AvailablePartitionTestReportMetricType.ContentTypesOther, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ImageRequestCount, AvailablePartitionTestReportMetricType.ContentTypesImage, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ScriptRequestCount, AvailablePartitionTestReportMetricType.ContentTypesScript, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.HtmlRequestCount, AvailablePartitionTestReportMetricType.ContentTypesHtml, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.CssRequestCount, AvailablePartitionTestReportMetricType.ContentTypesCss, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.XmlRequestCount, AvailablePartitionTestReportMetricType.ContentTypesXml, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.FlashRequestCount, AvailablePartitionTestReportMetricType.ContentTypesFlash, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.MediaRequestCount, AvailablePartitionTestReportMetricType.ContentTypesMedia, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.FontRequestCount, AvailablePartitionTestReportMetricType.ContentTypesFont, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The byte group pairs `ImageBytes` through `FontBytes` with `ContentTypeBytes...`
            // members, listed in a different order from the request-count group. Order does not
            // matter here, because each call stands alone.
            Mirror(AvailableChartSyntheticMetricType.ImageBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesImage, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ScriptBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesScript, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.HtmlBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesHtml, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.CssBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesCss, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.XmlBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesXml, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.FlashBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesFlash, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.MediaBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesMedia, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.OtherBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesOther, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.FontBytes, AvailablePartitionTestReportMetricType.ContentTypeBytesFont, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The streaming metrics pair with `Streaming...` backend values. `BufferCount` pairs
            // with `StreamingBufferingCounter`, and `TotalBufferTime` and `InitialBufferTime` pair
            // with the matching buffering times.
            Mirror(AvailableChartSyntheticMetricType.PlayTime, AvailablePartitionTestReportMetricType.StreamingPlayTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TotalBufferTime, AvailablePartitionTestReportMetricType.StreamingBufferingTotalTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.BufferCount, AvailablePartitionTestReportMetricType.StreamingBufferingCounter, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.InitialBufferTime, AvailablePartitionTestReportMetricType.StreamingBufferingInitialTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `RunCount` pairs with `PageViews` in the synthetic dictionaries. The real-user
            // `PageViewsCount` has the same backend partner, but in the other family's
            // dictionaries.
            Mirror(AvailableChartSyntheticMetricType.RunCount, AvailablePartitionTestReportMetricType.PageViews, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SpeedIndex, AvailablePartitionTestReportMetricType.SpeedIndex, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `SendsCount` and `ReceivesCount` pair with item counts, and `SendDataBytes` and
            // `ReceiveDataBytes` pair with byte counts. Send and receive are kept on separate
            // backend values.
            Mirror(AvailableChartSyntheticMetricType.SendsCount, AvailablePartitionTestReportMetricType.ItemsSend, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ReceivesCount, AvailablePartitionTestReportMetricType.ItemsReceive, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SendDataBytes, AvailablePartitionTestReportMetricType.BytesSend, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ReceiveDataBytes, AvailablePartitionTestReportMetricType.BytesReceive, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TestTime, AvailablePartitionTestReportMetricType.TestTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The two clock offsets pair with `LocalClockOffsetPositiveTime` and
            // `LocalClockOffsetNegativeTime`. Sign is carried by the choice of metric, not by a
            // shared value.
            Mirror(AvailableChartSyntheticMetricType.PositiveOffsetTime, AvailablePartitionTestReportMetricType.LocalClockOffsetPositiveTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.NegativeOffsetTime, AvailablePartitionTestReportMetricType.LocalClockOffsetNegativeTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RoundTripDelayTime, AvailablePartitionTestReportMetricType.RoundTripDelayTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.RootDelayTime, AvailablePartitionTestReportMetricType.RootDelayTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `RootDispersionTime` pairs with `RootDispersion`, which lacks the "Time" suffix that
            // the neighbouring delay metrics keep.
            Mirror(AvailableChartSyntheticMetricType.RootDispersionTime, AvailablePartitionTestReportMetricType.RootDispersion, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DownTimePercent, AvailablePartitionTestReportMetricType.DownTimePct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SelfBottleneckPercent, AvailablePartitionTestReportMetricType.ImpactTimePctSelf, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ThirdPartyBottleneckPercent, AvailablePartitionTestReportMetricType.ImpactTimePctThirdParty, _backendToChartSnMetric, _chartSnToBackendMetric);
            // `SelfDownloadedBytes` pairs with `DownloadedBytesSelf`, with the word order reversed
            // on the backend side.
            Mirror(AvailableChartSyntheticMetricType.SelfDownloadedBytes, AvailablePartitionTestReportMetricType.DownloadedBytesSelf, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.LogoutTime, AvailablePartitionTestReportMetricType.LogOutTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SearchTime, AvailablePartitionTestReportMetricType.SearchTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ListTime, AvailablePartitionTestReportMetricType.ListTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The three geographic counts pair with `Unique...` backend values, and `Hops` keeps
            // its name.
            Mirror(AvailableChartSyntheticMetricType.ASNs, AvailablePartitionTestReportMetricType.UniqueASNs, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.Cities, AvailablePartitionTestReportMetricType.UniqueCities, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.Countries, AvailablePartitionTestReportMetricType.UniqueCountries, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.Hops, AvailablePartitionTestReportMetricType.Hops, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The SLA chart values pair with `AdjustedAvailabilityPagePct` and `PageViewsPurged`.
            // These are separate from the plain availability and run-count pairings above.
            Mirror(AvailableChartSyntheticMetricType.SLAAdjustedAvailability, AvailablePartitionTestReportMetricType.AdjustedAvailabilityPagePct, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SLAPurgedRuns, AvailablePartitionTestReportMetricType.PageViewsPurged, _backendToChartSnMetric, _chartSnToBackendMetric);
            // Publish and subscribe each have a time and a size metric. The chart and backend
            // names match one-to-one.
            Mirror(AvailableChartSyntheticMetricType.PublishTime, AvailablePartitionTestReportMetricType.PublishTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.PublishSize, AvailablePartitionTestReportMetricType.PublishSize, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SubscribeTime, AvailablePartitionTestReportMetricType.SubscribeTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SubscribeSize, AvailablePartitionTestReportMetricType.SubscribeSize, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The content-type timing group uses the same member names on both sides, covering the
            // same nine types as the count and byte groups.
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeImage, AvailablePartitionTestReportMetricType.ContentTypeTimeImage, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeScript, AvailablePartitionTestReportMetricType.ContentTypeTimeScript, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeHtml, AvailablePartitionTestReportMetricType.ContentTypeTimeHtml, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeCss, AvailablePartitionTestReportMetricType.ContentTypeTimeCss, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeXml, AvailablePartitionTestReportMetricType.ContentTypeTimeXml, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeFlash, AvailablePartitionTestReportMetricType.ContentTypeTimeFlash, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeMedia, AvailablePartitionTestReportMetricType.ContentTypeTimeMedia, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeOther, AvailablePartitionTestReportMetricType.ContentTypeTimeOther, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ContentTypeTimeFont, AvailablePartitionTestReportMetricType.ContentTypeTimeFont, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The three alert counts and the connection and signal metrics that follow use
            // identical names in both enums.
            Mirror(AvailableChartSyntheticMetricType.AlertsCritical, AvailablePartitionTestReportMetricType.AlertsCritical, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.AlertsWarning, AvailablePartitionTestReportMetricType.AlertsWarning, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.AlertsImproved, AvailablePartitionTestReportMetricType.AlertsImproved, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.ConnectionDuration, AvailablePartitionTestReportMetricType.ConnectionDuration, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.MaxReceiveRate, AvailablePartitionTestReportMetricType.MaxReceiveRate, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.MaxTransmitRate, AvailablePartitionTestReportMetricType.MaxTransmitRate, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SignalQuality, AvailablePartitionTestReportMetricType.SignalQuality, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.SignalStrength, AvailablePartitionTestReportMetricType.SignalStrength, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The synthetic paint and interactivity pairings match their real-user counterparts'
            // backend targets: `FirstPaintTime`, `FirstContentfulPaintTime`, `TimeToInteractive`,
            // `VisuallyCompleteTime` and `AverageFramesPerSecond`. They are written into the
            // synthetic dictionaries instead.
            Mirror(AvailableChartSyntheticMetricType.FirstPaint, AvailablePartitionTestReportMetricType.FirstPaintTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.FirstContentfulPaint, AvailablePartitionTestReportMetricType.FirstContentfulPaintTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.TimeToInteractive, AvailablePartitionTestReportMetricType.TimeToInteractive, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.VisuallyCompleteTime, AvailablePartitionTestReportMetricType.VisuallyCompleteTime, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.AverageFramesPerSecond, AvailablePartitionTestReportMetricType.AverageFramesPerSecond, _backendToChartSnMetric, _chartSnToBackendMetric);
            // The four Dns pairings use identical member names on both sides and are the last
            // Mirror calls of this method.
            Mirror(AvailableChartSyntheticMetricType.DnsA, AvailablePartitionTestReportMetricType.DnsA, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DnsAaaa, AvailablePartitionTestReportMetricType.DnsAaaa, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DnsCname, AvailablePartitionTestReportMetricType.DnsCname, _backendToChartSnMetric, _chartSnToBackendMetric);
            Mirror(AvailableChartSyntheticMetricType.DnsNs, AvailablePartitionTestReportMetricType.DnsNs, _backendToChartSnMetric, _chartSnToBackendMetric);

            // Every element of `ApdexMetrics` is written into `_chartSnToBackendMetric` only, with
            // no entry in `_backendToChartSnMetric`. An empty collection adds nothing.
            foreach (var apdex in ApdexMetrics)
            {
                // All elements receive the same value, `MirrorApdexMetric`, so several chart keys
                // can resolve to one backend metric. A duplicate element writes the same value
                // again.
                _chartSnToBackendMetric[apdex] = MirrorApdexMetric;
            }

            // A one-way entry made after the Apdex loop. `TraceRoutePacketLossPercent` shares
            // `PingPacketLossPct` with `PingPacketLossPercent`, so a reverse lookup from
            // `PingPacketLossPct` cannot come from this line.
            _chartSnToBackendMetric[AvailableChartSyntheticMetricType.TraceRoutePacketLossPercent] = AvailablePartitionTestReportMetricType.PingPacketLossPct;
        }
    }
}
