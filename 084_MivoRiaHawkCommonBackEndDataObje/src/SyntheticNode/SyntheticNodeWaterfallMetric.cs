/*
 * Turns one synthetic-node waterfall entry into a single number for a requested report metric, and
 * collects custom test data elements for that entry. GetMetricValue picks a case by metric type
 * and reads the entry's timing, byte, tag-type and error members to build a nullable double. A
 * null result means the entry gives no value for that metric, which is different from a real 0.
 * AddCustomDataDimension and AddCustomDataMetric create the _customDataElements container on first
 * use and add to it. The HttpResponseHeaderBytesTotal case later looks up metrics in that same
 * container.
 */
#nullable enable
using System;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  public partial class SyntheticNodeWaterfallMetric : BaseWaterfallMetric, IEquatable<SyntheticNodeWaterfallMetric>, IReportAggregationResultsData, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, ISyntheticNodeInsightData, IHasInternetServices
  {
    /// <summary>
    /// Passes the raw _waitTimeMSec through GetNormalizedMSec; the WaitTimeMsecMin case reads this
    /// only when the raw value is non-zero.
    /// </summary>
    public int WaitTimeMSecNormalized => GetNormalizedMSec(_waitTimeMSec);

  /// <summary>
  /// Each call looks at this one entry only; helperData supplies the SLA-purge flag and the insight
  /// indicator id used by some cases.
  /// </summary>
  public Nullable<double> GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
      // Stays null for any metric type without a case and for any case whose condition fails, so
      // callers get null rather than 0 in those paths.
      Nullable<double> value = null;
      switch (metricType)
      {
        case AvailablePartitionTestReportMetricType.ResultCodeStatusSLAStatus:
          // Gives 0 only when IsError is true and helperData.IsSLAPurged is false; for example, an
          // error with IsSLAPurged true still yields 1.
          value = IsError && !helperData.IsSLAPurged ? 0 : 1;
          break;
        case AvailablePartitionTestReportMetricType.Availability:
        case AvailablePartitionTestReportMetricType.AvailabilityPercent:
          // Both availability metric types share this branch: 0 for an error entry, 1 otherwise.
          value = IsError ? 0 : 1;
          break;
        case AvailablePartitionTestReportMetricType.BlockedTimeMsecMin:
          // A zero raw blocked time leaves the value null, so entries without that phase are left
          // out instead of being reported as 0; the other timing cases below use the same zero
          // check.
          if (_blockedTimeMSec != 0)
            value = BlockedTimeMSecNormalized;
          break;
        case AvailablePartitionTestReportMetricType.ConnectTimeMsecMin:
          if (_connectTimeMSec != 0)
            value = ConnectTimeMSecNormalized;
          break;
        case AvailablePartitionTestReportMetricType.HttpHeaderSizeBytes:
          // Each of the nine byte cases from here tests one distinct TagType and reports
          // TotalBytes, so an entry matches at most one of them and returns null for the other
          // eight.
          if (TagType == AvailableTagType.Html)
            value = TotalBytes;
          break;
        case AvailablePartitionTestReportMetricType.HttpHeaderSizeBytesCompressed:
          if (TagType == AvailableTagType.Image)
            value = TotalBytes;
          break;
        case AvailablePartitionTestReportMetricType.HttpHeaderSizeBytesContentEncoding:
          if (TagType == AvailableTagType.Audio)
            value = TotalBytes;
          break;
        case AvailablePartitionTestReportMetricType.HttpHeaderSizeBytesNotAssociated:
          if (TagType == AvailableTagType.Association)
            value = TotalBytes;
          break;
        case AvailablePartitionTestReportMetricType.HttpHeaderSizeBytesOdd:
          if (TagType == AvailableTagType.Xml)
            value = TotalBytes;
          break;
        case AvailablePartitionTestReportMetricType.HttpHeaderSizeBytesOther:
          if (TagType == AvailableTagType.Javascript)
            value = TotalBytes;
          break;
        case AvailablePartitionTestReportMetricType.HttpHeaderSizeBytesStyleSheet:
          if (TagType == AvailableTagType.Css)
            value = TotalBytes;
          break;
        case AvailablePartitionTestReportMetricType.HttpHeaderSizeBytesTotal:
          if (TagType == AvailableTagType.Other)
            value = TotalBytes;
          break;
        case AvailablePartitionTestReportMetricType.HttpHeaderSizeBytesUnknown:
          if (TagType == AvailableTagType.Document)
            value = TotalBytes;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectTimeMsecMinAudio:
          // Same one-tag-per-case pattern as the byte cases, reporting TotalTimeMSec; for example,
          // an entry tagged Css yields its TotalTimeMSec only for
          // HttpObjectTimeMsecMinSmallObject.
          if (TagType == AvailableTagType.Html)
            value = TotalTimeMSec;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectTimeMsecMinAudioTranscript:
          if (TagType == AvailableTagType.Image)
            value = TotalTimeMSec;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectTimeMsecMinDocument:
          if (TagType == AvailableTagType.Audio)
            value = TotalTimeMSec;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectTimeMsecMinFlash:
          if (TagType == AvailableTagType.Association)
            value = TotalTimeMSec;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectTimeMsecMinOdd:
          if (TagType == AvailableTagType.Xml)
            value = TotalTimeMSec;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectTimeMsecMinOther:
          if (TagType == AvailableTagType.Javascript)
            value = TotalTimeMSec;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectTimeMsecMinSmallObject:
          if (TagType == AvailableTagType.Css)
            value = TotalTimeMSec;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectTimeMsecMinTotal:
          if (TagType == AvailableTagType.Other)
            value = TotalTimeMSec;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectTimeMsecMinUnknown:
          if (TagType == AvailableTagType.Document)
            value = TotalTimeMSec;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectCount200:
          // These nine count cases give 1 for the single matching TagType and null otherwise, so
          // summing across entries would count entries per tag type.
          if (TagType == AvailableTagType.Html)
            value = 1;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectCount206:
          if (TagType == AvailableTagType.Image)
            value = 1;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectCount207:
          if (TagType == AvailableTagType.Audio)
            value = 1;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectCount301:
          if (TagType == AvailableTagType.Association)
            value = 1;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectCount302:
          if (TagType == AvailableTagType.Xml)
            value = 1;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectCount304:
          if (TagType == AvailableTagType.Javascript)
            value = 1;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectCount401:
          if (TagType == AvailableTagType.Css)
            value = 1;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectCount403:
          if (TagType == AvailableTagType.Other)
            value = 1;
          break;
        case AvailablePartitionTestReportMetricType.HttpObjectCount404:
          if (TagType == AvailableTagType.Document)
            value = 1;
          break;
        case AvailablePartitionTestReportMetricType.HttpRedirectionTimesMsec:
          // A count of 0 becomes null, so entries without associated ids add nothing; compare
          // HttpResponseCountRedirectContent, which reports 0 in that case.
          value = CountAssociatedContentZoneIds;
          if (0 == value)
            value = null;
          break;
        case AvailablePartitionTestReportMetricType.HttpResponseCountAll:
          // No zero check here, so a count of 0 is returned as 0, not null.
          value = CountCustomDataElementDimensions;
          break;
        case AvailablePartitionTestReportMetricType.HttpResponseCountFullHttp:
          value = CountCustomDataElementMetrics;
          break;
        case AvailablePartitionTestReportMetricType.HttpResponseCountIncomplete:
          // Inverse of the availability branch: 1 for an error entry, 0 otherwise.
          value = IsError ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.HttpResponseCountPage:
          if (_dnsTimeMSec != 0)
            value = DnsTimeMSecNormalized;
          break;
        case AvailablePartitionTestReportMetricType.HttpResponseCountRedirect:
          value = TotalBytes;
          if (0 == value)
            value = null;
          break;
        case AvailablePartitionTestReportMetricType.HttpResponseCodeSuccess302:
        case AvailablePartitionTestReportMetricType.HttpResponseCountSuccess:
          // Two metric types share this branch, which gives the same 1-on-error flag as
          // HttpResponseCountIncomplete.
          value = IsError ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.HttpResponseHeaderBytesTotal:
          // The container is null until one of the Add methods below has run, and the CountMetrics
          // check skips the lookup when it holds only dimensions.
          if (null != _customDataElements && 0 < _customDataElements.CountMetrics)
          {
            // Looks up by helperData.InsightIndicatorId; when no metric has that id, the value
            // stays null.
            var custom = _customDataElements.GetCustomMetric(helperData.InsightIndicatorId);
            if (null != custom)
              value = custom.Value;
          }
          break;
        case AvailablePartitionTestReportMetricType.BlockedTimeMsecMax:
        case AvailablePartitionTestReportMetricType.ConnectTimeMsecMax:
        case AvailablePartitionTestReportMetricType.DnsTimeMsecMax:
          // All three max types report a constant 1 for every entry, whatever its timings.
          value = 1;
          break;
        case AvailablePartitionTestReportMetricType.ResultCodeStatusIPMStatus:
          // Depends only on helperData, not on this entry's state.
          value = helperData.IsSLAPurged ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.HttpResponseCountRedirectContent:
          // Unlike HttpRedirectionTimesMsec, this gives 0 instead of null when the count is zero,
          // so every entry contributes.
          value = 0 < CountAssociatedContentZoneIds ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.HttpResponseCountError4xx:
          // Each flag case from here returns 1 when its property is true and 0 otherwise, never
          // null.
          value = HasCookieCollections ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.HttpResponseCountError404:
          value = IsObjectContentSystemError ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.ResultCodeConnectionError:
          value = IsConnectionError ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.HttpResponseCountError302:
          value = IsPageContentError ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.ResultCodeDnsError:
          value = IsDnsError ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.ResponseCodeAbort:
        case AvailablePartitionTestReportMetricType.ResponseCodeBadInput:
          value = IsError ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.HttpResponseCodeRedirect300:
          value = IsResponseError ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.ResultCodeSslAuthFailed:
          value = IsSslError ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.ResultCodeTimeout:
          value = IsTimeoutError ? 1 : 0;
          break;
        case AvailablePartitionTestReportMetricType.ReceiveTimeMsecMin:
          if (_receiveTimeMSec != 0)
            value = ReceiveTimeMSecNormalized;
          break;
        case AvailablePartitionTestReportMetricType.RedirectTimeMsecMin:
          // No zero check, so a zero redirect time is returned as 0 rather than null.
          value = RedirectTimeMSecFull;
          break;
        case AvailablePartitionTestReportMetricType.BodyBytes:
          // Only a positive content byte count is reported; zero or a negative value leaves null.
          if (0 < _contentBytes)
            value = _contentBytes;
          break;
        case AvailablePartitionTestReportMetricType.SendTimeMsecMin:
          if (_sendTimeMSec != 0)
            value = SendTimeMSecNormalized;
          break;
        case AvailablePartitionTestReportMetricType.ServerResponseTimeMsecMin:
          // Reads the raw value into a local once, checks it for zero, and only then normalizes
          // it.
          int rawServerResponseTime = ServerResponseTimeMSec;
          if (rawServerResponseTime != 0)
            value = GetNormalizedMSec(rawServerResponseTime);
          break;
        case AvailablePartitionTestReportMetricType.SslTimeMsecMin:
          if (_sslTimeMSec != 0)
            value = SslTimeMSecNormalized;
          break;
        case AvailablePartitionTestReportMetricType.Throughput:
          value = Throughput;
          // Zero throughput becomes null, like the zero checks on counts and TotalBytes above.
          if (0 == value)
            value = null;
          break;
        case AvailablePartitionTestReportMetricType.TotalFirstByteTime:
          int rawFirstByteTime = FirstByteTimeMSec;
          // Same pattern as the server response time case: a raw 0 gives null, otherwise the value
          // goes through GetNormalizedMSec.
          if (rawFirstByteTime != 0)
            value = GetNormalizedMSec(rawFirstByteTime);
          break;
        case AvailablePartitionTestReportMetricType.TotalLoadTime:
          int rawLoadTime = LoadTimeMSec;
          if (rawLoadTime != 0)
            value = GetNormalizedMSec(rawLoadTime);
          break;
        case AvailablePartitionTestReportMetricType.TotalWaitReceiveTime:
          // The raw wait-receive time is read once here; a zero value leaves the result null.
          int rawWaitRecieveTime = WaitReceiveTimeMSec;
          if (rawWaitRecieveTime != 0)
            value = GetNormalizedMSec(rawWaitRecieveTime);
          break;
        case AvailablePartitionTestReportMetricType.WaitTimeMsecMin:
          if (_waitTimeMSec != 0)
            value = WaitTimeMSecNormalized;
          break;
      }
      // Returns a double for a matched and passing case; every other path returns null.
      return value;
    }

    public bool AddCustomDataDimension(int id, string value)
    {
      // Creates the container on first use; AddCustomDataMetric shares this same container, and
      // GetMetricValue reads it.
      if (null == _customDataElements)
        _customDataElements = new SyntheticNodeCustomTestDataElementContainer();
      // Returns the container's Add result, so a false result comes from the container itself, not
      // from this method.
      return _customDataElements.Add(new SyntheticNodeCustomTestDataElementDimension(id, value));
    }

    public bool AddCustomDataMetric(int id, double value)
    {
      // Lazy creation mirrors AddCustomDataDimension, so either method may be called first.
      if (null == _customDataElements)
        _customDataElements = new SyntheticNodeCustomTestDataElementContainer();
      // Metrics added here are what HttpResponseHeaderBytesTotal finds through GetCustomMetric.
      return _customDataElements.Add(new SyntheticNodeCustomTestDataElementMetric(id, value));
    }
  }
}
