namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using MivoRia.Agent.Domain.ValueTypes.Time;

    /// <summary>
    /// Policy settings used to control and configure the ICoreServerHealthCheckWorker implementations that periodically checks the health of
    /// the server the MicroserviceBase type is connected to.
    /// Worker.
    /// </summary>
    internal interface ICoreServerHealthCheckWorkerPolicy
    {
        /// <summary>
        /// Gets the frequency of the health check requests. The lower the value, the more frequent the worker checks the health of the servers. 
        /// The frequency must be non-zero.
        /// </summary>
        Milliseconds Frequency { get; }
    }
}
