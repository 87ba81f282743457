namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using MivoRia.Agent.Foundation.Tasks.Interfaces;

    /// <summary>
    /// Defines a type of worker that executes a task/work-process on an interval.
    /// </summary>
    internal interface IRepeatingTaskWorker : IWorker
    {
        /// <summary>
        /// Starts the worker.
        /// </summary>
        /// <param name="repeatedTask">The task to be executed on an interval.</param>
        /// <returns>A task that is completed when the worker is started.</returns>
        Task StartWorker(Func<CancellationToken, Task> repeatedTask);

        /// <summary>
        /// Gets the repeating task managed by the DispatchedTestResultTimeoutWorker.
        /// </summary>
        IRepeatingTask RepeatingTask { get; }        
    }
}
