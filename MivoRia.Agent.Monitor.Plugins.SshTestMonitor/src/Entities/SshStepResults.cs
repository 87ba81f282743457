/*
 * Collects the SSH metric items for one step, in the order they were added.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Entities;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;

internal class SshStepResults : StepResults
{
    private readonly List<SshMetrics> _metrics = new List<SshMetrics>();

    public override IReadOnlyList<IMetricItem> Metrics
    {
        get
        {
            // The internal list is returned itself, typed as IMetricItem.
            return _metrics;
        }
    }

    public void AddMetric(SshMetrics metricItem)
    {
        _metrics.Add(metricItem);
    }
}
