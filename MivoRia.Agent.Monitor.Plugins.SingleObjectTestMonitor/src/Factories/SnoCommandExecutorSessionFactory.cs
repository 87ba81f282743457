using MivoRia.Agent.Diagnostics.CpuUsageProbe;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

/// <summary>
/// One command executor session per test, measuring the plug-in thread's CPU time of the run.
/// </summary>
internal class SnoCommandExecutorSessionFactory : ICommandExecutorSessionFactory<SnoMonitorContext>
{
    private readonly IMonitorTestSessionFactory<SnoMonitorContext> _monitorTestSessionFactory;

    public SnoCommandExecutorSessionFactory(IMonitorTestSessionFactory<SnoMonitorContext> monitorTestSessionFactory)
    {
        // Checked at construction, since every created session uses this factory.
        _monitorTestSessionFactory = monitorTestSessionFactory ?? throw new ArgumentNullException(nameof(monitorTestSessionFactory));
    }

    public ICommandExecutorSession Create(SnoMonitorContext monitorContext, CancellationToken cancellationToken)
    {
        // The CPU probe and the ticks aggregator are new per session, so the CPU counts of one
        // test never mix with another's.
        return new SnoCommandExecutorSession(monitorContext, _monitorTestSessionFactory, cancellationToken,
            new NetPluginCpuProbe(new LinuxCpuTimeReader(), new LinuxCurrentThreadIdProvider()), new TestRunCpuTicksAggregator());
    }
}
