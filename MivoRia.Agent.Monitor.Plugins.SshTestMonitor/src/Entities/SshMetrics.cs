/*
 * Holds the measurements of one SSH probe and publishes them as named metric entries. Stages fill
 * the typed properties, and reading MetricData first reads base.MetricData, then adds each
 * populated value into the base MetricsStore under its key. A measurement that was never taken
 * produces no entry: invalid timings, null or empty result text, null counters and a null
 * fingerprint are skipped.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Entities;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;

internal class SshMetrics : MetricItem
{
    /// <summary>
    /// The private constructor forces creation through Create.
    /// </summary>
    private SshMetrics()
    {
    }

    public static SshMetrics Create()
    {
        return new SshMetrics();
    }

    public TimeFrame AuthenticationTiming { get; set; }
    public string CommandExecutionResultText { get; set; }
    public int? CommandExecutionResultBytes { get; set;}
    public int? CommandExecutionReturnCode { get; set;}
    public TimeFrame CommandExecutionTiming { get; set; }

    public byte[] HostFingerprint { get; set; }

    public TimeFrame KeyExchangeTiming { get; set; }

    public override IReadOnlyDictionary<string, object> MetricData
    {
        get
        {
            var md = base.MetricData;

            var metricsStore = base.MetricsStore;

            if (!KeyExchangeTiming.IsInvalid)
            {
                metricsStore["cp-ssh.results.metrics.key-exchange-time"] = KeyExchangeTiming;
            }

            if (!AuthenticationTiming.IsInvalid)
            {
                metricsStore["cp-ssh.results.metrics.authentication-time"] = AuthenticationTiming;
            }

            if (!CommandExecutionTiming.IsInvalid)
            {
                metricsStore["cp-ssh.results.metrics.command-execution-time"] = CommandExecutionTiming;
            }

            if (!string.IsNullOrEmpty(CommandExecutionResultText))
            {
                metricsStore["cp-ssh.results.metrics.command-execution-result-text"] = CommandExecutionResultText;
            }

            if (CommandExecutionResultBytes != null)
            {
                // The cast is safe because of the null check above; the entry is stored as a plain
                // int, not a nullable.
                metricsStore["cp-ssh.results.metrics.command-execution-bytes"] = (int)CommandExecutionResultBytes;
            }

            if (CommandExecutionReturnCode != null)
            {
                metricsStore["cp-ssh.results.metrics.command-execution-return-code"] = (int)CommandExecutionReturnCode;
            }

            if (HostFingerprint != null)
            {
                metricsStore["cp-ssh.results.metrics.host-fingerprint"] = HostFingerprint;
            }

            // The value returned is the one read from base before the SSH entries were added to
            // MetricsStore.
            return md;
        }
    }
}
