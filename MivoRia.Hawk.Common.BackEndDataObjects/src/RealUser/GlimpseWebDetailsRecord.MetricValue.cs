/*
 * Turns one real-user page record into a single nullable number for a requested report metric, so
 * that aggregation code can read every metric through one call. GetMetricValue switches on the
 * metric type. Timing, size and count metrics return a stored field or property. Flag metrics
 * return 1 or 0, so a sum over records counts the flagged records and a mean gives their share.
 * Several cases turn zero or missing values into null so the record adds nothing for that metric.
 * Only the GenericInsight case reads the helper data, and any metric type without a case yields
 * null.
 */
using System;

using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, System.ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput
    {
        /// <summary>
        /// Returns the value this record contributes for metricType, as a double or null. The
        /// helperData argument is read only in the GenericInsight case, so callers asking for other
        /// metrics do not depend on its contents.
        /// </summary>
        public Nullable<double> GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // The result starts as null. A metric type not listed below, or a case that assigns
            // nothing, returns null, which lets the caller tell "no value" apart from a real zero.
            Nullable<double> ret = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.AboveTheFoldMSec:
                {
                    ret = this._aboveTheFoldMark;
                    break;
                }

                case AvailablePartitionTestReportMetricType.AccessSuccessPercent:
                {
                    // This inverts HasError and is the complement of ErrorPercent below. A record
                    // with an error gives 0 here and 1 there, so averaging both over the same
                    // records gives shares that add up to 1.
                    ret = this.HasError ? 0 : 1;
                    break;
                }

                case AvailablePartitionTestReportMetricType.ConnectMSec:
                {
                    ret = this.ConnectTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.ContentLoadTimeMSec:
                {
                    ret = this._contentLoadTimeMSec;
                    break;
                }

                // Both metric types read the same conversion flag, and each returns 1 for a
                // converting record and 0 otherwise.
                case AvailablePartitionTestReportMetricType.ConversionPercent:
                case AvailablePartitionTestReportMetricType.TimeOnPageClickPath:
                {
                    ret = this.IsConversion ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.CrashPercent:
                {
                    ret = this.IsCrash ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.CumulativeLayoutShiftChange:
                {
                    ret = this.CumulativeLayoutShift;
                    break;
                }

                case AvailablePartitionTestReportMetricType.DeadClickPercent:
                {
                    ret = this.HasDeadClick ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.DNSMSec:
                {
                    ret = this._dnsTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.DocCompleteMSec:
                {
                    ret = this._docCompleteTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.DomInteractiveTimeMSec:
                {
                    ret = this._domInteractiveTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.DomLoadedMSec:
                {
                    ret = this._domLoadedTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.ErrorPercent:
                {
                    ret = this.HasError ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.Score:
                {
                    // The score is not stored. It is computed on each call from the doc-complete,
                    // visually-complete and wait times plus the error flag, and the helper's
                    // result is converted to a nullable double.
                    ret = EndpointScoreUtilities.GenerateAppScore(this._docCompleteTimeMSec, this._visuallyCompleteTimeMSec, this._waitTimeMSec, this.HasError);
                    break;
                }

                case AvailablePartitionTestReportMetricType.EntryToLoadMSec:
                {
                    ret = this._entryToLoadMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.EngagementTimeMSec:
                {
                    ret = this._engagementTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.ErrorClickPercent:
                {
                    ret = this.HasErrorClick ? 1 : 0;
                    break;
                }

                // Both metric types share the bounce flag, so each returns 1 for a bounced record
                // and 0 otherwise.
                case AvailablePartitionTestReportMetricType.BouncePercent:
                case AvailablePartitionTestReportMetricType.StaySkip:
                {
                    ret = this.IsBounce ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.ExitToEntryMSec:
                {
                    ret = this._exitToEntryMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.ExitToLoadMSec:
                {
                    ret = this.ExitToLoadMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.FirstContentfulPaintMSec:
                {
                    ret = this._firstContentfulPaint;
                    break;
                }

                case AvailablePartitionTestReportMetricType.FirstInputDelayMSec:
                {
                    ret = this._firstInputDelay;
                    break;
                }

                case AvailablePartitionTestReportMetricType.FirstPaintMSec:
                {
                    ret = this._firstPaint;
                    break;
                }

                case AvailablePartitionTestReportMetricType.FirstEngagementTimeMSec:
                {
                    ret = this._firstEngagementTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.FullConnectTimeMSec:
                {
                    ret = this._fullConnectTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.FullyLoadedMSec:
                {
                    ret = this._fullyLoadedMark;
                    break;
                }

                case AvailablePartitionTestReportMetricType.FullyVisibleMSec:
                {
                    ret = this._fullyVisibleMark;
                    break;
                }

                case AvailablePartitionTestReportMetricType.InteractionToNextPaintMSec:
                {
                    ret = this.InteractionToNextPaint;
                    break;
                }

                // These two types give a 1 or 0 error flag, whereas JavaScriptErrorsCount further
                // down returns the stored number of script errors. A record with three script
                // errors gives 1 here but 3 there.
                case AvailablePartitionTestReportMetricType.JavaScriptErrorCount:
                case AvailablePartitionTestReportMetricType.PageErrors:
                {
                    ret = this.HasError ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.GenericInsight:
                {
                    // The dictionary is checked for null before the lookup. If it is missing or
                    // lacks helperData.InsightIndicatorId, ret stays null. helperData itself is
                    // dereferenced only when the dictionary exists.
                    if ((this._dictionaryInsightIndicators != null) && (this._dictionaryInsightIndicators.TryGetValue(helperData.InsightIndicatorId, out double indicatorValue) == true))
                    {
                        ret = indicatorValue;
                    }
                    break;
                }

                case AvailablePartitionTestReportMetricType.LargestContentfulPaintTimeMSec:
                {
                    ret = this.LargestContentfulPaintTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.NumberOfRequests:
                {
                    ret = this.NumberOfRequests;
                    break;
                }

                case AvailablePartitionTestReportMetricType.PageAbortPercent:
                {
                    ret = this.IsPageAbort ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.ScoreViews:
                // A sum over records of this 1 or 0 value counts the new page views. For example,
                // five records of which two start a new page view give 2.
                case AvailablePartitionTestReportMetricType.PageViews:
                {
                    ret = this.IsNewPageView ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RageClickPercent:
                {
                    ret = this.HasRageClick ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.LoadTimeMSec:
                {
                    ret = this._loadTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RedirectCount:
                {
                    ret = this._redirectCount;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RedirectTimeMSec:
                {
                    ret = this._redirectTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.ResponseBodyBytes:
                {
                    // A missing file size leaves the result null rather than 0.
                    if (this._documentFileSize != null)
                    {
                        // The size is capped at int.MaxValue before the cast to int. A size of
                        // 3,000,000,000 becomes 2,147,483,647 instead of wrapping to a negative
                        // number.
                        ret = (int)Math.Min((uint)int.MaxValue, this._documentFileSize.Value);
                    }
                    break;
                }

                case AvailablePartitionTestReportMetricType.SalesItems:
                {
                    // Only positive item counts are reported. A count of 0 gives null, so the
                    // record is left out instead of adding a zero, while 3 gives 3.0.
                    ret = ((this._salesItems > 0) ? (Nullable<double>)this._salesItems : null);
                    break;
                }

                case AvailablePartitionTestReportMetricType.SalesRevenue:
                {
                    ret = this._salesRevenue;
                    break;
                }

                case AvailablePartitionTestReportMetricType.JavaScriptErrorsCount:
                {
                    ret = this._javaScriptErrorCount;
                    break;
                }

                case AvailablePartitionTestReportMetricType.SessionTerminatorPercent:
                // Both metric types share the session-terminator flag, which is 1 when this record
                // ends its session and 0 otherwise.
                case AvailablePartitionTestReportMetricType.StayLeave:
                {
                    ret = this.IsSessionTerminator ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.SSLMSec:
                {
                    ret = this._sslTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.ThrashedCursorCount:
                // The count and percent types both use the same 1 or 0 flag and differ only in how
                // the caller combines the values. Over four records with one thrashed cursor, a
                // sum gives 1 and a mean gives 0.25.
                case AvailablePartitionTestReportMetricType.ThrashedCursorPercent:
                {
                    ret = this.HasThrashedCursor ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.TimeOnPageMSec:
                {
                    ret = this._timeOnPageMSec;
                    break;
                }

                // A time to first byte of exactly 0 is treated as missing and returned as null, so
                // a zero reading is never reported as a real duration.
                case AvailablePartitionTestReportMetricType.TimeToFirstByteMSec:
                {
                    ret = this.TimeToFirstByteMSec;
                    if (ret == 0)
                    {
                        ret = null;
                    }
                    break;
                }

                case AvailablePartitionTestReportMetricType.TimeToInteractive:
                {
                    ret = this._timeToInteractive;
                    break;
                }

                case AvailablePartitionTestReportMetricType.TimeToUserActionMSec:
                {
                    ret = this._timeToUserActionMark;
                    break;
                }

                case AvailablePartitionTestReportMetricType.TotalAjaxMSec:
                {
                    // Only positive totals are returned, and zero or less gives null. The int?
                    // intermediate is converted to a nullable double on assignment.
                    int? intValue = (this.TotalAjaxMSec > 0) ? this._totalAjaxMSec : null;
                    ret = intValue;
                    break;
                }

                case AvailablePartitionTestReportMetricType.TransactionTimeMSec:
                {
                    // The same rule holds for response time: 0 gives null and 1200 gives 1200.0.
                    // The explicit Nullable<int> cast gives both branches of the conditional one
                    // type.
                    int? intValue = (this._responseTimeMSec > 0) ? (Nullable<int>)this._responseTimeMSec : null;
                    ret = intValue;
                    break;
                }

                case AvailablePartitionTestReportMetricType.NewSession:
                {
                    ret = this.IsNewSession ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.VisuallyCompleteMSec:
                {
                    ret = this._visuallyCompleteTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.WaitMSec:
                {
                    // The same rule holds for wait time: 0 or less gives null, while 250 gives
                    // 250.0.
                    int? intValue = (this._waitTimeMSec > 0) ? (Nullable<int>)this._waitTimeMSec : null;
                    ret = intValue;
                    break;
                }

                case AvailablePartitionTestReportMetricType.WaterfallChartPercent:
                {
                    ret = this.HasWaterfall ? 1 : 0;
                    break;
                }

                case AvailablePartitionTestReportMetricType.LongTaskTimeMSec:
                {
                    ret = this.LongTaskTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.TotalBlockingTimeMSec:
                {
                    ret = this.TotalBlockingTimeMSec;
                    break;
                }
            }
            // The value is returned as set by the matching case, or null when no case matched or
            // the case found nothing.
            return ret;
        }
    }
}
