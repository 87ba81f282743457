namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Interface to generic worker objects.
    /// </summary>
    internal interface IWorker
    {
        /// <summary>
        /// Gets the current running state of this object.
        /// </summary>
        WorkerState State { get; }
    }
}
