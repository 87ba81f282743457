namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Defines the common members of all workers.
    /// </summary>
    internal interface IWorker
    {
        /// <summary>
        /// Gets the current state of the worker.
        /// </summary>
        WorkerState State { get; }
    }
}
