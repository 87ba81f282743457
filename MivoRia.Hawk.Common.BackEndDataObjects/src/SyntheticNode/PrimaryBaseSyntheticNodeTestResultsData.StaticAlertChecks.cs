/*
 * Classifies a monitor's numeric error code into a synthetic error category and tallies it, strips
 * commas from step names, and provides the static checks that decide whether one alert group item
 * fires for one set of test results. Each check asks the result data for a single metric through
 * that data's own getter, records a trigger value and a critical flag through ref parameters, and
 * returns whether the item's thresholds were crossed. Most metric checks return false at once
 * unless the item's trigger type is Value. Host and tag checks instead read HostFailureData and
 * TagFailureData containers that SetupHostTagFailureData creates and fills first. The only state
 * shared across calls is what callers pass in, such as the counting dictionary.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Net;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public abstract partial class PrimaryBaseSyntheticNodeTestResultsData : BaseVersionedData, IComparable<PrimaryBaseSyntheticNodeTestResultsData>, IDataValidator, IEquatable<PrimaryBaseSyntheticNodeTestResultsData>, IIsSsl, ITestResultsGlobalVariableData, IWifiData
    {
        /// <summary>
        /// Get Synthetic Error type based on the monitor type and the errorCode specified
        /// </summary>
        /// <param name="monitorType">Monitor type</param>
        /// <param name="errorCode">Error Code</param>
        /// <param name="dictionaryPageFailureTypeCounts">Output container of failures counters by Synthetic Error type</param>
        /// <returns>Synthetic Error type</returns>
        public static AvailableSyntheticErrorType CheckFailuresByMonitorErrorCode(AvailableMonitorType monitorType, int errorCode, IDictionary<AvailableSyntheticErrorType, int> dictionaryPageFailureTypeCounts)
        {
            // Receives the existing tally from TryGetValue further down; when the category is not
            // yet a key it is set to zero, so the first count stored for a category is 1.
            int  currentValue;
            // A zero code is Success and skips the switch entirely. A nonzero code starts as Other
            // and stays Other unless a branch below matches; monitor types with no case in the
            // switch also end as Other.
            AvailableSyntheticErrorType syntheticError = (errorCode != 0) ? AvailableSyntheticErrorType.Other : AvailableSyntheticErrorType.Success;
            if (errorCode != 0)
            {
                // Each case builds a protocol-specific data object, assigns only the error code to
                // it, and asks its failure predicates in a fixed order. In an else-if chain the
                // first true predicate wins, so the order sets the precedence when one code
                // satisfies more than one predicate.
                switch (monitorType)
                {
                    // These web, browser, streaming, RUM and SAP monitor types all share the
                    // waterfall-metric classification below.
                    case AvailableMonitorType.HTTP_HTTPS:
                    case AvailableMonitorType.HTML_Content_Match:
                    case AvailableMonitorType.HTML_Content_Exclude:
                    case AvailableMonitorType.Audio_Streaming:
                    case AvailableMonitorType.RUM_WebPage:
                    case AvailableMonitorType.RUM_Mobile:
                    case AvailableMonitorType.RUM_IoTDevice:
                    case AvailableMonitorType.HTTP_Dynamic_Request:
                    case AvailableMonitorType.SAP:
                    case AvailableMonitorType.HTML_Browser_Step:
                        {
                            // for the SOASTA Web Synthetic Waterfall error cases we need to check in more detail
                            SyntheticNodeWaterfallMetric waterfallMetric = new SyntheticNodeWaterfallMetric();
                            // The cast keeps only the low 16 bits of the code in the default
                            // unchecked context, so a value above 65535 wraps before any predicate
                            // sees it.
                            waterfallMetric.ErrorCode = (ushort)errorCode;

                            // Precedence for this group is Dns, Connection, SSL, NoResponse,
                            // ResponseCode, Timeout, ObjectContentSystem, PageContent, then
                            // Transaction. A code that matches none of these leaves the result as
                            // Other.
                            if (waterfallMetric.IsDnsError)
                            {
                                syntheticError = AvailableSyntheticErrorType.Dns;
                            }
                            else
                                if (waterfallMetric.IsConnectionError)
                                {
                                    syntheticError = AvailableSyntheticErrorType.Connection;
                                }
                                else
                                    if (waterfallMetric.IsSslError)
                                    {
                                        syntheticError = AvailableSyntheticErrorType.SSL;
                                    }
                                    else
                                        if (waterfallMetric.IsNoResponseError)
                                        {
                                            syntheticError = AvailableSyntheticErrorType.NoResponse;
                                        }
                                        else
                                            if (waterfallMetric.IsResponseError)
                                            {
                                                syntheticError = AvailableSyntheticErrorType.ResponseCode;
                                            }
                                            else
                                                if (waterfallMetric.IsTimeoutError)
                                                {
                                                    syntheticError = AvailableSyntheticErrorType.Timeout;
                                                }
                                                else
                                                    if (waterfallMetric.IsObjectContentSystemError)
                                                    {
                                                        syntheticError = AvailableSyntheticErrorType.ObjectContentSystem;
                                                    }
                                                    else
                                                        if (waterfallMetric.IsPageContentError)
                                                        {
                                                            syntheticError = AvailableSyntheticErrorType.PageContent;
                                                        }
                                                        else
                                                            if (waterfallMetric.IsTransactionError)
                                                            {
                                                                syntheticError = AvailableSyntheticErrorType.Transaction;
                                                            }

                            break;
                        }
                    // Unlike the other groups, the final else makes Dns the fallback here. As a
                    // result, every nonzero code for these three types becomes
                    // ObjectContentSystem, Timeout or Dns, and never Other.
                    case AvailableMonitorType.DNS:
                    case AvailableMonitorType.DNSSEC:
                    case AvailableMonitorType.DoH:
                        {
                            DnsTraceData  dnsData = new DnsTraceData();
                            // Casting an int to the enum succeeds for any value, including values
                            // the enum does not define. The predicates then decide on whatever
                            // value was stored.
                            dnsData.ErrorCode = (AvailableDnsTraceErrorCode)errorCode;

                            if (dnsData.HasObjectContentSystemFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.ObjectContentSystem;
                            }
                            else
                                if (dnsData.HasTimeoutFailure)
                                {
                                    syntheticError = AvailableSyntheticErrorType.Timeout;
                                }
                                else
                                {
                                    syntheticError = AvailableSyntheticErrorType.Dns;
                                }
                            break;
                        }
                    // FTP checks only Dns, Connection and PageContent, in that order; a code that
                    // is none of these stays Other.
                    case AvailableMonitorType.FTP:
                    case AvailableMonitorType.FTP_Custom:
                        {
                            FtpData ftpData = new FtpData();
                            ftpData.ErrorCode = (AvailableFtpErrorCode)errorCode;

                            if (ftpData.HasDnsFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Dns;
                            }
                            else
                            if (ftpData.HasConnectionFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Connection;
                            }
                            else
                            if (ftpData.HasPageContentFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.PageContent;
                            }

                            break;
                        }
                    // IMAP checks Timeout before PageContent, so a code that counts as both is
                    // reported as Timeout.
                    case AvailableMonitorType.IMAPv4:
                        {
                            IMapData iMapData = new IMapData();
                            iMapData.ErrorCode = (AvailableIMapErrorCode)errorCode;

                            if (iMapData.HasDnsFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Dns;
                            }
                            else
                            if (iMapData.HasConnectionFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Connection;
                            }
                            else
                            if (iMapData.HasTimeoutFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Timeout;
                            }
                            else
                            if (iMapData.HasPageContentFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.PageContent;
                            }

                            break;
                        }
                    // NTP checks PageContent before Timeout, which is the reverse of the IMAP and
                    // Streaming order.
                    case AvailableMonitorType.NTP:
                        {
                            NtpData ntpData = new NtpData();
                            ntpData.ErrorCode = (AvailableNtpErrorCode)errorCode;

                            if (ntpData.HasDnsFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Dns;
                            }
                            else
                            if (ntpData.HasConnectionFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Connection;
                            }
                            else
                            if (ntpData.HasPageContentFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.PageContent;
                            }
                            else
                            if (ntpData.HasTimeoutFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Timeout;
                            }

                            break;
                        }
                    // A receive failure on a TCP port test is reported as ResponseCode, the same
                    // category the waterfall group uses for response errors.
                    case AvailableMonitorType.PortTCP:
                    case AvailableMonitorType.PortTCP_IPv6:
                        {
                            PortTcpData portData = new PortTcpData();
                            portData.ErrorCode = (AvailablePortTcpErrorCode)errorCode;

                            if (portData.HasDnsFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Dns;
                            }
                            else
                            if (portData.HasConnectionFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Connection;
                            }
                            else
                            if (portData.HasReceiveFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.ResponseCode;
                            }
                            else
                            if (portData.HasPageContentFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.PageContent;
                            }

                            break;
                        }
                    // Ping stores the code in FailureStatus rather than ErrorCode. Ping has no
                    // content category, so only Dns, Connection and Timeout can be produced, with
                    // Other as the fallback.
                    case AvailableMonitorType.Ping:
                    case AvailableMonitorType.PingSweep:
                    case AvailableMonitorType.Ping_IPv6:
                        {
                            PingData pingData = new PingData();
                            pingData.FailureStatus = (AvailablePingErrorCode)errorCode;

                            if (pingData.HasDnsFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Dns;
                            }
                            else
                            if (pingData.HasConnectionFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Connection;
                            }
                            else
                            if (pingData.HasTimeoutFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Timeout;
                            }

                            break;
                        }
                    // The DNS trace, DoT and QUIC trace types share the traceroute data object
                    // here, separate from the DNS group above. ObjectContentSystem is checked
                    // before Timeout, and an unmatched code stays Other.
                    case AvailableMonitorType.DNS_Trace:
                    case AvailableMonitorType.UDP_TraceRoute:
                    case AvailableMonitorType.DoT:
                    case AvailableMonitorType.QUIC_Trace:
                    case AvailableMonitorType.TCP_TraceRoute:
                        {
                            TraceRouteData tracerouteData = new TraceRouteData();
                            tracerouteData.ErrorCode = (AvailableTraceRouteErrorCode)errorCode;

                            if (tracerouteData.HasDnsFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Dns;
                            }
                            else
                            if (tracerouteData.HasObjectContentSystemFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.ObjectContentSystem;
                            }
                            else
                            if (tracerouteData.HasTimeoutFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Timeout;
                            }

                            break;
                        }
                    // SMTP places SSL after Connection and before PageContent.
                    case AvailableMonitorType.SMTP:
                        {
                            SmtpData smtpData = new SmtpData();
                            smtpData.ErrorCode = (AvailableSmtpErrorCode)errorCode;

                            if (smtpData.HasDnsFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Dns;
                            }
                            else
                            if (smtpData.HasConnectionFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Connection;
                            }
                            else
                            if (smtpData.HasSslFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.SSL;
                            }
                            else
                            if (smtpData.HasPageContentFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.PageContent;
                            }

                            break;
                        }
                    // Streaming uses the order Dns, Connection, Timeout, PageContent.
                    case AvailableMonitorType.Streaming:
                        {
                            StreamingData streamingData = new StreamingData();
                            streamingData.ErrorCode = (AvailableStreamingErrorCode)errorCode;

                            if (streamingData.HasDnsFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Dns;
                            }
                            else
                            if (streamingData.HasConnectionFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Connection;
                            }
                            else
                            if (streamingData.HasTimeoutFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Timeout;
                            }
                            else
                            if (streamingData.HasPageContentFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.PageContent;
                            }

                            break;
                        }
                    // SSH distinguishes only Dns and Connection; every other nonzero code stays
                    // Other.
                    case AvailableMonitorType.SSH:
                        {
                            SshData sshData = new SshData();
                            sshData.ErrorCode = (AvailableSshErrorCode)errorCode;

                            if (sshData.HasDnsFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Dns;
                            }
                            else
                            if (sshData.HasConnectionFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Connection;
                            }

                            break;
                        }
                    // MQTT takes the raw int with no enum cast.
                    case AvailableMonitorType.MQTT_Ping:
                        {
                            MqttData mqttData = new MqttData();
                            mqttData.ErrorCode = errorCode;

                            if (mqttData.HasDnsFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Dns;
                            }
                            else
                            if (mqttData.HasConnectionFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Connection;
                            }
                            else
                            if (mqttData.HasTimeoutFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Timeout;
                            }
                            else
                            if (mqttData.HasPageContentFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.PageContent;
                            }

                            break;
                        }
                    // SSL is checked last here. A code that also counts as a DNS, connection,
                    // timeout or content failure is therefore reported under that earlier category
                    // instead of SSL.
                    case AvailableMonitorType.SecureSocket:
                        {
                            SslData sslData = new SslData();
                            sslData.ErrorCode = errorCode;

                            if (sslData.HasDnsFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Dns;
                            }
                            else
                            if (sslData.HasConnectionFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Connection;
                            }
                            else
                            if (sslData.HasTimeoutFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Timeout;
                            }
                            else
                            if (sslData.HasPageContentFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.PageContent;
                            }
                            else
                            if (sslData.HasSslFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.SSL;
                            }

                            break;
                        }
                    // These are three independent ifs rather than an else-if chain, so each match
                    // overwrites the previous one. System limit wins over content, and content
                    // wins over connection. A code matching none stays Other.
                    case AvailableMonitorType.Wifi:
                        {
                            WifiData wifiData = new WifiData();
                            wifiData.ErrorCode = errorCode;

                            if (wifiData.HasConnectionFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.Connection;
                            }

                            if (wifiData.HasContentFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.PageContent;
                            }

                            if (wifiData.HasSystemLimitFailure)
                            {
                                syntheticError = AvailableSyntheticErrorType.ObjectContentSystem;
                            }

                            break;
                        }
                }
            }

            // With a null dictionary the category is still returned but nothing is counted.
            if (dictionaryPageFailureTypeCounts != null)
            {
                // Success results are counted as well as failures. For example, an empty
                // dictionary given Dns twice ends as {Dns: 2}: the first TryGetValue yields 0 and
                // stores 1, and the second yields 1 and stores 2.
                dictionaryPageFailureTypeCounts.TryGetValue(syntheticError, out currentValue);
                dictionaryPageFailureTypeCounts[syntheticError] = currentValue + 1;
            }

            return syntheticError;
        }

        /// <summary>
        /// Format the step name.
        /// For example:  it will remove the comma from the step name to make sure csv output work.
        /// </summary>
        /// <param name="stepName">step name</param>
        /// <returns>prepared step name</returns>
        public static String PrepareStepName(String stepName)
        {
            // A null or empty input is returned as it came, because the loop condition fails
            // before any IndexOf call.
            String ret = stepName;
            while (!String.IsNullOrEmpty(ret))
            {
                // Each pass removes the first comma and rescans from the start. For example,
                // "a,b,,c" becomes "ab,,c", then "ab,c", then "abc", and the loop breaks when
                // IndexOf returns -1. An input of only commas shrinks to an empty string and ends
                // through the loop condition.
                int i = ret.IndexOf(',');
                if (-1 == i)
                    break;

                ret = ret.Remove(i, 1);
            }
            return ret;
        }

        /// <summary>
        /// Fresh containers are created on every call, so failure counts from one alert item never
        /// leak into the next. The result data fills them, and the outputs are what
        /// CheckAlertHostFailure and CheckAlertTagFailure read, so this call must come before those
        /// checks.
        /// </summary>
        private static void SetupHostTagFailureData(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, out HostFailureData hostFailureData, out TagFailureData tagFailureData)
        {
            hostFailureData = new HostFailureData();
            tagFailureData = new TagFailureData();

            data.CheckAlertHostTagFailures(alertGroupItem, hostFailureData, tagFailureData);
        }

        /// <summary>
        /// Check if alert address match the ip address received
        /// </summary>
        /// <param name="alertGroupItem">Alert configuration</param>
        /// <param name="address">IP address</param>
        /// <param name="host">Host name</param>
        /// <param name="errorKey">Error container</param>
        /// <param name="errorValue">Error container</param>
        /// <returns>True if the alert address match</returns>
        protected static bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, IPAddress address, String host, ref String errorKey, ref String errorValue)
        {
            // A null address returns false before any comparison and leaves errorKey and
            // errorValue as the caller set them.
            if (address == null)
                return false;

            // This uses the IPAddress overload of IsValueTriggered, which reports no critical
            // flag.
            bool isTrigger = alertGroupItem.IsValueTriggered(address);

            if (isTrigger)
            {
                // The error pair is written only on a trigger. The key holds the address text and
                // the value holds the host name; otherwise the caller's previous values remain.
                errorKey = address.ToString();
                errorValue = host;
            }

            return isTrigger;
        }

        private static bool CheckAlertByteLength(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, SyntheticNodeTest test, ref bool isCritical, ref float triggerValue)
        {
            // Only Value-type triggers are evaluated; any other trigger type returns false without
            // touching isCritical or triggerValue.
            if (alertGroupItem.AlertTriggerTypeId != (int)AvailableAlertTriggerType.Value)
                return false;

            bool isTrigger = false;

            long? alertBytesLength = null;

            // For HTML content tests only the ByteLength subtype is evaluated here. Every other
            // test type is evaluated for any subtype, and the data's getter decides whether a
            // length applies.
            if (!test.IsHtmlContentTest || ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId == AvailableAlertSubtype.ByteLength))
            {
                // A null length means the data has no value for this item, so the result stays
                // false and the ref outputs stay unchanged.
                alertBytesLength = data.GetAlertByteLength(alertGroupItem);

                if (alertBytesLength != null)
                {
                    // The trigger value is recorded before the threshold comparison, so the caller
                    // sees the measured length even when the alert does not fire.
                    triggerValue = PrimaryBaseSyntheticNodeTestResultsData.ConvertToAlertTriggerValue(alertBytesLength.Value);
                    isTrigger = alertGroupItem.IsValueTriggered((double)alertBytesLength, ref isCritical);

                    // When the item is treated as a page failure, the data gets a second say: its
                    // page-failure check replaces the trigger result. The critical flag already
                    // set by the threshold comparison is left as it is.
                    if ((isTrigger == true) && (alertGroupItem.DoTreatAsPageFailure == true))
                    {
                       isTrigger = data.CheckAlertByteLengthPageFailure(alertGroupItem);
                    }
                }
            }

            return isTrigger;
        }

        private static bool CheckAlertResponseTime(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, SyntheticNodeTest test, ref bool isCritical, ref float timeInfoMSec, ref String errorKey, ref String errorValue, ref byte transactionStepIndex, ref String transactionStepName, ref IPAddress errorAddress, ref List<SyntheticNodeTriggeredAlertBottleneckData> listBottleneckData)
        {
            // As with byte length, only Value-type triggers are evaluated here.
            if (alertGroupItem.AlertTriggerTypeId != (int)AvailableAlertTriggerType.Value)
                return false;

            bool isTrigger = false;

            AvailableAlertSubtype alertSubType = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
            // HTML content tests are evaluated only when the item names a metric type or uses one
            // of the five browser timing subtypes listed. Every other test type is always
            // evaluated.
            if (!test.IsHtmlContentTest || alertGroupItem.MetricTypeId.HasValue || alertSubType == AvailableAlertSubtype.UserVisibleHtmlContentComposeTime
                || alertSubType == AvailableAlertSubtype.BrowserRenderingTime
                || alertSubType == AvailableAlertSubtype.DomExecutionTime
                || alertSubType == AvailableAlertSubtype.OnLoadExecutionTime
                || alertSubType == AvailableAlertSubtype.BrowserOverheadTime)
            {
                // A null time means the data has nothing to compare for this item, so false is
                // returned with the ref outputs unchanged.
                int? alertTimeInfoMSec = data.GetAlertResponseTime(alertGroupItem);

                if (alertTimeInfoMSec != null)
                {
                    // The millisecond value is copied into the float output before comparing, so
                    // it is available to the caller whether or not the alert fires.
                    timeInfoMSec = alertTimeInfoMSec.Value;
                    isTrigger = alertGroupItem.IsValueTriggered((double)timeInfoMSec, ref isCritical);

                    // Only a triggered TierBottleneck alert collects bottleneck details. Those
                    // details come only when the data is a BaseSyntheticNodeTestResultsData. For
                    // other data types the alert still fires, but the error and bottleneck ref
                    // outputs stay unchanged.
                    if ((isTrigger == true) && (alertGroupItem.AlertSubtypeId == (int)AvailableAlertSubtype.TierBottleneck))
                    {
                        BaseSyntheticNodeTestResultsData testData = data as BaseSyntheticNodeTestResultsData;
                        if (testData != null)
                            testData.GetWorstPerformingObject(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex, ref transactionStepName, ref errorAddress, ref listBottleneckData);
                    }
                }
            }

            return isTrigger;
        }

        /// <summary>
        /// Check if response alert value allowed to be compared for the specific monitor type.
        /// For example: Alert on ResponseTime for HTTPS is allowed, but Ping it is not allowed
        /// </summary>
        /// <param name="alertGroupItem">Alert configuration</param>
        /// <returns>True if the metric can be compared</returns>
        public virtual bool CheckAlertResponseAllowed(FeederAlertGroupItem alertGroupItem)
        {
            // The base implementation allows every alert item; a derived result type can override
            // this to exclude metrics that do not apply to it.
            return true;
        }

        /// <summary>
        /// Check if the alert value is triggered and if it is a critical alert value
        /// ONLY FOR WIFI TestType
        /// </summary>
        /// <param name="alertGroupItem">Alert configuration</param>
        /// <param name="data">test result data</param>
        /// <param name="isCritical">Output container for critical</param>
        /// <param name="triggerValue">Alert value container</param>
        /// <returns>True if the value is triggered</returns>
        private static bool CheckAlertWifi(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
        {
            // This helper has no trigger-type check. It returns false for any data that is not
            // Wifi result data, leaving the ref outputs untouched.
            SyntheticNodeWifiTestResultsData wifiResultData = data as SyntheticNodeWifiTestResultsData;
            if (wifiResultData == null)
                return false;

            bool isTrigger = false;

            // A null value means the Wifi data has nothing for this alert item, so nothing is set
            // and false is returned.
            double? wifiValue = wifiResultData.GetAlertWifiValue(alertGroupItem);
            if (wifiValue != null)
            {
                double value = wifiValue.Value;
                // The trigger value is set whenever a value exists, even when the comparison below
                // does not fire. The comparison uses the full double, not the converted value.
                triggerValue = PrimaryBaseSyntheticNodeTestResultsData.ConvertToAlertTriggerValue(value);
                isTrigger = alertGroupItem.IsValueTriggered(value, ref isCritical);
            }

            return isTrigger;
        }

        /// <summary>
        /// Check if the alert value is triggered and if it is a critical alert value
        /// ONLY FOR test WITH CUSTOM TEST DATA
        /// </summary>
        /// <param name="alertGroupItem">Alert configuration</param>
        /// <param name="data">test result data</param>
        /// <param name="isCritical">Output container for critical</param>
        /// <param name="triggerValue">Alert value container</param>
        /// <returns>True if the value is triggered</returns>
        private static bool CheckAlertCustomTestData(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
        {
            // Only Value-type triggers are evaluated for custom test data.
            if (alertGroupItem.AlertTriggerTypeId != (int)AvailableAlertTriggerType.Value)
                return false;

            bool isTrigger = false;

            // Data that does not carry custom elements, or carries a null container, returns false
            // with no ref outputs changed.
            ICustomDataElementContainer iCustomDataElementContainer = data as ICustomDataElementContainer;
            if (iCustomDataElementContainer == null)
                return isTrigger;

            SyntheticNodeCustomTestDataElementContainer customDataElementContainer = iCustomDataElementContainer.CustomDataElements;
            if (customDataElementContainer == null)
                return isTrigger;

            // Only the dimension and metric subtypes are handled; any other subtype leaves the
            // result false.
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.CustomTestDataDimension:
                    {
                        // The element is looked up by the alert item's associated object id; a
                        // missing element leaves the result false.
                        SyntheticNodeCustomTestDataElementDimension dimension = customDataElementContainer.GetCustomDimension(alertGroupItem.AssociatedObjectId);
                        if (dimension != null)
                        {
                            // Dimensions use the overload without a critical flag, so neither
                            // isCritical nor triggerValue is updated for this subtype.
                            isTrigger = alertGroupItem.IsValueTriggered(dimension.Value);
                        }

                        break;
                    }
                case AvailableAlertSubtype.CustomTestDataMetric:
                    {
                        SyntheticNodeCustomTestDataElementMetric metric = customDataElementContainer.GetCustomMetric(alertGroupItem.AssociatedObjectId);
                        if (metric != null)
                        {
                            double metricValue = metric.Value;
                            // The comparison uses the full double value; the float copy below is
                            // only what the caller receives.
                            isTrigger = alertGroupItem.IsValueTriggered(metricValue, ref isCritical);

                            // Unlike the other checks, the metric value is cast straight to float
                            // here rather than passed through ConvertToAlertTriggerValue.
                            triggerValue = (float)metricValue;
                        }

                        break;
                    }
            }

            return isTrigger;
        }

        /// <summary>
        /// Check if the alert host failue value is triggered
        /// </summary>
        /// <param name="hostFailureData">Host Failure Data to analyze alert</param>
        /// <returns>True if the value is triggered</returns>
        private static bool CheckAlertHostFailure(HostFailureData hostFailureData)
        {
            // Any failed host triggers the alert: a count of 1 returns true and 0 returns false.
            // No thresholds or critical flag are involved, and the alert item is not consulted.
            bool isTrigger = (0 < hostFailureData.CountHosts);
            return isTrigger;
        }

        private static bool CheckAlertScore(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
        {
            // Only Value-type triggers are evaluated for scores.
            if (alertGroupItem.AlertTriggerTypeId != (int)AvailableAlertTriggerType.Value)
                return false;

            bool isTrigger = false;

            // The item's UseTransactionValue flag is passed on, so the data's getter chooses
            // between the transaction value and the other value it holds.
            double? alertScore = data.GetAlertScore(alertGroupItem, alertGroupItem.UseTransactionValue);

            if (alertScore != null)
            {
                // The score is narrowed to float before comparison. The threshold is therefore
                // compared against the float-rounded score, and that same number is what the
                // caller receives.
                triggerValue = (float)alertScore.Value;
                isTrigger = alertGroupItem.IsValueTriggered((double)triggerValue, ref isCritical);
            }

            return isTrigger;
        }

        private static bool CheckAlertScriptFailure(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
        {
            // Only Value-type triggers are evaluated for script failures.
            if (alertGroupItem.AlertTriggerTypeId != (int)AvailableAlertTriggerType.Value)
                return false;

            bool isTrigger = false;

            // A null count means no script-failure value applies; otherwise the byte count becomes
            // the trigger value and is compared as a double.
            byte? scriptFailure = data.GetAlertScriptFailures(alertGroupItem);
            if (scriptFailure != null)
            {
                triggerValue = scriptFailure.Value;
                isTrigger = alertGroupItem.IsValueTriggered((double)triggerValue, ref isCritical);
            }

            return isTrigger;
        }

        /// <summary>
        /// Check if the alert tag value is triggered and if it is a critical alert value
        /// </summary>
        /// <param name="alertGroupItem">Alert configuration</param>
        /// <param name="tagFailureData">Tag Failure Data to analyze alert</param>
        /// <param name="isCritical">Output container for critical</param>
        /// <returns>True if the value is triggered</returns>
        private static bool CheckAlertTagFailure(FeederAlertGroupItem alertGroupItem, TagFailureData tagFailureData, ref bool isCritical)
        {
            bool isTrigger = false;

            // The tag type chosen by the alert item selects which counter or percentage is read
            // from the tag failure data.
            byte tagTypeId = alertGroupItem.GetTagTypeId();

            // A Percentage trigger compares the error percentage. Every other trigger type, Value
            // included, compares the raw error count. For example, a Value item with 3 tag errors
            // compares 3.0 against its thresholds. No trigger value is reported for tag alerts.
            if (alertGroupItem.AlertTriggerTypeId != (int)AvailableAlertTriggerType.Percentage)
            {
                isTrigger = alertGroupItem.IsValueTriggered((double)tagFailureData.GetErrorCounter(tagTypeId), ref isCritical);
            }
            else
            {
                isTrigger = alertGroupItem.IsValueTriggered(tagFailureData.GetErrorPercentage(tagTypeId), ref isCritical);
            }

            return isTrigger;
        }

        private static bool CheckAlertPing(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue)
        {
            // Only Value-type triggers are evaluated for ping values.
            if (alertGroupItem.AlertTriggerTypeId != (int)AvailableAlertTriggerType.Value)
                return false;

            bool isTrigger = false;

            // A null ping value means nothing applies, so false is returned with the ref outputs
            // unchanged.
            double? pingValue = data.GetAlertPingValue(alertGroupItem);
            if (pingValue != null)
            {
                double value = pingValue.Value;
                isTrigger = alertGroupItem.IsValueTriggered(value, ref isCritical);

                // Unlike byte length and Wifi, the trigger value is written only when the alert
                // fires, so an untriggered check leaves the caller's previous triggerValue in
                // place.
                if (isTrigger == true)
                {
                    triggerValue = PrimaryBaseSyntheticNodeTestResultsData.ConvertToAlertTriggerValue(value);
                }
            }

            return isTrigger;
        }
    }
}
