namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using MivoRia.Agent.Foundation.Logging.Interfaces;

    using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

    /// <summary>
    /// Provider for loggers for the CoreCommunicationLogger type that support the various server destinations used throughout the platform and
    /// response content written to files.
    /// </summary>
    internal interface ICoreCommunicationLoggerProvider
    {
        /// <summary>
        /// Gets the CoreCommunicationLogger logger for the set of servers managed by the CoreCommunicationModule type. A new logger will
        /// be created and return if the requested logger does not already exist.
        /// </summary>
        /// <param name="serverFamily">The core server family for which to acquire the logger.</param>
        /// <param name="isLegacy">Indicates whether or the the logger will be used for requests to legacy paths on the host.</param>
        /// <returns>The ICoreCommunicationLogger logger interface for the server based on the serverType value.</returns>
        /// <exception cref="System.ArgumentException">Thrown if the value of serverType is not supported or recognized.</exception>
        IAgentLogger GetLogger(CoreServerFamily serverFamily, bool isLegacy = false);
    }
}
