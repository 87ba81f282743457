/*
 * A worker that is started through Start and exposes the repeating task that runs the health
 * check.
 */
using MivoRia.Agent.Foundation.Tasks.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal interface ICoreServerHealthCheckWorker : IWorker
{
    void Start();

    IRepeatingTask HealthCheckTask { get; }
}
