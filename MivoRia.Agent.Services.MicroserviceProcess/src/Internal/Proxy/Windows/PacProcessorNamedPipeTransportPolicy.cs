/*
 * Provides the named pipe transport settings with fixed starting values: a pipe name and a
 * four-second connect timeout. Both properties are get-only with initializers, so within this
 * class they keep these values once the object is built.
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy.Windows
{
    internal class PacProcessorNamedPipeTransportPolicy : Policy, IPacProcessorNamedPipeTransportPolicy
    {
        private static class Default
        {
            public const string ProcessorPipeName = "pacprocessor-pipe";
            public const int ProcessorTimeoutMilliseconds = 4000;
        }

        public PacProcessorNamedPipeTransportPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
        {
        }

        public string ProcessorPipeName { get; } = Default.ProcessorPipeName;

        public int ProcessorTimeoutMilliseconds { get; } = Default.ProcessorTimeoutMilliseconds;
    }
}
