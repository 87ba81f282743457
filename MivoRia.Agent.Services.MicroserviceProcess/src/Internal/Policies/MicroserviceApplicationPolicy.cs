/*
 * Holds the TerminateOnUnhandledException policy value, which starts as true from the nested
 * Default class. The constructor only forwards the system policy and policy dictionary to the
 * Policy base.
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Interfaces;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies
{
    internal class MicroserviceApplicationPolicy : Policy, IMicroserviceApplicationPolicy
    {
        private static class Default
        {
            public const bool TerminateOnUnhandledException = true;
        }

        public bool TerminateOnUnhandledException { get; private set; } = Default.TerminateOnUnhandledException;

        public MicroserviceApplicationPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary)
        {
        }
    }
}
