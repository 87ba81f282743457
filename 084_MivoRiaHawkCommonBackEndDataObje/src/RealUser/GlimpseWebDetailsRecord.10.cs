/*
 * Turns one recorded page view into a single nullable number for whichever report metric is
 * requested. The method compares the metric kind against a long chain of branches and takes the
 * first one that matches. That branch either reads a field or property, turns a flag into 1 or 0,
 * drops non-positive timings to null, calls the endpoint scoring helper, or looks the value up in
 * the insight-indicator dictionary. Only the insight-indicator branch reads the helper data.
 */
using System;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord
    {
        /// <summary>
        /// Some branches accept two metric kinds, which then give identical values: CrmOutcome and
        /// Conversions, Bounce and ExitEntryBounce, PageView and PageViews, HasError and Failure,
        /// SessionTerminationFlag and TerminatesSession, Thrashing and ThrashedCursor. Availability
        /// is the inverse of Error: a record with HasError true gives 0 for Availability and 1 for
        /// Error. helperData is used only in the InsightIndicator branch, so other kinds never
        /// touch it.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // The result stays null when no branch matches, so a metric kind with no branch gives
            // the same result as a metric that has no value. A new kind needs its own branch to
            // produce anything.
            double? metricValue = null;
            // Flag branches always give 1 or 0 and never null, so summing them over many records
            // counts the records that have the flag. Timing branches pass the stored nullable
            // value through unchanged unless the branch filters it.
            if (metricType == AvailablePartitionTestReportMetricType.AboveTheFoldMark)
                metricValue = this._aboveTheFoldMark;
            else if (metricType == AvailablePartitionTestReportMetricType.Availability)
                metricValue = this.HasError ? 0 : 1;
            else if (metricType == AvailablePartitionTestReportMetricType.ConnectTimeMSec)
                metricValue = this.ConnectTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.ContentLoadTimeMSec)
                metricValue = this._contentLoadTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.CrmOutcome ||
                     metricType == AvailablePartitionTestReportMetricType.Conversions)
                metricValue = this.IsConversion ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.Crash)
                metricValue = this.IsCrash ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.CumulativeLayoutShift)
                metricValue = this.CumulativeLayoutShift;
            else if (metricType == AvailablePartitionTestReportMetricType.DeadClick)
                metricValue = this.HasDeadClick ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.DnsTimeMSec)
                metricValue = this._dnsTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.DocCompleteTimeMSec)
                metricValue = this._docCompleteTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.DomInteractiveTimeMSec)
                metricValue = this._domInteractiveTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.DomLoadedTimeMSec)
                metricValue = this._domLoadedTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.Error)
                metricValue = this.HasError ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.EndpointScoreHoverless)
            {
                // The score is built from the document-complete time, the visually-complete time,
                // the wait time and the error flag, all read straight from the record.
                int? docCompleteTimeMSec = this._docCompleteTimeMSec;
                int? visuallyCompleteTimeMSec = this._visuallyCompleteTimeMSec;
                // The raw wait time goes to the scorer as it is. A zero or negative wait is passed
                // on, unlike in the WaitTimeMSec branch, which turns it into null.
                int? waitTimeMSec = (int?) _waitTimeMSec;
                // HasError is a plain bool, since the Availability branch uses it as a condition,
                // so this nullable argument is never null here.
                bool? hasError = (bool?) HasError;

                // This branch always passes null for the thumbnail redraw time and the time
                // difference, so the score uses only the four values above.
                double? thumbnailRedrawMSec = null;
                int? timeDifferenceMSec = null;

                // Whatever GenerateAppScore returns, including null, becomes the metric value with
                // no further change.
                metricValue = EndpointScoreUtilities.GenerateAppScore(docCompleteTimeMSec, visuallyCompleteTimeMSec,
                    waitTimeMSec, hasError,
                    thumbnailRedrawMSec, timeDifferenceMSec);
            }
            else if (metricType == AvailablePartitionTestReportMetricType.EntryToLoadMSec)
                metricValue = this._entryToLoadMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.EngagementTimeMSec)
                metricValue = this._engagementTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.ErrorClick)
                metricValue = this.HasErrorClick ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.Bounce ||
                     metricType == AvailablePartitionTestReportMetricType.ExitEntryBounce)
                metricValue = this.IsBounce ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.ExitToEntryMSec)
                metricValue = this._exitToEntryMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.ExitToLoadMSec)
                metricValue = this.ExitToLoadMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.FirstContentfulPaint)
                metricValue = this._firstContentfulPaint;
            else if (metricType == AvailablePartitionTestReportMetricType.FirstInputDelay)
                metricValue = this._firstInputDelay;
            else if (metricType == AvailablePartitionTestReportMetricType.FirstPaint)
                metricValue = this._firstPaint;
            else if (metricType == AvailablePartitionTestReportMetricType.FirstEngagementTimeMSec)
                metricValue = this._firstEngagementTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.FullConnectTimeMSec)
                metricValue = this._fullConnectTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.FullyLoadedMark)
                metricValue = this._fullyLoadedMark;
            else if (metricType == AvailablePartitionTestReportMetricType.FullyVisibleMark)
                metricValue = this._fullyVisibleMark;
            else if (metricType == AvailablePartitionTestReportMetricType.InteractionToNextPaint)
                metricValue = this.InteractionToNextPaint;
            else if (metricType == AvailablePartitionTestReportMetricType.HasError ||
                     metricType == AvailablePartitionTestReportMetricType.Failure)
                metricValue = this.HasError ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.InsightIndicator)
            {
                // This receives the indicator value only when the lookup succeeds.
                double indicatorValue;
                // If the dictionary is null, or it has no entry for helperData.InsightIndicatorId,
                // the result stays null rather than 0. A record without that indicator can
                // therefore be told apart from one that recorded 0.
                if (this._dictionaryInsightIndicators != null &&
                    this._dictionaryInsightIndicators.TryGetValue(helperData.InsightIndicatorId, out indicatorValue))
                    metricValue = indicatorValue;
            }
            else if (metricType == AvailablePartitionTestReportMetricType.LargestContentfulPaintTimeMSec)
                metricValue = this.LargestContentfulPaintTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.NumberOfRequests)
                metricValue = this.NumberOfRequests;
            else if (metricType == AvailablePartitionTestReportMetricType.PageAbort)
                metricValue = this.IsPageAbort ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.PageView ||
                     metricType == AvailablePartitionTestReportMetricType.PageViews)
                metricValue = this.IsNewPageView ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.RageClick)
                metricValue = this.HasRageClick ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.LoadTimeMSec)
                metricValue = this._loadTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.RedirectCount)
                metricValue = this._redirectCount;
            else if (metricType == AvailablePartitionTestReportMetricType.RedirectTimeMSec)
                metricValue = this._redirectTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.Size)
                metricValue = this._documentFileSize.HasValue
                    ? (int)Math.Min(int.MaxValue, this._documentFileSize.Value)
                    : default(double?);
            else if (metricType == AvailablePartitionTestReportMetricType.TransactionTransactionItems)
                metricValue = this._salesItems > 0 ? (int)this._salesItems : default(double?);
            else if (metricType == AvailablePartitionTestReportMetricType.TransactionValue)
                metricValue = this._salesRevenue;
            else if (metricType == AvailablePartitionTestReportMetricType.ScriptError)
                metricValue = this._javaScriptErrorCount;
            else if (metricType == AvailablePartitionTestReportMetricType.SessionTerminationFlag ||
                     metricType == AvailablePartitionTestReportMetricType.TerminatesSession)
                metricValue = this.IsSessionTerminator ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.SslTimeMSec)
                metricValue = this._sslTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.Thrashing ||
                     metricType == AvailablePartitionTestReportMetricType.ThrashedCursor)
                metricValue = this.HasThrashedCursor ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.TimeOnPageMSec)
                metricValue = this._timeOnPageMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.TimeToFirstByteMSec)
                metricValue = this.TimeToFirstByteMSec != 0 ? (int?)this.TimeToFirstByteMSec : null;
            else if (metricType == AvailablePartitionTestReportMetricType.TimeToInteractive)
                metricValue = this._timeToInteractive;
            else if (metricType == AvailablePartitionTestReportMetricType.TimeToUserActionMark)
                metricValue = this._timeToUserActionMark;
            else if (metricType == AvailablePartitionTestReportMetricType.TotalAjaxMSec)
                metricValue = TotalAjaxMSec > 0 ? this._totalAjaxMSec ?? (int?)null : (int?)null;
            else if (metricType == AvailablePartitionTestReportMetricType.TotalTimeMSec)
                metricValue = _responseTimeMSec > 0 ? _responseTimeMSec : (int?)null;
            else if (metricType == AvailablePartitionTestReportMetricType.NewSession)
                metricValue = this.IsNewSession ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.VisuallyCompleteTimeMSec)
                metricValue = this._visuallyCompleteTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.WaitTimeMSec)
                metricValue = _waitTimeMSec > 0 ? _waitTimeMSec : (int?)null;
            else if (metricType == AvailablePartitionTestReportMetricType.Waterfall)
                metricValue = this.HasWaterfall ? 1 : 0;
            else if (metricType == AvailablePartitionTestReportMetricType.LongTaskTimeMSec)
                metricValue = this.LongTaskTimeMSec;
            else if (metricType == AvailablePartitionTestReportMetricType.TotalBlockingTimeMSec)
                metricValue = this.TotalBlockingTimeMSec;

            // Some earlier branches reshape their value. Size is capped at int.MaxValue, so
            // 3,000,000,000 is reported as 2,147,483,647. A sales-item count of zero or less gives
            // null. A TimeToFirstByteMSec of exactly 0 gives null. TotalTimeMSec and WaitTimeMSec
            // give null unless they are positive. TotalAjaxMSec tests the TotalAjaxMSec property
            // for a positive value but returns the _totalAjaxMSec field.
            return metricValue;
        }
    }
}
