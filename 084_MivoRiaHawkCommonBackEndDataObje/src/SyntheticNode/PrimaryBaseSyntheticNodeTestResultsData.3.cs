/*
 * Reads alert metric values out of a synthetic node test result and keeps track of which alert
 * group items have fired for it. The three alert value getters follow one pattern: they choose
 * transaction or non-transaction figures from a caller override or the item's own flag, branch on
 * the item's metric type id when it has one and on its alert subtype id otherwise, and return null
 * when this result is the wrong derived type or the data is absent. Triggered items are held in a
 * dictionary keyed by alert group item id, created on first add, protected against duplicates and
 * rendered as CSV or plain text. CheckAlerts runs the private alert pass twice over the test's
 * item list. CreateMonitorRawData builds a raw data copy of this result and wraps it for a monitor
 * type.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Represents the synthetic node test results data. This is a base class.
    /// </summary>
    public abstract partial class PrimaryBaseSyntheticNodeTestResultsData :
                            BaseVersionedData,
                            IComparable<PrimaryBaseSyntheticNodeTestResultsData>,
                            IDataValidator,
                            IEquatable<PrimaryBaseSyntheticNodeTestResultsData>,
                            IIsSsl,
                            IKey,
                            IRandomize,
                            ITestResultsGlobalVariableData,
                            ITestResultsData,
                            IResultsData,
                            IBinaryReaderWriter,
                            IJsonReaderWriterDictionary,
                            IMonitorContent,
                            ICloneable,
                            IVersionValidator,
                            IWifiData
    {
        /// <summary>
        /// Gets the alert byte length based on the specified alert group item
        /// and the specified transaction value flag.
        /// </summary>
        /// <param name="alertGroupItem">The alert group item.</param>
        /// <param name="forceTransactionValue">Indicates whether to force a transaction value.</param>
        /// <returns>The alert byte length.</returns>
        public virtual long? GetAlertByteLength(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // Stays null when no case matches, so an unknown subtype or metric type, or a result
            // of a derived type a case does not accept, yields no value rather than zero.
            long? value = null;
            // A supplied forceTransactionValue overrides the item's UseTransactionValue in both
            // directions; for example, false selects the page figures even when the item asks for
            // transaction figures.
            var useTrans = forceTransactionValue.HasValue ? forceTransactionValue.Value : alertGroupItem.UseTransactionValue;

            // The metric type id takes precedence: the alert subtype id is read only when
            // MetricTypeId has no value, and the metric type switch is used only when it does.
            if (!alertGroupItem.MetricTypeId.HasValue)
            {
                // Test multi object.
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    // Page load bytes map to ByteLengthPage or its transaction counterpart; every
                    // case below pairs a plain field with its Transaction twin in the same way.
                    case AvailableAlertSubtype.BytesInPageLoad:     // Bytes In Page Load.
                        value = useTrans ? ByteLengthPageTransaction : ByteLengthPage;
                        break;
                    case AvailableAlertSubtype.BytesInPageContent:      // Bytes In Content.
                        value = useTrans ? ByteLengthPageResponseContentTransaction : ByteLengthPageResponseContent;
                        break;
                    case AvailableAlertSubtype.BytesInTotalLoad:      // Bytes In Total Load.
                        value = useTrans ? ByteLengthTotalPageTransaction : ByteLengthTotalPage;
                        break;
                }
            }
            else
            {
                // Single test.
                var metricType = (AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value;
                // Cast once here, though only the uncompressed bytes case reads it; for a result
                // that is not a single object test it is null, and that case then leaves the value
                // null.
                var swsLocal = this as SyntheticNodeSingleObjectTestResultsData;
                // Declared outside the switch so more than one case can assign them; each is set
                // only inside the case that reads it.
                SyntheticNodeEmulatedTestResultsData setrLocal;
                SyntheticNodeWebSocketTestResultsData wstrLocal;
                SyntheticNodeContentZoneDictionary zdLocal;
                SyntheticNodeContentZoneData eobjLocal;
                switch (metricType)
                {
                    // Received and sent byte counts apply only to WebSocket results; for any other
                    // derived type these two cases leave the value null.
                    case AvailablePartitionTestReportMetricType.BytesReceived:
                        wstrLocal = this as SyntheticNodeWebSocketTestResultsData;
                        if (wstrLocal != null)
                        {
                            // Received bytes reuse the page byte length fields; there is no
                            // separate WebSocket received field in this lookup.
                            value = useTrans ? ByteLengthPageTransaction : ByteLengthPage;
                        }
                        break;
                    case AvailablePartitionTestReportMetricType.BytesSent:
                        wstrLocal = this as SyntheticNodeWebSocketTestResultsData;
                        if (wstrLocal != null)
                        {
                            // A null send length stays null; the conditional below only carries
                            // the nullable through as a long?.
                            var bytesSent = useTrans ? ByteLengthSendTransaction : ByteLengthSend;
                            value = bytesSent.HasValue
                                        ? bytesSent.Value
                                        : (long?)null;
                        }
                        break;
                    // BytesIn and BytesOutbound read the page and response content lengths for
                    // every derived type, with no type test.
                    case AvailablePartitionTestReportMetricType.BytesIn:
                        value = useTrans ? ByteLengthPageTransaction : ByteLengthPage;
                        break;
                    case AvailablePartitionTestReportMetricType.BytesOutbound:
                        value = useTrans ? ByteLengthPageResponseContentTransaction : ByteLengthPageResponseContent;
                        break;
                    // BytesInbound and BytesTotal share one case and give the same total page
                    // length.
                    case AvailablePartitionTestReportMetricType.BytesInbound:
                    case AvailablePartitionTestReportMetricType.BytesTotal:
                        value = useTrans ? ByteLengthTotalPageTransaction : ByteLengthTotalPage;
                        break;
                    // This figure is the response byte count of the ZONE_COMPRESSED entry of
                    // whichever zone dictionary the transaction flag selects; a null dictionary or
                    // a null entry leaves the value null.
                    case AvailablePartitionTestReportMetricType.BytesTotalUncompressed:
                        if (swsLocal != null)
                        {
                            zdLocal = useTrans ? swsLocal.ContentZoneDictionaryTransaction : swsLocal.ContentZoneDictionary;
                            if (zdLocal != null)
                            {
                                eobjLocal = zdLocal[ContentZoneDictionaryKey.ZONE_COMPRESSED];
                                if (eobjLocal != null)
                                    value = eobjLocal.CountResponseBytes;
                            }
                        }
                        break;
                    // Every other metric type, including the per content type byte counts, comes
                    // from request statistics, which are read only from emulated test results.
                    default:
                        setrLocal = this as SyntheticNodeEmulatedTestResultsData;
                        if (setrLocal != null)
                        {
                            // Runs before either statistics property is read, on every call that
                            // reaches this branch, whether or not the metric type turns out to be
                            // one of the byte types handled below.
                            setrLocal.ConvertToTestWaterfall();
                            var rslt = useTrans ? setrLocal.RequestStatsDataTransaction : setrLocal.RequestStatsData;
                            // A null statistics object, or a metric type not listed in the inner
                            // switch, leaves the value null.
                            if (rslt != null)
                            {
                                // Each byte type copies its count only when the count has a value,
                                // so a missing count yields null rather than zero.
                                switch (metricType)
                                {
                                    case AvailablePartitionTestReportMetricType.BytesByTypeCss:
                                        if (rslt.CountBytesCss.HasValue)
                                            value = rslt.CountBytesCss.Value;
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytesByTypeFlash:
                                        if (rslt.CountBytesFlash.HasValue)
                                            value = rslt.CountBytesFlash.Value;
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytesByTypeFont:
                                        if (rslt.CountBytesFont.HasValue)
                                            value = rslt.CountBytesFont.Value;
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytesByTypeHtml:
                                        if (rslt.CountBytesHtml.HasValue)
                                            value = rslt.CountBytesHtml.Value;
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytesByTypeImage:
                                        if (rslt.CountBytesImage.HasValue)
                                            value = rslt.CountBytesImage.Value;
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytesByTypeMedia:
                                        if (rslt.CountBytesMedia.HasValue)
                                            value = rslt.CountBytesMedia.Value;
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytesByTypeOther:
                                        if (rslt.CountBytesOther.HasValue)
                                            value = rslt.CountBytesOther.Value;
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytesByTypeScript:
                                        if (rslt.CountBytesScript.HasValue)
                                            value = rslt.CountBytesScript.Value;
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytesByTypeXml:
                                        if (rslt.CountBytesXml.HasValue)
                                            value = rslt.CountBytesXml.Value;
                                        break;
                                }
                            }
                        }
                        break;
                }
            }

            // Callers must treat null as no data rather than as zero bytes.
            return value;
        }

        /// <summary>
        /// Gets the alert requests value based on the specified alert group item
        /// and the specified transaction value flag.
        /// </summary>
        /// <param name="alertGroupItem">The alert group item.</param>
        /// <param name="forceTransactionValue">Indicates whether to force a transaction value.</param>
        /// <returns>The alert requests value.</returns>
        public int? GetAlertRequestsValue(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // Stays null unless this result is a loaded BaseSyntheticNodeTestResultsData and the
            // metric maps to one of the cases below.
            int? value = null;
            // The pattern test casts and guards at once: any other derived type, or a result whose
            // HasLoaded is false, returns null before the transaction flag is worked out or the
            // item is read.
            if (!(this is BaseSyntheticNodeTestResultsData bsntrLocal) ||
                !bsntrLocal.HasLoaded)
            {
                return value;
            }

            // If we get here, this is test single object data.
            var useTrans = forceTransactionValue ?? alertGroupItem.UseTransactionValue;

            // As in GetAlertByteLength, a present metric type id takes precedence over the alert
            // subtype id.
            if (!alertGroupItem.MetricTypeId.HasValue)
            {
                // Test multi object.
                var metricType = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
                // Subtypes not listed here, such as byte or content zone subtypes, fall through
                // and leave the value null.
                switch (metricType)
                {
                    case AvailableAlertSubtype.Connections:      // Total Connections.
                        value = useTrans ? bsntrLocal.CountConnectionsTransaction : bsntrLocal.CountConnections;
                        break;
                    case AvailableAlertSubtype.Hosts:        // Total Hosts.
                        value = useTrans ? bsntrLocal.CountHostsTransaction : bsntrLocal.CountHosts;
                        break;
                    case AvailableAlertSubtype.Objects:      // Total Content Items.
                        value = useTrans ? bsntrLocal.CountItemsTransaction : bsntrLocal.CountItems;
                        break;
                    case AvailableAlertSubtype.Redirects:   // Total Redirects.
                        value = useTrans ? bsntrLocal.CountRedirectsTransaction : bsntrLocal.CountRedirects;
                        break;
                    // The eight request type subtypes share one call that receives the subtype
                    // itself, so the counting method decides which content type is counted.
                    case AvailableAlertSubtype.RequestsTypeCss:      // CSS.
                    case AvailableAlertSubtype.RequestsTypeFlash:      // Flash.
                    case AvailableAlertSubtype.RequestsTypeHtml:      // HTML.
                    case AvailableAlertSubtype.RequestsTypeImage:      // Image.
                    case AvailableAlertSubtype.RequestsTypeMedia:      // Media.
                    case AvailableAlertSubtype.RequestsTypeOther:      // Other.
                    case AvailableAlertSubtype.RequestsTypeScript:      // Script.
                    case AvailableAlertSubtype.RequestsTypeXml:      // XML.
                        // The same two counting methods are called in the single test branch with
                        // an AvailablePartitionTestReportMetricType instead of an
                        // AvailableAlertSubtype.
                        value = useTrans ? bsntrLocal.CountRequestTypesTransaction(metricType) : bsntrLocal.CountRequestTypes(metricType);
                        break;
                }
            }
            else
            {
                // Single test.
                var metricType = (AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value;
                switch (metricType)
                {
                    // Connections, Hosts, Objects and Redirects read the same counters as the
                    // subtype branch; Errors and the cache based counts are available only through
                    // a metric type.
                    case AvailablePartitionTestReportMetricType.Connections:
                        value = useTrans ? bsntrLocal.CountConnectionsTransaction : bsntrLocal.CountConnections;
                        break;
                    case AvailablePartitionTestReportMetricType.Hosts:
                        value = useTrans ? bsntrLocal.CountHostsTransaction : bsntrLocal.CountHosts;
                        break;
                    case AvailablePartitionTestReportMetricType.Errors:
                        value = useTrans ? bsntrLocal.CountItemErrorsTransaction : bsntrLocal.CountItemErrors;
                        break;
                    case AvailablePartitionTestReportMetricType.Objects:
                        value = useTrans ? bsntrLocal.CountItemsTransaction : bsntrLocal.CountItems;
                        break;
                    case AvailablePartitionTestReportMetricType.ObjectsFromBrowserCache:
                        value = useTrans ? bsntrLocal.CountItemsCachedTransaction : bsntrLocal.CountItemsCached;
                        break;
                    case AvailablePartitionTestReportMetricType.ObjectsFromNetwork:
                        // Objects from the network are derived as total items minus cached items;
                        // for example, 40 items with 15 served from the browser cache give 25.
                        value = useTrans ? (bsntrLocal.CountItemsTransaction - bsntrLocal.CountItemsCachedTransaction)
                                         : (bsntrLocal.CountItems - bsntrLocal.CountItemsCached);
                        break;
                    case AvailablePartitionTestReportMetricType.Redirects:
                        value = useTrans ? bsntrLocal.CountRedirectsTransaction : bsntrLocal.CountRedirects;
                        break;
                    case AvailablePartitionTestReportMetricType.RequestsCss:
                    case AvailablePartitionTestReportMetricType.RequestsFlash:
                    case AvailablePartitionTestReportMetricType.RequestsHtml:
                    case AvailablePartitionTestReportMetricType.RequestsImage:
                    case AvailablePartitionTestReportMetricType.RequestsMedia:
                    case AvailablePartitionTestReportMetricType.RequestsOther:
                    case AvailablePartitionTestReportMetricType.RequestsScript:
                    case AvailablePartitionTestReportMetricType.RequestsXml:
                        value = useTrans ? bsntrLocal.CountRequestTypesTransaction(metricType) : bsntrLocal.CountRequestTypes(metricType);
                        break;
                }
            }

            // Null means the result was not a loaded base result or the metric is not a request
            // count.
            return value;
        }

        /// <summary>
        /// Gets the alert content zone value based on the specified alert group item
        /// and the specified transaction value flag.
        /// </summary>
        /// <param name="alertGroupItem">The alert group item.</param>
        /// <param name="forceTransactionValue">Indicates whether to force a transaction value.</param>
        /// <returns>The alert content zone value.</returns>
        public double? GetAlertContentZoneValue(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // Null is returned for any result that is not a single object test, when the selected
            // zone dictionary is null, or when the zone a case needs is null.
            double? dValue = null;
            if (!(this is SyntheticNodeSingleObjectTestResultsData swsTest))
            {
                return dValue;
            }

            var useTrans = forceTransactionValue ?? alertGroupItem.UseTransactionValue;
            // The transaction flag selects the zone dictionary every case reads from, and also
            // which document complete or total time is passed to GetImpactPct.
            var znData = useTrans ? swsTest.ContentZoneDictionaryTransaction
                                  : swsTest.ContentZoneDictionary;
            if (znData == null)
                return dValue;

            // The item's AssociatedObjectId is the zone key; ContentZoneDictionaryKey.None skips
            // the lookup and leaves zoneObj null, so only cases that fetch the self or third party
            // zone themselves can then return a value.
            var akeyZone = alertGroupItem.AssociatedObjectId;
            var zoneObj = (akeyZone == ContentZoneDictionaryKey.None)
                                ? (SyntheticNodeContentZoneData)null
                                : znData[akeyZone];
            // Used only by GetMetricValue in the metric type default case; a new instance is
            // created on each call.
            var raTotals = new ReportAggregationHelperData();
            // Assigned only in the impact percentage cases, right before it is passed to
            // GetImpactPct.
            int docTotal;
            if (!alertGroupItem.MetricTypeId.HasValue)
            {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    // The zone's ImpactTimeMSec is returned as is, and a null impact time stays
                    // null.
                    case AvailableAlertSubtype.ContentZoneLoadTime:
                        if (zoneObj != null)
                        {
                            var loadTime = zoneObj.ImpactTimeMSec;
                            dValue = loadTime.HasValue ? loadTime.Value : (double?)null;
                        }
                        break;
                    // The percentage is computed by the zone from the document complete or total
                    // time matching the transaction flag.
                    case AvailableAlertSubtype.ContentZoneImpactPercent:
                        if (zoneObj != null)
                        {
                            docTotal = useTrans ? swsTest.DocumentCompleteOrTotalTimeMSecTransaction : swsTest.DocumentCompleteOrTotalTimeMSec;
                            dValue = zoneObj.GetImpactPct(docTotal);
                        }
                        break;
                    // The self and third party cases ignore the associated key and replace zoneObj
                    // with the zone the dictionary returns; this case returns that zone's impact
                    // percentage, computed the same way as ContentZoneImpactPercent.
                    case AvailableAlertSubtype.ContentZoneSelfLoadTime:
                        zoneObj = znData.GetZoneSelf();
                        if (zoneObj != null)
                        {
                            docTotal = useTrans ? swsTest.DocumentCompleteOrTotalTimeMSecTransaction : swsTest.DocumentCompleteOrTotalTimeMSec;
                            dValue = zoneObj.GetImpactPct(docTotal);
                        }
                        break;
                    case AvailableAlertSubtype.ContentZoneThirdPartyLoadTime:
                        zoneObj = znData.GetZoneThirdParty();
                        if (zoneObj != null)
                        {
                            docTotal = useTrans ? swsTest.DocumentCompleteOrTotalTimeMSecTransaction : swsTest.DocumentCompleteOrTotalTimeMSec;
                            dValue = zoneObj.GetImpactPct(docTotal);
                        }
                        break;
                    // The count cases copy the keyed zone's counters into the double result and
                    // need a non-null keyed zone.
                    case AvailableAlertSubtype.ContentZoneFailures:
                        if (zoneObj != null)
                            dValue = zoneObj.CountRequestFailures;
                        break;
                    case AvailableAlertSubtype.ContentZoneRequests:
                        if (zoneObj != null)
                            dValue = zoneObj.CountRequests;
                        break;
                    case AvailableAlertSubtype.ContentZoneBytesReceived:
                        if (zoneObj != null)
                            dValue = zoneObj.CountResponseBytes;
                        break;
                    // Uses the self zone from the dictionary, not the keyed zone.
                    case AvailableAlertSubtype.ContentZoneSelfBytesReceived:
                        zoneObj = znData.GetZoneSelf();
                        if (zoneObj != null)
                            dValue = zoneObj.CountResponseBytes;
                        break;
                    case AvailableAlertSubtype.ContentZoneTimeSpan:
                        if (zoneObj != null)
                            dValue = zoneObj.StartToEndTimeMSec;
                        break;
                }
            }
            else
            {
                // Metric type ids come from the same AvailablePartitionTestReportMetricType set
                // that the other getters use.
                var metricType = (AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value;
                switch (metricType)
                {
                    // In this method the uncompressed total is the self zone's response byte
                    // count, whereas GetAlertByteLength reads the ZONE_COMPRESSED entry for the
                    // same metric type.
                    case AvailablePartitionTestReportMetricType.BytesTotalUncompressed:     // Bytes Total Uncompressed Zone.
                        zoneObj = znData.GetZoneSelf();
                        if (zoneObj != null)
                            dValue = zoneObj.CountResponseBytes;
                        break;
                    // Total impact uses the keyed zone; the self and third party impact cases
                    // below use the zones the dictionary returns.
                    case AvailablePartitionTestReportMetricType.ContentZoneTotalImpactPct:
                        if (zoneObj != null)
                        {
                            docTotal = useTrans ? swsTest.DocumentCompleteOrTotalTimeMSecTransaction : swsTest.DocumentCompleteOrTotalTimeMSec;
                            dValue = zoneObj.GetImpactPct(docTotal);
                        }
                        break;
                    case AvailablePartitionTestReportMetricType.ContentZoneSelfImpactPct:
                        zoneObj = znData.GetZoneSelf();
                        if (zoneObj != null)
                        {
                            docTotal = useTrans ? swsTest.DocumentCompleteOrTotalTimeMSecTransaction : swsTest.DocumentCompleteOrTotalTimeMSec;
                            dValue = zoneObj.GetImpactPct(docTotal);
                        }
                        break;
                    case AvailablePartitionTestReportMetricType.ContentZoneThirdPartyImpactPct:
                        zoneObj = znData.GetZoneThirdParty();
                        if (zoneObj != null)
                        {
                            docTotal = useTrans ? swsTest.DocumentCompleteOrTotalTimeMSecTransaction : swsTest.DocumentCompleteOrTotalTimeMSec;
                            dValue = zoneObj.GetImpactPct(docTotal);
                        }
                        break;
                    // Impact time cases return ImpactTimeMSec directly rather than a percentage of
                    // the document time.
                    case AvailablePartitionTestReportMetricType.ContentZoneSelfImpactTime:
                        zoneObj = znData.GetZoneSelf();
                        if (zoneObj != null)
                        {
                            var loadTime = zoneObj.ImpactTimeMSec;
                            dValue = loadTime.HasValue ? loadTime.Value : (double?)null;
                        }
                        break;
                    case AvailablePartitionTestReportMetricType.ContentZoneThirdPartyImpactTime:
                        zoneObj = znData.GetZoneThirdParty();
                        if (zoneObj != null)
                        {
                            var loadTime = zoneObj.ImpactTimeMSec;
                            dValue = loadTime.HasValue ? loadTime.Value : (double?)null;
                        }
                        break;
                    // Any other metric type is passed to the keyed zone's GetMetricValue with the
                    // fresh aggregation helper; a None key or a missing zone gives null.
                    default:
                        if (zoneObj != null)
                            dValue = zoneObj.GetMetricValue(metricType, raTotals);
                        break;
                }
            }

            // Null here means not a single object test, no zone data, or no matching zone.
            return dValue;
        }

        /// <summary>
        /// Gets the triggered alert group items in CSV output.
        /// </summary>
        /// <returns>A string containing the triggered alert group items in CSV output.</returns>
        public string GetCsvOutputTriggeredAlertGroupItems()
        {
            // With no triggered items the result is null rather than a header-only CSV, so callers
            // must check for null.
            if (CountTriggeredAlertGroupItems == 0)
                return null;

            StringBuilder sb = new StringBuilder();

            // Add Header.
            sb.Append(SyntheticNodeTriggeredAlertGroupItemData.GetCsvHeader());

            // Rows follow the dictionary's enumeration order, and no separator is appended between
            // header and rows here, so any line breaks come from GetCsvHeader and GetCsvData.
            foreach (var kvpr in _dictionaryTriggeredAlertGroupItems)
            {
                sb.Append(kvpr.Value.GetCsvData());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the triggered alert group items string.
        /// </summary>
        /// <param name="pageFailureOnly">Indicates whether to get page failure output only.</param>
        /// <returns>A string containing the triggered alert group items.</returns>
        public string GetTriggeredAlertGroupItemsString(bool pageFailureOnly = false)
        {
            // Null when nothing has triggered, which differs from the empty string produced when
            // items exist but none pass the filter.
            if (CountTriggeredAlertGroupItems == 0)
                return null;

            StringBuilder sb = new StringBuilder();
            foreach (var kvpr in _dictionaryTriggeredAlertGroupItems)
            {
                var dataAlertGroupItem = kvpr.Value;
                // With pageFailureOnly set, only items whose AlertTypeId equals the PageFailure
                // type are written; if none match, an empty string is returned.
                if (!pageFailureOnly || dataAlertGroupItem.AlertTypeId == (byte)AvailableAlertType.PageFailure)
                {
                    // CRLF goes before every written item except the first, so there is no
                    // trailing line break; two items A and B give A, CRLF, B.
                    if (0 < sb.Length)
                        sb.Append("\r\n");

                    sb.Append(dataAlertGroupItem.ToString());
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates the monitor raw data.
        /// </summary>
        /// <param name="monitorType">Type of the monitor.</param>
        /// <param name="results">The results.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="isVerifyOnError">Whether this is a verify on error.</param>
        /// <param name="nullifyResultsObject">Whether we should nullify the resultsObject in the raw data.</param>
        /// <returns>A new instance of type SyntheticNodeMonitorRawData.</returns>
        public SyntheticNodeMonitorRawData CreateMonitorRawData(AvailableMonitorType monitorType, Results results, SyntheticNodeSummaryDataSettings settings, bool isVerifyOnError = false, bool nullifyResultsObject = true)
        {
            // Stays null if CreateRawData returns null, in which case no next steps are aggregated
            // and null is returned.
            SyntheticNodeMonitorRawData snmrdLocal = null;

            var snrdLocal = CreateRawData();
            if (snrdLocal != null)
            {
                // Settings are assigned before Update and FinalizeRawData run; null settings skip
                // this step but are still passed on to AggregateNextSteps.
                if (settings != null)
                    snrdLocal.AssignSummaryDataSettings(settings);

                // ResultsObject is set for the duration of Update and FinalizeRawData and cleared
                // afterwards unless nullifyResultsObject is false.
                snrdLocal.ResultsObject = results;
                snrdLocal.Update(this, true);
                snrdLocal.FinalizeRawData();
                if (nullifyResultsObject)
                    snrdLocal.ResultsObject = null;

                // results is dereferenced from here on, so it has to be non-null even though
                // settings may be null.
                snrdLocal.HasVerifyOnError = results.HasResultsDataSecondary;
                snrdLocal.IsAdditionalMonitorType = results.IsAdditionalMonitorType;
                snrdLocal.IsDestinationPing = results.IsDestinationPing;
                // True when this object is not the primary result held by results, compared by
                // reference rather than Equals; it is independent of the isVerifyOnError
                // parameter, which only decides whether results is handed to the monitor raw data
                // below.
                snrdLocal.IsVerifyOnError = !ReferenceEquals(results.PrimaryBaseSyntheticNodeTestResults, this);

                snmrdLocal = new SyntheticNodeMonitorRawData(monitorType,
                                                             this,
                                                             snrdLocal,
                                                             isVerifyOnError ? results : null);

                // Runs last because it receives both the finished raw data and the new monitor raw
                // data.
                AggregateNextSteps(monitorType, this, snrdLocal, snmrdLocal, settings);
            }

            return snmrdLocal;
        }

        /// <summary>
        /// Gets the ping or trace route last hop data.
        /// </summary>
        /// <returns>The ping or trace route last hop data.</returns>
        public PingData GetPingOrTraceRouteLastHopData()
        {
            // Only results implementing IDebugOnErrorTestResultsData carry ping or trace route
            // data; any other result gives null.
            var dodData = this as IDebugOnErrorTestResultsData;
            if (dodData == null)
                return null;

            // Ping data wins; the trace route is used only when ping is null, taking its
            // destination ping first and otherwise GetLastHop(true), so the result can still be
            // null when all of these are missing.
            var d = dodData.Ping;
            if (d == null)
            {
                var tr = dodData.TraceRoute;
                if (tr != null)
                {
                    d = tr.DestinationPing ?? tr.GetLastHop(true);
                }
            }

            return d;
        }

        /// <summary>
        /// Gets a value indicating whether the alert has already been triggered.
        /// </summary>
        /// <param name="alertGroupItemId">The alert group item identifier.</param>
        /// <returns>A value indicating whether the alert has already been triggered.</returns>
        public bool IsAlertAlreadyTriggered(int alertGroupItemId)
        {
            // The null-conditional call yields null while the dictionary has not been created yet,
            // and the comparison with true turns that into false.
            return _dictionaryTriggeredAlertGroupItems?.ContainsKey(alertGroupItemId) == true;
        }

        /// <summary>
        /// Gets a value indicating whether the error is ignorable.
        /// </summary>
        /// <param name="alertGroupItem">The alert group item.</param>
        /// <returns>A value indicating whether the error is ignorable.</returns>
        public bool IsErrorIgnorable(FeederAlertGroupItem alertGroupItem)
        {
            var ignorable = false;
            // An error is ignorable only when the item opts to ignore system errors and this
            // result has an object content system failure; if either is false the result is false.
            if (alertGroupItem.IgnoreSystemErrors)
                ignorable = HasObjectContentSystemFailure;

            return ignorable;
        }

        /// <summary>
        /// Determines if the result produced an page failure alert.
        /// </summary>
        /// <param name="alertGroupItem">The alert group item.</param>
        /// <param name="errorCode">The error code.</param>
        /// <returns>
        /// A value indicating whether the result produced a page failure alert.
        /// </returns>
        public bool HasPageFailure(FeederAlertGroupItem alertGroupItem, out ushort errorCode)
        {
            // The other three ref values filled by CheckAlertPageFailure are discarded; only the
            // error code reaches the caller, starting at 0 before the check runs.
            string emLocal = null;
            byte dcLocal = 0;
            string hmLocal = null;
            errorCode = 0;
            return CheckAlertPageFailure(alertGroupItem, ref errorCode, ref emLocal, ref dcLocal, ref hmLocal);
        }

        /// <summary>
        /// Adds an triggered alert group item data to the dictionary.
        /// </summary>
        /// <param name="alertGroupItemId">The alert group item id.</param>
        /// <param name="alertTypeId">The alert type id.</param>
        /// <param name="alertSubTypeId">The alert subtype id.</param>
        /// <param name="isCritical">A value indicating whether the alert is critical.</param>
        /// <param name="hasTriggerValue">A value indicating whether the alert has a trigger value.</param>
        /// <param name="triggerValue">The trigger value.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="errorKey">The error key.</param>
        /// <param name="errorValue">The error value.</param>
        /// <param name="hostFailureData">The host failure data.</param>
        /// <param name="transactionStepIndex">The transaction step index.</param>
        /// <param name="transactionStepName">The transaction step name.</param>
        /// <param name="errorAddress">The error address.</param>
        /// <param name="listBottleneckData">The bottleneck data.</param>
        public void AddTriggeredAlertGroupItem(int alertGroupItemId,
                                               byte alertTypeId,
                                               ushort alertSubTypeId,
                                               bool isCritical,
                                               bool hasTriggerValue,
                                               float triggerValue,
                                               ushort errorCode,
                                               string errorKey,
                                               string errorValue,
                                               HostFailureData hostFailureData,
                                               byte transactionStepIndex,
                                               string transactionStepName,
                                               IPAddress errorAddress,
                                               List<SyntheticNodeTriggeredAlertBottleneckData> listBottleneckData)
        {
            // Created on first add, which is why IsAlertAlreadyTriggered and the output methods
            // allow a null dictionary.
            if (_dictionaryTriggeredAlertGroupItems == null)
                _dictionaryTriggeredAlertGroupItems = new Dictionary<int, SyntheticNodeTriggeredAlertGroupItemData>();

            // A second trigger for the same id is ignored, so the first recorded data is kept and
            // Add is never reached with a duplicate key.
            if (!IsAlertAlreadyTriggered(alertGroupItemId))
            {
                _dictionaryTriggeredAlertGroupItems.Add(alertGroupItemId, new SyntheticNodeTriggeredAlertGroupItemData(alertGroupItemId,
                                                                                                                       alertTypeId,
                                                                                                                       alertSubTypeId,
                                                                                                                       isCritical,
                                                                                                                       hasTriggerValue,
                                                                                                                       triggerValue,
                                                                                                                       errorCode,
                                                                                                                       errorKey,
                                                                                                                       errorValue,
                                                                                                                       hostFailureData,
                                                                                                                       transactionStepIndex,
                                                                                                                       transactionStepName,
                                                                                                                       errorAddress,
                                                                                                                       listBottleneckData));
            }
        }

        /// <summary>
        /// Checks the alerts for this test.
        /// </summary>
        /// <param name="test">The test settings.</param>
        public void CheckAlerts(SyntheticNodeTest test)
        {
            // The monitor type is derived from the test's bit flags; step index 0 and both allow
            // flags set to true are used, and the degradation outputs are discarded.
            var monitorType = SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(test.MonitorTypeBitFlags, false);
            CheckAlerts(test,
                        monitorType,
                        0,
                        true,
                        true,
                        out _,
                        out _);
        }

        /// <summary>
        /// Checks the alerts for this test and a monitor type.
        /// </summary>
        /// <param name="test">The test settings.</param>
        /// <param name="monitorType">Type of the monitor.</param>
        public void CheckAlerts(SyntheticNodeTest test, AvailableMonitorType monitorType)
        {
            // Same defaults as the single argument overload, but the caller supplies the monitor
            // type.
            CheckAlerts(test,
                        monitorType,
                        0,
                        true,
                        true,
                        out _,
                        out _);
        }

        /// <summary>
        /// Checks the alerts for this test, monitor type and transaction step index.
        /// </summary>
        /// <param name="test">The test settings.</param>
        /// <param name="monitorType">Type of the monitor.</param>
        /// <param name="transactionStepIndex">The transaction step index.</param>
        /// <param name="hasDegradationDns">An out variable indicating whether there has been a degradation with DNS.</param>
        /// <param name="hasDegradationConnectReceiveOrFirstByte">An out variable indicating whether there has been a degradation with
        /// Connect, Receive or FirstByte.</param>
        public void CheckAlerts(SyntheticNodeTest test, AvailableMonitorType monitorType, byte transactionStepIndex, out bool hasDegradationDns, out bool hasDegradationConnectReceiveOrFirstByte)
        {
            // Both allow flags are fixed to true, so content match alerts and new alert creation
            // stay enabled.
            CheckAlerts(test, monitorType, transactionStepIndex, true, true, out hasDegradationDns, out hasDegradationConnectReceiveOrFirstByte);
        }

        /// <summary>
        /// Checks the alerts for this test, monitor type and transaction step index.
        /// </summary>
        /// <param name="test">The test settings.</param>
        /// <param name="monitorType">Type of the monitor.</param>
        /// <param name="transactionStepIndex">The transaction step index.</param>
        /// <param name="allowAlertContentMatch">Whether to allow a content match alert to be created.</param>
        /// <param name="allowAlertCreation">Whether to allow alert creation. If this is turned off, alerts that are already in
        /// the dictionary will continue to be evaluated.</param>
        /// <param name="hasDegradationDns">An out variable indicating whether there has been a degradation with DNS.</param>
        /// <param name="hasDegradationConnectReceiveOrFirstByte">An out variable indicating whether there has been a degradation with
        /// Connect, Receive or FirstByte.</param>
        public void CheckAlerts(SyntheticNodeTest test, AvailableMonitorType monitorType, byte transactionStepIndex, bool allowAlertContentMatch, bool allowAlertCreation, out bool hasDegradationDns, out bool hasDegradationConnectReceiveOrFirstByte)
        {
            // Both outputs start false so they are defined even on the early return for a test
            // with no alert group items.
            hasDegradationDns = false;
            hasDegradationConnectReceiveOrFirstByte = false;

            var lag = test.ListAlertGroupItems;
            // A null item list is treated like an empty one and returns immediately.
            var countAlertGroupItems = (lag != null) ? lag.Count : 0;
            if (countAlertGroupItems == 0)
                return;

            // Both forms of the content are bundled once and shared by the two passes below.
            var cdb = new ContentDataBoth()
            {
                ContentDataObject = ContentData,
                ContentDataBinary = ContentDataBinary
            };

            // Runs the private check twice over the same items, first with the last argument false
            // and then true; the degradation flags are passed by ref, so the second pass starts
            // from whatever the first set.
            CheckAlertsPrivate(test,
                               transactionStepIndex,
                               allowAlertContentMatch,
                               allowAlertCreation,
                               ref hasDegradationDns,
                               ref hasDegradationConnectReceiveOrFirstByte,
                               lag,
                               cdb,
                               false);

            CheckAlertsPrivate(test,
                               transactionStepIndex,
                               allowAlertContentMatch,
                               allowAlertCreation,
                               ref hasDegradationDns,
                               ref hasDegradationConnectReceiveOrFirstByte,
                               lag,
                               cdb,
                               true);
        }

        /// <summary>
        /// Assigns the synthetic node test members.
        /// </summary>
        /// <param name="test">The test.</param>
        /// <param name="isFirstStep">Whether this data is being assigned to the first step result.</param>
        /// <param name="actualRuntime">The actual runtime.</param>
        public void AssignSyntheticNodeTestMembers(SyntheticNodeTest test, bool isFirstStep, DateTime? actualRuntime = null)
        {
            // A null test leaves all four fields unchanged.
            if (test != null)
            {
                // The expected runtime is taken only for the first step, so later steps keep
                // whatever value the field already holds.
                if (isFirstStep)
                    _expectedRuntime = test.ExpectedRuntime;

                // The actual runtime is adjusted by the test before it is stored, and the field is
                // left unchanged when no runtime is given.
                if (actualRuntime.HasValue)
                    _actualRuntime = test.GetAdjustedActualRuntime(actualRuntime.Value);

                // Report window time and location are overwritten on every call that has a test,
                // whatever the step.
                _reportWindowTime = test.ReportWindowTime;
                _syntheticLocationId = test.SyntheticLocationId;
            }
        }
    }
}
