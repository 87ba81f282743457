/*
 * Converts one port (TCP) test step's results into a PortTcpData record. Host, address, port, byte
 * counts and decoded response data come from the first metric's data, and the error string is
 * mapped through ErrorsTable. Phase times are built as back-to-back segments from a cursor that
 * starts at the step begin and moves to the DNS end. Connect, SSL, send, wait and receive are then
 * each cut from where an earlier phase stopped and passed to the injected TimeFrameResolver.
 * Timings are filled only when OtherData holds a valid step timeframe, and the span is the sum of
 * the normalized phase times.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    using MivoRia.Agent.Domain.ValueTypes.Net;
    using Utilities;

    using MivoRia.Agent.Monitor.Domain.Entities;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Monitor.Domain.DataTypes;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    /// <summary>
    /// Keeps only the resolver and fixed lookup tables as state, so each Convert call builds and
    /// returns a fresh PortTcpData.
    /// </summary>
    internal class PortDataMetricConverter
    {
        /// <summary>
        /// Set once by the constructor; every rebuilt phase frame in Convert is passed to it to
        /// produce the stored phase time.
        /// </summary>
        protected TimeFrameResolver TimeFrameResolver { get; }
        private const double PointNineMsec = 0.0009;
        private readonly TimeMetric LessThanOneMsecTimeMetric = new TimeMetric(PointNineMsec);

        /// <summary> The mapping of errors and what will be written. </summary>
        private readonly IReadOnlyDictionary<string, AvailablePortTcpErrorCode> ErrorsTable =
            new Dictionary<string, AvailablePortTcpErrorCode>
        {
            // Common connection errors
            { "common.results.error.connect-timeout", AvailablePortTcpErrorCode.ConnectTimeout },
            { "common.results.error.dns-resolution-failure", AvailablePortTcpErrorCode.DnsResolutionFailure },
            { "common.results.error.host-name-too-long", AvailablePortTcpErrorCode.InvalidConfiguration },
            { "common.results.error.invalid-host-name", AvailablePortTcpErrorCode.InvalidConfiguration },
            { "common.results.error.missing-host-name-or-address", AvailablePortTcpErrorCode.ConfigurationProblem },
            { "common.results.error.unknown-connect-failure", AvailablePortTcpErrorCode.OtherConnectionProblem },
            { "common.results.error.other-socket-failure", AvailablePortTcpErrorCode.MonitorProblem},
            { "common.results.error.unknown-failure", AvailablePortTcpErrorCode.MonitorProblem},

            // Direct connection errors
            { "common.results.error.recv-failure", AvailablePortTcpErrorCode.RecvFailure },
            { "common.results.error.recv-timeout", AvailablePortTcpErrorCode.RecvTimeout },
            { "common.results.error.secure-authentication-failure", AvailablePortTcpErrorCode.OtherConnectionProblem },
            { "common.results.error.send-failure", AvailablePortTcpErrorCode.SendFailure },
            { "common.results.error.send-timeout", AvailablePortTcpErrorCode.SendTimeout },
            { "common.results.error.unknown-internal-failure", AvailablePortTcpErrorCode.MonitorProblem },
            { "cp-transport.results.error.socket-failure", AvailablePortTcpErrorCode.OtherSocketFailure}
        };

        /// <summary>   Constructor. </summary>
        /// <param name="timeFrameResolver">    The time frame resolver. </param>
        public PortDataMetricConverter(TimeFrameResolver timeFrameResolver)
        {
            TimeFrameResolver = timeFrameResolver;
        }

        /// <summary>   Convert a port test's step results into port TCP data. </summary>
        /// <param name="stepResults">  The step results. </param>
        /// <returns>   The PortTCP Data. </returns>
        public PortTcpData Convert(IStepResults stepResults)
        {
            // A null input yields null rather than an empty PortTcpData.
            if (stepResults == null) return null;
            
            var data = new PortTcpData();

            // With no metrics the empty PortTcpData is returned; when there are several, only the
            // first metric's data is read.
            if (stepResults.Metrics.Count > 0)
            {
                var metricData = stepResults.Metrics?[0].MetricData;
                // An empty or missing metric dictionary also returns the empty object, which skips
                // the timing and error sections below.
                if (metricData == null || metricData.Count <= 0) return data;
                if (metricData.TryGetValue("common.results.host.name", out string stringValue))
                {
                    data.Host = stringValue;
                }
                if (metricData.TryGetValue("common.results.host.address", out System.Net.IPAddress ipAddressValue))
                {
                    data.Address = ipAddressValue;
                }
                if (metricData.TryGetValue("common.results.host.address.port", out InternetPort internetPortValue))
                {
                    data.Port = (ushort) internetPortValue;
                }
                if (metricData.TryGetValue("cp-tcp.results.metrics.send-size", out int intValue))
                {
                    data.SendSize = intValue;
                }
                if (metricData.TryGetValue("cp-tcp.results.metrics.recv-size", out intValue))
                {
                    data.ReceiveSize = intValue;
                }

                // The encoded response buffer is decoded into ReceiveData by a new
                // EncodedDataBufferResolver on each call.
                if (metricData.TryGetValue("cp-tcp.results.metrics.response-data", out EncodedDataBuffer encodedDataBuffer))
                {
                    EncodedDataBufferResolver resolver = new EncodedDataBufferResolver();
                    data.ReceiveData = resolver.Resolve(encodedDataBuffer);
                }

                // Timings
                if (((IReadOnlyDictionary<string, object>) stepResults.OtherData)
                    .TryGetValue("common.results.metrics.timeframe.step", out TimeFrame timeFrame) && !timeFrame.IsInvalid)
                {
                    // The lookup results are not checked; each frame is tested with IsInvalid
                    // before it is used.
                    metricData.TryGetValue("common.results.metrics.timeframe.dns", out TimeFrame dnsTimeFrame);
                    metricData.TryGetValue("common.results.metrics.timeframe.connect", out TimeFrame connectTimeFrame);
                    metricData.TryGetValue("common.results.metrics.timeframe.ssl", out TimeFrame sslTimeFrame);
                    metricData.TryGetValue("common.results.metrics.timeframe.send", out TimeFrame sendTimeFrame);
                    metricData.TryGetValue("common.results.metrics.timeframe.receive", out TimeFrame receiveTimeFrame);

                    // timestamp is the cursor where connect starts: the step begin, or the DNS end
                    // once a DNS frame is present, so connect never overlaps DNS.
                    var timestamp = timeFrame.Begin;

                    if (!dnsTimeFrame.IsInvalid)
                    {
                        data.DnsTimeMSec = TimeFrameResolver.Resolve(dnsTimeFrame);
                        timestamp = dnsTimeFrame.End;
                    }

                    var usingLessThanOneMsecConnectTMRI = false;
                    // The connect frame's own end is captured here before connectTimeFrame is
                    // rebuilt, because the SSL phase below starts from it.
                    var connectTimeframeEndTimeStamp = usingLessThanOneMsecConnectTMRI ? connectTimeFrame.Begin : connectTimeFrame.End;
                    // Send later starts from this value; it moves to the rebuilt connect end and
                    // then to the SSL end when those phases exist.
                    var connectCalculatedEndTimestamp = connectTimeframeEndTimeStamp;
                    if (!usingLessThanOneMsecConnectTMRI && !connectTimeFrame.IsInvalid)
                    {
                        // Connect runs from the cursor to the SSL end when SSL exists, so it
                        // covers the handshake too. Example: step 0, DNS 0–10, raw connect 12–30
                        // and SSL 30–50 give connect 10–50.
                        connectTimeFrame = new TimeFrame(timestamp, sslTimeFrame.IsInvalid ? connectTimeFrame.End : sslTimeFrame.End);
                        data.ConnectTimeMSec = TimeFrameResolver.Resolve(connectTimeFrame);
                        connectCalculatedEndTimestamp = connectTimeFrame.End;
                    }
                    if (!usingLessThanOneMsecConnectTMRI && !sslTimeFrame.IsInvalid)
                    {
                        connectCalculatedEndTimestamp = sslTimeFrame.End;
                        // SSL runs from the raw connect end to its own end; in the example it
                        // becomes 30–50, lying inside the 10–50 connect frame.
                        sslTimeFrame = new TimeFrame(connectTimeframeEndTimeStamp, sslTimeFrame.End);
                        data.SslTimeMSec = TimeFrameResolver.Resolve(sslTimeFrame);
                    }

                    var sendTimeFrameMSecTimeFrameStart = Timestamp.Invalid;
                    var sendTimeFrameMSecTimeFrameEnd = Timestamp.Invalid;
                    // The raw send end is remembered because the wait phase is measured from it,
                    // not from the rebuilt send frame.
                    if (!sendTimeFrame.IsInvalid)
                    {
                        sendTimeFrameMSecTimeFrameEnd = sendTimeFrame.End;
                        // Send starts where connect or SSL ended; in the example a raw send of
                        // 52–60 becomes 50–60.
                        sendTimeFrame = new TimeFrame(connectCalculatedEndTimestamp, sendTimeFrame.End);
                        data.SendTimeMSec = TimeFrameResolver.Resolve(sendTimeFrame);
                    }

                    var receiveTimeFrameStart = Timestamp.Invalid;
                    // Wait needs both a send end and a receive frame, and runs from the send end
                    // to the receive begin, e.g. 60–70 for a receive of 70–90.
                    if (sendTimeFrameMSecTimeFrameEnd != Timestamp.Invalid && !receiveTimeFrame.IsInvalid)
                    {
                        TimeFrame waitTimeFrame = new TimeFrame(sendTimeFrameMSecTimeFrameEnd, usingLessThanOneMsecConnectTMRI ? receiveTimeFrame.End : receiveTimeFrame.Begin);
                        data.WaitTimeMSec = TimeFrameResolver.Resolve(waitTimeFrame);
                        receiveTimeFrameStart = waitTimeFrame.End;
                    }
                    // Receive is set only when the wait phase ran, since its start is the wait
                    // end; in the example it becomes 70–90.
                    if (receiveTimeFrameStart != Timestamp.Invalid)
                    {
                        if (!usingLessThanOneMsecConnectTMRI)
                        {
                            receiveTimeFrame = new TimeFrame(receiveTimeFrameStart, receiveTimeFrame.End);
                            data.ReceiveTimeMSec = TimeFrameResolver.Resolve(receiveTimeFrame);
                        }
                        else
                        {
                            data.ReceiveTimeMSec = BaseWaterfallMetric.GetTimingMSec(LessThanOneMsecTimeMetric.ToMilliseconds().Value);
                        }
                    }
                    // The span adds the normalized DNS, connect, send, wait and receive times; SSL
                    // is left out because the connect frame built above already covers it.
                    data.SpanMSec = CalculatePortSpanTimeMilliseconds(data);
                }

                // error: if there is one

                if (metricData.TryGetValue("common.results.error-code", out string errorCode))
                {
                    // Unlisted strings fall back to MonitorProblem. For example, recv-timeout
                    // gives RecvTimeout, and both host-name-too-long and invalid-host-name give
                    // InvalidConfiguration.
                    if (!ErrorsTable.TryGetValue(errorCode, out var errorCodeEnum))
                    {
                        errorCodeEnum = AvailablePortTcpErrorCode.MonitorProblem;
                    }
                    data.ErrorCode = errorCodeEnum;
                }
            }

            // Fields whose keys were absent keep whatever value the new PortTcpData started with.
            return data;
        }

        /// <summary>
        /// The sum of the normalized times
        /// </summary>
        private int CalculatePortSpanTimeMilliseconds(PortTcpData portTcpData)
        {
            // Reads the Normalized getters of PortTcpData rather than the raw MSec values that
            // Convert assigns.
            return portTcpData.DnsTimeMSecNormalized +
                portTcpData.ConnectTimeMSecNormalized +
                portTcpData.WaitTimeMSecNormalized +
                portTcpData.ReceiveTimeMSecNormalized +
                portTcpData.SendTimeMSecNormalized;
        }
    }
}
