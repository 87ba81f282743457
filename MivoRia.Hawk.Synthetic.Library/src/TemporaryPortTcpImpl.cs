/*
 * Runs a TCP or UDP port synthetic test through the shared test director and converts the results
 * into a PortTcpData record. RunPortTcp builds capabilities and a canonical URL, and it treats the
 * run as UDP only when the URL's scheme is cp-udp. The converter copies host, address, port, sizes
 * and decoded response data from the first metric. When a valid step frame exists, it re-anchors
 * the DNS, connect, SSL, send, wait and receive frames so the phases follow one another. TCP
 * reports every phase; UDP folds the exchange into a single wait time. Result error strings are
 * mapped through a static table, and unlisted codes become OtherSocketFailure.
 */
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace MivoRia.Hawk.Synthetic.Library
{
    public static class TemporaryPortTcpImpl
    {
        const double PointNineMsec = 0.0009;
        static readonly TimeMetric LessThanOneMsecTimeMetric = new TimeMetric(PointNineMsec);
        /// <summary>
        /// Static initializers run in textual order, so this field must stay below
        /// LessThanOneMsecTimeMetric. It converts that metric once, at type initialization, through
        /// the same GetTimingMSec path used for measured phases.
        /// </summary>
        static readonly int DefaultPortUdpReceiveTime = NormalizeTiming(LessThanOneMsecTimeMetric);

        /// <summary>
        /// Does not return null. Any exception, from a bad URL, an empty Url or empty result lists,
        /// becomes an error-only PortTcpData with OtherSocketFailure; there is no separate DNS code
        /// as in the MQTT runner.
        /// </summary>
        public static PortTcpData RunPortTcp(Logger log, SyntheticNodeTest test)
        {
            PortTcpData portTcpData = null;

            try
            {
                var capabilities = LegacyTestSettingsToMonitorCapabilities(test);
                var urlCp = TestUrlToMonitorCanonicalUrl(test.Url);

                var results = TemporaryManualContainerSingleton.Instance.TestDirector.TemporaryDirectDispatchTest(urlCp, capabilities);
                // Exactly "cp-udp" selects the UDP path. Any other scheme, including the default
                // cp-tcp, takes the TCP timing path.
                portTcpData = ConvertMonitorTestResultsToLegacyDataObject(results, isUdpTest: urlCp.Scheme == "cp-udp");
            }
            catch (Exception ex)
            {
                log?.Exception(ex);
                portTcpData = new PortTcpData()
                {
                    ErrorCode = AvailablePortTcpErrorCode.OtherSocketFailure
                };
            }

            return portTcpData;
        }

        static PortTcpData ConvertMonitorTestResultsToLegacyDataObject(ITestResults results, bool isUdpTest)
        {
            var portTcpData = new PortTcpData();

            // First() throws InvalidOperationException on an empty monitor, step or metric list,
            // and RunPortTcp reports that as OtherSocketFailure. Only the first entry of each list
            // is read.
            var stepData = results.MonitorResults.First().StepResults.First().OtherData;
            var metricData = results.MonitorResults.First().StepResults.First().Metrics.First().MetricData;

            string host;
            if (GetResultData(metricData, "common.results.host.name", out host))
                portTcpData.Host = host;

            IPAddress address;
            if (GetResultData(metricData, "common.results.host.address", out address))
                portTcpData.Address = address;

            InternetPort port = InternetPort.Invalid;
            // The port is narrowed to ushort only when the key is present; otherwise Port keeps
            // its default.
            if (GetResultData(metricData, "common.results.host.address.port", out port))
                portTcpData.Port = (ushort)port;

            int sendsize = default(int);
            if (GetResultData(metricData, "cp-tcp.results.metrics.send-size", out sendsize))
                portTcpData.SendSize = sendsize;

            int recvsize = default(int);
            if (GetResultData(metricData, "cp-tcp.results.metrics.recv-size", out recvsize))
                portTcpData.ReceiveSize = recvsize;

            {
                MivoRia.Agent.Monitor.Domain.DataTypes.EncodedDataBuffer encodedDataBuffer;
                // The response buffer is read directly from the metric data rather than through
                // GetResultData. It is decoded by EncodedDataBufferResolver, and ReceiveData stays
                // unset when no buffer was reported.
                if (metricData.TryGetValue("cp-tcp.results.metrics.response-data",
                        out encodedDataBuffer))
                {
                    var encodedDataBufferResolver = new EncodedDataBufferResolver();
                    portTcpData.ReceiveData = encodedDataBufferResolver.Resolve(encodedDataBuffer);
                }
            }

            var timeFrame = TimeFrame.Invalid;
            // Timing and span are computed only for a valid step frame. The host, address, port,
            // sizes and data above, and the error code below, are filled regardless.
            if (GetResultData(stepData, "common.results.metrics.timeframe.step", out timeFrame)
                && !timeFrame.IsInvalid)
            {
                var timingProvider = TemporaryManualContainerSingleton.Instance.TimingProvider;

                var timeFrameDns = TimeFrame.Invalid;
                var timeFrameConnect = TimeFrame.Invalid;
                var timeFrameSslConnect = TimeFrame.Invalid;
                var timeFrameSend = TimeFrame.Invalid;
                var timeFrameRecv = TimeFrame.Invalid;

                GetResultData(metricData, "common.results.metrics.timeframe.dns", out timeFrameDns);
                GetResultData(metricData, "common.results.metrics.timeframe.connect", out timeFrameConnect);
                GetResultData(metricData, "common.results.metrics.timeframe.ssl", out timeFrameSslConnect);
                GetResultData(metricData, "common.results.metrics.timeframe.send", out timeFrameSend);
                GetResultData(metricData, "common.results.metrics.timeframe.receive", out timeFrameRecv);

                Timestamp DnsBegin = timeFrame.Begin;
                if (!timeFrameDns.IsInvalid)
                {
                    portTcpData.DnsTimeMSec = NormalizeTiming(timeFrameDns, timingProvider);
                    DnsBegin = timeFrameDns.End;
                }

                // ConnectBegin marks where the next phase starts. For TCP it starts at the raw
                // connect end and is later moved to the re-anchored connect end or the SSL end.
                // For UDP it is the raw connect begin, and no connect or SSL time is reported.
                Timestamp ConnectBegin = isUdpTest ? timeFrameConnect.Begin : timeFrameConnect.End;
                // SslBegin keeps the raw connect end, so SSL is measured from there even after
                // ConnectBegin moves.
                Timestamp SslBegin = ConnectBegin;

                // The goal here is to make the members of PortTcpData.Span work for each transaction group, always beginning with Dns and ending with Recv.
                // This is too tough for the ITimingProvider interface to resolve, so we'll manually merge each group - per-implementation
                if (!isUdpTest)
                {
                    if (!timeFrameConnect.IsInvalid)
                    {
                        // Connect runs from DnsBegin to the SSL end when SSL exists, so it
                        // includes the handshake. Example: the step starts at 0, DNS runs 0–10,
                        // connect 12–30 and SSL 30–50; the reported connect frame is 10–50, which
                        // is 40 ms.
                        timeFrameConnect = new TimeFrame(DnsBegin, timeFrameSslConnect.IsInvalid ? timeFrameConnect.End : timeFrameSslConnect.End);
                        portTcpData.ConnectTimeMSec = NormalizeTiming(timeFrameConnect, timingProvider);
                        ConnectBegin = timeFrameConnect.End;
                    }

                    if (!timeFrameSslConnect.IsInvalid)
                    {
                        ConnectBegin = timeFrameSslConnect.End;
                        // In the example, SSL is reported as 30–50, which is 20 ms. This value
                        // overlaps the connect time.
                        timeFrameSslConnect = new TimeFrame(SslBegin, timeFrameSslConnect.End);
                        portTcpData.SslTimeMSec = NormalizeTiming(timeFrameSslConnect, timingProvider);
                    }
                }


                Timestamp sendEnd = Timestamp.Invalid;
                Timestamp ReceiveBegin = Timestamp.Invalid;
                if (!timeFrameSend.IsInvalid)
                {
                    // sendEnd is kept for both protocols because the wait phase begins there.
                    sendEnd = timeFrameSend.End;

                    if (!isUdpTest) // Don't report UDP send time, because we have more accurate session timing
                    {
                        // In the example, send recorded at 52–55 becomes 50–55, which is 5 ms.
                        timeFrameSend = new TimeFrame(ConnectBegin, timeFrameSend.End);
                        portTcpData.SendTimeMSec = NormalizeTiming(timeFrameSend, timingProvider);
                    }
                }

                Timestamp WaitBegin = Timestamp.Invalid;
                // Wait needs both a send frame and a receive frame; without either one, the wait
                // and receive times stay unset.
                if (sendEnd != Timestamp.Invalid && !timeFrameRecv.IsInvalid)
                {
                    // For TCP, wait runs from the send end to the receive begin; in the example
                    // that is 55–70, or 15 ms. For UDP it runs to the receive end and covers the
                    // whole exchange: a send ending at 6 with receive at 6–40 gives 34 ms.
                    var timeFrameWait = new TimeFrame(sendEnd, isUdpTest ? timeFrameRecv.End : timeFrameRecv.Begin);
                    portTcpData.WaitTimeMSec = NormalizeTiming(timeFrameWait, timingProvider);
                    WaitBegin = timeFrameWait.End;
                }

                if (WaitBegin != Timestamp.Invalid && !isUdpTest) // Don't report UDP Recv time, because we have more accurate session timing
                {
                    // In the example, receive becomes 70–80, which is 10 ms.
                    timeFrameRecv = new TimeFrame(WaitBegin, timeFrameRecv.End);
                    portTcpData.ReceiveTimeMSec = NormalizeTiming(timeFrameRecv, timingProvider);
                }

                // Sums the normalized DNS, connect, wait, receive and send times. SSL is left out
                // because the connect frame already extends to the SSL end. In the example, 10 +
                // 40 + 15 + 10 + 5 = 80, matching step start to receive end.
                portTcpData.SpanMSec = CalculatePortSpanTimeMilliseconds(portTcpData);
            }

            string errorCode = null;
            // TCP results use the common error-code key; the MQTT converter reads a cp-mqtt key
            // instead.
            if (GetResultData(metricData, "common.results.error-code", out errorCode))
            {
                AvailablePortTcpErrorCode errorCodeValue;
                // The lookup is exact and case-sensitive; codes not in ErrorsTable become
                // OtherSocketFailure.
                if (!ErrorsTable.TryGetValue(errorCode, out errorCodeValue))
                    errorCodeValue = AvailablePortTcpErrorCode.OtherSocketFailure;
                portTcpData.ErrorCode = errorCodeValue;
            }


            return portTcpData;
        }

        private static int NormalizeTiming(TimeFrame timing, MivoRia.Agent.Monitor.Sdk.Interfaces.ITimingProvider timingProvider)
        {
            var metric = timingProvider.ToTimeMetric(timing);
            return NormalizeTiming(metric);
        }

        private static int NormalizeTiming(TimeMetric metric)
        {
            return MivoRia.Hawk.Common.BackEndDataObjects.Common.BaseWaterfallMetric.GetTimingMSec(metric.ToSeconds().Value);
        }

        /// <summary>
        /// Returns false and default(T) for a missing key. A present value is cast to T, and a
        /// stored value of another type throws InvalidCastException.
        /// </summary>
        public static bool GetResultData<T>(IReadOnlyDictionary<string, object> dictionary, string key, out T value)
        {
            object outputObject = null;
            var result = dictionary.TryGetValue(key, out outputObject);
            value = (result == true) ? (T)outputObject : default(T);
            return result;
        }

        static MivoRia.Agent.Monitor.Sdk.Interfaces.ITestMonitorCapabilities LegacyTestSettingsToMonitorCapabilities(SyntheticNodeTest test)
        {
            return new PortTlanbeRaCapabilities(test);
        }

        class PortTlanbeRaCapabilities : TestMonitorCapabilities
        {
            /// <summary>
            /// The send-data-bytes capability is set only when GetRequestPostDataBytes returns
            /// non-null; otherwise the plug-in receives no bytes to send.
            /// </summary>
            public PortTlanbeRaCapabilities(SyntheticNodeTest test)
                :
                base(test)
            {
                // Send Data
                var sendDataBytes = test.GetRequestPostDataBytes(null, null, true);
                if (sendDataBytes != null)
                    Set("common.test.send-data-bytes", sendDataBytes);
            }
        }

        static Uri TestUrlToMonitorCanonicalUrl(string urlStr) // duplicated in Mqtt client proxy
        {
            if (urlStr == null) throw new ArgumentNullException(nameof(urlStr));
            if (string.IsNullOrEmpty(urlStr)) throw new ArgumentException("parameter cannot be empty string", nameof(urlStr));
            // The default scheme is cp-tcp, so input without a recognisable scheme runs as TCP.
            // Only an explicit cp-udp scheme in a well-formed URL leads RunPortTcp down the UDP
            // path.
            var protocol = "cp-tcp";

            try
            {
                Uri uri = null;
                if (urlStr.IndexOf("://") > 0 && Uri.TryCreate(urlStr, UriKind.Absolute, out uri) && uri.IsWellFormedOriginalString() && !String.IsNullOrEmpty(uri.Scheme))
                {
                    protocol = uri.Scheme;
                }
            }
            catch { /* do nothing */ }

            string hostStr = urlStr;
            IPAddress address;
            int port = 0;
            // On a failed parse, hostStr is reset to the raw input, so the whole string becomes
            // the host.
            if (!UrlUtility.TryParse(ref hostStr, out address, ref port))
            {
                hostStr = urlStr;
            }

            var uriBuilder = new UriBuilder();
            uriBuilder.Scheme = protocol;
            uriBuilder.Host = address != null ? address.ToString() : hostStr;
            // There is no upper-bound check here. UriBuilder.Port throws
            // ArgumentOutOfRangeException above 65535, which RunPortTcp reports as
            // OtherSocketFailure.
            if (port > 0)
            {
                uriBuilder.Port = port;
            }

            return uriBuilder.Uri;
        }

        private static int CalculatePortSpanTimeMilliseconds(PortTcpData portTcpData)
        {
            return
                portTcpData.DnsTimeMSecNormalized +
                portTcpData.ConnectTimeMSecNormalized +
                portTcpData.WaitTimeMSecNormalized +
                portTcpData.ReceiveTimeMSecNormalized +
                portTcpData.SendTimeMSecNormalized;
        }

        /// <summary>
        /// Several result codes share one value. host-name-too-long and invalid-host-name both give
        /// InvalidHostNameFormat, and secure-authentication-failure counts as Connection. Both
        /// unknown-failure codes and other-socket-failure give OtherSocketFailure, the same value
        /// used for codes not listed here.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, AvailablePortTcpErrorCode> ErrorsTable =
            new Dictionary<string, AvailablePortTcpErrorCode>() {
                { "common.results.error.connect-timeout", AvailablePortTcpErrorCode.ConnectionTimeout },
                { "common.results.error.dns-resolution-failure", AvailablePortTcpErrorCode.DnsResolutionFailure },
                { "common.results.error.host-name-too-long", AvailablePortTcpErrorCode.InvalidHostNameFormat },
                { "common.results.error.invalid-host-name", AvailablePortTcpErrorCode.InvalidHostNameFormat },
                { "common.results.error.missing-host-name-or-address", AvailablePortTcpErrorCode.HostNotSpecified },
                { "common.results.error.unknown-connect-failure", AvailablePortTcpErrorCode.Connection },
                { "common.results.error.other-socket-failure", AvailablePortTcpErrorCode.OtherSocketFailure },
                { "common.results.error.unknown-failure", AvailablePortTcpErrorCode.OtherSocketFailure },
                { "common.results.error.recv-failure", AvailablePortTcpErrorCode.ReceiveFailure },
                { "common.results.error.recv-timeout", AvailablePortTcpErrorCode.ReceiveTimeout },
                { "common.results.error.secure-authentication-failure", AvailablePortTcpErrorCode.Connection },
                { "common.results.error.send-failure", AvailablePortTcpErrorCode.SendFailure },
                { "common.results.error.send-timeout", AvailablePortTcpErrorCode.SendTimeout },
                { "common.results.error.unknown-internal-failure", AvailablePortTcpErrorCode.OtherSocketFailure },
                { "cp-transport.results.error.socket-failure", AvailablePortTcpErrorCode.SocketError }
            };

    }
}
