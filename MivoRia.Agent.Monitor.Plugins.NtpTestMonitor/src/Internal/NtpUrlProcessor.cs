/*
 * Runs one NTP measurement for a URL. It resolves the host, or uses a literal IP address as is,
 * then queries it over SNTP. Failures inside the measurement become an error code on the returned
 * NtpMetrics instead of an exception. DNS errors map to specific codes, cancellation to a
 * too-much-time code, and anything else to a logged internal-failure code.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using IDnsResolverProvider = MivoRia.Agent.Monitor.Sdk.Interfaces.IDnsResolverProvider;
using IDnsResolverProvider2 = MivoRia.Agent.Monitor.Sdk.Interfaces.IDnsResolverProvider2;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Internal;

internal class NtpUrlProcessor : IUrlProcessor
{
    public NtpUrlProcessor(ISntpClient sntpClient, IDnsResolverProvider dnsProvider)
    {
        _sntpClient = sntpClient;
        // The resolver must also implement IDnsResolverProvider2 for its exception-returning timed
        // resolve; a null provider fails this check too.
        if (dnsProvider is not IDnsResolverProvider2)
            throw new InvalidOperationException("INTERNAL INTEGRITY FAILURE! IDnsResolverProvider2 is not supported by the dnsProvider object and is required!");
        _dnsProvider = dnsProvider as IDnsResolverProvider2;
    }

    public IMetricItem Process(Uri url, INtpMonitorTestSessionPolicy policy, ILoggerServices loggerServices, CancellationToken cancellationToken)
    {
        // This check sits outside the try, so a missing logger throws to the caller instead of
        // becoming an error code.
        var loggerService = loggerServices?.GetLogger(GetType()) ?? throw new ArgumentNullException(nameof(loggerServices));
        var logger = loggerService;
        // Uri.Port is -1 when the URL has no port and its scheme has no known default. In that
        // case, and for port 0, the NTP port 123 is used.
        var port = (ushort) (url.Port > 0 ? url.Port : 123);
        var item = NtpMetrics.Create();
        item.HostName = url.DnsSafeHost;
        item.Port = port;
        try
        {
            // Checked only here, before DNS; an OperationCanceledException raised later by the DNS
            // or SNTP calls reaches the same catch.
            cancellationToken.ThrowIfCancellationRequested();
            var dnsResult =
                SafeTimedResolveHost(url.DnsSafeHost, policy, logger);
            if (string.IsNullOrEmpty(dnsResult.ErrorCode))
            {
                item.Accept(dnsResult);
                var sntpResult = _sntpClient.GetNow(dnsResult.Address, port, policy.SendAndReceiveTimeout);
                sntpResult.Apply(item);
            }
            else
            {
                // On a DNS error only the code and timing are kept; no SNTP request is sent and
                // the address stays unset.
                item.ErrorCode = dnsResult.ErrorCode;
                item.DnsTiming = dnsResult.DnsTiming;
            }
        }
        catch (OperationCanceledException)
        {
            item.ErrorCode = "common.results.error.other.too-much-time";
        }
        catch (Exception ex)
        {
            item.ErrorCode = "cp-ntp.results.error.unknown-internal-failure";
            logger.Error($"{nameof(Process)} - internal error!{Environment.NewLine}{ex}".ToString(
                CultureInfo.InvariantCulture));
        }

        return item;
    }

    private DnsResult SafeTimedResolveHost(string hostNameOrAddress, INtpMonitorTestSessionPolicy policy, ILog logger)
    {
        IPAddress ipAddress = null;
        string errorCode = null;
        var timeFrame = TimeFrame.Invalid;
        // A literal address skips DNS and returns TimeFrame.Invalid, so no DNS timing is reported
        // for it.
        if (IPAddress.TryParse(hostNameOrAddress, out ipAddress))
            return DnsResult.Create(errorCode, hostNameOrAddress, ipAddress, timeFrame);
        try
        {
            logger.Debug("Resolving DNS for " + hostNameOrAddress);
            (timeFrame, ipAddress, var exception) =
                _dnsProvider.SafeTimedResolveHost(hostNameOrAddress, policy.DnsAddressSelectionStrategy);
            // The provider returns its exception instead of throwing, and timing and address are
            // already assigned, so they still reach the DnsResult. Rethrowing maps the exception
            // through the catches below. The two derived argument exceptions are caught before
            // ArgumentException, and other types go up to Process.
            if (exception != null)
            {
                logger.Debug($"Error {exception.GetType()} while resolving DNS for {hostNameOrAddress}");
                throw exception;
            }

            logger.Debug($"Resolved DNS for {hostNameOrAddress} to {ipAddress}");
        }
        catch (ArgumentNullException)
        {
            errorCode = "cp-ntp.results.error.missing-host-name-or-address";
        }
        catch (ArgumentOutOfRangeException)
        {
            errorCode = "cp-ntp.results.error.host-name-too-long";
        }
        catch (ArgumentException)
        {
            errorCode = "cp-ntp.results.error.invalid-host-name";
        }
        catch (System.Net.Sockets.SocketException)
        {
            errorCode = "cp-ntp.results.error.dns-resolution-failure";
        }

        return DnsResult.Create(errorCode, hostNameOrAddress, ipAddress, timeFrame);
    }

    private readonly IDnsResolverProvider2 _dnsProvider;
    private readonly ISntpClient _sntpClient;
}
