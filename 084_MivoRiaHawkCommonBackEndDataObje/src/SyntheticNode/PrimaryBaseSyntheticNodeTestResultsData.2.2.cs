/*
 * Sorts raw per-protocol error codes into one shared failure category, optionally counts them, and
 * supplies static helpers that test single alert group items against a test result.
 * CheckFailuresByMonitorErrorCode picks a protocol-specific data object by monitor type and stores
 * the raw code on it. It then reads that object's failure flags in a fixed order to choose the
 * category, and a caller-supplied dictionary can tally each result. Most value-based alert helpers
 * first require trigger type 1, then pull a value from the result through a getter on
 * PrimaryBaseSyntheticNodeTestResultsData or on a subclass found by a type test. They pass that
 * value to IsValueTriggered and report the observed value and critical flag back through ref
 * parameters. SetupHostTagFailureData builds fresh host and tag collectors that the data fills
 * before CheckAlertHostFailure and CheckAlertTagFailure read them.
 */
using MivoRia.Common.Core.IO;
using System;
using System.Collections.Generic;
using System.Net;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Computation;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Randomize;
using static MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeBottleneckData;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using ProtoBuf;
using System.Linq.Expressions;
using MivoRia.Common.Interfaces.Core.Extensions;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Primary SyntheticNodeTestResultsData is an abstract class that contains the common variables for different SyntheticNode tests
    /// </summary>
    public abstract partial class PrimaryBaseSyntheticNodeTestResultsData 
    {
        #region Returning failures
        /// <summary>
        /// Checks monitor type's alerts, dashboards
        /// </summary>
        /// <param name="monitorType">Monitor Type</param>
        /// <param name="errorCode">Error code</param>
        /// <param name="dictionaryPageFailureTypeCounts">Page Failure type dictionary, for dashboards calculations</param>
        public static AvailableSyntheticErrorType CheckFailuresByMonitorErrorCode(AvailableMonitorType monitorType, int errorCode, IDictionary<AvailableSyntheticErrorType, int> dictionaryPageFailureTypeCounts)
        {
            // A zero code means success: the result stays NoError, the switch is skipped, and
            // NoError is still counted in the dictionary below.
            AvailableSyntheticErrorType pageFailureType = AvailableSyntheticErrorType.NoError;
            if (0 != errorCode)
            {
                // Any nonzero code starts as Unspecified. That value is returned when the monitor
                // type has no case below, or when none of its flags matches.
                pageFailureType = AvailableSyntheticErrorType.Unspecified;

                // Each case wraps the code in a protocol-specific data object and reads its flags
                // in the written order. The first true flag wins, so reordering an if/else chain
                // changes the category of a code that raises several flags.
                switch (monitorType)
                {
                    case AvailableMonitorType.TransactionTest:
                    case AvailableMonitorType.Updated_Transaction:
                    case AvailableMonitorType.Web_Page_Test:
                    case AvailableMonitorType.Web_Basic_Test:
                    case AvailableMonitorType.Script_Web:
                    case AvailableMonitorType.Ticket_Booking:
                    case AvailableMonitorType.Web_Advanced_Test:
                    case AvailableMonitorType.Script_Recording_Monitoring:
                    case AvailableMonitorType.File_Download:
                    case AvailableMonitorType.Cacheable:
                        // The int is narrowed to ushort. In the default unchecked context a value
                        // above 65535 keeps only its low 16 bits, so 65537 is classified as 1.
                        SyntheticNodeWaterfallMetric waterfallMetric = new SyntheticNodeWaterfallMetric() { ErrorCode = (ushort)errorCode };
                        if (waterfallMetric.IsDnsError) pageFailureType = AvailableSyntheticErrorType.DnsFailure;
                        else if (waterfallMetric.IsConnectionError) pageFailureType = AvailableSyntheticErrorType.ConnectionFailure;
                        else if (waterfallMetric.IsSslError) pageFailureType = AvailableSyntheticErrorType.SslFailure;
                        else if (waterfallMetric.IsNoResponseError) pageFailureType = AvailableSyntheticErrorType.NoResponseFailure;
                        else if (waterfallMetric.IsResponseError) pageFailureType = AvailableSyntheticErrorType.ResponseFailure;
                        else if (waterfallMetric.IsTimeoutError) pageFailureType = AvailableSyntheticErrorType.TimeoutFailure;
                        else if (waterfallMetric.IsObjectContentSystemError) pageFailureType = AvailableSyntheticErrorType.ObjectContentSystemFailure;
                        else if (waterfallMetric.IsPageContentError) pageFailureType = AvailableSyntheticErrorType.PageContentFailure;
                        else if (waterfallMetric.IsTransactionError) pageFailureType = AvailableSyntheticErrorType.TransactionFailure;
                        // If none of the nine waterfall flags is set, the category stays
                        // Unspecified.
                        break;

                    case  AvailableMonitorType.DnsTrace:
                    case AvailableMonitorType.Resolve:
                    case AvailableMonitorType.Compare:
                        // DNS trace types never stay Unspecified. Any nonzero code that is not
                        // flagged as a system or timeout failure falls back to DnsFailure.
                        DnsTraceData dnsTraceData = new DnsTraceData() { ErrorCode = (AvailableDnsTraceErrorCode)errorCode };
                        if (dnsTraceData.HasObjectContentSystemFailure) pageFailureType = AvailableSyntheticErrorType.ObjectContentSystemFailure;
                        else if (dnsTraceData.HasTimeoutFailure) pageFailureType = AvailableSyntheticErrorType.TimeoutFailure;
                        else pageFailureType = AvailableSyntheticErrorType.DnsFailure;
                        break;

                    case AvailableMonitorType.FTP:
                    case AvailableMonitorType.FTPS:
                        // A code that raises none of the three FTP flags below stays Unspecified,
                        // because this branch has no fallback.
                        FtpData ftpData = new FtpData() { ErrorCode = (AvailableFtpErrorCode)errorCode };
                        if (ftpData.HasDnsFailure) pageFailureType = AvailableSyntheticErrorType.DnsFailure;
                        else if (ftpData.HasConnectionFailure) pageFailureType = AvailableSyntheticErrorType.ConnectionFailure;
                        else if (ftpData.HasPageContentFailure) pageFailureType = AvailableSyntheticErrorType.PageContentFailure;
                        break;

                    case AvailableMonitorType.IMAP:
                        IMapData imapData = new IMapData() { ErrorCode = (AvailableIMapErrorCode)errorCode };
                        if (imapData.HasDnsFailure) pageFailureType = AvailableSyntheticErrorType.DnsFailure;
                        else if (imapData.HasConnectionFailure) pageFailureType = AvailableSyntheticErrorType.ConnectionFailure;
                        else if (imapData.HasTimeoutFailure) pageFailureType = AvailableSyntheticErrorType.TimeoutFailure;
                        else if (imapData.HasPageContentFailure) pageFailureType = AvailableSyntheticErrorType.PageContentFailure;
                        break;

                    case AvailableMonitorType.NTP:
                        NtpData ntpData = new NtpData() { ErrorCode = (AvailableNtpErrorCode)errorCode };
                        if (ntpData.HasDnsFailure) pageFailureType = AvailableSyntheticErrorType.DnsFailure;
                        else if (ntpData.HasConnectionFailure) pageFailureType = AvailableSyntheticErrorType.ConnectionFailure;
                        else if (ntpData.HasPageContentFailure) pageFailureType = AvailableSyntheticErrorType.PageContentFailure;
                        else if (ntpData.HasTimeoutFailure) pageFailureType = AvailableSyntheticErrorType.TimeoutFailure;
                        break;

                    case AvailableMonitorType.PORT_TCP:
                    case AvailableMonitorType.Telnet:
                        PortTcpData portTcpData = new PortTcpData() { ErrorCode = (AvailablePortTcpErrorCode)errorCode };
                        if (portTcpData.HasDnsFailure) pageFailureType = AvailableSyntheticErrorType.DnsFailure;
                        else if (portTcpData.HasConnectionFailure) pageFailureType = AvailableSyntheticErrorType.ConnectionFailure;
                        else if (portTcpData.HasReceiveFailure) pageFailureType = AvailableSyntheticErrorType.ResponseFailure;
                        else if (portTcpData.HasPageContentFailure) pageFailureType = AvailableSyntheticErrorType.PageContentFailure;
                        break;

                    case AvailableMonitorType.PING:
                    case AvailableMonitorType.Public_PING:
                    case AvailableMonitorType.InternalPing:
                        // Ping data takes the code through FailureStatus rather than ErrorCode,
                        // cast to the ping error enum.
                        PingData pingData = new PingData() { FailureStatus = (AvailablePingErrorCode)errorCode };
                        if (pingData.HasDnsFailure) pageFailureType = AvailableSyntheticErrorType.DnsFailure;
                        else if (pingData.HasConnectionFailure) pageFailureType = AvailableSyntheticErrorType.ConnectionFailure;
                        else if (pingData.HasTimeoutFailure) pageFailureType = AvailableSyntheticErrorType.TimeoutFailure;
                        break;

                    case AvailableMonitorType.Trace_Route:
                    case AvailableMonitorType.Public_Traceroute:
                    case AvailableMonitorType.AdvanceTrace:
                    case AvailableMonitorType.MPLSTrace:
                    case AvailableMonitorType.mtr:
                        TraceRouteData traceRouteData = new TraceRouteData() { ErrorCode = (AvailableTraceRouteErrorCode)errorCode };
                        if (traceRouteData.HasDnsFailure) pageFailureType = AvailableSyntheticErrorType.DnsFailure;
                        else if (traceRouteData.HasObjectContentSystemFailure) pageFailureType = AvailableSyntheticErrorType.ObjectContentSystemFailure;
                        else if (traceRouteData.HasTimeoutFailure) pageFailureType = AvailableSyntheticErrorType.TimeoutFailure;
                        break;

                    case AvailableMonitorType.SMTP:
                        SmtpData smtpData = new SmtpData() { ErrorCode = (AvailableSmtpErrorCode)errorCode };
                        if (smtpData.HasDnsFailure) pageFailureType = AvailableSyntheticErrorType.DnsFailure;
                        else if (smtpData.HasConnectionFailure) pageFailureType = AvailableSyntheticErrorType.ConnectionFailure;
                        else if (smtpData.HasSslFailure) pageFailureType = AvailableSyntheticErrorType.SslFailure;
                        else if (smtpData.HasPageContentFailure) pageFailureType = AvailableSyntheticErrorType.PageContentFailure;
                        break;

                    case AvailableMonitorType.Streaming:
                        StreamingData streamingData = new StreamingData() { ErrorCode = (AvailableStreamingErrorCode)errorCode };
                        if (streamingData.HasDnsFailure) pageFailureType = AvailableSyntheticErrorType.DnsFailure;
                        else if (streamingData.HasConnectionFailure) pageFailureType = AvailableSyntheticErrorType.ConnectionFailure;
                        else if (streamingData.HasTimeoutFailure) pageFailureType = AvailableSyntheticErrorType.TimeoutFailure;
                        else if (streamingData.HasPageContentFailure) pageFailureType = AvailableSyntheticErrorType.PageContentFailure;
                        break;
                    
                    case AvailableMonitorType.SSH:
                        SshData sshData = new SshData() { ErrorCode = (AvailableSshErrorCode)errorCode };
                        if (sshData.HasDnsFailure) pageFailureType = AvailableSyntheticErrorType.DnsFailure;
                        else if (sshData.HasConnectionFailure) pageFailureType = AvailableSyntheticErrorType.ConnectionFailure;
                        break;

					case AvailableMonitorType.MQTT:
						// MQTT, TLS and Wi-Fi data take the int code as it is, with no enum or
						// ushort conversion.
						MqttData mqttData = new MqttData() { ErrorCode = errorCode };
						if (mqttData.HasDnsFailure) pageFailureType = AvailableSyntheticErrorType.DnsFailure;
						else if (mqttData.HasConnectionFailure) pageFailureType = AvailableSyntheticErrorType.ConnectionFailure;
						else if (mqttData.HasTimeoutFailure) pageFailureType = AvailableSyntheticErrorType.TimeoutFailure;
						else if (mqttData.HasPageContentFailure) pageFailureType = AvailableSyntheticErrorType.PageContentFailure;
						break;

					case AvailableMonitorType.TLS:
						SslData sslData = new SslData() { ErrorCode = errorCode };
						if (sslData.HasDnsFailure) pageFailureType = AvailableSyntheticErrorType.DnsFailure;
						else if (sslData.HasConnectionFailure) pageFailureType = AvailableSyntheticErrorType.ConnectionFailure;
						else if (sslData.HasTimeoutFailure) pageFailureType = AvailableSyntheticErrorType.TimeoutFailure;
						else if (sslData.HasPageContentFailure) pageFailureType = AvailableSyntheticErrorType.PageContentFailure;
                        else if( sslData.HasSslFailure ) pageFailureType = AvailableSyntheticErrorType.SslFailure;
						break;

					// Wi-Fi uses three separate if statements, not an else chain, so a later match
					// overwrites an earlier one. If all three flags are set the result is
					// ObjectContentSystemFailure, which reverses the priority used by the other
					// branches.
					case AvailableMonitorType.WiFi_Connect:
                        WifiData wifiData = new WifiData() { ErrorCode = errorCode };
                        if (wifiData.HasConnectionFailure) pageFailureType = AvailableSyntheticErrorType.ConnectionFailure;

                        if (wifiData.HasContentFailure) pageFailureType = AvailableSyntheticErrorType.PageContentFailure;

                        if (wifiData.HasSystemLimitFailure) pageFailureType = AvailableSyntheticErrorType.ObjectContentSystemFailure;

                        break;
    
                }
            }

            // Counting is optional; with a null dictionary the method only classifies the code.
            // Every outcome is counted when a dictionary is given, including NoError and
            // Unspecified.
            if (null != dictionaryPageFailureTypeCounts)
            {
                int pageSyntheticFailuresCount;
                // TryGetValue leaves the count at 0 when the key is absent, so the first hit
                // stores 1. A key that already holds 4 becomes 5.
                dictionaryPageFailureTypeCounts.TryGetValue(pageFailureType, out pageSyntheticFailuresCount);
                dictionaryPageFailureTypeCounts[pageFailureType] = ++pageSyntheticFailuresCount;
            }
            return pageFailureType;
        }

        #endregion

        #region HelpingAlerts
        /// <summary>
        /// Prepare step name for error storage
        /// </summary>
        public static string PrepareStepName(string stepName)
        {
            // Every comma is removed, one at a time, until IndexOf finds none; "Login, step, 2"
            // becomes "Login step 2". A null or empty input is returned as it is, and "," becomes
            // an empty string.
            string returnValue = stepName;
            while (false == string.IsNullOrEmpty(returnValue))
            {
                int idx = returnValue.IndexOf(',');
                if (-1 == idx)
                {
                    break;
                }
                returnValue = returnValue.Remove(idx, 1);
            }

            return returnValue;
        }

        /// <summary>
        /// New collectors are made on each call, so failures from an earlier alert item never carry
        /// over. The data object fills both through CheckAlertHostTagFailures for this
        /// alertGroupItem.
        /// </summary>
        private static void SetupHostTagFailureData(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data  , 
            out HostFailureData hostFailureData, out TagFailureData tagFailureData)
        {
            hostFailureData = new HostFailureData();
            tagFailureData = new TagFailureData();
            data.CheckAlertHostTagFailures(alertGroupItem, hostFailureData, tagFailureData);
        }

        /// <summary>
        /// Check alert address
        /// </summary>
        /// <param name="alertGroupItem">alert group item</param>
        /// <param name="address">address to check</param>
        /// <param name="host">host</param>
        /// <param name="errorKey">the error key output parameter</param>
        /// <param name="errorValue">the error value output parameter</param>
        /// <returns>true if triggered</returns>
        protected static bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, IPAddress address, String host, 
            ref String errorKey, ref String errorValue)
        {
            // A null address never triggers, and errorKey and errorValue keep whatever the caller
            // passed in.
            if (null == address)
            {
                return false;
            }

            bool isAlertTriggered = alertGroupItem.IsValueTriggered(address);
            if (isAlertTriggered)
            {
                // On a trigger the key is the address text and the value is the host name. With no
                // trigger, both ref values are left untouched.
                errorKey = address.ToString();
                errorValue = host;
            }

            return isAlertTriggered;
        }

        private static bool CheckAlertByteLength(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, SyntheticNodeTest test, ref bool isCritical, ref float triggerValue)
        {
            // Only trigger type 1 is evaluated here; every other type returns false without
            // reading the data.
            if (alertGroupItem.AlertTriggerTypeId != 1)
            {
                return false;
            }

            bool isAlertTriggered = false;
            long? byteLengthValue = null;
            // For HTML content tests the byte length is read only when the subtype id is 2. In
            // every other HTML case the value stays null and the method returns false.
            if (false == test.IsHtmlContentTest || alertGroupItem.AlertSubtypeId == 2)
            {
                byteLengthValue = data.GetAlertByteLength(alertGroupItem);
            }                
            if (byteLengthValue.HasValue)
            {
                // triggerValue is set before the threshold test, so the caller sees the measured
                // length even when no alert fires.
                triggerValue = ConvertToAlertTriggerValue(byteLengthValue.Value);
                isAlertTriggered = alertGroupItem.IsValueTriggered(byteLengthValue.Value, ref isCritical);
                if (isAlertTriggered && alertGroupItem.DoTreatAsPageFailure )
                {
                    // When the item is treated as a page failure, the data's
                    // CheckAlertByteLengthPageFailure gives the final answer and can turn a
                    // triggered result back into false.
                    isAlertTriggered = data.CheckAlertByteLengthPageFailure(alertGroupItem);
                }
            }

            return isAlertTriggered;
        }

        private static bool CheckAlertResponseTime(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, SyntheticNodeTest test, ref bool isCritical, 
            ref float timeInfoMSec, ref string errorKey, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName,
            ref IPAddress errorAddress, ref List<SyntheticNodeTriggeredAlertBottleneckData> listBottleneckData)
        {
            if (alertGroupItem.AlertTriggerTypeId != 1)
            {
                return false;
            }

            bool isAlertTriggered = false;
            AvailableAlertSubtype alertSubtypeId = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
            // HTML content tests with no metric type go on only for the four bottleneck subtypes.
            // Any other subtype returns false before the response time is read.
            if (test.IsHtmlContentTest && false == alertGroupItem.MetricTypeId.HasValue && AvailableAlertSubtype.Bottleneck_Round_Trip_Time != alertSubtypeId
                && AvailableAlertSubtype.Bottleneck_Connect_Time != alertSubtypeId && AvailableAlertSubtype.Bottleneck_Send_Time != alertSubtypeId
                && AvailableAlertSubtype.Bottleneck_Receive_Time != alertSubtypeId)
            {
                return false;
            }
            long? responseTime = data.GetAlertResponseTime(alertGroupItem);
            if (responseTime.HasValue)
            {
                // timeInfoMSec is written before the threshold test, so it holds the measured time
                // even when the alert does not fire.
                timeInfoMSec = responseTime.Value;
                isAlertTriggered = alertGroupItem.IsValueTriggered(timeInfoMSec, ref isCritical);
                // Only the round-trip-time bottleneck looks up the worst object; the other
                // bottleneck subtypes just compare the time. The lookup needs a
                // BaseSyntheticNodeTestResultsData, and any other subclass leaves the error key,
                // step and bottleneck outputs unchanged.
                if (isAlertTriggered && AvailableAlertSubtype.Bottleneck_Round_Trip_Time == (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    BaseSyntheticNodeTestResultsData sntd = data as BaseSyntheticNodeTestResultsData;
                    if (null != sntd)
                    {
                        sntd.GetWorstPerformingObject(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex,
                            ref transactionStepName, ref errorAddress, ref listBottleneckData);
                    }
                }
            }

            return isAlertTriggered;
        }
        /// <summary>
        /// Validate if alert should trigger
        /// </summary>
        public virtual bool CheckAlertResponseAllowed(FeederAlertGroupItem alertGroupItem)
        {
            // The base class lets every alert through; subclasses can override this to veto one.
            return true;
        }

        private static bool CheckAlertWifi(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
        {
            // Only Wi-Fi results are evaluated; any other data type returns false. Unlike most
            // helpers here, there is no check on the trigger type.
            SyntheticNodeWifiTestResultsData wifiData = data as SyntheticNodeWifiTestResultsData;
            if (wifiData == null)
            {
                return false;
            }

            bool isAlertTriggered = false;
            double? wifiValue = wifiData.GetAlertWifiValue(alertGroupItem);
            if (wifiValue.HasValue)
            {
                double wifi = wifiValue.Value;
                // The converted value is stored before the threshold test, so it is set even when
                // the alert does not fire.
                triggerValue = ConvertToAlertTriggerValue(wifi);
                isAlertTriggered = alertGroupItem.IsValueTriggered(wifi, ref isCritical);
            }

            return isAlertTriggered;
        }

        private static bool CheckAlertCustomTestData(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
        {
            if (alertGroupItem.AlertTriggerTypeId != 1)
            {
                return false;
            }

            bool isAlertTriggered = false;
                
            // A result that does not implement the container interface, or that has no container,
            // never triggers.
            ICustomDataElementContainer icdec = data as ICustomDataElementContainer;
            if (icdec == null)
            {
                return isAlertTriggered;
            }
            SyntheticNodeCustomTestDataElementContainer container = icdec.CustomDataElements;
            if (container == null)
            {
                return isAlertTriggered;
            }

            // Only the two custom subtypes are handled; any other subtype falls through and
            // returns false. The dimension check uses the IsValueTriggered overload without
            // isCritical and leaves triggerValue untouched, while the metric check sets both.
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.Custom_Test_Data_Dimension:
                    {
                        SyntheticNodeCustomTestDataElementDimension dim = container.GetCustomDimension(alertGroupItem.AssociatedObjectId);
                        if (dim != null)
                        {
                             isAlertTriggered = alertGroupItem.IsValueTriggered(dim.Value);
                        }
                    }
                    break;
                case AvailableAlertSubtype.Custom_Test_Data_Metric:
                    {
                        SyntheticNodeCustomTestDataElementMetric met = container.GetCustomMetric(alertGroupItem.AssociatedObjectId);
                        if (met != null)
                        {
                             double metValue = met.Value;
                             isAlertTriggered = alertGroupItem.IsValueTriggered(metValue, ref isCritical);
                             triggerValue = (float)metValue;
                        }
                    }
                    break;
            }
            return isAlertTriggered;
        }

        private static bool CheckAlertHostFailure(HostFailureData hostFailureData)
        {
            // Fires as soon as at least one host has been recorded. This relies on
            // SetupHostTagFailureData having filled hostFailureData for the same alert item.
            bool isAlertTriggered = 0 < hostFailureData.CountHosts;
            return isAlertTriggered;
        }

        private static bool CheckAlertScore(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
        {
            if (alertGroupItem.AlertTriggerTypeId != 1)
            {
                return false;
            }

            bool isAlertTriggered = false;
            // The item's own UseTransactionValue flag is passed through to GetAlertScore along
            // with the item.
            double? scoreValue = data.GetAlertScore(alertGroupItem, alertGroupItem.UseTransactionValue);
            if (scoreValue.HasValue)
            {
                // The score is rounded to float and widened back to double, so the threshold sees
                // the float-rounded value. For example, a score of 0.1 is compared as
                // 0.10000000149011612.
                triggerValue = (float)scoreValue.Value;
                isAlertTriggered = alertGroupItem.IsValueTriggered((double)triggerValue, ref isCritical);
            }

            return isAlertTriggered;
        }


        private static bool CheckAlertScriptFailure(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
        {
            if (alertGroupItem.AlertTriggerTypeId != 1)
            {
                return false;
            }

            bool isAlertTriggered = false;
            byte? scriptFailvalue = data.GetAlertScriptFailures(alertGroupItem);
            if (scriptFailvalue.HasValue)
            {
                // The byte count widens exactly to float, so triggerValue holds the precise number
                // of script failures.
                triggerValue = scriptFailvalue.Value;
                isAlertTriggered = alertGroupItem.IsValueTriggered((double)triggerValue, ref isCritical);
            }

            return isAlertTriggered;
        }
        /// <summary>
        /// Check alert tag
        /// </summary>
        /// <param name="alertGroupItem">alert group item</param>
        /// <param name="tagFailureData">tag failure data</param>
        /// <param name="isCritical">indicates that the triggered alert is a critical one</param>
        /// <returns>triggered or not</returns>
        private static bool CheckAlertTagFailure(FeederAlertGroupItem alertGroupItem, TagFailureData tagFailureData, ref bool isCritical)
        {
            bool isAlertTriggered = false;
            byte tagTypeId = alertGroupItem.GetTagTypeId();
            // Trigger type 3 compares the failure percentage for the item's tag type; every other
            // trigger type compares the raw error counter.
            if(alertGroupItem.AlertTriggerTypeId != 3)
            {
                isAlertTriggered = alertGroupItem.IsValueTriggered(tagFailureData.GetErrorCounter(tagTypeId), ref isCritical);
            }
            else
            {
                isAlertTriggered = alertGroupItem.IsValueTriggered(tagFailureData.GetErrorPercentage(tagTypeId), ref isCritical);
            }

            return isAlertTriggered;
        }

        private static bool CheckAlertPing(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
        {
            if (alertGroupItem.AlertTriggerTypeId != 1)
            {
                return false;
            }

            bool isAlertTriggered = false;
            double? pingValue = data.GetAlertPingValue(alertGroupItem);
            if (pingValue.HasValue)
            {
                double ping = pingValue.Value;
                isAlertTriggered = alertGroupItem.IsValueTriggered(ping, ref isCritical);
                // triggerValue is written only when the alert fires, unlike the byte-length and
                // Wi-Fi checks, which set it whenever a value exists.
                if (isAlertTriggered)
                {
                    triggerValue = ConvertToAlertTriggerValue(ping);
                }
            }

            return isAlertTriggered;
        }
		/// <summary>
		///  Check alert requests count
		/// </summary>
		/// <param name="alertGroupItem">alert group item</param>
		/// <param name="data">test data</param>
		/// <param name="isCritical">indicates that the triggered alert is a critical one</param>
		/// <param name="triggerValue">trigger alert value reference</param>
		/// <returns>boolean is triggered</returns>
		protected static bool CheckAlertRequests(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
        {
            if (alertGroupItem.AlertTriggerTypeId != 1)
            {
                return false;
            }

            bool isAlertTriggered = false;
            int? requestsCount = data.GetAlertRequestsValue(alertGroupItem);
            if (requestsCount.HasValue)
            {
                // The int count is stored as float and compared as double.
                triggerValue = requestsCount.Value;
                isAlertTriggered = alertGroupItem.IsValueTriggered((double)triggerValue, ref isCritical);
                // Page-failure handling needs a BaseSyntheticNodeTestResultsData; for any other
                // result type a triggered alert stays true.
                if ( isAlertTriggered && alertGroupItem.DoTreatAsPageFailure )
                {
                    if(data is BaseSyntheticNodeTestResultsData bstrd)
                    {
                        var finalMetric = bstrd.PageMetric.GetFinalMetric();
                        // The result is reset so that, for the two signature subtypes, the failure
                        // is reported through the page metric's error code instead of as a
                        // triggered alert.
                        isAlertTriggered = false;
                        switch( (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId )
                        {
                            case AvailableAlertSubtype.HTMLContentSignatureMatch:
                                // This changes the error code on the data's final page metric,
                                // which is a side effect on the result object itself, not just on
                                // the return value.
                                finalMetric.ErrorCode = (ushort)SyntheticNodeWaterfallMetric.AvailableWaterfallError.HTMLSignatureMatchFailureError;
                                break;
                            case AvailableAlertSubtype.HTMLContentSignatureMiss:
                                finalMetric.ErrorCode = (ushort)SyntheticNodeWaterfallMetric.AvailableWaterfallError.HTMLSignatureMissFailureError;
                                break;
                            // Every other subtype keeps the alert triggered even though
                            // page-failure handling was requested.
                            default:
                                isAlertTriggered = true;
                                break;
                        }
                    }
                }
            }

            return isAlertTriggered;
		}
		/// <summary>
		///  Check page content zone alert requests count
		/// </summary>
		/// <param name="alertGroupItem">alert group item</param>
		/// <param name="data">test data</param>
		/// <param name="isCritical">indicates that the triggered alert is a critical one</param>
		/// <param name="triggerValue">trigger alert value reference</param>
		/// <returns>boolean is triggered</returns>
		protected static bool CheckAlertContentZone(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
		{
			if (alertGroupItem.AlertTriggerTypeId != 1)
			{
				return false;
			}

			bool isAlertTriggered = false;
			// The value comes from the data's content-zone getter; a null means nothing to compare
			// and returns false.
			double? siCount = data.GetAlertContentZoneValue(alertGroupItem);
			if (siCount.HasValue)
			{ 
				double tmpVal = siCount.Value;
				isAlertTriggered = alertGroupItem.IsValueTriggered(tmpVal, ref isCritical);
				if (isAlertTriggered)
				{
					// As in the ping check, triggerValue is set only when the alert fires.
					triggerValue = ConvertToAlertTriggerValue(tmpVal);
				}
			}

			return isAlertTriggered;
        }

        private static bool CheckAlertDns(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref byte transactionStepIndex)
        {
            if (alertGroupItem.AlertTriggerTypeId != 1)
            {
                return false;
            }

            // Only DNS trace results are checked; any other result type returns false.
            SyntheticNodeDnsTraceTestResultsData trace = data as SyntheticNodeDnsTraceTestResultsData;
            if (null == trace)
            {
                return false;
            }

            // The DNS trace subclass decides the outcome and may set transactionStepIndex through
            // the ref parameter.
            return trace.CheckAlertDns(alertGroupItem, ref transactionStepIndex);
        }

        /// <summary>
        /// Trace route
        /// </summary>
        /// <param name="alertGroupItem">alert group item</param>
        /// <param name="data">test data</param>
        /// <param name="isCritical">indicates that the triggered alert is a critical one</param>
        /// <param name="triggerValue">trigger alert value reference</param>
        /// <returns>boolean is triggered</returns>
        protected static bool CheckAlertPath(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
        {
            if (alertGroupItem.AlertTriggerTypeId != 1)
            {
                return false;
            }

            // Only traceroute results carry a path value; every other result type returns false.
            SyntheticNodeTraceRouteTestResultsData trace = data as SyntheticNodeTraceRouteTestResultsData;
            if (null == trace)
            {
                return false;
            }

            bool isAlertTriggered = false;
            int? pathValue = trace.GetAlertPathValue(alertGroupItem);
            if(pathValue.HasValue)
            {
                // The nullable int is known to have a value here, so the explicit cast to float
                // succeeds. The same number is then widened to double for the threshold test.
                triggerValue = (float)pathValue;
                isAlertTriggered = alertGroupItem.IsValueTriggered((double)triggerValue, ref isCritical);
            }

            return isAlertTriggered;
        }

		#endregion HelpingAlerts

	}
}
