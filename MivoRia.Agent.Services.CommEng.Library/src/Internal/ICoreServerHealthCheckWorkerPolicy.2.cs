/*
 * Policy giving the health check frequency in milliseconds.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal interface ICoreServerHealthCheckWorkerPolicy
{
    Milliseconds Frequency { get; }
}
