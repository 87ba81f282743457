/*
 * Converts between the chart metric enums (AvailableChartRealMetricType and
 * AvailableChartSyntheticMetricType), the report metric enum, report metric data types, and report
 * breakdowns and non-date keys, mostly by handing a static table, a key and a fallback value to
 * RetrieveValue. Chart metrics go to report metrics through one table per chart enum, and a
 * separate table per direction handles the way back. Going back to a synthetic chart metric, the
 * data type decides the result for the Apdex and ping packet loss report metrics before any table
 * is read. BuildChartMetricToReportDataTypeMapping and BuildReportBreakdownToNonDateKeyMapping
 * fill the data-type and breakdown tables, so they must run before lookups that read those tables.
 * The fallback is None for metric conversions and Counter for default data types.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	/// <summary>
	/// These two interfaces have their own sets of enums. Since they are both here converting between the two is easy.
	/// </summary>
	public static partial class EnumConversion
	{
		/// <summary>
		/// Converts a Real User Metric to its corresponding Report metric
		/// </summary>
		/// <param name="realType"></param>
		/// <returns></returns>
		public static AvailablePartitionTestReportMetricType ToReportMetric(AvailableChartRealMetricType realType)
		{
			// Reads _chartRuToBackendMetric and supplies the report metric's None as the fallback.
			// The way back uses a separate table, _backendToChartRuMetric, so adding a pair to one
			// table does not add it to the other; both need updating to keep a round trip working.
			return RetrieveValue(_chartRuToBackendMetric, realType, AvailablePartitionTestReportMetricType.None);
		}

		/// <summary>
		/// Converts a Report Metric back to the backing Real User Metric
		/// </summary>
		/// <param name="metricType"></param>
		/// <returns></returns>
		public static AvailableChartRealMetricType ToChartRealMetric(AvailablePartitionTestReportMetricType metricType)
		{
			// Reverse of the real-metric ToReportMetric overload, reading _backendToChartRuMetric.
			// The fallback is the chart enum's None, so callers can test the result against
			// AvailableChartRealMetricType.None.
			return RetrieveValue(_backendToChartRuMetric, metricType, AvailableChartRealMetricType.None);
		}

		/// <summary>
		/// Converts a Synthetic Monitoring Metric to its corresponding Report metric
		/// </summary>
		/// <param name="syntheticType"></param>
		/// <returns></returns>
		public static AvailablePartitionTestReportMetricType ToReportMetric(AvailableChartSyntheticMetricType syntheticType)
		{
			// The compiler picks this overload or the real-metric one from the argument's static
			// type, and that choice decides which table is read. Both overloads supply the same
			// None fallback, so a None result does not show which kind of chart metric was passed
			// in.
			return RetrieveValue(_chartSnToBackendMetric, syntheticType, AvailablePartitionTestReportMetricType.None);
		}

		/// <summary>
		/// The backend's Apdex metric holds several values depending on what the client requests. This will convert certain
		/// backend reports to a specific Chart metric data type
		/// </summary>
		/// <param name="metricType"></param>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static AvailableChartSyntheticMetricType ToChartSyntheticMetric(AvailablePartitionTestReportMetricType metricType,
			AvailablePartitionTestReportMetricDataType dataType)
		{
			// One report metric (MirrorApdexMetric) carries five different Apdex values. Only for
			// this metric does the requested data type choose the chart metric, so the data type
			// has to be checked before any table lookup.
			if (metricType == MirrorApdexMetric)
			{
				// The switch has no default case. A data type not listed here, such as Average,
				// leaves the switch and the method carries on to the ping check and then the table
				// lookup. MirrorApdexMetric with Average therefore gets whatever
				// _backendToChartSnMetric supplies for it, or the None fallback.
				switch (dataType)
				{
					// These five cases are the reverse of the Apdex entries that
					// BuildChartMetricToReportDataTypeMapping writes into
					// _chartSnMetricToReportDataType. For example, SatisfiedPercent is given
					// ApdexPercentileSatisfied there, and ApdexPercentileSatisfied comes back here
					// as SatisfiedPercent. Change both places together.
					case AvailablePartitionTestReportMetricDataType.Apdex:
						return AvailableChartSyntheticMetricType.Apdex;
					case AvailablePartitionTestReportMetricDataType.ApdexPercentileSatisfied:
						return AvailableChartSyntheticMetricType.SatisfiedPercent;
					case AvailablePartitionTestReportMetricDataType.ApdexPercentileTolerating:
						return AvailableChartSyntheticMetricType.ToleratingPercent;
					case AvailablePartitionTestReportMetricDataType.ApdexPercentileFrustrated:
						return AvailableChartSyntheticMetricType.FrustratedPercent;
					case AvailablePartitionTestReportMetricDataType.ApdexPercentileNotFrustrated:
						return AvailableChartSyntheticMetricType.NotFrustratedPercent;
				}
			}

			// Ping packet loss is also split by data type, and the check comes before the table
			// lookup. Any entry _backendToChartSnMetric might hold for PingPacketLossPct is never
			// reached.
			if (metricType == AvailablePartitionTestReportMetricType.PingPacketLossPct)
			{
				// Trace: (PingPacketLossPct, PingPacketLossPct) returns Details, while
				// (PingPacketLossPct, Average) or any other data type returns
				// PingPacketLossPercent. Only an exact match on the same-named data type selects
				// Details.
				return dataType == AvailablePartitionTestReportMetricDataType.PingPacketLossPct
					? AvailableChartSyntheticMetricType.Details
					: AvailableChartSyntheticMetricType.PingPacketLossPercent;
			}

			// Every other report metric ignores dataType entirely; the result depends only on
			// metricType and the table, with the synthetic None as the fallback.
			return RetrieveValue(_backendToChartSnMetric, metricType,
				AvailableChartSyntheticMetricType.None);
		}

		/// <summary>
		/// Fills _chartRuMetricToReportDataType and _chartSnMetricToReportDataType, which both
		/// ToDefaultReportMetricDataType overloads read. Entries are grouped under a local holding
		/// the data type they share. A chart metric missing from both groups gets the Counter
		/// fallback at lookup time, not an error.
		/// </summary>
		private static void BuildChartMetricToReportDataTypeMapping()
		{
			// Average group for the real-metric table. Membership follows the value assigned, not
			// the name. Timings sit here, but so do several counts.
			var averageMetric = AvailablePartitionTestReportMetricDataType.Average;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ExitToEntryTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ExitToOnLoadTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.EntryToOnLoadTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.DnsLookupTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.DnsLookupTimeAvg] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.FullConnectTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ConnectTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ConnectTimeAvg] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.SslTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.SslTimeAvg] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.WaitTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.WaitTimeAvg] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.LoadTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.LoadTimeAvg] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ResponseTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ResponseTimeAvg] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.DomInteractiveTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.DomLoadedTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.DocumentCompleteTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.VisuallyCompleteTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ContentLoadTime] = averageMetric;
			// RedirectRequestCount, JSErrorsPerPageCount and NetworkErrors are counts, yet they
			// default to Average, not Counter. A new count-named metric should be placed by the
			// data type it needs, not by its name.
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.RedirectRequestCount] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.JSErrorsPerPageCount] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.NetworkErrors] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.TimeToFirstByteTimePage] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.FirstInputDelay] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.FirstPaint] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.FirstContentfulPaint] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.TimeToInteractive] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.AverageFramesPerSecond] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.FullyLoadedMark] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.FullyVisibleMark] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.AboveTheFoldMark] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.TimeToUserActionMark] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.EngagementTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.FirstEngagement] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.TimeonPage] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.TimeToFirstByte] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ProcessTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.AppearTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.WireTime] = averageMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ClientTime] = averageMetric;
			// TotalAjaxTime is the last Average entry for the real table. Only ItemsSoldCount and
			// Revenue follow under Total.
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.TotalAjaxTime] = averageMetric;

			// Total is used only for ItemsSoldCount and Revenue in this method. It appears nowhere
			// in the synthetic table.
			var totalMetric = AvailablePartitionTestReportMetricDataType.Total;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ItemsSoldCount] = totalMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.Revenue] = totalMetric;

			// Counter group for the real table. It includes the rates BounceRate and
			// ConversionRate, even though a rate might be expected to average.
			var counterMetric = AvailablePartitionTestReportMetricDataType.Counter;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.PageViewsCount] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.BounceCount] = counterMetric;
			// BounceRate defaults to Counter. Its histogram variant
			// BounceRatePerAverageDocumentCompleteTime gets RateHistogram below, so the plain rate
			// and the per-complete-time rate use different data types.
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.BounceRate] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.UniqueVisitCount] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.PagesPerVisitCount] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.PageAborts] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ConversionCount] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ConversionRate] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ScreenViewsCount] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ScreenPerVisitCount] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.RequestCount] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.CrashCount] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.MemoryWarningCount] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.SublevelRequestCount] = counterMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.WaterfallsCount] = counterMetric;

			// RateHistogram is used only for the four ...RatePerAverageDocumentCompleteTime real
			// metrics. No synthetic metric receives it.
			var rateHistogramMetric = AvailablePartitionTestReportMetricDataType.RateHistogram;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.BounceRatePerAverageDocumentCompleteTime] =
				rateHistogramMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.ConversionRatePerAverageDocumentCompleteTime] =
				rateHistogramMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.PageViewRatePerAverageDocumentCompleteTime] =
				rateHistogramMetric;
			_chartRuMetricToReportDataType[AvailableChartRealMetricType.RevenueRatePerAverageDocumentCompleteTime] =
				rateHistogramMetric;

			// From here on, entries go into the synthetic table. The five Apdex chart metrics each
			// get their own Apdex data type rather than a shared one, and the switch in
			// ToChartSyntheticMetric turns these data types back into the same five chart metrics.
			var apdexMetric = AvailablePartitionTestReportMetricDataType.Apdex;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.Apdex] = apdexMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SatisfiedPercent] =
				AvailablePartitionTestReportMetricDataType.ApdexPercentileSatisfied;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ToleratingPercent] =
				AvailablePartitionTestReportMetricDataType.ApdexPercentileTolerating;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FrustratedPercent] =
				AvailablePartitionTestReportMetricDataType.ApdexPercentileFrustrated;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.NotFrustratedPercent] =
				AvailablePartitionTestReportMetricDataType.ApdexPercentileNotFrustrated;

			// Reassigns the same Average value used for the real table. The only difference from
			// here on is the target table, _chartSnMetricToReportDataType.
			averageMetric = AvailablePartitionTestReportMetricDataType.Average;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PageSpeedScore] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DnsLookupTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ConnectTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SslTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SendTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.WaitTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TimeToFirstByte] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.LoadTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PrimaryUrlResponseTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ServerResponseTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DomLoadTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentLoadTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TestResponseTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RoundtripTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FileSize] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.Throughput] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ExternalHostsCount] = averageMetric;
			// ItemsTotalCount, and further down the per-type request counts, are counts that
			// default to Average in the synthetic table. By contrast, failure counts such as
			// DnsFailuresCount are Counter.
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ItemsTotalCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.JSErrorsPerPageCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentLoadErrorCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.WebpageThroughput] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DownloadedBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DeleteTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TotalDownloadedBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RenderStartTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DocumentCompleteTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TimeToTitle] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ConnectionCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.StartToEndTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DnsToReceiveInclusiveTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.WaitAndReceiveTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.BottleneckTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.AuthenticationTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.HeloTime] = averageMetric;
			// Request counts by content type, from RedirectRequestCount through MediaRequestCount
			// and FontRequestCount, all use Average here.
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RedirectRequestCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.OtherRequestCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ImageRequestCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ScriptRequestCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.HtmlRequestCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.CssRequestCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.XmlRequestCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FlashRequestCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.MediaRequestCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PlayTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TotalBufferTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.InitialBufferTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.BufferCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ClientTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.WireTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FontRequestCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ImageBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ScriptBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.HtmlBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.CssBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.XmlBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FlashBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.MediaBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.OtherBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FontBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RedirectTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SpeedIndex] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ReceivesCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ReceiveDataBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SendsCount] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SendDataBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TestTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PositiveOffsetTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.NegativeOffsetTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RoundTripDelayTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RootDelayTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RootDispersionTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SelfDownloadedBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.LogoutTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.MessageBytes] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SearchTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ListTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PublishTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PublishSize] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SubscribeTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SubscribeSize] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.Hops] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeHtml] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeImage] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeScript] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeCss] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeFlash] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeXml] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeMedia] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeFont] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentTypeTimeOther] = averageMetric;
			// PingPacketLossPercent defaults to Average, while TraceRoutePacketLossPercent is
			// placed under Counter below. The two packet loss percentages use different data
			// types.
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.PingPacketLossPercent] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ConnectionDuration] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.MaxReceiveRate] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.MaxTransmitRate] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SignalQuality] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SignalStrength] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.HandshakeTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ExpirationTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FirstPaint] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.FirstContentfulPaint] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TimeToInteractive] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.VisuallyCompleteTime] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.AverageFramesPerSecond] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DnsA] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DnsAaaa] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DnsCname] = averageMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DnsNs] = averageMetric;

			// Counter group for the synthetic table. Most entries are failure counts or
			// percentages such as AvailabilityPercent, DownTimePercent and the bottleneck
			// percentages. This is the last group the method writes.
			counterMetric = AvailablePartitionTestReportMetricDataType.Counter;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.AvailabilityPercent] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentAvailabilityPercent] =
				counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DnsFailuresCount] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ConnectionFailuresCount] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SslFailuresCount] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ResponseFailuresCount] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ContentFailuresCount] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.InvalidTestsCount] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TestsWithJSErrorsCount] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.LoadFailuresCount] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TestFailuresCount] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.StepContentAvailabilityPercent] =
				counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ZoneCount] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.BottleneckPercent] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.RunCount] = counterMetric;
			// TraceRoutePacketLossPercent is Counter, unlike PingPacketLossPercent, which is
			// Average above.
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.TraceRoutePacketLossPercent] =
				counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.DownTimePercent] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.SelfBottleneckPercent] = counterMetric;
			_chartSnMetricToReportDataType[AvailableChartSyntheticMetricType.ThirdPartyBottleneckPercent] =
				counterMetric;
		}

		/// <summary>
		/// Reads _chartRuMetricToReportDataType, which BuildChartMetricToReportDataTypeMapping
		/// fills. The fallback is Counter, not None, so callers always get a usable data type. For
		/// example, an AvailableChartRealMetricType with no entry, such as None itself, is supplied
		/// Counter.
		/// </summary>
		public static AvailablePartitionTestReportMetricDataType ToDefaultReportMetricDataType(
			AvailableChartRealMetricType metricType)
		{
			return RetrieveValue(_chartRuMetricToReportDataType, metricType,
				AvailablePartitionTestReportMetricDataType.Counter);
		}

		/// <summary>
		/// Synthetic overload with the same Counter fallback. Details, which ToChartSyntheticMetric
		/// can return, is given no entry by BuildChartMetricToReportDataTypeMapping, so it is
		/// handed the Counter fallback.
		/// </summary>
		public static AvailablePartitionTestReportMetricDataType ToDefaultReportMetricDataType(
			AvailableChartSyntheticMetricType metricType)
		{
			return RetrieveValue(_chartSnMetricToReportDataType, metricType,
				AvailablePartitionTestReportMetricDataType.Counter);
		}

		/// <summary>
		/// Fills _reportBreakdownToNonDateKey and _reportNonDateKeyToBreakdown. Pairs passed to
		/// Mirror involve both tables. The direct assignments at the end write only to
		/// _reportBreakdownToNonDateKey, because several breakdowns there share a key.
		/// </summary>
		private static void BuildReportBreakdownToNonDateKeyMapping()
		{
			// Every Mirror call passes the key-to-breakdown table first and the breakdown-to-key
			// table second. Keep that order when adding pairs so that entries land in the intended
			// table.
			Mirror(AvailableReportBreakdown.Node, AvailableLightCustomReportNonDateKey.Location,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.ISP, AvailableLightCustomReportNonDateKey.ISP, _reportNonDateKeyToBreakdown,
				_reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.City, AvailableLightCustomReportNonDateKey.City, _reportNonDateKeyToBreakdown,
				_reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.Test, AvailableLightCustomReportNonDateKey.Test, _reportNonDateKeyToBreakdown,
				_reportBreakdownToNonDateKey);
			// Step pairs with TransactionStep. Below, StepName and StepOrder pair with
			// TransactionStepName and TransactionStepNameWithIndex. The three are distinct keys,
			// so all three pairs can coexist in both tables.
			Mirror(AvailableReportBreakdown.Step, AvailableLightCustomReportNonDateKey.TransactionStep,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			// Several pairs do not match by name: Time with Date, Node with Location, Zone with
			// ContentZone, Host with HostCollection. Look up the pair here rather than assuming
			// same-named members correspond.
			Mirror(AvailableReportBreakdown.Time, AvailableLightCustomReportNonDateKey.Date, _reportNonDateKeyToBreakdown,
				_reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.Zone, AvailableLightCustomReportNonDateKey.ContentZone,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.Host, AvailableLightCustomReportNonDateKey.HostCollection,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.Country, AvailableLightCustomReportNonDateKey.Country,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.Continent, AvailableLightCustomReportNonDateKey.Continent,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.StepName, AvailableLightCustomReportNonDateKey.TransactionStepName,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.ASN, AvailableLightCustomReportNonDateKey.ASN, _reportNonDateKeyToBreakdown,
				_reportBreakdownToNonDateKey);
			// HopIP pairs with Address, a key whose name does not mention hops.
			Mirror(AvailableReportBreakdown.HopIP, AvailableLightCustomReportNonDateKey.Address,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.ErrorType, AvailableLightCustomReportNonDateKey.ErrorType,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.ErrorCode, AvailableLightCustomReportNonDateKey.ErrorCode,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			// ErrorLevel pairs with IsChildRequest, another pairing whose names differ.
			Mirror(AvailableReportBreakdown.ErrorLevel, AvailableLightCustomReportNonDateKey.IsChildRequest,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.URL, AvailableLightCustomReportNonDateKey.PageUrl,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			// Monitor pairs with MonitorType and Facility with Facility. Facility is the last
			// same-named pair before StepOrder.
			Mirror(AvailableReportBreakdown.Monitor,
				AvailableLightCustomReportNonDateKey.MonitorType, _reportNonDateKeyToBreakdown,
				_reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.Facility, AvailableLightCustomReportNonDateKey.Facility,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);
			Mirror(AvailableReportBreakdown.StepOrder,
				AvailableLightCustomReportNonDateKey.TransactionStepNameWithIndex,
				_reportNonDateKeyToBreakdown, _reportBreakdownToNonDateKey);

			// These entries are one-way: only _reportBreakdownToNonDateKey is written. A
			// key-to-breakdown table can hold one breakdown per key, and HopsRequestLevel and
			// Domain are each shared by more than one breakdown below.
			_reportBreakdownToNonDateKey[AvailableReportBreakdown.ErrorDescription] =
				AvailableLightCustomReportNonDateKey.ErrorDescription;
			_reportBreakdownToNonDateKey[AvailableReportBreakdown.Domain] =
				AvailableLightCustomReportNonDateKey.Domain;
			// StepHopLevel, Level and HopNumber all map to HopsRequestLevel. Converting
			// HopsRequestLevel back could name only one of the three, which is why none of them is
			// mirrored.
			_reportBreakdownToNonDateKey[AvailableReportBreakdown.StepHopLevel] =
				AvailableLightCustomReportNonDateKey.HopsRequestLevel; // The hopsRequestLevel is the instance for hops
			_reportBreakdownToNonDateKey[AvailableReportBreakdown.Level] =
				AvailableLightCustomReportNonDateKey.HopsRequestLevel;
			_reportBreakdownToNonDateKey[AvailableReportBreakdown.HopNumber] =
				AvailableLightCustomReportNonDateKey
					.HopsRequestLevel; // The hopsRequestLevel is the instance for hops
			// HopHostname shares the Domain key with the Domain breakdown, so both breakdowns
			// produce the same non-date key.
			_reportBreakdownToNonDateKey[AvailableReportBreakdown.HopHostname] =
				AvailableLightCustomReportNonDateKey.Domain;
			// HopCity and HopCountry have their own keys, separate from City and Country, which
			// are mirrored above. They are still written in one direction only.
			_reportBreakdownToNonDateKey[AvailableReportBreakdown.HopCity] = AvailableLightCustomReportNonDateKey.HopCity;
			_reportBreakdownToNonDateKey[AvailableReportBreakdown.HopCountry] =
				AvailableLightCustomReportNonDateKey.HopCountry;
		}

		/// <summary>
		/// Two-argument convenience overload. testType is nullable and passed through unchanged.
		/// </summary>
		public static AvailableReportBreakdown ToAvailableReportBreakdown(AvailableDisplayTestType? testType,
			AvailableLightCustomReportNonDateKey key)
		{
			// Forwards to the three-parameter overload with false as the third argument, so both
			// overloads behave the same for that setting.
			return ToAvailableReportBreakdown(testType, key, false);
		}
	}
}
