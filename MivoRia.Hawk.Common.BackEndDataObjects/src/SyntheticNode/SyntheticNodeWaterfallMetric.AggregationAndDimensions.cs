/*
 * Turns one waterfall entry into report values: a number added to a measurement for a chosen
 * metric type, or a grouping key for a chosen dimension filter. AggregateMeasurement either feeds
 * a 0/1 percentage sample, increments a counter, or aggregates a byte, time or count value from
 * this entry. It returns false when the entry does not add to that metric. GetDimensionKey reads
 * most keys straight from fields and the optional results data, and hands keys that need lookups
 * to a delegate from the caller. GetStackMapLayers, used by the StackMapLayer key, reduces the
 * stack-map service ids to their distinct layer ids, while ValidateVersion and
 * GetMonitorHeaderProtected extend the base class's versioning and HTML header output.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeWaterfallMetric : BaseWaterfallMetric, IEquatable<SyntheticNodeWaterfallMetric>, IReportAggregationResultsData, ISyntheticNodeInsightData, IReportAggregationData, IReportDimensionData, IHasInternetServices, IReportDimensionRegistered
    {
        /// <summary>
        /// Adds this entry's value for metricType to measurement and reports whether the entry took
        /// part; callers get false when the tag type does not match, a needed value is missing or
        /// the metric type is not handled here. helperData is read only by FullObject,
        /// CustomInsightsIndicator and SyntheticCount.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Starts as true so that cases which call measurement.Aggregate directly, without
            // assigning a result, report success; each guarded case sets false explicitly on its
            // no-match branch.
            var blnResult = true;
            switch (metricType)
            {
                case (AvailablePartitionTestReportMetricType.FullObject):
                    // When helperData.IsSLAPurged is set, an error still counts as a success
                    // sample: IsError true and purged gives 1, IsError true and not purged gives
                    // 0, no error always gives 1.
                    blnResult = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, (((this.IsError && !helperData.IsSLAPurged)) ? 0 : 1), 1);
                    break;
                case (AvailablePartitionTestReportMetricType.ClickSuccessfulRatio):
                case (AvailablePartitionTestReportMetricType.PageViewSuccessfulRatio):
                    // Unlike FullObject, these two ratios ignore SLA purging, so every error entry
                    // gives a 0 sample and every other entry gives 1.
                    blnResult = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, (this.IsError ? 0 : 1), 1);
                    break;
                case (AvailablePartitionTestReportMetricType.BlockedTime):
                    blnResult = AggregateMeasurement(measurement, this._blockedTimeMSec);
                    break;
                case (AvailablePartitionTestReportMetricType.Connect):
                    blnResult = AggregateMeasurement(measurement, this._connectTimeMSec);
                    break;
                case (AvailablePartitionTestReportMetricType.B2Bytes):
                    // The byte cases each add TotalBytes only for one tag type. TagType is
                    // nullable, and comparing a null tag with an enum value yields false, so an
                    // entry with no tag returns false here.
                    if ((this.TagType == AvailableTagType.ObjectCss)) { measurement.Aggregate(this.TotalBytes); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.EmbeddedObjectBytes):
                    if ((this.TagType == AvailableTagType.ObjectOther)) { measurement.Aggregate(this.TotalBytes); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.PageBytes):
                    if ((this.TagType == AvailableTagType.ObjectPage)) { measurement.Aggregate(this.TotalBytes); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.EmbeddedPageBytes):
                    if ((this.TagType == AvailableTagType.ObjectPageEmbedded)) { measurement.Aggregate(this.TotalBytes); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.ScriptBytes):
                    if ((this.TagType == AvailableTagType.ObjectRemoteScriptJavascript)) { measurement.Aggregate(this.TotalBytes); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.StyleSheetBytes):
                    if ((this.TagType == AvailableTagType.ObjectRemoteScriptStylesheet)) { measurement.Aggregate(this.TotalBytes); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.PageRefreshBytes):
                    {
                        // Same rule as the other byte cases, written with an explicit HasValue
                        // check; the break inside the inner if leaves the whole switch, which is
                        // what skips the blnResult = false that follows.
                        if (this.TagType.HasValue)
                        {
                            if ((this.TagType.Value == AvailableTagType.ObjectRefresh)) {
                                measurement.Aggregate(this.TotalBytes);
                                break;
                            }
                        }
                        blnResult = false;
                        break;
                    }
                case (AvailablePartitionTestReportMetricType.ReportingBytes):
                    if ((this.TagType == AvailableTagType.ObjectReporting)) { measurement.Aggregate(this.TotalBytes); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.MediaBytes):
                    if ((this.TagType == AvailableTagType.ObjectVideoAudio)) { measurement.Aggregate(this.TotalBytes); }
                    else { blnResult = false; }
                    break;
                // The time cases use the same tag-type mapping as the byte cases above, but add
                // TotalTimeMSec instead of TotalBytes.
                case (AvailablePartitionTestReportMetricType.B2Time):
                    if ((this.TagType == AvailableTagType.ObjectCss)) { measurement.Aggregate(this.TotalTimeMSec); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.EmbeddedObjectTime):
                    if ((this.TagType == AvailableTagType.ObjectOther)) { measurement.Aggregate(this.TotalTimeMSec); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.PageTime):
                    if ((this.TagType == AvailableTagType.ObjectPage)) { measurement.Aggregate(this.TotalTimeMSec); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.EmbeddedPageTime):
                    if ((this.TagType == AvailableTagType.ObjectPageEmbedded)) { measurement.Aggregate(this.TotalTimeMSec); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.ScriptTime):
                    if ((this.TagType == AvailableTagType.ObjectRemoteScriptJavascript)) { measurement.Aggregate(this.TotalTimeMSec); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.StyleSheetTime):
                    if ((this.TagType == AvailableTagType.ObjectRemoteScriptStylesheet)) { measurement.Aggregate(this.TotalTimeMSec); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.PageRefreshTime):
                    {
                        // Same nested-break pattern as PageRefreshBytes: a matching ObjectRefresh
                        // tag aggregates and exits the switch with the result still true.
                        if (this.TagType.HasValue)
                        {
                            if ((this.TagType.Value == AvailableTagType.ObjectRefresh)) {
                                measurement.Aggregate(this.TotalTimeMSec);
                                break;
                            }
                        }
                        blnResult = false;
                        break;
                    }
                case (AvailablePartitionTestReportMetricType.ReportingTime):
                    if ((this.TagType == AvailableTagType.ObjectReporting)) { measurement.Aggregate(this.TotalTimeMSec); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.MediaTime):
                    if ((this.TagType == AvailableTagType.ObjectVideoAudio)) { measurement.Aggregate(this.TotalTimeMSec); }
                    else { blnResult = false; }
                    break;
                // The count cases add 1 for each entry whose tag matches, so the measurement ends
                // up holding the number of entries of that kind; others return false and add
                // nothing.
                case (AvailablePartitionTestReportMetricType.B2COUNT):
                    if ((this.TagType == AvailableTagType.ObjectCss)) { measurement.Aggregate(1); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.EmbeddedObjectCount):
                    if ((this.TagType == AvailableTagType.ObjectOther)) { measurement.Aggregate(1); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.PageCount):
                    if ((this.TagType == AvailableTagType.ObjectPage)) { measurement.Aggregate(1); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.EmbeddedPageCount):
                    if ((this.TagType == AvailableTagType.ObjectPageEmbedded)) { measurement.Aggregate(1); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.ScriptCount):
                    if ((this.TagType == AvailableTagType.ObjectRemoteScriptJavascript)) { measurement.Aggregate(1); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.StyleSheetCount):
                    if ((this.TagType == AvailableTagType.ObjectRemoteScriptStylesheet)) { measurement.Aggregate(1); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.PageRefreshCount):
                    {
                        if (this.TagType.HasValue)
                        {
                            if ((this.TagType.Value == AvailableTagType.ObjectRefresh)) {
                                measurement.Aggregate(1);
                                break;
                            }
                        }
                        blnResult = false;
                        break;
                    }
                case (AvailablePartitionTestReportMetricType.ReportingCount):
                    if ((this.TagType == AvailableTagType.ObjectReporting)) { measurement.Aggregate(1); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.MediaCount):
                    if ((this.TagType == AvailableTagType.ObjectVideoAudio)) { measurement.Aggregate(1); }
                    else { blnResult = false; }
                    break;
                case (AvailablePartitionTestReportMetricType.ContentZoneCount):
                    // The content-zone count is cast to int before it goes through the int
                    // overload of AggregateMeasurement.
                    blnResult = AggregateMeasurement(measurement, ((int)this.CountAssociatedContentZoneIds));
                    break;
                case (AvailablePartitionTestReportMetricType.CustomDataElementDimensions):
                    // The two custom-data-element counts are aggregated without any tag or null
                    // check, so these two cases always report true.
                    measurement.Aggregate(this.CountCustomDataElementDimensions);
                    break;
                case (AvailablePartitionTestReportMetricType.CustomDataElementMetrics):
                    measurement.Aggregate(this.CountCustomDataElementMetrics);
                    break;
                case (AvailablePartitionTestReportMetricType.ErrorPercentage):
                    // The inverse of the success ratios: an error gives a 1 sample and a non-error
                    // a 0, with no SLA-purge exception.
                    blnResult = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, (this.IsError ? 1 : 0), 1);
                    break;
                case (AvailablePartitionTestReportMetricType.Dns):
                    blnResult = AggregateMeasurement(measurement, this._dnsTimeMSec);
                    break;
                case (AvailablePartitionTestReportMetricType.DownloadSize):
                    blnResult = AggregateMeasurement(measurement, this.TotalBytes);
                    break;
                case (AvailablePartitionTestReportMetricType.CustomInsightsIndicator):
                    // Starts false and only turns true when custom metrics exist and one is found
                    // for helperData.InsightIndicatorId; a missing collection, an empty one or an
                    // unknown id all leave the measurement untouched.
                    blnResult = false;
                    if (((this._customDataElements != null) && (0 < this._customDataElements.CountMetrics)))
                    {
                        var objCustomDataElementMetric = this._customDataElements.GetCustomMetric(helperData.InsightIndicatorId);
                        if ((objCustomDataElementMetric != null))
                        {
                            blnResult = true;
                            measurement.Aggregate(objCustomDataElementMetric.Value);
                        }
                    }
                    break;
                case (AvailablePartitionTestReportMetricType.Duration):
                case (AvailablePartitionTestReportMetricType.Hits):
                    // Duration and Hits pass a fixed true, so every entry takes part; the counter
                    // cases that follow pass a flag of this entry instead.
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, true);
                    break;
                case (AvailablePartitionTestReportMetricType.SyntheticCount):
                    // The flag comes from the helper data, not from this entry, so all entries in
                    // one aggregation pass are treated alike for SyntheticCount.
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, helperData.IsSLAPurged);
                    break;
                case (AvailablePartitionTestReportMetricType.ErrorDuration):
                case (AvailablePartitionTestReportMetricType.Errors):
                    // ErrorDuration and Errors pass IsError, the same flag used by AlertDuration
                    // and ScriptDropou further down.
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, this.IsError);
                    break;
                case (AvailablePartitionTestReportMetricType.ContainsContentZones):
                    // Content zones are counted as present only when at least one associated
                    // content-zone id exists.
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (0 < this.CountAssociatedContentZoneIds));
                    break;
                case (AvailablePartitionTestReportMetricType.ContainsCookies):
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, this.HasCookieCollections);
                    break;
                case (AvailablePartitionTestReportMetricType.ContentErrors):
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, this.IsObjectContentSystemError);
                    break;
                case (AvailablePartitionTestReportMetricType.ConnectErrors):
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, this.IsConnectionError);
                    break;
                case (AvailablePartitionTestReportMetricType.ModalErrors):
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, this.IsPageContentError);
                    break;
                case (AvailablePartitionTestReportMetricType.DnsErrors):
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, this.IsDnsError);
                    break;
                case (AvailablePartitionTestReportMetricType.AlertDuration):
                case (AvailablePartitionTestReportMetricType.ScriptDropou):
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, this.IsError);
                    break;
                case (AvailablePartitionTestReportMetricType.ResponseErrors):
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, this.IsResponseError);
                    break;
                case (AvailablePartitionTestReportMetricType.SslErrors):
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, this.IsSslError);
                    break;
                case (AvailablePartitionTestReportMetricType.TimeoutErrors):
                    blnResult = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, this.IsTimeoutError);
                    break;
                case (AvailablePartitionTestReportMetricType.Receive):
                    blnResult = AggregateMeasurement(measurement, this._receiveTimeMSec);
                    break;
                case (AvailablePartitionTestReportMetricType.RedirectTime):
                    // A missing redirect time becomes 0 through GetValueOrDefault before the int
                    // cast, so entries without a redirect still add a zero.
                    blnResult = AggregateMeasurement(measurement, (int)(this.RedirectTimeMSecFull.GetValueOrDefault()));
                    break;
                case (AvailablePartitionTestReportMetricType.ResponseBytes):
                    blnResult = AggregateMeasurement(measurement, this._contentBytes);
                    break;
                case (AvailablePartitionTestReportMetricType.Send):
                    blnResult = AggregateMeasurement(measurement, this._sendTimeMSec);
                    break;
                case (AvailablePartitionTestReportMetricType.ServerResponseTime):
                    blnResult = AggregateMeasurement(measurement, (int)(this.ServerResponseTimeMSec));
                    break;
                case (AvailablePartitionTestReportMetricType.Ssl):
                    blnResult = AggregateMeasurement(measurement, this._sslTimeMSec);
                    break;
                case (AvailablePartitionTestReportMetricType.Throughput):
                    blnResult = AggregateMeasurement(measurement, this.Throughput);
                    break;
                case (AvailablePartitionTestReportMetricType.Duration2):
                // Duration2 shares the FirstByte value, so both metric types aggregate
                // FirstByteTimeMSec.
                case (AvailablePartitionTestReportMetricType.FirstByte):
                    blnResult = AggregateMeasurement(measurement, this.FirstByteTimeMSec);
                    break;
                case (AvailablePartitionTestReportMetricType.Wait):
                    blnResult = AggregateMeasurement(measurement, this._waitTimeMSec);
                    break;
                case (AvailablePartitionTestReportMetricType.WaitReceive):
                    blnResult = AggregateMeasurement(measurement, (int)(this.WaitReceiveTimeMSec));
                    break;
                case (AvailablePartitionTestReportMetricType.LoadTime):
                    blnResult = AggregateMeasurement(measurement, (int)(this.LoadTimeMSec));
                    break;
                default:
                    // Any metric type not listed above adds nothing and returns false.
                    blnResult = false;
                    break;
            }
            return blnResult;
        }

        /// <summary>
        /// Returns the grouping key of this entry for filter.FilterType, boxed as an object. Filter
        /// types with no case return null, and so do cases whose source data is missing.
        /// delGenerateObject is called with this entry and the filter for keys that need resolving
        /// outside this class.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object objResult = null;
            switch (filter.FilterType)
            {
                case (AvailableLightCustomReportNonDateKey.Address):
                    objResult = this._ipAddress;
                    break;
                case (AvailableLightCustomReportNonDateKey.CustomDataElementsAll):
                    // Null when there are no custom data elements; otherwise the combined
                    // tracepoint string, with true passed to GetAllTracepointString.
                    objResult = ((this._customDataElements == null) ? null : this._customDataElements.GetAllTracepointString(true));
                    break;
                case (AvailableLightCustomReportNonDateKey.ContentZone):
                case (AvailableLightCustomReportNonDateKey.Continent):
                case (AvailableLightCustomReportNonDateKey.City):
                case (AvailableLightCustomReportNonDateKey.Company):
                case (AvailableLightCustomReportNonDateKey.Country):
                case (AvailableLightCustomReportNonDateKey.CustomDataElement):
                case (AvailableLightCustomReportNonDateKey.IpWhoisAB):
                case (AvailableLightCustomReportNonDateKey.Network):
                case (AvailableLightCustomReportNonDateKey.PeeringPoint):
                case (AvailableLightCustomReportNonDateKey.PingMask):
                case (AvailableLightCustomReportNonDateKey.SslIssuer):
                    // None of these geographic, network, content-zone or custom-element keys is
                    // read from fields here; the delegate works them out from this entry and the
                    // filter.
                    objResult = delGenerateObject(this, filter);
                    break;
                case (AvailableLightCustomReportNonDateKey.ErrorCode):
                    // A zero error code is returned as is without calling the delegate; only
                    // non-zero codes go through the delegate.
                    if (_errorCode == 0)
                    {
                        objResult = _errorCode;
                    }
                    else
                    {
                        objResult = delGenerateObject(this, filter);
                    }
                    break;
                case (AvailableLightCustomReportNonDateKey.ErrorType):
                    // Gives 0 when ErrorCodeNullableFullCheck has no value, so entries without an
                    // error code share the 0 group; otherwise it gives the int value of
                    // ErrorTypeWithCancel.
                    objResult = ((this.ErrorCodeNullableFullCheck.HasValue) ? ((int)this.ErrorTypeWithCancel) : 0);
                    break;
                case (AvailableLightCustomReportNonDateKey.Host):
                    objResult = this.Host;
                    break;
                case (AvailableLightCustomReportNonDateKey.IsResource):
                    // Child requests map to 1 and all others to 0, giving an int key rather than a
                    // bool.
                    objResult = ((this.IsChildRequest) ? 1 : 0);
                    break;
                case (AvailableLightCustomReportNonDateKey.InternetServiceId):
                    objResult = this.SetInternetServicesUsed;
                    break;
                case (AvailableLightCustomReportNonDateKey.LocationId):
                    // Filters that are not text-based get the raw SyntheticLocationId, or null
                    // when there is no results data. Text-based filters get the delegate's result,
                    // with null replaced by an empty string so those filters never receive null.
                    if ((filter.IsFilterTextBasedOrDisplayAsFullText == false))
                    {
                        objResult = this._resultsData?.SyntheticLocationId;
                    }
                    else
                    {
                        objResult = delGenerateObject(this, filter) ?? string.Empty;
                    }
                    break;
                case (AvailableLightCustomReportNonDateKey.MachineName):
                    objResult = ((this._resultsData == null) ? null : this._resultsData.SyntheticMachineName);
                    break;
                case (AvailableLightCustomReportNonDateKey.MacAddress):
                    // Null when either the results data or its Wifi part is missing; otherwise the
                    // MAC address.
                    objResult = ((this._resultsData == null) ? null : ((this._resultsData.Wifi == null) ? null : this._resultsData.Wifi.MacAddress));
                    break;
                case (AvailableLightCustomReportNonDateKey.ContentTypeSimple):
                    objResult = this._contentType;
                    break;
                case (AvailableLightCustomReportNonDateKey.MonitorType):
                    // The key stays null when _results is null or has no monitor type; a present
                    // value is returned as its int.
                    AvailableMonitorType? enumMonitorType = this._results?.MonitorTypeValue;
                    if (enumMonitorType.HasValue) {
                        objResult = (int)(enumMonitorType.Value);
                    }
                    break;
                case (AvailableLightCustomReportNonDateKey.MonitorVersion):
                    objResult = this._resultsData?.MonitorVersion;
                    break;
                case (AvailableLightCustomReportNonDateKey.Object):
                case (AvailableLightCustomReportNonDateKey.ObjectName):
                    objResult = this.Name;
                    break;
                case (AvailableLightCustomReportNonDateKey.ReturnCode):
                    objResult = this.ReturnCodeNullable;
                    break;
                case (AvailableLightCustomReportNonDateKey.RootDomainWithInternetServicesUsed):
                    // Only top-level requests (IsChildRequest false) get the internet-services set
                    // as key; child requests fall through with null.
                    if ((this.IsChildRequest == false))
                    {
                        objResult = this.SetInternetServicesUsed;
                    }
                    break;
                case (AvailableLightCustomReportNonDateKey.Ssid):
                    objResult = ((this._resultsData == null) ? null : ((this._resultsData.Wifi == null) ? null : this._resultsData.Wifi.Ssid));
                    break;
                case (AvailableLightCustomReportNonDateKey.StackMapLayer):
                    // Returns null, a one-element array or a set of layer ids, as worked out by
                    // GetStackMapLayers.
                    objResult = this.GetStackMapLayers();
                    break;
                case (AvailableLightCustomReportNonDateKey.StackMapServiceId):
                    objResult = this.SetStackMapServicesUsed;
                    break;
                case (AvailableLightCustomReportNonDateKey.TracepointSpecific):
                    // A missing FilterAssociatedObjectId is looked up as its default value; a
                    // missing collection or dimension yields null.
                    objResult = this._customDataElements?.GetCustomDimension(filter.FilterAssociatedObjectId.GetValueOrDefault())?.Value;
                    break;
                case (AvailableLightCustomReportNonDateKey.TransactionStepIndex):
                    // The three transaction-step keys exist only when the results data is a
                    // SyntheticNodeEmulatedTestResultsData; any other results type, or none, gives
                    // null.
                    objResult = (this._resultsData as SyntheticNodeEmulatedTestResultsData)?.TransactionStepIndex;
                    break;
                case (AvailableLightCustomReportNonDateKey.TransactionStepName):
                    objResult = ((this._resultsData as SyntheticNodeEmulatedTestResultsData) == null ? null : (this._resultsData as SyntheticNodeEmulatedTestResultsData).StepName);
                    break;
                case (AvailableLightCustomReportNonDateKey.TransactionStepNameWithIndex):
                    {
                        var objResultData = (this._resultsData as SyntheticNodeEmulatedTestResultsData);
                        if ((objResultData != null))
                        {
                            // Combines step index and step name through DataViewDimensionHelper
                            // into one key.
                            objResult = DataViewDimensionHelper.GetTransactionStepNameWithIndex(objResultData.TransactionStepIndex, objResultData.StepName);
                        }
                        break;
                    }
            }
            return objResult;
        }

        /// <summary>
        /// Maps each stack-map service id to its layer through
        /// FeederStackMapMappedServiceJob.Instance and returns the distinct layers. Services with
        /// no mapping or no LayerId are skipped, and if Instance is null all of them are. Returns
        /// null for no services or no mapped layer, a one-element array when every mapped layer is
        /// the same, and a HashSet once two differ. Example: layers 3, 3 give [3]; layers 3, 5, 3
        /// give {3, 5}.
        /// </summary>
        public IEnumerable<int> GetStackMapLayers()
        {
            if (((this.SetStackMapServicesUsed == null) || (this.SetStackMapServicesUsed.Count == 0))) { return null; }
            // -1 marks that no layer has been seen yet; the first mapped layer replaces it.
            var intResult = -1;
            // Stays null while all layers seen so far are equal, so the common single-layer case
            // allocates only a small array at the end.
            HashSet<int> hashSetLayers = null;
            foreach (var intValue in this.SetStackMapServicesUsed)
            {
                var intLayerId = FeederStackMapMappedServiceJob.Instance?[intValue]?.LayerId;
                if (intLayerId.HasValue)
                {
                    var intLayerIdValue = intLayerId.Value;
                    if ((intResult == -1))
                    {
                        intResult = intLayerId.Value;
                    }
                    else
                    {
                        // Once the set exists, every later layer is added to it and duplicates are
                        // dropped by the HashSet. The set is created only when a second, different
                        // layer shows up, and it starts with both the first layer and the new one.
                        if ((hashSetLayers != null)) { hashSetLayers.Add(intLayerIdValue); }
                        else if ((intResult != intLayerId.Value)) {
                            hashSetLayers = new HashSet<int>();
                            hashSetLayers.Add(intResult);
                            hashSetLayers.Add(intLayerId.Value);
                        }
                    }
                }
            }
            var enumerableResult = (IEnumerable<int>)hashSetLayers;
            // No set means at most one distinct layer was found.
            if ((enumerableResult == null))
            {
                // The sentinel is still in place, so no service mapped to a layer and the result
                // is null rather than an empty sequence.
                if ((intResult <= -1)) { return null; }
                enumerableResult = new int[1] { intResult };
            }
            return enumerableResult;
        }

        /// <summary>
        /// Runs the base check first, then checks this type's VersionFull against version 10, then
        /// asks each nested object that is present to check its own version; null nested objects
        /// are skipped.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateVersion(this, "VersionFull", this.VersionFull, (byte)10);
            if ((this._cookieDictionary != null)) { this._cookieDictionary.ValidateVersion(); }
            if ((this._cookieDictionaryRequest != null)) { this._cookieDictionaryRequest.ValidateVersion(); }
            if ((this._metricRedirect != null)) { this._metricRedirect.ValidateVersion(); }
            if ((this._customDataElements != null)) { this._customDataElements.ValidateVersion(); }
            if ((this._parentUrl != null)) { this._parentUrl.ValidateVersion(); }
        }

        /// <summary>
        /// Builds the monitor table header: it starts from the base class's header markup and
        /// appends this type's th cells after it, so these columns follow the base columns in the
        /// order written here.
        /// </summary>
        protected override string GetMonitorHeaderProtected(MonitorFormat format)
        {
            var objHtml = new MivoRia.Common.Core.Web.HtmlWriter(base.GetMonitorHeaderProtected(format));
            // The timing headers are wrapped with HtmlUtility.Nobr; the other labels use br tags
            // to split across lines.
            objHtml.Th("Waterfall<br/>Index").Th("Error<br/>Code").Th("Return<br/>Code").Th("Header-Bytes").Th("Content<br/>Bytes")
                .Th("Content<br/>Bytes<br/>Decompressed").Th("Content<br/>Type").Th("Connection<br/>Index")
                .Th(MivoRia.Common.Core.Web.HtmlUtility.Nobr("Blocked<br/>Time (msec)")).Th(MivoRia.Common.Core.Web.HtmlUtility.Nobr("DNS<br/>Time (msec)"))
                .Th(MivoRia.Common.Core.Web.HtmlUtility.Nobr("Connect<br/>Time (msec)")).Th(MivoRia.Common.Core.Web.HtmlUtility.Nobr("SSL<br/>Time (msec)"))
                .Th(MivoRia.Common.Core.Web.HtmlUtility.Nobr("Send<br/>Time (msec)")).Th(MivoRia.Common.Core.Web.HtmlUtility.Nobr("Wait<br/>Time (msec)"))
                .Th(MivoRia.Common.Core.Web.HtmlUtility.Nobr("Receive<br/>Time (msec)")).Th("Flags").Th("Method").Th("Address").Th("Internet<br/>Services-Used")
                .Th("Stack-Map<br/><br/>Services-Used").Th("Parent").Th("Initiator")
                .Th("Cookies").Th("Cookies-Request").Th("Custom-Data-Elements").Th("Redirect<br/>Level").Th("Associated<br/>Content-Zone-Ids");
            // Returns the base header and the added columns as one HTML string.
            return objHtml.ToString();
        }
    }
}
