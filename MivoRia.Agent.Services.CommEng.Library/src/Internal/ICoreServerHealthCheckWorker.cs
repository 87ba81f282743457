namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using MivoRia.Agent.Foundation.Tasks.Interfaces;

    /// <summary>
    /// Defines a worker that periodically checks the health of the server the MicroserviceBase type is connected to.
    /// </summary>
    internal interface ICoreServerHealthCheckWorker : IWorker
    {
        /// <summary>
        /// Starts the worker.
        /// </summary>
        void Start();
        
        /// <summary>
        /// Gets the repeating task used to manage the health check requests.
        /// </summary>
        IRepeatingTask HealthCheckTask { get; }
    }
}
