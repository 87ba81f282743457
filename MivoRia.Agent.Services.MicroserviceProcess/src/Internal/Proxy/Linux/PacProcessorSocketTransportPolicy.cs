/*
 * Provides the Unix socket transport settings with fixed starting values: a socket path and
 * two-second read and write timeouts. Each property is get-only with an initializer, so within
 * this class its value is set once when the object is built.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy.Linux
{
    internal class PacProcessorSocketTransportPolicy : Policy, IPacProcessorSocketTransportPolicy
    {
        private static class Default
        {
            public const string ProcessorSocketPath = "/var/run/mivoria/PacProcessor.sock";
            public static Milliseconds ProcessorReadTimeout = new Milliseconds(2000);
            public static Milliseconds ProcessorWriteTimeout = new Milliseconds(2000);
        }

        public PacProcessorSocketTransportPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
        {
        }

        public string ProcessorSocketPath { get; } = Default.ProcessorSocketPath;

        public Milliseconds ProcessorReadTimeout { get; } = Default.ProcessorReadTimeout;

        public Milliseconds ProcessorWriteTimeout { get; } = Default.ProcessorWriteTimeout;
    }
}
