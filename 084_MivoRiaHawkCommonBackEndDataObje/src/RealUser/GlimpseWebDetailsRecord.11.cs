/*
 * Turns one web real-user record into report data. AggregateMeasurement maps a metric type to one
 * of the record's fields or flags and passes it to a shared GlimpseDetailsRecord helper: a plain
 * aggregate, a percentage, a ratio, or a counter increment or decrement. It returns whether a
 * helper was reached, or whether an insight value was added. GetDimensionKey maps a filter type to
 * a grouping key: a raw field, text produced by the caller's delegate, or, for types it does not
 * handle, the answer of the attached _detailsRecord. Small helpers turn the stored status code,
 * page group index and variation index into values, using a FeederGlimpseSite for lookups; an
 * index of 0 means none.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;

using MivoRia.Hawk.Common.BackEndDataObjects.CustomQueryDefinition;
using MivoRia.Hawk.Common.BackEndDataObjects.Events;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.Monitors;
using MivoRia.Hawk.Common.BackEndDataObjects.Monitors.Waterfall;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.Table;
using MivoRia.Hawk.Common.BackEndDataObjects.Agents.AgentFilter;
using MivoRia.Common.Core.Convert;
using MivoRia.Common.Core.Format;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.JSON;
using MivoRia.Common.Core.Keys;
using MivoRia.Common.Core.Math;
using MivoRia.Common.Core.Network;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Reflection;
using MivoRia.Common.Core.Text;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Core.Convert;
using MivoRia.Common.Server.Data;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DimensionClassificationInfo;
using MivoRia.Hawk.Common.Interfaces.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Common.ProtocolBuffers;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize,IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {             
        #region aggregation support

        /// <summary>
        /// This function contains the definitions of all "current" metrics for glimpse web data.
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="metricType"></param>
        /// <param name="helperData"></param>
        /// <returns></returns>
        // ReSharper disable once RedundantAssignment
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // bRet stays false for metric types this record does not handle and for records that
            // fail a case's guard. Otherwise it carries the result of the helper that was called.
            var bRet = false;

            // Each case picks one value from this record and one way to aggregate it. Rate cases
            // send a numerator and a denominator, count cases send a flag, and time cases send a
            // millisecond value.
            switch (metricType)
            {
                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.AbovetheFoldTime:
                    // Above-the-fold is aggregated from the stored mark value, the same way as the
                    // other timing fields.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _aboveTheFoldMark, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.AbsentRate:
                    // Only records that have an error or start a new page view take part. The
                    // numerator is 0 when HasError is set and 1 otherwise, over a denominator of
                    // 1. An error record adds 0/1 and a clean new page view adds 1/1. A record
                    // that is neither is skipped, so it does not change the rate.
                    if (HasError || IsNewPageView)
                        bRet = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 0 : 1, 1, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ConnectTime:
                    // Reads the ConnectTimeMSec property rather than a backing field.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, ConnectTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ContentLoadTime:
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _contentLoadTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ConversionRate:
                    // The numerator counts conversions and the denominator counts new sessions, so
                    // the rate is conversions per session. A conversion record that does not start
                    // a session adds 1/0. A new session without a conversion adds 0/1. A record
                    // with neither flag is skipped.
                    if (IsConversion || IsNewSession)
                        bRet = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, IsConversion ? 1 : 0, IsNewSession ? 1 : 0, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ConversionSessions:
                    // The bool overload receives IsConversion, so the helper gets this record's
                    // conversion flag directly.
                    bRet = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsConversion, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.CrashRate:
                    // Uses the numeric overload, passing 1 for a crash record and 0 for any other.
                    bRet = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsCrash ? 1 : 0, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.CumulativeLayoutShift:
                    // CumulativeLayoutShift is a unitless score, unlike the millisecond fields
                    // around it.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, CumulativeLayoutShift, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.DeadClickCount:
                    // Passes the dead-click flag straight to the counter helper.
                    bRet = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasDeadClick, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.DNSTime:
                    // DNS, document complete, DOM interactive and DOM loaded times are passed
                    // unfiltered. Any zero value is left to the helper.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.DocumentCompleteTime:
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _docCompleteTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.DomInteractiveTime:
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _domInteractiveTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.DomLoadedTime:
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _domLoadedTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ErrorRate:
                    // Same gate as AbsentRate, with the numerator reversed: 1 for an error record
                    // and 0 for a clean new page view, each over 1. The two rates therefore split
                    // the same set of records.
                    if (HasError || IsNewPageView)
                        bRet = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 1 : 0, 1, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.AppScore:
                    // The score is derived here rather than stored. EndpointScoreUtilities
                    // combines document complete, visually complete, wait time and the error flag
                    // into one value, which is then aggregated like any timing.
                    var axisScore = EndpointScoreUtilities.GenerateAppScore(_docCompleteTimeMSec, _visuallyCompleteTimeMSec, _waitTimeMSec, HasError);
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, axisScore, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.EngagementTime:
                    // Engagement time is aggregated unfiltered.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _engagementTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.EntryToLoadTime:
                    // Entry-to-load time is aggregated unfiltered.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _entryToLoadMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ErrorClickCount:
                    // Passes the error-click flag to the counter helper.
                    bRet = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasErrorClick, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.BounceRate:
                    {
                        // We changed the bounce calculation. This may seem counter intuitive, but when doing percentages
                        // like this, we need the percentage for the bounce pageview versus the overall pageview count
                        // in the measurement widget. We need to MANUALLY set the count here because what's sent in
                        // is not what we are forcing the calculation on.

                        var bIsBounce = helperData.IsBounce(this);

                        // helperData.IsBounce returns a nullable answer. True sends numerator +1,
                        // false sends -1, and the denominator is 1 only for a new session. Null
                        // with a new session sends 0/1. Null without a new session adds nothing.
                        // If the helper sums numerators, a session record sent as +1/1 and a later
                        // record sent as -1/0 net to 0 bounces over 1 session.
                        if (bIsBounce.HasValue)
                            bRet = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, bIsBounce.Value ? 1 : -1, IsNewSession ? 1 : 0, helperData);
                        else if (IsNewSession)
                            bRet = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, 0, 1, helperData);
                    }
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.BounceCount:
                    {
                        // Uses the same IsBounce answer as BounceRate.
                        var bIsBounce = helperData.IsBounce(this);

                        // A null answer leaves the counter untouched.
                        if (bIsBounce.HasValue)
                        {
                            // True raises the count and false lowers it, so a bounce counted
                            // earlier can be taken back later.
                            if (bIsBounce.Value)
                                bRet = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                            else
                                bRet = GlimpseDetailsRecord.DecrementCounterMeasurement(measurement, true, helperData);
                        }
                    }
                    break;

                case AvailablePartitionTestReportMetricType.ExitToEntryTime:
                    // Exit-to-entry time is aggregated unfiltered.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _exitToEntryMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ExitToLoadTime:
                    // Reads the ExitToLoadMSec property rather than a backing field.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, ExitToLoadMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.FirstContentfulPaint:
                    // FirstContentfulPaint, FirstInputDelay, FirstPaint and FirstEngagementTime
                    // come straight from their fields with no positivity check.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _firstContentfulPaint, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.FirstInputDelay:
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _firstInputDelay, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.FirstPaint:
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _firstPaint, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.FirstEngagementTime:
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _firstEngagementTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.FullConnectionTime:
                    // Full connection time is a separate field from ConnectTimeMSec.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _fullConnectTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.FullyLoadedTime:
                    // Fully loaded and fully visible times come from stored mark fields.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _fullyLoadedMark, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.FullyVisibleTime:
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _fullyVisibleMark, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.INP:
                    // Interaction to next paint is read from its property.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, InteractionToNextPaint, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ErrorCount:
                // ErrorCount and SessionErrorCount share one branch. Each error record aggregates
                // the value 1, and records without errors are skipped entirely rather than adding
                // 0.
                case AvailablePartitionTestReportMetricType.SessionErrorCount:
                    if (HasError)
                        bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, 1, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.LargestContentfulPaintTime:
                    // Largest contentful paint is read from its property.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, LargestContentfulPaintTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.InsightValue:
                    {
                        // Starts at 0 so the out parameter has a value even when the lookup is
                        // skipped.
                        double dRsltInsight = 0d;

                        // A null insight dictionary short-circuits through ?. and ?? to false, so
                        // records without insights add nothing. The key comes from helperData, so
                        // the caller chooses which indicator is aggregated.
                        var bFound =
                            _dictionaryInsightIndicators?.TryGetValue(helperData.InsightIndicatorId, out dRsltInsight) ?? false;

                        if (bFound)
                        {
                            // A sampled measurement is weighted by the glimpse sampling multiplier
                            // from helperData; any other measurement gets the raw value. Both
                            // paths bypass the GlimpseDetailsRecord helpers, so bRet is set to
                            // true by hand.
                            if (measurement is IMeasurementSampled measurementSampled)
                                measurementSampled.Aggregate(dRsltInsight, helperData.GlimpseSamplingMultiplier);
                            else
                                measurement.Aggregate(dRsltInsight);

                            bRet = true;
                        }
                        break;
                    }

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.MySensorCount:
                    // Aggregates NumberOfRequests as this metric's value.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, NumberOfRequests, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.PageAbortCount:
                    // Passes the page-abort flag to the counter helper.
                    bRet = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsPageAbort, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.PageviewCount:
                    // Only records that start a new page view raise the count.
                    bRet = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsNewPageView, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.PageviewsPerSession:
                    // Only new page views take part. Each adds 1 to the numerator, and to the
                    // denominator only when it also starts a session. A session of three page
                    // views, the first of which starts the session, gives 3/1 = 3.
                    if (IsNewPageView)
                        bRet = GlimpseDetailsRecord.AggregateRatioMeasurement(measurement, 1, IsNewSession ? 1 : 0, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.RageClickCount:
                    // Passes the rage-click flag to the counter helper.
                    bRet = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasRageClick, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.LoadTime:
                    // Load time is aggregated unfiltered.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _loadTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.RedirectCount:
                    // New page views always take part, even with zero redirects, so they weigh in
                    // the average. Other records count only when they carry at least one redirect.
                    if (IsNewPageView || 0 < _redirectCount)
                        bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _redirectCount, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.RedirectTime:
                    // Redirect time has no positivity check, unlike the redirect count above.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _redirectTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ResourceSize:
                    // The document file size is the value for ResourceSize.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _documentFileSize, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.SaleItemCount:
                    // Only positive item counts are aggregated. Records with no sale items do not
                    // add zeros.
                    if (0 < _salesItems)
                        bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _salesItems, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.SaleValue:
                    // Sale value is aggregated for every record, including zero revenue.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _salesRevenue, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ScriptErrorCount:
                    // Same gate as RedirectCount: new page views always take part, and other
                    // records only when they report script errors.
                    if (IsNewPageView || 0 < _javaScriptErrorCount)
                        bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _javaScriptErrorCount, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.SessionTerminatorCount:
                    // Passes the session-terminator flag to the counter helper.
                    bRet = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsSessionTerminator, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.SessionTerminatorRate:
                    // Only new page views take part. A terminating page adds 1/1 and any other
                    // adds 0/1.
                    if (IsNewPageView)
                    {
                        if (IsSessionTerminator)
                            bRet = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, 1, 1, helperData);
                        else
                            bRet = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, 0, 1, helperData);
                    }
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.SSLTime:
                    // SSL time is aggregated unfiltered.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ThrashedCursorCount:
                    // Passes the thrashed-cursor flag to the counter helper.
                    bRet = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasThrashedCursor, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ThrashedCursorsRate:
                    // Unlike the other rates, there is no page-view gate here. Every record adds 1
                    // to the denominator, and 1 to the numerator when it has a thrashed cursor.
                    bRet = GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasThrashedCursor ? 1 : 0, 1, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.TimeOnPage:
                    // Time on page is aggregated unfiltered.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _timeOnPageMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.TimeToFirstByte:
                    // The property is read once into a local. Zero or negative values are skipped
                    // so they do not pull the average down.
                    var nTimeToFirstByte = TimeToFirstByteMSec;
                    if (0 < nTimeToFirstByte)
                        bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, nTimeToFirstByte, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.TimeToInteractive:
                    // Time to interactive and time to user action come from stored fields without
                    // a positivity check.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _timeToInteractive, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.TimeToUserAction:
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _timeToUserActionMark, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.TotalAjaxTime:
                    // Only a positive Ajax total is aggregated.
                    if (0 < TotalAjaxMSec)
                        bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _totalAjaxMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.ResponseTime:
                    // Only a positive response time is aggregated.
                    if (0 < _responseTimeMSec)
                        bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _responseTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.SessionCount:
                    // Only records that start a new session raise the count.
                    bRet = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, IsNewSession, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.VisuallyCompleteTime:
                    // Visually complete time is aggregated unfiltered.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _visuallyCompleteTimeMSec, helperData);
                    break;

                //ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.WaitTime:
                    // Only a positive wait time is aggregated.
                    if (0 < _waitTimeMSec)
                        bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.WaterfallCount:
                    // Passes the waterfall flag to the counter helper.
                    bRet = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasWaterfall, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.LongTaskTime:
                    // Long task time and total blocking time are read from properties without a
                    // positivity check.
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, LongTaskTimeMSec, helperData);
                    break;

                // ReSharper disable once RedundantCaseLabel
                case AvailablePartitionTestReportMetricType.TotalBlockingTime:
                    bRet = GlimpseDetailsRecord.AggregateMeasurement(measurement, TotalBlockingTimeMSec, helperData);
                    break;

                // Any unlisted metric type falls through with bRet still false.
                default:

                    // This is NOT an error. It is entirely possible that the relevant measurement type 
                    // is from another object
                    break;
            }

            // The caller receives false when this record added nothing for the metric.
            return bRet;
        }
        #endregion Aggregation Support

        #region Dimension support
        /// <summary>
        /// This function returns the particular dimension key for a given request details record
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="delGenerateObject"></param>
        /// <returns></returns>
        public object GetDimensionKey (FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {

				// oKey stays null when a branch's delegate returns null without an empty-string
				// fallback, or when the default branch has no _detailsRecord.
				object oKey = null;
#pragma warning disable IDE0078 // Use pattern matching

            // Each case returns either a raw stored id or flag, or the delegate's output. Cases
            // that use the delegate call it with this record and the same filter.
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.AllTracepointsString:
                    // Builds one string from the whole tracepoint dictionary rather than keying on
                    // a single tracepoint.
                    oKey = SyntheticNodeCustomTestDataElementContainer.GetAllTracepointString(_dictionaryInsightTracepoints, true);
                    break;
                case AvailableLightCustomReportNonDateKey.BrowserTypeId:
                    // Text-based or full-text filters get the delegate's text, with null turned
                    // into an empty string. Any other filter groups by the raw browser type id.
                    if (filter.IsFilterTextBasedOrDisplayAsFullText )
                        oKey = delGenerateObject(this, filter) ?? string.Empty;
                        else
                    oKey = _browserTypeId;
                    break;
                case AvailableLightCustomReportNonDateKey.BrowserVendorId:
                case AvailableLightCustomReportNonDateKey.DeviceVendorId:
                case AvailableLightCustomReportNonDateKey.AgentTypeId:
                    // These three keys always come from the delegate, with null turned into an
                    // empty string so records without a value still group together.
                    oKey = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                // When a details record is attached, its ErrorCodeDimension is used. Otherwise the
                // key falls back to ErrorCode.Value.
                case AvailableLightCustomReportNonDateKey.ErrorCode:
                    //we go through the following complication manipulation in order to use the Trie-structure to avoid
                    //serializing the entire text multiple times, which would take up too much space
					if (_detailsRecord != null)
						oKey = _detailsRecord.ErrorCodeDimension;
					else
						oKey = ErrorCode.Value;
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorType:
                    // ErrorType is cast to int, and the helper returns either that id or its full
                    // text, depending on DisplayAsFullText.
                    oKey = DataViewDimensionHelper.GetErrorTypeIdOrFullText((int)ErrorType, filter.DisplayAsFullText);
                    break;
                case AvailableLightCustomReportNonDateKey.HostnameId:
						  // Hostname keys come from the delegate, with an empty-string fallback.
						  oKey = delGenerateObject(this, filter) ?? string.Empty;
						  break;
                case AvailableLightCustomReportNonDateKey.HasSessionReplay:
                    // The session-replay and waterfall flags are boxed bools, so they group into
                    // true and false.
                    oKey = HasSessionReplay;
                    break;
                case AvailableLightCustomReportNonDateKey.HasWaterfall:
                    oKey = HasWaterfall;
                    break;
                case AvailableLightCustomReportNonDateKey.IpTypeId:
                    // IP type keys come from the delegate, with an empty-string fallback.
                    oKey = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.InpDebug:
                    // The stored INP debug info is used as the key directly.
                    oKey = _inpDebugInfo;
                    break;
                case AvailableLightCustomReportNonDateKey.MobileBrandTypeId:
                    // Same choice as BrowserTypeId: delegate text for text-based filters,
                    // otherwise the raw mobile brand id.
                    if (filter.IsFilterTextBasedOrDisplayAsFullText )
                        oKey = delGenerateObject(this, filter) ?? string.Empty;
                        else
                    oKey = _mobileBrandTypeId;
                    break;
                case AvailableLightCustomReportNonDateKey.MobileDeviceTypeId:
                    // Same choice for the mobile device type id.
                    if (filter.IsFilterTextBasedOrDisplayAsFullText )
                        oKey = delGenerateObject(this, filter) ?? string.Empty;
                        else
                    oKey = _mobileDeviceTypeId;
                    break;
                case AvailableLightCustomReportNonDateKey.JavascriptProviderVersionString:
                    // The provider version string is used as the key directly.
                    oKey = JavascriptProviderVersionString;
                    break;
                case AvailableLightCustomReportNonDateKey.OsTypeId:
                    // Same choice for the OS type id.
                    if (filter.IsFilterTextBasedOrDisplayAsFullText )
                        oKey = delGenerateObject(this, filter) ?? string.Empty;
                        else
                    oKey = _osTypeId;
                    break;
                case AvailableLightCustomReportNonDateKey.PageGroupIndex:
                    // The raw page group index is used, with no site lookup.
                    oKey = _pageGroupIndex;
                    break;
                case AvailableLightCustomReportNonDateKey.PageGroupName:
                    // No empty-string fallback here, so a null from the delegate becomes a null
                    // key.
                    oKey = delGenerateObject(this, filter);
						  break;
						case AvailableLightCustomReportNonDateKey.ProviderId:
                    // Provider keys come from the delegate, with an empty-string fallback.
                    oKey = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.StatusCode:
                    // Uses GetStatusCode, so a missing code groups as 200 and a stored 0 groups as
                    // null.
                    oKey = this.GetStatusCode();
                    break;
                case AvailableLightCustomReportNonDateKey.ScreenDimensionsId:
                    // Screen dimensions are used as the key directly.
                    oKey = ScreenDimensions;
                    break;
                case AvailableLightCustomReportNonDateKey.TrendId:
						  case AvailableLightCustomReportNonDateKey.StateOrRegion:
						  case AvailableLightCustomReportNonDateKey.RegionId:
						  case AvailableLightCustomReportNonDateKey.ISPNameId:
							  // These four share the delegate call with no empty-string fallback,
							  // so they may yield null.
							  oKey = delGenerateObject(this, filter);
							  break;
						  case AvailableLightCustomReportNonDateKey.Tracepoint:

                    //we go through the following complication manipulation in order to use the Trie-structure to avoid
                    //serializing the entire text multiple times, which would take up too much space
                    if ((null != _dictionaryInsightTracepoints)
                    && (_dictionaryInsightTracepoints.TryGetValue(filter.FilterAssociatedObjectId.GetValueOrDefault(), out var strTracepoint)))
                    {
                        // The tracepoint is looked up by the filter's associated object id; a null
                        // id becomes its default value.
                        oKey = strTracepoint;
                    }
                    else
                    {
                        // A missing dictionary or a missing id both give an empty-string key.
                        oKey = string.Empty;
                    }
                    break;
                case AvailableLightCustomReportNonDateKey.URLId:
							// URL keys come from the delegate, with an empty-string fallback.
							oKey = delGenerateObject(this, filter) ?? string.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.UserNetworkscore:
                    // The user network score is used as the key directly.
                    oKey = UserNetworkScore;
                    break;
                case AvailableLightCustomReportNonDateKey.VariationIndex:
                    // The raw variation index is used, with no site lookup.
                    oKey = _variationIndex;
                    break;
                case AvailableLightCustomReportNonDateKey.VariationName:
						  // No fallback, so a null from the delegate becomes a null key.
						  oKey = delGenerateObject(this, filter);
						  break;
                case AvailableLightCustomReportNonDateKey.NavigationType:
                case AvailableLightCustomReportNonDateKey.EffectiveType:
						  // Navigation type and effective type keys come from the delegate, with
						  // an empty-string fallback.
						  oKey = delGenerateObject(this, filter) ?? string.Empty;
						  break;
					 default:
						 // Other filter types are forwarded to the attached details record with
						 // false as the extra argument. Without one, the key is null.
						 oKey = _detailsRecord?.GetDimensionKey(filter, delGenerateObject, false);
						 break;
				}
#pragma warning restore IDE0078 // Use pattern matching

            // The key may be a boxed number or bool, a string, or null, depending on the branch
            // taken.
            return oKey;
        }

        #endregion Dimension Support


        // The HTTP status code for this request, 200 if none was specified
        // ReSharper disable once RedundantNullableFlowAttribute
        [return: MaybeNull]
        public ushort? GetStatusCode()
        {
            // A missing code becomes 200 and a stored 0 becomes null. For example, null returns
            // 200, 404 returns 404, and 0 returns null.
            ushort nStatusCode = _statusCode ?? 200;
            return (0 == nStatusCode) ? (ushort?)null : nStatusCode;
        }

        public FeederGlimpseSitePageGroup GetPageGroupFromPageGroupIndex (FeederGlimpseSite site)
        {
            // Index 0 returns null without a lookup. A null site also returns null through ?..
            return (0 == _pageGroupIndex) ? (null) : site?.LookupPageGroupByIndex(this._pageGroupIndex);
        }

        /// <summary>
        /// Get the page group Id from the index
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public int GetPageGroupIdFromPageGroupIndex(FeederGlimpseSite site)
        {
            // Index 0, a null site, or a failed lookup all give 0, so callers always get an int.
            return (0 == _pageGroupIndex) ? (0) : (site?.LookupPageGroupId(this._pageGroupIndex) ?? 0);
        }


		  // Given a reference to the feeder glimpse site (which is required both for getting page group and variation, but also for resetting page group keys 
		  // if they are invalid in this glimpse measurement, return the results of looking up the variation by index (at this stage of the process, variation is
		  // not important except for using it as a key)
		  public FeederGlimpseSiteVariation GetVariationFromVariationIndex(FeederGlimpseSite site)
        {
            // Index 0 means no variation and returns null without a lookup. A null site also
            // returns null.
            return (0 == _variationIndex) ? (null) : site?.LookupVariationByIndex(_variationIndex);
        }

		  public int GetVariationIdFromVariationIndex(FeederGlimpseSite site)
		  {
			  // Index 0, a null site, or a null lookup result all give 0.
			  return (0 == _variationIndex) ? (0) : (site?.LookupVariationId(_variationIndex) ?? 0);
		  }

		  // We have some bit flags that may need modification depending on if this web glimpse is a new page view. Make it easier to do that
		  public void SetFlag(GlimpseWebDetailsRecord.Flags flag, bool add)
		  {
			  // Passes the current bits, the flag and add to the other SetFlag overload, and
			  // stores its return value back into _bitFlags.
			  _bitFlags = SetFlag(_bitFlags, flag, add);
		  }
	}
}
