#region using

using System;
using System.Collections.Generic;
using System.Text;

using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
#if !NetFramework && !NET35 && !NET40 && !NET45
using MivoRia.Common.Server.CPRecord;
#else
using MivoRia.Common.Controller.CPRecord;
#endif
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.MonitorHistory;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.CaptureServer;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects.ExternalLocations;
using MivoRia.Hawk.Common.Interfaces.Feedback;
using MivoRia.Hawk.Common.Interfaces.MonitorHistory;
using MivoRia.Hawk.Common.Utility;

#endregion // End of using

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
    {
    /// <summary>
    /// Primary test result class
    /// </summary>
    public abstract partial class PrimaryBaseSyntheticNodeTestResultsData : BaseVersionedData, IComparable<PrimaryBaseSyntheticNodeTestResultsData>,  IRandomize, IDataValidator, IEquatable<PrimaryBaseSyntheticNodeTestResultsData>, IIsSsl, IKey, ITestResultsGlobalVariableData, IJsonReaderWriterDictionary, IWifiData
        {

        #region PrimaryBaseSyntheticNodeTestResultsData Methods

        #region Get alert values

        /// <summary>
        /// Returns the alert byte length for the given alert group item, may return null when the alert cannot be computed (e.g. in error case)
        /// </summary>
        public virtual Int64? GetAlertByteLength(FeederAlertGroupItem alertGroupItem, Boolean? forceTransactionValue)
            {
            Int64? value = null;
            Boolean useTransactionValue = forceTransactionValue ?? alertGroupItem.UseTransactionValue;
            if (null == alertGroupItem.MetricTypeId)
                {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                    {
                    case AvailableAlertSubtype.BytedownloadedPage:
                        value = useTransactionValue ? (ByteLengthPageTransaction) : (ByteLengthPage);
                        break;
                    case AvailableAlertSubtype.BytedownloadedPageResponsecontent:
                        value = useTransactionValue ? (ByteLengthPageResponseContentTransaction) : (ByteLengthPageResponseContent);
                        break;
                    case AvailableAlertSubtype.BytedownloadedTotal:
                        value = useTransactionValue ? (ByteLengthTotalPageTransaction) : (ByteLengthTotalPage);
                        break;
                    default:
                        break;
                    }
                }
            else
                {
                AvailablePartitionTestReportMetricType metricType = (AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value;
                switch (metricType)
                    {
                    case AvailablePartitionTestReportMetricType.BytesdownloadedPage:
                        SyntheticNodeWebSocketTestResultsData pageResults = this as SyntheticNodeWebSocketTestResultsData;
                        if (null != pageResults)
                            {
                            value = useTransactionValue ? (ByteLengthPageTransaction) : (ByteLengthPage);
                            }
                        break;
                    case AvailablePartitionTestReportMetricType.BytesdownloadedSend:
                        SyntheticNodeWebSocketTestResultsData sendResults = this as SyntheticNodeWebSocketTestResultsData;
                        if (null != sendResults)
                            {
                            Int32? sendValue = useTransactionValue ? (ByteLengthSendTransaction) : (ByteLengthSend);
                            value = (null == sendValue) ? ((Int64?)null) : ((Int64)sendValue.Value);
                            }
                        break;
                    case AvailablePartitionTestReportMetricType.BytesdownloadedFinal:
                        value = useTransactionValue ? (ByteLengthPageTransaction) : (ByteLengthPage);
                        break;
                    case AvailablePartitionTestReportMetricType.BytesdownloadedFinalResponsecontent:
                        value = useTransactionValue ? (ByteLengthPageResponseContentTransaction) : (ByteLengthPageResponseContent);
                        break;
                    case AvailablePartitionTestReportMetricType.BytesdownloadedTotal:
                    case AvailablePartitionTestReportMetricType.BytesdownloadedWebpageperformancescoreTotal:
                        value = useTransactionValue ? (ByteLengthTotalPageTransaction) : (ByteLengthTotalPage);
                        break;
                    case AvailablePartitionTestReportMetricType.ContentzoneSelfResponsebytesCount:
                        SyntheticNodeSingleObjectTestResultsData pageDataSingleObject = this as SyntheticNodeSingleObjectTestResultsData;
                        if (null != pageDataSingleObject)
                            {
                            SyntheticNodeContentZoneDictionary contentZoneDictionary = useTransactionValue ? (pageDataSingleObject.ContentZoneDictionaryTransaction) : (pageDataSingleObject.ContentZoneDictionary);
                            if (null != contentZoneDictionary)
                                {
                                SyntheticNodeContentZoneData zone = contentZoneDictionary[SyntheticNodeContentZoneData.SyntheticNodeContentZoneId_Self];
                                if (null != zone)
                                    {
                                    value = (Int64)zone.CountResponseBytes;
                                    }
                                }
                            }
                        break;

                    default:
                        SyntheticNodeEmulatedTestResultsData pageDataEmualted = this as SyntheticNodeEmulatedTestResultsData;
                        if (null != pageDataEmualted)
                            {
                            pageDataEmualted.ConvertToTestWaterfall(); // We want to split transaction ages so that the repeated values for the same request are gone
                            HttpRequestStatsData httpRequest = useTransactionValue ? (pageDataEmualted.RequestStatsDataTransaction) : (pageDataEmualted.RequestStatsData);
                            if (null != httpRequest)
                                {
                                switch (metricType)
                                    {
                                    case AvailablePartitionTestReportMetricType.BytedownloadedCss:
                                        if (null != httpRequest.CountBytesCss)
                                            {
                                            value = (Int64)httpRequest.CountBytesCss.Value;
                                            }
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytedownloadedFlash:
                                        if (null != httpRequest.CountBytesFlash)
                                            {
                                            value = (Int64)httpRequest.CountBytesFlash.Value;
                                            }
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytedownloadedFont:
                                        if (null != httpRequest.CountBytesFont)
                                            {
                                            value = (Int64)httpRequest.CountBytesFont.Value;
                                            }
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytedownloadedHtml:
                                        if (null != httpRequest.CountBytesHtml)
                                            {
                                            value = (Int64)httpRequest.CountBytesHtml.Value;
                                            }
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytedownloadedImage:
                                        if (null != httpRequest.CountBytesImage)
                                            {
                                            value = (Int64)httpRequest.CountBytesImage.Value;
                                            }
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytedownloadedMedia:
                                        if (null != httpRequest.CountBytesMedia)
                                            {
                                            value = (Int64)httpRequest.CountBytesMedia.Value;
                                            }
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytedownloadedOther:
                                        if (null != httpRequest.CountBytesOther)
                                            {
                                            value = (Int64)httpRequest.CountBytesOther.Value;
                                            }
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytedownloadedScript:
                                        if (null != httpRequest.CountBytesScript)
                                            {
                                            value = (Int64)httpRequest.CountBytesScript.Value;
                                            }
                                        break;
                                    case AvailablePartitionTestReportMetricType.BytedownloadedXml:
                                        if (null != httpRequest.CountBytesXml)
                                            {
                                            value = (Int64)httpRequest.CountBytesXml.Value;
                                            }
                                        break;
                                    default:
                                        break;
                                    }
                                }
                            }
                        break;
                    }
                }
            return value;
            }

        /// <summary>
        /// Returns the alert request value, may return null if no value computed (e.g. in case of error)
        /// </summary>
        public Int32? GetAlertRequestsValue(FeederAlertGroupItem alertGroupItem, Boolean? forceTransactionValue)
            {
            Int32? retVal = null;
            BaseSyntheticNodeTestResultsData baseTestResultsData = this as BaseSyntheticNodeTestResultsData;
            if (null == baseTestResultsData || !(baseTestResultsData.HasLoaded))
                {
                return retVal; // common check for alert with request subtype
                }
            Boolean useTransactionValue = forceTransactionValue ?? alertGroupItem.UseTransactionValue;
            if (null == alertGroupItem.MetricTypeId)
                {
                AvailableAlertSubtype alertSubType = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
                switch (alertSubType)
                    {
                    case AvailableAlertSubtype.RequestsConnect:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountConnectionsTransaction) : (baseTestResultsData.CountConnections));
                        break;
                    case AvailableAlertSubtype.RequestsHosts:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountHostsTransaction) : (baseTestResultsData.CountHosts));
                        break;
                    case AvailableAlertSubtype.RequestsTotal:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountItemsTransaction) : (baseTestResultsData.CountItems));
                        break;
                    case AvailableAlertSubtype.RequestsRedirect:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountRedirectsTransaction) : (baseTestResultsData.CountRedirects));
                        break;
                    case AvailableAlertSubtype.RequestsCss:
                    case AvailableAlertSubtype.RequestsFlash:
                    case AvailableAlertSubtype.RequestsFont:
                    case AvailableAlertSubtype.RequestsHtml:
                    case AvailableAlertSubtype.RequestsImage:
                    case AvailableAlertSubtype.RequestsJavascript:
                    case AvailableAlertSubtype.RequestsMedia:
                    case AvailableAlertSubtype.RequestsOther:
                    case AvailableAlertSubtype.RequestsXml:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountRequestTypesTransaction(alertSubType)) : (baseTestResultsData.CountRequestTypes(alertSubType)));
                        break;
                    default:
                        break;
                    }
                }
            else
                {
                AvailablePartitionTestReportMetricType metricType = (AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value;
                switch (metricType)
                    {
                    case AvailablePartitionTestReportMetricType.RequestsConnect:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountConnectionsTransaction) : (baseTestResultsData.CountConnections));
                        break;
                    case AvailablePartitionTestReportMetricType.RequestsHosts:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountHostsTransaction) : (baseTestResultsData.CountHosts));
                        break;
                    case AvailablePartitionTestReportMetricType.RequestsErrors:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountItemErrorsTransaction) : (baseTestResultsData.CountItemErrors));
                        break;
                    case AvailablePartitionTestReportMetricType.RequestsTotal:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountItemsTransaction) : (baseTestResultsData.CountItems));
                        break;
                    case AvailablePartitionTestReportMetricType.RequestsCachedTotal:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountItemsCachedTransaction) : (baseTestResultsData.CountItemsCached));
                        break;
                    case AvailablePartitionTestReportMetricType.RequestsNotcached:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountItemsTransaction - baseTestResultsData.CountItemsCachedTransaction) : (baseTestResultsData.CountItems - baseTestResultsData.CountItemsCached));
                        break;
                    case AvailablePartitionTestReportMetricType.RequestsRedirect:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountRedirectsTransaction) : (baseTestResultsData.CountRedirects));
                        break;
                    case AvailablePartitionTestReportMetricType.RequestsCss:
                    case AvailablePartitionTestReportMetricType.RequestsFlash:
                    case AvailablePartitionTestReportMetricType.RequestsFont:
                    case AvailablePartitionTestReportMetricType.RequestsHtml:
                    case AvailablePartitionTestReportMetricType.RequestsImage:
                    case AvailablePartitionTestReportMetricType.RequestsJavascript:
                    case AvailablePartitionTestReportMetricType.RequestsMedia:
                    case AvailablePartitionTestReportMetricType.RequestsOther:
                    case AvailablePartitionTestReportMetricType.RequestsXml:
                        retVal = (useTransactionValue ? (baseTestResultsData.CountRequestTypesTransaction(metricType)) : (baseTestResultsData.CountRequestTypes(metricType)));
                        break;
                    default:
                        break;
                    }
                }
            return retVal;
            }

        /// <summary>
        /// Returns alert content zone value based on the alert group item subtype, metric type and assigned content zone using the transaction setup field value.
        /// Returns null when the corresponding content zone cannot be computed (e.g. in error case).
        /// </summary>
        public Double? GetAlertContentZoneValue(FeederAlertGroupItem alertGroupItem, Boolean? forceTransactionValue)
            {
            Double? retVal = null;
            if (!(this is SyntheticNodeSingleObjectTestResultsData pageData))
                {
                return retVal; // common check for alert with content zone subtype
                }
            Boolean useTransactionValue = forceTransactionValue ?? alertGroupItem.UseTransactionValue;
            SyntheticNodeContentZoneDictionary contentZoneDictionary = useTransactionValue ? (pageData.ContentZoneDictionaryTransaction) : (pageData.ContentZoneDictionary);
            if (null == contentZoneDictionary)
                {
                return retVal; // no content zone dictionary could be found, return null
                }
            Int32 contentZoneId = alertGroupItem.AssociatedObjectId;
            Int32 value;
            SyntheticNodeContentZoneData contentZoneData = (0 != contentZoneId) ? (contentZoneDictionary[contentZoneId]) : (null);
            ReportAggregationHelperData reportAggregationHelperData = new ReportAggregationHelperData();
            if (null == alertGroupItem.MetricTypeId)
                {
                AvailableAlertSubtype alertSubType = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
                switch (alertSubType)
                    {
                    case AvailableAlertSubtype.ContentzoneImpact:
                        if (null != contentZoneData)
                            {
                            Int32? zoneImpactTimeMSec = contentZoneData.ImpactTimeMSec;
                            retVal = (null == zoneImpactTimeMSec) ? ((Double?)null) : ((Double)zoneImpactTimeMSec.Value);
                            }
                        break;
                    case AvailableAlertSubtype.ContentzoneImpactpct:
                        if (null != contentZoneData)
                            {
                            value = useTransactionValue ? (pageData.DocumentCompleteOrTotalTimeMSecTransaction) : (pageData.DocumentCompleteOrTotalTimeMSec);
                            retVal = contentZoneData.GetImpactPct(value);
                            }
                        break;
                    case AvailableAlertSubtype.ContentzoneImpactpctSelf:
                        contentZoneData = contentZoneDictionary.GetZoneSelf();
                        if (null != contentZoneData)
                            {
                            value = useTransactionValue ? (pageData.DocumentCompleteOrTotalTimeMSecTransaction) : (pageData.DocumentCompleteOrTotalTimeMSec);
                            retVal = contentZoneData.GetImpactPct(value);
                            }
                        break;
                    case AvailableAlertSubtype.ContentzoneImpactpctThirdparty:
                        contentZoneData = contentZoneDictionary.GetZoneThirdParty();
                        if (null != contentZoneData)
                            {
                            value = useTransactionValue ? (pageData.DocumentCompleteOrTotalTimeMSecTransaction) : (pageData.DocumentCompleteOrTotalTimeMSec);
                            retVal = contentZoneData.GetImpactPct(value);
                            }
                        break;
                    case AvailableAlertSubtype.ContentzoneRequestsFailure:
                        if (null != contentZoneData)
                            {
                            retVal = (Double)contentZoneData.CountRequestFailures;
                            }
                        break;
                    case AvailableAlertSubtype.ContentzoneRequestsTotal:
                        if (null != contentZoneData)
                            {
                            retVal = (Double)contentZoneData.CountRequests;
                            }
                        break;
                    case AvailableAlertSubtype.ContentzoneResponsebytesSelf:
                        contentZoneData = contentZoneDictionary.GetZoneSelf();
                        if (null != contentZoneData)
                            {
                            retVal = (Double)contentZoneData.CountResponseBytes;
                            }
                        break;
                    case AvailableAlertSubtype.ContentzoneResponsebytesTotal:
                        if (null != contentZoneData)
                            {
                            retVal = (Double)contentZoneData.CountResponseBytes;
                            }
                        break;
                    case AvailableAlertSubtype.ContentzoneTimeSelfloadtimeSec:
                        if (null != contentZoneData)
                            {
                            retVal = (Double)contentZoneData.StartToEndTimeMSec;
                            }
                        break;
                    default:
                        break;
                    }
                }
            else
                {
                AvailablePartitionTestReportMetricType metricType = (AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value;
                switch (metricType)
                    {
                    case AvailablePartitionTestReportMetricType.ContentzoneSelfResponsebytesCount:
                        contentZoneData = contentZoneDictionary.GetZoneSelf();
                        if (null != contentZoneData)
                            {
                            retVal = (Double)contentZoneData.CountResponseBytes;
                            }
                        break;
                    case AvailablePartitionTestReportMetricType.ContentzoneTotalImpactpctTime:
                        if (null != contentZoneData)
                            {
                            value = useTransactionValue ? (pageData.DocumentCompleteOrTotalTimeMSecTransaction) : (pageData.DocumentCompleteOrTotalTimeMSec);
                            retVal = contentZoneData.GetImpactPct(value);
                            }
                        break;
                    case AvailablePartitionTestReportMetricType.ContentzoneSelfImpactpctTime:
                        contentZoneData = contentZoneDictionary.GetZoneSelf();
                        if (null != contentZoneData)
                            {
                            value = useTransactionValue ? (pageData.DocumentCompleteOrTotalTimeMSecTransaction) : (pageData.DocumentCompleteOrTotalTimeMSec);
                            retVal = contentZoneData.GetImpactPct(value);
                            }
                        break;
                    case AvailablePartitionTestReportMetricType.ContentzoneThirdpartyImpactpctTime:
                        contentZoneData = contentZoneDictionary.GetZoneThirdParty();
                        if (null != contentZoneData)
                            {
                            value = useTransactionValue ? (pageData.DocumentCompleteOrTotalTimeMSecTransaction) : (pageData.DocumentCompleteOrTotalTimeMSec);
                            retVal = contentZoneData.GetImpactPct(value);
                            }
                        break;
                    case AvailablePartitionTestReportMetricType.ContentzoneSelfImpactTimeMSec:
                        contentZoneData = contentZoneDictionary.GetZoneSelf();
                        if (null != contentZoneData)
                            {
                            Int32? zoneImpactTimeMSec = contentZoneData.ImpactTimeMSec;
                            retVal = (null == zoneImpactTimeMSec) ? ((Double?)null) : ((Double)zoneImpactTimeMSec.Value);
                            }
                        break;
                    case AvailablePartitionTestReportMetricType.ContentzoneThirdpartyImpactTimeMSec:
                        contentZoneData = contentZoneDictionary.GetZoneThirdParty();
                        if (null != contentZoneData)
                            {
                            Int32? zoneImpactTimeMSec = contentZoneData.ImpactTimeMSec;
                            retVal = (null == zoneImpactTimeMSec) ? ((Double?)null) : ((Double)zoneImpactTimeMSec.Value);
                            }
                        break;
                    default:
                        if (null != contentZoneData)
                            {
                            retVal = contentZoneData.GetMetricValue(metricType, reportAggregationHelperData);
                            }
                        break;
                    }
                }
            return retVal;
            }

        #endregion // end of Get alert values

        #region Triggered group alert management

        /// <summary>
        /// Returns the triggered alert group items as CSV, may return null if there are none.
        /// </summary>
        public string GetCsvOutputTriggeredAlertGroupItems()
            {
            if (0 == CountTriggeredAlertGroupItems)
                return null;

            StringBuilder sb = new StringBuilder();

            sb.Append(SyntheticNodeTriggeredAlertGroupItemData.GetCsvHeader());

            foreach (KeyValuePair<Int32, SyntheticNodeTriggeredAlertGroupItemData> kvp in _dictionaryTriggeredAlertGroupItems)
                {
                sb.Append(kvp.Value.GetCsvData());
                }

            return sb.ToString();
            }

        /// <summary>
        /// Returns a string containing all triggered alert group items, may return null if the dictionary is empty or null.
        /// </summary>
        public string GetTriggeredAlertGroupItemsString(bool pageFailureOnly = false)
            {
            if (0 == CountTriggeredAlertGroupItems)
                return null;
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<Int32, SyntheticNodeTriggeredAlertGroupItemData> kvp in _dictionaryTriggeredAlertGroupItems)
                {
                SyntheticNodeTriggeredAlertGroupItemData data = kvp.Value;
                if (!pageFailureOnly || data.AlertTypeId == 9)
                    {
                    if (0 < sb.Length)
                        sb.Append("\r\n");
                    sb.Append(data.ToString());
                    }
                }
            return sb.ToString();
            }

        /// <summary>
        /// Create monitor raw data
        /// </summary>
        public SyntheticNodeMonitorRawData CreateMonitorRawData(AvailableMonitorType monitorType, Results results, SyntheticNodeSummaryDataSettings settings, bool isVerifyOnError = false, bool nullifyResultsObject = true)
            {
            SyntheticNodeMonitorRawData monitorRawData = null;
            BaseSyntheticNodeRawData rawData = CreateRawData();
            if (null != rawData)
                {
                if (null != settings)
                    {
                    rawData.AssignSummaryDataSettings(settings); // must be called before Update as settings are used in returning network type
                    }
                rawData.ResultsObject = results; // must be assigned before Update as ResultsObject is used in method InitializeXXXObjects
                rawData.Update(this, true);
                rawData.FinalizeRawData();
                if (nullifyResultsObject)
                    {
                    rawData.ResultsObject = null; // no need for this member either as it is only used when calling 'Update'
                    }
                rawData.HasVerifyOnError = results.HasResultsDataSecondary;
                rawData.IsAdditionalMonitorType = results.IsAdditionalMonitorType;
                rawData.IsDestinationPing = results.IsDestinationPing;
                rawData.IsVerifyOnError = !object.ReferenceEquals(results.PrimaryBaseSyntheticNodeTestResults, this);
                monitorRawData = new SyntheticNodeMonitorRawData(monitorType, this, rawData, isVerifyOnError ? results : null);
                AggregateNextSteps(monitorType, this, rawData, monitorRawData, settings);
                }
            return monitorRawData;
            }

        public PingData GetPingOrTraceRouteLastHopData()
            {
            IDebugOnErrorTestResultsData debugOnErrorTestResultsData = this as IDebugOnErrorTestResultsData;
            if (null == debugOnErrorTestResultsData)
                {
                return null;
                }

            PingData pingData = debugOnErrorTestResultsData.Ping;
            if (null == pingData)
                {
                TraceRouteData traceRouteData = debugOnErrorTestResultsData.TraceRoute;
                if (null != traceRouteData)
                    {
                    pingData = traceRouteData.GetLastHop(true);
                    }
                }
            return pingData;
            }

        public bool IsAlertAlreadyTriggered(int alertGroupItemId)
            {
            return (_dictionaryTriggeredAlertGroupItems?.ContainsKey(alertGroupItemId) ?? false);
            }

        public bool IsErrorIgnorable(FeederAlertGroupItem alertGroupItem)
            {
            bool retVal = false;
            if (alertGroupItem.IgnoreSystemErrors)
                {
                retVal = HasObjectContentSystemFailure;
                }
            return retVal;
            }

        public bool HasPageFailure(FeederAlertGroupItem alertGroupItem, out UInt16 errorCode)
            {
            String errorKey = null;
            Byte transactionStepIndex = 0;
            String transactionStepName = null;
            errorCode = 0;
            return CheckAlertPageFailure(alertGroupItem, ref errorCode, ref errorKey, ref transactionStepIndex, ref transactionStepName);
            }

        /// <summary>
        /// Add triggered alert group item to the currently triggered alert group item
        /// </summary>
        public void AddTriggeredAlertGroupItem(int alertGroupItemId, Byte alertTypeId, UInt16 alertSubTypeId, bool isCritical, bool hasTriggerValue, float triggerValue, UInt16 errorCode, String errorKey, String errorValue, HostFailureData hostFailureData, Byte transactionStepIndex, String transactionStepName, System.Net.IPAddress errorAddress, List<SyntheticNodeTriggeredAlertBottleneckData> listBottleneckData)
            {
            if (null == _dictionaryTriggeredAlertGroupItems)
                _dictionaryTriggeredAlertGroupItems = new Dictionary<int, SyntheticNodeTriggeredAlertGroupItemData>();
            if (!IsAlertAlreadyTriggered(alertGroupItemId))
                {
                _dictionaryTriggeredAlertGroupItems.Add(alertGroupItemId, new SyntheticNodeTriggeredAlertGroupItemData(alertGroupItemId, alertTypeId, alertSubTypeId, isCritical, hasTriggerValue, triggerValue, errorCode, errorKey, errorValue, hostFailureData, transactionStepIndex, transactionStepName, errorAddress, listBottleneckData));
                }
            }

        public void CheckAlerts(SyntheticNodeTest test)
            {
            AvailableMonitorType monitorType = SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(test.MonitorTypeBitFlags, false);
            CheckAlerts(test, monitorType, 0, true, true, out _, out _);
            }

        public void CheckAlerts(SyntheticNodeTest test, AvailableMonitorType monitorType)
            {
            CheckAlerts(test, monitorType, 0, true, true, out _, out _);
            }

        public void CheckAlerts(SyntheticNodeTest test, AvailableMonitorType monitorType, byte transactionStepIndex, out Boolean hasDegradationDns, out Boolean hasDegradationConnectReceiveOrFirstByte)
            {
            CheckAlerts(test, monitorType, transactionStepIndex, true, true, out hasDegradationDns, out hasDegradationConnectReceiveOrFirstByte);
            }

        public void CheckAlerts(SyntheticNodeTest test, AvailableMonitorType monitorType, byte transactionStepIndex, bool allowAlertContentMatch, bool allowAlertCreation, out Boolean hasDegradationDns, out Boolean hasDegradationConnectReceiveOrFirstByte)
            {
            hasDegradationDns = false;
            hasDegradationConnectReceiveOrFirstByte = false;
            IList<FeederAlertGroupItem> listAlertGroupItems = test.ListAlertGroupItems;
            Int32 count = null == listAlertGroupItems ? (0) : (listAlertGroupItems.Count);
            if (0 == count)
                return;

            ContentDataBoth data = new ContentDataBoth() { ContentDataObject = ContentData, ContentDataBinary = ContentDataBinary };

            CheckAlertsPrivate(test, transactionStepIndex, allowAlertContentMatch, allowAlertCreation, ref hasDegradationDns, ref hasDegradationConnectReceiveOrFirstByte, listAlertGroupItems, data, false);

            CheckAlertsPrivate(test, transactionStepIndex, allowAlertContentMatch, allowAlertCreation, ref hasDegradationDns, ref hasDegradationConnectReceiveOrFirstByte, listAlertGroupItems, data, true);
            }

        /// <summary>
        /// Set expected runtime and report window time
        /// </summary>
        public void AssignSyntheticNodeTestMembers(SyntheticNodeTest test, bool isFirstStep, DateTime? actualRuntime = default)
            {
            if (null != test)
                {
                if (isFirstStep)
                    _expectedRuntime = test.ExpectedRuntime;
                if (actualRuntime.HasValue)
                    _actualRuntime = test.GetAdjustedActualRuntime(actualRuntime.Value);
                _reportWindowTime = test.ReportWindowTime;
                _syntheticLocationId = test.SyntheticLocationId;
                }
            }

        #endregion // end of Triggered group alert management

        #endregion // end of PrimaryBaseSyntheticNodeTestResultsData Methods

        } // End of class PrimaryBaseSyntheticNodeTestResultsData

    } // End of namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
