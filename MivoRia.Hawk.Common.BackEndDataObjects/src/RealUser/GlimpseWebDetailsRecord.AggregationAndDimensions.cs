/*
 * Turns one real-user page-view record into report data. AggregateMeasurement picks, for each
 * metric type, which stored field, flag or derived value is fed into a measurement through the
 * static helpers on GlimpseDetailsRecord, and reports whether anything was added. GetDimensionKey
 * picks the grouping key for a report filter: a stored id, text from the caller's delegate, or,
 * for dimensions not handled here, the result from the attached _detailsRecord. The smaller
 * helpers normalize the status code, resolve stored page group and variation indexes through a
 * FeederGlimpseSite, and update the bit flags.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Glimpse data
    /// </summary>
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {
        #region Access Helpers

        /// <summary>
        /// Returns true only when the chosen case actually hands a value to the measurement and,
        /// where a helper is used, that helper reports success. The switch has no default, so a
        /// metric type without a case leaves the measurement untouched and returns false.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Starts false so that guarded cases that skip the record, and metric types with no
            // case, report that nothing was aggregated.
            bool aggregated = false;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.AboveTheFoldMark: // Above The Fold (msec) - q1 : dom complete - the last visible image.
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _aboveTheFoldMark, helperData);
                    break;
                // Only page views or records with an error take part. An error passes 0 and an
                // error-free page view passes 1, always over 1, so two page views with one error
                // contribute the pairs (0,1) and (1,1).
                case AvailablePartitionTestReportMetricType.RenderingCompleteness:
                    if (HasError || IsNewPageView)
                        aggregated = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 0 : 1, 1, helperData);
                    break;
                // This metric is fed from ConnectTimeMSec. The TimeToFirstByteMSec metric has its
                // own case further down, which also requires a positive value.
                case AvailablePartitionTestReportMetricType.FirstByteTimeMSec: // Connection time (msec)
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, ConnectTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ImageResourceLoadTimeMSec:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _contentLoadTimeMSec, helperData);
                    break;
                // Records that are neither a conversion nor a new session are skipped. Otherwise
                // the first value is 1 for a conversion and the second is 1 for a new session, so
                // a conversion inside a continuing session passes (1,0).
                case AvailablePartitionTestReportMetricType.ConversionNewSessionPercentage:
                    if (IsConversion || IsNewSession)
                        aggregated = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, IsConversion ? 1 : 0, IsNewSession ? 1 : 0, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ConversionCount:
                    // The boolean overload of IncrementCounterMeasurement is used here. CrashCount
                    // below turns its flag into 0 or 1 and uses the int overload.
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsConversion, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.CrashCount:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsCrash ? 1 : 0, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.CumulativeLayoutShift:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, CumulativeLayoutShift, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.DeadClickCount:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasDeadClick, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.DNSTimeMSec:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec, helperData); // Returns true if was not excluded using _displayThresholdsMSec
                    break;
                case AvailablePartitionTestReportMetricType.DocCompleteTimeMSec: // Dom load time - Doc Complete.
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _docCompleteTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.DOMInteractiveMSec:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _domInteractiveTimeMSec, helperData); // Returns true if was not excluded using _displayThresholdsMSec
                    break;
                case AvailablePartitionTestReportMetricType.DOMLoadedMSec: // Dom load time - Doc Interactive.
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _domLoadedTimeMSec, helperData); // Returns true if was not excluded using _displayThresholdsMSec
                    break;
                // Same guard as RenderingCompleteness, with the value flipped: an error passes 1
                // and an error-free page view passes 0, each over 1.
                case AvailablePartitionTestReportMetricType.ErrorRate: // 100 * Error count per fetch.
                    if (HasError || IsNewPageView)
                        aggregated = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 1 : 0, 1, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.EndpointScore: // Application Score
                    // The score is computed per record from doc complete, visually complete and
                    // wait times plus the error flag. The nullable result is passed to the helper
                    // as it is.
                    double? rawResultT = EndpointScoreUtilities.GenerateAppScore(_docCompleteTimeMSec, _visuallyCompleteTimeMSec, _waitTimeMSec, HasError);
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, rawResultT, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.EngagementTimeMSec:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, this._engagementTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.EntryToLoadMSec: // Time from arrival at this page from external to the page load time (used to quantify a problem with the previous page)
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _entryToLoadMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ErrorClickCount:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasErrorClick, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ExitMSec: // Time from this URL arrival until the visitor clicks a link outside Mivoria
                    // The caller's helper data decides the bounce state. A bounce passes 1 and a
                    // non-bounce passes -1, with the second value set by the new-session flag.
                    // When the state is unknown, only a new session is counted, as (0,1). For
                    // example, a new session that did not bounce passes (-1,1).
                    bool? exit = helperData.IsBounce(this);

                    if (exit.HasValue)
                    {
                        aggregated = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, exit.Value ? 1 : -1, IsNewSession ? 1 : 0, helperData);
                    }
                    else if (IsNewSession)
                    {
                        aggregated = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, 0, 1, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ExitCounter: // Visitor bounce counter - a boolean indicating if the page arrival session was a bounce (when page is the session entry page) or not (when visitor continued browsing onwards from this page to additional pages in the site)
                    // A known bounce increments the counter and a known non-bounce decrements it.
                    // An unknown state leaves the counter untouched, so the method returns false.
                    bool? bounce = helperData.IsBounce(this);

                    if (bounce.HasValue)
                    {
                        // increment or decrement still sampled bounce
                        if (bounce.Value)
                            aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                        else
                            aggregated = GlimpseDetailsRecord.DecrementCounterMeasurement(measurement, true, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ExitToEntryMSec: // Time from the session initial page last arrival from outside the site until arrival at this page
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _exitToEntryMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ExitToLoadMSec: // Time from arrival at this page from external to the page load time (used to quantify how much time visitors wait before visiting other sites from that page)
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, ExitToLoadMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.FirstContentPaintMs:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _firstContentfulPaint, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.FirstInputDelay:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _firstInputDelay, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.FirstPaintMs:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _firstPaint, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.FirstEngagementTimeMSec:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, this._firstEngagementTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.FullConnectTimeMSec:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _fullConnectTimeMSec, helperData); // Returns true if was not excluded using _displayThresholdsMSec
                    break;
                case AvailablePartitionTestReportMetricType.FullyLoadedMark: // Time to Fully Loaded (msec)
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _fullyLoadedMark, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.FullyVisibleMark: // Time to First Fully Visible (msec)
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _fullyVisibleMark, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.InteractionToNextPaint: // Time from user interaction (pointerdown, keydown) to the next frame paint. Combined with hassle, Rage and Slow Clicks counters
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, this.InteractionToNextPaint, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.JavaScriptErrorsCount: // JavaScript Errors Count
                case AvailablePartitionTestReportMetricType.ScriptErrorCount: // Script Error Count
                    // Both metric types add a single 1 for each record with an error, however many
                    // errors it holds. The per-record error count is used only by
                    // ScriptErrorsPerPageView.
                    if (HasError)
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, 1, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.LargestContentfulPaintTimeMSec:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, LargestContentfulPaintTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.CustomUserDefinedValue: // Custom user defined
                    // Starts at zero because the dictionary lookup needs an out target. The value
                    // is only used when the lookup succeeds.
                    double result = 0;

                    // The value is looked up by the caller's InsightIndicatorId. A null dictionary
                    // or a missing key makes the condition false, and nothing is aggregated.
                    if (_dictionaryInsightIndicators?.TryGetValue(helperData.InsightIndicatorId, out result) ?? false)
                    {
                        // A sampled measurement is weighted by the caller's
                        // GlimpseSamplingMultiplier. Any other measurement receives the raw value.
                        if (measurement is IMeasurementSampled sampled)
                            sampled.Aggregate(result, helperData.GlimpseSamplingMultiplier);
                        else
                            measurement.Aggregate(result);

                        // Set directly because this path bypasses the GlimpseDetailsRecord
                        // helpers, so no helper result is available.
                        aggregated = true;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.NumberOfRequests:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, NumberOfRequests, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.PageAbortCount:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsPageAbort, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.PageViewCount:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsNewPageView, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.PageviewsPerSession:
                    // Track the page views in new session event so it will be averaged on all sessions.
                    if (IsNewPageView)
                        aggregated = GlimpseDetailsRecord.AggregateRatioMeasurement(measurement, 1, IsNewSession ? 1 : 0, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RageClickCount: // Rage Click Counter
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasRageClick, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.LoadTimeMSec:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, this._loadTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RedirectCount:
                    // New page views are included even with zero redirects, so pages without
                    // redirects count in the average. Other records count only when they carry at
                    // least one redirect. The cast selects the int overload.
                    if (IsNewPageView || 0 < _redirectCount)
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)_redirectCount, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RedirectTimeMSec:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _redirectTimeMSec, helperData); // Returns true if was not excluded using _displayThresholdsMSec
                    break;
                case AvailablePartitionTestReportMetricType.ResourceSize: // Returns the DocumentFileSize
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, this._documentFileSize, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.SalesItemsCount: // Sales Items Count
                    // Records with no sales items are left out, so zeros do not lower the
                    // aggregate.
                    if (0 < _salesItems)
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)_salesItems, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.SalesRevenue: // Sales Revenue
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _salesRevenue, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ScriptErrorsPerPageView: // Script Errors Per Page View
                    // Aggregate in the average when new page view or script errors is nonzero.
                    if (IsNewPageView || 0 < _javaScriptErrorCount)
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)_javaScriptErrorCount, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.SessionTerminatorCount: // Session Terminator Count
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsSessionTerminator, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.SessionTerminatorCountPercentage: // Session Terminator Count in % per NavigationTiming - per fetch
                    // Only page views take part. A session terminator passes (1,1) and any other
                    // page view passes (0,1).
                    if (IsNewPageView)
                    {
                        if (IsSessionTerminator)
                            aggregated = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, 1, 1, helperData);
                        else
                            aggregated = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, 0, 1, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.SslTimeMSec:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec, helperData); // Returns true if was not excluded using _displayThresholdsMSec
                    break;
                case AvailablePartitionTestReportMetricType.ThrashedCursorCount: // Thrashed Cursor Counter
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasThrashedCursor, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ThrashedCursorRate: // Thrashed Cursor Rate
                    // Unlike the guarded percentage cases above, every record is counted here,
                    // with 0 or 1 over 1.
                    aggregated = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasThrashedCursor ? 1 : 0, 1, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TimeOnPageMSec:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, this._timeOnPageMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TimeToFirstByteMSec:
                    // The property is read once into a local that has the same name. Zero and
                    // negative values are then skipped.
                    int TimeToFirstByteMSec = this.TimeToFirstByteMSec;

                    if (0 < TimeToFirstByteMSec)
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, TimeToFirstByteMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TimeToInteractive:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _timeToInteractive, helperData); // Returns true if was not excluded using _displayThresholdsMSec
                    break;
                case AvailablePartitionTestReportMetricType.TimeToUserActionMark:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _timeToUserActionMark, helperData); // Returns true if was not excluded using _displayThresholdsMSec
                    break;
                case AvailablePartitionTestReportMetricType.TotalAjaxMSec:
                    int TotalAjaxMSec = this.TotalAjaxMSec;

                    // Zero and negative totals skip this record, so the method returns false for
                    // it.
                    if (0 < TotalAjaxMSec)
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _totalAjaxMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ResponseTimeMSec:
                    // For ResponseTime, we want to check > 0 because of absent client interaction results in 0 for Response Time ("Page Response Time" metric). Otherwise, the average Page Response time will go down significantly. it doesn't make sense to have 0 in there either.
                    if (0 < _responseTimeMSec)
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _responseTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.UserSessionCount:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsNewSession, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.VisuallyCompleteTimeMSec:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _visuallyCompleteTimeMSec, helperData); // Returns true if was not excluded using _displayThresholdsMSec
                    break;
                case AvailablePartitionTestReportMetricType.WaitTimeMSec:
                    // Zero or negative wait times are skipped. The same field also feeds the
                    // EndpointScore calculation above.
                    if (0 < _waitTimeMSec)
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.WaterfallCount:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasWaterfall, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.LongTask:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, LongTaskTimeMSec, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.TotalBlockingTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, TotalBlockingTimeMSec, helperData);
                    break;
            }

            return aggregated;
        }

        /// <summary>
        /// Returns the value that records are grouped by for the filter's dimension. Most text
        /// dimensions come from delGenerateObject and are turned into an empty string when it
        /// returns null. PageHash, URLLabel, TestUrl, ColoHostName, UrlBucket and IPAddress keep a
        /// null from the delegate. A dimension with no case here is answered by _detailsRecord,
        /// which gives null when there is none.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object key = null;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ActiveSynthTestElements:
                    // The key is one string built from all tracepoints in
                    // _dictionaryInsightTracepoints, using the helper's true option.
                    key = SyntheticNodeCustomTestDataElementContainer.GetAllTracepointString(this._dictionaryInsightTracepoints, true);
                    break;
                case AvailableLightCustomReportNonDateKey.BrowserType:
                    // For text-based or full-text filters, the delegate supplies the display text.
                    // Otherwise the stored numeric id is used as the key. The mobile brand, device
                    // type and OS cases below follow the same rule.
                    if (filter.IsFilterTextBasedOrDisplayAsFullText)
                        key = delGenerateObject(this, filter) ?? string.Empty;
                    else
                        key = this._browserTypeId;
                    break;
                case AvailableLightCustomReportNonDateKey.BrowserVersion:
                case AvailableLightCustomReportNonDateKey.ConnectionType:
                case AvailableLightCustomReportNonDateKey.Continent:
                    key = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorCode:
                    // Uses the dimension value of the attached details record when there is one.
                    // Otherwise it falls back to this record's own ErrorCode.
                    if (this._detailsRecord != null)
                        key = this._detailsRecord.ErrorCodeDimension;
                    else
                        key = ErrorCode.Value;
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorType:
                    // The error type enum is cast to int, and the helper returns either that id or
                    // its full text, depending on DisplayAsFullText.
                    key = DataViewDimensionHelper.GetErrorTypeIdOrFullText((int)ErrorType, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorMessage:
                    key = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.HasReplay:
                    key = HasSessionReplay;
                    break;
                case AvailableLightCustomReportNonDateKey.HasWaterfall:
                    key = HasWaterfall;
                    break;
                case AvailableLightCustomReportNonDateKey.HostName:
                    key = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.ImageElementName:
                    key = this._inpDebugInfo;
                    break;
                case AvailableLightCustomReportNonDateKey.MobileBrandType:
                    if (filter.IsFilterTextBasedOrDisplayAsFullText)
                        key = delGenerateObject(this, filter) ?? string.Empty;
                    else
                        key = this._mobileBrandTypeId;
                    break;
                case AvailableLightCustomReportNonDateKey.MobileDeviceType:
                    if (filter.IsFilterTextBasedOrDisplayAsFullText)
                        key = delGenerateObject(this, filter) ?? string.Empty;
                    else
                        key = this._mobileDeviceTypeId;
                    break;
                case AvailableLightCustomReportNonDateKey.JavascriptProviderVersion:
                    key = this.JavascriptProviderVersionString;
                    break;
                case AvailableLightCustomReportNonDateKey.OSType:
                    if (filter.IsFilterTextBasedOrDisplayAsFullText)
                        key = delGenerateObject(this, filter) ?? string.Empty;
                    else
                        key = this._osTypeId;
                    break;
                case AvailableLightCustomReportNonDateKey.PageGroupIndex:
                    key = this._pageGroupIndex;
                    break;
                case AvailableLightCustomReportNonDateKey.PageHash:
                    // Unlike PageName and PageUrl, a null from the delegate is kept as the key
                    // rather than turned into an empty string.
                    key = delGenerateObject(this, filter);
                    break;
                case AvailableLightCustomReportNonDateKey.PageName:
                    key = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.PageUrl:
                    key = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.Region:
                    key = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.ResponseCode:
                    // Goes through GetStatusCode, so a missing code groups under 200 and a zero
                    // code groups under null.
                    key = GetStatusCode();
                    break;
                case AvailableLightCustomReportNonDateKey.ScreenResolution:
                    key = this.ScreenDimensions;
                    break;
                case AvailableLightCustomReportNonDateKey.TestUrl: // Currently supports only Glimpse
                case AvailableLightCustomReportNonDateKey.ColoHostName:
                case AvailableLightCustomReportNonDateKey.UrlBucket:
                case AvailableLightCustomReportNonDateKey.IPAddress:
                    key = delGenerateObject(this, filter);
                    break;
                case AvailableLightCustomReportNonDateKey.TraceroutePagePath:
                    string pagePath;

                    // The tracepoint is looked up by the filter's associated object id, and a
                    // missing id looks up key 0. The inner break leaves the switch on a hit. A
                    // null dictionary or a miss falls through to the empty-string key.
                    if (this._dictionaryInsightTracepoints != null)
                    {
                        if (this._dictionaryInsightTracepoints.TryGetValue(filter.FilterAssociatedObjectId.GetValueOrDefault(), out pagePath))
                        {
                            key = pagePath;
                            break;
                        }
                    }
                    key = string.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.TraceroutePagePathSubdomain:
                    key = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.UserNetworkScore:
                    key = UserNetworkScore;
                    break;
                case AvailableLightCustomReportNonDateKey.VariationIndex:
                    key = this._variationIndex;
                    break;
                case AvailableLightCustomReportNonDateKey.URLLabel:
                    key = delGenerateObject(this, filter);
                    break;
                default:
                    // Passes false as the third argument to the details record's GetDimensionKey.
                    // If no details record is attached, the key is null.
                    key = _detailsRecord?.GetDimensionKey(filter, delGenerateObject, false);
                    break;
            }

            return key;
        }

        #endregion

        #region Additional Data

        /// <summary>
        /// Use this as it's done in the Java Server.
        /// </summary>
        /// <returns>GetStatusCode</returns>
        public ushort? GetStatusCode()
        {
            // A missing status code is treated as 200, and an explicit 0 becomes null. For
            // example, null gives 200, 0 gives null and 404 stays 404.
            ushort? statusCode = this._statusCode ?? 200;

            return 0 == statusCode ? (ushort?)null : statusCode;
        }

        /// <summary>
        /// this function will load the page group from the feeder if it is not yet loaded.
        /// </summary>
        public FeederGlimpseSitePageGroup GetPageGroupFromPageGroupIndex(FeederGlimpseSite site)
        {
            // Index 0 means no page group, so null is returned without using the site. A null site
            // also yields null.
            if (_pageGroupIndex == 0) return null;
            return site?.LookupPageGroupByIndex(_pageGroupIndex);
        }

        public int GetPageGroupIdFromPageGroupIndex(FeederGlimpseSite site)
        {
            // Same rules as the lookup above, but the result is an id. An index of 0, a null site
            // or a failed lookup all give 0.
            if (_pageGroupIndex == 0) return 0;
            return site?.LookupPageGroupId(_pageGroupIndex) ?? 0;
        }

        /// <summary>
        /// this function will load the variation from the feeder if it is not yet loaded.
        /// </summary>
        public FeederGlimpseSiteVariation GetVariationFromVariationIndex(FeederGlimpseSite site)
        {
            // Index 0 means no variation, so null is returned without using the site. A null site
            // also yields null.
            if (_variationIndex == 0) return null;
            return site?.LookupVariationByIndex(_variationIndex);
        }

        public int GetVariationIdFromVariationIndex(FeederGlimpseSite site)
        {
            // An index of 0, a null site or a null lookup result all give 0.
            if (_variationIndex == 0) return 0;
            return site?.LookupVariationId(_variationIndex) ?? 0;
        }

        public void SetFlag(Flags flag, bool add)
        {
            // The overload that takes the current value computes the updated flags. Its result
            // must be stored back into _bitFlags, or the change is lost.
            _bitFlags = SetFlag(_bitFlags, flag, add);
        }

        #endregion
    }
}
