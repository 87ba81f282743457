/*
 * Collects the outcome of one NTP query against one host: its name, address and port, DNS and
 * receive timing, clock measurements and an error code. It exposes all of this as a keyed
 * dictionary. Callers fill the properties first, usually through Accept for DNS and
 * SntpResult.Apply for the query. MetricData is built on its first read and then cached.
 */
using System.Collections.Generic;
using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Entities;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;

internal class NtpMetrics : IMetricItem
{
    /// <summary>
    /// Null until MetricData is first read. After that, property changes no longer appear in the
    /// returned dictionary.
    /// </summary>
    private Dictionary<string, object> _results;

    private NtpMetrics()
    {
    }

    public IPAddress Address { get; set; }
    public TimeFrame DnsTiming { get; set; }
    public string ErrorCode { get; set; }
    public string HostName { get; set; }
    public TimeMetric LocalClockOffset { get; set; }
    public ushort Port { get; set; }
    public TimeFrame ReceiveTiming { get; set; }
    public TimeMetric RootDelay { get; set; }
    public TimeMetric RootDispersion { get; set; }
    public TimeMetric RoundTripDelay { get; set; }

    public IReadOnlyDictionary<string, object> MetricData
    {
        get
        {
            // Only values that carry data get a key: empty strings, a null address and invalid
            // timings or metrics are left out, so a missing key means not measured. Port is always
            // written, even when it is 0.
            if (_results == null)
            {
                _results = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(HostName))
                    _results["common.results.host.name"] = HostName;
                if (Address != null)
                    _results["common.results.host.address"] = Address;
                _results["common.results.host.address.port"] = Port;
                if (!string.IsNullOrEmpty(ErrorCode))
                    _results["common.results.error-code"] = ErrorCode;
                if (!DnsTiming.IsInvalid)
                    _results["common.results.metrics.timeframe.dns"] = DnsTiming;
                if (!ReceiveTiming.IsInvalid)
                    _results["common.results.metrics.timeframe.receive"] = ReceiveTiming;
                if (LocalClockOffset != TimeMetric.Invalid)
                    _results["cp-ntp.results.metrics.time.local-clock-offset"] = LocalClockOffset;
                if (RoundTripDelay != TimeMetric.Invalid)
                    _results["cp-ntp.results.metrics.time.round-trip-delay"] = RoundTripDelay;
                if (RootDelay != TimeMetric.Invalid)
                    _results["cp-ntp.results.metrics.time.root-delay"] = RootDelay;
                if (RootDispersion != TimeMetric.Invalid)
                    _results["cp-ntp.results.metrics.time.root-dispersion"] = RootDispersion;
            }

            return _results;
        }
    }

    public static NtpMetrics Create()
    {
        return new NtpMetrics();
    }

    /// <summary>
    /// The host name is taken when there is no error, or when there is one but the timing is valid
    /// and an address came back. Address and timing are always overwritten. An existing error code
    /// is kept unless the DNS result brings its own.
    /// </summary>
    public void Accept(DnsResult dnsResult)
    {
        var hasValidHostNameAndAddress = !dnsResult.DnsTiming.IsInvalid && (dnsResult.Address != null);
        if (string.IsNullOrEmpty(dnsResult.ErrorCode) || hasValidHostNameAndAddress)
            HostName = dnsResult.HostName;
        Address = dnsResult.Address;
        DnsTiming = dnsResult.DnsTiming;
        if (!string.IsNullOrEmpty(dnsResult.ErrorCode))
            ErrorCode = dnsResult.ErrorCode;
    }
}
