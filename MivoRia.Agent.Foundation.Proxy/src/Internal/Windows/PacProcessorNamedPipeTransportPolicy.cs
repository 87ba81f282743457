/*
 * Supplies the named pipe transport's settings as a Policy subclass. Both values come from nested
 * defaults: the pipe name and a 4000 ms connect timeout.
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Proxy.Interfaces;

namespace MivoRia.Agent.Foundation.Proxy.Internal.Windows
{
    internal class PacProcessorNamedPipeTransportPolicy : Policy.Policy, IPacProcessorNamedPipeTransportPolicy
    {
        private static class Default
        {
            public const string ProcessorPipeName = "pacprocessor-pipe";
            public const int ProcessorTimeoutMilliseconds = 4000;
        }

        public PacProcessorNamedPipeTransportPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
                : base (systemPolicy, policyDictionary)
        {
        }

        /// <summary>
        /// These properties have no setter, unlike those of the socket policy, so only their
        /// initializers or the constructor assign them.
        /// </summary>
        public string ProcessorPipeName { get; } = Default.ProcessorPipeName;

        public int ProcessorTimeoutMilliseconds { get; } = Default.ProcessorTimeoutMilliseconds;
    }
}
