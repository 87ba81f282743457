/*
 * Contract for processing one URL into a metric item under a session policy, with the given step
 * results and cancellation token.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Entities;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces
{
    internal interface ICustomProcessor
    {
        IMetricItem Process(Uri url, StepResults stepResults, ICustomMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken);
    }
}
