/*
 * Computes the values that alert rules are checked against for one test run, and reports which
 * alert items this run has triggered. Most lookups take a FeederAlertGroupItem: when its
 * MetricTypeId is set, that metric type alone picks the field; otherwise its AlertSubtypeId does.
 * Where a result has both a single-run and a transaction form, the optional forceTransactionValue
 * argument overrides the item's UseTransactionValue flag to choose between them. The getters
 * return null when no case matches or when this run is not the subclass that holds the data. The
 * triggered-item dictionary is read by the CSV, text and lookup methods, and CreateMonitorRawData
 * packages the run into raw data in a fixed order of steps.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// A monitor's raw results of a single run.
    /// </summary>
    public abstract partial class PrimaryBaseSyntheticNodeTestResultsData : BaseVersionedData, IComparable<PrimaryBaseSyntheticNodeTestResultsData>, IDataValidator, IEquatable<PrimaryBaseSyntheticNodeTestResultsData>, IIsSsl, IKey, IRandomize, ITestResultsGlobalVariableData, ITestResultsData, IResultsData, IBinaryReaderWriter, IBinaryReader, IBinaryWriter, IJsonReaderWriterDictionary, IJsonReaderDictionary, IJsonWriterDictionary, IMonitorContent, ICloneable, IVersionValidator, IWifiData
    {
        #region Methods
        #region Public Methods
        #region Abstract/Virtual Methods
        /// <summary>
        /// Decides whether a run's content triggers a content alert item. docSourceOrig is either a
        /// ContentDataBoth, which holds an object form and a binary form, or the content itself.
        /// The result is false for subtypes with no case and for content that is neither a string
        /// nor a byte array. isCritical and errorValue are changed only by the numeric check.
        /// </summary>
        protected virtual bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, Object docSourceOrig, ref bool isCritical, ref string errorValue)
        {
            bool isAlert = false;
            Object obj;

            // The object form is preferred, and the binary form is used only when the object form
            // is null. For example, a null object with a binary array of bytes sends those bytes
            // on as obj.
            if (docSourceOrig is ContentDataBoth)
            {
                ContentDataBoth contentDataBoth = (ContentDataBoth)docSourceOrig;
                obj = ((contentDataBoth.ContentDataObject == null) ? contentDataBoth.ContentDataBinary : contentDataBoth.ContentDataObject);
            }
            else
            {
                obj = docSourceOrig;
            }

            // The stored subtype id is cast to the enum; an id with no case below leaves isAlert
            // false.
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.Content:
                    {
                        if (obj is byte[])
                        {
                            // Bytes are decoded as UTF-8 so binary content goes through the same
                            // text comparison as string content.
                            isAlert = alertGroupItem.IsValueTriggered(Encoding.UTF8.GetString((byte[])obj));
                        }
                        else if (obj is string)
                        {
                            isAlert = alertGroupItem.IsValueTriggered((string)obj);
                        }
                        break;
                    }
                case AvailableAlertSubtype.ContentHashKey:
                    {
                        // For ContentDataBoth both forms are hashed and tested separately, rather
                        // than only the form chosen for obj above.
                        if (docSourceOrig is ContentDataBoth)
                        {
                            ContentDataBoth contentDataBoth = (ContentDataBoth)docSourceOrig;
                            bool isDataBinaryTest;
                            bool isDataObjectTest;

                            // A string and a byte array each have their own hash overload; other
                            // object types fall through to the operator default.
                            if (contentDataBoth.ContentDataObject is string)
                            {
                                isDataObjectTest = alertGroupItem.IsValueTriggered(GetEncryptionStringHashMD5((string)contentDataBoth.ContentDataObject));
                            }
                            else if (contentDataBoth.ContentDataObject is byte[])
                            {
                                isDataObjectTest = alertGroupItem.IsValueTriggered(GetEncryptionStringHashMD5((byte[])contentDataBoth.ContentDataObject));
                            }
                            else
                            {
                                // A missing or unsupported object form counts as a test result
                                // equal to IsOperatorTypeNotEquals: true under a not-equals
                                // operator, false under any other.
                                isDataObjectTest = alertGroupItem.IsOperatorTypeNotEquals;
                            }

                            // A null binary form gets the same default as a missing object form,
                            // so a side that is absent never blocks the combination below on its
                            // own.
                            if (contentDataBoth.ContentDataBinary == null)
                            {
                                isDataBinaryTest = alertGroupItem.IsOperatorTypeNotEquals;
                            }
                            else
                            {
                                isDataBinaryTest = alertGroupItem.IsValueTriggered(GetEncryptionStringHashMD5(contentDataBoth.ContentDataBinary));
                            }

                            // Under not-equals both form tests must be true; under any other
                            // operator one true test is enough. For example, object test true and
                            // binary test false gives an alert for other operators but none for
                            // not-equals.
                            if (alertGroupItem.IsOperatorTypeNotEquals)
                            {
                                isAlert = (isDataObjectTest && isDataBinaryTest);
                            }
                            else
                            {
                                isAlert = (isDataObjectTest || isDataBinaryTest);
                            }
                        }
                        else if (obj is string)
                        {
                            // Without ContentDataBoth, the single content is hashed directly as a
                            // string or as bytes.
                            isAlert = alertGroupItem.IsValueTriggered(GetEncryptionStringHashMD5((string)obj));
                        }
                        else if (obj is byte[])
                        {
                            isAlert = alertGroupItem.IsValueTriggered(GetEncryptionStringHashMD5((byte[])obj));
                        }
                        break;
                    }
                case AvailableAlertSubtype.ContentHashSystem:
                    {
                        // This subtype only stores the DJB2 hash in ContentHashCodeDJB2 as a side
                        // effect; isAlert stays false, so it never reports an alert from here.
                        if (obj is byte[])
                        {
                            byte[] data = (byte[])obj;
                            ContentHashCodeDJB2 = GetEncryptionStringHashDJB2(data);
                        }
                        else if (obj is string)
                        {
                            string docSource = (string)obj;
                            ContentHashCodeDJB2 = GetEncryptionStringHashDJB2(docSource);
                        }
                        break;
                    }
                case AvailableAlertSubtype.ContentNumericHashKey:
                    {
                        if (obj is byte[])
                        {
                            // The numeric check also decodes bytes as UTF-8 and may set isCritical
                            // and errorValue through the ref arguments.
                            isAlert = alertGroupItem.IsValueTriggeredWithNumericCheck(Encoding.UTF8.GetString((byte[])obj), ref isCritical, ref errorValue);
                        }
                        else if (obj is string)
                        {
                            isAlert = alertGroupItem.IsValueTriggeredWithNumericCheck((string)obj, ref isCritical, ref errorValue);
                        }
                        break;
                    }
            }

            return isAlert;
        }
        /// <summary>
        /// In this class the check returns true for any item and does not read it; being virtual,
        /// it can be overridden.
        /// </summary>
        protected virtual bool CheckAlertByteLengthPageFailure(FeederAlertGroupItem alertGroupItem)
        {
            return true;
        }
        /// <summary>
        /// In this class the check returns false for any item; being virtual, it can be overridden.
        /// </summary>
        protected virtual bool CheckAlertHttpHeader(FeederAlertGroupItem alertGroupItem)
        {
            return false;
        }
        /// <summary>
        /// In this class the check returns false and leaves every ref argument as it was passed.
        /// </summary>
        protected virtual bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref UInt16 errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            return false;
        }
        #endregion //Abstract/Virtual Methods
        /// <summary>
        /// Returns the byte count that a size alert is compared against, or null when the subtype
        /// or metric has no case or this run lacks the data. Only the metric-type path depends on
        /// the concrete subclass.
        /// </summary>
        public virtual Int64? GetAlertByteLength(FeederAlertGroupItem alertGroupItem, Nullable<bool> forceTransactionValue = null)
        {
            Nullable<Int64> value = null;
            // A non-null forceTransactionValue wins over the item. For example, passing false
            // reads the single-run field even when UseTransactionValue is true.
            bool isTransactionValue = ((forceTransactionValue == null) ? alertGroupItem.UseTransactionValue : (bool)forceTransactionValue);

            // With no metric type, only the three page byte-length subtypes give a value; other
            // subtypes return null.
            if (alertGroupItem.MetricTypeId == null)
            {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.ByteLengthPage:
                        {
                            value = ((isTransactionValue) ? ByteLengthPageTransaction : ByteLengthPage);
                            break;
                        }
                    case AvailableAlertSubtype.ByteLengthPageResponseContent:
                        {
                            value = ((isTransactionValue) ? ByteLengthPageResponseContentTransaction : ByteLengthPageResponseContent);
                            break;
                        }
                    case AvailableAlertSubtype.ByteLengthTotalPage:
                        {
                            value = ((isTransactionValue) ? ByteLengthTotalPageTransaction : ByteLengthTotalPage);
                            break;
                        }
                }
            }
            else
            {
                // With a metric type set, AlertSubtypeId is ignored entirely.
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId)
                {
                    case AvailablePartitionTestReportMetricType.DownloadSize:
                        {
                            // DownloadSize gives a value only for WebSocket runs; every other run
                            // type gets null here.
                            if (this is SyntheticNodeWebSocketTestResultsData)
                            {
                                value = ((isTransactionValue) ? ByteLengthPageTransaction : ByteLengthPage);
                            }

                            break;
                        }
                    case AvailablePartitionTestReportMetricType.DownloadSizeSent:
                        {
                            if (this is SyntheticNodeWebSocketTestResultsData)
                            {
                                Nullable<Int32> valueX = ((isTransactionValue) ? ByteLengthSendTransaction : ByteLengthSend);
                                // The sent count is an Int32?, widened to Int64? with null kept as
                                // null.
                                Nullable<Int64> valueEx = ((valueX == null) ? null : (Nullable<Int64>)valueX);
                                value = valueEx;
                            }

                            break;
                        }
                    case AvailablePartitionTestReportMetricType.DownloadSizeWithBinary:
                        {
                            // Unlike DownloadSize, this metric reads the page byte length for
                            // every run type.
                            value = ((isTransactionValue) ? ByteLengthPageTransaction : ByteLengthPage);
                            break;
                        }
                    case AvailablePartitionTestReportMetricType.DownloadSizeResponseResources:
                        {
                            value = ((isTransactionValue) ? ByteLengthPageResponseContentTransaction : ByteLengthPageResponseContent);
                            break;
                        }
                    case AvailablePartitionTestReportMetricType.DownloadSizeTotal:
                    // Both total metrics read the same total field; nothing is subtracted here for
                    // the third-party variant.
                    case AvailablePartitionTestReportMetricType.DownloadSizeTotalMinusThirdParty:
                        {
                            value = ((isTransactionValue) ? ByteLengthTotalPageTransaction : ByteLengthTotalPage);
                            break;
                        }
                    case AvailablePartitionTestReportMetricType.ZoneCountResponseBytesSelf:
                        {
                            // Only single-object runs carry a content zone dictionary; other runs
                            // get null.
                            SyntheticNodeSingleObjectTestResultsData item = (this as SyntheticNodeSingleObjectTestResultsData);

                            if (item != null)
                            {
                                // A missing dictionary, or a missing entry in it, leaves the value
                                // null.
                                SyntheticNodeContentZoneDictionary dictionary = ((isTransactionValue) ? item.ContentZoneDictionaryTransaction : item.ContentZoneDictionary);

                                if (dictionary != null)
                                {
                                    // The entry is looked up by the fixed key -2.
                                    SyntheticNodeContentZoneData dataZone = dictionary[-2];

                                    if (dataZone != null)
                                    {
                                        value = dataZone.CountResponseBytes;
                                    }
                                }
                            }

                            break;
                        }
                    default:
                        {
                            // Every metric not matched above, including the per-resource-type
                            // sizes, is read from an emulated run's request statistics; any other
                            // run type gets null.
                            SyntheticNodeEmulatedTestResultsData item = (this as SyntheticNodeEmulatedTestResultsData);

                            if (item != null)
                            {
                                // ConvertToTestWaterfall runs before either statistics property is
                                // read, and it runs on every call that reaches this branch, even
                                // for metrics with no inner case.
                                item.ConvertToTestWaterfall();
                                HttpRequestStatsData stats = ((isTransactionValue) ? item.RequestStatsDataTransaction : item.RequestStatsData);

                                if (stats != null)
                                {
                                    // The same metric type is switched on again to pick one
                                    // resource-type counter; a metric with no inner case, or a
                                    // null counter, leaves the value null.
                                    switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId)
                                    {
                                        case AvailablePartitionTestReportMetricType.DownloadSizeResourcesCss:
                                            {
                                                if (stats.CountBytesCss != null)
                                                {
                                                    value = stats.CountBytesCss.Value;
                                                }
                                                break;
                                            }
                                        case AvailablePartitionTestReportMetricType.DownloadSizeResourcesFlash:
                                            {
                                                if (stats.CountBytesFlash != null)
                                                {
                                                    value = stats.CountBytesFlash.Value;
                                                }
                                                break;
                                            }
                                        case AvailablePartitionTestReportMetricType.DownloadSizeResourcesFonts:
                                            {
                                                if (stats.CountBytesFont != null)
                                                {
                                                    value = stats.CountBytesFont.Value;
                                                }
                                                break;
                                            }
                                        case AvailablePartitionTestReportMetricType.DownloadSizeResourcesHTML:
                                            {
                                                if (stats.CountBytesHtml != null)
                                                {
                                                    value = stats.CountBytesHtml.Value;
                                                }
                                                break;
                                            }
                                        case AvailablePartitionTestReportMetricType.DownloadSizeResourcesImages:
                                            {
                                                if (stats.CountBytesImage != null)
                                                {
                                                    value = stats.CountBytesImage.Value;
                                                }
                                                break;
                                            }
                                        case AvailablePartitionTestReportMetricType.DownloadSizeResourcesMedia:
                                            {
                                                if (stats.CountBytesMedia != null)
                                                {
                                                    value = stats.CountBytesMedia.Value;
                                                }
                                                break;
                                            }
                                        case AvailablePartitionTestReportMetricType.DownloadSizeResourcesOther:
                                            {
                                                if (stats.CountBytesOther != null)
                                                {
                                                    value = stats.CountBytesOther.Value;
                                                }
                                                break;
                                            }
                                        case AvailablePartitionTestReportMetricType.DownloadSizeResourcesScript:
                                            {
                                                if (stats.CountBytesScript != null)
                                                {
                                                    value = stats.CountBytesScript.Value;
                                                }
                                                break;
                                            }
                                        case AvailablePartitionTestReportMetricType.DownloadSizeResourcesXHR:
                                            {
                                                if (stats.CountBytesXml != null)
                                                {
                                                    value = stats.CountBytesXml.Value;
                                                }
                                                break;
                                            }
                                    }
                                }
                            }
                            break;
                        }
                }
            }

            return value;
        }
        /// <summary>
        /// Returns the connection, host, item, redirect or request-type count an alert compares
        /// against. It needs this run to be a BaseSyntheticNodeTestResultsData with HasLoaded true;
        /// otherwise, or when no case matches, it returns null.
        /// </summary>
        public Int32? GetAlertRequestsValue(FeederAlertGroupItem alertGroupItem, Nullable<bool> forceTransactionValue = null)
        {
            Nullable<Int32> value = null;
            BaseSyntheticNodeTestResultsData item = (this as BaseSyntheticNodeTestResultsData);

            if ((item != null) && (item.HasLoaded))
            {
                AvailableAlertSubtype alertSubtype;
                // The transaction choice is resolved only after the loaded check, and follows the
                // same override rule as the byte-length lookup.
                bool isTransactionValue = ((forceTransactionValue == null) ? alertGroupItem.UseTransactionValue : (bool)forceTransactionValue);

                if (alertGroupItem.MetricTypeId == null)
                {
                    // The cast subtype is kept in a local because the request-type cases pass it
                    // on.
                    alertSubtype = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;

                    switch (alertSubtype)
                    {
                        case AvailableAlertSubtype.CountConnections:
                            {
                                value = ((isTransactionValue) ? item.CountConnectionsTransaction : item.CountConnections);
                                break;
                            }
                        case AvailableAlertSubtype.CountHosts:
                            {
                                value = ((isTransactionValue) ? item.CountHostsTransaction : item.CountHosts);
                                break;
                            }
                        case AvailableAlertSubtype.CountItems:
                            {
                                value = ((isTransactionValue) ? item.CountItemsTransaction : item.CountItems);
                                break;
                            }
                        case AvailableAlertSubtype.CountRedirects:
                            {
                                value = ((isTransactionValue) ? item.CountRedirectsTransaction : item.CountRedirects);
                                break;
                            }
                        case AvailableAlertSubtype.CountRequestsCss:
                        case AvailableAlertSubtype.CountRequestsFlash:
                        case AvailableAlertSubtype.CountRequestsHtml:
                        case AvailableAlertSubtype.CountRequestsImages:
                        case AvailableAlertSubtype.CountRequestsMedia:
                        case AvailableAlertSubtype.CountRequestsOther:
                        case AvailableAlertSubtype.CountRequestsScript:
                        case AvailableAlertSubtype.CountRequestsXHR:
                            {
                                // All eight request-type subtypes share one call, and the subtype
                                // value itself tells CountRequestTypes which type to count.
                                value = ((isTransactionValue) ? item.CountRequestTypesTransaction(alertSubtype) : item.CountRequestTypes(alertSubtype));
                                break;
                            }
                    }
                }
                else
                {
                    AvailablePartitionTestReportMetricType metricType = (AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId;

                    switch (metricType)
                    {
                        case AvailablePartitionTestReportMetricType.CountConnections:
                            {
                                value = ((isTransactionValue) ? item.CountConnectionsTransaction : item.CountConnections);
                                break;
                            }
                        case AvailablePartitionTestReportMetricType.CountHosts:
                            {
                                value = ((isTransactionValue) ? item.CountHostsTransaction : item.CountHosts);
                                break;
                            }
                        // Item errors and cached items can be reached only through a metric type;
                        // the subtype path has no case for them.
                        case AvailablePartitionTestReportMetricType.CountItemErrors:
                            {
                                value = ((isTransactionValue) ? item.CountItemErrorsTransaction : item.CountItemErrors);
                                break;
                            }
                        case AvailablePartitionTestReportMetricType.CountItems:
                            {
                                value = ((isTransactionValue) ? item.CountItemsTransaction : item.CountItems);
                                break;
                            }
                        case AvailablePartitionTestReportMetricType.CountItemsCached:
                            {
                                value = ((isTransactionValue) ? item.CountItemsCachedTransaction : item.CountItemsCached);
                                break;
                            }
                        case AvailablePartitionTestReportMetricType.CountItemsDownloaded:
                            {
                                // Downloaded items are total items minus cached items. For
                                // example, 40 items with 15 cached gives 25.
                                value = ((isTransactionValue) ? (item.CountItemsTransaction - item.CountItemsCachedTransaction) : (item.CountItems - item.CountItemsCached));
                                break;
                            }
                        case AvailablePartitionTestReportMetricType.CountRedirects:
                            {
                                value = ((isTransactionValue) ? item.CountRedirectsTransaction : item.CountRedirects);
                                break;
                            }
                        case AvailablePartitionTestReportMetricType.CountRequestsCss:
                        case AvailablePartitionTestReportMetricType.CountRequestsFlash:
                        case AvailablePartitionTestReportMetricType.CountRequestsHtml:
                        case AvailablePartitionTestReportMetricType.CountRequestsImages:
                        case AvailablePartitionTestReportMetricType.CountRequestsMedia:
                        case AvailablePartitionTestReportMetricType.CountRequestsOther:
                        case AvailablePartitionTestReportMetricType.CountRequestsScripts:
                        case AvailablePartitionTestReportMetricType.CountRequestsXHR:
                            {
                                // The metric type is passed through the same way, using the
                                // metric-type overloads of the counting methods.
                                value = ((isTransactionValue) ? item.CountRequestTypesTransaction(metricType) : item.CountRequestTypes(metricType));
                                break;
                            }
                    }
                }
            }

            return value;
        }
        /// <summary>
        /// Returns a content zone metric for single-object runs from the transaction or single-run
        /// zone dictionary; any other run, a null dictionary or an unmatched case gives null.
        /// </summary>
        public double? GetAlertContentZoneValue(FeederAlertGroupItem alertGroupItem, Nullable<bool> forceTransactionValue = null)
        {
            Nullable<double> value = null;
            SyntheticNodeSingleObjectTestResultsData item = (this as SyntheticNodeSingleObjectTestResultsData);

            if (item != null)
            {
                bool isTransactionValue = ((forceTransactionValue == null) ? alertGroupItem.UseTransactionValue : (bool)forceTransactionValue);
                // The transaction flag also selects which document-complete time the percentage
                // cases use further down.
                SyntheticNodeContentZoneDictionary dictionary = ((isTransactionValue) ? item.ContentZoneDictionaryTransaction : item.ContentZoneDictionary);

                if (dictionary != null)
                {
                    Int32 associatedObjectId = alertGroupItem.AssociatedObjectId;
                    // An AssociatedObjectId of 0 skips the lookup, leaving dataZone null. Cases
                    // that use the associated zone then return null, while the self and
                    // third-party cases fetch their own zone.
                    SyntheticNodeContentZoneData dataZone = ((associatedObjectId == 0) ? null : dictionary[associatedObjectId]);
                    // A fresh helper is made on every call, but it is used only by GetMetricValue
                    // in the default metric branch.
                    ReportAggregationHelperData reportDataAggregationHelper = new ReportAggregationHelperData();

                    if (alertGroupItem.MetricTypeId == null)
                    {
                        switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                        {
                            case AvailableAlertSubtype.ZoneBlockTime:
                                {
                                    if (dataZone != null)
                                    {
                                        // The zone's impact time is read as stored; ZoneBlockTime
                                        // has no transaction-specific variant.
                                        value = dataZone.ImpactTimeMSec;
                                    }
                                    break;
                                }
                            case AvailableAlertSubtype.ZoneBlockTimePct:
                                {
                                    if (dataZone != null)
                                    {
                                        // The percentage is computed by the zone from the run's
                                        // document-complete-or-total time in the chosen mode.
                                        Int32 timeMSec = ((isTransactionValue) ? item.DocumentCompleteOrTotalTimeMSecTransaction : item.DocumentCompleteOrTotalTimeMSec);
                                        value = dataZone.GetImpactPct(timeMSec);
                                    }
                                    break;
                                }
                            case AvailableAlertSubtype.ZoneBlockingTimePct:
                                {
                                    // The associated zone is replaced by the self zone, so
                                    // AssociatedObjectId does not matter for this subtype.
                                    dataZone = dictionary.GetZoneSelf();

                                    if (dataZone != null)
                                    {
                                        Int32 timeMSec = ((isTransactionValue) ? item.DocumentCompleteOrTotalTimeMSecTransaction : item.DocumentCompleteOrTotalTimeMSec);
                                        value = dataZone.GetImpactPct(timeMSec);
                                    }
                                    break;
                                }
                            case AvailableAlertSubtype.ZoneBlockingTimePctThirdParty:
                                {
                                    // The third-party zone replaces the associated one in the same
                                    // way.
                                    dataZone = dictionary.GetZoneThirdParty();

                                    if (dataZone != null)
                                    {
                                        Int32 timeMSec = ((isTransactionValue) ? item.DocumentCompleteOrTotalTimeMSecTransaction : item.DocumentCompleteOrTotalTimeMSec);
                                        value = dataZone.GetImpactPct(timeMSec);
                                    }
                                    break;
                                }
                            case AvailableAlertSubtype.ZoneCountRequestFailures:
                                {
                                    if (dataZone != null)
                                    {
                                        value = dataZone.CountRequestFailures;
                                    }
                                    break;
                                }
                            case AvailableAlertSubtype.ZoneCountRequests:
                                {
                                    if (dataZone != null)
                                    {
                                        value = dataZone.CountRequests;
                                    }
                                    break;
                                }
                            case AvailableAlertSubtype.ZoneCountResponseBytes:
                                {
                                    if (dataZone != null)
                                    {
                                        value = dataZone.CountResponseBytes;
                                    }
                                    break;
                                }
                            case AvailableAlertSubtype.ZoneCountResponseBytesSelf:
                                {
                                    // Reads the self zone's response bytes whatever the associated
                                    // object id is.
                                    dataZone = dictionary.GetZoneSelf();

                                    if (dataZone != null)
                                    {
                                        value = dataZone.CountResponseBytes;
                                    }
                                    break;
                                }
                            case AvailableAlertSubtype.ZoneTimeFirst:
                                {
                                    if (dataZone != null)
                                    {
                                        value = dataZone.StartToEndTimeMSec;
                                    }
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // Metric types with their own cases use the self or third-party zone; the
                        // remaining cases and the default use the associated zone.
                        switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId)
                        {
                            case AvailablePartitionTestReportMetricType.ZoneCountResponseBytesSelf:
                                {
                                    dataZone = dictionary.GetZoneSelf();

                                    if (dataZone != null)
                                    {
                                        value = dataZone.CountResponseBytes;
                                    }
                                    break;
                                }
                            case AvailablePartitionTestReportMetricType.ZonePercentImpact:
                                {
                                    if (dataZone != null)
                                    {
                                        // Same percentage calculation as ZoneBlockTimePct, reached
                                        // through the metric type.
                                        Int32 timeMSec = ((isTransactionValue) ? item.DocumentCompleteOrTotalTimeMSecTransaction : item.DocumentCompleteOrTotalTimeMSec);
                                        value = dataZone.GetImpactPct(timeMSec);
                                    }
                                    break;
                                }
                            case AvailablePartitionTestReportMetricType.ZonePercentImpactSelf:
                                {
                                    dataZone = dictionary.GetZoneSelf();

                                    if (dataZone != null)
                                    {
                                        Int32 timeMSec = ((isTransactionValue) ? item.DocumentCompleteOrTotalTimeMSecTransaction : item.DocumentCompleteOrTotalTimeMSec);
                                        value = dataZone.GetImpactPct(timeMSec);
                                    }
                                    break;
                                }
                            case AvailablePartitionTestReportMetricType.ZonePercentImpactThirdParty:
                                {
                                    dataZone = dictionary.GetZoneThirdParty();

                                    if (dataZone != null)
                                    {
                                        Int32 timeMSec = ((isTransactionValue) ? item.DocumentCompleteOrTotalTimeMSecTransaction : item.DocumentCompleteOrTotalTimeMSec);
                                        value = dataZone.GetImpactPct(timeMSec);
                                    }
                                    break;
                                }
                            case AvailablePartitionTestReportMetricType.ZoneTimeImpactSelf:
                                {
                                    dataZone = dictionary.GetZoneSelf();

                                    if (dataZone != null)
                                    {
                                        value = dataZone.ImpactTimeMSec;
                                    }
                                    break;
                                }
                            case AvailablePartitionTestReportMetricType.ZoneTimeImpactThirdParty:
                                {
                                    dataZone = dictionary.GetZoneThirdParty();

                                    if (dataZone != null)
                                    {
                                        value = dataZone.ImpactTimeMSec;
                                    }
                                    break;
                                }
                            // Any other metric type is handed to the associated zone's
                            // GetMetricValue together with the new helper.
                            default:
                                {
                                    AvailablePartitionTestReportMetricType metricType = (AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId;

                                    if (dataZone != null)
                                    {
                                        value = dataZone.GetMetricValue(metricType, reportDataAggregationHelper);
                                    }

                                    break;
                                }
                        }
                    }
                }

            }

            return value;
        }
        /// <summary>
        /// Builds CSV text for the triggered alert items: null when none are triggered, otherwise
        /// the header and then each item's CSV data in the dictionary's enumeration order. No
        /// separator is added between the parts here.
        /// </summary>
        public string GetCsvOutputTriggeredAlertGroupItems()
        {
            string output = null;

            // The count is checked before the dictionary is enumerated, so an empty set gives null
            // rather than a header alone.
            if (CountTriggeredAlertGroupItems > 0)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(SyntheticNodeTriggeredAlertGroupItemData.GetCsvHeader());

                foreach (KeyValuePair<int, SyntheticNodeTriggeredAlertGroupItemData> kvp in _dictionaryTriggeredAlertGroupItems)
                {
                    sb.Append(kvp.Value.GetCsvData());
                }

                output = sb.ToString();
            }

            return output;
        }
        /// <summary>
        /// Joins the triggered alert items' text with CRLF. When pageFailureOnly is true, only
        /// items whose AlertTypeId equals the PageFailure subtype are written. The result is null
        /// when none are triggered, and it can be empty when the filter excludes every item.
        /// </summary>
        public string GetTriggeredAlertGroupItemsString(bool pageFailureOnly = false)
        {
            string output = null;

            if (CountTriggeredAlertGroupItems > 0)
            {
                StringBuilder sb = new StringBuilder();

                foreach (KeyValuePair<int, SyntheticNodeTriggeredAlertGroupItemData> kvp in _dictionaryTriggeredAlertGroupItems)
                {
                    // The separator is added only once something has been written, so the text
                    // never starts with a line break.
                    if (sb.Length > 0)
                    {
                        sb.Append("\r\n");
                    }

                    SyntheticNodeTriggeredAlertGroupItemData data = kvp.Value;
                    // AlertTypeId is compared with the integer value of the PageFailure subtype.
                    if (pageFailureOnly == false || data.AlertTypeId == (int)AvailableAlertSubtype.PageFailure)
                    {
                        // The item is appended through its string form.
                        sb.Append(data);
                    }
                }

                output = sb.ToString();
            }

            return output;
        }
        /// <summary>
        /// Builds the monitor-level raw data for this run. CreateRawData supplies the subclass's
        /// raw data object, and a null from it makes the method return null. Results must not be
        /// null, since it is dereferenced without a check.
        /// </summary>
        public SyntheticNodeMonitorRawData CreateMonitorRawData(AvailableMonitorType monitorType, Results results, SyntheticNodeSummaryDataSettings settings, bool isVerifyOnError = false, bool nullifyResultsObject = true)
        {
            SyntheticNodeMonitorRawData monitorRawData = null;
            BaseSyntheticNodeRawData rawData = CreateRawData();

            if (rawData != null)
            {
                // Settings are applied before Update, so a null settings argument simply leaves
                // the raw data's own summary settings in place.
                if (settings != null)
                {
                    rawData.AssignSummaryDataSettings(settings);
                }

                // Results are attached before Update and FinalizeRawData run and, by default,
                // detached right after them.
                rawData.ResultsObject = results;
                rawData.Update(this, true);
                rawData.FinalizeRawData();

                if (nullifyResultsObject)
                {
                    rawData.ResultsObject = null;
                }

                // These flags are copied after finalizing, so they keep these values whether or
                // not the results object was cleared.
                rawData.HasVerifyOnError = results.HasResultsDataSecondary;
                rawData.IsAdditionalMonitorType = results.IsAdditionalMonitorType;
                rawData.IsDestinationPing = results.IsDestinationPing;
                // This compares references: the raw data is marked as verify-on-error whenever
                // this run is not the results' primary test results object.
                rawData.IsVerifyOnError = (results.PrimaryBaseSyntheticNodeTestResults != this);

                // The results object goes into the wrapper only when isVerifyOnError is true;
                // AggregateNextSteps then runs with the finished raw data and wrapper.
                monitorRawData = new SyntheticNodeMonitorRawData(monitorType, this, rawData, ((isVerifyOnError) ? results : null));
                AggregateNextSteps(monitorType, this, rawData, monitorRawData, settings);
            }

            return monitorRawData;
        }
        /// <summary>
        /// Returns the run's ping data, or, when there is none, the last hop of its trace route.
        /// Runs that do not implement IDebugOnErrorTestResultsData, or that have neither, return
        /// null.
        /// </summary>
        public PingData GetPingOrTraceRouteLastHopData()
        {
            IDebugOnErrorTestResultsData item = (this as IDebugOnErrorTestResultsData);

            if (item == null)
            {
                return null;
            }
            else
            {
                // Ping is preferred; the trace route is read only when Ping is null.
                PingData pingData = item.Ping;

                if (pingData == null)
                {
                    TraceRouteData traceRouteData = item.TraceRoute;

                    if (traceRouteData != null)
                    {
                        pingData = traceRouteData.GetLastHop(true);
                    }
                }

                return pingData;
            }
        }
        /// <summary>
        /// Checks by alert group item id, and returns false rather than failing when no triggered
        /// items have been recorded.
        /// </summary>
        public bool IsAlertAlreadyTriggered(int alertGroupItemId)
        {
            return ((_dictionaryTriggeredAlertGroupItems == null) ? false : _dictionaryTriggeredAlertGroupItems.ContainsKey(alertGroupItemId));
        }
        /// <summary>
        /// Returns HasObjectContentSystemFailure when the item asks to ignore system errors, and
        /// false otherwise.
        /// </summary>
        public bool IsErrorIgnorable(FeederAlertGroupItem alertGroupItem)
        {
            bool isIgnoringError = false;

            if (alertGroupItem.IgnoreSystemErrors)
            {
                isIgnoringError = HasObjectContentSystemFailure;
            }

            return isIgnoringError;
        }
        #endregion
        #endregion
    }
}
