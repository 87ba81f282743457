/*
 * Turns the step results of a TCP port test into a PortTcpData record. Convert reads only the
 * first metric entry and copies host, address, port, send and receive sizes and the decoded
 * response buffer when they are present. If OtherData holds a valid step timeframe, Convert
 * rebuilds the DNS, connect, SSL, send, wait and receive phases as back-to-back frames, and the
 * injected TimeFrameResolver turns each into milliseconds. The span is summed from those phase
 * values. Any error id is translated through ErrorsTable, and ids the table does not know become
 * UnknownError.
 */
using System.Collections.Generic;
using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
  /// <summary>
  /// Holds no per-call state; each Convert builds a fresh record.
  /// </summary>
  internal class PortDataMetricConverter
  {
    /// <summary>
    /// Used only to build LessThanOneMsecTimeMetric below.
    /// </summary>
    private const double PointNineMsec = 0.0009;
    /// <summary>
    /// Shared by every phase; each rebuilt TimeFrame is passed through it to get the millisecond
    /// value stored on the result.
    /// </summary>
    protected TimeFrameResolver TimeFrameResolver { get; }

    /// <summary>
    /// Receive time written instead of a measured frame when the zero-timeframe flag below is set.
    /// </summary>
    private readonly TimeMetric LessThanOneMsecTimeMetric = new(PointNineMsec);

    /// <summary>
    /// Maps plug-in error ids to port error codes. Several ids share a code, such as the three that
    /// become UnknownError, and Convert maps ids missing here to UnknownError too.
    /// </summary>
    private readonly IReadOnlyDictionary<string, AvailablePortTcpErrorCode> ErrorsTable =
      new Dictionary<string, AvailablePortTcpErrorCode>()
      {
        { "common.results.error.connect-timeout", AvailablePortTcpErrorCode.ConnectTimeout },
        { "common.results.error.dns-resolution-failure", AvailablePortTcpErrorCode.DnsResolutionFailure },
        { "common.results.error.host-name-too-long", AvailablePortTcpErrorCode.InvalidHostOrMissingHostname },
        { "common.results.error.invalid-host-name", AvailablePortTcpErrorCode.InvalidHostOrMissingHostname },
        { "common.results.error.missing-host-name-or-address", AvailablePortTcpErrorCode.MissingHostnameOrIpAddress },
        { "common.results.error.unknown-connect-failure", AvailablePortTcpErrorCode.UnknownConnectError },
        { "common.results.error.other-socket-failure", AvailablePortTcpErrorCode.UnknownError },
        { "common.results.error.unknown-failure", AvailablePortTcpErrorCode.UnknownError },
        { "common.results.error.recv-failure", AvailablePortTcpErrorCode.ReceiveFailure },
        { "common.results.error.recv-timeout", AvailablePortTcpErrorCode.ReceiveTimeout },
        { "common.results.error.secure-authentication-failure", AvailablePortTcpErrorCode.UnknownConnectError },
        { "common.results.error.send-failure", AvailablePortTcpErrorCode.SendFailure },
        { "common.results.error.send-timeout", AvailablePortTcpErrorCode.SendTimeout },
        { "common.results.error.unknown-internal-failure", AvailablePortTcpErrorCode.UnknownError },
        { "cp-transport.results.error.socket-failure", AvailablePortTcpErrorCode.SocketError },
        // the port plug-in's own socket failure (047 PortTestErrors.ErrorSocketFailure, e.g. a refused connection)
        { "cp-port.results.error.socket-failure", AvailablePortTcpErrorCode.SocketError },
      };

    public PortDataMetricConverter(TimeFrameResolver timeFrameResolver)
    {
      TimeFrameResolver = timeFrameResolver;
    }

    public PortTcpData Convert(IStepResults? stepResults)
    {
      // Null input yields null instead of an empty record.
      if (stepResults is null)
        return null;
      
      var portTestResultsData = new PortTcpData();
      if (stepResults.Metrics.Count > 0)
      {
        // Only the first metric entry is read; any further entries are ignored.
        var metricData = stepResults.Metrics?[0].MetricData;
        if (metricData is not null && metricData.Count > 0)
        {
          // Each field is set only when its key is found, so missing keys leave the record's
          // defaults.
          if (metricData.TryGetValue("common.results.host.name", out string? host))
            portTestResultsData.Host = host;

          if (metricData.TryGetValue("common.results.host.address", out IPAddress? address))
            portTestResultsData.Address = address;

          if (metricData.TryGetValue("common.results.host.address.port", out InternetPort port))
            portTestResultsData.Port = ((ushort?)port).GetValueOrDefault();

          if (metricData.TryGetValue("cp-tcp.results.metrics.send-size", out int sendSize))
            portTestResultsData.SendSize = sendSize;

          if (metricData.TryGetValue("cp-tcp.results.metrics.recv-size", out int recvSize))
            portTestResultsData.ReceiveSize = recvSize;
            
          if (metricData.TryGetValue("cp-tcp.results.metrics.response-data", out EncodedDataBuffer? responseData))
          {
            // A new resolver is created on each call that finds response data, only to decode that
            // buffer.
            var encodedDataBufferResolver = new EncodedDataBufferResolver();
            portTestResultsData.ReceiveData = encodedDataBufferResolver.Resolve(responseData);
          }
          
          // The step frame comes from OtherData while the phase frames come from the metric entry;
          // without a valid step frame no phase times and no span are set.
          if (stepResults.OtherData.TryGetValue("common.results.metrics.timeframe.step", out TimeFrame stepTimeFrame) && !stepTimeFrame.IsInvalid)
          {
            // Return values are ignored; each phase below is gated on its frame's IsInvalid flag
            // instead.
            metricData.TryGetValue("common.results.metrics.timeframe.dns", out TimeFrame dnsTimeFrame);
            metricData.TryGetValue("common.results.metrics.timeframe.connect", out TimeFrame connectTimeFrame);
            metricData.TryGetValue("common.results.metrics.timeframe.ssl", out TimeFrame sslTimeFrame);
            metricData.TryGetValue("common.results.metrics.timeframe.send", out TimeFrame sendTimeFrame);
            metricData.TryGetValue("common.results.metrics.timeframe.receive", out TimeFrame receiveTimeFrame);

            // Start of the chain: with no DNS frame the connect phase begins at the step's begin.
            var lastEndTimestamp = stepTimeFrame.Begin;
            if (!dnsTimeFrame.IsInvalid)
            {
              portTestResultsData.DnsTimeMSec = TimeFrameResolver.Resolve(dnsTimeFrame);
              lastEndTimestamp = dnsTimeFrame.End;//assume it is continues; this code does not check for continuity due to possible rounding errors
            }

            TimeFrame connectAndSslTimeframe;
            //RXT-78762 HAWK - New tests with tcp checks are returning "missing time-data items from source stream" error for events 
            bool isTcpOnlyWithZeroTimeFramesCase = false;

            var lastEndConnectTimestamp = !isTcpOnlyWithZeroTimeFramesCase ? connectTimeFrame.End : connectTimeFrame.Begin;
            // Captured before the connect block overwrites lastEndConnectTimestamp, so SSL is
            // measured from the connect end rather than from the combined end.
            var sslBeginTimestamp = lastEndConnectTimestamp;
            if (!isTcpOnlyWithZeroTimeFramesCase && !connectTimeFrame.IsInvalid)
            {
              // The connect frame runs from the DNS end (or step begin) to the SSL end when there
              // is one, so it includes the SSL time. For example, DNS 0–5, connect 5–20 and SSL
              // 20–50 give a connect frame of 5–50 and an SSL frame of 20–50.
              connectAndSslTimeframe = new TimeFrame(lastEndTimestamp,
                  sslTimeFrame.IsInvalid ? connectTimeFrame.End : sslTimeFrame.End);
              portTestResultsData.ConnectTimeMSec = TimeFrameResolver.Resolve(connectAndSslTimeframe);
              lastEndConnectTimestamp = connectAndSslTimeframe.End;//assume it is continues; this code does not check for continuity due to possible rounding errors
            }

            if (!isTcpOnlyWithZeroTimeFramesCase && !sslTimeFrame.IsInvalid)
            {
              lastEndConnectTimestamp = sslTimeFrame.End;
              sslTimeFrame = new TimeFrame(sslBeginTimestamp, sslTimeFrame.End);
              portTestResultsData.SslTimeMSec = TimeFrameResolver.Resolve(sslTimeFrame);
            }

            var endTimestampSend = Timestamp.Invalid;
            if (!sendTimeFrame.IsInvalid)
            {
              endTimestampSend = sendTimeFrame.End;
              // Send starts where connect or SSL ended, so any gap before the send frame counts as
              // send time; continuing the example, send 50–52 stays 50–52.
              sendTimeFrame = new TimeFrame(lastEndConnectTimestamp, sendTimeFrame.End);
              portTestResultsData.SendTimeMSec = TimeFrameResolver.Resolve(sendTimeFrame);
            }

            var waitBeginTimestamp = Timestamp.Invalid;
            // Wait needs both a send end and a receive frame; otherwise neither wait nor receive
            // time is set.
            if (endTimestampSend != Timestamp.Invalid && !receiveTimeFrame.IsInvalid)
            {
              // With the flag false the wait runs from send end to receive begin, e.g. 52 to 60 if
              // receive is 60–70.
              var waitTimeframe = new TimeFrame(endTimestampSend, 
                !isTcpOnlyWithZeroTimeFramesCase ? 
                  receiveTimeFrame.Begin : receiveTimeFrame.End);
              portTestResultsData.WaitTimeMSec = TimeFrameResolver.Resolve(waitTimeframe);
              waitBeginTimestamp = waitTimeframe.End;
            }

            if (waitBeginTimestamp != Timestamp.Invalid)
            {
              if (!isTcpOnlyWithZeroTimeFramesCase)
              {
                // Receive starts where the wait ended, so wait and receive together cover send end
                // to receive end, e.g. 60 to 70.
                receiveTimeFrame = new TimeFrame(waitBeginTimestamp, receiveTimeFrame.End);
                portTestResultsData.ReceiveTimeMSec = TimeFrameResolver.Resolve(receiveTimeFrame);
              }
              else //RXT-78762 we know there was no TCP connection time frames - so we set the receive time to less than one msec value
                portTestResultsData.ReceiveTimeMSec = BaseWaterfallMetric.GetTimingMSec((double)LessThanOneMsecTimeMetric.ToMilliseconds());
            }

            // Computed from the normalized phase values just set, so it must come after them.
            portTestResultsData.SpanMSec = CalculatePortSpanTimeMilliseconds(portTestResultsData);
          }

          // The error code is read whether or not timing data was present.
          if (metricData.TryGetValue("common.results.error-code", out string? errorId))
          {
            if (!ErrorsTable.TryGetValue(errorId, out var mappedErrorCode))
              mappedErrorCode = AvailablePortTcpErrorCode.UnknownError;
            
            portTestResultsData.ErrorCode = mappedErrorCode;
          }
        }
      }

      // With no metrics the record is returned holding only its defaults.
      return portTestResultsData;
    }

    private int CalculatePortSpanTimeMilliseconds(PortTcpData portTcpData)
    {
      // SSL is left out because the connect value already stretches to the SSL end, so adding it
      // would count that time twice.
      return portTcpData.DnsTimeMSecNormalized + portTcpData.ConnectTimeMSecNormalized + portTcpData.WaitTimeMSecNormalized + portTcpData.ReceiveTimeMSecNormalized + portTcpData.SendTimeMSecNormalized;
    }
  }
}
