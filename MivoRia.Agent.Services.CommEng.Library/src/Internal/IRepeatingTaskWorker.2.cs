/*
 * A worker started with a cancellable async delegate that runs repeatedly. It also exposes the
 * repeating task that drives that delegate.
 */
using MivoRia.Agent.Foundation.Tasks.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal interface IRepeatingTaskWorker : IWorker
{
    public Task StartWorker(Func<CancellationToken, Task> repeatedTask);

    IRepeatingTask RepeatingTask { get; }
}
