/*
 * Converts one SMTP test step's results into an SmtpData record. Host, address, port, mail size
 * and server and transaction text come from the first metric's data, and a waterfall error string
 * is mapped to an AvailableSmtpErrorCode. Every lookup goes through GetResultData, which fetches a
 * key and casts the value to the requested type. Phase times are chained from a cursor that starts
 * at the step begin held in OtherData. DNS, connect, greeting, HELO, SSL, authentication and send
 * each run from the cursor to their own end, and the cursor moves to the end of each present phase
 * before TimeFrameResolver converts the frame.
 */
namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    using System.Collections.Generic;
    using System.Linq;
    using MivoRia.Agent.Domain.ValueTypes.Net;

    using MivoRia.Agent.Monitor.Domain.Entities;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    /// <summary>
    /// Holds the resolver and a fixed error table; each Convert call builds a fresh SmtpData.
    /// </summary>
    internal class SmtpDataMetricConverter
    {
        protected TimeFrameResolver TimeFrameResolver { get; }

        /// <summary> The mapping of errors and what will be written. </summary>
        private readonly IReadOnlyDictionary<string, AvailableSmtpErrorCode> ErrorsTable =
            new Dictionary<string, AvailableSmtpErrorCode>
        {
            { "common.results.error.invalid-host-name", AvailableSmtpErrorCode.InvalidHostName },
            { "common.results.error.dns-resolution-failure", AvailableSmtpErrorCode.DnsResolutionFailure },
            { "common.results.error.connect-timeout", AvailableSmtpErrorCode.ConnectTimeout },
            { "common.results.error.unknown-connect-failure", AvailableSmtpErrorCode.UnknownConnectFailure },
            { "cp-smtp.results.error.connection-timeout", AvailableSmtpErrorCode.ConnectionTimeout },
            { "cp-smtp.results.error.connection-failure", AvailableSmtpErrorCode.IOFailure },
            { "cp-smtp.results.error.command-timeout-helo", AvailableSmtpErrorCode.CommandTimeoutHelo },
            { "cp-smtp.results.error.command-failure-helo", AvailableSmtpErrorCode.CommandFailureHelo },
            { "cp-smtp.results.error.command-timeout-ehlo", AvailableSmtpErrorCode.CommandTimeoutEhlo },
            { "cp-smtp.results.error.command-failure-ehlo", AvailableSmtpErrorCode.CommandFailureEhlo },
            { "cp-smtp.results.error.command-timeout-start-tls", AvailableSmtpErrorCode.CommandTimeoutStartTls },
            { "cp-smtp.results.error.command-failure-start-tls", AvailableSmtpErrorCode.CommandFailureStartTls },
            { "common.results.error.secure-authentication-failure", AvailableSmtpErrorCode.SslFailure },
            { "cp-smtp.results.error.ssl-failure", AvailableSmtpErrorCode.SslFailure },
            { "cp-smtp.results.error.command-timeout-mail-from", AvailableSmtpErrorCode.CommandTimeoutMailFrom },
            { "cp-smtp.results.error.command-failure-mail-from", AvailableSmtpErrorCode.CommandFailureMailFrom },
            { "cp-smtp.results.error.command-timeout-recipients-to", AvailableSmtpErrorCode.CommandTimeoutRecipientsTo },
            { "cp-smtp.results.error.command-failure-recipients-to", AvailableSmtpErrorCode.CommandFailureRecipientsTo },
            { "cp-smtp.results.error.command-timeout-data", AvailableSmtpErrorCode.CommandTimeoutData },
            { "cp-smtp.results.error.command-failure-data", AvailableSmtpErrorCode.CommandFailureData },
            { "cp-smtp.results.error.command-timeout-authentication", AvailableSmtpErrorCode.CommandTimeoutAuthentication },
            { "cp-smtp.results.error.command-failure-authentication", AvailableSmtpErrorCode.CommandFailureAuthentication },
            { "cp-smtp.results.error.command-timeout-message", AvailableSmtpErrorCode.CommandTimeoutMessage },
            { "cp-smtp.results.error.command-failure-message", AvailableSmtpErrorCode.CommandFailureMessage },
            { "cp-smtp.results.error.command-timeout-quit", AvailableSmtpErrorCode.CommandTimeoutQuit },
            { "cp-smtp.results.error.command-failure-quit", AvailableSmtpErrorCode.CommandFailureQuit },
            { "cp-smtp.results.error.command-timeout-helo-ssl", AvailableSmtpErrorCode.CommandTimeoutHeloSsl },
            { "cp-smtp.results.error.command-failure-helo-ssl", AvailableSmtpErrorCode.CommandFailureHeloSsl },
            { "cp-smtp.results.error.command-timeout-ehlo-ssl", AvailableSmtpErrorCode.CommandTimeoutEhloSsl },
            { "cp-smtp.results.error.command-failure-ehlo-ssl", AvailableSmtpErrorCode.CommandFailureEhloSsl },
            { "common.results.error.host-name-too-long", AvailableSmtpErrorCode.InvalidConfiguration },
            { "common.results.error.missing-host-name-or-address", AvailableSmtpErrorCode.InvalidConfiguration },
            { "common.results.error.server-refused-connection", AvailableSmtpErrorCode.UnknownConnectFailure },
            { "common.results.error.server-closed-connection", AvailableSmtpErrorCode.UnknownConnectFailure },
            { "common.results.error.unknown-internal-failure", AvailableSmtpErrorCode.MonitorProblem },
            { "common.results.error.unknown-failure", AvailableSmtpErrorCode.MonitorProblem }
        };

        /// <summary>
        /// Stores the resolver that every rebuilt phase frame is passed to.
        /// </summary>
        public SmtpDataMetricConverter(TimeFrameResolver timeFrameResolver)
        {
            TimeFrameResolver = timeFrameResolver;
        }

        public SmtpData Convert(IStepResults stepResults)
        {
            // A null input returns null rather than an empty SmtpData.
            if (stepResults == null) return null;
            
            var data = new SmtpData();

            // OtherData supplies only the step frame and may be null, in which case the timing
            // section is skipped.
            var otherData = stepResults.OtherData;
            // Enumerable.First throws InvalidOperationException when Metrics is empty, so at least
            // one metric entry is required, and only the first is read.
            var metricData = stepResults.Metrics.First().MetricData;

            if (GetResultData<string>(metricData, "common.results.host.name", out var stringValue))
            {
                data.Host = stringValue;
            }
            if (GetResultData<System.Net.IPAddress>(metricData, "common.results.host.address", out var ipAddressValue))
            {
                data.Address = ipAddressValue;
            }
            if (GetResultData<InternetPort>(metricData, "common.results.host.address.port", out var internetPortValue))
            {
                data.Port = (ushort) internetPortValue;
            }
            // GetResultData casts directly, so the stored mail-bytes value must be a boxed int.
            if (GetResultData<int>(metricData, "cp-smtp.results.mail-bytes", out var intValue))
            {
                data.MailBytes = intValue;
            }
            // stringValue is reused; a missing key leaves ServerData untouched because
            // GetResultData returns false.
            if (GetResultData<string>(metricData, "cp-smtp.results.server-data", out stringValue))
            {
                data.ServerData = stringValue;
            }
            if (GetResultData<string>(metricData, "cp-smtp.results.transaction-data", out stringValue))
            {
                data.TransactionData = stringValue;
            }

            // Timings

            if (otherData != null && GetResultData<TimeFrame>(otherData, "common.results.metrics.timeframe.step", out var timeFrame) && !timeFrame.IsInvalid)
            {
                // Return values are ignored; each frame is gated by IsInvalid below before it is
                // used.
                GetResultData<TimeFrame>(metricData, "common.results.metrics.timeframe.dns", out var dnsTimeFrame);
                GetResultData<TimeFrame>(metricData, "common.results.metrics.timeframe.connect", out var connectTimeFrame);
                GetResultData<TimeFrame>(metricData, "common.results.metrics.timeframe.ssl", out var sslTimeFrame);
                GetResultData<TimeFrame>(metricData, "cp-smtp.results.mail-greeting-time", out var mailGreetingTimeFrame);
                GetResultData<TimeFrame>(metricData, "cp-smtp.results.mail-helo-time", out var mailHeloTimeFrame);
                GetResultData<TimeFrame>(metricData, "cp-smtp.results.mail-auth-time", out var mailAuthSuccessTimeFrame);
                GetResultData<TimeFrame>(metricData, "common.results.metrics.timeframe.send", out var sendTimeFrame);
                
                // timestamp is the cursor: it starts at the step begin and moves to the end of
                // each present phase, so each phase is measured from where the previous present
                // one stopped.
                var timestamp = timeFrame.Begin;

                if (!dnsTimeFrame.IsInvalid)
                {
                    data.DnsTimeMSec = TimeFrameResolver.Resolve(dnsTimeFrame);
                    timestamp = dnsTimeFrame.End;
                }
                if (!connectTimeFrame.IsInvalid)
                {
                    // Example: step 0, DNS 0–5 and raw connect 3–20 give connect 5–20, so the
                    // overlap with DNS is not counted twice.
                    connectTimeFrame = new TimeFrame(timestamp, connectTimeFrame.End);
                    data.ConnectTimeMSec = TimeFrameResolver.Resolve(connectTimeFrame);
                    timestamp = connectTimeFrame.End;
                }
                // A missing phase is skipped without moving the cursor. With no greeting, a HELO
                // ending at 30 after a connect ending at 20 becomes 20–30.
                if (!mailGreetingTimeFrame.IsInvalid)
                {
                    mailGreetingTimeFrame = new TimeFrame(timestamp, mailGreetingTimeFrame.End);
                    data.MailGreetingTimeMSec = TimeFrameResolver.Resolve(mailGreetingTimeFrame);
                    timestamp = mailGreetingTimeFrame.End;
                }
                if (!mailHeloTimeFrame.IsInvalid)
                {
                    mailHeloTimeFrame = new TimeFrame(timestamp, mailHeloTimeFrame.End);
                    data.MailHeloTimeMSec = TimeFrameResolver.Resolve(mailHeloTimeFrame);
                    timestamp = mailHeloTimeFrame.End;
                }
                // SSL is placed after greeting and HELO in this chain, so a raw SSL end of 40
                // after a HELO ending at 30 gives 30–40.
                if (!sslTimeFrame.IsInvalid)
                {
                    sslTimeFrame = new TimeFrame(timestamp, sslTimeFrame.End);
                    data.MailSslTimeMSec = TimeFrameResolver.Resolve(sslTimeFrame);
                    timestamp = sslTimeFrame.End;
                }
                // Authentication follows SSL: an end of 45 after SSL ending at 40 gives 40–45.
                if (!mailAuthSuccessTimeFrame.IsInvalid)
                {
                    mailAuthSuccessTimeFrame = new TimeFrame(timestamp, mailAuthSuccessTimeFrame.End);
                    data.MailAuthenticationTimeMSec = TimeFrameResolver.Resolve(mailAuthSuccessTimeFrame);
                    timestamp = mailAuthSuccessTimeFrame.End;
                }
                // Send is the last phase, so the cursor is not moved afterwards; an end of 60
                // after authentication ending at 45 gives 45–60.
                if (!sendTimeFrame.IsInvalid)
                {
                    sendTimeFrame = new TimeFrame(timestamp, sendTimeFrame.End);
                    data.MailSendTimeMSec = TimeFrameResolver.Resolve(sendTimeFrame);
                }
            }

            // error: if there is one

            if (GetResultData<string>(metricData, "common.results.waterfall.error-code", out stringValue))
            {
                // The code is read from the waterfall error key. Unlisted strings fall back to
                // MonitorProblem, and several strings share one code; for example,
                // secure-authentication-failure and ssl-failure both give SslFailure.
                if (!ErrorsTable.TryGetValue(stringValue, out var smtpErrorCode))
                {
                    smtpErrorCode = AvailableSmtpErrorCode.MonitorProblem;
                }
                data.ErrorCode = smtpErrorCode;
            }

            return data;
        }

        /// <summary>
        /// Returns whether the key exists; when absent, value is default(T). When present, the
        /// explicit cast throws InvalidCastException if the object is not a T, and for a value-type
        /// T the boxed type must match exactly, while a stored null throws NullReferenceException.
        /// The dictionary itself must not be null.
        /// </summary>
        public bool GetResultData<T>(IReadOnlyDictionary<string, object> dictionary, string key, out T value)
        {
            bool tryGetValue = dictionary.TryGetValue(key, out var obj);
            value = tryGetValue ? (T) obj : default(T);
            return tryGetValue;
        }
    }
}
