using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Factories
{
    /// <summary>
    /// The way for other assemblies to get an IScrubber, since Scrubber is internal.
    /// </summary>
    public static class ScrubberFactory
    {
        public static IScrubber Create(Milliseconds regexTimeout, ILoggerServices loggerServices)
            => new Scrubber(regexTimeout, loggerServices);
    }
}
