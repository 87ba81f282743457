/*
 * Turns the step results of an SMTP test into an SmtpData record. Convert first settles the error
 * code: it takes the error id from OtherData, falls back to the waterfall error id in the first
 * metric entry, and maps the id through ErrorsTable. It then copies host, address, port, mail size
 * and server and transaction text from that entry. When OtherData carries a valid step timeframe,
 * the DNS, connect, greeting, HELO, SSL, authentication and send frames are chained so each starts
 * where the previous valid one ended, and the injected TimeFrameResolver turns each into
 * milliseconds. GetResultData performs every lookup and cast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
  /// <summary>
  /// Holds no per-call state; each Convert builds a fresh record.
  /// </summary>
  internal class SmtpDataMetricConverter
  {
    /// <summary>
    /// Converts each rebuilt frame into the millisecond value stored on the record.
    /// </summary>
    protected TimeFrameResolver TimeFrameResolver { get; }

    /// <summary>
    /// Plug-in error ids mapped to SMTP codes. Several ids share a code, for example the SSL,
    /// host-name and connect failures, and Convert turns ids not listed here into UnknownError.
    /// </summary>
    private readonly IReadOnlyDictionary<string, AvailableSmtpErrorCode> ErrorsTable =
      new Dictionary<string, AvailableSmtpErrorCode>()
      {
        { "common.results.error.invalid-host-name", AvailableSmtpErrorCode.InvalidHostName },
        { "common.results.error.dns-resolution-failure", AvailableSmtpErrorCode.DnsResolutionFailure },
        { "common.results.error.connect-timeout", AvailableSmtpErrorCode.ConnectTimeout },
        { "common.results.error.unknown-connect-failure", AvailableSmtpErrorCode.UnknownConnectFailure },
        { "cp-smtp.results.error.connection-timeout", AvailableSmtpErrorCode.ConnectionTimeout },
        { "cp-smtp.results.error.connection-failure", AvailableSmtpErrorCode.ConnectionFailure },
        { "cp-smtp.results.error.command-timeout-helo", AvailableSmtpErrorCode.CommandHeloTimeout },
        { "cp-smtp.results.error.command-failure-helo", AvailableSmtpErrorCode.CommandHeloFailure },
        { "cp-smtp.results.error.command-timeout-ehlo", AvailableSmtpErrorCode.CommandEhloTimeout },
        { "cp-smtp.results.error.command-failure-ehlo", AvailableSmtpErrorCode.CommandEhloFailure },
        { "cp-smtp.results.error.command-timeout-start-tls", AvailableSmtpErrorCode.CommandStartTlsTimeout },
        { "cp-smtp.results.error.command-failure-start-tls", AvailableSmtpErrorCode.CommandStartTlsFailure },
        { "common.results.error.secure-authentication-failure", AvailableSmtpErrorCode.SslFailure },
        { "cp-smtp.results.error.ssl-failure", AvailableSmtpErrorCode.SslFailure },
        { "cp-smtp.results.error.command-timeout-mail-from", AvailableSmtpErrorCode.CommandMailFromTimeout },
        { "cp-smtp.results.error.command-failure-mail-from", AvailableSmtpErrorCode.CommandMailFromFailure },
        { "cp-smtp.results.error.command-timeout-recipients-to", AvailableSmtpErrorCode.CommandRecipientsToTimeout },
        { "cp-smtp.results.error.command-failure-recipients-to", AvailableSmtpErrorCode.CommandRecipientsToFailure },
        { "cp-smtp.results.error.command-timeout-data", AvailableSmtpErrorCode.CommandDataTimeout },
        { "cp-smtp.results.error.command-failure-data", AvailableSmtpErrorCode.CommandDataFailure },
        { "cp-smtp.results.error.command-timeout-authentication", AvailableSmtpErrorCode.CommandAuthenticationTimeout },
        { "cp-smtp.results.error.command-failure-authentication", AvailableSmtpErrorCode.CommandAuthenticationFailure },
        { "cp-smtp.results.error.command-timeout-message", AvailableSmtpErrorCode.CommandMessageTimeout },
        { "cp-smtp.results.error.command-failure-message", AvailableSmtpErrorCode.CommandMessageFailure },
        { "cp-smtp.results.error.command-timeout-quit", AvailableSmtpErrorCode.CommandQuitTimeout },
        { "cp-smtp.results.error.command-failure-quit", AvailableSmtpErrorCode.CommandQuitFailure },
        { "cp-smtp.results.error.command-timeout-helo-ssl", AvailableSmtpErrorCode.CommandHeloSslTimeout },
        { "cp-smtp.results.error.command-failure-helo-ssl", AvailableSmtpErrorCode.CommandHeloSslFailure },
        { "cp-smtp.results.error.command-timeout-ehlo-ssl", AvailableSmtpErrorCode.CommandEhloSslTimeout },
        { "cp-smtp.results.error.command-failure-ehlo-ssl", AvailableSmtpErrorCode.CommandEhloSslFailure },
        { "common.results.error.host-name-too-long", AvailableSmtpErrorCode.InvalidHostOrMissingHostname },
        { "common.results.error.missing-host-name-or-address", AvailableSmtpErrorCode.InvalidHostOrMissingHostname },
        { "common.results.error.server-refused-connection", AvailableSmtpErrorCode.UnknownConnectFailure },
        { "common.results.error.server-closed-connection", AvailableSmtpErrorCode.UnknownConnectFailure },
        { "common.results.error.unknown-internal-failure", AvailableSmtpErrorCode.UnknownError },
        { "common.results.error.other.invalid-url", AvailableSmtpErrorCode.InvalidHostName },
        { "common.results.error.unknown-failure", AvailableSmtpErrorCode.UnknownError },
      };

    public SmtpDataMetricConverter(TimeFrameResolver timeFrameResolver)
    {
      TimeFrameResolver = timeFrameResolver;
    }

    public SmtpData Convert(IStepResults? stepResults)
    {
      // Null input yields null through the null-forgiving operator, not an empty record.
      if (stepResults == null)
        return null!;
      
      var otherData = stepResults.OtherData; //RXT-79541; GetStatusError steps do not can add some additional data to OtherData property;
      // Only the first metric entry is read; metricData is null when Metrics is null or empty or
      // that entry has no data.
      var metricData = stepResults.Metrics?.FirstOrDefault()?.MetricData;
      
      var smtpTestResultsData = new SmtpData();
      //RXT-79541 - we need to prioritize the unknown/(naked) error and provide appropriate error code back
      //anyway if we have Metrics with the exact error - we will overwrite the error with it;
      var errorId = string.Empty;
      // OtherData's error-code key takes precedence. The metric entry's waterfall error-code key
      // is read only when OtherData is absent or lacks that key, so just one of the two ids is
      // ever used.
      if (otherData is not null && GetResultData(otherData, "common.results.error-code", out string? errorIdFromOtherData))
        errorId = errorIdFromOtherData;
      else 
        if (metricData is not null && GetResultData(metricData, "common.results.waterfall.error-code", out string? errorIdFromMetricsData))
          errorId = errorIdFromMetricsData;
      
      if (errorId != string.Empty)
      {
        // An id not in ErrorsTable still sets a code, UnknownError, so any error id found yields
        // some code.
        if (!ErrorsTable.TryGetValue(errorId, out var mappedErrorCode))
          mappedErrorCode = AvailableSmtpErrorCode.UnknownError;
            
        smtpTestResultsData.ErrorCode = mappedErrorCode;
      }
      
      // Without metric data the record keeps only the error code, if one was found.
      if (metricData is null)
        return smtpTestResultsData;

      // Each field is set only when its key is found; missing keys leave the record's defaults.
      if (GetResultData(metricData, "common.results.host.name", out string? host))
        smtpTestResultsData.Host = host;

      if (GetResultData(metricData, "common.results.host.address", out IPAddress? address))
        smtpTestResultsData.Address = address;
      
      if (GetResultData(metricData, "common.results.host.address.port", out InternetPort port))
        smtpTestResultsData.Port = ((ushort?)port).GetValueOrDefault();

      if (GetResultData(metricData, "cp-smtp.results.mail-bytes", out int mailBytes))
        smtpTestResultsData.MailBytes = mailBytes;

      if (GetResultData(metricData, "cp-smtp.results.server-data", out string? serverData))
        smtpTestResultsData.ServerData = serverData;

      if (GetResultData(metricData, "cp-smtp.results.transaction-data", out string? transactionData))
        smtpTestResultsData.TransactionData = transactionData;

      // The step timeframe is read from OtherData, so phase times are set only when OtherData is
      // present.
      if (otherData is not null && GetResultData(otherData, "common.results.metrics.timeframe.step", out TimeFrame stepTimeFrame) &&
           !stepTimeFrame.IsInvalid)
      {
        // Return values are ignored; each phase is gated on its frame's IsInvalid flag, and a
        // failed lookup leaves the default frame.
        GetResultData(metricData, "common.results.metrics.timeframe.dns", out TimeFrame dnsTimeFrame);
        GetResultData(metricData, "common.results.metrics.timeframe.connect", out TimeFrame connectTimeFrame);
        GetResultData(metricData, "common.results.metrics.timeframe.ssl", out TimeFrame sslTimeFrame);
        GetResultData(metricData, "cp-smtp.results.mail-greeting-time", out TimeFrame mailGreetingTimeFrame);
        GetResultData(metricData, "cp-smtp.results.mail-helo-time", out TimeFrame mailHeloTimeFrame);
        GetResultData(metricData, "cp-smtp.results.mail-auth-time", out TimeFrame mailAuthTime);
        GetResultData(metricData, "common.results.metrics.timeframe.send", out TimeFrame sendTimeFrame);

        // Each valid phase is rewritten to begin at the previous valid phase's end, so gaps are
        // charged to the later phase. For example, step 0, DNS 0–4, connect 6–20, greeting 20–30,
        // HELO 30–35, no SSL, auth 37–50 and send 50–80 give connect 4–20, greeting 20–30, HELO
        // 30–35, auth 35–50 and send 50–80.
        var lastEndTimestamp = stepTimeFrame.Begin;
        if (!dnsTimeFrame.IsInvalid)
        {
          smtpTestResultsData.DnsTimeMSec = TimeFrameResolver.Resolve(dnsTimeFrame);
          lastEndTimestamp =
            dnsTimeFrame
              .End; //assume it is continues; this code does not check for continuity due to possible rounding errors
        }

        if (!connectTimeFrame.IsInvalid)
        {
          // The connect begin moves back to the DNS end, or to the step begin when there is no DNS
          // frame.
          connectTimeFrame = new TimeFrame(lastEndTimestamp, connectTimeFrame.End);
          smtpTestResultsData.ConnectTimeMSec = TimeFrameResolver.Resolve(connectTimeFrame);
          lastEndTimestamp =
            connectTimeFrame.End; //assume it is continues; this code does not check for continuity due to possible rounding errors
        }

        if (!mailGreetingTimeFrame.IsInvalid)
        {
          mailGreetingTimeFrame = new TimeFrame(lastEndTimestamp, mailGreetingTimeFrame.End);
          smtpTestResultsData.MailGreetingTimeMSec = TimeFrameResolver.Resolve(mailGreetingTimeFrame);
          lastEndTimestamp =
            mailGreetingTimeFrame
              .End; //assume it is continues; this code does not check for continuity due to possible rounding errors
        }

        if (!mailHeloTimeFrame.IsInvalid)
        {
          mailHeloTimeFrame = new TimeFrame(lastEndTimestamp, mailHeloTimeFrame.End);
          smtpTestResultsData.MailHeloTimeMSec = TimeFrameResolver.Resolve(mailHeloTimeFrame);
          lastEndTimestamp =
            mailHeloTimeFrame
              .End; //assume it is continues; this code does not check for continuity due to possible rounding errors
        }

        // SSL sits after HELO in the chain, so its frame starts at the HELO end; moving any block
        // changes the begin of every later phase.
        if (!sslTimeFrame.IsInvalid)
        {
          sslTimeFrame = new TimeFrame(lastEndTimestamp, sslTimeFrame.End);
          smtpTestResultsData.MailSslTimeMSec = TimeFrameResolver.Resolve(sslTimeFrame);
          lastEndTimestamp =
            sslTimeFrame.End; //assume it is continues; this code does not check for continuity due to possible rounding errors
        }

        if (!mailAuthTime.IsInvalid)
        {
          mailAuthTime = new TimeFrame(lastEndTimestamp, mailAuthTime.End);
          smtpTestResultsData.MailAuthenticationTimeMSec = TimeFrameResolver.Resolve(mailAuthTime);
          lastEndTimestamp =
            mailAuthTime.End; //assume it is continues; this code does not check for continuity due to possible rounding errors
        }

        // Last link in the chain, so lastEndTimestamp is not advanced.
        if (!sendTimeFrame.IsInvalid)
        {
          sendTimeFrame = new TimeFrame(lastEndTimestamp, sendTimeFrame.End);
          smtpTestResultsData.MailSendTimeMSec = TimeFrameResolver.Resolve(sendTimeFrame);
        }
      }

      return smtpTestResultsData;
    }

    /// <summary>
    /// Looks up a key and casts the boxed value to T. A missing key gives false and default. A
    /// value of another type makes the cast throw InvalidCastException, and a stored null with a
    /// non-nullable value type T throws NullReferenceException.
    /// </summary>
    public bool GetResultData<T>(IReadOnlyDictionary<string, object> dictionary, string key, out T value)
    {
      var isOk = dictionary.TryGetValue(key, out var data);
      value = isOk ? (T)data : default!;
      return isOk;
    }
  }
}
