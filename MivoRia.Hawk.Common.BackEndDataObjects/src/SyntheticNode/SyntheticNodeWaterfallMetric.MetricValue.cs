/*
 * Turns one waterfall entry into a single numeric value for a requested report metric, or null
 * when the entry has no value for it. GetMetricValue switches on the metric type. Status and error
 * metrics become 0/1 flags. Byte, time and count metrics for a resource type give a value only
 * when the entry's TagType matches. Timing metrics read the millisecond fields and skip zeros. The
 * helper data passed in supplies the SLA-purge state and the insight indicator id; any metric type
 * not handled by a case falls through and returns null.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using RT=MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeWaterfallMetric : BaseWaterfallMetric, IEquatable<SyntheticNodeWaterfallMetric>, IHasInternetServices, IReportAggregationResultsData, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, ISyntheticNodeInsightData
    {
        /// <summary>
        /// Gives this entry's value for one metric type, or null where the entry carries nothing
        /// for it. Each case reads only this instance's fields plus the helperData flags and id, so
        /// repeated calls with the same arguments give the same value as long as the entry is
        /// unchanged.
        /// </summary>
        public System.Nullable<double> GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Starts at null so that every case that does not assign, and every metric type
            // without a case, returns null rather than zero.
            double? metricExternalValue = null;

            switch (metricType)
            {
                // An error counts against availability only while SLA data is not purged. For
                // example, IsError true with IsSLAPurged false gives 0.0, IsError true with
                // IsSLAPurged true gives 1.0, and IsError false gives 1.0 either way.
                case RT.Availability:
                    metricExternalValue = IsError && !helperData.IsSLAPurged ? 0.0d : 1.0d;
                    break;
                // Unlike Availability, the SLA-purge state is ignored here, so any error gives
                // 0.0.
                case RT.ErrorFree:
                case RT.ErrorFreeWithItem:
                    metricExternalValue = IsError ? 0.0d : 1.0d;
                    break;
                // The test is on the raw field while the value returned is the normalized
                // property. A zero raw time gives null; any nonzero raw value, negative included,
                // passes the test.
                case RT.HarBlockTime:
                    if(_blockedTimeMSec != 0)
                    {
                        metricExternalValue = BlockedTimeMSecNormalized;
                    }
                    break;
                case RT.HarConnectTime:
                    if (_connectTimeMSec != 0)
                    {
                        metricExternalValue = ConnectTimeMSecNormalized;
                    }
                    break;

                #region AvailableTagType

                // In each per-resource case below, the entry contributes only when its TagType
                // equals the type named by the metric. A Css entry asked for HarCssBytes returns
                // TotalBytes, but asked for HarJsBytes it returns null.
                case RT.HarCssBytes:
                    if (TagType == AvailableTagType.Css)
                    { 
                        metricExternalValue = TotalBytes; 
                    }
                break;
                case RT.HarImageBytes:
                    if (TagType == AvailableTagType.Image)
                    { 
                        metricExternalValue = TotalBytes; 
                    }
                    break;
                case RT.HarHtmlBytes:
                    if (TagType == AvailableTagType.Html)
                    { 
                        metricExternalValue = TotalBytes; 
                    }
                    break;
                case RT.HarMediaBytes:
                    if (TagType == AvailableTagType.Media)
                    {
                        metricExternalValue = TotalBytes; 
                    }
                    break;
                case RT.HarOtherBytes:
                    if (TagType == AvailableTagType.Other)
                    { 
                        metricExternalValue = TotalBytes; 
                    }
                    break;
                case RT.HarJsBytes:
                    if (TagType == AvailableTagType.Js)
                    {
                    metricExternalValue = TotalBytes;
                    }
                    break;

                case RT.HarTemplateBytes:
                if (TagType == AvailableTagType.Template)
                    {
                        metricExternalValue = TotalBytes;
                    }
                    break;
                case RT.HarXhrBytes:
                    if (TagType == AvailableTagType.Xhr)
                    {
                        metricExternalValue = TotalBytes;
                    }
                    break;
                // Only an entry whose TagType is Unknown supplies TotalBytes for the total;
                // entries of every other tag type return null here. The same rule holds for
                // HarTotalTime and HarTotalCount.
                case RT.HarTotalBytes:

                    switch (TagType)
                    {
                        case AvailableTagType.Unknown:
                            metricExternalValue = TotalBytes;
                            break;

                        default:
                            break;
                    }
                    break;

                // Same matching rule as the byte cases, but the value is TotalTimeMSec and no zero
                // check is made. A matching entry with zero total time therefore returns 0.0, not
                // null.
                case RT.HarCssTime:
                    if (TagType == AvailableTagType.Css)
                    {
                        metricExternalValue = TotalTimeMSec;
                    }
                break;
                case RT.HarImageTime:
                    if (TagType == AvailableTagType.Image)
                    {
                        metricExternalValue = TotalTimeMSec;
                    }
                    break;
                case RT.HarHtmlTime:
                    if (TagType == AvailableTagType.Html)
                    {
                        metricExternalValue = TotalTimeMSec;
                    }
                    break;
                case RT.HarMediaTime:
                    if (TagType == AvailableTagType.Media)
                    {
                        metricExternalValue = TotalTimeMSec;
                    }
                    break;
                case RT.HarOtherTime:
                    if (TagType == AvailableTagType.Other)
                    {
                        metricExternalValue = TotalTimeMSec;
                    }
                    break;
                case RT.HarJsTime:
                    if (TagType == AvailableTagType.Js)
                    {
                        metricExternalValue = TotalTimeMSec;
                    }
                    break;

                case RT.HarTemplateTime:
                    if (TagType == AvailableTagType.Template)
                    {
                        metricExternalValue = TotalTimeMSec;
                    }
                    break;
                case RT.HarXhrTime:
                    if (TagType == AvailableTagType.Xhr)
                    {
                        metricExternalValue = TotalTimeMSec;
                    }
                    break;
                case RT.HarTotalTime:
                    switch(TagType)
                    {
                        case AvailableTagType.Unknown:
                            metricExternalValue = TotalTimeMSec;
                            break;

                        default:
                            break;
                    }
                    break;

                // The count cases return a fixed 1.0 for a matching entry and null otherwise. An
                // Image entry gives 1.0 for HarImageCount and null for every other per-type count.
                case RT.HarCssCount:
                    if (TagType == AvailableTagType.Css)
                    {
                        metricExternalValue = 1.0d;
                    }
                    break;
                case RT.HarImageCount:
                    if (TagType == AvailableTagType.Image)
                    {
                        metricExternalValue = 1.0d;
                    }
                    break;
                case RT.HarHtmlCount:
                    if (TagType == AvailableTagType.Html)
                    {
                        metricExternalValue = 1.0d;
                    }
                    break;
                case RT.HarMediaCount:
                    if (TagType == AvailableTagType.Media)
                    {
                        metricExternalValue = 1.0d;
                    }
                    break;
                case RT.HarOtherCount:
                    if (TagType == AvailableTagType.Other)
                    {
                        metricExternalValue = 1.0d;
                    }
                    break;
                case RT.HarJsCount:
                    if (TagType == AvailableTagType.Js)
                    {
                        metricExternalValue = 1.0d;
                    }
                    break;
                case RT.HarTemplateCount:
                    if (TagType == AvailableTagType.Template)
                    {
                        metricExternalValue = 1.0d;
                    }
                    break;
                case RT.HarXhrCount:
                    if (TagType == AvailableTagType.Xhr)
                    {
                        metricExternalValue = 1.0d;
                    }
                    break;
                // As with the other totals, only an Unknown-tagged entry yields 1.0.
                case RT.HarTotalCount:
                    switch (TagType)
                    {
                        case AvailableTagType.Unknown:
                            metricExternalValue = 1.0d;
                            break;

                        default:
                            break;
                    }
                    break;

                #endregion

                // A zero count is mapped to null, while a positive count is returned as is.
                // ReportHasAssociatedContentZoneIds below reads the same count but returns 0.0
                // rather than null when it is zero.
                case RT.CountAssociatedContentZoneIds:
                    metricExternalValue = CountAssociatedContentZoneIds;
                    if (0.0d == metricExternalValue)
                    {
                        metricExternalValue = null;
                    }
                    break;
                // The custom data element counts are returned as they are, zero included.
                case RT.CustomDataElementDimensionCount:
                    metricExternalValue = CountCustomDataElementDimensions;
                    break;
                case RT.CustomDataElementMetricCount:
                    metricExternalValue = CountCustomDataElementMetrics;
                    break;
                // This is the opposite of ErrorFree: 1.0 on error and 0.0 otherwise, with no check
                // on SLA purging.
                case RT.ErrorSum:
                    metricExternalValue = IsError ? 1.0d : 0.0d;
                    break;
                case RT.HarDnsTime:
                    if (_dnsTimeMSec != 0)
                    {
                        metricExternalValue = DnsTimeMSecNormalized;
                    }
                    break;
                // Reads TotalBytes regardless of TagType; zero becomes null, so an entry with 0
                // bytes is treated as having no value.
                case RT.HarFirstbyteTotalBytes:
                    metricExternalValue = TotalBytes;
                    if (0.0d == metricExternalValue)
                    {
                        metricExternalValue = null;
                    }
                    break;
                // Both of these return the error flag as 1.0 or 0.0.
                case RT.WorldPing_IsError:
                case RT.WorldPingWithPageOnError:
                    metricExternalValue = IsError ? 1.0d : 0.0d;
                    break;
                // Needs a custom data element collection that holds at least one metric. If the
                // collection is null or empty, the result stays null and no lookup is made.
                case RT.InsightIndicator:
                    if (null != _customDataElements && 0 < _customDataElements.CountMetrics)
                    {
                        // The lookup uses the indicator id carried in helperData, so the same
                        // entry can answer for different insight indicators. When no metric has
                        // that id, the result stays null.
                        SyntheticNodeCustomTestDataElementMetric existingCustomMetric = _customDataElements.GetCustomMetric(helperData.InsightIndicatorId);

                        if (null != existingCustomMetric)
                        {
                            metricExternalValue = existingCustomMetric.Value;
                        }
                    }
                    break;
                // These return a constant 1.0 for every entry, errored or not.
                case RT.IsInsightIndicatorSet:
                case RT.WorldPingErrorFreeWithPage:
                case RT.WorldPingWithPage:
                    metricExternalValue = 1.0d;
                    break;
                // Reports the purge state from helperData as 1.0 or 0.0; nothing on this entry
                // affects it.
                case RT.IsSlaDataExpired:
                    metricExternalValue = helperData.IsSLAPurged ? 1.0d : 0.0d;
                    break;
                // Any positive count gives 1.0 and zero gives 0.0. A negative count would also
                // give 0.0.
                case RT.ReportHasAssociatedContentZoneIds:
                    metricExternalValue = 0 < CountAssociatedContentZoneIds ? 1.0d : 0.0d;
                    break;
                case RT.ReportHasCookieCollections:
                    metricExternalValue = HasCookieCollections ? 1.0d : 0.0d;
                    break;
                // Each ReportPage case maps one error flag on this entry to 1.0 when set and 0.0
                // otherwise, and never returns null.
                case RT.ReportPage_IsObjectContentSystemError:
                    metricExternalValue = IsObjectContentSystemError ? 1.0d : 0.0d;
                    break;
                case RT.ReportPage_NotConnected:
                    metricExternalValue = IsConnectionError ? 1.0d : 0.0d;
                    break;
                case RT.ReportPage_PageContentError:
                    metricExternalValue = IsPageContentError ? 1.0d : 0.0d;
                    break;
                case RT.ReportPage_ResovlerFailed:
                    metricExternalValue = IsDnsError ? 1.0d : 0.0d;
                    break;
                case RT.ReportWithPageOnAnyError:
                case RT.ReportWithPageOnError:
                    metricExternalValue = IsError ? 1.0d : 0.0d;
                    break;
                case RT.ReportPage_NoResponse:
                    metricExternalValue = IsResponseError ? 1.0d : 0.0d;
                    break;
                case RT.ReportPage_FailedSsl:
                    metricExternalValue = IsSslError ? 1.0d : 0.0d;
                    break;
                // This metric type reads IsTimeoutError, not IsError.
                case RT.ReportPage_IsError:
                    metricExternalValue = IsTimeoutError ? 1.0d : 0.0d;
                    break;
                // Raw field zero gives null; otherwise the normalized property is returned, as in
                // the other raw-field timing cases.
                case RT.HarReceiveTime:
                    if (_receiveTimeMSec != 0)
                    {
                        metricExternalValue = ReceiveTimeMSecNormalized;
                    }
                    break;
                // The full redirect time is returned without a zero check, so 0 comes back as 0.0
                // rather than null.
                case RT.HarRedirectTime:
                    metricExternalValue = RedirectTimeMSecFull;
                    break;
                // The test is strictly positive, so negative sizes also give null. For example,
                // _contentBytes of -1 gives null and 2048 gives 2048.0.
                case RT.HarResponseContentSize:
                    if (0 < _contentBytes)
                    { // Show N/A instead of zero when metric is absent or bogus.
                        metricExternalValue = _contentBytes;
                    }
                    break;
                case RT.HarSendTime:
                    if (_sendTimeMSec != 0)
                    {
                        metricExternalValue = SendTimeMSecNormalized;
                    }
                    break;
                // The property is read once into a local. Normalization through GetNormalizedMSec
                // is applied only when the value is nonzero; zero gives null. The first-byte, load
                // and wait-receive cases below follow the same pattern.
                case RT.HarServerResponseTime:
                    int serverResponseTimeMSec = ServerResponseTimeMSec; // cached for performance
                    if (0 != serverResponseTimeMSec)
                    {
                        metricExternalValue = GetNormalizedMSec(serverResponseTimeMSec);
                    }
                    break;
                case RT.HarSslTime:
                    if (_sslTimeMSec != 0)
                    {
                        metricExternalValue = SslTimeMSecNormalized;
                    }
                    break;
                // Zero throughput becomes null, while any other value, negative included, is
                // returned unchanged.
                case RT.HarThroughput:
                    metricExternalValue = Throughput;
                    if (0.0d == metricExternalValue)
                    {
                        metricExternalValue = null;
                    }
                    break;
                case RT.HarTotalFirstByteTime:
                    int totalFirstByteTimeMSec = FirstByteTimeMSec; // cached for performance
                    if (0 != totalFirstByteTimeMSec)
                    {
                        metricExternalValue = GetNormalizedMSec(totalFirstByteTimeMSec);
                    }
                    break;
                case RT.HarTotalLoadTime:
                    int totalLoadTimeMSec = LoadTimeMSec; // cached for performance
                    if (0 != totalLoadTimeMSec)
                    {
                        metricExternalValue = GetNormalizedMSec(totalLoadTimeMSec);
                    }
                    break;
                case RT.HarWaitReceiveTime:
                    int totalWaitReceiveTimeMSec = WaitReceiveTimeMSec; // cached for performance
                    if (0 != totalWaitReceiveTimeMSec)
                    {
                        metricExternalValue = GetNormalizedMSec(totalWaitReceiveTimeMSec);
                    }
                    break;
                case RT.HarWaitTime:
                    if (_waitTimeMSec != 0)
                    {
                        metricExternalValue = WaitTimeMSecNormalized;
                    }
                    break;
            }
            // The result is a measured or flag value, or null when the entry carries nothing for
            // this metric type.
            return metricExternalValue;
        }
    }
}
