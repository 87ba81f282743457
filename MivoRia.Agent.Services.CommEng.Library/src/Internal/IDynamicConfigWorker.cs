namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Defines a worker that periodically polls the agent/config endpoint hosted by the Core servers to receive the for changes to configuration policy settings.
    /// </summary>
    internal interface IDynamicConfigWorker : IWorker
    {
        /// <summary>
        /// Starts the worker. This will fetch dynamic config at once and also schedules the task to fetch dynamic config periodically.
        /// </summary>
        void Start();
    }
}
