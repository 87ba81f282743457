/*
 * Runs one NTP probe against a URL and gathers the outcome in an NtpMetrics object. It first
 * resolves the host with the DNS resolver, using the policy's address selection strategy. It then
 * queries the resolved address with the SNTP client. Errors from resolution, querying or
 * cancellation become error codes on the returned metrics, so callers read a status code instead
 * of catching exceptions.
 */
using System;
using System.Globalization;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Threading;
using MivoRia.Agent.Monitor.Sdk.Enumerations;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Helpers
{
    class NtpUrlProcessor : IUrlProcessor<NtpMetrics, NtpMonitorTestSessionPolicy>
    {
        #region Private members 

        private readonly ISntpClient _sntpClient;
        private readonly IDnsResolver _dnsResolver;
        private readonly ILog _logger;

        #endregion Private members 


        #region .Ctor / .Dtor

        public NtpUrlProcessor(ILoggerServices loggerServices, ISntpClient sntpClient, IDnsResolver dnsResolver)
        {
            _sntpClient = sntpClient;
            _dnsResolver = dnsResolver;
            _logger = loggerServices.GetLogger(GetType());
        }

        #endregion


        #region Implementation of IUrlProcessor<NtpMetrics, NtpMonitorTestSessionPolicy>

        public NtpMetrics Process(Uri url, NtpMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken)
        {
            #region Local

            var port = (ushort)(url.Port > 0 ? url.Port : 123); // default port for NTP protocol

            #endregion

            var result = NtpMetrics.Create();

            try
            {
                // Checked before each blocking step, DNS and then SNTP, so a cancelled run stops
                // before the next network call starts.
                cancellationToken.ThrowIfCancellationRequested();

                DnsResult dnsResult = _dnsResolver.Resolve(url, sessionPolicy.DnsAddressSelectionStrategy);
                if (string.IsNullOrEmpty(dnsResult.ErrorCode))
                {
                    // DNS details are recorded before the SNTP query, so they stay in the metrics
                    // even if the query later throws.
                    result.Accept(dnsResult);

                    cancellationToken.ThrowIfCancellationRequested();

                    var sntpResult = _sntpClient.GetNow(dnsResult.Address, port, sessionPolicy.SendAndReceiveTimeout);
                    sntpResult.Apply(result);

                    // Port is set only after a successful query; on the DNS error path and on
                    // exceptions it keeps whatever NtpMetrics.Create gave it.
                    result.Port = port;
                }
                else
                {
                    // When DNS fails, this returns early with the resolver's own error code and
                    // makes no SNTP attempt.
                    result.ErrorCode = dnsResult.ErrorCode;
                    return result;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation, whether from the checks above or from the collaborators, is
                // reported as taking too much time, not as an internal failure.
                result.ErrorCode = "common.results.error.other.too-much-time";
            }
            catch (Exception ex)
            {
                // Any other exception gets a generic code, and the details go only to the error
                // log.
                result.ErrorCode = "cp-ntp.results.error.unknown-internal-failure";

                if (_logger.IsErrorEnabled) _logger.Error($"{nameof(Process)} - internal error!{Environment.NewLine}{ex}".ToString(CultureInfo.InvariantCulture));
            }

            return result;
        }

        #endregion
    }
}
