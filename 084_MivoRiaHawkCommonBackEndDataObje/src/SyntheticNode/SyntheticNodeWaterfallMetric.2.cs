/*
 * Lets one waterfall entry of a synthetic test feed report aggregations, supply keys for report
 * and alert filters, check its serialized version and add its columns to an HTML monitor header.
 * AggregateMeasurement maps a metric type to one value of this object and pushes it into the
 * caller's measurement. It returns false when the metric does not apply to this object.
 * GetDimensionKey maps a filter type to a field of this object or of its results data, and hands
 * keys it cannot build itself to the caller's delegate. GetStackMapLayers serves one of those keys
 * by turning stack-map service ids into layer ids through the shared mapped-service job.
 */
using System;
using System.Collections.Generic;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces;
using MonitorFormat = MivoRia.Common.Interfaces.Core.MonitorFormat;
using LightCustomReportNonDateKey = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableLightCustomReportNonDateKey;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	public partial class SyntheticNodeWaterfallMetric: BaseWaterfallMetric,
		IEquatable<SyntheticNodeWaterfallMetric>, IReportAggregationResultsData, ISyntheticNodeInsightData, MivoRia.Common.Interfaces.Core.IHasInternetServices
	{
		#region Methods
		/// <summary>
		/// Returns true when this object added a value to measurement for metricType. False means
		/// the metric does not apply here (wrong tag type, no matching custom metric, unlisted
		/// type) or a helper reported failure. helperData supplies the SLA-purge flag and the
		/// insight indicator id used by some cases.
		/// </summary>
		public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			// Starts true so that cases which call measurement.Aggregate directly, such as the
			// custom data element counts, report success.
			var success = true;
			switch (metricType)
			{
				case AvailablePartitionTestReportMetricType.AvailabilityRegularCheck:
					// An error counts as unavailable (0 of 1) only when the period is not
					// SLA-purged; a purged error counts as available. For example, IsError true
					// with IsSLAPurged false gives 0/1, while IsSLAPurged true gives 1/1.
					success = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, ((IsError) && (!helperData.IsSLAPurged)) ? 0: 1, 1);
					break;
				case AvailablePartitionTestReportMetricType.AvailabilityOnlineCheck:
				case AvailablePartitionTestReportMetricType.AvailabilityOnlineExcludingMachineProblemsCheck:
					// Both online checks ignore the SLA-purge flag: any error gives 0 of 1 and
					// anything else gives 1 of 1.
					success = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, (!IsError) ? 1 : 0, 1);
					break;
				case AvailablePartitionTestReportMetricType.ObjectBlockedTimeMsecAverage:
					success = AggregateMeasurement(measurement, _blockedTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.ObjectConnectTimeMsecAverage:
					success = AggregateMeasurement(measurement, _connectTimeMSec);
					break;
				// Each per-tag byte, time and count case below feeds only objects whose TagType
				// matches the tag in the metric name and returns false for all others, so each
				// average is taken over matching objects only. A null TagType matches none of
				// them, because the lifted enum comparison is false.
				case AvailablePartitionTestReportMetricType.ObjectContentBytesCdnAverage:
					if (TagType == AvailableTagType.Cdn) { measurement.Aggregate(TotalBytes); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentBytesVideoAverage:
					if (TagType == AvailableTagType.Streaming) { measurement.Aggregate(TotalBytes); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentBytesOtherAverage:
					if (TagType == AvailableTagType.OtherContent) { measurement.Aggregate(TotalBytes); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentBytesAdAverage:
					if (TagType == AvailableTagType.Advertisement) { measurement.Aggregate(TotalBytes); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentBytesImageAverage:
					if (TagType == AvailableTagType.Image) { measurement.Aggregate(TotalBytes); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentBytesCssAverage:
					if (TagType == AvailableTagType.Css) { measurement.Aggregate(TotalBytes); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentBytesHtmlAverage:
					// The explicit HasValue check gives the same result as the lifted comparison
					// used in the other tag cases.
					if (TagType.HasValue && TagType.Value == AvailableTagType.Html) { measurement.Aggregate(TotalBytes); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentBytesXmlAverage:
					if (TagType == AvailableTagType.Xml) { measurement.Aggregate(TotalBytes); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentBytesAjaxAverage:
					if (TagType == AvailableTagType.Dynamic) { measurement.Aggregate(TotalBytes); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentSystemTimeMsecCdnAverage:
					// The time cases use TotalTimeMSec where the byte cases above use TotalBytes,
					// with the same tag filtering.
					if (TagType == AvailableTagType.Cdn) { measurement.Aggregate(TotalTimeMSec); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentSystemTimeMsecVideoAverage:
					if (TagType == AvailableTagType.Streaming) { measurement.Aggregate(TotalTimeMSec); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentSystemTimeMsecOtherAverage:
					if (TagType == AvailableTagType.OtherContent) { measurement.Aggregate(TotalTimeMSec); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentSystemTimeMsecAdAverage:
					if (TagType == AvailableTagType.Advertisement) { measurement.Aggregate(TotalTimeMSec); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentSystemTimeMsecImageAverage:
					if (TagType == AvailableTagType.Image) { measurement.Aggregate(TotalTimeMSec); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentSystemTimeMsecHtmlAverage:
					if (TagType.HasValue && TagType.Value == AvailableTagType.Html) { measurement.Aggregate(TotalTimeMSec); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentSystemTimeMsecXmlAverage:
					if (TagType == AvailableTagType.Xml) { measurement.Aggregate(TotalTimeMSec); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentSystemTimeMsecCssAverage:
					if (TagType == AvailableTagType.Css) { measurement.Aggregate(TotalTimeMSec); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectContentSystemTimeMsecAjaxAverage:
					if (TagType == AvailableTagType.Dynamic) { measurement.Aggregate(TotalTimeMSec); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectCountCdnTotal:
					// Count metrics add 1 for each matching object, so three image objects add 1
					// three times and the total is 3.
					if (TagType == AvailableTagType.Cdn) { measurement.Aggregate(1L); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectCountVideoTotal:
					if (TagType == AvailableTagType.Streaming) { measurement.Aggregate(1L); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectCountOtherTotal:
					if (TagType == AvailableTagType.OtherContent) { measurement.Aggregate(1L); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectCountAdTotal:
					if (TagType == AvailableTagType.Advertisement) { measurement.Aggregate(1L); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectCountImageTotal:
					if (TagType == AvailableTagType.Image) { measurement.Aggregate(1L); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectCountCssTotal:
					if (TagType == AvailableTagType.Css) { measurement.Aggregate(1L); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectCountHtmlTotal:
					if (TagType.HasValue && TagType.Value == AvailableTagType.Html) { measurement.Aggregate(1L); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectCountXmlTotal:
					if (TagType == AvailableTagType.Xml) { measurement.Aggregate(1L); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.ObjectCountAjaxTotal:
					if (TagType == AvailableTagType.Dynamic) { measurement.Aggregate(1L); } else { success = false; }
					break;
				case AvailablePartitionTestReportMetricType.CountAssociatedContentZoneIdsAverage:
					success = AggregateMeasurement(measurement, (int)CountAssociatedContentZoneIds);
					break;
				case AvailablePartitionTestReportMetricType.CountCustomDataElementDimensions:
					// Added without the value helper, so success stays true for every object.
					measurement.Aggregate(CountCustomDataElementDimensions);
					break;
				case AvailablePartitionTestReportMetricType.CountCustomDataElementMetrics:
					measurement.Aggregate(CountCustomDataElementMetrics);
					break;
				case AvailablePartitionTestReportMetricType.ErrorPercentage:
					// Mirror of the online check: an error gives 1 of 1 and anything else 0 of 1,
					// whatever the SLA-purge flag is.
					success = BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, IsError ? 1 : 0, 1);
					break;
				case AvailablePartitionTestReportMetricType.ObjectDnsTimeMsecAverage:
					success = AggregateMeasurement(measurement, _dnsTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.ContentByteTotal:
					success = AggregateMeasurement(measurement, TotalBytes);
					break;
				case AvailablePartitionTestReportMetricType.InsightUserDefined:
					// Starts false, so the object contributes only when it has custom data
					// elements with at least one metric and one of them matches
					// helperData.InsightIndicatorId.
					success = false;
					if (_customDataElements != null && _customDataElements.CountMetrics > 0)
					{
						// Returns null when no custom metric has this indicator id, which leaves
						// success false.
						var customMetric = _customDataElements.GetCustomMetric(helperData.InsightIndicatorId);
						if (customMetric != null)
						{
							success = true;
							measurement.Aggregate(customMetric.Value);
						}
					}
					break;
				case AvailablePartitionTestReportMetricType.ObjectErrorTotal:
				case AvailablePartitionTestReportMetricType.ObjectErrorAvailabilityInfraOnlyTotal:
					// These totals count only requests where IsError is set. IncrementMeasurement
					// decides the outcome here.
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (IsError));
					break;
				case AvailablePartitionTestReportMetricType.ErrorPeriodTotal:
					// Keyed on the period's SLA-purge flag from helperData, not on any property of
					// this object.
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, helperData.IsSLAPurged);
					break;
				case AvailablePartitionTestReportMetricType.ObjectErrorAvailabilityTotal:
				case AvailablePartitionTestReportMetricType.ObjectErrorPerformanceTotal:
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (IsError));
					break;
				case AvailablePartitionTestReportMetricType.ErrorAssociatedContentTotal:
					// Counts objects that have at least one associated content zone id.
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (CountAssociatedContentZoneIds > 0));
					break;
				case AvailablePartitionTestReportMetricType.ErrorCookieTotal:
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, HasCookieCollections);
					break;
				case AvailablePartitionTestReportMetricType.ObjectErrorContentSystemTotal:
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (IsObjectContentSystemError));
					break;
				case AvailablePartitionTestReportMetricType.ObjectErrorConnectTotal:
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (IsConnectionError));
					break;
				case AvailablePartitionTestReportMetricType.ObjectErrorContentTotal:
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (IsPageContentError));
					break;
				case AvailablePartitionTestReportMetricType.ObjectErrorDnsTotal:
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (IsDnsError));
					break;
				case AvailablePartitionTestReportMetricType.ObjectErrorTotalRegularCheck:
				case AvailablePartitionTestReportMetricType.TagErrorTotal:
					// The regular-check error total and the tag error total use the same IsError
					// condition as the other error totals.
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (IsError));
					break;
				case AvailablePartitionTestReportMetricType.ObjectErrorResponseTotal:
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (IsResponseError));
					break;
				case AvailablePartitionTestReportMetricType.ObjectErrorSslTotal:
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (IsSslError));
					break;
				case AvailablePartitionTestReportMetricType.ObjectErrorTimeoutTotal:
					success = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, (IsTimeoutError));
					break;
				case AvailablePartitionTestReportMetricType.ObjectReceiveTimeMsecAverage:
					success = AggregateMeasurement(measurement, _receiveTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.ObjectRedirectTimeMsecAverage:
					// A missing redirect time is aggregated as 0 instead of being skipped, so
					// objects without a redirect pull the average down.
					success = AggregateMeasurement(measurement, RedirectTimeMSecFull ?? 0);
					break;
				case AvailablePartitionTestReportMetricType.ObjectResponseBytes:
					// Uses _contentBytes, while ContentByteTotal and the per-tag byte metrics use
					// TotalBytes.
					success = AggregateMeasurement(measurement, _contentBytes);
					break;
				case AvailablePartitionTestReportMetricType.ObjectSendTimeMsecAverage:
					success = AggregateMeasurement(measurement, _sendTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.ObjectServerResponseTimeMsecAverage:
					success = AggregateMeasurement(measurement, ServerResponseTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.ObjectSslTimeMsecAverage:
					success = AggregateMeasurement(measurement, _sslTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.ObjectThroughputBpsAverage:
					success = AggregateMeasurement(measurement, Throughput);
					break;
				case AvailablePartitionTestReportMetricType.ObjectTimeFirstMsecAverage:
				case AvailablePartitionTestReportMetricType.ObjectTimeFirstMsecPercentile:
					// The average and the percentile metric both pass the same first-byte time.
					success = AggregateMeasurement(measurement, FirstByteTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.ObjectTimeLastMsecAverage:
					success = AggregateMeasurement(measurement, LoadTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.ObjectWaitReceiveTotalMsecAverage:
					success = AggregateMeasurement(measurement, WaitReceiveTimeMSec);
					break;
				case AvailablePartitionTestReportMetricType.ObjectWaitTimeMsecAverage:
					success = AggregateMeasurement(measurement, _waitTimeMSec);
					break;
				default:
					// Metric types not listed return false instead of throwing.
					success = false;
					break;
			}
			return success;
		}
		/// <summary>
		/// Returns this object's value for filter.FilterType, used as a grouping or filtering key.
		/// Null means there is no value, either because the type is not listed or because the data
		/// is missing. Keys that need lookups outside this object come from delGenerateObject,
		/// which is called with this object and the filter.
		/// </summary>
		public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
		{
			object value = null;
			// There is no default case, so unlisted filter types leave value null.
			switch (filter.FilterType)
			{
				case LightCustomReportNonDateKey.ClientSyntheticAddress:
					value = _ipAddress; break;
				case LightCustomReportNonDateKey.ClientSyntheticCustomDataElements:
					// Null when the object has no custom data elements.
					value = _customDataElements?.GetAllTracepointString(true); break;
				case LightCustomReportNonDateKey.ClientSyntheticGeoLocationObjectCity:
				case LightCustomReportNonDateKey.ClientSyntheticGeoLocationObjectContinent:
				case LightCustomReportNonDateKey.ClientSyntheticGeoLocationObjectCountry:
				case LightCustomReportNonDateKey.ClientSyntheticGeoLocationObjectLatitudeLongitudeString:
				case LightCustomReportNonDateKey.ClientSyntheticGeoLocationObjectProvider:
				case LightCustomReportNonDateKey.ClientSyntheticGeoLocationObjectState:
				case LightCustomReportNonDateKey.ConnectionInitiator:
				case LightCustomReportNonDateKey.ConnectionPeer:
				case LightCustomReportNonDateKey.DeliveryServicesEdgeDelivery:
				case LightCustomReportNonDateKey.DeliveryServicesEdgeDeliveryWildcard:
				case LightCustomReportNonDateKey.SyntheticHostByUrl:
					// Geolocation, connection, delivery and URL-host keys are all produced by the
					// caller's delegate.
					value = delGenerateObject(this, filter); break;
				case LightCustomReportNonDateKey.ClientSyntheticError:
					// A zero error code is returned as is, so all error-free objects share one key
					// without a delegate call. Non-zero codes are mapped by the delegate.
					if (_errorCode == 0) { value = _errorCode; } else { value = delGenerateObject(this, filter); }
					break;
				case LightCustomReportNonDateKey.ClientSyntheticErrorType:
					// Objects without an error code get type 0; the rest get the error type,
					// including cancellation, as an int.
					value = (ErrorCodeNullableFullCheck.HasValue) ? (int)ErrorTypeWithCancel : 0;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticHost:
					value = Host;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticIsChild:
					// Stored as 1 or 0 rather than as a bool.
					value = (IsChildRequest) ? 1 : 0;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticInternetServicesUsed:
					value = SetInternetServicesUsed;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticLocation:
					// Numeric filters group by location id. Text-based or full-text filters use
					// the delegate's value, with an empty string in place of null so the object
					// still gets a key.
					if (!filter.IsFilterTextBasedOrDisplayAsFullText) { value = _resultsData?.SyntheticLocationId; } else { value = delGenerateObject(this, filter) ?? string.Empty; }
					break;
				case LightCustomReportNonDateKey.ClientSyntheticMachineName:
					value = _resultsData?.SyntheticMachineName;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticMacAddress:
					value = _resultsData?.Wifi?.MacAddress;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticMimeType:
					value = _contentType;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticMonitorType:
					var type = _results?.MonitorTypeValue;
					// Left null when the results or their monitor type are missing.
					if (type.HasValue) { value = (int)type.Value; }
					break;
				case LightCustomReportNonDateKey.ClientSyntheticMonitorVersion:
					value = _resultsData?.MonitorVersion;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticName:
				case LightCustomReportNonDateKey.ServerServiceProvider:
					// Both filter types use Name as the key.
					value = Name;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticStatusMonitor:
					value = ReturnCodeNullable;
					break;
				case LightCustomReportNonDateKey.ConnectionServices:
					// Child requests get no connection-services key.
					// ClientSyntheticInternetServicesUsed returns the same set whether or not the
					// request is a child.
					if (!IsChildRequest) { value = SetInternetServicesUsed; }
					break;
				case LightCustomReportNonDateKey.ClientSyntheticWifiStationId:
					value = _resultsData?.Wifi?.Ssid;
					break;
				case LightCustomReportNonDateKey.StackMapServicesLayers:
					// Null, one layer or a set of layers; see GetStackMapLayers.
					value = GetStackMapLayers();
					break;
				case LightCustomReportNonDateKey.StackMapServiceList:
					value = SetStackMapServicesUsed;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticCustomDataElement:
					// A missing associated object id looks up dimension 0. A missing collection or
					// dimension gives null.
					value = _customDataElements?.GetCustomDimension(filter.FilterAssociatedObjectId ?? 0)?.Value;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticEmulatedTransactionStepIndex:
					// The step keys apply only when the results data is emulated test data; for
					// any other results data they stay null.
					value = (_resultsData as SyntheticNodeEmulatedTestResultsData)?.TransactionStepIndex;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticEmulatedTransactionStepName:
					value = (_resultsData as SyntheticNodeEmulatedTestResultsData)?.StepName;
					break;
				case LightCustomReportNonDateKey.ClientSyntheticEmulatedTransactionStepIndexWithName:
					var data = _resultsData as SyntheticNodeEmulatedTestResultsData;
					// The combined step key is built only for emulated results; otherwise value
					// stays null.
					if (data is not null)
					{
						value = DataViewDimensionHelper.GetTransactionStepNameWithIndex(data.TransactionStepIndex, data.StepName);
					}
					break;

			}
			return value;
		}
		/// <summary>
		/// Maps each id in SetStackMapServicesUsed to its layer through
		/// FeederStackMapMappedServiceJob.Instance and skips ids with no known layer. Returns null
		/// when no id maps, a one-element array when all mapped services share one layer, and a
		/// HashSet of the distinct layers when there are two or more.
		/// </summary>
		public IEnumerable<int> GetStackMapLayers()
		{
			IEnumerable<int> value = null;
			if ((SetStackMapServicesUsed?.Count ?? 0) > 0) {
				// -1 marks that no layer has been seen yet.
				int currentLayerId = -1;
				// Created only when a second, different layer appears, so the single-layer case
				// allocates no set.
				HashSet<int> setMoreLayers = null;
				foreach (var id in SetStackMapServicesUsed) {
					var newLayerId = FeederStackMapMappedServiceJob.Instance?[id]?.LayerId;
					if (newLayerId == null) {
						continue;
					}
					var layerId = newLayerId.Value;
					// For example, services mapping to layers 3, 3, 5, 7 set currentLayerId to 3
					// on the first id and ignore the second 3. The 5 creates the set {3, 5}, and
					// the 7 is added, giving {3, 5, 7}.
					if (currentLayerId == -1) {
						currentLayerId = layerId;
					} else if (setMoreLayers != null) {
						// Once the set exists, every later layer goes into it, and the set drops
						// duplicates.
						setMoreLayers.Add(layerId);
					} else if ((setMoreLayers == null) && (currentLayerId != layerId)) {
						setMoreLayers = new HashSet<int>();
						setMoreLayers.Add(currentLayerId);
						setMoreLayers.Add(layerId);
					}
				}
				// The multi-layer set is used if it exists. Otherwise the single layer is wrapped
				// in an array, or null is returned when every id was skipped.
				value = setMoreLayers as IEnumerable<int> ?? ((currentLayerId > -1) ? new int[] { currentLayerId } : null);
			}
			return value;
		}
		public override void ValidateVersion()
		{
			// Base data is validated first, then this class's VersionFull against the value 10,
			// then each nested object that is present. Null nested objects are skipped.
			base.ValidateVersion();
			BinaryFileUtility.ValidateVersion(this, nameof(VersionFull), VersionFull, (byte)10);
			_cookieDictionary?.ValidateVersion();
			_cookieDictionaryRequest?.ValidateVersion();
			_metricRedirect?.ValidateVersion();
			_customDataElements?.ValidateVersion();
			_parentUrl?.ValidateVersion();
		}
		protected override string GetMonitorHeaderProtected(MonitorFormat format)
		{
			// Starts from the base header markup and appends this class's column headings after
			// it, in the order listed. <br/> splits headings over lines, and Nobr wraps the timing
			// headings.
			HtmlWriter html = new HtmlWriter(base.GetMonitorHeaderProtected(format));
			html.Th("Waterfall<br/>Index")
				.Th("Error<br/>Code")
				.Th("Return<br/>Code")
				.Th("Header-Bytes")
				.Th("Content<br/>Bytes")
				.Th("Content<br/>Bytes<br/>Decompressed")
				.Th("Content<br/>Type")
				.Th("Connection<br/>Index")
				.Th(HtmlUtility.Nobr("Blocked<br/>Time (msec)"))
				.Th(HtmlUtility.Nobr("DNS<br/>Time (msec)"))
				.Th(HtmlUtility.Nobr("Connect<br/>Time (msec)"))
				.Th(HtmlUtility.Nobr("SSL<br/>Time (msec)"))
				.Th(HtmlUtility.Nobr("Send<br/>Time (msec)"))
				.Th(HtmlUtility.Nobr("Wait<br/>Time (msec)"))
				.Th(HtmlUtility.Nobr("Receive<br/>Time (msec)"))
				.Th("Flags")
				.Th("Method")
				.Th("Address")
				.Th("Internet<br/>Services-Used")
				.Th("Stack-Map<br/><br/>Services-Used")
				.Th("Parent")
				.Th("Initiator")
				.Th("Cookies")
				.Th("Cookies-Request")
				.Th("Custom-Data-Elements")
				.Th("Redirect<br/>Level")
				.Th("Associated<br/>Content-Zone-Ids");
			return html.ToString();
		}
		#endregion //Methods
	}
}
