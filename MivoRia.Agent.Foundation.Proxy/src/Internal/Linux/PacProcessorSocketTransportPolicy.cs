/*
 * Supplies the socket transport's settings as a Policy subclass, with each property starting at a
 * built-in default. The defaults are a fixed socket path under /var/run and 2000 ms for both the
 * read and write timeouts.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Proxy.Interfaces;

namespace MivoRia.Agent.Foundation.Proxy.Internal.Linux
{
    internal class PacProcessorSocketTransportPolicy : Policy.Policy, IPacProcessorSocketTransportPolicy
    {
        private static class Default
        {
            public const string ProcessorSocketPath = @"/var/run/mivoria/PacProcessor.sock";
            public static Milliseconds ProcessorReadTimeout = new Milliseconds(2000);
            public static Milliseconds ProcessorWriteTimeout = new Milliseconds(2000);
        }

        public PacProcessorSocketTransportPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
                : base (systemPolicy, policyDictionary)
        {
        }

        public string ProcessorSocketPath { get; private set; } = Default.ProcessorSocketPath;

        /// <summary>
        /// With both defaults at 2000 ms, each read or write on the stream waits at most two
        /// seconds.
        /// </summary>
        public Milliseconds ProcessorReadTimeout { get; private set; } = Default.ProcessorReadTimeout;

        public Milliseconds ProcessorWriteTimeout { get; private set; } = Default.ProcessorWriteTimeout;
    }
}
