/*
 * Contract turning a URL's step results, under a session policy, into an optional metric item.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Entities;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;

interface ICustomProcessor
{
    IMetricItem? Process(Uri url, StepResults stepResults, ICustomMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken);
}
